using System;

namespace GalreTo.Model.Design
{
    /// <summary>
    /// Arguments used when a node instance is created.
    /// </summary>
    public class NodeCreateInstanceEventArgs : EventArgs
    {
        /// <summary>
        /// Fields are set once by the constructor; only Instance can change afterwards.
        /// </summary>
        private Type m_nodeType;
        private Type[] m_argTypes;
        /// <summary>
        /// Args is expected to line up with ArgTypes by position; nothing here checks lengths or
        /// nulls.
        /// </summary>
        private object[] m_args;
        private object m_instance;

        /// <summary>
        /// Create a new instance of <see cref="NodeCreateInstanceEventArgs"/>.
        /// </summary>
        /// <param name="nodeType">The node type.</param>
        /// <param name="argTypes">Argument types.</param>
        /// <param name="args">Arguments for constructor.</param>
        public NodeCreateInstanceEventArgs(Type nodeType, Type[] argTypes, object[] args)
        {
            // Arrays are stored as passed, not copied, so later changes by the caller are visible
            // here.
            NodeType = nodeType;
            ArgTypes = argTypes;
            Args = args;
        }

        /// <summary>
        /// Gets the type of the node.
        /// </summary>
        /// <value>The type of the node.</value>
        public Type NodeType
        {
            get { return m_nodeType; }
            private set { m_nodeType = value; }
        }

        /// <summary>
        /// Gets the types of the arguments.
        /// </summary>
        /// <value>The types of the arguments.</value>
        public Type[] ArgTypes
        {
            get { return m_argTypes; }
            private set { m_argTypes = value; }
        }

        /// <summary>
        /// Gets the arguments.
        /// </summary>
        /// <value>The arguments.</value>
        public object[] Args
        {
            get { return m_args; }
            private set { m_args = value; }
        }

        /// <summary>
        /// Gets or sets the instance.
        /// </summary>
        /// <value>The instance.</value>
        public object Instance
        {
            // Settable so a handler can supply the created node; it stays null until someone
            // assigns it.
            get { return m_instance; }
            set { m_instance = value; }
        }
    }
}
