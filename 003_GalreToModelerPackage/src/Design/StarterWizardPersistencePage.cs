/*
 * Wizard page for choosing the persistence layer from the visible members of
 * StarterWizardPersistenceType, each described by its StarterWizardItemAttribute. Activation lists
 * the members as tiles and reselects the type stored in the wizard configuration. Next and
 * Previous write the selection back to Form.Configuration.PersistenceType. Navigation depends on
 * that shared configuration: this page skips the page before it for the WebSharePoint architecture
 * and skips the page after it when the type is None.
 */
using System;
using System.Windows.Forms;
using GalreTo.Modeler.Package.Resources;
using GalreTo.Runtime.Design;

namespace GalreTo.Modeler.Package.Design
{
    public class StarterWizardPersistencePage : WizardPage
    {
        public StarterWizardPersistencePage()
		{
			InitializeComponent();

            PersistenceListView.LargeImageList = SR.StarterWizardImages;

            HeaderLabel = "Select the target persistence layer";
			InformationGroup.Font = WizardForm.RegularFont;
			InformationLabel.Font = WizardForm.RegularFont;
			PersistenceListView.Font = WizardForm.RegularFont;
		}

        protected override void OnButtonsUpdated()
        {
            Form.NextButton.Enabled = false;
            Form.FinishButton.Enabled = false;
        }

        public new StarterWizard Form
        {
            get { return (StarterWizard)base.Form; }
        }

        protected override WizardPage GetPreviousPage()
        {
            // For WebSharePoint, the immediately previous page is skipped, so Back goes two pages
            // back.
            if (Form.Configuration.Architecture ==  StarterWizardArchitectureType.WebSharePoint)
            {
                return PreviousPage.PreviousPage;
            }
            return base.GetPreviousPage();
        }

        protected override WizardPage GetNextPage()
        {
            // With no persistence, the following page is skipped.
            if (Form.Configuration.PersistenceType == StarterWizardPersistenceType.None)
            {
                return NextPage.NextPage;
            }
            return base.GetNextPage();
        }

        protected override void OnActivated()
        {
            PersistenceListView.Focus();
            PersistenceListView.Clear();

            foreach (StarterWizardItemAttribute a in StarterWizardItemAttribute.GetAttributes(typeof(StarterWizardPersistenceType)))
            {
                // Each item uses the member name as key, the display name as text and the
                // attribute's image index as image; hidden members never reach this loop.
                ListViewItem lvi = PersistenceListView.Items.Add(a.Name, a.DisplayName, a.ImageIndex);
                lvi.Tag = a;
                // Value is the boxed enum member, so Equals matches the configured type of the
                // same enum.
                if (a.Value.Equals(Form.Configuration.PersistenceType))
                {
                    lvi.Selected = true;
                }
            }
        }

        protected override void OnPrevious()
        {
            StarterWizardItemAttribute selectedItem = StarterWizard.GetSelectedItem(PersistenceListView);
            // With no selection, going back resets the type to None.
            Form.Configuration.PersistenceType = selectedItem != null ? (StarterWizardPersistenceType)selectedItem.Value : StarterWizardPersistenceType.None;
        }

        protected override void OnNext()
        {
            StarterWizardItemAttribute selectedItem = StarterWizard.GetSelectedItem(PersistenceListView);
            // Without a selection, nothing is recorded or changed.
            if (selectedItem == null)
            {
                return;
            }
            Form.AddAction(new GalreTo.Runtime.Design.WizardAction("IDSelectedDatabaseTechnology", "Configuration", "Database: " + selectedItem.DisplayName));
            Form.Configuration.PersistenceType = (StarterWizardPersistenceType)selectedItem.Value;

        }

        private void OnDoubleClick(object sender, EventArgs e)
        {
            OnNext();
            SetCurrentPage(Form.NextPage);
        }

