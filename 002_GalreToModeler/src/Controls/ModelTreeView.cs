using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using GalreTo.Model;
using GalreTo.Model.Design;
using GalreTo.Modeler.Surface;

namespace GalreTo.Modeler.Controls
{
    /// <summary>
    /// The member tree shown inside a container shape.
    /// </summary>
    public class ModelTreeView : SimpleTreeView
    {
        public ModelTreeView(ContainerShape shape)
        {
            if (shape == null)
                throw new ArgumentNullException("shape");

            Shape = shape;
        }

        public ContainerShape Shape { get; private set; }

        /// <summary>
        /// The visible node showing the model node, or null.
        /// </summary>
        public ModelTreeViewNode GetVisibleNode(object modelNode)
        {
            foreach (SimpleTreeViewNode node in VisibleNodes)
            {
                ModelTreeViewNode modelTreeViewNode = node as ModelTreeViewNode;
                if (modelTreeViewNode != null && !modelTreeViewNode.IsHeader && Equals(modelTreeViewNode.ModelNode, modelNode))
                    return modelTreeViewNode;
            }
            return null;
        }

        /// <summary>
        /// Any node (visible or not) showing the model node, or null.
        /// </summary>
        public ModelTreeViewNode FindNode(object modelNode)
        {
            return FindNode(ChildNodes, modelNode);
        }

        private static ModelTreeViewNode FindNode(SimpleTreeViewNodeCollection nodes, object modelNode)
        {
            foreach (SimpleTreeViewNode node in nodes)
            {
                ModelTreeViewNode modelTreeViewNode = node as ModelTreeViewNode;
                if (modelTreeViewNode != null && !modelTreeViewNode.IsHeader && Equals(modelTreeViewNode.ModelNode, modelNode))
                    return modelTreeViewNode;

                ModelTreeViewNode found = FindNode(node.ChildNodes, modelNode);
                if (found != null)
                    return found;
            }
            return null;
        }
    }

    /// <summary>
    /// A tree node standing for a model node (a property, a method...) or a header ("Properties",
    /// "Methods"...). A property row that carries a relation end shows a coloured mark on the side
    /// the link leaves from.
    /// </summary>
    public class ModelTreeViewNode : SimpleTreeViewNode
    {
        private Color? _relationColor;
        private double _relationOpacity;
        private double _relationRight = double.NaN;

        public ModelTreeViewNode(string text, object modelNode)
            : base(text)
        {
            ModelNode = modelNode;
        }

        public object ModelNode { get; private set; }

        /// <summary>
        /// The text a tree node shows for the model node.
        /// </summary>
        public static string GetNodeText(object modelNode)
        {
            return modelNode == null ? null : modelNode.ToString();
        }

        /// <summary>
        /// The model node as a Node (null for a header or a non-node value).
        /// </summary>
        public Node Node
        {
            get { return ModelNode as Node; }
        }

        public bool IsHeader { get; set; }

        public NodeType HeaderNodeType { get; set; }

        public override FontWeight FontWeight
        {
            get { return IsHeader ? FontWeights.Bold : base.FontWeight; }
        }

        public void SetRelationDockLeft(Color color, double opacity)
        {
            _relationColor = color;
            _relationOpacity = opacity;
            _relationRight = double.NaN;
            InvalidateMark();
        }

        public void SetRelationDockRight(Color color, double opacity, double width)
        {
            _relationColor = color;
            _relationOpacity = opacity;
            _relationRight = width;
            InvalidateMark();
        }

        public void UnsetRelation()
        {
            _relationColor = null;
            InvalidateMark();
        }

        private void InvalidateMark()
        {
            if (Element != null)
            {
                Element.InvalidateVisual();
            }
        }

        protected internal override void OnBeginRenderElement(DrawingContext drawingContext, UIElement element)
        {
            if (_relationColor == null || TreeView == null)
                return;

            SolidColorBrush brush = new SolidColorBrush(_relationColor.Value);
            brush.Opacity = _relationOpacity;
            double size = TreeView.ItemHeight / 3;
            double top = (TreeView.ItemHeight - size) / 2;
            Point origin = element.TranslatePoint(new Point(), TreeView);
            double x = double.IsNaN(_relationRight) ? -origin.X : _relationRight - origin.X - size;
            drawingContext.DrawRectangle(brush, null, new Rect(x, top, size, size));
        }
    }

    /// <summary>
    /// A member tree built apart from the shape (so the shape never shows a half-built tree), then
    /// copied onto the shape's ModelTreeView by Map.
    /// </summary>
    public class ShadowTreeView : ShadowTreeViewNode
    {
        public ShadowTreeView()
            : base(null, (string)null)
        {
            TreeView = this;
        }

        public ModelTreeViewRenderOptions Options { get; set; }

        public bool DontShowAutoGenerated
        {
            get { return (Options & ModelTreeViewRenderOptions.DontShowAutoGenerated) == ModelTreeViewRenderOptions.DontShowAutoGenerated; }
        }

