/*
 * Shows one Store of the model as a node in the solution tree, on top of CfxPartBasedNode with no
 * part path. The default store cannot be renamed or deleted. A new name is checked against the
 * project's existing store names. Deleting runs the base delete, then removes the store from
 * Project.Stores.
 */
#region Imports

using System;
using System.Collections.Generic;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Shell;
using System.Runtime.InteropServices;
using GalreTo.Model;
using GalreTo.Runtime.Utilities;
using GalreTo.Modeler.Package.Utilities;
using GalreTo.Runtime;
using GalreTo.Model.Common;
using GalreTo.Model.Design;

using SR = GalreTo.Modeler.Package.Resources.Strings;

using GalreTo.Model.Common.Packaging;

#endregion

namespace GalreTo.Modeler.Package
{
	[Guid("00000005-0025-0000-0000-000000c0def1")]
	[ComVisible(true)]
    public class CfxStoreNode : CfxPartBasedNode
    {
		/// <summary>
		/// Uses the store's name as the display name and passes null as the part path.
		/// </summary>
		public CfxStoreNode(CfxStoresNode stores, Store store)
			: base(stores, store.Name, store, null)
		{
		}

        /// <summary>
        /// The default store keeps its name; other stores follow the base rule.
        /// </summary>
        public override Boolean CanRename(Boolean allowUi)
        {
            if (ModelNode.IsDefault)
                return false;

            return base.CanRename(allowUi);
        }

		protected override String ModelNodeName
		{
			get
			{
				return ModelNode.Name;
			}
			set
			{
				ModelNode.Name = value;
			}
		}

        /// <summary>
        /// A message from the base check wins. Next, any existing store with that name makes the
        /// rename fail. For example, renaming to "Main" while a store "Main" exists returns the
        /// message. Null means the name is accepted.
        /// </summary>
        protected override String ValidateNewName(String name)
        {
            String message = base.ValidateNewName(name);
            if (message != null)
                return message;
            if (ModelNode.Project.Stores[name] != null)
                return "There is already a store named '" + name + "'.";
            return null;
        }

        public override Boolean CanDelete(Boolean allowUi)
        {
            if (ModelNode.IsDefault)
                return false;

            return base.CanDelete(allowUi);
        }

        /// <summary>
        /// The base node is deleted first, then the store leaves Project.Stores.
        /// </summary>
        public override void Delete(Boolean allowUi)
        {
			base.Delete(allowUi);
			ModelNode.Project.Stores.Remove(ModelNode);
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
                return 282;
            }
        }

        /// <summary>
        /// Hides the base ModelNode and casts it to Store.
        /// </summary>
        public new Store ModelNode
        {
            get
            {
                return (Store)base.ModelNode;
            }
        }

		public override Int32 ImageIndex
		{
			get
			{
                return 47;
			}
		}
	}
}
