namespace GalreTo.Model.Common.Design
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing.Design;
	using System.Linq;
	using GalreTo.Model.Common.Naming;
	using GalreTo.Runtime;
	using GalreTo.Runtime.Design;
	using GalreTo.Runtime.Utilities;

	/// <summary>
	/// Represents a type descriptor.
	/// </summary>
	public class ModelFilteredTypeDescriptor : ICustomTypeDescriptor, IComponentWrapper
	{
		private Type _type;
		private AttributeCollection _attributes;
		private TypeConverter _typeConverter;
		private Dictionary<Type, object> _editors;
		private EventDescriptor _defaultEvent;
		private PropertyDescriptor _defaultProperty;
		private EventDescriptorCollection _events;
		private PropertyDescriptorCollection _properties;
		private PropertyDescriptorCollection _originalProperties;
		private object _component;

		/// <summary>
		/// Initializes a new instance of the <see cref="ModelFilteredTypeDescriptor"/> class.
		/// </summary>
		protected ModelFilteredTypeDescriptor()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ModelFilteredTypeDescriptor"/> class.
		/// </summary>
		/// <param name="type">The type.</param>
		public ModelFilteredTypeDescriptor(Type type)
			: this(type, ModelLevel.Normal)
		{
		}

		/// <summary>
		/// Wraps the specified object.
		/// </summary>
		/// <param name="obj">The object to wrap.</param>
		/// <returns>A wrapped object.</returns>
		public static object Wrap(object obj)
		{
			// Null and already-wrapped objects come back unchanged, so wrapping twice never nests
			// descriptors.
			if (obj == null || obj is ModelFilteredTypeDescriptor)
				return obj;

			// A template is built from the runtime type each time, then bound to the object. The
			// filter uses the default Normal level.
			ModelFilteredTypeDescriptor descriptor = new ModelFilteredTypeDescriptor(obj.GetType());
			return descriptor.FromComponent(obj);
		}

		/// <summary> 
		/// Initializes a new instance of the <see cref="ModelFilteredTypeDescriptor"/> class from supplied <see cref="ModelLevel"/> 
		/// </summary> 
		/// <param name="type">The type.</param> 
		/// <param name="level">The model level.</param> 
		public ModelFilteredTypeDescriptor(Type type, ModelLevel level)
		{
			if (type == null)
				throw new ArgumentNullException("type");

			this._type = type;

			this._typeConverter = TypeDescriptor.GetConverter(type);
			this._defaultEvent = TypeDescriptor.GetDefaultEvent(type);
			this._defaultProperty = TypeDescriptor.GetDefaultProperty(type);
			this._events = TypeDescriptor.GetEvents(type);

			List<PropertyDescriptor> list = new List<PropertyDescriptor>();
			// A virtual call made inside the constructor. An override runs before any derived
			// constructor body, so it must not rely on fields that the derived class sets there.
			this._originalProperties = this.InitializeProperties(TypeDescriptor.GetProperties(type));
			foreach (PropertyDescriptor propertyDescriptor in this._originalProperties)
			{
				if (propertyDescriptor.IsBrowsable)
				{
					ModelLevel propertyLevel = ModelLevelAttribute.GetModelLevel(propertyDescriptor);
					// Normal keeps every browsable property. Any other level keeps a property only
					// when its level includes every flag of the requested level.
					if (level == ModelLevel.Normal || (propertyLevel & level) == level)
						list.Add(propertyDescriptor);
				}
			}

			this._properties = new PropertyDescriptorCollection(list.ToArray());

			this._attributes = TypeDescriptor.GetAttributes(type);

			// Only these three editor kinds are cached. GetEditor returns null for any other
			// editor base type.
			this._editors = new Dictionary<Type, object>();
			object editor = TypeDescriptor.GetEditor(type, typeof(UITypeEditor));
			if (editor != null)
				this._editors.Add(typeof(UITypeEditor), editor);
			editor = TypeDescriptor.GetEditor(type, typeof(ComponentEditor));
			if (editor != null)
				this._editors.Add(typeof(ComponentEditor), editor);
			editor = TypeDescriptor.GetEditor(type, typeof(InstanceCreationEditor));
			if (editor != null)
				this._editors.Add(typeof(InstanceCreationEditor), editor);
		}

		/// <summary> 
		/// Initializes properties 
		/// </summary> 
		/// <param name="originalProperties">The original properties.</param> 
		/// <returns>A <see cref="PropertyDescriptorCollection"/></returns> 
		protected virtual PropertyDescriptorCollection InitializeProperties(PropertyDescriptorCollection originalProperties)
		{
			return originalProperties;
		}

		/// <summary> 
		/// Returns a <see cref="string"/> that represents the current <see cref="ModelFilteredTypeDescriptor"/>. 
		/// </summary> 
		/// <returns>A <see cref="string"/> that represents the current <see cref="ModelFilteredTypeDescriptor"/>.</returns> 
		public override string ToString()
		{
			return base.ToString() + " (" + this._component + ")";
		}

		/// <summary>
		/// Gets the original properties.
		/// </summary>
		/// <value>
		/// The original properties.
		/// </value>
		public virtual PropertyDescriptorCollection OriginalProperties
		{
			get { return this._originalProperties; }
		}

		/// <summary>
		/// Gets the filtered properties.
		/// </summary>
		/// <value>
		/// The filtered properties.
		/// </value>
		public virtual PropertyDescriptorCollection Properties
		{
			get { return this._properties; }
		}

		/// <summary>
		/// When overriden in a derived class, creates a new component descriptor.
		/// </summary>
		/// <returns>A new component descriptor.</returns>
		protected virtual ModelFilteredTypeDescriptor CreateComponentDescriptor()
		{
			return new ModelFilteredTypeDescriptor();
		}

		/// <summary>
		/// Returns a new type descriptor for this <see cref="ModelFilteredTypeDescriptor"/> instance.
		/// </summary>
		/// <returns>
		/// A new type descriptor for this instance.
		/// </returns>
		/// <exception cref="System.ArgumentNullException">If the specified <paramref name="component"/> is null.</exception>
		/// <exception cref="System.ArgumentException">If the specified <paramref name="component"/> is not assignable from <see cref="Type"/>.</exception>
		public virtual ModelFilteredTypeDescriptor FromComponent(object component)
		{
			if (component == null)
				throw new ArgumentNullException("component");

			// The component must be an instance of the described type or a subtype. Otherwise the
			// cached properties would not apply to it.
			if (!this._type.IsAssignableFrom(component.GetType()))
				throw new ArgumentException(null, "component");

			// The returned instance comes out with empty fields, and the lines below fill them. An
			// override must return a fresh instance and not perform this setup itself.
			ModelFilteredTypeDescriptor descriptor = this.CreateComponentDescriptor();

			// Collections, editors and the converter are shared by reference with this template.
			// Every descriptor bound from it sees the same sets, and a change to one reaches all
			// of them.
			descriptor._type = this._type;
			descriptor._component = component;
			descriptor._typeConverter = this._typeConverter;
			descriptor._editors = this._editors;
			descriptor._defaultEvent = this._defaultEvent;
			descriptor._defaultProperty = this._defaultProperty;
			descriptor._attributes = this._attributes;
			descriptor._events = this._events;
			descriptor._properties = this._properties;
			descriptor._originalProperties = this._originalProperties;

			return descriptor;
		}

		/// <summary>
		/// Gets the component.
		/// </summary>
		/// <value>The component.</value>
		public object Component
		{
			get { return this._component; }
		}

		AttributeCollection ICustomTypeDescriptor.GetAttributes()
		{
			return this._attributes;
		}

		string ICustomTypeDescriptor.GetClassName()
		{
			// Order: the component's own ClassName, then the decamelized runtime type name, then
			// the described type's name. Null comes back only when neither is set.
			if (this._component != null)
			{
				IClassNameObject iClassNameObject = this._component as IClassNameObject;
				if (iClassNameObject != null)
					return iClassNameObject.ClassName;

				return ConvertUtilities.Decamelize(this._component.GetType().Name);
			}

			if (this._type != null)
				return ConvertUtilities.Decamelize(this._type.Name);

			return null;
		}

		string ICustomTypeDescriptor.GetComponentName()
		{
			IComponentNameObject iNameOwnerObject = this._component as IComponentNameObject;
			if (iNameOwnerObject != null)
				return iNameOwnerObject.ComponentName;
			// Returns null for a template that has no component.
			return ModelTypeConverter.GetDisplayName(this._component);
		}

		TypeConverter ICustomTypeDescriptor.GetConverter()
		{
			return this._typeConverter;
		}

		EventDescriptor ICustomTypeDescriptor.GetDefaultEvent()
		{
			return this._defaultEvent;
		}

		PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty()
		{
			return this._defaultProperty;
		}

		object ICustomTypeDescriptor.GetEditor(Type editorBaseType)
		{
			object editor;
			if (this._editors.TryGetValue(editorBaseType, out editor))
				return editor;
			return null;
		}

		EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes)
		{
			return this._events;
		}

		EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
		{
			return this._events;
		}

		/// <summary>
		/// Returns the same level-filtered set whatever attribute filter is passed.
		/// </summary>
		PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
		{
			return this._properties;
		}

		PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
		{
			return this._properties;
		}

		/// <summary>
		/// Property values are read from and written to the wrapped object. On a template, this is
		/// null.
		/// </summary>
		object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd)
		{
			return this._component;
		}

		#region IComponentWrapper Members

		object IComponentWrapper.Component
		{
			get { return this._component; }
		}

		#endregion
	}
}
