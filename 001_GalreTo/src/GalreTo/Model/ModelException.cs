/*
 * An internal exception for model errors, built from a message alone or with node information.
 */
namespace GalreTo.Model
{
    internal class ModelException : GalreTo.Model.Common.CodeFluentException
    {
        public ModelException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Passes the node information to the base exception along with the message.
        /// </summary>
        public ModelException(GalreTo.Model.Common.INodeInfo nodeInfo, string message)
            : base(nodeInfo, message)
        {
        }
    }
}
