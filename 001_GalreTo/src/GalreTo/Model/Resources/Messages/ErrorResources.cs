using System;
using System.Globalization;

namespace GalreTo.Model
{
    /// <summary>
    /// Messages about the naming convention. The texts are in the assembly's Strings resources.
    /// </summary>
    internal static class ErrorResources
    {
        internal static string NamingConventionTypeIsNotFound(object arg0, object arg1)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "ErrorResources_NamingConventionTypeIsNotFound", new object[] { arg0, arg1 });
        }

        internal static string NamingConventionTypeCouldNotBeCreated(object arg0, object arg1)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "ErrorResources_NamingConventionTypeCouldNotBeCreated", new object[] { arg0, arg1 });
        }
    }
}
