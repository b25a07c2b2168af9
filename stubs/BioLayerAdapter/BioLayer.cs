// Stand-in for the fingerprint layer and its secure store (BioLayer of BioLayerAdapter.dll): keeps
// credentials per domain in memory for the run, takes the user and the sensor from the BIOLAYER_*
// environment variables, verifies the user on the calling thread and computes the VIP token's codes.
// Swipe is the sensor's part; tests call it.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading;

namespace BioLayerAdapter
{
    public class BioLayer
    {
        class Site
        {
            public List<WEBProfile> Profiles = new List<WEBProfile>(), OTPProfiles = new List<WEBProfile>();
            public bool WLOSuppressed, VIPSuppressed;
        }

        // A verification in progress; State: 0 waiting, 1 verified, 2 cancelled.
        class Pending
        {
            public IntPtr Id;
            public bool Focus = true;
            public int State, BadSwipes;
            public string Account;
        }

        static readonly object gate = new object();
        static readonly Dictionary<string, Site> sites = new Dictionary<string, Site>();
        static readonly List<Pending> pending = new List<Pending>();
        static readonly HashSet<FingerType> enrolledNow = new HashSet<FingerType>();
        static readonly List<SyncID> syncIDs = new List<SyncID>();
        static readonly List<KeyValuePair<DatabaseEventType, uint>> events = new List<KeyValuePair<DatabaseEventType, uint>>();
        static APPControlSetting setting;
        static DateTime discoverySuppressedUntil;
        static int lastId;
        bool registered;

        public event CallbackEventHandler EventCallback;

        public void InitializeTrueAPI(CertType type)
        {
        }

        public void RegisterEventCallback()
        {
            registered = true;
        }

        static string Env(string name)
        {
            return Environment.GetEnvironmentVariable(name);
        }

        static bool SensorConnected
        {
            get { return Env("BIOLAYER_SENSOR") == "1"; }
        }

        static HashSet<FingerType> Enrolled()
        {
            HashSet<FingerType> set;
            lock (gate)
                set = new HashSet<FingerType>(enrolledNow);
            foreach (string name in (Env("BIOLAYER_ENROLLED_FINGERS") ?? "").Split(','))
            {
                FingerType finger;
                if (Enum.TryParse(name.Trim(), out finger))
                    set.Add(finger);
            }
            return set;
        }

        public bool IsCurrentUserEnrolled()
        {
            return Enrolled().Count > 0;
        }

        public bool IsIdentityEnrolled()
        {
            return Env("BIOLAYER_IDENTITY_ENROLLED") == "1";
        }

        public bool BeginEnrollment(FingerType finger)
        {
            if (!SensorConnected || finger == FingerType.FINGER_NONE || finger == FingerType.Unknown)
                return false;
            IntPtr id;
            lock (gate)
                id = new IntPtr(++lastId);
            for (int i = 0; i < 3; i++)
                Feedback(id, UIFeedbackType.GoUp);
            lock (gate)
                enrolledNow.Add(finger);
            return true;
        }

