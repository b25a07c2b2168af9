// Stands in for Internet Explorer's HTML documents: AngleSharp holds the tree, and one wrapper per
// node answers as the mshtml interfaces that fit it. The user's events (click, keydown, blur, change,
// submit) fire synchronously; scripts never run. As in Internet Explorer, an inserted IFRAME has its
// window and an empty document at once, and loads (its src, then onload) after the inserting call
// has returned, posted to the thread that created the browser window.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using AngleSharp.Html.Parser;
using SHDocVw;

namespace mshtml
{
    class Node : IHTMLDOMNode
    {
        static readonly ConditionalWeakTable<INode, Node> wrappers = new ConditionalWeakTable<INode, Node>();
        internal readonly INode n;

        internal Node(INode n) { this.n = n; }

        internal static Node Wrap(INode n)
        {
            return n == null ? null : wrappers.GetValue(n, Make);
        }

        internal static void Keep(Node w) { wrappers.Add(w.n, w); }

        static Node Make(INode n)
        {
            if (n is IHtmlInputElement) return new Input(n);
            if (n is IHtmlButtonElement) return new Button(n);
            if (n is IHtmlFormElement) return new Form(n);
            if (n is IHtmlSelectElement) return new Select(n);
            if (n is IHtmlScriptElement) return new Script(n);
            if (n is IHtmlHeadElement) return new Head(n);
            if (n is IHtmlInlineFrameElement) return new Frame(n);
            return n is IElement ? new Element(n) : new Node(n);
        }

        public IHTMLDOMNode parentNode => Wrap(n.Parent);
        public IHTMLDOMNode firstChild => Wrap(n.FirstChild);
        public IHTMLDOMNode appendChild(IHTMLDOMNode newChild) => insertBefore(newChild, null);

        public IHTMLDOMNode insertBefore(IHTMLDOMNode newChild, object refChild)
        {
            INode c = ((Node)newChild).n;
            foreach (var f in c.GetDescendantsAndSelf().OfType<IHtmlInlineFrameElement>())
                ((Frame)Wrap(f)).Blank();
            n.InsertBefore(c, refChild == null ? null : ((Node)refChild).n);
            PostFrameLoads(c.GetDescendantsAndSelf());
            return newChild;
        }

        public IHTMLDOMNode removeChild(IHTMLDOMNode oldChild)
        {
            n.RemoveChild(((Node)oldChild).n);
            return oldChild;
        }

        static IEnumerable<IHtmlInlineFrameElement> InPage(IEnumerable<INode> nodes)
        {
            return nodes.OfType<IHtmlInlineFrameElement>().Where(f => f.GetAncestors().OfType<IDocument>().Any()).ToList();
        }

        // Each frame among nodes that is in a page loads its document and raises onload.
        internal static void LoadFrames(IEnumerable<INode> nodes)
        {
            foreach (var f in InPage(nodes))
                ((Frame)Wrap(f)).Load(f.GetAttribute("src") ?? "about:blank");
        }

        // Each frame among nodes that is in a page has an empty document now and loads later, on
        // the window's thread, if it is still in a page then.
        internal static void PostFrameLoads(IEnumerable<INode> nodes)
        {
            foreach (var f in InPage(nodes))
            {
                var frame = (Frame)Wrap(f);
                frame.Blank();
                ((Doc)Wrap(f.Owner)).win.Post(() => LoadFrames(new INode[] { f }));
            }
        }
    }

    class Element : Node, IHTMLElement, IHTMLElement2, IHTMLElement3
    {
        readonly Dictionary<string, List<object>> handlers = new Dictionary<string, List<object>>(StringComparer.OrdinalIgnoreCase);

        internal Element(INode n) : base(n) { }

        internal IElement e => (IElement)n;
        public string id { get => e.Id; set => e.Id = value; }
        public IHTMLStyle style => new Style(e);
        public string innerHTML { get => e.InnerHtml; set { e.InnerHtml = value; PostFrameLoads(e.GetDescendants()); } }
        public string outerHTML => e.OuterHtml;
        // As in Internet Explorer, an element without text has no innerText (null).
        public string innerText { get => e.TextContent == "" ? null : e.TextContent; set => e.TextContent = value; }
        public string tagName => e.TagName;
        public string className { get => e.ClassName; set => e.ClassName = value; }
        public object getAttribute(string strAttributeName, int lFlags = 0) => e.GetAttribute(strAttributeName);
        public void setAttribute(string strAttributeName, object AttributeValue, int lFlags = 1) => e.SetAttribute(strAttributeName, Convert.ToString(AttributeValue));
        public IHTMLElementCollection getElementsByTagName(string v) => new Collection(e.GetElementsByTagName(v));

        public bool attachEvent(string @event, object pdisp)
        {
            List<object> l;
            if (!handlers.TryGetValue(@event, out l))
                handlers[@event] = l = new List<object>();
            l.Add(pdisp);
            return true;
        }

