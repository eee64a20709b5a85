using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GalreTo.Model;
using GalreTo.Modeler.Controls;
using GalreTo.Modeler.Design;
using GalreTo.Modeler.Utilities;

namespace GalreTo.Modeler.Surface
{
    /// <summary>
    /// A box for a model type: a header with the type's label over the tree of its members. The
    /// tree is built by the derived shape (BuildTreeView) the first time the shape is measured
    /// and again on RebuildTreeView. Tree nodes can be dragged to other shapes (links), double
    /// clicked (editor) or Ctrl+double clicked (navigation to the type they refer to).
    /// </summary>
    public abstract class ContainerShape : Shape
    {
        private readonly Border _border;
        private readonly TextBlock _header;
        private bool _treeViewBuilt;
        private string _label;
        private ModelTreeViewNode _highlightedNode;

        protected ContainerShape(ModelerSurface surface)
            : base(surface)
        {
            TreeViewRenderOptions = ModelTreeViewRenderOptions.Default;

            TreeView = new ModelTreeView(this);
            TreeView.Margin = new Thickness(4, 2, 4, 4);
            TreeView.NodeDoubleClick += OnTreeViewNodeDoubleClick;
            TreeView.SelectedNodeChanged += OnTreeViewSelectedNodeChanged;
            TreeView.MouseMove += OnTreeViewMouseMove;
            TreeView.MouseLeave += OnTreeViewMouseLeave;

            _header = new TextBlock();
            _header.Margin = new Thickness(6, 3, 6, 3);
            _header.FontWeight = FontWeights.Bold;
            DockPanel.SetDock(_header, Dock.Top);

            DockPanel panel = new DockPanel();
            panel.Children.Add(_header);
            panel.Children.Add(TreeView);

            _border = new Border();
            _border.CornerRadius = new CornerRadius(4);
            _border.BorderThickness = new Thickness(1);
            _border.Child = panel;
            AddVisualChild(_border);
        }

        #region Parts

        public ModelTreeView TreeView { get; private set; }

        public Border Border
        {
            get { return _border; }
        }

        public ModelTreeViewRenderOptions TreeViewRenderOptions { get; set; }

        /// <summary>
        /// The header text.
        /// </summary>
        public virtual string Label
        {
            get { return _label; }
            set { _label = value; }
        }

        /// <summary>
        /// Styles the header format produced, if any.
        /// </summary>
        public virtual IEnumerable<FormatEvaluator.WpfStyle> FormatStyles
        {
            get { return null; }
        }

        public virtual double HeaderFontSize
        {
            get { return 12; }
        }

        public virtual FontFamily HeaderFontFamily
        {
            get { return new FontFamily("Segoe UI"); }
        }

        public virtual Brush DefaultBackground
        {
            get { return Brushes.WhiteSmoke; }
        }

        public virtual Brush DefaultHighlightedBackground
        {
            get { return Brushes.LightYellow; }
        }

        public virtual Brush DefaultHeaderForeground
        {
            get { return Brushes.Black; }
        }

        /// <summary>
        /// The shape's own background (custom property "Background"), else the default one.
        /// </summary>
        public Brush Background
        {
            get
            {
                string text = GetCustomPropertyValue<string>("Background", null);
                Brush brush = string.IsNullOrEmpty(text) ? null : BrushEditorForm.Deserialize(text);
                if (brush != null)
                    return brush;

                return IsHightlighted ? DefaultHighlightedBackground : DefaultBackground;
            }
        }

        /// <summary>
        /// The shape's own border brush (custom property "BorderBrush"), else a grey one.
        /// </summary>
        public Brush BorderBrush
        {
            get
            {
                string text = GetCustomPropertyValue<string>("BorderBrush", null);
                Brush brush = string.IsNullOrEmpty(text) ? null : BrushEditorForm.Deserialize(text);
                return brush ?? Brushes.DimGray;
            }
        }

        public virtual bool CanDragTreeViewNode
        {
            get { return false; }
        }

        public override bool IsLinksObstacle
        {
            get { return true; }
        }

        public override bool IsHightlighted
        {
            get { return base.IsHightlighted; }
            set
            {
                base.IsHightlighted = value;
                _border.Background = Background;
            }
        }

        public override void SetCustomPropertyValue(string name, object value)
        {
            base.SetCustomPropertyValue(name, value);
            if (name == "Background" || name == "BorderBrush")
            {
                _border.Background = Background;
                FinishBorder(_border);
            }
        }

        #endregion

        #region Tree

        protected abstract void BuildTreeView();

        public void RebuildTreeView()
        {
            _treeViewBuilt = true;
            BuildTreeView();
        }

        /// <summary>
        /// Measures again after the tree changed, once the dispatcher is free, and redraws the
        /// links that follow the rows.
        /// </summary>
        protected void DispatchInvalidateScroll()
        {
            WpfUtilities.BeginInvoke(this, delegate
            {
                InvalidateMeasure();
                Surface.ScrollCanvas.InvalidateMeasure();
                UpdateLayout();
                InvalidateLinks();
            });
        }

