/*
 * Provides two grid column field types whose bound column is named by DataField, kept in
 * ViewState. FreeFormField places a FreeForm control in each data cell. PasswordField places a
 * password TextBox filled on data binding, or a read-only label showing only ReplacementString.
 * Each InitializeCell adds the control and hooks the cell's DataBinding event, and the handler
 * finds the control at index 0 and evaluates DataField on the row's data item. CreateField and
 * CopyProperties let the framework clone the field with its settings.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using GalreTo.Runtime.Web.UI.WebControls;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    public class FreeFormField : DataControlField
    {
        protected override DataControlField CreateField()
        {
            return new FreeFormField();
        }

        protected override void CopyProperties(DataControlField newField)
        {
            FreeFormField field = (FreeFormField)newField;
            field.DataField = this.DataField;
            base.CopyProperties(newField);
        }

        public override void InitializeCell(DataControlFieldCell cell, DataControlCellType cellType, DataControlRowState rowState, int rowIndex)
        {
            // With no DataField, no control is added and base.InitializeCell is skipped, so
            // header, footer and data cells all stay empty.
            if (string.IsNullOrEmpty(DataField))
                return;

            if (cellType == DataControlCellType.DataCell)
            {
                var freeForm = new FreeForm();
                cell.Controls.Add(freeForm);
                // Binding is deferred to the cell's DataBinding event, when the row's data item is
                // available.
                cell.DataBinding += OnDataBindField;
            }
            base.InitializeCell(cell, cellType, rowState, rowIndex);
        }

        protected virtual void OnDataBindField(object sender, EventArgs e)
        {
            // Get a reference to the FreeForm control
            TableCell cell = sender as TableCell;
            if (cell == null || cell.Controls.Count == 0)
                return;

            // Index 0 is the FreeForm added in InitializeCell; any other first control ends the
            // handler.
            FreeForm freeForm = cell.Controls[0] as FreeForm;
            if (freeForm == null)
                return;

            // Get the value
            object dataItem = DataBinder.GetDataItem(cell.NamingContainer);
            if (dataItem == null)
                return;

            object value = DataBinder.Eval(dataItem, DataField);
        }

        [DefaultValue("")]
        public virtual string DataField
        {
            get
            {
                object @field = ViewState["DataField"];
                if (@field != null)
                    return (string)@field;
                return string.Empty;
            }
            set
            {
                // Compares with the stored value so that an unchanged assignment does not call
                // OnFieldChanged. Storing null makes the getter return an empty string.
                if (!object.Equals(value, ViewState["DataField"]))
                {
                    ViewState["DataField"] = value;
                    this.OnFieldChanged();
                }
            }
        }
    }

    public class PasswordField : DataControlField
    {
        public PasswordField()
        {
            // Default mask shown in read-only mode; callers may replace it.
            ReplacementString = "********";
        }

        protected override DataControlField CreateField()
        {
            return new PasswordField();
        }

        protected override void CopyProperties(DataControlField newField)
        {
            PasswordField field = (PasswordField)newField;
            field.DataField = this.DataField;
            // ReplacementString and ReadOnly are plain auto-properties, not ViewState entries, so
            // they are copied explicitly here.
            field.ReplacementString = this.ReplacementString;
            field.ReadOnly = this.ReadOnly;
            base.CopyProperties(newField);
        }

        public override void InitializeCell(DataControlFieldCell cell, DataControlCellType cellType, DataControlRowState rowState, int rowIndex)
        {
            if (string.IsNullOrEmpty(DataField))
                return;

            if (cellType == DataControlCellType.DataCell)
            {
                // Editable mode shows a password TextBox filled during binding. Read-only mode
                // shows only the mask in a label without view state, so the bound value is never
                // written into the cell.
                if (!ReadOnly)
                {
                    TextBox tb = new TextBox();
                    tb.TextMode = TextBoxMode.Password;
                    cell.Controls.Add(tb);
                    cell.DataBinding += OnDataBindField;
                }
                else
                {
                    Label lbl = new Label();
                    lbl.EnableViewState = false;
                    lbl.Text = ReplacementString;
                    cell.Controls.Add(lbl);
                }
            }
            base.InitializeCell(cell, cellType, rowState, rowIndex);
        }

        protected virtual void OnDataBindField(object sender, EventArgs e)
        {
            // Get a reference to the TextBox control
            TableCell cell = sender as TableCell;
            if (cell == null || cell.Controls.Count == 0)
                return;

            TextBox textBox = cell.Controls[0] as TextBox;
            if (textBox == null)
                return;

            // Get the value
            object dataItem = DataBinder.GetDataItem(cell.NamingContainer);
            if (dataItem == null)
                return;

            object value = DataBinder.Eval(dataItem, DataField);
            // Converts the bound value to a string with ConvertUtilities.ChangeType before
            // assigning it to the TextBox.
            textBox.Text = ConvertUtilities.ChangeType<string>(value);
        }

        public string ReplacementString { get; set; }
        
        public bool ReadOnly { get; set; }

        [DefaultValue("")]
        public virtual string DataField
        {
            get
            {
                object @field = ViewState["DataField"];
                if (@field != null)
                    return (string)@field;
                return string.Empty;
            }
            set
            {
                if (!object.Equals(value, ViewState["DataField"]))
                {
                    ViewState["DataField"] = value;
                    this.OnFieldChanged();
                }
            }
        }
    }
}
