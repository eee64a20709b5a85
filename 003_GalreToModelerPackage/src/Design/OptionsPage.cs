/*
 * Visual Studio options page for the modeler's Options. Each activation reloads Options.Current
 * into the control and records SynchronizeXmlFromModel and BackgroundCompilation. On save, it
 * serializes the options and, if background compilation is on, walks each CfxProjectNode in the
 * solution. For each one it syncs dirty surfaces if synchronization was switched on since
 * activation, and parses if background compilation was. Errors are reported, not rethrown.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using GalreTo.Model.Design;
using GalreTo.Modeler.Design;

namespace GalreTo.Modeler.Package.Design
{
    [Guid("00000005-0005-0000-0000-000000c0def1")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class OptionsPage : DialogPage
    {
        private readonly OptionsControl _control;
        /// <summary>
        /// Values captured in OnActivate; comparing them at save time detects settings switched
        /// from off to on. Both are false until the first activation.
        /// </summary>
        private bool _sync;
        private bool _compile;

        public OptionsPage()
        {
            this._control = new OptionsControl();
        }

        protected override void OnActivate(CancelEventArgs e)
        {
            base.OnActivate(e);

            // Options.Current is re-read on every activation; the control ignores it if it is the
            // same instance it already shows.
            this._control.Options = Options.Current;
            this._sync = this._control.Options.SynchronizeXmlFromModel;
            this._compile = this._control.Options.BackgroundCompilation;
        }

        public override void SaveSettingsToStorage()
        {
            Diagnostics.Tracer.TraceRanges.Trace(Diagnostics.TraceLevel.Entering, "SaveSettingsToStorage sync=" + this._control.Options.SynchronizeXmlFromModel + " path=" + Options.ConfigurationFilePath);
            try
            {
                base.SaveSettingsToStorage();

                this._control.Options.SerializeToConfiguration();

                // With background compilation off, no project is touched at all, so switching on
                // synchronization alone triggers no surface sync.
                if (this._control.Options.BackgroundCompilation)
                {
                    IVsSolution solution = Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(IVsSolution)) as IVsSolution;
                    if (solution != null)
                    {
                        foreach (IVsHierarchy hierarchy in Modeler.Package.Utilities.VsUtilities.GetProjectsInSolution(solution))
                        {
                            CfxProjectNode files = hierarchy as CfxProjectNode;
                            if (files == null)
                            {
                                continue;
                            }

                            // Example: synchronization false at activation and true now means
                            // SyncDirtySurfaces runs; if it was already true at activation,
                            // nothing happens.
                            if (!this._sync && this._control.Options.SynchronizeXmlFromModel)
                            {
                                files.SyncDirtySurfaces();
                            }

                            // Because this block runs only when BackgroundCompilation is true, the
                            // test reduces to whether it was off at activation.
                            if (!this._compile && this._control.Options.BackgroundCompilation)
                            {
                                files.Parse();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Runtime.Diagnostics.ExceptionHandler.Current.Report(ex);
            }
        }

        protected override IWin32Window Window
        {
            get
            {
                return this._control;
            }
        }
    }
}
