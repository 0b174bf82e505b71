-- Values of the ledger's segment in column SEGMENT4 (dimension 4) with their descriptions in
-- the language.
SELECT
    fv.flex_value      AS Code,
    fvt.description    AS Name
FROM
    gl.gl_ledgers l
    JOIN applsys.fnd_id_flex_segments s
        ON  s.application_id = 101
        AND s.id_flex_code = 'GL#'
        AND s.id_flex_num = l.chart_of_accounts_id
        AND s.application_column_name = 'SEGMENT4'
    JOIN applsys.fnd_flex_values fv
        ON  fv.flex_value_set_id = s.flex_value_set_id
        AND fv.summary_flag = 'N'
    JOIN applsys.fnd_flex_values_tl fvt
        ON  fvt.flex_value_id = fv.flex_value_id
        AND fvt.language = :p_language
WHERE
    l.ledger_id = :p_ledger_id
ORDER BY
    fv.flex_value
