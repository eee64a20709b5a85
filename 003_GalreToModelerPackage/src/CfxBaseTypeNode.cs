/*
 * Provides the shared Solution Explorer behaviour of tree nodes that wrap a model BaseType inside
 * a namespace node. Rename requests are checked against identifier rules and against sibling
 * types, and accepted names are written back to the model type. Deleting a node also removes its
 * type from the project's type list, and removing the last type in a namespace removes the
 * namespace node as well. The default action, drag and drop, and the node's commands go to the
 * project node, which opens the model grid or adds items, entities and enumerations.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using GalreTo.Model;
using GalreTo.Runtime.Utilities;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;

namespace GalreTo.Modeler.Package
{
	/// <summary>
	/// Node that represent an Entity or an Enumeration (BaseType).
	/// More just to have some type and factorize code
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)] 
	[DebuggerDisplay("ClrFullTypeName={ModelNode.ClrFullTypeName} Id={Id} Url={Url}")]
	public abstract class CfxBaseTypeNode : CfxPartBasedNode
	{
		/// <summary>
		/// Command ids in the package command set. ExecuteNodeCommand compares them with cmdId only
		/// when the command set is Constants.GuidPackageCmdSet.
		/// </summary>
		private const uint ShowModelGridCommandId = 8222;
		private const uint AddEntityCommandId = 8223;
		private const uint AddEnumerationCommandId = 8224;

		protected CfxBaseTypeNode(CfxNamespaceNode namespaceNode, string name, BaseType baseType)
			: base(namespaceNode, name, baseType, null)
		{
		}

		public override Microsoft.VisualStudio.OLE.Interop.IDataObject DragDropInfo
		{
			get
			{
				// Dragging the node carries the type's CLR full name as text, so a drop target
				// receives a string such as Namespace.TypeName.
				var dataObject = new OleDataObject();
			    dataObject.SetText(ModelNode.ClrFullTypeName);
				return dataObject;
			}
		}

		public override DragDropEffects DragDropEffects
		{
			get
			{
				// Only Link is offered, so a drop refers to the type instead of moving or copying
				// the node.
				return DragDropEffects.Link;
			}
		}

        public new CfxNamespaceNode ParentNode
        {
            get
            {
                return (CfxNamespaceNode)base.ParentNode;
            }
        }

		public new BaseType ModelNode
		{
			get
			{
				return (BaseType)base.ModelNode;
			}
		}

		public override Guid MenuCommandSet
        {
			get
			{
				return Constants.GuidPackageCmdSet;
			}
        }

		public override void Delete(bool allowUi)
		{
			base.Delete(allowUi);
			// This runs after the base delete, so the type is taken out of the model's project as
			// well as out of the tree.
			ModelNode.Project.Types.Remove(ModelNode);
		}

		public override void Remove()
		{
			base.Remove();

			// No empty namespace node is left behind: once its last type is removed, the namespace
			// node removes itself too.
			if (ParentNode.ChildNodes.Count == 0)
			{
                ParentNode.Remove();
			}
		}

		protected override string ValidateNewName(string name)
		{
			// The checks run in order and the first failure wins: base rules, then identifier
			// syntax, then a name clash. For example, renaming to 'Order' when the namespace
			// already has an 'Order' returns the 'already a type' message. Null means the name is
			// accepted.
			var baseMessage = base.ValidateNewName(name);

			if (baseMessage != null)
				return baseMessage;

			if (!ConvertUtilities.IsValidIdentifier(name))
			{
				return "'" + name + "' is not a valid identifier";
			}

			if (ModelNode.GetNamespace()[name] != null)
			{
				return "There is already a type named '" + name + "' in this namespace.";
			}

			return null;
		}

		public override void DoDefaultAction()
		{
			ProjectNode.ShowModelGridToolWindow(new CfxNode[] { this });
		}

		public override CommandStatus QueryNodeCommandStatus(Guid commandSet, uint id, ref string newText)
		{
			if (commandSet == VsMenus.guidStandardCommandSet97)
			{
				// Only the two add-item commands are handled here. Any other id, or any other
				// command set, falls through to the base.
				switch ((VSConstants.VSStd97CmdID)id)
				{
					case VSConstants.VSStd97CmdID.AddNewItem:
					case VSConstants.VSStd97CmdID.AddExistingItem:
                        return CommandStatus.Supported | CommandStatus.Enabled;
				}
			}

			return base.QueryNodeCommandStatus(commandSet, id, ref newText);
		}

		public override int ExecuteNodeCommand(Guid commandSet, uint cmdId, uint options)
		{

			if (commandSet == VsMenus.guidStandardCommandSet97)
			{
				switch ((VSConstants.VSStd97CmdID)cmdId)
				{
					case VSConstants.VSStd97CmdID.AddNewItem:
					case VSConstants.VSStd97CmdID.AddExistingItem:
						// Both commands share one path, and the boolean is true only for
						// AddExistingItem.
						return ProjectNode.AddItem(cmdId == (uint)VSConstants.VSStd97CmdID.AddExistingItem);
				}
			}
            else if (commandSet == Constants.GuidPackageCmdSet)
            {
                switch (cmdId)
                {
                    case ShowModelGridCommandId:
                        ProjectNode.ShowModelGridToolWindow(new CfxNode[] { this });
                        return VSConstants.S_OK;

                    case AddEntityCommandId:
                        // New entities and enumerations go into the same namespace as this node's
                        // type.
                        ProjectNode.ModelNode.AddNewEntity(ModelNode.Namespace);
                        return VSConstants.S_OK;

                    case AddEnumerationCommandId:
                        ProjectNode.ModelNode.AddNewEnumeration(ModelNode.Namespace);
                        return VSConstants.S_OK;
                }
            }
            return base.ExecuteNodeCommand(commandSet, cmdId, options);
		}

		protected override string ModelNodeName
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
    }
}
