/*
 * Builds the project's parts tree and rebuilds the project's model nodes from a loaded package.
 * LoadPackage sorts each package part: parts that cannot be model parts become file nodes under
 * the resources folder, and the remaining eligible ones get part nodes. It then calls
 * ImportPackageNodes, which recreates the namespace, entity, enumeration, surface, producer,
 * reference, pattern, store and user type nodes. When the package is the project's own package, it
 * also prunes nodes that no longer appear in it. EnsureModelPart and EnsurePartsFolder create part
 * and folder nodes on demand, matching existing ones by path. EnsureModelPart can add an import to
 * the default part node, so DefaultPartNode must be set before imports are requested. The node
 * also handles commands for adding a part, adding a folder and exploring the package directory.
 */
using System;
using System.Xml;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using GalreTo.Modeler.Package.Resources;
using GalreTo.Modeler.Diagnostics;
using SysPath = System.IO.Path;
using GalreTo.Model.Common.Packaging;
using GalreTo.Model;
using GalreTo.Model.Packaging;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Design;
using GalreTo.Runtime.Web;

namespace GalreTo.Modeler.Package
{
    /// <summary>
    /// Virtual-folder node for the project's parts that the user can neither rename nor delete,
    /// whatever allowUi says.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("00000005-0015-0000-0000-000000c0def1")]
    public class CfxPartsNode : CfxNode
    {
        /// <summary>
        /// Uses the localized Parts caption and passes no model object, so this node stands for the
        /// package directory rather than a model element.
        /// </summary>
        public CfxPartsNode(CfxProjectNode project)
            : base(project, Strings.Parts, null)
        {

        }

        public override void F1Help()
        {
            ProjectNode.NavigateHelp("Projects_ExploreProject.html");
        }

        public override bool IsNotifySpecialFile
        {
            get
            {
                return true;
            }
        }

        public override object Browser
        {
            get
            {
                return ProjectNode.Package;
            }
        }

        public override int SortOrder
        {
            get
            {
                return -300;
            }
        }

        public override Guid MenuCommandSet
        {
            get
            {
                return Constants.GuidPackageCmdSet;
            }
        }

        public override int MenuCommandId
        {
            get
            {
                return 0x106;
            }
        }

        public override Guid ItemTypeGuid
        {
            get
            {
                return VSConstants.GUID_ItemType_VirtualFolder;
            }
        }

        public override int ImageIndex
        {
            get
            {
                return 88;
            }
        }

        public override int OpenImageIndex
        {
            get
            {
                return 2;
            }
        }

        public override bool CanRename(bool allowUi)
        {
            return false;
        }

        public override bool CanDelete(bool allowUi)
        {
            return false;
        }

        public CfxPartNode ProjectPartNode
        {
            get;
            internal set;
        }

        /// <summary>
        /// Read by EnsureModelPart through ProjectNode.PartsNode, so it must be assigned before any
        /// call that asks for imports, or that call dereferences null.
        /// </summary>
        public CfxPartNode DefaultPartNode
        {
            get;
            internal set;
        }

        /// <summary>
        /// Enables Explore Folder In Windows and New Folder on this node; every other command and
        /// command set is answered by the base class.
        /// </summary>
        public override CommandStatus QueryNodeCommandStatus(Guid commandSet, uint id, ref string newText)
        {
            if (commandSet == VsMenus.guidStandardCommandSet2K)
            {
                VSConstants.VSStd2KCmdID cmd = (VSConstants.VSStd2KCmdID)id;
                switch (cmd)
                {
                    case VSConstants.VSStd2KCmdID.ExploreFolderInWindows:
                        return CommandStatus.Supported | CommandStatus.Enabled;
                }
            }

            if (commandSet == VsMenus.guidStandardCommandSet97)
            {
                VSConstants.VSStd97CmdID cmd = (VSConstants.VSStd97CmdID)id;
                switch (cmd)
                {
                    case VSConstants.VSStd97CmdID.NewFolder:
                        return CommandStatus.Supported | CommandStatus.Enabled;
                }
            }

            return base.QueryNodeCommandStatus(commandSet, id, ref newText);
        }

