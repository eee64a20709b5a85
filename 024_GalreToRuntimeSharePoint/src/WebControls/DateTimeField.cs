/*
 * Grid column that shows each row's date value in a DateTimeControl instead of as text.
 * InitializeCell adds the control as the cell's first child and hooks the cell's DataBinding
 * event; OnDataBindField then reads DataField from the row's data item and fills the control.
 * CreateField and CopyProperties let the framework clone the column together with its field,
 * format and date/time flags.
 */
using GalreTo.Runtime.Utilities;
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    public class DateTimeField : DataControlField
    {
        protected override DataControlField CreateField()
        {
            return new DateTimeField();
        }

        protected override void CopyProperties(DataControlField newField)
        {
            // The cast holds because the clone comes from CreateField, which always returns a
            // DateTimeField.
            DateTimeField field = (DateTimeField)newField;

            field.DataField = DataField;
            field.DataFormatString = DataFormatString;
            field.DateOnly = DateOnly;
            field.TimeOnly = TimeOnly;

            base.CopyProperties(newField);
        }

        public override void InitializeCell(DataControlFieldCell cell, DataControlCellType cellType, DataControlRowState rowState, int rowIndex)
        {
            // With no DataField the method returns before base.InitializeCell runs, so header and
            // footer cells receive nothing either.
            if (string.IsNullOrEmpty(DataField))
                return;

            if (cellType == DataControlCellType.DataCell)
            {
                DateTimeControl control = new DateTimeControl();
                control.DateOnly = DateOnly;
                control.TimeOnly = TimeOnly;
                cell.Controls.Add(control);

                // The control must stay at index 0, because OnDataBindField reads Controls[0].
                cell.DataBinding += this.OnDataBindField;
            }

            base.InitializeCell(cell, cellType, rowState, rowIndex);
        }

        protected virtual void OnDataBindField(object sender, EventArgs e)
        {
            TableCell cell = sender as TableCell;
            if (cell == null || cell.Controls.Count == 0)
                return;

            DateTimeControl control = cell.Controls[0] as DateTimeControl;
            if (control == null)
                return;

            object dataItem = DataBinder.GetDataItem(((Control)sender).NamingContainer);
            if (dataItem == null)
                return;

            // DateTime.MinValue is the fallback passed to Evaluate and is treated as 'no date', in
            // which case SelectedDate is left untouched.
            DateTime value = (DateTime)ConvertUtilities.Evaluate(dataItem, this.DataField, typeof(DateTime), DateTime.MinValue);
            if (value != DateTime.MinValue)
            {
                control.SelectedDate = value;
            }

        }

        /// <summary>
        /// DateOnly and TimeOnly are plain auto-properties rather than ViewState entries like
        /// DataField, so on each request they hold only what was set during that request.
        /// </summary>
        public bool DateOnly { get; set; }

        public bool TimeOnly { get; set; }

        [DefaultValue("")]
        public virtual string DataField
        {
            get
            {
                object dataField = ViewState["DataField"];
                if (dataField != null)
                {
                    return (string)dataField;
                }
                return string.Empty;
            }
            set
            {
                // OnFieldChanged is raised only when the stored value actually changes.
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
                object dataFormatString = ViewState["DataFormatString"];
                if (dataFormatString != null)
                {
                    return (string)dataFormatString;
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
        
    }
}
