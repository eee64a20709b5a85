/*
 * Starter wizard page where the target database connection string is defined. On activation, it
 * builds a ConnectionStringObject for the chosen persistence type from the configuration's current
 * string and sets its default namespace. It then binds that object to both the property grid and
 * the text box. Moving back or forward writes the object's string into the configuration for that
 * persistence type. Moving forward also records a wizard action showing the string, and a test
 * button tries the connection and shows any error.
 */
using System;
using System.Windows.Forms;
using GalreTo.Model.Design;
using GalreTo.Model;
using GalreTo.Runtime.Database;
using GalreTo.Model.Common;
using GalreTo.Runtime.Database.Design;
using GalreTo.Modeler.Utilities;
using GalreTo.Runtime;
using GalreTo.Runtime.Design;

namespace GalreTo.Modeler.Package.Design
{
    public class StarterWizardConnectionStringPage : GalreTo.Runtime.Design.WizardPage
    {
        /// <summary>
        /// Rebuilt in OnActivated; it is null for persistence types with no mapping, and in that
        /// case Next stays disabled.
        /// </summary>
        private ConnectionStringObject _cso;
        private System.ComponentModel.IContainer components;
        public System.Windows.Forms.Button TestButton;
        public ConnectionStringPropertyGrid ConnectionStringPropertyGrid;
        public ConnectionStringTextBox ConnectionStringTextBox;
        public System.Windows.Forms.TableLayoutPanel LayoutPanel;

        public StarterWizardConnectionStringPage()
        {
            this.InitializeComponent();
            this.HeaderLabel = "Define the connection string of the target database";

            // The patterns tab is not offered on this page's grid.
            this.ConnectionStringPropertyGrid.PropertyTabs.RemoveTabType(typeof(PatternsPropertyTab));
            this.ConnectionStringTextBox.Font = WizardForm.RegularFont;
            this.TestButton.Font = WizardForm.RegularFont;
            this.ConnectionStringPropertyGrid.Font = WizardForm.RegularFont;
        }

        /// <summary>
        /// Typed view of the base form; the cast throws InvalidCastException if the page is hosted
        /// by any other form type.
        /// </summary>
        public new StarterWizard Form
        {
            get
            {
                return (StarterWizard)base.Form;
            }
        }

        /// <summary>
        /// Next and Finish are disabled on each button update; Next is enabled only in OnActivated,
        /// and only when a connection string object exists.
        /// </summary>
        protected override void OnButtonsUpdated()
        {
            this.Form.NextButton.Enabled = false;
            this.Form.FinishButton.Enabled = false;
        }

        protected override void OnActivated()
        {
            // A fresh object is built on each activation, so edits from an earlier visit survive
            // only through what OnPrevious or OnNext wrote to the configuration.
            this._cso = GetDefaultConnectionStringObject(this.Form.Configuration.PersistenceType);
            if (this._cso != null) this._cso.SetDefaultNamespace(this.Form.DefaultNamespace);
            this.ConnectionStringPropertyGrid.SelectedConnectionStringObject = this._cso;
            this.ConnectionStringTextBox.ConnectionStringObject = this._cso;
            // OnNext uses _cso without a null check, so it depends on Next being enabled only when
            // an object exists.
            this.Form.NextButton.Enabled = !(this._cso == null);
        }

        protected override void OnPrevious()
        {
            // Going back saves even without an object, storing null for this persistence type.
            this.Form.Configuration.SetCurrentConnectionString(this.Form.Configuration.PersistenceType, this._cso == null ? null : this._cso.ToString(true));
        }

        protected override void OnNext()
        {
            // The configuration receives ToString(true), while the recorded action text uses
            // ToString(false).
            this.Form.Configuration.SetCurrentConnectionString(this.Form.Configuration.PersistenceType, this._cso.ToString(true));
            this.Form.AddAction(new GalreTo.Runtime.Design.WizardAction("IDConnectionString", "Configuration", "Connection String: " + this._cso.ToString(false)));
        }