        /// <summary>
        /// Handles the package's own command plus the two standard commands enabled in
        /// QueryNodeCommandStatus; anything unmatched goes to the base class.
        /// </summary>
        public override int ExecuteNodeCommand(Guid commandSet, uint id, uint options)
        {
            if (commandSet == Constants.GuidPackageCmdSet)
            {
                switch (id)
                {
                    case PkgCmdIDList.cmdidAddNewPartFromModel:
                        {
                            // The new part is created in the package's directory, the root of this
                            // folder tree.
                            CfxPartsFolderNode.AddNewModelPart(ProjectNode, ProjectNode.Package.DirectoryPath);
                            return VSConstants.S_OK;
                        }
                }
            }

            if (commandSet == VsMenus.guidStandardCommandSet2K)
            {
                VSConstants.VSStd2KCmdID cmd = (VSConstants.VSStd2KCmdID)id;
                switch (cmd)
                {
                    case VSConstants.VSStd2KCmdID.ExploreFolderInWindows:
                        GalreTo.Modeler.Utilities.WindowsUtilities.OpenExplorer(ProjectNode.Package.DirectoryPath);
                        return VSConstants.S_OK;
                }
            }

            if (commandSet == VsMenus.guidStandardCommandSet97)
            {
                VSConstants.VSStd97CmdID cmd = (VSConstants.VSStd97CmdID)id;
                switch (cmd)
                {
                    // Uses break rather than return, so after the folder is created the base
                    // handler still runs and its result is returned.
                    case VSConstants.VSStd97CmdID.NewFolder:
                        CfxPartsFolderNode.AddNewFolder(this);
                        break;
                }
            }

            return base.ExecuteNodeCommand(commandSet, id, options);
        }

        /// <summary>
        /// Throws on a null package, then filters each part in a fixed order before adding part
        /// nodes, and finally imports the model nodes.
        /// </summary>
        public virtual void LoadPackage(ProjectPackage package)
        {
            if (package == null)
            {
                throw new ArgumentNullException("package");
            }

            foreach (Part part in package.Parts)
            {
                // Parts that are not ProjectPart instances never reach the tree.
                ProjectPart ppart = part as ProjectPart;
                if (ppart == null)
                {
                    continue;
                }

                if (part.IsExternal)
                    continue;

                // A part that is neither a .cfp file nor loadable as a model document is shown as
                // a plain file in a resources folder that mirrors the part's directory.
                if (!CanBeVsModelPart(ppart))
                {
                    CfxFolderNode folder = ProjectNode.ResourcesNode.EnsureFolder(part.DirectoryPath);

                    CfxFileNode file = new CfxFileNode(folder, SysPath.GetFileName(part.AbsoluteFilePath), part.AbsoluteFilePath);
                    folder.ChildNodes.Add(file);
                    continue;
                }

                // Templates, root models and root-type parts get no part node; EnsureModelPart
                // would throw for a root-type part anyway.
                if (part.IsTemplate)
                    continue;

                if (part.IsRootModel)
                    continue;

                if (ppart.PartType == ProjectPartType.Root)
                    continue;

                Tracer.TraceRanges.Trace(TraceLevel.TraceDatamodelReader, "Add part:" + part.FilePath);
                CfxPartNode.AddPartNode(this, ppart, true);
            }

            // Pruning of stale nodes happens only when loading the project's own package, not
            // another package loaded into the same project.
            ImportPackageNodes(package, package == ProjectNode.Package);
        }

        /// <summary>
        /// Returns true for a .cfp path without opening it; otherwise it returns true only if
        /// ModelDocument loads non-null. A CodeFluentWarning during loading yields false, while
        /// other exceptions propagate to the caller.
        /// </summary>
        public static bool CanBeVsModelPart(Part part)
        {
            if (part == null)
            {
                throw new ArgumentNullException("part");
            }

            if (IsVsPartModelExtension(part.RelativePath))
                return true;

            // Always try to load as XML, so we don't test if this is really a 
            // valid model!
            try
            {
                if (null != part.ModelDocument)
                    return true;
            }
            catch (GalreTo.Model.Common.CodeFluentWarning)
            {
                // we don't care if it's invalid.
            }

            return false;
        }

