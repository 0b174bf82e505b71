SELECT m.bkstnr AS Id, m.dagbknr AS JournalId, m.reknr AS LedgerAccountId, m.bkjrcode AS FinancialYear, m.periode AS FinancialPeriod,
       m.datum AS EntryDate, m.oms25 AS Description, m.faktuurnr AS InvoiceNumber, m.bedrag AS Amount, m.btw_code AS VatCode,
       m.btw_bdr_3 AS VatAmount, m.debnr AS DebtorId, m.crdnr AS CreditorId, m.sysmodifier AS UserId{0}
  FROM gbkmut m
 WHERE m.bkjrcode * 1000 + m.periode >= @yearPeriodFirst
   AND m.bkjrcode * 1000 + m.periode <= @yearPeriodLast
 ORDER BY m.ID
