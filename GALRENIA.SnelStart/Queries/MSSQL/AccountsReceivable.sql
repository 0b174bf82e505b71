-- The invoices on the collective account of the debtors (fldFunctie 1) not settled on {0}: the
-- invoice amount, text and user are what the sales journal (fldSoort 4) booked, the open amount
-- what all lines up to {0} leave.
SELECT r.fldRelatiecode AS Relatiecode, b.fldFactuurnummer AS Factuurnummer, MIN(b.fldDatum) AS Factuurdatum,
       MAX(b.fldVervaldatum) AS Vervaldatum, MIN(CASE WHEN d.fldSoort = 4 THEN b.fldOmschrijving END) AS Omschrijving,
       MIN(CASE WHEN d.fldSoort = 4 THEN u.fldNaam END) AS Gebruiker,
       SUM(CASE WHEN d.fldSoort = 4 THEN b.fldDebet - b.fldCredit ELSE 0 END) AS Factuurbedrag,
       SUM(b.fldDebet - b.fldCredit) AS Openstaand
  FROM tblBoeking b
 INNER JOIN tblGrootboek g ON g.fldGrootboekID = b.fldGrootboekID
 INNER JOIN tblDagboek d ON d.fldDagboekID = b.fldDagboekID
 INNER JOIN tblRelatie r ON r.fldRelatieID = b.fldRelatieID
  LEFT JOIN tblGebruiker u ON u.fldGebruikerID = b.fldGebruikerID
 WHERE g.fldFunctie = 1 AND b.fldFactuurnummer <> '' AND b.fldDatum <= {0}
 GROUP BY r.fldRelatiecode, b.fldFactuurnummer
HAVING ROUND(SUM(b.fldDebet - b.fldCredit), 2) <> 0
 ORDER BY r.fldRelatiecode, b.fldFactuurnummer
