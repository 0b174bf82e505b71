-- A hand-made Oracle E-Business Suite R12 extract for the Oracle client stand-in: ledger 1 "Vision
-- NL" (chart 101: company, account, cost center; company is the balancing segment), a year of
-- periods, opening balances, journals, one supplier and one customer with an open item each.
-- OracleTests builds the R11 file from the same text under the R11 names of the tables.
CREATE TABLE fnd_product_groups (release_name TEXT);
INSERT INTO fnd_product_groups VALUES ('12.1.3');
CREATE TABLE "v$instance" (version TEXT);
INSERT INTO "v$instance" VALUES ('11.2.0.4.0');
CREATE TABLE fnd_user (user_id INTEGER, user_name TEXT, description TEXT);
INSERT INTO fnd_user VALUES (1001, 'JDOE', 'John Doe'), (1002, 'MSMITH', 'Mary Smith'), (1003, 'SYSADMIN', 'System Administrator');
CREATE TABLE fnd_responsibility (responsibility_id INTEGER, application_id INTEGER, responsibility_key TEXT);
INSERT INTO fnd_responsibility VALUES (20420, 101, 'GENERAL_LEDGER_SUPER_USER');
CREATE TABLE fnd_responsibility_tl (responsibility_id INTEGER, application_id INTEGER, language TEXT, responsibility_name TEXT);
INSERT INTO fnd_responsibility_tl VALUES (20420, 101, 'US', 'General Ledger Super User'), (20420, 101, 'NL', 'Grootboek superuser');

CREATE TABLE gl_ledgers (ledger_id INTEGER, name TEXT, chart_of_accounts_id INTEGER, currency_code TEXT, period_set_name TEXT);
INSERT INTO gl_ledgers VALUES (1, 'Vision NL', 101, 'EUR', 'Accounting');
CREATE TABLE fnd_id_flex_segments (application_id INTEGER, id_flex_code TEXT, id_flex_num INTEGER, application_column_name TEXT, segment_num INTEGER, flex_value_set_id INTEGER);
INSERT INTO fnd_id_flex_segments VALUES (101, 'GL#', 101, 'SEGMENT1', 1, 1001), (101, 'GL#', 101, 'SEGMENT2', 2, 1002), (101, 'GL#', 101, 'SEGMENT3', 3, 1003);
CREATE TABLE fnd_id_flex_segments_tl (application_id INTEGER, id_flex_code TEXT, id_flex_num INTEGER, application_column_name TEXT, language TEXT, form_left_prompt TEXT);
INSERT INTO fnd_id_flex_segments_tl VALUES (101, 'GL#', 101, 'SEGMENT1', 'US', 'Company'), (101, 'GL#', 101, 'SEGMENT2', 'US', 'Account'), (101, 'GL#', 101, 'SEGMENT3', 'US', 'Cost Center');
CREATE TABLE fnd_segment_attribute_values (application_id INTEGER, id_flex_code TEXT, id_flex_num INTEGER, application_column_name TEXT, segment_attribute_type TEXT, attribute_value TEXT);
INSERT INTO fnd_segment_attribute_values VALUES
  (101, 'GL#', 101, 'SEGMENT1', 'GL_BALANCING', 'Y'), (101, 'GL#', 101, 'SEGMENT1', 'GL_ACCOUNT', 'N'),
  (101, 'GL#', 101, 'SEGMENT2', 'GL_BALANCING', 'N'), (101, 'GL#', 101, 'SEGMENT2', 'GL_ACCOUNT', 'Y'),
  (101, 'GL#', 101, 'SEGMENT3', 'GL_BALANCING', 'N'), (101, 'GL#', 101, 'SEGMENT3', 'GL_ACCOUNT', 'N');
-- compiled_value_attributes of an account: allow budgeting, allow posting, account type
CREATE TABLE fnd_flex_values (flex_value_id INTEGER, flex_value_set_id INTEGER, flex_value TEXT, summary_flag TEXT, compiled_value_attributes TEXT);
INSERT INTO fnd_flex_values VALUES
  (1, 1001, '01', 'N', NULL), (2, 1001, '02', 'N', NULL),
  (3, 1002, '0500', 'N', 'Y' || char(10) || 'Y' || char(10) || 'O'), (4, 1002, '1100', 'N', 'Y' || char(10) || 'Y' || char(10) || 'A'),
  (5, 1002, '1300', 'N', 'Y' || char(10) || 'Y' || char(10) || 'A'), (6, 1002, '1600', 'N', 'Y' || char(10) || 'Y' || char(10) || 'L'),
  (7, 1002, '4000', 'N', 'Y' || char(10) || 'Y' || char(10) || 'E'), (8, 1002, '8000', 'N', 'Y' || char(10) || 'Y' || char(10) || 'R'),
  (9, 1002, 'T', 'Y', 'Y' || char(10) || 'N' || char(10) || 'A'),
  (10, 1003, '000', 'N', NULL), (11, 1003, '100', 'N', NULL);