        /// <summary>
        /// Adds a node for the model node under the parent.
        /// </summary>
        public static ShadowTreeViewNode AddNode(ShadowTreeViewNode parent, object modelNode)
        {
            if (parent == null)
                throw new ArgumentNullException("parent");

            ShadowTreeViewNode node = new ShadowTreeViewNode(parent.TreeView, modelNode);
            parent.ChildNodes.Add(node);
            return node;
        }

        public static ShadowTreeViewNode AddModelCollection(ShadowTreeViewNode parent, string title, IEnumerable items)
        {
            return AddModelCollection(parent, title, items, false);
        }

        /// <summary>
        /// Adds a header node and one child per item (auto-generated items left out when the
        /// options say so).
        /// </summary>
        public static ShadowTreeViewNode AddModelCollection(ShadowTreeViewNode parent, string title, IEnumerable items, bool expanded)
        {
            if (parent == null)
                throw new ArgumentNullException("parent");

            ShadowTreeViewNode header = new ShadowTreeViewNode(parent.TreeView, title);
            header.IsHeader = true;
            header.IsExpanded = expanded;
            parent.ChildNodes.Add(header);
            if (items != null)
            {
                foreach (object item in items)
                {
                    Node node = item as Node;
                    if (node != null && node.IsAutoGenerated && parent.TreeView.DontShowAutoGenerated)
                        continue;

                    AddNode(header, item);
                }
            }
            return header;
        }

        public static ShadowTreeViewNode AddAttributesNodes(ShadowTreeViewNode parent, Node node)
        {
            if (node == null)
                throw new ArgumentNullException("node");

            return AddModelCollection(parent, "Attributes", node.Attributes);
        }

        /// <summary>
        /// Adds a "Messages" header when the node has messages; null otherwise.
        /// </summary>
        public static ShadowTreeViewNode AddMessagesNodes(ShadowTreeViewNode parent, Node node)
        {
            if (node == null)
                throw new ArgumentNullException("node");

            if (node.Messages.Count == 0)
                return null;

            return AddModelCollection(parent, "Messages", node.Messages);
        }

        /// <summary>
        /// Replaces the target's nodes by this tree's; a node that was expanded in the target stays
        /// expanded.
        /// </summary>
        public void Map(ModelTreeView target)
        {
            if (target == null)
                throw new ArgumentNullException("target");

            HashSet<string> expanded = new HashSet<string>();
            CollectExpanded(target.ChildNodes, string.Empty, expanded);
            target.ChildNodes.Clear();
            foreach (ShadowTreeViewNode child in ChildNodes)
            {
                AddTo(target.ChildNodes, child, string.Empty, expanded);
            }
            target.InvalidateMeasure();
        }

        private static void CollectExpanded(SimpleTreeViewNodeCollection nodes, string path, HashSet<string> expanded)
        {
            foreach (SimpleTreeViewNode node in nodes)
            {
                string key = path + "/" + node.Text;
                if (node.IsExpanded)
                {
                    expanded.Add(key);
                }
                CollectExpanded(node.ChildNodes, key, expanded);
            }
        }

        private static void AddTo(SimpleTreeViewNodeCollection nodes, ShadowTreeViewNode shadow, string path, HashSet<string> expanded)
        {
            ModelTreeViewNode node = new ModelTreeViewNode(shadow.Text, shadow.Node);
            node.IsHeader = shadow.IsHeader;
            node.HeaderNodeType = shadow.HeaderNodeType;
            string key = path + "/" + shadow.Text;
            node.IsExpanded = shadow.IsExpanded || expanded.Contains(key);
            Node modelNode = shadow.Node as Node;
            if (modelNode != null && !shadow.IsHeader)
            {
                node.Image = WpfImageLibrary.GetImage((ImageLibraryIndex)ImageLibrary.GetImageIndex(modelNode));
            }
            nodes.Add(node);
            foreach (ShadowTreeViewNode child in shadow.ChildNodes)
            {
                AddTo(node.ChildNodes, child, key, expanded);
            }
        }
    }

    /// <summary>
    /// A node of a ShadowTreeView: a model node or a header text.
    /// </summary>
    public class ShadowTreeViewNode
    {
        private readonly List<ShadowTreeViewNode> _childNodes = new List<ShadowTreeViewNode>();
        private string _text;

        public ShadowTreeViewNode(ShadowTreeView treeView, string text)
        {
            TreeView = treeView;
            _text = text;
        }

        public ShadowTreeViewNode(ShadowTreeView treeView, object node)
        {
            TreeView = treeView;
            Node = node;
        }

        public ShadowTreeView TreeView { get; set; }

        public object Node { get; set; }

        /// <summary>
        /// The header text, or the node's display text.
        /// </summary>
        public string Text
        {
            get
            {
                if (_text != null)
                    return _text;

                return ModelTreeViewNode.GetNodeText(Node);
            }
        }

        public bool IsHeader { get; set; }

        public bool IsExpanded { get; set; }

        public NodeType HeaderNodeType { get; set; }

        public List<ShadowTreeViewNode> ChildNodes
        {
            get { return _childNodes; }
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
