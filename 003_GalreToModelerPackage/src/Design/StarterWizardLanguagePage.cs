/*
 * Shows the values of StarterWizardLanguageType as tiles, preselects the one stored in the
 * wizard's configuration and, on Next, writes the chosen value back and records it as a wizard
 * action. The Next button is enabled only while a tile is selected, both when the buttons are
 * refreshed and whenever the selection changes. Finish stays disabled on this page.
 */
using System;
using System.Windows.Forms;
using GalreTo.Modeler.Package.Resources;
using GalreTo.Runtime.Design;

namespace GalreTo.Modeler.Package.Design
{
    /// <summary>
    /// Page where the user picks the language of the generated code from the members of
    /// StarterWizardLanguageType that carry Show = true.
    /// </summary>
    public class StarterWizardLanguagePage : WizardPage
    {
        private ListView LanguageListView;
        private Label InformationLabel;

        public StarterWizardLanguagePage()
        {
            LanguageListView = new ListView();
            LanguageListView.Dock = DockStyle.Fill;
            LanguageListView.MultiSelect = false;
            LanguageListView.View = View.Tile;
            LanguageListView.TileSize = new System.Drawing.Size(168, 40);
            LanguageListView.LargeImageList = SR.StarterWizardImages;
            LanguageListView.Font = WizardForm.RegularFont;
            LanguageListView.SelectedIndexChanged += new EventHandler(OnSelectedIndexChanged);
            InformationLabel = new Label();
            InformationLabel.Dock = DockStyle.Bottom;
            InformationLabel.Height = 60;
            InformationLabel.Font = WizardForm.RegularFont;
            Controls.Add(LanguageListView);
            Controls.Add(InformationLabel);

            HeaderLabel = "Select the language of the generated code";
        }

        public new StarterWizard Form
        {
            get { return (StarterWizard)base.Form; }
        }

        protected override void OnButtonsUpdated()
        {
            // GetSelectedItem gives back the attribute of the selected tile, so Next depends on a
            // selection; Finish is never offered from this page.
            Form.NextButton.Enabled = StarterWizard.GetSelectedItem(LanguageListView) != null;
            Form.FinishButton.Enabled = false;
        }

        protected override void OnActivated()
        {
            LanguageListView.Focus();
            // The list is rebuilt on each activation, so coming back to the page does not
            // duplicate tiles and the preselection follows the current configuration.
            LanguageListView.Clear();

            foreach (StarterWizardItemAttribute a in StarterWizardItemAttribute.GetAttributes(typeof(StarterWizardLanguageType)))
            {
                // Each tile keeps its attribute in Tag so the handlers can read Value, DisplayName
                // and Description back; the tile whose Value equals the configured language starts
                // selected.
                ListViewItem lvi = LanguageListView.Items.Add(a.Name, a.DisplayName, a.ImageIndex);
                lvi.Tag = a;
                if (a.Value.Equals(Form.Configuration.LanguageType))
                {
                    lvi.Selected = true;
                }
            }
        }

        protected override void OnNext()
        {
            StarterWizardItemAttribute selectedItem = StarterWizard.GetSelectedItem(LanguageListView);
            if (selectedItem == null)
            {
                // Without a selection nothing is recorded and the configured language is left as
                // it was.
                return;
            }
            Form.AddAction(new WizardAction("IDSelectedLanguage", "Configuration", "Language: " + selectedItem.DisplayName));
            Form.Configuration.LanguageType = (StarterWizardLanguageType)selectedItem.Value;
        }

        private void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            StarterWizardItemAttribute selectedItem = StarterWizard.GetSelectedItem(LanguageListView);
            // The label shows the selected language's description and is emptied when no tile is
            // selected.
            InformationLabel.Text = selectedItem != null ? selectedItem.Description : string.Empty;
            Form.NextButton.Enabled = selectedItem != null;
        }
    }
}
