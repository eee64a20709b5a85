/*
 * Returns four texts from the assembly's Strings resources through the name-only overload, each
 * under "LocalizableMessages_" plus the property's name. None takes arguments, so any formatting
 * of the returned text is left to the caller.
 */
using System;
using System.Globalization;

namespace GalreTo.Model
{
    /// <summary>
    /// Messages about entity paths, children and names. The texts are in the assembly's Strings resources.
    /// </summary>
    internal static class LocalizableMessages
    {
        /// <summary>
        /// The numeric ending belongs to both the property name and its key.
        /// </summary>
        internal static string InvalidEntityPath_2
        {
            get { return Strings.GetString("LocalizableMessages_InvalidEntityPath_2"); }
        }

        internal static string InvalidNodeChild_2
        {
            get { return Strings.GetString("LocalizableMessages_InvalidNodeChild_2"); }
        }

        internal static string PropertyDuplicateInEntities_3
        {
            get { return Strings.GetString("LocalizableMessages_PropertyDuplicateInEntities_3"); }
        }

        internal static string WrongValueForPersistenceNameProperty_3
        {
            get { return Strings.GetString("LocalizableMessages_WrongValueForPersistenceNameProperty_3"); }
        }
    }
}
