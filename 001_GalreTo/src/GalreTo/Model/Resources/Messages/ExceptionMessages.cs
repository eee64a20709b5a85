using System;
using System.Globalization;

namespace GalreTo.Model
{
    /// <summary>
    /// Messages of invalid elements and names. The texts are in the assembly's Strings resources.
    /// </summary>
    internal static class ExceptionMessages
    {
        internal static string InvalidProperty
        {
            get { return Strings.GetString("ExceptionMessages_InvalidProperty"); }
        }

        internal static string WrongCategoryName
        {
            get { return Strings.GetString("ExceptionMessages_WrongCategoryName"); }
        }
    }
}
