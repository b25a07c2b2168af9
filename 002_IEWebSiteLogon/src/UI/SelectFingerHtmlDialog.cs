/*
 * Builds a finger-picker dialog as HTML inside an Internet Explorer frame and reports which finger
 * the user clicks. When the frame loads, OnFrameLoad replaces the body with markup from GetHtml.
 * That markup holds a dimming overlay, a title bar with a close glyph, and ten transparent anchors
 * laid over a hands picture. The code then looks each element up by id and binds its onclick
 * through HtmlEventProxy. A click on the close glyph raises Closed, and a click on a finger anchor
 * raises SelectFinger with a BioLayerAdapter.FingerType, so the id constants tie the markup, the
 * handler binding and the id-to-finger mapping together.
 */
using System;
using System.Text;
using mshtml;
using SHDocVw;

namespace IEWebSiteLogon.UI {
    /// <summary>
    /// Dialog shown over the page in the frame that the base class supplies; callers subscribe to
    /// Closed and SelectFinger to learn the user's choice.
    /// </summary>
    public class SelectFingerHtmlDialog : HtmlModelDialogBase {
        #region Const string
        /// <summary>
        /// Element ids written into the generated HTML and looked up again after it is parsed;
        /// renaming one changes the markup, the binding in OnFrameLoad and the match in
        /// OnSelectFinger together.
        /// </summary>
        public const string HTML_ID_OVERLAY = "Renvinia_Overlay";
        public const string HTML_ID_BUTTON_CLOSE = "Renvinia_SelectFingerDialog_CLOSE";
        public const string HTML_ID_LEFT_PinkyFinger = "Renvinia_Left_PinkyFinger";
        public const string HTML_ID_LEFT_RingFinger = "Renvinia_Left_RingFinger";
        public const string HTML_ID_LEFT_MiddleFinger = "Renvinia_Left_MiddleFinger";
        public const string HTML_ID_LEFT_IndexFinger = "Renvinia_Left_IndexFinger";
        public const string HTML_ID_LEFT_ThumbFinger = "Renvinia_Left_ThumbFinger";
        public const string HTML_ID_RIGHT_ThumbFinger = "Renvinia_Right_ThumbFinger";
        public const string HTML_ID_RIGHT_IndexFinger = "Renvinia_Right_IndexFinger";
        public const string HTML_ID_RIGHT_MiddleFinger = "Renvinia_Right_MiddleFinger";
        public const string HTML_ID_RIGHT_RingFinger = "Renvinia_Right_RingFinger";
        public const string HTML_ID_RIGHT_PinkyFinger = "Renvinia_Right_PinkyFinger";
        #endregion
        #region Event handlers
        /// <summary>
        /// Raised when the close glyph is clicked; the event args carry the IE instance from
        /// IEAdapter.
        /// </summary>
        public event EventHandler<HtmlUIEventArgs> Closed;
        protected void OnClosed(HtmlUIEventArgs e) {
            if( Closed != null ) {
                this.Closed(this, e);
            }
        }
        /// <summary>
        /// Adapter with the plain EventHandler signature that HtmlEventProxy accepts; it wraps the
        /// browser instance into HtmlUIEventArgs before raising Closed.
        /// </summary>
        private void OnClosed(object sender, EventArgs e) {
            OnClosed(new HtmlUIEventArgs(this.IEAdapter.IE));
        }
        public event EventHandler<SelectFingerEventArgs> SelectFinger;
        protected void OnSelectFinger(SelectFingerEventArgs e) {
            if( SelectFinger != null ) {
                this.SelectFinger(this, e);
            }
        }
        /// <summary>
        /// Shared onclick handler for all ten finger anchors; it tells them apart by the id of the
        /// element the proxy reports.
        /// </summary>
        private void OnSelectFinger(object sender, EventArgs e) {
            HtmlEventProxy proxy = sender as HtmlEventProxy;
            // Returns quietly when the sender is not an HtmlEventProxy or carries no element, so
            // no SelectFinger event is raised in those cases.
            if( proxy == null )
                return;
            IHTMLElement element = (IHTMLElement)proxy.HTMLElement;
            if( element == null )
                return;
            String id = element.id;
            // Starts at FINGER_NONE, so an id matching none of the ten constants still raises
            // SelectFinger, but with FINGER_NONE. For example, id Left_IndexFinger (with the
            // shared prefix) yields FINGER_LEFT_INDEX.
            BioLayerAdapter.FingerType type = BioLayerAdapter.FingerType.FINGER_NONE;
            if( id.Equals(HTML_ID_LEFT_PinkyFinger) == true ) {
                type = BioLayerAdapter.FingerType.FINGER_LEFT_PINKY;
            } else if( id.Equals(HTML_ID_LEFT_RingFinger) == true ) {
                type = BioLayerAdapter.FingerType.FINGER_LEFT_RING;
            } else if( id.Equals(HTML_ID_LEFT_MiddleFinger) == true ) {
                type = BioLayerAdapter.FingerType.FINGER_LEFT_MIDDLE;
            } else if( id.Equals(HTML_ID_LEFT_IndexFinger) == true ) {
                type = BioLayerAdapter.FingerType.FINGER_LEFT_INDEX;
            } else if( id.Equals(HTML_ID_LEFT_ThumbFinger) == true ) {
                type = BioLayerAdapter.FingerType.FINGER_LEFT_THUMB;
            } else if( id.Equals(HTML_ID_RIGHT_ThumbFinger) == true ) {
                type = BioLayerAdapter.FingerType.FINGER_RIGHT_THUMB;
            } else if( id.Equals(HTML_ID_RIGHT_IndexFinger) == true ) {
                type = BioLayerAdapter.FingerType.FINGER_RIGHT_INDEX;
            } else if( id.Equals(HTML_ID_RIGHT_MiddleFinger) == true ) {
                type = BioLayerAdapter.FingerType.FINGER_RIGHT_MIDDLE;
            } else if( id.Equals(HTML_ID_RIGHT_RingFinger) == true ) {
                type = BioLayerAdapter.FingerType.FINGER_RIGHT_RING;
            } else if( id.Equals(HTML_ID_RIGHT_PinkyFinger) == true ) {
                type = BioLayerAdapter.FingerType.FINGER_RIGHT_PINKY;
            }
            OnSelectFinger(new SelectFingerEventArgs(this.IEAdapter.IE,type));
        }
        #endregion

