-- Supplier invoices of the ledger open on the check date :p_checkdate_apar (DDMMYYYY): booked on
-- or before it, in a period up to :p_ypl (year * 100 + period), with the liability account in the
-- balancing segment value (slot 0), less the payments accounted on or before it. Amounts in
-- ledger currency and in the invoice currency.
SELECT
    *
FROM
    (SELECT
        v.segment1                                     AS CreditorNo,
        ai.description                                 AS Description,
        ai.invoice_currency_code                       AS CurrencyCode,
        ai.invoice_date                                AS InvoiceDate,
        (SELECT MIN(ps.due_date)
           FROM ap.ap_payment_schedules_all ps
          WHERE ps.invoice_id = ai.invoice_id)         AS DueDate,
        NVL(ai.base_amount, ai.invoice_amount)         AS InvoiceAmount,
        NVL(ai.base_amount, ai.invoice_amount)
          - NVL((SELECT SUM(NVL(aip.payment_base_amount, aip.amount))
                   FROM ap.ap_invoice_payments_all aip
                  WHERE aip.invoice_id = ai.invoice_id
                    AND aip.accounting_date <= TO_DATE(:p_checkdate_apar, 'DDMMYYYY')), 0) AS UnpaidAmount,
        ai.invoice_amount                              AS InvoiceAmountCurr,
        ai.invoice_amount
          - NVL((SELECT SUM(aip.amount)
                   FROM ap.ap_invoice_payments_all aip
                  WHERE aip.invoice_id = ai.invoice_id
                    AND aip.accounting_date <= TO_DATE(:p_checkdate_apar, 'DDMMYYYY')), 0) AS UnpaidAmountCurr,
        ai.invoice_num                                 AS InvoiceNo,
        p.period_year                                  AS FinancialYear,
        p.period_num                                   AS Period,
        NVL(u.user_name, 'NOT AVAILABLE')              AS "User"
     FROM
        ap.ap_invoices_all ai
        JOIN ap.ap_suppliers v
            ON  v.vendor_id = ai.vendor_id
        JOIN gl.gl_code_combinations gc
            ON  gc.code_combination_id = ai.accts_pay_code_combination_id
        JOIN gl.gl_ledgers led
            ON  led.ledger_id = ai.set_of_books_id
        JOIN gl.gl_periods p
            ON  p.period_set_name = led.period_set_name
            AND p.adjustment_period_flag = 'N'
            AND ai.gl_date BETWEEN p.start_date AND p.end_date
        LEFT JOIN applsys.fnd_user u
            ON  u.user_id = ai.created_by
     WHERE
        ai.set_of_books_id = :p_ledger_id
        AND ai.cancelled_date IS NULL
        AND gc.{0} = :p_balancing_segment
        AND ai.gl_date <= TO_DATE(:p_checkdate_apar, 'DDMMYYYY')
        AND p.period_year * 100 + p.period_num <= :p_ypl) open_items
WHERE
    UnpaidAmount <> 0
ORDER BY
    CreditorNo,
    InvoiceNo
