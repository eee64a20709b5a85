#region GalreTo Runtime

using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Security.Permissions;
using GalreTo.Runtime.Web.UI.WebControls;
using GalreTo.Runtime.Utilities;

#endregion

namespace GalreTo.Runtime.SharePoint.WebControls
{
    /// <summary>
    /// This field adapts EntityKey based fields to list controls.
    /// </summary>
    public abstract class EntityListControlField : DataControlField, IProjectObject
    {
        /// <summary>
        /// Occurs when the <see cref="ListControl.SelectedIndexChanged"/> fires.
        /// </summary>
        public event EventHandler<ControlEventArgs> SelectedIndexChanged;

        /// <summary>
        /// Occurs before the selected value or text is evaluated from the data item.
        /// </summary>
        public event EventHandler<ControlEventArgs> Selecting;

        /// <summary>
        /// Occurs after the selected value or text has been evaluated from the data item.
        /// </summary>
        public event EventHandler<ControlEventArgs> Selected;

        /// <summary>
        /// Occurs when the <see cref="ListControl"/> is being created and initialized.
        /// </summary>
        public event EventHandler<ControlEventArgs> Initializing;

        /// <summary>
        /// Occurs when the <see cref="ListControl"/> is bound.
        /// </summary>
        public event EventHandler<ControlEventArgs> DataBound;

        /// <summary>
        /// Occurs when the <see cref="ListControl"/> is being bound.
        /// </summary>
        public event EventHandler<ControlEventArgs> DataBinding;

        /// <summary>
        /// When overridden, gets the <see cref="GalreToProjectDescriptor"/> associated to this web control.
        /// </summary>
        public abstract GalreToProjectDescriptor Project
        {
            get;
        }

        /// <summary>
        /// When overridden, creates the list control associated to this field.
        /// </summary>
        /// <returns>The list control.</returns>
        protected abstract ListControl CreateListControl();

        #region AutoPostBack

        /// <summary>
        /// Indicate if the web control is automatically postbacked on value change.
        /// </summary>
        [DefaultValue(false)]
        public bool AutoPostBack
        {
            get
            {
                object obj = this.ViewState["AutoPostBack"];
                // An absent entry reads as false, matching the declared default.
                return ((obj != null) && ((bool)obj));
            }
            set
            {
                this.ViewState["AutoPostBack"] = value;
            }
        }

        #endregion

        #region AllowDetach

        /// <summary>
        /// Gets or sets a value indicating whether the control should allow user to emphasize the Detached value of the list if available.
        /// </summary>
        [DefaultValue(true)]
        public bool AllowDetach
        {
            get
            {
                object allowDetach = this.ViewState["AllowDetach"];
                // An absent entry reads as true, so detaching is allowed until set otherwise.
                return allowDetach == null || (bool)allowDetach;
            }
            set
            {
                // Setting the value already stored raises no field change, so the grid is not
                // rebuilt for nothing.
                if (!object.Equals(value, this.ViewState["AllowDetach"]))
                {
                    this.ViewState["AllowDetach"] = value;
                    this.OnFieldChanged();
                }
            }
        }

        #endregion

        #region DetachedName

        /// <summary>
        /// Gets or sets a detached value name for the control for the detach option.
        /// </summary>
        [DefaultValue("")]
        public string DetachedName
        {
            get
            {
                object detachedName = this.ViewState["DetachedName"];
                return (detachedName != null) ? ((string)detachedName) : null;
            }
            set
            {
                if (!object.Equals(value, this.ViewState["DetachedName"]))
                {
                    this.ViewState["DetachedName"] = value;
                    this.OnFieldChanged();
                }
            }
        }

        #endregion

        #region EntityTypeName

        /// <summary>
        /// Gets or sets the qualified type name of the GalreTo Entities entity.
        /// </summary>
        [DefaultValue("")]
        public string EntityTypeName
        {
            get
            {
                object entityTypeName = this.ViewState["EntityTypeName"];
                return (entityTypeName != null) ? ((string)entityTypeName) : null;
            }
            set
            {
                if (!object.Equals(value, this.ViewState["EntityTypeName"]))
                {
                    this.ViewState["EntityTypeName"] = value;
                    this.OnFieldChanged();
                }
            }
        }

        #endregion

        #region ChoiceMethodName

        /// <summary>
        /// Gets or sets the name of the choice method for the control.
        /// </summary>
        [DefaultValue("")]
        public string ChoiceMethodName
        {
            get
            {
                object choiceMethodName = this.ViewState["ChoiceMethodName"];
                return (choiceMethodName != null) ? ((string)choiceMethodName) : null;
            }
            set
            {
                if (!object.Equals(value, this.ViewState["ChoiceMethodName"]))
                {
                    this.ViewState["ChoiceMethodName"] = value;
                    this.OnFieldChanged();
                }
            }
        }

