SELECT g.fldNummer AS Grootboek, SUM(b.fldDebet - b.fldCredit) AS Saldo
  FROM tblBoeking AS b
 INNER JOIN tblGrootboek AS g ON g.fldGrootboekID = b.fldGrootboekID
 WHERE g.fldRekeningsoort = 1 AND b.fldDatum < {0}
 GROUP BY g.fldNummer
HAVING ROUND(SUM(b.fldDebet - b.fldCredit), 2) <> 0
 ORDER BY g.fldNummer
