/*
 * Receivables counterpart to the payables enums, with the same member names in the same order, so
 * each member has the same numeric value in both; Undefined at zero is what a default value holds.
 */
namespace TALDAVIA.DC
{
    public enum SAP_AR_MasterDimension
    {
        Undefined = 0,
        Contact,
        SearchCode,
        Telefax,
        Telephone,
        URL,
        VATRegistration,
    }

    public enum SAP_AR_DetailDimension
    {
        Undefined = 0,
        BusinessArea,
        ClearingDate,
        ClearingDocument,
        Description,
        DocumentDate,
        DocumentStatus,
        DocumentType,
        FiscalPeriod,
        FiscalYear,
        GLAccount,
        OrderNumber,
        PostingKey,
        ReferenceDocument,
        SpecialGLIndicator,
        TaxAmount,
        TaxCode,
        TermsOfPayment,
    }
}
