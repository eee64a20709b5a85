/*
 * Hosts dockable windows inside a user control that is laid out as a 3×3 TableLayoutPanel.
 * Auto-hide tab strips sit in the edge cells, and the centre cell holds a tree of SplitContainers
 * built from the docked windows. Each non-Bounds layout pass throws away that centre control and
 * rebuilds it from Windows, using the nested SplitLayout helper, and resizes the edge strips to
 * match the auto-hide windows. CreateHandle sets a one-shot flag so that the next OnLayout applies
 * stored splitter distances. SaveLayout and LoadLayout write and read the window arrangement as
 * XML, resolving relative-position indices only after every window of a list has been created.
 * Item closing goes through CanCloseItem, then ItemIsClosed, which raise ItemClosing and
 * ItemClosed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace GalreTo.Runtime.Design
{
    /// <summary>
    /// Acts as the IDockWindowOwner for its windows. Through that interface, Panel is the control
    /// itself and PerformLayout triggers a full rebuild of the docked and auto-hide areas.
    /// </summary>
    public class DockPanel : UserControl, IDockWindowOwner
    {
        /// <summary>
        /// Resource names are formed from the namespace of DockPanel plus a file name, so the
        /// bitmaps must be embedded under that namespace. Only the caption strip passes through
        /// GetImageList, which accepts a missing resource stream.
        /// </summary>
        static DockPanel()
        {
            string resourceName = typeof(DockPanel).Namespace;

            CaptionImages = GetImageList(typeof(DockPanel).Assembly.GetManifestResourceStream(resourceName + ".DockPanelImages.bmp"));
            DockDropCenterImage = System.Drawing.Image.FromStream(typeof(DockPanel).Assembly.GetManifestResourceStream(resourceName + ".DockDropCenter.bmp"));
            DockDropTopImage = System.Drawing.Image.FromStream(typeof(DockPanel).Assembly.GetManifestResourceStream(resourceName + ".DockDropTop.bmp"));
            DockDropBottomImage = System.Drawing.Image.FromStream(typeof(DockPanel).Assembly.GetManifestResourceStream(resourceName + ".DockDropBottom.bmp"));
            DockDropLeftImage = System.Drawing.Image.FromStream(typeof(DockPanel).Assembly.GetManifestResourceStream(resourceName + ".DockDropLeft.bmp"));
            DockDropRightImage = System.Drawing.Image.FromStream(typeof(DockPanel).Assembly.GetManifestResourceStream(resourceName + ".DockDropRight.bmp"));
        }

        /// <summary>
        /// The two collections are created first because the TabsListHeight and TabsListPadding
        /// setters loop over Windows. TabsListHeight is set before BackPanel so that the edge row
        /// and column styles can use its value.
        /// </summary>
        public DockPanel()
        {
            Windows = new DockWindowCollection(this);
            FloatWindows = new DockFloatWindowCollection(this);

            TabsListHeight = TabsListHeightDefault;
            CaptionHeight = CaptionHeightDefault;

            // The auto-hide window is not added to Controls here. CreateHandle later attaches its
            // handle under the panel's handle.
            AutoHideWindow = CreateAutoHideWindow();
            AutoHideWindow.Width = 100;
            AutoHideWindow.Height = 100;

            BackPanel = new DockLayoutPanel();
            BackPanel.Dock = DockStyle.Fill;
            BackPanel.Padding = new Padding(0);
            BackPanel.Margin = new Padding(0);
            // The centre column and row take 100% of the space. Each edge takes TabsListHeight
            // pixels, 20 by default, until ComputeAutoHideWindows sets it to 0 or back to
            // TabsListHeight.
            BackPanel.ColumnCount = 3;
            BackPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, TabsListHeight));
            BackPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100.0f));
            BackPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, TabsListHeight));
            BackPanel.RowCount = 3;
            BackPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, TabsListHeight));
            BackPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100.0f));
            BackPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, TabsListHeight));

            // The array order is Top=0, Bottom=1, Left=2, Right=3. The Top…Right properties and
            // ComputeAutoHideWindows all rely on these indices.
            _autoHidePanels = new DockAutoHidePanel[4];
            _autoHidePanels[0] = CreateAutoHidePanel(DockWindowPosition.Top);
            _autoHidePanels[1] = CreateAutoHidePanel(DockWindowPosition.Bottom);
            _autoHidePanels[2] = CreateAutoHidePanel(DockWindowPosition.Left);
            _autoHidePanels[3] = CreateAutoHidePanel(DockWindowPosition.Right);

            // The left and right strips span all three rows and so also cover the corner cells.
            // The top and bottom strips occupy only the middle column.
            BackPanel.Controls.Add(_autoHidePanels[2], 0, 0);
            BackPanel.SetRowSpan(_autoHidePanels[2], 3);

            BackPanel.Controls.Add(_autoHidePanels[3], 2, 0);
            BackPanel.SetRowSpan(_autoHidePanels[3], 3);

            BackPanel.Controls.Add(_autoHidePanels[0], 1, 0);
            BackPanel.Controls.Add(_autoHidePanels[1], 1, 2);

            Controls.Add(BackPanel);

            TabsListPadding = new Padding(3, 3, 0, 3);
            Font = new System.Drawing.Font("Tahoma", 8.25f);

            // Double buffering together with painting only in WM_PAINT reduces flicker when the
            // panel redraws itself.
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.UserPaint, true);
        }

        public static System.Drawing.Image DockDropCenterImage { get; private set; }

        public static System.Drawing.Image DockDropTopImage { get; private set; }

        public static System.Drawing.Image DockDropBottomImage { get; private set; }

        public static System.Drawing.Image DockDropLeftImage { get; private set; }

        public static System.Drawing.Image DockDropRightImage { get; private set; }

        public static System.Windows.Forms.ImageList CaptionImages { get; private set; }

        /// <summary>
        /// Cuts the bitmap strip into 16×16 images, so a 64×16 bitmap yields four images, and makes
        /// magenta pixels transparent. A null stream gives back an empty ImageList rather than
        /// throwing.
        /// </summary>
        private static System.Windows.Forms.ImageList GetImageList(System.IO.Stream imageStream)
        {
            ImageList imageList = new ImageList();

            if (imageStream == null)
                return imageList;

            imageList.ColorDepth = ColorDepth.Depth24Bit;
            imageList.ImageSize = new Size(16, 16);
            Bitmap bmp = new Bitmap(imageStream);
            imageList.Images.AddStrip(bmp);
            imageList.TransparentColor = Color.Magenta;

            return imageList;
        }

        public TableLayoutPanel BackPanel { get; private set; }

        public DockWindowCollection Windows { get; private set; }

        public DockFloatWindowCollection FloatWindows { get; private set; }

        public DockAutoHideWindow AutoHideWindow { get; private set; }

        /// <summary>
        /// Lazily yields the items of each window in Windows, followed by the items of every window
        /// of every float window. GetItem depends on this order, so a name found in both places
        /// resolves to the docked item.
        /// </summary>
        public IEnumerable<DockItem> AllItems
        {
            get
            {
                foreach (DockWindow window in Windows)
                {
                    foreach (DockItem item in window.Items)
                        yield return item;
                }

                foreach (DockFloatWindow floatWindow in FloatWindows)
                {
                    foreach (DockWindow window in floatWindow.Windows)
                    {
                        foreach (DockItem item in window.Items)
                            yield return item;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the internal array itself rather than a copy, indexed in the Top, Bottom, Left,
        /// Right order set up in the constructor.
        /// </summary>
        public DockAutoHidePanel[] AutoHidePanels
        {
            get { return _autoHidePanels; }
        }

        public DockAutoHidePanel TopAutoHidePanel
        {
            get { return _autoHidePanels[0]; }
        }

        public DockAutoHidePanel BottomAutoHidePanel
        {
            get { return _autoHidePanels[1]; }
        }

        public DockAutoHidePanel LeftAutoHidePanel
        {
            get { return _autoHidePanels[2]; }
        }

        public DockAutoHidePanel RightAutoHidePanel
        {
            get { return _autoHidePanels[3]; }
        }
        
        #region Tabs and Caption

        // Captions
        public virtual Brush WindowCaption
        {
            // The brush is created on first use. Dispose later checks IsImmutable so that a shared
            // system brush is not disposed.
            get { return _windowCaption ?? (_windowCaption = SystemBrushes.ActiveCaption); }
        }

        public virtual Brush CapturedWindowCaption
        {
            // The brush is created once per panel and released in Dispose.
            get { return _capturedWindowCaption ?? (_capturedWindowCaption = new SolidBrush(System.Drawing.Color.FromArgb(255, 99, 204, 255))); }
        }

        public virtual Brush WindowCaptionText
        {
            get
            {
                if (_windowCaptionText == null)
                    _windowCaptionText = SystemBrushes.ActiveCaptionText;

                return _windowCaptionText;
            }
        }

        public virtual Pen WindowBorderPen
        {
            get
            {
                if (_windowBorderPen == null)
                    _windowBorderPen = new Pen(Color.Gray, 1.0f);

                return _windowBorderPen;
            }
        }

        private Pen _windowBorderPen;
        private Brush _windowCaption;
        private Brush _capturedWindowCaption;
        private Brush _windowCaptionText;

        /// <summary>
        /// Setting an equal value does nothing. Otherwise the tab list of each window in Windows is
        /// laid out again to apply the new padding.
        /// </summary>
        public virtual Padding TabsListPadding
        {
            get { return _tabsListPadding; }
            set
            {
                if (_tabsListPadding == value)
                    return;

                _tabsListPadding = value;

                foreach (DockWindow item in Windows)
                    item.TabsList.PerformLayout();
            }
        }

        /// <summary>
        /// Zero or a negative value throws ArgumentException, and an equal value does nothing. The
        /// new height is pushed to every window in Windows. The edge strips of BackPanel pick up
        /// the value on the next ComputeAutoHideWindows.
        /// </summary>
        public virtual int TabsListHeight
        {
            get { return _tabsListHeight; }
            set
            {
                if (value <= 0)
                    throw new ArgumentException(null, "value");

                if (_tabsListHeight == value)
                    return;

                _tabsListHeight = value;
                foreach (var item in Windows)
                    item.SetTabsListHeight(_tabsListHeight);
            }
        }

        /// <summary>
        /// Follows the same rules as TabsListHeight: only positive values are accepted, an
        /// unchanged value is a no-op, and the value is pushed to each window in Windows.
        /// </summary>
        public virtual int CaptionHeight
        {
            get { return _captionHeight; }
            set
            {
                if (value <= 0)
                    throw new ArgumentException(null, "value");

                if (_captionHeight == value)
                    return;

                _captionHeight = value;
                foreach (var item in Windows)
                    item.SetCaptionHeight(_captionHeight);
            }
        }

        const int TabsListHeightDefault = 20;
        const int CaptionHeightDefault = 20;

        private int _tabsListHeight;
        private int _captionHeight;
        private Padding _tabsListPadding;
        #endregion

        /// <summary>
        /// Checks only Dock-mode windows in Windows and returns the first one whose screen
        /// rectangle contains the point, or null. For example, a window whose client origin maps to
        /// screen (100,50) with size 200×100 contains the point (150,80).
        /// </summary>
        public DockWindow GetWindowFromPoint(Point screenLocation)
        {
            foreach (DockWindow item in Windows)
            {
                if (item.Mode == DockWindowMode.Dock)
                {
                    Rectangle r = new Rectangle(item.PointToScreen(Point.Empty), item.Size);
                    if (r.Contains(screenLocation))
                        return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Unlike GetWindowFromPoint, this tests the point against the window's Location and Size
        /// as they are, without calling PointToScreen, and returns the first hit or null.
        /// </summary>
        public DockFloatWindow GetFloatWindowFromPoint(Point screenLocation)
        {
            foreach (DockFloatWindow item in FloatWindows)
            {
                Rectangle r = new Rectangle(item.Location, item.Size);
                if (r.Contains(screenLocation))
                    return item;
            }

            return null;
        }

        public event EventHandler<DockItemEventArgs> ItemClosing;

        public event EventHandler<DockItemEventArgs> ItemClosed;

        /// <summary>
        /// A null name throws. A name that matches no item is ignored silently. Otherwise closing
        /// is handed to the item itself.
        /// </summary>
        public virtual void CloseItem(string name)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            DockItem item = GetItem(name);
            if (item == null)
                return;
            item.Close();
        }

        /// <summary>
        /// Performs a linear search with string ==, so the comparison is case-sensitive, and
        /// returns the first match in AllItems order or null.
        /// </summary>
        public virtual DockItem GetItem(string name)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            foreach (DockItem item in AllItems)
            {
                if (item.Name == name)
                    return item;
            }

            return null;
        }

        /// <summary>
        /// The loop closes float windows taken from a copy of FloatWindows, so it does not
        /// enumerate the collection that Close may change. The collection itself is emptied
        /// afterwards.
        /// </summary>
        public virtual void Clear()
        {
            Windows.Clear();

            foreach (DockFloatWindow window in new List<DockFloatWindow>(FloatWindows))
                window.Close();
            FloatWindows.Clear();
        }

        /// <summary>
        /// Top and Bottom map to Horizontal, which makes a SplitContainer stack its two panels one
        /// above the other. Every other position maps to Vertical, which puts the panels side by
        /// side.
        /// </summary>
        private static Orientation OrientationFromDock(DockWindowPosition dock)
        {
            if (dock == DockWindowPosition.Bottom || dock == DockWindowPosition.Top)
                return Orientation.Horizontal;

            return Orientation.Vertical;
        }

        /// <summary>
        /// All four entries share one click handler. Each entry carries its DockWindowMenuItem in
        /// Tag so the handler can tell which action was picked.
        /// </summary>
        protected internal virtual ContextMenuStrip CreateContextMenu(EventHandler onItemClick)
        {
            ContextMenuStrip menu = new ContextMenuStrip();
            menu.Items.Add("&Float", null, onItemClick).Tag = DockWindowMenuItem.Float;
            menu.Items.Add("&Dock", null, onItemClick).Tag = DockWindowMenuItem.Dock;
            menu.Items.Add("&Auto Hide", null, onItemClick).Tag = DockWindowMenuItem.AutoHide;
            menu.Items.Add("&Hide", null, onItemClick).Tag = DockWindowMenuItem.Hide;

            return menu;
        }

        /// <summary>
        /// The factory methods from here to CreateSelectionForm are virtual, so a subclass can
        /// supply its own float, drop and selection forms.
        /// </summary>
        protected internal virtual DockFloatWindow CreateFloatWindow()
        {
            return new DockFloatWindow();
        }

        protected internal virtual DockDropForm CreateDropForm(Point locationOffset)
        {
            return new DockDropForm(this, locationOffset);
        }

        protected internal virtual DockFloatDropForm CreateFloatDropForm()
        {
            return new DockFloatDropForm(this);
        }

        /// <summary>
        /// Crée un <see cref="System.Windows.Forms.Form"/> représentant la zone de sélection.
        /// </summary>
        protected internal virtual Form CreateSelectionForm()
        {
            return new DockDropSelectionForm();
        }

        /// <summary>
        /// The flag is cleared before use so that the stored distances are applied only once after
        /// CreateHandle. Layouts that only change Bounds stop after that step and keep the current
        /// split tree. Any other layout, including PerformLayout(null, null), rebuilds the centre
        /// and the edge strips and hides the auto-hide window.
        /// </summary>
        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);

            if (_distancesSetup)
            {
                _distancesSetup = false;
                SplitLayout.SetupDistances(BackPanel.GetControlFromPosition(1, 1));
            }

            if (e.AffectedProperty == "Bounds")
                return;

            ComputeDockedWindows();
            ComputeAutoHideWindows();

            if (AutoHideWindow != null)
            {
                AutoHideWindow.Visible = false;
            }
        }

        /// <summary>
        /// The location is captured before Show and written back afterwards, so each float window
        /// ends where it was, whatever position Show gives it.
        /// </summary>
        protected internal virtual void ComputeFloatWindows()
        {
            foreach (DockFloatWindow window in FloatWindows)
            {
                Point location = window.Location;
                window.Show();
                window.Location = location;
            }
        }

        /// <summary>
        /// Yields only the AutoHide-mode windows that still hold at least one item. Empty windows
        /// add no tab strip.
        /// </summary>
        public IEnumerable<DockWindow> AutoHideWindows
        {
            get
            {
                foreach (DockWindow window in Windows)
                {
                    if (window.Mode != DockWindowMode.AutoHide || window.Items.Count == 0)
                        continue;

                    yield return window;
                }
            }
        }

        /// <summary>
        /// Each edge gets TabsListHeight pixels if any auto-hide window sits there, or 0 to
        /// collapse that strip. Any position other than Top, Bottom or Right is counted as Left.
        /// For example, one auto-hide window at Right with a height of 20 gives a right column of
        /// 20 and 0 everywhere else. A style is changed, and its strip laid out and repainted, only
        /// when its size actually differs.
        /// </summary>
        protected internal virtual void ComputeAutoHideWindows()
        {
            List<DockWindow> autoHideWindows = new List<DockWindow>(AutoHideWindows);
            int topSize = 0, bottomSize = 0, leftSize = 0, rightSize = 0;

            foreach (DockWindow window in autoHideWindows)
            {
                switch (window.Position)
                {
                    case DockWindowPosition.Top:
                        topSize = TabsListHeight;
                        break;
                    case DockWindowPosition.Bottom:
                        bottomSize = TabsListHeight;
                        break;
                    default:
                        leftSize = TabsListHeight;
                        break;
                    case DockWindowPosition.Right:
                        rightSize = TabsListHeight;
                        break;
                }
            }

            if (topSize != BackPanel.RowStyles[0].Height)
            {
                BackPanel.RowStyles[0].Height = topSize;
                TopAutoHidePanel.PerformLayout();
                TopAutoHidePanel.Invalidate();
            }

            if (bottomSize != BackPanel.RowStyles[2].Height)
            {
                BackPanel.RowStyles[2].Height = bottomSize;
                BottomAutoHidePanel.PerformLayout();
                BottomAutoHidePanel.Invalidate();
            }

            if (leftSize != BackPanel.ColumnStyles[0].Width)
            {
                BackPanel.ColumnStyles[0].Width = leftSize;
                LeftAutoHidePanel.PerformLayout();
                LeftAutoHidePanel.Invalidate();
            }

            if (rightSize != BackPanel.ColumnStyles[2].Width)
            {
                BackPanel.ColumnStyles[2].Width = rightSize;
                RightAutoHidePanel.PerformLayout();
                RightAutoHidePanel.Invalidate();
            }
        }

        protected virtual DockAutoHideWindow CreateAutoHideWindow()
        {
            return new DockAutoHideWindow(this);
        }

        protected virtual DockAutoHidePanel CreateAutoHidePanel(DockWindowPosition position)
        {
            return new DockAutoHidePanel(this, position);
        }

        /// <summary>
        /// Returns null for a null sequence or for a tree with no windows in it. Otherwise it
        /// returns a single DockWindow or a root SplitContainer.
        /// </summary>
        protected internal virtual Control BuildSplitWindowsControl(IEnumerable<DockWindow> windows)
        {
            if (windows == null)
                return null;

            SplitLayout split = SplitLayout.BuildLayout(windows);
            if (SplitLayout.IsNull(split))
                return null;

            return split.BuildControl(BackColor);
        }

        /// <summary>
        /// A binary layout tree. Each panel holds a DockWindow, a nested SplitLayout, or null.
        /// Orientation applies to the SplitContainer built for this node.
        /// </summary>
        private class SplitLayout
        {
            public object Panel1;
            public object Panel2;
            public Orientation Orientation;

            public override string ToString()
            {
                return Orientation + ":" + Panel1 + ":" + Panel2;
            }

            /// <summary>
            /// Searches depth-first, Panel1's subtree before Panel2's. It returns the node whose
            /// own panel holds the window and sets p1 to true when that panel is Panel1. When
            /// nothing is found it returns null with p1 false.
            /// </summary>
            private SplitLayout FindWindow(DockWindow window, out bool p1)
            {
                if (window.Equals(Panel1))
                {
                    p1 = true;
                    return this;
                }

                if (window.Equals(Panel2))
                {
                    p1 = false;
                    return this;
                }

                SplitLayout split = Panel1 as SplitLayout;

                if (split != null)
                {
                    SplitLayout result = split.FindWindow(window, out p1);
                    if (result != null)
                        return result;
                }

                split = Panel2 as SplitLayout;

                if (split != null)
                {
                    SplitLayout result = split.FindWindow(window, out p1);
                    if (result != null)
                        return result;
                }

                p1 = false;
                return null;
            }

            /// <summary>
            /// Null counts as empty, and so does a SplitLayout with both panels null. Any other
            /// object, such as a DockWindow, counts as non-empty. A node whose only child is an
            /// empty SplitLayout is not empty by this test.
            /// </summary>
            public static bool IsNull(object split)
            {
                if (split == null)
                    return true;

                SplitLayout layout = split as SplitLayout;
                if (layout == null)
                    return false;

                return layout.Panel1 == null && layout.Panel2 == null;
            }

            /// <summary>
            /// The first pass handles windows without an anchor, wrapping the whole tree built so
            /// far. Left and Top windows go into Panel1 with the tree in Panel2, and Bottom and
            /// Right windows the other way round, so later windows end up outermost. For example, A
            /// at Left then B at Bottom gives {Horizontal, {Vertical, A, empty}, B}. The starting
            /// empty node is what BuildControl later collapses away.
            /// </summary>
            public static SplitLayout BuildLayout(IEnumerable<DockWindow> windows)
            {
                SplitLayout defaultLayout = new SplitLayout();

                foreach (DockWindow window in windows)
                {
                    if (window.PositionRelativeTo == null)
                    {
                        SplitLayout newLayout = new SplitLayout();
                        newLayout.Orientation = OrientationFromDock(window.Position);

                        if (window.Position == DockWindowPosition.Left || window.Position == DockWindowPosition.Top)
                        {
                            newLayout.Panel1 = window;
                            newLayout.Panel2 = defaultLayout;
                        }
                        else
                        {
                            newLayout.Panel1 = defaultLayout;
                            newLayout.Panel2 = window;
                        }

                        defaultLayout = newLayout;
                    }
                }

                // The second pass inserts windows that have an anchor. Each one splits the slot
                // that holds its anchor. The pass repeats because an anchor may itself be placed
                // later. Windows whose anchor never reaches the tree, such as an anchor that is
                // not among these windows, are left out.
                bool missingWindow = false;
                bool placedWindow;
                do
                {
                    placedWindow = false;
                    missingWindow = false;

                    foreach (DockWindow window in windows)
                    {
                        if (window.PositionRelativeTo != null)
                        {
                            bool p1;
                            if (defaultLayout.FindWindow(window, out p1) != null)
                                continue;

                            SplitLayout layout = defaultLayout.FindWindow(window.PositionRelativeTo, out p1);

                            if (layout == null)
                            {
                                missingWindow = true;
                                continue;
                            }

                            // Windows already in the tree are skipped and missingWindow resets on
                            // every pass, so this loop ends once a pass places nothing or misses
                            // no anchor.
                            SplitLayout newLayout = new SplitLayout();
                            newLayout.Orientation = OrientationFromDock(window.Position);

                            // The anchor sits at layout.Panel1 when p1 is true, otherwise at
                            // layout.Panel2. For example, window W at Right anchored to A in
                            // Panel1 turns that slot into {Vertical, A, W}.
                            if (window.Position == DockWindowPosition.Left || window.Position == DockWindowPosition.Top)
                            {
                                newLayout.Panel1 = window;
                                newLayout.Panel2 = p1 ? layout.Panel1 : layout.Panel2;
                            }
                            else
                            {
                                newLayout.Panel1 = p1 ? layout.Panel1 : layout.Panel2;
                                newLayout.Panel2 = window;
                            }

                            if (p1)
                                layout.Panel1 = newLayout;
                            else
                                layout.Panel2 = newLayout;

                            placedWindow = true;
                        }
                    }
                }
                while (missingWindow && placedWindow);

                return defaultLayout;
            }

            /// <summary>
            /// Walks the SplitContainer tree recursively. A container's splitter distance comes
            /// from the first DockWindow in Panel1 if its stored distance is positive, otherwise
            /// from the first one in Panel2. It then descends into the first control of each panel,
            /// which may be a nested SplitContainer.
            /// </summary>
            public static void SetupDistances(Control control)
            {
                SplitContainer split = control as SplitContainer;
                if (split == null)
                    return;

                DockWindow window;
                window = split.Panel1.Controls.Count > 0 ? split.Panel1.Controls[0] as DockWindow : null;

                if ((window != null) && (window._distance > 0))
                {
                    split.SplitterDistance = window._distance;
                }
                else
                {
                    window = split.Panel2.Controls.Count > 0 ? split.Panel2.Controls[0] as DockWindow : null;
                    if ((window != null) && (window._distance > 0))
                    {
                        split.SplitterDistance = window._distance;
                    }
                }

                if (split.Panel1.Controls.Count > 0)
                {
                    SetupDistances(split.Panel1.Controls[0]);
                }

                if (split.Panel2.Controls.Count > 0)
                {
                    SetupDistances(split.Panel2.Controls[0]);
                }
            }

            /// <summary>
            /// A node with one empty side collapses into the content of its other side, so no
            /// SplitContainer is ever created with a single child. When both sides have content, a
            /// filled, margin-free SplitContainer is created with this node's Orientation. Adding a
            /// DockWindow to a panel's Controls moves it out of whatever parent it had before.
            /// </summary>
            public Control BuildControl(Color backColor)
            {
                DockWindow window;
                if (IsNull(Panel2))
                {
                    if (IsNull(Panel1))
                        return null;

                    window = Panel1 as DockWindow;
                    if (window != null)
                        return window;

                    return ((SplitLayout)Panel1).BuildControl(backColor);
                }

                if (IsNull(Panel1))
                {
                    window = Panel2 as DockWindow;
                    if (window != null)
                        return window;

                    return ((SplitLayout)Panel2).BuildControl(backColor);
                }

                SplitContainer split = new SplitContainer();
                split.Dock = DockStyle.Fill;
                split.Margin = new Padding(0);
                split.BackColor = backColor;
                split.Orientation = Orientation;

                window = Panel1 as DockWindow;
                if (window != null)
                {
                    split.Panel1.Controls.Add(window);
                }
                else
                {
                    Control control = ((SplitLayout)Panel1).BuildControl(backColor);
                    if (control != null)
                        split.Panel1.Controls.Add(control);
                }

                window = Panel2 as DockWindow;
                if (window != null)
                {
                    split.Panel2.Controls.Add(window);
                }
                else
                {
                    Control control = ((SplitLayout)Panel2).BuildControl(backColor);
                    if (control != null)
                        split.Panel2.Controls.Add(control);
                }

                return split;
            }
        }

        /// <summary>
        /// Yields Dock-mode windows that have at least one item and whose owner is not a float
        /// window.
        /// </summary>
        public IEnumerable<DockWindow> DockedWindows
        {
            get
            {
                foreach (DockWindow window in Windows)
                {
                    if (window.Mode != DockWindowMode.Dock || window.Items.Count == 0 || (window.Owner is DockFloatWindow))
                        continue;

                    yield return window;
                }
            }
        }

        /// <summary>
        /// Always removes the current centre-cell control before building a new one from
        /// DockedWindows. With no docked windows the centre cell stays empty.
        /// </summary>
        protected internal virtual void ComputeDockedWindows()
        {
            Control control = BackPanel.GetControlFromPosition(1, 1);
            if (control != null)
                BackPanel.Controls.Remove(control);

            control = BuildSplitWindowsControl(DockedWindows);

            if (control == null)
                return;

            BackPanel.Controls.Add(control, 1, 1);
        }

        /// <summary>
        /// Raised after an item has closed, with the panel as the sender.
        /// </summary>
        internal void ItemIsClosed(DockItem item)
        {
            DockItemEventArgs e = new DockItemEventArgs(item);
            OnItemClosed(this, e);
        }

        /// <summary>
        /// Returns true unless some ItemClosing handler sets Cancel. With no handlers attached,
        /// closing is always allowed.
        /// </summary>
        internal bool CanCloseItem(DockItem item)
        {
            DockItemEventArgs e = new DockItemEventArgs(item);
            OnItemClosing(this, e);

            return !e.Cancel;
        }

        /// <summary>
        /// The delegate is copied to a local first, so an unsubscribe between the null check and
        /// the call cannot leave a null delegate to invoke.
        /// </summary>
        protected virtual void OnItemClosing(object sender, DockItemEventArgs e)
        {
            EventHandler<DockItemEventArgs> handler = ItemClosing;
            if (handler != null)
                handler(sender, e);
        }

        protected virtual void OnItemClosed(object sender, DockItemEventArgs e)
        {
            EventHandler<DockItemEventArgs> handler = ItemClosed;
            if (handler != null)
                handler(sender, e);
        }

        /// <summary>
        /// A null layout leaves the document empty, so both collections are cleared and nothing is
        /// loaded. Only window elements under a root named panel are read.
        /// </summary>
        public virtual void LoadLayout(string layout)
        {
            System.Xml.XmlDocument document = new System.Xml.XmlDocument();

            if (layout != null)
                document.LoadXml(layout);

            Windows.Clear();
            FloatWindows.Clear();

            foreach (System.Xml.XmlNode node in document.SelectNodes("panel/window"))
            {
                System.Xml.XmlElement element = node as System.Xml.XmlElement;
                if (element == null)
                    continue;

                DockWindow window = new DockWindow();
                LoadWindowLayout(window, element);
                Windows.Add(window);
            }

            // All windows are created before the relativeTo indices are resolved, so an index may
            // refer to a later window. An index outside 0..Count-1, including the default -1,
            // leaves PositionRelativeTo unset. For example, relativeTo="2" with three windows
            // resolves to Windows[2]. The raw distance is also kept for SetupDistances, which uses
            // it only when it is positive.
            foreach (DockWindow window in Windows)
            {
                if (window._positionRelativeToIndex >= 0 && window._positionRelativeToIndex < Windows.Count)
                    window.PositionRelativeTo = Windows[window._positionRelativeToIndex];
                if (window._distance >= 0)
                    window.SplitterDistance = window._distance;
            }

            // The bounds attribute is parsed with RectangleConverter as x, y, width and height.
            // Within a float window, relativeTo indices refer to that float window's own list of
            // windows, and only the anchors are resolved there.
            foreach (System.Xml.XmlNode node in document.SelectNodes("panel/float"))
            {
                DockFloatWindow window = new DockFloatWindow();
                string floatBounds = GalreTo.Runtime.Utilities.XmlUtilities.GetAttribute<string>(node, "bounds", null);
                if (!string.IsNullOrEmpty(floatBounds))
                    window.Bounds = (Rectangle)new RectangleConverter().ConvertFrom(floatBounds);

                FloatWindows.Add(window);

                foreach (System.Xml.XmlNode node2 in node.SelectNodes("window"))
                {
                    System.Xml.XmlElement element2 = node2 as System.Xml.XmlElement;
                    if (element2 == null)
                        continue;

                    DockWindow window2 = new DockWindow();
                    LoadWindowLayout(window2, element2);
                    window.Windows.Add(window2);
                }

                foreach (DockWindow window2 in window.Windows)
                {
                    if (window2._positionRelativeToIndex >= 0 && window2._positionRelativeToIndex < window.Windows.Count)
                        window2.PositionRelativeTo = window.Windows[window2._positionRelativeToIndex];
                }
            }
        }

        /// <summary>
        /// The name is set only when Nullify returns a non-null value. floatBounds is parsed only
        /// when present. autoHideSize defaults to -1, so only a positive size is applied.
        /// </summary>
        protected virtual void LoadItemLayout(DockItem item, System.Xml.XmlElement element)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            if (element == null)
                throw new ArgumentNullException("node");

            string name = GalreTo.Runtime.Utilities.ConvertUtilities.Nullify(GalreTo.Runtime.Utilities.XmlUtilities.GetAttribute<string>(element, "name", null), true);
            if (name != null)
                item.Name = name;

            string s = GalreTo.Runtime.Utilities.XmlUtilities.GetAttribute<string>(element, "floatBounds", null);
            if (!string.IsNullOrEmpty(s))
                item.FloatBounds = (Rectangle)new RectangleConverter().ConvertFrom(s);

            int i = GalreTo.Runtime.Utilities.XmlUtilities.GetAttribute<int>(element, "autoHideSize", -1);
            if (i > 0)
                item.AutoHideSize = i;
        }

        /// <summary>
        /// Mode and Position are read with defaults of Dock and Top, which SaveWindowLayout relies
        /// on when it leaves mode out. relativeTo and distance are kept raw, -1 when missing, for
        /// LoadLayout to resolve after all windows exist. Each child item element becomes a new
        /// DockItem.
        /// </summary>
        protected virtual void LoadWindowLayout(DockWindow window, System.Xml.XmlElement element)
        {
            if (window == null)
                throw new ArgumentNullException("window");

            if (element == null)
                throw new ArgumentNullException("node");

            window.Mode = GalreTo.Runtime.Utilities.XmlUtilities.GetAttribute<DockWindowMode>(element, "mode", DockWindowMode.Dock);
            window.Position = GalreTo.Runtime.Utilities.XmlUtilities.GetAttribute<DockWindowPosition>(element, "position", DockWindowPosition.Top);

            string name = GalreTo.Runtime.Utilities.ConvertUtilities.Nullify(GalreTo.Runtime.Utilities.XmlUtilities.GetAttribute<string>(element, "name", null), true);
            if (name != null)
                window.Name = name;

            window._positionRelativeToIndex = GalreTo.Runtime.Utilities.XmlUtilities.GetAttribute<int>(element, "relativeTo", -1);
            window._distance = GalreTo.Runtime.Utilities.XmlUtilities.GetAttribute<int>(element, "distance", -1);

            foreach (System.Xml.XmlNode node in element.SelectNodes("item"))
            {
                System.Xml.XmlElement element2 = node as System.Xml.XmlElement;
                if (element2 == null)
                    continue;

                DockItem item = new DockItem();
                LoadItemLayout(item, element2);
                window.Items.Add(item);
            }
        }

        /// <summary>
        /// autoHideSize is always written, but LoadItemLayout applies it only when positive. The
        /// name and floatBounds are written only when they are non-empty.
        /// </summary>
        protected virtual void SaveItemLayout(DockItem item, System.Xml.XmlElement element)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            if (element == null)
                throw new ArgumentNullException("element");

            if (!String.IsNullOrEmpty(item.Name))
                GalreTo.Runtime.Utilities.XmlUtilities.SetAttribute(element, "name", item.Name);

            GalreTo.Runtime.Utilities.XmlUtilities.SetAttribute(element, "autoHideSize", item.AutoHideSize.ToString());

            if (!item.FloatBounds.IsEmpty)
                GalreTo.Runtime.Utilities.XmlUtilities.SetAttribute(element, "floatBounds", (string)new RectangleConverter().ConvertTo(item.FloatBounds, typeof(string)));
        }

        /// <summary>
        /// position and distance are always written, while mode is written only when it is not
        /// Dock, the value LoadWindowLayout falls back to. The anchor is stored as its Index, which
        /// LoadLayout reads back as a position in the same list of windows.
        /// </summary>
        protected virtual void SaveWindowLayout(DockWindow window, System.Xml.XmlElement element)
        {
            if (window == null)
                throw new ArgumentNullException("window");

            if (element == null)
                throw new ArgumentNullException("element");

            if (!string.IsNullOrEmpty(window.Name))
                GalreTo.Runtime.Utilities.XmlUtilities.SetAttribute(element, "name", window.Name);

            GalreTo.Runtime.Utilities.XmlUtilities.SetAttribute(element, "position", window.Position.ToString());
            GalreTo.Runtime.Utilities.XmlUtilities.SetAttribute(element, "distance", window.SplitterDistance.ToString());

            if (window.Mode != DockWindowMode.Dock)
                GalreTo.Runtime.Utilities.XmlUtilities.SetAttribute(element, "mode", window.Mode.ToString());

            if (window.PositionRelativeTo != null)
                GalreTo.Runtime.Utilities.XmlUtilities.SetAttribute(element, "relativeTo", window.PositionRelativeTo.Index.ToString());

            foreach (DockItem item in window.Items)
            {
                System.Xml.XmlElement itemNode = element.OwnerDocument.CreateElement("item");
                SaveItemLayout(item, itemNode);
                element.AppendChild(itemNode);
            }
        }

        /// <summary>
        /// Writes the root panel element with a window element for each entry of Windows, then a
        /// float element carrying bounds and nested window elements for each float window. It
        /// returns the XML text in the shape that LoadLayout reads.
        /// </summary>
        public virtual string SaveLayout()
        {
            System.Xml.XmlDocument document = new System.Xml.XmlDocument();
            document.LoadXml("<panel/>");

            foreach (DockWindow window in Windows)
            {
                System.Xml.XmlElement windowNode = document.CreateElement("window");
                SaveWindowLayout(window, windowNode);
                document.DocumentElement.AppendChild(windowNode);
            }

            foreach (DockFloatWindow fwindow in FloatWindows)
            {
                System.Xml.XmlElement windowNode = document.CreateElement("float");
                GalreTo.Runtime.Utilities.XmlUtilities.SetAttribute(windowNode, "bounds", (string)new RectangleConverter().ConvertTo(fwindow.Bounds, typeof(string)));

                foreach (DockWindow window in fwindow.Windows)
                {
                    System.Xml.XmlElement windowNode2 = document.CreateElement("window");
                    SaveWindowLayout(window, windowNode2);
                    windowNode.AppendChild(windowNode2);
                }

                document.DocumentElement.AppendChild(windowNode);
            }

            return document.OuterXml;
        }

        /// <summary>
        /// Once the panel has a handle, the auto-hide window's handle is attached under it. Each
        /// float window is owned by the form that contains the panel. The flag makes the next
        /// OnLayout apply stored splitter distances.
        /// </summary>
        protected override void CreateHandle()
        {
            base.CreateHandle();

            DockAutoHideWindow.SetParent(AutoHideWindow.Handle, Handle);

            foreach (DockFloatWindow window in FloatWindows)
                window.Owner = FindForm();

            _distancesSetup = true;
        }

        /// <summary>
        /// The pen was created by this class and is always disposed. Brushes are disposed only when
        /// IsImmutable reports false, so shared system brushes are kept. Each release sits in its
        /// own try/catch so a failure does not stop the others. The fields are nulled, so a later
        /// getter call would create fresh objects.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (_windowBorderPen != null)
            {
                try
                {
                    _windowBorderPen.Dispose();
                }
                catch
                {
                }
                _windowBorderPen = null;
            }

            if (_windowCaption != null)
            {
                try
                {
                    if (!IsImmutable(_windowCaption))
                        _windowCaption.Dispose();
                }
                catch
                {
                }
                _windowCaption = null;
            }

            if (_capturedWindowCaption != null)
            {
                try
                {
                    if (!IsImmutable(_capturedWindowCaption))
                        _capturedWindowCaption.Dispose();
                }
                catch
                {
                }
                _capturedWindowCaption = null;
            }

            if (_windowCaptionText != null)
            {
                try
                {
                    if (!IsImmutable(_windowCaptionText))
                        _windowCaptionText.Dispose();
                }
                catch
                {
                }
                _windowCaptionText = null;
            }
        }

        /// <summary>
        /// Reads SolidBrush's non-public "immutable" field through reflection. A brush that is not
        /// a SolidBrush, or any reflection failure, gives false, and such a brush is then disposed
        /// by Dispose.
        /// </summary>
        private static bool IsImmutable(Brush brush)
        {
            SolidBrush solidBrush = brush as SolidBrush;
            if (solidBrush == null)
                return false;

            try
            {
                return (bool)typeof(SolidBrush).GetField("immutable", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(solidBrush);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Set by CreateHandle and cleared by the first OnLayout that follows it.
        /// </summary>
        bool _distancesSetup = false;

        readonly DockAutoHidePanel[] _autoHidePanels;

        #region IDockWindowOwner Members

        /// <summary>
        /// Passing no affected control or property makes AffectedProperty null rather than
        /// "Bounds", so OnLayout runs a full rebuild.
        /// </summary>
        void IDockWindowOwner.PerformLayout()
        {
            PerformLayout(null, null);
        }

        DockPanel IDockWindowOwner.Panel
        {
            get { return this; }
        }

        #endregion
    }
}
