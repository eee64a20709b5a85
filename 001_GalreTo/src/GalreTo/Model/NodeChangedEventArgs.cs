namespace GalreTo.Model
{
    using System;

    /// <summary>
    /// NodeChangedEventArgs.
    /// </summary>
    public class NodeChangedEventArgs : EventArgs
    {
        private Node _node;
        private Node _addedChildNode;
        private Node _removedChildNode;

        /// <summary>
        /// Initializes a new instance of the <see cref="NodeChangedEventArgs"/> class.
        /// </summary>
        /// <param name="node">The node.</param>
        public NodeChangedEventArgs(Node node)
            : this(node, null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NodeChangedEventArgs"/> class.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="addedChildNode">The added child node.</param>
        /// <param name="removedChildNode">The removed child node.</param>
        public NodeChangedEventArgs(Node node, Node addedChildNode, Node removedChildNode)
        {
            // Only the changed node is required. Either child argument may be null, and both are
            // null when the first constructor is used.
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            Node = node;
            AddedChildNode = addedChildNode;
            RemovedChildNode = removedChildNode;
        }

        /// <summary>
        /// Gets the <see cref="Node"/> that had a child node added or removed.
        /// </summary>
        public Node Node
        {
            get { return _node; }
            private set { _node = value; }
        }

        /// <summary>
        /// Gets the added child <see cref="Node"/>.
        /// </summary>
        public Node AddedChildNode
        {
            get { return _addedChildNode; }
            private set { _addedChildNode = value; }
        }

        /// <summary>
        /// Gets the removed child <see cref="Node"/>.
        /// </summary>
        public Node RemovedChildNode
        {
            get { return _removedChildNode; }
            private set { _removedChildNode = value; }
        }
    }
}
