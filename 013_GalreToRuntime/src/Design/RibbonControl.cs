namespace GalreTo.Runtime.Design
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;

    /// <summary>
    /// Ribbon user control which lets reproduce an Office look and feel ribbon user interface.
    /// </summary>
    public class RibbonControl : Control
    {
        /// <summary>
        /// The standard IconSize.
        /// </summary>
        public const int IconSize = 32;

        /// <summary>
        /// The standard SmallIconSize.
        /// </summary>
        public const int SmallIconSize = 16;

        /// <summary>
        /// The standard ArrowWidth.
        /// </summary>
        public const int ArrowWidth = 6;

        /// <summary>
        /// The standard ArrowHeight.
        /// </summary>
        public const int ArrowHeight = 4;

        private ImageList _imageList;
        private ImageList _smallImageList;
        private ImageList _autoSmallImageList;
        private ImageList _autoImageList;
        private bool _minimizeBox;
        private bool _minimized;
        private bool _suspendTooltips;

        private const int _defaultTabHeaderTopPadding = 2;
        private const int _defaultShadowSize = 4;
        private const int _defaultFirstTabOffset = 4;
        private const int _defaultTabHeaderSeparatorWidth = 4;
        private const int _defaultTabHeaderRadius = 3;

        private int _firstTabOffset;
        private int _tabHeaderSeparatorWidth;
        private int _tabHeaderTopPadding;
        private Padding _tabHeaderPadding;
        private Padding _panelsPadding;
        private Padding _itemsPadding;
        private Padding _smallItemsPadding;
        private int _tabHeaderRadius;
        private int _shadowSize;
        private RibbonStyle _style;
        private bool _minimizeBoxHighlighted;
        private int _maximizedShadowSize;
        private RibbonToolTip _toolTip;

        /// <summary>
        /// Occurs when an item is clicked.
        /// </summary>
        public event MouseEventHandler ItemMouseClick;

        static RibbonControl()
        {
            // The strip is read from an embedded resource named after this namespace; when it is
            // absent an empty list is returned and the minimize box has no images.
            RibbonImages = GetImageList(typeof(RibbonControl).Assembly.GetManifestResourceStream(typeof(RibbonControl).Namespace + ".RibbonImages.bmp"));
        }

        /// <summary>
        /// The ribbon images.
        /// </summary>
        public static ImageList RibbonImages
        {
            get;
            private set;
        }

        private static ImageList GetImageList(System.IO.Stream imageStream)
        {
            ImageList imageList = new ImageList();
            if (imageStream == null)
            {
                return imageList;
            }

            imageList.ColorDepth = ColorDepth.Depth24Bit;
            // The strip is split into 9 by 7 pixel images, and MinimizeBoxBounds takes its size
            // from this.
            imageList.ImageSize = new Size(9, 7);
            Bitmap bmp = new Bitmap(imageStream);
            imageList.Images.AddStrip(bmp);
            // Magenta pixels in the strip are drawn transparent.
            imageList.TransparentColor = Color.Magenta;

            return imageList;
        }

        /// <summary>
        /// Initialize a new ribbon control instance.
        /// </summary>
        public RibbonControl()
        {
            SetStyle(ControlStyles.ResizeRedraw, true);
            DoubleBuffered = true;

            // Tabs must exist before the property setters below run, since they call
            // ComputeBounds, which reads Tabs.Count.
            Tabs = new RibbonTabCollection(this);

            // Layout is suspended so the many setters below do not each trigger a layout pass.
            SuspendLayout();

            Dock = DockStyle.Top;
            BackColor = Color.White;
            // The Minimized field stays false, so the ribbon starts expanded despite the
            // DefaultValue(true) on IsMinimized.
            MinimizeBox = true;

            FirstTabOffset = _defaultFirstTabOffset;
            ShadowSize = _defaultShadowSize;
            TabHeaderSeparatorWidth = _defaultTabHeaderSeparatorWidth;
            TabHeaderRadius = _defaultTabHeaderRadius;
            TabHeaderTopPadding = _defaultTabHeaderTopPadding;

            TabHeaderPadding = new Padding(8, 6, 8, 4);
            PanelsPadding = new Padding(4, 2, 4, 2);
            ItemsPadding = new Padding(2, 2, 2, 2);
            SmallItemsPadding = new Padding(2, 3, 2, 2);

            Font = new Font("Segoe UI", 8.25f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));

            ResumeLayout();
        }

        private int ComputedHeight
        {
            get
            {
                if (IsMinimized)
                {
                    // A minimized ribbon shows only its headers; ShadowSize is 0 at that point, so
                    // the shadow term normally adds nothing.
                    return TabHeaderTopPadding + TabHeaderHeight + Style.ShadowSize;
                }
                else
                {
                    // The shadow is counted twice here, though OnPaintBackground keeps only one
                    // ShadowSize band at the bottom.
                    return TabHeaderTopPadding + TabHeaderHeight + PanelsHeight + PanelsPadding.Vertical + Style.ShadowSize * 2;
                }
            }
        }

        internal int TabHeaderHeight
        {
            get
            {
                return Font.Height + TabHeaderPadding.Vertical;
            }
        }

        internal int PanelsHeaderHeight
        {
            get
            {
                return Font.Height;
            }
        }

        internal int PanelsHeight
        {
            get
            {
                return ItemsHeight + PanelsHeaderHeight + ItemsPadding.Vertical;
            }
        }

        internal int ItemsHeight
        {
            get
            {
                // Room for a large icon with two lines of label text below it.
                return IconSize + 2 * Font.Height + ItemsPadding.Bottom;
            }
        }

        internal int PanelsY
        {
            get
            {
                // One pixel less makes the panels overlap the bottom edge of the header row.
                return TabHeaderHeight + TabHeaderPadding.Top - 1;
            }
        }

        /// <summary>
        /// Carries out the work of setting a specified bounding rectangle for this control.
        /// </summary>
        /// <param name="x">The new Left property value of the control.</param>
        /// <param name="y">The new Top property value of the control.</param>
        /// <param name="width">The new Width property value of the control.</param>
        /// <param name="height">The new Height property value of the control.</param>
        /// <param name="specified">A bitwise combination of the System.Windows.Forms.BoundsSpecified values.</param>
        protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
        {
            // we keep the control height
            if ((specified & BoundsSpecified.Height) == BoundsSpecified.Height)
            {
                // Whenever the height is being set, it is replaced by the computed height, so the
                // control cannot be resized vertically from outside.
                height = ComputedHeight;
            }

            base.SetBoundsCore(x, y, width, height, specified);
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="RibbonControl" /> and its child controls and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // The tooltip is released after the base dispose; it is also replaced in
            // OnHandleCreated, so no more than one exists at a time.
            base.Dispose(disposing);

            if (_toolTip != null)
            {
                _toolTip.Dispose();
                _toolTip = null;
            }
        }

        /// <summary>
        /// Gets or sets the ribbon control style.
        /// This is the object responsible of drawing and styling of the ribbon control.
        /// </summary>
        public RibbonStyle Style
        {
            get
            {
                // A style is created on first use, so Style is never null when it is read.
                if (_style == null)
                {
                    _style = new RibbonStyle.Office2010Style();
                    _style.Ribbon = this;
                }
                return _style;
            }
            set
            {
                if (_style == value)
                {
                    return;
                }

                _style = value;
                // The new style is tied back to this ribbon before any measurement uses it; a null
                // value throws here.
                _style.Ribbon = this;

                if (_toolTip != null)
                {
                    // The tooltip draws with the style's brushes, so they are reset when the style
                    // changes.
                    _toolTip.ResetBrushes();
                    _toolTip.Invalidate();
                }

                ComputeBounds();
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the padding within the items.
        /// </summary>
        public Padding ItemsPadding
        {
            get
            {
                return _itemsPadding;
            }
            set
            {
                if (_itemsPadding == value)
                {
                    return;
                }
                _itemsPadding = value;
                // Changing any padding that affects the vertical size reapplies the computed
                // height, which SetBoundsCore enforces.
                Height = ComputedHeight;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the padding within the small items.
        /// </summary>
        public Padding SmallItemsPadding
        {
            get
            {
                return _smallItemsPadding;
            }
            set
            {
                if (_smallItemsPadding == value)
                {
                    return;
                }
                _smallItemsPadding = value;
                ComputeBounds();
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the padding within the panels.
        /// </summary>
        public Padding PanelsPadding
        {
            get
            {
                return _panelsPadding;
            }
            set
            {
                if (_panelsPadding == value)
                {
                    return;
                }
                _panelsPadding = value;
                Height = ComputedHeight;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the padding within the tab header.
        /// </summary>
        public Padding TabHeaderPadding
        {
            get
            {
                return _tabHeaderPadding;
            }
            set
            {
                if (_tabHeaderPadding == value)
                {
                    return;
                }
                _tabHeaderPadding = value;
                Height = ComputedHeight;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the tab header region radius.
        /// </summary>
        [DefaultValue(_defaultTabHeaderRadius)]
        public int TabHeaderRadius
        {
            get
            {
                return _tabHeaderRadius;
            }

            set
            {
                if (_tabHeaderRadius == value)
                {
                    return;
                }

                _tabHeaderRadius = value;
                ComputeBounds();
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the top padding for the tab header.
        /// </summary>
        [DefaultValue(_defaultTabHeaderTopPadding)]
        public int TabHeaderTopPadding
        {
            get
            {
                return _tabHeaderTopPadding;
            }

            set
            {
                if (_tabHeaderTopPadding == value)
                {
                    return;
                }

                _tabHeaderTopPadding = value;
                Height = ComputedHeight;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the ribbon shadow size.
        /// </summary>
        [DefaultValue(_defaultShadowSize)]
        public int ShadowSize
        {
            get
            {
                return _shadowSize;
            }

            set
            {
                // Sizes above 12 are refused; negative values are accepted.
                if (value > 12)
                {
                    throw new ArgumentException(null, "value");
                }

                if (_shadowSize == value)
                {
                    return;
                }

                _shadowSize = value;
                Height = ComputedHeight;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the tab header separator width amount.
        /// </summary>
        [DefaultValue(_defaultTabHeaderSeparatorWidth)]
        public int TabHeaderSeparatorWidth
        {
            get
            {
                return _tabHeaderSeparatorWidth;
            }
            set
            {
                if (_tabHeaderSeparatorWidth == value)
                {
                    return;
                }
                _tabHeaderSeparatorWidth = value;
                ComputeBounds();
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the font.
        /// </summary>
        public override Font Font
        {
            get
            {
                return base.Font;
            }
            set
            {
                // The base setter runs first so ComputedHeight uses the new font's line height.
                base.Font = value;

                if (_toolTip != null)
                {
                    _toolTip.Font = Font;
                }

                Height = ComputedHeight;
            }
        }

        /// <summary>
        /// Gets or sets the first tab offset.
        /// </summary>
        [DefaultValue(_defaultFirstTabOffset)]
        public int FirstTabOffset
        {
            get
            {
                return _firstTabOffset;
            }

            set
            {
                if (_firstTabOffset == value)
                {
                    return;
                }

                _firstTabOffset = value;
                ComputeBounds();
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the minimize box is highlighted or not.
        /// </summary>
        [Browsable(false)]
        public bool IsMinimizeBoxHighlighted
        {
            get
            {
                return _minimizeBoxHighlighted;
            }
            set
            {
                if (_minimizeBoxHighlighted == value)
                {
                    return;
                }
                _minimizeBoxHighlighted = value;
                Invalidate(MinimizeBoxBackBounds);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the ribbon as a minimize box.
        /// </summary>
        [DefaultValue(true)]
        public bool MinimizeBox
        {
            get
            {
                return _minimizeBox;
            }
            set
            {
                if (_minimizeBox == value)
                {
                    return;
                }
                _minimizeBox = value;
                ComputeBounds();
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the ribbon is minimized or not.
        /// </summary>
        [DefaultValue(true)]
        public bool IsMinimized
        {
            get
            {
                return _minimized;
            }
            set
            {
                if (_minimized == value)
                {
                    return;
                }
                _minimized = value;
                if (_minimized)
                {
                    // The shadow size is saved before it is set to 0 and restored on expanding, so
                    // a shadow size set while minimized is lost.
                    _maximizedShadowSize = ShadowSize;
                    ShadowSize = 0;
                }
                else
                {
                    ShadowSize = _maximizedShadowSize;
                }
                Height = ComputedHeight;
                ComputeBounds();
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the image list to use for ribbon items images.
        /// </summary>
        public ImageList ImageList
        {
            get
            {
                return _imageList;
            }
            set
            {
                if (_imageList == value)
                {
                    return;
                }
                _imageList = value;
                // Only the derived small list is cleared here, so it will be rebuilt from the new
                // large images on next access.
                _autoSmallImageList = null;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets a 32px version of the small icons.
        /// </summary>
        [Browsable(false)]
        public ImageList AutoImageList
        {
            get
            {
                // The 32 pixel list is made by scaling up each small image, and is cached until
                // SmallImageList changes.
                if (_autoImageList == null && SmallImageList != null)
                {
                    _autoImageList = new ImageList();
                    _autoImageList.ColorDepth = ColorDepth.Depth32Bit;
                    _autoImageList.ImageSize = new Size(IconSize, IconSize);

                    foreach (Image image in SmallImageList.Images)
                    {
                        // Thumbnails are added in source order, so an image index keeps the same
                        // meaning in both lists.
                        _autoImageList.Images.Add(image.GetThumbnailImage(IconSize, IconSize, null, IntPtr.Zero));
                    }
                }

                return _autoImageList;
            }
        }

        /// <summary>
        /// Gets a 16px version of the icons.
        /// </summary>
        [Browsable(false)]
        public ImageList AutoSmallImageList
        {
            get
            {
                if (_autoSmallImageList == null && ImageList != null)
                {
                    _autoSmallImageList = new ImageList();
                    _autoSmallImageList.ColorDepth = ColorDepth.Depth32Bit;
                    _autoSmallImageList.ImageSize = new Size(SmallIconSize, SmallIconSize);

                    foreach (Image image in ImageList.Images)
                    {
                        _autoSmallImageList.Images.Add(image.GetThumbnailImage(SmallIconSize, SmallIconSize, null, IntPtr.Zero));
                    }
                }

                return _autoSmallImageList;
            }
        }

        /// <summary>
        /// Gets or sets the image list to use for ribbon items small images.
        /// </summary>
        public ImageList SmallImageList
        {
            get
            {
                return _smallImageList;
            }
            set
            {
                if (_smallImageList == value)
                {
                    return;
                }
                _smallImageList = value;
                _autoImageList = null;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets the active (selected) tab.
        /// </summary>
        [Browsable(false)]
        public RibbonTab ActiveTab
        {
            get
            {
                foreach (RibbonTab tab in Tabs)
                {
                    // Only a visible, selected tab counts; if the selected tab is hidden,
                    // ActiveTab is null.
                    if (tab.IsVisible)
                    {
                        if (tab.IsSelected)
                        {
                            return tab;
                        }
                    }
                }
                return null;
            }
            set
            {
                // Every other tab is deselected; setting null deselects them all.
                foreach (RibbonTab tab in Tabs)
                {
                    if (tab == value)
                    {
                        tab.IsSelected = true;
                    }
                    else
                    {
                        tab.IsSelected = false;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the tab panels surface rectangle.
        /// </summary>
        public Rectangle TabsPanelsBounds
        {
            get
            {
                Rectangle bounds = ClientRectangle;
                // Everything below the header row belongs to the panels, including the shadow
                // strip.
                bounds.Height -= TabHeaderHeight;
                bounds.Y += TabHeaderHeight;
                return bounds;
            }
        }

        /// <summary>
        /// Gets the ribbon's tabs headers surface rectangle.
        /// </summary>
        public Rectangle TabsHeadersBounds
        {
            get
            {
                Rectangle bounds = ClientRectangle;
                bounds.Height = TabHeaderHeight;
                return bounds;
            }
        }

        internal int SmallItemsHeight
        {
            get
            {
                return SmallIconSize + SmallItemsPadding.Vertical;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the tooltips are disabled or not.
        /// </summary>
        public virtual bool SuspendTooltips
        {
            get
            {
                return _suspendTooltips;
            }
            set
            {
                _suspendTooltips = value;

                // Tooltips showing when suspension starts are hidden at once; clearing the flag
                // shows nothing again by itself.
                if (_suspendTooltips && _toolTip != null)
                {
                    _toolTip.Hide();
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the tabs header separators should be drawn.
        /// </summary>
        [Browsable(false)]
        public bool ShowHeaderSeparators
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the visible items.
        /// </summary>
        public IEnumerable<RibbonItem> VisibleItems
        {
            get
            {
                RibbonTab activeTab = ActiveTab;
                if (activeTab == null)
                {
                    yield break;
                }

                foreach (RibbonItem item in activeTab.VisibleItems)
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Gets the visible tabs.
        /// </summary>
        public IEnumerable<RibbonTab> VisibleTabs
        {
            get
            {
                foreach (RibbonTab tab in Tabs)
                {
                    if (tab.IsVisible)
                    {
                        yield return tab;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the ribbon tabs collection.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [MergableProperty(false)]
        public RibbonTabCollection Tabs
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns a new <see cref="AccessibleObject" /> for this instance.
        /// </summary>
        /// <returns>
        /// A new <see cref="AccessibleObject" /> for this instance.
        /// </returns>
        protected override AccessibleObject CreateAccessibilityInstance()
        {
            return new RibbonAccessibleObject(this);
        }

        /// <summary>
        /// Converts the given client bounds to screen bounds.
        /// </summary>
        /// <param name="bounds">The bounds to transform.</param>
        /// <returns>
        /// A <see cref="Rectangle"/> that represents the screen bounds of this elements.
        /// </returns>
        internal Rectangle GetScreenBounds(Rectangle bounds)
        {
            return new Rectangle(PointToScreen(bounds.Location), bounds.Size);
        }

        /// <summary>
        /// Gets the item displayed at the specified coordinates.
        /// </summary>
        /// <param name="position">The position to test.</param>
        /// <returns>
        /// A <see cref="RibbonItem"/> of the selected tab at the given coordinates, or null.
        /// </returns>
        public virtual RibbonItem GetItemAt(Point position)
        {
            foreach (RibbonTab tab in this.Tabs)
            {
                // Only the first selected tab is searched, visible or not, and the search stops
                // there even if no item matches.
                if (tab.IsSelected)
                {
                    foreach (RibbonPanel panel in tab.Panels)
                    {
                        foreach (RibbonItem item in panel.Items)
                        {
                            if (item.Bounds.Contains(position))
                            {
                                return item;
                            }
                        }
                    }

                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Raises the <see cref="E:ItemMouseClick" /> event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
        protected virtual void OnItemMouseClick(object sender, MouseEventArgs e)
        {
            // The handler is copied to a local so an unsubscribe between the null test and the
            // call cannot cause a null call.
            var onItemMouseClick = ItemMouseClick;
            if (onItemMouseClick != null)
            {
                onItemMouseClick(sender, e);
            }
        }

        /// <summary>
        /// Raises the Layout event.
        /// </summary>
        /// <param name="e">An EventArgs that contains the event data.</param>
        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);

            // A layout raised for ActiveTab only recomputes the active tab, skipping the header
            // measuring.
            if (e.AffectedControl == this && e.AffectedProperty == "ActiveTab")
            {
                ComputeActiveTabBounds();
                return;
            }

            ComputeBounds();
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Control.HandleCreated" /> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs" /> that contains the event data.</param>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);

            // Bounds can only be measured once a handle exists, so layout is forced here.
            PerformLayout();

            if (_toolTip != null)
            {
                _toolTip.Dispose();
            }
            // The tooltip is bound to the handle, so a recreated handle gets a new tooltip.
            _toolTip = new RibbonToolTip(this);
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Control.MouseLeave" /> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs" /> that contains the event data.</param>
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);

            foreach (RibbonTab tab in this.Tabs)
            {
                tab.IsHighlighted = false;
            }
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Control.MouseClick" /> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.Windows.Forms.MouseEventArgs" /> that contains the event data.</param>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);

            RibbonTab activeTab = null;
            foreach (RibbonTab tab in this.Tabs)
            {
                if (tab.IsVisible)
                {
                    if (tab.IsSelected)
                    {
                        activeTab = tab;
                    }

                    Rectangle box = tab.HeaderBounds;
                    if (box.Contains(e.Location))
                    {
                        tab.IsSelected = true;
                        // Clicking a header also expands a minimized ribbon.
                        IsMinimized = false;
                        activeTab = tab;
                    }

                    foreach (RibbonPanel panel in tab.VisiblePanels)
                    {
                        if (panel.IsEnabled && panel.ShowMinimal)
                        {
                            Rectangle bounds = panel.Bounds;
                            if (bounds.Contains(e.Location))
                            {
                                panel.MinimalClick();
                                // A click on a collapsed panel is handled by that panel alone; the
                                // minimize box and items are skipped.
                                return;
                            }
                        }
                    }
                }
            }

            if (MinimizeBox)
            {
                Rectangle backbox = MinimizeBoxBackBounds;
                if (backbox.Contains(e.Location))
                {
                    // This runs after the header checks, so a header click that expanded the
                    // ribbon can be undone by the same click only if both areas overlap.
                    IsMinimized = !IsMinimized;
                }
            }

            // activeTab is the last visible selected tab, or the clicked tab. Every enabled item
            // containing the point is clicked, so overlapping items all receive it.
            if (activeTab != null)
            {
                foreach (RibbonItem item in activeTab.VisibleItems)
                {
                    if (!item.IsDisabled)
                    {
                        if (item.Bounds.Contains(e.Location))
                        {
                            RaiseClick(item, e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Raises the click.
        /// </summary>
        /// <param name="clickable">The clickable.</param>
        public void RaiseClick(IClickable clickable)
        {
            RaiseClick(clickable, MouseButtons.Left);
        }

        /// <summary>
        /// Raises the click.
        /// </summary>
        /// <param name="clickable">The clickable.</param>
        /// <param name="buttons">The buttons.</param>
        public void RaiseClick(IClickable clickable, MouseButtons buttons)
        {
            if (clickable == null)
            {
                throw new ArgumentNullException("clickable");
            }
            Point location = clickable.Location;
            // A synthetic click of count 1 at the element's location, for calls that do not come
            // from the mouse.
            RaiseClick(clickable, new MouseEventArgs(buttons, 1, location.X, location.Y, 0));
        }

        /// <summary>
        /// Raises the click.
        /// </summary>
        /// <param name="clickable">The clickable.</param>
        /// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
        public virtual void RaiseClick(IClickable clickable, MouseEventArgs e)
        {
            if (clickable == null)
            {
                throw new ArgumentNullException("clickable");
            }
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            // The ribbon-wide event comes before the element's own handler, and only when the
            // element asks for it.
            if (clickable.RaiseRibbonMouseClick)
            {
                OnItemMouseClick(clickable, e);
            }
            clickable.RaiseOnMouseClick(e);
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Control.MouseMove" /> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.Windows.Forms.MouseEventArgs" /> that contains the event data.</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            var isAppActive = RibbonUtilities.IsApplicationActive;

            foreach (RibbonTab tab in VisibleTabs)
            {
                Rectangle box = tab.HeaderBounds;
                // Highlights appear only while the application is active; headers leaving the
                // point are always cleared.
                if (box.Contains(e.Location) && isAppActive != false)
                {
                    tab.IsHighlighted = true;
                }
                else
                {
                    tab.IsHighlighted = false;
                }
            }

            RibbonTab activeTab = ActiveTab;
            if (activeTab != null)
            {
                foreach (RibbonPanel panel in activeTab.VisiblePanels)
                {
                    if (panel.IsEnabled)
                    {
                        if (panel.ShowMinimal)
                        {
                            Rectangle panelBounds = panel.Bounds;
                            if (panelBounds.Contains(e.Location))
                            {
                                // When the application is inactive, a collapsed panel under the
                                // mouse falls through, clearing its highlight and updating its
                                // items.
                                if (isAppActive)
                                {
                                    panel.IsHighlighted = true;
                                    continue;
                                }
                            }
                        }

                        panel.IsHighlighted = false;

                        foreach (RibbonItem item in panel.VisibleItems)
                        {
                            Rectangle bounds = item.Bounds;
                            if (bounds.Contains(e.Location) && isAppActive != false && !item.IsDisabled)
                            {
                                item.IsHighlighted = true;
                            }
                            else
                            {
                                item.IsHighlighted = false;
                            }
                        }
                    }
                }
            }

            // When the application is inactive, the minimize box keeps whatever highlight it last
            // had.
            if (isAppActive)
            {
                IsMinimizeBoxHighlighted = (MinimizeBox && MinimizeBoxBackBounds.Contains(e.Location));
            }
        }

        /// <summary>
        /// Gets the minimize box background bounds.
        /// </summary>
        protected virtual Rectangle MinimizeBoxBackBounds
        {
            get
            {
                Rectangle box = MinimizeBoxBounds;
                // The highlight area reaches 3 pixels past the image on every side and is also the
                // click target.
                box.Inflate(3, 3);
                return box;
            }
        }

        /// <summary>
        /// Gets the minimize box bounds.
        /// </summary>
        protected virtual Rectangle MinimizeBoxBounds
        {
            get
            {
                // Right-aligned with a 4 pixel margin at the right and top.
                return new Rectangle(ClientRectangle.Width - RibbonImages.ImageSize.Width - 4, 4, RibbonImages.ImageSize.Width, RibbonImages.ImageSize.Height);
            }
        }

        /// <summary>
        /// Computes the active tab bounds.
        /// </summary>
        protected virtual void ComputeActiveTabBounds()
        {
            RibbonTab activeTab = ActiveTab;
            if (activeTab == null)
            {
                return;
            }

            activeTab.ComputeBounds();
        }

        /// <summary>
        /// Computes the items bounds.
        /// </summary>
        protected internal virtual void ComputeBounds()
        {
            // Measuring needs a window handle; before one exists this returns early, and
            // OnHandleCreated runs a layout afterward so the bounds are computed then.
            if (!IsHandleCreated || Handle == IntPtr.Zero || Tabs.Count == 0)
            {
                return;
            }

            // width needed
            int width = 0;
            int x = FirstTabOffset;

            // we measure all the headers width
            List<int> headersWidth = new List<int>();
            foreach (RibbonTab tab in VisibleTabs)
            {
                Size titleSize;

                if (string.IsNullOrEmpty(tab.Title))
                {
                    // easy and fast
                    titleSize = new Size(0, Font.Height);
                }
                else
                {
                    // An unbounded proposed size measures the title on one line with no wrapping.
                    titleSize = TextRenderer.MeasureText(tab.Title, Font, new Size(int.MaxValue, int.MaxValue), TextFormatFlags.Default);
                }

                headersWidth.Add(titleSize.Width);

                tab.HeaderX = x;
                tab.HeaderPadding = TabHeaderPadding.Left;
                // The left padding is used on both sides, so the header width is the text width
                // plus twice that padding.
                tab.HeaderWidth = titleSize.Width + tab.HeaderPadding * 2;

                width += tab.HeaderWidth + TabHeaderSeparatorWidth;
                x += tab.HeaderWidth + TabHeaderSeparatorWidth;
            }

            // should we display tab headers separators
            ShowHeaderSeparators = (width + FirstTabOffset + (MinimizeBox ? RibbonImages.ImageSize.Width : 0) > ClientRectangle.Width);
            if (ShowHeaderSeparators)
            {
                // we reduce the headers padding
                for (int padding = TabHeaderPadding.Left; padding > 1 && ShowHeaderSeparators; padding--)
                {
                    width = 0;
                    x = FirstTabOffset;
                    int index = 0;

                    foreach (RibbonTab tab in VisibleTabs)
                    {
                        tab.HeaderX = x;
                        tab.HeaderPadding = padding;
                        // headersWidth is filled and read in visible-tab order.
                        tab.HeaderWidth = headersWidth[index++] + tab.HeaderPadding * 2;

                        width += tab.HeaderWidth + TabHeaderSeparatorWidth;
                        x += tab.HeaderWidth + TabHeaderSeparatorWidth;
                    }

                    // we recompute
                    ShowHeaderSeparators = (width + FirstTabOffset + (MinimizeBox ? RibbonImages.ImageSize.Width : 0) > ClientRectangle.Width);
                }
            }

            if (ShowHeaderSeparators)
            {
                // in this case, we need to reduce the tab header size so it fits the ribbon width
                var diff = (width + FirstTabOffset + (MinimizeBox ? RibbonImages.ImageSize.Width : 0)) - ClientRectangle.Width;

                // Each pass trims the widest tabs toward the next-widest width, spreading the cut
                // evenly. Example: widths 120, 120, 80 with diff 30 give a group of two,
                // totalToPick 80 and wouldPick 1 + 30 / 2 = 16, so each wide tab becomes 104 and
                // diff drops by 32 to -2, ending the loop.
                do
                {
                    // The list is built from the visible tabs, the same ones that are assigned
                    // positions, so hidden tabs take no part in the width ranking.
                    var tabs = new List<RibbonTab>(VisibleTabs);
                    if (tabs.Count == 0)
                    {
                        break;
                    }
                    // TabComparer sorts widest first, so tabs[0] is the widest header.
                    tabs.Sort(new TabComparer());

                    // we find what is the width we have to pick from the widest tab
                    var maxWidth = tabs[0].HeaderWidth;
                    var nextMaxWidth = 0;
                    var groupTabs = new List<RibbonTab>();
                    groupTabs.Add(tabs[0]);
                    for (int i = 1; i < tabs.Count; i++)
                    {
                        if (tabs[i].HeaderWidth < maxWidth)
                        {
                            nextMaxWidth = tabs[i].HeaderWidth;
                            break;
                        }
                        groupTabs.Add(tabs[i]);
                    }

                    // When every tab has the same width, nextMaxWidth stays 0 and the whole width
                    // of each grouped tab may be taken.
                    var totalToPick = groupTabs.Count * (maxWidth - nextMaxWidth);
                    // The added 1 makes every pass remove at least one pixel per grouped tab, so
                    // diff strictly decreases and the loop ends even when diff is smaller than the
                    // group count.
                    var wouldPick = 1 + Math.Min(diff, totalToPick) / groupTabs.Count;

                    x = FirstTabOffset;
                    foreach (RibbonTab tab in VisibleTabs)
                    {
                        tab.HeaderX = x;
                        if (groupTabs.IndexOf(tab) >= 0)
                        {
                            tab.HeaderWidth -= wouldPick;
                            diff -= wouldPick;
                        }
                        x += tab.HeaderWidth + TabHeaderSeparatorWidth;
                    }

                }
                // until the control is not too small 
                while (diff > 0);
            }

            // we compute the active tab header
            if (!IsMinimized && ActiveTab != null)
            {
                ComputeActiveTabBounds();
            }
        }

        /// <summary>
        /// Computes the optimal text size by finding the best width to fit the needed number of lines (ignoring the control client width)
        /// </summary>
        /// <param name="mode">The ribbon item mode.</param>
        /// <param name="text">The text to measure.</param>
        /// <param name="maxLines">The maximum lines allowed.</param>
        /// <returns>The optimal size to fit the given text.</returns>
        protected internal virtual Size MeasureOptimalText(RibbonItemMode mode, string text, int maxLines)
        {
            // Empty text and the text-free small mode take no space, which keeps them out of the
            // width-growing loop.
            if (string.IsNullOrEmpty(text) || mode == RibbonItemMode.SmallIconNoText)
            {
                return new Size();
            }

            if (mode == RibbonItemMode.SmallIcon)
            {
                // Small items always show their text on one line, so no wrapping search is needed.
                return TextRenderer.MeasureText(text, Font, new Size(int.MaxValue, int.MaxValue), TextFormatFlags.SingleLine);
            }

            int width = IconSize;
            while (true)
            {
                Size size = new Size(width, int.MaxValue);
                Size contentSize = TextRenderer.MeasureText(text, Font, size, TextFormatFlags.WordBreak | TextFormatFlags.NoPrefix);

                // height = lines * height
                if (((float)contentSize.Height / (float)Font.Height) <= maxLines)
                {
                    return contentSize;
                }

                // one more step
                width += 30;
            }
        }

        /// <summary>
        /// Paints the background of the control.
        /// </summary>
        /// <param name="e">A PaintEventArgs that contains information about the control to paint.</param>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            e.Graphics.SmoothingMode = SmoothingMode.None;

            // we compute the bounds manually instead of using Bounds
            Rectangle backgroundBounds = ClientRectangle;
            // Background bounds are taken from the client area less the shadow strip at the
            // bottom.
            backgroundBounds.Height -= Style.ShadowSize;

            Style.PaintBackground(e.Graphics, backgroundBounds);

            // draw shadow
            if (Style.ShadowSize > 0)
            {
                Rectangle blackArea = ClientRectangle;
                blackArea.Y = backgroundBounds.Bottom;
                blackArea.Height = Style.ShadowSize;
                // The strip is cleared to white before the shadow is drawn onto it.
                e.Graphics.FillRectangle(Brushes.White, blackArea);

                // Widened by the shadow size on both sides so the shadow reaches past the panel
                // edges.
                backgroundBounds.Inflate(Style.ShadowSize, 0);
                RibbonUtilities.DrawDropShadow(e.Graphics, backgroundBounds, Color.Black, Style.ShadowSize, RibbonUtilities.LightSourcePosition.Top, 0.2f, false);
            }
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Control.Paint" /> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.Windows.Forms.PaintEventArgs" /> that contains the event data.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            foreach (RibbonTab tab in VisibleTabs)
            {
                tab.Paint(e);

                // tab separator
                if (ShowHeaderSeparators && !tab.IsSelected)
                {
                    if (tab.NextTab == null || !tab.NextTab.IsSelected)
                    {
                        // Placed in the middle of the gap that follows this header.
                        Rectangle r = new Rectangle(tab.HeaderX + tab.HeaderWidth + TabHeaderSeparatorWidth / 2, TabHeaderTopPadding, 1, TabHeaderHeight);
                        Style.PaintSeparator(e.Graphics, r);
                    }
                }
            }

            if (MinimizeBox)
            {
                if (IsMinimizeBoxHighlighted)
                {
                    Style.PaintButtonBackground(e.Graphics, MinimizeBoxBackBounds, System.Windows.Forms.VisualStyles.PushButtonState.Hot);
                }

                // Image 0 is shown while expanded and image 1 while minimized.
                e.Graphics.DrawImage(RibbonImages.Images[(IsMinimized) ? 1 : 0], MinimizeBoxBounds);
            }
        }

        /// <summary>
        /// Provides the <see cref="AccessibleObject" /> for an instance of the <see cref="RibbonControl"/>.
        /// </summary>
        protected class RibbonAccessibleObject : ControlAccessibleObject
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="RibbonAccessibleObject"/> class.
            /// </summary>
            /// <param name="owner">The owner.</param>
            public RibbonAccessibleObject(RibbonControl owner)
                : base(owner)
            {
            }

            /// <summary>
            /// Gets the <see cref="Rectangle" /> that represents the bounds of the responsible control in screen coordinates.
            /// </summary>
            public override Rectangle Bounds
            {
                get
                {
                    return Owner.GetScreenBounds(Owner.Bounds);
                }
            }

            /// <summary>
            /// Gets or sets the name of the <see cref="RibbonControl"/>.
            /// </summary>
            public override string Name
            {
                get
                {
                    return "Ribbon";
                }
                // The name is fixed, so assignments are ignored.
                set
                {
                }
            }

            /// <summary>
            /// Gets the role of the <see cref="RibbonControl"/>.
            /// </summary>
            public override AccessibleRole Role
            {
                get
                {
                    return AccessibleRole.MenuBar;
                }
            }

            /// <summary>
            /// Gets a value indicating whether the responsible control is read-only.
            /// </summary>
            public override AccessibleStates State
            {
                get
                {
                    return AccessibleStates.ReadOnly;
                }
            }

            /// <summary>
            /// Gets the owner <see cref="RibbonControl"/>.
            /// </summary>
            public new RibbonControl Owner
            {
                get
                {
                    return (RibbonControl)base.Owner;
                }
            }

            /// <summary>
            /// Gets the number of children belonging to an accessible object.
            /// </summary>
            public override int GetChildCount()
            {
                // Hidden tabs are counted as children too.
                return Owner.Tabs.Count;
            }

            /// <summary>
            /// Gets an <see cref="AccessibleObject" /> that represents an accessible child of the current accessible object.
            /// </summary>
            /// <param name="index">The child index; 0 to <see cref="GetChildCount" />.</param>
            /// <returns>
            /// A <see cref="AccessibleObject" /> that represents the child object at the given index.
            /// </returns>
            public override AccessibleObject GetChild(int index)
            {
                return Owner.Tabs[index].AccessibleObject;
            }
        }

        private class TabComparer : IComparer<RibbonTab>
        {
            int IComparer<RibbonTab>.Compare(RibbonTab x, RibbonTab y)
            {
                // The arguments are swapped to order widths from largest to smallest.
                return y.HeaderWidth.CompareTo(x.HeaderWidth);
            }
        }

        /// <summary>
        /// Represents a clickable element.
        /// </summary>
        public interface IClickable
        {
            /// <summary>
            /// Gets the title.
            /// </summary>
            string Title
            {
                get;
            }

            /// <summary>
            /// Gets a value indicating whether to raise the ribbon mouse click event.
            /// </summary>
            bool RaiseRibbonMouseClick
            {
                get;
            }

            /// <summary>
            /// Gets the location of the event.
            /// </summary>
            Point Location
            {
                get;
            }

            /// <summary>
            /// Raises the on mouse click event.
            /// </summary>
            /// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
            void RaiseOnMouseClick(MouseEventArgs e);
        }
    }
}
