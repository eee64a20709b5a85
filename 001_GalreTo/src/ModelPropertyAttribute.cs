using System;
using System.ComponentModel;
using GalreTo.Model;
using GalreTo.Runtime.Utilities;

/// <summary>Associates a member with a model <see cref="Property"/>.</summary>
[AttributeUsage(AttributeTargets.All)]
internal class ModelPropertyAttribute : System.Attribute
{
    #region Fields
    private Property modelProperty;
    #endregion

    #region Constructors
    /// <summary>Initializes a new instance of the <see cref="ModelPropertyAttribute"/> class.</summary>
    /// <param name="property">Indicates the value of the <see cref="ModelProperty"/> property.</param>
    public ModelPropertyAttribute(Property property)
        : base()
    {
        ModelProperty = property;
    }
    #endregion

    #region Public Static Properties
    /// <summary>Gets the <see cref="Property"/> associated to a <see cref="PropertyDescriptor"/>.</summary>
    public static Property GetPropertyFromDescriptor(PropertyDescriptor descriptor)
    {
        // This throws if the descriptor has no such attribute, unlike GetPropertyFromContext,
        // which returns null.
        return AssemblyUtilities.GetAttribute<ModelPropertyAttribute>(descriptor).ModelProperty;
    }

    /// <summary>Gets the <see cref="Project"/> associated to the current <see cref="Property"/> of a context.</summary>
    public static Project GetProjectFromContext(ITypeDescriptorContext context)
    {
        Property property = GetPropertyFromContext(context);
        // A context without a linked property yields no project instead of throwing.
        if (property == null)
            return null;

        return property.Project;
    }

    /// <summary>Gets the <see cref="Property"/> of a <see cref="ITypeDescriptorContext"/>.</summary>
    public static Property GetPropertyFromContext(ITypeDescriptorContext context)
    {
        // A null context or a context without a property descriptor returns null rather than
        // throwing.
        if (context == null || context.PropertyDescriptor == null)
            return null;

        ModelPropertyAttribute attribute = AssemblyUtilities.GetAttribute<ModelPropertyAttribute>(context.PropertyDescriptor.Attributes);
        if (attribute == null)
        {
            return null;
        }

        return attribute.ModelProperty;
    }
    #endregion

    #region Properties
    /// <summary>Gets the <see cref="Property"/> associated with this attribute.</summary>
    public Property ModelProperty
    {
        get { return modelProperty; }
        private set { modelProperty = value; }
    }
    #endregion
}
