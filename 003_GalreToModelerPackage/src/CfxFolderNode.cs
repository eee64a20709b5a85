/*
 * Represents a physical directory as a node in the project tree, and keeps the disk and the tree
 * in step. ScanFolder clears the node's children and rebuilds them from the directory, recursing
 * only into subfolders that hold a non-model part unless all files are shown. Command handlers
 * create subfolders, add new or existing files, and open the folder in Explorer. Added files are
 * copied into the folder and registered as resource parts. Removing a node can also remove its
 * parent folders once they become empty. FolderProperties is the object shown in the property
 * browser, and edits made there are passed back to the node.
 */
#region Using

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Common.Naming;
using GalreTo.Model.Common.Packaging;
using GalreTo.Modeler.Package.Utilities;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Utilities;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using GalreTo.Model.Packaging;
using AddImportOptions=GalreTo.Model.Packaging.AddImportOptions;

#endregion

namespace GalreTo.Modeler.Package
{
    /// <summary>
    /// Corresponds to physical folders.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class CfxFolderNode : CfxResourceNode
    {
        #region Nested Types

        /// <summary>
        /// The property-grid object returned by Browser. It shows the folder's name and full path,
        /// and it sends name edits back to the owning node's rename logic.
        /// </summary>
        internal class FolderProperties : IDisplayable, INamedObject
        {
            private readonly CfxFolderNode _node;

            internal FolderProperties(CfxFolderNode node)
            {
                _node = node;
            }

            [ModelLevel(ModelLevel.Basic)]
            [DisplayName("Folder Name")]
            public virtual string FolderName
            {
                // Takes the last segment of FolderPath, so "C:\proj\Images" gives "Images".
                get => Path.GetFileName(_node.FolderPath);
                set
                {
                    // Setting the name to its current value does nothing, so no rename is
                    // attempted on disk.
                    if (value == FolderName)
                    {
                        return;
                    }

                    _node.InternalRename(value);
                }
            }

            [ModelLevel(ModelLevel.Basic)]
            [DisplayName("Full Path")]
            public virtual string FullPath => _node.FolderPath;

            string IDisplayable.DisplayName => FolderName;
            string INamedObject.Name => "Folder Properties";
        }
        #endregion

        private const string NewFolderToken = "New Folder";

        /// <summary>
        /// Created once in each constructor through the virtual factory, so a subclass can supply
        /// its own property object.
        /// </summary>
        private readonly FolderProperties _folderProperties;

        #region Constructors

        /// <summary>
        /// For a nested folder, the node name is the last path segment and the full path becomes
        /// the node's location.
        /// </summary>
        public CfxFolderNode(CfxFolderNode parent, string folderPath) : base(parent, Path.GetFileName(folderPath), folderPath)
        {
            _folderProperties = CreateFolderProperties();
        }

        /// <summary>
        /// For a top-level folder under the project, the location is the package directory and the
        /// name is given separately.
        /// </summary>
        internal CfxFolderNode(CfxProjectNode parent, string name) : base(parent, name, parent.Package.DirectoryPath)
        {
            _folderProperties = CreateFolderProperties();
        }

        #endregion

        public override VsStateIcon StateIconIndex => VsStateIcon.STATEICON_NOSTATEICON;

        #region Public Methods

        /// <summary>
        /// Looks only at this node and its direct child folders, not deeper levels. Paths are
        /// compared with IOUtilities.PathIsEqual, and the method returns null when nothing matches.
        /// </summary>
        public CfxFolderNode GetFolder(string folderPath)
        {
            if (folderPath == null)
            {
                throw new ArgumentNullException("folderPath");
            }

            if (IOUtilities.PathIsEqual(folderPath, FolderPath))
            {
                return this;
            }

            foreach (CfxFolderNode current in EnumerateChildren<CfxFolderNode>())
            {
                if (IOUtilities.PathIsEqual(current.FolderPath, folderPath))
                {
                    return current;
                }
            }

            return null;
        }

        #endregion

        /// <summary>
        /// This is a virtual call made from this class's constructors. In C#, an override therefore
        /// runs before the body of the subclass constructor, so it must not depend on fields that
        /// the subclass constructor sets.
        /// </summary>
        internal virtual FolderProperties CreateFolderProperties()
        {
            return new FolderProperties(this);
        }

        #region Public Instance Properties

        public IEnumerable<CfxFileNode> Files => EnumerateChildren<CfxFileNode>();

        public IEnumerable<CfxFolderNode> Folders => EnumerateChildren<CfxFolderNode>();

        public override object Browser => _folderProperties;

        /// <summary>
        /// Returns true as soon as any non-model part in the package has its absolute file path
        /// under this folder. ScanFolder uses this to decide which folders to show, and
        /// RemoveExcludedNodes uses it to decide which nodes to drop.
        /// </summary>
        public override bool HasPart
        {
            get
            {
                foreach (Part current in ProjectNode.Package.Parts)
                {
                    if (!current.IsModel && IOUtilities.PathIsChild(FolderPath, current.AbsoluteFilePath))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public override bool IsFolder => true;

        public override Guid ItemTypeGuid => VSConstants.GUID_ItemType_PhysicalFolder;

        public override Guid MenuCommandSet => VsMenus.guidSHLMainMenu;

        public override int MenuCommandId => VsMenus.IDM_VS_CTXT_FOLDERNODE;

        #endregion

        #region Public Instance Methods

        /// <summary>
        /// NewFolder, AddNewItem and AddExistingItem are always enabled. ExploreFolderInWindows is
        /// enabled only when the directory exists; otherwise it is reported as supported but
        /// disabled. Every other command goes to the base class.
        /// </summary>
        public override CommandStatus QueryNodeCommandStatus(Guid commandSet, uint id, ref string newText)
        {
            if (commandSet == VsMenus.guidStandardCommandSet97)
            {
                switch ((VSConstants.VSStd97CmdID) id)
                {
                    case VSConstants.VSStd97CmdID.NewFolder:
                    case VSConstants.VSStd97CmdID.AddNewItem:
                    case VSConstants.VSStd97CmdID.AddExistingItem:
                        return CommandStatus.Supported | CommandStatus.Enabled;
                }
            }

            if (commandSet == VsMenus.guidStandardCommandSet2K)
            {
                switch ((VSConstants.VSStd2KCmdID) id)
                {
                    case VSConstants.VSStd2KCmdID.ExploreFolderInWindows:
                        if (Directory.Exists(FolderPath))
                        {
                            return CommandStatus.Supported | CommandStatus.Enabled;
                        }
                        else
                        {
                            return CommandStatus.Supported;
                        }
                }
            }

            return base.QueryNodeCommandStatus(commandSet, id, ref newText);
        }

        /// <summary>
        /// Project GUID passed to AddItem for Add New Item. By default it is the
        /// miscellaneous-files project, and subclasses can override it.
        /// </summary>
        protected virtual Guid AddNewItemProjectGuid => VsHierarchyNode.MiscellaneousFilesProjectGuid;

        public override int ExecuteNodeCommand(Guid commandSet, uint id, uint options)
        {
            Diagnostics.Tracer.TraceRanges.Trace(Diagnostics.TraceLevel.Info, "Node id=" + Id + " options=" + options + " " + CfxNode.TraceCommand(commandSet, id) + " " + CfxNode.TraceCommandText(ProjectNode, commandSet, id));

            if (commandSet == VsMenus.guidStandardCommandSet97)
            {
                switch ((VSConstants.VSStd97CmdID) id)
                {
                    case VSConstants.VSStd97CmdID.NewFolder:
                        // This case breaks out of the switch instead of returning, so after the
                        // folder is added, execution continues and the result comes from the base
                        // handler.
                        AddNewFolder();
                        break;
                    case VSConstants.VSStd97CmdID.AddExistingItem:
                        // Add Existing Item passes an empty project GUID and true. Add New Item
                        // passes AddNewItemProjectGuid and false.
                        return ProjectNode.AddItem(Id, Guid.Empty, null, true);
                    case VSConstants.VSStd97CmdID.AddNewItem:
                        return ProjectNode.AddItem(Id, AddNewItemProjectGuid, null, false);
                }
            }

            if (commandSet == VsMenus.guidStandardCommandSet2K)
            {
                switch ((VSConstants.VSStd2KCmdID) id)
                {
                    case VSConstants.VSStd2KCmdID.ExploreFolderInWindows:
                        GalreTo.Modeler.Utilities.WindowsUtilities.OpenExplorer(FolderPath);
                        return VSConstants.S_OK;
                }
            }

            return base.ExecuteNodeCommand(commandSet, id, options);
        }

        /// <summary>
        /// Tries "New Folder", then "New Folder1", "New Folder2" and so on. It returns the first
        /// name that is used neither by a directory nor by a file under parentPath. Only the bare
        /// name is returned, not the combined path.
        /// </summary>
        internal static string GetUniqueFolderName(string parentPath)
        {
            string path = NewFolderToken;
            int i = 1;

            while (true)
            {
                var result = Path.Combine(parentPath, path);

                if (!IOUtilities.DirectoryExists(result) && !IOUtilities.FileExists(result))
                {
                    return path;
                }

                path = NewFolderToken + i++;
            }
        }

        public CfxFolderNode AddNewFolder()
        {
            var folderName = GetUniqueFolderName(FolderPath);
            // The node is built before the directory exists so that its FolderPath can be used to
            // create the directory.
            var newFolderNode = new CfxFolderNode(this, Path.Combine(FolderPath, folderName));

            // An existing directory is reused as it is. If creation throws an IOException, a
            // message is shown and null is returned, leaving the tree unchanged.
            if (!Directory.Exists(newFolderNode.FolderPath))
            {
                try
                {
                    Directory.CreateDirectory(newFolderNode.FolderPath);
                }
                catch (IOException ex)
                {
                    VsUtilities.ShowErrorMessageBox(ProjectNode.Site, "Error", ex.Message);
                    return null;
                }
            }

            ChildNodes.Add(newFolderNode);
            // The list is re-sorted after every insertion so the new folder appears in order among
            // its siblings.
            ChildNodes.Sort();

            // Puts the new node straight into label-edit mode, so the user's typed name arrives
            // through Rename.
            VsUtilities.EditItemLabel(ProjectNode.Site, ProjectNode, newFolderNode.Id);

            return newFolderNode;
        }

        /// <summary>
        /// Deletes the directory and everything in it. If an IOException occurs, the method returns
        /// before base.Delete, so the node stays in the tree. If the directory is already gone,
        /// only base.Delete runs.
        /// </summary>
        public override void Delete(bool allowUi)
        {
            if (Directory.Exists(Url))
            {
                try
                {
                    Directory.Delete(Url, true);
                }
                catch (IOException ex)
                {
                    VsUtilities.ShowErrorMessageBox(ProjectNode.Site, "Error", ex.Message);
                    return;
                }
            }
            base.Delete(allowUi);
        }

        /// <summary>
        /// Returns false when the name is unchanged, when the new path equals Url, or when an
        /// argument or IO error occurs; each error shows a message box first. Only a real move
        /// reaches base.Rename.
        /// </summary>
        public override bool Rename(string name, ref string url)
        {
            if (Name != name)
            {
                try
                {
                    // verify it's a valid name
                    string newPath = Path.Combine(Path.GetDirectoryName(FolderPath), name);

                    if (newPath != Url)
                    {
                        // The move runs inside a SuspendFileChanges scope created for the old Url,
                        // and Sync is called before that scope is disposed.
                        using (var fileChanges = new SuspendFileChanges(ProjectNode.Site, Url))
                        {
                            Directory.Move(Url, newPath);
                            fileChanges.Sync();
                        }

                        // The caller receives the new location through the ref parameter before
                        // the base rename runs.
                        url = newPath;

                        return base.Rename(name, ref url);
                    }
                }
                catch (ArgumentException ex)
                {
                    VsUtilities.ShowErrorMessageBox(ProjectNode.Site, "Error", ex.Message);
                    return false;
                }
                catch (IOException ex)
                {
                    VsUtilities.ShowErrorMessageBox(ProjectNode.Site, "Error", ex.Message);
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Works depth-first on a copy of the child list, because Remove changes ChildNodes during
        /// the loop. Subfolders are pruned first, and then any resource child without a part is
        /// removed, which may include the subfolder itself.
        /// </summary>
        internal void RemoveExcludedNodes()
        {
            foreach (CfxNode child in new List<CfxNode>(ChildNodes))
            {
                CfxFolderNode folder = child as CfxFolderNode;

                if (folder != null)
                {
                    folder.RemoveExcludedNodes();
                }

                CfxResourceNode resource = child as CfxResourceNode;

                if (resource != null && !resource.HasPart)
                {
                    resource.Remove();
                }
            }
        }

        /// <summary>
        /// After this node is removed, its parent is removed too if it now has no children, unless
        /// the parent is the resources or parts root. Because the parent's Remove does the same
        /// check, the removal cascades: removing the only file in A\B removes B, and then A if A is
        /// now empty.
        /// </summary>
        public override void Remove()
        {
            base.Remove();

            if (ParentNode != ProjectNode.ResourcesNode && ParentNode != ProjectNode.PartsNode && ParentNode != null && ParentNode.ChildNodes.Count == 0)
            {
                ParentNode.Remove();
            }
        }

        #endregion

        internal virtual void ScanFolder()
        {
            // Children are cleared first so that a rescan does not duplicate nodes. A missing
            // directory leaves the node empty.
            ChildNodes.RemoveAll();

            if (!Directory.Exists(FolderPath))
            {
                return;
            }

            var folders = new List<string>(Directory.GetDirectories(FolderPath));

            folders.Sort();

            foreach (var folder in folders)
            {
                var folderNode = new CfxFolderNode(this, folder);

                // A node is built for every subfolder so that HasPart can be evaluated. It is kept
                // and scanned only when it holds a part or when all files are shown.
                if (folderNode.HasPart || ProjectNode.ShowAllFiles)
                {
                    ChildNodes.Add(folderNode);

                    folderNode.ScanFolder();
                }
            }

            var files = new List<string>(Directory.GetFiles(FolderPath));

            files.Sort();

            foreach (var file in files)
            {
                // Skips the project file itself, compared without regard to case, and any file
                // that ShowFile rejects.
                if (string.Compare(file, ProjectNode.Url, StringComparison.OrdinalIgnoreCase) != 0 && ProjectNode.ShowFile(file))
                {
                    var node = ProjectNode.AllNodes[file];

                    // Files that already have a node in AllNodes are not added here. New file
                    // nodes are created only when ShowAllFiles is on.
                    if (node == null && ProjectNode.ShowAllFiles)
                    {
                        var fileNode = new CfxFileNode(this, Path.GetFileName(file), file);

                        ChildNodes.Add(fileNode);
                    }
                }
            }
        }

        public override void RemoveFromResourceParts()
        {
            // Subfolders are resource nodes too, so this call recurses through the whole subtree.
            foreach (CfxResourceNode child in EnumerateChildren<CfxResourceNode>())
            {
                child.RemoveFromResourceParts();
            }
        }

        public override void AddAsResourcePart(AddImportOptions options)
        {
            foreach (CfxResourceNode child in EnumerateChildren<CfxResourceNode>())
            {
                child.AddAsResourcePart(options);
            }
        }

        /// <summary>
        /// The target path is this folder plus the given name. The method returns Cancel if that
        /// path is already in the project, and Failure if the document tracker refuses the file.
        /// Otherwise it copies the template there, appends a node without re-sorting, and registers
        /// the node as a resource part.
        /// </summary>
        public override VSADDRESULT AddNewItem(string templateFilePath, string name)
        {
            var filePath = Path.Combine(FolderPath, name);

            if (IsInProject(filePath))
            {
                return VSADDRESULT.ADDRESULT_Cancel;
            }

            if (ProjectNode.DocumentTracker.CanAddFile(filePath, VSQUERYADDFILEFLAGS.VSQUERYADDFILEFLAGS_NoFlags))
            {
                IOUtilities.PathOverwrite(templateFilePath, filePath, false);

                var node = new CfxFileNode(this, Path.GetFileName(filePath), filePath);

                ChildNodes.Add(node);

                node.AddAsResourcePart(AddImportOptions.DoLoad | AddImportOptions.DoSave | AddImportOptions.DoRead | AddImportOptions.DoWrite);
                return VSADDRESULT.ADDRESULT_Success;
            }
            else
            {
                return VSADDRESULT.ADDRESULT_Failure;
            }
        }

        public override VSADDRESULT AddExistingItem(string filePath)
        {
            // The destination keeps the source file's name. The duplicate check uses the
            // destination path, but CanAddFile is asked about the source path.
            var destination = Path.Combine(FolderPath, Path.GetFileName(filePath));

            if (IsInProject(destination))
            {
                return VSADDRESULT.ADDRESULT_Cancel;
            }

            if (ProjectNode.DocumentTracker.CanAddFile(filePath, VSQUERYADDFILEFLAGS.VSQUERYADDFILEFLAGS_NoFlags))
            {
                IOUtilities.PathOverwrite(filePath, destination, false);

                var node = new CfxFileNode(this, Path.GetFileName(destination), destination);

                ChildNodes.Add(node);

                node.AddAsResourcePart(AddImportOptions.DoLoad | AddImportOptions.DoSave | AddImportOptions.DoRead | AddImportOptions.DoWrite);
                return VSADDRESULT.ADDRESULT_Success;
            }
            else
            {
                return VSADDRESULT.ADDRESULT_Failure;
            }
        }

        /// <summary>
        /// Looks the path up in AllNodes and shows the error message itself, so callers only need
        /// to return Cancel.
        /// </summary>
        private bool IsInProject(string filePath)
        {
            if (ProjectNode.AllNodes[filePath] != null)
            {
                VsUtilities.ShowErrorMessageBox(ProjectNode.Site, "Error", "The file '" + filePath + "' is already part of this project.");
                return true;
            }

            return false;
        }
    }
}
