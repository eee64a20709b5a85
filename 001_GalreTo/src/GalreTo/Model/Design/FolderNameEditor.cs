/*
 * Property-grid editor that lets the user choose a folder and returns the selected path as the
 * dialog gives it. EditValue picks the dialog implementation in this order: an
 * IFolderBrowserDialogOwner found on the editor service's control or its parents, then one offered
 * as a project service, then the overridable CreateFolderBrowserDialog, then the stock
 * FolderBrowserDialogBase. IFolderBrowserDialog lets owners supply their own dialog with the same
 * members as the Windows Forms FolderBrowserDialog, which FolderBrowserDialogBase wraps.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Windows.Forms.Design;
using System.Drawing.Design;
using GalreTo.Runtime.Diagnostics;

namespace GalreTo.Model.Design
{
    /// <summary>
    /// Represents a windows forms type editor for folder names.
    /// </summary>
    public class FolderNameEditor : UITypeEditor
    {
        public FolderNameEditor()
        {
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

        protected virtual IFolderBrowserDialog CreateFolderBrowserDialog()
        {
            return new FolderBrowserDialogBase();
        }

        /// <summary>
        /// Walks up the Parent chain recursively and returns the nearest control that implements
        /// IFolderBrowserDialogOwner, or null once it passes the top-level control.
        /// </summary>
        private static IFolderBrowserDialogOwner GetOwner(Control control)
        {
            if (control == null)
            {
                return null;
            }
            IFolderBrowserDialogOwner owner = control as IFolderBrowserDialogOwner;
            if (owner != null)
            {
                return owner;
            }
            return GetOwner(control.Parent);
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            try
            {
                // Without a provider or editor service no dialog is shown, and the base editor
                // returns the value unchanged.
                if (provider == null)
                {
                    return base.EditValue(context, provider, value);
                }
                IWindowsFormsEditorService svc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
                if (svc == null)
                {
                    return base.EditValue(context, provider, value);
                }
                Project project = TypeNameEditor.GetProject(context);
                IFolderBrowserDialog folderDialog = null;
                IFolderBrowserDialogOwner owner = GetOwner(svc as Control);
                // An owner found on the control chain wins outright. If it returns null, the
                // project service is not consulted and the class's own factory is used instead.
                if (owner != null)
                {
                    folderDialog = owner.CreateFolderBrowserDialog(context, provider, value);
                }
                else
                {
                    if (project != null)
                    {
                        owner = project.GetService(typeof(IFolderBrowserDialogOwner)) as IFolderBrowserDialogOwner;
                    }
                    if (owner != null)
                    {
                        folderDialog = owner.CreateFolderBrowserDialog(context, provider, value);
                    }
                }
                if (folderDialog == null)
                {
                    folderDialog = CreateFolderBrowserDialog();
                }
                // Covers an override of CreateFolderBrowserDialog that returns null.
                if (folderDialog == null)
                {
                    folderDialog = new FolderBrowserDialogBase();
                }

                folderDialog.ShowNewFolderButton = true;
                // A string value becomes the starting folder. Any other value, including null,
                // starts at the project's package directory when there is one.
                string s = value as string;
                if (s == null && project != null && project.Package != null)
                {
                    s = project.Package.DirectoryPath;
                }
                if (s != null)
                {
                    folderDialog.SelectedPath = s;
                }
                IWin32Window owner2 = svc as IWin32Window;
                // The editor service is passed as the dialog's owner only when it is itself a
                // window; otherwise null is passed.
                if (folderDialog.ShowDialog(owner2) == DialogResult.OK)
                {
                    // Unlike FilePathEditor, the chosen folder is returned without any
                    // project-relative normalization.
                    return folderDialog.SelectedPath;
                }
                return base.EditValue(context, provider, value);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                return base.EditValue(context, provider, value);
            }
        }

        /// <summary>
        /// Abstraction over a folder picker, so IFolderBrowserDialogOwner implementations can
        /// substitute their own dialog. EditValue only sets ShowNewFolderButton and SelectedPath
        /// and then calls ShowDialog.
        /// </summary>
        public interface IFolderBrowserDialog
        {
            event EventHandler HelpRequest;

            bool ShowNewFolderButton
            {
                get;
                set;
            }

            string SelectedPath
            {
                get;
                set;
            }

            string Description
            {
                get;
                set;
            }

            object Tag
            {
                get;
                set;
            }

            Environment.SpecialFolder RootFolder
            {
                get;
                set;
            }

            DialogResult ShowDialog(IWin32Window window);

            void Reset();
        }

        /// <summary>
        /// Found either on a control in the editor service's parent chain or as a project service,
        /// and asked to create the folder dialog for one property edit.
        /// </summary>
        public interface IFolderBrowserDialogOwner
        {
            IFolderBrowserDialog CreateFolderBrowserDialog(ITypeDescriptorContext context, IServiceProvider provider, object value);
        }

        /// <summary>
        /// Default implementation that forwards every member to one FolderBrowserDialog created in
        /// the constructor.
        /// </summary>
        public class FolderBrowserDialogBase : IFolderBrowserDialog
        {
            private readonly FolderBrowserDialog _dialog;

            public FolderBrowserDialogBase()
            {
                _dialog = new FolderBrowserDialog();
                // The inner dialog's HelpRequest is re-raised through OnDialogHelpRequest and then
                // OnHelpRequest, keeping the inner dialog as sender, so subclasses can step in at
                // either point.
                _dialog.HelpRequest += new EventHandler(OnDialogHelpRequest);
            }

            public event EventHandler HelpRequest;

            protected virtual void OnDialogHelpRequest(object sender, EventArgs e)
            {
                OnHelpRequest(sender, e);
            }

            protected virtual void OnHelpRequest(object sender, EventArgs e)
            {
                // Copying the delegate to a local means a handler removed between the null check
                // and the call cannot cause a NullReferenceException.
                EventHandler handler = this.HelpRequest;
                if (handler != null)
                {
                    handler(sender, e);
                }
            }

            public virtual void Reset()
            {
                _dialog.Reset();
            }

            public virtual bool ShowNewFolderButton
            {
                get { return _dialog.ShowNewFolderButton; }
                set { _dialog.ShowNewFolderButton = value; }
            }

            public virtual string SelectedPath
            {
                get { return _dialog.SelectedPath; }
                set { _dialog.SelectedPath = value; }
            }

            public virtual DialogResult ShowDialog(IWin32Window window)
            {
                return _dialog.ShowDialog(window);
            }

            public virtual string Description
            {
                get { return _dialog.Description; }
                set { _dialog.Description = value; }
            }

            public object Tag
            {
                get { return _dialog.Tag; }
                set { _dialog.Tag = value; }
            }

            public virtual Environment.SpecialFolder RootFolder
            {
                get { return _dialog.RootFolder; }
                set { _dialog.RootFolder = value; }
            }
        }
    }
}
