/*
 * Error dialog whose internal text boxes the caller fills before showing it. Continue returns OK
 * on Enter, and Quit returns Cancel on Escape for the caller to act on.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GalreTo.View
{
    /// <summary>
    /// Error dialog: the message on top, the full exception text below. OK goes on, Cancel asks the
    /// caller to end the program.
    /// </summary>
    public class Error : Form
    {
        internal TextBox textBoxMessage;
        internal TextBox textBoxDetails;
        private Button buttonOk;
        private Button buttonCancel;

        public Error()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.textBoxMessage = new TextBox();
            this.textBoxDetails = new TextBox();
            this.buttonOk = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();

            this.textBoxMessage.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.textBoxMessage.Location = new Point(12, 12);
            this.textBoxMessage.Multiline = true;
            this.textBoxMessage.ReadOnly = true;
            this.textBoxMessage.Size = new Size(560, 60);
            this.textBoxMessage.TabIndex = 0;

            this.textBoxDetails.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.textBoxDetails.Location = new Point(12, 80);
            this.textBoxDetails.Multiline = true;
            this.textBoxDetails.ReadOnly = true;
            this.textBoxDetails.ScrollBars = ScrollBars.Both;
            this.textBoxDetails.WordWrap = false;
            this.textBoxDetails.Size = new Size(560, 240);
            this.textBoxDetails.TabIndex = 1;

            this.buttonOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonOk.DialogResult = DialogResult.OK;
            this.buttonOk.Location = new Point(416, 330);
            this.buttonOk.Size = new Size(75, 23);
            this.buttonOk.TabIndex = 2;
            this.buttonOk.Text = "&Continue";

            this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(497, 330);
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "&Quit";

            this.AcceptButton = this.buttonOk;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(584, 365);
            this.Controls.Add(this.textBoxMessage);
            this.Controls.Add(this.textBoxDetails);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.buttonCancel);
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
