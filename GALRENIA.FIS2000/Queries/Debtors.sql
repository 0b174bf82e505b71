SELECT DBNR AS ID, DBNAAM AS Name, DBADR AS Address, DBPC AS PostalCode, DBPLTS AS City,
       DBLAND AS Country, DBTEL AS Telephone, DBFAX AS Fax, DBMAIL AS Email,
       DBBTWN AS TaxRegistratioNo, DBBETC AS TermsOfPayment, DBBNK1 AS BankAccount1, DBBNK2 AS BankAccount2
FROM {0}.FBDEB
WHERE DBBDR = {1} AND DBVST = {2}
ORDER BY DBNR
