// Stands in for Internet Explorer's browser objects (SHDocVw): windows that load pages into the
// mshtml stand-in, listed while open, with the foreground kept by the user32 stand-in. Like Internet
// Explorer it records its version, this stand-in's own 1.0, under
// HKLM\Software\Microsoft\Internet Explorer (value Version) when that is missing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;
using mshtml;

namespace SHDocVw
{
    public enum tagREADYSTATE
    {
        READYSTATE_UNINITIALIZED, READYSTATE_LOADING, READYSTATE_LOADED, READYSTATE_INTERACTIVE, READYSTATE_COMPLETE
    }

    public delegate void DWebBrowserEvents2_DocumentCompleteEventHandler(object pDisp, ref object URL);
    public delegate void DWebBrowserEvents2_DownloadCompleteEventHandler();
    public delegate void DWebBrowserEvents2_WindowStateChangedEventHandler(uint dwWindowStateFlags, uint dwValidFlagsMask);
    public delegate void DWebBrowserEvents2_OnQuitEventHandler();

    public interface IWebBrowser2
    {
        object Document { get; }
        int HWND { get; }
        void Navigate2(ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers);
    }

    public class ShellWindowsClass : IEnumerable
    {
        static bool started;

        public IEnumerator GetEnumerator()
        {
            // The window a user opens at start, on the page that IE_STANDIN_OPEN names.
            string start = Environment.GetEnvironmentVariable("IE_STANDIN_OPEN");
            if (!started && !string.IsNullOrEmpty(start))
            {
                started = true;
                new InternetExplorer().Navigate(start);
            }
            lock (InternetExplorer.open)
                return InternetExplorer.open.ToArray().GetEnumerator();
        }
    }

    public class InternetExplorer : IWebBrowser2
    {
        internal static readonly List<InternetExplorer> open = new List<InternetExplorer>();
        static int lastHwnd = 0x10000;
        Doc doc;
        // The thread that opened the window, where its frames load.
        readonly SynchronizationContext thread = SynchronizationContext.Current ?? new SynchronizationContext();

        public event DWebBrowserEvents2_DocumentCompleteEventHandler DocumentComplete;
        public event DWebBrowserEvents2_DownloadCompleteEventHandler DownloadComplete;
        public event DWebBrowserEvents2_WindowStateChangedEventHandler WindowStateChanged;
        public event DWebBrowserEvents2_OnQuitEventHandler OnQuit;

        [DllImport("user32.dll")]
        static extern IntPtr GetForegroundWindow();
        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr hwnd);
        [DllImport("user32.dll")]
        static extern bool GetWindowRect(IntPtr hwnd, [In, Out] int[] rect);

        // Opens a window on about:blank, lists it in ShellWindowsClass and brings it to the front.
        public InternetExplorer()
        {
            HWND = Interlocked.Add(ref lastHwnd, 4);
            Navigate("about:blank");
            lock (open)
                open.Add(this);
            using (var k = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\Main"))
                if (k.GetValue("Window_Placement") == null)
                {
                    // WINDOWPLACEMENT: length, flags, showCmd (normal), min and max positions, rectangle.
                    var r = new int[4];
                    GetWindowRect((IntPtr)HWND, r);
                    var b = new byte[44];
                    Buffer.BlockCopy(new[] { 44, 0, 1, -1, -1, -1, -1, r[0], r[1], r[2], r[3] }, 0, b, 0, 44);
                    k.SetValue("Window_Placement", b, RegistryValueKind.Binary);
                }
            using (var k = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Internet Explorer"))
                if (k.GetValue("Version") == null)
                    k.SetValue("Version", "1.0");
            BringToFront();
        }

        public string FullName => @"C:\Program Files\Internet Explorer\iexplore.exe";
        public string LocationURL => doc.url;
        public object Document => doc;
        public tagREADYSTATE ReadyState { get; private set; }
        public int HWND { get; }

        // Flag 2048 (navOpenInNewTab) opens the page in a new window.
        public void Navigate2(ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers)
        {
            (Flags is int && ((int)Flags & 2048) != 0 ? new InternetExplorer() : this).Navigate(Convert.ToString(URL));
        }

        internal void Navigate(string url)
        {
            ReadyState = tagREADYSTATE.READYSTATE_LOADING;
            DownloadComplete?.Invoke();
            doc = Doc.Load(Doc.Abs(null, url), this, null);
            ReadyState = tagREADYSTATE.READYSTATE_COMPLETE;
            object u = doc.url;
            DocumentComplete?.Invoke(this, ref u);
        }

        internal void Post(Action work)
        {
            thread.Post(_ => work(), null);
        }

        public void Quit()
        {
            lock (open)
                open.Remove(this);
            OnQuit?.Invoke();
        }

        // Plays the user bringing this window to the front.
        public void BringToFront()
        {
            IntPtr front = GetForegroundWindow();
            InternetExplorer prev;
            lock (open)
                prev = open.Find(w => (IntPtr)w.HWND == front);
            SetForegroundWindow((IntPtr)HWND);
            if (prev != null && prev != this)
                prev.WindowStateChanged?.Invoke(2, 3);
            WindowStateChanged?.Invoke(3, 3);
        }
    }
}
