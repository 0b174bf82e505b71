SELECT b.fldBoekstuk AS Boekstuk, d.fldCode AS Dagboek, g.fldNummer AS Grootboek, b.fldDatum AS Datum,
       b.fldInvoerdatum AS Invoerdatum, b.fldOmschrijving AS Omschrijving, b.fldFactuurnummer AS Factuurnummer,
       b.fldDebet AS Debet, b.fldCredit AS Credit, t.fldCode AS BtwCode, t.fldPercentage AS BtwPercentage,
       b.fldBtwBedrag AS BtwBedrag, r.fldRelatiecode AS Relatiecode, r.fldKlant AS Klant, r.fldLeverancier AS Leverancier,
       u.fldNaam AS Gebruiker{2}
  FROM (((((tblBoeking AS b
 INNER JOIN tblDagboek AS d ON d.fldDagboekID = b.fldDagboekID)
 INNER JOIN tblGrootboek AS g ON g.fldGrootboekID = b.fldGrootboekID)
  LEFT JOIN tblBtwTarief AS t ON t.fldBtwTariefID = b.fldBtwTariefID)
  LEFT JOIN tblRelatie AS r ON r.fldRelatieID = b.fldRelatieID)
  LEFT JOIN tblGebruiker AS u ON u.fldGebruikerID = b.fldGebruikerID)
  LEFT JOIN tblKostenplaats AS kp ON kp.fldKostenplaatsID = b.fldKostenplaatsID
 WHERE b.fldDatum >= {0} AND b.fldDatum <= {1}
 ORDER BY b.fldBoekingID
