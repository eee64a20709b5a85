/*
 * Represents a file system folder within the project's parts tree, whose children are part nodes
 * and nested folders. Each folder node stores the absolute path it mirrors, and delete, rename and
 * create act on that directory on disk before the hierarchy changes. The icon depends on whether
 * any model part in the package lies under the folder. The static helpers add new folders, or
 * prompt for and create a new model part that the default part then imports.
 */
namespace GalreTo.Modeler.Package;

using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

using GalreTo.Runtime;
using GalreTo.Modeler.Package.Resources;
using GalreTo.Modeler.Package.Utilities;
using GalreTo.Model.Design;
using GalreTo.Model;
using GalreTo.Runtime.Utilities;
using System.Runtime.InteropServices;
using GalreTo.Model.Packaging;
using EnvDTE;

[ComVisible(true)]
public class CfxPartsFolderNode : CfxNode, IPartOwnerNode
{
    public CfxPartsFolderNode(CfxPartsFolderNode parent, string folderPath)
        : base(parent, Path.GetFileName(folderPath), null)
    {
        this.FolderPath = folderPath;
    }

    public CfxPartsFolderNode(CfxPartsNode parent, string folderPath)
        : base(parent, Path.GetFileName(folderPath), null)
    {
        this.FolderPath = folderPath;
    }

    /// <summary>
    /// Accepts any parent node so AddNewFolderInternal can serve both the parts root and folder
    /// nodes.
    /// </summary>
    private CfxPartsFolderNode(CfxNode parent, string folderPath)
        : base(parent, Path.GetFileName(folderPath), null)
    {
        this.FolderPath = folderPath;
    }

    /// <summary>
    /// Absolute directory path this node mirrors; the node's Name is its last segment.
    /// </summary>
    public string FolderPath { get; private set; }

    /// <summary>
    /// Performs a linear scan over every part in the package on each call, and both icon properties
    /// call it whenever an icon is requested.
    /// </summary>
    public bool HasPart
    {
        get
        {
            foreach (var part in this.ProjectNode.Package.Parts)
            {
                if (part.IsModel && IOUtilities.PathIsChild(this.FolderPath, part.AbsoluteFilePath))
                    return true;
            }

            return false;
        }
    }

    public override VsStateIcon StateIconIndex
    {
        get { return VsStateIcon.STATEICON_NOSTATEICON; }
    }

    public override Guid MenuCommandSet
    {
        get { return Constants.GuidPackageCmdSet; }
    }

    public override int MenuCommandId
    {
        get { return 262; }
    }

    public override Guid ItemTypeGuid
    {
        get { return VSConstants.GUID_ItemType_PhysicalFolder; }
    }

    public override int ImageIndex
    {
        get 
        { 
            if (!this.HasPart)
                return (int)CfxImageName.ClosedFolder;

            return (int)CfxImageName.ModelFolder;
        }
    }

    public override int OpenImageIndex
    {
        get 
        {
            if (!this.HasPart)
                return (int)CfxImageName.OpenFolder;

            return (int)CfxImageName.OpenModelFolder;
        }
    }

    /// <summary>
    /// Direct children only; subfolders are skipped, not searched.
    /// </summary>
    public IEnumerable<CfxPartNode> PartNodes
    {
        get
        {
            foreach (CfxNode child in this.ChildNodes)
            {
                CfxPartNode part = child as CfxPartNode;

                if (part != null)
                {
                    yield return part;
                }
            }
        }
    }

    /// <summary>
    /// Depth-first: a subfolder's parts are yielded where that folder sits among its siblings,
    /// before any later sibling.
    /// </summary>
    public IEnumerable<CfxPartNode> AllPartNodes
    {
        get
        {
            foreach (CfxNode child in this.ChildNodes)
            {
                CfxPartNode part = child as CfxPartNode;

                if (part != null)
                {
                    yield return part;
                }

                CfxPartsFolderNode folder = child as CfxPartsFolderNode;
                
                if (folder != null)
                {
                    foreach (var subpart in folder.AllPartNodes)
                    {
                        yield return subpart;
                    }
                }
            }
        }
    }

    #region IVsHierarchy Overrides