        public void detachEvent(string @event, object pdisp)
        {
            List<object> l;
            if (handlers.TryGetValue(@event, out l))
                l.Remove(pdisp);
        }

        public bool fireEvent(string bstrEventName, ref object pvarEventObject) => Fire(bstrEventName, pvarEventObject as IHTMLEventObj);

        // Calls each handler's default member as IE does; a handler that returns false cancels.
        internal bool Fire(string name, IHTMLEventObj ev)
        {
            List<object> l;
            bool go = true;
            var args = new object[] { ev ?? new EventObj() };
            if (handlers.TryGetValue(name, out l))
                foreach (var h in l.ToArray())
                    go &= !false.Equals(((IReflect)h).InvokeMember("[DISPID=0]", BindingFlags.InvokeMethod, null, h, args, null, null, null));
            return go;
        }

        // A check box toggles, onclick fires, then for a submit control in a form the form's
        // onsubmit and the submit itself.
        public void click()
        {
            var i = n as IHtmlInputElement;
            var b = n as IHtmlButtonElement;
            if (i != null && i.Type == "checkbox")
                i.IsChecked = !i.IsChecked;
            var f = i != null && (i.Type == "submit" || i.Type == "image") ? i.Form : b != null && b.Type == "submit" ? b.Form : null;
            if (Fire("onclick", null) && f != null && ((Form)Wrap(f)).Fire("onsubmit", null))
                ((Form)Wrap(f)).submit();
        }
    }

    class Input : Element, IHTMLInputElement
    {
        internal Input(INode n) : base(n) { }
        IHtmlInputElement x => (IHtmlInputElement)n;
        public string value { get => x.Value; set => x.Value = value; }
        public string type => x.Type;
        public string name => x.Name;
        public bool readOnly => x.IsReadOnly;
        public bool @checked { get => x.IsChecked; set => x.IsChecked = value; }
    }

    class Button : Element, IHTMLButtonElement
    {
        internal Button(INode n) : base(n) { }
        public string type => ((IHtmlButtonElement)n).Type;
    }

    class Form : Element, IHTMLFormElement
    {
        internal Form(INode n) : base(n) { }
        public string name => ((IHtmlFormElement)n).Name;
        public object elements => new Collection(((IHtmlFormElement)n).Elements);
        /// <summary>
        /// Only the action address is navigated to: the form's fields and method are not sent.
        /// Internet Explorer's submit sends the fields as a query string or a POST body.
        /// </summary>
        public void submit() => ((Doc)Wrap(n.Owner)).Go(e.GetAttribute("action") ?? "");
    }

    class Select : Element, IHTMLSelectElement
    {
        internal Select(INode n) : base(n) { }
        IHtmlSelectElement x => (IHtmlSelectElement)n;
        public int selectedIndex { get => x.SelectedIndex; set => x.Options.SelectedIndex = value; }
        public string value { get => x.Value; set => x.Value = value; }
    }

    class Script : Element, IHTMLScriptElement
    {
        internal Script(INode n) : base(n) { }
        IHtmlScriptElement x => (IHtmlScriptElement)n;
        public string type { get => x.Type; set => x.Type = value; }
        public string text { get => x.Text; set => x.Text = value; }
        public string src { get => x.Source; set => x.Source = value; }
    }

    class Head : Element, HTMLHeadElement
    {
        internal Head(INode n) : base(n) { }
    }

    // An IFRAME: holds its own document and answers as the frame's browser and window.
    class Frame : Element, IHTMLFrameBase, IHTMLFrameBase2, IHTMLWindow2, IWebBrowser2
    {
        internal Doc doc;
        internal Frame(INode n) : base(n) { }
        public string frameBorder { get => e.GetAttribute("frameborder"); set => e.SetAttribute("frameborder", value); }
        public bool allowTransparency { get => e.GetAttribute("allowtransparency") == "true"; set => e.SetAttribute("allowtransparency", value ? "true" : "false"); }
        public IHTMLWindow2 contentWindow => this;
        public IHTMLDocument2 document => doc;
        public object Document => doc;
        public int HWND => ((Doc)Wrap(n.Owner)).win.HWND;
        /// <summary>
        /// Only URL is used, and the load, onload included, has finished before this returns.
        /// Internet Explorer's Navigate2 also honours Flags, TargetFrameName, PostData and Headers,
        /// and returns before the page loads.
        /// </summary>
        public void Navigate2(ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers) => Load(Convert.ToString(URL));

        // The empty about:blank document that a frame has until it loads.
        internal void Blank()
        {
            if (doc == null)
                doc = Doc.Load("about:blank", ((Doc)Wrap(n.Owner)).win, this);
        }

        internal void Load(string url)
        {
            var owner = (Doc)Wrap(n.Owner);
            doc = Doc.Load(Doc.Abs(owner.url, url), owner.win, this);
            Fire("onload", null);
        }
    }

