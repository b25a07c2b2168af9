using System;
using mshtml;
using SHDocVw;
using SyraRia.Util;

namespace IEWebSiteLogon.UI
{
    /// <summary>
    /// Class to build modal HTML dialogs: an IFRAME lying over the whole page, filled by
    /// OnFrameLoad. Its id is the dialog's own, so a bar and a dialog can stand on one page.
    /// </summary>
    public abstract class HtmlModelDialogBase : HtmlUIBase
    {
        public HtmlModelDialogBase(InternetExplorer ie) : base(ie) { }

        /// <summary>
        /// ID of the IFRAME element hosting the dialog content
        /// </summary>
        protected string FrameID
        {
            get
            {
                return Name + "_Frame";
            }
        }

        /// <summary>
        /// Places the IFRAME: over the whole page for a modal dialog.
        /// </summary>
        protected virtual void SetFrameStyle(IHTMLStyle style)
        {
            style.setAttribute("position", "fixed", 1);
            style.top = "0px";
            style.left = "0px";
            style.width = "100%";
            style.height = "100%";
        }

        /// <summary>
        /// See <see cref="HtmlUIBase.Show"/>
        /// </summary>
        public override void Show()
        {
            IHTMLElement iframe = this.IEAdapter.Doc2.createElement("iframe");
            iframe.id = FrameID;
            SetFrameStyle(iframe.style);
            iframe.style.display = "block";
            iframe.style.zIndex = "2147483646";
            iframe.style.border = "none";
            ((IHTMLFrameBase)iframe).frameBorder = "no";
            ((IHTMLFrameBase2)iframe).allowTransparency = true;
            iframe.setAttribute("scrolling", "no", 1);
            iframe.setAttribute("src", "about:blank", 1);

            // As in HtmlBarBase, the dialog is built on IEWLOForm's thread when the frame loads.
            HtmlEventProxy.Create("onload",
                iframe,
                (sender, e) =>
                {
                    IEWLOForm.Instance.Invoke((Action)(() =>
                    {
                        try
                        {
                            IHTMLDocument2 doc2 = FrameDoc2;
                            if (doc2 != null && doc2.body != null)
                            {
                                this.OnFrameLoad(doc2);
                            }
                        }
                        catch (Exception ex)
                        {
                            IEWLOForm.Trace(String.Format("Exception:{0}", ex.Message), LogFile.LogLevel.LogLevel_Warn);
                            Hide();
                        }
                    }));
                }, IEAdapter.Doc3);

            ((IHTMLDOMNode)this.IEAdapter.Doc2.body).appendChild((IHTMLDOMNode)iframe);
        }

        /// <summary>
        /// See <see cref="HtmlUIBase.Hide"/>
        /// </summary>
        public override void Hide()
        {
            RemoveNode(FrameID);
        }

        /// <summary>
        /// See <see cref="HtmlUIBase.IsShown"/>
        /// </summary>
        public override bool IsShown
        {
            get
            {
                return this.IEAdapter.Doc3.getElementById(FrameID) != null;
            }
        }

        /// <summary>
        /// Called when FRAME document is loaded, to add events and other content.
        /// </summary>
        protected abstract void OnFrameLoad(IHTMLDocument2 doc2);

        /// <summary>
        /// Document2 of FRAME, looked up on IEWLOForm's thread; null when the frame is missing.
        /// </summary>
        public IHTMLDocument2 FrameDoc2
        {
            get
            {
                IHTMLDocument2 frameDoc2 = null;
                IEWLOForm.Instance.Invoke((Action)(() =>
                {
                    IHTMLFrameBase2 frame = this.IEAdapter.Doc3.getElementById(FrameID) as IHTMLFrameBase2;
                    if (frame != null)
                        frameDoc2 = CrossFrameIE.GetDocumentFromWindow(frame.contentWindow);
                }));
                return frameDoc2;
            }
        }

        /// <summary>
        /// Document3 of FRAME
        /// </summary>
        public IHTMLDocument3 FrameDoc3
        {
            get
            {
                return FrameDoc2 as IHTMLDocument3;
            }
        }
    }
}