        #endregion

        #region DataTextField

        /// <summary>
        /// Gets or sets the field of the data source that provides the text content of the list items.
        /// </summary>
        [DefaultValue("")]
        public string DataTextField
        {
            get
            {
                object dataTextField = this.ViewState["DataTextField"];
                return (dataTextField != null) ? ((string)dataTextField) : null;
            }
            set
            {
                if (!object.Equals(value, this.ViewState["DataTextField"]))
                {
                    this.ViewState["DataTextField"] = value;
                    this.OnFieldChanged();
                }
            }
        }

        #endregion

        #region DataTextFormatField/DataNameFormatField

        /// <summary>
        /// Gets or sets the display format for the list control value. For example, the number '{0:dd-MM-yyyy}' could be formatted as a date '07-10-2008' with the format string.
        /// </summary>
        [DefaultValue("")]
        public string DataTextFormatField
        {
            get
            {
                object dataTextFormatField = this.ViewState["DataTextFormatField"];
                return (dataTextFormatField != null) ? ((string)dataTextFormatField) : null;
            }
            set
            {
                if (!object.Equals(value, this.ViewState["DataTextFormatField"]))
                {
                    this.ViewState["DataTextFormatField"] = value;
                    this.OnFieldChanged();
                }
            }
        }

        #endregion

        #region DataSelectedValueField