CREATE TABLE fnd_flex_values_tl (flex_value_id INTEGER, language TEXT, description TEXT);
INSERT INTO fnd_flex_values_tl VALUES
  (1, 'US', 'Vision Nederland'), (2, 'US', 'Vision Belgie'), (3, 'US', 'Equity'), (4, 'US', 'Bank'), (5, 'US', 'Receivables'),
  (6, 'US', 'Payables'), (7, 'US', 'Expenses'), (8, 'US', 'Revenue'), (9, 'US', 'Total'), (10, 'US', 'No cost center'), (11, 'US', 'Sales'),
  (1, 'NL', 'Vision Nederland BV');
CREATE TABLE gl_code_combinations (code_combination_id INTEGER, chart_of_accounts_id INTEGER, segment1 TEXT, segment2 TEXT, segment3 TEXT, segment4 TEXT, segment5 TEXT, segment6 TEXT, segment7 TEXT, segment8 TEXT, segment9 TEXT, segment10 TEXT);
INSERT INTO gl_code_combinations (code_combination_id, chart_of_accounts_id, segment1, segment2, segment3) VALUES
  (1, 101, '01', '1100', '000'), (2, 101, '01', '1300', '000'), (3, 101, '01', '1600', '000'), (4, 101, '01', '0500', '000'),
  (5, 101, '01', '8000', '100'), (6, 101, '01', '4000', '100'), (7, 101, '02', '1100', '000');
CREATE TABLE gl_periods (period_set_name TEXT, period_name TEXT, period_year INTEGER, period_num INTEGER, start_date DATE, end_date DATE, adjustment_period_flag TEXT);
INSERT INTO gl_periods VALUES
  ('Accounting', 'JAN-23', 2023, 1, '2023-01-01', '2023-01-31', 'N'), ('Accounting', 'FEB-23', 2023, 2, '2023-02-01', '2023-02-28', 'N'),
  ('Accounting', 'MAR-23', 2023, 3, '2023-03-01', '2023-03-31', 'N'), ('Accounting', 'APR-23', 2023, 4, '2023-04-01', '2023-04-30', 'N'),
  ('Accounting', 'MAY-23', 2023, 5, '2023-05-01', '2023-05-31', 'N'), ('Accounting', 'JUN-23', 2023, 6, '2023-06-01', '2023-06-30', 'N'),
  ('Accounting', 'JUL-23', 2023, 7, '2023-07-01', '2023-07-31', 'N'), ('Accounting', 'AUG-23', 2023, 8, '2023-08-01', '2023-08-31', 'N'),
  ('Accounting', 'SEP-23', 2023, 9, '2023-09-01', '2023-09-30', 'N'), ('Accounting', 'OCT-23', 2023, 10, '2023-10-01', '2023-10-31', 'N'),
  ('Accounting', 'NOV-23', 2023, 11, '2023-11-01', '2023-11-30', 'N'), ('Accounting', 'DEC-23', 2023, 12, '2023-12-01', '2023-12-31', 'N');
CREATE TABLE gl_balances (ledger_id INTEGER, code_combination_id INTEGER, currency_code TEXT, actual_flag TEXT, period_year INTEGER, period_num INTEGER, begin_balance_dr NUMBER, begin_balance_cr NUMBER);
INSERT INTO gl_balances VALUES (1, 1, 'EUR', 'A', 2023, 1, 1000, 0), (1, 4, 'EUR', 'A', 2023, 1, 0, 1000), (1, 7, 'EUR', 'A', 2023, 1, 500, 0);
CREATE TABLE gl_je_headers (je_header_id INTEGER, ledger_id INTEGER, je_source TEXT, period_name TEXT, description TEXT, default_effective_date DATE, creation_date DATE, created_by INTEGER, actual_flag TEXT, status TEXT);
INSERT INTO gl_je_headers VALUES
  (101, 1, 'Manual', 'JAN-23', 'Office supplies', '2023-01-20', '2023-01-21', 1001, 'A', 'P'),
  (102, 1, 'Receivables', 'FEB-23', 'Sales invoices', '2023-02-05', '2023-02-06', 1002, 'A', 'P'),
  (103, 1, 'Payables', 'MAR-23', 'Purchase invoices', '2023-03-10', '2023-03-11', 1002, 'A', 'P'),
  (104, 1, 'Manual', 'JAN-23', 'Belgian cash', '2023-01-25', '2023-01-25', 1001, 'A', 'P');
