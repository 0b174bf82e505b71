-- Financial dimensions of AX 2012, the main account left out (they are shared by all companies;
-- slot 0, the company, does not narrow them). ViewName is the backing entity without the
-- DIMATTRIBUTE prefix of its view
-- (the reader adds it back); Type 1 is a custom list, whose values are in the backing table.
SELECT
	DA.NAME AS Description,
	REPLACE(S.SQLNAME, 'DIMATTRIBUTE', '') AS ViewName,
	DA.TYPE AS Type,
	DA.RECID AS RecId
FROM DIMENSIONATTRIBUTE DA
JOIN SQLDICTIONARY S ON S.TABLEID = DA.BACKINGENTITYTYPE AND S.FIELDID = 0
WHERE S.SQLNAME <> 'DIMATTRIBUTEMAINACCOUNT'
ORDER BY DA.NAME
