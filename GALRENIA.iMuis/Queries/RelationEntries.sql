SELECT m.{0} AS RelationId, m.bkstnr AS Reference, m.dagbknr AS JournalId, d.type_dgbk AS JournalType, m.bkjrcode AS FinancialYear,
       m.periode AS FinancialPeriod, m.datum AS EntryDate, m.vervdatfak AS DueDate, m.oms25 AS Description, m.faktuurnr AS InvoiceNumber,
       m.bedrag AS Amount, m.sysmodifier AS UserId,
       (SELECT -SUM(v.btw_bdr_3) FROM gbkmut v WHERE v.bkjrcode = m.bkjrcode AND v.dagbknr = m.dagbknr AND v.bkstnr = m.bkstnr) AS VatAmount
  FROM gbkmut m
 INNER JOIN grtbk g ON g.reknr = m.reknr
 INNER JOIN dagbk d ON d.dagbknr = m.dagbknr
 WHERE g.debcrd = @debcrd
   AND m.bkjrcode * 1000 + m.periode >= @yearPeriodFirst
   AND m.bkjrcode * 1000 + m.periode <= @yearPeriodLast
 ORDER BY m.ID
