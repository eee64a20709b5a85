/*
 * Summary page for the starter wizard. When no persistence is chosen, Back skips the page before
 * it, matching the persistence page's forward skip.
 */
using GalreTo.Runtime.Design;

namespace GalreTo.Modeler.Package.Design
{
	public class StarterWizardSummaryPage : SummaryPage
	{
        public new StarterWizard Form
		{
            get { return (StarterWizard)base.Form; }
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
