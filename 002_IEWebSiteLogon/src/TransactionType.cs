/*
 * Enum of transaction kinds; the lowercase none is first, so it is the default.
 */
namespace IEWebSiteLogon
{
    public enum TransactionType
    {
        none,

        TransactionType_Logon,

        TransactionType_Register
    }
}
