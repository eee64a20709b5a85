namespace GalreTo.Runtime.SharePoint.WebControls
{
    using System;
    using System.Web.UI.WebControls;
    using System.ComponentModel;
    using GalreTo.Runtime.Utilities;
    /// <summary>
    /// Displays a list of strings in a selectable list box format as part of a System.Web.UI.WebControls.GridView control.
    /// </summary>
    public abstract class EntityListBoxField : EntityListControlField
	{
		protected override DataControlField CreateField()
		{
            // The clone comes from the project so the concrete field type is kept.
            return Project.CreateProjectObject<EntityListBoxField>();
		}

        protected override ListControl CreateListControl()
        {
            EntityListBox control = Project.CreateProjectObject<EntityListBox>();
            // Selection mode is copied when each cell is built, so a later change affects only
            // cells created after it.
            control.SelectionMode = this.SelectionMode;
            return control;
        }

        protected override void CopyProperties(DataControlField newField)
        {
            EntityListBoxField field = (EntityListBoxField)newField;
            // SelectionMode is copied before the base properties, because the base copy does not
            // know of it.
            field.SelectionMode = SelectionMode;
            base.CopyProperties(newField);
        }

        /// <summary>
        /// Gets or sets a value that specifies whether multiple items can be selected in the list box.
        /// </summary>
        [DefaultValue(ListSelectionMode.Single)]
        public ListSelectionMode SelectionMode
        {
            get
            {
                object mode = this.ViewState["SelectionMode"];
                // An absent entry gives Single, matching the declared default.
                return (mode == null) ? ListSelectionMode.Single : (ListSelectionMode)mode;
            }
            set
            {
                // Unlike the base field properties, this setter does not raise a field change.
                this.ViewState["SelectionMode"] = value;
            }
        }
    }
}
