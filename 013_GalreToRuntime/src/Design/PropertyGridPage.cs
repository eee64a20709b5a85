/*
 * Wizard page hosting a PropertyGrid whose selected object is checked through IDataErrorInfo. The
 * check runs when the selection or a property value changes and when the wizard updates its
 * buttons. An error shown in the footer blocks moving on.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace GalreTo.Runtime.Design
{
	public class PropertyGridPage : WizardPage
	{
		private System.ComponentModel.IContainer components;
		public System.Windows.Forms.PropertyGrid ConfigurationPropertyGrid;
		public System.Windows.Forms.Label ConfigurationLabel;
		public System.Windows.Forms.TableLayoutPanel LayoutPanel;

		public PropertyGridPage()
		{
			InitializeComponent();

			HeaderLabel = "Configuration";

			ConfigurationPropertyGrid.SelectedObjectsChanged += OnConfigurationPropertyGridSelectedObjectsChanged;
			ConfigurationPropertyGrid.PropertyValueChanged += OnConfigurationPropertyGridPropertyValueChanged;
			ConfigurationLabel.Font = WizardForm.RegularFont;
			ConfigurationPropertyGrid.Font = WizardForm.RegularFont;
		}

		/// <summary>
		/// Runs after the base hook so validation has the last say over Next and Finish.
		/// </summary>
		protected internal override void OnButtonsUpdated()
		{
			base.OnButtonsUpdated();
			ValidateSelectedObject();
		}

		/// <summary>
		/// First resets the footer and enables Next. If the object reports a non-empty Error, it
		/// shows the error in red and disables Next and Finish. Objects without IDataErrorInfo
		/// always pass, and Finish is left unchanged when there is no error.
		/// </summary>
		protected virtual void ValidateSelectedObject()
		{
			this.Form.FooterLabel.ForeColor = System.Drawing.SystemColors.ControlText;
			this.Form.NextButton.Enabled = true;
			this.Form.FooterLabel.Text = "";
			this.Form.FooterLabel.Visible = false;
			IDataErrorInfo id = ConfigurationPropertyGrid.SelectedObject as IDataErrorInfo;
			if (id == null)
				return;

			if (string.IsNullOrEmpty(id.Error))
				return;

			Form.FooterLabel.Text = id.Error;
			Form.FooterLabel.Visible = true;
			Form.FooterLabel.ForeColor = System.Drawing.Color.Red;
			Form.NextButton.Enabled = false;
			Form.FinishButton.Enabled = false;
		}

		void OnConfigurationPropertyGridPropertyValueChanged(object s, PropertyValueChangedEventArgs e)
		{
			ValidateSelectedObject();
		}

		void OnConfigurationPropertyGridSelectedObjectsChanged(object sender, System.EventArgs e)
		{
			ValidateSelectedObject();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();

			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.LayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.ConfigurationPropertyGrid = new System.Windows.Forms.PropertyGrid();
			this.ConfigurationLabel = new System.Windows.Forms.Label();
			this.LayoutPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// LayoutPanel
			// 
			this.LayoutPanel.ColumnCount = 1;
			this.LayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.LayoutPanel.Controls.Add(this.ConfigurationPropertyGrid, 0, 1);
			this.LayoutPanel.Controls.Add(this.ConfigurationLabel, 0, 0);
			this.LayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.LayoutPanel.Location = new System.Drawing.Point(0, 0);
			this.LayoutPanel.Name = "LayoutPanel";
			this.LayoutPanel.RowCount = 2;
			this.LayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
			this.LayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.LayoutPanel.Size = new System.Drawing.Size(410, 250);
			this.LayoutPanel.TabIndex = 2;
			// 
			// ConfigurationPropertyGrid
			// 
			this.ConfigurationPropertyGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ConfigurationPropertyGrid.Location = new System.Drawing.Point(3, 23);
			this.ConfigurationPropertyGrid.Name = "ConfigurationPropertyGrid";
			this.ConfigurationPropertyGrid.Size = new System.Drawing.Size(404, 224);
			this.ConfigurationPropertyGrid.TabIndex = 3;
			// 
			// ConfigurationLabel
			// 
			this.ConfigurationLabel.AutoSize = true;
			this.ConfigurationLabel.Location = new System.Drawing.Point(3, 0);
			this.ConfigurationLabel.Name = "ConfigurationLabel";
			this.ConfigurationLabel.Size = new System.Drawing.Size(128, 13);
			this.ConfigurationLabel.TabIndex = 2;
			this.ConfigurationLabel.Text = "Configuration Parameters:";
			// 
			// PropertyGridPage
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.LayoutPanel);
			this.Name = "PropertyGridPage";
			this.LayoutPanel.ResumeLayout(false);
			this.LayoutPanel.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
