/*
 * Draws lines between bound nodes on the surface. Link is an abstract Canvas holding a LinkLine
 * and two end labels. ComputePointsAndColors asks the graph for a route and falls back to a
 * straight line between the facing sides of the two nodes. It then builds the path geometry,
 * places the end labels at the first and last points and paints the stroke. DerivedLink and
 * EnumerationRefLink fix the two ends, register with both shapes and compute their route in their
 * constructors, and unregister in Detach. EnumerationLink only pairs a shape with a property and
 * draws nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GalreTo.Model;
using GalreTo.Modeler.Controls;
using GalreTo.Modeler.Design;
using GalreTo.Modeler.Utilities;

namespace GalreTo.Modeler.Surface
{
    /// <summary>
    /// A line between two shapes (or tree nodes) of the surface. The route comes from the surface's
    /// link graph when it has one, else it is a straight line between the facing sides. Each end
    /// can carry a short text (a cardinality for example) and has its own colour.
    /// </summary>
    public abstract class Link : Canvas, ILink
    {
        /// <summary>
        /// Both labels are canvas children placed beside the route's end points. Each is collapsed
        /// while its text is null or empty.
        /// </summary>
        private readonly TextBlock _leftLabel = new TextBlock();
        private readonly TextBlock _rightLabel = new TextBlock();
        private LinkAdorner _linkableAdorner;

        /// <summary>
        /// The graph may be null, and then every route is the straight fallback.
        /// </summary>
        protected Link(IGraph graph)
        {
            Graph = graph;
            Line = new LinkLine();
            // StrokeThickness is read during the base constructor. A derived override therefore
            // runs before the derived constructor has set any of its fields.
            Line.StrokeThickness = StrokeThickness;
            Children.Add(Line);
            Children.Add(_leftLabel);
            Children.Add(_rightLabel);
            // The collection is reused: ComputePointsAndColors clears and refills it on every
            // call.
            Points = new PointCollection();
        }

        public IGraph Graph { get; private set; }

        /// <summary>
        /// The drawn route.
        /// </summary>
        public LinkLine Line { get; private set; }

        public PointCollection Points { get; private set; }

        public virtual double StrokeThickness
        {
            get { return 1.5; }
        }

        #region Ends

        public abstract IBoundNode LeftNode { get; }

        public abstract IBoundNode RightNode { get; }

        public virtual Dock LeftDock
        {
            get { return GetFacingDock(LeftNode, RightNode); }
        }

        public virtual Dock RightDock
        {
            get { return GetFacingDock(RightNode, LeftNode); }
        }

        /// <summary>
        /// This is the position along the docked side, measured from the top or left: 0.5 is the
        /// middle and 1 is the bottom or right end.
        /// </summary>
        public virtual double LeftRatio
        {
            get { return 0.5; }
        }

        public virtual double RightRatio
        {
            get { return 0.5; }
        }

        public virtual string LeftText
        {
            get { return null; }
        }

        public virtual string RightText
        {
            get { return null; }
        }

        public virtual Color LeftColor
        {
            get { return DefaultColor; }
        }

        public virtual Color RightColor
        {
            get { return DefaultColor; }
        }

        /// <summary>
        /// The colour is read from the current options each time it is asked for. A brush that is
        /// not a SolidColorBrush gives DimGray.
        /// </summary>
        private static Color DefaultColor
        {
            get
            {
                SolidColorBrush brush = FontsAndColorsOptions.Current.CurrentSet.RelationLinkPenBrush as SolidColorBrush;
                return brush == null ? Colors.DimGray : brush.Color;
            }
        }

        /// <summary>
        /// The side of the node that faces the other node.
        /// </summary>
        private static Dock GetFacingDock(IBoundNode node, IBoundNode other)
        {
            // A missing node or unplaced bounds defaults to the right side.
            if (node == null || other == null)
                return Dock.Right;

            Rect a = node.Bounds;
            Rect b = other.Bounds;
            if (a.IsEmpty || b.IsEmpty)
                return Dock.Right;

            // The larger axis of the gap between centres wins, and a tie counts as horizontal. For
            // centres (0,0) and (100,40), the result is Right. For (0,0) and (-10,50), the Y axis
            // dominates and, since y grows downward, the result is Bottom.
            Vector delta = b.GetCenter() - a.GetCenter();
            if (Math.Abs(delta.X) >= Math.Abs(delta.Y))
                return delta.X >= 0 ? Dock.Right : Dock.Left;

            return delta.Y >= 0 ? Dock.Bottom : Dock.Top;
        }

        /// <summary>
        /// For example, bounds at (10,20) of size 100×60 with Left and ratio 0.5 give the anchor
        /// (10,50). The default branch covers Right and also Fill.
        /// </summary>
        private static Point GetAnchor(IBoundNode node, Dock dock, double ratio)
        {
            Rect r = node.Bounds;
            switch (dock)
            {
                case Dock.Left:
                    return new Point(r.Left, r.Top + r.Height * ratio);
                case Dock.Top:
                    return new Point(r.Left + r.Width * ratio, r.Top);
                case Dock.Bottom:
                    return new Point(r.Left + r.Width * ratio, r.Bottom);
                default:
                    return new Point(r.Right, r.Top + r.Height * ratio);
            }
        }

        #endregion

        #region Drawing

        /// <summary>
        /// Recomputes the route, the end texts and the colours.
        /// </summary>
        protected virtual void ComputePointsAndColors()
        {
            Points.Clear();
            // If either end is missing or not yet placed, the line is emptied and the method
            // returns. The labels and colours then keep their previous state.
            if (LeftNode == null || RightNode == null || LeftNode.Bounds.IsEmpty || RightNode.Bounds.IsEmpty)
            {
                Line.Geometry = Geometry.Empty;
                return;
            }

            IEnumerable<Point> route = Graph == null ? null : Graph.ComputePoints(this);
            if (route != null)
            {
                foreach (Point point in route)
                {
                    Points.Add(point);
                }
            }

            // A null route, an empty one or a single point falls back to a straight two-point
            // line, and any partial route is discarded.
            if (Points.Count < 2)
            {
                Points.Clear();
                Points.Add(GetAnchor(LeftNode, LeftDock, LeftRatio));
                Points.Add(GetAnchor(RightNode, RightDock, RightRatio));
            }

            PathFigure figure = new PathFigure();
            figure.StartPoint = Points[0];
            // The first point is the figure's start, so only the rest become segments. The true
            // argument makes the segments stroked.
            figure.Segments.Add(new PolyLineSegment(Points.Skip(1), true));
            PathGeometry geometry = new PathGeometry();
            geometry.Figures.Add(figure);
            Line.Geometry = geometry;

            PlaceLabel(_leftLabel, LeftText, Points[0]);
            // The left text sits by the first point and the right text by the last point, each
            // offset 3 units right and down.
            PlaceLabel(_rightLabel, RightText, Points[Points.Count - 1]);
            RecomputeColors();
        }

        private static void PlaceLabel(TextBlock label, string text, Point point)
        {
            label.Text = text;
            label.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
            Canvas.SetLeft(label, point.X + 3);
            Canvas.SetTop(label, point.Y + 3);
        }

        /// <summary>
        /// Paints the line with a gradient from the left end's colour to the right end's.
        /// </summary>
        public virtual void RecomputeColors()
        {
            Color left = LeftColor;
            Color right = RightColor;
            // Equal colours give a plain brush. Otherwise, angle 0 makes the gradient run
            // horizontally across the line's bounding box, with the left colour at its left edge.
            Line.Stroke = left == right ? (Brush)new SolidColorBrush(left) : new LinearGradientBrush(left, right, 0);
            _leftLabel.Foreground = new SolidColorBrush(left);
            _rightLabel.Foreground = new SolidColorBrush(right);
        }

        public void Invalidate()
        {
            // The route is recomputed at once, not deferred to layout.
            ComputePointsAndColors();
        }

        public void BringToFront()
        {
            WpfUtilities.BringToFront(this);
        }

        /// <summary>
        /// Highlights the link while a drag could attach to it.
        /// </summary>
        public void ShowLinkableAdorner()
        {
            // At most one adorner exists, so repeated calls do nothing until HideLinkableAdorner
            // runs.
            if (_linkableAdorner == null)
            {
                _linkableAdorner = LinkAdorner.Add(this);
            }
        }

        public void HideLinkableAdorner()
        {
            if (_linkableAdorner != null)
            {
                _linkableAdorner.Remove();
                _linkableAdorner = null;
            }
        }

        /// <summary>
        /// Unregisters the link from the shapes it joins.
        /// </summary>
        public virtual void Detach()
        {
            // The base only removes the adorner. The derived links unregister from their shapes
            // first and then call this.
            HideLinkableAdorner();
        }

        #endregion
    }

    /// <summary>
    /// The drawn part of a link: a stroke along a geometry.
    /// </summary>
    public sealed class LinkLine : System.Windows.Shapes.Shape
    {
        private Geometry _geometry = Geometry.Empty;

        public Geometry Geometry
        {
            get { return _geometry; }
            set
            {
                // Null is stored as Geometry.Empty, so DefiningGeometry never returns null.
                _geometry = value ?? Geometry.Empty;
                InvalidateVisual();
                // A shape's size depends on its geometry, so measuring is requested as well as
                // redrawing.
                InvalidateMeasure();
            }
        }

        protected override Geometry DefiningGeometry
        {
            get { return _geometry; }
        }
    }

    /// <summary>
    /// From a derived entity to its base entity, "extends" on the base end.
    /// </summary>
    public class DerivedLink : Link
    {
        /// <summary>
        /// Both shapes learn about the link before its first route is computed, and the link's
        /// model node is the derived entity.
        /// </summary>
        public DerivedLink(IGraph graph, EntityShape derivedShape, EntityShape baseShape)
            : base(graph)
        {
            if (derivedShape == null)
                throw new ArgumentNullException("derivedShape");

            if (baseShape == null)
                throw new ArgumentNullException("baseShape");

            DerivedShape = derivedShape;
            BaseShape = baseShape;
            DerivedShape.AddLink(this);
            BaseShape.AddLink(this);
            ComputePointsAndColors();
            ModelerSurface.SetModelNode(this, derivedShape.Entity);
        }

        public EntityShape DerivedShape { get; private set; }

        public EntityShape BaseShape { get; private set; }

        public override IBoundNode LeftNode
        {
            get { return DerivedShape; }
        }

        public override IBoundNode RightNode
        {
            get { return BaseShape; }
        }

        public override string RightText
        {
            // The right end is the base shape, so this text appears next to the route's last
            // point.
            get { return "extends"; }
        }

        public override void Detach()
        {
            DerivedShape.RemoveLink(this);
            BaseShape.RemoveLink(this);
            base.Detach();
        }
    }

    /// <summary>
    /// From an enumeration-typed property of an entity to the enumeration's shape.
    /// </summary>
    public class EnumerationRefLink : Link
    {
        /// <summary>
        /// The left end is the whole container shape, not the property's row, and LeftRatio stays
        /// at the middle of its side.
        /// </summary>
        public EnumerationRefLink(IGraph graph, ContainerShape shape, Property property, EnumerationShape enumerationShape)
            : base(graph)
        {
            if (shape == null)
                throw new ArgumentNullException("shape");

            if (property == null)
                throw new ArgumentNullException("property");

            if (enumerationShape == null)
                throw new ArgumentNullException("enumerationShape");

            Shape = shape;
            Property = property;
            EnumerationShape = enumerationShape;
            Shape.AddLink(this);
            EnumerationShape.AddLink(this);
            ComputePointsAndColors();
            // The link's model node is the property, not either shape.
            ModelerSurface.SetModelNode(this, property);
        }

        public ContainerShape Shape { get; private set; }

        public Property Property { get; private set; }

        public EnumerationShape EnumerationShape { get; private set; }

        public override IBoundNode LeftNode
        {
            get { return Shape; }
        }

        public override IBoundNode RightNode
        {
            get { return EnumerationShape; }
        }

        public override void Detach()
        {
            Shape.RemoveLink(this);
            EnumerationShape.RemoveLink(this);
            base.Detach();
        }
    }

    /// <summary>
    /// An entity shape's property whose type is a project enumeration; becomes an
    /// EnumerationRefLink when the enumeration is shown.
    /// </summary>
    public class EnumerationLink
    {
        /// <summary>
        /// This holds only the pair; it has no graph, no geometry and registers with no shape.
        /// </summary>
        public EnumerationLink(ContainerShape shape, Property property)
        {
            if (shape == null)
                throw new ArgumentNullException("shape");

            if (property == null)
                throw new ArgumentNullException("property");

            Shape = shape;
            Property = property;
        }

        public ContainerShape Shape { get; private set; }

        public Property Property { get; private set; }
    }
}