    class Doc : Node, HTMLDocument
    {
        string location;
        internal InternetExplorer win;
        Frame frame;

        Doc(IDocument d, string url, InternetExplorer win, Frame frame) : base(d)
        {
            location = url;
            this.win = win;
            this.frame = frame;
        }

        IDocument d => (IDocument)n;

        // about:blank is an empty page, file: URLs are read from disk, and any other address from
        // $IE_STANDIN_SITES/<host>/<path and query>; a missing file gives an empty page.
        internal static Doc Load(string url, InternetExplorer win, Frame frame)
        {
            Uri u;
            string path = null;
            if (Uri.TryCreate(url, UriKind.Absolute, out u) && u.Scheme != "about")
            {
                path = u.IsFile ? u.LocalPath : Path.Combine(Environment.GetEnvironmentVariable("IE_STANDIN_SITES") ?? "", u.Host, u.PathAndQuery.TrimStart('/'));
                if (!u.IsFile && (path.EndsWith("/") || u.PathAndQuery == "/"))
                    path = Path.Combine(path, "index.html");
            }
            var doc = new Doc(new HtmlParser().ParseDocument(path != null && File.Exists(path) ? File.ReadAllText(path) : ""), url, win, frame);
            Keep(doc);
            LoadFrames(doc.n.GetDescendants());
            return doc;
        }

        internal static string Abs(string b, string u)
        {
            Uri x;
            if (Uri.TryCreate(b, UriKind.Absolute, out x) && Uri.TryCreate(x, u, out x))
                return x.AbsoluteUri;
            return Uri.TryCreate(u, UriKind.Absolute, out x) ? x.AbsoluteUri : u;
        }

        // Navigates the window or frame that shows this document.
        internal void Go(string to)
        {
            to = Abs(location, to);
            if (frame != null)
                frame.Load(to);
            else
                win.Navigate(to);
        }

        public string url { get => location; set => Go(value); }
        public IHTMLElementCollection forms => new Collection(d.Forms);
        public IHTMLElementCollection all => new Collection(d.All);
        public IHTMLElement body => (IHTMLElement)Wrap(d.Body);
        public IHTMLElement createElement(string eTag) => (IHTMLElement)Wrap(d.CreateElement(eTag));
        public IHTMLElement getElementById(string v) => (IHTMLElement)Wrap(d.GetElementById(v));
        public IHTMLElementCollection getElementsByTagName(string v) => new Collection(d.GetElementsByTagName(v));
        public IHTMLElementCollection getElementsByName(string v) => new Collection(d.All.Where(x => x.GetAttribute("name") == v));
        public IHTMLEventObj createEventObject() => new EventObj();
    }

    class Collection : IHTMLElementCollection
    {
        readonly IEnumerable<INode> items;
        internal Collection(IEnumerable<INode> items) { this.items = items; }
        public IEnumerator GetEnumerator() => items.Select(Node.Wrap).ToList().GetEnumerator();
    }

    // The element's style attribute, read and written one property at a time.
    class Style : IHTMLStyle
    {
        readonly IElement e;
        internal Style(IElement e) { this.e = e; }

        IEnumerable<string> Parts() => (e.GetAttribute("style") ?? "").Split(';').Where(p => p.Trim() != "");
        static string Key(string p) => p.Split(':')[0].Trim().ToLowerInvariant();
        string Get(string k) => Parts().Where(p => Key(p) == k).Select(p => p.Substring(p.IndexOf(':') + 1).Trim()).LastOrDefault() ?? "";

        void Set(string k, object v)
        {
            var l = Parts().Where(p => Key(p) != k).ToList();
            if (Convert.ToString(v) != "")
                l.Add(k + ":" + v);
            e.SetAttribute("style", string.Join(";", l));
        }

        public string display { get => Get("display"); set => Set("display", value); }
        public object width { get => Get("width"); set => Set("width", value); }
        public object height { get => Get("height"); set => Set("height", value); }
        public object zIndex { get => Get("z-index"); set => Set("z-index", value); }
        public object top { get => Get("top"); set => Set("top", value); }
        public object left { get => Get("left"); set => Set("left", value); }
        public string border { get => Get("border"); set => Set("border", value); }
        public string margin { get => Get("margin"); set => Set("margin", value); }
        public string padding { get => Get("padding"); set => Set("padding", value); }
        /// <summary>
        /// lFlags is ignored, and the name is lowercased and used as the style key, so "zIndex" is
        /// stored as "zindex", which the zIndex property (z-index) does not read. Internet
        /// Explorer's style.setAttribute takes the property name and sets that property.
        /// </summary>
        public void setAttribute(string strAttributeName, object AttributeValue, int lFlags = 1) => Set(strAttributeName.ToLowerInvariant(), AttributeValue);
    }

    class EventObj : IHTMLEventObj
    {
        public int keyCode { get; set; }
    }
}
