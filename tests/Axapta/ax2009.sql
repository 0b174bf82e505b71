-- A hand-made Dynamics AX 2009 database (build 5.0) for the SQL Server stand-in: companies ceu and
-- dat (and the virtual company vir), the fiscal year 2023 of ceu with its opening transactions,
-- a sales invoice (21% tax), a purchase invoice booked in two equal lines, two customer payments.
CREATE TABLE SYSSETUPLOG (RECID bigint, APPBUILD nvarchar(20));
INSERT INTO SYSSETUPLOG VALUES (1, '4.0.2500.116'), (2, '5.0.1500.358');
CREATE TABLE DATAAREA (ID nvarchar(4), NAME nvarchar(60), ISVIRTUAL int);
INSERT INTO DATAAREA VALUES ('ceu', 'Contoso Europe', 0), ('dat', 'Demo data', 0), ('vir', 'Shared tables', 1);
CREATE TABLE COMPANYINFO (DATAAREAID nvarchar(4), NAME nvarchar(60), CITY nvarchar(60));
INSERT INTO COMPANYINFO VALUES ('ceu', 'Contoso Europe', 'Amsterdam'), ('dat', 'Demo data', 'Utrecht');
CREATE TABLE USERINFO (ID nvarchar(8), NAME nvarchar(40));
INSERT INTO USERINFO VALUES ('admin', 'Administrator'), ('jdoe', 'John Doe');

CREATE TABLE LEDGERPERIOD (DATAAREAID nvarchar(4), PERIODSTART datetime, PERIODEND datetime, PERIODCODE int, COMMENTS nvarchar(60));
INSERT INTO LEDGERPERIOD VALUES ('ceu', '2023-01-01 00:00:00', '2023-01-01 00:00:00', 0, 'Opening'), ('ceu', '2023-12-31 00:00:00', '2023-12-31 00:00:00', 2, 'Closing');
INSERT INTO LEDGERPERIOD SELECT 'ceu', date('2023-01-01', '+' || n || ' month') || ' 00:00:00', date('2023-01-01', '+' || (n + 1) || ' month', '-1 day') || ' 00:00:00', 1, 'Period ' || (n + 1)
FROM (WITH RECURSIVE m(n) AS (SELECT 0 UNION ALL SELECT n + 1 FROM m WHERE n < 11) SELECT n FROM m);
INSERT INTO LEDGERPERIOD VALUES ('dat', '2023-01-01 00:00:00', '2023-12-31 00:00:00', 1, 'Year');

-- Account types: 1 revenue, 2 cost, 3 balance, 4 asset, 5 liability.
CREATE TABLE LEDGERTABLE (DATAAREAID nvarchar(4), ACCOUNTNUM nvarchar(20), ACCOUNTNAME nvarchar(60), ACCOUNTPLTYPE int);
INSERT INTO LEDGERTABLE VALUES ('ceu', '1100', 'Bank', 4), ('ceu', '1300', 'Customers', 4), ('ceu', '1600', 'Vendors', 5), ('ceu', '1800', 'Sales tax', 5),
  ('ceu', '1810', 'Input tax', 4), ('ceu', '2000', 'Equity', 3), ('ceu', '4000', 'Purchases', 2), ('ceu', '8000', 'Revenue', 1), ('dat', '9999', 'Other', 3);
CREATE TABLE DIMENSIONS (DATAAREAID nvarchar(4), DIMENSIONCODE int, NUM nvarchar(10), DESCRIPTION nvarchar(60));
INSERT INTO DIMENSIONS VALUES ('ceu', 0, 'SALES', 'Sales department'), ('ceu', 0, 'ADMIN', 'Administration'), ('ceu', 1, 'CC1', 'Cost centre one');
CREATE TABLE LEDGERJOURNALNAME (DATAAREAID nvarchar(4), JOURNALNAME nvarchar(10), NAME nvarchar(60), JOURNALTYPE int, OFFSETACCOUNTTYPE int, OFFSETACCOUNT nvarchar(20));
INSERT INTO LEDGERJOURNALNAME VALUES ('ceu', 'Bank', 'Bank journal', 15, 0, '1100'), ('ceu', 'VendInv', 'Vendor invoices', 2, 2, 'V20');
CREATE TABLE LEDGERJOURNALTABLE (DATAAREAID nvarchar(4), JOURNALNUM nvarchar(10), JOURNALNAME nvarchar(10));
INSERT INTO LEDGERJOURNALTABLE VALUES ('ceu', 'J-001', 'Bank');

