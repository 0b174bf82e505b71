SELECT fldNummer AS Nummer, fldOmschrijving AS Omschrijving, fldRekeningsoort AS Soort
  FROM tblGrootboek
 ORDER BY fldNummer
