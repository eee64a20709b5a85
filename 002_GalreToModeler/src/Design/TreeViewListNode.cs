using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Design;
using System.Text;
using System.Windows.Forms;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Modeler.Design
{
    [DebuggerDisplay("Text:'{Text}'")]
    public class TreeViewListNode : ITreeViewListNode
    {
        internal TreeNode _node;
        private bool _editing;
        private readonly TreeViewListNodeCollection _nodes;
        private readonly TreeViewListSubItemCollection _subItems;
        private readonly TreeViewList _tvl;

        internal TreeViewListNode(TreeViewList tvl)
            :
                this(tvl, null)
        {
        }

        internal TreeViewListNode(TreeViewList tvl, string text)
        {
            _tvl = tvl;
            _node = new TreeNode(text);
            _node.Tag = this;
            _nodes = new TreeViewListNodeCollection(null, this);
            _subItems = new TreeViewListSubItemCollection(this);
        }

        /// <summary>
        /// The node we're hosting.
        /// </summary>
        public TreeViewListNode Node
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// The error found while setting the DataMember value.
        /// </summary>
        public Exception Error
        {
            get;
            set;
        }

        /// <summary>
        /// True if the datamember can be converted to a string.
        /// </summary>
        public bool CanConvertToString
        {
            get
            {
                return CanConvertToText(DataMember);
            }
        }

        /// <summary>
        /// With no data member, or no object bound, the node keeps its own text, so it counts as
        /// convertible. Otherwise a member name that cannot be found throws MissingMemberException.
        /// </summary>
        internal bool CanConvertToText(string dataMember)
        {
            if (String.IsNullOrEmpty(dataMember))
                return true; // keep text.
            if (SelectedObject == null)
                return true;

            PropertyDescriptor descriptor = this.GetDataMember(dataMember);
            return descriptor.Converter != null && descriptor.Converter.CanConvertTo(typeof(string));
        }

        internal UITypeEditorEditStyle GetEditStyle(string dataMember)
        {
            return GetEditStyle(GetDataMember(dataMember));
        }

        /// <summary>
        /// An editor declared on the property takes precedence. The bool/enum fallback makes those
        /// types show a drop-down even without an editor attribute.
        /// </summary>
        internal UITypeEditorEditStyle GetEditStyle(PropertyDescriptor descriptor)
        {
            UITypeEditor editor = (UITypeEditor)descriptor.GetEditor(typeof(UITypeEditor));
            if (editor == null)
            {
                editor = GetWellKnownEditor(descriptor.PropertyType);
                if (editor == null)
                    return UITypeEditorEditStyle.None;
            }
            return editor.GetEditStyle();
        }

        internal static UITypeEditor GetWellKnownEditor(Type type)
        {
            // always register Enum for boolean.
            if (type == typeof(bool))
                return new TreeViewListEnumEditor(typeof(BooleanEnum));
            if (type.IsEnum)
                return new TreeViewListEnumEditor(type);

            return null;
        }

        /// <summary>
        /// The data member property.
        /// </summary>
        public PropertyDescriptor Descriptor
        {
            get
            {
                if (String.IsNullOrEmpty(DataMember))
                    return null;
                return GetDataMember(DataMember);
            }
        }

        /// <summary>
        /// The ui type editor.
        /// </summary>
        public UITypeEditor Editor
        {
            get
            {
                if (String.IsNullOrEmpty(DataMember))
                    return null;
                return (UITypeEditor)Descriptor.GetEditor(typeof(UITypeEditor));
            }
        }

        /// <summary>
        /// The lookup is case-sensitive (ignoreCase false). SelectedObject must be non-null when
        /// the member is missing, since its type goes into the exception.
        /// </summary>
        internal PropertyDescriptor GetDataMember(string dataMember)
        {
            PropertyDescriptor descriptor = TypeDescriptor.GetProperties(SelectedObject).Find(dataMember, false);

            if (descriptor == null)
                throw new MissingMemberException(SelectedObject.GetType().FullName, dataMember);

            return descriptor;
        }

        /// <summary>
        /// Prefers the type's converter over ToString so that the shown text round-trips through
        /// ConvertFrom in SetValue.
        /// </summary>
        internal static string GetText(object obj)
        {
            if (obj == null)
                return null;

            if (obj is string)
                return (string)obj;

            TypeConverter converter = TypeDescriptor.GetConverter(obj.GetType());
            if (converter != null && converter.CanConvertTo(typeof(string)))
                return (string)converter.ConvertTo(obj, typeof(string));

            return obj.ToString();
        }

        internal string GetText(string dataMember)
        {
            if (SelectedObject == null)
                return null;

            return GetText(GetDataMember(dataMember).GetValue(SelectedObject));
        }

        /// <summary>
        /// Index of the icon.
        /// </summary>
        public int ImageIndex
        {
            get
            {
                return _node.ImageIndex;
            }
            set
            {
                _node.ImageIndex = value;
                // The selected icon follows the normal icon only while it is unset or zero. Once
                // an explicit positive value is set, later ImageIndex changes leave it alone.
                if (_node.SelectedImageIndex <= 0)
                    _node.SelectedImageIndex = value;
            }
        }

        /// <summary>
        /// Index of the state icon.
        /// </summary>
        public int StateImageIndex
        {
            get
            {
                return _node.StateImageIndex;
            }
            set
            {
                _node.StateImageIndex = value;
            }
        }

        /// <summary>
        /// Index of the selected icon.
        /// </summary>
        public int SelectedImageIndex
        {
            get
            {
                return _node.SelectedImageIndex;
            }
            set
            {
                _node.SelectedImageIndex = value;
            }
        }

        /// <summary>
        /// The fore color.
        /// </summary>
        public Color ForeColor
        {
            get
            {
                return _node.ForeColor;
            }
            set
            {
                _node.ForeColor = value;
            }
        }

        /// <summary>
        /// The back color.
        /// </summary>
        public Color BackColor
        {
            get
            {
                return _node.BackColor;
            }
            set
            {
                _node.BackColor = value;
            }
        }

        /// <summary>
        /// The font.
        /// </summary>
        public Font NodeFont
        {
            get
            {
                return _node.NodeFont;
            }
            set
            {
                _node.NodeFont = value;
            }
        }

        /// <summary>
        /// Edit mode.
        /// </summary>
        public bool IsEditing
        {
            get
            {
                return _editing;
            }
        }

        /// <summary>
        /// Begin edit.
        /// </summary>
        public void BeginEdit()
        {
            _editing = true;
            Invalidate();
        }

        /// <summary>
        /// End edit.
        /// </summary>
        public void EndEdit(bool cancel)
        {
            _editing = false;
        }

        /// <summary>
        /// Expand this node.
        /// </summary>
        public void Expand()
        {
            _node.Expand();
        }

        /// <summary>
        /// Collapse this node.
        /// </summary>
        public void Collapse()
        {
            _node.Collapse();
        }

        /// <summary>
        /// Expand this node an all children.
        /// </summary>
        public void ExpandAll()
        {
            _node.ExpandAll();
        }

        /// <summary>
        /// Gets a value indicating whether this node is in the expanded state.
        /// </summary>
        /// <value>
        /// true if the node is in the expanded state; otherwise, false.
        /// </value>
        public bool IsExpanded
        {
            get
            {
                return _node.IsExpanded;
            }
        }

        /// <summary>
        /// Retrieves the node according to the 'verticalOffset'.
        /// </summary>
        /// <param name="verticalOffset">The vertical offset.</param>
        /// <returns>The node in tree according to the 'verticalOffset'.</returns>
        /// <remarks><paramref name="verticalOffset"/> may be negative, zero or positive.</remarks>
        internal TreeViewListNode GetNodeInTree(int verticalOffset)
        {
            // The offset counts visible rows. Walking stops at the first or last visible node, so
            // an offset past either end clamps rather than failing.
            if (verticalOffset == 0)
                return this;

            if (verticalOffset < 0)
                return (TreeViewListNode)GetPrevNodeInTree(_node, -verticalOffset).Tag;

            return (TreeViewListNode)GetNextNodeInTree(_node, verticalOffset).Tag;
        }

        private static TreeNode GetPrevNodeInTree(TreeNode node, int offset)
        {
            TreeNode prevNode = node;
            for (int i = 0; i < offset; i++)
            {
                TreeNode tempNode = prevNode.PrevVisibleNode;
                if (tempNode == null)
                    break;

                prevNode = tempNode;
            }
            return prevNode;
        }

        private static TreeNode GetNextNodeInTree(TreeNode node, int offset)
        {
            TreeNode nextNode = node;
            for (int i = 0; i < offset; i++)
            {
                TreeNode tempNode = nextNode.NextVisibleNode;
                if (tempNode == null)
                    break;

                nextNode = tempNode;
            }
            return nextNode;
        }

        /// <summary>
        /// Finds nearest selectable. Use this method to identify which item Keyboard/Mouse should focus when user preses "Right" or "Left" key/highlights cell with mouse.
        /// </summary>
        /// <param name="index">TreeViewList column index of item from which we start looking for selectable item.</param>
        /// <returns>Item which should be selected based on passed in index.</returns>
        /// <remarks>Please note that index passed is not based on <see cref="P:TreeViewListNode.SubItems"/> index.</remarks>
        internal ITreeViewListNode FindNearestSelectable(int index)
        {
            // The index is clamped to 0..Columns.Count-2, because the first column is the node
            // itself and is not a sub-item. For example, 4 columns allow indexes 0..2.
            if (index < 0) index = 0;

            if (index >= _tvl.Columns.Count - 1)
            {
                index = _tvl.Columns.Count - 2;
                if (index < 0) // Number of Columns is either zero or one
                    return this;
            }
            // A wish left by an earlier row overrides the requested index. This lets Up and Down
            // keep the column the user was in even while passing rows with fewer cells.
            if (_tvl._wishSelectableIndex >= 0)
            {
                index = _tvl._wishSelectableIndex;
            }

            if (_subItems.Count == 0)
            {
                _tvl._wishSelectableIndex = index;
                return this;
            }

            // The row is too short for the index, so the last cell is used. The wish is kept only
            // if the index is a real column, so it can be restored on a longer row.
            if (index >= _subItems.Count)
            {
                if (index < _tvl.Columns.Count - 1)
                {
                    _tvl._wishSelectableIndex = index; // remember our wish
                }
                index = _subItems.Count - 1;
            }
            else
            {
                // The index fits this row, so any pending wish has been met and is cleared.
                _tvl._wishSelectableIndex = -1;
            }
            return _subItems[index];
        }

        internal TreeViewListNode FindLastExpanded()
        {
            return (TreeViewListNode)FindLastExpanded(_node).Tag;
        }

        /// <summary>
        /// Follows the last child down while nodes stay expanded. An expanded node must have a
        /// child here, or LastNode is null and the next call throws.
        /// </summary>
        private static TreeNode FindLastExpanded(TreeNode node)
        {
            if (!node.IsExpanded)
                return node;
            return FindLastExpanded(node.LastNode);
        }

        /// <summary>
        /// The row bounds.
        /// </summary>
        /// <value>The row bounds.</value>
        public Rectangle RowBounds
        {
            get
            {
                if (_node.TreeView == null)
                    return new Rectangle();
                return TreeViewListInternalTreeView.GetRowBounds(_node);
            }
        }

        /// <summary>
        /// The cell bounds.
        /// </summary>
        /// <value>The cell bounds.</value>
        public Rectangle CellBounds
        {
            get
            {
                // With no columns the cell is the whole node. Otherwise the cell spans column 0
                // from x=0 and uses the node's own height.
                if (_tvl.Columns.Count == 0)
                    return Bounds;

                // should not use row height for cell height.
                Rectangle nodeBounds = _node.Bounds;
                return new Rectangle(0, nodeBounds.Y, _tvl.Columns[0].Width, nodeBounds.Height);
            }
        }

        /// <summary>
        /// Node bounds.
        /// </summary>
        /// <value>Node bounds.</value>
        public Rectangle Bounds
        {
            get
            {
                return _node.Bounds;
            }
        }

        /// <summary>
        /// Invalidate this node.
        /// </summary>
        public void Invalidate()
        {
            _tvl._treeView.Invalidate(RowBounds);
        }

        /// <summary>
        /// Make a node visible, scrolling the contents of a TreeView control if necessary.
        /// </summary>
        public void EnsureVisible()
        {
            // Widens only column 0, to the node's right edge. For example, X=40 and Width=100 make
            // the column at least 140.
            if (_tvl.AutoResizeFirstColumn)
            {
                if (_tvl.Columns[0].Width < Bounds.Width + Bounds.X)
                {
                    _tvl.Columns[0].Width = Bounds.Width + Bounds.X;
                }
            }
            _node.EnsureVisible();
        }

        /// <summary>
        /// The parent.
        /// </summary>
        public TreeViewListNode Parent
        {
            get
            {
                if (_node.Parent == null)
                    return null;
                else
                    return (TreeViewListNode)_node.Parent.Tag;
            }
        }

        /// <summary>
        /// The first child.
        /// </summary>
        public TreeViewListNode FirstNode
        {
            get
            {
                if (_node.FirstNode == null)
                    return null;
                else
                    return (TreeViewListNode)_node.FirstNode.Tag;
            }
        }

        /// <summary>
        /// The last child.
        /// </summary>
        public TreeViewListNode LastNode
        {
            get
            {
                if (_node.LastNode == null)
                    return null;
                else
                    return (TreeViewListNode)_node.LastNode.Tag;
            }
        }

        public TreeViewListNode PrevNode
        {
            get
            {
                if (_node.PrevNode == null)
                    return null;
                else
                    return (TreeViewListNode)_node.PrevNode.Tag;
            }
        }

        public TreeViewListNode NextNode
        {
            get
            {
                if (_node.NextNode == null)
                    return null;
                else
                    return (TreeViewListNode)_node.NextNode.Tag;
            }
        }

        /// <summary>
        /// The data member of the current component.
        /// </summary>
        public string DataMember
        {
            get;
            set;
        }

        /// <summary>
        /// Contains the typed value of the current node.
        /// </summary>
        public object TypedValue
        {
            get
            {
                if (!String.IsNullOrEmpty(DataMember))
                {
                    return Descriptor.GetValue(SelectedObject);
                }
                return _node.Text;
            }
            set
            {
                if (!String.IsNullOrEmpty(DataMember))
                {
                    Descriptor.SetValue(SelectedObject, value);
                }
                else
                {
                    _node.Text = GetText(value);
                }
            }
        }

        /// <summary>
        /// the invalid text (used for edit).
        /// </summary>
        public string InvalidText
        {
            get;
            set;
        }

        /// <summary>
        /// The text to display in the current node.
        /// </summary>
        public string Text
        {
            get
            {
                if (!String.IsNullOrEmpty(DataMember))
                {
                    return GetText(DataMember);
                }
                return _node.Text;
            }
            set
            {
                if (!String.IsNullOrEmpty(DataMember))
                {
                    SetValue(DataMember, value);
                }
                else
                {
                    _node.Text = value;
                }
            }
        }

        /// <summary>
        /// The object whose data member is shown by the current node.
        /// </summary>
        public object SelectedObject
        {
            get;
            set;
        }

        /// <summary>
        /// Returns the full path of this instance. This is a combination of all TextPathSegment values starting at the root Node and ending with this instance.
        /// </summary>
        /// <value></value>
        /// <returns>The full path of this instance.
        ///</returns>
        /// <remarks>Use <see cref="PathSegment"/> property to define path segment for current item.</remarks>
        public string FullPath
        {
            get
            {
                StringBuilder path = new StringBuilder();
                BuildFullPath(path);
                return path.ToString();
            }
        }

        /// <summary>
        /// The root gets a leading "/" and deeper levels use the tree's PathSeparator. For example,
        /// root "a" with child "b" and separator "\" gives "/a\b".
        /// </summary>
        private void BuildFullPath(StringBuilder sb)
        {
            if (Parent != null)
            {
                Parent.BuildFullPath(sb);
                // Needs the node to be attached to a TreeView whenever it has a parent.
                sb.Append(_node.TreeView.PathSeparator);
            }
            else
            {
                sb.Append("/");
            }
            sb.Append(PathSegment);
        }

        /// <summary>
        /// The path segment of this instance, used to build the full path.
        /// </summary>
        /// <value>The path segment of this instance.</value>
        /// <remarks>See <see cref="FullPath"/>.</remarks>
        public string PathSegment
        {
            get;
            set;
        }

        /// <summary>
        /// Tooltip text for the node.
        /// </summary>
        public string ToolTipText
        {
            get
            {
                return _node.ToolTipText;
            }
            set
            {
                _node.ToolTipText = value;
            }
        }

        /// <summary>
        /// Arbitrary object value.
        /// </summary>
        /// <value>
        /// Arbitrary object value.</value>
        public object Tag
        {
            get;
            set;
        }

        /// <summary>
        /// True if in edit mode.
        /// </summary>
        public bool IsEditable
        {
            get;
            set;
        }

        /// <summary>
        /// True if the column is read only.
        /// </summary>
        public bool IsReadOnly
        {
            get;
            set;
        }


        public UITypeEditorEditStyle EditStyle
        {
            get
            {
                if (string.IsNullOrEmpty(DataMember))
                {
                    return UITypeEditorEditStyle.None;
                }
                return GetEditStyle(DataMember);
            }
        }

        internal void SetValue(string dataMember, object value)
        {
            if (SelectedObject == null)
                return;

            // A null value skips member lookup and conversion and uses the Descriptor for
            // DataMember, not the dataMember argument.
            if (value == null)
            {
                SetConvertedValue(Descriptor, SelectedObject, value);
                return;
            }

            PropertyDescriptor descriptor = GetDataMember(dataMember);

            if (descriptor.PropertyType.IsAssignableFrom(value.GetType()))
            {
                SetConvertedValue(descriptor, SelectedObject, value);
            }
            else if (descriptor.Converter != null && descriptor.Converter.CanConvertFrom(value.GetType()))
            {
                // A conversion that fails falls back to the raw value. The bool/enum handling or
                // the property setter then decides whether it is accepted.
                object newValue;
                try
                {
                    newValue = descriptor.Converter.ConvertFrom(value);
                }
                catch (Exception)
                {
                    newValue = value;
                }
                SetConvertedValue(descriptor, SelectedObject, newValue);
            }
            else
            {
                // force type
                SetConvertedValue(descriptor, SelectedObject, value);
            }
        }

        internal static void SetConvertedValue(PropertyDescriptor descriptor, object component, object value)
        {
            if (descriptor.PropertyType == typeof(bool))
            {
                descriptor.SetValue(component, ConvertUtilities.ChangeType(value, descriptor.PropertyType));
                return;
            }

            // Parsing ignores case. If the exact parse fails, the first name that starts with the
            // typed text wins, so "ye" can select "Yes". With no match, the original text is
            // passed to SetValue.
            if (descriptor.PropertyType.IsEnum && value != null)
            {
                string text = ((value as string) ?? value.ToString());
                try
                {
                    value = Enum.Parse(descriptor.PropertyType, text, true);
                }
                catch (Exception)
                {
                    // try to match a name starting by the one entered.
                    string[] names = Enum.GetNames(descriptor.PropertyType);
                    for (int i = 0; i < names.Length; i++)
                    {
                        if (names[i].StartsWith(text, StringComparison.OrdinalIgnoreCase))
                        {
                            // Relies on GetNames and GetValues returning entries in the same
                            // order, so that index i refers to the same member in both.
                            value = Enum.GetValues(descriptor.PropertyType).GetValue(i);
                            break;
                        }
                    }
                }
            }
            descriptor.SetValue(component, value);
        }

        /// <summary>
        /// The treeviewlist this node belongs to.
        /// </summary>
        public TreeViewList TreeViewList
        {
            get
            {
                return _tvl;
            }
        }

        public override string ToString()
        {
            if (_node != null)
            {
                return _node.Text;
            }
            return base.ToString();
        }

        public bool Selected
        {
            get
            {
                return _node.IsSelected;
            }
            set
            {
                // Setting false only clears the tree's selection when this node is the selected
                // one. A node not in a TreeView is left unchanged.
                if (_node.IsSelected == value)
                    return;

                if (_node.TreeView != null)
                {
                    if (value)
                        _node.TreeView.SelectedNode = _node;
                    else
                        _node.TreeView.SelectedNode = null;
                }
            }
        }

        public TreeViewListSubItem FirstItem
        {
            get
            {
                if (_subItems.Count == 0)
                    return null;
                return _subItems[0];
            }
        }

        public TreeViewListSubItem LastItem
        {
            get
            {
                if (_subItems.Count == 0)
                    return null;
                return _subItems[_subItems.Count - 1];
            }
        }

        /// <summary>
        /// Collection of child TreeViewListNodes.
        /// </summary>
        /// <value><see cref="TreeViewListNodeCollection"/></value>
        public TreeViewListNodeCollection Nodes
        {
            get
            {
                return _nodes;
            }
        }

        /// <summary>
        /// Collection of TreeViewListSubItems.
        /// </summary>
        /// <value><see cref="TreeViewListSubItemCollection"/></value>
        /// <remarks>TreeViewListSubItem are shown as normal items in Treeview, and they can not be collapse/expanded. Their visibility is controlled by the TreeViewListNode to which they belong.</remarks>
        public TreeViewListSubItemCollection SubItems
        {
            get
            {
                return _subItems;
            }
        }

        /// <summary>
        /// Check if a node is enumerable.
        /// </summary>
        /// <returns><c>true</c>if enumerable.</returns>
        public static bool IsEnumerable(ITreeViewListNode node)
        {
            if (node == null)
                return false;
            // This tests the runtime node object itself for IEnumerable, not its bound value.
            return typeof(System.Collections.IEnumerable).IsAssignableFrom(node.GetType());
        }
    }
}
