SELECT r.fldRelatiecode AS Relatiecode, d.fldCode AS Dagboek, d.fldSoort AS DagboekSoort, b.fldBoekstuk AS Boekstuk,
       b.fldFactuurnummer AS Factuurnummer, b.fldDatum AS Datum, b.fldVervaldatum AS Vervaldatum,
       b.fldInvoerdatum AS Invoerdatum, b.fldOmschrijving AS Omschrijving, b.fldDebet AS Debet, b.fldCredit AS Credit,
       u.fldNaam AS Gebruiker,
       (SELECT SUM(v.fldBtwBedrag) FROM tblBoeking AS v WHERE v.fldDagboekID = b.fldDagboekID AND v.fldBoekstuk = b.fldBoekstuk) AS BtwBedrag
  FROM (((tblBoeking AS b
 INNER JOIN tblGrootboek AS g ON g.fldGrootboekID = b.fldGrootboekID)
 INNER JOIN tblDagboek AS d ON d.fldDagboekID = b.fldDagboekID)
 INNER JOIN tblRelatie AS r ON r.fldRelatieID = b.fldRelatieID)
  LEFT JOIN tblGebruiker AS u ON u.fldGebruikerID = b.fldGebruikerID
 WHERE g.fldFunctie = 1 AND b.fldDatum >= {0} AND b.fldDatum <= {1}
 ORDER BY b.fldBoekingID
