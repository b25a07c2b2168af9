/*
 * Runs an enrollment flow in the IE window through three HTML dialogs chosen by the step field.
 * Start only sets step 1; ShowUI then shows the dialog for the current step, creating it on first
 * need and hiding the others. Discovery dialog events end the action through EnrollEnd; its
 * get-started button also launches an external program with the profile. Picking a finger posts
 * the biometric enrollment to the form's thread and switches to step 3, where GoUp feedback fills
 * the progress bar until the enrollment returns and EnrollEnd reports its result.
 */
using System;
using System.Runtime.InteropServices;
using BioLayerAdapter;
using IEWebSiteLogon.UI;
using SHDocVw;
using System.Threading;
using System.Windows.Forms;
using SyraRia.Util;
using IEWebSiteLogon.Util;
using Microsoft.Win32;
using System.Text;

namespace IEWebSiteLogon.UserAction
{
    /// <summary>
    /// 注册动作
    /// </summary>
    public class EnrollAction : ActionBase
    {
        #region Defination

        /// <summary>
        /// 动作结束参数
        /// </summary>
        public class EnrollEndEventArgs : EventArgs
        {
            /// <summary>
            /// 该次动作是否成功
            /// </summary>
            public bool Result { get; set; }

            /// <summary>
            /// 构造函数
            /// </summary>
            /// <param name="result">该次动作是否成功</param>
            public EnrollEndEventArgs(bool result)
            {
                Result = result;
            }
        }

        #endregion

        #region region "Member Variables"

        /// <summary>
        /// Each dialog is created by ShowUI on first need and then reused; the discovery and
        /// finger-selection dialogs get their event handlers only at creation, so each handler is
        /// attached once.
        /// </summary>
        private SelectFingerHtmlDialog selectFingerDlg;
        private EnrollFingerHtmlDialog enrollFingerDlg;
        private DiscoveryHtmlDialog discoveryDlg;

        /// <summary>
        /// Set by the select-finger dialog and put back to FingerType.Unknown when that dialog
        /// closes.
        /// </summary>
        private FingerType selectedFinger;
        /// <summary>
        /// Chooses what ShowUI displays: 0 hides every dialog, 1 is discovery, 2 is finger
        /// selection and 3 is enrollment progress; any other value leaves the dialogs as they are.
        /// </summary>
        private int step;
        /// <summary>
        /// Percentage written to the enroll dialog; each GoUp feedback adds 33, so three of them
        /// give 33, 66 and then 99.
        /// </summary>
        private int progress;
        /// <summary>
        /// Supplies the account, address and password handed to the launched program.
        /// </summary>
        private WEBProfile Profile;

        /// <summary>
        /// 结束后处理
        /// </summary>
        public event EventHandler<EnrollEndEventArgs> EnrollEnd;
        #endregion

        #region 覆盖函数
        /// <summary>
        /// 覆盖注册完成的回调函数用以完成IE界面更新
        /// </summary>
        /// <param name="e">注册完成的参数</param>
        protected virtual void OnEnrollEnd(EnrollEndEventArgs e)
        {
            if (EnrollEnd != null)
                EnrollEnd(this, e);
        }

        /// <summary>
        /// 用户互为显示
        /// </summary>
        public override void ShowUI()
        {
            // Under UILock, callers of ShowUI run one at a time, so two threads cannot both create
            // a dialog or show two steps at once.
            lock (UILock)
            {
                switch (step)
                {
                    case 0:
                        // Step 0 creates nothing and only hides whatever is still shown.
                        if (discoveryDlg != null && discoveryDlg.IsShown)
                            discoveryDlg.Hide();
                        if (selectFingerDlg != null && selectFingerDlg.IsShown)
                            selectFingerDlg.Hide();
                        if (enrollFingerDlg != null && enrollFingerDlg.IsShown)
                            enrollFingerDlg.Hide();
                        break;
                    case 1:
                        if (discoveryDlg == null)
                        {
                            discoveryDlg = new DiscoveryHtmlDialog(IEAdapter.IE);
                            discoveryDlg.GetStarted += new EventHandler<HtmlUIEventArgs>(discoveryDlg_GetStarted);
                            discoveryDlg.Closed += new EventHandler<HtmlUIEventArgs>(discoveryDlg_Closed);
                            discoveryDlg.DelayChanged += new EventHandler<HtmlSelectEventArgs>(discoveryDlg_DelayChanged);
                        }
                        if (selectFingerDlg != null && selectFingerDlg.IsShown)
                            selectFingerDlg.Hide();
                        if (enrollFingerDlg != null && enrollFingerDlg.IsShown)
                            enrollFingerDlg.Hide();
                        // Show is called only when the dialog is hidden, so repeated ShowUI calls
                        // for the same step do not show it twice.
                        if (!discoveryDlg.IsShown)
                            discoveryDlg.Show();
                        break;
                    case 2:
                        if (selectFingerDlg == null)
                        {
                            selectFingerDlg = new SelectFingerHtmlDialog(IEAdapter.IE);
                            selectFingerDlg.Closed += new EventHandler<HtmlUIEventArgs>(selectFingerDlg_Closed);
                            selectFingerDlg.SelectFinger += new EventHandler<SelectFingerEventArgs>(selectFingerDlg_SelectFinger);
                        }
                        if (discoveryDlg != null && discoveryDlg.IsShown)
                            discoveryDlg.Hide();
                        if (enrollFingerDlg != null && enrollFingerDlg.IsShown)
                            enrollFingerDlg.Hide();
                        if (!selectFingerDlg.IsShown)
                            selectFingerDlg.Show();
                        break;
                    case 3:
                        if (enrollFingerDlg == null)
                        {
                            // This dialog gets no event handlers; it is hidden by the enrollment
                            // callback in selectFingerDlg_SelectFinger.
                            enrollFingerDlg = new EnrollFingerHtmlDialog(IEAdapter.IE);
                        }
                        if (discoveryDlg != null && discoveryDlg.IsShown)
                            discoveryDlg.Hide();
                        if (selectFingerDlg != null && selectFingerDlg.IsShown)
                            selectFingerDlg.Hide();
                        if (!enrollFingerDlg.IsShown)
                            enrollFingerDlg.Show();
                        break;
                }
            }
        }

