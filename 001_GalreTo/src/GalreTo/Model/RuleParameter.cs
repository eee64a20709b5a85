#region Imported Types

using GalreTo.Model.Common.Design;
using GalreTo.Model.Common.Naming;
using GalreTo.Runtime.UI;
using GalreTo.Runtime.Utilities;
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Xml;
using GalreTo.Runtime;
using SytaRa.License;
using GalreTo.Model.Resources;

#endregion

namespace GalreTo.Model
{
	/// <summary>
	/// Defines a typed element that is declared by adding a reference to a type in its rule. Note that values that are equal to their default value might not be present in the technical model.
	/// </summary>
	[DebuggerDisplay("{DisplayName}")]
	public sealed class RuleParameter : KeyNode<String>, IDynamicDefaultValueProvider, IClrFullTypeNamedObject, IDisplayNamedObject, IEditableNamedObject, INamedObject, IComparable<RuleParameter>, IPartTypedObject, IProjectNode, IComparable
	{
		internal const string RuleParameterElementName = "parameter";

		/// <summary>
		/// Cached name read lazily from the XML attribute; null means "not yet read", so the setter
		/// clears it to force a re-read.
		/// </summary>
		string name;
		int internalIndex;
		int sortOrder;

		#region Constructors

		internal RuleParameter(Rule parent, int index, XmlElement element)
			: base(parent, index, element)
		{
			// The constructor index is the fallback sort order used when the element carries no
			// sortOrder attribute.
			this.sortOrder = index;
		}

		public RuleParameter()
		{
			// A detached instance starts with the undefined-name placeholder, so the getter does
			// not consult an element for it.
			this.name = Node.UndefinedName;
		}

		#endregion

		#region Methods

		public override string Key { get { return this.Name; } }

		internal override int GetNextIndex(Node child)
		{
			// Post-increment hands out 0, 1, 2... to children, in the order they ask.
			return this.internalIndex++;
		}
		#endregion

        protected internal override bool CanHaveMessages
		{
			get
			{
				return false;
			}
		}

		public override string ElementName
		{
			get
			{
				return RuleParameterElementName;
			}
		}

		#region Public Properties

		/// <summary>
		/// Gets the parent rule.
		/// </summary>
		/// <value>The parent rule.</value>
		[System.ComponentModel.Category("Model")]
		public Rule Rule
		{
			get
			{
				return (Rule)this.ModelParent;
			}
		}

		/// <summary>
		/// Gets or sets the parameter's name.
		/// </summary>
		/// <remarks>
		/// Setting this value to <c>null</c> will cause an <see cref="ArgumentException"/> to be thrown.
		/// </remarks>
		/// <exception cref="ArgumentNullException">The supplied value is <c>null</c>.</exception>
		[ModelLevel(ModelLevel.Technical), System.ComponentModel.DisplayName("Name"), ModelValue(null), System.ComponentModel.Category("Model"), System.ComponentModel.Description("Defines the parameter name.")]
		public string Name
		{
			get
			{
				// Only a null cache triggers a lookup; once the attribute has been read, later XML
				// edits made elsewhere are not seen until the setter resets the cache.
				if (this.name == null)
				{
					this.name = XmlUtilities.GetAttribute(this.Element, Handler.GetValue<string>(2802, Assembly.GetExecutingAssembly()), (string)null);
				}
				return this.name;
			}
			set
			{
				// Comparing against the getter rather than the field makes an unchanged value a
				// no-op, leaving the XML untouched.
				if (this.Name == value)
				{
					return;
				}

				// Both null and empty are rejected, even though the exception type names only
				// null.
				if (String.IsNullOrEmpty(value))
				{
                    throw new ArgumentNullException(Handler.GetValue<string>(2802, Assembly.GetExecutingAssembly()), SR.GetString(Handler.GetValue<string>(1262, Assembly.GetExecutingAssembly())));
				}

				// Clearing the cache before writing means the next read returns the value just
				// stored in the element.
				this.name = null;

				XmlUtilities.SetAttribute(this.Element, Handler.GetValue<string>(2802, Assembly.GetExecutingAssembly()), value);
			}
		}

