/*
 * Property-grid editor that edits a value in a modal form implementing IEditorForm. EditValue gets
 * the form from the overridable CreateForm, which by default reads the property's
 * FormEditorAttribute. It gives the form the context, provider and value, calls Initialize, shows
 * the form through the editor service, and returns the form's Value only on OK. Subclasses can
 * turn on saving and restoring of window layout through SupportsLayoutAutoSave and
 * LayoutAutoSaveKey.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms.Design;
using System.Drawing.Design;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model.Design
{
    /// <summary>
    /// Represents a form editor.
    /// </summary>
    public class FormEditor : UITypeEditor
    {
        /// <summary>
        /// These hold the value passed to the latest EditValue call and, after an OK, the form's
        /// result. Both stay on the editor instance between calls.
        /// </summary>
        private object _initialValue;
        private object _finalValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="FormEditor"/> class.
        /// </summary>
        public FormEditor()
        {
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        protected virtual GalreTo.Runtime.Design.IEditorForm CreateForm(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            return FormEditorAttribute.CreateForm(context, provider, value);
        }

        protected virtual bool SupportsLayoutAutoSave
        {
            get { return false; }
        }

        protected virtual string LayoutAutoSaveKey
        {
            get { return null; }
        }

        protected virtual object InitialValue
        {
            get { return _initialValue; }
            set { _initialValue = value; }
        }

        protected virtual object FinalValue
        {
            get { return _finalValue; }
            set { _finalValue = value; }
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            InitialValue = value;

            if (provider == null)
            {
                return base.EditValue(context, provider, InitialValue);
            }

            try
            {
                IWindowsFormsEditorService svc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
                if (svc == null)
                {
                    return base.EditValue(context, provider, InitialValue);
                }

                GalreTo.Runtime.Design.IEditorForm form = CreateForm(context, provider, value);
                if (form == null)
                {
                    return base.EditValue(context, provider, InitialValue);
                }

                System.Windows.Forms.Form realForm = form as System.Windows.Forms.Form;

                if (SupportsLayoutAutoSave && realForm != null)
                {
                    // Layout is restored before Initialize and the dialog, and saved after the
                    // dialog closes whatever the result. This happens only for subclasses that
                    // enable it, and only when the form is a real Form.
                    LayoutOptions.Current.LoadForm(realForm, LayoutAutoSaveKey);
                }

                // Context, Provider and Value are all set before Initialize, so the form can build
                // its contents from them.
                form.Context = context;
                form.Provider = provider;
                form.Value = InitialValue;
                form.Initialize();

                // The form must derive from Form; otherwise this cast throws, and the catch
                // reports it and returns the old value.
                System.Windows.Forms.DialogResult result = svc.ShowDialog((System.Windows.Forms.Form)form);
                if (SupportsLayoutAutoSave && realForm != null)
                {
                    LayoutOptions.Current.SaveForm(realForm, LayoutAutoSaveKey);
                }

                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    FinalValue = form.Value;
                    return FinalValue;
                }

                // Cancel, or any result other than OK, keeps the original value.
                return base.EditValue(context, provider, InitialValue);
            }
            catch (Exception ex)
            {
                GalreTo.Runtime.Diagnostics.ExceptionHandler.Current.Report(ex);
                return base.EditValue(context, provider, value);
            }
        }
    }

    /// <summary>
    /// Represents a form editor.
    /// </summary>
    public class FormEditor<TForm> : FormEditor where TForm : System.Windows.Forms.Form, GalreTo.Runtime.Design.IEditorForm, new()
    {
        public FormEditor()
            : base()
        {
        }

        /// <summary>
        /// Creates a fresh TForm each time, so the property's FormEditorAttribute is not consulted.
        /// </summary>
        protected override GalreTo.Runtime.Design.IEditorForm CreateForm(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            return new TForm();
        }
    }
}