CREATE TABLE gl_je_lines (je_header_id INTEGER, je_line_num INTEGER, code_combination_id INTEGER, accounted_dr NUMBER, accounted_cr NUMBER, description TEXT, effective_date DATE, reference_1 TEXT, reference_5 TEXT);
INSERT INTO gl_je_lines VALUES
  (101, 1, 6, 200, NULL, NULL, '2023-01-20', NULL, NULL), (101, 2, 1, NULL, 200, NULL, '2023-01-20', NULL, NULL),
  (102, 1, 2, 242, NULL, 'AR-200', '2023-02-05', 'C001', 'AR-200'), (102, 2, 5, NULL, 242, 'AR-200', '2023-02-05', 'C001', 'AR-200'),
  (103, 1, 6, 121, NULL, 'INV-100', '2023-03-10', 'S001', 'INV-100'), (103, 2, 3, NULL, 121, 'INV-100', '2023-03-10', 'S001', 'INV-100'),
  (104, 1, 7, 10, NULL, NULL, '2023-01-25', NULL, NULL);

CREATE TABLE ap_suppliers (vendor_id INTEGER, segment1 TEXT, vendor_name TEXT, party_id INTEGER, terms_id INTEGER, vat_registration_num TEXT);
INSERT INTO ap_suppliers VALUES (501, 'S001', 'Acme Supplies BV', 9501, 10, 'NL001234567B01');
CREATE TABLE ap_supplier_sites_all (vendor_site_id INTEGER, vendor_id INTEGER, pay_site_flag TEXT, address_line1 TEXT, city TEXT, zip TEXT, country TEXT, phone TEXT, fax TEXT, email_address TEXT);
INSERT INTO ap_supplier_sites_all VALUES (601, 501, 'Y', 'Industrieweg 1', 'Utrecht', '3542 AD', 'NL', '030-1234567', '030-1234568', 'ap@acme.example');
CREATE TABLE ap_terms_tl (term_id INTEGER, language TEXT, name TEXT);
INSERT INTO ap_terms_tl VALUES (10, 'US', '30 Days'), (10, 'NL', '30 dagen');
CREATE TABLE ap_invoices_all (invoice_id INTEGER, vendor_id INTEGER, invoice_num TEXT, invoice_date DATE, gl_date DATE, invoice_amount NUMBER, base_amount NUMBER, invoice_currency_code TEXT, description TEXT, set_of_books_id INTEGER, accts_pay_code_combination_id INTEGER, created_by INTEGER, cancelled_date DATE);
INSERT INTO ap_invoices_all VALUES (9001, 501, 'INV-100', '2023-03-08', '2023-03-10', 121, NULL, 'EUR', 'Office chairs', 1, 3, 1002, NULL);
CREATE TABLE ap_invoice_distributions_all (invoice_id INTEGER, line_type_lookup_code TEXT, amount NUMBER, base_amount NUMBER);
INSERT INTO ap_invoice_distributions_all VALUES (9001, 'ITEM', 100, NULL), (9001, 'TAX', 21, NULL);
CREATE TABLE ap_payment_schedules_all (invoice_id INTEGER, due_date DATE);
INSERT INTO ap_payment_schedules_all VALUES (9001, '2023-04-07');
CREATE TABLE ap_checks_all (check_id INTEGER, check_number INTEGER, check_date DATE);
INSERT INTO ap_checks_all VALUES (7001, 5001, '2023-04-15');
CREATE TABLE ap_invoice_payments_all (invoice_id INTEGER, check_id INTEGER, amount NUMBER, payment_base_amount NUMBER, discount_taken NUMBER, accounting_date DATE, created_by INTEGER);
INSERT INTO ap_invoice_payments_all VALUES (9001, 7001, 50, NULL, 0, '2023-04-15', 1001);
-- bank accounts: R12 (Payments) and R11 (Payables bank account uses)
CREATE TABLE iby_ext_bank_accounts (ext_bank_account_id INTEGER, bank_account_num TEXT);
INSERT INTO iby_ext_bank_accounts VALUES (801, 'NL01BANK0123456789'), (802, 'BE02BANK9876543210');
CREATE TABLE iby_account_owners (ext_bank_account_id INTEGER, account_owner_party_id INTEGER);
INSERT INTO iby_account_owners VALUES (801, 9501), (802, 9601);
CREATE TABLE ap_bank_accounts_all (bank_account_id INTEGER, bank_account_num TEXT);
INSERT INTO ap_bank_accounts_all VALUES (801, 'NL01BANK0123456789'), (802, 'BE02BANK9876543210');
CREATE TABLE ap_bank_account_uses_all (external_bank_account_id INTEGER, vendor_id INTEGER, customer_id INTEGER);
INSERT INTO ap_bank_account_uses_all VALUES (801, 501, NULL), (802, NULL, 701);

