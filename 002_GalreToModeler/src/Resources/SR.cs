/*
 * Central access point for the modeler's localized strings and embedded images. Strings come from
 * one lazily created ResourceManager over the assembly's Resources.Strings table, and every
 * GetString overload leads to a culture-aware lookup that falls back to the key itself. Bitmaps,
 * image lists and XAML resource dictionaries are loaded on first access into static fields and
 * reused afterwards, while the shadow bitmaps load when the type is initialized. Image lists are
 * built by cutting horizontal strips into square tiles, and the XAML ribbon strip is rendered from
 * vector brushes, sized by the image count of the 32-pixel list.
 */
using System;
using System.Globalization;
using System.Resources;
using System.Text;
using System.Reflection;
using System.Drawing;
using System.Windows.Media;
using System.Windows.Forms;
using System.Windows;
using System.IO;
using System.Windows.Media.Imaging;

namespace GalreTo.Modeler.Resources
{
    internal sealed class SR
    {
        /// <summary>
        /// Loaded from embedded resources located through the SR type when the class is first used,
        /// so a missing resource makes type initialization fail.
        /// </summary>
        public static Image ShadowDownRight = new Bitmap(typeof(SR), "ShadowDownRight.png");
        public static Image ShadowDownLeft = new Bitmap(typeof(SR), "ShadowDownLeft.png");
        public static Image ShadowDown = new Bitmap(typeof(SR), "ShadowDown.png");
        public static Image ShadowRight = new Bitmap(typeof(SR), "ShadowRight.png");
        public static Image ShadowTopRight = new Bitmap(typeof(SR), "ShadowTopRight.png");

        private static SR loader = null;
        private ResourceManager resources;
        private static Bitmap _logo;
        private static ImageList _formsEditorImages;
        private static ImageList _images32;
        private static ImageList _xamlRibbonImages32;
        private static ResourceDictionary _vectorImages;
        private static ImageList _stateImages;
        private static ResourceDictionary _arrows;

        private SR()
        {
            // The base name is the executing assembly's simple name plus ".Resources.Strings", so
            // renaming the assembly changes which resource table is looked up.
            resources = new System.Resources.ResourceManager(Assembly.GetExecutingAssembly().GetName().Name + ".Resources.Strings", this.GetType().Module.Assembly);
        }

        /// <summary>
        /// Creates the single instance on the first call; the second null check inside the lock
        /// stops two racing callers from both constructing it.
        /// </summary>
        private static SR GetLoader()
        {
            if (loader == null)
            {
                lock (typeof(SR))
                {
                    if (loader == null)
                        loader = new SR();
                }
            }
            return loader;
        }

        public static string GetString(string name, params object[] args)
        {
            return SR.GetString(null, name, args);
        }

        public static string GetString(string name, object arg0)
        {
            return SR.GetString(null, name, new object[] { arg0 });
        }

        public static string GetString(string name, object arg0, object arg1)
        {
            return SR.GetString(null, name, new object[] { arg0, arg1 });
        }

        public static string GetString(string name, object arg0, object arg1, object arg2)
        {
            return SR.GetString(null, name, new object[] { arg0, arg1, arg2 });
        }

        public static string GetString(string name, object arg0, object arg1, object arg2, object arg3)
        {
            return SR.GetString(null, name, new object[] { arg0, arg1, arg2, arg3 });
        }

        public static string GetString(System.Globalization.CultureInfo culture, string name, object arg0)
        {
            return SR.GetString(culture, name, new object[] { arg0 });
        }

        public static string GetString(System.Globalization.CultureInfo culture, string name, object arg0, object arg1)
        {
            return SR.GetString(culture, name, new object[] { arg0, arg1 });
        }

        public static string GetString(System.Globalization.CultureInfo culture, string name, object arg0, object arg1, object arg2)
        {
            return SR.GetString(culture, name, new object[] { arg0, arg1, arg2 });
        }

        public static string GetString(System.Globalization.CultureInfo culture, string name, object arg0, object arg1, object arg2, object arg3)
        {
            return SR.GetString(culture, name, new object[] { arg0, arg1, arg2, arg3 });
        }

