using System;

namespace GalreTo.Model.Common.Templating
{
    /// <summary>
    /// Represents a <see cref="Directive">Directive</see> attribute.
    /// </summary>
    public class DirectiveAttribute
    {
        /// <summary>
        /// Directive attribute name (Language).
        /// </summary>
        public const string LanguageDirectiveAttributeName = "Language";
        /// <summary>
        /// Directive attribute name (TempDirectoryPath).
        /// </summary>
        public const string TempDirectoryPathDirectiveAttributeName = "TempDirectoryPath";
        /// <summary>
        /// Directive attribute name (TempNamespace).
        /// </summary>
        public const string TempNamespaceDirectiveAttributeName = "TempNamespace";
        /// <summary>
        /// Directive attribute name (AllowUI).
        /// </summary>
        public const string AllowUIDirectiveAttributeName = "AllowUI";
        /// <summary>
        /// Directive attribute name (NamespaceNestedClassName).
        /// </summary>
        public const string NamespaceNestedClassNameDirectiveAttributeName = "NamespaceNestedClassName";
        /// <summary>
        /// Directive attribute name (Engine).
        /// </summary>
        public const string EngineDirectiveAttributeName = "Engine";
        /// <summary>
        /// Directive attribute name (Name).
        /// </summary>
        public const string NameDirectiveAttributeName = "Name";
        /// <summary>
        /// Directive attribute name (Enumerable).
        /// </summary>
        public const string EnumerableDirectiveAttributeName = "Enumerable";
        /// <summary>
        /// Directive attribute name (targetPathFunc).
        /// </summary>
        public const string TargetPathFuncDirectiveAttributeName = "targetPathFunc";
        /// <summary>
        /// Internal: set by the NamespaceMember parse to pass the collected using namespaces.
        /// </summary>
        internal const string UsingsDirectiveAttributeName = "Usings";
        /// <summary>
        /// Directive attribute name (TypeName).
        /// </summary>
        public const string TypeNameDirectiveAttributeName = "TypeName";
        /// <summary>
        /// Directive attribute name (Inherits).
        /// </summary>
        public const string InheritsDirectiveAttributeName = "Inherits";
        /// <summary>
        /// Directive attribute name (Nullable).
        /// </summary>
        public const string NullableDirectiveAttributeName = "Nullable";
        /// <summary>
        /// Directive attribute name (CheckType).
        /// </summary>
        public const string CheckTypeDirectiveAttributeName = "CheckType";
        /// <summary>
        /// Directive attribute name (Output).
        /// </summary>
        public const string OutputDirectiveAttributeName = "Output";
        /// <summary>
        /// Directive attribute name (TryCatch).
        /// </summary>
        public const string TryCatchDirectiveAttributeName = "TryCatch";
        /// <summary>
        /// Directive attribute name (PreserveWhitespaces).
        /// </summary>
        public const string PreserveWhitespacesDirectiveAttributeName = "PreserveWhitespaces";
        /// <summary>
        /// Directive attribute name (Compile).
        /// </summary>
        public const string CompileDirectiveAttributeName = "Compile";
        /// <summary>
        /// Directive attribute name (MemberCode).
        /// </summary>
        public const string MemberCodeDirectiveAttributeName = "MemberCode";
        /// <summary>
        /// Directive attribute name (NamespaceCode).
        /// </summary>
        public const string NamespaceCodeDirectiveAttributeName = "NamespaceCode";

        /// <summary>
        /// Initializes a new instance of the <see cref="DirectiveAttribute">DirectiveAttribute</see> class with a single value.
        /// </summary>
        /// <param name="name">Attribute name.</param>
        /// <param name="value">Attribute value.</param>
        public DirectiveAttribute(string name, string value)
        {
            // Only the name is checked; the value may be null.
            if (name == null)
                throw new ArgumentNullException("name");

            Name = name;
            Value = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DirectiveAttribute">DirectiveAttribute</see> class with multiple values.
        /// </summary>
        /// <param name="name">Attribute name.</param>
        /// <param name="values">Attribute values.</param>
        public DirectiveAttribute(string name, string[] values)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            Name = name;
            // Attributes built this way keep Value null, while those built with a single value
            // keep Values null.
            Values = values;
        }

        /// <summary>
        /// Returns the attribute name as displayed in the designer.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Gets the attribute name.
        /// </summary>
        public string Name
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the attribute value.
        /// </summary>
        public string Value
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the attribute values.
        /// </summary>
        public string[] Values
        {
            get;
            set;
        }
    }
}
