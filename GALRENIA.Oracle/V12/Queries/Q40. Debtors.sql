-- Customer accounts with transactions in the ledger: the party's name, address and tax
-- reference, phone and fax contact points, the payment terms of the account profile and the
-- party's bank account.
SELECT
    ca.account_number            AS Code,
    hp.party_name                AS Name,
    hp.address1                  AS address,
    hp.city                      AS City,
    hp.postal_code               AS ZIPCode,
    hp.country                   AS Country,
    (SELECT MIN(cp.phone_number)
       FROM ar.hz_contact_points cp
      WHERE cp.owner_table_name = 'HZ_PARTIES'
        AND cp.owner_table_id = hp.party_id
        AND cp.contact_point_type = 'PHONE'
        AND cp.phone_line_type = 'GEN') AS Telephone,
    (SELECT MIN(cp.phone_number)
       FROM ar.hz_contact_points cp
      WHERE cp.owner_table_name = 'HZ_PARTIES'
        AND cp.owner_table_id = hp.party_id
        AND cp.contact_point_type = 'PHONE'
        AND cp.phone_line_type = 'FAX') AS Telefax,
    (SELECT MIN(t.name)
       FROM ar.hz_customer_profiles pr
       JOIN ar.ra_terms t
         ON t.term_id = pr.standard_terms
      WHERE pr.cust_account_id = ca.cust_account_id) AS PaymentTerm,
    hp.tax_reference             AS TaxRegistrationNo,
    (SELECT MIN(eba.bank_account_num)
       FROM iby.iby_account_owners ao
       JOIN iby.iby_ext_bank_accounts eba
         ON eba.ext_bank_account_id = ao.ext_bank_account_id
      WHERE ao.account_owner_party_id = hp.party_id) AS Bankaccount1
FROM
    ar.hz_cust_accounts ca
    JOIN ar.hz_parties hp
        ON  hp.party_id = ca.party_id
WHERE
    EXISTS (SELECT 1
              FROM ar.ra_customer_trx_all trx
             WHERE trx.bill_to_customer_id = ca.cust_account_id
               AND trx.set_of_books_id = :p_ledger_id)
ORDER BY
    ca.account_number
