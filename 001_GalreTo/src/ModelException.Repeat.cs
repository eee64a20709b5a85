/*
 * Exception type that forwards its message, and optionally an INodeInfo node, to
 * CodeFluentException's constructors.
 */
using GalreTo.Model.Common;

internal class ModelException : CodeFluentException
{
	public ModelException(string message)
        : base(message)
	{
	}

    public ModelException(INodeInfo node, string message)
        : base(node, message)
    {
    }
}
