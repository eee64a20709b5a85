/*
 * Draws the row of tabs for items that are auto-hidden on one edge of a DockPanel, and turns a
 * click on a tab into a call that slides that item out. Windows and Items are recomputed on every
 * enumeration from the panel's current windows, so they follow mode and position changes without
 * any cached list. OnLayout measures each item and stores a rectangle in item._autoHideBounds.
 * OnPaint draws from those stored rectangles and OnMouseClick hit-tests against them, so both rely
 * on a layout pass having run since the last change.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

namespace GalreTo.Runtime.Design
{
    public class DockAutoHidePanel : Control
    {
        /// <summary>
        /// Used to measure and draw titles on Left and Right strips, so the text runs along the
        /// strip.
        /// </summary>
        private readonly StringFormat _vertical;
        private readonly StringFormat _horizontal;

        /// <summary>
        /// Throws on a null panel. The strip takes the panel's back color and fills its host. With
        /// user painting and double buffering on, OnPaint draws the whole surface.
        /// </summary>
        public DockAutoHidePanel(DockPanel panel, DockWindowPosition position)
        {
            if (panel == null)
            {
                throw new ArgumentNullException("panel");
            }
            BackColor = panel.BackColor;
            Panel = panel;
            Position = position;
            Dock = DockStyle.Fill;
            Padding = new Padding(0);
            Margin = new Padding(0);
            _vertical = (StringFormat)StringFormat.GenericDefault.Clone();
            _vertical.FormatFlags = StringFormatFlags.DirectionVertical;
            _horizontal = (StringFormat)StringFormat.GenericDefault.Clone();
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.UserPaint, true);
        }

        /// <summary>
        /// Keeps only windows whose mode is AutoHide and whose Position matches this strip's edge.
        /// </summary>
        public IEnumerable<DockWindow> Windows
        {
            get
            {
                foreach (DockWindow window in Panel.Windows)
                {
                    if (window.Mode == DockWindowMode.AutoHide && window.Position == Position)
                    {
                        yield return window;
                    }
                }
            }
        }

        /// <summary>
        /// Only Top and Bottom count as horizontal. Left, Right and any other position make the
        /// strip vertical.
        /// </summary>
        public bool Horizontal
        {
            get { return Position == DockWindowPosition.Top || Position == DockWindowPosition.Bottom; }
        }

        public bool Vertical
        {
            get { return !Horizontal; }
        }

        public DockPanel Panel { get; private set; }

        public DockWindowPosition Position { get; private set; }

        /// <summary>
        /// Returns the rectangle stored by the last layout pass. It throws ArgumentException when
        /// the item's window is not auto-hidden on this strip's edge.
        /// </summary>
        public Rectangle GetItemBounds(DockItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            if (item.Window.Mode != DockWindowMode.AutoHide || item.Window.Position != Position)
            {
                throw new ArgumentException(null, "item");
            }

            return item._autoHideBounds;
        }

        public IEnumerable<DockItem> Items
        {
            get
            {
                foreach (DockWindow window in Windows)
                {
                    foreach (DockItem item in window.Items)
                    {
                        yield return item;
                    }
                }
            }
        }

        /// <summary>
        /// Tests every item against the click point. The loop keeps going after a hit, so each tab
        /// whose bounds contain the point gets its own Show call.
        /// </summary>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);

            foreach (DockItem item in Items)
            {
                if (GetItemBounds(item).Contains(e.Location))
                {
                    Panel.AutoHideWindow.Show(this, item);
                }
            }
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);

            // Running offset along the strip: X for horizontal strips, Y for vertical ones. It
            // starts 1 pixel in from the start of the strip.
            int left = 1;

            using (Graphics g = Graphics.FromHwnd(Handle))
            {
                foreach (DockWindow window in this.Windows)
                {
                    if (window.Items.Count > 0)
                    {
                        foreach (DockItem item in window.Items)
                        {

                            Rectangle bounds = new Rectangle();
                            int totalWidth = 0;
                            // pl is the padding in the strip's direction: the left padding when
                            // horizontal, the top padding when vertical.
                            int pl = Horizontal ? Panel.TabsListPadding.Left : Panel.TabsListPadding.Top; ;

                            if (item.Image != null)
                            {
                                totalWidth += item.Image.Width + pl;
                            }

                            if (!String.IsNullOrEmpty(item.Title))
                            {
                                SizeF size = g.MeasureString(item.Title, Font, int.MaxValue, Horizontal ? _horizontal : _vertical);
                                // A horizontal title adds its measured width plus padding on both
                                // sides. A vertical title adds the measured height, since vertical
                                // text extends along Y. Example: pl 4, a 16-pixel image and a
                                // 50-pixel title give 16+4+50+8 = 78.
                                totalWidth += Horizontal ? (int)size.Width + pl * 2 : (int)size.Height;
                            }

                            if (Horizontal)
                            {
                                bounds.X = left;
                                // Top starts the tab 4 pixels above the control and Bottom lets it
                                // run past the lower edge. Either way the side facing the panel's
                                // outer edge is clipped, and only the inner corners show as
                                // rounded.
                                bounds.Y = Position == DockWindowPosition.Bottom ? 1 : -4;
                                bounds.Height = Height - 2 + 4;
                                bounds.Width = totalWidth;
                            }
                            else
                            {
                                bounds.X = Position == DockWindowPosition.Right ? 1 : -4;
                                bounds.Y = left;
                                bounds.Height = totalWidth;
                                bounds.Width = Width - 2 + 4;
                            }

                            item._autoHideBounds = bounds;
                            left += totalWidth + (Horizontal ? Panel.TabsListPadding.Left : Panel.TabsListPadding.Top);
                        }
                        // Adds a gap of two paddings between groups of tabs that belong to
                        // different windows. Windows with no items add nothing.
                        left += 2 * (Horizontal ? Panel.TabsListPadding.Left : Panel.TabsListPadding.Top);
                    }
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            using (SolidBrush dockBrush = new SolidBrush(Panel.BackColor))
            {
                foreach (DockItem item in Items)
                {
                    // Items with an empty stored rectangle, such as any not yet laid out, are
                    // skipped.
                    Rectangle bounds = item._autoHideBounds;

                    if (!bounds.IsEmpty)
                    {
                        // Fills a rounded rectangle of radius 4 in the panel color and outlines it
                        // with the panel's border pen.
                        RibbonUtilities.FillRoundedRectangle(e.Graphics, bounds, dockBrush, 4, Panel.WindowBorderPen);

                        int pl = Horizontal ? Panel.TabsListPadding.Left : Panel.TabsListPadding.Top;
                        int left = pl;
                        int totalWidth = 0;

                        if (item.Image != null)
                        {
                            totalWidth += item.Image.Width;

                            if (Horizontal)
                            {
                                // For a Top strip the Y is derived from pl, which makes up for the
                                // tab starting 4 pixels above the control.
                                e.Graphics.DrawImage(item.Image, new Point(bounds.X + left, Position == DockWindowPosition.Bottom ? 3 : left - 1));
                            }
                            else
                            {
                                // DrawImage with three points maps the image's upper-left,
                                // upper-right and lower-left corners. These points rotate it 90
                                // degrees clockwise into a fixed 16-by-16 area. off 3 on the Right
                                // strip matches that strip's X of 1 instead of -4.
                                Point[] images = new Point[3];
                                int off = Position == DockWindowPosition.Right ? 3 : 0;
                                images[0] = new Point(16 + off, bounds.Y + left);
                                images[1] = new Point(16 + off, bounds.Y + 16 + left);
                                images[2] = new Point(off, bounds.Y + left);
                                e.Graphics.DrawImage(item.Image, images);
                            }
                        }

                        if (!String.IsNullOrEmpty(item.Title))
                        {
                            // The title starts at pl plus the image width, directly after the
                            // image, and is drawn with the format that matches the strip's
                            // direction.
                            e.Graphics.DrawString(
                                item.Title,
                                Font,
                                Panel.WindowCaptionText,
                                Horizontal ? new Point(bounds.X + left + totalWidth, Position == DockWindowPosition.Bottom ? 4 : left) : new Point(Position == DockWindowPosition.Right ? 3 : 0, bounds.Y + left + totalWidth), Horizontal ? _horizontal : _vertical);
                        }
                    }
                }
            }
        }
    }
}
