SELECT
    S.[Dimension Set ID]                AS SetID,
    (SELECT E.[Dimension Value Code] FROM [{0}$Dimension Set Entry] AS E INNER JOIN [{0}$Dimension] AS D ON D.[Code] = E.[Dimension Code]
        WHERE E.[Dimension Set ID] = S.[Dimension Set ID] AND (SELECT COUNT(*) FROM [{0}$Dimension] AS R WHERE R.[Code] <= D.[Code]) = 1) AS DIM1,
    (SELECT E.[Dimension Value Code] FROM [{0}$Dimension Set Entry] AS E INNER JOIN [{0}$Dimension] AS D ON D.[Code] = E.[Dimension Code]
        WHERE E.[Dimension Set ID] = S.[Dimension Set ID] AND (SELECT COUNT(*) FROM [{0}$Dimension] AS R WHERE R.[Code] <= D.[Code]) = 2) AS DIM2,
    (SELECT E.[Dimension Value Code] FROM [{0}$Dimension Set Entry] AS E INNER JOIN [{0}$Dimension] AS D ON D.[Code] = E.[Dimension Code]
        WHERE E.[Dimension Set ID] = S.[Dimension Set ID] AND (SELECT COUNT(*) FROM [{0}$Dimension] AS R WHERE R.[Code] <= D.[Code]) = 3) AS DIM3,
    (SELECT E.[Dimension Value Code] FROM [{0}$Dimension Set Entry] AS E INNER JOIN [{0}$Dimension] AS D ON D.[Code] = E.[Dimension Code]
        WHERE E.[Dimension Set ID] = S.[Dimension Set ID] AND (SELECT COUNT(*) FROM [{0}$Dimension] AS R WHERE R.[Code] <= D.[Code]) = 4) AS DIM4,
    (SELECT E.[Dimension Value Code] FROM [{0}$Dimension Set Entry] AS E INNER JOIN [{0}$Dimension] AS D ON D.[Code] = E.[Dimension Code]
        WHERE E.[Dimension Set ID] = S.[Dimension Set ID] AND (SELECT COUNT(*) FROM [{0}$Dimension] AS R WHERE R.[Code] <= D.[Code]) = 5) AS DIM5,
    (SELECT E.[Dimension Value Code] FROM [{0}$Dimension Set Entry] AS E INNER JOIN [{0}$Dimension] AS D ON D.[Code] = E.[Dimension Code]
        WHERE E.[Dimension Set ID] = S.[Dimension Set ID] AND (SELECT COUNT(*) FROM [{0}$Dimension] AS R WHERE R.[Code] <= D.[Code]) = 6) AS DIM6,
    (SELECT E.[Dimension Value Code] FROM [{0}$Dimension Set Entry] AS E INNER JOIN [{0}$Dimension] AS D ON D.[Code] = E.[Dimension Code]
        WHERE E.[Dimension Set ID] = S.[Dimension Set ID] AND (SELECT COUNT(*) FROM [{0}$Dimension] AS R WHERE R.[Code] <= D.[Code]) = 7) AS DIM7,
    (SELECT E.[Dimension Value Code] FROM [{0}$Dimension Set Entry] AS E INNER JOIN [{0}$Dimension] AS D ON D.[Code] = E.[Dimension Code]
        WHERE E.[Dimension Set ID] = S.[Dimension Set ID] AND (SELECT COUNT(*) FROM [{0}$Dimension] AS R WHERE R.[Code] <= D.[Code]) = 8) AS DIM8
FROM
    (SELECT DISTINCT [Dimension Set ID] FROM [{0}$Dimension Set Entry]) AS S
