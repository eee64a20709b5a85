/*
 * Builds a rights dialog for an entity part: an anonymous-access checkbox above a grid with one
 * row per role and Read, Write, Create and Delete drop-downs over EntityPartAccess values. Each
 * drop-down gets roleName and mode attributes while binding, and a changed selection updates that
 * role's entry in a change map first loaded from the part's saved authorization. On save the
 * anonymous flag is applied, the change map is merged into the part's authorization and unknown
 * roles are removed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using GalreTo.Runtime.SharePoint.Resources;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Web.UI.WebControls;
using Microsoft.SharePoint.WebControls;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    public class EntityRightsChoiceControl : EntityDialogControl
    {
        private DialogMaster _master;
        private SPGridView _grid;
        private CheckBox _anonymous;
        /// <summary>
        /// Null until the first drop-down change; then starts from GetAuthorization for the part,
        /// is keyed by role name and is handed to Merge in SaveWebPart.
        /// </summary>
        private IDictionary<string, EntityPartRoleAccess> _changes;

        public EntityRightsChoiceControl()
        {
            this._grid = new SPGridView();
            this._grid.AutoGenerateColumns = false;
            this._anonymous = new CheckBox();
            this._anonymous.Text = SR.GetString("anonymousAccess");
            // Ticking the box calls client script toggleSelects with the new checked state.
            this._anonymous.Attributes["onclick"] = "toggleSelects(this.checked);";
        }

        /// <summary>
        /// Adds one drop-down column bound to dataValueField, with header resource key name plus
        /// "Right" (e.g. "ReadRight") and disabled when ReadOnly; the binding handler tags each
        /// list with its mode.
        /// </summary>
        private void AddEnumDropDownListColumn(string dataValueField, EventHandler<ControlEventArgs> dataBindingHandler)
        {
            EnumDropDownListField field = new EnumDropDownListField();
            field.EditMode = true;
            field.HeaderText = SR.GetString(dataValueField + "Right");
            field.Enabled = !this.ReadOnly;
            field.DataValueField = dataValueField;
            field.EnumTypeName = typeof(EntityPartAccess).AssemblyQualifiedName;
            field.Selected += OnFieldSelected;
            field.SelectedIndexChanged += this.OnSelectedIndexChanged;
            field.Selecting += dataBindingHandler;
            this._grid.Columns.Add(field);
        }

        protected virtual void AddGridColumns()
        {
            BoundField field = new BoundField();
            field.DataField = "RoleName";
            field.HeaderText = SR.GetString("roleName");
            // The names come HTML-encoded from GetAllRoles(), with their description markup.
            field.HtmlEncode = false;
            this._grid.Columns.Add(field);

            AddEnumDropDownListColumn("Read", this.OnReadDataBinding);
            AddEnumDropDownListColumn("Write", this.OnWriteDataBinding);
            AddEnumDropDownListColumn("Create", this.OnCreateDataBinding);
            AddEnumDropDownListColumn("Delete", this.OnDeleteDataBinding);
        }

        /// <summary>
        /// Stores the normalized role name on the control so a later change can find its role;
        /// while the part is anonymous every drop-down is disabled.
        /// </summary>
        private void SetControlAttributes(ControlEventArgs e)
        {
            string roleName = EntityPartAuthorization.NormalizeRoleName(((EntityPartRoleAccess)e.DataItem).RoleName);
            ((WebControl)e.Control).Attributes["roleName"] = roleName;

            if (this.IsAnonymous)
                ((WebControl)e.Control).Enabled = false;
        }

        private void OnDeleteDataBinding(object sender, ControlEventArgs e)
        {
            this.SetControlAttributes(e);
            ((WebControl)e.Control).Attributes["mode"] = "Delete";
        }

        private void OnReadDataBinding(object sender, ControlEventArgs e)
        {
            this.SetControlAttributes(e);
            ((WebControl)e.Control).Attributes["mode"] = "Read";
        }

        private void OnWriteDataBinding(object sender, ControlEventArgs e)
        {
            this.SetControlAttributes(e);
            ((WebControl)e.Control).Attributes["mode"] = "Write";
        }

        private void OnCreateDataBinding(object sender, ControlEventArgs e)
        {
            this.SetControlAttributes(e);
            ((WebControl)e.Control).Attributes["mode"] = "Create";
        }

        /// <summary>
        /// Converts the selection to int with -1 as fallback and applies only Unset, Allow or Deny
        /// to the role's entry for the list's mode; any other value or mode changes nothing.
        /// </summary>
        private void OnSelectedIndexChanged(object sender, ControlEventArgs e)
        {
            EnumDropDownList list = (EnumDropDownList)e.Control;
            string roleName = ((WebControl)list).Attributes["roleName"];
            string mode = ((WebControl)list).Attributes["mode"];
            int value = ConvertUtilities.ChangeType<int>(list.SelectedValue, -1);

            switch (value)
            {
                case (int)EntityPartAccess.Unset:
                case (int)EntityPartAccess.Allow:
                case (int)EntityPartAccess.Deny:
                    EntityPartAccess access = (EntityPartAccess)value;

                    // Loaded on the first change, starting from the part's saved authorization.
                    if (this._changes == null)
                        this._changes = EntityPartAuthorization.GetAuthorization(base.EntityPart);

                    EntityPartRoleAccess grant;
                    // A role not yet in the map gets a fresh entry under the stored role name.
                    if (!this._changes.TryGetValue(roleName, out grant))
                    {
                        grant = new EntityPartRoleAccess();
                        grant.RoleName = roleName;
                        this._changes[roleName] = grant;
                    }

                    // Keeps the rights consistent: denying Read also denies Write, Delete and
                    // Create, while allowing Write, Delete or Create also allows Read. E.g.
                    // choosing Deny for Read on a role with Write Allow leaves all four at Deny.
                    if (mode == "Read")
                    {
                        grant.Read = access;
                        if (grant.Read == EntityPartAccess.Deny)
                        {
                            grant.Write = EntityPartAccess.Deny;
                            grant.Delete = EntityPartAccess.Deny;
                            grant.Create = EntityPartAccess.Deny;
                        }

                        return;
                    }
                    else if (mode == "Delete")
                    {
                        grant.Delete = access;
                        if (grant.Delete == EntityPartAccess.Allow)
                            grant.Read = EntityPartAccess.Allow;

                        return;
                    }
                    else if (mode == "Write")
                    {
                        grant.Write = access;
                        if (grant.Write == EntityPartAccess.Allow)
                            grant.Read = EntityPartAccess.Allow;

                        return;
                    }
                    else if (mode == "Create")
                    {
                        grant.Create = access;
                        if (grant.Create == EntityPartAccess.Allow)
                            grant.Read = EntityPartAccess.Allow;

                        return;
                    }
                    break;
            }
        }

        /// <summary>
        /// Adds inline background styles to the second and third list items, so each list needs at
        /// least three items.
        /// </summary>
        private void OnFieldSelected(object sender, ControlEventArgs e)
        {
            EnumDropDownList list = (EnumDropDownList)e.Control;
            list.Items[1].Attributes.Add("style", "background-color:#5ABD5F;");
            list.Items[2].Attributes.Add("style", "background-color:#E0572A;");
        }

        [DefaultValue(false)]
        public bool ReadOnly
        {
            get
            {
                object v = this.ViewState["ReadOnly"];
                return (v != null && (bool)v);
            }
            set { this.ViewState["ReadOnly"] = value; }
        }

        /// <summary>
        /// A read-only dialog hides the OK button.
        /// </summary>
        protected override void OnInitDialog(DialogMaster master)
        {
            base.OnInitDialog(master);
            this._master = master;

            if (this.ReadOnly)
                master.OkButton.Visible = false;
        }

        protected override bool OnChangeTitle(string title, out string newTitle)
        {
            newTitle = SR.GetString("rightsManagement", this.EntityPart.Title);
            return true;
        }

        protected override void OnPreRender(EventArgs e)
        {
            // A read-only dialog disables the anonymous checkbox.
            if (this.ReadOnly)
                this._anonymous.Enabled = false;

            base.OnPreRender(e);
        }

        /// <summary>
        /// A part with no authorization object counts as anonymous.
        /// </summary>
        private bool IsAnonymous
        {
            get { return this.EntityPart.EntityPartAuthorization == null || this.EntityPart.EntityPartAuthorization.IsAnonymous; }
        }

        protected override void CreateControlHierarchy(bool useDataSource)
        {
            base.CreateControlHierarchy(useDataSource);

            // The checkbox shows the saved anonymous state before the grid is bound from
            // GetDataSource.
            this._anonymous.Checked = this.IsAnonymous;

            this.Controls.Add(new LiteralControl("<br/>"));
            this.Controls.Add(this._anonymous);
            this.Controls.Add(new LiteralControl("<br/><br/>"));

            this.AddGridColumns();
            this.Controls.Add(this._grid);

            IEnumerable<EntityPartRoleAccess> dataSource = EntityPartAuthorization.GetDataSource(this.EntityPart);
            foreach (var d in dataSource)
            {
            }

            this._grid.DataSource = dataSource;

            this._grid.DataBind();
        }

        /// <summary>
        /// An unticked box creates an authorization if needed and clears IsAnonymous; a ticked box
        /// sets IsAnonymous only on an existing one, since a missing one already counts as
        /// anonymous. The change map, still null when nothing changed, is then merged in.
        /// </summary>
        protected override void SaveWebPart(WebPart wp)
        {
            EntityPart part = wp as EntityPart;

            if (part == null)
                return;

            if (!this._anonymous.Checked)
            {
                if (part.EntityPartAuthorization == null)
                    part.EntityPartAuthorization = new EntityPartAuthorization();

                part.EntityPartAuthorization.IsAnonymous = false;
            }
            else if (part.EntityPartAuthorization != null)
                part.EntityPartAuthorization.IsAnonymous = true;

            part.EntityPartAuthorization = EntityPartAuthorization.Merge(part.EntityPartAuthorization, this._changes);

            // Roles no longer known are dropped after merging.
            if (part.EntityPartAuthorization != null)
                part.EntityPartAuthorization.RemoveUnknownRoles();
        }
    }
}
