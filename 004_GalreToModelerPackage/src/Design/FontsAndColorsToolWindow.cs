using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell;
using System.Windows.Forms;
using GalreTo.Modeler.Design;

namespace GalreTo.Modeler.Package.Design
{
    /// <summary>
    /// Represents the tool window that contains the <see cref="FontsAndColorsControl"/>.
    /// </summary>
    [Guid("00000005-0021-0000-0000-000000c0def1")]
    public class FontsAndColorsToolWindow : ToolWindowPane
    {
        private readonly Panel _panel;

        /// <summary>
        /// Initializes a new instance of the <see cref="FontsAndColorsToolWindow"/> class.
        /// </summary>
        public FontsAndColorsToolWindow()
            : base(null)
        {
            Caption = "Surface Renderering";
            BitmapResourceID = 301;
            BitmapIndex = 0;
            // The control sits inside a panel with 5 pixels of padding on every side. The panel,
            // not the control, is what the shell hosts through Window.
            _panel = new Panel();

            _panel.Padding = new Padding(5);

            FontsAndColorsControl = new FontsAndColorsControl();
            FontsAndColorsControl.Dock = DockStyle.Fill;
            _panel.Controls.Add(FontsAndColorsControl);
        }

        /// <summary>
        /// Gets the fonts and colors control.
        /// </summary>
        /// <value>The fonts and colors control.</value>
        public FontsAndColorsControl FontsAndColorsControl
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the root form of this window.
        /// </summary>
        /// <value>This property always returns the panel that hosts the fonts and colors control.</value>
        public override IWin32Window Window
        {
            get
            {
                // Always the same panel, built once in the constructor.
                return _panel;
            }
        }
    }
}
