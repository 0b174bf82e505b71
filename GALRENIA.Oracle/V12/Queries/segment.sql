-- Balancing segment values of the chosen ledger (its value set), described in the language.
SELECT
    fv.flex_value      AS BalancingSegmentCode,
    fvt.description    AS BalancingSegmentDescription
FROM
    applsys.fnd_flex_values fv
    JOIN applsys.fnd_flex_values_tl fvt
        ON  fvt.flex_value_id = fv.flex_value_id
        AND fvt.language = :p_language
WHERE
    fv.flex_value_set_id = :p_value_set
    AND fv.summary_flag = 'N'
ORDER BY
    fv.flex_value
