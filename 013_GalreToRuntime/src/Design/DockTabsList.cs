/*
 * Lays out, paints and hit-tests a horizontal strip of tabs, one per item of the owning
 * DockWindow, and starts a drag of the selected item when the mouse moves away from a left press.
 * ComputeLayout writes each item's x, width, text size and reduced flag onto the item itself.
 * GetItemBounds, GetItemAt and OnPaint only read those fields, so they reflect the last layout
 * pass. A drag runs across three handlers: OnMouseDown records the press point, OnMouseMove
 * creates the drop form and captures the mouse once the pointer leaves a small square around it,
 * and OnMouseUp hands the release point to the drop form and releases capture.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace GalreTo.Runtime.Design
{
    /// <summary>
    /// Represents a tabs list control of a <see cref="DockWindow"/>.
    /// </summary>
    public class DockTabsList : Control
    {
        /// <summary>
        /// Orders items by descending _dockedWidth, because y is compared to x; ComputeLayout
        /// relies on the widest tabs coming first.
        /// </summary>
        class DockItemComparer : IComparer<DockItem>
        {
            #region IComparer<DockItem> Members

            int IComparer<DockItem>.Compare(DockItem x, DockItem y)
            {
                return y._dockedWidth.CompareTo(x._dockedWidth);
            }

            #endregion
        }

        /// <summary>
        /// Constant providing the tabs list round rectangle size.
        /// </summary>
        public const int Radius = 4;

        /// <summary>
        /// Non-null only while a drag is in progress: set in OnMouseMove and cleared in OnMouseUp.
        /// </summary>
        private DockDropForm _dropForm;
        /// <summary>
        /// Point of the last left press that has not yet turned into a drag; Point.Empty means no
        /// press is pending.
        /// </summary>
        private Point _tentativeCapture = Point.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="DockTabsList"/> class.
        /// </summary>
        /// <param name="window">The window.</param>
        public DockTabsList(DockWindow window)
        {
            if (window == null)
            {
                throw new ArgumentNullException("window");
            }

            Window = window;

            Dock = DockStyle.Fill;
            Margin = new Padding(0);

            // ResizeRedraw is needed because tab shapes and text positions depend on Height.
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.UserPaint, true);
        }

        /// <summary>
        /// Gets the tabs list window.
        /// </summary>
        /// <value>The tabs list window.</value>
        public DockWindow Window
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the <see cref="DockItem"/> at the specified x and y coordinates.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <returns>The <see cref="DockItem"/>.</returns>
        public DockItem GetItemAt(int x, int y)
        {
            // The first item in collection order whose bounds contain the point wins; the method
            // returns null for an empty collection or a point outside every tab.
            foreach (DockItem item in Window.Items)
            {
                if (GetItemBounds(item).Contains(x, y))
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the bounds of the specified <see cref="DockItem"/>.
        /// </summary>
        /// <param name="item">The <see cref="DockItem"/>.</param>
        /// <returns>The bounds of the specified <see cref="DockItem"/>.</returns>
        public Rectangle GetItemBounds(DockItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            // Only items of this strip's own window have layout fields computed for it.
            if (!Window.Items.Contains(item))
            {
                throw new ArgumentException(null, "item");
            }

            // For example, _dockedX 40, _dockedWidth 60 and Height 20 give Rectangle(40, 0, 59,
            // 19).
            return new Rectangle(item._dockedX, 0, item._dockedWidth - 1, Height - 1);
        }

        /// <summary>
        /// Raises the <see cref="E:MouseDown"/> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.Windows.Forms.MouseEventArgs"/> that contains the event data.</param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            // The loop only sets Selected to true on the item under the pointer; it never clears
            // any item itself.
            if (e.Button == MouseButtons.Left)
            {
                foreach (DockItem item in Window.Items)
                {
                    if (GetItemBounds(item).Contains(e.Location))
                    {
                        item.Selected = true;
                    }
                }

                // The point is recorded even outside any tab, so a drag can begin anywhere in the
                // strip.
                _tentativeCapture = e.Location;
            }
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Control.MouseUp"/> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.Windows.Forms.MouseEventArgs"/> that contains the event data.</param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            // Clearing the point ends a press that never became a drag, so a later move cannot
            // start one.
            _tentativeCapture = Point.Empty;

            if (Capture)
            {
                Capture = false;
                Invalidate();

                if (_dropForm != null)
                {
                    // The drop form receives the release point and the item being dragged, and the
                    // reference is then dropped so the next drag creates a new form.
                    _dropForm.HandleMouseUp(this, e.Location, null, Window.SelectedItem);
                    _dropForm = null;
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="E:MouseMove"/> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.Windows.Forms.MouseEventArgs"/> that contains the event data.</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // A zero-size rectangle inflated by Radius is an 8-pixel square around the press. For
            // a press at (10, 5) it is Rectangle(6, 1, 8, 8), and a move to (14, 5) already falls
            // outside it, because Contains excludes x = 14.
            Rectangle bounds = new Rectangle(_tentativeCapture, new Size());
            bounds.Inflate(Radius, Radius);

            if (!_tentativeCapture.IsEmpty && !bounds.Contains(e.Location))
            {
                _tentativeCapture = Point.Empty;

                // Adding Window.Height - Height shifts the point from strip coordinates to window
                // coordinates, which holds when the strip fills the bottom of the window.
                _dropForm = Window.Panel.CreateDropForm(new Point(e.Location.X, e.Location.Y + (Window.Height - Height)));
                _dropForm.Show();
                _dropForm.Location = Window.Panel.PointToScreen(Point.Empty);

                if (Window.SelectedItem != null)
                {
                    // Giving the item the window's current size means it has a usable size if it
                    // is later floated.
                    if (Window.SelectedItem.FloatBounds.IsEmpty)
                    {
                        Window.SelectedItem.FloatBounds = new Rectangle(new Point(), Window.Size);
                    }
                }

                // Capture keeps mouse events, including the final mouse-up, coming here after the
                // pointer leaves the strip.
                Capture = true;
            }

            if (Capture && _dropForm != null)
            {
                _dropForm.HandleMouseMove(this, e.Location, Window, Window.Owner as DockFloatWindow, Window.Size);
            }
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Control.Paint"/> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.Windows.Forms.PaintEventArgs"/> that contains the event data.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // The selected tab is filled with the child panel's colour so it appears joined to the
            // content above it.
            using (SolidBrush brush = new SolidBrush(Window.ChildPanel.BackColor))
            {
                foreach (DockItem item in Window.Items)
                {
                    int x = item._dockedX;

                    if (item.Selected)
                    {
                        // Starting at -Radius and adding Radius to the height pushes the top
                        // rounded corners above the control, so only the bottom corners show.
                        RibbonUtilities.FillRoundedRectangle(e.Graphics, new Rectangle(x, 0 - Radius, item._dockedWidth - 1, Height - 1 + Radius), brush, Radius, Window.Panel.WindowBorderPen);
                    }

                    x += Window.Panel.TabsListPadding.Left;

                    if (item.Image != null)
                    {
                        e.Graphics.DrawImage(item.Image, x, (Height - item.Image.Height) / 2);
                        x += item.Image.Width + Window.Panel.TabsListPadding.Left;
                    }

                    if (item.Title != null)
                    {
                        // Reduced items lose the right padding from their text width, so the text
                        // is cut with an ellipsis before reaching the tab edge.
                        Rectangle rectangle = new Rectangle(x, (Height - item._textHeight) / 2, item._reduced ? item._textWidth - Window.Panel.TabsListPadding.Right : item._textWidth, item._textHeight);
                        TextRenderer.DrawText(e.Graphics, item.Title, this.Font, rectangle, ForeColor, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPadding);
                    }
                }
            }
        }

        /// <summary>
        /// Raises the Layout event.
        /// </summary>
        /// <param name="levent">A <see cref="T:System.Windows.Forms.LayoutEventArgs"/> that contains the event data.</param>
        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);

            ComputeLayout();
        }

        /// <summary>
        /// Adjusts the items layout.
        /// </summary>
        protected virtual void ComputeLayout()
        {
            // Without a Panel there is no padding to measure with, so the previous layout fields
            // are kept.
            if (Window.Panel == null)
            {
                return;
            }

            int width = 0;
            int w;
            foreach (DockItem item in Window.Items)
            {
                item._dockedX = width;
                item._reduced = false;

                // Natural width is horizontal padding, plus the image and another left padding,
                // plus the measured title. With padding 4/4, a 16-pixel image and 50-pixel text
                // this gives 8 + 16 + 4 + 50 = 78.
                w = Window.Panel.TabsListPadding.Horizontal;

                if (item.Image != null)
                {
                    w += item.Image.Width + Window.Panel.TabsListPadding.Left;
                }

                if (item.Title != null)
                {
                    Size size = TextRenderer.MeasureText(item.Title, Font, new Size(int.MaxValue, int.MaxValue), TextFormatFlags.EndEllipsis | TextFormatFlags.NoPadding);
                    w += size.Width;
                    item._textHeight = size.Height;
                    item._textWidth = size.Width;
                }

                item._dockedWidth = w;
                width += w;
            }

            // sub is the overflow past the control width; tabs that fit keep their natural widths.
            int sub = width - Width;
            if (sub <= 0)
            {
                return;
            }

            do
            {
                // The list is sorted again on each pass because the previous pass changed the
                // widths.
                List<DockItem> lst = new List<DockItem>(Window.Items);
                lst.Sort(new DockItemComparer());

                // lstMax collects every tab tied for the widest width; max2 is the next smaller
                // width, or 0 when all are equal.
                int max = lst[0]._dockedWidth;
                int max2 = 0;
                int pos;
                List<DockItem> lstMax = new List<DockItem>();
                lstMax.Add(lst[0]);

                for (pos = 1; pos < lst.Count; pos++)
                {
                    if (lst[pos]._dockedWidth < max)
                    {
                        max2 = lst[pos]._dockedWidth;
                        break;
                    }

                    lstMax.Add(lst[pos]);
                }

                // max3 is the total shrink that brings all widest tabs down to max2.
                int max3 = lstMax.Count * (max - max2);
                // The added 1 guarantees progress when the quotient is 0. For widths 100, 100, 60
                // in a 200-wide strip: sub = 60, max3 = 80 and sub2 = 1 + 60 / 2 = 31. Both wide
                // tabs become 69, sub becomes -2 and the loop ends with a total of 198.
                int sub2 = 1 + (Math.Min(sub, max3) / lstMax.Count);
                int x = 0;

                // Positions are rebuilt in the original item order after the widths shrink.
                foreach (DockItem item in Window.Items)
                {
                    item._dockedX = x;

                    if (lstMax.IndexOf(item) >= 0)
                    {
                        item._dockedWidth -= sub2;
                        item._textWidth -= sub2;
                        item._reduced = true;
                        sub -= sub2;
                    }

                    x += item._dockedWidth;
                }
            } while (sub > 0);
        }
    }
}
