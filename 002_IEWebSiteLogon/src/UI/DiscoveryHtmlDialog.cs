/*
 * Shows a modeless HTML dialog inside a frame and passes clicks in it to C# events. When the frame
 * loads, OnFrameLoad replaces the body with markup from GetHtml. It then wires the close span, the
 * get-started link and the delay select to private handlers through HtmlEventProxy, and each
 * handler raises a public event carrying the adapter's browser. A script run after wiring copies
 * the chosen delay option's text into a label div, because the real select is drawn fully
 * transparent on top of that label. GetHtml builds a mirrored layout when HtmlUIBase.IsRTL is set.
 */
using System;
using System.Text;
using mshtml;
using SHDocVw;
using System.IO;
using System.Windows.Forms;


namespace IEWebSiteLogon.UI
{
	public class DiscoveryHtmlDialog : HtmlModelessDialogBase
	{
		/// <summary>
		/// These IDs are shared by the markup in GetHtml, the lookups in OnFrameLoad, the injected
		/// script and the style rules, so a renamed ID must change in all four places.
		/// </summary>
		public const string HTML_ID_OVERLAY = "Renvinia_Overlay";
		public const string HTML_ID_BUTTON_GetStarted = "Renvinia_DiscoveryDialog_GetStarted";
		public const string HTML_ID_BUTTON_CLOSE = "Renvinia_DiscoveryDialog_CLOSE";
		public const string HTML_ID_DIV_DELAY = "Renvinia_DiscoveryDialog_Div_Delay";
		public const string HTML_ID_SELECT_DELAY = "Renvinia_DiscoveryDialog_Select_Delay";

		public event EventHandler<HtmlUIEventArgs> Closed;
		/// <summary>
		/// Raises Closed only when a handler is attached; the same pattern is used by the other two
		/// raisers.
		/// </summary>
		protected void OnClosed(HtmlUIEventArgs e)
		{
			if (Closed != null)
				Closed(this, e);
		}
		/// <summary>
		/// This overload has the (object, EventArgs) shape given to HtmlEventProxy, and it wraps
		/// the adapter's browser in the event arguments.
		/// </summary>
		private void OnClosed(object sender, EventArgs e)
		{
			OnClosed(new HtmlUIEventArgs(IEAdapter.IE));
		}

		public event EventHandler<HtmlUIEventArgs> GetStarted;
		protected void OnGetStarted(HtmlUIEventArgs e)
		{
			if (GetStarted != null)
				GetStarted(this, e);
		}
		private void OnGetStarted(object sender, EventArgs e)
		{
			OnGetStarted(new HtmlUIEventArgs(IEAdapter.IE));
		}

		public event EventHandler<HtmlSelectEventArgs> DelayChanged;
		protected void OnDelayChanged(HtmlSelectEventArgs e)
		{
			if (DelayChanged != null)
				DelayChanged(this, e);
		}
		/// <summary>
		/// The select is looked up again at change time. No event is raised if the element is
		/// missing or is not a select. Option values 0 to 4 follow their indices, so picking the
		/// third option yields index 2 and value "2".
		/// </summary>
		private void OnDelayChanged(object sender, EventArgs e)
		{
			object selelement = FrameDoc3.getElementById(HTML_ID_SELECT_DELAY);
			if (selelement == null) return;
			IHTMLSelectElement domselect = selelement as IHTMLSelectElement;
			if (domselect == null) return;

			OnDelayChanged(new HtmlSelectEventArgs(IEAdapter.IE, domselect.selectedIndex, domselect.value));
		}

		public override string Name
		{
			get
			{
				return "Renvinia_DiscoveryDialog";
			}
		}

