/*
 * Wraps a single BinaryExpression as a SyntaxNode and passes its display name through. The wrapped
 * node is fixed at construction because its setter is private.
 */
using System.Xml.Serialization;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Resources;
using System.Windows.Forms;
using SytaRa.License;

internal class NodeDecorator : SyntaxNode
{
	
    private BinaryExpression wrappedNode;

    internal NodeDecorator(BinaryExpression node)
        : base()
    {
        WrappedNode = node;
    }
    
    public BinaryExpression WrappedNode
    {
        get
        {
            return wrappedNode;
        }
		private set
        {
            wrappedNode = value;
        }
    }
    
    /// <summary>
    /// A null wrapped node yields an empty string rather than an exception.
    /// </summary>
    public override string DisplayName
    {
        get
        {
            if ((WrappedNode != null))
            {
                return WrappedNode.DisplayName;
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
