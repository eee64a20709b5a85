namespace GalreTo.Model.Common.Design
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Globalization;
	using System.Linq;
	using GalreTo.Model.Common.Naming;
	using GalreTo.Runtime.Design;
	using GalreTo.Runtime.Utilities;

	/// <summary>
	/// Provides a type converter to convert one model element to another type, using a specified context.
	/// This class inherits from <see cref="ExpandableObjectConverter"/>.
	/// </summary>
	public class ModelTypeConverter : ExpandableObjectConverter
	{
		/// <summary>
		/// Returns whether this converter can convert an object of the given type to the type of this converter, using the specified context.
		/// </summary>
		/// <param name="context">The <see cref="ITypeDescriptorContext"/> that provides a format context.</param>
		/// <param name="destinationType">The <see cref="Type"/> you want to convert to.</param>
		/// <returns></returns>
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			// Any value can become text, because GetDisplayName always falls back to ToString.
			if (destinationType == typeof(string))
				return true;

			return base.CanConvertTo(context, destinationType);
		}

		/// <summary>
		/// Gets the display name from the specified value.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>The display name.</returns>
		public static string GetDisplayName(object value)
		{
			if (value == null)
				return null;

			// The first interface that matches wins, and its name is returned even when null.
			// Later fallbacks are reached only by objects that implement none of these interfaces.
			IDisplayable model = value as IDisplayable;
			if (model != null)
				return model.DisplayName;

			IDisplayNamedObject displayObj = value as IDisplayNamedObject;
			if (displayObj != null)
				return displayObj.DisplayName;

			INamedObject nameObj = value as INamedObject;
			if (nameObj != null)
				return nameObj.Name;

			// Reflection fallback: a public DisplayName property first, then Name. A null property
			// value falls through to ToString.
			System.Reflection.PropertyInfo prop = value.GetType().GetProperty("DisplayName", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
			if (prop == null)
				prop = value.GetType().GetProperty("Name", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
			if (prop != null)
			{
				object v = prop.GetValue(value, null);
				if (v != null)
					return v.ToString();
			}

			return value.ToString();
		}

		/// <summary>
		/// Converts the specified <paramref name="value"/> to the desired type, using the specified context and culture information.
		/// </summary>
		/// <param name="context">An <see cref="ITypeDescriptorContext"/> that provides a format context.</param>
		/// <param name="culture">A <see cref="CultureInfo"/>. If null is passed, the current culture is assumed.</param>
		/// <param name="value">The <see cref="Object"/> to convert.</param>
		/// <param name="destinationType">The <see cref="Type"/> to convert the value to.</param>
		/// <returns>
		/// An <see cref="Object"/> that represents the converted value.
		/// </returns>
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string))
			{
				return GetDisplayName(value);
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}

		/// <summary>
		/// Retrieves the filtered list of properties from the specified object, using the specified context.
		/// </summary>
		/// <param name="context">The <see cref="ITypeDescriptorContext"/> that provides a format context.</param>
		/// <param name="value">The object being filtered.</param>
		/// <param name="attributes">An array of <see cref="Attribute"/> objects that describe the properties.</param>
		/// <returns>
		/// A <see cref="PropertyDescriptorCollection"/> filtered with the specified attributes set.
		/// </returns>
		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
		{
			// The context and attributes are ignored, and every browsable property is returned. A
			// null value throws ArgumentNullException here, once AddRange enumerates the result.
			List<PropertyDescriptor> properties = new List<PropertyDescriptor>();
			properties.AddRange(ModelLevelAttribute.GetLevelProperties(value, ModelLevel.Normal));
			return new PropertyDescriptorCollection(properties.ToArray());
		}
	}
}
