-- Sales tax codes of AX 4/2009 with the latest percentage valid in the selected dates (an empty
-- TAXTODATE, 1900-01-01, is open-ended) and the accounts of their ledger posting group: outgoing
-- (sales) tax is payable, incoming (purchase) tax receivable.
-- Slots: 0 the quoted company ids, 1 and 2 the first and last date.
SELECT
	T.TAXCODE AS ID,
	T.TAXNAME AS Description,
	ISNULL((SELECT TOP 1 D.TAXVALUE FROM TAXDATA D
		WHERE D.TAXCODE = T.TAXCODE AND D.DATAAREAID = T.DATAAREAID
			AND D.TAXFROMDATE <= {2} AND (D.TAXTODATE >= {1} OR D.TAXTODATE = '19000101')
		ORDER BY D.TAXFROMDATE DESC), 0) AS Percentage,
	ISNULL(G.TAXOUTGOINGACCOUNT, '') AS LedgerAccountPayable,
	ISNULL(G.TAXINCOMINGACCOUNT, '') AS LedgerAccountReceivable
FROM TAXTABLE T
LEFT JOIN TAXLEDGERACCOUNTGROUP G ON G.TAXACCOUNTGROUP = T.TAXACCOUNTGROUP AND G.DATAAREAID = T.DATAAREAID
WHERE T.DATAAREAID IN ({0})
ORDER BY T.TAXCODE
