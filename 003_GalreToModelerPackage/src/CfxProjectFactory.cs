/*
 * Serves as the Visual Studio project factory for .cfxproj projects. It builds a CfxProjectNode in
 * one of three ways: a file whose name contains "legacy.cfxproj" goes through the conversion
 * wizard, a clone request creates a new file from a template after the new-project dialog, and any
 * other file is loaded as it is. The node goes back to Visual Studio as an IVsProject3 COM
 * pointer. It keeps the package or a wrapped OLE service provider as its site, and each new site
 * gets a fresh Rdt.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using EnvDTE80;
using System.Windows.Forms;
using System.Collections.Generic;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Modeler.Package.Utilities;
using GalreTo.Modeler.Package.Design;
using GalreTo.Modeler.Diagnostics;
using TraceLevel = GalreTo.Modeler.Diagnostics.TraceLevel;

namespace GalreTo.Modeler.Package
{
    [ComVisible(true)]
    [Guid("00000005-0004-0000-0000-000000c0def1")]
    public class CfxProjectFactory : IVsProjectFactory, IDisposable
    {
        #region Fields

        /// <summary>
        /// Holds the raw OLE provider given to SetSite; it stays null while the factory is sited
        /// only on the package.
        /// </summary>
        private Microsoft.VisualStudio.OLE.Interop.IServiceProvider _serviceProvider;
        private IServiceProvider _site;

        #endregion

        public CfxProjectFactory(GalreToPackage package)
        {
            Tracer.TraceRanges.Trace(TraceLevel.CfPackage, "");
            this.Site = package;
            this.DTE = (DTE2)this.Site.GetService(typeof(SDTE));
        }

        #region Properties

        public Microsoft.VisualStudio.OLE.Interop.IServiceProvider ServiceProvider
        {
            get
            {
                return this._serviceProvider;
            }
        }

        /// <summary>
        /// The DTE automation object, read once from the package in the constructor and not
        /// refreshed by SetSite.
        /// </summary>
        internal DTE2 DTE { get; private set; }

        internal Rdt Rdt { get; private set; }

        public IServiceProvider Site
        {
            get { return this._site; }
            // Each site assignment creates a new Rdt over that site, so Rdt always follows the
            // current site.
            private set { this._site = value; Rdt = new Rdt(this._site); }
        }

        #endregion

        #region IVsProjectFactory Members

        /// <summary>
        /// An empty file name gives pfCanCreate 0; any other name gives 1, and S_OK is returned in
        /// both cases.
        /// </summary>
        int IVsProjectFactory.CanCreateProject(string pszFilename, uint grfCreateFlags, out int pfCanCreate)
        {
            pfCanCreate = 0;

            __VSCREATEPROJFLAGS flags = (__VSCREATEPROJFLAGS)grfCreateFlags;
            Tracer.TraceRanges.Trace(TraceLevel.CfPackage, "pszFilename=" + pszFilename + " flags=" + flags);

            if (string.IsNullOrEmpty(pszFilename))
            {
                return VSConstants.S_OK;
            }

            pfCanCreate = 1;

            return VSConstants.S_OK;
        }

        int IVsProjectFactory.Close()
        {
            Tracer.TraceRanges.Trace(TraceLevel.CfPackage, null);
            return VSConstants.S_OK;
        }

            /// <summary>
            /// Strips a trailing ".Model" or ".Design" that is left after the extension is removed:
            /// "Sales.Model.cfxproj" becomes "Sales.Model" and then "Sales". "Sales.Model" already
            /// becomes "Sales" at the first step.
            /// </summary>
            static string GetDefaultNamespace(string fileName)
            {
                string s = Path.GetFileNameWithoutExtension(fileName);
                if (s == null)
                {
                    return s;
                }

                if (s.EndsWith(".Model") || s.EndsWith(".Design"))
                {
                    s = Path.GetFileNameWithoutExtension(s);
                }

                 return s;
            }

        int IVsProjectFactory.CreateProject(string pszFilename, string pszLocation, string pszName, uint grfCreateFlags, ref Guid iidProject, out IntPtr ppvProject, out int pfCanceled)
        {
            ppvProject = IntPtr.Zero;
            // pfCanceled stays 1 on every return except the success path, where it is set to 0.
            pfCanceled = 1;

            try
            {
                __VSCREATEPROJFLAGS flags = (__VSCREATEPROJFLAGS)grfCreateFlags;
                Tracer.TraceRanges.Trace(TraceLevel.CfPackage, "flags=" + flags + " iidProject=" + iidProject + " pszName=" + pszName + " pszFilename=" + pszFilename + " pszLocation=" + pszLocation);
                ppvProject = IntPtr.Zero;

                CfxProjectNode node;
                // Matching is by substring and ignores case, so any path that contains
                // "legacy.cfxproj" goes through conversion.
                if (pszFilename != null && pszFilename.IndexOf("legacy.cfxproj", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    GalreTo.Modeler.Design.ConverterWizard wiz = new GalreTo.Modeler.Design.ConverterWizard();
                    if (wiz.ShowDialog() != DialogResult.OK)
                    {
                        pfCanceled = 1;
                        return 0;
                    }

                    // Only a converted project file that exists is opened; a missing target
                    // returns with no project and pfCanceled still 1.
                    if (wiz.ProjectConverter != null && wiz.ProjectConverter.TargetProjectPath != null && IOUtilities.FileExists(wiz.ProjectConverter.TargetProjectPath))
                    {
                        node = new CfxProjectNode(this, wiz.ProjectConverter.TargetProjectPath);
                        node.Load(true);
                    }
                    else
                    {
                      return 0;
                    }
                }
                else if ((flags & __VSCREATEPROJFLAGS.CPF_CLONEFILE) == __VSCREATEPROJFLAGS.CPF_CLONEFILE)
                {
                    var form = new GalreTo.Modeler.Package.Design.NewProject();
                    form.DefaultNamespace = GetDefaultNamespace(pszName);
                    // While StarterWizard is running the dialog is skipped, and the namespace
                    // derived from pszName is used as it stands.
                    if (!StarterWizard.IsRunning && form.ShowDialog() != DialogResult.OK)
                    {
                        pfCanceled = 1;
                        return 0;
                    }

                    // Appends ".cfxproj" unless the name already ends in it. Location "C:\Work"
                    // with name "Sales" gives "C:\Work\Sales.cfxproj", and "Sales.Model" gives
                    // "Sales.Model.cfxproj".
                    string destination = Path.Combine(pszLocation, pszName);
                    string e = Path.GetExtension(destination);
                    if (e == null || string.Compare(e, ".cfxproj", StringComparison.OrdinalIgnoreCase) != 0)
                    {
                           destination = destination + ".cfxproj";
                    }

                    // Any existing file at the destination is deleted before the template is
                    // written there.
                    IOUtilities.PathDelete(destination);

                    node = new CfxProjectNode(this, destination);

                    node.CreateFileFromTemplate(pszFilename, destination, pszName, form.DefaultNamespace);
                    node.Load(true);
                }
                else
                {
                    node = new CfxProjectNode(this, pszFilename);
                    node.Load(true);
                }

                pfCanceled = 0;
                // Visual Studio receives the COM interface pointer for IVsProject3 on the node.
                ppvProject = Marshal.GetComInterfaceForObject(node, typeof(IVsProject3));

                return VSConstants.S_OK;
            }
            catch (Exception ex)
            {
                // The exception is reported and shown to the user, then S_OK is returned with a
                // zero pointer and pfCanceled at 1.
                ExceptionHandler.Current.Report(ex, new KeyValuePair<string, object>("ShowToUser", true));
                VsUtilities.ShowErrorMessageBox(this.Site, GalreToRuntimeException.GetAllMessages(ex));
                return VSConstants.S_OK;
            }
        }

        #endregion

        #region IVsProjectFactory Members

        int IVsProjectFactory.SetSite(Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider)
        {
            Tracer.TraceRanges.Trace(TraceLevel.CfPackage, "serviceProvider=" + serviceProvider);
            // Replaces the package site with a managed wrapper around the OLE provider, which also
            // creates a new Rdt.
            this.Site = new ServiceProvider(serviceProvider);
            this._serviceProvider = serviceProvider;

            return VSConstants.S_OK;
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // The site is disposed and cleared only if it implements IDisposable; a site that does
            // not is kept.
            IDisposable disposable = this._site as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
                this._site = null;
            }
        }

        #endregion
    }
}
