-- Opening balance of AX 4/2009: the opening transactions (period code 0) that year-end closing
-- posts at the start of the fiscal year beginning in the given year.
-- Slots: 0 the quoted company ids, 1 the year, 2 the dimension columns.
SELECT
	LT.VOUCHER AS ID,
	LT.ACCOUNTNUM AS Account,
	LT.TXT AS Description,
	LT.TRANSDATE AS EntryDate,
	LT.DOCUMENTDATE AS DocumentDate,
	LT.TRANSDATE AS EffectiveDate,
	CASE WHEN LT.AMOUNTMST > 0 THEN LT.AMOUNTMST ELSE 0 END AS DebitAmount,
	CASE WHEN LT.AMOUNTMST < 0 THEN -LT.AMOUNTMST ELSE 0 END AS CreditAmount
	{2}
FROM LEDGERTRANS LT
WHERE LT.DATAAREAID IN ({0})
	AND LT.PERIODCODE = 0
	AND YEAR(LT.TRANSDATE) = {1}
ORDER BY LT.ACCOUNTNUM, LT.RECID
