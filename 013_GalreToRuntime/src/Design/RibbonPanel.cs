/*
 * Represents one titled group of ribbon items and works out where those items sit inside it.
 * ComputeBounds places visible items left to right, stacking small items into columns and giving
 * every other item a full-height column. If the result is not narrower than the width it is
 * offered, it converts items to smaller modes from the right end and lays them out again, falling
 * back to a minimal view whose click opens a context menu of the visible items. Ribbon is reached
 * only through Tab, so layout and painting return early or give empty bounds until the panel's tab
 * has a ribbon. The enabled, visible and icon setters then ask that ribbon to recompute and
 * repaint.
 */
namespace GalreTo.Runtime.Design
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Windows.Forms.VisualStyles;

    public class RibbonPanel
    {
        private string _title;
        private bool _visible = true;
        private bool _enabled = true;
        private bool _highlighted;
        /// <summary>
        /// A negative value means no explicit icon, and MinimalIcon then falls back to a visible
        /// item's small icon.
        /// </summary>
        private int _minimalIconIndex = -1;
        /// <summary>
        /// Widest item per column, rebuilt by FixSmallColumnsBounds at the end of every
        /// ComputeBounds; null until the first layout.
        /// </summary>
        private int[] _columnsWidths;
        /// <summary>
        /// Created on first read of the AccessibleObject property and reused afterwards.
        /// </summary>
        private AccessibleObject _accessibleObject;

        public RibbonPanel()
            : this((string)null)
        {
        }

        public RibbonPanel(string title)
        {
            Items = new RibbonItemCollection(this);
            Title = title;
        }

        public override string ToString()
        {
            return Title;
        }

        public string Title
        {
            get
            {
                return this._title;
            }
            // Unlike the other setters, this one requests no relayout or repaint, although
            // ComputeBounds and MinimumWidth both measure the title.
            set
            {
                if (this._title == value)
                {
                    return;
                }

                this._title = value;
            }
        }

        public bool IsEnabled
        {
            get
            {
                return this._enabled;
            }
            // Setting the value it already has returns early with no layout request; otherwise the
            // whole ribbon recomputes bounds and repaints.
            set
            {
                if (this._enabled == value)
                {
                    return;
                }

                this._enabled = value;

                if (Ribbon != null)
                {
                    Ribbon.ComputeBounds();
                    Ribbon.Invalidate();
                }
            }
        }

        public bool IsVisible
        {
            get
            {
                return this._visible;
            }
            set
            {
                if (this._visible == value)
                {
                    return;
                }

                this._visible = value;

                if (Ribbon != null)
                {
                    Ribbon.ComputeBounds();
                    Ribbon.Invalidate();
                }
            }
        }

        public int MinimalIconIndex
        {
            get
            {
                return this._minimalIconIndex;
            }
            set
            {
                if (this._minimalIconIndex == value)
                {
                    return;
                }

                this._minimalIconIndex = value;

                if (Ribbon != null)
                {
                    Ribbon.ComputeBounds();
                    Ribbon.Invalidate();
                }
            }
        }

        [Browsable(false)]
        public Image MinimalIcon
        {
            get
            {
                if (Ribbon == null)
                {
                    return null;
                }

                // The explicit index is used only when it is non-negative and below the image
                // list's count. Index 5 with 3 images instead yields the first visible item that
                // has a SmallIcon, or null if none has one.
                if (MinimalIconIndex < 0 || Ribbon.ImageList == null || MinimalIconIndex >= Ribbon.ImageList.Images.Count)
                {
                    foreach (RibbonItem item in VisibleItems)
                    {
                        if (item.SmallIcon != null)
                        {
                            return item.SmallIcon;
                        }
                    }
                    return null;
                }

                return Ribbon.ImageList.Images[MinimalIconIndex];
            }
        }

        public bool IsHighlighted
        {
            get
            {
                return this._highlighted;
            }
            set
            {
                if (this._highlighted == value)
                {
                    return;
                }

                // Highlighting repaints only this panel's Bounds and does not relay out the
                // ribbon.
                this._highlighted = value;

                if (Ribbon != null)
                {
                    Ribbon.Invalidate(Bounds);
                }
            }
        }

        internal AccessibleObject AccessibleObject
        {
            get
            {
                return this._accessibleObject ?? (this._accessibleObject = new PanelAccessibleObject(this));
            }
        }

        [Browsable(false)]
        public RibbonControl Ribbon
        {
            get
            {
                // Null whenever the panel has no tab or its tab has no ribbon.
                return Tab?.Ribbon;
            }
        }

        /// <summary>
        /// Left edge of the panel in ribbon coordinates, read by Bounds and HeaderBounds;
        /// ComputeBounds sets Width but not X.
        /// </summary>
        internal int X { get; set; }

        internal int MinimumWidth
        {
            get
            {
                if (Ribbon == null)
                {
                    return 0;
                }

                // Room for the 32-pixel icon box plus horizontal item padding: padding of 4 on
                // each side gives 40 when no title is set. A measured title that is wider replaces
                // that value.
                int width = 32 + Ribbon.ItemsPadding.Horizontal;

                if (string.IsNullOrEmpty(Title))
                {
                    return width;
                }

                return Math.Max(Ribbon.MeasureOptimalText(RibbonItemMode.Icon, Title, 2).Width, width);
            }
        }

        /// <summary>
        /// True only after ComputeBounds had to collapse the panel; Paint then draws the minimal
        /// view.
        /// </summary>
        [Browsable(false)]
        public bool ShowMinimal { get; private set; }

        /// <summary>
        /// One past the highest ColumnIndex given out by the last layout; it sizes the column width
        /// table.
        /// </summary>
        public int ColumnsCount { get; internal set; }

        public int Index { get; internal set; }

        public object Tag { get; set; }

        /// <summary>
        /// Set only by ComputeBounds, so it stays 0 until the first layout.
        /// </summary>
        internal int Width { get; private set; }

        [Browsable(false)]
        public Rectangle Bounds
        {
            get
            {
                if (Ribbon == null)
                {
                    return Rectangle.Empty;
                }
                // Spans the whole panel strip vertically; only X and Width come from the panel
                // itself.
                return new Rectangle(X, Ribbon.PanelsY, Width, Ribbon.PanelsHeight);
            }
        }

        [Browsable(false)]
        public Rectangle HeaderBounds
        {
            get
            {
                if (Ribbon == null)
                {
                    return Rectangle.Empty;
                }

                // The header is the bottom PanelsHeaderHeight pixels of Bounds: PanelsY 30,
                // PanelsHeight 90 and header height 20 put it from y 100 to 120.
                return new Rectangle(X, Ribbon.PanelsY + Ribbon.PanelsHeight - Ribbon.PanelsHeaderHeight, Width, Ribbon.PanelsHeaderHeight);
            }
        }

        /// <summary>
        /// A lazy filter that re-reads IsVisible on each enumeration. Layout, painting and the
        /// minimal menu all go through it, while hidden items keep their place in Items.
        /// </summary>
        public IEnumerable<RibbonItem> VisibleItems
        {
            get
            {
                foreach (RibbonItem item in Items)
                {
                    if (item.IsVisible)
                    {
                        yield return item;
                    }
                }
            }
        }

        public RibbonItemCollection Items { get; private set; }

        [Browsable(false)]
        public RibbonTab Tab { get; internal set; }

        /// <summary>
        /// Reads the table built by FixSmallColumnsBounds, so it needs a finished layout and a
        /// column below ColumnsCount.
        /// </summary>
        public int GetColumnWidth(int column)
        {
            return this._columnsWidths[column];
        }

        /// <summary>
        /// Opens a menu 2 pixels below Bounds, converted to screen coordinates, with one entry per
        /// visible item carrying its title, small icon and enabled state. The entry's Tag holds the
        /// item. It uses Ribbon without a null check, so it needs the panel to be on a ribbon.
        /// </summary>
        protected internal virtual void MinimalClick()
        {
            Rectangle itemBounds = Bounds;
            Point location = new Point(itemBounds.Left, Bounds.Bottom + 2);
            location = Ribbon.PointToScreen(location);

            ContextMenuStrip menu = new ContextMenuStrip
            {
                Font = Ribbon.Font,
                Name = Title,
                AccessibleName = Title
            };

            foreach (RibbonItem item in VisibleItems)
            {
                ToolStripMenuItem menuItem = (ToolStripMenuItem)menu.Items.Add(item.Title, item.SmallIcon, OnItemClick);
                menuItem.Tag = item;
                menuItem.Enabled = item.IsEnabled;
            }

            menu.Show(location);
        }

        /// <summary>
        /// Hands the ribbon the item that MinimalClick stored in the entry's Tag; does nothing once
        /// the panel has left the ribbon.
        /// </summary>
        protected virtual void OnItemClick(object sender, EventArgs e)
        {
            if (Ribbon == null)
            {
                return;
            }

            Ribbon.RaiseClick((RibbonControl.IClickable)((ToolStripMenuItem)sender).Tag);
        }

        /// <summary>
        /// First records the widest visible item in each column, then widens every item computed as
        /// SmallIconNoText to its column's width so icon-only buttons line up. A column with widths
        /// 20, 24 and 22 gives its icon-only items 24, while a SmallIcon item there keeps its own
        /// width.
        /// </summary>
        private void FixSmallColumnsBounds()
        {
            this._columnsWidths = new int[ColumnsCount];

            for (int columnIndex = 0; columnIndex < this._columnsWidths.Length; columnIndex++)
            {
                int maxWidth = 0;
                foreach (RibbonItem item in VisibleItems)
                {
                    if (item.ColumnIndex != columnIndex)
                    {
                        continue;
                    }

                    maxWidth = Math.Max(item.Width, maxWidth);
                }
                this._columnsWidths[columnIndex] = maxWidth;
            }

            foreach (RibbonItem item in VisibleItems)
            {
                if (item.ComputedMode != RibbonItemMode.SmallIconNoText)
                {
                    continue;
                }

                int maxWidth = GetColumnWidth(item.ColumnIndex);
                item.Width = maxWidth;
            }
        }

        /// <summary>
        /// The layout is accepted only when its width is strictly less than maxWidth.
        /// </summary>
        protected internal virtual void ComputeBounds(int maxWidth)
        {
            if (Ribbon == null)
            {
                return;
            }

            // Cleared first, so a panel that collapsed earlier gets a normal layout again once it
            // fits.
            ShowMinimal = false;

            // Top of the item area; every new column restarts here.
            int panelY = Ribbon.PanelsY + Ribbon.ItemsPadding.Top;

            int x = Ribbon.ItemsPadding.Left;
            int y = panelY;
            int currentX = x;
            int colWidth = 0;
            int colIndex = 0;
            int lineIndex = 0;

            ColumnsCount = 0;

            RibbonItem previousItem = null;

            // Collects the visible items in order so the shrink passes work on the same set and
            // can address items by position.
            var itemList = new List<RibbonItem>();
            foreach (RibbonItem item in VisibleItems)
            {
                itemList.Add(item);

                // The first pass follows each item's requested Mode and copies it into
                // ComputedMode, which only the shrink passes change.
                switch (item.Mode)
                {
                    case RibbonItemMode.SmallIcon:
                    case RibbonItemMode.SmallIconNoText:
                        item.X = currentX;
                        item.Y = y;
                        item.ComputedMode = item.Mode;
                        item.ComputeBounds();

                        // colWidth is the widest item in the open small column plus right padding,
                        // and it becomes the x advance when that column closes.
                        int columnWidth = item.Width + Ribbon.ItemsPadding.Right;
                        if (columnWidth > colWidth)
                        {
                            colWidth = columnWidth;
                        }

                        y += Ribbon.SmallItemsHeight;

                        item.LineIndex = lineIndex++;
                        item.ColumnIndex = colIndex;

                        if (item.ColumnIndex + 1 > ColumnsCount)
                        {
                            ColumnsCount = item.ColumnIndex + 1;
                        }

                        // The wrap test runs after the item is placed, so the item that crosses
                        // PanelsHeight stays in this column. With panelY 10, SmallItemsHeight 22
                        // and PanelsHeight 70, items land at 10, 32 and 54, y reaches 76, and the
                        // next item starts a new column.
                        if (y > Ribbon.PanelsHeight)
                        {
                            x += colWidth;
                            y = panelY;
                            currentX = x;
                            colWidth = 0;
                            lineIndex = 0;
                            colIndex++;
                        }

                        break;
                    // Any other mode gets a full-height slot: the open small column is closed, the
                    // item is placed at panelY, and x moves past it plus right padding.
                    default:
                        x += colWidth;
                        colWidth = 0;

                        item.X = x;
                        item.Y = panelY;
                        item.ComputedMode = item.Mode;
                        item.ComputeBounds();
                        x += item.Width + Ribbon.ItemsPadding.Right;

                        y = panelY;

                        currentX = x;
                        lineIndex = 0;

                        item.LineIndex = lineIndex;
                        // A previous item that was not Icon left a small column open at colIndex,
                        // so the index advances first; the post-increment below gives the next
                        // item a fresh column.
                        if (previousItem != null && previousItem.ComputedMode != RibbonItemMode.Icon)
                        {
                            colIndex++;
                        }
                        item.ColumnIndex = colIndex++;

                        if (item.ColumnIndex + 1 > ColumnsCount)
                        {
                            ColumnsCount = item.ColumnIndex + 1;
                        }
                        break;
                }

                previousItem = item;
            }
            // Closes a trailing small column so its width counts toward the panel width.
            x += colWidth;

            int titleWidth = 0;
            if (!string.IsNullOrEmpty(Title))
            {
                titleWidth = TextRenderer.MeasureText(Title, Ribbon.Font).Width;
            }
            // The panel is never narrower than its title measured in the ribbon font.
            x = Math.Max(titleWidth, x);

            if (x < maxWidth)
            {
                Width = x;
                FixSmallColumnsBounds();
                return;
            }

            // Each pass switches the last item not yet in mode to that mode and lays out every
            // item again. With Icon items A, B and C, the passes turn C, then B, then A into
            // SmallIcon, then do the same with SmallIconNoText. The loop stops as soon as the
            // width drops below maxWidth.
            for (RibbonItemMode mode = RibbonItemMode.SmallIcon; ; )
            {
                int indexFound = GetLastNotInMode(itemList, mode);

                // Collapse happens only when nothing is left outside SmallIconNoText, or when
                // there are no visible items, so the loop relies on mode++ reaching that value
                // from SmallIcon.
                if (indexFound < 0)
                {
                    if (mode == RibbonItemMode.SmallIconNoText)
                    {
                        // The minimal view takes MinimumWidth, and the items keep the positions
                        // from the last pass.
                        Width = MinimumWidth;
                        ShowMinimal = true;

                        FixSmallColumnsBounds();
                        return;
                    }

                    mode++;
                    continue;
                }
                
                itemList[indexFound].ComputedMode = mode;

                // Same walk as the first pass, except it reads ComputedMode and leaves it
                // unchanged.
                x = Ribbon.ItemsPadding.Left;
                y = panelY;
                currentX = x;
                colWidth = 0;
                colIndex = 0;
                lineIndex = 0;

                ColumnsCount = 0;
                // previousItem is reset here, so each pass assigns column indices like the first
                // layout.
                previousItem = null;
                foreach (RibbonItem item in itemList)
                {
                    switch (item.ComputedMode)
                    {
                        case RibbonItemMode.SmallIcon:
                        case RibbonItemMode.SmallIconNoText:
                            item.X = currentX;
                            item.Y = y;
                            item.ComputeBounds();

                            int columnWidth = item.Width + Ribbon.ItemsPadding.Right;
                            if (columnWidth > colWidth)
                            {
                                colWidth = columnWidth;
                            }

                            item.LineIndex = lineIndex++;
                            item.ColumnIndex = colIndex;

                            if (item.ColumnIndex + 1 > ColumnsCount)
                            {
                                ColumnsCount = item.ColumnIndex + 1;
                            }

                            y += Ribbon.SmallItemsHeight;

                            if (y > Ribbon.PanelsHeight)
                            {
                                x += colWidth;
                                y = panelY;
                                currentX = x;
                                colWidth = 0;
                                lineIndex = 0;
                                colIndex++;
                            }

                            break;
                        default:
                            x += colWidth;
                            colWidth = 0;

                            item.X = x;
                            item.Y = panelY;
                            item.ComputeBounds();
                            x += item.Width + Ribbon.ItemsPadding.Right;

                            y = panelY;

                            currentX = x;
                            lineIndex = 0;

                            item.LineIndex = lineIndex;

                            if (previousItem != null && previousItem.ComputedMode != RibbonItemMode.Icon)
                            {
                                colIndex++;
                            }

                            item.ColumnIndex = colIndex++;

                            if (item.ColumnIndex + 1 > ColumnsCount)
                            {
                                ColumnsCount = item.ColumnIndex + 1;
                            }

                            break;
                    }

                    previousItem = item;
                }
                x += colWidth;

                x = Math.Max(titleWidth, x);

                if (x < maxWidth)
                {
                    break;
                }
            }

            Width = x;
            FixSmallColumnsBounds();
        }

        /// <summary>
        /// Scans backward and returns the index of the last item whose ComputedMode differs from
        /// mode, or -1 when every item matches or the list is empty; the backward scan makes the
        /// rightmost items shrink first.
        /// </summary>
        private static int GetLastNotInMode(List<RibbonItem> items, RibbonItemMode mode)
        {
            for (int itemIndex = items.Count - 1; itemIndex >= 0; itemIndex--)
            {
                if (items[itemIndex].ComputedMode == mode)
                {
                    continue;
                }

                return itemIndex;
            }

            return -1;
        }

        /// <summary>
        /// Draws the collapsed panel as a 32 by 32 rounded box with its icon, a down arrow when
        /// enabled, and the title; the button background appears only while the panel is
        /// highlighted and enabled.
        /// </summary>
        protected internal virtual void PaintMinimal(PaintEventArgs e)
        {
            if (Ribbon == null)
            {
                return;
            }

            if (IsHighlighted && IsEnabled)
            {
                Ribbon.Style.PaintButtonBackground(e.Graphics, Bounds, PushButtonState.Normal);
            }

            Rectangle itemBounds = Bounds;
            // Centres the box horizontally in the width less left padding, and vertically between
            // the top of Bounds and one header height above the header. Bounds.Y 30,
            // HeaderBounds.Y 100 and header height 20 give the span 30 to 80, so Y is 30 + (80 -
            // 30 - 32) / 2 = 39.
            itemBounds.X = itemBounds.X + (itemBounds.Width - 32 - Ribbon.ItemsPadding.Left) / 2;
            itemBounds.Y = itemBounds.Y + (HeaderBounds.Y - Ribbon.PanelsHeaderHeight - itemBounds.Y - 32) / 2;
            itemBounds.Width = 32;
            itemBounds.Height = 32;

            RibbonUtilities.DrawRoundedRectangle(e.Graphics, itemBounds, Pens.Gray, 4);

            Image image = MinimalIcon;
            if (image != null)
            {
                // The disabled image from GetDisabledImage is disposed right after drawing; the
                // image from MinimalIcon is not disposed here.
                if (!IsEnabled)
                {
                    image = RibbonUtilities.GetDisabledImage(image);
                }
                e.Graphics.DrawImage(image, itemBounds.X + (itemBounds.Width - image.Width) / 2, itemBounds.Y + (itemBounds.Height - image.Height) / 2);
                if (!IsEnabled)
                {
                    image.Dispose();
                }
            }

            if (IsEnabled)
            {
                RibbonUtilities.DrawArrow(e.Graphics, itemBounds.X + itemBounds.Width / 2, itemBounds.Bottom + Ribbon.ItemsPadding.Vertical, ArrowDirection.Down, Color.FromArgb(94, 95, 97));
            }

            if (!string.IsNullOrEmpty(Title))
            {
                Rectangle textBounds = Bounds;
                // The title area begins one header height above the header and wraps text, keeping
                // the width and height of Bounds.
                textBounds.Y = HeaderBounds.Y - Ribbon.PanelsHeaderHeight;
                TextRenderer.DrawText(e.Graphics, Title, Ribbon.Font, textBounds, Color.FromArgb(59, 59, 59), TextFormatFlags.HorizontalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak);
            }
        }

        protected internal virtual void Paint(PaintEventArgs e)
        {
            if (Ribbon == null)
            {
                return;
            }

            if (ShowMinimal)
            {
                PaintMinimal(e);
            }
            else
            {
                foreach (RibbonItem item in VisibleItems)
                {
                    item.Paint(e);
                }

                if (!string.IsNullOrEmpty(Title))
                {
                    TextRenderer.DrawText(e.Graphics, Title, Ribbon.Font, HeaderBounds, Color.FromArgb(102, 109, 124), TextFormatFlags.HorizontalCenter | TextFormatFlags.NoPrefix);
                }
            }

            // separator
            {
                // The separator is drawn in both views, one pixel right of Bounds and lengthened
                // by the ribbon's vertical panel padding.
                Rectangle separatorBounds = Bounds;
                separatorBounds.X = separatorBounds.Right + 1;
                separatorBounds.Height = separatorBounds.Height + Ribbon.PanelsPadding.Vertical;
                Ribbon.Style.PaintSeparator(e.Graphics, separatorBounds);
            }
        }

        /// <summary>
        /// Exposes the panel to accessibility clients, with screen bounds, its tab as parent and
        /// its items as children.
        /// </summary>
        protected class PanelAccessibleObject : AccessibleObject
        {
            public PanelAccessibleObject(RibbonPanel panel)
            {
                if (panel == null)
                {
                    throw new ArgumentNullException(nameof(panel));
                }

                Panel = panel;
            }

            public RibbonPanel Panel { get; private set; }

            public override Rectangle Bounds
            {
                get
                {
                    if (Panel.Ribbon == null)
                    {
                        return Rectangle.Empty;
                    }

                    return Panel.Ribbon.GetScreenBounds(Panel.Bounds);
                }
            }

            public override AccessibleObject Parent
            {
                get
                {
                    // Reads Panel.Tab without a null check, so the panel must be on a tab.
                    return Panel.Tab.AccessibleObject;
                }
            }

            /// <summary>
            /// Counts every item, hidden ones included, matching GetChild's indexing into Items.
            /// </summary>
            public override int GetChildCount()
            {
                return Panel.Items.Count;
            }

            public override AccessibleObject GetChild(int index)
            {
                return Panel.Items[index].AccessibleObject;
            }

            public override AccessibleRole Role
            {
                get
                {
                    return AccessibleRole.MenuPopup;
                }
            }

            public override string Name
            {
                get
                {
                    return Panel.Title;
                }

                // Assigned names are ignored; the name always comes from Panel.Title.
                set
                {
                }
            }
        }
    }
}