        /// <summary>
        /// A null culture lets the ResourceManager use the current UI culture. A missing or empty
        /// entry returns the key unchanged and the arguments are not applied to it; otherwise the
        /// entry is used as a composite format, so "Open {0}" with "x" gives "Open x".
        /// </summary>
        public static string GetString(System.Globalization.CultureInfo culture, string name, params object[] args)
        {
            SR inst = SR.GetLoader();
            if (inst == null)
                return null;

            string res = inst.resources.GetString(name, culture);

            if (string.IsNullOrEmpty(res))
                return name; // no string, just return the name
            if (args != null && args.Length > 0)
                return string.Format(culture, res, args);
            return res;
        }

        /// <summary>
        /// The product name shown in message box titles.
        /// </summary>
        public static string ApplicationName
        {
            // Falls back to the literal key "ApplicationName" when the table has no such entry.
            get { return GetString("ApplicationName"); }
        }

        public static string GetString(string name)
        {
            return SR.GetString(null, name);
        }

        /// <summary>
        /// Same lookup without formatting, so any braces in the entry are returned as written.
        /// </summary>
        public static string GetString(System.Globalization.CultureInfo culture, string name)
        {
            SR inst = SR.GetLoader();
            if (inst == null)
                return null;

            string res = inst.resources.GetString(name, culture);

            if (string.IsNullOrEmpty(res))
                return name; // no string, just return the name
            return res;
        }

        #region Resources
        public static Bitmap Logo
        {
            get
            {
                // Built once from the manifest resource stream and cached in a static field, so
                // later reads return the same Bitmap instance.
                if (_logo == null)
                {
                    _logo = new Bitmap(typeof(SR).Assembly.GetManifestResourceStream("CodeFluent.Modeler.Resources.cfs.png"));
                }
                return _logo;
            }
        }

        public static ImageList FormsEditorImages
        {
            get
            {
                if (_formsEditorImages == null)
                {
                    _formsEditorImages = GetImageList16(typeof(SR).Assembly.GetManifestResourceStream("CodeFluent.Modeler.Resources.FormsEditor.bmp"));
                }
                return _formsEditorImages;
            }
        }

        public static ImageList Images32
        {
            get
            {
                if (_images32 == null)
                {
                    _images32 = GetImageList32(typeof(SR).Assembly.GetManifestResourceStream("CodeFluent.Modeler.Resources.CodeFluentRibbonImages.png"));
                }
                return _images32;
            }
        }

        public static ImageList XamlRibbonImages32
        {
            get
            {
                if (_xamlRibbonImages32 == null)
                {
                    // Slot i of the strip is painted with the brush whose key is the prefix
                    // followed by i + 1, so the dictionary keys start at one while the slots start
                    // at zero. A key that is missing or is not a brush leaves its 32-pixel slot
                    // blank. With 10 images the target is 320 by 32 at 96 DPI, and slot 3 spans x
                    // 96 to 128 using key 4.
                    ResourceDictionary rd = new ResourceDictionary();
                    rd.Source = BuildPackUri("CodeFluentRibbonImages.xaml");
                    RenderTargetBitmap bmp = new RenderTargetBitmap(Images32.Images.Count * 32, 32, 96, 96, PixelFormats.Default);
                    DrawingVisual dv = new DrawingVisual();
                    using (DrawingContext dc = dv.RenderOpen())
                    {
                        for (int i = 0; i < Images32.Images.Count; i++)
                        {
                            System.Windows.Media.Brush brush = rd["Calque_" + (i + 1)] as System.Windows.Media.Brush;
                            if (brush != null)
                                dc.DrawRectangle(brush, null, new Rect(i * 32, 0, 32, 32));
                        }
                    }
                    // The drawing is rasterized, PNG-encoded into memory and cut back into 32 by
                    // 32 tiles, so the result has as many tiles as Images32 has images.
                    bmp.Render(dv);
                    PngBitmapEncoder e = new PngBitmapEncoder();
                    e.Frames.Add(BitmapFrame.Create(bmp));
                    // The stream is left open because the strip bitmap reads from it for its lifetime.
                    MemoryStream ms = new MemoryStream();
                    {
                        e.Save(ms);
                        ms.Position = 0;
                        _xamlRibbonImages32 = GetImageList32(ms);
                    }
                }
                return _xamlRibbonImages32;
            }
        }

