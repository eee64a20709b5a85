/*
 * Supplies the persistence layer builder's messages. All but two members are properties that
 * return a text from the assembly's Strings resources, under "ModelMessages_" plus the member's
 * name, through the name-only overload. Format fills such a text with values in
 * CultureInfo.CurrentCulture. UnknownCrudFunction is the only member that builds its message from
 * arguments by itself. A caller can read a property and pass its text, with the values, to Format.
 * No state is kept between calls.
 */
using System;
using System.Globalization;

namespace GalreTo.Model
{
    /// <summary>
    /// Messages of the persistence layer builder (procedures, columns, CFQL functions). The texts are in the assembly's Strings resources.
    /// </summary>
    internal static class ModelMessages
    {
        /// <summary>
        /// Formats a message with the current culture.
        /// </summary>
        internal static string Format(string format, params object[] args)
        {
            // A null text is passed back to the caller as null rather than raising
            // ArgumentNullException from string.Format.
            if (format == null)
                return null;

            // Formatting happens only when there are arguments: Format("{0} not found") returns
            // "{0} not found" unchanged, while Format("{0} not found", "Id") returns "Id not
            // found". A placeholder numbered at or past the argument count, such as {1} with one
            // argument, throws FormatException. A null argument is written as an empty string.
            return args == null || args.Length == 0 ? format : string.Format(CultureInfo.CurrentCulture, format, args);
        }

        internal static string SnippetProcedureError
        {
            get { return Strings.GetString("ModelMessages_SnippetProcedureError"); }
        }

        internal static string SnippetProcedureSimpleError
        {
            get { return Strings.GetString("ModelMessages_SnippetProcedureSimpleError"); }
        }

        /// <summary>
        /// UnknownExpressionType and UnsupportedOperatorType take no arguments, so their texts come
        /// back as stored and are looked up again on every read.
        /// </summary>
        internal static string UnknownExpressionType
        {
            get { return Strings.GetString("ModelMessages_UnknownExpressionType"); }
        }

        internal static string UnsupportedOperatorType
        {
            get { return Strings.GetString("ModelMessages_UnsupportedOperatorType"); }
        }

        /// <summary>
        /// The only member besides Format that takes arguments. Its two values go into a new array
        /// in parameter order, and the text is fetched for CultureInfo.CurrentCulture as it stands
        /// at the time of the call.
        /// </summary>
        internal static string UnknownCrudFunction(object arg0, object arg1)
        {
            return Strings.GetString(CultureInfo.CurrentCulture, "ModelMessages_UnknownCrudFunction", new object[] { arg0, arg1 });
        }

        /// <summary>
        /// The msg prefix stays in the key as well, giving "ModelMessages_msgAmbiguousColumn".
        /// Renaming a property means renaming its resource entry too.
        /// </summary>
        internal static string msgAmbiguousColumn
        {
            get { return Strings.GetString("ModelMessages_msgAmbiguousColumn"); }
        }

        internal static string msgCrudFunctionNoPolymorphicDataColumn
        {
            get { return Strings.GetString("ModelMessages_msgCrudFunctionNoPolymorphicDataColumn"); }
        }

        internal static string msgCrudFunctionNoPolymorphicTable
        {
            get { return Strings.GetString("ModelMessages_msgCrudFunctionNoPolymorphicTable"); }
        }

        internal static string msgCrudFunctionNoTracking
        {
            get { return Strings.GetString("ModelMessages_msgCrudFunctionNoTracking"); }
        }

        internal static string msgEmptyFunctionParameter
        {
            get { return Strings.GetString("ModelMessages_msgEmptyFunctionParameter"); }
        }

        internal static string msgEnumValueNotFound
        {
            get { return Strings.GetString("ModelMessages_msgEnumValueNotFound"); }
        }

        /// <summary>
        /// Reads a separate key from msgEnumValueNotFound. The trailing 1 belongs to the key, so
        /// each text is edited on its own.
        /// </summary>
        internal static string msgEnumValueNotFound1
        {
            get { return Strings.GetString("ModelMessages_msgEnumValueNotFound1"); }
        }

        internal static string msgInvalidSortIndexProperty
        {
            get { return Strings.GetString("ModelMessages_msgInvalidSortIndexProperty"); }
        }

        internal static string msgInvalidSortIndexTable
        {
            get { return Strings.GetString("ModelMessages_msgInvalidSortIndexTable"); }
        }

        internal static string msgPropertyWithoutRelation
        {
            get { return Strings.GetString("ModelMessages_msgPropertyWithoutRelation"); }
        }

