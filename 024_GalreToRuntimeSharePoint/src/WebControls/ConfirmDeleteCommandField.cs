/*
 * Adds a browser confirmation to the delete buttons of a command column. After the base class
 * creates the cell's buttons, InitializeCell sets an onclick script on each delete button, and a
 * false result from that script stops the postback.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

using GalreTo.Runtime.SharePoint.Resources;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    /// <summary>
    /// A command field whose delete button asks for a confirmation in the browser before it posts back.
    /// </summary>
    public class ConfirmDeleteCommandField : CommandField
    {
        /// <summary>
        /// Gets or sets the confirmation text; empty means the default "deleteConfirm" text.
        /// </summary>
        public string ConfirmText { get; set; }

        public override void InitializeCell(DataControlFieldCell cell, DataControlCellType cellType, DataControlRowState rowState, int rowIndex)
        {
            base.InitializeCell(cell, cellType, rowState, rowIndex);
            if (cellType != DataControlCellType.DataCell || !ShowDeleteButton)
                return;

            string text = string.IsNullOrEmpty(ConfirmText) ? SR.GetString("deleteConfirm") : ConfirmText;
            // Backslashes are doubled before quotes are escaped; in the other order, the backslash
            // added before a quote would itself be doubled. Example: "it's" becomes "return
            // confirm('it\'s');".
            string script = "return confirm('" + text.Replace("\\", "\\\\").Replace("'", "\\'") + "');";
            foreach (Control control in cell.Controls)
            {
                IButtonControl button = control as IButtonControl;
                // Edit, update and other command buttons in the same cell get no script.
                if (button != null && button.CommandName == DataControlCommands.DeleteCommandName)
                {
                    WebControl webControl = control as WebControl;
                    if (webControl != null)
                    {
                        webControl.Attributes["onclick"] = script;
                    }
                }
            }
        }

        protected override DataControlField CreateField()
        {
            return new ConfirmDeleteCommandField();
        }

        protected override void CopyProperties(DataControlField newField)
        {
            ((ConfirmDeleteCommandField)newField).ConfirmText = ConfirmText;
            // The copy made by CreateField receives ConfirmText here, so cloned columns keep their
            // confirmation text.
            base.CopyProperties(newField);
        }
    }
}
