namespace GalreTo.Producers.PostgreSQL.Resources {
    using System;
    
    
    /// <summary>
    ///   A resource loader class, for looking up localized strings, etc.
    /// </summary>
    internal sealed class SR {
        
        private static SR loader;
        
        private System.Resources.ResourceManager resources;
        
        private SR() {
            resources = new System.Resources.ResourceManager(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".Resources.Strings", GetType().Module.Assembly);
        }
        
        private static SR GetLoader() {
            if (loader == null) {
                lock (typeof(SR)) {
                    if (loader == null) {
                        loader = new SR();
                    }
                }
            }
            return loader;
        }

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

        public static string GetString(System.Globalization.CultureInfo culture, string name, object arg0) {
            return GetString(culture, name, new object[] { arg0 });
        }

        public static string GetString(System.Globalization.CultureInfo culture, string name, object arg0, object arg1) {
            return GetString(culture, name, new object[] { arg0, arg1 });
        }

        public static string GetString(System.Globalization.CultureInfo culture, string name, object arg0, object arg1, object arg2) {
            return GetString(culture, name, new object[] { arg0, arg1, arg2 });
        }

        public static string GetString(System.Globalization.CultureInfo culture, string name, object arg0, object arg1, object arg2, object arg3) {
            return GetString(culture, name, new object[] { arg0, arg1, arg2, arg3 });
        }

        public static string GetString(System.Globalization.CultureInfo culture, string name, params object[] args) {
            SR sys = GetLoader();
            if (object.ReferenceEquals(sys, null)) {
                return null;
            }
            string res = sys.resources.GetString(name, culture);
            if (res == null || res.Length == 0) {
                return name;
            }
            if (args != null && args.Length > 0) {
                return string.Format((System.IFormatProvider)culture, res, args);
            } else {
                return res;
            }
        }

        public static string GetString(string name) {
            return GetString(null, name);
        }

        public static string GetString(System.Globalization.CultureInfo culture, string name) {
            SR sys = GetLoader();
            if (object.ReferenceEquals(sys, null)) {
                return null;
            }
            string res = sys.resources.GetString(name, culture);
            if (res == null || res.Length == 0) {
                return name;
            }
            return res;
        }

        public static bool GetBoolean(string name) {
            return GetBoolean(null, name);
        }

        public static bool GetBoolean(System.Globalization.CultureInfo culture, string name) {
            bool defaultValue = false;
            SR sys = GetLoader();
            if (!object.ReferenceEquals(sys, null)) {
                object value = sys.resources.GetObject(name, culture);
                if (value is bool) {
                    defaultValue = ((bool)value);
                }
            }
            return defaultValue;
        }

        public static char GetChar(string name) {
            return GetChar(null, name);
        }

        public static char GetChar(System.Globalization.CultureInfo culture, string name) {
            char defaultValue = '\0';
            SR sys = GetLoader();
            if (!object.ReferenceEquals(sys, null)) {
                object value = sys.resources.GetObject(name, culture);
                if (value is char) {
                    defaultValue = ((char)value);
                }
            }
            return defaultValue;
        }

        public static byte GetByte(string name) {
            return GetByte(null, name);
        }

        public static byte GetByte(System.Globalization.CultureInfo culture, string name) {
            byte defaultValue = ((byte)(0));
            SR sys = GetLoader();
            if (!object.ReferenceEquals(sys, null)) {
                object value = sys.resources.GetObject(name, culture);
                if (value is byte) {
                    defaultValue = ((byte)value);
                }
            }
            return defaultValue;
        }

        public static short GetInt16(string name) {
            return GetInt16(null, name);
        }

        public static short GetInt16(System.Globalization.CultureInfo culture, string name) {
            short defaultValue = ((short)(0));
            SR sys = GetLoader();
            if (!object.ReferenceEquals(sys, null)) {
                object value = sys.resources.GetObject(name, culture);
                if (value is short) {
                    defaultValue = ((short)value);
                }
            }
            return defaultValue;
        }

        public static int GetInt32(string name) {
            return GetInt32(null, name);
        }

        public static int GetInt32(System.Globalization.CultureInfo culture, string name) {
            int defaultValue = 0;
            SR sys = GetLoader();
            if (!object.ReferenceEquals(sys, null)) {
                object value = sys.resources.GetObject(name, culture);
                if (value is int) {
                    defaultValue = ((int)value);
                }
            }
            return defaultValue;
        }

        public static long GetInt64(string name) {
            return GetInt64(null, name);
        }

        public static long GetInt64(System.Globalization.CultureInfo culture, string name) {
            long defaultValue = 0L;
            SR sys = GetLoader();
            if (!object.ReferenceEquals(sys, null)) {
                object value = sys.resources.GetObject(name, culture);
                if (value is long) {
                    defaultValue = ((long)value);
                }
            }
            return defaultValue;
        }

        public static float GetSingle(string name) {
            return GetSingle(null, name);
        }

        public static float GetSingle(System.Globalization.CultureInfo culture, string name) {
            float defaultValue = 0F;
            SR sys = GetLoader();
            if (!object.ReferenceEquals(sys, null)) {
                object value = sys.resources.GetObject(name, culture);
                if (value is float) {
                    defaultValue = ((float)value);
                }
            }
            return defaultValue;
        }

        public static double GetDouble(string name) {
            return GetDouble(null, name);
        }

        public static double GetDouble(System.Globalization.CultureInfo culture, string name) {
            double defaultValue = 0.0;
            SR sys = GetLoader();
            if (!object.ReferenceEquals(sys, null)) {
                object value = sys.resources.GetObject(name, culture);
                if (value is double) {
                    defaultValue = ((double)value);
                }
            }
            return defaultValue;
        }

        public static object GetObject(string name) {
            return GetObject(null, name);
        }

        public static object GetObject(System.Globalization.CultureInfo culture, string name) {
            SR sys = GetLoader();
            if (object.ReferenceEquals(sys, null)) {
                return null;
            }
            return sys.resources.GetObject(name, culture);
        }
    }
}
