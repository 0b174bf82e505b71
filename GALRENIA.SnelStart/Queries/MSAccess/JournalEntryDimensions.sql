SELECT fldNummer AS Nummer, fldOmschrijving AS Omschrijving
  FROM tblKostenplaats
 ORDER BY fldNummer
