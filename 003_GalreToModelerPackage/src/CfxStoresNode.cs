/*
 * Virtual folder node that groups CfxStoreNode children under the project. Children are matched to
 * Store objects by Name: EnsureStore returns the existing child or appends a new one, and
 * RemoveStore calls Remove on every match. The folder cannot be renamed or deleted. Its one
 * package command opens the NewStore form, and every other command goes to the base.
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
    [ComVisible(true)]
	[Guid("00000005-0026-0000-0000-000000c0def1")]
    public class CfxStoresNode : CfxNode
    {
        public CfxStoresNode(CfxProjectNode project)
			: base(project, SR.Stores, null)
		{
		}

        public override void F1Help()
        {
            ProjectNode.NavigateHelp("ModelDesign_Concepts.html");
        }

        /// <summary>
        /// Fixed sort value, compared with the sibling folders in this code: Patterns uses -200 and
        /// UserTypes uses -250.
        /// </summary>
        public override int SortOrder
        {
            get
            {
                return -220;
            }
        }

        public override Boolean IsNotifySpecialFile
        {
            get
            {
                return true;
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
                return 278;
            }
        }

        public override int ImageIndex
        {
			get
			{
                return 123;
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
		/// Every child whose store has the same Name is removed. The loop runs over a copy, so
		/// Remove may change ChildNodes during it.
		/// </summary>
		public void RemoveStore(Store userType)
		{
			if (userType == null)
				throw new ArgumentNullException("userType");

			foreach (CfxNode node in new List<CfxNode>(this.ChildNodes))
			{
				CfxStoreNode child = node as CfxStoreNode;
				if (child != null && child.ModelNode.Name == userType.Name)
				{
					child.Remove();
				}
			}
		}

		/// <summary>
		/// Idempotent by Name: it returns the first matching child and creates a CfxStoreNode only
		/// when none exists.
		/// </summary>
		public virtual CfxStoreNode EnsureStore(Store userType)
		{
			if (userType == null)
				throw new ArgumentNullException("userType");

			foreach (CfxNode node in this.ChildNodes)
			{
				CfxStoreNode child = node as CfxStoreNode;
				if (child != null && child.ModelNode.Name == userType.Name)
				{
					return child;
				}
			}

			CfxStoreNode result = new CfxStoreNode(this, userType);
			this.ChildNodes.Add(result);
			return result;
		}

        /// <summary>
        /// The one handled command opens the NewStore dialog, ignores its result and returns S_OK.
        /// </summary>
        public override Int32 ExecuteNodeCommand(Guid commandSet, UInt32 cmdId, UInt32 options)
        {
            if (commandSet == Constants.GuidPackageCmdSet)
            {
                switch (cmdId)
                {
                    case 8230u:
                        NewStore form = new NewStore(this.ProjectNode.Package.Project);
                        ProjectNode.ShowDialog(form);
                        return VSConstants.S_OK;
                }
            }

            // let the base Build
            return base.ExecuteNodeCommand(commandSet, cmdId, options);
        }
	}
}
