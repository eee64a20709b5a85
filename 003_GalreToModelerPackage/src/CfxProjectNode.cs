/*
 * Represents a modeler project as the root node of a Visual Studio project hierarchy, and serves
 * as the hub that other nodes and editors use for services, solution paths, build configuration
 * and diagnostics. The constructor ties the node to its factory's service provider and creates two
 * extra BackgroundHierarchy objects, which group background-compiler errors and XML-synchronizer
 * errors apart from the project's own errors. It then registers the node with the OLE component
 * manager for idle-time callbacks. Parse queues a background parse on a private thread pool, and
 * any errors it reports are marshalled back to the captured dispatcher and become Error List tasks
 * through the OutputTask family of overloads. The output window, config provider, solution info
 * and document tracker are created lazily on first access and then cached in fields.
 */
namespace GalreTo.Modeler.Package
{
    using GalreTo.Modeler.Design;
    using GalreTo.Modeler.Diagnostics;
    using GalreTo.Model;
    using GalreTo.Model.Common;
    using GalreTo.Model.Common.Design;
    using GalreTo.Model.Common.Packaging;
    using GalreTo.Model.Packaging;
    using Microsoft.Build.BuildEngine;
    using Microsoft.VisualStudio;
    using Microsoft.VisualStudio.OLE.Interop;
    using Microsoft.VisualStudio.Shell;
    using Microsoft.VisualStudio.Shell.Interop;
    using Microsoft.VisualStudio.Text;
    using Microsoft.VisualStudio.TextManager.Interop;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;
    using GalreTo.Runtime.Utilities;
    using GalreTo.Runtime;
    using GalreTo.Modeler.Package.Design;
    using System.Xml;
    using GalreTo.Modeler.Package.Utilities;
    using EnvDTE;
    using System.Windows.Threading;
    using GalreTo.Modeler.Package.Automation;
    using System.Windows.Controls;

