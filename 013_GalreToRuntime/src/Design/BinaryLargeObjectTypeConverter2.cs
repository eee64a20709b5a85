using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.Design
{
	/// <summary>
	/// The binary large object type converter.
	/// </summary>
	public class BinaryLargeObjectTypeConverter2 : TypeConverter
	{
		// Methods
		/// <summary>
		/// Gets a collection of properties for the type of array specified by the value parameter.
		/// </summary>
		/// <param name="context">An System.ComponentModel.ITypeDescriptorContext that provides a format context.</param>
		/// <param name="value">The System.Object to get the properties for.</param>
		/// <param name="attributes">An array of type System.Attribute that will be used as a filter.</param>
		/// <returns>A System.ComponentModel.PropertyDescriptorCollection with the properties that are exposed for this data type, or null if there are no properties.</returns>
		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
		{
			PropertyDescriptorCollection descriptors = base.GetProperties(context, value, attributes);

			GalreTo.Runtime.BinaryServices.BaseBinaryLargeObject blo = value as GalreTo.Runtime.BinaryServices.BaseBinaryLargeObject;

			// Values that aren't binary large objects keep the default property list unchanged.
			if (blo == null)
			{
				return descriptors;
			}

			// The collection from the base class is copied into a new, writable one before adding
			// the extra entry.
			PropertyDescriptor[] descriptorsArray = new PropertyDescriptor[descriptors.Count];

			descriptors.CopyTo(descriptorsArray, 0);

			PropertyDescriptorCollection propertyDescriptorCollection = new PropertyDescriptorCollection(descriptorsArray, false);

			// Adds a read-only "Content" entry that wraps the object in a PreviewObject, so a
			// property grid can show a preview next to the normal properties.
			GalreTo.Runtime.Utilities.ObjectPropertyDescriptor descriptor = new GalreTo.Runtime.Utilities.ObjectPropertyDescriptor("Content", typeof(PreviewObject), new PreviewObject(blo), true, -1, null);

			propertyDescriptorCollection.Add(descriptor);

			return propertyDescriptorCollection;
		}

		/// <summary>
		/// Returns whether this converter can convert the object to the specified type, using the specified context.
		/// </summary>
		/// <param name="context">An System.ComponentModel.ITypeDescriptorContext that provides a format context.</param>
		/// <param name="destinationType">A System.Type that represents the type you want to convert to.</param>
		/// <returns>true if this converter can perform the conversion; otherwise, false.</returns>
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			if (destinationType == typeof(ImageSource))
			{
				return true;
			}

			// Image here is System.Drawing.Image, used by Windows Forms designers, while
			// ImageSource and UIElement are for WPF.
			if (destinationType == typeof(Image))
			{
				return true;
			}

			if (destinationType == typeof(System.Windows.UIElement))
			{
				return true;
			}

			return base.CanConvertTo(context, destinationType);
		}

		/// <summary>
		/// Converts the given value object to the specified type, using the specified context and culture information.
		/// </summary>
		/// <param name="context">An System.ComponentModel.ITypeDescriptorContext that provides a format context.</param>
		/// <param name="culture">A System.Globalization.CultureInfo object. If null is passed, the current culture is assumed.</param>
		/// <param name="value">The System.Object to convert.</param>
		/// <param name="destinationType">The System.Type to convert the value parameter to.</param>
		/// <returns>An System.Object that represents the converted value.</returns>
		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
		{
			GalreTo.Runtime.BinaryServices.BaseBinaryLargeObject blo = value as GalreTo.Runtime.BinaryServices.BaseBinaryLargeObject;

			if (blo == null)
			{
				return base.ConvertTo(context, culture, value, destinationType);
			}

			if (destinationType == typeof(ImageSource) ||
				destinationType == typeof(System.Windows.UIElement))
			{
				try
				{
					// Same bitmap setup as BinaryLargeObjectValueConverter; read and format errors
					// give null instead of an exception.
					BitmapImage image = new BitmapImage();

					image.BeginInit();
					image.CacheOption = BitmapCacheOption.None;
					image.CreateOptions = BitmapCreateOptions.None;
					image.StreamSource = blo.GetInputStream();
					image.EndInit();

					if (destinationType == typeof(System.Windows.UIElement))
					{
						System.Windows.Controls.Image element = new System.Windows.Controls.Image();

						element.Source = image;

						return element;
					}

					return image;
				}
				catch (IOException)
				{
					return null;
				}
				catch (NotSupportedException)
				{
					return null;
				}
			}
			else if (destinationType == typeof(String))
			{
				// The text form is the stored file name, not the content.
				return blo.FileName;
			}
			else if (destinationType == typeof(Image))
			{
				try
				{
					// If the decoded image isn't a Bitmap, the base converter gets the value,
					// which normally throws for types it doesn't support.
					Bitmap image = Image.FromStream(blo.GetInputStream()) as Bitmap;

					if (image == null)
					{
						return base.ConvertTo(context, culture, value, destinationType);
					}

					return image;
				}
				catch (IOException)
				{
					return null;
				}
				catch (ArgumentException)
				{
					return null;
				}
			}
			else
			{
				return base.ConvertTo(context, culture, value, destinationType);
			}
		}
	}
}
