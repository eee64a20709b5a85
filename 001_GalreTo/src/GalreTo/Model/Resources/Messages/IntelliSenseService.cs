/*
 * Returns message texts for names that do not resolve, each taken from the assembly's Strings
 * resources under "IntelliSenseService_" plus the method's name. Every member is a method. It
 * copies its three to five arguments, in parameter order, into a new array and asks
 * Strings.GetString for the text in CultureInfo.CurrentCulture, read at the time of the call. No
 * member keeps state or checks its arguments, so whatever the caller passes, null included, goes
 * on to Strings.GetString.
 */
using System;
using System.Globalization;

namespace GalreTo.Model
{
    /// <summary>
    /// Messages of CFQL names that do not resolve, as the editors show them. The texts are in the assembly's Strings resources.
    /// </summary>
    internal static class IntelliSenseService
    {
        /// <summary>
        /// The three GetWrongEntity methods and GetWrongEnumValueMessage take three arguments, and
        /// the rest take four or five. The count is therefore fixed by the method chosen, not by
        /// the text.
        /// </summary>
        internal static string GetWrongEntityMessage(object arg0, object arg1, object arg2)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "IntelliSenseService_GetWrongEntityMessage", new object[] { arg0, arg1, arg2 });
        }

        internal static string GetWrongEntityNotPersistentMessage(object arg0, object arg1, object arg2)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "IntelliSenseService_GetWrongEntityNotPersistentMessage", new object[] { arg0, arg1, arg2 });
        }

        internal static string GetWrongEntityWithNoPhysicalStorageMessage(object arg0, object arg1, object arg2)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "IntelliSenseService_GetWrongEntityWithNoPhysicalStorageMessage", new object[] { arg0, arg1, arg2 });
        }

        internal static string GetWrongEnumValueMessage(object arg0, object arg1, object arg2)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "IntelliSenseService_GetWrongEnumValueMessage", new object[] { arg0, arg1, arg2 });
        }

        internal static string GetWrongNotPersistentPropertyMessage(object arg0, object arg1, object arg2, object arg3)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "IntelliSenseService_GetWrongNotPersistentPropertyMessage", new object[] { arg0, arg1, arg2, arg3 });
        }

        internal static string GetWrongNotPersistentViewMessage(object arg0, object arg1, object arg2, object arg3)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "IntelliSenseService_GetWrongNotPersistentViewMessage", new object[] { arg0, arg1, arg2, arg3 });
        }

        /// <summary>
        /// One of only two members taking five arguments, the other being
        /// GetWrongViewPropertyMessage. Both pass arg0 to arg4 in that order.
        /// </summary>
        internal static string GetWrongNotPersistentViewPropertyMessage(object arg0, object arg1, object arg2, object arg3, object arg4)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "IntelliSenseService_GetWrongNotPersistentViewPropertyMessage", new object[] { arg0, arg1, arg2, arg3, arg4 });
        }

        internal static string GetWrongPropertyMessage(object arg0, object arg1, object arg2, object arg3)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "IntelliSenseService_GetWrongPropertyMessage", new object[] { arg0, arg1, arg2, arg3 });
        }

        internal static string GetWrongViewMessage(object arg0, object arg1, object arg2, object arg3)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "IntelliSenseService_GetWrongViewMessage", new object[] { arg0, arg1, arg2, arg3 });
        }

        internal static string GetWrongViewNotPersistentViewMessage(object arg0, object arg1, object arg2, object arg3)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "IntelliSenseService_GetWrongViewNotPersistentViewMessage", new object[] { arg0, arg1, arg2, arg3 });
        }

        internal static string GetWrongViewPropertyMessage(object arg0, object arg1, object arg2, object arg3, object arg4)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "IntelliSenseService_GetWrongViewPropertyMessage", new object[] { arg0, arg1, arg2, arg3, arg4 });
        }
    }
}
