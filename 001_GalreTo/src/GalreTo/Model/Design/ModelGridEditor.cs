using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using GalreTo.Runtime.Diagnostics;
using System.Windows.Forms;
using GalreTo.Runtime;

namespace GalreTo.Model.Design
{
	/// <summary>
	/// Provides a generic graphical grid editor to add and remove items from an object list.
	/// Available when using <see cref="EditorAttribute"/> on a string that can contain a list of type names.
	/// </summary>
	public class ModelGridEditor : System.Drawing.Design.UITypeEditor
    {
        #region Fields

        private IWindowsFormsEditorService win32Editor;

        #endregion

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="ModelGridEditor"/> class.
		/// </summary>
		public ModelGridEditor()
		{
		}

		#endregion

		#region Methods

		/// <summary>
		/// Gets the edit style.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <returns>The edit style.</returns>
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}

		/// <summary>
		/// Lists of Message items get the specialised form; every other item type gets the generic
		/// grid form.
		/// </summary>
		private static ModelGridEditorForm GetForm(ITypeDescriptorContext context)
		{
            Type type = GalreToPersistence.GetItemType(context.PropertyDescriptor.PropertyType);
            if (type == typeof(Message))
                return new MessageGridEditorForm();
            
            return new ModelGridEditorForm();
		}

		#endregion

		#region Properties
		/// <summary>Gets the editor service.</summary>
		protected IWindowsFormsEditorService EditorService
		{
			get
			{
				return win32Editor;
			}
			private set
			{
				win32Editor = value;
			}
		}
		#endregion
        #region Methods
        /// <summary>
        /// Shows the specified editor.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <param name="obj">The obj.</param>
        /// <param name="propertyName">Name of the property.</param>
        public static DialogResult ShowDialog(IWin32Window owner, object obj, string propertyName)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(SytaRa.License.Handler.GetValue<string>(439, System.Reflection.Assembly.GetExecutingAssembly()));
            }
            if (propertyName == null)
            {
                throw new ArgumentNullException(SytaRa.License.Handler.GetValue<string>(248, System.Reflection.Assembly.GetExecutingAssembly()));
            }
            // A name that is not in the object's property set is rejected here, before any form is
            // built.
            PropertyDescriptor prop = TypeDescriptor.GetProperties(obj)[propertyName];
            if (prop == null)
            {
                throw new ArgumentException(null, SytaRa.License.Handler.GetValue<string>(248, System.Reflection.Assembly.GetExecutingAssembly()));
            }
            // A standalone context is built so the form can run outside a property grid, with no
            // service provider.
            ITypeDescriptorContext context = new TypeDescriptorContext(obj, prop);
            ModelGridEditorForm form = GetForm(context);
            form.Context = context;
            // The current value is handed to the form, which edits it in place; only the dialog
            // result is returned.
            form.Value = prop.GetValue(obj);
            return form.ShowDialog(owner);
        }

        /// <summary>
        /// Edits the value.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="provider">The provider.</param>
        /// <param name="value">The value.</param>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            try
            {
                if (provider == null)
                {
                    // Without a provider or an editor service no dialog can be shown, so the value
                    // is passed through unchanged by the base editor.
                    return base.EditValue(context, provider, value);
                }
                EditorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
                if (EditorService == null)
                {
                    return base.EditValue(context, provider, value);
                }
                // Called before the form is built, presumably to prepare project state for the
                // context; its return value is ignored.
                TypeNameEditor.GetProject(context);
                ModelGridEditorForm form = GetForm(context);
                form.Context = context;
                form.Provider = provider;
                form.Value = value;
                EditorService.ShowDialog(form);
                // The same instance is returned, so edits made by the form must already have
                // changed that object.
                return value;
            }
            catch(Exception ex)
            {
                // Errors are reported instead of thrown, so a failure in the dialog does not break
                // the property grid.
                ExceptionHandler.Current.Report(ex);
                return base.EditValue(context, provider, value);
            }
        }
        #endregion
    }
}
