using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model.Common.Design
{
    /// <summary>
    /// Specifies the property value, path and format to be used in the xml model.
    /// </summary>
    public class ModelValueAttribute : DefaultValueAttribute
    {
        /// <summary>
        /// Only read by callers that write the model; nothing in this class consults it.
        /// </summary>
        public bool WriteAsLowerCase { get; set; }

        /// <summary>
        /// .Net XPath query to location node for the property in the model.
        /// </summary>
        public string DefaultValuePath { get; set; }

        /// <summary>
        /// Gets or sets the node name to be used for the property in the model.
        /// </summary>
        public string NodeName { get; set; }

        /// <summary>
        /// Gets or sets a value that dynamic DefaultValue's property value is loaded or not at load.
        /// </summary>
        public bool DynamicDefaultValue { get; set; }

        /// <summary>
        /// Gets or sets a value that the property must always be written to model whatever its value.
        /// </summary>
        public bool AlwaysWrite { get; set; }

        /// <summary>
        /// Gets or sets the value that is the default value for the property to which this attribute is bound.
        /// </summary>
        public object DefaultValue { get; set; }

        /// <summary>
        /// Gets the node name that must be used for the propertyName.
        /// </summary>
        /// <param name="propertyName">The property.</param>
        /// <returns>The node name.</returns>
        public string GetNodeName(string propertyName)
        {
            // Rejects null before the NodeName check, so a missing property name fails even when
            // NodeName is set and would be returned.
            if (propertyName is null)
                throw new ArgumentNullException(nameof(propertyName));

            if (!string.IsNullOrEmpty(NodeName))
                return NodeName;

            // Without an explicit NodeName, the node name is derived from the property name
            // through Camel().
            return propertyName.Camel();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ModelValueAttribute"/> class.
        /// </summary>
        public ModelValueAttribute()
            : this(null, false, false, null)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ModelValueAttribute"/> class.
        /// </summary>
        /// <param name="defaultValue">The default value for the property.</param>
        public ModelValueAttribute(object defaultValue)
            : this(defaultValue, false, false, null)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ModelValueAttribute"/> class.
        /// </summary>
        /// <param name="defaultValue">The default value for the property.</param>
        /// <param name="alwaysWrite">Indicate a value that the property must always be written to model whatever its value.</param>
        /// <param name="dynamicDefaultValue">Indicate that dynamic DefaultValue's property value is loaded or not at load.</param>
        /// <param name="defaultValuePath">Special .Net XPath query to location node for the property in the model.</param>
        public ModelValueAttribute(object defaultValue, bool alwaysWrite, bool dynamicDefaultValue, string defaultValuePath)
            : this(defaultValue, alwaysWrite, dynamicDefaultValue, defaultValuePath, false)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ModelValueAttribute"/> class.
        /// </summary>
        /// <param name="defaultValue">The default value for the property.</param>
        /// <param name="alwaysWrite">Indicate a value that the property must always be written to model whatever its value.</param>
        /// <param name="dynamicDefaultValue">Indicate that dynamic DefaultValue's property value is loaded or not at load.</param>
        /// <param name="defaultValuePath">Special .Net XPath query to location node for the property in the model.</param>
        /// <param name="writeAsLowerCase">Tells if the value has to be written using the lower case thechnique. This only affects enum like properties. For example, a InvokePosition property can have Before or After values,the model will store before or after.</param>
        public ModelValueAttribute(object defaultValue, bool alwaysWrite, bool dynamicDefaultValue, string defaultValuePath, bool writeAsLowerCase)
            : base(defaultValue)
        {
            // The base constructor stores the same value as Value, so lookups that read the
            // attribute as a plain DefaultValueAttribute see the same default.
            DefaultValue = defaultValue;
            AlwaysWrite = alwaysWrite;
            DynamicDefaultValue = dynamicDefaultValue;
            DefaultValuePath = defaultValuePath;
            WriteAsLowerCase = writeAsLowerCase;
        }

        /// <summary>
        /// Gets the default value for a property.
        /// </summary>
        /// <param name="descriptor">The property.</param>
        /// <param name="value">On output, retreives the DefaultValue of, or null if no DefaultValue is found.</param>
        /// <returns>True if a DefaultValue is found, false if not.</returns>
        public static bool TryGetDefaultValue(PropertyDescriptor descriptor, out object value)
        {
            if (descriptor is null)
                throw new ArgumentNullException(nameof(descriptor));

            // ModelValueAttribute derives from DefaultValueAttribute, so it must be looked for
            // first; otherwise the plain lookup below would also match it and skip the dynamic and
            // path handling.
            ModelValueAttribute modelValueAttribute = descriptor.Attributes.GetAttribute<ModelValueAttribute>();
            if (modelValueAttribute is null)
            {
                DefaultValueAttribute defaultValueAttribute = descriptor.GetAttribute<DefaultValueAttribute>();
                if (defaultValueAttribute is not null)
                {
                    value = defaultValueAttribute.Value;
                    return true;
                }

                // The value is converted to the property type before returning false, so callers
                // receive a value typed for the property even when no default exists.
                value = ((object)null).ChangeType(descriptor.PropertyType);
                return false;
            }

            // A static default is returned as declared, after conversion through ChangeType.
            if (!modelValueAttribute.DynamicDefaultValue)
            {
                value = ((object)null).ChangeType(modelValueAttribute.DefaultValue);
                return true;
            }

            // A dynamic default needs an instance to ask, and this overload has none, so it
            // reports no default.
            value = null;
            return false;
        }

        /// <summary>
        /// Gets the default value for a type property.
        /// </summary>
        /// <param name="type">The type that contains the property.</param>
        /// <param name="propertyName">Property name.</param>
        /// <param name="value">On output, retreives the DefaultValue of, or null if no DefaultValue is found.</param>
        /// <returns>True if a DefaultValue is found, false if not.</returns>
        public static bool TryGetDefaultValue(Type type, string propertyName, out object value)
        {
            if (type is null)
                throw new ArgumentNullException(nameof(type));

            if (propertyName is null)
                throw new ArgumentNullException(nameof(propertyName));

            // TypeDescriptor is used rather than reflection, so properties added by type
            // descriptor providers are also found.
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(type);
            PropertyDescriptor propertyDescriptor = properties[propertyName];
            // An unknown property name is an argument error, not a "no default" result.
            if (propertyDescriptor is null)
                throw new ArgumentException(null, nameof(propertyName));

            return TryGetDefaultValue(propertyDescriptor, out value);
        }

        /// <summary>
        /// Only instances implementing ICustomTypeDescriptor are searched. Names are matched with
        /// ordinal, case-sensitive equality, and the first match wins. Returns null for any other
        /// instance.
        /// </summary>
        private static PropertyDescriptor GetPropertyDescriptor(object obj, string propertyName)
        {
            if (obj is ICustomTypeDescriptor customTypeDescriptor)
            {
                PropertyDescriptorCollection properties = customTypeDescriptor.GetProperties();
                foreach (PropertyDescriptor propertyDescriptor in properties)
                {
                    if (propertyDescriptor.Name == propertyName)
                        return propertyDescriptor;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the default value of a property.
        /// </summary>
        /// <param name="instance">The instance that contains the property.</param>
        /// <param name="propertyName">Property name.</param>
        /// <param name="value">On output, retreives the DefaultValue of, or null if no DefaultValue is found.</param>
        /// <returns>True if a DefaultValue is found, false if not.</returns>
        public static bool TryGetDefaultValue(object instance, string propertyName, out object value)
        {
            if (instance is null)
                throw new ArgumentNullException(nameof(instance));

            if (propertyName is null)
                throw new ArgumentNullException(nameof(propertyName));

            PropertyInfo info;
            PropertyDescriptor descriptor;
            ModelValueAttribute attribute = instance.GetPropertyAttribute<ModelValueAttribute>(propertyName);
            if (attribute is null)
            {
                DefaultValueAttribute valueAttribute = instance.GetPropertyAttribute<DefaultValueAttribute>(propertyName);
                if (valueAttribute is not null)
                {
                    value = valueAttribute.Value;
                    return true;
                }

                // Reflection is tried first; the descriptor lookup only covers properties the
                // instance exposes through ICustomTypeDescriptor.
                info = instance.GetType().GetProperty(propertyName);
                if (info is null)
                {
                    descriptor = GetPropertyDescriptor(instance, propertyName);
                    if (descriptor is not null)
                    {
                        value = ((object)null).ChangeType(descriptor.PropertyType);
                        return false;
                    }
                    // The property exists neither by reflection nor by descriptor.
                    throw new ArgumentException(null, nameof(propertyName));
                }

                value = ((object)null).ChangeType(info.PropertyType);
                return false;
            }

            string xpath;
            // A DefaultValuePath takes precedence over DynamicDefaultValue. When a path is set,
            // the provider interface is never consulted.
            if (!string.IsNullOrEmpty(attribute.DefaultValuePath))
            {
                // The path form requires a real CLR property; descriptor-only properties are
                // rejected here.
                info = instance.GetType().GetProperty(propertyName);
                if (info is null)
                    throw new ArgumentException(null, nameof(propertyName));

                // The path is a format string with the property name as {0}. For example,
                // "defaults/@{0}" with "Name" gives "defaults/@Name". The current culture is used
                // for formatting.
                xpath = string.Format(CultureInfo.CurrentCulture, attribute.DefaultValuePath, propertyName);
                // DefaultValue is passed to Evaluate; the result is converted to the property
                // type.
                value = instance.Evaluate(xpath, attribute.DefaultValue).ChangeType(info.PropertyType);
                return true;
            }

            if (!attribute.DynamicDefaultValue)
            {
                value = ((object)null).ChangeType(attribute.DefaultValue);
                return true;
            }

            // A dynamic default without a path requires the instance to supply it, so any other
            // instance is an argument error.
            if (instance is not IDynamicDefaultValueProvider provider)
                throw new ArgumentException(null, nameof(instance));

            // When the provider declines, its out value is returned unconverted along with false.
            bool result = provider.TryGetDefaultValue(propertyName, out value);
            if (!result)
                return false;

            info = instance.GetType().GetProperty(propertyName);
            if (info is null)
            {
                descriptor = GetPropertyDescriptor(instance, propertyName);
                if (descriptor is not null)
                {
                    // A null result is converted only for value types; reference-type properties
                    // keep null.
                    if (value is null)
                    {
                        if (descriptor.PropertyType.IsValueType)
                        {
                            value = value.ChangeType(descriptor.PropertyType);
                        }
                    }
                    else
                    {
                        value = value.ChangeType(descriptor.PropertyType);
                    }
                    return true;
                }
                // The provider answered for a name that is neither a CLR property nor a descriptor
                // property.
                throw new ArgumentException(null, nameof(propertyName));
            }

            // Same conversion rule as the descriptor branch above, applied to the reflected
            // property type.
            if (value is null)
            {
                if (info.PropertyType.IsValueType)
                {
                    value = value.ChangeType(info.PropertyType);
                }
            }
            else
            {
                value = value.ChangeType(info.PropertyType);
            }
            return true;
        }
    }
}
