/*
 * Maps short member names to resource keys and looks those keys up. Callers pass one of the
 * constants below to GetString, which hands the key to the Strings lookup, with or without a
 * culture. The constants hold keys, not texts. Each key is the constant's name prefixed with
 * "Res_", so the resource entries must carry exactly those names.
 */
using System;
using System.Globalization;

namespace GalreTo.Model
{
    /// <summary>
    /// Texts of the type name picker and of the message editor. The texts are in the assembly's Strings resources.
    /// </summary>
    internal static class Res
    {
        /// <summary>
        /// Gets the text of a resource.
        /// </summary>
        internal static string GetString(string name)
        {
            // Uses the lookup overload that takes only the key, so the choice of culture is left
            // to Strings.
            return Strings.GetString(name);
        }

        /// <summary>
        /// Gets the text of a resource in a culture.
        /// </summary>
        internal static string GetString(CultureInfo culture, string name)
        {
            // Passes null as the argument list, so the text is fetched for the given culture with
            // no format arguments supplied.
            return Strings.GetString(culture, name, null);
        }

        /// <summary>
        /// Because these are const, each key is copied into the calling code at compile time.
        /// Changing a value here also requires renaming the matching resource entry.
        /// </summary>
        internal const string MessageNameIsRequired = "Res_MessageNameIsRequired";

        internal const string ValueIsRequired = "Res_ValueIsRequired";

        internal const string NoType = "Res_NoType";

        internal const string NoDefaultType = "Res_NoDefaultType";

        internal const string Entities = "Res_Entities";

        internal const string Types = "Res_Types";

        internal const string Enumeration = "Res_Enumeration";

        internal const string Custom = "Res_Custom";

        internal const string Namespaces = "Res_Namespaces";

        internal const string References = "Res_References";

        internal const string Runtime = "Res_Runtime";

        internal const string Plugins = "Res_Plugins";

        internal const string DotNet = "Res_DotNet";

        /// <summary>
        /// The ToolTip keys follow the same pattern, Res_ToolTip plus the type word; for example,
        /// ToolTipInt32 is the key Res_ToolTipInt32.
        /// </summary>
        internal const string ToolTipGuid = "Res_ToolTipGuid";

        internal const string ToolTipByteArray = "Res_ToolTipByteArray";

        internal const string ToolTipChar = "Res_ToolTipChar";

        internal const string ToolTipCharArray = "Res_ToolTipCharArray";

        internal const string ToolTipInt16 = "Res_ToolTipInt16";

        internal const string ToolTipInt32 = "Res_ToolTipInt32";

        internal const string ToolTipInt64 = "Res_ToolTipInt64";

        internal const string ToolTipUInt16 = "Res_ToolTipUInt16";

        internal const string ToolTipUInt32 = "Res_ToolTipUInt32";

        internal const string ToolTipUInt64 = "Res_ToolTipUInt64";

        internal const string ToolTipSingle = "Res_ToolTipSingle";

        internal const string ToolTipDouble = "Res_ToolTipDouble";

        internal const string ToolTipDecimal = "Res_ToolTipDecimal";

        internal const string ToolTipString = "Res_ToolTipString";

        internal const string ToolTipObject = "Res_ToolTipObject";

        internal const string ToolTipTranslatableString = "Res_ToolTipTranslatableString";

        internal const string ToolTipTranslatableText = "Res_ToolTipTranslatableText";

        internal const string ToolTipDateTime = "Res_ToolTipDateTime";

        internal const string ToolTipDate = "Res_ToolTipDate";

        internal const string ToolTipTime = "Res_ToolTipTime";

        internal const string ToolTipAnyType = "Res_ToolTipAnyType";

        internal const string ToolTipAnySimpleType = "Res_ToolTipAnySimpleType";

        internal const string ToolTipAnyUri = "Res_ToolTipAnyUri";

        internal const string ToolTipEncryptedString = "Res_ToolTipEncryptedString";
    }
}
