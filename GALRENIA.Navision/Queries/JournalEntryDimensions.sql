SELECT
    DV.[Code]                           AS Code,
    DV.[Name]                           AS Name
FROM
    [{0}$Dimension Value] AS DV
INNER JOIN
    [{0}$Dimension] AS D ON D.[Code] = DV.[Dimension Code]
WHERE
    D.[Name] = '{1}' AND
    DV.[Dimension Value Type] = 0
ORDER BY
    DV.[Code]
