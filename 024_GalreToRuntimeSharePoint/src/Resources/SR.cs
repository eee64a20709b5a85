/*
 * Reads localized strings and typed values from the assembly's embedded "Strings" resource table,
 * and checks whether a name is one of the assembly's declared web resources. A single lazily
 * created instance owns the ResourceManager; every public static method fetches it through
 * GetLoader before looking anything up. The loader and the web-resource set are each built once,
 * under a lock on one shared sync object. Missing strings fall back to the requested name or a
 * caller default, and missing or mistyped values fall back to the type's zero value.
 */
using System;
using System.Reflection;
using System.Resources;
using System.Globalization;
using System.Threading;
using System.Web.UI;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.SharePoint.Resources
{
    /// <summary>
    /// Every public member is static; the private constructor is only reached through GetLoader, so
    /// one ResourceManager serves all calls.
    /// </summary>
    internal sealed class SR
    {
        /// <summary>
        /// Set once by GetLoader under the SyncObject lock and never reset afterwards.
        /// </summary>
        private static SR loader;
        /// <summary>
        /// The base name is the executing assembly's name plus ".Resources.Strings", so for an
        /// assembly named A the lookup reads "A.Resources.Strings" resources from that same
        /// assembly.
        /// </summary>
        private ResourceManager resources;
        /// <summary>
        /// Set of web resource names declared on this assembly, filled on the first
        /// ExistWebResource call and then only read.
        /// </summary>
        private static DistinctDictionary<string> _webResources;
        /// <summary>
        /// Read only through SyncObject, which creates it on first use.
        /// </summary>
        private static object _syncObject;

        private SR()
        {
            resources = new ResourceManager(Assembly.GetExecutingAssembly().GetName().Name + ".Resources.Strings", GetType().Module.Assembly);
        }

        private static object SyncObject
        {
            get
            {
                // Two threads may both see null and each allocate an object; CompareExchange
                // stores only the first, and both then return the stored one, so every lock uses
                // the same monitor.
                if (_syncObject == null)
                {
                    object o = new object();
                    Interlocked.CompareExchange(ref _syncObject, o, null);
                }
                return _syncObject;
            }
        }
        private static SR GetLoader()
        {
            // The unlocked check skips the lock once the loader exists; the second check inside
            // the lock keeps two racing threads from both constructing an instance.
            if (loader == null)
            {
                Monitor.Enter(SyncObject);
                try
                {
                    if (loader == null)
                        loader = new SR();
                }
                finally
                {
                    Monitor.Exit(SyncObject);
                }
            }
            return loader;
        }

        public static bool ExistWebResource(string name)
        {
            // A null name is rejected before the set is built, so it never reaches the
            // case-insensitive comparer.
            if (name == null)
                throw new ArgumentNullException("name");

            if (_webResources == null)
            {
                Monitor.Enter(SyncObject);
                try
                {
                    // Rechecked under the lock so only one thread scans the attributes; later
                    // callers skip the lock entirely.
                    if (_webResources == null)
                    {
                        _webResources = new DistinctDictionary<string>(StringComparer.OrdinalIgnoreCase);
                        // Only WebResourceAttribute instances contribute, and only their resource
                        // name is kept; the content type and other settings are ignored.
                        foreach (object attr in Assembly.GetExecutingAssembly().GetCustomAttributes(false))
                        {
                            WebResourceAttribute webAttd = attr as WebResourceAttribute;
                            if (webAttd != null)
                                _webResources.Add(webAttd.WebResource);
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(SyncObject);
                }
            }
            // Matching ignores case, so "Img.PNG" and "img.png" count as the same resource.
            return _webResources.Contains(name);
        }

        /// <summary>
        /// Passing a null culture lets the ResourceManager use the current UI culture for lookup;
        /// the fixed-arity overloads below just pack their arguments into an array and forward to
        /// the same method.
        /// </summary>
        public static string GetString(string name, params object[] args)
        {
            return GetString((CultureInfo)null, name, args);
        }

        public static string GetString(string name, object arg0)
        {
            return GetString((CultureInfo)null, name, new object[] { arg0 });
        }

        public static string GetString(string name, object arg0, object arg1)
        {
            return GetString((CultureInfo)null, name, new object[] { arg0, arg1 });
        }

        public static string GetString(string name, object arg0, object arg1, object arg2)
        {
            return GetString((CultureInfo)null, name, new object[] { arg0, arg1, arg2 });
        }

        public static string GetString(string name, object arg0, object arg1, object arg2, object arg3)
        {
            return GetString((CultureInfo)null, name, new object[] { arg0, arg1, arg2, arg3 });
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
            SR sys = GetLoader();
            if (sys == null)
                return null;
            // Lookup falls back through parent cultures to the neutral resources, as
            // ResourceManager does.
            string res = sys.resources.GetString(name, culture);

            // A missing or empty entry returns the key itself, unformatted, so callers always get
            // non-empty text to show, and placeholders are never applied to the key.
            if (res == null || res.Length == 0)
                return name;
            // Formatting happens only when arguments are given; with none, braces in the resource
            // text pass through unchanged instead of being parsed. For example, a resource "Item
            // {0} missing" with args { 5 } yields "Item 5 missing".
            if (args != null && args.Length > 0)
            {
                // The same culture drives number and date formatting; a null culture makes
                // string.Format use the current culture.
                return string.Format(culture, res, args);
            }
            else
            {
                return res;
            }
        }

        public static string GetString(string name)
        {
            return GetString((CultureInfo)null, name);
        }

        public static string GetString(CultureInfo culture, string name)
        {
            SR sys = GetLoader();
            if (sys == null)
                return null;
            string res = sys.resources.GetString(name, culture);

            // Same key fallback as the formatted overload, without any formatting step.
            if (res == null || res.Length == 0)
                return name;

            return res;
        }

        public static string GetStringWithDefault(CultureInfo culture, string name, string defaultValue, params object[] args)
        {
            SR sys = GetLoader();
            if (sys == null)
                return null;
            string res = sys.resources.GetString(name, culture);

            // Here the caller's default replaces the key fallback, and it is returned as given,
            // without the arguments applied.
            if (res == null || res.Length == 0)
                return defaultValue;
            if (args != null && args.Length > 0)
            {
                return string.Format(culture, res, args);
            }
            else
            {
                return res;
            }
        }

        public static bool GetBoolean(string name)
        {
            return GetBoolean((CultureInfo)null, name);
        }

        /// <summary>
        /// The stored object must be a boxed bool; a missing key or any other stored type,
        /// including the string "true", yields false.
        /// </summary>
        public static bool GetBoolean(CultureInfo culture, string name)
        {
            bool ret = false;

            SR sys = GetLoader();
            if (sys != null)
            {
                object res = sys.resources.GetObject(name, culture);
                if (res is bool)
                {
                    ret = (bool)res;
                }
            }
            return ret;
        }

        public static char GetChar(string name)
        {
            return GetChar((CultureInfo)null, name);
        }

        /// <summary>
        /// A missing key or a non-char value yields the null character '\0'.
        /// </summary>
        public static char GetChar(CultureInfo culture, string name)
        {
            char ret = '\0';

            SR sys = GetLoader();
            if (sys != null)
            {
                object res = sys.resources.GetObject(name, culture);
                if (res is char)
                {
                    ret = (char)res;
                }
            }
            return ret;
        }

        public static byte GetByte(string name)
        {
            return GetByte((CultureInfo)null, name);
        }

        public static byte GetByte(CultureInfo culture, string name)
        {
            byte ret = 0;

            SR sys = GetLoader();
            if (sys != null)
            {
                object res = sys.resources.GetObject(name, culture);
                // The is-check needs the exact boxed type, so a stored int of 5 is not narrowed
                // and this returns 0.
                if (res is byte)
                {
                    ret = (byte)res;
                }
            }
            return ret;
        }

        public static short GetInt16(string name)
        {
            return GetInt16((CultureInfo)null, name);
        }

        public static short GetInt16(CultureInfo culture, string name)
        {
            short ret = 0;

            SR sys = GetLoader();
            if (sys != null)
            {
                object res = sys.resources.GetObject(name, culture);
                // Only a boxed short matches; a value stored as int or byte yields 0 rather than
                // being converted.
                if (res is short)
                {
                    ret = (short)res;
                }
            }
            return ret;
        }

        public static int GetInt32(string name)
        {
            return GetInt32((CultureInfo)null, name);
        }

        public static int GetInt32(CultureInfo culture, string name)
        {
            int ret = 0;

            SR sys = GetLoader();
            if (sys != null)
            {
                object res = sys.resources.GetObject(name, culture);
                // Only a boxed int matches; long or short values yield 0 instead of being widened
                // or narrowed.
                if (res is int)
                {
                    ret = (int)res;
                }
            }
            return ret;
        }

        public static long GetInt64(string name)
        {
            return GetInt64((CultureInfo)null, name);
        }

        public static long GetInt64(CultureInfo culture, string name)
        {
            long ret = 0;

            SR sys = GetLoader();
            if (sys != null)
            {
                object res = sys.resources.GetObject(name, culture);
                // Only a boxed long matches, so a resource stored as int 7 yields 0, not 7.
                if (res is long)
                {
                    ret = (long)res;
                }
            }
            return ret;
        }

        public static float GetSingle(string name)
        {
            return GetSingle((CultureInfo)null, name);
        }

        public static float GetSingle(CultureInfo culture, string name)
        {
            float ret = 0;

            SR sys = GetLoader();
            if (sys != null)
            {
                object res = sys.resources.GetObject(name, culture);
                // Only a boxed float matches; a double resource yields 0 rather than a rounded
                // value.
                if (res is float)
                {
                    ret = (float)res;
                }
            }
            return ret;
        }

        public static double GetDouble(string name)
        {
            return GetDouble((CultureInfo)null, name);
        }

        public static double GetDouble(CultureInfo culture, string name)
        {
            double ret = 0;

            SR sys = GetLoader();
            if (sys != null)
            {
                object res = sys.resources.GetObject(name, culture);
                // Only a boxed double matches; a float or decimal resource yields 0.
                if (res is double)
                {
                    ret = (double)res;
                }
            }
            return ret;
        }

        public static object GetObject(string name)
        {
            return GetObject((CultureInfo)null, name);
        }

        /// <summary>
        /// Returns the raw stored object without type checks or fallbacks, so a missing key gives
        /// null rather than the key or a zero value.
        /// </summary>
        public static object GetObject(CultureInfo culture, string name)
        {
            SR sys = GetLoader();
            if (sys == null)
                return null;
            return sys.resources.GetObject(name, culture);
        }
    }
}
