using System;
using System.ComponentModel;
using System.Globalization;
using GalreTo.Model.Common;
using System.Text;
using GalreTo.Model.Common.Design;
using GalreTo.Runtime;
using SytaRa.License;
using System.Reflection;

namespace GalreTo.Model.Design
{
    /// <summary>
    /// Provides an type converter for a <see cref="ProjectEnumeration"/>.
    /// </summary>
    public class ProjectEnumerationTypeConverter : TypeConverter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectEnumerationTypeConverter"/> class.
        /// </summary>
        public ProjectEnumerationTypeConverter()
        {
        }

        /// <summary>
        /// Returns whether this converter can convert the object to the specified type, using the specified context.
        /// </summary>
        /// <param name="context">An <see cref="ITypeDescriptorContext"/> object that provides a format context.</param>
        /// <param name="destinationType">A <see cref="Type"/> that represents the type you want to convert to.</param>
        /// <returns>true if this converter can perform the conversion; otherwise, false.</returns>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(string))
                return true;

            return base.CanConvertTo(context, destinationType);
        }

        /// <summary>
        /// Converts the given value object to the specified type, using the specified context and culture information.
        /// </summary>
        /// <param name="context">An <see cref="ITypeDescriptorContext"/> object that provides a format context.</param>
        /// <param name="culture">A <see cref="CultureInfo"/> object that specifies the culture to represent the color.</param>
        /// <param name="value">The value to convert.</param>
        /// <param name="destinationType">The type to convert the value parameter to.</param>
        /// <returns>The converted value.</returns>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            try
            {
                if (destinationType == typeof(string))
                {
                    Property property = GalreTo.Model.Common.PropertyAttribute.FindProperty(context);

                    if (property != null)
                    {
                        Enumeration enumeration = property.ProjectEnumeration;

                        if (enumeration != null)
                        {
                            StringBuilder builder = new StringBuilder();

                            // Each enumeration value that Parse yields for the value is listed by
                            // name, joined by a separator added before every name but the first.
                            foreach (EnumerationValue enumerationValue in enumeration.Parse(Convert.ToString(value, CultureInfo.InvariantCulture)))
                            {
                                if (builder.Length > 0)
                                    builder.Append(SytaRa.License.Handler.GetValue<string>(1048, System.Reflection.Assembly.GetExecutingAssembly()));

                                builder.Append(enumerationValue.Name);
                            }

                            return builder.ToString();
                        }
                    }
                }

                return base.ConvertTo(context, culture, value, destinationType);
            }
            catch (Exception e)
            {
                // Failures are reported and the default conversion is used instead.
                GalreTo.Runtime.Diagnostics.ExceptionHandler.Current.Report(e);
                return base.ConvertTo(context, culture, value, destinationType);
            }
        }
    }
}
