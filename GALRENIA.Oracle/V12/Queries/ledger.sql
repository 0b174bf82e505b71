-- Ledgers for the ledger list: the column and value set of the balancing segment and the
-- column of the natural account segment.
SELECT
    l.ledger_id                    AS LedgerID,
    l.name                         AS LedgerName,
    bs.application_column_name     AS BalancingSegmentColumnName,
    bs.flex_value_set_id           AS BalancingSegmentValueSet,
    acs.application_column_name    AS LedgerAccountSegmentColumnName
FROM
    gl.gl_ledgers l
    JOIN applsys.fnd_id_flex_segments bs
        ON  bs.application_id = 101
        AND bs.id_flex_code = 'GL#'
        AND bs.id_flex_num = l.chart_of_accounts_id
    JOIN applsys.fnd_segment_attribute_values bq
        ON  bq.application_id = bs.application_id
        AND bq.id_flex_code = bs.id_flex_code
        AND bq.id_flex_num = bs.id_flex_num
        AND bq.application_column_name = bs.application_column_name
        AND bq.segment_attribute_type = 'GL_BALANCING'
        AND bq.attribute_value = 'Y'
    JOIN applsys.fnd_id_flex_segments acs
        ON  acs.application_id = 101
        AND acs.id_flex_code = 'GL#'
        AND acs.id_flex_num = l.chart_of_accounts_id
    JOIN applsys.fnd_segment_attribute_values aq
        ON  aq.application_id = acs.application_id
        AND aq.id_flex_code = acs.id_flex_code
        AND aq.id_flex_num = acs.id_flex_num
        AND aq.application_column_name = acs.application_column_name
        AND aq.segment_attribute_type = 'GL_ACCOUNT'
        AND aq.attribute_value = 'Y'
ORDER BY
    l.name
