using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using SyraRia.Util;

namespace IEWebSiteLogon
{
    /// <summary>
    /// The agent's invisible main window. It owns WebSiteLogonMgr, and other threads reach this
    /// window's thread through Invoke and BeginInvoke.
    /// </summary>
    public class IEWLOForm : Form
    {
        private static IEWLOForm _instance = null;
        private WebSiteLogonMgr _webSiteLogonMgr = null;

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// First access creates the form. Invoke runs work on the thread that created the window
        /// handle.
        /// </summary>
        public static IEWLOForm Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new IEWLOForm();
                }
                return _instance;
            }
        }

        private IEWLOForm()
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            // One pixel, off screen and out of the taskbar: the window exists to own a thread and
            // a handle, not to be seen.
            Location = new Point(-32000, -32000);
            Size = new Size(1, 1);
            Load += new EventHandler(IEWLOForm_Load);
            FormClosed += new FormClosedEventHandler(IEWLOForm_FormClosed);
        }

        private void IEWLOForm_Load(object sender, EventArgs e)
        {
            // The manager exists only after Load. FormClosed checks for null because the form can
            // close without having loaded.
            _webSiteLogonMgr = new WebSiteLogonMgr();
        }

        private void IEWLOForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (_webSiteLogonMgr != null)
            {
                _webSiteLogonMgr.Destroy();
            }
        }

        public static void Trace(string text)
        {
            Trace(text, LogFile.LogLevel.LogLevel_Trace);
        }

        public static void Trace(string text, LogFile.LogLevel level)
        {
            LogFile.LogLine(level, text);
        }

        public static void MakeForeGround()
        {
            // Reading Handle creates the window handle if it does not exist yet.
            SetForegroundWindow(Instance.Handle);
        }
    }
}
