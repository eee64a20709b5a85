using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using System.Xml;
using GalreTo.Model.Common.Design;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
namespace GalreTo.Model.Design
{
	/// <summary>
	/// Represents a Model property descriptor.
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("Name={Name} PropertyType={PropertyType}")]
	public sealed class ModelDescriptor : PropertyDescriptor
	{
		#region Fields

		private readonly Type type;
		private readonly bool isReadOnly;

		#endregion
		/// <summary>
		/// Initializes a new instance of the <see cref="ModelDescriptor"/> class with the specified <see cref="Descriptor"/> element.
		/// </summary>
		/// <param name="descriptor"><see cref="Descriptor"/> element.</param>
		/// <param name="attributes">Additionnals attributes.</param>
		public ModelDescriptor(Descriptor descriptor, params System.Attribute[] attributes)
			: this(descriptor, true, attributes)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ModelDescriptor"/> class with the specified <see cref="Descriptor"/> element.
		/// </summary>
		/// <param name="descriptor"><see cref="Descriptor"/> element.</param>
		/// <param name="throwOnError">Indicates if the method should throw an exception if it fails.</param>
		/// <param name="attributes">Additionnals attributes.</param>
		public ModelDescriptor(Descriptor descriptor, bool throwOnError, params System.Attribute[] attributes)
			: base(GetName(descriptor), GetAttributes(descriptor, throwOnError, attributes))
		{
			// Reached only when GetName in the base initializer did not already throw, so this
			// check guards the constructor body rather than the name lookup.
			if (descriptor == null)
			{
				throw new ArgumentNullException(SytaRa.License.Handler.GetValue<string>(531, System.Reflection.Assembly.GetExecutingAssembly()));
			}

			Descriptor = descriptor;

			if (string.IsNullOrEmpty(descriptor.TypeName))
			{
				type = typeof(string);
			}
            else
            {
                // When throwOnError is false an unresolved type name yields null, and the property
                // is then treated as a string.
                type = AssemblyUtilities.GetType(descriptor.TypeName, throwOnError);
                if (type == null)
                    type = typeof(string);
            }
			
            isReadOnly = descriptor.ReadOnly;
			// Stored as the descriptor's type, so a TypeName that cannot be resolved falls back to
			// string and the default is converted as a string instead of failing here.
			DefaultValue = ConvertUtilities.ChangeType(descriptor.DefaultValue, type);
			Options = descriptor.Options;
			Level = descriptor.Level;
		}

        /// <summary>
        /// Runs inside the base constructor call, before the constructor body, so this is the first
        /// place a null descriptor is rejected.
        /// </summary>
        private static string GetName(Descriptor descriptor)
        {
            if (descriptor == null)
                throw new ArgumentNullException("descriptor");

            return descriptor.Name;
        }

        /// <summary>
        /// Gets or sets the descriptor.
        /// </summary>
        public Descriptor Descriptor { get; private set; }
        /// <summary>
        /// Gets or sets the default value.
        /// </summary>
        /// <value>The default value.</value>
        [Browsable(false)]
        public object DefaultValue { get; private set; }
        /// <summary>
        /// Gets or sets the level.
        /// </summary>
        /// <value>The level.</value>
        [Browsable(false)]
        public ModelLevel Level { get; set; }
        /// <summary>
        /// Gets or sets options for model item.
        /// </summary>
        /// <value>The options.</value>
        [Browsable(false)]
        public ModelOptions Options { get; set; }
        /// <summary>
        /// validates the specified component.
        /// </summary>
        /// <param name="component">The component.</param>
        /// <param name="property">The property.</param>
        /// <returns>Never empty or <c>null</c> if validate fails.</returns>
        public static string Validate(object component, PropertyDescriptor property)
        {
            ModelDescriptor desc = property as ModelDescriptor;
            if (desc == null)
            {
                return null;
            }
            // Only properties flagged Required are checked; every other property passes with null.
            if ((desc.Options & ModelOptions.Mandatory) != ModelOptions.Mandatory)
            {
                return null;
            }
            object value = property.GetValue(component);
            
            if(value == null)
            {
                return string.Format(CultureInfo.CurrentCulture, SytaRa.License.Handler.GetValue<string>(1277, System.Reflection.Assembly.GetExecutingAssembly()), property.Name);
            }
            // A required value whose text is empty fails unless AllowEmptyString is also set; the
            // same message is used for both failures.
            if ((desc.Options & ModelOptions.EmptyAllowed) != ModelOptions.EmptyAllowed)
            {
                if(value.ToString().Length == 0)
                {
                    return string.Format(CultureInfo.CurrentCulture, SytaRa.License.Handler.GetValue<string>(1277, System.Reflection.Assembly.GetExecutingAssembly()), property.Name);
                }
            }
            return null;
        }
        
        /// <summary>
        /// Transforms the specified <see cref="Descriptor"/> to a <see cref="System.Attribute"/> array.
        /// </summary>
        /// <param name="element"><see cref="Descriptor"/> element.</param>
        /// <param name="additionalAttributes">Additionnals attributes.</param>
        /// <returns>The attributes from the <see cref="Descriptor"/>.</returns>
        public static System.Attribute[] GetAttributes(Descriptor element, params System.Attribute[] additionalAttributes)
        {
            return GetAttributes(element, true, additionalAttributes);
        }
        /// <summary>
        /// Transforms the specified <see cref="Descriptor"/> to a <see cref="System.Attribute"/> array.
        /// </summary>
        /// <param name="element"><see cref="Descriptor"/> element.</param>
        /// <param name="throwOnError">Indicates if the method should throw an exception if it fails.</param>
        /// <param name="additionalAttributes">Additionnals attributes.</param>
        /// <returns>The attributes from the <see cref="Descriptor"/>.</returns>
        public static System.Attribute[] GetAttributes(Descriptor element, bool throwOnError, params System.Attribute[] additionalAttributes)
        {
            if (element == null)
            {
                throw new ArgumentNullException(SytaRa.License.Handler.GetValue<string>(961, System.Reflection.Assembly.GetExecutingAssembly()));
            }

            // Caller-supplied attributes go first, and the descriptor-derived ones are appended
            // after them.
            List<System.Attribute> attributes = new List<System.Attribute>();
            if (additionalAttributes != null)
            {
                attributes.AddRange(additionalAttributes);
            }

            if (!string.IsNullOrEmpty(element.Category))
            {
                CategoryAttribute categoryAttribute = new CategoryAttribute(element.Category);
                attributes.Add(categoryAttribute);
            }

            if (!string.IsNullOrEmpty(element.Description))
            {
                DescriptionAttribute descriptionAttribute = new DescriptionAttribute(element.Description);
                attributes.Add(descriptionAttribute);
            }
            
            if (!string.IsNullOrEmpty(element.DisplayName))
            {
                DisplayNameAttribute displayNameAttribute = new DisplayNameAttribute(element.DisplayName);
                attributes.Add(displayNameAttribute);
            }
            
            if (!string.IsNullOrEmpty(element.TypeConverterTypeName))
            {
                TypeConverterAttribute typeConverterAttribute = new TypeConverterAttribute(element.TypeConverterTypeName);
                attributes.Add(typeConverterAttribute);
            }
            
            if (!string.IsNullOrEmpty(element.EditorTypeName))
            {
                EditorAttribute editorAttribute;
                // An editor name with one of two reserved prefixes turns into a lookup editor; the
                // rest of the name after the prefix, trimmed, is passed to the lookup attribute.
                if (element.EditorTypeName.StartsWith(SytaRa.License.Handler.GetValue<string>(630, System.Reflection.Assembly.GetExecutingAssembly()), StringComparison.OrdinalIgnoreCase))
                {
                    // With throwOnError false this type can be null and is passed to the lookup
                    // attribute as it stands.
                    Type type = AssemblyUtilities.GetType(element.TypeName, throwOnError);
                    LookupValuesAttribute lookupAttribute = new LookupValuesAttribute(type, false, element.EditorTypeName.Substring(SytaRa.License.Handler.GetValue<string>(630, System.Reflection.Assembly.GetExecutingAssembly()).Length).Trim());
                    attributes.Add(lookupAttribute);
                    editorAttribute = new EditorAttribute(typeof(LookupEditor), typeof(UITypeEditor));
                }
                else if (element.EditorTypeName.StartsWith(SytaRa.License.Handler.GetValue<string>(648, System.Reflection.Assembly.GetExecutingAssembly()), StringComparison.OrdinalIgnoreCase))
                {
                    Type type = AssemblyUtilities.GetType(element.TypeName, throwOnError);
                    // This branch differs from the one above only in passing true to the lookup
                    // attribute.
                    LookupValuesAttribute lookupAttribute = new LookupValuesAttribute(type, true, element.EditorTypeName.Substring(SytaRa.License.Handler.GetValue<string>(648, System.Reflection.Assembly.GetExecutingAssembly()).Length).Trim());
                    attributes.Add(lookupAttribute);
                    editorAttribute = new EditorAttribute(typeof(LookupEditor), typeof(UITypeEditor));
                }
                else
                {
                    editorAttribute = new EditorAttribute(element.EditorTypeName, typeof(UITypeEditor));
                }
                attributes.Add(editorAttribute);
            }
            
            if (!element.Browsable)
            {
                BrowsableAttribute browsableAttribute = new BrowsableAttribute(false);
                attributes.Add(browsableAttribute);
            }
            
            if (element.ReadOnly)
            {
                ReadOnlyAttribute readOnlyAttribute = new ReadOnlyAttribute(true);
                attributes.Add(readOnlyAttribute);
            }
            
            if (element.DefaultValue != null)
            {
                Type type;
                // Same type fallback as the constructor, so DefaultValueAttribute and the
                // DefaultValue property hold the same converted value.
                if (string.IsNullOrEmpty(element.TypeName))
                {
                    type = typeof(string);
                }
            
                else
                {
                    type = AssemblyUtilities.GetType(element.TypeName, throwOnError);
                    if (type == null)
                        type = typeof(string);
                }
                
                object value = ConvertUtilities.ChangeType(element.DefaultValue, type);
                DefaultValueAttribute defaultValueAttribute = new DefaultValueAttribute(value);
                attributes.Add(defaultValueAttribute);
            }
            
            // ModelLevelAttribute is added only for a non-zero level.
            if (element.Level != 0)
            {
                ModelLevelAttribute modelLevelAttribute = new ModelLevelAttribute(element.Level);
                attributes.Add(modelLevelAttribute);

            }
            return attributes.ToArray();
        }
        #region PropertyDescriptor
        /// <summary>
        /// When overridden in a derived class, indicates whether resetting the <paramref name="component"/> will change the value of the <paramref name="component"/>.
        /// </summary>
        /// <param name="component">The component to test for reset capability.</param>
        public override bool CanResetValue(object component)
        {
            // Always resettable; ResetValue decides whether that means running a handler or
            // writing the default.
            return true;
        }
        /// <summary>
        /// Gets the type of the component this property is bound to.
        /// </summary>
        public override Type ComponentType
        {
            get
            {
                // Bound to object because values come from XML or from handlers, never from a CLR
                // property.
                return typeof(object);
            }
        }
        /// <summary>
        /// Gets the <see cref="XmlElement"/> from the component if any.
        /// </summary>
        /// <param name="component"><see cref="IConfigurable"/> or <see cref="IXmlElementOwner"/> component.</param>
        /// <returns>The <see cref="XmlElement"/> from the component if any.</returns>
        public static XmlElement GetXmlElement(object component)
        {
            // An element owner takes precedence and only its first element is used; an owner with
            // no elements falls through to IConfigurable.
            IXmlElementOwner owner = component as IXmlElementOwner;
            if (owner != null && owner.Elements != null && owner.Elements.Length > 0)
            {
                return owner.Elements[0];
            }
            IConfigurable configurable = component as IConfigurable;
            if (configurable != null)
            {
                return configurable.Element;
            }
            return null;
        }
        /// <summary>
        /// When overridden in a derived class, gets the current value of the <paramref name="component"/>.
        /// </summary>
        /// <param name="component">The component with the property for which to retrieve the value.</param>
        /// <returns>The <see cref="XmlElement"/> from the component.</returns>
        public override object GetValue(object component)
        {
            object value;
            // A handler in the descriptor's chain may answer first; the XML attribute is read only
            // when no handler takes the value.
            if (Descriptor.OnGetValue(this, component, out value))
            {
                return value;
            }
            XmlElement element = GetXmlElement(component);
            if (element == null)
            {
                // A component with no XML element behind it shows the default, so the grid can
                // display it without any backing XML.
                return DefaultValue;
            }
            XmlAttribute attribute;
            if (string.IsNullOrEmpty(Descriptor.NamespaceUri))
            {
                attribute = element.Attributes[Descriptor.XmlName];
            }
            else
            {
                attribute = element.Attributes[Descriptor.XmlName, Descriptor.NamespaceUri];
            }
            // An absent attribute means "not set", which reads as the default rather than null.
            if (attribute == null)
            {
                return DefaultValue;
            }
            // The attribute text is converted to the descriptor's type on every read; nothing is
            // cached between reads.
            return ConvertUtilities.ChangeType(attribute.Value, type);
        }
        /// <summary>
        /// When overridden in a derived class, gets a value indicating whether this property is read-only.
        /// </summary>
        public override bool IsReadOnly
        {
            get
            {
                return isReadOnly;
            }
        }
        /// <summary>
        /// When overridden in a derived class, gets the type of the property.
        /// </summary>
        public override Type PropertyType
        {
            get
            {
                return type;
            }
        }
        /// <summary>
        /// When overridden in a derived class, resets the value for this property of the component to the default value.
        /// </summary>
        /// <param name="component">The component with the property value that is to be reset to the default value.</param>
        public override void ResetValue(object component)
        {
            // Without a handler, reset writes the default through SetValue, which removes the
            // attribute instead of writing the default text.
            if (Descriptor.OnResetValue(this, component))
            {
                return;
            }
            SetValue(component, DefaultValue);
        }
        /// <summary>
        /// When overridden in a derived class, sets the value of the component to a different value.
        /// </summary>
        /// <param name="component">The component with the property value that is to be set.</param>
        /// <param name="value">The new value.</param>
        public override void SetValue(object component, object value)
        {
            // Handlers in the descriptor's chain get first chance at the write, matching the order
            // GetValue uses for reads.
            if (Descriptor.OnSetValue(this, component, value))
            {
                return;
            }
            XmlElement element = GetXmlElement(component);
            if (element == null)
            {
                // Writing needs an XML element, unlike reading, which can fall back to the
                // default; both branches throw ArgumentException.
                if (component == null)
                {
                    throw new ArgumentException(SytaRa.License.Handler.GetValue<string>(2675, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<string>(2421, System.Reflection.Assembly.GetExecutingAssembly()));
                }
                else
                {
                    Type componentType = component.GetType();
                    throw new ArgumentException(SytaRa.License.Handler.GetValue<string>(1559, System.Reflection.Assembly.GetExecutingAssembly()) + componentType.FullName + SytaRa.License.Handler.GetValue<string>(2748, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<string>(2421, System.Reflection.Assembly.GetExecutingAssembly()));
                }
            }
            // The preferred prefix is declared on the document before the attribute is created in
            // that namespace.
            if (!string.IsNullOrEmpty(Descriptor.PreferredPrefix))
            {
                XmlUtilities.AddNamespaceAttributeToDocument(element, Descriptor.PreferredPrefix, Descriptor.NamespaceUri);
            }
            XmlAttribute attribute;
            if (string.IsNullOrEmpty(Descriptor.NamespaceUri))
            {
                attribute = element.Attributes[Descriptor.XmlName];
                // The attribute is created and appended up front, so every later branch has a node
                // to either fill or remove.
                if (attribute == null)
                {
                    attribute = element.OwnerDocument.CreateAttribute(Descriptor.XmlName);
                    element.Attributes.Append(attribute);
                }
            }
            else
            {
                attribute = element.Attributes[Descriptor.XmlName, Descriptor.NamespaceUri];
                if (attribute == null)
                {
                    attribute = element.OwnerDocument.CreateAttribute(Descriptor.XmlName, Descriptor.NamespaceUri);
                    element.Attributes.Append(attribute);
                }
            }
            // A null value keeps the attribute only when a non-null default exists, so "explicitly
            // nothing" stays distinct from "use the default".
            if (value == null)
            {
                if (DefaultValue == null)
                {
                    element.RemoveAttributeNode(attribute);
                    return;
                }
            }
            else
            {
                // Values equal to the default are dropped from the XML unless AlwaysWriteValue is
                // set, which keeps files minimal; Equals compares the converted value with
                // DefaultValue, so 1 and "1" are not equal.
                if (!Descriptor.AlwaysWriteValue && value.Equals(DefaultValue))
                {
                    element.RemoveAttributeNode(attribute);
                    return;
                }
            }
            attribute.Value = ConvertUtilities.ChangeType<string>(value);
            // Boolean-like values are written in lower case, e.g. True becomes true, so the XML
            // keeps a single spelling.
            if(IsBooleanType(type))
            {
                if(attribute.Value != null)
                {
                    attribute.Value = attribute.Value.ToLowerInvariant();
                }
            }
        }

        /// <summary>
        /// Covers bool, nullable bool and the two model tri-state types that share the same text
        /// form.
        /// </summary>
        private static bool IsBooleanType(Type valueType)
        {
            if (valueType == typeof(bool)) { return true; }
            if (valueType == typeof(bool?)) { return true; }

            if (valueType == typeof(UnknownBoolean)) { return true; }
            if (valueType == typeof(GalreTo.Model.Code.Nullable)) { return true; }

            return false;
        }

        /// <summary>
        /// When overridden in a derived class, determines a value indicating whether the value of this property needs to be persisted.
        /// </summary>
        /// <param name="component">The component with the property to be examined for persistence.</param>
        public override bool ShouldSerializeValue(object component)
        {
            // return false otherwise default will be added
            return false;
        }
        #endregion
    }
}
