/*
 * A data-bound column that shows a value as a label in read mode and as a NumericTextBox in edit
 * or insert mode. InitializeCell builds the cell's single control and hooks the cell's DataBinding
 * to OnDataBindField, which fills that control from the row's data item. ExtractValuesFromCell
 * later reads the control back into the values dictionary. Settings live in view state, are passed
 * to each new text box, and are carried into clones by CopyProperties.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.Web.UI.WebControls
{
    /// <summary>
    /// GalreTo Runtime web NumericTextField control.
    /// </summary>
    public class NumericTextField : DataControlField
    {
        /// <summary>
        /// Called by the base class when cloning the field; CopyProperties then fills the new
        /// instance.
        /// </summary>
        protected override DataControlField CreateField()
        {
            return new NumericTextField();
        }

        protected override void CopyProperties(DataControlField newField)
        {
            // Copies each setting this class adds; the base call copies the rest.
            NumericTextField field = (NumericTextField)newField;
            field.DataField = DataField;
            field.DataFormatString = DataFormatString;
            field.ReadOnly = ReadOnly;
            field.TargetTypeName = TargetTypeName;
            field.Format = Format;
            field.EditFormat = EditFormat;

            base.CopyProperties(newField);
        }

        public override void InitializeCell(DataControlFieldCell cell, DataControlCellType cellType, DataControlRowState rowState, int rowIndex)
        {
            base.InitializeCell(cell, cellType, rowState, rowIndex);

            // Without a DataField no control is created and DataBinding is not hooked, so
            // extraction later finds an empty cell and returns.
            if (string.IsNullOrEmpty(DataField))
            {
                return;
            }

            if (cellType == DataControlCellType.DataCell)
            {
                // Edit and insert rows get a NumericTextBox configured from the field; other data
                // rows get a label.
                if (((rowState & DataControlRowState.Edit) == DataControlRowState.Edit) || ((rowState & DataControlRowState.Insert) == DataControlRowState.Insert))
                {
                    NumericTextBox tb = new NumericTextBox();
                    tb.ReadOnly = this.ReadOnly;
                    tb.Format = Format;
                    // An unset EditFormat arrives as a stored empty string, so the box's getter
                    // returns it instead of deriving one from a currency Format.
                    tb.EditFormat = EditFormat;
                    // An unset TargetTypeName arrives as an empty string, which the box's
                    // Recompute treats as no type and replaces with an inferred one.
                    tb.TargetTypeName = TargetTypeName;
                    tb.TextChanged += OnTextBoxTextChanged;
                    // Initializing fires before the control joins the cell, so handlers can adjust
                    // it first.
                    OnInitializing(this, new ControlEventArgs(tb, null));
                    cell.Controls.Add(tb);
                }
                else
                {
                    Label l = new Label();
                    // View state keeps the label text across postbacks that do not bind again.
                    l.EnableViewState = true;
                    OnInitializing(this, new ControlEventArgs(l, null));
                    cell.Controls.Add(l);
                }

                // Either kind of control is filled by OnDataBindField when the cell binds.
                cell.DataBinding += OnDataBindField;
            }
        }

        protected virtual void OnTextBoxTextChanged(object sender, EventArgs e)
        {
            // Relays the box's TextChanged as this field's event, with the box as the control.
            OnTextChanged(this, new ControlEventArgs(sender as Control, null));
        }

        protected virtual void OnTextChanged(object sender, ControlEventArgs e)
        {
            if (TextChanged != null)
            {
                TextChanged(sender, e);
            }
        }

        protected virtual void OnSelecting(object sender, ControlEventArgs e)
        {
            if (Selecting != null)
            {
                Selecting(sender, e);
            }
        }

        protected virtual void OnSelected(object sender, ControlEventArgs e)
        {
            if (Selected != null)
            {
                Selected(sender, e);
            }
        }

        protected virtual void OnInitializing(object sender, ControlEventArgs e)
        {
            if (Initializing != null)
            {
                Initializing(sender, e);
            }
        }

        public override void ExtractValuesFromCell(IOrderedDictionary dictionary, DataControlFieldCell cell, DataControlRowState rowState, bool includeReadOnly)
        {
            base.ExtractValuesFromCell(dictionary, cell, rowState, includeReadOnly);

            if (cell == null || cell.Controls.Count == 0 || dictionary == null)
            {
                return;
            }

            // Only the cell's first control is read: a label's text is stored as is.
            Label label = cell.Controls[0] as Label;
            if (label != null)
            {
                dictionary[DataField] = label.Text;
                return;
            }

            NumericTextBox textBox = cell.Controls[0] as NumericTextBox;
            if (textBox != null)
            {
                try
                {
                    // The box's typed Value is stored; if reading it throws for any reason, the
                    // raw Text is stored instead.
                    dictionary[DataField] = textBox.Value;
                }
                catch // parse exceptions and others
                {
                    dictionary[DataField] = textBox.Text;
                }
            }
        }

        protected virtual void OnDataBindField(object sender, EventArgs e)
        {
            TableCell cell = sender as TableCell;
            if (cell == null || cell.Controls.Count == 0)
            {
                return;
            }

            // The data item comes from the cell's naming container; a null item leaves the control
            // unchanged.
            object fieldValue = DataBinder.GetDataItem(((Control)sender).NamingContainer);
            if (fieldValue == null)
            {
                return;
            }

            Label label = cell.Controls[0] as Label;
            if (label != null)
            {
                OnSelecting(this, new ControlEventArgs(label, fieldValue));
                // Both controls get the DataField value as a string formatted with
                // DataFormatString, not with the box's Format or EditFormat; Selecting and
                // Selected bracket the assignment.
                label.Text = ConvertUtilities.Evaluate(fieldValue, DataField, typeof(string), null, null, DataFormatString);
                OnSelected(this, new ControlEventArgs(label, fieldValue));
                return;
            }

            NumericTextBox textBox = cell.Controls[0] as NumericTextBox;
            if (textBox == null)
            {
                return;
            }

            OnSelecting(this, new ControlEventArgs(textBox, fieldValue));
            textBox.Text = ConvertUtilities.Evaluate(fieldValue, DataField, typeof(string), null, null, DataFormatString);
            OnSelected(this, new ControlEventArgs(textBox, fieldValue));
        }

        public event EventHandler<ControlEventArgs> Selecting;

        public event EventHandler<ControlEventArgs> Selected;

        public event EventHandler<ControlEventArgs> Initializing;

        public event EventHandler<ControlEventArgs> TextChanged;

        /// <summary>
        /// Unset field settings read as false or empty. Any change calls OnFieldChanged so the
        /// owning control is notified.
        /// </summary>
        [DefaultValue(false)]
        public bool ReadOnly
        {
            get
            {
                object result = ViewState["ReadOnly"];
                return result != null && (bool)result;
            }
            set
            {
                if (!object.Equals(value, ViewState["ReadOnly"]))
                {
                    ViewState["ReadOnly"] = value;
                    OnFieldChanged();
                }
            }
        }

        [DefaultValue("")]
        public virtual string TargetTypeName
        {
            get
            {
                object result = ViewState["TargetTypeName"];
                if (result != null)
                {
                    return (string)result;
                }
                return string.Empty;
            }
            set
            {
                if (!object.Equals(value, ViewState["TargetTypeName"]))
                {
                    ViewState["TargetTypeName"] = value;
                    OnFieldChanged();
                }
            }
        }

        [DefaultValue("")]
        public virtual string DataField
        {
            get
            {
                object result = ViewState["DataField"];
                if (result != null)
                {
                    return (string)result;
                }
                return string.Empty;
            }
            set
            {
                if (!object.Equals(value, ViewState["DataField"]))
                {
                    ViewState["DataField"] = value;
                    OnFieldChanged();
                }
            }
        }

        [DefaultValue("")]
        public virtual string DataFormatString
        {
            get
            {
                object result = ViewState["DataFormatString"];
                if (result != null)
                {
                    return (string)result;
                }
                return string.Empty;
            }
            set
            {
                if (!object.Equals(value, ViewState["DataFormatString"]))
                {
                    ViewState["DataFormatString"] = value;
                    OnFieldChanged();
                }
            }
        }

        [DefaultValue("")]
        public virtual string EditFormat
        {
            get
            {
                object result = ViewState["EditFormat"];
                if (result != null)
                {
                    return (string)result;
                }
                return string.Empty;
            }
            set
            {
                if (!object.Equals(value, ViewState["EditFormat"]))
                {
                    ViewState["EditFormat"] = value;
                    OnFieldChanged();
                }
            }
        }

        [DefaultValue("")]
        public virtual string Format
        {
            get
            {
                object result = ViewState["Format"];
                if (result != null)
                {
                    return (string)result;
                }
                return string.Empty;
            }
            set
            {
                if (!object.Equals(value, ViewState["Format"]))
                {
                    ViewState["Format"] = value;
                    OnFieldChanged();
                }
            }
        }
    }
}
