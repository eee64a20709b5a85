/*
 * Saves and restores the expanded or collapsed state of a project tree's nodes, keyed by each
 * node's Url.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace GalreTo.Modeler.Package.Utilities
{
    public class NodeState
    {
        public bool IsExpanded;
        public string Url;

        private NodeState()
        {
        }

        public static IList<NodeState> GetNodesStates(CfxNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            List<NodeState> states = new List<NodeState>();

            GetNodesStates(node, states);

            return states;
        }

        /// <summary>
        /// Recurses before recording, so the list is post-order and leaves only descendants, never
        /// the starting node. A tree root, A, B, where B is A's child, gives [B, A].
        /// </summary>
        private static void GetNodesStates(CfxNode node, IList<NodeState> states)
        {
            foreach (CfxNode childNode in node.ChildNodes)
            {
                GetNodesStates(childNode, states);

                NodeState state = new NodeState();
                state.Url = childNode.Url;
                state.IsExpanded = childNode.IsExpanded;

                states.Add(state);
            }
        }

        public static void SetNodesStates(CfxProjectNode projectNode, IList<NodeState> states)
        {
            if (projectNode == null)
            {
                throw new ArgumentNullException("projectNode");
            }

            if (states == null)
            {
                throw new ArgumentNullException("states");
            }

            // States are applied in list order, so descendants are expanded or collapsed before
            // their ancestors. A Url that no longer resolves to a node is skipped.
            foreach (NodeState state in states)
            {
                CfxNode node = projectNode.GetNode(state.Url);

                if (node != null)
                {
                    if (state.IsExpanded)
                    {
                        VsUtilities.ExpandItem(projectNode.Site, projectNode, node.Id);
                    }
                    else
                    {
                        VsUtilities.CollapseItem(projectNode.Site, projectNode, node.Id);
                    }
                }
            }
        }
    }
}
