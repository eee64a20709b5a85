/*
 * Renders a collection of Tab controls either as a horizontal tab header with one content row per
 * tab, or, when DisplayTabsAsGroups is set, as a column of grouping boxes. OnInit links the script
 * and stylesheet. The child table is built by CreateChildControls, which only places the tabs, or
 * by OnDataBinding, which rebuilds the tree and binds each tab. In header layout each tab is given
 * its header cell and content row, and RenderChildren writes their client IDs into a script array
 * named by TabId that every header cell's onclick receives. Selection and layout flags live in
 * ViewState.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using GalreTo.Runtime.Web.Utilities;

namespace GalreTo.Runtime.Web.UI.WebControls
{
    /// <summary>
    /// Defines the tab strip control.
    /// </summary>
    [ParseChildren(true)]
    public class TabStrip : Control, INamingContainer
    {
        /// <summary>
        /// Every CSS class the control emits starts with this prefix, either directly or through
        /// tabClass and class2; for example the selected tab's label cell gets "cfts-stab", and its
        /// top-left edge gets "cfts-stab-tl0" when it is the first tab.
        /// </summary>
        public const string Prefix = "cfts-";
        /// <summary>
        /// Manifest resource names of the embedded script and stylesheet, resolved through
        /// GetWebResourceUrl only when ScriptUrl or CssUrl is null or empty.
        /// </summary>
        internal const string js = "GalreTo.Runtime.Web.Resources.TabStrip.js";
        internal const string css = "GalreTo.Runtime.Web.Resources.TabStrip.css";
        /// <summary>
        /// Non-breaking space written into otherwise empty decorative cells so that no cell renders
        /// empty; it is also appended after group header text.
        /// </summary>
        private const string Nbsp = "&nbsp;";

        /// <summary>
        /// Tab list read by both layout builders and by RenderChildren; markup fills it through the
        /// inner Tabs element, since the class is marked ParseChildren(true).
        /// </summary>
        private TabCollection _tabs;
        /// <summary>
        /// Subsets of Panels that TopPanels and BottomPanels compute on first access and never
        /// recompute for this instance, so panels added or moved afterwards are not seen by the
        /// layout.
        /// </summary>
        private TabPanel[] _topPanels;
        private TabPanel[] _bottomPanels;

        /// <summary>
        /// Initializes a new instance of the <see cref="TabStrip"/> class.
        /// </summary>
        public TabStrip()
        {
            // Both the script and the stylesheet are registered unless markup or code sets these
            // to false, and tabs with an empty HeaderWidth fall back to 50 pixels.
            _tabs = new TabCollection();
            _panels = new TabPanelCollection();
            RegisterCss = true;
            RegisterScript = true;
            DefaultHeaderWidth = Unit.Pixel(50);
        }

        /// <summary>
        /// Gets the URL to the CSS resource.
        /// </summary>
        /// <returns></returns>
        protected virtual string GetCssResourceUrl()
        {
            // A non-empty CssUrl replaces the embedded stylesheet entirely; null or empty falls
            // back to the web resource URL built from the css resource name.
            if (!string.IsNullOrEmpty(CssUrl))
            {
                return CssUrl;
            }
            return Page.ClientScript.GetWebResourceUrl(typeof(TabStrip), css);
        }

        /// <summary>
        /// Gets the URL to the Java script resource.
        /// </summary>
        /// <returns></returns>
        protected virtual string GetScriptResourceUrl()
        {
            // Same rule as GetCssResourceUrl: a non-empty ScriptUrl wins, otherwise the embedded
            // js resource is used.
            if (!string.IsNullOrEmpty(ScriptUrl))
            {
                return ScriptUrl;
            }
            return Page.ClientScript.GetWebResourceUrl(typeof(TabStrip), js);
        }

        /// <summary>
        /// Gets the web image URL.
        /// </summary>
        /// <param name="page">The page.</param>
        /// <param name="image">The image.</param>
        /// <returns></returns>
        public static string GetWebResourceUrl(Page page, string image)
        {
            // The image name is appended to the resource namespace, so "x.gif" becomes
            // "GalreTo.Runtime.Web.Resources.x.gif"; a null image throws, while a null page
            // switches to WebUtilities instead of the page's ClientScript.
            if (image == null)
            {
                throw new ArgumentNullException("image");
            }
            if (page != null)
            {
                return page.ClientScript.GetWebResourceUrl(typeof(TabStrip), "GalreTo.Runtime.Web.Resources." + image);
            }
            return WebUtilities.GetWebResourceUrl(typeof(TabStrip), "GalreTo.Runtime.Web.Resources." + image);
        }

        /// <summary>Handles the Init event of the Page object.</summary>
        /// <param name="e">The event data.</param>
        protected override void OnInit(EventArgs e)
        {
            // The include is registered with the control type's full name as key, so every strip
            // of one type on a page uses the same key, and ClientScriptManager keeps only the
            // first include registered under a key.
            if (RegisterScript && !Page.ClientScript.IsClientScriptBlockRegistered(this.GetType().FullName))
            {
                Page.ClientScript.RegisterClientScriptInclude(this.GetType().FullName, GetScriptResourceUrl());
            }
            // Only a page whose head runs at the server gets the stylesheet; otherwise Page.Header
            // is null and no link is added. Each strip instance adds its own link element here.
            if (RegisterCss && Page.Header != null)
            {
                HtmlLink link = new HtmlLink();
                link.Href = GetCssResourceUrl();
                link.Attributes.Add("type", "text/css");
                link.Attributes.Add("rel", "stylesheet");
                Page.Header.Controls.Add(link);
            }
            // Without view state the tabs' bound content is not restored on postback, so the strip
            // is flagged to rebind; OnPreRender then calls DataBind through EnsureDataBound.
            if (!IsViewStateEnabled && Page.IsPostBack)
            {
                RequiresDataBinding = true;
            }
            base.OnInit(e);
        }

        /// <summary>
        /// Gets or set the CSS URL.
        /// </summary>
        /// <value>The CSS URL.</value>
        public string CssUrl { get; set; }

        /// <summary>
        /// Gets or sets the script URL.
        /// </summary>
        /// <value>The script URL.</value>
        public string ScriptUrl { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the script should be registered.
        /// </summary>
        /// <value><c>true</c> if the script should be register; otherwise, <c>false</c>.</value>
        public bool RegisterScript { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the CSS should be registered.
        /// </summary>
        /// <value><c>true</c> if register css; otherwise, <c>false</c>.</value>
        public bool RegisterCss { get; set; }

        /// <summary>Gets or sets the defaut <see cref="Unit"/> for the tab's header.</summary>
        /// <value>The default <see cref="Unit"/> for the tab's header.</value>
        /// <returns>The default <see cref="Unit"/> for the tab's header.</returns>
        [Bindable(true)]
        [PersistenceMode(PersistenceMode.Attribute)]
        [DefaultValue(typeof(Unit), "")]
        public Unit DefaultHeaderWidth { get; set; }

        /// <summary>
        /// Gets or sets the selected tab index.
        /// </summary>
        /// <value>The selected tab index.</value>
        [Bindable(true)]
        [PersistenceMode(PersistenceMode.Attribute)]
        [DefaultValue(0)]
        public virtual int SelectedTabIndex
        {
            get
            {
                // Stored in ViewState so the choice survives postbacks while view state is
                // enabled; an unset value reads as 0, the first tab.
                object i = ViewState["SelectedTabIndex"];
                if (i != null)
                {
                    return (int)i;
                }
                return 0;
            }
            set
            {
                // Negative values are stored as 0, but there is no upper bound: with three tabs a
                // value of 5 matches no index, so every header cell and content row gets the
                // unselected classes.
                if (value < 0)
                {
                    ViewState["SelectedTabIndex"] = 0;
                    return;
                }
                ViewState["SelectedTabIndex"] = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to widen the tabs.
        /// </summary>
        /// <value><c>true</c> if to widen the tabs; otherwise, <c>false</c>.</value>
        [Bindable(true)]
        [PersistenceMode(PersistenceMode.Attribute)]
        [DefaultValue(false)]
        public virtual bool WidenTabs
        {
            get
            {
                object b = ViewState["WidenTabs"];
                // An unset flag reads as false. When false, CreateTabsControlHierarchy adds two
                // pad columns after the tabs and widens every spanning cell by two to match.
                return (b != null) && (bool)b;
            }
            set
            {
                ViewState["WidenTabs"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the default tab index.
        /// </summary>
        /// <value>The default tab index.</value>
        [Bindable(true)]
        [PersistenceMode(PersistenceMode.Attribute)]
        [DefaultValue(0)]
        public virtual int DefaultTabIndex
        {
            get
            {
                object i = ViewState["DefaultTabIndex"];
                if (i != null)
                {
                    return (int)i;
                }
                return 0;
            }
            set
            {
                // Clamped the same way as SelectedTabIndex: negatives become 0 and larger values
                // are kept as given.
                if (value < 0)
                {
                    ViewState["DefaultTabIndex"] = 0;
                    return;
                }
                ViewState["DefaultTabIndex"] = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to display the tabs as joined groups.
        /// </summary>
        /// <value><c>true</c> if to display the tabs as joined groups; otherwise, <c>false</c>.</value>
        [Bindable(true)]
        [PersistenceMode(PersistenceMode.Attribute)]
        [DefaultValue(false)]
        public virtual bool DisplayTabsAsGroups
        {
            get
            {
                // Chooses CreateGroupsControlHierarchy over CreateTabsControlHierarchy and makes
                // RenderChildren skip the client script array.
                object b = ViewState["DisplayTabsAsGroups"];
                return (b != null) && (bool)b;
            }
            set
            {
                ViewState["DisplayTabsAsGroups"] = value;
            }
        }

        /// <summary>
        /// Created in the constructor and filled from the markup's inner Panels element; GetPanels
        /// splits it by position.
        /// </summary>
        private TabPanelCollection _panels;

        /// <summary>Gets the panel collection of the control.</summary>
        /// <value>The collection of panels in the control.</value>
        /// <returns>A <see cref="TabPanelCollection"/> object that contains all the <see cref="TabPanel"/> controls defined for a <see cref="TabStrip"/> control.</returns>
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [MergableProperty(false)]
        [DefaultValue((string)null)]
        public TabPanelCollection Panels
        {
            get
            {
                return _panels;
            }
        }

        /// <summary>Gets the tab collection of the control.</summary>
        /// <value>The collection of tabs in the control.</value>
        /// <returns>A <see cref="TabCollection"/> object that contains all the <see cref="Tab"/> controls defined for a <see cref="TabStrip"/> control.</returns>
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [MergableProperty(false)]
        [DefaultValue((string)null)]
        public TabCollection Tabs
        {
            get
            {
                return _tabs;
            }
        }

        private TabPanel[] TopPanels
        {
            get
            {
                // Computed from Panels on first read and kept for the life of the control, so
                // later rebuilds reuse the same array.
                if (_topPanels == null)
                {
                    _topPanels = GetPanels(TabPanelPosition.Top);
                }
                return _topPanels;
            }
        }

        private TabPanel[] BottomPanels
        {
            get
            {
                if (_bottomPanels == null)
                {
                    _bottomPanels = GetPanels(TabPanelPosition.Bottom);
                }
                return _bottomPanels;
            }
        }

        /// <summary>
        /// Keeps panels in their Panels order and returns an empty array when none match, which the
        /// Length checks in CreateTabsControlHierarchy use to skip the panel rows.
        /// </summary>
        private TabPanel[] GetPanels(TabPanelPosition position)
        {
            List<TabPanel> panels = new List<TabPanel>();
            foreach (TabPanel panel in Panels)
            {
                if (panel.Position == position)
                {
                    panels.Add(panel);
                }
            }
            return panels.ToArray();
        }

        /// <summary>
        /// Serves both as the name of the script variable written by RenderChildren and as the
        /// argument of each header cell's onclick call, so the two always agree; a ClientID of
        /// "Strip1" gives "cf_t_Strip1".
        /// </summary>
        internal string TabId
        {
            get
            {
                return "cf_t_" + ClientID;
            }
        }

        /// <summary>
        /// Renders the children of the tab strip.
        /// </summary>
        /// <param name="writer">The <see cref="HtmlTextWriter"/> object that receives the server control content.</param>
        protected override void RenderChildren(HtmlTextWriter writer)
        {
            // In header layout the tab list is written as a script array ahead of the child
            // markup; two tabs produce "var cf_t_X = new
            // Array({Id:'a',TdId:'b',TrId:'c'},{Id:'d',TdId:'e',TrId:'f'});".
            if (!DisplayTabsAsGroups)
            {
                writer.WriteLine();
                writer.WriteLine("<script type=\"text/javascript\">");
                writer.Write("var " + TabId + " = new Array({Id:");
                for (int n = 0; n < Tabs.Count; n++)
                {
                    if (n > 0)
                    {
                        writer.Write("},{Id:");
                    }
                    writer.Write("'" + Tabs[n].ClientID + "'");
                    // _tabsCell and _contentRow are set only by CreateTabsControlHierarchy, so an
                    // entry carries just Id when that builder has not run for the tab.
                    if (Tabs[n]._tabsCell != null)
                    {
                        writer.Write(",TdId:'" + Tabs[n]._tabsCell.ClientID + "'");
                    }
                    if (Tabs[n]._contentRow != null)
                    {
                        writer.Write(",TrId:'" + Tabs[n]._contentRow.ClientID + "'");
                    }
                }
                writer.WriteLine("});");
                writer.WriteLine("</script>");
            }
            base.RenderChildren(writer);
        }

        /// <summary>
        /// Raises the DataBinding event.
        /// </summary>
        /// <param name="e">An EventArgs that contains the event data.</param>
        /// <remarks>
        /// <para>Inherited classes should call the base class's <strong>OnDataBinding</strong> method. </para>
        /// </remarks>
        protected override void OnDataBinding(EventArgs e)
        {
            base.OnDataBinding(e);

            // Clear the control collection, so that we don't end up
            // with multiple items. We need to do this as we're doing
            // all the data binding through creating new controls.

            Controls.Clear();
            // Drops view state saved for the old children so it is not applied to the freshly
            // created tabs and cells.
            ClearChildViewState();

            // Now create all the child controls

            CreateControlHierarchy(true);
            // Marks the tree as built so a later EnsureChildControls does not call
            // CreateChildControls, which would clear it and rebuild without binding.
            ChildControlsCreated = true;

            // Resumes view state tracking so property changes made after binding are recorded.
            TrackViewState();
        }

        /// <summary>Ensures that the data in the TabStrip control has been bound when accessed.</summary>
        protected void EnsureDataBound()
        {
            // The flag is set only by OnInit on a postback without view state, or by a subclass.
            if (RequiresDataBinding)
            {
                DataBind();
            }
        }

        /// <summary>Gets or sets a value indicating whether control needs to be bound to a data source.</summary>
        /// <value>True if the control is not bound to a data soruce; otherwise, false.</value>
        /// <returns>A Boolean value.</returns>
        protected bool RequiresDataBinding
        {
            get;
            set;
        }

        /// <summary>
        /// Binds a data source to the invoked server control and all its child controls.
        /// </summary>
        public override void DataBind()
        {
            // Cleared before binding so a later EnsureDataBound does not bind a second time.
            // base.DataBind is not called; the tabs are bound one by one inside
            // CreateControlHierarchy.
            RequiresDataBinding = false;
            OnDataBinding(EventArgs.Empty);
        }

        /// <summary>
        /// Extracts the control values.
        /// </summary>
        /// <param name="values"></param>
        public void ExtractValues(IOrderedDictionary values)
        {
            // Collects two-way bound values from every tab whose ItemTemplate is an
            // IBindableTemplate; tabs with other templates or none add nothing, and a key found in
            // several tabs keeps the value from the last one.
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }

            foreach (Tab tab in Tabs)
            {
                if (tab.ItemTemplate != null)
                {
                    IBindableTemplate template = tab.ItemTemplate as IBindableTemplate;
                    if (template != null)
                    {
                        foreach (DictionaryEntry e in template.ExtractValues(tab))
                        {
                            values[e.Key] = e.Value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles the <see cref="TabStrip"/> PreRender event.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnPreRender(EventArgs e)
        {
            // Runs before the base raises PreRender, so tabs created by the rebind still go
            // through their own PreRender afterwards.
            EnsureDataBound();
            base.OnPreRender(e);
        }

        /// <summary>
        /// Creates the child controls.
        /// </summary>
        protected override void CreateChildControls()
        {
            // Builds the layout without binding the tabs; this is the path taken when the tree is
            // needed before or without a DataBind call.
            Controls.Clear();
            CreateControlHierarchy(false);
            ClearChildViewState();
        }

        /// <summary>
        /// Creates the control hierarchy.
        /// </summary>
        /// <param name="useDataSource">Indicates whether data source should be used.</param>
        protected virtual void CreateControlHierarchy(bool useDataSource)
        {
            // Both builders add a single table as the only child of the strip, so RenderChildren
            // writes that table after the script.
            if (DisplayTabsAsGroups)
            {
                CreateGroupsControlHierarchy(useDataSource);
            }
            else
            {
                CreateTabsControlHierarchy(useDataSource);
            }
        }

        /// <summary>
        /// Creates the control hierarchy.
        /// </summary>
        /// <param name="useDataSource">Indicates whether data source should be used.</param>
        protected virtual void CreateGroupsControlHierarchy(bool useDataSource)
        {
            // Each tab becomes one row of a full-width table, wrapped in a Panel whose
            // GroupingText turns it into a titled box; this builder does not set the tab's strip,
            // cell or row references.
            Table table = new Table();
            Controls.Add(table);
            table.BorderWidth = Unit.Pixel(0);
            table.GridLines = GridLines.None;
            table.CellSpacing = 5;
            table.CellPadding = 5;
            table.Width = Unit.Percentage(100);

            foreach (Tab tab in this.Tabs)
            {
                TableRow row = new TableRow();
                table.Rows.Add(row);

                TableCell cell = new TableCell();
                row.Cells.Add(cell);

                Panel panel = new Panel();
                // A tab without header text gets a box with no title; with the text "Main" the
                // title is "Main&nbsp;".
                if (!string.IsNullOrEmpty(tab.HeaderText))
                {
                    panel.GroupingText = tab.HeaderText + Nbsp;
                }

                cell.Controls.Add(panel);
                // The table, row, cell and panel are all attached to the tree before the tab, and
                // the tab is attached before DataBind, so the tab has its final naming container
                // and ClientID when it is bound.
                panel.Controls.Add(tab);

                if (useDataSource)
                {
                    tab.DataBind();
                }
            }
        }

        /// <summary>
        /// Creates the control hierarchy.
        /// </summary>
        /// <param name="useDataSource">Indicates whether data source should be used.</param>
        protected virtual void CreateTabsControlHierarchy(bool useDataSource)
        {
            // The layout is one table: three header rows for the top edge, labels and bottom edge
            // of the tabs, then an optional top-panel row, a top border row, one content row per
            // tab, an optional bottom-panel row and a bottom border row. Each tab adds a separator
            // column and a label column to the header; an end cap, plus two pad columns when
            // WidenTabs is false, follows the loop.
            Table table = new Table();
            Controls.Add(table);
            table.BorderWidth = Unit.Pixel(0);
            table.GridLines = GridLines.None;
            table.CellSpacing = 0;
            table.CellPadding = 0;
            table.Width = Unit.Percentage(100);

            TableRow tabsRow = new TableRow();
            TableRow tabsRow2 = new TableRow();
            TableRow tabsRow3 = new TableRow();
            // The three header rows are added first, so every later row appears below them even
            // though their cells are filled during the loop.
            table.Rows.AddRange(new TableRow[] { tabsRow, tabsRow2, tabsRow3 });

            for (int i = 0; i < Tabs.Count; i++)
            {
                Tab tab = Tabs[i];
                tab._tabStrip = this;

                string tabbl;
                // Only the first tab's left separator uses the "l0" suffix, marking the strip's
                // outer left edge; all others use "l".
                if (i == 0)
                {
                    tabbl = "l0";
                }
                else
                {
                    tabbl = "l";
                }

                string tabClass;
                // The selected tab's cells use the "stab" family of classes and the rest use the
                // "tab" family.
                if (i == this.SelectedTabIndex)
                {
                    tabClass = Prefix + "stab";
                }
                else
                {
                    tabClass = Prefix + "tab";
                }

                // A tab's own HeaderWidth wins when set; otherwise DefaultHeaderWidth, 50 pixels
                // unless changed, is used for the label column.
                Unit width = tab.HeaderWidth;
                if (!width.IsEmpty)
                {
                    width = tab.HeaderWidth;
                }
                else
                {
                    width = this.DefaultHeaderWidth;
                }

                // The separator right of the selected tab is drawn as the selected tab's right
                // edge instead of this tab's left edge: with SelectedTabIndex 1, tab 2 gets
                // "cfts-stab-tr", "cfts-stab-r" and "cfts-stab-br", while tab 2 after an
                // unselected tab 1 gets "cfts-tab-tl", "cfts-tab-l" and "cfts-tab-bl".
                if (i > 0 && i - 1 == this.SelectedTabIndex)
                {
                    TableCell tabCell2 = new TableCell();
                    tabsRow.Cells.Add(tabCell2);
                    tabCell2.CssClass = Prefix + "stab-tr";
                    tabCell2.Text = Nbsp;

                    TableCell tabCell = new TableCell();
                    tabsRow2.Cells.Add(tabCell);
                    tabCell.CssClass = Prefix + "stab-r";
                    tabCell.Text = Nbsp;

                    TableCell tabCell4 = new TableCell();
                    tabsRow3.Cells.Add(tabCell4);
                    tabCell4.CssClass = Prefix + "stab-br";
                    tabCell4.Text = Nbsp;
                }
                else
                {
                    TableCell tabCell2 = new TableCell();
                    tabsRow.Cells.Add(tabCell2);
                    tabCell2.CssClass = tabClass + "-t" + tabbl;
                    tabCell2.Text = Nbsp;

                    TableCell tabCell = new TableCell();
                    tabsRow2.Cells.Add(tabCell);
                    tabCell.CssClass = tabClass + "-" + tabbl;
                    tabCell.Text = Nbsp;

                    TableCell tabCell4 = new TableCell();
                    tabsRow3.Cells.Add(tabCell4);
                    tabCell4.CssClass = tabClass + "-b" + tabbl;
                    tabCell4.Text = Nbsp;
                }

                TableCell tabCellBegin2 = new TableCell();
                tabsRow.Cells.Add(tabCellBegin2);
                tabCellBegin2.Width = width;
                tabCellBegin2.CssClass = tabClass + "-t";
                tabCellBegin2.Text = Nbsp;

                TableCell tabCellBegin = new TableCell();
                tabsRow2.Cells.Add(tabCellBegin);
                // Kept so RenderChildren can write this cell's ClientID as TdId.
                tab._tabsCell = tabCellBegin;
                tabCellBegin.Width = width;
                // Clicking the label cell passes the cell and the strip's script array to
                // CFVTabClick.
                tabCellBegin.Attributes.Add("onclick", "CFVTabClick(this, " + TabId + ")");
                tabCellBegin.Wrap = false;
                // The label is a nested one-row table holding an image cell when ImageUrl is set
                // and a full-width text cell when HeaderText is set; with neither, the row is
                // empty.
                StringBuilder sb = new StringBuilder("<table cellspacing=\"0\" border=\"0\" style=\"width:100%;border-collapse:collapse;\"><tr>");
                if (!string.IsNullOrEmpty(tab.ImageUrl))
                {
                    sb.Append("<td><img border=\"0\" src=\"");
                    sb.Append(tab.ImageUrl);
                    sb.Append("\" /></td>");
                }
                if (!string.IsNullOrEmpty(tab.HeaderText))
                {
                    sb.Append("<td width=\"100%\">");
                    sb.Append(tab.HeaderText);
                    sb.Append("</td>");
                }
                sb.Append("</tr></table>");
                tabCellBegin.Text = sb.ToString();
                tabCellBegin.CssClass = tabClass;


                TableCell tabCellBegin4 = new TableCell();
                tabsRow3.Cells.Add(tabCellBegin4);
                tabsRow3.Width = width;
                tabCellBegin4.CssClass = tabClass + "-b";
                tabCellBegin4.Text = Nbsp;

                // The content cells span all header columns except the two outer ones covered by
                // the content border cells; with three tabs colspan is 3*2-1 = 5, or 7 when
                // WidenTabs is false, to cover the two pad columns.
                int colspan = this.Tabs.Count * 2 - 1;
                if (!this.WidenTabs)
                {
                    colspan = colspan + 2;
                }

                // Top panels are added once, before the first content row; each panel puts its own
                // border, spanning and border cells into that same row, so several top panels sit
                // side by side in one row.
                if (i == 0 && TopPanels.Length > 0)
                {
                    TableRow panelsDown = new TableRow();
                    table.Rows.Add(panelsDown);

                    foreach (TabPanel topPanel in TopPanels)
                    {
                        TableCell topTabLeft = new TableCell();
                        topTabLeft.CssClass = Prefix + "content-l";
                        topTabLeft.Text = Nbsp;
                        panelsDown.Cells.Add(topTabLeft);

                        TableCell topPanelCell = new TableCell();
                        topPanelCell.CssClass = Prefix + "panel";
                        topPanelCell.ColumnSpan = colspan;
                        panelsDown.Cells.Add(topPanelCell);
                        topPanelCell.Controls.Add(topPanel);

                        TableCell topTabRight = new TableCell();
                        topTabRight.CssClass = Prefix + "content-r";
                        topTabRight.Text = Nbsp;
                        panelsDown.Cells.Add(topTabRight);
                    }
                }

                // The top border row is emitted only once, above the first content row and below
                // any top panels.
                if (i == 0)
                {
                    TableRow contentRow2 = new TableRow();
                    table.Rows.Add(contentRow2);
                    
                    TableCell contentValueBegin61 = new TableCell();
                    contentValueBegin61.CssClass = Prefix + "content-tl";
                    contentValueBegin61.Text = Nbsp;
                    TableCell contentValueBegin62 = new TableCell();
                    contentValueBegin62.CssClass = Prefix + "content-t";
                    contentValueBegin62.ColumnSpan = colspan;
                    contentValueBegin62.Text = Nbsp;
                    TableCell contentValueBegin63 = new TableCell();
                    contentValueBegin63.CssClass = Prefix + "content-tr";
                    contentValueBegin63.Text = Nbsp;
                    contentRow2.Cells.AddRange(new TableCell[] { contentValueBegin61, contentValueBegin62, contentValueBegin63 });
                }

                TableRow contentRow = new TableRow();
                // Kept so RenderChildren can write this row's ClientID as TrId.
                tab._contentRow = contentRow;
                table.Rows.Add(contentRow);

                string clazz;
                // Only the selected tab's content row gets "cfts-srow"; the rest get "cfts-row".
                if (i == this.SelectedTabIndex)
                {
                    clazz = "srow";
                }
                else
                {
                    clazz = "row";
                }
                contentRow.CssClass = Prefix + clazz;

                TableCell contentValueBegin = new TableCell();
                contentValueBegin.CssClass = Prefix + "content-l";
                contentValueBegin.Text = Nbsp;

                TableCell contentValueBegin2 = new TableCell();
                contentValueBegin2.CssClass = Prefix + "content";
                contentValueBegin2.ColumnSpan = colspan;
                contentValueBegin2.Width = Unit.Percentage(100);
                // The tab itself is the content, placed in the spanning cell before it is bound
                // below.
                contentValueBegin2.Controls.Add(tab);

                TableCell contentValueBegin4 = new TableCell();
                contentValueBegin4.CssClass = Prefix + "content-r";
                contentValueBegin4.Text = Nbsp;
                contentRow.Cells.AddRange(new TableCell[] { contentValueBegin, contentValueBegin2, contentValueBegin4 });

                // Tabs are bound only on the OnDataBinding path; CreateChildControls passes false.
                if (useDataSource)
                {
                    tab.DataBind();
                }

                // Bottom panels follow the last content row and, like the top panels, share one
                // row side by side. With a single tab, this block and the top-panel block both run
                // in the same iteration.
                if (i == this.Tabs.Count - 1 && BottomPanels.Length > 0)
                {
                    // RENDER DOWN
                    TableRow panelsDown = new TableRow();
                    table.Rows.Add(panelsDown);

                    foreach (TabPanel bottomPanel in BottomPanels)
                    {
                        TableCell bottomTabLeft = new TableCell();
                        bottomTabLeft.CssClass = Prefix + "content-l";
                        bottomTabLeft.Text = Nbsp;
                        panelsDown.Cells.Add(bottomTabLeft);

                        TableCell bottomPanelCell = new TableCell();
                        bottomPanelCell.CssClass = Prefix + "panel";
                        bottomPanelCell.ColumnSpan = colspan;
                        panelsDown.Cells.Add(bottomPanelCell);
                        bottomPanelCell.Controls.Add(bottomPanel);

                        TableCell bottomTabRight = new TableCell();
                        bottomTabRight.CssClass = Prefix + "content-r";
                        bottomTabRight.Text = Nbsp;
                        panelsDown.Cells.Add(bottomTabRight);
                    }
                }

                // The bottom border row closes the table after the last content row and any bottom
                // panels.
                if (i == this.Tabs.Count - 1)
                {
                    TableRow contentRow2 = new TableRow();
                    table.Rows.Add(contentRow2);
                    TableCell contentValueBegin51 = new TableCell();
                    contentValueBegin51.CssClass = Prefix + "content-bl";
                    contentValueBegin51.Text = Nbsp;
                    TableCell contentValueBegin52 = new TableCell();
                    contentValueBegin52.CssClass = Prefix + "content-b";
                    contentValueBegin52.ColumnSpan = colspan;
                    contentValueBegin52.Text = Nbsp;
                    TableCell contentValueBegin53 = new TableCell();
                    contentValueBegin53.CssClass = Prefix + "content-br";
                    contentValueBegin53.Text = Nbsp;
                    contentRow2.Cells.AddRange(new TableCell[] { contentValueBegin51, contentValueBegin52, contentValueBegin53 });
                }
            }

            string class2;
            string tabbr;
            // The end cap after the last tab uses the selected "r0" classes when the last tab is
            // selected, for example "cfts-stab-tr0" with three tabs and SelectedTabIndex 2, and
            // "cfts-tab-tr" otherwise; with no tabs the loop adds nothing, and only the end and
            // pad cells appear in the header.
            if (this.SelectedTabIndex == this.Tabs.Count - 1)
            {
                class2 = Prefix + "stab";
                tabbr = "r0";
            }
            else
            {
                class2 = Prefix + "tab";
                tabbr = "r";
            }

            TableCell tabCellEnd2 = new TableCell();
            tabsRow.Cells.Add(tabCellEnd2);
            tabCellEnd2.CssClass = class2 + "-t" + tabbr;
            tabCellEnd2.Text = Nbsp;

            TableCell tabCellEnd = new TableCell();
            tabsRow2.Cells.Add(tabCellEnd);
            tabCellEnd.CssClass = class2 + "-" + tabbr;
            tabCellEnd.Text = Nbsp;

            TableCell tabCellEnd4 = new TableCell();
            tabsRow3.Cells.Add(tabCellEnd4);
            tabCellEnd4.CssClass = class2 + "-b" + tabbr;
            tabCellEnd4.Text = Nbsp;

            // The two pad columns fill the space to the right of the tabs; the second reuses
            // tabbr, so its classes become, for example, "cfts-pad-tr0" when the last tab is
            // selected and "cfts-pad-tr" otherwise. These are the two columns added to colspan
            // above.
            if (!WidenTabs)
            {
                class2 = Prefix + "pad";

                TableCell tabCellEnd20 = new TableCell();
                tabsRow.Cells.Add(tabCellEnd20);
                tabCellEnd20.CssClass = class2 + "-t";
                tabCellEnd20.Text = Nbsp;
                tabCellEnd20.Text = Nbsp;

                TableCell tabCellEnd200 = new TableCell();
                tabsRow2.Cells.Add(tabCellEnd200);
                tabCellEnd200.CssClass = class2;
                tabCellEnd200.Text = Nbsp;

                TableCell tabCellEnd40 = new TableCell();
                tabsRow3.Cells.Add(tabCellEnd40);
                tabCellEnd40.CssClass = class2 + "-b";
                tabCellEnd40.Text = Nbsp;

                TableCell tabCellEnd2002 = new TableCell();
                tabsRow.Cells.Add(tabCellEnd2002);
                tabCellEnd2002.CssClass = class2 + "-t" + tabbr;
                tabCellEnd2002.Text = Nbsp;

                TableCell tabCellEnd2000 = new TableCell();
                tabsRow2.Cells.Add(tabCellEnd2000);
                tabCellEnd2000.CssClass = class2 + "-" + tabbr;
                tabCellEnd2000.Text = Nbsp;

                TableCell tabCellEnd400 = new TableCell();
                tabsRow3.Cells.Add(tabCellEnd400);
                tabCellEnd400.CssClass = class2 + "-b" + tabbr;
                tabCellEnd400.Text = Nbsp;
            }
        }
    }
}
