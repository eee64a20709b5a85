/*
 * Holds one entry of a drop-down list: its title, icon index, checked, enabled and visible flags,
 * a free Tag, and a back-reference to the owning list, through which it reaches the ribbon. The
 * item never lays out or paints itself; the list reads its state when building a menu. It takes
 * part in the ribbon's click routing through RibbonControl.IClickable by raising its own
 * MouseClick event. It also exposes an accessibility object, created on first use, that reports it
 * as a menu item under the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace GalreTo.Runtime.Design
{
    public class RibbonDropDownItem : RibbonControl.IClickable
    {
        public RibbonDropDownItem() : this(null)
        { }

        protected internal virtual AccessibleObject AccessibleObject
        {
            get
            {
                // Created on the first request and cached, so the item always hands out the same
                // accessibility object.
                return _accessibleObject ?? (_accessibleObject = new DropDownItemAccessibleObject(this));
            }
        }

        private string _title;
        private bool _visible = true;
        private bool _enabled = true;
        private bool _checked;
        private int _iconIndex = -1;
        private DropDownItemAccessibleObject _accessibleObject;

        public RibbonDropDownItem(string title)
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

        public int Index
        {
            get;
            internal set;
        }

        [Browsable(false)]
        public Image Icon
        {
            get
            {
                // Looks in the ribbon's ImageList first. If the index is negative, the list is
                // missing or the index is past its end, it tries AutoImageList with the same
                // index, and returns null if that fails too. Example: IconIndex 5 with an
                // ImageList of 3 images falls through to AutoImageList[5].
                if (this.IconIndex < 0 || this.Ribbon.ImageList == null || this.IconIndex >= this.Ribbon.ImageList.Images.Count)
                {
                    if (this.IconIndex < 0 || this.Ribbon.AutoImageList == null || this.IconIndex >= this.Ribbon.AutoImageList.Images.Count) return null;
                    return this.Ribbon.AutoImageList.Images[this.IconIndex];
                }

                return this.Ribbon.ImageList.Images[this.IconIndex];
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
                // The setters in this class only store the value. Unlike RibbonItem, nothing is
                // recomputed or invalidated; the new state is read the next time the drop-down
                // builds its menu.
                if (_iconIndex == value) return;
                _iconIndex = value;
            }
        }

        public bool IsChecked
        {
            get
            {
                return _checked;
            }
            set
            {
                if (_checked == value) return;
                _checked = value;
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
            }
        }

        [Browsable(false)]
        public RibbonControl Ribbon
        {
            get
            {
                // An item that belongs to no list has no ribbon. The click location and the
                // accessibility default action both check for this null.
                if (this.List == null) return null;

                return this.List.Ribbon;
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
            }
        }

        public Rectangle Bounds
        {
            get;
            internal set;
        }

        [Browsable(false)]
        public RibbonDropDownList List
        {
            get;
            internal set;
        }

        /// <summary>
        /// Raised with the item itself as sender when the ribbon routes a click to it through
        /// IClickable.
        /// </summary>
        public event EventHandler MouseClick;

        protected virtual void OnMouseClick(object sender, EventArgs e)
        {
            EventHandler h = this.MouseClick;

            if (h != null)
            {
                h(sender, e);
            }
        }

        #region IClickable

        /// <summary>
        /// Always true, whereas RibbonDropDownList answers false to the same IClickable query.
        /// </summary>
        bool RibbonControl.IClickable.RaiseRibbonMouseClick
        {
            get
            {
                return true;
            }
        }

        Point RibbonControl.IClickable.Location
        {
            get
            {
                // Gives the center of Bounds, converted from ribbon coordinates to the screen.
                // Example: Bounds (10, 20, 40, 18) gives the ribbon point (30, 29) before
                // conversion.
                if (this.Ribbon == null) return Point.Empty;

                return this.Ribbon.PointToScreen(new System.Drawing.Point(this.Bounds.X + this.Bounds.Width / 2, this.Bounds.Y + this.Bounds.Height / 2));
            }
        }

        void RibbonControl.IClickable.RaiseOnMouseClick(System.Windows.Forms.MouseEventArgs e)
        {
            this.OnMouseClick(this, e);
        }

        #endregion

        /// <summary>
        /// Reports the item to accessibility clients as a selectable menu item, named by its title
        /// and parented to the list's accessibility object.
        /// </summary>
        protected class DropDownItemAccessibleObject : AccessibleObject
        {
            public DropDownItemAccessibleObject(RibbonDropDownItem item)
            {
                if (item == null) throw new ArgumentNullException("item");
                
                this.Item = item;
            }

            public RibbonDropDownItem Item
            {
                get;
                private set;
            }

            public override Rectangle Bounds
            {
                get
                {
                    return this.Item.Bounds;
                }
            }

            public override string Name
            {
                get
                {
                    return this.Item.Title;
                }
                // Assignments to Name are ignored, so the reported name always follows Title.
                set
                {
                }
            }

            public override void DoDefaultAction()
            {
                if (this.Item.Ribbon == null)
                    return;

                // Sends the default action through the ribbon's click handling, the same path a
                // real click takes. Does nothing while the item is detached.
                this.Item.Ribbon.RaiseClick(this.Item);
            }

            public override AccessibleObject Parent
            {
                get
                {
                    if (this.Item.List == null) return null;
                    return this.Item.List.AccessibleObject;
                }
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
                    return AccessibleRole.MenuItem;
                }
            }
        }
    }
}
