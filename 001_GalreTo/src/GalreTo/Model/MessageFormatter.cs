using System;
using System.Globalization;

namespace GalreTo.Model
{
    /// <summary>
    /// Formats model messages with the current culture.
    /// </summary>
    internal static class MessageFormatter
    {
        /// <summary>
        /// Formats the message; a message without arguments is returned as it is.
        /// </summary>
        public static string Format(string format, params object[] args)
        {
            if (format == null)
                return null;

            if (args == null || args.Length == 0)
                return format;

            return string.Format(CultureInfo.CurrentCulture, format, args);
        }
    }
}