        /// <summary>
        /// 开始动作
        /// </summary>
        public override void Start()
        {
            // Nothing appears until ShowUI runs with this step.
            step = 1;
        }

        #endregion

        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="ie">IE浏览器</param>
        public EnrollAction(InternetExplorer ie, WEBProfile Profile)
            : base(ie)
        {
            this.Profile = Profile;
        }

        #endregion

        #region 转动用户界面

        /// <summary>
        /// Hiding and ending are done through Invoke on the form's thread, which waits for them;
        /// closing counts as a failed action.
        /// </summary>
        void discoveryDlg_Closed(object sender, HtmlUIEventArgs e)
        {
            DiscoveryHtmlDialog dhd = sender as DiscoveryHtmlDialog;
            if (dhd == null)
                return;
            IEWLOForm.Instance.Invoke(new Action(delegate()
            {
                dhd.Hide();
                OnEnrollEnd(new EnrollEndEventArgs(false));
            }));
        }

        /// <summary>
        /// Index 1 to 4 suppress discovery for a day, week, month or forever; any other index
        /// suppresses nothing, yet the dialog still hides and the action ends with success.
        /// </summary>
        void discoveryDlg_DelayChanged(object sender, HtmlSelectEventArgs e)
        {
            DiscoveryHtmlDialog dhd = sender as DiscoveryHtmlDialog;
            if (dhd == null)
                return;
            switch (e.Index)
            {
                case 1:
                    BioAdapter.SetDiscoverySuppressed(DontShowType.Day);
                    break;
                case 2:
                    BioAdapter.SetDiscoverySuppressed(DontShowType.Week);
                    break;
                case 3:
                    BioAdapter.SetDiscoverySuppressed(DontShowType.Month);
                    break;
                case 4:
                    BioAdapter.SetDiscoverySuppressed(DontShowType.Forever);
                    break;
            }
            dhd.Hide();
            OnEnrollEnd(new EnrollEndEventArgs(true));
        }

        /// <summary>
        /// EnrollEnd handlers run before launchApp, and launchApp only queues its work on the
        /// form's thread, so the program starts after this handler finishes.
        /// </summary>
        void discoveryDlg_GetStarted(object sender, HtmlUIEventArgs e)
        {
            DiscoveryHtmlDialog dhd = sender as DiscoveryHtmlDialog;
            if (dhd == null)
                return;
            dhd.Hide();
            OnEnrollEnd(new EnrollEndEventArgs(true));
            launchApp();
        }

        #endregion

        /// <summary>
        /// 依PtrId取消注册
        /// </summary>
        public override void Stop()
        {
            // Cancels the biometric operation identified by PtrId.
            BioAdapter.Cancel(PtrId);
        }

        #region 选择手指动作

        /// <summary>
        /// Only clears the chosen finger; this does not end the action or raise EnrollEnd.
        /// </summary>
        void selectFingerDlg_Closed(object sender, HtmlUIEventArgs e)
        {
            if (selectedFinger != FingerType.Unknown)
                selectedFinger = FingerType.Unknown;
        }

