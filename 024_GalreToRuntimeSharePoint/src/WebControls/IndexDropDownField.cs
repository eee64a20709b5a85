/*
 * Adds a grid column whose data cells hold an auto-postback drop-down of the numbers from
 * FirstIndex up to, but not including, LastIndex. On data binding, each row's DataField value
 * selects the item at that position. The column writes nothing when DataField is empty.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Globalization;
using System.Security.Permissions;
using System.Resources;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    public class IndexDropDownField : DataControlField
    {
        public int FirstIndex 
        { 
            get;
            set;
        }

        public int LastIndex
        {
            get;
            set;
        }

        [TypeConverter(typeof(System.Web.UI.Design.DataSourceViewSchemaConverter))]
        public virtual string DataField
        {
            get
            {
                // The first read caches the view-state value, or an empty string when none is
                // stored.
                if (_dataField == null)
                {
                    object o = ViewState["DataField"];
                    if (o != null)
                    {
                        _dataField = (string) o;
                    }
                    else
                    {
                        _dataField = string.Empty;
                    }
                }
                return _dataField;
            }
            set
            {
                // View state changes and OnFieldChanged is raised only when the value actually
                // differs.
                if (!object.Equals(value, ViewState["DataField"]))
                {
                    ViewState["DataField"] = value;
                    _dataField = value;
                    OnFieldChanged();
                }
            }
        }

        protected override void CopyProperties(DataControlField newField)
        {
            // CreateField supplies the new instance, and these three values are copied onto it
            // before the base copies the rest.
            IndexDropDownField f = (IndexDropDownField)newField;
            f.DataField = DataField;
            f.FirstIndex = FirstIndex;
            f.LastIndex = LastIndex;
            base.CopyProperties(newField);
        }

        protected override DataControlField CreateField()
        {
            return new IndexDropDownField();
        }

        public override void InitializeCell(DataControlFieldCell cell, DataControlCellType cellType, DataControlRowState rowState, int rowIndex)
        {
            // With no DataField, the cell gets neither a list nor the base initialisation.
            if (string.IsNullOrEmpty(DataField))
            {
                return;
            }

            DropDownList list = new DropDownList();
            list.AutoPostBack = true;
            list.AppendDataBoundItems = false;
            // The upper bound is exclusive: FirstIndex 1 and LastIndex 4 give the items "1", "2"
            // and "3". Equal bounds give an empty list.
            for (int i = FirstIndex; i < LastIndex; i++)
            {
                list.Items.Add(i.ToString(CultureInfo.InvariantCulture));
            }
            cell.Controls.Add(list);

            if (cellType == DataControlCellType.DataCell)
            {
                // Only data cells bind. The list is the cell's first control, which is where
                // OnDataBindField looks for it.
                cell.DataBinding += new EventHandler(this.OnDataBindField);
            }
            base.InitializeCell(cell , cellType, rowState, rowIndex);
        }

        protected virtual void OnDataBindField(object sender, EventArgs e)
         {
            TableCell cell = sender as TableCell;
            if (cell == null || cell.Controls.Count == 0)
            {
                return;
            }

            DropDownList list = cell.Controls[0] as DropDownList;
            if (list == null)
            {
                return;
            }

            object o = System.Web.UI.DataBinder.GetDataItem(((Control)sender).NamingContainer);
            if (o == null)
            {
                return;
            }

            // A missing or unreadable value gives -1, which leaves the selection untouched.
            // Selection goes by position, not text: with the items "1", "2", "3", a value of 2
            // selects "3".
            int index = (int)ConvertUtilities.Evaluate(o, DataField, typeof(int), -1);
            if (index >= 0 && index < list.Items.Count)
            {
                // The data value is used as a position in the list, as the callers bind a 0-based
                // Index; a value at or beyond the item count leaves the default selection in place.
                list.SelectedIndex = index;
            }
         }

        private string _dataField;
    }
}
