/*
 * Hosts a FontsAndColorsControl as a Visual Studio options dialog page. On save, the page first
 * runs the base save and then serializes the control's settings to configuration. After that it
 * asks each CfxProjectNode in the open solution to refresh its fonts and colors tool window. Any
 * exception raised while saving is reported through ExceptionHandler and is not passed back to the
 * shell.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using GalreTo.Model.Design;
using GalreTo.Modeler;
using GalreTo.Modeler.Utilities;
using GalreTo.Modeler.Diagnostics;
using GalreTo.Modeler.Design;
using EnvDTE;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Shell;
using GalreTo.Runtime;
using GalreTo.Modeler.Package.Utilities;
using GalreTo.Runtime.Diagnostics;
using TraceLevel = GalreTo.Modeler.Diagnostics.TraceLevel;

namespace GalreTo.Modeler.Package.Design
{
    [Guid("00000005-0020-0000-0000-000000c0def1")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class FontsAndColorsPage : DialogPage
    {
        private readonly FontsAndColorsControl _control;

        public FontsAndColorsPage()
        {
            this._control = new FontsAndColorsControl();
            // The control's own save button is hidden; on this page, saving goes through
            // SaveSettingsToStorage.
            this._control.ShowSave = false;
        }

        public override void SaveSettingsToStorage()
        {
            Tracer.TraceRanges.Trace(TraceLevel.Entering, "SaveSettingsToStorage path=" + FontsAndColorsOptions.ConfigurationFilePath);
            try
            {
                base.SaveSettingsToStorage();

                // Projects are refreshed only after this serialization, so refreshing follows the
                // stored settings.
                this._control.SerializeToConfiguration();

                // When the solution service is unavailable, the settings are still saved, but no
                // tool window is refreshed.
                IVsSolution solution = Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(IVsSolution)) as IVsSolution;
                if (solution != null)
                {
                    foreach (Microsoft.VisualStudio.Shell.Interop.IVsHierarchy hierarchy in VsUtilities.GetProjectsInSolution(solution))
                    {
                        // Hierarchies that are not CfxProjectNode have no such tool window here
                        // and are skipped.
                        CfxProjectNode files = hierarchy as CfxProjectNode;
                        if (files == null)
                        {
                            continue;
                        }

                        files.RefreshFontsAndColorsToolWindow();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
            }
        }

        /// <summary>
        /// The dialog shows the single control instance created in the constructor, so the same
        /// control is reused each time the page is displayed.
        /// </summary>
        protected override IWin32Window Window
        {
            get
            {
                return this._control;
            }
        }
    }
}
