/*
 * Adds a data-bound client onclick script to the buttons of a grid button column. InitializeCell
 * subscribes each data cell to its DataBinding event, and the handler builds the script from the
 * row's data item and sets it on the cell's buttons.
 */
using System;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    /// <summary>
    /// A button column whose buttons run a client script: <see cref="DataOnClientClickFormatString"/> filled with the
    /// row's <see cref="DataOnClientClickField"/> value.
    /// </summary>
    public class ClientClickButtonField : ButtonField
    {
        public string DataOnClientClickField { get; set; }

        public string DataOnClientClickFormatString { get; set; }

        public override void InitializeCell(DataControlFieldCell cell, DataControlCellType cellType, DataControlRowState rowState, int rowIndex)
        {
            base.InitializeCell(cell, cellType, rowState, rowIndex);
            // Header and footer cells, and columns with no data field set, keep the plain button
            // behavior.
            if (cellType == DataControlCellType.DataCell && !string.IsNullOrEmpty(DataOnClientClickField))
            {
                cell.DataBinding += OnDataBindField;
            }
        }

        private void OnDataBindField(object sender, EventArgs e)
        {
            DataControlFieldCell cell = (DataControlFieldCell)sender;
            // The cell's naming container supplies the row's data item, and the value of
            // DataOnClientClickField is read from it.
            object value = DataBinder.Eval(DataBinder.GetDataItem(cell.NamingContainer), DataOnClientClickField);
            // Without a format string the script is just the value's text. With "open({0});" and a
            // value of 42 it is "open(42);".
            string script = string.IsNullOrEmpty(DataOnClientClickFormatString) ? string.Format(CultureInfo.InvariantCulture, "{0}", value) : string.Format(CultureInfo.InvariantCulture, DataOnClientClickFormatString, value);
            foreach (Control control in cell.Controls)
            {
                IButtonControl button = control as IButtonControl;
                WebControl webControl = control as WebControl;
                // Only controls that are both buttons and WebControls have an Attributes
                // collection that can take the script.
                if (button != null && webControl != null)
                {
                    webControl.Attributes["onclick"] = script;
                }
            }
        }

        protected override DataControlField CreateField()
        {
            return new ClientClickButtonField();
        }

        protected override void CopyProperties(DataControlField newField)
        {
            // Grids clone their fields through CreateField and CopyProperties, so any property not
            // copied here would be lost on the clone.
            ClientClickButtonField field = (ClientClickButtonField)newField;
            field.DataOnClientClickField = DataOnClientClickField;
            field.DataOnClientClickFormatString = DataOnClientClickFormatString;
            base.CopyProperties(newField);
        }
    }
}
