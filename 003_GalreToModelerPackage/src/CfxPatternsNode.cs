/*
 * Virtual folder node that groups CfxPatternNode children under the project. Children are matched
 * to Pattern objects by NamespaceUri: EnsurePattern returns the existing child or creates and
 * appends one, and RemovePattern calls Remove on every match. The folder itself cannot be renamed
 * or deleted. Package commands either add existing files through the Visual Studio Add Item dialog
 * or open the NewPattern form, and new items made from templates are created through
 * CfxResourcesNode.AddNewModelPart.
 */
#region Imports

using System;
using System.Collections.Generic;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Shell;
using System.Runtime.InteropServices;
using GalreTo.Model.Design;
using GalreTo.Model;
using GalreTo.Modeler.Design;
using GalreTo.Runtime;
using GalreTo.Modeler.Package.Utilities;
using GalreTo.Model.Common;
using GalreTo.Model.Packaging;
using GalreTo.Model.Common.Packaging;
using GalreTo.Runtime.Utilities;

using SR = GalreTo.Modeler.Package.Resources.Strings;

#endregion

namespace GalreTo.Modeler.Package
{
	[Guid("00000005-0019-0000-0000-000000c0def1")]
	[ComVisible(true)]
    public class CfxPatternsNode : CfxNode
    {
		public CfxPatternsNode(CfxProjectNode project)
			: base(project, SR.Patterns, null)
		{
		}

        public override void F1Help()
        {
            ProjectNode.NavigateHelp("Patterns_Section.html");
        }

        /// <summary>
        /// Fixed sort value, compared with the sibling folders in this code: Stores uses -220 and
        /// UserTypes uses -250.
        /// </summary>
        public override Int32 SortOrder
        {
            get
            {
                return -200;
            }
        }

        public override Boolean IsNotifySpecialFile
        {
            get
            {
                return true;
            }
        }

		// nothing to rename
		public override Boolean CanRename(Boolean allowUi)
		{
			return false;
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
                return 263;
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
                return 90;
            }
        }

        public override int OpenImageIndex
        {
            get
            {
                return 2;
            }
        }

        public override Boolean CanDelete(Boolean allowUi) 
        {
			return false;
		}

		/// <summary>
		/// Every child with the same NamespaceUri is removed, not only the first one.
		/// </summary>
		public void RemovePattern(Pattern pattern)
		{
			if (pattern == null)
				throw new ArgumentNullException("pattern");

			// Loops over a copy of ChildNodes, so the loop is not affected when Remove changes the
			// collection.
			foreach (CfxNode node in new List<CfxNode>(this.ChildNodes))
			{
				CfxPatternNode child = node as CfxPatternNode;
				if (child != null && child.ModelNode.NamespaceUri == pattern.NamespaceUri)
				{
					child.Remove();
				}
			}
		}

		/// <summary>
		/// Idempotent: a second call with a pattern of the same NamespaceUri returns the same
		/// child, and no duplicate is added.
		/// </summary>
		public virtual CfxPatternNode EnsurePattern(Pattern pattern)
		{
			if (pattern == null)
				throw new ArgumentNullException("pattern");

			foreach (CfxNode node in this.ChildNodes)
			{
				CfxPatternNode child = node as CfxPatternNode;
				if (child != null && child.ModelNode.NamespaceUri == pattern.NamespaceUri)
				{
					return child;
				}
			}

			CfxPatternNode result = new CfxPatternNode(this, pattern);
			this.ChildNodes.Add(result);
			return result;
		}

        /// <summary>
        /// Handles two package commands and passes every other command, or any other command set,
        /// to the base.
        /// </summary>
        public override Int32 ExecuteNodeCommand(Guid commandSet, UInt32 cmdId, UInt32 options)
        {
            if (commandSet == Constants.GuidPackageCmdSet)
            {
                switch (cmdId)
                {
                    case 8214u:
                        // Opens the Add Item dialog in add-existing mode with multi-select and a
                        // sticky filter. It starts in the package directory and passes "Aspects"
                        // as the filter.
                        IVsAddProjectItemDlg dialog = (IVsAddProjectItemDlg)ProjectNode.Site.GetService(typeof(IVsAddProjectItemDlg));
						__VSADDITEMFLAGS flags = __VSADDITEMFLAGS.VSADDITEM_AddExistingItems | __VSADDITEMFLAGS.VSADDITEM_AllowMultiSelect | __VSADDITEMFLAGS.VSADDITEM_AllowStickyFilter;
                        String dir = this.ProjectNode.Package.DirectoryPath;
                        String result = String.Empty;
                        Guid projectGuid = this.ProjectNode.ProjectGuid;
                        Int32 hr = dialog.AddProjectItemDlg(
                            Id,    //IN     VSITEMID itemidLoc
                            ref projectGuid,    //IN     REFGUID rguidProjectID
                            ProjectNode,    //IN     IVsProject *pProject
                            (UInt32)flags,    //IN     VSADDITEMFLAGS  dwAddItemFlags (cast to UInt32)
                            "Aspects",    //IN     const CString ProjectItem.strFilter
                            null,    //IN     const CString ProjectItem.strInsertionDir (in/out)
                            ref dir,    //IN     const CString  ProjectItem.strInitialDir
                            ref result,    //IN     const CString  ProjectItem.strBrowseLocations
                            out Int32 items    //OUT    VSADDRESULT *pResult
                        );
                        // A cancelled dialog is not an error; S_OK is returned whether the user
                        // added items or not.
                        if (hr != VSConstants.OLE_E_PROMPTSAVECANCELLED)
                        {
                            VsUtilities.ThrowOnFailure(hr);
                        }
                        return VSConstants.S_OK;

                    case 8226u:
                        {
                            // Opens the NewPattern dialog for the project; its result is not
                            // checked here.
                            NewPattern form = new NewPattern(this.ProjectNode.Package.Project, null);
                            ProjectNode.ShowDialog(form);
                        }
                        return VSConstants.S_OK;
                }
            }

            // let the base Build
            return base.ExecuteNodeCommand(commandSet, cmdId, options);
        }

		/// <summary>
		/// Copies the template into a new model part shown in Solution Explorer, then still runs
		/// the base AddNewItem.
		/// </summary>
		public override VSADDRESULT AddNewItem(String templateFilePath, String name)
		{
            CfxResourcesNode.AddNewModelPart(this.ProjectNode, templateFilePath, name, null, AddImportOptions.CopyFile | AddImportOptions.ShowInSolutionExplorer);
			return base.AddNewItem(templateFilePath, name);
		}
	}
}
