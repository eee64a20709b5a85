/*
 * Supplies a minimal ITypeDescriptorContext that carries only the object being described and,
 * optionally, a property descriptor, for code that reads context.Instance or
 * context.PropertyDescriptor. Container, both component change notifications and GetService all
 * throw NotSupportedException, so a converter or editor that asks for services or raises change
 * events fails with this context.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms.Design;
using GalreTo.Model;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Utilities;
internal class InstanceTypeDescriptorContext : ITypeDescriptorContext, IServiceProvider {
	private object _instance;
	private PropertyDescriptor _propertyDescriptor;
	/// <summary>
	/// The single-argument form leaves PropertyDescriptor null.
	/// </summary>
	public InstanceTypeDescriptorContext(object instance) : this(instance, ((PropertyDescriptor)(null))) {
	}
	public InstanceTypeDescriptorContext(object instance, PropertyDescriptor propertyDescriptor) {
		Instance = instance;
		PropertyDescriptor = propertyDescriptor;
	}
	public IContainer Container {
		get {
			throw new NotSupportedException();
		}
	}
	public object Instance {
		get {
			return _instance;
		}
		private set {
			_instance = value;
		}
	}
	public void OnComponentChanged() {
		throw new NotSupportedException();
	}
	public bool OnComponentChanging() {
		throw new NotSupportedException();
	}
	public PropertyDescriptor PropertyDescriptor {
		get {
			return _propertyDescriptor;
		}
		private set {
			_propertyDescriptor = value;
		}
	}
	public object GetService(Type serviceType) {
		throw new NotSupportedException();
	}
}
