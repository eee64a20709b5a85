using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using GalreTo.Model.Design;
using GalreTo.Modeler.Package.Utilities;
using static GalreTo.Model.Design.FolderNameEditor;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell.Interop;
using GalreTo.Producers.CodeDom;

namespace GalreTo.Modeler.Package.Design
{
    /// <summary>
    /// Represents an UI editor to let user select a directory from a Visual Studio project.
    /// </summary>
    public class ProjectFolderBrowserEditor : UITypeEditor
    {
        private IWindowsFormsEditorService _editorService;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectFolderBrowserEditor"/> class.
        /// </summary>
        public ProjectFolderBrowserEditor()
        {
            Options = FolderNameEditorOptions.Default;
        }

        /// <summary>
        /// Gets or sets the dialog editor options.
        /// </summary>
        /// <remarks>This value is <see cref="CodeFluent.Model.Design.FolderNameEditorOptions.Default"/> by default.</remarks>
        protected virtual FolderNameEditorOptions Options
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the editor style used by the <see cref="EditValue(ITypeDescriptorContext, IServiceProvider, Object)"/> method. 
        /// </summary>
        /// <param name="context">An <see cref="ITypeDescriptorContext"/> that can be used to gain additional context information.</param>
        /// <returns>A <see cref="UITypeEditorEditStyle"/> value that indicates the style of editor used by the <see cref="EditValue(ITypeDescriptorContext, IServiceProvider, Object)"/> method. 
        /// If the <see cref="UITypeEditor"/> does not support this method, then <see cref="GetEditStyle(ITypeDescriptorContext)"/> will return <see cref="UITypeEditorEditStyle.None"/>.</returns>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        /// <summary>
        /// Edits the specified object's value using the editor style indicated by the <see cref="GetEditStyle(ITypeDescriptorContext)"/> method. 
        /// </summary>
        /// <param name="context">An <see cref="ITypeDescriptorContext"/> that can be used to gain additional context information.</param>
        /// <param name="provider">A service provider object through which editing services can be obtained.</param>
        /// <param name="value">An instance of the value being edited.</param>
        /// <returns>The new value of the object. If the value of the object has not changed, this should return the same object it was passed.</returns>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            if (provider == null)
            {
                // Without a service provider there is no way to show a modal dialog, so the base
                // behaviour is used.
                return base.EditValue(context, provider, value);
            }

            _editorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
            if (_editorService == null)
            {
                return base.EditValue(context, provider, value);
            }

            try
            {
                IVsSolution solution = (IVsSolution)Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(IVsSolution));
                ProjectFolderBrowserForm dialog = new ProjectFolderBrowserForm(solution, Options);
                // Format turns a null value into an empty path instead of throwing.
                dialog.SelectedPath = string.Format("{0}", value);
                DialogResult dlgResult = _editorService.ShowDialog(dialog);
                if (dlgResult == DialogResult.OK)
                {
                    // The language chosen in the dialog is copied to the producer only when the
                    // edited object resolves to such a producer.
                    CodeDomBaseProducer producer = TypeNameEditor.GetObject<CodeDomBaseProducer>(context);
                    if (producer != null)
                    {
                        producer.EditorLanguageCode = dialog.Language;
                    }

                    return dialog.SelectedPath;
                }

                // On cancel the base result is returned in place of the edited value.
                return base.EditValue(context, provider, value);
            }
            catch (Exception e)
            {
                // Errors are reported and the edit falls back to the base, so a failure never
                // breaks the property grid.
                GalreTo.Runtime.Diagnostics.ExceptionHandler.Current.Report(e);
                return base.EditValue(context, provider, value);
            }
        }
    }
}