        /// <summary>
        /// Gets or sets the data field corresponding to the item which will be selected based on evaluation.
        /// </summary>
        [DefaultValue("")]
        public string DataSelectedValueField
        {
            get
            {
                object dataSelectedValueField = this.ViewState["DataSelectedValueField"];
                return (dataSelectedValueField != null) ? ((string)dataSelectedValueField) : null;
            }
            set
            {
                if (!object.Equals(value, this.ViewState["DataSelectedValueField"]))
                {
                    this.ViewState["DataSelectedValueField"] = value;
                    this.OnFieldChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the data format field corresponding to the item which will be selected based on evaluation.
        /// </summary>
        [DefaultValue("")]
        public string DataSelectedValueFormatField
        {
            get
            {
                object dataSelectedValueFormatField = this.ViewState["DataSelectedValueFormatField"];
                return (dataSelectedValueFormatField != null) ? ((string)dataSelectedValueFormatField) : null;
            }
            set
            {
                if (!object.Equals(value, this.ViewState["DataSelectedValueFormatField"]))
                {
                    this.ViewState["DataSelectedValueFormatField"] = value;
                    this.OnFieldChanged();
                }
            }
        }

        #endregion

        /// <summary>
        /// The grid clones fields through CreateField and then this copy; a new ViewState-backed
        /// property must be added here or clones lose it.
        /// </summary>
        protected override void CopyProperties(DataControlField newField)
        {
            EntityListControlField field = (EntityListControlField)newField;

            field.EntityTypeName = this.EntityTypeName;
            field.ChoiceMethodName = this.ChoiceMethodName;
            field.AllowDetach = this.AllowDetach;
            field.AutoPostBack = this.AutoPostBack;
            field.DataSelectedValueField = this.DataSelectedValueField;
            field.DataSelectedValueFormatField = this.DataSelectedValueFormatField;
            field.DataTextField = this.DataTextField;
            field.DataTextFormatField = this.DataTextFormatField;
            field.DetachedName = this.DetachedName;
            // The base call copies the DataControlField properties such as header text and
            // visibility.
            base.CopyProperties(newField);
        }

        public override void InitializeCell(DataControlFieldCell cell, DataControlCellType cellType, DataControlRowState rowState, int rowIndex)
        {
            base.InitializeCell(cell, cellType, rowState, rowIndex);
            // Header, footer and empty cells get only what the base class gives them.
            if (cellType == DataControlCellType.DataCell)
            {
                // Row state is a flag set, so an alternating row in edit mode still matches this
                // test.
                if ((rowState & DataControlRowState.Edit) == DataControlRowState.Edit ||
                    (rowState & DataControlRowState.Insert) == DataControlRowState.Insert)
                {
                    ListControl list = this.CreateListControl();

                    // The entity settings are handed on only to lists that implement
                    // IEntityListControl; other list controls receive just AutoPostBack and the
                    // handlers.
                    IEntityListControl entityList = list as IEntityListControl;
                    if (entityList != null)
                    {
                        entityList.EntityTypeName = this.EntityTypeName;
                        entityList.ChoiceMethodName = this.ChoiceMethodName;
                        entityList.AllowDetach = this.AllowDetach;
                        entityList.DetachedName = this.DetachedName;
                    }

                    list.AutoPostBack = this.AutoPostBack;
                    list.DataBinding += new EventHandler(OnControlDataBinding);
                    list.DataBound += new EventHandler(OnControlDataBound);
                    list.SelectedIndexChanged += new EventHandler(OnControlSelectedIndexChanged);
                    // Subscribers see the new control before it joins the cell, so they can still
                    // change its settings.
                    this.OnInitializing(this, new ControlEventArgs(list, null));
                    cell.Controls.Add(list);
                }
                else
                {
                    Label label = new Label();
                    // The label text is set again on every data binding, so keeping it in view
                    // state would only grow the page.
                    label.EnableViewState = false;
                    this.OnInitializing(this, new ControlEventArgs(label, null));
                    cell.Controls.Add(label);
                }

                // when the cell is data-bound, the data is 
                // extracted from the datasource and copied into
                // the label
                cell.DataBinding += new EventHandler(OnDataBindField);
            }
        }

        protected virtual void OnControlDataBinding(object sender, EventArgs e)
        {
            this.OnDataBinding(this, new ControlEventArgs(sender as Control, null));
        }

        /// <summary>
        /// Runs after the list has loaded its items, so the selected value can be matched against
        /// them.
        /// </summary>
        protected virtual void OnControlDataBound(object sender, EventArgs e)
        {
            this.OnDataBound(this, new ControlEventArgs(sender as Control, null));
            ListControl control = (ListControl)sender;

            // extract the value from the data source
            string key = this.DataSelectedValueField;
            if (string.IsNullOrEmpty(key))
            {
                key = "EntityKey";
            }
            string formatKey = this.DataSelectedValueFormatField;
            if (string.IsNullOrEmpty(formatKey))
            {
                formatKey = "{0}";
            }

            object dataItem = DataBinder.GetDataItem(((Control)sender).NamingContainer);
            // With no data item on the row's naming container, the current selection is left as
            // is.
            if (dataItem == null)
            {
                return;
            }

            this.OnSelecting(this, new ControlEventArgs(control, dataItem));
            // Evaluate gets an empty string as default when the field is missing, and the result
            // is selected only when it equals an item value already in the list.
            string selectedValue = ConvertUtilities.Evaluate(dataItem, key, "", formatKey);
            if (control.Items.FindByValue(selectedValue) != null)
            {
                control.SelectedValue = selectedValue;
            }
            this.OnSelected(this, new ControlEventArgs(control, dataItem));
        }

        protected virtual void OnDataBound(object sender, ControlEventArgs e)
        {
            if (this.DataBound != null)
            {
                this.DataBound(sender, e);
            }
        }

        protected virtual void OnDataBinding(object sender, ControlEventArgs e)
        {
            if (this.DataBinding != null)
            {
                this.DataBinding(sender, e);
            }
        }

        protected virtual void OnInitializing(object sender, ControlEventArgs e)
        {
            if (this.Initializing != null)
            {
                this.Initializing(sender, e);
            }
        }

        protected virtual void OnControlSelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.SelectedIndexChanged != null)
            {
                // Subscribers receive this field as the sender; the list control that changed is
                // in the event arguments.
                this.SelectedIndexChanged(this, new ControlEventArgs(sender as Control, null));
            }
        }

        protected virtual void OnSelecting(object sender, ControlEventArgs e)
        {
            if (this.Selecting != null)
            {
                this.Selecting(sender, e);
            }
        }

        protected virtual void OnSelected(object sender, ControlEventArgs e)
        {
            if (this.Selected != null)
            {
                this.Selected(sender, e);
            }
        }

        /// <summary>
        /// Binds the value of a data field to the text of a <see cref="Label"/> within the direct child controls of a <see cref="DataControlFieldCell"/> object.
        /// </summary>
        protected virtual void OnDataBindField(object sender, EventArgs e)
        {
            TableCell cell = sender as TableCell;
            // A cell with no child controls has nothing to fill.
            if (cell == null || cell.Controls.Count == 0)
            {
                return;
            }

            object dataItem = DataBinder.GetDataItem(((Control)sender).NamingContainer);
            if (dataItem == null)
            {
                return;
            }

            // Only a Label in the first slot is filled here; in edit and insert rows the first
            // control is the list, which gets its value in OnControlDataBound.
            Label label = cell.Controls[0] as Label;
            if (label != null)
            {
                string key = this.DataTextField;
                if (string.IsNullOrEmpty(key))
                {
                    // With no text field set, EntityDisplayName is shown; the format defaults to
                    // "{0}", so the value is written as it is.
                    key = "EntityDisplayName";
                }
                string formatKey = this.DataTextFormatField;
                if (string.IsNullOrEmpty(formatKey))
                {
                    formatKey = "{0}";
                }

                // Selecting and Selected fire for the label as well, with the row's data item in
                // the arguments.
                this.OnSelecting(this, new ControlEventArgs(label, dataItem));
                label.Text = ConvertUtilities.Evaluate(dataItem, key, typeof(string), "", null, formatKey);
                this.OnSelected(this, new ControlEventArgs(label, dataItem));
            }
        }
    }
}
