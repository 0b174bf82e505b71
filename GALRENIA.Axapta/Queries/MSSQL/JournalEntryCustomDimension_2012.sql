-- Values of a custom list dimension: its backing table (slot 0, DIMENSIONFINANCIALTAG) filtered on
-- the dimension's category (slot 1, the dimension attribute's RecId).
SELECT
	VALUE AS Dimension,
	DESCRIPTION AS Description
FROM {0}
WHERE FINANCIALTAGCATEGORY = {1}
ORDER BY VALUE
