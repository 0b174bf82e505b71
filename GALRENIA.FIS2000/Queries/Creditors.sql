SELECT CRNR AS ID, CRNAAM AS Name, CRADR AS Address, CRPC AS PostalCode, CRPLTS AS City,
       CRLAND AS Country, CRTEL AS Telephone, CRFAX AS Fax, CRMAIL AS Email,
       CRBTWN AS TaxRegistratioNo, CRBETC AS TermsOfPayment, CRBNK1 AS BankAccount1, CRBNK2 AS BankAccount2
FROM {0}.FBCRED
WHERE CRBDR = {1} AND CRVST = {2}
ORDER BY CRNR
