/*
 * Paints the ribbon in a flat look: solid fills, one-pixel light-gray lines, square tab corners,
 * and no shadow or tooltip rounding. The ribbon calls these members while drawing. Several of them
 * read the base class's Ribbon property for the ribbon width and tab-row height, so that property
 * must be set before painting. The selected and highlighted tab headers are solid blue fills of
 * the outlines that RibbonTab builds. The selected one also draws a blue strip under the whole tab
 * row.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace GalreTo.Runtime.Design
{
    public abstract partial class RibbonStyle
    {
        /// <summary>
        /// Provides a Metro Style-inspired ribbon style.
        /// </summary>
        public class MetroStyle : RibbonStyle
        {

            #region Methods

            /// <inheritdoc/>
            public override Brush GetTooltipBackgroundBrush(Rectangle rect)
            {
                // A new brush is created on every call, so the caller owns it and must dispose it.
                return new SolidBrush(Color.White);
            }

            /// <inheritdoc/>
            public override void PaintBackground(Graphics graphics, Rectangle rect)
            {
                // Check argument
                if (graphics == null)
                {
                    throw new ArgumentNullException("graphics");
                }

                // Paint background
                using (Brush brush = new SolidBrush(Color.FromArgb(229, 233, 238)))
                {
                    graphics.FillRectangle(brush, rect);
                }

                // Paint bottom line
                int y = rect.Bottom - 1;
                // The bottom line always runs from x 0 to the full ribbon width, whatever rect's
                // left edge and width are. Only its y comes from rect.
                graphics.DrawLine(Pens.LightGray, 0, y, Ribbon.Width, y);
            }

            /// <inheritdoc/>
            public override void PaintSeparator(Graphics graphics, Rectangle rect)
            {
                // Check argument
                if (graphics == null)
                {
                    throw new ArgumentNullException("graphics");
                }

                // Draw separator
                graphics.DrawLine(Pens.LightGray, rect.Left, rect.Top, rect.Left, rect.Bottom + 2);
                // The white line sits one pixel right of the gray one and ends one pixel short of
                // it at each end. The gray line reaches 2 pixels below rect.
                graphics.DrawLine(Pens.White, rect.Left + 1, rect.Top + 1, rect.Left + 1, rect.Bottom + 1);
            }

            /// <inheritdoc/>
            public override void PaintHighlightedTabHeader(Graphics graphics, RibbonTab tab)
            {
                // Check arguments
                if (graphics == null)
                {
                    throw new ArgumentNullException("graphics");
                }
                if (tab == null)
                {
                    throw new ArgumentNullException("tab");
                }

                // Paint background
                using (GraphicsPath path = tab.GetHighlightedTabPath(TabHeaderRadius, 0))
                {
                    // TabHeaderRadius is fixed at 0, so the outline has no arcs. It is null only
                    // when the header's bottom edge is at or above y 0, and then nothing is
                    // painted.
                    if (path != null)
                    {
                        // Fill background
                        using (Region region = new Region(path))
                        using (SolidBrush brush = new SolidBrush(Color.FromArgb(28, 151, 234)))
                        {
                            graphics.FillRegion(brush, region);
                        }
                    }
                }
            }

            /// <inheritdoc/>
            public override void PaintSelectedTabHeader(Graphics graphics, RibbonTab tab)
            {
                // Check arguments
                if (graphics == null)
                {
                    throw new ArgumentNullException("graphics");
                }
                if (tab == null)
                {
                    throw new ArgumentNullException("tab");
                }

                // Paint background
                using (GraphicsPath path = tab.GetSelectedTabPath(TabHeaderRadius))
                {
                    if (path != null)
                    {
                        // Paint bottom line
                        Color c = Color.FromArgb(0, 122, 204);
                        using (Pen pen = new Pen(c, 2))
                        {
                            // The strip lies on the tab row's bottom edge, at TabHeaderTopPadding
                            // plus TabHeaderHeight. It puts a 2-pixel blue band under the tabs
                            // across the full width.
                            int top = Ribbon.TabHeaderTopPadding + Ribbon.TabHeaderHeight;
                            graphics.DrawLine(pen, 0, top, Ribbon.Width, top);
                        }

                        // With radius 0 the selected outline is one open figure. The region closes
                        // it from the right end back to x 0 along the same bottom line, so the
                        // fill covers exactly the tab's header rectangle.
                        using (Region region = new Region(path))
                        using (SolidBrush brush = new SolidBrush(c))
                        {
                            graphics.FillRegion(brush, region);
                        }
                    }
                }
            }

            /// <inheritdoc/>
            public override void PaintButtonBackground(Graphics graphics, Rectangle rect, PushButtonState state)
            {
                // Check argument
                if (graphics == null)
                {
                    throw new ArgumentNullException("graphics");
                }

                // Paint background
                graphics.FillRectangle(Brushes.White, rect);
            }

            #endregion

            #region Properties

            /// <inheritdoc/>
            public override int TooltipEllipseSize
            {
                get { return 0; }
            }

            /// <inheritdoc/>
            public override int ShadowSize
            {
                get { return 0; }
            }

            /// <inheritdoc/>
            public override int TabHeaderRadius
            {
                // This overrides the base value taken from Ribbon.TabHeaderRadius, so tab outlines
                // keep square corners in this style whatever the ribbon's setting.
                get { return 0; }
            }

            /// <inheritdoc/>
            public override Color TabHeaderTitleSelectedColor
            {
                // The base TabHeaderTitleHighlightedColor returns this value, so highlighted
                // titles are white too, matching the blue fills behind both.
                get { return Color.White; }
            }

            #endregion
        }
    }
}
