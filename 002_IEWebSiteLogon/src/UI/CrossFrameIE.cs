using System;
using mshtml;
using SHDocVw;

namespace IEWebSiteLogon.UI
{
    /// <summary>
    /// Gets a frame window's document. Where IE refuses the cross-frame access, the frame's
    /// browser is asked for through its service provider and its document is used instead.
    /// </summary>
    public static class CrossFrameIE
    {
        private static Guid IID_IWebBrowserApp = new Guid("0002DF05-0000-0000-C000-000000000046");
        private static Guid IID_IWebBrowser2 = new Guid("D30C1661-CDAF-11D0-8A3E-00C04FC9E26E");

        public static IHTMLDocument2 GetDocumentFromWindow(IHTMLWindow2 htmlWindow)
        {
            if (htmlWindow == null)
                return null;

            try
            {
                return htmlWindow.document;
            }
            catch (UnauthorizedAccessException)
            {
            }

            IServiceProvider serviceProvider = htmlWindow as IServiceProvider;
            if (serviceProvider == null)
                return null;

            object browser = null;
            serviceProvider.QueryService(ref IID_IWebBrowserApp, ref IID_IWebBrowser2, out browser);
            IWebBrowser2 webBrowser = browser as IWebBrowser2;
            if (webBrowser == null)
                return null;

            return webBrowser.Document as IHTMLDocument2;
        }
    }
}
