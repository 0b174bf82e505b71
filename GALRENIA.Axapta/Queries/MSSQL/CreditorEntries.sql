-- Vendor transactions of AX 4/2009 in the selected dates with their purchase tax (TAXTRANS of the
-- voucher, which AX books positive) and the journal: the name of the ledger journal that posted the
-- voucher, else the transaction type as journal category. Mutation type: 1 invoice, 2 payment,
-- 3 credit note.
-- Slots: 0 the quoted company ids, 1 and 2 the first and last date, 3 the creation date column.
SELECT
	VT.TRANSDATE AS Date,
	VT.{3} AS EntryDate,
	VT.AMOUNTMST AS Amount,
	-ISNULL((SELECT SUM(TX.TAXAMOUNT) FROM TAXTRANS TX
		WHERE TX.VOUCHER = VT.VOUCHER AND TX.TRANSDATE = VT.TRANSDATE AND TX.DATAAREAID = VT.DATAAREAID), 0) AS VatAmount,
	VT.ACCOUNTNUM AS CreditorId,
	ISNULL((SELECT MIN(LJT.JOURNALNAME) FROM LEDGERTRANS LT
		JOIN LEDGERJOURNALTABLE LJT ON LJT.JOURNALNUM = LT.JOURNALNUM AND LJT.DATAAREAID = LT.DATAAREAID
		WHERE LT.VOUCHER = VT.VOUCHER AND LT.TRANSDATE = VT.TRANSDATE AND LT.DATAAREAID = VT.DATAAREAID),
		'TALDAVIA_CAT_' + CAST(VT.TRANSTYPE AS nvarchar(10))) AS JournalId,
	VT.VOUCHER AS Reference,
	VT.TXT AS Description,
	VT.INVOICE AS InvoiceNumber,
	VT.DUEDATE AS DueDate,
	VT.CREATEDBY AS UserID,
	CASE WHEN VT.INVOICE = '' THEN 2 WHEN VT.AMOUNTMST > 0 THEN 3 ELSE 1 END AS MutationType
FROM VENDTRANS VT
WHERE VT.DATAAREAID IN ({0})
	AND VT.TRANSDATE BETWEEN {1} AND {2}
ORDER BY VT.TRANSDATE, VT.VOUCHER, VT.RECID