        /// <summary>
        /// Accepts either a bare extension or a whole path. For example, "Model/Sales.cfp" becomes
        /// ".cfp" via GetExtension and matches. The comparison ignores case, so ".CFP" also
        /// matches. A path that GetExtension rejects yields false.
        /// </summary>
        static bool IsVsPartModelExtension(string extension)
        {
            if (extension == null)
                return false;

            if (!extension.StartsWith("."))
            {
                try
                {
                    extension = SysPath.GetExtension(extension);
                }
                catch
                {
                    return false;
                }
            }

            if (string.Compare(extension, ".cfp", true, CultureInfo.CurrentCulture) == 0)
                return true;
            return false;
        }

        /// <summary>
        /// oldNodes is a snapshot of every model node keyed by Url. Each node imported here is
        /// removed from it, so whatever remains afterwards no longer exists in the package.
        /// </summary>
        void ImportPackageNodes(ProjectPackage package, bool removeExisting)
        {
            Tracer.TraceRanges.Trace(TraceLevel.TraceDatamodelReader, "Load removeExisting:" + removeExisting + " loadOptions:" + package.Project.LoadOptions);

            Dictionary<string, CfxNode> oldNodes = ProjectNode.ModelNode.GetAllNodes();

            // Namespaces, Entities, Enumerations
            foreach (GalreTo.Model.Namespace modelNamespace in package.Project.AllNamespaces)
            {
                // Namespace nodes are reused rather than replaced, so their children from other
                // packages survive the import.
                CfxNamespaceNode namespaceNode = ProjectNode.ModelNode.EnsureNamespace(modelNamespace);

                foreach (BaseType baseType in modelNamespace.Types)
                {
                    Entity entity = baseType as Entity;
                    if (entity != null)
                    {
                        // Somebody already here!
                        CfxEntityNode entityNode = namespaceNode.ChildNodes.GetByName(entity.Name) as CfxEntityNode;
                        // An existing entity node with the same name is dropped and rebuilt, so
                        // the tree points at the newly loaded Entity; a node of another type with
                        // that name is left alone.
                        if (entityNode != null)
                        {
                            entityNode.Remove();
                            oldNodes.Remove(entityNode.Url);
                        }

                        entityNode = new CfxEntityNode(namespaceNode, entity.Name, entity);
                        namespaceNode.ChildNodes.Add(entityNode);
                        // The entity's part gets a part node if it lacks one and is added as an
                        // import of the default part.
                        entityNode.PartNode = EnsureModelPart(entityNode.ModelNode.Part, AddImportOptions.ProjectAndReferences);

                        // The new node's Url is removed from oldNodes as well, so the cleanup pass
                        // below does not delete the node just created.
                        oldNodes.Remove(entityNode.Url);
                    }

                    Enumeration enumeration = baseType as Enumeration;
                    if (enumeration != null)
                    {
                        // Somebody already here!
                        CfxEnumerationNode enumerationNode = namespaceNode.ChildNodes.GetByName(enumeration.Name) as CfxEnumerationNode;
                        if (enumerationNode != null)
                        {
                            enumerationNode.Remove();
                            oldNodes.Remove(enumerationNode.Url);
                        }

                        enumerationNode = new CfxEnumerationNode(namespaceNode, enumeration.Name, enumeration);
                        namespaceNode.ChildNodes.Add(enumerationNode);
                        enumerationNode.PartNode = EnsureModelPart(enumerationNode.ModelNode.Part, AddImportOptions.ProjectAndReferences);

                        oldNodes.Remove(enumerationNode.Url);
                    }

                }
            }

            // surfaces
            foreach (GalreTo.Model.Design.Surface surface in new List<GalreTo.Model.Design.Surface>(package.Project.Surfaces))
            {
                // Only surfaces with no part or stored in the root part are handled here.
                if (surface.Part == null || surface.Part.PartType == ProjectPartType.Root)
                {
                    CfxSurfaceNode surfaceNode = ProjectNode.SurfacesNode.ChildNodes.GetByName(surface.Name) as CfxSurfaceNode;
                    if (surfaceNode != null)
                    {
                        surfaceNode.Remove();
                        oldNodes.Remove(surfaceNode.Url);
                    }
                    else
                    {
                        surfaceNode = new CfxSurfaceNode(ProjectNode.SurfacesNode, surface);
                        ProjectNode.SurfacesNode.ChildNodes.Add(surfaceNode);
                        surfaceNode.AddPart();
                    }

                    oldNodes.Remove(surfaceNode.Url);
                }
            }

            // Producers
            foreach (Producer producer in new List<Producer>(package.Project.Producers))
            {
                // Producers without a type name are skipped, and a node's name comes from
                // GetProducerName rather than from any name field on the producer.
                if (producer.TypeName != null)
                {
                    string producerName = CfxProducersNode.GetProducerName(ProjectNode, producer);
                    CfxProducerNode producerNode = ProjectNode.ProducersNode.ChildNodes.GetByName(producerName) as CfxProducerNode;
                    if (producerNode != null)
                    {
                        producerNode.Remove();
                        oldNodes.Remove(producerNode.Url);
                    }

                    producerNode = new CfxProducerNode(ProjectNode.ProducersNode, producer);
                    ProjectNode.ProducersNode.ChildNodes.Add(producerNode);
                    producerNode.PartNode = EnsureModelPart(producerNode.ModelNode.Part, AddImportOptions.ProjectAndReferences);
                    oldNodes.Remove(producerNode.Url);

                    // Sub-producer nodes are rebuilt under the fresh producer node and get no
                    // PartNode of their own.
                    foreach (SubProducer subProducer in producer.SubProducers)
                    {
                        string subProducerName = producerNode.GetSubProducerName(subProducer);
                        CfxSubProducerNode subProducerNode = producerNode.ChildNodes.GetByName(subProducerName) as CfxSubProducerNode;
                        if (subProducerNode != null)
                        {
                            subProducerNode.Remove();
                            oldNodes.Remove(subProducerNode.Url);
                        }
                        subProducerNode = new CfxSubProducerNode(producerNode, subProducer);
                        producerNode.ChildNodes.Add(subProducerNode);
                    }
                }
            }

            // references
            foreach (Reference reference in new List<Reference>(package.Project.References))
            {
                CfxReferenceNode referenceNode = ProjectNode.ReferencesNode.ChildNodes.GetByName(reference.Name) as CfxReferenceNode;
                if (referenceNode != null)
                {
                    referenceNode.Remove();
                    oldNodes.Remove(referenceNode.Url);
                }
                referenceNode = new CfxReferenceNode(ProjectNode.ReferencesNode, reference);
                ProjectNode.ReferencesNode.ChildNodes.Add(referenceNode);
                referenceNode.PartNode = EnsureModelPart(referenceNode.ModelNode.Part, AddImportOptions.ProjectAndReferences);
                oldNodes.Remove(referenceNode.Url);
            }

            // patterns
            foreach (Pattern pattern in new List<Pattern>(package.Project.Patterns))
            {
                // Unnamed patterns are skipped because lookup and node creation both use the name.
                if (pattern.Name != null)
                {
                    CfxPatternNode patternNode = ProjectNode.PatternsNode.ChildNodes.GetByName(pattern.Name) as CfxPatternNode;
                    if (patternNode != null)
                    {
                        patternNode.Remove();
                        oldNodes.Remove(patternNode.Url);
                    }

                    patternNode = new CfxPatternNode(ProjectNode.PatternsNode, pattern.Name, pattern);
                    ProjectNode.PatternsNode.ChildNodes.Add(patternNode);
                    patternNode.PartNode = EnsureModelPart(patternNode.ModelNode.Part, AddImportOptions.ProjectAndReferences);
                    oldNodes.Remove(patternNode.Url);
                }
            }

            // stores
            foreach (Store store in new List<Store>(package.Project.Stores))
            {
                CfxStoreNode storeNode = ProjectNode.StoresNode.ChildNodes.GetByName(store.Name) as CfxStoreNode;
                if (storeNode != null)
                {
                    storeNode.Remove();
                    oldNodes.Remove(storeNode.Url);
                }

                storeNode = new CfxStoreNode(ProjectNode.StoresNode, store);
                ProjectNode.StoresNode.ChildNodes.Add(storeNode);
                storeNode.PartNode = EnsureModelPart(storeNode.ModelNode.Part, AddImportOptions.ProjectAndReferences);
                oldNodes.Remove(storeNode.Url);
            }

            // usertypes
            foreach (UserType userType in new List<UserType>(package.Project.UserTypes))
            {
                CfxUserTypeNode userTypeNode = ProjectNode.UserTypesNode.ChildNodes.GetByName(userType.Name) as CfxUserTypeNode;
                if (userTypeNode != null)
                {
                    userTypeNode.Remove();
                    oldNodes.Remove(userTypeNode.Url);
                }

                userTypeNode = new CfxUserTypeNode(ProjectNode.UserTypesNode, userType);
                ProjectNode.UserTypesNode.ChildNodes.Add(userTypeNode);
                userTypeNode.PartNode = EnsureModelPart(userTypeNode.ModelNode.Part, AddImportOptions.ProjectAndReferences);
                oldNodes.Remove(userTypeNode.Url);
            }

            // Stale nodes are removed in two phases. Non-namespace nodes go first, because
            // namespace nodes may still hold nodes created by this import.
            if (removeExisting)
            {
                foreach (CfxNode remainingNode in oldNodes.Values)
                {
                    if (!(remainingNode is CfxNamespaceNode))
                        remainingNode.Remove();
                }

                // Prunes empty namespaces repeatedly until a pass removes nothing, so a namespace
                // left empty by an earlier removal is caught on a later pass.
                List<CfxNode> emptyChilds = new List<CfxNode>();
                do
                {
                    emptyChilds.Clear();
                    foreach (CfxNode remainingNode in oldNodes.Values)
                    {
                        CfxNamespaceNode ns = remainingNode as CfxNamespaceNode;
                        if (ns != null && ns.ChildNodes.Count == 0)
                        {
                            remainingNode.Remove();
                            emptyChilds.Add(remainingNode);
                        }
                    }
                    // Keys are removed after the enumeration, because changing the dictionary
                    // while enumerating its values would throw.
                    foreach (CfxNode child in emptyChilds)
                    {
                        oldNodes.Remove(child.Url);
                    }

                } while (emptyChilds.Count > 0);
            }
        }