        private ConnectionStringObject GetDefaultConnectionStringObject(StarterWizardPersistenceType dbType)
        {
            string cs = this.Form.Configuration.GetCurrentConnectionString(dbType);

            // Each of the five persistence types maps to the DatabaseSystem of the same name, and
            // the stored string is passed to CreateObject. Any other type yields null.
            switch (dbType)
            {
                case StarterWizardPersistenceType.SqlServer:
                    return ConnectionStringObject.CreateObject(DatabaseSystem.SqlServer, cs);
                case StarterWizardPersistenceType.SqlAzure:
                    return ConnectionStringObject.CreateObject(DatabaseSystem.SqlAzure, cs);
                case StarterWizardPersistenceType.Oracle:
                    return ConnectionStringObject.CreateObject(DatabaseSystem.Oracle, cs);
                case StarterWizardPersistenceType.MySQL:
                    return ConnectionStringObject.CreateObject(DatabaseSystem.MySQL, cs);
                case StarterWizardPersistenceType.PostgreSQL:
                    return ConnectionStringObject.CreateObject(DatabaseSystem.PostgreSQL, cs);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns the default string for the type's database system, built from the wizard's
        /// default namespace; null for unmapped types.
        /// </summary>
        private string GetDefaultConnectionString(StarterWizardPersistenceType dbType)
        {
            string defaultNamespace = this.Form.DefaultNamespace;
            switch (dbType)
            {
                case StarterWizardPersistenceType.Oracle:
                    return ConnectionStringObject.GetDefaultConnectionString(DatabaseSystem.Oracle, defaultNamespace);

                case StarterWizardPersistenceType.MySQL:
                    return ConnectionStringObject.GetDefaultConnectionString(DatabaseSystem.MySQL, defaultNamespace);

                case StarterWizardPersistenceType.PostgreSQL:
                    return ConnectionStringObject.GetDefaultConnectionString(DatabaseSystem.PostgreSQL, defaultNamespace);

                case StarterWizardPersistenceType.SqlAzure:
                    return ConnectionStringObject.GetDefaultConnectionString(DatabaseSystem.SqlAzure, defaultNamespace);

                case StarterWizardPersistenceType.SqlServer:
                    return ConnectionStringObject.GetDefaultConnectionString(DatabaseSystem.SqlServer, defaultNamespace);
            }

            return null;
        }

        private void OnTestButtonClick(object sender, EventArgs e)
        {
            try
            {
                // Any failure is reduced to a readable message by GetInterestingExceptionMessage
                // and shown with this page as the owner.
                this._cso.TestConnection(this);
            }
            catch (Exception ex)
            {
                FormUtilities.ShowError(this, GalreToRuntimeException.GetInterestingExceptionMessage(ex));
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// One column holds the grid, the text box and the test button in rows 0, 1 and 2, with
        /// percentage row heights.
        /// </summary>
        private void InitializeComponent()
        {
            this.LayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.TestButton = new System.Windows.Forms.Button();
            this.ConnectionStringTextBox = new ConnectionStringTextBox();
            this.ConnectionStringPropertyGrid = new ConnectionStringPropertyGrid();
            this.LayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // LayoutPanel
            // 
            this.LayoutPanel.ColumnCount = 1;
            this.LayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.LayoutPanel.Controls.Add(this.TestButton, 0, 2);
            this.LayoutPanel.Controls.Add(this.ConnectionStringTextBox, 0, 1);
            this.LayoutPanel.Controls.Add(this.ConnectionStringPropertyGrid, 0, 0);
            this.LayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.LayoutPanel.Name = "LayoutPanel";
            this.LayoutPanel.RowCount = 3;
            this.LayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 73.17784F));
            this.LayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 16.90962F));
            this.LayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 9.912537F));
            this.LayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.LayoutPanel.Size = new System.Drawing.Size(367, 366);
            this.LayoutPanel.TabIndex = 1;
            // 
            // TestButton
            // 
            this.TestButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.TestButton.Location = new System.Drawing.Point(202, 331);
            this.TestButton.Name = "TestButton";
            this.TestButton.Size = new System.Drawing.Size(162, 23);
            this.TestButton.TabIndex = 2;
            this.TestButton.Text = "&Test Connection String";
            this.TestButton.UseVisualStyleBackColor = true;
            this.TestButton.Click += new System.EventHandler(this.OnTestButtonClick);
            // 
            // ConnectionStringTextBox
            // 
            this.ConnectionStringTextBox.ConnectionStringObject = null;
            this.ConnectionStringTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ConnectionStringTextBox.Location = new System.Drawing.Point(3, 270);
            this.ConnectionStringTextBox.Multiline = true;
            this.ConnectionStringTextBox.Name = "ConnectionStringTextBox";
            this.ConnectionStringTextBox.Size = new System.Drawing.Size(361, 55);
            this.ConnectionStringTextBox.TabIndex = 3;
            // 
            // ConnectionStringPropertyGrid
            // 
            this.ConnectionStringPropertyGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ConnectionStringPropertyGrid.Location = new System.Drawing.Point(3, 3);
            this.ConnectionStringPropertyGrid.Name = "ConnectionStringPropertyGrid";
            this.ConnectionStringPropertyGrid.SelectedConnectionStringObject = null;
            this.ConnectionStringPropertyGrid.Size = new System.Drawing.Size(361, 261);
            this.ConnectionStringPropertyGrid.TabIndex = 4;
            // 
            // StarterWizardConnectionStringPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.LayoutPanel);
            this.Name = "StarterWizardConnectionStringPage";
            this.Size = new System.Drawing.Size(367, 366);
            this.LayoutPanel.ResumeLayout(false);
            this.LayoutPanel.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
