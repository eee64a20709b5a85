using System;
using System.Globalization;

namespace GalreTo.Model
{
    /// <summary>
    /// Texts of validation and type errors. The texts are in the assembly's Strings resources.
    /// </summary>
    internal static class LocalizableResourceManager
    {
        /// <summary>
        /// Gets the text of a resource, formatted with the arguments when there are some.
        /// </summary>
        internal static string GetString(string name, params object[] args)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, name, args);
        }
    }
}
