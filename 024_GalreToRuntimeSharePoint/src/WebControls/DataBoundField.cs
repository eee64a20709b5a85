/*
 * Bound column that reads its value by passing the row's data item and DataField to
 * ConvertUtilities.Evaluate. A missing data item throws, except in the designer.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

using GalreTo.Runtime;
using GalreTo.Runtime.SharePoint;
using GalreTo.Runtime.SharePoint.Resources;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    public class DataBoundField : BoundField
    {
        protected override object GetValue(Control control)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }
            object dataItem = DataBinder.GetDataItem(control);
            // At design time a null data item is passed on to Evaluate instead of raising the
            // error.
            if (dataItem == null && !DesignMode)
            {
                throw new GalreToRuntimeSharePointException(SR.GetString("dataItemNotFound"));
            }
            return ConvertUtilities.Evaluate(dataItem, DataField, null);
        }
    }
}
