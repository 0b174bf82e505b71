-- The lines dated from {0} through {1} on the collective account of the creditors (fldFunctie 2), with the
-- VAT of their document.
SELECT r.fldRelatiecode AS Relatiecode, d.fldCode AS Dagboek, d.fldSoort AS DagboekSoort, b.fldBoekstuk AS Boekstuk,
       b.fldFactuurnummer AS Factuurnummer, b.fldDatum AS Datum, b.fldVervaldatum AS Vervaldatum,
       b.fldInvoerdatum AS Invoerdatum, b.fldOmschrijving AS Omschrijving, b.fldDebet AS Debet, b.fldCredit AS Credit,
       u.fldNaam AS Gebruiker,
       (SELECT SUM(v.fldBtwBedrag) FROM tblBoeking v WHERE v.fldDagboekID = b.fldDagboekID AND v.fldBoekstuk = b.fldBoekstuk) AS BtwBedrag
  FROM tblBoeking b
 INNER JOIN tblGrootboek g ON g.fldGrootboekID = b.fldGrootboekID
 INNER JOIN tblDagboek d ON d.fldDagboekID = b.fldDagboekID
 INNER JOIN tblRelatie r ON r.fldRelatieID = b.fldRelatieID
  LEFT JOIN tblGebruiker u ON u.fldGebruikerID = b.fldGebruikerID
 WHERE g.fldFunctie = 2 AND b.fldDatum >= {0} AND b.fldDatum <= {1}
 ORDER BY b.fldBoekingID
