-- The relations marked as debtors (fldKlant).
SELECT fldRelatiecode AS Relatiecode, fldNaam AS Naam, fldAdres AS Adres, fldPostcode AS Postcode, fldPlaats AS Plaats,
       fldLand AS Land, fldPostadres AS Postadres, fldPostPostcode AS PostPostcode, fldPostPlaats AS PostPlaats,
       fldPostLand AS PostLand, fldTelefoon AS Telefoon, fldFax AS Fax, fldEmail AS Email, fldWebsite AS Website,
       fldBtwNummer AS BtwNummer, fldIban AS Iban, fldBetalingstermijn AS Betalingstermijn
  FROM tblRelatie
 WHERE fldKlant <> 0
 ORDER BY fldRelatiecode
