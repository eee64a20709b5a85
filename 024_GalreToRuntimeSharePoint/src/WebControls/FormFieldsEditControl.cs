/*
 * Provides an editor for the form layouts of a web part that implements IFormEntityPart. Users
 * pick a built-in form, shown read-only, or a custom form, which they can edit as tabs holding
 * columns that hold fields. Nested tab, column and field controls raise command buttons that
 * bubble up to OnBubbleEvent, which changes the in-memory custom forms. Every change is serialized
 * into the part's TempStore through SaveWebPartTempFields, and the page then redirects to itself
 * with the form name, storage id and scroll position in the query string. The next request reads
 * the forms back from TempStore, unless it is a GET carrying r=1, in which case the part's saved
 * forms are loaded instead.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebControls;
using GalreTo.Runtime.Web.UI.WebControls;
using System.Collections;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.WebPartPages;
using GalreTo.Runtime.Web.Utilities;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.SharePoint.Utilities;
using GalreTo.Runtime.SharePoint.Resources;
using System.Collections.Generic;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    /// <summary>
    /// Dialog control that keeps the custom-form list in _customForms and rebuilds the whole editor
    /// tree on each request inside CreateControlHierarchy. Edits always go through a
    /// save-and-redirect round trip rather than re-rendering on the same request.
    /// </summary>
    public class FormFieldsEditControl : EntityDialogControl, INamingContainer
    {
        /// <summary>
        /// Command names are shared with the nested tab, column and field controls, which put them
        /// on their buttons. OnBubbleEvent switches on the same constants, so a name changed in one
        /// place must be changed in both.
        /// </summary>
        private const string _removeFieldCommand = "RemoveField";
        private const string _upFieldCommand = "UpField";
        private const string _downFieldCommand = "DownField";
        private const string _editFieldCommand = "EditField";

        private const string _addTabCommand = "AddTab";
        private const string _removeTabCommand = "RemoveTab";
        private const string _upTabCommand = "UpTab";
        private const string _downTabCommand = "DownTab";

        private const string _removeColumnCommand = "RemoveColumn";
        private const string _addColumnCommand = "AddColumn";
        private const string _leftColumnCommand = "LeftColumn";
        private const string _rightColumnCommand = "RightColumn";

        /// <summary>
        /// Loaded lazily by CustomForms and mutated in place by the add, delete and bubble
        /// handlers; its current content is what SaveWebPartTempFields and SaveWebPart persist.
        /// </summary>
        private List<GalreToForm> _customForms;
        private System.Web.UI.WebControls.DropDownList _formsDropDown;
        private CheckBoxList _availableFields;
        /// <summary>
        /// Lists the displayed tabs by name; OnAddFieldClick passes the posted name to form.GetTab,
        /// so tab names act as keys.
        /// </summary>
        private System.Web.UI.WebControls.DropDownList _targetTab;
        /// <summary>
        /// Holds the column indexes of the chosen tab as strings ("0", "1", ...), filled in
        /// CreateControlHierarchy from the posted tab.
        /// </summary>
        private System.Web.UI.WebControls.DropDownList _targetColumn;

        private Button _addNewForm;
        private Button _deleteForm;
        private Button _addSelectedFields;

        private Table _fieldSelector;

        /// <summary>
        /// Set by a field control's hidden-field change event and consumed by the EditField command
        /// in OnBubbleEvent on the same postback.
        /// </summary>
        private string _fieldChangedValue;

        private IFormEntityPart _formEntityPart;

        /// <summary>
        /// Shared by every tab control: the add-tab button's client script writes the prompted tab
        /// name here, and the AddTab command reads it back.
        /// </summary>
        private HiddenField _newTabField;

        private LiteralControl _fieldSelectorSeparator;

        /// <summary>
        /// Builds the fixed child controls once; their item lists and selections are filled later
        /// by CreateControlHierarchy.
        /// </summary>
        public FormFieldsEditControl()
        {
            // With view state off, list contents and selections are rebuilt from the custom forms
            // on every request, and posted selections are read straight from Request (see
            // SelectedFormName).
            EnableViewState = false;

            _formsDropDown = new System.Web.UI.WebControls.DropDownList();
            _formsDropDown.ID = "forms";
            // Choosing another form posts back at once, so the layout of the newly chosen form is
            // rendered.
            _formsDropDown.AutoPostBack = true;

            _newTabField = new HiddenField();
            _newTabField.ID = "newTab";

            _addNewForm = new Button();
            _addNewForm.CssClass = "ms-ButtonHeightWidth";
            _addNewForm.Text = SR.GetString("addNewCustomForm");

            _addNewForm.Click += OnAddNewFormClick;

            _addSelectedFields = new Button();
            _addSelectedFields.ID = "addSelectedFields";
            _addSelectedFields.CssClass = "ms-ButtonHeightWidth";
            _addSelectedFields.Text = SR.GetString("addSelectedFields");
            _addSelectedFields.Width = Unit.Pixel(120);
            _addSelectedFields.Click += OnAddFieldClick;

            _deleteForm = new Button();
            _deleteForm.CssClass = "ms-ButtonHeightWidth";
            _deleteForm.Text = SR.GetString("deleteCustomForm");

            SharePointUtilities.AddConfirm(_deleteForm);
            _deleteForm.Click += OnDeleteFormClick;

            _availableFields = new CheckBoxList();
            _availableFields.ID = "availableFields";

            _targetTab = new System.Web.UI.WebControls.DropDownList();
            // Posting back on tab change lets CreateControlHierarchy refill _targetColumn with the
            // columns of the newly chosen tab; the column list itself does not post back.
            _targetTab.AutoPostBack = true;
            _targetTab.ID = "targetTab";

            _targetColumn = new System.Web.UI.WebControls.DropDownList();
            _targetColumn.AutoPostBack = false;
            _targetColumn.ID = "targetColumn";
        }

        /// <summary>
        /// Adds every checked entry of _availableFields to the chosen column of the chosen tab of
        /// the selected custom form. It returns silently when nothing is checked, no custom form is
        /// selected, the tab is unknown or the tab has no columns. If anything was added, it saves
        /// to the temp store and redirects back to the same form.
        /// </summary>
        private void OnAddFieldClick(object sender, EventArgs e)
        {
            List<ListItem> selectedFields = new List<ListItem>();
            foreach (ListItem item in _availableFields.Items)
            {
                if (item.Selected)
                    selectedFields.Add(item);
            }

            if (selectedFields.Count == 0) return;

            // GetCustomFormName yields null for built-in forms, so fields can only be added to
            // custom forms.
            string fname = GalreToForm.GetCustomFormName(SelectedFormName);
            if (fname == null) return;

            GalreToForm form = GetCustomForm(fname);
            if (form == null) return;

            GalreToTab tab = form.GetTab(_targetTab.SelectedValue);
            if (tab == null || tab.Columns.Length == 0) return;

            // The posted column value is the column's index text; unparsable or missing text falls
            // back to 0. For example, "2" picks the third column of the tab.
            GalreToColumn column = tab.Columns[_targetColumn.SelectedValue.ToInt32(0)];

            bool ok = false;
            foreach (ListItem pd in selectedFields)
            {
                if (Entity != null)
                {
                    GalreToPropertyDescriptor item = Entity.GetProperty(pd.Value);
                    // Entries such as "Customer.Name" are not direct properties, so a path
                    // containing a dot is resolved through GalreToFieldDescriptor.GetProperty, and
                    // the entry is skipped when that also fails.
                    if (item == null && pd.Value.IndexOf('.') >= 0)
                    {
                        item = GalreToFieldDescriptor.GetProperty(Entity, pd.Value);
                        if (item == null)
                            continue;
                    }
                    // The field keeps the checked entry's value (the property name or dotted path)
                    // next to the resolved descriptor.
                    GalreToField field = new GalreToField(item, pd.Value);
                    column.AddField(field);
                    ok = true;
                }
            }

            if (ok)
            {
                // Serializes the forms into the part's TempStore, then redirects with fn so the
                // same form stays selected after the reload.
                EntityPart.SaveWebPart(StorageId, SaveWebPartTempFields);
                Redirect("fn", SelectedFormName, "s", StorageId);
            }
        }

        /// <summary>
        /// Removes the selected custom form by exact name match, saves to the temp store and
        /// redirects without fn, so the next request falls back to the dropdown's default
        /// selection.
        /// </summary>
        private void OnDeleteFormClick(object sender, EventArgs e)
        {
            string name = GalreToForm.GetCustomFormName(SelectedFormName);
            if (name == null) return;

            // CustomForms returns a separate array, so removing from _customForms inside this loop
            // does not disturb the iteration; the break stops after the first match.
            foreach (GalreToForm f in CustomForms)
            {
                if (f.Name == name)
                {
                    _customForms.Remove(f);

                    EntityPart.SaveWebPart(StorageId, SaveWebPartTempFields);
                    Redirect("s", StorageId);

                    break;
                }
            }
        }

        /// <summary>
        /// Creates a new custom form, appends it, saves and redirects with the new form selected
        /// through its dropdown value from MakeCustomFormName.
        /// </summary>
        private void OnAddNewFormClick(object sender, EventArgs e)
        {
            // Reading CustomForms first also loads _customForms, which must exist before the Add
            // on the next line.
            GalreToForm form = GalreToForm.GetNewCustomForm(CustomForms);
            _customForms.Add(form);

            EntityPart.SaveWebPart(StorageId, SaveWebPartTempFields);
            Redirect("fn", GalreToForm.MakeCustomFormName(form.Name), "s", StorageId);
        }

        /// <summary>
        /// Lazily casts EntityPart to IFormEntityPart and caches the result; a part that lacks the
        /// interface fails the cast with InvalidCastException.
        /// </summary>
        public IFormEntityPart FormEntityPart
        {
            get
            {
                if (_formEntityPart == null)
                    _formEntityPart = (IFormEntityPart)EntityPart;
                return _formEntityPart;
            }
        }

        /// <summary>
        /// Returns the first custom form whose name matches case-insensitively, or null for a null
        /// name or no match.
        /// </summary>
        public GalreToForm GetCustomForm(string name)
        {
            if (name == null) return null;

            foreach (GalreToForm form in CustomForms)
            {
                if (string.Compare(form.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                    return form;
            }
            return null;
        }

        /// <summary>
        /// Loads the custom forms on first use from either the serialized TempStore or the part's
        /// GalreToCustomForms, depending on UseTempFields, and starts with an empty list when the
        /// source holds none.
        /// </summary>
        public GalreToForm[] CustomForms
        {
            get
            {
                if (_customForms == null)
                {
                    if (UseTempFields)
                    {
                        GalreToForm[] forms = GalreToForm.DeserializeArray(EntityPart.TempStore);
                        if (forms == null)
                            _customForms = new List<GalreToForm>();
                        else
                            _customForms = new List<GalreToForm>(forms);
                    }
                    else
                    {
                        if (FormEntityPart.GalreToCustomForms == null)
                            _customForms = new List<GalreToForm>();
                        else
                            _customForms = new List<GalreToForm>(FormEntityPart.GalreToCustomForms);
                    }
                }

                // Returns a new array on each call, so callers can enumerate it while _customForms
                // changes; adding and removing must go through _customForms.
                return _customForms.ToArray();
            }
        }

        /// <summary>
        /// Redirects to the current path with name/value pairs taken in order from the arguments,
        /// for example ("fn", x, "s", id) sets fn=x and s=id. It also adds the scroll position, so
        /// Render can restore it after the reload.
        /// </summary>
        private void Redirect(params string[] parametersAndValues)
        {
            EditableUri uri = new EditableUri(Page.Request.Path, UriKind.RelativeOrAbsolute);
            if (parametersAndValues != null)
            {
                // An odd count cannot form pairs and is rejected with an exception before any
                // redirect happens.
                if (parametersAndValues.Length % 2 != 0)
                    throw new GalreToRuntimeInternalException();

                for (int i = 0; i < parametersAndValues.Length; i += 2)
                {
                    uri.Parameters.Set(parametersAndValues[i], parametersAndValues[i + 1]);
                }
            }

            // __SCROLLPOSITIONX/Y are the hidden fields ASP.NET posts when
            // MaintainScrollPositionOnPostBack is on; missing values become 0.
            uri.Parameters.Set("sx", Page.Request.Form["__SCROLLPOSITIONX"].ToInt32(0));
            uri.Parameters.Set("sy", Page.Request.Form["__SCROLLPOSITIONY"].ToInt32(0));

            // Passing false does not end the response, so the rest of the page lifecycle still
            // runs on this request.
            Page.Response.Redirect(uri.ToString(), false);
        }

        protected override void OnInitDialog(DialogMaster master)
        {
            base.OnInitDialog(master);
            
            // Makes the page post the __SCROLLPOSITIONX/Y fields that Redirect copies into sx and
            // sy.
            Page.MaintainScrollPositionOnPostBack = true;
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
        }

        /// <summary>
        /// True when the selected dropdown value names a custom form rather than a built-in one.
        /// </summary>
        private bool IsCustomForm
        {
            get
            {
                return GalreToForm.GetCustomFormName(SelectedFormName) != null;
            }
        }

        /// <summary>
        /// Decides whether form data comes from the temp store (true) or from the part's saved
        /// properties (false).
        /// </summary>
        private bool UseTempFields
        {
            get
            {
                // Every postback works on the temp copy, since earlier edits in this session live
                // only there.
                if (Page.IsPostBack)
                    return true;
                // A GET with r=1 loads the saved settings; any other GET, including the redirects
                // issued by this control, keeps the temp store.
                if (HttpContext.Current.Request["r"].ToInt32(0) == 1)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Resolves the selected form's dropdown value: a custom-form value built by
        /// MakeCustomFormName, or a built-in form key.
        /// </summary>
        private string SelectedFormName
        {
            get
            {
                if (UseTempFields)
                {
                    // View state is off, so the posted dropdown value is read directly; the fn
                    // query parameter set by Redirect is used next, then the control's own
                    // SelectedValue.
                    string s = HttpContext.Current.Request[_formsDropDown.UniqueID];
                    if (!String.IsNullOrEmpty(s))
                        return s;

                    s = HttpContext.Current.Request["fn"];
                    if (!String.IsNullOrEmpty(s))
                        return s;

                    return _formsDropDown.SelectedValue;
                }
                else
                {
                    // From saved settings, a custom form is identified by the part's FormName, and
                    // a built-in one by its descriptor key.
                    if (FormEntityPart.Form != null)
                    {
                        if (FormEntityPart.Form.IsCustom)
                            return FormEntityPart.FormName;
                        return FormEntityPart.Form.Key;
                    }

                    return FormEntityPart.FormName;
                }
            }
        }

        /// <summary>
        /// Builds the whole editor: the form chooser with its add and delete buttons, the field
        /// selector (only visible for custom forms), and one GalreToTabControl per tab of the
        /// selected form. When useDataSource is true, it also fills the form list and the field
        /// checklist. It then fills the target tab and column lists from the posted tab name.
        /// </summary>
        protected override void CreateControlHierarchy(bool useDataSource)
        {
            base.CreateControlHierarchy(useDataSource);

            Controls.Add(_newTabField);

            Controls.Add(new LiteralControl(GalreTo.Runtime.SharePoint.Resources.SR.GetString("chooseForm")));
            Controls.Add(_formsDropDown);

            // Null when a built-in form is selected; this value enables the delete button and
            // chooses between custom and built-in tabs below.
            string p = GalreToForm.GetCustomFormName(SelectedFormName);
            ListItem li;

            // Built-in forms are listed first with their keys as values, followed by the custom
            // forms with values produced by MakeCustomFormName, so the two kinds can be told apart
            // through GetCustomFormName.
            if (useDataSource)
            {
                _formsDropDown.ClearSelection();
                foreach (GalreToFormDescriptor format in FormEntityPart.GalreToForms)
                {
                    li = new ListItem(SR.GetString("readOnlyForm", format.DisplayName), format.Key);
                    _formsDropDown.Items.Add(li);
                }

                foreach (GalreToForm format in CustomForms)
                {
                    li = new ListItem(format.Name, GalreToForm.MakeCustomFormName(format.Name));
                    _formsDropDown.Items.Add(li);
                }
            }

            // Reapplies the resolved selection after the items are added, since view state does
            // not restore it.
            _formsDropDown.SelectedValue = SelectedFormName;

            Controls.Add(new LiteralControl("&nbsp;"));
            Controls.Add(_addNewForm);
            Controls.Add(new LiteralControl("&nbsp;"));
            Controls.Add(_deleteForm);

            _fieldSelectorSeparator = new LiteralControl("<hr/>");
            Controls.Add(_fieldSelectorSeparator);

            // The field selector and the line above it appear only for custom forms, because
            // built-in forms are read-only.
            bool isCustomForm = IsCustomForm;

            _fieldSelector = new Table();
            _fieldSelector.Visible = isCustomForm;

            TableRow row = new TableRow();
            _fieldSelector.Rows.Add(row);

            _fieldSelectorSeparator.Visible = _fieldSelector.Visible;

            TableCell cellHeader = new TableCell();
            row.Cells.Add(cellHeader);
            cellHeader.Text = SR.GetString("chooseAvailableFields");

            _fieldSelector.Width = Unit.Percentage(100);
            _fieldSelector.CssClass = "ms-dialogHelpLink";
            Controls.Add(_fieldSelector);

            row = new TableRow();
            _fieldSelector.Rows.Add(row);

            WebControl dv = new WebControl(HtmlTextWriterTag.Div);
            dv.Height = Unit.Pixel(100);
            dv.Style[HtmlTextWriterStyle.OverflowY] = "scroll";

            TableCell cell = new TableCell();
            row.Cells.Add(cell);
            cell.Width = Unit.Percentage(50);
            cell.Controls.Add(dv);
            
            dv.Controls.Add(_availableFields);
            // The checklist holds each entity property and, for properties whose ProjectEntity has
            // the LightWeight option, one "Parent.Child" entry per sub-property. OnAddFieldClick
            // resolves these dotted paths.
            if (useDataSource)
            {
                List<ListItem> lis = new List<ListItem>();
                if (Entity != null)
                {
                    foreach (GalreToPropertyDescriptor pd in Entity.Properties)
                    {
                        li = new ListItem(pd.Name, pd.Name);
                        li.Attributes["class"] = "ms-dialogBodyMain";
                        li.Attributes["style"] = "border:none";
                        lis.Add(li);

                        if (pd.ProjectEntity != null && (pd.ProjectEntity.Options & EntityOptions.LightWeight) != 0)
                        {
                            foreach (GalreToPropertyDescriptor pdd in pd.ProjectEntity.Properties)
                            {
                                li = new ListItem(pd.Name + "." + pdd.Name, pd.Name + "." + pdd.Name);
                                li.Attributes["class"] = "ms-dialogBodyMain";
                                li.Attributes["style"] = "border:none";
                                lis.Add(li);
                            }
                        }
                    }
                }

                // Sorts by display text using string.CompareTo, which is culture-sensitive, so
                // "Customer" comes before "Customer.Name".
                lis.Sort(new ListItemComparer());

                foreach (ListItem item in lis)
                {
                    _availableFields.Items.Add(item);
                }
            }

            cell = new TableCell();
            cell.HorizontalAlign = HorizontalAlign.Center;
            row.Cells.Add(cell);
            cell.Controls.Add(new LiteralControl(GalreTo.Runtime.SharePoint.Resources.SR.GetString("chooseTargetTab") + "<br/>"));
            cell.Controls.Add(_targetTab);

            cell.Controls.Add(new LiteralControl("<br/><br/>" + GalreTo.Runtime.SharePoint.Resources.SR.GetString("chooseTargetColumn") + "<br/>"));
            cell.Controls.Add(_targetColumn);
            cell.Controls.Add(new LiteralControl("<br/><br/>"));

            cell.Controls.Add(_addSelectedFields);

            Controls.Add(new LiteralControl("<hr />"));

            // Deleting is offered only when a custom form is selected.
            _deleteForm.Enabled = p != null;

            List<GalreToTab> tabs = new List<GalreToTab>();

            if (Entity != null)
            {
                if (p != null)
                {
                    foreach (GalreToForm form in CustomForms)
                    {
                        if (string.Compare(form.Name, p, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            foreach (GalreToTab tab in form.Tabs)
                            {
                                // Sets back-references that the nested controls read: tab controls
                                // use Form and FormTabsCount for their button choices, and field
                                // controls use Project to build the properties dialog path.
                                tab.Form = form;
                                tab.FormTabsCount = form.Tabs.Length;
                                tab.Project = Entity.Project;
                                tabs.Add(tab);
                            }
                            break;
                        }
                    }
                }
                else
                {
                    // Built-in forms are wrapped in fresh GalreToTab objects per request; their
                    // Form is left unset, which the tab control reads only when not read-only,
                    // that is, only for custom forms.
                    string fname = SelectedFormName;
                    if (!string.IsNullOrEmpty(fname))
                    {
                        foreach (GalreToFormDescriptor ff in FormEntityPart.GalreToForms)
                        {
                            if (string.Compare(ff.Key, fname, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                foreach (GalreToTabDescriptor t in ff.Tabs)
                                {
                                    GalreToTab tab = new GalreToTab(t);
                                    tab.Project = Entity.Project;
                                    tab.FormTabsCount = ff.Tabs.Length;
                                    tabs.Add(tab);
                                }
                                break;
                            }
                        }
                    }
                }
            }

            // Read before the list is cleared, because without view state the posted value is the
            // only record of the chosen tab.
            string saveTargetTab = Page.Request[_targetTab.UniqueID];

            _targetTab.Items.Clear();
            bool found = false;
            for (int i = 0; i < tabs.Count; i++)
            {
                GalreToTab tab = tabs[i];
                // Index must be set before the tab control is built, since its constructor uses it
                // to decide on the up and down buttons.
                tab.Index = i;

                // Non-custom forms are rendered read-only, so no editing buttons are created; the
                // "tab" + i IDs give each tab its own naming scope for the nested buttons.
                GalreToTabControl tabControl = new GalreToTabControl(this, tab, _newTabField, !isCustomForm);
                tabControl.ID = "tab" + i;
                Controls.Add(tabControl);
                Controls.Add(new LiteralControl("<br/><br/>"));

                li = new ListItem(tab.Name);
                _targetTab.Items.Add(li);

                // Only the posted tab's columns go into the column list; if no tab matched, the
                // first tab's columns are used below.
                if (saveTargetTab == tab.Name)
                {
                    foreach (GalreToColumn c in tab.Columns)
                    {
                        li = new ListItem(c.Index.ToString());
                        _targetColumn.Items.Add(li);
                    }

                    found = true;
                }
            }

            // On a first load or after a rename there is no matching posted tab, so the column
            // list follows the first tab, which is also the list's default selection.
            if (!found && tabs.Count > 0)
            {
                foreach (GalreToColumn c in tabs[0].Columns)
                {
                    li = new ListItem(c.Index.ToString());
                    _targetColumn.Items.Add(li);
                }
            }

            // Restores the posted tab selection on the rebuilt list.
            _targetTab.SelectedValue = saveTargetTab;
        }

        /// <summary>
        /// Callback handed to EntityPart.SaveWebPart: it stores the current custom forms,
        /// serialized, in the part's TempStore, where CustomForms reads them on the next request.
        /// </summary>
        private void SaveWebPartTempFields(System.Web.UI.WebControls.WebParts.WebPart wp)
        {
            ((EntityPart)wp).TempStore = GalreToForm.SerializeArray(CustomForms);
        }

        /// <summary>
        /// Writes the selected form name and the full custom-form list to the part's own
        /// properties, unlike SaveWebPartTempFields, which only fills the temp store.
        /// </summary>
        protected override void SaveWebPart(System.Web.UI.WebControls.WebParts.WebPart wp)
        {
            IFormEntityPart part = (IFormEntityPart)wp;
            part.FormName = SelectedFormName;
            part.GalreToCustomForms = CustomForms;
            // When a custom form is selected, its cached descriptor for this project and storage
            // id is invalidated so that the saved layout is used.
            if (IsCustomForm && Entity != null)
            {
                GalreToFormDescriptor.InvalidateCustomFormCache(Entity.Project, StorageId, SelectedFormName);
            }
        }

        /// <summary>
        /// Handles the command buttons of the nested tab, column and field controls for the
        /// selected custom form. Tab commands carry the tab name as argument; column and field
        /// commands carry the item's UniqueId. Any successful change is saved to the temp store and
        /// followed by a redirect. Other events, or commands while a built-in form is selected, go
        /// to the base class.
        /// </summary>
        protected override bool OnBubbleEvent(object source, EventArgs e)
        {
            CommandEventArgs args = e as CommandEventArgs;
            if (args == null)
                return base.OnBubbleEvent(source, e);

            string name = GalreToForm.GetCustomFormName(SelectedFormName);
            GalreToForm form = GetCustomForm(name);
            if (form == null)
                return base.OnBubbleEvent(source, e);

            if (!IsCustomForm)
                return base.OnBubbleEvent(source, e);

            // A missing CommandArgument becomes null, which the lookup methods below receive
            // unchanged.
            string argument = args.CommandArgument != null ? args.CommandArgument.ToString() : null;
            bool changed = false;
            GalreToTab tab;
            GalreToColumn column;
            GalreToField field;
            switch (args.CommandName)
            {
                case _addTabCommand:
                    // The name comes from the shared hidden field filled by the add button's
                    // prompt script, not from the command argument.
                    form.AddNewTab(_newTabField.Value);
                    changed = true;
                    break;

                case _removeTabCommand:
                    // Most cases take the bool result of the form, tab or column method as the
                    // change flag, so a move or removal that returns false triggers no save.
                    changed = form.RemoveTab(argument);
                    break;

                case _downTabCommand:
                    tab = form.GetTab(argument);
                    if (tab == null)
                        break;
                    changed = form.MoveTabDown(tab);
                    break;

                case _upTabCommand:
                    tab = form.GetTab(argument);
                    if (tab == null)
                        break;
                    changed = form.MoveTabUp(tab);
                    break;

                // Columns are looked up across the whole form by UniqueId; the new column is added
                // to the found column's tab.
                case _addColumnCommand:
                    column = form.GetColumn(argument);
                    if (column == null)
                        break;
                    column.Tab.AddNewColumn();
                    changed = true;
                    break;

                case _removeColumnCommand:
                    column = form.GetColumn(argument);
                    if (column == null)
                        break;
                    changed = column.Tab.RemoveColumn(column);
                    break;

                case _leftColumnCommand:
                    column = form.GetColumn(argument);
                    if (column == null)
                        break;
                    changed = column.Tab.MoveColumnLeft(column);
                    break;

                case _rightColumnCommand:
                    column = form.GetColumn(argument);
                    if (column == null)
                        break;
                    changed = column.Tab.MoveColumnRight(column);
                    break;

                case _upFieldCommand:
                    field = form.GetField(argument);
                    if (field == null)
                        break;
                    changed = field.Column.MoveFieldUp(field);
                    break;

                case _downFieldCommand:
                    field = form.GetField(argument);
                    if (field == null)
                        break;
                    changed = field.Column.MoveFieldDown(field);
                    break;

                case _removeFieldCommand:
                    field = form.GetField(argument);
                    if (field == null)
                        break;
                    changed = field.Column.RemoveField(field);
                    break;

                // Applies properties only if the field's hidden value changed on this postback.
                // ASP.NET raises change events before postback events, so
                // OnFieldPropertiesValueChanged has already stored the dialog's result in
                // _fieldChangedValue.
                case _editFieldCommand:
                    field = form.GetField(argument);
                    if (field != null && _fieldChangedValue != null)
                    {
                        // Called before any property is assigned, so the field has its form-field
                        // properties available for the SetPropertyValue calls below.
                        field.AddFormFieldProperties();
                        foreach (PropertyGridLine line in PropertyGridLine.Deserialize(_fieldChangedValue).Values)
                        {
                            // Lines flagged IsReadOnly are left untouched; every other line sets
                            // its value by property path.
                            if ((line.Options & PropertyGridLineOptions.IsReadOnly) == 0)
                            {
                                field.Properties.SetPropertyValue(line.PropertyPath, line.Value);
                            }
                        }
                        // Cleared so the same dialog result is not applied twice within one
                        // request.
                        _fieldChangedValue = null;
                        changed = true;
                    }
                    break;
            }

            // After a change, the page saves to the temp store and redirects, returning false
            // instead of calling the base handler.
            if (changed)
            {
                EntityPart.SaveWebPart(StorageId, SaveWebPartTempFields);
                Redirect("fn", SelectedFormName, "s", StorageId);
                return false;
            }
            return base.OnBubbleEvent(source, e);
        }

        /// <summary>
        /// After normal rendering, emits a call to cfHookOnLoadScrollPos with the sx and sy query
        /// values that Redirect wrote, defaulting to 0, so the view returns to where the user was
        /// before the redirect.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            writer.Write(string.Format("<script type=\"text/javascript\">cfHookOnLoadScrollPos({0},{1});</script>", Page.Request.QueryString["sx"].ToInt32(0), Page.Request.QueryString["sy"].ToInt32(0)));
        }

        /// <summary>
        /// Orders the field checklist by item text using culture-sensitive string comparison.
        /// </summary>
        class ListItemComparer : IComparer<ListItem>
        {

            #region IComparer<ListItem> Members

            public int Compare(ListItem x, ListItem y)
            {
                return x.Text.CompareTo(y.Text);
            }

            #endregion
        }

        /// <summary>
        /// Renders one column as a table: a header row with "Column n" and its buttons, then one
        /// row per field holding the field's name and a GalreToFieldControl. Column.Index and
        /// Column.Tab must already be set by the tab control, because the constructor reads them.
        /// </summary>
        class GalreToColumnControl : WebControl, INamingContainer
        {
            GalreToColumn _column;

            ImageButton _removeButton;
            ImageButton _leftButton;
            ImageButton _rightButton;
            ImageButton _addButton;

            bool _readOnly;
            FormFieldsEditControl _formControl;

            /// <summary>
            /// Creates the editing buttons only when not read-only: add always, remove only if the
            /// tab has more than one column, left unless first, right unless last.
            /// </summary>
            public GalreToColumnControl(FormFieldsEditControl formControl, GalreToColumn column, bool readOnly)
            {
                _formControl = formControl;
                _column = column;
                _readOnly = readOnly;


                if (!_readOnly)
                {
                    _addButton = new ImageButton();
                    _addButton.ID = "addButton";
                    _addButton.CommandName = _addColumnCommand;
                    _addButton.CommandArgument = _column.UniqueId;
                    _addButton.ImageUrl = EntityPart.GetWebResourceUrl(null, "Plus.gif");
                    _addButton.ToolTip = SR.GetString("addColumn");

                    // Keeps at least one column per tab; for example, a tab with a single column
                    // gets no remove button.
                    if (column.Tab.Columns.Length > 1)
                    {
                        _removeButton = new ImageButton();
                        _removeButton.ID = "removeButton";
                        _removeButton.CommandName = _removeColumnCommand;
                        _removeButton.CommandArgument = _column.UniqueId;
                        _removeButton.ImageUrl = "/_layouts/images/EXITEDIT.GIF";
                        _removeButton.ToolTip = SR.GetString("removeColumn");
                        SharePointUtilities.AddConfirm(_removeButton);
                    }

                    if (column.Index > 0)
                    {
                        _leftButton = new ImageButton();
                        _leftButton.ID = "leftButton";
                        _leftButton.CommandName = _leftColumnCommand;
                        _leftButton.CommandArgument = _column.UniqueId;
                        _leftButton.ImageUrl = EntityPart.GetWebResourceUrl(null, "Left.gif");
                        _leftButton.ToolTip = SR.GetString("moveColumnLeft");
                    }
                    // The column is last when Index + 1 equals the column count; for example,
                    // index 2 of 3 gets no right button. A missing tab is treated as not last.
                    if (column.Tab == null || column.Tab.Columns.Length != column.Index + 1)
                    {
                        _rightButton = new ImageButton();
                        _rightButton.ID = "rightButton";
                        _rightButton.CommandName = _rightColumnCommand;
                        _rightButton.CommandArgument = _column.UniqueId;
                        _rightButton.ImageUrl = EntityPart.GetWebResourceUrl(null, "Right.gif");
                        _rightButton.ToolTip = SR.GetString("moveColumnRight");
                    }
                }
            }

            protected override void CreateChildControls()
            {
                base.CreateChildControls();

                Table table = new Table();
                table.Attributes["style"] = "border:none;border-collapse:collapse;";
                table.Width = Unit.Percentage(100);
                this.Controls.Add(table);

                TableRow row = new TableRow();
                table.Rows.Add(row);

                TableCell cell = new TableCell();
                row.Cells.Add(cell);
                cell.CssClass = "ms-dialogBodyMain";
                cell.Attributes["style"] = "border:none;border-bottom:1px solid black;background-color:#E2E2E2;";
                // The header shows the zero-based index set by the tab control, so the first
                // column reads "Column 0".
                cell.Text = "Column " + _column.Index;

                TableCell cellButtons = new TableCell();
                cellButtons.Attributes["style"] = "border:none;border-bottom:1px solid black;";
                cellButtons.HorizontalAlign = HorizontalAlign.Right;
                row.Cells.Add(cellButtons);

                if (_leftButton != null)
                {
                    cellButtons.Controls.Add(_leftButton);
                }
                if (_rightButton != null)
                {
                    cellButtons.Controls.Add(_rightButton);
                }

                // Field.Index and Field.Column are set before each field control is built, because
                // its constructor uses them to choose the up and down buttons.
                for (int i = 0; i < _column.Fields.Length; i++)
                {
                    GalreToField field = _column.Fields[i];
                    field.Index = i;
                    field.Column = _column;

                    row = new TableRow();
                    table.Rows.Add(row);

                    TableCell cname = new TableCell();
                    // Field names are HTML-encoded because cell Text is written to the page as raw
                    // markup.
                    cname.Text = HttpUtility.HtmlEncode(field.Name);
                    cname.ToolTip = field.DisplayName;
                    cname.Attributes["class"] = "ms-dialogBodyMain";
                    cname.Attributes["style"] = "border:none;background-color:#E2E2E2;color:black;";
                    row.Cells.Add(cname);
                    
                    TableCell vname = new TableCell();
                    vname.HorizontalAlign = HorizontalAlign.Right;
                    FormFieldsEditControl.GalreToFieldControl ctrl = new FormFieldsEditControl.GalreToFieldControl(_formControl, field, _readOnly);
                    ctrl.ID = "field" + i;
                    vname.Controls.Add(ctrl);
                    row.Cells.Add(vname);
                }

                // Remove and add are placed after the left and right buttons in the header cell.
                if (_removeButton != null)
                {
                    cellButtons.Controls.Add(_removeButton);
                }
                if (_addButton != null)
                {
                    cellButtons.Controls.Add(_addButton);
                }
            }
        }

        /// <summary>
        /// Renders the buttons of one field: up, down, remove, and an edit button that opens a
        /// properties dialog. The dialog's result travels back to the server in a hidden field.
        /// Field.Index and Field.Column must be set before construction.
        /// </summary>
        class GalreToFieldControl : WebControl, INamingContainer
        {
            GalreToField _field;

            ImageButton _removeButton;
            ImageButton _upButton;
            ImageButton _downButton;
            Button _editButton;
            HiddenField _fieldPropertiesValue;

            bool _readOnly;
            FormFieldsEditControl _formControl;

            public GalreToFieldControl(FormFieldsEditControl formControl, GalreToField field, bool readOnly)
            {
                _formControl = formControl;
                _field = field;
                _readOnly = readOnly;


                if (!_readOnly)
                {
                    _removeButton = new ImageButton();
                    _removeButton.ID = "removeButton";
                    _removeButton.CommandName = _removeFieldCommand;
                    _removeButton.CommandArgument = _field.UniqueId;
                    _removeButton.ImageUrl = "/_layouts/images/EXITEDIT.GIF";
                    _removeButton.ToolTip = SR.GetString("removeField");
                    SharePointUtilities.AddConfirm(_removeButton);

                    _upButton = new ImageButton();
                    // The first field still gets an up button, but a disabled one with a blank
                    // image and no command, which keeps the buttons aligned.
                    if (field.Index > 0)
                    {
                        _upButton.CommandName = _upFieldCommand;
                        _upButton.ID = "upButton";
                        _upButton.CommandArgument = _field.UniqueId;
                        _upButton.ImageUrl = EntityPart.GetWebResourceUrl(null, "UpField.gif");
                        _upButton.ToolTip = SR.GetString("moveFieldUp");
                    }
                    else
                    {
                        _upButton.ImageUrl = EntityPart.GetWebResourceUrl(null, "Empty.gif");
                        _upButton.Enabled = false;
                    }

                    _downButton = new ImageButton();
                    // Same placeholder rule for the last field, detected by Index + 1 equal to the
                    // field count; a field without a column is treated as not last.
                    if (field.Column == null || field.Column.Fields.Length != field.Index + 1)
                    {
                        _downButton.CommandName = _downFieldCommand;
                        _downButton.ID = "downButton";
                        _downButton.CommandArgument = _field.UniqueId;
                        _downButton.ImageUrl = EntityPart.GetWebResourceUrl(null, "DownField.gif");
                        _downButton.ToolTip = SR.GetString("moveFieldDown");
                    }
                    else
                    {
                        _downButton.ImageUrl = EntityPart.GetWebResourceUrl(null, "Empty.gif");
                        _downButton.Enabled = false;
                    }

                    // Carries the dialog's serialized result; its change event fires on the
                    // postback that the edit button triggers.
                    _fieldPropertiesValue = new HiddenField();
                    _fieldPropertiesValue.ID = "fieldValues";
                    _fieldPropertiesValue.ValueChanged += OnFieldPropertiesValueChanged;

                    _editButton = new Button();
                    _editButton.ID = "editButton";
                    _editButton.CommandName = _editFieldCommand;
                    _editButton.CommandArgument = _field.UniqueId;
                    _editButton.CssClass = "ms-ButtonHeightWidth";
                    _editButton.Text = SR.GetString("editFieldProperties");
                }
            }

            /// <summary>
            /// Copies the posted dialog result into the owning editor, where the EditField command
            /// reads and clears it.
            /// </summary>
            private void OnFieldPropertiesValueChanged(object sender, EventArgs e)
            {
                HiddenField hidden = (HiddenField)sender;
                _formControl._fieldChangedValue = hidden.Value;
            }

            protected override void CreateChildControls()
            {
                base.CreateChildControls();

                if (_upButton != null)
                    this.Controls.Add(_upButton);
                if (_downButton != null)
                    this.Controls.Add(_downButton);
                if (_removeButton != null)
                    this.Controls.Add(_removeButton);

                // The hidden field is added only next to the edit button, since only the edit flow
                // uses it.
                if (_editButton != null)
                {
                    this.Controls.Add(_fieldPropertiesValue);
                    this.Controls.Add(_editButton);
                }
            }

            /// <summary>
            /// Sets the edit button's client script here, where ClientIDs are final. It opens a
            /// modal properties page addressed by storage id, form name and field UniqueId, and
            /// passes the hidden field's value in. A truthy result is stored in the hidden field
            /// and the postback continues; otherwise the click is cancelled.
            /// </summary>
            protected override void OnPreRender(EventArgs e)
            {
                if (_editButton != null)
                {
                    VirtualPagePath path = new VirtualPagePath();
                    path.PageType = VirtualPageType.FormFieldProperties;
                    path.Uri.Query = "s=" + _formControl.StorageId + "&fn=" + System.Web.HttpUtility.UrlEncode(_field.Column.Tab.Form.Name) + "&fln=" + System.Web.HttpUtility.UrlEncode(_field.UniqueId);
                    // Returning false when the dialog gives nothing back stops the postback, so
                    // cancelling the dialog leaves the form unchanged.
                    _editButton.OnClientClick = "var ret=window.showModalDialog('" + path.BuildVirtualPath(_field.Column.Tab.Project) + "',document.getElementById('" + _fieldPropertiesValue.ClientID + "').value,'center:yes;resizable:yes;dialogwidth:600px;dialogheight:500px;');if(ret) document.getElementById('" + _fieldPropertiesValue.ClientID + "').value=ret; else return false;";
                }
                base.OnPreRender(e);
            }
        }

        /// <summary>
        /// Renders one tab as a bordered table: a header with the HTML-encoded tab name and its
        /// buttons, and below it a nested row with one GalreToColumnControl per column. Tab.Index,
        /// Tab.FormTabsCount and, for editable tabs, Tab.Form must be set before construction.
        /// </summary>
        class GalreToTabControl : WebControl, INamingContainer
        {
            GalreToTab _tab;

            ImageButton _addButton;
            ImageButton _downButton;
            ImageButton _upButton;
            ImageButton _removeButton;

            bool _readOnly;
            internal FormFieldsEditControl _formControl;

            /// <summary>
            /// Creates buttons only when not read-only: add always, up unless first, remove only if
            /// the form has more than one tab, down unless last.
            /// </summary>
            public GalreToTabControl(FormFieldsEditControl formControl, GalreToTab tab, HiddenField _newTabField, bool readOnly)
            {
                _formControl = formControl;
                _tab = tab;
                _readOnly = readOnly;


                if (!_readOnly)
                {
                    _addButton = new ImageButton();
                    _addButton.ID = "addButton";
                    _addButton.CommandName = _addTabCommand;
                    _addButton.CommandArgument = _tab.Name;
                    // Prompts for the new tab's name in the browser and cancels the postback when
                    // the user cancels or enters nothing; otherwise it writes the name into the
                    // shared hidden field that the AddTab command reads.
                    _addButton.OnClientClick = "var cftab = prompt('" + SR.GetString("promptNewTabName") + "');if (cftab == null) return false; if (cftab == '') return false;document.getElementById('" + _newTabField.ClientID + "').value=cftab;";
                    _addButton.ImageUrl = EntityPart.GetWebResourceUrl(null, "Plus.gif");
                    _addButton.ToolTip = SR.GetString("addTab");

                    // Index 0 is the first tab, so it cannot move up.
                    if (tab.Index > 0)
                    {
                        _upButton = new ImageButton();
                        _upButton.ID = "upButton";
                        _upButton.CommandName = _upTabCommand;
                        _upButton.CommandArgument = _tab.Name;
                        _upButton.ImageUrl = EntityPart.GetWebResourceUrl(null, "UpField.gif");
                        _upButton.ToolTip = SR.GetString("moveTabUp");
                    }

                    // Keeps at least one tab per form by offering removal only when there are two
                    // or more.
                    if (tab.Form.Tabs.Length > 1)
                    {
                        _removeButton = new ImageButton();
                        _removeButton.ID = "removeButton";
                        _removeButton.CommandName = _removeTabCommand;
                        _removeButton.CommandArgument = _tab.Name;
                        _removeButton.ImageUrl = "/_layouts/images/EXITEDIT.GIF";
                        _removeButton.ToolTip = SR.GetString("removeTab");
                        SharePointUtilities.AddConfirm(_removeButton);
                    }

                    // With 3 tabs, the tab at index 2 has Index + 1 equal to FormTabsCount and
                    // gets no down button.
                    if (tab.FormTabsCount != tab.Index + 1)
                    {
                        _downButton = new ImageButton();
                        _downButton.ID = "downButton";
                        _downButton.CommandName = _downTabCommand;
                        _downButton.CommandArgument = _tab.Name;
                        _downButton.ImageUrl = EntityPart.GetWebResourceUrl(null, "DownField.gif");
                        _downButton.ToolTip = SR.GetString("moveTabDown");
                    }
                }
            }

            protected override void CreateChildControls()
            {
                this.Width = Unit.Percentage(100);
                base.CreateChildControls();

                Table table = new Table();
                table.Width = Unit.Percentage(100);
                table.CssClass = "ms-dialogBodyMain";
                table.Attributes["style"] = "border:none;border-collapse:collapse;";
                this.Controls.Add(table);

                TableRow row = new TableRow();
                table.Rows.Add(row);

                TableCell cell = new TableCell();
                row.Cells.Add(cell);
                cell.VerticalAlign = VerticalAlign.Top;
                cell.CssClass = "ms-dialogBodyMain";
                cell.Width = Unit.Percentage(10);
                cell.Attributes["style"] = "border:1px solid #003399;border-bottom:none;border-right:none;padding:5px;background-color:#F2F2F2;";
                cell.Text = HttpUtility.HtmlEncode(this._tab.Name);

                cell = new TableCell();
                row.Cells.Add(cell);
                cell.HorizontalAlign = HorizontalAlign.Right;
                cell.Width = Unit.Percentage(15);
                cell.Attributes["style"] = "min-width:60px;border:1px solid #003399;border-bottom:none;border-left:none;padding:0px;background-color:#F2F2F2;";
                if (_removeButton != null)
                {
                    cell.Controls.Add(_removeButton);
                }
                if (_addButton != null)
                {
                    cell.Controls.Add(_addButton);
                }
                if (_upButton != null)
                {
                    cell.Controls.Add(_upButton);
                }
                if (_downButton != null)
                {
                    cell.Controls.Add(_downButton);
                }

                cell = new TableCell();
                row.Cells.Add(cell);
                cell.Attributes["style"] = "border-bottom:1px solid #003399;";
                cell.Text = "&nbsp;";

                row = new TableRow();
                table.Rows.Add(row);

                cell = new TableCell();
                cell.Width = Unit.Percentage(100);
                cell.ColumnSpan = 3;
                cell.Attributes["style"] = "border:1px solid #003399;border-top:none;background-color:#F2F2F2;";
                cell.CssClass = "ms-dialogBodyMain";
                row.Cells.Add(cell);

                Table nested = new Table();
                nested.Width = Unit.Percentage(100);
                cell.Controls.Add(nested);

                row = new TableRow();
                nested.Rows.Add(row);
                // Column.Index and Column.Tab are assigned before each column control is built,
                // since its constructor relies on both.
                for (int i = 0; i < _tab.Columns.Length; i++)
                {
                    GalreToColumn column = _tab.Columns[i];
                    column.Index = i;
                    column.Tab = _tab;

                    TableCell cellColumn = new TableCell();
                    row.Cells.Add(cellColumn);
                    // Integer division splits the width evenly: 3 columns give 33% each, 1 column
                    // gives 100%.
                    cellColumn.Width = Unit.Percentage(100 / _tab.Columns.Length);
                    cellColumn.VerticalAlign = VerticalAlign.Top;
                    cellColumn.CssClass = "ms-dialogBodyMain";
                    cellColumn.Attributes["style"] = "border:none;background-color:#E2E2E2;";
                    GalreToColumnControl ctrl = new GalreToColumnControl(_formControl, column, _readOnly);
                    ctrl.ID = "column" + i;
                    cellColumn.Controls.Add(ctrl);
                }
            }
        }
    }
}
