/*
 * Dialog control that configures an entity web part. A tree on the left picks the entity, and list
 * boxes on the right pick a method and, depending on which interfaces the part implements, a view
 * or a form. Changing the tree selection refills each list box that exists for the newly chosen
 * entity. SaveWebPart copies the chosen entity type, method, view and form onto the part before
 * the base save. The dialog title summarizes the part's current entity, method and view.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using GalreTo.Runtime.SharePoint.Resources;
using GalreTo.Runtime.SharePoint.Utilities;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using Microsoft.SharePoint.WebControls;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    /// <summary>
    /// Represents a control that fill an <see cref="EntityGridPart"/> instance.
    /// </summary>
    public class GridEntityChoiceControl : EntityDialogControl
    {
        /// <summary>
        /// _viewsListBox and _formsListBox stay null when the part supports no views or forms;
        /// _methodFilter keeps the filter read from the URI.
        /// </summary>
        private EntityChoiceTreeViewControl _entityChoice;
        private MethodListBox _methodsListBox;
        private ViewListBox _viewsListBox;
        private FormListBox _formsListBox;
        private MethodOptions? _methodFilter;

        public GridEntityChoiceControl()
        {
            _entityChoice = new EntityChoiceTreeViewControl();
            _entityChoice.SelectedNodeChanged += new EventHandler(OnEntityChoiceSelectedNodeChanged);
        }

        protected override void OnInitDialog(DialogMaster master)
        {
            base.OnInitDialog(master);

            // Clicking OK sets window.returnValue to true on the client.
            master.OkButton.OnClientClick = "window.returnValue=true;";
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
        }

        protected override bool OnChangeTitle(string title, out string newTitle)
        {
            // With no entity, false is returned and no title is produced.
            if (Entity == null)
            {
                newTitle = null;
                return false;
            }

            // default values

            string method = Resources.SR.GetString("editorPartNoMethod");

            // Method and view names fall back to localized "no method" and "no view" texts when
            // the part has none or the entity does not know the name.
            IMethodEntityPart properties = EntityPart as IMethodEntityPart;
            if (properties != null && !string.IsNullOrEmpty(properties.MethodName))
            {
                GalreToMethodDescriptor m = Entity.GetMethod(properties.MethodName);
                if (m != null)
                    method = m.DisplayName;
            }

            IViewEntityPart viewPart = EntityPart as IViewEntityPart;
            if (viewPart != null)
            {
                string view = Resources.SR.GetString("editorPartNoView");

                if (!string.IsNullOrEmpty(viewPart.ViewName))
                {
                    GalreToViewDescriptor m = Entity.GetView(viewPart.ViewName);
                    if (m != null)
                        view = m.DisplayName;
                }

                // Parts with views use a format that includes the view; other parts use
                // entityChoiceCurrent2, which omits it.
                newTitle = Resources.SR.GetString("entityChoiceCurrent", title, EntityPart.EntityClrFullTypeName, method, view);
            }
            else
                newTitle = Resources.SR.GetString("entityChoiceCurrent2", title, EntityPart.EntityClrFullTypeName, method);

            return true;
        }

        protected override void SaveWebPart(WebPart wp)
        {
            // The cast requires the web part to be an EntityPart. The entity type comes from the
            // tree's selected node and is null when nothing is selected.
            EntityPart properties = (EntityPart)wp;
            properties._storagePage = StoragePage;
            properties.EntityClrFullTypeName = _entityChoice.EntityClrFullTypeName;

            IMethodEntityPart methodProperties = properties as IMethodEntityPart;
            if (methodProperties != null)
            {
                // _methodsListBox is created in CreateControlHierarchy, so that method must have
                // run before saving.
                methodProperties.MethodName = _methodsListBox.MethodName;
            }

            IViewEntityPart viewPart = properties as IViewEntityPart;
            if (viewPart != null)
            {
                viewPart.ViewName = _viewsListBox.ViewName;
            }

            IFormEntityPart formPart = properties as IFormEntityPart;
            // EntityMethodPart is excluded here as in CreateControlHierarchy, which builds no
            // forms list for it, and the null check covers parts for which no forms list was
            // built.
            if (formPart != null && !(formPart is EntityMethodPart) && _formsListBox != null)
            {
                formPart.FormName = _formsListBox.FormName;
            }

            base.SaveWebPart(wp);
        }

        /// <summary>
        /// Gets or sets the method filter.
        /// </summary>
        /// <value>A <see cref="MethodOptions"/> instance.</value>
        [DefaultValue(MethodOptions.None)]
        public MethodOptions MethodFilter
        {
            get
            {
                object o = ViewState["MethodFilter"];
                if (o != null)
                    return (MethodOptions)o;

                // With nothing in view state, the "mn" URI parameter is converted to MethodOptions
                // with None as the conversion default, or None is used when the parameter is
                // absent. The result is stored in view state so later reads skip the URI.
                if (!_methodFilter.HasValue)
                {
                    object value = SharePointUtilities.CurrentUri.Parameters["mn"];
                    if (value != null)
                        _methodFilter = ConvertUtilities.ChangeType<MethodOptions>(value, MethodOptions.None);
                    else
                        _methodFilter = MethodOptions.None;

                    ViewState["MethodFilter"] = _methodFilter.Value;
                }

                return _methodFilter.Value;
            }
            set
            {
                ViewState["MethodFilter"] = value;
                _methodFilter = value;
            }
        }

        protected override void CreateControlHierarchy(bool useDataSource)
        {
            base.CreateControlHierarchy(useDataSource);

            // The layout is a full-size table. The first row holds the entity tree, in a cell
            // spanning two rows, next to the methods list, and the second row holds the views or
            // forms list.
            Table table = new Table();
            table.Width = Unit.Percentage(100);
            table.Height = Unit.Percentage(100);
            Controls.Add(table);

            TableRow row = new TableRow();
            table.Rows.Add(row);

            TableCell cell = new TableCell();
            cell.Width = Unit.Percentage(50);
            cell.Height = Unit.Percentage(50);
            cell.VerticalAlign = VerticalAlign.Top;
            cell.BackColor = Color.FromArgb(242, 242, 242);
            cell.RowSpan = 2;
            row.Cells.Add(cell);

            _entityChoice.EntityPart = EntityPart;
            // When EntityPart.HasProviders() is true the tree is disabled, so the entity cannot be
            // changed.
            if (EntityPart.HasProviders())
                _entityChoice.Enabled = false;

            cell.Controls.Add(_entityChoice);

            cell = new TableCell();
            cell.Width = Unit.Percentage(50);
            cell.VerticalAlign = VerticalAlign.Top;
            cell.BackColor = Color.FromArgb(242, 242, 242);
            row.Cells.Add(cell);

            cell.Controls.Add(new LiteralControl(@"<span class='cf-tvn'>" + Resources.SR.GetString("methods") + ":<br/><br/></span>"));

            _methodsListBox = new MethodListBox();
            _methodsListBox.CssClass = "cf-lb";
            _methodsListBox.Width = Unit.Percentage(100);
            _methodsListBox.Rows = 10;
            // The method list is restricted by MethodFilter, which may come from the "mn" URI
            // parameter.
            _methodsListBox.Filter = MethodFilter;
            _methodsListBox.Entity = Entity;
            cell.Controls.Add(_methodsListBox);

            // The lists are filled and the part's current method is selected only on the first
            // request, and only when an entity is set.
            if (!Page.IsPostBack && Entity != null)
            {
                _methodsListBox.AddMethods();

                IMethodEntityPart properties = EntityPart as IMethodEntityPart;
                if (properties != null && !string.IsNullOrEmpty(properties.MethodName))
                    _methodsListBox.SelectMethod(properties.MethodName);
            }

            row = new TableRow();
            table.Rows.Add(row);

            cell = new TableCell();
            cell.Width = Unit.Percentage(50);
            cell.Height = Unit.Percentage(100);
            cell.VerticalAlign = VerticalAlign.Top;
            cell.BackColor = Color.FromArgb(242, 242, 242);
            row.Cells.Add(cell);

            // A part exposing views gets a views list; otherwise a form part other than
            // EntityMethodPart gets a forms list. A part that is neither leaves this cell empty.
            IViewEntityPart viewEntityPart = EntityPart as IViewEntityPart;
            if (viewEntityPart != null)
            {
                cell.Controls.Add(new LiteralControl(@"<span class='cf-tvn'>" + Resources.SR.GetString("views") + ":<br/><br/></span>"));

                _viewsListBox = new ViewListBox();
                _viewsListBox.CssClass = "cf-lb";
                _viewsListBox.Rows = 10;
                _viewsListBox.Width = Unit.Percentage(100);
                _viewsListBox.Entity = Entity;
                cell.Controls.Add(_viewsListBox);

                if (!Page.IsPostBack && Entity != null)
                {
                    _viewsListBox.AddViews();

                    if (!string.IsNullOrEmpty(viewEntityPart.ViewName))
                        _viewsListBox.SelectView(viewEntityPart.ViewName);
                }
            }
            else
            {
                // forms

                IFormEntityPart formEntity = EntityPart as IFormEntityPart;
                if (formEntity != null && !(EntityPart is EntityMethodPart))
                {
                    cell.Controls.Add(new LiteralControl(@"<span class='cf-tvn'>" + Resources.SR.GetString("forms") + ":<br/><br/></span>"));

                    _formsListBox = new FormListBox();
                    _formsListBox.CssClass = "cf-lb";
                    _formsListBox.Rows = 10;
                    _formsListBox.Width = Unit.Percentage(100);
                    _formsListBox.Entity = Entity;
                    cell.Controls.Add(_formsListBox);

                    if (!Page.IsPostBack && Entity != null)
                    {
                        _formsListBox.AddForms();

                        if (!string.IsNullOrEmpty(formEntity.FormName))
                            _formsListBox.SelectForm(formEntity.FormName);

                    }
                }
            }
        }

        private void OnEntityChoiceSelectedNodeChanged(object sender, EventArgs e)
        {
            // The type name is null when no node is selected, and then nothing is reloaded.
            string clrType = _entityChoice.EntityClrFullTypeName;
            if (clrType == null)
                return;

            // The newly chosen entity is looked up by CLR type name and shared with the views and
            // forms lists. Each list is refilled and data-bound so it reflects that entity at
            // once.
            _methodsListBox.Entity = EntityPart.Project.GetEntity(clrType);
            _methodsListBox.AddMethods();
            _methodsListBox.DataBind();

            if (_viewsListBox != null)
            {
                _viewsListBox.Entity = _methodsListBox.Entity;
                _viewsListBox.AddViews();
                _viewsListBox.DataBind();
            }

            if (_formsListBox != null)
            {
                _formsListBox.Entity = _methodsListBox.Entity;
                _formsListBox.AddForms();
                _formsListBox.DataBind();
            }
        }
    }
}
