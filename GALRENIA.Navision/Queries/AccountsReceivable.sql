SELECT
    E.[Customer No_]                    AS DebtorId,
    E.[Document No_]                    AS InvoiceNumber,
    E.[Posting Date]                    AS PostingDate,
    E.[Document Date]                   AS InvoiceDate,
    E.[Due Date]                        AS InvoiceDueDate,
    E.[Description]                     AS Descr,
    E.[User ID]                         AS UserID,
    CASE WHEN E.[Currency Code] = '' THEN '{3}' ELSE E.[Currency Code] END AS CurrencyCode,
    (SELECT SUM(D.[Amount (LCY)]) FROM [{0}$Detailed Cust_ Ledg_ Entry] AS D
        WHERE D.[Cust_ Ledger Entry No_] = E.[Entry No_] AND D.[Entry Type] = 1) AS InvoiceAmount,
    (SELECT SUM(D.[Amount (LCY)]) FROM [{0}$Detailed Cust_ Ledg_ Entry] AS D
        WHERE D.[Cust_ Ledger Entry No_] = E.[Entry No_] AND D.[Posting Date] <= '{1}') AS InvoiceOpenAmount,
    (SELECT SUM(D.[Amount]) FROM [{0}$Detailed Cust_ Ledg_ Entry] AS D
        WHERE D.[Cust_ Ledger Entry No_] = E.[Entry No_] AND D.[Entry Type] = 1) AS CurrencyInvoiceAmount,
    (SELECT SUM(D.[Amount]) FROM [{0}$Detailed Cust_ Ledg_ Entry] AS D
        WHERE D.[Cust_ Ledger Entry No_] = E.[Entry No_] AND D.[Posting Date] <= '{1}') AS CurrencyInvoiceOpenAmount
FROM
    [{0}$Cust_ Ledger Entry] AS E
WHERE
    E.[Posting Date] <= '{1}' AND
    (SELECT SUM(D.[Amount (LCY)]) FROM [{0}$Detailed Cust_ Ledg_ Entry] AS D
        WHERE D.[Cust_ Ledger Entry No_] = E.[Entry No_] AND D.[Posting Date] <= '{1}') <> 0
ORDER BY
    E.[Customer No_], E.[Entry No_]
