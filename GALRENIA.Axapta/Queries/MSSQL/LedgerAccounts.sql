-- Chart of accounts of AX 4/2009 (LEDGERTABLE). Type as the reader takes it: 0 to 2 balance
-- sheet, above that profit and loss; AX's account types 3 (balance), 4 (asset) and 5 (liability)
-- are the balance sheet accounts. Slot 0: the quoted company ids.
SELECT
	ACCOUNTNUM AS Id,
	ACCOUNTNAME AS Description,
	CASE WHEN ACCOUNTPLTYPE IN (3, 4, 5) THEN 0 ELSE 3 END AS Type
FROM LEDGERTABLE
WHERE DATAAREAID IN ({0})
ORDER BY ACCOUNTNUM
