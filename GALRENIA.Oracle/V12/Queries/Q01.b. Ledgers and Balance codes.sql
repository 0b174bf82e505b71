-- Values of a ledger's balancing segment value set, with their descriptions in the language.
SELECT
    fv.flex_value      AS BalancingSegmentCode,
    fvt.description    AS BalancingSegmentDescription
FROM
    applsys.fnd_flex_values fv
    JOIN applsys.fnd_flex_values_tl fvt
        ON  fvt.flex_value_id = fv.flex_value_id
        AND fvt.language = :p_language
WHERE
    fv.flex_value_set_id = :p_balancing_segment_value_Set
    AND fv.summary_flag = 'N'
ORDER BY
    fv.flex_value
