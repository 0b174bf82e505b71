-- Main accounts of the company's chart of accounts (AX 2012). Type as the reader takes it:
-- 0 to 2 balance sheet, above that profit and loss; AX's account types 3 (balance sheet),
-- 4 (asset), 5 (liability) and 6 (equity) are the balance sheet accounts.
-- Slot 0: the quoted company ids.
SELECT
	MA.MAINACCOUNTID AS Id,
	MA.NAME AS Description,
	CASE WHEN MA.TYPE IN (3, 4, 5, 6) THEN 0 ELSE 3 END AS Type
FROM MAINACCOUNT MA
JOIN LEDGER L ON L.CHARTOFACCOUNTS = MA.LEDGERCHARTOFACCOUNTS
JOIN DIRPARTYTABLE CI ON CI.RECID = L.PRIMARYFORLEGALENTITY
WHERE CI.DATAAREA IN ({0})
ORDER BY MA.MAINACCOUNTID
