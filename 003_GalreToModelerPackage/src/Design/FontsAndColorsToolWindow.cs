/*
 * Tool window pane that shows a FontsAndColorsControl inside a panel with 5-pixel padding. The
 * shell hosts the panel rather than the control, which gives the control a margin. The control is
 * exposed as a property so other code can reach it.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using GalreTo.Model.Design;
using GalreTo.Modeler.Utilities;
using GalreTo.Modeler.Diagnostics;
using GalreTo.Modeler.Design;
using GalreTo.Modeler.Package.Utilities;

namespace GalreTo.Modeler.Package.Design
{
    [Guid("00000005-0021-0000-0000-000000c0def1")]
    public class FontsAndColorsToolWindow : Microsoft.VisualStudio.Shell.ToolWindowPane
    {
        private readonly Panel _panel;

        public FontsAndColorsToolWindow()
            : base(null)
        {
            this.Caption = "Surface Renderering";
            this.BitmapResourceID = 301;
            this.BitmapIndex = 0;

            this._panel = new Panel();
            this._panel.Padding = new Padding(5);

            // Docked to fill the padded panel, so it resizes with the window and keeps the padding
            // around it.
            this.FontsAndColorsControl = new GalreTo.Modeler.Design.FontsAndColorsControl();
            this.FontsAndColorsControl.Dock = DockStyle.Fill;
            this._panel.Controls.Add(this.FontsAndColorsControl);
        }

        /// <summary>
        /// Assigned once in the constructor; the private setter keeps it fixed for the pane's
        /// lifetime.
        /// </summary>
        public FontsAndColorsControl FontsAndColorsControl
        {
            get;
            private set;
        }

        public override IWin32Window Window
        {
            get
            {
                return this._panel;
            }
        }
    }
}
