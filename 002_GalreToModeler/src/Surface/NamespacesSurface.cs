/*
 * Lays out a model surface as one NamespaceShape box per namespace, with entity and enumeration
 * shapes placed inside the box of their namespace. The boxes are kept in _namespaceShapes, keyed
 * by namespace full name, and lookups, additions and removals depend on that map. LayoutShapes
 * rebuilds everything from scratch into a near-square grid of boxes and then adds relation,
 * derivation and enumeration links. Incremental changes arrive through several routes: namespace
 * TypesChanged events, which are deferred through WpfUtilities.BeginInvoke, project namespace add
 * and remove overrides, and drops that add namespaces or types to the model Surface. AutoColor
 * gives each box a rotating hue and spreads shades over its children.
 */
using System;
using System.Collections.Generic;
using GalreTo.Model;
using GalreTo.Model.Design;
using System.Windows;
using GalreTo.Modeler.Controls;
using GalreTo.Runtime.Design;
using GalreTo.Runtime;
using GalreTo.Modeler.Design;
using GalreTo.Modeler.Utilities;
using GalreTo.Runtime.Utilities;
using Hsb = GalreTo.Modeler.Utilities.Hsb;
using RibbonStyle = GalreTo.Modeler.Design.RibbonStyle;

namespace GalreTo.Modeler.Surface
{
    public class NamespacesSurface : ModelerSurface
    {
        /// <summary>
        /// Recreated over ContentCanvas on every Initialize call and exposed through Graph.
        /// </summary>
        private AStarGraph _graph;
        /// <summary>
        /// Holds at most one box per namespace full name. GetShape, RemoveShape and the change
        /// handlers all find boxes through this map.
        /// </summary>
        private Dictionary<string, NamespaceShape> _namespaceShapes;

        public NamespacesSurface(GalreTo.Model.Design.Surface surface)
            : base(surface)
        {
            _namespaceShapes = new Dictionary<string, NamespaceShape>();
            Initialize();
        }

        public override ModelerSurfaceLayout Layout
        {
            get { return ModelerSurfaceLayout.Namespaces; }
        }

        public override IGraph Graph
        {
            get { return _graph; }
        }

        /// <summary>
        /// A drop only records the namespace or type on the model Surface and signals a Selectors
        /// change. No shape is created here directly.
        /// </summary>
        protected override void OnDrop(DragEventArgs e)
        {
            object o = GetDropTarget(e.Data);

            if (o == null)
                return;

            Namespace ns = o as Namespace;

            if (ns != null)
            {
                e.Handled = true;
                Surface.EnsureNamespace(ns.FullName);
                ((Node)Surface).RaiseOnPropertyChanged("Selectors");
            }

            BaseType type = o as BaseType;

            if (type != null)
            {
                e.Handled = true;
                Surface.EnsureBaseType(type);
                ((Node)Surface).RaiseOnPropertyChanged("Selectors");
            }
        }

        /// <summary>
        /// The event is left unhandled when GetDropTarget finds nothing, so only recognised data
        /// shows the Link effect.
        /// </summary>
        protected override void OnDragOver(DragEventArgs e)
        {
            if (GetDropTarget(e.Data) == null)
                return;

            e.Effects = DragDropEffects.Link;
            e.Handled = true;
        }

