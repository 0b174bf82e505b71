SELECT
    databaseversionno                   AS Version,
    identifiers                         AS Identifiers
FROM
    [$ndo$dbproperty]
