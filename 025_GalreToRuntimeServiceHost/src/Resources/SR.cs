/*
 * Looks up localized strings from the "Strings" resources in the assembly holding SR, through one
 * shared loader created on first use. Every public GetString overload ends in one of the two
 * culture-taking methods. Those fetch the text for the given culture, with null meaning the
 * current UI culture. When no text is found they return the key itself, and otherwise format the
 * text with any supplied arguments.
 */
using System.Resources;
using System.Globalization;


namespace GalreTo.Runtime.ServiceHost.Resources {
    internal sealed class SR {
        /// <summary>
        /// Single instance shared by all callers; it stays null until GetLoader first runs.
        /// </summary>
        static SR _loader;

        ResourceManager _resources;

        SR() {
            // The base name is resolved against the assembly containing SR, so the resources must
            // be embedded there under this full name.
            _resources = new ResourceManager("GalreTo.Runtime.ServiceHost.Resources.Strings", this.GetType().Module.Assembly);
        }

        /// <summary>
        /// Double-checked locking: the outer test skips the lock once the loader exists, and the
        /// inner test stops two threads that both saw null from each creating a ResourceManager.
        /// </summary>
        static SR GetLoader() {
            if (_loader == null) {
                lock (typeof(SR)) {
                    if (_loader == null)
                        _loader = new SR();
                }
            }
            return _loader;
        }

        /// <summary>
        /// With an empty args array the resource text is returned without formatting.
        /// </summary>
        public static string GetString(string name, params object[] args) {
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
            return GetString(culture, name, new object[1] { arg0 });
        }

        public static string GetString(CultureInfo culture, string name, object arg0, object arg1) {
            return GetString(culture, name, new object[2] { arg0, arg1 });
        }

        public static string GetString(CultureInfo culture, string name, object arg0, object arg1, object arg2) {
            return GetString(culture, name, new object[3] { arg0, arg1, arg2 });
        }

        public static string GetString(CultureInfo culture, string name, object arg0, object arg1, object arg2, object arg3) {
            return GetString(culture, name, new object[4] { arg0, arg1, arg2, arg3 });
        }

        public static string GetString(CultureInfo culture, string name, params object[] args) {
            SR sys = GetLoader();
            
            if (sys == null) {
                return (null);
            }
            
            string res = sys._resources.GetString(name, culture);
            
            // A missing or empty resource returns the key unformatted and ignores args, e.g.
            // GetString("NoSuchKey", 5) gives "NoSuchKey".
            if (string.IsNullOrEmpty(res)) {
                return (name);
            }
            
            if (args != null && args.Length > 0) {
                // Formatting uses the lookup culture; a null culture makes string.Format use the
                // current culture.
                return (string.Format(culture, res, args));
            }
            
            return (res);
        }

        public static string GetString(string name) {
            return GetString(null, name);
        }

        /// <summary>
        /// Same lookup as the params form but never formats, so braces in the resource text come
        /// back unchanged.
        /// </summary>
        public static string GetString(CultureInfo culture, string name) {
            SR sys = GetLoader();
            
            if (sys == null) {
                return (null);
            }
            
            string res = sys._resources.GetString(name, culture);
            
            if (string.IsNullOrEmpty(res)) {
                return (name);
            }
            
            return (res);
        }
    }
}
