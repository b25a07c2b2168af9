/*
 * Injects a bar 36 pixels tall at the top of the current IE page and removes it again. Show builds
 * a placeholder div that pushes the page down, plus an absolutely positioned wrapper that holds a
 * fixed div, which holds a blank IFRAME. It inserts the placeholder and the wrapper at the start
 * of the body. An onload handler on the frame then runs on the IEWLOForm thread, resets the frame
 * body's margins and hands its document to the subclass's OnFrameLoad. FrameDoc2 and the
 * properties built on it read that frame's document through the same thread. Hide, or Dispose when
 * the bar is shown, removes the elements by ID.
 */
using System;
using System.Windows.Forms;
using mshtml;
using SyraRia.Util;
using System.Diagnostics;
using SHDocVw;
namespace IEWebSiteLogon.UI
{
    /// <summary>
    /// Class to build top HTML bars, which is shown at the very top of web pages
    /// </summary>
    public abstract class HtmlBarBase : HtmlUIBase, IDisposable
    {
        #region Constants

        /// <summary>
        /// ID of IElement0, which is a placeholder to push down other content
        /// </summary>
        public const string HTML_ID_PLACEHOLDER = "Renvinia_Bar_PlaceHolder";
        /// <summary>
        /// ID of the IFRAME element hosting the bar content
        /// </summary>
        public const string HTML_ID_FRAME = "Renvinia_Bar_Frame";

        #endregion

        #region Constructor

        public HtmlBarBase(InternetExplorer ie) : base(ie) { }

        #endregion

        
        /// <summary>
        /// See <see cref="HtmlUIBase.Show"/>
        /// </summary>
        public override void Show()
        {
            // The placeholder stays in normal flow at the bar's height, so page content starts
            // below the overlaid bar instead of under it.
            IHTMLElement placeholder=this.IEAdapter.Doc2.createElement("div");
            placeholder.id=HTML_ID_PLACEHOLDER;
            placeholder.style.height = "36px";

            // Both wrappers get the id Name. getElementById returns the outer one because it comes
            // first in the document, so IsShown and the failure cleanup act on the whole bar.
            IHTMLElement parentFake = this.IEAdapter.Doc2.createElement("div");
            parentFake.id = Name;
            parentFake.style.width = "100%";
            parentFake.style.height = "36px";
            parentFake.style.setAttribute("position", "absolute", 1);
            parentFake.style.display = "block";
            parentFake.style.zIndex = "2147483644";
            parentFake.style.top = "0px";
            parentFake.style.left = "0px";

            // The fixed inner div keeps the bar at the top of the viewport during scrolling, while
            // the absolute outer div keeps the bar out of the page flow.
            IHTMLElement parentSolid = this.IEAdapter.Doc2.createElement("div");
            parentSolid.id = Name;
            parentSolid.style.width = "100%";
            parentSolid.style.height = "36px";
            parentSolid.style.setAttribute("position", "fixed", 1);
            parentSolid.style.display = "block";
            parentSolid.style.zIndex = "2147483644";
            parentSolid.style.top = "0px";
            parentSolid.style.left = "0px";

            IHTMLElement iframe = this.IEAdapter.Doc2.createElement("iframe");
            iframe.id = HTML_ID_FRAME;

            iframe.style.width="100%";
            iframe.style.height="36px";
            // One above the wrappers' z-index, so the frame is drawn over them.
            iframe.style.zIndex="2147483645";
            iframe.style.border="none";
            ((IHTMLFrameBase)iframe).frameBorder="no";
            ((IHTMLFrameBase2)iframe).allowTransparency=true;

            iframe.setAttribute("scrolling","no",1);
            iframe.setAttribute("src","about:blank",1);

            // The handler is attached before the frame is inserted into the page, so its first
            // load is not missed.
            HtmlEventProxy.Create("onload",
                iframe,
                (sender, e) =>
                {
                    // The frame setup runs on the IEWLOForm thread, and Invoke holds the event
                    // until it has finished.
                    IEWLOForm.Instance.Invoke((Action)(() =>
                    {
                        try
                        {
                            IHTMLDocument2 doc2 = FrameDoc2;
                            // If the frame's document is unreachable, or its body does not exist
                            // yet, setup is skipped without error.
                            if (doc2 == null)
                                return;
                            else if (doc2.body != null)
                            {
                                doc2.body.style.margin = "0px";
                                doc2.body.style.padding = "0px";
                                this.OnFrameLoad(doc2);
                            }
                        }
                        catch (Exception ex)
                        {
                            IEWLOForm.Trace(String.Format("Exception:{0}", ex.Message), LogFile.LogLevel.LogLevel_Warn);
                            try
                            {
                                // If setup fails, the whole bar is removed through its wrapper, and
                                // its placeholder with it.
                                RemoveNode((IHTMLDOMNode)this.IEAdapter.Doc3.getElementById(Name));
                                RemoveNode(HTML_ID_PLACEHOLDER);
                            }
                            catch
                            {
                            }
                        }
                    }));
                }, IEAdapter.Doc3);

            ((IHTMLDOMNode)parentSolid).appendChild((IHTMLDOMNode)iframe);
            ((IHTMLDOMNode)parentFake).appendChild((IHTMLDOMNode)parentSolid);

            try
            {
                // The placeholder goes in first, with the wrapper directly after it, both ahead of
                // the page's original first child. An empty body gets them appended in the same
                // order.
                mshtml.IHTMLDOMNode body = (mshtml.IHTMLDOMNode)this.IEAdapter.Doc2.body;

                mshtml.IHTMLDOMNode parentNode = body.firstChild;
                if (parentNode != null)
                {
                    body.insertBefore((IHTMLDOMNode)placeholder, parentNode);
                    body.insertBefore((IHTMLDOMNode)parentFake, parentNode);
                }
                else
                {
                    body.appendChild((IHTMLDOMNode)placeholder);
                    body.appendChild((IHTMLDOMNode)parentFake);
                }
            }
            catch (Exception ex)
            {
                // On failure only the placeholder is removed here.
                IEWLOForm.Trace(String.Format("Exception:{0}", ex.Message), LogFile.LogLevel.LogLevel_Warn);
                try
                {
                    RemoveNode(HTML_ID_PLACEHOLDER);
                }
                catch
                { 
                }
            }
        }

