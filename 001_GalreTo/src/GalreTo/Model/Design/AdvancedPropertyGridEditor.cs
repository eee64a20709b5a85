namespace GalreTo.Model.Design
{
    using GalreTo.Runtime.Design;
    using GalreTo.Runtime.Diagnostics;

    using System;
    using System.ComponentModel;
    using System.Drawing.Design;
    using System.Windows.Forms;
    using System.Windows.Forms.Design;

    /// <summary>
    /// A modal editor based on the AdvancedPropertyGrid.
    /// </summary>
    public class AdvancedPropertyGridEditor : UITypeEditor
    {
        private IWindowsFormsEditorService _editorService;

        /// <summary>
        /// Initializes a new instance of the <see cref="AdvancedPropertyGridEditor"/> class.
        /// </summary>
        public AdvancedPropertyGridEditor()
        {
        }

        /// <summary>
        /// Gets the paint style.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns>A <see cref="UITypeEditorEditStyle"/>.</returns>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        /// <summary>
        /// Gets or sets the editor service.
        /// </summary>
        /// <value>The editor service.</value>
        protected IWindowsFormsEditorService EditorService
        {
            get { return _editorService; }
            private set { _editorService = value; }
        }

        /// <summary>
        /// Creates the form.
        /// </summary>
        /// <param name="project">The context project.</param>
        /// <param name="value">The value.</param>
        /// <returns>The editor form.</returns>
        public static AdvancedPropertyGridEditorForm CreateForm(Project project, object value)
        {
            AdvancedPropertyGridEditorForm form = new AdvancedPropertyGridEditorForm(value);
            // Context and provider are cleared because this static path has no editing session to
            // pass on.
            form.Context = null;
            form.Provider = null;

            if (project != null)
            {
                // A project-level IEditorForm service can replace the value before it reaches the
                // form.
                IEditorForm editorForm = project.GetService(typeof(IEditorForm)) as IEditorForm;
                if (editorForm != null)
                {
                    editorForm.Context = null;
                    editorForm.Provider = null;
                    editorForm.Value = value;

                    value = editorForm.Value;
                }
            }

            form.Value = value;

            return form;
        }

        /// <summary>
        /// Creates the form.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The editor form.</returns>
        protected virtual AdvancedPropertyGridEditorForm CreateForm(object value)
        {
            return new AdvancedPropertyGridEditorForm(value);
        }

        /// <summary>
        /// Edits the specified property value using the IUITypeEditor editor that is associated with this value's data type.
        /// </summary>
        /// <param name="context">A <see cref="ITypeDescriptorContext"/> that can be used to gain additional context information.</param>
        /// <param name="provider">A service provider object through which editing services can be obtained.</param>
        /// <param name="value">The object to edit with the editor.</param>
        /// <returns>The new value.</returns>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            try
            {
                if (provider == null)
                {
                    // Without a provider or editor service no dialog can be shown, so the base
                    // behaviour returns the value unchanged.
                    return base.EditValue(context, provider, value);
                }

                EditorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
                if (EditorService == null)
                {
                    return base.EditValue(context, provider, value);
                }

                string caption = null;
                if (context != null && context.PropertyDescriptor != null)
                {
                    caption = context.PropertyDescriptor.DisplayName;
                    // An empty display name falls back to the property name as the caption.
                    if (string.IsNullOrEmpty(caption))
                    {
                        caption = context.PropertyDescriptor.Name;
                    }
                }

                Project project = TypeNameEditor.GetProject(context);
                AdvancedPropertyGridEditorForm form = CreateForm(value);
                if (form == null)
                {
                    return base.EditValue(context, provider, value);
                }

                form.Context = context;
                form.Provider = provider;

                if (project != null)
                {
                    // The project's IEditorForm is given the live context and provider and can
                    // replace the value shown in the form.
                    IEditorForm editorForm = project.GetService(typeof(IEditorForm)) as IEditorForm;
                    if (editorForm != null)
                    {
                        editorForm.Context = context;
                        editorForm.Provider = provider;
                        editorForm.Value = value;

                        value = editorForm.Value;
                    }
                }

                form.Value = value;

                if (caption != null)
                {
                    form.Text = caption;
                }

                EditorService.ShowDialog(form);

                // The value given to the form is returned, so whatever the dialog does is kept
                // only through changes to that object itself.
                return value;
            }
            catch (Exception exception)
            {
                ExceptionHandler.Current.Report(exception);
                // After reporting an error, the base editor is used so the edit still returns a
                // value.
                return base.EditValue(context, provider, value);
            }
        }
    }
}
