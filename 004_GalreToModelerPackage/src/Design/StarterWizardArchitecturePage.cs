/*
 * Wizard page listing the architecture choices described by attributes on
 * StarterWizardArchitectureType. The choices are grouped and the one matching the form's current
 * Configuration.Architecture is preselected. Selecting an entry fills the information box and
 * enables Next. OnNext records a WizardAction and stores the architecture, and OnPrevious stores
 * the selection too, or None, so the configuration follows the list in either direction.
 */
using System;
using GalreTo.Modeler.Package.Resources;
using GalreTo.Runtime.Design;
using WinForms = System.Windows.Forms;

namespace GalreTo.Modeler.Package.Design
{
    public partial class StarterWizardArchitecturePage : WizardPage
    {
        public StarterWizardArchitecturePage()
        {
            this.InitializeComponent();

            this.ArchitectureListView.LargeImageList = SR.StarterWizardImages;
            this.HeaderLabel = "Select your architecture";
            this.InformationGroup.Font = WizardForm.RegularFont;
            this.InformationLabel.Font = WizardForm.RegularFont;
            this.ArchitectureListView.Font = WizardForm.RegularFont;
        }

        public new StarterWizard Form
        {
            get { return ((StarterWizard)(base.Form)); }
        }

        protected override void OnButtonsUpdated()
        {
            // Both buttons start disabled; Next is enabled again only by the selection handler
            // once an item is selected.
            this.Form.NextButton.Enabled = false;
            this.Form.FinishButton.Enabled = false;
        }

        protected override void OnActivated()
        {
            this.ArchitectureListView.Focus();
            this.ArchitectureListView.Clear();

            foreach (StarterWizardItemAttribute item in StarterWizardItemAttribute.GetAttributes(typeof(StarterWizardArchitectureType)))
            {
                WinForms.ListViewItem viewItem = this.ArchitectureListView.Items.Add(item.Name, item.DisplayName, item.ImageIndex);
                viewItem.Tag = item;
                
                // Grouping
                WinForms.ListViewGroup group = this.ArchitectureListView.Groups[item.Group.ToString()];
                // Groups are looked up by the group key and created only the first time an item
                // needs one.
                if (group == null)
                {
                    string groupName = item.Group.ToString();
                    group = new WinForms.ListViewGroup(groupName, StarterWizardItemAttribute.GetGroupName(item.Group));
                    this.ArchitectureListView.Groups.Add(group);
                }
                viewItem.Group = group;

                // Preselects the entry matching the architecture already held in the
                // configuration, such as one kept when the user went back.
                if (item.Value.Equals(this.Form.Configuration.Architecture))
                    viewItem.Selected = true;
            }
        }

        private void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            StarterWizardItemAttribute item = StarterWizard.GetSelectedItem(this.ArchitectureListView);
            this.InformationGroup.Enabled = (item != null);
            this.InformationLabel.Text = (item != null) ? item.Description : string.Empty;
            this.Form.NextButton.Enabled = (item != null);
        }

        protected override void OnPrevious()
        {
            StarterWizardItemAttribute item = StarterWizard.GetSelectedItem(this.ArchitectureListView);
            // With nothing selected the configuration is set to None.
            this.Form.Configuration.Architecture = (item != null) ? ((StarterWizardArchitectureType)item.Value) : StarterWizardArchitectureType.None;
        }

        protected override void OnNext()
        {
            StarterWizardItemAttribute item = StarterWizard.GetSelectedItem(this.ArchitectureListView);
            // No selection means no action is recorded and the configuration is left unchanged.
            if (item == null)
                return;

            this.Form.AddAction(new WizardAction("IDSelectedArchitecture", "Configuration", "Architecture: " + item.DisplayName));

            this.Form.Configuration.Architecture = ((StarterWizardArchitectureType)item.Value);
        }

        private void OnDoubleClick(object sender, EventArgs e)
        {
            // A double-click commits the selection through OnNext and then moves to the form's
            // next page.
            this.OnNext();
            this.SetCurrentPage(this.Form.NextPage);
        }
    }
}
