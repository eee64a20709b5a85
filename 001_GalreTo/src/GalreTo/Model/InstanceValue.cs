/*
 * Holds one named value of an entity instance, backed by an XML element. Name, value text,
 * culture, type name and the null and escaping flags are read lazily from attributes or inner
 * content and cached in fields, and setters or SetInnerText clear those caches when the element
 * changes. The Property getter resolves the matching entity property by name through the parent
 * instance's entity. TypedValue converts the text to that property's type through the static
 * GetTypedValue overloads, which choose a conversion by property kind. On save, WriteStartElement,
 * WriteAttributes and WriteChildNodes emit either a free-syntax element named after the value or a
 * normalized element that carries a name attribute.
 */
namespace GalreTo.Model
{
	#region Using Directives

	using System;
	using System.ComponentModel;
	using System.Xml;
	using System.Globalization;
	using System.Diagnostics;
	using System.IO;
	using System.Reflection;

	using GalreTo.Runtime;
	using GalreTo.Runtime.Design;
	using GalreTo.Runtime.Utilities;
	using GalreTo.Model.Common;
	using GalreTo.Model.Common.Design;
	using GalreTo.Model.Common.Naming;
	using GalreTo.Model.Persistence;
	using GalreTo.Model.Packaging;

	using NodeNames = GalreTo.Model.InstanceValueNodeNames;

	#endregion

	/// <summary>
	/// Represents an instance value model element.
	/// </summary>
	[DebuggerDisplay("{DisplayName}")]
	public class InstanceValue : KeyNode<string>, IDynamicDefaultValueProvider, IDisplayNamedObject, IEditableNamedObject, INamedObject, IComparable<InstanceValue>, IComparable
	{
		internal const string ElementNameValue = "instanceValue";

		/// <summary>
		/// Cache of the converted value, where null means not computed yet; the name, value and
		/// type name setters reset it so TypedValue converts again on its next read.
		/// </summary>
		private object _typedValue; // typed value
		/// <summary>
		/// Cache of the value text, filled by the Value getter and cleared by SetInnerText so a new
		/// inner content is parsed again.
		/// </summary>
		private string _value;
		/// <summary>
		/// Filled together with _culture by CultureInit; the CultureName setter clears both so they
		/// are recomputed on the next read.
		/// </summary>
		private string _cultureName;
		private CultureInfo _culture;
		/// <summary>
		/// Null until the Name getter reads it from the element; the public constructor sets the
		/// undefined placeholder instead, which stops that lazy read.
		/// </summary>
		private string _name;
		/// <summary>
		/// Set by UpdateEntityProperty or directly by CreateExternalInstanceValue; TypedValue uses
		/// this field and does not resolve the property itself.
		/// </summary>
		private Property _property;
		/// <summary>
		/// Counter handed out by GetNextIndex, starting at zero.
		/// </summary>
		private int _elementId;
		private GalreTo.Model.Persistence.CellCollection _cells;

		/// <summary>
		/// Loading constructor: _name stays null so the first Name read takes it from the element
		/// and also sets SyntaxType from it.
		/// </summary>
		internal InstanceValue(Instance modelParent, int elementId, XmlElement element)
			: base(modelParent, elementId, element)
		{
			this._cells = new GalreTo.Model.Persistence.CellCollection(this);
			this._value = null;
		}

		/// <summary>
		/// Initializes a new instance of an InstanceValue class with default values and using the default project options.
		/// </summary>
		public InstanceValue()
		{
			this._cells = new GalreTo.Model.Persistence.CellCollection(this);
			// The placeholder name is non-null, so the Name getter returns it without reading an
			// element, and ids are computed from it.
			this._name = Node.UndefinedName;
			RecomputeUniqueIds();
		}

		/// <summary>
		/// Takes the syntax type of the first value of the first other instance of the same entity
		/// that has any values, so this value is saved in the same free or normalized form as its
		/// siblings; if no other instance has values, SyntaxType is left unchanged.
		/// </summary>
		internal void CopyShape()
		{
			foreach (Instance instance in this.Instance.Entity.Instances)
			{
				if (!this.Instance.Equals(instance))
				{
					if (instance.Values.Count > 0)
					{
						this.SyntaxType = instance.Values[0].SyntaxType;
						return;
					}
				}
			}
		}

		internal override int GetNextIndex(Node child)
		{
			// Post-increment: the first call returns 0, the next 1, and so on.
			return this._elementId++;
		}

		/// <summary>
		/// Gets the corresponding instance value key.
		/// </summary>
		public override string Key
		{
			// Key and ModelId both go through Name, so reading either can trigger the lazy name
			// load.
			get { return this.Name; }
		}

		/// <summary>
		/// Gets the node element name.
		/// </summary>
		public override string ElementName
		{
			get { return InstanceValue.ElementNameValue; }
		}

