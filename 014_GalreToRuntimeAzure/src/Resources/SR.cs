/*
 * Loads localized strings from the resource set named after the executing assembly plus
 * ".Resources.Strings", through one ResourceManager created lazily on first use. Every GetString
 * overload funnels into one of the two culture-taking GetString methods, so lookup, fallback and
 * formatting rules live in those two and in GetStringWithDefault. A missing or empty resource
 * falls back to the resource name, or to the caller's default in GetStringWithDefault. Formatting
 * happens only when arguments are given.
 */
namespace GalreTo.Runtime.Azure.Resources {
    using System;
    using System.Reflection;
    using System.Resources;
    using System.Globalization;
    using System.Threading;

    /// <summary>
    ///    Strongly-typed and parameterized string resources.
    /// </summary>
    internal sealed class SR {
        
        /// <summary>
        /// Single shared instance, created on first request by GetLoader and then reused for all
        /// lookups.
        /// </summary>
        private static SR loader = null;
        private ResourceManager resources;
        
        /// <summary>
        ///    A call to Assembly.GetName (a security action) will be made during initialization and stored in SR.resources
        /// </summary>
        SR() {
            // The base name joins the executing assembly's simple name with ".Resources.Strings",
            // so the embedded resource must sit under that name inside the assembly that holds
            // this class.
            resources = new ResourceManager(Assembly.GetExecutingAssembly().GetName().Name + ".Resources.Strings", GetType().Module.Assembly);
        }
        
        private static object _syncObject;

        /// <summary>
        /// CompareExchange installs the new object only if the field is still null, so racing
        /// threads all end up locking the same instance.
        /// </summary>
        private static object SyncObject {
            get {
                if (_syncObject == null) {
                    object o = new object();
                    Interlocked.CompareExchange(ref _syncObject, o, null);
                }
                return _syncObject;
            }
        }
        
        /// <summary>
        /// Double-checked creation: the outer test skips the lock once the instance exists, and the
        /// inner test stops a thread that waited on the lock from creating a second instance.
        /// </summary>
        private static SR GetLoader() {
            if (loader == null) {
                lock (SyncObject) {
                    if (loader == null) {
                        loader = new SR();
                    }
                }
            }
            return loader;
        }
        
        /// <summary>
        ///    Returns the formatted resource string.
        /// </summary>
        public static string GetString(string name, params object[] args) {
            // Passing a null culture lets ResourceManager use the current UI culture and
            // String.Format use the current culture.
            return GetString(null, name, args);
        }
        public static string GetString(string name, object arg0) {
            return GetString(null, name, arg0);
        }
        public static string GetString(string name, object arg0, object arg1) {
            return GetString(null, name, arg0, arg1);
        }
        public static string GetString(string name, object arg0, object arg1, object arg2) {
            return GetString(null, name, arg0, arg1, arg2);
        }
        public static string GetString(string name, object arg0, object arg1, object arg2, object arg3) {
            return GetString(null, name, arg0, arg1, arg2, arg3);
        }
        public static string GetString(CultureInfo culture, string name, object arg0) {
            return GetString(culture, name, new object[] {arg0});
        }
        public static string GetString(CultureInfo culture, string name, object arg0, object arg1) {
            return GetString(culture, name, new object[] {arg0, arg1});
        }
        public static string GetString(CultureInfo culture, string name, object arg0, object arg1, object arg2) {
            return GetString(culture, name, new object[] {arg0, arg1, arg2});
        }
        public static string GetString(CultureInfo culture, string name, object arg0, object arg1, object arg2, object arg3) {
            return GetString(culture, name, new object[] {arg0, arg1, arg2, arg3});
        }
        
        public static string GetString(CultureInfo culture, string name, params object[] args) {
            SR sys = GetLoader();
            if (sys == null)
                return null;
            string res = sys.resources.GetString(name, culture);

            // Example: an unknown name "Foo" yields "Foo", so missing entries show up as their
            // keys rather than as null.
            if (res == null || res.Length == 0)
                return name;

            // With no arguments the raw text is returned without formatting, so braces in it are
            // not read as placeholders.
            if (args != null && args.Length > 0)
               return String.Format(culture, res, args);
            else
               return res;
        }

        /// <summary>
        ///    Returns the string.
        /// </summary>
        public static string GetString(string name) {
            return GetString(null, name);
        }
        
        public static string GetString(CultureInfo culture, string name) {
            SR sys = GetLoader();
            if (sys == null)
                return null;
            string res = sys.resources.GetString(name, culture);

            // resource not found -- return the name
            if (res == null || res.Length == 0)
                return name;

            return res;
        }

        /// <summary>
        /// Returns the formatted resource string, or the default value if the resource is not found.
        /// </summary>
        public static string GetStringWithDefault(CultureInfo culture, string name, string defaultValue, params object[] args) {
            // Unlike GetString, a missing or empty resource returns defaultValue as it stands,
            // without applying args to it.
            SR sys = GetLoader();
            if (sys == null)
                return null;
            string res = sys.resources.GetString(name, culture);

            // resource not found -- return the default value
            if (res == null || res.Length == 0)
                return defaultValue;

            if (args != null && args.Length > 0) 
                return String.Format(culture, res, args);
            return res;
        }
    }
}
