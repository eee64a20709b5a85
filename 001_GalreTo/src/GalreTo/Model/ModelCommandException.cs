/*
 * Internal exception for model command errors, raised with a message alone or with node
 * information that is forwarded to the base exception.
 */
using GalreTo.Model.Common;

#pragma warning disable 1591

namespace GalreTo.Model
{
    internal class ModelCommandException : CodeFluentException
    {
        public ModelCommandException(string message)
            : base(message)
        {
        }

        public ModelCommandException(INodeInfo nodeInfo, string message)
            : base(nodeInfo, message)
        {
        }
    }
}
