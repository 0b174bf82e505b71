-- Customer transactions and the receipts applied to them in the ledger, in periods from :p_ypf
-- to :p_ypl (year * 100 + period), with the receivable account in the balancing segment value
-- (slot 0). EntryType 1 is an invoice, 2 a payment. Amounts in ledger currency, receipts
-- negative.
SELECT
    *
FROM
    (SELECT
        ca.account_number                              AS DebtorNo,
        'Receivables'                                  AS JournalCode,
        p.period_year                                  AS FinancialYear,
        p.period_num                                   AS Period,
        trx.trx_number                                 AS InvoiceNo,
        rec.gl_date                                    AS EntryDate,
        trx.trx_date                                   AS InvoiceDate,
        (SELECT MIN(ps.due_date)
           FROM ar.ar_payment_schedules_all ps
          WHERE ps.customer_trx_id = trx.customer_trx_id) AS EffectiveDate,
        trx.comments                                   AS Description,
        trx.trx_number                                 AS Reference,
        rec.acctd_amount
          - NVL((SELECT SUM(tax.acctd_amount)
                   FROM ar.ra_cust_trx_line_gl_dist_all tax
                  WHERE tax.customer_trx_id = trx.customer_trx_id
                    AND tax.account_class = 'TAX'), 0) AS NettAmount,
        NVL((SELECT SUM(tax.acctd_amount)
               FROM ar.ra_cust_trx_line_gl_dist_all tax
              WHERE tax.customer_trx_id = trx.customer_trx_id
                AND tax.account_class = 'TAX'), 0)    AS TaxAmount,
        rec.acctd_amount                               AS TotalAmount,
        NVL(u.user_name, 'NOT AVAILABLE')              AS "User",
        1                                              AS EntryType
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
        JOIN gl.gl_ledgers led
            ON  led.ledger_id = trx.set_of_books_id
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
     UNION ALL
     SELECT
        ca.account_number                              AS DebtorNo,
        'Receivables'                                  AS JournalCode,
        p.period_year                                  AS FinancialYear,
        p.period_num                                   AS Period,
        trx.trx_number                                 AS InvoiceNo,
        ra.gl_date                                     AS EntryDate,
        cr.receipt_date                                AS InvoiceDate,
        ra.apply_date                                  AS EffectiveDate,
        trx.comments                                   AS Description,
        cr.receipt_number                              AS Reference,
        0 - ra.acctd_amount_applied_to                 AS NettAmount,
        0                                              AS TaxAmount,
        0 - ra.acctd_amount_applied_to                 AS TotalAmount,
        NVL(u.user_name, 'NOT AVAILABLE')              AS "User",
        2                                              AS EntryType
     FROM
        ar.ar_receivable_applications_all ra
        JOIN ar.ar_cash_receipts_all cr
            ON  cr.cash_receipt_id = ra.cash_receipt_id
        JOIN ar.ra_customer_trx_all trx
            ON  trx.customer_trx_id = ra.applied_customer_trx_id
        JOIN ar.ra_cust_trx_line_gl_dist_all rec
            ON  rec.customer_trx_id = trx.customer_trx_id
            AND rec.account_class = 'REC'
            AND rec.latest_rec_flag = 'Y'
        JOIN ar.hz_cust_accounts ca
            ON  ca.cust_account_id = trx.bill_to_customer_id
        JOIN gl.gl_code_combinations gc
            ON  gc.code_combination_id = rec.code_combination_id
        JOIN gl.gl_ledgers led
            ON  led.ledger_id = trx.set_of_books_id
        JOIN gl.gl_periods p
            ON  p.period_set_name = led.period_set_name
            AND p.adjustment_period_flag = 'N'
            AND ra.gl_date BETWEEN p.start_date AND p.end_date
        LEFT JOIN applsys.fnd_user u
            ON  u.user_id = ra.created_by
     WHERE
        trx.set_of_books_id = :p_ledger_id
        AND ra.status = 'APP'
        AND gc.{0} = :p_balancing_segment) entries
WHERE
    FinancialYear * 100 + Period BETWEEN :p_ypf AND :p_ypl
ORDER BY
    FinancialYear,
    Period,
    DebtorNo,
    InvoiceNo,
    EntryType
