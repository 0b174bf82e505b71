-- Names (prompts in the language) of the ledger's Accounting Flexfield segments, in the order of
-- their columns SEGMENT1..SEGMENT10, so that the n-th name belongs to column SEGMENTn.
SELECT
    st.form_left_prompt    AS Description
FROM
    gl.gl_sets_of_books l
    JOIN applsys.fnd_id_flex_segments s
        ON  s.application_id = 101
        AND s.id_flex_code = 'GL#'
        AND s.id_flex_num = l.chart_of_accounts_id
    JOIN applsys.fnd_id_flex_segments_tl st
        ON  st.application_id = s.application_id
        AND st.id_flex_code = s.id_flex_code
        AND st.id_flex_num = s.id_flex_num
        AND st.application_column_name = s.application_column_name
        AND st.language = :p_language
WHERE
    l.set_of_books_id = :p_ledger_id
ORDER BY
    LENGTH(s.application_column_name),
    s.application_column_name
