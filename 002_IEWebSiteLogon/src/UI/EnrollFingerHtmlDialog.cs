/*
 * Builds a full-window HTML dialog that shows finger-enrollment progress inside the document
 * handed to OnFrameLoad. OnFrameLoad replaces the body with the markup from GetHtml. It then hooks
 * the close glyph and the Cancel button to the Closed and Canceled events through HtmlEventProxy.
 * Once the markup is in place, setting Progress rewrites the bar width and the percentage label in
 * place through FrameDoc3, so the progress element ids must match between GetHtml and the setter.
 */
using System;
using System.Text;
using SHDocVw;
using mshtml;
using IEWebSiteLogon.Properties;

namespace IEWebSiteLogon.UI
{
    public class EnrollFingerHtmlDialog : HtmlModelDialogBase
    {
        /// <summary>
        /// Element ids shared by GetHtml, OnFrameLoad and the Progress setter; every lookup by id
        /// finds nothing if these and the generated markup disagree.
        /// </summary>
        public const string HTML_ID_OVERLAY = "Renvinia_Overlay";
        public const string HTML_ID_BUTTON_CLOSE = "Renvinia_EnrollFingerDialog_CLOSE";
        public const string HTML_ID_BUTTON_CANCEL = "Renvinia_EnrollFingerDialog_Cancel";
        public const string HTML_ID_PROGRESSBAR_PROGRESS = "Renvinia_ProgressBar_Progress";
        public const string HTML_ID_PROGRESSBAR_NUMBER = "Renvinia_ProgressBar_Number";

        /// <summary>
        /// Raised when the close glyph is clicked; with no subscribers the click has no effect.
        /// </summary>
        public event EventHandler<HtmlUIEventArgs> Closed;
        protected void OnClosed(HtmlUIEventArgs e)
        {
            if (Closed != null)
            {
                Closed(this, e);
            }
        }
        /// <summary>
        /// Click handler passed to HtmlEventProxy; it ignores the DOM sender and arguments and
        /// raises Closed with a new HtmlUIEventArgs built from IEAdapter.IE.
        /// </summary>
        private void OnClosed(object sender, EventArgs e)
        {
            OnClosed(new HtmlUIEventArgs(IEAdapter.IE));
        }

        public event EventHandler<HtmlUIEventArgs> Canceled;
        protected void OnCanceled(HtmlUIEventArgs e)
        {
            if (Canceled != null)
            {
                Canceled(this, e);
            }
        }
        /// <summary>
        /// Same bridge as the close handler, but raising Canceled for the Cancel button.
        /// </summary>
        private void OnCanceled(object sender, EventArgs e)
        {
            OnCanceled(new HtmlUIEventArgs(IEAdapter.IE));
        }

        /// <summary>
        /// Percentage kept in 0..100; it starts at 0, which GetHtml renders as an empty bar
        /// labelled 0%.
        /// </summary>
        private int progress;
        public int Progress
        {
            get { return progress; }
            set
            {
                // Values outside 0..100 throw before any state changes, so the stored value stays
                // in range.
                if (value < 0 || value > 100) { throw new ArgumentOutOfRangeException("Progress"); }
                // Assigning the current value again skips the DOM lookups entirely.
                if (progress != value)
                {
                    progress = value;

                    IHTMLElement m_pbProgress = FrameDoc3.getElementById(HTML_ID_PROGRESSBAR_PROGRESS);
                    IHTMLElement m_pbNumber = FrameDoc3.getElementById(HTML_ID_PROGRESSBAR_NUMBER);

                    // If either element is not found, the new value is still stored and is written
                    // into the markup the next time GetHtml runs. Example: setting 40 makes the
                    // bar width "40%" and the label text "40%".
                    if (m_pbProgress != null && m_pbNumber != null)
                    {
                        m_pbProgress.style.width = string.Format("{0}%", progress);
                        m_pbNumber.innerText = string.Format("{0}%", progress);
                    }
                }
            }
        }

        public EnrollFingerHtmlDialog(InternetExplorer ie) : base(ie) { }

