/*
 * Shows a tree whose rows carry extra columns. A header-only ListView supplies the column captions
 * and widths, a TreeView below it draws the rows, and DrawNode paints the subitem cells for every
 * column after the first. Because the ListView cannot scroll, horizontal scrolling shifts both
 * controls left by the scrollbar value and widens them by the same amount. The current selection
 * is either a row node or a single subitem, held in _selectedObject; GetSelectableObject computes
 * keyboard navigation targets from it. Column drags are throttled by a timer that refreshes the
 * scrollbar and tree after the width changes, and mouse moves show a node's error message or
 * tooltip text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.ComponentModel.Design;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Windows.Forms.VisualStyles;

namespace GalreTo.Modeler.Design
{
    /// <summary>
    /// Implements IWindowsFormsEditorService by forwarding every call to the internal tree view, so
    /// type editors can open drop-downs or dialogs for a cell being edited.
    /// </summary>
    public class TreeViewList : UserControl, IWindowsFormsEditorService
    {
        #region Events

        /// <summary>
        /// Raised through OnEditError, which callers elsewhere use to report a failed cell edit.
        /// </summary>
        public event EventHandler<ErrorEventArgs> EditError;

        public event EventHandler EditEnd;

        public event EventHandler<TreeViewListNodeEventArgs> NodeMouseMove;

        /// <summary>
        /// Lets a handler supply its own TreeViewListContext; CreateContext falls back to a default
        /// context when no handler is attached or the handler leaves Context null.
        /// </summary>
        public event EventHandler<TreeViewListContextEventArgs> GetContext;

        public event EventHandler<TreeViewListNodeEventArgs> AfterSelect;

        public event EventHandler<TreeViewListNodeCancelEventArgs> BeforeSelect;

        /// <summary>
        /// Has the same name as the inherited Control.KeyDown and hides it; it is raised from
        /// OnKeyDown(sender, e) with this control as sender.
        /// </summary>
        public event EventHandler<KeyEventArgs> KeyDown;

        public event EventHandler<KeyEventArgs> KeyUp;

        #endregion

        #region Fields

        internal TreeViewListInternalListView _listView;
        internal TreeViewListInternalTreeView _treeView;
        internal HScrollBar _hs;
        private readonly TreeViewListNodeCollection _nodes;
        private readonly TreeViewListColumnCollection _columns;
        /// <summary>
        /// Holds either a TreeViewListNode (whole row) or a TreeViewListSubItem (one cell);
        /// GetSelectableObject tells them apart with two casts.
        /// </summary>
        private ITreeViewListNode _selectedObject;
        private readonly ToolTip _toolTip;
        /// <summary>
        /// Created lazily on the first ColumnWidthChanging of a drag and set back to null when the
        /// drag ends, so every drag gets its own timer.
        /// </summary>
        private Timer _columnChangingWatch;
        /// <summary>
        /// Last width seen during a column drag, so mouse moves that do not change the width do not
        /// restart the refresh timer.
        /// </summary>
        private int _columnChangingLastWidth;
        /// <summary>
        /// Node whose tooltip is on screen; it stops every mouse move over the same node from
        /// re-showing the tooltip, and is cleared whenever the tooltip is hidden.
        /// </summary>
        private ITreeViewListNode _tooltipShownOnNode;

        /// <summary>
        /// Cached text height used to centre subitem text vertically; -1 means not measured yet,
        /// and setting ItemHeight resets it.
        /// </summary>
        private int _textHeight = -1;
        /// <summary>
        /// Column to aim for when moving vertically from a row node; a negative value means stay on
        /// the row node itself.
        /// </summary>
        internal int _wishSelectableIndex = -1;

        #endregion

        #region Constructors

        public TreeViewList()
        {
            // The control's own BackColor shows only through the 1-pixel Padding around the docked
            // background panel, which gives the control a border.
            BackColor = VisualStyleInformation.TextControlBorder;
            Padding = new Padding(1);

            _nodes = new TreeViewListNodeCollection(this, null);
            _columns = new TreeViewListColumnCollection(this);

            var background = new Panel();
            background.Dock = DockStyle.Fill;
            background.BackColor = SystemColors.Control;
            Controls.Add(background);

            _listView = new TreeViewListInternalListView(this);
            _listView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            _listView.TabStop = false;
            _listView.View = View.Details;
            _listView.BorderStyle = BorderStyle.None;
            // The header list never scrolls itself; its horizontal offset is set from _hs in
            // OnHScrollBarValueChanged, together with the tree's.
            _listView.Scrollable = false;
            _listView.AllowColumnReorder = false;
            _listView.ColumnWidthChanged += OnListViewColumnWidthChanged;
            _listView.ColumnClick += OnListViewColumnClick;
            _listView.DoubleClick += OnListViewDoubleClick;
            _listView.ColumnWidthChanging += OnListViewColumnWidthChanging;
            background.Controls.Add(_listView);

            _treeView = new TreeViewListInternalTreeView(this);
            _treeView.BorderStyle = BorderStyle.None;
            _treeView.HideSelection = false;
            _treeView.AfterSelect += OnTreeViewAfterSelect;
            _treeView.BeforeSelect += OnTreeViewBeforeSelect;
            _treeView.DoubleClick += OnTreeViewDoubleClick;
            _treeView.ImageIndex = -1;
            background.Controls.Add(_treeView);

            _hs = new HScrollBar();
            _hs.ValueChanged += OnHScrollBarValueChanged;
            background.Controls.Add(_hs);

            _toolTip = new ToolTip();

            // These setters run after the child controls exist, because GridLines writes straight
            // through to _listView.
            GridLines = true;
            TabStop = true;
            AutoResizeFirstColumn = true;
            AutoAddsColumns = true;
            ErrorForeColor = Color.White;
            ErrorBackColor = Color.Red;
            ShowErrorToolTips = true;
            // Read only when a column-drag timer is created, so a change takes effect from the
            // next drag.
            ColumnChangingRefreshTimeout = 200;
        }

        private void OnTreeViewDoubleClick(object sender, EventArgs e)
        {
            OnDoubleClick(e);
        }

        private void OnListViewDoubleClick(object sender, EventArgs e)
        {
            OnDoubleClick(e);
        }

        /// <summary>
        /// Translates the TreeNode event into one carrying the ITreeViewListNode stored in the
        /// node's Tag.
        /// </summary>
        private void OnTreeViewBeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            if (BeforeSelect != null)
            {
                var args = new TreeViewListNodeCancelEventArgs(e.Node.Tag as ITreeViewListNode, e.Action, null);
                BeforeSelect(this, args);
            }
        }

        /// <summary>
        /// Internal so the inner tree view can raise AfterSelect itself, for example after changing
        /// the selection in code.
        /// </summary>
        internal void OnTreeViewAfterSelect(object sender, TreeViewEventArgs e)
        {
            if (AfterSelect != null)
            {
                var args = new TreeViewListNodeEventArgs(e.Node.Tag as ITreeViewListNode, e.Action, null);
                AfterSelect(this, args);
            }
        }

        /// <summary>
        /// The timer is not a child control, so it is disposed here by hand.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_columnChangingWatch != null)
                _columnChangingWatch.Dispose();
            base.Dispose(disposing);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Any open editor is closed first so it does not stay over a cell whose width is about to
        /// change.
        /// </summary>
        public void AutoSizeColumns()
        {
            EndEdit();
            _listView.AutoSizeColumns();
        }

        public void AutoSizeColumn(ColumnHeader column)
        {
			if (column == null)
				throw new ArgumentNullException("column");
			EndEdit();
            _listView.AutoSizeColumn(column);
        }

        public void BeginUpdate()
        {
            _treeView.BeginUpdate();
        }

        public void EndUpdate()
        {
            _treeView.EndUpdate();
        }

        /// <summary>
        /// The finally block makes sure tree redrawing resumes even if expanding throws;
        /// CollapseAll below follows the same pattern.
        /// </summary>
        public void ExpandAll()
        {
            BeginUpdate();
            try
            {
                _treeView.ExpandAll();
            }
            finally
            {
                EndUpdate();
            }
        }

        public void CollapseAll()
        {
            BeginUpdate();
            try
            {
                _treeView.CollapseAll();
            }
            finally
            {
                EndUpdate();
            }
        }

        /// <summary>
        /// Called whenever a context for a node is needed; the event may replace the default
        /// context per node.
        /// </summary>
        protected internal virtual TreeViewListContext CreateContext(ITreeViewListNode node)
        {
            if (GetContext == null)
                return new TreeViewListContext(this, node);

            var ce = new TreeViewListContextEventArgs(node, null);
            GetContext(this, ce);
            if (ce.Context == null)
                return new TreeViewListContext(this, node);

            return ce.Context;
        }

        /// <summary>
        /// Sizes the header to its own height and puts the tree directly below it. With Width 300,
        /// Padding 1, header 24, scroll value 50, Height 200 and a visible 17-pixel scrollbar, the
        /// tree gets width 300+50-2=348 and height 200-17-24-2=157. The scrollbar sits at the
        /// tree's bottom and is one scrollbar-height short of the full width. The tree's X is left
        /// as is, since OnHScrollBarValueChanged owns it.
        /// </summary>
        internal void LayoutControls()
        {
            int h = _listView.HeaderHeight;

            _listView.Height = h;

            _treeView.Location = new Point(_treeView.Left, h);
            _treeView.Width = Width + _hs.Value - Padding.Horizontal;
            _listView.Width = _treeView.Width;

            if (_hs.Visible)
                _treeView.Height = Height - _hs.Height - h - Padding.Vertical;
            else
                _treeView.Height = Height - h - Padding.Vertical;
            _hs.Location = new Point(0, _treeView.Bottom);
            _hs.Width = Width - _hs.Height;
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            LayoutControls();
            UpdateHScrollbar();
        }

        /// <summary>
        /// index counts the tree column as 0, so subitem index-1 is measured; index must be at
        /// least 1. The Graphics comes from the tree's window so measurements use its device
        /// context.
        /// </summary>
        internal int GetColumnNeededWidth(int index)
        {
            int colWidth = 0;
            using (Graphics g = Graphics.FromHwnd(_treeView.Handle))
                GetColumnNeededWidth(index, g, _treeView.Nodes, ref colWidth);
            return colWidth;
        }

        /// <summary>
        /// Only expanded branches are walked, so collapsed rows do not widen the column. Rows with
        /// too few subitems are skipped. A period is appended before measuring, so the result comes
        /// out slightly wider than the text alone.
        /// </summary>
        private void GetColumnNeededWidth(int index, Graphics g, TreeNodeCollection nodes, ref int width)
        {
            foreach (TreeNode node in nodes)
            {
                var tn = (TreeViewListNode)node.Tag;
                var f = node.NodeFont ?? _treeView.Font;

                if (index <= tn.SubItems.Count)
                {
                    var w = (int)g.MeasureString(tn.SubItems[index - 1].Text + ".", f).Width;
                    if (width < w)
                        width = w;
                }

                if (node.IsExpanded)
                    GetColumnNeededWidth(index, g, node.Nodes, ref width);
            }
        }

        /// <summary>
        /// Returns the largest Bounds.Right over all visible nodes, i.e. how wide the tree column
        /// has to be to show every visible label.
        /// </summary>
        internal int GetTreeViewNeededWidth()
        {
            int width = 0;
            GetTreeViewNeededWidth(_treeView.Nodes, ref width);
            return width;
        }

        private static void GetTreeViewNeededWidth(TreeNodeCollection nodes, ref int width)
        {
            foreach (TreeNode node in nodes)
            {
                var bounds = node.Bounds;
                if (width < bounds.Right)
                    width = bounds.Right;

                if (node.IsExpanded)
                    GetTreeViewNeededWidth(node.Nodes, ref width);
            }
        }

        /// <summary>
        /// Leaving the control hides any tooltip and clears the remembered node.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            ShowToolTip(null, default(Point));
        }

		protected internal virtual void OnKeyDown(object sender, KeyEventArgs e)
		{
			if (KeyDown != null)
				KeyDown(this, e);
		}

		protected internal virtual void OnKeyUp(object sender, KeyEventArgs e)
		{
			if (KeyUp != null)
				KeyUp(this, e);
		}

        /// <summary>
        /// Overload for mouse moves that carry no node; it only hides the tooltip.
        /// </summary>
        protected internal virtual void OnNodeMouseMove(object sender, MouseEventArgs e)
        {
            ShowToolTip(null, default(Point));
        }

        /// <summary>
        /// A node's error message takes priority over its ToolTipText when ShowErrorToolTips is on.
        /// The tooltip is shown only when the pointer reaches a different node, and NodeMouseMove
        /// is raised on every call, whichever branch ran.
        /// </summary>
        protected internal virtual void OnNodeMouseMove(object sender, TreeViewListNodeEventArgs e)
        {
            if (ShowErrorToolTips && e.Node.Error != null)
            {
                if (_tooltipShownOnNode != e.Node)
                {
                    _tooltipShownOnNode = e.Node;
                    ShowToolTip(e.Node.Error.Message, e.Node.CellBounds.Location);
                }
            }
            else if (!string.IsNullOrEmpty(e.Node.ToolTipText))
            {
                if (_tooltipShownOnNode != e.Node)
                {
                    _tooltipShownOnNode = e.Node;
                    ShowToolTip(e.Node.ToolTipText, e.Node.CellBounds.Location);
                }
            }
            else
            {
                ShowToolTip(null, default(Point));
            }

            if (NodeMouseMove != null)
                NodeMouseMove(this, e);
        }

        protected internal virtual void OnEndEdit(object sender, EventArgs e)
        {
            if (EditEnd != null)
                EditEnd(this, e);
        }

        protected internal virtual void OnEditError(object sender, ErrorEventArgs e)
        {
            if (EditError != null)
                EditError(this, e);
        }

        /// <summary>
        /// A null or empty text hides the tooltip and forgets the node, so the same node can show
        /// its tooltip again later. A non-empty text stays up for AutoPopDelay milliseconds at the
        /// given location relative to this control.
        /// </summary>
        protected internal virtual void ShowToolTip(string text, Point location)
        {
            if (string.IsNullOrEmpty(text))
                _toolTip.Hide(this);
            else
                _toolTip.Show(text, this, location, _toolTip.AutoPopDelay);
            if (String.IsNullOrEmpty(text))
                _tooltipShownOnNode = null;
        }

        /// <summary>
        /// position uses int.MinValue for first, int.MaxValue for last, +1/-1 for one step, and
        /// other values as relative offsets. Horizontal moves across columns of the current row;
        /// any other orientation moves across rows.
        /// </summary>
        internal ITreeViewListNode GetSelectableObject(Orientation orientation, int position)
        {
            return GetSelectableObject(orientation, position, false);
        }

        /// <summary>
        /// With cycle set, +1 and -1 in the horizontal direction wrap between rows instead of
        /// stopping at the row's ends.
        /// </summary>
        internal ITreeViewListNode GetSelectableObject(Orientation orientation, int position, bool cycle)
        {
            if (_nodes.Count == 0)
                return null;

            var a = _selectedObject as TreeViewListNode;
            var s = _selectedObject as TreeViewListSubItem;

            // With nothing selected, any move goes to the first root node.
            if (a == null && s == null)
                return _nodes.Count > 0 ? _nodes[0] : null;

            // From here on, a is the current row and s, if set, the current cell.
            if (s != null)
                a = s.Node;

            switch (orientation)
            {
                case Orientation.Horizontal:

                    if (position == int.MinValue)
                        return a;

                    // Last cell of the row, or the row node itself when it has no subitems or only
                    // the tree column exists.
                    if (position == int.MaxValue)
                    {
                        if (a.SubItems.Count == 0 || _columns.Count <= 1)
                            return a;
                        return a.LastItem;
                    }

                    if (position == +1)
                    {
                        if (cycle)
                        {
                            if (s != null)
                            {
                                // At the last cell of a row: on the last visible row of the tree
                                // the selection stays put; otherwise it moves to the next row's
                                // node.
                                if (a.LastItem == s)
                                {
                                    if (a._node == Nodes[_treeView.Nodes.Count - 1].FindLastExpanded()._node)
                                        return s;
                                    return s.Node.GetNodeInTree(+1);
                                }
                                return s.NextItem;
                            }
                            // From a row node, stepping right goes to its first subitem, or to the
                            // next row when there are none.
                            if (a.SubItems.Count == 0 || _columns.Count <= 1)
                                return a.GetNodeInTree(+1);
                            return a.SubItems[0];
                        }
                    }

                    if (position == -1)
                    {
                        if (cycle)
                        {
                            // Stepping left moves to the previous cell, then from the first cell
                            // to the row node, then to the previous row's last cell; on the first
                            // root node it stays.
                            if (s != null && s.PrevItem != null)
                                return s.PrevItem;
                            if (s != null)
                                return s.Node;
                            if (_treeView.Nodes[0] == a._node)
                                return a;
                            var prevNode = a.GetNodeInTree(-1);
                            if (prevNode.SubItems.Count > 0)
                                return prevNode.LastItem;
                            return prevNode;
                        }
                    }

                    // Non-cycling moves. The start index is 0 on a row node. From a row node, +1
                    // gives index 1 and FindNearestSelectable(0), the first subitem; +2 gives
                    // FindNearestSelectable(1). A result of 0 or less, or a row without subitems,
                    // returns the row node.
                    int startIndex;
                    if (s != null)
                        startIndex = s.ColumnIndex + 1;
                    else
                        startIndex = 0;

                    int index = position + startIndex;

                    if (index <= 0 || a.SubItems.Count == 0)
                        return a;

                    return a.FindNearestSelectable(index - 1);

                default:

                    // Vertical jumps keep the current column when a subitem is selected, by asking
                    // the target row for its nearest selectable cell at that column.
                    if (position == int.MinValue)
                    {
                        if (s != null)
                            return _nodes[0].FindNearestSelectable(s.ColumnIndex);
                        return _nodes[0];
                    }

                    if (position == int.MaxValue)
                    {
                        // The last visible row is the deepest expanded last descendant of the last
                        // root node.
                        var fn = _nodes[_nodes.Count - 1].FindLastExpanded();
                        if (s != null)
                            return fn.FindNearestSelectable(s.ColumnIndex);
                        return fn;
                    }

                    // Relative row move. The column comes from the selected subitem, otherwise
                    // from _wishSelectableIndex if it is set.
                    var node = a.GetNodeInTree(position);
                    if (s != null)
                        return node.FindNearestSelectable(s.ColumnIndex);
                    if (_wishSelectableIndex >= 0)
                        return node.FindNearestSelectable(_wishSelectableIndex);
                    return node;
            }
        }

        #endregion

        #region Properties

        [Browsable(false)]
        public TreeViewListNode SelectedTreeNode
        {
            // Always a row node, even when a single subitem is selected.
            get { return _selectedObject == null ? null : _selectedObject.Node; }
        }

        [Browsable(false)]
        public ITreeViewListNode SelectedNode
        {
            get { return _selectedObject; }
        }

        /// <summary>
        /// Re-selects whatever the inner tree view has selected, without starting an edit; the
        /// tree's SelectedNode must not be null, as its Tag is read directly.
        /// </summary>
        internal void ResetSelection()
        {
            Select(_treeView.SelectedNode.Tag as ITreeViewListNode, false);
        }

        public void EndEdit()
        {
            _treeView.EndEdit();
        }

        public void EndEdit(bool cancel)
        {
            _treeView.EndEdit(cancel);
        }

        /// <summary>
        /// The old selection is cleared, repainted and any edit on it ended before the new one is
        /// set. The new item is then marked, repainted, scrolled into view and, if edit is true,
        /// opened for editing. Passing null just clears the selection.
        /// </summary>
        public void Select(ITreeViewListNode value, bool edit)
        {
            if (_selectedObject != null)
            {
                _selectedObject.Selected = false;
                _treeView.Invalidate(_selectedObject.RowBounds);
                _treeView.EndEdit();
            }

            _selectedObject = value;

            if (_selectedObject != null)
            {
                _selectedObject.Selected = true;
                _treeView.Invalidate(_selectedObject.RowBounds);
                _selectedObject.EnsureVisible();
                
                if (edit)
                    _treeView.BeginEdit(_selectedObject);
            }
        }

        public void Sort()
        {
            _treeView.Sort();
        }

        #endregion

        #region ListView Events

        /// <summary>
        /// The header list is for display only, so clicking a caption sends focus back to the tree.
        /// </summary>
        private void OnListViewColumnClick(object sender, ColumnClickEventArgs e)
        {
            _treeView.Focus();
        }

        /// <summary>
        /// End of a column drag: stop and drop the throttling timer, then refresh the scrollbar and
        /// repaint at once with the final width.
        /// </summary>
        private void OnListViewColumnWidthChanged(object sender, ColumnWidthChangedEventArgs e)
        {
            if (_columnChangingWatch != null)
                _columnChangingWatch.Stop();
            _columnChangingWatch = null;
            UpdateHScrollbar();
            _treeView.Focus();
            _treeView.Invalidate();
        }

        /// <summary>
        /// Sums the widths of the columns left of the one being dragged and refuses widths that
        /// would pass the tree's client width. With columns 100 and 80, client width 300 and
        /// Padding 1, dragging column 2 to 150 gives 180+150=330&gt;300. NewWidth is then set to
        /// 300-180-4=116 and the change is cancelled.
        /// </summary>
        private void OnListViewColumnWidthChanging(object sender, ColumnWidthChangingEventArgs e)
        {
            if (_columnChangingWatch == null)
            {
                _columnChangingWatch = new Timer();
                _columnChangingWatch.Tick += OnChangingWatchTick;
                _columnChangingWatch.Interval = ColumnChangingRefreshTimeout;
            }

            // An open cell editor would be left at the old column position, so it is closed before
            // the widths move.
            _treeView.EndEdit();

            int cw = 0;
            for (int i = 0; i < e.ColumnIndex; i++)
                cw += _columns[i].Width;

            if (cw + e.NewWidth > _treeView.ClientSize.Width)
            {
                e.NewWidth = _treeView.ClientSize.Width - cw - Padding.Horizontal * 2;
                e.Cancel = true;
                return;
            }

            // Each event stops the timer, so the refresh runs ColumnChangingRefreshTimeout
            // milliseconds after the latest width change.
            _columnChangingWatch.Stop();

            // stop and restart the timer only when the width really changed, not when the mouse simply moves
            if (_columnChangingLastWidth != e.NewWidth)
            {
                _columnChangingWatch.Start();
                _columnChangingLastWidth = e.NewWidth;
            }
        }

        private void OnChangingWatchTick(object sender, EventArgs e)
        {
            RefreshOnListViewColumnWidthChanging();
        }

        /// <summary>
        /// Root rows live directly in the inner tree view's collection, so they are removed through
        /// their TreeNode; child rows go through their parent's node collection.
        /// </summary>
        public virtual void RemoveNode(TreeViewListNode node)
        {
            if (node == null)
                throw new ArgumentNullException("node");

            if (node.Parent == null)
                _treeView.Nodes.Remove(node._node);
            else
                node.Parent.Nodes.Remove(node);
        }

        /// <summary>
        /// Runs once per pause in a drag; stopping the timer keeps it from firing again until the
        /// width changes once more.
        /// </summary>
        private void RefreshOnListViewColumnWidthChanging()
        {
            // update hsb state and stop timer
            UpdateHScrollbar();
            _treeView.Focus();
            _treeView.Invalidate();
            _columnChangingWatch.Stop();
        }

        #endregion

        #region TreeView Events

        /// <summary>
        /// Shifts tree and header left by the scroll value and widens them by the same amount, so
        /// their right edges stay at the control's right side. With Value 50, Width 300 and Padding
        /// 1, both sit at X -50 with width 348. When the bar is hidden the handler does nothing, so
        /// the reset to 0 in UpdateHScrollbar does not move anything here.
        /// </summary>
        private void OnHScrollBarValueChanged(object sender, EventArgs e)
        {
            if (!_hs.Visible)
                return;

            _treeView.Location = new Point(-_hs.Value, _treeView.Top);
            _treeView.Size = new Size(_hs.Value + Width - Padding.Horizontal, _treeView.Height);
            _listView.Location = new Point(_treeView.Left, _listView.Top);
            _listView.Size = new Size(_treeView.Width, _listView.Height);
        }

        #endregion

        #region Scroll

        /// <summary>
        /// Compares the total column width with the tree's visible width. Subtracting a negative
        /// Left adds back the current scroll offset.
        /// </summary>
        internal void UpdateHScrollbar()
        {
            int visibleWidth = _treeView.ClientSize.Width;
            int columnsWidth = _columns.Sum(column => column.Width);
            if (_treeView.Left < 0)
                columnsWidth -= _treeView.Left;

            // Everything fits: hide the bar, undo any offset and lay out again so the tree takes
            // the freed height.
            if (columnsWidth < visibleWidth) // hide
            {
                if (!_hs.Visible)
                    return;
                _hs.Visible = false;
                _hs.Value = 0;
                _treeView.Left = 0;
                _listView.Left = 0;

                LayoutControls();
                return;
            }

            // else, show
            _hs.Maximum = columnsWidth;
            _hs.LargeChange = visibleWidth;

            if (_hs.Visible)
                return;
            _hs.Visible = true;

            LayoutControls();
        }

        #endregion

        #region Columns

        public ITreeViewListNode GetNodeAt(Point point)
        {
            return GetNodeAt(point.X, point.Y);
        }

        /// <summary>
        /// The tree sits below the header, so y is moved up by the header height before hit-testing
        /// the tree.
        /// </summary>
        public ITreeViewListNode GetNodeAt(int x, int y)
        {
            return _treeView.GetTreeViewListNodeAt(x, y - _listView.HeaderHeight);
        }

        /// <summary>
        /// Walks the cumulative column widths. With widths 100, 80 and 120, x=150 passes 100 and
        /// falls below 180, giving column 1. x at or left of 0 gives the first column, and x past
        /// the total gives the last. It assumes _listView.Columns and _columns list the same
        /// columns in the same order.
        /// </summary>
        internal TreeViewListColumn GetColumn(int x)
        {
            if (_columns.Count == 0)
                return null;
            if (x <= 0)
                return _columns[0];

            int cx = 0;
            for (int i = 0; i < _listView.Columns.Count; i++)
            {
                cx += _listView.Columns[i].Width;
                if (x < cx)
                    return _columns[i];
            }
            return _columns[_columns.Count - 1];
        }

        #endregion

        #region Drawing

        /// <summary>
        /// Called for each row the inner tree paints. It adds an optional horizontal stub line
        /// where the node has no image, then paints every subitem cell right of the first column,
        /// which the tree draws itself.
        /// </summary>
        internal void DrawNode(Graphics g, TreeNode node, Rectangle rowBounds, Pen linePen)
        {
            if (GridLines && node.ImageIndex <= 0 && ImageList != null)
            {
                // Stub line centred on the image slot left of the label. With a 16-pixel image and
                // label left 40, x=29 and the line runs from 22 to 37 at the row's middle.
                int sz = ImageList.ImageSize.Width;
                int x = node.Bounds.Left - 3 - sz / 2;
                int y = (rowBounds.Top + rowBounds.Bottom) / 2;
                g.DrawLine(linePen, 1 + x - sz / 2, y, x + sz / 2, y);
            }

            if (_columns.Count == 0)
                return;

            if (node == null)
                return;

            var tn = (TreeViewListNode)node.Tag;
            if (tn == null)
                return;

            // node is handled by the main tree view, only subitems are handled here
            var bounds = new Rectangle(rowBounds.X + _columns[0].Width,
                rowBounds.Y,
                rowBounds.Width - _columns[0].Width,
                rowBounds.Height);

            // we paint all background ourselves
            g.FillRectangle(Brushes.White, bounds);
            if (GridLines)
            {
                // horizontal lines
                g.DrawLine(SystemPens.Control, 0, bounds.Bottom, bounds.Right, bounds.Bottom);
                g.DrawLine(SystemPens.Control, 0, bounds.Top, bounds.Right, bounds.Top);
            }
            var font = node.NodeFont ?? _treeView.Font;

            // Measured once with the row's font and reused for every row until ItemHeight is set
            // again.
            if (_textHeight < 0)
                _textHeight = (int)g.MeasureString("I", font).Height;

            // Column i shows SubItems[i-1]; the loop stops at the first column the row has no
            // subitem for.
            for (int i = 1; i < _columns.Count; i++)
            {
                if (i > tn.SubItems.Count)
                    return;

                var subItem = tn.SubItems[i - 1];
                string text;
                // A cell with an error shows InvalidText instead of Text, in the error colours.
                if (subItem.Error != null)
                {
                    text = subItem.InvalidText;
                }
                else
                {
                    text = subItem.Text;
                }

                bounds.Width = _listView.Columns[i].Width;
                if (GridLines)
                    g.DrawRectangle(SystemPens.Control, bounds);

                var flags = TextFormatFlags.EndEllipsis;
                switch (_listView.Columns[i].TextAlign)
                {
                    case HorizontalAlignment.Center:
                        flags = flags | TextFormatFlags.HorizontalCenter;
                        break;
                    case HorizontalAlignment.Right:
                        flags = flags | TextFormatFlags.Right;
                        break;
                }

                // Centres the text vertically: a 20-pixel row with 13-pixel text is moved down 3
                // pixels. The offset is undone before moving to the next column.
                int vTxtOffset = (bounds.Height - _textHeight) / 2;
                bounds.Y += vTxtOffset;

                Color foreColor;
                Color backColor;

                if (subItem.Error != null)
                {
                    foreColor = ErrorForeColor;
                    backColor = ErrorBackColor;
                }
                else
                {
                    foreColor = node.ForeColor;
                    backColor = node.BackColor;
                }

                // The selection fill is inset 3 pixels from the cell's left edge. It uses the
                // error back colour, the system highlight when the tree has focus, or the control
                // colour when it does not.
                if (subItem.Selected)
                {
                    var subbounds = new Rectangle(bounds.Location, bounds.Size);
                    subbounds.X += 3;
                    subbounds.Width -= 3;
                    if (subItem.Error != null)
                    {
                        g.FillRectangle(new SolidBrush(ErrorBackColor), subbounds);
                    }
                    else if (_treeView.Focused)
                    {
                        g.FillRectangle(SystemBrushes.Highlight, subbounds);
                    }
                    else
                    {
                        g.FillRectangle(SystemBrushes.Control, subbounds);
                    }

                    TextRenderer.DrawText(g, text, font, bounds, SystemColors.HighlightText, flags);
                }
                else
                {
                    if (subItem.Error != null)
                    {
                        g.FillRectangle(new SolidBrush(ErrorBackColor), bounds);
                    }

                    // Unselected text is drawn with its background colour, which is the row's, or
                    // the error colours when the cell has an error.
                    TextRenderer.DrawText(g, text, font, bounds, foreColor, backColor, flags);
                }

                bounds.Y -= vTxtOffset;
                bounds.Offset(_listView.Columns[i].Width, 0);
            }
        }

        #endregion

        #region Design

        /// <summary>
        /// Colours for subitem cells whose Error is set, both for the cell background and for the
        /// text.
        /// </summary>
        [Category("Appearance")]
        public Color ErrorForeColor { get; set; }
        public Color ErrorBackColor { get; set; }

        [Category("Appearance")]
        public bool GridLines
        {
            get
            {
                return _listView.GridLines;
            }
            set
            {
                _listView.GridLines = value;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Setting the row height forces the cached text height to be measured again on the next
        /// paint.
        /// </summary>
        [Category("Appearance")]
        public int ItemHeight
        {
            get { return _treeView.ItemHeight; }
            set
            {
                _treeView.ItemHeight = value;
                _textHeight = -1;
            }
        }

        [Category("Behavior")]
        public ImageList ImageList
        {
            get { return _treeView.ImageList; }
            set { _treeView.ImageList = value; }
        }

        [Category("Behavior")]
        public bool AutoResizeFirstColumn { get; set; }

        [Category("Behavior")]
        public bool ShowErrorToolTips { get; set; }

        [Category("Behavior")]
        public bool AutoEdit { get; set; }

        /// <summary>
        /// The default matches the value set in the constructor.
        /// </summary>
        [Category("Behavior")]
        [DefaultValue(200)]
        public int ColumnChangingRefreshTimeout { get; set; }

        [Category("Behavior")]
        public bool AutoAddsColumns { get; set; }

        [Category("Behavior")]
        public TreeViewListColumnCollection Columns
        {
            get
            {
                return _columns;
            }
        }

        [Category("Behavior")]
        public TreeViewListNodeCollection Nodes
        {
            get
            {
                return _nodes;
            }
        }

        #endregion

        #region WinForms design-time editor support

        /// <summary>
        /// All three editor-service calls are handed to the inner tree view, which hosts the cell
        /// editors.
        /// </summary>
        void IWindowsFormsEditorService.CloseDropDown()
        {
            ((IWindowsFormsEditorService) _treeView).CloseDropDown();
        }

        void IWindowsFormsEditorService.DropDownControl(Control control)
        {
            ((IWindowsFormsEditorService) _treeView).DropDownControl(control);
        }

        DialogResult IWindowsFormsEditorService.ShowDialog(Form dialog)
        {
            return ((IWindowsFormsEditorService) _treeView).ShowDialog(dialog);
        }

        #endregion
    }
}