CREATE TABLE hz_parties (party_id INTEGER, party_name TEXT, address1 TEXT, city TEXT, postal_code TEXT, country TEXT, tax_reference TEXT);
INSERT INTO hz_parties VALUES (9501, 'Acme Supplies BV', 'Industrieweg 1', 'Utrecht', '3542 AD', 'NL', 'NL001234567B01'), (9601, 'Beta Retail NV', 'Marktplein 3', 'Gent', '9000', 'BE', 'BE0123456789');
CREATE TABLE hz_cust_accounts (cust_account_id INTEGER, party_id INTEGER, account_number TEXT);
INSERT INTO hz_cust_accounts VALUES (701, 9601, 'C001');
CREATE TABLE hz_contact_points (owner_table_name TEXT, owner_table_id INTEGER, contact_point_type TEXT, phone_line_type TEXT, phone_number TEXT);
INSERT INTO hz_contact_points VALUES ('HZ_PARTIES', 9601, 'PHONE', 'GEN', '09-2233445'), ('HZ_PARTIES', 9601, 'PHONE', 'FAX', '09-2233446');
CREATE TABLE hz_customer_profiles (cust_account_id INTEGER, standard_terms INTEGER);
INSERT INTO hz_customer_profiles VALUES (701, 4);
CREATE TABLE ra_terms (term_id INTEGER, name TEXT);
INSERT INTO ra_terms VALUES (4, '14 Days');
CREATE TABLE ra_customer_trx_all (customer_trx_id INTEGER, trx_number TEXT, trx_date DATE, bill_to_customer_id INTEGER, invoice_currency_code TEXT, set_of_books_id INTEGER, comments TEXT, created_by INTEGER, complete_flag TEXT);
INSERT INTO ra_customer_trx_all VALUES (8001, 'AR-200', '2023-02-05', 701, 'EUR', 1, 'Shop fittings', 1002, 'Y');
CREATE TABLE ra_cust_trx_line_gl_dist_all (customer_trx_id INTEGER, account_class TEXT, code_combination_id INTEGER, amount NUMBER, acctd_amount NUMBER, gl_date DATE, latest_rec_flag TEXT);
INSERT INTO ra_cust_trx_line_gl_dist_all VALUES (8001, 'REC', 2, 242, 242, '2023-02-05', 'Y'), (8001, 'REV', 5, 200, 200, '2023-02-05', NULL), (8001, 'TAX', 5, 42, 42, '2023-02-05', NULL);
CREATE TABLE ar_payment_schedules_all (customer_trx_id INTEGER, due_date DATE);
INSERT INTO ar_payment_schedules_all VALUES (8001, '2023-02-19');
CREATE TABLE ar_cash_receipts_all (cash_receipt_id INTEGER, receipt_number TEXT, receipt_date DATE);
INSERT INTO ar_cash_receipts_all VALUES (3001, 'RC-1', '2023-03-01');
CREATE TABLE ar_receivable_applications_all (cash_receipt_id INTEGER, applied_customer_trx_id INTEGER, amount_applied NUMBER, acctd_amount_applied_to NUMBER, gl_date DATE, apply_date DATE, status TEXT, created_by INTEGER);
INSERT INTO ar_receivable_applications_all VALUES (3001, 8001, 100, 100, '2023-03-01', '2023-03-01', 'APP', 1001);
CREATE TABLE hr_operating_units (organization_id INTEGER, name TEXT, short_code TEXT, set_of_books_id INTEGER);
INSERT INTO hr_operating_units VALUES (204, 'Vision Operations NL', 'VNL', 1);
