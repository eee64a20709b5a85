/*
 * Dialog that asks for a project's default namespace. The OK button is enabled only while the text
 * box holds a valid namespace identifier, and this is re-checked on every text change. When the
 * dialog closes with OK, the trimmed text is validated again. If it is valid it is stored in
 * DefaultNamespace; otherwise the close is cancelled and a message is shown. Setting
 * DefaultNamespace before showing the dialog pre-fills the text box.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Design;

namespace GalreTo.Modeler.Package.Design
{
    public class NewProject : System.Windows.Forms.Form
    {
        private string _defaultNamespace;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBoxDefaultNamespace;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        internal System.Windows.Forms.Label labelDescription;

        public NewProject()
        {
            InitializeComponent();
            this.Icon = ImageLibrary.CodeFluentIcon;
            // Must run after InitializeComponent, because it reads the text box and the button
            // created there.
            UpdateControls();
        }

        public string DefaultNamespace
        {
            get
            {
                return this._defaultNamespace;
            }
            set
            {
                this._defaultNamespace = value;
                // Writing the text box raises TextChanged, which runs UpdateControls, so the OK
                // button state follows a preset value.
                this.textBoxDefaultNamespace.Text = this._defaultNamespace;
            }
        }

        private void UpdateControls()
        {
            this.buttonOK.Enabled = ConvertUtilities.IsValidNamespaceIdentifier(this.textBoxDefaultNamespace.Text);
        }

        private void textBoxDefaultNamespace_TextChanged(object sender, EventArgs e)
        {
            UpdateControls();
        }

        private void NewProject_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only user-initiated or unspecified closes are validated; other close reasons skip
            // this and leave DefaultNamespace unchanged.
            if (e.CloseReason == CloseReason.UserClosing || e.CloseReason == CloseReason.None)
            {
                // Closing through Cancel neither validates nor stores anything.
                if (this.DialogResult == DialogResult.OK)
                {
                    string defaultNamespace = this.textBoxDefaultNamespace.Text.Trim();
                    if (!ConvertUtilities.IsValidNamespaceIdentifier(defaultNamespace))
                    {
                        MessageBox.Show(this, "Default namespace '" + defaultNamespace + "' is invalid", "CodeFluent Entities");
                        // Cancelling the close keeps the dialog open so the user can correct the
                        // name.
                        e.Cancel = true;
                        return;
                    }

                    // Goes through the setter, which also writes the trimmed value back into the
                    // text box.
                    this.DefaultNamespace = defaultNamespace;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NewProject));
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxDefaultNamespace = new System.Windows.Forms.TextBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.labelDescription = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 113);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(102, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "&Default namespace:";
            // 
            // textBoxDefaultNamespace
            // 
            this.textBoxDefaultNamespace.AccessibleName = "Namespace";
            this.textBoxDefaultNamespace.Location = new System.Drawing.Point(16, 129);
            this.textBoxDefaultNamespace.Name = "textBoxDefaultNamespace";
            this.textBoxDefaultNamespace.Size = new System.Drawing.Size(227, 20);
            this.textBoxDefaultNamespace.TabIndex = 1;
            this.textBoxDefaultNamespace.TextChanged += new System.EventHandler(this.textBoxDefaultNamespace_TextChanged);
            // 
            // buttonOK
            // 
            this.buttonOK.AccessibleName = "OK";
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Enabled = false;
            this.buttonOK.Location = new System.Drawing.Point(52, 155);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 2;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // buttonCancel
            // 
            this.buttonCancel.AccessibleName = "Cancel";
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(133, 155);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "&Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // labelDescription
            // 
            this.labelDescription.Location = new System.Drawing.Point(13, 9);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Size = new System.Drawing.Size(237, 104);
            this.labelDescription.TabIndex = 4;
            this.labelDescription.Text = resources.GetString("labelDescription.Text");
            // 
            // NewProject
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(260, 189);
            this.Controls.Add(this.labelDescription);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.textBoxDefaultNamespace);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NewProject";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "New CodeFluent Entities Project";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.NewProject_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
