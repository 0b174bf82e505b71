SELECT CASE WHEN A1.BBBEDR < 0 THEN 2 ELSE 1 END AS EntryType,
       A1.BBRNR AS CreditorCode,
       {7} AS Description,
       A1.BBVERV AS DueDate,
       A1.BBINVD AS EntryDate,
       A1.BBPER AS FinancialPeriod,
       A1.BBJAAR AS FinancialYear,
       A1.BBDOCD AS InvoiceDate,
       A1.BBFAKT AS InvoiceNumber,
       A1.BBDBK AS JournalCode,
       ABS(A1.BBBEDR) - ABS(A1.BBBTW) AS NettAmount,
       ABS(A1.BBBEDR) AS TotalAmount,
       A1.BBGEBR AS UserCode,
       ABS(A1.BBBTW) AS TaxAmount
FROM {0}.FBBOEK A1
INNER JOIN {0}.FBCRED C ON C.CRNR = A1.BBRNR AND C.CRBDR = {10} AND C.CRVST = {11}
WHERE A1.BBBDR = {1} AND A1.BBVST = {2} AND A1.BBJAAR = {3}
  AND A1.BBPER BETWEEN {8} AND {9}
ORDER BY A1.BBPER, A1.BBDBK, A1.BBBKNR
