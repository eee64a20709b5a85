/*
 * Modal dialog that lists the given surface panes by their surface node caption. OK is enabled
 * only once a pane is selected, and a double-click on a selected pane closes the dialog with OK;
 * the caller reads SelectedPane after ShowDialog returns.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace GalreTo.Modeler.Package.Design
{
    /// <summary>
    /// Lets the user pick one of several surface editor panes (the other surfaces showing a navigated type).
    /// </summary>
    internal class SurfaceSelection : Form
    {
        private readonly ListBox _list;
        private readonly Button _ok;

        public SurfaceSelection(List<CfxSurfaceEditorPane> panes)
        {
            if (panes == null)
                throw new ArgumentNullException("panes");

            this.Text = "Choose Surface";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ClientSize = new Size(320, 240);

            this._list = new ListBox();
            this._list.Location = new Point(12, 12);
            this._list.Size = new Size(296, 180);
            // The list holds the panes themselves; Format only changes the text shown, so
            // SelectedItem still yields the pane.
            this._list.Format += (sender, e) => e.Value = ((CfxSurfaceEditorPane)e.ListItem).SurfaceNode.Caption;
            foreach (CfxSurfaceEditorPane pane in panes)
            {
                this._list.Items.Add(pane);
            }
            // The lambda uses _ok, which is assigned further down; it runs only on later selection
            // changes, when the button already exists.
            this._list.SelectedIndexChanged += (sender, e) => this._ok.Enabled = this._list.SelectedItem != null;
            this._list.DoubleClick += (sender, e) =>
            {
                if (this._list.SelectedItem != null)
                {
                    // Setting DialogResult on a modal form closes it, as clicking OK would.
                    this.DialogResult = DialogResult.OK;
                }
            };

            this._ok = new Button();
            this._ok.Text = "OK";
            this._ok.DialogResult = DialogResult.OK;
            this._ok.Location = new Point(152, 205);
            // Disabled at first because the list starts with no selection.
            this._ok.Enabled = false;

            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            cancel.Location = new Point(233, 205);

            // Enter maps to OK and Escape to Cancel.
            this.AcceptButton = this._ok;
            this.CancelButton = cancel;
            this.Controls.AddRange(new Control[] { this._list, this._ok, cancel });
        }

        /// <summary>
        /// The chosen pane, or null.
        /// </summary>
        public CfxSurfaceEditorPane SelectedPane
        {
            // Read from the current selection whatever button closed the dialog, so callers check
            // the dialog result first; null when nothing is selected.
            get { return this._list.SelectedItem as CfxSurfaceEditorPane; }
        }
    }
}
