/*
 * Looks up the texts of the user interface model in this assembly's resources, in the current UI
 * culture. Each property and each Format method passes one fixed resource name to GetString, and
 * the ModelReturnCode extension passes the enum member's name, so renaming a member changes which
 * text it reads. A text is formatted only when arguments are given; otherwise it is returned
 * exactly as stored.
 */
using System.Globalization;
using System.Resources;

namespace GalreTo.Model.UI
{
    /// <summary>
    /// Texts of the user interface model (applications, forms, tabs, zones, renderers), from UI/Resources/UIResources.resx.
    /// </summary>
    internal static class UIResources
    {
        /// <summary>
        /// Shared by every lookup; it stays null until the first call to GetString creates it.
        /// </summary>
        private static ResourceManager _manager;

        /// <summary>
        /// Gets a text, formatted with the arguments when there are some.
        /// </summary>
        internal static string GetString(string name, params object[] args)
        {
            // The base name must match the name of the embedded resource in this assembly, or
            // every lookup fails.
            if (_manager == null)
                _manager = new ResourceManager("GalreTo.Model.UI.UIResources", typeof(UIResources).Assembly);

            string text = _manager.GetString(name, CultureInfo.CurrentUICulture);
            // A missing name gives null. With no arguments the text is returned as stored, so any
            // braces in it stay literal and cannot raise a FormatException.
            if (text == null || args == null || args.Length == 0)
                return text;

            // Arguments are formatted with the current culture, not the UI culture. A placeholder
            // whose index has no argument throws FormatException.
            return string.Format(CultureInfo.CurrentCulture, text, args);
        }

        /// <summary>
        /// Gets a text formatted with the arguments.
        /// </summary>
        internal static string Format(string name, params object[] args)
        {
            return GetString(name, args);
        }

        internal static string T_TabAlreadyContainsAnotherZone
        {
            get { return GetString("T_TabAlreadyContainsAnotherZone"); }
        }

        internal static string T_xComputedExpectedButFoundy0
        {
            get { return GetString("T_xComputedExpectedButFoundy0"); }
        }

        internal static string InvalidKeyName
        {
            get { return GetString("InvalidKeyName"); }
        }

        internal static string KeyNameCannotBeNull
        {
            get { return GetString("KeyNameCannotBeNull"); }
        }

        internal static string RendererMustHaveANameException
        {
            get { return GetString("RendererMustHaveANameException"); }
        }

        internal static string DirectoryUserRoleMissingRolePropertyErrorText
        {
            get { return GetString("DirectoryUserRoleMissingRolePropertyErrorText"); }
        }

        internal static string DirectoryUserRoleMissingUserPropertyErrorText
        {
            get { return GetString("DirectoryUserRoleMissingUserPropertyErrorText"); }
        }

        internal static string EmptyNameNotAllowed
        {
            get { return GetString("EmptyNameNotAllowed"); }
        }

        internal static string ModelZoneSplitRationOutOfRange
        {
            get { return GetString("ModelZoneSplitRationOutOfRange"); }
        }

        /// <summary>
        /// arg0 and arg1 fill placeholders {0} and {1} of the text, in that order.
        /// </summary>
        internal static string ModelInvalidNodeInElement4Format(object arg0, object arg1)
        {
            return GetString("ModelInvalidNodeInElement4Format", arg0, arg1);
        }

        internal static string ModelCodeAttributesDuplicateFormat(object arg0)
        {
            return GetString("ModelCodeAttributesDuplicateFormat", arg0);
        }

        internal static string ModelCommandWithSplitFormat(object arg0)
        {
            return GetString("ModelCommandWithSplitFormat", arg0);
        }

        internal static string ModelZoneWithoutSplitFormat(object arg0)
        {
            return GetString("ModelZoneWithoutSplitFormat", arg0);
        }

        internal static string ModelZoneWithNoMoreThanTwoFormat(object arg0)
        {
            return GetString("ModelZoneWithNoMoreThanTwoFormat", arg0);
        }

        internal static string ModelTabDuplicateFormat(object arg0)
        {
            return GetString("ModelTabDuplicateFormat", arg0);
        }

        internal static string ModelAttributeMissingFormat(object arg0, object arg1)
        {
            return GetString("ModelAttributeMissingFormat", arg0, arg1);
        }
    }

    /// <summary>
    /// Errors of the user interface model whose text is read from <see cref="UIResources"/> under the member's name.
    /// </summary>
    internal enum ModelReturnCode
    {
        /// <summary>
        /// The member name is the resource key; NameRequired.ToString() gives "NameRequired".
        /// </summary>
        NameRequired,
        IUINameAttributeRequired,
    }

    internal static class ModelReturnCodeExtensions
    {
        /// <summary>
        /// Gets the text of the error, formatted with the arguments.
        /// </summary>
        internal static string GetExceptionText(this ModelReturnCode code, params object[] args)
        {
            // ToString of a value outside the enum gives its number, for example "5", which names
            // no text, so null is returned.
            return UIResources.GetString(code.ToString(), args);
        }
    }
}
