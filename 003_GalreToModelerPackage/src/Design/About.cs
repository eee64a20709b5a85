using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using GalreTo.Modeler.Package.Resources;

namespace GalreTo.Modeler.Package.Design
{
    /// <summary>
    /// Summary description for About.
    /// </summary>
    public class About : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label labelCopyright;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public About()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // These lines run after InitializeComponent, so they replace the designer's values:
            // the client area is resized to the background image instead of the designer's 456 by
            // 241.
            this.Icon = SR.GalreToIcon;
            this.BackgroundImage = SR.About;
            this.ClientSize = this.BackgroundImage.Size;
            this.labelCopyright.ForeColor = Color.White;
            // The text is rebuilt each time the dialog is constructed, from the current year and
            // the runtime build number and build time.
            this.labelCopyright.Text = "CodeFluent Entities " + DateTime.Now.Year + " - Build " + GalreTo.Runtime.GalreToContext.GalreToBuildNumber + "." + GalreTo.Runtime.GalreToContext.GalreToBuildTime;
        }

        private void About_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            // Character 27 is Escape. The form sets no cancel button, so this handler is what
            // closes the dialog from the keyboard.
            if (e.KeyChar == (char)27)
            {
                this.Close();
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelCopyright = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // labelCopyright
            // 
            this.labelCopyright.AutoSize = true;
            this.labelCopyright.BackColor = System.Drawing.Color.Transparent;
            this.labelCopyright.Font = new System.Drawing.Font("Franklin Gothic Medium", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelCopyright.ForeColor = System.Drawing.Color.Black;
            this.labelCopyright.Location = new System.Drawing.Point(-1, -1);
            this.labelCopyright.Name = "labelCopyright";
            this.labelCopyright.Size = new System.Drawing.Size(102, 15);
            this.labelCopyright.TabIndex = 0;
            this.labelCopyright.Text = "CodeFluent Entities";
            // 
            // About
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(456, 241);
            this.Controls.Add(this.labelCopyright);
            this.ForeColor = System.Drawing.SystemColors.ButtonFace;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "About";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "About CodeFluent Entities";
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.About_KeyPress);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
