/*
 * Property-grid editor that lets the user pick a file in an OpenFileDialog and returns the chosen
 * path. By default that path is passed through ProjectBlobTypeConverter.NormalizeBlobPath for the
 * current project. EditValue builds the dialog through the overridable CreateFileDialog, fills in
 * the current name with ConvertFrom and maps the result back with ConvertTo, so subclasses can
 * change the dialog or the stored value type. When no dialog can be shown, the user cancels or an
 * exception occurs, the original value is returned.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Windows.Forms.Design;
using System.Drawing.Design;
using System.IO;
using System.ComponentModel.Design;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Diagnostics;

namespace GalreTo.Model.Design
{
    public class FilePathEditor : UITypeEditor
    {
        private IWindowsFormsEditorService _editorService;
        private bool _returnsPortablePath;
        private string _defaultExt;
        private string _filter;
        private bool _checkFileExists;

        /// <summary>
        /// Defaults: every file type, the chosen file must exist, and paths are normalized.
        /// DefaultExt stays null, so no extension is appended.
        /// </summary>
        public FilePathEditor()
        {
            Filter = "All Files (*.*)|*.*";
            CheckFileExists = true;

            ReturnsPortablePath = true;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the selected path is normalized relative to the project.
        /// </summary>
        /// <value>true if the selected path is normalized relative to the project; otherwise, false.</value>
        public virtual bool ReturnsPortablePath
        {
            get { return _returnsPortablePath; }
            set { _returnsPortablePath = value; }
        }

        public virtual string DefaultExt
        {
            get { return _defaultExt; }
            set { _defaultExt = value; }
        }

        public virtual string Filter
        {
            get { return _filter; }
            set { _filter = value; }
        }

        public virtual bool CheckFileExists
        {
            get { return _checkFileExists; }
            set { _checkFileExists = value; }
        }

        protected virtual OpenFileDialog CreateFileDialog(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = this.Filter;
            dlg.Multiselect = false;
            dlg.CheckFileExists = this.CheckFileExists;
            dlg.AutoUpgradeEnabled = true;
            dlg.CheckPathExists = true;
            if (!string.IsNullOrEmpty(this.DefaultExt))
            {
                dlg.DefaultExt = this.DefaultExt;
                dlg.AddExtension = true;
            }
            // add custom places
            Project project = TypeNameEditor.GetProject(context);
            if (project != null)
            {
                // The project's package directory, and its blobs subfolder when that folder
                // exists, become shortcuts in the dialog's side pane.
                dlg.CustomPlaces.Add(project.Package.DirectoryPath);
                string projectDirectory = Path.Combine(project.Package.DirectoryPath, DesignConstants.BlobsFolderName);
                if (IOUtilities.DirectoryExists(projectDirectory))
                {
                    dlg.CustomPlaces.Add(projectDirectory);
                }
            }
            string oldValue = (value != null) ? value.ToString() : null;
            if (oldValue != null)
            {
                // The dialog opens in the folder of the current value. A rooted value uses its own
                // folder; a relative one is resolved against the package directory, so
                // Blobs\logo.png under C:\Proj opens C:\Proj\Blobs. A relative value with no
                // project leaves the dialog's default folder.
                if (Path.IsPathRooted(oldValue))
                {
                    dlg.InitialDirectory = Path.GetDirectoryName(oldValue);
                }
                else if (project != null)
                {
                    dlg.InitialDirectory = Path.GetDirectoryName(Path.Combine(project.Package.DirectoryPath, oldValue));
                }
            }
            return dlg;
        }

        /// <summary>
        /// Gets the edit style.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns></returns>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        protected virtual string ConvertFrom(object value)
        {
            return value as string;
        }

        protected virtual object ConvertTo(string path)
        {
            return path;
        }

        /// <summary>
        /// Edits the value.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="provider">The provider.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            try
            {
                _editorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));

                if (_editorService == null)
                {
                    // Without a Windows Forms editor service, UITypeEditor.EditValue hands back
                    // the value unchanged.
                    return base.EditValue(context, provider, value);
                }

                OpenFileDialog dlg = CreateFileDialog(context, provider, value);
                if (dlg == null)
                {
                    return base.EditValue(context, provider, value);
                }
                string s = ConvertFrom(value);
                // ConvertFrom yields null for any value that is not a string, which leaves the
                // file name box empty.
                dlg.FileName = s;
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    object newValue = ConvertTo(dlg.FileName);
                    s = newValue as string;
                    // Only string results are normalized. An override of ConvertTo that returns
                    // another type has its value returned as is.
                    if (s != null && this.ReturnsPortablePath)
                    {
                        return ProjectBlobTypeConverter.NormalizeBlobPath(TypeNameEditor.GetProject(context), s);
                    }
                    return newValue;
                }
                return base.EditValue(context, provider, value);
            }
            catch (Exception ex)
            {
                // Any failure, whether from the service lookup, the dialog or the converters, is
                // reported and the property keeps its old value.
                ExceptionHandler.Current.Report(ex);
                return base.EditValue(context, provider, value);
            }
        }
    }
}
