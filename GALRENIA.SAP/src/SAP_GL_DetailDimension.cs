/*
 * Line-item dimensions for general-ledger detail, from alternative account number to WBSElement,
 * with Undefined as the zero default value.
 */
namespace TALDAVIA.DC
{
    public enum SAP_GL_DetailDimension
    {
        Undefined = 0,
        AlternativeAccountNumber,
        BusinessArea,
        CostCentre,
        CostObject,
        Creditor,
        CreditControlArea,
        Debtor,
        DocumentStatus,
        InternalOrder,
        ItemText,
        NetworkNumber,
        Plant,
        ProfitCentre,
        SpecialGLIndicator,
        TransactionCode,
        WBSElement,
    }
}
