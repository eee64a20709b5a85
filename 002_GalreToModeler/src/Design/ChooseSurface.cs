/*
 * Builds, in code, a fixed-size modal picker that lists the given surfaces by their Name property
 * and reports the one picked through SelectedSurface. OK stays disabled until a row is selected.
 * Double-clicking a selected row closes the dialog with OK, as the OK button does, and Cancel
 * closes it with Cancel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Modeler.Design
{
    /// <summary>
    /// Lets the user pick one of several surfaces (those showing a searched node).
    /// </summary>
    public class ChooseSurface : Form
    {
        private readonly ListBox _list;
        private readonly Button _ok;

        public ChooseSurface(DistinctDictionary<GalreTo.Model.Design.Surface> surfaces)
        {
            if (surfaces == null)
                throw new ArgumentNullException("surfaces");

            Text = "Choose Surface";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(320, 240);

            _list = new ListBox();
            _list.Location = new Point(12, 12);
            _list.Size = new Size(296, 180);
            _list.DisplayMember = "Name";
            foreach (GalreTo.Model.Design.Surface surface in surfaces)
            {
                _list.Items.Add(surface);
            }
            // The handler reads _ok only when the selection changes, and by then the constructor
            // has created the button below.
            _list.SelectedIndexChanged += (sender, e) => _ok.Enabled = _list.SelectedItem != null;
            _list.DoubleClick += (sender, e) =>
            {
                if (_list.SelectedItem != null)
                {
                    // Setting DialogResult on a modal form closes it, so a double-click acts like
                    // pressing OK.
                    DialogResult = DialogResult.OK;
                }
            };

            _ok = new Button();
            _ok.Text = "OK";
            _ok.DialogResult = DialogResult.OK;
            _ok.Location = new Point(152, 205);
            _ok.Enabled = false;

            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            cancel.Location = new Point(233, 205);

            AcceptButton = _ok;
            CancelButton = cancel;
            Controls.AddRange(new Control[] { _list, _ok, cancel });
        }

        /// <summary>
        /// The chosen surface, or null.
        /// </summary>
        public GalreTo.Model.Design.Surface SelectedSurface
        {
            // Null when no row is selected; the property reads the list directly, so it reflects
            // whatever row was last selected even after Cancel.
            get { return _list.SelectedItem as GalreTo.Model.Design.Surface; }
        }
    }
}
