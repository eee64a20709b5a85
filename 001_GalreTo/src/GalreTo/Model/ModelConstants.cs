using System;

namespace GalreTo.Model
{
    /// <summary>
    /// Fixed names and values of the model: markers of the body and CFQL syntax, the built-in
    /// CFQL functions and the defaults used when a node has no project to ask.
    /// </summary>
    internal static class ModelConstants
    {
        #region Attributes read by several nodes

        /// <summary>The name attribute of a named node.</summary>
        public const string AttributeName = "name";

        /// <summary>The name attribute of a schema.</summary>
        public const string NameAttribute = "name";

        /// <summary>The event type attribute of an event rule.</summary>
        public const string EventTypeAttribute = "eventType";

        /// <summary>The method name attribute of an event rule.</summary>
        public const string MethodNameAttribute = "methodName";

        /// <summary>The arguments attribute of a CLR attribute node.</summary>
        public const string ArgumentsAttribute = "arguments";

        /// <summary>
        /// The attribute, in the model namespace, that records the file a node was read from.
        /// </summary>
        public const string XmlAttributePrefix = "file";

        /// <summary>
        /// The attribute, in the model namespace, that records the last user who saved a node.
        /// </summary>
        public const string XmlLastUserAttributePrefix = "lastUser";

        /// <summary>
        /// The namespace of the attributes that give default values (prefix cfDefault in a
        /// model file).
        /// </summary>
        public const string DefaultValuesNamespaceUri = GalreTo.Model.Common.Constants.CodeFluentNamespaceUri + "/default";

        /// <summary>The local name of a property element.</summary>
        public const string PropertyElementName = "property";

        /// <summary>The local name of the root element of a model file.</summary>
        public const string ProjectElementName = "project";

        #endregion

        #region Separators and markers

        /// <summary>Separates the arguments of a CLR attribute node.</summary>
        public const char ArgumentSeparatorChar = ',';

        /// <summary>Quotes an argument value of a CLR attribute node.</summary>
        public const char ArgumentQuoteChar = '"';

        /// <summary>Separates the name and the value of an argument of a CLR attribute node.</summary>
        public const char ArgumentNameValueSeparatorChar = '=';

        /// <summary>Separates items of a list attribute.</summary>
        public const char CommaChar = ',';

        /// <summary>Ends a preprocessing expression in a model value; doubled, it stands for itself.</summary>
        public const char PreprocessingEndChar = '}';

        /// <summary>Quotes a character or string literal in a query.</summary>
        public const char Quote = '\'';

        /// <summary>Quotes a date literal in a query.</summary>
        public const char SharpQuote = '#';

        /// <summary>The keyword that makes a setting take the project's value.</summary>
        public const string Inherit = "inherit";

        #endregion

        #region View code

        /// <summary>The child element of a view that holds its code.</summary>
        public const string ViewCodeElementName = "code";

        /// <summary>The child element of a view that holds code replacing the generated one.</summary>
        public const string ViewCodeReplaceElementName = "codeReplace";

        /// <summary>The language of view code that names none.</summary>
        public const string CSharpLanguageName = "csharp";

        /// <summary>Starts view code that runs statements rather than giving an expression.</summary>
        public const string ViewCodeExecutableTag = "code:";

        /// <summary>Starts view code that gives the result of an expression.</summary>
        public const string ViewCodeResultTag = "result = ";

        /// <summary>Name of the light-weight entity of a view that names none ({1}: entity namespace, {2}: view name).</summary>
        public const string DefaultAutoLightWeightEntityName = "{1}.{2}";

        /// <summary>Persistence name of an entity's default view ({0}: entity persistence name).</summary>
        public const string DefaultPersistenceViewName = "vw{0}";

        /// <summary>Persistence name of an entity's other views ({0}: entity persistence name, {1}: view name).</summary>
        public const string DefaultPersistenceViewPropertyName = "vw{0}_{1}";

        #endregion

        #region Default values

        /// <summary>The step between the sort orders given to generated properties.</summary>
        public const int DefaultSortOrderStep = 10;

        /// <summary>The sort index of a property or column that sets none.</summary>
        public const int DefaultSortIndex = 0;

        /// <summary>The size of a string parameter added by a CFQL parameter function.</summary>
        public const int DefaultFunctionParameterSize = 256;

        /// <summary>The format of a service interface name, the project's default ({0}: default namespace, {1}: entity namespace).</summary>
        public const string DefaultServiceInterfaceFormat = "{1}.Services.I{0}Service";

        /// <summary>The format of a proxy service interface name, the project's default ({0}: default namespace, {1}: entity namespace).</summary>
        public const string DefaultProxyServiceInterfaceFormat = "{1}.Proxy.I{0}Service";

        /// <summary>The name of the column that holds the type name of a polymorphic row.</summary>
        public const string DefaultPersistenceTypeColumnName = "_typeName";

        /// <summary>The length of the type name column.</summary>
        public const int DefaultPersistenceTypeColumnLength = 256;

        /// <summary>The name of the row version column.</summary>
        public const string DefaultPersistenceRowVersionColumnName = "_rowVersion";