        /// <summary>
        /// See <see cref="HtmlUIBase.Hide"/>
        /// </summary>
        public override void Hide()
        {
            // Removes the placeholder, then the frame by its own ID, then the wrapper by Name.
            RemoveNode(HTML_ID_PLACEHOLDER);
            RemoveNode(HTML_ID_FRAME);
            RemoveNode(Name);
        }

        /// <summary>
        /// See <see cref="HtmlUIBase.IsShown"/>
        /// </summary>
        public override bool IsShown
        {
            get
            {
                // Shown means an element with id Name exists, whether or not the frame has loaded.
                return this.IEAdapter.Doc3.getElementById(Name) != null;
            }
        }

        /// <summary>
        /// Called when FRAME document is loaded, to add events and other content.
        /// </summary>
        /// <param name="doc2">Document 2 of FRAME</param>
        protected abstract void OnFrameLoad(IHTMLDocument2 doc2);

        #region Properties

        /// <summary>
        /// Document2 of FRAME
        /// </summary>
        public IHTMLDocument2 FrameDoc2
        {
            get
            {
                // The delegate fills this local, and Invoke waits for the delegate to finish, so
                // the value is set before it is returned.
                IHTMLDocument2 FrameDoc2 = null;       
                IEWLOForm.Instance.Invoke((Action)(() =>
                {
                    IHTMLElement element = this.IEAdapter.Doc3.getElementById(HTML_ID_FRAME);
                    if (element == null)
                        return;
                    IHTMLFrameBase2 frame = element as IHTMLFrameBase2;
                    if (frame == null)
                        return;
                    // Stays null when the frame element is missing or is not a frame; otherwise it
                    // holds what CrossFrameIE returns for the frame's window.
                    FrameDoc2 = CrossFrameIE.GetDocumentFromWindow(frame.contentWindow);
                }));
                return FrameDoc2;
            }
        }

        /// <summary>
        /// Document3 of FRAME
        /// </summary>
        public IHTMLDocument3 FrameDoc3
        {
            get
            {
                IHTMLDocument2 doc2 = FrameDoc2;
                if (doc2 == null)
                    return null;
                // Null when there is no frame document, or when that document does not implement
                // IHTMLDocument3.
                return doc2 as IHTMLDocument3;
            }
        }

        public bool FrameAvailable
        {
            get
            {
                IHTMLDocument2 doc2 = null;
                try
                {
                    // Only an InvalidCastException counts as unavailable; any other exception
                    // propagates to the caller.
                    doc2 = FrameDoc2;
                }
                catch (InvalidCastException)
                {
                } 
                return doc2 != null;
            }
        }

        #endregion

        public void Dispose()
        {
            // Hiding only when shown keeps Dispose from touching a page that never had the bar.
            if (IsShown)
                Hide();
        }
    }
}
