/*
 * Lets the user pick the persistence layer in the starter wizard and records it in the wizard's
 * shared Configuration. Each activation rebuilds the tile list from StarterWizardItemAttribute
 * entries on StarterWizardPersistenceType, preselecting the one already stored. Selection changes
 * fill the information box and gate the Next button, which OnButtonsUpdated first turns off. Next,
 * Previous and double-click write the choice back, and page navigation reads the configuration: a
 * WebSharePoint architecture skips the page before this one, and a None persistence type skips the
 * page after it.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using GalreTo.Runtime.Design;
using GalreTo.Model.Design;
using System.Drawing;
using GalreTo.Runtime;
using GalreTo.Modeler.Design;
using GalreTo.Modeler.Package.Resources;

namespace GalreTo.Modeler.Package.Design
{
    /// <summary>
    /// Represents a <see cref="WizardPage"/> used to select the persistence type for the starter wizard.
    /// </summary>
    public class StarterWizardPersistencePage : WizardPage
    {
        private IContainer components = null;
        private SplitContainer _splitContainer;
        private SplitContainer splitContainer1;
        /// <summary>
        /// The information group box.
        /// </summary>
        public GroupBox InformationGroup;
        /// <summary>
        /// The information label.
        /// </summary>
        public Label InformationLabel;
        /// <summary>
        /// The persistence list view.
        /// </summary>
        public ListView PersistenceListView;

        /// <summary>
        /// Initializes a new instance of the <see cref="StarterWizardPersistencePage"/> class.
        /// </summary>
        public StarterWizardPersistencePage()
        {
            // Fonts and the image list are set after InitializeComponent creates the controls they
            // apply to.
            InitializeComponent();
            PersistenceListView.LargeImageList = SR.StarterWizardImages;
            HeaderLabel = "Select the target persistence layer";
            InformationGroup.Font = WizardForm.RegularFont;
            InformationLabel.Font = WizardForm.RegularFont;
            PersistenceListView.Font = WizardForm.RegularFont;
        }

        /// <summary>
        /// Updates the form buttons.
        /// </summary>
        protected override void OnButtonsUpdated()
        {
            // Both buttons start disabled; only OnSelectedIndexChanged turns Next back on once a
            // tile is selected.
            Form.NextButton.Enabled = false;
            Form.FinishButton.Enabled = false;
        }

        /// <summary>
        /// Gets the <see cref="StarterWizard"/> form.
        /// </summary>
        /// <value>The <see cref="StarterWizard"/> form.</value>
        public new StarterWizard Form
        {
            get
            {
                return (StarterWizard)base.Form;
            }
        }

        /// <summary>
        /// Gets the previous page.
        /// </summary>
        /// <returns>The previous page.</returns>
        protected override WizardPage GetPreviousPage()
        {
            // Going back from this page under the WebSharePoint architecture jumps two pages,
            // skipping the page immediately before this one.
            if (Form.Configuration.Architecture == StarterWizardArchitectureType.WebSharePoint)
                return PreviousPage.PreviousPage;

            return base.GetPreviousPage();
        }

        /// <summary>
        /// Gets the next page.
        /// </summary>
        /// <returns>The next page.</returns>
        protected override WizardPage GetNextPage()
        {
            // A None persistence type skips the page that would follow, for example landing two
            // pages ahead instead of one.
            if (Form.Configuration.PersistenceType == StarterWizardPersistenceType.None)
                return NextPage.NextPage;

            return base.GetNextPage();
        }

        /// <summary>
        /// Called when this page is activated.
        /// </summary>
        protected override void OnActivated()
        {
            PersistenceListView.Focus();
            // refresh this list (in-case extensibility has changed)
            PersistenceListView.Clear();
            // The list is cleared and rebuilt on each activation so it matches the attributes
            // found now.
            foreach (StarterWizardItemAttribute persistence in StarterWizardItemAttribute.GetAttributes(typeof(StarterWizardPersistenceType)))
            {
                ListViewItem item = PersistenceListView.Items.Add(persistence.Name, persistence.DisplayName, persistence.ImageIndex);
                item.Tag = persistence;
                // Selecting the stored type raises SelectedIndexChanged, which fills the
                // description and enables Next without user input.
                if (persistence.Value.Equals(Form.Configuration.PersistenceType))
                    item.Selected = true;
            }
        }

        /// <summary>
        /// Called when the previous button is hit.
        /// </summary>
        protected override void OnPrevious()
        {
            StarterWizardItemAttribute item = StarterWizard.GetSelectedItem(PersistenceListView);
            // With nothing selected the stored type falls back to None, which makes GetNextPage
            // skip a page on the next forward move.
            Form.Configuration.PersistenceType = item != null ? (StarterWizardPersistenceType)item.Value : StarterWizardPersistenceType.None;
        }

        /// <summary>
        /// Called when the next button is hit.
        /// </summary>
        protected override void OnNext()
        {
            StarterWizardItemAttribute item = StarterWizard.GetSelectedItem(PersistenceListView);
            // With no selection, Next changes neither the action list nor the stored type.
            if (item == null)
                return;

            // The action is recorded before the configuration is updated, and uses the display
            // name shown on the tile.
            Form.AddAction(new WizardAction("IDSelectedDatabaseTechnology", "Configuration", "Database: " + item.DisplayName));
            Form.Configuration.PersistenceType = (StarterWizardPersistenceType)item.Value;
        }

        /// <summary>
        /// Double-click commits the selection as Next does, then moves the wizard to Form.NextPage.
        /// </summary>
        private void OnDoubleClick(object sender, EventArgs e)
        {
            OnNext();
            SetCurrentPage(Form.NextPage);
        }

        private void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            // MultiSelect is off, so there is at most one selected tile to read.
            StarterWizardItemAttribute item = StarterWizard.GetSelectedItem(PersistenceListView);
            InformationGroup.Enabled = item != null;
            // With no selection the information group is disabled and its text cleared, so stale
            // descriptions never remain.
            InformationLabel.Text = item != null ? item.Description : string.Empty;
            Form.NextButton.Enabled = item != null;
        }

        #region IDisposable Members

        /// <summary>
        /// Releases unmanaged resources and performs other cleanup operations before the <see cref="StarterWizardPersistencePage"/> is reclaimed by garbage collection.
        /// </summary>
        /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion IDisposable 



        #region Component Designer generated code

        /// <summary>
        /// InitializeComponent.
        /// </summary>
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

        #endregion
    }
}
