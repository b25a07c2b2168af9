using mshtml;
using SHDocVw;

namespace IEWebSiteLogon.UI
{
    /// <summary>
    /// Class to build modeless HTML dialogs: a box the size of the dialog near the top right of
    /// the page, so the page stays usable around it.
    /// </summary>
    public abstract class HtmlModelessDialogBase : HtmlModelDialogBase
    {
        public HtmlModelessDialogBase(InternetExplorer ie) : base(ie) { }

        /// <summary>
        /// The size of the discovery dialog, the 652x180 box with its 18px footer.
        /// </summary>
        protected override void SetFrameStyle(IHTMLStyle style)
        {
            style.setAttribute("position", "fixed", 1);
            style.top = "10px";
            style.setAttribute("right", "10px", 1);
            style.width = "652px";
            style.height = "198px";
        }
    }
}
