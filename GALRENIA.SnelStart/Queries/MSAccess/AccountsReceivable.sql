SELECT r.fldRelatiecode AS Relatiecode, b.fldFactuurnummer AS Factuurnummer, MIN(b.fldDatum) AS Factuurdatum,
       MAX(b.fldVervaldatum) AS Vervaldatum, MIN(IIF(d.fldSoort = 4, b.fldOmschrijving, NULL)) AS Omschrijving,
       MIN(IIF(d.fldSoort = 4, u.fldNaam, NULL)) AS Gebruiker,
       SUM(IIF(d.fldSoort = 4, b.fldDebet - b.fldCredit, 0)) AS Factuurbedrag,
       SUM(b.fldDebet - b.fldCredit) AS Openstaand
  FROM (((tblBoeking AS b
 INNER JOIN tblGrootboek AS g ON g.fldGrootboekID = b.fldGrootboekID)
 INNER JOIN tblDagboek AS d ON d.fldDagboekID = b.fldDagboekID)
 INNER JOIN tblRelatie AS r ON r.fldRelatieID = b.fldRelatieID)
  LEFT JOIN tblGebruiker AS u ON u.fldGebruikerID = b.fldGebruikerID
 WHERE g.fldFunctie = 1 AND b.fldFactuurnummer <> '' AND b.fldDatum <= {0}
 GROUP BY r.fldRelatiecode, b.fldFactuurnummer
HAVING ROUND(SUM(b.fldDebet - b.fldCredit), 2) <> 0
 ORDER BY r.fldRelatiecode, b.fldFactuurnummer
