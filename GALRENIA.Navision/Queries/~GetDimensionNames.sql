SELECT
    D.[Name]                            AS Code
FROM
    [{0}$Dimension] AS D
ORDER BY
    D.[Code]