		/// <summary>
		/// Gets the calculated display name.
		/// </summary>
		[ModelLevel(ModelLevel.Model)]
        [DisplayName("Display Name")]
		[System.ComponentModel.Category("Document Object Model")]
        [System.ComponentModel.Description("Defines this parameter display name. Used mostly for debugging purposes.")]
		public string DisplayName
		{
			get
			{
				return Name;
			}
		}

		/// <summary>
		/// Gets a unique model id.
		/// </summary>
		public override string ModelId
		{
			get
			{
				return this.ModelIndex.ToString();
			}
		}

		/// <summary>
		/// Gets the node type.
		/// </summary>
		/// <value>The node type.</value>
		public override NodeType NodeType
		{
			get
			{
				return NodeType.RuleParameter;
			}
		}

		/// <summary>
		/// Gets or sets the parameter sort order in the <see cref="RuleParameterCollection"/> declaring collection.
		/// </summary>
		[ModelValue(DynamicDefaultValue = true)]
		[System.ComponentModel.Category("Model")]
		[System.ComponentModel.Description("Defines this parameter sort order in the declaring collection.")]
		public int SortOrder
		{
			get
			{
				// When the attribute is absent, the index captured at construction is returned, so
				// the sort order follows declaration order by default.
				return XmlUtilities.GetAttribute(this.Element, "sortOrder", this.sortOrder, CultureInfo.CurrentCulture);
			}
			set
			{
				// Written with the current culture's integer format, matching the culture used
				// when reading it back.
				XmlUtilities.SetAttribute(this.Element, "sortOrder", value.ToString());
			}
		}

		bool IDynamicDefaultValueProvider.TryGetDefaultValue(string propertyName, out object value)
		{
			// Only one property name has a dynamic default; any other name is treated as an
			// internal error rather than returning false.
			if (propertyName == Handler.GetValue<string>(2293, Assembly.GetExecutingAssembly()))
			{
				value = this.sortOrder;
			}
			else
			{
                throw new GalreTo.Model.Common.CodeFluentInternalException(Handler.GetValue<string>(1916, Assembly.GetExecutingAssembly()) + propertyName + Handler.GetValue<string>(1594, Assembly.GetExecutingAssembly()));
			}

			return true;
		}

		/// <summary>
		/// Gets a value indicating whether this instance has default value.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance has default value; otherwise, <c>false</c>.
		/// </value>
		[System.ComponentModel.Browsable(false)]
		public bool HasDefaultValue
		{
			get
			{
				// An attribute that is missing or nullified to nothing counts as having no default
				// value.
				return ConvertUtilities.Nullify(XmlUtilities.GetAttribute<string>(this.Element, "defaultValue", null), true) != null;
			}
		}

		/// <summary>
		/// Gets or sets this parameter's type default value.
		/// </summary>
		[ModelLevel(ModelLevel.Technical)]
        [DefaultValue(null)]
		[DisplayName("Default Value")]
		[System.ComponentModel.Category("Model")]
		[System.ComponentModel.Description("Defines the default value.")]
		public string DefaultValue
		{
			get
			{
                return XmlUtilities.GetAttribute<string>(this.Element, "defaultValue", null);
			}
			set
			{
				XmlUtilities.SetAttribute(this.Element, "defaultValue", value);
			}
		}

