-- The journals (dagboeken) with the ledger account they book against.
SELECT d.fldCode AS Code, d.fldOmschrijving AS Omschrijving, d.fldSoort AS Soort, g.fldNummer AS Grootboek
  FROM tblDagboek d
  LEFT JOIN tblGrootboek g ON g.fldGrootboekID = d.fldGrootboekID
 ORDER BY d.fldCode
