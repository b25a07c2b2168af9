/*
 * Reads a JSON whitelist once through a registry-based path, strips block comments and matches
 * page URLs against its domain and pattern entries. BioAdapter holds one shared BioLayer object
 * made in its static constructor. Its static wrappers cover sensor and enrollment state, settings,
 * per-site profiles and OTP values, and layer events go on to UserAction.ActionBase.
 * WebSiteLogonMgr polls the shell window list every 1.2 seconds on the UI thread and keeps one
 * IEExplorerStack per Internet Explorer window in a static dictionary. It rescans each stack on
 * every tick and destroys stacks whose windows are gone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;

using BioLayerAdapter;
using System.Management;
using SyraRia.Util;

namespace IEWebSiteLogon
{
    class ConfigMgr
    {
        ConfigRootObject _rootObject = null;
        /// <summary>
        /// This flag is set on the first attempt whatever the outcome, so a missing, empty or
        /// invalid file is never retried by this instance.
        /// </summary>
        bool _isWhiteListLoaded = false;

        /// <summary>
        /// Returns true when a whitelist is loaded. If reading or deserializing throws on the first
        /// call, the exception reaches the caller, and every later call returns false without
        /// rereading.
        /// </summary>
        public bool LoadConfigWhiteList()
        {
            if (_isWhiteListLoaded)
                return _rootObject != null;

            _isWhiteListLoaded = true;

            string json_path = GetConfigWhiteListPath();
            if (!string.IsNullOrEmpty(json_path) && File.Exists(json_path))
            {
                FileStream fs = new FileStream(json_path, FileMode.Open, FileAccess.Read, FileShare.Read);
                StreamReader sr = new StreamReader(fs);
                string jsonString = sr.ReadToEnd();
                sr.Close();

                Regex regex = new Regex(@"\/\*[\w\W\r\n]*?\*\/");
                jsonString = regex.Replace(jsonString, "");

                if (!string.IsNullOrEmpty(jsonString))
                {
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(ConfigRootObject));
                    MemoryStream msIn = new MemoryStream(Encoding.UTF8.GetBytes(jsonString));
                    // The as cast yields null for any other result, which makes the method return
                    // false.
                    _rootObject = ser.ReadObject(msIn) as ConfigRootObject;
                    msIn.Close();

                    return _rootObject != null;
                }
            }


            return false;
        }

        /// <summary>
        /// Returns every whitelist entry whose Domain is the host or a parent domain of it and whose
        /// URL pattern matches the full URL, ignoring case. The list is empty when no configuration
        /// is loaded. A relative or malformed url makes the Uri constructor throw.
        /// </summary>
        public List<WebsiteObject> GetWebsiteObjectByURL(string url)
        {
            List<WebsiteObject> retList = new List<WebsiteObject>();
            if (_rootObject != null)
            {
                Uri uri = new Uri(url);
                foreach (WebsiteObject ws in _rootObject.WebsiteList)
                {
                    // A Domain of "site.com" matches "site.com" and "www.site.com", not "mysite.com".
                    if (uri.Host == ws.Domain || uri.Host.EndsWith("." + ws.Domain))
                    {
                        // IsMatch is unanchored, so the pattern may match anywhere in the full
                        // URL; the pattern "login" accepts a URL whose path ends in /login.aspx.
                        Regex regObj = new Regex(ws.URL, RegexOptions.IgnoreCase);
                        if (regObj.IsMatch(url))
                        {
                            retList.Add(ws);
                        }
                    }
                }
            }

            return retList;
        }


        /// <summary>
        /// Appends a fixed relative path straight onto the TBA_HOME value of a key under
        /// HKEY_LOCAL_MACHINE with no separator, so the value must end with a backslash. A missing
        /// key or value makes the ToString step throw inside the try, and String.Empty comes back,
        /// which LoadConfigWhiteList treats as no file.
        /// </summary>
        internal static string GetConfigWhiteListPath()
        {
            try
            {
                using (Microsoft.Win32.RegistryKey syraria_key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\RenviNia\SyraRia"))
                {
                    string tba_path = syraria_key.GetValue("TBA_HOME").ToString();
                    if (!string.IsNullOrEmpty(tba_path))
                    {
                        tba_path = tba_path + "websitelogon@syraria.com" + @"\chrome\content\config.json";
                        return tba_path;
                    }
                }
            }
            catch (Exception)
            {
            }

            return String.Empty;
        }
    }

    /// <summary>
    /// Static facade over one BioLayer object; WebSiteLogonMgr inherits these static members.
    /// </summary>
    public class BioAdapter
    {
        public const int PATH_SIZE = 260;

        /// <summary>
        /// Field order, types and sizes must match the native structure exactly, with strings
        /// stored inline as fixed 260-character arrays, so adding, removing or reordering fields
        /// breaks GetDeviceInfo.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        [Serializable]
        public struct sBIO_DEVICE_UNIT_INORMATION
        {
            public int deviceCount;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = PATH_SIZE)]
            public string driverVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = PATH_SIZE)]
            public string serialNumber;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = PATH_SIZE)]
            public string manufacturerName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = PATH_SIZE)]
            public string deviceDescription;
            public int isLedIndicatorPresent;
            public int isFlashMemoryUnitPresent;
        };

        [DllImport("Biolayer.dll", CharSet = CharSet.Unicode)]
        public static extern uint GetDeviceInfo(out sBIO_DEVICE_UNIT_INORMATION info);

        private static BioLayer bioLayer = null;

        /// <summary>
        /// Runs once before the first use of a BioAdapter static member. It initializes the layer
        /// for the passport certificate type, then attaches the handler before
        /// RegisterEventCallback. Any exception is only logged, so startup continues.
        /// </summary>
        static BioAdapter()
        {
            if (bioLayer == null)
            {
                try
                {
                    LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, "Begin to initialize BioLayerAdapter.");
                    bioLayer = new BioLayer();

                    bioLayer.InitializeTrueAPI(CertType.PassportCertType);
                    
                    //register call back
                    bioLayer.EventCallback += new CallbackEventHandler(BioLayer_EventCallback);
                    bioLayer.RegisterEventCallback();
                    
                    LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, "BioLayerAdapter initialized.");
                }
                catch (Exception ex)
                {
                    LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, "BioLayerAdapter initialized fail.  "+ex.Message);
                }
            }
        }
        /// <summary>
        /// type starts at 0 and the call's result is not read, so 0 comes back whenever the layer
        /// leaves it unset; SetProfileList treats any non-zero value as OTP support.
        /// </summary>
        public static uint OTPType
        {
            get
            {
                uint type = 0;
                bioLayer.GetOTPType(ref type);
                return type;
            }
        }
        
        /// <summary>
        /// Queries the native device list on every read; deviceCount above zero means a sensor is
        /// present.
        /// </summary>
        public static bool SensorConnected
        {
            get
            {
                sBIO_DEVICE_UNIT_INORMATION info;
                GetDeviceInfo(out info);

                return (info.deviceCount > 0);
            }
        }

        public static bool CurrentUserEnrolled
        {
            get
            {
                return bioLayer.IsCurrentUserEnrolled();
            }
        }

        public static bool DiscoverySuppressed
        {
            get
            {
                return bioLayer.IsDiscoverySuppressed();
            }
        }

        public static bool IdentityEnrolled
        {
            get
            {
                return bioLayer.IsIdentityEnrolled();
            }
        }
        /// <summary>
        /// Returns false when the user is enrolled and a sensor is connected, or when no sensor is
        /// connected but an identity is enrolled; otherwise true. A connected sensor with the user
        /// not enrolled gives true. SensorConnected may be queried twice per read.
        /// </summary>
        public static bool ShowGetStartWindow
        {
            get
            {
                if (CurrentUserEnrolled && SensorConnected)
                {
                    return false;
                }

                if (!SensorConnected && bioLayer.IsIdentityEnrolled())
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// The getter reports false when settings cannot be read. The setter reads the current
        /// settings first, so only IsAlwaysRememberPWDEnabled changes when they are written back.
        /// </summary>
        public static bool AlwaysRemberWLOPassword
        {
            get
            {
                APPControlSetting setting = new APPControlSetting();
                if (bioLayer.GetSetting(ref setting))
                {
                    if (setting.IsAlwaysRememberPWDEnabled != 0)
                        return true;
                    else
                        return false;
                }
                else
                {
                    return false;
                }
            }

            set
            {
                APPControlSetting setting = new APPControlSetting();
                bioLayer.GetSetting(ref setting);

                setting.IsAlwaysRememberPWDEnabled = value ? 1 : 0;
                bioLayer.SetSetting(setting);
            }
        }

        /// <summary>
        /// domain starts as the url itself, so that string is returned when the layer does not
        /// overwrite it.
        /// </summary>
        public static string GetToplevelDomain(string url)
        {
            if (string.IsNullOrEmpty(url))
                return null;

            string domain = url;
            bioLayer.GetTLD(url, ref domain);

            return domain;
        }

        public static WEBProfile GetProfile(string url)
        {
            if (string.IsNullOrEmpty(url))
                return null;

            WEBProfile webInfo = new WEBProfile();
            if (!bioLayer.TLDGetProfile(url, ref webInfo))
            {
                return null;
            }
            return webInfo;
        }

        /// <summary>
        /// An empty url or an empty list throws ArgumentNullException, not only null ones. A
        /// non-zero OTPType selects UsernamePasswordVIP; zero selects IdentityOnly.
        /// </summary>
        public static bool SetProfileList(string url, List<WEBProfile> list)
        {
            if (string.IsNullOrEmpty(url))
                throw new ArgumentNullException("url");

            if (list == null || list.Count == 0)
                throw new ArgumentNullException("list");

            bool setStatus = false;

            //Always set usernamepassword = 1
            //For OTP designator, if it is VIP, set it to VIP
            if (OTPType != 0)
            {
                setStatus = bioLayer.TLDSetProfile(url, list, 1, 1,
                            AuthenticationDisplayType.UsernamePasswordVIP);
            }
            else
            {
                setStatus = bioLayer.TLDSetProfile(url, list, 1, 1,
                            AuthenticationDisplayType.IdentityOnly);
            }

            return setStatus;
        }

        /// <summary>
        /// Returns null when the query fails and a possibly empty list when it succeeds;
        /// IsProfileExist treats both as no profile.
        /// </summary>
        public static List<WEBProfile> QueryProfileList(string url)
        {
            List<WEBProfile> infoList = new List<WEBProfile>();
            if (!bioLayer.TLDQueryProfile(url, ref infoList))
            {
                return null;
            }

            return infoList;
        }

        /// <summary>
        /// wloStatus starts at 0 and the call's result is not read, so the site counts as enabled
        /// only when the layer writes a non-zero status.
        /// </summary>
        public static bool IsWLOEnalbed(string url)
        {
            int wloStatus = 0;
            bioLayer.TLDIsWLOEnabled(ProfileType.Web, url, ref wloStatus);
            if (wloStatus == 0)
                return false;

            return true;
        }

        public static bool SetAuthenticationSuppressed(string url)
        {
            return bioLayer.TLDSetAuthenticationSuppressed(ProfileType.Web, url, 1);
        }

        public static bool SetAuthenticationEnabled(string url)
        {
            return bioLayer.TLDSetAuthenticationSuppressed(ProfileType.Web, url, 0);
        }


        public static bool SetDiscoverySuppressed(DontShowType t)
        {
            return bioLayer.SetDiscoverySuppressed(t);
        }

        public static bool IsProfileExist(string url)
        {
            List<WEBProfile> profileList = QueryProfileList(url);
            if (profileList != null && profileList.Count() > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The focus, verify, cancel and label wrappers pass the caller's IntPtr id unchanged to
        /// the matching layer call and return its result.
        /// </summary>
        public static bool AcquireFocus(IntPtr ptrId)
        {
            return bioLayer.EventCallbackAcquireFocus(ptrId);
        }

        public static bool ReleaseFocus(IntPtr ptrId)
        {
            return bioLayer.EventCallbackReleaseFocus(ptrId);
        }

        public static bool Verify(IntPtr ptrId, string password)
        {
            return bioLayer.EventCallbackVerify(ptrId, password);
        }

        public static bool Cancel(IntPtr ptrId)
        {
            return bioLayer.CancelEventCallback(ptrId);
        }

        public static bool LabelSetAccount(IntPtr ptrId, string username)
        {
            return bioLayer.EventCallbackLabelSetAccount(ptrId, username);
        }

        public static bool BeginEnrollment(FingerType finger)
        {
            return bioLayer.BeginEnrollment(finger);
        }

        public static bool SetVIPActivateStatus(string url, List<WEBProfile> webProfile)
        {
            if (string.IsNullOrEmpty(url) || webProfile.Count == 0)
                return false;

            return bioLayer.TLDSetOTPProfile(url, webProfile);
        }

        public static string GetVIPCID()
        {
            string cid = string.Empty;
            bioLayer.GetVIPCID(ref cid);

            return cid;
        }

        public static bool GetVIPOTP(ref string otp1, ref string otp2)
        {
            return bioLayer.GetVIPOTP(ref otp1, ref otp2);
        }

        public static bool TLDIsVIPSuppressed(string url)
        {
            return bioLayer.TLDIsVIPSuppressed(ProfileType.Web, url);
        }

        public static bool TLDSetVIPSuppressed(string url, bool isSuppressed)
        {
            return bioLayer.TLDSetVIPSuppressed(ProfileType.Web, url, isSuppressed ? 1 : 0);
        }

        /// <summary>
        /// Unlike OTPType, this checks that GetOTPType succeeded before testing the type.
        /// </summary>
        public static bool IsOTPSupport()
        {
            UInt32 type = 0;

            if (bioLayer.GetOTPType(ref type))
            {
                if (type != 0)
                    return true;
                else
                    return false;
            }

            return false;
        }

        /// <summary>
        /// Writes one sync identity only when none exists: a successful query with any entry
        /// returns false without writing. A failed query still leads to a write. The new entry has
        /// IsLogoned, IsActive and IsSecured set to 0.
        /// </summary>
        public static bool SetSyncID(string userName, string password)
        {
            List<SyncID> syncID = new List<SyncID>();
            if (bioLayer.QuerySyncID(ref syncID))
            {
                if (syncID.Count > 0)
                {
                    return false;
                }
            }

            SyncID itm = new SyncID();
            itm.Account = userName;
            itm.Password = password;
            itm.IsLogoned = 0;
            itm.IsActive = 0;
            itm.IsSecured = 0;

            // Clear ensures SetSyncID receives exactly the new entry, whatever a failed query left
            // in the list.
            syncID.Clear();
            syncID.Add(itm);
            if (bioLayer.SetSyncID(syncID))
            {
                return true;
            }

            return false;
        }

        public static void FireDataBaseEvent(DatabaseEventType EventType, UInt32 EventKind)
        {
            bioLayer.FireDataBaseEvent(EventType, EventKind);
        }

        /// <summary>
        /// Every layer event is handed to UserAction.ActionBase with its arguments unchanged.
        /// </summary>
        private static void BioLayer_EventCallback(Object sender, IntPtr ptrID, UIEventType EventType,CallbackEventArgs e)
        {
            UserAction.ActionBase.BioLayer_EventCallback(sender, ptrID, EventType, e);
        }

    }

    /// <summary>
    /// Only the timer belongs to each instance; the window map is static and shared by every
    /// instance.
    /// </summary>
    public class WebSiteLogonMgr:BioAdapter
    {
        /// <summary>
        /// A Windows Forms timer raises Tick on the message-loop thread, so each polling pass runs
        /// on the UI thread.
        /// </summary>
        System.Windows.Forms.Timer _moniterTimer;
        /// <summary>
        /// Dic( Interneexplorer, iewindow stck)
        /// </summary>
        public static Dictionary<SHDocVw.InternetExplorer, IEExplorerStack> _ieExplorerStatck = new Dictionary<SHDocVw.InternetExplorer, IEExplorerStack>();
        public WebSiteLogonMgr()
        {
            _moniterTimer = new System.Windows.Forms.Timer();
            _moniterTimer.Interval = 1200;

            _moniterTimer.Tick += new EventHandler(_moniterTimer_Tick);

            _moniterTimer.Start();

            GC.KeepAlive(_moniterTimer);

            LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, "WebSiteLogonMgr() constructed.");
        }
        
        /// <summary>
        /// Each shell window is probed on its own thread with a 200 ms wait. If the probe does not
        /// finish, its thread is aborted and the window is skipped but still counted as open. The
        /// waits add up on the UI thread: three hung windows delay a tick by about 600 ms. Internet
        /// Explorer windows get a stack on first sight and a ScanIEDocument call on every tick.
        /// </summary>
        void _moniterTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                SHDocVw.ShellWindowsClass shellWindow = new SHDocVw.ShellWindowsClass();
                List<SHDocVw.InternetExplorer> suspendList = new List<SHDocVw.InternetExplorer>();
                foreach (SHDocVw.InternetExplorer ie in shellWindow)
                {
                    Thread t = new Thread(CheckIEActive_Proc);
                    t.Priority = ThreadPriority.Highest;
                    t.Start(ie);
                    if (!t.Join(200))
                    {
                        IEWLOForm.Trace("IE process suspend. jump it.");
                        t.Abort();
                        suspendList.Add(ie);
                        continue;
                    }

                    // The shell list also holds File Explorer folder windows; only hosts whose
                    // path contains iexplore are tracked.
                    if (ie.FullName.ToLower().Contains("iexplore"))
                    {
                        if (!_ieExplorerStatck.ContainsKey(ie))
                        {
                            IEExplorerStack stack = new IEExplorerStack(ie);
                            IEWLOForm.Trace("Injected IE process ("+ie.FullName+ ") window: " + ie.LocationURL);
                            _ieExplorerStatck.Add(ie, stack);
                            stack.ScanIEDocument();
                        }
                        else
                        {
                            _ieExplorerStatck[ie].ScanIEDocument();
                        }
                    }
                }

                //clear stack
                {
                    // Closed windows are collected first and removed after the loop, because
                    // removing from a Dictionary while enumerating it throws
                    // InvalidOperationException.
                    List<SHDocVw.InternetExplorer> removeList = new List<SHDocVw.InternetExplorer>();
                    foreach (var kv in _ieExplorerStatck)
                    {
                        bool isClosed = true;
                        // The shell list is enumerated again for each tracked window, so this pass
                        // costs tracked windows times shell windows.
                        foreach (SHDocVw.InternetExplorer ie in shellWindow)
                        {
                            // A tracked window counts as open only if it is still listed and still
                            // hosted by iexplore. One that did not answer this tick is still open,
                            // and its FullName is not read again on this thread.
                            if (ie.Equals(kv.Key) && (suspendList.Contains(ie) || ie.FullName.ToLower().Contains("iexplore")))
                            {
                                isClosed = false;
                            }
                        }

                        if (isClosed)
                        {
                            removeList.Add(kv.Key);
                        }
                    }

                    foreach (var ieKey in removeList)
                    {
                        _ieExplorerStatck[ieKey].Destroy();
                        _ieExplorerStatck.Remove(ieKey);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends only this tick; the next tick starts over with a fresh shell
                // window list.
                IEWLOForm.Trace("MonitorTimer excepton:" + ex.Message);
            }
        }

        /// <summary>
        /// Reading FullName is a cross-process COM call that blocks while the host process hangs,
        /// which the 200 ms join measures. Exceptions are swallowed, so a failed read still ends
        /// the thread in time and the window is handled as responsive.
        /// </summary>
        void CheckIEActive_Proc(object arg)
        {
            try
            {
                SHDocVw.InternetExplorer ie = arg as SHDocVw.InternetExplorer;
                if (ie != null)
                {
                    string f = ie.FullName;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Stops the timer first so no tick runs while stacks are destroyed; the entries stay in
        /// the static dictionary.
        /// </summary>
        public void Destroy()
        {
            _moniterTimer.Stop();

            foreach (var kv in _ieExplorerStatck)
            {
                kv.Value.Destroy();
            }
        }
    }
}