		/// <summary>
		/// The body must be filled before the getElementById lookups. Each lookup is null-checked,
		/// so a missing element only skips its own wiring.
		/// </summary>
		protected override void OnFrameLoad (mshtml.IHTMLDocument2 doc2)
		{
			// Zero margin and padding place the 652 by 180 pixel panel at the frame's top-left
			// corner.
			doc2.body.style.margin = "0px";
			doc2.body.style.padding = "0px";
			doc2.body.innerHTML = GetHtml();

			// The cast throws if the document does not implement IHTMLDocument3, which
			// getElementById needs.
			IHTMLDocument3 doc3 = (IHTMLDocument3)doc2;
			// The "×" close span; a click on it raises Closed.
			IHTMLElement btnClose = doc3.getElementById(HTML_ID_BUTTON_CLOSE);
			if (btnClose != null)
				HtmlEventProxy.Create("onclick", btnClose, OnClosed, doc3);

			IHTMLElement btnGetStarted = doc3.getElementById(HTML_ID_BUTTON_GetStarted);
			if (btnGetStarted != null)
				HtmlEventProxy.Create("onclick", btnGetStarted, OnGetStarted, doc3);

			// The delay select raises DelayChanged on change, not on click.
			IHTMLElement selDelay = doc3.getElementById(HTML_ID_SELECT_DELAY);
			if (selDelay != null)
				HtmlEventProxy.Create("onchange", selDelay, OnDelayChanged, doc3);

			// Braces are doubled because string.Format reads single braces as placeholders. The
			// script takes no null checks, so both IDs must be present in the markup.
			string script = "var sel=document.getElementById('{0}');var div=document.getElementById('{1}');sel.onchange=function(){{div.innerText=sel.options[sel.selectedIndex].innerText}};";
			script = string.Format(script, HTML_ID_SELECT_DELAY, HTML_ID_DIV_DELAY);
			// Runs after the markup is in place so that both elements can be found.
			ExecScript(script, doc2);
		}

		public DiscoveryHtmlDialog(InternetExplorer ie)
			: base(ie) 
		{
		}

