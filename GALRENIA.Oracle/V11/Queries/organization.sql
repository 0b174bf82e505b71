-- Operating units of the set of books.
SELECT
    ou.organization_id    AS ID,
    ou.short_code         AS Code,
    ou.name               AS Description
FROM
    hr.hr_operating_units ou
WHERE
    ou.set_of_books_id = :p_ledger_id
ORDER BY
    ou.name
