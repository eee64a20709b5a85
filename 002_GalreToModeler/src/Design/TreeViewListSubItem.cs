/*
 * One cell of a tree view list row, owned by a TreeViewListNode. Its ColumnIndex locates both its
 * neighbours in the node's SubItems and its display column, which is offset by one so that sub
 * items skip column 0. Text and TypedValue either hold a local string or, when DataMember is set,
 * read and write a property of the node's SelectedObject through its PropertyDescriptor. That
 * descriptor also supplies the editor and edit style.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;

namespace GalreTo.Modeler.Design
{
    [DebuggerDisplay("Text:'{Text}'")]
    public class TreeViewListSubItem : ITreeViewListNode
    {
        private string _text;
        internal bool _selected;

        internal TreeViewListSubItem(TreeViewListNode node, int index) : this(node, index, null)
        {
        }

        internal TreeViewListSubItem(TreeViewListNode node, int index, string text)
        {
            ColumnIndex = index;
            Node = node;
            _text = text;
        }

        /// <summary>
        /// Uses the stored string rather than the data-bound Text, and falls back to the type name
        /// when no string was set.
        /// </summary>
        public override string ToString()
        {
            return _text ?? base.ToString();
        }

        void ITreeViewListNode.EnsureVisible()
        {
            Node.EnsureVisible();
        }

        Rectangle ITreeViewListNode.RowBounds
        {
            get { return Node.RowBounds; }
        }

        /// <summary>
        /// Repaints only this cell's rectangle; when the sub item has no column, Bounds is empty.
        /// </summary>
        public void Invalidate()
        {
            Node.TreeViewList.Invalidate(this.Bounds);
        }

        /// <summary>
        /// Sub item i is shown in column i + 1. With three columns, sub items 0 and 1 map to
        /// columns 1 and 2, and sub item 2 gets null because 3 is not below 3.
        /// </summary>
        public TreeViewListColumn Column
        {
            get
            {
                if (ColumnIndex + 1 < Node.TreeViewList.Columns.Count)
                    return Node.TreeViewList.Columns[ColumnIndex + 1];
                return null;
            }
        }

        public Rectangle CellBounds
        {
            get
            {
                return this.Bounds;
            }
        }

        /// <summary>
        /// The horizontal extent comes from the column and the vertical extent from the owning
        /// node's row; without a column the result is Rectangle.Empty.
        /// </summary>
        public Rectangle Bounds
        {
            get
            {
                TreeViewListColumn column = this.Column;
                if (column != null)
                {
                    return new Rectangle(column.Left, Node.Bounds.Y, column.Width, Node.Bounds.Height);
                }
                return Rectangle.Empty;
            }
        }

        /// <summary>
        /// Marks the cell as editing and invalidates its area so it is redrawn.
        /// </summary>
        public void BeginEdit()
        {
            IsEditing = true;
            Invalidate();
        }

        public void EndEdit(bool cancel)
        {
            IsEditing = false;
        }

        /// <summary>
        /// Neighbours are looked up by ColumnIndex, so they rely on ColumnIndex matching the
        /// position in Node.SubItems, which the collection keeps by reindexing on removal. The
        /// result is null at the last position here and at the first position in PrevItem.
        /// </summary>
        public TreeViewListSubItem NextItem
        {
            get
            {
                if (ColumnIndex == Node.SubItems.Count - 1)
                    return null;
                return Node.SubItems[ColumnIndex + 1];
            }
        }

        public TreeViewListSubItem PrevItem
        {
            get
            {
                if (ColumnIndex == 0)
                    return null;
                return Node.SubItems[ColumnIndex - 1];
            }
        }

        public bool Selected
        {
            get { return _selected; }
            set
            {
                if (_selected == value)
                    return;
                _selected = value;
            }
        }

        public Exception Error { get; set; }
        public bool IsEditing { get; private set; }
        public int ColumnIndex { get; internal set; }
        public TreeViewListNode Node { get; private set; }
        public object Tag { get; set; }
        public bool IsEditable { get; set; }
        public bool IsReadOnly { get; set; }
        public string ToolTipText { get; set; }
        public string DataMember { get; internal set; }
        public string InvalidText { get; set; }

        public bool CanConvertToString
        {
            get { return Node.CanConvertToText(DataMember); }
        }

        public PropertyDescriptor Descriptor
        {
            get
            {
                if (!String.IsNullOrEmpty(DataMember))
                    return Node.GetDataMember(DataMember);
                return null;
            }
        }

        public UITypeEditor Editor
        {
            get
            {
                if (String.IsNullOrEmpty(DataMember))
                    return null;
                // Prefers an editor declared on the property descriptor, otherwise asks
                // TreeViewListNode for a well-known editor of the property's type; null when the
                // sub item is not data bound.
                return (UITypeEditor)this.Descriptor.GetEditor(typeof(UITypeEditor)) ?? TreeViewListNode.GetWellKnownEditor(this.Descriptor.PropertyType);
            }
        }

        public UITypeEditorEditStyle EditStyle
        {
            get
            {
                if (!String.IsNullOrEmpty(DataMember))
                    return Node.GetEditStyle(DataMember);
                return System.Drawing.Design.UITypeEditorEditStyle.None;
            }
        }

        /// <summary>
        /// With a DataMember the value is read from or written to the node's SelectedObject through
        /// the descriptor, and the node converts the assigned value; otherwise the local string is
        /// used, set from the value's text form.
        /// </summary>
        public object TypedValue
        {
            get
            {
                if (!String.IsNullOrEmpty(DataMember))
                    return this.Descriptor.GetValue(Node.SelectedObject);
                return _text;
            }
            set
            {
                if (!String.IsNullOrEmpty(DataMember))
                {
                    TreeViewListNode.SetConvertedValue(this.Descriptor, Node.SelectedObject, value);
                    string text = this.Text;
                    return;
                }
                this._text = TreeViewListNode.GetText(value);
            }
        }

        /// <summary>
        /// When data bound, the node formats and parses the text of the DataMember property on its
        /// selected object; otherwise only the local string changes.
        /// </summary>
        public string Text
        {
            get
            {
                if (!String.IsNullOrEmpty(DataMember))
                    return Node.GetText(DataMember);
                return _text;
            }
            set
            {
                if (!String.IsNullOrEmpty(DataMember))
                {
                    Node.SetValue(DataMember, value);
                    string text = this.Text;
                    return;
                }
                this._text = value;
            }
        }
    }
}