        /// <summary>
        /// Returns the whole dialog markup as one string, embedding the current Progress so a value
        /// set earlier is shown when the body is written. Every fragment goes through AppendFormat,
        /// so a literal brace added here must be doubled or formatting throws.
        /// </summary>
        private string GetHtml()
        {
            StringBuilder tmp = new StringBuilder();

            // Half-opaque layer covering the page; its z-index is one below the content wrapper's,
            // which is Int32.MaxValue, so the dialog stays above the dimming.
            tmp.AppendFormat("<div id=\"{0}\" style=\"z-index:2147483646;position:absolute;left:0px;top:0px;display:block;filter:alpha(opacity=50);-moz-opacity:0.5;opacity:0.5;width:100%;height:100%;background-color:#000;\"></div>", HTML_ID_OVERLAY);
            tmp.AppendFormat("<div style=\"z-index:2147483647;position:absolute;top:0px;left:0px;width:100%;height:100%;text-align:center;\">");
            tmp.AppendFormat("   <div style=\"position:static;width:680px;border:2px solid #666;margin:100px auto 0px auto;padding:0px;background-color:#000;text-align:left;\">");
            tmp.AppendFormat("       <div style=\"height:30px;line-height:30px;color:#777;font-family:Arial;font-size:16px;font-weight:bold;\">");
            // The × span carries the close id that OnFrameLoad looks up to attach the Closed
            // handler.
            tmp.AppendFormat("           <div style=\"height:30px;line-height:30px;padding:0px 10px;border-bottom:2px solid #666;color:#FFF;font-family:Arial;font-size:16px;font-weight:bold;text-align:left;\"><span style=\"float:left;width:600px;\">IXVEVO SimplePass</span><span id=\"{0}\" style=\"font-size:22px;float:right;cursor:pointer;margin-top:1px;width:12px;\">×</span></div>", HTML_ID_BUTTON_CLOSE);
            tmp.AppendFormat("           </div>");
            tmp.AppendFormat("       <div style=\"padding:20px;\">");
            tmp.AppendFormat("           <div style=\"float:left;width:300px;height:236px;border:2px solid #666;\">");
            tmp.AppendFormat("               <div style=\"padding:20px 15px;font-size:14px;line-height:16px;color:#FFF;\">Swipe your finger over the sensor, It might take a few swipes to set up.</div>");
            tmp.AppendFormat("               <div style=\"width:260px;height:25px;line-height:25px;margin:40px 18px;background-color:#999;text-align:center;position:relative;\">");
            // Bar and label are both absolutely positioned inside the relative track, so the text
            // sits over the fill; the setter later changes only the bar's width and the label's
            // text.
            tmp.AppendFormat("                   <div id=\"{0}\" style=\"width:{1}%;height:25px;line-height:25px;background-color:#5781EE;position:absolute;left:0px;top:0px;\"></div>", HTML_ID_PROGRESSBAR_PROGRESS, Progress);
            tmp.AppendFormat("                   <div id=\"{0}\" style=\"font-size:14px;font-family:Arial;color:#FFF;position:absolute;width:100%;text-align:center;left:0px;top:0px;\">{1}%</div>", HTML_ID_PROGRESSBAR_NUMBER, Progress);
            tmp.AppendFormat("               </div>");
            tmp.AppendFormat("               <div style=\"text-align:right;\"><input id=\"{0}\" type=\"button\" value=\"Cancel\" style=\"width:80px;height:25px;margin-right:20px;\" /></div>", HTML_ID_BUTTON_CANCEL);
            tmp.AppendFormat("           </div>");
            tmp.AppendFormat("           <div style=\"float:right;width:320px;height:240px;color:#FFF;\">");
            tmp.AppendFormat("                <img width=\"320\" height=\"240\" src=\"{0}\" alt=\"discovery\">", UIResource.FromDataToSrc(uiRes.Enrollment));
            tmp.AppendFormat("           </div>");
            tmp.AppendFormat("           <div style=\"clear:both;\"></div>");
            tmp.AppendFormat("       </div>");
            tmp.AppendFormat("   </div>");
            tmp.AppendFormat("</div>");

            return tmp.ToString();
        }

        public override string Name
        {
            get { return "Renvinia_EnrollFingerDialog"; }
        }

        /// <summary>
        /// Clears body margin and padding so the overlay reaches the frame edges, replaces all body
        /// content with GetHtml output, then attaches click proxies; wiring must follow the
        /// innerHTML assignment because the elements do not exist before it.
        /// </summary>
        protected override void OnFrameLoad(IHTMLDocument2 doc2)
        {
            doc2.body.style.margin = "0px";
            doc2.body.style.padding = "0px";
            doc2.body.innerHTML = GetHtml();
            IHTMLDocument3 doc3 = (IHTMLDocument3)doc2;

            // Each control is wired only if found, so a missing element leaves its event never
            // raised instead of throwing.
            var m_CloseBtn = doc3.getElementById(HTML_ID_BUTTON_CLOSE);
            if (m_CloseBtn != null)
            {
                HtmlEventProxy.Create("onclick", m_CloseBtn, OnClosed, doc3);
            }

            var m_CancelBtn = doc3.getElementById(HTML_ID_BUTTON_CANCEL);
            if (m_CancelBtn != null)
            {
                HtmlEventProxy.Create("onclick", m_CancelBtn, OnCanceled, doc3);
            }

        }
    }
}
