SELECT
    E.[Customer No_]                    AS DebtorID,
    E.[Posting Date]                    AS PostingDate_Entries,
    D.[Posting Date]                    AS PostingDate_Amounts,
    E.[Description]                     AS Description_Entries,
    D.[Document No_]                    AS Description_Amounts,
    E.[Source Code]                     AS JournalID_Entries,
    D.[Source Code]                     AS JournalID_Amounts,
    E.[User ID]                         AS UserID,
    E.[External Document No_]           AS Reference,
    E.[Document No_]                    AS InvoiceNumber,
    E.[Due Date]                        AS InvoiceDueDate_Entries,
    D.[Initial Entry Due Date]          AS InvoiceDueDate_Amounts,
    E.[Document Date]                   AS InvoiceDate,
    D.[Amount (LCY)]                    AS InvoiceAmount,
    CASE WHEN E.[Document Type] IN (2, 3) THEN D.[Amount (LCY)] - E.[Sales (LCY)] ELSE 0 END AS InvoiceVATAmount,
    E.[Inv_ Discount (LCY)]             AS InvoiceReductionAmount,
    CASE WHEN E.[Document Type] IN (2, 3) THEN E.[Sales (LCY)] ELSE D.[Amount (LCY)] END AS InvoiceNetAmount,
    E.[Document Type]                   AS BookingType
FROM
    [{0}$Cust_ Ledger Entry] AS E
LEFT OUTER JOIN
    [{0}$Detailed Cust_ Ledg_ Entry] AS D ON D.[Cust_ Ledger Entry No_] = E.[Entry No_] AND D.[Entry Type] = 1
WHERE
    E.[Posting Date] <= {2} AND
    (
        E.[Posting Date] >= {1} OR
        (SELECT SUM(O.[Amount (LCY)]) FROM [{0}$Detailed Cust_ Ledg_ Entry] AS O
            WHERE O.[Cust_ Ledger Entry No_] = E.[Entry No_] AND O.[Posting Date] <= {3}) <> 0
    )
ORDER BY
    E.[Entry No_]
