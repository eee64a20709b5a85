using System;
using System.Collections.Generic;
using System.Globalization;

namespace GalreTo.Runtime.Utilities
{
    /// <summary>
    /// Reads the command line of the running process: positional arguments, and named ones written "/name:value", "/name=value" or "/name".
    /// </summary>
    public static class CommandLineUtilities
    {
        private static List<string> _positional;
        private static Dictionary<string, string> _named;

        private static void Parse()
        {
            if (_positional != null)
                return;

            List<string> positional = new List<string>();
            Dictionary<string, string> named = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string[] args = Environment.GetCommandLineArgs();
            for (int i = 1; i < args.Length; i++)
            {
                string arg = args[i];
                if (arg.Length > 1 && arg[0] == '/' && !IsPath(arg))
                {
                    string body = arg.Substring(1);
                    int pos = body.IndexOfAny(new[] { ':', '=' });
                    if (pos < 0)
                    {
                        named[body] = bool.TrueString;
                    }
                    else
                    {
                        named[body.Substring(0, pos)] = body.Substring(pos + 1);
                    }
                }
                else
                {
                    positional.Add(arg);
                }
            }
            _named = named;
            _positional = positional;
        }

        // an absolute path such as "/tmp/x" is a positional argument, not "/name"
        private static bool IsPath(string arg)
        {
            return arg.IndexOf('/', 1) > 0 && arg.IndexOfAny(new[] { ':', '=' }) < 0;
        }

        /// <summary>Gets a value indicating whether the command line asks for help ("/?", "-?", "/help", "-h", "--help").</summary>
        public static bool HelpRequested
        {
            get
            {
                foreach (string arg in Environment.GetCommandLineArgs())
                {
                    switch (arg.ToLowerInvariant())
                    {
                        case "/?":
                        case "-?":
                        case "/help":
                        case "-help":
                        case "--help":
                        case "/h":
                        case "-h":
                            return true;
                    }
                }
                return false;
            }
        }

        /// <summary>Gets the positional argument at an index (0 is the first argument after the program), converted, or a default value.</summary>
        public static T GetArgument<T>(int index, T defaultValue)
        {
            Parse();
            if (index < 0 || index >= _positional.Count)
                return defaultValue;

            return ConvertUtilities.ChangeType(_positional[index], defaultValue, CultureInfo.InvariantCulture);
        }

        /// <summary>Gets the named argument "/name:value", converted, or a default value.</summary>
        public static T GetArgument<T>(string name, T defaultValue)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            Parse();
            string value;
            if (!_named.TryGetValue(name, out value))
                return defaultValue;

            return ConvertUtilities.ChangeType(value, defaultValue, CultureInfo.InvariantCulture);
        }
    }
}
