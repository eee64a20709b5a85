/*
 * Models one ribbon tab: its title, its panels, its header position in ribbon coordinates, and its
 * selected and highlighted flags. The owning RibbonControl arrives through the internal Ribbon
 * setter, which the tab collection calls on add and remove. Most members return early or empty
 * while it is null. Selecting or highlighting a tab clears that flag on the other tabs in
 * Ribbon.Tabs, then invalidates the ribbon. Painting goes through Ribbon.Style, which calls back
 * into the two outline builders here. ComputeBounds lays out the visible panels and shrinks the
 * widest ones until they fit the ribbon width.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace GalreTo.Runtime.Design
{
    /// <summary>
    /// Represents a ribbon tab.
    /// </summary>
    public class RibbonTab : IComponent
    {
        #region Fields

        /// <summary>
        /// This field is kept only so IComponent.Site can return whatever was assigned.
        /// </summary>
        private ISite _site;
        private RibbonControl _ribbon;
        private bool _highlighted;
        private string _title;
        private int _headerWidth;
        private bool _selected;
        /// <summary>
        /// The AccessibleObject property creates this on first use and reuses it afterwards.
        /// </summary>
        private AccessibleObject _accessibleObject;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="T:GalreTo.Runtime.Design.RibbonTab"/> class.
        /// </summary>
        public RibbonTab()
            : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:GalreTo.Runtime.Design.RibbonTab"/> class.
        /// </summary>
        /// <param name="title">Title of the tab.</param>
        public RibbonTab(string title)
        {
            // The panel collection gets this tab as its owner before the title is set. A null
            // title is allowed, and the parameterless constructor passes one.
            Panels = new RibbonPanelCollection(this);
            Title = title;
        }

        #endregion

        #region Methods

        /// <inheritdoc/>
        public override string ToString()
        {
            // This returns null for a tab created without a title.
            return Title;
        }

        #endregion

        #region Properties

        /// <summary>
        /// PaintTitle draws text only while HeaderWidth is greater than this value.
        /// </summary>
        internal int HeaderPadding { get; set; }

        /// <summary>
        /// This is the header's left edge in ribbon coordinates, read by HeaderBounds and both
        /// outline builders.
        /// </summary>
        internal int HeaderX { get; set; }

        internal int HeaderWidth
        {
            get { return _headerWidth; }
            // Negative widths are clamped, so -8 is stored as 0.
            set { _headerWidth = Math.Max(0, value); }
        }

        /// <summary>
        /// Defines if the tab is highlighted.
        /// </summary>
        public bool IsHighlighted
        {
            get { return _highlighted; }
            set
            {
                if (_highlighted == value)
                {
                    return;
                }
                _highlighted = value;
                // The other tabs are cleared through their field, not their setter, so the setter
                // never re-enters itself. Each such tab's header is invalidated so its old
                // highlight is erased. A tab without a ribbon only stores the flag.
                if (_highlighted && Ribbon != null)
                {
                    foreach (RibbonTab tab in Ribbon.Tabs)
                    {
                        // Only 1 tab can be highlighted at one time
                        if (!ReferenceEquals(tab, this) && tab._highlighted)
                        {
                            tab.InvalidateHeader();
                            tab._highlighted = false;
                        }
                    }
                }
                // This runs when the flag turns on and when it turns off, so either change
                // repaints this header's area.
                InvalidateHeader();
            }
        }

        /// <summary>
        /// Gets or sets tab title.
        /// </summary>
        public string Title
        {
            get { return _title; }
            set
            {
                if (_title == value)
                {
                    return;
                }
                // The title is only stored. Nothing is invalidated or laid out here.
                _title = value;
            }
        }

        private bool _visible = true;
        public bool IsVisible
        {
            get { return _visible; }
            set
            {
                if (_visible == value)
                {
                    return;
                }
                // Like Title, the flag is only stored, with no repaint or layout.
                _visible = value;
            }
        }

        /// <summary>
        /// Gets or sets whether the tab is selected.
        /// </summary>
        [Browsable(false)]
        public bool IsSelected
        {
            get { return _selected; }
            set
            {
                // Assigning false is ignored. A tab loses its selection only when another tab is
                // selected and ResetSelectedTabs clears it. For example, with A selected, setting
                // B.IsSelected to true leaves only B selected and triggers a layout and a full
                // repaint.
                if (!value)
                {
                    return;
                }
                if (_selected)
                {
                    return;
                }
                _selected = true;
                ResetSelectedTabs();
            }
        }

        /// <summary>
        /// Gets the index of the tab.
        /// </summary>
        public int Index { get; internal set; }

        /// <summary>
        /// The width grows by one pixel so the column at HeaderX plus HeaderWidth, where the
        /// outlines draw the right edge, is repainted too. Without a ribbon HeaderBounds is empty
        /// and nothing is invalidated.
        /// </summary>
        private void InvalidateHeader()
        {
            Rectangle rect = HeaderBounds;
            rect.Width += 1;
            if (Ribbon != null)
            {
                Ribbon.Invalidate(rect);
            }
        }

        /// <summary>
        /// Called from IsSelected and the Ribbon setter. It returns at once while no ribbon is
        /// attached, so detaching a tab does nothing here. When this tab is selected, the others
        /// are cleared through their field, not their setter, so this method is not re-entered.
        /// Layout and a full repaint follow either way.
        /// </summary>
        private void ResetSelectedTabs()
        {
            if (Ribbon == null)
            {
                return;
            }
            if (_selected)
            {
                foreach (RibbonTab tab in Ribbon.Tabs)
                {
                    if (!ReferenceEquals(tab, this))
                    {
                        tab._selected = false;
                    }
                }
            }
            Ribbon.PerformLayout(Ribbon, "ActiveTab");
            Ribbon.Invalidate();
        }

        /// <summary>
        /// Gets the bounds of the header.
        /// </summary>
        public Rectangle HeaderBounds
        {
            get
            {
                if (Ribbon == null)
                {
                    return Rectangle.Empty;
                }
                // Every header sits in the tab row, at y TabHeaderTopPadding and with height
                // TabHeaderHeight. Only x and width differ between tabs.
                return new Rectangle(HeaderX, Ribbon.TabHeaderTopPadding, HeaderWidth, Ribbon.TabHeaderHeight);
            }
        }

        /// <summary>
        /// Gets an enumerable collection of the visible panels.
        /// </summary>
        public IEnumerable<RibbonPanel> VisiblePanels
        {
            get
            {
                // The filter runs lazily, so each enumeration reflects the panels' current
                // IsVisible values.
                foreach (RibbonPanel panel in Panels)
                {
                    if (panel.IsVisible)
                    {
                        yield return panel;
                    }
                }
            }
        }

        /// <summary>
        /// Gets an enumerable collection of the visible items.
        /// </summary>
        public IEnumerable<RibbonItem> VisibleItems
        {
            get
            {
                // Items come in panel order. Items of hidden panels are skipped, even if the items
                // themselves are visible.
                foreach (RibbonPanel panel in VisiblePanels)
                {
                    foreach (RibbonItem item in panel.VisibleItems)
                    {
                        yield return item;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the panels in the tab.
        /// </summary>
        public RibbonPanelCollection Panels { get; private set; }

        /// <summary>
        /// Gets or sets any data associated to the tab.
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// Gets previous tab in <see cref="P:GalreTo.Runtime.Design.RibbonTab.Ribbon"/>.
        /// </summary>
        public RibbonTab PreviousTab
        {
            get
            {
                if (Ribbon == null)
                {
                    return null;
                }
                // This relies on Index being kept current by the tab collection's renumbering. The
                // first tab has no previous tab.
                if (Index == 0)
                {
                    return null;
                }
                return Ribbon.Tabs[Index - 1];
            }
        }

        /// <summary>
        /// Gets next tab in <see cref="P:GalreTo.Runtime.Design.RibbonTab.Ribbon"/>.
        /// </summary>
        public RibbonTab NextTab
        {
            get
            {
                if (Ribbon == null)
                {
                    return null;
                }
                // The last tab, whose Index is Count - 1, has no next tab.
                if (Index == Ribbon.Tabs.Count - 1)
                {
                    return null;
                }
                return Ribbon.Tabs[Index + 1];
            }
        }

        /// <summary>
        /// Gets the ribbon containing this instance.
        /// </summary>
        [Browsable(false)]
        public RibbonControl Ribbon
        {
            get { return _ribbon; }
            // The tab collection sets this. If the attached tab is already selected, its selection
            // clears the flag on the ribbon's other tabs, so it takes over. Detaching leaves this
            // tab's own flags unchanged.
            internal set
            {
                if (ReferenceEquals(_ribbon, value))
                {
                    return;
                }
                _ribbon = value;
                ResetSelectedTabs();
            }
        }

        internal AccessibleObject AccessibleObject
        {
            get { return _accessibleObject ?? (_accessibleObject = new TabAccessibleObject(this)); }
        }

        #endregion

        #region Layout and drawing

        /// <summary>
        /// Computes the bounds of the item and its children.
        /// </summary>
        protected internal virtual void ComputeBounds()
        {
            if (Ribbon == null)
            {
                return;
            }

            // First step = computing the width needed
            int x = Ribbon.PanelsPadding.Left;
            // The first pass places each visible panel after the previous one plus padding, and
            // lets it take its natural size with no width limit. With padding Left 3 and Right 3
            // and panels 100 and 80 wide, the panels sit at x 3 and x 106, and x ends at 189.
            var visiblePanels = new List<RibbonPanel>();
            foreach (RibbonPanel panel in VisiblePanels)
            {
                visiblePanels.Add(panel);
                panel.X = x;
                panel.ComputeBounds(int.MaxValue);
                x += panel.Width + Ribbon.PanelsPadding.Right;
            }

            // The total x includes the trailing right padding. The first-pass sizes stand if it is
            // below this width or there are no visible panels. With the 189 above and a ribbon 150
            // wide, 39 pixels must be removed.
            int limit = Ribbon.Width;

            // Abort if less width than available, no need to reduce
            if (x < limit || visiblePanels.Count == 0)
            {
                return;
            }

            int reductionNeeded = x - limit;

            // Second step: reduce panels size only if needed - 
            // Not pretty, but functional
            int previousReduction;
            // Each pass shrinks only the widest panels and re-places every panel. The loop stops
            // when no reduction remains, or when a pass removed nothing, as when all the widest
            // panels are at their minimum.
            do
            {
                previousReduction = reductionNeeded;

                // The sort, widest first, runs on a copy, so visiblePanels keeps its left-to-right
                // order for positioning.
                var sortedPanels = new List<RibbonPanel>(visiblePanels);
                sortedPanels.Sort(new PanelComparer());

                // Determine which panel to reduce
                int maxW = sortedPanels[0].Width;
                int minW = 0;
                var bigPanels = new List<RibbonPanel>();
                bigPanels.Add(sortedPanels[0]);
                // This collects every panel tied for the maximum width. minW becomes the next
                // smaller width, or stays 0 when all panels are equally wide.
                for (int i = 1; i < sortedPanels.Count; i++)
                {
                    if (sortedPanels[i].Width < maxW)
                    {
                        minW = sortedPanels[i].Width;
                        break;
                    }
                    bigPanels.Add(sortedPanels[i]);
                }
                // The step per widest panel is 1 plus the needed reduction, capped at the gap to
                // the next width and split across the widest panels. In the example there is one
                // widest panel and a gap of 100 - 80 = 20. min(39, 20) / 1 is 20, so the step is
                // 21 and the panel is asked for width 79.
                int maxReduction = bigPanels.Count * (maxW - minW);

                // Determine the width to reduce
                int reduceIteration = 1 + (Math.Min(reductionNeeded, maxReduction) / bigPanels.Count);

                // Reduce the width
                x = Ribbon.PanelsPadding.Left;
                foreach (RibbonPanel panel in visiblePanels)
                {
                    panel.X = x;
                    // A panel is shrunk only if the result stays above its MinimumWidth. Otherwise
                    // it keeps its width but is still re-placed.
                    if (bigPanels.IndexOf(panel) >= 0 && panel.Width - reduceIteration > panel.MinimumWidth)
                    {
                        int oldWidth = panel.Width;
                        panel.ComputeBounds(panel.Width - reduceIteration);
                        // The actual change is subtracted, because the panel may settle on a width
                        // other than the one requested. reductionNeeded may drop below zero, which
                        // ends the loop.
                        reductionNeeded -= oldWidth - panel.Width;
                    }
                    x += panel.Width + Ribbon.PanelsPadding.Right;
                }

            } while (reductionNeeded > 0 && reductionNeeded != previousReduction);
        }

        /// <summary>
        /// Paints the tab.
        /// </summary>
        /// <param name="e">Paint event arguments.</param>
        protected internal virtual void Paint(PaintEventArgs e)
        {
            if (Ribbon == null)
            {
                return;
            }

            // Paint selected tab first, before the highlighted one
            if (IsSelected && !Ribbon.IsMinimized)
            {
                // The style's header comes first, then the title, then this tab's panels. Only the
                // selected tab of an expanded ribbon paints panels.
                PaintSelectedHeader(e);
                PaintPanels(e);
            }
            else if (IsHighlighted)
            {
                // While the ribbon is minimized, the selected tab falls through to this branch or
                // to the plain-title one.
                PaintHighlightedHeader(e);
            }
            else
            {
                PaintTitle(e);
            }
        }

        /// <summary>
        /// Paints the panels of the tab.
        /// </summary>
        /// <param name="e">Paint event argument.</param>
        protected virtual void PaintPanels(PaintEventArgs e)
        {
            foreach (RibbonPanel panel in VisiblePanels)
            {
                panel.Paint(e);
            }
        }

        /// <summary>
        /// Paints the title of the tab.
        /// </summary>
        /// <param name="e">Paint event argument.</param>
        protected virtual void PaintTitle(PaintEventArgs e)
        {
            if (Ribbon == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(Title))
            {
                // Nothing to paint
                return;
            }

            // Text is drawn only when the header is wider than its padding, so a collapsed header
            // shows no title.
            if (HeaderWidth > HeaderPadding)
            {
                Rectangle bounds = HeaderBounds;
                bounds.Y += Ribbon.TabHeaderPadding.Top;
                Color color;
                // Minimized takes priority over selection, so the selected tab of a minimized
                // ribbon uses the plain title color.
                if (Ribbon.IsMinimized)
                {
                    color = Ribbon.Style.TabHeaderTitleColor;
                }
                else if (IsSelected)
                {
                    color = Ribbon.Style.TabHeaderTitleSelectedColor;
                }
                else if (IsHighlighted)
                {
                    color = Ribbon.Style.TabHeaderTitleHighlightedColor;
                }
                else
                {
                    color = Ribbon.Style.TabHeaderTitleColor;
                }
                // Text narrower than the header is centered horizontally. Text that fits exactly
                // or overflows uses default flags and starts at the left edge.
                Size size = TextRenderer.MeasureText(Title, Ribbon.Font);
                TextRenderer.DrawText(
                    e.Graphics,
                    Title,
                    Ribbon.Font,
                    bounds,
                    color,
                    size.Width < bounds.Width ? TextFormatFlags.HorizontalCenter : TextFormatFlags.Default);
            }
        }

        /// <summary>
        /// Paints the highlighted header of the tab.
        /// </summary>
        /// <param name="e">Paint event argument.</param>
        protected virtual void PaintHighlightedHeader(PaintEventArgs e)
        {
            if (Ribbon == null)
            {
                return;
            }

            // The style paints the header background first, then the title is drawn on top.
            Ribbon.Style.PaintHighlightedTabHeader(e.Graphics, this);
            PaintTitle(e);
        }

        /// <summary>
        /// Paints the selected header of the tab.
        /// </summary>
        /// <param name="e">Paint event argument.</param>
        protected virtual void PaintSelectedHeader(PaintEventArgs e)
        {
            if (Ribbon == null)
            {
                return;
            }

            Ribbon.Style.PaintSelectedTabHeader(e.Graphics, this);
            PaintTitle(e);
        }

        /// <summary>
        /// Builds the graphics path to paint the tab when it's selected.
        /// </summary>
        /// <param name="radius">Radius of the corners.</param>
        /// <returns>The graphics path representing the tab when
        /// it's selected.</returns>
        public virtual GraphicsPath GetSelectedTabPath(int radius)
        {
            // This builds an open outline. It runs along the tab row's bottom from x 0 to the tab,
            // around the tab's left, top and right edges, and on to the ribbon width. It is null
            // when the row's bottom edge is at most twice the radius.
            int diametre = radius * 2;
            int ribbonTop = Ribbon.TabHeaderTopPadding + Ribbon.TabHeaderHeight;
            if (ribbonTop <= diametre)
            {
                return null;
            }

            GraphicsPath path = new GraphicsPath();

            // Extend line to left
            path.AddLine(0, ribbonTop, HeaderX - radius, ribbonTop);

            // Optional: round the left of the ribbon header
            if (radius > 0 && Ribbon.FirstTabOffset > diametre)
            {
                // The left flare is a figure of its own, so no segment joins it to the bottom line
                // or to the left edge. It appears only when Ribbon.FirstTabOffset exceeds the
                // diameter.
                path.StartFigure();
                path.AddArc(HeaderX - diametre, ribbonTop - diametre, diametre, diametre, 0, 90);
                path.StartFigure();
            }

            // Left edge
            path.AddLine(HeaderX, ribbonTop - radius, HeaderX, Ribbon.TabHeaderTopPadding + radius);

            // Arc: NW
            if (radius > 0)
            {
                // Example: radius 3, HeaderX 50, HeaderWidth 60, TabHeaderTopPadding 4 and
                // TabHeaderHeight 20. Then ribbonTop is 24, the NW arc box is (50, 4, 6, 6), the
                // top edge runs from x 53 to 107 at y 4, and the NE arc box is (104, 4, 6, 6).
                path.AddArc(HeaderX, Ribbon.TabHeaderTopPadding, diametre, diametre, 180, 90);
            }

            // Top edge
            path.AddLine(HeaderX + radius, Ribbon.TabHeaderTopPadding, HeaderX + HeaderWidth - radius, Ribbon.TabHeaderTopPadding);

            // Arc: NE
            if (radius > 0)
            {
                path.AddArc(HeaderX + HeaderWidth - diametre, Ribbon.TabHeaderTopPadding, diametre, diametre, 270, 90);
            }

            // Right edge
            path.AddLine(HeaderX + HeaderWidth, Ribbon.TabHeaderTopPadding + radius, HeaderX + HeaderWidth, ribbonTop - radius);

            // Optional: round the right of the ribbon header
            if (radius > 0)
            {
                // The right flare appears whenever the radius is positive, again as its own
                // figure. The bottom line then resumes at HeaderX plus HeaderWidth plus radius,
                // which is 113 in the example.
                path.StartFigure();
                path.AddArc(HeaderX + HeaderWidth, ribbonTop - diametre, diametre, diametre, 90, 90);
                path.StartFigure();
            }

            // Extend line to right
            path.AddLine(HeaderX + HeaderWidth + radius, ribbonTop, Ribbon.Width, ribbonTop);

            return path;
        }

        /// <summary>
        /// This builds the tab outline without a bottom edge: up the left side, across the top with
        /// optional rounded corners, and down the right side. Offset insets the left, right and
        /// top, and moves the bottom down by the same amount. With offset 1 and the example values,
        /// the outline spans x 51 to 109 and y 5 to 25. Null comes back when the bottom is at most
        /// twice the radius.
        /// </summary>
        internal GraphicsPath GetHighlightedTabPath(int radius, int offset)
        {
            int diametre = radius * 2;
            int top = Ribbon.TabHeaderTopPadding + offset;
            int bottom = top + Ribbon.TabHeaderHeight;
            if (bottom <= diametre)
            {
                return null;
            }
            int left = HeaderX + offset;
            int width = HeaderWidth - offset * 2;

            GraphicsPath path = new GraphicsPath();

            // Left edge
            path.AddLine(left, bottom, left, top + radius);

            // Arc: NW
            if (radius > 0)
            {
                path.AddArc(left, top, diametre, diametre, 180, 90);
            }

            // Top edge
            path.AddLine(left + radius, top, left + width - radius, top);

            // Arc: NE
            if (radius > 0)
            {
                path.AddArc(left + width - diametre, top, diametre, diametre, 270, 90);
            }

            // Right edge
            path.AddLine(left + width, top + radius, left + width, bottom);

            return path;
        }
        #endregion

        #region IComponent Members

        event EventHandler IComponent.Disposed
        {
            // Handlers are not stored, so Disposed is never raised.
            add { }
            remove { }
        }

        ISite IComponent.Site
        {
            get { return _site; }
            // The site is only stored and returned.
            set { _site = value; }
        }

        /// <summary>
        /// Disposing a tab does nothing.
        /// </summary>
        void IDisposable.Dispose()
        {
        }

        #endregion

        #region TabAccessibleObject

        /// <summary>
        /// This exposes a tab to accessibility clients as a menu item whose children are its
        /// panels' accessible objects.
        /// </summary>
        protected class TabAccessibleObject : AccessibleObject
        {
            public TabAccessibleObject(RibbonTab tab)
            {
                if (tab == null)
                {
                    throw new ArgumentNullException("tab");
                }
                Tab = tab;
            }

            public RibbonTab Tab { get; private set; }

            public override Rectangle Bounds
            {
                get
                {
                    if (Tab.Ribbon == null)
                    {
                        return Rectangle.Empty;
                    }
                    // Header bounds are in ribbon coordinates, and the ribbon's GetScreenBounds
                    // converts them.
                    return Tab.Ribbon.GetScreenBounds(Tab.HeaderBounds);
                }
            }

            public override AccessibleStates State
            {
                get
                {
                    // The selected tab reports Selected, and every other tab reports Selectable.
                    if (Tab.IsSelected) return AccessibleStates.Selected;
                    return AccessibleStates.Selectable;
                }
            }

            /// <inheritdoc/>
            public override AccessibleObject Parent
            {
                get
                {
                    if (Tab.Ribbon == null)
                    {
                        return null;
                    }
                    return Tab.Ribbon.AccessibilityObject;
                }
            }

            /// <inheritdoc/>
            public override int GetChildCount()
            {
                // This counts every panel, hidden ones included, to match GetChild, which indexes
                // the same Panels collection.
                return Tab.Panels.Count;
            }

            /// <inheritdoc/>
            public override AccessibleObject GetChild(int index)
            {
                return Tab.Panels[index].AccessibleObject;
            }

            /// <inheritdoc/>
            public override AccessibleRole Role
            {
                get { return AccessibleRole.MenuItem; }
            }

            /// <inheritdoc/>
            public override void DoDefaultAction()
            {
                // This goes through the normal IsSelected setter, so other tabs are deselected and
                // the ribbon is laid out and repainted.
                Tab.IsSelected = true;
            }

            /// <inheritdoc/>
            public override string Name
            {
                get { return Tab.Title; }
                // The accessible name always mirrors Title, and assignments are ignored.
                set { }
            }
        }
        #endregion

        #region PanelComparer

        private class PanelComparer : IComparer<RibbonPanel>
        {
            // Sorts panels from the widest to the narrowest
            int IComparer<RibbonPanel>.Compare(RibbonPanel x, RibbonPanel y)
            {
                // The operands are swapped to get descending order. For widths 80 and 100,
                // 100.CompareTo(80) is positive, so the 80-wide panel sorts after the 100-wide
                // one.
                return y.Width.CompareTo(x.Width);
            }
        }

        #endregion
    }
}
