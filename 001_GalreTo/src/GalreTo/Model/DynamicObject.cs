using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model
{
    /// <summary>
    /// An object whose properties are added at run time, for property grids and grid views: each
    /// property is a <see cref="DynamicObjectProperty"/> and its value is kept by the object.
    /// </summary>
    public class DynamicObject : ICustomTypeDescriptor, IDataErrorInfo, INotifyPropertyChanged
    {
        private readonly List<DynamicObjectProperty> _properties = new List<DynamicObjectProperty>();
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.Ordinal);
        private bool _listenEvents = true;

        /// <summary>
        /// Occurs when a property value changed, unless events were stopped.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets the properties, in their current order.
        /// </summary>
        public IList<DynamicObjectProperty> Properties
        {
            get { return _properties; }
        }

        /// <summary>
        /// Adds a property with its initial value.
        /// </summary>
        /// <param name="name">The property name; unique in the object.</param>
        /// <param name="type">The property type.</param>
        /// <param name="value">The initial value.</param>
        /// <param name="readOnly">Whether the grid may change the value.</param>
        /// <param name="sortOrder">The position used by <see cref="SortProperties"/> callers.</param>
        /// <param name="attributes">The attributes of the property (category, editor, ...).</param>
        /// <returns>The added property.</returns>
        public DynamicObjectProperty AddProperty(string name, Type type, object value, bool readOnly, int sortOrder, System.Attribute[] attributes)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            if (type == null)
                throw new ArgumentNullException("type");

            if (FindProperty(name) != null)
                throw new ArgumentException(null, "name");

            List<System.Attribute> list = new List<System.Attribute>();
            if (attributes != null)
                list.AddRange(attributes);

            if (readOnly)
                list.Add(ReadOnlyAttribute.Yes);

            DynamicObjectProperty property = new DynamicObjectProperty(name, type, list.ToArray());
            property.SortOrder = sortOrder;
            _properties.Add(property);
            _values[name] = value;
            return property;
        }

        /// <summary>
        /// Gets the property of that name, or null.
        /// </summary>
        public DynamicObjectProperty FindProperty(string name)
        {
            foreach (DynamicObjectProperty property in _properties)
            {
                if (property.Name == name)
                    return property;
            }
            return null;
        }

        /// <summary>
        /// Sorts the properties.
        /// </summary>
        public void SortProperties(IComparer<PropertyDescriptor> comparer)
        {
            if (comparer == null)
                throw new ArgumentNullException("comparer");

            _properties.Sort((x, y) => comparer.Compare(x, y));
        }

        /// <summary>
        /// Stops raising <see cref="PropertyChanged"/>, for instance while values are loaded.
        /// </summary>
        public void StopListenEvents()
        {
            _listenEvents = false;
        }

        /// <summary>
        /// Raises <see cref="PropertyChanged"/> again.
        /// </summary>
        public void StartListenEvents()
        {
            _listenEvents = true;
        }

        /// <summary>
        /// Gets the value of a property; false when the object has no value for it.
        /// </summary>
        public bool TryGetPropertyValue(string name, out object value)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            return _values.TryGetValue(name, out value);
        }

        /// <summary>
        /// Gets a property value converted to a type; the default value when the property has no
        /// value or the value does not convert.
        /// </summary>
        public object GetPropertyValue(string name, Type type, object defaultValue)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            object value;
            if (!_values.TryGetValue(name, out value) || value == null)
                return defaultValue;

            if (type == null || type.IsInstanceOfType(value))
                return value;

            object converted;
            return ConvertUtilities.TryChangeType(value, type, CultureInfo.CurrentCulture, out converted) ? converted : defaultValue;
        }

        /// <summary>
        /// Gets a property value converted to <typeparamref name="T"/>; the default value when the
        /// property has no value or the value does not convert.
        /// </summary>
        public T GetPropertyValue<T>(string name, T defaultValue)
        {
            return (T)GetPropertyValue(name, typeof(T), defaultValue);
        }

        /// <summary>
        /// Sets a property value; a name without a property is given one, typed by the value.
        /// </summary>
        public void SetPropertyValue(string name, object value)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            if (FindProperty(name) == null)
            {
                _properties.Add(new DynamicObjectProperty(name, value != null ? value.GetType() : typeof(object), null));
            }

            object oldValue;
            _values.TryGetValue(name, out oldValue);
            _values[name] = value;
            if (_listenEvents && !Equals(oldValue, value))
            {
                OnPropertyChanged(name);
            }
        }

        /// <summary>
        /// Raises <see cref="PropertyChanged"/>.
        /// </summary>
        protected virtual void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Adds to the list the errors of one member, or of all members when the name is null.
        /// The base object has no rules.
        /// </summary>
        public virtual void ValidateMember(CultureInfo culture, IList<GalreToValidationException> list, string memberName)
        {
        }

        private string GetErrors(string memberName)
        {
            List<GalreToValidationException> list = new List<GalreToValidationException>();
            ValidateMember(CultureInfo.CurrentUICulture, list, memberName);
            if (list.Count == 0)
                return null;

            List<string> messages = new List<string>();
            foreach (GalreToValidationException exception in list)
            {
                messages.Add(exception.Message);
            }
            return string.Join(Environment.NewLine, messages.ToArray());
        }

        string IDataErrorInfo.Error
        {
            get { return GetErrors(null); }
        }

        string IDataErrorInfo.this[string columnName]
        {
            get { return GetErrors(columnName); }
        }

        #region ICustomTypeDescriptor

        System.ComponentModel.AttributeCollection ICustomTypeDescriptor.GetAttributes()
        {
            return TypeDescriptor.GetAttributes(this, true);
        }

        string ICustomTypeDescriptor.GetClassName()
        {
            return TypeDescriptor.GetClassName(this, true);
        }

        string ICustomTypeDescriptor.GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this, true);
        }

        TypeConverter ICustomTypeDescriptor.GetConverter()
        {
            return TypeDescriptor.GetConverter(this, true);
        }

        EventDescriptor ICustomTypeDescriptor.GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(this, true);
        }

        PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty()
        {
            return null;
        }

        object ICustomTypeDescriptor.GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
        {
            return TypeDescriptor.GetEvents(this, true);
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents(System.Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this, attributes, true);
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            return new PropertyDescriptorCollection(_properties.ToArray());
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(System.Attribute[] attributes)
        {
            List<PropertyDescriptor> list = new List<PropertyDescriptor>();
            foreach (DynamicObjectProperty property in _properties)
            {
                if (attributes == null || property.Attributes.Contains(attributes))
                    list.Add(property);
            }
            return new PropertyDescriptorCollection(list.ToArray());
        }

        object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }

        #endregion
    }

    /// <summary>
    /// A property of a <see cref="DynamicObject"/>, or a copy of another object's property
    /// descriptor that reads and writes through it.
    /// </summary>
    public class DynamicObjectProperty : PropertyDescriptor
    {
        private readonly Type _type;
        private readonly PropertyDescriptor _descriptor;

        /// <summary>
        /// Initializes a property of a dynamic object.
        /// </summary>
        public DynamicObjectProperty(string name, Type type, System.Attribute[] attributes)
            : base(name, attributes)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            _type = type;
        }

        /// <summary>
        /// Initializes a property that stands for another descriptor.
        /// </summary>
        public DynamicObjectProperty(PropertyDescriptor descriptor)
            : base(descriptor)
        {
            _descriptor = descriptor;
            _type = descriptor.PropertyType;
        }

        /// <summary>
        /// Gets or sets the position of the property among its object's properties.
        /// </summary>
        public int SortOrder { get; set; }

        private object _defaultValue;
        private bool _defaultValueSet;

        /// <summary>
        /// Gets or sets the default value. Unless set, it is the one given by a
        /// <see cref="DefaultValueAttribute"/>, or null.
        /// </summary>
        public object DefaultValue
        {
            get
            {
                if (_defaultValueSet)
                    return _defaultValue;

                DefaultValueAttribute attribute = Attributes[typeof(DefaultValueAttribute)] as DefaultValueAttribute;
                return attribute != null ? attribute.Value : null;
            }
            set
            {
                _defaultValue = value;
                _defaultValueSet = true;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the property exists only at design time (it is
        /// shown in the grids but not stored with the instance).
        /// </summary>
        public bool DesignTimeOnly { get; set; }

        public override Type ComponentType
        {
            get { return _descriptor != null ? _descriptor.ComponentType : typeof(DynamicObject); }
        }

        public override bool IsReadOnly
        {
            get
            {
                if (_descriptor != null)
                    return _descriptor.IsReadOnly;

                return ReadOnlyAttribute.Yes.Equals(Attributes[typeof(ReadOnlyAttribute)]);
            }
        }

        public override Type PropertyType
        {
            get { return _type; }
        }

        public override bool CanResetValue(object component)
        {
            return _descriptor != null ? _descriptor.CanResetValue(component) : DefaultValue != null && !IsReadOnly;
        }

        public override object GetValue(object component)
        {
            DynamicObject dynamicObject = component as DynamicObject;
            if (dynamicObject != null)
                return dynamicObject.GetPropertyValue(Name, null, null);

            return _descriptor != null && component != null ? _descriptor.GetValue(component) : null;
        }

        public override void ResetValue(object component)
        {
            if (_descriptor != null && !(component is DynamicObject))
            {
                _descriptor.ResetValue(component);
                return;
            }
            SetValue(component, DefaultValue);
        }

        public override void SetValue(object component, object value)
        {
            DynamicObject dynamicObject = component as DynamicObject;
            if (dynamicObject != null)
            {
                dynamicObject.SetPropertyValue(Name, value);
                OnValueChanged(component, EventArgs.Empty);
                return;
            }

            if (_descriptor != null && component != null)
            {
                _descriptor.SetValue(component, value);
            }
        }

        public override bool ShouldSerializeValue(object component)
        {
            object value = GetValue(component);
            return !Equals(value, DefaultValue);
        }
    }
}
