/*
 * Wizard page that runs the project conversion as soon as it is shown, then moves on to the next
 * page. Messages from the converter's Converting event are added to the form's report as they
 * arrive. A failure is unwrapped, logged and added to the report. The page advances whether the
 * conversion succeeded or failed.
 */
#pragma warning disable 436
namespace GalreTo.Modeler.Design
{
    using System;
    using System.ComponentModel;
    using System.Reflection;
    using GalreTo.Model.Design;
    using GalreTo.Runtime.Design;
    using GalreTo.Runtime.Diagnostics;

    /// <summary>
    /// Configuration wizard progress page.
    /// </summary>
    public class ConverterWizardProgress : ProgressPage
    {
        private IContainer components;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConverterWizardProgress"/> class.
        /// </summary>
        public ConverterWizardProgress()
        {
            this.InitializeComponent();

            this.HeaderLabel = "Conversion Progress";
        }

        protected override void OnActivated()
        {
            base.OnActivated();

            try
            {
                this.DoConvert();
            }
            catch (Exception e)
            {
                // Failures are caught here, so the move to the next page below always happens.
                this.HandleException(e);
            }

            this.Form.SetCurrentPage(this.NextPage);
        }
        protected virtual void DoConvert()
        {
            ProjectConverter converter = ((ConverterWizard)this.Form).ProjectConverter;   
            converter.Converting += this.OnConverting;

            // The page itself is passed to the converter, which lets the converter use it during
            // the run.
            converter.Convert(this);
           
            // Reaching this point means Convert returned without throwing, so progress is set to
            // 100 and a blank line and a success line are reported.
            this.Worker.ReportProgress(100);
            this.Form.AddReport(new WizardAction("Result", string.Empty));
            this.Form.AddReport(new WizardAction("Result", "Conversion was successful."));
        }
        private void OnConverting(object sender, ProjectConversionEventArgs e)
        {
            this.Form.AddReport(new WizardAction("Result", e.Message));
        }

        private void HandleException(Exception e)
        {
            // Reflection-based calls wrap the real error. Recursion peels off nested layers until
            // it reaches an exception that is not a TargetInvocationException, or one with no
            // inner exception. That exception is then logged and reported.
            if (e is TargetInvocationException && e.InnerException != null)
            {
                this.HandleException(e.InnerException);
            }
            else
            {
                ExceptionHandler.Current.Report(e);
                this.Form.AddReport(e);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
        }
    }
}
