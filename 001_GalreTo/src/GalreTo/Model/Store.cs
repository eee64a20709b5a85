using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.ComponentModel;
using System.Windows.Forms.Design;
using GalreTo.Model.Common;
using GalreTo.Model.Persistence;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime;
using GalreTo.Model.Common.Naming;
using GalreTo.Model.Common.Design;
using System.Diagnostics;

namespace GalreTo.Model
{
    /// <summary>
    /// Represents a 'store' element.
    /// </summary>
    [DebuggerDisplay("{DisplayName}")]
    public sealed class Store : KeyNode<string>, IDynamicDefaultValueProvider, IDisplayNamedObject, IEditableNamedObject, INamedObject
    {
        internal const string _elementName = "store";

        private string _name;
        private int _childNodeIndex;
        private int _propertyNodeIndex;
        private bool _default;
        private SchemaCollection _schemas;

        internal Store(Project model, int index, XmlElement element) 
            : base(model, index, element)
        {
            _schemas = new SchemaCollection(this);
            LoadNodes();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Store"></see> class.
        /// </summary>
        public Store()
        {
            _schemas = new SchemaCollection(this);
            _name = UndefinedName;
            Initialize();
        }

        /// <summary>
        /// Gets a value indicating whether this store is the project default store.
        /// </summary>
        /// <value>
        /// <c>true</c> if the store is the project default store; otherwise, <c>false</c>.
        /// </value>
        public bool IsDefault
        {
            get { return _default; }
            private set
            {
                _default = value;
            }
        }

        /// <summary>
        /// Recomputes the state that depends on the name: the store named after the project's
        /// default namespace is the project's default store.
        /// </summary>
        private void Initialize()
        {
            IsDefault = _name != null && Project != null && string.Equals(_name, Project.DefaultNamespace, StringComparison.Ordinal);
        }

        #region INamedObject

        /// <summary>
        /// Gets the current key.
        /// </summary>
        /// <value>The key.</value>
        public override string Key
        {
            get
            {
                return Name;
            }
        }

        #endregion

        #region Node

        /// <summary>
        /// Adds a child node.
        /// </summary>
        /// <param name="child">The child node.</param>
        /// <returns>
        /// <c>true</c>, if the child was added, <c>false</c> otherwise.
        /// </returns>
        protected internal override bool AddingChildNode(Node child)
        {
            Schema schema = child as Schema;
            if (schema != null)
            {
                // Returning true tells the caller the schema was taken by this store's collection,
                // so it is not handed to the base node list.
                Schemas.Add(schema);
                return true;
            }
            return base.AddingChildNode(child);
        }

        /// <summary>
        /// Removes a child node.
        /// </summary>
        /// <param name="child">The child node.</param>
        /// <returns>
        /// <c>true</c>, if the child was removed, <c>false</c> otherwise.
        /// </returns>
        protected internal override bool RemovingChildNode(Node child)
        {
            Schema schema = child as Schema;
            if (schema != null)
            {
                Schemas.Remove(schema);
                return true;
            }
            return base.RemovingChildNode(child);
        }

        /// <summary>
        /// Gets the index for a new child node.
        /// </summary>
        /// <param name="child">The next child.</param>
        /// <returns></returns>
        internal override int GetNextIndex(Node child)
        {
            // Schemas and other child nodes draw from separate counters, so adding a property
            // never shifts schema indexes.
            Schema schema = child as Schema;
            if (schema != null)
            {
                return _childNodeIndex++;
            }
            return _propertyNodeIndex++;
        }

        /// <summary>
        /// Ensures the child nodes are all loaded.
        /// </summary>
        protected internal override void EnsureChildNodes()
        {
            // Schemas live in their own collection, so they are pushed into ChildNodes after the
            // base has loaded the others.
            base.EnsureChildNodes();
            ChildNodes.EnsureChildNodes(Schemas);
        }

        private void LoadNodes()
        {
            // Only design-enabled child elements are loaded. Non-element nodes such as comments
            // and whitespace are skipped.
            foreach (XmlNode node in Element)
            {
                XmlElement childElement = node as XmlElement;
                if (childElement == null || !Project.IsDesignEnabled(Project, childElement))
                {
                    continue;
                }

                NodeType nodeType = Node.GetNodeType(childElement, NodeType.Undefined);

                switch (nodeType)
                {
                    case NodeType.Schema:
                        AddSchemaInternal(childElement);
                        break;

                    // Property and attribute elements are accepted here but not loaded as schemas.
                    // Any other element kind is reported as invalid.
                    case NodeType.Property:
                    case NodeType.Attribute:
                        break;

                    default:
                        Project.Throw(Project,
                                      new CodeFluentException(Node.CreateNodeInfo(this, childElement as IXmlLineInfo),
                                      string.Format(CultureInfo.CurrentCulture, NodeMessages.ProductFormattedInvalidElementInParent, childElement.Name, childElement.CloneNode(false).OuterXml)));
                        break;
                }
            }
        }

        private Schema AddSchemaInternal(XmlElement child)
        {
            // The schema takes the next child index in document order. It is marked clean after
            // being added, because loading from existing XML is not a user change.
            Schema dataObjectChild = new Schema(this, _childNodeIndex++, child);
            Schemas.Add(dataObjectChild);
            dataObjectChild.IsDirty = false;
            return dataObjectChild;
        }

        #endregion

        #region INamedObject

        /// <summary>
        /// Gets the DisplayName.
        /// </summary>
        /// <value>The DisplayName.</value>
        [Category("Document Object Model")]
        public string DisplayName
        {
            get
            {
                return Name;
            }
        }

        #region IDynamicDefaultValueProvider Members
        /// <summary>
        /// Gets the dynamic default value for a property.
        /// </summary>
        /// <param name="propertyName">The name of the property to look a default value for.</param>
        /// <param name="value">The resulting value.</param>
        /// <remarks>
        /// This method can handle any property value type.
        /// </remarks>
        /// <returns><c>true</c> if the value was found, <c>false</c> otherwise and this resolver defers to the parent object definition.</returns>
        bool IDynamicDefaultValueProvider.TryGetDefaultValue(string propertyName, out object value)
        {
            // Only DefaultConnectionString is declared with a dynamic default, so any other
            // property name here is treated as an internal error.
            if (propertyName == "DefaultConnectionString")
            {
                value = GalreToConfiguration.GetDefaultConnectionString(Name);
            }
            else
            {
                throw new CodeFluentInternalException("Unknown property '" + propertyName + "'.");
            }
            return true;
        }
        #endregion

        #endregion

        #region INamedObject

        /// <summary>
        /// Gets the 'store' element name.
        /// </summary>
        /// <value>The element name.</value>
        public override string ElementName
        {
            get
            {
                return _elementName;
            }
        }

        /// <summary>
        /// Gets the element model id.
        /// </summary>
        /// <value>The model id.</value>
        public override string ModelId
        {
            get
            {
                return Name;
            }
        }

        #endregion

        #region INodeInfo

        /// <summary>
        /// Gets the type of this instance.
        /// </summary>
        /// <value>The type of this instance.</value>
        public override NodeType NodeType
        {
            get
            {
                return NodeType.Store;
            }
        }

        /// <summary>
        /// Gets the schemas declared in this store.
        /// </summary>
        /// <value>The schemas.</value>
        [DisplayName("Schemas")]
        [Category("Model")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DescriptionAttribute("Defines the list of schema declared in this store.")]
        [ModelLevel(ModelLevel.User)]
        public Schema[] EditorSchemas
        {
            get
            {
                // A fresh array copy is built on every read, so editing the array never changes
                // the Schemas collection.
                Schema[] schemas = new Schema[Schemas.Count];
                for (int i = 0; i < schemas.Length; i++)
                {
                    schemas[i] = Schemas[i];
                }
                return schemas;
            }
        }

        /// <summary>
        /// Gets the schemas declared in this store.
        /// </summary>
        /// <value>The schemas.</value>
        [Browsable(false)]
        public SchemaCollection Schemas
        {
            get
            {
                return _schemas;
            }
            private set
            {
                _schemas = value;
            }
        }

        /// <summary>
        /// Gets the entities declared in this store.
        /// </summary>
        /// <value>The entities.</value>
        [DisplayName("Entities")]
        [DescriptionAttribute("Defines the list of entities declared in this store.")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Category("Model")]
        [ModelLevel(ModelLevel.User)]
        public Entity[] Entities
        {
            get
            {
                List<Entity> entities = new List<Entity>();

                // Entities are not held by the store. They are found by scanning the project on
                // every read and comparing by reference.
                foreach (Entity entity in Project.Entities)
                {
                    if (entity.Store == this)
                    {
                        entities.Add(entity);
                    }
                }
                return entities.ToArray();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this node is enabled (if not, its value may not be relevant or used).
        /// </summary>
        /// <value></value>
        [Browsable(false)]
        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                base.Enabled = value;
            }
        }

        /// <summary>
        /// Gets or sets the constraints.
        /// </summary>
        /// <value></value>
        [Browsable(false)]
        public override ProductionFlags ProductionFlags
        {
            get
            {
                return base.ProductionFlags;
            }
            set
            {
                base.ProductionFlags = value;
            }
        }

        /// <summary>
        /// Gets or sets the project part (used in cloud scenarios).
        /// </summary>
        /// <value></value>
        [Browsable(false)]
        public override GalreTo.Model.Packaging.ProjectPart Part
        {
            get
            {
                return base.Part;
            }
            set
            {
                base.Part = value;
            }
        }

        /// <summary>
        /// Gets the custom attributes for this element.
        /// </summary>
        /// <value>The custom attributes.</value>
        [Browsable(false)]
        public override AttributeCollection Attributes
        {
            get
            {
                return base.Attributes;
            }
        }

        /// <summary>
        /// Indicates whether this node must be visible in designers.
        /// </summary>
        /// <value></value>
        [Browsable(false)]
        public override bool UIEnabled
        {
            get
            {
                return base.UIEnabled;
            }
            set
            {
                base.UIEnabled = value;
            }
        }

        /// <summary>
        /// Gets the messages.
        /// </summary>
        /// <value>The messages.</value>
        [Browsable(false)]
        public override MessageCollection Messages
        {
            get
            {
                return base.Messages;
            }
        }
        #endregion

        #region Attributes

        /// <summary>
        /// Gets or sets the name of this store.
        /// </summary>
        /// <value>The name.</value>
        [ModelValue(AlwaysWrite = true)]
        [Description("Defines the schema name.")]
        [ModelLevel(ModelLevel.User)]
        [Category("Model")]
        [DisplayName("Name")]
        public string Name
        {
            get
            {
                // The name is read lazily from the XML and cached. A missing "name" attribute is
                // reported through Project.Throw and yields null, so the next read retries the
                // lookup.
                if (_name == null)
                {
                    _name = XmlUtilities.GetAttribute(Element, "name");
                    if (_name == null)
                    {
                        Project.Throw(Project, new CodeFluentException(this, string.Format(CultureInfo.CurrentCulture, NodeMessages.PropertyAttributeMissing, Node.GetNodeType(Element))));
                        return null;
                    }

                    // The stored name is a composite format string: {0} is the project default
                    // namespace (null when there is no project), {1} the origin name, {2} the
                    // relative origin name. A name of "{0}" under default namespace "Sample"
                    // resolves to "Sample".
                    _name = string.Format(CultureInfo.CurrentCulture, _name, Project != null ? Project.DefaultNamespace : null, OriginName, RelativeOriginName);
                    Initialize();
                }
                return _name;
            }
            set
            {
                // The default store is named after the project default namespace, and renaming it
                // is refused before any other check.
                if (IsDefault)
                {
                    throw new CodeFluentException(NodeMessages.DefaultStoreNameCannotBeChanged);
                }

                // Comparing against the Name getter forces the lazy load first, so assigning the
                // current name writes nothing and skips the duplicate check.
                if (Name == value)
                {
                    return;
                }

                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("name", NodeMessages.ObjectNameCannotBeNullOrEmpty);
                }

                // Uniqueness is checked by name across the project's stores. A store that is not
                // attached to a project skips this check.
                if (Project != null && Project.Stores[value] != null)
                {
                    throw new ArgumentNullException("name", string.Format(CultureInfo.CurrentCulture, NodeMessages.ProductFormattedElementNameAlreadyExists, value, NodeType));
                }

                _name = value;
                // The cached field and the XML attribute are updated together so that the lazy
                // getter and the saved document agree.
                XmlUtilities.SetAttribute(Element, "name", value);
                Initialize();
            }
        }

