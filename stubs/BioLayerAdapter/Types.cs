// Stand-in for the types of the fingerprint layer's .NET adapter (BioLayerAdapter.dll).
using System;

namespace BioLayerAdapter
{
    public enum CertType { PassportCertType }
    public enum UIEventType { Init, ShowUI, End, SetU }
    public enum UIOptionType { IsPassword, IsBiometric, AppendAccountName, AccountUserPassword, FeedbackDataForWeb }
    public enum ContextType { E_MODE_BOOL, E_MODE_STRING, E_MODE_IF }
    public enum UIFeedbackType { GoUp, LowQuality, NoMatch, TooFast, TooHigh, TooLeft, TooLow, TooRight, TooShort, TooSkewed, TooSlow }
    public enum FingerType
    {
        FINGER_NONE, FINGER_RIGHT_THUMB, FINGER_RIGHT_INDEX, FINGER_RIGHT_MIDDLE, FINGER_RIGHT_RING, FINGER_RIGHT_PINKY,
        FINGER_LEFT_THUMB, FINGER_LEFT_INDEX, FINGER_LEFT_MIDDLE, FINGER_LEFT_RING, FINGER_LEFT_PINKY, Unknown
    }
    public enum DontShowType { Day, Week, Month, Forever }
    public enum AuthenticationDisplayType { UsernamePasswordVIP, IdentityOnly }
    public enum ProfileType { Web }
    public enum DatabaseEventType { }

    public delegate void CallbackEventHandler(object sender, IntPtr ptrID, UIEventType EventType, CallbackEventArgs e);

    public class CallbackEventArgs : EventArgs
    {
        public UIOptionType OptionType { get; set; }
        public ContextType DataType { get; set; }
        public bool Data_bool { get; set; }
        public string Data_string { get; set; }
        public int Data_sint32 { get; set; }
    }

    public struct APPControlSetting
    {
        public int IsAlwaysRememberPWDEnabled;
    }

    public class WEBProfile
    {
        public WEBProfile() { }

        public WEBProfile(string account, string password, string description, string fullAddr)
        {
            Account = account;
            Password = password;
            Description = description;
            FullAddr = fullAddr;
        }

        public string Account { get; set; }
        public string Password { get; set; }
        public string Description { get; set; }
        public string FullAddr { get; set; }
    }

    public class SyncID
    {
        public string Account { get; set; }
        public string Password { get; set; }
        public int IsLogoned { get; set; }
        public int IsActive { get; set; }
        public int IsSecured { get; set; }
    }
}
