/*
 * Gives the model named access to its resource texts in three shapes. Properties and parameterless
 * methods look up a fixed key. Methods that take arguments look up a key in the current culture
 * and pass those arguments along. Every key is "SR_" plus the member name, written out in full.
 * GetString is the general form for a key chosen at run time. Format and FormatString instead
 * format a pattern the caller already has, through MessageFormatter, without any resource lookup.
 */
using System;
using System.Globalization;

namespace GalreTo.Model.Resources
{
    /// <summary>
    /// Texts and names of the model: entity attribute and property names, hints, persistence statements. The texts are in the assembly's Strings resources.
    /// </summary>
    internal static class SR
    {
        /// <summary>
        /// Gets the text of a resource, formatted with the arguments when there are some.
        /// </summary>
        internal static string GetString(string name, params object[] args)
        {
            // The current culture is read at each call, not fixed once. Calling with only a name
            // passes an empty array rather than null, unlike the Res wrapper, which passes null.
            return Strings.GetString(CultureInfo.CurrentCulture, name, args);
        }

        /// <summary>
        /// Formats a message with the current culture.
        /// </summary>
        internal static string Format(string format, params object[] args)
        {
            // Does no resource lookup: the format pattern comes from the caller, and culture
            // handling is whatever MessageFormatter applies.
            return MessageFormatter.Format(format, args);
        }

        /// <summary>
        /// Formats a message with the current culture.
        /// </summary>
        internal static string FormatString(string format, params object[] args)
        {
            // Makes the same call as Format, so the two names behave identically. A change to one
            // would need mirroring in the other to keep them alike.
            return MessageFormatter.Format(format, args);
        }

        internal static string HintsSeparator0
        {
            // HintsSeparator0, 1 and 2 are three separate keys. Each get is a new lookup, and
            // nothing is cached.
            get { return Strings.GetString("SR_HintsSeparator0"); }
        }

        internal static string HintsSeparator1
        {
            get { return Strings.GetString("SR_HintsSeparator1"); }
        }

        internal static string HintsSeparator2
        {
            get { return Strings.GetString("SR_HintsSeparator2"); }
        }

        internal static string Null
        {
            get { return Strings.GetString("SR_Null"); }
        }

        /// <summary>
        /// The Att and Prop members return whatever text the resource entry holds for SR_Att... or
        /// SR_Prop.... The names themselves live in the resources, not in code.
        /// </summary>
        internal static string AttName
        {
            get { return Strings.GetString("SR_AttName"); }
        }

        internal static string AttNamespace
        {
            get { return Strings.GetString("SR_AttNamespace"); }
        }

        internal static string AttSchema
        {
            get { return Strings.GetString("SR_AttSchema"); }
        }

        internal static string AttStore
        {
            get { return Strings.GetString("SR_AttStore"); }
        }

        internal static string AttImplements
        {
            get { return Strings.GetString("SR_AttImplements"); }
        }

        internal static string AttDirectoryEntityType
        {
            get { return Strings.GetString("SR_AttDirectoryEntityType"); }
        }

        internal static string AttUniqueConstraints
        {
            get { return Strings.GetString("SR_AttUniqueConstraints"); }
        }

        internal static string DefaultEntityCollectionSuffix
        {
            get { return Strings.GetString("SR_DefaultEntityCollectionSuffix"); }
        }

        internal static string PropCloneMode
        {
            get { return Strings.GetString("SR_PropCloneMode"); }
        }

        internal static string PropConcurrencyMode
        {
            get { return Strings.GetString("SR_PropConcurrencyMode"); }
        }

        internal static string PropDefaultMethodDistinct
        {
            get { return Strings.GetString("SR_PropDefaultMethodDistinct"); }
        }

        internal static string PropDefaultSortable
        {
            get { return Strings.GetString("SR_PropDefaultSortable"); }
        }

        internal static string PropEntityValidationModes
        {
            get { return Strings.GetString("SR_PropEntityValidationModes"); }
        }

        internal static string PropIsModel
        {
            get { return Strings.GetString("SR_PropIsModel"); }
        }

        internal static string PropIsPersistent
        {
            get { return Strings.GetString("SR_PropIsPersistent"); }
        }

        internal static string PropMustTrace
        {
            get { return Strings.GetString("SR_PropMustTrace"); }
        }

        internal static string PropNamespace
        {
            get { return Strings.GetString("SR_PropNamespace"); }
        }

        internal static string PropPagingMode
        {
            get { return Strings.GetString("SR_PropPagingMode"); }
        }

