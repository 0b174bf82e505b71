-- Companies of an AX 2012 (RTM) database: DATAAREA without the virtual companies; the city of
-- the company's primary postal address valid today as location.
-- Slot 0: today (yyyy-MM-dd).
SELECT
	D.ID AS ID,
	D.NAME AS Name,
	ISNULL(A.CITY, '') AS Location
FROM DATAAREA D
LEFT JOIN DIRPARTYTABLE P ON P.DATAAREA = D.ID
LEFT JOIN LOGISTICSPOSTALADDRESS A ON A.LOCATION = P.PRIMARYADDRESSLOCATION
	AND '{0}' BETWEEN A.VALIDFROM AND A.VALIDTO
WHERE D.ISVIRTUAL = 0
ORDER BY D.ID
