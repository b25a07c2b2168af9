/*
 * Wraps an InternetExplorer instance and exposes its current document through several MSHTML
 * interface views; each view is null when the browser is null or the document lacks that
 * interface. It also turns ready-state changes into one OnDocumentComplete call per load. The
 * DownloadComplete handler records any state that is not complete, and each Tick compares that
 * record with the live ReadyState.
 */
using SHDocVw;
using mshtml;


namespace IEWebSiteLogon
{
    public class IEAdapter : ITickable
    {
        public InternetExplorer IE { get; protected set; }

        public IEAdapter(InternetExplorer ie)
        {
            IE = ie;
            IE.DownloadComplete += ie_DownloadComplete;
        }

        public HTMLDocument Document
        {
            get
            {
                if (IE == null)
                    return null;

                return IE.Document as HTMLDocument;
            }
        }

        public IHTMLDocument Doc
        {
            get
            {
                if (IE == null)
                    return null;

                return IE.Document as IHTMLDocument;
            }
        }

        public IHTMLDocument2 Doc2
        {
            get
            {
                if (IE == null)
                    return null;

                return IE.Document as IHTMLDocument2;
            }
        }

        public IHTMLDocument3 Doc3
        {
            get
            {
                if (IE == null)
                    return null;

                return IE.Document as IHTMLDocument3;
            }
        }

		/// <summary>
		/// Last state seen by the adapter; it starts uninitialized so the first Tick that sees a
		/// complete browser fires the callback.
		/// </summary>
		tagREADYSTATE readyState = tagREADYSTATE.READYSTATE_UNINITIALIZED;

		/// <summary>
		/// Only non-complete states are stored, which re-arms Tick for the next load; a complete
		/// state is left for Tick to detect.
		/// </summary>
		private void ie_DownloadComplete()
		{
			if (IE.ReadyState != tagREADYSTATE.READYSTATE_COMPLETE)
				readyState = IE.ReadyState;
		}

        protected virtual void OnDocumentComplete(InternetExplorer ie, string url)
        {
            //handled on Tick
        }

		public void Tick()
		{
			// Fires only on the transition from a recorded non-complete state to a live complete
			// one, so repeated Ticks after a load do nothing.
			if (readyState != tagREADYSTATE.READYSTATE_COMPLETE
				&& IE.ReadyState == tagREADYSTATE.READYSTATE_COMPLETE)
			{
				readyState = IE.ReadyState;
				OnDocumentComplete(IE, IE.LocationURL);
			}
		}
    }
}
