using System;
using System.ComponentModel;
using System.Security.Permissions;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Web.Resources;
using GalreTo.Runtime;

namespace GalreTo.Runtime.Web.UI.WebControls
{
    /// <summary>
    /// A text box with a client-side color picker.
    /// </summary>
	[ToolboxData("<{0}:ColorPicker runat='server'></{0}:ColorPicker>")]
    public class ColorPicker : TextBox
    {
		internal const string wrjs = "GalreTo.Runtime.Web.Resources.ColorPicker.js";
		private Style _pickerStyle;

        public ColorPicker()
        {
            // Seven characters fit a hex colour with its leading '#', such as "#1A2B3C"; a longer
            // value could not be typed in.
            this.MaxLength = 7;
        }
        /// <summary>
        /// Raises the Init event of the Control class.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            // The script include is registered before base initialization so it is in place
            // whatever the page does during rendering.
            RegisterScript(this.Page);
            base.OnInit(e);
        }
		/// <summary>
		/// Adds the HTML attributes and styles that need to be rendered to the specified HtmlTextWriterTag.
		/// </summary>
		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			// Typing in the box hides the palette div and resets the box colours, so a typed value
			// is not shown against the last previewed colour.
			writer.AddAttribute("onkeydown", "CFCToggleDisplay('" + this.ClientID + "_cfcd','" + this.ClientID + "','none');style.color='000000';style.backgroundColor='ffffff';");
			base.AddAttributesToRender(writer);
		}
		/// <summary>
		/// Registers the script used for this control.
		/// </summary>
		/// <param name="page">.</param>
		public static void RegisterScript(Page page)
        {
			if (page == null)
				throw new ArgumentNullException("page");

			// The include is registered under the type's full name, so several pickers on one page
			// share one script reference.
			if (!page.ClientScript.IsClientScriptBlockRegistered(typeof(ColorPicker).FullName))
				page.ClientScript.RegisterClientScriptInclude(typeof(ColorPicker).FullName, page.ClientScript.GetWebResourceUrl(typeof(ColorPicker), wrjs));
        }
		/// <summary>
		/// Renders the specified picker.
		/// </summary>
		/// <param name="page">The context.</param>
		/// <param name="picker">The picker.</param>
		/// <param name="writer">The writer.</param>
		/// <param name="renderTextBox">Whether to render the textbox before.</param>
        public static void Render(Page page, ColorPicker picker, HtmlTextWriter writer, bool renderTextBox)
        {
            if(page == null)
                throw new ArgumentNullException("page");
            if(picker == null)
                throw new ArgumentNullException("picker");
            if(writer == null)
                throw new ArgumentNullException("writer");
			// The ID is required because it names the generated init function; without it the
			// script would be malformed.
			if(string.IsNullOrEmpty(picker.ID))
				throw new GalreToDesignException(SR.GetString("missingControlID", typeof(ColorPicker).FullName));

			if (renderTextBox)
			{
				TextBox textbox = new TextBox();
				textbox.Width = picker.Width;
				textbox.Height = new Unit(18);
				textbox.Font.CopyFrom(picker.Font);
				// The substitute text box takes the picker's client ID so the client script and postback
				// find it like the picker itself.
				textbox.ID = picker.ClientID;
				// Kept at 7 to match the limit the control's own constructor sets.
				textbox.MaxLength = 7;
				textbox.RenderControl(writer);
			}

            writer.Write("<div id='");
            writer.Write(picker.ClientID);
            writer.Write("_cfcd' style='");

			// Reads the field rather than PickerStyle so that rendering never creates an empty
			// style as a side effect.
			if (picker._pickerStyle != null)
			{
				CssStyleCollection styles = picker._pickerStyle.GetStyleAttributes(picker);

				foreach(string key in styles.Keys)
				{
					writer.Write(key);
					writer.Write(':');
					// Values are attribute-encoded because they are written inside a single-quoted
					// style attribute.
					writer.Write(HttpUtility.HtmlAttributeEncode(styles[key]));
					writer.Write(';');
				}
			}

            // Positioning and hiding are written after the custom styles so that a user style
            // cannot override them.
            writer.Write("position:absolute;");
            writer.Write("z-index:9998;display:none;'>");
			writer.Write("<table style='border-collapse:collapse;border:1px #000000 solid;background-color:#000000;' onselectstart='return false;'>");
			writer.Write("<tr>");
			writer.Write("<td title='");
			writer.WriteEncodedText(picker.PickerMoveText);
			writer.Write("' style='cursor:move;'>");
			writer.Write("<table style='border-collapse:collapse;width:100%;font-family:Lucida Console;font-size:10px;color:#ffffff;'>");
			writer.Write("<tr><td style='width:50%;white-space:nowrap;'>");
			writer.WriteEncodedText(picker.PickerHelpText);
			writer.Write("</td>");
			writer.Write("<td style='width:50%'></td>");
			writer.Write("</tr></table></td>");
			writer.Write("</tr>");
			writer.Write("<tr>");
			writer.Write("<td title='");
			writer.WriteEncodedText(picker.PickerColorText);
			writer.Write("'></td>");
			writer.Write("</tr>");
			writer.Write("</table></div>");
        }
		/// <summary>
		/// Gets the init script.
		/// </summary>
		/// <param name="addCall">Whether to add a call to the init function.</param>
		public static string GetInitScript(ColorPicker picker, bool addCall)
		{
			StringBuilder sb = new StringBuilder();
			// The function name is built from the ID, not the ClientID, so two pickers with the
			// same ID in different naming containers would collide.
			sb.Append("function CFCColorInit_");
			sb.Append(picker.ID);
			sb.Append("(){");
			sb.Append("CFCColorInit('");
			sb.Append(picker.ClientID);
			sb.Append("','");
			sb.Append(picker.ClientID);
			sb.Append("_cfcd',");
			// With the defaults this produces the arguments 6,20,20 after the two element ids.
			sb.Append(picker.PickerCellWidth);
			sb.Append(',');
			sb.Append(picker.PickerColumns);
			sb.Append(',');
			sb.Append(picker.PickerRows);
			sb.Append(");");
			sb.Append("};");

			if(addCall)
			{
				sb.Append("CFCColorInit_");
				sb.Append(picker.ID);
				sb.Append("();");
			}
			
			return sb.ToString();
		}
		/// <summary>
		/// Renders the init script.
		/// </summary>
		public static void RenderInitScript(ColorPicker picker, HtmlTextWriter writer)
		{
			if (picker == null)
				throw new ArgumentNullException("picker");
			if (writer == null)
				throw new ArgumentNullException("writer");

			// In an update panel the inline script would not run after a partial postback, so the
			// caller is expected to use GetInitScript instead.
			if (picker.AjaxEnabled)
				return;

			writer.Write("<script type='text/javascript'>");
			writer.Write(GetInitScript(picker, false));
			// attachEvent exists only in Internet Explorer, which matches the browser check done
			// before rendering.
			writer.Write("window.attachEvent('onload',CFCColorInit_");
			writer.Write(picker.ID);
			writer.Write(");");
			writer.Write("</script>");
		}
        /// <summary>
        /// Checks if the browser is supported.
        /// </summary>
        /// <remarks>Supports IE 6 and upwards.</remarks> 
        internal static bool IsBrowserSupported()
        {
            // Needs a current HTTP request; outside one this throws.
            HttpBrowserCapabilities browser = System.Web.HttpContext.Current.Request.Browser;
            //quit if this is anything but IE 
			if (!browser.Type.StartsWith("IE"))
				return false;
			if (browser.MajorVersion < 6)
				return false;
            return true; 
        }
        /// <summary>
        /// Sends the text box and the backing div used for the color picker.
        /// </summary>
        /// <param name="writer"></param>
        protected override void Render(HtmlTextWriter writer)
        {
			// The text box always renders; the palette and script are added only for supported
			// browsers.
			base.Render(writer);

			if (!IsBrowserSupported())
				return;

			Render(this.Page, this, writer, false);
			RenderInitScript(this, writer);
        }

		/// <summary>
		/// Gets or sets the width of the picker cells.
		/// </summary>
		/// <value>The width of the picker cells.</value>
		[DefaultValue(6)]
		[WebCategory("Layout")]
		[Description("Calendar_CellPadding")]
		public int PickerCellWidth
		{
			get
			{
				object pcw = this.ViewState["PickerCellWidth"];
				if (pcw != null)
					return (int)pcw;
				return 6;
			}
			set
			{
				// -1 is accepted, so the smallest allowed value is -1, not 0.
				if(value < -1)
					throw new ArgumentOutOfRangeException("value");
				this.ViewState["PickerCellWidth"] = value;
			}
		}
		/// <summary>
		/// Gets or sets the number of picker rows.
		/// </summary>
		/// <value>The picker rows.</value>
		[DefaultValue(20)]
		[WebCategory("Layout")]
		[Description("Calendar_CellPadding")]
		public int PickerRows
		{
			get
			{
				object pr = this.ViewState["PickerRows"];
				if (pr != null)
					return (int)pr;
				return 20;
			}
			set
			{
				if (value < -1)
					throw new ArgumentOutOfRangeException("value");
				this.ViewState["PickerRows"] = value;
			}
		}
		/// <summary>
		/// Gets or sets the number of picker columns.
		/// </summary>
		/// <value>The picker columns.</value>
		[DefaultValue(20)]
		[WebCategory("Layout")]
		[Description("Calendar_CellPadding")]
		public int PickerColumns
		{
			get
			{
				object pc = this.ViewState["PickerColumns"];
				if (pc != null)
					return (int)pc;
				return 20;
			}
			set
			{
				if (value < -1)
					throw new ArgumentOutOfRangeException("value");
				this.ViewState["PickerColumns"] = value;
			}
		}
		/// <summary>
		/// Gets the style applied to the picker element.
		/// </summary>
		[NotifyParentProperty(true)]
		[PersistenceMode(PersistenceMode.InnerProperty)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("Calendar_DayHeaderStyle")]
		[WebCategory("Styles")]
        public Style PickerStyle
		{
			get
			{
				// Created lazily so that a picker with no inner style markup stores nothing.
				if (_pickerStyle == null)
					_pickerStyle = new Style();
				return _pickerStyle;
			}
		}
		/// <summary>
		/// A abbreviated help sent when the page is loaded.
		/// </summary>
		[WebCategory("Appearance")]
		[DefaultValue("Hover & click")]
		[Localizable(true)]
		[Description("Text for the help header.")]
		public string PickerHelpText
		{
			get
			{
				object phl = this.ViewState["PickerHelpText"];
				if (phl != null)
					return (string)phl;
				return "Hover & click";
			}
			set
			{
				this.ViewState["PickerHelpText"] = value;
			}
		}
		/// <summary>
		/// A tooltip that tells the user to select a color. 
		/// </summary>
		[WebCategory("Appearance")]
		[Description("Text for the pick color tooltip.")]
		[Localizable(true)]
		[DefaultValue("Click to choose a color")]
		public string PickerColorText
		{
			get
			{
				object pctt = this.ViewState["PickerColorText"];
				if (pctt != null)
					return (string)pctt;
				return "Click to choose a color";
			}
			set
			{
				this.ViewState["PickerColorText"] = value;
			}
		}
		/// <summary>
		/// A tooltip that tells the user that this element can be moved. 
		/// </summary>
		[WebCategory("Appearance")]
		[Description("Text for the move tooltip.")]
		[Localizable(true)]
		[DefaultValue("Click to move")]
		public string PickerMoveText
		{
			get
			{
				object pmt = this.ViewState["PickerMoveText"];
				if (pmt != null)
					return (string)pmt;
				return "Click to move";
			}
			set
			{
				this.ViewState["PickerMoveText"] = value;
			}
		}
		/// <summary>
		/// Gets or sets a value indicating whether the control is used in an update panel.
		/// </summary>
		/// <value><see langword="true"/> if ajax enabled; otherwise, <see langword="false"/>.</value>
		[WebCategory("Behavior")]
		[DefaultValue(false)]
		[Description("Whether the control is used in an update panel.")]
		public virtual bool AjaxEnabled
		{
			get
			{
				object o = this.ViewState["AjaxEnabled"];
				return o != null ? (bool)o : false;
			}
			set
			{
				this.ViewState["AjaxEnabled"] = value;
			}
		}
    }
}
