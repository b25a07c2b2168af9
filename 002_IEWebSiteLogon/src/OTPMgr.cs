/*
 * Recognises Internet Explorer pages that a JSON whitelist entry describes as one-time-password
 * pages, finds their form and input fields, and then fills and submits them. GetOTPElements is
 * called first: it classifies the page through GetOTPObj, checks that BioAdapter has a profile for
 * the URL, and collects DOM elements through GetOTPPageInfo. ProcessOTPPage takes those elements,
 * writes the CID and one or two OTP values, and submits the form. The page type found by the
 * previous GetOTPElements call is kept in _lastOTPPageType, and it changes how the next page is
 * classified.
 */
using SHDocVw;
using System;
using mshtml;
using SyraRia.Util;
namespace IEWebSiteLogon
{
    internal class OTPMgr
    {
        private string _lastOTP = string.Empty;
        /// <summary>
        /// Type found by the previous GetOTPElements call, or TYPE_NULL after a failed
        /// classification. GetOTPObj reads it in two ways: while it is TYPE_LOGON_PAGE, the logon
        /// OTP URL is not matched again, and a fail-page type repeated from it makes classification
        /// fail.
        /// </summary>
        OTPPageType _lastOTPPageType = OTPPageType.TYPE_NULL;
        /// <summary>
        /// Source of the whitelist entries. GetOTPObj reloads it on every call before it looks up
        /// the URL.
        /// </summary>
        OTPJsonMgr _otpJsonMgr = new OTPJsonMgr();
        /// <summary>
        /// Returns true only when the page is classified, a profile exists for its URL and
        /// GetOTPPageInfo succeeds. On the two early returns the caller's elements object is left
        /// as it was; GetOTPPageInfo replaces it only when it is reached.
        /// </summary>
        public bool GetOTPElements(InternetExplorer ie, ref OTPPageElements elements)
        {   
            // The as-cast gives null for a non-HTML document, and GetOTPObj then returns false at
            // once.
            IHTMLDocument2 doc = ie.Document as IHTMLDocument2;
            VIPObject otpObj = null;
            OTPPageType pageType = OTPPageType.TYPE_NULL;

            if (false == GetOTPObj(doc, out otpObj, out pageType))
            {
                _lastOTPPageType = OTPPageType.TYPE_NULL;
                LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, "GetOTPObj return false.");
                return false;
            }

            // Stored before the profile check, so a page with no profile still counts as the last
            // seen type for the next classification.
            _lastOTPPageType = pageType;
            if (false == BioAdapter.IsProfileExist(doc.url))
            {
                return false;
            }

