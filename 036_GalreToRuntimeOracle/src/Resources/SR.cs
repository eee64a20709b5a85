/*
 * Looks up localized message text by key from a resource set embedded in this assembly, creating
 * one shared ResourceManager on first use. Every overload passes its arguments on to one of two
 * methods that take a culture. The params method formats the text with String.Format when
 * arguments are present, and the two-argument one returns it unformatted. A missing or empty
 * resource yields the key itself in place of text.
 */
using System;
using System.Resources;
using System.Globalization;
using GalreTo.Runtime.Oracle;
using System.Threading;

namespace GalreTo.Runtime.Oracle.Resources
{
    internal sealed class SR
    {
        /// <summary>
        /// Single shared instance, created lazily by GetLoader and kept for the life of the
        /// process.
        /// </summary>
        private static SR _loader;
        private readonly ResourceManager _resources;

        private SR()
        {
            // The base name must match the embedded resource's manifest name, or every lookup
            // falls back to returning the key.
            _resources = new System.Resources.ResourceManager("GalreTo.Runtime.Oracle.Resources.Strings", base.GetType().Module.Assembly);
        }

        private static SR GetLoader()
        {
            if (_loader == null)
            {
                System.Type type;
                // Locks on the SR type object; the null check is repeated inside so a thread that
                // passed the first check while another was creating the instance does not build a
                // second one.
                Monitor.Enter((object)(type = typeof(SR)));
                try
                {
                    if (_loader == null)
                    {
                        _loader = new SR();
                    }
                }
                finally
                {
                    Monitor.Exit((object)type);
                }
            }

            return _loader;
        }

        public static string GetString(string name, params object[] args)
        {
            return GetString(null, name, args);
        }

        public static string GetString(string name, object arg0)
        {
            return GetString(null, name, new object[] { arg0 });
        }

        public static string GetString(string name, object arg0, object arg1)
        {
            return GetString(null, name, new object[] { arg0, arg1 });
        }

        public static string GetString(string name, object arg0, object arg1, object arg2)
        {
            return GetString(null, name, new object[] { arg0, arg1, arg2 });
        }

        public static string GetString(string name, object arg0, object arg1, object arg2, object arg3)
        {
            return GetString(null, name, new object[] { arg0, arg1, arg2, arg3 });
        }

        public static string GetString(CultureInfo culture, string name, object arg0)
        {
            return GetString(culture, name, new object[] { arg0 });
        }

        public static string GetString(CultureInfo culture, string name, object arg0, object arg1)
        {
            return GetString(culture, name, new object[] { arg0, arg1 });
        }

        public static string GetString(CultureInfo culture, string name, object arg0, object arg1, object arg2)
        {
            return GetString(culture, name, new object[] { arg0, arg1, arg2 });
        }

        public static string GetString(CultureInfo culture, string name, object arg0, object arg1, object arg2, object arg3)
        {
            return GetString(culture, name, new object[] { arg0, arg1, arg2, arg3 });
        }

        public static string GetString(CultureInfo culture, string name, params object[] args)
        {
            SR loader = GetLoader();
            if (loader == null)
            {
                return null;
            }
            // A null culture makes ResourceManager use the current UI culture.
            string format = loader._resources.GetString(name, culture);
            if (string.IsNullOrEmpty(format))
            {
                // An unknown key such as "inconsistentGeneratedCode" comes back as that key string
                // rather than null.
                return name;
            }
            // For example, a resource "Provider {0}" with argument "X" becomes "Provider X"; with
            // no arguments the braces are left untouched.
            if ((args != null) && (args.Length > 0))
            {
                return string.Format(culture, format, args);
            }
            return format;
        }

        public static string GetString(string name)
        {
            return GetString(null, name);
        }

        /// <summary>
        /// Same lookup as the params overload but never formats, so placeholders stay in the
        /// returned text.
        /// </summary>
        public static string GetString(CultureInfo culture, string name)
        {
            SR loader = GetLoader();
            if (loader == null)
            {
                return null;
            }
            string format = loader._resources.GetString(name, culture);
            if (string.IsNullOrEmpty(format))
            {
                return name;
            }
            return format;
        }
    }
}
