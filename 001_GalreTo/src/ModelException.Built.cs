/*
 * Internal exception type whose two constructors just hand a message, and optionally an INodeInfo
 * node, to CodeFluentException.
 */
using GalreTo.Model.Common;


using System.Diagnostics.CodeAnalysis;



/// <summary>
/// Suppressed because the class omits the parameterless and inner-exception constructors the rule
/// expects.
/// </summary>
[SuppressMessage("Microsoft.Design", "CA1032:ImplementStandardExceptionConstructors")]
internal class ModelException : CodeFluentException
{

    // Methods

    public ModelException(string message) : base(message)
    {
    }

    public ModelException(INodeInfo node, string message) : base(node, message)
    {
    }

}
