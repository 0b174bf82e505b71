SELECT dbid AS Id, name AS Name, name AS Location
  FROM master..sysdatabases
 WHERE name LIKE 'MW%' AND name <> 'MWSYS'
 ORDER BY name
