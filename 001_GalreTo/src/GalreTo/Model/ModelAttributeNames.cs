/*
 * Collects, as compile-time string constants, the XML attribute names that several model readers
 * share, grouped by comments into general node settings, property relations, entity settings and
 * the bodies of snippets, rules and raw methods. Each value is the exact spelling an attribute
 * must have, and XML compares names case-sensitively, so changing a value changes which attribute
 * is matched.
 */
using System;

namespace GalreTo.Model
{
    /// <summary>
    /// Names of the attributes of the model's XML elements that several readers share.
    /// </summary>
    internal static class ModelAttributeNames
    {
        /// <summary>
        /// This has the same text as ModelConstants.AttributeName and FieldDefinition.NameName;
        /// they are separate constants, so changing one leaves the others as they are.
        /// </summary>
        public const string Name = "name";
        public const string SortOrder = "sortOrder";
        public const string TypeName = "typeName";
        public const string IsReadOnly = "isReadOnly";
        public const string UIType = "uiType";
        public const string IsValueTypeName = "isValueType";
        public const string SerializeName = "serialize";
        public const string ServiceSerializableName = "serviceSerializable";
        public const string SerializationModeName = "serializationMode";
        public const string AutoLightweightMergeMode = "autoLightweightMergeMode";
        public const string AutoLightweight = "autoLightweight";
        public const string TrackingModes = "trackingModes";
        public const string ConcurrencyMode = "concurrencyMode";

        // Property relations
        public const string RelationPropertyName = "relationPropertyName";
        public const string PersistenceConstraintName = "persistenceConstraintName";
        public const string UseReservedNames = "useReservedNames";
        public const string GetSet = "getSet";
        public const string Persistent = "persistent";
        /// <summary>
        /// This value and ExamineFormat start with a capital letter, unlike the camel-case names
        /// around them, so an attribute spelled notMerged does not match.
        /// </summary>
        public const string NotMerged = "NotMerged";
        public const string ExamineFormat = "ExamineFormat";

        // Entity
        public const string BaseTypeName = "baseTypeName";
        public const string DirectoryEntityType = "directoryEntityType";
        public const string BaseConstraintEnforce = "baseConstraintEnforce";
        public const string BaseEqualsOverride = "baseEqualsOverride";
        public const string ImplementsInterfaces = "implements";
        public const string PersistenceEnforce = "persistenceEnforce";
        public const string PersistenceName = "persistenceName";
        public const string TableName = "tableName";
        public const string ServiceInterfaceFormat = "serviceInterfaceFormat";
        public const string ProxyServiceInterfaceFormat = "proxyServiceInterfaceFormat";
        /// <summary>
        /// Most persistence settings from here down have a default in ModelConstants under the same
        /// name prefixed Default; PersistenceOrderByParametersCount has none there.
        /// </summary>
        public const string PersistenceTypeColumnName = "persistenceTypeColumnName";
        public const string PersistenceTypeColumnLength = "persistenceTypeColumnLength";
        public const string PersistenceRowVersionColumnName = "persistenceRowVersionColumnName";
        public const string PersistencePageIndexParameterName = "persistencePageIndexParameterName";
        public const string PersistencePageSizeParameterName = "persistencePageSizeParameterName";
        public const string PersistenceOrderByParametersCount = "persistenceOrderByParametersCount";
        /// <summary>
        /// The value of this attribute is a format whose {0} is the parameter's position, as the
        /// default _orderBy{0} shows.
        /// </summary>
        public const string PersistenceOrderByParameterNameFormat = "persistenceOrderByParameterNameFormat";
        public const string PersistenceOrderByParameterLength = "persistenceOrderByParameterLength";
        public const string PersistenceOrderByDirectionParameterNameFormat = "persistenceOrderByDirectionParameterNameFormat";

        // Bodies (snippets, rules, raw methods)
        public const string Language = "language";
        public const string CheckLevel = "checkLevel";
        /// <summary>
        /// Text and RawText are two separate attributes, each with a counterpart prefixed Original
        /// below.
        /// </summary>
        public const string Text = "text";
        public const string RawText = "rawText";
        public const string OriginalText = "originalText";
        public const string OriginalRawText = "originalRawText";
        public const string FormatBody = "formatBody";
        public const string Trim = "trim";
        public const string Body = "body";
    }
}
