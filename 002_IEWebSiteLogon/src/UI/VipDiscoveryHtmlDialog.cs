/*
 * Builds a full-window HTML prompt with an image, a localized title and text, and several choices,
 * and turns clicks on its elements into .NET events. OnFrameLoad writes the GetHtml output into
 * the frame body. It then finds the close glyph, the get-started button and the two text choices
 * by id and attaches an HtmlEventProxy to each. Each proxy raises Closed, GetStarted, NotNow or
 * DontShow with an HtmlUIEventArgs built from IEAdapter.IE. The dialog only reports which choice
 * was clicked; what happens next is left to the subscribers.
 */
using System;
using System.Text;
using System.IO;
using IEWebSiteLogon.Properties;
using SHDocVw;

using InternetExplorer = SHDocVw.InternetExplorer;
using System.Security.Principal;
using System.Runtime.Serialization.Json;
using Microsoft.Win32;
using System.ServiceModel.Web;
using System.Windows.Forms;
using System.Windows;
using IEWebSiteLogon;

namespace IEWebSiteLogon.UI
{
    public class VipDiscoveryHtmlDialog : HtmlModelDialogBase
    {
        /// <summary>
        /// Ids written into the markup by GetHtml and looked up again in OnFrameLoad; the two must
        /// stay identical for the clicks to be wired.
        /// </summary>
        public const String HTML_ID_BUTTON_GetStarted = "Renvinia_VipDiscoveryDialog_GetStarted";
        public const String HTML_ID_BUTTON_CLOSE = "Renvinia_VipDiscoveryDialog_CLOSE";
        public const String HTML_ID_BUTTON_NOTNOW = "Renvinia_VipDiscoveryDialog_NotNow";
        public const String HTML_ID_BUTTON_DONTSHOW = "Renvinia_VipDiscoveryDialog_DontShow";

        /// <summary>
        /// Raised by the × glyph in the title bar; with no subscribers the click has no effect.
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
        /// Click bridge for HtmlEventProxy: it drops the DOM sender and arguments and raises Closed
        /// with a fresh HtmlUIEventArgs from IEAdapter.IE.
        /// </summary>
        private void OnClosed(object sender, EventArgs e)
        {
            OnClosed(new HtmlUIEventArgs(IEAdapter.IE));
        }

        /// <summary>
        /// Raised by the wide input button at the bottom of the right column.
        /// </summary>
        public event EventHandler<HtmlUIEventArgs> GetStarted;
        protected void OnGetStarted(HtmlUIEventArgs e)
        {
            if (GetStarted != null)
            {
                GetStarted(this, e);
            }
        }
        private void OnGetStarted(object sender, EventArgs e)
        {
            OnGetStarted(new HtmlUIEventArgs(IEAdapter.IE));
        }

        /// <summary>
        /// NotNow and DontShow come from styled spans rather than input buttons; a click anywhere
        /// on the span raises them.
        /// </summary>
        public event EventHandler<HtmlUIEventArgs> NotNow;
        protected void OnNotNow(HtmlUIEventArgs e)
        {
            if (NotNow != null)
            {
                NotNow(this, e);
            }
        }
        private void OnNotNow(object sender, EventArgs e)
        {
            OnNotNow(new HtmlUIEventArgs(IEAdapter.IE));
        }

        public event EventHandler<HtmlUIEventArgs> DontShow;
        protected void OnDontShow(HtmlUIEventArgs e)
        {
            if (DontShow != null)
            {
                DontShow(this, e);
            }
        }
        /// <summary>
        /// Same bridge pattern as the other handlers, here raising DontShow.
        /// </summary>
        private void OnDontShow(object sender, EventArgs e)
        {
            OnDontShow(new HtmlUIEventArgs(IEAdapter.IE));
        }

        /// <summary>
        /// Constant name exposed through the base class's abstract Name.
        /// </summary>
        public override string Name
        {
            get
            {
                return "VipDiscoveryHtmlDialog";
            }
        }

        /// <summary>
        /// Zeroes body margin and padding so the overlay can cover the frame edge to edge, then
        /// replaces the body content with GetHtml output. Elements are looked up only after that
        /// assignment, since they exist only once the markup is written.
        /// </summary>
        protected override void OnFrameLoad(mshtml.IHTMLDocument2 doc2)
        {
            doc2.body.style.margin = "0px";
            doc2.body.style.padding = "0px";

            doc2.body.innerHTML = GetHtml();

            mshtml.IHTMLDocument3 doc3 = (mshtml.IHTMLDocument3)doc2;

            // A null lookup skips wiring for that element, so its event is then never raised
            // rather than the load failing.
            mshtml.IHTMLElement m_CloseBtn = doc3.getElementById(HTML_ID_BUTTON_CLOSE);
            if (m_CloseBtn != null)
            {
                HtmlEventProxy.Create("onclick", m_CloseBtn, OnClosed, doc3);
            }

            mshtml.IHTMLElement m_GetStarted = doc3.getElementById( HTML_ID_BUTTON_GetStarted);
            if (m_GetStarted != null)
            {
                HtmlEventProxy.Create("onclick", m_GetStarted, OnGetStarted, doc3);
            }

            mshtml.IHTMLElement m_NotNow = doc3.getElementById(HTML_ID_BUTTON_NOTNOW);
            if (m_NotNow != null)
            {
                HtmlEventProxy.Create("onclick", m_NotNow, OnNotNow, doc3);
            }

            mshtml.IHTMLElement m_DontShow = doc3.getElementById(HTML_ID_BUTTON_DONTSHOW);
            if (m_DontShow != null)
            {
                HtmlEventProxy.Create("onclick", m_DontShow, OnDontShow, doc3);
            }
        }

