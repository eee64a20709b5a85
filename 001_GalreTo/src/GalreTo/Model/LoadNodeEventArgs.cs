using System;
using System.ComponentModel;
using System.Reflection;
using System.Xml;
using SytaRa.License;

namespace GalreTo.Model
{
    /// <summary>
    /// Event arguments for the <see cref="Project.LoadNode"/> event.
    /// </summary>
    public class LoadNodeEventArgs : CancelEventArgs
    {
        /// <summary>
        /// The element and parent are checked for null in the constructor, so these properties are
        /// never null.
        /// </summary>
        private XmlElement element;
        private Node parent;
        private NodeType nodeType;

        /// <summary>
        /// Inits this instance of the <see cref="LoadNodeEventArgs"/> class.
        /// </summary>
        /// <param name="element">Xml element.</param>
        /// <param name="parent">The parent node.</param>
        /// <param name="nodeType">The node type.</param>
        public LoadNodeEventArgs(XmlElement element, Node parent, NodeType nodeType)
        {
            // The element and parent must both be present; the node type is an enum and is not
            // validated.
            if (element == null)
            {
                throw new ArgumentNullException(Handler.GetValue<string>(961, Assembly.GetExecutingAssembly()));
            }
            if (parent == null)
            {
                throw new ArgumentNullException(Handler.GetValue<string>(1867, Assembly.GetExecutingAssembly()));
            }
            this.element = element;
            this.parent = parent;
            this.nodeType = nodeType;
        }

        /// <summary>
        /// Gets this node parent.
        /// </summary>
        public Node Parent
        {
            get
            {
                return this.parent;
            }
        }

        /// <summary>
        /// Gets the node type.
        /// </summary>
        public NodeType NodeType
        {
            get
            {
                return this.nodeType;
            }
        }

        /// <summary>
        /// Gets the xml element.
        /// </summary>
        public XmlElement Element
        {
            get
            {
                return this.element;
            }
        }
    }
}
