/*
 * Hosts a multi-page setup wizard that a COM caller such as the EnvDTE wizard engine starts
 * through IDTWizard.Execute. Execute first builds a StarterWizardSolutionCreator and initializes
 * it with the caller's arguments; only if that returns OK is the form shown modally, and the
 * dialog result becomes the wizard result. The pages run in the order AddPages registers them, and
 * finishing jumps to the stored progress page. The static IsRunning flag is true only while
 * Execute runs. ImportStarterFakeWizard reuses the same host with a single welcome page that
 * closes the form when Next is pressed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell;
using GalreTo.Runtime.Design;
using EnvDTE;
using Microsoft.VisualStudio;
using System.Runtime.InteropServices;
using GalreTo.Producers;
using GalreTo.Model;
using GalreTo.Runtime;
using GalreTo.Model.Common;
using GalreTo.Modeler.Package.Design;
using GalreTo.Model.Design;
using GalreTo.Runtime.Utilities;
using GalreTo.Producers.CodeDom;
using ComEnvDTE = EnvDTE;


namespace GalreTo.Modeler.Package.Design
{
    /// <summary>
    /// The COM attributes fix the class identity and ProgId, so COM clients can create the wizard
    /// by name and call it through IDTWizard.
    /// </summary>
    [
    ComVisible(true),
    Guid("00000005-0029-0000-0000-000000c0def1"),
    ProgId("CodeFluent.Modeler.Package.Design.StarterWizard")
    ]
    public class StarterWizard : GalreTo.Runtime.Design.WizardForm, IDTWizard
    {
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Kept so OnFinish can switch to this page; it is set only by this class's AddPages.
        /// </summary>
        private StarterWizardProgressPage _progressPage;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }
        
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Text = "StarterWizard";
        }

        public StarterWizard()
        {
            this.Configuration = new StarterWizardConfiguration();
            this.AddPages();
            this.ShowExceptions = true;
            InitializeComponent();
            this.Text = "CodeFluent Entities Starter Wizard";
            this.AddPages();
            // Enter triggers Next and Escape triggers Close, so pressing Enter moves forward one
            // page instead of ending the dialog.
            this.AcceptButton = this.NextButton;
            this.CancelButton = this.CloseButton;
        }

        public StarterWizardSolutionCreator SolutionCreator
        {
            get;
            private set;
        }
        
        public string DefaultNamespace
        {
            get;
            set;
        }

        /// <summary>
        /// Static, so it is shared by every wizard instance; Execute resets it in a finally block,
        /// so it drops back to false even when the run throws.
        /// </summary>
        public static bool IsRunning
        {
            get;
            private set;
        }

        public StarterWizardConfiguration Configuration
        {
            get;
            private set;
        }

        /// <summary>
        /// Registration order is page order: the summary page comes before the progress page, and
        /// the report page comes last.
        /// </summary>
        protected virtual void AddPages()
        {
            this.AddPage(new StarterWizardModelPage());
            this.AddPage(new StarterWizardArchitecturePage());
            this.AddPage(new StarterWizardLanguagePage());
            this.AddPage(new StarterWizardClientPage());
            this.AddPage(new StarterWizardPersistencePage());
            this.AddPage(new StarterWizardConnectionStringPage());
            this.AddPage(new StarterWizardSummaryPage());
            this._progressPage = new StarterWizardProgressPage();
            this.AddPage(this._progressPage);
            this.AddPage(new ReportPage());
        }
        
        /// <summary>
        /// Returns null when nothing is selected or when the first selected item's Tag is not a
        /// StarterWizardItemAttribute; only the first selected item is examined.
        /// </summary>
        internal static StarterWizardItemAttribute GetSelectedItem(ListView listView)
        {
            if (listView.SelectedItems.Count == 0)
            {
                return null;
            }

            return listView.SelectedItems[0].Tag as StarterWizardItemAttribute;
        }

        /// <summary>
        /// Does not call the base OnFinish; it moves to the progress page, so the form stays open
        /// after Finish.
        /// </summary>
        protected override void OnFinish()
        {
            this.SetCurrentPage(this._progressPage);
        }

        #region IDTWizard Members

        void IDTWizard.Execute(object application, IntPtr hwndOwner, ref object[] contextParams, ref object[] customParams, ref EnvDTE.wizardResult retval)
        {
            try
            {
                IsRunning = true;
                retval = this.Execute(application, new Win32Window((int)hwndOwner), contextParams, customParams);
            }
			catch (Exception ex)
			{
				// The error is shown against the owner window and then rethrown, so the COM caller
				// still sees the failure.
				Runtime.Diagnostics.ExceptionHandler.HandleException(ex, new Win32Window((int)hwndOwner), new KeyValuePair<string, object>[0]);
				throw;
			}
            finally
            {
                IsRunning = false;
            }
        }

        protected virtual StarterWizardSolutionCreator NewStarterWizardSolutionCreator()
        {
            return new StarterWizardSolutionCreator(this);
        }

        /// <summary>
        /// Returns wizardResultCancel if the solution creator's Initialize does not return OK, and
        /// the form is then never shown; otherwise DefaultNamespace is copied from the creator
        /// before ShowDialog.
        /// </summary>
        protected virtual EnvDTE.wizardResult Execute(object application, IWin32Window hwndOwner, object[] contextParams, object[] customParams)
        {
            this.SolutionCreator = NewStarterWizardSolutionCreator();
            this.SolutionCreator.ErrorBoxTitle = this.Text;
            DialogResult result = this.SolutionCreator.Initialize(application, hwndOwner, contextParams, customParams);
            if (result != DialogResult.OK)
            {
                return EnvDTE.wizardResult.wizardResultCancel;
            }

            this.DefaultNamespace = this.SolutionCreator.DefaultNamespace;

            result = this.ShowDialog(hwndOwner);
            if (result == DialogResult.OK)
            {
                return EnvDTE.wizardResult.wizardResultSuccess;
            }

            return EnvDTE.wizardResult.wizardResultCancel;
        }

        #endregion

        /// <summary>
        /// Wraps a raw window handle so it can be passed as the owner to WinForms dialogs and the
        /// exception handler.
        /// </summary>
        internal class Win32Window : IWin32Window
        {
            public Win32Window(int handle)
            {
                Handle = new IntPtr(handle);
            }

            public IntPtr Handle
            {
                get;
                set;
            }
        }
    }

    /// <summary>
    /// The base constructor's AddPages calls dispatch to the override below, so this wizard gets
    /// only the welcome page and none of the starter pages.
    /// </summary>
    public class ImportStarterFakeWizard : StarterWizard
    {
        private System.ComponentModel.IContainer components;

        public ImportStarterFakeWizard()
        {
            InitializeComponent();
            this.Text = "CodeFluent Entities Import Starter Wizard";
            this.CancelOnClose = true;
        }

        protected override void AddPages()
        {
            this.AddPage(new ImportStarterWizardWelcomePage());
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // Next is enabled whenever the form is activated, because the only page is the one
            // that ends the wizard.
            this.NextButton.Enabled = true;
        }

        protected override void OnNext()
        {
            // CancelOnClose is cleared before Close, so leaving through Next is not handled like
            // an ordinary close, which keeps the flag set by the constructor.
            this.CancelOnClose = false;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }
        
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Text = "StarterWizard";
        }
    }
}
