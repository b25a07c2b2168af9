/*
 * Watches pages loaded in an Internet Explorer window for sign-in and one-time-password token
 * pages on four sites (eBay, PayPal, TBank and Geico). Once it sees the user is signed in, it
 * offers a discovery dialog. StartToOTPProcess stores the browser and passes its HTML document to
 * ProcessOTPExtPage. That method first runs the handler for the page type recorded on the previous
 * call, and only then classifies the current page with GetPageType for the next call. When a
 * sign-in handler sees a signed-in user, it stores that site's activation address in _navigateUrl
 * and calls ShowVIPDiscoveryDlg. Choosing Get Started in the dialog navigates the stored browser
 * to that address.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Management;
using System.ComponentModel.Design;
using System.Windows.Forms.Design;
using System.ServiceModel.Activation;
using System.Runtime.InteropServices;
using System.Runtime;
using System.Runtime.Remoting;
using SHDocVw;
using mshtml;

namespace IEWebSiteLogon
{
    class OTPExtMgr
    {
        #region OTPExt Site UTLs
        /// <summary>
        /// Every address below is tested as a substring of document.url with IndexOf. Entries
        /// without a scheme therefore match http and https pages alike, and a shorter entry matches
        /// every page whose address contains it; eBayOTPActivateFailedUrl, for example, is
        /// contained in each of the other eBay ISAPI addresses here.
        /// </summary>
        string eBaySignInUrl = "https://signin.ebay.com/ws/eBayISAPI.dll?SignIn";
        /// <summary>
        /// Form names are looked up with PageRW.GetFormByName to confirm which eBay page is
        /// showing, since a matching address alone is not enough.
        /// </summary>
        string eBayOTPLogonForm = "signInForm";
        string eBayOTPActivateForm = "ActivateSecurityToken";
        string eBayOTPDeactivateForm = "Deact-ResyncToken";

        string eBayOTPActivateUrl = "signin.ebay.com/ws/eBayISAPI.dll?ActivateSecurityToken";
        string eBayOTPDeactivateUrl = "signin.ebay.com/ws/eBayISAPI.dll?DeactivateSecurityToken";
        string eBayOTPLogonUrl = "signin.ebay.com/ws/eBayISAPI.dll?co_partnerId=2&siteid=0&UsingSSL=1";
        string eBaySignInSucceedUrl = "signin.ebay.com/ws/eBayISAPI.dll?SignInRTMMessage&ru=";
        string eBayOTPActivateSucceedUrl = "my.ebay.com/ws/eBayISAPI.dll?MyeBay&tokenid=46&CurrentPage=MyeBayPersonalInfo&ssPageName=successTokenActivation";
        string eBayOTPDeactivateSucceedUrl = "my.ebay.com/ws/eBayISAPI.dll?MyeBay&tokenid=47&CurrentPage=MyeBayPersonalInfo&ssPageName=successTokenDeactivation";
        string eBayOTPActivateFailedUrl = "signin.ebay.com/ws/eBayISAPI.dll";
        string eBayOTPActivateNavigateUrl = "https://signin.ebay.com/ws/eBayISAPI.dll?ActivateSecurityToken";
        string eBaySignOutUrl = "signin.ebay.com/ws/eBayISAPI.dll?SignIn";
        string eBaySignOutMotorUrl = "signin.ebay.com/ebaymotors/ws/eBayISAPI.dll?SignIn";


        /// <summary>
        /// Host only, so together with a password field it classifies any page on that host as a
        /// PayPal sign-in page.
        /// </summary>
        string PayPalSignInUrl = "www.paypal.com";
        /// <summary>
        /// The two login-processing addresses mark an intermediate step, and ProcessOTPExtPage
        /// skips such pages entirely.
        /// </summary>
        string PayPalSignInProcessHistoryUrl = "history.paypal.com/us/cgi-bin/webscr?cmd=_login-processing&login_cmd=";
        string PayPalSignInProcessOverviewUrl = "www.paypal.com/us/cgi-bin/webscr?cmd=_login-processing&login_cmd=";
        string PayPalOTPActivateUrl = "www.paypal.com/us/cgi-bin/webscr?cmd=_activate-security-key-any";
        string PayPalSignInSucceedOverviewUrl = "www.paypal.com/us/cgi-bin/webscr?cmd=_login-done&login_access=";
        string PayPalSignInSucceedHistoryUrl = "history.paypal.com/us/cgi-bin/webscr?cmd=_history";
        string PayPalOTPLogonUrl = "www.paypal.com/cgi-bin/webscr?cmd=_login-submit&dispatch=";
        /// <summary>
        /// This field and the next three hold the same text, so the deactivate, activate-succeeded
        /// and activate-failed address tests are identical and only form checks can tell those
        /// pages apart.
        /// </summary>
        string PayPalOTPDeactivateUrl = "www.paypal.com/us/cgi-bin/webscr?dispatch=";
        string PayPalOTPActivateSucceedUrl = "www.paypal.com/us/cgi-bin/webscr?dispatch=";
        string PayPalOTPDeactivateSucceedUrl = "www.paypal.com/us/cgi-bin/webscr?dispatch=";
        string PayPalOTPActivateFailedUrl = "www.paypal.com/us/cgi-bin/webscr?dispatch=";
        string PayPalOTPActivateNavigateUrl = "https://www.paypal.com/us/cgi-bin/webscr?cmd=_activate-security-key-any";
        string PayPalOTPLogonForm = "security_form";
        string PayPalOTPActivateForm = "activate_security_form";
        string PayPalOTPDeactivateForm = "form2";
        string PayPalOTPStatusForm = "securityKeyStatus";

        /// <summary>
        /// TBank addresses include the scheme and the full query, so they match only pages whose
        /// address contains that whole text.
        /// </summary>
        string TBankSignInUrl = "https://www.trusted-bank.com/trustedbank/app";
        string TBankOTPActivateUrl = "https://www.trusted-bank.com/trustedbank/app?x=wi1Y7RONlx-l-ZRWNfKkjbWagnCInLvv3bituySizZXZF*M7k6lbYQ";
        string TBankOTPForm = "form";
        string TBankOTPLogonUrl = "https://www.trusted-bank.com/trustedbank/app?x=wi1Y7RONlx-l-ZRWNfKkjYVC2khIj9GBSHlKKtJz4-A";
        string TBankOTPActivateNavigateUrl = "https://www.trusted-bank.com/trustedbank/app?x=wi1Y7RONlx-l-ZRWNfKkjbWagnCInLvv3bituySizZXZF*M7k6lbYQ";
        string TBankOTPActivateSucceedUrl = "https://www.trusted-bank.com/trustedbank/app?x=tpTCdGeLG1M";
        string TBankOTPActivateFailedUrl = "https://www.trusted-bank.com/trustedbank/app?x=*6e2dpTK6fI";

        /// <summary>
        /// Geico's sign-in address is a prefix of its signed-in address, so the Geico handler tells
        /// the sign-in step from the signed-in state by elements in the page rather than by
        /// address.
        /// </summary>
        string GeicoSignInUrl = "service.geico.com/insite/";
        string GeicoSignInSucceedUrl = "service.geico.com/insite/login.xhtml";
        string GeicoOTPActivateUrl = "service.geico.com/insite/vipActivate.xhtml";
        string GeicoOTPForm = "form";
        string GeicoOTPActivateNavigateUrl = "https://service.geico.com/insite/vipActivate.xhtml";
        string GeicoOTPActivateReturnUrl = "service.geico.com/insite/vipActivate.xhtml";
        #endregion

        /// <summary>
        /// Page type found on the previous call to ProcessOTPExtPage. It picks the handler for the
        /// current page and is then overwritten with the current page's type.
        /// </summary>
        private OTPExtPageType _lastOTPExtPageType;

        /// <summary>
        /// Created on first show and then reused, so its four event subscriptions are attached only
        /// once.
        /// </summary>
        private UI.VipDiscoveryHtmlDialog _vipDiscoveryDlg;

        /// <summary>
        /// Browser passed to the latest StartToOTPProcess; the site handlers pass it to
        /// ShowVIPDiscoveryDlg, and vipDiscoveryDlg_GetStarted navigates it.
        /// </summary>
        private InternetExplorer _ie;

        /// <summary>
        /// Set by ShowVIPDiscoveryDlg on entry and cleared by StartToOTPProcess and
        /// ShowOTPGetStarted, so it tells ShowOTPGetStarted that a handler tried to show the dialog
        /// since the last page was processed.
        /// </summary>
        private bool _isShowVIPDiscovery = false;
        /// <summary>
        /// Clears the show flag before processing, so only a dialog attempt made for this page
        /// counts for a following ShowOTPGetStarted. Returns false when the page is not HTML or is
        /// a PayPal login-processing page, and true otherwise.
        /// </summary>
        public bool StartToOTPProcess(InternetExplorer ie)
        {
            _isShowVIPDiscovery = false;
            _ie = ie;
            IHTMLDocument2 document = ie.Document as IHTMLDocument2;
            // A document that is not HTML, such as a PDF or a folder view, has no OTP page.
            if (document == null)
                return false;
            return ProcessOTPExtPage(document);
        }

        /// <summary>
        /// Shows the dialog again only when a handler reached ShowVIPDiscoveryDlg since the flag
        /// was last cleared. The flag is cleared after the call because ShowVIPDiscoveryDlg raises
        /// it again on entry; without this reset, every later call would show the dialog again.
        /// </summary>
        public bool ShowOTPGetStarted(InternetExplorer ie)
        {
            bool ret = false;
            if (_isShowVIPDiscovery)
            {
                ret = ShowVIPDiscoveryDlg(ie);
            }
            _isShowVIPDiscovery = false;
            return ret;

        }


        /// <summary>
        /// Gates the dialog on three BioAdapter checks in order: a profile must exist for the
        /// current page address, TLDIsVIPSuppressed must be false for it, and the system must
        /// support OTP. Returns false at the first failing check and true once the dialog is shown.
        /// </summary>
        private bool ShowVIPDiscoveryDlg(InternetExplorer ie)
        {
            SyraRia.Util.LogFile.LogLine(SyraRia.Util.LogFile.LogLevel.LogLevel_Trace, "ShowVIPDiscoveryDlg Enter...");
            // Set before any check, so the flag is raised even when the dialog ends up not shown.
            _isShowVIPDiscovery = true;

            IHTMLDocument2 document = ie.Document as IHTMLDocument2;
            if (!BioAdapter.IsProfileExist(document.url))
            {
                return false;
            }
            if (BioAdapter.TLDIsVIPSuppressed(document.url))
            {
                SyraRia.Util.LogFile.LogLine(SyraRia.Util.LogFile.LogLevel.LogLevel_Trace, "TLDIsVIPSuppressed return true.");
                return false;
            }

            if (!BioAdapter.IsOTPSupport())
            {
                SyraRia.Util.LogFile.LogLine(SyraRia.Util.LogFile.LogLevel.LogLevel_Trace, "IsOTPSupport return false, Current system don't support OTP.");
                return false;
            }
            if (_vipDiscoveryDlg == null)
            {
                _vipDiscoveryDlg = new UI.VipDiscoveryHtmlDialog(ie);
                _vipDiscoveryDlg.Closed += new EventHandler<UI.HtmlUIEventArgs>(vipDiscoveryDlg_Closed);
                _vipDiscoveryDlg.GetStarted += new EventHandler<UI.HtmlUIEventArgs>(vipDiscoveryDlg_GetStarted);
                // NotNow shares the Closed handler, so both only hide the dialog; neither records
                // suppression nor navigates.
                _vipDiscoveryDlg.NotNow += new EventHandler<UI.HtmlUIEventArgs>(vipDiscoveryDlg_Closed);
                _vipDiscoveryDlg.DontShow += new EventHandler<UI.HtmlUIEventArgs>(vipDiscoveryDlg_DontShow);
            }
            _vipDiscoveryDlg.Show();
            SyraRia.Util.LogFile.LogLine(SyraRia.Util.LogFile.LogLevel.LogLevel_Trace, "ShowVIPDiscoveryDlg End.");
            return true;
        }

        /// <summary>
        /// Hides the dialog and records suppression through BioAdapter.TLDSetVIPSuppressed for
        /// _navigateUrl, the activation address last chosen by a site handler, so later
        /// TLDIsVIPSuppressed checks can stop the dialog. Events whose sender is not the dialog are
        /// ignored.
        /// </summary>
        void vipDiscoveryDlg_DontShow(object sender, UI.HtmlUIEventArgs e)
        {
            UI.VipDiscoveryHtmlDialog dlg = sender as UI.VipDiscoveryHtmlDialog;
            if (dlg == null)
            {
                return;
            }
            dlg.Hide();
            BioAdapter.TLDSetVIPSuppressed(_navigateUrl, true);
        }


        void vipDiscoveryDlg_Closed(object sender, UI.HtmlUIEventArgs e)
        {
            UI.VipDiscoveryHtmlDialog dlg = sender as UI.VipDiscoveryHtmlDialog;
            if (dlg == null)
            {
                return;
            }
            dlg.Hide();
        }

        /// <summary>
        /// Hides the dialog, then navigates only if BioAdapter.GetVIPCID returns a non-empty value.
        /// With an empty value the dialog just closes and the browser stays on its page.
        /// </summary>
        void vipDiscoveryDlg_GetStarted(object sender, UI.HtmlUIEventArgs e)
        {
            UI.VipDiscoveryHtmlDialog dlg = sender as UI.VipDiscoveryHtmlDialog;
            if (dlg == null)
            {
                return;
            }
            dlg.Hide();
            string cid = BioAdapter.GetVIPCID();
            SyraRia.Util.LogFile.LogLine(SyraRia.Util.LogFile.LogLevel.LogLevel_Trace, "CID: " + cid);
            if (string.IsNullOrEmpty(cid))
            {
                return;
            }

            IHTMLDocument2 document = _ie.Document as IHTMLDocument2;
            if (document != null && !string.IsNullOrEmpty(_navigateUrl))
            {
                // Assigning the document url navigates the stored browser to the activation page
                // chosen by the last site handler, for example eBayOTPActivateNavigateUrl after an
                // eBay sign-in was detected.
                document.url = _navigateUrl;
            }

        }
        #region Private Function
        /// <summary>
        /// Empty until a site handler reports a signed-in user; the empty check in
        /// vipDiscoveryDlg_GetStarted keeps an empty value from causing any navigation.
        /// </summary>
        private string _navigateUrl = "";
        /// <summary>
        /// The switch runs the handler for the previous page's type, so each handler inspects the
        /// page that followed the one classified. For example, after a page classified as
        /// PAGE_TYPE_EBAY_SIGNIN, the next page is searched for a Sign out link. Only after that is
        /// the current page classified. Handler results are discarded; what matters is their
        /// setting of _navigateUrl and showing the dialog.
        /// </summary>
        public bool ProcessOTPExtPage(IHTMLDocument2 document)
        {
            string url = document.url;
            // Login-processing pages return before dispatch and before reclassification, so the
            // type recorded before them carries over to the page after them. Example: PayPal
            // sign-in page, then a processing page, then the overview page; the overview page
            // still runs ProcessPaypalSignInPage.
            if (url.IndexOf(PayPalSignInProcessHistoryUrl) > -1 ||
                url.IndexOf(PayPalSignInProcessOverviewUrl) > -1)
            {
                return false;
            }
            switch (_lastOTPExtPageType)
            {
                case OTPExtPageType.PAGE_TYPE_EBAY_SIGNIN:
                    ProcessEbaySignInPage(document);
                    break;
                case OTPExtPageType.PAGE_TYPE_EBAY_OTPACTIVATE:
                    ProcessEbayOTPActivatePage(document);
                    break;
                case OTPExtPageType.PAGE_TYPE_EBAY_OTPDEACTIVATE:
                    ProcessEbayOTPDeactivatePage(document);
                    break;
                case OTPExtPageType.PAGE_TYPE_PAYPAL_SIGNIN:
                    ProcessPaypalSignInPage(document);
                    break;
                case OTPExtPageType.PAGE_TYPE_PAYPAL_OTPACTIVATE:
                    ProcessPaypalOTPActivatePage(document);
                    break;
                case OTPExtPageType.PAGE_TYPE_PAYPAL_OTPDEACTIVATE:
                    ProcessPaypalOTPDeactivatePage(document);
                    break;
                case OTPExtPageType.PAGE_TYPE_TBANK_SIGNIN:
                    ProcessTBankSignInPage(document);
                    break;
                case OTPExtPageType.PAGE_TYPE_TBANK_OTPACTIVATE:
                    ProcessTBankOTPActivatePage(document);
                    break;
                case OTPExtPageType.PAGE_TYPE_TBANK_OTPDEACTIVATE:
                    ProcessTBankOTPDeactivatePage(document);
                    break;
                case OTPExtPageType.PAGE_TYPE_GEICO_SIGNIN:
                    ProcessGeicoSignInPage(document);
                    break;
                case OTPExtPageType.PAGE_TYPE_GEICO_OTPACTIVATE:
                    ProcessGeicoOTPActivatePage(document);
                    break;
            }
            _lastOTPExtPageType = GetPageType(document);
            return true;
        }

        /// <summary>
        /// Tests sites in a fixed order and returns the first match. Sign-in types need an address
        /// match plus a password field, while OTP types need an address match plus the named form.
        /// A page that passes an earlier test is never checked against later ones. PAGE_TYPE_NULL
        /// comes back when nothing matches, and no case in ProcessOTPExtPage acts on it.
        /// </summary>
        private OTPExtPageType GetPageType(IHTMLDocument2 document)
        {
            //1 eBay
            if (document.url.IndexOf(eBaySignInUrl) > -1 && PageRW.IsPasswordExists(document))
            {
                return OTPExtPageType.PAGE_TYPE_EBAY_SIGNIN;
            }
            // eBayOTPActivateFailedUrl is the path shared by the eBay addresses, so any page on
            // that path carrying the activate form counts, whatever its query.
            if (document.url.IndexOf(eBayOTPActivateUrl) > -1 || document.url.IndexOf(eBayOTPActivateFailedUrl) > -1)
            {
                IHTMLElement form = PageRW.GetFormByName(document, eBayOTPActivateForm);
                if (form != null)
                {
                    return OTPExtPageType.PAGE_TYPE_EBAY_OTPACTIVATE;
                }
            }
            if (document.url.IndexOf(eBayOTPDeactivateUrl) > -1 || document.url.IndexOf(eBayOTPActivateFailedUrl) > -1)
            {
                IHTMLElement form = PageRW.GetFormByName(document, eBayOTPDeactivateForm);
                if (form != null)
                {
                    return OTPExtPageType.PAGE_TYPE_EBAY_OTPDEACTIVATE;
                }
            }
            //2 PayPal
            if (document.url.IndexOf(PayPalSignInUrl) > -1 && PageRW.IsPasswordExists(document))
            {
                return OTPExtPageType.PAGE_TYPE_PAYPAL_SIGNIN;
            }
            if (document.url.IndexOf(PayPalOTPActivateUrl) > -1 || document.url.IndexOf(PayPalOTPActivateFailedUrl) > -1)
            {
                IHTMLElement form = PageRW.GetFormByName(document, PayPalOTPActivateForm);
                if (form != null)
                {
                    return OTPExtPageType.PAGE_TYPE_PAYPAL_OTPACTIVATE;
                }
            }

            //3 TBank
            if (document.url.IndexOf(TBankSignInUrl) > -1 && PageRW.IsPasswordExists(document))
            {
                return OTPExtPageType.PAGE_TYPE_TBANK_SIGNIN;
            }
            if (document.url.IndexOf(TBankOTPActivateUrl) > -1 || document.url.IndexOf(TBankOTPActivateFailedUrl) > -1)
            {
                IHTMLElement form = PageRW.GetFormByName(document, TBankOTPForm);
                if (form != null)
                {
                    return OTPExtPageType.PAGE_TYPE_TBANK_OTPACTIVATE;
                }
            }
            //4 Geico
            if (document.url.IndexOf(GeicoSignInUrl) > -1 && PageRW.IsPasswordExists(document))
            {
                return OTPExtPageType.PAGE_TYPE_GEICO_SIGNIN;
            }
            if (document.url.IndexOf(GeicoOTPActivateUrl) > -1)
            {
                IHTMLElement form = PageRW.GetFormByName(document, GeicoOTPForm);
                if (form != null)
                {
                    return OTPExtPageType.PAGE_TYPE_GEICO_OTPACTIVATE;
                }
            }

            return OTPExtPageType.PAGE_TYPE_NULL;
        }

        #region eBay OTP
        /// <summary>
        /// Returns true without acting while the sign-in form is still on the logon address.
        /// Otherwise it looks for a link whose text is exactly Sign out and whose markup contains
        /// one of the two sign-out addresses; finding one means the user is signed in, so it picks
        /// the eBay activation address and offers the dialog. The text comparison is exact and
        /// case-sensitive, so extra whitespace or markup inside the link defeats it.
        /// </summary>
        private bool ProcessEbaySignInPage(IHTMLDocument2 document)
        {
            if (document.url.IndexOf(eBayOTPLogonUrl) > -1)
            {
                IHTMLElement loginForm = PageRW.GetFormByName(document, eBayOTPLogonForm);
                if (loginForm != null)
                {
                    return true;
                }
            }
            //user exist checking
            IHTMLDocument3 document3 = document as IHTMLDocument3;
            IHTMLElementCollection objTags = document3.getElementsByTagName("A");
            IEnumerator linkEnum = objTags.GetEnumerator();
            while (linkEnum.MoveNext())
            {
                IHTMLElement elem = (IHTMLElement)linkEnum.Current;
                if (elem.innerHTML == "Sign out")
                {
                    if (elem.outerHTML.IndexOf(eBaySignOutUrl) > -1 ||
                        elem.outerHTML.IndexOf(eBaySignOutMotorUrl) > -1)
                    {
                        //navigate to active page
                        _navigateUrl = eBayOTPActivateNavigateUrl;
                        ShowVIPDiscoveryDlg(_ie);
                        // Returns true once a matching link is found, whether or not
                        // ShowVIPDiscoveryDlg actually showed the dialog.
                        return true;
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// Success is judged only by reaching the activation-succeeded address; any other page
        /// returns false.
        /// </summary>
        private bool ProcessEbayOTPActivatePage(IHTMLDocument2 document)
        {
            if (document.url.IndexOf(eBayOTPActivateSucceedUrl) > -1)
            {
                //operation succeed
                return true;
            }
            return false;
        }
        private bool ProcessEbayOTPDeactivatePage(IHTMLDocument2 document)
        {
            if (document.url.IndexOf(eBayOTPDeactivateSucceedUrl) > -1)
            {
                //operation succeed
                return true;
            }
            return false;
        }
        #endregion

        #region Paypal OTP
        /// <summary>
        /// Returns true without acting while the PayPal logon form is showing. Unlike eBay there is
        /// no link scan: reaching the overview or history address after login is taken as signed
        /// in.
        /// </summary>
        private bool ProcessPaypalSignInPage(IHTMLDocument2 document)
        {
            if (document.url.IndexOf(PayPalOTPLogonUrl) > -1)
            {
                IHTMLElement loginForm = PageRW.GetFormByName(document, PayPalOTPLogonForm);
                if (loginForm != null)
                {
                    return true;
                }
            }
            //user exist checking
            if (document.url.IndexOf(PayPalSignInSucceedOverviewUrl) > -1
                || document.url.IndexOf(PayPalSignInSucceedHistoryUrl) > -1)
            {
                //navigate to active page
                _navigateUrl = PayPalOTPActivateNavigateUrl;
                ShowVIPDiscoveryDlg(_ie);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Because the succeeded and failed addresses hold the same text, the presence of the
        /// status form is what decides the result here.
        /// </summary>
        private bool ProcessPaypalOTPActivatePage(IHTMLDocument2 document)
        {
            if (document.url.IndexOf(PayPalOTPActivateSucceedUrl) > -1
                || document.url.IndexOf(PayPalOTPActivateFailedUrl) > -1)
            {
                IHTMLElement form = PageRW.GetFormByName(document, PayPalOTPStatusForm);
                if (form != null)
                {
                    //operation succeed
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns true for any address containing the shared dispatch prefix, and checks no form.
        /// </summary>
        private bool ProcessPaypalOTPDeactivatePage(IHTMLDocument2 document)
        {
            if (document.url.IndexOf(PayPalOTPDeactivateSucceedUrl) > -1
                || document.url.IndexOf(PayPalOTPActivateFailedUrl) > -1
                )
            {
                //operation succeed
                return true;
            }
            return false;
        }
        #endregion

        #region Trusted Bank
        /// <summary>
        /// Returns true without acting while the logon form is showing. Otherwise a signed-in user
        /// is detected only on a site address without a password field, by a link whose markup
        /// contains goToSignOut; the first such link selects the TBank activation address and
        /// offers the dialog.
        /// </summary>
        private bool ProcessTBankSignInPage(IHTMLDocument2 document)
        {
            if (document.url.IndexOf(TBankOTPLogonUrl) > -1)
            {
                IHTMLElement loginForm = PageRW.GetFormByName(document, TBankOTPForm);
                if (loginForm != null)
                {
                    //Singned in page
                    return true;
                }
            }
            //user exist checking
            if (document.url.IndexOf(TBankSignInUrl) > -1)
            {
                if (!PageRW.IsPasswordExists(document))
                {
                    IHTMLDocument3 document3 = document as IHTMLDocument3;
                    IHTMLElementCollection objTags = document3.getElementsByTagName("A");
                    IEnumerator linkEnum = objTags.GetEnumerator();
                    while (linkEnum.MoveNext())
                    {
                        IHTMLElement elem = (IHTMLElement)linkEnum.Current;
                        if (elem.outerHTML.IndexOf("goToSignOut") > -1)
                        {
                            //navigate to active page
                            _navigateUrl = TBankOTPActivateNavigateUrl;
                            ShowVIPDiscoveryDlg(_ie);
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        private bool ProcessTBankOTPActivatePage(IHTMLDocument2 document)
        {
            if (document.url.IndexOf(TBankOTPActivateSucceedUrl) > -1)
            {
                //operation succeed
                return true;
            }
            return false;
        }
        private bool ProcessTBankOTPDeactivatePage(IHTMLDocument2 document)
        {
            return false;
        }
        #endregion

        #region Geico
        /// <summary>
        /// Both checks use the signed-in address. A form:securityCode element means the
        /// security-code step is still on screen, so it returns true without acting. Otherwise, a
        /// form:view_logOut element that is an anchor means the user is signed in, and the dialog
        /// is offered. The tag name is upper-cased so either case matches.
        /// </summary>
        private bool ProcessGeicoSignInPage(IHTMLDocument2 document)
        {
            IHTMLDocument3 document3 = document as IHTMLDocument3;
            if (document.url.IndexOf(GeicoSignInSucceedUrl) > -1)
            {
                IHTMLElement elem = document3.getElementById("form:securityCode");
                if (elem != null)
                {
                    //Signed in page
                    return true;
                }
            }
            //user exist checking
            //Singned In
            if (document.url.IndexOf(GeicoSignInSucceedUrl) > -1)
            {
                IHTMLElement logoutElem = document3.getElementById("form:view_logOut");
                if (logoutElem != null)
                {
                    if (logoutElem.tagName.ToUpper() == "A")
                    {
                        //navigate to active page
                        _navigateUrl = GeicoOTPActivateNavigateUrl;
                        ShowVIPDiscoveryDlg(_ie);
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Success is inferred from absence: on the activation address, a page without the
        /// form:tokenId element is taken as finished, while a page still showing it returns false.
        /// </summary>
        private bool ProcessGeicoOTPActivatePage(IHTMLDocument2 document)
        {
            IHTMLDocument3 document3 = document as IHTMLDocument3;
            if (document.url.IndexOf(GeicoOTPActivateUrl) > -1)
            {
                IHTMLElement elem = document3.getElementById("form:tokenId");
                if (elem == null)
                {
                    //operation succeed
                    return true;
                }
            }
            return false;
        }
        #endregion

        #endregion
    }
}
