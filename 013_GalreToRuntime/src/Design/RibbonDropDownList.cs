/*
 * Turns a small ribbon button into a drop-down. Clicking it opens a context menu built fresh from
 * the visible items, and picking an entry routes that item through the ribbon's click handling.
 * The list owns a RibbonDropDownItemCollection whose items point back to it. It restricts itself
 * to the two small modes and reserves extra width for a down arrow painted at its right edge.
 * Tooltips are suspended while the menu is open and resumed when it closes. An accessibility
 * object presents the list as a popup whose children are the items' own accessibility objects.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace GalreTo.Runtime.Design
{
    public class RibbonDropDownList : RibbonButton
    {
        private DropDownListAccessibleObject _accessibleObject;

        public RibbonDropDownList()
            : this(null)
        {
        }

        public RibbonDropDownList(string title)
            : base(title)
        {
            // Set through base.Mode, which calls RibbonItem's setter directly and bypasses the
            // small-mode filter this class adds.
            base.Mode = RibbonItemMode.SmallIcon;

            // The collection is given this list, so every item added to Items reaches the ribbon
            // through it.
            this.Items = new RibbonDropDownItemCollection(this);
        }

        protected internal override AccessibleObject AccessibleObject
        {
            get
            {
                return _accessibleObject ?? (_accessibleObject = new DropDownListAccessibleObject(this));
            }
        }

        public IEnumerable<RibbonDropDownItem> VisibleItems
        {
            get
            {
                // Filtered lazily on each enumeration, so the menu reflects IsVisible at the
                // moment it is built.
                foreach (RibbonDropDownItem item in this.Items)
                {
                    if (item.IsVisible)
                        yield return item;
                }
            }
        }

        public RibbonDropDownItemCollection Items
        {
            get;
            private set;
        }

        protected internal override bool RaiseItemMouseClick
        {
            get
            {
                // Returned to the ribbon through IClickable.RaiseRibbonMouseClick. The list
                // answers false, while each RibbonDropDownItem answers true.
                return false;
            }
        }

        public override RibbonItemMode Mode
        {
            get
            {
                return base.Mode;
            }
            set
            {
                // Large modes are dropped silently and the current mode stays in place.
                if (value == RibbonItemMode.SmallIcon || value == RibbonItemMode.SmallIconNoText)
                {
                    base.Mode = value;
                }
            }
        }

        protected internal override RibbonItemMode ComputedMode
        {
            get { return base.ComputedMode; }
            set
            {
                // Applies the same filter to the mode the ribbon computes, so layout never puts
                // the list into a large mode.
                if (value == RibbonItemMode.SmallIcon || value == RibbonItemMode.SmallIconNoText)
                {
                    base.ComputedMode = value;
                }
            }
        }

        protected override void OnMouseClick(object sender, MouseEventArgs ev)
        {
            base.OnMouseClick(sender, ev);
            if (this.Ribbon == null) return;

            // show context menu
            Point location = new Point(this.Bounds.Left, this.Bounds.Bottom + 2);
            // Anchors the menu 2 pixels below the button's lower-left corner, converted to screen
            // coordinates for ContextMenuStrip.Show.
            location = Ribbon.PointToScreen(location);

            // A new strip is built on every click from the current items, so changes to titles,
            // check marks or visibility between clicks are picked up.
            ContextMenuStrip strip = new ContextMenuStrip();
            strip.Closed += this.OnStripClosed;
            strip.Font = Ribbon.Font;
            strip.Name = Title;
            strip.AccessibleName = Title;

            foreach (RibbonDropDownItem item in this.VisibleItems)
            {
                if (item is RibbonDropDownSeparator)
                {
                    strip.Items.Add(new ToolStripSeparator());
                    continue;
                }

                ToolStripMenuItem menuItem = (ToolStripMenuItem)strip.Items.Add(item.Title, item.Icon, this.OnItemClick);
                // The Tag carries the drop-down item so that OnItemClick can pass it to the
                // ribbon.
                menuItem.Tag = item;
                menuItem.Checked = item.IsChecked;
                menuItem.Enabled = item.IsEnabled;
            }

            // Tooltips stay suspended until OnStripClosed clears this flag.
            Ribbon.SuspendTooltips = true;
            strip.Show(location);
        }

        void OnStripClosed(object sender, ToolStripDropDownClosedEventArgs e)
        {
            Ribbon.SuspendTooltips = false;
        }

        protected virtual void OnItemClick(object sender, EventArgs e)
        {
            if (this.Ribbon == null)
                return;

            // Expects a ToolStripMenuItem whose Tag holds a drop-down item, as set up in
            // OnMouseClick.
            this.Ribbon.RaiseClick((RibbonControl.IClickable)((ToolStripMenuItem)sender).Tag);
        }

        protected internal override void Paint(PaintEventArgs e)
        {
            if (this.Ribbon == null || this.Panel == null) return;

            base.Paint(e);

            // arrow
            Point p = new Point(this.Bounds.Right - 6, this.Bounds.Y + (this.Bounds.Height - 4) / 2);
            // The arrow point sits 6 pixels left of the right edge, inside the width ComputeBounds
            // adds, and half of (Height - 4) below the top. A 22-pixel-high item puts it 9 pixels
            // down.
            RibbonUtilities.DrawArrow(e.Graphics, p, ArrowDirection.Down, Color.FromArgb(94, 95, 97));
        }

        protected internal override void ComputeBounds()
        {
            if (this.Ribbon == null) return;

            base.ComputeBounds();

            // Widens the base size by ItemsPadding.Right plus 6 pixels to leave room for the arrow
            // drawn in Paint.
            this.Width += this.Ribbon.ItemsPadding.Right + 6;
        }

        protected override bool DrawText
        {
            get
            {
                if (this.ComputedMode == RibbonItemMode.SmallIconNoText)
                {
                    Image image = this.SmallIcon ?? this.Icon;
                    
                    int width = this.Panel.GetColumnWidth(this.ColumnIndex) - (image != null ? image.Width : 0) - this.Ribbon.SmallItemsPadding.Horizontal;

                    // ComputeBounds sizes SmallIconNoText as 16 + SmallItemsPadding.Horizontal +
                    // ItemsPadding.Right + 6. If the column is exactly that wide and the icon is
                    // 16 pixels, the remainder equals 6 + ItemsPadding.Right, leaving only the
                    // arrow area. The title is then not drawn at all; any other width falls back
                    // to the base answer.
                    if (width == 6 + this.Ribbon.ItemsPadding.Right)
                    {
                        // special case, no space remaining
                        return false;
                    }
                }

                return base.DrawText;
            }
        }

        protected class DropDownListAccessibleObject : AccessibleObject
        {
            public DropDownListAccessibleObject(RibbonDropDownList item)
            {
                if (item == null) throw new ArgumentNullException("item");

                this.Item = item;
            }

            public RibbonDropDownList Item
            {
                get;
                private set;
            }

            public override Rectangle Bounds
            {
                get
                {
                    if (this.Item.Ribbon == null) return Rectangle.Empty;
                    // Returns screen coordinates through the ribbon, or an empty rectangle while
                    // the list is detached.
                    return this.Item.Ribbon.GetScreenBounds(this.Item.Bounds);
                }
            }

            public override AccessibleObject Parent
            {
                get
                {
                    return this.Item.Panel.AccessibleObject;
                }
            }

            public override string Description
            {
                get
                {
                    return this.Item.TooltipText;
                }
            }

            public override string Name
            {
                get
                {
                    return this.Item.Title;
                }
                set
                {
                }
            }

            public override int GetChildCount()
            {
                return this.Item.Items.Count;
            }

            public override AccessibleObject GetChild(int index)
            {
                // Children map one-to-one onto Items, hidden items included, and each uses that
                // item's cached accessibility object.
                return this.Item.Items[index].AccessibleObject;
            }

            public override AccessibleStates State
            {
                get
                {
                    return AccessibleStates.Selectable;
                }
            }

            public override AccessibleRole Role
            {
                get
                {
                    return AccessibleRole.MenuPopup;
                }
            }

            public override void DoDefaultAction()
            {
                if (this.Item.Ribbon == null) return;
                Point p = ((RibbonControl.IClickable)this.Item).Location;

                // Simulates a single left click at the list's screen center, which opens the menu
                // through the same OnMouseClick path a real click takes.
                this.Item.OnMouseClick(this.Item, new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0));
            }
        }
    }
}
