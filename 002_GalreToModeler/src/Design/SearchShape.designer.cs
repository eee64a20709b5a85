namespace GalreTo.Modeler.Design
{
    partial class SearchShape
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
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
            this.textBoxEntityName = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // textBoxEntityName
            // 
            this.textBoxEntityName.AcceptsReturn = true;
            this.textBoxEntityName.AccessibleName = "Name";
            this.textBoxEntityName.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            this.textBoxEntityName.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
            this.textBoxEntityName.Location = new System.Drawing.Point(12, 12);
            this.textBoxEntityName.Name = "textBoxEntityName";
            this.textBoxEntityName.Size = new System.Drawing.Size(340, 20);
            this.textBoxEntityName.TabIndex = 0;
            this.textBoxEntityName.TextChanged += TextBoxEntityNameTextChanged;
            this.textBoxEntityName.KeyDown += TextBoxEntityNameKeyDown;
            // 
            // SearchShape
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(367, 45);
            this.Controls.Add(this.textBoxEntityName);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SearchShape";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Shape Search";
            this.KeyDown += SearchShapeKeyDown;
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox textBoxEntityName;
    }
}
