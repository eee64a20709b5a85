/*
 * Producer chooser listing the project's producers in their order, with the first preselected;
 * Producer returns the selected item, or null when the project has none.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GalreTo.Model;

namespace GalreTo.Modeler.Design
{
    /// <summary>
    /// Lets the user pick the project's producer a new sub producer is attached to.
    /// </summary>
    public class NewSubProducer : Form
    {
        private ListBox listBoxProducers;
        private Button buttonOk;
        private Button buttonCancel;

        public NewSubProducer(Project project)
        {
            if (project == null)
                throw new ArgumentNullException("project");

            InitializeComponent();
            this.Text = "Choose the producer";
            foreach (Producer producer in project.Producers)
            {
                listBoxProducers.Items.Add(producer);
            }
            // Guarded because setting SelectedIndex to 0 on an empty list throws.
            if (listBoxProducers.Items.Count > 0)
            {
                listBoxProducers.SelectedIndex = 0;
            }
        }

        public Producer Producer
        {
            // The as-cast yields null when nothing is selected, since SelectedItem is then null.
            get { return listBoxProducers.SelectedItem as Producer; }
        }

        private void InitializeComponent()
        {
            this.listBoxProducers = new ListBox();
            this.buttonOk = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();

            this.listBoxProducers.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.listBoxProducers.Location = new Point(12, 12);
            this.listBoxProducers.Size = new Size(360, 160);

            this.buttonOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonOk.DialogResult = DialogResult.OK;
            this.buttonOk.Location = new Point(216, 182);
            this.buttonOk.Size = new Size(75, 23);
            this.buttonOk.Text = "OK";

            this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(297, 182);
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.Text = "Cancel";

            this.AcceptButton = this.buttonOk;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(384, 217);
            this.Controls.Add(this.listBoxProducers);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.buttonCancel);
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }
    }
}