CREATE TABLE LEDGERTRANS (RECID bigint, DATAAREAID nvarchar(4), VOUCHER nvarchar(20), ACCOUNTNUM nvarchar(20), TRANSDATE datetime, DOCUMENTDATE datetime, TXT nvarchar(60),
  AMOUNTMST decimal(32,6), TRANSTYPE int, JOURNALNUM nvarchar(10), DIMENSION nvarchar(10), DIMENSION2_ nvarchar(10), DIMENSION3_ nvarchar(10), PERIODCODE int,
  CREATEDBY nvarchar(8), CREATEDDATETIME datetime);
INSERT INTO LEDGERTRANS VALUES
  (1, 'ceu', 'OB-1', '1100', '2023-01-01 00:00:00', '2023-01-01 00:00:00', 'Opening', 1000, 0, '', '', '', '', 0, 'admin', '2023-01-02 09:00:00'),
  (2, 'ceu', 'OB-1', '2000', '2023-01-01 00:00:00', '2023-01-01 00:00:00', 'Opening', -1000, 0, '', '', '', '', 0, 'admin', '2023-01-02 09:00:00'),
  (3, 'ceu', 'SI-1', '1300', '2023-01-10 00:00:00', '2023-01-09 00:00:00', 'Invoice INV-1', 121, 2, '', '', '', '', 1, 'jdoe', '2023-01-10 10:00:00'),
  (4, 'ceu', 'SI-1', '8000', '2023-01-10 00:00:00', '2023-01-09 00:00:00', 'Invoice INV-1', -100, 2, '', 'SALES', 'CC1', '', 1, 'jdoe', '2023-01-10 10:00:00'),
  (5, 'ceu', 'SI-1', '1800', '2023-01-10 00:00:00', '2023-01-09 00:00:00', 'Invoice INV-1', -21, 2, '', '', '', '', 1, 'jdoe', '2023-01-10 10:00:00'),
  (6, 'ceu', 'PI-1', '4000', '2023-02-05 00:00:00', '2023-02-03 00:00:00', 'Invoice VINV-77', 25, 3, '', 'ADMIN', '', '', 1, 'jdoe', '2023-02-05 11:00:00'),
  (7, 'ceu', 'PI-1', '4000', '2023-02-05 00:00:00', '2023-02-03 00:00:00', 'Invoice VINV-77', 25, 3, '', 'ADMIN', '', '', 1, 'jdoe', '2023-02-05 11:00:00'),
  (8, 'ceu', 'PI-1', '1810', '2023-02-05 00:00:00', '2023-02-03 00:00:00', 'Invoice VINV-77', 10.5, 3, '', '', '', '', 1, 'jdoe', '2023-02-05 11:00:00'),
  (9, 'ceu', 'PI-1', '1600', '2023-02-05 00:00:00', '2023-02-03 00:00:00', 'Invoice VINV-77', -60.5, 3, '', '', '', '', 1, 'jdoe', '2023-02-05 11:00:00'),
  (10, 'ceu', 'PAY-1', '1100', '2023-02-20 00:00:00', '2023-02-20 00:00:00', 'Payment INV-1', 100, 15, 'J-001', '', '', '', 1, 'jdoe', '2023-02-20 12:00:00'),
  (11, 'ceu', 'PAY-1', '1300', '2023-02-20 00:00:00', '2023-02-20 00:00:00', 'Payment INV-1', -100, 15, 'J-001', '', '', '', 1, 'jdoe', '2023-02-20 12:00:00'),
  (12, 'ceu', 'PAY-2', '1100', '2024-01-15 00:00:00', '2024-01-15 00:00:00', 'Payment INV-1', 21, 15, 'J-001', '', '', '', 1, 'jdoe', '2024-01-15 12:00:00'),
  (13, 'ceu', 'PAY-2', '1300', '2024-01-15 00:00:00', '2024-01-15 00:00:00', 'Payment INV-1', -21, 15, 'J-001', '', '', '', 1, 'jdoe', '2024-01-15 12:00:00'),
  (14, 'dat', 'D-1', '9999', '2023-03-01 00:00:00', '2023-03-01 00:00:00', 'Other company', 5, 0, '', '', '', '', 1, 'admin', '2023-03-01 08:00:00');