		/// <summary>
		/// Allows inherited classes to write their specific Xml start element.
		/// </summary>
		/// <param name="writer">The writer used to write XML.</param>
		/// <param name="options">The options used to write XML.</param>
		/// <remarks>Default implementation uses the name as element name itself.</remarks>
		protected override void WriteStartElement(XmlWriter writer, ProjectSaveOptions options)
		{
			// In free syntax the element is named after the value name made into a valid XML name,
			// e.g. a value named Title is written as <Title>; otherwise the base element name is
			// used and WriteAttributes adds the name attribute.
			if (this.IsFreeSyntax(options))
				writer.WriteStartElement(ConvertUtilities.GetValidXmlName(this.Name));
			else
				base.WriteStartElement(writer, options);
		}

		#region IDynamicDefaultValueProvider Members

		/// <summary>
		/// Gets the dynamic default value of a property.
		/// </summary>
		/// <param name="propertyName">The property name.</param>
		/// <param name="value">The default value.</param>
		/// <returns>True, if handled.</returns>
		protected virtual bool TryGetDefaultValue(string propertyName, out object value)
		{
			// Only the preserve-escaping property has a dynamic default, computed from the set and
			// UI type conditions of PreserveEscaping but without its lightweight-entity condition;
			// any other property name throws.
			if (propertyName == CodeFluentModelResources.DynamicDefaultValueProvider_PreserveEscapingProperty)
			{
				if (this.Property != null)
				{
					value = this.Property.IsSet || (int)this.Property.UIType == SytaRa.License.Handler.GetValue<int>(3069, Assembly.GetExecutingAssembly());
				}
				else
				{
					value = false;
				}
			}
			else
				throw new CodeFluentInternalException(CodeFluentModelResources.GetDynamicDefaultValueException + propertyName + CodeFluentModelResources.GetDynamicDefaultValueNotSupported);

			return true;
		}

		bool IDynamicDefaultValueProvider.TryGetDefaultValue(string propertyName, out object value)
		{
			// The explicit interface member forwards to the protected virtual method so derived
			// classes can change the defaults.
			return this.TryGetDefaultValue(propertyName, out value);
		}

		#endregion

		/// <summary>
		/// Sets the element inner text.
		/// </summary>
		/// <param name="element">The element to set inner text to.</param>
		/// <param name="text">The element inner text.</param>
		protected override void SetInnerText(XmlElement element, string text)
		{
			base.SetInnerText(element, text);
			// The new inner content makes the cached text and typed value stale, so both are
			// cleared for reparsing.
			this._value = null;
			this._typedValue = null;
		}

		protected override void WriteChildNodes(XmlWriter writer, ProjectSaveOptions options)
		{
			// Empty or whitespace-only text is not written as content; WriteAttributes stores it
			// in a value attribute instead, so it survives a reload whose content read would turn
			// it into null.
			if (!string.IsNullOrEmpty(this.Value) && this.Value.Trim().Length > 0)
			{
				// Raw writing keeps markup in the text as markup, but only when the text did not
				// come from a value attribute; e.g. text "<b>x</b>" read as inner XML is written
				// back as an element, while text read from an attribute is escaped.
				if (this.PreserveEscaping && XmlUtilities.GetAttribute(this.Element, NodeNames.Value, (string)null) == null)
				{
					writer.WriteRaw(this.Value);
				}
				else
				{
					writer.WriteString(this.Value);
				}
			}
			// Remaining child nodes are written after the value text.
			base.WriteChildNodes(writer, options);
		}

		protected override void WriteAttributes(XmlWriter writer, ProjectSaveOptions options)
		{
			// Free syntax already carries the name in the element name, so only normalized syntax
			// writes a name attribute.
			if (!this.IsFreeSyntax(options))
			{
				writer.WriteAttributeString(ModelAttributeNames.Name, this.Name);
			}
			base.WriteAttributes(writer, options);
			// A type name attribute is written only when the element already had one; with a
			// resolved property the property's CLR full type name replaces it, otherwise the
			// stored text is written back without the namespace formatting the TypeName getter
			// applies.
			if (XmlUtilities.GetAttribute(this.Element, NodeNames.TypeName, (string)null) != null)
			{
				if (this.Property != null)
				{
					writer.WriteAttributeString(NodeNames.TypeName, this.Property.ClrFullTypeName);
				}
				else
				{
					writer.WriteAttributeString(NodeNames.TypeName, XmlUtilities.GetAttribute(this.Element, NodeNames.TypeName, (string)null));
				}
			}
			// Copies the culture attribute as stored, not the canonical name that CultureInit
			// computes.
			this.WriteAttributeIfNotNull(writer, NodeNames.CultureName, XmlUtilities.GetAttribute(this.Element, NodeNames.CultureName, (string)null));
			// Pairs with WriteChildNodes: a non-null, not-null-flagged value that is empty or
			// whitespace-only goes into the value attribute; a null value writes nothing.
			if (!IsNull && this.Value != null && this.Value.Trim().Length == 0)
			{
				writer.WriteAttributeString(NodeNames.Value, this.Value);
			}
		}

