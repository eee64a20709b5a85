using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace GalreTo.Modeler.Design
{
    /// <summary>
    /// Defines additional event arguments passed to <see cref="TreeView.BeforeCollapse">BeforeCollapse</see>, <see cref="TreeView.BeforeExpand">BeforeExpand</see>, <see cref="TreeView.BeforeLabelEdit">BeforeLabelEdit</see>, and <see cref="TreeView.BeforeSelect">BeforeSelect</see> event handlers. This class cannot be inherited.
    /// </summary>
    /// <remarks>Use <see cref="Node"/> property to get node on which event is triggered. Use <see cref="MouseEvent"/> property to get mouse information if this information is relevant for event. E.g. <see cref="MouseEvent"/> is relevatn for <see cref="TreeView.BeforeSelect"/> event if user has selected node with mouse.</remarks>
    public class TreeViewListNodeCancelEventArgs : CancelEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:System.Windows.Forms.TreeViewCancelEventArgs"/> class.
        /// </summary>
        /// <param name="node">The <see cref="T:System.Windows.Forms.TreeNode"/> that the event occurs on.</param>
        public TreeViewListNodeCancelEventArgs(ITreeViewListNode node)
            : this(node, TreeViewAction.Unknown, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:System.Windows.Forms.TreeViewCancelEventArgs"/> class.
        /// </summary>
        /// <param name="node">The <see cref="T:System.Windows.Forms.TreeNode"/> that the event occurs on.</param>
        /// <param name="action">One of the <see cref="T:System.Windows.Forms.TreeViewAction"/> values indicating the action that caused the event.</param>
        /// <param name="mouseEvent">A reference to event parameters for mouse event if triggered initiated by mouse action.</param>
        public TreeViewListNodeCancelEventArgs(ITreeViewListNode node, TreeViewAction action, MouseEventArgs mouseEvent)
            : base()
        {
            // Node is required. Action defaults to Unknown, and MouseEvent stays null unless the
            // mouse triggered the event.
            if (node == null)
                throw new ArgumentNullException("node");

            Node = node;
            Action = action;
            MouseEvent = mouseEvent;
        }

        /// <summary>
        /// Gets the <see cref="T:System.Windows.Forms.TreeViewAction"/>.
        /// </summary>
        /// <value>One of the <see cref="TreeViewAction"/> values indicating the action that caused the event. The default value is <see cref="System.Windows.Forms.TreeViewAction.Unknown" />.</value>
        public TreeViewAction Action
        {
            get; private set;
        }

        /// <summary>
        /// Gets information related to event if event was initiated by mouse action.
        /// </summary>
        /// <value>A reference to event parameters for mouse event if triggered initiated by mouse action.</value>
        public MouseEventArgs MouseEvent
        {
            get; private set;
        }

        /// <summary>
        /// Gets the tree node in the tree view control on which the cancel event is occurring.
        /// </summary>
        /// <value>The <see cref="T:System.Windows.Forms.TreeNode"/> in the tree view control on which to the cancel is occurring.</value>
        public ITreeViewListNode Node
        {
            get;
            private set;
        }
    }
}