        private void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            // Next is enabled only while a persistence type is selected.
            StarterWizardItemAttribute selectedItem = StarterWizard.GetSelectedItem(PersistenceListView);
            InformationGroup.Enabled = selectedItem != null;
            InformationLabel.Text = selectedItem != null ? selectedItem.Description : string.Empty;
            Form.NextButton.Enabled = selectedItem != null;
        }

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
            this._splitContainer = new System.Windows.Forms.SplitContainer();
            this.PersistenceListView = new System.Windows.Forms.ListView();
            this.InformationGroup = new System.Windows.Forms.GroupBox();
            this.InformationLabel = new System.Windows.Forms.Label();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this._splitContainer.Panel1.SuspendLayout();
            this._splitContainer.Panel2.SuspendLayout();
            this._splitContainer.SuspendLayout();
            this.InformationGroup.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // _splitContainer
            // 
            this._splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this._splitContainer.Location = new System.Drawing.Point(0, 0);
            this._splitContainer.Name = "_splitContainer";
            this._splitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // _splitContainer.Panel1
            // 
            this._splitContainer.Panel1.Controls.Add(this.PersistenceListView);
            // 
            // _splitContainer.Panel2
            // 
            this._splitContainer.Panel2.Controls.Add(this.InformationGroup);
            this._splitContainer.Size = new System.Drawing.Size(401, 361);
            this._splitContainer.SplitterDistance = 281;
            this._splitContainer.TabIndex = 0;
            // 
            // PersistenceListView
            // 
            this.PersistenceListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PersistenceListView.Location = new System.Drawing.Point(0, 0);
            this.PersistenceListView.MultiSelect = false;
            this.PersistenceListView.Name = "PersistenceListView";
            this.PersistenceListView.Size = new System.Drawing.Size(401, 281);
            this.PersistenceListView.TabIndex = 2;
            this.PersistenceListView.TileSize = new System.Drawing.Size(168, 40);
            this.PersistenceListView.UseCompatibleStateImageBehavior = false;
            this.PersistenceListView.View = System.Windows.Forms.View.Tile;
            this.PersistenceListView.SelectedIndexChanged += new System.EventHandler(this.OnSelectedIndexChanged);
            this.PersistenceListView.DoubleClick += new System.EventHandler(this.OnDoubleClick);
            // 
            // InformationGroup
            // 
            this.InformationGroup.Controls.Add(this.InformationLabel);
            this.InformationGroup.Dock = System.Windows.Forms.DockStyle.Fill;
            this.InformationGroup.Enabled = false;
            this.InformationGroup.Location = new System.Drawing.Point(0, 0);
            this.InformationGroup.Name = "InformationGroup";
            this.InformationGroup.Size = new System.Drawing.Size(401, 76);
            this.InformationGroup.TabIndex = 0;
            this.InformationGroup.TabStop = false;
            this.InformationGroup.Text = "Information";
            // 
            // InformationLabel
            // 
            this.InformationLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.InformationLabel.Location = new System.Drawing.Point(3, 16);
            this.InformationLabel.Name = "InformationLabel";
            this.InformationLabel.Size = new System.Drawing.Size(395, 57);
            this.InformationLabel.TabIndex = 0;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Size = new System.Drawing.Size(150, 100);
            this.splitContainer1.TabIndex = 0;
            // 
            // StarterWizardPersistencePage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._splitContainer);
            this.Name = "StarterWizardPersistencePage";
            this.Size = new System.Drawing.Size(401, 361);
            this._splitContainer.Panel1.ResumeLayout(false);
            this._splitContainer.Panel2.ResumeLayout(false);
            this._splitContainer.ResumeLayout(false);
            this.InformationGroup.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);

		}

		private System.ComponentModel.IContainer components;
        private System.Windows.Forms.SplitContainer _splitContainer;
		private System.Windows.Forms.SplitContainer splitContainer1;
        public System.Windows.Forms.GroupBox InformationGroup;
        public System.Windows.Forms.Label InformationLabel;
        public System.Windows.Forms.ListView PersistenceListView;
    }
}
