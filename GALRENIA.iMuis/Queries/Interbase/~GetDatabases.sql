SELECT admnr AS Id, naam AS Name, pad AS Location
  FROM ADMXU
 ORDER BY admnr
