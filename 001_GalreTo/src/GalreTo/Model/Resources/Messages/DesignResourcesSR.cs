/*
 * Gives the design-time forms and editors their texts from the assembly's Strings resources. Each
 * fixed member reads the key "SR_" plus its own name. The properties take no arguments and use the
 * name-only overload of Strings.GetString. The other methods put their arguments, in parameter
 * order, into a new array and use the overload that also takes CultureInfo.CurrentCulture, which
 * is read afresh on every call. Nothing is cached, so each access looks the text up again.
 */
using System;
using System.Globalization;

namespace GalreTo.Model.Design.Resources
{
    /// <summary>
    /// Texts of the design-time forms and editors. The texts are in the assembly's Strings resources.
    /// </summary>
    internal static class SR
    {
        /// <summary>
        /// Gets the text of a resource, formatted with the arguments when there are some.
        /// </summary>
        internal static string GetString(string name, params object[] args)
        {
            // The caller chooses the key here, so the name must carry the "SR_" prefix to reach
            // the same texts as the members below. The params array goes on unchanged: it is empty
            // when only a name is given, and null only if the caller passes null explicitly.
            return Strings.GetString(CultureInfo.CurrentCulture, name, args);
        }

        internal static string ErrorFormTitle
        {
            get { return Strings.GetString("SR_ErrorFormTitle"); }
        }

        internal static string ProducerTypeNameCannotBeChanged
        {
            get { return Strings.GetString("SR_ProducerTypeNameCannotBeChanged"); }
        }

        internal static string FieldRequired(object arg0)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "SR_FieldRequired", new object[] { arg0 });
        }

        internal static string InvalidCodeFluentPackageFile
        {
            get { return Strings.GetString("SR_InvalidCodeFluentPackageFile"); }
        }

        internal static string InvalidTargetDirectory
        {
            get { return Strings.GetString("SR_InvalidTargetDirectory"); }
        }

        internal static string OpenCodeFluentProjectForConversion
        {
            get { return Strings.GetString("SR_OpenCodeFluentProjectForConversion"); }
        }

        internal static string PropertyFilePath
        {
            get { return Strings.GetString("SR_PropertyFilePath"); }
        }

        /// <summary>
        /// Both arguments go into the array in the order given, so swapping them at a call site
        /// swaps them in the text.
        /// </summary>
        internal static string ResourceError(object arg0, object arg1)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "SR_ResourceError", new object[] { arg0, arg1 });
        }

        internal static string TargetDirectoryNameMessage
        {
            get { return Strings.GetString("SR_TargetDirectoryNameMessage"); }
        }

        internal static string DuplicateKeyInCollection(object arg0)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "SR_DuplicateKeyInCollection", new object[] { arg0 });
        }

        internal static string InvalidNamespaceUri(object arg0)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "SR_InvalidNamespaceUri", new object[] { arg0 });
        }

        internal static string PatternsPropertyTab
        {
            get { return Strings.GetString("SR_PatternsPropertyTab"); }
        }

        internal static string ArgumentMustNotBeNullOrEmpty(object arg0)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "SR_ArgumentMustNotBeNullOrEmpty", new object[] { arg0 });
        }

        internal static string ModelAttributeMissing(object arg0, object arg1)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "SR_ModelAttributeMissing", new object[] { arg0, arg1 });
        }
    }
}
