namespace GalreTo.Modeler.Design
{
	partial class ModelTreeViewListSelectorForm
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
			if(disposing && (components != null))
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
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.labelConcept = new System.Windows.Forms.Label();
			this.textBoxDescription = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.textBoxPath = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// buttonOK
			// 
			this.buttonOK.AccessibleName = "OK";
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Enabled = false;
			this.buttonOK.Location = new System.Drawing.Point(77, 100);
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
			this.buttonCancel.Location = new System.Drawing.Point(158, 100);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 3;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			// 
			// labelConcept
			// 
			this.labelConcept.AutoSize = true;
			this.labelConcept.Location = new System.Drawing.Point(12, 58);
			this.labelConcept.Name = "labelConcept";
			this.labelConcept.Size = new System.Drawing.Size(111, 13);
			this.labelConcept.TabIndex = 11;
			this.labelConcept.Text = "M3 XPath Expression:";
			// 
			// textBoxDescription
			// 
			this.textBoxDescription.AccessibleName = "Description";
			this.textBoxDescription.Location = new System.Drawing.Point(15, 26);
			this.textBoxDescription.Name = "textBoxDescription";
			this.textBoxDescription.Size = new System.Drawing.Size(281, 20);
			this.textBoxDescription.TabIndex = 0;
			this.textBoxDescription.TextChanged += new System.EventHandler(this.TextBoxPathTextChanged);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 9);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(63, 13);
			this.label1.TabIndex = 12;
			this.label1.Text = "Description:";
			// 
			// textBoxPath
			// 
			this.textBoxPath.AccessibleName = "Expression";
			this.textBoxPath.Location = new System.Drawing.Point(15, 74);
			this.textBoxPath.Name = "textBoxPath";
			this.textBoxPath.Size = new System.Drawing.Size(281, 20);
			this.textBoxPath.TabIndex = 1;
			this.textBoxPath.TextChanged += new System.EventHandler(this.TextBox1TextChanged);
			// 
			// ModelTreeViewListSelectorForm
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(311, 131);
			this.Controls.Add(this.textBoxPath);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.textBoxDescription);
			this.Controls.Add(this.labelConcept);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ModelTreeViewListSelectorForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "New Selector";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ModelTreeViewListPathChooserFormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Label labelConcept;
		public System.Windows.Forms.TextBox textBoxDescription;
		private System.Windows.Forms.Label label1;
		public System.Windows.Forms.TextBox textBoxPath;
	}
}
