using System;
using IEWebSiteLogon.UI;
using IEWebSiteLogon.Util;
using SHDocVw;
using System.IO;
using SyraRia.Util;
using System.Threading;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Collections.Generic;
using BioLayerAdapter;
using System.Linq;

namespace IEWebSiteLogon.UserAction
{
    public class OTPAction : ActionBase
    {
        public LoginHtmlBar LoginBar
        {
            get; private set;
        }

        private Thread _otpThread;
        private int _otpCount;


        private VipTimer _vipTimerDlg;

        private ManualResetEvent _timerEvent;
        private bool _timerResult;


        public OTPAction(InternetExplorer ie, int otpCount) :
            base(ie)
        {
            _otpCount = otpCount;
        }

        /// <summary>
        /// Static, so it is shared by all OTP actions. A code already handed out is not returned
        /// again by a later request.
        /// </summary>
        private static string _lastOTP = string.Empty;

        #region event
        public event EventHandler<OTPEventArgs> OTPLogin;

        protected virtual void OnOTPLogin(OTPEventArgs e)
        {
            if (OTPLogin != null)
            {
                OTPLogin(this, e);
            }
        }
        public override bool IsReadyToShowUI
        {
            get; set;
        }
        #endregion

        public override void ShowUI()
        {
            lock (UILock)
            {
                // The base class always reports ready. Here the flag stays false until the ShowUI
                // callback sets it.
                if (!IsReadyToShowUI)
                {
                    return;
                }

                this.LoginBar = new LoginHtmlBar(IEAdapter.IE);
                if (!LoginBar.IsShown)
                {
                    // OTP needs no account choice, so the bar gets an empty list.
                    List<LoginAccountInfo> list = new List<LoginAccountInfo>();
                    this.LoginBar.Show(this.IsBiometric, this.IsPassword, list);
                }

                LoginBar.Closed += Loginbar_Closed;
                LoginBar.Help += LoginBar_Help;
            }
        }

        public override void Start()
        {
            if (_otpThread == null)
            {
                _otpThread = new Thread(LoginThread_Proc);
                // ThreadId is taken before the thread starts, so callbacks arriving on that thread
                // can already find this action.
                ThreadId = _otpThread.ManagedThreadId;
                _otpThread.Start(this);
            }
        }

        /// <summary>
        /// Cancels the biometric request and releases any pending timer wait, then gives the worker
        /// up to two seconds to finish. Errors are ignored.
        /// </summary>
        public override void Stop()
        {
            try
            {
                BioAdapter.Cancel(PtrId);

                if (_timerEvent != null)
                {
                    // A stop is no retry, whatever an earlier timeout left in the result.
                    _timerResult = false;
                    _timerEvent.Set();
                }

                _otpThread.Join(2000);
            }
            catch (Exception)
            {
            }
        }

        protected override void CB_Set_FeedBack(UIFeedbackType type)
        {
            LoginBar.CurUIFeedbackType = type;
        }
        private void LoginThread_Proc(Object arg)
        {
            var otpAction = arg as OTPAction;
            if (otpAction == null || otpAction.IEAdapter == null ||
                otpAction.IEAdapter.IE == null || otpAction.IEAdapter.Doc2 == null)
            {
                return;
            }

            bool raised = false;
            try
            {
                string otp1 = string.Empty;
                string otp2 = string.Empty;
                var result = GetOTP(_otpCount, ref otp1, ref otp2);
                // Logs only whether codes arrived, never the codes themselves.
                IEWLOForm.Trace("otp1 received: " + !string.IsNullOrEmpty(otp1) + ", otp2 received: " + !string.IsNullOrEmpty(otp2));
                // Raised on failure too, with OTPResult false. Handlers run on the worker thread.
                raised = true;
                OnOTPLogin(new OTPEventArgs(result, otp1, otp2));

                otpAction.LoginBar.Hide();
            }
            catch (Exception ex)
            {
                IEWLOForm.Trace("OTP login exception: " + ex.Message);
                // A failure while getting the codes still ends the sign-in for its subscribers.
                if (!raised)
                    OnOTPLogin(new OTPEventArgs(false, string.Empty, string.Empty));
            }
        }

