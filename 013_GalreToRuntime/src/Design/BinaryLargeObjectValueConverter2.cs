/*
 * Converts a binary large object into a WPF BitmapImage for bindings whose target type is
 * ImageSource or UIElement. Any other value or target type yields null. A stream that fails with
 * an IOException or NotSupportedException while loading also yields null. Converting back is not
 * supported.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using System.Globalization;
using System.IO;
using GalreTo.Runtime.BinaryServices;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Windows.Media.Effects;

namespace GalreTo.Runtime.Design
{
  public class BinaryLargeObjectValueConverter2 : IValueConverter
  {
       #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            BaseBinaryLargeObject bin = value as BaseBinaryLargeObject;
            if (bin != null)
            {
                if (targetType == typeof(ImageSource) || (targetType == typeof(UIElement)))
                {                    
                    try
                    {
                        BitmapImage image2 = new BitmapImage();
                        using (Stream s = bin.GetInputStream())
                        {
                            image2.BeginInit();
                            image2.StreamSource = s;
                            // OnLoad makes EndInit read and decode the whole stream at once. The
                            // image therefore stays usable after the using block disposes the
                            // stream.
                            image2.CacheOption = BitmapCacheOption.OnLoad;
                            image2.EndInit();
                        }

                        return image2;
                    }
                    catch (IOException)
                    {
                    }
                    catch (NotSupportedException)
                    {
                    }                 
                }
            }

            // Returning null leaves the bound image empty instead of raising an error.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
   }
}
