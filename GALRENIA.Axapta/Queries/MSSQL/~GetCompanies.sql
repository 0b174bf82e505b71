-- Companies of an AX 4/2009 database: DATAAREA without the virtual companies; the city of the
-- company's address as location. Slot 0 (today) is not needed here.
SELECT
	D.ID AS ID,
	D.NAME AS Name,
	ISNULL(C.CITY, '') AS Location
FROM DATAAREA D
LEFT JOIN COMPANYINFO C ON C.DATAAREAID = D.ID
WHERE D.ISVIRTUAL = 0
ORDER BY D.ID
