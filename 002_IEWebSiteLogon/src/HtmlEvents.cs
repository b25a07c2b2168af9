/*
 * Lets managed delegates receive MSHTML DOM events by giving the element an object that COM treats
 * as a dispatch interface. Create or CreateWithArgs wraps one delegate in a proxy and attaches it
 * to the element under the given event name. When the event fires, COM calls IReflect.InvokeMember
 * with the default member name. That call wraps the event object in MyEventArgs, runs the delegate
 * with the proxy as sender, and returns the negated Cancel flag to the browser. The other IReflect
 * members forward to the proxy's own Type, and Detach or Dispose removes the handler once.
 */
using System;
using mshtml;
using System.Reflection;
using System.Globalization;

namespace IEWebSiteLogon
{
    /// <summary>
    /// 消息事件
    /// </summary>
    public class MyEventArgs : EventArgs
    {
        /// <summary>
        /// 是否继续传递消息
        /// </summary>
        public bool Cancel { get; set; }

        /// <summary>
        /// 事件对象
        /// </summary>
        public IHTMLEventObj Event { get; set; }
    }


    /// <summary>
    ///  HTML事件
    /// </summary>
    public class HtmlEventProxy : IDisposable, IReflect
    {
        /// <summary>
        /// Only one of this and argsEventHandler is set, depending on which constructor built the
        /// proxy; InvokeMember tries this one first.
        /// </summary>
        EventHandler eventHandler;

        EventHandler<MyEventArgs> argsEventHandler;

        /// <summary>
        /// Both constructors set this to the proxy itself, so handlers receive the proxy, with its
        /// HTMLElement and HTMLDocuemnt, as sender.
        /// </summary>
        object sender;
        /// <summary>
        /// Every IReflect member forwards here, so the lookups COM makes by name are answered from
        /// HtmlEventProxy's own members.
        /// </summary>
        Type typeIReflectImplementation;

        /// <summary>
        /// Detach clears this, and a null value here is what makes any later Detach do nothing.
        /// </summary>
        IHTMLElement2 htmlElement;

        IHTMLDocument3 doc;

        /// <summary>
        /// Detach must pass detachEvent the same name that attachEvent received, e.g. "onload".
        /// </summary>
        string eventName;

        private HtmlEventProxy(string eventName, 
            IHTMLElement2 htmlElement, 
            EventHandler eventHandler,
            IHTMLDocument3 doc)
        {
            this.eventName = eventName;
            this.htmlElement = htmlElement;
            this.sender = this;
            this.doc = doc;
            this.eventHandler = eventHandler;
            typeIReflectImplementation = typeof(HtmlEventProxy);
        }

        private HtmlEventProxy(string eventName, IHTMLElement2 htmlElement, 
            EventHandler<MyEventArgs> eventHandler, IHTMLDocument3 doc)
        {
            this.eventName = eventName;
            this.htmlElement = htmlElement;
            this.sender = this;
            this.doc = doc;
            this.argsEventHandler = eventHandler;
            typeIReflectImplementation = typeof(HtmlEventProxy);
        }

        /// <summary>
        /// The casts throw if the objects lack the MSHTML interfaces. The proxy is attached before
        /// it is returned, so the handler is live as soon as the caller holds it.
        /// </summary>
        public static HtmlEventProxy Create(string eventName, 
            object htmlElement, EventHandler eventHandler, object doc)
        {
            IHTMLElement2 element = (IHTMLElement2)htmlElement;
            
            HtmlEventProxy eventProxy = new HtmlEventProxy(eventName, element, eventHandler, (IHTMLDocument3)doc);
            element.attachEvent(eventName, eventProxy);
            return eventProxy;
        }

        /// <summary>
        /// Same steps as Create, but the handler is typed on MyEventArgs, so it can read Event and
        /// set Cancel without casting.
        /// </summary>
        public static HtmlEventProxy CreateWithArgs(string eventName, 
            object htmlElement, EventHandler<MyEventArgs> eventHandler, object doc)
        {
            IHTMLElement2 element = (IHTMLElement2)htmlElement;
            HtmlEventProxy eventProxy = new HtmlEventProxy(eventName, element, eventHandler, (IHTMLDocument3)doc);
            element.attachEvent(eventName, eventProxy);
            return eventProxy;
        }

