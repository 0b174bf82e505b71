-- A dimension column of the AX 2012 journal entries: the value of dimension attribute slot 1 in
-- the ledger dimension (GJAE column of slot 0), as column DIM and slot 2.
(SELECT MAX(DALVV.DISPLAYVALUE) FROM DIMENSIONATTRIBUTELEVELVALUEVIEW DALVV
	WHERE DALVV.VALUECOMBINATIONRECID = GJAE.{0} AND DALVV.DIMENSIONATTRIBUTE = {1}) AS DIM{2}
