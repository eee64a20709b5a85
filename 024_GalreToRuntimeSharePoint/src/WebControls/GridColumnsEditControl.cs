/*
 * Builds a dialog that lists the fields of an EntityGridPart in a grid. In it a field can be shown
 * or hidden, moved to another position, given advanced properties through a modal page, deleted if
 * custom, or added as a new custom field. Fields loads the list lazily, from the part's TempStore
 * when the query string has r and otherwise from the part's own Fields, and counts action fields
 * as it goes. Row data binding copies posted values back into the field objects and sets _changed.
 * CreateControlHierarchy then reorders the fields, stores pending edits in TempStore and redirects
 * with r=1 so the next request reloads them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web.UI.WebControls;
using GalreTo.Runtime.SharePoint.Resources;
using GalreTo.Runtime.UI;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Web;
using GalreTo.Runtime.Web.UI;
using Microsoft.SharePoint.WebControls;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    #region GridColumnsEditControl

    public class GridColumnsEditControl : EntityDialogControl
    {
        #region Fields

        private SPGridView _grid;
        /// <summary>
        /// Set by OnGridRowDataBound when a posted visibility or position differs from the field;
        /// it makes CreateControlHierarchy reorder and save.
        /// </summary>
        private bool _changed;
        /// <summary>
        /// Set by the dialog button handlers just before they call HandleButtons, which picks its
        /// branch from this flag and _addNewClicked.
        /// </summary>
        private bool _resetClicked;
        private bool _addNewClicked;
        /// <summary>
        /// Number of fields with the Action option, counted only when Fields first loads the list.
        /// Shown positions leave these out, so a field's shown position is Index + 1 -
        /// _actionsCount.
        /// </summary>
        private int _actionsCount;
        /// <summary>
        /// Cached list, null until Fields first loads it; AddNewField and OnGridRowDeleting replace
        /// it directly.
        /// </summary>
        private GalreToField[] _fields;

        #endregion

        #region Constructors

        public GridColumnsEditControl()
        {
            // With view state off, the checkbox and dropdown values are read from the posted form
            // in OnGridRowDataBound instead.
            this.EnableViewState = false;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Hides the base property behind the grid part type; the cast throws if the hosted part is
        /// of another type.
        /// </summary>
        public new EntityGridPart EntityPart
        {
            get
            {
                return (EntityGridPart)base.EntityPart;
            }
        }

        public GalreToField[] Fields
        {
            get
            {
                if (_fields == null)
                {
                    // A non-empty r in the query means an earlier request stored pending edits in
                    // TempStore. If that gives no fields, the part's saved Fields are used.
                    if ((!string.IsNullOrEmpty(this.Page.Request["r"])))
                    {
                        _fields = GalreToField.DeserializeArray(this.EntityPart.TempStore, false);
                    }

                    if (_fields == null || _fields.Length == 0)
                    {
                        _fields = this.EntityPart.Fields;
                    }

                    if (_fields != null)
                    {
                        // This count runs only on the first load, so lists set later by
                        // AddNewField or row deletion are not counted again.
                        foreach (GalreToField @field in _fields)
                        {
                            if ((@field.Options & FieldOptions.Action) != 0)
                            {
                                _actionsCount++;
                            }
                        }
                    }
                }

                return _fields;
            }
        }

        #endregion

        #region Methods

        #region Protected Methods

        /// <summary>
        /// Hooks the reset and add-new buttons found in the dialog master by their ids.
        /// </summary>
        protected override void OnInitDialog(Microsoft.SharePoint.WebControls.DialogMaster master)
        {
            base.OnInitDialog(master);

            IButtonControl resetButton = (IButtonControl)GalreTo.Runtime.Web.Utilities.WebUtilities.FindChildControl(master, ResetButtonId, false);
            resetButton.Click += new EventHandler(OnResetButtonClick);

            IButtonControl addNewButton = (IButtonControl)GalreTo.Runtime.Web.Utilities.WebUtilities.FindChildControl(master, AddNewButtonId, false);
            addNewButton.Click += new EventHandler(OnAddNewButtonClick);
            // Sets window.returnValue to true on the client, so the opener of the modal dialog
            // gets a true result when OK is clicked.
            master.OkButton.OnClientClick = "window.returnValue=true;";
        }

        private void OnResetButtonClick(object sender, EventArgs e)
        {
            _resetClicked = true;
            this.HandleButtons();
        }

        private void OnAddNewButtonClick(object sender, EventArgs e)
        {
            _addNewClicked = true;
            this.HandleButtons();
        }

        /// <summary>
        /// Base handling comes first, then reset before add-new. Each branch saves through
        /// EntityPart.SaveWebPart and redirects without ending the response, and returns true to
        /// report that the request was handled.
        /// </summary>
        protected override bool HandleButtons()
        {
            if (base.HandleButtons())
            {
                return true;
            }

            if (_resetClicked)
            {
                // Reset sets SerializedFields to null and redirects without r, so on the next
                // request Fields reads the part's own list instead of TempStore.
                GalreTo.Runtime.SharePoint.WebControls.EntityPart.SaveWebPart(this.StorageId, new GalreTo.Runtime.SharePoint.WebControls.EntityPart.WebPartHandler(this.SaveWebPartResetFields));

                this.Page.Response.Redirect(this.Page.Request.Path + "?s=" + this.StorageId, false);
                return true;
            }

            if (_addNewClicked)
            {
                this.AddNewField();

                // The longer list is kept in TempStore, and r=1 in the redirect makes the next
                // request load it, so the new field appears in the grid.
                GalreTo.Runtime.SharePoint.WebControls.EntityPart.SaveWebPart(this.StorageId, new GalreTo.Runtime.SharePoint.WebControls.EntityPart.WebPartHandler(this.SaveWebPartTempFields));

                this.Page.Response.Redirect(this.Page.Request.Path + "?s=" + this.StorageId + "&r=1", false);

                return true;
            }

            return false;
        }

        /// <summary>
        /// The new field's index is the current count, so with 4 fields it gets index 4 and sits
        /// last. Its name comes from GetNewCustomFieldName, which is given the existing list.
        /// </summary>
        private void AddNewField()
        {
            List<GalreToField> fields = new List<GalreToField>(this.Fields);

            GalreToField field = new GalreToField(GalreToField.GetNewCustomFieldName(fields), fields.Count, FieldOptions.None);
            field.Options |= FieldOptions.Custom;

            fields.Add(field);

            _fields = fields.ToArray();
        }

        /// <summary>
        /// The row handlers reach cells by position, so the columns must stay in this order: 0
        /// name, 1 current position, 2 visible checkbox, 3 position dropdown, 4 advanced properties
        /// button, 5 delete.
        /// </summary>
        protected override void CreateControlHierarchy(bool useDataSource)
        {
            base.CreateControlHierarchy(useDataSource);

            _grid = new SPGridView();

            _grid.AutoGenerateColumns = false;
            _grid.HeaderStyle.Font.Bold = true;

            _grid.RowDataBound += new GridViewRowEventHandler(OnGridRowDataBound);
            _grid.RowCreated += new GridViewRowEventHandler(OnGridRowCreated);
            _grid.RowDeleting += new GridViewDeleteEventHandler(OnGridRowDeleting);

            // column 0: field name

            BoundField column = new BoundField();
            column.HeaderStyle.ForeColor = System.Drawing.Color.Black;
            column.HeaderStyle.Font.Bold = true;
            column.DataField = nameof(GalreToField.Name);
            column.HeaderText = SR.GetString(column.DataField);

            this._grid.Columns.Add(column);

            // column 1: field current index

            BoundField column1 = new BoundField();
            column1.HeaderStyle.ForeColor = System.Drawing.Color.Black;
            column1.HeaderStyle.Font.Bold = true;
            column1.DataField = nameof(GalreToField.Index);
            column1.HeaderText = SR.GetString("currentPosition");

            this._grid.Columns.Add(column1);

            // column 2: show

            CheckBoxField column2 = new CheckBoxField();
            column2.HeaderStyle.ForeColor = System.Drawing.Color.Black;
            column2.HeaderStyle.Font.Bold = true;
            column2.DataField = nameof(GalreToField.Visible);
            column2.ReadOnly = false;
            column2.HeaderText = SR.GetString(column2.DataField);

            this._grid.Columns.Add(column2);

            // column 3: field index

            IndexDropDownField column3 = new IndexDropDownField();
            column3.HeaderStyle.ForeColor = System.Drawing.Color.Black;
            column3.HeaderStyle.Font.Bold = true;
            // Positions offered to the user start at 1.
            column3.FirstIndex = 1;
            // Action fields take no position, so the range covers non-action fields only, e.g. 7
            // fields with 2 actions gives positions 1 to 5. Reading Fields here also fills
            // _actionsCount.
            column3.LastIndex = column3.FirstIndex + (Fields != null ? Fields.Length : 0) - this._actionsCount;
            column3.DataField = nameof(GalreToField.Index);
            column3.HeaderText = SR.GetString("position");

            this._grid.Columns.Add(column3);

            // column 4: advanced properties

            ClientClickButtonField column4 = new ClientClickButtonField();
            // The field name fills {0} in the format string below, in the fln query value and in
            // the hidden element id.
            column4.DataOnClientClickField = nameof(GalreToField.Name);

            VirtualPagePath path = new VirtualPagePath();
            path.PageType = VirtualPageType.GridFieldProperties;
            path.Uri.Query = "s=" + this.StorageId + "&fln={0}";

            // For a field named Title, the page opens with fln=Title and gets the value of the
            // element Titleh as its dialog argument. Any truthy return value is written back to
            // Titleh, which OnGridRowDataBound reads on the next postback through GetFieldId.
            column4.DataOnClientClickFormatString = "var ret=window.showModalDialog('" + path.BuildVirtualPath(this.EntityPart.Project) + "',document.getElementById('{0}h').value,'center:yes;resizable:yes;dialogwidth:600px;dialogheight:500px;');if(ret) document.getElementById('{0}h').value=ret;return false;";
            column4.HeaderStyle.ForeColor = System.Drawing.Color.Black;
            column4.HeaderStyle.Font.Bold = true;
            column4.HeaderText = SR.GetString("advancedProperties");
            column4.Text = SR.GetString("edit");
            column4.ControlStyle.CssClass = "UserButton";
            column4.ButtonType = ButtonType.Button;

            this._grid.Columns.Add(column4);

            // column 5: delete

            ConfirmDeleteCommandField column5 = new ConfirmDeleteCommandField();
            column5.ShowDeleteButton = true;
            column5.ButtonType = ButtonType.Button;
            column5.DeleteText = SR.GetString("delete");
            column5.ControlStyle.CssClass = "UserButton";

            this._grid.Columns.Add(column5);

            // The data source is always set, but the grid is bound only when useDataSource is
            // true, and binding is what reads posted values.
            this._grid.DataSource = this.Fields;

            this.Controls.Add(this._grid);

            if (useDataSource)
            {
                this._grid.DataBind();
            }

            this.HandleButtons();

            // Each non-action field whose Index differs from its array slot gives a pair of slot
            // and wanted index. Example with no action fields: A, B, C in slots 0 to 2 and A set
            // to index 2 give the single pair (0,2). The swap then yields C, B, A with indexes
            // reset to 0, 1, 2.
            if (_changed)
            {
                List<Pair<int, int>> swaps = new List<Pair<int, int>>();

                for (int i = 0; i < this.Fields.Length; i++)
                {
                    GalreToField field = this.Fields[i];
                    if ((field.Options & FieldOptions.Action) == 0 && field.Index != i)
                    {
                        swaps.Add(new Pair<int, int>(i, field.Index));
                    }
                }

                foreach (Pair<int, int> swap in swaps)
                {
                    // A pair is skipped when an earlier swap has already put a field with the
                    // matching index in that slot.
                    if (this.Fields[swap.First].Index == swap.First)
                    {
                        continue;
                    }

                    GalreToField field = this.Fields[swap.First];
                    this.Fields[swap.First] = this.Fields[swap.Second];
                    this.Fields[swap.Second] = field;
                    this.Fields[swap.First].Index = swap.First;
                    this.Fields[swap.Second].Index = swap.Second;
                }

                // Only TempStore is written here, and the r=1 redirect reloads the reordered list
                // so the grid shows the new order.
                GalreTo.Runtime.SharePoint.WebControls.EntityPart.SaveWebPart(this.StorageId, new GalreTo.Runtime.SharePoint.WebControls.EntityPart.WebPartHandler(this.SaveWebPartTempFields));

                this.Page.Response.Redirect(this.Page.Request.Path + "?r=1&s=" + this.StorageId, false);
            }
        }

        /// <summary>
        /// Stores the pending list in the part's TempStore, which Fields reads when r is in the
        /// query.
        /// </summary>
        private void SaveWebPartTempFields(System.Web.UI.WebControls.WebParts.WebPart wp)
        {
            ((EntityGridPart)wp).TempStore = GalreToField.SerializeArray(this.Fields);
        }

        /// <summary>
        /// Writes the edited list to the part's Fields, then removes that part's Fields entry from
        /// the project's timeout cache.
        /// </summary>
        protected override void SaveWebPart(System.Web.UI.WebControls.WebParts.WebPart wp)
        {
            ((EntityGridPart)wp).Fields = this.Fields;

            this.EntityPart.Project.TimeoutCacheManager.Remove(this.EntityPart, nameof(EntityGridPart.Fields));
        }

        /// <summary>
        /// Only SerializedFields is cleared here; TempStore and Fields are left as they are.
        /// </summary>
        private void SaveWebPartResetFields(System.Web.UI.WebControls.WebParts.WebPart wp)
        {
            ((EntityGridPart)wp).SerializedFields = null;
        }

        /// <summary>
        /// Handles the RowDeleting event of the _grid control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="GridViewDeleteEventArgs"/> instance that contains the event data.</param>
        private void OnGridRowDeleting(object sender, GridViewDeleteEventArgs e)
        {
            // e.RowIndex matches the array slot because the grid is bound to Fields in order. The
            // remaining fields keep their Index values.
            List<GalreToField> fields = new List<GalreToField>(this.Fields);
            fields.RemoveAt(e.RowIndex);
            _fields = fields.ToArray();

            GalreTo.Runtime.SharePoint.WebControls.EntityPart.SaveWebPart(this.StorageId, new GalreTo.Runtime.SharePoint.WebControls.EntityPart.WebPartHandler(this.SaveWebPartTempFields));

            this.Page.Response.Redirect(this.Page.Request.Path + "?s=" + this.StorageId + "&r=1", false);
        }

        /// <summary>
        /// Handles the RowCreated event of the _grid control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="GridViewRowEventArgs"/> instance that contains the event data.</param>
        private void OnGridRowCreated(object sender, GridViewRowEventArgs e)
        {
            GalreToField field = (GalreToField)e.Row.DataItem;

            // Action rows get a dropdown with the single item 0, which matches the 0 shown for
            // them in column 1.
            if (e.Row.Cells.Count > 3 && e.Row.Cells[3].Controls.Count > 0)
            {
                DropDownList dropDowList = (DropDownList)e.Row.Cells[3].Controls[0];
                if ((field.Options & FieldOptions.Action) != 0)
                {
                    dropDowList.Items.Clear();
                    dropDowList.Items.Add("0");
                }
            }
        }

        /// <summary>
        /// Shows each field's name and position and, on postback, copies the posted checkbox and
        /// dropdown values into the bound field, setting _changed when either differs. It also
        /// applies advanced properties posted from the hidden element and enables the delete button
        /// only for custom fields.
        /// </summary>
        private void OnGridRowDataBound(object sender, GridViewRowEventArgs e)
        {
            GalreToField field = (GalreToField)e.Row.DataItem;

            if (field != null && e.Row.Cells.Count > 0 && e.Row.Cells[0].Text != null)
            {
                // The name cell is wrapped in a span whose title is the encoded display name, so
                // the display name shows as a tooltip.
                e.Row.Cells[0].Text = "<span title=\"" + System.Web.HttpUtility.HtmlAttributeEncode(field.DisplayName) + "\">" + e.Row.Cells[0].Text + "</span>";
            }

            if (field != null && e.Row.Cells.Count > 1)
            {
                if ((field.Options & FieldOptions.Action) != 0)
                {
                    e.Row.Cells[1].Text = "0";
                }
                else
                {
                    // The shown position leaves out action fields: with 2 actions, a field at
                    // Index 4 shows 3.
                    e.Row.Cells[1].Text = (1 + field.Index - this._actionsCount).ToString(CultureInfo.InvariantCulture);
                }
            }

            if (e.Row.Cells.Count > 2 && e.Row.Cells[2].Controls.Count > 0)
            {
                CheckBox checkBox = (CheckBox)e.Row.Cells[2].Controls[0];

                if (this.Page.IsPostBack)
                {
                    // A checked box posts "on" and an unchecked box posts nothing, so any other
                    // value counts as hidden.
                    bool visible = string.Compare(this.Page.Request[checkBox.UniqueID], "on", StringComparison.OrdinalIgnoreCase) == 0;
                    checkBox.Checked = visible;

                    if (field.Visible != visible)
                    {
                        field.Visible = visible;
                        _changed = true;
                    }
                }

                checkBox.Enabled = true;
            }

            if (e.Row.Cells.Count > 3 && e.Row.Cells[3].Controls.Count > 0)
            {
                DropDownList dropDowList = (DropDownList)e.Row.Cells[3].Controls[0];
                if ((field.Options & FieldOptions.Action) != 0)
                {
                    dropDowList.Enabled = false;
                    dropDowList.SelectedIndex = 0;
                }
                else
                {
                    if (this.Page.IsPostBack)
                    {
                        // The posted dropdown value is the 1-based position. With 2 action fields,
                        // choosing 3 gives SelectedIndex 2 and Index 3 + 2 - 1 = 4.
                        int index = ConvertUtilities.ChangeType<int>(this.Page.Request[dropDowList.UniqueID]);

                        dropDowList.SelectedIndex = index - 1;

                        if (field.Index != index + this._actionsCount - 1)
                        {
                            field.Index = index + this._actionsCount - 1;
                            _changed = true;
                        }
                    }
                    else
                    {
                        // On first load the reverse mapping picks the item: Index 4 with 2 actions
                        // selects item 2.
                        dropDowList.SelectedIndex = field.Index - this._actionsCount;
                    }
                }
            }

            if (e.Row.Cells.Count > 4 && e.Row.Cells[4].Controls.Count > 0)
            {
                Button button = (Button)e.Row.Cells[4].Controls[0];

                if ((field.Options & FieldOptions.Action) != 0)
                {
                    button.Enabled = false;
                }
                else
                {
                    // The hidden element named after the field carries the serialized property
                    // lines returned by the advanced dialog. When it has a value, each line not
                    // marked CustomField is written into the field's Properties.
                    string value = this.Page.Request[GetFieldId(field.Name)];

                    if (!string.IsNullOrEmpty(value))
                    {
                        field.AddGridFieldProperties();

                        foreach (GalreTo.Runtime.Web.UI.WebControls.PropertyGridLine line in GalreTo.Runtime.Web.UI.WebControls.PropertyGridLine.Deserialize(value).Values)
                        {
                            if ((line.Options & GalreTo.Runtime.Web.UI.WebControls.PropertyGridLineOptions.CustomField) == 0)
                            {
                                field.Properties.SetPropertyValue(line.PropertyPath, line.Value);
                            }
                        }
                    }
                }
            }

            if (e.Row.Cells.Count > 5 && e.Row.Cells[5].Controls.Count > 0)
            {
                Button button = (Button)e.Row.Cells[5].Controls[0];

                // Only custom fields can be deleted; for the others the delete button is disabled
                // and hidden.
                if ((field.Options & FieldOptions.Custom) == FieldOptions.Custom)
                {
                    button.Enabled = true;
                }
                else
                {
                    button.Enabled = false;
                    button.Visible = false;
                }
            }
        }

        /// <summary>
        /// Must give the same {0}h id that the column 4 client script reads and writes.
        /// </summary>
        private static string GetFieldId(string fieldName)
        {
            return fieldName + "h";
        }

        #endregion

        #endregion
    }

    #endregion
}
