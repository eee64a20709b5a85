/*
 * Implements a grid column that shows one data property as text. Edit and insert rows get a
 * SharePoint InputFormTextBox, other data rows get a Label, and the cell fills the control when it
 * data-binds. Initializing fires before the control joins the cell, and Selecting and Selected
 * fire around the value assignment. TextChanged relays the text box's own change event with this
 * field as the sender. All settings live in view state, and changing DataField or DataFormatString
 * notifies the owning control through OnFieldChanged.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Web.UI;
using System.Web.UI.WebControls;
using GalreTo.Runtime.BinaryServices;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    public class TextField : DataControlField
    {
        public event EventHandler<ControlEventArgs> Selecting;

        public event EventHandler<ControlEventArgs> Selected;

        public event EventHandler<ControlEventArgs> Initializing;

        public event EventHandler<ControlEventArgs> TextChanged;

        protected override DataControlField CreateField()
        {
            return new TextField();
        }

        protected override void CopyProperties(DataControlField newField)
        {
            // This copies the settings this class adds onto a clone made by CreateField, then lets
            // the base class copy its own settings.
            TextField field = (TextField)newField;
            field.AllowHyperlink = this.AllowHyperlink;
            field.DataField = this.DataField;
            field.DataFormatString = this.DataFormatString;
            field.RichText = this.RichText;
            field.ReadOnly = this.ReadOnly;
            field.RichTextMode = this.RichTextMode;
            field.TextMode = this.TextMode;
            base.CopyProperties(newField);
        }

        public override void InitializeCell(DataControlFieldCell cell, DataControlCellType cellType, DataControlRowState rowState, int rowIndex)
        {
            base.InitializeCell(cell, cellType, rowState, rowIndex);
            // The base class sets up the cell first. Without a DataField nothing more is added, so
            // the cell keeps only the base content.
            if (string.IsNullOrEmpty(DataField))
            {
                return;
            }
            
            // Only data cells receive a control; header and footer cells are left to the base
            // class.
            if (cellType == DataControlCellType.DataCell)
            {
                // Either flag in the row-state bit mask selects the editor, so a row in the
                // Alternate|Edit state still gets a text box.
                if ((rowState & DataControlRowState.Edit) == DataControlRowState.Edit || (rowState & DataControlRowState.Insert) == DataControlRowState.Insert)
                {
                    InputFormTextBox textBox = new InputFormTextBox();
                    textBox.RichText = RichText;
                    textBox.RichTextMode = RichTextMode;
                    textBox.AllowHyperlink = AllowHyperlink;
                    textBox.ReadOnly = ReadOnly;
                    textBox.TextMode = TextMode;
                    // Rich text overrides the TextMode and RichTextMode just copied and forces a
                    // 20-row multiline full-HTML editor. Password mode is exempt and keeps its
                    // masked box.
                    if (RichText && TextMode != TextBoxMode.Password)
                    {
                        textBox.TextMode = TextBoxMode.MultiLine;
                        textBox.RichTextMode = SPRichTextMode.FullHtml;
                        textBox.Rows = 20;
                    }
                    // An empty CssClass falls back to the "ms-long" class.
                    if (string.IsNullOrEmpty(CssClass))
                    {
                        textBox.CssClass = "ms-long";
                    }
                    else
                    {
                        textBox.CssClass = CssClass;
                    }
                    textBox.TextChanged += new EventHandler(OnTextBoxTextChanged);
                    // The control is raised to handlers before it is added to the cell, so they
                    // can still adjust it. The data item argument is null because no row data is
                    // bound yet.
                    OnInitializing(this, new ControlEventArgs(textBox, null));
                    cell.Controls.Add(textBox);
                }
                else
                {
                    Label label = new Label();
                    // View state is disabled for the label because its text is set again on every
                    // data bind.
                    label.EnableViewState = false;
                    OnInitializing(this, new ControlEventArgs(label, null));
                    cell.Controls.Add(label);
                }

                // The control's value is filled in later, when the cell binds, through
                // OnDataBindField.
                cell.DataBinding += new EventHandler(OnDataBindField);
            }
        }

        protected virtual void OnTextBoxTextChanged(object sender, EventArgs e)
        {
            // Here sender is the text box that changed; the relayed event's sender becomes this
            // field.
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

        protected virtual void OnDataBindField(object sender, EventArgs e)
        {
            TableCell cell = sender as TableCell;
            // A cell without controls, such as one skipped because DataField was empty, is left
            // untouched.
            if (cell == null || cell.Controls.Count == 0)
            {
                return;
            }

            // The data item is fetched from the row that is the cell's naming container. A null
            // item leaves the control's text unset.
            object dataItem = DataBinder.GetDataItem(cell.NamingContainer);
            if (dataItem == null)
            {
                return;
            }

            // The control added by InitializeCell is expected at index 0.
            Label label = cell.Controls[0] as Label;
            if (label != null)
            {
                OnSelecting(this, new ControlEventArgs(label, dataItem));
                string cellText = null;
                // Evaluate reads DataField from the data item as a string using DataFormatString.
                // A result that is not a string becomes null through the as cast, which leaves the
                // label empty.
                cellText = ConvertUtilities.Evaluate(dataItem, DataField, typeof(string), null, null, DataFormatString) as string;
                label.Text = cellText;
                OnSelected(this, new ControlEventArgs(label, dataItem));
                return;
            }

            // Any control at index 0 other than a Label or an InputFormTextBox is ignored.
            InputFormTextBox textBox = cell.Controls[0] as InputFormTextBox;
            if (textBox == null)
            {
                return;
            }

            OnSelecting(this, new ControlEventArgs(textBox, dataItem));
            textBox.Text = ConvertUtilities.Evaluate(dataItem, DataField, typeof(string), null, null, DataFormatString) as string;
            OnSelected(this, new ControlEventArgs(textBox, dataItem));
        }

        /// <summary>
        /// This and every property below read from view state and return their default when nothing
        /// is stored, so the values persist across postbacks.
        /// </summary>
        [DefaultValue("")]
        public string CssClass
        {
            get
            {
                object value = ViewState["CssClass"];
                if (value != null)
                {
                    return (string)value;
                }
                return string.Empty;
            }
            set
            {
                ViewState["CssClass"] = value;
            }
        }

        [DefaultValue(false)]
        public bool AllowHyperlink
        {
            get
            {
                object value = ViewState["AllowHyperlink"];
                return (value != null && (bool)value);
            }
            set
            {
                ViewState["AllowHyperlink"] = value;
            }
        }

        [DefaultValue(TextBoxMode.SingleLine)]
        public TextBoxMode TextMode
        {
            get
            {
                object value = ViewState["TextMode"];
                if (value != null)
                {
                    return (TextBoxMode)value;
                }
                return TextBoxMode.SingleLine;
            }
            set
            {
                ViewState["TextMode"] = value;
            }
        }

        [DefaultValue(SPRichTextMode.Compatible)]
        public SPRichTextMode RichTextMode
        {
            get
            {
                object value = ViewState["RichTextMode"];
                if (value != null)
                {
                    return (SPRichTextMode)value;
                }
                return SPRichTextMode.Compatible;
            }
            set
            {
                ViewState["RichTextMode"] = value;
            }
        }

        [DefaultValue(false)]
        public bool ReadOnly
        {
            get
            {
                object value = ViewState["ReadOnly"];
                return (value != null && (bool)value);
            }
            set
            {
                ViewState["ReadOnly"] = value;
            }
        }

        [DefaultValue(false)]
        public bool RichText
        {
            get
            {
                object value = ViewState["RichText"];
                return (value != null && (bool)value);
            }
            set
            {
                ViewState["RichText"] = value;
            }
        }

        [DefaultValue("")]
        public virtual string DataField
        {
            get
            {
                object value = ViewState["DataField"];
                if (value != null)
                {
                    return (string)value;
                }
                return string.Empty;
            }
            set
            {
                // OnFieldChanged is called only when the value actually changes, so assigning the
                // same value does not notify the owner again.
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
                object value = ViewState["DataFormatString"];
                if (value != null)
                {
                    return (string)value;
                }
                return string.Empty;
            }
            set
            {
                // As with DataField, only a real change to the format string notifies the owning
                // control.
                if (!object.Equals(value, ViewState["DataFormatString"]))
                {
                    ViewState["DataFormatString"] = value;
                    OnFieldChanged();
                }
            }
        }
    }
}
