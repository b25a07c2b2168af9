using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using mshtml;
using SHDocVw;
using BioLayerAdapter;
using IEWebSiteLogon.Properties;

namespace IEWebSiteLogon.UI
{
    /// <summary>
    /// One account the bar can log in with.
    /// </summary>
    public class LoginAccountInfo
    {
        public string userName;
        public bool isUsePassword;
    }

    /// <summary>
    /// Top bar for logging in: account choice, swipe notice and logo for biometric log in,
    /// password box and Log in button for password log in. × and Cancel both raise Closed.
    /// </summary>
    public class LoginHtmlBar : HtmlBarBase
    {
        /// <summary>
        /// GetHtml writes these IDs and the handlers look them up with getElementById, so each must
        /// be unique in the bar's document.
        /// </summary>
        public const string HTML_ID_LOGO = "Renvinia_LoginBar_Logo";
        public const string HTML_ID_SELECT_ACCOUNT = "Renvinia_LoginBar_Account";
        public const string HTML_ID_DESCRIPTION = "Renvinia_LoginBar_Description";
        public const string HTML_ID_INPUT_PASSWORD = "Renvinia_LoginBar_Password";
        public const string HTML_ID_BUTTON_LOGIN = "Renvinia_LoginBar_Login";
        public const string HTML_ID_BUTTON_CANCEL = "Renvinia_LoginBar_Cancel";
        public const string HTML_ID_BUTTON_CLOSE = "Renvinia_LoginBar_CLOSE";
        public const string HTML_ID_BUTTON_HELP = "Renvinia_LoginBar_Help";

        /// <summary>
        /// GetHtml reads these when the frame loads.
        /// </summary>
        private bool isBiometric;
        private bool isPassword;
        /// <summary>
        /// Never null: Show replaces a null list with an empty one.
        /// </summary>
        private List<LoginAccountInfo> accounts = new List<LoginAccountInfo>();
        private UIFeedbackType curUIFeedbackType;

