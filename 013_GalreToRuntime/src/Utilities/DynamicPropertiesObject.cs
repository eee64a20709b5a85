using System;
using System.Collections;
using System.ComponentModel;
using System.Text;

namespace GalreTo.Runtime.Utilities
{
    /// <summary>
    /// Provides an implementation of <see cref="ICustomTypeDescriptor"/> with a property sheet.
    /// </summary>
    public class DynamicPropertiesObject : ICustomTypeDescriptor, IFormattable
    {
        /// <summary>
        /// Created lazily, so null means no property has been added or read yet. Callers that read
        /// this field directly must allow for null.
        /// </summary>
        private PropertyDescriptorCollection _propertyDescriptors;
        /// <summary>
        /// Default read-only setting used by the AddProperty overloads that take no readOnly
        /// argument.
        /// </summary>
        private readonly bool _readOnly;

        /// <summary>
        /// Initializes a new instance of the <see cref="DynamicPropertiesObject"/> class.
        /// </summary>
        public DynamicPropertiesObject()
            : this(true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DynamicPropertiesObject"/> class.
        /// </summary>
        /// <param name="readOnly">if set to <c>true</c>, properties are read-only by default; otherwise, writable.</param>
        public DynamicPropertiesObject(bool readOnly)
        {
            _readOnly = readOnly;
        }

        /// <summary>
        /// Sorts the descriptors using the given comparer.
        /// </summary>
        /// <param name="comparer">The comparer to use.</param>
        public void SortDescriptors(IComparer comparer)
        {
            if (comparer == null)
            {
                throw new ArgumentNullException("comparer");
            }

            if (_propertyDescriptors == null)
            {
                return;
            }

            // PropertyDescriptorCollection.Sort returns a new collection, so the result must be
            // assigned back.
            _propertyDescriptors = _propertyDescriptors.Sort(comparer);
        }

        /// <summary>
        /// Gets the property descriptors.
        /// </summary>
        /// <value>The property descriptors.</value>
        [Browsable(false)]
        public PropertyDescriptorCollection PropertyDescriptors
        {
            // Creates an empty collection on first access, so properties added later go into this
            // same instance.
            get { return _propertyDescriptors ?? (_propertyDescriptors = new PropertyDescriptorCollection(new PropertyDescriptor[0])); }
        }

        /// <summary>
        /// Gets the sort order of the given property descriptor.
        /// </summary>
        /// <param name="descriptor">The descriptor.</param>
        /// <returns>
        /// 	The sort order of the descriptor, or -1 if it has none.
        /// </returns>
        public static int GetSortOrder(PropertyDescriptor descriptor)
        {
            ObjectPropertyDescriptor objectDescriptor = descriptor as ObjectPropertyDescriptor;
            // Descriptors added through AddPropertyDescriptor from other sources have no sort
            // order and report -1.
            return objectDescriptor == null 
                ? -1 
                : objectDescriptor.SortOrder;
        }

        /// <summary>
        /// Adds a property with the given type and value.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="type">The type.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public PropertyDescriptor AddProperty(string name, Type type, object value)
        {
            return AddProperty(name, type, value, _readOnly);
        }

        /// <summary>
        /// Adds a property with the given type and value.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="type">The type.</param>
        /// <param name="value">The value.</param>
        /// <param name="readOnly">if set to <c>true</c> [read only].</param>
        /// <param name="attributes">The attributes.</param>
        /// <returns></returns>
        public PropertyDescriptor AddProperty(string name, Type type, object value, bool readOnly, Attribute[] attributes)
        {
            return AddProperty(name, type, value, readOnly, -1, attributes);
        }

        /// <summary>
        /// Adds a property with the given type and value.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="type">The type.</param>
        /// <param name="value">The value.</param>
        /// <param name="readOnly">if set to <c>true</c> [read only].</param>
        /// <param name="sortOrder">The sort order.</param>
        /// <param name="attributes">The attributes.</param>
        /// <returns></returns>
        public PropertyDescriptor AddProperty(string name, Type type, object value, bool readOnly, int sortOrder, Attribute[] attributes)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            // Names are not checked for duplicates, so the same name can be added more than once.
            PropertyDescriptor propertyDescriptor = new ObjectPropertyDescriptor(name, type, value, readOnly, sortOrder, attributes);

            if (_propertyDescriptors == null)
            {
                // Passing null gives an empty collection that still accepts Add; an array-backed
                // read-only one would not.
                _propertyDescriptors = new PropertyDescriptorCollection(null);
            }

            _propertyDescriptors.Add(propertyDescriptor);

            return propertyDescriptor;
        }

        /// <summary>
        /// Adds a property with the given type and value.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="type">The type.</param>
        /// <param name="value">The value.</param>
        /// <param name="readOnly">if set to <c>true</c> [read only].</param>
        /// <returns></returns>
        public PropertyDescriptor AddProperty(string name, Type type, object value, bool readOnly)
        {
            return AddProperty(name, type, value, readOnly, -1);
        }

