using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace GalreTo.Runtime.Design
{
    /// <summary>
    /// Represents a dock window.
    /// </summary>
    public class DockWindow : Control, IDockCaptionOwner
    {
        /// <summary>
        /// Defaults are docked mode at the right position.
        /// </summary>
        DockWindowMode _mode;
        /// <summary>
        /// Internal so the window collection can rewire anchors directly, without the cycle check
        /// or the relayout done by the property.
        /// </summary>
        internal DockWindow _positionRelativeTo;
        internal int _positionRelativeToIndex;
        internal int _distance;
        DockWindowPosition _position;
        bool _hideTabsListIfOnlyOneItem;
        readonly TableLayoutPanel _table;

        /// <summary>
        /// Initializes a new instance of the <see cref="DockWindow"/> class.
        /// </summary>
        public DockWindow()
        {
            // Items is created first, because the factory methods and layout below may read it.
            Items = new DockItemCollection(this);

            _mode = DockWindowMode.Dock;
            _position = DockWindowPosition.Right;

            BackColor = Color.White;

            Dock = DockStyle.Fill;
            Margin = new Padding(0);
            Padding = new Padding(0);

            // Three rows: caption (20 pixels at first), content filling the rest, and the tabs
            // list (hidden at first). OnLayout resets the first and last heights.
            _table = new DockLayoutPanel();
            _table.ColumnCount = 1;
            _table.Margin = new Padding(0);
            _table.Padding = new Padding(0);
            _table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            _table.Dock = DockStyle.Fill;
            _table.Name = "Table";
            _table.RowCount = 3;
            _table.RowStyles.Add(new RowStyle(SizeType.Absolute, 20));
            _table.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            _table.RowStyles.Add(new RowStyle(SizeType.Absolute, 0));
            this.Controls.Add(_table);

            // These virtual factories run inside this constructor, before any derived constructor
            // body, so overrides cannot rely on fields a derived constructor sets.
            Caption = CreateCaption();
            _table.Controls.Add(Caption, 0, 0);

            ChildPanel = CreateChildPanel();
            _table.Controls.Add(ChildPanel, 0, 1);

            TabsList = CreateTabsList();
            _table.Controls.Add(TabsList, 0, 2);

            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.UserPaint, true);
        }

        /// <summary>
        /// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </returns>
        public override string ToString()
        {
            // Debugger and list displays show the selected tab's title.
            DockItem selectedItem = SelectedItem;
            if (selectedItem == null)
            {
                return base.ToString();
            }

            return selectedItem.Title;
        }

        internal void SetTabsListHeight(int height)
        {
            // Guarded because the table may not have its rows yet.
            if (_table != null && _table.RowStyles.Count > 2)
            {
                _table.RowStyles[2].Height = height;
            }
        }

        internal void SetCaptionHeight(int height)
        {
            if (_table != null && _table.RowStyles.Count > 0)
            {
                _table.RowStyles[0].Height = height;
            }
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Control.Layout"/> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.Windows.Forms.LayoutEventArgs"/> that contains the event data.</param>
        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);

            // && binds tighter than ||. The tabs row is hidden with no items, with one item in a
            // float window, or with one item when HideTabsListIfOnlyOneItem is set.
            if (Items.Count == 0 || Items.Count == 1 && (Owner as DockFloatWindow) != null || (HideTabsListIfOnlyOneItem && Items.Count == 1))
            {
                // Each layout overwrites the heights set by SetTabsListHeight and
                // SetCaptionHeight.
                _table.RowStyles[2].Height = 0;
            }
            else if (Panel != null)
            {
                _table.RowStyles[2].Height = Panel.TabsListHeight;
            }

            if (Panel != null)
            {
                DockFloatWindow dockFloatWindow = Owner as DockFloatWindow;
                // A float window holding fewer than two windows hides this window's caption.
                if (dockFloatWindow != null && dockFloatWindow.Windows.Count < 2)
                {
                    _table.RowStyles[0].Height = 0;
                }
                else
                {
                    _table.RowStyles[0].Height = Panel.CaptionHeight;
                }
            }
        }

        /// <summary>
        /// Gets the window index in the owner collection.
        /// </summary>
        /// <value>The window index in the owner collection.</value>
        public int Index { get; internal set; }

        /// <summary>
        /// Gets the window owner.
        /// </summary>
        /// <value>The window owner.</value>
        public IDockWindowOwner Owner { get; internal set; }

        /// <summary>
        /// Gets the window panel.
        /// </summary>
        /// <value>The window panel.</value>
        public DockPanel Panel { get; internal set; }

        /// <summary>
        /// Gets the caption.
        /// </summary>
        /// <value>The caption.</value>
        public DockCaption Caption { get; private set; }

        /// <summary>
        /// Gets the tabs list.
        /// </summary>
        /// <value>The tabs list.</value>
        public DockTabsList TabsList { get; private set; }

        /// <summary>
        /// Gets the window child panel.
        /// </summary>
        /// <value>The window child panel.</value>
        public DockChildPanel ChildPanel { get; private set; }

        /// <summary>
        /// Gets the window items.
        /// </summary>
        /// <value>The window items.</value>
        public DockItemCollection Items { get; private set; }

        /// <summary>
        /// Gets or sets the splitter distance.
        /// </summary>
        /// <value>The splitter distance.</value>
        public int SplitterDistance
        {
            get
            {
                // Returns -1 unless the parent is a SplitterPanel directly inside a
                // SplitContainer.
                SplitterPanel panel = Parent as SplitterPanel;
                if (panel == null)
                {
                    return -1;
                }

                SplitContainer split = panel.Parent as SplitContainer;
                if (split == null)
                {
                    return -1;
                }

                return split.SplitterDistance;
            }
            set
            {
                // Outside a split, the getter returns -1, so assigning -1 does nothing. Any other
                // value is still stored in _distance even when there is no split to apply it to.
                if (SplitterDistance == value)
                {
                    return;
                }

                _distance = value;

                SplitterPanel panel = Parent as SplitterPanel;
                if (panel == null)
                {
                    return;
                }

                SplitContainer split = panel.Parent as SplitContainer;
                if (split == null)
                {
                    return;
                }

                split.SplitterDistance = value;
            }
        }

        /// <summary>
        /// Gets the auto hide panel.
        /// </summary>
        /// <value>The auto hide panel.</value>
        public DockAutoHidePanel AutoHidePanel
        {
            get
            {
                if (Panel == null || Mode != DockWindowMode.AutoHide)
                {
                    return null;
                }

                // The auto-hide panels are indexed by the numeric value of the position, so their
                // order must follow the enum.
                return Panel.AutoHidePanels[(int)Position];
            }
        }

        /// <summary>
        /// Determines whether tabs list items are displayed when there is only one item.
        /// </summary>
        /// <value><c>true</c> if "items list" is hidden if there is only one item; otherwise, <c>false</c>.</value>
        public virtual bool HideTabsListIfOnlyOneItem
        {
            get
            {
                return _hideTabsListIfOnlyOneItem;
            }
            set
            {
                if (_hideTabsListIfOnlyOneItem == value)
                {
                    return;
                }

                _hideTabsListIfOnlyOneItem = value;
                PerformLayout();
            }
        }

        /// <summary>
        /// Gets or sets the window mode.
        /// </summary>
        /// <value>The mode.</value>
        public virtual DockWindowMode Mode
        {
            get
            {
                return _mode;
            }
            set
            {
                if (_mode == value)
                {
                    return;
                }

                _mode = value;

                if (Panel != null)
                {
                    // Auto-hide windows also refresh the auto-hide panel on their side.
                    Panel.PerformLayout(null, null);
                    if (_mode == DockWindowMode.AutoHide)
                    {
                        Panel.AutoHidePanels[(int)Position].PerformLayout();
                        Panel.AutoHidePanels[(int)Position].Invalidate();
                    }
                }
            }
        }

        /// <summary>
        /// Follows the anchor chain from the window being assigned. The list is seeded with the
        /// target, so a chain that leads back to it throws, and so does any loop already in the
        /// chain.
        /// </summary>
        static void CheckCyclePositions(List<DockWindow> windows, DockWindow window)
        {
            if (windows.Contains(window))
            {
                // The name "value" matches the PositionRelativeTo setter, the only caller.
                throw new ArgumentException(null, "value");
            }

            windows.Add(window);

            if (window.PositionRelativeTo != null)
            {
                CheckCyclePositions(windows, window.PositionRelativeTo);
            }
        }

        /// <summary>
        /// Gets or sets the position relative to another window.
        /// </summary>
        /// <value>The position relative to another window.</value>
        public virtual DockWindow PositionRelativeTo
        {
            get
            {
                return _positionRelativeTo;
            }
            set
            {
                if (_positionRelativeTo == value)
                {
                    return;
                }

                if (value != null)
                {
                    // Checked before assigning, so a rejected value leaves the old anchor in
                    // place.
                    CheckCyclePositions(new List<DockWindow> { this }, value);
                }

                _positionRelativeTo = value;
                if (Panel != null)
                {
                    Panel.PerformLayout(null, null);
                }
            }
        }

        /// <summary>
        /// Gets or sets the window position.
        /// </summary>
        /// <value>The window position.</value>
        public virtual DockWindowPosition Position
        {
            get
            {
                return _position;
            }
            set
            {
                if (_position == value)
                {
                    return;
                }

                _position = value;
                if (Panel != null)
                {
                    Panel.PerformLayout();
                }
            }
        }

        /// <summary>
        /// Gets the selected item.
        /// </summary>
        /// <value>The selected item.</value>
        public virtual DockItem SelectedItem
        {
            get
            {
                // Items is null until the constructor assigns it, and this getter may be reached
                // before that.
                if (Items == null)
                {
                    return null;
                }

                // Returns the first selected item in collection order.
                foreach (DockItem item in Items)
                {
                    if (item.Selected)
                    {
                        return item;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Creates the <see cref="DockCaption"/>.
        /// </summary>
        /// <returns>A new created <see cref="DockCaption"/>.</returns>
        protected virtual DockCaption CreateCaption()
        {
            return new DockCaption(this);
        }

        /// <summary>
        /// Creates the <see cref="DockTabsList"/>.
        /// </summary>
        /// <returns>A new created <see cref="DockTabsList"/>.</returns>
        protected virtual DockTabsList CreateTabsList()
        {
            return new DockTabsList(this);
        }

        /// <summary>
        /// Creates the <see cref="DockChildPanel"/>.
        /// </summary>
        /// <returns>A new created <see cref="DockChildPanel"/>.</returns>
        protected virtual DockChildPanel CreateChildPanel()
        {
            return new DockChildPanel(this);
        }

        /// <summary>
        /// The caption shows the selected item and its title.
        /// </summary>
        DockItem IDockCaptionOwner.Item
        {
            get
            {
                return SelectedItem;
            }
        }

        string IDockCaptionOwner.Title
        {
            get
            {
                if (SelectedItem != null)
                {
                    return SelectedItem.Title;
                }

                return null;
            }
        }
    }
}
