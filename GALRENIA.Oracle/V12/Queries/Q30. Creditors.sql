-- Suppliers with invoices in the ledger whose liability account lies in the balancing segment
-- value (slot 0 is the balancing segment column). Address and contacts from the first pay site,
-- payment terms in the language, bank account from the supplier's external bank accounts.
SELECT
    v.segment1                   AS Code,
    v.vendor_name                AS Name,
    s.address_line1              AS address,
    s.city                       AS City,
    s.zip                        AS ZIPCode,
    s.country                    AS Country,
    s.phone                      AS Telephone,
    s.fax                        AS Telefax,
    s.email_address              AS Email,
    t.name                       AS PaymentTerm,
    v.vat_registration_num       AS TaxRegistrationNumber,
    (SELECT MIN(eba.bank_account_num)
       FROM iby.iby_account_owners ao
       JOIN iby.iby_ext_bank_accounts eba
         ON eba.ext_bank_account_id = ao.ext_bank_account_id
      WHERE ao.account_owner_party_id = v.party_id) AS Bankaccount
FROM
    ap.ap_suppliers v
    LEFT JOIN (SELECT vendor_id, MIN(vendor_site_id) AS vendor_site_id
                 FROM ap.ap_supplier_sites_all
                WHERE pay_site_flag = 'Y'
                GROUP BY vendor_id) fs
        ON  fs.vendor_id = v.vendor_id
    LEFT JOIN ap.ap_supplier_sites_all s
        ON  s.vendor_site_id = fs.vendor_site_id
    LEFT JOIN ap.ap_terms_tl t
        ON  t.term_id = v.terms_id
        AND t.language = :p_language
WHERE
    EXISTS (SELECT 1
              FROM ap.ap_invoices_all ai
              JOIN gl.gl_code_combinations gc
                ON gc.code_combination_id = ai.accts_pay_code_combination_id
             WHERE ai.vendor_id = v.vendor_id
               AND ai.set_of_books_id = :p_ledger_id
               AND gc.{0} = :p_balancing_segment)
ORDER BY
    v.segment1
