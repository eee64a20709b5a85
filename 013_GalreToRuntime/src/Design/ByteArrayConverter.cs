using System;
using System.ComponentModel;
using System.Globalization;
using GalreTo.Runtime.Utilities;
using System.Drawing;

namespace GalreTo.Runtime.Design
{
    /// <summary>
    /// Convert a <see cref="Byte"/> array.
    /// </summary>
    public class ByteArrayConverter : TypeConverter
    {
        /// <summary>
        /// Returns whether this converter can convert the object to the specified type, using the specified context.
        /// </summary>
        /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext"></see> that provides a format context.</param>
        /// <param name="destinationType">A <see cref="T:System.Type"></see> that represents the type you want to convert to.</param>
        /// <returns>true if this converter can perform the conversion; otherwise, false.</returns>
        /// <exception cref="T:System.ArgumentNullException">The destinationType parameter is null.</exception>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                return true;
            }
            else if (destinationType == typeof(Image))
            {
                return true;
            }
            return base.CanConvertTo(context, destinationType);
        }

        /// <summary>
        /// Returns whether this converter can convert an object of the given type to the type of this converter, using the specified context.
        /// </summary>
        /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext"></see> that provides a format context.</param>
        /// <param name="sourceType">A <see cref="T:System.Type"></see> that represents the type you want to convert from.</param>
        /// <returns>true if this object can perform the conversion; otherwise, false.</returns>
        /// <exception cref="T:System.ArgumentNullException">The sourceType parameter is null.</exception>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }
            return base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// Converts the given object to the type of this converter, using the specified context and culture information.
        /// </summary>
        /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext"></see> that provides a format context.</param>
        /// <param name="culture">The <see cref="T:System.Globalization.CultureInfo"></see> to use as the current culture.</param>
        /// <param name="value">The <see cref="T:System.Object"></see> to convert.</param>
        /// <returns>An <see cref="T:System.Object"></see> that represents the converted value.</returns>
        /// <exception cref="T:System.NotSupportedException">The conversion cannot be performed.</exception>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // A null input gives an empty array rather than null, so callers always get an array
            // back. Any other value is parsed from its ToString text.
            if (value == null)
            {
                return new byte[] { };
            }
            return ConvertUtilities.ToBytesFromHexa(value.ToString());
        }

        /// <summary>
        /// Gets the bitmap.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <returns></returns>
        public static Bitmap GetBitmap(byte[] bytes)
        {
            return GetBitmap(bytes, null, -1);
        }

        /// <summary>
        /// Gets the bitmap.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <param name="fontFamilyName">Name of the font family.</param>
        /// <param name="fontEmSize">Size of the font em.</param>
        /// <returns></returns>
        public static Bitmap GetBitmap(byte[] bytes, string fontFamilyName, float fontEmSize)
        {
            // A null font name or a negative size selects the defaults, 7 point Microsoft Sans
            // Serif; GetBitmap(bytes) uses -1 to ask for them.
            if (fontFamilyName == null)
            {
                fontFamilyName = "Microsoft Sans Serif";
            }
            if (fontEmSize < 0)
            {
                fontEmSize = 7;
            }

            // The text is the same "0x"-prefixed hex that ConvertTo returns for string.
            string s = "0x" + ConvertUtilities.ToHexa(bytes);

            using (Font font = new Font(fontFamilyName, fontEmSize))
            {
                SizeF sf;
                // The text is measured against the screen so the bitmap can be sized before it is
                // drawn.
                using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
                {
                    sf = g.MeasureString(s, font);        
                }
                {
                    // Adds 2 pixels to each dimension to leave a 1-pixel margin for the text drawn
                    // at (1,1). For example, 50.7 by 11.2 becomes 52 by 13 after the cast
                    // truncates. The caller owns the returned bitmap and must dispose it.
                    Bitmap bmp = new Bitmap((int)sf.Width + 2, (int)sf.Height + 2);
                    using (Graphics g = Graphics.FromImage(bmp))
                    {
                        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                        g.DrawString(s, font, Brushes.Black, 1, 1);

                        return bmp;
                    }
                }
            }
        }

        /// <summary>
        /// Converts the given value object to the specified type, using the specified context and culture information.
        /// </summary>
        /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext"></see> that provides a format context.</param>
        /// <param name="culture">A <see cref="T:System.Globalization.CultureInfo"></see>. If null is passed, the current culture is assumed.</param>
        /// <param name="value">The <see cref="T:System.Object"></see> to convert.</param>
        /// <param name="destinationType">The <see cref="T:System.Type"></see> to convert the value parameter to.</param>
        /// <returns>An <see cref="T:System.Object"></see> that represents the converted value.</returns>
        /// <exception cref="T:System.ArgumentNullException">The destinationType parameter is null.</exception>
        /// <exception cref="T:System.NotSupportedException">The conversion cannot be performed.</exception>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // A value that is not a byte array becomes null here and is still sent to ToHexa for
            // string and Image output.
            byte[] bytes = value as byte[];

            if (destinationType == typeof(string))
            {
                return "0x" + ConvertUtilities.ToHexa(bytes);
            }
            else if (destinationType == typeof(Image))
            {
                return GetBitmap(bytes);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
