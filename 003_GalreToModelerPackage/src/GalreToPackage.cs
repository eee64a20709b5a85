/*
 * Hosts the modeler inside Visual Studio as a sited package. The constructor hooks assembly
 * resolution for the whole AppDomain. After base initialization, Initialize registers the project
 * and editor factories, creates the model library and registers it with the object manager,
 * creates the task provider, and enables the matching installed extension. Dispose runs Terminate
 * first, which unregisters the library and disposes the task provider before the base package is
 * disposed. The package also gives product and license text to the shell through
 * IVsInstalledProduct, and maps commands of its own command group to browser pages, new-project
 * dialogs, the options page, an About form and license entry.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Windows.Forms;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.ExtensionManager;

using GalreTo.Model;
using GalreTo.Runtime;
using GalreTo.Modeler.Package.Utilities;
using GalreTo.Runtime.Utilities;
using GalreTo.Modeler.Diagnostics;
using Microsoft.VisualStudio.Shell.Interop;
using System.IO;
using GalreTo.Modeler.Package.Design;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Modeler.Package.PropertyPages;
using SytaRa.License;
using TraceLevel = GalreTo.Modeler.Diagnostics.TraceLevel;

namespace GalreTo.Modeler.Package
{
    /// <summary>
    /// Current package for GalreTo.
    /// </summary>
    [Guid("00000005-0001-0000-0000-000000c0def1")]
    [PackageRegistration(UseManagedResourcesOnly = true)]
    [DefaultRegistryRoot(@"Software\Microsoft\VisualStudio\10.0")]
    [InstalledProductRegistration("#110", "#112", "2.0", IconResourceID = 404)]
    [ProvideLoadKey("Standard", "2.0", "GalreTo", "www.product.example", 101)]
    [ProvideMenuResource(1000, 1)]
    [ProvideToolWindow(typeof(ModelGridToolWindow), Style = VsDockStyle.Tabbed)]
    [ProvideToolWindow(typeof(FontsAndColorsToolWindow), Style = VsDockStyle.Float)]
    [ProvideProjectFactory(typeof(CfxProjectFactory), "GalreTo Entities", "GalreTo Project Files (*.cfxproj);*.cfxproj", "cfxproj", "cfxproj", @"..\..\Templates\Projects")]
    [ProvideProjectItem(typeof(CfxProjectFactory), "GalreTo Project Items", @"..\..\Templates\ProjectItems", 500)]
    [ProvideOptionPage(typeof(OptionsPage), "GalreTo Entities", "General", 113, 114, true)]
    [ProvideOptionPage(typeof(ToolsPage), "GalreTo Entities", "Tools", 113, 132, true)]
    [ProvideOptionPage(typeof(FontsAndColorsPage), "GalreTo Entities", "Surface Rendering", 113, 134, true)]
    [ProvideObject(typeof(GeneralPropertyPage))]
    [ProvideEditorExtension(typeof(CfxSurfaceEditorFactory), ".cfp", 50, NameResourceID = 128, DefaultName = "GalreTo Entities Modeler")]
    [ProvideObject(typeof(ProjectBuildPropertyPage))]
    [ProvideObject(typeof(StarterWizard))]
    [ProvideObject(typeof(ImportStarterWizard))]
    public sealed partial class GalreToPackage : Microsoft.VisualStudio.Shell.Package, IVsInstalledProduct, IOleCommandTarget
    {
        // Cookie returned by RegisterSimpleLibrary in Initialize. Zero means nothing is
        // registered, and Terminate puts it back to zero after unregistering, so a later Terminate
        // skips that step.
        private uint _libraryCookie;
        // Created in Initialize, then disposed and set to null in Terminate, so TaskProvider
        // returns null before Initialize and after disposal.
        private AutoTaskProvider _taskProvider;

        /// <summary>
        /// Default constructor of the package.
        /// Inside this method you can place any initialization code that does not require 
        /// any Visual Studio service because at this point the package object is created but 
        /// not sited yet inside Visual Studio environment. The place to do all the other 
        /// initialization is the Initialize method.
        /// </summary>
        public GalreToPackage()
        {
            // The resolve handler is attached before the package is sited, so assemblies requested
            // while the package loads can already be found. A failure here is only written to
            // trace output, so construction does not throw.
            try
            {
                Tracer.TraceRanges.Trace(TraceLevel.Initialize);
                // Nothing in this class detaches the handler, so it stays on the AppDomain after
                // the package is disposed.
                AppDomain.CurrentDomain.AssemblyResolve += OnCurrentDomainAssemblyResolve;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("GalreToPackage .ctor e:" + ex);
            }
        }

        #region AssemblyResolve

        // Tries several sources in order and returns null when all fail, which lets the runtime
        // report the load failure. First come the assemblies that hold seven known types, then any
        // loaded assembly with exactly the requested full name, then, only for names starting with
        // "GalreTo.", a .dll beside the producers assembly. Example: a request for the full name
        // of the assembly that holds BaseProducer is answered at the fifth check, without touching
        // the file system.
        internal static Assembly OnCurrentDomainAssemblyResolve(object sender, ResolveEventArgs args)
        {
            Assembly result = ResolveUsingType(args.Name, typeof(GalreTo.Model.Common.CodeFluentException));
            if (result == null)
            {
                result = ResolveUsingType(args.Name, typeof(GalreTo.Model.Project));
                if (result == null)
                {
                    result = ResolveUsingType(args.Name, typeof(GalreToContext));
                    if (result == null)
                    {
                        result = ResolveUsingType(args.Name, typeof(GalreToModelerException));
                        if (result == null)
                        {
                            result = ResolveUsingType(args.Name, typeof(GalreTo.Producers.CodeDom.BaseProducer));
                            if (result == null)
                            {
                                result = ResolveUsingType(args.Name, typeof(GalreTo.Runtime.Database.GalreToRuntimeDatabaseException));
                                if (result == null)
                                {
                                    result = ResolveUsingType(args.Name, typeof(GalreTo.Model.Common.Templating.Template));
                                }
                            }
                        }
                    }
                }
            }

            if (result == null)
            {
                // FullName is compared by exact string equality, so a request that differs only in
                // version, culture or key token does not match here.
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (assembly.FullName == args.Name)
                    {
                        result = assembly;
                        break;
                    }
                }
            }

            // Last resort, used only for names starting with "GalreTo.". The library is looked
            // for as a .dll beside the producers assembly.
            if (result == null && args.Name.StartsWith("GalreTo."))
            {
                string name = args.Name;
                // Keep only the simple name from a display name such as "GalreTo.X, Version=...,
                // Culture=...". A name with no comma is used whole.
                int comma = name.IndexOf(',');
                if (comma >= 0)
                {
                    name = name.Substring(0, comma).Trim();
                }

                // Example: "GalreTo.Foo, Version=..., Culture=neutral" is cut to "GalreTo.Foo",
                // which gives the path GalreTo.Foo.dll in the folder of the assembly that holds
                // BaseProducer.
                string location = Path.Combine(Path.GetDirectoryName(typeof(GalreTo.Producers.CodeDom.BaseProducer).Assembly.Location), name + ".dll");

                if (location != null && IOUtilities.FileExists(location))
                {
                    // The assembly name is read from the file on disk and then loaded by that
                    // name, so what loads is described by the file rather than by the requested
                    // display name.
                    result = Assembly.Load(AssemblyName.GetAssemblyName(location));
                }
            }

            return result;
        }

        // Returns the type's assembly when the requested name equals either that assembly's full
        // display name or the type's namespace string. Otherwise it returns null, and the caller
        // moves on to the next type.
        private static Assembly ResolveUsingType(string name, Type type)
        {
            if (type.Assembly.FullName == name)
            {
                return type.Assembly;
            }

            if (type.Namespace == name)
            {
                return type.Assembly;
            }

            return null;
        }

        #endregion

        // Set once in Initialize, so it is null on a package that has not been initialized.
        internal ModelLibrary Library { get; private set; }

        /////////////////////////////////////////////////////////////////////////////
        // Overriden Package Implementation

        #region Package Members

        /// <summary>
        /// Initialization of the package; this method is called right after the package is sited, so this is the place
        /// where you can put all the initialization code that rely on services provided by VisualStudio.
        /// </summary>
        protected override void Initialize()
        {
            try
            {
                Tracer.TraceRanges.Trace(TraceLevel.Initialize);
                // Runs before any factory registration or GetService call below, because those
                // steps need the sited package.
                base.Initialize();

                // Proffer the project factory
                base.RegisterProjectFactory(new CfxProjectFactory(this));
                Tracer.TraceRanges.Trace(TraceLevel.Initialize, "ProjectFactoryRegistered");

                // Proffer the editor factory
                base.RegisterEditorFactory(new CfxSurfaceEditorFactory(this));
                Tracer.TraceRanges.Trace(TraceLevel.Initialize, "SurfaceEditorFactoryRegistered");

                Library = new ModelLibrary(this);
                
                // The cast throws if the object manager service is missing, and ThrowOnFailure
                // turns a failed HRESULT into an exception. In either case the task provider is
                // never created, and the catch below reports the error.
                VsUtilities.ThrowOnFailure(((IVsObjectManager2)GetService(typeof(SVsObjectManager))).RegisterSimpleLibrary(Library, out _libraryCookie));

                _taskProvider = new AutoTaskProvider(this);

                RegisterAsExtension();
            }
            catch (Exception ex)
            {
                // The error is reported and then rethrown, so the shell still sees the package
                // initialization fail.
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }

        // Works with the extension manager only through reflection: InvokeMember for its methods
        // and DataBindingEvaluator.Eval for property paths. It takes the first installed extension
        // whose Header.Name reads "GalreTo Entities" and calls Enable on it when its State,
        // converted to int with 0 as the fallback, is not 1. It returns quietly if the service or
        // the extension list is missing, or if no extension matches.
        private void RegisterAsExtension()
        {
            object manager = GetService(typeof(SVsExtensionManager));
            if (manager == null)
            {
                return;
            }

            var installedExtensions = manager.GetType().InvokeMember("GetInstalledExtensions", BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod, null, manager, null) as IEnumerable;
            if (installedExtensions == null)
            {
                return;
            }

            object forThisExtension = null;
            foreach (object extension in installedExtensions)
            {
                if(extension != null)
                {
                    // Formatting with "{0}" turns a null Eval result into an empty string, so the
                    // comparison below never sees null.
                    string name = string.Format("{0}", DataBindingEvaluator.Eval(extension, "Header.Name"));
                    if(name == "GalreTo Entities")
                    {
                        forThisExtension = extension;
                        break;
                    }
                }
            }

            if (forThisExtension != null)
            {
                // A State value that can't be converted becomes 0, which is not 1, so Enable is
                // called.
                int state = ConvertUtilities.ChangeType<int>(DataBindingEvaluator.Eval(forThisExtension, "State"), 0);
                if (state != 1)
                {
                    manager.GetType().InvokeMember("Enable", BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod, null, manager, new object[] { forThisExtension });
                }
            }
        }

        public AutoTaskProvider TaskProvider
        {
            get
            {
                return _taskProvider;
            }
        }

        // If the object manager can no longer be fetched, the cookie is still cleared even though
        // UnregisterLibrary was not called. Fields are reset after use, so a second call does
        // nothing.
        private void Terminate()
        {
            if (_libraryCookie != 0)
            {
                IVsObjectManager2 objManager = GetService(typeof(SVsObjectManager)) as IVsObjectManager2;
                if (objManager != null)
                {
                    objManager.UnregisterLibrary(_libraryCookie);
                }

                _libraryCookie = 0;
            }

            if(_taskProvider != null)
            {
                _taskProvider.Dispose();
                _taskProvider = null;
            }
        }

        #endregion

        #region IDisposable Members

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Terminate runs first, so its GetService lookup happens before the base package
                // is disposed. An exception is reported and rethrown.
                Terminate();
                base.Dispose(disposing);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }

        #endregion

        #region IVsInstalledProduct Members

        int IVsInstalledProduct.IdBmpSplash(out uint pIdBmp)
        {
            // Zero is returned as the splash bitmap id, with result code 0.
            pIdBmp = 0;
            return 0;
        }

        int IVsInstalledProduct.IdIcoLogoForAboutbox(out uint pIdIco)
        {
            // The icon id 404 is the same IconResourceID given in the InstalledProductRegistration
            // attribute.
            pIdIco = 404;
            return 0;
        }

        int IVsInstalledProduct.OfficialName(out string pbstrName)
        {
            pbstrName = "GalreTo Entities";
            return VSConstants.S_OK;
        }

        // Adds one status line to the product name. An exception from the license check gives the
        // same text as an unlicensed product, so this method always returns S_OK with text.
        int IVsInstalledProduct.ProductDetails(out string pbstrProductDetails)
        {
            pbstrProductDetails = "GalreTo Entities";

            try
            {
                if (IsLicensed)
                {
                    pbstrProductDetails += Environment.NewLine + "Product is licensed";
                }
                else
                {
                    pbstrProductDetails += Environment.NewLine + "Product is not activated";
                }
            }
            catch
            {
                pbstrProductDetails += Environment.NewLine + "Product is not activated";
            }

            return VSConstants.S_OK;
        }

        int IVsInstalledProduct.ProductID(out string pbstrPid)
        {
            // The product id is the version string exposed by GalreToContext.
            pbstrPid = GalreToContext.GalreToVersion;
            return VSConstants.S_OK;
        }

        // Returns the hierarchy of the current shell selection only when it is a CfxProjectNode.
        // It returns null when the selection monitor is missing, when no hierarchy is selected, or
        // when the selected hierarchy is some other project type.
        public CfxProjectNode GetCurrentProject()
        {
            IVsMonitorSelection monSel = (IVsMonitorSelection)GetGlobalService(typeof(SVsShellMonitorSelection));

            if(monSel == null)
            {
                return null;
            }

            IntPtr hierarchyPtr;
            uint itemId;
            IVsMultiItemSelect multiSelectPtr;
            IntPtr selectionContainerPtr;

            // A failed HRESULT from GetCurrentSelection throws here instead of returning null.
            VsUtilities.ThrowOnFailure(monSel.GetCurrentSelection(out hierarchyPtr, out itemId, out multiSelectPtr, out selectionContainerPtr));
            if (hierarchyPtr == IntPtr.Zero)
            {
                return null;
            }
            IVsHierarchy hierarchy = Marshal.GetTypedObjectForIUnknown(hierarchyPtr, typeof(IVsHierarchy)) as IVsHierarchy;
            return hierarchy as CfxProjectNode;
        }

        // Turns off interactive prompts and invalid-license warnings on the shared Handler for the
        // length of the check, so asking for the status shows no UI. Any exception counts as
        // unlicensed. The finally block sets both flags back to true whatever the outcome.
        public static bool IsLicensed
        {
            get
            {
                Handler.IsInteractive = false;
                Handler.WarnOnInvalidLicense = false;
                try
                {
                    return GalreTo.Model.Project.IsLicensed;
                }
                catch 
                {
                    return false;
                }
                finally
                {
                    Handler.IsInteractive = true;
                    Handler.WarnOnInvalidLicense = true;
                }
            }
        }
        
        #endregion

        #region IOleCommandTarget Members

        // Handles only commands in the package's own command group. Unknown ids and other groups
        // fall through without action, and the method returns 0 in every case.
        int IOleCommandTarget.Exec(ref Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            Tracer.TraceRanges.Trace(TraceLevel.Initialize, "Exec:" + CfxNode.TraceCommand(pguidCmdGroup, nCmdID));

            if(pguidCmdGroup == Constants.GuidPackageCmdSet)
            {
                switch (nCmdID)
                {
                    case 8258: // how to use
                        {
                            GalreTo.Modeler.Utilities.WindowsUtilities.OpenDefaultBrowser("http://www.vendor.example/documentation");
                        }
                        break;
                    case 8272: // free resources
                        {
                            GalreTo.Modeler.Utilities.WindowsUtilities.OpenDefaultBrowser("http://www.vendor.example/products/entities/get-started");
                        }
                        break;
                    case 8259: // website
                        {
                            GalreTo.Modeler.Utilities.WindowsUtilities.OpenDefaultBrowser("http://blog.entities.example");
                        }
                        break;
                    case 8260: // feeds
                        {
                            GalreTo.Modeler.Utilities.WindowsUtilities.OpenDefaultBrowser("http://www.vendor.example/rss.aspx");
                        }
                        break;
                    case 8262: // send feedback
                        {
                            GalreTo.Modeler.Utilities.WindowsUtilities.OpenDefaultBrowser("http://www.vendor.example/products/entities/feedback");
                        }
                        break;
                    case 8263: // create new project
                        {
                            // Opens the shell's New Project dialog with the "GalreTo Entities"
                            // node expanded and the blank model template selected.
                            IVsSolution solution = (IVsSolution)GetGlobalService(typeof(IVsSolution));
                            solution.CreateNewProjectViaDlg("GalreTo Entities", "Blank GalreTo Entities Model", 0);
                        }
                        break;
                    case 8285: // options
                        {
                            ShowOptionPage(typeof(OptionsPage));
                        }
                        break;
                    case 8261: // create new wizard project
                        {
                            // The New Project dialog opens only when the starter form closes with
                            // OK, so cancelling creates nothing.
                            StarterFakeWizard wizardPage = new StarterFakeWizard();
                            if (wizardPage.ShowDialog() == DialogResult.OK)
                            {
                                IVsSolution solution = (IVsSolution)GetGlobalService(typeof(IVsSolution));
                                solution.CreateNewProjectViaDlg("GalreTo Entities", "Starter Wizard", 0);
                            }
                        }
                        break;
                    case 8264: // create new import wizard project
                        {
                            ImportStarterFakeWizard wizardPage = new ImportStarterFakeWizard();
                            if (wizardPage.ShowDialog() == DialogResult.OK)
                            {
                                IVsSolution solution = (IVsSolution)GetGlobalService(typeof(IVsSolution));
                                solution.CreateNewProjectViaDlg("GalreTo Entities", "Import Starter Wizard", 0);
                            }
                        }
                        break;
                    case 8257: // about
                        {
                            About wizardPage = new GalreTo.Modeler.Package.Design.About();
                            wizardPage.ShowDialog();
                        }
                        break;
                    case 8265: // enter license serial number
                        {
                            // Holding both Ctrl and Shift skips the "already licensed" message, so
                            // license entry opens even when IsLicensed is true.
                            bool isFake = GalreTo.Modeler.Utilities.WpfUtilities.IsControlKeyDown && GalreTo.Modeler.Utilities.WpfUtilities.IsShiftKeyDown;
                            if (IsLicensed && isFake == false)
                            {
                                GalreTo.Modeler.Utilities.FormUtilities.ShowMessage(null, "The product is already licensed.");
                            }
                            else
                            {
                                // When the product is unlicensed or the key override is held,
                                // control passes to Handler.GetValue, and its return value is
                                // ignored.
                                Handler.GetValue<bool>(-2000);
                            }
                        }
                        break;
                }
            }

            return 0;
        }

        // Only traces the queried commands and returns 0, leaving the flags in prgCmds as the
        // caller passed them.
        int IOleCommandTarget.QueryStatus(ref Guid pguidCmdGroup, uint cCmds, OLECMD[] prgCmds, IntPtr pCmdText)
        {
            Tracer.TraceRanges.Trace(TraceLevel.Initialize, "Cmd:" + CfxNode.TraceCommands(null, pguidCmdGroup, prgCmds));
            return 0;
        }

        #endregion

    }
}
