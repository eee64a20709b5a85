/*
 * Holds texts about persistent views and their properties, fetched from the assembly's Strings
 * resources under keys of "MessageResource_" plus the member's name. It also has a GetString that
 * formats a text it is given rather than looking one up. MissingNameError is the only member that
 * fills in its own arguments. The other properties return the bare text, which a caller can hand
 * to GetString along with its values.
 */
using System;
using System.Globalization;

namespace GalreTo.Model
{
    /// <summary>
    /// Messages about persistent views and their properties. The texts are in the assembly's Strings resources.
    /// </summary>
    internal static class MessageResource
    {
        /// <summary>
        /// Formats a message with the current culture.
        /// </summary>
        internal static string GetString(string format, params object[] args)
        {
            // A null text comes back as null instead of reaching string.Format, which would throw
            // ArgumentNullException.
            if (format == null)
                return null;

            // With no arguments the text is returned untouched, braces and all: GetString("{0}
            // missing") gives "{0} missing". With arguments, string.Format fills it:
            // GetString("{0} in {1}", "A", "B") gives "A in B". A place past the last argument
            // throws FormatException, and a null argument becomes an empty string.
            return args == null || args.Length == 0 ? format : string.Format(CultureInfo.CurrentCulture, format, args);
        }

        internal static string MissingNameError(object arg0, object arg1)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "MessageResource_MissingNameError", new object[] { arg0, arg1 });
        }

        internal static string EnumerationValueXIsNotDefinedForTypeYImplemented
        {
            get { return Strings.GetString("MessageResource_EnumerationValueXIsNotDefinedForTypeYImplemented"); }
        }

        internal static string EnumerationValueXIsNotDefinedForTypeYImplementedIZ
        {
            get { return Strings.GetString("MessageResource_EnumerationValueXIsNotDefinedForTypeYImplementedIZ"); }
        }

        internal static string OrderByReferredInexistantColumnInXColumnXLinkedInstanceClassY
        {
            get { return Strings.GetString("MessageResource_OrderByReferredInexistantColumnInXColumnXLinkedInstanceClassY"); }
        }

        internal static string PersistentViewXContainsParameterReferencesOnYImplementedIZ
        {
            get { return Strings.GetString("MessageResource_PersistentViewXContainsParameterReferencesOnYImplementedIZ"); }
        }

        internal static string PropertyFromViewDefinesNothingPersistOnXImplementedInYZ
        {
            get { return Strings.GetString("MessageResource_PropertyFromViewDefinesNothingPersistOnXImplementedInYZ"); }
        }

        internal static string PropertyFromViewXIsNotPersistentOnYImplementedInZ
        {
            get { return Strings.GetString("MessageResource_PropertyFromViewXIsNotPersistentOnYImplementedInZ"); }
        }

        internal static string PropertyNameIsNotDefinedOnXImplementedInYCheckLevelZInViewW
        {
            get { return Strings.GetString("MessageResource_PropertyNameIsNotDefinedOnXImplementedInYCheckLevelZInViewW"); }
        }

        internal static string PropertyXIsNotPersistentInPersistentViewYImplementedInZ
        {
            get { return Strings.GetString("MessageResource_PropertyXIsNotPersistentInPersistentViewYImplementedInZ"); }
        }
    }
}
