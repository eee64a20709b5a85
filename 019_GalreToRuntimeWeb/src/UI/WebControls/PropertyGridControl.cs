/*
 * Renders an editable property grid for one object in an ASP.NET page and writes edited values
 * back on postback. Setting SelectedObject reflects the object into categorized lines.
 * CreateChildControls builds a table with a header, a grid of category and property rows, and a
 * help row holding Ok, Reset and Cancel buttons. Render emits a client-side array of line
 * descriptors and a hidden input, which the Ok button's client handler receives. PostedLines
 * deserializes the field of the same name from the next request, and OnBubbleEvent records which
 * button was pushed, copies posted values into the grid and raises Click. A caller can then use
 * SetObjectProperties to apply only writable posted values to an object.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Web.UI.WebControls;
using GalreTo.Runtime.Utilities;
using System.Reflection;
using System.ComponentModel;
using System.Web.UI;
using System.Web;
using System.Security;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Web.Resources;

namespace GalreTo.Runtime.Web.UI.WebControls
{
    /// <summary>
    /// Implements INamingContainer so the child buttons get IDs scoped under this control, which
    /// keeps several grids on one page apart and lets their commands bubble up here.
    /// </summary>
    public class PropertyGridControl : WebControl, INamingContainer
    {
        /// <summary>
        /// Each command name is also the visible text of its button in CreateHelp, and
        /// OnBubbleEvent compares CommandName against these exact strings.
        /// </summary>
        public const string OkButtonCommandName = "Ok";
        public const string CancelButtonCommandName = "Cancel";
        public const string ResetButtonCommandName = "Reset";

        private object _selectedObject;
        private TableStyle _mainTableStyle;
        private TableItemStyle _headerStyle;

        /// <summary>
        /// Lazily filled from the request by PostedLines and then reused for the life of this
        /// instance.
        /// </summary>
        private IDictionary<string, PropertyGridLine> _postedLines;

        /// <summary>
        /// Cached parse of CategoryFilteredList, built on the first read of FilteredCategories.
        /// </summary>
        private DistinctDictionary<string> _filteredCategories;

        private TableItemStyle _categoryHeaderButtonStyle;
        private TableItemStyle _categoryHeaderTextStyle;
        private TableItemStyle _expandableObjectButtonStyle;
        private TableItemStyle _objectNameStyle;
        private TableItemStyle _objectValueStyle;
        private TableItemStyle _objectReadOnlyValueStyle;
        private TableItemStyle _gridStyle;
        private TableItemStyle _helpStyle;
        private Style _okButtonStyle;
        private Style _resetButtonStyle;
        private Style _cancelButtonStyle;
        private Button _okButton;
        private Button _resetButton;
        private Button _cancelButton;
        /// <summary>
        /// Set only by OnBubbleEvent during the current request; nothing saves them to view state,
        /// so they start false on every request.
        /// </summary>
        private bool _okButtonPushed;
        private bool _resetButtonPushed;
        private bool _cancelButtonPushed;
        /// <summary>
        /// Key under which Click handlers are stored in the control's Events list; one shared
        /// instance keeps the key identical for every grid.
        /// </summary>
        private static readonly object EventClick;
        static PropertyGridControl()
        {
            EventClick = new object();
        }

        /// <summary>
        /// Handlers live in the inherited Events list, not a field, and fire for every command that
        /// bubbles through this control, including names other than the three button commands.
        /// </summary>
        public event CommandEventHandler Click
        {
            add { Events.AddHandler(EventClick, value); }
            remove { Events.RemoveHandler(EventClick, value); }
        }

        /// <summary>
        /// Maps a property path to the row built for it in CreateGrid, so UpdateGrid can rewrite
        /// that row's value cell later; lookups ignore case, and a later row with the same path
        /// replaces the earlier one.
        /// </summary>
        private Dictionary<string, TableRow> _gridRows = new Dictionary<string, TableRow>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Order matters: the descriptor script comes before the table, and the hidden input named
        /// by GetReturnClientId comes after it; PostedLines reads that same name from the next
        /// request.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            RenderPropertyGridLines(writer);
            base.Render(writer);
            writer.Write("<input type=\"hidden\" name=\"" + this.GetReturnClientId() + "\" id=\"" + this.GetReturnClientId() + "\"></input>");
        }

        /// <summary>
        /// Writes one script element declaring a global array named by GetDescriptorClientName,
        /// with one entry per reflected line across all categories, filtered ones included, in
        /// dictionary order rather than the sorted order used by CreateGrid. With three lines the
        /// output is var v&lt;ClientID&gt;=new Array(a,b,c); where each entry is whatever
        /// PropertyGridLine.Render writes.
        /// </summary>
        private void RenderPropertyGridLines(HtmlTextWriter writer)
        {
            // No object means no descriptor array at all, though Render still writes the hidden
            // input.
            if (_selectedObject == null)
                return;

            Dictionary<string, List<PropertyGridLine>> property = PropertyGridLine.Reflect(_selectedObject);

            writer.Write("<script language=\"javascript\" type=\"text/javascript\">var ");
            writer.Write(this.GetDescriptorClientName());
            writer.Write("=new Array(");

            int i = 0;
            foreach (List<PropertyGridLine> lines in property.Values)
            {
                foreach (PropertyGridLine line in lines)
                {
                    // The comma goes before every entry except the first, so the array has no
                    // trailing separator.
                    if (i > 0)
                        writer.Write(',');

                    // Evaluated against the current object just before rendering, so the
                    // descriptors carry its values at render time, not posted ones.
                    line.Evaluate(_selectedObject);
                    line.Render(writer);
                    i++;
                }
            }
            writer.Write(");</script>");
        }

        /// <summary>
        /// Adds the grid's script and stylesheet, both served as embedded web resources of the
        /// assembly that holds the SR type.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // The include is keyed by this type's full name, so every grid on the page uses the
            // same key.
            if (Page != null && !Page.ClientScript.IsClientScriptBlockRegistered(typeof(PropertyGridControl).FullName))
            {
                Page.ClientScript.RegisterClientScriptInclude(typeof(PropertyGridControl).FullName, Page.ClientScript.GetWebResourceUrl(typeof(SR), "GalreTo.Runtime.Web.Resources.cf-pg.js"));
            }

            // The stylesheet is added only when the page has a server-side head, and each control
            // instance adds its own link element.
            if (Page != null && Page.Header != null)
            {
                System.Web.UI.HtmlControls.HtmlLink link = new System.Web.UI.HtmlControls.HtmlLink();
                link.Href = Page.ClientScript.GetWebResourceUrl(typeof(SR), "GalreTo.Runtime.Web.Resources.cf-pg.css");
                link.Attributes.Add("type", "text/css");
                link.Attributes.Add("rel", "stylesheet");
                Page.Header.Controls.Add(link);
            }
        }


        /// <summary>
        /// Same as the two-argument overload with throwOnError false.
        /// </summary>
        public void SetObjectProperties(object obj)
        {
            this.SetObjectProperties(obj, false);
        }

        /// <summary>
        /// Copies posted values onto obj and is valid only during a postback; otherwise it throws
        /// InvalidOperationException. A posted line is applied only when its path names a writable
        /// property reflected from obj itself, compared without case, so paths for read-only or
        /// unknown properties are skipped. For example, if obj reflects a writable Name and a
        /// read-only Id and the post contains both, only Name is set.
        /// </summary>
        public void SetObjectProperties(object obj, bool throwOnError)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            if (Page == null || !Page.IsPostBack)
                throw new InvalidOperationException();

            Dictionary<string, PropertyGridLine> editableLines = GetEditableLines(obj);
            foreach (PropertyGridLine line in this.PostedLines.Values)
            {
                if (line.PropertyPath == null || !editableLines.ContainsKey(line.PropertyPath))
                    continue;

                // throwOnError is passed straight through, so the reaction to a failed conversion
                // or assignment is decided by AssemblyUtilities.SetPropertyValue.
                AssemblyUtilities.SetPropertyValue(obj, line.PropertyPath, line.Value, BindingFlags.Instance | BindingFlags.Public, throwOnError);
            }
        }

        /// <summary>
        /// Builds the set of writable paths of obj: lines with no path or flagged IsReadOnly are
        /// left out, and if two categories yield the same path, ignoring case, the later one wins.
        /// </summary>
        private static Dictionary<string, PropertyGridLine> GetEditableLines(object obj)
        {
            Dictionary<string, PropertyGridLine> editableLines = new Dictionary<string, PropertyGridLine>(StringComparer.OrdinalIgnoreCase);
            foreach (List<PropertyGridLine> lines in PropertyGridLine.Reflect(obj).Values)
            {
                foreach (PropertyGridLine line in lines)
                {
                    if (line.PropertyPath != null && (line.Options & PropertyGridLineOptions.IsReadOnly) == 0)
                    {
                        editableLines[line.PropertyPath] = line;
                    }
                }
            }
            return editableLines;
        }

        /// <summary>
        /// Static variant that needs no page or request: it deserializes text with the same
        /// PropertyGridLine.Deserialize used by PostedLines and applies the same writable-path
        /// filter.
        /// </summary>
        public static void SetObjectProperties(object obj, bool throwOnError, string text)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            Dictionary<string, PropertyGridLine> editableLines = GetEditableLines(obj);
            foreach (PropertyGridLine line in PropertyGridLine.Deserialize(text).Values)
            {
                if (line.PropertyPath == null || !editableLines.ContainsKey(line.PropertyPath))
                    continue;

                AssemblyUtilities.SetPropertyValue(obj, line.PropertyPath, line.Value, BindingFlags.Instance | BindingFlags.Public, throwOnError);
            }
        }

        /// <summary>
        /// Setting a non-null object reflects it and refreshes the value cells of rows that already
        /// exist. Before CreateChildControls has run, _gridRows is empty, so this only stores the
        /// object and CreateGrid reads it later. Setting null clears the object but leaves existing
        /// rows untouched.
        /// </summary>
        public object SelectedObject
        {
            get { return _selectedObject; }
            set
            {
                _selectedObject = value;
                if (_selectedObject != null)
                {
                    Dictionary<string, List<PropertyGridLine>> property = PropertyGridLine.Reflect(_selectedObject);

                    foreach (List<PropertyGridLine> lines in property.Values)
                    {
                        UpdateGrid(_selectedObject, lines, true);
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites the value cell of each row whose path is already in _gridRows. Index 2 is that
        /// cell because CreateObjectRow adds a button cell and a name cell first. Lines with no row
        /// are ignored. With evaluate false, obj is not used and each line keeps the value it
        /// already carries, which is how OnBubbleEvent shows posted values.
        /// </summary>
        private void UpdateGrid(object obj, IEnumerable<PropertyGridLine> lines, bool evaluate)
        {
            TableRow row;
            foreach (PropertyGridLine line in lines)
            {
                if (evaluate)
                {
                    line.Evaluate(obj);
                }

                if (_gridRows.TryGetValue(line.PropertyPath, out row))
                {
                    row.Cells[2].Text = HttpUtility.HtmlEncode(line.Value);
                }
            }
        }

        /// <summary>
        /// Like the other flags below, the value lives in view state, and an unset entry reads as
        /// the default, here true.
        /// </summary>
        [DefaultValue(true)]
        [Category("Behavior")]
        public bool ShowOkButton
        {
            get
            {
                object o = ViewState["ShowOkButton"];
                if (o == null)
                    return true;

                return (bool)o;
            }
            set
            {
                ViewState["ShowOkButton"] = value;
            }
        }

        [Category("Behavior")]
        [DefaultValue(true)]
        public bool ShowResetButton
        {
            get
            {
                object o = ViewState["ShowResetButton"];
                if (o == null)
                    return true;

                return (bool)o;
            }
            set
            {
                ViewState["ShowResetButton"] = value;
            }
        }

        /// <summary>
        /// Meaningful only after OnBubbleEvent has run in the current request.
        /// </summary>
        public bool ResetButtonPushed
        {
            get { return _resetButtonPushed; }
        }

        public bool CancelButtonPushed
        {
            get { return _cancelButtonPushed; }
        }

        public bool OkButtonPushed
        {
            get { return _okButtonPushed; }
        }

        [Category("Behavior")]
        [DefaultValue(true)]
        public bool ShowHelp
        {
            get
            {
                object o = ViewState["ShowHelp"];
                if (o == null)
                    return true;

                return (bool)o;
            }
            set
            {
                ViewState["ShowHelp"] = value;
            }
        }

        [Category("Behavior")]
        [DefaultValue(true)]
        public bool ShowCancelButton
        {
            get
            {
                object o = ViewState["ShowCancelButton"];
                if (o == null)
                    return true;

                return (bool)o;
            }
            set
            {
                ViewState["ShowCancelButton"] = value;
            }
        }

        /// <summary>
        /// HTML-encoded before display by CreateHeader; an empty value suppresses the header row
        /// entirely.
        /// </summary>
        [Category("Appearance")]
        [DefaultValue("")]
        public string HeaderText
        {
            get
            {
                object o = ViewState["HeaderText"];
                if (o == null)
                    return string.Empty;

                return (string)o;
            }
            set
            {
                ViewState["HeaderText"] = value;
            }
        }

        /// <summary>
        /// Comma-separated category names hidden from the grid. FilteredCategories parses it once
        /// per instance, so a change made after that first read is not seen.
        /// </summary>
        [Category("Behavior")]
        [DefaultValue("")]
        public string CategoryFilteredList
        {
            get
            {
                object o = ViewState["CategoryFilteredList"];
                if (o == null)
                    return string.Empty;

                return (string)o;
            }
            set
            {
                ViewState["CategoryFilteredList"] = value;
            }
        }

        [Category("Behavior")]
        [DefaultValue("")]
        public string CategoryClosedList
        {
            get
            {
                object o = ViewState["CategoryClosedList"];
                if (o == null)
                    return string.Empty;

                return (string)o;
            }
            set
            {
                ViewState["CategoryClosedList"] = value;
            }
        }

        [DefaultValue(true)]
        public bool HeaderVisible
        {
            get
            {
                object o = ViewState["HeaderVisible"];
                if (o == null)
                    return true;

                return (bool)o;
            }
            set
            {
                ViewState["HeaderVisible"] = value;
            }
        }

        [DefaultValue(true)]
        public bool HelpVisible
        {
            get
            {
                object o = ViewState["HelpVisible"];
                if (o == null)
                    return true;

                return (bool)o;
            }
            set
            {
                ViewState["HelpVisible"] = value;
            }
        }

        /// <summary>
        /// Created on first read and, if view state is already being tracked, told to track its own
        /// changes. Reading this getter even without setting anything makes the Ok button, and the
        /// Reset and Cancel fallbacks, use this empty style in place of the default CSS class.
        /// </summary>
        [DefaultValue(null)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [Category("Styles")]
        [NotifyParentProperty(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Style OkButtonStyle
        {
            get
            {
                if (_okButtonStyle == null)
                {
                    _okButtonStyle = new Style();
                    if (IsTrackingViewState)
                        ((IStateManager)_okButtonStyle).TrackViewState();
                }
                return _okButtonStyle;
            }
        }

        [DefaultValue(null)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [Category("Styles")]
        [NotifyParentProperty(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Style CancelButtonStyle
        {
            get
            {
                if (_cancelButtonStyle == null)
                {
                    _cancelButtonStyle = new Style();
                    if (IsTrackingViewState)
                        ((IStateManager)_cancelButtonStyle).TrackViewState();
                }
                return _cancelButtonStyle;
            }
        }

        [DefaultValue(null)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [Category("Styles")]
        [NotifyParentProperty(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Style ResetButtonStyle
        {
            get
            {
                if (_resetButtonStyle == null)
                {
                    _resetButtonStyle = new Style();
                    if (IsTrackingViewState)
                        ((IStateManager)_resetButtonStyle).TrackViewState();
                }
                return _resetButtonStyle;
            }
        }

        [DefaultValue(null)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [Category("Styles")]
        [NotifyParentProperty(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public TableStyle MainTableStyle
        {
            get
            {
                if (_mainTableStyle == null)
                {
                    _mainTableStyle = new TableStyle();
                    if (IsTrackingViewState)
                        ((IStateManager)_mainTableStyle).TrackViewState();
                }
                return _mainTableStyle;
            }
        }

        /// <summary>
        /// Unlike the button and main-table styles, the TableItemStyle getters from here on never
        /// start view-state tracking on the new style. As with those, merely reading the getter
        /// creates the style, and from then on that part no longer gets its default cf-pg CSS
        /// class.
        /// </summary>
        [DefaultValue(null)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [Category("Styles")]
        [NotifyParentProperty(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public TableItemStyle HeaderStyle
        {
            get
            {
                if (_headerStyle == null)
                {
                    _headerStyle = new TableItemStyle();
                }
                return _headerStyle;
            }
        }

        [DefaultValue(null)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [Category("Styles")]
        [NotifyParentProperty(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public TableItemStyle CategoryHeaderButtonStyle
        {
            get
            {
                if (_categoryHeaderButtonStyle == null)
                {
                    _categoryHeaderButtonStyle = new TableItemStyle();
                }
                return _categoryHeaderButtonStyle;
            }
        }

        [DefaultValue(null)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [Category("Styles")]
        [NotifyParentProperty(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public TableItemStyle CategoryHeaderTextStyle
        {
            get
            {
                if (_categoryHeaderTextStyle == null)
                {
                    _categoryHeaderTextStyle = new TableItemStyle();
                }
                return _categoryHeaderTextStyle;
            }
        }

        [DefaultValue(null)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [Category("Styles")]
        [NotifyParentProperty(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public TableItemStyle ExpandableObjectButtonStyle
        {
            get
            {
                if (_expandableObjectButtonStyle == null)
                {
                    _expandableObjectButtonStyle = new TableItemStyle();
                }
                return _expandableObjectButtonStyle;
            }
        }

        [DefaultValue(null)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [Category("Styles")]
        [NotifyParentProperty(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public TableItemStyle ObjectNameStyle
        {
            get
            {
                if (_objectNameStyle == null)
                {
                    _objectNameStyle = new TableItemStyle();
                }
                return _objectNameStyle;
            }
        }

        [DefaultValue(null)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [Category("Styles")]
        [NotifyParentProperty(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public TableItemStyle ObjectValueStyle
        {
            get
            {
                if (_objectValueStyle == null)
                {
                    _objectValueStyle = new TableItemStyle();
                }
                return _objectValueStyle;
            }
        }

        [DefaultValue(null)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [Category("Styles")]
        [NotifyParentProperty(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public TableItemStyle ObjectReadOnlyValueStyle
        {
            get
            {
                if (_objectReadOnlyValueStyle == null)
                {
                    _objectReadOnlyValueStyle = new TableItemStyle();
                }
                return _objectReadOnlyValueStyle;
            }
        }

        [DefaultValue(null)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [Category("Styles")]
        [NotifyParentProperty(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public TableItemStyle GridStyle
        {
            get
            {
                if (_gridStyle == null)
                {
                    _gridStyle = new TableItemStyle();
                }
                return _gridStyle;
            }
        }

        [DefaultValue(null)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [Category("Styles")]
        [NotifyParentProperty(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public TableItemStyle HelpStyle
        {
            get
            {
                if (_helpStyle == null)
                {
                    _helpStyle = new TableItemStyle();
                }
                return _helpStyle;
            }
        }

        /// <summary>
        /// Merges the control's own style first, and MergeStyle only fills values the table has not
        /// set yet, so the control's settings take precedence over MainTableStyle. Without
        /// MainTableStyle, the class cf-pg-main is assigned after the merge and replaces any
        /// CssClass taken from the control.
        /// </summary>
        private Table CreateMainTable()
        {
            Table table = new Table();
            table.MergeStyle(this.ControlStyle);
            if (_mainTableStyle != null)
                table.MergeStyle(_mainTableStyle);
            else
                table.CssClass = "cf-pg-main";
            return table;
        }

        /// <summary>
        /// Builds a single outer table whose rows are, in order, the optional header, the grid and
        /// the optional help row; the grid row is always present.
        /// </summary>
        protected override void CreateChildControls()
        {
            Table table = CreateMainTable();
            TableRow header = this.CreateHeader();
            if (header != null)
            {
                table.Rows.Add(header);
            }
            TableRow grid = this.CreateGrid();
            table.Rows.Add(grid);
            TableRow help = this.CreateHelp();
            if (help != null)
            {
                table.Rows.Add(help);
            }
            this.Controls.Add(table);
        }

        /// <summary>
        /// Returns null when HeaderText is empty, so the table gets no header row.
        /// </summary>
        private TableRow CreateHeader()
        {
            if (string.IsNullOrEmpty(HeaderText))
                return null;

            TableRow row = new TableRow();
            TableCell headerText = new TableCell();
            if (_headerStyle != null)
            {
                headerText.MergeStyle(_headerStyle);
            }
            else
            {
                headerText.CssClass = "cf-pg-header";
            }
            headerText.Text = HttpUtility.HtmlEncode(this.HeaderText);
            row.Cells.Add(headerText);
            return row;
        }

        /// <summary>
        /// The inner table has no padding, spacing or border, uses fixed layout, and carries the id
        /// from GetGridClientId that the Ok button passes to cfpgOk.
        /// </summary>
        private TableRow CreateGrid()
        {
            TableRow row = new TableRow();
            TableCell cell = new TableCell();
            if (_gridStyle != null)
            {
                cell.MergeStyle(_gridStyle);
            }
            else
            {
                cell.CssClass = "cf-pg-grid";
            }
            row.Cells.Add(cell);

            Table table = new Table();
            table.CellPadding = 0;
            table.CellSpacing = 0;
            table.BorderWidth = 0;
            table.Style["table-layout"] = "fixed";
            table.Attributes["id"] = GetGridClientId();

            // Without a selected object the outer cell stays empty, because the inner table is
            // never added to it.
            if (_selectedObject == null)
                return row;

            TableRow tableRow;
            Dictionary<string, List<PropertyGridLine>> property = PropertyGridLine.Reflect(_selectedObject);
            List<string> categoryNames = new List<string>(property.Keys);
            // Categories appear sorted with the default string comparer, while the lines within a
            // category keep the order Reflect gave them.
            categoryNames.Sort();

            PropertyGridLine line;
            foreach (string categoryName in categoryNames)
            {
                if (FilteredCategories.Contains(categoryName))
                    continue;

                tableRow = this.CreateCategoryHeader(categoryName);
                table.Rows.Add(tableRow);

                foreach (PropertyGridLine ci in property[categoryName])
                {
                    ci.Evaluate(this.SelectedObject);
                    // _okButtonPushed is true here only when the grid is built after an Ok command
                    // has bubbled in the same request, and then the posted value replaces the
                    // evaluated one. When the rows already exist at that point, OnBubbleEvent does
                    // the same through UpdateGrid.
                    if (this._okButtonPushed && this.PostedLines.TryGetValue(ci.PropertyPath, out line))
                    {
                        ci.Value = line.Value;
                    }
                    tableRow = this.CreateObjectRow(ci);
                    // Registered so later UpdateGrid calls can find this row's value cell.
                    _gridRows[ci.PropertyPath] = tableRow;
                    table.Rows.Add(tableRow);
                }
            }
            cell.Controls.Add(table);
            return row;
        }

        /// <summary>
        /// Returns null when ShowHelp is false, so none of the three buttons is created, the
        /// protected button properties stay null and no command can bubble from them. Otherwise the
        /// row holds a help cell, which client script finds by the id from GetHelpClientId, and a
        /// right-aligned cell for the buttons.
        /// </summary>
        protected virtual TableRow CreateHelp()
        {
            if (!this.ShowHelp)
                return null;

            TableRow row = new TableRow();
            TableCell cell = new TableCell();
            if (_helpStyle != null)
            {
                cell.MergeStyle(_helpStyle);
            }
            else
            {
                cell.CssClass = "cf-pg-help";
            }
            row.Cells.Add(cell);

            Table buttonsTable = new Table();
            buttonsTable.CellPadding = 0;
            buttonsTable.CellSpacing = 0;
            buttonsTable.BorderWidth = 0;
            buttonsTable.Width = Unit.Percentage(100);
            cell.Controls.Add(buttonsTable);

            TableRow buttonsRow = new TableRow();
            buttonsTable.Rows.Add(buttonsRow);

            TableCell helpCell = new TableCell();
            helpCell.Attributes["id"] = this.GetHelpClientId();
            buttonsRow.Cells.Add(helpCell);

            TableCell buttonCell = new TableCell();
            buttonCell.HorizontalAlign = HorizontalAlign.Right;
            buttonCell.VerticalAlign = VerticalAlign.Top;
            buttonCell.Style["padding-left"] = "10px";
            buttonsRow.Cells.Add(buttonCell);


            if (this.ShowOkButton)
            {
                _okButton = new Button();
                _okButton.Text = PropertyGridControl.OkButtonCommandName;
                // The leading return lets cfpgOk cancel the postback by returning false. It
                // receives the descriptor array, the hidden input written by Render and the grid
                // table.
                _okButton.OnClientClick = "return cfpgOk(" + this.GetDescriptorClientName() + ",document.getElementById('" + this.GetReturnClientId() + "'),document.getElementById('" + this.GetGridClientId() + "'));";
                _okButton.CommandName = PropertyGridControl.OkButtonCommandName;
                if (_okButtonStyle != null)
                {
                    _okButton.MergeStyle(_okButtonStyle);
                }
                else
                {
                    _okButton.CssClass = "cf-pg-hb";
                }
                buttonCell.Controls.Add(_okButton);
            }

            if (this.ShowResetButton)
            {
                _resetButton = new Button();
                _resetButton.Text = PropertyGridControl.ResetButtonCommandName;
                _resetButton.CommandName = PropertyGridControl.ResetButtonCommandName;
                // Reset and Cancel fall back to OkButtonStyle when their own style was never
                // created, so styling the Ok button alone styles all three.
                if (_resetButtonStyle != null)
                {
                    _resetButton.MergeStyle(_resetButtonStyle);
                }
                else if (_okButtonStyle != null)
                {
                    _resetButton.MergeStyle(_okButtonStyle);
                }
                else
                {
                    _resetButton.CssClass = "cf-pg-hb";
                }
                buttonCell.Controls.Add(_resetButton);
            }

            if (this.ShowCancelButton)
            {
                _cancelButton = new Button();
                _cancelButton.Text = PropertyGridControl.CancelButtonCommandName;
                _cancelButton.CommandName = PropertyGridControl.CancelButtonCommandName;
                if (_cancelButtonStyle != null)
                {
                    _cancelButton.MergeStyle(_cancelButtonStyle);
                }
                else if (_okButtonStyle != null)
                {
                    _cancelButton.MergeStyle(_okButtonStyle);
                }
                else
                {
                    _cancelButton.CssClass = "cf-pg-hb";
                }
                buttonCell.Controls.Add(_cancelButton);
            }

            return row;
        }

        /// <summary>
        /// Null until CreateHelp runs with ShowHelp true and the matching Show flag true; the same
        /// holds for ResetButton and OkButton.
        /// </summary>
        protected Button CancelButton
        {
            get
            {
                return _cancelButton;
            }
        }

        protected Button ResetButton
        {
            get
            {
                return _resetButton;
            }
        }

        protected Button OkButton
        {
            get
            {
                return _okButton;
            }
        }

        /// <summary>
        /// For a command from any child, records which known button was pushed and raises Click
        /// with the same arguments. It still returns the base result, so the event keeps bubbling
        /// to parents. An unknown command name sets no flag but still raises Click.
        /// </summary>
        protected override bool OnBubbleEvent(object source, EventArgs args)
        {
            CommandEventArgs ce = args as CommandEventArgs;
            if (ce != null)
            {
                if (ce.CommandName == PropertyGridControl.OkButtonCommandName)
                {
                    _okButtonPushed = true;
                    // Shows the posted values in rows already built, without re-evaluating any
                    // object.
                    this.UpdateGrid(null, this.PostedLines.Values, false);
                }
                else if (ce.CommandName == PropertyGridControl.ResetButtonCommandName)
                    _resetButtonPushed = true;
                else if (ce.CommandName == PropertyGridControl.CancelButtonCommandName)
                    _cancelButtonPushed = true;

                this.OnClick(ce);
            }
            return base.OnBubbleEvent(source, args);
        }

        /// <summary>
        /// Read from the current HTTP request under the hidden-input name from GetReturnClientId,
        /// then cached in _postedLines for later reads by CreateGrid, OnBubbleEvent and
        /// SetObjectProperties.
        /// </summary>
        public IDictionary<string, PropertyGridLine> PostedLines
        {
            get
            {
                if (_postedLines == null)
                {
                    _postedLines = PropertyGridLine.Deserialize(HttpContext.Current.Request[this.GetReturnClientId()]);
                }
                return _postedLines;
            }
        }

        /// <summary>
        /// Looks up the delegate stored under EventClick; with no subscribers nothing happens.
        /// </summary>
        private void OnClick(CommandEventArgs e)
        {
            CommandEventHandler handler1 = (CommandEventHandler)Events[EventClick];
            if (handler1 != null)
            {
                handler1(this, e);
            }
        }

        /// <summary>
        /// Returns markup for an image from the embedded p.gif resource, sized by the two given
        /// strings, which CreateCategoryHeader uses to give its button cell a size. The strings go
        /// into the attributes without encoding.
        /// </summary>
        private string GetMinWidth(string width, string height)
        {
            return "<img border=\"0\" width=\"" + width + "\" height=\"" + height + "\" src=\"" + Page.ClientScript.GetWebResourceUrl(typeof(SR), "GalreTo.Runtime.Web.Resources.p.gif") + "\" />";
        }

        protected DistinctDictionary<string> FilteredCategories
        {
            get
            {
                if (this._filteredCategories == null)
                    _filteredCategories = GalreTo.Runtime.Utilities.ConvertUtilities.SplitToDistinctDictionary(this.CategoryFilteredList, ',');

                return this._filteredCategories;
            }
        }

        /// <summary>
        /// Builds the clickable header row for one category; the category attribute and the
        /// cfpgToggle handler are read by client script. The button cell holds a spacer image that
        /// is 20 by 20 unless CategoryHeaderButtonStyle sets a width or height; for example, a
        /// Width of 30px gives the text 30px through Unit.ToString. The text cell spans two columns
        /// so it lines up with the name and value cells of the property rows beneath it.
        /// </summary>
        private TableRow CreateCategoryHeader(string category)
        {
            TableRow row = new TableRow();
            row.Attributes["category"] = category;
            row.Attributes["onclick"] = "cfpgToggle(this);";

            TableCell buttonCell = new TableCell();
            string buttonWidth = "20";
            string buttonHeight = "20";
            if (_categoryHeaderButtonStyle != null)
            {
                buttonCell.MergeStyle(_categoryHeaderButtonStyle);
                if (!this._categoryHeaderButtonStyle.Width.IsEmpty)
                {
                    buttonWidth = this._categoryHeaderButtonStyle.Width.ToString();
                }
                if (!this._categoryHeaderButtonStyle.Height.IsEmpty)
                {
                    buttonHeight = this._categoryHeaderButtonStyle.Height.ToString();
                }
            }
            else
            {
                buttonCell.CssClass = "cf-pg-catb";
            }
            buttonCell.Text = this.GetMinWidth(buttonWidth, buttonHeight) + "&nbsp;";
            row.Cells.Add(buttonCell);

            TableCell textCell = new TableCell();
            textCell.ColumnSpan = 2;
            textCell.Text = HttpUtility.HtmlEncode(category);
            if (_categoryHeaderTextStyle != null)
            {
                textCell.MergeStyle(_categoryHeaderTextStyle);
            }
            else
            {
                textCell.CssClass = "cf-pg-catt";
            }
            row.Cells.Add(textCell);
            return row;
        }

        /// <summary>
        /// Each client name is a one-letter prefix plus ClientID. With ClientID grid1 the names are
        /// vgrid1 (script array variable), hgrid1 (help cell), ggrid1 (grid table) and rgrid1
        /// (hidden input), so distinct ClientIDs keep several grids apart.
        /// </summary>
        protected string GetDescriptorClientName()
        {
            return "v" + this.ClientID;
        }

        protected string GetHelpClientId()
        {
            return "h" + this.ClientID;
        }

        protected string GetGridClientId()
        {
            return "g" + this.ClientID;
        }

        protected string GetReturnClientId()
        {
            return "r" + this.ClientID;
        }

        /// <summary>
        /// Builds one property row with three cells, an empty first cell, the name and the value,
        /// which is the order UpdateGrid relies on when it writes Cells[2]. The path attribute lets
        /// client script match the row to its descriptor.
        /// </summary>
        private TableRow CreateObjectRow(PropertyGridLine ci)
        {
            TableRow row = new TableRow();
            row.Attributes["path"] = ci.PropertyPath;
            TableCell clickButton = new TableCell();
            row.Cells.Add(clickButton);

            TableCell nameCell = new TableCell();
            nameCell.Attributes["title"] = ci.Description;
            // Passes the descriptor array, this cell and the help cell id to cfpgSelectName; key
            // presses go to cfpgNameKey.
            nameCell.Attributes["onclick"] = "cfpgSelectName(" + this.GetDescriptorClientName() + ",this,'" + this.GetHelpClientId() + "',true);";
            nameCell.Attributes["onkeydown"] = "cfpgNameKey(this,event);";
            if (_objectNameStyle != null)
            {
                nameCell.MergeStyle(_objectNameStyle);
            }
            else
            {
                nameCell.CssClass = "cf-pg-name";
            }
            // Falls back to the property path when no display name is set.
            nameCell.Text = HttpUtility.HtmlEncode(string.IsNullOrEmpty(ci.DisplayName) ? ci.PropertyPath : ci.DisplayName);
            row.Cells.Add(nameCell);

            TableCell valueCell = new TableCell();
            // Read-only lines get the read-only style or the class cf-pg-rovalue. The flag is the
            // same IsReadOnly option that GetEditableLines uses to refuse writes.
            if ((ci.Options & PropertyGridLineOptions.IsReadOnly) != 0)
            {
                if (_objectReadOnlyValueStyle != null)
                {
                    valueCell.MergeStyle(_objectReadOnlyValueStyle);
                }
                else
                {
                    valueCell.CssClass = "cf-pg-rovalue";
                }
            }
            else
            {
                if (_objectValueStyle != null)
                {
                    valueCell.MergeStyle(_objectValueStyle);
                }
                else
                {
                    valueCell.CssClass = "cf-pg-value";
                }
            }
            // A null value leaves the cell empty.
            if (ci.Value != null)
            {
                valueCell.Text = HttpUtility.HtmlEncode(ci.Value.ToString());
            }
            // Clicking the value passes its previousSibling, the name cell, so a click on either
            // cell selects the same property.
            valueCell.Attributes["onclick"] = "cfpgSelectName(" + this.GetDescriptorClientName() + ",this.previousSibling,'" + this.GetHelpClientId() + "',true);";
            row.Cells.Add(valueCell);
            return row;
        }
    }
}
