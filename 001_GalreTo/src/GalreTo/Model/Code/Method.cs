/*
 * Models one data-access method of an entity, backed by an XML element. The internal constructor
 * reads the element's attributes and child elements into bodies, rules, settings, forms and
 * parameters. It parses each body's query text into a statement node that fixes the method type,
 * infers the parameters and gets ambient where clauses appended. Most properties read and write
 * attributes on the element directly, while a few derived values (name, method type, return type,
 * sort order, maximum count, check level, relation) are cached in fields that setters refresh. The
 * signature key, built from the name and parameter types, is the node key, the basis of the
 * permanent id, and the lookup key for base methods. The write overrides choose whether a body is
 * saved as an attribute, as CDATA or as a child node.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Design;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Xml;
using GalreTo.Runtime;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Naming;
using GalreTo.Model.Design;
using GalreTo.Model.Persistence;
using GalreTo.Model.Common.Design;
using GalreTo.Model.UI;

namespace GalreTo.Model.Code
{
    /// <summary>
    /// Represent a parameterized set of data operations.
    /// </summary>
    [Editor(typeof(MethodComponentEditor), typeof(ComponentEditor))]
    [DebuggerDisplay("{DisplayName}")]
	public sealed class Method : KeyNode<string>, IBodyCollectionNode, IDynamicDefaultValueProvider, IDisplayNamedObject, IEditableNamedObject, INamedObject, IComparable<Method>, IMessageValue, IRuleCollectionNode, IComparable, IFormCollectionNode
	{
		#region Variables

        /// <summary>
        /// Represents an unspecified max row count for an entity set.
        /// </summary>
        public const long UnspecifiedMaxCount = long.MaxValue;

        /// <summary>
        /// Sentinel one below UnspecifiedMaxCount. While the maxCount field holds it, the MaxCount
        /// getter parses the stored attribute, so a parsed long.MaxValue result cannot be mistaken
        /// for a value not yet read.
        /// </summary>
        internal const long NotSpecifiedMaxCount = long.MaxValue - 1;

        /// <summary>
        /// Element name returned by the ElementName override, so saved method nodes are written
        /// under this name unless WriteStartElement picks a snippet element name.
        /// </summary>
        internal const string MethodElementName = "method";
        internal const string SetSnippetMethodTypeName = "setSnippet";
        internal const string SnippetMethodTypeName = "snippet";

        /// <summary>
        /// Represents the default Load method name.
        /// </summary>
        public const string DefaultLoadMethodName = "Load";

        /// <summary>
        /// Represents the default LoadAll method name.
        /// </summary>
        public const string DefaultLoadAllMethodName = "LoadAll";

        /// <summary>
        /// Represents the default SearchAll method name.
        /// </summary>
        public const string DefaultSearchAllMethodName = "SearchAll";

        /// <summary>
        /// Represents the standard Save method name.
        /// </summary>
        public const string SaveMethodName = "Save";

        /// <summary>
        /// Represents the standard SaveAll method name.
        /// </summary>
        public const string SaveAllMethodName = "SaveAll";

        /// <summary>
        /// Represents the standard SaveByRef method name.
        /// </summary>
        public const string SaveByRefMethodName = "SaveByRef";

        /// <summary>
        /// Represents the standard Delete method name.
        /// </summary>
        public const string DeleteMethodName = "Delete";

        /// <summary>
        /// Represents the standard DeleteByKey method name.
        /// </summary>
        public const string DeleteByKeyMethodName = "DeleteByKey";

        /// <summary>
        /// Created in both constructors and filled by AddForm, but the Forms getter returns a new
        /// empty collection instead of this one while the method is detached.
        /// </summary>
        private readonly FormCollection forms;
        /// <summary>
        /// Cache for DefaultForm. Once it is set, CreateDefaultForm turns false, so the cached form
        /// is returned without searching again.
        /// </summary>
        private Form defaultForm;
        /// <summary>
        /// Cache for BaseMethod. It stays null after a failed search, so a method with no base
        /// repeats the ascendant search on every read.
        /// </summary>
        private Method baseMethod;
        /// <summary>
        /// Cache for Relation. The RelationIndex and RelationPropertyName setters clear it so the
        /// next read resolves it again from the new attributes.
        /// </summary>
        private Relation relation;
        /// <summary>
        /// Case-insensitive, culture-aware table from each well-known method name to a negative
        /// number. The static constructor fills it, and EnsureWellKnownMethods uses each number as
        /// the sort-order index of the method it creates.
        /// </summary>
        internal static Hashtable wellKnownNames;
        /// <summary>
        /// Cached method name. The Name getter reads the element attribute while this is null, and
        /// the public constructor seeds it with Node.UndefinedName so a detached instance never
        /// reads an element.
        /// </summary>
        internal string name;
        /// <summary>
        /// Position given by the parent at construction. SortOrder falls back to it when no
        /// sort-order attribute is stored, and the dynamic default provider reports it.
        /// </summary>
        private readonly int index;
        /// <summary>
        /// Cached result of EnsureReturnType. While it is non-null, the computation is skipped, and
        /// the ReturnTypeName setter clears it to force a recompute on the next read.
        /// </summary>
        private string returnTypeName;
        private BaseType returnProjectType;
        /// <summary>
        /// Parameter counter, shared with GetNextIndex, AddAutoParameters, InferParameters and
        /// AddParameter. Each child kind has its own counter, so the first parameter and the first
        /// rule both get index 0.
        /// </summary>
        internal int parameterIndex;
        /// <summary>
        /// Body counter, advanced by GetNextIndex and HandleBodyElement.
        /// </summary>
        internal int bodyIndex;
        private int settingIndex;
        private int ruleIndex;
        private int otherIndex;
        private int formIndex;
        /// <summary>
        /// Method type as decided so far. Zero means undecided, and ParseBody claims a type from
        /// the first parsed statement while refusing a different kind later. The MethodType getter
        /// fills it from the element when it is still zero.
        /// </summary>
        private MethodType methodType;
        /// <summary>
        /// Cache for RuleClrTypeName. It is filled only when the method type field is Rule, or by
        /// the setter.
        /// </summary>
        private string ruleClrTypeName;
        /// <summary>
        /// Set once parameters have been built from a parsed body. Every later body is then checked
        /// against them by CheckParameters instead of adding new ones.
        /// </summary>
        private bool parametersInferred;
        private Entity entity;
        private MethodParameterCollection parameters;
        private BodyCollection bodies;
        private RuleCollection rules;
        private SettingCollection settings;
        private bool isSystemDefined;
        private ProcedureCollection procedures;
        /// <summary>
        /// Set only by ParseMaxCount, so it reflects the stored attribute only after MaxCount has
        /// parsed it.
        /// </summary>
        private bool isMaxCountPercentage;

        static Method()
        {
            // The comparer makes well-known name lookups ignore case under the current culture, so
            // IsWellKnownName and EnsureWellKnownMethods match names regardless of letter case.
            Method.wellKnownNames = new Hashtable(StringComparer.CurrentCultureIgnoreCase);

            // Post-decrement hands out -1 to the first name, -2 to the second, and so on down to
            // -23 for the 23rd and last entry. Hashtable.Add throws on a duplicate key, so the
            // listed names must differ even when case is ignored.
            int i = -1;
            Method.wellKnownNames.Add(Str(3276), i--);
            Method.wellKnownNames.Add(Str(2553), i--);
            Method.wellKnownNames.Add(Str(721), i--);
            Method.wellKnownNames.Add(Str(2491), i--);
            Method.wellKnownNames.Add(Str(1536), i--);
            Method.wellKnownNames.Add(Str(1764), i--);
            Method.wellKnownNames.Add(Str(247), i--);
            Method.wellKnownNames.Add(Str(1430), i--);
            Method.wellKnownNames.Add(Str(1087), i--);
            Method.wellKnownNames.Add(Str(293), i--);
            Method.wellKnownNames.Add(Str(2167), i--);
            Method.wellKnownNames.Add(Str(1441), i--);
            Method.wellKnownNames.Add(Str(602), i--);
            Method.wellKnownNames.Add(Str(1698), i--);
            Method.wellKnownNames.Add(Str(13), i--);
            Method.wellKnownNames.Add(Str(526), i--);
            Method.wellKnownNames.Add(Str(1871), i--);
            Method.wellKnownNames.Add(Str(507), i--);
            Method.wellKnownNames.Add(Str(2069), i--);
            Method.wellKnownNames.Add(Str(9), i--);
            Method.wellKnownNames.Add(Str(1551), i--);
            Method.wellKnownNames.Add(Str(37), i--);
            Method.wellKnownNames.Add(Str(759), i--);
        }

        /// <summary>
        /// Parsed statement per body language, matched without regard to case. AddBody allows only
        /// one entry per language, and GetBodyNode reads from here rather than reparsing.
        /// </summary>
        private readonly Dictionary<string, BodyNode> bodyNodes = new Dictionary<string, BodyNode>(StringComparer.CurrentCultureIgnoreCase);
        /// <summary>
        /// Starts at the value from Val&lt;int&gt;(806), which the CheckLevel getter treats as not
        /// yet read. The first read then resolves it from the attribute or the project default.
        /// </summary>
        private CheckLevel checkLevel = (CheckLevel)Val<int>(806);
        /// <summary>
        /// Starts at the value from Val&lt;long&gt;(2721). The MaxCount setter restores this same
        /// value after writing the attribute.
        /// </summary>
        private long maxCount = Val<long>(2721);
        /// <summary>
        /// -1 marks SortOrder as not yet read. A value of -1 that comes from the attribute or from
        /// the index is simply read again on each access.
        /// </summary>
        private int sortOrder = -1;
        /// <summary>
        /// Default database type, also restored by EnsureReturnType when the return type is the
        /// entity or its set.
        /// </summary>
        private System.Data.DbType returnDbType = (System.Data.DbType)Val<int>(2314);

        internal Method(Entity entity, int index, XmlElement element)
            : base(entity, index, element)
		{
			// The entity is assigned before Initialize runs, because ParseBody, InferParameters
			// and CreateAmbientWhere all go through this.Entity.
			this.Entity = entity;
			this.index = index;
            // All child collections must exist before Initialize, since it adds bodies, settings,
            // rules, forms and parameters into them while reading the element.
            this.Bodies = new BodyCollection(this);
            this.Procedures = new ProcedureCollection();
            this.Parameters = new MethodParameterCollection(this);
            this.Settings = new SettingCollection(this);
            this.Rules = new RuleCollection(this);
            this.forms = new FormCollection(this);
            // Initialize runs last: it parses the element and depends on every field and
            // collection assigned above.
            this.Initialize();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Method"/> class.
        /// </summary>
        public Method()
        {
            // Builds a detached method with empty collections and no element parsing. Giving the
            // name field a value keeps the Name getter from reading an element.
            this.name = Node.UndefinedName;
			this.Bodies = new BodyCollection(this);
            this.Procedures = new ProcedureCollection();
            this.Parameters = new MethodParameterCollection(this);
            this.Settings = new SettingCollection(this);
            this.Rules = new RuleCollection(this);
            this.forms = new FormCollection(this);
        }

        /// <summary>
        /// Returns the string stored under the given numeric id, fetched through
        /// SytaRa.License.Handler for the executing assembly. Names, attribute keys and message
        /// formats in this class are looked up this way.
        /// </summary>
        private static string Str(int id)
        {
            return SytaRa.License.Handler.GetValue<string>(id, Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// Typed variant of Str, returning the value stored under the id as T. It supplies numeric
        /// constants such as node types, method types and default counts.
        /// </summary>
        private static T Val<T>(int id)
        {
            return SytaRa.License.Handler.GetValue<T>(id, Assembly.GetExecutingAssembly());
        }

        #endregion Variables

        #region Keys

        public override string Key
        {
            get
            {
                // Using the signature key rather than the name lets two overloads with the same
                // name but different parameter types sit side by side in the entity's keyed method
                // collection.
                return this.SignatureKey;
            }
        }

        #endregion Keys

        #region Node overrides

        /// <summary>
        /// Event trigerred when the parent node is about to add the specified child node. Methods must override this event to manage their child nodes.
        /// </summary>
        /// <param name="child">The child node that is about to be added.</param>
        /// <returns>True if the specified child was accepted as a child node; otherwise, false.</returns>
        protected internal override bool AddingChildNode(Node child)
        {
            // Routes a new child by runtime type into its typed collection and reports true once
            // it has been placed there. Any kind not listed falls through to the base node.
            Body body = child as Body;
            if (body != null)
            {
                this.Bodies.Add(body);
                return true;
            }
            Rule rule = child as Rule;
            if (rule != null)
            {
                this.Rules.Add(rule);
                return true;
            }
            Setting setting = child as Setting;
            if (setting != null)
            {
                this.Settings.Add(setting);
                return true;
            }
            Form form = child as Form;
            if (form != null)
            {
                this.Forms.Add(form);
                return true;
            }
            MethodParameter parameter = child as MethodParameter;
            if (parameter != null)
            {
                this.Parameters.Add(parameter);
                return true;
            }
            return base.AddingChildNode(child);
        }

        /// <summary>
        /// Event trigerred when the specified child node is about to be removed. Methods must override this event to manage their child nodes.
        /// </summary>
        /// <param name="child">The child node that is about to be removed.</param>
        /// <returns>True if the specified child accepted to be removed from this node child node collection; otherwise, false.</returns>
        protected internal override bool RemovingChildNode(Node child)
		{
			// Mirror of AddingChildNode. Only rule removal reports the result of the collection's
			// Remove, while bodies, settings, forms and parameters report true once Remove is
			// called.
			Body body = child as Body;
			if (body != null)
			{
				this.Bodies.Remove(body);
				return true;
			}
            Rule rule = child as Rule;
            if (rule != null)
            {
                return this.Rules.Remove(rule);
            }
            Setting setting = child as Setting;
			if (setting != null)
			{
				this.Settings.Remove(setting);
				return true;
			}
            Form form = child as Form;
            if (form != null)
            {
                this.Forms.Remove(form);
                return true;
            }
            MethodParameter parameter = child as MethodParameter;
            if (parameter != null)
            {
                this.Parameters.Remove(parameter);
                return true;
            }
			return base.RemovingChildNode(child);
		}

        internal override int GetNextIndex(Node child)
        {
            // Each kind has its own counter, and post-increment returns the current value. For
            // example, after two parameters have been numbered, a third parameter gets 2 while a
            // first form still gets 0.
            if (child is MethodParameter)
                return this.parameterIndex++;
            if (child is Rule)
                return this.ruleIndex++;
            if (child is Body)
                return this.bodyIndex++;
            if (child is Form)
                return this.formIndex++;
            if (child is Setting)
                return this.settingIndex++;
            return this.otherIndex++;
        }

        protected internal override void EnsureChildNodes()
        {
            // Base child nodes come first, then the typed collections in a fixed order:
            // parameters, rules, bodies, forms and settings.
            base.EnsureChildNodes();

            this.ChildNodes.EnsureChildNodes(Parameters);
            this.ChildNodes.EnsureChildNodes(Rules);
            this.ChildNodes.EnsureChildNodes(Bodies);
            this.ChildNodes.EnsureChildNodes(Forms);
            this.ChildNodes.EnsureChildNodes(Settings);
        }

        #endregion Node overrides

        #region Helpers

        internal static void EnsureWellKnownMethods(Entity entity)
        {
            foreach (DictionaryEntry dictionaryEntry in Method.wellKnownNames)
            {
                string name = (string)dictionaryEntry.Key;
                int sortOrder = (int)dictionaryEntry.Value;

                // Lookup is by name only, so any existing method with that name, whatever its
                // parameters, keeps the default from being added.
                if (entity.Methods.GetMethod(name) == null)
                {
                    Method method = Method.Create(entity, sortOrder, name, null);
                    method.IsAutoGenerated = true;
                    entity.Methods.Add(method);
                }
            }
        }

        /// <summary>
        /// Determines if a method with the specified name is a well known method.
        /// </summary>
        /// <param name="name">The method name to test.</param>
        /// <returns>True if the specifed methode name is a well known method name; otherwise, false.</returns>
        public static bool IsWellKnownName(string name)
        {
            // A null name throws. Other names are looked up case-insensitively in the static
            // table.
            if (name == null)
                throw new ArgumentNullException("name");
            return Method.wellKnownNames.ContainsKey(name);
        }

        /// <summary>
        /// Determines if this method is a well known method.
        /// </summary>
        [Category("Model")]
        public bool IsWellKnown
        {
            get
            {
                // Depends on Name, so a method whose name attribute is missing reports that error
                // here as well.
                return IsWellKnownName(Name);
            }
        }

        public override string ElementName
        {
            get
            {
                return Method.MethodElementName;
            }
        }

        public override string ModelId
        {
            get
            {
                // A negative model index is written as its magnitude after the Str(3205)
                // separator, so index -3 gives Name + Str(3205) + "3". Non-negative indexes use
                // the Str(1737) separator instead.
                if (this.ModelIndex < 0)
                {
                    return this.Name + Str(3205) + (-this.ModelIndex);
                }
                else
                {
                    return this.Name + Str(1737) + this.ModelIndex;
                }
            }
        }

        #endregion Helpers

        /// <summary>
        /// Turns one body into a statement node, or null when the text is empty, parsing fails, or
        /// the statement kind conflicts with the type already claimed. Snippet types skip parsing.
        /// Load, rule, delete, count, save-by-ref and search statements each get their owner set,
        /// claim a method type, infer parameters and, except for rule and save-by-ref, get the
        /// ambient where clause appended.
        /// </summary>
        private static BodyNode ParseBody(Method method, Body body)
        {
            // Empty body text yields null, which AddBody reports as a body that could not be
            // parsed.
            if (string.IsNullOrEmpty(body.Text))
                return null;

            BodyNode node;

            // The type comes from the same attribute the MethodType setter writes. A method
            // declared as a snippet therefore keeps its text unparsed inside a SnippetBodyNode.
            MethodType methodType = XmlUtilities.GetAttribute(method.Element, Str(2749), MethodType.Undefined);
            if (methodType == MethodType.BodySnippet || methodType == MethodType.SetBodySnippet || methodType == MethodType.Snippet || methodType == MethodType.SetSnippet)
                node = new SnippetBodyNode(method, body);
            else
            {
                try
                {
                    node = QueryParser.Parse(method.Entity, body.Text, false);
                }
                catch (Parsing.CodeFluentParserException ex)
                {
                    // Parse errors are reported through Project.Throw with the method name, entity
                    // type and body text. If Throw returns rather than raising, null is returned.
                    Project.Throw(method.Project, new CodeFluentException(method, ModelMessages.Format(Str(891), method.Name, method.Entity.ClrFullTypeName, body.Text), ex));
                    return null;
                }
                StatementNode rawStatement = node as StatementNode;
                if (rawStatement != null)
                {
                    // A raw statement marks its body raw, which the body then carries for later
                    // stages.
                    if (rawStatement.IsRaw)
                        body.IsRaw = true;
                }
                LoadStatement load = node as LoadStatement;
                if (load != null)
                {
                    load.OwnerMethod = method;

                    if (load.IsSingle)
                    {
                        // The first load body decides between Load (single) and SetLoad (set). A
                        // second body of the other form meets a type that is already set and is
                        // reported as a conflict.
                        if (method.methodType == 0 || method.methodType == MethodType.Load)
                            method.methodType = MethodType.Load;
                        else
                        {
                            Project.Throw(method.Project, new CodeFluentException(method, ModelMessages.Format(Str(213), method.Name, method.Entity.ClrFullTypeName)));
                            return null;
                        }
                    }
                    else
                    {
                        if (method.methodType == 0 || method.methodType == MethodType.SetLoad)
                            method.methodType = MethodType.SetLoad;
                        else
                        {
                            Project.Throw(method.Project, new CodeFluentException(method, ModelMessages.Format(Str(213), method.Name, method.Entity.ClrFullTypeName)));
                            return null;
                        }
                    }

                    // Parameters are inferred from the statement's declared parameters before the
                    // ambient clause is added. The ambient parameters come from the entity, not
                    // from the statement's parameter list.
                    method.InferParameters(load, load.Parameters);

                    // Ambient parameters flagged for load are joined into the statement's where
                    // clause with And, using Str(113) as the operator text between them.
                    load.AppendWhere(Method.CreateAmbientWhere(method.Entity, method.Element, MethodParameterOptions.UsedForLoad, Str(113)), ExpressionType.And);
                }
                else
                {
                    RuleStatement rule = node as RuleStatement;
                    if (rule != null)
                    {
                        rule.OwnerMethod = method;

                        if (method.methodType == 0 || method.methodType == MethodType.Rule)
                            method.methodType = MethodType.Rule;
                        else
                        {
                            Project.Throw(method.Project, new CodeFluentException(method, ModelMessages.Format(Str(213), method.Name, method.Entity.ClrFullTypeName)));
                            return null;
                        }

                        method.InferParameters(rule, rule.Parameters);
                    }
                    else
                    {
                        DeleteStatement delete = node as DeleteStatement;
                        if (delete != null)
                        {
                            delete.OwnerMethod = method;

                            if (method.methodType == 0 || method.methodType == MethodType.Delete)
                                method.methodType = MethodType.Delete;
                            else
                            {
                                Project.Throw(method.Project, new CodeFluentException(method, ModelMessages.Format(Str(213), method.Name, method.Entity.ClrFullTypeName)));
                                return null;
                            }

                            method.InferParameters(delete, delete.Parameters);

                            delete.AppendWhere(Method.CreateAmbientWhere(method.Entity, method.Element, MethodParameterOptions.UsedForDelete, Str(113)), ExpressionType.And);
                        }
                        else
                        {
                            CountStatement count = node as CountStatement;
                            if (count != null)
                            {
                                count.OwnerMethod = method;

                                // Count statements claim the method type held in Val<int>(749)
                                // rather than a named enum member. Their ambient filter uses the
                                // Val<int>(1557) mask.
                                if (method.methodType == 0 || (int)method.methodType == Val<int>(749))
                                    method.methodType = (MethodType)Val<int>(749);
                                else
                                {
                                    Project.Throw(method.Project, new CodeFluentException(method, ModelMessages.Format(Str(213), method.Name, method.Entity.ClrFullTypeName)));
                                    return null;
                                }

                                method.InferParameters(count, count.Parameters);

                                count.AppendWhere(Method.CreateAmbientWhere(method.Entity, method.Element, (MethodParameterOptions)Val<int>(1557), Str(113)), ExpressionType.And);
                            }
                            else
                            {
                                SaveByRefStatement saveByRef = node as SaveByRefStatement;
                                if (saveByRef != null)
                                {
                                    saveByRef.OwnerMethod = method;

                                    // Save-by-ref statements claim the type held in
                                    // Val<int>(2626). They get inferred parameters but no ambient
                                    // where clause.
                                    if (method.methodType == 0 || (int)method.methodType == Val<int>(2626))
                                        method.methodType = (MethodType)Val<int>(2626);
                                    else
                                    {
                                        Project.Throw(method.Project, new CodeFluentException(method, ModelMessages.Format(Str(213), method.Name, method.Entity.ClrFullTypeName)));
                                        return null;
                                    }

                                    method.InferParameters(saveByRef, saveByRef.Parameters);
                                }
                                else
                                {
                                    SearchStatement search = node as SearchStatement;
                                    if (search != null)
                                    {
                                        search.OwnerMethod = method;

                                        // Search statements claim the type held in Val<int>(2944),
                                        // and their ambient clause uses the Val<int>(2950) mask.
                                        if (method.methodType == 0 || (int)method.methodType == Val<int>(2944))
                                            method.methodType = (MethodType)Val<int>(2944);
                                        else
                                        {
                                            Project.Throw(method.Project, new CodeFluentException(method, ModelMessages.Format(Str(213), method.Name, method.Entity.ClrFullTypeName)));
                                            return null;
                                        }

                                        method.InferParameters(search, search.Parameters);

                                        search.AppendWhere(Method.CreateAmbientWhere(method.Entity, method.Element, (MethodParameterOptions)Val<int>(2950), Str(113)), ExpressionType.And);
                                    }
                                }
                            }
                        }
                    }
                }

                StatementNode statement = (StatementNode)node;
                if (statement != null)
                {
                    // Every statement receives a back-reference to its body. A statement alias,
                    // when present, becomes the body's table alias.
                    statement.Body = body;

                    if (!string.IsNullOrEmpty(statement.Alias))
                        body.TableAlias = statement.Alias;
                }
            }

            return node;
        }

		#region Constructor

		private void Initialize()
		{
			// A well-known name fixes the method type to the value in Val<int>(1318) before any
			// body is parsed, so ParseBody treats that type as already claimed.
			if (this.IsWellKnown)
				this.methodType = (MethodType)Val<int>(1318);

            // A body given as an element attribute is transformed into text. When non-empty, it is
            // turned into a synthetic body element that takes its language from the Str(2406)
            // attribute, defaulting to Str(123), and is then handled like a body child.
            string text = Body.BodyTransform(this.Project, this.Element, Str(1243), true, false, true, this.Project != null ? this.Project.DefaultNamespace : null);
            if (!string.IsNullOrEmpty(text))
            {
                string lang = ConvertUtilities.Nullify(Body.BodyTransform(this.Project, this.Element, Str(1943), true, true, true, this.Project != null ? this.Project.DefaultNamespace : null), true);
                XmlElement bodyElement = Body.CreateElement(this, text, lang, XmlUtilities.GetAttribute(this.Element, Str(2406), Str(123)), this.Element);
                this.HandleBodyElement(bodyElement);
            }

            // First pass over the child elements: non-elements and elements disabled for design
            // are skipped, and each remaining element is dispatched by node type. Parameter
            // elements are deliberately left for the second pass.
            foreach (XmlNode childNode in this.Element.ChildNodes)
            {
                XmlElement element = childNode as XmlElement;
                if (element == null)
                    continue;
                if (!Project.IsDesignEnabled(this.Project, element))
                    continue;

                int nodeType = (int)GetNodeType(element, NodeType.Undefined);
                // Node types up to Val<int>(774) are matched by offset. Val<int>(1689) adds a
                // setting and the next value is skipped. Val<int>(1002) plus 1 is a body and plus
                // 2 is a rule, while offsets 0 and 6 are skipped. For example, a node type of
                // Val<int>(1002)+2 reaches AddRule.
                if (nodeType <= Val<int>(774))
                {
                    int settingOffset = nodeType - Val<int>(1689);
                    if (settingOffset == 0)
                    {
                        this.AddSetting(element);
                        continue;
                    }
                    if (settingOffset == 1)
                        continue;

                    int parameterOffset = nodeType - Val<int>(1002);
                    if (parameterOffset == 0 || parameterOffset == 6)
                        continue;
                    if (parameterOffset == 1)
                    {
                        this.HandleBodyElement(element);
                        continue;
                    }
                    if (parameterOffset == 2)
                    {
                        this.AddRule(element);
                        continue;
                    }
                }
                else if (nodeType == Val<int>(1622))
                {
                    this.AddForm(element);
                    continue;
                }
                else if (nodeType == Val<int>(593))
                    continue;

                // Any other node type is reported with the element name and a shallow copy of its
                // XML. The loop then continues with the next child.
                Project.Throw(this.Project, new CodeFluentException(Node.CreateNodeInfo(this, element as IXmlLineInfo), ModelMessages.Format(Str(1968), element.Name, element.CloneNode(false).OuterXml)));
            }

            // Parameters are added only after every body has been parsed. Inferred parameters
            // therefore already exist, and AddParameter can merge an explicit declaration into the
            // inferred one with the same name.
            foreach (XmlNode childNode in this.Element.ChildNodes)
            {
                XmlElement element = childNode as XmlElement;
                if (element == null)
                    continue;
                if (!Project.IsDesignEnabled(this.Project, element))
                    continue;

                if ((int)GetNodeType(element, NodeType.Undefined) == Val<int>(1002))
                    this.AddParameter(element);
            }

            // Rules and parameters are sorted once loading is complete. The rule settings come
            // last, because they read the permanent id, UniqueReadableName and BindingFlags of the
            // finished method.
            this.Rules.Sort();
            this.Parameters.Sort();

            this.EnsureRuleSettings();
        }

        private void AddRule(XmlElement element)
        {
            Rule rule = new Rule(this, this.ruleIndex++, element);
            this.Rules.Add(rule);
        }

        private void EnsureRuleSettings()
        {
            // Only rule methods receive the four default settings. For any other type, nothing is
            // added.
            if (this.methodType != MethodType.Rule)
                return;

            // Each of the four settings is added only when absent, so values read from the element
            // win. The defaults are the permanent id formatted with Str(2525), the entity type
            // name joined to UniqueReadableName by Str(635), the Name, and the BindingFlags text.
            if (this.Settings[Str(1138)] == null)
                this.Settings.Add(Setting.CreateSetting(this.Project, this, this.settingIndex++, Str(1138), this.PermanentModelId.ToString(Str(2525))));

            if (this.Settings[Str(2255)] == null)
                this.Settings.Add(Setting.CreateSetting(this.Project, this, this.settingIndex++, Str(2255), this.Entity.ClrFullTypeName + Str(635) + this.UniqueReadableName));

            if (this.Settings[Str(2934)] == null)
                this.Settings.Add(Setting.CreateSetting(this.Project, this, this.settingIndex++, Str(2934), this.Name));

            if (this.Settings[Str(262)] == null)
                this.Settings.Add(Setting.CreateSetting(this.Project, this, this.settingIndex++, Str(262), this.BindingFlags.ToString()));
        }

        private void CheckParameters(SyntaxNodeCollection parameterNodes)
        {
            // Checks a later body against parameters already inferred from an earlier one, and
            // does nothing before the first inference. Every mismatch reports the same message
            // through Project.Throw and stops at the first difference found.
            if (!this.parametersInferred)
                return;

            // The count must match exactly. For example, a first body with two parameters and a
            // second with three fails here.
            if (this.Parameters.Count != parameterNodes.Count)
            {
                Project.Throw(this.Project, new CodeFluentException(this, ModelMessages.Format(Str(1508), this.Name, this.Entity.DisplayName)));
                return;
            }

            for (int i = 0; i < parameterNodes.Count; i++)
            {
                ParameterNode parameterNode = (ParameterNode)parameterNodes[i];
                MethodParameter parameter = this.Parameters[i];

                // Names are compared position by position with case-sensitive string equality, so
                // parameters must appear in the same order in every body.
                if (parameterNode.NameIdentifier.Name != parameter.Name)
                {
                    Project.Throw(this.Project, new CodeFluentException(this, ModelMessages.Format(Str(1508), this.Name, this.Entity.DisplayName)));
                    return;
                }

                // Type identifiers must agree: both absent, or both present with equal names. A
                // parameter without a recorded parameter node, such as one created from a
                // wildcard, always counts as a mismatch.
                if (parameter.ParameterNode != null)
                {
                    if (parameterNode.TypeIdentifier != null)
                    {
                        if (parameterNode.TypeIdentifier.Name != parameter.ParameterNode.TypeIdentifier.Name)
                        {
                            Project.Throw(this.Project, new CodeFluentException(this, ModelMessages.Format(Str(1508), this.Name, this.Entity.DisplayName)));
                            return;
                        }
                    }
                    else
                    {
                        if (parameter.ParameterNode.TypeIdentifier != null)
                        {
                            Project.Throw(this.Project, new CodeFluentException(this, ModelMessages.Format(Str(1508), this.Name, this.Entity.DisplayName)));
                            return;
                        }
                    }
                }
                else
                {
                    Project.Throw(this.Project, new CodeFluentException(this, ModelMessages.Format(Str(1508), this.Name, this.Entity.DisplayName)));
                    return;
                }
            }
        }

        private void AddAutoParameters(bool includeAllProperties, GalreTo.Model.Persistence.Table table, View view)
        {
            foreach (Method.AutoParameterSource source in Method.AutoParameterSource.Enumerate(this, includeAllProperties, table, view))
            {
                if (source.IsSearchable && source.IsPersistent)
                {
                    XmlElement element = this.Project.Element.OwnerDocument.CreateElement(Str(1439), Str(2631), Str(3245));
                    // The source property name, parameter name and full type name are written into
                    // attributes of a new element built in the project document, which the
                    // parameter constructor then reads.
                    XmlUtilities.SetAttribute(element, Str(248), source.PropertyName);
                    XmlUtilities.SetAttribute(element, Str(2802), source.Name);
                    XmlUtilities.SetAttribute(element, Str(870), source.ClrFullTypeName);

                    MethodParameter parameter = new MethodParameter(this, this.parameterIndex++, element, (Property)null);
                    parameter.AutoSource = source;
                    parameter.IsAutoGenerated = true;
                    parameter.IsInferredType = true;

                    bool defaultIfNotSet;

                    // The Str(619) attribute only gives the default for the Str(596) flag, and
                    // without a project that default is true. When the flag holds, the parameter
                    // uses the persistence default value, and boolean parameters also become
                    // model-nullable.
                    if (this.Project != null)
                        defaultIfNotSet = XmlUtilities.GetAttribute(this.Element, Str(619), true);
                    else
                        defaultIfNotSet = true;

                    if (XmlUtilities.GetAttribute(this.Element, Str(596), defaultIfNotSet))
                    {
                        parameter.MustUsePersistenceDefaultValue = true;

                        if (source.ClrFullTypeName == typeof(bool).FullName)
                            parameter.ModelNullable = Nullable.True;
                    }

                    this.Parameters.Add(parameter);
                    // Cleared after adding, so generating these parameters does not by itself mark
                    // them as changed.
                    parameter.IsDirty = false;
                }
            }
        }

        private void InferParameters(BodyNode node, SyntaxNodeCollection parameterNodes)
        {
            // Only the first parsed body builds parameters. Later bodies are checked for the same
            // signature instead.
            if (this.parametersInferred)
            {
                this.CheckParameters(parameterNodes);
                return;
            }

            // Rule statements get a leading rule parameter ahead of any declared ones.
            if (node is RuleStatement)
                this.Parameters.Add(MethodParameter.CreateRuleParameter(this));

            View view = null;
            SelectStatement select = node as SelectStatement;
            // When the statement selects from a source, its first source name is looked up among
            // the entity's views. The view, if found, shapes both the wildcard path and the
            // explicit parameters.
            if (select != null && select.Sources != null && select.Sources.Count > 0)
            {
                SourceNode source = (SourceNode)select.Sources[0];
                view = source.Name != null ? this.Entity.Views[source.Name] : null;
            }

            // A lone wildcard parameter expands into automatic parameters instead of a single
            // parameter. A table built from the select sources is used only when no view was
            // found.
            if (parameterNodes.Count == 1 && ((ParameterNode)parameterNodes[0]).IsWildcard && this.Entity != null)
            {
                GalreTo.Model.Persistence.Table table = null;
                if (view == null && select != null && select.Sources != null)
                    table = GalreTo.Model.Persistence.Table.CreateFromSources(select.Sources, this.Entity, this);

                this.AddAutoParameters(((ParameterNode)parameterNodes[0]).IncludeAllProperties, table, view);

                this.parametersInferred = true;
                return;
            }

            // Each declared parameter becomes an element. An untyped one carries its name in the
            // Str(248) attribute, the same attribute AddAutoParameters fills with a source
            // property name. A typed one carries its name and type in the Str(2802) and Str(870)
            // attributes.
            foreach (ParameterNode parameterNode in parameterNodes)
            {
                XmlElement element = this.Project.Element.OwnerDocument.CreateElement(Str(1439), Str(2631), Str(3245));
                if (view != null)
                    XmlUtilities.SetAttribute(element, Str(3089), view.Name);

                if (parameterNode.TypeIdentifier == null)
                    XmlUtilities.SetAttribute(element, Str(248), parameterNode.NameIdentifier.Name);
                else
                {
                    XmlUtilities.SetAttribute(element, Str(2802), parameterNode.NameIdentifier.Name);
                    XmlUtilities.SetAttribute(element, Str(870), parameterNode.TypeIdentifier.Name);
                }

                MethodParameter parameter = new MethodParameter(this, this.parameterIndex++, element, (Property)null);

                parameter.IsAutoGenerated = true;

                // A parameter whose name could not be resolved, or that repeats an existing
                // parameter name, is reported and not added.
                if (parameter.Name == null)
                    Project.Throw(this.Project, new CodeFluentException(this, ModelMessages.Format(Str(2996), parameterNode.NameIdentifier.Name, this.Name, this.Entity.ClrFullTypeName)));
                else if (this.Parameters[parameter.Name] != null)
                    Project.Throw(this.Project, new CodeFluentException(this, ModelMessages.Format(Str(1077), parameter.Name, this.Name)));
                else
                {
                    if (parameterNode.TypeIdentifier != null)
                    {
                        // An explicit type turns off type inference, and a nullable type
                        // identifier makes the parameter model-nullable.
                        parameter.IsInferredType = false;
                        if (parameterNode.TypeIdentifier.IsNullable)
                            parameter.ModelNullable = Nullable.True;
                    }

                    // The node and the parameter point to each other, which CheckParameters relies
                    // on when later bodies are compared against this one.
                    parameterNode.Parameter = parameter;
                    parameter.ParameterNode = parameterNode;

                    // A nullable marker on the name sets Nullable, which is separate from the
                    // ModelNullable set from the type identifier.
                    if (parameterNode.NameIdentifier.IsNullable)
                        parameter.Nullable = Nullable.True;

                    this.Parameters.Add(parameter);
                }
            }

            // Also reached after reported errors, so a failed declaration still blocks inference
            // from later bodies.
            this.parametersInferred = true;
        }

        private void AddForm(XmlElement element)
        {
            // The index is taken before the duplicate check, so a form that gets merged still uses
            // up a form number.
            Form form = new Form(this, this.formIndex++, element);
            Form existing = form.Name != null ? this.forms[form.Name] : null;
            if (existing != null)
            {
                // A second form element with the same name is merged into the first rather than
                // added.
                existing.Merge(form);
                return;
            }
            this.forms.Add(form);
        }

        internal Body HandleBodyElement(XmlElement element)
        {
            // A body element equivalent to an existing body returns that body, so the same body is
            // not parsed or added twice.
            foreach (Body existing in this.Bodies)
            {
                if (existing.IsEquivalent(element))
                    return existing;
            }

            Body body = new Body(this, this.bodyIndex++, element);
            // Parsing happens before the body joins the collection. A body that fails to parse is
            // still added, after its error has been reported.
            this.AddBody(body, element);
            this.Bodies.Add(body);
            return body;
        }

        internal void AddBody(Body body, XmlElement element)
        {
            // Reports a parse failure along with the method, entity and element XML. Otherwise it
            // records the parsed node under the body's language.
            BodyNode node = ParseBody(this, body);
            if (node == null)
            {
                Project.Throw(this.Project, new CodeFluentException(Node.CreateNodeInfo(this, element as IXmlLineInfo), ModelMessages.Format(Str(665), this.Name, this.Entity.DisplayName, element.OuterXml)));
                return;
            }

            // Only one parsed node is kept per language. A duplicate is dropped silently when the
            // element's Str(384) flag is true; otherwise it is reported, with an unspecified
            // language shown as Str(123).
            if (this.bodyNodes.ContainsKey(body.Language))
            {
                if (XmlUtilities.GetAttribute(element, Str(384), false))
                    return;

                string language = body.Language;
                if (Body.IsUnspecifiedLanguage(language))
                    language = Str(123);

                Project.Throw(this.Project, new CodeFluentException(Node.CreateNodeInfo(this, element as IXmlLineInfo), ModelMessages.Format(Str(1021), this.Name, this.Entity.DisplayName, language)));
                return;
            }

            this.bodyNodes.Add(body.Language, node);
        }

        private void AddSetting(XmlElement element)
        {
            Setting setting = new Setting(this, this.settingIndex++, element);
            this.Settings.Add(setting);
        }

        private void AddParameter(XmlElement element)
        {
            MethodParameter parameter = new MethodParameter(this, this.parameterIndex++, element, (Property)null);
            // A declared parameter that matches an inferred one by name is folded into it, rather
            // than added as a second parameter.
            MethodParameter existing = parameter.Name != null ? this.Parameters[parameter.Name] : null;

            if (existing != null)
            {
                // When the existing parameter has a message collection, the new parameter's
                // messages are copied into it. Otherwise the new element's child elements are
                // moved under the existing element.
                if (existing.Messages != null)
                {
                    foreach (Message message in parameter.Messages)
                        existing.Messages.Add(message);
                }
                else
                {
                    // The children are collected into a list first, because AppendChild removes a
                    // node from its old parent. Moving them straight from the live ChildNodes list
                    // would change it during the loop.
                    List<XmlElement> childElements = new List<XmlElement>();

                    foreach (XmlNode childNode in parameter.Element.ChildNodes)
                    {
                        XmlElement childElement = childNode as XmlElement;
                        if (childElement != null)
                            childElements.Add(childElement);
                    }

                    foreach (XmlNode childNode in childElements)
                    {
                        XmlElement childElement = childNode as XmlElement;
                        if (childElement != null)
                            existing.Element.AppendChild(childElement);
                    }
                }

                existing.Merge(parameter);
                existing.IsAutoGenerated = parameter.IsAutoGenerated;
                this.ChildNodes.RecursiveRemoveNode(parameter);
                return;
            }

            this.Parameters.Add(parameter);
        }

        #endregion Constructor

        /// <summary>
        /// Gets the permanent model id for this element. The default implementation is based on the element index and parent permanent model id.
        /// </summary>
        /// <seealso cref="ModelId"/>
        protected override Guid GetPermanentModelId()
        {
            // With an entity, the id is a hash of the entity type name, a zero separator and the
            // signature key. It stays stable across loads, but changes when the name or any
            // parameter type changes.
            if (this.Entity == null)
                return base.GetPermanentModelId();
            return ConvertUtilities.ComputeGuidHash(this.Entity.ClrFullTypeName + '\0' + this.SignatureKey);
        }

        internal void ResetKey(string oldKey)
        {
            // Raises a key change only when the signature really differs from the old key.
            if (oldKey == this.SignatureKey)
                return;
            this.OnKeyChanged(oldKey);
        }

        [Category("Model")]
        [Browsable(false)]
        public string SignatureKey
        {
            get
            {
                // The key is the name, a zero char, then each parameter's full type name separated
                // by zero chars. For example, Load(int, string) gives
                // "Load\0System.Int32\0System.String", and a method without parameters gives
                // "Load\0".
                StringBuilder tmp = new StringBuilder(this.Name);
                tmp.Append('\0');

                bool first = true;
                if (this.Parameters != null)
                {
                    foreach (MethodParameter methodParameter in this.Parameters)
                    {
                        if (!first)
                            tmp.Append('\0');
                        else
                            first = false;
                        tmp.Append(methodParameter.ClrFullTypeName);
                    }
                }

                return tmp.ToString();
            }
        }

        #region IDynamicDefaultValueProvider Members

        bool IDynamicDefaultValueProvider.TryGetDefaultValue(string propertyName, out object value)
        {
            // The Str(2293) property reports the index. For Str(269), rule methods report the
            // scripting rule type's assembly-qualified name and all others report null. Str(2706)
            // is true for Load or a still-undefined type. Str(741) reports Val<long>(2681).
            if (propertyName == Str(2293))
                value = this.index;
            else if (propertyName == Str(269))
            {
                if (this.InternalMethodType == MethodType.Rule)
                    value = typeof(GalreTo.Runtime.Rules.ScriptingRule).AssemblyQualifiedName;
                else
                    value = null;
            }
            else if (propertyName == Str(2706))
            {
                if (this.InternalMethodType == MethodType.Load || this.InternalMethodType == 0)
                    value = true;
                else
                    value = false;
            }
            else if (propertyName == Str(741))
                value = Val<long>(2681);
            else
                throw new CodeFluentInternalException(Str(1916) + propertyName + Str(1594));
            return true;
        }

        #endregion

        /// <summary>
        /// Defines the name of the associated stored procedure.
        /// </summary>
        [Category("Persistence")]
        [ModelLevel((ModelLevel)2)]
        [DisplayName("Persistence Name")]
        [ModelValue(null)]
        [Description("Defines the name of the associated stored procedure.")]
        public string PersistenceName
        {
            get
            {
                // Snippets never have a persistence name. Otherwise the Str(3235) attribute is
                // tried first, then Str(803), and empty values count as absent.
                if (this.IsSnippet)
                    return null;

                string persistenceName = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(this.Element, Str(3235), (string)null), true);
                if (persistenceName != null)
                    return persistenceName;

                return ConvertUtilities.Nullify(XmlUtilities.GetAttribute(this.Element, Str(803), (string)null), true);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "persistenceName", value);
            }
        }

        /// <summary>
        /// Defines a list of ambient parameters that will not be used for this method.
        /// </summary>
        [ModelLevel((ModelLevel)2)]
        [ModelValue(null)]
        [Description("Defines a list of ambient parameters that will not be used for this method.")]
        [DisplayName("Exclude Ambient Parameters")]
        [Category("Model")]
        public string ExcludeAmbientParameters
        {
            get
            {
                return ConvertUtilities.Nullify(XmlUtilities.GetAttribute(this.Element, "excludeAmbientParameters", (string)null), true);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "excludeAmbientParameters", value);
            }
        }

        /// <summary>
        /// Defines a list of ambient parameters that will be used for this method.
        /// </summary>
        [DisplayName("Include Ambient Parameters")]
        [ModelValue(null)]
        [ModelLevel((ModelLevel)2)]
        [Category("Model")]
        [Description("Defines a list of ambient parameters that will be used for this method.")]
        public string IncludeAmbientParameters
        {
            get
            {
                return ConvertUtilities.Nullify(XmlUtilities.GetAttribute(this.Element, "includeAmbientParameters", (string)null), true);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "includeAmbientParameters", value);
            }
        }

        /// <summary>
        /// Gets the entity declaring this method.
        /// </summary>
        [Browsable(false)]
        public Entity Entity
        {
            get { return this.entity; }
            internal set { this.entity = value; }
        }

		public override NodeType NodeType
		{
			[DebuggerStepThrough]
            get { return NodeType.Method; }
		}

        internal MethodType InternalMethodType
        {
            // A stored attribute takes precedence over the cached field, which serves only as the
            // default when the attribute is absent.
            get { return XmlUtilities.GetAttribute(this.Element, "methodType", this.methodType); }
        }

        #region Literal
        /// <summary>
        /// Defines the type of method. Method type is usually defined using the associated query.
        /// </summary>
        #endregion
        [Description("Defines the type of method. Method type is usually defined using the associated CFQL query")]
        [ModelLevel((ModelLevel)2)]
        [Category("Model")]
		[ReadOnly(true)]
		[DisplayName("Method Type")]
        public MethodType MethodType
        {
            get
            {
                // The field is filled from the element only while it is still zero. A type claimed
                // by ParseBody or Initialize is therefore kept in preference to the attribute.
                if (this.methodType == 0)
                    this.methodType = this.InternalMethodType;
                return this.methodType;
            }

            set
            {
                this.methodType = value;
                // Writes the same attribute ParseBody reads. A later reload then starts from this
                // type.
                XmlUtilities.SetAttribute(this.Element, Str(2749), value.ToString());
            }
        }

        #region Literal
        /// <summary>
        /// Defines specific attribute for model producers.
        /// </summary>
        #endregion
		[Editor(typeof(EnumEditor), typeof(UITypeEditor))]
		[DefaultValue(EditorMemberAttributes.Default)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [ModelLevel((ModelLevel)1)]
		[DisplayName("Member Attributes")]
        [Description("Defines specific attribute for model producers.")]
		[Category("Model")]
		public EditorMemberAttributes EditorMemberAttributes
		{
			get
			{
				// Shares the memberAttributes attribute with MemberAttributes but parses it as a
				// different enum, and falls back to Default instead of Public.
				return XmlUtilities.GetAttribute(this.Element, "memberAttributes", EditorMemberAttributes.Default);
			}
			set
			{
                XmlUtilities.SetAttribute(this.Element, "memberAttributes", value.ToString());
			}
		}

        #region Literal
        /// <summary>
        /// Gets or sets the member attributes. Determine if the member is private, public, or any other flags from the <see cref="System.CodeDom.MemberAttributes"/> enumeration.
        /// </summary>
        #endregion
		[Browsable(false)]
		public System.CodeDom.MemberAttributes MemberAttributes
		{
			get
			{
				return XmlUtilities.GetAttribute(this.Element, "memberAttributes", System.CodeDom.MemberAttributes.Public);
			}
			set
			{
                XmlUtilities.SetAttribute(this.Element, "memberAttributes", value.ToString());
			}
		}

		#region LightWeight

        private static ProcedureSelectStatement FindSelectStatement(ProcedureStatement statement)
        {
            // Visits the procedure statements and keeps the first select statement that has at
            // least one table. Later matches are ignored once one has been found.
            ProcedureSelectStatement selectStatement = null;
            statement.Visit<ProcedureStatement>(delegate(ProcedureStatement visited)
            {
                if (selectStatement == null)
                {
                    selectStatement = visited as ProcedureSelectStatement;
                    if (selectStatement != null && selectStatement.Tables.Count == 0)
                        selectStatement = null;
                }
            });
            return selectStatement;
        }

        [Browsable(false)]
        public GalreTo.Model.Persistence.View AutoLightWeightView
		{
			get
			{
				// Only the first procedure's body is inspected, and its first table counts only
				// when it is a persistence view.
				if (this.Procedures.Count == 0)
					return null;

				ProcedureSelectStatement selectStatement = FindSelectStatement(this.Procedures[0].Body);
				if (selectStatement == null)
					return null;

                return selectStatement.Tables[0] as GalreTo.Model.Persistence.View;
			}
		}

        [Browsable(false)]
        public Entity AutoLightWeightEntity
		{
			get
			{
                GalreTo.Model.Persistence.View view = this.AutoLightWeightView;
				if (view == null)
					return null;

                // A view without a model view gives no lightweight entity.
                if (view.ModelView == null)
                    return null;

                return view.ModelView.AutoLightWeightEntity;
			}
		}

        #region Literal
        /// <summary>
        /// Determines if this method returns a list of lightweight entity instances.
        /// </summary>
        #endregion
        [Category("Model")]
        [Description("Determines if this method returns a list of lightweight entity instances.")]
        [DisplayName("Returns Lightweight List")]
        [ModelLevel((ModelLevel)0)]
        public bool ReturnsLightWeightList
        {
            get
            {
                // The return type is computed first, so this also resolves the cached type name
                // for the method.
                this.EnsureReturnType();

                if (this.ReturnTypeName == null)
                    return false;

                string typeName = AssemblyUtilities.GetOpenGenericTypeName(this.ReturnTypeName, true);
                if (typeName == null)
                    return false;

                Type type = AssemblyUtilities.GetType(typeName, false);
                if (type == null)
                    return false;

                // ReadOnlyCollection is tested first and excluded. Otherwise a List or Collection
                // open generic type counts as a lightweight list.
                if (typeof(ReadOnlyCollection<>).IsAssignableFrom(type))
                    return false;
                else if (typeof(List<>).IsAssignableFrom(type))
                    return true;
                else if (typeof(Collection<>).IsAssignableFrom(type))
                    return true;

                return false;
            }
        }

        [Browsable(false)]
        public string ReturnsLightWeightTypeName
        {
            get
            {
                if (this.ReturnsLightWeightList == false)
                    return null;

                // The first generic argument of the return type names the item type. A non-generic
                // type yields null.
                AssemblyUtilities.ParsedType p = AssemblyUtilities.ParsedType.Parse(this.ReturnTypeName);
                if (p.Arguments.Length == 0)
                    return null;

                return p.Arguments[0].TypeName;
            }
        }

        [Browsable(false)]
        public Entity ReturnsLightWeightEntity
        {
            get
            {
                string typename = this.ReturnsLightWeightTypeName;
                if (typename == null)
                    return null;
                // The item type name is looked up in the project's entities, giving null when it
                // is not a project entity.
                return this.Project.Entities[typename];
            }
        }

        #endregion

        private void EnsureReturnType()
        {
            // Runs only while no name is cached and the method is attached. Types that leave the
            // name null, such as Delete, run again on each call.
            if (this.returnTypeName != null)
                return;

            if (this.IsDetached)
                return;

            bool? isNullable;
            GalreTo.Runtime.UI.UIType uiType;
            UserType userType;

            switch (this.MethodType)
            {
                // For set loads and searches, an explicit return-type attribute wins. After that
                // come the auto lightweight entity's collection, the entity's own lightweight
                // collection when it is lightweight, and finally the entity set type.
                case MethodType.SetLoad:
                case MethodType.Search:
                    if (this.Element.HasAttribute(Str(1163)))
                    {
                        this.returnTypeName = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(this.Element, Str(1163), (string)null), true);
                        if (this.returnTypeName == null)
                            return;

                        // ComputeTypeCache receives the name by reference and fills the database
                        // type. The cached name may be rewritten here before the project type is
                        // looked up.
                        Property.ComputeTypeCache(this.Project, this.Entity, true, ref this.returnTypeName, out this.returnDbType, out uiType, out userType, out isNullable);

                        if (this.Project == null || this.Project.Types == null)
                            return;

                        this.returnProjectType = this.Project.Types.Find(this.returnTypeName);
                        return;
                    }

                    Entity autoLightWeightEntity = this.AutoLightWeightEntity;
                    if (autoLightWeightEntity != null)
                    {
                        this.returnTypeName = autoLightWeightEntity.LightWeightCollectionFullTypeName;
                        return;
                    }

                    if (this.Entity.IsLightWeight)
                        this.returnTypeName = this.Entity.LightWeightCollectionFullTypeName;
                    else
                    {
                        this.returnProjectType = this.Entity.Set;
                        this.returnTypeName = this.Entity.Set.ClrFullTypeName;
                    }
                    this.returnDbType = (System.Data.DbType)Val<int>(2314);
                    return;

                // Single loads follow the same order but return single types: the explicit
                // attribute, the auto lightweight entity, then the entity itself.
                case MethodType.Load:
                    if (this.Element.HasAttribute(Str(1163)))
                    {
                        this.returnTypeName = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(this.Element, Str(1163), (string)null), true);
                        if (this.returnTypeName == null)
                            return;

                        Property.ComputeTypeCache(this.Project, this.Entity, true, ref this.returnTypeName, out this.returnDbType, out uiType, out userType, out isNullable);

                        if (this.Project == null || this.Project.Types == null)
                            return;

                        this.returnProjectType = this.Project.Types.Find(this.returnTypeName);
                        return;
                    }

                    Entity lightWeightEntity = this.AutoLightWeightEntity;
                    if (lightWeightEntity != null)
                    {
                        this.returnTypeName = lightWeightEntity.ClrFullTypeName;
                        return;
                    }

                    this.returnProjectType = this.Entity;
                    this.returnTypeName = this.Entity.ClrFullTypeName;
                    this.returnDbType = (System.Data.DbType)Val<int>(2314);
                    return;

                // Rule, snippet and raw methods have a return type only when the attribute names
                // one. Otherwise the name stays null and no project type is set.
                case MethodType.Rule:
                case MethodType.BodySnippet:
                case MethodType.SetBodySnippet:
                case MethodType.Snippet:
                case MethodType.SetSnippet:
                case MethodType.Raw:
                    this.returnTypeName = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(this.Element, Str(1163), (string)null), true);
                    if (this.returnTypeName == null)
                        return;

                    Property.ComputeTypeCache(this.Project, this.Entity, true, ref this.returnTypeName, out this.returnDbType, out uiType, out userType, out isNullable);

                    if (this.Project == null || this.Project.Types == null)
                        return;

                    this.returnProjectType = this.Project.Types.Find(this.returnTypeName);
                    return;

                case MethodType.Delete:
                case MethodType.WellKnown:
                    return;

                // Count methods return int, with the database type from Val<int>(1318).
                case MethodType.Count:
                    this.returnTypeName = typeof(int).FullName;
                    this.returnDbType = (System.Data.DbType)Val<int>(1318);
                    return;

                // An undefined method still takes any declared return type, but an attached method
                // is then reported as undefined, with a separate message when it has no entity.
                case MethodType.Undefined:
                    this.returnTypeName = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(this.Element, Str(1163), (string)null), true);
                    if (this.returnTypeName != null)
                    {
                        Property.ComputeTypeCache(this.Project, this.Entity, true, ref this.returnTypeName, out this.returnDbType, out uiType, out userType, out isNullable);

                        if (this.Project != null && this.Project.Types != null)
                            this.returnProjectType = this.Project.Types.Find(this.returnTypeName);
                    }

                    if (this.IsDetached)
                        return;

                    if (this.Entity == null)
                    {
                        Project.Throw(this.Project, new CodeFluentException(this, ModelMessages.Format(Str(424), this.methodType, this.Name)));
                        return;
                    }

                    Project.Throw(this.Project, new CodeFluentException(this, ModelMessages.Format(Str(563), this.methodType, this.Name, this.Entity.ClrFullTypeName)));
                    return;

                default:
                    // Any method type value not listed above is treated as an internal error.
                    throw new CodeFluentInternalException();
            }
        }

        [Browsable(false)]
        public System.Data.DbType ReturnDbType
        {
            get
            {
                this.EnsureReturnType();
                return this.returnDbType;
            }
        }

        [Browsable(false)]
        public BaseType ReturnProjectType
        {
            get
            {
                this.EnsureReturnType();
                return this.returnProjectType;
            }
        }

        #region Literal
        /// <summary>
        /// Defines the returned Clr full type name. Not used for Load, LoadOne, Delete, Search, and Count methods.
        /// </summary>
        #endregion
		[DisplayName("Return Type Name")]
        [Category("Model")]
        [ModelLevel((ModelLevel)1)]
        [Description("Defines the returned Clr full type name. Not used for Load, LoadOne, Delete, Search, and Count methods.")]
        [Editor(typeof(TypeNameEditor), typeof(UITypeEditor))]
		public string ReturnTypeName
		{
			get
			{
                this.EnsureReturnType();

                return this.returnTypeName;
			}
			set
			{
				// Reading ReturnTypeName computes the current return type before the comparison,
				// so assigning the value already computed does nothing.
				if (value == this.ReturnTypeName)
					return;

                // Load, Delete, SetLoad and the types held in Val<int>(2944) and Val<int>(749)
                // derive their return type, so assignments to them are ignored.
                MethodType type = this.InternalMethodType;
                switch (type)
                {
                    case MethodType.Load:
                    case MethodType.Delete:
                        return;
                    default:
                        if ((int)type == Val<int>(2944) || type == MethodType.SetLoad || (int)type == Val<int>(749))
                            return;
                        break;
                }

                XmlUtilities.SetAttribute(this.Element, Str(1163), value);
                // The cache is cleared, so the next read recomputes from the new attribute through
                // ComputeTypeCache.
                this.returnTypeName = null;
			}
        }

        #region Literal
        /// <summary>
        /// Gets a string that represents this method display name. Used mostly for debugging purposes.
        /// </summary>
        #endregion
        [ModelLevel((ModelLevel)2)]
        [Description("Defines this method display name. Used mostly for debugging purposes.")]
        [Category("Model")]
        [DisplayName("Display Name")]
		public string DisplayName
		{
			get
			{
				StringBuilder tmp = new StringBuilder();
                try
                {
                    // Reads the field rather than the property, so building a display name never
                    // triggers return-type computation. Before the return type has been computed,
                    // Str(801) stands in for it.
                    if (this.returnTypeName != null)
                        tmp.Append(this.returnTypeName);
                    else
                        tmp.Append(Str(801));
                }
                catch (CodeFluentException)
                {
                    tmp.Append(Node.UndefinedName);
                }
				tmp.Append(" ");
				// Then come the name, Str(962), each parameter's full type name separated by
				// Str(1048), and finally Str(3114).
				tmp.Append(this.Name);
				tmp.Append(Str(962));

				bool first = true;

				if (this.Parameters != null)
				{
					foreach (MethodParameter methodParameter in this.Parameters)
					{
						if (!first)
							tmp.Append(Str(1048));
						else
							first = false;
						tmp.Append(methodParameter.ClrFullTypeName);
					}
				}

				tmp.Append(Str(3114));
				return tmp.ToString();
			}
		}

        #region Literal
        /// <summary>
        /// Gets or sets the name of the method.
        /// </summary>
        #endregion
        [ModelLevel((ModelLevel)1)]
        [Description("Defines the method name.")]
        [Category("Model")]
		[DisplayName("Name")]
        public string Name
        {
            get
            {
                if (this.name == null)
                {
                    // Read lazily from the Str(2802) attribute, with empty values counting as
                    // missing. A missing name is reported, and null is returned if Project.Throw
                    // does not raise.
                    this.name = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(this.Element, Str(2802), (string)null), true);
                    if (this.name == null)
                    {
                        Project.Throw(this.Project, new CodeFluentException(this, ModelMessages.Format(Str(2315), this.Element.OuterXml)));
                    }
                }

                return this.name;
            }

            set
            {
                if (value == this.name)
                    return;

                // Empty values and invalid identifiers are rejected with an exception before
                // anything is changed.
                if (string.IsNullOrEmpty(value))
                    throw new ArgumentNullException(Str(2802), ModelMessages.Format(Str(1262)));

                if (!ConvertUtilities.IsValidIdentifier(value))
                    throw new ArgumentNullException(Str(2802), ModelMessages.Format(Str(1918), value, this.NodeType));

                // The old signature is captured before the name changes, so OnKeyChanged can find
                // the method under its previous key.
                string oldKey = this.SignatureKey;
                this.name = value;
                XmlUtilities.SetAttribute(this.Element, Str(2802), value);
                this.OnKeyChanged(oldKey);
                this.OnPropertyChanged(Str(2255));
            }
        }

        #region Literal
        /// <summary>
        /// Determines if this method allows dynamic sorting.
        /// </summary>
        #endregion
        [Category("Model")]
        [ModelLevel((ModelLevel)2)]
        [DisplayName("Allow Dynamic Sort")]
        [ModelValue(DefaultValuePath = "Entity.DefaultMethod{0}")]
		[Description("Determines if this method allows dynamic sorting.")]
		public bool AllowDynamicSort
		{
			get
			{
                // The attribute value wins. Otherwise the entity's default applies, and true is
                // used when there is no entity.
                return XmlUtilities.GetAttribute(this.Element, Str(1922), (this.Entity != null ? this.Entity.DefaultMethodAllowDynamicSort : true));
			}
			set
			{
                XmlUtilities.SetAttribute(this.Element, "allowDynamicSort", value.ToString().ToLowerInvariant());
			}
		}

        #region Literal
        /// <summary>
        /// Defines the number of automatically generated Order By parameters for this method.
        /// </summary>
        #endregion
        [Description("Defines the number of automatically generated Order By parameters for this method.")]
		[ModelValue(DefaultValuePath = "Entity.{0}")]
        [ModelLevel((ModelLevel)2)]
        [Category("Persistence")]
        [DisplayName("Persistence Order By Parameters Count")]
		public int PersistenceOrderByParametersCount
		{
			get
			{
				// Falls back to the entity's count, or 1 without an entity, and is capped at
				// Val<int>(512). No lower bound is applied, so a stored negative value passes
				// through.
				int count = XmlUtilities.GetAttribute(this.Element, Str(2389), this.Entity != null ? this.Entity.PersistenceOrderByParametersCount : 1, CultureInfo.CurrentCulture);
                if (count > Val<int>(512))
                    count = Val<int>(512);
                return count;
			}
			set
			{
                XmlUtilities.SetAttribute(this.Element, "persistenceOrderByParametersCount", value.ToString());
			}
		}

        #region Literal
        /// <summary>
        /// Gets or sets the sort order of this element in its parent Methods collection.
        /// </summary>
        #endregion
		[DisplayName("Sort Order")]
        [Category("Model")]
        [ModelLevel((ModelLevel)2)]
        [Description("Defines this method sort order in declaring entity Methods collection.")]
		[ModelValue(DynamicDefaultValue = true)]
		public int SortOrder
		{
			get
			{
				// Read once from the attribute, falling back to the index. The setter writes both
				// the attribute and the cache.
				if (this.sortOrder == -1)
					this.sortOrder = XmlUtilities.GetAttribute(this.Element, Str(1801), this.index, CultureInfo.CurrentCulture);
				return this.sortOrder;
			}
			set
			{
				XmlUtilities.SetAttribute(this.Element, "sortOrder", value.ToString());
				this.sortOrder = value;
			}
		}

        #region Literal
        /// <summary>
        /// Defines the collection of parameters associated with this method.
        /// </summary>
        #endregion
        [Category("Model")]
		[Description("Defines the collection of parameters associated with this method.")]
        [ModelLevel((ModelLevel)1)]
		[DisplayName("Parameters")]
		public MethodParameterCollection Parameters
        {
            get { return this.parameters; }
			private set { this.parameters = value; }
        }

		internal static QueryExpression CreateAmbientWhere(Entity entity, XmlElement element, MethodParameterOptions mask, string operatorText)
		{
			// Builds a where expression from the ambient parameters that pass the mask. The
			// parameters are joined by the operator text surrounded by Val<int>(775) chars, and an
			// empty result returns null.
			StringBuilder queryExpression = new StringBuilder();

			foreach (MethodParameter ambientParameter in Method.GetAmbientParameters(entity, element, mask))
			{
				if (queryExpression.Length > 0)
				{
					queryExpression.Append((char)Val<int>(775));
					queryExpression.Append(operatorText);
					queryExpression.Append((char)Val<int>(775));
				}
				// A parameter without its own expression yields Str(2787), its name, a
				// Val<int>(345) char, its name again and a Val<int>(1336) char.
				if (string.IsNullOrEmpty(ambientParameter.AmbientExpression))
				{
					queryExpression.Append(Str(2787));
					queryExpression.Append(ambientParameter.Name);
					queryExpression.Append((char)Val<int>(345));
					queryExpression.Append(ambientParameter.Name);
					queryExpression.Append((char)Val<int>(1336));
				}
				else if (!ambientParameter.AmbientExpression.StartsWith(Str(962)) || !ambientParameter.AmbientExpression.EndsWith(Str(3114)))
				{
					queryExpression.Append((char)Val<int>(2565));
					queryExpression.Append(ambientParameter.AmbientExpression);
					queryExpression.Append((char)Val<int>(2565));
				}
				else
					queryExpression.Append(ambientParameter.AmbientExpression);
			}

            if (queryExpression.Length == 0)
                return null;

            LoadStatement statement;
			try
			{
                // The text is prefixed with Str(1446) and parsed as a load statement, and only its
                // where clause is returned. Parse failures are reported against the entity and
                // return null.
                statement = (LoadStatement)QueryParser.Parse(entity, Str(1446) + queryExpression, true);
			}
			catch (Parsing.CodeFluentParserException ex)
			{
				Project.Throw(entity.Project, new CodeFluentException(Node.CreateNodeInfo(entity, element as IXmlLineInfo), ModelMessages.Format(Str(3251), queryExpression.ToString(), entity.ClrFullTypeName), ex));
				return null;
			}
            return statement.Where;
		}

        public IEnumerable<MethodParameter> GetAmbientParameters(MethodParameterOptions mask)
        {
            // Instance shortcut that applies this method's entity and element, so the method's
            // include and exclude lists take part.
            return Method.GetAmbientParameters(this.Entity, this.Element, mask);
        }

        /// <summary>
        /// Gets a collection of ambient method parameters.
        /// </summary>
        /// <param name="entity">The entity to evaluate.</param>
        /// <param name="element">The optional element.</param>
        /// <param name="mask">The filter that determines what MethodParameter in the Entity.AmbientParameters collection is evaluated.</param>
        /// <returns>The matching ambient parameters.</returns>
        public static IEnumerable<MethodParameter> GetAmbientParameters(Entity entity, XmlElement element, MethodParameterOptions mask)
        {
            // Yields nothing for a null entity. Without an element, no include or exclude lists
            // apply.
            if (entity == null)
                yield break;

            DistinctDictionary<string> excludeParameters = null;
            DistinctDictionary<string> includeParameters = null;

            if (element != null)
            {
                // Both lists come from attributes split on the Val<int>(2903) char into distinct
                // entries.
                excludeParameters = ConvertUtilities.SplitToDistinctDictionary(XmlUtilities.GetAttribute(element, Str(483), (string)null), new char[] { (char)Val<int>(2903) });
                includeParameters = ConvertUtilities.SplitToDistinctDictionary(XmlUtilities.GetAttribute(element, Str(1906), (string)null), new char[] { (char)Val<int>(2903) });
            }

            // An exclude entry equal to Str(2943) drops every ambient parameter, inherited ones
            // included.
            if (excludeParameters != null && excludeParameters.Contains(Str(2943)))
                yield break;

            foreach (MethodParameter methodParameter in entity.AmbientParameters)
            {
                if (excludeParameters != null && excludeParameters.Contains(methodParameter.Name))
                    continue;

                // An included parameter, listed by name or covered by a Str(2943) entry, is
                // yielded whatever the mask. Exclusion is checked first and wins.
                if (includeParameters != null &&
                    (includeParameters.Contains(methodParameter.Name) || includeParameters.Contains(Str(2943))))
                {
                    yield return methodParameter;
                    continue;
                }

                // Otherwise, a zero mask yields nothing, and a nonzero mask requires all of its
                // bits. For example, mask 0b0110 passes options 0b0111 but not 0b0100.
                if (mask == 0 || (methodParameter.Options & mask) != mask)
                    continue;

                yield return methodParameter;
            }

            // For a derived entity, the base entity's ambient parameters follow, filtered the same
            // way through the recursive call. Only those whose options contain every
            // Val<int>(1938) bit are kept.
            if (entity.IsProjectDerived)
            {
                foreach (MethodParameter methodParameter in Method.GetAmbientParameters(entity.BaseEntity, element, mask))
                {
                    if (((int)methodParameter.Options & Val<int>(1938)) != Val<int>(1938))
                        continue;
                    yield return methodParameter;
                }
            }
        }

		#region IComparable Members

		int IComparable.CompareTo(object obj)
		{
			// A null argument throws ArgumentNullException, and a non-method argument throws
			// ArgumentException.
			if (object.ReferenceEquals(obj, null))
				throw new ArgumentNullException(Str(439));

			Method method = obj as Method;
			if (object.ReferenceEquals(method, null))
				throw new ArgumentException(null, Str(439));

			return this.CompareTo(method);
		}

		#endregion

		#region IComparable<Method> Members

		#region Literal
		/// <summary>
		/// Compares the current instance of the Method class with another instance of same type. The sort order or the methods is taken in account.
		/// </summary>
		/// <param name="m">A Method to compare with this instance.</param>
		/// <returns>A value that indicates the relative order of the compared methods.</returns>
		#endregion
		public int CompareTo(Method m)
		{
            if (m == null)
                throw new ArgumentNullException(Str(1651));
            // Ordering uses SortOrder alone, so methods with equal sort orders compare as equal
            // even when their names differ.
            return this.SortOrder.CompareTo(m.SortOrder);
		}

		#endregion

        internal static Method Create(Entity entity, int index, string name, string body)
        {
            if (entity == null)
                throw new ArgumentNullException(Str(3003));
            if (name == null)
                throw new ArgumentNullException(Str(2802));

            // Null-checks the entity and the name, then defers to the overload without a language.
            return Create(entity, index, name, body, null);
        }

        internal static Method Create(Entity entity, int index, string name, string body, string language)
        {
            if (entity == null)
                throw new ArgumentNullException(Str(3003));
            if (name == null)
                throw new ArgumentNullException(Str(2802));

			// Builds a method element in the project document with the name and body attributes,
			// adding the language only when one is given. The constructor then parses it like a
			// loaded element.
			XmlElement methodElement = entity.Project.Element.OwnerDocument.CreateElement(Str(1439), Str(1512), Str(3245));
			XmlUtilities.SetAttribute(methodElement, Str(2802), name);
		    XmlUtilities.SetAttribute(methodElement, Str(1243), body);

			if (!string.IsNullOrEmpty(language))
				XmlUtilities.SetAttribute(methodElement, Str(2406), language);

			Method method = new Method(entity, index, methodElement);

			return method;
        }

        internal static Method CreateSnippet(Entity entity, int index, string name, string body, string language, bool isSet, XmlElement sourceElement)
        {
            XmlElement methodElement = entity.Project.Element.OwnerDocument.CreateElement(Str(1439), Str(1512), Str(3245));
            // The source attributes are copied first, and then the type, name, body and language
            // are set. The type attribute makes ParseBody keep the body as a snippet.
            XmlUtilities.MergeAttributes(sourceElement, methodElement, new string[0]);

            if (isSet)
                XmlUtilities.SetAttribute(methodElement, Str(2749), MethodType.SetSnippet.ToString());
            else
                XmlUtilities.SetAttribute(methodElement, Str(2749), MethodType.Snippet.ToString());

            XmlUtilities.SetAttribute(methodElement, Str(2802), name);
            XmlUtilities.SetAttribute(methodElement, Str(1243), body);
            XmlUtilities.SetAttribute(methodElement, Str(2406), language);

			Method method = new Method(entity, index, methodElement);

			return method;
        }

        #region Literal
        /// <summary>
        /// Determines if return value must be converted to the expected type, in the case of rule() methods.
        /// </summary>
        #endregion
        [ModelLevel((ModelLevel)2)]
        [DisplayName("Convert Return Type")]
        [Description("Determines if return value must be converted to the expected type, in the case of rule() methods.")]
        [Category("External Rule Method")]
        [ModelValue(true, NodeName = "convertReturnType")]
        public bool MustConvertReturnType
        {
            get
            {
                // Defaults to true when the attribute is absent, and the setter writes lowercase
                // text.
                return XmlUtilities.GetAttribute(this.Element, "convertReturnType", true);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "convertReturnType", value.ToString().ToLowerInvariant());
            }
        }

        #region Literal
        /// <summary>
        /// Determines reflection binding flags.
        /// </summary>
        #endregion
        [ModelLevel((ModelLevel)2)]
        [DisplayName("Binding Flags")]
        [Category("Model")]
        [Description("Determines reflection binding flags.")]
        [ModelValue(BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod)]
        [Editor(typeof(EnumEditor), typeof(UITypeEditor))]
        public BindingFlags BindingFlags
        {
            get
            {
                // Without the attribute, the default is instance, public and invoke-method
                // binding, the same value the ModelValue attribute declares.
                return XmlUtilities.GetAttribute(this.Element, "bindingFlags", BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "bindingFlags", value.ToString());
            }
        }

        #region Literal
        /// <summary>
        /// Determines how the method is bound to the declaring entity, in the case of rule() methods.
        /// </summary>
        #endregion
        [ModelValue(MethodBindingType.InstancePerType)]
        [ModelLevel((ModelLevel)2)]
        [DisplayName("Binding Type")]
        [Category("External Rule Method")]
        [Description("Determines how the method is bound to the declaring entity, in the case of rule() methods.")]
        public MethodBindingType BindingType
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "bindingType", MethodBindingType.InstancePerType);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "bindingType", value.ToString());
            }
        }

        #region Literal
        /// <summary>
        /// <para>Determines the rule Clr type name, in the case of rule() methods.</para>
        /// </summary>
        #endregion
        [ModelLevel((ModelLevel)2)]
        [Description("Determines the rule Clr type name, in the case of rule() methods.")]
        [ModelValue(DynamicDefaultValue = true, NodeName = "typeName")]
        [Category("External Rule Method")]
        [DisplayName("Rule Clr Type Name")]
        public string RuleClrTypeName
        {
            get
            {
                // Resolved only for rule methods, and only while the field is unset. Other methods
                // return null unless a value was assigned, and an empty stored type name falls to
                // the scripting rule type.
                if (this.ruleClrTypeName == null && this.methodType == MethodType.Rule)
                    this.ruleClrTypeName = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(this.Element, Str(870), typeof(GalreTo.Runtime.Rules.ScriptingRule).AssemblyQualifiedName), true);
                return this.ruleClrTypeName;
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "typeName", value);
                this.ruleClrTypeName = value;
            }
        }

        #region Literal
        /// <summary>
        /// Defines the collection of <see cref="Body"/> associated with this method. There is one body per language.
        /// </summary>
        #endregion
        [Description("Defines the collection of bodies associated with this method. There is one body per language.")]
        [Category("Model")]
        [DisplayName("Bodies")]
        [ModelLevel((ModelLevel)1)]
		public BodyCollection Bodies
        {
            get { return this.bodies; }
            private set { this.bodies = value; }
        }

        /// <summary>
        /// Gets a body for the specified language.
        /// </summary>
        /// <param name="language">The method body language.</param>
        /// <returns>The body or null.</returns>
        public Body GetBody(string language)
        {
            return GetBody(language, true);
        }

        /// <summary>
        /// Gets a body for the specified language.
        /// </summary>
        /// <param name="language">The method body language.</param>
        /// <param name="returnUnspecified">Determines if the body with an unspecified language is returned when no body matches the language.</param>
        /// <returns>The body or null.</returns>
        public Body GetBody(string language, bool returnUnspecified)
        {
            // An empty language maps to Str(123). When asked, and when the requested language is
            // not itself unspecified, a missing body falls back to the body under Str(123).
            if (string.IsNullOrEmpty(language))
                language = Str(123);

            Body body = this.Bodies[language];
            if (body != null)
                return body;

            if (!Body.IsUnspecifiedLanguage(language) && returnUnspecified)
            {
                body = this.Bodies[Str(123)];
            }

            return body;
        }

        internal BodyNode GetBodyNode(string language)
        {
            return this.GetBodyNode(language, true);
        }

        internal BodyNode GetBodyNode(string language, bool returnUnspecified)
        {
            // Same lookup and fallback as GetBody, applied to the parsed nodes kept by AddBody.
            if (string.IsNullOrEmpty(language))
                language = Str(123);

            BodyNode node;
            this.bodyNodes.TryGetValue(language, out node);
            if (node != null)
                return node;

            if (!Body.IsUnspecifiedLanguage(language) && returnUnspecified)
            {
                this.bodyNodes.TryGetValue(Str(123), out node);
            }

            return node;
        }

        /// <summary>
        /// Gets each body with its parsed statement, in the form the procedures are built from (by
        /// method type: load, search, count, delete, or store code).
        /// </summary>
        internal IList<MethodNamedBody> MethodBodies
        {
            get
            {
                List<MethodNamedBody> list = new List<MethodNamedBody>();
                foreach (Body body in this.Bodies)
                {
                    // Each body is paired with its own language's node without fallback, so a body
                    // whose parse failed is paired with null.
                    list.Add(MethodNamedBody.Create(this, body, this.GetBodyNode(body.Language, false)));
                }
                return list;
            }
        }

        internal SyntaxNodeCollection BodyNodes
        {
            get
            {
                // Builds a new collection on each call from the current parsed nodes.
                SyntaxNodeCollection nodes = new SyntaxNodeCollection();
                foreach (BodyNode bodyNode in this.bodyNodes.Values)
                {
                    nodes.Add(bodyNode);
                }
                return nodes;
            }
        }

        #region Literal
        /// <summary>
        /// Gets the base method defined by a parent entity.
        /// </summary>
        #endregion
		[Browsable(false)]
		public Method BaseMethod
		{
			get
			{
				// Returns null without an entity or for an entity that is not project-derived.
				// Well-known-type methods named Str(2553) or Str(1698) have no base method.
				if (this.baseMethod == null)
				{
					if (this.Entity == null)
						return null;
					if (!this.Entity.IsProjectDerived)
						return null;

					if ((int)this.MethodType == Val<int>(1318))
					{
						if (this.Name == Str(2553) || this.Name == Str(1698))
							return null;
					}

					// Ascendants are searched in order, and the first one holding a method with
					// the same signature key wins.
					foreach (Entity baseEntity in this.Entity.Ascendants)
					{
						this.baseMethod = this.SignatureKey != null ? baseEntity.Methods[this.SignatureKey] : null;
						if (this.baseMethod != null)
							break;
					}
                }

				return this.baseMethod;
			}
		}

		#region Literal
		/// <summary>
		/// Gets the collection of rules associated with this method.
		/// </summary>
		#endregion
        [ModelLevel((ModelLevel)1)]
        [DisplayName("Rules")]
		[Description("Defines the collection of rules associated with this method.")]
        [Category("Model")]
		public RuleCollection Rules
		{
            get { return this.rules; }
			private set { this.rules = value; }
        }

        #region Literal
        /// <summary>
        /// Gets the collection of settings associated with this method. Only used for rule() methods.
        /// </summary>
        #endregion
        [ModelLevel((ModelLevel)2)]
        [Description("Defines the collection of settings associated with this method. There is one body per language. Only used for rule() methods.")]
        [Category("External Rule Method")]
		[DisplayName("Settings")]
		public SettingCollection Settings
        {
            get { return this.settings; }
			private set { this.settings = value; }
        }

		#region Literal
		/// <summary>
		/// Defines the relation index, if the method is attached to a relation.
		/// </summary>
		#endregion
        [ModelLevel((ModelLevel)2)]
        [ModelValue(0)]
        [Category("Model")]
        [Description("Defines the relation index, if the method is attached to a relation.")]
        [DisplayName("Relation Index")]
		public int RelationIndex
		{
			get
			{
				return XmlUtilities.GetAttribute(this.Element, "relationIndex", 0);
			}
			set
			{
				// Clears the cached relation so the next read resolves it from the new index.
				this.relation = null;
                XmlUtilities.SetAttribute(this.Element, "relationIndex", value.ToString());
			}
		}

        #region Literal
        /// <summary>
        /// Defines the relation property name, if the method is attached to a relation.
        /// </summary>
        #endregion
        [DisplayName("Relation Property Name")]
        [Description("Defines the relation property name, if the method is attached to a relation.")]
        [ModelValue(null)]
        [ModelLevel((ModelLevel)2)]
        [Category("Model")]
		public string RelationPropertyName
		{
			get
			{
				return ConvertUtilities.Nullify(XmlUtilities.GetAttribute(this.Element, "relationPropertyName", (string)null), true);
			}
			set
			{
				this.relation = null;
                XmlUtilities.SetAttribute(this.Element, "relationPropertyName", value);
			}
		}

		private string RelationName
		{
			get
			{
				return ConvertUtilities.Nullify(XmlUtilities.GetAttribute(this.Element, "relationName", (string)null), true);
			}
		}

		#region Literal
		/// <summary>
		/// Defines the associated relation.
		/// </summary>
		#endregion
        [DisplayName("Relation")]
        [Description("Defines the associated relation.")]
        [Category("Model")]
        [ReadOnly(true)]
        [ModelLevel((ModelLevel)2)]
		public Relation Relation
		{
			get
			{
				if (this.relation == null)
				{
                    // A relation property name takes precedence. The property must exist in the
                    // entity's AllProperties, and the index must be below its relation count;
                    // failures are reported and give null.
                    if (this.RelationPropertyName != null)
                    {
                        Property property = this.Entity.AllProperties[this.RelationPropertyName];
                        if (property == null)
                        {
                            Project.Throw(this.Project, new CodeFluentException(this, ModelMessages.Format(Str(2065), this.RelationPropertyName, this.Entity.ClrFullTypeName)));
                            return null;
                        }

                        if (this.RelationIndex >= property.Relations.Count)
                        {
                            Project.Throw(this.Project, new CodeFluentException(this, ModelMessages.Format(Str(953), this.RelationPropertyName, this.Entity.ClrFullTypeName, this.RelationIndex)));
                            return null;
                        }

                        this.relation = property.Relations[this.RelationIndex];
                    }
                    else if (this.RelationName != null)
                    {
                        this.relation = this.Entity.Relations.Find(this.RelationName);
                        if (this.relation == null)
                        {
                            Project.Throw(this.Project, new CodeFluentException(this, ModelMessages.Format(Str(725), this.Entity.ClrFullTypeName, this.RelationName)));
                            return null;
                        }
                    }
                }
                return this.relation;
			}
			set
			{
				this.relation = value;
			}
		}

        #region Literal
        /// <summary>
        /// Determines if this method is defined by CodeFluent Entities.
        /// </summary>
        #endregion
        [DisplayName("Is System Defined")]
        [ModelLevel((ModelLevel)0)]
        [Description("Determines if this method is defined by CodeFluent Entities.")]
        [Category("Model")]
		public bool IsSystemDefined
		{
			get
			{
				return this.isSystemDefined;
			}

            internal set
            {
                this.isSystemDefined = value;
            }
        }

        #region Literal
        /// <summary>
        /// Determines if this method uses the Auto Starts With feature.
        /// </summary>
        #endregion
        [Category("Model")]
        [DisplayName("Is Auto Starts With")]
        [ModelLevel((ModelLevel)2)]
        [ModelValue(false, NodeName = "autoStartsWith")]
        [Description("Determines if this method uses the Auto Starts With feature.")]
        public bool IsAutoStartsWith
		{
			get
			{
				// Three-level default using the same attribute name: the project value, overridden
				// by the entity, overridden by the method.
				bool projectDefault = this.Project != null ? XmlUtilities.GetAttribute(this.Project.Element, Str(2048), false) : false;
				bool entityDefault = this.Entity != null ? XmlUtilities.GetAttribute(this.Entity.Element, Str(2048), projectDefault) : false;
                return XmlUtilities.GetAttribute(this.Element, Str(2048), entityDefault);
			}
			set
			{
                XmlUtilities.SetAttribute(this.Element, "autoStartsWith", value.ToString().ToLowerInvariant());
			}
		}

        #region Literal
        /// <summary>
        /// Defines a specific usage for automatic source table/view change.
        /// </summary>
        #endregion
        [Description("Defines a specific usage for automatic source table/view change.")]
        [Category("Model")]
        [ModelValue(MethodUsages.Unspecified)]
		[DisplayName("Usages")]
        [ModelLevel((ModelLevel)2)]
        public MethodUsages Usages
        {
			get
			{
				return XmlUtilities.GetAttribute(this.Element, "usages", MethodUsages.Unspecified);
			}
			set
			{
                XmlUtilities.SetAttribute(this.Element, "usages", value.ToString());
			}
        }

        #region Literal
        /// <summary>
        /// Determines if this method is inheritable.
        /// </summary>
        #endregion
        [DisplayName("Is Inheritable")]
        [ModelLevel((ModelLevel)2)]
        [Category("Model")]
		[ModelValue(true)]
        [Description("Determines if this method is inheritable.")]
        public bool IsInheritable
        {
			get
			{
				return XmlUtilities.GetAttribute(this.Element, "inheritable", true);
			}
			set
			{
                XmlUtilities.SetAttribute(this.Element, "inheritable", value.ToString().ToLowerInvariant());
			}
        }

        #region Literal
        /// <summary>
        /// Determines if this method has paging parameters.
        /// </summary>
        #endregion
		[Browsable(false)]
        public bool HasPagingParameters
		{
			get
			{
				// Needs at least three parameters: the first two must be int and the third
				// PageOptions, compared by full type name. Extra parameters after these are
				// allowed.
				if (this.Parameters.Count < 3)
					return false;
				if (this.Parameters[0].ClrFullTypeName != typeof(int).FullName)
					return false;
				if (this.Parameters[1].ClrFullTypeName != typeof(int).FullName)
					return false;
				if (this.Parameters[2].ClrFullTypeName != typeof(PageOptions).FullName)
					return false;

				return true;
			}
		}

		#region Literal
		/// <summary>
		/// Determines if the method has a <see cref="CodeFluent.Model.Code.MethodParameter.IsThis"/> parameter.
		/// </summary>
		/// <seealso cref="MethodParameter.IsThis"/>
		#endregion
		[Browsable(false)]
		public bool HasThis
		{
			get
			{
				// One parameter marked IsThis gives true and none gives false. More than one is
				// reported as an error and gives false.
				int count = 0;
				foreach (MethodParameter methodParameter in this.Parameters)
				{
					if (methodParameter.IsThis)
						count++;
				}

				if (count == 1)
					return true;
				else if (count == 0)
					return false;

				Project.Throw(this.Project, new CodeFluentException(this, ModelMessages.Format(Str(1728), this.Name)));
				return false;
			}
		}

		#region Literal
		/// <summary>
		/// Gets a computed readable name of this method. Used to disambiguate methods with the same name but with different parameters.
		/// </summary>
		#endregion
        [DisplayName("Unique Readable Name")]
        [Description("Defines a computed and readable name for this method. Used to disambiguate methods with the same name but with different parameters.")]
        [ModelLevel((ModelLevel)0)]
        [Category("UI")]
		public string UniqueReadableName
		{
			get
			{
				// Without name clashes, the plain name is returned. Methods sharing the name,
				// ignoring case, are ordered by signature key, and this method's position is
				// appended.
				string name = this.Name;

				if (this.Entity != null)
				{
					List<Method> sameNameMethods = new List<Method>();
					foreach (Method md in this.Entity.Methods)
					{
						if (string.Compare(md.Name, this.Name, StringComparison.OrdinalIgnoreCase) == 0)
						{
							sameNameMethods.Add(md);
						}
					}

					if (sameNameMethods.Count > 1)
					{
						// For example, Load(int) and Load(string) sort by their keys, giving
						// candidates Load0 and Load1. Each candidate is passed through
						// GetUniqueName against all method names.
						sameNameMethods.Sort(delegate(Method x, Method y) { return x.SignatureKey.CompareTo(y.SignatureKey); });

                        List<string> allMethodNames = new List<string>();
                        foreach (Method method in this.Entity.Methods)
                            allMethodNames.Add(method.Name);
                        name = ConvertUtilities.GetUniqueName(allMethodNames, this.Name + sameNameMethods.IndexOf(this), StringComparison.OrdinalIgnoreCase);
					}
				}
				return name;
			}
		}

		#region Literal
		/// <summary>
		/// Defines the level of syntax checking applied by the inference engine.
		/// </summary>
		#endregion
        [Category("Production")]
        [ModelLevel((ModelLevel)2)]
        [ModelValue(DefaultValuePath = "Project.Default{0}")]
		[DisplayName("Check Level")]
        [Description("Defines the level of syntax checking applied by the inference engine.")]
        public CheckLevel CheckLevel
        {
			get
			{
				// Resolved on first read for an attached method. A stored value is used as a
				// format string with the project default as argument {0}, then parsed as an enum
				// that falls back to the project default.
				if ((int)this.checkLevel == Val<int>(806) && !this.IsDetached)
				{
					string xmlValue = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(this.Element, Str(1747), (string)null), true);
					if (xmlValue != null)
						this.checkLevel = ConvertUtilities.ToEnum(string.Format(CultureInfo.CurrentCulture, xmlValue, this.Project.DefaultCheckLevel), this.Project.DefaultCheckLevel);
					else
						this.checkLevel = this.Project.DefaultCheckLevel;
				}
				return this.checkLevel;
			}
			set
			{
				this.checkLevel = value;
                XmlUtilities.SetAttribute(this.Element, Str(1747), value.ToString());
			}
		}

        [Browsable(false)]
		public bool IsDistinctSpecified
		{
			get
			{
				// True when the method stores the Str(2691) attribute, or when the entity or
				// project default turns distinct off.
				if (this.Element.Attributes[Str(2691)] != null)
					return true;
				if (this.Entity != null && this.Entity.DefaultMethodDistinct == false)
					return true;
				if (this.Project != null && this.Project.DefaultMethodDistinct == false)
					return true;
				return false;
			}
		}

        #region Literal
        /// <summary>
        /// Determines if parameters used by search all are automatically declared as ModelNullable when possible.
        /// </summary>
        #endregion
        [ModelLevel((ModelLevel)2)]
        [DisplayName("Auto Model Nullable Parameters")]
        [Description("Determines if parameters used by search all are automatically declared as ModelNullable when possible.")]
        [Category("Model")]
        [ModelValue(false)]
		public bool AutoModelNullableParameters
		{
			get
			{
				return XmlUtilities.GetAttribute(this.Element, "autoModelNullableParameters", false);
			}
			set
			{
                XmlUtilities.SetAttribute(this.Element, "autoModelNullableParameters", value.ToString().ToLowerInvariant());
			}
		}

        #region Literal
        /// <summary>
        /// Determines if this method is distinct.
        /// </summary>
        #endregion
        [Category("Persistence")]
        [ModelValue(DynamicDefaultValue = true, NodeName = "distinct")]
        [DisplayName("Is Distinct")]
        [ModelLevel((ModelLevel)2)]
        [Description("Determines if this method is distinct.")]
		public bool IsDistinct
		{
			get
			{
				// Rule, snippet, delete, count, raw and well-known methods are never distinct.
				// Load and undefined methods default to true, set loads and searches default to
				// false, and the attribute overrides these defaults.
				switch (this.InternalMethodType)
				{
					case MethodType.Rule:
					case MethodType.BodySnippet:
					case MethodType.SetBodySnippet:
					case MethodType.Snippet:
					case MethodType.SetSnippet:
					case MethodType.Delete:
					case MethodType.Count:
					case MethodType.Raw:
					case MethodType.WellKnown:
						return false;
					case MethodType.Undefined:
					case MethodType.Load:
						return XmlUtilities.GetAttribute(this.Element, Str(2691), true);
					case MethodType.SetLoad:
					case MethodType.Search:
						return XmlUtilities.GetAttribute(this.Element, Str(2691), false);
					// Type values outside the listed cases report true.
					default:
						return true;
				}
			}
			set
			{
                XmlUtilities.SetAttribute(this.Element, "distinct", value.ToString().ToLowerInvariant());
			}
		}

		public Procedure GetProcedure(string language, bool any)
		{
			// An empty language maps to Str(123). The first procedure's package and name select
			// the procedure, and the language picks the variant.
			if (string.IsNullOrEmpty(language))
				language = Str(123);

			if (this.Procedures.Count == 0)
				return null;

			return this.Procedures.Get(this.Procedures[0].Package, this.Procedures[0].Name, language, any);
        }

        #region Literal
        /// <summary>
        /// Gets the collection of procedures associated with this method.
        /// </summary>
        #endregion
        [Description("Defines the collection of procedures associated with this method.")]
        [DisplayName("Procedures")]
        [ModelLevel((ModelLevel)0)]
        [Category("Persistence")]
		public ProcedureCollection Procedures
		{
            get { return this.procedures; }
			private set { this.procedures = value; }
		}

		#region Literal
		/// <summary>
		/// <para>Determines the maximum number of items returned by this <see cref="Method"/>.</para>
		/// </summary>
		#endregion
		[ModelLevel((ModelLevel)2)]
        [Category("Persistence")]
		[DisplayName("Maximum Count")]
		[ModelValue(DynamicDefaultValue = true)]
        [Description("Defines the maximum number of items returned by this method.")]
		public long MaxCount
		{
			get
			{
				// Parsed from the attribute only while the cache holds NotSpecifiedMaxCount.
				if (this.maxCount == Method.NotSpecifiedMaxCount)
					this.ParseMaxCount();
				return this.maxCount;
			}
			set
			{
                // Writes the attribute and puts the cache back to the value the field starts with.
                XmlUtilities.SetAttribute(this.Element, Str(610), value.ToString());
				this.maxCount = Val<long>(2721);
			}
		}

        [Browsable(false)]
		public bool IsMaxCountPercentage
		{
            get { return this.isMaxCountPercentage; }
			private set { this.isMaxCountPercentage = value; }
		}

		protected override string SearchEngineExtract
		{
			get
			{
                // When the project's search options contain all Val<int>(163) bits, the base
                // extract is used unchanged.
                bool useContextualData;
                if (this.Project != null)
                    useContextualData = ((int)this.Project.SearchEngineOptions & Val<int>(163)) == Val<int>(163);
                else
                    useContextualData = false;

				if (useContextualData)
					return base.SearchEngineExtract;

				StringBuilder text = new StringBuilder();

                // Otherwise, the text is built from four attributes, with child nodes added for
                // every type except undefined, snippet and raw methods.
                this.ExtractXmlAttributes(text, new string[] { Str(1243), Str(1943), Str(2436), Str(2279) });

				switch (this.MethodType)
				{
					case MethodType.Undefined:
					case MethodType.BodySnippet:
					case MethodType.SetBodySnippet:
					case MethodType.Snippet:
					case MethodType.SetSnippet:
					case MethodType.Raw:
						break;
                    default:
                        this.ExtractXmlChildNodes(text);
                        break;
                }

				return text.ToString();
			}
		}

		#region Literal
		/// <summary>
		/// Determines if this method is a snippet method.
		/// </summary>
		#endregion
        [Browsable(false)]
		public bool IsSnippet
		{
			get
			{
                // Reads the type from InternalMethodType, so a stored attribute decides even after
                // ParseBody has claimed a type.
                return this.InternalMethodType == MethodType.BodySnippet || this.InternalMethodType == MethodType.SetBodySnippet || this.InternalMethodType == MethodType.SetSnippet || this.InternalMethodType == MethodType.Snippet;
			}
        }

        internal bool CreateDefaultForm
		{
			// True only while no default form is cached, the method is attached, the project asks
			// for default method forms, the method is not well-known, and its type is one of the
			// listed kinds.
			get { return this.defaultForm == null && !this.IsDetached && this.Project.MustCreateDefaultMethodForms && !this.IsWellKnown && (this.InternalMethodType == MethodType.Load || (int)this.InternalMethodType == Val<int>(749) || this.InternalMethodType == MethodType.Delete || (int)this.InternalMethodType == Val<int>(2626) || this.InternalMethodType == MethodType.BodySnippet || this.InternalMethodType == MethodType.SetBodySnippet || this.InternalMethodType == MethodType.Rule || (int)this.InternalMethodType == Val<int>(2944) || this.InternalMethodType == MethodType.SetLoad); }
		}

        [Browsable(false)]
        public Form DefaultForm
		{
			get
			{
				// The first form marked as default wins, then the first form in the collection.
				// Once a form is cached, CreateDefaultForm turns false and the cache is kept.
				if (this.CreateDefaultForm)
				{
					foreach (Form form in this.Forms)
					{
						if (form.IsDefault)
						{
							this.defaultForm = form;
							break;
						}
					}
					if (this.defaultForm == null && this.Forms.Count > 0)
						this.defaultForm = this.Forms[0];
				}

				return this.defaultForm;
			}
        }

        #region Literal
        /// <summary>
        /// Defines the collection of forms associated with this method.
        /// </summary>
        #endregion
        [Category("UI")]
        [Description("Defines the collection of forms associated with this method.")]
        [DisplayName("Forms")]
        [Editor("CodeFluent.Modeler.Design.FormCollectionEditor, CodeFluent.Modeler", typeof(UITypeEditor))]
        [ModelLevel((ModelLevel)1)]
        public FormCollection Forms
		{
			get
			{
				// A detached method gets a new, empty, ownerless collection on every read, so
				// forms added to it are not kept.
				if (this.IsDetached)
					return new FormCollection((Method)null);
                return this.forms;
			}
		}

		private void ParseMaxCount()
		{
			string xmlMaxCount = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(this.Element, Str(610), (string)null), true);
			// A trailing marker character on the stored value flags the count as a percentage. The
			// flag is set and the marker is stripped before the number is parsed, so "25" plus the
			// marker gives a count of 25 with IsMaxCountPercentage true. The flag is only ever set
			// here and is cleared when the marker is absent.
			this.IsMaxCountPercentage = false;
			// The marker is compared with the Val<int>(2961) value.
			if (xmlMaxCount != null && xmlMaxCount[xmlMaxCount.Length - 1] == Val<int>(2961))
			{
                this.IsMaxCountPercentage = true;
				xmlMaxCount = xmlMaxCount.Substring(0, xmlMaxCount.Length - 1);
			}
			// The default passed when converting the text is Val<long>(2681), the same value
			// TryGetDefaultValue reports for the Str(741) property.
			this.maxCount = ConvertUtilities.ToInt64(xmlMaxCount, Val<long>(2681));
		}

        #region Literal
        /// <summary>
        /// Determine if default methods inferred by CodeFluent Entities can be overriden.
        /// </summary>
        #endregion
        [Description("Determine if default methods inferred by CodeFluent can be overriden.")]
        [ModelLevel((ModelLevel)2)]
        [Category("Production")]
        [ModelValue(DefaultValuePath = "Entity.{0}")]
        [DisplayName("Allow Default Methods Override")]
		public bool AllowDefaultMethodsOverride
		{
			get
			{
                // The attribute wins. Otherwise the entity's value applies, and true is used
                // without an entity.
                return XmlUtilities.GetAttribute(this.Element, Str(1062), (this.Entity != null ? this.Entity.AllowDefaultMethodsOverride : true));
			}
			set
			{
                XmlUtilities.SetAttribute(this.Element, "allowDefaultMethodsOverride", value.ToString().ToLowerInvariant());
			}
		}

		string IMessageValue.GetValue(string @class, CultureInfo culture)
		{
            // Messages show the method name decamelized, instead of the raw identifier.
            return ConvertUtilities.Decamelize(this.Name);
		}

        private bool WriteBodyAsAttribute
        {
            get
            {
                // Snippets never write their body as an attribute. Other methods do so only with
                // exactly one body of unspecified language.
                if (this.IsSnippet)
                    return false;

                if (this.Bodies.Count == 1 && Body.IsUnspecifiedLanguage(this.Bodies[0].Language))
                    return true;

                return false;
            }
        }

        protected override void WriteStartElement(XmlWriter writer, ProjectSaveOptions options)
        {
            // Snippet and set-snippet methods are written under their own element names. All
            // others use the base element.
            switch (this.InternalMethodType)
            {
                case MethodType.Snippet:
                    writer.WriteStartElement(Str(1439), Str(3397), Str(3245));
                    break;
                case MethodType.SetSnippet:
                    writer.WriteStartElement(Str(1439), Str(904), Str(3245));
                    break;
                default:
                    base.WriteStartElement(writer, options);
                    break;
            }
        }

        protected override bool WriteAsChild(ProjectSaveOptions options)
        {
            if ((int)this.MethodType == Val<int>(1318) &&
                this.IsAutoGenerated &&
                this.Rules.Count == 0 &&
                this.Attributes.Count == 0 &&
                this.Messages.Count == 0)
                return false;
            return base.WriteAsChild(options);
        }

        private bool WriteBodyAsCData
        {
            get
            {
                // Only a snippet with exactly one body writes it as CDATA.
                return this.IsSnippet && this.Bodies.Count == 1;
            }
        }

        protected override void WriteChildNode(XmlWriter writer, Node node, ProjectSaveOptions options)
        {
            if (node is Body)
            {
                if (this.WriteBodyAsCData)
                {
                    // Indentation is added only when the original text contains a Val<int>(2626)
                    // or Val<int>(2314) char and the writer is an indented XmlTextWriter.
                    // Otherwise, the text is written as bare CDATA.
                    int newLineIndex = (this.Bodies[0].OriginalText == null ? -1 : this.Bodies[0].OriginalText.IndexOfAny(new char[] { (char)Val<int>(2626), (char)Val<int>(2314) }));
                    if (newLineIndex >= 0)
                    {
                        XmlTextWriter xwriter = writer as XmlTextWriter;
                        if (xwriter != null && xwriter.Formatting == Formatting.Indented)
                        {
                            try
                            {
                                int level = LineInfoXmlTextWriter.GetIndentationLevel(xwriter);
                                string indent = null;
                                // The indent is one level shallower than the current level. For
                                // example, level 3 with an indentation of 2 gives 4 indent chars,
                                // placed between a leading newline and the text.
                                if (level > 0)
                                    indent = new string(xwriter.IndentChar, xwriter.Indentation * (level - 1));
                                writer.WriteCData(Environment.NewLine + indent + this.Bodies[0].OriginalText + Environment.NewLine);
                                return;
                            }
                            catch
                            {
                            }
                        }
                    }
                    writer.WriteCData(this.Bodies[0].OriginalText);
                    return;
                }
                else if (this.WriteBodyAsAttribute)
                    return;
            }

            base.WriteChildNode(writer, node, options);
        }

        protected override bool MustNeverWriteAttribute(XmlAttribute attribute)
        {
            // The non-namespaced Str(1243) attribute is held back from the base writer, because
            // WriteAttributes writes the body itself when needed.
            if (string.IsNullOrEmpty(attribute.NamespaceURI) &&
                attribute.LocalName == Str(1243))
                return true;

            return base.MustNeverWriteAttribute(attribute);
        }

        protected override void WriteAttributes(XmlWriter writer, ProjectSaveOptions options)
        {
            // The name is written unless it starts with Str(94). Then come the body and raw text,
            // when written as attributes, and the language for a CDATA body with a specified
            // language.
            if (!this.Name.StartsWith(Str(94)))
                writer.WriteAttributeString(Str(2802), this.Name);

            if (this.WriteBodyAsAttribute)
            {
                writer.WriteAttributeString(Str(1243), this.Bodies[0].OriginalText);
                if (!string.IsNullOrEmpty(this.Bodies[0].RawText))
                    writer.WriteAttributeString(Str(1943), this.Bodies[0].RawText);
            }
            if (this.WriteBodyAsCData)
            {
                if (!Body.IsUnspecifiedLanguage(this.Bodies[0].Language))
                    writer.WriteAttributeString(Str(2406), this.Bodies[0].Language);
            }

            MethodType myType = this.InternalMethodType;
            // Only body-snippet types write their type here. Plain snippet types are already
            // identified by their element name.
            if (myType == MethodType.BodySnippet || myType == MethodType.SetBodySnippet)
                writer.WriteAttributeString(Str(2749), this.InternalMethodType.ToString());

            string xmlEditorAttributes = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(this.Element, Str(1350), (string)null), true);
            // Editor member attributes are written only when stored and different from Default,
            // compared ignoring case.
            if (xmlEditorAttributes != null && string.Compare(xmlEditorAttributes, EditorMemberAttributes.Default.ToString(), StringComparison.OrdinalIgnoreCase) != 0)
                this.WriteAttributeIfNotNull(writer, Str(1350), xmlEditorAttributes);

            this.WriteAttributeIfNotNull(writer, Str(1163), XmlUtilities.GetAttribute(this.Element, Str(1163), (string)null));

            base.WriteAttributes(writer, options);
        }

        #region AutoParameterSource

        internal class AutoParameterSource
        {
            /// <summary>
            /// Exactly one of these three is set, by the constructor used. Each member below checks
            /// them in a fixed order: property, then view property, then column.
            /// </summary>
            private Property property;
            private ViewProperty viewProperty;
            private GalreTo.Model.Persistence.Column column;

            public AutoParameterSource(Property property)
            {
                this.Property = property;
            }
            public AutoParameterSource(ViewProperty viewProperty)
            {
                this.ViewProperty = viewProperty;
            }
            public AutoParameterSource(GalreTo.Model.Persistence.Column column)
            {
                this.Column = column;
            }

            public GalreTo.Model.Persistence.Column GetColumn()
            {
                // Returns the column if one is set. A view property tries its own first column,
                // then its project property's. A plain property uses its first column, and null is
                // returned when none is found.
                if (this.Column != null)
                    return this.Column;
                if (this.ViewProperty != null)
                {
                    if (this.ViewProperty.Columns.Count > 0)
                        return this.ViewProperty.Columns[0];
                    if (this.ViewProperty.ProjectProperty != null && this.ViewProperty.ProjectProperty.Columns.Count > 0)
                        return this.ViewProperty.ProjectProperty.Columns[0];
                }
                if (this.Property != null && this.Property.Columns.Count > 0)
                    return this.Property.Columns[0];
                return null;
            }

            public Property Property
            {
                get { return this.property; }
                private set { this.property = value; }
            }
            public ViewProperty ViewProperty
            {
                get { return this.viewProperty; }
                private set { this.viewProperty = value; }
            }
            public GalreTo.Model.Persistence.Column Column
            {
                get { return this.column; }
                private set { this.column = value; }
            }

            public bool IsPersistent
            {
                get
                {
                    // Properties and view properties with project properties count as persistent
                    // when they have columns. Other view properties need columns or their own
                    // persistent flag, and a column always counts.
                    if (this.Property != null)
                        return this.Property.Columns.Count > 0;
                    if (this.ViewProperty != null)
                    {
                        if (this.ViewProperty.ProjectProperty != null)
                            return this.ViewProperty.ProjectProperty.Columns.Count > 0;
                        if (this.ViewProperty.Columns.Count > 0)
                            return true;
                        return this.ViewProperty.IsPersistent;
                    }
                    if (this.Column != null)
                        return true;
                    return false;
                }
            }

            public bool IsSearchable
            {
                get
                {
                    if (this.Property != null)
                        return this.Property.IsSearchable;
                    if (this.ViewProperty != null)
                        return this.ViewProperty.IsSearchable;
                    // Searchability comes from whichever source is set. A source with nothing set
                    // is not searchable.
                    return this.Column != null && this.Column.IsSearchable;
                }
            }

            public string Name
            {
                get
                {
                    if (this.Property != null)
                        return this.Property.Name;
                    if (this.ViewProperty != null)
                        return this.ViewProperty.Name;
                    if (this.Column != null)
                        return this.Column.Name;
                    return null;
                }
            }

            public string PropertyName
            {
                get
                {
                    // The property the source belongs to: the property itself, a view property's
                    // project property, or a column's property. A view property without a project
                    // property gives null.
                    if (this.Property != null)
                        return this.Property.Name;
                    if (this.ViewProperty != null)
                    {
                        if (this.ViewProperty.ProjectProperty != null)
                            return this.ViewProperty.ProjectProperty.Name;
                        return null;
                    }
                    if (this.Column != null && this.Column.Property != null)
                        return this.Column.Property.Name;
                    return null;
                }
            }

            public string ClrFullTypeName
            {
                get
                {
                    // Uses the property or view property type when available, then the column's
                    // property. Otherwise, the column's database type is mapped to a CLR type
                    // name.
                    if (this.Property != null)
                        return this.Property.ClrFullTypeName;
                    if (this.ViewProperty != null)
                        return this.ViewProperty.ClrFullTypeName;
                    if (this.Column != null)
                    {
                        if (this.Column.Property != null)
                            return this.Column.Property.ClrFullTypeName;
                        switch (this.Column.DbType)
                        {
                            case System.Data.DbType.AnsiString:
                            case System.Data.DbType.String:
                            case System.Data.DbType.AnsiStringFixedLength:
                            case System.Data.DbType.StringFixedLength:
                                return typeof(string).FullName;
                            case System.Data.DbType.Binary:
                                return typeof(byte[]).FullName;
                            case System.Data.DbType.Boolean:
                                return typeof(bool).FullName;
                            case System.Data.DbType.Byte:
                                return typeof(byte).FullName;
                            case System.Data.DbType.Currency:
                                return Str(2849);
                            case System.Data.DbType.Date:
                                return Str(2409);
                            case System.Data.DbType.DateTime:
                                return Str(663);
                            case System.Data.DbType.DateTime2:
                                return Str(691);
                            case System.Data.DbType.DateTimeOffset:
                                return typeof(DateTimeOffset).FullName;
                            case System.Data.DbType.Decimal:
                            case System.Data.DbType.VarNumeric:
                                return typeof(decimal).FullName;
                            case System.Data.DbType.Double:
                                return typeof(double).FullName;
                            case System.Data.DbType.Guid:
                                return typeof(Guid).FullName;
                            case System.Data.DbType.Int16:
                                return typeof(short).FullName;
                            case System.Data.DbType.Int32:
                                return typeof(int).FullName;
                            case System.Data.DbType.Int64:
                                return typeof(long).FullName;
                            case System.Data.DbType.Object:
                                return Str(2615);
                            case System.Data.DbType.SByte:
                                return typeof(sbyte).FullName;
                            case System.Data.DbType.Single:
                                return typeof(float).FullName;
                            case System.Data.DbType.Time:
                                return Str(1998);
                            case System.Data.DbType.UInt16:
                                return typeof(ushort).FullName;
                            case System.Data.DbType.UInt32:
                                return typeof(uint).FullName;
                            case System.Data.DbType.UInt64:
                                return typeof(ulong).FullName;
                            case System.Data.DbType.Xml:
                                return Str(2682);
                        }
                    }
                    // A column whose database type is not mapped, or a source with nothing set,
                    // gives null.
                    return null;
                }
            }

            public static IEnumerable<Method.AutoParameterSource> Enumerate(Method method, bool includeAllProperties, GalreTo.Model.Persistence.Table table, View view)
            {
                // Source precedence is a table's columns, then a view's properties, then all
                // properties when asked, and otherwise the entity's own properties. Metadata
                // properties are skipped in both property cases.
                if (table != null)
                {
                    foreach (GalreTo.Model.Persistence.Column column in table.Columns)
                        yield return new AutoParameterSource(column);
                }
                else if (view != null)
                {
                    foreach (ViewProperty vp in view.Properties)
                    {
                        yield return new AutoParameterSource(vp);
                    }
                }
                else if (includeAllProperties)
                {
                    foreach (Property ap in method.Entity.AllProperties)
                    {
                        if (ap.IsMetaData)
                            continue;
                        yield return new AutoParameterSource(ap);
                    }
                }
                else
                {
                    foreach (Property p in method.Entity.Properties)
                    {
                        if (p.IsMetaData)
                            continue;
                        yield return new AutoParameterSource(p);
                    }
                }
            }
        }

        #endregion
    }
}
