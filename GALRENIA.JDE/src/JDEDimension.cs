namespace TALDAVIA.DC
{
    /// <summary>
    /// General ledger dimensions
    /// </summary>
    public enum JDE_Dimension
    {
        /// <summary>
        /// Minimum dimension value
        /// </summary>
        MinimumValue = 0,
        /// <summary>
        /// Undefined
        /// </summary>
        Undefined = 0,
        /// <summary>
        /// Batch number: Group or document entries together to enable batch printing of journal transactions, processing transactions in summary versus detail format, or detail journal reporting. Numeric, 8 digits (zero bytes, pad).
        /// </summary>
        BatchNumber,
        /// <summary>
        /// Batch type: Code used by the general ledger system to associate transactions with specific sources (for example account ledger, journal post, or accounts payable).
        /// </summary>
        BatchType,
        /// <summary>
        /// General ledger offset: Complete the AAI (automatic accounting instructions) for each type of transaction.
        /// </summary>
        GL_Offset,
        /// <summary>
        /// Source: Indicates where entries originated.
        /// </summary>
        Source,
        /// <summary>
        /// Ledger type: Use alphabetic characters (A-Z and invalid characters) to define ledger type.
        /// </summary>
        LedgerType,
        /// <summary>
        /// Subledger: Lack of subledger accounting records
        /// </summary>
        SubLedger,
        /// <summary>
        /// Subledger type: Alpha field that defines and validates the subledger type.
        /// </summary>
        SubLedgerType,
        /// <summary>
        /// Supplier invoice number: Payable amount assigned to accounts payable by a supplier.
        /// </summary>
        SupplierInvoiceNumber,

        /// <summary>
        /// Maximum dimension value
        /// </summary>
        MaximumValue = SupplierInvoiceNumber,

        /// <summary>
        /// Maximum value
        /// </summary>
        MAX
    };

    /// <summary> 
    /// Accounts payable dimensions
    /// </summary>
    public enum JDE_AP_Dimension
    {
        /// <summary>
        /// Minimum dimension value
        /// </summary>
        MinimumValue = 0,
        /// <summary>
        /// Undefined
        /// </summary>
        Undefined = 0,
        /// <summary>
        /// Batch number as <c>Int</c> column
        /// </summary>
        BatchNumber,
        /// <summary>
        /// Document number as <c>nvarchar</c> column
        /// </summary>
        DocumentNumber,
        /// <summary>
        /// Document type as <c>nvarchar</c> column
        /// </summary>
        DocumentType,
        /// <summary>
        /// Detail line number as <c>Int</c> column
        /// </summary>
        LineItem,
        /// <summary>
        /// Detail remark as <c>nvarchar</c> column
        /// </summary>
        Remark,
        /// <summary>
        /// Supplier invoice number as <c>nvarchar</c> column
        /// </summary>
        SupplierInvoiceNumber,
        /// <summary>
        /// Posting user ID as <c>nvarchar</c> column
        /// </summary>
        UserID,

        /// <summary>
        /// Maximum dimension value
        /// </summary>
        MaximumValue = UserID
    };

    /// <summary>
    /// Accounts receivable dimensions
    /// </summary>
    public enum JDE_AR_Dimension
    {
        /// <summary>
        /// Minimum dimension value
        /// </summary>
        MinimumValue = 0,
        /// <summary>
        /// Undefined
        /// </summary>
        Undefined = 0,
        /// <summary>
        /// Batch number as <c>Int</c> column
        /// </summary>
        BatchNumber,
        /// <summary>
        /// Document number as <c>nvarchar</c> column
        /// </summary>
        DocumentNumber,
        /// <summary>
        /// Document type as <c>nvarchar</c> column
        /// </summary>
        DocumentType,
        /// <summary>
        /// Detail line number as <c>Int</c> column
        /// </summary>
        LineItem,
        /// <summary>
        /// Detail remark as <c>nvarchar</c> column
        /// </summary>
        Remark,
        /// <summary>
        /// Posting user ID as <c>nvarchar</c> column
        /// </summary>
        UserID,

        /// <summary>
        /// Maximum dimension value
        /// </summary>
        MaximumValue = UserID
    };

    /// <summary>
    /// Accounts payable master dimension
    /// </summary>
    public enum JDE_APM_Dimension
    {
        /// <summary>
        /// Minimum dimension value
        /// </summary>
        MinimumValue = 0,
        /// <summary>
        /// Undefined
        /// </summary>
        Undefined = 0,
        /// <summary>
        /// Business unit as <c>nvarchar</c> column
        /// </summary>
        BusinessUnit,
        /// <summary>
        /// Long address number as <c>nvarchar</c> column
        /// </summary>
        LongAddressNumber,
        /// <summary>
        /// CatalogNumber tax ID as <c>nvarchar</c> column
        /// </summary>
        TaxID,

        /// <summary>
        /// Maximum dimension value
        /// </summary>
        MaximumValue = TaxID
    };

    /// <summary>
    /// Accounts receivable master dimensions
    /// </summary>
    public enum JDE_ARM_Dimension
    {
        /// <summary>
        /// Minimum dimension value
        /// </summary>
        MinimumValue = 0,
        /// <summary>
        /// Undefined
        /// </summary>
        Undefined = 0,
        /// <summary>
        /// Business unit as <c>nvarchar</c> column
        /// </summary>
        BusinessUnit,
        /// <summary>
        /// Company code as <c>nvarchar</c> column
        /// </summary>
        CompanyCode,
        /// <summary>
        /// Long address number as <c>nvarchar</c> column
        /// </summary>
        LongAddressNumber,
        /// <summary>
        /// Tax ID as <c>nvarchar</c> column
        /// </summary>
        TaxID,

        /// <summary>
        /// Maximum dimension value
        /// </summary>
        MaximumValue = TaxID
    };

    /// <summary>
    /// Inventory master dimensions
    /// </summary>
    public enum JDE_IVM_Dimension
    {
        /// <summary>
        /// Minimum dimension value
        /// </summary>
        MinimumValue = 0,
        /// <summary>
        /// Undefined
        /// </summary>
        Undefined = 0,
        /// <summary>
        /// Base unit of measure as <c>nvarchar</c> column
        /// </summary>
        BaseUnitOfMeasure,
        /// <summary>
        /// Catalog number as <c>nvarchar</c> column
        /// </summary>
        CatalogNumber,
        /// <summary>
        /// Item description as <c>nvarchar</c> column
        /// </summary>
        Description2,
        /// <summary>
        /// Inventory class as <c>nvarchar</c> column
        /// </summary>
        GLClass,
        /// <summary>
        /// Internal ushort identifier as <c>nvarchar</c> column
        /// </summary>
        ProductNumber,
        /// <summary>
        /// Alphanumeric search text as <c>nvarchar</c> column
        /// </summary>
        SearchText,
        /// <summary>
        /// Inventory supplier number as <c>nvarchar</c> column
        /// </summary>
        SupplierNumber,

        /// <summary>
        /// Maximum dimension value
        /// </summary>
        MaximumValue = SupplierNumber
    };

    /// <summary>
    /// Inventory subledger transactions dimensions
    /// </summary>
    public enum JDE_IV_Dimension
    {
        /// <summary>
        /// Minimum dimension value
        /// </summary>
        MinimumValue = 0,
        /// <summary>
        /// Undefined
        /// </summary>
        Undefined = 0,
        /// <summary>
        /// Base unit of measure as <c>nvarchar</c> column
        /// </summary>
        BaseUnitOfMeasure,
        /// <summary>
        /// Catalog number as <c>nvarchar</c> column
        /// </summary>
        CatalogNumber,
        /// <summary>
        /// Item description as <c>nvarchar</c> column
        /// </summary>
        Description2,
        /// <summary>
        /// Inventory class as <c>nvarchar</c> column
        /// </summary>
        GLClass,
        /// <summary>
        /// Internal ushort identifier as <c>nvarchar</c> column
        /// </summary>
        ProductNumber,
        /// <summary>
        /// Alphanumeric search text as <c>nvarchar</c> column
        /// </summary>
        SearchText,
        /// <summary>
        /// Inventory supplier number as <c>nvarchar</c> column
        /// </summary>
        SupplierNumber,

        /// <summary>
        /// Maximum dimension value
        /// </summary>
        MaximumValue = SupplierNumber
    };

    /// <summary>
    /// General ledger dimensions
    /// </summary>
    public enum JDE_GL_Dimension
    {
        /// <summary>
        /// Minimum dimension value
        /// </summary>
        MinimumValue = 0,
        /// <summary>
        /// Undefined
        /// </summary>
        Undefined = 0,
        /// <summary>
        /// Batch number: Group or document entries together to enable batch printing of journal transactions, processing transactions in summary versus detail format, or detail journal reporting. Numeric, 8 digits (zero bytes, pad).
        /// </summary>
        BatchNumber,
        /// <summary>
        /// Batch type: Code used by the general ledger system to associate transactions with specific sources (for example account ledger, journal post, or accounts payable).
        /// </summary>
        BatchType,
        /// <summary>
        /// Business unit: Company business unit associated with an account. An example of using a business unit is tracking transactions for different investors held in a single account. The validity of the business unit is checked against the F0006 table if business unit validation is used.
        /// </summary>
        BusinessUnit,
        /// <summary>
        /// General ledger offset: Complete the AAI (automatic accounting instructions) for each type of transaction.
        /// </summary>
        GL_Offset,
        /// <summary>
        /// Source: Indicates where entries originated.
        /// </summary>
        Source,
        /// <summary>
        /// Ledger type: Use alphabetic characters (A-Z and invalid characters) to define ledger type.
        /// </summary>
        LedgerType,
        /// <summary>
        /// Account ID: Use these up to 20-digit, alphanumeric segments to identify a specific general ledger account. object (up to 12 digits) and subsidiary (8 digits) for account balances and transaction history information.
        /// </summary>
        ObjectAccount,
        /// <summary>
        /// Subledger: Lack of subledger accounting records
        /// </summary>
        SubLedger,
        /// <summary>
        /// Subledger type: Alpha field that defines and validates the subledger type.
        /// </summary>
        SubLedgerType,
        /// <summary>
        /// Subsidiary: Extension of the object account; it is used to assign account balances and transaction history information.
        /// </summary>
        SubsidiaryAccount,
        /// <summary>
        /// Supplier invoice number: Payable amount assigned to accounts payable by a supplier.
        /// </summary>
        SupplierInvoiceNumber,

        /// <summary>
        /// Maximum dimension value
        /// </summary>
        MaximumValue = SupplierInvoiceNumber
    };
}