		/// <summary>
		/// Gets the model element parent instance.
		/// </summary>
		[Category(GalreTo.Model.Common.Design.Category.Model)]
		[ModelLevel(ModelLevel.One)]
		[Description("Defines the parent instance.")]
		[DisplayName("Instance")]
		public Instance Instance
		{
			get
			{
				// Null when the value has no parent yet.
				return (Instance)this.ModelParent;
			}
		}

		/// <summary>
		/// Gets or sets the property matching the value key.
		/// </summary>
		[ModelLevel(ModelLevel.One)]
		[Category(GalreTo.Model.Common.Design.Category.Model)]
		[Description("The associated property.")]
		[DisplayName("Property")]
		public Property Property
		{
			get
			{
				// Each read resolves the property by the current name again, so a renamed value
				// picks up its new property; a name with no matching property is reported through
				// Project.Throw.
				this.UpdateEntityProperty();
				return this._property;
			}
			internal set
			{
				// Assigning the same property is a no-op.
				if (this._property == value)
					return;
				this._property = value;
			}
		}

		[Category(GalreTo.Model.Common.Design.Category.Model)]
		[DisplayName("Cells")]
		[ModelLevel(ModelLevel.One)]
		[Description("Defines the collection of cells for this instance.")]
		public GalreTo.Model.Persistence.CellCollection Cells
		{
			get
			{
				return this._cells;
			}
			private set
			{
				this._cells = value;
			}
		}

		/// <summary>
		/// Gets the instance value display name. Used mostly for debugging purposes.
		/// </summary>
		[Category("Document Object Model")]
		[ModelLevel(ModelLevel.Two)]
		[DisplayName("Display Name")]
		[Description("Defines this value display name. Used mostly for debugging purposes.")]
		public string DisplayName
		{
			get
			{
				// Both parts load lazily, e.g. "Title=Hello"; a null value gives "Title=".
				return this.Name + "=" + this.Value;
			}
		}

		/// <summary>
		/// Gets a unique ID for this node, for the whole program time. Can return null.
		/// </summary>
		public override string ModelId
		{
			get { return this.Name; }
		}

		/// <summary>
		/// Gets the node type.
		/// </summary>
		public override NodeType NodeType
		{
			get { return NodeType.InstanceValue; }
		}

		/// <summary>
		/// Gets or sets a boolean value indicating if the value is a null value or not.
		/// </summary>
		[Category(GalreTo.Model.Common.Design.Category.Model)]
		[ModelLevel(ModelLevel.One)]
		[DisplayName("Is Null")]
		[Description("Determines if this value is the null value.")]
		[ModelValueAttribute(false, NodeName = "null")]
		public bool IsNull
		{
			get
			{
				// Read from the "null" attribute, false when absent; the setter writes "true" or
				// "false" in lower case.
				return XmlUtilities.GetAttribute(this.Element, "null", false);
			}
			set
			{
				XmlUtilities.SetAttribute(this.Element, "null", value.ToString().ToLowerInvariant());
			}
		}

		internal static string GetNameAndSyntaxType(Project project, XmlElement element, out PackageSaveOption syntaxType)
		{
			// An element with a name attribute is normalized syntax; otherwise it is free syntax
			// and its local name is the value name, e.g. <Title>x</Title> gives "Title" and Free.
			syntaxType = element.HasAttribute(ModelAttributeNames.Name) ? PackageSaveOption.Normalized : PackageSaveOption.Free;
			string name = XmlUtilities.GetAttribute(element, ModelAttributeNames.Name, element.LocalName);
			// Handles a null name from the attribute lookup: the error, with the element's start
			// tag, goes to Project.Throw and null is returned if that call returns.
			if (name == null)
			{
				Project.Throw(project, new CodeFluentException(project, ExceptionResources.GetInstanceValueNameNotDefinedException(element.CloneNode(false).OuterXml)));
				return null;
			}
			return name;
		}

