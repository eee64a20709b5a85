/*
 * Welcome page of the import wizard: after building its designer label it sets the header text and
 * regular font, and every button refresh disables Finish on this page.
 */
using GalreTo.Runtime.Design;
using System.Windows.Forms;

namespace GalreTo.Modeler.Design
{
    public partial class ImporterWizardWelcome : WizardPage
    {
        public ImporterWizardWelcome()
        {
            this.InitializeComponent();

            this.HeaderLabel = "Welcome to the Import Wizard";
            this.label1.Font = GalreTo.Runtime.Design.WizardForm.RegularFont;
        }

        protected override void OnButtonsUpdated()
        {
            base.OnButtonsUpdated();
            this.Form.FinishButton.Enabled = false;
        }
    }
}
