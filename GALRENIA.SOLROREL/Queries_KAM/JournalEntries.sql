SELECT A.D_LFDNR AS EntryNumber, A.D_JOURNAL AS JournalCode, CAST(SUBSTR(A.D_BUCDAT, 5, 2) AS INTEGER) AS Period,
       A.D_ERFDAT AS EntryDate, A.D_BELDAT AS DocumentDate, A.D_KTOS AS LedgerAccountCode, A.D_TEXT AS DescriptionLedger,
       A.D_RECHNR AS InvoiceNumber,
       CASE WHEN P.P_BEZTYP IN ({7}) THEN '' ELSE A.D_PERSNR END AS DebtorCode,
       CASE WHEN P.P_BEZTYP IN ({7}) THEN A.D_PERSNR ELSE '' END AS CreditorCode,
       A.D_MWSTKZ AS VATCode, A.D_MWSTBTR AS VatAmount, A.D_BENUTZER AS UserCode, A.D_BETRAG AS Amount, A.D_STORNO AS StorNo,
       A.D_GLIED AS Dimension1, A.D_GLIED || '.' || A.D_KTOS AS Dimension2, A.D_MASSN AS Dimension3, A.D_VEVO AS Dimension4,
       A.O_BELKRE || A.O_NUMKRE AS Dimension5,
       A.O_HAUHAL || ' ' || A.O_BELKRE || ' ' || A.O_NUMKRE || ' ' || A.O_BELNUM || ' ' || A.O_POSNUM || ' ' || A.O_LAUNUM AS Dimension6,
       A.O_BELNUM AS Dimension7
FROM {0}.BUCHUNG A
LEFT JOIN {0}.PERSON P ON P.P_MANDNR = A.D_MANDNR AND P.P_HAUHAL = {6} AND P.P_PERSNR = A.D_PERSNR
WHERE A.D_MANDNR = {1} AND A.D_HAUHAL = {2} AND A.D_BUCDAT BETWEEN {3} AND {4}
ORDER BY A.D_BUCDAT, A.D_LFDNR
