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
    /// Represents an UI editor to let user browse file from a Visual Studio project.
    /// </summary>
    public class ProjectBrowserEditor : ProjectFolderBrowserEditor
    {
        /// <summary>
        /// Gets the dialog editor options.
        /// </summary>
        protected override FolderNameEditorOptions Options
        {
            // Adds ShowFiles and clears ShowProjectNameOnly from whatever the base options hold.
            get { return ((base.Options | FolderNameEditorOptions.ShowFiles) & ~FolderNameEditorOptions.ShowProjectNameOnly); }
        }
    }
}
