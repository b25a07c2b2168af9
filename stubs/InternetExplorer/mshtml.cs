// Stands in for Internet Explorer's HTML object model (mshtml): the interfaces the program uses.
using System.Collections;

namespace mshtml
{
    public interface IHTMLDocument { }

    public interface IHTMLDocument2 : IHTMLDocument
    {
        string url { get; set; }
        IHTMLElementCollection forms { get; }
        IHTMLElementCollection all { get; }
        IHTMLElement body { get; }
        IHTMLElement createElement(string eTag);
    }

    public interface IHTMLDocument3
    {
        IHTMLElement getElementById(string v);
        IHTMLElementCollection getElementsByTagName(string v);
        IHTMLElementCollection getElementsByName(string v);
    }

    public interface IHTMLDocument4
    {
        IHTMLEventObj createEventObject();
    }

    public interface HTMLDocument : IHTMLDocument2, IHTMLDocument3, IHTMLDocument4 { }

    /// <summary>
    /// This stub declares only enumeration; the real mshtml IHTMLElementCollection also has length
    /// and item().
    /// </summary>
    public interface IHTMLElementCollection : IEnumerable { }

    public interface IHTMLElement
    {
        string id { get; set; }
        IHTMLStyle style { get; }
        string innerHTML { get; set; }
        string outerHTML { get; }
        string innerText { get; set; }
        string tagName { get; }
        string className { get; set; }
        void click();
        object getAttribute(string strAttributeName, int lFlags = 0);
        void setAttribute(string strAttributeName, object AttributeValue, int lFlags = 1);
    }

    public interface IHTMLElement2
    {
        IHTMLElementCollection getElementsByTagName(string v);
        bool attachEvent(string @event, object pdisp);
        void detachEvent(string @event, object pdisp);
    }

    public interface IHTMLElement3
    {
        bool fireEvent(string bstrEventName, ref object pvarEventObject);
    }

    public interface IHTMLDOMNode
    {
        IHTMLDOMNode parentNode { get; }
        IHTMLDOMNode firstChild { get; }
        IHTMLDOMNode appendChild(IHTMLDOMNode newChild);
        IHTMLDOMNode insertBefore(IHTMLDOMNode newChild, object refChild);
        IHTMLDOMNode removeChild(IHTMLDOMNode oldChild);
    }

    public interface IHTMLInputElement
    {
        string value { get; set; }
        string type { get; }
        string name { get; }
        bool readOnly { get; }
        bool @checked { get; set; }
    }

    public interface IHTMLButtonElement
    {
        string type { get; }
    }

    public interface IHTMLFormElement : IHTMLElement
    {
        string name { get; }
        object elements { get; }
        void submit();
    }

    public interface IHTMLSelectElement
    {
        int selectedIndex { get; set; }
        string value { get; set; }
    }

    public interface IHTMLScriptElement
    {
        string type { get; set; }
        string text { get; set; }
        string src { get; set; }
    }

    public interface HTMLHeadElement : IHTMLDOMNode { }

    public interface IHTMLFrameBase
    {
        string frameBorder { get; set; }
    }

    public interface IHTMLFrameBase2
    {
        IHTMLWindow2 contentWindow { get; }
        bool allowTransparency { get; set; }
    }

    public interface IHTMLWindow2
    {
        IHTMLDocument2 document { get; }
    }

    public interface IHTMLStyle
    {
        string display { get; set; }
        object width { get; set; }
        object height { get; set; }
        object zIndex { get; set; }
        object top { get; set; }
        object left { get; set; }
        string border { get; set; }
        string margin { get; set; }
        string padding { get; set; }
        void setAttribute(string strAttributeName, object AttributeValue, int lFlags = 1);
    }

    public interface IHTMLEventObj
    {
        int keyCode { get; set; }
    }
}
