/*
 * Wizard page that asks whether the import configuration should be saved and, if so, where.
 * Activation, each radio change and each path edit run UpdateControls, which decides whether the
 * wizard's Next button is enabled. On Next, if saving was chosen, the path is passed with the
 * wizard's descriptor element to ImporterWizardProgress.SetupImporter. A path the wizard loaded
 * its configuration from is offered as the default.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using GalreTo.Runtime.Design;
using System.Xml;

namespace GalreTo.Modeler.Design
{
    /// <summary>
    /// Represents the importer wizard save config page.
    /// </summary>
    public class ImporterWizardSaveConfigPage : WizardPage
    {
        private System.ComponentModel.IContainer components = null;

        public System.Windows.Forms.TextBox PathTextBox;
        public System.Windows.Forms.Button BrowseButton;
        public System.Windows.Forms.RadioButton SaveRadioButton;
        public System.Windows.Forms.RadioButton DontSaveRadioButton;
        public System.Windows.Forms.Label PathLabel;

        /// <summary>
        /// Creates a new instance of the <see cref="ImporterWizardSaveConfigPage"/> class.
        /// </summary>
        public ImporterWizardSaveConfigPage()
        {
            // The controls must exist before the fonts below are set on them.
            InitializeComponent();

            HeaderLabel = "Save import configuration";

            DontSaveRadioButton.Font = WizardForm.RegularFont;
            SaveRadioButton.Font = WizardForm.RegularFont;
            PathLabel.Font = WizardForm.RegularFont;
            BrowseButton.Font = WizardForm.RegularFont;
            PathTextBox.Font = WizardForm.RegularFont;
        }

        /// <summary>
        /// Gets the form that owns this page.
        /// </summary>
        public new ImporterWizard Form
        {
            get
            {
                // The cast throws InvalidCastException if the page is hosted by any other wizard
                // form type.
                return (ImporterWizard)base.Form;
            }
        }

        /// <summary>
        /// Called when the page is activated.
        /// </summary>
        protected override void OnActivated()
        {
            base.OnActivated();

            // Runs before the path is pre-filled; setting Text afterwards raises TextChanged,
            // which runs UpdateControls again so Next reflects the new path.
            UpdateControls();

            if (!string.IsNullOrEmpty(Form.ConfigurationLoadedFrom))
            {
                PathTextBox.Text = Form.ConfigurationLoadedFrom;
            }
        }

        /// <summary>
        /// Called when the 'Next' button is clicked.
        /// </summary>
        protected override void OnNext()
        {
            base.OnNext();

            // Nothing is passed on when "Don't save" is chosen.
            if (SaveRadioButton.Checked)
            {
                ImporterWizardProgress.SetupImporter(Form, Form.ImporterDescriptorElement, PathTextBox.Text);
            }
        }

        /// <summary>
        /// Updates the controls.
        /// </summary>
        private void UpdateControls()
        {
            PathLabel.Enabled = SaveRadioButton.Checked;
            PathTextBox.Enabled = SaveRadioButton.Checked;

            // && binds tighter than ||: with Save checked and an empty path, Next is disabled,
            // while with "Don't save" checked, Next is enabled whatever the path holds.
            Form.NextButton.Enabled = DontSaveRadioButton.Checked || SaveRadioButton.Checked && !string.IsNullOrEmpty(PathTextBox.Text);

            // Finish stays disabled here whichever option is chosen.
            Form.FinishButton.Enabled = false;
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            SaveFileDialog dialog;

            dialog = new SaveFileDialog();

            dialog.CheckPathExists = true;
            dialog.ValidateNames = true;
            // Starts the dialog at the current path; the user's choice replaces the text only on
            // OK, and the resulting TextChanged refreshes Next.
            dialog.FileName = PathTextBox.Text;
            dialog.DefaultExt = ".cfi";
            dialog.Filter = "Import Files (*.cfi)|*.cfi|Xml Files (*.xml)|*.xml|All Files (*.*)|*.*";

            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                PathTextBox.Text = dialog.FileName;
            }
        }

        private void textBoxPath_TextChanged(object sender, EventArgs e)
        {
            UpdateControls();
        }

        private void radioButtonDontSave_CheckedChanged(object sender, EventArgs e)
        {
            UpdateControls();
        }

        private void radioButtonSave_CheckedChanged(object sender, EventArgs e)
        {
            UpdateControls();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.DontSaveRadioButton = new System.Windows.Forms.RadioButton();
            this.SaveRadioButton = new System.Windows.Forms.RadioButton();
            this.PathLabel = new System.Windows.Forms.Label();
            this.PathTextBox = new System.Windows.Forms.TextBox();
            this.BrowseButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // DontSaveRadioButton
            // 
            this.DontSaveRadioButton.AutoSize = true;
            this.DontSaveRadioButton.Checked = true;
            this.DontSaveRadioButton.Location = new System.Drawing.Point(4, 4);
            this.DontSaveRadioButton.Name = "DontSaveRadioButton";
            this.DontSaveRadioButton.Size = new System.Drawing.Size(171, 17);
            this.DontSaveRadioButton.TabIndex = 0;
            this.DontSaveRadioButton.TabStop = true;
            this.DontSaveRadioButton.Text = "Don\'t save import configuration";
            this.DontSaveRadioButton.UseVisualStyleBackColor = true;
            this.DontSaveRadioButton.CheckedChanged += new System.EventHandler(this.radioButtonDontSave_CheckedChanged);
            // 
            // SaveRadioButton
            // 
            this.SaveRadioButton.AutoSize = true;
            this.SaveRadioButton.Location = new System.Drawing.Point(4, 40);
            this.SaveRadioButton.Name = "SaveRadioButton";
            this.SaveRadioButton.Size = new System.Drawing.Size(145, 17);
            this.SaveRadioButton.TabIndex = 1;
            this.SaveRadioButton.Text = "Save import configuration";
            this.SaveRadioButton.UseVisualStyleBackColor = true;
            this.SaveRadioButton.CheckedChanged += new System.EventHandler(this.radioButtonSave_CheckedChanged);
            // 
            // PathLabel
            // 
            this.PathLabel.AutoSize = true;
            this.PathLabel.Location = new System.Drawing.Point(29, 64);
            this.PathLabel.Name = "PathLabel";
            this.PathLabel.Size = new System.Drawing.Size(32, 13);
            this.PathLabel.TabIndex = 2;
            this.PathLabel.Text = "Path:";
            // 
            // PathTextBox
            // 
            this.PathTextBox.Location = new System.Drawing.Point(67, 61);
            this.PathTextBox.Name = "PathTextBox";
            this.PathTextBox.Size = new System.Drawing.Size(303, 20);
            this.PathTextBox.TabIndex = 3;
            this.PathTextBox.TextChanged += new System.EventHandler(this.textBoxPath_TextChanged);
            // 
            // BrowseButton
            // 
            this.BrowseButton.Location = new System.Drawing.Point(376, 59);
            this.BrowseButton.Name = "BrowseButton";
            this.BrowseButton.Size = new System.Drawing.Size(24, 23);
            this.BrowseButton.TabIndex = 4;
            this.BrowseButton.Text = "...";
            this.BrowseButton.UseVisualStyleBackColor = true;
            this.BrowseButton.Click += new System.EventHandler(this.buttonBrowse_Click);
            // 
            // ImportStarterWizardSaveConfigPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Controls.Add(this.BrowseButton);
            this.Controls.Add(this.PathTextBox);
            this.Controls.Add(this.PathLabel);
            this.Controls.Add(this.SaveRadioButton);
            this.Controls.Add(this.DontSaveRadioButton);
            this.Name = "ImportStarterWizardSaveConfigPage";
            this.Size = new System.Drawing.Size(410, 321);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
