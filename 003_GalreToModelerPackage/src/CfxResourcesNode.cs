/*
 * Presents a project's resources as a fixed folder node in the Visual Studio hierarchy. ScanFolder
 * walks the package's project parts and calls EnsureResourcePart for each one that is neither a
 * model part nor external; that in turn uses EnsureFolder to build any missing folder chain, and
 * it reuses nodes that already exist. The node cannot be deleted, removed or renamed, and it
 * adjusts which standard menu commands are shown. AddNewModelPart instantiates a template package
 * in one of two ways: it merges the template's files into the package directory and imports them
 * as parts, or it loads the template as a temporary project and moves selected top-level nodes
 * into the current project.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using System.IO;
using System.Text;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;

using Microsoft.VisualStudio.Shell.Interop;

using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;

using GalreTo.Model;
using GalreTo.Model.Common.Packaging;
using GalreTo.Model.Packaging;

using GalreTo.Modeler.Diagnostics;

using GalreTo.Modeler.Package.Design;
using GalreTo.Modeler.Package.Resources;
using GalreTo.Modeler.Package.Utilities;

namespace GalreTo.Modeler.Package
{
    /// <summary>
    /// Root folder for resource parts; its display name always comes from Strings.Resources.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class CfxResourcesNode : CfxFolderNode
    {   
        public CfxResourcesNode(CfxProjectNode project)
            : base(project, Strings.Resources)
        {
        }

        /// <summary>
        /// F1 opens the designing help topic rather than any folder-specific page.
        /// </summary>
        public override void F1Help()
        {
            ProjectNode.NavigateHelp("Designing_Section.html");
        }

        public override int ImageIndex
        {
            get { return (int)CfxImageName.ResourceFolder; }
        }

        public override int OpenImageIndex
        {
            get { return (int)CfxImageName.ResourceFolderOpen; }
        }

        #region RootFolderProperties

        /// <summary>
        /// Exists only to attach ReadOnly(true) to FolderName, so the property grid shows the root
        /// folder's name without letting it be edited.
        /// </summary>
        internal class RootFolderProperties : FolderProperties
        {
            internal RootFolderProperties(CfxResourcesNode node)
                : base(node)
            {
            }

            [ReadOnly(true)]
            public override string FolderName
            {
                get { return base.FolderName; }
                set { base.FolderName = value; }
            }
        }

        /// <summary>
        /// Returning the read-only variant here is what makes this folder's name uneditable in the
        /// property grid.
        /// </summary>
        internal override FolderProperties CreateFolderProperties()
        {
            return new RootFolderProperties(this);
        }

        #endregion

        public override bool HasPart
        {
            get { return true; }
        }

        /// <summary>
        /// A non-refresh load does nothing; the hierarchy is rebuilt only when a refresh is
        /// requested.
        /// </summary>
        public override void Load(bool refresh)
        {
            if (refresh)
            {
                ScanFolder();
            }
        }

        /// <summary>
        /// Runs the base scan first, then adds a node for each qualifying part; because
        /// EnsureResourcePart returns existing nodes, repeated scans do not create duplicates.
        /// </summary>
        internal override void ScanFolder()
        {
            base.ScanFolder();

            foreach (Part part in ProjectNode.Package.Parts)
            {
                ProjectPart projectPart = part as ProjectPart;

                if (projectPart != null &&
                    !CfxPartsNode.CanBeVsModelPart(projectPart) &&
                    !projectPart.IsExternal)
                {
                    EnsureResourcePart(projectPart);
                }
            }
        }

        /// <summary>
        /// Returns a constant key of -500, which is used to order this node among its siblings.
        /// </summary>
        public override int SortOrder
        {
            get { return -500; }
        }

        /// <summary>
        /// Delete, remove and rename all return false whatever allowUi is, so the root folder stays
        /// in place.
        /// </summary>
        public override bool CanDelete(bool allowUi)
        {
            return false;
        }

        public override bool CanRemove(bool allowUi)
        {
            return false;
        }

        public override bool CanRename(bool allowUi)
        {
            return false;
        }

        #region Resource Part Management

        /// <summary>
        /// Returns the folder node for folderPath and creates any missing intermediate nodes.
        /// Example: with FolderPath C:\p\Res and folderPath C:\p\Res\a\b, the lookup fails; the
        /// parent C:\p\Res\a is not FolderPath, so the method recurses; that call finds that a is a
        /// direct child, adds it under this node, and then b is added under a.
        /// </summary>
        public CfxFolderNode EnsureFolder(string folderPath)
        {
            // Search for an existing folder.

            if (folderPath == null)
                throw new ArgumentNullException("folderPath");

            CfxFolderNode folderNode = GetFolder(folderPath);

            if (folderNode != null)
                return folderNode;

            // Rejects paths outside this folder. This check also guarantees that the recursion
            // below ends, because each level strips one segment and so moves toward FolderPath.
            if (!IOUtilities.PathIsChild(FolderPath, folderPath))
                throw new ArgumentException("Folder '" + folderPath + "' is not a child of '" + FolderPath + "'", "folderPath");

            // Search for top folder child folder.

            string directoryParentPath = Path.GetDirectoryName(folderPath);

            // This is a direct child, so the new node is attached to this root rather than to an
            // intermediate folder.
            if (IOUtilities.PathIsEqual(directoryParentPath, FolderPath))
            {
                folderNode = GetFolder(folderPath);

                if (folderNode == null)
                {
                    folderNode = new CfxFolderNode(this, folderPath);
                    ChildNodes.Add(folderNode);
                }
            }
            else
            {
                // The recursion makes sure the whole parent chain exists before this level is
                // looked up or added.
                CfxFolderNode directoryParent = EnsureFolder(directoryParentPath);

                folderNode = directoryParent.GetFolder(folderPath);

                if (folderNode == null)
                {
                    folderNode = new CfxFolderNode(directoryParent, folderPath);
                    directoryParent.ChildNodes.Add(folderNode);
                }
            }

            return folderNode;
        }

        /// <summary>
        /// Matches existing file nodes by comparing each node's Url with the part's absolute path.
        /// If none matches, it adds a node named after the file name of FilePath.
        /// part.DirectoryPath must lie under this folder, otherwise EnsureFolder throws.
        /// </summary>
        public CfxFileNode EnsureResourcePart(ProjectPart part)
        {
            if (part == null)
                throw new ArgumentNullException("part");

            CfxFolderNode directoryNode = EnsureFolder(part.DirectoryPath);

            foreach (CfxFileNode file in directoryNode.Files)
            {
                if (IOUtilities.PathIsEqual(file.Url, part.AbsoluteFilePath))
                    return file;
            }

            CfxFileNode newFile = new CfxFileNode(directoryNode, Path.GetFileName(part.FilePath), part.AbsoluteFilePath);
            directoryNode.ChildNodes.Add(newFile);
            return newFile;
        }

        /// <summary>
        /// Unlike EnsureResourcePart, this never creates folders. It returns false when either the
        /// folder or the matching file node is absent.
        /// </summary>
        public bool RemoveResourcePart(ProjectPart part)
        {
            if (part == null)
                throw new ArgumentNullException("part");

            CfxFolderNode folderNode = GetFolder(part.DirectoryPath);

            if (folderNode == null)
                return false;

            // Enumerates a snapshot of Files, and returns right after the first matching node is
            // removed.
            foreach (CfxFileNode file in new List<CfxFileNode>(folderNode.Files))
            {
                if (IOUtilities.PathIsEqual(file.Url, part.AbsoluteFilePath))
                {
                    file.Remove();
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region MenuCommands

        /// <summary>
        /// Changes the status of only a few standard commands; every other command falls through to
        /// the base implementation.
        /// </summary>
        public override CommandStatus QueryNodeCommandStatus(Guid commandSet, uint id, ref string newText)
        {
            if (commandSet == VsMenus.guidStandardCommandSet97)
            {
                switch ((VSConstants.VSStd97CmdID)id)
                {
                    case VSConstants.VSStd97CmdID.Cut:
                    case VSConstants.VSStd97CmdID.Copy:
                    case VSConstants.VSStd97CmdID.Paste:
                        // Reporting Supported together with Invisible claims these commands so
                        // they are hidden, instead of letting the base class decide.
                        return CommandStatus.Supported | CommandStatus.Invisible;
                    case VSConstants.VSStd97CmdID.AddNewItem:
                    case VSConstants.VSStd97CmdID.AddExistingItem:
                        return CommandStatus.Supported | CommandStatus.Enabled;
                }
            }
            else if (commandSet == VsMenus.guidStandardCommandSet2K)
            {
                switch ((VSConstants.VSStd2KCmdID)id)
                {
                    // Include and exclude are hidden in the same way, because resource parts are
                    // driven by the package rather than by the project file.
                    case VSConstants.VSStd2KCmdID.EXCLUDEFROMPROJECT:
                    case VSConstants.VSStd2KCmdID.INCLUDEINPROJECT:
                        return CommandStatus.Supported | CommandStatus.Invisible;
                }
            }

            return base.QueryNodeCommandStatus(commandSet, id, ref newText);
        }

        #endregion

        #region AddNewModelPart

        /// <summary>
        /// Supplies the values for $-delimited template placeholders: an instance is passed as the
        /// context object to EvaluateTemplatedString.
        /// </summary>
        private class Container
        {
            public Container(Project project, string templateFilePath, string name)
            {
                Project             = project;
                Name                = name;
                TemplateFilePath    = templateFilePath;
                // Appends a new GUID in "N" format (32 hex digits, no hyphens) to the project
                // namespace URL, so each Container gets its own URI.
                NewNamespaceUri     = Project.NamespaceUrl + "/" + Guid.NewGuid().ToString("N");
            }

            public Project Project
            {
                get; 
                private set;
            }

            public string NewNamespaceUri
            {
                get;
                private set;
            }

            public string Name
            {
                get; 
                private set;
            }

            public string TemplateFilePath
            {
                get; 
                private set; 
            }

            public string NameWithoutExtension
            {
                get { return Path.GetFileNameWithoutExtension(Name); }
            }

            public string DecamelizedName
            {
                get { return ConvertUtilities.Decamelize(Name); }
            }

            public string DecamelizedNameWithoutExtension
            {
                get { return ConvertUtilities.Decamelize(NameWithoutExtension); }
            }

            public string DefaultNamespace
            {
                get { return Project.DefaultNamespace; }
            }
        }

        /// <summary>
        /// Returns false without touching the file when it does not exist or is not perceived as
        /// text. Otherwise it expands $...$ placeholders against a Container and rewrites the file
        /// as UTF-8.
        /// </summary>
        private static bool ReplaceFile(Project project, string name, string filePath)
        {
            if (!IOUtilities.FileExists(filePath))
                return false;

            Perceived i = ContentType.GetPerceivedType(filePath);

            if (i.PerceivedType != PerceivedType.Text)
                return false;

            string content = File.ReadAllText(filePath);

            Container container = new Container(project, content, name);

            content = ConvertUtilities.EvaluateTemplatedString(content, container, '$', '$', false);

            IOUtilities.PathUnprotect(filePath);

            File.WriteAllText(filePath, content, Encoding.UTF8);

            return true;
        }

        /// <summary>
        /// The result of ReplaceFile is ignored, so files that are not text are still imported,
        /// just unchanged. A part whose refresh reports errors is taken back out of Parts, and the
        /// errors are sent to the task output instead of being imported into the root model part.
        /// </summary>
        private static void AddImport(CfxProjectNode projectNode, string name, string destination, AddImportOptions options)
        {
            ReplaceFile(projectNode.Package.Project, name, destination);

            ProjectPart part = projectNode.Package.CreatePart(destination);
            projectNode.Package.Parts.Add(part);

            ProjectPartRefreshActions refreshActions = part.Refresh();

            if (refreshActions.Errors.Count == 0)
            {
                projectNode.Package.RootModelPart.AddImport(part, options);
            }
            else
            {
                projectNode.Package.Parts.Remove(part);
                projectNode.OutputTasks(true, refreshActions.Errors);
            }
        }

        /// <summary>
        /// Opens the template package and selects a mode from its root model document: Merge copies
        /// the files into the package directory, while the other mode loads the template as a
        /// temporary project and transfers nodes from it.
        /// </summary>
        public static void AddNewModelPart(CfxProjectNode projectNode, string templateFilePath, string name, ProjectPart currentPart, AddImportOptions options)
        {
            if (projectNode == null)
                throw new ArgumentNullException("project");

            if (templateFilePath == null)
                throw new ArgumentNullException("templateFilePath");

            Tracer.TraceRanges.Trace(TraceLevel.PackageVerbose, "templateFilePath=" + templateFilePath + " name=" + name);

            GalreTo.Model.Common.Packaging.Package templatePackage = new GalreTo.Model.Common.Packaging.Package();
            templatePackage.Open(templateFilePath);

            // Merge stays the default unless the template's root model document element carries a
            // partImportMode attribute.
            PartImportMode defaultPartImportMode = PartImportMode.Merge;

            if (templatePackage.RootModelPart != null && templatePackage.RootModelPart.ModelDocument != null && templatePackage.RootModelPart.ModelDocument.DocumentElement != null)
                defaultPartImportMode = XmlUtilities.GetAttribute<PartImportMode>(templatePackage.RootModelPart.ModelDocument.DocumentElement, "partImportMode", "http://www.sytara.com/codefluent/modeler/2008/1", PartImportMode.Merge, null);

            if (defaultPartImportMode == PartImportMode.Merge)
            {
                // The first delegate decides, for each file, whether the normal copy happens; the
                // second runs for each processed file.
                templatePackage.CopyTo(projectNode.Package.DirectoryPath, PackageCopyOptions.CopyOnlyIfNewer | PackageCopyOptions.ApplyProjectTemplateParameters | PackageCopyOptions.ApplyItemTemplateParameters, 
                    delegate(string source, string destination)
                    {
                        string fileName = Path.GetFileName(destination);

                        // Remove the template file name itself !

                        if (fileName != Path.GetFileName(templateFilePath))
                            return true;

                        string directory = Path.GetDirectoryName(destination);
                        string newDestination = Path.Combine(directory, name);

                        IOUtilities.PathOverwrite(source, newDestination, true);

                        AddImport(projectNode, name, newDestination, options);

                        // don't try to copy a file already moved
                        return false;
                    },
                    delegate(string source, string destination)
                    {
                        // Process each file
                        if (IOUtilities.FileExists(destination))
                        {
                            // Each copied file that exists at its destination is registered and
                            // imported as a part.
                            AddImport(projectNode, name, destination, options);
                        }
                    }
                );
            }
            else
            {
                // Uses a fixed folder under the temp path that is shared across invocations;
                // Overwrite is included in the options, and passing null as the filter lets every
                // file through.
                string temporaryDirectoryPath = Path.Combine(Path.GetTempPath(), "CodeFluent.AddNewItem");
                templatePackage.CopyTo(temporaryDirectoryPath, PackageCopyOptions.Overwrite | PackageCopyOptions.CopyOnlyIfNewer | PackageCopyOptions.ApplyProjectTemplateParameters | PackageCopyOptions.ApplyItemTemplateParameters, null, 
                    delegate(string source, string destination)
                    {
                        // Placeholders are expanded in each temporary copy before the project is
                        // loaded from it.
                        ReplaceFile(projectNode.Package.Project, name, destination);
                    }
                );

                Project project = new Project();
                // Loads the copied template with design, auto-generation, compilations and
                // document formatting turned off, so that only its node structure is read.
                project.Load(Path.Combine(temporaryDirectoryPath, Path.GetFileName(templateFilePath)), ProjectLoadOptions.IgnoreDesign | ProjectLoadOptions.DisableAutoGenerate | ProjectLoadOptions.IgnoreCompilations | ProjectLoadOptions.DisableDocumentFormat);

                // The project-level nodeImportMode is the default for each node, and ChoosePart
                // applies when the attribute is absent.
                NodeImportMode defaultNodeImportMode = XmlUtilities.GetAttribute<NodeImportMode>(project.Element, "nodeImportMode", "http://www.sytara.com/codefluent/modeler/2008/1", NodeImportMode.ChoosePart, null);
                ProjectPart targetPart = null;

                // Iterates over a copy of ChildNodes because items are added to another project's
                // ChildNodes during the loop.
                foreach (Node item in new List<Node>(project.ChildNodes))
                {
                    if (item.IsAutoGenerated)
                        continue;

                    // Only the node types listed here are moved into the current project; all
                    // other types are left behind.
                    if (item.NodeType == NodeType.Role || item.NodeType == NodeType.Data ||
                        item.NodeType == NodeType.Service || item.NodeType == NodeType.Authentication ||
                        item.NodeType == NodeType.Composite || item.NodeType == NodeType.ImportedProject ||
                        item.NodeType == NodeType.SchemaImport || item.NodeType == NodeType.Deployment ||
                        item.NodeType == NodeType.HandlerDeclarations || item.NodeType == NodeType.WebSite ||
                        item.NodeType == NodeType.ProjectSource || item.NodeType == NodeType.MissingImportedProject ||
                        item.NodeType == NodeType.DataReference)
                    {
                        projectNode.Package.Project.ChildNodes.Add(item);

                        // Once the dialog has returned a non-null part with
                        // DoTheSameForSubsequentNodes set, every later node gets that part without
                        // a prompt.
                        if (targetPart != null)
                        {
                            item.Part = targetPart;
                            continue;
                        }

                        // A node's own nodeImportMode attribute overrides the project-level
                        // default.
                        NodeImportMode importMode = XmlUtilities.GetAttribute<NodeImportMode>(item.Element, "nodeImportMode", "http://www.sytara.com/codefluent/modeler/2008/1", defaultNodeImportMode, null);

                        switch (importMode)
                        {
                            // Leaves Part unassigned, so the node keeps whatever part it already
                            // has.
                            case NodeImportMode.MergeWithDefaultPart:
                                break;
                            case NodeImportMode.MergeWithCurrentPart:
                                // With no current part this falls back to the same behavior as
                                // MergeWithDefaultPart.
                                if (currentPart == null)
                                    break;
                                item.Part = currentPart;
                                break;
                            default:
                                // A prompt appears only when ChooseTargetPart.IsNeeded agrees. If
                                // the user cancels, or the dialog returns a null part, the node's
                                // part is left unchanged.
                                if (ChooseTargetPart.IsNeeded(projectNode))
                                {
                                    ChooseTargetPart dialog = new ChooseTargetPart(currentPart, projectNode, item);

                                    if (projectNode.ShowDialog(dialog) == DialogResult.OK)
                                    {
                                        // Remembering a null choice has no effect, because the
                                        // shortcut above also requires a non-null targetPart.
                                        if (dialog.DoTheSameForSubsequentNodes)
                                            targetPart = dialog.Part;

                                        if (dialog.Part != null)
                                        {
                                            item.Part = dialog.Part;
                                            item.ChildNodes.EnsureSamePart();
                                        }
                                    }
                                }
                                break;
                        }
                    }
                }
            }
        }

        #endregion
    }
}
