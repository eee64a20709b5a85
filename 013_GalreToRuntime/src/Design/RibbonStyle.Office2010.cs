/*
 * Paints the ribbon with soft gradients and beveled tab borders, and draws buttons with the system
 * visual-style renderers when they exist. TabHeaderRadius comes from the base class, so tab
 * outlines follow the ribbon's radius setting. Several members read the base Ribbon property for
 * widths and tab-row heights. A highlighted tab gets a gradient fill plus two borders. The
 * selected tab is only outlined, so the background from PaintBackground shows inside it.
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
        /// Provides an Office 2010-inspired ribbon style.
        /// </summary>
        public class Office2010Style : RibbonStyle
        {
            #region Methods

            /// <inheritdoc/>
            public override Brush GetTooltipBackgroundBrush(Rectangle rect)
            {
                // Angle 0 makes the gradient run left to right across rect, from white to light
                // gray. A new brush is made per call, and the caller owns it.
                return new LinearGradientBrush(rect, Color.White, Color.FromArgb(200, 200, 200), 0f);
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
                using (Brush brush = new LinearGradientBrush(
                    rect,
                    Color.White,
                    Color.FromArgb(229, 233, 238),
                    LinearGradientMode.Vertical))
                {
                    // The vertical gradient goes from white at rect's top to blue-gray at its
                    // bottom.
                    graphics.FillRectangle(brush, rect);
                }

                // Paint bottom line
                int y = rect.Bottom - 1;
                // The bottom line spans from x 0 to the full ribbon width, whatever rect's
                // horizontal extent.
                graphics.DrawLine(Pens.Gray, 0, y, Ribbon.Width, y);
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
                RibbonUtilities.DrawSeparator(graphics, rect);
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
                    // The outline is null when the tab row's bottom edge is no deeper than twice
                    // the radius. In that case nothing is drawn, border included.
                    if (path != null)
                    {
                        // Fill background
                        using (Region region = new Region(path))
                        using (LinearGradientBrush brush = new LinearGradientBrush(
                            new Point(0, Ribbon.TabHeaderTopPadding),
                            new Point(0, Ribbon.TabHeaderHeight + Ribbon.TabHeaderTopPadding),
                            Color.FromArgb(200, 229, 233, 238),
                            Color.White))
                        {
                            graphics.FillRegion(brush, region);
                        }

                        // Paint inner border
                        using (GraphicsPath inner = tab.GetHighlightedTabPath(TabHeaderRadius, 1))
                        using (Pen pen = new Pen(Color.FromArgb(255, 255, 255)))
                        {
                            graphics.DrawPath(pen, inner);
                        }

                        // Paint outter border
                        using (Pen pen = new Pen(Color.FromArgb(177, 181, 186)))
                        {
                            graphics.DrawPath(pen, path);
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
                        // Paint inner border
                        using (GraphicsPath inner = tab.GetHighlightedTabPath(TabHeaderRadius, 1))
                        using (Pen pen = new Pen(Color.FromArgb(255, 255, 255), 2))
                        {
                            graphics.DrawPath(pen, inner);
                        }

                        // Paint outter border
                        using (Pen pen = new Pen(Color.FromArgb(182, 186, 191), 1))
                        {
                            graphics.DrawPath(pen, path);
                        }
                    }
                }
            }

            /// <summary>
            /// Hot uses the push-button renderer, and every other state, Pressed and Disabled
            /// included, gets the normal look. Each renderer is null when the static constructor
            /// found visual styles off, and ButtonRenderer then draws a classic button.
            /// </summary>
            public override void PaintButtonBackground(Graphics graphics, Rectangle rect, PushButtonState state)
            {
                // Check argument
                if (graphics == null)
                {
                    throw new ArgumentNullException("graphics");
                }

                // Paint background
                if (state == PushButtonState.Hot)
                {
                    if (HotButtonRenderer != null)
                    {
                        HotButtonRenderer.DrawBackground(graphics, rect);
                    }
                    else
                    {
                        ButtonRenderer.DrawButton(graphics, rect, PushButtonState.Hot);
                    }
                }
                else
                {
                    // The static constructor builds NormalButtonRenderer from the toolbar button's
                    // hot element.
                    if (NormalButtonRenderer != null)
                    {
                        NormalButtonRenderer.DrawBackground(graphics, rect);
                    }
                    else
                    {
                        ButtonRenderer.DrawButton(graphics, rect, PushButtonState.Normal);
                    }
                }
            }
            #endregion
        }
    }
}
