SELECT t.fldCode AS Code, t.fldOmschrijving AS Omschrijving, t.fldPercentage AS Percentage,
       ga.fldNummer AS Afdracht, gv.fldNummer AS Voorbelasting
  FROM (tblBtwTarief AS t
  LEFT JOIN tblGrootboek AS ga ON ga.fldGrootboekID = t.fldGrootboekAfdrachtID)
  LEFT JOIN tblGrootboek AS gv ON gv.fldGrootboekID = t.fldGrootboekVoorbelastingID
 ORDER BY t.fldCode
