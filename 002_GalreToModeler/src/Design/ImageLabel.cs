/*
 * Draws a label-like control with an optional image, an optional renderer badge showing a count,
 * and text, over a filled rounded box whose border thickens while the mouse is over it.
 * OnPaintBackground paints the box through the virtual OnPaintRoundBorder, which subclasses
 * replace, and OnPaint then draws the text, image, badge, focus rectangle and drop shadow on top.
 * The preferred size is measured once and cached in _preferredSize. Every change to text, padding,
 * image or font clears that cache, and because AutoSize is set, layout reads the size through
 * GetPreferredSize. The brush and pens are created lazily on first use.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GalreTo.Modeler.Utilities;
using static GalreTo.Modeler.Resources.SR;

namespace GalreTo.Modeler.Design
{
    public class ImageLabel : Control
    {
        /// <summary>
        /// Copied into FrontColor by the constructor, so a later change affects only labels created
        /// afterwards.
        /// </summary>
        internal static Color DefaultFrontColor = Color.White;

        private Color _frontColor;
        private Brush _frontBrush;
        private Pen _borderPen;
        private Pen _hotBorderPen;
        private Pen _borderBrush;
        private Image _image;
        /// <summary>
        /// Loaded once for the type and shared by every instance.
        /// </summary>
        private static Image _rendererImage = FormsEditorImages.Images[FormsEditor.ImageIndexRenderer];
        /// <summary>
        /// Cached result of PreferredSize; Size.Empty means it must be measured again.
        /// </summary>
        private Size _preferredSize = Size.Empty;
        private bool _hot;
        private ToolTip _tooltip;
        private string _tooltipText;
        private FormsEditorFieldState _state;
        private bool _dropShadow;

        public ImageLabel()
        {
            this.FrontColor = DefaultFrontColor;

            AutoSize = true;
            Padding = new Padding(4);
            _tooltip = new ToolTip();
        }

        public bool DropShadow
        {
            get
            {
                return _dropShadow;
            }
            set
            {
                if (_dropShadow == value)
                    return;

                _dropShadow = value;
                Invalidate();
            }
        }

        public string ToolTipText
        {
            get
            {
                return _tooltipText;
            }
            set
            {
                if (_tooltipText == value)
                    return;

                _tooltipText = value;
                _tooltip.SetToolTip(this, _tooltipText);
            }
        }

        /// <summary>
        /// Each state change overwrites Image: Blocked and Deleting show their status images, and
        /// any other state clears the image.
        /// </summary>
        public FormsEditorFieldState State
        {
            get
            {
                return _state;
            }
            set
            {
                if (_state == value)
                    return;

                _state = value;

                switch (_state)
                {
                    case FormsEditorFieldState.Blocked:
                        Image = FormsEditorImages.Images[FormsEditor.ImageIndexBlocked];
                        break;

                    case FormsEditorFieldState.Deleting:
                        Image = FormsEditorImages.Images[FormsEditor.ImageIndexDelete];
                        break;

                    default:
                        Image = null;
                        break;
                }
            }
        }

        /// <summary>
        /// Padding enters both preferred width and height, so the cached size is cleared.
        /// </summary>
        protected override void OnPaddingChanged(EventArgs e)
        {
            base.OnPaddingChanged(e);
            _preferredSize = Size.Empty; Invalidate();
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            _preferredSize = Size.Empty; Invalidate();
        }

        /// <summary>
        /// Releases the tool tip and the lazily created brush after the base control is disposed.
        /// The fields are set to null so a second Dispose skips them.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (_tooltip != null)
            {
                _tooltip.Dispose();
                _tooltip = null;
            }

            if (_frontBrush != null)
            {
                _frontBrush.Dispose();
                _frontBrush = null;
            }

            if (_borderBrush != null)
            {
                _borderBrush.Dispose();
                _borderBrush = null;
            }
        }

        /// <summary>
        /// Created on first read from the current front color. The FrontColor setter nulls it, so
        /// the next read builds a brush in the new color.
        /// </summary>
        public Brush FrontBrush
        {
            get
            {
                if (_frontBrush == null)
                {
                    _frontBrush = new SolidBrush(_frontColor);
                }

                return _frontBrush;
            }
        }

        /// <summary>
        /// Defaults to a 2-pixel black pen created on first read; assigning a different pen
        /// repaints the control.
        /// </summary>
        public Pen HotBorderPen
        {
            get
            {
                if (_hotBorderPen == null)
                {
                    _hotBorderPen = new Pen(Color.Black, 2);
                }

                return _hotBorderPen;
            }
            set
            {
                if (value == _hotBorderPen)
                    return;

                _hotBorderPen = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Defaults to a 1-pixel pen in the system window-frame color, created on first read.
        /// </summary>
        public Pen BorderPen
        {
            get
            {
                if (_borderPen == null)
                {
                    _borderPen = new Pen(SystemColors.WindowFrame, 1);
                }

                return _borderPen;
            }
            set
            {
                if (value == _borderPen)
                    return;

                _borderPen = value;
                Invalidate();
            }
        }

        public Color FrontColor
        {
            get
            {
                return _frontColor;
            }
            set
            {
                if (value == _frontColor)
                    return;

                _frontColor = value;
                _frontBrush = null;
                Invalidate();
            }
        }

        /// <summary>
        /// Set by mouse movement and cleared when the mouse leaves. It repaints only on an actual
        /// change, and the default border then switches between BorderPen and HotBorderPen.
        /// </summary>
        public bool Hot
        {
            get
            {
                return _hot;
            }
            set
            {
                if (_hot == value)
                    return;

                _hot = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Subclasses return a positive count to make the badge appear and to have its width
        /// counted in size and text placement.
        /// </summary>
        public virtual int NumberOfRenderers
        {
            get
            {
                return 0;
            }
        }

        public Image Image
        {
            get
            {
                return _image;
            }
            set
            {
                if (_image == value)
                    return;

                _preferredSize = Size.Empty;
                _image = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Measures only when the cache is empty and Text is not empty; with empty text the result
        /// stays Size.Empty. Width is the text width plus horizontal padding plus the image, a
        /// 2-pixel gap and the badge. Height is the larger of the image height and the text height
        /// plus vertical padding. Example with padding 4, a 16x16 image, a badge 16 wide and text
        /// measuring 40x13: width 40 + 8 + 16 + 2 + 16 = 82, height max(16, 21) = 21.
        /// </summary>
        private Size PreferredSize
        {
            get
            {
                if (_preferredSize.IsEmpty && !string.IsNullOrEmpty(Text))
                {
                    // Reading Handle creates the window handle if needed, so the string can be
                    // measured outside a paint event.
                    using (Graphics g = Graphics.FromHwnd(Handle))
                    {
                        int width = 0;
                        int height = 0;

                        if (Image != null)
                        {
                            width = Image.Width;
                            height = Image.Height;
                        }

                        if (this.NumberOfRenderers > 0)
                        {
                            if (Image != null)
                            {
                                width += 2;
                            }

                            width += _rendererImage.Width;
                        }

                        _preferredSize = g.MeasureString(Text, Font).ToSize();
                        _preferredSize = new Size(_preferredSize.Width + Padding.Horizontal + width, Math.Max(height, _preferredSize.Height + Padding.Vertical));
                    }
                }

                return _preferredSize;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Hot = true;
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            Hot = false;
        }

        /// <summary>
        /// The rounded box is drawn in the background pass so that OnPaint's text and images land
        /// on top of it.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
            OnPaintRoundBorder(e);
        }

        protected virtual void OnPaintRoundBorder(PaintEventArgs e)
        {
            Rectangle clientRectangle = ClientRectangle;
            clientRectangle = new Rectangle(clientRectangle.Location, new Size(clientRectangle.Size.Width - 1, clientRectangle.Size.Height - 1));
            FormUtilities.FillRoundedRectangle(e.Graphics, clientRectangle, FrontBrush, 5, Hot ? HotBorderPen : BorderPen);
        }

        /// <summary>
        /// Clears the cached size before the new font is applied, because text is measured with
        /// Font.
        /// </summary>
        public override Font Font
        {
            get
            {
                return base.Font;
            }
            set
            {
                if (base.Font == value)
                    return;

                _preferredSize = Size.Empty;
                base.Font = value;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            Rectangle rect = ClientRectangle;

            if (!string.IsNullOrEmpty(Text))
            {
                Size textSize = e.Graphics.MeasureString(Text, Font).ToSize();

                int renderingImageRightPos = 0;

                if (Image != null)
                {
                    renderingImageRightPos = Image.Width;
                }

                if (this.NumberOfRenderers > 0)
                {
                    if (Image != null)
                    {
                        renderingImageRightPos += 2;
                    }

                    renderingImageRightPos += _rendererImage.Width;
                }

                // Text is centred across the whole width when that keeps it clear of the image and
                // badge; otherwise it is centred in the space to their right. Example with a
                // 16-wide image and 40-wide text: at width 100, (100 - 40) / 2 = 30 > 16, so x is
                // 30; at width 60, 10 is not above 16, so x is 16 + (60 - 16 - 40) / 2 = 18.
                int textXPosition;

                if ((rect.Width - textSize.Width) / 2 > renderingImageRightPos)
                {
                    textXPosition = (rect.Width - textSize.Width) / 2;
                }
                else
                {
                    textXPosition = renderingImageRightPos + (rect.Width - renderingImageRightPos - textSize.Width) / 2;
                }

                e.Graphics.DrawString(Text, Font, Brushes.Black, (new Point(textXPosition, (rect.Height - textSize.Height) / 2)));
            }

            if (Image != null)
            {
                e.Graphics.DrawImage(Image, new Point(Padding.Left, (rect.Height - Image.Height) / 2));
            }

            // The badge sits after the image and a 2-pixel gap, centred vertically, with the
            // renderer count centred on it. The text rendering hint is switched for the count and
            // restored afterwards, so later drawing keeps the caller's setting.
            if (this.NumberOfRenderers > 0)
            {
                System.Drawing.Text.TextRenderingHint textRendering = e.Graphics.TextRenderingHint;
                e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;

                Point point = new Point(Padding.Left + (Image != null ? Image.Width + 2 : 0), (rect.Height - _rendererImage.Height) / 2);
                e.Graphics.DrawImage(_rendererImage, point);

                string renderersCount = this.NumberOfRenderers.ToString();

                Size schemasCountSize = e.Graphics.MeasureString(renderersCount, Font).ToSize();
                e.Graphics.DrawString(renderersCount, Font, Brushes.Black, (new Point(point.X + (_rendererImage.Width - schemasCountSize.Width) / 2, point.Y + (_rendererImage.Height - schemasCountSize.Height) / 2)));
                e.Graphics.TextRenderingHint = textRendering;
            }

            // Focus rectangle inset 2 pixels from each edge.
            if (Focused)
            {
                rect.Inflate(-2, -2);
                ControlPaint.DrawFocusRectangle(e.Graphics, rect);
            }

            if (DropShadow)
            {
                FormUtilities.DrawDropShadow(e.Graphics, 0, 0, Width, Height, 4, 0);
            }
        }

        /// <summary>
        /// Ignores proposedSize and returns the cached measurement.
        /// </summary>
        public override Size GetPreferredSize(Size proposedSize)
        {
            return PreferredSize;
        }
    }
}
