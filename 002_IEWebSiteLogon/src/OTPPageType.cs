/*
 * Two enums classify pages for one-time-password handling. OTPPageType goes by purpose: logon,
 * activate, deactivate, append, and a failure page for logon, activate and deactivate.
 * OTPExtPageType goes by site and purpose. In each enum the null member is listed first, so it is
 * the default value.
 */
using SyraRia.Util;
using SHDocVw;
using mshtml;
using BioLayerAdapter;
using IEWebSiteLogon.UI;
using System.Windows.Forms;
using IEWebSiteLogon.Util;

namespace IEWebSiteLogon
{
    enum OTPPageType
    {
        TYPE_NULL,

        TYPE_LOGON_PAGE,

        TYPE_ACTIVAE_PAGE,

        TYPE_DEACTIVAE_PAGE,

        TYPE_LOGONAPPEND_PAGE,

        TYPE_LOGON_FAIL_PAGE,

        TYPE_ACTIVAE_FAIL_PAGE,

        TYPE_DEACTIVAE_FAIL_PAGE
    }

    enum OTPExtPageType
    {
        PAGE_TYPE_NULL,

        PAGE_TYPE_EBAY_SIGNIN,

        PAGE_TYPE_EBAY_OTPACTIVATE,

        PAGE_TYPE_EBAY_OTPDEACTIVATE,

        PAGE_TYPE_PAYPAL_SIGNIN,

        PAGE_TYPE_PAYPAL_OTPACTIVATE,

        PAGE_TYPE_PAYPAL_OTPDEACTIVATE,

        PAGE_TYPE_TBANK_SIGNIN,

        PAGE_TYPE_TBANK_OTPACTIVATE,

        PAGE_TYPE_TBANK_OTPDEACTIVATE,

        PAGE_TYPE_GEICO_SIGNIN,

        PAGE_TYPE_GEICO_OTPACTIVATE,

        PAGE_TYPE_GEICO_OTPDEACTIVATE
    }
}