        /// <summary>
        /// Reads an attribute in the modeler's fixed XML namespace, falling back to defaultValue.
        /// </summary>
        internal static T GetPartAttribute<T>(XmlElement element, string name, T defaultValue)
        {
            return XmlUtilities.GetAttribute<T>(element, name, "http://www.sytara.com/codefluent/modeler/2008/1", defaultValue, null);
        }

        /// <summary>
        /// Matches by exact string comparison of absolute paths and removes only the first match.
        /// It iterates a copy because Remove changes the tree that AllPartNodes walks lazily, and
        /// returns false when nothing matches.
        /// </summary>
        public bool RemoveModelPart(GalreTo.Model.Packaging.ProjectPart part)
        {
            if (part == null)
            {
                throw new ArgumentNullException("part");
            }

            foreach (CfxPartNode partNode in new List<CfxPartNode>(AllPartNodes))
            {
                if (partNode.Part.AbsoluteFilePath == part.AbsoluteFilePath)
                {
                    partNode.Remove();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns null when the pattern has no part path or no part node matches. Unlike
        /// RemoveModelPart, the match here uses PathIsEqual.
        /// </summary>
        internal virtual CfxPartNode GetPartNode(Pattern pattern)
        {
            if (pattern.PartPath == null)
            {
                return null;
            }

            foreach (CfxPartNode partNode in AllPartNodes)
            {
                if (IOUtilities.PathIsEqual(partNode.Part.AbsoluteFilePath, pattern.PartPath))
                    return partNode;
            }

            return null;
        }

        /// <summary>
        /// Works recursively from the package directory D. For D\a\b, the parent D\a is not D, so
        /// D\a is ensured first as a direct child of this node, and then b is found or created
        /// under it. Asking for D itself throws. A folder outside D recurses up until
        /// GetDirectoryName returns null, which then throws ArgumentNullException.
        /// </summary>
        public CfxPartsFolderNode EnsurePartsFolder(string folderPath)
        {
            if (folderPath == null)
            {
                throw new ArgumentNullException("folderPath");
            }

            if (IOUtilities.PathIsEqual(folderPath, ProjectNode.Package.DirectoryPath))
            {
                throw new ArgumentException(null, "part");
            }

            string parentPartFolder = SysPath.GetDirectoryName(folderPath);
            if (IOUtilities.PathIsEqual(parentPartFolder, ProjectNode.Package.DirectoryPath))
            {
                foreach (CfxNode node in ChildNodes)
                {
                    CfxPartsFolderNode folderNode = node as CfxPartsFolderNode;
                    if (folderNode != null && IOUtilities.PathIsEqual(folderNode.FolderPath, folderPath))
                        return folderNode;
                }

                CfxPartsFolderNode newfolder = new CfxPartsFolderNode(this, folderPath);
                ChildNodes.Add(newfolder);
                return newfolder;
            }
            else
            {
                CfxPartsFolderNode parent = EnsurePartsFolder(parentPartFolder);
                foreach (CfxNode node in parent.ChildNodes)
                {
                    CfxPartsFolderNode folderNode = node as CfxPartsFolderNode;
                    if (folderNode != null && IOUtilities.PathIsEqual(folderNode.FolderPath, folderPath))
                        return folderNode;
                }

                CfxPartsFolderNode newfolder = new CfxPartsFolderNode(parent, folderPath);
                parent.ChildNodes.Add(newfolder);
                return newfolder;
            }
        }

        /// <summary>
        /// Ensures the folder node for the part's directory.
        /// </summary>
        public CfxPartsFolderNode EnsurePartsFolder(ProjectPart part)
        {
            if (part == null)
            {
                throw new ArgumentNullException("part");
            }

            return EnsurePartsFolder(part.DirectoryPath);
        }

        /// <summary>
        /// Walks depth-first and lazily, yielding direct part nodes and then the parts inside each
        /// folder node. Callers that change the tree while walking must copy the sequence first.
        /// </summary>
        public IEnumerable<CfxPartNode> AllPartNodes
        {
            get
            {
                foreach (CfxNode node in ChildNodes)
                {
                    CfxPartNode part = node as CfxPartNode;
                    if (part != null)
                        yield return part;

                    CfxPartsFolderNode folder = node as CfxPartsFolderNode;
                    if (folder != null)
                    {
                        foreach (CfxPartNode subPart in folder.AllPartNodes)
                        {
                            yield return subPart;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds no import to the default part.
        /// </summary>
        public CfxPartNode EnsureModelPart(ProjectPart part)
        {
            return EnsureModelPart(part, AddImportOptions.Nothing);
        }

        /// <summary>
        /// Throws for a null or root-type part and returns null for an external part. Otherwise it
        /// returns the existing node with the same absolute path, or creates one.
        /// </summary>
        public virtual CfxPartNode EnsureModelPart(ProjectPart part, AddImportOptions addToImportsOptions)
        {
            if (part == null)
            {
                throw new ArgumentNullException("part");
            }

            if (part.IsExternal)
                return null;

            if (part.PartType == ProjectPartType.Root)
            {
                throw new ArgumentException(null, "part");
            }

            foreach (CfxPartNode node in AllPartNodes)
            {
                if (node.Part.AbsoluteFilePath == part.AbsoluteFilePath)
                {
                    return node;
                }
            }

            // A resource file node for the same path is removed first, so the file does not appear
            // both as a resource and as a part.
            foreach (CfxResourceNode resource in ProjectNode.ResourcesNode.ChildNodes)
            {
                if (resource.Url == part.AbsoluteFilePath)
                {
                    // Remove teh file, will be added by the part node!
                    resource.Remove();
                    break;
                }
            }

            CfxPartNode partNode = CfxPartNode.AddPartNode(this, part, true);

            // The import goes into the default part of the project's parts node, even when the
            // part node was just created.
            if (addToImportsOptions != AddImportOptions.Nothing)
            {
                ProjectNode.PartsNode.DefaultPartNode.Part.AddImport(part, addToImportsOptions);
            }

            return partNode;
        }
    }
}
