-- Schema of the temporary database that AF1DB, AF2DB and AF3DB load an audit file into.
-- The loaders insert by column name (the names of the XAF 3 elements), AF1DB also by position:
-- Journal and GeneralLedger keep exactly five columns, in this order.
CREATE TABLE Header (
    fiscalYear TEXT,
    startDate TEXT,
    endDate TEXT,
    curCode TEXT,
    dateCreated TEXT,
    softwareDesc TEXT,
    softwareVersion TEXT
);

CREATE TABLE Company (
    companyIdent TEXT,
    companyName TEXT,
    taxRegistrationCountry TEXT,
    taxRegIdent TEXT,
    SstreetName TEXT,
    Sproperty TEXT,
    Scity TEXT,
    SpostalCode TEXT,
    Sregion TEXT,
    Scountry TEXT,
    PstreetName TEXT,
    Pproperty TEXT,
    Pcity TEXT,
    PpostalCode TEXT,
    Pregion TEXT,
    Pcountry TEXT
);

CREATE TABLE CustomerSupplier (
    custSupID TEXT,
    custSupName TEXT,
    contact TEXT,
    telephone TEXT,
    fax TEXT,
    eMail TEXT,
    website TEXT,
    commerceNr TEXT,
    taxRegistrationCountry TEXT,
    taxRegIdent TEXT,
    relationshipID TEXT,
    custSupGrpID TEXT,
    csTp TEXT,
    SstreetName TEXT,
    Sproperty TEXT,
    Scity TEXT,
    SpostalCode TEXT,
    Sregion TEXT,
    Scountry TEXT,
    PstreetName TEXT,
    Pproperty TEXT,
    Pcity TEXT,
    PpostalCode TEXT,
    Pregion TEXT,
    Pcountry TEXT,
    bankAccNr1 TEXT,
    bankAccNr2 TEXT
);

CREATE TABLE GeneralLedger (
    accID TEXT,
    accDesc TEXT,
    accTp TEXT,
    leadReference TEXT,
    leadCrossRef TEXT
);

CREATE TABLE Basics (
    basicType TEXT,
    basicID TEXT,
    basicDesc TEXT
);

CREATE TABLE VATCodes (
    vatID TEXT,
    vatDesc TEXT,
    vatToPayAccID TEXT,
    vatToClaimAccID TEXT
);

CREATE TABLE Periods (
    periodNumber TEXT,
    periodDesc TEXT,
    startDatePeriod TEXT,
    startTimePeriod TEXT,
    endDatePeriod TEXT,
    endTimePeriod TEXT
);

CREATE TABLE OpeningBalance (
    opBalDate TEXT,
    opBalDesc TEXT,
    linesCount TEXT,
    totalDebit TEXT,
    totalCredit TEXT
);

CREATE TABLE OpeningBalanceLine (
    nr TEXT,
    accID TEXT,
    amnt TEXT,
    amntTp TEXT
);

CREATE TABLE OpeningBalanceSubledger (
    sbType TEXT,
    sbDesc TEXT,
    linesCount TEXT,
    totalDebit TEXT,
    totalCredit TEXT
);

CREATE TABLE OpeningBalanceSubledgerLine (
    nr TEXT,
    obLineNr TEXT,
    "desc" TEXT,
    amnt TEXT,
    amntTp TEXT,
    docRef TEXT,
    recRef TEXT,
    custSupID TEXT,
    invRef TEXT,
    invPurSalTp TEXT,
    invTp TEXT,
    invDt TEXT,
    invDueDt TEXT,
    mutTp TEXT,
    costID TEXT,
    prodID TEXT,
    projID TEXT,
    artGrpID TEXT,
    qntityID TEXT,
    qntity TEXT,
    subledgerType TEXT
);

CREATE TABLE Journal (
    jrnID TEXT,
    "desc" TEXT,
    jrnTp TEXT,
    offsetAccID TEXT,
    bankAccNr TEXT
);

CREATE TABLE TransactionHeader (
    nr TEXT,
    "desc" TEXT,
    periodNumber TEXT,
    trDt TEXT,
    amnt TEXT,
    amntTp TEXT,
    sourceID TEXT
);

CREATE TABLE TransactionLine (
    jrnID TEXT,
    transPer TEXT,
    transDt TEXT,
    nr TEXT,
    accID TEXT,
    docRef TEXT,
    effDate TEXT,
    "desc" TEXT,
    amnt TEXT,
    amntTp TEXT,
    debitAmnt TEXT,
    creditAmnt TEXT,
    custSupID TEXT,
    invRef TEXT,
    costID TEXT,
    prodID TEXT,
    projID TEXT,
    artGrpID TEXT,
    qntityID TEXT,
    qntity TEXT,
    curCode TEXT,
    curAmnt TEXT,
    vatID TEXT,
    vatPerc TEXT,
    vatAmnt TEXT,
    vatAmntTp TEXT,
    JournalID TEXT,
    RelShID TEXT,
    SourceID TEXT
);

CREATE TABLE SubledgerHeader (
    sbType TEXT,
    sbDesc TEXT,
    linesCount TEXT,
    totalDebit TEXT,
    totalCredit TEXT
);

CREATE TABLE SubledgerLine (
    nr TEXT,
    jrnID TEXT,
    trNr TEXT,
    trLineNr TEXT,
    "desc" TEXT,
    amnt TEXT,
    amntTp TEXT,
    docRef TEXT,
    recRef TEXT,
    custSupID TEXT,
    invRef TEXT,
    invPurSalTp TEXT,
    invTp TEXT,
    invDt TEXT,
    invDueDt TEXT,
    mutTp TEXT,
    costID TEXT,
    prodID TEXT,
    projID TEXT,
    artGrpID TEXT,
    qntityID TEXT,
    qntity TEXT,
    curCode TEXT,
    curAmnt TEXT,
    vatID TEXT,
    vatPerc TEXT,
    vatAmnt TEXT,
    vatAmntTp TEXT,
    subledgerType TEXT
);

-- Period and entry date of each journal transaction, joined to SubledgerLine on jrnID and trNr;
-- one row per transaction (AF3DB passes over a repeated one).
CREATE TABLE SubledgerLinePeriod (
    jrnID TEXT,
    trNr TEXT,
    period TEXT,
    entryDate TEXT,
    PRIMARY KEY (jrnID, trNr)
);

CREATE TABLE Dimension1 (
    Code TEXT,
    Dimension1Name TEXT
);

CREATE TABLE Dimension2 (
    Code TEXT,
    Dimension2Name TEXT
);

CREATE TABLE Dimension3 (
    Code TEXT,
    Dimension3Name TEXT
);
