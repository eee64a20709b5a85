using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.Design
{
    /// <summary>
    /// Type converter class for Enum.
    /// </summary>
    public class EnumTypeConverter : TypeConverter
    {
        /// <summary>
        /// Returns whether this converter can convert an object of the given type to the type of this converter, using the specified context.
        /// </summary>
        /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext"/> that provides a format context.</param>
        /// <param name="sourceType">A <see cref="T:System.Type"/> that represents the type you want to convert from.</param>
        /// <returns>True if this converter can perform the conversion.</returns>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Strings are accepted so property grids can type values in.
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// Converts the given object to the type of the described property, using the specified context and culture information.
        /// </summary>
        /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext"/> that provides a format context.</param>
        /// <param name="culture">The <see cref="T:System.Globalization.CultureInfo"/> to use as the current culture.</param>
        /// <param name="value">The object to convert.</param>
        /// <returns>An <see cref="T:System.Object"/> that represents the converted value.</returns>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // The target type comes from the described property, not from the value, so context
            // and its PropertyDescriptor must not be null.
            return ConvertUtilities.ChangeType(value, context.PropertyDescriptor.PropertyType, culture);
        }

        /// <summary>
        /// Returns whether this converter can convert the object to the specified type, using the specified context.
        /// </summary>
        /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext"/> that provides a format context.</param>
        /// <param name="destinationType">A Type that represents the type you want to convert to.</param>
        /// <returns>True if this converter can perform the conversion.</returns>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        static IEnumerable<string> GetZeroNames(Type type)
        {
            // Enum.GetNames and Enum.GetValues list members in the same order, so index i pairs a
            // name with its value.
            Array names = Enum.GetNames(type);
            Array values = Enum.GetValues(type);

            for (int i = 0; i < names.Length; i++)
            {
                ulong val = ConvertUtilities.EnumToUInt64(values.GetValue(i));
                if (val == 0)
                {
                    yield return (string)names.GetValue(i);
                }
            }
        }

        /// <summary>
        /// Converts the given value object to the specified type, using the specified context and culture information.
        /// </summary>
        /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext"/> that provides a format context.</param>
        /// <param name="culture">A <see cref="T:System.Globalization.CultureInfo"/>. If null is passed, the current culture is assumed.</param>
        /// <param name="value">The <see cref="T:System.Object"/> to convert.</param>
        /// <param name="destinationType">The <see cref="T:System.Type"/> to convert the value parameter to.</param>
        /// <returns>An <see cref="T:System.Object"/> that represents the converted value.</returns>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Only flags enums are rewritten. Everything else uses the default conversion.
            if (destinationType == typeof(string) && ConvertUtilities.IsFlagsEnum(context.PropertyDescriptor.PropertyType))
            {
                // Formats through Enum.ToString, which joins flag names with ", ".
                string str = string.Format("{0}", value);

                foreach (string zeroName in GetZeroNames(context.PropertyDescriptor.PropertyType))
                {
                    // A value that is exactly the zero member, such as "None", keeps its name.
                    if (str == zeroName)
                    {
                        return str;
                    }

                    // Removes the zero name from the middle: "Read, None, Write" becomes "Read,
                    // Write".
                    str = str.Replace(", " + zeroName + ",", ",").Trim();
                    // Removes the zero name at the start: "None, Read" becomes "Read".
                    if (str.StartsWith(zeroName + ","))
                    {
                        str = str.Substring(zeroName.Length + 1).Trim();
                    }
                    // Removes the zero name at the end: "Read, None" becomes "Read".
                    if (str.EndsWith(", " + zeroName))
                    {
                        str = str.Substring(0, str.Length - (zeroName.Length + 2)).Trim();
                    }
                }

                return str;
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