        /// <summary>
        /// Boxes without a panel are skipped. Metro gets square corners, with a radius of 0, and
        /// any other style gets a radius of 5.
        /// </summary>
        protected internal override void OnRibbonStyleChanged()
        {
            if (_namespaceShapes != null)
            {
                foreach (KeyValuePair<string, NamespaceShape> ns in _namespaceShapes)
                {
                    if (ns.Value.Panel != null)
                    {
                        RibbonStyle style = FontsAndColorsOptions.Current.CurrentSet.GetRibbonStyle();

                        if (style == RibbonStyle.Metro)
                        {
                            ns.Value.Panel.Radius = 0;
                        }
                        else
                        {
                            ns.Value.Panel.Radius = 5;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The node must belong to this surface's project. If a shape already exists it is
        /// returned, so repeated calls never add duplicates.
        /// </summary>
        public override Shape AddNode(Node node)
        {
            if (node == null)
                throw new ArgumentNullException("node");

            if (node.Project != Project)
                throw new ArgumentException(null, "node");

            Shape shape = GetShape(node);

            if (shape != null)
                return shape;

            // ok, new shape
            return AddNode(node, true);
        }

        /// <summary>
        /// Only entities and enumerations can be placed, and anything else throws
        /// NotSupportedException. A missing box is created with createAlways set and addTypes
        /// cleared, so it exists even with no selected types and does not add its own types while
        /// this node is being added. The new shape is registered both in the box and in the model
        /// Surface.Shapes.
        /// </summary>
        private Shape AddNode(Node node, bool addNamespace)
        {
            NamespaceShape nsp;

            Shape shape;

            Entity ent = node as Entity;

            if (ent != null)
            {
                if (!_namespaceShapes.TryGetValue(ent.Namespace, out nsp))
                    nsp = AddNamespaceShape(ent.GetNamespace(), false, true);

                EntityShape enshape = new EntityShape(this, ent);
                nsp.AddShape(enshape);
                shape = enshape;
            }
            else
            {
                Enumeration en = node as Enumeration;

                if (en != null)
                {
                    if (!_namespaceShapes.TryGetValue(en.Namespace, out nsp))
                        nsp = AddNamespaceShape(en.GetNamespace(), false, true);

                    EnumerationShape enumshape = new EnumerationShape(this, en);
                    nsp.AddShape(enumshape);
                    shape = enumshape;
                }
                else
                {
                    // for synonyms and service methods:
                    throw new NotSupportedException(); // not for namespaces
                }
            }

            Surface.Shapes.Add(shape);
            return shape;
        }

        /// <summary>
        /// Wrappers are unwrapped recursively. Types are looked up inside the box of their
        /// namespace, a Namespace returns its box, and anything else falls back to the base lookup.
        /// </summary>
        public override Shape GetShape(object node)
        {
            if (node == null)
                return null;

            IComponentWrapper wrapper = node as IComponentWrapper;

            if (wrapper != null)
                return GetShape(wrapper.Component);

            Entity ent = node as Entity;

            NamespaceShape nsp;

            if (ent != null)
            {
                if (_namespaceShapes.TryGetValue(ent.Namespace, out nsp))
                    return nsp.GetShape(ent);

                return null;

            }

            Enumeration en = node as Enumeration;

            if (en != null)
            {
                if (_namespaceShapes.TryGetValue(en.Namespace, out nsp))
                    return nsp.GetShape(en);

                return null;
            }

            GalreTo.Model.Namespace ns = node as GalreTo.Model.Namespace;

            if (ns != null)
            {
                if (_namespaceShapes.TryGetValue(ns.FullName, out nsp))
                    return nsp;

                return null;
            }

            return base.GetShape(node);
        }

        public override NamespaceShape GetNamespaceShape(string namespaceFullName)
        {
            if (namespaceFullName == null)
                throw new ArgumentNullException("namespaceFullName");

            NamespaceShape nsp;

            if (_namespaceShapes.TryGetValue(namespaceFullName, out nsp))
                return nsp;

            return null;
        }

        /// <summary>
        /// Iterates over a copy of the boxes so the map can change while callers consume the
        /// sequence. Each box is followed by its children, and comment shapes come last.
        /// </summary>
        protected override IEnumerable<Shape> KeyShapes
        {
            get
            {
                foreach (NamespaceShape ns in new List<NamespaceShape>(_namespaceShapes.Values))
                {
                    yield return ns;

                    foreach (Shape shape in ns.Shapes)
                        yield return shape;
                }

                foreach (CommentShape shape in this.CommentShapes)
                {
                    yield return shape;
                }
            }
        }

        /// <summary>
        /// Returns the live dictionary values, not a snapshot.
        /// </summary>
        public override IEnumerable<NamespaceShape> NamespaceShapes
        {
            get
            {
                return _namespaceShapes.Values;
            }
        }

        /// <summary>
        /// Yields only the shapes inside boxes, not the boxes themselves or comment shapes.
        /// </summary>
        public override IEnumerable<Shape> Shapes
        {
            get
            {
                foreach (NamespaceShape nss in _namespaceShapes.Values)
                {
                    foreach (Shape shape in nss.Shapes)
                        yield return shape;
                }
            }
        }


        /// <summary>
        /// Removing a box only unregisters it from the map. Removing an entity shape goes through
        /// its box, and a box left empty by that is removed through a recursive call.
        /// </summary>
        protected override void RemoveShape(Shape shape)
        {
            if (shape == null)
                throw new ArgumentNullException("shape");

            NamespaceShape nss = shape as NamespaceShape;

            if (nss != null)
            {
                _namespaceShapes.Remove(nss.Namespace.FullName);
            }
            else
            {
                EntityShape ents = shape as EntityShape;

                if (ents != null)
                {
                    nss = GetNamespaceShape(ents.Entity.Namespace);

                    if (nss != null)
                    {
                        // this will also remove the shape from the surface
                        nss.RemoveAnyContainerShape(ents, ents.Entity.ClrFullTypeName);

                        // remove namespace shape if empty
                        if (nss.ShapeCount == 0)
                            RemoveShape(nss);
                    }
                }
                else
                {
                    EnumerationShape entships = shape as EnumerationShape;

                    if (entships != null)
                    {
                        nss = GetNamespaceShape(entships.Enumeration.Namespace);

                        if (nss != null)
                        {
                            // this will also remove the shape from the surface
                            nss.RemoveAnyContainerShape(entships, entships.Enumeration.ClrFullTypeName);
                        }
                    }
                }
            }
            // Runs for every shape, including a box removed by the recursive call above.
            base.RemoveShape(shape);
        }

        /// <summary>
        /// Always hooks TypesChanged and passes an empty Point, so placement is worked out by the
        /// overload below.
        /// </summary>
        private NamespaceShape AddNamespaceShape(Namespace ns, bool addTypes, bool createAlways)
        {
            return AddNamespaceShape(ns, new Point(), true, addTypes, createAlways);
        }

        /// <summary>
        /// When a box for the namespace already exists it is returned unchanged, and the position
        /// and flags are ignored. With createAlways false and no selected types it returns null, so
        /// callers must check the result.
        /// </summary>
        private NamespaceShape AddNamespaceShape(Namespace ns, Point position, bool hookEvent, bool addTypes, bool createAlways)
        {
            NamespaceShape nsp;

            if (!_namespaceShapes.TryGetValue(ns.FullName, out nsp))
            {
                List<BaseType> types = new List<BaseType>();

                foreach (BaseType type in ns.BaseTypes)
                {
                    if (Surface.IsSelectedNode(type))
                        types.Add(type);
                }

                if (types.Count == 0 && !createAlways)
                    return null;

                nsp = new NamespaceShape(this, ns);

                _namespaceShapes.Add(ns.FullName, nsp);

                Surface.Shapes.Add(nsp);

                ContentCanvas.Children.Add(nsp);

                // If WpfUtilities.IsEmpty reports the point as empty, the box is placed at
                // GetCenterFrom(this) instead.
                if (WpfUtilities.IsEmpty(position))
                    position = nsp.GetCenterFrom(this);

                nsp.SetPosition(position);

                // The handler may still be hooked from a box removed earlier, so it is unhooked
                // first and never doubled.
                if (hookEvent)
                {
                    ns.TypesChanged -= DispatcherOnNamespaceTypesChanged;
                    ns.TypesChanged += DispatcherOnNamespaceTypesChanged;
                }

                // The box is already in the map at this point, so AddNode finds it through
                // TryGetValue instead of creating another one.
                if (addTypes && types.Count > 0)
                {
                    foreach (BaseType type in types)
                        AddNode(type, false);

                    nsp.LayoutChildren();
                }
            }

            return nsp;
        }
        
        /// <summary>
        /// The handling is deferred through WpfUtilities.BeginInvoke, and the delegate captures
        /// sender and e unchanged.
        /// </summary>
        private void DispatcherOnNamespaceTypesChanged(object sender, NodeChangedEventArgs e)
        {
            WpfUtilities.BeginInvoke(
                this,
                delegate()
                {
                    OnNamespaceTypesChanged(sender, e);
                });
        }

        /// <summary>
        /// Returns true when the box is already empty, or when the event removes the node shown by
        /// the box's only shape. For example, a box holding just entity X, hit by the removal of X,
        /// gives true, while a box with two shapes gives false.
        /// </summary>
        private bool LastShapeRemoved(NodeChangedEventArgs e, NamespaceShape nss)
        {
            if (nss.ShapeCount == 0)
                return true;

            if (e.RemovedChildNode == null)
                return false;

            if (nss.ShapeCount != 1)
                return false;

            Entity entity = e.RemovedChildNode as Entity;

            if (entity != null)
            {
                if (nss.GetShape(entity) != null)
                    return true;

                return false;
            }

            Enumeration enumeration = e.RemovedChildNode as Enumeration;

            if (enumeration != null)
            {
                if (nss.GetShape(enumeration) != null)
                    return true;

                return false;
            }

            return false;
        }

        private void OnNamespaceTypesChanged(object sender, NodeChangedEventArgs e)
        {
            Namespace ns = (Namespace)sender;

            NamespaceShape nss;

            // The result is ignored, and nss stays null when the namespace has no box.
            _namespaceShapes.TryGetValue(ns.FullName, out nss);

            // if a namespace is not there anymore, remove the shape  
            if (nss != null && LastShapeRemoved(e, nss))
            {
                RemoveShape(nss);
                return;
            }

            // also if has no types, shouldn't have a shape.
            if (ns.BaseTypesCount == 0)
                return;

            // if it is a new page, or a new type added
            if (nss == null && e.RemovedChildNode == null)
                nss = AddNamespaceShape(ns, new Point(), false, true, false);

            if (nss != null)
                nss.OnTypesChanged(sender, e);
        }

        /// <summary>
        /// The order matters: shapes are cleared, the graph is rebuilt on ContentCanvas, and then
        /// the map is emptied. TypesChanged handlers are left hooked here, and LayoutShapes rehooks
        /// them.
        /// </summary>
        private void Initialize()
        {
            ClearNonCommentShapes();
            _graph = new AStarGraph(ContentCanvas);
            _namespaceShapes.Clear();
        }

        /// <summary>
        /// A box is attempted only when the new namespace already has types, and it needs at least
        /// one selected type to appear.
        /// </summary>
        protected override void OnProjectNamespaceAdded(object sender, NamespaceChangedEventArgs e)
        {
            e.Namespace.TypesChanged += DispatcherOnNamespaceTypesChanged;

            if (e.Namespace.BaseTypesCount > 0)
                AddNamespaceShape(e.Namespace, new Point(), false, true, false);
        }

        protected override void OnProjectNamespaceRemoved(object sender, NamespaceChangedEventArgs e)
        {
            e.Namespace.TypesChanged -= DispatcherOnNamespaceTypesChanged;

            Shape shape = GetShape(e.Namespace);

            if (shape != null)
                RemoveShape(shape);
        }

        /// <summary>
        /// If the new shape's scaled centre minus one tile falls left of or above its box's
        /// left-top corner, the box moves to that point. For example, with a centre of (100,80), a
        /// 50x40 tile and the box at (70,50), the box moves by (20,10) to (50,40), and its links
        /// are refreshed.
        /// </summary>
        public override void PositionNewshape(Shape shape)
        {
            Point center = GetScaledCenter(shape);

            if (shape.ParentShape != null)
            {
                Point pp = GetScaledLeftTop(shape.ParentShape);

                if (center.X - TileWidth < pp.X || center.Y - TileHeight < pp.Y)
                {
                    // ok we're out of the namespace, we have to move the namespace
                    // too. and if we find an empty space near the shape we'll 
                    // reposition it.

                    pp -= new Vector(pp.X - (center.X - TileWidth), pp.Y - (center.Y - TileHeight));

                    shape.ParentShape.SetAbsolutePosition(pp);

                    RefreshLinks(shape.ParentShape);
                }
            }

            GroupPanel.LayoutNewChild(center, shape);
        }

        /// <summary>
        /// Layout-change notifications are suppressed during the rebuild and turned back on at the
        /// end. Custom properties are saved before Initialize wipes the shapes, and they are
        /// restored after the links are rebuilt.
        /// </summary>
        public override void LayoutShapes(ModelerSurfaceLayoutOptions options)
        {
            RaiseLayoutChanges = false;

            SaveShapesCustomProperties(options);

            Initialize();

            List<EntityShape> derivedShapes = new List<EntityShape>();
            List<EnumerationLink> enumerationShapes = new List<EnumerationLink>();

            // Uses the selection directly when it is already a DistinctDictionary, and otherwise
            // copies it into one.
            DistinctDictionary<Node> selection = Surface.GetSelectedNodes() as DistinctDictionary<Node>;

            if (selection == null)
                selection = new DistinctDictionary<Node>(Surface.GetSelectedNodes());

            List<Namespace> namespaces = new List<Namespace>(Project.AllNamespaces);

            // Works out the row size as roughly the ceiling of the square root of namespaces plus
            // one. For example, 7 namespaces give itemCount 8, and sqrt(8) truncates to 2, which
            // becomes 3 because 8 > 4. Only namespaces that actually produce a box advance
            // rowCount.
            int itemCount = namespaces.Count + 1;

            int rowSize = (int)Math.Sqrt(itemCount);

            if (itemCount > rowSize * rowSize)
                rowSize++;

            int rowCount = 0;

            double left = TileMargin;
            double top = TileMargin;

            double maxTop = 0;

            foreach (Namespace ns in namespaces)
            {
                // Rehooking with a removal first prevents double subscription. Namespaces with no
                // types keep the handler, so later additions can create their box.
                ns.TypesChanged -= DispatcherOnNamespaceTypesChanged;
                ns.TypesChanged += DispatcherOnNamespaceTypesChanged;

                if (ns.BaseTypesCount == 0)
                    continue;

                NamespaceShape ns2 = null;

                foreach (BaseType type in ns.Types)
                {
                    if (selection.Contains(type))
                    {
                        // The box is created lazily on the first selected type, at the current
                        // grid cell. Children are re-laid out after each type is added.
                        if (ns2 == null)
                            ns2 = AddNamespaceShape(ns, new Point(left, top), false, false, true);

                        Shape shape = ns2.AddBaseTypeShape(type);
                        Surface.Shapes.Add(shape);
                        ns2.LayoutChildren();
                    }
                }

                // A namespace with types but no selected ones gets no box and is unhooked.
                if (ns2 == null)
                {
                    ns.TypesChanged -= DispatcherOnNamespaceTypesChanged;
                    continue;
                }

                // The box's size is measured after its children are laid out. The next column
                // starts that far right plus one tile, and each row is as tall as its tallest box
                // plus one tile.
                Size nsSize = ns2.GetSize();

                left += nsSize.Width + this.TileWidth;

                if (nsSize.Height > maxTop)
                    maxTop = nsSize.Height;

                rowCount++;

                if (rowCount == rowSize)
                {
                    left = TileMargin;
                    top = top + maxTop + this.TileHeight;

                    maxTop = 0;
                    rowCount = 0;
                }

                // Derived entities and properties typed by project enumerations are collected
                // here. Their links are only built after every box exists.
                foreach (Shape s in ns2.Shapes)
                {
                    EntityShape entshape = s as EntityShape;

                    if (entshape != null)
                    {
                        if (entshape.Entity.IsProjectDerived)
                            derivedShapes.Add(entshape);

                        foreach (Property prop in entshape.Entity.Properties)
                        {
                            if (prop.ProjectEnumeration != null)
                            {
                                EnumerationLink shape = new EnumerationLink(entshape, prop);
                                enumerationShapes.Add(shape);
                            }
                        }
                    }
                }
            }

            // With ShowLinks off, the rebuilt layout has no relation, derivation or enumeration
            // links.
            if (FontsAndColorsOptions.Current.CurrentSet.ShowLinks)
            {
                AddRelationLinks(this.Project.Relations);
                AddDerivedLinks(derivedShapes);
                AddEnumerationRefLinks(enumerationShapes);
            }

            RestoreShapesCustomProperties(options);
            RestoreShapesFromModelSurface(options);

            FocusUtilities.EnsureSurfaceFocus(this);

            RaiseLayoutChanges = true;
            ScrollCanvas.InvalidateMeasure();
        }

        /// <summary>
        /// Clears the Background custom property on every box and its children, then lets each link
        /// recompute its colours.
        /// </summary>
        public override void AutoUncolor(AutoColorOptions options)
        {
            foreach (NamespaceShape ns in NamespaceShapes)
            {
                ns.SetCustomPropertyValue("Background", null);

                if (ns.ShapeCount > 0)
                {
                    foreach (Shape shape in ns.Shapes)
                        shape.SetCustomPropertyValue("Background", null);
                }
            }

            VisitLinks(
                delegate(Link link)
                {
                    link.RecomputeColors();
                });
        }

        public override void AutoColor(AutoColorOptions options)
        {
            // Falls back first to the current colour set's options and then to new defaults.
            if (options == null)
            {
                options = FontsAndColorsOptions.Current.CurrentSet.AutoColorOptions;
                if (options == null)
                    options = new AutoColorOptions();
            }

            // The default format uses the first six arguments as two hex colours. Arguments 6 to 8
            // carry the seed, the box count and the namespace, and the shape format adds the shape
            // colour, the index and the node as arguments 9 to 13.
            if (options.RotatingBrushFormat == null)
                options.RotatingBrushFormat = "LinearGradient(SC=#{0:X2}{1:X2}{2:X2}|EC=#{3:X2}{4:X2}{5:X2})";

            float hue = options.FirstNamespaceHue;

            float lastHue = hue;

            int rotatingBrushSeed = 0;

            foreach (NamespaceShape ns in NamespaceShapes)
            {
                Hsb color = new Hsb(hue, options.Saturation, options.Brightness);
                System.Windows.Media.Color wpfcolor = color.ToColor();

                // The gradient runs from this box's hue to the previous box's hue. The first box
                // uses the same hue for both.
                Hsb color2 = new Hsb(lastHue, options.Saturation, options.Brightness);
                System.Windows.Media.Color wpfcolor2 = color2.ToColor();

                if (options.ColorNamespaces)
                    ns.SetCustomPropertyValue("Background", String.Format(options.RotatingBrushFormat, wpfcolor.R, wpfcolor.G, wpfcolor.B, wpfcolor2.R, wpfcolor2.G, wpfcolor2.B, rotatingBrushSeed, _namespaceShapes.Count, ns.Namespace));

                int shapesCount = 0;

                if (ns.ShapeCount > 0 && options.ColorShapes)
                {
                    float lastHue2 = (hue);

                    // Child hues start at the box hue and step by the gap between the two hues
                    // divided by the child count. For the first box the gap is 0, so all its
                    // children share one hue.
                    float hop2 = (hue - lastHue) / ns.ShapeCount;
                    foreach (Shape s in ns.Shapes)
                    {
                        Hsb scolor = new Hsb(lastHue2 + (hop2 * shapesCount), options.ShapeSaturation, options.ShapeBrightness);
                        System.Windows.Media.Color wpfscolor = scolor.ToColor();
                        s.SetCustomPropertyValue("Background", String.Format(options.RotatingShapeBrushFormat, wpfcolor.R, wpfcolor.G, wpfcolor.B, wpfcolor2.R, wpfcolor2.G, wpfcolor2.B, rotatingBrushSeed, _namespaceShapes.Count, ns.Namespace, wpfscolor.R, wpfscolor.G, wpfscolor.B, shapesCount, s.ModelNode));
                        shapesCount++;
                    }
                }

                lastHue = hue;
                // The hue advances by 1 / box count / RotatingHueFactor and wraps past 1. For
                // example, 4 boxes with a factor of 1 step by 0.25.
                hue += 1f / _namespaceShapes.Count / options.RotatingHueFactor;

                if (hue > 1)
                    hue--;

                rotatingBrushSeed++;
            }

            VisitLinks(
                delegate(Link link)
                {
                    link.RecomputeColors();
                });
        }

        public override string ToString()
        {
            return "NamespaceSurface: " + (this.Surface == null ? null : this.Surface.Name);
        }
    }
}
