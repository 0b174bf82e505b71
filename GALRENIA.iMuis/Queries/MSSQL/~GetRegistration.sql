SELECT admnr AS RegID, naam AS RegName
  FROM MWSYS.dbo.ADMXU
 WHERE admnr = {0}
