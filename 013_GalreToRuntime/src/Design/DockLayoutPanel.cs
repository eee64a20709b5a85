using System.Windows.Forms;

namespace GalreTo.Runtime.Design
{
    /// <summary>
    /// Represents a panel that can host <see cref="DockItem"/> icon docked anywhere in a <see cref="DockPanel"/>.
    /// </summary>
    public class DockLayoutPanel : TableLayoutPanel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DockLayoutPanel"/> class.
        /// </summary>
        public DockLayoutPanel()
        {
            // Painting everything in WM_PAINT, with double buffering and user painting, keeps
            // redraws of docked content from flickering.
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.UserPaint, true);
        }
    }
}
