/*
 * When the wizard's persistence type is None, Back skips the page just before the summary and goes
 * two pages back; otherwise the default previous page applies.
 */
using System.Windows.Forms;
using GalreTo.Runtime.Design;

namespace GalreTo.Modeler.Package.Design
{
    public class StarterWizardSummaryPage : SummaryPage
    {
		public new StarterWizard Form
		{
			get
			{
				return ((StarterWizard)(base.Form));
			}
		}

        protected override WizardPage GetPreviousPage()
        {
            if (Form.Configuration.PersistenceType == StarterWizardPersistenceType.None)
            {
                return PreviousPage.PreviousPage;
            }

            return base.GetPreviousPage();
        }
    }
}
