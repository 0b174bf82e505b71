SELECT A.D_LFDNR AS EntryNo, A.D_JOURNAL AS JournalCode, SUBSTR(A.D_BUCDAT, 1, 6) || '01' AS YearPeriod,
       A.D_ERFDAT AS EntryDate, A.D_BELDAT AS DocumentDate,
       A.D_KTOS AS LedgerAccountCode_Debit, A.D_KTOH AS LedgerAccountCode_Credit, A.D_TEXT AS Description, A.D_BETRAG AS Amount,
       CASE WHEN P.P_BEZTYP IN ({7}) THEN '' ELSE A.D_PERSNR END AS DebtorCode,
       CASE WHEN P.P_BEZTYP IN ({7}) THEN A.D_PERSNR ELSE '' END AS CreditorCode,
       A.D_RECHNR AS InvoiceNumber, A.D_BENUTZER AS UserCode,
       A.O_BELNUM || A.O_POSNUM AS Dimension1,
       A.D_PROST1S || A.D_PROST2S || A.D_PROST3S || A.D_PROST4S || A.D_PROST5S AS Dimension2,
       A.D_ASLS || A.D_AUFNUMS AS Dimension3, A.D_KSTS AS Dimension4_Debit, A.D_KSTH AS Dimension4_Credit,
       A.D_MATKTO AS Dimension5, A.D_ANLAGE AS Dimension6, A.O_BELKRE || A.O_NUMKRE AS Dimension7,
       A.O_HAUHAL || ' ' || A.O_BELKRE || ' ' || A.O_NUMKRE || ' ' || A.O_BELNUM || ' ' || A.O_POSNUM || ' ' || A.O_LAUNUM AS Dimension8,
       A.O_BELNUM AS Dimension9
FROM {0}.BUCHUNG A
LEFT JOIN {0}.PERSON P ON P.P_MANDNR = A.D_MANDNR AND P.P_HAUHAL = {6} AND P.P_PERSNR = A.D_PERSNR
WHERE A.D_MANDNR = {1} AND A.D_HAUHAL = {2} AND A.D_BUCDAT BETWEEN {3} AND {4}
ORDER BY A.D_BUCDAT, A.D_LFDNR
