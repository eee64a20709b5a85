/*
 * Names the IEditorForm type that FormEditor shows for a property, and creates a new instance of
 * that type on each request.
 */
using System;
using System.ComponentModel;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Common;

namespace GalreTo.Model.Design
{
    /// <summary>
    /// Represents a form window editor to provide value.
    /// </summary>
    public class FormEditorAttribute  : System.Attribute
    {
        private string _editorTypeName;

        /// <summary>
        /// Initializes a new instance of the <see cref="FormEditorAttribute"/> class.
        /// </summary>
        /// <param name="editorTypeName">The editor form type name.</param>
        public FormEditorAttribute(string editorTypeName)
        {
            this.EditorTypeName = editorTypeName;
        }

        public static GalreTo.Runtime.Design.IEditorForm CreateForm(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // A missing context, descriptor, attribute or type name yields null, which makes
            // FormEditor fall back to the unchanged value.
            if (context == null || context.PropertyDescriptor == null)
            {
                return null;
            }
            FormEditorAttribute formEditorAttribute = context.PropertyDescriptor.Attributes.GetAttribute<FormEditorAttribute>();
            if (formEditorAttribute == null || string.IsNullOrEmpty(formEditorAttribute.EditorTypeName))
            {
                return null;
            }
            Type type = AssemblyUtilities.GetType(formEditorAttribute.EditorTypeName, true);
            // Activator.CreateInstance needs a public parameterless constructor and throws if the
            // type has none.
            object obj = Activator.CreateInstance(type);
            GalreTo.Runtime.Design.IEditorForm realForm = obj as GalreTo.Runtime.Design.IEditorForm;
            if (realForm == null)
            {
                // A type that loads but does not implement IEditorForm raises an error that names
                // the type, instead of returning null.
                throw new CodeFluentException(string.Format(DesignResources.ELTypeMustBeAWhereT, formEditorAttribute.EditorTypeName));
            }
            return realForm;
        }

        public string EditorTypeName
        {
            get { return _editorTypeName; }
            private set { _editorTypeName = value; }
        }
    }
}
