/*
 * Shows one UserType of the model as a node in the solution tree, on top of CfxPartBasedNode with
 * no part path. A new name is checked against the project's existing user type names. Deleting
 * runs the base delete, then removes the type from Project.UserTypes.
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
	[Guid("00000005-0024-0000-0000-000000c0def1")]
	[ComVisible(true)]
    public class CfxUserTypeNode : CfxPartBasedNode
    {
		/// <summary>
		/// Uses the user type's name as the display name and passes null as the part path.
		/// </summary>
		public CfxUserTypeNode(CfxUserTypesNode userTypes, UserType userType)
			: base(userTypes, userType.Name, userType, null)
		{
		}


        /// <summary>
        /// The base node is deleted first, then the type leaves Project.UserTypes.
        /// </summary>
        public override void Delete(Boolean allowUi)
        {
			base.Delete(allowUi);
			ModelNode.Project.UserTypes.Remove(ModelNode);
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
        /// A base message wins. Next, any existing user type with that name rejects the rename. For
        /// example, "Address" when "Address" exists returns the message; null means accepted.
        /// </summary>
        protected override String ValidateNewName(String name)
        {
            String message = base.ValidateNewName(name);
            if (message != null)
                return message;
            if (ModelNode.Project.UserTypes[name] != null)
                return "There is already a user type named '" + name + "'.";
            return null;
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
                return 281;
            }
        }

        /// <summary>
        /// Hides the base ModelNode and casts it to UserType.
        /// </summary>
        public new UserType ModelNode
        {
            get
            {
                return (UserType)base.ModelNode;
            }
        }

		public override Int32 ImageIndex
		{
			get
			{
                return 74;
			}
		}
	}
}
