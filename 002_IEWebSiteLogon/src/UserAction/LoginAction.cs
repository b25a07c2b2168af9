using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using BioLayerAdapter;
using IEWebSiteLogon.Properties;
using IEWebSiteLogon.UI;
using IEWebSiteLogon.Util;
using SHDocVw;

namespace IEWebSiteLogon.UserAction
{
    /// <summary>
    /// Result of a sign-in. Profile is null when loginResult is false.
    /// </summary>
    public class LoginEventArgs : EventArgs
    {
        public bool loginResult;

        public WEBProfile Profile;

        public LoginEventArgs(bool loginResult, WEBProfile profile)
        {
            this.loginResult = loginResult;
            Profile = profile;
        }
    }

    /// <summary>
    /// Signs the user in with a saved profile: the worker thread asks the layer for the profile,
    /// and the layer's callbacks on that thread show the login bar.
    /// </summary>
    public class LoginAction : ActionBase
    {
        public LoginHtmlBar LoginBar
        {
            // Replaced by a new bar on every ShowUI.
            get; private set;
        }

        private Thread _loginThread;

        public List<LoginAccountInfo> Accounts { get; private set; }

        public LoginAction(InternetExplorer ie) :
            base(ie)
        {
            Accounts = new List<LoginAccountInfo>();
        }

        public event EventHandler<LoginEventArgs> Login;

        protected virtual void OnLogin(LoginEventArgs e)
        {
            if (Login != null)
            {
                Login(this, e);
            }
        }

        public override bool IsReadyToShowUI
        {
            get; set;
        }

        public override void ShowUI()
        {
            lock (UILock)
            {
                // Checked under UILock, so the flag and the showing happen as one step.
                if (!IsReadyToShowUI)
                {
                    return;
                }

                // A new bar is made on each call, so IsShown is tested on that new bar. Handlers
                // are attached only to it.
                this.LoginBar = new LoginHtmlBar(IEAdapter.IE);
                if (!LoginBar.IsShown)
                {
                    IEWLOForm.Trace("Show Login html bar.");
                    LoginBar.Closed += LoginBar_Closed;
                    LoginBar.Help += LoginBar_Help;
                    LoginBar.Login += LoginBar_Login;
                    this.LoginBar.Show(this.IsBiometric, this.IsPassword, Accounts);
                }
            }
        }

        public override void Start()
        {
            // One thread per action. A second Start does nothing, even after the thread has ended.
            if (_loginThread == null)
            {
                _loginThread = new Thread(LoginThread_Proc);
                // ManagedThreadId is assigned when the Thread is constructed, so it is valid
                // before Start.
                ThreadId = _loginThread.ManagedThreadId;
                _loginThread.Start();
            }
        }

        public override void Stop()
        {
            try
            {
                // Cancelling first lets GetProfile return, then the thread gets up to 2 s to end.
                // Any exception, including one from Start never having run, is swallowed.
                BioAdapter.Cancel(PtrId);
                _loginThread.Join(2000);
            }
            catch (Exception)
            {
            }
        }

        public void SetLoginDescription(string text)
        {
            if (LoginBar != null)
                LoginBar.SetDescription(text);
        }

        public void SetLostFocusLogo()
        {
            if (LoginBar != null)
                LoginBar.SetLogo(false);
        }

        public void SetGetFocusLogo()
        {
            if (LoginBar != null)
                LoginBar.SetLogo(true);
        }

        protected override void CB_Set_FeedBack(UIFeedbackType type)
        {
            if (LoginBar != null)
                LoginBar.CurUIFeedbackType = type;
        }

        private void LoginThread_Proc()
        {
            try
            {
                // Blocks until the layer returns. A null profile means the sign-in did not
                // succeed.
                WEBProfile profile = BioAdapter.GetProfile(IEAdapter.Doc2.url);
                IEWLOForm.Trace("GetProfile returned a profile: " + (profile != null));
                if (LoginBar != null)
                {
                    // The bar is hidden before Login is raised, whatever the outcome.
                    LoginBar.Hide();
                }
                OnLogin(new LoginEventArgs(profile != null, profile));
            }
            catch (Exception ex)
            {
                // After an exception, Login is not raised.
                IEWLOForm.Trace("LoginThread_Proc exception: " + ex.Message);
            }
        }

        #region event handle
        private void LoginBar_Login(object sender, HtmlButtonLoginEventArgs e)
        {
            IEWLOForm.Trace("Log in button Clicked.");
            // An empty name leaves the layer's current account unchanged.
            if (!string.IsNullOrEmpty(e.Name))
            {
                BioAdapter.LabelSetAccount(PtrId, e.Name);
            }
            if (!BioAdapter.Verify(PtrId, e.Password))
            {
                // The bar stays open after a wrong password so the user can try again.
                LoginBar.SetDescription(Resources.IDS_INCORRECT_PASSWORD);
            }
        }

        private void LoginBar_Closed(object sender, HtmlUIEventArgs e)
        {
            IEWLOForm.Trace("Close button Clicked.");
            BioAdapter.Cancel(PtrId);
        }

        private void LoginBar_Help(object sender, HtmlUIEventArgs e)
        {
            object url = WLOHelp.GetHelpPath();
            object flags = 2048;
            object none = Type.Missing;
            object frame = Type.Missing;
            object postData = Type.Missing;
            // Help opens only when the help file exists on disk.
            if (File.Exists((string)url))
            {
                IEAdapter.IE.Navigate2(ref url, ref flags, ref none, ref frame, ref postData);
            }
        }
        #endregion
    }
}