        /// <summary>
        /// The lock keeps two concurrent calls from both detaching. Nulling htmlElement makes
        /// repeated calls, including Dispose, a no-op.
        /// </summary>
        public void Detach()
        {
            lock (this)
            {
                if (htmlElement != null)
                {
                    var element = htmlElement;
                    element.detachEvent(eventName, this);
                    htmlElement = null;
                }
            }
        }

        public IHTMLElement2 HTMLElement
        {
            get
            {
                return htmlElement;
            }
        }

        public IHTMLDocument3 HTMLDocuemnt
        {
            get
            {
                return doc;
            }
        }

        FieldInfo IReflect.GetField(string name, BindingFlags bindingAttr)
        {
            return typeIReflectImplementation.GetField(name, bindingAttr);
        }

        FieldInfo[] IReflect.GetFields(BindingFlags bindingAttr)
        {
            return typeIReflectImplementation.GetFields(bindingAttr);
        }

        MemberInfo[] IReflect.GetMember(string name, BindingFlags bindingAttr)
        {
            return typeIReflectImplementation.GetMember(name, bindingAttr);
        }

        MemberInfo[] IReflect.GetMembers(BindingFlags bindingAttr)
        {
            return typeIReflectImplementation.GetMembers(bindingAttr);
        }

        MethodInfo IReflect.GetMethod(string name, BindingFlags bindingAttr)
        {
            return typeIReflectImplementation.GetMethod(name, bindingAttr);
        }

        MethodInfo IReflect.GetMethod(string name, BindingFlags bindingAttr,
            Binder binder, Type[] types, ParameterModifier[] modifiers)
        {
            return typeIReflectImplementation.GetMethod(name, bindingAttr, 
                binder, types, modifiers);
        }

        MethodInfo[] IReflect.GetMethods(BindingFlags bindingAttr)
        {
            return typeIReflectImplementation.GetMethods(bindingAttr);
        }

        PropertyInfo[] IReflect.GetProperties(BindingFlags bindingAttr)
        {
            return typeIReflectImplementation.GetProperties(bindingAttr);
        }

        PropertyInfo IReflect.GetProperty(string name, BindingFlags bindingAttr)
        {
            return typeIReflectImplementation.GetProperty(name, bindingAttr);
        }

        PropertyInfo IReflect.GetProperty(string name, BindingFlags bindingAttr,
            Binder binder, Type returnType, Type[] types, ParameterModifier[] modifiers)
        {
            return typeIReflectImplementation.GetProperty(name, bindingAttr,
                binder, returnType, types, modifiers);
        }

        object IReflect.InvokeMember(string name, BindingFlags invokeAttr, Binder binder,
            object target, object[] args, ParameterModifier[] modifiers,
            CultureInfo culture, string[] namedParameters)
        {
            // COM calls an IDispatch object's default member under this name when the attached
            // event fires. Any other member name returns null without running a handler.
            if (name == "[DISPID=0]")
            {
                if (eventHandler != null)
                {
                    MyEventArgs arg = new MyEventArgs();
                    // args[0] is the event object MSHTML passes; if it is not an IHTMLEventObj,
                    // Event stays null.
                    arg.Event = args[0] as IHTMLEventObj;
                    eventHandler(sender, arg);
                    // This becomes the event's return value: true unless the handler set Cancel,
                    // so Cancel = true yields false. A plain EventHandler can set it only by
                    // casting e to MyEventArgs.
                    return !arg.Cancel;
                }
                else if (argsEventHandler != null)
                {
                    MyEventArgs arg = new MyEventArgs();
                    arg.Event = args[0] as IHTMLEventObj;
                    argsEventHandler(sender, arg);
                    return !arg.Cancel;
                }
            }
            return null;
        }

        Type IReflect.UnderlyingSystemType
        {
            get
            {
                return typeIReflectImplementation.UnderlyingSystemType;
            }
        }

        public void Dispose()
        {
            this.Detach();
        }
    }
}
