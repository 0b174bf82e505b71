-- The VAT rates with the accounts of VAT to pay (afdracht) and to reclaim (voorbelasting).
SELECT t.fldCode AS Code, t.fldOmschrijving AS Omschrijving, t.fldPercentage AS Percentage,
       ga.fldNummer AS Afdracht, gv.fldNummer AS Voorbelasting
  FROM tblBtwTarief t
  LEFT JOIN tblGrootboek ga ON ga.fldGrootboekID = t.fldGrootboekAfdrachtID
  LEFT JOIN tblGrootboek gv ON gv.fldGrootboekID = t.fldGrootboekVoorbelastingID
 ORDER BY t.fldCode
