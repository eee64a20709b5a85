using System;
using System.ComponentModel;
using System.Windows.Forms;
using static GalreTo.Model.Design.FolderNameEditor;
using GalreTo.Runtime;
using Microsoft.VisualStudio.Shell.Interop;
using GalreTo.Modeler.Package.Utilities;
using GalreTo.Model.Design;

namespace GalreTo.Modeler.Package.Design
{
    /// <summary>
    /// Represents a dialog editor implementing the <see cref="IFolderBrowserDialog"/> interface to let the user select a project folder.
    /// </summary>
    public class ProjectFolderBrowserDialog : FolderBrowserDialogBase, IFolderBrowserDialogOwner
    {
        private readonly IVsSolution _solution;
        private CfxProjectNode _projectNode;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectFolderBrowserDialog"/> class.
        /// </summary>
        /// <param name="projectNode">The CodeFluent project node.</param>
        public ProjectFolderBrowserDialog(CfxProjectNode projectNode)
        {
            _projectNode = projectNode;
            _solution = (IVsSolution)Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(IVsSolution));
        }

        /// <summary>
        /// Gets or sets the dialog editor options.
        /// </summary>
        public FolderNameEditorOptions Options
        {
            get;
            set;
        }

        /// <summary>
        /// Runs a common dialog box with a default owner.
        /// </summary>
        /// <param name="window"> Any object that implements <see cref="IWin32Window"/> that represents the top-level window that will own the modal dialog box. </param>
        /// <returns>The result of the dialog box.</returns>
        /// <remarks>Holding the Shift key falls back to the base folder browser dialog.</remarks>
        public override DialogResult ShowDialog(IWin32Window window)
        {
            // Holding Shift at open time switches to the plain folder dialog in place of the
            // solution tree.
            if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift)
            {
                return base.ShowDialog(window);
            }

            ProjectFolderBrowserForm dialog = new ProjectFolderBrowserForm(_solution, Options);
            dialog.SelectedPath = SelectedPath;
            DialogResult dlgResult = dialog.ShowDialog(window);
            if (dlgResult == DialogResult.OK)
            {
                // The path changes only on OK, so cancelling keeps the earlier selection.
                SelectedPath = dialog.SelectedPath;
            }
            return dlgResult;
        }

        IFolderBrowserDialog IFolderBrowserDialogOwner.CreateFolderBrowserDialog(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Options are refreshed from the property's attribute each time, and the same instance
            // is reused rather than a new dialog created.
            Options = FolderNameEditorAttribute.GetOptions(context.PropertyDescriptor, FolderNameEditorOptions.Default);
            return this;
        }
    }
}
