-- Responsibilities (the groups users work in): key and name in the language.
SELECT
    r.responsibility_key     AS Code,
    rt.responsibility_name   AS Name
FROM
    applsys.fnd_responsibility r
    JOIN applsys.fnd_responsibility_tl rt
        ON  rt.responsibility_id = r.responsibility_id
        AND rt.application_id = r.application_id
        AND rt.language = :p_language
ORDER BY
    r.responsibility_key
