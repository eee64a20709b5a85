/*
 * Fetches the texts of argument and instance value errors from the assembly's Strings resources,
 * under keys that join "ExceptionResources_" to each member's name. The one property returns its
 * text through the name-only overload, with no arguments. Each method packs its one to three
 * arguments, in parameter order, into a new array and asks for the text in
 * CultureInfo.CurrentCulture. The class holds no state.
 */
using System;
using System.Globalization;

namespace GalreTo.Model
{
    /// <summary>
    /// Messages of argument and instance value errors. The texts are in the assembly's Strings resources.
    /// </summary>
    internal static class ExceptionResources
    {
        /// <summary>
        /// Takes no arguments, so it returns the stored text as it is, looked up anew on each
        /// access.
        /// </summary>
        internal static string ArgumentNull_Generic
        {
            get { return Strings.GetString("ExceptionResources_ArgumentNull_Generic"); }
        }

        internal static string AttributeCanNotBeEmpty(object arg0, object arg1)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "ExceptionResources_AttributeCanNotBeEmpty", new object[] { arg0, arg1 });
        }

        internal static string GetFailedToChangeTypeException(object arg0, object arg1)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "ExceptionResources_GetFailedToChangeTypeException", new object[] { arg0, arg1 });
        }

        internal static string GetFailedToGetPropertyValue(object arg0, object arg1)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "ExceptionResources_GetFailedToGetPropertyValue", new object[] { arg0, arg1 });
        }

        internal static string GetInstanceValueNameNotDefinedException(object arg0)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "ExceptionResources_GetInstanceValueNameNotDefinedException", new object[] { arg0 });
        }

        /// <summary>
        /// Takes three arguments, one more than its two-argument neighbours, so a caller giving
        /// only two gets a compile error rather than a shifted text.
        /// </summary>
        internal static string GetIsValueNotNullableException(object arg0, object arg1, object arg2)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "ExceptionResources_GetIsValueNotNullableException", new object[] { arg0, arg1, arg2 });
        }

        internal static string InstanceAlreadyExists(object arg0, object arg1, object arg2)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "ExceptionResources_InstanceAlreadyExists", new object[] { arg0, arg1, arg2 });
        }

        internal static string ValueCanNotBeNullOrEmpty(object arg0)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "ExceptionResources_ValueCanNotBeNullOrEmpty", new object[] { arg0 });
        }

        internal static string XmlElementNotSupported(object arg0, object arg1, object arg2)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "ExceptionResources_XmlElementNotSupported", new object[] { arg0, arg1, arg2 });
        }
    }
}
