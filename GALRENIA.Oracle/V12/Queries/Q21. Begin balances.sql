-- Opening balance per natural account (slot 1) of the ledger in the balancing segment value
-- (slot 0): the actual begin balances in ledger currency of period :p_ypf (year * 100 + 1),
-- netted to a debit or a credit amount.
SELECT
    gc.{1}    AS LedgerAccount,
    CASE WHEN SUM(NVL(b.begin_balance_dr, 0) - NVL(b.begin_balance_cr, 0)) > 0
         THEN SUM(NVL(b.begin_balance_dr, 0) - NVL(b.begin_balance_cr, 0)) ELSE 0 END AS DebitAmount,
    CASE WHEN SUM(NVL(b.begin_balance_dr, 0) - NVL(b.begin_balance_cr, 0)) < 0
         THEN SUM(NVL(b.begin_balance_cr, 0) - NVL(b.begin_balance_dr, 0)) ELSE 0 END AS CreditAmount
FROM
    gl.gl_balances b
    JOIN gl.gl_ledgers led
        ON  led.ledger_id = b.ledger_id
        AND led.currency_code = b.currency_code
    JOIN gl.gl_code_combinations gc
        ON  gc.code_combination_id = b.code_combination_id
WHERE
    b.ledger_id = :p_ledger_id
    AND b.actual_flag = 'A'
    AND b.period_year * 100 + b.period_num = :p_ypf
    AND gc.{0} = :p_balancing_segment
GROUP BY
    gc.{1}
ORDER BY
    gc.{1}
