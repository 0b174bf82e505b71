-- Supplier invoices and their payments in the ledger, in periods from :p_ypf to :p_ypl
-- (year * 100 + period), with the invoice's liability account in the balancing segment value
-- (slot 0). EntryType 1 is an invoice, 2 a payment. Amounts in ledger currency, payments
-- negative.
SELECT
    *
FROM
    (SELECT
        v.segment1                                     AS CreditorNo,
        'Payables'                                     AS JournalCode,
        p.period_year                                  AS FinancialYear,
        p.period_num                                   AS Period,
        ai.invoice_num                                 AS InvoiceNo,
        ai.gl_date                                     AS EntryDate,
        ai.invoice_date                                AS TrxDate,
        (SELECT MIN(ps.due_date)
           FROM ap.ap_payment_schedules_all ps
          WHERE ps.invoice_id = ai.invoice_id)         AS EffectiveDate,
        ai.description                                 AS Description,
        ai.invoice_num                                 AS Reference,
        NVL(ai.base_amount, ai.invoice_amount)
          - NVL((SELECT SUM(NVL(d.base_amount, d.amount))
                   FROM ap.ap_invoice_distributions_all d
                  WHERE d.invoice_id = ai.invoice_id
                    AND d.line_type_lookup_code = 'TAX'), 0) AS NettAmount,
        NVL((SELECT SUM(NVL(d.base_amount, d.amount))
               FROM ap.ap_invoice_distributions_all d
              WHERE d.invoice_id = ai.invoice_id
                AND d.line_type_lookup_code = 'TAX'), 0) AS TaxAmount,
        NVL(ai.base_amount, ai.invoice_amount)         AS TotalAmount,
        NVL(u.user_name, 'NOT AVAILABLE')              AS "User",
        0                                              AS ReductionAmount,
        1                                              AS EntryType
     FROM
        ap.ap_invoices_all ai
        JOIN po.po_vendors v
            ON  v.vendor_id = ai.vendor_id
        JOIN gl.gl_code_combinations gc
            ON  gc.code_combination_id = ai.accts_pay_code_combination_id
        JOIN gl.gl_sets_of_books led
            ON  led.set_of_books_id = ai.set_of_books_id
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
     UNION ALL
     SELECT
        v.segment1                                     AS CreditorNo,
        'Payables'                                     AS JournalCode,
        p.period_year                                  AS FinancialYear,
        p.period_num                                   AS Period,
        ai.invoice_num                                 AS InvoiceNo,
        aip.accounting_date                            AS EntryDate,
        ac.check_date                                  AS TrxDate,
        aip.accounting_date                            AS EffectiveDate,
        ai.description                                 AS Description,
        TO_CHAR(ac.check_number)                       AS Reference,
        0 - NVL(aip.payment_base_amount, aip.amount)   AS NettAmount,
        0                                              AS TaxAmount,
        0 - NVL(aip.payment_base_amount, aip.amount)   AS TotalAmount,
        NVL(u.user_name, 'NOT AVAILABLE')              AS "User",
        NVL(aip.discount_taken, 0)                     AS ReductionAmount,
        2                                              AS EntryType
     FROM
        ap.ap_invoice_payments_all aip
        JOIN ap.ap_checks_all ac
            ON  ac.check_id = aip.check_id
        JOIN ap.ap_invoices_all ai
            ON  ai.invoice_id = aip.invoice_id
        JOIN po.po_vendors v
            ON  v.vendor_id = ai.vendor_id
        JOIN gl.gl_code_combinations gc
            ON  gc.code_combination_id = ai.accts_pay_code_combination_id
        JOIN gl.gl_sets_of_books led
            ON  led.set_of_books_id = ai.set_of_books_id
        JOIN gl.gl_periods p
            ON  p.period_set_name = led.period_set_name
            AND p.adjustment_period_flag = 'N'
            AND aip.accounting_date BETWEEN p.start_date AND p.end_date
        LEFT JOIN applsys.fnd_user u
            ON  u.user_id = aip.created_by
     WHERE
        ai.set_of_books_id = :p_ledger_id
        AND gc.{0} = :p_balancing_segment) entries
WHERE
    FinancialYear * 100 + Period BETWEEN :p_ypf AND :p_ypl
ORDER BY
    FinancialYear,
    Period,
    CreditorNo,
    InvoiceNo,
    EntryType
