/*
 * Root of the model tree: a namespace node with no namespace of its own, built on the project's
 * default namespace object and shown under the localized "Model" name. It finds, creates and
 * removes namespace and type nodes for model objects. EnsureNamespace builds missing ancestor
 * namespace nodes first, and EnsureBaseTypeNode moves a type's node when its namespace has
 * changed. The model-level commands open the model grid over every type node or start the new
 * entity and enumeration dialogs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using GalreTo.Model;
using GalreTo.Model.Common;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using GalreTo.Modeler.Package.Resources;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.Win32;
using Package = Microsoft.VisualStudio.Shell.Package;
using GalreTo.Modeler.Design;
using GalreTo.Modeler.Package.Utilities;

namespace GalreTo.Modeler.Package
{
    [ComVisible(true)]
    [Guid("00000005-000F-0000-0000-000000c0def1")]
    public class CfxModelNode : CfxNamespaceNode
    {
        public CfxModelNode(CfxProjectNode project)
            : base(project, project.Package.Project.DefaultNamespaceObject, Strings.Model)
        {
        }

        /// <summary>
        /// Help is shown for the whole project, not for a namespace as on ordinary namespace nodes.
        /// </summary>
        public override void F1Help()
        {
            this.ProjectNode.ShowHelp(this.ProjectNode.Package.Project);
        }

        public override bool IsNotifySpecialFile
        {
            get
            {
                return true;
            }
        }

        public override bool CanDropTable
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
                return 0;
            }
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
                return 259;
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
                return 89;
            }
        }

        public override int OpenImageIndex
        {
            get
            {
                return 2;
            }
        }

        /// <summary>
        /// The root node can be neither renamed nor deleted, whatever allowUi says.
        /// </summary>
        public override bool CanRename(bool allowUi)
        {
            return false;
        }

        public override bool CanDelete(bool allowUi)
        {
            return false;
        }

        /// <summary>
        /// Builds a new list on each read by walking the whole subtree, so callers that loop over
        /// it pay for a full tree walk each time.
        /// </summary>
        public IEnumerable<CfxBaseTypeNode> AllTypeNodes
        {
            get
            {
                List<CfxBaseTypeNode> list = new List<CfxBaseTypeNode>();
                this.AddTypeNodes(list);
                return list;
            }
        }

        public IEnumerable<CfxNamespaceNode> AllNamespaceNodes
        {
            get
            {
                List<CfxNamespaceNode> list = new List<CfxNamespaceNode>();
                this.AddNamespaceNodes(list);
                return list;
            }
        }

        /// <summary>
        /// Model-level package commands are handled here. Every other command, including the
        /// standard Add Item commands, falls through to the namespace node's handler.
        /// </summary>
        public override int ExecuteNodeCommand(Guid commandSet, uint cmdId, uint options)
        {
            if (commandSet == Constants.GuidPackageCmdSet)
            {
                #region type commands

                switch (cmdId)
                {
                    case PkgCmdIDList.cmdidShowModelGrid:
                    {
                        // The grid gets every entity and enumeration node in all namespaces,
                        // copied into an array.
                        this.ProjectNode.ShowModelGridToolWindow(new List<CfxBaseTypeNode>(this.AllTypeNodes).ToArray());
                        return VSConstants.S_OK;
                    }
                    case PkgCmdIDList.cmdidAddNewEntityFromModel:
                    {
                        // Goes through ProjectNode.ModelNode with a null proposal, so the dialog
                        // starts with no namespace suggested. Namespace nodes pass their own full
                        // name instead.
                        this.ProjectNode.ModelNode.AddNewEntity(null);
                        return VSConstants.S_OK;
                    }
                    case PkgCmdIDList.cmdidAddNewEnumerationFromModel:
                    {
                        this.ProjectNode.ModelNode.AddNewEnumeration(null);
                        return VSConstants.S_OK;
                    }
                }
                #endregion
            }
            return base.ExecuteNodeCommand(commandSet, cmdId, options);
        }

        /// <summary>
        /// Shows the new-entity dialog for the project and returns the created entity only when the
        /// user confirms with OK. Otherwise it returns null. The command handlers ignore the
        /// returned value.
        /// </summary>
        public Entity AddNewEntity(string proposedNamespace)
        {
            NewEntity ne = new NewEntity(this.ProjectNode.Package.Project, proposedNamespace);
            if (this.ProjectNode.ShowDialog(ne) == DialogResult.OK)
            {
                return ne.Entity;
            }
            return null;
        }

        public Enumeration AddNewEnumeration(string proposedNamespace)
        {
            NewEnumeration ne = new NewEnumeration(this.ProjectNode.Package.Project, proposedNamespace);
            if (this.ProjectNode.ShowDialog(ne) == DialogResult.OK)
            {
                return ne.Enumeration;
            }
            return null;
        }

        /// <summary>
        /// Delegates removal to the namespace node whose full name equals the type's Namespace
        /// string. Returns false when no such namespace node exists or it has no matching child.
        /// </summary>
        public override bool RemoveBaseTypeNode(BaseType baseType)
        {
            if (baseType == null) throw new ArgumentNullException("baseType");
            CfxNamespaceNode ns = GetNamespace(baseType.Namespace);
            if (ns == null)
                return false;
            return ns.RemoveBaseTypeNode(baseType);
        }

        /// <summary>
        /// Returns the node for baseType and creates it and any missing namespace nodes if needed.
        /// A node found elsewhere in the tree under a namespace whose full name no longer matches
        /// the type's namespace is removed first, and so is its parent when that leaves the parent
        /// empty. The type then gets a node under its current namespace. A type with no namespace
        /// object returns null, after any stale node has already been removed.
        /// </summary>
        public override CfxBaseTypeNode EnsureBaseTypeNode(BaseType baseType)
        {
            if (baseType == null) throw new ArgumentNullException("baseType");
            CfxBaseTypeNode existing = this.GetExistingBaseTypeNode(baseType);
            if (existing != null && existing.ParentNode.Namespace.FullName != baseType.Namespace)
            {
                existing.Remove();
                if (existing.ParentNode.ChildNodes.Count == 0)
                {
                    existing.ParentNode.Remove();
                }
            }
            Namespace newNs = baseType.GetNamespace();
            if (newNs == null)
                return null;

            CfxNamespaceNode ns = this.EnsureNamespace(newNs);
            // If the existing node was left in place, this finds it again by CLR type name and
            // returns it instead of making a duplicate.
            return ns.EnsureBaseTypeNode(baseType);
        }

        /// <summary>
        /// Matches by reference to the model object across the whole tree. The namespace node's
        /// GetBaseTypeNode matches by CLR full type name among direct children only.
        /// </summary>
        private CfxBaseTypeNode GetExistingBaseTypeNode(BaseType baseType)
        {
            if (baseType == null) throw new ArgumentNullException("baseType");
            foreach (CfxBaseTypeNode tn in this.AllTypeNodes)
            {
                if (tn.ModelNode == baseType)
                {
                    return tn; // there can be only one.
                }
            }
            return null;
        }

        public CfxNamespaceNode GetNamespace(string fullName)
        {
            if (fullName == null) throw new ArgumentNullException("fullName");
            // The search starts at the children, so the model node itself is never returned, even
            // though it is a namespace node too.
            return base.FindNamespaceNodes(fullName);
        }

        /// <summary>
        /// Finds the namespace node by full name, or creates it and any missing ancestors. Take a
        /// namespace three levels deep with no nodes yet: the recursion climbs Parent twice, then
        /// creates the top-level node under the model node, the second level under it, and finally
        /// the requested one. Namespaces with no Parent attach directly to the model node.
        /// </summary>
        public CfxNamespaceNode EnsureNamespace(Namespace ns)
        {
            if (ns == null)
                throw new ArgumentNullException("ns");

            CfxNamespaceNode node = this.FindNamespaceNodes(ns.FullName);
            if (node == null)
            {
                if (ns.Parent != null)
                {
                    CfxNamespaceNode parent = this.EnsureNamespace(ns.Parent);
                    node = new CfxNamespaceNode(parent, ns);

                    parent.ChildNodes.Add(node);
                }
                else
                {
                    node = new CfxNamespaceNode(this, ns);

                    this.ChildNodes.Add(node);
                }
            }

            return node;
        }
    }
}
