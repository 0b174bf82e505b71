using System.Data.Odbc;

namespace TALDAVIA.DC
{
    /// <summary>
    /// Values index _DimensionFieldName_Debit and the Min/Max constants in FIS2000Company, covering
    /// 0 to 5.
    /// </summary>
    public enum FIS2000_Dimension
    {
        MinimumValue = 0,
        Undefined = MinimumValue,
        Kostenplaatsen,
        Kostendragers,
        Statistieknummers1,
        Statistieknummers2,
        Statistieknummers3,
        MaximumValue = Statistieknummers3
    }

    public enum FIS2000_GL_Dimension
    {
        MinimumValue = 0,
        Undefined = MinimumValue,
        BatchNumber, //batch number
        BatchType, //batch type
        BusinessUnit, //business unit
        GL_Offset, //gl offset
        Source, //journal entry transaction type
        LedgerType, // 	 ledger type
        ObjectAccount, //object account
        SubLedger, //subledger
        SubLedgerType, //subledger type
        SubsidiaryAccount, //subsidiary account
        SupplierInvoiceNumber, //supplier invoice number
        /// <summary>
        /// MaximumValue stops at SubsidiaryAccount, so SupplierInvoiceNumber (11) falls above the
        /// stated range even though the GL array has an entry for it.
        /// </summary>
        MaximumValue = SubsidiaryAccount
    }

    public enum FIS2000_AP_Dimension
    {
        MinimumValue = 0,
        Undefined = MinimumValue,
        BatchNumber, //batch number
        DocumentNumber, //document number
        DocumentType, //document type
        LineItem, //line item, AP/AR
        Remark, //check number or direct-pay number
        SupplierInvoiceNumber, //supplier invoice number
        UserID, //user id
        MaximumValue = UserID
    }

    public enum FIS2000_AR_Dimension
    {
        MinimumValue = 0,
        Undefined = MinimumValue,
        BatchNumber, //batch number
        DocumentNumber, //document number
        DocumentType, //document type
        LineItem, //line item, AP/AR
        Remark, //check number or direct-pay number
        UserID, //user id
        MaximumValue = UserID
    }

    public enum FIS2000_APM_Dimension
    {
        MinimumValue = 0,
        Undefined = MinimumValue,
        BusinessUnit,
        LongAddressNumber,
        TaxID,
        MaximumValue = TaxID
    }

    public enum FIS2000_ARM_Dimension
    {
        MinimumValue = 0,
        Undefined = MinimumValue,
        BusinessUnit,
        CompanyCode,
        LongAddressNumber,
        TaxID,
        MaximumValue = TaxID
    }

    public enum FIS2000_IVM_Dimension
    {
        MinimumValue = 0,
        Undefined = MinimumValue,
        BaseUnitOfMeasure,
        CatalogNumber,
        Description2,
        GLClass,
        ProductNumber,
        SearchText,
        SupplierNumber,
        MaximumValue = SupplierNumber
    }
    public enum FIS2000_IV_Dimension
    {
        MinimumValue = 0,
        Undefined = MinimumValue,
        BaseUnitOfMeasure,
        CatalogNumber, 
        Description2,
        GLClass,
        ProductNumber,
        SearchText,
        SupplierNumber,

        MaximumValue = SupplierNumber
    }
}
