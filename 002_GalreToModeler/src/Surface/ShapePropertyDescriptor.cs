/*
 * Exposes a value kept on a Shape as a property-grid property of type T. The grid reads and writes
 * it through the shape's custom property store, keyed by the descriptor's Name. The component the
 * grid passes in is used only to raise the value-changed notification. The default value given at
 * construction is handed to the shape as the read fallback, and it also drives reset and
 * serialization: a value equal to the default is neither resettable nor serialized.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;

namespace GalreTo.Modeler.Surface
{
    /// <summary>
    /// A property-grid property of a model node that is really a custom property of the shape
    /// showing it (its background, its border...): read and written through the shape, saved
    /// with the surface.
    /// </summary>
    public class ShapePropertyDescriptor<T> : PropertyDescriptor
    {
        private readonly Shape _shape;
        private readonly Type _componentType;
        private readonly T _defaultValue;

        public ShapePropertyDescriptor(Shape shape, string name, Type componentType, T defaultValue, string displayName, string description, string category)
            : this(shape, name, componentType, defaultValue, displayName, description, category, null)
        {
        }

        public ShapePropertyDescriptor(Shape shape, string name, Type componentType, T defaultValue, string displayName, string description, string category, Type editorType)
            : base(name, CreateAttributes(displayName, description, category, editorType))
        {
            if (shape == null)
                throw new ArgumentNullException("shape");

            _shape = shape;
            _componentType = componentType;
            _defaultValue = defaultValue;
        }

        /// <summary>
        /// A null argument adds no attribute, so a descriptor given only a name carries an empty
        /// attribute array. The editor is registered under UITypeEditor, the base type the property
        /// grid asks for.
        /// </summary>
        private static Attribute[] CreateAttributes(string displayName, string description, string category, Type editorType)
        {
            List<Attribute> attributes = new List<Attribute>();
            if (displayName != null)
            {
                attributes.Add(new DisplayNameAttribute(displayName));
            }
            if (description != null)
            {
                attributes.Add(new DescriptionAttribute(description));
            }
            if (category != null)
            {
                attributes.Add(new CategoryAttribute(category));
            }
            if (editorType != null)
            {
                attributes.Add(new EditorAttribute(editorType, typeof(UITypeEditor)));
            }
            return attributes.ToArray();
        }

        public override Type ComponentType
        {
            get { return _componentType; }
        }

        public override bool IsReadOnly
        {
            get { return false; }
        }

        public override Type PropertyType
        {
            get { return typeof(T); }
        }

        public override bool CanResetValue(object component)
        {
            return ShouldSerializeValue(component);
        }

        public override object GetValue(object component)
        {
            // The component argument plays no part here: the value lives on _shape under Name,
            // with _defaultValue passed along as the fallback.
            return _shape.GetCustomPropertyValue(Name, _defaultValue);
        }

        public override void SetValue(object component, object value)
        {
            _shape.SetCustomPropertyValue(Name, value);
            // Raised after the store, so ValueChanged handlers already see the new value.
            OnValueChanged(component, EventArgs.Empty);
        }

        public override void ResetValue(object component)
        {
            // Goes through SetValue, so a reset stores the default explicitly and also raises
            // ValueChanged.
            SetValue(component, _defaultValue);
        }

        public override bool ShouldSerializeValue(object component)
        {
            // object.Equals copes with null on either side and compares boxed value types by
            // value. For example, an int default of 0 with 0 stored gives false, so nothing is
            // serialized and CanResetValue is false too.
            return !Equals(GetValue(component), _defaultValue);
        }
    }
}