		/// <summary>
		/// Gets or sets the name of the instance value.
		/// </summary>
		[DisplayName("Name")]
		[DefaultValue(null)]
		[Category(GalreTo.Model.Common.Design.Category.Model)]
		[ModelLevel(ModelLevel.One)]
		[Description("Defines this value name. Must correspond to one of the declaring entity properties.")]
		public string Name
		{
			get
			{
				// The lazy load runs only for attached values without a name.
				if (this._name == null && !this.IsDetached)
				{
					PackageSaveOption syntaxType;

					// The name must be set before the ids are recomputed and SyntaxType is applied,
					// since both may depend on it.
					this._name = InstanceValue.GetNameAndSyntaxType(this.Project, this.Element, out syntaxType);
					// Ids and SyntaxType both may depend on the name, so it is stored first.
					this.RecomputeUniqueIds();

					this.SyntaxType = syntaxType;
				}
				return this._name;
			}
			set
			{
				// Comparing with Name rather than _name forces the lazy load first, so assigning
				// the current name does nothing.
				if (this.Name == value)
					return;

				if (string.IsNullOrEmpty(value))
					throw new ArgumentNullException(ModelAttributeNames.Name, CodeFluentModelResources.InstanceValue_NameNull);

				// check if not already defined.
				if (this.Instance != null)
				{
					// Another value in the parent with the new name raises an exception, while
					// finding this same value is allowed.
					InstanceValue v = this.Instance.Values[value];
					if (v != null && v != this)
						throw new ArgumentNullException(ModelAttributeNames.Name, CodeFluentModelResources.GetAlreadyDefinedException(value, this.NodeType));
				}

				string oldName = this._name;
				this._name = ConvertUtilities.Nullify(value, true);
				this.RecomputeUniqueIds();

				// Clearing the property and typed value makes the next Property read resolve the
				// property for the new name and TypedValue convert again.
				this._property = null;
				this._typedValue = null;

				// An explicitly set name makes the value normalized syntax, matching the name
				// attribute written below.
				this.SyntaxType = PackageSaveOption.Normalized;

				XmlUtilities.SetAttribute(this.Element, ModelAttributeNames.Name, this._name);

				// Notifications and the parent collection update run only when the stored name
				// changed; Update gets the old name so the collection can re-key this value.
				if (oldName != value)
				{
					this.OnKeyChanged(oldName);
					this.OnPropertyChanged(ModelPropertyNames.Name);

					if (this.Instance != null)
						this.Instance.Values.Update(oldName, this);
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
		public override ProjectPart Part
		{
			get
			{
				// A value without a parent uses its own part; otherwise it belongs to its
				// instance's part.
				if (this.Instance == null)
					return base.Part;

				return this.Instance.Part;
			}
			set
			{
				base.Part = value;
			}
		}

		protected override void AttachedToDom()
		{
			base.AttachedToDom();
			// Resolving at attach time reports a name that matches no property as soon as the
			// value joins the model.
			this.UpdateEntityProperty();
		}

		private void UpdateEntityProperty()
		{
			// Returns without change while the instance, entity, property list or name is missing,
			// so the previous _property is kept.
			if (this.Instance == null || this.Instance.Entity == null || this.Instance.Entity.AllProperties == null || this.Name == null)
				return;
			Property p = this.Instance.Entity.AllProperties[this.Name];
			// If Project.Throw returns instead of throwing, _property becomes null and TypedValue
			// stops converting.
			if (p == null)
				Project.Throw(this.Project, new CodeFluentException(this, ExceptionResources.GetFailedToGetPropertyValue(this.Name, this.Instance.Entity.ClrFullTypeName)));
			this.Property = p;
		}

		/// <summary>
		/// Gets or sets the culture of this value.
		/// </summary>
		/// <remarks>
		/// Ex. 'nl-BE'.
		/// </remarks>
		[Category(GalreTo.Model.Common.Design.Category.Model), DisplayName("Culture")]
		[ModelLevel(ModelLevel.One)]
		[Description("Defines the culture of the specified value.")]
		public string CultureName
		{
			get
			{
				if (this._cultureName == null && !this.IsDetached)
				{
					this.CultureInit();
				}

				return this._cultureName;
			}
			set
			{
				// Writes the attribute and clears both culture caches so the next read runs
				// CultureInit again.
				XmlUtilities.SetAttribute(this.Element, "cultureName", value);
				this._cultureName = null;
				this._culture = null;
			}
		}

		/// <summary>
		/// Gets the culture of this value.
		/// </summary>
		[Category(GalreTo.Model.Common.Design.Category.Model)]
		public CultureInfo Culture
		{
			get
			{
				if (this._culture == null && !this.IsDetached)
				{
					this.CultureInit();
				}
				return this._culture;
			}
		}

		private void CultureInit()
		{
			// Without a cultureName attribute the project culture is used; numeric text is taken
			// as a culture identifier and other text as a culture name. The name is then replaced
			// by the culture's canonical name, e.g. "1033" gives CultureInfo(1033) and CultureName
			// "en-US".
			this._cultureName = XmlUtilities.GetAttribute(this.Element, NodeNames.CultureName, (string)null);
			if (this._cultureName == null)
			{
				this._culture = this.Project.Culture;
			}
			else
			{
				int id;
				if (int.TryParse(this._cultureName, out id))
				{
					this._culture = new CultureInfo(id);
				}
				else
				{
					this._culture = new CultureInfo(this._cultureName);
				}
			}

			this._cultureName = this._culture.Name;
		}

		/// <summary>
		/// Gets the text corresponding to the typed value for this value.
		/// </summary>
		[Category(GalreTo.Model.Common.Design.Category.Model)]
		[ModelLevel(ModelLevel.Two)]
		[DisplayName("Typed Value Text")]
		[Description("Defines the text corresponding to the typed value for this value.")]
		/// <summary>
		/// Recomputes the typed value from the value text (after the text was set).
		/// </summary>
		internal void SetPropertyValueFromValueText()
		{
			// Uses the cached _property without resolving it and ignores IsNull; with no property
			// the typed value stays null.
			this._typedValue = null;
			if (this._property != null)
				this._typedValue = GetTypedValue(this._property, this.Instance != null ? this.Instance.Element : null, this.Culture, this.TypeName, this.MustEscape, this.Value);
		}

		public string TypedValueText
		{
			get
			{
				// Null and DBNull.Value both show the no-typed-value resource text.
				if (this.TypedValue == null || Convert.IsDBNull(this.TypedValue))
					return CodeFluentModelResources.NoTypedValueText;

				// An external binary value is shown as a path: a rooted path gets a "File: "
				// prefix, a relative one is resolved against the package directory of the
				// project's part.
				if (this.Property != null && this.Property.IsBinaryLargeObject && ConvertUtilities.IsExternalTypeName(this.TypeName))
				{
					if (Path.IsPathRooted(this.Value))
						return "File: " + this.Value;

					return Path.GetFullPath(Path.Combine(this.Project.Part.Package.DirectoryPath, this.Value));
				}

				// Key arrays are joined with the entity key separator, byte arrays become
				// hexadecimal, and other values use the type converter of their runtime type.
				object[] values = this.TypedValue as object[];
				if (values != null)
				{
					return ConvertUtilities.Concatenate(values, GalreToConfiguration.EntityKeySeparator.ToString());
				}
				else
				{
					byte[] b = this.TypedValue as byte[];
					if (b != null)
					{
						return ConvertUtilities.ToHexa((byte[])this.TypedValue);
					}

					TypeConverter converter = TypeDescriptor.GetConverter(this.TypedValue);
					if (converter != null)
					{
						// ConvertToString without a culture formats with the current culture, not
						// this value's Culture.
						return converter.ConvertToString(this.TypedValue);
					}
					else
					{
						return string.Format(this.Culture, CodeFluentModelResources.InstanceValue_TypedValueText, this.TypedValue);
					}
				}
			}
		}


		/// <summary>
		/// Gets the Clr full type name of the corresponding to the typed value for this value.
		/// </summary>
		[Category(GalreTo.Model.Common.Design.Category.Model)]
		[ModelLevel(ModelLevel.Two)]
		[DisplayName("Typed Value Type Name")]
		[Description("Defines the Clr full type name of the typed value for this value.")]
		public string TypedValueTypeName
		{
			get
			{
				// The same null rule as TypedValueText, so a null-flagged value reports no type.
				if (this.TypedValue == null || Convert.IsDBNull(this.TypedValue))
					return CodeFluentModelResources.NoTypedValueText;

				return this.TypedValue.GetType().FullName;
			}
		}

		/// <summary>
		/// Gets the Clr full type name of the value.
		/// </summary>
		[DefaultValue(null)]
		[Category(GalreTo.Model.Common.Design.Category.Model)]
		[ModelLevel(ModelLevel.One)]
		[DisplayName("Type Name")]
		[Description("Defines the Clr full type name of this value.")]
		public string TypeName
		{
			get
			{
				// The stored type name is a format string filled with the project's default
				// namespace, e.g. "{0}.Color" with namespace "Sample" reads as "Sample.Color";
				// without a project the raw text is returned.
				string attribute = XmlUtilities.GetAttribute(this.Element, NodeNames.TypeName, (string)null);
				if (attribute != null && this.Project != null)
					attribute = string.Format(CultureInfo.CurrentCulture, attribute, this.Project.DefaultNamespace);
				return attribute;
			}
			set
			{
				XmlUtilities.SetAttribute(this.Element, "typeName", value);
				// A new type name can change the conversion, so the typed cache is cleared.
				this._typedValue = null;
			}
		}

		internal static object GetValue(Project project, string typeName, string value)
		{
			// Maps keyword text to values for DateTime, Guid and int properties and returns null
			// in every other case, which tells GetTypedValue to use its ordinary conversion.
			if (value == null)
				return null;

			// Lowered with the current culture and trimmed, so surrounding spaces do not affect
			// keyword matching; blank text gives null.
			value = value.ToLower(CultureInfo.CurrentCulture).Trim();
			if (value.Length == 0)
				return null;

			if (typeName == typeof(DateTime).FullName)
			{
				// DateTime keywords resolve against project.Now, either as is or converted to
				// universal time.
				if (value == ModelConstants.UtcNow)
					return project.Now;

				if (value == ModelConstants.UtcNowUniversal)
					return project.Now.ToUniversalTime();

				return null;
			}
			if (typeName == typeof(Guid).FullName)
			{
				// The new-Guid keyword yields a fresh Guid on every conversion.
				if (value == ModelConstants.NewGuid)
					return Guid.NewGuid();

				if (value == ModelConstants.EmptyGuid)
					return Guid.Empty;

				return null;
			}
			if (typeName == typeof(int).FullName)
			{
				if (value == ModelConstants.Minimum)
				{
					return SytaRa.License.Handler.GetValue<int>(1756, Assembly.GetExecutingAssembly());
				}
				else if (value == ModelConstants.Maximum)
				{
					return SytaRa.License.Handler.GetValue<int>(2254, Assembly.GetExecutingAssembly());
				}
				return null;
			}
			return null;
		}

		/// <summary>
		/// Gets the typed value.
		/// </summary>
		[Category(GalreTo.Model.Common.Design.Category.Model)]
		[ModelLevel(ModelLevel.Two)]
		[DisplayName("Typed Value")]
		[Description("Defines the typed value for this value. The typed value has the target property type.")]
		public object TypedValue
		{
			get
			{
				// The null flag wins over any text: DBNull.Value is returned whatever the value
				// says.
				if (this.IsNull)
					return DBNull.Value;

				// Conversion waits until _property is set by a Property read, attach or external
				// creation; a conversion that yields null is not cached and is tried again on each
				// read.
				if (this._typedValue == null && this._property != null)
				{
					this._typedValue = GetTypedValue(this._property, this.Instance != null ? this.Instance.Element : null, this.Culture, this.TypeName, this.MustEscape, this.Value);
				}
				return this._typedValue;
			}
		}

		public static object GetTypedValue(Property property, XmlElement element)
		{
			if (property == null)
				throw new ArgumentNullException("property");
			if (property.IsEntity)
				throw new ArgumentException("property");

			// Reads culture, escape flag, type name and text straight from an element in the same
			// way as the instance getters, then delegates with no instance element, which is why
			// entity properties are rejected above.
			string cultureName = XmlUtilities.GetAttribute(element, NodeNames.CultureName, (string)null);
			CultureInfo culture;
			int id;
			if (cultureName == null)
			{
				culture = property.Project.Culture;
			}
			else if (int.TryParse(cultureName, out id))
			{
				culture = new CultureInfo(id);
			}
			else
			{
				culture = new CultureInfo(cultureName);
			}

			bool escape = XmlUtilities.GetAttribute(element, NodeNames.Escape, false);
			string type = XmlUtilities.GetAttribute(element, NodeNames.TypeName, (string)null);

			if (type != null)
				type = string.Format(CultureInfo.CurrentCulture, type, property.Project.DefaultNamespace);

			string value = XmlUtilities.GetAttribute(element, NodeNames.Value, (string)null);
			if (value == null)
			{
				// This default omits the lightweight-entity condition that the PreserveEscaping
				// property adds.
				bool preserveEscaping = XmlUtilities.GetAttribute(element, NodeNames.PreserveEscaping, property.IsSet || (int)property.UIType == SytaRa.License.Handler.GetValue<int>(3069, Assembly.GetExecutingAssembly()));
				if (preserveEscaping)
				{
					value = element.InnerXml;
				}
				else
				{
					value = element.InnerText;
				}

				if (value != null && value.Trim().Length == 0)
					value = null;
			}

			return GetTypedValue(property, null, culture, type, escape, value);        
		}

		public static object GetTypedValue(Property property, string value)
		{
			if (property == null)
				throw new ArgumentNullException("property");

			// Uses the project culture, no type name and no escaping.
			return GetTypedValue(property, null, property.Project.Culture, null, false, value);
		}

		public static object GetTypedValue(Property property, XmlElement instanceElement, CultureInfo culture, string typeName, bool mustEscape, string value)
		{
			if (property == null)
				throw new ArgumentNullException("property");

			// A null culture falls back to the project culture.
			if (culture == null)
				culture = property.Project.Culture;

			// For external binary values the text is a file path: rooted paths are returned as is,
			// null stays null, and relative ones are resolved against the package directory, e.g.
			// "img\a.png" under "C:\pkg" gives "C:\pkg\img\a.png".
			if (property.IsBinaryLargeObject && ConvertUtilities.IsExternalTypeName(typeName))
			{
				if (Path.IsPathRooted(value))
					return value;

				if (value == null)
					return null;

				return Path.GetFullPath(Path.Combine(property.Project.Package.DirectoryPath, value));
			}

			// Entity conversion needs the instance element for its non-nullable error message.
			if (property.IsEntity && instanceElement == null)
				throw new ArgumentNullException("instanceElement");
			
			// Keywords such as the DateTime and Guid ones are tried first; only a null result
			// falls through to conversion by property kind.
			object typedValue = GetValue(property.Project, property.ClrFullTypeName, value);
			if (typedValue == null)
			{
				if (property.ClrFullTypeName == typeof(string).FullName)
				{
					// String properties keep the text as is, apart from the escaping step at the
					// end.
					typedValue = value;
				}
				else if (property.IsEnumeration)
				{
					typedValue = property.ProjectEnumeration.GetTypedValue(value);
				}
				else if (property.IsEntity)
				{
					// For a lightweight entity the text is parsed as the inner XML of a new
					// element and wrapped in an Instance indexed by the entity's current instance
					// count; if loading fails, null is returned, and escaping is skipped either
					// way.
					if (property.ProjectEntity != null && property.ProjectEntity.IsLightWeight)
					{
						XmlDocument doc = new XmlLineInfoDocument();
						try
						{
							doc.LoadXml("<" + CodeFluentModelResources.LightWeightEntityName + " />");
							doc.FirstChild.InnerXml = value;
							Instance instance = new Instance(property.ProjectEntity, property.ProjectEntity.Instances.Count, (XmlElement)doc.FirstChild, true, true);
							typedValue = instance;
						}
						catch
						{
						}
						return typedValue;
					}
					else if (value == null)
					{
						// A missing reference is only allowed for a nullable property; otherwise
						// the error, including the instance element's XML, goes to Project.Throw
						// before null is returned.
						if (!property.IsPersistenceNullable)
							Project.Throw(property.Project, new CodeFluentException(property, ExceptionResources.GetIsValueNotNullableException(property.Name, property.Entity.ClrFullTypeName, instanceElement.OuterXml)));

						return null;
					}
					else if (property.ProjectEntity != null)
					{
						// Any other entity reference text is parsed as that entity's key.
						typedValue = property.ProjectEntity.ParseEntityKey(value);
					}
				}
				else if (property.IsSet && property.ProjectRelation != null && property.ProjectRelation.RelationType == RelationType.ManyToMany)
				{
					// Many-to-many set text becomes a collection of instances of the set's item
					// entity.
					typedValue = new InstanceCollection(property, property.ProjectSet.ItemEntity, value);
				}
				else if (property.ClrFullTypeName == typeof(object).FullName)
				{
					// Object properties keep the raw text without a type name; with one the text
					// is converted in the given culture, and an ArgumentException is reported and
					// gives null.
					if (typeName == null)
					{
						typedValue = value;
					}
					else
					{
						try
						{
							typedValue = ConvertUtilities.ChangeType(value, typeName, culture);
						}
						catch (ArgumentException e)
						{
							Project.Throw(property.Project, new CodeFluentException(property, ExceptionResources.GetFailedToChangeTypeException(value, typeName), e));
							return null;
						}
					}
				}
				else 
				{
					// For other types the serialization mode is tested against masks from the
					// handler: when they match, the text is kept, or expanded through a project
					// enumeration named by typeName, or decoded from hexadecimal into bytes.
					PersistenceSerializationMode serializationMode = property.PersistenceSerializationMode;
					if (((int)serializationMode & SytaRa.License.Handler.GetValue<int>(631, Assembly.GetExecutingAssembly())) == 8)
					{
						if (((int)serializationMode & SytaRa.License.Handler.GetValue<int>(2937, Assembly.GetExecutingAssembly())) == SytaRa.License.Handler.GetValue<int>(923, Assembly.GetExecutingAssembly()))
						{
							if (!string.IsNullOrEmpty(typeName))
							{
								Enumeration enumeration = property.Project.Enumerations[typeName];
								if (enumeration != null)
								{
									typedValue = enumeration.ToConcatenatedValues(value);
								}
								else
								{
									typedValue = value;
								}
							}
							else
							{
								typedValue = value;
							} 
						}
						else
						{
							typedValue = ConvertUtilities.ToBytesFromHexa(value);
						}
					}
					else
					{
						object changedValue;
						// Otherwise plain conversion to the property's CLR type; a failed
						// conversion gives null, and this path returns before the escaping step.
						if (!ConvertUtilities.TryChangeType(value, property.ClrFullTypeName, culture, out changedValue))
							return null;

						return changedValue;
					}
				}

				// Only string results that reach this point are XML-escaped when MustEscape is
				// set.
				if (mustEscape && typedValue != null && typedValue is string)
				{
					typedValue = ConvertUtilities.EscapeXml((string)typedValue);
				}
			}

			return typedValue;
		}

		/// <summary>
		/// Gets or sets a boolean value indicating whether the xml values should be preserved as it is once parsed.
		/// </summary>
		[Category(GalreTo.Model.Common.Design.Category.Model)]
		[ModelLevel(ModelLevel.Two)]
		[DisplayName("Preserve Escaping")]
		[Description("Determines if Xml escaping must be preserved when the value is parsed.")]
		[ModelValue(DynamicDefaultValue = true)]
		public bool PreserveEscaping
		{
			get
			{
				bool preserveEscaping = false;
				if (this.Property != null)
				{
					// Without a preserveEscaping attribute, set properties, one UI type and
					// lightweight entity properties preserve escaping; an explicit attribute
					// overrides this default.
					preserveEscaping = this.Property.IsSet || (int)this.Property.UIType == SytaRa.License.Handler.GetValue<int>(3069, Assembly.GetExecutingAssembly()) ||
						(this.Property.ProjectEntity != null && this.Property.ProjectEntity.IsLightWeight);
				}

				return XmlUtilities.GetAttribute(this.Element, NodeNames.PreserveEscaping, preserveEscaping);
			}
			set
			{
				XmlUtilities.SetAttribute(this.Element, "preserveEscaping", value.ToString().ToLowerInvariant());
			}
		}

		/// <summary>
		/// Determines if the value must be Xml escaped when reused.
		/// </summary>
		[Category(GalreTo.Model.Common.Design.Category.Model)]
		[ModelLevel(ModelLevel.One)]
		[DisplayName("Escape")]
		[Description("Determines if the value must be Xml escaped when reused.")]
		[ModelValue(false)]
		public bool MustEscape
		{
			get
			{
				// The escape attribute, false when absent; GetTypedValue applies it to string
				// results, not to Value.
				return XmlUtilities.GetAttribute(this.Element, "escape", false);
			}
			set
			{
				XmlUtilities.SetAttribute(this.Element, "escape", value.ToString().ToLowerInvariant());
			}
		}

		/// <summary>
		/// Gets or sets the value as a <see cref="string"/>.
		/// </summary>
		[ModelLevel(ModelLevel.One)]
		[Category(GalreTo.Model.Common.Design.Category.Model)]
		[DisplayName("Value")]
		[DefaultValue(null)]
		[Description("Defines the value, as a string.")]
		public string Value
		{
			get
			{
				if (this._value == null && !this.IsDetached)
				{
					// A value attribute takes precedence; otherwise the content is read as inner
					// XML or inner text per PreserveEscaping, e.g. content <b>x</b> gives
					// "<b>x</b>" or "x".
					this._value = XmlUtilities.GetAttribute(this.Element, NodeNames.Value, (string)null);
					if (this._value == null)
					{
						if (this.PreserveEscaping)
						{
							this._value = this.Element.InnerXml;
						}
						else
						{
							this._value = this.Element.InnerText;
						}
						// Whitespace-only content counts as no value.
						if (this._value != null && this._value.Trim().Length == 0)
						{
							this._value = null;
						}
					}
				}
				return this._value;
			}
			set
			{
				// Storing the text as an attribute makes it win over any content on later reads;
				// the typed cache is reset.
				XmlUtilities.SetAttribute(this.Element, "value", value);
				this._value = value;
				this._typedValue = null;
			}
		}

		/// <summary>
		/// Builds an element in the project's document with name and value attributes and presets
		/// the property, so TypedValue converts without a name lookup; the element is not appended
		/// anywhere here.
		/// </summary>
		internal static InstanceValue CreateExternalInstanceValue(Project project, Instance instance, int elementId, Property property, string value)
		{
			if (project == null)
				throw new ArgumentNullException("project");
			if (instance == null)
				throw new ArgumentNullException("instance");
			if (property == null)
				throw new ArgumentNullException("property");

			// Throws when the project element has no owner document to create the element in.
			if (project.Element.OwnerDocument == null)
				throw new ArgumentException(null, "project");

			XmlElement element = project.Element.OwnerDocument.CreateElement(Constants.CodeFluentNamespacePrefix, NodeNames.ElementName, Constants.CodeFluentNamespaceUri);

			XmlUtilities.SetAttribute(element, ModelAttributeNames.Name, property.Name);
			XmlUtilities.SetAttribute(element, NodeNames.Value, value);

			InstanceValue instanceValue = new InstanceValue(instance, elementId, element);
			instanceValue._property = property;
			return instanceValue;
		}

		int IComparable.CompareTo(object obj)
		{
			// Null throws ArgumentNullException and a non-InstanceValue throws ArgumentException
			// before delegating to the typed comparison.
			if (ReferenceEquals(obj, null))
				throw new ArgumentNullException("obj");

			InstanceValue v = obj as InstanceValue;
			if (ReferenceEquals(v, null))
				throw new ArgumentException(null, "obj");

			return this.CompareTo(v);
		}

		public int CompareTo(InstanceValue v)
		{
			if (v == null)
				throw new ArgumentNullException("v");

			// Orders by typed values, e.g. 3 against 5 gives a negative result; if either typed
			// value is null or not IComparable, the two compare as equal.
			IComparable cv1 = this.TypedValue as IComparable;
			IComparable cv2 = v.TypedValue as IComparable;

			if (cv1 == null || cv2 == null)
				return 0;

			return cv1.CompareTo(cv2);
		}
	}
}
