/*
 * Acts as the fixed "Producers" folder of a project tree, listed first (sort order -100) and
 * unable to be renamed or deleted. It builds the display names for producer nodes and keeps
 * producer nodes and their sub-producer nodes in step with the model through EnsureProducer and
 * RemoveProducer. Its one command opens the dialog for adding a new top-level producer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

using GalreTo.Runtime.Utilities;
using GalreTo.Model;

using GalreTo.Modeler.Package.Design;

using GalreTo.Modeler.Package.Resources;

namespace GalreTo.Modeler.Package
{
    [ComVisible(true)]
    [Guid("00000005-0010-0000-0000-000000c0def1")]
    public class CfxProducersNode : CfxNode
    {
        public CfxProducersNode(CfxProjectNode project)
            : base(project, Strings.Producers, null)
        {
        }

        public override void F1Help()
        {
            ProjectNode.NavigateHelp("Producers_Section.html");
        }

        /// <summary>
        /// Returning true marks this node as a special file for project notifications.
        /// </summary>
        public override bool IsNotifySpecialFile
        {
            get { return true; }
        }

        /// <summary>
        /// -100 places this folder ahead of sibling nodes with larger sort orders.
        /// </summary>
        public override int SortOrder
        {
            get
            {
                return -100;
            }
        }

        public override bool CanRename(bool allowUi)
        {
            return false;
        }

        /// <summary>
        /// Reported to Visual Studio as a virtual folder, with no file on disk behind it.
        /// </summary>
        public override Guid ItemTypeGuid
        {
            get { return VSConstants.GUID_ItemType_VirtualFolder; }
        }

        public override Guid MenuCommandSet
        {
            get { return Constants.GuidPackageCmdSet; }
        }

        public override int MenuCommandId
        {
            get { return 261; }
        }

        public override int ImageIndex
        {
            get { return 86; }
        }

        public override int OpenImageIndex
        {
            get { return 2; }
        }

        public override bool CanDelete(bool allowUi)
        {
            return false;
        }

        /// <summary>
        /// Uses the producer's Name first. With no name, it uses TypeName when Type is not loaded,
        /// or the type's display name when it is. "Unnamed" is the last fallback, and the result is
        /// made unique among this folder's children.
        /// </summary>
        internal static string GetProducerName(CfxProjectNode projectNode, Producer producer)
        {
            string name = producer.Name;
            if (string.IsNullOrEmpty(name))
            {
                if (producer.Type == null)
                {
                    name = producer.TypeName;
                }
                else
                {
                    name = AssemblyUtilities.GetDisplayName((object)producer.Type, (string)null);
                }
            }
            if (string.IsNullOrEmpty(name))
            {
                name = "Unnamed";
            }
            name = projectNode.ProducersNode.ChildNodes.GetUniqueName(name);
            return name;
        }

        /// <summary>
        /// Iterates over a copy because Remove changes ChildNodes. Every child whose producer name
        /// matches is removed, so duplicate names are all removed.
        /// </summary>
        public void RemoveProducer(Producer producer)
        {
            if (producer == null)
            {
                throw new ArgumentNullException("producer");
            }

            foreach (var node in new List<CfxNode>(this.ChildNodes))
            {
                CfxProducerNode pn = node as CfxProducerNode;
                if (pn != null && pn.ModelNode.Name == producer.Name)
                {
                    pn.Remove();
                }
            }
        }

        /// <summary>
        /// Returns the node of an equivalent producer after rebuilding its sub-producer nodes, or
        /// creates a new node with one child per sub-producer. Either way the children are
        /// re-sorted afterwards.
        /// </summary>
        public virtual CfxProducerNode EnsureProducer(Producer producer)
        {
            if (producer == null)
            {
                throw new ArgumentNullException("producer");
            }

            foreach (CfxNode node in this.ChildNodes)
            {
                CfxProducerNode producerNode = node as CfxProducerNode;
                if (producerNode != null && producerNode.ModelNode != null && producerNode.ModelNode.IsEquivalent(producer))
                {
                    // Loops over a copy of SubProducers, and each one gets a new node even if a
                    // node for it already exists.
                    foreach (SubProducer subProducer in new List<SubProducer>(producer.SubProducers))
                    {
                        CfxSubProducerNode subNode = null;
                        foreach (CfxNode node2 in producerNode.ChildNodes)
                        {
                            CfxSubProducerNode subProducerNode = node2 as CfxSubProducerNode;
                            // An existing sub-node is first matched by reference to the same
                            // SubProducer object.
                            if (subProducerNode != null && subProducerNode.SubProducer != null && subProducerNode.SubProducer == subProducer)
                            {
                                subNode = subProducerNode;
                                break;
                            }
                        }

                        // If no node holds that object, the node is looked up by the name the
                        // sub-producer would be given, which covers nodes built for an earlier
                        // object with the same name.
                        if (subNode == null)
                        {
                            string key = producerNode.GetSubProducerName(subProducer);
                            subNode = producerNode.ChildNodes.GetByName(key) as CfxSubProducerNode;
                        }
                        bool selected = false;
                        if (subNode != null)
                        {
                            // Reads the bit with value 2 of the old node's State before removing
                            // it; when it is set, the new node is selected, so replacing the node
                            // keeps the user's selection.
                            selected = ((int)subNode.State & 2) == 2;
                            subNode.BaseRemove();
                        }

                        subNode = new CfxSubProducerNode(producerNode, subProducer);
                        producerNode.ChildNodes.Add(subNode);
                        if (selected)
                        {
                            subNode.Select();
                        }
                    }
                    this.ChildNodes.Sort();

                    return producerNode;
                }
            }

            // No equivalent producer node exists, so a new one is added before its sub-producer
            // nodes are created under it.
            CfxProducerNode producerNode2 = new CfxProducerNode(this, producer);
            this.ChildNodes.Add(producerNode2);

            foreach (SubProducer subProducer in producer.SubProducers)
            {
                producerNode2.GetSubProducerName(subProducer);
                CfxSubProducerNode subNode = new CfxSubProducerNode(producerNode2, subProducer);
                producerNode2.ChildNodes.Add(subNode);
            }
            this.ChildNodes.Sort();

            return producerNode2;
        }

        public override int ExecuteNodeCommand(Guid commandSet, uint cmdId, uint options)
        {
            if (commandSet == Constants.GuidPackageCmdSet)
            {
                switch (cmdId)
                {
                    // Adds a top-level producer; the null argument means there is no parent
                    // producer.
                    case PkgCmdIDList.cmdidAddNewProducerFromModel:
                        NewProducer.AddNewProducer(this.ProjectNode, (Producer)null);
                        return VSConstants.S_OK;
                }
            }
            return base.ExecuteNodeCommand(commandSet, cmdId, options);
        }
    }
}
