namespace GalreTo.Modeler.Design
{
	partial class MembershipProperties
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
			this.label1 = new System.Windows.Forms.Label();
			this.buttonOK = new System.Windows.Forms.Button();
			this.listViewProperties = new System.Windows.Forms.ListView();
			this.columnName = new System.Windows.Forms.ColumnHeader();
			this.columnType = new System.Windows.Forms.ColumnHeader();
			this.columnMandatory = new System.Windows.Forms.ColumnHeader();
			this.columnExisting = new System.Windows.Forms.ColumnHeader();
			this.columnAction = new System.Windows.Forms.ColumnHeader();
			this.buttonAutoCreateMandatory = new System.Windows.Forms.Button();
			this.buttonAutoCreateAll = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AccessibleName = "";
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(9, 9);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(207, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "&Membership Properties vs Entity Properties";
			// 
			// buttonOK
			// 
			this.buttonOK.AccessibleName = "OK";
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point(128, 218);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 2;
			this.buttonOK.Text = "Close";
			this.buttonOK.UseVisualStyleBackColor = true;
			// 
			// listViewProperties
			// 
			this.listViewProperties.AccessibleName = "Properties";
			this.listViewProperties.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.columnName,
			this.columnType,
			this.columnMandatory,
			this.columnExisting,
			this.columnAction});
			this.listViewProperties.FullRowSelect = true;
			this.listViewProperties.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.listViewProperties.Location = new System.Drawing.Point(12, 25);
			this.listViewProperties.MultiSelect = false;
			this.listViewProperties.Name = "listViewProperties";
			this.listViewProperties.Size = new System.Drawing.Size(558, 187);
			this.listViewProperties.TabIndex = 1;
			this.listViewProperties.UseCompatibleStateImageBehavior = false;
			this.listViewProperties.View = System.Windows.Forms.View.Details;
			this.listViewProperties.SelectedIndexChanged += new System.EventHandler(this.listViewProperties_SelectedIndexChanged);
			// 
			// columnName
			// 
			this.columnName.Text = "Membership Property";
			this.columnName.Width = 152;
			// 
			// columnType
			// 
			this.columnType.Text = "Expected Type";
			this.columnType.Width = 133;
			// 
			// columnMandatory
			// 
			this.columnMandatory.Text = "Mandatory";
			this.columnMandatory.Width = 67;
			// 
			// columnExisting
			// 
			this.columnExisting.Text = "Entity Property";
			this.columnExisting.Width = 113;
			// 
			// columnAction
			// 
			this.columnAction.Text = "";
			this.columnAction.Width = 69;
			// 
			// buttonAutoCreateMandatory
			// 
			this.buttonAutoCreateMandatory.AccessibleName = "Auto Create Mandatory";
			this.buttonAutoCreateMandatory.Location = new System.Drawing.Point(209, 218);
			this.buttonAutoCreateMandatory.Name = "buttonAutoCreateMandatory";
			this.buttonAutoCreateMandatory.Size = new System.Drawing.Size(131, 23);
			this.buttonAutoCreateMandatory.TabIndex = 4;
			this.buttonAutoCreateMandatory.Text = "Auto Create &Mandatory";
			this.buttonAutoCreateMandatory.UseVisualStyleBackColor = true;
			this.buttonAutoCreateMandatory.Click += new System.EventHandler(this.buttonAutoCreateMandatory_Click);
			// 
			// buttonAutoCreateAll
			// 
			this.buttonAutoCreateAll.AccessibleName = "Auto Create All";
			this.buttonAutoCreateAll.Location = new System.Drawing.Point(346, 218);
			this.buttonAutoCreateAll.Name = "buttonAutoCreateAll";
			this.buttonAutoCreateAll.Size = new System.Drawing.Size(111, 23);
			this.buttonAutoCreateAll.TabIndex = 5;
			this.buttonAutoCreateAll.Text = "Auto Create &All";
			this.buttonAutoCreateAll.UseVisualStyleBackColor = true;
			this.buttonAutoCreateAll.Click += new System.EventHandler(this.buttonAutoCreateAll_Click);
			// 
			// MembershipProperties
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonOK;
			this.ClientSize = new System.Drawing.Size(584, 248);
			this.Controls.Add(this.buttonAutoCreateAll);
			this.Controls.Add(this.buttonAutoCreateMandatory);
			this.Controls.Add(this.listViewProperties);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MembershipProperties";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Properties Map";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.ListView listViewProperties;
		private System.Windows.Forms.ColumnHeader columnName;
		private System.Windows.Forms.ColumnHeader columnType;
		private System.Windows.Forms.ColumnHeader columnMandatory;
		private System.Windows.Forms.ColumnHeader columnExisting;
		private System.Windows.Forms.ColumnHeader columnAction;
		private System.Windows.Forms.Button buttonAutoCreateMandatory;
		private System.Windows.Forms.Button buttonAutoCreateAll;
	}
}
