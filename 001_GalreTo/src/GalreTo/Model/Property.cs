/*
 * Models one property of an entity in a project tree built from XML. Each constructor resets the
 * per-kind child index counters. The XML-bound constructors then call Init, which attaches the
 * property to its entity, reads one attribute and loads child nodes. Renderer and rule children
 * are routed into their own collections and numbered from their own counters, and the save
 * overrides choose the element name and decide whether the property is written. Two static tables
 * of reserved names are filled once per type. IsReservedName checks one of them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Xml;
using System.Reflection;

using GalreTo.Runtime;
using GalreTo.Runtime.UI;
using GalreTo.Runtime.Utilities;

using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Code;
using GalreTo.Model.UI;
using GalreTo.Model.Common.Naming;

namespace GalreTo.Model
{
    /// <summary>
    /// Represents a CodeFluent entity property.
    /// </summary>
    [DebuggerDisplay("{NodeType}, Name={Name}, ClrFullTypeName={ClrFullTypeName}, Entity={Entity.ClrFullTypeName}")]    
    public partial class Property : KeyNode<string>,
        IDynamicDefaultValueProvider,
        IClrAssemblyName,
        IClrFullTypeNamedObject,
        IDisplayNamedObject,
        IEditableNamedObject,
        IFullNamedObject,
        INamedObject,
        IUniqueNamedObject,
        IComparable<Property>,
        IEquivalent<Property>,
        IMessageValue,
        IPartTypedObject,
        IProjectNode,
        IRuleCollectionNode,
        ITypedObject,
        IComparable,
        IRendererCollectionNode
    {
        /// <summary>
        /// Public marker for a maximum length that has not been set.
        /// </summary>
        public const int UnspecifiedMaxLength = int.MaxValue;

        internal const string ElementNameString = "property";

        internal const string SpecialType = "rowversion";

        /// <summary>
        /// One below UnspecifiedMaxLength (2147483646 against 2147483647), so an internal
        /// "unspecified" value can be told apart from the public one.
        /// </summary>
        internal const int InternalUnspecifiedMaxLength = int.MaxValue - 1;

        /// <summary>
        /// Fixed name for the unspecified property; Write skips any property whose IsUnspecified is
        /// true.
        /// </summary>
        public const string UnspecifiedPropertyName = "Unspecified";

        private Hashtable _cache;
        private Hashtable _secondaryCache;
        /// <summary>
        /// Owning entity, set by Init from the constructor argument; the parameterless constructor
        /// leaves it null.
        /// </summary>
        private Entity _entity;
        private Enumeration _enumeration;
        private RelationCollection _relations;
        private UserType _userType;
        private FieldCollection _fields;
        private PropertyCollection _properties;
        private Type _clrType;
        private bool _typeResolved;
        /// <summary>
        /// Readonly, so only a constructor can assign it; only the PropertyInfo overload does, and
        /// every other constructor leaves it null.
        /// </summary>
        private readonly PropertyInfo _metaData;
        private bool _isCollection;
        private View _view;
        private string _name;
        private string _typeName;
        private string _defaultValue;
        private string _persistenceName;
        private bool _uiTypeSet;
        private UIType _uiType;
        private bool _isNullable;
        private bool _isReadOnly;
        private string _displayName;
        private string _description;
        private string _clrName;
        private string _dbTypeName;
        private DbType _dbType;
        private Set _set;
        private Entity _typeEntity;
        /// <summary>
        /// Nullable, so null can stand for "not set" apart from an explicit true or false.
        /// </summary>
        private bool? _persistent;
        private bool _isLoading;
        private string _expression;
        private object _tag;
        private XmlElement _sourceElement;
        private ViewProperty _viewProperty;
        private bool _isIncluded;
        private string _comment;

        #region Reserved names

        /// <summary>
        /// Used as a set: keys are the names and values are null. It compares with the current
        /// culture and ignores case.
        /// </summary>
        private static readonly Hashtable _propertyReservedNames;

        /// <summary>
        /// Runs once before first use of the type. The Adds to _privatePropertyReservedNames work
        /// although that field is declared further down, because static field initializers run
        /// before the static constructor body.
        /// </summary>
        static Property()
        {
            // Hashtable.Add throws on a duplicate key. Every name added below must therefore
            // differ from the others ignoring case, or type initialization fails and the type
            // becomes unusable.
            _propertyReservedNames = new Hashtable(StringComparer.CurrentCultureIgnoreCase);
            // Each name is fetched at run time from SytaRa.License.Handler by an integer index,
            // using this assembly.
            _propertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(717, Assembly.GetExecutingAssembly()), null);
            _propertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(2455, Assembly.GetExecutingAssembly()), null);
            _propertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(1168, Assembly.GetExecutingAssembly()), null);
            _propertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(3164, Assembly.GetExecutingAssembly()), null);
            _propertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(2461, Assembly.GetExecutingAssembly()), null);
            _propertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(3237, Assembly.GetExecutingAssembly()), null);
            _propertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(528, Assembly.GetExecutingAssembly()), null);
            _propertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(377, Assembly.GetExecutingAssembly()), null);
            _propertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(1860, Assembly.GetExecutingAssembly()), null);
            _propertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(104, Assembly.GetExecutingAssembly()), null);
            _propertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(1618, Assembly.GetExecutingAssembly()), null);
            _propertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(1493, Assembly.GetExecutingAssembly()), null);
            _propertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(481, Assembly.GetExecutingAssembly()), null);
            _propertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(715, Assembly.GetExecutingAssembly()), null);

            // This second set uses ordinal, case-insensitive comparison, unlike the culture-based
            // Hashtable above. IsReservedName does not consult it.
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(1480, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(2436, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(699, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(3377, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(2682, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(290, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(950, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(1930, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(2354, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(2213, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(2399, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(2467, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(2414, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(2025, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(1060, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(584, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(3005, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(3445, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(2215, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(1913, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(616, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(3380, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(1887, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(1341, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(253, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(2589, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(1489, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(2375, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(419, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(995, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(2103, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(2816, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(3065, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(2263, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(2225, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(2464, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(663, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(691, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(1769, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(2409, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(1998, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(2317, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(498, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(1759, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(327, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(2849, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(1297, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(3428, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(824, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(2762, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(2983, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(1773, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(2663, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(1311, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(3314, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(1576, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(3312, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(1484, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(2403, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(3364, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(19, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(2655, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(3067, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(1352, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(3067, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(1261, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(3239, Assembly.GetExecutingAssembly()));
            _privatePropertyReservedNames.Add(SytaRa.License.Handler.GetValue<string>(2615, Assembly.GetExecutingAssembly()));
        }
        #endregion

        /// <summary>
        /// Initialized at type load before the static constructor body runs, so it is never null
        /// when the Adds above execute.
        /// </summary>
        private static readonly DistinctDictionary<string> _privatePropertyReservedNames =
            new DistinctDictionary<string>(StringComparer.OrdinalIgnoreCase);

        #region UIRenderers

        /// <summary>
        /// Renderer children routed here by AddingChildNode and numbered from _rendererIndex.
        /// </summary>
        private RendererCollection _uiRenderers;

        #endregion

        #region Rules

        /// <summary>
        /// Rule children routed here by AddingChildNode; GetNextIndex numbers them from _viewIndex.
        /// </summary>
        private RuleCollection _rules;

        #endregion

        /// <summary>
        /// Default serialization mode: an integer from the license handler, cast to the enum.
        /// </summary>
        PersistenceSerializationMode _persistenceSerializationMode =
            (PersistenceSerializationMode)SytaRa.License.Handler.GetValue<int>(2937, Assembly.GetExecutingAssembly());

        /// <summary>
        /// -1 marks a position not yet assigned. Init overwrites _projectIndex with the index
        /// passed to the constructor.
        /// </summary>
        int _projectIndex = -1;
        int _entityIndex = -1;
        int _specificPropertyIndex = -1;
        /// <summary>
        /// Starting values for length, precision and scale come from the license handler by index.
        /// </summary>
        int _maxLength = SytaRa.License.Handler.GetValue<int>(1756, Assembly.GetExecutingAssembly());
        int _precision = SytaRa.License.Handler.GetValue<int>(203, Assembly.GetExecutingAssembly());
        int _scale = SytaRa.License.Handler.GetValue<int>(203, Assembly.GetExecutingAssembly());
        /// <summary>
        /// Next-index counters used by GetNextIndex, one increment per child handed out.
        /// </summary>
        int _viewIndex = 0;
        int _expressionIndex = 0;
        int _rendererIndex = 0;
        /// <summary>
        /// These index fields start at -1 to mean not assigned.
        /// </summary>
        int _stringIndex = -1;
        int _maxLengthIndex = -1;
        int _lengthIndex = -1;
        int _sortIndex = -1;

        /// <summary>
        /// Base registration happens first through the base constructor. The counters are zeroed
        /// and Init then binds the entity and loads children.
        /// </summary>
        internal Property(Entity entity, int index, XmlElement element) : base(entity, index, element)
        {
            // The counters are zeroed before Init, because Init loads child nodes and GetNextIndex
            // numbers them from these fields.
            _expressionIndex = 0;
            _rendererIndex = 0;
            _viewIndex = 0;

            Init(entity, index, element);
        }

        /// <summary>
        /// Same as the first overload, but passes the register flag on to the base constructor.
        /// </summary>
        internal Property(Entity entity, int index, XmlElement element, bool register) : base(entity, index, element, register)
        {
            _expressionIndex = 0;
            _rendererIndex = 0;
            _viewIndex = 0;

            Init(entity, index, element);
        }

        /// <summary>
        /// Overload for a property backed by a CLR member; it is the only constructor that sets
        /// _metaData.
        /// </summary>
        internal Property(Entity entity, int index, XmlElement element, PropertyInfo info) : base(entity, index, element)
        {
            _expressionIndex = 0;
            _rendererIndex = 0;
            _viewIndex = 0;

            // the property represents a CLR member
            _metaData = info;

            // init property
            Init(entity, index, element);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Property"/> class.
        /// </summary>
        public Property()
        {
            // Builds a detached property with no entity or XML element. Init is not called, so the
            // collections are created here directly.
            _expressionIndex = 0;
            _rendererIndex = 0;
            _viewIndex = 0;

            _uiRenderers = new RendererCollection(this);
            // The field collection is created with a null argument, since no owner is available
            // here.
            _fields = new FieldCollection(null);
            _rules = new RuleCollection(this);
            _relations = new RelationCollection();

            // Starts with the UndefinedName placeholder until a real name is assigned.
            _name = UndefinedName;
            RecomputeUniqueIds();
            // Reset to -1 after RecomputeUniqueIds, so the new property has no project position.
            _projectIndex = -1;
        }

        /// <summary>
        /// Returns true when the name is in the culture-insensitive table or Method.IsWellKnownName
        /// accepts it. For example, any casing of a name in the table matches.
        /// </summary>
        public static bool IsReservedName(string name)
        {
            // A null name throws ArgumentNullException, with the parameter name taken from the
            // license handler, rather than returning false.
            if (name == null)
            {
                throw new ArgumentNullException(SytaRa.License.Handler.GetValue<string>(2802, Assembly.GetExecutingAssembly()));
            }

            // Case-insensitive lookup, so a name matching a table entry in any casing is reserved.
            if (_propertyReservedNames.ContainsKey(name))
            {
                return true;
            }

            // Names already reserved for methods count as reserved for properties too.
            if (Method.IsWellKnownName(name))
            {
                return true;
            }

            return false;
        }

        #region Init Element

        /// <summary>
        /// Shared setup for the XML-bound constructors.
        /// </summary>
        void Init(Entity entity, int index, XmlElement element)
        {
            // A property must belong to an entity; null throws an internal exception before any
            // field is touched.
            if (entity == null)
            {
                throw new CodeFluentInternalException();
            }

            // Each call builds a fresh relation collection, so relations from an earlier state are
            // not kept.
            _relations = new RelationCollection();
            this._entity = entity;
            // The constructor's index becomes the project position that the parameterless
            // constructor leaves at -1.
            this._projectIndex = index;

            // Reads a boolean attribute from the element into IsComputed; it is false when the
            // attribute is absent.
            IsComputed = XmlUtilities.GetAttribute(element, SytaRa.License.Handler.GetValue<string>(1183, Assembly.GetExecutingAssembly()), false);

            // Runs last, after the entity and counters are ready, because loading children goes
            // through AddingChildNode and GetNextIndex.
            LoadChildNodes();
        }
        #endregion

        /// <summary>
        /// The key is the current Name, so keyed lookups follow renames.
        /// </summary>
        public override string Key
        {
            get { return Name; }
        }

        #region Overrides of Node

        /// <summary>
        /// Returns true when the child was taken into this property's own collections. Renderers
        /// and rules are claimed here, and anything else goes to the base behaviour.
        /// </summary>
        protected internal override bool AddingChildNode(Node child)
        {
            // The renderer test comes before the rule test; a child is taken by the first type it
            // matches.
            var renderer = child as Renderer;
            if (renderer != null)
            {
                Renderers.Add(renderer);
                return true;
            }

            var rule = child as Rule;
            if (rule != null)
            {
                Rules.Add(rule);
                return true;
            }

            // Not a renderer or rule, so the base class decides and returns its own result.
            return base.AddingChildNode(child);
        }

        /// <summary>
        /// Mirrors AddingChildNode. For renderers and rules, the result is whatever the
        /// collection's Remove returns, false if the child was not in it.
        /// </summary>
        protected internal override bool RemovingChildNode(Node child)
        {
            var renderer = child as Renderer;
            if (renderer != null)
            {
                return Renderers.Remove(renderer);
            }

            var rule = child as Rule;
            if (rule != null)
            {
                return this.Rules.Remove(rule);
            }
            // Other node types are left to the base class.
            return base.RemovingChildNode(child);
        }

        /// <summary>
        /// Hands out the next position for a child and post-increments the chosen counter. For
        /// example, the first renderer gets 0 and the second gets 1, independent of rule numbering.
        /// </summary>
        internal override int GetNextIndex(Node child)
        {
            // Renderers use their own counter.
            if (child is Renderer)
            {
                return _rendererIndex++;
            }
            else if (child is Rule)
            {
                // Rules are numbered from _viewIndex.
                return _viewIndex++;
            }
            else
            {
                // Every other child kind shares _expressionIndex.
                return _expressionIndex++;
            }
        }

        /// <summary>
        /// The base child nodes are prepared first, and then the renderer and rule collections are
        /// merged into ChildNodes, in that order.
        /// </summary>
        protected internal override void EnsureChildNodes()
        {
            base.EnsureChildNodes();

            ChildNodes.EnsureChildNodes(Renderers);
            ChildNodes.EnsureChildNodes(Rules);
        }

        #endregion

        /// <summary>
        /// Name of the XML element this node saves as, taken from ElementNameString.
        /// </summary>
        public override string ElementName
        {
            get { return ElementNameString; }
        }

        #region Xml Creation

        /// <summary>
        /// Builds a new, unattached element for a property with the given name and data type.
        /// </summary>
        internal static XmlElement CreateXmlElement(Project project, string name, string dataType)
        {
            // The element is created from the project's owner document, so it can be inserted into
            // that same document. The name and namespace parts come from the license handler.
            XmlElement element = project.Element.OwnerDocument.CreateElement(SytaRa.License.Handler.GetValue<string>(1439, Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<string>(236, Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<string>(3245, Assembly.GetExecutingAssembly()));
            // The property name and data type are stored as two attributes, whose names are
            // fetched from the license handler.
            XmlUtilities.SetAttribute(element, SytaRa.License.Handler.GetValue<string>(2802, Assembly.GetExecutingAssembly()), name);
            XmlUtilities.SetAttribute(element, SytaRa.License.Handler.GetValue<string>(870, Assembly.GetExecutingAssembly()), dataType);

            return element;
        }
        #endregion

        #region Save

        /// <summary>
        /// In free syntax the element is named after the property itself. Otherwise the base
        /// element name is used.
        /// </summary>
        protected override void WriteStartElement(XmlWriter writer, ProjectSaveOptions options)
        {
            if (IsFreeSyntax(options))
            {
                // ConvertUtilities.GetValidXmlName turns the property name into a usable XML
                // element name, since property names are not checked against XML naming rules
                // here.
                writer.WriteStartElement(ConvertUtilities.GetValidXmlName(this.Name));
            }
            else
            {
                base.WriteStartElement(writer, options);
            }
        }

        /// <summary>
        /// When IsMetaData is true, the property is not written as a child. Otherwise the base
        /// class decides.
        /// </summary>
        protected override bool WriteAsChild(ProjectSaveOptions options)
        {
            if (IsMetaData)
            {
                return false;
            }
            return base.WriteAsChild(options);
        }

        /// <summary>
        /// An unspecified property writes nothing and returns false. All others are written by the
        /// base class.
        /// </summary>
        protected override bool Write(XmlWriter writer, ProjectSaveOptions options)
        {
            if (this.IsUnspecified)
                return false;
            return base.Write(writer, options);
        }

        #endregion
    }
}
