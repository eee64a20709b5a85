/*
 * Fills a DockWindow's content area, pads its children by the border width, and paints a border
 * around them. In OnPaint the bottom edge is overdrawn in the back color under the selected tab,
 * whose position is converted from the tab list through screen coordinates. No gap is drawn when
 * there is no selected item or when the tab list is hidden for a single item.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace GalreTo.Runtime.Design
{
    /// <summary>Represents a panel which displays the selected item in DockWindow</summary>
    public class DockChildPanel : Panel
    {
        /// <summary>
        /// Throws on a null window because OnPaint reads it on every paint.
        /// </summary>
        public DockChildPanel(DockWindow window)
        {
            if (window == null)
            {
                throw new ArgumentNullException("window");
            }

            Window = window;

            Dock = DockStyle.Fill;
            BorderStyle = BorderStyle.None;
            Margin = new Padding(0);

            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.UserPaint, true);
        }

        private int _borderSize = 1;

        /// <summary>Size of border line</summary>
        public int BorderSize
        {
            get
            {
                return _borderSize;
            }
            set
            {
                // Repaints only when the width actually changes.
                if (_borderSize == value)
                {
                    return;
                }

                _borderSize = value;
                Invalidate();
            }
        }

        /// <summary>Adds padding according to BorderSize</summary>
        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            // Padding follows BorderSize only when a child is added; a later BorderSize change
            // does not update it.
            Padding = new Padding(BorderSize);
        }
        /// <summary>Get the DockWindow which owns this panel</summary>
        public DockWindow Window
        {
            get;
            private set;
        }
        // draws a border around Window
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // The border pen comes from the window's dock panel, so nothing is drawn until the
            // window has one.
            if (Window.Panel == null)
            {
                return;
            }

            // Subtracting BorderSize keeps the right and bottom lines inside the client area; with
            // a width of 1 the rectangle runs from 0 to Width - 1.
            e.Graphics.DrawRectangle(Window.Panel.WindowBorderPen, 0, 0, Width - BorderSize, Height - BorderSize);

            // if only one item, and is inside a DockFloatWindow or the window has HideTabsListIfOnlyOneItem == true, hide the tab list
            bool hideTabs = Window.Owner is DockFloatWindow && Window.Items.Count == 1
                            || Window.HideTabsListIfOnlyOneItem && Window.Items.Count == 1;
            if (Window.SelectedItem != null && !hideTabs)
            {
                Rectangle selectedTabArea = Window.TabsList.GetItemBounds(Window.SelectedItem);
                // Tab bounds are in the tab list's coordinates, so they are mapped to screen and
                // back into this panel.
                Point point = PointToClient(Window.TabsList.PointToScreen(selectedTabArea.Location));

                using (Pen pen = new Pen(BackColor, BorderSize))
                {
                    int y = Height - 1;
                    // The gap leaves one pixel at each end of the tab uncovered.
                    e.Graphics.DrawLine(pen, point.X + 1, y, point.X + selectedTabArea.Width - 1, y);
                }
            }

        }

    }
}
