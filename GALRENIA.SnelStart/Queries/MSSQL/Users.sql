-- The users with the group they belong to.
SELECT fldNaam AS Gebruiker, fldVolledigeNaam AS Naam, fldGebruikersgroepID AS Groep
  FROM tblGebruiker
 ORDER BY fldNaam
