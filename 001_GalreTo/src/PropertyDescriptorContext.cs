/*
 * A minimal ITypeDescriptorContext that carries an object and an optional PropertyDescriptor and
 * offers no container or services.
 */
using System;
using System.ComponentModel;

internal class PropertyDescriptorContext : ITypeDescriptorContext, IServiceProvider
{
    /// <summary>
    /// Leaves PropertyDescriptor null.
    /// </summary>
    public PropertyDescriptorContext(object instance) : this(instance, (PropertyDescriptor)null) { }
    public PropertyDescriptorContext(object instance, PropertyDescriptor propertyDescriptor)
    {
        this.Instance = instance;
        this.PropertyDescriptor = propertyDescriptor;
    }
    public IContainer Container
    {
        get { return null; }
    }
    private object instance;
    public object Instance
    {
        get { return this.instance; }
        private set { this.instance = value; }
    }

    public void OnComponentChanged()
    {
    }

    /// <summary>
    /// Always returns true, so callers may go ahead with any change, and OnComponentChanged does
    /// nothing.
    /// </summary>
    public bool OnComponentChanging()
    {
        return true;
    }

    private PropertyDescriptor propertyDescriptor;
    public PropertyDescriptor PropertyDescriptor
    {
        get { return this.propertyDescriptor; }
        private set { this.propertyDescriptor = value; }
    }

    /// <summary>
    /// Returns null for every service type.
    /// </summary>
    public object GetService(Type serviceType)
    {
        return null;
    }
}
