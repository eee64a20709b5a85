/*
 * SR lazily creates one shared instance that wraps a ResourceManager, and every static getter
 * obtains it through GetLoader before reading. The string getters return the requested name itself
 * when the resource is missing or empty, and they apply composite formatting only when arguments
 * are supplied. The typed getters return the type's default value unless the stored object is
 * exactly that type. Overloads without a culture pass null, which ResourceManager treats as the
 * current UI culture.
 */
namespace GalreTo.Producers.MsBuild.Resources
{
    using System;
    using System.Reflection;
    using System.Resources;
    using System.Globalization;

    /// <summary>
    /// Provides access to resource strings contained in this assembly.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1724:TypeNamesShouldNotMatchNamespaces")]
    internal sealed class SR
    {
        /// <summary>
        /// Private, so the only instance is the one GetLoader creates and stores in loader.
        /// </summary>
        private SR()
        {
            // The base name is the executing assembly's simple name plus ".Resources.Strings", so
            // an assembly named "Foo" reads "Foo.Resources.Strings". The lookup happens in the
            // assembly that declares SR.
            this.resources = new ResourceManager(Assembly.GetExecutingAssembly().GetName().Name + ".Resources.Strings", base.GetType().Module.Assembly);
        }

        /// <summary>
        /// Shared by all static getters. It stays null until the first lookup, and every getter
        /// then reassigns it with the result of GetLoader.
        /// </summary>
        static SR loader;
        private readonly ResourceManager resources;

        /// <summary>
        /// Double-checked creation: the outer test skips the lock once the instance exists, and the
        /// inner test stops a second thread that also saw null from building another instance.
        /// </summary>
        private static SR GetLoader()
        {
            if (loader == null)
            {
                lock (typeof(SR))
                {
                    if (loader == null)
                    {
                        loader = new SR();
                    }
                }
            }
            return loader;
        }

        /// <summary>
        /// Gets the string.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="args">The args.</param>
        /// <returns></returns>
        public static string GetString(string name, params object[] args)
        {
            // Forwards with a null culture, so both the lookup and the formatting follow the
            // thread's current culture settings.
            return GetString(null, name, args);
        }

        /// <summary>
        /// The fixed-arity overloads only pack their arguments into an array and forward to the
        /// culture-aware params overload. A call with a name and one string argument binds here
        /// rather than to the CultureInfo overload, because a string cannot convert to CultureInfo.
        /// </summary>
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

        /// <summary>
        /// Same packing as the overloads above, with a caller-chosen culture passed through to both
        /// the lookup and string.Format.
        /// </summary>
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

        /// <summary>
        /// Gets the string.
        /// </summary>
        /// <param name="culture">The culture.</param>
        /// <param name="name">The name.</param>
        /// <param name="args">The args.</param>
        /// <returns></returns>
        public static string GetString(CultureInfo culture, string name, params object[] args)
        {
            loader = GetLoader();
            if (loader == null)
            {
                return null;
            }
            // Looks up the raw text for the given culture, falling back through parent cultures as
            // ResourceManager does.
            string str = loader.resources.GetString(name, culture);
            // A missing or empty resource yields the key itself. For example, if "msBuildFailed"
            // were absent, callers would get the text "msBuildFailed" rather than null, so an
            // exception message is never empty.
            if ((str == null) || (str.Length == 0))
            {
                return name;
            }
            // Formatting runs only when there are arguments, so text with literal braces passes
            // through untouched when none are given. For example, "Missing {0}" with args { "a" }
            // becomes "Missing a".
            if ((args != null) && (args.Length > 0))
            {
                return string.Format(culture, str, args);
            }
            return str;
        }

        /// <summary>
        /// Gets the string without format.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public static string GetString(string name)
        {
            return GetString(null, name);
        }

        /// <summary>
        /// Unformatted variant: the same lookup and key fallback, with no string.Format step.
        /// </summary>
        public static string GetString(CultureInfo culture, string name)
        {
            loader = GetLoader();
            if (loader == null)
            {
                return null;
            }
            string str = loader.resources.GetString(name, culture);
            if ((str == null) || (str.Length == 0))
            {
                return name;
            }
            return str;
        }

        /// <summary>
        /// Gets the <see cref="T:System.Boolean"/> value.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public static bool GetBoolean(string name)
        {
            return GetBoolean(null, name);
        }

