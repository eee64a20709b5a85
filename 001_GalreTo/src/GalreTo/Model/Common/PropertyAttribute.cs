#region Using Directives

using System;
using System.ComponentModel;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;

using GalreTo.Model;

#endregion

namespace GalreTo.Model.Common
{
    /// <summary>
    /// Associates a <see cref="Property"/> with a member.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    internal class PropertyAttribute : System.Attribute
    {
        private Property _property; 

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyAttribute"/> class.
        /// </summary>
        /// <param name="property">The property.</param>
        public PropertyAttribute(Property property)
        {
            this.Property = property;
        }

        /// <summary>
        /// Gets the Property.
        /// </summary>
        /// <param name="descriptor">The descriptor.</param>
        public static Property GetProperty(PropertyDescriptor descriptor)
        {
            // Throws if the descriptor carries no PropertyAttribute, unlike FindProperty, which
            // returns null.
            return AssemblyUtilities.GetAttribute<PropertyAttribute>((MemberDescriptor)descriptor).Property;
        }

        /// <summary>
        /// Gets the project associated with the context.
        /// </summary>
        /// <param name="context">The context.</param>
        public static Project FindProject(ITypeDescriptorContext context)
        {
            // Returns null when the context, its descriptor or the attribute is missing, so type
            // converters and editors can call it without checks.
            Property property = FindProperty(context);
            if (property == null)
                return null;

            return property.Project;
        }

        /// <summary>
        /// Gets the property associated with the context.
        /// </summary>
        /// <param name="context">The context.</param>
        public static Property FindProperty(ITypeDescriptorContext context)
        {
            if (context == null || context.PropertyDescriptor == null)
                return null;

            // Looks in the descriptor's attribute collection, where designer-added attributes
            // appear.
            PropertyAttribute attribute = AssemblyUtilities.GetAttribute<PropertyAttribute>(context.PropertyDescriptor.Attributes);
            if (attribute == null)
                return null;

            return attribute.Property;
        }

        #region Properties Implementation

        /// <summary>
        /// Gets or sets the property associated.
        /// </summary>
        /// <value>The property.</value>
        public Property Property
        {
            get { return _property; }
            private set { _property = value; }
        }

        #endregion
    }
}
