SELECT
    GE.[G_L Account No_]                AS LedgerAccountId,
    SUM(GE.[Amount])                    AS TotalAmount
FROM
    [{0}$G_L Entry] AS GE
INNER JOIN
    [{0}$G_L Account] AS GA ON GA.[No_] = GE.[G_L Account No_]
WHERE
    GE.[Posting Date] < {1} AND
    GA.[Income_Balance] = 1
GROUP BY
    GE.[G_L Account No_]
HAVING
    SUM(GE.[Amount]) <> 0
ORDER BY
    GE.[G_L Account No_]
