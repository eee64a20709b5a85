/*
 * Shows an entity's rows in a sortable, pageable SharePoint grid, with the columns taken from a
 * view and the data from a method of that entity, and shares grid data with connected web parts.
 * SafeCreateChildControls first applies the toolbar's show-all, show-view and show-method
 * commands, which set NoPaging or a temporary view or method name in view state. It then builds
 * the grid, the pager and the columns from Fields. During prerender, DataBindFromProviders binds
 * either from a connected row provider's callback (DataBindFromKeys) or from the configured method
 * (DataBindWithoutProviders), and both paths go through GetDataSource for paging and sorting. The
 * selected or inserted row is handed to consumers through IWebPartRow.GetRowData, together with a
 * form view mode.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Collections.Specialized;
using System.Reflection;

using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Drawing.Design;

using System.Security.Permissions;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.WebControls;

using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.UI;
using GalreTo.Runtime.SharePoint.Resources;
using GalreTo.Runtime.SharePoint;
using System.Drawing;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    /// <summary>
    /// Besides the grid, the part acts as a table provider that exposes the bound collection, as a
    /// row provider that exposes the selected row's keys, and as an IRebindable that repeats its
    /// last bind through Rebind.
    /// </summary>
    public abstract class EntityGridPart : EntityPart, IMethodEntityPart, IViewEntityPart, IWebPartTable, IWebPartRow, IRebindable
    {
		/// <summary>
		/// Used by PageSize when no value is stored in view state; it is also the PageSize
		/// property's DefaultValue.
		/// </summary>
		public const int DefaultPageSize = 20;

        /// <summary>
        /// A successful row delete reloads the page by default, and setting a hover class turns on
        /// the mouse-over script that OnGridRowCreated attaches to each row.
        /// </summary>
        public EntityGridPart()
        {
            RedirectOnDelete = true;
            Title = "Entity Grid Web Part";
            OverRowStyleCssClass = "cf-gridover";
        }

        private SPGridView2 _grid;
        /// <summary>
        /// Set to true only when GetDataSource has built a data source; SafeOnPreRender copies it
        /// to the pager, so the pager stays hidden on requests where nothing was bound.
        /// </summary>
        private bool _pagerVisible;
        private Pager _pager;
        /// <summary>
        /// Set by OnPagerClick during the postback; it makes GetDataSource read the pager's
        /// NewPageIndex and makes the connections-activated handler bind early.
        /// </summary>
        private bool _pagerClicked;
        protected bool _sortingChanged;
        /// <summary>
        /// Set when the show-all command toggles NoPaging on this request; it is reported through
        /// PagingChanged.
        /// </summary>
        private bool _showAllChanged;
        private SPLinkButton _reloadButton;
        private SPLinkButton _insertButton;
        /// <summary>
        /// Cache of the field list for this instance, filled lazily by the Fields getter.
        /// </summary>
        private GalreToField[] _fields;
        private MenuTemplate _menu;
        private string _serializedFields;
        /// <summary>
        /// Set by the insert toolbar button; GetRowData then sends an Insert-mode dictionary even
        /// when no row is selected.
        /// </summary>
        private bool _insertClicked;

        /// <summary>
        /// Raised at the end of AddGridColumns, once the command column has been inserted; it is
        /// not raised when that method returns early.
        /// </summary>
        public event EventHandler ColumnsAdded;

        protected SPLinkButton ReloadButton
        {
            get
            {
                return _reloadButton;
            }
        }

        protected SPLinkButton InsertButton
        {
            get
            {
                return _insertButton;
            }
        }

        protected override EntityEditorPart CreateEntityEditorPart()
        {
            return new EntityGridEditorPart();
        }

        protected override bool IsEntityConfigurable
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// True when this request toggled the show-all mode or clicked the pager.
        /// </summary>
        public bool PagingChanged
        {
            get
            {
                if (_showAllChanged)
                    return true;

                return _pagerClicked;
            }
        }

        public bool SortingChanged
        {
            get
            {
                return _sortingChanged;
            }
        }

        /// <summary>
        /// Reports at most one problem: a view name the entity doesn't know takes precedence, and
        /// the method name is only checked when the view is valid. Both checks are skipped when no
        /// entity is set.
        /// </summary>
        protected override void CheckConfiguration()
        {
            base.CheckConfiguration();

            if (!string.IsNullOrEmpty(ViewName) && Entity != null && Entity.GetView(ViewName) == null)
            {
                AddMessage(SR.GetString("unknownViewConfigured", ViewName));
            }
            else if (!string.IsNullOrEmpty(MethodName) && Entity != null && Entity.GetMethod(MethodName) == null)
            {
                AddMessage(SR.GetString("unknownMethodConfigured", MethodName));
            }
        }

        /// <summary>
        /// Users without write rights get the base menu unchanged. For everyone else, a missing or
        /// unresolvable view name falls back to the entity's default view, and a missing or
        /// unresolvable method name falls back to its load-all method. For example, ViewName "x"
        /// with no such view gives GetView null, so DefaultView is used.
        /// </summary>
        protected override ActionsToolBarMenu CreateActionsToolbarMenu()
        {
            ActionsToolBarMenu menu = base.CreateActionsToolbarMenu();

            if (!UserCanWrite)
                return menu;

            if (menu != null && Entity != null)
            {
                if (!string.IsNullOrEmpty(ViewName))
                    menu.EntityView = Entity.GetView(ViewName);

                if (menu.EntityView == null)
                    menu.EntityView = Entity.DefaultView;

                if (!string.IsNullOrEmpty(MethodName))
                    menu.EntityMethod = Entity.GetMethod(MethodName);

                if (menu.EntityMethod == null)
                    menu.EntityMethod = Entity.LoadAllMethod;
            }

            return menu;
        }

        protected override void AddStandardToolbarMenus()
        {
            base.AddStandardToolbarMenus();

            // The methods and views menus both need read rights, their Show flag (true unless set
            // otherwise) and an existing toolbar. Each menu receives this part as EntityGridPart.
            if (UserCanRead && ShowMethods && Toolbar != null)
            {
                MethodsToolBarMenu methodsMenu = CreateMethodsToolbarMenu();
                methodsMenu.EntityGridPart = this;
                Toolbar.Buttons.Controls.Add(methodsMenu);
            }

            if (UserCanRead && ShowViews && Toolbar != null)
            {
                ViewsToolBarMenu viewsMenu = CreateViewsToolbarMenu();
                viewsMenu.EntityGridPart = this;
                Toolbar.Buttons.Controls.Add(viewsMenu);
            }
        }

        protected virtual MethodsToolBarMenu CreateMethodsToolbarMenu()
        {
            return new MethodsToolBarMenu();
        }

        protected virtual ViewsToolBarMenu CreateViewsToolbarMenu()
        {
            return new ViewsToolBarMenu();
        }

        /// <summary>
        /// The insert button is visible only when the part has consumers, and enabled only for
        /// users with create rights outside edit mode. Its view state is off, so it is rebuilt on
        /// every request.
        /// </summary>
        protected override void AddEarlyToolbarButtons()
        {
            base.AddEarlyToolbarButtons();

            if (Toolbar == null)
                return;

            bool inEdit = EntityPart.InEditMode(Page);

            _insertButton = new SPLinkButton();
            _insertButton.Text = Project.GetGlobalResourceString(SR.GetString("newToolbarButton"));
            _insertButton.CommandName = "New";
            _insertButton.ImageUrl = "/_layouts/images/newdoc.gif";
            _insertButton.EnableViewState = false;
            _insertButton.Click += new EventHandler(OnInsertButtonClick);
            _insertButton.Visible = HasConsumers();
            _insertButton.Enabled = UserCanCreate && !inEdit;
            Toolbar.Buttons.Controls.Add(_insertButton);
        }

        /// <summary>
        /// The refresh button reloads the current URL through client script, and it is disabled
        /// while the page is in edit mode.
        /// </summary>
        protected override void AddToolbarButtons()
        {
            base.AddToolbarButtons();

            if (Toolbar == null)
                return;

            bool inEdit = EntityPart.InEditMode(Page);

            _reloadButton = new SPLinkButton();
            _reloadButton.Text = Project.GetGlobalResourceString(SR.GetString("refreshToolbarButton"));
            _reloadButton.ImageUrl = "/_layouts/images/refresh.gif";
            _reloadButton.EnableViewState = false;
            _reloadButton.OnClientClick = "window.location.href=window.location.href;";
            _reloadButton.Enabled = !inEdit;
            Toolbar.Buttons.Controls.Add(_reloadButton);
        }

        /// <summary>
        /// Only records the click; the Insert mode it triggers is applied later in GetRowData, when
        /// consumers request row data.
        /// </summary>
        protected virtual void OnInsertButtonClick(object sender, EventArgs e)
        {
            _insertClicked = true;
        }

        /// <summary>
        /// Appends the method key with its signature and options, then the view key with its
        /// display name, then the paging settings, each group ending with a line break. Names that
        /// don't resolve add only the key.
        /// </summary>
        protected override void AddDebugInfo(StringBuilder sb)
        {
            base.AddDebugInfo(sb);
            sb.Append("MethodKey: " + MethodName);
            if (!string.IsNullOrEmpty(MethodName) && Entity != null)
            {
                GalreToMethodDescriptor method = Entity.GetMethod(MethodName);
                if (method != null)
                {
                    sb.AppendLine(" '" + method.Signature + "'");
                    sb.Append("Method options:" + method.Options);
                }
            }

            sb.AppendLine();
            sb.Append("ViewKey: " + ViewName);
            if (!string.IsNullOrEmpty(ViewName) && Entity != null)
            {
                GalreToViewDescriptor view = Entity.GetView(ViewName);
                sb.Append(view != null ? " '" + view.DisplayName + "'" : null);
            }

            sb.AppendLine();
            sb.Append("PageSize:" + PageSize + ", UseQueryString:" + UseQueryString);
            sb.AppendLine();
        }

        private bool _showAllHandled;

        /// <summary>
        /// The guard flag makes the toggle run at most once per part instance, because a second
        /// call in the same request would flip NoPaging back.
        /// </summary>
        protected virtual void HandleShowAllPagesCommand()
        {
            if (_showAllHandled)
                return;

            if (MethodsToolBarMenu.IsShowAllPagesCommand(this))
            {
                _showAllChanged = true;
                NoPaging = !NoPaging;
            }

            _showAllHandled = true;
        }

        private bool _showViewHandled;

        /// <summary>
        /// A view picked from the views menu goes only into TempViewName, so it overrides ViewName
        /// for this session's postbacks without changing the personalized setting.
        /// </summary>
        protected virtual void HandleShowViewCommand()
        {
            if (_showViewHandled)
                return;

            GalreToViewDescriptor view = ViewsToolBarMenu.GetShownView(this);
            if (view != null)
                TempViewName = view.Key;

            _showViewHandled = true;
        }

        private bool _showMethodHandled;

        /// <summary>
        /// Same pattern as HandleShowViewCommand, for methods: a method picked from the menu
        /// becomes TempMethodName, and the guard flag keeps it to one run per instance.
        /// </summary>
        protected virtual void HandleShowMethodCommand()
        {
            if (_showMethodHandled)
                return;

            GalreToMethodDescriptor method = MethodsToolBarMenu.GetShownMethod(this);
            if (method != null)
                TempMethodName = method.Key;

            _showMethodHandled = true;
        }

        protected override void SafeCreateChildControls()
        {
            // These commands must run before the base class and the code below, because NoPaging,
            // ViewName and MethodName decide the pager size and the columns built here.
            HandleShowAllPagesCommand();
            HandleShowViewCommand();
            HandleShowMethodCommand();

            base.SafeCreateChildControls();

            Table t = new Table();
            t.CellPadding = 0;
            t.CellSpacing = 0;
            t.Width = Unit.Percentage(100);
            // When the toolbar is shown its bottom edge meets this table, so the top border is
            // removed to avoid a doubled line.
            t.Style["border"] = "solid 1px #83B0EC";

            if (ShowToolbar)
                t.Style["border-top"] = "none";

            TableRow row = new TableRow();
            t.Rows.Add(row);

            TableCell cell = new TableCell();
            row.Cells.Add(cell);

            // An existing grid is reused, but its handlers are attached again on every call to
            // this method.
            if (_grid == null)
                _grid = new SPGridView2();

            _grid.DataBinding += new EventHandler(OnGridDataBinding);
            // With grid view state off, rows are rebuilt by binding on each request; GetDataSource
            // separately starts tracking view state for the grid's DataKeys.
            _grid.EnableViewState = false;
            _grid.AutoGenerateColumns = false;
            _grid.AllowSorting = true;
            _grid.RowStyle.Wrap = false;
            _grid.SelectedRowStyle.BackColor = Color.LightGray;
            _grid.RowEditing += new GridViewEditEventHandler(OnGridRowEditing);
            _grid.RowDeleting += new GridViewDeleteEventHandler(OnGridRowDeleting);
            _grid.SelectedIndexChanged += new EventHandler(OnGridSelectedIndexChanged);
            _grid.RowCreated += new GridViewRowEventHandler(OnGridRowCreated);
            _grid.RowDataBound += new GridViewRowEventHandler(OnGridRowDataBound);
            _grid.Sorting += new GridViewSortEventHandler(OnGridSorting);
            _grid.RowCommand += new GridViewCommandEventHandler(OnGridRowCommand);

            // The pager is linked to the grid and hidden here; SafeOnPreRender shows it only after
            // a data source has been built.
            _pager = new Pager();
            _pager.Click += new EventHandler(OnPagerClick);
            _grid._pager = _pager;
            _pager.Visible = false;
            _pager.ID = ID + "pager";

            // In show-all mode a page size of int.MaxValue puts every row on a single page.
            if (NoPaging)
                _pager.PageSize = int.MaxValue;
            else
                _pager.PageSize = PageSize;

            _pager.EntityPart = this;

            // Columns are built only outside edit mode; AddGridColumns also hides the grid if it
            // is called in edit mode.
            if (!EntityPart.InEditMode(Page))
                AddGridColumns();

            if (Entity != null)
            {
                // The entity's menu is added to the part's controls directly, ahead of the table
                // that holds the grid.
                _menu = Entity.GetMenu();
                Controls.Add(_menu);

                if (!Page.IsPostBack)
                {
                    // Key names are filled in only on the first request and only when none are
                    // set; OnGridDataBinding and GetRowData cover later cases.
                    if (_grid.DataKeyNames == null || _grid.DataKeyNames.Length == 0)
                        _grid.DataKeyNames = Entity.DataKeyNames;
                }
            }

            // The grid and the pager share the single bordered cell, with the pager below the
            // grid.
            cell.Controls.Add(_grid);
            Controls.Add(t);
            cell.Controls.Add(_pager);
        }

        /// <summary>
        /// After a pager click, binding runs again here, once the web part connections are active;
        /// SafeOnPreRender binds later in the request as well.
        /// </summary>
        protected override void OnWebPartManagerConnectionsActivated()
        {
            base.OnWebPartManagerConnectionsActivated();

            if (_pagerClicked)
                DataBindFromProviders();
        }

        protected virtual void OnPagerClick(object sender, EventArgs e)
        {
            _pagerClicked = true;
        }

        protected virtual void OnGridRowCommand(object sender, GridViewCommandEventArgs e)
        {
        }

        /// <summary>
        /// Clicking the current sort column flips the direction, and clicking another column sorts
        /// it ascending. Column names are compared ignoring case. For example, SortExpression
        /// "Name" ascending plus a click on "name" gives descending, while a click on "Date" gives
        /// "Date" ascending. With no current sort, the grid's own event direction is kept.
        /// </summary>
        protected virtual void OnGridSorting(object sender, GridViewSortEventArgs e)
        {
            _sortingChanged = true;
            if (!string.IsNullOrEmpty(SortExpression))
            {
                if (string.Compare(SortExpression, e.SortExpression, StringComparison.CurrentCultureIgnoreCase) == 0)
                    SortDirection = SortDirection == SortDirection.Ascending ? SortDirection.Descending : SortDirection.Ascending;
                else
                {
                    SortExpression = e.SortExpression;
                    SortDirection = SortDirection.Ascending;
                }
            }
            else
            {
                SortExpression = e.SortExpression;
                SortDirection = e.SortDirection;
            }
        }

        /// <summary>
        /// Deletes the entity whose key values are stored for the clicked row. If the delete fails,
        /// the validation button shows the failure text, the error is added as a validation
        /// message, and no redirect happens. A row index beyond the stored keys skips the delete
        /// but still redirects.
        /// </summary>
        protected virtual void OnGridRowDeleting(object sender, GridViewDeleteEventArgs e)
        {
            if (e.RowIndex <= _grid.DataKeys.Count - 1)
            {
                try
                {
                    EntityDataSourceView.Delete(this, Entity, _grid.DataKeys[e.RowIndex].Values);
                }
                catch (Exception ex)
                {
                    if (ValidationButton != null)
                        ValidationButton.Text = SR.GetString("operationFailed");

                    AddValidationMessage(ex);
                    return;
                }
            }

            if (RedirectOnDelete)
                Page.Response.Redirect(Page.Request.RawUrl, false);
        }

        public bool RedirectOnDelete { get; set; }

        public string OverRowStyleCssClass { get; set; }

        public string SelectRowStyleCssClass { get; set; }

        /// <summary>
        /// When the pager's count is zero, every row except the header is hidden, so an empty
        /// result shows only the column titles. The header of the column whose sort expression
        /// matches the current sort gets an up or down arrow image. Hover script attributes are
        /// added only when a hover class is set, and click script only when a select class is set
        /// as well.
        /// </summary>
        protected virtual void OnGridRowCreated(object sender, GridViewRowEventArgs e)
        {
            GridView grid = (GridView)sender;

            if (_pager.Count == 0 && e.Row.RowType != DataControlRowType.Header)
                e.Row.Visible = false;

            if (e.Row.RowType == DataControlRowType.Header && !string.IsNullOrEmpty(SortExpression))
            {
                // Column index i is used as the header cell index, so hidden columns must still be
                // present in Columns for the arrow to land in the right cell.
                for (int i = 0; i < _grid.Columns.Count; i++)
                {
                    if (!string.IsNullOrEmpty(SortExpression) && string.Compare(_grid.Columns[i].SortExpression, SortExpression, StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        string src = SortDirection == SortDirection.Ascending ? GetWebResourceUrl("Up.gif") : GetWebResourceUrl("Down.gif");
                        e.Row.Cells[i].Controls.Add(new LiteralControl("<img style=\"margin-left:2px\" src=\"" + src + "\" border=\"0\" />"));
                        e.Row.Style["text-decoration"] = "underlined";
                        break;
                    }
                }
            }

            if (!string.IsNullOrEmpty(OverRowStyleCssClass))
            {
                e.Row.Attributes["onMouseOver"] = "gridOnRowOver(this, '" + OverRowStyleCssClass + "');";
                e.Row.Attributes["onMouseOut"] = "gridOnRowOut(this)";

                if (!string.IsNullOrEmpty(SelectRowStyleCssClass))
                {
                    e.Row.Attributes["onClick"] = "gridOnRowClick(this, '" + SelectRowStyleCssClass + "')";
                }
            }
        }

        /// <summary>
        /// -1 means no row is being edited. RowEditing sets it, a selection change resets it, and
        /// GetRowData uses it to choose between Edit and ReadOnly mode.
        /// </summary>
        private int _editIndex = -1;
        protected virtual void OnGridSelectedIndexChanged(object sender, EventArgs e)
        {
        	_editIndex = -1;
        }

        /// <summary>
        /// Editing also selects the row, so SelectedDataKey in GetRowData points at the row being
        /// edited.
        /// </summary>
        protected virtual void OnGridRowEditing(object sender, GridViewEditEventArgs e)
        {
            _grid.SelectedIndex = e.NewEditIndex;
        	_editIndex = e.NewEditIndex;
        }

        /// <summary>
        /// Sets the grid's key names from the entity during the first request's binding; on
        /// postbacks the existing key names are kept.
        /// </summary>
        protected virtual void OnGridDataBinding(object sender, EventArgs e)
        {
            if (Entity != null)
            {
                if (!Page.IsPostBack)
                    _grid.DataKeyNames = Entity.DataKeyNames;
            }
        }

        /// <summary>
        /// Gets entity used.
        /// </summary>
        /// <value>The entity.</value>
        [WebPartStorage(Storage.None)]
        public override GalreToEntityDescriptor Entity
        {
            get
            {
                return base.Entity;
            }
            set
            {
                try
                {
                    if (value != base.Entity)
                    {
                        base.Entity = value;

                        if (!IsLoadingProperties && !IsSavingProperties && !EntityPart.IsSecurityRestricted)
                        {
                            UpdateMethodName();
                            UpdateViewName();
                            UpdateFields();
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Clears Fields when there is no entity or no view name; the Fields setter also rewrites
        /// SerializedFields and removes the cached array. Reading Fields in the first check can
        /// itself load fields from the cache or the view.
        /// </summary>
        private void UpdateFields()
        {
            if (Fields == null)
                return;

            if (Entity == null)
            {
                Fields = null;
                return;
            }

            if (ViewName == null)
            {
                Fields = null;
                return;
            }
        }

        /// <summary>
        /// Clears both the stored name and the temporary override when there is no entity or the
        /// entity has no method with that key.
        /// </summary>
        private void UpdateMethodName()
        {
            if (MethodName == null)
                return;

            if (Entity == null)
            {
                MethodName = null;
                TempMethodName = null;
                return;
            }

            if (Entity.GetMethod(MethodName) == null)
            {
                MethodName = null;
                TempMethodName = null;
            }
        }

        /// <summary>
        /// Same rule as UpdateMethodName, applied to view names through GetView.
        /// </summary>
        private void UpdateViewName()
        {
            if (ViewName == null)
                return;

            if (Entity == null)
            {
                ViewName = null;
                TempViewName = null;
                return;
            }

            if (Entity.GetView(ViewName) == null)
            {
                ViewName = null;
                TempViewName = null;
            }
        }

        /// <summary>
        /// Shared personalized text form of the field list; the Fields getter deserializes it when
        /// neither the instance nor the timeout cache holds an array.
        /// </summary>
        [WebPartStorage(Storage.Shared)]
        [Personalizable(PersonalizationScope.Shared)]
        public string SerializedFields
        {
            get
            {
                return _serializedFields;
            }
            set
            {
                _serializedFields = value;
            }
        }

        /// <summary>
        /// Lookup order: the instance field, then the timeout cache entry for this part under
        /// "Fields", then SerializedFields, and finally the default grid fields of the effective
        /// view (the named view, or the default view when no name is set). Any result found is
        /// cached, and null is returned when no source yields fields.
        /// </summary>
        [WebPartStorage(Storage.None)]
        public GalreToField[] Fields
        {
            get
            {
                if (_fields == null)
                {
                    _fields = Project.TimeoutCacheManager.Get(this, "Fields") as GalreToField[];

                    if (_fields == null)
                    {
                        if (!string.IsNullOrEmpty(_serializedFields))
                        {
                            _fields = GalreToField.DeserializeArray(SerializedFields, false);
                        }
                        else if (Entity != null)
                        {
                            GalreToViewDescriptor view;

                            if (!string.IsNullOrEmpty(ViewName))
                                view = Entity.GetView(ViewName);
                            else
                                view = Entity.DefaultView;

                            if (view != null)
                                _fields = view.GetDefaultGridFields();
                        }

                        if (_fields != null)
                            Project.TimeoutCacheManager.Add(this, "Fields", _fields);
                    }
                }

                return _fields;
            }
            // Setting the fields also rewrites SerializedFields, so the personalized setting stays
            // in step with the array. A null value is serialized as well. The cached array is
            // dropped, so the getter reloads it from SerializedFields.
            set
            {
                _fields = value;
                SerializedFields = GalreToField.SerializeArray(_fields);
                Project.TimeoutCacheManager.Remove(this, "Fields");
            }
        }

        /// <summary>
        /// For data rows bound to an IGalreToEntity, the entity key and display name are written as
        /// row attributes, and a row version is added when the entity descriptor has the RowVersion
        /// option. Other rows get no attributes.
        /// </summary>
        protected virtual void OnGridRowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                IGalreToEntity entity = e.Row.DataItem as IGalreToEntity;

                if (entity != null)
                {
                    e.Row.Attributes["entityKey"] = entity.EntityKey;
                    e.Row.Attributes["entityDisplayName"] = entity.EntityDisplayName;

                    if ((Entity.Options & EntityOptions.RowVersion) != 0)
                    {
                        e.Row.Attributes["rowVersion"] = Entity.GetRowVersionString(entity);
                    }
                }
            }
        }
        
        /// <summary>
        /// Kept in view state only (Storage.None), so the sort lasts across postbacks but is not
        /// personalized; it is null until a column is sorted.
        /// </summary>
        [WebPartStorageAttribute(Storage.None)]
        public virtual string SortExpression
        {
            get
            {
                object v = ViewState["SortExpression"];
                if (v != null)
                    return (string)v;

                return null;
            }
            set
            {
                ViewState["SortExpression"] = value;
            }
        }

        /// <summary>
        /// Ascending when nothing has been stored yet.
        /// </summary>
        [WebPartStorage(Storage.None)]
        public virtual SortDirection SortDirection
        {
            get
            {
                object v = ViewState["SortDirection"];
                if (v != null)
                    return (SortDirection)v;

                return SortDirection.Ascending;
            }
            set
            {
                ViewState["SortDirection"] = value;
            }
        }

        /// <summary>
        /// False until the show-all command toggles it; while it is true, the pager and
        /// GetDataSource use a single page of int.MaxValue rows.
        /// </summary>
        [WebPartStorageAttribute(Storage.None)]
        public virtual bool NoPaging
        {
            get
            {
                object v = ViewState["NoPaging"];
                return v != null && (bool)v;
            }
            set
            {
                ViewState["NoPaging"] = value;
            }
        }

        /// <summary>
        /// Treated as true until a value is stored, so the methods menu is shown by default.
        /// </summary>
        [WebPartStorage(Storage.Shared), Personalizable(PersonalizationScope.Shared)]
        public virtual bool ShowMethods
        {
            get
            {
                object v = ViewState["ShowMethods"];
                return v == null || (bool)v;
            }
            set
            {
                ViewState["ShowMethods"] = value;
            }
        }

        /// <summary>
        /// Treated as true until a value is stored, so the views menu is shown by default.
        /// </summary>
        [WebPartStorage(Storage.Shared), Personalizable(PersonalizationScope.Shared)]
        public virtual bool ShowViews
        {
            get
            {
                object v = ViewState["ShowViews"];
                return v == null || (bool)v;
            }
            set
            {
                ViewState["ShowViews"] = value;
            }
        }

        /// <summary>
        /// Page size for paged methods; GetDataSource may replace it with a size taken from the row
        /// provider's dictionary.
        /// </summary>
        [WebPartStorage(Storage.Shared), Personalizable(PersonalizationScope.Shared)]
        [DefaultValue(DefaultPageSize)]
        public int PageSize
        {
            get
            {
                object v = ViewState["PageSize"];

                if (v != null)
                    return (int)v;

                return DefaultPageSize;
            }
            set
            {
                ViewState["PageSize"] = value;
            }
        }

        /// <summary>
        /// Temporary view override chosen from the views menu; ViewName returns it whenever it is
        /// non-empty.
        /// </summary>
        private string TempViewName
        {
            get
            {
                object v = ViewState["TempViewName"];
                if (v != null)
                    return (string)v;
                return null;
            }
            set
            {
                ViewState["TempViewName"] = ConvertUtilities.Nullify(value, true);
            }
        }

        /// <summary>
        /// Temporary method override chosen from the methods menu; MethodName returns it whenever
        /// it is non-empty.
        /// </summary>
        private string TempMethodName
        {
            get
            {
                object v = ViewState["TempMethodName"];
                if (v != null)
                    return (string)v;

                return null;
            }
            set
            {
                ViewState["TempMethodName"] = ConvertUtilities.Nullify(value, true);
            }
        }

        /// <summary>
        /// The effective view name is the temporary override when one exists, otherwise the stored
        /// name. The setter writes only the stored name, so an override keeps hiding a new value
        /// until IViewEntityPart.ViewName clears it.
        /// </summary>
        [Personalizable(PersonalizationScope.Shared)]
        [WebPartStorage(Storage.Shared)]
        public string ViewName
        {
            get
            {
                if (!string.IsNullOrEmpty(TempViewName))
                    return TempViewName;

                return ViewStateViewName;
            }
            set
            {
                ViewStateViewName = value;
            }
        }

        internal string ViewStateViewName
        {
            get
            {
                object v = ViewState["ViewName"];
                if (v != null)
                    return (string)v;
                
                return null;
            }
            set
            {
                ViewState["ViewName"] = ConvertUtilities.Nullify(value, true);
            }
        }

        /// <summary>
        /// Same rule as ViewName, for methods: TempMethodName wins, and the setter writes only
        /// ViewStateMethodName.
        /// </summary>
        [WebPartStorage(Storage.Shared)]
        [Personalizable(PersonalizationScope.Shared)]
        public string MethodName
        {
            get
            {
                if (!string.IsNullOrEmpty(TempMethodName))
                    return TempMethodName;

                return ViewStateMethodName;
            }
            set
            {
                ViewStateMethodName = value;
            }
        }

        internal string ViewStateMethodName
        {
            get
            {
                object v = ViewState["MethodName"];
                if (v != null)
                    return (string)v;

                return null;
            }
            set
            {
                ViewState["MethodName"] = ConvertUtilities.Nullify(value, true);
            }
        }

        /// <summary>
        /// When set, the delete action is removed from the combined command column even if a field
        /// asks for it.
        /// </summary>
        public bool DontShowDelete { get; set; }

        /// <summary>
        /// Action fields do not become columns of their own. Each visible one adds the actions the
        /// user may perform (delete needs delete rights, edit needs write rights, select is always
        /// allowed) to one combined command column. Every other field becomes a column, with
        /// invisible ones added hidden. For example, fields [edit action, Name, Date] for a user
        /// with write rights give the columns command, Name, Date, and the command column is
        /// visible.
        /// </summary>
        protected virtual void AddGridColumns()
        {
            _grid.Columns.Clear();

            if (Entity == null)
                return;

            if (EntityPart.InEditMode(Page))
            {
                _grid.Visible = false;
                return;
            }

            GalreToViewDescriptor view = null;

            if (!string.IsNullOrEmpty(ViewName))
                view = Entity.GetView(ViewName);
            else
                view = Entity.DefaultView;

            if (view == null)
                return;


            bool hasConsumers = HasConsumers();
            bool hasProviders = HasProviders();

            if (Fields == null)
                return;

            FieldOptions options = FieldOptions.Action;
            bool noCommand = true;

            foreach (GalreToField field in Fields)
            {
                if ((field.Options & FieldOptions.Action) != 0)
                {
                    if ((field.Options & FieldOptions.Invisible) == 0)
                    {
                        if ((field.Options & FieldOptions.ActionDelete) == FieldOptions.ActionDelete && UserCanDelete)
                        {
                            options |= FieldOptions.ActionDelete;
                            noCommand = false;
                        }
                        if ((field.Options & FieldOptions.ActionEdit) == FieldOptions.ActionEdit && UserCanWrite)
                        {
                            options |= FieldOptions.ActionEdit;
                            noCommand = false;
                        }
                        if ((field.Options & FieldOptions.ActionSelect) == FieldOptions.ActionSelect)
                        {
                            options |= FieldOptions.ActionSelect;
                            noCommand = false;
                        }
                    }
                }
                else
                {
                    // Looks up the view's descriptor for the field, and from it the grid column
                    // for the SharePointGier renderer.
                    GalreToFieldDescriptor propertyGridField = GalreToFieldDescriptor.GetPropertyGridField(view, field);

                    DataControlField column = propertyGridField.GetColumnField(RendererType.SharePointGier, hasConsumers, hasProviders);
                    if ((field.Options & FieldOptions.Invisible) != 0)
                    {
                        column.Visible = false;
                    }

                    _grid.Columns.Add(column);
                }
            }

            // One command column carries all the collected actions; it is inserted at index 0 so
            // it comes before the data columns.
            GalreToFieldDescriptor dataCommandField = new GalreToFieldDescriptor(SR.GetString("partActions"), options);
            dataCommandField.SetEntity(Entity, false);

            // Clears the delete and invisible bits from the command column's options.
            if (DontShowDelete)
            {
                dataCommandField.Options &= ~(FieldOptions.Invisible | FieldOptions.ActionDelete);
                if ((dataCommandField.Options & FieldOptions.Action) == 0)
                    noCommand = true;
            }

            DataControlField dataField = GetDataCommandField(dataCommandField, hasConsumers, hasProviders, noCommand);
            // With no permitted action, the command column is still inserted but hidden, so the
            // data columns keep the same indexes either way.
            if (noCommand)
                dataField.Visible = false;

            _grid.Columns.Insert(0, dataField);
            OnColumnAdded(this, EventArgs.Empty);
        }

        /// <summary>
        /// With a row provider, binding waits for its callback (OnRowCallBack). Without a row
        /// provider, the part binds from its own method only if it has no providers at all; if
        /// other providers are connected, nothing is bound here.
        /// </summary>
        public virtual void DataBindFromProviders()
        {
            if (RowProvider == null)
            {
                if (!HasProviders())
                {
                    DataBindWithoutProviders();
                }
            }
            else
            {
                RowProvider.GetRowData(OnRowCallBack);
            }
        }

        /// <summary>
        /// Passes the given sender on to ColumnsAdded subscribers, if there are any.
        /// </summary>
        protected virtual void OnColumnAdded(object sender, EventArgs e)
        {
            if (ColumnsAdded != null)
                ColumnsAdded(sender, e);
        }

        /// <summary>
        /// Builds the command column with the SharePointGier renderer and hides it when no command
        /// applies; a null descriptor throws ArgumentNullException.
        /// </summary>
        protected virtual DataControlField GetDataCommandField(GalreToFieldDescriptor field, bool hasConsumers, bool hasProviders, bool noCommand)
        {
            if (field == null)
                throw new ArgumentNullException("field");

            DataControlField column = field.GetColumnField(RendererType.SharePointGier, hasConsumers, hasProviders);

            if (noCommand)
                column.Visible = false;

            return column;
        }

        /// <summary>
        /// Copies every query string key into the dictionary. Null keys, which come from values
        /// without a name, are skipped. Because the dictionary ignores case, a query key such as
        /// "_METHOD" replaces an entry set earlier.
        /// </summary>
        protected virtual void BuildDictionaryFromContext(IOrderedDictionary dictionary)
        {
            foreach (string key in HttpContext.Current.Request.QueryString)
            {
                if (key == null)
                    continue;

                dictionary[key] = HttpContext.Current.Request.QueryString[key];
            }
        }

        /// <summary>
        /// Uses the named method, or the entity's load-all method when no name is set; a name that
        /// doesn't resolve binds nothing rather than falling back. The dictionary is built only
        /// when UseQueryString is set, otherwise null is passed on. Only HttpException and
        /// FormatException from DataBind are reported; other exceptions propagate.
        /// </summary>
        public virtual void DataBindWithoutProviders()
        {
            if (Entity == null)
                return;

            GalreToMethodDescriptor method = null;

            if (!string.IsNullOrEmpty(MethodName))
                method = Entity.GetMethod(MethodName);
            else
                method = Entity.LoadAllMethod;

            if (method == null)
                return;

            int count;
            OrderedDictionary dict = null;
            if (UseQueryString)
            {
                dict = new OrderedDictionary(StringComparer.CurrentCultureIgnoreCase);
                // The method key and the entity type name are stored under "_method" and "_entity"
                // before the query string is copied in, so query keys with the same names replace
                // them.
                dict["_method"] = method.Key;
                dict["_entity"] = method.Entity.EntityType.FullName;
                BuildDictionaryFromContext(dict);
            }

            // Child controls must exist before binding, because the grid and the pager are created
            // in SafeCreateChildControls.
            EnsureChildControls();

            if (_grid == null)
                return;

            _grid.DataSource = GetDataSource(method, dict, out count);
            // The total count reaches the pager before DataBind, because OnGridRowCreated reads it
            // to decide whether rows are shown.
            _pager.Count = count;
            
            try
            {
                _grid.DataBind();
            }
            catch (HttpException e)
            {
                AddException(e);
            }
            catch (FormatException e)
            {
                AddException(new GalreToRuntimeSharePointException(SR.GetString("formatInvalid"), e)); // don't throw
            }
        }

        /// <summary>
        /// Writes a one-row HTML table with a cell for each non-action field. Each cell lists the
        /// field name, an invisible marker, the label when it differs from the name, whether the
        /// field is sortable, its format and its renderers. Nothing is written when there is no
        /// entity or no view can be resolved.
        /// </summary>
        protected override void RenderPreview(HtmlTextWriter writer)
        {
            if (Entity == null)
                return;

            GalreToViewDescriptor view = null;

            if (!string.IsNullOrEmpty(ViewName))
                view = Entity.GetView(ViewName);
            else
                view = Entity.DefaultView;

            if (view == null)
                return;

            writer.Write("<table style=\"width:100%;border-collapse:collapse;\"><tr>");

            int i = 0;
            foreach (GalreToField field in Fields)
            {
                if ((field.Options & FieldOptions.Action) == 0)
                {
                    GalreToFieldDescriptor propertyGridField = GalreToFieldDescriptor.GetPropertyGridField(view, field);

                    writer.Write("<td style=\"vertical-align:top;padding-left:5px;");

                    // Every cell after the first gets a left border that separates it from the
                    // previous field.
                    if (i != 0)
                        writer.Write("border-left:1px solid #CCCCCC;");

                    writer.Write("\"><span class=\"ms-formlabel\" style=\"border:none;font-size:8pt;\">");
                    writer.Write(HttpUtility.HtmlEncode(propertyGridField.Name));
                    writer.Write("</span><br/><br/>");

                    if ((field.Options & FieldOptions.Invisible) != 0)
                    {
                        writer.Write("<b>");
                        writer.Write(SR.GetString("invisible"));
                        writer.Write("</b><br/>");
                    }

                    if (propertyGridField.DisplayName != propertyGridField.Name)
                    {
                        writer.Write("<b>");
                        writer.Write(SR.GetString("label"));
                        writer.Write("</b>: '");
                        writer.Write(HttpUtility.HtmlEncode(propertyGridField.DisplayName));
                        writer.Write("'<br/>");
                    }

                    writer.Write("<b>");
                    writer.Write(SR.GetString("sortable"));
                    writer.Write("</b>: '");
                    writer.Write(propertyGridField.IsSortable);
                    writer.Write("'<br/>");

                    if (!string.IsNullOrEmpty(propertyGridField.Format))
                    {
                        writer.Write("<b>");
                        writer.Write(SR.GetString("format"));
                        writer.Write("</b>: ");
                        writer.Write(HttpUtility.HtmlEncode(propertyGridField.Format));
                        writer.Write("<br/>");
                    }

                    GalreToRendererDescriptor[] renderers = propertyGridField.Renderers;

                    // If the field has no renderers of its own, its default Grid renderer is shown
                    // and marked "(Default)" instead.
                    if (renderers.Length > 0)
                    {
                        foreach (GalreToRendererDescriptor renderer in renderers)
                        {
                            RenderRenderer(writer, renderer);
                        }
                    }
                    else
                    {
                        GalreToRendererDescriptor rendererDescriptor = propertyGridField.GetRenderer(RendererType.Grid);

                        writer.Write("<b>");
                        writer.Write(SR.GetString("renderer"));
                        writer.Write("</b>: '");
                        writer.Write(HttpUtility.HtmlEncode(rendererDescriptor.Name));
                        writer.Write("' (Default)");
                        writer.Write("<br/>");
                    }

                    renderers = propertyGridField.CustomRenderers;

                    if (renderers.Length > 0)
                    {
                        foreach (GalreToRendererDescriptor renderer in renderers)
                        {
                            RenderRenderer(writer, renderer);
                        }
                    }

                    writer.Write("</td>");
                    
                    i++;
                }
            }

            writer.Write("</tr></table>");
        }

        /// <summary>
        /// Only renderers of type SharePointGier or Data are shown. Each one lists its name and
        /// type, plus an "Xml" link whose hover shows a tooltip holding the renderer's XML
        /// document.
        /// </summary>
        private void RenderRenderer(HtmlTextWriter writer, GalreToRendererDescriptor renderer)
        {
            if (renderer.RendererType != RendererType.SharePointGier && renderer.RendererType != RendererType.Data)
                return;

            writer.Write("<b>");

            if (renderer.IsCustom)
                writer.Write(SR.GetString("customRenderer"));
            else
                writer.Write(SR.GetString("renderer"));

            writer.Write("</b>: '");
            writer.Write(HttpUtility.HtmlEncode(renderer.Name));
            writer.Write("' [" + SR.GetString("type") + ": ");
            writer.Write(renderer.RendererType);
            writer.Write("]");

            writer.Write(" <a href=\"#\"");
            RenderTooltipAttributes(writer, ClientID + "tt");
            writer.Write(">Xml</a>");

            List<string> messages = new List<string>();
            messages.Add(renderer.Document.OuterXml);

            writer.Write("<br/>");

            RenderTooltip(writer, ClientID + "tt", SR.GetString("renderer") + " Xml", messages);
        }

        /// <summary>
        /// Hovering the element switches the span with the given id to class cf-ttso, and moving
        /// away switches it back to cf-tts; the CSS for these classes decides what is visible.
        /// </summary>
        internal static void RenderTooltipAttributes(HtmlTextWriter writer, string spanId)
        {
            writer.Write(" onmouseover=\"document.getElementById('");
            writer.Write(spanId);
            writer.Write("').className='cf-ttso';\"");

            writer.Write(" onmouseout=\"document.getElementById('");
            writer.Write(spanId);
            writer.Write("').className='cf-tts';\"");
        }

        /// <summary>
        /// Writes a span with an absolutely positioned table that holds an encoded title and the
        /// messages. A single message is written as encoded text, several as a list, and an empty
        /// list leaves the cell empty.
        /// </summary>
        internal static void RenderTooltip(HtmlTextWriter writer, string spanId, string title, IList<string> messages)
        {
            writer.Write("<span class=\"cf-tts\" id=\"");
            writer.Write(spanId);
            writer.Write("\"><table class=\"cf-vTable\" width=\"200\" cellspacing=\"0\" cellpadding=\"0\" border=\"0\" style=\"visibility: visible; position: absolute; left: 30px; top: 5px;\">");

            writer.Write("<tr><td class=\"cf-vIco\">&nbsp;</td><td class=\"cf-vTitle\">");
            writer.WriteEncodedText(HttpUtility.HtmlEncode(title));
            writer.Write("</td></tr>");

            writer.Write("<tr><td colspan=\"2\" class=\"cf-vError\">");

            if (messages.Count == 1)
            {
                writer.WriteEncodedText(messages[0]);
            }
            else if (messages.Count > 1)
            {
                writer.Write("<ul class=\"cf-tt\">");

                foreach (string message in messages)
                {
                    writer.Write("<li class=\"cf-tt\">");
                    writer.Write(HttpUtility.HtmlEncode(message));
                    writer.Write("</li>");
                }

                writer.Write("</ul>" +
                "");
            }

            writer.Write("</td></tr>");

            writer.Write("</table>");
            writer.Write("</span>");
        }

        /// <summary>
        /// All binding paths run here, before the base prerender. Unless this grid caused the
        /// postback, the selection is cleared so it does not carry over to postbacks from other
        /// controls. The pager's visibility is then set from whether a data source was built.
        /// </summary>
        protected override void SafeOnPreRender(EventArgs e)
        {
            DataBindFromProviders();
            base.SafeOnPreRender(e);

            if (!IsEventTarget && _grid != null)
                _grid.SelectedIndex = -1;

            if (_pager != null)
                _pager.Visible = _pagerVisible;
        }

        /// <summary>
        /// Receives the provider's row data. Null data is ignored, so the last stored dictionary
        /// stays in place, and data that isn't an IOrderedDictionary makes _rowData null, so
        /// DataBindFromKeys does nothing. Any exception from binding is reported instead of thrown.
        /// </summary>
        protected virtual void OnRowCallBack(object rowData)
        {
            try
            {
                if (rowData == null)
                    return;

                _rowData = rowData as IOrderedDictionary;
                DataBindFromKeys(_rowData);
            }
            catch (Exception e)
            {
                AddException(e);
            }
        }

        /// <summary>
        /// The last dictionary received from the row provider; Rebind uses it to repeat the same
        /// bind.
        /// </summary>
        IOrderedDictionary _rowData;

        /// <summary>
        /// Repeats the provider bind when row data has been received; otherwise it binds from the
        /// part's own method, but only when no providers are connected.
        /// </summary>
        public virtual void Rebind()
        {
            if (_rowData != null)
                DataBindFromKeys(_rowData);
            else if (!HasProviders())
                DataBindWithoutProviders();
        }

        /// <summary>
        /// The method is resolved from the dictionary itself. If none resolves, GetDataSource
        /// throws ArgumentNullException before its handling starts, and OnRowCallBack reports that
        /// exception.
        /// </summary>
        public virtual void DataBindFromKeys(IOrderedDictionary dict)
        {
            if (dict == null)
                return;

            EnsureChildControls();

            if (_grid == null)
                return;

            GalreToMethodDescriptor method = EntityMethodPart.GetMethod(Project, dict);

            int count;
            _grid.DataSource = GetDataSource(method, dict, out count);
            _pager.Count = count;
            _grid.DataBind();
        }

        /// <summary>
        /// Methods without the Paged option, and show-all mode, fetch page 0 with int.MaxValue
        /// rows. Otherwise the page index comes from the pager click, from the provider's
        /// dictionary when the provider caused the postback, or from the pager's current index. For
        /// example, a pager click to NewPageIndex 2 with PageSize 20 fetches page 2 with 20 rows.
        /// </summary>
        protected virtual object GetDataSource(GalreToMethodDescriptor method, IOrderedDictionary dict, out int count)
        {
            if (method == null)
                throw new ArgumentNullException("method");

            try
            {
                int pageIndex;
                int pageSize;

                if (NoPaging || method != null && (method.Options & MethodOptions.Paged) != MethodOptions.Paged)
                {
                    pageIndex = 0;
                    pageSize = int.MaxValue;
                }
                else
                {
                    if (_pagerClicked)
                        pageIndex = _pager.NewPageIndex;
                    else if (IsRowProviderEventTarget)
                        pageIndex = EntityMethodPart.GetPageIndex(dict, 0);
                    else
                        pageIndex = _pager.PageIndex;

                    if (IsRowProviderEventTarget)
                        pageSize = EntityMethodPart.GetPageSize(dict, PageSize);
                    else
                        pageSize = PageSize;
                }

                if (_pager != null)
                {
                    _pager.PageSize = pageSize;
                    _pager.PageIndex = pageIndex;
                    // Only here does the pager become eligible for display; SafeOnPreRender reads
                    // this flag.
                    _pagerVisible = true;
                }

                PageOptions options;

				// When the row provider caused the postback, its dictionary supplies the sort
				// options; otherwise the part's own sort is used, or no sort options when nothing
				// has been sorted.
				if (IsRowProviderEventTarget)
                {
                    options = EntityMethodPart.GetPageOptions(dict);
                }
                else if (!string.IsNullOrEmpty(SortExpression))
                {
                    options = new PageOptions(SortExpression, SortDirection == SortDirection.Ascending ? ListSortDirection.Ascending : ListSortDirection.Descending);
                }
                else options = null;

                object ds = CollectionDataSourceView.GetDataSource(this, Entity, method, dict, pageIndex, pageSize, options, true, out count);

                ((IStateManager)_grid.DataKeys).TrackViewState();

                return ds;
            }
            catch (Exception e)
            {
                // When the exception is handled, the method returns a null source with a count of
                // 0; if ProcessDataSourceException returns false, the original exception is
                // rethrown.
                if (!ProcessDataSourceException(method, dict, e))
                    throw;
            }

            count = 0;
            return null;
        }

        /// <summary>
        /// A TargetInvocationException is unwrapped recursively to its inner exception.
        /// ArgumentNullException is checked before ArgumentException because it derives from it,
        /// and each of the two gets a message naming the method and the parameter. Every other
        /// exception is added as it is. Every path shown returns true.
        /// </summary>
        protected virtual bool ProcessDataSourceException(GalreToMethodDescriptor method, IOrderedDictionary dict, Exception e)
        {
            TargetInvocationException et = e as TargetInvocationException;
            if (et != null && et.InnerException != null)
                return ProcessDataSourceException(method, dict, et.InnerException);

            if (ValidationButton != null)
                ValidationButton.Text = SR.GetString("operationFailed");

            ArgumentNullException argumentNull = e as ArgumentNullException;
            if (argumentNull != null)
            {
                AddValidationMessage(new GalreToRuntimeSharePointException(SR.GetString("argumentMissing", method.DisplayName, argumentNull.ParamName), argumentNull));
                return true;
            }

            ArgumentException argument = e as ArgumentException;
            if (argument != null)
            {
                AddValidationMessage(new GalreToRuntimeSharePointException(SR.GetString("argumentInvalid", method.DisplayName, argument.ParamName), argument));
                return true;
            }

            AddValidationMessage(e);
            return true;
        }

        /// <summary>
        /// Connecting a provider immediately requests its row data, so OnRowCallBack can bind
        /// before prerender.
        /// </summary>
        protected internal override IWebPartRow RowProvider
        {
            get
            {
                return base.RowProvider;
            }
            set
            {
                base.RowProvider = value;

                if (value != null)
                    value.GetRowData(OnRowCallBack);
            }
        }

        protected Pager Pager
        {
            get
            {
                return _pager;
            }
        }

        public SPGridView Grid
        {
            get
            {
                return _grid;
            }
        }

        /// <summary>
        /// Hands the bound data to the consumer only when the grid's data source is an ICollection;
        /// otherwise the callback is never called.
        /// </summary>
        void IWebPartTable.GetTableData(TableCallback callback)
        {
            ICollection collection = _grid.DataSource as ICollection;

            if (collection != null)
                callback(collection);
        }

        /// <summary>
        /// A postback from the grid itself counts as targeting this part, in addition to the base
        /// class's own checks.
        /// </summary>
        public override bool IsEventTarget
        {
            get
            {
                if (_grid != null && _grid.UniqueID == EntityPart.GetEventTarget())
                {
                    return true;
                }

                return base.IsEventTarget;
            }
        }

        /// <summary>
        /// Builds a case-insensitive dictionary from the selected row's key values, replacing
        /// entity-valued keys with their EntityKey string. The form mode is Insert after an insert
        /// click, Edit when a row edit was requested, and ReadOnly otherwise. For example, key {Id:
        /// 5} with an edit gives {Id: 5} in Edit mode. With no selection and no insert click, the
        /// callback is not called.
        /// </summary>
        void IWebPartRow.GetRowData(RowCallback callback)
        {
            if (_grid == null)
                return;

            DataKey dataKey = null;

            if (_grid.SelectedIndex >= 0)
            {
                // Key names are filled from the entity here as well, because SelectedDataKey needs
                // them on postbacks where the earlier assignments did not run.
                if (_grid.DataKeyNames == null || _grid.DataKeyNames.Length == 0)
                    _grid.DataKeyNames = Entity.DataKeyNames;

                dataKey = _grid.SelectedDataKey;
            }

            if (dataKey != null || _insertClicked)
            {
                OrderedDictionary dict = new OrderedDictionary(StringComparer.OrdinalIgnoreCase);

                if (dataKey != null)
                {
                    foreach (DictionaryEntry entry in dataKey.Values)
                    {
                        IGalreToEntity entity = entry.Value as IGalreToEntity;
                        if (entity != null)
                            dict[entry.Key] = (string)DataBinder.Eval(entity, "EntityKey"); 
                        else
                            dict[entry.Key] = entry.Value;
                    }
                }

                EntityFormPart.SetFormViewMode(dict, _insertClicked ? FormViewMode.Insert : _editIndex >= 0 ? FormViewMode.Edit : FormViewMode.ReadOnly);

                callback(dict);
            }
        }

        /// <summary>
        /// The table schema follows the effective view, or the default view when no name is set; it
        /// is empty when there is no entity or no view.
        /// </summary>
        PropertyDescriptorCollection IWebPartTable.Schema
        {
            get
            {
                if (Entity == null)
                    return PropertyDescriptorCollection.Empty;

                GalreToViewDescriptor view;

                if (!string.IsNullOrEmpty(ViewName))
                    view = Entity.GetView(ViewName);
                else
                    view = Entity.DefaultView;

                if (view == null)
                    return PropertyDescriptorCollection.Empty;

                return view.PropertyDescriptors;
            }
        }

        /// <summary>
        /// Same rule as the table schema, so row consumers see the same properties as table
        /// consumers.
        /// </summary>
        PropertyDescriptorCollection IWebPartRow.Schema
        {
            get
            {
                if (Entity == null)
                    return PropertyDescriptorCollection.Empty;

                GalreToViewDescriptor view;

                if (!string.IsNullOrEmpty(ViewName))
                    view = Entity.GetView(ViewName);
                else
                    view = Entity.DefaultView;

                if (view == null)
                    return PropertyDescriptorCollection.Empty;

                return view.PropertyDescriptors;
            }
        }

        #region IViewEntityPart Members

        /// <summary>
        /// Reads and writes the stored name, ignoring the menu override; setting it clears
        /// TempViewName so the new name takes effect at once.
        /// </summary>
        string IViewEntityPart.ViewName
        {
            get
            {
                return ViewStateViewName;
            }
            set
            {
                ViewStateViewName = value;
                TempViewName = null;
            }
        }

        #endregion

        #region IMethodEntityPart Members

        /// <summary>
        /// Reads and writes the stored method name; setting it clears TempMethodName so the new
        /// name takes effect at once.
        /// </summary>
        string IMethodEntityPart.MethodName
        {
            get
            {
                return ViewStateMethodName;
            }
            set
            {
                ViewStateMethodName = value;
                TempMethodName = null;
            }
        }

        #endregion
    }
}
