SELECT CASE WHEN RPAG < 0 THEN 'C' ELSE 'I' END AS EntryType, RPAN8 AS CustomerCode, RPRMK AS TextDescription,
  RPDDJ AS DueDate, RPDGJ AS EntryDate, RPPN AS FinancialPeriod, RPCTRY * 100 + RPFY AS FinancialYear,
  RPDIVJ AS InvoiceDate, RPDOC AS InvoiceNumber, RPDCT AS JournalCode, RPATXA AS NettAmount, RPADSC AS ReductionAmount,
  RPVR01 AS Reference, RPAG AS TotalAmount, RPTORG AS EmployeeCode, RPSTAM AS VATamount
FROM {0}F03B11
WHERE RPCO = '{1}' AND RPDGJ >= {2} AND RPDGJ <= {3}
ORDER BY RPDGJ, RPDOC, RPSFX
