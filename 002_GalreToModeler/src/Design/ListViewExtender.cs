/*
 * Turns a ListView into an owner-drawn details list in which chosen columns draw their own cells
 * and receive clicks. ListViewExtender hooks the list's draw and mouse events and routes each
 * cell, by column index, to the ListViewColumn registered for it; unregistered columns and headers
 * keep default drawing. ListViewButtonColumn draws non-empty cells as push buttons that turn hot
 * under the pointer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace GalreTo.Modeler.Design
{
    /// <summary>
    /// Gives a details list view columns that draw and handle their own cells (buttons, check
    /// boxes): the list is owner-drawn, cells of added columns go to their column, clicks on
    /// them too.
    /// </summary>
    public class ListViewExtender
    {
        /// <summary>
        /// Registered columns keyed by column index; a second AddColumn for the same index replaces
        /// the first.
        /// </summary>
        private readonly Dictionary<int, ListViewColumn> _columns = new Dictionary<int, ListViewColumn>();

        public ListViewExtender(ListView listView)
        {
            if (listView == null)
                throw new ArgumentNullException("listView");

            ListView = listView;
            ListView.View = System.Windows.Forms.View.Details;
            ListView.FullRowSelect = true;
            // Without OwnerDraw the Draw events hooked below are never raised.
            ListView.OwnerDraw = true;
            ListView.DrawColumnHeader += OnDrawColumnHeader;
            ListView.DrawItem += OnDrawItem;
            ListView.DrawSubItem += OnDrawSubItem;
            ListView.MouseClick += OnMouseClick;
            ListView.MouseMove += OnMouseMove;
        }

        public ListView ListView { get; private set; }

        public Font Font
        {
            get { return ListView.Font; }
        }

        public void AddColumn(ListViewColumn column)
        {
            if (column == null)
                throw new ArgumentNullException("column");

            column.Extender = this;
            _columns[column.ColumnIndex] = column;
        }

        private ListViewColumn GetColumn(int index)
        {
            ListViewColumn column;
            // Yields null when no column is registered for the index, which every caller reads as
            // default handling.
            _columns.TryGetValue(index, out column);
            return column;
        }

        private void OnDrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
        {
            e.DrawDefault = true;
        }

        private void OnDrawItem(object sender, DrawListViewItemEventArgs e)
        {
            // cells are drawn one by one in OnDrawSubItem
        }

        private void OnDrawSubItem(object sender, DrawListViewSubItemEventArgs e)
        {
            ListViewColumn column = GetColumn(e.ColumnIndex);
            if (column == null)
            {
                // Cells of unregistered columns, including the first column unless it was added,
                // are drawn by the list itself.
                e.DrawDefault = true;
                return;
            }
            column.Draw(e);
        }

        private void OnMouseClick(object sender, MouseEventArgs e)
        {
            ListViewHitTestInfo hit = ListView.HitTest(e.Location);
            if (hit.Item == null || hit.SubItem == null)
                return;

            // A cell's position in SubItems is its column index, with 0 for the row's first cell.
            ListViewColumn column = GetColumn(hit.Item.SubItems.IndexOf(hit.SubItem));
            if (column != null)
            {
                column.MouseClick(e, hit.Item, hit.SubItem);
            }
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            ListViewHitTestInfo hit = ListView.HitTest(e.Location);
            if (hit.Item == null || hit.SubItem == null)
                return;

            // Each move over a registered cell is passed to that column's Invalidate, so hover
            // drawing such as the button column's hot state can follow the pointer.
            ListViewColumn column = GetColumn(hit.Item.SubItems.IndexOf(hit.SubItem));
            if (column != null)
            {
                column.Invalidate(hit.Item, hit.SubItem);
            }
        }
    }

    /// <summary>
    /// A click on a cell of an extended column.
    /// </summary>
    public class ListViewColumnMouseEventArgs : MouseEventArgs
    {
        /// <summary>
        /// Copies the button, click count, position and wheel delta of the original event and adds
        /// the row and cell that were hit.
        /// </summary>
        public ListViewColumnMouseEventArgs(MouseEventArgs e, ListViewItem item, ListViewItem.ListViewSubItem subItem)
            : base(e.Button, e.Clicks, e.X, e.Y, e.Delta)
        {
            Item = item;
            SubItem = subItem;
        }

        public ListViewItem Item { get; private set; }

        public ListViewItem.ListViewSubItem SubItem { get; private set; }
    }

    /// <summary>
    /// A column whose non-empty cells are push buttons labelled with the cell text. With
    /// FixedWidth the column keeps its width when the list is resized.
    /// </summary>
    public class ListViewButtonColumn : ListViewColumn
    {
        public ListViewButtonColumn(int columnIndex)
            : base(columnIndex)
        {
        }

        public bool FixedWidth { get; set; }

        public override void Draw(DrawListViewSubItemEventArgs e)
        {
            // Empty cells get no button and are drawn as plain cells.
            if (string.IsNullOrEmpty(e.SubItem.Text))
            {
                e.DrawDefault = true;
                return;
            }

            Rectangle bounds = e.Bounds;
            // Shrinks the button 2 pixels on each side: a 100x20 cell at (0,0) gives a 96x16
            // button at (2,2).
            bounds.Inflate(-2, -2);
            // Control.MousePosition is in screen coordinates, so it is converted to the list's
            // client coordinates before the hot test.
            Point mouse = ListView.PointToClient(Control.MousePosition);
            PushButtonState state = bounds.Contains(mouse) ? PushButtonState.Hot : PushButtonState.Normal;
            ButtonRenderer.DrawButton(e.Graphics, bounds, e.SubItem.Text, Font, false, state);
        }
    }
}
