/*
 * Gives the model localized text from the assembly's embedded Strings resource, plus a wizard icon
 * list that is built on first use. One ResourceManager is created through double-checked locking
 * and shared by every lookup. Every GetString overload passes its arguments on to the
 * culture-and-params overload. That overload returns the resource name itself when no text is
 * found, and formats only when arguments are supplied. GetStringForward does the same lookup
 * without formatting. The properties at the end each wrap one resource key, and the constants
 * supply parameter names and separators.
 */
using System.Drawing;
using System.Drawing.Design;
using System.Text;
using System.Windows.Forms;
using GalreTo.Model.Common;
using System.Diagnostics.CodeAnalysis;

namespace GalreTo.Model
{
    internal sealed class Strings
    {
        /// <summary>
        /// Stays null until GetLoader first runs, then holds the single shared instance.
        /// </summary>
        private static Strings loader;
        private System.Resources.ResourceManager resources;
        /// <summary>
        /// Built on the first read of WizardImageList and reused afterwards.
        /// </summary>
        private static ImageList wizardImageList;

        private Strings()
        {
            // The base name is the assembly's simple name plus ".Strings", so an assembly whose
            // simple name is A is searched for A.Strings. Resources are read from that same
            // assembly.
            this.resources = new System.Resources.ResourceManager(typeof(Strings).Assembly.GetName().Name + ".Strings", this.GetType().Module.Assembly);
        }

        private static Strings GetLoader()
        {
            // The outer check skips the lock once the loader exists. The inner check stops a
            // thread that was waiting on the lock from creating a second instance.
            if (loader == null)
            {
                lock (typeof(Strings))
                {
                    if (loader == null)
                        loader = new Strings();
                }
            }

            return loader;
        }

        /// <summary>
        /// Called with no extra arguments, args is an empty array, so the text comes back
        /// unformatted and any braces in it stay literal.
        /// </summary>
        public static string GetString(string resourceName, params object[] args)
        {
            return GetString(null, resourceName, args);
        }

        /// <summary>
        /// The fixed-arity overloads build the argument array themselves and pass a null culture.
        /// With a null culture, both the resource lookup and string.Format fall back to the current
        /// thread's cultures.
        /// </summary>
        public static string GetString(string resourceName, object arg0)
        {
            return GetString(null, resourceName, new object[1] { arg0 });
        }

        public static string GetString(string resourceName, object arg0, object arg1)
        {
            return GetString(null, resourceName, new object[2] { arg0, arg1 });
        }

        public static string GetString(string resourceName, object arg0, object arg1, object arg2)
        {
            return GetString(null, resourceName, new object[3] { arg0, arg1, arg2 });
        }

        public static string GetString(string resourceName, object arg0, object arg1, object arg2, object arg3)
        {
            return GetString(null, resourceName, new object[4] { arg0, arg1, arg2, arg3 });
        }

        /// <summary>
        /// Overloads that take a culture use it both to choose the resource text and to format the
        /// arguments.
        /// </summary>
        public static string GetString(System.Globalization.CultureInfo culture, string resourceName, object arg0)
        {
            return GetString(culture, resourceName, new object[1] { arg0 });
        }

        public static string GetString(System.Globalization.CultureInfo culture, string resourceName, object arg0, object arg1)
        {
            return GetString(culture, resourceName, new object[2] { arg0, arg1 });
        }

        public static string GetString(System.Globalization.CultureInfo culture, string resourceName, object arg0, object arg1, object arg2)
        {
            return GetString(culture, resourceName, new object[3] { arg0, arg1, arg2 });
        }

        public static string GetString(System.Globalization.CultureInfo culture, string resourceName, object arg0, object arg1, object arg2, object arg3)
        {
            return GetString(culture, resourceName, new object[4] { arg0, arg1, arg2, arg3 });
        }

        public static string GetString(System.Globalization.CultureInfo culture, string resourceName, params object[] args)
        {
            Strings resourceLoader = Strings.GetLoader();
            if (resourceLoader == null)
                return null;

            // A key that is found in no culture, including the neutral resources, yields null
            // here.
            string s = resourceLoader.resources.GetString(resourceName, culture);

            // A missing or empty entry returns the key itself without formatting. For example,
            // GetString("NoSuchKey", 5) gives "NoSuchKey", so callers get the key rather than
            // null.
            if (string.IsNullOrEmpty(s))
                return resourceName;

            // For a resource text such as "Cannot load {0}" with the argument "a.dll", the result
            // is "Cannot load a.dll". A placeholder index past the end of args makes string.Format
            // throw FormatException.
            if (args != null && args.Length > 0)
                return string.Format(culture, s, args);

            return s;
        }
        
        public static string GetStringForward(string resourceName)
        {
            return GetStringForward(null, resourceName);
        }