        public SelectFingerHtmlDialog(InternetExplorer ie)
            : base(ie) {
        }

        #region Overrides
        /// <summary>
        /// Produces the complete dialog markup as one string; OnFrameLoad assigns it to the body's
        /// innerHTML.
        /// </summary>
        private String GetHtml() {
            StringBuilder sb = new StringBuilder();

            // Full-size black layer at 50% opacity, given through the IE filter, -moz-opacity and
            // standard opacity forms. Its z-index is one below the dialog container, whose
            // 2147483647 is the largest 32-bit int, so the dialog paints above the overlay. No
            // click handler is bound to the overlay.
            sb.AppendFormat("<div id=\"{0}\" style=\"z-index:2147483646;position:absolute;left:0px;top:0px;display:block;filter:alpha(opacity=50);-moz-opacity:0.5;opacity:0.5;width:100%;height:100%;background-color:#000;\"></div>",HTML_ID_OVERLAY);
            sb.AppendFormat("<div style=\"z-index:2147483647;position:absolute;top:0px;left:0px;width:100%;height:100%;text-align:center;\">");
            sb.AppendFormat("   <div style=\"position:static;width:680px;border:2px solid #666;margin:100px auto 0px auto;padding:0px;background-color:#000;text-align:left;\">");
            sb.AppendFormat("       <div style=\"height:30px;line-height:30px;color:#777;font-family:Arial;font-size:16px;font-weight:bold;\">");
            // The × span carries the close id, and OnFrameLoad binds OnClosed to it.
            sb.AppendFormat("           <div style=\"height:30px;line-height:30px;padding:0px 10px;border-bottom:2px solid #666;color:#FFF;font-family:Arial;font-size:16px;font-weight:bold;text-align:left;\"><span style=\"float:left;width:600px;\">IXVEVO SimplePass</span><span id=\"{0}\" style=\"font-size:22px;float:right;cursor:pointer;margin-top:1px;width:12px;\">×</span></div>", HTML_ID_BUTTON_CLOSE);
            sb.AppendFormat("       </div>");
            sb.AppendFormat("       <div style=\"padding:20px;\">");
            sb.AppendFormat("           <div style=\"float:left;width:250px;height:250px;\"><div style=\"border:2px solid #666;padding:20px 15px;margin-top:25px;font-size:14px;line-height:16px;color:#FFF;min-height:150px;\">Click on the finger you would like to set up.</div></div>");
            // Box holding the hands picture as a background, with the finger hot spots floated
            // across it. The ten anchors are 26px wide each (260px), and their left margins add to
            // 89px, which totals 349px and fits in the 350px width.
            sb.AppendFormat("           <div style=\"float:right;width:350px;height:250px;color:#777;position:relative;background-image:url('{0}'); background-repeat:no-repeat;\">", UIResource.FromDataToSrc(uiRes.Hands));
            // Each anchor links to javascript:void(0) so a click does not navigate, and outline:0
            // hides the focus rectangle. The heights and top margins place each hot spot over one
            // finger, and the right hand mirrors the left: pinky 100px high at 45px down, thumb
            // 50px high at 122px down.
            sb.AppendFormat("               <a id=\"{0}\" href=\"javascript:void(0);\" style=\"outline:0;float:left;display:block;width:26px;height:100px;margin-top:45px;\"></a>", HTML_ID_LEFT_PinkyFinger);
            sb.AppendFormat("               <a id=\"{0}\" href=\"javascript:void(0);\" style=\"outline:0;float:left;display:block;margin-left:4px;width:26px;height:120px;margin-top:10px;\"></a>", HTML_ID_LEFT_RingFinger);
            sb.AppendFormat("               <a id=\"{0}\" href=\"javascript:void(0);\" style=\"outline:0;float:left;display:block;margin-left:5px;width:26px;height:130px;margin-top:0px;\"></a>", HTML_ID_LEFT_MiddleFinger);
            sb.AppendFormat("               <a id=\"{0}\" href=\"javascript:void(0);\" style=\"outline:0;float:left;display:block;margin-left:5px;width:26px;height:120px;margin-top:28px;\"></a>", HTML_ID_LEFT_IndexFinger);
            // The wider 28px margins before the left thumb and the right index open the gaps
            // around the two thumbs.
            sb.AppendFormat("               <a id=\"{0}\" href=\"javascript:void(0);\" style=\"outline:0;float:left;display:block;margin-left:28px;width:26px;height:50px;margin-top:122px;\"></a>", HTML_ID_LEFT_ThumbFinger);
            sb.AppendFormat("               <a id=\"{0}\" href=\"javascript:void(0);\" style=\"outline:0;float:left;display:block;margin-left:5px;width:26px;height:50px;margin-top:122px;\"></a>", HTML_ID_RIGHT_ThumbFinger);
            sb.AppendFormat("               <a id=\"{0}\" href=\"javascript:void(0);\" style=\"outline:0;float:left;display:block;margin-left:28px;width:26px;height:120px;margin-top:28px;\"></a>", HTML_ID_RIGHT_IndexFinger);
            sb.AppendFormat("               <a id=\"{0}\" href=\"javascript:void(0);\" style=\"outline:0;float:left;display:block;margin-left:5px;width:26px;height:130px;margin-top:0px;\"></a>", HTML_ID_RIGHT_MiddleFinger);
            sb.AppendFormat("               <a id=\"{0}\" href=\"javascript:void(0);\" style=\"outline:0;float:left;display:block;margin-left:5px;width:26px;height:120px;margin-top:10px;\"></a>", HTML_ID_RIGHT_RingFinger);
            sb.AppendFormat("               <a id=\"{0}\" href=\"javascript:void(0);\" style=\"outline:0;float:left;display:block;margin-left:4px;width:26px;height:100px;margin-top:45px;\"></a>", HTML_ID_RIGHT_PinkyFinger);
            sb.AppendFormat("               <style type=\"text/css\">");
            // Builds one selector list naming all ten anchors, so hovering any finger shows the
            // triangle image over it.
            sb.AppendFormat("                   #{0}:hover,#{1}:hover,#{2}:hover,#{3}:hover,#{4}:hover", HTML_ID_LEFT_PinkyFinger, HTML_ID_LEFT_RingFinger, HTML_ID_LEFT_MiddleFinger, HTML_ID_LEFT_IndexFinger, HTML_ID_LEFT_ThumbFinger);
            sb.AppendFormat("                   ,#{0}:hover,#{1}:hover,#{2}:hover,#{3}:hover,#{4}:hover", HTML_ID_RIGHT_PinkyFinger, HTML_ID_RIGHT_RingFinger, HTML_ID_RIGHT_MiddleFinger, HTML_ID_RIGHT_IndexFinger, HTML_ID_RIGHT_ThumbFinger);
            // Append rather than AppendFormat, because a lone brace in a format string is parsed
            // as a placeholder and throws; literal braces would otherwise need doubling.
            sb.Append("                       {");
            sb.AppendFormat("                       background-image:url('{0}');background-repeat:no-repeat;", UIResource.FromDataToSrc(uiRes.Trangle));
            sb.Append("                       }");
            sb.AppendFormat("               </style>");
            sb.AppendFormat("           </div>");
            sb.AppendFormat("           <div style=\"clear:both;\"></div>");
            sb.AppendFormat("       </div>");
            sb.AppendFormat("   </div>");
            sb.AppendFormat("</div>");
            return sb.ToString();
        }
        public override String Name {
            get {
                // don't change this. 
                return "Renvinia_SelectFingerDialog";
            }
        }
        /// <summary>
        /// Runs with the frame's loaded document. The markup must be assigned before the
        /// getElementById calls, since the elements only exist after innerHTML is parsed.
        /// </summary>
        protected override void OnFrameLoad(mshtml.IHTMLDocument2 doc2) {
            // Clearing the body's margin and padding lets the overlay and container, positioned at
            // left 0 and top 0 with 100% size, cover the whole frame.
            doc2.body.style.margin = "0px";
            doc2.body.style.padding = "0px";
            doc2.body.innerHTML = GetHtml();

            // event handler
            IHTMLDocument3 doc3 = (IHTMLDocument3)doc2;
            Object obj = doc3.getElementById(HTML_ID_BUTTON_CLOSE);
            // Each lookup is null-checked, so a missing element is skipped without binding and the
            // rest are still wired.
            if( obj != null ) {
                HtmlEventProxy.Create("onclick", obj, new EventHandler(this.OnClosed), doc3);
            }

            // All ten finger anchors share OnSelectFinger; adding a finger means adding its id
            // here, in GetHtml and in the mapping in OnSelectFinger.
            obj = doc3.getElementById(HTML_ID_LEFT_PinkyFinger);
            if( obj != null ) {
                HtmlEventProxy.Create("onclick", obj, new EventHandler(this.OnSelectFinger), doc3);
            }

            obj = doc3.getElementById(HTML_ID_LEFT_RingFinger);
            if( obj != null ) {
                HtmlEventProxy.Create("onclick", obj, new EventHandler(this.OnSelectFinger), doc3);
            }

            obj = doc3.getElementById(HTML_ID_LEFT_MiddleFinger);
            if( obj != null ) {
                HtmlEventProxy.Create("onclick", obj, new EventHandler(this.OnSelectFinger), doc3);
            }

            obj = doc3.getElementById(HTML_ID_LEFT_IndexFinger);
            if( obj != null ) {
                HtmlEventProxy.Create("onclick", obj, new EventHandler(this.OnSelectFinger), doc3);
            }

            obj = doc3.getElementById(HTML_ID_LEFT_ThumbFinger);
            if( obj != null ) {
                HtmlEventProxy.Create("onclick", obj, new EventHandler(this.OnSelectFinger), doc3);
            }

            obj = doc3.getElementById(HTML_ID_RIGHT_ThumbFinger);
            if( obj != null ) {
                HtmlEventProxy.Create("onclick", obj, new EventHandler(this.OnSelectFinger), doc3);
            }

            obj = doc3.getElementById(HTML_ID_RIGHT_IndexFinger);
            if( obj != null ) {
                HtmlEventProxy.Create("onclick", obj, new EventHandler(this.OnSelectFinger), doc3);
            }

            obj = doc3.getElementById(HTML_ID_RIGHT_MiddleFinger);
            if( obj != null ) {
                HtmlEventProxy.Create("onclick", obj, new EventHandler(this.OnSelectFinger), doc3);
            }

            obj = doc3.getElementById(HTML_ID_RIGHT_RingFinger);
            if( obj != null ) {
                HtmlEventProxy.Create("onclick", obj, new EventHandler(this.OnSelectFinger), doc3);
            }

            // Last binding; once this returns, every element that was found has its onclick routed
            // to the dialog's events.
            obj = doc3.getElementById(HTML_ID_RIGHT_PinkyFinger);
            if( obj != null ) {
                HtmlEventProxy.Create("onclick", obj, new EventHandler(this.OnSelectFinger), doc3);
            }
        }
        #endregion

    }
}
