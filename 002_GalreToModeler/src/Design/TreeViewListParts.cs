/*
 * Supplies the parts of a control that joins a list view's column headers to an owner-drawn tree
 * view's rows, together with the editing support its cells need. The column types wrap the list
 * view's headers and keep a parallel list, asking the owner to lay out its controls again when a
 * column is added. The tree part draws each row by default and then lets the owner paint the row
 * across the columns. It edits a node's value through the node's UITypeEditor, acting itself as
 * the service that hosts drop-downs and dialogs, or else through a temporary text box laid over
 * the cell. A context object gives editors the node's object, its property descriptor and the
 * owner list as the editor service. An enum editor offers an enumeration's names and turns
 * BooleanEnum picks back into bool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace GalreTo.Modeler.Design
{
    /// <summary>
    /// A column of a TreeViewList: a header of its list view part. Column 0 is the tree column.
    /// </summary>
    public class TreeViewListColumn
    {
        internal TreeViewListColumn(TreeViewList treeViewList, ColumnHeader header)
        {
            TreeViewList = treeViewList;
            Header = header;
        }

        public TreeViewList TreeViewList { get; private set; }

        public ColumnHeader Header { get; private set; }

        public string Text
        {
            get { return Header.Text; }
            set { Header.Text = value; }
        }

        public int Index
        {
            get { return Header.Index; }
        }

        public int Width
        {
            get { return Header.Width; }
            set { Header.Width = value; }
        }

        /// <summary>
        /// The x of the column's left edge (sum of the widths before it).
        /// </summary>
        public int Left
        {
            get
            {
                // For example, with column widths 120, 80 and 60, the column at index 2 starts at
                // x 200.
                int left = 0;
                for (int i = 0; i < Header.Index; i++)
                {
                    // Widths are read from the owner's list view, so the header order there
                    // decides the result.
                    left += TreeViewList._listView.Columns[i].Width;
                }
                return left;
            }
        }
    }

    /// <summary>
    /// The columns of a TreeViewList, kept in step with its list view's headers.
    /// </summary>
    public class TreeViewListColumnCollection : IEnumerable<TreeViewListColumn>
    {
        private readonly TreeViewList _treeViewList;
        private readonly List<TreeViewListColumn> _columns = new List<TreeViewListColumn>();

        internal TreeViewListColumnCollection(TreeViewList treeViewList)
        {
            _treeViewList = treeViewList;
        }

        public int Count
        {
            get { return _columns.Count; }
        }

        public TreeViewListColumn this[int index]
        {
            get { return _columns[index]; }
        }

        public TreeViewListColumn Add(string text)
        {
            return Add(text, 100);
        }

        public TreeViewListColumn Add(string text, int width)
        {
            // The header is appended to the list view and its wrapper to _columns, so both lists
            // grow together.
            ColumnHeader header = _treeViewList._listView.Columns.Add(text, width);
            TreeViewListColumn column = new TreeViewListColumn(_treeViewList, header);
            _columns.Add(column);
            // Every Add triggers a new layout of the owner's controls.
            _treeViewList.LayoutControls();
            return column;
        }

        public void Clear()
        {
            // Empties both lists but, unlike Add, does not call LayoutControls.
            _treeViewList._listView.Columns.Clear();
            _columns.Clear();
        }

        public IEnumerator<TreeViewListColumn> GetEnumerator()
        {
            return _columns.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// What a value editor sees of the node it edits: the object, its property, and the list as
    /// editor service.
    /// </summary>
    public class TreeViewListContext : ITypeDescriptorContext, IServiceProvider
    {
        public TreeViewListContext(TreeViewList treeViewList, ITreeViewListNode node)
        {
            if (treeViewList == null)
                throw new ArgumentNullException("treeViewList");

            TreeViewList = treeViewList;
            Node = node;
        }

        public TreeViewList TreeViewList { get; private set; }

        public ITreeViewListNode Node { get; private set; }

        public IContainer Container
        {
            // There is no container. OnComponentChanging always returns true and
            // OnComponentChanged does nothing, so editors are never refused and changes are not
            // announced through the context.
            get { return null; }
        }

        public object Instance
        {
            // Null when there is no node, or when the node's Node is null.
            get { return Node == null || Node.Node == null ? null : Node.Node.SelectedObject; }
        }

        public PropertyDescriptor PropertyDescriptor
        {
            get { return Node == null ? null : Node.Descriptor; }
        }

        public virtual object GetService(Type serviceType)
        {
            // Only the editor service is offered, as the owner list; any other service type gets
            // null.
            if (serviceType == typeof(IWindowsFormsEditorService))
                return TreeViewList;

            return null;
        }

        public bool OnComponentChanging()
        {
            return true;
        }

        public void OnComponentChanged()
        {
        }
    }

    /// <summary>
    /// The header part of a TreeViewList.
    /// </summary>
    public class TreeViewListInternalListView : ListView
    {
        public TreeViewListInternalListView(TreeViewList treeViewList)
        {
            TreeViewList = treeViewList;
        }

        public TreeViewList TreeViewList { get; private set; }

        /// <summary>
        /// The height of the column headers.
        /// </summary>
        public int HeaderHeight
        {
            // For example, a 13-pixel font gives a 21-pixel header.
            get { return Font.Height + 8; }
        }

        public void AutoSizeColumns()
        {
            foreach (ColumnHeader column in Columns)
            {
                AutoSizeColumn(column);
            }
        }

        public void AutoSizeColumn(ColumnHeader column)
        {
            if (column == null)
                throw new ArgumentNullException("column");

            // HeaderSize fits each column to its header text, not to the width of its cells.
            column.AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
        }
    }

    /// <summary>
    /// The rows part of a TreeViewList: a tree whose rows the list paints across its columns, and
    /// which hosts the in-place text editor and the value editors' drop-downs.
    /// </summary>
    public class TreeViewListInternalTreeView : TreeView, IWindowsFormsEditorService
    {
        private TextBox _editor;
        private ITreeViewListNode _editedNode;
        private ToolStripDropDown _dropDown;

        public TreeViewListInternalTreeView(TreeViewList treeViewList)
        {
            TreeViewList = treeViewList;
            // OwnerDrawText makes OnDrawNode run for each visible node; FullRowSelect highlights
            // the whole row.
            DrawMode = TreeViewDrawMode.OwnerDrawText;
            FullRowSelect = true;
        }

        public TreeViewList TreeViewList { get; private set; }

        /// <summary>
        /// The full width rectangle of the node's row.
        /// </summary>
        public static Rectangle GetRowBounds(TreeNode node)
        {
            if (node == null || node.TreeView == null)
                return Rectangle.Empty;

            // Spans from x 0 to the tree's client width at the node's own y and height, so
            // indentation does not narrow it.
            return new Rectangle(0, node.Bounds.Y, node.TreeView.ClientSize.Width, node.Bounds.Height);
        }

        public ITreeViewListNode GetTreeViewListNodeAt(int x, int y)
        {
            TreeNode node = GetNodeAt(x, y);
            // A node whose Tag is not an ITreeViewListNode gives null, just as empty space does.
            return node == null ? null : node.Tag as ITreeViewListNode;
        }

        protected override void OnDrawNode(DrawTreeNodeEventArgs e)
        {
            // DrawDefault lets the tree draw the node itself first; the owner then paints over the
            // full row with the dark control pen.
            e.DrawDefault = true;
            base.OnDrawNode(e);
            TreeViewList.DrawNode(e.Graphics, e.Node, GetRowBounds(e.Node), SystemPens.ControlDark);
        }

        /// <summary>
        /// Edits the node's value: through its value editor when it has a drop-down or modal one,
        /// else in a text box over its cell.
        /// </summary>
        public void BeginEdit(ITreeViewListNode node)
        {
            // Any open text edit is committed first, so at most one text box exists at a time.
            EndEdit();
            if (node == null || node.IsReadOnly || !node.IsEditable)
                return;

            if (node.Editor != null && node.EditStyle != UITypeEditorEditStyle.None)
            {
                TreeViewListContext context = TreeViewList.CreateContext(node);
                // The same context serves as both the descriptor context and the service provider,
                // and the returned value is assigned even when it is unchanged.
                object value = node.Editor.EditValue(context, context, node.TypedValue);
                SetValue(node, value);
                return;
            }

            // A node whose value cannot be shown as text gets no in-place editor.
            if (!node.CanConvertToString)
                return;

            _editedNode = node;
            node.BeginEdit();
            _editor = new TextBox();
            _editor.BorderStyle = BorderStyle.FixedSingle;
            // Falls back to the full row when the node gives no cell rectangle.
            _editor.Bounds = node.CellBounds.IsEmpty ? node.RowBounds : node.CellBounds;
            _editor.Text = node.Text;
            _editor.KeyDown += OnEditorKeyDown;
            _editor.LostFocus += OnEditorLostFocus;
            Controls.Add(_editor);
            _editor.Focus();
            _editor.SelectAll();
        }

        public void EndEdit()
        {
            EndEdit(false);
        }

        /// <summary>
        /// Closes the text editor, keeping its text unless cancel is set.
        /// </summary>
        public void EndEdit(bool cancel)
        {
            if (_editor == null)
                return;

            // Fields are cleared and handlers detached before the box is removed, so focus leaving
            // it during removal cannot run EndEdit a second time.
            TextBox editor = _editor;
            ITreeViewListNode node = _editedNode;
            _editor = null;
            _editedNode = null;
            editor.KeyDown -= OnEditorKeyDown;
            editor.LostFocus -= OnEditorLostFocus;
            Controls.Remove(editor);
            if (!cancel)
            {
                try
                {
                    // If the Text setter throws, the exception becomes Error and the typed text is
                    // kept as InvalidText; success clears both.
                    node.Text = editor.Text;
                    node.Error = null;
                    node.InvalidText = null;
                }
                catch (Exception e)
                {
                    node.Error = e;
                    node.InvalidText = editor.Text;
                }
            }
            // The node's EndEdit runs whether the edit is committed or cancelled, and cancel is
            // passed through.
            node.EndEdit(cancel);
            editor.Dispose();
            // Repaints the row so it shows the new value or the error state.
            Invalidate(node.RowBounds);
        }

        private static void SetValue(ITreeViewListNode node, object value)
        {
            try
            {
                // A rejected value is recorded as Error instead of being thrown, and the node is
                // repainted either way.
                node.TypedValue = value;
                node.Error = null;
            }
            catch (Exception e)
            {
                node.Error = e;
            }
            node.Invalidate();
        }

        private void OnEditorKeyDown(object sender, KeyEventArgs e)
        {
            // Return commits and Escape cancels; Handled stops the text box from acting on the key
            // as well.
            if (e.KeyCode == Keys.Return)
            {
                EndEdit(false);
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.Escape)
            {
                EndEdit(true);
                e.Handled = true;
            }
        }

        private void OnEditorLostFocus(object sender, EventArgs e)
        {
            // Losing focus commits, just as Return does.
            EndEdit(false);
        }

        void IWindowsFormsEditorService.CloseDropDown()
        {
            if (_dropDown != null)
            {
                _dropDown.Close();
            }
        }

        /// <summary>
        /// Shows the editor's control under the selected row until it closes the drop-down.
        /// </summary>
        void IWindowsFormsEditorService.DropDownControl(Control control)
        {
            if (control == null)
                throw new ArgumentNullException("control");

            // The drop-down opens at the selected row's left edge, just below it; with no
            // selection it opens below the whole client area.
            Rectangle bounds = SelectedNode == null ? ClientRectangle : GetRowBounds(SelectedNode);
            _dropDown = new ToolStripDropDown();
            _dropDown.Padding = Padding.Empty;
            ToolStripControlHost host = new ToolStripControlHost(control);
            host.Margin = Padding.Empty;
            _dropDown.Items.Add(host);
            bool closed = false;
            // The Closed handler sets the flag that ends the wait loop below.
            _dropDown.Closed += delegate { closed = true; };
            _dropDown.Show(this, new Point(bounds.Left, bounds.Bottom));
            // Pumping messages until the drop-down closes makes this call block like a modal one,
            // so EditValue can read the user's pick as soon as DropDownControl returns.
            while (!closed)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            // Removing the items first detaches the host from the drop-down before the drop-down
            // is disposed.
            _dropDown.Items.Clear();
            _dropDown.Dispose();
            _dropDown = null;
        }

        DialogResult IWindowsFormsEditorService.ShowDialog(Form dialog)
        {
            // The dialog is shown with this tree as its owner.
            return dialog.ShowDialog(this);
        }
    }

    /// <summary>
    /// The values of bool shown as an enumeration (False, True) in TreeViewList cells.
    /// </summary>
    public enum BooleanEnum
    {
        /// <summary>
        /// Names match bool.ToString(), so a bool value can preselect the matching entry.
        /// </summary>
        False,
        True,
    }

    /// <summary>
    /// Picks one value of an enumeration in a drop-down list.
    /// </summary>
    public class TreeViewListEnumEditor : UITypeEditor
    {
        public TreeViewListEnumEditor(Type enumType)
        {
            if (enumType == null)
                throw new ArgumentNullException("enumType");

            EnumType = enumType;
        }

        public Type EnumType { get; private set; }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // With no provider or no editor service, the value comes back unchanged and no list is
            // shown.
            IWindowsFormsEditorService service = provider == null ? null : (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
            if (service == null)
                return value;

            ListBox list = new ListBox();
            list.BorderStyle = BorderStyle.None;
            foreach (string name in Enum.GetNames(EnumType))
            {
                list.Items.Add(name);
            }
            // Preselects the name equal to value.ToString(); for example, bool true gives "True".
            list.SelectedItem = value == null ? null : value.ToString();
            // A click picks an item and closes the drop-down, which ends the wait inside
            // DropDownControl.
            list.Click += delegate { service.CloseDropDown(); };
            service.DropDownControl(list);
            // Closing with nothing selected returns the old value; a preselected item left
            // unclicked parses back to the old value.
            if (list.SelectedItem == null)
                return value;

            object selected = Enum.Parse(EnumType, (string)list.SelectedItem);
            // For BooleanEnum, picking "True" returns bool true rather than BooleanEnum.True; any
            // other enumeration returns the parsed member.
            return EnumType == typeof(BooleanEnum) ? (object)((BooleanEnum)selected == BooleanEnum.True) : selected;
        }
    }
}
