using System;
using System.Globalization;

namespace GalreTo.Model
{
    /// <summary>
    /// Messages of the model nodes and the UI definitions. The texts are in the assembly's Strings resources.
    /// </summary>
    internal static class ModelResources
    {
        /// <summary>
        /// Gets the text of a resource of the model.
        /// </summary>
        internal static string GetString(string name)
        {
            return Strings.GetString(name);
        }

        /// <summary>
        /// Gets the text of a resource of the model.
        /// </summary>
        internal static string GetResource(string name)
        {
            return Strings.GetString(name);
        }

        /// <summary>
        /// Gets the text of a message of the model.
        /// </summary>
        internal static string GetMessage(string name)
        {
            return Strings.GetString(name);
        }

        /// <summary>
        /// Formats a message of the model with the current culture.
        /// </summary>
        internal static string FormatMessage(string name, params object[] args)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, name, args);
        }

        internal static string EntityDerivedFromsCircularReferenceFormat
        {
            get { return Strings.GetString("ModelResources_EntityDerivedFromsCircularReferenceFormat"); }
        }

        internal static string FormatNameCannotBeNullOrEmpty
        {
            get { return Strings.GetString("ModelResources_FormatNameCannotBeNullOrEmpty"); }
        }

        internal static string MissingAttribute
        {
            get { return Strings.GetString("ModelResources_MissingAttribute"); }
        }

        internal static string InvalidName(object arg0, object arg1, object arg2)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "ModelResources_InvalidName", new object[] { arg0, arg1, arg2 });
        }

        internal static string InvalidParameterName(object arg0, object arg1, object arg2)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "ModelResources_InvalidParameterName", new object[] { arg0, arg1, arg2 });
        }

        internal static string InvalidUIChildNode(object arg0, object arg1, object arg2)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "ModelResources_InvalidUIChildNode", new object[] { arg0, arg1, arg2 });
        }
    }
}
