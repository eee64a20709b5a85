namespace GalreTo.Modeler.Design
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;
    using GalreTo.Model.Design;
    using GalreTo.Runtime.Design;

    /// <summary>
    /// Wizard to convert a project.
    /// </summary>
    public class ConverterWizard : WizardForm
    {
        private readonly ConverterWizardProgress _progress;
        private readonly SummaryPage _summary;
        private IContainer components;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConverterWizard"/> class.
        /// </summary>
        public ConverterWizard()
        {
            // This is created before the pages, which cast Form to ConverterWizard to reach this
            // single converter instance.
            this.ProjectConverter = new ProjectConverter();

            this.InitializeComponent();

            this.Text = "Convert Wizard";

            // Page order: welcome, configuration, summary, progress, report. The progress page
            // moves on to its NextPage once conversion ends.
            this.AddPage(new ConverterWizardWelcome());
            this.AddPage(new ConverterWizardConfiguration());
            this._summary = new SummaryPage();
            this.AddPage(this._summary);
            this._progress = new ConverterWizardProgress();
            this.AddPage(this._progress);
            this.AddPage(new ReportPage());
        }

        /// <summary>
        /// Finish the Wizard.
        /// </summary>
        protected override void OnFinish()
        {
            // Finishing jumps to the progress page, and activating that page runs the conversion.
            this.SetCurrentPage(this._progress);
        }

        /// <summary>
        /// Gets the project converter.
        /// </summary>
        /// <value>The <see cref="CodeFluent.Model.Design.ProjectConverter"/> to use.</value>
        public ProjectConverter ProjectConverter { get; private set; }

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