        /// <summary>The name of the page index parameter of paged procedures.</summary>
        public const string DefaultPersistencePageIndexParameterName = "_pageIndex";

        /// <summary>The name of the page size parameter of paged procedures.</summary>
        public const string DefaultPersistencePageSizeParameterName = "_pageSize";

        /// <summary>The format of the order-by parameter names, {0} being the parameter's position.</summary>
        public const string DefaultPersistenceOrderByParameterNameFormat = "_orderBy{0}";

        /// <summary>The format of the order-by direction parameter names, {0} being the parameter's position.</summary>
        public const string DefaultPersistenceOrderByDirectionParameterNameFormat = "_orderByDirection{0}";

        /// <summary>The length of an order-by parameter.</summary>
        public const int DefaultPersistenceOrderByParameterLength = 64;

        #endregion

        #region Instance value keywords

        /// <summary>Instance value keyword: the current date and time.</summary>
        public const string UtcNow = "now";

        /// <summary>Instance value keyword: the current universal date and time.</summary>
        public const string UtcNowUniversal = "utcnow";

        /// <summary>Instance value keyword: a new GUID.</summary>
        public const string NewGuid = "newguid";

        /// <summary>Instance value keyword: the empty GUID.</summary>
        public const string EmptyGuid = "emptyguid";

        /// <summary>Instance value keyword: the smallest integer.</summary>
        public const string Minimum = "min";

        /// <summary>Instance value keyword: the largest integer.</summary>
        public const string Maximum = "max";

        #endregion

        #region CFQL functions

        /// <summary>
        /// Starts a built-in CFQL function name. Function names are compared lower-cased and
        /// without this prefix.
        /// </summary>
        public const string CrudFunctionPrefix = "$";

        /// <summary>The suffix that makes a collection property stand for its identifier.</summary>
        public const string CrudGetId = "$id";

        public const string CrudFunctionUtcNow = "now";
        public const string CrudFunctionLastWriteUser = "lastwriteuser";
        public const string CrudFunctionCreationUser = "creationuser";
        public const string CrudFunctionRowVersion = "rowversion";
        public const string CrudFunctionCreationTime = "creationtime";
        public const string CrudFunctionLastWriteTime = "lastwritetime";
        public const string CrudFunctionTypeName = "typename";
        public const string CrudFunctionClrTypeName = "clrtypename";

        /// <summary>Starts the name of a server function (after the function prefix).</summary>
        public const string CrudFunctionServerPrefix = "server:";

        /// <summary>The length of the function prefix and the server prefix together.</summary>
        public const int CrudFunctionServerPrefixLength = 1 + 7;

        public const string CrudServerFunctionGetDate = "GetDate";
        public const string CrudServerFunctionGetUtcDate = "GetUtcDate";
        public const string CrudServerFunctionUser = "User";

        /// <summary>Starts the name of a parameter function (after the function prefix).</summary>
        public const string CrudFunctionParameterPrefix = "parameter:";

        /// <summary>The length of the function prefix and the parameter prefix together.</summary>
        public const int CrudFunctionParameterPrefixLength = 1 + 10;

        /// <summary>Starts a qualified parameter function name.</summary>
        public const string FunctionParameterStart = "[";

        /// <summary>Ends a qualified parameter function name.</summary>
        public const string FunctionParameterEnd = "]";

        /// <summary>Separates the parameter name from the function name in a qualified name.</summary>
        public const char FunctionParameterSeparator = ':';

        #endregion

        /// <summary>
        /// Markers of the body text of snippets, rules and raw methods.
        /// </summary>
        internal static class Setup
        {
            /// <summary>The default namespace as the bodies store it.</summary>
            public const string DefaultNamespace = "{0}";

            /// <summary>The default namespace as it is written in a body.</summary>
            public const string CustomNamespace = "{DefaultNamespace}";

            /// <summary>The readable form of <see cref="CustomNamespace"/>.</summary>
            public const string PrettyCustomNamespace = "$DefaultNamespace$";

            /// <summary>The internal form of <see cref="PrettyCustomNamespace"/>.</summary>
            public const string DotInternal = "{0}.";

            /// <summary>Opens and closes a placeholder in a raw body text.</summary>
            public const char RawText = '$';

            /// <summary>Separates the parts of a placeholder (entity, view, property).</summary>
            public const char ValuesSeparator = ':';

            /// <summary>Starts the format of a placeholder part.</summary>
            public const char ParameterStart = '(';

            /// <summary>Ends the format of a placeholder part.</summary>
            public const char ParameterEnd = ')';

            /// <summary>Separates the steps of a property path.</summary>
            public const char PropertyPathSeparatorChar = '.';

            /// <summary>Placeholder format: the full name.</summary>
            public const string Full = "full";

            /// <summary>Placeholder format: the column list.</summary>
            public const string Columns = "columns";

            /// <summary>The format of a parameter replaced by its value.</summary>
            public const string ReplaceParametersDefaultString = "{0}";

            /// <summary>Line ends as they come from an editor.</summary>
            public const string TextSourceSequence = "\r\n";

            /// <summary>Line ends as they are stored.</summary>
            public const string TextTargetSequence = "\n";
        }
    }
}
