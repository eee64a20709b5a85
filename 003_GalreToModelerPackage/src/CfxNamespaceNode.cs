/*
 * Tree node for a model namespace. It holds a Namespace object and owns child namespace nodes and
 * entity or enumeration nodes. Lookups and listings walk ChildNodes recursively, depth first.
 * Nodes are created on demand by EnsureBaseTypeNode and removed upward by Remove, so empty
 * namespace nodes disappear. Add Item commands go to the project, the package commands open the
 * model grid or the new type dialogs with this namespace proposed, and a rename passes the new
 * dotted name to the project.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Design;
using System.Runtime.InteropServices;
using GalreTo.Model;
using GalreTo.Modeler.Package.Resources;
using GalreTo.Model.Common;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System.Windows.Forms;
using Microsoft.VisualStudio.OLE.Interop;

namespace GalreTo.Modeler.Package
{
    [ComVisible(true)]
    [Guid("00000005-0012-0000-0000-000000c0def1")]
    [DebuggerDisplay("Namespace={Namespace.FullName} Id={Id} Url={Url}")]
    public class CfxNamespaceNode : CfxNode
    {
        /// <summary>
        /// The model namespace this node shows. It is also what F1 help, the property browser and
        /// drag data use.
        /// </summary>
        private readonly Namespace _ns;
        /// <summary>
        /// Gives the namespace a node stands for: the model namespace string for a type node, the
        /// full name for a namespace node, and the package default namespace for any other node. A
        /// null node gives null.
        /// </summary>
        internal static string GetNamespace(CfxNode node)
        {
            if (node == null)
                return null;
            CfxBaseTypeNode n = node as CfxBaseTypeNode;
            if (n != null)
                return n.ModelNode.Namespace;
            CfxNamespaceNode ns = node as CfxNamespaceNode;
            if (ns != null)
                return ns.Namespace.FullName;
            return node.ProjectNode.Package.DefaultNamespace;
        }

        public CfxNamespaceNode(CfxNode parentNode, Namespace ns)
            : this(parentNode, ns, null)
        {
            _ns = ns;
        }

        /// <summary>
        /// When name is null the node shows the namespace's own Name. CfxModelNode passes a fixed
        /// display name here.
        /// </summary>
        public CfxNamespaceNode(CfxNode parentNode, Namespace ns, string name)
            : base(parentNode, name != null ? name : ns.Name, null)
        {
            _ns = ns;
        }

        public override void F1Help()
        {
            this.ProjectNode.ShowHelp(_ns);
        }

        /// <summary>
        /// Builds a new OLE data object on each read, carrying the namespace full name as plain
        /// text. Drops are offered as a link.
        /// </summary>
        public override Microsoft.VisualStudio.OLE.Interop.IDataObject DragDropInfo
        {
            get
            {
                OleDataObject x = new OleDataObject();
                x.SetText(_ns.FullName);
                return x;
            }
        }
        public override DragDropEffects DragDropEffects
        {
            get
            {
                return DragDropEffects.Link;
            }
        }

        public override bool CanDropTable
        {
            get
            {
                return true;
            }
        }

        public override object Browser
        {
            get
            {
                return _ns;
            }
        }

        public Namespace Namespace
        {
            get
            {
                return _ns;
            }
        }

        /// <summary>
        /// A namespace node cannot be deleted directly. It goes away through Remove when it becomes
        /// empty.
        /// </summary>
        public override bool CanDelete(bool allowUi)
        {
            return false;
        }

        public override int MenuCommandId
        {
            get
            {
                return 259;
            }
        }

        public override Guid MenuCommandSet
        {
            get
            {
                return Constants.GuidPackageCmdSet;
            }
        }

        /// <summary>
        /// Returns false when no direct child matches, so nested namespaces are not searched.
        /// </summary>
        public virtual bool RemoveBaseTypeNode(BaseType baseType)
        {
            CfxBaseTypeNode node = this.GetBaseTypeNode(baseType);
            if (node == null)
                return false;
            node.Remove();
            return true;
        }

        /// <summary>
        /// Returns the existing direct child for the type, or creates an entity or enumeration node
        /// named after the model object and appends it. Any other BaseType kind raises
        /// ArgumentException.
        /// </summary>
        public virtual CfxBaseTypeNode EnsureBaseTypeNode(BaseType baseType)
        {
            CfxBaseTypeNode node = this.GetBaseTypeNode(baseType);
            if (node != null)
                return node;
            Entity entity = baseType as Entity;
            if (entity != null)
            {
                CfxEntityNode n = new CfxEntityNode(this, entity.Name, entity);

                this.ChildNodes.Add(n);

                return n;
            }
            Enumeration enu = baseType as Enumeration;
            if (enu != null)
            {
                CfxEnumerationNode n = new CfxEnumerationNode(this, enu.Name, enu);

                this.ChildNodes.Add(n);

                return n;
            }
            throw new ArgumentException();
        }

        /// <summary>
        /// Matching is by ClrFullTypeName, so a different model object with the same CLR type name
        /// counts as the same node. Only direct children are checked.
        /// </summary>
        public CfxBaseTypeNode GetBaseTypeNode(BaseType baseType)
        {
            if (baseType == null) throw new ArgumentNullException("baseType");
            foreach (CfxNode n in this.ChildNodes)
            {
                CfxBaseTypeNode newNode = n as CfxBaseTypeNode;
                if (newNode != null && newNode.ModelNode.ClrFullTypeName == baseType.ClrFullTypeName)
                {
                    return newNode; // there can be only one.
                }
            }
            return null;
        }

        #region find or create nodes

        /// <summary>
        /// Depth first: each child namespace is compared, then its whole subtree is searched before
        /// the next sibling. The first match wins, and this node itself is never compared.
        /// </summary>
        protected CfxNamespaceNode FindNamespaceNodes(string fullName)
        {
            foreach (CfxNode n in this.ChildNodes)
            {
                CfxNamespaceNode newNode = n as CfxNamespaceNode;
                if (newNode != null)
                {
                    if (newNode.Namespace.FullName == fullName)
                    {
                        return newNode;
                    }
                    newNode = newNode.FindNamespaceNodes(fullName);
                    if (newNode != null)
                        return newNode;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds each descendant namespace node in preorder, a parent before its children. This node
        /// is not added.
        /// </summary>
        protected void AddNamespaceNodes(List<CfxNamespaceNode> list)
        {
            foreach (CfxNode n in this.ChildNodes)
            {
                CfxNamespaceNode newNode = n as CfxNamespaceNode;
                if (newNode != null)
                {
                    list.Add(newNode);
                    newNode.AddNamespaceNodes(list);
                }
            }
        }

        /// <summary>
        /// Only descends through namespace nodes. Type nodes are collected, but nodes below a type
        /// node and nodes of other kinds are not visited.
        /// </summary>
        protected void AddTypeNodes(List<CfxBaseTypeNode> list)
        {
            foreach (CfxNode n in this.ChildNodes)
            {
                CfxNamespaceNode namespaceNode = n as CfxNamespaceNode;
                if (namespaceNode != null)
                {
                    namespaceNode.AddTypeNodes(list);
                }
                else
                {
                    CfxBaseTypeNode typeNode = n as CfxBaseTypeNode;
                    if (typeNode != null)
                    {
                        list.Add(typeNode);
                    }
                }
            }
        }

        /// <summary>
        /// Lazily yields only direct child namespace nodes, with no recursion, unlike
        /// AddNamespaceNodes.
        /// </summary>
        public IEnumerable<CfxNamespaceNode> NamespaceNodes
        {
            get
            {
                foreach (CfxNode node in ChildNodes)
                {
                    CfxNamespaceNode ns = node as CfxNamespaceNode;
                    if (ns != null)
                    {
                        yield return ns;
                    }
                }
            }
        }

        /// <summary>
        /// Lazily yields only direct children that are entity or enumeration nodes. Other type node
        /// kinds are skipped.
        /// </summary>
        public IEnumerable<CfxNode> TypeNodes
        {
            get
            {
                foreach (CfxNode node in ChildNodes)
                {
                    CfxEntityNode entity = node as CfxEntityNode;
                    if (entity != null)
                    {
                        yield return entity;
                    }
                    CfxEnumerationNode enumeration = node as CfxEnumerationNode;
                    if (enumeration != null)
                    {
                        yield return enumeration;
                    }
                }
            }
        }

        /// <summary>
        /// Null when the parent is not a namespace node. Remove relies on this to stop climbing.
        /// </summary>
        public new CfxNamespaceNode ParentNode
        {
            get
            {
                return base.ParentNode as CfxNamespaceNode;
            }
        }

        #endregion

        public override int ImageIndex
        {
            get
            {
                return 64;
            }
        }

        /// <summary>
        /// Add New Item and Add Existing Item are always enabled on namespace nodes, whatever the
        /// base would report.
        /// </summary>
        public override CommandStatus QueryNodeCommandStatus(Guid commandSet, uint id, ref string newText)
        {
            if (commandSet == VsMenus.guidStandardCommandSet97)
            {
                switch ((VSConstants.VSStd97CmdID)(int)id)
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
                switch ((VSConstants.VSStd97CmdID)(int)cmdId)
                {
                    case VSConstants.VSStd97CmdID.AddNewItem:
                    case VSConstants.VSStd97CmdID.AddExistingItem:
                        // One handler serves both commands. The flag is true only for Add Existing
                        // Item.
                        return ProjectNode.AddItem(cmdId == (uint)VSConstants.VSStd97CmdID.AddExistingItem);
                }
            }
            else if (commandSet == Constants.GuidPackageCmdSet)
            {
                #region type commands

                switch (cmdId)
                {
                    case PkgCmdIDList.cmdidShowModelGrid:
                    {
                        // Unlike the model node, this passes the node's AllChildNodes rather than
                        // a list of type nodes.
                        this.ProjectNode.ShowModelGridToolWindow(this.AllChildNodes);
                        return VSConstants.S_OK;
                    }
                    case PkgCmdIDList.cmdidAddNewEntityFromModel:
                    {
                        this.ProjectNode.ModelNode.AddNewEntity(this._ns.FullName);
                        return VSConstants.S_OK;
                    }
                    case PkgCmdIDList.cmdidAddNewEnumerationFromModel:
                    {
                        this.ProjectNode.ModelNode.AddNewEnumeration(this._ns.FullName);
                        return VSConstants.S_OK;
                    }
                }
                #endregion
            }
            return base.ExecuteNodeCommand(commandSet, cmdId, options);
        }
        
        /// <summary>
        /// Base validation runs first and its message is returned unchanged. Only names that pass
        /// it get the identifier check.
        /// </summary>
        protected override string ValidateNewName(string name)
        {
            string result = base.ValidateNewName(name);
            if (result != null)
                return result;

            // Namespaces are dotted, replace the dots so the whole name is checked as one identifier.
            name = name.Replace('.', 'x');
            if (!ConvertUtilities.IsValidIdentifier(name))
                return "'" + name + "' is not a valid namespace identifier";

            return null;
        }

        /// <summary>
        /// After this node is removed, an emptied parent namespace is removed too. That parent's
        /// Remove applies the same check, so the climb continues until it reaches a non-empty
        /// namespace, the model node, or a parent that is not a namespace node.
        /// </summary>
        public override void Remove()
        {
            base.Remove();

            // delete empty namespace nodes...
            if (ParentNode != ProjectNode.ModelNode
                && ParentNode != null && ParentNode.ChildNodes.Count == 0)
            {
                ParentNode.Remove();
            }
        }

        /// <summary>
        /// The model is updated only when the base rename succeeds. A parent namespace, if any, is
        /// placed in front of the new name with a dot before it goes to RenameNamespace. The
        /// property browser is refreshed afterwards so it shows the new name.
        /// </summary>
        public override bool Rename(string name, ref string url)
        {
            bool renamed = base.Rename(name, ref url);
            if (renamed)
            {
                if (_ns.Parent != null)
                    name = _ns.Parent + "." + name;

                ProjectNode.RenameNamespace(this._ns, name);
                Utilities.VsUtilities.RefreshPropertyBrowser(ProjectNode.Site);
            }
            return renamed;
        }
    }
}
