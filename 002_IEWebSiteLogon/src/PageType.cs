/*
 * Enum of page kinds; None is listed first, so it is the default value.
 */
namespace IEWebSiteLogon
{
    public enum PageType
    {
        None,

        Normal,

        UserOnly,

        PasswordOnly
    }
}
