-- Number of financial dimensions in use (LEDGERTRANS.DIMENSION, DIMENSION2_, ...): the highest
-- dimension code with values in DIMENSIONS, plus one. Slot 0: the quoted company ids.
SELECT ISNULL(MAX(DIMENSIONCODE), -1) + 1 AS NumberOfDimensions
FROM DIMENSIONS
WHERE DATAAREAID IN ({0})
