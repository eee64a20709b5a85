/*
 * Wraps a model Instance as a dynamic object whose property descriptors mirror the Instance's
 * values. LoadValues pushes the Instance's values into those descriptors, following nested names
 * and turning key arrays into entity instances. EntityKey reads the key properties back to build a
 * persistence key, and CompareTo orders wrappers by the Instance's SortOrder.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using GalreTo.Model;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime;
using SytaRa.License;
internal class InstanceDynamicObject : DynamicObject, IComparable<InstanceDynamicObject>, IComparable {
	private Instance _instance;
	public InstanceDynamicObject(Instance instance) {
		Instance = instance;
	}
	public Instance Instance {
		get {
			return _instance;
		}
		private set {
			_instance = value;
		}
	}
	/// <summary>
	/// Key values are gathered in descriptor order and passed to BuildEntityKey; with no key
	/// properties the array passed is empty.
	/// </summary>
	public String EntityKey {
		get {
			List<Object> keys = new List<Object>();
			GalreTo.Model.Common.PropertyAttribute attribute;
			foreach (PropertyDescriptor descriptor in Properties) {
				attribute = AssemblyUtilities.GetAttribute<GalreTo.Model.Common.PropertyAttribute>(descriptor);
				if (attribute.Property.IsKey) {
					keys.Add(GetPropertyValue(descriptor.Name, descriptor.PropertyType, null));
				}
			}
			return GalreToPersistence.BuildEntityKey(keys.ToArray());
		}
	}
	public void LoadValues() {
		if ((Instance == null)) {
			return;
		}
		GalreTo.Model.Common.PropertyAttribute attribute;
		InstanceValue value;
		int separatorIndex;
		String prefix;
		InstanceValue parentValue;
		Instance parentInstance;
		Object typedValue;
		Array keys;
		foreach (PropertyDescriptor descriptor in Properties) {
			attribute = AssemblyUtilities.GetAttribute<GalreTo.Model.Common.PropertyAttribute>(descriptor);
			value = null;
			// A name containing the separator character reads from a nested instance: the text
			// before the separator selects the parent value, and the nested lookup uses the
			// attribute's property name. A missing or non-Instance parent leaves the descriptor
			// untouched.
			separatorIndex = descriptor.Name.IndexOf((char)Handler.GetValue<System.Int32>(593, System.Reflection.Assembly.GetExecutingAssembly()));
			if ((separatorIndex >= 0)) {
				prefix = descriptor.Name.Substring(0, separatorIndex);
				parentValue = Instance.Values[prefix];
				if ((parentValue != null)) {
					parentInstance = (parentValue.TypedValue as Instance);
					if ((parentInstance != null)) {
						value = parentInstance.Values[attribute.Property.Name];
					}
				}
			}
			else {
				value = Instance.Values[attribute.Property.Name];
			}
			if ((value != null)) {
				// If TypedValue throws, the raw Value is used instead, so one bad value does not
				// stop the whole load.
				try {
					typedValue = value.TypedValue;
				}
				catch {
					typedValue = value.Value;
				}
				// An array held by an entity-typed property is taken as key values and replaced by
				// the first instance whose Keys match; with no match the array itself is set.
				if (((attribute.Property.ProjectEntity != null) && (typedValue is Array))) {
					keys = ((Array)(typedValue));
					foreach (Instance candidate in attribute.Property.ProjectEntity.Instances) {
						if (ConvertUtilities.IsSame(candidate.Keys, keys)) {
							typedValue = candidate;
							break;
						}
					}
				}
				descriptor.SetValue(this, typedValue);
			}
		}
	}
	int IComparable.CompareTo(Object obj) {
		return CompareTo((obj as InstanceDynamicObject));
	}
	public int CompareTo(InstanceDynamicObject other) {
		if ((other == null)) {
			throw new ArgumentNullException(Handler.GetValue<string>(3014, System.Reflection.Assembly.GetExecutingAssembly()));
		}
		// A wrapper without an Instance sorts before one that has an Instance.
		if ((Instance == null)) {
			return -1;
		}
		if ((other.Instance == null)) {
			return 1;
		}
		return Instance.SortOrder.CompareTo(other.Instance.SortOrder);
	}
}
