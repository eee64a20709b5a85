/*
 * Lets designers turn text into values of T and values of T back into text, handing both
 * directions to ConvertUtilities. Any case it does not cover goes to the base TypeConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.Design
{
    /// <summary>
    /// Converts values from and to text through <see cref="ConvertUtilities.ChangeType(object, Type, object, IFormatProvider)"/>.
    /// </summary>
    public class ChangeTypeConverter<T> : TypeConverter
    {
        /// <inheritdoc/>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Only strings are claimed beyond what the base accepts, although ConvertFrom below
            // tries any source value.
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        /// <inheritdoc/>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        /// <inheritdoc/>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            object result;
            // The caller's culture is passed through, so parsing follows its formats.
            if (ConvertUtilities.TryChangeType(value, typeof(T), culture, out result))
                return result;

            // When conversion fails, the base converter handles or rejects the value.
            return base.ConvertFrom(context, culture, value);
        }

        /// <inheritdoc/>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // No format is given, so the text comes from the culture alone.
            if (destinationType == typeof(string))
                return ConvertUtilities.ChangeType<string>(value, null, culture);

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
