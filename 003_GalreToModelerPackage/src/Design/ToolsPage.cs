/*
 * Supplies an options dialog page that shows a ToolsControl, created once per page instance and
 * handed to the host as the page window.
 */
using Microsoft.VisualStudio.Shell;
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell.Interop;

namespace GalreTo.Modeler.Package.Design
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("00000005-0017-0000-0000-000000c0def1")]
    public class ToolsPage : DialogPage
    {
        readonly ToolsControl _control;

        /// <summary>
        /// Initializes a new instance of the <see cref="ToolsPage"/> class.
        /// </summary>
        public ToolsPage() : base()
        {
            _control = new ToolsControl();
        }

        /// <summary>
        /// Overriding Window puts the custom control in place of the default property grid.
        /// </summary>
        protected override IWin32Window Window
        {
            get { return _control; }
        }
    }
}