        /// <summary>
        /// The index is appended to the key prefix as written, with no padding, and the entry is
        /// cast to DrawingBrush.
        /// </summary>
        public static DrawingBrush GetVectorImage(int i)
        {
            return (DrawingBrush)VectorImages["Calque_" + i];
        }

        public static ResourceDictionary VectorImages
        {
            get
            {
                if (_vectorImages == null)
                {
                    _vectorImages = new ResourceDictionary();
                    _vectorImages.Source = BuildPackUri("CodeFluentVectorImages.xaml");
                }
                return _vectorImages;
            }
        }

        public static DrawingBrush GetArrowBrush(int index)
        {
            // The index is zero-padded to two digits, so 5 looks up Arrow05 and 12 looks up
            // Arrow12.
            return (DrawingBrush)Arrows["Arrow" + index.ToString("D2")];
        }

        public static ResourceDictionary Arrows
        {
            get
            {
                if (_arrows == null)
                {
                    _arrows = new ResourceDictionary();
                    _arrows.Source = BuildPackUri("arrows.xaml");
                }
                return _arrows;
            }
        }

        /// <summary>
        /// AddStrip splits the bitmap into 32 by 32 tiles from left to right, so its height must be
        /// 32 and its width a multiple of 32; the 32-bit depth keeps the alpha channel.
        /// </summary>
        private static ImageList GetImageList32(Stream imageStream)
        {
            ImageList list = new ImageList();
            list.ColorDepth = ColorDepth.Depth32Bit;
            list.ImageSize = new System.Drawing.Size(32, 32);
            Bitmap b = new Bitmap(imageStream);
            list.Images.AddStrip(b);
            return list;
        }

        /// <summary>
        /// Same strip splitting with 16 by 16 tiles, but at 24-bit depth, with magenta pixels
        /// treated as transparent instead of relying on an alpha channel.
        /// </summary>
        private static ImageList GetImageList16(Stream imageStream)
        {
            ImageList list = new ImageList();
            list.ColorDepth = ColorDepth.Depth24Bit;
            list.ImageSize = new System.Drawing.Size(16, 16);
            Bitmap b = new Bitmap(imageStream);
            list.Images.AddStrip(b);
            list.TransparentColor = System.Drawing.Color.Magenta;
            return list;
        }

        /// <summary>
        /// Builds a relative pack URI into this assembly's Resources folder. For example,
        /// "arrows.xaml" becomes "/GalreTo.Modeler;component/Resources/arrows.xaml".
        /// </summary>
        public static Uri BuildPackUri(string resourcePath)
        {
            if (resourcePath == null)
                throw new ArgumentNullException("resourcePath");
            return new Uri("/GalreTo.Modeler;component/Resources/" + resourcePath, UriKind.Relative);
        }

        public static ImageList StateImages
        {
            get
            {
                if (_stateImages == null)
                {
                    _stateImages = GetImageList(typeof(SR).Assembly.GetManifestResourceStream("CodeFluent.Modeler.Resources.StateImages.bmp"));
                }
                return _stateImages;
            }
        }

        /// <summary>
        /// Like GetImageList16, except that a null stream, as returned for a missing manifest
        /// resource, yields an empty list rather than reaching the Bitmap constructor.
        /// </summary>
        private static ImageList GetImageList(Stream imageStream)
        {
            ImageList list = new ImageList();
            if (imageStream == null)
                return list;

            list.ColorDepth = ColorDepth.Depth24Bit;
            list.ImageSize = new System.Drawing.Size(16, 16);
            Bitmap b = new Bitmap(imageStream);
            list.Images.AddStrip(b);
            list.TransparentColor = System.Drawing.Color.Magenta;
            return list;
        }

        #endregion Resources
    }
}
