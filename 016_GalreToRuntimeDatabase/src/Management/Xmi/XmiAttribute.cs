/*
 * Wraps one XMI ownedAttribute or association end and converts it into a table column or an
 * enumeration value. The constructor reads the attribute's id, xmi:type, name, visibility, type
 * and association values. The column type comes from the href of a nested primitive type element:
 * the text after '#' is lower-cased and matched against a fixed set of names, and anything else,
 * including no type at all, becomes a string column. Type can be set internally, so XmiAssociation
 * can fill it from a nested idref. Comparison treats every pair of attributes as equal.
 */
using System;
using System.Diagnostics;
using System.Xml;
using GalreTo.Runtime.UI;

namespace GalreTo.Runtime.Database.Management.Xmi
{
    [DebuggerDisplay("Name={Name} Id={Id}")]
    public class XmiAttribute : DataObject, IKeyable, IXmiEntry, IComparable<XmiAttribute>, IComparable
    {
        /// <summary>
        /// XmiAssociation matches node names against this value to recognise association ends.
        /// </summary>
        internal const string ElementName = "ownedAttribute";

        public XmlElement Element { get; private set; }
        public XmlNamespaceManager Manager { get; private set; }

        #region ...properties...

        public string Id { get; private set; }
        public string XmiType { get; private set; }
        /// <summary>
        /// Holds the plain type attribute. On association ends this is the id that ApplyAssociation
        /// uses as a key into the class dictionary.
        /// </summary>
        public string Type { get; internal set; }
        public string Association { get; private set; }
        public string Visibility { get; private set; }

        #endregion

        #region ...constructor...

        internal XmiAttribute(DataObject parent, XmlElement element, XmlNamespaceManager manager)
            : base(parent)
        {
            // With no element, a detached empty ownedAttribute is used, and Manager, Id, XmiType,
            // Type, Association and Visibility all stay null.
            if (element == null)
            {
                XmlDocument document = new XmlDocument();
                document.LoadXml("<ownedAttribute/>");
                this.Element = (XmlElement)document.FirstChild;
            }
            else
            {
                this.Element = element;
                this.Manager = manager;

                // The namespaced xmi:type attribute (the UML kind) goes to XmiType, while the
                // unqualified type attribute read further down goes to Type; the two are different
                // attributes.
                XmlAttribute attribute = element.Attributes["id", "http://schema.omg.org/spec/XMI/2.1"];
                if (attribute != null)
                {
                    this.Id = attribute.Value;
                }

                attribute = element.Attributes["type", "http://schema.omg.org/spec/XMI/2.1"];
                if (attribute != null)
                {
                    this.XmiType = attribute.Value;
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

                attribute = element.Attributes["type"];
                if (attribute != null)
                {
                    this.Type = attribute.Value;
                }

                attribute = element.Attributes["association"];
                if (attribute != null)
                {
                    this.Association = attribute.Value;
                }
            }
        }

        /// <summary>
        /// Trims whitespace, then any run of square brackets at either end; inner brackets stay.
        /// For example, " [Order Id] " becomes "Order Id", and "[a]b" becomes "a]b".
        /// </summary>
        protected virtual string GetSafeName(string name)
        {
            name = name.Trim();
            name = name.Trim(new char[] { '[', ']' });
            return name;
        }

        #endregion

        #region ...methods...

        protected override string GetKey()
        {
            return this.Id;
        }

        /// <summary>
        /// The column gets the attribute's name and mapped type only; it is never flagged for
        /// primary-key creation.
        /// </summary>
        internal Column ToColumn(Table table)
        {
            Column column = new Column(table);
            column.Name = this.Name;
            column.GalreToType = this.GetGalreToType();
            return column;
        }

        internal EnumerationValue ToEnumerationValue(Enumeration enumeration)
        {
            EnumerationValue value = new EnumerationValue(enumeration);
            value.Name = this.Name;
            return value;
        }

        private GalreToMapType GetGalreToType()
        {
            string rawType = this.LoadRawType();

            // Starts from string defaults with IsUnmapped set and DataType holding the raw text.
            // The switch replaces only ClrType, DbType and UIType, so DataType keeps its original
            // casing and IsUnmapped stays true for every type.
            GalreToMapType type = new GalreToMapType();
            type.ClrType = typeof(string);
            type.DataType = rawType;
            type.DbType = System.Data.DbType.String;
            type.IsUnmapped = true;
            type.UIType = UIType.Text;

            if (rawType != null)
            {
                rawType = rawType.ToLowerInvariant();

                // Matching ignores case after lowering. For example, "Integer" maps to int, Int32
                // and Numeric, while unlisted names such as "long" keep the string defaults.
                switch (rawType)
                {
                    case "byte":
                        type.ClrType = typeof(byte);
                        type.DbType = System.Data.DbType.Byte;
                        type.UIType = UIType.Numeric;
                        break;

                    case "bool":
                    case "boolean":
                        type.ClrType = typeof(bool);
                        type.DbType = System.Data.DbType.Boolean;
                        type.UIType = UIType.Checkbox;
                        break;

                    case "date":
                        type.ClrType = typeof(DateTime);
                        type.DbType = System.Data.DbType.DateTime;
                        type.UIType = UIType.Date;
                        break;

                    case "number":
                        type.ClrType = typeof(decimal);
                        type.DbType = System.Data.DbType.Decimal;
                        type.UIType = UIType.Float;
                        break;

                    case "double":
                        type.ClrType = typeof(double);
                        type.DbType = System.Data.DbType.Double;
                        type.UIType = UIType.Float;
                        break;

                    case "integer":
                    case "int":
                        type.ClrType = typeof(int);
                        type.DbType = System.Data.DbType.Int32;
                        type.UIType = UIType.Numeric;
                        break;
                }
            }

            return type;
        }

        private string LoadRawType()
        {
            string defaultType = "string";
            // Only a child type element whose xmi:type is uml:PrimitiveType is read, which needs
            // the xmi prefix mapped in Manager. A missing node or href, or an empty href, yields
            // "string".
            XmlNode typeNode = this.Element.SelectSingleNode("type[@xmi:type='uml:PrimitiveType']", this.Manager);

            if (typeNode == null)
            {
                return defaultType;
            }

            XmlAttribute hrefAttribute = typeNode.Attributes["href"];
            if (hrefAttribute == null)
            {
                return defaultType;
            }

            string value = hrefAttribute.Value;
            if (string.IsNullOrEmpty(value))
            {
                return defaultType;
            }

            // If there is no '#', IndexOf returns -1, the index becomes 0 and the whole href is
            // returned. Otherwise the text after the first '#' is returned; for example,
            // "lib#Integer" gives "Integer".
            int index = value.IndexOf("#") + 1;
            return value.Substring(index, value.Length - index);
        }

        int IComparable.CompareTo(object obj)
        {
            return this.CompareTo(obj as XmiAttribute);
        }

        public int CompareTo(XmiAttribute other)
        {
            // A null or non-XmiAttribute argument throws. Any other attribute compares equal, so a
            // sort cannot order attributes by any of their fields.
            if (other == null)
                throw new ArgumentNullException("other");

            return 0;
        }
        
        #endregion
    }
}
