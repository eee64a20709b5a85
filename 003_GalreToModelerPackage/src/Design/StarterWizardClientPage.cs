/*
 * Collects the client project's name and whether the SCOM should be embedded in it. On activation
 * it proposes a name unless one is already stored. The checkbox is shown only for the Ria and
 * SmartClient groups. OnPrevious and OnNext both save the values, so going back keeps the user's
 * edits, but only OnNext records wizard actions.
 */
namespace GalreTo.Modeler.Package.Design
{
    using System;
    using GalreTo.Runtime.Design;

    public partial class StarterWizardClientPage : WizardPage
    {
        public StarterWizardClientPage()
        {
            this.InitializeComponent();

            HeaderLabel = "Configure the client application";

            InformationGroup.Font = WizardForm.RegularFont;
            InformationLabel.Font = WizardForm.RegularFont;
            EmbedScomCheckBox.Font = WizardForm.RegularFont;
            ClientNameLabel.Font = WizardForm.RegularFont;
            ClientNameTextBox.Font = WizardForm.RegularFont;
        }

        public StarterWizard Form
        {
            get { return (StarterWizard)base.Form; }
        }

        protected override void OnButtonsUpdated()
        {
            Form.FinishButton.Enabled = false;
        }

        protected override void OnActivated()
        {
            // The text is reset on each activation before the SCOM sentence may be appended, so it
            // never accumulates.
            InformationLabel.Text = "The Project Name will be used to create a Visual Studio client project.";

            if (string.IsNullOrEmpty(Form.Configuration.ClientProjectName))
            {
                // Example: with a default namespace of "Acme.Shop" and the Web group, the name
                // proposed is "Acme.Shop.Web"; every other group gets "Acme.Shop.Client".
                ClientNameTextBox.Text = Form.DefaultNamespace + "." + (Form.Configuration.ArchitectureGroup == StarterWizardArchitectureGroup.Web ? "Web" : "Client");
            }
            else
            {
                ClientNameTextBox.Text = Form.Configuration.ClientProjectName;
            }

            EmbedScomCheckBox.Visible = Form.Configuration.ArchitectureGroup == StarterWizardArchitectureGroup.Ria || Form.Configuration.ArchitectureGroup == StarterWizardArchitectureGroup.SmartClient;

            if (EmbedScomCheckBox.Visible)
                InformationLabel.Text += " The SCOM is the WCF proxy that will be used by the client project.";
        }

        protected override void OnPrevious()
        {
            // The checkbox state is saved even when it is hidden.
            Form.Configuration.MustEmbedScomInClient = EmbedScomCheckBox.Checked;
            Form.Configuration.ClientProjectName = ClientNameTextBox.Text;
        }

        protected override void OnNext()
        {
            Form.Configuration.MustEmbedScomInClient = EmbedScomCheckBox.Checked;
            Form.Configuration.ClientProjectName = ClientNameTextBox.Text;

            Form.AddAction(new WizardAction("IDEmbedScom", "Configuration", string.Concat("Embed SCOM: ", EmbedScomCheckBox.Checked)));
            Form.AddAction(new WizardAction("IDClientName", "Configuration", "Client Project Name: " + ClientNameTextBox.Text));
        }

        private void _clientNameTextBox_TextChanged(object sender, EventArgs e)
        {
            // Any non-empty text, including text that is only spaces, enables Next.
            Form.NextButton.Enabled = !string.IsNullOrEmpty(ClientNameTextBox.Text);
        }
    }
}
