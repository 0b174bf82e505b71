SELECT d.fldCode AS Code, d.fldOmschrijving AS Omschrijving, d.fldSoort AS Soort, g.fldNummer AS Grootboek
  FROM tblDagboek AS d
  LEFT JOIN tblGrootboek AS g ON g.fldGrootboekID = d.fldGrootboekID
 ORDER BY d.fldCode
