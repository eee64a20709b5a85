/*
 * Implements the extension package that the development environment loads to host the modeler: its
 * attributes register the project type, the editor for ".cfp" files, tool windows, option pages
 * and wizards, while Initialize creates the factories and registers a browse library and a task
 * provider. A constructor-installed AssemblyResolve handler finds the product's own assemblies by
 * matching already-loaded types, then any loaded assembly with the same full name, then a DLL
 * beside the producer assembly. Exec handles the package's menu command set by showing dialogs,
 * opening pages or starting project-creation wizards. Terminate undoes the Initialize
 * registrations when the package is disposed.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.Win32;
using System.ComponentModel.Design;
using Microsoft.VisualStudio.TextManager.Interop;
using System.Windows.Forms;
using System.IO;
using GalreTo.Modeler.Diagnostics;
using GalreTo.Modeler.Utilities;
using GalreTo.Modeler.Package.Utilities;
using System.Reflection;
using System.Xml.Schema;
using GalreTo.Model;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Modeler.Package.Design;
using GalreTo.Modeler.Package.PropertyPages;
using GalreTo.Runtime.Windows;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Modeler.Package {
    /// <summary>
    /// Registration attributes are read at setup time to write the package's registry entries, so
    /// the type arguments here must match the factories and pages created or shown at run time.
    /// </summary>
    [PackageRegistration(UseManagedResourcesOnly = true)]
    [DefaultRegistryRoot(@"Software\Microsoft\VisualStudio\9.0")]
    [Guid(Constants.GuidPackageString)]
    [InstalledProductRegistration(true, "#110", "#112", "2.0", IconResourceID = 404)]
    [ProvideMenuResource(1000, 1)]
    [ProvideObject(typeof(GeneralPropertyPage))]
    [ProvideObject(typeof(ProjectBuildPropertyPage))]

    [ProvideObject(typeof(StarterWizard))]
    [ProvideObject(typeof(ImportStarterWizard))]

    [ProvideEditorExtension(typeof(CfxSurfaceEditorFactory), ".cfp", 50, NameResourceID = 128, DefaultName="CodeFluent Entities Modeler")]
    [ProvideToolWindow(typeof(ModelGridToolWindow), Style = VsDockStyle.Tabbed)]
    [ProvideToolWindow(typeof(FontsAndColorsToolWindow), Style = VsDockStyle.Float)]

    [ProvideOptionPage(typeof(OptionsPage), "CodeFluent Entities", "General", 113, 114, true)]
    [ProvideOptionPage(typeof(ToolsPage), "CodeFluent Entities", "Tools", 113, 132, true)]
    [ProvideOptionPage(typeof(FontsAndColorsPage), "CodeFluent Entities", "Surface Rendering", 113, 134, true)]

    [ProvideProjectFactory(typeof(CfxProjectFactory), "CodeFluent Entities", "CodeFluent Project Files (*.cfxproj);*.cfxproj", "cfxproj", "cfxproj",
        @"..\..\Templates\Projects")]
    [ProvideProjectItem(typeof(CfxProjectFactory), "CodeFluent Project Items", @"..\..\Templates\ProjectItems", 500)]
    [ProvideLoadKey("Standard", "2.0", "CodeFluent", "www.vendor.example", 101)]
    public sealed class CodeFluentPackage : Microsoft.VisualStudio.Shell.Package,
        IOleCommandTarget, IVsInstalledProduct {
        // Cookie returned by the object manager for the registered library; zero means nothing is
        // registered, which Terminate relies on.
        private uint _libraryCookie;
        private AutoTaskProvider _taskProvider;

        // Checks the license quietly: interactive prompts and invalid-license warnings are
        // switched off for the check and switched back on in the finally block, and any exception
        // counts as unlicensed.
        public static bool IsLicensed {
            get {
                SytaRa.License.Handler.IsInteractive = false;
                SytaRa.License.Handler.WarnOnInvalidLicense = false;
                try {
                    // The finally block runs after this value is computed, so the handler flags
                    // are restored even on the success path.
                    return Model.Project.IsLicensed;
                }
                catch {
                    return false;
                }
                finally {
                    SytaRa.License.Handler.IsInteractive = true;
                    SytaRa.License.Handler.WarnOnInvalidLicense = true;
                }
            }
        }

        // Hooks assembly resolution as early as possible so that later type loads during
        // Initialize can already fall back to the resolver; a failure here is only traced, so the
        // package can still be created.
        public CodeFluentPackage() {
            try {
                Tracer.TraceRanges.Trace(TraceLevel.Constructor, "");
                AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(OnCurrentDomainAssemblyResolve);
            }
            catch (Exception exc) {
                System.Diagnostics.Trace.WriteLine("CodeFluentPackage .ctor e:" + exc);
            }
        }

        // Resolves an assembly name in three stages, each tried only if the previous one found
        // nothing: matching a set of known product types, then an exact full-name match among
        // assemblies already loaded in the domain, then loading a DLL of that simple name from the
        // directory of the producer assembly.
        internal static Assembly OnCurrentDomainAssemblyResolve(object sender, ResolveEventArgs args) {
            // Only the first type is tried outside the nested block; the remaining types are
            // checked in turn and the chain stops at the first match.
            Assembly a = ResolveUsingType(args.Name, typeof(Model.Common.CodeFluentException));
            if (a == null) {
                a = ResolveUsingType(args.Name, typeof(Model.Project));
                if (a == null)
                    a = ResolveUsingType(args.Name, typeof(Runtime.CodeFluentContext));
                if (a == null)
                    a = ResolveUsingType(args.Name, typeof(CodeFluentModelerException));
                if (a == null)
                    a = ResolveUsingType(args.Name, typeof(Producers.CodeDom.BaseProducer));
                if (a == null)
                    a = ResolveUsingType(args.Name, typeof(Runtime.Database.CodeFluentRuntimeDatabaseException));
                if (a == null)
                    a = ResolveUsingType(args.Name, typeof(Model.Common.Templating.Template));
            }
            if (a == null) {
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies()) {
                    if (assembly.FullName == args.Name) {
                        a = assembly;
                        break;
                    }
                }
            }
            // The file fallback applies only to names with this prefix, so unrelated failed loads
            // return null and let the runtime report them.
            if (a == null && args.Name.StartsWith("CodeFluent.")) {
                string name = args.Name;
                int index = name.IndexOf(',');
                if (index >= 0)
                    name = name.Substring(0, index).Trim();
                string path = Path.Combine(Path.GetDirectoryName(typeof(Producers.CodeDom.BaseProducer).Assembly.Location),
                    name + ".dll");

                if (IOUtilities.FileExists(path)) {
                    // Loads by the assembly name read from the file rather than by path, so the
                    // identity recorded in the file decides what is loaded.
                    a = Assembly.Load(AssemblyName.GetAssemblyName(path));
                }
            }
            return a;
        }

        // Returns the type's assembly when the requested name equals either that assembly's full
        // name or the type's namespace, and null otherwise.
        private static Assembly ResolveUsingType(string name, Type type) {
            if (type.Assembly.FullName == name)
                return type.Assembly;
            if (type.Namespace == name)
                return type.Assembly;
            return null;
        }

        internal ModelLibrary Library { get; private set; }

        // Calls the base initialization first so that services are available, then registers the
        // project and editor factories, the browse library and the task provider; any failure is
        // reported and then rethrown.
        protected override void Initialize() {
            try {
                Tracer.TraceRanges.Trace(TraceLevel.Constructor, "");

                base.Initialize();

                RegisterProjectFactory(new CfxProjectFactory(this));
                Tracer.TraceRanges.Trace(TraceLevel.Constructor, "ProjectFactoryRegistered");

                RegisterEditorFactory(new CfxSurfaceEditorFactory(this));
                Tracer.TraceRanges.Trace(TraceLevel.Constructor, "SurfaceEditorFactoryRegistered");
                Library = new ModelLibrary(this);
                IVsObjectManager2 om2 = (IVsObjectManager2)GetService(typeof(SVsObjectManager));
                // The cookie is stored so that Terminate can unregister the library; a failed
                // HRESULT throws and leaves the cookie at zero.
                VsUtilities.ThrowOnFailure(om2.RegisterSimpleLibrary(Library, out _libraryCookie));

                _taskProvider = new AutoTaskProvider(this);
            }
            catch (Exception exc) {
                ExceptionHandler.Current.Report(exc);
                throw;
            }
        }

        public AutoTaskProvider TaskProvider {
            get {
                return _taskProvider;
            }
        }

        // Releases what Initialize registered; each resource is cleared after release, so a second
        // call does nothing.
        private void Terminate() {
            if (_libraryCookie != 0) {
                IVsObjectManager2 om2 = GetService(typeof(SVsObjectManager)) as IVsObjectManager2;
                if (om2 != null)
                    om2.UnregisterLibrary(_libraryCookie);
                _libraryCookie = 0;
            }
            if (_taskProvider != null) {
                _taskProvider.Dispose();
                _taskProvider = null;
            }
        }

        protected override void Dispose(bool disposing) {
            try {
                // Registrations are removed before the base disposal, while the service provider
                // can still supply the object manager.
                Terminate();
                base.Dispose(disposing);
            }
            catch (Exception exc) {
                ExceptionHandler.Current.Report(exc);
                throw;
            }
        }

        #region IOleCommandTarget Members

        // Acts only on commands from the package's own command group; any other group, and any
        // unlisted command ID, falls through and still returns S_OK.
        int IOleCommandTarget.Exec(ref Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut) {
            Tracer.TraceRanges.Trace(TraceLevel.Constructor, "Exec:" + CfxNode.TraceCommand(pguidCmdGroup, nCmdID));
            if (pguidCmdGroup == Constants.GuidPackageCmdSet) {
                switch (nCmdID) {
                    case 8257:
                        About aboutForm = new About();
                        aboutForm.ShowDialog();
                        break;
                    case 8258:
                        WindowsUtilities.OpenDefaultBrowser("http://www.vendor.example/documentation");
                        break;
                    case 8272:
                        WindowsUtilities.OpenDefaultBrowser("http://www.vendor.example/products/codefluent-entities/get-started");
                        break;
                    case 8259:
                        WindowsUtilities.OpenDefaultBrowser("http://blog.vendor.example");
                        break;
                    case 8260:
                        WindowsUtilities.OpenDefaultBrowser("http://www.vendor.example/rss.aspx");
                        break;
                    case 8262:
                        WindowsUtilities.OpenDefaultBrowser("http://www.vendor.example/products/codefluent-entities/feedback");
                        break;
                    case 8263:
                        IVsSolution solution = (IVsSolution)Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(IVsSolution));
                        solution.CreateNewProjectViaDlg("CodeFluent Entities", "Blank CodeFluent Entities Model", 0);
                        break;
                    case 8285:
                        ShowOptionPage(typeof(OptionsPage));
                        break;
                    case 8261: {
                            StarterFakeWizard wizard = new StarterFakeWizard();
                            // Cancelling the wizard dialog ends the command without opening the
                            // new-project dialog.
                            if (wizard.ShowDialog() != DialogResult.OK)
                                return VSConstants.S_OK;
                            IVsSolution solution1 = (IVsSolution)Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(IVsSolution));
                            solution1.CreateNewProjectViaDlg("CodeFluent Entities", "Starter Wizard", 0);
                        }
                        break;
                    case 8264: {
                            ImportStarterFakeWizard wizard = new ImportStarterFakeWizard();
                            if (wizard.ShowDialog() != DialogResult.OK)
                                return VSConstants.S_OK;
                            IVsSolution solution1 = (IVsSolution)Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(IVsSolution));
                            solution1.CreateNewProjectViaDlg("CodeFluent Entities", "Import Starter Wizard", 0);
                        }
                        break;
                    case 8265:
                        // Holding both Ctrl and Shift skips the already-licensed message, so the
                        // license handler call below runs even for a licensed product.
                        bool hideRegistrationInfoWindow = WpfUtilities.IsControlKeyDown && WpfUtilities.IsShiftKeyDown;
                        if (IsLicensed && !hideRegistrationInfoWindow) {
                            FormUtilities.ShowMessage(null, "The product is already licensed.");
                            break;
                        }
                        SytaRa.License.Handler.GetValue<bool>(-2000);
                        break;
            }
            }
            return VSConstants.S_OK;
        }

        // Only traces the queried commands; prgCmds is left unchanged and S_OK is always returned.
        int IOleCommandTarget.QueryStatus(ref Guid pguidCmdGroup, uint cCmds, OLECMD[] prgCmds, System.IntPtr pCmdText) {
            Tracer.TraceRanges.Trace(TraceLevel.Constructor, "Cmd:" + CfxNode.TraceCommands(null, pguidCmdGroup, prgCmds));
            return VSConstants.S_OK;
        }

        #endregion

        #region IVsInstalledProduct Members - Implementation of IDE Splash Screens

        // Zero is returned as the splash bitmap resource ID.
        int IVsInstalledProduct.IdBmpSplash(out uint pIdBmp) {
            pIdBmp = 0;
            return VSConstants.S_OK;
        }

        // Same icon resource ID as the one given in the InstalledProductRegistration attribute.
        int IVsInstalledProduct.IdIcoLogoForAboutbox(out uint pIdIco) {
            pIdIco = 404;
            return VSConstants.S_OK;
        }

        int IVsInstalledProduct.OfficialName(out string pbstrName) {
            pbstrName = "CodeFluent Entities";
            return VSConstants.S_OK;
        }

        // Appends a license status line to the product name; both an unlicensed result and any
        // exception produce the not-activated text.
        int IVsInstalledProduct.ProductDetails(out string pbstrProductDetails) {
            pbstrProductDetails = "CodeFluent Entities";
            try {
                if (IsLicensed)
                    pbstrProductDetails += Environment.NewLine + "Product is licensed";
                else
                    pbstrProductDetails += Environment.NewLine + "Product is not activated";
            } catch {
                pbstrProductDetails += Environment.NewLine + "Product is not activated";
            }
            return VSConstants.S_OK;
        }

        int IVsInstalledProduct.ProductID(out string pbstrPid) {
            // The product ID shown is the runtime version string.
            pbstrPid = GalreTo.Runtime.CodeFluentContext.CodeFluentVersion;
            return VSConstants.S_OK;
        }

        #endregion

        // Returns the hierarchy of the current shell selection when it is a project node of this
        // package's type, and null when there is no selection service, no selected hierarchy, or
        // the hierarchy is of another type.
        public CfxProjectNode GetCurrentProject() {
            IntPtr hierarchyPtr;
            IntPtr selectionContainerPtr;
            uint itemId;
            IVsMultiItemSelect multiItemSelect;
            IVsMonitorSelection monitorSelection = (IVsMonitorSelection)Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(SVsShellMonitorSelection));
            if (monitorSelection == null) {
                return null;
            }
            VsUtilities.ThrowOnFailure(monitorSelection.GetCurrentSelection(out hierarchyPtr, out itemId, out multiItemSelect, out selectionContainerPtr));
            // A zero pointer means the selection holds no hierarchy, for example when no solution
            // item is selected.
            if (hierarchyPtr == IntPtr.Zero) {
                return null;
            }

            IVsHierarchy hierarchy = Marshal.GetTypedObjectForIUnknown(hierarchyPtr, typeof(IVsHierarchy)) as IVsHierarchy;

                return hierarchy as CfxProjectNode;
        }


    }
}
