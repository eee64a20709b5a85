/*
 * Saves and restores which nodes of a project tree are expanded, keyed by each node's Url.
 * GetNodesStates walks the tree depth first into a flat list, and SetNodesStates replays that
 * list, expanding or collapsing each node it can still find.
 */
using System;
using System.Collections.Generic;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Modeler.Package.Utilities
{
    public class NodeState
    {
        public string Url;
        public bool IsExpanded;

        /// <summary>
        /// Private, so instances come only from GetNodesStates.
        /// </summary>
        private NodeState()
        { }

        public static IList<NodeState> GetNodesStates(CfxNode node)
        {
            if (node == null)
                throw new ArgumentNullException("node");

            List<NodeState> states = new List<NodeState>();
            NodeState.GetNodesStates(node, states);
            return states;
        }

        /// <summary>
        /// Each child's descendants are recorded before the child itself, and the starting node is
        /// never recorded. Example: a root whose child A holds B yields [B, A].
        /// </summary>
        private static void GetNodesStates(CfxNode node, IList<NodeState> states)
        {
            foreach (CfxNode child in node.ChildNodes)
            {
                NodeState.GetNodesStates(child, states);

                NodeState state = new NodeState();
                state.Url = child.Url;
                state.IsExpanded = child.IsExpanded;

                states.Add(state);
            }
        }

        public static void SetNodesStates(CfxProjectNode projectNode, IList<NodeState> states)
        {
            if (projectNode == null)
                throw new ArgumentNullException("projectNode");

            if (states == null)
                throw new ArgumentNullException("states");

            foreach (NodeState state in states)
            {
                CfxNode node = projectNode.GetNode(state.Url);

                // A Url that no longer resolves to a node is skipped silently.
                if (node == null)
                    continue;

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
