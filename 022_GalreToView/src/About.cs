/*
 * Fixed-size About dialog. The constructor fills the labels only after InitializeComponent has
 * created them, and the single OK button answers both Enter and Escape.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GalreTo.Runtime;

namespace GalreTo.View
{
    /// <summary>
    /// About box: the explorer's title (with its build number) and the runtime's version.
    /// </summary>
    public class About : Form
    {
        private Label labelTitle;
        private Label labelVersion;
        private Button buttonOk;

        public About()
        {
            InitializeComponent();
            this.Text = "About";
            this.labelTitle.Text = ViewForm.title;
            // The version comes from the assembly that holds GalreToContext, not from this form's
            // own assembly.
            this.labelVersion.Text = "Version " + typeof(GalreToContext).Assembly.GetName().Version;
        }

        private void InitializeComponent()
        {
            this.labelTitle = new Label();
            this.labelVersion = new Label();
            this.buttonOk = new Button();
            this.SuspendLayout();

            this.labelTitle.AutoSize = true;
            this.labelTitle.Location = new Point(12, 15);
            this.labelVersion.AutoSize = true;
            this.labelVersion.Location = new Point(12, 40);

            this.buttonOk.DialogResult = DialogResult.OK;
            this.buttonOk.Location = new Point(297, 72);
            this.buttonOk.Size = new Size(75, 23);
            this.buttonOk.Text = "OK";

            this.AcceptButton = this.buttonOk;
            this.CancelButton = this.buttonOk;
            this.ClientSize = new Size(384, 107);
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.labelVersion);
            this.Controls.Add(this.buttonOk);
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
