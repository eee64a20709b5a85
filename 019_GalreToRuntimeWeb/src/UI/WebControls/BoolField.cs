using System;
using System.Web.UI;
using System.ComponentModel;
using System.Web.UI.WebControls;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime;
using GalreTo.Runtime.Web;
using System.Collections.Specialized;

namespace GalreTo.Runtime.Web.UI.WebControls
{
    /// <summary>
    /// A <see cref="DataControlField"/> control to check boolean values.
    /// </summary>
    public class BoolField : DataControlField
    {
        /// <summary>
        /// Creates an empty <see cref="BoolField"/> control.
        /// </summary>
        /// <returns>
        /// An empty <see cref="BoolField"/> control. 
        /// </returns>
        protected override DataControlField CreateField()
        {
            // CreateField and CopyProperties together let the framework clone this field. The
            // clone receives only the properties copied below plus those of the base class.
            return new BoolField();
        }

        /// <summary>
        /// Copies the properties of the current <see cref="BoolField"/> to the specified <see cref="BoolField"/> object.
        /// </summary>
        /// <param name="newField">The target <see cref="DataControlField"/>.</param>
        protected override void CopyProperties(DataControlField newField)
        {
            BoolField newBoolField;

            newBoolField = (BoolField)newField;
            newBoolField.DataField = this.DataField;
            newBoolField.BoolControlType = this.BoolControlType;
            newBoolField.TrueText = this.TrueText;
            newBoolField.UnspecifiedText = this.UnspecifiedText;
            newBoolField.FalseText = this.FalseText;
            newBoolField.Nullable = this.Nullable;
            newBoolField.ReadOnly = this.ReadOnly;
            // The base call copies the settings common to every DataControlField.
            base.CopyProperties(newField);
        }

        /// <summary>
        /// Returns the contents of a <see cref="DataControlFieldCell"/>. 
        /// </summary>
        /// <param name="dictionary">The <see cref="IOrderedDictionary"/> that represents a row of data.</param>
        /// <param name="cell">The <see cref="DataControlFieldCell"/> to read.</param>
        /// <param name="rowState">One of the <see cref="DataControlRowState"/> values that describes the state of the row.</param>
        /// <param name="includeReadOnly">A value indicating whether read-only fields should be included.</param>
        public override void ExtractValuesFromCell(IOrderedDictionary dictionary, DataControlFieldCell cell, DataControlRowState rowState, bool includeReadOnly)
        {
            // Cells without controls, such as header cells or cells of a field with no DataField,
            // leave the dictionary untouched.
            if (cell == null || cell.Controls.Count == 0)
                return;

            // This relies on the BoolControl being the first control in the cell, which is how
            // InitializeCell adds it.
            BoolControl boolControl = (cell.Controls[0] as BoolControl);
            if (boolControl == null)
                return;

            // A Nullable control may store null. A non-Nullable control stores a bool, and an
            // unspecified value becomes false.
            if (boolControl.Nullable)
                dictionary[DataField] = boolControl.Value;
            else if (boolControl.Value.HasValue)
                dictionary[DataField] = boolControl.Value.Value;
            else
                dictionary[DataField] = false;
        }

        /// <summary>
        /// Configures the specified <see cref="DataControlFieldCell"/>. 
        /// </summary>
        /// <param name="cell">The <see cref="DataControlFieldCell"/> to initialize.</param>
        /// <param name="cellType">One of the <see cref="DataControlCellType"/> values. </param>
        /// <param name="rowState">One of the <see cref="DataControlRowState"/> values.</param>
        /// <param name="rowIndex">The index of the row in the <see cref="GridView"/> (-1 if row index is not applicable).</param>
        public override void InitializeCell(DataControlFieldCell cell, DataControlCellType cellType, DataControlRowState rowState, int rowIndex)
        {
            // Without a DataField no control is created, and the cell gets only the base
            // initialization.
            if (String.IsNullOrEmpty(DataField))
                return;

            // Only data cells get a BoolControl. Header and footer cells are left to the base
            // class.
            if (cellType == DataControlCellType.DataCell)
            {
                // All settings must be copied before the control builds its inner control, because
                // it reads them only once.
                var control = new BoolControl();
                control.BoolControlType = this.BoolControlType;
                control.Nullable = Nullable;
                control.TrueText = TrueText;
                control.FalseText = FalseText;
                control.UnspecifiedText = UnspecifiedText;
                control.ReadOnly = ReadOnly;
                control.InitiallyTrue = InitiallyTrue;
                cell.Controls.Add(control);
                // The value is read at data-binding time, not now, because the row's data item is
                // not available yet.
                cell.DataBinding += OnDataBindField;
            }

            // The base initialization runs after the control is added, for every cell type.
            base.InitializeCell(cell, cellType, rowState, rowIndex);
        }

