/*
 * Exposes resource texts as read-only properties, each reading the key "Resources_" plus the
 * property name from the Strings lookup. Nothing is stored: every get performs a new lookup, so a
 * caller that needs the same text several times can read it once and keep it. The properties take
 * no arguments and pass none, so no format arguments are supplied here.
 */
using System;
using System.Globalization;

namespace GalreTo.Model.Properties
{
    /// <summary>
    /// Argument names and the markers of CFQL parameter texts. The texts are in the assembly's Strings resources.
    /// </summary>
    internal static class Resources
    {
        internal static string E_nameIsNull
        {
            // Here and in every property below, the key string is written out in full rather than
            // built from the property name, so renaming a property leaves its key unchanged.
            get { return Strings.GetString("Resources_E_nameIsNull"); }
        }

        internal static string E_newNameIsNull
        {
            get { return Strings.GetString("Resources_E_newNameIsNull"); }
        }

        internal static string E_nsIsNull
        {
            get { return Strings.GetString("Resources_E_nsIsNull"); }
        }

        internal static string E_objIsNull
        {
            get { return Strings.GetString("Resources_E_objIsNull"); }
        }

        internal static string E_otherIsNull
        {
            get { return Strings.GetString("Resources_E_otherIsNull"); }
        }

        internal static string E_partIsNull
        {
            get { return Strings.GetString("Resources_E_partIsNull"); }
        }

        internal static string E_projectIsNull
        {
            get { return Strings.GetString("Resources_E_projectIsNull"); }
        }

        internal static string E_typeIsNull
        {
            get { return Strings.GetString("Resources_E_typeIsNull"); }
        }

        /// <summary>
        /// The Preassembly texts are plain resource lookups too. Changing a quote, separator,
        /// prefix or suffix therefore means changing the resource entry, not this code.
        /// </summary>
        internal static string PreassemblyAscending
        {
            get { return Strings.GetString("Resources_PreassemblyAscending"); }
        }

        internal static string PreassemblyNoNull
        {
            get { return Strings.GetString("Resources_PreassemblyNoNull"); }
        }

        internal static string PreassemblyQuote
        {
            get { return Strings.GetString("Resources_PreassemblyQuote"); }
        }

        internal static string PreassemblyOrderSeparator
        {
            get { return Strings.GetString("Resources_PreassemblyOrderSeparator"); }
        }

        internal static string PreassemblyForeignKeySqlNamePrefix
        {
            get { return Strings.GetString("Resources_PreassemblyForeignKeySqlNamePrefix"); }
        }

        internal static string PreassemblyForeignKeySqlNameSuffix
        {
            get { return Strings.GetString("Resources_PreassemblyForeignKeySqlNameSuffix"); }
        }

        /// <summary>
        /// The Grid texts follow the same key pattern; for example, GridInstanceNameError reads
        /// Resources_GridInstanceNameError.
        /// </summary>
        internal static string GridInstanceNameError
        {
            get { return Strings.GetString("Resources_GridInstanceNameError"); }
        }

        internal static string GridInstanceKeyMissing
        {
            get { return Strings.GetString("Resources_GridInstanceKeyMissing"); }
        }
    }
}
