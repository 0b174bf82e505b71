-- The cost centres (kostenplaatsen), the one dimension of the entries.
SELECT fldNummer AS Nummer, fldOmschrijving AS Omschrijving
  FROM tblKostenplaats
 ORDER BY fldNummer