        /// <summary>
        /// Shows the current label in the header.
        /// </summary>
        public void UpdateLabel()
        {
            _header.Text = Label;
            _header.FontSize = HeaderFontSize;
            _header.FontFamily = HeaderFontFamily;
            _header.Foreground = DefaultHeaderForeground;
        }

        /// <summary>
        /// The visible tree node showing the model node, or null.
        /// </summary>
        public ModelTreeViewNode GetVisibleTreeViewNode(object modelNode)
        {
            return TreeView.GetVisibleNode(modelNode);
        }

        /// <summary>
        /// The tree node under the point (tree view coordinates), or null.
        /// </summary>
        public SimpleTreeViewNode GetTreeViewNodeAt(Point point)
        {
            return TreeView.GetNodeAt(point);
        }

        /// <summary>
        /// Where a link to the model node's row leaves the shape, as a ratio of the shape's height;
        /// the default when the row is not visible.
        /// </summary>
        public double GetTreeViewNodeAnchor(object modelNode, double defaultRatio)
        {
            ModelTreeViewNode node = GetVisibleTreeViewNode(modelNode);
            double height = RenderSize.Height;
            if (node == null || height <= 0 || !TreeView.IsVisible)
                return defaultRatio;

            double y = TreeView.GetNodeCenterY(node);
            if (double.IsNaN(y))
                return defaultRatio;

            Point point = TreeView.TranslatePoint(new Point(0, y), this);
            return Math.Max(0, Math.Min(1, point.Y / height));
        }

        /// <summary>
        /// Expands the way to the node's row and selects it.
        /// </summary>
        public void SelectModelTreeViewNode(Node node)
        {
            if (node == null)
                return;

            ModelTreeViewNode treeNode = TreeView.FindNode(node);
            if (treeNode == null)
                return;

            ISimpleTreeViewParentNode parent = treeNode.ParentNode;
            Stack<SimpleTreeViewNode> ancestors = new Stack<SimpleTreeViewNode>();
            while (parent is SimpleTreeViewNode)
            {
                ancestors.Push((SimpleTreeViewNode)parent);
                parent = parent.ParentNode;
            }
            while (ancestors.Count > 0)
            {
                ancestors.Pop().IsExpanded = true;
            }

            TreeView.SelectedNode = treeNode;
        }

        protected virtual void OnModelNodeNavigate(ModelTreeViewNode node)
        {
            Surface.OnModelNodeNavigate(this, new ModelNodeEventArgs(node));
        }

        protected virtual void OnModelNodeHighlighted(ModelTreeViewNode node)
        {
        }

        private void OnTreeViewNodeDoubleClick(object sender, SimpleTreeViewNodeEventArgs e)
        {
            ModelTreeViewNode node = e.Node as ModelTreeViewNode;
            if (node == null || node.IsHeader)
                return;

            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                OnModelNodeNavigate(node);
                return;
            }

            Surface.OnModelNodeDoubleClicked(this, new ModelNodeEventArgs(node));
        }

        private void OnTreeViewSelectedNodeChanged(object sender, SimpleTreeViewNodeEventArgs e)
        {
            ModelTreeViewNode node = e.Node as ModelTreeViewNode;
            FocusUtilities.OnSelectedNodeChanged(node != null && !node.IsHeader && node.ModelNode != null ? node.ModelNode : ModelNode);
        }

        private void OnTreeViewMouseMove(object sender, MouseEventArgs e)
        {
            ModelTreeViewNode node = TreeView.GetNodeAt(e.GetPosition(TreeView)) as ModelTreeViewNode;
            if (node == _highlightedNode)
                return;

            if (_highlightedNode != null)
            {
                _highlightedNode.IsHighlighted = false;
            }
            _highlightedNode = node;
            if (node != null)
            {
                node.IsHighlighted = true;
            }
            TreeView.InvalidateVisual();
            OnModelNodeHighlighted(node);
        }

        private void OnTreeViewMouseLeave(object sender, MouseEventArgs e)
        {
            if (_highlightedNode != null)
            {
                _highlightedNode.IsHighlighted = false;
                _highlightedNode = null;
                OnModelNodeHighlighted(null);
            }
        }

        #endregion

        #region Layout

        /// <summary>
        /// Gives the border its final look (the derived shape can change the brush or add an
        /// effect).
        /// </summary>
        protected virtual void FinishBorder(Border border)
        {
            border.BorderBrush = BorderBrush;
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index != 0)
                throw new ArgumentOutOfRangeException("index");

            return _border;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            if (!_treeViewBuilt)
            {
                _treeViewBuilt = true;
                BuildTreeView();
                UpdateLabel();
                _border.Background = Background;
                FinishBorder(_border);
            }

            _border.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return _border.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            _border.Arrange(new Rect(finalSize));
            UpdateGraph();
            return finalSize;
        }

        #endregion
    }
}
