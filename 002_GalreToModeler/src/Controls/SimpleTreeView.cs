/*
 * Shows a tree of SimpleTreeViewNode objects as stacked rows, one SimpleTreeViewNodeElement per
 * visible node, each ItemHeight tall and shifted right by its depth. Nodes learn their tree
 * through Attach when they are put under a parent, and children added earlier are moved to a
 * collection bound to that tree. AddVisibleNode and RemoveVisibleNode keep the row elements in the
 * visual children, while VisibleNodes recomputes display order from IsVisible and IsExpanded each
 * time. Row lookups, layout and mouse hit tests all walk that order and so stay in step.
 * WpfImageLibrary converts the model library's images for the node rows and caches them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GalreTo.Model.Design;

namespace GalreTo.Modeler.Controls
{
    /// <summary>
    /// A light tree drawn row by row: each visible node is one SimpleTreeViewNodeElement, indented
    /// by its depth. Clicking the plus/minus area expands or collapses a node, F2 or a double click
    /// on the selected node edits its text.
    /// </summary>
    public class SimpleTreeView : FrameworkElement, ISimpleTreeViewParentNode
    {
        /// <summary>
        /// Horizontal step per depth level in device-independent pixels: a node at Level 2 starts
        /// at x = 24.
        /// </summary>
        private const double Indent = 12;
        /// <summary>
        /// The visual children: only elements added here are rendered, because VisualChildrenCount
        /// and GetVisualChild read this collection.
        /// </summary>
        private readonly VisualCollection _elements;
        /// <summary>
        /// Nodes whose element is currently in _elements; HashSet.Add and Remove return false on a
        /// repeat, which keeps an element from being added or removed twice.
        /// </summary>
        private readonly HashSet<SimpleTreeViewNode> _visibleNodes = new HashSet<SimpleTreeViewNode>();
        private SimpleTreeViewNode _selectedNode;

        public event EventHandler<SimpleTreeViewNodeEventArgs> NodeChanged;
        public event EventHandler<SimpleTreeViewNodeEventArgs> SelectedNodeChanged;
        public event EventHandler<SimpleTreeViewNodeEventArgs> NodeDoubleClick;

        public SimpleTreeView()
        {
            _elements = new VisualCollection(this);
            // The tree itself is the parent of the root collection, so root nodes attach directly
            // to it and get Level 0.
            ChildNodes = new SimpleTreeViewNodeCollection(this, null);
            ItemHeight = 18;
            FontFamily = new FontFamily("Segoe UI");
            FontSize = 12;
            FontStyle = FontStyles.Normal;
            FontWeight = FontWeights.Normal;
            FontStretch = FontStretches.Normal;
            Foreground = Brushes.Black;
            // Keyboard focus is needed for OnKeyDown to receive F2.
            Focusable = true;
        }

        public SimpleTreeViewNodeCollection ChildNodes { get; private set; }

        /// <summary>
        /// The tree is the top of the parent chain; Level stops counting here because the tree is
        /// not a SimpleTreeViewNode.
        /// </summary>
        ISimpleTreeViewParentNode ISimpleTreeViewParentNode.ParentNode
        {
            get { return null; }
        }

        public Rect Bounds
        {
            get { return new Rect(RenderSize); }
        }

        public double ItemHeight { get; set; }

        public FontFamily FontFamily { get; set; }

        public double FontSize { get; set; }

        public FontStyle FontStyle { get; set; }

        public FontWeight FontWeight { get; set; }

        public FontStretch FontStretch { get; set; }

        public Brush Foreground { get; set; }

        /// <summary>
        /// The in-place editor while a node is edited.
        /// </summary>
        public TextBox Editor { get; internal set; }

        public SimpleTreeViewNode SelectedNode
        {
            get { return _selectedNode; }
            // Assigning the same node returns early without raising the event. Otherwise the old
            // node is unselected, the new one is selected and its row focused, and the tree is
            // redrawn. Null clears the selection and still raises SelectedNodeChanged with a null
            // node.
            set
            {
                if (_selectedNode == value)
                    return;

                if (_selectedNode != null)
                {
                    _selectedNode.IsSelected = false;
                }
                _selectedNode = value;
                if (_selectedNode != null)
                {
                    _selectedNode.IsSelected = true;
                    if (_selectedNode.Element != null)
                    {
                        _selectedNode.Element.Focus();
                    }
                }
                InvalidateVisual();

                // The handler is copied to a local so that an unsubscribe between the null check
                // and the call cannot leave it null.
                EventHandler<SimpleTreeViewNodeEventArgs> handler = SelectedNodeChanged;
                if (handler != null)
                {
                    handler(this, new SimpleTreeViewNodeEventArgs(_selectedNode));
                }
            }
        }

        /// <summary>
        /// The visible nodes in display order.
        /// </summary>
        public IEnumerable<SimpleTreeViewNode> VisibleNodes
        {
            // A new list is built on each read, depth-first with parents before children. A node
            // with IsVisible false is skipped together with its whole subtree, and a collapsed
            // node's children are left out. For example, A (expanded) with children B and C, then
            // D, gives A, B, C, D.
            get
            {
                List<SimpleTreeViewNode> list = new List<SimpleTreeViewNode>();
                CollectVisible(ChildNodes, list);
                return list;
            }
        }

        private void CollectVisible(SimpleTreeViewNodeCollection nodes, List<SimpleTreeViewNode> list)
        {
            foreach (SimpleTreeViewNode node in nodes)
            {
                if (!node.IsVisible)
                    continue;

                list.Add(node);
                if (node.IsExpanded)
                {
                    CollectVisible(node.ChildNodes, list);
                }
            }
        }

        internal void AddVisibleNode(SimpleTreeViewNode node)
        {
            // Guards against a duplicate add.
            if (!_visibleNodes.Add(node))
                return;

            // The element is created once and kept; RemoveVisibleNode leaves node.Element set, so
            // a later re-add reuses it.
            if (node.Element == null)
            {
                node.Element = new SimpleTreeViewNodeElement(node);
            }
            _elements.Add(node.Element);
            InvalidateMeasure();
        }

        internal void RemoveVisibleNode(SimpleTreeViewNode node)
        {
            if (!_visibleNodes.Remove(node))
                return;

            _elements.Remove(node.Element);
            InvalidateMeasure();
        }

        protected internal virtual void OnNodeChanged(SimpleTreeViewNode node)
        {
            EventHandler<SimpleTreeViewNodeEventArgs> handler = NodeChanged;
            if (handler != null)
            {
                handler(this, new SimpleTreeViewNodeEventArgs(node));
            }
        }

        protected virtual void OnNodeDoubleClick(SimpleTreeViewNode node)
        {
            EventHandler<SimpleTreeViewNodeEventArgs> handler = NodeDoubleClick;
            if (handler != null)
            {
                handler(this, new SimpleTreeViewNodeEventArgs(node));
            }
        }

        /// <summary>
        /// The visible node whose row holds the point (in this element's coordinates), or null.
        /// </summary>
        public SimpleTreeViewNode GetNodeAt(Point point)
        {
            // Points above the tree and a zero or negative ItemHeight yield no row, so the
            // division below never runs with a zero divisor.
            if (point.Y < 0 || ItemHeight <= 0)
                return null;

            // The row index comes from integer truncation: with ItemHeight 18, Y = 40 gives row 2,
            // the third visible node. A row past the last visible node returns null.
            int row = (int)(point.Y / ItemHeight);
            int i = 0;
            foreach (SimpleTreeViewNode node in VisibleNodes)
            {
                if (i++ == row)
                    return node;
            }
            return null;
        }

        /// <summary>
        /// The vertical middle of the node's row, or NaN when it is not visible.
        /// </summary>
        public double GetNodeCenterY(SimpleTreeViewNode node)
        {
            int i = 0;
            foreach (SimpleTreeViewNode visible in VisibleNodes)
            {
                // The middle of the row is its index times the height plus half a row: the third
                // visible node with ItemHeight 18 gives 2 * 18 + 9 = 45.
                if (visible == node)
                    return i * ItemHeight + ItemHeight / 2;
                i++;
            }
            return double.NaN;
        }

        /// <summary>
        /// Draws the expand (plus) or collapse (minus) box.
        /// </summary>
        public static void RenderPlusOrMinus(DrawingContext drawingContext, Point location, double size, bool expanded, bool highlighted)
        {
            if (drawingContext == null)
                throw new ArgumentNullException("drawingContext");

            // A highlighted box is drawn in blue instead of gray.
            Pen pen = new Pen(highlighted ? Brushes.RoyalBlue : Brushes.Gray, 1);
            Rect box = new Rect(location, new Size(size, size));
            drawingContext.DrawRectangle(Brushes.White, pen, box);
            // The horizontal bar, inset 2 from each side, is always drawn and forms the minus. The
            // vertical bar is added only when collapsed, turning it into a plus.
            double middle = location.Y + size / 2;
            drawingContext.DrawLine(pen, new Point(location.X + 2, middle), new Point(location.X + size - 2, middle));
            if (!expanded)
            {
                double center = location.X + size / 2;
                drawingContext.DrawLine(pen, new Point(center, location.Y + 2), new Point(center, location.Y + size - 2));
            }
        }

        protected override int VisualChildrenCount
        {
            get { return _elements.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return _elements[index];
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // The desired width is the widest indented row and the height is one ItemHeight per
            // visible node. A Level 1 element 80 wide needs 12 + 80 = 92.
            double width = 0;
            double height = 0;
            foreach (SimpleTreeViewNode node in VisibleNodes)
            {
                Size size = node.Element.Size;
                node.Element.Measure(size);
                width = Math.Max(width, node.Level * Indent + size.Width);
                height += ItemHeight;
            }
            return new Size(width, height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double y = 0;
            foreach (SimpleTreeViewNode node in VisibleNodes)
            {
                Size size = node.Element.Size;
                // Each row is placed at its indent and stretched to fill the rest of the final
                // width. It is never narrower than its element's own size, so long text can extend
                // past the tree's right edge.
                node.Element.Arrange(new Rect(new Point(node.Level * Indent, y), new Size(Math.Max(size.Width, finalSize.Width - node.Level * Indent), ItemHeight)));
                y += ItemHeight;
            }
            return finalSize;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // The order of checks matters. A click on the plus/minus box only toggles expansion,
            // without selecting. A double click raises NodeDoubleClick without changing the
            // selection. A plain click selects. The first click of a double click arrives with
            // ClickCount 1 and so selects the node.
            base.OnMouseLeftButtonDown(e);
            Point point = e.GetPosition(this);
            SimpleTreeViewNode node = GetNodeAt(point);
            if (node == null)
                return;

            // Nodes without children have no box. The indent is subtracted so the element tests an
            // x relative to its own row start.
            if (node.ChildNodes.Count > 0 && node.Element.IsInPlusMinusArea(point.X - node.Level * Indent))
            {
                node.IsExpanded = !node.IsExpanded;
                e.Handled = true;
                return;
            }

            if (e.ClickCount == 2)
            {
                OnNodeDoubleClick(node);
                e.Handled = true;
                return;
            }

            SelectedNode = node;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // F2 starts an edit only when a node is selected and not already being edited.
            if (e.Key == Key.F2 && SelectedNode != null && !SelectedNode.IsEdited)
            {
                SelectedNode.BeginEdit();
                e.Handled = true;
            }
        }
    }

    /// <summary>
    /// A node of a SimpleTreeView: text, optional image (or brush swatch), child nodes.
    /// </summary>
    public class SimpleTreeViewNode : ISimpleTreeViewParentNode
    {
        /// <summary>
        /// Created on first access of ChildNodes, so leaf nodes carry no collection.
        /// </summary>
        private SimpleTreeViewNodeCollection _childNodes;
        private ISimpleTreeViewParentNode _parent;
        private bool _isExpanded;
        private string _text;
        private FormattedText _formattedText;
        private TextDecorationCollection _textDecorations = new TextDecorationCollection();

        public SimpleTreeViewNode()
        {
        }

        public SimpleTreeViewNode(string text)
        {
            _text = text;
        }

        public SimpleTreeView TreeView { get; private set; }

        public ISimpleTreeViewParentNode ParentNode
        {
            get { return _parent; }
        }

        public SimpleTreeViewNodeCollection ChildNodes
        {
            get
            {
                // The collection takes the current TreeView, which is null before Attach; Attach
                // rebuilds it once the node joins a tree.
                if (_childNodes == null)
                {
                    _childNodes = new SimpleTreeViewNodeCollection(TreeView, this);
                }
                return _childNodes;
            }
        }

        /// <summary>
        /// Depth below the tree's root nodes (0 for a root node).
        /// </summary>
        public int Level
        {
            get
            {
                // Counts the SimpleTreeViewNode ancestors: a root node gives 0 and a grandchild of
                // a root gives 2. A detached node with a null parent gives 0.
                int level = 0;
                ISimpleTreeViewParentNode parent = _parent;
                while (parent is SimpleTreeViewNode)
                {
                    level++;
                    parent = parent.ParentNode;
                }
                return level;
            }
        }

        public int Index { get; internal set; }

        public object Tag { get; set; }

        internal SimpleTreeViewNodeElement Element { get; set; }

        public Rect Bounds
        {
            get
            {
                // A node outside a tree, hidden, or under a collapsed ancestor (GetNodeCenterY
                // returns NaN) has empty bounds.
                if (TreeView == null || !IsVisible)
                    return Rect.Empty;

                double y = TreeView.GetNodeCenterY(this);
                if (double.IsNaN(y))
                    return Rect.Empty;

                // The full-width row strip around the centre: a centre of 45 with ItemHeight 18
                // gives top 36, height 18.
                return new Rect(0, y - TreeView.ItemHeight / 2, TreeView.ActualWidth, TreeView.ItemHeight);
            }
        }

        #region Display

        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                // Changing the text changes the row width, so the cached FormattedText is dropped
                // and the tree is re-measured.
                Invalidate();
            }
        }

        public ImageSource Image { get; set; }

        public Brush ImageBrush { get; set; }

        /// <summary>
        /// The font properties fall back to fixed defaults while the node has no tree. They are
        /// virtual so a subclass can restyle a node; ModelTreeViewNode makes headers bold this way.
        /// </summary>
        public virtual Brush Foreground
        {
            get { return TreeView == null ? Brushes.Black : TreeView.Foreground; }
        }

        public virtual FontFamily FontFamily
        {
            get { return TreeView == null ? new FontFamily("Segoe UI") : TreeView.FontFamily; }
        }

        public virtual double FontSize
        {
            get { return TreeView == null ? 12 : TreeView.FontSize; }
        }

        public virtual FontStyle FontStyle
        {
            get { return TreeView == null ? FontStyles.Normal : TreeView.FontStyle; }
        }

        public virtual FontWeight FontWeight
        {
            get { return TreeView == null ? FontWeights.Normal : TreeView.FontWeight; }
        }

        public virtual FontStretch FontStretch
        {
            get { return TreeView == null ? FontStretches.Normal : TreeView.FontStretch; }
        }

        /// <summary>
        /// A copy of the node's own decorations (the renderer adds the highlight underline to it).
        /// </summary>
        public TextDecorationCollection TextDecorations
        {
            // Callers get a copy, so the renderer can add its highlight underline without altering
            // the stored decorations.
            get { return new TextDecorationCollection(_textDecorations); }
            // Null is stored as an empty collection so FormattedText can always apply it.
            set { _textDecorations = value ?? new TextDecorationCollection(); Invalidate(); }
        }

        public FormattedText FormattedText
        {
            get
            {
                // Built on first use from the current font properties and decorations; Invalidate
                // and Attach discard it so it is rebuilt.
                if (_formattedText == null)
                {
                    _formattedText = new FormattedText(_text ?? string.Empty, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                        new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), FontSize, Foreground);
                    _formattedText.SetTextDecorations(_textDecorations);
                }
                return _formattedText;
            }
        }

        protected void Invalidate()
        {
            _formattedText = null;
            if (Element != null)
            {
                Element.InvalidateVisual();
            }
            if (TreeView != null)
            {
                TreeView.InvalidateMeasure();
            }
        }

        #endregion

        #region State

        public bool IsVisible { get; internal set; }

        public bool IsSelected { get; internal set; }

        public bool IsHighlighted { get; set; }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                // Setting the same value does nothing. The children's visibility is pushed through
                // the collection only when children exist, the node is in a tree and the node
                // itself is visible. Otherwise only the flag is stored, which VisibleNodes reads
                // anyway.
                if (_isExpanded == value)
                    return;

                _isExpanded = value;
                if (_childNodes != null && TreeView != null && IsVisible)
                {
                    _childNodes.UpdateVisibleNodes(value);
                }
                if (Element != null)
                {
                    Element.InvalidateVisual();
                }
            }
        }

        #endregion

        #region Tree

        internal void Attach(ISimpleTreeViewParentNode parent)
        {
            // The parent is recorded even when the tree is unchanged; the rest only runs when the
            // node moves to a different tree.
            _parent = parent;
            // The parent must be the tree or another node; any other ISimpleTreeViewParentNode
            // makes this cast throw InvalidCastException.
            SimpleTreeView treeView = parent as SimpleTreeView ?? ((SimpleTreeViewNode)parent).TreeView;
            if (treeView == TreeView)
                return;

            TreeView = treeView;
            // The font properties now come from the new tree, so the cached text must be rebuilt.
            _formattedText = null;
            if (_childNodes != null)
            {
                // the children were added before the node had a tree: move them to a collection of it
                List<SimpleTreeViewNode> children = new List<SimpleTreeViewNode>(_childNodes);
                // The children are re-added one by one to a collection bound to the new tree.
                _childNodes = new SimpleTreeViewNodeCollection(TreeView, this);
                foreach (SimpleTreeViewNode child in children)
                {
                    _childNodes.Add(child);
                }
            }
        }

        internal void Detach()
        {
            // Only the parent link is cleared; TreeView keeps its last value.
            _parent = null;
        }

        #endregion

        #region Editing

        public bool IsEdited { get; private set; }

        private string _textBeforeEdit;

        public void BeginEdit()
        {
            // Editing needs a row element, so a node that has never been shown cannot enter edit
            // mode.
            if (IsEdited || Element == null)
                return;

            // The text is saved here for CancelEdit to restore.
            _textBeforeEdit = _text;
            IsEdited = true;
            Element.CreateEditor(_text);
            TreeView.InvalidateMeasure();
        }

        /// <summary>
        /// Keeps the edited text.
        /// </summary>
        public virtual void EndEdit()
        {
            if (!IsEdited)
                return;

            IsEdited = false;
            // The new text is read from the tree's shared editor; assigning through Text clears
            // the cached text and re-measures. Editor itself is cleared only by
            // InternalCloseEditor.
            if (TreeView != null && TreeView.Editor != null)
            {
                Text = TreeView.Editor.Text;
            }
        }

        public virtual void CancelEdit()
        {
            IsEdited = false;
            // Restores the text saved by the last BeginEdit.
            Text = _textBeforeEdit;
        }

        internal void InternalAdaptEditor(TextBox editor)
        {
            AdaptEditor(editor);
        }

        internal void InternalCloseEditor(TextBox editor)
        {
            // The subclass hook runs first, then the tree drops its editor reference so Editor no
            // longer reports an edit in progress.
            CloseEditor(editor);
            if (TreeView != null)
            {
                TreeView.Editor = null;
            }
        }

        protected virtual void AdaptEditor(TextBox editor)
        {
        }

        protected virtual void CloseEditor(TextBox editor)
        {
        }

        #endregion

        /// <summary>
        /// A drawing hook that receives a drawing context and the row element; ModelTreeViewNode
        /// overrides it to draw its relation mark.
        /// </summary>
        protected internal virtual void OnBeginRenderElement(DrawingContext drawingContext, UIElement element)
        {
        }

        protected internal virtual AutomationPeer OnCreateAutomationPeer()
        {
            return null;
        }

        public override string ToString()
        {
            // Nodes without text fall back to the type name from object.ToString.
            return _text ?? base.ToString();
        }
    }

    /// <summary>
    /// The model library's images as WPF images, converted once.
    /// </summary>
    public static class WpfImageLibrary
    {
        /// <summary>
        /// A static cache shared by all trees and keyed by library index. A missing image is stored
        /// as null, so the library is not asked again for that index.
        /// </summary>
        private static readonly Dictionary<ImageLibraryIndex, ImageSource> _images = new Dictionary<ImageLibraryIndex, ImageSource>();

        public static ImageSource GetImage(ImageLibraryIndex index)
        {
            ImageSource image;
            if (_images.TryGetValue(index, out image))
                return image;

            // The System.Drawing image is saved as PNG into memory and decoded by BitmapImage.
            // OnLoad reads the whole stream during EndInit, so the stream can be disposed
            // afterwards. Freeze makes the image immutable so it can be shared.
            System.Drawing.Image bitmap = ImageLibrary.GetImage(index);
            if (bitmap != null)
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                    stream.Position = 0;
                    BitmapImage wpfImage = new BitmapImage();
                    wpfImage.BeginInit();
                    wpfImage.CacheOption = BitmapCacheOption.OnLoad;
                    wpfImage.StreamSource = stream;
                    wpfImage.EndInit();
                    wpfImage.Freeze();
                    image = wpfImage;
                }
            }

            // Stored even when null, which makes later calls for this index return from the cache.
            _images[index] = image;
            return image;
        }
    }
}
