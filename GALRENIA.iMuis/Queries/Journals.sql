SELECT dagbknr AS Id, oms25_0 AS Description, type_dgbk AS Type, reknr AS LedgerAccountId
  FROM dagbk
 ORDER BY dagbknr
