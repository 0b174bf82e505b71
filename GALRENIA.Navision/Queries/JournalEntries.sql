SELECT
    JE.[Entry No_],
    JE.[Transaction No_],
    JE.[Document No_],
    JE.[G_L Account No_],
    JE.[Source Code],
    JE.[Posting Date],
    JE.[Document Date],
    JE.[Description],
    JE.[Credit Amount]                  AS CreditAmount,
    JE.[Debit Amount]                   AS DebitAmount,
    CASE WHEN JE.[Gen_ Posting Type] = 0 THEN '' ELSE JE.[VAT Bus_ Posting Group] + ' ' + JE.[VAT Prod_ Posting Group] END AS VATCode,
    JE.[VAT Amount]                     AS VATAmount,
    JE.[Source Type],
    JE.[Source No_],
    JE.[User ID]{3}{4}
FROM
    [{0}$G_L Entry] AS JE
WHERE
    JE.[Posting Date] >= {1} AND
    JE.[Posting Date] <= {2}
ORDER BY
    JE.[Entry No_]