		/// <summary>
		/// Both branches emit the same element tree. The RTL one adds direction:rtl, swaps left and
		/// right in floats and offsets, and uses the RTL select background. The shared style block
		/// is appended after either branch.
		/// </summary>
		private string GetHtml()
		{
			StringBuilder sbBody = new StringBuilder();
			if (HtmlUIBase.IsRTL)
			{
				// A z-index of 2147483646, one below the largest 32-bit int, keeps the panel above
				// almost any page content.
				sbBody.AppendFormat(@"<div style=""z-index:2147483646;position:absolute;display:block;width:652px;height:180px;background-image:url('{0}');color:#363636;background-color:#000;font-family:Arial;font-size:15px; overflow:hidden;direction:rtl;"">", UIResource.FromDataToSrc( uiRes.DiscoveryBG));
				sbBody.AppendFormat(@"    <div style=""""><span id=""{0}"" style=""color:#FFF;font-family:Arial;font-size:28px;font-weight:bold;float:left;cursor:pointer;margin-left:8px;"">×</span><div style=""clear:both;""></div></div>", HTML_ID_BUTTON_CLOSE);
				sbBody.AppendFormat(@"    <div style=""padding:0px 30px;"">");
				sbBody.AppendFormat(@"        <div style=""float:right;width:125px;""><img src=""{0}"" width=""125"" height=""124"" /></div>", UIResource.FromDataToSrc(uiRes.Logo125));
				sbBody.AppendFormat(@"        <div style=""position:relative;height:124px;float:left;width:440px;line-height:18px;"">");
				sbBody.AppendFormat(@"            <div style=""color:#FFF;font-weight:bold;"">{0}</div>", Properties.Resources.IDS_DISCO_TITLE);
				// The resource text holds a %s placeholder that is replaced with the product name.
				sbBody.AppendFormat(@"            <div style=""color:#C8C8C8;margin:5px 0px 15px 0px;"">{0}</div>", Properties.Resources.IDS_DISCO_TXT1.Replace("%s", "IXVEVO SimplePass"));
				sbBody.AppendFormat(@"            <div style=""position:absolute;bottom:0px;height:30px;"">");
				// A 70% opaque strip behind the delay label.
				sbBody.AppendFormat(@"                <div style=""position:absolute;bottom:0px;right:0px;background-color:#000;width:205px;height:30px;background-image:url('{0}');filter:alpha(opacity=70);-moz-opacity:0.7;opacity:0.7;""></div>", UIResource.FromDataToSrc(uiRes.SelectBGRtl));
				// The label starts with the same text as the default option, so it matches the
				// selection before any change.
				sbBody.AppendFormat(@"                <div id=""{0}"" style=""font-size:13px;font-family:Arial;position:absolute;bottom:0px;right:0px;padding-right:4px;background-color:transparent;width:205px;height:30px;line-height:30px;color:#FFF;"">&nbsp;{1}</div>", HTML_ID_DIV_DELAY, Properties.Resources.IDS_REMIND_LATER);
				// With opacity 0 and the same 205 by 30 box as the label, the native select takes
				// the clicks while the label below shows the text.
				sbBody.AppendFormat(@"                <select id=""{0}"" style=""font-size:13px;font-family:Arial;position:absolute;border:none;outline:0;bottom:0px;right:0px;width:205px;height:30px;line-height:30px;float:right;filter:alpha(opacity=0);-moz-opacity:0.0;opacity:0.0;background-color:#000;color:#FFF;"">", HTML_ID_SELECT_DELAY);
				// Value 0 is preselected; values 1 to 4 are the longer delays, in order.
				sbBody.AppendFormat(@"                    <option value=""0"" selected=""selected"">&nbsp;{0}</option>", Properties.Resources.IDS_REMIND_LATER);
				sbBody.AppendFormat(@"                    <option value=""1"">&nbsp;{0}</option>", Properties.Resources.IDS_REMIND_1DAY);
				sbBody.AppendFormat(@"                    <option value=""2"">&nbsp;{0}</option>", Properties.Resources.IDS_REMIND_1WEEK);
				sbBody.AppendFormat(@"                    <option value=""3"">&nbsp;{0}</option>", Properties.Resources.IDS_REMIND_1MONTH);
				sbBody.AppendFormat(@"                    <option value=""4"">&nbsp;{0}</option>", Properties.Resources.IDS_REMIND_NEVER);
				sbBody.AppendFormat(@"                </select>");
				// href javascript:void(0) keeps a click from navigating. The 220 px offset puts
				// the link just past the 205 px select.
				sbBody.AppendFormat(@"                <a id=""{0}"" href=""javascript:void(0);"" style=""position:absolute;bottom:0px;right:220px;border:none;outline:0;width:220px;height:30px;line-height:30px;color:#FFF;text-align:center;cursor:pointer;text-decoration:none;"" >{1}</a>", HTML_ID_BUTTON_GetStarted, Properties.Resources.IDS_DISCO_BTN_GETSTARTED_EASY);
				sbBody.AppendFormat(@"               </style>");
				sbBody.AppendFormat(@"                <div style=""clear:both;""></div>");
				sbBody.AppendFormat(@"            </div>");
				// The bottom offset of -18px places this line just below the box's lower edge.
				sbBody.AppendFormat(@"            <div style=""margin:0px;padding:0px;color:#C8C8C8;font-size:12px;font-weight:bold;float:left;position:absolute;bottom:-18px;left:15px;"">powered by RENVINIA</div>");
				sbBody.AppendFormat(@"            <div style=""clear:both;""></div>");
				sbBody.AppendFormat(@"        </div>");
				sbBody.AppendFormat(@"    </div>");
				sbBody.AppendFormat(@"</div>");
			}
			else
			{
				// Left-to-right layout: same structure as the RTL branch, with the sides mirrored.
				sbBody.AppendFormat(@"<div style=""z-index:2147483646;position:absolute;display:block;width:652px;height:180px;background-image:url('{0}');color:#363636;background-color:#000;font-family:Arial;font-size:15px; overflow:hidden;"">", UIResource.FromDataToSrc(uiRes.DiscoveryBG));
				sbBody.AppendFormat(@"    <div style=""""><span id=""{0}"" style=""color:#FFF;font-family:Arial;font-size:28px;font-weight:bold;float:right;cursor:pointer;margin-right:8px;"">×</span><div style=""clear:both;""></div></div>", HTML_ID_BUTTON_CLOSE);
				sbBody.AppendFormat(@"    <div style=""padding:0px 30px;"">");
				sbBody.AppendFormat(@"        <div style=""float:left;width:125px;""><img src=""{0}"" width=""125"" height=""124"" /></div>", UIResource.FromDataToSrc(uiRes.Logo125));
				sbBody.AppendFormat(@"        <div style=""position:relative;height:124px;float:right;width:440px;line-height:18px;"">");
				sbBody.AppendFormat(@"            <div style=""color:#FFF;font-weight:bold;"">{0}</div>", Properties.Resources.IDS_DISCO_TITLE);
				sbBody.AppendFormat(@"            <div style=""color:#C8C8C8;margin:5px 0px 15px 0px;"">{0}</div>", Properties.Resources.IDS_DISCO_TXT1.Replace("%s", "IXVEVO SimplePass"));
				sbBody.AppendFormat(@"            <div style=""position:absolute;bottom:0px;height:30px;"">");
				// Uses SelectBG where the RTL branch uses SelectBGRtl.
				sbBody.AppendFormat(@"                <div style=""position:absolute;bottom:0px;left:0px;background-color:#000;width:205px;height:30px;background-image:url('{0}');filter:alpha(opacity=70);-moz-opacity:0.7;opacity:0.7;""></div>", UIResource.FromDataToSrc(uiRes.SelectBG));
				sbBody.AppendFormat(@"                <div id=""{0}"" style=""font-size:13px;font-family:Arial;position:absolute;bottom:0px;left:0px;padding-left:4px;background-color:transparent;width:205px;height:30px;line-height:30px;color:#FFF;"">&nbsp;{1}</div>", HTML_ID_DIV_DELAY, Properties.Resources.IDS_REMIND_LATER);
				sbBody.AppendFormat(@"                <select id=""{0}"" style=""font-size:13px;font-family:Arial;position:absolute;border:none;outline:0;bottom:0px;left:0px;width:205px;height:30px;line-height:30px;float:left;filter:alpha(opacity=0);-moz-opacity:0.0;opacity:0.0;background-color:#000;color:#FFF;"">", HTML_ID_SELECT_DELAY);
				sbBody.AppendFormat(@"                    <option value=""0"" selected=""selected"">&nbsp;{0}</option>", Properties.Resources.IDS_REMIND_LATER);
				sbBody.AppendFormat(@"                    <option value=""1"">&nbsp;{0}</option>", Properties.Resources.IDS_REMIND_1DAY);
				sbBody.AppendFormat(@"                    <option value=""2"">&nbsp;{0}</option>", Properties.Resources.IDS_REMIND_1WEEK);
				sbBody.AppendFormat(@"                    <option value=""3"">&nbsp;{0}</option>", Properties.Resources.IDS_REMIND_1MONTH);
				sbBody.AppendFormat(@"                    <option value=""4"">&nbsp;{0}</option>", Properties.Resources.IDS_REMIND_NEVER);
				sbBody.AppendFormat(@"                </select>");
				sbBody.AppendFormat(@"                <a id=""{0}"" href=""javascript:void(0);"" style=""position:absolute;bottom:0px;left:220px;border:none;outline:0;width:220px;height:30px;line-height:30px;color:#FFF;text-align:center;cursor:pointer;text-decoration:none;"" >{1}</a>", HTML_ID_BUTTON_GetStarted, Properties.Resources.IDS_DISCO_BTN_GETSTARTED_EASY);
				sbBody.AppendFormat(@"               </style>");
				sbBody.AppendFormat(@"                <div style=""clear:both;""></div>");
				sbBody.AppendFormat(@"            </div>");
				sbBody.AppendFormat(@"            <div style=""margin:0px;padding:0px;color:#C8C8C8;font-size:12px;font-weight:bold;float:right;position:absolute;bottom:-18px;right:15px;"">powered by RENVINIA</div>");
				sbBody.AppendFormat(@"            <div style=""clear:both;""></div>");
				sbBody.AppendFormat(@"        </div>");
				sbBody.AppendFormat(@"    </div>");
				sbBody.AppendFormat(@"</div>");
			}
			// ID selectors give the get-started link its normal and hover background images.
			// Braces are doubled for AppendFormat.
			sbBody.AppendFormat(@"<style type=""text/css"">");
			sbBody.AppendFormat(@"    #{0}{{background-image:url('{1}');}}", HTML_ID_BUTTON_GetStarted, UIResource.FromDataToSrc(uiRes.DiscoveryBtn));
			sbBody.AppendFormat(@"    #{0}:hover{{background-image:url('{1}');}}", HTML_ID_BUTTON_GetStarted, UIResource.FromDataToSrc(uiRes.DiscoveryBtnHover));
			sbBody.AppendFormat(@"</style>");

			return sbBody.ToString();
		}
	}
}
