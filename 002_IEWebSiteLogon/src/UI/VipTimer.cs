using System;
using System.Text;
using mshtml;
using SHDocVw;
using IEWebSiteLogon.Properties;

namespace IEWebSiteLogon.UI
{
    /// <summary>
    /// Modal dialog counting down to the token's next code, due at the next multiple of 30 s of
    /// Unix time. At zero Timeout is raised once; every Show restarts the count.
    /// </summary>
    public class VipTimer : HtmlModelDialogBase
    {
        public const string HTML_ID_BUTTON_CLOSE = "Renvinia_VipTimer_CLOSE";
        public const string HTML_ID_BUTTON_CANCEL = "Renvinia_VipTimer_Cancel";
        public const string HTML_ID_SECONDS = "Renvinia_VipTimer_Seconds";

        private System.Windows.Forms.Timer timer;
        private DateTimeOffset nextCode;

        public event EventHandler<HtmlUIEventArgs> Closed;
        protected void OnClosed(HtmlUIEventArgs e)
        {
            if (Closed != null)
                Closed(this, e);
        }
        private void OnClosed(object sender, EventArgs e)
        {
            // Closing or cancelling stops the count first, so Timeout is not raised afterwards.
            StopTimer();
            OnClosed(new HtmlUIEventArgs(IEAdapter.IE));
        }

        public event EventHandler<HtmlUIEventArgs> Cancel;
        protected void OnCancel(HtmlUIEventArgs e)
        {
            if (Cancel != null)
                Cancel(this, e);
        }
        private void OnCancel(object sender, EventArgs e)
        {
            StopTimer();
            OnCancel(new HtmlUIEventArgs(IEAdapter.IE));
        }

        public event EventHandler<HtmlUIEventArgs> Timeout;
        protected void OnTimeout(HtmlUIEventArgs e)
        {
            if (Timeout != null)
                Timeout(this, e);
        }

        public VipTimer(InternetExplorer ie) : base(ie) { }

        private int SecondsLeft
        {
            // Rounds up: 0.2 s left shows as 1. The count reaches zero only once the boundary has
            // passed.
            get { return (int)Math.Ceiling((nextCode - DateTimeOffset.UtcNow).TotalSeconds); }
        }

        /// <summary>
        /// Called from a worker thread; the timer is made on IEWLOForm's thread, where it ticks.
        /// </summary>
        public override void Show()
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // For now = 1000: 1000 - 10 + 30 = 1020. At an exact multiple such as 990, the target
            // is 1020, a full 30 s ahead, never zero.
            nextCode = DateTimeOffset.FromUnixTimeSeconds(now - now % 30 + 30);
            // nextCode is set before base.Show so GetHtml shows the right count when the frame
            // loads.
            base.Show();
            IEWLOForm.Instance.Invoke((Action)(() =>
            {
                // One timer per dialog, reused across Shows, so the Tick handler is attached only
                // once.
                if (timer == null)
                {
                    timer = new System.Windows.Forms.Timer();
                    // Each tick recomputes the count from the clock, so late ticks do not
                    // accumulate drift.
                    timer.Interval = 1000;
                    timer.Tick += timer_Tick;
                }
                timer.Start();
            }));
        }

        public override void Hide()
        {
            StopTimer();
            base.Hide();
        }

        private void StopTimer()
        {
            // Stopped through the form's thread, where it was made. Before the first Show there is
            // no timer, and nothing happens.
            if (timer != null)
                IEWLOForm.Instance.Invoke((Action)(() => timer.Stop()));
        }

        /// <summary>
        /// The timer is stopped before Timeout is raised, so it fires once per Show.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            int left = SecondsLeft;
            if (left <= 0)
            {
                // Stopped first, so a slow handler is not re-entered and a handler that calls Show
                // starts a fresh count.
                timer.Stop();
                OnTimeout(new HtmlUIEventArgs(IEAdapter.IE));
                return;
            }
            IHTMLDocument3 doc3 = FrameDoc3;
            IHTMLElement seconds = doc3 == null ? null : doc3.getElementById(HTML_ID_SECONDS);
            if (seconds != null)
                seconds.innerText = string.Format("{0} seconds", left);
        }

        public override string Name
        {
            get { return "Renvinia_VipTimerDialog"; }
        }

        protected override void OnFrameLoad(IHTMLDocument2 doc2)
        {
            doc2.body.style.margin = "0px";
            doc2.body.style.padding = "0px";
            doc2.body.innerHTML = GetHtml();
            IHTMLDocument3 doc3 = (IHTMLDocument3)doc2;

            IHTMLElement element = doc3.getElementById(HTML_ID_BUTTON_CLOSE);
            if (element != null)
                HtmlEventProxy.Create("onclick", element, OnClosed, doc3);

            element = doc3.getElementById(HTML_ID_BUTTON_CANCEL);
            if (element != null)
                HtmlEventProxy.Create("onclick", element, OnCancel, doc3);
        }

        private string GetHtml()
        {
            StringBuilder tmp = new StringBuilder();
            // The overlay sits one below the dialog's z-index, the largest 32-bit value, so both
            // cover the page content.
            tmp.AppendFormat("<div style=\"z-index:2147483646;position:absolute;left:0px;top:0px;display:block;filter:alpha(opacity=50);-moz-opacity:0.5;opacity:0.5;width:100%;height:100%;background-color:#000;\"></div>");
            tmp.AppendFormat("<div style=\"z-index:2147483647;position:absolute;top:0px;left:0px;width:100%;height:100%;text-align:center;\">");
            tmp.AppendFormat("   <div style=\"width:360px;border:2px solid #666;margin:100px auto 0px auto;background-color:#000;color:#FFF;font-family:Arial;\">");
            tmp.AppendFormat("       <div style=\"height:30px;line-height:30px;padding:0px 10px;border-bottom:2px solid #666;font-size:16px;font-weight:bold;text-align:left;\">IXVEVO SimplePass<span id=\"{0}\" style=\"font-size:22px;float:right;cursor:pointer;\">×</span></div>", HTML_ID_BUTTON_CLOSE);
            tmp.AppendFormat("       <div style=\"padding:20px;font-size:14px;\">Waiting for the next one-time code</div>");
            // Clamped at zero, in case the frame loads after the boundary has passed.
            tmp.AppendFormat("       <div id=\"{0}\" style=\"font-size:24px;font-weight:bold;\">{1} seconds</div>", HTML_ID_SECONDS, Math.Max(SecondsLeft, 0));
            tmp.AppendFormat("       <div style=\"padding:20px;\"><input id=\"{0}\" type=\"button\" value=\"{1}\" style=\"width:80px;height:25px;\" /></div>", HTML_ID_BUTTON_CANCEL, Resources.IDS_CANCEL);
            tmp.AppendFormat("   </div>");
            tmp.AppendFormat("</div>");
            return tmp.ToString();
        }
    }
}
