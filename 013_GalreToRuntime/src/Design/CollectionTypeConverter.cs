/*
 * Type converter that turns collection-like values into a one-line summary string, such as "Count:
 * 3", instead of their default text. Any conversion that is not to string goes to the base
 * TypeConverter.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace GalreTo.Runtime.Design
{
    public class CollectionTypeConverter : TypeConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (ReferenceEquals(destinationType, typeof(string)))
            {
                return true;
            }

            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // The checks run in a fixed order. A null value gives "Count: 0". Any IFormattable
            // uses its own ToString(). Any ICollection gives "Count: n". Otherwise the first
            // public instance property named Count, then Length, is read by reflection.
            if (ReferenceEquals(destinationType, typeof(string)))
            {
                if (value == null)
                {
                    return "Count: 0";
                }

                IFormattable formattable = value as IFormattable;
                if (formattable != null)
                {
                    return formattable.ToString();
                }

                ICollection collection = value as ICollection;
                if (collection != null)
                {
                    return "Count: " + collection.Count;
                }

                // Example: a string is neither IFormattable nor ICollection but has Length, so
                // "hello" becomes "Length: 5". If neither property exists, or it returns null, the
                // value falls through to base.ConvertTo.
                PropertyInfo proprerty = value.GetType().GetProperty("Count", BindingFlags.Public | BindingFlags.Instance);
                if (proprerty == null) {
                    proprerty = value.GetType().GetProperty("Length", BindingFlags.Public | BindingFlags.Instance);
                }

                if (proprerty != null)
                {
                    object count = proprerty.GetValue(value, null);
                    if (count != null)
                    {
                        return proprerty.Name + ": " + count;
                    }
                }
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
