/*
 * Shows one model Command as a push-button-styled label in a commands bar. A left click focuses
 * it, and gaining focus makes the command the form editor's selected object. Each focus change
 * repaints the control, so the focus rectangle drawn by ImageLabel appears or disappears.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GalreTo.Model.UI;
using GalreTo.Modeler.Utilities;

namespace GalreTo.Modeler.Design
{
    public class FormsEditorCommandControl : ImageLabel
    {
        #region Constructors

        public FormsEditorCommandControl(FormsEditorCommandsControl commandsControl, Command command)
        {
            if (commandsControl == null)
                throw new ArgumentNullException("commandsControl");

            if (command == null)
                throw new ArgumentNullException("command");

            this.Command = command;
            this.CommandsControl = commandsControl;
            Text = command.DisplayName;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Replaces the rounded label border with a themed push button, drawn in its hot state
        /// while the mouse is over the control.
        /// </summary>
        protected override void OnPaintRoundBorder(PaintEventArgs e)
        {
            Rectangle clientRectangle = ClientRectangle;
            ButtonRenderer.DrawButton(e.Graphics, clientRectangle, Hot ? System.Windows.Forms.VisualStyles.PushButtonState.Hot : System.Windows.Forms.VisualStyles.PushButtonState.Normal);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            if (e.Button != MouseButtons.Left)
                return;

            Focus();
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);

            // FormControl reads through CommandsControl, which the constructor requires to be
            // non-null, so this check guards only the editor that CommandsControl returns.
            if (FormControl != null)
            {
                FormControl.SelectedObject = Command;
            }

            Invalidate();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            Invalidate();
        }

        #endregion

        #region Properties

        public Command Command
        {
            get;
            private set;
        }

        public FormsEditorCommandsControl CommandsControl
        {
            get;
            private set;
        }

        public FormsEditorControl FormControl
        {
            get
            {
                return CommandsControl.FormControl;
            }
        }

        #endregion
    }
}
