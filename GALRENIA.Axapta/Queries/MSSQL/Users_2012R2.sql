-- Users of AX 2012 R2/R3 in the partition of slot 0.
SELECT
	ID AS Id,
	NAME AS Name
FROM USERINFO
WHERE PARTITION = {0}
ORDER BY ID
