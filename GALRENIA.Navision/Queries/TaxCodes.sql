SELECT
    [VAT Bus_ Posting Group] + ' ' + [VAT Prod_ Posting Group] AS VATCode,
    [Purchase VAT Account]              AS LedgerAccountPayable,
    [Sales VAT Account]                 AS LedgerAccountReceivable,
    [VAT %]                             AS Percentage
FROM
    [{0}$VAT Posting Setup]
ORDER BY
    [VAT Bus_ Posting Group], [VAT Prod_ Posting Group]
