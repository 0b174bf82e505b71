SELECT
    U.[User ID]                         AS UserID,
    U.[Name]                            AS UserName,
    M.[Role ID]                         AS RoleID
FROM
    [User] AS U
LEFT OUTER JOIN
    [Member Of] AS M ON M.[User ID] = U.[User ID]
ORDER BY
    U.[User ID], M.[Role ID]
