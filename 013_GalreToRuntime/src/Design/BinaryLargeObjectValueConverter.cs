using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GalreTo.Runtime.Design
{
	/// <summary>
	/// The binary large object WPF value converter.
	/// </summary>
	public class BinaryLargeObjectValueConverter : System.Windows.Data.IValueConverter
	{
		#region System.Windows.Data.IValueConverter Members

		/// <summary>
		/// Converts a value.
		/// </summary>
		/// <param name="value">The value produced by the binding source.</param>
		/// <param name="targetType">The type of the binding target property.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns>A converted value. If the method returns null, the valid null value is used.</returns>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			GalreTo.Runtime.BinaryServices.BaseBinaryLargeObject blo = value as GalreTo.Runtime.BinaryServices.BaseBinaryLargeObject;
			if (blo != null)
			{
				// Only image and element targets are handled; any other value or target type
				// yields null.
				if (targetType == typeof(ImageSource) ||
					targetType == typeof(System.Windows.UIElement))
				{
					// A stream that fails to read or holds an unknown image format gives a null
					// result, so the binding shows nothing instead of failing.
					try
					{
						BitmapImage image = new BitmapImage();

						image.BeginInit();
						// CacheOption None keeps the bitmap reading from the stream returned by
						// GetInputStream instead of copying it all at EndInit.
						image.CacheOption = BitmapCacheOption.None;
						image.CreateOptions = BitmapCreateOptions.None;
						image.StreamSource = blo.GetInputStream();
						image.EndInit();

						return image;
					}
					catch (IOException)
					{
					}
					catch (NotSupportedException)
					{
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Converts a value.
		/// </summary>
		/// <param name="value">The value that is produced by the binding target.</param>
		/// <param name="targetType">The type to convert to.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns>A converted value. If the method returns null, the valid null value is used.</returns>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// One-way only: a picture can't be turned back into stored binary content.
			throw new NotSupportedException();
		}

		#endregion
	}
}
