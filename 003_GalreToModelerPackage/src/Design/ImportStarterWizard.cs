using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using GalreTo.Modeler.Configuration;
using GalreTo.Modeler.Design;
using GalreTo.Runtime.Design;

namespace GalreTo.Modeler.Package.Design
{
    /// <summary>
    /// The starter wizard that begins with an import: the importer is chosen (or its configuration
    /// loaded) and saved first, then the starter pages build the solution around the imported model.
    /// </summary>
    [
    ComVisible(true),
    Guid(Constants.GuidImportStarterWizardClsidString),
    ProgId("GalreTo.Modeler.Package.Design.ImportStarterWizard")
    ]
    public class ImportStarterWizard : StarterWizard, IImporterWizardForm
    {
        public ImportStarterWizard()
        {
            this.Text = "GalreTo Entities Import Starter Wizard";
        }

        public ImporterDescriptorElement ImporterDescriptorElement { get; set; }

        public string ConfigurationLoadedFrom { get; set; }

        protected override void AddPages()
        {
            this.AddPage(new ImportStarterWizardImporterPage());
            this.AddPage(new ImportStarterWizardSaveConfigPage());
            base.AddPages();
        }
    }

    /// <summary>
    /// First page of the wizards started from the package menu: it tells what the wizard does; Next
    /// closes it and the solution is then created through the new project dialog.
    /// </summary>
    public class ImportStarterWizardWelcomePage : WizardPage
    {
        public ImportStarterWizardWelcomePage()
        {
            Label label = new Label();
            label.Dock = DockStyle.Fill;
            label.Font = WizardForm.RegularFont;
            label.Text = "This wizard creates a new solution from a model. Click Next to choose where the solution is created.";
            this.Controls.Add(label);
            this.HeaderLabel = "Welcome";
        }
    }

    /// <summary>
    /// The starter wizard's menu entry: shows the welcome page before the new project dialog opens.
    /// </summary>
    public class StarterFakeWizard : ImportStarterFakeWizard
    {
        public StarterFakeWizard()
        {
            this.Text = "GalreTo Entities Starter Wizard";
        }
    }
}
