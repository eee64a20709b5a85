/*
 * Lets property grids and designers treat a connection-string property as text. Converting to
 * string yields the masked form. Converting from string keeps the string when the property is
 * itself a string, and otherwise builds an instance of the property's declared type from it.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;

namespace GalreTo.Runtime.Database.Design
{
    public class ConnectionStringObjectTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }
            return base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                return true;
            }
            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, Object value)
        {
            string connectionString = value as string;

            if (connectionString != null)
            {
                if (context.PropertyDescriptor.PropertyType == typeof(string))
                {
                    return connectionString;
                }

                // Needs context and its PropertyDescriptor to be present, and needs the property
                // type to have a public constructor taking one string; that constructor then
                // parses the text.
                return Activator.CreateInstance(context.PropertyDescriptor.PropertyType, connectionString);
            }

            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, Object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                ConnectionStringObject o = value as ConnectionStringObject;

                if (o != null)
                {
                    // Passwords are masked here, so the grid's display text never shows them.
                    return o.ToString(false);
                }
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