        /// <summary>
        /// Adds a property with the given type and value.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="type">The type.</param>
        /// <param name="value">The value.</param>
        /// <param name="readOnly">if set to <c>true</c> [read only].</param>
        /// <param name="sortOrder">The sort order.</param>
        /// <returns></returns>
        public PropertyDescriptor AddProperty(string name, Type type, object value, bool readOnly, int sortOrder)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            PropertyDescriptor propertyDescriptor = new ObjectPropertyDescriptor(name, type, value, readOnly, sortOrder, null);

            if (_propertyDescriptors == null)
            {
                _propertyDescriptors = new PropertyDescriptorCollection(null);
            }

            _propertyDescriptors.Add(propertyDescriptor);
            return propertyDescriptor;
        }

        /// <summary>
        /// Adds a <see cref="PropertyDescriptor"/>
        /// </summary>
        /// <param name="propertyDescriptor">The property descriptor.</param>
        public void AddPropertyDescriptor(PropertyDescriptor propertyDescriptor)
        {
            if (propertyDescriptor == null)
            {
                throw new ArgumentNullException("propertyDescriptor");
            }

            if (_propertyDescriptors == null)
            {
                _propertyDescriptors = new PropertyDescriptorCollection(null);
            }

            _propertyDescriptors.Add(propertyDescriptor);
        }

        /// <summary>
        /// Gets the property value.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns></returns>
        public object GetPropertyValue(string name, object defaultValue)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            if (_propertyDescriptors == null)
            {
                return defaultValue;
            }

            // The name lookup goes through the collection's indexer. Descriptors that are not
            // ObjectPropertyDescriptor fall back to defaultValue.
            ObjectPropertyDescriptor descriptor = _propertyDescriptors[name] as ObjectPropertyDescriptor;
            if (descriptor != null)
            {
                // The component is passed as null, so the value must be stored in the descriptor
                // itself.
                return descriptor.GetValue(null);
            }

            return defaultValue;
        }

        AttributeCollection ICustomTypeDescriptor.GetAttributes()
        {
            // No class-level attributes, converter, editor or events are exposed; only the dynamic
            // properties show up in a property grid.
            return new AttributeCollection(null);
        }

        string ICustomTypeDescriptor.GetClassName()
        {
            return null;
        }

        string ICustomTypeDescriptor.GetComponentName()
        {
            return null;
        }

        TypeConverter ICustomTypeDescriptor.GetConverter()
        {
            return null;
        }

        EventDescriptor ICustomTypeDescriptor.GetDefaultEvent()
        {
            return null;
        }

        PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty()
        {
            return null;
        }

        object ICustomTypeDescriptor.GetEditor(Type editorBaseType)
        {
            return null;
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
        {
            return new EventDescriptorCollection(null);
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes)
        {
            return new EventDescriptorCollection(null);
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            return ((ICustomTypeDescriptor)this).GetProperties(null);
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
        {
            // The attribute filter is ignored, so every property is returned. The same instance is
            // returned each time, so changes made by the caller affect this object.
            return _propertyDescriptors ?? (_propertyDescriptors = new PropertyDescriptorCollection(null));
        }

        object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd)
        {
            // Descriptors are asked for values with this object as the owner.
            return this;
        }

        /// <summary>
        /// Gets a property.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public PropertyDescriptor GetProperty(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            if (_propertyDescriptors == null)
            {
                return null;
            }

            foreach (PropertyDescriptor descriptor in _propertyDescriptors)
            {
                // Unlike GetPropertyValue, this lookup ignores case; the first matching name wins.
                if (string.Compare(descriptor.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return descriptor;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        /// <value>The display name.</value>
        [Browsable(false)]
        public string DisplayName
        {
            get
            {
                if (_propertyDescriptors == null || _propertyDescriptors.Count == 0)
                {
                    return string.Empty;
                }

                StringBuilder names = new StringBuilder();
                foreach (PropertyDescriptor property in _propertyDescriptors)
                {
                    // The separator goes before every name but the first, e.g. "A, B, C".
                    if (names.ToString().Length > 0)
                    {
                        names.Append(", ");
                    }
                    names.Append(property.Name);
                }

                return names.ToString();
            }
        }

        #region IFormattable Members

        /// <summary>
        /// Returns a <see cref="T:System.String"></see> that represents the current <see cref="T:System.Object"></see>.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="formatProvider">The format provider.</param>
        /// <returns>
        /// A <see cref="T:System.String"></see> that represents the current <see cref="T:System.Object"></see>.
        /// </returns>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format))
            {
                // With no format string, this falls back to the type name from object.ToString.
                return base.ToString();
            }

            return ConvertUtilities.Format(this, format, formatProvider);
        }

        #endregion
    }
}
