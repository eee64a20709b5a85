/*
 * Looks up localized strings from the assembly's embedded Strings resource and formats them with
 * optional arguments. A single instance holding the ResourceManager is created lazily on first use
 * behind a double-checked lock. Every GetString overload funnels into one of two workers that take
 * a culture. A missing or empty resource yields the key name itself, or the caller's default in
 * GetStringWithDefault, so a lookup does not throw just because a string is absent.
 */
namespace GalreTo.Runtime.SQLite.Resources {
    using System.Reflection;
    using System.Resources;
    using System.Threading;
    using System.Globalization;

    /// <summary>
    /// Strong typed resource class.
    /// </summary>
    internal sealed class SR {
        private SR() {
            // The resource base name is the running assembly's name followed by
            // .Resources.Strings.
            this.resources = new ResourceManager((Assembly.GetExecutingAssembly().GetName().Name) + ".Resources.Strings", this.GetType().Module.Assembly);
        }

        private static SR loader;
        private ResourceManager resources;
        private static object _syncObject;

        private static object SyncObject {
            get {
                if (_syncObject == null) {
                    // Several threads may allocate here, but CompareExchange stores only the first
                    // object, so all callers lock on the same instance.
                    object o = new object();
                    Interlocked.CompareExchange(ref _syncObject, o, null);
                }

                return _syncObject;
            }
        }

        private static SR GetLoader() {
            if (loader == null) {
                lock (SyncObject) {
                    // The check is repeated inside the lock so that two threads that both saw null
                    // create only one SR.
                    if (loader == null) {
                        loader = new SR();
                    }
                }
            }

            return loader;
        }

        /// <summary>
        /// The fixed-argument overloads below only pack their arguments into an array and pass a
        /// null culture, which ResourceManager treats as the current UI culture.
        /// </summary>
        public static string GetString(string name, params object[] args) {
            return GetString(null, name, args);
        }

        public static string GetString(string name, object arg0) {
            return GetString(null, name, new object[] { arg0 });
        }

        public static string GetString(string name, object arg0, object arg1) {
            return GetString(null, name, new object[] { arg0, arg1 });
        }

        public static string GetString(string name, object arg0, object arg1, object arg2) {
            return GetString(null, name, new object[] { arg0, arg1, arg2 });
        }

        public static string GetString(string name, object arg0, object arg1, object arg2, object arg3) {
            return GetString(null, name, new object[] { arg0, arg1, arg2, arg3 });
        }

        public static string GetString(CultureInfo culture, string name, object arg0) {
            return GetString(culture, name, new object[] { arg0 });
        }

        public static string GetString(CultureInfo culture, string name, object arg0, object arg1) {
            return GetString(culture, name, new object[] { arg0, arg1 });
        }

        public static string GetString(CultureInfo culture, string name, object arg0, object arg1, object arg2) {
            return GetString(culture, name, new object[] { arg0, arg1, arg2 });
        }

        public static string GetString(CultureInfo culture, string name, object arg0, object arg1, object arg2, object arg3) {
            return GetString(culture, name, new object[] { arg0, arg1, arg2, arg3 });
        }

        public static string GetString(CultureInfo culture, string name, params object[] args) {
            SR sys = GetLoader();

            if (sys == null) {
                return null;
            }

            string retval = sys.resources.GetString(name, culture);

            // An empty resource string is treated like a missing one; for example, a missing key
            // Foo returns Foo.
            if (retval == null || retval.Length == 0) {
                return name;
            }

            // Formatting runs only when arguments are given, so text with literal braces is
            // returned as stored when the method is called without arguments.
            if (args != null && args.Length > 0) {
                return string.Format(culture, retval, args);
            }

            return retval;
        }

        public static string GetString(string name) {
            return GetString(null, name);
        }

        public static string GetString(CultureInfo culture, string name) {
            SR sys = GetLoader();

            if (sys == null) {
                return null;
            }

            string retval = sys.resources.GetString(name, culture);

            if (retval == null || retval.Length == 0) {
                return name;
            }

            return retval;
        }

        public static string GetStringWithDefault(CultureInfo culture, string name, string defaultValue, params object[] args) {
            SR sys = GetLoader();

            if (sys == null) {
                return null;
            }

            string retval = sys.resources.GetString(name, culture);

            // Unlike GetString, a missing or empty entry here returns defaultValue, which may
            // itself be null.
            if (retval == null || retval.Length == 0) {
                return defaultValue;
            }

            if (args != null && args.Length > 0) {
                return string.Format(culture, retval, args);
            }

            return retval;
        }
    }
}
