namespace GalreTo.Modeler.Design
{
	partial class NewProperty
    {
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
        {
			if (disposing && (components != null)) {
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
			this.label1 = new System.Windows.Forms.Label();
			this.textBoxName = new System.Windows.Forms.TextBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.radioButtonCreateNew = new System.Windows.Forms.RadioButton();
			this.radioButtonUseExisting = new System.Windows.Forms.RadioButton();
			this.buttonBrowse = new System.Windows.Forms.Button();
			this.textBoxExisting = new System.Windows.Forms.TextBox();
			this.comboBoxStandard = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 9);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(78, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "&Property name:";
			// 
			// textBoxName
			// 
			this.textBoxName.AccessibleName = "Name";
			this.textBoxName.Location = new System.Drawing.Point(15, 25);
			this.textBoxName.Name = "textBoxName";
			this.textBoxName.Size = new System.Drawing.Size(194, 20);
			this.textBoxName.TabIndex = 0;
			this.textBoxName.TextChanged += new System.EventHandler(this.textBoxName_TextChanged);
			// 
			// buttonOK
			// 
			this.buttonOK.AccessibleName = "OK";
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Enabled = false;
			this.buttonOK.Location = new System.Drawing.Point(35, 190);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 6;
			this.buttonOK.Text = "OK";
			this.buttonOK.UseVisualStyleBackColor = true;
			// 
			// buttonCancel
			// 
			this.buttonCancel.AccessibleName = "Cancel";
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(116, 190);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 7;
			this.buttonCancel.Text = "&Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(12, 58);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(34, 13);
			this.label2.TabIndex = 4;
			this.label2.Text = "&Type:";
			// 
			// radioButtonCreateNew
			// 
			this.radioButtonCreateNew.AccessibleName = "Standard";
			this.radioButtonCreateNew.AutoSize = true;
			this.radioButtonCreateNew.Checked = true;
			this.radioButtonCreateNew.Location = new System.Drawing.Point(15, 74);
			this.radioButtonCreateNew.Name = "radioButtonCreateNew";
			this.radioButtonCreateNew.Size = new System.Drawing.Size(68, 17);
			this.radioButtonCreateNew.TabIndex = 1;
			this.radioButtonCreateNew.TabStop = true;
			this.radioButtonCreateNew.Text = "&Standard";
			this.radioButtonCreateNew.UseVisualStyleBackColor = true;
			this.radioButtonCreateNew.CheckedChanged += new System.EventHandler(this.radioButtonCreateNew_CheckedChanged);
			// 
			// radioButtonUseExisting
			// 
			this.radioButtonUseExisting.AccessibleName = "Advanced";
			this.radioButtonUseExisting.AutoSize = true;
			this.radioButtonUseExisting.Location = new System.Drawing.Point(15, 130);
			this.radioButtonUseExisting.Name = "radioButtonUseExisting";
			this.radioButtonUseExisting.Size = new System.Drawing.Size(74, 17);
			this.radioButtonUseExisting.TabIndex = 3;
			this.radioButtonUseExisting.Text = "&Advanced";
			this.radioButtonUseExisting.UseVisualStyleBackColor = true;
			this.radioButtonUseExisting.CheckedChanged += new System.EventHandler(this.radioButtonAddToExisting_CheckedChanged);
			// 
			// buttonBrowse
			// 
			this.buttonBrowse.AccessibleName = "Browse";
			this.buttonBrowse.Location = new System.Drawing.Point(184, 151);
			this.buttonBrowse.Name = "buttonBrowse";
			this.buttonBrowse.Size = new System.Drawing.Size(25, 23);
			this.buttonBrowse.TabIndex = 5;
			this.buttonBrowse.Text = "...";
			this.buttonBrowse.UseVisualStyleBackColor = true;
			this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
			// 
			// textBoxExisting
			// 
			this.textBoxExisting.AccessibleName = "Advanced Types";
			this.textBoxExisting.Location = new System.Drawing.Point(28, 153);
			this.textBoxExisting.Name = "textBoxExisting";
			this.textBoxExisting.ReadOnly = true;
			this.textBoxExisting.Size = new System.Drawing.Size(150, 20);
			this.textBoxExisting.TabIndex = 4;
			this.textBoxExisting.TextChanged += new System.EventHandler(this.textBoxExisting_TextChanged);
			// 
			// comboBoxStandard
			// 
			this.comboBoxStandard.AccessibleName = "Standard Types";
			this.comboBoxStandard.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
			this.comboBoxStandard.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
			this.comboBoxStandard.FormattingEnabled = true;
			this.comboBoxStandard.Items.AddRange(new object[] {
            "audio",
            "boolean",
            "blob",
            "byte",
            "byte[]",
            "char",
            "currency",
            "date",
            "datetime",
            "decimal",
            "double",
            "elapsedtime",
            "email",
            "file",
            "float",
            "guid",
            "int",
            "image",
            "long",
            "object",
            "password",
            "richstring",
            "sbyte",
            "short",
            "string",
            "time",
            "uint",
            "ulong",
            "ushort",
            "url",
            "video",
            "xml"});
			this.comboBoxStandard.Location = new System.Drawing.Point(28, 98);
			this.comboBoxStandard.MaxDropDownItems = 20;
			this.comboBoxStandard.Name = "comboBoxStandard";
			this.comboBoxStandard.Size = new System.Drawing.Size(181, 21);
			this.comboBoxStandard.TabIndex = 2;
			this.comboBoxStandard.SelectedIndexChanged += new System.EventHandler(this.comboBoxStandard_SelectedIndexChanged);
			this.comboBoxStandard.DropDownClosed += new System.EventHandler(this.comboBoxStandard_DropDownClosed);
			this.comboBoxStandard.TextUpdate += new System.EventHandler(this.comboBoxStandard_TextUpdate);
			// 
			// NewProperty
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(226, 225);
			this.Controls.Add(this.textBoxName);
			this.Controls.Add(this.comboBoxStandard);
			this.Controls.Add(this.textBoxExisting);
			this.Controls.Add(this.buttonBrowse);
			this.Controls.Add(this.radioButtonUseExisting);
			this.Controls.Add(this.radioButtonCreateNew);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "NewProperty";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Add New Property";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.NewProperty_FormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();

        }

		#endregion

		private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBoxName;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.RadioButton radioButtonCreateNew;
        private System.Windows.Forms.RadioButton radioButtonUseExisting;
        private System.Windows.Forms.Button buttonBrowse;
        private System.Windows.Forms.TextBox textBoxExisting;
        private System.Windows.Forms.ComboBox comboBoxStandard;


    }
}