        /// <summary>
        /// Uses the same lookup and the same fallback to the resource name, but returns the text as
        /// stored, so brace sequences are never treated as placeholders.
        /// </summary>
        public static string GetStringForward(System.Globalization.CultureInfo culture, string resourceName)
        {
            Strings resourceLoader = Strings.GetLoader();
            if (resourceLoader == null)
                return null;

            string s = resourceLoader.resources.GetString(resourceName, culture);

            if (string.IsNullOrEmpty(s))
                return resourceName;

            return s;
        }
        
        public static ImageList WizardImageList
        {
            get
            {
                // If the manifest resource is absent, the stream is null and an empty list is
                // cached, so the lookup is not retried on later reads.
                if (wizardImageList == null)
                    wizardImageList = GetImageList(typeof(Strings).Assembly.GetManifestResourceStream("GalreTo.Model.Content.WizardImages.bmp"));

                return wizardImageList;
            }
        }

        private static ImageList GetImageList(System.IO.Stream stream)
        {
            ImageList imageList = new ImageList();

            // For a null stream, the returned list has default settings and no images.
            if (stream == null)
                return imageList;

            imageList.ColorDepth = ColorDepth.Depth32Bit;
            imageList.ImageSize = new Size(16, 16);

            Bitmap bitmap = new Bitmap(stream);
            // AddStrip cuts the bitmap into 16x16 images from left to right, so a strip 64 pixels
            // wide and 16 high yields four icons. The strip width must be a multiple of 16, or
            // AddStrip throws ArgumentException.
            imageList.Images.AddStrip(bitmap);
            // Magenta pixels are drawn as transparent.
            imageList.TransparentColor = Color.Magenta;

            return imageList;
        }

        /// <summary>
        /// Gets the message of the exception thrown when a set collection is modified.
        /// </summary>
        public static string setCollectionCannotBeModified
        {
            // This property and the ones below re-read the resource on every access, so a change
            // of UI culture between reads takes effect.
            get { return GetString("setCollectionCannotBeModified"); }
        }

        #region Names and texts the model reads

        // parameter names passed to ArgumentNullException
        public const string E_nameIsNull = "name";
        public const string E_nsIsNull = "ns";
        public const string E_objIsNull = "obj";
        public const string E_newNameIsNull = "newName";
        public const string E_otherIsNull = "other";
        public const string E_partIsNull = "part";
        public const string E_projectIsNull = "project";
        public const string E_typeIsNull = "type";

        // separators of the display texts of rows
        public const string SPACESEPARATOR = " ";
        /// <summary>
        /// SEPARATOR holds an opening parenthesis, which CLOSEPARENTHESIS closes.
        /// </summary>
        public const string SEPARATOR = "(";
        public const string CLOSEPARENTHESIS = ")";
        public const string EQUALITY = "=";

        /// <summary>Gets the text of the CannotLoadAssemblyException message.</summary>
        public static string CannotLoadAssemblyException
        {
            // Returns the key name itself when the resource has no entry for it.
            get { return GetString("CannotLoadAssemblyException"); }
        }

        /// <summary>Gets the text of the CannotLoadProjectException message.</summary>
        public static string CannotLoadProjectException
        {
            get { return GetString("CannotLoadProjectException"); }
        }

        /// <summary>Gets the text of the CircularReferenceException message.</summary>
        public static string CircularReferenceException
        {
            get { return GetString("CircularReferenceException"); }
        }

        /// <summary>Gets the text of the PropertyAlreadyExistsException message.</summary>
        public static string PropertyAlreadyExistsException
        {
            get { return GetString("PropertyAlreadyExistsException"); }
        }

        /// <summary>Gets the text of the ReferenceNameException message.</summary>
        public static string ReferenceNameException
        {
            get { return GetString("ReferenceNameException"); }
        }

        /// <summary>Gets the text of the ReferenceNameMissingException message.</summary>
        public static string ReferenceNameMissingException
        {
            get { return GetString("ReferenceNameMissingException"); }
        }

        /// <summary>Gets the text of the EmptyStringErrorText message.</summary>
        public static string EmptyStringErrorText
        {
            get { return GetString("EmptyStringErrorText"); }
        }

        /// <summary>Gets the text of the InvalidSetTypeNameErrorText message.</summary>
        public static string InvalidSetTypeNameErrorText
        {
            get { return GetString("InvalidSetTypeNameErrorText"); }
        }

        /// <summary>Gets the text of the InvalidXmlElementErrorText message.</summary>
        public static string InvalidXmlElementErrorText
        {
            get { return GetString("InvalidXmlElementErrorText"); }
        }

        /// <summary>Gets the text of the NullElementErrorText message.</summary>
        public static string NullElementErrorText
        {
            get { return GetString("NullElementErrorText"); }
        }

        /// <summary>Gets the text of the TypeAttributeNameErrorText message.</summary>
        public static string TypeAttributeNameErrorText
        {
            get { return GetString("TypeAttributeNameErrorText"); }
        }

        #endregion
    }
}
