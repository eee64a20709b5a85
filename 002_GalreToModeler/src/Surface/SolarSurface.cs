/*
 * Builds the circular and tree layouts of model types on modeler surfaces. SolarSurface keeps one
 * FlowerShape, FlowerCanvas rings the centre type's related types level by level, RadialSurface
 * puts the selected types on one circle, and TreeCanvas links shapes into WalkerNode chains that
 * WalkerAlgorithm positions. The surface layout passes follow a fixed order: suspend layout-change
 * raising, save custom shape properties, clear the type shapes, rebuild, restore the properties
 * and the shapes from the model surface, then resume and invalidate the scroll canvas. Every
 * placement step measures shapes at infinite size first, because positions are computed from
 * DesiredSize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GalreTo.Model;
using GalreTo.Modeler.Controls;
using GalreTo.Modeler.Design;
using GalreTo.Modeler.Utilities;

namespace GalreTo.Modeler.Surface
{
    /// <summary>
    /// The solar view: one type in the middle and the types related to it on circles around it,
    /// the directly related ones on the first circle, theirs on the next, and so on.
    /// </summary>
    public class SolarSurface : ModelerSurface
    {
        /// <summary>
        /// Holds all of this surface's type shapes; it stays null when no centre type can be found,
        /// and Shapes then returns an empty sequence.
        /// </summary>
        private FlowerShape _flower;

        public SolarSurface(GalreTo.Model.Design.Surface surface)
            : base(surface)
        {
            ClearNonCommentShapes();
        }

        public override ModelerSurfaceLayout Layout
        {
            get { return ModelerSurfaceLayout.Solar; }
        }

        public override IGraph Graph
        {
            get { return null; }
        }

        /// <summary>
        /// The type in the middle; the most related type of the project when none is given.
        /// </summary>
        public BaseType Center { get; set; }

        public LayoutModelOptions LayoutOptions { get; set; }

        public override IEnumerable<Shape> Shapes
        {
            get { return _flower == null ? Enumerable.Empty<Shape>() : _flower.Shapes; }
        }

        /// <summary>
        /// Only looks up an existing shape and never creates one, so a node without a shape yields
        /// whatever GetShape returns for it.
        /// </summary>
        public override Shape AddNode(Node node)
        {
            return GetShape(node);
        }

        public override void LayoutShapes(ModelerSurfaceLayoutOptions options)
        {
            RaiseLayoutChanges = false;
            // Properties are saved before the shapes are cleared so that they can be reapplied to
            // the rebuilt shapes further down; swapping these steps would lose them.
            SaveShapesCustomProperties(options);
            ClearNonCommentShapes();
            _flower = null;

            // With no explicit Center, the most related type under LayoutOptions is used; when
            // that is null as well, the surface is left empty.
            BaseType center = Center ?? TreeSurface.GetMostRelatedType(Project, LayoutOptions);
            if (center != null)
            {
                _flower = new FlowerShape(this, center);
                ContentCanvas.Children.Add(_flower);
                // Measuring first gives the flower its natural size before it is placed at the
                // tile margin.
                _flower.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                _flower.SetPosition(TileMargin, TileMargin);
            }

            RestoreShapesCustomProperties(options);
            RestoreShapesFromModelSurface(options);
            RaiseLayoutChanges = true;
            ScrollCanvas.InvalidateMeasure();
        }
    }

    /// <summary>
    /// The radial view: every type the surface selects, on one circle.
    /// </summary>
    public class RadialSurface : ModelerSurface
    {
        private readonly List<Shape> _shapes = new List<Shape>();

        public RadialSurface(GalreTo.Model.Design.Surface surface)
            : base(surface)
        {
            ClearNonCommentShapes();
        }

        public override ModelerSurfaceLayout Layout
        {
            get { return ModelerSurfaceLayout.Radial; }
        }

        public override IGraph Graph
        {
            get { return null; }
        }

        public override IEnumerable<Shape> Shapes
        {
            get { return _shapes; }
        }

        public override Shape AddNode(Node node)
        {
            // Reusing the existing shape keeps a node from being added twice to the canvas and to
            // the model surface.
            Shape shape = GetShape(node);
            if (shape != null)
                return shape;

            // Types other than entities and enumerations, or a node that is not a BaseType,
            // produce no shape and throw.
            shape = FlowerCanvas.CreateShape(this, node as BaseType);
            if (shape == null)
                throw new NotSupportedException();

            // The shape is registered in three places: the local list behind Shapes, the canvas
            // for display, and the model surface's shape collection.
            _shapes.Add(shape);
            ContentCanvas.Children.Add(shape);
            Surface.Shapes.Add(shape);
            return shape;
        }

        public override void LayoutShapes(ModelerSurfaceLayoutOptions options)
        {
            RaiseLayoutChanges = false;
            SaveShapesCustomProperties(options);
            ClearNonCommentShapes();
            _shapes.Clear();

            List<Shape> shapes = new List<Shape>();
            foreach (Node node in Surface.GetSelectedNodes())
            {
                BaseType type = node as BaseType;
                if (type != null)
                {
                    shapes.Add(AddNode(type));
                }
            }

            // Shapes are placed around the origin, so some get negative positions. For example,
            // two 100×100 shapes give radius max(100, 2·120/2π) = 100, which puts them at (50,
            // −50) and (−150, −50); the loop below then shifts both by (TileMargin + 150,
            // TileMargin + 50).
            FlowerCanvas.PlaceOnCircle(shapes, new Point(0, 0), 0);
            // The count check is needed because Min throws on an empty sequence.
            double left = shapes.Count == 0 ? 0 : shapes.Min(s => s.GetPosition().X);
            double top = shapes.Count == 0 ? 0 : shapes.Min(s => s.GetPosition().Y);
            foreach (Shape shape in shapes)
            {
                shape.SetPosition(shape.GetPosition() + new Vector(TileMargin - left, TileMargin - top));
            }

            // Relation links are drawn only when the current font and colour set enables them.
            if (FontsAndColorsOptions.Current.CurrentSet.ShowLinks)
            {
                AddRelationLinks(Project.Relations);
            }

            RestoreShapesCustomProperties(options);
            RestoreShapesFromModelSurface(options);
            RaiseLayoutChanges = true;
            ScrollCanvas.InvalidateMeasure();
        }
    }

    /// <summary>
    /// The content of a FlowerShape: the centre type and its related types by level, each level
    /// on a circle a bit larger than the previous one.
    /// </summary>
    public class FlowerCanvas : Canvas
    {
        private readonly List<Shape> _shapes = new List<Shape>();

        public FlowerCanvas(SolarSurface surface)
        {
            if (surface == null)
                throw new ArgumentNullException("surface");

            Surface = surface;
        }

        public SolarSurface Surface { get; private set; }

        public IEnumerable<Shape> Shapes
        {
            get { return _shapes; }
        }

        /// <summary>
        /// The shape showing a type: an entity or an enumeration box; null for other types.
        /// </summary>
        internal static Shape CreateShape(ModelerSurface surface, BaseType type)
        {
            Entity entity = type as Entity;
            if (entity != null)
                return new EntityShape(surface, entity);

            Enumeration enumeration = type as Enumeration;
            if (enumeration != null)
                return new EnumerationShape(surface, enumeration);

            return null;
        }

        /// <summary>
        /// Puts the shapes on a circle around the centre, far enough apart not to overlap and at
        /// least minRadius away; returns the radius used.
        /// </summary>
        internal static double PlaceOnCircle(IList<Shape> shapes, Point center, double minRadius)
        {
            // With no shapes the radius does not grow, so a caller stacking levels still moves
            // outward by whatever gap it added to minRadius.
            if (shapes.Count == 0)
                return minRadius;

            double largest = 0;
            foreach (Shape shape in shapes)
            {
                shape.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                largest = Math.Max(largest, Math.Max(shape.DesiredSize.Width, shape.DesiredSize.Height));
            }

            // The second term sizes the circumference so that each shape gets its largest side
            // plus 20 of arc. For example, 10 shapes with largest 80 give 10·100/2π ≈ 159.2, which
            // beats minRadius + 80 when minRadius is 0.
            double radius = Math.Max(minRadius + largest, shapes.Count * (largest + 20) / (2 * Math.PI));
            for (int i = 0; i < shapes.Count; i++)
            {
                double angle = 2 * Math.PI * i / shapes.Count;
                Size size = shapes[i].DesiredSize;
                // Subtracting half the size centres each shape on its point of the circle.
                shapes[i].SetPosition(center.X + radius * Math.Cos(angle) - size.Width / 2, center.Y + radius * Math.Sin(angle) - size.Height / 2);
            }
            // Adding half the largest side returns the outer edge of the ring rather than the
            // centre line, and the next ring builds on that value.
            return radius + largest / 2;
        }

        public void LayoutChildren()
        {
            foreach (Shape shape in _shapes)
            {
                // Only the shapes this canvas created are removed, so any other children of the
                // canvas stay.
                Children.Remove(shape);
            }
            _shapes.Clear();

            BaseType center = Surface.Center ?? TreeSurface.GetMostRelatedType(Surface.Project, Surface.LayoutOptions);
            if (center == null)
                return;

            LayoutModel model = new LayoutModel(center, Surface.LayoutOptions);
            double radius = 0;
            foreach (LayoutModelLevel level in model.Levels)
            {
                List<Shape> levelShapes = new List<Shape>();
                foreach (BaseType type in level.Types)
                {
                    Shape shape = CreateShape(Surface, type);
                    if (shape == null)
                        continue;

                    _shapes.Add(shape);
                    Children.Add(shape);
                    levelShapes.Add(shape);
                }

                // A single root shape is centred on the origin, and its half larger side seeds the
                // radius; a root level with several shapes is placed on a circle like any other
                // level.
                if (level.IsRoot && levelShapes.Count == 1)
                {
                    levelShapes[0].Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    Size size = levelShapes[0].DesiredSize;
                    levelShapes[0].SetPosition(-size.Width / 2, -size.Height / 2);
                    radius = Math.Max(size.Width, size.Height) / 2;
                }
                else
                {
                    // Each ring starts 40 beyond the outer edge of the previous one. For example,
                    // a 100×60 root gives radius 50; six 80-wide shapes then get max(90 + 80,
                    // 6·100/2π) = 170, and the returned edge is 210.
                    radius = PlaceOnCircle(levelShapes, new Point(), radius + 40);
                }
            }

            // the canvas starts at (0, 0): move everything so the outer circle fits
            foreach (Shape shape in _shapes)
            {
                // Shifting by the final outer radius moves the origin-centred layout into the
                // canvas; with an outer edge of 210, the canvas becomes 420×420.
                shape.SetPosition(shape.GetPosition() + new Vector(radius, radius));
            }
            Width = 2 * radius;
            Height = 2 * radius;
        }
    }

    /// <summary>
    /// The content of a TreeShape: the centre type at the top and its related types below it, by
    /// level, placed by the Walker tree layout.
    /// </summary>
    public class TreeCanvas : Canvas
    {
        private readonly List<Shape> _shapes = new List<Shape>();

        public TreeCanvas(TreeSurface surface)
        {
            if (surface == null)
                throw new ArgumentNullException("surface");

            Surface = surface;
        }

        public TreeSurface Surface { get; private set; }

        public BaseType CenterType { get; set; }

        public IEnumerable<Shape> Shapes
        {
            get { return _shapes; }
        }

        public void LayoutChildren()
        {
            _shapes.Clear();
            // Unlike FlowerCanvas, this clears every child of the canvas, not only the type
            // shapes.
            Children.Clear();
            if (CenterType == null)
                return;

            LayoutModel model = new LayoutModel(CenterType, Surface.LayoutOptions);

            WalkerNode apex = null;
            WalkerNode parent = null;
            List<WalkerNode> all = new List<WalkerNode>();
            for (int i = 0; i < model.Levels.Count; i++)
            {
                WalkerNode previous = null;
                WalkerNode firstOfLevel = null;
                foreach (BaseType type in model.Levels[i].Types)
                {
                    Shape shape = FlowerCanvas.CreateShape(Surface, type);
                    if (shape == null)
                        continue;

                    _shapes.Add(shape);
                    Children.Add(shape);
                    shape.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

                    // The loop index is passed as the node's level, so levels without any shapes
                    // still count in the numbering.
                    WalkerNode node = new WalkerNode(shape, i);
                    // Every node of a level gets the same parent, the first node of the nearest
                    // earlier level that had shapes, and only that first node is set as the
                    // parent's Offspring.
                    node.Parent = parent;
                    if (previous != null)
                    {
                        previous.RightSibling = node;
                        node.LeftSibling = previous;
                    }
                    else
                    {
                        firstOfLevel = node;
                        if (parent != null)
                        {
                            parent.Offspring = node;
                        }
                    }
                    previous = node;
                    all.Add(node);
                    if (apex == null)
                    {
                        // The apex is the first shape created, normally the centre type on level
                        // zero.
                        apex = node;
                    }
                }

                // each level hangs below the first type of the level above
                if (firstOfLevel != null)
                {
                    parent = firstOfLevel;
                }
            }

            // No creatable shapes means there is nothing to position; this check also keeps the
            // Min calls below from running on an empty list.
            if (apex == null)
                return;

            WalkerAlgorithm walker = new WalkerAlgorithm();
            walker.Orientation = Surface.Orientation;
            // Positions come from the walker's coordinates for each node, in the surface's
            // orientation.
            walker.TreePosition(apex);

            // Subtracting the minimums moves the top-left shape to (0, 0), so the canvas size is
            // the extent of the farthest shape edges.
            double minX = all.Min(n => n.XCoordinate);
            double minY = all.Min(n => n.YCoordinate);
            double maxX = 0;
            double maxY = 0;
            foreach (WalkerNode node in all)
            {
                Point position = new Point(node.XCoordinate - minX, node.YCoordinate - minY);
                node.Shape.SetPosition(position);
                maxX = Math.Max(maxX, position.X + node.Shape.DesiredSize.Width);
                maxY = Math.Max(maxY, position.Y + node.Shape.DesiredSize.Height);
            }
            Width = maxX;
            Height = maxY;
        }
    }
}
