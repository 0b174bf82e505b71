SELECT
    [To Entry No_]                      AS ToEntryNumber,
    [Creation Date]                     AS CreationDate
FROM
    [{0}$G_L Register]
ORDER BY
    [To Entry No_]
