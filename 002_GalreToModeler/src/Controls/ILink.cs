/*
 * Contract for a drawn connection between two bound nodes. Each end names its node, the dock side
 * it attaches to, a ratio, and a label text and colour. Points holds the drawn path, and
 * Invalidate, BringToFront and Visibility control how the link is shown.
 */
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;

namespace GalreTo.Modeler.Controls
{
    public interface ILink
    {
        // left
        IBoundNode LeftNode { get; }        
        Dock LeftDock { get; }
        double LeftRatio { get; }
        string LeftText { get; }
        Color LeftColor { get; }

        // right
        IBoundNode RightNode { get; }
        Dock RightDock { get; }
        double RightRatio { get; }
        string RightText { get; }
        Color RightColor { get; }

        void Invalidate();
        void BringToFront();
        PointCollection Points { get; }

        Visibility Visibility { get; set; }
    }
}
