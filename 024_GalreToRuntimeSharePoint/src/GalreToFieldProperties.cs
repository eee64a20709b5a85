using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.SharePoint
{
    /// <summary>
    /// A case-insensitive bag of typed settings shown to designers as ordinary properties through
    /// ICustomTypeDescriptor.
    /// </summary>
    public sealed class GalreToFieldProperties : ICustomTypeDescriptor
    {
        internal Dictionary<string, PD> _properties = new Dictionary<string, PD>(StringComparer.OrdinalIgnoreCase);

        public GalreToFieldProperties()
        {
        }

        public int Count
        {
            get
            {
                return _properties.Count;
            }
        }

        /// <summary>
        /// Returns false and stores nothing when the name has not been registered by AddProperty.
        /// </summary>
        public bool SetPropertyValue(string name, object value)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            PD descriptor;
            if (_properties.TryGetValue(name, out descriptor))
            {
                descriptor.Value = value;
                return true;
            }

            return false;
        }

        public object GetPropertyValue(string name, object defaultValue)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            PD descriptor;
            if (_properties.TryGetValue(name, out descriptor))
                return descriptor.GetValue(null);

            return defaultValue;
        }

        public T GetPropertyValue<T>(string name, T defaultValue)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            PD descriptor;
            // A stored value that cannot convert to T falls back to defaultValue rather than
            // throwing.
            if (_properties.TryGetValue(name, out descriptor))
                return ConvertUtilities.ChangeType<T>(descriptor.GetValue(null), defaultValue);

            return defaultValue;
        }

        public void AddProperty(string name, Type type, string defaultValue, string category, bool readOnly, object value)
        {
            AddProperty(name, type, defaultValue, category, readOnly);
            SetPropertyValue(name, value);
        }

        /// <summary>
        /// Re-adding a name replaces its type, default and category but carries the old value over,
        /// converted to the new type.
        /// </summary>
        public void AddProperty(string name, Type type, string defaultValue, string category, bool readOnly)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            PD p;
            if (_properties.TryGetValue(name, out p))
            {
                object value = p.GetValue(null);
                p = new PD(name, type, defaultValue, category, readOnly);
                _properties[name] = p;
                p.SetValue(null, value);
            }
            else
            {
                p = new PD(name, type, defaultValue, category, readOnly);
                _properties.Add(name, p);
            }
        }

        public PropertyDescriptor GetProperty(string name)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            PD p;
            if (_properties.TryGetValue(name, out p))
                return p;

            return null;
        }

        #region ICustomTypeDescriptor

        AttributeCollection ICustomTypeDescriptor.GetAttributes()
        {
            return AttributeCollection.Empty;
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

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes)
        {
            return EventDescriptorCollection.Empty;
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
        {
            return EventDescriptorCollection.Empty;
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
        {
            return ((ICustomTypeDescriptor)this).GetProperties();
        }

        /// <summary>
        /// Exposes the current entries in dictionary order; GalreToField.Values serializes in
        /// this order.
        /// </summary>
        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            List<PropertyDescriptor> properties = new List<PropertyDescriptor>(this._properties.Count);
            foreach (PD p in this._properties.Values)
                properties.Add(p);

            return new PropertyDescriptorCollection(properties.ToArray());
        }

        object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }

        #endregion
        
        /// <summary>
        /// Each property owns its value; the component argument of the descriptor methods is
        /// ignored.
        /// </summary>
        internal class PD : PropertyDescriptor
        {
            private object _defaultValue;
            private string _category;
            private object _value;
            private bool _readOnly;
            private Type _type;

            public PD(string name, Type type, string defaultValue, string category, bool readOnly)
                :
                base(name,
                new Attribute[] { 
                    new CategoryAttribute(category),
                    new DefaultValueAttribute(type, defaultValue),
                    new ReadOnlyAttribute(readOnly)
                })
            {
                if (name == null)
                    throw new ArgumentNullException("name");

                if (type == null)
                    throw new ArgumentNullException("type");

                _type = type;
                // The default is given as a string and converted once to the property type, for
                // example "true" to a bool.
                _defaultValue = ConvertUtilities.ChangeType(defaultValue, _type);
                _category = category;
                _readOnly = readOnly;
            }

            public object Value
            {
                get { return _value; }
                // Converts without a fallback, unlike SetValue, which falls back to the default
                // when conversion fails.
                set { _value = ConvertUtilities.ChangeType(value, _type); }
            }

            #region PropertyDescriptor

            public override bool CanResetValue(object component)
            {
                return true;
            }

            public override Type ComponentType
            {
                get { return typeof(GalreToFieldProperties); }
            }

            public override object GetValue(object component)
            {
                return _value;
            }

            public override bool IsReadOnly
            {
                get { return _readOnly; }
            }

            public override Type PropertyType
            {
                get { return _type; }
            }

            public override void ResetValue(object component)
            {
                _value = _defaultValue;
            }

            public override void SetValue(object component, object value)
            {
                _value = ConvertUtilities.ChangeType(value, _type,  _defaultValue);
            }

            /// <summary>
            /// Always true, so every entry is written out even when it equals its default.
            /// </summary>
            public override bool ShouldSerializeValue(object component)
            {
                return true;
            }

            #endregion
        }
    }
}
