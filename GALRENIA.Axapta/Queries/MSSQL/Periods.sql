-- Ledger periods of AX 4/2009. Type is the period code: 0 opening, 1 operating, 2 closing.
-- Slot 0: the quoted company ids.
SELECT
	PERIODCODE AS Type,
	COMMENTS AS Description,
	PERIODSTART AS DateBegin,
	PERIODEND AS DateEnd
FROM LEDGERPERIOD
WHERE DATAAREAID IN ({0})
ORDER BY PERIODSTART, PERIODCODE
