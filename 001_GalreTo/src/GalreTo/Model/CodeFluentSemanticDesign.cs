/*
 * Holds the literal XML attribute names for a property element and a programming language node,
 * grouped in two nested static classes. Each constant's value is the exact name in the XML, so
 * changing a value changes the attribute name used wherever the constant is used. Two of the names
 * reuse ModelAttributeNames, so they stay in step with it. The index prefix and suffix are not
 * attribute names but delimiter characters.
 */
namespace GalreTo.Model
{
    /// <summary>
    /// XML names a property element is written with (Property.WriteAttributes): the model attribute
    /// names, in the camel case the model files use.
    /// </summary>
    internal static class CodeFluentSemanticDesign
    {
        /// <summary>
        /// Its one name aliases ModelAttributeNames.Name, so the spelling is defined in only one
        /// place.
        /// </summary>
        internal static class ProgrammingLanguageNode
        {
            internal const string NameAttributeName = ModelAttributeNames.Name;
        }

        /// <summary>
        /// Inside CodeFluentSemanticDesign, the simple name Property resolves to this nested class,
        /// not to the model's Property class.
        /// </summary>
        internal static class Property
        {
            /// <summary>
            /// Aliases ModelAttributeNames.TypeName rather than repeating the literal.
            /// </summary>
            internal const string TypeAttributeName = ModelAttributeNames.TypeName;
            /// <summary>
            /// indexNames and isIndex (next line) are two separate attributes, despite their
            /// similar constant names.
            /// </summary>
            internal const string IndexAttributeName = "indexNames";
            internal const string IndexedAttributeName = "isIndex";
            /// <summary>
            /// This and the suffix below are bracket characters that pair as a prefix and a suffix;
            /// they are not attribute names like the other members.
            /// </summary>
            internal const string IndexPersistenceNamePrefix = "[";
            internal const string IndexPersistenceNameSuffix = "]";
            /// <summary>
            /// Unlike IndexPersistenceNamePrefix above, this value is an attribute name, not a
            /// delimiter.
            /// </summary>
            internal const string PersistenceCleanupPrefix = "persistenceCleanupPrefix";
            internal const string AliasAttributeName = "alias";
            internal const string ApiTypeClassAttributeName = "apiTypeClass";
            internal const string ApiTypeModuleAttributeName = "apiTypeModule";
            internal const string ApiTypeNameAttributeName = "apiTypeName";
            internal const string DataCleanupAttributeName = "dataCleanup";
            internal const string DataMappingNameAttributeName = "dataMappingName";
            internal const string DataMappingXPathAttributeName = "dataMappingXPath";
            internal const string DefaultValueAttributeName = "defaultValue";
            internal const string EnforceAttributeName = "enforce";
            internal const string IsComputedAttributeName = "isComputed";
            internal const string IsValueTypeAttributeName = "isValueType";
            internal const string NativeTypeAttributeName = "nativeType";
            /// <summary>
            /// A separate attribute from nativeType above, not a variant spelling of it.
            /// </summary>
            internal const string NativeTypeNameAttributeName = "nativeTypeName";
            internal const string NullableAttributeName = "nullable";
            internal const string OptionalAttributeName = "optional";
            internal const string PersistenceCleanupAttributeName = "persistenceCleanup";
            internal const string PersistenceCleanupRegexAttributeName = "persistenceCleanupRegex";
            internal const string PersistenceContainerAttributeName = "persistenceContainer";
            internal const string PersistenceContainerKeywordAttributeName = "persistenceContainerKeyword";
            internal const string PersistenceDefaultValueAttributeName = "persistenceDefaultValue";
            internal const string PersistenceSchemaAttributeName = "persistenceSchema";
            internal const string PersistenceTypeAttributeName = "persistenceType";
            internal const string PersistenceViewAttributeName = "persistenceView";
            internal const string ReadOnlyAttributeName = "readOnly";
            internal const string RelationPrecedenceAttributeName = "relationPrecedence";
            internal const string RelationTypeAttributeName = "relationType";
            internal const string TableColumnAttributeName = "tableColumn";
        }
    }
}
