-- Posted actual journal lines of the ledger in the balancing segment value, periods from
-- :p_ypf to :p_ypl (year * 100 + period). Slot 0 is the balancing segment column, slot 1 the
-- natural account column. Party number and invoice number come from the journal import
-- references of subledger lines. The user is the creator of the journal. Slot 2 adds
-- the dimension columns of the ledger's segments, each led by a comma.
SELECT
    h.je_source                                AS JournalCode,
    h.je_header_id                             AS EntryNo,
    NVL(l.description, h.description)          AS Description,
    gc.{1}                                     AS LedgerAccount,
    p.period_year                              AS FinancialYear,
    p.period_num                               AS FinancialPeriod,
    h.default_effective_date                   AS EntryDate,
    l.effective_date                           AS EffectiveDate,
    NVL(l.accounted_dr, 0)                     AS DebitAmount,
    NVL(l.accounted_cr, 0)                     AS CreditAmount,
    DECODE(h.je_source, 'Receivables', l.reference_1, NULL) AS DebtorNo,
    DECODE(h.je_source, 'Payables', l.reference_1, NULL)    AS CreditorNo,
    NVL(u.user_name, 'NOT AVAILABLE')          AS "User",
    h.creation_date                            AS DocumentDate,
    l.reference_5                              AS InvoiceNum,
    gc.segment1                                AS DimensionCode1,
    gc.segment2                                AS DimensionCode2,
    gc.segment3                                AS DimensionCode3,
    gc.segment4                                AS DimensionCode4,
    gc.segment5                                AS DimensionCode5,
    gc.segment6                                AS DimensionCode6,
    gc.segment7                                AS DimensionCode7,
    gc.segment8                                AS DimensionCode8,
    gc.segment9                                AS DimensionCode9,
    gc.segment10                               AS DimensionCode10
    {2}FROM
    gl.gl_je_headers h
    JOIN gl.gl_je_lines l
        ON  l.je_header_id = h.je_header_id
    JOIN gl.gl_code_combinations gc
        ON  gc.code_combination_id = l.code_combination_id
    JOIN gl.gl_sets_of_books led
        ON  led.set_of_books_id = h.set_of_books_id
    JOIN gl.gl_periods p
        ON  p.period_set_name = led.period_set_name
        AND p.period_name = h.period_name
    LEFT JOIN applsys.fnd_user u
        ON  u.user_id = h.created_by
WHERE
    h.set_of_books_id = :p_ledger_id
    AND h.actual_flag = 'A'
    AND h.status = 'P'
    AND gc.{0} = :p_balancing_segment
    AND p.period_year * 100 + p.period_num BETWEEN :p_ypf AND :p_ypl
ORDER BY
    p.period_year,
    p.period_num,
    h.je_header_id,
    l.je_line_num
