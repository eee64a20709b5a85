/*
 * DetailsView styled with SharePoint form CSS classes: no grid lines, a 190-pixel label column,
 * full width and a top margin, with each row's second cell marked as the value cell.
 */
using System.Web.UI;
using System.Web.UI.WebControls;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    /// <summary>
    /// Detail control which mimics the Microsoft SharePoint style.
    /// </summary>
    public class DetailsControl : DetailsView
    {
        public DetailsControl()
            : base()
        {

            GridLines = GridLines.None;

            FieldHeaderStyle.CssClass = "ms-formlabel";
            FieldHeaderStyle.Width = Unit.Pixel(190);

            ControlStyle.CssClass = "ms-formtable";

            ControlStyle.Width = Unit.Percentage(100);
            Style.Add("margin-top", "8px");

        }
        protected override void InitializeRow(DetailsViewRow row, DataControlField field)
        {
            base.InitializeRow(row, field);
            // Rows with a single cell are left unchanged; index 1 is the value cell that sits next
            // to the header label.
            if (row.Cells.Count > 1)
            {
                row.Cells[1].CssClass = "ms-formbody";
            }
        }
    }
}
