/*
 * Static drawing helpers used to paint ribbon parts: disabled-image conversion, small arrows,
 * separators, rounded rectangles and layered drop shadows. The rounded draw and fill helpers and
 * the rounded shadow all build their outlines with GetRoundedRectanglePath, so its argument checks
 * apply to all of them. Each helper that changes SmoothingMode restores the previous value
 * afterwards. DrawDropShadow instead wraps its clip and smoothing changes in a graphics container.
 * Two members hold cached state: a color matrix built on first use and a reflected method resolved
 * on the first DecodeMessage call.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Reflection;
using System.Windows.Forms;

namespace GalreTo.Runtime.Design
{
    /// <summary>
    /// Ribbon utilities.
    /// </summary>
    public static class RibbonUtilities
    {
        #region Fields

        /// <summary>
        /// Resolved on the first DecodeMessage call and reused afterwards.
        /// </summary>
        private static MethodInfo _decodeMessage;
        /// <summary>
        /// Built once by DisabledImageColorMatrix and shared by every GetDisabledImage call.
        /// </summary>
        private static ColorMatrix _disabledImageColorMatrix;

        #endregion

        #region Properties

        private static ColorMatrix DisabledImageColorMatrix
        {
            get
            {
                // grayScale sets R, G and B each to the same weighted sum of the input channels
                // plus a 0.38 offset from the translation row. mul keeps the colors and scales
                // alpha by 0.7. Example: opaque white becomes gray 0.8863 (about 226) with alpha
                // 0.7 (about 179); opaque black becomes gray 0.38 (about 97).
                if (_disabledImageColorMatrix == null)
                {
                    float[][] grayScale = new float[][]
                    {
                        new float[] { 0.2125F, 0.2125F, 0.2125F, 0.0F, 0.0F },
                        new float[] { 0.2577F, 0.2577F, 0.2577F, 0.0F, 0.0F },
                        new float[] { 0.0361F, 0.0361F, 0.0361F, 0.0F, 0.0F },
                        new float[] { 0.0F, 0.0F, 0.0F, 1.0F, 0.0F },
                        new float[] { 0.38F, 0.38F, 0.38F, 0.0F, 1.0F }
                    };

                    float[][] mul = new float[][]
                    {
                        new float[] { 1.0F, 0.0F, 0.0F, 0.0F, 0.0F },
                        new float[] { 0.0F, 1.0F, 0.0F, 0.0F, 0.0F },
                        new float[] { 0.0F, 0.0F, 1.0F, 0.0F, 0.0F },
                        new float[] { 0.0F, 0.0F, 0.0F, 0.7F, 0.0F },
                        new float[] { 0.0F, 0.0F, 0.0F, 0.0F, 0.0F }
                    };

                    // The argument order makes the result apply grayScale first and mul second.
                    _disabledImageColorMatrix = MultiplyColorMatrix(mul, grayScale);
                }

                return _disabledImageColorMatrix;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Entry [row][col] is the dot product of row 'row' of matrix2 with column 'col' of
        /// matrix1, which is first copied into the column buffer. That makes the result
        /// matrix2×matrix1. Because ColorMatrix transforms row vectors, applying the result equals
        /// applying matrix2 and then matrix1. Both inputs must be at least 5×5.
        /// </summary>
        private static ColorMatrix MultiplyColorMatrix(float[][] matrix1, float[][] matrix2)
        {
            float[][] colorMatrix = new float[5][];
            for (Int32 i = 0; i < 5; i++)
            {
                colorMatrix[i] = new float[5];
            }

            float[] column = new float[5];
            for (Int32 col = 0; col < 5; ++col)
            {
                for (Int32 row = 0; row < 5; ++row)
                {
                    column[row] = matrix1[row][col];
                }
                for (Int32 row = 0; row < 5; ++row)
                {
                    float[] vector2 = matrix2[row];
                    float num2 = 0f;
                    for (Int32 i = 0; i < 5; i++)
                    {
                        num2 += vector2[i] * column[i];
                    }
                    colorMatrix[row][col] = num2;
                }
            }
            return new ColorMatrix(colorMatrix);
        }

        /// <summary>
        /// Gets 'disabled' version of specified image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <returns>Resulting image.</returns>
        public static Image GetDisabledImage(Image image)
        {
            if (image == null)
            {
                // Only null is rejected. Any other image is redrawn into a new Bitmap that the
                // caller owns.
                throw new ArgumentNullException("image");
            }

            using (ImageAttributes imageAttributes = new ImageAttributes())
            {
                // No color key is set, so no color is made transparent; only the matrix changes
                // the pixels.
                imageAttributes.ClearColorKey();
                imageAttributes.SetColorMatrix(DisabledImageColorMatrix);

                Size size = image.Size;
                // Bitmap(width, height) uses 32bpp ARGB, so the reduced alpha from the matrix is
                // kept.
                Bitmap result = new Bitmap(size.Width, size.Height);

                using (Graphics graphics = Graphics.FromImage(result))
                {
                    // The source rectangle covers the whole image in pixels, so every pixel is
                    // mapped through the matrix at the same size.
                    graphics.DrawImage(image, new Rectangle(0, 0, size.Width, size.Height), 0, 0, size.Width, size.Height, GraphicsUnit.Pixel, imageAttributes);
                }

                return result;
            }
        }

        /// <summary>
        /// Determines whether application is currently active.
        /// </summary>
        /// <returns>True if any top level window belonging to application is currently active, else false.</returns>
        public static Boolean IsApplicationActive
        {
            get
            {
                // Delegates to the tooltip's check, which compares the foreground window's process
                // id with this process's id.
                return RibbonToolTip.IsAppActive;
            }
        }

        /// <summary>
        /// Draws arrow.
        /// </summary>
        /// <param name="graphics">Graphics.</param>
        /// <param name="x">X.</param>
        /// <param name="y">Y.</param>
        /// <param name="direction">Direction.</param>
        /// <param name="color">Color.</param>
        public static void DrawArrow(Graphics graphics, Int32 x, Int32 y, ArrowDirection direction, Color color)
        {
            // Convenience overload that forwards to the Point version.
            DrawArrow(graphics, new Point(x, y), direction, color);
        }

        /// <summary>
        /// Draws arrow.
        /// </summary>
        /// <param name="graphics">Graphics.</param>
        /// <param name="location">Location.</param>
        /// <param name="direction">Direction.</param>
        /// <param name="color">Color.</param>
        public static void DrawArrow(Graphics graphics, Point location, ArrowDirection direction, Color color)
        {
            if (graphics == null)
            {
                throw new ArgumentNullException("graphics");
            }

            using (Brush b = new SolidBrush(color))
            {
                Point[] points;

                // Each case fills a small triangle around location. Left and Right have a vertical
                // base from y-4 to y+4 at x+2 or x-2, with the tip at x-2 or x+2. Up and Down have
                // a horizontal base from x-2 to x+3, with the tip three pixels away vertically.
                switch (direction)
                {
                    case ArrowDirection.Left:
                        {
                            points = new[]{ new Point(location.X + 2, location.Y - 4), new Point(location.X + 2, location.Y + 4), 
                                new Point(location.X - 2, location.Y) };
                        }
                        break;
                    case ArrowDirection.Up:
                        {
                            points = new[]{ new Point(location.X - 2, location.Y + 1), new Point(location.X + 3, location.Y + 1), 
                                new Point(location.X, location.Y - 2) };
                        }
                        break;
                    case ArrowDirection.Right:
                        {
                            points = new[]{ new Point(location.X - 2, location.Y - 4), new Point(location.X - 2, location.Y + 4), 
                                new Point(location.X + 2, location.Y) };
                        }
                        break;
                    // Any value other than Left, Up or Right, including Down, draws the downward
                    // triangle: base at y-1, tip at y+2.
                    default:
                        {
                            points = new[]{ new Point(location.X - 2, location.Y - 1), new Point(location.X + 3, location.Y - 1), 
                                new Point(location.X, location.Y + 2) };
                        }
                        break;
                }

                graphics.FillPolygon(b, points);
            }
        }

        /// <summary>
        /// Decodes the given window message as string.
        /// </summary>
        /// <param name="message">Message to decode.</param>
        /// <returns>Decoded message as string.</returns>
        public static String DecodeMessage(Message message)
        {
            if (_decodeMessage == null)
            {
                // The type is looked up by name in the System.Windows.Forms assembly. throwOnError
                // is true, so a missing type throws rather than returning null.
                Type type = typeof(Message).Assembly.GetType("System.Windows.Forms.MessageDecoder", true);
                _decodeMessage = type.GetMethod("ToString", BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod);
            }

            // Invokes the cached public instance ToString with the boxed message as target and no
            // arguments.
            return (String)_decodeMessage.Invoke(message, null);
        }

        /// <summary>
        /// Draws group separator.
        /// </summary>
        /// <param name="graphics">Graphics.</param>
        /// <param name="rectangle">Rectangle.</param>
        public static void DrawSeparator(Graphics graphics, Rectangle rectangle)
        {
            if (graphics == null)
            {
                throw new ArgumentNullException("graphics");
            }

            SmoothingMode oldMode = graphics.SmoothingMode;
            // Smoothing is turned off so the 1-pixel lines fall on whole pixels; the old mode is
            // restored at the end.
            graphics.SmoothingMode = SmoothingMode.None;

            using (Pen penWhite = new Pen(Color.White, 1))
            {
                // White lines one pixel left and right of X, from Y+1 to Bottom-1. Example: X=50,
                // Y=10, height 40 gives white at x=49 and x=51 from y=11 to y=49, with the
                // gradient column at x=50.
                graphics.DrawLine(penWhite, rectangle.X - 1, rectangle.Y + 1, rectangle.X - 1, rectangle.Bottom - 1);
                graphics.DrawLine(penWhite, rectangle.X + 1, rectangle.Y + 1, rectangle.X + 1, rectangle.Bottom - 1);
            }

            // rectangle is a struct copy, so narrowing it to one pixel wide does not affect the
            // caller.
            rectangle.Width = 1;

            using (Brush brush = new LinearGradientBrush(rectangle, Color.White, Color.Gray, LinearGradientMode.Vertical))
            {
                graphics.FillRectangle(brush, rectangle);
            }

            graphics.SmoothingMode = oldMode;
        }

        /// <summary>
        /// Draws rounded rectangle.
        /// </summary>
        /// <param name="graphics">Graphics.</param>
        /// <param name="rectangle">Rectangle.</param>
        /// <param name="pen">Pen.</param>
        /// <param name="radius">Radius.</param>
        public static void DrawRoundedRectangle(Graphics graphics, Rectangle rectangle, Pen pen, Int32 radius)
        {
            if (graphics == null)
            {
                throw new ArgumentNullException("graphics");
            }

            SmoothingMode oldMode = graphics.SmoothingMode;
            // Anti-aliasing softens the curved corners; the path comes from
            // GetRoundedRectanglePath, so an empty rectangle or a radius of 0 or less throws.
            graphics.SmoothingMode = SmoothingMode.AntiAlias;

            using (GraphicsPath path1 = GetRoundedRectanglePath(rectangle, radius))
            {
                graphics.DrawPath(pen, path1);
            }

            graphics.SmoothingMode = oldMode;
        }

        /// <summary>
        /// Fills rounded rectangle.
        /// </summary>
        /// <param name="graphics">Graphics.</param>
        /// <param name="rectangle">Rectangle.</param>
        /// <param name="brush">Brush.</param>
        /// <param name="radius">Radius.</param>
        public static void FillRoundedRectangle(Graphics graphics, Rectangle rectangle, Brush brush, Int32 radius)
        {
            // Overload without a border pen.
            FillRoundedRectangle(graphics, rectangle, brush, radius, null);
        }

        /// <summary>
        /// Fills rounded rectangle.
        /// </summary>
        /// <param name="graphics">Graphics.</param>
        /// <param name="rectangle">Rectangle.</param>
        /// <param name="brush">Brush.</param>
        /// <param name="radius">Radius.</param>
        /// <param name="border">Border.</param>
        public static void FillRoundedRectangle(Graphics graphics, Rectangle rectangle, Brush brush, Int32 radius, Pen border)
        {
            if (graphics == null)
            {
                throw new ArgumentNullException("graphics");
            }

            SmoothingMode oldMode = graphics.SmoothingMode;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;

            using (GraphicsPath path1 = GetRoundedRectanglePath(rectangle, radius))
            {
                // The fill comes first, so the optional border stroke is drawn on top of the
                // fill's edge.
                graphics.FillPath(brush, path1);

                if (border != null)
                {
                    graphics.DrawPath(border, path1);
                }
            }

            graphics.SmoothingMode = oldMode;
        }

        /// <summary>
        /// Gets path to be used to create rounded rectangle.
        /// </summary>
        /// <param name="rectangle">Rectangle.</param>
        /// <param name="radius">Radius.</param>
        /// <returns>Path.</returns>
        public static GraphicsPath GetRoundedRectanglePath(Rectangle rectangle, Int32 radius)
        {
            if (rectangle.IsEmpty)
            {
                throw new ArgumentException(null, "rectangle");
            }
            if (radius <= 0)
            {
                throw new ArgumentException(null, "radius");
            }

            // Each corner arc is drawn in a square box one diameter wide, set in that corner.
            Int32 diameter = radius * 2;

            // The outline runs clockwise from the lower left: left edge up, then arcs starting at
            // 180°, 270°, 0° and 90°, each sweeping 90°, joined by the edges. Example: 0,0,100,40
            // with radius 8 gives top and bottom edges from x=8 to x=92, side edges from y=8 to
            // y=32, and 16×16 corner boxes. The caller owns the returned path.
            GraphicsPath path = new GraphicsPath();
            path.AddLine(rectangle.Left, rectangle.Bottom - radius, rectangle.Left, rectangle.Top + radius);
            path.AddArc(rectangle.Left, rectangle.Top, diameter, diameter, 180, 90);
            path.AddLine(rectangle.Left + radius, rectangle.Top, rectangle.Right - radius, rectangle.Top);
            path.AddArc(rectangle.Right - diameter, rectangle.Top, diameter, diameter, 270, 90);
            path.AddLine(rectangle.Right, rectangle.Top + radius, rectangle.Right, rectangle.Bottom - radius);
            path.AddArc(rectangle.Right - diameter, rectangle.Bottom - diameter, diameter, diameter, 0, 90);
            path.AddLine(rectangle.Right - radius, rectangle.Bottom, rectangle.Left + radius, rectangle.Bottom);
            path.AddArc(rectangle.Left, rectangle.Bottom - diameter, diameter, diameter, 90, 90);
            path.CloseFigure();

            return path;
        }

        /// <summary>
        /// Draws drop shadow.
        /// </summary>
        /// <param name="graphics">Graphics.</param>
        /// <param name="sourceRectangle">Rectangle.</param>
        /// <param name="baseColor">Base color.</param>
        /// <param name="shadowDepth">Shadow depth.</param>
        /// <param name="lightSourcePosition">Light source position.</param>
        /// <param name="lightSourceIntensity">Light source intensity.</param>
        /// <param name="roundEdges">True to round edges, else false.</param>
        public static void DrawDropShadow(Graphics graphics, Rectangle sourceRectangle, Color baseColor, Int32 shadowDepth, LightSourcePosition lightSourcePosition,
                                          Single lightSourceIntensity, Boolean roundEdges)
        {
            if (graphics == null)
            {
                throw new ArgumentNullException("graphics");
            }
            // Rejects empty or negative-size rectangles, a depth outside 1 to 12, and an intensity
            // outside (0, 1].
            if (sourceRectangle.IsEmpty || sourceRectangle.Width < 0 || sourceRectangle.Height < 0)
            {
                throw new ArgumentException(null, "sourceRectangle");
            }
            if (shadowDepth < 1 || shadowDepth > 12)
            {
                throw new ArgumentException(null, "shadowDepth");
            }
            if (lightSourceIntensity <= 0f || lightSourceIntensity > 1)
            {
                throw new ArgumentException(null, "lightSourceIntensity");
            }

            Rectangle gradientRectangle = sourceRectangle;
            Size widthDecrement = Size.Empty;

            // Center grows the shadow by shadowDepth on every side before any shift.
            if ((lightSourcePosition & LightSourcePosition.Center) == LightSourcePosition.Center)
            {
                gradientRectangle.Inflate(shadowDepth, shadowDepth);
            }

            // The shadow moves by shadowDepth+1 away from the light: Left shifts it right and Top
            // shifts it down. Left wins over Right and Top over Bottom when both are set. Example:
            // depth 4 with Left|Top offsets it by (5, 5).
            if ((lightSourcePosition & LightSourcePosition.Left) == LightSourcePosition.Left)
            {
                widthDecrement.Width += shadowDepth + 1;
            }
            else if ((lightSourcePosition & LightSourcePosition.Right) == LightSourcePosition.Right)
            {
                widthDecrement.Width -= shadowDepth + 1;
            }
            if ((lightSourcePosition & LightSourcePosition.Top) == LightSourcePosition.Top)
            {
                widthDecrement.Height += shadowDepth + 1;
            }
            else if ((lightSourcePosition & LightSourcePosition.Bottom) == LightSourcePosition.Bottom)
            {
                widthDecrement.Height -= shadowDepth + 1;
            }

            gradientRectangle.Offset(widthDecrement.Width, widthDecrement.Height);

            // The container isolates the clip and smoothing changes, and EndContainer in finally
            // undoes them even if drawing throws.
            GraphicsContainer currentContainer = graphics.BeginContainer();

            using (GraphicsPath graphicsPath = new GraphicsPath())
            {
                if (roundEdges)
                {
                    // Rounded shadows use a fixed corner radius of 8, whatever shadowDepth is.
                    graphicsPath.AddPath(GetRoundedRectanglePath(sourceRectangle, 8), true);
                }
                else
                {
                    graphicsPath.AddRectangle(sourceRectangle);
                }

                try
                {
                    using (Region region = new Region(graphicsPath))
                    {
                        graphics.SmoothingMode = SmoothingMode.AntiAlias;
                        // Excluding the source shape from the clip means the shadow paints only
                        // outside the object.
                        graphics.ExcludeClip(region);

                        Color color = Color.FromArgb((Int32)(40 * lightSourceIntensity), baseColor);
                        // Alpha starts at 40×intensity, truncated, and rises by max(40/depth, 2)
                        // per ring. Example: depth 4 at intensity 1 gives alpha 40, 50, 60 and 70.
                        // Each ring is one pixel smaller and overlays the previous ones, so
                        // overlapping translucent fills grow darker toward the middle.
                        Int32 increment = Math.Max(40 / shadowDepth, 2);

                        for (Int32 i = 0; i < shadowDepth; i++)
                        {
                            // The shrink happens before the first fill, so even the outermost ring
                            // lies one pixel inside the offset rectangle.
                            gradientRectangle.Inflate(-1, -1);

                            using (Brush solidBrush = new SolidBrush(color))
                            {
                                using (GraphicsPath path = new GraphicsPath())
                                {
                                    if (roundEdges)
                                    {
                                        path.AddPath(GetRoundedRectanglePath(gradientRectangle, 8), true);
                                    }
                                    else
                                    {
                                        path.AddRectangle(gradientRectangle);
                                    }

                                    graphics.FillPath(solidBrush, path);
                                }
                            }

                            color = Color.FromArgb(color.A + increment, color.R, color.G, color.B);
                        }
                    }
                }
                finally
                {
                    graphics.EndContainer(currentContainer);
                }
            }
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// Light source position.
        /// </summary>
        [Flags]
        public enum LightSourcePosition
        {
            /// <summary>
            /// Left.
            /// </summary>
            Left = 1,
            /// <summary>
            /// Right.
            /// </summary>
            Right = 2,
            /// <summary>
            /// Top.
            /// </summary>
            Top = 4,
            /// <summary>
            /// Bottom.
            /// </summary>
            Bottom = 8,
            /// <summary>
            /// Center.
            /// </summary>
            Center = 16
        }

        #endregion
    }
}
