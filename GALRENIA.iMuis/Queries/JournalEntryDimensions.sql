SELECT {0} AS Code, oms25_0 AS Description
  FROM {1}
 ORDER BY {0}
