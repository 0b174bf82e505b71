SELECT
    U.[User Name]                       AS UserID,
    U.[Full Name]                       AS UserName,
    A.[Role ID]                         AS RoleID
FROM
    [User] AS U
LEFT OUTER JOIN
    [Access Control] AS A ON A.[User Security ID] = U.[User Security ID]
ORDER BY
    U.[User Name], A.[Role ID]
