/*
 * Base for items placed in a ribbon panel. It holds the title, icon indexes, mode and state flags,
 * plus layout fields for position, size, column and line. ComputeBounds sets Width and Height from
 * the computed mode, the reserved icon space and the measured title; Bounds then shifts the stored
 * position so the panel's columns are centered in the panel. Changing a property that affects
 * layout recomputes and repaints the whole ribbon, but only while the item's tab is selected;
 * changing the highlight repaints just the item. Clicks arrive through RibbonControl.IClickable,
 * and an accessibility object is created on demand.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace GalreTo.Runtime.Design
{
    public abstract class RibbonItem : RibbonControl.IClickable
    {
        private string _title;
        private bool _visible = true;
        private bool _enabled = true;
        private RibbonItemMode _mode;
        private int _iconIndex = -1;
        private int _smallIconIndex = -1;
        private bool _highlighted;
        private AccessibleObject _accessibleObject;

        protected RibbonItem() : this(null) { }

        protected RibbonItem(string title)
        {
            this.Title = title;
        }

        public override string ToString()
        {
            return this.Title;
        }

        public object Tag
        {
            get;
            set;
        }

        protected internal int X
        {
            // In Bounds, X is an offset added to the panel's X plus a centering shift, while Y is
            // used unchanged.
            get;
            set;
        }

        protected internal int Y
        {
            get;
            set;
        }

        protected internal int Width
        {
            get;
            set;
        }

        protected internal int Height
        {
            get;
            set;
        }

        public string TooltipText { get; set; }

        [Browsable(false)]
        public Image Icon
        {
            get
            {
                if (this.Ribbon == null) return null;

                // The large icon comes from ImageList by IconIndex, else from AutoImageList by
                // SmallIconIndex, else null. SmallIcon below mirrors this: SmallImageList by
                // SmallIconIndex, else AutoSmallImageList by IconIndex. Example: with only
                // IconIndex 2 set and no SmallImageList, SmallIcon returns AutoSmallImageList[2].
                if (this.IconIndex < 0 || this.Ribbon.ImageList == null || this.IconIndex >= this.Ribbon.ImageList.Images.Count)
                {
                    if (this.SmallIconIndex < 0 || this.Ribbon.AutoImageList == null || this.SmallIconIndex >= this.Ribbon.AutoImageList.Images.Count) return null;
                    return this.Ribbon.AutoImageList.Images[this.SmallIconIndex];
                }

                return this.Ribbon.ImageList.Images[this.IconIndex];
            }
        }

        [Browsable(false)]
        public Image SmallIcon
        {
            get
            {
                if (this.Ribbon == null) return null;

                if (this.SmallIconIndex < 0 || this.Ribbon.SmallImageList == null || this.SmallIconIndex >= this.Ribbon.SmallImageList.Images.Count)
                {
                    if (this.IconIndex < 0 || this.Ribbon.AutoSmallImageList == null || this.IconIndex >= this.Ribbon.AutoSmallImageList.Images.Count) return null;
                    return this.Ribbon.AutoSmallImageList.Images[this.IconIndex];
                }

                return this.Ribbon.SmallImageList.Images[this.SmallIconIndex];
            }
        }

        private void Invalidate()
        {
            if (this.Ribbon != null)
            {
                // Repaints only this item's rectangle, which is enough for changes that leave its
                // size alone.
                this.Ribbon.Invalidate(this.Bounds);
            }
        }

        private void ComputeBoundsAndInvalidateRibbon()
        {
            // Skipped for detached items and for items whose tab is not selected; their layout is
            // left as it was.
            if (this.Panel == null || this.Panel.Tab == null || !this.Panel.Tab.IsSelected || this.Ribbon == null) return;

            // Layout is recomputed for the whole ribbon, and then the whole control is
            // invalidated.
            this.Ribbon.ComputeBounds();
            this.Ribbon.Invalidate();
        }

        protected internal virtual bool RaiseItemMouseClick
        {
            get { return true; }
        }

        public event MouseEventHandler MouseClick;

        protected virtual void OnMouseClick(object sender, MouseEventArgs e)
        {
            MouseEventHandler h = this.MouseClick;

            if (h != null)
            {
                h(sender, e);
            }
        }

        protected internal virtual RibbonItemMode ComputedMode
        {
            // The mode that layout actually uses, separate from the requested Mode. ComputeBounds
            // and Paint switch on this value.
            get;
            set;
        }

        public virtual RibbonItemMode Mode
        {
            get
            {
                return _mode;
            }
            set
            {
                if (this._mode == value) return;
                this._mode = value;

                this.ComputeBoundsAndInvalidateRibbon();
            }
        }

        public int IconIndex
        {
            get
            {
                return _iconIndex;
            }
            set
            {
                if (_iconIndex == value) return;
                _iconIndex = value;

                this.ComputeBoundsAndInvalidateRibbon();
            }
        }

        public int SmallIconIndex
        {
            get
            {
                return _smallIconIndex;
            }
            set
            {
                if (_smallIconIndex == value) return;
                _smallIconIndex = value;

                this.ComputeBoundsAndInvalidateRibbon();
            }
        }

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                if (_title == value) return;
                _title = value;

                this.ComputeBoundsAndInvalidateRibbon();
            }
        }

        public bool IsVisible
        {
            get
            {
                return _visible;
            }
            set
            {
                if (_visible == value) return;
                _visible = value;

                this.ComputeBoundsAndInvalidateRibbon();
            }
        }

        public bool IsDisabled
        {
            get
            {
                // True when the item's own flag is off or its panel is disabled; IsEnabled reports
                // only the item's own flag.
                if (!this.IsEnabled)
                    return true;

                if (this.Panel != null && !this.Panel.IsEnabled)
                    return true;

                return false;
            }
        }

        public bool IsEnabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                if (_enabled == value) return;
                _enabled = value;

                this.ComputeBoundsAndInvalidateRibbon();
            }
        }

        public bool IsHighlighted
        {
            get
            {
                return _highlighted;
            }
            set
            {
                if (_highlighted == value) return;
                _highlighted = value;

                // Highlighting does not change size, so only the item's area is repainted.
                this.Invalidate();
            }
        }

        [Browsable(false)]
        public RibbonControl Ribbon
        {
            get
            {
                if (this.Panel == null) return null;
                return this.Panel.Ribbon;
            }
        }

        [Browsable(false)]
        public Rectangle Bounds
        {
            get
            {
                if (this.Panel == null || this.Ribbon == null) return Rectangle.Empty;

                // compute center of item in panel area
                int total = this.Ribbon.ItemsPadding.Left;
                // The total is ItemsPadding.Left once, plus every column width with
                // ItemsPadding.Right after each. Any spare panel width is split evenly. Example:
                // paddings of 2, columns 40 and 50, and a panel 120 wide give a total of 96 and a
                // shift of 12. A narrower panel gives a shift of 0.
                for (int c = 0; c < this.Panel.ColumnsCount; c++)
                {
                    total += this.Panel.GetColumnWidth(c) + this.Ribbon.ItemsPadding.Right;
                }

                int diff = this.Panel.Width > total ? (this.Panel.Width - total) / 2 : 0;

                return new Rectangle(this.X + this.Panel.X + diff, this.Y, this.Width, this.Height);
            }
        }

        public int ColumnIndex
        {
            get;
            internal set;
        }

        public int LineIndex
        {
            get;
            internal set;
        }

        public int Index
        {
            get;
            internal set;
        }

        [Browsable(false)]
        public RibbonPanel Panel
        {
            get;
            internal set;
        }

        protected internal virtual AccessibleObject AccessibleObject
        {
            get
            {
                // Created on first use and cached; subclasses can override the property to return
                // their own type.
                return _accessibleObject ?? (_accessibleObject = new ItemAccessibleObject(this));
            }
        }

        protected internal virtual void ComputeBounds()
        {
            if (this.Ribbon == null) return;

            int w;
            switch (this.ComputedMode)
            {
                case RibbonItemMode.SmallIcon:
                case RibbonItemMode.SmallIconNoText:
                    // Small modes reserve 16 pixels for the icon whether or not one is set, add
                    // the small padding, and take the ribbon's small-item height.
                    int miniWidth = 16;
                    Padding padding = this.Ribbon.SmallItemsPadding;
                    w = miniWidth + padding.Horizontal;

                    this.Height = this.Ribbon.SmallItemsHeight;
                    
                    break;
                default:
                    // Large modes start from a 32-pixel icon width plus padding. Height is set
                    // only when a title exists, so an untitled large item keeps its previous
                    // Height.
                    w = 32 + this.Ribbon.ItemsPadding.Horizontal;
                    break;
            }

            // compute limits
            if (!string.IsNullOrEmpty(this.Title))
            {

                switch (this.ComputedMode)
                {
                    case RibbonItemMode.SmallIconNoText:
                        break;
                    case RibbonItemMode.SmallIcon:
                        // Adds the single-line title width plus one more left padding, matching
                        // the offset Paint uses before the text. With padding 3 on each side and a
                        // title 40 wide, the width is 16 + 6 + 40 + 3 = 65.
                        w += TextRenderer.MeasureText(this.Title, this.Ribbon.Font).Width + this.Ribbon.SmallItemsPadding.Left;
                        break;
                    default:
                        int titleMin = this.Ribbon.MeasureOptimalText(this.ComputedMode, this.Title, 2).Width;
                        // The item widens only when the title, as measured by MeasureOptimalText,
                        // is wider than the icon area; one extra pixel is then added.
                        if (titleMin > w)
                        {
                            w = 1 + titleMin; // pixel fit
                        }

                        this.Height = this.Ribbon.ItemsHeight;
                        break;
                }
            }

            this.Width = w;
        }

        protected internal virtual void Paint(PaintEventArgs e)
        {
        }

        protected virtual void PaintHighlighted(PaintEventArgs e)
        {
            if (this.Ribbon == null)
                return;

            // The highlight is drawn by the ribbon's style as a button background in the Normal
            // push-button state.
            this.Ribbon.Style.PaintButtonBackground(e.Graphics, this.Bounds, System.Windows.Forms.VisualStyles.PushButtonState.Normal);
        }

        #region IClickable

        bool RibbonControl.IClickable.RaiseRibbonMouseClick
        {
            get
            {
                return this.RaiseItemMouseClick;
            }
        }

        Point RibbonControl.IClickable.Location
        {
            get
            {
                if (this.Ribbon == null) return Point.Empty;

                // The center of Bounds in screen coordinates, used as the click location.
                return this.Ribbon.PointToScreen(new System.Drawing.Point(this.Bounds.X + this.Bounds.Width / 2, this.Bounds.Y + this.Bounds.Height / 2));
            }
        }

        void RibbonControl.IClickable.RaiseOnMouseClick(System.Windows.Forms.MouseEventArgs e)
        {
            this.OnMouseClick(this, e);
        }

        #endregion

        protected class ItemAccessibleObject : AccessibleObject
        {
            public ItemAccessibleObject(RibbonItem item)
            {
                if (item == null) throw new ArgumentNullException("item");
                this.Item = item;
            }

            public RibbonItem Item
            {
                get;
                private set;
            }

            public override Rectangle Bounds
            {
                get
                {
                    if (this.Item.Ribbon == null) return Rectangle.Empty;
                    return this.Item.Ribbon.GetScreenBounds(this.Item.Bounds);
                }
            }

            public override AccessibleStates State
            {
                get
                {
                    return AccessibleStates.Selectable;
                }
            }

            public override AccessibleObject Parent
            {
                get
                {
                    // Detached items report no parent.
                    if (this.Item.Panel == null) return null;
                    return this.Item.Panel.AccessibleObject;
                }
            }

            public override AccessibleRole Role
            {
                get
                {
                    return AccessibleRole.MenuItem;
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

            public override void DoDefaultAction()
            {
                if (this.Item.Ribbon == null)
                    return;

                // Sends the default action through the ribbon's click handling, the same path a
                // real click takes.
                this.Item.Ribbon.RaiseClick(this.Item);
            }
        }
    }
}
