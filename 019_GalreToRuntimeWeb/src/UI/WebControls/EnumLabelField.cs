using System;
using System.Collections.Generic;
using System.ComponentModel;
using GalreTo.Runtime.Utilities;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace GalreTo.Runtime.Web.UI.WebControls
{
    /// <summary>
    /// A <see cref="EnumLabel"/> field class.
    /// </summary>
    public class EnumLabelField : DataControlField
    {
        /// <summary>
        /// Gets or sets the decamelize options.
        /// </summary>
        /// <value>The decamelize options.</value>
        public ConvertUtilities.DecamelizeOptions DecamelizeOptions { get; set; }

        /// <summary>
        /// Gets or sets the culture mappings.
        /// </summary>
        /// <value>The culture mappings.</value>
        public string CultureMappings { get; set; }

        /// <summary>
        /// Gets a list of cultures used to determinate properly localized culture to display. If this list is empty or look-up fails, the <see cref="CultureMappings"/> property is used.
        /// </summary>
        /// <value>The culture mappings.</value>
        public EnumCultureCollection Cultures { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="EnumLabelField"/> class.
        /// </summary>
        public EnumLabelField()
        {
            // Cultures is never null, so CopyTo and the label copy can run unconditionally.
            Cultures = new EnumCultureCollection();
        }

        /// <summary>
        /// When overridden in a derived class, initializes a new instance of the <see cref="T:System.Web.UI.WebControls.DataControlField"/> class.
        /// </summary>
        /// <returns>A new instance of the <see cref="T:System.Web.UI.WebControls.DataControlField"/> class.</returns>
        protected override DataControlField CreateField()
        {
            return new EnumLabelField();
        }

        /// <summary>
        /// Copies the properties of this instance into the specified field.
        /// </summary>
        /// <param name="newField">A <see cref="T:System.Web.UI.WebControls.DataControlField"/> that represents the field to copy to.</param>
        protected override void CopyProperties(DataControlField newField)
        {
            // The cast relies on CreateField returning this type.
            EnumLabelField ddlf = (EnumLabelField)newField;
            ddlf.EnumTypeName = EnumTypeName;
            ddlf.DataValueField = DataValueField;
            ddlf.CultureMappings = CultureMappings;
            ddlf.SortExpression = SortExpression;
            ddlf.DecamelizeOptions = DecamelizeOptions;
            Cultures.CopyTo(ddlf.Cultures);
            base.CopyProperties(newField);
        }

        /// <summary>
        /// Initializes the specified cell for this field.
        /// </summary>
        /// <param name="cell">The <see cref="DataControlFieldCell"/> that represents the cell to be initialized.</param>
        /// <param name="cellType">One of the <see cref="DataControlCellType"/> values that specifies the type of cell. The valid values are <see cref="F:System.Web.UI.WebControls.DataControlCellType.DataCell"/>, <see cref="F:System.Web.UI.WebControls.DataControlCellType.Footer"/>, and <see cref="F:System.Web.UI.WebControls.DataControlCellType.Header"/>.</param>
        /// <param name="rowState">One of the <see cref="DataControlRowState"/> values that describes the state of the containing <see cref="GridViewRow"/>.</param>
        /// <param name="rowIndex">The zero-based index of the tabular row of the data control.</param>
        public override void InitializeCell(DataControlFieldCell cell, DataControlCellType cellType, DataControlRowState rowState, int rowIndex)
        {
            // Without an enum type name no label is created and base initialization is skipped.
            if (string.IsNullOrEmpty(EnumTypeName))
            {
                return;
            }

            if (cellType == DataControlCellType.DataCell)
            {
                // A new label is built for every data cell, with this field's settings copied in.
                EnumLabel lbl = new EnumLabel();
                lbl.EnumTypeName = EnumTypeName;
                lbl.CultureMappings = CultureMappings;
                lbl.DecamelizeOptions = DecamelizeOptions;
                // View state is off because the value is assigned on every data bind.
                lbl.EnableViewState = false;
                Cultures.CopyTo(lbl.Cultures);

                cell.Controls.Add(lbl);
                // Binding is handled at cell level so the value is read from the row's data item.
                cell.DataBinding += new EventHandler(OnDataBindField);
            }

            base.InitializeCell(cell, cellType, rowState, rowIndex);
        }

        /// <summary>
        /// Stops the propagation of the Databinding event through the control hierarchy, 
        /// and sets the value of the field in the original data source object.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">An <see cref="T:System.EventArgs"/> that contains event data.</param>
        protected virtual void OnDataBindField(object sender, EventArgs e)
        {
            TableCell cell = sender as TableCell;

            if (cell == null || cell.Controls.Count == 0)
            {
                return;
            }

            // The row, as naming container, supplies the data item.
            object data = DataBinder.GetDataItem(((Control)sender).NamingContainer);

            if (data == null)
            {
                return;
            }

            EnumLabel label = cell.Controls[0] as EnumLabel;

            if (label != null)
            {
                // "{0}" yields the member name, which EnumLabel converts back to the enum when
                // rendering.
                label.Value = DataBinder.Eval(data, this.DataValueField, "{0}");
            }
        }

        /// <summary>
        /// Gets or sets the name of the database field in the data source.
        /// </summary>
        /// <value>The value field.</value>
        [DefaultValue("")]
        public virtual string DataValueField
        {
            get
            {
                object o = ViewState["DataValueField"];

                if (o != null)
                {
                    return (string)o;
                }

                return string.Empty;
            }

            set
            {
                if (!object.Equals(value, ViewState["DataValueField"]))
                {
                    ViewState["DataValueField"] = value;
                    OnFieldChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="Enum"/> assembly qualified <see cref="Type"/> name.
        /// </summary>
        /// <value>The enum name.</value>
        [DefaultValue("")]
        public virtual string EnumTypeName
        {
            get
            {
                object o = ViewState["EnumTypeName"];

                if (o != null)
                {
                    return (string)o;
                }

                return string.Empty;
            }

            set
            {
                if (!object.Equals(value, ViewState["EnumTypeName"]))
                {
                    ViewState["EnumTypeName"] = value;
                    OnFieldChanged();
                }
            }
        }
    }
}
