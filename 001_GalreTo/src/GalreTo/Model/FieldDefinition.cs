/*
 * Holds the attribute names of a message element as compile-time constants, each the exact
 * case-sensitive spelling an XML attribute must have to match.
 */
namespace GalreTo.Model
{
    /// <summary>
    /// The attribute names of a message element in the model.
    /// </summary>
    internal static class FieldDefinition
    {
        /// <summary>
        /// This has the same text as ModelAttributeNames.Name, but it is a separate constant that
        /// changes on its own.
        /// </summary>
        internal const string NameName = "name";
        internal const string ValueName = "value";
        internal const string CultureName = "culture";
        internal const string ClassName = "class";
        internal const string SortOrderName = "sortOrder";
        internal const string ExpressionName = "expression";
        internal const string InternalTypeName = "internalType";
        internal const string PreserveEscapingName = "preserveEscaping";
        internal const string AddToResourceManagerName = "addToResourceManager";
        internal const string AddToRuntimeResourceFileName = "addToRuntimeResourceFile";
    }
}
