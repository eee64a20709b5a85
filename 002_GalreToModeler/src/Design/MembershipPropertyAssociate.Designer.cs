namespace GalreTo.Modeler.Design
{
    partial class MembershipPropertyAssociate
    {
        private System.ComponentModel.IContainer components = null;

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
            this.labelDescription = new System.Windows.Forms.Label();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.comboBoxProperties = new System.Windows.Forms.ComboBox();
            this.buttonAutoCreate = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelDescription
            // 
            this.labelDescription.AccessibleName = "Description";
            this.labelDescription.AutoSize = true;
            this.labelDescription.Location = new System.Drawing.Point(9, 9);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Size = new System.Drawing.Size(297, 13);
            this.labelDescription.TabIndex = 0;
            this.labelDescription.Text = "&Select an entity property to serve as the membership property:";
            // 
            // buttonOK
            // 
            this.buttonOK.AccessibleName = "OK";
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Enabled = false;
            this.buttonOK.Location = new System.Drawing.Point(41, 52);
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
            this.buttonCancel.Location = new System.Drawing.Point(122, 52);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "&Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // comboBoxProperties
            // 
            this.comboBoxProperties.AccessibleName = "Properties";
            this.comboBoxProperties.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxProperties.FormattingEnabled = true;
            this.comboBoxProperties.Location = new System.Drawing.Point(12, 25);
            this.comboBoxProperties.MaxDropDownItems = 20;
            this.comboBoxProperties.Name = "comboBoxProperties";
            this.comboBoxProperties.Size = new System.Drawing.Size(294, 21);
            this.comboBoxProperties.TabIndex = 1;
            this.comboBoxProperties.SelectedIndexChanged += new System.EventHandler(this.comboBoxProperties_SelectedIndexChanged);
            // 
            // buttonAutoCreate
            // 
            this.buttonAutoCreate.AccessibleName = "Auto Create";
            this.buttonAutoCreate.DialogResult = System.Windows.Forms.DialogResult.Retry;
            this.buttonAutoCreate.Location = new System.Drawing.Point(203, 52);
            this.buttonAutoCreate.Name = "buttonAutoCreate";
            this.buttonAutoCreate.Size = new System.Drawing.Size(75, 23);
            this.buttonAutoCreate.TabIndex = 4;
            this.buttonAutoCreate.Text = "&Auto Create";
            this.buttonAutoCreate.UseVisualStyleBackColor = true;
            // 
            // MembershipPropertyAssociate
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(319, 85);
            this.Controls.Add(this.buttonAutoCreate);
            this.Controls.Add(this.comboBoxProperties);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.labelDescription);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MembershipPropertyAssociate";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Membership Property Assocation";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MembershipPropertyAssociate_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label labelDescription;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.ComboBox comboBoxProperties;
        private System.Windows.Forms.Button buttonAutoCreate;
    }
}
