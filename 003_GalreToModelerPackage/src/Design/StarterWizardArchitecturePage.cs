/*
 * Presents the architecture choices as tiles, grouped by category and built from the attributes on
 * StarterWizardArchitectureType. Each activation rebuilds the list and preselects the entry that
 * matches the stored configuration. A selection change updates the information text and the Next
 * button. OnNext and OnPrevious write the selection back to the shared configuration, and only
 * OnNext also records a wizard action. Double-clicking runs OnNext and then moves to the next
 * page.
 */
namespace GalreTo.Modeler.Package.Design
{
    using System;
    using System.Windows.Forms;
    using GalreTo.Runtime.Design;
    using Resources;

    public partial class StarterWizardArchitecturePage : WizardPage
    {
        public StarterWizardArchitecturePage()
        {
            this.InitializeComponent();

            this.ArchitectureListView.LargeImageList = SR.StarterWizardImages;

            HeaderLabel = "Select your architecture";

            InformationGroup.Font = WizardForm.RegularFont;
            InformationLabel.Font = WizardForm.RegularFont;
            ArchitectureListView.Font = WizardForm.RegularFont;
        }

        public StarterWizard Form
        {
            get { return (StarterWizard)base.Form; }
        }

        /// <summary>
        /// Next and Finish start out disabled on every refresh; only a selection change enables
        /// Next again.
        /// </summary>
        protected override void OnButtonsUpdated()
        {
            Form.NextButton.Enabled = false;
            Form.FinishButton.Enabled = false;
        }

        protected override void OnActivated()
        {
            this.ArchitectureListView.Focus();

            this.ArchitectureListView.Clear();

            foreach (StarterWizardItemAttribute attribute in StarterWizardItemAttribute.GetAttributes(typeof(StarterWizardArchitectureType)))
            {
                ListViewItem item = this.ArchitectureListView.Items.Add(attribute.Name, attribute.DisplayName, attribute.ImageIndex);
                item.Tag = attribute;

                // Groups are looked up by the enum value's string key and created only when
                // missing, so each category appears once.
                ListViewGroup group = this.ArchitectureListView.Groups[attribute.Group.ToString()];

                if (group == null)
                {
                    string groupName = attribute.Group.ToString();
                    group = new ListViewGroup(groupName, StarterWizardItemAttribute.GetGroupName(attribute.Group));
                    this.ArchitectureListView.Groups.Add(group);
                }

                item.Group = group;

                // Restores the earlier choice when the user comes back to this page.
                if (attribute.Value.Equals(Form.Configuration.Architecture))
                {
                    item.Selected = true;
                }
            }
        }

        private void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            StarterWizardItemAttribute attribute = StarterWizard.GetSelectedItem(ArchitectureListView);

            this.InformationGroup.Enabled = attribute != null;
            this.InformationLabel.Text = attribute != null ? attribute.Description : string.Empty;

            Form.NextButton.Enabled = attribute != null;
        }

        protected override void OnPrevious()
        {
            StarterWizardItemAttribute attribute = StarterWizard.GetSelectedItem(ArchitectureListView);
            // With nothing selected, the default enum value is stored.
            Form.Configuration.Architecture = attribute != null ? (StarterWizardArchitectureType)attribute.Value : default(StarterWizardArchitectureType);
        }

        protected override void OnNext()
        {
            StarterWizardItemAttribute attribute = StarterWizard.GetSelectedItem(ArchitectureListView);

            // Without a selection, no action is recorded and the configuration is left as it was.
            if (attribute == null)
                return;

            Form.AddAction(new WizardAction("IDSelectedArchitecture", "Configuration", "Architecture: " + attribute.DisplayName));
            Form.Configuration.Architecture = (StarterWizardArchitectureType)attribute.Value;
        }

        private void OnDoubleClick(object sender, EventArgs e)
        {
            OnNext();
            SetCurrentPage(Form.NextPage);
        }
    }
}