        #region domains and settings
        public bool GetTLD(string url, ref string domain)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || uri.Host == "")
                return false;
            string[] labels = uri.Host.Split('.');
            int n = labels.Length;
            domain = uri.HostNameType == UriHostNameType.Dns && n > 2 ? labels[n - 2] + "." + labels[n - 1] : uri.Host;
            return true;
        }

        // Called under gate; null when the URL has no host.
        Site SiteOf(string url)
        {
            string domain = null;
            if (!GetTLD(url, ref domain))
                return null;
            Site site;
            if (!sites.TryGetValue(domain, out site))
                sites[domain] = site = new Site();
            return site;
        }

        static void Keep(List<WEBProfile> kept, List<WEBProfile> given)
        {
            foreach (WEBProfile profile in given)
            {
                int i = kept.FindIndex(k => k.Account == profile.Account);
                if (i < 0)
                    kept.Add(profile);
                else
                    kept[i] = profile;
            }
        }

        public bool TLDSetProfile(string url, List<WEBProfile> profiles, int usernamePassword, int otp, AuthenticationDisplayType display)
        {
            lock (gate)
            {
                Site site = SiteOf(url);
                if (site != null)
                    Keep(site.Profiles, profiles);
                return site != null;
            }
        }

        public bool TLDSetOTPProfile(string url, List<WEBProfile> profiles)
        {
            lock (gate)
            {
                Site site = SiteOf(url);
                if (site != null)
                    Keep(site.OTPProfiles, profiles);
                return site != null;
            }
        }

        public bool TLDQueryProfile(string url, ref List<WEBProfile> profiles)
        {
            lock (gate)
            {
                Site site = SiteOf(url);
                if (site != null)
                    profiles = new List<WEBProfile>(site.Profiles);
                return site != null;
            }
        }

        public bool TLDIsWLOEnabled(ProfileType type, string url, ref int status)
        {
            lock (gate)
            {
                Site site = SiteOf(url);
                if (site != null)
                    status = site.WLOSuppressed ? 0 : 1;
                return site != null;
            }
        }

        public bool TLDSetAuthenticationSuppressed(ProfileType type, string url, int suppressed)
        {
            lock (gate)
            {
                Site site = SiteOf(url);
                if (site != null)
                    site.WLOSuppressed = suppressed != 0;
                return site != null;
            }
        }

        public bool TLDIsVIPSuppressed(ProfileType type, string url)
        {
            lock (gate)
            {
                Site site = SiteOf(url);
                return site != null && site.VIPSuppressed;
            }
        }

        public bool TLDSetVIPSuppressed(ProfileType type, string url, int suppressed)
        {
            lock (gate)
            {
                Site site = SiteOf(url);
                if (site != null)
                    site.VIPSuppressed = suppressed != 0;
                return site != null;
            }
        }

        public bool GetSetting(ref APPControlSetting value)
        {
            lock (gate)
                value = setting;
            return true;
        }

        public bool SetSetting(APPControlSetting value)
        {
            lock (gate)
                setting = value;
            return true;
        }

        public bool SetDiscoverySuppressed(DontShowType type)
        {
            DateTime now = DateTime.Now;
            DateTime until = type == DontShowType.Day ? now.AddDays(1) : type == DontShowType.Week ? now.AddDays(7)
                : type == DontShowType.Month ? now.AddMonths(1) : DateTime.MaxValue;
            lock (gate)
                discoverySuppressedUntil = until;
            return true;
        }

        public bool IsDiscoverySuppressed()
        {
            lock (gate)
                return DateTime.Now < discoverySuppressedUntil;
        }

        public bool QuerySyncID(ref List<SyncID> ids)
        {
            lock (gate)
                ids = new List<SyncID>(syncIDs);
            return true;
        }

        public bool SetSyncID(List<SyncID> ids)
        {
            lock (gate)
            {
                syncIDs.Clear();
                syncIDs.AddRange(ids);
            }
            return true;
        }

        public void FireDataBaseEvent(DatabaseEventType type, uint kind)
        {
            lock (gate)
                events.Add(new KeyValuePair<DatabaseEventType, uint>(type, kind));
        }
        #endregion

        #region verification
        void Raise(IntPtr id, UIEventType type, CallbackEventArgs e)
        {
            CallbackEventHandler handler = EventCallback;
            if (registered && handler != null)
                handler(this, id, type, e ?? new CallbackEventArgs());
        }

        void SetU(IntPtr id, UIOptionType option, bool value)
        {
            Raise(id, UIEventType.SetU, new CallbackEventArgs { OptionType = option, DataType = ContextType.E_MODE_BOOL, Data_bool = value });
        }

        void Feedback(IntPtr id, UIFeedbackType type)
        {
            Raise(id, UIEventType.SetU, new CallbackEventArgs { OptionType = UIOptionType.FeedbackDataForWeb, DataType = ContextType.E_MODE_IF, Data_sint32 = (int)type });
        }

        // Raises the callbacks on the calling thread and blocks it until the identity's password, a
        // swipe of an enrolled finger or a cancel ends the verification; null when cancelled.
        Pending Verify(List<WEBProfile> accounts)
        {
            Pending p = new Pending();
            lock (gate)
            {
                p.Id = new IntPtr(++lastId);
                pending.Add(p);
            }
            try
            {
                Raise(p.Id, UIEventType.Init, null);
                SetU(p.Id, UIOptionType.IsBiometric, SensorConnected && IsCurrentUserEnrolled());
                SetU(p.Id, UIOptionType.IsPassword, IsIdentityEnrolled());
                foreach (WEBProfile account in accounts)
                {
                    Raise(p.Id, UIEventType.SetU, new CallbackEventArgs { OptionType = UIOptionType.AppendAccountName, DataType = ContextType.E_MODE_STRING, Data_string = account.Account });
                    SetU(p.Id, UIOptionType.AccountUserPassword, !string.IsNullOrEmpty(account.Password));
                }
                Raise(p.Id, UIEventType.ShowUI, null);
                while (true)
                {
                    lock (gate)
                    {
                        while (p.State == 0 && p.BadSwipes == 0)
                            Monitor.Wait(gate);
                        if (p.BadSwipes == 0)
                            break;
                        p.BadSwipes--;
                    }
                    Feedback(p.Id, UIFeedbackType.NoMatch);
                }
            }
            finally
            {
                lock (gate)
                    pending.Remove(p);
            }
            Raise(p.Id, UIEventType.End, null);
            return p.State == 1 ? p : null;
        }

        // Called under gate.
        static Pending Find(IntPtr id)
        {
            return pending.Find(p => p.Id == id && p.State == 0);
        }

        static bool Finish(IntPtr id, int state)
        {
            lock (gate)
            {
                Pending p = Find(id);
                if (p != null)
                    p.State = state;
                Monitor.PulseAll(gate);
                return p != null;
            }
        }

        static bool SetFocus(IntPtr id, bool focus)
        {
            lock (gate)
            {
                Pending p = Find(id);
                if (p != null)
                    p.Focus = focus;
                return p != null;
            }
        }

        // The sensor: the latest verification that has the focus takes the swipe.
        public static void Swipe(FingerType finger)
        {
            if (!SensorConnected)
                return;
            bool enrolled = Enrolled().Contains(finger);
            lock (gate)
            {
                Pending p = pending.FindLast(q => q.Focus && q.State == 0);
                if (p == null)
                    return;
                if (enrolled)
                    p.State = 1;
                else
                    p.BadSwipes++;
                Monitor.PulseAll(gate);
            }
        }

        public bool TLDGetProfile(string url, ref WEBProfile profile)
        {
            List<WEBProfile> accounts = null;
            if (!TLDQueryProfile(url, ref accounts) || accounts.Count == 0)
                return false;
            Pending p = Verify(accounts);
            if (p == null)
                return false;
            profile = accounts.Find(a => a.Account == p.Account) ?? accounts[0];
            return true;
        }

        public bool EventCallbackVerify(IntPtr ptrID, string password)
        {
            string identity = Env("BIOLAYER_IDENTITY_PASSWORD");
            return IsIdentityEnrolled() && identity != null && password == identity && Finish(ptrID, 1);
        }

        public bool CancelEventCallback(IntPtr ptrID)
        {
            return Finish(ptrID, 2);
        }

        public bool EventCallbackLabelSetAccount(IntPtr ptrID, string account)
        {
            lock (gate)
            {
                Pending p = Find(ptrID);
                if (p != null)
                    p.Account = account;
                return p != null;
            }
        }

        public bool EventCallbackAcquireFocus(IntPtr ptrID)
        {
            return SetFocus(ptrID, true);
        }

        public bool EventCallbackReleaseFocus(IntPtr ptrID)
        {
            return SetFocus(ptrID, false);
        }
        #endregion

        #region VIP token
        static bool HasVIP
        {
            get { return !string.IsNullOrEmpty(Env("BIOLAYER_VIP_CID")) && !string.IsNullOrEmpty(Env("BIOLAYER_VIP_SECRET")); }
        }

        public bool GetOTPType(ref uint type)
        {
            type = HasVIP ? 1u : 0u;
            return true;
        }

        public bool GetVIPCID(ref string cid)
        {
            if (!HasVIP)
                return false;
            cid = Env("BIOLAYER_VIP_CID");
            return true;
        }

        // Verifies the user first, then gives the current RFC 6238 code (HMAC-SHA1, 30 s, 6 digits)
        // and the next one.
        public bool GetVIPOTP(ref string otp1, ref string otp2)
        {
            if (!HasVIP || Verify(new List<WEBProfile>()) == null)
                return false;
            byte[] key = Base32(Env("BIOLAYER_VIP_SECRET"));
            long step = DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 30;
            otp1 = Totp(key, step);
            otp2 = Totp(key, step + 1);
            return true;
        }

        static byte[] Base32(string text)
        {
            List<byte> bytes = new List<byte>();
            int buffer = 0, bits = 0;
            foreach (char c in text.ToUpperInvariant())
            {
                int v = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567".IndexOf(c);
                if (v < 0)
                    continue;
                buffer = (buffer << 5 | v) & 0xFFFF;
                bits += 5;
                if (bits >= 8)
                {
                    bits -= 8;
                    bytes.Add((byte)(buffer >> bits));
                }
            }
            return bytes.ToArray();
        }

        static string Totp(byte[] key, long step)
        {
            byte[] counter = new byte[8];
            for (int i = 7; i >= 0; i--, step >>= 8)
                counter[i] = (byte)step;
            byte[] h = new HMACSHA1(key).ComputeHash(counter);
            int o = h[19] & 15;
            int code = (h[o] & 0x7F) << 24 | h[o + 1] << 16 | h[o + 2] << 8 | h[o + 3];
            return (code % 1000000).ToString("D6");
        }
        #endregion
    }
}
