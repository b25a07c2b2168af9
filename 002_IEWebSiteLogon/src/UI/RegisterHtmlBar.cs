using System;
using System.Text;
using mshtml;
using SHDocVw;
using IEWebSiteLogon.Properties;

namespace IEWebSiteLogon.UI
{
    /// <summary>
    /// Top bar offering to save the password just typed. Save, Never for this site, × and help
    /// are surfaced as events; Saved carries the state of the "always remember" check box.
    /// </summary>
    public class RegisterHtmlBar : HtmlBarBase
    {
        public const string HTML_ID_BUTTON_SAVE = "Renvinia_RegisterBar_Save";
        public const string HTML_ID_CHECK_ALWAYS = "Renvinia_RegisterBar_Always";
        public const string HTML_ID_BUTTON_NEVER = "Renvinia_RegisterBar_Never";
        public const string HTML_ID_BUTTON_CLOSE = "Renvinia_RegisterBar_CLOSE";
        public const string HTML_ID_BUTTON_HELP = "Renvinia_RegisterBar_Help";

        public event EventHandler<HtmlButtonRegisterEventArgs> Saved;
        protected void OnSaved(HtmlButtonRegisterEventArgs e)
        {
            if (Saved != null)
                Saved(this, e);
        }
        /// <summary>
        /// The check box is read from the frame at click time; a missing box counts as unchecked.
        /// </summary>
        private void OnSaved(object sender, EventArgs e)
        {
            IHTMLDocument3 doc3 = FrameDoc3;
            IHTMLInputElement check = doc3 == null ? null : doc3.getElementById(HTML_ID_CHECK_ALWAYS) as IHTMLInputElement;
            OnSaved(new HtmlButtonRegisterEventArgs(IEAdapter.IE, check != null && check.@checked));
        }

        public event EventHandler<HtmlUIEventArgs> Nevered;
        protected void OnNevered(HtmlUIEventArgs e)
        {
            if (Nevered != null)
                Nevered(this, e);
        }
        private void OnNevered(object sender, EventArgs e)
        {
            OnNevered(new HtmlUIEventArgs(IEAdapter.IE));
        }

        public event EventHandler<HtmlUIEventArgs> Closed;
        protected void OnClosed(HtmlUIEventArgs e)
        {
            if (Closed != null)
                Closed(this, e);
        }
        private void OnClosed(object sender, EventArgs e)
        {
            OnClosed(new HtmlUIEventArgs(IEAdapter.IE));
        }

        public event EventHandler<HtmlUIEventArgs> Help;
        protected void OnHelp(HtmlUIEventArgs e)
        {
            if (Help != null)
                Help(this, e);
        }
        private void OnHelp(object sender, EventArgs e)
        {
            OnHelp(new HtmlUIEventArgs(IEAdapter.IE));
        }

        public RegisterHtmlBar(InternetExplorer ie) : base(ie) { }

        public override string Name
        {
            get { return "Renvinia_RegisterBar"; }
        }

        /// <summary>
        /// The markup must be in the body before the lookups below, or no handler is attached.
        /// </summary>
        protected override void OnFrameLoad(IHTMLDocument2 doc2)
        {
            doc2.body.innerHTML = GetHtml();
            IHTMLDocument3 doc3 = (IHTMLDocument3)doc2;

            IHTMLElement element = doc3.getElementById(HTML_ID_BUTTON_SAVE);
            if (element != null)
                HtmlEventProxy.Create("onclick", element, OnSaved, doc3);

            element = doc3.getElementById(HTML_ID_BUTTON_NEVER);
            if (element != null)
                HtmlEventProxy.Create("onclick", element, OnNevered, doc3);

            element = doc3.getElementById(HTML_ID_BUTTON_CLOSE);
            if (element != null)
                HtmlEventProxy.Create("onclick", element, OnClosed, doc3);

            element = doc3.getElementById(HTML_ID_BUTTON_HELP);
            if (element != null)
                HtmlEventProxy.Create("onclick", element, OnHelp, doc3);
        }

