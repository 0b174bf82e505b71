SELECT RPAN8 AS AccountNumber, RPRMK AS Reference, RPDOC AS InvoiceNumber, RPDIVJ AS DocumentDate, RPDDJ AS DueDate,
  RPAG / 100.0 AS InvoiceAmount, RPAAP / 100.0 AS InvoiceOpenAmount, RPCRCD AS CurrencyCode,
  RPACR / 100.0 AS InvoiceAmountCurrency, RPFAP / 100.0 AS InvoiceOpenAmountCurrency,
  RPPN AS FinancialPeriod, RPCTRY * 100 + RPFY AS FinancialYear, RPTORG AS EmployeeCode
FROM {0}F03B11
WHERE RPCO = '{1}' AND RPDGJ <= {2} AND RPAAP <> 0
ORDER BY RPAN8, RPDOC, RPSFX
