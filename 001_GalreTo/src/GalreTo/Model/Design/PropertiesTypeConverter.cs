using System;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Reflection;
using GalreTo.Model.Common.Design;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Model.Common;
using System.Windows.Forms;

namespace GalreTo.Model.Design
{
    /// <summary>
    /// Provides a type converter that displays the design-level properties of an object.
    /// </summary>
    public class PropertiesTypeConverter : TypeConverter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PropertiesTypeConverter"/> class.
        /// </summary>
        public PropertiesTypeConverter()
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
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }
        /// <summary>
        /// Lists each readable property marked for either design model level as one line of name,
        /// separator and formatted value; a null object gives null.
        /// </summary>
        public static string GetDisplayName(object value)
        {
            if (value == null)
                return null;

            StringBuilder builder = new StringBuilder();

            foreach (PropertyInfo propertyInfo in value.GetType().GetProperties())
            {
                if (propertyInfo.CanRead)
                {
                    ModelLevel modelLevel = ModelLevelAttribute.GetModelLevel(propertyInfo);

                    // A property qualifies when either design level flag is set in its model
                    // level.
                    if ((modelLevel & ModelLevel.Design1) == ModelLevel.Design1 ||
                       (modelLevel & ModelLevel.Design2) == ModelLevel.Design2)
                    {
                        try
                        {
                            object v = propertyInfo.GetValue(value, null);

                            // The value is read before anything is appended, so a property whose
                            // getter throws adds nothing.
                            builder.Append(propertyInfo.Name);
                            builder.Append(SytaRa.License.Handler.GetValue<char>(345, System.Reflection.Assembly.GetExecutingAssembly()));
                            builder.AppendFormat(SytaRa.License.Handler.GetValue<string>(227, System.Reflection.Assembly.GetExecutingAssembly()) + Environment.NewLine, v);
                        }
                        catch (CodeFluentException ce)
                        {
                            // One exception code stops the listing and returns the lines built so
                            // far; other CodeFluentException codes skip just that property.
                            if (ce.Code == SytaRa.License.Handler.GetValue<int>(1919, System.Reflection.Assembly.GetExecutingAssembly()))
                                return builder.ToString();
                        }
                        catch (TargetInvocationException te)
                        {
                            // Reflection wraps getter exceptions, so the same code is checked on
                            // the inner exception.
                            CodeFluentException ce = te.InnerException as CodeFluentException;
                            if (ce != null && ce.Code == SytaRa.License.Handler.GetValue<int>(1919, System.Reflection.Assembly.GetExecutingAssembly()))
                                return builder.ToString();
                        }
                        catch
                        {
                        }
                    }
                }
            }

            return builder.ToString();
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
            if (destinationType != typeof(string))
                return base.ConvertTo(context, culture, value, destinationType);

            return GetDisplayName(value);
        }
    }
}
