namespace GalreTo.Model.Design
{
    /// <summary>
    /// Arguments used when a Node event is raised.
    /// </summary>
    public class NodeEventArgs : System.EventArgs
    {
        private Node m_node;

        /// <summary>
        /// Create a new instance of <see cref="NodeEventArgs"/>.
        /// </summary>
        /// <param name="node">The node.</param>
        public NodeEventArgs(Node node)
        {
            Node = node;
        }

        /// <summary>
        /// Gets the node.
        /// </summary>
        /// <value>The node.</value>
        public Node Node
        {
            // Public setter lets a handler replace the node carried by the event.
            get { return m_node; }
            set { m_node = value; }
        }
    }

}
