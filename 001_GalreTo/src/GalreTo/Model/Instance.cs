/*
 * Models one stored record of an entity: it is backed by an XML element and holds a collection of
 * per-property values, from which its key values are derived. Constructors that take an element
 * create the value collections, read the child elements into values, compute the keys and, for
 * model-loaded instances, fill in or check default values, in that order. Import builds an
 * instance from a DataRow instead, setting keys directly and then adding values. Setting the keys
 * rebuilds the serialized entity key, which feeds the Key, ModelId and naming members. Sorting
 * uses an explicit sort order when both sides have one, otherwise key comparison.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Xml;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Common.Naming;
using GalreTo.Model.Persistence;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model
{
    [DebuggerDisplay("{DisplayName}")]
    [Editor(typeof(GalreTo.Model.Design.InstanceComponentEditor), typeof(System.ComponentModel.ComponentEditor))]
    public sealed class Instance : KeyNode<string>, IDisplayNamedObject, IEditableNamedObject, INamedObject, IComparable<Instance>, IComparable
    {
        #region Fields

        /// <summary>
        /// XML element name reported through ElementName for this node kind.
        /// </summary>
        internal const string ElementType = "instance";

        /// <summary>
        /// Counter for indexes handed to instance values; it is internal and is also advanced
        /// directly when values are loaded or synthesized from defaults, so every value gets a
        /// distinct index.
        /// </summary>
        internal int m_nextValueIndex = 0;
        /// <summary>
        /// Key values of this instance, one per key column after composite keys are flattened; set
        /// only through the Keys property so the entity key stays in sync.
        /// </summary>
        private object[] m_keys;
        private readonly bool m_fromModel;
        private readonly bool m_requireDefaultKeys;
        private int m_nextChildIndex = 0;
        /// <summary>
        /// Key captured just before attaching or detaching, so key-change notification can be
        /// raised with the old key once the DOM operation completes; null when no notification is
        /// pending.
        /// </summary>
        private string m_keyOnAttached;
        /// <summary>
        /// Sentinel -1 means no sort order has been set on this object yet, so the getter falls
        /// back to the XML attribute.
        /// </summary>
        private int m_sortOrder = -1;

        /// <summary>
        /// Forwards with isNew set to false, for instances read from existing XML.
        /// </summary>
        internal Instance(Entity entity, int modelIndex, XmlElement element, bool fromModel)
            : this(entity, modelIndex, element, fromModel, false)
        {
        }

        internal Instance(Entity entity, int modelIndex, XmlElement element, bool fromModel, bool isNew)
            : base(entity, modelIndex, element, isNew)
        {
            // Both collections must exist before LoadChildNodes runs, because loading adds into
            // Values and key computation reads from it.
            this.Rows = new RowCollection(this);
            this.Values = new InstanceValueCollection(this);

            m_fromModel = fromModel;
            // Loads values and computes keys immediately; default keys are not required on this
            // path, so a missing key value is reported.
            this.LoadChildNodes();
        }

        /// <summary>
        /// Used only by Create, to pass the requireDefaultKeys flag through to ComputeKeys before
        /// LoadChildNodes runs.
        /// </summary>
        private Instance(Entity entity, int modelIndex, XmlElement element, bool fromModel, bool isNew, bool requireDefaultKeys)
            : base(entity, modelIndex, element, isNew)
        {
            this.Rows = new RowCollection(this);
            this.Values = new InstanceValueCollection(this);

            m_fromModel = fromModel;
            m_requireDefaultKeys = requireDefaultKeys;
            this.LoadChildNodes();
        }

        /// <summary>
        /// Creates an empty detached instance with no element loading and no keys; FromDataRow uses
        /// it and sets keys itself.
        /// </summary>
        public Instance()
        {
            this.Rows = new RowCollection(this);
            this.Values = new InstanceValueCollection(this);
        }

        /// <summary>
        /// Renders a row for error messages as comma-separated "Name (Type) = "value"" pairs, e.g.
        /// Id (System.Int32) = "5", Code (System.String) = "A".
        /// </summary>
        private static string FormatRow(DataRow item)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            foreach (DataColumn column in item.Table.Columns)
            {
                if (sb.Length > 0)
                {
                    sb.Append(", ");
                }

                sb.Append(column.ColumnName);
                sb.Append(" (");
                sb.Append(column.DataType);
                sb.Append(") = \"");

                object value = item[column];
                sb.Append(value);
                sb.Append("\"");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Builds an instance from an imported DataRow: resolves key values first, adds the
        /// instance to the entity, then adds one value per mapped column and one joined value per
        /// property spread over several columns. Returns null when a reported error does not stop
        /// execution.
        /// </summary>
        internal static Instance FromDataRow(GalreTo.Model.Import.Importer importer, Entity entity, DataRow row)
        {
            if (importer == null)
            {
                throw new ArgumentNullException("importer");
            }

            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            if (row == null)
            {
                throw new ArgumentNullException("row");
            }


            Instance instance = new Instance();
            List<object> keys = new List<object>();

            IEnumerable<Property> properties;
            // When the entity exposes no key-property list, falls back to scanning all its
            // properties for ones flagged as keys; having none at all is an error.
            if (entity.KeyProperties.Count == 0)
            {
                List<Property> list = new List<Property>();
                foreach (Property property in entity.Properties)
                {
                    if (property.IsKey)
                    {
                        list.Add(property);
                    }
                }
                if (list.Count == 0)
                {
                    Project.Throw(entity.Project, new CodeFluentException(entity, NodeMessages.EntityDesignXmlSerializeErrorEntityMissingKey(entity.ClrFullTypeName)));
                    return null;
                }
                properties = list;
            }
            else
            {
                properties = entity.KeyProperties;
            }

            foreach (Property keyProperty in properties)
            {
                object key = null;
                try
                {
                    // A key property mapped to columns is read by its first column's name,
                    // otherwise by its persistence name.
                    if (keyProperty.Columns.Count > 0)
                    {
                        key = row[keyProperty.Columns[0].Name];
                    }
                    else
                    {
                        key = row[keyProperty.PersistenceName];
                    }
                }
                catch (ArgumentException)
                {
                    // ignore error, keyProperty not found
                }

                // A key column missing from the row reaches here as null; with skipping enabled
                // that key part is simply left out, so the key array may be shorter than the key
                // property count.
                if (key == null)
                {
                    if (importer.InstanceImportOptions.SkipUnmappedInstanceRowValues == false)
                    {
                        Project.Throw(entity.Project, new CodeFluentException(keyProperty, NodeMessages.InstanceImportErrorNoMatchingInstanceValue(keyProperty.Name, keyProperty.Columns.Count > 0 ? keyProperty.Columns[0].Name : keyProperty.PersistenceName, entity.ClrFullTypeName, FormatRow(row))));
                        return null;
                    }

                    continue;
                }

                keys.Add(key);
            }

            // Every key part was skipped, so there is nothing to identify the instance.
            if (keys.Count == 0)
            {
                Project.Throw(entity.Project, new CodeFluentException(entity, NodeMessages.InstanceImportErrorNoKey(entity.ClrFullTypeName, FormatRow(row))));
                return null;
            }

            // Keys are assigned before the instance joins the entity's collection so it enters
            // with its entity key already built.
            instance.Keys = keys.ToArray();

            entity.Instances.Add(instance);

            // Groups row columns that did not match a property directly under the property they
            // belong to, for properties stored across several columns.
            Dictionary<Property, List<DataColumn>> properties2 = new Dictionary<Property, List<DataColumn>>();

            foreach (DataColumn column in row.Table.Columns)
            {
                // Direct match of the row column to a property, ignoring case under the current
                // culture.
                Property property = entity.AllProperties.FindByColumn(column.ColumnName, StringComparison.CurrentCultureIgnoreCase);
                if (property == null)
                {
                    // With a mapped table, a row column is attached to the property of every table
                    // column with the same name, ignoring case; without a table, property
                    // persistence names are searched instead.
                    if (entity.Table != null)
                    {
                        // if a column has the same name, use it
                        foreach (Column cf_Column in entity.Table.Columns)
                        {
                            if (cf_Column.Property != null && string.Compare(cf_Column.Name, column.ColumnName, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                List<DataColumn> lst;
                                if (properties2.TryGetValue(cf_Column.Property, out lst) == false)
                                {
                                    lst = new List<DataColumn>();
                                    properties2.Add(cf_Column.Property, lst);
                                }
                                lst.Add(column);
                            }
                        }
                    }
                    else
                    {
                        foreach (
                            Property cf_Property in
                                entity.AllProperties)
                        {
                            bool found = false;
                            foreach (string name in cf_Property.PersistenceNames)
                            {
                                if (string.Compare(name, column.ColumnName, StringComparison.CurrentCultureIgnoreCase) == 0)
                                {
                                    List<DataColumn> lst;
                                    if (properties2.TryGetValue(cf_Property, out lst) == false)
                                    {
                                        lst = new List<DataColumn>();
                                        properties2.Add(cf_Property, lst);
                                    }
                                    lst.Add(column);
                                    found = true;
                                }
                            }
                            // Stops at the first property owning a matching persistence name, so
                            // one row column is grouped under one property in this branch.
                            if (found)
                            {
                                break;
                            }
                        }
                    }
                    // Unmatched columns never produce a direct value; they are only handled by the
                    // grouped pass below.
                    continue;
                }

                InstanceValue value;
                // Binary large object properties get a metadata value that the importer fills from
                // the row; other properties store the row value as text.
                if (property.IsBinaryLargeObject)
                {
                    value = new MetaDataInstanceValue();
                }
                else
                {
                    value = new InstanceValue();
                }
                value.Name = property.Name;
                // Imported values are tagged with the invariant culture's identifier, matching the
                // invariant formatting used by GetStringValue.
                value.CultureName = System.Globalization.CultureInfo.InvariantCulture.LCID.ToString();

                if (property.IsBinaryLargeObject)
                {
                    importer.ImportBlobInstance(instance, (MetaDataInstanceValue)value, property, row, column);
                }
                else
                {
                    value.Value = GetStringValue(row, column);
                }
                value.IsNull = IsNullValue(row, column);

                instance.Values.Add(value);
                // Runs after the value is in the collection, presumably once it can see its owning
                // instance and property.
                value.CopyShape();
            }


            // Builds one value per grouped property by joining its columns' text with the entity
            // key separator, in the order of the property's persistence names.
            foreach (KeyValuePair<Property, List<DataColumn>> pair in properties2)
            {
                InstanceValue valueInstance = new InstanceValue();
                valueInstance.Name = pair.Key.Name;
                valueInstance.CultureName = System.Globalization.CultureInfo.InvariantCulture.LCID.ToString();

                System.Text.StringBuilder newValue = new System.Text.StringBuilder();
                // Example: persistence names ["A","B"] and row columns B="2", A="1" sort to A then
                // B, giving "1", separator, "2".
                pair.Value.Sort(new PropertyColumnComparer(pair.Key));
                // The joined value counts as null only if every contributing column is null or
                // DBNull.
                bool isNull = true;
                foreach (DataColumn column in pair.Value)
                {
                    if (newValue.Length > 0)
                    {
                        newValue.Append(GalreToConfiguration.EntityKeySeparator);
                    }
                    newValue.Append(GetStringValue(row, column));

                    if (isNull && !IsNullValue(row, column))
                    {
                        isNull = false;
                    }
                }
                // An all-empty join, such as when every column is DBNull, stores a null value
                // rather than an empty string.
                if (newValue.ToString().Length > 0)
                {
                    valueInstance.Value = newValue.ToString();
                }
                else
                {
                    valueInstance.Value = null;
                }
                valueInstance.IsNull = isNull;
                instance.Values.Add(valueInstance);
                valueInstance.CopyShape();
            }

            return instance;
        }

        /// <summary>
        /// Orders DataColumns by the position of their names in a property's persistence names; a
        /// name not in the list gets index -1 and so sorts first.
        /// </summary>
        private class PropertyColumnComparer : IComparer<DataColumn>
        {
            private readonly List<string> m_columnNames;

            public PropertyColumnComparer(Property property)
            {
                this.m_columnNames = new List<string>(property.PersistenceNames);
            }

            int IComparer<DataColumn>.Compare(DataColumn x, DataColumn y)
            {
                return m_columnNames.IndexOf(x.ColumnName).CompareTo(m_columnNames.IndexOf(y.ColumnName));
            }
        }

        /// <summary>
        /// Treats both DBNull and a CLR null as a null cell.
        /// </summary>
        private static bool IsNullValue(DataRow item, DataColumn column)
        {
            object value = item[column];
            if (Convert.IsDBNull(value))
            {
                return true;
            }
            if (value == null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Converts a cell to text: DBNull gives null, values implementing the SQL Server
        /// IBinarySerialize interface are serialized to bytes and returned as hex, and anything
        /// else is converted to string with the invariant culture.
        /// </summary>
        private static string GetStringValue(DataRow item, DataColumn column)
        {
            object value = item[column];
            if (Convert.IsDBNull(value))
            {
                return null;
            }
            Microsoft.SqlServer.Server.IBinarySerialize serializable = value as Microsoft.SqlServer.Server.IBinarySerialize;
            if (serializable != null)
            {
                using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
                {
                    using (System.IO.BinaryWriter writer = new System.IO.BinaryWriter(stream))
                    {
                        serializable.Write(writer);
                        return ConvertUtilities.ToHexa(stream.ToArray());
                    }
                }
            }
            return ConvertUtilities.ChangeType<string>(value, System.Globalization.CultureInfo.InvariantCulture);
        }
        #endregion

        #region Model Id
        /// <summary>
        /// Qualifies the entity key with the entity's CLR full type name, e.g. "Shop.Customer/42";
        /// without an entity the bare entity key is returned.
        /// </summary>
        public override string Key
        {
            get
            {
                if (this.Entity == null)
                {
                    return this.EntityKey;
                }
                return this.Entity.ClrFullTypeName + "/" + this.EntityKey;
            }
        }
        #endregion
        #region Key Node overrides
        /// <summary>
        /// Routes instance value children into Values and reports them handled; other node kinds go
        /// to the base class.
        /// </summary>
        protected internal override bool AddingChildNode(Node child)
        {
            InstanceValue value = child as InstanceValue;
            if (value != null)
            {
                Values.Add(value);
                return true;
            }
            return base.AddingChildNode(child);
        }

        protected internal override bool RemovingChildNode(Node child)
        {
            InstanceValue value = child as InstanceValue;
            if (value != null)
            {
                Values.Remove(value);
                return true;
            }
            return base.RemovingChildNode(child);
        }

        /// <summary>
        /// Values and other children are numbered by separate counters, so each sequence starts at
        /// 0 independently.
        /// </summary>
        internal override int GetNextIndex(Node child)
        {
            if (child is InstanceValue)
            {
                return this.m_nextValueIndex++;
            }
            return this.m_nextChildIndex++;
        }

        /// <summary>
        /// After the base children are ensured, the values are merged into the child node list so
        /// they appear as children.
        /// </summary>
        protected internal override void EnsureChildNodes()
        {
            base.EnsureChildNodes();

            this.ChildNodes.EnsureChildNodes(this.Values);
        }
        #endregion

        protected internal override bool CanHaveMessages
        {
            get
            {
                return false;
            }
        }

        #region SortOrder Property

        [Category("Model")]
        [DisplayName("Sort Order")]
        [Description("Defines the instance sort order in declaring entity Instances collection.")]
        [ModelValue(0)]
        [ModelLevel(ModelLevel.Partial)]
        public int SortOrder
        {
            // Until set through this property, the value comes from the "sortOrder" attribute,
            // defaulting to 0 when absent.
            get
            {
                if (m_sortOrder < 0)
                {
                    return XmlUtilities.GetAttribute(Element, "sortOrder", 0, CultureInfo.CurrentCulture);
                }
                return m_sortOrder;
            }
            set
            {
                // Comparing against the getter means a value equal to the stored attribute does
                // not rewrite the element or the cache.
                if (this.SortOrder == value)
                {
                    return;
                }

                XmlUtilities.SetAttribute(Element, "sortOrder", value.ToString());
                m_sortOrder = value;
            }
        }
        #endregion

        #region DisplayName Property

        [Category("Surface Rendering")]
        [Description("Defines this instance display name. Used in design mode only.")]
        [DisplayName("Display Name")]
        [ModelLevel(ModelLevel.Partial)]
        /// <summary>
        /// Gets the name of the instance: its key value within its entity.
        /// </summary>
        public string Name
        {
            get { return this.EntityKey; }
        }

        /// <summary>
        /// Reads only the displayName attribute; it is null when the attribute is absent or blank
        /// after Nullify.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return this.ElementDisplayName;
            }
            set
            {
                if (value == this.DisplayName)
                {
                    return;
                }

                // Nullify turns the value into null when it carries no text, which SetAttribute is
                // given in place of an empty attribute value.
                XmlUtilities.SetAttribute(this.Element, "displayName", ConvertUtilities.Nullify(value, true));
                this.OnPropertyChanged("DisplayName");
            }
        }
        #endregion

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
        /// For regular entities, reads each unfinished key property's value and flattens it into
        /// the key array: array-typed values contribute each element, so composite parts become
        /// separate keys. Lightweight entities always get a fresh Guid as their single key instead.
        /// </summary>
        internal void ComputeKeys(bool requireDefaultKeys)
        {
            if (this.Entity.IsLightWeight == false)
            {
                List<object> keyList = new List<object>();

                foreach (Property keyProperty in this.Entity.GetUnfinishedKeyProperties())
                {
                    InstanceValue keyValue = this.Values[keyProperty];
                    if (keyValue == null)
                    {
                        // A missing key value is reported only when default keys are not required;
                        // either way that key part is skipped.
                        if (requireDefaultKeys == false)
                        {
                            CodeFluentException ex = new CodeFluentException(this, NodeMessages.InstanceImportErrorNoInstanceValue(keyProperty.Name, this.Entity.ClrFullTypeName, Element.OuterXml));
                            Project.Throw(ex);
                        }

                        continue;
                    }

                    if (keyValue.TypedValue == null)
                    {
                        CodeFluentException ex = new CodeFluentException(keyValue, NodeMessages.InstanceImportErrorInstanceValueNull(keyProperty.Name, this.Entity.ClrFullTypeName, Element.OuterXml));
                        Project.Throw(ex);
                        continue;
                    }

                    // A key equal to the property's typed default is rejected when the property
                    // must use its persistence default value, since that value would not identify
                    // the row.
                    if (keyValue.TypedValue.Equals(keyProperty.TypedDefaultValue) && keyProperty.MustUsePersistenceDefaultValue)
                    {
                        CodeFluentException ex = new CodeFluentException(keyValue, NodeMessages.CodeFluentInstanceCheckKeyNotNullOrDefault(keyProperty.Name, this.Entity.ClrFullTypeName, keyValue.TypedValue, keyValue.TypedValue.GetType().FullName, Element.OuterXml));
                        Project.Throw(ex);
                        continue;
                    }

                    object[] values = keyValue.TypedValue as object[];
                    if (values != null)
                    {
                        foreach (object subValue in values)
                        {
                            keyList.Add(subValue);
                        }
                    }
                    else
                    {
                        keyList.Add(keyValue.TypedValue);
                    }
                }

                this.Keys = keyList.ToArray();
                return;
            }
            this.Keys = new object[] { Guid.NewGuid() };
        }

        /// <summary>
        /// Loads child elements that are design-enabled for this project, then computes keys; the
        /// key computation must follow loading because it reads from Values.
        /// </summary>
        protected internal override void LoadChildNodes()
        {
            foreach (XmlNode node in this.Element)
            {
                XmlElement elem = node as XmlElement;
                if (elem != null && GalreTo.Model.Project.IsDesignEnabled(this.Project, elem))
                {
                    // Elements with no explicit node type are treated as instance values.
                    NodeType type = Node.GetNodeType(elem, NodeType.InstanceValue);
                    switch (type)
                    {
                        case NodeType.InstanceValue:
                            this.LoadInstanceValue(elem);
                            continue;
                        case NodeType.Comment:
                            continue;
                        default:
                            // Any other node kind is reported as unknown, including a shallow copy
                            // of the element's XML for context.
                            this.Project.Throw(new CodeFluentException(Node.CreateNodeInfo(this, elem as IXmlLineInfo), NodeMessages.UnknownNode(elem.Name, elem.CloneNode(false).OuterXml)));
                            continue;
                    }
                }
            }

            this.ComputeKeys(m_requireDefaultKeys);

            // Default-value filling and checking runs only for instances read from the model, not
            // for ones built by Create.
            if (m_fromModel)
            {
                this.CheckDefaultValues();
            }
        }


        /// <summary>
        /// For each non-key, non-identity, non-set property, makes sure a usable value exists:
        /// non-nullable properties need an existing value or a declared default, otherwise an error
        /// is raised; missing values are synthesized from the default's text. Nullable properties
        /// only get a synthesized value when a default is declared. Requires an entity.
        /// </summary>
        public void CheckDefaultValues()
        {
            if (Entity == null)
            {
                throw new InvalidOperationException();
            }

            foreach (Property property in Entity.AllProperties)
            {
                if (property.IsKey) continue;
                if (property.IsPersistenceIdentity) continue;
                if (property.IsSet) continue;

                object defaultValue;
                if (property.IsDefaultValueSpecified && !property.IsKey)
                {
                    defaultValue = property.TypedDefaultValue;
                }
                else
                {
                    defaultValue = null;
                }

                if (property.IsNullable == false)
                {
                    InstanceValue value = Values[property];
                    if (value == null && defaultValue == null)
                    {
                        Project.Throw(
                            new CodeFluentException(this, NodeMessages.InstanceImportErrorNoInstanceValue(
                                property.Name, Entity.ClrFullTypeName, Element.OuterXml)));
                    }
                    else
                    {
                        // The declared default is written as text via ToString and added as an
                        // external value with the next value index.
                        if (value == null)
                        {
                            value = InstanceValue.CreateExternalInstanceValue(Project, this,
                                this.m_nextValueIndex++, property, defaultValue.ToString());
                            Values.Add(value);
                        }

                        // A present but null typed value is still rejected for a non-nullable
                        // property.
                        if (value.TypedValue == null)
                        {
                            Project.Throw(
                                new CodeFluentException(value, NodeMessages.InstanceImportErrorInstanceValueNull(
                                    property.Name, Entity.ClrFullTypeName, Element.OuterXml)));
                        }
                        else if (value.TypedValue.Equals(property.TypedDefaultValue) && property.MustUsePersistenceDefaultValue)
                        {
                            Project.Throw(
                                new CodeFluentException(value, NodeMessages.CodeFluentInstanceCheckKeyNotNullOrDefault(property.Name,
                                    Entity.ClrFullTypeName, value.TypedValue, value.TypedValue.GetType().FullName,
                                    Element.OuterXml)));
                        }
                    }
                }
                else
                {
                    if (defaultValue != null)
                    {
                        // if not available, add it with a default value
                        InstanceValue value = Values[property];
                        if (value == null)
                        {
                            value = InstanceValue.CreateExternalInstanceValue(Project, this,
                                this.m_nextValueIndex++, property, defaultValue.ToString());
                            Values.Add(value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates a value from one XML element after resolving its property name and syntax;
        /// unknown property names are reported and the element is dropped.
        /// </summary>
        private void LoadInstanceValue(XmlElement elem)
        {
            GalreTo.Model.Packaging.PackageSaveOption syntax;
            string propertyName = InstanceValue.GetNameAndSyntaxType(this.Project, elem, out syntax);

            Property property = this.Entity.AllProperties[propertyName];
            if (property == null)
            {
                GalreTo.Model.Project.Throw(this.Project, new CodeFluentException(Node.CreateNodeInfo(this, elem as IXmlLineInfo), NodeMessages.MissingPropertyNode(propertyName, this.Entity.ClrFullTypeName)));
                return;
            }

            InstanceValue instanceValue;
            if (property.IsBinaryLargeObject)
            {
                instanceValue = new MetaDataInstanceValue(this, this.m_nextValueIndex++, elem);
            }
            else
            {
                instanceValue = new InstanceValue(this, this.m_nextValueIndex++, elem);
            }
            instanceValue.SyntaxType = syntax;
            instanceValue.Property = property;

            // A later element for the same property replaces the earlier one, so the last
            // occurrence wins.
            InstanceValue actualInstanceValue = this.Values[instanceValue.Name];
            if (actualInstanceValue != null)
            {
                this.Values.Remove(actualInstanceValue);
            }

            this.Values.Add(instanceValue);
        }


        #region Constants
        public override string ElementName
        {
            get
            {
                return ElementType;
            }
        }
        #endregion

        #region IModelId Members
        /// <summary>
        /// Falls back to the model index, e.g. "3", while the entity key is null or empty.
        /// </summary>
        public override string ModelId
        {
            get
            {
                if (String.IsNullOrEmpty(EntityKey) == false)
                {
                    return EntityKey;
                }
                return ModelIndex.ToString();
            }
        }
        #endregion

        #region Part Property

        [ModelLevel(ModelLevel.Partial)]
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
        #endregion

        #region Entity Property

        [Category("Model")]
        [Description("The declaring entity.")]
        [DisplayName("Entity")]
        [ModelLevel(ModelLevel.Partial)]
        public Entity Entity
        {
            get
            {
                return (Entity)base.ModelParent;
            }
        }
        #endregion

        #region Keys Property

        [Browsable(false)]
        [Category("Model")]
        public object[] Keys
        {
            // Holds the flattened key values last assigned; null until keys are computed or set.
            get
            {
                return m_keys;
            }
            set
            {
                // Assigning an equivalent array is a no-op, so no identifiers are recomputed and
                // no events are raised.
                if (ConvertUtilities.IsSame(value, m_keys))
                {
                    return;
                }

                // The old key string is captured before mutation so change notification can
                // compare and report it.
                string oldKey = this.Key;

                m_keys = value;
                this.EntityKey = GalreToPersistence.BuildEntityKey(m_keys);

                // Identifiers derived from the key are refreshed before listeners are told the key
                // changed.
                this.RecomputeUniqueIds();
                if (oldKey != this.Key)
                {
                    this.OnKeyChanged(oldKey);
                    this.OnPropertyChanged(nameof(Key));
                    this.OnPropertyChanged(nameof(EntityKey));
                }
            }
        }
        #endregion

        /// <summary>
        /// Raises key change with the key captured in AttachingToDom once attachment has completed,
        /// then clears the pending key.
        /// </summary>
        protected override void AttachedToDom()
        {
            base.AttachedToDom();

            if (m_keyOnAttached != null)
            {
                this.OnKeyChanged(m_keyOnAttached);
                m_keyOnAttached = null;
            }
        }

        /// <summary>
        /// Captures the current key before the base attach runs, for notification after attachment.
        /// </summary>
        protected override void AttachingToDom()
        {
            m_keyOnAttached = this.Key;

            base.AttachingToDom();
        }

        /// <summary>
        /// Same pattern as attaching: notification uses the key captured in DetachingFromDom, after
        /// the base detach finishes.
        /// </summary>
        protected override void DetachedFromDom()
        {
            base.DetachedFromDom();

            if (m_keyOnAttached != null)
            {
                this.OnKeyChanged(m_keyOnAttached);
                m_keyOnAttached = null;
            }
        }

        protected override void DetachingFromDom()
        {
            m_keyOnAttached = this.Key;

            base.DetachingFromDom();
        }

        #region EntityKey Property

        [DefaultValue((string)null)]
        [Category("Model")]
        [Description("The serialized entity key. For composite keys, the CodeFluentEntityKeySeparator is used.")]
        [DisplayName("Entity Key")]
        [ModelLevel(ModelLevel.Partial)]
        public string EntityKey { get; private set; }
        #endregion

        public override NodeType NodeType
        {
            get
            {
                return NodeType.Instance;
            }
        }

        #region Rows Property

        [Category("Model")]
        [Description("Defines the collection of table rows associated with this instance.")]
        [DisplayName("Rows")]
        [ModelLevel(ModelLevel.Partial)]
        [Editor(typeof(GalreTo.Runtime.Design.ReadOnlyCollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public RowCollection Rows { get; private set; }
        #endregion

        #region Values Property

        [Category("Model")]
        [Description("Defines the collection of values associated with this instance.")]
        [DisplayName("Values")]
        [Editor(typeof(GalreTo.Model.Design.FormEditor<GalreTo.Model.Design.NewInstance>), typeof(System.Drawing.Design.UITypeEditor))]
        [ModelLevel(ModelLevel.Partial)]
        public InstanceValueCollection Values { get; private set; }
        #endregion

        #region Instance Factory

        /// <summary>
        /// Creates a fresh instance element in the project document and builds the instance from it
        /// with requireDefaultKeys passed through; fromModel is false, so default values are not
        /// checked.
        /// </summary>
        internal static Instance Create(Project project, Entity entity, int modelIndex, bool requireDefaultKeys)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }

            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            XmlElement element = project.Element.OwnerDocument.CreateElement("cf", "instance", "http://www.codefluent.example/model/2007/instance");
            return new Instance(entity, modelIndex, element, false, false, requireDefaultKeys);
        }
        #endregion
        /// <summary>
        /// Rejects null with ArgumentNullException and non-Instance objects with ArgumentException
        /// before delegating to the typed comparison.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            if (object.ReferenceEquals(obj, null))
            {
                throw new ArgumentNullException("obj");
            }

            Instance other = obj as Instance;

            if (object.ReferenceEquals(other, null))
            {
                throw new ArgumentException(null, "obj");
            }

            return this.CompareTo(other);
        }

        /// <summary>
        /// Uses SortOrder only when both sides have a nonzero one, e.g. 3 versus 5 gives a negative
        /// result. If either is 0, instances of related entities (one derives from the other, or
        /// equivalent roots) compare by keys, and unrelated ones compare equal.
        /// </summary>
        public int CompareTo(Instance instance)
        {
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }

            if (this.SortOrder == 0 || instance.SortOrder == 0)
            {
                if ((this.Entity.DerivesFromOrEquals(instance.Entity) ||
                     instance.Entity.DerivesFromOrEquals(this.Entity)) ||
                     this.Entity.RootEntity.IsEquivalent(instance.Entity.RootEntity))
                {
                    return CompareKeys(this.Keys, instance.Keys);
                }
                return 0;
            }

            return this.SortOrder.CompareTo(instance.SortOrder);
        }

        /// <summary>
        /// Compares element by element up to the shorter length; pairs where either side is not
        /// IComparable are skipped. Example: [1,"a"] versus [1,"b"] returns the comparison of "a"
        /// with "b"; [1] versus [1,2] returns 0.
        /// </summary>
        private static int CompareKeys(object[] left, object[] right)
        {
            int l = left.Length <= right.Length
                ? left.Length
                : right.Length;
            for (int i = 0; i < l; i++)
            {
                IComparable m = left[i] as IComparable;
                IComparable n = right[i] as IComparable;
                if (m != null && n != null)
                {
                    int cp = m.CompareTo(n);
                    if (cp != 0)
                    {
                        return cp;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Writes the displayName attribute only when it has text after Nullify.
        /// </summary>
        protected override void WriteAttributes(XmlWriter writer, ProjectSaveOptions options)
        {
            base.WriteAttributes(writer, options);
            string displayName = ConvertUtilities.Nullify(XmlUtilities.GetAttribute<string>(this.Element, "displayName", null), true);
            if (displayName != null)
            {
                writer.WriteAttributeString("displayName", displayName);
            }
        }

        #region Private Methods
        #region DisplayName Property
        private string ElementDisplayName
        {
            get
            {
                if (this.Element != null)
                {
                    string displayName = ConvertUtilities.Nullify(XmlUtilities.GetAttribute<string>(this.Element, "displayName", null), true);
                    if (displayName != null)
                    {
                        return displayName;
                    }
                }
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Picks a name by priority: the value of an entity-display property, else the value of a
        /// collection-key property, else the entity key unless the entity is lightweight, in which
        /// case null.
        /// </summary>
        private string GetDefaultName()
        {
            foreach (InstanceValue value in Values)
            {
                if (value.Property != null && value.Property.IsEntityDisplay)
                {
                    return value.Value;
                }
            }

            foreach (InstanceValue value in Values)
            {
                if (value.Property != null && value.Property.IsCollectionKey)
                {
                    return value.Value;
                }
            }

            if (Entity == null || Entity.IsLightWeight == false)
            {
                return this.EntityKey;
            }

            return null;
        }

        #endregion

        /// <summary>
        /// An explicit display name is returned in single quotes, e.g. 'Main office'; otherwise the
        /// derived default name is used.
        /// </summary>
        string INamedObject.Name
        {
            get
            {
                string displayName = this.ElementDisplayName;

                if (displayName != null)
                {
                    return "'" + displayName + "'";
                }

                return this.GetDefaultName();
            }
        }

        /// <summary>
        /// Editing the name through this interface reads and writes the display name attribute.
        /// </summary>
        string IEditableNamedObject.Name
        {
            get
            {
                return this.DisplayName;
            }
            set
            {
                this.DisplayName = value;
            }
        }
    }
}
