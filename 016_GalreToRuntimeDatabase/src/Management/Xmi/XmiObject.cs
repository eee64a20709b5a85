/*
 * Wraps an XMI packagedElement for a UML class or enumeration and turns it into a Table or an
 * Enumeration of the enclosing Database. Property and operation attributes are loaded lazily from
 * direct ownedAttribute children, filtered by xmi:type. Associations is a list that
 * XmiAssociation.ApplyAssociation fills from outside, so it must run before ToTable for
 * association columns to appear. ToTable builds integer key columns, marking one for primary-key
 * creation, and Table.GetKeys later reads these marks and names to build keys. Objects sort by
 * Type, then Name, with nulls last.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Xml;
using GalreTo.Runtime.UI;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.Database.Management.Xmi
{
    [DebuggerDisplay("Name={Name} Id={Id}")]
    public class XmiObject : DataObject, IKeyable, IXmiEntry, IComparable, IComparable<XmiObject>
    {
        internal const string ElementName = "packagedElement";

        /// <summary>
        /// Caches LocalName; once computed it stays an empty string if the parent has no name.
        /// </summary>
        private string _localName;

        public XmlElement Element { get; private set; }
        public XmlNamespaceManager Manager { get; private set; }

        #region ...properties...

        public string Id { get; private set; }
        public string Type { get; private set; }
        public string Visibility { get; private set; }
        /// <summary>
        /// In the shown code this is read only by ToTable, where it drops attributes whose
        /// visibility is "private", ignoring case.
        /// </summary>
        public bool ExcludePrivateAttributes { get; set; }

        internal XmiObject(DataObject parent, XmlElement element, XmlNamespaceManager manager)
            : base(parent)
        {
            // With no element, a placeholder named "$" is built over a detached empty
            // packagedElement, and Manager, Id, Type and Visibility stay null.
            if (element == null)
            {
                Name = "$";
                XmlDocument document = new XmlDocument();
                document.LoadXml("<packagedElement/>");
                this.Element = (XmlElement)document.FirstChild;
            }
            else
            {
                this.Element = element;
                this.Manager = manager;

                XmlAttribute attribute = element.Attributes["id", "http://schema.omg.org/spec/XMI/2.1"];
                if (attribute != null)
                {
                    this.Id = attribute.Value;
                }

                attribute = element.Attributes["type", "http://schema.omg.org/spec/XMI/2.1"];
                if (attribute != null)
                {
                    this.Type = attribute.Value;
                }

                attribute = element.Attributes["name"];
                if (attribute != null)
                {
                    this.Name = this.GetSafeName(attribute.Value);
                }

                attribute = element.Attributes["visibility"];
                if (attribute != null)
                {
                    this.Visibility = attribute.Value;
                }
            }
        }

        /// <summary>
        /// Same trimming as XmiAttribute: whitespace first, then square brackets at either end.
        /// </summary>
        private string GetSafeName(string name)
        {
            name = name.Trim();
            name = name.Trim(new char[] { '[', ']' });
            return name;
        }

        private NamedCollection<XmiAttribute> _propertyAttributes;

        public NamedCollection<XmiAttribute> PropertyAttributes
        {
            get
            {
                if (_propertyAttributes == null)
                {
                    LoadPropertyAttributes();
                }

                return _propertyAttributes;
            }
        }

        private List<Pair<XmiAttribute, XmiObject>> _associations;

        public IList<Pair<XmiAttribute, XmiObject>> Associations
        {
            get
            {
                // Created empty on first access. Each entry pairs an association end with the
                // class at the other side, as appended by XmiAssociation.ApplyAssociation.
                if (this._associations == null)
                {
                    this._associations = new List<Pair<XmiAttribute, XmiObject>>();
                }

                return this._associations;
            }
        }

        private NamedCollection<XmiAttribute> _operationAttributes;

        public NamedCollection<XmiAttribute> OperationAttributes
        {
            get
            {
                if (_operationAttributes == null)
                {
                    LoadOperationAttributes();
                }

                return _operationAttributes;
            }
        }

        private NamedCollection<XmiAttribute> LoadAttributes(string type)
        {
            if (!type.StartsWith("uml:"))
            {
                type = "uml:" + type;
            }

            NamedCollection<XmiAttribute> xmiAttributesCollection = new NamedCollection<XmiAttribute>(this);
            // Only direct ownedAttribute children are read, not deeper descendants. For example,
            // "Operation" is prefixed to "uml:Operation" and matched against xmi:type, which needs
            // the xmi prefix mapped in Manager.
            string xmiAttibutesCollectionPath = "ownedAttribute[@xmi:type='" + type + "']";
            XmlNodeList xmiAttributesNodeList = this.Element.SelectNodes(xmiAttibutesCollectionPath, this.Manager);

            foreach (XmlNode xmiAttributeNode in xmiAttributesNodeList)
            {
                // Each attribute is parented to the Database found by walking up the parents, not
                // to this object; that parent is null when no Database is found.
                XmiAttribute xmiAttribute = new XmiAttribute(this.Database, (XmlElement)xmiAttributeNode, this.Manager);

                if (xmiAttribute != null && !xmiAttributesCollection.Contains(xmiAttribute))
                    xmiAttributesCollection.Add(xmiAttribute);
            }

            return xmiAttributesCollection;
        }

        private void LoadPropertyAttributes()
        {
            if (_propertyAttributes != null)
            {
                return;
            }

            _propertyAttributes = LoadAttributes("Property");
        }

        private void LoadOperationAttributes()
        {
            if (_operationAttributes != null)
            {
                return;
            }

            _operationAttributes = LoadAttributes("Operation");
        }

        /// <summary>
        /// Walks the Parent chain recursively and returns the first Database, or null when the root
        /// is reached. The Database property repeats this walk on every read.
        /// </summary>
        private Database FindDatabase(DataObject current)
        {
            Database database = current as Database;
            if (database != null)
                return database;

            if (current.Parent == null)
                return null;

            return FindDatabase(current.Parent);
        }

        public Database Database
        {
            get
            {
                return FindDatabase(this);
            }
        }

        public string LocalName
        {
            get
            {
                // Built once from the parent element's name, an underscore and this Name. For
                // example, package "Sales" and class "Order" give "Sales_Order". It is empty when
                // there is no parent node or the parent has no name attribute.
                if (this._localName == null)
                {
                    this._localName = string.Empty;

                    if (Element.ParentNode != null)
                    {
                        XmlAttribute nameAttributeParent = Element.ParentNode.Attributes["name"];
                        if (nameAttributeParent != null)
                        {
                            this._localName = nameAttributeParent.Value + "_" + this.Name;
                        }
                    }
                }

                return _localName;
            }
        }

        #endregion

        #region ...methods...

        internal Table ToTable()
        {
            return this.ToTable(false);
        }

        internal Table ToTable(bool local)
        {
            Table table = new Table(this.Database, this);
            table.TableType = TableType.Table;
            table.Name = this.Name;

            if (local)
            {
                // With local naming the table takes LocalName, which can be an empty string;
                // Table.GetReferencedTable tries this name before the plain one.
                table.Name = LocalName;
            }

            Column column;

            // The primary-key column exists only when the class takes part in at least one
            // association. For example, class "Order" with an association gets the column
            // "Order_Id", and a class with no associations gets no key column.
            if (this.Associations.Count > 0)
            {
                column = CreateKeyColumn(table, table.Name + "_Id", true);
                table.Columns.Add(column);
            }

            foreach (XmiAttribute xmiAttribute in this.PropertyAttributes)
            {
                if (string.IsNullOrEmpty(xmiAttribute.Name))
                    continue;

                // Unnamed properties are skipped, and so are private ones when
                // ExcludePrivateAttributes is set.
                if (this.ExcludePrivateAttributes && string.Compare(xmiAttribute.Visibility, "private", StringComparison.OrdinalIgnoreCase) == 0)
                    continue;

                table.Columns.Add(xmiAttribute.ToColumn(table));
            }

            foreach (Pair<XmiAttribute, XmiObject> pair in this.Associations)
            {
                XmiAttribute xmiAttribute = pair.First;
                XmiObject associatedXmiObject = pair.Second;

                string columnName;

                // An unnamed end falls back to the other class's trimmed name plus "_Id". For
                // example, an unnamed end to "Customer" gives "Customer_Id".
                if (string.IsNullOrEmpty(xmiAttribute.Name))
                {
                    columnName = GetSafeName(associatedXmiObject.Name) + "_Id";
                }
                else
                {
                    columnName = xmiAttribute.Name;
                }

                // An existing column of that name is reused rather than duplicated. For example,
                // an unnamed self-association on "Node" resolves to "Node_Id", which is already
                // the primary-key column.
                if (!table.Columns.Contains(columnName))
                {
                    column = CreateKeyColumn(table, columnName, false);
                    table.Columns.Add(column);
                }
            }

            return table;
        }

        private Column CreateKeyColumn(Table table, string name, bool isPrimaryKey)
        {
            // Every key column is Int32 with a numeric UI type and is unmapped; only the
            // primary-key flag differs between them.
            GalreToMapType type = new GalreToMapType();
            type.ClrType = typeof(int);
            type.DbType = System.Data.DbType.Int32;
            type.UIType = UIType.Numeric;
            type.IsUnmapped = true;
            return new Column(table) { Name = name, GalreToType = type, PrimaryKeyToBeCreated = isPrimaryKey };
        }

        internal Enumeration ToEnumeration()
        {
            // Values come from named properties in load order; ExcludePrivateAttributes is not
            // applied here.
            Enumeration enumeration = new Enumeration(this.Database);
            enumeration.Name = this.Name;

            foreach (XmiAttribute xmiAttribute in this.PropertyAttributes)
            {
                if (string.IsNullOrEmpty(xmiAttribute.Name))
                    continue;

                enumeration.Values.Add(xmiAttribute.ToEnumerationValue(enumeration));
            }

            return enumeration;
        }

        protected override string GetKey()
        {
            return this.Id;
        }

        #endregion

        #region comparable

        int IComparable.CompareTo(object obj)
        {
            return this.CompareTo(obj as XmiObject);
        }

        public int CompareTo(XmiObject other)
        {
            if (other == null)
                throw new ArgumentNullException("other");

            // Ordering: a null Type sorts after any non-null Type. Types equal ignoring case fall
            // back to Name, with null names last. Other types use culture-sensitive CompareTo; for
            // example, "uml:Class" sorts before "uml:Enumeration".
            if (this.Type == null)
            {
                if (other.Type != null)
                    return 1;
                else
                {
                    if (this.Name == null)
                    {
                        if (other.Name != null)
                            return 1;
                        return 0;
                    }

                    if (other.Name == null)
                        return -1;

                    return this.Name.CompareTo(other.Name);
                }
            }

            if (other.Type == null)
                return -1;

            if (string.Compare(this.Type, other.Type, StringComparison.OrdinalIgnoreCase) == 0)
            {
                if (this.Name == null)
                {
                    if (other.Name != null)
                        return 1;
                    return 0;
                }

                if (other.Name == null)
                    return -1;

                return this.Name.CompareTo(other.Name);
            }

            return this.Type.CompareTo(other.Type);
        }

        #endregion

        public string Trace()
        {
            // Produces one diagnostic line ending in a newline; null fields appear as empty text,
            // because StringBuilder.Append ignores null strings.
            StringBuilder sb = new StringBuilder();

            sb.Append("Id=");
            sb.Append(this.Id);
            sb.Append(", Type=");
            sb.Append(this.Type);
            sb.Append(", Name=");
            sb.Append(this.Name);
            sb.Append(", Visibility=");
            sb.Append(this.Visibility);
            sb.AppendLine();

            return sb.ToString();
        }
    }
}
