SELECT name
  FROM [{0}].dbo.sysobjects
 WHERE name = 'perdat' AND xtype = 'U'
