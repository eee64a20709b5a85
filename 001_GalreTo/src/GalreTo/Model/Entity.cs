/*
 * Models an entity node that keeps its children in typed collections, routing each added or
 * removed child by its runtime type and giving each kind of child its own index counter. It also
 * proposes key values for new instances. Starting from the last instance's key, or from the key
 * property's default, it advances the value with a growing attempt counter until no existing
 * instance and no caller-supplied key already uses it. Key properties and the collection key are
 * searched up the base-entity chain, which ends at an entity whose BaseEntity is itself. When the
 * entity is written to XML, properties that share an embedded entity are written only once,
 * tracked in a set that WriteStartElement resets before any child is written.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using System.Xml;
using System.Data;
using System.Reflection;
using GalreTo.Model;
using GalreTo.Model.Code;
using GalreTo.Model.UI;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Persistence;
using GalreTo.Model.Import;
using GalreTo.Model.Security;
using GalreTo.Runtime.Utilities;
using SytaRa.License;

namespace GalreTo.Model
{
    /// <summary>
    /// Represents an entity.
    /// </summary>
    public sealed partial class Entity : BaseType, IDynamicDefaultValueProvider, IRuleCollectionNode, GalreTo.Model.UI.IFormCollectionNode
    {
        #region Constructors

        /// <summary>
        /// Builds the entity from an existing XML element under a parent node. Unlike the public
        /// constructor, it does not call Initialize, so only the collections created here exist
        /// once it returns.
        /// </summary>
        internal Entity(Node parent, int index, XmlElement element)
            : base(parent, index, element)
        {
            // Starts every entity as not being a directory entity; other code can change this
            // later.
            this.DirectoryEntityType = DirectoryEntityType.Undefined;
            this.Relations = new RelationCollection();
            this.KeyProperties = new PropertyCollection(this, true);
            this.Properties = new PropertyCollection(this, false);
            this.AmbientParameters = new MethodParameterCollection(this);
            this.DerivedProperties = new DerivedPropertyCollection(this);
            this.Methods = new MethodCollection(this);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Entity"/> class.
        /// </summary>
        public Entity()
        {
            this.DirectoryEntityType = DirectoryEntityType.Undefined;
            this.Relations = new RelationCollection();
            Initialize();
        }

        /// <summary>
        /// Replaces every collection it touches with a new empty one, so calling it again on a
        /// populated entity drops the children already held there.
        /// </summary>
        internal void Initialize()
        {
            this.Properties = new PropertyCollection(this, false);
            this.Interfaces = new InterfaceCollection(this);
            this.KeyProperties = new PropertyCollection(this, true);
            this.AmbientParameters = new MethodParameterCollection(this);
            this.DerivedProperties = new DerivedPropertyCollection(this);
            this.Instances = new InstanceCollection(this);
            this.Methods = new MethodCollection(this);
        }      

        #endregion

        #region AddingChildNode/RemovingChildNode

        /// <summary>
        /// Dispatches a new child to the collection that matches its runtime type. The checks run
        /// in a fixed order and the first match wins. Returning true tells the caller the child has
        /// been taken; types not listed here go to the base class.
        /// </summary>
        protected internal override bool AddingChildNode(Node child)
        {
            Property property = child as Property;
            if (property != null)
            {
                this.Properties.Add(property);
                return true;
            }

            Interface @interface = child as Interface;
            if (@interface != null)
            {
                this.Interfaces.Add(@interface);
                return true;
            }

            Instance instance = child as Instance;
            if (instance != null)
            {
                this.Instances.Add(instance);
                return true;
            }

            Method method = child as Method;
            if (method != null)
            {
                this.Methods.Add(method);
                return true;
            }

            Rule rule = child as Rule;
            if (rule != null)
            {
                // Rules, renderers, forms and views are reached through properties this class does
                // not create itself.
                this.Rules.Add(rule);
                return true;
            }

            Renderer renderer = child as Renderer;
            if (renderer != null)
            {
                this.Renderers.Add(renderer);
                return true;
            }

            GalreTo.Model.UI.Form form = child as GalreTo.Model.UI.Form;
            if (form != null)
            {
                this.Forms.Add(form);
                return true;
            }

            View view = child as View;
            if (view != null)
            {
                this.Views.Add(view);
                return true;
            }

            MethodParameter ambientParameter = child as MethodParameter;
            if (ambientParameter != null)
            {
                this.AmbientParameters.Add(ambientParameter);
                return true;
            }

            DerivedProperty derivedProperty = child as DerivedProperty;
            if (derivedProperty != null)
            {
                this.DerivedProperties.Add(derivedProperty);
                return true;
            }

            return base.AddingChildNode(child);
        }

        /// <summary>
        /// Mirrors AddingChildNode by removing the child from the collection of its type. Most
        /// branches report true whatever the collection did, but rules and renderers return the
        /// collection's own Remove result.
        /// </summary>
        protected internal override bool RemovingChildNode(Node child)
        {
            Property property = child as Property;
            if (property != null)
            {
                this.Properties.Remove(property);
                return true;
            }

            Interface @interface = child as Interface;
            if (@interface != null)
            {
                this.Interfaces.Remove(@interface);
                return true;
            }

            Instance instance = child as Instance;
            if (instance != null)
            {
                this.Instances.Remove(instance);
                return true;
            }

            Method method = child as Method;
            if (method != null)
            {
                this.Methods.Remove(method);
                return true;
            }

            Rule rule = child as Rule;
            if (rule != null)
            {
                return this.Rules.Remove(rule);
            }

            Renderer renderer = child as Renderer;
            if (renderer != null)
            {
                return this.Renderers.Remove(renderer);
            }

            GalreTo.Model.UI.Form form = child as GalreTo.Model.UI.Form;
            if (form != null)
            {
                this.Forms.Remove(form);
                return true;
            }

            View view = child as View;
            if (view != null)
            {
                this.Views.Remove(view);
                return true;
            }

            MethodParameter ambientParameter = child as MethodParameter;
            if (ambientParameter != null)
            {
                this.AmbientParameters.Remove(ambientParameter);
                return true;
            }

            DerivedProperty derivedProperty = child as DerivedProperty;
            if (derivedProperty != null)
            {
                this.DerivedProperties.Remove(derivedProperty);
                return true;
            }

            return base.RemovingChildNode(child);
        }

        #endregion

        #region EnsureChildNodes/GetNextIndex

        /// <summary>
        /// Registers each child collection with ChildNodes after the base class has registered its
        /// own, so all of them appear among the node's children.
        /// </summary>
        protected internal override void EnsureChildNodes()
        {
            base.EnsureChildNodes();
            this.ChildNodes.EnsureChildNodes(Properties);
            this.ChildNodes.EnsureChildNodes(this.Interfaces);
            this.ChildNodes.EnsureChildNodes(this.Instances);
            this.ChildNodes.EnsureChildNodes(this.Methods);
            this.ChildNodes.EnsureChildNodes(this.Rules);
            this.ChildNodes.EnsureChildNodes(this.Renderers);
            this.ChildNodes.EnsureChildNodes(this.Forms);
            this.ChildNodes.EnsureChildNodes(this.Views);
            this.ChildNodes.EnsureChildNodes(this.AmbientParameters);
        }

        /// <summary>
        /// Gives each kind of child its own running counter. The post-increment returns the current
        /// value and then advances it. Counters left at the default start at 0, while formIndex and
        /// viewIndex start at 1, so the first form gets index 1 and the first property gets 0.
        /// Types not listed share childIndex.
        /// </summary>
        internal override int GetNextIndex(Node child)
        {
            if (child is Property)
            {
                return propertyIndex++;
            }
            if (child is Interface)
            {
                return interfaceIndex++;
            }
            if (child is Instance)
            {
                return instanceIndex++;
            }
            if (child is Method)
            {
                return methodIndex++;
            }
            if (child is Rule)
            {
                return ruleIndex++;
            }
            if (child is Renderer)
            {
                return rendererIndex++;
            }
            if (child is GalreTo.Model.UI.Form)
            {
                return formIndex++;
            }
            if (child is View)
            {
                return viewIndex++;
            }
            if (child is MethodParameter)
            {
                return parameterIndex++;
            }
            if (child is DerivedProperty)
            {
                return derivedPropertyIndex++;
            }
            return childIndex++;
        }

        /// <summary>
        /// Advances every component of a composite key at once with the same attempt counter. If
        /// any component can go no further, the whole key is rejected with an exception instead of
        /// returning a partial key.
        /// </summary>
        private object[] GetNextKey(object[] keys, int index)
        {
            if (keys == null)
            {
                throw new ArgumentNullException("keys");
            }
            object[] nextKeys = new object[keys.Length];
            for (int i = 0; i < keys.Length; i++)
            {
                nextKeys[i] = GetNextKeyValue(keys[i], index);
                if (nextKeys[i] == null)
                {
                    throw new CodeFluentException(string.Format(NodeMessages.MaxReachedForKeyProperty, ClrFullTypeName));
                }
            }
            return nextKeys;
        }

        /// <summary>
        /// Proposes the value that follows key for key types the generator can increment. On
        /// overflow of a numeric key it falls back to the attempt counter index, so callers looping
        /// with index = 1, 2, 3... still get fresh candidates. Null means no further value is
        /// possible and callers turn it into a CodeFluentException. A key of any other type throws
        /// NotSupportedException.
        /// </summary>
        private object GetNextKeyValue(object key, int index)
        {
            if (key is int)
            {
                // Example: key 41 returns 42. Key int.MaxValue with index 3 returns 3, and with
                // index int.MaxValue returns null.
                int intKey = (int)key;
                if (intKey == int.MaxValue)
                {
                    if (index == int.MaxValue)
                    {
                        return null;
                    }
                    return index;
                }
                return intKey + 1;
            }
            // The smaller types compare index against their own maximum before casting. For byte,
            // key 255 with index 2 gives 2, and index 255 gives null.
            if (key is short)
            {
                short valueKey = (short)key;
                if (valueKey == short.MaxValue)
                {
                    if (index == short.MaxValue)
                    {
                        return null;
                    }
                    return (short)index;
                }
                return (short)(valueKey + 1);
            }
            if (key is long)
            {
                long valueKey = (long)key;
                if (valueKey == Int64.MaxValue)
                {
                    // For long, uint and ulong the limit checked is int.MaxValue, because index is
                    // an int.
                    if (index == int.MaxValue)
                    {
                        return null;
                    }
                    return (long)index;
                }
                return valueKey + 1;
            }
            if (key is uint)
            {
                uint valueKey = (uint)key;
                if (valueKey == uint.MaxValue)
                {
                    if (index == int.MaxValue)
                    {
                        return null;
                    }
                    return (uint)index;
                }
                return valueKey + 1;
            }
            if (key is ushort)
            {
                ushort valueKey = (ushort)key;
                if (valueKey == ushort.MaxValue)
                {
                    if (index == ushort.MaxValue)
                    {
                        return null;
                    }
                    return (ushort)index;
                }
                return (ushort)(valueKey + 1);
            }
            if (key is ulong)
            {
                ulong valueKey = (ulong)key;
                if (valueKey == ulong.MaxValue)
                {
                    if (index == int.MaxValue)
                    {
                        return null;
                    }
                    return (ulong)index;
                }
                return valueKey + 1;
            }
            if (key is byte)
            {
                byte valueKey = (byte)key;
                if (valueKey == byte.MaxValue)
                {
                    if (index == byte.MaxValue)
                    {
                        return null;
                    }
                    return (byte)index;
                }
                return (byte)(valueKey + 1);
            }
            if (key is sbyte)
            {
                sbyte valueKey = (sbyte)key;
                if (valueKey == sbyte.MaxValue)
                {
                    if (index == sbyte.MaxValue)
                    {
                        return null;
                    }
                    return (sbyte)index;
                }
                return (sbyte)(valueKey + 1);
            }
            // A Guid key ignores both the previous value and index, and a new Guid is generated on
            // every call.
            if (key is Guid)
            {
                return Guid.NewGuid();
            }
            // For strings, the entity is format argument 0 and index is argument 1. With the
            // default format, the trailing number is the attempt counter, e.g. index 3 ends the
            // key in 3.
            if (key is string)
            {
                if (index == int.MaxValue)
                {
                    return null;
                }
                return string.Format(NewKeyFormat, this, index);
            }
            throw new NotSupportedException();
        }

        /// <summary>
        /// Stored as the newKeyFormat attribute on the entity's XML element. When the attribute is
        /// absent, the getter returns NewKeyFormatDefaultValue.
        /// </summary>
        [DisplayName("New Key Format")]
        [DefaultValue(NewKeyFormatDefaultValue)]
        [ModelLevel(GalreTo.Model.Common.Design.ModelLevel.Experimental)]
        [Description("Defines a format for new automatic new keys. Only used for keys of string type.")]
        [Category("Model")]
        public string NewKeyFormat
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "newKeyFormat", NewKeyFormatDefaultValue);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "newKeyFormat", value);
            }
        }

        /// <summary>
        /// Proposes a value for one key property of a new instance, avoiding existingKeys and the
        /// values already held by instances. Returns null when the property has a ProjectEntity or
        /// when no starting value can be found. Throws when the key type is exhausted.
        /// </summary>
        public object GetNextEntityKey(Property property, object[] existingKeys)
        {
            if (property == null)
            {
                throw new ArgumentNullException("property");
            }
            if (!property.IsKey)
            {
                // Only key properties are accepted.
                throw new ArgumentException(null, "property");
            }
            if (property.ProjectEntity != null)
            {
                return null;
            }
            object key = null;
            if (Instances.Count == 0)
            {
                // With no instances yet, the search starts from the property's typed default.
                key = property.TypedDefaultValue;
                object result;
                // Converting -1 to the key type shows whether the type can hold -1. For an
                // identity key whose default is -1, the start is reset to 0, so the first
                // candidate becomes 1 instead of 0.
                ConvertUtilities.TryChangeType(-1, property.ClrFullTypeName, null, out result);
                if (result != null)
                {
                    if (property.IsPersistenceIdentity && result.Equals(property.TypedDefaultValue))
                    {
                        ConvertUtilities.TryChangeType(0, property.ClrFullTypeName, null, out key);
                    }
                }
            }
            else
            {
                // Otherwise the search starts from the last instance's value for this property. If
                // that instance has no value for it, key stays null and the method returns null.
                if (Instances[Instances.Count - 1].Values[property] != null)
                {
                    key = Instances[Instances.Count - 1].Values[property].TypedValue;
                }
            }
            if (key == null)
            {
                return null;
            }
            // Holds the caller's keys for the duplicate check; the key property's type is never
            // checked against them here.
            DistinctDictionary<object> keys = new DistinctDictionary<object>(existingKeys);
            bool validKeyFound = false;
            int index = 1;
            do
            {
                // The candidate becomes the new base, so each retry moves on from the rejected
                // value, and index grows with every attempt for the overflow fallback. Example:
                // int key starting at 5 with 6 already used gives candidate 6, which is rejected,
                // then 7.
                key = GetNextKeyValue(key, index++);
                if (key == null)
                {
                    throw new CodeFluentException(string.Format(NodeMessages.MaxReachedForKeyProperty, ClrFullTypeName));
                }
                validKeyFound = true;
                if (keys.Contains(key))
                {
                    validKeyFound = false;
                }
                else
                {
                    // A candidate is also rejected when any existing instance already holds it for
                    // this property.
                    foreach (Instance instance in Instances)
                    {
                        if (instance.Values[property] != null && key.Equals(instance.Values[property].TypedValue))
                        {
                            // KO, start with a new key value
                            validKeyFound = false;
                            break;
                        }
                    }
                }
            } while (!validKeyFound);
            return key;
        }

        /// <summary>
        /// Collects key properties from this entity and then from its ancestors, with duplicates
        /// removed. When throwIfNone is set and nothing is found, the error goes to Project.Throw.
        /// </summary>
        internal IEnumerable<Property> GetAllDeclaredKeyPropertiesRecursively(bool throwIfNone)
        {
            DistinctDictionary<Property> dictionary = new DistinctDictionary<Property>();
            this.GetAllDeclaredKeyPropertiesRecursively(dictionary);
            if (throwIfNone && dictionary.Count == 0)
            {
                Project.Throw(this.Project, new CodeFluentException(this, string.Format(NodeMessages.EntityDoNotContainKeyProperty, this.ClrFullTypeName)));
            }
            return dictionary;
        }

        /// <summary>
        /// The walk ends at the root, which is recognised by its BaseEntity being itself. Keys of
        /// derived entities are added before those of their bases.
        /// </summary>
        void GetAllDeclaredKeyPropertiesRecursively(DistinctDictionary<Property> dictionary)
        {
            foreach (Property property in Properties)
            {
                if (property.IsKey)
                {
                    dictionary.Add(property);
                }
            }
            if (object.ReferenceEquals(this.BaseEntity, this))
            {
                return;
            }
            this.BaseEntity.GetAllDeclaredKeyPropertiesRecursively(dictionary);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public IEnumerable<Property> GetAllDeclaredKeyProperties()
        {
            // Falls back to the recursive walk only when no key properties are listed locally. In
            // that case an entity without keys anywhere in its chain is reported as an error.
            if (this.KeyProperties.Count == 0)
            {
                return this.GetAllDeclaredKeyPropertiesRecursively(true);
            }
            return this.AllKeyProperties;
        }

        /// <summary>
        /// Looks for the collection key first in the explicitly set CollectionKeyProperty, then in
        /// the first local property flagged as a collection key, and then up the base chain.
        /// Returns null when the root has none.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Property GetDeclaredCollectionKey()
        {
            if (this.CollectionKeyProperty != null)
            {
                return this.CollectionKeyProperty;
            }
            foreach (Property property in Properties)
            {
                if (property.IsCollectionKey)
                {
                    return property;
                }
            }
            if (object.ReferenceEquals(this.BaseEntity, this))
            {
                return null;
            }
            return this.BaseEntity.GetDeclaredCollectionKey();
        }

        /// <summary>
        /// Builds a full composite key for a new instance. With no instances it starts from each
        /// key property's default, otherwise from the last instance's keys. Each round advances all
        /// components together and stops at the first tuple that equals no instance's keys.
        /// </summary>
        public object[] GetNewEntityKey()
        {
            object[] keys;
            if (Instances.Count == 0)
            {
                List<object> defaultKeys = new List<object>();
                foreach (Property property in this.GetAllDeclaredKeyProperties())
                {
                    defaultKeys.Add(property.TypedDefaultValue);
                }
                keys = defaultKeys.ToArray();
            }
            else
            {
                keys = Instances[Instances.Count - 1].Keys;
            }
            int index = 1;
            do
            {
                // A type that cannot advance makes GetNextKey throw, and that ends the loop.
                keys = this.GetNextKey(keys, index++);
                bool validKeyFound = true;
                foreach (Instance instance in Instances)
                {
                    // Keys are compared as whole arrays, so a tuple that differs in any one
                    // component counts as new.
                    if (ConvertUtilities.IsSame((Array)keys, (Array)instance.Keys))
                    {
                        // KO, start with a new key value
                        validKeyFound = false;
                        break;
                    }
                }
                if (validKeyFound)
                {
                    return keys;
                }
            } while (true);
        }

        /// <summary>
        /// Creates a new instance of entity value using specified <see cref="GalreTo.Model.Import.Importer"/> and <see cref="System.Data.DataRow"/>.
        /// </summary>
        /// <param name="importer">The importer.</param>
        /// <param name="row">A <see cref="System.Data.DataRow"/> that contains values for entity properties.</param>
        /// <returns>A new <see cref="Instance"/> object.</returns>
        public Instance AddInstance(Importer importer, DataRow row)
        {
            // Both arguments are required; building the instance from the row is left to
            // Instance.FromDataRow.
            if (importer == null)
            {
                throw new ArgumentNullException("importer");
            }
            if (row == null)
            {
                throw new ArgumentNullException("row");
            }
            return Instance.FromDataRow(importer, this, row);
        }

        /// <summary>
        /// Builds a default name from the method type's name and a counter starting at 1 that grows
        /// for each existing method of that type. Example: with two methods of the type already
        /// present, the suffix is 3.
        /// </summary>
        internal string GetNewMethodName(MethodType type)
        {
            int counter = 1;
            foreach (Method method in Methods)
            {
                if (method.MethodType == type)
                {
                    counter++;
                }
            }
            return string.Format(type.ToString() + "{0}", counter);
        }

        #endregion

        #region Properties

        internal const string XmlName = "entity";
        /// <summary>
        /// Format argument 0 is the entity with the format specifier Name, and argument 1 is the
        /// attempt counter passed to GetNextKeyValue.
        /// </summary>
        private const string NewKeyFormatDefaultValue = "New{0:Name}{1}";
        internal const string SnippetLanguage = "_snippet";
        public const int MaxPersistenceOrderByParametersCount = 1000;
        internal const int MaxPersistencePropertiesPerOrderByCount = int.MinValue;
        internal const string ModelNamespaceUri = "http://www.sytara.com/galreto/producers.model/2005/1";

        public override string ElementName
        {
            get
            {
                return XmlName;
            }
        }

        /// <summary>
        /// Creates an entity element with the "ce" prefix in the model namespace and sets its name
        /// attribute. The element is created in the project's document but not inserted into it, so
        /// the caller must add it.
        /// </summary>
        internal static XmlElement AppendEntity(Project project, string name)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }
            XmlElement entityElement = project.Element.OwnerDocument.CreateElement("ce", "entity", "http://www.sytara.com/galreto/producers.model/2005/1");
            XmlUtilities.SetAttribute(entityElement, "name", name);
            return entityElement;
        }

        protected override void WriteStartElement(XmlWriter writer, ProjectSaveOptions options)
        {
            // A new set is made on every write, so embedded entities recorded during an earlier
            // save do not suppress output. WriteChildNode depends on this set being created first.
            this.embeddedProperties = new DistinctDictionary<Embedding>();
            if (this.IsFreeSyntax(options))
            {
                // In free syntax the element is named after the entity, made into a valid XML
                // name, instead of using the standard element name.
                writer.WriteStartElement(ConvertUtilities.GetValidXmlName(this.Name));
                return;
            }
            base.WriteStartElement(writer, options);
        }

        /// <summary>
        /// When several embedded properties refer to the same embedded entity, only the first
        /// writes it; the others are skipped silently. All other nodes go through the base writer.
        /// </summary>
        protected override void WriteChildNode(XmlWriter writer, Node node, ProjectSaveOptions options)
        {
            EmbeddedProperty embeddedProperty = node as EmbeddedProperty;
            if (embeddedProperty != null)
            {
                if (!this.embeddedProperties.Contains(embeddedProperty.EmbeddedEntity))
                {
                    embeddedProperty.WriteEmbedded(writer, options);
                    this.embeddedProperties.Add(embeddedProperty.EmbeddedEntity);
                }
                return;
            }
            base.WriteChildNode(writer, node, options);
        }

        /// <summary>
        /// Lifts property-level history tracking to the entity: if any property has a history flag,
        /// the entity gets the same flag. The flags are only ever ORed in, so modes already set on
        /// the entity are never cleared here.
        /// </summary>
        internal void SetHistoryModes()
        {
            bool modelHistory = false;
            bool persistenceHistory = false;
            foreach (Property property in Properties)
            {
                if ((property.TrackingModes & PropertyTrackingModes.ModelHistory) == PropertyTrackingModes.ModelHistory)
                {
                    modelHistory = true;
                }
                if ((property.TrackingModes & PropertyTrackingModes.PersistenceHistory) == PropertyTrackingModes.PersistenceHistory)
                {
                    persistenceHistory = true;
                }
            }
            if (modelHistory)
            {
                this.TrackingModes |= EntityTrackingModes.ModelHistory;
            }
            if (persistenceHistory)
            {
                this.TrackingModes |= EntityTrackingModes.PersistenceHistory;
            }
        }

        private EntityCollection derivedEntities;

        private EntityCollection allDerivedEntities;

        private EntityCollection relatedEntities;

        private FormCollection forms;

        private MethodCollection methods;

        private MethodCollection buildMethods;

        private ViewCollection views;

        private RelationCollection relations;

        private RendererCollection renderers;

        internal System.Collections.Hashtable renamedVariables;

        internal int propertyIndex;
        internal int instanceIndex;
        internal int methodIndex;
        internal int ruleIndex;

        private Entity projectEntity;

        private Store store;

        private Schema schema;

        private Set set;

        private Property rawUserProperty;

        private Property rawPasswordProperty;

        private View createView;

        private Form createForm;

        private DistinctDictionary<Embedding> embeddedProperties;

        private System.Type entityType;

        private bool isAbstracts;

        private bool isAuditables;

        private string namespaceToUse;

        private System.Type type;

        private string znamespace;

        private string deleteProcedure;

        private List<string> importedNamespaces;

        private int rendererIndex;
        private int interfaceIndex;
        private int relationIndex;
        private int parameterIndex;
        private int derivedPropertyIndex;
        private int childIndex;

        private string[] orderByProperties;

        private object[] defaultValues;

        private string[] defaultColumnValuesForPersistence;

        private Property[] referencedProperties;

        private MethodParameterCollection ambientParameters;

        private RelationCollection allRelations;

        private Property tenantProperty;

        private RendererCollection allRenderers;

        private DerivedPropertyCollection derivedProperties;

        private PropertyCollection properties;

        private bool knownLargePropertyAmount;

        private bool knownHugePropertyAmount;

        private DirectoryEntityType identityDirectoryEntity;

        private PropertyCollection keyProperties;

        private Entity collectionEntity;

        private InterfaceCollection interfaces;

        private Interface persistedInterface;

        private Interface workflowInterface;

        private View editView;

        private Table table;

        private MethodCollection persistenceMethods;

        private InstanceCollection instances;

        private Method countMethod;

        private Method existsMethod;

        private Method findMethod;

        private Method searchIdMethod;

        private RuleCollection rules;

        private ViewCollection allViews;

        private Procedure insertProcedures;

        private Procedure updateProcedures;

        /// <summary>
        /// These key-related counters start at -1, unlike the zero-initialised child counters.
        /// </summary>
        private int propertyKeyIndex = -1;
        private int instanceKeyIndex = -1;
        /// <summary>
        /// Forms and views are numbered from 1, not 0, by GetNextIndex.
        /// </summary>
        private int formIndex = 1;
        private int viewIndex = 1;
        private int licenseLimit = Handler.GetValue<int>(203, Assembly.GetExecutingAssembly());

        #endregion
    }
}
