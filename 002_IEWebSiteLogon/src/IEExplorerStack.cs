/*
 * Watches one Internet Explorer window and drives credential capture and biometric-assisted
 * sign-in for the pages it shows. The constructor hooks the browser's document, download,
 * window-state and quit events. A main-frame DocumentComplete starts the one-time-password path.
 * The public ScanIEDocument parses the page for user name, password, form and submit elements,
 * classifies the page, and then either starts a LoginAction or attaches click, keydown, submit or
 * blur handlers. A user submit turns the typed credentials into a WEBProfile and opens a register
 * or discovery bar, while a successful login callback fills the stored fields and submits them on
 * the form's UI thread. One ActionBase lives in _currentAction, and values cached between pages
 * let two-step sign-in pages finish across navigations within one top-level domain.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.IO;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using BioLayerAdapter;
using SHDocVw;
using mshtml;
using IEWebSiteLogon.UserAction;
using IEWebSiteLogon.Properties;
using System.Management;
using Microsoft.Win32;

namespace IEWebSiteLogon
{
    public class IEExplorerStack 
    {
        /// <summary>
        /// The browser window this instance serves; every handler reads its current Document
        /// instead of keeping a document of its own.
        /// </summary>
        private InternetExplorer _ieWindow = null;
        /// <summary>
        /// Holds the handler attached to the current page's submit button, form or user name field;
        /// ScanIEDocument compares its element with freshly parsed elements so the same element is
        /// not hooked again, and a domain change drops it.
        /// </summary>
        private HtmlEventProxy _htmlClickedProxy = null;
        private HtmlEventProxy _htmlKeydowndProxy = null;
        /// <summary>
        /// Last ready state seen while loading was not complete; CheckReadyState treats a later
        /// move to complete as a refresh.
        /// </summary>
        private tagREADYSTATE _ieLastReadyState = tagREADYSTATE.READYSTATE_UNINITIALIZED;
        /// <summary>
        /// Set by any submit so the scan after the resulting navigation does not start an automatic
        /// login; cleared after that scan or on a domain change.
        /// </summary>
        private bool _ignoreNextLogon = false;
        /// <summary>
        /// True for the first three seconds after construction, which lets scans run even while the
        /// window is not in the foreground.
        /// </summary>
        private bool _isIEOpenedJustNow = false;
        /// <summary>
        /// The one running UI action (login, OTP, register or enroll), or null when none;
        /// completion handlers reset it to null.
        /// </summary>
        private ActionBase _currentAction;
        private OTPMgr _otpMgr = new OTPMgr();
        private OTPExtMgr _otpExtMgr = new OTPExtMgr();
        private OTPPageElements _otpPageElements = new OTPPageElements();
        /// <summary>
        /// True only while the login callback clicks or submits by itself, so submit_click can tell
        /// that submission apart from the user's.
        /// </summary>
        private bool _isAutoSubmitting = false;
        /// <summary>
        /// Asks the next scan that finds login fields to consider an automatic login; set on a
        /// domain change or detected refresh, cleared once used.
        /// </summary>
        private bool _isIERefreshed = false;
        /// <summary>
        /// Top-level domain of the last scanned page, compared on each scan to detect a move to
        /// another site.
        /// </summary>
        private string _lastDomain = "";
        private string _lastFullUrl = "";
        /// <summary>
        /// Foreground state at the last UpdateHtmlBar call, so biometric focus is acquired or
        /// released only when it changes.
        /// </summary>
        private bool _isFocus = true;

        //-------------------------------
        private IHTMLInputElement _userNameElement = null;
        /// <summary>
        /// Elements from the last successful parse; the login callback and submit handlers read
        /// them later, after the scan has returned.
        /// </summary>
        private IHTMLInputElement _passwordElement = null;
        private IHTMLFormElement _formElement = null;
        private IHTMLElement _submitElement = null;
        //non-original login info
        private PageType _pageType;
        /// <summary>
        /// Carry a user name and its page URL from a user-only page to the following password page,
        /// and a password and its URL from a login on a page without a password field to the later
        /// password-only page.
        /// </summary>
        private string _cachedUserName;
        private string _cachedRegisterURL;
        private string _cachedPassword;
        private string _cachedLogonURL;

        public IEExplorerStack(InternetExplorer ie)
        {
            _ieWindow = ie;
            // All four handlers stay attached for the life of the window; ie_OnQuit is where this
            // instance leaves the shared stack.
            _ieWindow.DocumentComplete += _ieWindow_DocumentComplete;
            _ieWindow.DownloadComplete += _ieWindow_DownloadComplete;
            _ieWindow.WindowStateChanged += _ieWindow_WindowStateChanged;
            _ieWindow.OnQuit += ie_OnQuit;

            // A window opened just now is scanned even before it comes to the front.
            _isIEOpenedJustNow = true;
            // A one-shot three-second timer: its Elapsed handler stops it and ends the grace
            // period in which background scans still run.
            System.Timers.Timer checkTimer = new System.Timers.Timer(3000);
            checkTimer.Elapsed += checkTimer_Elapsed;
            checkTimer.Start();
        }

        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hwnd, ref RECT rect);
        
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// Runs on a thread-pool thread, since a System.Timers.Timer without a synchronizing object
        /// raises Elapsed there.
        /// </summary>
        private void checkTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            System.Timers.Timer t = (System.Timers.Timer)sender;
            t.Stop();
            _isIEOpenedJustNow = false;
        }

        /// <summary>
        /// Only non-complete states are stored, so the field keeps the last loading state until
        /// CheckReadyState sees completion.
        /// </summary>
        private void _ieWindow_DownloadComplete()
        {
            if (_ieWindow.ReadyState != tagREADYSTATE.READYSTATE_COMPLETE)
           {
               _ieLastReadyState = _ieWindow.ReadyState;
           }
        }

        /// <summary>
        /// Frames raise their own DocumentComplete, so only the main frame's completion starts OTP
        /// handling. OTP1 is required and OTP2 optional, giving an OTP count of 1 or 2.
        /// </summary>
        private void _ieWindow_DocumentComplete(object pDisp, ref object URL)
        {
            if (_ieWindow.ReadyState == tagREADYSTATE.READYSTATE_COMPLETE)
            {
                if (IsMainFrame(ref pDisp))
                {
                    
                    _otpExtMgr.StartToOTPProcess(_ieWindow);

                    // A fresh element set per page, so OTP fields from an earlier page are never
                    // reused by IEExplorerStack_OTPLogin.
                    _otpPageElements = new OTPPageElements();
                    if (_otpMgr.GetOTPElements(_ieWindow, ref _otpPageElements) && (null != _otpPageElements.OTP1Element))
                    {
                        int otpCount = (null == _otpPageElements.OTP2Element) ? 1 : 2;
                        StartOTPLogin(otpCount);
                    }
                }
            }
        }

        /// <summary>
        /// For example, downloads left _ieLastReadyState at interactive and the window is now
        /// complete: the scan sets _isIERefreshed and stores complete, which prevents repeats until
        /// the next download records a loading state.
        /// </summary>
        private void CheckReadyState()
        {
            if (_ieLastReadyState != tagREADYSTATE.READYSTATE_COMPLETE
                && _ieWindow.ReadyState == tagREADYSTATE.READYSTATE_COMPLETE)
            {
                _isIERefreshed = true;
                IEWLOForm.Trace("IE window was refreshed by user.");

                _ieLastReadyState = _ieWindow.ReadyState;
            }
        }

        /// <summary>
        /// The raising frame is the main frame when its document and the window's top document
        /// compare equal through object.Equals; a child frame has a different document.
        /// </summary>
        private bool IsMainFrame(ref object pDisp)
        {
            InternetExplorer iex = (InternetExplorer)pDisp;
            IHTMLDocument2 iehdoc = iex.Document as IHTMLDocument2;
            IHTMLDocument2 ieinsthdoc = _ieWindow.Document as IHTMLDocument2;
            if (Equals(iehdoc, ieinsthdoc))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Releases or acquires the running action's biometric focus when the window goes inactive
        /// or active; other flag values only trace nothing and fall through, and any exception,
        /// such as a null document, is swallowed.
        /// </summary>
        private void _ieWindow_WindowStateChanged(uint dwWindowStateFlags, uint dwValidFlagsMask)
        {
            try
            {
                IHTMLDocument2 hdoc = _ieWindow.Document as IHTMLDocument2;
                string strDomain = BioAdapter.GetToplevelDomain(hdoc.url);
                if (dwWindowStateFlags == 2)
                {
                    // Not visible(inactive):2
                    if (_currentAction != null)
                        BioAdapter.ReleaseFocus(_currentAction.PtrId);
                    IEWLOForm.Trace("IE window is inactive. URL: " + strDomain);
                }
                if (dwWindowStateFlags == 3)
                {
                    // Visible (active) : 3
                    IEWLOForm.Trace("IE window is active. URL: " + strDomain);
                    if (_currentAction != null)
                        BioAdapter.AcquireFocus(_currentAction.PtrId);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// The window placement is recorded first, then any action is stopped, and finally this
        /// window's entry is removed from WebSiteLogonMgr._ieExplorerStatck.
        /// </summary>
        private void ie_OnQuit()
        {
            IEWLOForm.Trace("Receive MSG: IE QUIT.");

            // record IE window rect
            RecordIERect();
            StopCurrentAction();
            WebSiteLogonMgr._ieExplorerStatck.Remove(_ieWindow);
        }

        /// <summary>
        /// Runs one pass over the current page: update focus, possibly skip, detect a domain change
        /// or refresh, then parse for login fields and either start an automatic login, finish a
        /// password-only step, or hook the submit path. Exceptions are traced and not rethrown, so
        /// one failing pass does not stop later scans.
        /// </summary>
        public void ScanIEDocument()
        {
            try
            {
                // Called before IgnoreCurrentScan so the focus state and bar text still follow the
                // window when the rest of the scan is skipped.
                UpdateHtmlBar();

                if (IgnoreCurrentScan())
                {
                    return;
                }

                // The domain is recomputed only when the full URL changed; otherwise it equals
                // _lastDomain and the same-site branch runs.
                string strCurrentDomain = _lastDomain;

                IHTMLDocument2 hdoc = _ieWindow.Document as IHTMLDocument2;
                if (_lastFullUrl != hdoc.url)
                { 
                    _lastFullUrl = hdoc.url;
                    strCurrentDomain = BioAdapter.GetToplevelDomain(_lastFullUrl);
                }
                // Staying on the domain, or one of two listed one-way hand-offs between domains,
                // keeps the running action and just shows its UI again.
                if(_lastDomain == strCurrentDomain//keep scan path for manually login
                    || _lastDomain=="citi.com" && strCurrentDomain == "accountonline.com"
                    || _lastDomain == "t.co" && strCurrentDomain == "twitter.com")
                {    
                    if (_currentAction != null)
                    {
                        _currentAction.ShowUI();
                    }
                }
                else
                {
                    // On a real site change the action stops, the next parse is asked to consider
                    // a login, and handlers, the ignore flag and the stored URL are forgotten; the
                    // empty URL forces the domain to be recomputed next pass.
                    IEWLOForm.Trace("IE domain changed to : " + strCurrentDomain);

                    _lastDomain = strCurrentDomain;
                    StopCurrentAction();

                    _isIERefreshed = true;
                    _lastFullUrl = "";
                    _htmlClickedProxy = null;
                    _htmlKeydowndProxy = null;
                    _ignoreNextLogon = false;
                }

                CheckReadyState();

                // A running action blocks re-parsing unless a refresh or domain change has asked
                // for it.
                if (_currentAction != null && !_isIERefreshed)
                {
                    return;
                }
                // Runs on every pass that gets this far, but only acts on one exact page URL.
                FillReportIssue();
                
                // A cached password is dropped once the page leaves the domain it was stored for;
                // for example, a password cached on site A is cleared on reaching site B before
                // the password-only step could use it.
                if (BioAdapter.GetToplevelDomain(_cachedLogonURL) != BioAdapter.GetToplevelDomain((_ieWindow.Document as IHTMLDocument2).url))
                {
                    _cachedPassword = String.Empty;
                    _cachedLogonURL = String.Empty;
                }

                // Get all html elements struct.
                //If no form element match, it may means user manually logon a website.
                IHTMLInputElement userNameElement = null;
                IHTMLInputElement passwordElement = null;
                IHTMLFormElement formElement = null;
                IHTMLElement submitElement = null;
                // Parsing for registration fields; when nothing matches, only a running
                // LoginAction is stopped and other actions keep going.
                if (PageRW.ParseHTML(TransactionType.TransactionType_Register,
                    _ieWindow.Document as IHTMLDocument2, ref userNameElement, ref passwordElement, ref formElement, ref submitElement))
                {
                    //Show the login bar on some pages (e.g.: Hotmail) only need scan username
                    _userNameElement = userNameElement;
                    // The elements are stored before the enabled check, so submit handlers
                    // attached on an earlier pass still see the newest fields.
                    _passwordElement = passwordElement;
                    _formElement = formElement;
                    _submitElement = submitElement;

                    if (!BioAdapter.IsWLOEnalbed((_ieWindow.Document as IHTMLDocument2).url))
                    {
                        return;
                    }
                    _pageType = GetCurrentPageType();
                    // An automatic login starts at most once per refresh or domain change, and not
                    // when the navigation came from a submit; the ignore flag is consumed either
                    // way.
                    if (_isIERefreshed)
                    {
                        _isIERefreshed = false;
                        if (!_ignoreNextLogon)
                        {
                            if (_pageType == PageType.Normal || _pageType == PageType.UserOnly)
                            {
                                StartWebsiteLogin();  
                            }
                        }
                        _ignoreNextLogon = false;
                    }
                    // On a password-only page a password cached by an earlier login step is
                    // filled, submitted once and cleared; the return means no submit handler is
                    // attached on this pass, so that submission is not captured as a new
                    // credential.
                    if (_pageType == PageType.PasswordOnly)
                    {
                        StopCurrentLoginAction();
                        if (_submitElement != null
                            && !string.IsNullOrEmpty(_cachedPassword))
                        {
                            _passwordElement.value = _cachedPassword;
                            _submitElement.click();
                            _cachedPassword = string.Empty;
                            return;
                        }
                    }
                    
                    //hotmail password page static id. 
                    if (_htmlClickedProxy != null && _htmlClickedProxy.HTMLElement.Equals(userNameElement))
                    {
                        return;
                    }

                    // For one exact page URL the user name's blur is hooked instead of submit, so
                    // username_blur can cache the name for the next step.
                    if ((_ieWindow.Document as IHTMLDocument2).url =="https://www.bankofamerica.com/")
                    {
                        _htmlClickedProxy = HtmlEventProxy.Create("onblur", userNameElement, username_blur, _ieWindow.Document as IHTMLDocument3);
                        return;
                    }

                    if (_htmlClickedProxy != null && _htmlClickedProxy.HTMLElement.Equals(submitElement))
                    {
                        return;
                    }

                    if (_htmlClickedProxy != null && _htmlClickedProxy.HTMLElement.Equals(formElement))
                    {
                        return;
                    }
                    
                    // The submit button is preferred, with both click and Enter keydown; without
                    // one, the form's onsubmit is used. All routes end in submit_click.
                    if (submitElement != null)
                    {
                        IEWLOForm.Trace("Submit button event attached.");

                        _htmlClickedProxy = HtmlEventProxy.Create("onclick", submitElement, submit_click, _ieWindow.Document as IHTMLDocument3);
                        _htmlKeydowndProxy = HtmlEventProxy.Create("onkeydown", submitElement, submit_keydown, _ieWindow.Document as IHTMLDocument3);
                    }
                    else
                    {
                        IEWLOForm.Trace("Form event attached.");
                        _htmlClickedProxy = HtmlEventProxy.Create("onsubmit", formElement, submit_click, _ieWindow.Document as IHTMLDocument3);
                    }
                }
                else
                {
                    StopCurrentLoginAction();
                }
            }
            catch (Exception ex) 
            {
                IEWLOForm.Trace("ScanIEDocument exception: " + ex.Message);
            }
        }

        /// <summary>
        /// A scan is skipped when the window is behind another and the three-second grace period
        /// after opening has ended.
        /// </summary>
        private bool IgnoreCurrentScan()
        {
            IntPtr hwndIE = (IntPtr)_ieWindow.HWND;
            bool isIEForeground = hwndIE.Equals(GetForegroundWindow());
            if (!isIEForeground && !_isIEOpenedJustNow)
            {
                //Ignore the scan
                return true;
            }

            return false;
        }

        /// <summary>
        /// Acts only on a change of foreground state: losing it releases biometric focus and, for a
        /// biometric login, shows the no-focus text and logo; regaining it acquires focus and asks
        /// for a finger swipe. Non-biometric logins show the password notice both ways.
        /// </summary>
        private void UpdateHtmlBar()
        {
            IntPtr hwndIE = (IntPtr)_ieWindow.HWND;
            bool isIEForeground = hwndIE.Equals(GetForegroundWindow());
            if (!isIEForeground)
            {
                if (_isFocus)
                {
                    _isFocus = false;
                    if (_currentAction != null)
                    {
                        BioAdapter.ReleaseFocus(_currentAction.PtrId);
                        LoginAction loginAction = _currentAction as LoginAction;
                        if (loginAction != null)
                        {
                            if (loginAction.IsBiometric)
                            {
                                loginAction.SetLoginDescription(Resources.IDS_NO_FP_FOCUS);
                                loginAction.SetLostFocusLogo();
                            }
                            else
                            {
                                loginAction.SetLoginDescription(Resources.IDS_ENTER_PASSWORD_NOTICE);
                            }
                        }
                    }
                }
            }
            else
            {
                if (!_isFocus)
                {
                    _isFocus = true;
                    if (_currentAction != null)
                    {
                        BioAdapter.AcquireFocus(_currentAction.PtrId);
                        LoginAction loginAction = _currentAction as LoginAction;
                        if (loginAction != null)
                        {
                            if (loginAction.IsBiometric)
                            {
                                loginAction.SetLoginDescription(Resources.IDS_SWIPE_FINGER);
                                loginAction.SetGetFocusLogo();
                            }
                            else
                            {
                                loginAction.SetLoginDescription(Resources.IDS_ENTER_PASSWORD_NOTICE);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts a LoginAction only when none is running, a stored profile exists for the URL and
        /// the get-started window is not pending; the outcome returns through
        /// IEExplorerStack_Login.
        /// </summary>
        private void StartWebsiteLogin()
        {
            if (_currentAction == null)
            {
                IHTMLDocument2 hdoc = _ieWindow.Document as IHTMLDocument2;
                if (BioAdapter.IsProfileExist(hdoc.url) && !BioAdapter.ShowGetStartWindow)
                {
                    _currentAction = new LoginAction(_ieWindow);
                    (_currentAction as LoginAction).Login += IEExplorerStack_Login;
                    _currentAction.Start();
                }
            }
        }

        /// <summary>
        /// On one exact issue-report page, walks every INPUT of every form and fills fields matched
        /// by exact name with the local time, the installed version from the local-machine
        /// registry, an OS label with address width, the IE version, the current culture's native
        /// name, the sensor driver version and description, and an empty value. Returns whether the
        /// page matched.
        /// </summary>
        bool FillReportIssue()
        {
            if ((_ieWindow.Document as IHTMLDocument2).url == "http://support.renvinia.com/a/SyraRiaIssueReport.aspx")
            {
                var hdoc = _ieWindow.Document as IHTMLDocument2;
                string osName = "";
                //Get Device Information
                BioAdapter.sBIO_DEVICE_UNIT_INORMATION deviceInfo;
                // Read once, before the loops, so every matching field on the page uses the same
                // device information.
                BioAdapter.GetDeviceInfo(out deviceInfo);
                
                foreach (IHTMLFormElement element in hdoc.forms)
                {
                    IHTMLElement2 element2 = (IHTMLElement2)element;
                    foreach (IHTMLInputElement htmlInputElement in element2.getElementsByTagName("INPUT"))
                    {
                        var tempName = htmlInputElement.name;
                        if(tempName == "dnn$ctr3008$DynamicForms$TBR_GUIDfbd4c0b7-f35d-41b3-954a-d0c7d277c1fcDate")
                        {
                            htmlInputElement.value = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        }
                        if (tempName == "dnn$ctr3008$DynamicForms$TBR_GUID7e5593f0-f1cc-4f38-80bb-dfa9b0fa157eTSVersion")
                        {
                            RegistryKey key=null;
                            key = Registry.LocalMachine.OpenSubKey("Software\\Renvinia\\SyraRia\\VersionInfo");
                            try
                            {
                                htmlInputElement.value = key.GetValue("InstalledVersion").ToString();
                            }
                            finally
                            {
                                if (key != null)
                                    key.Dispose();
                            }
                            
                        }
                        if (tempName == "dnn$ctr3008$DynamicForms$TBR_GUID35b8b7a5-ba94-4848-bd4a-e330a9ef6b22OS")
                        {
                            // Only major version 6 is mapped: minor 2, 1 and 0 give names, and
                            // everything else gives "NULL". For example, version 6.1 with an
                            // address width of 64 yields "Windows 7 64bit", and 10.0 yields "NULL
                            // 64bit".
                            if (System.Environment.OSVersion.Version.Major == 6)
                            {
                                if (System.Environment.OSVersion.Version.Minor == 2)
                                {
                                    osName = "Windows 8";
                                }
                                else if (System.Environment.OSVersion.Version.Minor == 1)
                                {
                                    osName = "Windows 7";
                                }
                                else if (System.Environment.OSVersion.Version.Minor == 0)
                                {
                                    osName = "Windows Vista";
                                }
                                else
                                {
                                    osName = "NULL";
                                }
                            }
                            else//system not support
                            {
                                osName = "NULL";
                            }
                            var is3264 = Detect3264();
                            htmlInputElement.value = osName+" "+is3264+"bit";
                        }
                        if (tempName == "dnn$ctr3008$DynamicForms$TBR_GUIDc8b9bad0-577a-4e3d-8a98-3e4c32af3025Browser")
                        {
                            RegistryKey key2 = null;
                            key2 = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Internet Explorer");
                            try
                            {
                                htmlInputElement.value = "IE/" + key2.GetValue("Version").ToString();
                            }
                            finally
                            {
                                if (key2 != null)
                                    key2.Dispose();
                            }
                        }
                        // Starts a new if/else-if chain; since every compared name is distinct, at
                        // most one test matches each input either way.
                        if (tempName == "dnn$ctr3008$DynamicForms$TBR_GUID3b476dc1-b5fc-4599-8da2-b0383c36b3e6Language")
                        {
                            htmlInputElement.value = System.Globalization.CultureInfo.CurrentCulture.NativeName;
                        }
                        else if (tempName == "dnn$ctr3008$DynamicForms$TBR_GUID4dc48432-52e0-403c-b397-ca1362e67deaFPDriverversion")
                        {
                            htmlInputElement.value = deviceInfo.driverVersion;
                        }
                        else if (tempName == "dnn$ctr3008$DynamicForms$TBR_GUIDb2dece6a-73e7-4830-b6e5-7a5b783f9f1cFPSensorType")
                        {
                            htmlInputElement.value = deviceInfo.deviceDescription;
                        }
                        else if (tempName == "dnn$ctr3008$DynamicForms$TBR_GUID9d49b066-a938-4f10-9548-a3dc6f6b4760URL")
                        {
                            htmlInputElement.value = "";
                        }
                    }
                }
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Asks WMI on the local machine for each processor's AddressWidth and returns the last one
        /// as text, such as "64" or "32", or null when the query yields no rows.
        /// </summary>
        public static string Detect3264()
        {
            ConnectionOptions oConn = new ConnectionOptions();
            ManagementScope oMs = new ManagementScope("\\\\localhost", oConn);

            ObjectQuery oQuery = new ObjectQuery(
              "select AddressWidth from Win32_Processor");
            ManagementObjectSearcher oSearcher = new ManagementObjectSearcher(oMs, oQuery);
            ManagementObjectCollection oReturnCollection = oSearcher.Get();

            string result = null;
            foreach (ManagementObject oReturn in oReturnCollection)
            {
                result = oReturn["AddressWidth"].ToString();
            }
            return result;
        }

        /// <summary>
        /// The login result arrives through the action's event. On success the fill is queued with
        /// BeginInvoke onto the IEWLOForm instance's UI thread, while _currentAction is cleared at
        /// once whatever the result, before the queued fill runs.
        /// </summary>
        private void IEExplorerStack_Login(object sender, LoginEventArgs e)
        {
            IEWLOForm.Trace("Login result: " + e.loginResult.ToString());
            if (e.loginResult)
            {
                Action loginAction = () =>
                {
                    try
                    {                       
                        IEWLOForm.Trace("Try to fill password related fields and submit.");
                        if (_userNameElement != null)
                        {
                            _userNameElement.value = e.Profile.Account;
                        }
                        // Without a password field the password and its address are cached for a
                        // later password-only page, which ScanIEDocument fills and submits; the
                        // user-name cache is cleared because this login supplied its own name.
                        if (_passwordElement != null)
                        {
                            _passwordElement.value = e.Profile.Password;
                        }
                        else
                        {
                            _cachedLogonURL = e.Profile.FullAddr;
                            _cachedPassword = e.Profile.Password;
                            _cachedRegisterURL = String.Empty;
                            _cachedUserName = String.Empty;
                        }

                        // The flag is true only around the click or submit, so submit_click,
                        // reached through the hooked handler, stops the action instead of offering
                        // to register the just-filled credentials.
                        _isAutoSubmitting = true;
                        if (_submitElement != null)
                        {
                            _submitElement.click();
                        }
                        else if (_formElement != null)
                        {
                            _formElement.submit();
                        }
                        _isAutoSubmitting = false;              
                    }
                    catch (Exception ex)
                    {
                        // A later submit by the user is not an automatic one.
                        _isAutoSubmitting = false;
                        IEWLOForm.Trace("IEExplorerStack_Login exception:  " + ex.Message);
                    }
                };
                IEWLOForm.Instance.BeginInvoke(loginAction);
            }

            _currentAction = null;
        }

        /// <summary>
        /// OTP login also needs an enrolled user and a connected sensor; otpCount tells the action
        /// whether one or two codes are wanted.
        /// </summary>
        private void StartOTPLogin(int otpCount)
        {
            if (_currentAction == null)
            {
                IHTMLDocument2 hdoc = _ieWindow.Document as IHTMLDocument2;
                if (BioAdapter.IsProfileExist(hdoc.url)
                    && BioAdapter.CurrentUserEnrolled && BioAdapter.SensorConnected)
                {
                    _currentAction = new OTPAction(_ieWindow, otpCount);
                    (_currentAction as OTPAction).OTPLogin += IEExplorerStack_OTPLogin;
                    _currentAction.Start();
                }
            }
        }

        /// <summary>
        /// On success the codes go into the OTP fields found at the last main-frame
        /// DocumentComplete; in every case the action slot is freed.
        /// </summary>
        private void IEExplorerStack_OTPLogin(object sender, OTPEventArgs e)
        {
            if (!e.OTPResult)
            {
                IEWLOForm.Trace("OTP Login Cancelled or failed.");
            }
            else
            {
                _otpMgr.ProcessOTPPage(_otpPageElements, e.OTP1, e.OTP2);
            }
            _currentAction = null;
        }

        /// <summary>
        /// A successful registration leads to the OTP get-started page; success or not, the action
        /// slot is freed.
        /// </summary>
        private void IEExplorerStack_Register(object sender, RegisterEventArgs e)
        {
            if (!e.RegisterResult)
            {
                IEWLOForm.Trace("Register Cancelled or failed."); 
            }
            else
            {
                _otpExtMgr.ShowOTPGetStarted(_ieWindow);
            }

            _currentAction = null;
        }

        /// <summary>
        /// Replaces any running action with an EnrollAction for the captured profile; its end is
        /// reported to IEExplorerStack_EnrollEnd.
        /// </summary>
        private void ShowDiscoveryBar(WEBProfile webProfile)
        {
            StopCurrentAction();
            _currentAction = new EnrollAction(_ieWindow, webProfile);
            _currentAction.Start();
            (_currentAction as EnrollAction).EnrollEnd += IEExplorerStack_EnrollEnd;
        }

        private void IEExplorerStack_EnrollEnd(object sender, EnrollAction.EnrollEndEventArgs e)
        {
            if (!e.Result)
            {
                IEWLOForm.Trace("Enrollment Cancelled or failed."); 
            }
            _currentAction = null;
        }

        /// <summary>
        /// With always-remember on, the profile is stored straight away as a one-element list under
        /// its address and nothing is shown; otherwise a RegisterAction asks the user first.
        /// </summary>
        private void ShowRegisterBar(WEBProfile webProfile)
        {            
            if (BioAdapter.AlwaysRemberWLOPassword)
            {
                List<WEBProfile> userProfiles = new List<WEBProfile>();
                userProfiles.Add(webProfile);
                BioAdapter.SetProfileList(webProfile.FullAddr, userProfiles);

                IEWLOForm.Trace(webProfile.FullAddr);
                IEWLOForm.Trace("UserName: " + webProfile.Account);
            }
            else
            {
                StopCurrentAction();
                _currentAction = new RegisterAction(_ieWindow, webProfile);
                _currentAction.Start();
                (_currentAction as RegisterAction).Register += IEExplorerStack_Register;
            }
        }

        /// <summary>
        /// Enter pressed on the submit element is handled like a click; any other key is ignored.
        /// </summary>
        void submit_keydown(object sender, EventArgs e)
        {
            IEWLOForm.Trace("submit_keydown called.");
            if ((e as MyEventArgs).Event.keyCode == (int)Keys.Enter)
            {
                submit_click(sender, e);
            }
        }

        /// <summary>
        /// On a user-only page, leaving the name field caches the typed name and page URL for the
        /// following password step.
        /// </summary>
        void username_blur(object sender, EventArgs e)
        {
            try
            {
                IEWLOForm.Trace("username_blur called.");
                IHTMLDocument2 hdoc2 = (((HtmlEventProxy)sender).HTMLDocuemnt) as IHTMLDocument2;
                
                if(_pageType == PageType.UserOnly)
                {
                    _cachedUserName = _userNameElement.value;
                    _cachedRegisterURL = hdoc2.url;
                }
            }
            catch (Exception ex)
            {
                IEWLOForm.Trace("Blur exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Handles every submit the hooked elements report. The ignore flag is set first so the
        /// navigation it causes starts no automatic login. An automatic submit only stops the
        /// action. A user-only page caches the name and ends there. Otherwise the name comes from
        /// the field or the earlier step, and with both values present a register bar is offered
        /// when the sensor or identity enrollment allows it, else a discovery bar unless discovery
        /// is suppressed.
        /// </summary>
        void submit_click(object sender, EventArgs e)
        {
           try
           {
               IEWLOForm.Trace("submit_click called.");

               _ignoreNextLogon = true;

               if (_isAutoSubmitting)
               {
                   // Login stack will pop up automatically when login action is submitted.
                   // We must avoid pop up enroll stack at this time. 
                   StopCurrentAction();
                   return;
               }

               IHTMLDocument2 hdoc2 = (((HtmlEventProxy)sender).HTMLDocuemnt) as IHTMLDocument2;

               // A cached name from another top-level domain is dropped so it is never paired with
               // this site's password.
               if (BioAdapter.GetToplevelDomain(_cachedRegisterURL) != BioAdapter.GetToplevelDomain(hdoc2.url))
               {
                   _cachedUserName = String.Empty;
                   _cachedRegisterURL = String.Empty;
               }
               if (_pageType == PageType.UserOnly)
               {
                   StopCurrentAction();
                   _cachedUserName = _userNameElement.value;
                   _cachedRegisterURL = hdoc2.url;
                   _cachedPassword = String.Empty;
                   _cachedLogonURL = String.Empty;
                   return;
               }

               // For example, a name cached on the first page of a two-step sign-in is used here
               // when the password page has no name field.
               string userName = _userNameElement != null ? _userNameElement.value : _cachedUserName;
               string password = _passwordElement.value;

               if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password))
               {
                   WEBProfile webProfile = new WEBProfile(userName, password, "", hdoc2.url);
                   _isAutoSubmitting = false;

                   StopCurrentAction();

                   bool isHasFPDevice = BioAdapter.SensorConnected;
                   if ((isHasFPDevice && BioAdapter.CurrentUserEnrolled)
                       || (!isHasFPDevice && BioAdapter.IdentityEnrolled))
                   {
                       IEWLOForm.Trace("Begin Register Action.");
                       ShowRegisterBar(webProfile);
                   }
                   else if (!BioAdapter.DiscoverySuppressed)//Check if it allowed user to enroll
                   {
                       IEWLOForm.Trace("Begin Dicscovery Action.");

                       ShowDiscoveryBar(webProfile);
                   }
               }
               else
               {
                   IEWLOForm.Trace("User Name or Password is Empty");
               }
           }
           catch (Exception ex)
           {
               IEWLOForm.Trace("Submit exception: " + ex.Message);
           }
        }

        public void Destroy()
        {
            StopCurrentAction();
        }

        #region ---- struct ----

        /// <summary>
        /// Four ints in Win32 RECT order (left, top, right, bottom), filled by GetWindowRect; the
        /// field order must stay as it is for the call to fill it correctly.
        /// </summary>
        internal struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        #endregion

        /// <summary>
        /// Saves whether the window is full-size into IE's Window_Placement registry value. It
        /// counts as full size when left and top are at or below 0 and the width reaches the
        /// primary work area's width; for example, left -8 and right 1928 on a 1920-wide work area
        /// gives 1936, which qualifies. Two bytes are set to one pair of values for full size and
        /// another pair otherwise, then written back as binary; failures are traced.
        /// </summary>
        private void RecordIERect()
        {
            try
            {
                IEWLOForm.Trace("Start RecordIERect");
                RECT rect = new RECT();
                IntPtr hwndIE = (IntPtr)_ieWindow.HWND;
                GetWindowRect(hwndIE, ref rect);

                Rectangle rectangleWorkArea = Screen.PrimaryScreen.WorkingArea;
                int workAreaHeight = rectangleWorkArea.Height;
                int workAreaWidth = rectangleWorkArea.Width;

                IEWLOForm.Trace("The rectangleWorkArea.Height is " + workAreaHeight.ToString());
                IEWLOForm.Trace("The rectangleWorkArea.Width is" + workAreaWidth.ToString());

                // Opened writable, since the value is rewritten in place.
                using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Internet Explorer\Main", true))
                {
                    byte[] windowPlacement = (byte[])regKey.GetValue("Window_Placement");

                    if (rect.left <= 0 && rect.top <= 0 && ((rect.right - rect.left) >= workAreaWidth))
                    {
                        IEWLOForm.Trace("The IE is full size");

                        windowPlacement[4] = 2;
                        windowPlacement[8] = 3;
                        regKey.SetValue("Window_Placement", windowPlacement, RegistryValueKind.Binary);
                    }
                    else
                    {
                        windowPlacement[4] = 0;
                        windowPlacement[8] = 1;
                        regKey.SetValue("Window_Placement", windowPlacement, RegistryValueKind.Binary);
                    }
                }

                IEWLOForm.Trace("Finish RecordIERect");
            }
            catch (Exception ex)
            {
                IEWLOForm.Trace("RecordIERect exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Stops the running action but leaves _currentAction set, and any exception from Stop is
        /// swallowed.
        /// </summary>
        private void StopCurrentAction()
        {
            try
            {
                if (_currentAction != null)
                {
                    _currentAction.Stop();
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Stops only a LoginAction; OTP, register and enroll actions keep running.
        /// </summary>
        private void StopCurrentLoginAction()
        {
            try
            {
                if (_currentAction is LoginAction)
                {
                    _currentAction.Stop();
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Both fields give Normal, only a user name gives UserOnly, only a password gives
        /// PasswordOnly, and neither gives None.
        /// </summary>
        private PageType GetCurrentPageType()
        {
            var pageType = PageType.None;
            if (_userNameElement != null && _passwordElement != null)
            {
                pageType = PageType.Normal;
            }
            else if (_userNameElement != null && _passwordElement == null)
            {
                pageType = PageType.UserOnly;
            }
            else if (_userNameElement == null && _passwordElement != null)
            {
                pageType = PageType.PasswordOnly;
            }
            return pageType;
        }

    }
}
