using System;
using System.Windows.Forms;

namespace GalreTo.Model.Design
{
    partial class NewStoreForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private Button m_buttonOK;
        private Button m_buttonCancel;
        private Label m_labelStoreName;
        private TextBox m_textBoxStoreName;

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_buttonOK = new System.Windows.Forms.Button();
            this.m_buttonCancel = new System.Windows.Forms.Button();
            this.m_labelStoreName = new System.Windows.Forms.Label();
            this.m_textBoxStoreName = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // m_buttonOK
            // 
            this.m_buttonOK.AccessibleName = "OK";
            this.m_buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_buttonOK.Location = new System.Drawing.Point(242, 44);
            this.m_buttonOK.Name = "m_buttonOK";
            this.m_buttonOK.Size = new System.Drawing.Size(75, 23);
            this.m_buttonOK.TabIndex = 1;
            this.m_buttonOK.Text = "OK";
            this.m_buttonOK.UseVisualStyleBackColor = true;
            // 
            // m_buttonCancel
            // 
            this.m_buttonCancel.AccessibleName = "Cancel";
            this.m_buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_buttonCancel.Location = new System.Drawing.Point(161, 44);
            this.m_buttonCancel.Name = "m_buttonCancel";
            this.m_buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.m_buttonCancel.TabIndex = 2;
            this.m_buttonCancel.Text = "Cancel";
            this.m_buttonCancel.UseVisualStyleBackColor = true;
            // 
            // m_labelStoreName
            // 
            this.m_labelStoreName.AutoSize = true;
            this.m_labelStoreName.Location = new System.Drawing.Point(12, 9);
            this.m_labelStoreName.Name = "m_labelStoreName";
            this.m_labelStoreName.Size = new System.Drawing.Size(58, 13);
            this.m_labelStoreName.TabIndex = 2;
            this.m_labelStoreName.Text = "Store Name";
            // 
            // m_textBoxStoreName
            // 
            this.m_textBoxStoreName.AccessibleName = "Store Name";
            this.m_textBoxStoreName.Location = new System.Drawing.Point(86, 6);
            this.m_textBoxStoreName.Name = "m_textBoxStoreName";
            this.m_textBoxStoreName.Size = new System.Drawing.Size(231, 20);
            this.m_textBoxStoreName.TabIndex = 0;
            this.m_textBoxStoreName.TextChanged += new System.EventHandler(this.OnTextBoxStoreNameTextChanged);
            // 
            // NewStoreForm
            // 
            this.AcceptButton = this.m_buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_buttonCancel;
            this.ClientSize = new System.Drawing.Size(329, 72);
            this.Controls.Add(this.m_textBoxStoreName);
            this.Controls.Add(this.m_labelStoreName);
            this.Controls.Add(this.m_buttonCancel);
            this.Controls.Add(this.m_buttonOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NewStoreForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Add new Store";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.NewStoreFormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