        /// <summary>
        /// Performs the actual data binding for the <see cref="BoolField"/> control.
        /// </summary>
        /// <param name="sender">A <see cref="TableCell"/> to which this <see cref="BoolField"/> control has been added.</param>
        /// <param name="e">The event arguments.</param>
        protected virtual void OnDataBindField(object sender, EventArgs e)
        {
            var cell = sender as TableCell;
            if (cell == null)
                return;

            if (cell.Controls.Count == 0)
                return;

            var boolControl = (cell.Controls[0] as BoolControl);
            if (boolControl == null)
                return;

            // Builds the inner control now, so Value below has a target. The instance is cached,
            // so the later CreateChildControls adds this same control rather than a new one.
            boolControl.CreateControl(true);
            
            // The data item belongs to the row, which is the naming container of the cell.
            object dataRow = DataBinder.GetDataItem(((Control)sender).NamingContainer);
            if (dataRow == null)
                return;

            object value = DataBinder.Eval(dataRow, DataField);

            // A null value or a value whose string form is empty is treated as unspecified. For a
            // CheckBox this leaves the state set by InitiallyTrue.
            if (value == null || String.IsNullOrEmpty(value.ToString()))
                boolControl.Value = null;
            else
                boolControl.Value = ConvertUtilities.ChangeType<bool>(value, false);
        }

        /// <summary>
        /// Gets or sets the <see cref="BoolControl"/> type.
        /// </summary>
        [DefaultValue(BoolControlType.CheckBox)]
        public virtual BoolControlType BoolControlType
        {
            get
            {
                object value = ViewState["BoolControlType"];
                if (value != null)
                    return (BoolControlType)value;

                return Web.UI.WebControls.BoolControlType.CheckBox;
            }
            set
            {
                // OnFieldChanged fires only when the stored value changes. A first assignment of
                // the default still fires, because an unset entry is null: for example, false
                // compared with null is not equal.
                if (!Object.Equals(value, ViewState["BoolControlType"]))
                {
                    ViewState["BoolControlType"] = value;
                    OnFieldChanged();
                }
            }
        }

		/// <summary>
		/// Gets or sets a value indicating whether the control is readonly.
		/// </summary>
		[DefaultValue(false)]
		public virtual bool ReadOnly
		{
			get
			{
				object value = ViewState["ReadOnly"];
				return (value != null && (bool)value);
			}
			set
			{
                if (!Object.Equals(value, ViewState["ReadOnly"]))
                {
                    ViewState["ReadOnly"] = value;
                    OnFieldChanged();
                }
			}
		}

        /// <summary>
        /// Gets or sets a value indicating whether the control is initially True.
        /// </summary>
        [DefaultValue(false)]
        public virtual bool InitiallyTrue
        {
            get
            {
                object value = ViewState["InitiallyTrue"];
                return (value != null && (bool)value);
            }
            set
            {
                if (!Object.Equals(value, ViewState["InitiallyTrue"]))
                {
                    ViewState["InitiallyTrue"] = value;
                    OnFieldChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the control accept null values.
        /// </summary>
        [DefaultValue(false)]
        public virtual bool Nullable
        {
            get
            {
                object value = ViewState["Nullable"];
                return (value != null && (bool)value);
            }
            set
            {
                if (!Object.Equals(value, ViewState["Nullable"]))
                {
                    ViewState["Nullable"] = value;
                    OnFieldChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the display value for a null value.
        /// </summary>
        [DefaultValue(BoolControl.DefaultUnspecifiedText)]
        public virtual string UnspecifiedText
        {
            get
            {
                object value = ViewState["UnspecifiedText"];
                if (value != null)
                    return (string)value;

                return BoolControl.DefaultUnspecifiedText;
            }
            set
            {
                if (!Object.Equals(value, ViewState["UnspecifiedText"]))
                {
                    ViewState["UnspecifiedText"] = value;
                    OnFieldChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the display value for a False value.
        /// </summary>
        [DefaultValue(BoolControl.DefaultFalseText)]
        public virtual string FalseText
        {
            get
            {
                object value = ViewState["FalseText"];
                if (value != null)
                    return (string)value;

                return BoolControl.DefaultFalseText;
            }
            set
            {
                if (!Object.Equals(value, ViewState["FalseText"]))
                {
                    ViewState["FalseText"] = value;
                    OnFieldChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the display value for a True value.
        /// </summary>
        [DefaultValue(BoolControl.DefaultTrueText)]
        public virtual string TrueText
        {
            get
            {
                object value = ViewState["TrueText"];
                if (value != null)
                    return (string)value;

                return BoolControl.DefaultTrueText;
            }
            set
            {
                if (!Object.Equals(value, ViewState["TrueText"]))
                {
                    ViewState["TrueText"] = value;
                    OnFieldChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of the data field that is bound to the <see cref="BoolControl"/> control in the <see cref="BoolField"/> control.
        /// </summary>
        /// <returns>The name of the data field that is bound to the <see cref="BoolControl"/> control in the <see cref="BoolField"/> control. The default is an empty string ("").</returns>
        [DefaultValue("")]
        public virtual string DataField
        {
            get
            {
                // An unset DataField reads as an empty string, which InitializeCell treats as "no
                // binding".
                object value = ViewState["DataField"];
                if (value != null)
                    return (string)value;
                else
                    return string.Empty;
            }
            set
            {
                if (!Object.Equals(value, ViewState["DataField"]))
                {
                    ViewState["DataField"] = value;
                    OnFieldChanged();
                }
            }
        }
    }
}
