using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using GalreTo.Model.Common;


namespace GalreTo.Model.Design
{
    /// <summary>
    /// Provides a base type name editor for base type.
    /// </summary>
    public class BaseTypeNameEditor : TypeNameEditor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BaseTypeNameEditor"/> class.
        /// </summary>
        public BaseTypeNameEditor() { }

        /// <summary>
        /// Creates a new control associated with this type name editor.
        /// </summary>
        /// <param name="project">Project associated with the current context.</param>
        /// <param name="obj">Object to update.</param>
        /// <param name="context">The context of the editing control.</param>
        /// <param name="provider">IServiceProvider object.</param>
        /// <param name="value">Current name of type.</param>
        /// <returns>New instance of a control.</returns>
        protected override TypeNameControl CreateControl(Project project, IPartTypedObject obj, ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Only derivable types are offered, since the chosen type becomes a base type.
            TypeNameControlOptions options = TypeNameControlOptions.DerivableTypesOnly;

            // When the edited property is itself an Entity, the picker is narrowed further to
            // derivable entities.
            if (context != null && context.PropertyDescriptor != null && context.PropertyDescriptor.PropertyType == typeof(Entity))
            {
                options |= TypeNameControlOptions.DerivableEntitiesOnly;
            }

            // A null context gives the control no instance to edit.
            return new TypeNameControl(project, context != null ? context.Instance : null, options);
        }
    }
}
