/*
 * FormView for an entity that, in insert mode, binds to a new entity instance created by the
 * linked data source's view instead of an empty data item. When row values are extracted, it also
 * collects values from EntityTabStrip controls in the form's table.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using GalreTo.Runtime.Design;
using System.Collections.Specialized;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    public class EntityFormControl : FormView
    {
        public EntityFormControl()
            : base()
        {
            BindOnInsert = true;
        }

        public EntityDataSourceControl EntityDataSourceControl { get; set; }

        public bool BindOnInsert { get; set; }

        private IGalreToEntity _newInstance;

        public override object DataItem
        {
            get
            {
                if (BindOnInsert && CurrentMode == FormViewMode.Insert)
                {
                    // The instance is created once and cached, so repeated reads share it; it
                    // stays null when no EntityDataSourceControl is set or its view is not an
                    // EntityDataSourceView.
                    if (_newInstance == null && EntityDataSourceControl != null)
                    {
                        EntityDataSourceView view = EntityDataSourceControl.View as EntityDataSourceView;
                        if (view != null)
                        {
                            _newInstance = view.CreateInstance(DataSourceOperation.Insert);
                        }
                    }

                    return _newInstance;
                }

                return base.DataItem;
            }
        }

        protected override void ExtractRowValues(IOrderedDictionary fieldValues, bool includeKeys)
        {
            base.ExtractRowValues(fieldValues, includeKeys);

            if (Controls.Count == 0)
                return;

            // Only a Table as the first child is searched; any other layout leaves the base values
            // as they are.
            Table table = Controls[0] as Table;
            if (table == null)
                return;

            foreach (TableRow row in table.Rows)
            {
                if (row.Cells.Count == 0)
                    continue;

                if (row.Cells[0].Controls.Count == 0)
                    continue;

                // A row contributes only when its first cell's first control is an EntityTabStrip,
                // which adds its values into the same dictionary after the base values.
                EntityTabStrip container = row.Cells[0].Controls[0] as EntityTabStrip;
                if (container != null)
                {
                    container.ExtractValues(fieldValues);
                }
            }
        }
    }
}
