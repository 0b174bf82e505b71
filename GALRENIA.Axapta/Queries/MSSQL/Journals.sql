-- Journal names of AX 4/2009; the offset account when it is a ledger account (offset account
-- type 0). Type is the journal type. Slot 0: the quoted company ids.
SELECT
	JOURNALNAME AS Id,
	NAME AS Description,
	CASE WHEN OFFSETACCOUNTTYPE = 0 THEN OFFSETACCOUNT ELSE '' END AS LedgerAccountId,
	JOURNALTYPE AS Type
FROM LEDGERJOURNALNAME
WHERE DATAAREAID IN ({0})
ORDER BY JOURNALNAME