        #region event handle
        public void Loginbar_Closed(object sender, HtmlUIEventArgs e)
        {
            try
            {
                IEWLOForm.Trace("Close button Clicked.");
                BioAdapter.Cancel(PtrId);

                var uiLogin = sender as LoginHtmlBar;
                uiLogin.Hide();
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Opens local help in the browser. Nothing happens when the path is empty or the file is
        /// missing, and a missing file is logged.
        /// </summary>
        private void LoginBar_Help(object sender, HtmlUIEventArgs e)
        {
            var path = WLOHelp.GetHelpPath();
            if (string.IsNullOrEmpty(path))
                return;

            if (!File.Exists(path))
            {
                LogFile.LogLine(LogFile.LogLevel.LogLevel_Warn, string.Format("[Path:{0}] help file path cannot be found!", path));
                return;
            }

            object url = path;
            object flags = 2048;
            object headers = Type.Missing;
            object frame = Type.Missing;
            object postData = Type.Missing;
            IEAdapter.IE.Navigate2(ref url, ref flags, ref headers, ref frame, ref postData);
        }

        #endregion

        #region OTP
        /// <summary>
        /// Reads codes from the token until unused ones arrive. Between reads, the timer dialog
        /// waits for fresh codes. A timeout retries, and a close or cancel returns false. When
        /// GetVIPOTP returns false, the loop ends and the result stays false.
        /// </summary>
        private bool GetOTP(int otpCount, ref string otp1, ref string otp2)
        {
            if (!(otpCount == 1 || otpCount == 2))
            {
                return false;
            }

            var result = false;
            var v1 = string.Empty;
            var v2 = string.Empty;
            if (otpCount == 1)
            {
                while (BioAdapter.GetVIPOTP(ref v1, ref v2))
                {
                    IEWLOForm.Trace("OTP1 received: " + !string.IsNullOrEmpty(v1) + ", OTP2 received: " + !string.IsNullOrEmpty(v2));
                    // When the token returns two codes, the second one is used.
                    if (!string.IsNullOrEmpty(v2))
                    {
                        if (_lastOTP != v2)
                        {
                            otp1 = v2;
                            otp2 = string.Empty;
                            result = true;
                            break;
                        }
                    }
                    else if (_lastOTP != v1)
                    {
                        otp1 = v1;
                        result = true;
                        break;
                    }

                    if (!ShowVIPTimerDlg(IEAdapter.IE))
                    {
                        return false;
                    }
                }

                // Recorded so the next request rejects this code.
                if (result)
                {
                    _lastOTP = otp1;
                }
            }
            else
            {
                while (BioAdapter.GetVIPOTP(ref v1, ref v2))
                {
                    IEWLOForm.Trace("OTP1 received: " + !string.IsNullOrEmpty(v1) + ", OTP2 received: " + !string.IsNullOrEmpty(v2));
                    if (!string.IsNullOrEmpty(v2))
                    {
                        // Both codes from one read must be unused.
                        if (_lastOTP != v1 && _lastOTP != v2)
                        {
                            otp1 = v1;
                            otp2 = v2;
                            result = true;
                            break;
                        }
                    }
                    else if (_lastOTP != v1)
                    {
                        // Single codes are gathered across reads: the first fills otp1 and a later
                        // one fills otp2. For a read of "A" and, after the timer, a read of "B",
                        // the result is otp1 "A" and otp2 "B", and _lastOTP becomes "B".
                        if (string.IsNullOrEmpty(otp1))
                        {
                            otp1 = v1;
                        }
                        else
                        {
                            otp2 = v1;
                            result = true;
                            break;
                        }
                    }
                    if (!ShowVIPTimerDlg(IEAdapter.IE))
                    {
                        return false;
                    }
                }
                if (result)
                {
                    _lastOTP = otp2;
                }
            }

            return result;
        }

        /// <summary>
        /// Blocks the worker thread until a dialog handler or Stop sets the event. Handlers are
        /// attached only once because the dialog is reused across waits.
        /// </summary>
        private bool ShowVIPTimerDlg(InternetExplorer ie)
        {
            if (_vipTimerDlg == null)
            {
                _vipTimerDlg = new VipTimer(ie);
                _vipTimerDlg.Closed += vipTimerDlg_Closed;
                _vipTimerDlg.Cancel += vipTimerDlg_Closed;
                _vipTimerDlg.Timeout += vipTimerDlg_Timeout;
            }

            // The one event is made ready before the dialog shows, so a close or timeout right
            // after Show still releases this wait.
            if (_timerEvent == null)
                _timerEvent = new ManualResetEvent(false);
            else
                _timerEvent.Reset();
            _vipTimerDlg.Show();
            _timerEvent.WaitOne();

            return _timerResult;
        }

        private void vipTimerDlg_Closed(object sender, HtmlUIEventArgs e)
        {
            var dlg = sender as VipTimer;
            if (dlg == null)
            {
                return;
            }
            dlg.Hide();

            _timerResult = false;
            _timerEvent.Set();
        }

        private void vipTimerDlg_Timeout(object sender, HtmlUIEventArgs e)
        {
            var dlg = sender as VipTimer;
            if (dlg == null)
            {
                return;
            }
            dlg.Hide();

            // The result is set before the event so the waiting thread reads the new value.
            _timerResult = true;
            _timerEvent.Set();
        }
        #endregion
    }
}