    [ComVisible(true)]
    [Guid("00000005-0006-0000-0000-000000c0def1")]
    public partial class CfxProjectNode : CfxNode,
        IVsGetCfgProvider,
        IVsProject3,
        IVsProject2,
        IVsProject,
        IPersistFileFormat,
        IPersist,
        IVsProjectBuildSystem,
        IVsSccProject2,
        IVsUIHierarchy,
        IVsHierarchy,
        IVsPersistHierarchyItem2,
        IVsPersistHierarchyItem,
        IVsHierarchyDeleteHandler,
        IVsHierarchyDropDataTarget,
        IVsHierarchyDropDataSource2,
        IVsHierarchyDropDataSource,
        IVsProjectSpecialFiles,
        IOleComponent,
        IDisposable
    {
        #region Fields

        private readonly List<CfxSurfaceEditorPane> _openEditors = new List<CfxSurfaceEditorPane>();
        private readonly Dictionary<int, IntPtr> _iconsHandles = new Dictionary<int, IntPtr>();
        /// <summary>
        /// Hierarchy event sinks keyed by their advise cookie; SinkIsDead drops one entry by cookie
        /// and EventSinks hands out a snapshot of the whole set.
        /// </summary>
        private readonly Dictionary<uint, IVsHierarchyEvents> _eventSinks = new Dictionary<uint, IVsHierarchyEvents>();
        private readonly Dictionary<Producer, bool> _producersInitialized = new Dictionary<Producer, bool>();
        private readonly Dictionary<SubProducer, bool> _subProducersInitialized = new Dictionary<SubProducer, bool>();

        /// <summary>
        /// Runs background work such as ThreadParseProject so that parsing never blocks the thread
        /// that owns the hierarchy.
        /// </summary>
        private readonly CustomThreadPool _threadPool;
        private DocumentTracker _documentTracker;
        private uint _sinkCookie;
        /// <summary>
        /// Cookie returned by FRegisterComponent in the constructor; it identifies this node to the
        /// OLE component manager.
        /// </summary>
        private uint _oleComponentId;
        private bool _dontSyncParts;
        /// <summary>
        /// Dispatcher of the thread that ran the constructor; ThreadParseProject uses it to push
        /// error output back onto that thread.
        /// </summary>
        private Dispatcher _uiDispatcher;
        private bool _bufferSyncDirtySurfaces;
        internal bool _buildConfigHasChanged;
        private bool _syncDirtySurfacesRequested;
        private ConfigProvider _configProvider;
        /// <summary>
        /// Holds 0 when no parse is running and 1 while ThreadParseProject works; it is swapped
        /// with Interlocked so that at most one parse runs at a time.
        /// </summary>
        private int _projectParsing;
        private int _needReload;
        /// <summary>
        /// The three solution paths are filled together by ResolveSolution; a non-null folder path
        /// marks them as already resolved.
        /// </summary>
        private string _solutionFilePath;
        private string _solutionFolderPath;
        private string _solutionUserOptionsFilePath;
        /// <summary>
        /// Used as the HierarchyItem of background-compiler and XML-synchronizer tasks, so that
        /// each group can be cleared through ClearTasks without touching the other group or the
        /// project's own tasks.
        /// </summary>
        internal BackgroundHierarchy _backgroundHierarchy;
        internal BackgroundHierarchy _synchronizerHierarchy;

        private IVsSolution _solution;

        private SyncState _lastSyncState;
        private SyncState _lastBuildState;

        /// <summary>
        /// _outputWindow and _outputWindowPane are cached as a pair by the OutputWindow getter; the
        /// window is only kept once a pane has been obtained.
        /// </summary>
        private IVsHierarchy _hierarchy;
        private IVsOutputWindow _outputWindow;
        private bool _showAllFiles;
        private IVsOutputWindowPane _outputWindowPane;

        private uint _parentHierarchyId;
        /// <summary>
        /// When this is null, Site falls back to the factory's service provider.
        /// </summary>
        private System.IServiceProvider _site;

        private MsBuildProjectProperties _msBuildProjectProperties;
        private global::Microsoft.Build.BuildEngine.Project _msBuildProject;

        private CfxAutomationProject _automationProject;

        private StringBuilder _productionResults;
        private List<IVsBuildStatusCallback> _buildCallbacks;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CfxProjectNode"/> class.
        /// </summary>
        /// <param name="factory">The factory.</param>
        /// <param name="fullName">The full name.</param>
        public CfxProjectNode(CfxProjectFactory factory, string fullName)
            : base(null, Path.GetFileNameWithoutExtension(fullName), fullName)
        {
            // Checked here because factory.Site is dereferenced just below to find the package and
            // the component manager.
            if (factory == null)
                throw new ArgumentNullException("factory");

            // Created before anything else so that OutputBackgroundTask and OutputXmlSynchronizer
            // always have a hierarchy to attach their tasks to.
            this._backgroundHierarchy = new BackgroundHierarchy(this, "Background compiler");
            this._synchronizerHierarchy = new BackgroundHierarchy(this, "Xml Synchronizer");

            // Fixed project type GUID; it also becomes ItemTypeGuid and the GUID used to look up
            // item templates.
            this.ProjectGuid = new Guid("00000005-0004-0000-0000-000000c0def1");
            this.AddItemTemplatesGuid = this.ProjectGuid;

            // A direct cast, so it throws InvalidCastException if the factory's site is not the
            // package type.
            this.VisualStudioPackage = (GalreToPackage)factory.Site;
            this.Factory = factory;

            this._eventSinks = new Dictionary<uint, IVsHierarchyEvents>();

            // The pool is sized from the processor count (Environment.ProcessorCount and twenty
            // times it, for example 4 and 80 on a four-core machine) and runs at BelowNormal
            // priority, so parse work yields to the UI thread.
            this._threadPool = new CustomThreadPool(Environment.ProcessorCount, 20 * Environment.ProcessorCount, 10, "CFS{1}", ThreadPriority.BelowNormal);

            // The result is not null-checked, so a missing component manager service fails at the
            // FRegisterComponent call.
            IOleComponentManager componentManager = (IOleComponentManager)factory.Site.GetService(typeof(SOleComponentManager));

            OLECRINFO[] crinfo = new OLECRINFO[1];
            // The component manager requires cbSize to equal the marshalled size of OLECRINFO.
            crinfo[0].cbSize = (uint)Marshal.SizeOf(typeof(OLECRINFO));
            // Asks for idle-time callbacks and also periodic ones while idle; the periodic
            // interval is set by uIdleTimeInterval below, in milliseconds (1000 means once per
            // second).
            crinfo[0].grfcrf = ((uint)_OLECRF.olecrfNeedIdleTime | (uint)_OLECRF.olecrfNeedPeriodicIdleTime);
            // Requests notification when the host enters modal, redraw-off or warnings-off states.
            crinfo[0].grfcadvf = ((uint)_OLECADVF.olecadvfModal | (uint)_OLECADVF.olecadvfRedrawOff | (uint)_OLECADVF.olecadvfWarningsOff);
            crinfo[0].uIdleTimeInterval = 1000;
            // Passes this as the IOleComponent, so the manager calls back into this node's
            // IOleComponent members; the returned id is kept in _oleComponentId.
            componentManager.FRegisterComponent(this, crinfo, out this._oleComponentId);

            // Whatever thread runs the constructor becomes the thread that background parse errors
            // are marshalled to.
            this._uiDispatcher = Dispatcher.CurrentDispatcher;
        }

        #endregion

        #region CfxNode Members

        /// <summary>
        /// Builds the property-browser descriptor from the runtime type of the browsed object, so
        /// browser must not be null.
        /// </summary>
        protected override ModelFilteredTypeDescriptor GetBrowserFilteredTypeDescriptor(object browser)
        {
            ModelFilteredTypeDescriptor two = new ProjectModelFilteredTypeDescriptor(this, browser.GetType());
            return two;
        }

        public override object Browser
        {
            get
            {
                // Before a package has been loaded there is no model project to browse, so the
                // property grid gets null.
                if (this.Package != null)
                {
                    return this.Package.Project;
                }
                return null;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the visual studio package.
        /// </summary>
        /// <value>The visual studio package.</value>
        public GalreToPackage VisualStudioPackage { get; private set; }

        /// <summary>
        /// Gets the package.
        /// </summary>
        /// <value>The package.</value>
        public ProjectPackage Package { get; private set; }

        /// <summary>
        /// Gets or sets all nodes.
        /// </summary>
        /// <value>All nodes.</value>
        internal CfxAllNodeCollection AllNodes { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is building.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is building; otherwise, <c>false</c>.
        /// </value>
        public bool IsBuilding { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is loading.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is loading; otherwise, <c>false</c>.
        /// </value>
        public bool IsLoading { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is saving.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is saving; otherwise, <c>false</c>.
        /// </value>
        public bool IsSaving { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether this instance is closing.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is closing; otherwise, <c>false</c>.
        /// </value>
        public bool IsClosing { get; private set; }

        /// <summary>
        /// Gets or sets the image list.
        /// </summary>
        /// <value>The image list.</value>
        public ImageList ImageList { get; internal set; }

        /// <summary>
        /// Gets the producers node.
        /// </summary>
        /// <value>The producers node.</value>
        public CfxProducersNode ProducersNode { get; private set; }

        /// <summary>
        /// Gets the patterns node.
        /// </summary>
        /// <value>The patterns node.</value>
        public CfxPatternsNode PatternsNode { get; private set; }

        /// <summary>
        /// Gets the parts node.
        /// </summary>
        /// <value>The parts node.</value>
        public CfxPartsNode PartsNode { get; private set; }

        /// <summary>
        /// Gets the surfaces node.
        /// </summary>
        /// <value>The surfaces node.</value>
        public CfxSurfacesNode SurfacesNode { get; private set; }

        /// <summary>
        /// Gets the resources node.
        /// </summary>
        /// <value>The resources node.</value>
        public CfxResourcesNode ResourcesNode { get; private set; }

        /// <summary>
        /// Gets the user types node.
        /// </summary>
        /// <value>The user types node.</value>
        public CfxUserTypesNode UserTypesNode { get; private set; }

        /// <summary>
        /// Gets the stores node.
        /// </summary>
        /// <value>The stores node.</value>
        public CfxStoresNode StoresNode { get; private set; }

        /// <summary>
        /// Gets the model node.
        /// </summary>
        /// <value>The model node.</value>
        public CfxModelNode ModelNode { get; private set; }

        /// <summary>
        /// Gets the references node.
        /// </summary>
        /// <value>The references node.</value>
        public CfxReferencesNode ReferencesNode { get; private set; }

        /// <summary>
        /// Gets the project GUID.
        /// </summary>
        /// <value>The project GUID.</value>
        public Guid ProjectGuid { get; private set; }

        /// <summary>
        /// Gets the factory.
        /// </summary>
        /// <value>The factory.</value>
        public CfxProjectFactory Factory { get; private set; }

        /// <summary>
        /// Gets the MS build project properties.
        /// </summary>
        /// <value>The MS build project properties.</value>
        internal MsBuildProjectProperties MsBuildProjectProperties
        {
            get
            {
                return this._msBuildProjectProperties;
            }
        }

        /// <summary>
        /// Gets the MS build project.
        /// </summary>
        /// <value>The MS build project.</value>
        public global::Microsoft.Build.BuildEngine.Project MsBuildProject
        {
            get
            {
                return this._msBuildProject;
            }
        }

        /// <summary>
        /// Gets the output window.
        /// </summary>
        /// <value>The output window.</value>
        public IVsOutputWindow OutputWindow
        {
            get
            {
                // Runs only until a usable window and pane pair has been found; after that the
                // cached window is returned directly.
                if (this._outputWindow == null)
                {
                    this._outputWindow = (IVsOutputWindow)this.Site.GetService(typeof(SVsOutputWindow));

                    if (this._outputWindow != null)
                    {
                        // Uses the shell's General output pane rather than a pane owned by this
                        // project.
                        Guid debugPaneGuid = VSConstants.GUID_OutWindowGeneralPane;

                        this._outputWindow.GetPane(ref debugPaneGuid, out this._outputWindowPane);

                        if (this._outputWindowPane == null)
                        {
                            // Creates the General pane when the shell has none yet, initially
                            // hidden (third argument 0) and not cleared with the solution (fourth
                            // argument 0); hr >= 0 is the COM success test.
                            int hr = this._outputWindow.CreatePane(ref debugPaneGuid, "General", 0, 0);

                            if (hr >= 0)
                            {
                                hr = this._outputWindow.GetPane(ref debugPaneGuid, out this._outputWindowPane);

                                if (hr >= 0)
                                {
                                    // Activation happens only for a pane created here, which
                                    // brings the new pane to the front once.
                                    this._outputWindowPane.Activate();
                                }
                            }
                        }
                    }

                    // Also covers a null output window service; resetting _outputWindow makes
                    // callers such as OutputLine see null and makes the next access retry the
                    // whole lookup.
                    if (this._outputWindowPane == null)
                    {
                        this._outputWindow = null;
                    }
                }

                return this._outputWindow;
            }
        }
        #endregion

        #region IVsHierarchy Members

        public override bool CanBeSourceControlled
        {
            get
            {
                return true;
            }
        }

        public override bool CanDropTable
        {
            get
            {
                return true;
            }
        }

        #endregion

        /// <summary>
        /// Removing an unknown cookie is a no-op, since Dictionary.Remove just returns false.
        /// </summary>
        internal void SinkIsDead(uint cookie)
        {
            this._eventSinks.Remove(cookie);
        }

        internal IEnumerable<KeyValuePair<uint, IVsHierarchyEvents>> EventSinks
        {
            get
            {
                // Copies the pairs into an array so callers can enumerate and notify sinks while
                // SinkIsDead removes entries from the dictionary.
                List<KeyValuePair<uint, IVsHierarchyEvents>> list = new List<KeyValuePair<uint, IVsHierarchyEvents>>(_eventSinks);
                return list.ToArray();
            }
        }

        #region NodeProperties overridden properties

        /// <summary>
        /// Together with MenuCommandId, this makes the shell show its standard project-node context
        /// menu for this node.
        /// </summary>
        public override Guid MenuCommandSet
        {
            get
            {
                return VsMenus.guidSHLMainMenu;
            }
        }

        public override int MenuCommandId
        {
            get
            {
                return VsMenus.IDM_VS_CTXT_PROJNODE;
            }
        }

        public override Guid ItemTypeGuid
        {
            get { return this.ProjectGuid; }
        }

        public override int ImageIndex
        {
            get
            {
                return 53;
            }
        }

        #endregion

        /// <summary>
        /// Case-insensitive extension filter that hides source-control metadata (.vspscc), user
        /// option (.user) and solution user option (.suo) files; a path with no extension gives an
        /// empty string and is shown, and path must not be null because ToLowerInvariant is called
        /// on the extension.
        /// </summary>
        internal bool ShowFile(string path)
        {
            string extension = Path.GetExtension(path).ToLowerInvariant();

            if (extension == ".vspscc" || extension == ".user" || extension == ".suo")
            {
                return false;
            }

            return true;
        }

        public bool ShowAllFiles
        {
            get
            {
                return this._showAllFiles;
            }
            set
            {
                // Returning early on an unchanged value avoids needlessly reloading or pruning the
                // resources tree.
                if (this._showAllFiles == value)
                {
                    return;
                }

                this._showAllFiles = value;

                // Turning the option off only prunes the excluded nodes already present, while
                // turning it on rebuilds the resources node so those nodes appear; in both cases
                // ResourcesNode must already exist.
                if (!this._showAllFiles)
                {
                    this.ResourcesNode.RemoveExcludedNodes();
                }
                else
                {
                    this.ResourcesNode.Reload();
                }
            }
        }

        /// <summary>
        /// flags and docData are only traced; the MSBuild project file is written first, and when a
        /// package is loaded the result of SavePackage replaces the result of that MSBuild save.
        /// </summary>
        protected override bool Save(VSSAVEFLAGS flags, string filePath, IntPtr docData)
        {
            Tracer.TraceRanges.Trace(TraceLevel.Info, "flags:" + flags + " filePath:" + filePath + " docData:" + docData);

            bool saved = SaveMsBuildProjectFile(false, null);

            if (this.Package != null)
            {
                return SavePackage();
            }

            return saved;
        }

        /// <summary>
        /// The project counts as dirty if either the MSBuild properties or the build configuration
        /// report changes; if both are still null the answer is false, because the fields are read
        /// directly and the lazy ConfigProvider property is not used.
        /// </summary>
        private bool IsProjectDirty()
        {
            if (this._msBuildProjectProperties != null && this._msBuildProjectProperties.IsDirty)
            {
                return true;
            }
            if (this._configProvider != null && this._configProvider.IsDirty)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Created and loaded on first access; Load runs exactly once per provider instance created
        /// here.
        /// </summary>
        internal ConfigProvider ConfigProvider
        {
            get
            {
                if (this._configProvider == null)
                {
                    this._configProvider = new ConfigProvider(this);
                    this._configProvider.Load();
                }
                return this._configProvider;
            }
        }

        public IVsSolution Solution
        {
            get
            {
                ResolveSolution();
                return this._solution;
            }
        }

        public string SolutionFilePath
        {
            get
            {
                ResolveSolution();
                return this._solutionFilePath;
            }
        }

        public string SolutionFolderPath
        {
            get
            {
                ResolveSolution();
                return this._solutionFolderPath;
            }
        }

        public string SolutionUserOptionsFilePath
        {
            get
            {
                ResolveSolution();
                return this._solutionUserOptionsFilePath;
            }
        }

        /// <summary>
        /// Once _solutionFolderPath is non-null the cached values are reused; while it stays null,
        /// every access to Solution or to the path properties queries again.
        /// </summary>
        private void ResolveSolution()
        {
            if (this._solutionFolderPath != null)
                return;

            if (this._solution == null)
            {
                // Fetched through the global service provider rather than Site, so this works even
                // before a site is available.
                this._solution = (IVsSolution)global::Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(IVsSolution));
            }
            if (this._solution != null)
            {
                // One call fills the folder, solution file and user options file paths together.
                this._solution.GetSolutionInfo(out this._solutionFolderPath, out this._solutionFilePath, out this._solutionUserOptionsFilePath);
            }
        }

        internal DocumentTracker DocumentTracker
        {
            get
            {
                // Created on first use and kept for the lifetime of this node.
                if (this._documentTracker == null)
                {
                    this._documentTracker = new DocumentTracker(this);
                }
                return this._documentTracker;
            }
        }

        public System.IServiceProvider Site
        {
            get
            {
                if (this._site == null)
                {
                    return this.Factory.Site;
                }
                return this._site;
            }
        }

        /// <summary>
        /// Returns the build log only when it already exists: for a root model part in folder Model
        /// and DefaultNamespace Sample, the result is Model\Sample.build.xml. It is null when no
        /// package is loaded or the file is missing.
        /// </summary>
        public string BuildLogFilePath
        {
            get
            {
                if (this.Package == null)
                {
                    return null;
                }

                string extensionFilePath = Path.Combine(Path.GetDirectoryName(this.Package.RootModelPart.AbsoluteFilePath), this.Package.DefaultNamespace + ".build.xml");

                if (!File.Exists(extensionFilePath))
                {
                    return null;
                }

                return extensionFilePath;
            }
        }

        /// <summary>
        /// Only the project node itself is offered to source control.
        /// </summary>
        public override IEnumerable<CfxNode> GetSccNodes()
        {
            yield return this;
        }

        public override bool CanRemove(bool allowUi)
        {
            return true;
        }

        public override bool CanDelete(bool allowUi)
        {
            return false; // we don't want to show recycle bin folder.
        }

        /// <summary>
        /// Reads the RootModelPart Include attribute straight from the project file without loading
        /// the project; it returns null when no such element exists, and Load throws if the file is
        /// missing or is not well-formed XML.
        /// </summary>
        public static string GetRootModelPart(string cfxFilePath)
        {
            if (cfxFilePath == null)
            {
                throw new ArgumentNullException("cfxFilePath");
            }

            XmlDocument document = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the file are not fetched.
            document.XmlResolver = null;
            document.Load(cfxFilePath);

            // The "//" path matches a RootModelPart element anywhere in the document, and the
            // prefix is bound to the MSBuild namespace by the shared namespace manager; only the
            // first match is used.
            XmlNode node = document.SelectSingleNode("//msb:RootModelPart/@Include", GalreTo.Model.Common.Constants.MsBuildNamespaceManager);
            if (node == null)
            {
                return null;
            }
            return node.Value;
        }

        public void Parse()
        {
            // A null text clears earlier background-compiler tasks; this happens even when
            // background compilation is switched off, so stale errors do not linger.
            this.OutputBackgroundTask(false, (string)null);

            if (!Options.Current.BackgroundCompilation)
            {
                return;
            }

            this._threadPool.QueueUserWorkItem(ThreadParseProject);
        }

        /// <summary>
        /// Runs on a pool thread; obj is not used. Parse failures never escape this method: a
        /// thrown exception becomes one task, and each entry of the returned error collection
        /// becomes its own task.
        /// </summary>
        private void ThreadParseProject(object obj)
        {
            // If another parse already holds the flag, this request is dropped rather than queued,
            // so overlapping Parse calls cost nothing.
            if (Interlocked.Exchange(ref this._projectParsing, 1) != 0)
            {
                return;
            }

            ErrorCollection errors = null;
            try
            {
                // The AvoidOutput option is always added on top of the user's background
                // compilation options.
                errors = this.Package.Project.ParseOutOfProcess(ProjectLoadOptions.Background, Options.Current.BuildPlatform, Options.Current.BackgroundCompilationOptions | BackgroundOptions.AvoidOutput);
            }
            catch (Exception ex)
            {
                try
                {
                    // Invoke blocks this worker until the UI thread has written the task; the
                    // empty catch keeps a failing dispatcher, for example during shutdown, from
                    // ending the worker.
                    this._uiDispatcher.Invoke(new Action(() => this.OutputBackgroundTask(false, ex)));
                }
                catch
                {
                }
            }

            if (errors != null)
            {
                foreach (Exception ex in errors)
                {
                    try
                    {
                        this._uiDispatcher.Invoke(new Action(() => this.OutputBackgroundTask(false, ex)));
                    }
                    catch
                    {
                    }
                }
            }

            // Clears the flag so that the next Parse call can start a new run.
            Interlocked.Exchange(ref this._projectParsing, 0);
        }

        #region Additions for the editors

        /// <summary>
        /// Silently does nothing when no output window or pane could be obtained; reading
        /// OutputWindow is also what creates and caches the pane used on the next line.
        /// </summary>
        public void OutputLine(string text)
        {
            if (this.OutputWindow == null)
                return;

            this._outputWindowPane.OutputStringThreadSafe(text + Environment.NewLine);
            // Pumps pending window messages so the pane repaints during long operations run on the
            // UI thread.
            Application.DoEvents(); // avoid freeze
        }

        /// <summary>
        /// Rewords the standard exception wording so messages refer to the other listed errors; for
        /// example "see inner exception" becomes "see other errors".
        /// </summary>
        private static string BeautifyErrorMessage(string text)
        {
            return text.Replace("inner exception", "other errors");
        }

        /// <summary>
        /// Outputs the warnings.
        /// </summary>
        /// <param name="autoShow">if set to <c>true</c> [auto show].</param>
        /// <param name="errors">The errors.</param>
        public void OutputWarnings(bool autoShow, ErrorCollection errors)
        {
            this.OutputWarnings(autoShow, errors, null);
        }

        /// <summary>
        /// Opens the Error List at most once, and only when there is something to show; each
        /// exception becomes a warning echoed to the output pane, all tagged with the same optional
        /// fileName.
        /// </summary>
        public void OutputWarnings(bool autoShow, ErrorCollection errors, string fileName)
        {
            if (errors == null)
                throw new ArgumentNullException("errors");

            if (autoShow && errors.Count > 0)
            {
                VsUtilities.ExecuteCommand(this.Site, "View.ErrorList");
            }
            foreach (Exception ex in errors)
            {
                this.OutputWarning(false, GalreToRuntimeException.GetInterestingExceptionMessage(ex), fileName, true);
            }
        }

        /// <summary>
        /// Outputs the tasks.
        /// </summary>
        /// <param name="autoShow">if set to <c>true</c> [auto show].</param>
        /// <param name="errors">The errors.</param>
        public void OutputTasks(bool autoShow, ErrorCollection errors)
        {
            // Same as OutputWarnings, except that each exception becomes an error task with its
            // own file position and the output pane is not written.
            if (errors == null)
                throw new ArgumentNullException("errors");

            if (autoShow && errors.Count > 0)
            {
                VsUtilities.ExecuteCommand(this.Site, "View.ErrorList");
            }
            foreach (Exception ex in errors)
            {
                this.OutputTask(false, ex);
            }
        }

        /// <summary>
        /// Outputs the task.
        /// </summary>
        /// <param name="autoShow">if set to <c>true</c> [auto show].</param>
        /// <param name="e">The e.</param>
        public void OutputTask(bool autoShow, Exception e)
        {
            // Takes the file, line and column from the exception's node info; the recursion below
            // adds one task per inner exception, so an exception with one inner exception yields
            // two tasks. e must not be null.
            INodeInfo info = CodeFluentException.GetNodeInfo(e);
            this.OutputTask(autoShow, BeautifyErrorMessage(e.Message), info.FilePath, info.LineNumber, info.LinePosition);

            if (e.InnerException != null)
            {
                this.OutputTask(autoShow, e.InnerException);
            }
        }

        /// <summary>
        /// Outputs the warning.
        /// </summary>
        /// <param name="autoShow">if set to <c>true</c> [auto show].</param>
        /// <param name="text">The text.</param>
        public ErrorTask OutputWarning(bool autoShow, string text)
        {
            return this.OutputWarning(autoShow, text, null, true);
        }

        /// <summary>
        /// A null text clears every task owned by this project node instead of adding one. Unlike
        /// OutputTask, warnings are not checked for duplicates and carry no line, column or
        /// navigation handler.
        /// </summary>
        public ErrorTask OutputWarning(bool autoShow, string text, string fileName, bool outputLine)
        {
            if (text == null)
            {
                Tracer.TraceRanges.Trace(TraceLevel.Verbose, "Clear tasks");
                this.VisualStudioPackage.TaskProvider.ClearTasks(this);
                return null;
            }

            if (autoShow)
            {
                VsUtilities.ExecuteCommand(this.Site, "View.ErrorList");
            }

            if (outputLine)
            {
                // The echo to the output pane gets a "Warning: " prefix, while the Error List
                // entry keeps the bare text.
                this.OutputLine("Warning: " + text);
            }
            Tracer.TraceRanges.Trace(TraceLevel.Verbose, "Output warning: " + text);

            ErrorTask task = new ErrorTask();
            task.CanDelete = false;
            task.Category = TaskCategory.BuildCompile;
            task.ErrorCategory = TaskErrorCategory.Warning;
            task.HierarchyItem = this;
            task.Priority = TaskPriority.High;
            task.Text = text;

            // An empty file name leaves the task unattached to any document.
            if (!String.IsNullOrEmpty(fileName))
            {
                task.Document = fileName;
            }

            this.VisualStudioPackage.TaskProvider.Tasks.Add(task);

            return task;
        }

        /// <summary>
        /// Outputs the task.
        /// </summary>
        /// <param name="text">The text.</param>
        public ErrorTask OutputTask(bool autoShow, string text)
        {
            return this.OutputTask(autoShow, text, null, 0, 0);
        }

        /// <summary>
        /// Errors reported through this overload belong to the project node itself, so a null-text
        /// clear here does not touch background or synchronizer tasks.
        /// </summary>
        public ErrorTask OutputTask(bool autoShow, string text, string fileName, int line, int column)
        {
            return this.OutputTask(autoShow, text, fileName, line, column, this);
        }

        public ErrorTask OutputBackgroundTask(bool autoShow, string text)
        {
            return this.OutputBackgroundTask(autoShow, text, null, 0, 0);
        }

        public void OutputBackgroundTask(bool autoShow, Exception e)
        {
            INodeInfo info = CodeFluentException.GetNodeInfo(e);
            this.OutputBackgroundTask(autoShow, BeautifyErrorMessage(e.Message), info.FilePath, info.LineNumber, info.LinePosition);

            if (e.InnerException != null)
            {
                this.OutputBackgroundTask(autoShow, e.InnerException);
            }
        }

        /// <summary>
        /// Background-compiler errors go under _backgroundHierarchy, which is why Parse can clear
        /// them on their own.
        /// </summary>
        public ErrorTask OutputBackgroundTask(bool autoShow, string text, string fileName, int line, int column)
        {
            return this.OutputTask(autoShow, text, fileName, line, column, this._backgroundHierarchy);
        }

        /// <summary>
        /// XML-synchronizer errors go under their own hierarchy, so they can be cleared separately
        /// from build and background errors.
        /// </summary>
        public ErrorTask OutputXmlSynchronizer(bool autoShow, string text, string fileName, int line, int column)
        {
            return this.OutputTask(autoShow, text, fileName, line, column, this._synchronizerHierarchy);
        }

        public ErrorTask OutputXmlSynchronizer(bool autoShow, string text)
        {
            return this.OutputXmlSynchronizer(autoShow, text, null, 0, 0);
        }

        /// <summary>
        /// Same recursion over inner exceptions as OutputTask(bool, Exception), but the tasks go
        /// under the synchronizer hierarchy.
        /// </summary>
        public void OutputXmlSynchronizer(bool autoShow, Exception e)
        {
            INodeInfo info = CodeFluentException.GetNodeInfo(e);
            this.OutputXmlSynchronizer(autoShow, BeautifyErrorMessage(e.Message), info.FilePath, info.LineNumber, info.LinePosition);

            if (e.InnerException != null)
            {
                this.OutputXmlSynchronizer(autoShow, e.InnerException);
            }
        }

        public void OutputXmlSynchronizer(bool autoShow, ErrorCollection errors)
        {
            if (errors == null)
                throw new ArgumentNullException("errors");

            if (autoShow && errors.Count > 0)
            {
                VsUtilities.ExecuteCommand(this.Site, "View.ErrorList");
            }
            foreach (Exception ex in errors)
            {
                this.OutputXmlSynchronizer(false, ex);
            }
        }

        /// <summary>
        /// Linear scan over all tasks of the package's task provider. The match compares category,
        /// line, column, text and document only; HierarchyItem and error category are not compared.
        /// </summary>
        private TaskListItem TaskAlreadyExists(TaskListItem task)
        {
            foreach (TaskListItem exist in this.VisualStudioPackage.TaskProvider.Tasks)
            {
                if (exist.Category == task.Category && exist.Column == task.Column && exist.Text == task.Text && exist.Line == task.Line && exist.Document == task.Document)
                {
                    return exist;
                }
            }

            return null;
        }

        /// <summary>
        /// The core of the error overloads: a null text clears only the tasks of the given
        /// hierarchy, and any other text adds an error task under that hierarchy.
        /// </summary>
        public ErrorTask OutputTask(bool autoShow, string text, string fileName, int line, int column, IVsHierarchy hierarchy)
        {
            if (text == null)
            {
                Tracer.TraceRanges.Trace(TraceLevel.Verbose, "Clear tasks");
                this.VisualStudioPackage.TaskProvider.ClearTasks(hierarchy);
                return null;
            }

            if (autoShow)
            {
                VsUtilities.ExecuteCommand(this.Site, "View.ErrorList");
            }

            Tracer.TraceRanges.Trace(TraceLevel.Verbose, "Output task: " + text);

            ErrorTask task = new ErrorTask();
            task.CanDelete = false;
            task.Category = TaskCategory.BuildCompile;
            task.Column = column - 1;
            task.Document = fileName;
            task.ErrorCategory = TaskErrorCategory.Error;
            task.HierarchyItem = hierarchy;
            task.Line = line - 1;
            task.Priority = TaskPriority.High;
            task.Text = text;
            // Double-clicking the task in the Error List runs OnTaskNavigate, which opens the file
            // at the stored position.
            task.Navigate += this.OnTaskNavigate;

            // Duplicate errors are not added again, but the new, unadded task is still returned to
            // the caller.
            if (TaskAlreadyExists(task) == null)
                this.VisualStudioPackage.TaskProvider.Tasks.Add(task);

            return task;
        }

        /// <summary>
        /// Opens the task's document in the code view and moves the caret to the task's 0-based
        /// line and column; it quietly gives up when the task has no document, a shell service is
        /// missing or the document fails to open.
        /// </summary>
        private void OnTaskNavigate(object sender, EventArgs e)
        {
            TaskListItem task = (TaskListItem)sender;

            if (String.IsNullOrEmpty(task.Document))
            {
                return;
            }

            IVsUIShellOpenDocument openDocument = Site.GetService(typeof(IVsUIShellOpenDocument)) as IVsUIShellOpenDocument;
            if (openDocument == null)
            {
                return;
            }

            IVsTextManager textManager = Site.GetService(typeof(VsTextManagerClass)) as IVsTextManager;
            if (textManager == null)
            {
                return;
            }

            IVsWindowFrame frame;
            Microsoft.VisualStudio.OLE.Interop.IServiceProvider sp;
            uint item;
            IVsUIHierarchy hier;
            Guid logicalView = VSConstants.LOGVIEWID_Code;

            Tracer.TraceRanges.Trace(Diagnostics.TraceLevel.Info, "OpenDocumentViaProject task.Document:" + task.Document);
            // Opens the file, or activates it if already open, in the context of whichever project
            // owns it.
            int hr = openDocument.OpenDocumentViaProject(task.Document, ref logicalView, out sp, out hier,
                out item, out frame);
            Tracer.TraceRanges.Trace(TraceLevel.Info, "OpenDocumentViaProject hr=0x" + hr.ToString("x8") + " item:" + item + " hier:" + hier);

            if (VsUtilities.Failed(hr) || frame == null)
            {
                return;
            }

            object buffer;
            // The document data may be a text buffer itself or an editor object that exposes one
            // through IVsTextBufferProvider; both cases are handled below.
            frame.GetProperty((int)__VSFPROPID.VSFPROPID_DocData, out buffer);

            VsTextBuffer bufferAdapter = buffer as VsTextBuffer;
            if (bufferAdapter == null)
            {
                IVsTextBufferProvider bufferProvider = buffer as IVsTextBufferProvider;
                if (bufferProvider != null)
                {
                    IVsTextLines lines;
                    VsUtilities.ThrowOnFailure(bufferProvider.GetTextBuffer(out lines));
                    bufferAdapter = lines as VsTextBuffer;
                    if (bufferAdapter == null)
                    {
                        return;
                    }
                }
            }

            // Start and end positions are the same, so the caret is placed without selecting any
            // text.
            textManager.NavigateToLineAndColumn(bufferAdapter, ref logicalView, task.Line, task.Column, task.Line, task.Column);
        }

        #endregion
        public override void Load(bool refresh)
        {
            // IsLoading stays true for the whole InternalLoad call, and the finally block resets
            // it even when loading throws.
            this.IsLoading = true;
            try
            {
                this.InternalLoad(refresh);
            }
            finally
            {
                this.IsLoading = false;
            }
        }
    }
}
