/*
 * Looks up named strings and typed values in a resource set embedded in this assembly, whose base
 * name is the assembly's simple name followed by ".Resources.Strings". One lazily created instance
 * holds the ResourceManager, and every static getter obtains it through GetLoader before reading a
 * name. String getters fall back to the key itself when the resource is missing or empty, and
 * format the text with the given arguments when there are any. Typed getters return the type's
 * default value when the resource is absent or holds another type. A null culture makes
 * ResourceManager use the current UI culture.
 */
#pragma warning disable IDE1006

using System.Resources;
using System.Reflection;
using System.Globalization;

namespace GalreTo.Producers.Documentation.Resources
{
    internal sealed class SR
    {
        /// <summary>
        /// Shared instance, first created inside GetLoader; each getter also reassigns it with the
        /// value GetLoader returns.
        /// </summary>
        private static SR loader;
        private readonly ResourceManager resources;

        private SR()
        {
            // For an assembly named Foo the manager reads "Foo.Resources.Strings";
            // GetType().Module.Assembly is the same assembly that typeof(SR) names.
            resources = new ResourceManager(typeof(SR).Assembly.GetName().Name + ".Resources.Strings", GetType().Module.Assembly);
        }

        private static SR GetLoader()
        {
            // The outer test skips the lock once the instance exists; the inner test makes a
            // thread that waited on the lock reuse the instance created by the thread ahead of it
            // instead of building a second one.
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
        /// Forwards with a null culture, so lookup and formatting follow the current culture
        /// settings.
        /// </summary>
        public static string GetString(string name, params object[] args)
        {
            return SR.GetString(null, name, args);
        }

        /// <summary>
        /// Each fixed-arity overload packs its arguments into an array and calls the culture-aware
        /// params overload, which does the lookup and formatting.
        /// </summary>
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

        public static string GetString(CultureInfo culture, string name, object arg0)
        {
            return SR.GetString(culture, name, new object[] { arg0 });
        }

        public static string GetString(CultureInfo culture, string name, object arg0, object arg1)
        {
            return SR.GetString(culture, name, new object[] { arg0, arg1 });
        }

        public static string GetString(CultureInfo culture, string name, object arg0, object arg1, object arg2)
        {
            return SR.GetString(culture, name, new object[] { arg0, arg1, arg2 });
        }

        public static string GetString(CultureInfo culture, string name, object arg0, object arg1, object arg2, object arg3)
        {
            return SR.GetString(culture, name, new object[] { arg0, arg1, arg2, arg3 });
        }

        public static string GetString(CultureInfo culture, string name, params object[] args)
        {
            loader = SR.GetLoader();

            if (loader == null)
            {
                return null;
            }

            string value = loader.resources.GetString(name, culture);
            // A missing or empty resource yields the key itself, so callers never receive null or
            // an empty string here once the loader exists; an empty resource cannot be told apart
            // from a missing one.
            if (value == null || (value.Length == 0))
            {
                return name;
            }

            // Formatting happens only when arguments were passed. With "{0} items" and args {3}
            // the result is "3 items"; with no args the braces are returned as stored. More
            // placeholders than arguments makes string.Format throw FormatException.
            if (args != null && args.Length > 0)
            {
                return string.Format(culture, value, args);
            }

            return value;
        }

        public static string GetString(string name)
        {
            return SR.GetString(null, name);
        }

        /// <summary>
        /// Same lookup and key fallback as the formatting overload, but the value never passes
        /// through string.Format, so literal braces in it are safe from format errors.
        /// </summary>
        public static string GetString(CultureInfo culture, string name)
        {
            loader = SR.GetLoader();

            if (loader == null)
            {
                return null;
            }

            string value = loader.resources.GetString(name, culture);
            if (value == null || (value.Length == 0))
            {
                return name;
            }

            return value;
        }

        public static bool GetBoolean(string name)
        {
            return SR.GetBoolean(null, name);
        }

        /// <summary>
        /// Typed getters read the raw object and accept it only if it is exactly the requested
        /// type; otherwise the default value is returned.
        /// </summary>
        public static bool GetBoolean(CultureInfo culture, string name)
        {
            bool value = false;

            loader = SR.GetLoader();
            if (loader != null)
            {
                object o = loader.resources.GetObject(name, culture);
                // A null from GetObject for a missing name fails this test, so absent and wrongly
                // typed resources both give false.
                if (o is bool)
                {
                    value = (bool)o;
                }
            }

            return value;
        }

        public static char GetChar(string name)
        {
            return GetChar(null, name);
        }

        /// <summary>
        /// Returns '\0' when the resource is missing or is not stored as a char, for example when
        /// it is stored as a one-character string.
        /// </summary>
        public static char GetChar(CultureInfo culture, string name)
        {
            char value = '\0';

            loader = SR.GetLoader();
            if (loader != null)
            {
                object o = loader.resources.GetObject(name, culture);
                if (o is char)
                {
                    value = (char)o;
                }
            }

            return value;
        }

        public static byte GetByte(string name)
        {
            return GetByte(null, name);
        }

        public static byte GetByte(CultureInfo culture, string name)
        {
            byte value = 0;

            loader = SR.GetLoader();
            if (loader != null)
            {
                object o = loader.resources.GetObject(name, culture);
                // A resource stored as an int is rejected here even when it is 5, because a boxed
                // int is not a boxed byte; the result is 0.
                if (o is byte)
                {
                    value = (byte)o;
                }
            }

            return value;
        }

        public static short GetShort(string name)
        {
            return GetShort(null, name);
        }

        public static short GetShort(CultureInfo culture, string name)
        {
            short value = 0;

            loader = SR.GetLoader();
            if (loader != null)
            {
                object o = loader.resources.GetObject(name, culture);
                if (o is short)
                {
                    value = (short)o;
                }
            }

            return value;
        }

        public static int GetInt(string name)
        {
            return GetInt(null, name);
        }

        public static int GetInt(CultureInfo culture, string name)
        {
            int value = 0;

            loader = SR.GetLoader();
            if (loader != null)
            {
                object o = loader.resources.GetObject(name, culture);
                if (o is int)
                {
                    value = (int)o;
                }
            }

            return value;
        }

        public static long GetLong(string name)
        {
            return GetLong(null, name);
        }

        public static long GetLong(CultureInfo culture, string name)
        {
            long value = 0;

            loader = SR.GetLoader();
            if (loader != null)
            {
                object o = loader.resources.GetObject(name, culture);
                // Type test, not conversion: an int resource holding 42 fails "o is long" and
                // GetLong returns 0.
                if (o is long)
                {
                    value = (long)o;
                }
            }

            return value;
        }

        public static float GetFloat(string name)
        {
            return GetFloat(null, name);
        }

        public static float GetFloat(CultureInfo culture, string name)
        {
            float value = 0;

            loader = SR.GetLoader();
            if (loader != null)
            {
                object o = loader.resources.GetObject(name, culture);
                // A resource stored as a double does not match float, so the result stays 0.
                if (o is float)
                {
                    value = (float)o;
                }
            }

            return value;
        }

        public static double GetDouble(string name)
        {
            return GetDouble(null, name);
        }

        public static double GetDouble(CultureInfo culture, string name)
        {
            double value = 0;

            loader = SR.GetLoader();
            if (loader != null)
            {
                object o = loader.resources.GetObject(name, culture);
                if (o is double)
                {
                    value = (double)o;
                }
            }

            return value;
        }

        public static object GetObject(string name)
        {
            return GetObject(null, name);
        }

        /// <summary>
        /// Unlike the string getters, no fallback to the key: a missing name returns the manager's
        /// null result.
        /// </summary>
        public static object GetObject(CultureInfo culture, string name)
        {
            loader = SR.GetLoader();
            if (loader == null)
            {
                return null;
            }

            return loader.resources.GetObject(name, culture);
        }
    }
}
