/*
 * Virtual folder node that groups CfxUserTypeNode children under the project. Children are matched
 * to UserType objects by Name: EnsureUserType returns the existing child or appends a new one, and
 * RemoveUserType calls Remove on every match. The folder cannot be renamed or deleted. Its one
 * package command opens the NewUserType form, and every other command goes to the base.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Microsoft.VisualStudio;

using GalreTo.Model;
using GalreTo.Model.Design;

using GalreTo.Modeler.Design;
using GalreTo.Runtime;
using GalreTo.Modeler.Package.Utilities;

using SR = GalreTo.Modeler.Package.Resources.Strings;
using GalreTo.Model.Common.Packaging;

#endregion

namespace GalreTo.Modeler.Package
{
	[Guid("00000005-0022-0000-0000-000000c0def1")]
	[ComVisible(true)]
    public class CfxUserTypesNode : CfxNode
    {
        public CfxUserTypesNode(CfxProjectNode project)
			: base(project, SR.UserTypes, null)
		{
		}

        public override void F1Help()
        {
            ProjectNode.NavigateHelp("Designing_Section.html");
        }

        public override Boolean IsNotifySpecialFile
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Fixed sort value, compared with the sibling folders in this code: Patterns uses -200 and
        /// Stores uses -220.
        /// </summary>
        public override Int32 SortOrder
        {
            get
            {
                return -250;
            }
        }

        public override Guid ItemTypeGuid
        {
            get
            {
                return VSConstants.GUID_ItemType_VirtualFolder;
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
		/// Removes every child whose user type has the same Name.
		/// </summary>
		public void RemoveUserType(UserType userType)
		{
			if (userType == null)
				throw new ArgumentNullException("userType");

			// Loops over a copy, so Remove may change ChildNodes during the loop.
			foreach (CfxNode node in new List<CfxNode>(this.ChildNodes))
			{
				CfxUserTypeNode child = node as CfxUserTypeNode;
				if (child != null && child.ModelNode.Name == userType.Name)
				{
					child.Remove();
				}
			}
		}

		/// <summary>
		/// Idempotent by Name: the first matching child is returned, and a new CfxUserTypeNode is
		/// created and appended only when none matches.
		/// </summary>
		public virtual CfxUserTypeNode EnsureUserType(UserType userType)
		{
			if (userType == null)
				throw new ArgumentNullException("userType");

			foreach (CfxNode node in this.ChildNodes)
			{
				CfxUserTypeNode child = node as CfxUserTypeNode;
				if (child != null && child.ModelNode.Name == userType.Name)
				{
					return child;
				}
			}

			CfxUserTypeNode result = new CfxUserTypeNode(this, userType);
			this.ChildNodes.Add(result);
			return result;
		}

        /// <summary>
        /// The one handled command opens the NewUserType dialog, ignores its result and returns
        /// S_OK.
        /// </summary>
        public override Int32 ExecuteNodeCommand(Guid commandSet, UInt32 cmdId, UInt32 options)
        {
            if (commandSet == Constants.GuidPackageCmdSet)
            {
                switch (cmdId)
                {
                    case 8205u:
                        NewUserType form = new NewUserType(this.ProjectNode.Package.Project);
                        ProjectNode.ShowDialog(form);
                        return VSConstants.S_OK;
                }
            }

            // let the base Build
            return base.ExecuteNodeCommand(commandSet, cmdId, options);
        }
	}
}