        public VipDiscoveryHtmlDialog(InternetExplorer ie) : base(ie) { }

        /// <summary>
        /// Returns the full prompt markup as one string. Every fragment goes through AppendFormat,
        /// even those with no arguments, so a literal brace added to the CSS or text must be
        /// written doubled or a FormatException is thrown.
        /// </summary>
        public string GetHtml()
        {
            StringBuilder tmp = new StringBuilder();

            // Dimming layer over the whole page at half opacity; its z-index is one below the
            // dialog box's Int32.MaxValue, keeping the box on top.
            tmp.AppendFormat("<div style=\"z-index:2147483646;position:absolute;left:0px;top:0px;display:block;filter:alpha(opacity=50);-moz-opacity:0.5;opacity:0.5;width:100%;height:100%;background-color:#000;\"></div>");

            {

                // left:50% puts the box's left edge at the page's middle, and the negative
                // margin-left pulls it back toward the centre; the top margin leaves 100px above
                // it.
                tmp.AppendFormat("<div style=\"z-index:2147483647;position:absolute;width:700px;border:2px solid #666;margin:0px;padding:0px;left:50%;margin-left:-330px;margin-top:100px;background-color:#000;\">");
                tmp.AppendFormat("    <div style=\"height:30px;line-height:30px;padding:0px 10px;border-bottom:2px solid #666;color:#FFF;font-family:Arial;font-size:16px;font-weight:bold;text-align:left;\"><span style=\"float:left;width:640px;\">IXVEVO SimplePass</span><span id=\"{0}\" style=\"font-size:22px;float:right;cursor:pointer;margin-top:1px;\">×</span></div>", HTML_ID_BUTTON_CLOSE);
                tmp.AppendFormat("    <div style=\"padding:20px;\">");
                tmp.AppendFormat("        <div style=\"float:left;width:320px;height:240px;background-color:#000;position:relative;\">");
                // Left column image, with its src produced by UIResource.FromDataToSrc from
                // uiRes.DiscoCompNobioVIP.
                tmp.AppendFormat("            <img src=\"{0}\" width=\"320\" height=\"240\" />", UIResource.FromDataToSrc(uiRes.DiscoCompNobioVIP));
                tmp.AppendFormat("        </div>");
                tmp.AppendFormat("        <div style=\"float:right;width:320px;height:240px;color:#FFF;position:relative;\">");
                // Resource strings are inserted into the markup without escaping, so any HTML
                // inside them is rendered rather than shown as text.
                tmp.AppendFormat("            <div style=\"font-family:Arial;font-size:15px;text-align:center;\">{0}</div>", Resources.IDS_DISCO_VIP_TITLE);
                tmp.AppendFormat("            <div style=\"font-family:Arial;font-size:12px;margin-top:20px;line-height:16px;text-align:left;\">{0}</div>", Resources.IDS_DISCO_VIP_TXT1);
                // The "%s" in this resource string is filled by a plain string Replace rather than
                // by the format call, using the same name shown in the title bar.
                tmp.AppendFormat("            <div style=\"font-family:Arial;font-size:12px;margin-top:20px;line-height:16px;text-align:left;\">{0}</div>", Resources.IDS_DISCO_VIP_TXT2.Replace("%s", "IXVEVO SimplePass"));
                // bottom:0 inside the relatively positioned right column pins the button to the
                // column's lower edge, under the text.
                tmp.AppendFormat("            <input id=\"{0}\" type=\"button\" value=\"{1}\" style=\"position:absolute;bottom:0px;height:40px;width:300px;vertical-align:bottom;\"/>", HTML_ID_BUTTON_GetStarted, Resources.IDS_DISCO_BTN_GETSTARTED_FREE);
                tmp.AppendFormat("        </div>");
                tmp.AppendFormat("        <div style=\"clear:both;\"></div>");
                tmp.AppendFormat("        <div style=\"height:30px;line-height:30px;\">");
                tmp.AppendFormat("            <div style=\"float:left;width:320px;margin:8px 0px 0px 0px;\">");
                // The two choice spans float left and right within a 320px strip, so they sit at
                // opposite ends of the left half.
                tmp.AppendFormat("                <span id=\"{0}\" style=\"float:left;background-color:#FFF;color:#000;border:1px solid #F0EFEF;height:22px;line-height:22px;display:inline;outline:0;margin:2px 0px;padding:0px 4px;font-size:12px;font-family:Arial;cursor:pointer;white-space:nowrap;\" >{1}</span>", HTML_ID_BUTTON_NOTNOW, Resources.IDS_NOT_NOW_REMIND);
                tmp.AppendFormat("                <span id=\"{0}\" style=\"float:right;background-color:#FFF;color:#000;border:1px solid #F0EFEF;height:22px;line-height:22px;display:inline;outline:0;margin:2px 0px;padding:0px 4px;font-size:12px;font-family:Arial;cursor:pointer;white-space:nowrap;\" >{1}</span>", HTML_ID_BUTTON_DONTSHOW, Resources.IDS_NEVER_AGAIN);
                tmp.AppendFormat("            </div>");
                // Footer text floated right, level with the choice strip; the clearing div after
                // it keeps the 30px row from collapsing.
                tmp.AppendFormat("            <div style=\"color:#FFF;font-size:12px;font-weight:bold;float:right;margin-top:10px;\">powered by RENVINIA</div>");
                tmp.AppendFormat("            <div style=\"clear:both;\"></div>");
                tmp.AppendFormat("        </div>");
                tmp.AppendFormat("    </div>");
                tmp.AppendFormat("</div>");

            }

            return tmp.ToString();
        }
    }
}