CREATE TABLE CUSTTABLE (DATAAREAID nvarchar(4), ACCOUNTNUM nvarchar(20), NAME nvarchar(60), STREET nvarchar(60), ZIPCODE nvarchar(10), CITY nvarchar(60),
  COUNTRYREGIONID nvarchar(10), PHONE nvarchar(20), TELEFAX nvarchar(20), EMAIL nvarchar(60), PAYMTERMID nvarchar(10), VATNUM nvarchar(20), BANKACCOUNT nvarchar(10));
INSERT INTO CUSTTABLE VALUES ('ceu', 'C10', 'Customer Ten', 'Dam 1', '1012 JS', 'Amsterdam', 'NL', '020-1234567', '', 'info@c10.example', 'N30', 'NL001234567B01', 'MAIN');
CREATE TABLE CUSTBANKACCOUNT (DATAAREAID nvarchar(4), CUSTACCOUNT nvarchar(20), ACCOUNTID nvarchar(10), ACCOUNTNUM nvarchar(34), BANKIBAN nvarchar(34));
INSERT INTO CUSTBANKACCOUNT VALUES ('ceu', 'C10', 'MAIN', '123456789', 'NL01BANK0123456789');
CREATE TABLE VENDTABLE (DATAAREAID nvarchar(4), ACCOUNTNUM nvarchar(20), NAME nvarchar(60), STREET nvarchar(60), ZIPCODE nvarchar(10), CITY nvarchar(60),
  COUNTRYREGIONID nvarchar(10), PHONE nvarchar(20), TELEFAX nvarchar(20), EMAIL nvarchar(60), PAYMTERMID nvarchar(10), VATNUM nvarchar(20), BANKACCOUNT nvarchar(10));
INSERT INTO VENDTABLE VALUES ('ceu', 'V20', 'Vendor Twenty', 'Main Street 20', '3511 AA', 'Utrecht', 'NL', '030-7654321', '030-7654322', '', 'N14', 'NL009876543B01', '');
CREATE TABLE VENDBANKACCOUNT (DATAAREAID nvarchar(4), VENDACCOUNT nvarchar(20), ACCOUNTID nvarchar(10), ACCOUNTNUM nvarchar(34), BANKIBAN nvarchar(34));

CREATE TABLE CUSTTRANS (RECID bigint, DATAAREAID nvarchar(4), ACCOUNTNUM nvarchar(20), VOUCHER nvarchar(20), TRANSDATE datetime, INVOICE nvarchar(20), TXT nvarchar(60),
  AMOUNTMST decimal(32,6), AMOUNTCUR decimal(32,6), CURRENCYCODE nvarchar(3), DUEDATE datetime, TRANSTYPE int, CREATEDBY nvarchar(8), CREATEDDATETIME datetime);
