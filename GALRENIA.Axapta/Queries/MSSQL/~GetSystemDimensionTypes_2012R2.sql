-- Financial dimensions of AX 2012 R2/R3 in the partition of the company (slot 0, its id), the main
-- account left out. ViewName is the backing entity without the DIMATTRIBUTE prefix of its view
-- (the reader adds it back); Type 1 is a custom list, whose values are in the backing table.
SELECT
	DA.NAME AS Description,
	REPLACE(S.SQLNAME, 'DIMATTRIBUTE', '') AS ViewName,
	DA.TYPE AS Type,
	DA.RECID AS RecId
FROM DIMENSIONATTRIBUTE DA
JOIN SQLDICTIONARY S ON S.TABLEID = DA.BACKINGENTITYTYPE AND S.FIELDID = 0
WHERE S.SQLNAME <> 'DIMATTRIBUTEMAINACCOUNT'
	AND DA.PARTITION IN (SELECT D.PARTITION FROM DATAAREA D WHERE D.ID = '{0}')
ORDER BY DA.NAME
