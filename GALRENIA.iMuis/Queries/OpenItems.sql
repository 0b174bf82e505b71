SELECT m.{0} AS RelationId, m.faktuurnr AS InvoiceNumber, MIN(m.bkjrcode * 1000 + m.periode) AS YearPeriod,
       MIN(m.datum) AS InvoiceDate, MAX(m.vervdatfak) AS DueDate, MIN(CASE WHEN d.type_dgbk = @invoiceJournalType THEN m.oms25 END) AS Description,
       MIN(CASE WHEN d.type_dgbk = @invoiceJournalType THEN m.sysmodifier END) AS UserId,
       SUM(CASE WHEN d.type_dgbk = @invoiceJournalType THEN m.bedrag ELSE 0 END) AS InvoiceAmount,
       SUM(m.bedrag) AS OpenAmount
  FROM gbkmut m
 INNER JOIN grtbk g ON g.reknr = m.reknr
 INNER JOIN dagbk d ON d.dagbknr = m.dagbknr
 WHERE g.debcrd = @debcrd AND m.faktuurnr <> '' AND m.datum <= @dateAPAR
 GROUP BY m.{0}, m.faktuurnr
HAVING SUM(m.bedrag) <> 0
 ORDER BY m.{0}, m.faktuurnr
