/*
 * A fixed-size dialog with a spin box for a zoom percentage from 1 to 1000 and OK and Cancel
 * buttons. The Zoom property converts between a factor and that percentage, so a value can be set
 * before the dialog is shown and read back after it closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GalreTo.Modeler.Design
{
    /// <summary>
    /// Asks for a surface zoom factor, entered as a percentage.
    /// </summary>
    public class ZoomChoose : Form
    {
        private readonly NumericUpDown _percent;

        public ZoomChoose()
        {
            Text = "Zoom";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(240, 80);

            Label label = new Label();
            label.Text = "Zoom (%):";
            label.Location = new Point(12, 15);
            label.AutoSize = true;

            _percent = new NumericUpDown();
            _percent.Location = new Point(100, 12);
            _percent.Width = 128;
            // Zoom's setter clamps to this same 1 to 1000 range, so the spin box never receives a
            // value it would reject.
            _percent.Minimum = 1;
            _percent.Maximum = 1000;
            _percent.Value = 100;

            Button ok = new Button();
            ok.Text = "OK";
            // On a form shown modally, clicking a button that has a DialogResult closes the form
            // with that result.
            ok.DialogResult = DialogResult.OK;
            ok.Location = new Point(72, 45);

            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            cancel.Location = new Point(153, 45);

            // With these set, Enter acts as OK and Escape acts as Cancel.
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.AddRange(new Control[] { label, _percent, ok, cancel });
        }

        /// <summary>
        /// The zoom factor (1 is 100%).
        /// </summary>
        public double Zoom
        {
            // A spin box value of 150 reads as a factor of 1.5.
            get { return (double)_percent.Value / 100; }
            // The factor is turned into a rounded percentage and clamped. For example, 0.004
            // becomes 0 and is raised to 1, and 12.5 becomes 1250 and is lowered to 1000.
            set { _percent.Value = Math.Max(_percent.Minimum, Math.Min(_percent.Maximum, (decimal)Math.Round(value * 100))); }
        }
    }
}
