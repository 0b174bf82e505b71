-- Whether the dimension view or table of slot 0 has a DATAAREAID column (per-company values),
-- from AX's SQL dictionary.
SELECT COUNT(*)
FROM SQLDICTIONARY T
JOIN SQLDICTIONARY F ON F.TABLEID = T.TABLEID
WHERE T.FIELDID = 0
	AND T.SQLNAME = '{0}'
	AND F.SQLNAME = 'DATAAREAID'