        /// <summary>
        /// Returns false unless the stored object is a boxed bool. The `is` test needs an exact
        /// match, so a string resource "true" still yields false.
        /// </summary>
        public static bool GetBoolean(CultureInfo culture, string name)
        {
            bool c = false;
            loader = GetLoader();
            if (loader != null)
            {
                object obj2 = loader.resources.GetObject(name, culture);
                if (obj2 is bool)
                {
                    c = (bool)obj2;
                }
            }
            return c;
        }

        /// <summary>
        /// Gets the <see cref="T:System.Char"/> value.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public static char GetChar(string name)
        {
            return GetChar(null, name);
        }

        public static char GetChar(CultureInfo culture, string name)
        {
            // The getters for char, byte, short, int, long, float and double follow the same
            // pattern: they start from the type's zero value and replace it only on an exact type
            // match.
            char ch = '\0';
            loader = GetLoader();
            if (loader != null)
            {
                object obj2 = loader.resources.GetObject(name, culture);
                if (obj2 is char)
                {
                    ch = (char)obj2;
                }
            }
            return ch;
        }

        /// <summary>
        /// Gets the <see cref="T:System.Byte"/> value.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public static byte GetByte(string name)
        {
            return GetByte(null, name);
        }

        public static byte GetByte(CultureInfo culture, string name)
        {
            byte num = 0;
            loader = GetLoader();
            if (loader != null)
            {
                object obj2 = loader.resources.GetObject(name, culture);
                if (obj2 is byte)
                {
                    num = (byte)obj2;
                }
            }
            return num;
        }

        /// <summary>
        /// Gets the <see cref="T:System.Int16"/> value.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public static short GetShort(string name)
        {
            return GetShort(null, name);
        }

        public static short GetShort(CultureInfo culture, string name)
        {
            short num = 0;
            loader = GetLoader();
            if (loader != null)
            {
                object obj2 = loader.resources.GetObject(name, culture);
                // Exact boxed type is required: an int resource read through GetShort returns 0
                // even when its value would fit in a short.
                if (obj2 is short)
                {
                    num = (short)obj2;
                }
            }
            return num;
        }

        /// <summary>
        /// Gets the <see cref="T:System.Int32"/> value.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public static int GetInt(string name)
        {
            return GetInt(null, name);
        }

        public static int GetInt(CultureInfo culture, string name)
        {
            int num = 0;
            loader = GetLoader();
            if (loader != null)
            {
                object obj2 = loader.resources.GetObject(name, culture);
                if (obj2 is int)
                {
                    num = (int)obj2;
                }
            }
            return num;
        }

        /// <summary>
        /// Gets the <see cref="T:System.Int64"/> value.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public static long GetLong(string name)
        {
            return GetLong(null, name);
        }

        public static long GetLong(CultureInfo culture, string name)
        {
            long num = 0L;
            loader = GetLoader();
            if (loader != null)
            {
                object obj2 = loader.resources.GetObject(name, culture);
                // A resource stored as a boxed int, for example 5, fails `is long`, so GetLong
                // returns 0L instead of 5.
                if (obj2 is long)
                {
                    num = (long)obj2;
                }
            }
            return num;
        }

        /// <summary>
        /// Gets the <see cref="T:System.Single"/> value.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public static float GetFloat(string name)
        {
            return GetFloat(null, name);
        }

        public static float GetFloat(CultureInfo culture, string name)
        {
            float num = 0f;
            loader = GetLoader();
            if (loader != null)
            {
                object obj2 = loader.resources.GetObject(name, culture);
                // A double resource such as 1.5 is not a float here, so GetFloat returns 0f.
                if (obj2 is float)
                {
                    num = (float)obj2;
                }
            }
            return num;
        }

        /// <summary>
        /// Gets the <see cref="T:System.Double"/> value.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public static double GetDouble(string name)
        {
            return GetDouble(null, name);
        }

        public static double GetDouble(CultureInfo culture, string name)
        {
            double num = 0.0;
            loader = GetLoader();
            if (loader != null)
            {
                object obj2 = loader.resources.GetObject(name, culture);
                if (obj2 is double)
                {
                    num = (double)obj2;
                }
            }
            return num;
        }

        /// <summary>
        /// Gets the <see cref="T:System.Object"/> value.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public static object GetObject(string name)
        {
            return GetObject(null, name);
        }

        /// <summary>
        /// Returns the raw resource object with no type check and no fallback to the name.
        /// ResourceManager gives null when the name is absent.
        /// </summary>
        public static object GetObject(CultureInfo culture, string name)
        {
            loader = GetLoader();
            if (loader == null)
            {
                return null;
            }
            return loader.resources.GetObject(name, culture);
        }
    }
}
