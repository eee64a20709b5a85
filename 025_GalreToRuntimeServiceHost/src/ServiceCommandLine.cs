/*
 * Parses switches of the form /name:value or -name=value from a command-line array, plus
 * positional values that start with neither '/' nor '-'. Each typed GetOption passes every
 * argument to a matching private parser, which overwrites the running value on a match. So the
 * last matching switch wins, and the default survives when nothing matches or the text does not
 * convert. Name matching ignores case. GetArrayOption instead stops at the first match and splits
 * its value on ';'.
 */
using System;
using System.Globalization;

namespace GalreTo.Runtime.ServiceHost {
    internal sealed class ServiceCommandLine {
        static public string GetOption(string[] args, string name, string def) {
            if (name == null) throw new ArgumentNullException("name");
            if (args == null) return def;
            string value = def;
            for (int i = 0; i < args.Length; i++) {
                GetStringArg(args[i], name, ref value);
            }
            return value;
        }

        /// <summary>
        /// The enum type to parse into comes from the runtime type of def, which is why def may not
        /// be null.
        /// </summary>
        static public Enum GetOption(string[] args, string name, Enum def) {
            if (name == null) throw new ArgumentNullException("name");
            if (def == null) throw new ArgumentNullException("def");
            if (args == null) return def;
            Enum value = def;
            for (int i = 0; i < args.Length; i++) {
                GetEnumArg(args[i], name, ref value);
            }
            return value;
        }

        /// <summary>
        /// Returns the positional argument at the zero-based index, skipping switches. With
        /// {"/x:1","a","b"} and index 1 it gives "b". With fewer positional arguments it returns
        /// def.
        /// </summary>
        static public string GetOption(string[] args, int index, string def) {
            if (args == null) return def;
            string value = def;
            int j = 0;
            for (int i = 0; i < args.Length; i++) {
                if (GetStringArg(args[i], ref value)) {
                    if (index == j) return value;
                    // Reset so that running out of positional arguments yields def rather than an
                    // earlier positional value.
                    value = def;
                    j++;
                }
            }
            return value;
        }

        /// <summary>
        /// A bare switch such as /verbose gives true; any text after a separator is ignored, and
        /// nothing here can produce false.
        /// </summary>
        static public bool GetOption(string[] args, string name, bool def) {
            if (name == null) throw new ArgumentNullException("name");
            if (args == null) return def;
            bool value = def;
            for (int i = 0; i < args.Length; i++) {
                GetBoolArg(args[i], name, ref value);
            }
            return value;
        }

        static public int GetOption(string[] args, string name, int def) {
            if (name == null) throw new ArgumentNullException("name");
            if (args == null) return def;
            int value = def;
            for (int i = 0; i < args.Length; i++) {
                GetIntArg(args[i], name, ref value);

            }
            return value;
        }

        static public string[] GetArrayOption(string[] args, string name) {
            if (name == null) throw new ArgumentNullException("name");
            if (args == null) return null;
            string[] value = null;
            // Scanning starts at index 1, so args[0] is never examined.
            for (int i = 1; i < args.Length; i++) {
                GetArrayArg(args[i], name, ';', ref value);
                if (value != null) return value;
            }
            return value;
        }

        static bool GetStringArg(string arg, ref string argValue) {
            // Reads arg[0] directly, so arg must be non-empty.
            if ('/' == arg[0] || '-' == arg[0]) return false;
            argValue = arg;
            return true;
        }

        static void GetStringArg(string arg, string name, ref string argValue) {
            // Requires prefix, name, separator and at least one value character, e.g. name "port"
            // needs seven characters as in "/port:8". This also keeps the separator index below in
            // range.
            if (arg.Length < name.Length + 3) return;
            if ('/' != arg[0] && '-' != arg[0]) return;
            // The comparison ignores case and the separator may be ':' or '=', so
            // "/port=8" matches as well as "/port:8".
            if (':' != arg[name.Length + 1] && '=' != arg[name.Length + 1]) return;
            if (string.Compare(arg.Substring(1, name.Length), name.ToLower(), true, CultureInfo.InvariantCulture) == 0) {
                // The value is everything after the separator: for "/port=8080" and name "port" it
                // starts at 6 with length 10-4-2=4, giving "8080".
                argValue = arg.Substring(name.Length + 2, arg.Length - name.Length - 2);
            }
        }

        static void GetEnumArg(string arg, string name, ref Enum argValue) {
            if (arg.Length < name.Length + 3) return;
            if ('/' != arg[0] && '-' != arg[0]) return;
            if (':' != arg[name.Length + 1] && '=' != arg[name.Length + 1]) return;
            if (string.Compare(arg.Substring(1, name.Length), name.ToLower(), true, CultureInfo.InvariantCulture) == 0) {
                try {
                    // Parsing ignores case and accepts member names or numeric text; a failed
                    // parse is swallowed and keeps the earlier value.
                    argValue = (Enum)Enum.Parse(argValue.GetType(), arg.Substring(name.Length + 2, arg.Length - name.Length - 2), true);
                }
                catch {
                }
            }
        }

        static void GetBoolArg(string arg, string name, ref bool argValue) {
            // Here the value part is optional, so only the prefix plus the name is required.
            if (arg.Length < name.Length + 1) return;
            if ('/' != arg[0] && '-' != arg[0]) return;
            // When more text follows the name it must begin with a separator, so "/verbosex" does
            // not match "verbose".
            if (arg.Length > name.Length + 1 && ':' != arg[name.Length + 1] && '=' != arg[name.Length + 1]) return;
            if (string.Compare(arg.Substring(1, name.Length), name.ToLower(), true, CultureInfo.InvariantCulture) == 0) {
                argValue = true;
            }
        }

        static void GetArrayArg(string arg, string name, char separator, ref string[] argValues) {
            string argValue = null;
            GetStringArg(arg, name, ref argValue);
            if (argValue == null) return;
            // Split keeps empty entries, so "a;;b" gives three items and a trailing ';' adds an
            // empty one.
            argValues = argValue.Split(new char[] { separator });
        }

        static void GetIntArg(string arg, string name, ref int argValue) {
            if (arg.Length < name.Length + 3) return;
            if ('/' != arg[0] && '-' != arg[0]) return;
            if (':' != arg[name.Length + 1] && '=' != arg[name.Length + 1]) return;
            if (string.Compare(arg.Substring(1, name.Length), name.ToLower(), true, CultureInfo.InvariantCulture) == 0) {
                try {
                    // Convert.ToInt32 failures such as bad format or overflow are swallowed,
                    // keeping the prior value.
                    argValue = Convert.ToInt32(arg.Substring(name.Length + 2, arg.Length - name.Length - 2));
                }
                catch {
                }
            }
        }
    }
}