            if (GetOTPPageInfo(doc, otpObj, pageType, out elements))
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Returns false and writes nothing when elements is null. It also returns false when a CID
        /// field exists but no CID is available, or when submitting fails. The otp values are
        /// written exactly as passed, so null or empty strings are written too.
        /// </summary>
        public bool ProcessOTPPage(OTPPageElements elements, string otp1, string otp2)
        {

            if (elements != null)
            {
                // fill CID
                if (elements.CIDElement != null)
                {
                    // Only registration and deactivation pages can have CIDElement set by
                    // GetOTPPageInfo, so a CID is requested only on those pages.
                    string strCID = BioAdapter.GetVIPCID();
                    if (!string.IsNullOrEmpty(strCID))
                    {
                        elements.CIDElement.value = strCID;
                    }
                    else
                    {
                        // Returning here leaves the OTP fields unwritten and the form unsubmitted.
                        return false;
                    }
                }

                if (elements.OTP1Element != null)
                {
                    // otp2 goes in only when the first OTP field also exists; a lone second field
                    // stays empty.
                    elements.OTP1Element.value = otp1;
                    if (elements.OTP2Element != null)
                    {
                        elements.OTP2Element.value = otp2;
                    }
                }

                // The form is submitted even when no OTP field was found, as long as the earlier
                // checks passed.
                if (PageRW.SubmitForm(elements.FormElement))
                {
                    return true;
                }

            }

            return false;
        }
        /// <summary>
        /// Finds the whitelist entry for the URL, then classifies the page with substring tests in
        /// a fixed priority order: logon, registration, deactivation, the three fail pages, and
        /// finally the extra login URLs. The first test that matches sets the type.
        /// </summary>
        private bool GetOTPObj(IHTMLDocument2 document, out VIPObject vipObj, out OTPPageType pageType)
        {
            vipObj = null;
            pageType = OTPPageType.TYPE_NULL;

            if (document == null)
                return false;

            // If the whitelist fails to load, nothing can be classified, and vipObj stays null.
            if (false == _otpJsonMgr.LoadOTPWhiteList())
            {
                return false;
            }

            vipObj = _otpJsonMgr.GetVIPObjectByURL(document.url);
            if (vipObj == null)
            {
                return false;
            }

            // A missing section of the entry yields an empty string. The IsNullOrEmpty guards
            // below skip empty strings, so a missing section can never match.
            string otpURL = vipObj.LoginPages != null ? vipObj.LoginPages.OTPFormURL : string.Empty;
            string regURL = vipObj.VIPCredentialRegistrationPage != null ? vipObj.VIPCredentialRegistrationPage.URL : string.Empty;
            string deRegURL = vipObj.VIPCredentialDeactivationPage != null ? vipObj.VIPCredentialDeactivationPage.URL : string.Empty;
            string otpFailURL = vipObj.LoginPages != null ? vipObj.LoginPages.OTPFailURL : string.Empty;
            string regFailURL = vipObj.VIPCredentialRegistrationPage != null ? vipObj.VIPCredentialRegistrationPage.OTPFailURL : string.Empty;
            string deRegFailURL = vipObj.VIPCredentialDeactivationPage != null ? vipObj.VIPCredentialDeactivationPage.OTPFailURL : string.Empty;
            string formName = vipObj.LoginPages != null && vipObj.LoginPages.OTPForm != null ? vipObj.LoginPages.OTPForm.Name : string.Empty;
            string regFormName = vipObj.VIPCredentialRegistrationPage != null && vipObj.VIPCredentialRegistrationPage.Form != null ? vipObj.VIPCredentialRegistrationPage.Form.Name : string.Empty;
            string deRegFormName = vipObj.VIPCredentialDeactivationPage != null && vipObj.VIPCredentialDeactivationPage.Form != null ? vipObj.VIPCredentialDeactivationPage.Form.Name : string.Empty;

            // Matching uses IndexOf, so a configured fragment anywhere in the URL counts. The
            // fixed PayPal login-submit path is also accepted, but only when otpURL is non-empty.
            // Example: the first call on an OTP URL gives TYPE_LOGON_PAGE. A second call on the
            // same URL skips this test and can become TYPE_LOGON_FAIL_PAGE if otpFailURL matches
            // and the named form is present.
            if (!string.IsNullOrEmpty(otpURL)
                && _lastOTPPageType != OTPPageType.TYPE_LOGON_PAGE
                && (document.url.IndexOf(otpURL) > -1 || (document.url.IndexOf("https://www.paypal.com/") > -1 && document.url.IndexOf("cgi-bin/webscr?cmd=_login-submit&dispatch=") > -1)))
            {
                pageType = OTPPageType.TYPE_LOGON_PAGE;
            }
            else if (!string.IsNullOrEmpty(regURL) && document.url.IndexOf(regURL) > -1)
            {
                pageType = OTPPageType.TYPE_ACTIVAE_PAGE;
            }
            else if (!string.IsNullOrEmpty(deRegURL) && document.url.IndexOf(deRegURL) > -1)
            {
                pageType = OTPPageType.TYPE_DEACTIVAE_PAGE;
            }
            else if (!string.IsNullOrEmpty(otpFailURL) && document.url.IndexOf(otpFailURL) > -1
                && !string.IsNullOrEmpty(formName) && PageRW.GetFormByName(document, formName) != null)
            {
                // Each fail page needs both a URL match and the configured form actually present
                // in the document. A URL match alone leaves the type for the later tests.
                pageType = OTPPageType.TYPE_LOGON_FAIL_PAGE;
            }
            else if (!string.IsNullOrEmpty(regFailURL) && document.url.IndexOf(regFailURL) > -1
                && !string.IsNullOrEmpty(regFormName) && PageRW.GetFormByName(document, regFormName) != null)
            {
                pageType = OTPPageType.TYPE_ACTIVAE_FAIL_PAGE;
            }
            else if (!string.IsNullOrEmpty(deRegFailURL) && document.url.IndexOf(deRegFailURL) > -1
                && !string.IsNullOrEmpty(deRegFormName) && PageRW.GetFormByName(document, deRegFormName) != null)
            {
                pageType = OTPPageType.TYPE_DEACTIVAE_FAIL_PAGE;
            }
            else if (vipObj.LoginPages != null && vipObj.LoginPages.URLs != null)
            {
                // Last resort. The first non-empty entry of LoginPages.URLs found in the URL gives
                // TYPE_LOGONAPPEND_PAGE, and the loop stops there.
                foreach (URLObject urlObj in vipObj.LoginPages.URLs)
                {
                    if (false == string.IsNullOrEmpty(urlObj.URL)
                    && document.url.IndexOf(urlObj.URL) > -1)
                    {
                        pageType = OTPPageType.TYPE_LOGONAPPEND_PAGE;
                        break;
                    }
                }
            }

            // A fail-page type seen twice in a row is rejected. GetOTPElements then resets
            // _lastOTPPageType to TYPE_NULL, so on one fail URL the calls alternate between true,
            // false and true.
            if (pageType == _lastOTPPageType)
            {
                if (pageType == OTPPageType.TYPE_LOGON_FAIL_PAGE
                    || pageType == OTPPageType.TYPE_ACTIVAE_FAIL_PAGE
                    || pageType == OTPPageType.TYPE_DEACTIVAE_FAIL_PAGE)
                {
                    return false;
                }
            }

            if (pageType != OTPPageType.TYPE_NULL)
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Each element is looked up first by its configured ID across the whole document, then by
        /// its configured name through PageRW. It returns false when vipObj or document3 is null,
        /// or when the activation section is missing. It also returns false when a configured form
        /// name is not found, or when a logon OTP input name is configured but not found. Missing
        /// CID and OTP fields on activation pages are only logged.
        /// </summary>
        private bool GetOTPPageInfo(IHTMLDocument2 document, VIPObject vipObj, OTPPageType pageType, out OTPPageElements otpElements)
        {
            IHTMLDocument3 document3 = document as IHTMLDocument3;
            // The out object is always created first, so callers get a non-null instance with
            // every field null, even when the method returns false.
            otpElements = new OTPPageElements();
            otpElements.FormElement = null;
            otpElements.CIDElement = null;
            otpElements.OTP1Element = null;
            otpElements.OTP2Element = null;

            if (vipObj == null || document3 == null)
            {
                return false;
            }

            switch (pageType)
            {
                case OTPPageType.TYPE_LOGON_PAGE:
                case OTPPageType.TYPE_LOGON_FAIL_PAGE:
                    {
                        string otpFormID = vipObj.LoginPages != null && vipObj.LoginPages.OTPForm != null ? vipObj.LoginPages.OTPForm.ID : string.Empty;
                        if (!string.IsNullOrEmpty(otpFormID))
                        {
                            // A matching ID on an element that is not a form yields null from the
                            // as-cast, and the lookup falls through to the form name.
                            otpElements.FormElement = document3.getElementById(otpFormID) as IHTMLFormElement;
                        }

                        if (otpElements.FormElement == null)
                        {
                            string otpFormName = vipObj.LoginPages != null && vipObj.LoginPages.OTPForm != null ? vipObj.LoginPages.OTPForm.Name : string.Empty;
                            if (!string.IsNullOrEmpty(otpFormName))
                            {
                                otpElements.FormElement = PageRW.GetFormByName(document, otpFormName);
                                if (otpElements.FormElement == null)
                                {
                                    return false;
                                }
                            }

                        }

                        // When neither a form ID nor a form name is configured, the form stays
                        // null. The input lookup is then skipped, yet the method still returns
                        // true.
                        if (otpElements.FormElement != null)
                        {
                            string otpID = vipObj.LoginPages != null && vipObj.LoginPages.OTPForm != null && vipObj.LoginPages.OTPForm.OTPInput != null ? vipObj.LoginPages.OTPForm.OTPInput.ID : string.Empty;
                            if (!string.IsNullOrEmpty(otpID))
                            {
                                otpElements.OTP1Element = document3.getElementById(otpID) as IHTMLInputElement;
                            }

                            if (otpElements.OTP1Element == null)
                            {
                                string otpName = vipObj.LoginPages != null && vipObj.LoginPages.OTPForm != null && vipObj.LoginPages.OTPForm.OTPInput != null ? vipObj.LoginPages.OTPForm.OTPInput.Name : string.Empty;
                                if (!string.IsNullOrEmpty(otpName))
                                {
                                    // The name lookup is given only the form found above, whereas
                                    // the ID lookup searched the whole document.
                                    otpElements.OTP1Element = PageRW.GetElementByName(otpElements.FormElement, otpName);
                                    if (otpElements.OTP1Element == null)
                                    {
                                        return false;
                                    }
                                }
                            }

                        }
                    }
                    break;
                case OTPPageType.TYPE_ACTIVAE_PAGE:
                case OTPPageType.TYPE_DEACTIVAE_PAGE:
                case OTPPageType.TYPE_ACTIVAE_FAIL_PAGE:
                case OTPPageType.TYPE_DEACTIVAE_FAIL_PAGE:
                    {
                        // Registration pages and their fail pages use the registration section;
                        // both deactivation types use the deactivation section.
                        VIPActivateObject activateObj =
                             pageType == OTPPageType.TYPE_ACTIVAE_PAGE || pageType == OTPPageType.TYPE_ACTIVAE_FAIL_PAGE ?
                             vipObj.VIPCredentialRegistrationPage : vipObj.VIPCredentialDeactivationPage
                            ;

                        if (activateObj == null)
                            return false;

                        string otpActiveFormID = activateObj.Form != null ? activateObj.Form.ID : string.Empty;
                        if (!string.IsNullOrEmpty(otpActiveFormID))
                        {
                            otpElements.FormElement = document3.getElementById(otpActiveFormID) as IHTMLFormElement;
                        }

                        if (otpElements.FormElement == null)
                        {
                            string otpFormName = activateObj.Form != null ? activateObj.Form.Name : string.Empty;
                            if (!string.IsNullOrEmpty(otpFormName))
                            {
                                otpElements.FormElement = PageRW.GetFormByName(document, otpFormName);
                                if (otpElements.FormElement == null)
                                {
                                    return false;
                                }
                            }

                        }

                        if (otpElements.FormElement != null)
                        {
                            // Unlike the logon branch, a missing CID or OTP field here does not
                            // fail the method. The page is still reported as found, and only the
                            // fields that were located will be filled.
                            string cidID = activateObj.Form != null && activateObj.Form.CredentialIDFormInput != null ? activateObj.Form.CredentialIDFormInput.ID : string.Empty;
                            if (!string.IsNullOrEmpty(cidID))
                            {
                                otpElements.CIDElement = document3.getElementById(cidID) as IHTMLInputElement;
                            }

                            if (otpElements.CIDElement == null)
                            {
                                string cidName = activateObj.Form != null && activateObj.Form.CredentialIDFormInput != null ? activateObj.Form.CredentialIDFormInput.Name : string.Empty;
                                if (!string.IsNullOrEmpty(cidName))
                                {
                                    otpElements.CIDElement = PageRW.GetElementByName(otpElements.FormElement, cidName);
                                    if (otpElements.CIDElement == null)
                                    {
                                        LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, "GetOTPPageInfo no CID field.");
                                    }
                                }
                            }

                            string otp1ID = activateObj.Form != null && activateObj.Form.OTPInput != null ? activateObj.Form.OTPInput.ID : string.Empty;
                            if (!string.IsNullOrEmpty(otp1ID))
                            {
                                otpElements.OTP1Element = document3.getElementById(otp1ID) as IHTMLInputElement;
                            }

                            if (otpElements.OTP1Element == null)
                            {
                                string otp1Name = activateObj.Form != null && activateObj.Form.OTPInput != null ? activateObj.Form.OTPInput.Name : string.Empty;
                                if (!string.IsNullOrEmpty(otp1Name))
                                {
                                    otpElements.OTP1Element = PageRW.GetElementByName(otpElements.FormElement, otp1Name);
                                    if (otpElements.OTP1Element == null)
                                    {
                                        LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, "GetOTPPageInfo no OTP1 field.");
                                    }
                                }
                            }

                            // Second OTP field. ProcessOTPPage fills it with otp2 only if the
                            // first OTP field was also found.
                            string otp2ID = activateObj.Form != null && activateObj.Form.SecondOTPInput != null ? activateObj.Form.SecondOTPInput.ID : string.Empty;
                            if (!string.IsNullOrEmpty(otp2ID))
                            {
                                otpElements.OTP2Element = document3.getElementById(otp2ID) as IHTMLInputElement;
                            }


                            if (otpElements.OTP2Element == null)
                            {
                                string otp2Name = activateObj.Form != null && activateObj.Form.SecondOTPInput != null ? activateObj.Form.SecondOTPInput.Name : string.Empty;
                                if (!string.IsNullOrEmpty(otp2Name))
                                {
                                    otpElements.OTP2Element = PageRW.GetElementByName(otpElements.FormElement, otp2Name);
                                    if (otpElements.OTP2Element == null)
                                    {
                                        LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, "GetOTPPageInfo no OTP2 field.");
                                    }
                                }
                            }

                        }
                    }
                    break;
                // TYPE_LOGONAPPEND_PAGE reaches this branch and returns true with every element
                // still null.
                default:
                    break;
            }
            return true;
        }
    }
}
