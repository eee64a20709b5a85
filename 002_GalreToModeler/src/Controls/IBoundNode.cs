/*
 * Contract for a graph node: its bounding rectangle and the links attached to it.
 */
using System.Windows;

namespace GalreTo.Modeler.Controls
{
    public interface IBoundNode
    {        
        System.Windows.Rect Bounds { get; }
        void AddLink(ILink link);
    }
}
