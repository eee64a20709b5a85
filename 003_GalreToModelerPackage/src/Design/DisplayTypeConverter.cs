/*
 * Turns objects into display strings for design-time property grids. It prefers the IDisplayable
 * DisplayName, then a public instance DisplayName property found by reflection, then a public Name
 * property. When none of these yields a non-null value, conversion falls back to the base
 * TypeConverter.
 */
using System;
using GalreTo.Runtime;
using GalreTo.Runtime.Design;
using System.Reflection;

namespace GalreTo.Modeler.Package.Design
{
    public class DisplayTypeConverter : System.ComponentModel.TypeConverter
    {
        public override bool CanConvertTo(System.ComponentModel.ITypeDescriptorContext context, Type destinationType)
        {
            // String conversion is claimed for every value type, so ConvertTo must cope with
            // objects that expose no name; those fall through to the base converter.
            if (destinationType == typeof(System.String))
            {
                return true;
            }

            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (value != null && destinationType == typeof(System.String))
            {
                IDisplayable displayable = value as IDisplayable;
                if (displayable != null)
                {
                    return displayable.DisplayName;
                }

                PropertyInfo propinf = value.GetType().GetProperty("DisplayName", BindingFlags.Instance | BindingFlags.Public);
                if (propinf == null)
                {
                    // Name is consulted only when no public DisplayName property exists; a
                    // DisplayName property that returns null goes straight to the base converter
                    // without trying Name.
                    propinf = value.GetType().GetProperty("Name", BindingFlags.Instance | BindingFlags.Public);
                }
                if (propinf != null)
                {
                    object v = propinf.GetValue(value, null);
                    if (v != null)
                    {
                        return v.ToString();
                    }
                }
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