        internal static string PropSchema
        {
            get { return Strings.GetString("SR_PropSchema"); }
        }

        internal static string PropSetName
        {
            get { return Strings.GetString("SR_PropSetName"); }
        }

        internal static string PropSetType
        {
            get { return Strings.GetString("SR_PropSetType"); }
        }

        internal static string PropSortingMode
        {
            get { return Strings.GetString("SR_PropSortingMode"); }
        }

        internal static string PropTrackingModes
        {
            get { return Strings.GetString("SR_PropTrackingModes"); }
        }

        internal static string ComputedAttribute
        {
            get { return Strings.GetString("SR_ComputedAttribute"); }
        }

        internal static string InheritedEntityDefaultKeyCannotBeCloned
        {
            get { return Strings.GetString("SR_InheritedEntityDefaultKeyCannotBeCloned"); }
        }

        internal static string PropertyCantBeKeyException
        {
            get { return Strings.GetString("SR_PropertyCantBeKeyException"); }
        }

        /// <summary>
        /// Builds a two-element array in the order given and looks the key up in the current
        /// culture. For example, DataRowTableDoesntContainCell(t, c) fetches
        /// SR_DataRowTableDoesntContainCell with args {t, c}, so t takes the first argument
        /// position.
        /// </summary>
        internal static string DataRowTableDoesntContainCell(object arg0, object arg1)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "SR_DataRowTableDoesntContainCell", new object[] { arg0, arg1 });
        }

        /// <summary>
        /// Properties and parameterless methods both fetch a fixed text. ERR_ members are
        /// properties and Key_ members without arguments are methods, but both reach the same
        /// one-argument lookup.
        /// </summary>
        internal static string ERR_PartAlreadyDefinesAtPosition
        {
            get { return Strings.GetString("SR_ERR_PartAlreadyDefinesAtPosition"); }
        }

        internal static string ERR_ThePartMustBeOfTypeProjectPart
        {
            get { return Strings.GetString("SR_ERR_ThePartMustBeOfTypeProjectPart"); }
        }

        /// <summary>
        /// Uses the lookup without culture or arguments. By contrast, the Key_ methods that take
        /// arguments pass CurrentCulture explicitly.
        /// </summary>
        internal static string Key_ColumnCollectionIsNull()
        {
            return Strings.GetString("SR_Key_ColumnCollectionIsNull");
        }

        internal static string Key_ColumnCollectionsMismatch()
        {
            return Strings.GetString("SR_Key_ColumnCollectionsMismatch");
        }

        internal static string Key_ReferencedColumnCollectionIsNull()
        {
            return Strings.GetString("SR_Key_ReferencedColumnCollectionIsNull");
        }

        internal static string Key_ConstraintIsNull()
        {
            return Strings.GetString("SR_Key_ConstraintIsNull");
        }

        internal static string Key_ExpressionParentRequired(object arg0)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "SR_Key_ExpressionParentRequired", new object[] { arg0 });
        }

        internal static string Key_ParametersIsNull()
        {
            return Strings.GetString("SR_Key_ParametersIsNull");
        }

        /// <summary>
        /// The four arguments go into the array in declared order, arg0 first. Callers must keep
        /// that order, since only their position in the array identifies them.
        /// </summary>
        internal static string Key_ParametersNotMatchingParameterCollectionType(object arg0, object arg1, object arg2, object arg3)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "SR_Key_ParametersNotMatchingParameterCollectionType", new object[] { arg0, arg1, arg2, arg3 });
        }

        internal static string Key_ParametersNotMatchingParameterType(object arg0, object arg1, object arg2, object arg3)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "SR_Key_ParametersNotMatchingParameterType", new object[] { arg0, arg1, arg2, arg3 });
        }

        internal static string Key_ProcedureIsNull()
        {
            return Strings.GetString("SR_Key_ProcedureIsNull");
        }

        /// <summary>
        /// Follows the same pattern with three arguments: the current culture, the key
        /// SR_Key_SnippetIsNotAllowed, and an array of arg0, arg1 and arg2.
        /// </summary>
        internal static string Key_SnippetIsNotAllowed(object arg0, object arg1, object arg2)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "SR_Key_SnippetIsNotAllowed", new object[] { arg0, arg1, arg2 });
        }

        /// <summary>
        /// Like the other argument-free Key_ methods, this passes no culture and no arguments.
        /// </summary>
        internal static string Key_TableIsNull()
        {
            return Strings.GetString("SR_Key_TableIsNull");
        }
    }
}
