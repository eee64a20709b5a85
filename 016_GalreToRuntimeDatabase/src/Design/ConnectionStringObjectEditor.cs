/*
 * Runs the modal editing session for a connection-string property. It resolves a default namespace
 * from the edited instance and builds a ConnectionStringObject through the abstract factory. It
 * then shows that object in a ConnectionStringObjectForm through the designer's editor service and
 * returns the unmasked string on OK. Subclasses supply the factory and may replace the form.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Runtime.Utilities;
using System.Windows.Forms;

namespace GalreTo.Runtime.Database.Design
{
    public abstract class ConnectionStringObjectEditor : UITypeEditor
    {
        protected abstract ConnectionStringObject CreateConnectionStringObject(ITypeDescriptorContext context, IServiceProvider provider, object value);

        protected IWindowsFormsEditorService EditorService { get; private set; }

        protected virtual ConnectionStringObjectForm CreateForm()
        {
            return new ConnectionStringObjectForm();
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        /// <summary>
        /// Kept on the editor between calls and overwritten only when a context is found, so a
        /// later edit without one still sees the earlier value.
        /// </summary>
        protected string DefaultNamespace
        {
            get;
            private set;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            try
            {
                if (provider == null)
                {
                    return base.EditValue(context, provider, value);
                }

                // The edited instance may implement the context itself, or may be a wrapper whose
                // Component does.
                IConnectionStringContext connectionStringContext = context.Instance as IConnectionStringContext;

                if (connectionStringContext == null)
                {
                    IComponentWrapper designerContext = context.Instance as IComponentWrapper;

                    if (designerContext != null)
                    {
                        connectionStringContext = designerContext.Component as IConnectionStringContext;
                    }
                }

                if (connectionStringContext != null)
                {
                    // Set before CreateConnectionStringObject runs, so factory overrides can read
                    // it.
                    DefaultNamespace = connectionStringContext.DefaultNamespace;
                }

                ConnectionStringObject instance = CreateConnectionStringObject(context, provider, value);

                EditorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));

                if (EditorService == null)
                {
                    return base.EditValue(context, provider, value);
                }

                ConnectionStringObjectForm f = CreateForm();

                if (f == null)
                {
                    return base.EditValue(context, provider, value);
                }

                f.Context = context;
                f.Provider = provider;
                f.Value = instance;

                // OK returns the string with the real password, because the masked form would
                // store the placeholder as the password; Cancel returns the original value
                // unchanged.
                if (EditorService.ShowDialog(f) == DialogResult.OK)
                {
                    return instance.ToString(true);
                }

                return value;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                return base.EditValue(context, provider, value);
            }
        }
    }
}
