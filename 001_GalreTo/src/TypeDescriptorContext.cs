/*
 * Provides a minimal ITypeDescriptorContext that carries only an instance and an optional property
 * descriptor. Every other member throws NotSupportedException, so it only suits code that reads
 * Instance and PropertyDescriptor. With the one-argument constructor PropertyDescriptor is null,
 * and ModelPropertyAttribute.GetPropertyFromContext then returns null.
 */
using System;
using System.ComponentModel;

internal class TypeDescriptorContext : ITypeDescriptorContext
{
    #region Constructors

    /// <summary>Initializes a new instance of the TypeDescriptorContext class.</summary>
    public TypeDescriptorContext(object instance)
        : this(instance, null)
    {
    }

    /// <summary>Initializes a new instance of the TypeDescriptorContext class.</summary>
    public TypeDescriptorContext(object instance, PropertyDescriptor propertyDescriptor)
    {
        Instance = instance;
        PropertyDescriptor = propertyDescriptor;
    }

    #endregion

    #region Properties

    /// <summary>
    /// No container is kept, so reading this always throws.
    /// </summary>
    public IContainer Container
    {
        get { throw new NotSupportedException(); }
    }

    public object Instance
    {
        get { return instance; }
        private set { instance = value; }
    }

    /// <summary>
    /// Change notifications are not supported, and both methods throw instead of reporting or
    /// vetoing a change.
    /// </summary>
    public void OnComponentChanged()
    {
        throw new NotSupportedException();
    }

    public bool OnComponentChanging()
    {
        throw new NotSupportedException();
    }

    public PropertyDescriptor PropertyDescriptor
    {
        get { return propertyDescriptor; }
        private set { propertyDescriptor = value; }
    }

    /// <summary>
    /// No services are offered, so this throws instead of returning null as callers of GetService
    /// often expect.
    /// </summary>
    public object GetService(Type serviceType)
    {
        throw new NotSupportedException();
    }
    #endregion

    #region Fields

    private object instance;

    private PropertyDescriptor propertyDescriptor;

    #endregion
}
