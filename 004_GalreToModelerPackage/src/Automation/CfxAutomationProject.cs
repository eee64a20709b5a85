/*
 * Exposes a CfxProjectNode through the EnvDTE.Project automation interface. Most members read
 * straight from Node or from services obtained via Node.Site, and several return null, an empty
 * string or a constant. Members that can fail, such as ConfigurationManager, Delete, IsDirty, Name
 * and UniqueName, report the exception to ExceptionHandler.Current and then rethrow it. The
 * Globals object is built once in the constructor, while ProjectItems and Properties create a new
 * wrapper on every read.
 */
using System;
using System.Windows.Forms;
using GalreTo.Runtime.Diagnostics;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using EnvDTE;
using Microsoft.VisualStudio.Shell;
using GalreTo.Model;
using GalreTo.Modeler.Package.Utilities;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Modeler.Package.Automation
{
    /// <summary>
    /// Based on EnvDTE.Project
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.CLSCompliant(false)]
    public class CfxAutomationProject : EnvDTE.Project
    {
        #region Private Fields

        /// <summary>
        /// Created once per automation project, with this project as its owner, and handed out
        /// unchanged by Globals.
        /// </summary>
        private readonly CfxAutomationGlobals _globals;
        /// <summary>
        /// Filled lazily by ConfigurationManager; it stays null while the extensibility service is
        /// unavailable, so the lookup is tried again on the next read.
        /// </summary>
        private EnvDTE.ConfigurationManager _configurationManager;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CfxAutomationProject"/> class.
        /// </summary>
        /// <param name="node">The project node.</param>
        internal CfxAutomationProject(CfxProjectNode node)
        {
            this.Node = node;
            this._globals = new CfxAutomationGlobals(this);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the node.
        /// </summary>
        /// <value>The node.</value>
        public CfxProjectNode Node { get; private set; }

        #endregion

        #region Implementation of EnvDTE.Project

        public EnvDTE.CodeModel CodeModel
        {
            get { return null; }
        }

        public EnvDTE.Projects Collection
        {
            get { return null; }
        }

        public EnvDTE.ConfigurationManager ConfigurationManager
        {
            get
            {
                try
                {
                    if (this._configurationManager == null)
                    {
                        // The as-cast yields null when the service is missing or does not
                        // implement IVsExtensibility3, and in that case null is returned.
                        IVsExtensibility3 vsExtensibility = this.Node.Site.GetService(typeof(EnvDTE.IVsExtensibility)) as IVsExtensibility3;
                        if (vsExtensibility != null)
                        {
                            object obj;
                            // Requests the configuration manager for the root item of this
                            // project's hierarchy.
                            vsExtensibility.GetConfigMgr(Node, VSConstants.VSITEMID_ROOT, out obj);
                            this._configurationManager = (EnvDTE.ConfigurationManager)obj;
                        }
                    }

                    return this._configurationManager;
                }
                catch (Exception ex)
                {
                    // The bare throw rethrows the original exception with its stack trace after
                    // reporting it.
                    ExceptionHandler.Current.Report(ex);
                    throw;
                }
            }
        }

        public EnvDTE.DTE DTE
        {
            // Looked up from the site on every read rather than cached.
            get { return (EnvDTE.DTE)this.Node.Site.GetService(typeof(EnvDTE.DTE)); }
        }

        public void Delete()
        {
            try
            {
                this.Node.Remove();
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }

        public string ExtenderCATID
        {
            get { return string.Empty; }
        }

        public object ExtenderNames
        {
            get { return null; }
        }

        public string FileName
        {
            // Maps a null or empty Url to an empty string, so callers never get null.
            get { return string.IsNullOrEmpty(Node.Url) ? string.Empty : Node.Url; }
        }

        public string FullName
        {
            get
            {
                // The path comes from the node's IPersistFileFormat.GetCurFile; the format value
                // is discarded and a null or empty path becomes an empty string.
                string full;
                uint format;
                ((IPersistFileFormat)Node).GetCurFile(out full, out format);
                return string.IsNullOrEmpty(full) ? string.Empty : full;
            }
        }

        /// <summary>
        /// Gets the globals.
        /// </summary>
        /// <value>The globals.</value>
        public Globals Globals
        {
            get { return this._globals; }
        }

        public bool IsDirty
        {
            get
            {
                try
                {
                    return Node.IsDirty;
                }
                catch (Exception ex)
                {
                    ExceptionHandler.Current.Report(ex);
                    throw;
                }
            }
            set { }
        }

        public string Kind
        {
            // The "B" format gives the GUID in braces, for example
            // {00000000-0000-0000-0000-000000000000}.
            get { return Node.ProjectGuid.ToString("B"); }
        }

        public string Name
        {
            get
            {
                try
                {
                    return string.IsNullOrEmpty(this.Node.Caption) ? string.Empty : this.Node.Caption;
                }
                catch (Exception ex)
                {
                    ExceptionHandler.Current.Report(ex);
                    throw;
                }
            }
            set
            {
                try
                {
                    // Renames go through the node's InternalRename; any failure is reported and
                    // rethrown.
                    this.Node.InternalRename(value);
                }
                catch (Exception ex)
                {
                    ExceptionHandler.Current.Report(ex);
                    throw;
                }
            }
        }

        public object Object
        {
            get { return Node; }
        }

        public EnvDTE.ProjectItem ParentProjectItem
        {
            get { return null; }
        }

        public EnvDTE.ProjectItems ProjectItems
        {
            // Both arguments are the project node, so the collection is rooted at the project
            // itself.
            get { return new CfxAutomationProjectItems(Node, Node); }
        }

        public EnvDTE.Properties Properties
        {
            get { return new CfxAutomationProperties(this); }
        }

        public void Save(string fileName)
        {
        }

        public void SaveAs(string newFileName)
        {
        }

        public bool Saved
        {
            // Derived from IsDirty, so errors from the node surface here after being reported.
            get { return !IsDirty; }
            set { }
        }

        public string UniqueName
        {
            get
            {
                try
                {
                    string uniqueName = null;
                    IVsSolution vsSolution = this.Node.Site.GetService(typeof(IVsSolution)) as IVsSolution;
                    // Without a solution service uniqueName stays null and an empty string is
                    // returned; a failing HRESULT throws, and the exception is reported and
                    // rethrown.
                    if (vsSolution != null)
                        VsUtilities.ThrowOnFailure(vsSolution.GetUniqueNameOfProject(this.Node, out uniqueName));

                    return string.IsNullOrEmpty(uniqueName) ? string.Empty : uniqueName;
                }
                catch (Exception ex)
                {
                    ExceptionHandler.Current.Report(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Gets the extender.
        /// </summary>
        /// <param name="extenderName">Name of the extender.</param>
        /// <returns></returns>
        public object get_Extender(string extenderName)
        {
            return null;
        }
        #endregion
    }
}
