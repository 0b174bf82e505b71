/*
 * Two enums name the attributes that can be picked for payables master records and for their
 * line-item details; in both, Undefined is zero, so a default-initialised value means no attribute
 * is chosen.
 */
namespace TALDAVIA.DC
{
    public enum SAP_AP_MasterDimension
    {
        Undefined = 0,
        Contact,
        SearchCode,
        Telefax,
        Telephone,
        URL,
        VATRegistration,
    }

    public enum SAP_AP_DetailDimension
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
