using System;
using System.Drawing;
using System.Globalization;
using System.Resources;

namespace GalreTo.Runtime.Resources
{
    /// <summary>
    /// Gives access to the runtime's message resources (SR.resx).
    /// </summary>
    internal static class SR
    {
        internal const string cannotFindBlobProperty = "cannotFindBlobProperty";
        internal const string copyFromMethodRequired = "copyFromMethodRequired";
        internal const string mdlCannotCoerceEntity = "mdlCannotCoerceEntity";
        internal const string mdlMethodNotFound = "mdlMethodNotFound";
        internal const string mdlNoCollectionType = "mdlNoCollectionType";
        internal const string mdlNoView = "mdlNoView";
        internal const string mdlNotAnEntity = "mdlNotAnEntity";
        internal const string mdlPropertyNotFound = "mdlPropertyNotFound";

        private static readonly ResourceManager _resourceManager = new ResourceManager("GalreTo.Runtime.Resources.SR", typeof(SR).Assembly);
        private static Icon _icon;

        /// <summary>Gets the resource manager.</summary>
        internal static ResourceManager ResourceManager
        {
            get { return _resourceManager; }
        }

        /// <summary>Gets the product icon: a blank placeholder.</summary>
        internal static Icon GalreToIcon
        {
            get
            {
                if (_icon == null)
                {
                    using (Bitmap bitmap = new Bitmap(16, 16))
                    {
                        _icon = Icon.FromHandle(bitmap.GetHicon());
                    }
                }
                return _icon;
            }
        }

        /// <summary>Gets a resource text, formatted with arguments; null when the name is unknown.</summary>
        internal static string GetString(string name, params object[] args)
        {
            return GetString(null, name, args);
        }

        /// <summary>Gets a resource text of a culture, formatted with arguments; null when the name is unknown.</summary>
        internal static string GetString(CultureInfo culture, string name, params object[] args)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            string text = _resourceManager.GetString(name, culture);
            if (text == null || args == null || args.Length == 0)
                return text;

            return string.Format(culture ?? CultureInfo.CurrentCulture, text, args);
        }
    }
}
