SELECT
    [No_]                               AS Id,
    [Name]                              AS Description,
    [Income_Balance]                    AS Type
FROM
    [{0}$G_L Account]
WHERE
    [Account Type] = 0
ORDER BY
    [No_]
