-- What the lines on each balance sheet account dated before {0} add up to.
SELECT g.fldNummer AS Grootboek, SUM(b.fldDebet - b.fldCredit) AS Saldo
  FROM tblBoeking b
 INNER JOIN tblGrootboek g ON g.fldGrootboekID = b.fldGrootboekID
 WHERE g.fldRekeningsoort = 1 AND b.fldDatum < {0}
 GROUP BY g.fldNummer
HAVING ROUND(SUM(b.fldDebet - b.fldCredit), 2) <> 0
 ORDER BY g.fldNummer