    /// <summary>
    /// Node overrides
    /// </summary>
    /// <param name="commandSet"></param>
    /// <param name="id"></param>
    /// <param name="newText"></param>
    /// <returns></returns>
    public override CfxNode.CommandStatus QueryNodeCommandStatus(Guid commandSet, uint id, ref string newText)
    {
        // Explore in Windows and New Folder are always enabled on folder nodes; other commands
        // defer to the base.
        if (commandSet == VsMenus.guidStandardCommandSet2K)
        {
            VSConstants.VSStd2KCmdID cmd = (VSConstants.VSStd2KCmdID)id;

            switch (cmd)
            {
                case VSConstants.VSStd2KCmdID.ExploreFolderInWindows:
                    return CfxNode.CommandStatus.Supported | CfxNode.CommandStatus.Enabled;
            }
        }
        else if (commandSet == VsMenus.guidStandardCommandSet97)
        {
            VSConstants.VSStd97CmdID cmd = (VSConstants.VSStd97CmdID)id;

            switch (cmd)
            {
                case VSConstants.VSStd97CmdID.NewFolder:
                    return CfxNode.CommandStatus.Supported | CfxNode.CommandStatus.Enabled;
            }
        }

        return base.QueryNodeCommandStatus(commandSet, id, ref newText);
    }

    /// <summary>
    /// Node overrides
    /// </summary>
    /// <param name="commandSet"></param>
    /// <param name="id"></param>
    /// <returns></returns>
    public override int ExecuteNodeCommand(Guid commandSet, uint id, uint options)
    {
        if (commandSet == Constants.GuidPackageCmdSet)
        {
            RefreshSupportCommands supportedCommand = (RefreshSupportCommands)id;

            switch (supportedCommand)
            {
                case RefreshSupportCommands.AddNewModel:  // "AddNewModel"
                    // The new model part is created inside this folder's directory.
                    CfxPartsFolderNode.AddNewModelPart(this.ProjectNode, this.FolderPath);
                    return VSConstants.S_OK;
            }
        }
        else if (commandSet == VsMenus.guidStandardCommandSet2K)
        {
            VSConstants.VSStd2KCmdID cmd = (VSConstants.VSStd2KCmdID)id;

            switch (cmd)
            {
                case VSConstants.VSStd2KCmdID.ExploreFolderInWindows:
                    GalreTo.Modeler.Utilities.WindowsUtilities.OpenExplorer(this.FolderPath);
                    return VSConstants.S_OK;
            }
        }
        else if (commandSet == VsMenus.guidStandardCommandSet97)
        {
            VSConstants.VSStd97CmdID cmd = (VSConstants.VSStd97CmdID)id;

            switch (cmd)
            {
                case VSConstants.VSStd97CmdID.NewFolder:
                    // Unlike the other cases, this one continues to the base handler after adding
                    // the folder.
                    CfxPartsFolderNode.AddNewFolder(this);
                    break;
            }
        }

        return base.ExecuteNodeCommand(commandSet, id, options);
    }

    /// <summary>
    /// Deletes the directory and all its contents before removing the node; an IOException shows
    /// its message and leaves the node in place.
    /// </summary>
    public override void Delete(bool allowUi)
    {
        if (Directory.Exists(this.FolderPath))
        {
            try
            {
                Directory.Delete(this.FolderPath, true);
            }
            catch (IOException e)
            {
                VsUtilities.ShowErrorMessageBox(this.ProjectNode.Site, "Error", e.Message);
                return;
            }
        }

        base.Delete(allowUi);
    }

    /// <summary>
    /// Returns false for an unchanged name. The directory moves while file-change notifications for
    /// the node's Url are suspended, and then the node is renamed with a Url built from the same
    /// name; for example, C:\P\Parts\Old renamed to New becomes C:\P\Parts\New. Argument or IO
    /// errors show a message and keep the old name.
    /// </summary>
    public override bool Rename(string name, ref string url)
    {
        if (this.Name == name)
            return false;

        try
        {
            string folderPath = Path.Combine(Path.GetDirectoryName(this.FolderPath), name);

            if (folderPath != this.FolderPath)
            {
                using (SuspendFileChanges fileChanges = new SuspendFileChanges(this.ProjectNode.Site, this.Url))
                {
                    Directory.Move(this.FolderPath, folderPath);
                    fileChanges.Sync();
                }

                url = Path.Combine(Path.GetDirectoryName(this.Url), name);

                return base.Rename(name, ref url);
            }

            return false;
        }
        catch (ArgumentException e)
        {
            VsUtilities.ShowErrorMessageBox(this.ProjectNode.Site, "Error", e.Message);
            return false;
        }
        catch (IOException e)
        {
            VsUtilities.ShowErrorMessageBox(this.ProjectNode.Site, "Error", e.Message);
            return false;
        }
    }

