/*
 * Describes a Type to the property grid as a flat list of properties. At construction it wraps
 * each of the type's own properties, and AddProperty then appends extra ones. Wrapped properties
 * read and write the bound Component, while added properties keep their values in a dictionary on
 * the descriptor. GetPropertyOwner hands the descriptor itself to the grid, so every property
 * resolves its target through its owner, and any write raises PropertyChanged on the descriptor. A
 * descriptor made by the public constructor is unbound; FromComponent gives a bound copy holding
 * only the type's properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using GalreTo.Model.Common.Design;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Modeler.Package.Design
{
    /// <summary>
    /// Shows a component (a producer instance) in the property grid with properties added to the
    /// ones of its type, such as the target project of the producer. Values of the type's properties
    /// are read from and written to the component; added properties keep their value here.
    /// </summary>
    public class AugmentedTypeDescriptor : CustomTypeDescriptor, INotifyPropertyChanged
    {
        private readonly Type _type;
        /// <summary>
        /// Returned as-is by both GetProperties overloads, so attribute filters passed by the grid
        /// are not applied.
        /// </summary>
        private readonly PropertyDescriptorCollection _properties = new PropertyDescriptorCollection(null);
        /// <summary>
        /// Holds only the values of properties added with AddProperty, keyed by name; wrapped
        /// properties never store here.
        /// </summary>
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public AugmentedTypeDescriptor(Type type, GalreTo.Model.Project project)
            : this(type, project, null)
        {
        }

        private AugmentedTypeDescriptor(Type type, GalreTo.Model.Project project, object component)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            _type = type;
            Project = project;
            Component = component;
            // Properties are described from the Type, not from the Component instance.
            foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(type))
            {
                _properties.Add(new AugmentedProperty(this, property));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public object Component { get; private set; }

        public GalreTo.Model.Project Project { get; private set; }

        public PropertyDescriptorCollection Properties
        {
            get { return _properties; }
        }

        /// <summary>
        /// Returns a descriptor of the same type bound to the given component.
        /// </summary>
        public AugmentedTypeDescriptor FromComponent(object component)
        {
            // The copy is rebuilt from _type alone, so properties added with AddProperty on this
            // instance are not carried over; add them to the returned descriptor.
            return new AugmentedTypeDescriptor(_type, Project, component);
        }

        public void AddProperty(Type type, string name, object value, string displayName, string description, string category, bool browsable, object defaultValue, bool refreshProperties, ModelLevel level)
        {
            AddProperty(type, name, value, displayName, description, category, browsable, defaultValue, refreshProperties, level, null);
        }

        /// <summary>
        /// Display name, description, browsable and model level are always attached. Category,
        /// default value, refresh and editor are attached only when given, so a null defaultValue
        /// leaves the property with no DefaultValueAttribute.
        /// </summary>
        public void AddProperty(Type type, string name, object value, string displayName, string description, string category, bool browsable, object defaultValue, bool refreshProperties, ModelLevel level, Type editorType)
        {
            List<Attribute> attributes = new List<Attribute>();
            attributes.Add(new DisplayNameAttribute(displayName));
            attributes.Add(new DescriptionAttribute(description));
            attributes.Add(new BrowsableAttribute(browsable));
            attributes.Add(new ModelLevelAttribute(level));
            if (category != null)
            {
                attributes.Add(new CategoryAttribute(category));
            }
            if (defaultValue != null)
            {
                attributes.Add(new DefaultValueAttribute(defaultValue));
            }
            if (refreshProperties)
            {
                attributes.Add(new RefreshPropertiesAttribute(RefreshProperties.All));
            }
            if (editorType != null)
            {
                attributes.Add(new EditorAttribute(editorType, typeof(UITypeEditor)));
            }

            // The value is stored before the property is listed, so a read right after AddProperty
            // already returns it.
            _values[name] = value;
            _properties.Add(new AugmentedProperty(this, name, type, attributes.ToArray()));
        }

        public T GetPropertyValue<T>(string name, T defaultValue)
        {
            // The collection's name indexer gives null for an unknown name, which falls back to
            // defaultValue below.
            PropertyDescriptor property = _properties[name];
            if (property == null)
            {
                return defaultValue;
            }
            // The raw value is read through the descriptor, so it comes from Component or from
            // _values, and ConvertUtilities.ChangeType then shapes it as T, also given the
            // default.
            return ConvertUtilities.ChangeType(property.GetValue(Component), defaultValue);
        }

        public void SetPropertyValue(string name, object value)
        {
            PropertyDescriptor property = _properties[name];
            if (property != null)
            {
                // An unknown name is ignored. A known one is written through the descriptor, which
                // raises PropertyChanged.
                property.SetValue(Component, value);
            }
        }

        protected virtual void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public override string GetClassName()
        {
            return _type.FullName;
        }

        public override AttributeCollection GetAttributes()
        {
            return TypeDescriptor.GetAttributes(_type);
        }

        public override PropertyDescriptorCollection GetProperties()
        {
            return _properties;
        }

        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            return _properties;
        }

        /// <summary>
        /// Because the grid receives the descriptor as the component, AugmentedProperty ignores its
        /// component argument and works on _owner.Component.
        /// </summary>
        public override object GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }

        /// <summary>
        /// A property of the descriptor: either one of the type's properties (value on the component)
        /// or an added one (value kept by the descriptor). Editors can be replaced per editor base type.
        /// </summary>
        public class AugmentedProperty : PropertyDescriptor
        {
            private readonly AugmentedTypeDescriptor _owner;
            private readonly PropertyDescriptor _original;
            private readonly Type _propertyType;
            /// <summary>
            /// Per-base-type editor overrides set with SetEditor, checked before the
            /// attribute-based lookup in GetEditor.
            /// </summary>
            private readonly Dictionary<Type, object> _editors = new Dictionary<Type, object>();

            internal AugmentedProperty(AugmentedTypeDescriptor owner, PropertyDescriptor original)
                : base(original)
            {
                _owner = owner;
                _original = original;
                _propertyType = original.PropertyType;
            }

            internal AugmentedProperty(AugmentedTypeDescriptor owner, string name, Type propertyType, Attribute[] attributes)
                : base(name, attributes)
            {
                _owner = owner;
                _propertyType = propertyType;
            }

            public void SetEditor(Type editorBaseType, object editor)
            {
                _editors[editorBaseType] = editor;
            }

            public override object GetEditor(Type editorBaseType)
            {
                object editor;
                if (_editors.TryGetValue(editorBaseType, out editor))
                {
                    return editor;
                }
                return base.GetEditor(editorBaseType);
            }

            public override Type ComponentType
            {
                get { return typeof(AugmentedTypeDescriptor); }
            }

            public override bool IsReadOnly
            {
                // Added properties are always writable; wrapped ones follow the original's
                // read-only state.
                get { return _original != null && _original.IsReadOnly; }
            }

            public override Type PropertyType
            {
                get { return _propertyType; }
            }

            public override bool CanResetValue(object component)
            {
                // Together with the empty ResetValue, this turns off Reset in the grid for every
                // property.
                return false;
            }

            public override object GetValue(object component)
            {
                if (_original != null)
                {
                    // On an unbound descriptor a wrapped property reads as null, without calling
                    // the original.
                    return _owner.Component != null ? _original.GetValue(_owner.Component) : null;
                }

                object value;
                // A name missing from _values leaves value at null, so that is what gets returned.
                _owner._values.TryGetValue(Name, out value);
                return value;
            }

            public override void ResetValue(object component)
            {
            }

            public override void SetValue(object component, object value)
            {
                if (_original != null)
                {
                    // Writes straight to the bound component through the original descriptor.
                    _original.SetValue(_owner.Component, value);
                }
                else
                {
                    _owner._values[Name] = value;
                }
                // Raised for both kinds of property, after the write.
                _owner.OnPropertyChanged(Name);
            }

            public override bool ShouldSerializeValue(object component)
            {
                // Always false, so the grid never shows a value as changed from its default.
                return false;
            }
        }
    }
}
