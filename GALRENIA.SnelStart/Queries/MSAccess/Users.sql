SELECT fldNaam AS Gebruiker, fldVolledigeNaam AS Naam, fldGebruikersgroepID AS Groep
  FROM tblGebruiker
 ORDER BY fldNaam
