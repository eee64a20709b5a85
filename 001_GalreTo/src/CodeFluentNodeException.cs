/*
 * Exception whose constructors pass a message, and optionally an INodeInfo node, to
 * CodeFluentException.
 */
using GalreTo.Model.Common;

internal class CodeFluentNodeException : CodeFluentException
{
	public CodeFluentNodeException(string message) : base(message)
    {
    }

	public CodeFluentNodeException(INodeInfo node, string message) : base(node, message)
    {
    }
}
