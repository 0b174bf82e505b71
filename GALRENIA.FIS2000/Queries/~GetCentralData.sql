SELECT JRBDR AS Bedrijf, JRVST AS Vestiging, JRJAAR AS Boekjaar,
       JRCBDR AS BedrijfCentraal, JRCVST AS VestigingCentraal, JRCJAAR AS BoekjaarCentraal,
       JRDBDR AS DebCred_BedrijfCentraal, JRDVST AS DebCred_VestigingCentraal,
       JRRLEN AS AccountNumberLength
FROM {0}.FBJAAR
WHERE JRBDR = {1} AND JRJAAR = {2}
ORDER BY JRVST
