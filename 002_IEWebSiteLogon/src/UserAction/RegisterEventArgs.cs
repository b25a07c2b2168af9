using System;
using BioLayerAdapter;

namespace IEWebSiteLogon.UserAction
{
    /// <summary>
    /// Result of the save-password bar. RegisterResult is true only when Profile was saved.
    /// </summary>
    public class RegisterEventArgs : EventArgs
    {
        public bool RegisterResult
        {
            get; set;
        }

        public WEBProfile Profile
        {
            get; set;
        }

        public RegisterEventArgs(bool registerResult, WEBProfile profile)
        {
            RegisterResult = registerResult;
            Profile = profile;
        }
    }
}
