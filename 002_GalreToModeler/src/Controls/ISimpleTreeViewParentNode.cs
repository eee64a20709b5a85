/*
 * Contract for a tree node that has bounds, a parent of the same type and a collection of child
 * nodes.
 */
using System.Windows;

namespace GalreTo.Modeler.Controls
{
    public interface ISimpleTreeViewParentNode
    {
        Rect Bounds { get; }
        ISimpleTreeViewParentNode ParentNode { get; }
        SimpleTreeViewNodeCollection ChildNodes { get; }
    }
}
