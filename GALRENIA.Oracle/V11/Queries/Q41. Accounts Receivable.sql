-- Customer transactions of the ledger open on the check date :p_checkdate_apar (DDMMYYYY):
-- receivable booked on or before it with its account in the balancing segment value (slot 0),
-- less the receipts applied on or before it. Amounts in ledger currency and in the transaction
-- currency.
SELECT
    *
FROM
    (SELECT
        ca.account_number                              AS DebtorNo,
        trx.comments                                   AS Description,
        trx.invoice_currency_code                      AS CurrencyCode,
        trx.trx_date                                   AS InvoiceDate,
        (SELECT MIN(ps.due_date)
           FROM ar.ar_payment_schedules_all ps
          WHERE ps.customer_trx_id = trx.customer_trx_id) AS DueDate,
        rec.acctd_amount                               AS InvoiceAmount,
        rec.acctd_amount
          - NVL((SELECT SUM(ra.acctd_amount_applied_to)
                   FROM ar.ar_receivable_applications_all ra
                  WHERE ra.applied_customer_trx_id = trx.customer_trx_id
                    AND ra.status = 'APP'
                    AND ra.gl_date <= TO_DATE(:p_checkdate_apar, 'DDMMYYYY')), 0) AS UnpaidAmount,
        rec.amount                                     AS InvoiceAmountCurr,
        rec.amount
          - NVL((SELECT SUM(ra.amount_applied)
                   FROM ar.ar_receivable_applications_all ra
                  WHERE ra.applied_customer_trx_id = trx.customer_trx_id
                    AND ra.status = 'APP'
                    AND ra.gl_date <= TO_DATE(:p_checkdate_apar, 'DDMMYYYY')), 0) AS UnpaidAmountCurr,
        trx.trx_number                                 AS InvoiceNo,
        p.period_year                                  AS FinancialYear,
        p.period_num                                   AS Period,
        NVL(u.user_name, 'NOT AVAILABLE')              AS "User"
     FROM
        ar.ra_customer_trx_all trx
        JOIN ar.ra_cust_trx_line_gl_dist_all rec
            ON  rec.customer_trx_id = trx.customer_trx_id
            AND rec.account_class = 'REC'
            AND rec.latest_rec_flag = 'Y'
        JOIN ar.hz_cust_accounts ca
            ON  ca.cust_account_id = trx.bill_to_customer_id
        JOIN gl.gl_code_combinations gc
            ON  gc.code_combination_id = rec.code_combination_id
        JOIN gl.gl_sets_of_books led
            ON  led.set_of_books_id = trx.set_of_books_id
        JOIN gl.gl_periods p
            ON  p.period_set_name = led.period_set_name
            AND p.adjustment_period_flag = 'N'
            AND rec.gl_date BETWEEN p.start_date AND p.end_date
        LEFT JOIN applsys.fnd_user u
            ON  u.user_id = trx.created_by
     WHERE
        trx.set_of_books_id = :p_ledger_id
        AND trx.complete_flag = 'Y'
        AND gc.{0} = :p_balancing_segment
        AND rec.gl_date <= TO_DATE(:p_checkdate_apar, 'DDMMYYYY')) open_items
WHERE
    UnpaidAmount <> 0
ORDER BY
    DebtorNo,
    InvoiceNo
