/*
 * Prompt for a new fonts and colors set's name; every text change rechecks the trimmed name, so OK
 * is enabled only while it is non-blank.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GalreTo.Modeler.Design
{
    /// <summary>
    /// Asks for the name of a new fonts and colors set; OK stays disabled while the name is blank.
    /// </summary>
    public class NewFontsAndColorsSet : Form
    {
        private Label labelName;
        private TextBox textBoxName;
        private Button buttonOk;
        private Button buttonCancel;

        public NewFontsAndColorsSet()
        {
            InitializeComponent();
            // Runs once at start so OK begins disabled for the empty box, before any TextChanged
            // fires.
            UpdateControls();
        }

        public string SetName
        {
            get { return textBoxName.Text.Trim(); }
        }

        private void UpdateControls()
        {
            buttonOk.Enabled = SetName.Length > 0;
        }

        private void InitializeComponent()
        {
            this.labelName = new Label();
            this.textBoxName = new TextBox();
            this.buttonOk = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();

            this.labelName.AutoSize = true;
            this.labelName.Location = new Point(12, 15);
            this.labelName.Text = "&Name:";

            this.textBoxName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.textBoxName.Location = new Point(60, 12);
            this.textBoxName.Size = new Size(312, 20);
            this.textBoxName.TextChanged += delegate { UpdateControls(); };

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
            this.Controls.Add(this.labelName);
            this.Controls.Add(this.textBoxName);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "New Fonts and Colors Set";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
