/*
 * Builds a fixed-border dialog holding an OK button and a group box with a message label. Each new
 * dialog first runs Bootstrapper.Execute through VerifyLicenseState, then registers itself with
 * Bootstrapper, and only then builds its controls.
 */
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using w;
using x;

namespace LicenseDialogs
{
    internal partial class LicenseDialog : Form
    {
        private IContainer components;

        private Button okButton;

        private GroupBox groupBox;

        internal Label MessageLabel;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public LicenseDialog()
        {
            // Runs before InitializeComponent, so Bootstrapper.Execute completes before any
            // control of this dialog exists.
            LicenseDialog.VerifyLicenseState();
            Bootstrapper.RegisterInstance(this);
            this.InitializeComponent();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// When StringTable.GetFlag(168) is false, this returns before creating anything, so
        /// okButton, groupBox and MessageLabel stay null and the form shows no controls.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeComponent()
        {
            if (!StringTable.GetFlag(168))
            {
                return;
            }
            ComponentResourceManager resources = new ComponentResourceManager(typeof(LicenseDialog));
            this.okButton = new Button();
            this.groupBox = new GroupBox();
            this.MessageLabel = new Label();
            this.groupBox.SuspendLayout();
            this.SuspendLayout();
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Location = new Point(155, 169);
            this.okButton.Name = StringTable.GetString(3182);
            this.okButton.Size = new Size(75, 23);
            this.okButton.TabIndex = 1;
            this.okButton.Text = StringTable.GetString(3202);
            this.okButton.UseVisualStyleBackColor = true;
            this.groupBox.Controls.Add(this.MessageLabel);
            this.groupBox.Location = new Point(12, 12);
            this.groupBox.Name = StringTable.GetString(3212);
            this.groupBox.Size = new Size(359, 151);
            this.groupBox.TabIndex = 0;
            this.groupBox.TabStop = false;
            this.groupBox.Text = StringTable.GetString(3234);
            this.MessageLabel.Location = new Point(6, 26);
            this.MessageLabel.Name = StringTable.GetString(3286);
            this.MessageLabel.Size = new Size(339, 110);
            this.MessageLabel.TabIndex = 1;
            this.MessageLabel.Text = resources.GetString(StringTable.GetString(3302));
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(384, 203);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.groupBox);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = (Icon)resources.GetObject(StringTable.GetString(3328));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = StringTable.GetString(3352);
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = StringTable.GetString(3380);
            this.groupBox.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void VerifyLicenseState()
        {
            Bootstrapper.Execute();
        }
    }
}
