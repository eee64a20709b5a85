/*
 * Builds a dialog that lists entities of one type in a grid and puts a checkbox in front of every
 * row; the checkbox shows and changes that row's association with an entity identified by the
 * request context. Each setting is read from view state and, failing that, from a query parameter
 * of the current URI, and several setters also push their value into the grid.
 * CreateControlHierarchy can add a search part, then binds the grid from a key built from the
 * request on first load, or from its providers on postback. When the grid adds columns, an
 * IncludedField is inserted first. It calls the manage method with Refresh to set each checkbox
 * and with Add or Remove when one changes.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using GalreTo.Runtime.SharePoint.Resources;
using GalreTo.Runtime.SharePoint.Utilities;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Web.Utilities;
using Microsoft.SharePoint.WebControls;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    /// <summary>
    /// Derived classes supply Project, and the constructor already calls it to create the grid, so
    /// its getter must work before a derived constructor body has run.
    /// </summary>
    public abstract class CollectionChoiceControl : EntityDialogControl, IProjectObject
    {
        /// <summary>
        /// Created once in the constructor and configured by the property setters, which copy the
        /// entity type, method, view and page size into it.
        /// </summary>
        private EntityGridPart _grid;
        private EntityMethodPart _search;
        private DialogMaster _master;
        /// <summary>
        /// Set by the apply button handler so HandleButtons reports the click as handled for this
        /// request.
        /// </summary>
        private bool _applyClicked;
        /// <summary>
        /// This field and the six below cache a query-string fallback; each is consulted only when
        /// view state holds no value for the matching property.
        /// </summary>
        private string _choiceEntityTypeName;
        private string _choiceMethodName;
        private string _entityTypeName;
        private string _manageMethodName;
        private string _searchFormName;
        private string _searchMethodName;
        private string _viewName;

        public abstract GalreToProjectDescriptor Project { get; }

        public CollectionChoiceControl()
        {
            this._grid = this.Project.CreateProjectObject<EntityGridPart>();
            this._grid.DontShowDelete = true;
            this._grid.ShowToolbar = false;
            // The association column is inserted whenever the grid raises ColumnsAdded, at index
            // 0, ahead of the columns it just added.
            this._grid.ColumnsAdded += new EventHandler(OnGridColumnsAdded);
        }

        /// <summary>
        /// Builds the checkbox column from the manage method on the EntityTypeName entity and from
        /// the key read from the request context, so both must resolve when the grid creates its
        /// columns.
        /// </summary>
        protected virtual void OnGridColumnsAdded(object sender, EventArgs e)
        {
            IncludedField field = new IncludedField();
            field._choiceControl = this;
            field._manageMethod = this.Project.GetEntity(this.EntityTypeName).GetMethod(this.ManageMethodName);

            // A missing manage method stops here, before any checkbox is bound.
            if (field._manageMethod == null)
                throw new GalreToRuntimeSharePointException(SR.GetString("methodNotFound", this.ManageMethodName, this._grid.Entity.EntityType.FullName, ""));
            
            field._relationEntity = this._grid.Entity;
            // This key later fills the manage method parameters that follow the action, one per
            // entry.
            field._entityKey = field._manageMethod.Entity.ParseEntityKeyFromContext(false);
            this._grid.Grid.Columns.Insert(0, field);
        }

        /// <summary>
        /// Stores the normalized name, points the grid at that CLR type, and then defaults
        /// ChoiceMethodName to the entity's LoadAll method key and ViewName to its default view
        /// key, each only when still empty. Reading those two properties here can itself pull a
        /// value from the query string first.
        /// </summary>
        private void SetChoiceEntityTypeName(string value)
        {
            string v = value.Nullify(true);
            this.ViewState["ChoiceEntityTypeName"] = v;
            this._grid.EntityClrFullTypeName = v;

            if (string.IsNullOrEmpty(this.ChoiceMethodName) && this._grid.Entity != null && this._grid.Entity.LoadAllMethod != null)
                this.ChoiceMethodName = this._grid.Entity.LoadAllMethod.Key;

            if (string.IsNullOrEmpty(this.ViewName) && this._grid.Entity != null && this._grid.Entity.DefaultView != null)
                this.ViewName = this._grid.Entity.DefaultView.Key;
        }

        [DefaultValue("")]
        public string ChoiceEntityTypeName
        {
            get
            {
                // A value already in view state wins; otherwise parameter "cet" is read, and read
                // again on later calls while it stays null.
                object v = this.ViewState["ChoiceEntityTypeName"];
                if (v != null)
                    return (string)v;

                if (this._choiceEntityTypeName == null)
                {
                    this._choiceEntityTypeName = SharePointUtilities.CurrentUri.Parameters.GetValue<string>("cet", null);
                    this.ViewState["ChoiceEntityTypeName"] = this._choiceEntityTypeName;
                    // Routing the query value through SetChoiceEntityTypeName stores it normalized
                    // and gives the grid its entity type, which the plain assignment above does
                    // not.
                    this.SetChoiceEntityTypeName(this._choiceEntityTypeName);
                }

                return this._choiceEntityTypeName;
            }
            set { this.SetChoiceEntityTypeName(value); }
        }

        [DefaultValue("")]
        public string EntityTypeName
        {
            get
            {
                object v = this.ViewState["EntityTypeName"];
                if (v != null)
                    return (string)v;

                // Same view-state-then-query pattern with parameter "et"; this name only selects
                // the entity whose manage method the association column calls.
                if (this._entityTypeName == null)
                {
                    this._entityTypeName = SharePointUtilities.CurrentUri.Parameters.GetValue<string>("et", null);
                    this.ViewState["EntityTypeName"] = this._entityTypeName;
                }

                return this._entityTypeName;
            }
            set { this.ViewState["EntityTypeName"] = value.Nullify(true); }
        }

        [DefaultValue("")]
        public string SearchFormName
        {
            get
            {
                object v = this.ViewState["SearchFormName"];
                if (v != null)
                    return (string)v;

                // Parameter "sf" is only used when a search part is created.
                if (this._searchFormName == null)
                {
                    this._searchFormName = SharePointUtilities.CurrentUri.Parameters.GetValue<string>("sf", null);
                    this.ViewState["SearchFormName"] = this._searchFormName;
                }

                return this._searchFormName;
            }
            set { this.ViewState["SearchFormName"] = value.Nullify(true); }
        }

        [DefaultValue("")]
        public string SearchMethodName
        {
            get
            {
                object v = this.ViewState["SearchMethodName"];
                if (v != null)
                    return (string)v;

                // A non-empty value from "sm" makes CreateControlHierarchy add the search part
                // above the grid.
                if (this._searchMethodName == null)
                {
                    this._searchMethodName = SharePointUtilities.CurrentUri.Parameters.GetValue<string>("sm", null);
                    this.ViewState["SearchMethodName"] = this._searchMethodName;
                }

                return this._searchMethodName;
            }
            set { this.ViewState["SearchMethodName"] = value.Nullify(true); }
        }

        [DefaultValue(FormButtonPosition.Right)]
        public FormButtonPosition SearchOkButtonPosition
        {
            get
            {
                object v = this.ViewState["SearchOkButtonPosition"];
                if (v != null)
                    return (FormButtonPosition)v;

                return FormButtonPosition.Right;
            }
            set { this.ViewState["SearchOkButtonPosition"] = value; }
        }

        [DefaultValue("")]
        public string ChoiceMethodName
        {
            get
            {
                object v = this.ViewState["ChoiceMethodName"];
                if (v != null)
                    return (string)v;

                if (this._choiceMethodName == null)
                {
                    this._choiceMethodName = SharePointUtilities.CurrentUri.Parameters.GetValue<string>("cm", null);
                    this.ViewState["ChoiceMethodName"] = this._choiceMethodName;
                    // The query value is also handed to the grid as its method name, as the setter
                    // does.
                    this._grid.MethodName = this._choiceMethodName;
                }

                return this._choiceMethodName;
            }
            set
            {
                string v = value.Nullify(true);
                this.ViewState["ChoiceMethodName"] = v;
                this._grid.MethodName = v;
            }
        }

        [DefaultValue("")]
        public string ManageMethodName
        {
            get
            {
                object v = this.ViewState["ManageMethodName"];
                if (v != null)
                    return (string)v;

                if (this._manageMethodName == null)
                {
                    // Parameter "mn"; OnGridColumnsAdded throws if the named method is not found.
                    this._manageMethodName = SharePointUtilities.CurrentUri.Parameters.GetValue<string>("mn", null);
                    this.ViewState["ManageMethodName"] = this._manageMethodName;
                }

                return this._manageMethodName;
            }
            set { this.ViewState["ManageMethodName"] = value.Nullify(true); }
        }

        [DefaultValue(20)]
        public int PageSize
        {
            get
            {
                object v = this.ViewState["PageSize"];
                if (v != null)
                    return (int)v;

                // Reading the default does not touch the grid; only the setter copies a page size
                // into it.
                return 20;
            }
            set
            {
                this.ViewState["PageSize"] = value;
                this._grid.PageSize = value;
            }
        }

        [DefaultValue("")]
        public string ViewName
        {
            get
            {
                object v = this.ViewState["ViewName"];
                if (v != null)
                    return (string)v;

                if (this._viewName == null)
                {
                    this._viewName = SharePointUtilities.CurrentUri.Parameters.GetValue<string>("vn", null);
                    this.ViewState["ViewName"] = this._viewName;
                    // The query value also becomes the grid's view name, as in the setter.
                    this._grid.ViewName = this._viewName;
                }

                return this._viewName;
            }
            set
            {
                string v = value.Nullify(true);
                this.ViewState["ViewName"] = v;
                this._grid.ViewName = v;
            }
        }

        /// <summary>
        /// Keeps the master for OnPreRender and hooks the apply button found under it by
        /// ApplyButtonId; the cast requires that control to implement IButtonControl.
        /// </summary>
        protected override void OnInitDialog(DialogMaster master)
        {
            this._master = master;
            IButtonControl apply = (IButtonControl)WebUtilities.FindChildControl(master, ApplyButtonId, false);
            apply.Click += OnApplyButtonClick;
        }

        protected virtual void OnApplyButtonClick(object sender, EventArgs e)
        {
            this._applyClicked = true;
            this.HandleButtons();
        }

        /// <summary>
        /// True when the base handled a button or apply was clicked in this request.
        /// </summary>
        protected override bool HandleButtons()
        {
            if (base.HandleButtons())
                return true;

            if (this._applyClicked)
                return true;

            return false;
        }

        /// <summary>
        /// Ignores the proposed title and uses the chosen entity's plural display name, so the grid
        /// entity must be resolved by then.
        /// </summary>
        protected override bool OnChangeTitle(string title, out string newTitle)
        {
            newTitle = this._grid.Entity.PluralDisplayName;
            return true;
        }

        /// <summary>
        /// Appends "t" to the grid's client id so the rendered table gets an id distinct from the
        /// grid control's own.
        /// </summary>
        private string GetTableId()
        {
            return this._grid.ClientID + "t";
        }

        protected override void OnPreRender(EventArgs e)
        {
            // With CloseOnOk the OK button closes the window on the client and sets
            // window.returnValue to true for the modal dialog's opener.
            if (this.CloseOnOk)
                this._master.OkButton.OnClientClick = "window.returnValue=true;window.close();";

            this._grid.Grid.Attributes["id"] = GetTableId();
            base.OnPreRender(e);
        }

        /// <summary>
        /// The ChoiceEntityTypeName check also initializes the grid, because reading the property
        /// can load it from the query string and configure the grid's entity type.
        /// </summary>
        protected override void CreateControlHierarchy(bool useDataSource)
        {
            base.CreateControlHierarchy(useDataSource);

            if (string.IsNullOrEmpty(this.ChoiceEntityTypeName))
                throw new GalreToRuntimeSharePointException(SR.GetString("attributeNotSet", "ChoiceEntityTypeName", this.GetType().Name));

            // The search part targets the same CLR type as the grid and is separated from it by a
            // horizontal rule.
            if (!string.IsNullOrEmpty(this.SearchMethodName))
            {
                this._search = this.Project.CreateProjectObject<EntityMethodPart>();
                this._search.EntityClrFullTypeName = this._grid.EntityClrFullTypeName;
                this._search.MethodName = this.SearchMethodName;
                this._search.FormName = this.SearchFormName;
                this.Controls.Add(this._search);
                this.Controls.Add(new LiteralControl("<hr/>"));
            }

            this.Controls.Add(this._grid);

            // On first load the grid binds from the context key plus two extra entries naming the
            // list method object and the entity's full type name; on postback it rebinds from its
            // data providers.
            if (!this.Page.IsPostBack)
            {
                IOrderedDictionary key = this._grid.Entity.ParseEntityKeyFromContext(true);

                if (!string.IsNullOrEmpty(this.ChoiceMethodName))
                {
                    GalreToMethodDescriptor method = this._grid.Entity.GetMethod(this.ChoiceMethodName);
                    // When the list method's last parameter is an entity type, the raw "ek"
                    // request value is stored under that parameter's name; e.g. for a method
                    // (string a, Customer c) the key gets c = Request["ek"].
                    if (method.MethodInfoParameters.Length > 0 && typeof(IGalreToEntity).IsAssignableFrom(method.MethodInfoParameters[method.MethodInfoParameters.Length - 1].ParameterType))
                        key[method.MethodInfoParameters[method.MethodInfoParameters.Length - 1].Name] = HttpContext.Current.Request["ek"];

                    key["_methodObject"] = this._grid.Entity.GetMethod(this.ChoiceMethodName);
                }
                else
                    key["_methodObject"] = this._grid.Entity.LoadAllMethod;

                key["_entity"] = this._grid.Entity.EntityType.FullName;
                this._grid.DataBindFromKeys(key);
                return;
            }

            this._grid.DataBindFromProviders();
        }

        /// <summary>
        /// Grid column holding one checkbox per data row; it carries the manage method, the grid
        /// entity, the context key and the owning control so that its clones can still call the
        /// manage method.
        /// </summary>
        private class IncludedField : DataControlField
        {
            internal GalreToMethodDescriptor _manageMethod;
            internal GalreToEntityDescriptor _relationEntity;
            internal IOrderedDictionary _entityKey;
            internal CollectionChoiceControl _choiceControl;

            public IncludedField()
            {
                this.HeaderText = SR.GetString("association");
            }

            /// <summary>
            /// DataControlField clones itself through CreateField and CopyProperties, so each
            /// internal field must be copied here or a clone would hold nulls.
            /// </summary>
            protected override void CopyProperties(DataControlField newField)
            {
                IncludedField field = (IncludedField)newField;
                field._choiceControl = this._choiceControl;
                field._entityKey = this._entityKey;
                field._manageMethod = this._manageMethod;
                field._relationEntity = this._relationEntity;
                base.CopyProperties(newField);
            }

            protected override DataControlField CreateField()
            {
                return new IncludedField();
            }

            /// <summary>
            /// Only data cells get a checkbox; it must be the cell's first control because
            /// OnDataBindField looks it up at index 0.
            /// </summary>
            public override void InitializeCell(DataControlFieldCell cell, DataControlCellType cellType, DataControlRowState rowState, int rowIndex)
            {
                if (cellType == DataControlCellType.DataCell)
                {
                    CheckBox check = new CheckBox();
                    check.CheckedChanged += new EventHandler(OnCheckBoxCheckedChanged);
                    cell.Controls.Add(check);
                    cell.DataBinding += new EventHandler(OnDataBindField);
                }

                base.InitializeCell(cell, cellType, rowState, rowIndex);
            }

            /// <summary>
            /// Maps the new checked state to Add or Remove and invokes the manage method with a
            /// null target, using the row key stored on the checkbox during binding.
            /// </summary>
            private void OnCheckBoxCheckedChanged(object sender, EventArgs e)
            {
                CheckBox check = (CheckBox)sender;
                string relationEntityKey = check.Attributes["entityKey"];
                object[] parameters = this.GetParameters(check, check.Checked ? CollectionChangeAction.Add : CollectionChangeAction.Remove, relationEntityKey);

                try
                {
                    this._manageMethod.Invoke(null, parameters);
                }
                catch (TargetInvocationException ex)
                {
                    // Rethrows the manage method's own exception instead of the reflection
                    // wrapper.
                    throw ex.InnerException;
                }
            }

            /// <summary>
            /// Fills the arguments positionally: the action, then one converted value per context
            /// key entry, then one per entry of the row's parsed key, each using the parameter at
            /// the same index. E.g. with one entry each, a method (action, ownerId, itemId) gets
            /// [Add, owner id, row id]. The array has the method's parameter count, so both key
            /// counts plus one must fit in it.
            /// </summary>
            private object[] GetParameters(Control owner, CollectionChangeAction action, string relationEntityKey)
            {
                object[] parameters = new object[this._manageMethod.MethodInfoParameters.Length];
                int i = 0;
                parameters[i++] = action;

                for (int j = 0; j < this._entityKey.Count; j++)
                {
                    parameters[i] = CollectionDataSourceView.ConvertParameter(null, this._manageMethod.Entity.Project, this._manageMethod, this._entityKey, this._manageMethod.MethodInfoParameters[i], this._manageMethod.Entity.EntityType.Name);
                    i++;
                }

                IOrderedDictionary relationKey = this._relationEntity.ParseEntityKey(relationEntityKey);

                for (int j = 0; j < relationKey.Count; j++)
                {
                    parameters[i] = CollectionDataSourceView.ConvertParameter(null, this._manageMethod.Entity.Project, this._manageMethod, relationKey, this._manageMethod.MethodInfoParameters[i], this._relationEntity.EntityType.Name);
                    i++;
                }

                return parameters;
            }

            /// <summary>
            /// Reads the row's EntityKey from the data item, stores it on the checkbox, and asks
            /// the manage method with Refresh, whose result sets the checked state.
            /// </summary>
            protected virtual void OnDataBindField(object sender, EventArgs e)
            {
                TableCell cell = sender as TableCell;

                if (cell == null || cell.Controls.Count == 0)
                    return;

                CheckBox check = cell.Controls[0] as CheckBox;
                if (check == null)
                    return;

                // The row is the cell's naming container and holds the data item.
                object owner = DataBinder.GetDataItem(((Control)sender).NamingContainer);

                if (owner == null)
                    return;

                string relationEntityKey = (string)DataBinder.Eval(owner, "EntityKey");
                // WebControl attributes are kept in view state, so the key is still there for
                // OnCheckBoxCheckedChanged on postback.
                check.Attributes["entityKey"] = relationEntityKey;

                object[] parameters = this.GetParameters(check, CollectionChangeAction.Refresh, relationEntityKey);

                try
                {
                    // For Refresh the manage method must return a bool, or this cast fails.
                    check.Checked = (bool)this._manageMethod.Invoke(null, parameters);
                }
                catch (TargetInvocationException ex)
                {
                    throw ex.InnerException;
                }
            }
        }
    }
}
