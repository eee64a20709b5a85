/*
 * A small dialog asks for a default namespace and derives from it the root part file path, an .xml
 * file named after the namespace in a chosen folder. Typing updates the read-only path box and
 * enables OK only for a valid namespace identifier, and Browse changes the folder and recomputes
 * the path. On an OK close the trimmed namespace and path are exposed through DefaultNamespace and
 * FilePath.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using GalreTo.Model.Design;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Modeler.Design
{
    public class NewProject : System.Windows.Forms.Form
    {
        /// <summary>
        /// Folder the path is built in; changes only when Browse returns a non-empty selection.
        /// </summary>
        private string _folderPath;
        private IContainer components;
        private Label label1;
        private TextBox textBoxDefaultNamespace;
        private Button buttonOK;
        private Button buttonCancel;
        private TextBox textBoxPath;
        private Label label2;
        private Button buttonBrowse;

        public NewProject()
        {
            InitializeComponent();

            Icon = ImageLibrary.GalreToIcon;

            // The default folder is "GalreTo" under the user's Documents folder.
            _folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "GalreTo");
            UpdateControls();
        }

        /// <summary>
        /// Set only by an OK close with a valid namespace; otherwise stays null.
        /// </summary>
        public string DefaultNamespace { get; set; }

        public string FilePath { get; set; }

        private void UpdateControls()
        {
            buttonOK.Enabled = ConvertUtilities.IsValidNamespaceIdentifier(textBoxDefaultNamespace.Text);
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            // The default folder is created if missing so the folder browser can open on it.
            if (!Directory.Exists(_folderPath))
                Directory.CreateDirectory(_folderPath);

            var dlg = new FolderBrowserDialog();

            dlg.SelectedPath = _folderPath;
            dlg.ShowNewFolderButton = true;

            if (dlg.ShowDialog(this) != DialogResult.OK)
                return;

            if (!string.IsNullOrEmpty(dlg.SelectedPath))
            {
                _folderPath = dlg.SelectedPath;
                // Reuses the text handler to rebuild the path with the new folder and refresh OK.
                textBoxDefaultNamespace_TextChanged(sender, e);
            }
        }

        private void textBoxDefaultNamespace_TextChanged(object sender, EventArgs e)
        {
            // For example, the namespace Sales gives Sales.xml inside the current folder, while an
            // empty box clears the path.
            if (string.IsNullOrEmpty(textBoxDefaultNamespace.Text))
                textBoxPath.Text = string.Empty;
            else
                textBoxPath.Text = Path.Combine(_folderPath, textBoxDefaultNamespace.Text + ".xml");

            UpdateControls();
        }

        private void NewProject_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (((e.CloseReason == CloseReason.UserClosing) || (e.CloseReason == CloseReason.None)) && (this.DialogResult == DialogResult.OK))
            {
                // Trimmed before this final check, while the live check in UpdateControls uses the
                // raw text; an invalid value cancels the close and keeps the dialog open.
                string defaultNamespace = this.textBoxDefaultNamespace.Text.Trim();
                if (!ConvertUtilities.IsValidNamespaceIdentifier(defaultNamespace))
                {
                    MessageBox.Show(this, "Default namespace '" + defaultNamespace + "' is invalid", "GalreTo Entities");
                    e.Cancel = true;
                    return;
                }

                this.DefaultNamespace = defaultNamespace;
                this.FilePath = this.textBoxPath.Text.Trim();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout; OK starts disabled until a valid namespace is typed.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.textBoxDefaultNamespace = new TextBox();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.textBoxPath = new TextBox();
            this.label2 = new Label();
            this.buttonBrowse = new Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new Size(102, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "&Default namespace:";
            // 
            // textBoxDefaultNamespace
            // 
            this.textBoxDefaultNamespace.AccessibleName = "Namespace";
            this.textBoxDefaultNamespace.Location = new Point(15, 25);
            this.textBoxDefaultNamespace.Name = "textBoxDefaultNamespace";
            this.textBoxDefaultNamespace.Size = new Size(207, 20);
            this.textBoxDefaultNamespace.TabIndex = 0;
            this.textBoxDefaultNamespace.TextChanged += new EventHandler(this.textBoxDefaultNamespace_TextChanged);
            // 
            // buttonOK
            // 
            this.buttonOK.AccessibleName = "OK";
            this.buttonOK.DialogResult = DialogResult.OK;
            this.buttonOK.Enabled = false;
            this.buttonOK.Location = new Point(41, 114);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(75, 23);
            this.buttonOK.TabIndex = 3;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // buttonCancel
            // 
            this.buttonCancel.AccessibleName = "Cancel";
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(122, 114);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.TabIndex = 4;
            this.buttonCancel.Text = "&Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // textBoxPath
            // 
            this.textBoxPath.AccessibleName = "Path";
            this.textBoxPath.Location = new Point(15, 74);
            this.textBoxPath.Name = "textBoxPath";
            this.textBoxPath.ReadOnly = true;
            this.textBoxPath.Size = new Size(176, 20);
            this.textBoxPath.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(14, 58);
            this.label2.Name = "label2";
            this.label2.Size = new Size(94, 13);
            this.label2.TabIndex = 8;
            this.label2.Text = "&Root part file path:";
            // 
            // buttonBrowse
            // 
            this.buttonBrowse.AccessibleName = "Browse";
            this.buttonBrowse.Location = new Point(197, 72);
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.Size = new Size(25, 23);
            this.buttonBrowse.TabIndex = 2;
            this.buttonBrowse.Text = "...";
            this.buttonBrowse.UseVisualStyleBackColor = true;
            this.buttonBrowse.Click += new EventHandler(this.buttonBrowse_Click);
            // 
            // NewProject
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(238, 145);
            this.Controls.Add(this.buttonBrowse);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.textBoxPath);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.textBoxDefaultNamespace);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NewProject";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Add New Project";
            this.FormClosing += new FormClosingEventHandler(this.NewProject_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
