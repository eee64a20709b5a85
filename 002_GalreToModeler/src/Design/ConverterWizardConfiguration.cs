namespace GalreTo.Modeler.Design
{
    using System;
    using System.ComponentModel;
    using GalreTo.Model.Design;
    using GalreTo.Runtime.Design;

    /// <summary>
    /// Converter configuration wizard page.
    /// </summary>
    public class ConverterWizardConfiguration : AdvancedPropertyGridPage
    {
        private IContainer components;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConverterWizardConfiguration"/> class.
        /// </summary>
        public ConverterWizardConfiguration()
        {
            this.InitializeComponent();

            this.HeaderLabel = "Conversion Configuration";
        }

        /// <summary>
        /// Handles the Activated event of the Page control.
        /// </summary>
        protected override void OnActivated()
        {
            base.OnActivated();

            // The grid edits the wizard's shared converter directly, so the values set here are
            // the ones the progress page converts with.
            ProjectConverter model = ((ConverterWizard)this.Form).ProjectConverter;    
            this.ConfigurationPropertyGrid.SelectedObject = model;
        }
        protected override void OnNext()
        {
            ProjectConverter model = ((ConverterWizard)this.Form).ProjectConverter;            
            // The chosen options are recorded as configuration actions before base.OnNext runs.
            // Each line pairs an identifier with the current value of its property.
            this.Form.AddAction(new WizardAction("IDCopyOptions", "Configuration", "Copy Options: " + model.CopyOptions));
            this.Form.AddAction(new WizardAction("IDPackagePath", "Configuration", "Package Path: " + model.PackagePath));
            this.Form.AddAction(new WizardAction("IDTargetDirectoryPath", "Configuration", "Target Directory Path: " + model.TargetDirectoryPath));

            base.OnNext();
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
