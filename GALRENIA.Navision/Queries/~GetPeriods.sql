SELECT
    [Starting Date]                     AS DateBegin,
    [Name]                              AS Description,
    [New Fiscal Year]                   AS NewFiscalYear
FROM
    [{0}$Accounting Period]
WHERE
    YEAR([Starting Date]) = {1}
ORDER BY
    [Starting Date]
