-- The company the reader extracts: slot 0 is its quoted id.
SELECT
	D.ID AS ID,
	D.NAME AS Description
FROM DATAAREA D
WHERE D.ID = {0}
