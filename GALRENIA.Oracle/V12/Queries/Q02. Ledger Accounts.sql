-- Values of the ledger's natural account segment with their descriptions in the language. The
-- account type qualifier (third of the compiled value attributes) gives 1 for balance sheet
-- accounts (asset, liability, owners' equity) and 2 for profit and loss (revenue, expense).
SELECT
    fv.flex_value      AS Code,
    fvt.description    AS Description,
    DECODE(SUBSTR(fv.compiled_value_attributes, 5, 1), 'A', 1, 'L', 1, 'O', 1, 'R', 2, 'E', 2, 0) AS AccountType
FROM
    gl.gl_ledgers l
    JOIN applsys.fnd_id_flex_segments s
        ON  s.application_id = 101
        AND s.id_flex_code = 'GL#'
        AND s.id_flex_num = l.chart_of_accounts_id
    JOIN applsys.fnd_segment_attribute_values q
        ON  q.application_id = s.application_id
        AND q.id_flex_code = s.id_flex_code
        AND q.id_flex_num = s.id_flex_num
        AND q.application_column_name = s.application_column_name
        AND q.segment_attribute_type = 'GL_ACCOUNT'
        AND q.attribute_value = 'Y'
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