    /// <summary>
    /// Node overrides
    /// </summary>
    public override void Remove()
    {
        base.Remove();

        // A parent folder left empty removes itself too, which can cascade upward; the parts and
        // resources roots are never removed this way.
        if (this.ParentNode != null
            && this.ParentNode != this.ProjectNode.ResourcesNode
            && this.ParentNode != this.ProjectNode.PartsNode
            && this.ParentNode.ChildNodes.Count == 0)
        {
            this.ParentNode.Remove();
        }
    }

    #endregion

    public static CfxPartsFolderNode AddNewFolder(CfxPartsNode partsNode)
    {
        if (partsNode == null)
            throw new ArgumentNullException("partsNode");

        // Top-level folders are created in the package's own directory.
        return AddNewFolderInternal(partsNode, partsNode.ProjectNode.Package.DirectoryPath);
    }

    public static CfxPartsFolderNode AddNewFolder(CfxPartsFolderNode folderNode)
    {
        if (folderNode == null)
            throw new ArgumentNullException("folderNoder");

        return AddNewFolderInternal(folderNode, folderNode.FolderPath);
    }

    /// <summary>
    /// Picks a free name inside folderPath, creates the directory if needed, then adds the node,
    /// sorts the siblings and opens the label for editing. Returns null with no node added when the
    /// directory can't be created.
    /// </summary>
    private static CfxPartsFolderNode AddNewFolderInternal(CfxNode parentNode, string folderPath)
    {
        string name = CfxFolderNode.GetUniqueFolderName(folderPath);

        CfxPartsFolderNode newChild = new CfxPartsFolderNode(parentNode, Path.Combine(folderPath, name));

        if (!Directory.Exists(newChild.FolderPath))
        {
            try
            {
                Directory.CreateDirectory(newChild.FolderPath);
            }
            catch (IOException e)
            {
                VsUtilities.ShowErrorMessageBox(parentNode.ProjectNode.Site, "Error", e.Message);
                return null;
            }
        }

        parentNode.ChildNodes.Add(newChild);

        parentNode.ChildNodes.Sort();

        VsUtilities.EditItemLabel(parentNode.ProjectNode.Site, parentNode.ProjectNode, newChild.Id);

        return newChild;
    }

    public static bool AddNewModelPart(CfxProjectNode projectNode, string folderPath)
    {
        return AddNewModelPart(projectNode, folderPath, AddImportOptions.Default);
    }

    /// <summary>
    /// Returns false when the dialog is cancelled, and otherwise true after the part is created,
    /// imported by the default part with the given options, and added to the package's part list.
    /// </summary>
    public static bool AddNewModelPart(CfxProjectNode projectNode, string folderPath, AddImportOptions options)
    {
        if (projectNode == null)
            throw new ArgumentNullException("projectNode");
        if (folderPath == null)
            throw new ArgumentNullException("folderPath");

        NewPartForm newPartForm = new NewPartForm(projectNode.Package.Project, folderPath);

        if (projectNode.ShowDialog(newPartForm) != DialogResult.OK)
            return false;

        string name = newPartForm.PartName;
        // The extension is compared in lower case, so Sales.xml becomes Sales.cfp, Sales.CFP stays
        // as is, Sales becomes Sales.cfp, and Sales.txt becomes Sales.txt.cfp.
        string ext = Path.GetExtension(name).ToLowerInvariant();

        if (ext == ".xml")
            name = Path.ChangeExtension(name, ".cfp");
        else if (ext != ".cfp")
            name = name + ".cfp";

        string filePath = Path.Combine(folderPath, name);

        ProjectPart part = projectNode.Package.CreatePart(filePath, true);

        projectNode.PartsNode.DefaultPartNode.Part.AddImport(part, options);
        projectNode.Package.Parts.Add(part);

        return true;
    }
}
