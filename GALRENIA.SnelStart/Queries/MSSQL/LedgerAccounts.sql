-- The general ledger accounts; fldRekeningsoort 1 is a balance sheet account, 2 profit and loss.
SELECT fldNummer AS Nummer, fldOmschrijving AS Omschrijving, fldRekeningsoort AS Soort
  FROM tblGrootboek
 ORDER BY fldNummer
