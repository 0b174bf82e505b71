SELECT
    [timestamp],
    [Type],
    [Company Name],
    [ID],
    [Name]
FROM
    [{0}]
WHERE
    [Type]  = 1                 AND
    [ID]    >= 2000000002       AND
    [ID]    <= 2000000006
