SELECT
    S.[Code]                            AS Code,
    S.[Description]                     AS Description,
    (SELECT TOP 1 CASE WHEN T.[Type] IN (3, 4) AND T.[Bal_ Account Type] = 3 THEN T.[Type] + 8 ELSE T.[Type] END FROM [{0}$Gen_ Journal Template] AS T
        WHERE T.[Source Code] = S.[Code] ORDER BY T.[Name]) AS Type,
    (SELECT TOP 1 T.[Bal_ Account Type] FROM [{0}$Gen_ Journal Template] AS T
        WHERE T.[Source Code] = S.[Code] ORDER BY T.[Name]) AS BAType,
    (SELECT TOP 1 T.[Bal_ Account No_] FROM [{0}$Gen_ Journal Template] AS T
        WHERE T.[Source Code] = S.[Code] ORDER BY T.[Name]) AS BANumber,
    (SELECT TOP 1 P.[G_L Bank Account No_] FROM [{0}$Gen_ Journal Template] AS T
        INNER JOIN [{0}$Bank Account] AS B ON B.[No_] = T.[Bal_ Account No_]
        INNER JOIN [{0}$Bank Account Posting Group] AS P ON P.[Code] = B.[Bank Acc_ Posting Group]
        WHERE T.[Source Code] = S.[Code] AND T.[Bal_ Account Type] = 3 ORDER BY T.[Name]) AS GLNumber
FROM
    [{0}$Source Code] AS S
ORDER BY
    S.[Code]
