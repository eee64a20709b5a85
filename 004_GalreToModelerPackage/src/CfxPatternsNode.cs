using System;
using System.Collections.Generic;
using Microsoft.VisualStudio;
using GalreTo.Modeler.Design;
using GalreTo.Model.Design;
using GalreTo.Runtime.Design;
using Microsoft.VisualStudio.Shell.Interop;
using System.Runtime.InteropServices;
using GalreTo.Modeler.Package.Utilities;
using GalreTo.Model.Packaging;

namespace GalreTo.Modeler.Package
{
    /// <summary>
    /// Represents a patterns node of a package tree.
    /// </summary>
    [ComVisible(true)]
    [Guid("00000005-0019-0000-0000-000000c0def1")]
    public class CfxPatternsNode : CfxNode
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CfxPatternsNode"/> class.
        /// </summary>
        /// <param name="project">The <see cref="CfxProjectNode"/>.</param>
        public CfxPatternsNode(CfxProjectNode project)
            : base(project, Resources.Strings.Patterns, null)
        {
        }

        /// <summary>
        /// Opens the help.
        /// </summary>
        public override void F1Help()
        {
            ProjectNode.NavigateHelp("Patterns_Section.html");
        }

        /// <summary>
        /// Gets the node sort order.
        /// </summary>
        /// <returns>Sort order value.</returns>
        public override int SortOrder
        {
            get
            {
                // Fixed position value compared with sibling nodes' SortOrder. Changing it moves
                // this folder within the project tree.
                return -200;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is notify special file.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is notify special file; otherwise, <c>false</c>.
        /// </value>
        public override bool IsNotifySpecialFile
        {
            get { return true; }
        }

        /// <summary>
        /// Queries if a node can have its label edited. If it can then the label becomes the new name.
        /// </summary>
        /// <param name="allowUi">true to open the New Item dialog, otherwise false.</param>
        /// <returns>true if Label can be changed, otherwise false.</returns>
        public override bool CanRename(bool allowUi)
        {
            // This folder is a fixed part of the tree. Together with CanDelete below, users can
            // neither rename nor remove it.
            return false;
        }

        /// <summary>
        /// Gets the command set of the available command for this node.
        /// </summary>
        /// <value>The command set.</value>
        public override Guid MenuCommandSet
        {
            get { return Constants.GuidPackageCmdSet; }
        }
        
        /// <summary>
        /// Gets the command id of the available command for this node.
        /// </summary>
        /// <value>The command id.</value>
        public override int MenuCommandId
        {
            get { return (int)PkgCmdId.cmdidCfxPatternsMenu; }
        }
        
        /// <summary>
        /// Returns the guid of the itemType for this node.
        /// </summary>
        /// <value>The item type guid.</value>
        public override Guid ItemTypeGuid
        {
            // Reported as a virtual folder, so the shell does not treat the node as a file or
            // directory on disk.
            get { return VSConstants.GUID_ItemType_VirtualFolder; }
        }
        
        /// <summary>
        /// Gets an integer that points to the zero-based index of an image in an image collection.
        /// </summary>
        /// <value>The image index.</value>
        public override int ImageIndex
        {
            get { return (int)CollapsedImageName.CollpasedExtensionsFolder; }
        }
        
        /// <summary>
        /// Gets the integer that points to the zero-based index of an image in an image collection for when the node is in an expanded state.
        /// </summary>
        /// <value>The open image index.</value>
        public override int OpenImageIndex
        {
            get { return (int)ExpandedImageName.ExpandedExtensionsFolder; }
        }

        /// <summary>
        /// Queries whether a node can be deleted.
        /// </summary>
        /// <param name="allowUi">true to show the remove user interface.</param>
        /// <returns>true if the node can be deleted.</returns>
        public override bool CanDelete(bool allowUi)
        {
            return false;
        }

        /// <summary>
        /// Removes the pattern.
        /// </summary>
        /// <param name="pattern">The pattern.</param>
        public void RemovePattern(Pattern pattern)
        {
            if (pattern == null)
                throw new ArgumentNullException("pattern");
            // Loops over a snapshot of ChildNodes, so removing nodes inside the loop does not
            // disturb the enumeration.
            foreach (CfxNode node in new List<CfxNode>(ChildNodes))
            {
                CfxPatternNode projectNode = node as CfxPatternNode;
                // Nodes are matched by namespace URI only. Every child with that URI is removed,
                // not just the first.
                if ((projectNode != null) && (projectNode.ModelNode.NamespaceUri == pattern.NamespaceUri))
                    projectNode.Remove();
            }
        }

        /// <summary>
        /// Ensures the pattern.
        /// </summary>
        /// <param name="pattern">The pattern.</param>
        /// <returns>The project node.</returns>
        public virtual CfxPatternNode EnsurePattern(Pattern pattern)
        {
            if (pattern == null)
                throw new ArgumentNullException("pattern");

            // At most one node exists per namespace URI. An existing node is returned as is, even
            // when the given Pattern object is a different instance.
            foreach (CfxNode node in ChildNodes)
            {
                CfxPatternNode patternNode = node as CfxPatternNode;
                if ((patternNode != null) && (patternNode.ModelNode.NamespaceUri == pattern.NamespaceUri))
                    return patternNode;
            }

            CfxPatternNode newPatternNode = new CfxPatternNode(this, pattern);
            ChildNodes.Add(newPatternNode);
            return newPatternNode;
        }

        /// <summary>
        /// Executes the extended command in the shell environment.
        /// </summary>
        /// <param name="commandSet">The command set.</param>
        /// <param name="cmdId">The command id.</param>
        /// <param name="options">The command options.</param>
        /// <returns>
        /// An HRESULT indicating whether the call succeeded.
        /// </returns>
        public override int ExecuteNodeCommand(Guid commandSet, uint cmdId, uint options)
        {
            if (commandSet == Constants.GuidPackageCmdSet)
            {
                switch (cmdId)
                {
                    case unchecked((uint)PkgCmdId.cmdidCfxPatternsAdd):
                        // Add Item dialog: it opens with the Aspects category expanded and the
                        // package directory as the starting location. templateDirectory is passed
                        // as an empty filter.
                        IVsAddProjectItemDlg dialog = (IVsAddProjectItemDlg)ProjectNode.Site.GetService(typeof(IVsAddProjectItemDlg));
                        __VSADDITEMFLAGS flags = __VSADDITEMFLAGS.VSADDITEM_AddNewItems | __VSADDITEMFLAGS.VSADDITEM_ShowLocationField | __VSADDITEMFLAGS.VSADDITEM_SuggestTemplateName;
                        string directoryPath = ((GalreTo.Model.Common.Packaging.Package) ProjectNode.Package).DirectoryPath;
                        string templateDirectory = string.Empty;
                        Guid projectGuid = ProjectNode.ProjectGuid;
                        int result = dialog.AddProjectItemDlg(Id, ref projectGuid, ProjectNode, (uint)flags, "Aspects", null, ref directoryPath, ref templateDirectory, out int _);
                        // Cancelling returns OLE_E_PROMPTSAVECANCELLED, which is not treated as an
                        // error. Any other failure code throws. Otherwise the command reports S_OK
                        // either way.
                        if (result != VSConstants.OLE_E_PROMPTSAVECANCELLED) // user can cancel
                            VsUtilities.ThrowOnFailure(result);
                        return VSConstants.S_OK;

                    case unchecked((uint)PkgCmdId.cmdidCfxPatternsNew): //  new pattern
                        GalreTo.Modeler.Design.NewPattern form = new GalreTo.Modeler.Design.NewPattern(ProjectNode.Package.Project, null);
                        ProjectNode.ShowDialog(form);
                        return VSConstants.S_OK;
                }
            }
            // Other command ids, and commands from other command sets, fall through to the base
            // handler.
            return base.ExecuteNodeCommand(commandSet, cmdId, options);
        }

        /// <summary>
        /// Adds the new item.
        /// </summary>
        /// <param name="templateFilePath">The template file path.</param>
        /// <param name="name">Name of the file.</param>
        /// <returns>The add result.</returns>
        public override VSADDRESULT AddNewItem(string templateFilePath, string name)
        {
            // The file is first registered as a model part with the Schema and NotifyAspects
            // options, then the base class adds the item. The base result is what is returned.
            CfxResourcesNode.AddNewModelPart(ProjectNode, templateFilePath, name, null, AddImportOptions.Schema | AddImportOptions.NotifyAspects);
            return base.AddNewItem(templateFilePath, name);
        }
    }
}
