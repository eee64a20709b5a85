/*
 * Rename dialog seeded with the current name; OK and Cancel set the DialogResult, and the caller
 * reads the edited text from textBoxName.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GalreTo.Modeler.Design
{
    /// <summary>
    /// Asks for a new name, starting from the current one; the caller reads textBoxName.
    /// </summary>
    public class NewName : Form
    {
        public TextBox textBoxName;
        private Button buttonOk;
        private Button buttonCancel;

        public NewName(string name)
        {
            InitializeComponent();
            this.Text = "Rename";
            // Set after InitializeComponent, which creates the box.
            this.textBoxName.Text = name;
        }

        private void InitializeComponent()
        {
            this.textBoxName = new TextBox();
            this.buttonOk = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();

            this.textBoxName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.textBoxName.Location = new Point(12, 12);
            this.textBoxName.Size = new Size(360, 20);

            this.buttonOk.DialogResult = DialogResult.OK;
            this.buttonOk.Location = new Point(216, 44);
            this.buttonOk.Size = new Size(75, 23);
            this.buttonOk.Text = "OK";

            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(297, 44);
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.Text = "Cancel";

            this.AcceptButton = this.buttonOk;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(384, 79);
            this.Controls.Add(this.textBoxName);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