        /// <summary>
        /// Items flow from the reading side (near) and × and help sit on the far side, so right to
        /// left languages only swap the two.
        /// </summary>
        private string GetHtml()
        {
            string near = IsRTL ? "right" : "left";
            StringBuilder sb = new StringBuilder();
            AppendBarStart(sb, uiRes);
            sb.AppendFormat("<img src=\"{0}\" width=\"24\" height=\"24\" style=\"float:{1};margin:6px 8px;\" />", UIResource.FromDataToSrc(uiRes.Logo), near);
            sb.AppendFormat("<span style=\"float:{0};margin:0px 8px;\">{1}</span>", near, Resources.IDS_SAVE_PASSWORD);
            sb.AppendFormat("<a id=\"{0}\" class=\"btn1\" href=\"javascript:void(0);\">{1}</a>", HTML_ID_BUTTON_SAVE, Resources.IDS_YES);
            sb.AppendFormat("<a id=\"{0}\" class=\"btn2\" href=\"javascript:void(0);\">{1}</a>", HTML_ID_BUTTON_NEVER, Resources.IDS_NEVER_FOR_THIS_SITE);
            sb.AppendFormat("<input id=\"{0}\" type=\"checkbox\" style=\"float:{1};margin:11px 4px;\" /><label for=\"{0}\" style=\"float:{1};cursor:pointer;\">{2}</label>", HTML_ID_CHECK_ALWAYS, near, Resources.IDS_ALWAYS_REMEMBER_PASSWORD);
            AppendBarEnd(sb, uiRes, HTML_ID_BUTTON_CLOSE, HTML_ID_BUTTON_HELP);
            return sb.ToString();
        }

        /// <summary>
        /// The bar's box, shared with LoginHtmlBar.
        /// </summary>
        internal static void AppendBarStart(StringBuilder sb, UIResource uiRes)
        {
            sb.AppendFormat("<div style=\"height:36px;line-height:36px;overflow:hidden;white-space:nowrap;background-color:#000;background-image:url('{0}');color:#FFF;font-family:Arial;font-size:13px;direction:{1};\">", UIResource.FromDataToSrc(uiRes.BarBG), IsRTL ? "rtl" : "ltr");
        }

        /// <summary>
        /// × and help on the far side, the box's end and the styles, shared with LoginHtmlBar.
        /// Class btn1 is the main button, btn2 the others. Literal braces are doubled for
        /// AppendFormat.
        /// </summary>
        internal static void AppendBarEnd(StringBuilder sb, UIResource uiRes, string closeId, string helpId)
        {
            string near = IsRTL ? "right" : "left";
            string far = IsRTL ? "left" : "right";
            sb.AppendFormat("<span id=\"{0}\" style=\"float:{1};font-size:22px;font-weight:bold;cursor:pointer;margin:0px 10px;\">×</span>", closeId, far);
            sb.AppendFormat("<span id=\"{0}\" style=\"float:{1};width:20px;height:20px;margin:8px 0px;cursor:pointer;\"></span>", helpId, far);
            sb.AppendFormat("</div>");
            sb.AppendFormat("<style type=\"text/css\">");
            sb.AppendFormat(".btn1,.btn2{{float:{0};height:24px;line-height:24px;margin:6px 4px;padding:0px 10px;color:#FFF;text-decoration:none;outline:0;}}", near);
            sb.AppendFormat(".btn1{{background-image:url('{0}');}} .btn1:hover{{background-image:url('{1}');}}", UIResource.FromDataToSrc(uiRes.Btn1), UIResource.FromDataToSrc(uiRes.Btn1Hover));
            sb.AppendFormat(".btn2{{background-image:url('{0}');}} .btn2:hover{{background-image:url('{1}');}}", UIResource.FromDataToSrc(uiRes.Btn2), UIResource.FromDataToSrc(uiRes.Btn2Hover));
            sb.AppendFormat("#{0}{{background-image:url('{1}');}} #{0}:hover{{background-image:url('{2}');}}", helpId, UIResource.FromDataToSrc(uiRes.Help), UIResource.FromDataToSrc(uiRes.HelpHover));
            sb.AppendFormat("</style>");
        }
    }
}
