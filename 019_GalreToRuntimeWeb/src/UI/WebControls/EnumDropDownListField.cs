using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using GalreTo.Runtime.Utilities;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace GalreTo.Runtime.Web.UI.WebControls
{
    /// <summary>
    /// An <see cref="EnumDropDownList"/> field class.
    /// </summary>
    public class EnumDropDownListField : DataControlField
    {
        /// <summary>
        /// Gets or sets the decamelize options.
        /// </summary>
        /// <value>The decamelize options.</value>
        public ConvertUtilities.DecamelizeOptions DecamelizeOptions { get; set; }

        /// <summary>
        /// Gets a list of cultures used to determinate proper localized culture to display.
        /// </summary>
        /// <value>The cultures.</value>
        public EnumCultureCollection Cultures { get; private set; }

        /// <summary>
        /// If <see cref="Cultures"/> is not empty and look-up fails, this property
        /// is tested according to current UI culture to determinate the localized string to be displayed.
        /// Example "fr:None=Aucun, Mon domaine=mydomain".
        /// </summary>
        /// <value>The <see cref="GalreTo.Runtime.Web.UI.WebControls.EnumCultureCollection"/> list separated by the <c>,</c> (comma) charater.</value>
        /// <remarks>Be carfull that colon, comma and equal characters must not be part of the enumeration names.</remarks>
        public string CultureMappings { get; set; }

        /// <summary>
        /// Indicates whether the dropdownlist will work or not.
        /// </summary>
        /// <value><c>true</c> if enabled</value>
        /// <remarks>When disabled it renders also updates <see cref="Label"/> as there is no data post when the page is submitted.</remarks>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets whether the field should be rendered as a DropDownList.
        /// </summary>
        /// <value><c>true</c> if the field must be rendered as a DropDownList.</value>
        public bool EditMode { get; set; }

        /// <summary>
        /// Occurs when the index changed in one of the <see cref="EnumDropDownList"/> field.
        /// </summary>
        public event EventHandler<ControlEventArgs> SelectedIndexChanged;

        /// <summary>
        /// Occurs when the field is initializing.
        /// </summary>
        /// <seealso cref="DataBinder.Eval"/>
        public event EventHandler<ControlEventArgs> Selecting;

        /// <summary>
        /// Occurs when the field is actually initialized.
        /// </summary>
        public event EventHandler<ControlEventArgs> Selected;

        /// <summary>
        /// Occurs when the cells are initializing.
        /// </summary>
        public event EventHandler<ControlEventArgs> Initializing;

        /// <summary>
        /// Occurs when the field is being bound to its underlying data sources.
        /// </summary>
        public event EventHandler<ControlEventArgs> DataBound;

        /// <summary>
        /// Occurs when the field is binding to its underlying data sources.
        /// </summary>
        public event EventHandler<ControlEventArgs> DataBinding;

        /// <summary>
        /// Initializes a new instance of the <see cref="EnumDropDownListField"/> class.
        /// </summary>
        public EnumDropDownListField()
        {
            // Enabled defaults to true, so a field declared without the attribute renders an
            // editable list.
            Enabled = true;
            Cultures = new EnumCultureCollection();
        }

        /// <summary>
        /// When overridden in a derived class, initializes a new instance of the <see cref="T:System.Web.UI.WebControls.DataControlField"/> class.
        /// </summary>
        /// <returns>A new instance of the <see cref="T:System.Web.UI.WebControls.DataControlField"/> class.</returns>
        protected override DataControlField CreateField()
        {
            return new EnumDropDownListField();
        }

        /// <summary>
        /// Copies the properties of this instance into the specified field.
        /// </summary>
        /// <param name="newField">A <see cref="T:System.Web.UI.WebControls.DataControlField"/> that represents the field to copy to.</param>
        protected override void CopyProperties(DataControlField newField)
        {
            // The cast relies on newField coming from CreateField, which always returns this type.
            // The base copy runs last so the inherited properties are copied too.
            EnumDropDownListField ddlf = (EnumDropDownListField)newField;
            ddlf.AutoPostBack = AutoPostBack;
            ddlf.EnumTypeName = EnumTypeName;
            ddlf.DecamelizeOptions = DecamelizeOptions;
            ddlf.CultureMappings = CultureMappings;
            ddlf.Enabled = Enabled;
            ddlf.DataValueField = DataValueField;
            ddlf.EditMode = EditMode;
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
            // Without an enum type name the cell gets no control, and base initialization is
            // skipped as well, so header and footer cells stay empty too.
            if (string.IsNullOrEmpty(EnumTypeName))
            {
                return;
            }

            if (cellType == DataControlCellType.DataCell)
            {
                // Edit or insert rows get a drop-down list, and EditMode forces one on every data
                // row. All other rows get a plain Label.
                if ((rowState & DataControlRowState.Edit) == DataControlRowState.Edit || (rowState & DataControlRowState.Insert) == DataControlRowState.Insert || EditMode)
                {
                    EnumDropDownList ddl = new EnumDropDownList();
                    ddl.EnumTypeName = EnumTypeName;
                    ddl.AutoPostBack = AutoPostBack;
                    ddl.SortExpression = SortExpression;
                    ddl.DecamelizeOptions = DecamelizeOptions;
                    ddl.CultureMappings = CultureMappings;
                    ddl.Enabled = Enabled;
                    // The list's own events are re-raised by this field, with the list carried in
                    // the event arguments, so page code can subscribe once per column.
                    ddl.DataBinding += new EventHandler(OnControlDataBinding);
                    ddl.DataBound += new EventHandler(OnControlDataBound);
                    Cultures.CopyTo(ddl.Cultures);
                    ddl.SelectedIndexChanged += new EventHandler(OnControlSelectedIndexChanged);
                    // Initializing runs before the control joins the cell, so handlers can adjust
                    // it before it catches up with the page lifecycle.
                    OnInitializing(this, new ControlEventArgs(ddl, null));
                    cell.Controls.Add(ddl);
                }
                else
                {
                    Label lbl = new Label();
                    // View state keeps the label text across postbacks that do not bind again.
                    lbl.EnableViewState = true;
                    OnInitializing(this, new ControlEventArgs(lbl, null));
                    cell.Controls.Add(lbl);
                }

                // Binding is handled at cell level so the value can be read from the data item of
                // the containing row.
                cell.DataBinding += new EventHandler(OnDataBindField);
            }

            base.InitializeCell(cell, cellType, rowState, rowIndex);
        }

        /// <summary>
        /// Raises the control <see cref="DataBinding"/> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">An <see cref="ControlEventArgs"/> that contains the event data.</param>
        protected virtual void OnControlDataBinding(object sender, EventArgs e)
        {
            // If the sender is not a Control, the event arguments carry null.
            OnDataBinding(this, new ControlEventArgs(sender as Control, null));
        }

        /// <summary>
        /// Raises the control <see cref="DataBound"/> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">An <see cref="ControlEventArgs"/> that contains the event data.</param>
        protected virtual void OnControlDataBound(object sender, EventArgs e)
        {
            OnDataBound(this, new ControlEventArgs(sender as Control, null));
        }

        /// <summary>
        /// Raises the <see cref="DataBound"/> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">An <see cref="ControlEventArgs"/> that contains the event data.</param>
        protected virtual void OnDataBound(object sender, ControlEventArgs e)
        {
            if (DataBound != null)
            {
                DataBound(sender, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="DataBinding"/> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">An <see cref="ControlEventArgs"/> that contains the event data.</param>
        protected virtual void OnDataBinding(object sender, ControlEventArgs e)
        {
            if (DataBinding != null)
            {
                DataBinding(sender, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="Initializing"/> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">An <see cref="ControlEventArgs"/> that contains the event data.</param>
        protected virtual void OnInitializing(object sender, ControlEventArgs e)
        {
            if (Initializing != null)
            {
                Initializing(sender, e);
            }
        }

        /// <summary>
        /// Raises the control <see cref="SelectedIndexChanged"/> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">An <see cref="ControlEventArgs"/> that contains the event data.</param>
        protected virtual void OnControlSelectedIndexChanged(object sender, EventArgs e)
        {
            if (SelectedIndexChanged != null)
            {
                // Only the control is passed. The data item is left null.
                SelectedIndexChanged(this, new ControlEventArgs(sender as Control, null)); // we don't care about actual data
            }
        }

        /// <summary>
        /// Raises the <see cref="Selecting"/> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">An <see cref="ControlEventArgs"/> that contains the event data.</param>
        protected virtual void OnSelecting(object sender, ControlEventArgs e)
        {
            if (Selecting != null)
            {
                Selecting(sender, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="Selected"/> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">An <see cref="ControlEventArgs"/> that contains the event data.</param>
        protected virtual void OnSelected(object sender, ControlEventArgs e)
        {
            if (Selected != null)
            {
                Selected(sender, e);
            }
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

            // Any cell other than one filled by InitializeCell is ignored; the first child control
            // is the one to bind.
            if (cell == null || cell.Controls.Count == 0)
            {
                return;
            }

            // The naming container is the row, and its data item supplies the field value.
            object data = DataBinder.GetDataItem(((Control)sender).NamingContainer);

            // With no current data item, for example in an empty insert row, nothing is bound.
            if (data == null)
            {
                return;
            }

            Label lbl = cell.Controls[0] as Label;

            if (lbl != null)
            {
                // The "{0}" format turns an enum value into its member name, for example "Green"
                // rather than 2.
                string s = DataBinder.Eval(data, this.DataValueField, "{0}");

                // Only the Cultures collection is searched here, for the current UI culture.
                // CultureMappings is not merged on this path.
                if (Cultures.Count > 0)
                {
                    EnumCulture culture = Cultures.Find(Thread.CurrentThread.CurrentUICulture);

                    if (culture != null)
                    {
                        s = culture.MapName(s);
                    }
                }
                // Selecting is raised before the text is set and Selected after, so handlers see
                // both the old and the new state.
                OnSelecting(this, new ControlEventArgs(lbl, data));
                lbl.Text = s;
                OnSelected(this, new ControlEventArgs(lbl, data));
            }
            else
            {
                EnumDropDownList list = cell.Controls[0] as EnumDropDownList;

                if (list == null)
                {
                    return;
                }

                OnSelecting(this, new ControlEventArgs(list, data));
                // The "{0:d}" format gives the numeric value, for example "2" for a member worth
                // 2, rather than its name.
                list.Value = DataBinder.Eval(data, this.DataValueField, "{0:d}");
                OnSelected(this, new ControlEventArgs(list, data));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the control automatically 
        /// posts back to the server when the control state changes.
        /// </summary>
        /// <value><c>true</c> if auto post back is set, ie. the control triggers an auto post back when its index changes.</value>
        [DefaultValue(false)]
        public bool AutoPostBack
        {
            get
            {
                // An unset view state entry reads as false.
                object saved = ViewState["AutoPostBack"];

                return saved != null && (bool)saved;
            }

            set
            {
                ViewState["AutoPostBack"] = value;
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
                // OnFieldChanged is raised only on a real change, so the owning control is not
                // rebuilt needlessly.
                if (!object.Equals(value, ViewState["EnumTypeName"]))
                {
                    ViewState["EnumTypeName"] = value;
                    OnFieldChanged();
                }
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
    }
}
