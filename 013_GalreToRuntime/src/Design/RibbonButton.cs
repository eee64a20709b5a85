/*
 * Paints a ribbon button: an optional highlight background, then an icon and a title laid out
 * according to the item's computed mode. In the small modes the icon sits at the left, vertically
 * centered in the ribbon's small-item height, and the title follows to its right. In all other
 * modes the icon is centered at the top and a wrapped, centered title goes beneath it. A disabled
 * button draws a greyed copy of its icon, made for this one paint and disposed afterwards.
 * Subclasses can change the output through DrawText and ForeColor, which every paint reads.
 */
using System.Drawing;
using System.Windows.Forms;

namespace GalreTo.Runtime.Design
{
    public class RibbonButton : RibbonItem
    {
        public RibbonButton() : this(null) { }

        public RibbonButton(string title)
            : base(title)
        {
        }

        /// <summary>
        /// Lets a subclass suppress the title while keeping the layout that would hold it; the icon
        /// is still drawn.
        /// </summary>
        protected virtual bool DrawText
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Picks a gray tone by state. Disabled takes priority over highlighted, and highlighted
        /// text is darker than normal text.
        /// </summary>
        protected virtual Color ForeColor
        {
            get
            {
                if (this.IsDisabled)
                    return Color.FromArgb(152, 152, 152);

                if (!this.IsHighlighted)
                    return Color.FromArgb(59, 59, 59);
                
                return Color.FromArgb(20, 20, 20);
            }
        }

        protected internal override void Paint(PaintEventArgs e)
        {
            // All layout values come from the ribbon and the panel's column widths, so nothing is
            // painted until the item is attached to both.
            if (this.Ribbon == null || this.Panel == null) return;

            if (this.IsHighlighted)
            {
                this.PaintHighlighted(e);
            }

            // icon and title
            Rectangle textBounds = this.Bounds;
            Image image = null;
            bool disposeImage = false;

            try
            {
                switch (this.ComputedMode)
                {
                    case RibbonItemMode.SmallIcon:
                    case RibbonItemMode.SmallIconNoText:
                        // Small modes prefer the small icon and fall back to the large one; the
                        // default branch below reverses that order.
                        image = this.SmallIcon ?? this.Icon;

                        if (this.IsDisabled && image != null)
                        {
                            // The greyed copy from GetDisabledImage belongs to this method, so the
                            // flag makes the finally block dispose it. An icon taken straight from
                            // an image list is left alone.
                            disposeImage = true;
                            image = RibbonUtilities.GetDisabledImage(image);
                        }

                        if (image != null)
                        {
                            textBounds.X += Ribbon.SmallItemsPadding.Left;
                            // Example of the vertical centering: with SmallItemsHeight 22 and a
                            // 16-pixel icon, the icon sits 3 pixels below the item's top.
                            e.Graphics.DrawImage(image, textBounds.X, this.Bounds.Y + ((this.Ribbon.SmallItemsHeight - image.Height) / 2));
                        }

                        if (!string.IsNullOrEmpty(this.Title))
                        {
                            if (image != null)
                                textBounds.X += image.Width + this.Ribbon.SmallItemsPadding.Left;

                            textBounds.Y += ((this.Ribbon.SmallItemsHeight - this.Ribbon.Font.Height) / 2);

                            if (this.ComputedMode == RibbonItemMode.SmallIcon)
                            {
                                if (this.DrawText)
                                {
                                    TextRenderer.DrawText(e.Graphics, this.Title, this.Ribbon.Font, textBounds, this.ForeColor, TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak);
                                }
                            }
                            else
                            {
                                // SmallIconNoText clips the title to the width the panel column
                                // leaves after the icon and the horizontal padding, and ends it
                                // with an ellipsis instead of wrapping.
                                int remaining = this.Panel.GetColumnWidth(this.ColumnIndex) - (image != null ? image.Width : 0);

                                textBounds.Width = remaining - this.Ribbon.SmallItemsPadding.Horizontal;

                                if (this.DrawText)
                                {
                                    TextRenderer.DrawText(e.Graphics, this.Title, this.Ribbon.Font, textBounds, this.ForeColor, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
                                }
                            }
                        }

                        break;
                    default:
                        image = this.Icon ?? this.SmallIcon;

                        if (this.IsDisabled && image != null)
                        {
                            disposeImage = true;
                            image = RibbonUtilities.GetDisabledImage(image);
                        }

                        if (image != null)
                        {
                            e.Graphics.DrawImage(image, textBounds.X + ((textBounds.Width - image.Width) / 2), textBounds.Y + this.Ribbon.ItemsPadding.Top);
                        }

                        if (!string.IsNullOrEmpty(this.Title))
                        {
                            if (image != null)
                            {
                                textBounds.Y += image.Height + this.Ribbon.ItemsPadding.Bottom;
                            }
                            else
                            {
                                // Without an icon the title is pushed down by 32 pixels. This is
                                // the same icon size that RibbonItem.ComputeBounds reserves for
                                // width in the large modes.
                                textBounds.Y += (32 + this.Ribbon.ItemsPadding.Bottom);
                            }

                            if (this.DrawText)
                            {
                                TextRenderer.DrawText(e.Graphics, this.Title, this.Ribbon.Font, textBounds, this.ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak);
                            }
                        }

                        break;
                }
            }
            finally
            {
                // Runs even if drawing throws, so a greyed copy never outlives the paint.
                if (image != null)
                {
                    if (disposeImage)
                    {
                        image.Dispose();
                    }
                }
            }
        }
    }
}
