SELECT
    E.[Vendor No_]                      AS CreditorId,
    E.[Document No_]                    AS InvoiceNumber,
    E.[Posting Date]                    AS PostingDate,
    E.[Document Date]                   AS InvoiceDate,
    E.[Due Date]                        AS InvoiceDueDate,
    E.[Description]                     AS Descr,
    E.[User ID]                         AS UserID,
    CASE WHEN E.[Currency Code] = '' THEN '{3}' ELSE E.[Currency Code] END AS CurrencyCode,
    (SELECT SUM(D.[Amount (LCY)]) FROM [{0}$Detailed Vendor Ledg_ Entry] AS D
        WHERE D.[Vendor Ledger Entry No_] = E.[Entry No_] AND D.[Entry Type] = 1) AS InvoiceAmount,
    (SELECT SUM(D.[Amount (LCY)]) FROM [{0}$Detailed Vendor Ledg_ Entry] AS D
        WHERE D.[Vendor Ledger Entry No_] = E.[Entry No_] AND D.[Posting Date] <= '{1}') AS InvoiceOpenAmount,
    (SELECT SUM(D.[Amount]) FROM [{0}$Detailed Vendor Ledg_ Entry] AS D
        WHERE D.[Vendor Ledger Entry No_] = E.[Entry No_] AND D.[Entry Type] = 1) AS CurrencyInvoiceAmount,
    (SELECT SUM(D.[Amount]) FROM [{0}$Detailed Vendor Ledg_ Entry] AS D
        WHERE D.[Vendor Ledger Entry No_] = E.[Entry No_] AND D.[Posting Date] <= '{1}') AS CurrencyInvoiceOpenAmount
FROM
    [{0}$Vendor Ledger Entry] AS E
WHERE
    E.[Posting Date] <= '{1}' AND
    (SELECT SUM(D.[Amount (LCY)]) FROM [{0}$Detailed Vendor Ledg_ Entry] AS D
        WHERE D.[Vendor Ledger Entry No_] = E.[Entry No_] AND D.[Posting Date] <= '{1}') <> 0
ORDER BY
    E.[Vendor No_], E.[Entry No_]
