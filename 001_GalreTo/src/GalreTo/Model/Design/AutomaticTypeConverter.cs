/*
 * Converts property-grid values to and from strings, using the property's DefaultValueAttribute,
 * or a newly created instance, as the reference value. Parsing falls back to that default and
 * formatting shows it as an empty string, with ConvertUtilities doing the actual conversions.
 */
using System;
using System.ComponentModel;

using GalreTo.Runtime.Utilities;
using GalreTo.Model.Common;

namespace GalreTo.Model.Design
{
    /// <summary>
    /// Provides a type converter that automatically converts to a string.
    /// </summary>
    public class AutomaticTypeConverter : TypeConverter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AutomaticTypeConverter"/> class.
        /// </summary>
        public AutomaticTypeConverter()
        {
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }
            return base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// An attribute value wins over the passed value; otherwise a new instance of the value's
        /// runtime type is built, which throws if that type lacks a public parameterless
        /// constructor.
        /// </summary>
        private static object GetDefaultValue(ITypeDescriptorContext context, object value)
        {
            DefaultValueAttribute attribute = AssemblyUtilities.GetAttribute<DefaultValueAttribute>(context.PropertyDescriptor.Attributes);
            if (attribute != null)
            {
                return attribute.Value;
            }
            if (value == null)
            {
                return null;
            }
            return Activator.CreateInstance(value.GetType());
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            Type propertyType = context.PropertyDescriptor.PropertyType;
            // Passing null means only the attribute counts here, so a reference-type property
            // without one gets a null default.
            object defaultValue = GetDefaultValue(context, null);
            // For example, an int property with no attribute gets 0 as its default.
            if (defaultValue == null && propertyType.IsValueType)
            {
                defaultValue = Activator.CreateInstance(propertyType);
            }
            return ConvertUtilities.ChangeType(value, propertyType, defaultValue);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                return true;
            }
            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value != null)
            {
                object defaultValue = GetDefaultValue(context, value);
                // An int 0 with no attribute equals the created default 0, so it is written as an
                // empty string.
                if (value.Equals(defaultValue))
                {
                    return "";
                }
                // The default's string form is passed as the second argument of the value's
                // conversion.
                string typeName = ConvertUtilities.ChangeType<string>(defaultValue);
                return ConvertUtilities.ChangeType<string>(value, typeName);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
