SELECT reknr AS Id, oms25_0 AS Description, bal_vw AS Type
  FROM grtbk
 ORDER BY reknr
