/*
 * Describes one kind of designer model node: its CLR type name, node type, display name and the
 * columns the designer shows for it. A static, sorted table of known concepts is built on first
 * use and searched by node type, CLR type or name. The available columns come from reflecting the
 * CLR type's property descriptors. Child concepts are found by matching those columns' types
 * against the collection types of other known concepts. Each concept also keeps a serializable
 * list of chosen columns, with mandatory columns that cannot be removed and that AllColumns lists
 * first. Ordering is by category then name, while equality and hashing use only TypeName.
 */
namespace GalreTo.Modeler.Design
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.Xml.Serialization;

    using GalreTo.Model;
    using GalreTo.Model.Common;
    using GalreTo.Model.Common.Design;
    using GalreTo.Model.Code;
    using GalreTo.Model.Design;
    using GalreTo.Model.UI;
    using GalreTo.Runtime.Utilities;
    using GalreTo.Model.UI.ControlDefinitions;

    /// <summary>
    /// Serialized as an XML "concept" element carrying typeName, name and nodeType attributes plus
    /// the chosen columns, while cached reflection data is rebuilt on demand.
    /// </summary>
    [DebuggerDisplay("Name:{Name}")]
    [XmlType("concept")]
    public class ModelConcept : IComparable, IComparable<ModelConcept>, IEquatable<ModelConcept>, ICloneable
    {
        /// <summary>
        /// Built on the first read of KnownConcepts and then reused, so every lookup scans the same
        /// sorted array.
        /// </summary>
        private static ModelConcept[] _knownConcepts;

        /// <summary>
        /// Columns reflected from ConceptType, sorted, and filled once by LoadAvailableColumns;
        /// clones share this list by reference.
        /// </summary>
        private List<ModelConceptColumn> _availableColumns;

        /// <summary>
        /// Columns chosen for display, kept in insertion order and serialized through the Columns
        /// property.
        /// </summary>
        private List<ModelConceptColumn> _columns;

        /// <summary>
        /// Set by the private constructor but left null by the parameterless one, so a deserialized
        /// concept borrows the list from the known concept with the same TypeName.
        /// </summary>
        private List<string> _mandatoryColumns;

        /// <summary>
        /// Cache for ChildConcepts, built once per instance and not copied by Clone.
        /// </summary>
        private ModelConcept[] _childConcepts;

        private string _category;

        /// <summary>
        /// Both types are resolved from strings on first use and cached; for Project and Window the
        /// collection type is never resolved and stays null.
        /// </summary>
        private Type _conceptType;
        private Type _conceptCollectionType;

        // XmlSerializer needs it
        public ModelConcept()
        {
            // Only the column list is created here, so the mandatory list stays null until
            // LoadMandatoryColumns fills it.
            _columns = new List<ModelConceptColumn>();
        }

        /// <summary>
        /// Builds a known concept; every entry in KnownConcepts passes null for name, so all known
        /// names come from the derivation below.
        /// </summary>
        private ModelConcept(string typeName, NodeType nodeType, string name, params string[] mandatoryColumns)
            : this()
        {
            if (typeName == null)
            {
                throw new ArgumentNullException("typeName");
            }

            this.NodeType = nodeType;
            this.TypeName = typeName;
            if (name == null)
            {
                // The name is the short type name, decamelized and lowercased, and it feeds
                // DisplayName, AsCollectionDisplayName, sorting and lookup by name.
                name = ConvertUtilities.Decamelize(AssemblyUtilities.GetName(typeName)).ToLowerInvariant();
            }
            this.Name = name;

            // A call with no trailing arguments, as for Reference and Setting, yields an empty
            // array, which gives an empty list; only an explicit null array reaches the else
            // branch.
            if (mandatoryColumns != null)
            {
                _mandatoryColumns = new List<string>(mandatoryColumns);
            }
            else
            {
                _mandatoryColumns = new List<string>();
            }
        }

        /// <summary>
        /// Linear scan returning the first match, and a node type with no known concept raises
        /// CodeFluentInternalException instead of returning null.
        /// </summary>
        public static ModelConcept GetKnownConcept(NodeType type)
        {
            foreach (ModelConcept concept in KnownConcepts)
            {
                if (concept.NodeType == type)
                {
                    return concept;
                }
            }
            throw new CodeFluentInternalException();
        }

        /// <summary>
        /// Comparing ConceptType resolves each scanned concept's CLR type until a match is found;
        /// an unknown type throws CodeFluentInternalException.
        /// </summary>
        public static ModelConcept GetKnownConcept(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            foreach (ModelConcept concept in KnownConcepts)
            {
                if (concept.ConceptType == type)
                {
                    return concept;
                }
            }
            throw new CodeFluentInternalException();
        }

        /// <summary>
        /// Matches ordinally and ignoring case, so "Entity" and "entity" find the same concept.
        /// </summary>
        public static ModelConcept GetKnownConcept(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            foreach (ModelConcept concept in KnownConcepts)
            {
                if (String.Compare(concept.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return concept;
                }
            }
            throw new CodeFluentInternalException();
        }

        public static ModelConcept[] KnownConcepts
        {
            get
            {
                if (_knownConcepts == null)
                {
                    List<ModelConcept> list = new List<ModelConcept>();

                    // Each entry names its CLR type by assembly-qualified name so ConceptType can
                    // resolve it later, followed by its node type and the names of its mandatory
                    // columns.
                    list.Add(new ModelConcept(typeof(GalreTo.Model.Attribute).AssemblyQualifiedName, NodeType.Attribute, null, "Name"));
                    list.Add(new ModelConcept(typeof(GalreTo.Model.UI.Application).AssemblyQualifiedName, NodeType.Application, null, "Name"));
                    list.Add(new ModelConcept(typeof(AttributeArgument).AssemblyQualifiedName, NodeType.AttributeArgument, null, "Name"));
                    list.Add(new ModelConcept(typeof(Body).AssemblyQualifiedName, NodeType.Body, null, "Language"));
                    list.Add(new ModelConcept(typeof(GalreTo.Model.Category).AssemblyQualifiedName, NodeType.Category, null, "Name"));
                    list.Add(new ModelConcept(typeof(Column).AssemblyQualifiedName, NodeType.Column, null, "ModelIndex"));
                    list.Add(new ModelConcept(typeof(Control).AssemblyQualifiedName, NodeType.Control, null, "Name"));
                    list.Add(new ModelConcept(typeof(ControlDefinition).AssemblyQualifiedName, NodeType.ControlDefinition, null, "Name"));
                    list.Add(new ModelConcept(typeof(Culture).AssemblyQualifiedName, NodeType.Culture, null, "Name"));
                    // The public static instances are added themselves, so GetKnownConcept returns
                    // the same objects as the EntityConcept and similar fields.
                    list.Add(ModelConcept.EntityConcept);
                    list.Add(ModelConcept.EnumerationConcept);
                    list.Add(ModelConcept.EnumerationValueConcept);
                    list.Add(new ModelConcept(typeof(Field).AssemblyQualifiedName, NodeType.Field, null, "Name"));
                    list.Add(new ModelConcept(typeof(GalreTo.Model.UI.Form).AssemblyQualifiedName, NodeType.Form, null, "Name"));
                    list.Add(ModelConcept.InstanceConcept);
                    list.Add(new ModelConcept(typeof(InstanceValue).AssemblyQualifiedName, NodeType.InstanceValue, null, "Name"));
                    list.Add(new ModelConcept(typeof(Message).AssemblyQualifiedName, NodeType.Message, null, "Name"));
                    list.Add(ModelConcept.MethodConcept);
                    list.Add(new ModelConcept(typeof(MethodParameter).AssemblyQualifiedName, NodeType.MethodParameter, null, "Name"));
                    // Producer is the only concept here with two mandatory columns, Name and
                    // TypeName.
                    list.Add(new ModelConcept(typeof(Producer).AssemblyQualifiedName, NodeType.Producer, null, "Name", "TypeName"));
                    list.Add(new ModelConcept(typeof(Project).AssemblyQualifiedName, NodeType.Project, null, "DefaultNamespace"));
                    list.Add(ModelConcept.PropertyConcept);
                    // Reference and Setting declare no mandatory columns, so all their columns are
                    // removable.
                    list.Add(new ModelConcept(typeof(Reference).AssemblyQualifiedName, NodeType.Reference, null));
                    list.Add(new ModelConcept(typeof(Renderer).AssemblyQualifiedName, NodeType.Renderer, null, "Name"));
                    list.Add(ModelConcept.RuleConcept);
                    list.Add(new ModelConcept(typeof(Setting).AssemblyQualifiedName, NodeType.Setting, null));
                    list.Add(new ModelConcept(typeof(Stylesheet).AssemblyQualifiedName, NodeType.Stylesheet, null, "Name"));
                    list.Add(new ModelConcept(typeof(Surface).AssemblyQualifiedName, NodeType.Surface, null, "Name"));
                    list.Add(new ModelConcept(typeof(Tab).AssemblyQualifiedName, NodeType.Tab, null, "Name"));
                    list.Add(new ModelConcept(typeof(UserType).AssemblyQualifiedName, NodeType.UserType, null, "Name"));
                    list.Add(new ModelConcept(typeof(View).AssemblyQualifiedName, NodeType.View, null, "Name"));
                    list.Add(new ModelConcept(typeof(ViewProperty).AssemblyQualifiedName, NodeType.ViewProperty, null, "Name"));

                    // Sorting calls CompareTo, which reads Category and therefore resolves the CLR
                    // type of every known concept at this point.
                    list.Sort();
                    _knownConcepts = list.ToArray();
                }

                return _knownConcepts;
            }
        }

        /// <summary>
        /// These instances are built during type initialization, before any read of KnownConcepts,
        /// so the list can safely include them.
        /// </summary>
        public static readonly ModelConcept EntityConcept = new ModelConcept(typeof(Entity).AssemblyQualifiedName, NodeType.Entity, null, "Name");
        public static readonly ModelConcept EnumerationConcept = new ModelConcept(typeof(Enumeration).AssemblyQualifiedName, NodeType.Enumeration, null, "Name");
        public static readonly ModelConcept EnumerationValueConcept = new ModelConcept(typeof(EnumerationValue).AssemblyQualifiedName, NodeType.EnumerationValue, null, "Value");
        public static readonly ModelConcept MethodConcept = new ModelConcept(typeof(Method).AssemblyQualifiedName, NodeType.Method, null, "Name");
        public static readonly ModelConcept PropertyConcept = new ModelConcept(typeof(Property).AssemblyQualifiedName, NodeType.Property, null, "OriginalTypeName");
        public static readonly ModelConcept InstanceConcept = new ModelConcept(typeof(Instance).AssemblyQualifiedName, NodeType.Instance, null, "EntityKey");
        public static readonly ModelConcept RuleConcept = new ModelConcept(typeof(Rule).AssemblyQualifiedName, NodeType.Rule, null, "EditorTypeName");

        [XmlAttribute("typeName")]
        public string TypeName { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("nodeType")]
        public NodeType NodeType { get; set; }

        public string XPathName
        {
            get { return Model.Node.GetXPathName(this.NodeType); }
        }

        /// <summary>
        /// Set only on the clones produced by ChildConcepts and null on known concepts, so
        /// AsChildDisplayName returns null for them.
        /// </summary>
        [XmlIgnore]
        public ModelConceptColumn AsChildColumn { get; private set; }

        [XmlIgnore]
        public ModelConcept AsChildParent { get; private set; }

        public Node CreateNewInstance()
        {
            // The CLR type must have a public parameterless constructor and derive from Node, or
            // the call or cast throws.
            return (Node)Activator.CreateInstance(this.ConceptType);
        }

        public string AsCollectionDisplayName
        {
            get
            {
                // EnumerationValue is special-cased to "Values" instead of pluralizing its derived
                // name.
                if (this.NodeType == NodeType.EnumerationValue)
                {
                    return "Values";
                }
                // The name is pluralized with the invariant culture and its first character
                // uppercased; a null or empty plural is returned unchanged.
                string s = GrammaticalNumberConvert.SingularToPlural(this.Name, CultureInfo.InvariantCulture);
                if (String.IsNullOrEmpty(s))
                {
                    return s;
                }
                // For example, a plural of "entities" becomes "Entities".
                return Char.ToUpper(s[0]) + s.Substring(1);
            }
        }

        public string AsChildDisplayName
        {
            get
            {
                if (this.AsChildColumn == null)
                {
                    return null;
                }
                return ConvertUtilities.Decamelize(AsChildColumn.Name);
            }
        }

        public string DisplayName
        {
            get { return ConvertUtilities.Decamelize(this.Name); }
        }

        public Type ConceptType
        {
            get
            {
                // Resolved from TypeName on the first read and cached in the field.
                return _conceptType ?? (_conceptType = AssemblyUtilities.GetType(this.TypeName, true));
            }
        }

        public Type ConceptCollectionType
        {
            get
            {
                // The null test comes first so a resolved type is not looked up again; Project and
                // Window fail the other tests and keep returning null.
                if (_conceptCollectionType == null
                    && this.ConceptType != typeof(Project)
                    && this.ConceptType != typeof(Window)
                    )
                {
                    // The name is built by convention: a type X.Foo maps to X.FooCollection in the
                    // same assembly.
                    _conceptCollectionType = AssemblyUtilities.GetType(this.ConceptType.FullName + "Collection, " + this.ConceptType.Assembly.FullName, true);
                }
                return _conceptCollectionType;
            }
        }

        public ModelConcept[] ChildConcepts
        {
            get
            {
                if (_childConcepts == null)
                {
                    // Computed once per instance: each available column that is not runtime-only
                    // is paired with every known concept whose collection type equals the column's
                    // type.
                    DistinctDictionary<ModelConcept> childConcepts = new DistinctDictionary<ModelConcept>();

                    foreach (ModelConceptColumn column in this.AvailableColumns)
                    {
                        // Columns whose level includes the RuntimeOnly flag can never yield a
                        // child concept.
                        if ((column.Level & ModelLevel.RuntimeOnly) != ModelLevel.RuntimeOnly)
                        {
                            foreach (ModelConcept concept in KnownConcepts)
                            {
                                // The null test skips concepts without a collection type, such as
                                // Project, before the comparison.
                                if (concept.ConceptCollectionType != null
                                    && concept.ConceptCollectionType == column.ColumnType)
                                {
                                    // A clone is marked so the shared known instance keeps null
                                    // AsChildParent and AsChildColumn; the clone still shares
                                    // column lists with it.
                                    ModelConcept clone = concept.Clone();
                                    clone.AsChildParent = this;
                                    clone.AsChildColumn = column;
                                    childConcepts.Add(clone);
                                }
                            }
                        }
                    }
                    _childConcepts = childConcepts.ToArray();
                }

                return _childConcepts;
            }
        }

        public string Category
        {
            get
            {
                if (_category == null)
                {
                    CategoryAttribute ca = null;
                    // Inherited attributes are included, and only the first CategoryAttribute
                    // found is used.
                    object[] attributes = this.ConceptType.GetCustomAttributes(typeof(CategoryAttribute), true);
                    if (attributes != null && attributes.Length > 0)
                    {
                        ca = (CategoryAttribute)attributes[0];
                    }
                    // A missing attribute or an empty category both fall back to "Model", so
                    // Category is never empty after the first read.
                    if (ca == null || String.IsNullOrEmpty(ca.Category))
                    {
                        _category = "Model";
                    }
                    else
                    {
                        _category = ca.Category;
                    }
                }

                return _category;
            }
        }

        public void AddColumn(ModelConceptColumn column)
        {
            if (column == null)
            {
                throw new ArgumentNullException("column");
            }

            // Adding a column that List.Contains already finds is ignored, so the same column is
            // not stored twice.
            if (_columns.Contains(column))
                return;

            _columns.Add(column);
        }

        public bool RemoveColumn(ModelConceptColumn column)
        {
            if (column == null)
            {
                throw new ArgumentNullException("column");
            }

            // A mandatory column, matched by name, is kept and false is returned, the same result
            // as removing a column that is not in the list.
            if (this.IsMandatoryColumn(column.Name))
            {
                return false;
            }
            return _columns.Remove(column);
        }

        public Boolean IsMandatoryColumn(string name)
        {
            // A null name is treated as not mandatory instead of throwing.
            if (name == null)
            {
                return false;
            }
            this.LoadMandatoryColumns();
            return _mandatoryColumns.Contains(name);
        }

        private void LoadMandatoryColumns()
        {
            // Known concepts already own a list from their constructor, so only deserialized or
            // parameterless instances go on to borrow one.
            if (_mandatoryColumns != null)
            {
                return;
            }

            foreach (ModelConcept concept in KnownConcepts)
            {
                if (concept.TypeName == this.TypeName)
                {
                    // The known concept's list is shared by reference, not copied.
                    _mandatoryColumns = concept._mandatoryColumns;
                    return;
                }
            }
        }

        public string[] MandatoryColumns
        {
            get
            {
                this.LoadMandatoryColumns();
                // A copy is returned, so callers cannot change the mandatory set through it.
                return _mandatoryColumns.ToArray();
            }
        }

        public int MandatoryColumnsCount
        {
            get
            {
                this.LoadMandatoryColumns();
                return _mandatoryColumns.Count;
            }
        }

        /// <summary>
        /// Get all available columns.
        /// </summary>
        /// <remarks>Use columns in natural order (not sorted by Name as ModelConcept.AvailableColumns).</remarks>
        public IEnumerable<ModelConceptColumn> AllColumns
        {
            // Runs as an iterator, so the lookup and the missing-column exception happen during
            // enumeration rather than when the property is read.
            get
            {
                this.LoadAvailableColumns();
                foreach (string name in this.MandatoryColumns)
                {
                    // Mandatory names are matched exactly and case-sensitively against the
                    // reflected columns, so a name missing from AvailableColumns fails here.
                    ModelConceptColumn column = _availableColumns.Find(delegate(ModelConceptColumn c) { return c.Name == name; });
                    if (column == null)
                    {
                        throw new GalreTo.Model.Common.CodeFluentInternalException("Mandatory column '" + name + "' is missing from '" + Name + "' concept definition.");
                    }
                    yield return column;
                }

                // The chosen columns follow the mandatory ones, in insertion order, read from a
                // snapshot taken by Columns.
                foreach (ModelConceptColumn column in Columns)
                {
                    yield return column;
                }
            }
        }

        /// <summary>
        /// Returns the stored instance that the == operator matches to the argument, or null when
        /// the argument is null or nothing matches.
        /// </summary>
        public ModelConceptColumn GetColumn(ModelConceptColumn column)
        {
            if (column == null)
            {
                return null;
            }

            return _columns.Find(delegate(ModelConceptColumn c) { return c == column; });
        }

        [XmlElement("columns")]
        public ModelConceptColumn[] Columns
        {
            get
            {
                // A copy, so changing the returned array does not alter the concept.
                return _columns.ToArray();
            }
            set
            {
                if (value != null)
                {
                    // Used by XmlSerializer on load; each column gets its Concept back-reference
                    // pointed at this instance, and a null value resets the list to empty.
                    _columns = new List<ModelConceptColumn>(value);
                    foreach (ModelConceptColumn column in _columns)
                    {
                        column.Concept = this;
                    }
                }
                else
                {
                    _columns = new List<ModelConceptColumn>();
                }
            }
        }

        /// <summary>
        /// Scans the CLR type's property descriptors for an exact, case-sensitive name and returns
        /// null when none is found.
        /// </summary>
        internal PropertyDescriptor GetDescriptor(string name)
        {
            PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(this.ConceptType);
            foreach (PropertyDescriptor pd in pdc)
            {
                if (pd.Name == name)
                {
                    return pd;
                }
            }
            return null;
        }


        private void LoadAvailableColumns()
        {
            if (_availableColumns != null)
            {
                return;
            }

            // Filled once per instance and never refreshed, so later changes to the type's
            // descriptors are not seen.
            _availableColumns = new List<ModelConceptColumn>();
            PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(this.ConceptType);
            foreach (PropertyDescriptor pd in pdc)
            {
                ModelLevelAttribute modelLevelAttribute = (ModelLevelAttribute)pd.Attributes[typeof(ModelLevelAttribute)];
                // A property is offered only when it has a ModelLevelAttribute whose level is not
                // None and does not include the DesignerHide flag.
                if (modelLevelAttribute != null && modelLevelAttribute.Level != ModelLevel.None && (modelLevelAttribute.Level & ModelLevel.DesignerHide) != ModelLevel.DesignerHide)
                {
                    ModelConceptColumn column = new ModelConceptColumn(this, pd);
                    _availableColumns.Add(column);
                }
            }
            _availableColumns.Sort();
        }

        public ModelConceptColumn[] AvailableColumns
        {
            get
            {
                this.LoadAvailableColumns();
                return _availableColumns.ToArray();
            }
        }

        #region IComparable<ModelConcept> Members

        /// <summary>
        /// A non-ModelConcept argument becomes null and therefore raises ArgumentNullException from
        /// CompareTo.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            return CompareTo(obj as ModelConcept);
        }

        public int CompareTo(ModelConcept other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            // Concepts in the same category order by Name; otherwise the category strings decide,
            // so a "Model" concept sorts against another category by those strings alone.
            if (String.IsNullOrEmpty(this.Category) || this.Category == other.Category)
            {
                return this.Name.CompareTo(other.Name);
            }

            return Category.CompareTo(other.Category);
        }

        #endregion

        /// <summary>
        /// The hash uses TypeName to match Equals, so a clone hashes like its original.
        /// </summary>
        public override int GetHashCode()
        {
            if (this.TypeName == null)
            {
                return base.GetHashCode();
            }
            return this.TypeName.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            ModelConcept concept = obj as ModelConcept;
            if (Object.ReferenceEquals(concept, null))
                return false;

            return this.Equals(concept);
        }

        public static bool operator ==(ModelConcept x, ModelConcept y)
        {
            if (Object.ReferenceEquals(x, null))
            {
                return Object.ReferenceEquals(y, null);
            }
            return x.Equals(y);
        }

        public static bool operator !=(ModelConcept x, ModelConcept y)
        {
            return !(x == y);
        }

        #region IEquatable<ModelConcept> Membres

        /// <summary>
        /// Two concepts are equal when their TypeName strings match, so clones and deserialized
        /// copies equal the known concept.
        /// </summary>
        public bool Equals(ModelConcept obj)
        {
            if (Object.ReferenceEquals(obj, null))
                return false;

            if (Object.ReferenceEquals(this, obj))
                return true;

            return this.TypeName == obj.TypeName;
        }

        #endregion

        /// <summary>
        /// Shallow copy: the column and mandatory lists are shared, so AddColumn on a clone also
        /// changes the original, while AsChildParent, AsChildColumn and the child cache are not
        /// copied.
        /// </summary>
        public ModelConcept Clone()
        {
            return new ModelConcept()
            {
                _availableColumns = this._availableColumns,
                _columns = this._columns,
                _mandatoryColumns = this._mandatoryColumns,
                _category = this._category,
                _conceptType = this._conceptType,
                _conceptCollectionType = this._conceptCollectionType,
                TypeName = this.TypeName,
                Name = this.Name,
                NodeType = this.NodeType,
            };
        }

        #region ICloneable Members

        object ICloneable.Clone()
        {
            return this.Clone();
        }

        #endregion
    }
}
