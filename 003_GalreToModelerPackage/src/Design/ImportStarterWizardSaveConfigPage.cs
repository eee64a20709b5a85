/*
 * Lets the user choose, as one import-wizard step, whether to save the import configuration and
 * where. The Don't-save option starts checked, so the path controls begin disabled. Every radio or
 * text change runs UpdateControls, which gates the wizard's Next button on the choice and the
 * path. On activation the page pre-fills the path from the file the configuration was loaded from.
 * On Next, only the Save choice passes the form, its importer descriptor element and the typed
 * path to ImporterWizardProgress.SetupImporter.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using GalreTo.Runtime.Design;
using GalreTo.Modeler.Design;

namespace GalreTo.Modeler.Package.Design
{
    public class ImportStarterWizardSaveConfigPage : WizardPage
    {
        private System.ComponentModel.IContainer components = null;
        public TextBox PathTextBox;
        public Button BrowseButton;
        public RadioButton SaveRadioButton;
        public RadioButton DontSaveRadioButton;
        public Label PathLabel;

        /// <summary>
        /// Releases unmanaged resources and performs other cleanup operations before the <see cref="ImportStarterWizardSaveConfigPage"/> is reclaimed by garbage collection.
        /// </summary>
        /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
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
        /// <summary>
        /// Initializes a new instance of the <see cref="ImportStarterWizardSaveConfigPage"/> class.
        /// </summary>
        public ImportStarterWizardSaveConfigPage()
        {
            // Controls must exist before their fonts are replaced with the shared wizard font, so
            // InitializeComponent comes first.
            InitializeComponent();
            HeaderLabel = "Save import configuration";
            DontSaveRadioButton.Font = WizardForm.RegularFont;
            SaveRadioButton.Font = WizardForm.RegularFont;
            PathLabel.Font = WizardForm.RegularFont;
            BrowseButton.Font = WizardForm.RegularFont;
            PathTextBox.Font = WizardForm.RegularFont;
        }

        /// <summary>
        /// Gets the <see cref="ImportStarterWizard"/> form.
        /// </summary>
        /// <value>The <see cref="ImportStarterWizard"/> form.</value>
        public new ImportStarterWizard Form
        {
            get
            {
                return (ImportStarterWizard)base.Form;
            }
        }

        /// <summary>
        /// Called when this page is activated.
        /// </summary>
        protected override void OnActivated()
        {
            base.OnActivated();

            // Assigning the restored path below raises TextChanged, which runs UpdateControls
            // again, so Next also reflects a pre-filled path.
            UpdateControls();
            
            if (!string.IsNullOrEmpty(Form.ConfigurationLoadedFrom))
            {
                PathTextBox.Text = Form.ConfigurationLoadedFrom;
            }
        }

        /// <summary>
        /// Called when the next button is hit.
        /// </summary>
        protected override void OnNext()
        {
            base.OnNext();

            if (SaveRadioButton.Checked)
            {
                // The path is passed as typed; it is not checked for existence here, and
                // UpdateControls only keeps it from being empty.
                ImporterWizardProgress.SetupImporter(Form, Form.ImporterDescriptorElement, PathTextBox.Text);
            }
        }

        /// <summary>
        /// Updates the state of the controls.
        /// </summary>
        private void UpdateControls()
        {
            // Both radio buttons raise CheckedChanged when the choice switches, so this runs twice
            // per switch; the result depends only on current state.
            PathLabel.Enabled = SaveRadioButton.Checked;
            PathTextBox.Enabled = SaveRadioButton.Checked;
            // For example, with Save checked and an empty path, Next is disabled; typing "a.cfi"
            // enables it; choosing Don't save enables it whatever the path.
            Form.NextButton.Enabled = DontSaveRadioButton.Checked || (SaveRadioButton.Checked && !string.IsNullOrEmpty(PathTextBox.Text));
            // This page never allows finishing; the wizard must move on through Next.
            Form.FinishButton.Enabled = false;
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.CheckPathExists = true;
            dialog.ValidateNames = true;
            dialog.FileName = PathTextBox.Text;
            // If the user types a name without an extension, the dialog appends .cfi.
            dialog.DefaultExt = ".cfi";
            dialog.Filter = "Import Files (*.cfi)|*.cfi" + "|" + "Xml Files (*.xml)|*.xml" + "|" + "All Files (*.*)|*.*";
            // On cancel the existing path text is kept unchanged.
            if (dialog.ShowDialog(this) == DialogResult.OK)
                PathTextBox.Text = dialog.FileName;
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
    }
}