INSERT INTO CUSTTRANS VALUES
  (1, 'ceu', 'C10', 'SI-1', '2023-01-10 00:00:00', 'INV-1', 'Invoice INV-1', 121, 121, 'EUR', '2023-02-09 00:00:00', 2, 'jdoe', '2023-01-10 10:00:00'),
  (2, 'ceu', 'C10', 'PAY-1', '2023-02-20 00:00:00', '', 'Payment INV-1', -100, -100, 'EUR', '2023-02-20 00:00:00', 15, 'jdoe', '2023-02-20 12:00:00'),
  (3, 'ceu', 'C10', 'PAY-2', '2024-01-15 00:00:00', '', 'Payment INV-1', -21, -21, 'EUR', '2024-01-15 00:00:00', 15, 'jdoe', '2024-01-15 12:00:00');
CREATE TABLE CUSTSETTLEMENT (DATAAREAID nvarchar(4), TRANSRECID bigint, TRANSDATE datetime, SETTLEAMOUNTMST decimal(32,6), SETTLEAMOUNTCUR decimal(32,6));
INSERT INTO CUSTSETTLEMENT VALUES ('ceu', 1, '2023-02-20 00:00:00', 100, 100), ('ceu', 2, '2023-02-20 00:00:00', -100, -100),
  ('ceu', 1, '2024-01-15 00:00:00', 21, 21), ('ceu', 3, '2024-01-15 00:00:00', -21, -21);
CREATE TABLE VENDTRANS (RECID bigint, DATAAREAID nvarchar(4), ACCOUNTNUM nvarchar(20), VOUCHER nvarchar(20), TRANSDATE datetime, INVOICE nvarchar(20), TXT nvarchar(60),
  AMOUNTMST decimal(32,6), AMOUNTCUR decimal(32,6), CURRENCYCODE nvarchar(3), DUEDATE datetime, TRANSTYPE int, CREATEDBY nvarchar(8), CREATEDDATETIME datetime);
INSERT INTO VENDTRANS VALUES
  (1, 'ceu', 'V20', 'PI-1', '2023-02-05 00:00:00', 'VINV-77', 'Invoice VINV-77', -60.5, -60.5, 'EUR', '2023-03-07 00:00:00', 3, 'jdoe', '2023-02-05 11:00:00');
CREATE TABLE VENDSETTLEMENT (DATAAREAID nvarchar(4), TRANSRECID bigint, TRANSDATE datetime, SETTLEAMOUNTMST decimal(32,6), SETTLEAMOUNTCUR decimal(32,6));

CREATE TABLE TAXTRANS (DATAAREAID nvarchar(4), VOUCHER nvarchar(20), TRANSDATE datetime, TAXCODE nvarchar(10), TAXAMOUNT decimal(32,6));
INSERT INTO TAXTRANS VALUES ('ceu', 'SI-1', '2023-01-10 00:00:00', 'HIGH', -21), ('ceu', 'PI-1', '2023-02-05 00:00:00', 'HIGH', 10.5);
CREATE TABLE TAXTABLE (DATAAREAID nvarchar(4), TAXCODE nvarchar(10), TAXNAME nvarchar(60), TAXACCOUNTGROUP nvarchar(10));
INSERT INTO TAXTABLE VALUES ('ceu', 'HIGH', 'VAT high', 'VAT');
CREATE TABLE TAXDATA (DATAAREAID nvarchar(4), TAXCODE nvarchar(10), TAXFROMDATE datetime, TAXTODATE datetime, TAXVALUE decimal(32,6));
INSERT INTO TAXDATA VALUES ('ceu', 'HIGH', '2001-01-01 00:00:00', '2012-09-30 00:00:00', 19), ('ceu', 'HIGH', '2012-10-01 00:00:00', '1900-01-01 00:00:00', 21);
CREATE TABLE TAXLEDGERACCOUNTGROUP (DATAAREAID nvarchar(4), TAXACCOUNTGROUP nvarchar(10), TAXOUTGOINGACCOUNT nvarchar(20), TAXINCOMINGACCOUNT nvarchar(20));
INSERT INTO TAXLEDGERACCOUNTGROUP VALUES ('ceu', 'VAT', '1800', '1810');
