SELECT A1.BBDBK AS JournalCode,
       A1.BBPER AS Period,
       A1.BBJAAR AS Boekjaar,
       A1.BBRNR AS BBRNR,
       SUBSTR('0000000000' || CAST(CAST(A1.BBRNR AS INTEGER) AS VARCHAR(10)),
              LENGTH(CAST(CAST(A1.BBRNR AS INTEGER) AS VARCHAR(10))) + 11 - {8}) AS LedgerAccountID,
       {9} AS Description,
       A1.BBBKNR AS EntryNumber,
       A1.BBFAKT AS InvoiceNumber,
       CASE WHEN A1.BBBEDR > 0 THEN A1.BBBEDR ELSE 0 END AS DebitAmount,
       CASE WHEN A1.BBBEDR < 0 THEN 0 - A1.BBBEDR ELSE 0 END AS CreditAmount,
       A1.BBBTW AS TaxAmount,
       A1.BBBTWC AS TaxCode,
       A1.BBDOCD AS DocumentDate,
       A1.BBBOED AS EffectiveDate,
       A1.BBINVD AS EntryDate,
       A1.BBGEBR AS UserCode
       {7}
FROM {0}.FBBOEK A1
WHERE A1.BBBDR = {1} AND A1.BBVST = {2} AND A1.BBJAAR = {3}
  AND A1.BBPER BETWEEN {10} AND {11}
  {14}
ORDER BY A1.BBPER, A1.BBDBK, A1.BBBKNR
