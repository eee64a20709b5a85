/*
 * Shows the model's user types as a virtual folder in the project tree, with one CfxUserTypeNode
 * child per type. Children are matched to user types only by name: EnsureUserType returns the
 * first matching child or adds a new one, and RemoveUserType removes every match. The folder
 * cannot be renamed or deleted. Its package command 8205 opens the NewUserType dialog.
 */
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using GalreTo.Modeler.Design;
using Microsoft.VisualStudio.Shell.Interop;
using GalreTo.Model;
using GalreTo.Model.Common;
using GalreTo.Modeler.Package.Design;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Runtime.Utilities;
using PropertyGridEditor = GalreTo.Model.Design.AdvancedPropertyGridEditor;
using PropertyGridForm = GalreTo.Model.Design.AdvancedPropertyGridEditorForm;

namespace GalreTo.Modeler.Package
{
	[Guid("00000005-0022-0000-0000-000000c0def1")]
    [ComVisible(true)]
	public class CfxUserTypesNode : CfxNode
	{
		public CfxUserTypesNode(CfxProjectNode project) :
			base(project, Resources.Strings.UserTypes, null)
		{
		}

		public override void F1Help()
		{
			ProjectNode.NavigateHelp("Designing_Section.html");
		}

		public override bool IsNotifySpecialFile
		{
			get
			{
				return true;
			}
		}

		public override int SortOrder
		{
			get
			{
				return -250;
			}
		}

		/// <summary>
		/// Reported as a virtual folder rather than a physical one, so it stands for no directory
		/// on disk.
		/// </summary>
		public override Guid ItemTypeGuid
		{
			get
			{
				return VSConstants.GUID_ItemType_VirtualFolder;
			}
		}

		public override bool CanRename(bool allowUi)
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
				return 277;
			}
		}

		public override int ImageIndex
		{
			get
			{
				return 124;
			}
		}

		/// <summary>
		/// The folder uses a different image when it is collapsed than when it is expanded.
		/// </summary>
		public override int OpenImageIndex
		{
			get
			{
				return 2;
			}
		}

		public override bool CanDelete(bool allowUi)
		{
			return false;
		}

		/// <summary>
		/// Throws ArgumentNullException for null. Every child whose name matches is removed, not
		/// just the first.
		/// </summary>
		public void RemoveUserType(Model.UserType userType)
		{
			if (userType == null)
				throw new ArgumentNullException("userType");

			// Loops over a copy of ChildNodes, so removing children during the loop does not break
			// the enumeration.
			foreach (CfxNode node in new List<CfxNode>(ChildNodes))
			{
				CfxUserTypeNode userTypeNode = node as CfxUserTypeNode;
				if (userTypeNode != null)
				{
					if (userTypeNode.ModelNode.Name == userType.Name)
                    {
                        userTypeNode.Remove();
                    }
                }
            }
        }

        /// <summary>
        /// Throws ArgumentNullException for null. Names are compared with string ==, which is
        /// case-sensitive: if a child named "Color" exists, asking for "color" adds a second node.
        /// </summary>
        public virtual CfxUserTypeNode EnsureUserType(UserType userType)
        {
            if (userType == null)
                throw new ArgumentNullException("userType");

            foreach (CfxNode node in ChildNodes)
            {
                CfxUserTypeNode userTypeNode = node as CfxUserTypeNode;
                if (userTypeNode != null)
                {
                    if (userTypeNode.ModelNode.Name == userType.Name)
                        return userTypeNode;
                }
            }

            CfxUserTypeNode newNode = new CfxUserTypeNode(this, userType);
            ChildNodes.Add(newNode);
			return newNode;
        }

        /// <summary>
        /// Command 8205 in the package command set shows NewUserType modally and returns S_OK
        /// whatever the dialog result; all other commands go to the base handler.
        /// </summary>
        public override int ExecuteNodeCommand(Guid commandSet, uint cmdId, uint options)
        {
            if (commandSet == Constants.GuidPackageCmdSet)
            {
                switch (cmdId)
                {
                    case 8205:
                        NewUserType form = new NewUserType(ProjectNode.Package.Project);
                        ProjectNode.ShowDialog(form);
                        return VSConstants.S_OK;
                }
            }

            return base.ExecuteNodeCommand(commandSet, cmdId, options);
        }
    }
}
