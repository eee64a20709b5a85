using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace GalreTo.Runtime.Design
{
    /// <summary>
    /// Represents a ribbon style.
    /// </summary>
    public abstract partial class RibbonStyle
    {
        #region Fields

        /// <summary>
        /// Both renderers stay null when visual styles are off; PaintButtonBackground checks for
        /// null and falls back to ButtonRenderer.
        /// </summary>
        internal static VisualStyleRenderer HotButtonRenderer;
        internal static VisualStyleRenderer NormalButtonRenderer;

        #endregion

        #region Constructors

        /// <summary>
        /// Runs once per process, so a change in visual-style support after the first use of any
        /// style is not picked up.
        /// </summary>
        static RibbonStyle()
        {
            if (Application.RenderWithVisualStyles)
            {
                HotButtonRenderer = new VisualStyleRenderer(VisualStyleElement.Button.PushButton.Hot);
                // The "normal" renderer uses the toolbar button's hot element, so non-hot buttons
                // still get a toolbar-like face.
                NormalButtonRenderer = new VisualStyleRenderer(VisualStyleElement.ToolBar.Button.Hot);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the ribbon painted with this style.
        /// </summary>
        public RibbonControl Ribbon { get; set; }

        /// <summary>
        /// Gets the tab header radius.
        /// </summary>
        public virtual int TabHeaderRadius
        {
            get
            {
                // A style not yet attached to a ribbon reports 0, which makes the path builders
                // draw square corners.
                if (Ribbon == null) return 0;
                return Ribbon.TabHeaderRadius;
            }
        }

        /// <summary>
        /// Gets the tooltip ellipse size.
        /// </summary>
        public virtual int TooltipEllipseSize
        {
            // Base ellipse size; MetroStyle overrides it with 0.
            get { return 3; }
        }

        /// <summary>
        /// Gets the shadow size.
        /// </summary>
        public virtual int ShadowSize
        {
            get
            {
                // Same detached-style rule as TabHeaderRadius: no ribbon means no shadow.
                if (Ribbon == null) return 0;
                return Ribbon.ShadowSize;

            }
        }

        /// <summary>
        /// Gets the color used to paint the tab header title.
        /// </summary>
        public virtual Color TabHeaderTitleColor
        {
            get { return Color.FromArgb(69, 73, 78); }
        }

        /// <summary>
        /// Gets the color used to paint the tab header selected title.
        /// </summary>
        public virtual Color TabHeaderTitleSelectedColor
        {
            get { return Color.FromArgb(49, 49, 49); }
        }

        /// <summary>
        /// Gets the color used to paint the tab header highlighted title.
        /// </summary>
        public virtual Color TabHeaderTitleHighlightedColor
        {
            // Follows the selected color, so a subclass overriding only
            // TabHeaderTitleSelectedColor also changes this one.
            get { return TabHeaderTitleSelectedColor; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Paints the background of the ribbon.
        /// </summary>
        /// <param name="graphics">Graphics object.</param>
        /// <param name="rect">background rectangle.</param>
        public abstract void PaintBackground(Graphics graphics, Rectangle rect);

        /// <summary>
        /// Paints the separator.
        /// </summary>
        /// <param name="graphics">Graphics object.</param>
        /// <param name="rect">Separator rectangle.</param>
        public abstract void PaintSeparator(Graphics graphics, Rectangle rect);

        /// <summary>
        /// Paints the highlighted tab header.
        /// </summary>
        /// <param name="graphics">Graphics object.</param>
        /// <param name="tab">Tab to paint.</param>
        public abstract void PaintHighlightedTabHeader(Graphics graphics, RibbonTab tab);

        /// <summary>
        /// Paints the selected tab header.
        /// </summary>
        /// <param name="graphics">Graphics object.</param>
        /// <param name="tab">Tab to paint.</param>
        public abstract void PaintSelectedTabHeader(Graphics graphics, RibbonTab tab);

        /// <summary>
        /// Gets a brush used to paint the tooltip background.
        /// </summary>
        /// <param name="rect">Tooltip rectangle.</param>
        /// <returns>A brush object.</returns>
        public abstract Brush GetTooltipBackgroundBrush(Rectangle rect);

        /// <summary>
        /// Paints the button background.
        /// </summary>
        /// <param name="graphics">Graphics object.</param>
        /// <param name="rect">Button rectangle.</param>
        /// <param name="state">Button state.</param>
        public abstract void PaintButtonBackground(Graphics graphics, Rectangle rect, PushButtonState state);

        #endregion
    }
}
