SELECT X.*
FROM (SELECT R.O_PERSNR AS DebtorCode, R.O_TEXT AS Description, R.O_BELNUM AS InvoiceNumber, R.O_RECHDAT AS InvoiceDate,
             R.O_FAELDAT AS DueDate, CAST(SUBSTR(R.O_RECHDAT, 5, 2) AS INTEGER) AS Period, R.O_BENUTZER AS UserCode,
             R.O_BETRAG AS InvoiceAmount, R.O_WAEHRUNG AS CurrencyCode,
             R.O_BETRAG - COALESCE((SELECT SUM(Z.O_BETRAG) FROM {0}.OPOSTEN Z
                                    WHERE Z.O_MANDNR = R.O_MANDNR AND Z.O_HAUHAL = R.O_HAUHAL AND Z.O_KSJAHR = R.O_KSJAHR
                                      AND Z.O_BELNUM = R.O_BELNUM AND Z.O_BUCHART = 1 AND Z.D_BUCDAT <= {7}), 0) AS OpenAmount
      FROM {0}.OPOSTEN R
      JOIN {0}.PERSON P ON P.P_MANDNR = R.O_MANDNR AND P.P_HAUHAL = {5} AND P.P_PERSNR = R.O_PERSNR
      WHERE R.O_MANDNR = {1} AND R.O_HAUHAL = {2} AND R.O_BUCHART = 0 AND P.P_BEZTYP NOT IN ({6}) AND {8}) X
WHERE X.OpenAmount <> 0
ORDER BY X.DebtorCode, X.InvoiceNumber
