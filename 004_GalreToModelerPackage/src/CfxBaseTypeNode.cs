/*
 * Ties each type node under a namespace node in the project tree to a BaseType from the model.
 * Deleting a node also takes its type out of the project's type list, and removing the last type
 * from a namespace removes the namespace node as well. A rename must pass the base checks, the
 * identifier rule and a same-namespace clash check before the model name is set. Commands from the
 * standard set and the package's own set go to the project node or the model, and all other
 * commands go to the base node.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.OLE.Interop;

using GalreTo.Model;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Modeler.Package
{
    [ComVisible(true)]
    [DebuggerDisplay("ClrFullTypeName={ModelNode.ClrFullTypeName} Id={Id} Url={Url}")]
	public abstract class CfxBaseTypeNode : CfxPartBasedNode
	{
		protected CfxBaseTypeNode(CfxNamespaceNode namespaceNode, string name, BaseType baseType)
			: base(namespaceNode, name, baseType, null)
		{
		}

		public override Microsoft.VisualStudio.OLE.Interop.IDataObject DragDropInfo
		{
			get
			{
				// The dragged data carries only the type's full CLR name as text, and the drop is
				// offered as a link rather than a move or copy.
				object draggedNodesAsObject = new OleDataObject();
				((OleDataObject)draggedNodesAsObject).SetText(this.ModelNode.ClrFullTypeName);
				return (Microsoft.VisualStudio.OLE.Interop.IDataObject)draggedNodesAsObject;
			}
		}

		public override DragDropEffects DragDropEffects
		{
			get { return DragDropEffects.Link; }
		}

		public new CfxNamespaceNode ParentNode
		{
			get { return (CfxNamespaceNode)base.ParentNode; }
		}

		public new BaseType ModelNode
		{
			get { return (BaseType)base.ModelNode; }
		}

		public override Guid MenuCommandSet
		{
			get { return Constants.GuidPackageCmdSet; }
		}

		public override void Delete(bool allowUi)
		{
			base.Delete(allowUi);
			// Runs after the base deletion so that the model's Types collection loses the type too
			// and stays in step with the tree.
			this.ModelNode.Project.Types.Remove(this.ModelNode);
		}

		public override void Remove()
		{
			base.Remove();

			// Checked after the base removal, so a count of zero means this was the namespace's
			// last child and the empty namespace node goes as well.
			if (this.ParentNode.ChildNodes.Count == 0)
				this.ParentNode.Remove();
		}

		protected override string ValidateNewName(string name)
		{
			// A null result means the name passed and any string is the error to show; for example
			// "1Order" fails the identifier check, and an existing "Order" in the same namespace
			// fails the lookup.
			string error = base.ValidateNewName(name);
			if (error != null)
				return error;
			if (!ConvertUtilities.IsValidIdentifier(name))
				return "'" + name + "' is not a valid identifier";
			if (this.ModelNode.GetNamespace()[name] != null)
				return "There is already a type named '" + name + "' in this namespace.";
			return null;
		}

		public override void DoDefaultAction()
		{
			this.ProjectNode.ShowModelGridToolWindow(new CfxNode[] { this });
		}

		public override CommandStatus QueryNodeCommandStatus(Guid commandSet, uint id, ref string newText)
		{
			if (commandSet == VsMenus.guidStandardCommandSet97)
			{
				VSConstants.VSStd97CmdID cmd = (VSConstants.VSStd97CmdID)id;
				if (cmd == VSConstants.VSStd97CmdID.AddNewItem || cmd == VSConstants.VSStd97CmdID.AddExistingItem)
					return CommandStatus.Supported | CommandStatus.Enabled;
			}
			return base.QueryNodeCommandStatus(commandSet, id, ref newText);
		}

		public override int ExecuteNodeCommand(Guid commandSet, uint cmdId, uint options)
		{
			if (commandSet == VsMenus.guidStandardCommandSet97)
			{
				VSConstants.VSStd97CmdID cmd = (VSConstants.VSStd97CmdID)cmdId;
				switch (cmd)
				{
					case VSConstants.VSStd97CmdID.AddNewItem:
					case VSConstants.VSStd97CmdID.AddExistingItem:
						// The flag is true only for AddExistingItem, so both commands share one
						// call.
						return this.ProjectNode.AddItem(cmdId == (uint)VSConstants.VSStd97CmdID.AddExistingItem);
				}
			}
			else if (commandSet == Constants.GuidPackageCmdSet)
			{
				switch (cmdId)
				{
					case 8222:
						this.ProjectNode.ShowModelGridToolWindow(new CfxNode[] { this });
						return VSConstants.S_OK;
					case 8223:
						// New entities and enumerations go into this type's own namespace.
						this.ProjectNode.ModelNode.AddNewEntity(this.ModelNode.Namespace);
						return VSConstants.S_OK;
					case 8224:
						this.ProjectNode.ModelNode.AddNewEnumeration(this.ModelNode.Namespace);
						return VSConstants.S_OK;
				}
			}
			return base.ExecuteNodeCommand(commandSet, cmdId, options);
		}

		protected override string ModelNodeName
		{
			get { return this.ModelNode.Name; }
			set { this.ModelNode.Name = value; }
		}
	}
}
