-- The user groups.
SELECT fldGebruikersgroepID AS Groep, fldNaam AS Naam
  FROM tblGebruikersgroep
 ORDER BY fldGebruikersgroepID
