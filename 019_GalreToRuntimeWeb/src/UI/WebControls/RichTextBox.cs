/*
 * Provides a rich text editor control that keeps its content in a textarea which posts back with
 * the form. When ColorPicker.IsBrowserSupported returns true, the control also renders toolbars of
 * buttons, an editable div and a client init script, and it shrinks the textarea width at render.
 * Otherwise it renders only a plain textarea holding the HTML-encoded text. Each button added
 * through the RichTextBoxButtonList's own Add is filed into the owner's ToolBars by its
 * ToolbarIndex. Rendering sorts the toolbars by Index and the buttons by toolbar and then index.
 * On postback, LoadPostData compares the posted value with Text, and RaisePostDataChangedEvent
 * then fires TextChanged. OnInit must run before Render so the script include and stylesheet link
 * are registered.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Collections.Specialized;

using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Web.Resources;
using GalreTo.Runtime.Web.Utilities;

namespace GalreTo.Runtime.Web.UI.WebControls
{
    /// <summary>
    /// Displays a richtextbox control.
    /// </summary>
    [ToolboxData("<{0}:RichTextBox runat='server'></{0}:RichTextBox>")]
    public class RichTextBox : WebControl, IPostBackDataHandler, IEditableTextControl, ITextControl
    {
        #region Fields
        
        /// <summary>
        /// OnInit links the embedded stylesheet only while CssClass still equals this value. Render
        /// builds the toolbar table class by appending "T" to CssClass and the padding cell class
        /// by appending "BtP", which gives "cf-EditT" and "cf-EditBtP" by default.
        /// </summary>
        internal const string defaultCssClass = "cf-Edit";
        /// <summary>
        /// Manifest resource names passed to GetWebResourceUrl, so they must match the embedded
        /// resources of this assembly.
        /// </summary>
        internal const string wrjs = "GalreTo.Runtime.Web.Resources.RichTextBox.js";
        internal const string wrcss = "GalreTo.Runtime.Web.Resources.RichTextBox.css";
        /// <summary>
        /// Key object for the TextChanged handlers in the Events list. SaveTextViewState also
        /// checks it to learn whether anyone is listening.
        /// </summary>
        public static readonly object EventTextChanged = new object();

        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RichTextBox"/> class.
        /// </summary>
        public RichTextBox()
            : base(HtmlTextWriterTag.Textarea)
        {
            // Starting with the default class makes OnInit add the stylesheet link unless markup
            // sets another class.
            this.CssClass = defaultCssClass;
            // The list keeps a reference to this control so that each Add also files the button
            // into ToolBars. ToolBars must therefore be assigned before any button is added.
            this._buttons = new RichTextBoxButton.RichTextBoxButtonList(this);
            this._toolBars = new List<RichTextBoxToolBar>();

            // Border and display:none reach the markup only through base.AddAttributesToRender,
            // which runs only when the browser is supported. The fallback textarea therefore stays
            // visible, while the supported one is hidden behind the editable div.
            this.BorderWidth = new Unit(0);
            this.Style.Add(HtmlTextWriterStyle.Display, "none");
            // Render rejects non-pixel sizes, so these defaults are pixel units (200 by 400).
            this.Height = new Unit(200);
            this.Width = new Unit(400);
        }

        #endregion
        #region Interface implementations

        /// <summary>
        /// Explicit interface members forward to protected virtual methods so subclasses can
        /// override the postback behaviour.
        /// </summary>
        bool IPostBackDataHandler.LoadPostData(string postDataKey, System.Collections.Specialized.NameValueCollection postCollection)
        {
            return LoadPostData(postDataKey, postCollection);
        }

        void IPostBackDataHandler.RaisePostDataChangedEvent()
        {
            RaisePostDataChangedEvent();
        }

        #endregion
        #region Methods

        /// <summary>
        /// Loads the post data.
        /// </summary>
        /// <param name="postDataKey">The post data key.</param>
        /// <param name="postCollection">The post collection.</param>
        /// <returns><c>true</c> if the text has changed; otherwise, <c>false</c>.</returns>
        protected virtual bool LoadPostData(string postDataKey, System.Collections.Specialized.NameValueCollection postCollection)
        {
            // If the key is absent, postedValue is null. Text never returns null, so the
            // comparison below is false, Text is set to null (and then reads back as empty), and
            // true is returned.
            string postedValue = postCollection[postDataKey];
            // The comparison is ordinal and case-sensitive: a change from "abc" to "ABC" counts as
            // a change and raises TextChanged.
            if (!Text.Equals(postedValue, StringComparison.Ordinal))
            {
                Text = postedValue;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Called when then text is changed.
        /// </summary>
        /// <param name="e">An <see cref="EventArgs"/> that contains the event data.</param>
        protected virtual void OnTextChanged(EventArgs e)
        {
            // The value is null when no handler was ever attached, so the event is skipped.
            EventHandler handler = (EventHandler)Events[EventTextChanged];
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Text needs view state only to detect changes or to keep a value that is not posted. This
        /// returns false just when there is no TextChanged listener, the control is enabled and
        /// visible, and the instance is exactly RichTextBox, not a subclass. In every other case,
        /// Text is persisted.
        /// </summary>
        private bool SaveTextViewState
        {
            get
            {
                if (Events[EventTextChanged] == null &&
                    (IsEnabled && Visible) &&
                    GetType() == typeof(RichTextBox))
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Raises the System.Web.UI.Control.Init event.
        /// </summary>
        /// <param name="e">A System.EventArgs object that contains the event data.</param>
        protected override void OnInit(EventArgs e)
        {
            // The script include, color picker script and stylesheet are skipped entirely for
            // browsers that fall back to the plain textarea.
            if (ColorPicker.IsBrowserSupported())
            {
                // The key is the runtime type's full name, so instances of the same type share one
                // include.
                if (!this.Page.ClientScript.IsClientScriptBlockRegistered(this.GetType().FullName))
                {
                    this.Page.ClientScript.RegisterClientScriptInclude(this.GetType().FullName, this.Page.ClientScript.GetWebResourceUrl(typeof(RichTextBox), wrjs));
                }
                ColorPicker.RegisterScript(this.Page);

                // The link needs a server-side page header. A non-default CssClass means the page
                // supplies its own styles, so no link is added.
                if (this.Page.Header != null && defaultCssClass == this.CssClass)
                {
                    HtmlLink link = new HtmlLink();
                    link.Href = this.Page.ClientScript.GetWebResourceUrl(typeof(RichTextBox), wrcss);
                    link.Attributes.Add("type", "text/css");
                    link.Attributes.Add("rel", "stylesheet");
                    this.Page.Header.Controls.Add(link);
                }
            }
            // The base Init runs after the registrations above.
            base.OnInit(e);
        }

        /// <summary>
        /// Raises the PostDataChangedEvent.
        /// </summary>
        protected virtual void RaisePostDataChangedEvent()
        {
            OnTextChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Saves the control state.
        /// </summary>
        /// <returns>The saved state.</returns>
        protected override object SaveViewState()
        {
            // Clearing the dirty flag only for "Text" keeps the content out of view state on this
            // request, while other view state entries are saved as usual.
            if (!SaveTextViewState)
            {
                ViewState.SetItemDirty("Text", false);
            }

            return base.SaveViewState();
        }

        #endregion
        #region ASP.NET TextBox Code Cloned

        /// <summary>
        /// Adds the attributes to render.
        /// </summary>
        /// <param name="writer">The writer.</param>
        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            // Throws when the control is not inside a server form, because the textarea must post
            // with the form.
            if (Page != null)
            {
                Page.VerifyRenderingInServerForm(this);
            }
            // The name is the UniqueID, which is the key under which the framework hands the
            // posted value to LoadPostData.
            if (UniqueID != null)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Name, this.UniqueID);
            }

            // Invariant formatting keeps the numbers free of culture-specific digits or
            // separators.
            writer.AddAttribute(HtmlTextWriterAttribute.Rows, Rows.ToString(NumberFormatInfo.InvariantInfo));
            writer.AddAttribute(HtmlTextWriterAttribute.Cols, Columns.ToString(NumberFormatInfo.InvariantInfo));
            
            if (ColorPicker.IsBrowserSupported())
            {
                // The textarea's blur passes true to CFESync, whereas the editable div's blur
                // passes false.
                writer.AddAttribute("onblur", "CFESync('" + ClientID + "',true);");

                // The original Width is saved so it can be restored after the shrunken value is
                // written. The toolbar and div rendering that follows still use the full width.
                Unit w = Width;
                // Example: with Width 400 and AdjustWidth 2, the textarea gets 400 - 4 - 2 = 394.
                // A Width of 5 gives -1, which is replaced by 400.
                int wi = ((int)Width.Value) - 4 - AdjustWidth;
                if (wi < 0)
                {
                    wi = 400;
                }
                Width = new Unit(wi);
                // Adds the base attributes (id, class, style) with the temporarily reduced width.
                base.AddAttributesToRender(writer);
                Width = w;
            }
        }

        #endregion
        #region Methods overrides

        /// <summary>
        /// Renders to the writer.
        /// </summary>
        /// <param name="writer">The writer.</param>
        protected override void Render(HtmlTextWriter writer)
        {
            // The fallback path needs neither an ID nor pixel units, and it emits no toolbar or
            // script.
            if (!ColorPicker.IsBrowserSupported())
            {
                this.RenderBeginTag(writer);
                HttpUtility.HtmlEncode(this.Text, writer);
                this.RenderEndTag(writer);
                return;
            }

            // ClientID is built into element ids and the init function name, so an explicit ID is
            // required.
            if (String.IsNullOrEmpty(ID))
            {
                throw new GalreToDesignException(SR.GetString("missingControlID", GetType().FullName));
            }

            // Width and Height values are used as raw pixel numbers in the size arithmetic, so
            // both must be pixel units.
            Unit iframeWidth = Width;
            if ((iframeWidth.Type != UnitType.Pixel) || (Height.Type != UnitType.Pixel))
            {
                throw new GalreToDesignException(SR.GetString("wrongUnitType", GetType().FullName, ID, UnitType.Pixel.ToString()));
            }

            // Buttons are not persisted, so the default set is appended on each request at render
            // time, after any buttons already in the list. Its toolbar indices start at 0 and join
            // any existing toolbars with those indices.
            if (AutoGenerateButtons)
            {
                CreateDefaultButtons();
            }

            // Output order: the toolbar tables, then an outer table whose cell holds the editable
            // div followed by the hidden textarea, then the init scripts. The color pickers
            // collected from the toolbars are handed to the scripts.
            List<ColorPicker> colorPickers = RenderToolbars(writer);
            RenderEditorBegin(writer);
            this.RenderBeginTag(writer);
            HttpUtility.HtmlEncode(this.Text, writer);
            this.RenderEndTag(writer);
            RenderEditorEnd(writer);
            RenderInitScripts(writer, colorPickers);
        }

        #endregion
        #region Methods

        /// <summary>
        /// Creates the default <see cref="RichTextBoxButton"/> if no one was defined.
        /// </summary>
        protected virtual void CreateDefaultButtons()
        {
            // The index keeps counting across toolbars. Bold is (toolbar 0, index 0),
            // FontSizeChoice is (1, 10) and Cut is (2, 14). Sorting within a toolbar therefore
            // still follows the order of creation.
            RichTextBoxButton b;

            int index = 0;
            int tb = 0;

            b = new RichTextBoxButton("Bold", tb, index++, true);
            // Add also creates toolbar 0 if needed and appends the button to it.
            Buttons.Add(b);
            b = new RichTextBoxButton("Italic", tb, index++, true);
            Buttons.Add(b);
            b = new RichTextBoxButton("Underline", tb, index++, true);
            Buttons.Add(b);
            b = new RichTextBoxButton("JustifyCenter", tb, index++, true);
            Buttons.Add(b);
            b = new RichTextBoxButton("JustifyLeft", tb, index++, true);
            Buttons.Add(b);
            b = new RichTextBoxButton("JustifyRight", tb, index++, true);
            Buttons.Add(b);
            b = new RichTextBoxButton("JustifyFull", tb, index++, true);
            Buttons.Add(b);
            b = new RichTextBoxButton("JustifyNone", tb, index++, true);
            Buttons.Add(b);
            b = new RichTextBoxButton("Indent", tb, index++, true);
            Buttons.Add(b);
            b = new RichTextBoxButton("Outdent", tb, index++, true);
            Buttons.Add(b);

            // Every button from here on is filed into toolbar 1, which is created by the first Add
            // with this index.
            tb++; // second line
            b = new RichTextBoxButton("FontSizeChoice", tb, index++, true);
            Buttons.Add(b);
            // The image URL is set after Add. The toolbar holds the same object, so the change is
            // still seen at render.
            b.ImageUrl = "fontsize.png";
            b = new RichTextBoxButton("FontColorChoice", tb, index++, true);
            Buttons.Add(b);
            b.ImageUrl = "fontcolor.png";
            b = new RichTextBoxButton("BackColorChoice", tb, index++, true);
            Buttons.Add(b);
            b.ImageUrl = "backcolor.png";
            b = new RichTextBoxButton("FontNameChoice", tb, index++, true);
            Buttons.Add(b);
            b.ImageUrl = "fontname.png";

            tb++; // third line
            b = new RichTextBoxButton("Cut", tb, index++, true);
            Buttons.Add(b);
            b = new RichTextBoxButton("Copy", tb, index++, true);
            Buttons.Add(b);
            b = new RichTextBoxButton("Paste", tb, index++, true);
            Buttons.Add(b);
            b = new RichTextBoxButton("Delete", tb, index++, true);
            Buttons.Add(b);
            // A "-" command makes a separator, whose title is "-" and whose default image is
            // "sep.png".
            b = new RichTextBoxButton("-", tb, index++, true);
            Buttons.Add(b);

            b = new RichTextBoxButton("RemoveFormat", tb, index++, true);
            Buttons.Add(b);
            b = new RichTextBoxButton("Undo", tb, index++, true);
            Buttons.Add(b);
            b = new RichTextBoxButton("Redo", tb, index++, true);
            Buttons.Add(b);
            b = new RichTextBoxButton("-", tb, index++, true);
            Buttons.Add(b);
            b = new RichTextBoxButton("InsertUnorderedList", tb, index++, true);
            Buttons.Add(b);
            b.ImageUrl = "unorderedlist.png";
            b = new RichTextBoxButton("InsertOrderedList", tb, index++, true);
            Buttons.Add(b);
            b.ImageUrl = "orderedlist.png";
            // The Image, Link and Unlink buttons are left out when the control is used with
            // AjaxEnabled.
            if (!AjaxEnabled)
            {
                b = new RichTextBoxButton("Image", tb, index++, true);
                Buttons.Add(b);
                b = new RichTextBoxButton("Link", tb, index++, true);
                Buttons.Add(b);
                b = new RichTextBoxButton("Unlink", tb, index++, true);
                Buttons.Add(b);
            }

            b = new RichTextBoxButton("-", tb, index++, true);
            Buttons.Add(b);
            b = new RichTextBoxButton("Html", tb, index++, true);
            Buttons.Add(b);
            // The explicit title replaces the "Html" title derived from the command name. Render
            // still passes it through Decamelize.
            b.Title = "Html Source / Editor";
        }


        /// <summary>
        /// Gets the _buttons.
        /// </summary>
        /// <value>The _buttons.</value>
        [MergableProperty(false)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [DefaultValue((string)null)]
        [Category("Default")]
        [Description("The set of buttons to be show in the control.")]
        public virtual RichTextBoxButton.RichTextBoxButtonList Buttons
        {
            get
            {
                // Only Add called on the RichTextBoxButtonList type itself files buttons into
                // ToolBars. An Add made through a List<RichTextBoxButton> or interface reference
                // runs the base method, and Render, which iterates ToolBars only, never shows that
                // button.
                return this._buttons;
            }
        }
        private RichTextBoxButton.RichTextBoxButtonList _buttons;

        /// <summary>
        /// Gets the tool bars gathered from the <see cref="Buttons"/> collection.
        /// </summary>
        /// <value>The tool bars gathered from the <see cref="Buttons"/> collection.</value>
        [Browsable(false)]
        public virtual List<RichTextBoxToolBar> ToolBars
        {
            get
            {
                return this._toolBars;
            }
        }
        /// <summary>
        /// Filled only by RichTextBoxButtonList.CheckTb, which appends toolbars so that each one's
        /// position equals its Index.
        /// </summary>
        private List<RichTextBoxToolBar> _toolBars;

        /// <summary>
        /// Occurs on text changed.
        /// </summary>
        [Description("Fires when the text property has been changed.")]
        [Category("Action")]
        public event EventHandler TextChanged
        {
            add
            {
                // Handlers live in the Events list under EventTextChanged, which SaveTextViewState
                // checks for listeners.
                base.Events.AddHandler(EventTextChanged, value);
            }
            remove
            {
                base.Events.RemoveHandler(EventTextChanged, value);
            }
        }

        /// <summary>
        /// Gets or sets the rows.
        /// </summary>
        /// <value>The rows.</value>
        [Description("The number of lines to display.")]
        [DefaultValue(2)]
        [Themeable(false)]
        [Category("Behavior")]
        public virtual int Rows
        {
            get
            {
                int rows;
                // An unset value and any value of zero or below both read as 2. For example,
                // setting Rows to -3 renders rows='2'.
                object o = this.ViewState["Rows"];
                if (o != null)
                {
                    rows = (int)o;
                }
                else
                {
                    rows = 2;
                }
                if (rows <= 0)
                {
                    rows = 2;
                }

                return rows;
            }
            set
            {
                this.ViewState["Rows"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the fixed width adjust (defaults to 2).
        /// </summary>
        /// <value>The width adjust.</value>

        public virtual int AdjustWidth
        {
            // This width adjustment defaults to 2. It is subtracted from the textarea width and
            // added to the editable div height (Height 200 gives a div of 200 + 2 + 2 = 204px).
            get
            {
                object o = this.ViewState["AdjustWidth"];
                if (o != null)
                {
                    return (int)o;
                }
                return 2;
            }
            set
            {
                this.ViewState["AdjustWidth"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the columns.
        /// </summary>
        /// <value>The columns.</value>
        [Category("Appearance")]
        [DefaultValue(0)]
        [Description("The width of the richtextbox in characters.")]
        public virtual int Columns
        {
            get
            {
                int columns;
                // Falls back to 20 when unset. Unlike Rows, stored values of zero or below are
                // returned unchanged.
                object o = this.ViewState["Columns"];
                if (o != null)
                {
                    columns = (int)o;
                }
                else
                {
                    columns = 20;
                }

                return columns;
            }
            set
            {
                this.ViewState["Columns"] = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="RichTextBox"/> is used in an <see cref="UpdatePanel"/>.
        /// </summary>
        /// <value><c>true</c> to perform a partial Ajax rendering; otherwise, <c>false</c>.</value>
        [WebCategory("Behavior")]
        [DefaultValue(false)]
        [Description("Whether the control is used in an update panel.")]
        public virtual bool AjaxEnabled
        {
            get
            {
                // False unless true was stored. When true, the control drops the Image, Link and
                // Unlink default buttons, registers the init script through AjaxUtilities instead
                // of writing it inline, and passes the flag on to each color picker.
                object ajaxEnabled = this.ViewState["AjaxEnabled"];
                return ajaxEnabled != null && (bool)ajaxEnabled;
            }
            set
            {
                this.ViewState["AjaxEnabled"] = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="RichTextBox"/> auto generates _buttons.
        /// </summary>
        /// <value>
        /// <c>true</c> to automatically add the default button set to the control; otherwise, <c>false</c>.
        /// </value>
        [WebCategory("Behavior")]
        [Description("Whether the buttons are generated automatically at runtime.")]
        [DefaultValue(true)]
        public virtual bool AutoGenerateButtons
        {
            get
            {
                // True unless false was stored, so the default buttons are added at render by
                // default.
                object autoGenerateButtons = this.ViewState["AutoGenerateButtons"];
                return autoGenerateButtons == null || (bool)autoGenerateButtons;
            }
            set
            {
                this.ViewState["AutoGenerateButtons"] = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="RichTextBox"/> starts in HTML Source Editing mode.
        /// </summary>
        /// <value>
        /// <c>true</c> to start the editing in source mode; otherwise, <c>false</c>.
        /// </value>
        [WebCategory("Behavior")]
        [DefaultValue(false)]
        [Description("Whether the editor starts in HTML source mode.")]
        public virtual bool StartsInSourceMode
        {
            get
            {
                // When true, the init function also calls CFEShow with the div, the textarea and
                // true.
                object startsInSourceMode = this.ViewState["StartsInSourceMode"];
                return startsInSourceMode != null && (bool)startsInSourceMode;
            }
            set
            {
                this.ViewState["StartsInSourceMode"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the CSS class of the editor.
        /// </summary>
        /// <value>The CSS class of the editor.</value>
        [DefaultValue("")]
        [Description("The name of the editor css class.")]
        [Category("Appearance")]
        [PersistenceMode(PersistenceMode.EncodedInnerDefaultProperty)]
        public virtual string EditorCssClass
        {
            get
            {
                // When empty, RenderEditorBegin writes no class attribute on the editable div.
                string s = (string)this.ViewState["EditorCssClass"];
                if (s != null)
                {
                    return s;
                }
                return string.Empty;
            }
            set
            {
                this.ViewState["EditorCssClass"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the text content of the control.
        /// </summary>
        /// <value>The content of text.</value>
        [Bindable(true, BindingDirection.TwoWay)]
        [DefaultValue("")]
        [Description("The text value.")]
        [Localizable(true)]
        [Category("Appearance")]
        [PersistenceMode(PersistenceMode.EncodedInnerDefaultProperty)]
        public virtual string Text
        {
            get
            {
                // A stored null reads as empty, so LoadPostData can call Text.Equals without a
                // null check.
                string s = (string)this.ViewState["Text"];
                if (s != null)
                {
                    return s;
                }
                return string.Empty;
            }
            set
            {
                this.ViewState["Text"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the list of font nanes.
        /// </summary>
        /// <value>The fonts names.</value>
        [Bindable(true, BindingDirection.TwoWay)]
        [Description("A comma separated list of font names to choose from.")]
        [Category("Behavior")]
        [PersistenceMode(PersistenceMode.EncodedInnerDefaultProperty)]
        [DefaultValue(_defaultFontNames)]
        [Localizable(true)]
        public virtual string FontNames
        {
            get
            {
                // The comma-separated entries become the options of the font name select. An unset
                // value uses the default list.
                string s = (string)this.ViewState["FontNames"];
                if (s != null)
                {
                    return s;
                }
                return _defaultFontNames;
            }
            set
            {
                this.ViewState["FontNames"] = value;
            }
        }

        /// <summary>
        /// These constants also feed the DefaultValue attributes, so the default lists and the
        /// declared defaults stay the same.
        /// </summary>
        private const string _defaultFontNames = "Arial,Courier New,Garamond,Georgia,Tahoma,Times,Verdana";
        private const string _defaultFontSizes = "8,10,12,14,18,24,36";

        /// <summary>
        /// Gets or sets the list of font sizes.
        /// </summary>
        /// <value>The font sizes.</value>
        [Bindable(true, BindingDirection.TwoWay)]
        [Description("A comma separated list of font sizes to choose from.")]
        [Category("Behavior")]
        [PersistenceMode(PersistenceMode.EncodedInnerDefaultProperty)]
        [DefaultValue(_defaultFontSizes)]
        [Localizable(true)]
        public virtual string FontSizes
        {
            get
            {
                string s = (string)this.ViewState["FontSizes"];
                if (s != null)
                {
                    return s;
                }
                return _defaultFontSizes;
            }
            set
            {
                this.ViewState["FontSizes"] = value;
            }
        }


        /// <summary>
        /// Writes one toolbar cell. Its cmd attribute carries CommandName, and it holds an image
        /// followed by an optional color picker or select. Returns the picker it creates so the
        /// caller can emit its init script, or null for other commands.
        /// </summary>
        private ColorPicker RenderButton(RichTextBoxButton button, HtmlTextWriter writer)
        {
            writer.Write(Environment.NewLine);
            writer.Write("<td cmd='");
            writer.Write(button.CommandName);
            writer.Write("' title='");
            writer.Write(button.Title);
            writer.Write("'");
            button.Attributes.Render(writer);
            writer.Write("><img bt='true' src='");
            // The resource name is the namespace prefix plus ImageUrl: "bold.png" becomes
            // "GalreTo.Runtime.Web.Resources.bold.png". The internal constructor used for the
            // default set passes true here. The public constructors leave the flag false, so a
            // custom ImageUrl is written as it is.
            if (button.IsImageWebResource)
            {
                writer.Write(this.Page.ClientScript.GetWebResourceUrl(typeof(RichTextBox), "GalreTo.Runtime.Web.Resources." + button.ImageUrl));
            }
            else
            {
                writer.Write(button.ImageUrl);
            }
            writer.Write("' alt='");
            writer.Write(button.Title);
            writer.Write("' width='");
            // Unit values are written through their string form, so the default size appears as
            // "16px".
            writer.Write(button.Width);
            writer.Write("' height='");
            writer.Write(button.Height);
            writer.Write("'/>");

            ColorPicker picker = null;
            // The suffix test is case-insensitive and matches both FontColorChoice and
            // BackColorChoice. The picker ID joins ClientID and the command, for example
            // "Editor1_FontColorChoice".
            if (button.CommandName != null && button.CommandName.EndsWith("ColorChoice", StringComparison.CurrentCultureIgnoreCase))
            {
                picker = new ColorPicker();
                picker.ID = this.ClientID + "_" + button.CommandName;
                picker.Width = 64;
                picker.AjaxEnabled = AjaxEnabled;
                picker.Font.Name = "Lucida Console";
                picker.Font.Size = FontUnit.Parse("10px");
                writer.Write("<span style='font-size:2px;'> </span>");
                ColorPicker.Render(this.Page, picker, writer, true);
            }
            else if (button.CommandName == "FontSizeChoice")
            {
                // The select id is ClientID plus "_cfefs". Its onchange passes the editable div,
                // found by its "_cfd" id, to CFEFontSizeChoiceCmd.
                writer.Write("<select onchange=\"CFEFontSizeChoiceCmd('");
                writer.Write(this.ClientID);
                writer.Write("',null,document.getElementById('");
                writer.Write(this.ClientID);
                writer.Write("_cfd'));\" id='");
                writer.Write(this.ClientID);
                writer.Write("_cfefs'>");

                // Each entry of FontSizes becomes an option whose text is HTML-encoded.
                foreach (string fontSize in GalreTo.Runtime.Utilities.ConvertUtilities.SplitToList<string>(FontSizes, ','))
                {
                    writer.Write("<option>");
                    writer.WriteEncodedText(fontSize);
                    writer.Write("</option>");
                }

                writer.Write("</select>");
            }
            else
            if (button.CommandName == "FontNameChoice")
            {
                // This select is like the font size select, but with the "_cfefn" id suffix and
                // CFEFontNameChoiceCmd.
                writer.Write("<select onchange=\"CFEFontNameChoiceCmd('");
                writer.Write(this.ClientID);
                writer.Write("',null,document.getElementById('");
                writer.Write(this.ClientID);
                writer.Write("_cfd'));\" id='");
                writer.Write(this.ClientID);
                writer.Write("_cfefn'>");

                foreach (string fontName in GalreTo.Runtime.Utilities.ConvertUtilities.SplitToList<string>(FontNames, ','))
                {
                    writer.Write("<option>");
                    writer.WriteEncodedText(fontName);
                    writer.Write("</option>");
                }

                writer.Write("</select>");
            }

            writer.Write("</td>");

            return picker;
        }

        /// <summary>
        /// Sorts the toolbars by Index and each toolbar's buttons by CompareTo. Each toolbar is
        /// rendered as a table with id ClientID + "_cft" + index, a width equal to the control
        /// Width and class CssClass + "T". Picker instances are returned in render order.
        /// </summary>
        private List<ColorPicker> RenderToolbars(HtmlTextWriter writer)
        {
            List<ColorPicker> colorPickers = new List<ColorPicker>();
            ToolBars.Sort();
            ColorPicker colorPicker;
            foreach (RichTextBoxToolBar tb in ToolBars)
            {
                tb.Sort();
                writer.Write(Environment.NewLine);
                writer.Write("<table cellpadding='0' cellspacing='0' border='1' id='");
                writer.Write(this.ClientID);
                writer.Write("_cft");
                writer.Write(tb.Index);
                writer.Write("' style='width:");
                writer.Write(this.Width);
                writer.Write(";' class='");
                writer.Write(this.CssClass);
                writer.Write("T'><tr>");

                foreach (RichTextBoxButton button in tb)
                {
                    // The decamelized title is stored back on the button, so the next render
                    // decamelizes a title that has already been converted.
                    button.Title = ConvertUtilities.Decamelize(button.Title);
                    colorPicker = RenderButton(button, writer);
                    if (colorPicker != null)
                    {
                        colorPickers.Add(colorPicker);
                    }
                }
                // A trailing padding cell follows the buttons in each toolbar row.
                writer.Write("<td class='");
                writer.Write(this.CssClass);
                writer.Write("BtP'>&nbsp;</td>");

                writer.Write("</tr></table>");
            }

            return colorPickers;
        }

        /// <summary>
        /// Opens the outer table and writes the editable div, which is closed immediately. The
        /// textarea rendered next sits after it in the same cell. The div's blur hands focus state
        /// to CFEDivFocus and calls CFESync with false.
        /// </summary>
        private void RenderEditorBegin(HtmlTextWriter writer)
        {
            writer.Write("<table cellpadding='0' cellspacing='0' border='1'><tr><td>");
            writer.Write("<div onfocus=\"CFEDivFocus(this,true);\" onblur=\"CFEDivFocus(this,false);CFESync('");
            writer.Write(this.ClientID);
            writer.Write("',false);\"");
            if (!string.IsNullOrEmpty(this.EditorCssClass))
            {
                writer.Write("class='");
                writer.Write(EditorCssClass);
                writer.Write("' ");
            }
            writer.Write("style='width:");
            // The div is 4px narrower than Width (400 gives 396) and is AdjustWidth + 2 taller
            // than Height (200 gives 204).
            writer.Write(((int)Width.Value) - 4);
            writer.Write("px;height:");
            writer.Write(((int)Height.Value) + 2 + AdjustWidth);
            writer.Write("px;display:block;overflow-y:scroll;border:1px;' contenteditable='true' id='");
            writer.Write(ClientID);
            writer.Write("_cfd'>");
            writer.Write("</div>");
        }

        private void RenderEditorEnd(HtmlTextWriter writer)
        {
            // Closes the table opened by RenderEditorBegin, so the two calls must stay paired
            // around the textarea.
            writer.Write("</td></tr></table>");
        }

        /// <summary>
        /// Builds a per-instance function, CFEInit_ plus ClientID. It calls CFEInit with CssClass
        /// and ClientID, calls CFESync with true, and calls CFEShow only when the editor starts in
        /// source mode.
        /// </summary>
        private void RenderInitScripts(HtmlTextWriter writer, List<ColorPicker> colorPickers)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("function CFEInit_");
            // The function name uses ClientID, so two editors with the same ID in different
            // naming containers define distinct functions.
            sb.Append(this.ClientID);
            sb.Append("(){CFEInit('");
            sb.Append(this.CssClass);
            sb.Append("','");
            sb.Append(this.ClientID);
            sb.Append("');");
            sb.Append("CFESync('");
            sb.Append(this.ClientID);
            sb.Append("',true);");
            if (StartsInSourceMode)
            {
                sb.Append("CFEShow(document.getElementById('");
                sb.Append(this.ClientID);
                sb.Append("_cfd'),document.getElementById('");
                sb.Append(this.ClientID);
                sb.Append("'),true);");
            }
            sb.Append("};");
            // In the Ajax case, the script also calls the function at once and appends each
            // picker's init script. The registration key joins the type name and ClientID, so each
            // editor registers its own block.
            if (AjaxEnabled)
            {
                // The trace label uses ID, not ClientID.
                sb.Append("CFETrace('init:" + this.ID + "');");
                sb.Append("CFEInit_");
                sb.Append(this.ClientID);
                sb.Append("();");
                foreach (ColorPicker picker in colorPickers)
                {
                    sb.Append(ColorPicker.GetInitScript(picker, true));
                }
                AjaxUtilities.RegisterClientScriptBlock(this, this.GetType(), this.GetType().FullName + ":" + this.ClientID, sb.ToString(), true);
            }
            else
            {
                // In the non-Ajax case, the function is written inline, hooked to the window load
                // event through attachEvent, and followed by the pickers' init scripts.
                writer.Write("<script type='text/javascript'>");
                writer.Write(sb.ToString());
                writer.Write("window.attachEvent('onload',CFEInit_");
                writer.Write(this.ClientID);
                writer.Write(");");
                writer.Write("</script>");
                foreach (ColorPicker picker in colorPickers)
                {
                    ColorPicker.RenderInitScript(picker, writer);
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Defines a button or a separator to be use in a <see cref="RichTextBox"/>.
    /// </summary>
    public class RichTextBoxButton : IAttributeAccessor, IComparable
    {
        #region Fields

        /// <summary>
        /// Fields behind the properties below. Null title and image URL, and Unit.Empty sizes,
        /// select the derived defaults in the getters.
        /// </summary>
        private bool _isImageWebResource;
        private string _commandName;
        private string _title;
        private string _imageUrl;
        private Unit _width;
        private Unit _height;
        private int _index;
        private int _toolbarIndex;
        private System.Web.UI.AttributeCollection _attributes;

        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RichTextBoxButton"/> class.
        /// </summary>
        public RichTextBoxButton()
            : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RichTextBoxButton"/> class.
        /// </summary>
        /// <param name="commandName">Name of the command based on IE4 and IE5 command set.</param>
        public RichTextBoxButton(string commandName)
        {
            // The public constructors leave both indices at 0 and the web resource flag false.
            this._commandName = commandName;
        }

        internal RichTextBoxButton(string commandName, int toolbarIndex, int index, bool isImageWebResource)
        {
            // The values are stored directly, so the clamping in the ToolbarIndex and Index
            // setters does not apply here.
            this._commandName = commandName;
            this._toolbarIndex = toolbarIndex;
            this._index = index;
            this._isImageWebResource = isImageWebResource;
        }
        #endregion
        #region Properties

        /// <summary>
        /// Gets a value indicating whether this instance is a separator.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this is a separator; otherwise, <c>false</c>.
        /// </value>
        public bool IsSeparator
        {
            get
            {
                // A command name of exactly "-" marks a separator.
                return (CommandName == "-");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the ImageUrl refers to an embeded web resource.
        /// </summary>
        /// <value><c>true</c> if the ImageUrl refers to an embeded web resource; otherwise, <c>false</c>.</value>
        [Browsable(false)]
        public bool IsImageWebResource
        {
            get
            {
                return _isImageWebResource;
            }
            set
            {
                _isImageWebResource = value;
            }
        }

        /// <summary>
        /// Gets or sets the index in the toobar collection.
        /// </summary>
        /// <value>The index.</value>
        /// <remarks>Only zero and positive values are allowed : negative values are set to zero.</remarks>
        public int ToolbarIndex
        {
            get
            {
                return this._toolbarIndex;
            }
            set
            {
                // Negative values become 0. Changing ToolbarIndex after Add does not move the
                // button, because it is filed into a toolbar only when added.
                if (value < 0)
                {
                    this._toolbarIndex = 0;
                }
                else
                {
                    this._toolbarIndex = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the index.
        /// </summary>
        /// <value>The index.</value>
        /// <remarks>Only zero and positive values are allowed : negative values are set to zero.</remarks>
        public int Index
        {
            get
            {
                return this._index;
            }
            set
            {
                if (value < 0)
                {
                    this._index = 0;
                }
                else
                {
                    this._index = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of the command.
        /// </summary>
        /// <value>The name of the command.</value>
        /// <remarks>Can be one of the values defined in IE4 or IE5 html editing command set.</remarks>
        public string CommandName
        {
            get
            {
                return this._commandName;
            }
            set
            {
                this._commandName = value;
            }
        }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title
        {
            get
            {
                // When no title is set, a separator's title is "-", and any other title is the
                // command with its first letter capitalized ("undo" becomes "Undo"). This fallback
                // needs a non-empty CommandName.
                if (_title == null)
                {
                    if (this.IsSeparator)
                    {
                        return this.CommandName;
                    }
                    return Char.ToUpper(this.CommandName[0]) + this.CommandName.Substring(1);
                }
                return this._title;
            }
            set
            {
                this._title = value;
            }
        }

        /// <summary>
        /// Gets or sets the image URL.
        /// </summary>
        /// <value>The image URL.</value>
        public string ImageUrl
        {
            get
            {
                // When no URL is set, a separator uses "sep.png", and other buttons use the
                // lowercased command plus ".png" ("Cut" becomes "cut.png").
                if (_imageUrl == null)
                {
                    if (this.IsSeparator)
                    {
                        return "sep.png";
                    }
                    return this.CommandName.ToLower() + ".png";
                }
                return this._imageUrl;
            }
            set
            {
                this._imageUrl = value;
            }
        }

        /// <summary>
        /// Gets or sets the width.
        /// </summary>
        /// <value>The width.</value>
        public Unit Width
        {
            get
            {
                // An unset width, or one set to Unit.Empty, reads as 16 pixels.
                if (_width == Unit.Empty)
                {
                    return Unit.Pixel(16);
                }
                return _width;
            }
            set
            {
                _width = value;
            }
        }

        /// <summary>
        /// Gets or sets the height.
        /// </summary>
        /// <value>The height.</value>
        public Unit Height
        {
            get
            {
                if (_height == Unit.Empty)
                {
                    return Unit.Pixel(16);
                }
                return _height;
            }
            set
            {
                _height = value;
            }
        }

        /// <summary>
        /// Gets the attributes.
        /// </summary>
        /// <value>The attributes.</value>
        public System.Web.UI.AttributeCollection Attributes
        {
            get
            {
                if (this._attributes == null)
                {
                    // Created on first use and backed by a case-insensitive StateBag. RenderButton
                    // writes these attributes into the button's cell.
                    this._attributes = new System.Web.UI.AttributeCollection(new StateBag(true));
                }
                return this._attributes;
            }
        }

        #endregion
        #region Interface implementations

        /// <summary>
        /// Routes IAttributeAccessor calls to the Attributes collection.
        /// </summary>
        string IAttributeAccessor.GetAttribute(string key)
        {
            return this.Attributes[key];
        }

        void IAttributeAccessor.SetAttribute(string key, string value)
        {
            this.Attributes[key] = value;
        }
        #endregion
        #region Methods

        /// <summary>
        /// Compares to.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns>The relative order of the buttons, by toolbar index then index.</returns>
        public int CompareTo(object obj)
        {
            // Both null and non-button arguments throw ArgumentException. Example: (toolbar 0,
            // index 9) against (1, 10) returns -1 from the toolbar comparison, and the index is
            // compared only when the toolbars are equal.
            RichTextBoxButton button = obj as RichTextBoxButton;
            if (button == null)
            {
                throw new ArgumentException();
            }
            if (this.ToolbarIndex == button.ToolbarIndex)
            {
                int index = this.Index;
                return index.CompareTo(button.Index);
            }
            return (this.ToolbarIndex.CompareTo(button.ToolbarIndex));
        }
        #endregion

        #region Inner classes

        /// <summary>
        /// A list of buttons that dispatches each added button to its tool bar.
        /// </summary>
        public class RichTextBoxButtonList : List<RichTextBoxButton>
        {
            #region Fields
            /// <summary>
            /// The owning control, whose ToolBars list receives each added button.
            /// </summary>
            private RichTextBox _rtb;

            /// <summary>
            /// Initializes a new instance of the <see cref="RichTextBoxButtonList"/> class.
            /// </summary>
            /// <param name="rtb">The RTB.</param>
            public RichTextBoxButtonList(RichTextBox rtb)
            {
                this._rtb = rtb;
            }
            #endregion

            #region Methods
            /// <summary>
            /// Adds an item.
            /// </summary>
            /// <param name="item">The item.</param>
            public new void Add(RichTextBoxButton item)
            {
                // A null item goes into the list but is not filed into any toolbar.
                if (item == null)
                {
                    base.Add(item);
                }
                else
                {
                    base.Add(item);
                    CheckTb(item);
                }
            }

            private void CheckTb(RichTextBoxButton item)
            {
                // i counts the toolbars still missing. For example, with 1 toolbar and
                // ToolbarIndex 2, i is 2, so toolbars 1 and 2 are created before the add. An index
                // already covered gives i of zero or less, so nothing is created.
                int i = item.ToolbarIndex - _rtb.ToolBars.Count + 1;
                for (int it = 0; it < i; it++)
                {
                    // Each new toolbar's Index is its position in ToolBars, so the lookup by
                    // ToolbarIndex below finds the matching toolbar.
                    RichTextBoxToolBar tb = new RichTextBoxToolBar(_rtb.ToolBars.Count);
                    _rtb.ToolBars.Add(tb);
                }

                _rtb.ToolBars[item.ToolbarIndex].Add(item);
            }
            #endregion
        }
        #endregion

    }

    /// <summary>
    /// A tool bar containing buttons.
    /// </summary>
    public sealed class RichTextBoxToolBar : List<RichTextBoxButton>, IComparable
    {
        #region Fields
        /// <summary>
        /// Set once at construction. It is used for sorting and as the suffix of the toolbar table
        /// id.
        /// </summary>
        private int _index;
        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RichTextBoxToolBar"/> class.
        /// </summary>
        /// <param name="index">The index.</param>
        public RichTextBoxToolBar(int index)
        {
            this._index = index;
        }

        #endregion
        #region Properties

        /// <summary>
        /// Gets the index.
        /// </summary>
        /// <value>The index.</value>
        public int Index
        {
            get
            {
                return _index;
            }
        }
        #endregion
        #region Methods

        /// <summary>
        /// Compares to.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns>The relative order of the tool bars, by index.</returns>
        public int CompareTo(object obj)
        {
            RichTextBoxToolBar tb = obj as RichTextBoxToolBar;
            if (tb == null)
            {
                // Null and non-toolbar arguments both throw ArgumentNullException.
                throw new ArgumentNullException("tb");
            }
            return this.Index.CompareTo(tb.Index);
        }
        #endregion
    }
}