        [ModelLevel(ModelLevel.Technical)]
		[System.ComponentModel.Category("Model")]
		[System.ComponentModel.Editor(typeof(GalreTo.Model.Design.TypeNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[DisplayName("Type Name")]
		[ModelValue(NodeName = "typeName", AlwaysWrite = true)]
		public string ClrFullTypeName
		{
			get
			{
				// The stored name may contain a {0} placeholder, which is filled with the
				// project's default namespace below.
				string value = XmlUtilities.GetAttribute<string>(this.Element, Handler.GetValue<string>(870, Assembly.GetExecutingAssembly()), null);
				if (value != null)
				{
					// Without a project, the raw stored name is returned unformatted and
					// unresolved.
					if (this.Project != null)
					{
						value = string.Format(this.Project.Culture, value, this.Project.DefaultNamespace);

						// Resolution goes through the owning entity when the rule has one,
						// otherwise through the project.
						Entity entity1 = ((Rule)this.ModelParent).Entity;
						if (entity1 != null)
						{
							value = entity1.ResolveClrFullTypeName(value);
						}
						else
						{
							value = this.Project.ResolveClrFullTypeName(value);
						}
					}
				}
				return value;
			}
			set
			{
				XmlUtilities.SetAttribute(this.Element, "typeName", value);
			}
		}

		/// <summary>
		/// Gets or sets Clr assembly name.
		/// </summary>
		/// <value>The Clr assembly name.</value>
		[ModelLevel(ModelLevel.Model)]
		[DisplayName("Clr Assembly Name")]
        [ModelValue(null)]
		[System.ComponentModel.Category("Model")]
		[System.ComponentModel.Description("Defines this parameter Clr assembly name.")]
		public string ClrAssemblyName
		{
			get
			{
				// The assembly name may be derived from the full type name when the attribute
				// alone does not give it.
				string value = Property.ResolveAssemblyName(this.ClrFullTypeName, XmlUtilities.GetAttribute(this.Element, "assemblyName", (string)null));
				return value;
			}
			set
			{
				XmlUtilities.SetAttribute(this.Element, "assemblyName", value);
			}
		}

		/// <summary>
		/// Gets the <see cref="DefaultValue"/>, possibly transformed to the target type.
		/// </summary>
		[ModelLevel(ModelLevel.Model)]
		[DisplayName("Typed Default Value")]
		[System.ComponentModel.Category("Model")]
		[System.ComponentModel.Description("Defines the default value, possibly transformed to the target type.")]
		public object TypedDefaultValue
		{
			get
			{
				if (String.IsNullOrEmpty(this.ClrFullTypeName))
				{
					return null;
				}

				// The type is first looked up by name alone, then again with the assembly name
				// appended if that fails and an assembly is known.
				Type type = ConvertUtilities.GetType(this.ClrFullTypeName);
				if (type == null && !String.IsNullOrEmpty(this.ClrAssemblyName))
				{
					type = ConvertUtilities.GetType(ClrFullTypeName + Handler.GetValue<string>(1048, Assembly.GetExecutingAssembly()) + ClrAssemblyName);
				}

				if (type != null)
				{
					// Conversion uses the project culture, so a number such as "1,5" parses
					// according to that culture.
					return ConvertUtilities.ChangeType(this.DefaultValue, type, this.Project.Culture);
				}

				// An unresolvable type yields null rather than the raw default string.
				return null;
			}
		}

		#endregion

		/// <summary>
		/// Compares the current instance with another object of the same type.
		/// </summary>
		/// <param name="other">An object to compare with this instance.</param>
		/// <returns>
		/// A 32-bit signed integer that indicates the relative order of the objects being compared. The return value has these meanings:
		/// Value 
		///  Meaning 
		/// Less than zero 
		///  This instance is less than <paramref name="other"/>. 
		/// Zero 
		///  This instance is equal to <paramref name="other"/>. 
		/// Greater than zero 
		///  This instance is greater than <paramref name="other"/>. 
		/// </returns>
		public int CompareTo(RuleParameter other)
		{
			// Ordering is by sort order only; parameters with equal sort orders compare as equal
			// regardless of name.
			return this.SortOrder.CompareTo(other.SortOrder);
		}
		int IComparable.CompareTo(object obj)
		{
			RuleParameter other = obj as RuleParameter;
			if (other == null)
			{
                // Any non-RuleParameter, including null, is rejected instead of being ordered.
                throw new ArgumentException(null, "obj");
			}
			return this.CompareTo(other);
		}


		bool IPartTypedObject.IsEntity { get { return false; } }
		bool IPartTypedObject.IsSet { get { return false; } }
		bool IPartTypedObject.IsEnumeration { get { return false; } }
		UIType IPartTypedObject.UIType { get { return UIType.None; } }
	}
}
