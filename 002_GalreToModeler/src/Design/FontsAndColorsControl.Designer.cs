using System.Drawing;
using System.Windows.Forms;
using GalreTo.Model.Design;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Common.Design;

namespace GalreTo.Modeler.Design
{
	public partial class FontsAndColorsControl
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox comboBoxPresets;
		private System.Windows.Forms.Button buttonNew;
		private System.Windows.Forms.Panel panelPropertyGrid;
		private System.Windows.Forms.Button buttonDelete;
		private System.Windows.Forms.Button buttonSave;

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

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.comboBoxPresets = new System.Windows.Forms.ComboBox();
			this.buttonNew = new System.Windows.Forms.Button();
			this.panelPropertyGrid = new System.Windows.Forms.Panel();
			this.buttonDelete = new System.Windows.Forms.Button();
			this.buttonSave = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(-3, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(45, 13);
			this.label1.TabIndex = 2;
			this.label1.Text = "Presets:";
			// 
			// comboBoxPresets
			// 
			this.comboBoxPresets.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxPresets.FormattingEnabled = true;
			this.comboBoxPresets.Location = new System.Drawing.Point(0, 16);
			this.comboBoxPresets.Name = "comboBoxPresets";
			this.comboBoxPresets.Size = new System.Drawing.Size(176, 21);
			this.comboBoxPresets.TabIndex = 0;
			this.comboBoxPresets.SelectedIndexChanged += new System.EventHandler(this.comboBoxPresets_SelectedIndexChanged);
			// 
			// buttonNew
			// 
			this.buttonNew.Location = new System.Drawing.Point(182, 16);
			this.buttonNew.Name = "buttonNew";
			this.buttonNew.Size = new System.Drawing.Size(75, 21);
			this.buttonNew.TabIndex = 1;
			this.buttonNew.Text = "Create New";
			this.buttonNew.UseVisualStyleBackColor = true;
			this.buttonNew.Click += new System.EventHandler(this.buttonNew_Click);
			// 
			// panelPropertyGrid
			// 
			this.panelPropertyGrid.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panelPropertyGrid.Location = new System.Drawing.Point(0, 43);
			this.panelPropertyGrid.Name = "panelPropertyGrid";
			this.panelPropertyGrid.Size = new System.Drawing.Size(432, 148);
			this.panelPropertyGrid.TabIndex = 4;
			// 
			// buttonDelete
			// 
			this.buttonDelete.Location = new System.Drawing.Point(263, 16);
			this.buttonDelete.Name = "buttonDelete";
			this.buttonDelete.Size = new System.Drawing.Size(75, 21);
			this.buttonDelete.TabIndex = 2;
			this.buttonDelete.Text = "Delete";
			this.buttonDelete.UseVisualStyleBackColor = true;
			this.buttonDelete.Click += new System.EventHandler(this.buttonDelete_Click);
			// 
			// buttonSave
			// 
			this.buttonSave.Location = new System.Drawing.Point(344, 16);
			this.buttonSave.Name = "buttonSave";
			this.buttonSave.Size = new System.Drawing.Size(75, 21);
			this.buttonSave.TabIndex = 3;
			this.buttonSave.Text = "Save";
			this.buttonSave.UseVisualStyleBackColor = true;
			this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
			// 
			// FontsAndColorsControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.buttonSave);
			this.Controls.Add(this.buttonDelete);
			this.Controls.Add(this.panelPropertyGrid);
			this.Controls.Add(this.buttonNew);
			this.Controls.Add(this.comboBoxPresets);
			this.Controls.Add(this.label1);
			this.Name = "FontsAndColorsControl";
			this.Size = new System.Drawing.Size(432, 191);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
	}
}
