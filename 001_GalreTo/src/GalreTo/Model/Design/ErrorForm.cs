/*
 * Fixed-size, centered modal dialog that shows the system error icon beside a public label, which
 * callers fill with the error text, and a single OK button.
 */
using System.Drawing;
using System.Windows.Forms;

namespace GalreTo.Model.Design
{
    /// <summary>
    /// Represents the windows form that displays error information and Project Load errors.
    /// </summary>
    public class ErrorForm : Form
    {
        private System.ComponentModel.IContainer components;

        private Button ErrorButton;

        public PictureBox ErrorPicture;

        public Label ErrorLabel;

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorForm"/> class.
        /// </summary>
        public ErrorForm()
        {
            this.InitializeComponent();

            ErrorPicture.Image = SystemIcons.Error.ToBitmap();

            Icon = ImageLibrary.CodeFluentIcon;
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
        /// The OK button is both AcceptButton and CancelButton, so Enter and Escape both close the
        /// dialog with DialogResult.OK.
        /// </summary>
        private void InitializeComponent()
        {
            this.ErrorButton = new System.Windows.Forms.Button();
            this.ErrorPicture = new PictureBox();
            this.ErrorLabel = new Label();

            ((System.ComponentModel.ISupportInitialize)(this.ErrorPicture)).BeginInit();
            this.SuspendLayout();

            //
            // ErrorButton
            // 
            this.ErrorButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.ErrorButton.Location = new System.Drawing.Point(384, 368);
            this.ErrorButton.Name = "ErrorButton";
            this.ErrorButton.Size = new System.Drawing.Size(75, 23);
            this.ErrorButton.TabIndex = 0;
            this.ErrorButton.Text = "OK";
            this.ErrorButton.UseVisualStyleBackColor = true;


            // 
            // pictureBox1
            // 
            this.ErrorPicture.Location = new System.Drawing.Point(3, 3);
            this.ErrorPicture.Name = "pictureBox1";
            this.ErrorPicture.Size = new System.Drawing.Size(50, 50);
            this.ErrorPicture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.ErrorPicture.TabIndex = 1;
            this.ErrorPicture.TabStop = false;
            
            // 
            // label1
            // 
            this.ErrorLabel.Location = new System.Drawing.Point(59, 11);
            this.ErrorLabel.Name = "label1";
            this.ErrorLabel.Size = new System.Drawing.Size(417, 353);
            this.ErrorLabel.TabIndex = 2;
            this.ErrorLabel.Text = "Error";


            // 
            // ErrorForm
            // 
            this.AcceptButton = ErrorButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = ErrorButton;
            this.ClientSize = new System.Drawing.Size(480, 409);
            this.Controls.Add(this.ErrorLabel);
            this.Controls.Add(this.ErrorPicture);
            this.Controls.Add(this.ErrorButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ErrorForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Load Project Errors";

            ((System.ComponentModel.ISupportInitialize)(this.ErrorPicture)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
