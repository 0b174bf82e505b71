-- Customer transactions of AX 4/2009 in the selected dates with their sales tax (TAXTRANS of the
-- voucher, which AX books negative) and the journal: the name of the ledger journal that posted the
-- voucher, else the transaction type as journal category. Mutation type: 1 invoice, 2 payment,
-- 3 credit note.
-- Slots: 0 the quoted company ids, 1 and 2 the first and last date, 3 the creation date column.
SELECT
	CT.TRANSDATE AS Date,
	CT.{3} AS EntryDate,
	CT.AMOUNTMST AS Amount,
	-ISNULL((SELECT SUM(TX.TAXAMOUNT) FROM TAXTRANS TX
		WHERE TX.VOUCHER = CT.VOUCHER AND TX.TRANSDATE = CT.TRANSDATE AND TX.DATAAREAID = CT.DATAAREAID), 0) AS VatAmount,
	CT.ACCOUNTNUM AS DebtorId,
	ISNULL((SELECT MIN(LJT.JOURNALNAME) FROM LEDGERTRANS LT
		JOIN LEDGERJOURNALTABLE LJT ON LJT.JOURNALNUM = LT.JOURNALNUM AND LJT.DATAAREAID = LT.DATAAREAID
		WHERE LT.VOUCHER = CT.VOUCHER AND LT.TRANSDATE = CT.TRANSDATE AND LT.DATAAREAID = CT.DATAAREAID),
		'TALDAVIA_CAT_' + CAST(CT.TRANSTYPE AS nvarchar(10))) AS JournalId,
	CT.VOUCHER AS Reference,
	CT.TXT AS Description,
	CT.INVOICE AS InvoiceNumber,
	CT.DUEDATE AS DueDate,
	CT.CREATEDBY AS UserID,
	CASE WHEN CT.INVOICE = '' THEN 2 WHEN CT.AMOUNTMST < 0 THEN 3 ELSE 1 END AS MutationType
FROM CUSTTRANS CT
WHERE CT.DATAAREAID IN ({0})
	AND CT.TRANSDATE BETWEEN {1} AND {2}
ORDER BY CT.TRANSDATE, CT.VOUCHER, CT.RECID
