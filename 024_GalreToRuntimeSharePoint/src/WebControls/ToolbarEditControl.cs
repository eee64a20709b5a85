/*
 * Edits the toolbar buttons of an entity web part in a dialog grid that has one row per button for
 * visibility, position, advanced properties and deletion. Edits are made on a working copy:
 * adding, deleting, or a posted change of visibility or position saves the array to the part's
 * temporary store and redirects with r=1, so Buttons reads that copy on the next request. The grid
 * is rebuilt on every request, and OnGridRowDataBound reads the posted values by cell position and
 * sets _changed, after which CreateControlHierarchy reorders and saves. SaveWebPart commits the
 * copy to the part's buttons.
 */
using System;
using System.Web.UI.WebControls;
using System.Collections.Generic;
using System.Text;
using GalreTo.Runtime.Utilities;
using System.Xml.XPath;
using GalreTo.Runtime.Web.UI.WebControls;
using GalreTo.Runtime.Web.Utilities;
using Microsoft.SharePoint.WebControls;
using System.Web;
using GalreTo.Runtime.Web;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    /// <summary>
    /// Control to edit toolbar buttons.
    /// </summary>
    public class ToolbarEditControl : EntityDialogControl
    {
        private SPGridView _grid;
        /// <summary>
        /// Set in OnGridRowDataBound when a posted checkbox or position differs from the bound
        /// button; CreateControlHierarchy then reorders, saves the working copy and redirects.
        /// </summary>
        private bool _changed;
        /// <summary>
        /// Set only by the add button's click handler, so HandleButtons knows to append a button.
        /// </summary>
        private bool _addNewClicked;

        /// <summary>
        /// Cached for the request. AddNewButton and OnGridRowDeleting replace it, and the reorder
        /// swaps its elements in place, so everything later in the request sees the edited list.
        /// </summary>
        private GalreToButton[] _buttons;

        /// <summary>
        /// Initializes a new instance of the <see cref="ToolbarEditControl"/> class.
        /// </summary>
        public ToolbarEditControl()
        {
            // With view state off, posted checkbox and list values are read straight from the
            // request in OnGridRowDataBound instead of being restored by the controls.
            this.EnableViewState = false;
        }

        /// <summary>
        /// Gets the buttons.
        /// </summary>
        /// <value>The buttons.</value>
        public GalreToButton[] Buttons
        {
            get
            {
                if (_buttons == null)
                {
                    // The r parameter is added by this control's own redirects, so only those
                    // pages read the working copy from the temporary store.
                    if (!String.IsNullOrEmpty(this.Page.Request["r"]))
                    {
                        _buttons = GalreToButton.DeserializeArray(this.EntityPart.TempStore, false);
                    }

                    // A missing working copy falls back to the saved buttons; an empty one is kept,
                    // so deleting the last button on a redirected page leaves the list empty.
                    if (_buttons == null)
                    {
                        _buttons = this.EntityPart.Buttons;
                    }

                    if (_buttons == null)
                    {
                        // empty
                        _buttons = new GalreToButton[0];
                    }
                }
                return _buttons;
            }
        }

        /// <summary>
        /// Raises the init dialog event.
        /// </summary>
        /// <param name="master">The master control.</param>
        protected override void OnInitDialog(Microsoft.SharePoint.WebControls.DialogMaster master)
        {
            base.OnInitDialog(master);
            IButtonControl addNewButton = (IButtonControl)WebUtilities.FindChildControl(master, AddNewButtonId, false);
            // attach add button event
            addNewButton.Click += OnAddNewButtonClick;

            // Gives the opener a true dialog result; the script does not return false, so the OK
            // postback still goes ahead.
            master.OkButton.OnClientClick = "window.returnValue=true;";
        }

        private void OnAddNewButtonClick(object sender, EventArgs e)
        {
            _addNewClicked = true;
            this.HandleButtons();
        }

        /// <summary>
        /// Handles the buttons.
        /// </summary>
        /// <returns>true if the buttons have redirected to another page.</returns>
        protected override bool HandleButtons()
        {
            // The base handler runs first, and if it redirected, nothing else is done.
            if (base.HandleButtons())
            {
                return true;
            }

            if (_addNewClicked)
            {
                this.AddNewButton();
                // The addition goes only to the working copy in the temporary store; SaveWebPart
                // is what writes the part's Buttons.
                EntityPart.SaveWebPart(this.StorageId, this.SaveWebPartTempButtons);

                // Passing false lets the rest of the page lifecycle run, and r=1 makes the next
                // request read the working copy.
                this.Page.Response.Redirect(this.Page.Request.Path + "?s=" + this.StorageId + "&r=1", false);
                return true;
            }

            return false;
        }

        private void AddNewButton()
        {
            List<GalreToButton> buttons = new List<GalreToButton>(this.Buttons);
            // The new button's index is the old count, which places it last: with three buttons it
            // gets index 3.
            GalreToButton button = new GalreToButton(GalreToButton.GetNewCustomButtondName(buttons), buttons.Count);
            buttons.Add(button);
            _buttons = buttons.ToArray();
        }

        /// <summary>
        /// Create hierarchy control.
        /// </summary>
        /// <param name="useDataSource">If <see langword="true"/>, bind to render.</param>
        protected override void CreateControlHierarchy(bool useDataSource)
        {
            base.CreateControlHierarchy(useDataSource);

            // Columns are added in a fixed order (name, index, visible, position, edit, delete),
            // and OnGridRowDataBound finds each one by that cell position, so changing the order
            // here breaks the row handling.
            this._grid = new SPGridView();
            // hide auto columns
            this._grid.AutoGenerateColumns = false;

            this._grid.HeaderStyle.Font.Bold = true;
            this._grid.RowDataBound += this.OnGridRowDataBound;
            this._grid.RowDeleting += this.OnGridRowDeleting;

            // define columns

            // name
            BoundField nf = new BoundField();
            nf.HeaderStyle.ForeColor = System.Drawing.Color.Black;
            nf.HeaderStyle.Font.Bold = true;
            nf.DataField = "Name";
            nf.HeaderText = Resources.SR.GetString(nf.DataField);
            this._grid.Columns.Add(nf);

            // index
            BoundField nf2 = new BoundField();
            nf2.HeaderStyle.ForeColor = System.Drawing.Color.Black;
            nf2.HeaderStyle.Font.Bold = true;
            nf2.DataField = "Index";
            nf2.HeaderText = Resources.SR.GetString("currentPosition");
            this._grid.Columns.Add(nf2);

            // visible
            CheckBoxField cbf = new CheckBoxField();
            cbf.HeaderStyle.ForeColor = System.Drawing.Color.Black;
            cbf.HeaderStyle.Font.Bold = true;
            cbf.DataField = "Visible";
            cbf.ReadOnly = false;
            cbf.HeaderText = Resources.SR.GetString(cbf.DataField);
            this._grid.Columns.Add(cbf);

            // index select box
            IndexDropDownField indf = new IndexDropDownField();
            indf.HeaderStyle.ForeColor = System.Drawing.Color.Black;
            indf.HeaderStyle.Font.Bold = true;
            indf.FirstIndex = 1;
            // The position list runs from 1 to the button count, so three buttons give
            // choices 1 to 3.
            indf.LastIndex = indf.FirstIndex + (this.Buttons == null ? 0 : this.Buttons.Length);
            indf.DataField = "Index";
            indf.HeaderText = Resources.SR.GetString("position");
            this._grid.Columns.Add(indf);

            // edit button
            ClientClickButtonField bf = new ClientClickButtonField();
            // The button name fills each {0} in the script below, so a button named Print opens
            // the properties page with bn=Print and uses the element with id Printh.
            bf.DataOnClientClickField = "Name";

            VirtualPagePath propertiesPath = new VirtualPagePath();
            propertiesPath.PageType = VirtualPageType.ButtonProperties;
            propertiesPath.Uri.Query = "s=" + this.StorageId + "&bn={0}";

            // The hidden element's value is passed as the dialog arguments and is replaced by
            // whatever the dialog returns. OnGridRowDataBound reads it back on postback through
            // GetFieldId.
            bf.DataOnClientClickFormatString = "var ret=window.showModalDialog('" + propertiesPath.BuildVirtualPath(EntityPart.Project) + "',document.getElementById('{0}h').value,'center:yes;resizable:yes;dialogwidth:600px;dialogheight:500px;');"
                + "if(ret) document.getElementById('{0}h').value=ret;return false;";
            bf.HeaderStyle.ForeColor = System.Drawing.Color.Black;
            bf.HeaderStyle.Font.Bold = true;
            bf.HeaderText = Resources.SR.GetString("advancedProperties");
            bf.Text = Resources.SR.GetString("edit");
            bf.ControlStyle.CssClass = "UserButton";
            bf.ButtonType = ButtonType.Button;
            this._grid.Columns.Add(bf);

            // delete button
            ConfirmDeleteCommandField db = new ConfirmDeleteCommandField();
            db.ShowDeleteButton = true;
            db.ButtonType = ButtonType.Button;
            db.DeleteText = Resources.SR.GetString("delete");
            db.ControlStyle.CssClass = "UserButton";
            this._grid.Columns.Add(db);

            // The grid is bound to the same array that the row events edit, so a row's index
            // equals the button's array position.
            this._grid.DataSource = this.Buttons;

            this.Controls.Add(this._grid);

            if (useDataSource)
            {
                // Binding raises OnGridRowDataBound for each row, which is where posted edits are
                // read and _changed is set.
                this._grid.DataBind();
            }

            this.HandleButtons();

            if (this._changed)
            {
                // Holds a (position, wanted index) pair for each button whose Index differs from
                // its array position.
                List<Pair<int, int>> changes = new List<Pair<int, int>>();

                for (int index = 0; index < this.Buttons.Length; index++)
                {
                    GalreToButton button = this.Buttons[index];
                    if (button.Index != index)
                    {
                        changes.Add(new Pair<int, int>(index, button.Index));
                    }
                }

                GalreToButton temp;
                // For example, with A, B, C and A moved to position 3, A.Index is 2 and there is
                // one change, (0, 2). Swapping gives C, B, A, with C.Index reset to 0 and A.Index
                // 2. A change whose slot an earlier swap already fixed is skipped.
                foreach (Pair<int, int> change in changes)
                {
                    if (this.Buttons[change.First].Index == change.First)
                    {
                        continue;
                    }
                    temp = this.Buttons[change.First];
                    this.Buttons[change.First] = this.Buttons[change.Second];
                    this.Buttons[change.Second] = temp;

                    this.Buttons[change.First].Index = change.First;
                    this.Buttons[change.Second].Index = change.Second;
                }

                // The reordered array goes to the temporary store, and the redirect reloads the
                // page from it.
                EntityPart.SaveWebPart(this.StorageId, this.SaveWebPartTempButtons);
                this.Page.Response.Redirect(Page.Request.Path + "?r=1&s=" + StorageId, false);
            }
        }

        private void SaveWebPartTempButtons(System.Web.UI.WebControls.WebParts.WebPart wp)
        {
            EntityPart ep = (EntityPart)wp;
            // Writes only the working copy and leaves the part's saved Buttons untouched.
            ep.TempStore = GalreToButton.SerializeArray(this.Buttons);
        }

        /// <summary>
        /// Save the web part.
        /// </summary>
        /// <param name="wp">The web part.</param>
        protected override void SaveWebPart(System.Web.UI.WebControls.WebParts.WebPart wp)
        {
            EntityPart ep = (EntityPart)wp;

            // Commits the working array as the part's buttons, then drops this part's cached
            // "Buttons" entry so that later reads do not return the old list.
            ep.Buttons = this.Buttons;
            // cache clear...
            this.EntityPart.Project.TimeoutCacheManager.Remove(this.EntityPart, "Buttons");
        }

        private void OnGridRowDeleting(object sender, GridViewDeleteEventArgs e)
        {
            List<GalreToButton> buttons = new List<GalreToButton>(this.Buttons);
            // The row index matches the array position because the grid is bound directly to
            // Buttons without paging.
            buttons.RemoveAt(e.RowIndex);
            _buttons = buttons.ToArray();
            EntityPart.SaveWebPart(this.StorageId, this.SaveWebPartTempButtons);

            this.Page.Response.Redirect(Page.Request.Path + "?s=" + StorageId + "&r=1", false);
        }

        private void OnGridRowDataBound(object sender, GridViewRowEventArgs e)
        {
            // args
            GalreToButton button = (GalreToButton)e.Row.DataItem;

            if (button != null && e.Row.Cells.Count > 0 && e.Row.Cells[0].Text != null)
            {
                // Shows the display name as a tooltip on the name cell. It is attribute-encoded
                // because it goes inside the title quotes.
                e.Row.Cells[0].Text = "<span title=\"" + HttpUtility.HtmlAttributeEncode(button.DisplayName) + "\">" + e.Row.Cells[0].Text + "</span>";
            }

            if (button != null && e.Row.Cells.Count > 1)
            {
                // Shows the one-based position, so Index 0 displays as 1.
                e.Row.Cells[1].Text = (1 + button.Index).ToString(System.Globalization.CultureInfo.InvariantCulture);
            }

            if (e.Row.Cells.Count > 2 && e.Row.Cells[2].Controls.Count > 0)
            {
                // read posted checkbox state
                CheckBox checkBox = (CheckBox)e.Row.Cells[2].Controls[0];
                if (this.Page.IsPostBack)
                {
                    // A checked box posts "on" and an unchecked one posts nothing, so a missing
                    // value does not match and gives false.
                    bool visible = String.Compare(Page.Request[checkBox.UniqueID], "on", StringComparison.OrdinalIgnoreCase) == 0;
                    checkBox.Checked = visible;
                    if (button.Visible != visible)
                    {
                        button.Visible = visible;
                        _changed = true;
                    }
                }
                // CheckBoxField renders its box disabled outside edit mode; enabling it lets
                // visibility be toggled in every row.
                checkBox.Enabled = true;
            }

            if (e.Row.Cells.Count > 3 && e.Row.Cells[3].Controls.Count > 0)
            {
                // read posted position
                System.Web.UI.WebControls.DropDownList ddl = (System.Web.UI.WebControls.DropDownList)e.Row.Cells[3].Controls[0];
                if (this.Page.IsPostBack)
                {
                    // The posted list value is one-based and is stored as a zero-based index:
                    // choosing 2 sets Index 1.
                    int index = ConvertUtilities.ChangeType<int>(Page.Request[ddl.UniqueID]);
                    ddl.SelectedIndex = index - 1;
                    if (button.Index != index - 1)
                    {
                        button.Index = index - 1;
                        _changed = true;
                    }
                }
                else
                {
                    ddl.SelectedIndex = button.Index;
                }
            }

            if (e.Row.Cells.Count > 4 && e.Row.Cells[4].Controls.Count > 0)
            {
                Button btn = (Button)e.Row.Cells[4].Controls[0];
                // Reads the value the edit dialog left in the element named by GetFieldId; an
                // empty value means there are no property edits to apply.
                string str = Page.Request[GetFieldId(button.Name)];
                if (!String.IsNullOrEmpty(str))
                {
                    button.AddToolbarButtonProperties();
                    var lines = PropertyGridLine.Deserialize(str);
                    foreach (PropertyGridLine line in lines.Values)
                    {
                        // Read-only lines are skipped, so only editable properties are written to
                        // the button, each by its property path.
                        if ((int)(line.Options & PropertyGridLineOptions.IsReadOnly) == 0)
                        {
                            button.Properties.SetPropertyValue(line.PropertyPath, line.Value);
                        }
                    }
                }
            }
        }

        private static string GetFieldId(string fieldName)
        {
            // Must match the {0}h id used in the edit button's script.
            return fieldName + "h";
        }
    }
}
