namespace GalreTo.Modeler.Design
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Provides data for a <see cref="TreeViewList"/> event.
    /// </summary>
    public class TreeViewListNodeEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TreeViewListNodeEventArgs"/> class.
        /// </summary>
        /// <param name="node">The <see cref="TreeViewListNode"/> associated with this event.</param>
        public TreeViewListNodeEventArgs(ITreeViewListNode node)
            : this(node, TreeViewAction.Unknown, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TreeViewListNodeEventArgs"/> class.
        /// </summary>
        /// <param name="node">The <see cref="TreeViewListNode"/> associated with this event.</param>
        /// <param name="action">One of the <see cref="TreeViewAction"/> values indicating how the 
        /// mouse event occurred.</param>
        /// <param name="mouseEvent">A <see cref="MouseEventArgs"/> containing information about the mouse event.</param>
        public TreeViewListNodeEventArgs(ITreeViewListNode node, TreeViewAction action, MouseEventArgs mouseEvent)
        {
            // Only node is required. Action may be Unknown and mouseEvent may be null.
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            this.Node = node;
            this.Action = action;
            this.MouseEvent = mouseEvent;
        }

        /// <summary>
        /// Unknown when the one-argument constructor was used.
        /// </summary>
        public TreeViewAction Action { get; private set; }

        /// <summary>
        /// Always null with the one-argument constructor. Handlers must not assume a mouse event is
        /// present.
        /// </summary>
        public MouseEventArgs MouseEvent { get; private set; }

        /// <summary>
        /// Gets the <see cref="TreeViewListNode"/> associated with the event.
        /// </summary>
        public ITreeViewListNode Node { get; private set; }
    }
}
