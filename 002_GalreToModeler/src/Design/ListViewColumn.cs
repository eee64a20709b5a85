using System;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace GalreTo.Modeler.Design
{
    /// <summary>
    /// Provides the base class for all list view columns.
    /// </summary>
    public abstract class ListViewColumn
    {
        private int _columnIndex;
        private ListViewExtender _extender;

        /// <summary>
        /// Initializes a new instance of the <see cref="ListViewColumn"/> class.
        /// </summary>
        /// <param name="columnIndex">The index of this column.</param>
        public ListViewColumn(int columnIndex)
        {
            // Only the lower bound is checked. The index is never compared with the list view's
            // column count.
            if (columnIndex < 0)
            {
                throw new ArgumentException(null, "columnIndex");
            }
            _columnIndex = columnIndex;
        }

        /// <summary>
        /// Gets the font of the column.
        /// </summary>
        /// <value>The font.</value>
        public virtual Font Font
        {
            get
            {
                // Null until an extender is attached, so subclasses that draw must handle a null
                // font.
                if (_extender == null)
                {
                    return null;
                }
                return _extender.Font;
            }
        }

        /// <summary>
        /// Gets the list view where this column is attached.
        /// </summary>
        /// <value>The list view.</value>
        public ListView ListView
        {
            get
            {
                if (_extender == null)
                {
                    return null;
                }
                return _extender.ListView;
            }
        }

        /// <summary>
        /// Gets or sets the extender associated with this instance.
        /// </summary>
        /// <value>The extender.</value>
        public virtual ListViewExtender Extender
        {
            get
            {
                return _extender;
            }
            // Font and ListView both come from the current extender, so replacing it changes them
            // too.
            protected internal set
            {
                _extender = value;
            }
        }

        /// <summary>
        /// Gets the zero-based index of the column in a list view.
        /// </summary>
        /// <value>The index.</value>
        public int ColumnIndex
        {
            get
            {
                return _columnIndex;
            }
        }

        /// <summary>
        /// Draws the sub item.
        /// </summary>
        /// <param name="e">A <see cref="DrawListViewSubItemEventArgs"/> that provides information about the painting.</param>
        public abstract void Draw(DrawListViewSubItemEventArgs e);

        /// <summary>
        /// Called when the mouse button is up.
        /// </summary>
        /// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
        /// <param name="item">The item where the mouse is below.</param>
        /// <param name="subItem">The sub item where the mouse is below.</param>
        public virtual void MouseClick(MouseEventArgs e, ListViewItem item, ListViewItem.ListViewSubItem subItem)
        {
            // A local copy keeps the null check and the call on the same delegate, even if a
            // handler is removed in between.
            var click = Click;
            if (click != null)
            {
                click(this, new ListViewColumnMouseEventArgs(e, item, subItem));
            }
        }

        /// <summary>
        /// Occurs when a <see cref="ListViewColumn"/> is clicked.
        /// </summary>
        public event EventHandler<ListViewColumnMouseEventArgs> Click;

        /// <summary>
        /// Invalidate the subitem.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="subItem">The sub item.</param>
        public virtual void Invalidate(ListViewItem item, ListViewItem.ListViewSubItem subItem)
        {
            // An extender must be attached first. The sub-item bounds are in the list view's
            // client coordinates.
            _extender.ListView.Invalidate(subItem.Bounds);
        }
    }
}
