using System.Drawing;
using System.Windows.Forms;
using GalreTo.Runtime.Design;

namespace GalreTo.Modeler.Design
{
    /// <summary>
    /// First page of the conversion wizard: says what the wizard does.
    /// </summary>
    public class ConverterWizardWelcome : WizardPage
    {
        public ConverterWizardWelcome()
        {
            Label label = new Label();
            label.Dock = DockStyle.Fill;
            label.Font = WizardForm.RegularFont;
            label.Text = "The Convert Wizard converts a model package into parts stored in a target directory." + System.Environment.NewLine +
                "Choose the package and the target directory on the next page.";
            Controls.Add(label);
            HeaderLabel = "Welcome to the Convert Wizard";
        }

        protected override void OnButtonsUpdated()
        {
            base.OnButtonsUpdated();
            // the welcome page only leads on with Next
            Form.FinishButton.Enabled = false;
        }
    }
}
