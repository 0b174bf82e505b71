-- The entry lines dated from {0} through {1}; {2} adds the dimension columns.
SELECT b.fldBoekstuk AS Boekstuk, d.fldCode AS Dagboek, g.fldNummer AS Grootboek, b.fldDatum AS Datum,
       b.fldInvoerdatum AS Invoerdatum, b.fldOmschrijving AS Omschrijving, b.fldFactuurnummer AS Factuurnummer,
       b.fldDebet AS Debet, b.fldCredit AS Credit, t.fldCode AS BtwCode, t.fldPercentage AS BtwPercentage,
       b.fldBtwBedrag AS BtwBedrag, r.fldRelatiecode AS Relatiecode, r.fldKlant AS Klant, r.fldLeverancier AS Leverancier,
       u.fldNaam AS Gebruiker{2}
  FROM tblBoeking b
 INNER JOIN tblDagboek d ON d.fldDagboekID = b.fldDagboekID
 INNER JOIN tblGrootboek g ON g.fldGrootboekID = b.fldGrootboekID
  LEFT JOIN tblBtwTarief t ON t.fldBtwTariefID = b.fldBtwTariefID
  LEFT JOIN tblRelatie r ON r.fldRelatieID = b.fldRelatieID
  LEFT JOIN tblGebruiker u ON u.fldGebruikerID = b.fldGebruikerID
  LEFT JOIN tblKostenplaats kp ON kp.fldKostenplaatsID = b.fldKostenplaatsID
 WHERE b.fldDatum >= {0} AND b.fldDatum <= {1}
 ORDER BY b.fldBoekingID
