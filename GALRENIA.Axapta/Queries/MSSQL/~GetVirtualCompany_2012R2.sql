-- The company the reader extracts and its partition: slot 0 is its quoted id.
SELECT
	D.ID AS ID,
	D.NAME AS Description,
	D.PARTITION AS Partition
FROM DATAAREA D
WHERE D.ID = {0}
