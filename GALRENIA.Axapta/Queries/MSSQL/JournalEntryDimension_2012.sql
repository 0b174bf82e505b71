-- Values of a dimension backed by an entity: its DIMATTRIBUTE view (slot 0) with VALUE and NAME;
-- slot 1 is the WHERE clause (partition and/or company) or empty.
SELECT
	VALUE AS Dimension,
	NAME AS Description
FROM {0}
{1}
ORDER BY VALUE