        public event EventHandler<HtmlUIEventArgs> Closed;
        protected void OnClosed(HtmlUIEventArgs e)
        {
            if (Closed != null)
                Closed(this, e);
        }
        private void OnClosed(object sender, EventArgs e)
        {
            // Handlers receive the bar as sender and the IE instance in the arguments, not the
            // HTML element.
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

        public event EventHandler<HtmlButtonLoginEventArgs> Login;
        protected void OnLogin(HtmlButtonLoginEventArgs e)
        {
            if (Login != null)
                Login(this, e);
        }
        /// <summary>
        /// The account is the select's value, else the only account, else empty.
        /// </summary>
        private void OnLogin(object sender, EventArgs e)
        {
            IHTMLDocument3 doc3 = FrameDoc3;
            if (doc3 == null)
                return;
            // GetHtml builds a select only for two or more accounts. One account is plain text, so
            // its name comes from the list. With none, the name stays empty.
            string name = string.Empty;
            IHTMLSelectElement select = doc3.getElementById(HTML_ID_SELECT_ACCOUNT) as IHTMLSelectElement;
            if (select != null)
                name = select.value;
            else if (accounts.Count == 1)
                name = accounts[0].userName;
            IHTMLInputElement password = doc3.getElementById(HTML_ID_INPUT_PASSWORD) as IHTMLInputElement;
            // Missing or null values become empty strings, so Login handlers never see null.
            OnLogin(new HtmlButtonLoginEventArgs(IEAdapter.IE, name ?? string.Empty, password == null ? string.Empty : password.value ?? string.Empty));
        }
        /// <summary>
        /// Enter in the password box logs in like the button.
        /// </summary>
        private void OnPasswordKeyDown(object sender, EventArgs e)
        {
            // Only MyEventArgs carries the key code. Other argument types are ignored.
            MyEventArgs args = e as MyEventArgs;
            if (args != null && args.Event != null && args.Event.keyCode == (int)System.Windows.Forms.Keys.Enter)
                OnLogin(sender, e);
        }

        public LoginHtmlBar(InternetExplorer ie) : base(ie) { }

        public void Show(bool isBiometric, bool isPassword, List<LoginAccountInfo> accounts)
        {
            // Stored before base.Show, so that GetHtml builds from these values, not a previous
            // call's.
            this.isBiometric = isBiometric;
            this.isPassword = isPassword;
            this.accounts = accounts ?? new List<LoginAccountInfo>();
            base.Show();
        }

        /// <summary>
        /// Setting a bad-swipe type shows its text in the description line; other types only
        /// store the value.
        /// </summary>
        public UIFeedbackType CurUIFeedbackType
        {
            get { return curUIFeedbackType; }
            set
            {
                // Stored even when no text applies, so the getter always returns the last value
                // set.
                curUIFeedbackType = value;
                string text = null;
                switch (value)
                {
                    case UIFeedbackType.LowQuality: text = Resources.IDS_BADSWIPE_LOW_QUALITY; break;
                    case UIFeedbackType.NoMatch: text = Resources.IDS_BADSWIPE_NO_MATCH; break;
                    case UIFeedbackType.TooFast: text = Resources.IDS_BADSWIPE_TOO_FAST; break;
                    case UIFeedbackType.TooHigh: text = Resources.IDS_BADSWIPE_TOO_HIGH; break;
                    case UIFeedbackType.TooLeft: text = Resources.IDS_BADSWIPE_TOO_LEFT; break;
                    case UIFeedbackType.TooLow: text = Resources.IDS_BADSWIPE_TOO_LOW; break;
                    case UIFeedbackType.TooRight: text = Resources.IDS_BADSWIPE_TOO_RIGHT; break;
                    case UIFeedbackType.TooShort: text = Resources.IDS_BADSWIPE_TOO_SHORT; break;
                    case UIFeedbackType.TooSkewed: text = Resources.IDS_BADSWIPE_TOO_SKEWED; break;
                    case UIFeedbackType.TooSlow: text = Resources.IDS_BADSWIPE_TOO_SLOW; break;
                }
                // Types with no text keep the description line as it was.
                if (text != null)
                    SetDescription(text);
            }
        }

        public void SetDescription(string text)
        {
            // innerText sets plain text, so markup in the text is not parsed.
            WithElement(HTML_ID_DESCRIPTION, element => element.innerText = text);
        }

        public void SetLogo(bool hasFocus)
        {
            // Only biometric bars have a logo. Otherwise nothing happens.
            WithElement(HTML_ID_LOGO, element => element.setAttribute("src", UIResource.FromDataToSrc(hasFocus ? uiRes.Logo : uiRes.Pause), 1));
        }

        /// <summary>
        /// Runs the DOM work on IEWLOForm's thread, since callers are worker threads. Nothing
        /// happens when the frame or the element is missing.
        /// </summary>
        private void WithElement(string id, Action<IHTMLElement> work)
        {
            // Invoke blocks the calling thread until the work has run on the form's thread.
            IEWLOForm.Instance.Invoke((Action)(() =>
            {
                IHTMLDocument3 doc3 = FrameDoc3;
                IHTMLElement element = doc3 == null ? null : doc3.getElementById(id);
                if (element != null)
                    work(element);
            }));
        }

        public override string Name
        {
            get { return "Renvinia_LoginBar"; }
        }

        protected override void OnFrameLoad(IHTMLDocument2 doc2)
        {
            // Replacing innerHTML discards earlier elements, so handlers are attached here, to the
            // new ones.
            doc2.body.innerHTML = GetHtml();
            IHTMLDocument3 doc3 = (IHTMLDocument3)doc2;

            // Log in and the password box exist only when isPassword is set, so each lookup may
            // come back empty.
            IHTMLElement element = doc3.getElementById(HTML_ID_BUTTON_LOGIN);
            if (element != null)
                HtmlEventProxy.Create("onclick", element, OnLogin, doc3);

            element = doc3.getElementById(HTML_ID_INPUT_PASSWORD);
            if (element != null)
                HtmlEventProxy.Create("onkeydown", element, OnPasswordKeyDown, doc3);

            // Cancel and × share OnClosed, so both raise Closed.
            element = doc3.getElementById(HTML_ID_BUTTON_CANCEL);
            if (element != null)
                HtmlEventProxy.Create("onclick", element, OnClosed, doc3);

            element = doc3.getElementById(HTML_ID_BUTTON_CLOSE);
            if (element != null)
                HtmlEventProxy.Create("onclick", element, OnClosed, doc3);

            element = doc3.getElementById(HTML_ID_BUTTON_HELP);
            if (element != null)
                HtmlEventProxy.Create("onclick", element, OnHelp, doc3);
        }

        /// <summary>
        /// Laid out like RegisterHtmlBar. Account names come from the page, so they are encoded.
        /// </summary>
        private string GetHtml()
        {
            // Items float from the reading start side, which is right for right-to-left languages.
            string near = IsRTL ? "right" : "left";
            StringBuilder sb = new StringBuilder();
            RegisterHtmlBar.AppendBarStart(sb, uiRes);
            if (isBiometric)
                sb.AppendFormat("<img id=\"{0}\" src=\"{1}\" width=\"24\" height=\"24\" style=\"float:{2};margin:6px 8px;\" />", HTML_ID_LOGO, UIResource.FromDataToSrc(uiRes.Logo), near);
            if (accounts.Count > 1)
            {
                sb.AppendFormat("<select id=\"{0}\" style=\"float:{1};margin:7px 4px;font-size:13px;\">", HTML_ID_SELECT_ACCOUNT, near);
                foreach (LoginAccountInfo account in accounts)
                    sb.AppendFormat("<option value=\"{0}\">{0}</option>", WebUtility.HtmlEncode(account.userName));
                sb.AppendFormat("</select>");
            }
            else if (accounts.Count == 1)
                sb.AppendFormat("<span style=\"float:{0};margin:0px 8px;font-weight:bold;\">{1}</span>", near, WebUtility.HtmlEncode(accounts[0].userName));
            // With biometric on, the swipe prompt is shown even when a password is also allowed.
            sb.AppendFormat("<span id=\"{0}\" style=\"float:{1};margin:0px 8px;\">{2}</span>", HTML_ID_DESCRIPTION, near, isBiometric ? Resources.IDS_SWIPE_FINGER : Resources.IDS_ENTER_PASSWORD_NOTICE);
            if (isPassword)
            {
                sb.AppendFormat("<input id=\"{0}\" type=\"password\" placeholder=\"{1}\" style=\"float:{2};width:150px;height:20px;margin:7px 4px;\" />", HTML_ID_INPUT_PASSWORD, Resources.IDS_TYPE_MASTER_PASSWORD, near);
                sb.AppendFormat("<a id=\"{0}\" class=\"btn1\" href=\"javascript:void(0);\">{1}</a>", HTML_ID_BUTTON_LOGIN, Resources.IDS_LOGIN_IN);
            }
            sb.AppendFormat("<a id=\"{0}\" class=\"btn2\" href=\"javascript:void(0);\">{1}</a>", HTML_ID_BUTTON_CANCEL, Resources.IDS_CANCEL);
            // The close and help IDs are passed in so OnFrameLoad finds those elements.
            RegisterHtmlBar.AppendBarEnd(sb, uiRes, HTML_ID_BUTTON_CLOSE, HTML_ID_BUTTON_HELP);
            return sb.ToString();
        }
    }
}