        /// <summary>
        /// Gets or sets the default connection string to access stored data.
        /// </summary>
        /// <value>The default connection string.</value>
        [DisplayName("Default Connection String")]
        [Description("Defines the default connection string for this store.")]
        [ModelValue(DynamicDefaultValue = true)]
        [ModelLevel(ModelLevel.User)]
        [Category("Persistence")]
        public string DefaultConnectionString
        {
            get
            {
                string attribute = XmlUtilities.GetAttribute(Element, "defaultConnectionString");
                if (attribute != null)
                {
                    // An explicit connection string is itself a format string: {0} is the store
                    // name and {1} its escaped database name, so one template can serve any store.
                    attribute = string.Format(CultureInfo.CurrentCulture, attribute, Name, GalreToConfiguration.EscapeDatabaseName(Name));
                }
                else
                {
                    // Without the attribute, the value comes from configuration keyed by store
                    // name, the same value TryGetDefaultValue returns.
                    attribute = GalreToConfiguration.GetDefaultConnectionString(Name);
                }
                return attribute;
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "defaultConnectionString", value);
            }
        }

        #endregion

        internal Schema AddSchema(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            // The element is created in the project's document but not appended to this store's
            // element here; the schema only joins the Schemas collection.
            XmlElement element = Element.OwnerDocument.CreateElement(Constants.CodeFluentNamespacePrefix, Schema.XmlElementName, Constants.CodeFluentNamespaceUri);
            XmlUtilities.SetAttribute(element, "name", name);
            return AddSchemaInternal(element);
        }

