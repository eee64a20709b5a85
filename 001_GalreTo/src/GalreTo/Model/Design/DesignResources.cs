/*
 * Supplies the localized texts of the design-time user interface from one embedded resource table,
 * read through a single ResourceManager created on first use. Each property looks its text up
 * again on every read with the current UI culture, so a culture change shows in later reads
 * without any reset. RequiredAttributeMissing is the only member that also formats its text,
 * inserting one argument.
 */
using System.Globalization;
using System.Resources;

namespace GalreTo.Model.Design
{
    /// <summary>
    /// Texts of the design-time forms, grids and editors (Design/Resources/DesignResources.resx).
    /// </summary>
    internal static class DesignResources
    {
        /// <summary>
        /// Null until the first GetString call, then reused by every later lookup.
        /// </summary>
        private static ResourceManager _manager;

        /// <summary>
        /// Every text of this class passes through here; ResourceManager.GetString returns null
        /// when the table has no entry of that name, so a missing resource shows as a null text
        /// rather than an exception.
        /// </summary>
        private static string GetString(string name)
        {
            // Built here rather than in a static initializer; the check means only the first call
            // pays for creating the manager.
            if (_manager == null)
                _manager = new ResourceManager("GalreTo.Model.Design.DesignResources", typeof(DesignResources).Assembly);

            // CurrentUICulture picks the satellite resources of the user's interface language,
            // falling back to the neutral table when that culture has no entry.
            return _manager.GetString(name, CultureInfo.CurrentUICulture);
        }

        /// <summary>
        /// Each property below reads the resource entry whose name equals the property name as a
        /// separate string literal, so renaming a property does not rename the entry and both must
        /// change together.
        /// </summary>
        internal static string Application_DoEvents
        {
            get { return GetString("Application_DoEvents"); }
        }

        internal static string BodySnippet
        {
            get { return GetString("BodySnippet"); }
        }

        internal static string CouldNotCreateNodeOn01
        {
            get { return GetString("CouldNotCreateNodeOn01"); }
        }

        internal static string CouldNotGetXmlNamespaceOnPatternElement01
        {
            get { return GetString("CouldNotGetXmlNamespaceOnPatternElement01"); }
        }

        internal static string CouldNotInstanciateTypeName
        {
            get { return GetString("CouldNotInstanciateTypeName"); }
        }

        internal static string CouldNotLoadPattern
        {
            get { return GetString("CouldNotLoadPattern"); }
        }

        internal static string Decamelize
        {
            get { return GetString("Decamelize"); }
        }

        internal static string DecamelizeLowerCase
        {
            get { return GetString("DecamelizeLowerCase"); }
        }

        internal static string DecamelizeUpperCase
        {
            get { return GetString("DecamelizeUpperCase"); }
        }

        internal static string DefaultListItem
        {
            get { return GetString("DefaultListItem"); }
        }

        internal static string ELTypeMustBeAWhereT
        {
            get { return GetString("ELTypeMustBeAWhereT"); }
        }

        internal static string Edit
        {
            get { return GetString("Edit"); }
        }

        internal static string EntityParameterError_WithSameNameOrLabelAlreadyExistsForSameCulture
        {
            get { return GetString("EntityParameterError_WithSameNameOrLabelAlreadyExistsForSameCulture"); }
        }

        internal static string EntityResources
        {
            get { return GetString("EntityResources"); }
        }

        internal static string EnumResources
        {
            get { return GetString("EnumResources"); }
        }

        internal static string EnumValueError_WithSameDefaultValueOrNameAlreadyExistsForSameCulture
        {
            get { return GetString("EnumValueError_WithSameDefaultValueOrNameAlreadyExistsForSameCulture"); }
        }

        internal static string EnumValueError_WithSameValueAlreadyExists
        {
            get { return GetString("EnumValueError_WithSameValueAlreadyExists"); }
        }

        internal static string ErrorMessageResources
        {
            get { return GetString("ErrorMessageResources"); }
        }

        internal static string Format
        {
            get { return GetString("Format"); }
        }

        internal static string GridEditorCaption
        {
            get { return GetString("GridEditorCaption"); }
        }

        internal static string InstanceComponentRequired
        {
            get { return GetString("InstanceComponentRequired"); }
        }

        internal static string Invalid
        {
            get { return GetString("Invalid"); }
        }

        internal static string InvalidCulture
        {
            get { return GetString("InvalidCulture"); }
        }

        internal static string InvalidDataWarning
        {
            get { return GetString("InvalidDataWarning"); }
        }

        internal static string InvalidEncoding
        {
            get { return GetString("InvalidEncoding"); }
        }

        internal static string LowerCaseList
        {
            get { return GetString("LowerCaseList"); }
        }

        internal static string MessageSetError_WithSameNameAlreadyExists
        {
            get { return GetString("MessageSetError_WithSameNameAlreadyExists"); }
        }

        internal static string Method
        {
            get { return GetString("Method"); }
        }

        internal static string NameCantBeEmpty
        {
            get { return GetString("NameCantBeEmpty"); }
        }

        /// <summary>
        /// A method rather than a property because its text takes an argument: the stored text is
        /// used as a composite format string and element fills its placeholder.
        /// </summary>
        internal static string RequiredAttributeMissing(object element)
        {
            // Formatting uses CurrentCulture while the lookup uses CurrentUICulture, so numbers or
            // dates inside element follow the regional settings and the wording follows the UI
            // language; a null element formats as an empty string.
            return string.Format(CultureInfo.CurrentCulture, GetString("RequiredAttributeMissing"), element);
        }

        internal static string NameCannotBeNull
        {
            get { return GetString("NameCannotBeNull"); }
        }

        internal static string NamespaceUriCannotBeEmptyOn01
        {
            get { return GetString("NamespaceUriCannotBeEmptyOn01"); }
        }

        internal static string NamespaceUriCannotBeEmptyOnPathAnd01
        {
            get { return GetString("NamespaceUriCannotBeEmptyOnPathAnd01"); }
        }

        internal static string NamespaceUriRequiredOnPatternDeclaration
        {
            get { return GetString("NamespaceUriRequiredOnPatternDeclaration"); }
        }

        internal static string NullText
        {
            get { return GetString("NullText"); }
        }

        internal static string SaveChangesQuestion
        {
            get { return GetString("SaveChangesQuestion"); }
        }

        internal static string SetAccessor
        {
            get { return GetString("SetAccessor"); }
        }

        internal static string SetBodySnippet
        {
            get { return GetString("SetBodySnippet"); }
        }

        internal static string UpperCaseList
        {
            get { return GetString("UpperCaseList"); }
        }

        /// <summary>
        /// Like the other plain lookups it gives whatever text the table holds, unformatted, so any
        /// placeholders in it are left for the caller to fill.
        /// </summary>
        internal static string XPathReturnedWrongResultOnPatternImplementationOf01
        {
            get { return GetString("XPathReturnedWrongResultOnPatternImplementationOf01"); }
        }
    }
}
