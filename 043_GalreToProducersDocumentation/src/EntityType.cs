/*
 * Wraps CodeDom type declarations and their members as documentation entities, and looks up the
 * XML doc comments of the interfaces or base types they implement. EntityType answers shape
 * questions (class, property, indexer, explicit implementation and so on) straight from the
 * CodeDom objects, and caches lazily built values such as names, parameters and localized message
 * text. When a member implements or inherits something, EntityType asks the producer's
 * ExistingDocumentationManager for comments. That manager resolves each CodeTypeReference to a CLR
 * Type, walks its base types and interfaces, and finds the .xml documentation file beside each
 * assembly. It builds a documentation ID string for the matching method, property or event and
 * returns the InnerXml of that member node. Resolved types, loaded XML files and finished comment
 * strings are kept in static dictionaries shared by all instances.
 */
using GalreTo.Model;
using GalreTo.Producers.CodeDom;
using GalreTo.Runtime;
using System;
using System.CodeDom;
using GalreTo.Runtime.Utilities;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace GalreTo.Producers.Documentation
{
    /// <summary>
    /// One entity is either a type declaration on its own (member null) or one member inside that
    /// declaration. Every derived property reads the two CodeDom objects, and the heavier ones
    /// cache their result in a private field on first read.
    /// </summary>
    [ComVisible(true)]
    public class EntityType
    {
        /// <summary>
        /// The declaration is required and never null. For a member entity it is the type that
        /// contains the member.
        /// </summary>
        private readonly CodeTypeDeclaration _codeTypeDeclaration;
        /// <summary>
        /// Null means the entity is the declaration itself. Most member checks below return false
        /// or null early on that case.
        /// </summary>
        private readonly CodeTypeMember _codeTypeMember;

        private readonly DocumentationProducer _producer;
        /// <summary>
        /// Lazily filled caches. Name, OwnerType, ReturnTypeName and Parameters are rebuilt only
        /// while their field is still null.
        /// </summary>
        private ExtendedName _name;
        private ExtendedName _returnTypeName;
        private EntityType _ownerType;
        private string _interfaceImplementationDocumentation;
        private Parameter _parameters;
        private string _messageValue;

        /// <summary>
        /// The member is allowed to be null, which makes a declaration entity. Only the producer
        /// and the declaration are checked.
        /// </summary>
        internal EntityType(DocumentationProducer producer, CodeTypeDeclaration codeTypeDeclaration, CodeTypeMember codeTypeMember)
        {
            if (producer == null)
            {
                throw new ArgumentNullException("producer");
            }
            if (codeTypeDeclaration == null)
            {
                throw new ArgumentNullException("codeTypeDeclaration");
            }

            _producer = producer;
            _codeTypeDeclaration = codeTypeDeclaration;
            _codeTypeMember = codeTypeMember;
        }

        public bool IsClass
        {
            get
            {
                return _codeTypeDeclaration.IsClass;
            }
        }

        public bool IsEnum
        {
            get
            {
                return _codeTypeDeclaration.IsEnum;
            }
        }

        public bool IsInterface
        {
            get
            {
                return _codeTypeDeclaration.IsInterface;
            }
        }

        public bool IsStruct
        {
            get
            {
                return _codeTypeDeclaration.IsStruct;
            }
        }

        public bool IsPartial
        {
            get
            {
                return this._codeTypeDeclaration.IsPartial;
            }
        }

        /// <summary>
        /// True only for the declaration entity. For a member entity the type questions above still
        /// answer about the containing declaration.
        /// </summary>
        public bool IsDeclaration
        {
            get
            {
                return this._codeTypeMember == null;
            }
        }

        /// <summary>
        /// Uses the member's name when there is a member and the declaration's name otherwise. The
        /// ExtendedName is built once and reused on later reads.
        /// </summary>
        public ExtendedName Name
        {
            get
            {
                if (this._name == null)
                {
                    if (this._codeTypeMember != null)
                    {
                        this._name = new ExtendedName(this._producer, this._codeTypeMember.Name);
                    }
                    else
                    {
                        this._name = new ExtendedName(this._producer, this._codeTypeDeclaration.Name);
                    }
                }
                return this._name;
            }
        }

        /// <summary>
        /// A member entity gets a fresh declaration entity over the same CodeTypeDeclaration. A
        /// declaration entity is its own owner, so walking OwnerType repeatedly ends at a fixed
        /// point.
        /// </summary>
        public EntityType OwnerType
        {
            get
            {
                if (this._ownerType == null)
                {
                    if (this._codeTypeMember != null)
                    {
                        this._ownerType = new EntityType(this._producer, this._codeTypeDeclaration, null);
                    }
                    else
                    {
                        this._ownerType = this;
                    }
                }
                return this._ownerType;
            }
        }

        /// <summary>
        /// CodeConstructor, CodeTypeConstructor and CodeEntryPointMethod all derive from
        /// CodeMemberMethod, so this is also true for constructors.
        /// </summary>
        public bool IsMethod
        {
            get
            {
                if (this._codeTypeMember == null)
                {
                    return false;
                }

                return this._codeTypeMember is CodeMemberMethod;
            }
        }

        /// <summary>
        /// Indexers are recognized purely by CodeDom convention: a property named "Item". A plain
        /// property that happens to have that name is reported as an indexer too.
        /// </summary>
        public bool IsIndexer
        {
            get
            {
                if (!this.IsProperty)
                {
                    return false;
                }

                return this._codeTypeMember.Name == "Item";
            }
        }

        /// <summary>
        /// Interfaces the member says it implements publicly. Only methods, properties and events
        /// carry this list, so every other case, declarations included, yields null.
        /// </summary>
        private CodeTypeReferenceCollection ImplementationTypes
        {
            get
            {
                if (this.IsMethod)
                {
                    return ((CodeMemberMethod)this._codeTypeMember).ImplementationTypes;
                }

                if (this.IsProperty)
                {
                    return ((CodeMemberProperty)this._codeTypeMember).ImplementationTypes;
                }

                if (this.IsEvent)
                {
                    return ((CodeMemberEvent)this._codeTypeMember).ImplementationTypes;
                }

                return null;
            }
        }

        /// <summary>
        /// True when at least one implemented interface is listed. An empty collection counts as
        /// false.
        /// </summary>
        public bool IsPublicInterfaceImplementation
        {
            get
            {
                var types = this.ImplementationTypes;
                return (types != null) && (types.Count > 0);
            }
        }

        /// <summary>
        /// The interface of an explicit (private) implementation, such as a member written
        /// IDisposable.Dispose. It is null for members that are not methods, properties or events.
        /// </summary>
        private CodeTypeReference PrivateImplementationType
        {
            get
            {
                if (this.IsMethod)
                {
                    return ((CodeMemberMethod)this._codeTypeMember).PrivateImplementationType;
                }

                if (this.IsProperty)
                {
                    return ((CodeMemberProperty)this._codeTypeMember).PrivateImplementationType;
                }

                if (this.IsEvent)
                {
                    return ((CodeMemberEvent)this._codeTypeMember).PrivateImplementationType;
                }

                return null;
            }
        }

        public bool IsPrivateInterfaceImplementation
        {
            get
            {
                return this.PrivateImplementationType != null;
            }
        }

        /// <summary>
        /// Computed once. The field is set to empty first, so declarations, fields and
        /// constructors-only cases end up as an empty string. Methods, properties and events
        /// instead look up the inherited XML comment, using the most specific source available.
        /// </summary>
        public string InterfaceImplementationDocumentation
        {
            get
            {
                if (_interfaceImplementationDocumentation == null)
                {
                    // Marks the value as computed for non-member entities. GetComments below may
                    // still return null, which puts the field back to null, so the next read
                    // repeats the lookup; that lookup is then answered from the manager's comment
                    // cache.
                    _interfaceImplementationDocumentation = string.Empty;

                    if (this.IsMethod || this.IsProperty || this.IsEvent)
                    {
                        CodeTypeReference[] references = null;

                        CodeTypeReferenceCollection implementationTypes;
                        int i;
                        // An explicit implementation names exactly one interface, so only that
                        // interface is searched.
                        if (this.IsPrivateInterfaceImplementation)
                        {
                            references = new[] { this.PrivateImplementationType };
                        }
                        else
                        {
                            // The collection is copied into an array, because the manager only
                            // needs an enumerable sequence of references.
                            implementationTypes = this.ImplementationTypes;
                            if (implementationTypes != null && implementationTypes.Count > 0)
                            {
                                references = new CodeTypeReference[implementationTypes.Count];
                                for (i = 0; i < implementationTypes.Count; i++)
                                {
                                    references[i] = implementationTypes[i];
                                }
                            }
                        }

                        if (references != null)
                        {
                            // Searches the listed interfaces together with all of their base types
                            // and interfaces.
                            _interfaceImplementationDocumentation = this._producer.ExistingDocumentationManager.GetComments(references, _codeTypeMember);
                        }
                        else
                        {
                            // With no interface named on the member, the declaration's base types
                            // and implemented interfaces are searched instead. This is how
                            // overrides and implicit implementations find their inherited
                            // comments.
                            _interfaceImplementationDocumentation = this._producer.ExistingDocumentationManager.GetComments(_codeTypeDeclaration, _codeTypeMember);
                        }
                    }
                }
                return this._interfaceImplementationDocumentation;
            }
        }

        public bool HasInterfaceImplementationDocumentation
        {
            get
            {
                return !string.IsNullOrEmpty(this.InterfaceImplementationDocumentation);
            }
        }

        /// <summary>
        /// Bit test on the member's attribute flags. A declaration entity has no member and always
        /// reports false.
        /// </summary>
        public bool IsOverride
        {
            get
            {
                if (this._codeTypeMember == null)
                {
                    return false;
                }

                return (this._codeTypeMember.Attributes & MemberAttributes.Override) == MemberAttributes.Override;
            }
        }

        public bool IsProperty
        {
            get
            {
                if (this._codeTypeMember == null)
                {
                    return false;
                }

                return this._codeTypeMember is CodeMemberProperty;
            }
        }

        /// <summary>
        /// HasGet and HasSet are false for anything that is not a property, so callers need not
        /// check IsProperty first.
        /// </summary>
        public bool HasGet
        {
            get
            {
                return this.IsProperty && ((CodeMemberProperty)this._codeTypeMember).HasGet;
            }
        }

        public bool HasSet
        {
            get
            {
                return this.IsProperty && ((CodeMemberProperty)this._codeTypeMember).HasSet;
            }
        }

        public bool IsEvent
        {
            get
            {
                if (this._codeTypeMember == null)
                {
                    return false;
                }

                return this._codeTypeMember is CodeMemberEvent;
            }
        }

        public bool HasMessageValue
        {
            get
            {
                return !string.IsNullOrEmpty(this.MessageValue);
            }
        }

        /// <summary>
        /// Localized text from the model node behind this entity. Properties go through their
        /// property definition, other members map straight to a node, and a declaration uses its
        /// base type node. The result, even an empty string, is cached after the first read.
        /// </summary>
        public string MessageValue
        {
            get
            {
                if (this._messageValue == null)
                {
                    string msg = String.Empty;

                    Node resource = null;
                    if (this._codeTypeMember != null)
                    {
                        CodeMemberProperty codeMemberProperty = _codeTypeMember as CodeMemberProperty;
                        if (codeMemberProperty != null)
                        {
                            // Properties are mapped through a definition object. When no
                            // definition is registered, resource stays null and the value is
                            // empty.
                            var definition = UserData.GetPropertyDefinition(codeMemberProperty);
                            if (definition != null)
                            {
                                resource = definition.Property;
                            }
                        }
                        else
                        {
                            // Methods, fields, events and the rest are looked up directly as model
                            // nodes.
                            resource = UserData.GetNode(this._codeTypeMember);
                        }
                    }
                    else
                    {
                        if (this._codeTypeDeclaration != null)
                        {
                            // The declaration's field is never null after construction, so this
                            // check always passes.
                            resource = UserData.GetBaseType(this._codeTypeDeclaration);
                        }
                    }
                    if (resource != null)
                    {
                        msg = resource.GetMessageValue(_producer.Culture, String.Empty);
                        // An empty result for the producer's culture triggers the retry. The retry
                        // uses the culture of the first stored message; with no messages at all
                        // the value stays empty.
                        if (msg == String.Empty && resource.Messages.Count > 0)
                        {
                            // fall back to default locale value
                            msg = resource.GetMessageValue(resource.Messages[0].Culture, String.Empty);
                        }
                    }

                    // Stored even when empty. HasMessageValue therefore does not repeat the
                    // lookups.
                    this._messageValue = msg;
                }
                return this._messageValue;
            }
        }

        public string CamelMessageValue
        {
            get
            {
                return ConvertUtilities.Camel(this.MessageValue);
            }
        }

        public bool IsField
        {
            get
            {
                if (this._codeTypeMember == null)
                {
                    return false;
                }

                return this._codeTypeMember is CodeMemberField;
            }
        }

        public bool IsConstructor
        {
            get
            {
                if (this._codeTypeMember == null)
                {
                    return false;
                }

                return this._codeTypeMember is CodeConstructor;
            }
        }

        /// <summary>
        /// A CodeTypeConstructor is also a CodeMemberMethod, so static constructors report true for
        /// IsMethod as well.
        /// </summary>
        public bool IsStaticConstructor
        {
            get
            {
                if (this._codeTypeMember == null)
                {
                    return false;
                }

                return this._codeTypeMember is CodeTypeConstructor;
            }
        }

        /// <summary>
        /// Only methods are considered. Properties report false even though they have a type.
        /// </summary>
        public bool IsFunction
        {
            get
            {
                CodeMemberMethod codeMemberMethod = this._codeTypeMember as CodeMemberMethod;
                if (codeMemberMethod != null)
                {
                    return codeMemberMethod.ReturnType != null;
                }
                return false;
            }
        }

        /// <summary>
        /// Method return type or property type, reduced to CodeTypeReference.BaseType, which drops
        /// generic arguments and array ranks. For example, a property of type List&lt;int&gt;
        /// yields "System.Collections.Generic.List`1". Other entities leave this null.
        /// </summary>
        public ExtendedName ReturnTypeName
        {
            get
            {
                if (this._returnTypeName == null)
                {
                    CodeMemberMethod codeMemberMethod = this._codeTypeMember as CodeMemberMethod;
                    if (codeMemberMethod != null)
                    {
                        this._returnTypeName = new ExtendedName(this._producer, codeMemberMethod.ReturnType.BaseType);
                    }
                    CodeMemberProperty codeMemberProperty = this._codeTypeMember as CodeMemberProperty;
                    if (codeMemberProperty != null)
                    {
                        this._returnTypeName = new ExtendedName(this._producer, codeMemberProperty.Type.BaseType);
                    }
                }
                return this._returnTypeName;
            }
        }

        /// <summary>
        /// Methods and indexer properties pass their parameter collections. Every other entity gets
        /// a Parameter built over null, so this property is non-null after the first read.
        /// </summary>
        public Parameter Parameters
        {
            get
            {
                if (this._parameters == null)
                {
                    CodeMemberMethod codeMemberMethod = this._codeTypeMember as CodeMemberMethod;
                    CodeMemberProperty codeMemberProperty = this._codeTypeMember as CodeMemberProperty;
                    if (codeMemberMethod != null)
                    {
                        this._parameters = new Parameter(this._producer, codeMemberMethod.Parameters);
                    }
                    else
                    {
                        if (codeMemberProperty != null)
                        {
                            this._parameters = new Parameter(this._producer, codeMemberProperty.Parameters);
                        }
                        else
                        {
                            this._parameters = new Parameter(this._producer, null);
                        }
                    }
                }
                return this._parameters;
            }
        }
    }

    /// <summary>
    /// Finds existing XML documentation of framework or library types for generated members. All
    /// caches are static and outlive a single instance, and the producer passed in is not kept.
    /// </summary>
    internal class ExistingDocumentationManager
    {
        /// <summary>
        /// Pairs a resolved CLR type with its loaded documentation file. Documentation is null when
        /// no .xml file was found beside the type's assembly.
        /// </summary>
        private class TypeWithDocumentation
        {
            public Type Type;

            public System.Xml.XmlDocument Documentation;

            /// <summary>
            /// Per-Type cache, separate from the outer name-keyed cache, so each type's file path
            /// is probed only once.
            /// </summary>
            private static Dictionary<Type, TypeWithDocumentation> _types = new Dictionary<Type, TypeWithDocumentation>();

            public static TypeWithDocumentation FromType(Type type)
            {
                TypeWithDocumentation typeWithDocumentation;
                // On a miss the file path is resolved and loaded once. The result is stored even
                // when no documentation file exists.
                if (!_types.TryGetValue(type, out typeWithDocumentation))
                {
                    typeWithDocumentation = new TypeWithDocumentation();
                    typeWithDocumentation.Type = type;

                    string xmlDocumentationFilePath = GetXmlDocumentationFilePath(type);
                    if (xmlDocumentationFilePath != null)
                    {
                        typeWithDocumentation.Documentation = GetDocumentationDocument(xmlDocumentationFilePath);
                    }

                    // Stored whether or not documentation was found, which avoids probing the file
                    // system again for the same type.
                    _types[type] = typeWithDocumentation;
                }
                return typeWithDocumentation;
            }
        }

        /// <summary>
        /// Keyed by the C# type name of a CodeTypeReference. A null value records a name that could
        /// not be resolved to a Type, so later lookups skip it without retrying.
        /// </summary>
        private static readonly Dictionary<string, TypeWithDocumentation> _types = new Dictionary<string, TypeWithDocumentation>();

        /// <summary>
        /// Parsed documentation files by full path. Several types from the same assembly share one
        /// XmlDocument.
        /// </summary>
        private static readonly Dictionary<string, System.Xml.XmlDocument> _documentationFilesCache = new Dictionary<string, System.Xml.XmlDocument>();

        /// <summary>
        /// Finished comment strings by the key from GetCacheKey. Null results are cached as well.
        /// </summary>
        private static readonly Dictionary<string, string> _commentsCache = new Dictionary<string, string>();

        /// <summary>
        /// Extra assemblies to search when normal type resolution fails. Built on first use.
        /// </summary>
        private static System.Reflection.Assembly[] _assemblyHints;

        internal ExistingDocumentationManager(DocumentationProducer documentationProducer)
        {
        }

        /// <summary>
        /// The two assemblies that hold IBindingList and INotifyCollectionChanged are searched
        /// explicitly by GetType below.
        /// </summary>
        private static IEnumerable<System.Reflection.Assembly> AssemblyHints
        {
            get
            {
                if (_assemblyHints == null)
                {
                    _assemblyHints = new[] { 
                        System.Reflection.Assembly.GetAssembly(typeof(System.ComponentModel.IBindingList)), 
                        System.Reflection.Assembly.GetAssembly(typeof(System.Collections.Specialized.INotifyCollectionChanged))
                    };
                }
                return _assemblyHints;
            }
        }

        /// <summary>
        /// Resolves the reference first so that _types holds an entry for it. It then reports
        /// whether that entry is a resolved type; a resolved type whose documentation file is
        /// missing still counts.
        /// </summary>
        private static bool IsTypeWithDocumentation(CodeTypeReference reference)
        {
            // Called only for its side effect of filling _types. The returned dictionary is
            // discarded.
            GetTypesWithDocumentation(new[] { reference });
            string referenceId = CodeDomUtilities.GetTypeName(reference, GalreTo.Model.Code.LanguageCode.CSharp);
            TypeWithDocumentation typeWithDocumentation;
            if (!_types.TryGetValue(referenceId, out typeWithDocumentation))
            {
                return false;
            }
            return typeWithDocumentation != null;
        }

        /// <summary>
        /// Builds a map from every relevant Type to its documentation document, possibly null. The
        /// map holds each resolved reference plus, through a breadth-first walk, all of their base
        /// classes and interfaces, and always System.Object. Repeated types simply overwrite the
        /// same key.
        /// </summary>
        private static Dictionary<Type, System.Xml.XmlDocument> GetTypesWithDocumentation(IEnumerable<CodeTypeReference> references)
        {
            Dictionary<Type, System.Xml.XmlDocument> dictionary = new Dictionary<Type, System.Xml.XmlDocument>();
            if (references != null)
            {
                foreach (CodeTypeReference reference in references)
                {
                    string referenceId = CodeDomUtilities.GetTypeName(reference, GalreTo.Model.Code.LanguageCode.CSharp);
                    TypeWithDocumentation typeWithDocumentation;
                    // The C# name is turned into a CLR full name without assembly details before
                    // resolving. Failures are remembered as null.
                    if (!_types.TryGetValue(referenceId, out typeWithDocumentation))
                    {
                        var parsedTypeName = GalreTo.Runtime.Utilities.AssemblyUtilities.ParsedType.Parse(referenceId);
                        string referenceClrFullName = parsedTypeName.ToString(GalreTo.Runtime.Utilities.AssemblyUtilities.ParsedType.OutputOptions.NoAssemblyInfo);
                        Type type = GetType(referenceClrFullName);
                        if (type == null)
                        {
                            // An unresolvable reference contributes nothing, and later calls skip
                            // it through the null entry.
                            _types[referenceId] = null;
                            continue;
                        }
                        typeWithDocumentation = TypeWithDocumentation.FromType(type);
                        _types[referenceId] = typeWithDocumentation;
                    }
                    else
                    {
                        // A previously failed name is skipped.
                        if (typeWithDocumentation == null)
                        {
                            continue;
                        }
                    }
                    dictionary[typeWithDocumentation.Type] = typeWithDocumentation.Documentation;
                }
            }

            // Object is enqueued explicitly, so it is present even when no reference resolved and
            // the loop then only visits object.
            Queue<Type> queue = new Queue<Type>(dictionary.Keys);
            queue.Enqueue(typeof(object));
            while (queue.Count > 0)
            {
                Type type = queue.Dequeue();
                // Object's base is not followed. Every other type climbs its base chain, and its
                // full interface set is enqueued as well.
                if ((type != typeof(object)) && (type.BaseType != null))
                {
                    queue.Enqueue(type.BaseType);
                }
                foreach (Type type2 in type.GetInterfaces())
                {
                    if (type2 != null)
                    {
                        queue.Enqueue(type2);
                    }
                }
                // Uses the per-Type cache, so revisiting a type does not reload its file.
                dictionary[type] = TypeWithDocumentation.FromType(type).Documentation;
            }
            return dictionary;
        }

        /// <summary>
        /// Public lookup with memoization. Each distinct member and resolved-reference combination
        /// is computed once per process.
        /// </summary>
        public string GetComments(IEnumerable<CodeTypeReference> references, CodeTypeMember codeTypeMember)
        {
            // Building the key resolves every reference as a side effect, so the uncached lookup
            // below finds the types already in _types.
            var cacheKey = GetCacheKey(references, codeTypeMember);

            string comments;
            if(!_commentsCache.TryGetValue(cacheKey, out comments))
            {
                comments = NoCacheGetComments(references, codeTypeMember);
                // The preceding TryGetValue keeps this Add from meeting an existing key.
                _commentsCache.Add(cacheKey, comments);
            }
            return comments;
        }

        /// <summary>
        /// Key is the member's display name followed by "|" plus the C# name of each reference that
        /// resolves to a Type. Unresolvable references are left out, so two reference lists that
        /// differ only in those share a key.
        /// </summary>
        private static string GetCacheKey(IEnumerable<CodeTypeReference> references, CodeTypeMember codeTypeMember)
        {
            System.Text.StringBuilder key = new System.Text.StringBuilder();
            key.Append(CodeDomUtilities.GetDisplayName(codeTypeMember));
            foreach (CodeTypeReference reference in references)
            {
                if (IsTypeWithDocumentation(reference))
                {
                    key.Append('|');
                    key.Append(CodeDomUtilities.GetTypeName(reference, GalreTo.Model.Code.LanguageCode.CSharp));
                }
            }
            return key.ToString();
        }

        /// <summary>
        /// Dispatches on the member kind. Only methods, properties and events are handled.
        /// </summary>
        private static string NoCacheGetComments(IEnumerable<CodeTypeReference> references, CodeTypeMember codeTypeMember)
        {
            CodeMemberMethod codeMemberMethod = codeTypeMember as CodeMemberMethod;
            if (codeMemberMethod != null)
            {
                return NoCacheGetComments(references, codeMemberMethod);
            }
            CodeMemberProperty codeMemberProperty = codeTypeMember as CodeMemberProperty;
            if (codeMemberProperty != null)
            {
                return NoCacheGetComments(references, codeMemberProperty);
            }
            CodeMemberEvent codeMemberEvent = codeTypeMember as CodeMemberEvent;
            if (codeMemberEvent != null)
            {
                return NoCacheGetComments(references, codeMemberEvent);
            }
            // Any other member kind throws. EntityType calls this only after checking IsMethod,
            // IsProperty or IsEvent.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Scans each documented class or interface for a public method with the same name and
        /// matching parameter types. It builds the method's documentation ID, for example
        /// "M:System.Collections.Generic.IComparer`1.Compare(`0,`0)", and returns the first
        /// matching member node's inner XML. If no entry matches, null is returned.
        /// </summary>
        private static string NoCacheGetComments(IEnumerable<CodeTypeReference> references, CodeMemberMethod method)
        {
            Dictionary<Type, System.Xml.XmlDocument> typesWithDocumentation = GetTypesWithDocumentation(references);
            foreach (KeyValuePair<Type, System.Xml.XmlDocument> keyValuePair in typesWithDocumentation)
            {
                if (keyValuePair.Value != null)
                {
                    // Value types and enums are skipped, and so are types without a loaded
                    // documentation file.
                    if (keyValuePair.Key.IsInterface || keyValuePair.Key.IsClass)
                    {
                        foreach (System.Reflection.MethodInfo methodInfo in keyValuePair.Key.GetMethods())
                        {
                            if (methodInfo.Name == method.Name)
                            {
                                var parameters = methodInfo.GetParameters();
                                // Overloads are told apart by comparing each reflected parameter
                                // type with the CodeDom parameter type.
                                if (MatchingParameters(parameters, method.Parameters))
                                {
                                    System.Text.StringBuilder parameterNames = new System.Text.StringBuilder();
                                    // Documentation IDs name the open generic definition, so a
                                    // constructed owner such as IComparer<int> is written as
                                    // IComparer`1.
                                    Type ownerType = keyValuePair.Key.IsGenericType ? keyValuePair.Key.GetGenericTypeDefinition() : keyValuePair.Key;
                                    BuildTypeName(ownerType, ownerType, parameterNames);
                                    parameterNames.Append('.');
                                    
                                    parameterNames.Append(methodInfo.Name);
                                    if (parameters.Length > 0)
                                    {
                                        parameterNames.Append('(');
                                        for (int j = 0; j < parameters.Length; j++)
                                        {
                                            if (j != 0)
                                            {
                                                parameterNames.Append(',');
                                            }

                                            // Parameter types are written relative to the owner
                                            // type, so its generic parameters become `0, `1 and so
                                            // on.
                                            BuildTypeName(keyValuePair.Key, parameters[j].ParameterType, parameterNames);
                                        }
                                        parameterNames.Append(')');
                                    }
                                    // Parameterless methods have no parentheses in the ID, for
                                    // example "M:System.IDisposable.Dispose".
                                    string xpath = "/doc/members/member[@name='M:" + parameterNames + "']";
                                    System.Xml.XmlNode xmlNode = keyValuePair.Value.SelectSingleNode(xpath);
                                    if (xmlNode != null)
                                    {
                                        System.Xml.XmlNodeList childNodes = xmlNode.SelectNodes("param[@name]");
                                        // The node is used only when it documents every parameter
                                        // by name, one per reflected parameter and one per
                                        // generated parameter.
                                        if (childNodes != null && childNodes.Count == parameters.Length)
                                        {
                                            if (method.Parameters.Count == childNodes.Count)
                                            {
                                                for (int index = 0; index < parameters.Length; index++)
                                                {
                                                    // Renames the param elements in place to the
                                                    // generated parameter names, for example obj to
                                                    // other. This edits the cached XmlDocument shared by
                                                    // later lookups and relies on the param elements
                                                    // being in signature order.
                                                    XmlUtilities.SetAttribute(childNodes[index], "name", method.Parameters[index].Name);
                                                }
                                                return xmlNode.InnerXml;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Null or empty reflection parameters match only a null or empty CodeDom list. Otherwise
        /// the counts must be equal and every type must match position by position.
        /// </summary>
        private static bool MatchingParameters(System.Reflection.ParameterInfo[] parameters, CodeParameterDeclarationExpressionCollection codeParameters)
        {
            if(parameters == null)
            {
                // This also covers a null CodeDom collection, which the count comparison further
                // down would not handle.
                return (codeParameters == null || codeParameters.Count == 0);
            }
            if (parameters.Length == 0)
            {
                return (codeParameters == null || codeParameters.Count == 0);
            }
            if (parameters.Length != codeParameters.Count)
            {
                return false;
            }

            for (int i = 0; i < parameters.Length; i++)
            {
                if (!CodeDomUtilities.IsSame(parameters[i].ParameterType, codeParameters[i].Type))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Same search as for methods but for properties, with the "P:" prefix. Indexer parameters
        /// are written in parentheses, for example "P:System.Collections.IList.Item(System.Int32)".
        /// Param names are not rewritten here.
        /// </summary>
        private static string NoCacheGetComments(IEnumerable<CodeTypeReference> references, CodeMemberProperty property)
        {
            Dictionary<Type, System.Xml.XmlDocument> typesWithDocumentation = GetTypesWithDocumentation(references);
            foreach (KeyValuePair<Type, System.Xml.XmlDocument> keyValuePair in typesWithDocumentation)
            {
                if (keyValuePair.Value != null)
                {
                    if (keyValuePair.Key.IsInterface || keyValuePair.Key.IsClass)
                    {
                        // Looks up by name only; indexer overloads are then filtered by index
                        // parameter types.
                        var propertyInfo = keyValuePair.Key.GetProperty(property.Name);
                        if (propertyInfo != null)
                        {
                            var parameters = propertyInfo.GetIndexParameters();
                            if (MatchingParameters(parameters, property.Parameters))
                            {
                                System.Text.StringBuilder parameterNames = new System.Text.StringBuilder();
                                Type propertyType = keyValuePair.Key;
                                if (propertyType.IsGenericType)
                                {
                                    propertyType = propertyType.GetGenericTypeDefinition();
                                }
                                // The owner type is passed as both arguments, so a generic
                                // definition prints as Name`N.
                                BuildTypeName(propertyType, propertyType, parameterNames);

                                parameterNames.Append('.');
                                parameterNames.Append(propertyInfo.Name);
                                if (parameters.Length != 0)
                                {
                                    parameterNames.Append('(');
                                    for (int j = 0; j < parameters.Length; j++)
                                    {
                                        if (j != 0)
                                        {
                                            parameterNames.Append(',');
                                        }

                                        BuildTypeName(keyValuePair.Key, parameters[j].ParameterType, parameterNames);
                                    }
                                    parameterNames.Append(')');
                                }
                                // No parameter-count check applies to properties: any node with
                                // this ID is accepted.
                                string xpath = "/doc/members/member[@name='P:" + parameterNames + "']";
                                System.Xml.XmlNode xmlNode = keyValuePair.Value.SelectSingleNode(xpath);
                                if (xmlNode != null)
                                {
                                    return xmlNode.InnerXml;
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Events are matched by name and delegate type. The ID omits parameters, for example
        /// "E:System.ComponentModel.INotifyPropertyChanged.PropertyChanged".
        /// </summary>
        private static string NoCacheGetComments(IEnumerable<CodeTypeReference> references, CodeMemberEvent evt)
        {
            Dictionary<Type, System.Xml.XmlDocument> typesWithDocumentation = GetTypesWithDocumentation(references);
            foreach (KeyValuePair<Type, System.Xml.XmlDocument> keyValuePair in typesWithDocumentation)
            {
                if (keyValuePair.Value != null)
                {
                    if (keyValuePair.Key.IsInterface || keyValuePair.Key.IsClass)
                    {
                        var eventInfo = keyValuePair.Key.GetEvent(evt.Name);
                        // A same-named event with a different handler type is ignored.
                        if (eventInfo != null && CodeDomUtilities.IsSame(eventInfo.EventHandlerType, evt.Type))
                        {
                            // Type.Name keeps the backtick arity of generic types, for example
                            // "IObserver`1", which is the form documentation IDs use.
                            string referenceClrFullName = keyValuePair.Key.Namespace + "." + keyValuePair.Key.Name;
                            string xpath = "/doc/members/member[@name='E:" + referenceClrFullName + '.' + eventInfo.Name + "']";
                            System.Xml.XmlNode xmlNode = keyValuePair.Value.SelectSingleNode(xpath);
                            if (xmlNode != null)
                            {
                                return xmlNode.InnerXml;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Appends a type in documentation ID syntax. Type-level generic parameters become `N,
        /// method-level ones ``N, arrays become T[] or T[,], open definitions Name`N, and
        /// constructed generics Name{Arg1,Arg2}. For example, Dictionary&lt;string,int&gt; becomes
        /// "System.Collections.Generic.Dictionary{System.String,System.Int32}".
        /// </summary>
        private static void BuildTypeName(Type baseType, Type parameterType, System.Text.StringBuilder parameterNames)
        {
            if (parameterType.IsGenericParameter)
            {
                parameterNames.Append('`');
                // A generic parameter with a declaring method belongs to the method and takes the
                // double backtick, for example ``0.
                if (parameterType.DeclaringMethod != null)
                {
                    parameterNames.Append('`');
                    AddGenericIndex(baseType, parameterType, parameterNames);
                }
                else
                {
                    AddGenericIndex(baseType, parameterType, parameterNames);
                }
            }
            else
            {
                // Arrays print the element type first and then the rank. For example, int[,] has
                // rank 2, the loop adds one comma, and the output is "System.Int32[,]".
                if (parameterType.IsArray)
                {
                    BuildTypeName(baseType, parameterType.GetElementType(), parameterNames);
                    parameterNames.Append('[');
                    for (int i = 1; i < parameterType.GetArrayRank(); i++)
                    {
                        parameterNames.Append(',');
                    }
                    parameterNames.Append(']');
                }
                else
                {
                    parameterNames.Append(parameterType.Namespace);
                    parameterNames.Append('.');
                    string name = parameterType.Name;
                    // Strips the arity suffix from the reflection name, so List`1 becomes List.
                    // The test is strictly greater than zero, so a name that starts with a
                    // backtick is left whole.
                    int tickIndex = name.IndexOf('`');
                    if (tickIndex > 0)
                    {
                        name = name.Substring(0, tickIndex);
                    }
                    parameterNames.Append(name);
                    // Open types, such as the owner's generic definition, keep the arity form. For
                    // List<T> the argument count 1 gives "List`1".
                    if (parameterType.ContainsGenericParameters)
                    {
                        parameterNames.Append('`');
                        parameterNames.Append(parameterType.GetGenericArguments().Length.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        // Closed generic types list their arguments recursively in braces.
                        // Non-generic types have no arguments and stop after the name.
                        Type[] parameters = parameterType.GetGenericArguments();
                        if (parameters.Length != 0)
                        {
                            parameterNames.Append('{');
                            // Generic arguments are separated by commas inside the braces.
                            for (int i = 0; i < parameters.Length; i++)
                            {
                                if (i != 0)
                                {
                                    parameterNames.Append(',');
                                }
                                BuildTypeName(baseType, parameters[i], parameterNames);
                            }
                            parameterNames.Append('}');
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Position of the generic parameter within the owner's own generic arguments. When it is
        /// not found there, which is the case for method-level parameters, the parameter's declared
        /// position is used. For example, TValue in Dictionary&lt;TKey,TValue&gt; gives 1.
        /// </summary>
        private static int GetGenericIndex(Type baseType, Type parameterType)
        {
            int index = parameterType.GenericParameterPosition;
            for (int i = 0; i < baseType.GetGenericArguments().Length; i++)
            {
                if (baseType.GetGenericArguments()[i] == parameterType)
                {
                    return i;
                }
            }
            return index;
        }

        private static void AddGenericIndex(Type baseType, Type parameterType, System.Text.StringBuilder parameterNames)
        {
            int genericIndex = GetGenericIndex(baseType, parameterType);
            parameterNames.Append(genericIndex.ToString());
        }

        /// <summary>
        /// Probes for the documentation file in order: the .xml beside the assembly's code base,
        /// then, for GAC assemblies only, the runtime directory and the folders registered under
        /// the AssemblyFolders registry key. Null means no file was found.
        /// </summary>
        private static string GetXmlDocumentationFilePath(Type type)
        {
            // CodeBase is a URI, so LocalPath turns it back into a file system path before the
            // extension is swapped to .xml.
            Uri assemblyLocation = new Uri(type.Assembly.CodeBase);
            string localPath = System.IO.Path.ChangeExtension(assemblyLocation.LocalPath, ".xml");

            if (System.IO.File.Exists(localPath))
            {
                return localPath;
            }
            // Non-GAC assemblies get no further probing beyond the file next to them.
            if (type.Assembly.GlobalAssemblyCache)
            {
                // GAC assemblies usually ship their XML files in the runtime directory rather than
                // beside the GAC copy, so only the file name is reused there.
                string gacPath = System.IO.Path.Combine(System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory(), System.IO.Path.GetFileName(localPath));
                if (System.IO.File.Exists(gacPath))
                {
                    return gacPath;
                }
                // A missing key ends the search with null.
                using (Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\.NETFramework\AssemblyFolders"))
                {
                    if (registryKey == null)
                    {
                        return null;
                    }
                    string[] subKeyNames = registryKey.GetSubKeyNames();
                    foreach (string subKeyName in subKeyNames)
                    {
                        Microsoft.Win32.RegistryKey subKey = registryKey.OpenSubKey(subKeyName);
                        try
                        {
                            // Each subkey is tried first with its default value (null value name)
                            // and then with the "All Assemblies In" value. The first folder that
                            // contains the file wins.
                            gacPath = CheckPath(localPath, subKey, null);
                            if (!string.IsNullOrEmpty(gacPath))
                            {
                                return gacPath;
                            }

                            gacPath = CheckPath(localPath, subKey, "All Assemblies In");
                            if (!string.IsNullOrEmpty(gacPath))
                            {
                                return gacPath;
                            }
                        }
                        finally
                        {
                            // Each subkey is disposed even when a match returns early from inside
                            // the loop.
                            if (subKey != null)
                            {
                                subKey.Dispose();
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Accepts only string registry values that hold rooted paths longer than three characters.
        /// It then returns that folder combined with the documentation file name, if the file
        /// exists there.
        /// </summary>
        private static string CheckPath(string localPath, Microsoft.Win32.RegistryKey subKey, string valueName)
        {
            if (subKey.GetValue(valueName) != null && subKey.GetValueKind(valueName) == Microsoft.Win32.RegistryValueKind.String)
            {

                string valueData = (string)subKey.GetValue(valueName);
                if (!string.IsNullOrEmpty(valueData) && valueData.Length > 3 && System.IO.Path.IsPathRooted(valueData))
                {
                    string localPath2 = System.IO.Path.Combine(valueData, System.IO.Path.GetFileName(localPath));

                    if (System.IO.File.Exists(localPath2))
                    {
                        return localPath2;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Tries three resolvers in order: the ASP.NET build manager, AssemblyUtilities' general
        /// lookup, and then each hint assembly. None of them throws on failure, so an unknown name
        /// ends as null.
        /// </summary>
        private static Type GetType(string typeClrName)
        {
            Type type = System.Web.Compilation.BuildManager.GetType(typeClrName, false);
            if (type == null)
            {
                type = AssemblyUtilities.GetType(typeClrName, false);
                if (type == null)
                {
                    // Stops at the first hint assembly that knows the type.
                    foreach (System.Reflection.Assembly assemblyHint in AssemblyHints)
                    {
                        type = AssemblyUtilities.GetType(typeClrName, false, assemblyHint);
                        if (type != null)
                        {
                            break;
                        }
                    }
                }
            }
            return type;
        }

        /// <summary>
        /// Searches the declaration's base types and interfaces. The comments cache is shared with
        /// the explicit-reference overload.
        /// </summary>
        public string GetComments(CodeTypeDeclaration codeTypeDeclaration, CodeTypeMember codeTypeMember)
        {
            return GetComments(ConvertUtilities.ToEnumerable<CodeTypeReference>(codeTypeDeclaration.BaseTypes), codeTypeMember);
        }

        /// <summary>
        /// Loads and caches each documentation file once per path. A failing load throws and
        /// nothing is cached for that path.
        /// </summary>
        private static System.Xml.XmlDocument GetDocumentationDocument(string xmlDocumentationFilePath)
        {
            System.Xml.XmlDocument xmlDocument;
            if(!_documentationFilesCache.TryGetValue(xmlDocumentationFilePath, out xmlDocument))
            {
                xmlDocument = new System.Xml.XmlDocument();
                // Clearing the resolver stops the load from fetching external resources such as
                // DTDs or entities referenced by the file.
                xmlDocument.XmlResolver = null;
                xmlDocument.Load(xmlDocumentationFilePath);
                _documentationFilesCache.Add(xmlDocumentationFilePath, xmlDocument);
            }
            return xmlDocument;
        }
    }
}
