using System;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Collections.Generic;
using System.Drawing;

namespace GalreTo.Modeler.Design
{
    /// <summary>
    /// Represents a checkbox-column on a <see cref="ListView"/>.
    /// </summary>
    public class ListViewCheckBoxColumn : ListViewColumn
    {
        /// <summary>
        /// Describes a <see cref="ListViewCheckBoxColumn"/> item.
        /// </summary>
        public class ListViewCheckBoxColumnItem : ListViewItem
        {
            /// <summary>
            /// Keyed by column index so one item can hold a separate checkbox state for each of its
            /// subitems; columns never set read back as Unchecked.
            /// </summary>
            private readonly Dictionary<int, CheckState> _checkStates = new Dictionary<int, CheckState>();

            /// <summary>
            /// Initializes a new instance of the <see cref="ListViewCheckBoxColumnItem"/> class and sets the caption of the item.
            /// </summary>
            /// <param name="text">Text displayed as caption of the item.</param>
            public ListViewCheckBoxColumnItem(string text)
                : base(text)
            {
            }

            /// <summary>
            /// Sets the state of the checkbox in one cell of the item.
            /// </summary>
            /// <param name="columnIndex">Index (zero-based) of the column to set the checkbox state for.</param>
            /// <param name="state">State of the checkbox to set.</param>
            public void SetCheckState(int columnIndex, CheckState state)
            {
                // Setting an existing key overwrites it, so repeated calls for the same column
                // keep only the last state.
                _checkStates[columnIndex] = state;
                // An item not yet added to a list view has no control to repaint; the state is
                // stored and shows on the first draw.
                if (ListView != null)
                {
                    // The whole item row is invalidated rather than one cell, because only the
                    // item bounds are at hand here.
                    ListView.Invalidate(GetBounds(ItemBoundsPortion.Entire));
                }
            }

            /// <summary>
            /// Gets the state of the checkbox in one cell of the item.
            /// </summary>
            /// <param name="columnIndex">Index (zero-based) of the column to get the checkbox state from.</param>
            /// <returns>The <see cref="CheckState"/> of the checkbox.</returns>
            public CheckState GetCheckState(int columnIndex)
            {
                CheckState state;
                return _checkStates.TryGetValue(columnIndex, out state) ? state : CheckState.Unchecked;
            }
        }

        /// <summary>
        /// Represents the state of a checkbox.
        /// </summary>
        public enum CheckState
        {
            /// <summary>
            /// The checkbox is unchecked.
            /// </summary>
            Unchecked,
            /// <summary>
            /// The checkbox is unchecked but disabled. A click has no effect.
            /// </summary>
            UncheckedDisabled,
            /// <summary>
            /// The checkbox is checked.
            /// </summary>
            Checked,
            /// <summary>
            /// The checkbox is checked but disabled. A click has no effect.
            /// </summary>
            CheckedDisabled,
            /// <summary>
            /// The checkbox is an indeterminated.
            /// </summary>
            Mixed
        }

        /// <summary>
        /// Bounds of the cell last drawn under the mouse, so the next draw elsewhere can repaint it
        /// back to its normal look.
        /// </summary>
        private Rectangle _hot = Rectangle.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="ListViewCheckBoxColumn"/> class.
        /// </summary>
        public ListViewCheckBoxColumn(int columnIndex)
            : base(columnIndex)
        {
        }

        /// <summary>
        /// Draws the column to be rendered.
        /// </summary>
        /// <param name="e">Event data.</param>
        public override void Draw(DrawListViewSubItemEventArgs e)
        {
            // When another cell is being drawn, the previous hot cell is invalidated so its hover
            // highlight does not linger.
            if (_hot != Rectangle.Empty && _hot != e.Bounds)
            {
                // clean-up the 'hot' rectangle
                ListView.Invalidate(_hot);

                _hot = Rectangle.Empty;
            }

            // state of the checkbox
            CheckState state = CheckState.Unchecked;

            // determine the state of the checkbox from the item we are currently painting ON
            ListViewCheckBoxColumnItem item = e.Item as ListViewCheckBoxColumnItem;
            // Plain ListViewItem rows carry no states and are drawn as unchecked.
            if (item != null)
            {
                state = item.GetCheckState(e.ColumnIndex);
            }

            // position of the mouse cursor in client coordinates
            Point cursorPos = e.Item.ListView.PointToClient(Control.MousePosition);

            // see if the mouse is currently hovering over the item/cell we are paiting
            bool mouseIsOver = (ListView.GetItemAt(cursorPos.X, cursorPos.Y) == e.Item) && (e.Item.GetSubItemAt(cursorPos.X, cursorPos.Y) == e.SubItem);

            // determine the CheckBoxState
            CheckBoxState visualState;
            // Disabled states ignore hover, so they map to one visual state whether or not the
            // mouse is over the cell.
            switch (state)
            {
                case CheckState.Checked: visualState = mouseIsOver ? CheckBoxState.CheckedHot : CheckBoxState.CheckedNormal; break;
                case CheckState.Mixed: visualState = mouseIsOver ? CheckBoxState.MixedHot : CheckBoxState.MixedNormal; break;
                case CheckState.CheckedDisabled: visualState = CheckBoxState.CheckedDisabled; break;
                case CheckState.UncheckedDisabled: visualState = CheckBoxState.UncheckedDisabled; break;
                default: visualState = mouseIsOver ? CheckBoxState.UncheckedHot : CheckBoxState.UncheckedNormal; break;
            }

            // draw the checkbox
            Size checkSize = CheckBoxRenderer.GetGlyphSize(e.Graphics, CheckBoxState.CheckedDisabled);
            // Centers the glyph in the cell; for a 20x16 cell and a 13x13 glyph the offset is (3,
            // 1), since integer division rounds down.
            var pt = new Point(e.Bounds.X + ((e.Bounds.Width - checkSize.Width) / 2), e.Bounds.Y + ((e.Bounds.Height - checkSize.Height) / 2));

            // The same bounds serve as text area, so subitem text, if any, is drawn over the
            // centered glyph.
            CheckBoxRenderer.DrawCheckBox(e.Graphics, pt,
                                          e.Bounds, e.SubItem.Text, this.Font,
                                          (e.ItemState == ListViewItemStates.Focused), visualState);

            // if the mouse is currently hovering on us.. store the rectangle
            if (ListView.GetItemAt(cursorPos.X, cursorPos.Y) == e.Item && e.Item.GetSubItemAt(cursorPos.X, cursorPos.Y) == e.SubItem)
            {
                // keep track
                _hot = e.Bounds;
            }
        }
    }
}