        internal static string msgUnknownColumnEntity
        {
            get { return Strings.GetString("ModelMessages_msgUnknownColumnEntity"); }
        }

        internal static string msgUnknownLightWeightColumn
        {
            get { return Strings.GetString("ModelMessages_msgUnknownLightWeightColumn"); }
        }

        internal static string msgUnknownLightWeightProperty
        {
            get { return Strings.GetString("ModelMessages_msgUnknownLightWeightProperty"); }
        }

        internal static string msgUnknownOrderByColumn
        {
            get { return Strings.GetString("ModelMessages_msgUnknownOrderByColumn"); }
        }

        internal static string msgUnknownParameterReference
        {
            get { return Strings.GetString("ModelMessages_msgUnknownParameterReference"); }
        }

        /// <summary>
        /// Same pattern: msgUnknownParameterReference1 and msgUnknownParameterReference are two
        /// keys, as are msgUnknownViewColumn and msgUnknownViewColumn1 further down.
        /// </summary>
        internal static string msgUnknownParameterReference1
        {
            get { return Strings.GetString("ModelMessages_msgUnknownParameterReference1"); }
        }

        internal static string msgUnknownRelatedEntityKeyColumns
        {
            get { return Strings.GetString("ModelMessages_msgUnknownRelatedEntityKeyColumns"); }
        }

        internal static string msgUnknownServerFunction
        {
            get { return Strings.GetString("ModelMessages_msgUnknownServerFunction"); }
        }

        /// <summary>
        /// The number sits in the middle of this name, so the key is
        /// "ModelMessages_msgUnknownTableColumnForProperty1Message", distinct from the one below.
        /// </summary>
        internal static string msgUnknownTableColumnForProperty1Message
        {
            get { return Strings.GetString("ModelMessages_msgUnknownTableColumnForProperty1Message"); }
        }

        internal static string msgUnknownTableColumnForPropertyMessage
        {
            get { return Strings.GetString("ModelMessages_msgUnknownTableColumnForPropertyMessage"); }
        }

        internal static string msgUnknownViewColumn
        {
            get { return Strings.GetString("ModelMessages_msgUnknownViewColumn"); }
        }

        internal static string msgUnknownViewColumn1
        {
            get { return Strings.GetString("ModelMessages_msgUnknownViewColumn1"); }
        }

        internal static string msgUnsolvedRelationJoin
        {
            get { return Strings.GetString("ModelMessages_msgUnsolvedRelationJoin"); }
        }

        /// <summary>
        /// From here on the names drop the msg prefix, and so do their keys.
        /// </summary>
        internal static string UnknownViewElement
        {
            get { return Strings.GetString("ModelMessages_UnknownViewElement"); }
        }

        internal static string MissingViewName
        {
            get { return Strings.GetString("ModelMessages_MissingViewName"); }
        }

        internal static string MissingName
        {
            get { return Strings.GetString("ModelMessages_MissingName"); }
        }

        internal static string ViewBodyParseError
        {
            get { return Strings.GetString("ModelMessages_ViewBodyParseError"); }
        }

        internal static string ViewBodyReturnValueTypeError
        {
            get { return Strings.GetString("ModelMessages_ViewBodyReturnValueTypeError"); }
        }

        internal static string ViewBodyExecutableTypeError
        {
            get { return Strings.GetString("ModelMessages_ViewBodyExecutableTypeError"); }
        }

        internal static string ViewBodyUnknownElement
        {
            get { return Strings.GetString("ModelMessages_ViewBodyUnknownElement"); }
        }

        internal static string ViewDuplicateCodeLanguage
        {
            get { return Strings.GetString("ModelMessages_ViewDuplicateCodeLanguage"); }
        }

        internal static string DuplicatePropertyInView
        {
            get { return Strings.GetString("ModelMessages_DuplicatePropertyInView"); }
        }

        internal static string InvalidPropertyName
        {
            get { return Strings.GetString("ModelMessages_InvalidPropertyName"); }
        }

        internal static string ForeignKeyNotFoundInView
        {
            get { return Strings.GetString("ModelMessages_ForeignKeyNotFoundInView"); }
        }

        internal static string DataTypeMismatch
        {
            get { return Strings.GetString("ModelMessages_DataTypeMismatch"); }
        }

        /// <summary>
        /// Like the other numbered names, DataTypeMismatch2 reads its own key rather than the text
        /// of DataTypeMismatch.
        /// </summary>
        internal static string DataTypeMismatch2
        {
            get { return Strings.GetString("ModelMessages_DataTypeMismatch2"); }
        }
    }
}
