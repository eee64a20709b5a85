/*
 * Loads the MSBuild project behind this node and copies its properties onto a properties object.
 * It then finds the root model part and load options among the project items, opens the model
 * package (creating the file first if it is missing) and rebuilds the fixed set of folder nodes
 * under the project node. After the tree is filled, handlers are attached to the package's
 * collections so that additions, pending deletions and changes in the model are mirrored into the
 * matching tree nodes. UnhookPackage must run against the old package before a new one replaces
 * it, and InternalLoad does so. Design services are registered on the package's project, so model
 * editors obtain objects built by OnCreateService.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Windows;

using EnvDTE;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.Build.BuildEngine;
using System.Collections;
using System.Web.UI.Design;
using Microsoft.VisualStudio.OLE.Interop;
using GalreTo.Runtime;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Packaging;
using GalreTo.Model.Common.Packaging;
using GalreTo.Model;
using GalreTo.Model.Design;
using System.Windows.Forms;
using GalreTo.Modeler.Design;
using GalreTo.Modeler.Diagnostics;
using GalreTo.Modeler.Surface;
using GalreTo.Modeler.Package;
using GalreTo.Modeler.Package.Utilities;
using GalreTo.Modeler.Package.Design;
using GalreTo.Runtime.Database.Design;
using GalreTo.Modeler.Package.Resources;

using OleConstants = Microsoft.VisualStudio.OLE.Interop.Constants;
using VsCommands2K = Microsoft.VisualStudio.VSConstants.VSStd2KCmdID;

namespace GalreTo.Modeler.Package
{
    using Surface = GalreTo.Model.Design.Surface;

    public partial class CfxProjectNode : CfxNode, IVsGetCfgProvider, IVsProject3, IPersistFileFormat
    {
        #region Methods

        // Raised by the model collections while the item is still in the list, before it is removed.
        private const ListChangedType ItemDeletingListChangedType = (ListChangedType)8;

        /// <summary>
        /// When refresh is true, the MSBuild project is re-read from disk. Otherwise a project the
        /// global engine already holds for this Url is reused, and it is loaded only if none
        /// exists. Node states captured at the start are reapplied once the tree is rebuilt, and
        /// open surface editors are closed and reopened against the new model.
        /// </summary>
        private void InternalLoad(bool refresh)
        {
            Tracer.TraceRanges.Trace(TraceLevel.DesignTime + 50, "refresh:" + refresh);

            // Captured before any node is cleared or replaced, so that SetNodesStates can put the
            // same states back after the rebuild.
            IList<NodeState> state = NodeState.GetNodesStates(this);
            // These are the default options. A LoadOptions item in the project file replaces them
            // entirely, and the search engine flag is added separately below.
            const ProjectLoadOptions loadOptions = ProjectLoadOptions.LoadSurfaces | ProjectLoadOptions.LoadPatterns | ProjectLoadOptions.IgnoreExtensibility | ProjectLoadOptions.IgnoreErrors | ProjectLoadOptions.ImplicitIncludePartSearch;

            // A new object is created on every load, so that only properties read from the project
            // being loaded end up on it.
            _msBuildProjectProperties = new MsBuildProjectProperties();

            // The global engine is pointed at the directory of the running common language runtime
            // before any project is created or loaded through it.
            Microsoft.Build.BuildEngine.Engine.GlobalEngine.BinPath = RuntimeEnvironment.GetRuntimeDirectory();

            try
            {
                if (refresh)
                {
                    _msBuildProject = Microsoft.Build.BuildEngine.Engine.GlobalEngine.CreateNewProject();
                    _msBuildProject.BuildEnabled = true;

                    // A new engine project is loaded from Url even if the engine already holds one
                    // for that path, so edits made on disk are picked up.
                    _msBuildProject.Load(this.Url);
                }
                else
                {
                    // GetLoadedProject gives null when the engine has no project for this Url, and
                    // that case falls through to the same create-and-load path as a refresh.
                    _msBuildProject = Microsoft.Build.BuildEngine.Engine.GlobalEngine.GetLoadedProject(this.Url);
                    if (_msBuildProject == null)
                    {
                        _msBuildProject = Microsoft.Build.BuildEngine.Engine.GlobalEngine.CreateNewProject();
                        _msBuildProject.BuildEnabled = true;

                        _msBuildProject.Load(this.Url);
                    }
                }
            }
            catch (ArgumentException ex)
            {
                // Only an ArgumentException from creating or loading is wrapped in the package
                // load error with the project Url. Any other exception propagates unchanged.
                throw new GalreTo.Model.Common.CodeFluentIOException(SR.GetString("packageLoadError", this.Url), ex);
            }

            // Every property group is visited, including conditional ones. Each property's
            // evaluated FinalValue is set by name onto _msBuildProjectProperties.
            foreach (BuildPropertyGroup g in _msBuildProject.PropertyGroups)
            {
                Tracer.TraceRanges.Trace(TraceLevel.DesignTime + 50, "propertyGroup condition:" + g.Condition + " count:" + g.Count);
                foreach (BuildProperty p in g)
                {
                    Tracer.TraceRanges.Trace(TraceLevel.DesignTime + 50, " property name:" + p.Name + " value:" + p.Value + " finalValue:" + p.FinalValue + " condition:" + p.Condition);

                    // The final value is passed through Nullify with true before it is set on the
                    // properties object.
                    string value = ConvertUtilities.Nullify(p.FinalValue, true);
                    AssemblyUtilities.SetPropertyValue(_msBuildProjectProperties, p.Name, value, false);
                }
            }

            string filePath = null;
            {
                ProjectLoadOptions options = loadOptions;
                // The search engine flag comes from the user options. It is added only to the
                // default options, so a LoadOptions item found below replaces it as well.
                if (Options.Current.UseSearchEngine)
                    options = options | ProjectLoadOptions.WithSearchEngine;

                // Each break leaves only the inner loop, so scanning resumes with the next item
                // group. A RootModelPart in a later group replaces an earlier one, and items after
                // the matched one in the same group, such as a LoadOptions item, are skipped.
                foreach (BuildItemGroup g in _msBuildProject.ItemGroups)
                {
                    Tracer.TraceRanges.Trace(TraceLevel.DesignTime + 50, "itemGroup condition:" + g.Condition + " itemGroup:" + g.Count);
                    foreach (BuildItem t in g)
                    {
                        Tracer.TraceRanges.Trace(TraceLevel.DesignTime + 50, " item name:" + t.Name + " exclude:" + t.Exclude + " include:" + t.Include);

                        // Only the first non-empty RootModelPart item of a group is taken, and its
                        // Include becomes the root part path.
                        if (t.Name == "RootModelPart")
                        {
                            if (!string.IsNullOrEmpty(t.Include))
                            {
                                filePath = t.Include;
                                break;
                            }
                        }
                        else if (t.Name == "LoadOptions")
                        {
                            if (!string.IsNullOrEmpty(t.Include))
                            {
                                // The Include text is converted to the enum with loadOptions as
                                // the default passed to ToEnum. The result replaces options
                                // outright, so the search engine flag survives only if the text
                                // contains it.
                                options = ConvertUtilities.ToEnum(t.Include, loadOptions);
                                break;
                            }
                        }
                    }
                }

                // With no root part item, the path is the project's own name with a .cfp
                // extension. For example, Url C:\work\Shop.xyzproj gives Shop.cfp, which the
                // relative-path step below turns into C:\work\Shop.cfp.
                if (filePath == null)
                {
                    // Trick. We try to open project with same name
                    filePath = Path.GetFileNameWithoutExtension(this.Url) + ".cfp";
                }

                // Try get full
                if (!Path.IsPathRooted(filePath))
                    filePath = Path.Combine(Path.GetDirectoryName(this.Url), filePath);

                // Traced before any file is created, so the exists flag shows whether the root
                // part was already on disk.
                Tracer.TraceRanges.Trace(TraceLevel.DesignTime + 50, "Create Package rootpart:" + filePath + " exists:" + File.Exists(filePath) + " loadOptions:" + options);

                // Clear error
                OutputTask(false, (string)null);

                // Unload Package
                if (Package != null)
                    VisualStudioPackage.Library.RemoveProject(this);

                // Handlers are detached from the package being replaced. Otherwise events from the
                // old model would keep reaching the tree after the new package is assigned.
                UnhookPackage();

                Package = new ProjectPackage();

                // Now Create Package if model not exists
                bool createNew = false;
                // A missing root part file is created and saved first, so that the Open below
                // always has a file to read. createNew suppresses the loaded message, because the
                // created message has already been written.
                if (!File.Exists(filePath))
                {
                    try
                    {
                        Package.CreateNew(filePath);

                        // Services are registered on the newly created project before it is saved,
                        // and registered again after Open below.
                        AddDesignServices();

                        // IsSaving stays true only for the duration of the save. The finally block
                        // resets it whether or not the save throws.
                        this.IsSaving = true;
                        this.Package.Save(ProjectSaveOptions.Silent | ProjectSaveOptions.WithRecent | ProjectSaveOptions.Backup);
                        createNew = true;

                        OutputLine("Project was created successfully");
                    }
                    catch (GalreToRuntimeException ex)
                    {
                        Tracer.TraceRanges.Trace(TraceLevel.DesignTime + 50, "Package '" + filePath + "' cannot be created: " + ex.Message);

                        // The creation failure is reported to the output as an error task and then
                        // rethrown unchanged, so the load stops here.
                        OutputTask(true, ex);
                        throw;
                    }

                    finally
                    {
                        this.IsSaving = false;
                    }
                }

                try
                {
                    // Token sizes from the user options are applied only when the options finally
                    // in effect still include WithSearchEngine.
                    if ((options & ProjectLoadOptions.WithSearchEngine) == ProjectLoadOptions.WithSearchEngine)
                    {
                        Package.SearchEngineMaxTokenSize = Options.Current.SearchEngineMaxTokenSize;
                        Package.SearchEngineMinTokenSize = Options.Current.SearchEngineMinTokenSize;
                    }

                    // Opens the root part with the options in effect, which are either the
                    // defaults plus the optional search flag, or the value from the LoadOptions
                    // item.
                    Package.Open(filePath, options);

                    AddDesignServices();

                    if (!createNew)
                        OutputLine(string.Format(CultureInfo.CurrentCulture, "Project '{0}' was loaded successfully", Package.DefaultNamespace));
                }
                catch (GalreTo.Model.Common.CodeFluentException ex)
                {
                    // The model error is replaced by a generic exception built from a message text
                    // only. That text holds the full path of the root part and every message
                    // gathered from the original exception.
                    Tracer.TraceRanges.Trace(TraceLevel.DesignTime + 50, "Package '" + filePath + "' is invalid: " + ex.Message);
                    GalreTo.Model.Common.CodeFluentException newEx = GalreTo.Model.Common.CodeFluentException.CreateGeneric(string.Format(CultureInfo.CurrentCulture, "A fatal error was detected in the project '{0}'. It cannot be loaded.{1}{2}", Path.GetFullPath(filePath), Environment.NewLine, GalreToRuntimeException.GetAllMessages(ex)));
                    throw newEx;
                }

                // Source control registration is dropped before the tree is rebuilt and restored
                // as the last step of the load.
                UnregisterSccProject();

                // Each folder node is created and added only once. On later loads the same node is
                // kept, and its children are cleared only on a refresh so they can be repopulated
                // from the new package. A non-refresh reload keeps existing children.
                if (ModelNode == null)
                {
                    ModelNode = new CfxModelNode(this);
                    ChildNodes.Add(ModelNode);
                }
                else
                {
                    if (refresh)
                        ModelNode.ChildNodes.RemoveAll();
                }

                if (ResourcesNode == null)
                {
                    ResourcesNode = new CfxResourcesNode(this);
                    ChildNodes.Add(ResourcesNode);
                }
                else
                {
                    if (refresh)
                        ResourcesNode.ChildNodes.RemoveAll();
                }

                if (StoresNode == null)
                {
                    StoresNode = new CfxStoresNode(this);
                    ChildNodes.Add(StoresNode);
                }
                else
                {
                    if (refresh)
                        StoresNode.ChildNodes.RemoveAll();
                }

                if (UserTypesNode == null)
                {
                    UserTypesNode = new CfxUserTypesNode(this);
                    ChildNodes.Add(UserTypesNode);
                }
                else
                {
                    if (refresh)
                        UserTypesNode.ChildNodes.RemoveAll();
                }


                if (SurfacesNode == null)
                {
                    SurfacesNode = new CfxSurfacesNode(this);
                    ChildNodes.Add(SurfacesNode);
                }
                else
                {
                    if (refresh)
                        SurfacesNode.ChildNodes.RemoveAll();
                }

                if (ReferencesNode == null)
                {
                    ReferencesNode = new CfxReferencesNode(this);
                    ChildNodes.Add(ReferencesNode);
                }
                else
                {
                    if (refresh)
                        ReferencesNode.ChildNodes.RemoveAll();
                }

                if (ProducersNode == null)
                {
                    ProducersNode = new CfxProducersNode(this);
                    ChildNodes.Add(ProducersNode);
                }
                else
                {
                    if (refresh)
                        ProducersNode.ChildNodes.RemoveAll();
                }

                if (PartsNode == null)
                {
                    PartsNode = new CfxPartsNode(this);
                    ChildNodes.Add(PartsNode);
                }
                else
                {
                    if (refresh)
                        PartsNode.ChildNodes.RemoveAll();
                }

                // The root model part gets its node here, before the package's other parts are
                // loaded. That node also becomes the default part node.
                PartsNode.ProjectPartNode = CfxPartNode.AddPartNode(PartsNode, Package.RootModelPart, true);
                PartsNode.DefaultPartNode = PartsNode.ProjectPartNode;

                if (PatternsNode == null)
                {
                    PatternsNode = new CfxPatternsNode(this);
                    ChildNodes.Add(PatternsNode);
                }
                else
                {
                    if (refresh)
                        PatternsNode.ChildNodes.RemoveAll();
                }

                // Cleared because its content referred to the model that was just replaced.
                EmptyModelGridToolWindow();

                // Sorts the top-level folder nodes once they have all been created.
                ChildNodes.Sort();

                // Fills the parts node from the opened package.
                PartsNode.LoadPackage(Package);

                // Node states are restored only after the folders are populated, so that the
                // restored nodes exist.
                NodeState.SetNodesStates(this, state);

                List<Surface> openSurfaces = new List<Surface>();
                // A copy of _openEditors is iterated because closing an editor may change that
                // list. The surfaces are remembered before each close so they can be matched to
                // the rebuilt tree.
                foreach (CfxSurfaceEditorPane editor in new List<CfxSurfaceEditorPane>(_openEditors))
                {
                    openSurfaces.Add(editor.SurfaceNode.ModelNode);

                    editor.Close();
                }
                // Each remembered surface is looked up among the new surface nodes and reopened
                // through its default action. A surface with no matching node is skipped and stays
                // closed.
                foreach (Surface surface in openSurfaces)
                {
                    CfxSurfaceNode surfaceNode = SurfacesNode.GetExistingSurface(surface);
                    if (surfaceNode != null)
                        surfaceNode.DoDefaultAction();
                }

                // Handlers are attached only after the tree is fully built, so events raised while
                // opening and populating are not mirrored a second time.
                HookPackage();
                SyncDirtySurfaces();

                Parse();

                // Re-adds the project to the library, balancing the removal made before the old
                // package was replaced.
                VisualStudioPackage.Library.AddProject(this);

                // Cleared because the values just copied in came from the project file, not from
                // edits.
                _msBuildProjectProperties.IsDirty = false;
                if (_configProvider != null)
                    _configProvider.Load();

                RegisterSccProject();
            }
        }

        /// <summary>
        /// Does nothing when there is no package. Project-level handlers are removed only when
        /// Project is not null. Removing works with new delegate instances because delegates
        /// compare equal when their target and method match.
        /// </summary>
        private void UnhookPackage()
        {
            if (Package != null)
            {
                Package.Parts.ListChanged -= new ListChangedEventHandler(OnPartsListChanged);

                if (Package.Project != null)
                {
                    Package.Project.Surfaces.ListChanged -= new ListChangedEventHandler(OnSurfacesListChanged);
                    Package.Project.References.ListChanged -= new ListChangedEventHandler(OnReferencesListChanged);
                    Package.Project.Types.ListChanged -= new ListChangedEventHandler(OnTypesListChanged);
                    Package.Project.Producers.ListChanged -= new ListChangedEventHandler(OnProducersListChanged);
                    Package.Project.Patterns.ListChanged -= new ListChangedEventHandler(OnPatternsListChanged);
                    Package.Project.NodeChanged -= new EventHandler<NodeChangedEventArgs>(OnProjectNodeChanged);
                    Package.Project.WritingAttributes -= new XmlWriteEventHandler(OnProjectWritingAttributes);
                    Package.Project.PropertyChanged -= new PropertyChangedEventHandler(OnProjectPropertyChanged);
                    Package.Project.UserTypes.ListChanged -= new ListChangedEventHandler(OnUserTypesListChanged);
                    Package.Project.Stores.ListChanged -= new ListChangedEventHandler(OnStoresListChanged);
                    Package.Project.NamespaceChanged -= new EventHandler<NamespaceChangedEventArgs>(OnProjectNamespaceChanged);
                }
            }
        }

        /// <summary>
        /// Attaches the same handlers that UnhookPackage removes. Package must be set. Each call
        /// adds another subscription, so it must be balanced by UnhookPackage before it is called
        /// again for the same package.
        /// </summary>
        private void HookPackage()
        {
            Package.Parts.ListChanged += new ListChangedEventHandler(OnPartsListChanged);

            if (Package.Project != null)
            {
                Package.Project.Surfaces.ListChanged += new ListChangedEventHandler(OnSurfacesListChanged);
                Package.Project.References.ListChanged += new ListChangedEventHandler(OnReferencesListChanged);
                Package.Project.Types.ListChanged += new ListChangedEventHandler(OnTypesListChanged);
                Package.Project.Producers.ListChanged += new ListChangedEventHandler(OnProducersListChanged);
                Package.Project.Patterns.ListChanged += new ListChangedEventHandler(OnPatternsListChanged);
                Package.Project.NodeChanged += new EventHandler<NodeChangedEventArgs>(OnProjectNodeChanged);
                Package.Project.WritingAttributes += new XmlWriteEventHandler(OnProjectWritingAttributes);
                Package.Project.PropertyChanged += new PropertyChangedEventHandler(OnProjectPropertyChanged);
                Package.Project.UserTypes.ListChanged += new ListChangedEventHandler(OnUserTypesListChanged);
                Package.Project.Stores.ListChanged += new ListChangedEventHandler(OnStoresListChanged);
                Package.Project.NamespaceChanged += new EventHandler<NamespaceChangedEventArgs>(OnProjectNamespaceChanged);
            }
        }

        /// <summary>
        /// Does nothing when the namespace's default part already holds all its types. Otherwise a
        /// dialog asks how to move the types, and cancelling leaves them where they are.
        /// </summary>
        private void OnProjectNamespaceChanged(object sender, NamespaceChangedEventArgs e)
        {
            if (e.Namespace.DefaultPartContainsAllTypes())
                return;

            bool refresh = true;
            NoSyncDirtySurfaces(delegate()
                                    {
                                        NamespaceTypesPart part = new NamespaceTypesPart(e.Namespace, NamespaceTypesPartMode.ChangeTypes);
                                        // Cancel clears the refresh flag and leaves the namespace
                                        // unchanged.
                                        if (ShowDialog(part) == DialogResult.Cancel)
                                        {
                                            refresh = false;
                                            return;
                                        }

                                        // With no default part, the types move to the part chosen
                                        // in the dialog, and nothing moves if none was chosen.
                                        // With a default part, they always move there, whatever
                                        // was picked.
                                        if (e.Namespace.DefaultPart == null)
                                        {
                                            if (part.SelectedPart != null)
                                                e.Namespace.ChangePart(part.BaseTypes, part.SelectedPart);
                                            else
                                                refresh = false;
                                        }
                                        else
                                            e.Namespace.ChangePart(part.BaseTypes, e.Namespace.DefaultPart);
                                    }, refresh);
        }

        /// <summary>
        /// Runs while the project XML is written. It declares the modeler namespace with the cfx
        /// prefix, and each producer's namespace with its own prefix, only when the writer has no
        /// non-empty prefix in scope for that URI. This avoids duplicate declarations.
        /// </summary>
        private void OnProjectWritingAttributes(object sender, XmlWriteEventArgs e)
        {
            if (string.IsNullOrEmpty(e.Writer.LookupPrefix("http://schemas.vendor.example/modeler/2008/1")))
            {
                e.Writer.WriteAttributeString("xmlns", "cfx", null, "http://schemas.vendor.example/modeler/2008/1");
            }

            foreach (Producer producer in Package.Project.Producers)
            {
                // Producers without a ProducerAttribute add no declaration.
                ProducerAttribute attribute = ProducerAttribute.GetAttribute(producer);
                if (attribute != null && string.IsNullOrEmpty(e.Writer.LookupPrefix(attribute.NamespaceUri)))
                    e.Writer.WriteAttributeString("xmlns", attribute.NamespacePrefix, null, attribute.NamespaceUri);
            }
        }

        /// <summary>
        /// The package's project serves as the service container. Each service is registered with a
        /// callback, so its object is built by OnCreateService only when requested. The true
        /// argument promotes the registration to parent containers.
        /// </summary>
        private void AddDesignServices()
        {
            IServiceContainer container = Package.Project;

            container.AddService(typeof(IConnectionStringContext), new ServiceCreatorCallback(OnCreateService), true);
            container.AddService(typeof(IEditorForm), new ServiceCreatorCallback(OnCreateService), true);
            container.AddService(typeof(GalreTo.Model.Design.FolderNameEditor.IFolderBrowserDialogOwner), new ServiceCreatorCallback(OnCreateService), true);
        }

        /// <summary>
        /// Builds the object for each of the three registered service types and gives null for any
        /// other type. The connection string context receives the project's default namespace at
        /// the moment it is created.
        /// </summary>
        private object OnCreateService(IServiceContainer container, Type serviceType)
        {
            Tracer.TraceRanges.Trace(TraceLevel.DesignTime + 405, "container:" + container + " serviceType:" + serviceType);

            if (serviceType == typeof(GalreTo.Model.Design.FolderNameEditor.IFolderBrowserDialogOwner))
                return new ProjectFolderBrowserDialog(this);

            if (serviceType == typeof(IEditorForm))
                return new AdvancedPropertyGridCustomValue(this);

            if (serviceType == typeof(IConnectionStringContext))
            {
                ConnectionStringContext context = new ConnectionStringContext();
                context.DefaultNamespace = Package.Project.DefaultNamespace;
                return context;
            }

            return null;
        }

        /// <summary>
        /// Keeps the stores folder in step with the store collection. Deletion is handled on the
        /// custom type raised while the item is still in the list, so it can still be read at
        /// NewIndex.
        /// </summary>
        private void OnStoresListChanged(object sender, ListChangedEventArgs e)
        {
            // The cast relies on this handler being attached only to the Stores collection.
            StoreCollection stores = (StoreCollection)sender;
            switch (e.ListChangedType)
            {
                case ListChangedType.ItemAdded:
                    {
                        Store store = stores[e.NewIndex];
                        StoresNode.EnsureStore(store);
                        break;
                    }
                case ItemDeletingListChangedType:
                    {
                        Store store = stores[e.NewIndex];
                        StoresNode.RemoveStore(store);
                        break;
                    }
                case ListChangedType.ItemChanged:
                    {
                        Store store = stores[e.NewIndex];
                        // A store being detached or already detached is ignored. Otherwise its
                        // node is ensured and renamed to the store's current name.
                        if (store.IsDetaching || store.IsDetached)
                            return;

                        CfxStoreNode storeNode = StoresNode.EnsureStore(store);
                        if (storeNode != null)
                            storeNode.InternalRename(store.Name, false);

                        break;
                    }
                // Reset and any other change type leave the tree as it is.
                case ListChangedType.Reset:
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Mirrors user type additions, pending deletions and changes into the user types folder,
        /// following the same rules as the stores handler.
        /// </summary>
        private void OnUserTypesListChanged(object sender, ListChangedEventArgs e)
        {
            UserTypeCollection types = (UserTypeCollection)sender;
            switch (e.ListChangedType)
            {
                case ListChangedType.ItemAdded:
                    {
                        UserType type = types[e.NewIndex];
                        UserTypesNode.EnsureUserType(type);
                        break;
                    }
                case ItemDeletingListChangedType:
                    {
                        UserType type = types[e.NewIndex];
                        UserTypesNode.RemoveUserType(type);
                        break;
                    }
                case ListChangedType.ItemChanged:
                    {
                        UserType type = types[e.NewIndex];
                        // Changes on a detaching or detached type are skipped, so the node is not
                        // recreated for an item on its way out.
                        if (type.IsDetaching || type.IsDetached)
                            return;

                        CfxUserTypeNode typeNode = UserTypesNode.EnsureUserType(type);
                        if (typeNode != null)
                            typeNode.InternalRename(type.Name, false);
                        break;
                    }
                case ListChangedType.Reset:
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Mirrors the surface collection into the surfaces folder. A change also renames the node,
        /// and a change to the Selectors property lays out the open editor again.
        /// </summary>
        private void OnSurfacesListChanged(object sender, ListChangedEventArgs e)
        {
            SurfaceCollection surfaces = (SurfaceCollection)sender;
            switch (e.ListChangedType)
            {
                case ListChangedType.ItemAdded:
                    {
                        Surface surface = surfaces[e.NewIndex];
                        SurfacesNode.EnsureSurface(surface);
                        break;
                    }
                case ItemDeletingListChangedType:
                    {
                        Surface surface = surfaces[e.NewIndex];
                        SurfacesNode.RemoveSurface(surface);
                        break;
                    }
                case ListChangedType.ItemChanged:
                    {
                        Surface surface = surfaces[e.NewIndex];

                        if (surface.IsDetaching || surface.IsDetached)
                            return;

                        CfxSurfaceNode surfaceNode = SurfacesNode.EnsureSurface(surface);
                        if (surfaceNode != null)
                        {
                            surfaceNode.InternalRename(surface.Name);

                            // Relayout happens only for a Selectors change on a surface whose
                            // editor is open and has a modeler surface. Every link in that chain
                            // is checked, because any of them can be missing.
                            if (e.PropertyDescriptor != null && e.PropertyDescriptor.Name == "Selectors")
                            {
                                CfxSurfaceEditorPane editor = GetEditor(surfaceNode.ModelNode);
                                if (editor != null && editor.Host != null && editor.Host.Host != null && editor.Host.Host.ModelerSurface != null)
                                    editor.Host.Host.ModelerSurface.LayoutShapes(ModelerSurfaceLayoutOptions.None);
                            }
                        }
                        break;
                    }
                case ListChangedType.Reset:
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Mirrors the reference collection into the references folder. Additions ensure a node,
        /// pending deletions remove it, and changes rename it unless the reference is detaching or
        /// detached.
        /// </summary>
        private void OnReferencesListChanged(object sender, ListChangedEventArgs e)
        {
            ReferenceCollection references = (ReferenceCollection)sender;
            switch (e.ListChangedType)
            {
                case ListChangedType.ItemAdded:
                    {
                        Reference reference = references[e.NewIndex];
                        ReferencesNode.EnsureReference(reference);
                        break;
                    }
                case ItemDeletingListChangedType:
                    {
                        Reference reference = references[e.NewIndex];
                        ReferencesNode.RemoveReference(reference);
                        break;
                    }
                case ListChangedType.ItemChanged:
                    {
                        Reference reference = references[e.NewIndex];
                        if (reference.IsDetaching || reference.IsDetached)
                            return;

                        CfxReferenceNode referenceNode = ReferencesNode.EnsureReference(reference);
                        if (referenceNode != null)
                            referenceNode.InternalRename(reference.Name, false);

                        break;
                    }
                case ListChangedType.Reset:
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Walks every part of the package and ensures a node for each one that is neither external
        /// nor a post-event part. Parts that qualify as model parts go under the parts folder, and
        /// all others go under the resources folder. Does nothing when no package is loaded.
        /// </summary>
        internal void SyncParts()
        {
            if (Package == null)
                return;

            foreach (ProjectPart rootModelPart in Package.Parts)
            {
                if (rootModelPart.IsExternal)
                    continue;

                // The post event part is managed by the IAS
                if (rootModelPart.PartType == ProjectPartType.PostEvent)
                    continue;

                // The same test decides the folder for each part here and in OnPartsListChanged,
                // so a part is looked for where it was added.
                if (CfxPartsNode.CanBeVsModelPart(rootModelPart))
                    PartsNode.EnsureModelPart(rootModelPart);
                else
                    ResourcesNode.EnsureResourcePart(rootModelPart);
            }
        }

        /// <summary>
        /// Mirrors part list changes into the parts or resources folder, skipping external and
        /// post-event parts. Setting _dontSyncParts suppresses the whole handler, including the
        /// dirty surface sync at the end.
        /// </summary>
        private void OnPartsListChanged(object sender, ListChangedEventArgs e)
        {
            if (_dontSyncParts)
                return;

            PartCollection parts = (PartCollection)sender;
            switch (e.ListChangedType)
            {
                case ListChangedType.ItemAdded:
                    {
                        // The list item is cast to ProjectPart, so every part in this collection
                        // is assumed to be of that type.
                        ProjectPart part = (ProjectPart)parts[e.NewIndex];

                        if (part.IsExternal)
                            break;

                        // The post event part is managed by the IAS
                        if (part.PartType == ProjectPartType.PostEvent)
                            break;

                        if (CfxPartsNode.CanBeVsModelPart(part))
                            PartsNode.EnsureModelPart(part);
                        else
                            ResourcesNode.EnsureResourcePart(part);
                        break;
                    }
                case ItemDeletingListChangedType:
                    {
                        ProjectPart part = (ProjectPart)parts[e.NewIndex];
                        if (part.IsExternal)
                            break;

                        // The post event part is managed by the IAS
                        if (part.PartType == ProjectPartType.PostEvent)
                            break;

                        // Removal uses the same model-part test as addition, so the node is
                        // removed from the folder it was added to.
                        if (CfxPartsNode.CanBeVsModelPart(part))
                            PartsNode.RemoveModelPart(part);
                        else
                            ResourcesNode.RemoveResourcePart(part);
                        break;
                    }
                case ListChangedType.ItemChanged:
                    {
                        ProjectPart part = (ProjectPart)parts[e.NewIndex];
                        if (part.IsExternal)
                            break;

                        // The post event part is managed by the IAS
                        if (part.PartType == ProjectPartType.PostEvent)
                            break;

                        // Renames the node to the file name of the part's path. For example, a
                        // part at Model\Orders.cfp gets the node name Orders.cfp.
                        if (CfxPartsNode.CanBeVsModelPart(part))
                        {
                            CfxPartNode partNode = PartsNode.EnsureModelPart(part);
                            if (partNode != null)
                                partNode.InternalRename(Path.GetFileName(part.FilePath), false);
                        }
                        else
                        {
                            CfxFileNode resourceNode = ResourcesNode.EnsureResourcePart(part);
                            if (resourceNode != null)
                                resourceNode.InternalRename(Path.GetFileName(part.FilePath), false);
                        }

                        break;
                    }
                case ListChangedType.Reset:
                default:
                    {
                        break;
                    }
            }

            // Reached after every change type, including skipped external or post-event parts and
            // Reset. Only the _dontSyncParts check bypasses it.
            SyncDirtySurfaces();
        }

        #endregion
    }
}
