using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing.Design;
using System.Globalization;
using System.Xml;
using GalreTo.Model.Common.Naming;
using GalreTo.Model.UI;
using GalreTo.Runtime;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model
{
    /// <summary>
    /// Represents an enumeration declared in the model: a named type whose values are the
    /// <see cref="EnumerationValue"/> child nodes of its element.
    /// </summary>
    [DebuggerDisplay("{DisplayName}")]
    public sealed class Enumeration : BaseType
    {
        private readonly EnumerationValueCollection _values;
        private readonly RendererCollection _renderers;
        private int _valueIndex;
        private int _rendererIndex;

        internal Enumeration(Node parent, int index, XmlElement element)
            : base(parent, index, element)
        {
            _values = new EnumerationValueCollection(this);
            _renderers = new RendererCollection(this);
            LoadValues();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Enumeration"/> class, not attached to a
        /// project.
        /// </summary>
        /// <param name="name">The enumeration name.</param>
        public Enumeration(string name)
        {
            _values = new EnumerationValueCollection(this);
            _renderers = new RendererCollection(this);
            Name = name;
        }

        private void LoadValues()
        {
            foreach (XmlNode node in Element.ChildNodes)
            {
                XmlElement child = node as XmlElement;
                if (child == null)
                    continue;

                if (Node.GetNodeType(child, NodeType.EnumerationValue) == NodeType.EnumerationValue)
                {
                    _values.Add(new EnumerationValue(this, _valueIndex++, child));
                }
            }
        }

        /// <summary>
        /// Gets the node type.
        /// </summary>
        public override NodeType NodeType
        {
            get { return NodeType.Enumeration; }
        }

        /// <summary>
        /// Gets the name of the enumeration's XML element.
        /// </summary>
        public override string ElementName
        {
            get { return Element != null ? Element.LocalName : null; }
        }

        internal override int GetNextIndex(Node child)
        {
            if (child is Renderer)
                return _rendererIndex++;

            return _valueIndex++;
        }

        /// <summary>
        /// Gets the values of the enumeration, in declaration order.
        /// </summary>
        [Category("Model"), DisplayName("Values")]
        [Description("Defines the values of this enumeration.")]
        [Editor(typeof(ReadOnlyCollectionEditor), typeof(UITypeEditor))]
        public EnumerationValueCollection Values
        {
            get { return _values; }
        }

        /// <summary>
        /// Gets the renderers of this enumeration.
        /// </summary>
        [Category("UI"), DisplayName("Renderers")]
        public override RendererCollection Renderers
        {
            get { return _renderers; }
        }

        /// <summary>
        /// Gets the name under which the enumeration is registered in its namespace.
        /// </summary>
        [Browsable(false)]
        public string NamespaceTypeName
        {
            get { return Name; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the values are bit flags that combine.
        /// </summary>
        [Category("Model"), DisplayName("Flags"), DefaultValue(false)]
        [Description("Determines if the enumeration values are flags that can be combined.")]
        public bool IsFlags
        {
            get { return XmlUtilities.GetAttribute(Element, "flags", false); }
            set
            {
                if (IsFlags != value)
                {
                    XmlUtilities.SetAttribute(Element, "flags", value.ToString().ToLowerInvariant());
                    OnPropertyChanged("IsFlags");
                }
            }
        }

        /// <summary>
        /// Gets or sets the default value, as a value name (or names for flags); null when none.
        /// </summary>
        [Category("Model"), DisplayName("Default Value"), DefaultValue(null)]
        public string DefaultValue
        {
            get { return ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, "defaultValue", (string)null), true); }
            set
            {
                if (DefaultValue != value)
                {
                    XmlUtilities.SetAttribute(Element, "defaultValue", value);
                    OnPropertyChanged("DefaultValue");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the enumeration has a default value for persistence.
        /// </summary>
        [Browsable(false)]
        public bool HasPersistenceDefaultValue
        {
            get { return DefaultValue != null; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether columns of this type use the default value as
        /// their persistence default.
        /// </summary>
        [Category("Persistence"), DisplayName("Use Persistence Default Value"), DefaultValue(false)]
        public bool MustUsePersistenceDefaultValue
        {
            get { return XmlUtilities.GetAttribute(Element, "usePersistenceDefaultValue", false); }
            set
            {
                if (MustUsePersistenceDefaultValue != value)
                {
                    XmlUtilities.SetAttribute(Element, "usePersistenceDefaultValue", value.ToString().ToLowerInvariant());
                    OnPropertyChanged("MustUsePersistenceDefaultValue");
                }
            }
        }

        /// <summary>
        /// Gets the member whose numeric value equals a typed value (or that a value text names), or null.
        /// </summary>
        public EnumerationValue GetValue(object typedValue)
        {
            if (typedValue == null)
                return null;

            string text = typedValue as string;
            object number = text != null ? GetTypedValue(text) : typedValue;
            if (number == null)
                return null;

            long value = Convert.ToInt64(number, CultureInfo.InvariantCulture);
            foreach (EnumerationValue member in _values)
            {
                if (member.NumericValue == value)
                    return member;
            }
            return null;
        }

        /// <summary>
        /// Gets a value as the enumeration's underlying integer type; null gives 0.
        /// </summary>
        public object GetUnderlyingTypedValue(object value)
        {
            return Convert.ChangeType(value ?? 0, UnderlyingType, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets whether the model default is the CLR default (0).
        /// </summary>
        [Browsable(false)]
        public bool IsSameClrDefaultValue
        {
            get
            {
                object value = GetTypedValue(DefaultValue);
                return value == null || Convert.ToInt64(value, CultureInfo.InvariantCulture) == 0;
            }
        }

        /// <summary>
        /// Gets the text of the number a value added after the last one takes by default.
        /// </summary>
        public string GetDefaultValueText()
        {
            long next = _values.Count == 0 ? (IsFlags ? 1 : 0) : GetNextValue(_values[_values.Count - 1].NumericValue);
            return next.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets the number that follows a value: the next integer, or the next power of two for flags.
        /// </summary>
        internal long GetNextValue(long previous)
        {
            return IsFlags ? (previous <= 0 ? 1 : previous << 1) : previous + 1;
        }

        /// <summary>
        /// Gets the value with the smallest number, or null when there is none.
        /// </summary>
        [Browsable(false)]
        public EnumerationValue MinValue
        {
            get
            {
                EnumerationValue min = null;
                foreach (EnumerationValue value in _values)
                {
                    if (min == null || value.NumericValue < min.NumericValue)
                        min = value;
                }
                return min;
            }
        }

        /// <summary>
        /// Gets the value with the largest number, or null when there is none.
        /// </summary>
        [Browsable(false)]
        public EnumerationValue MaxValue
        {
            get
            {
                EnumerationValue max = null;
                foreach (EnumerationValue value in _values)
                {
                    if (max == null || value.NumericValue > max.NumericValue)
                        max = value;
                }
                return max;
            }
        }

        /// <summary>
        /// Gets the value <see cref="DefaultValue"/> names, or null (several names for flags, or
        /// an unknown name, give null).
        /// </summary>
        [Browsable(false)]
        public EnumerationValue DefaultEnumerationValue
        {
            get
            {
                string name = DefaultValue;
                return name == null ? null : _values[name];
            }
        }

        /// <summary>
        /// Gets the underlying integer type: Int32 unless a value does not fit in it.
        /// </summary>
        [Browsable(false)]
        public Type UnderlyingType
        {
            get
            {
                foreach (EnumerationValue value in _values)
                {
                    if (value.NumericValue < int.MinValue || value.NumericValue > int.MaxValue)
                        return typeof(long);
                }
                return typeof(int);
            }
        }

        /// <summary>
        /// Gets the database type of columns that store this enumeration.
        /// </summary>
        [Browsable(false)]
        public DbType EnumDbType
        {
            get { return GetEnumDbType(UnderlyingType); }
        }

        /// <summary>
        /// Gets the estimated storage size of a value, in bytes.
        /// </summary>
        [Browsable(false)]
        public int EstimatedSize
        {
            get { return GetEstimatedSize(UnderlyingType.FullName); }
        }

        /// <summary>
        /// Gets the values named in a text: one name, or for flags several names separated by
        /// commas. Names that are not values of the enumeration are skipped.
        /// </summary>
        public List<EnumerationValue> Parse(string text)
        {
            List<EnumerationValue> list = new List<EnumerationValue>();
            if (text == null)
                return list;

            foreach (string part in text.Split(','))
            {
                string name = part.Trim();
                if (name.Length == 0)
                    continue;

                EnumerationValue value = _values[name];
                if (value != null && !list.Contains(value))
                {
                    list.Add(value);
                }
            }
            return list;
        }

        /// <summary>
        /// Gets the numeric value of a text: a value name, several flag names separated by commas
        /// (combined), or a number. Returns null when the text names no value.
        /// </summary>
        public object GetTypedValue(string text)
        {
            if (text == null)
                return null;

            long number;
            if (long.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                return number;

            List<EnumerationValue> values = Parse(text);
            if (values.Count == 0)
                return null;

            long result = 0;
            foreach (EnumerationValue value in values)
            {
                if (!IsFlags)
                    return value.NumericValue;

                result |= value.NumericValue;
            }
            return result;
        }

        /// <summary>
        /// Gets the names of the values in a text, written the one way the model stores them:
        /// value names joined with ", ". Returns null when the text names no value.
        /// </summary>
        public string ToConcatenatedValues(string text)
        {
            List<EnumerationValue> values = Parse(text);
            if (values.Count == 0)
                return null;

            return ConvertUtilities.ConcatenateCollection(values, "Name", ", ");
        }

        /// <summary>
        /// Gets the CLR full type name of the enumeration declared by an element.
        /// </summary>
        public static string GetClrTypeName(Project project, GalreTo.Model.Packaging.ProjectPart origin, XmlElement element)
        {
            return BaseType.GetClrTypeName(project, origin, NodeType.Enumeration, NodeType.Enumeration, element);
        }

        /// <summary>
        /// Gets the database type that stores values of an integer type.
        /// </summary>
        public static DbType GetEnumDbType(Type underlyingType)
        {
            if (underlyingType == null)
                throw new ArgumentNullException("underlyingType");

            switch (Type.GetTypeCode(underlyingType))
            {
                case TypeCode.Byte:
                    return DbType.Byte;
                case TypeCode.SByte:
                    return DbType.SByte;
                case TypeCode.Int16:
                    return DbType.Int16;
                case TypeCode.UInt16:
                    return DbType.UInt16;
                case TypeCode.UInt32:
                    return DbType.UInt32;
                case TypeCode.Int64:
                    return DbType.Int64;
                case TypeCode.UInt64:
                    return DbType.UInt64;
                default:
                    return DbType.Int32;
            }
        }

        /// <summary>
        /// Gets the size in bytes of an integer type given by its full name; 4 for other names.
        /// </summary>
        public static int GetEstimatedSize(string underlyingTypeFullName)
        {
            Type type = underlyingTypeFullName != null ? Type.GetType(underlyingTypeFullName, false) : null;
            switch (type != null ? Type.GetTypeCode(type) : TypeCode.Int32)
            {
                case TypeCode.Byte:
                case TypeCode.SByte:
                    return 1;
                case TypeCode.Int16:
                case TypeCode.UInt16:
                    return 2;
                case TypeCode.Int64:
                case TypeCode.UInt64:
                    return 8;
                default:
                    return 4;
            }
        }

        /// <summary>
        /// Gets the enum type of a full type name (and assembly name, when known); null when the
        /// type cannot be loaded or is no enum.
        /// </summary>
        public static Type GetEnumDeclaringType(string clrFullTypeName, string clrAssemblyName)
        {
            if (clrFullTypeName == null)
                return null;

            string typeName = clrAssemblyName != null ? clrFullTypeName + ", " + clrAssemblyName : clrFullTypeName;
            Type type = AssemblyUtilities.GetType(typeName, false);
            if (type == null && clrAssemblyName != null)
            {
                type = AssemblyUtilities.GetType(clrFullTypeName, false);
            }
            return type != null && type.IsEnum ? type : null;
        }

        /// <summary>
        /// Tells whether a type key ("FullName" or "FullName:Assembly") names an enum type:
        /// Unknown when the type cannot be loaded.
        /// </summary>
        public static UnknownBoolean IsEnumType(string key)
        {
            if (key == null)
                throw new ArgumentNullException("key");

            int pos = key.IndexOf(':');
            string typeName = pos < 0 ? key : key.Substring(0, pos) + ", " + key.Substring(pos + 1);
            Type type = AssemblyUtilities.GetType(typeName, false);
            if (type == null)
                return UnknownBoolean.Unknown;

            return type.IsEnum ? UnknownBoolean.True : UnknownBoolean.False;
        }

        /// <summary>
        /// Nothing else refers to an enumeration's name.
        /// </summary>
        protected override void ChangeName(string oldName, string newName)
        {
        }

        /// <summary>
        /// Nothing else refers to an enumeration's namespace.
        /// </summary>
        protected override void ChangeNamespace(string oldNamespace, string newNamespace)
        {
        }
    }

    /// <summary>
    /// Represents a value of an <see cref="Enumeration"/>.
    /// </summary>
    [DebuggerDisplay("{Name}={Value}")]
    public sealed class EnumerationValue : KeyNode<string>, IDisplayNamedObject
    {
        internal EnumerationValue(Node parent, int index, XmlElement element)
            : base(parent, index, element)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EnumerationValue"/> class, not attached to an
        /// enumeration.
        /// </summary>
        public EnumerationValue()
        {
        }

        /// <summary>
        /// Gets the enumeration the value belongs to.
        /// </summary>
        /// <summary>
        /// Gets the full name of the value as code names it: the enumeration's full type name, a
        /// dot and the value's name.
        /// </summary>
        [Browsable(false)]
        public string ClrFullTypeName
        {
            get { return Enumeration == null ? Name : Enumeration.ClrFullTypeName + "." + Name; }
        }

        [Browsable(false)]
        public Enumeration Enumeration
        {
            get { return Parent as Enumeration; }
        }

        private Node Parent
        {
            get { return ((IChildNode)this).Parent; }
        }

        /// <summary>
        /// Gets the value name.
        /// </summary>
        [Category("Model"), DisplayName("Name")]
        public string Name
        {
            get { return XmlUtilities.GetAttribute(Element, "name", (string)null); }
            set
            {
                XmlUtilities.SetAttribute(Element, "name", value);
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Gets or sets the value as the model writes it: the "value" attribute, else the number
        /// <see cref="TypedValue"/> counts.
        /// </summary>
        [Category("Model"), DisplayName("Value")]
        public string Value
        {
            get { return XmlUtilities.GetAttribute(Element, "value", (string)null) ?? NumericValue.ToString(CultureInfo.InvariantCulture); }
            set
            {
                XmlUtilities.SetAttribute(Element, "value", ConvertUtilities.Nullify(value, true));
                OnPropertyChanged("Value");
            }
        }

        /// <summary>
        /// Gets the numeric value: the "value" attribute, else, counting from the previous value,
        /// the next integer (the next power of two for flags, starting at 1).
        /// </summary>
        internal long NumericValue
        {
            get
            {
                string text = XmlUtilities.GetAttribute(Element, "value", (string)null);
                long value;
                if (text != null && long.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
                    return value;

                Enumeration enumeration = Enumeration;
                if (enumeration == null)
                    return 0;

                int index = enumeration.Values.IndexOf(this);
                if (index <= 0)
                    return enumeration.IsFlags ? 1 : 0;

                return enumeration.GetNextValue(enumeration.Values[index - 1].NumericValue);
            }
        }

        /// <summary>
        /// Gets the numeric value as an object.
        /// </summary>
        [Browsable(false)]
        public object TypedValue
        {
            get { return NumericValue; }
        }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        public string DisplayName
        {
            get { return Name; }
        }

        /// <summary>
        /// Gets the key, which is the name.
        /// </summary>
        public override string Key
        {
            get { return Name; }
        }

        /// <summary>
        /// Gets a string which uniquely identifies this <see cref="Node"/>.
        /// </summary>
        public override string ModelId
        {
            get
            {
                Enumeration enumeration = Enumeration;
                return enumeration != null ? enumeration.ModelId + "." + Name : Name;
            }
        }

        /// <summary>
        /// Gets the name of the value's XML element.
        /// </summary>
        public override string ElementName
        {
            get { return Element != null ? Element.LocalName : null; }
        }

        /// <summary>
        /// Gets the node type.
        /// </summary>
        public override NodeType NodeType
        {
            get { return NodeType.EnumerationValue; }
        }

        internal override int GetNextIndex(Node child)
        {
            return 0;
        }
    }

    /// <summary>
    /// A typed collection of <see cref="EnumerationValue"/> objects, keyed by name.
    /// </summary>
    [TypeConverter(typeof(CollectionTypeConverter))]
    public sealed class EnumerationValueCollection : ChildNodeCollection<EnumerationValue>
    {
        internal EnumerationValueCollection(Node owner)
            : base(owner)
        {
        }

        protected override SortableBindingCollection<EnumerationValue, string> CloneEmptyCollection()
        {
            return new EnumerationValueCollection(null);
        }
    }

    /// <summary>
    /// A typed collection of <see cref="Enumeration"/> objects, keyed by CLR full type name.
    /// </summary>
    [Editor(typeof(ReadOnlyCollectionEditor), typeof(UITypeEditor))]
    [TypeConverter(typeof(CollectionTypeConverter))]
    public sealed class EnumerationCollection : ChildNodeCollection<Enumeration>
    {
        internal EnumerationCollection(Node owner)
            : base(owner)
        {
        }

        protected override SortableBindingCollection<Enumeration, string> CloneEmptyCollection()
        {
            return new EnumerationCollection(null);
        }

        internal void AttachToCollection(Enumeration enumeration)
        {
            enumeration.Project.SetNodeNamespace(enumeration, enumeration.Namespace, enumeration.NamespaceTypeName);
        }

        internal void SetDefaultPart(Enumeration enumeration)
        {
            Namespace ns = enumeration.GetNamespace();
            if (ns != null && ns.DefaultPart != null)
            {
                enumeration.Part = ns.DefaultPart;
            }
        }
    }
}
