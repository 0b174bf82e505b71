-- Application users: user name and description.
SELECT
    u.user_name      AS Code,
    u.description    AS Name
FROM
    applsys.fnd_user u
ORDER BY
    u.user_name