        internal static Store CreateActiveStore(Project model)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            // The element is created but never appended to the project document, so this implicit
            // store is not written back unless attached elsewhere.
            XmlElement element = model.Element.OwnerDocument.CreateElement(Constants.CodeFluentNamespacePrefix, _elementName, Constants.CodeFluentNamespaceUri);
            XmlUtilities.SetAttribute(element, "name", model.DefaultNamespace);

            // Work with no backend element added to the model...
            Store store = new Store(model, 0, element);
            // Clearing the dirty flag before setting IsDefault keeps the new store from counting
            // as an unsaved change; the order matters because the Name setter rejects renames once
            // IsDefault is true.
            store.IsDirty = false;
            store.IsDefault = true;
            return store;
        }
    }

    /// <summary>
    /// Contains a set of stores.
    /// </summary>
    [TypeConverter(typeof(CollectionTypeConverter))]
    public sealed class StoreCollection : ChildNodeCollection<Store>
    {
        internal StoreCollection(Node parent)
            : base(parent)
        {
        }

        /// <summary>
        /// Clones an 'empty' collection.
        /// </summary>
        /// <returns>The cloned collection.</returns>
        protected override SortableBindingCollection<Store, string> CloneEmptyCollection()
        {
            return new StoreCollection(null);
        }

        /// <summary>
        /// Inserts the item.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="item">The item.</param>
        protected override void InsertItem(int index, Store item)
        {
            // A store whose name cannot be resolved is rejected, because the collection is keyed
            // by name.
            if (item != null && item.Name == null)
            {
                throw new CodeFluentException(Parent, string.Format(CultureInfo.CurrentCulture, NodeMessages.PropertyAttributeMissing, Node.GetNodeType(item.Element)));
            }
            base.InsertItem(index, item);
        }

        /// <summary>
        /// Merge the stores.
        /// </summary>
        /// <param name="procedure">The procedure or null.</param>
        internal void Merge(ProcedureStatement procedure)
        {
            if (procedure == null)
            {
                return;
            }
            Merge(procedure.Stores);
        }

        /// <summary>
        /// Merge the stores.
        /// </summary>
        /// <param name="procedures">The procedures or null.</param>
        internal void Merge(ProcedureStatementCollection procedures)
        {
            if (procedures == null)
            {
                return;
            }

            foreach (ProcedureStatement procedure in procedures)
            {
                Merge(procedure);
            }
        }

        /// <summary>
        /// Merge the stores.
        /// </summary>
        /// <param name="tables">The tables or null.</param>
        internal void Merge(TableCollection tables)
        {
            if (tables == null)
            {
                return;
            }

            foreach (Table table in tables)
            {
                Merge(table);
            }
        }

        /// <summary>
        /// Merge the stores.
        /// </summary>
        /// <param name="table">The table or null.</param>
        internal void Merge(Table table)
        {
            if (table == null)
            {
                return;
            }

            // A table without an entity belongs to a relation, so both stores of the relation's
            // entities are merged.
            if (table.Entity != null)
            {
                Merge(table.Entity.Store);
            }
            else
            {
                Merge(table.Relation.Entity.Store);
                Merge(table.Relation.RelatedEntity.Store);
            }
        }

        /// <summary>
        /// Merge the stores.
        /// </summary>
        /// <param name="stores">The stores or null.</param>
        internal void Merge(StoreCollection stores)
        {
            if (stores == null)
            {
                return;
            }

            foreach (Store store in stores)
            {
                Merge(store);
            }
        }

        /// <summary>
        /// Merge the store.
        /// </summary>
        /// <param name="store">The store or null.</param>
        internal void Merge(Store store)
        {
            if (store == null)
            {
                return;
            }

            // Lookup is by name, so a second store instance with an existing name is ignored and
            // the first one kept. Null inputs at every Merge level are no-ops.
            Store s = this[store.Name];
            if (s != null)
            {
                return;
            }
            
            Add(store);
        }
    }
}
