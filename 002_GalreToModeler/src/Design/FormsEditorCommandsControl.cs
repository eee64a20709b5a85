/*
 * Holds the command buttons of one ICommandCollectionNode in a right-to-left flow panel, with a
 * context menu for adding and removing commands. ReloadCommands rebuilds the buttons from the
 * node's commands, and the lookup methods map a screen point or a Command back to its button. The
 * menu handlers do not change the model themselves; they forward to FormControl. The opening
 * handler decides from the cursor position whether Remove is available and stores the command it
 * applies to in the item's Tag.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using GalreTo.Model.UI;
using GalreTo.Runtime.Utilities;
using GalreTo.Modeler.Utilities;
using static GalreTo.Modeler.Resources.SR;

namespace GalreTo.Modeler.Design
{
    public class FormsEditorCommandsControl : FlowLayoutPanel
    {
        #region ReverseCommandOrder

        /// <summary>
        /// Sorts by descending SortOrder. Because the panel flows right to left, the first control
        /// added sits rightmost: commands with SortOrder 1, 2 and 3 are added as 3, 2, 1 and read
        /// 1, 2, 3 from left to right.
        /// </summary>
        private class ReverseCommandOrder : IComparer<Command>
        {
            #region IComparer<Command> Members

            int IComparer<Command>.Compare(Command x, Command y)
            {
                return y.SortOrder.CompareTo(x.SortOrder);
            }

            #endregion
        }

        #endregion

        #region Constructors

        public FormsEditorCommandsControl(FormsEditorControl formControl, ICommandCollectionNode commandsNode)
        {
            if (formControl == null)
                throw new ArgumentNullException("formControl");

            if (commandsNode == null)
                throw new ArgumentNullException("commandsNode");

            this.CommandsNode = commandsNode;
            this.FormControl = formControl;

            InitializeComponent();

            ContextMenuStrip = new ContextMenuStrip();
            ContextMenuStrip.Size = new Size(200, 100);
            ContextMenuStrip.Opening += OnContextMenuStripOpening;

            _toolStripMenuItemAddCommand = new ToolStripMenuItem("Add Command", FormsEditorImages.Images[FormsEditor.ImageIndexAddCommand]);
            _toolStripMenuItemAddCommand.Click += OnToolStripMenuItemAddCommand_Click;

            ContextMenuStrip.Items.Add(_toolStripMenuItemAddCommand);

            _toolStripMenuItemRemoveCommand = new ToolStripMenuItem("Remove Command", FormsEditorImages.Images[FormsEditor.ImageIndexRemoveCommand]);
            _toolStripMenuItemRemoveCommand.Click += OnToolStripMenuItemRemoveCommand_Click;

            ContextMenuStrip.Items.Add(_toolStripMenuItemRemoveCommand);

            // This right-to-left flow is what ReverseCommandOrder compensates for. Auto sizing
            // with GrowAndShrink makes the panel fit its buttons.
            FlowDirection = FlowDirection.RightToLeft;
            Margin = new Padding(0);
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            ReloadCommands();
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Asks the form editor to add a command, passing the FormsEditorZoneControl that
        /// FormUtilities.GetParentOfType finds above this panel.
        /// </summary>
        private void OnToolStripMenuItemAddCommand_Click(object sender, EventArgs e)
        {
            FormControl.AddCommand(FormUtilities.GetParentOfType<FormsEditorZoneControl>(this));
        }

        /// <summary>
        /// The command comes from the item's Tag, which OnContextMenuStripOpening sets when the
        /// menu opens over a command.
        /// </summary>
        private void OnToolStripMenuItemRemoveCommand_Click(object sender, EventArgs e)
        {
            Command command = (Command)((ToolStripMenuItem)sender).Tag;
            FormControl.RemoveCommand(command);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Removes only the FormsEditorCommandControl children and leaves any other controls. It
        /// then reorders the node's commands and adds one button per command.
        /// </summary>
        internal void ReloadCommands()
        {
            FormUtilities.RemoveControlsOfType(this, typeof(FormsEditorCommandControl));
            CommandsNode.Commands.Sort(new ReverseCommandOrder());

            FormsEditorCommandControl commandControl;

            foreach (Command command in CommandsNode.Commands)
            {
                commandControl = new FormsEditorCommandControl(this, command);
                Controls.Add(commandControl);
            }
        }

        /// <summary>
        /// Returns the first command button whose client area contains the screen point, or null.
        /// </summary>
        public FormsEditorCommandControl GetCommandControlAt(Point screenPoint)
        {
            foreach (FormsEditorCommandControl commandControl in FormUtilities.EnumerateChildControls<FormsEditorCommandControl>(this))
            {
                if (commandControl.ClientRectangle.Contains(commandControl.PointToClient(screenPoint)))
                    return commandControl;
            }

            return null;
        }

        /// <summary>
        /// Finds the button showing command by reference; a null command or no match gives null.
        /// </summary>
        public FormsEditorCommandControl GetCommandControl(Command command)
        {
            if (command == null)
                return null;

            foreach (FormsEditorCommandControl commandControl in FormUtilities.EnumerateChildControls<FormsEditorCommandControl>(this))
            {
                if (commandControl.Command == command)
                    return commandControl;
            }

            return null;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Runs just before the context menu shows. Cursor.Position is in screen coordinates, which
        /// is what FormControl.GetCommandAt receives; Remove is enabled only when a command lies at
        /// that point.
        /// </summary>
        private void OnContextMenuStripOpening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Point point = Cursor.Position;
            Command command = FormControl.GetCommandAt(point);

            _toolStripMenuItemRemoveCommand.Enabled = (command != null);

            // Tag is written only when Remove is enabled. A disabled item cannot be clicked, so an
            // older Tag is never acted on.
            if (_toolStripMenuItemRemoveCommand.Enabled)
            {
                _toolStripMenuItemRemoveCommand.Tag = command;
            }
        }

        #endregion

        #region Properties

        public FormsEditorControl FormControl
        {
            get;
            private set;
        }

        public ICommandCollectionNode CommandsNode
        {
            get;
            private set;
        }

        #endregion

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #endregion

        private System.Windows.Forms.ToolStripMenuItem _toolStripMenuItemAddCommand;
        private System.Windows.Forms.ToolStripMenuItem _toolStripMenuItemRemoveCommand;
    }
}
