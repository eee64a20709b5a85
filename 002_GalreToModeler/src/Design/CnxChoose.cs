/*
 * A modal list of connection strings with the first one preselected. OK or a double-click copies
 * the selected string into ConnectionString and closes with OK, while Cancel closes without
 * setting it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Modeler.Design
{
    /// <summary>
    /// Lets the user pick one of the project's connection strings. ConnectionString stays null
    /// when the dialog is cancelled.
    /// </summary>
    public class CnxChoose : Form
    {
        private ListBox listBox;
        private Button buttonOk;
        private Button buttonCancel;

        public CnxChoose(DistinctDictionary<string> connectionStrings)
        {
            if (connectionStrings == null)
                throw new ArgumentNullException("connectionStrings");

            InitializeComponent();
            foreach (string cnx in connectionStrings)
            {
                listBox.Items.Add(cnx);
            }
            if (listBox.Items.Count > 0)
            {
                listBox.SelectedIndex = 0;
            }
        }

        public string ConnectionString { get; private set; }

        private void OnOk(object sender, EventArgs e)
        {
            // OK and double-click both end here; with an empty list SelectedItem is null, so
            // ConnectionString is null although the result is OK.
            ConnectionString = listBox.SelectedItem as string;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void InitializeComponent()
        {
            this.listBox = new ListBox();
            this.buttonOk = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();

            this.listBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.listBox.Location = new Point(12, 12);
            this.listBox.Size = new Size(460, 160);
            this.listBox.DoubleClick += OnOk;

            this.buttonOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonOk.Location = new Point(316, 182);
            this.buttonOk.Size = new Size(75, 23);
            this.buttonOk.Text = "OK";
            this.buttonOk.Click += OnOk;

            this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(397, 182);
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.Text = "Cancel";

            this.AcceptButton = this.buttonOk;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(484, 217);
            this.Controls.Add(this.listBox);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.buttonCancel);
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Choose a connection string";
            this.ResumeLayout(false);
        }
    }
}
