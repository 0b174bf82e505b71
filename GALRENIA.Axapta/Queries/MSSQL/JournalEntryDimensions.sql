-- Dimension values of AX 4/2009 (DIMENSIONS); Dimension is the dimension code, counted from 0.
-- Slot 0: the quoted company ids.
SELECT
	NUM AS Id,
	DIMENSIONCODE AS Dimension,
	DESCRIPTION AS Description
FROM DIMENSIONS
WHERE DATAAREAID IN ({0})
ORDER BY DIMENSIONCODE, NUM
