using System;
using System.Linq;
using SHDocVw;
using mshtml;
using System.Globalization;
using System.ServiceModel.Web;
using Microsoft.Win32;
using BioLayerAdapter;

namespace IEWebSiteLogon.UI
{
    /// <summary>
    /// Each event argument wraps its own IEAdapter for the browser that raised it.
    /// </summary>
    public class HtmlUIEventArgs : EventArgs
    {
        public IEAdapter IEAdapter { get; set; }

        public HtmlUIEventArgs(InternetExplorer ie)
        {
            IEAdapter = new IEAdapter(ie);
        }
    }

    public class HtmlButtonRegisterEventArgs : HtmlUIEventArgs
    {
        public Boolean AlwaysRemember { get; set; }

        public HtmlButtonRegisterEventArgs(InternetExplorer ie, Boolean alwaysRemember)
            : base(ie)
        {
            AlwaysRemember = alwaysRemember;
        }
    }

    public class HtmlButtonLoginEventArgs : HtmlUIEventArgs
    {
        public string Name { get; set; }

        public string Password { get; set; }

        public HtmlButtonLoginEventArgs(InternetExplorer ie, string name, string password)
            : base(ie)
        {
            Name = name;
            Password = password;
        }
    }

    public class HtmlSelectEventArgs : HtmlUIEventArgs
    {
        public string Value
        {
            get;
            set;
        }

        public int Index
        {
            get;
            set;
        }

        public HtmlSelectEventArgs(InternetExplorer ie, int index, string value)
            : base(ie)
        {
            Value = value;
            Index = index;
        }
    }

    public class SelectFingerEventArgs : HtmlUIEventArgs
    {
        public FingerType SelectedFinger { get; set; }

        public SelectFingerEventArgs(InternetExplorer ie, FingerType selectedFinger)
            : base(ie)
        {
            SelectedFinger = selectedFinger;
        }
    }

    public abstract class HtmlUIBase
    {
        protected UIResource uiRes;

        public abstract void Show();

        public abstract void Hide();

        public abstract bool IsShown { get; }

        public abstract string Name { get; }

        /// <summary>
        /// Runs once before any member of the class is used, so resource strings and IsRTL always
        /// see the culture chosen here.
        /// </summary>
        static HtmlUIBase()
        {
            InitCulture();
        }

        public static bool IsRTL
        {
            get
            {
                // Arabic and Hebrew are laid out right to left.
                CultureInfo c = IEWebSiteLogon.Properties.Resources.Culture;
                return c.Name.Equals("ar", StringComparison.CurrentCultureIgnoreCase) ||
                       c.Name.Equals("he", StringComparison.CurrentCultureIgnoreCase);
            }
        }

        protected HtmlUIBase(InternetExplorer ie)
        {
            this.IEAdapter = new IEAdapter(ie);
            uiRes = new UIResource();
        }

        protected bool RemoveNode(IHTMLDOMNode node)
        {
            if (node == null)
                return false;

            var parent = node.parentNode;
            if (parent == null)
                return false;

            parent.removeChild(node);
            return true;
        }

        protected bool RemoveNode(String id)
        {
            var elem = IEAdapter.Doc3.getElementById(id);
            if (elem == null)
                return false;

            // Hidden first so the element vanishes from view even when it cannot be detached.
            elem.style.display = @"none";
            var node = elem as IHTMLDOMNode;
            if (node == null)
                return false;

            return RemoveNode(node);
        }

        protected bool PrePendNode(IHTMLDOMNode parent, IHTMLDOMNode node)
        {
            if (parent == null || node == null)
                return false;

            var firstChild = parent.firstChild;
            // Inserting before the first child needs a child to exist. An empty parent gets
            // nothing, and the method returns false.
            if (firstChild == null)
                return false;

            parent.insertBefore(node, firstChild);

            return true;
        }


        public IEAdapter IEAdapter
        {
            get; protected set;
        }

        private static void InitCulture()
        {
            InitCulture(string.Empty);
        }

        /// <summary>
        /// Picks the neutral culture of the UI language, so "fr-FR" becomes "fr".
        /// </summary>
        private static void InitCulture(string strCultureName)
        {
            string name = strCultureName;
            if (string.IsNullOrEmpty(name))
            {
                if (CultureInfo.CurrentUICulture.IsNeutralCulture)
                {
                    name = CultureInfo.CurrentUICulture.Name;
                }
                else
                {
                    name = CultureInfo.CurrentUICulture.Parent.Name;
                }

                // Galician, Basque and Catalan are served with the Spanish resources.
                if (name.ToLower() == @"gl" || name.ToLower() == @"gl-ES" || name.ToLower() == @"eu" ||
                    name.ToLower() == @"eu-ES" || name.ToLower() == @"ca" || name.ToLower() == @"ca-ES")
                {
                    name = @"es";
                }
                else if (name.ToLower() == @"pt")
                {
                    // Portuguese keeps its specific culture so that "pt-BR" and "pt-PT" are told
                    // apart.
                    name = CultureInfo.CurrentUICulture.Name;
                }
            }
            IEWebSiteLogon.Properties.Resources.Culture = new CultureInfo(name);
        }


        protected void ExecScript(string script)
        {
            ExecScript(script, IEAdapter.Doc2);
        }

        /// <summary>
        /// Runs script in the page by appending a script element to the head, so the page's own
        /// script context executes it.
        /// </summary>
        protected void ExecScript(string script, IHTMLDocument2 doc2)
        {
            var doc3 = (IHTMLDocument3)doc2;
            HTMLHeadElement head = doc3.getElementsByTagName(@"head").Cast<HTMLHeadElement>().FirstOrDefault();
            if (head == null)
                return;

            var scriptEle = (IHTMLScriptElement)doc2.createElement(@"script");

            scriptEle.type = @"text/javascript";
            scriptEle.text = script;
            head.appendChild((IHTMLDOMNode)scriptEle);
        }

        protected void InsertScriptLink(string src)
        {
            InsertScriptLink(src, IEAdapter.Doc2);
        }

        /// <summary>
        /// Loads an external script by its src. It runs once downloaded, not as part of this call.
        /// </summary>
        protected void InsertScriptLink(string src, IHTMLDocument2 doc2)
        {
            var doc3 = (IHTMLDocument3)doc2;
            HTMLHeadElement head = doc3.getElementsByTagName(@"head").Cast<HTMLHeadElement>().FirstOrDefault();
            if (head == null)
                return;

            var script = (IHTMLScriptElement)doc2.createElement(@"script");
            script.type = @"text/javascript";
            script.src = src;
            head.appendChild((IHTMLDOMNode)script);
        }
    }
}
