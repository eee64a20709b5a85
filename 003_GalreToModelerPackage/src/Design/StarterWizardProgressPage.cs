/*
 * Wizard page that runs solution creation on the page's background worker as soon as the page is
 * shown. The work passes the wizard configuration to the form's StarterWizardSolutionCreator. Each
 * creation step the creator announces is relayed as a progress report and as a wizard report line.
 * At the end the page reports 100 percent and a success or error line. On completion, an error
 * goes to the shared ImporterWizardProgress handler; otherwise the creator is told it has
 * completed.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using GalreTo.Modeler.Design;
using GalreTo.Runtime.Design;

namespace GalreTo.Modeler.Package.Design
{
    public class StarterWizardProgressPage : GalreTo.Runtime.Design.ProgressPage
    {

        public StarterWizardProgressPage()
        {
            InitializeComponent();

            HeaderLabel = "Starter Wizard Progress";
            DescriptionLabel.Font = WizardForm.RegularFont;
            StatusLabel.Font = WizardForm.RegularFont;
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            // Base activation runs first, then the work starts on the worker.
            Worker.RunWorkerAsync();
        }

        private void DoWork()
        {
            StarterWizard form = ((StarterWizard)Form);
            StarterWizardSolutionCreator solutionCreator = form.SolutionCreator;
            solutionCreator.Creating += OnCreating;
            bool result = solutionCreator.Create(form.Configuration);
            Worker.ReportProgress(100);
            base.Form.AddReport(new WizardAction("Result", string.Empty));
            base.Form.AddReport(new WizardAction("Result", result ? "Solution was created successfully." : "Errors were reported."));
        }

        private void OnCreating(object sender, DoWorkEventArgs e)
        {
            // The creator's step text travels in Argument; null or empty steps are ignored.
            string action = (string)e.Argument;
            if (!String.IsNullOrEmpty(action))
            {
                // Reports a percentage of 1, with the step text as user state.
                Worker.ReportProgress(1, action);
                Form.AddReport(new WizardAction("Creating", action));
            }
        }

        protected override void OnWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                ImporterWizardProgress.HandleException(Form, Worker, e.Error);
            }
            else
            {
                StarterWizard form = ((StarterWizard)Form);
                StarterWizardSolutionCreator solutionCreator = form.SolutionCreator;
                // Runs only when no error reached the worker.
                solutionCreator.OnCompleted();
            }
            base.OnWorkerRunWorkerCompleted(sender, e);
        }

        protected override void OnWorkerDoWork(object sender, DoWorkEventArgs e)
        {

            // Under a debugger, exceptions are left uncaught here, so the worker passes them to
            // the completion handler as e.Error.
            if (Debugger.IsAttached)
            {
                DoWork();
            }
            else
            {
                try
                {
                    DoWork();
                }
                catch (Exception ex)
                {
                    ImporterWizardProgress.HandleException(Form, Worker, ex);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }
    }
}
