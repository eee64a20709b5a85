using System;
using System.Globalization;

namespace GalreTo.Model
{
    /// <summary>
    /// Texts and names of the persistence procedures. The texts are in the assembly's Strings resources.
    /// </summary>
    internal static class Localization
    {
        /// <summary>
        /// Gets the text of a resource, formatted with the arguments when there are some.
        /// </summary>
        internal static string GetString(string name, params object[] args)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, name, args);
        }

        /// <summary>
        /// Gets a name (for instance of a procedure parameter) kept in the resources.
        /// </summary>
        internal static string GetIdentifier(string name)
        {
            return Strings.GetString(name);
        }

        /// <summary>
        /// Gets the text of a resource; the name itself when there is none.
        /// </summary>
        internal static string StringOf(string name)
        {
            return Strings.GetString(name);
        }
    }
}