        /// <summary>
        /// The enrollment is posted with BeginInvoke, so this handler does not wait for it and goes
        /// on to set step 3 and show the progress dialog.
        /// </summary>
        void selectFingerDlg_SelectFinger(object sender, SelectFingerEventArgs e)
        {
            selectedFinger = e.SelectedFinger;
            // Each enrollment's progress starts from nothing.
            progress = 0;
            IEWLOForm.Instance.BeginInvoke(new Action(delegate()
                {
                    // Records the id of the thread that runs the enrollment, which is the form's
                    // thread.
                    ThreadId = Thread.CurrentThread.ManagedThreadId;
                    bool success = BioAdapter.BeginEnrollment(selectedFinger);
                    // When BeginEnrollment returns, step drops to 0 and EnrollEnd carries its
                    // result; the progress dialog is hidden directly rather than through ShowUI.
                    step = 0;
                    OnEnrollEnd(new EnrollEndEventArgs(success));
                    if (enrollFingerDlg != null && enrollFingerDlg.IsShown)
                        enrollFingerDlg.Hide();
                }));
            step = 3;
            ShowUI();
        }


        #endregion

        #region 指纹反馈

        /// <summary>
        /// 覆盖指纹反馈函数
        /// </summary>
        /// <param name="type">指纹反馈类型</param>
        protected override void CB_Set_FeedBack(UIFeedbackType type)
        {
            // Only GoUp is handled, and only while the enroll dialog is shown; feedback that
            // arrives before or after that is dropped and does not change progress.
            switch (type)
            {
                case UIFeedbackType.GoUp:
                    if (enrollFingerDlg != null && enrollFingerDlg.IsShown)
                    {
                        progress += 33;
                        enrollFingerDlg.Progress = progress;
                    }
                    break;
            }
        }

        #endregion

        #region helper method

        /// <summary>
        /// BackToDT
        /// </summary>
        [DllImport("SyraRiaDlg.dll")]
        private static extern int BackToDT();

        [DllImport("user32.dll", EntryPoint = "RegisterWindowMessage")]
        static extern uint RegisterWindowMessage(string msg);
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        static extern int SendMessage(int hWnd, uint Msg, int wParam, int lParam);
        /// <summary>
        /// Queues work on the form's thread: calls BackToDT, reads TBA_HOME from HKLM and starts
        /// Splash.exe from that folder. The arguments are the quoted account, the quoted address
        /// and the IE window handle. If the key is missing nothing starts, and any exception is
        /// only traced.
        /// </summary>
        private void launchApp()
        {
            IEWLOForm.Instance.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        BackToDT();
                        using (RegistryKey Key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\RenviNia\SyraRia"))
                        {
                            if (Key != null)
                            {
                                IEWLOForm.MakeForeGround();
                                // GetValue gives null when TBA_HOME is absent, so ToString throws
                                // and the catch below traces it; the value is joined directly to
                                // the file name, so it must end with a path separator.
                                string TBA_HOME_PATH = Key.GetValue("TBA_HOME").ToString();
                                string path = TBA_HOME_PATH + "Splash.exe";
                                // The password goes through the program's standard input, not its
                                // command line, which other processes can read.
                                string para = QuoteArgument(Profile.Account) + " " + QuoteArgument(Profile.FullAddr) + " " + IEAdapter.IE.HWND;
                                System.Diagnostics.Process Proc = new System.Diagnostics.Process();
                                // Standard input can be redirected only when UseShellExecute is
                                // false.
                                Proc.StartInfo.UseShellExecute = false;
                                Proc.StartInfo.FileName = path;
                                Proc.StartInfo.Arguments = para;
                                Proc.StartInfo.RedirectStandardInput = true;
                                Proc.Start();
                                Proc.StandardInput.WriteLine(Profile.Password);
                                // Closing the stream tells the child process that no more input
                                // follows the password line.
                                Proc.StandardInput.Close();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        IEWLOForm.Trace("launchApp exception: " + ex.Message);
                    }
                }));
        }

        /// <summary>
        /// Quotes one argument so the standard Windows command-line parser reads it back unchanged.
        /// Null or empty gives a pair of quotes, and a value with no space, tab or quote is
        /// returned as is. Example: a"b c becomes "a\"b c", and C:\x y\ becomes "C:\x y\\".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (string.IsNullOrEmpty(value))
                return "\"\"";
            if (value.IndexOfAny(new char[] { ' ', '\t', '"' }) < 0)
                return value;
            StringBuilder sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value)
            {
                // Backslashes are only counted here, because how many to write depends on the
                // character that follows them.
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                // Before a quote the backslashes are doubled and one more escapes the quote
                // itself; before any other character they are written as they were.
                if (c == '"')
                    sb.Append('\\', backslashes * 2 + 1);
                else
                    sb.Append('\\', backslashes);
                sb.Append(c);
                backslashes = 0;
            }
            // Trailing backslashes are doubled so that the closing quote is read as the end of the
            // argument.
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        #endregion
    }
}
