/*
 * Hosts a model surface's diagram on a zoomable, scrollable canvas and keeps three things in step:
 * the canvas children, the model surface's shape list and the link graph. Derived views place the
 * shapes in LayoutShapes; around that call the surface captures layouts keyed by shape key,
 * restores them afterwards, or reads them from the model surface, with RaiseLayoutChanges and
 * BeginUpdate/EndUpdate holding back change events while shapes are rebuilt. Links are always
 * rebuilt from the project's relations, base entities and enumeration-typed properties rather than
 * stored. Commands open WinForms dialogs and then show or relink the affected shapes, and static
 * SaveAsImage overloads render surfaces or single types to image files.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using GalreTo.Model;
using GalreTo.Model.Design;
using GalreTo.Modeler.Controls;
using GalreTo.Modeler.Design;
using GalreTo.Modeler.Utilities;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Modeler.Surface
{
    /// <summary>
    /// Base of the diagram views of a model surface (namespaces, solar, radial, tree). It owns the
    /// scrollable, zoomable canvas the shapes and links are drawn on, maps visuals back to model
    /// nodes, keeps the shapes' layout between two layouts and in the model surface, and runs the
    /// surface commands (add, delete, paste, search, arrange).
    /// </summary>
    public abstract class ModelerSurface : UserControl
    {
        /// <summary>
        /// The model node (or shape) a visual stands for.
        /// </summary>
        public static readonly DependencyProperty ModelNodeProperty =
            DependencyProperty.RegisterAttached("ModelNode", typeof(object), typeof(ModelerSurface), new PropertyMetadata(null));

        /// <summary>
        /// Site whose services and container the attribute editor reaches through ServiceProvider
        /// and TypeDescriptorContext; both answer null when it is null.
        /// </summary>
        internal ISite _site;
        private readonly ScrollViewer _scrollViewer;
        private readonly RectangleSelectionGesture _selection;
        private readonly Pan _pan;
        private readonly MapZoom _zoom;
        /// <summary>
        /// Depth of nested BeginUpdate calls; RaiseLayoutChanges is put back only when this returns
        /// to zero.
        /// </summary>
        private int _updateCount;
        /// <summary>
        /// Value of RaiseLayoutChanges when the outermost BeginUpdate ran, so EndUpdate restores it
        /// rather than forcing it back to true.
        /// </summary>
        private bool _raiseLayoutChangesBeforeUpdate;
        private readonly List<CommentShape> _commentShapes = new List<CommentShape>();
        /// <summary>
        /// A captured layout waiting for the next RestoreShapesCustomProperties, which consumes and
        /// clears it; set by SetShapesLayout or SaveShapesCustomProperties.
        /// </summary>
        private Dictionary<string, ShapeLayout> _shapesLayout;
        private string _entityNameFormat;
        private string _propertyNameFormat;
        /// <summary>
        /// Parsed once when EntityNameFormat is set, so shapes reuse it instead of parsing the
        /// format each time they draw a header.
        /// </summary>
        private FormatEvaluator _entityNameFormatEvaluator;

        public event EventHandler<LayoutChangedEventArgs> LayoutChanged;
        public event EventHandler<ModelNodeEventArgs> ModelNodeChanged;
        public event EventHandler<ModelNodeEventArgs> ModelNodeDoubleClicked;
        public event EventHandler<ModelNodeEventArgs> ModelNodeNavigate;
        public event EventHandler<RelationCreatedEventArgs> RelationCreated;
        public event EventHandler<EnumerationReferencedEventArgs> EnumerationReferenced;
        public event EventHandler<TypeSetEventArgs> TypeSet;
        public event EventHandler<ShapeEventArgs> ShapeRemoved;

        protected ModelerSurface(GalreTo.Model.Design.Surface surface)
        {
            if (surface == null)
                throw new ArgumentNullException("surface");

            // Must be set before anything below, because Project and the event subscriptions read
            // through Surface.
            Surface = surface;
            RaiseLayoutChanges = true;
            Focusable = true;
            AllowDrop = true;

            // The canvas is built with the tile size, so a derived view that overrides TileHeight
            // or TileWidth gets its own grid here.
            ScrollCanvas = new ScrollCanvas(TileHeight, TileWidth);
            _scrollViewer = new ScrollViewer();
            _scrollViewer.CanContentScroll = true;
            _scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            _scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            _scrollViewer.Content = ScrollCanvas;
            Content = _scrollViewer;

            // Ctrl+wheel zooms, a drag on the canvas pans or moves shapes, Shift+drag selects
            _zoom = new MapZoom(ScrollCanvas);
            _selection = new RectangleSelectionGesture(ContentCanvas);
            _pan = new Pan(ContentCanvas, _zoom, _selection);

            // Name formats start from the application options; SaveAsImage can override the
            // property format afterwards.
            Options options = Options.Current;
            EntityNameFormat = options.EntityNameFormat;
            PropertyNameFormat = options.PropertyNameFormat;

            // The surface stays subscribed to the project's namespace events for as long as the
            // project holds these handlers.
            Project.NamespaceAdded += DispatcherOnProjectNamespaceAdded;
            Project.NamespaceRemoved += DispatcherOnProjectNamespaceRemoved;
        }

        #region Attached model node

        public static void SetModelNode(DependencyObject element, object value)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            element.SetValue(ModelNodeProperty, value);
        }

        /// <summary>
        /// The model node of the element, or of its nearest ancestor that has one.
        /// </summary>
        public static object GetModelNode(DependencyObject element)
        {
            // Walks up from the element until some element carries a model node, so a click on any
            // inner part of a shape finds the shape's node.
            while (element != null)
            {
                object value = element.GetValue(ModelNodeProperty);
                if (value != null)
                    return value;

                // Only visuals have a visual parent; other elements, such as content elements
                // inside text, go straight to their logical parent.
                DependencyObject parent = element is Visual || element is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(element) : null;
                // When the visual tree ends (for example at a popup's root), the walk carries on
                // through the logical tree; null at both ends stops it.
                element = parent ?? LogicalTreeHelper.GetParent(element);
            }

            return null;
        }

        #endregion

        #region Properties

        public GalreTo.Model.Design.Surface Surface { get; private set; }

        public Project Project
        {
            get { return Surface.Project; }
        }

        public abstract ModelerSurfaceLayout Layout { get; }

        public abstract IGraph Graph { get; }

        public ScrollCanvas ScrollCanvas { get; private set; }

        public Canvas ContentCanvas
        {
            get { return ScrollCanvas.ContentCanvas; }
        }

        /// <summary>
        /// Grid step of the scroll canvas, 40 by 40 unless a derived view overrides it; TileMargin,
        /// 20 here, is the spacing between tiled shapes.
        /// </summary>
        public virtual double TileWidth
        {
            get { return 40; }
        }

        public virtual double TileHeight
        {
            get { return 40; }
        }

        public virtual double TileMargin
        {
            get { return 20; }
        }

        /// <summary>
        /// Off while a layout rebuilds the shapes, so the rebuild does not count as a user change.
        /// </summary>
        public bool RaiseLayoutChanges { get; set; }

        /// <summary>
        /// The entity header format; a null or empty format shows the entity name.
        /// </summary>
        public string EntityNameFormat
        {
            get { return _entityNameFormat; }
            set
            {
                _entityNameFormat = value;
                // The format is parsed against Entity on every set; a null or empty value leaves
                // no evaluator, which is the signal to show the plain name.
                _entityNameFormatEvaluator = string.IsNullOrEmpty(value) ? null : FormatEvaluator.Parse(value, typeof(Entity), false);
            }
        }

        public FormatEvaluator EntityNameFormatEvaluator
        {
            get { return _entityNameFormatEvaluator; }
        }

        /// <summary>
        /// The member line format; a null or empty format shows the member name.
        /// </summary>
        public string PropertyNameFormat
        {
            get { return _propertyNameFormat; }
            set { _propertyNameFormat = value; }
        }

        public IEnumerable<CommentShape> CommentShapes
        {
            get { return _commentShapes; }
        }

        /// <summary>
        /// The shapes placed for model types.
        /// </summary>
        public virtual IEnumerable<Shape> Shapes
        {
            // Comment shapes are children of the canvas too, so they are filtered out here and
            // reached through CommentShapes instead.
            get { return ContentCanvas.Children.OfType<Shape>().Where(s => !(s is CommentShape)); }
        }

        public virtual IEnumerable<NamespaceShape> NamespaceShapes
        {
            get { yield break; }
        }

        /// <summary>
        /// Every shape whose layout is kept: group shapes, their children and the comments.
        /// </summary>
        protected virtual IEnumerable<Shape> KeyShapes
        {
            get
            {
                foreach (Shape shape in Shapes)
                    yield return shape;

                foreach (CommentShape shape in _commentShapes)
                    yield return shape;
            }
        }

        /// <summary>
        /// False while a layout rebuilds the shapes: model change notifications are then left to
        /// the layout.
        /// </summary>
        public bool CanUpdate()
        {
            return RaiseLayoutChanges;
        }

        public bool CanDeleteSelectedNode
        {
            get
            {
                Node node = FocusUtilities.SelectedObject as Node;
                // The project itself and any node without a model parent cannot be deleted,
                // because DeleteSelectedNode removes the node from its parent's ChildNodes.
                return node != null && !(node is Project) && node.ModelParent != null;
            }
        }

        public bool CanCopySelectedNode
        {
            get { return FocusUtilities.SelectedObject is Node; }
        }

        #endregion

        #region Shapes

        public abstract Shape AddNode(Node node);

        public virtual Shape GetShape(object node)
        {
            if (node == null)
                return null;

            // Wrappers from tree views or property grids are unwrapped recursively, so a wrapper
            // of a wrapper still finds the shape.
            IComponentWrapper wrapper = node as IComponentWrapper;
            if (wrapper != null)
                return GetShape(wrapper.Component);

            Shape shape = node as Shape;
            if (shape != null)
                return shape;

            // Comments are matched by reference first; they are not in Shapes, so without this
            // loop a comment's node would never find its shape.
            foreach (CommentShape comment in _commentShapes)
            {
                if (comment.ModelNode == node)
                    return comment;
            }

            // Type shapes are matched with Equals, so a node that compares equal to the shown one
            // also finds the shape; the first match wins.
            foreach (Shape candidate in Shapes)
            {
                if (Equals(candidate.ModelNode, node))
                    return candidate;
            }

            return null;
        }

        public virtual NamespaceShape GetNamespaceShape(string namespaceFullName)
        {
            return null;
        }

        /// <summary>
        /// The shape showing the node, or the container shape of the node's type (a property gives
        /// its entity's shape).
        /// </summary>
        public ContainerShape GetContainerShape(object node)
        {
            ContainerShape shape = GetShape(node) as ContainerShape;
            if (shape != null)
                return shape;

            Node modelNode = node as Node;
            if (modelNode == null)
                return null;

            // A node with no shape of its own falls back to the type that contains it, e.g. a
            // property of entity Customer returns Customer's container shape.
            BaseType type = Node.GetParentNode<BaseType>(modelNode);
            return type == null ? null : GetShape(type) as ContainerShape;
        }

        public IEnumerable<Shape> GetShapesIntersecting(Point position)
        {
            return ScrollCanvas.GetShapesIntersecting(position);
        }

        public IEnumerable<T> GetShapesIntersecting<T>(Rect bounds) where T : Shape
        {
            return ScrollCanvas.GetShapesIntersecting<T>(bounds);
        }

        /// <summary>
        /// The group shape that holds the focus, or that holds the focused shape.
        /// </summary>
        public GroupShape GetSelectedGroup()
        {
            Shape shape = GetShape(FocusUtilities.SelectedObject);
            // Climbs ParentShape from the focused shape, so focusing an entity inside a namespace
            // group returns that group; null when nothing focused is shown here.
            while (shape != null)
            {
                GroupShape group = shape as GroupShape;
                if (group != null)
                    return group;

                shape = shape.ParentShape;
            }

            return null;
        }

        /// <summary>
        /// Removes the shape from the canvas, from the model surface and from the link graph.
        /// </summary>
        protected virtual void RemoveShape(Shape shape)
        {
            if (shape == null)
                throw new ArgumentNullException("shape");

            // A copy of the links is walked so that removing each link does not enumerate a
            // collection that the removal may change.
            foreach (ILink link in new List<ILink>(shape.Links))
            {
                RemoveLink(link);
            }

            ContentCanvas.Children.Remove(shape);
            // The shape leaves the model surface's list as well as the canvas, so a later
            // SaveLayout does not write it back.
            Surface.Shapes.Remove(shape);

            CommentShape comment = shape as CommentShape;
            if (comment != null)
            {
                _commentShapes.Remove(comment);
            }

            // Raised last, when the shape is already off the canvas, the surface and the comment
            // list.
            EventHandler<ShapeEventArgs> handler = ShapeRemoved;
            if (handler != null)
            {
                handler(this, new ShapeEventArgs(shape));
            }
        }

        /// <summary>
        /// Removes the shape that shows the node, if any.
        /// </summary>
        public void RemoveAssociatedShape(Node node)
        {
            Shape shape = GetShape(node);
            if (shape != null)
            {
                RemoveShape(shape);
            }
        }

        public void DeleteAllComments()
        {
            foreach (CommentShape comment in new List<CommentShape>(_commentShapes))
            {
                RemoveShape(comment);
            }
        }

        public void AddCommentShape(CommentShape shape)
        {
            if (shape == null)
                throw new ArgumentNullException("shape");

            // A comment is added to all three places at once; RemoveShape undoes each of them.
            _commentShapes.Add(shape);
            ContentCanvas.Children.Add(shape);
            Surface.Shapes.Add(shape);
        }

        /// <summary>
        /// Clears the canvas (links, shapes and the model surface's shape list) but keeps the
        /// comments, which belong to no layout.
        /// </summary>
        protected void ClearNonCommentShapes()
        {
            List<UIElement> remove = new List<UIElement>();
            foreach (UIElement element in ContentCanvas.Children)
            {
                // Comments and the backdrop survive a layout rebuild; everything else, links
                // included, is removed.
                if (element is CommentShape || element == ScrollCanvas.Backdrop)
                    continue;

                Link link = element as Link;
                if (link != null)
                {
                    // Links are detached from their shapes before they leave the canvas, so the
                    // shapes no longer hold them.
                    link.Detach();
                }
                remove.Add(element);
            }

            // Removal happens in a second pass because the children collection cannot change while
            // it is being enumerated.
            foreach (UIElement element in remove)
            {
                ContentCanvas.Children.Remove(element);
            }

            // Walking backwards keeps RemoveAt from shifting the entries not yet visited; comment
            // entries stay in the model surface.
            for (int i = Surface.Shapes.Count - 1; i >= 0; i--)
            {
                if (!(Surface.Shapes[i] is CommentShape))
                {
                    Surface.Shapes.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Where a new shape goes: the middle of the visible part of the canvas.
        /// </summary>
        public virtual void PositionNewshape(Shape shape)
        {
            if (shape == null)
                throw new ArgumentNullException("shape");

            // The shape is placed first and then relinked, so its links are drawn from the new
            // position.
            shape.SetAbsolutePosition(GetScaledCenter(shape));
            RefreshLinks(shape);
        }

        /// <summary>
        /// The canvas point that puts the shape in the middle of the visible area.
        /// </summary>
        public Point GetScaledCenter(Shape shape)
        {
            if (shape == null)
                throw new ArgumentNullException("shape");

            // A zero scale is treated as 1, so the divisions below cannot divide by zero.
            double scale = ScrollCanvas.Scale.ScaleX == 0 ? 1 : ScrollCanvas.Scale.ScaleX;
            Size size = shape.GetSize();
            // Converts the viewport centre from scaled scroll units to canvas units, then backs
            // off half the shape: offset 400, viewport 800, scale 2 and width 100 give (400 + 400)
            // / 2 - 50 = 350.
            double x = (ScrollCanvas.HorizontalOffset + ScrollCanvas.ViewportWidth / 2) / scale - size.Width / 2;
            double y = (ScrollCanvas.VerticalOffset + ScrollCanvas.ViewportHeight / 2) / scale - size.Height / 2;
            // Clamped at zero so a shape larger than the view never gets a negative position.
            return new Point(Math.Max(0, x), Math.Max(0, y));
        }

        /// <summary>
        /// The shape's top left corner in canvas coordinates.
        /// </summary>
        public Point GetScaledLeftTop(Shape shape)
        {
            if (shape == null)
                throw new ArgumentNullException("shape");

            return shape.GetAbsolutePosition();
        }

        /// <summary>
        /// Scales and scrolls the view so the rectangle (canvas coordinates) fills it.
        /// </summary>
        public void ZoomToRect(Rect rect)
        {
            // Empty or flat rectangles would give an infinite or undefined scale, so they leave
            // the view unchanged.
            if (rect.IsEmpty || rect.Width <= 0 || rect.Height <= 0)
                return;

            // Before the scroll canvas has been measured its viewport is zero, so the control's
            // own size stands in; if that is zero too nothing happens.
            double viewportWidth = ScrollCanvas.ViewportWidth > 0 ? ScrollCanvas.ViewportWidth : ActualWidth;
            double viewportHeight = ScrollCanvas.ViewportHeight > 0 ? ScrollCanvas.ViewportHeight : ActualHeight;
            if (viewportWidth <= 0 || viewportHeight <= 0)
                return;

            // The smaller ratio makes the whole rectangle fit: a 1600 by 400 rectangle in an 800
            // by 600 view gives min(0.5, 1.5) = 0.5.
            double scale = Math.Min(viewportWidth / rect.Width, viewportHeight / rect.Height);
            // Never zooms in past 100%, so a small rectangle is shown at actual size rather than
            // blown up.
            scale = Math.Min(scale, 1);
            ScrollCanvas.Scale.ScaleX = scale;
            ScrollCanvas.Scale.ScaleY = scale;
            // Offsets are in scaled units, hence the rectangle's canvas origin times the scale;
            // with scale 0.5 a rectangle at x 1000 scrolls to 500.
            ScrollCanvas.SetHorizontalOffset(rect.X * scale);
            ScrollCanvas.SetVerticalOffset(rect.Y * scale);
        }

        #endregion

        #region Links

        public void VisitLinks(Action<Link> visitor)
        {
            if (visitor == null)
                throw new ArgumentNullException("visitor");

            // The links are copied to a list first, so the visitor may add or remove links while
            // the loop runs.
            foreach (Link link in ContentCanvas.Children.OfType<Link>().ToList())
            {
                visitor(link);
            }
        }

        private void AddLink(Link link)
        {
            ContentCanvas.Children.Add(link);
            // Views without a link graph still show links; they just are not registered for
            // routing.
            if (Graph != null)
            {
                Graph.Insert(link);
            }
            link.Invalidate();
        }

        private void RemoveLink(ILink link)
        {
            Link element = link as Link;
            // Only Link elements are on the canvas; any other ILink is ignored.
            if (element == null)
                return;

            element.Detach();
            if (Graph != null)
            {
                Graph.Remove(element);
            }
            ContentCanvas.Children.Remove(element);
        }

        /// <summary>
        /// One link per relation whose two entities are shown.
        /// </summary>
        protected void AddRelationLinks(IEnumerable<Relation> relations)
        {
            if (relations == null)
                return;

            foreach (Relation relation in relations)
            {
                AddRelationLink(relation);
            }
        }

        private void AddRelationLink(Relation relation)
        {
            ContainerShape left = GetShape(relation.Entity) as ContainerShape;
            ContainerShape right = GetShape(relation.RelatedEntity) as ContainerShape;
            if (left == null || right == null)
                return;

            // Only the left shape's links are checked for a link of the same relation, which keeps
            // a relation from being drawn twice when both of its entities are refreshed.
            foreach (ILink link in left.Links)
            {
                RelationLink existing = link as RelationLink;
                if (existing != null && existing.Relation == relation)
                    return;
            }

            AddLink(new RelationLink(Graph, relation, left, right));
        }

        /// <summary>
        /// One link from each derived entity to its base entity, when the base is shown.
        /// </summary>
        protected void AddDerivedLinks(IEnumerable<EntityShape> derivedShapes)
        {
            if (derivedShapes == null)
                return;

            foreach (EntityShape shape in derivedShapes)
            {
                // A derived entity whose base entity has no shape on this surface gets no link.
                EntityShape baseShape = GetShape(shape.Entity.BaseEntity) as EntityShape;
                if (baseShape != null)
                {
                    AddLink(new DerivedLink(Graph, shape, baseShape));
                }
            }
        }

        /// <summary>
        /// One link from each enumeration-typed property to its enumeration, when it is shown.
        /// </summary>
        protected void AddEnumerationRefLinks(IEnumerable<EnumerationLink> enumerationLinks)
        {
            if (enumerationLinks == null)
                return;

            foreach (EnumerationLink enumerationLink in enumerationLinks)
            {
                // The link is only made when the property's enumeration is shown; otherwise the
                // property stays unlinked.
                EnumerationShape target = GetShape(enumerationLink.Property.ProjectEnumeration) as EnumerationShape;
                if (target != null)
                {
                    AddLink(new EnumerationRefLink(Graph, enumerationLink.Shape, enumerationLink.Property, target));
                }
            }
        }

        /// <summary>
        /// Rebuilds the links of the shape (of each child of a group) from the model, then
        /// redraws them.
        /// </summary>
        public void RefreshLinks(Shape shape)
        {
            if (shape == null)
                throw new ArgumentNullException("shape");

            // A group has no links of its own to rebuild: each child is refreshed (children first,
            // through a copy of the list), then the group's links are redrawn.
            GroupShape group = shape as GroupShape;
            if (group != null)
            {
                foreach (Shape child in group.Shapes.ToList())
                {
                    RefreshLinks(child);
                }
                shape.InvalidateLinks();
                return;
            }

            EntityShape entityShape = shape as EntityShape;
            // Links are rebuilt only for entity shapes and only when the current fonts and colors
            // set shows links; other shapes just redraw what they have.
            if (entityShape != null && FontsAndColorsOptions.Current.CurrentSet.ShowLinks)
            {
                // Every link touching the entity is dropped and rebuilt from the model, covering
                // relations where it is either end, its own base link and links from entities
                // derived from it.
                foreach (ILink link in new List<ILink>(shape.Links))
                {
                    RemoveLink(link);
                }

                Entity entity = entityShape.Entity;
                // Each relation is passed whichever end this entity is; AddRelationLink itself
                // skips relations whose other entity is not shown.
                foreach (Relation relation in Project.Relations)
                {
                    if (relation.Entity == entity || relation.RelatedEntity == entity)
                    {
                        AddRelationLink(relation);
                    }
                }

                // Only an entity derived from a project entity can have a base shape, so others
                // skip the lookup.
                if (entity.IsProjectDerived)
                {
                    AddDerivedLinks(new[] { entityShape });
                }

                // The reverse direction: entities whose base is this one lost their link in the
                // removal above and get it back here.
                foreach (Shape other in Shapes.OfType<EntityShape>())
                {
                    if (other != entityShape && ((EntityShape)other).Entity.BaseEntity == entity)
                    {
                        AddDerivedLinks(new[] { (EntityShape)other });
                    }
                }

                // One enumeration link is collected per property typed by a project enumeration;
                // AddEnumerationRefLinks drops those whose enumeration is not shown.
                List<EnumerationLink> enumerationLinks = new List<EnumerationLink>();
                foreach (Property property in entity.Properties)
                {
                    if (property.ProjectEnumeration != null)
                    {
                        enumerationLinks.Add(new EnumerationLink(entityShape, property));
                    }
                }
                AddEnumerationRefLinks(enumerationLinks);
            }

            // Runs for every non-group shape, entity or not, so existing links follow the shape's
            // current position.
            shape.InvalidateLinks();
        }

        #endregion

        #region Layout

        public abstract void LayoutShapes(ModelerSurfaceLayoutOptions options);

        public virtual void AutoColor(AutoColorOptions options)
        {
        }

        public virtual void AutoUncolor(AutoColorOptions options)
        {
        }

        protected internal virtual void OnRibbonStyleChanged()
        {
        }

        protected internal virtual void OnLayoutChanged(object sender, LayoutChangedEventArgs e)
        {
            // While a layout rebuilds shapes or an update batch is open, layout changes are
            // swallowed entirely: neither the model surface nor LayoutChanged hears of them.
            if (!RaiseLayoutChanges)
                return;

            // Only a dirty change marks the model surface as changed; a clean one still reaches
            // LayoutChanged listeners.
            if (e != null && e.IsDirty)
            {
                Surface.ShapesChanged();
            }

            EventHandler<LayoutChangedEventArgs> handler = LayoutChanged;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        /// <summary>
        /// Writes the current layout into the model surface (it is saved with the model).
        /// </summary>
        public void SaveLayout()
        {
            // Shapes created since the last save are added to the model surface's list, so each
            // key shape is in it once.
            foreach (Shape shape in KeyShapes)
            {
                if (!Surface.Shapes.Contains(shape))
                {
                    Surface.Shapes.Add(shape);
                }
            }
            // Signals the model surface even when no shape was added, so current positions are
            // taken into account.
            Surface.ShapesChanged();
        }

        /// <summary>
        /// The positions and custom properties of the shapes, by key.
        /// </summary>
        public object GetShapesState()
        {
            return CaptureLayout();
        }

        /// <summary>
        /// After an import added shapes: puts the other shapes back where the state (from
        /// GetShapesState) had them and draws the new shapes' links.
        /// </summary>
        public void RefreshShapesState(object state, IEnumerable<Shape> newShapes)
        {
            Dictionary<string, ShapeLayout> layout = state as Dictionary<string, ShapeLayout>;
            // The new shapes go into a set so the restore loop can skip them with one lookup each;
            // null means none were added.
            HashSet<Shape> added = new HashSet<Shape>(newShapes ?? Enumerable.Empty<Shape>());
            if (layout != null)
            {
                foreach (Shape shape in KeyShapes.ToList())
                {
                    ShapeLayout shapeLayout;
                    // New shapes keep the positions the import gave them; other shapes with a key
                    // found in the state are put back. Shapes whose key is unknown are left where
                    // they are.
                    if (!added.Contains(shape) && shape.Key != null && layout.TryGetValue(shape.Key, out shapeLayout))
                    {
                        shapeLayout.Apply(shape);
                    }
                }
            }

            // Only the new shapes are relinked; RefreshLinks on them also restores links to the
            // shapes that were already there.
            foreach (Shape shape in added)
            {
                RefreshLinks(shape);
            }
        }

        /// <summary>
        /// Gives the shape the focus (it becomes the selected object).
        /// </summary>
        public void Focus(Shape shape)
        {
            FocusUtilities.Focus(shape);
        }

        /// <summary>
        /// Gives the focus to the node's shape (or to the shape itself), if this surface shows it.
        /// </summary>
        public void Focus(object node)
        {
            Focus(node, false);
        }

        public void Focus(object node, bool zoomTo)
        {
            // A shape passed in is used as is; anything else is looked up, and a node with no
            // shape here is ignored.
            Shape shape = node as Shape ?? GetShape(node);
            if (shape == null)
                return;

            if (zoomTo)
            {
                shape.ZoomTo();
            }
            Focus(shape);
        }

        /// <summary>
        /// The view's scale (1 is 100%).
        /// </summary>
        public double Zoom
        {
            get { return _zoom.Scale; }
        }

        public void ChangeZoom(double zoom)
        {
            _zoom.Scale = zoom;
        }

        /// <summary>
        /// Starts a batch of model changes: layout changes are not raised until the matching EndUpdate.
        /// </summary>
        public void BeginUpdate()
        {
            // Only the outermost call saves and turns off RaiseLayoutChanges, so Begin, Begin, End
            // leaves them off until the second End.
            if (_updateCount++ == 0)
            {
                _raiseLayoutChangesBeforeUpdate = RaiseLayoutChanges;
                RaiseLayoutChanges = false;
            }
        }

        public void EndUpdate()
        {
            // The count guard makes an extra EndUpdate a no-op instead of driving the count
            // negative.
            if (_updateCount > 0 && --_updateCount == 0)
            {
                RaiseLayoutChanges = _raiseLayoutChangesBeforeUpdate;
            }
        }

        /// <summary>
        /// The objects the property window lists along with the page object: the property grid
        /// objects of the surface's shapes and comments.
        /// </summary>
        public ICollection GetSelectableNodes(object pageObject)
        {
            List<object> list = new List<object>();
            // Type shapes and comments both count; objects equal to the page object are left out
            // so it is not listed twice.
            foreach (Shape shape in Shapes.Concat(CommentShapes))
            {
                object o = shape.PropertyGridObject;
                if (o != null && !o.Equals(pageObject))
                {
                    list.Add(o);
                }
            }
            return list;
        }

        /// <summary>
        /// Captures the layout before the view is replaced (see ModelerSurfaceHost.ChangeLayout);
        /// Reset captures nothing.
        /// </summary>
        public object SaveShapesLayout(ModelerSurfaceLayoutOptions options)
        {
            // Reset means the next view starts fresh, so null is returned and SetShapesLayout will
            // clear any kept layout.
            if ((options & ModelerSurfaceLayoutOptions.Reset) == ModelerSurfaceLayoutOptions.Reset)
                return null;

            return CaptureLayout();
        }

        /// <summary>
        /// Gives the next layout a captured layout to restore.
        /// </summary>
        public void SetShapesLayout(object state)
        {
            // Anything that is not a captured layout, including null, clears the pending layout.
            _shapesLayout = state as Dictionary<string, ShapeLayout>;
        }

        /// <summary>
        /// Before a layout rebuilds the shapes: keeps the current layout to restore it afterwards,
        /// unless Reset asks for a fresh layout or DontSaveLayout says one was already given.
        /// </summary>
        protected void SaveShapesCustomProperties(ModelerSurfaceLayoutOptions options)
        {
            // Reset wins over DontSaveLayout: even a layout handed over by SetShapesLayout is
            // dropped.
            if ((options & ModelerSurfaceLayoutOptions.Reset) == ModelerSurfaceLayoutOptions.Reset)
            {
                _shapesLayout = null;
                return;
            }

            // DontSaveLayout keeps what SetShapesLayout gave rather than overwriting it with the
            // shapes about to be rebuilt.
            if ((options & ModelerSurfaceLayoutOptions.DontSaveLayout) == ModelerSurfaceLayoutOptions.DontSaveLayout)
                return;

            _shapesLayout = CaptureLayout();
        }

        /// <summary>
        /// After a layout: puts back the kept positions and custom properties.
        /// </summary>
        protected void RestoreShapesCustomProperties(ModelerSurfaceLayoutOptions options)
        {
            // The layout is taken and cleared before it is applied, so it restores exactly one
            // layout pass.
            Dictionary<string, ShapeLayout> layout = _shapesLayout;
            _shapesLayout = null;
            if (layout == null)
                return;

            foreach (Shape shape in KeyShapes.ToList())
            {
                ShapeLayout shapeLayout;
                if (shape.Key != null && layout.TryGetValue(shape.Key, out shapeLayout))
                {
                    shapeLayout.Apply(shape);
                }
            }
        }

        /// <summary>
        /// With RestoreFromSurface, reads each shape's saved layout from the model surface.
        /// </summary>
        protected void RestoreShapesFromModelSurface(ModelerSurfaceLayoutOptions options)
        {
            if ((options & ModelerSurfaceLayoutOptions.RestoreFromSurface) != ModelerSurfaceLayoutOptions.RestoreFromSurface)
                return;

            // A copy of the saved elements is searched below, so adding comment shapes cannot
            // change the list being read.
            List<ShapeElement> elements = new List<ShapeElement>(Surface.ShapeElements);

            // comments belong to no model node: the saved ones are made again here
            foreach (ShapeElement element in elements)
            {
                // Comments already on the surface are not made again, so calling this twice does
                // not duplicate them.
                if (element.Type == "Comment" && element.Key != null && !_commentShapes.Any(c => c.Key == element.Key))
                {
                    AddCommentShape(new CommentShape(this, element.Key));
                }
            }

            foreach (Shape shape in KeyShapes.ToList())
            {
                IDesignShape designShape = shape;
                // An element must match both key and type, so a comment and a type shape that
                // share a key do not read each other's layout.
                ShapeElement element = elements.Find(e => e.Key == designShape.Key && e.Type == designShape.Type);
                if (element != null)
                {
                    designShape.Read(Surface, element.Element);
                }
            }
        }

        private Dictionary<string, ShapeLayout> CaptureLayout()
        {
            Dictionary<string, ShapeLayout> layout = new Dictionary<string, ShapeLayout>();
            foreach (Shape shape in KeyShapes)
            {
                // Shapes without a key cannot be restored and are skipped; when two shapes share a
                // key, the first one enumerated is kept.
                if (shape.Key != null && !layout.ContainsKey(shape.Key))
                {
                    layout.Add(shape.Key, new ShapeLayout(shape));
                }
            }
            return layout;
        }

        /// <summary>
        /// A shape's position, order and custom properties.
        /// </summary>
        private sealed class ShapeLayout
        {
            private readonly Point _position;
            private readonly int _zIndex;
            private readonly List<KeyValuePair<string, object>> _properties;

            public ShapeLayout(Shape shape)
            {
                // The custom properties are copied into a new list, so later changes to the
                // shape's own collection do not alter the captured layout.
                _position = shape.GetPosition();
                _zIndex = Panel.GetZIndex(shape);
                _properties = new List<KeyValuePair<string, object>>(shape._customNodeProperties);
            }

            public void Apply(Shape shape)
            {
                // Position and z-order first, then each custom property in the order captured.
                shape.SetPosition(_position);
                shape.SetZIndex(_zIndex);
                foreach (KeyValuePair<string, object> property in _properties)
                {
                    shape.SetCustomPropertyValue(property.Key, property.Value);
                }
            }
        }

        /// <summary>
        /// Moves the selected group so it overlaps no other group.
        /// </summary>
        public void MoveSelectedGroupOverlappingGroups()
        {
            // Does nothing when the focus is not in a group.
            GroupShape group = GetSelectedGroup();
            if (group != null)
            {
                group.MoveOverlappingGroups();
            }
        }

        /// <summary>
        /// Lays the selected group's children out again and fits the group to them.
        /// </summary>
        public void RearrangeSelectedGroup()
        {
            GroupShape group = GetSelectedGroup();
            if (group == null)
                return;

            // Children are laid out before the group is resized to fit them, and links are
            // refreshed last, from the final positions.
            group.LayoutChildren();
            group.AutoSize();
            RefreshLinks(group);
        }

        #endregion

        #region Project events

        private void DispatcherOnProjectNamespaceAdded(object sender, NamespaceChangedEventArgs e)
        {
            // The project event is queued through WpfUtilities.BeginInvoke with this control
            // instead of running the overridable handler inside the project's notification.
            WpfUtilities.BeginInvoke(this, delegate { OnProjectNamespaceAdded(sender, e); });
        }

        private void DispatcherOnProjectNamespaceRemoved(object sender, NamespaceChangedEventArgs e)
        {
            WpfUtilities.BeginInvoke(this, delegate { OnProjectNamespaceRemoved(sender, e); });
        }

        protected virtual void OnProjectNamespaceAdded(object sender, NamespaceChangedEventArgs e)
        {
        }

        protected virtual void OnProjectNamespaceRemoved(object sender, NamespaceChangedEventArgs e)
        {
        }

        #endregion

        #region Drag and drop

        /// <summary>
        /// The namespace or type dragged from a model tree (possibly wrapped), or null.
        /// </summary>
        protected object GetDropTarget(IDataObject data)
        {
            if (data == null)
                return null;

            // Formats are tried in the order the data object lists them; the first namespace or
            // type of this project wins, and nodes of another project are skipped.
            foreach (string format in data.GetFormats())
            {
                object o = data.GetData(format);
                IComponentWrapper wrapper = o as IComponentWrapper;
                if (wrapper != null)
                {
                    o = wrapper.Component;
                }

                Namespace ns = o as Namespace;
                if (ns != null && ns.Project == Project)
                    return ns;

                BaseType type = o as BaseType;
                if (type != null && type.Project == Project)
                    return type;
            }

            return null;
        }

        #endregion

        #region Model node events

        protected internal virtual void OnModelNodeNavigate(object sender, ModelNodeEventArgs e)
        {
            EventHandler<ModelNodeEventArgs> handler = ModelNodeNavigate;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        protected internal virtual void OnModelNodeChanged(object sender, ModelNodeEventArgs e)
        {
            EventHandler<ModelNodeEventArgs> handler = ModelNodeChanged;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        protected internal virtual void OnModelNodeDoubleClicked(object sender, ModelNodeEventArgs e)
        {
            EventHandler<ModelNodeEventArgs> handler = ModelNodeDoubleClicked;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        /// <summary>
        /// A tree node (or a whole shape) was dragged onto another shape (or one of its tree
        /// nodes). A property dropped on an enumeration asks to retype the property; a property or
        /// entity dropped on an entity or one of its properties asks for a relation; a type dropped
        /// on a property asks to set the property's type.
        /// </summary>
        public void OnLinkCreated(ContainerShape sourceShape, SimpleTreeViewNode sourceNode, Shape targetShape, SimpleTreeViewNode targetNode)
        {
            if (sourceShape == null || targetShape == null)
                return;

            // A tree node inside a shape is more precise than the shape, so its model node is
            // preferred, e.g. a property row rather than its entity.
            object source = GetTreeNodeModelNode(sourceNode) ?? sourceShape.ModelNode;
            object target = GetTreeNodeModelNode(targetNode) ?? targetShape.ModelNode;

            Property sourceProperty = source as Property;
            // Dropping on a property counts as dropping on its entity when a relation is wanted.
            Entity targetEntity = target as Entity ?? (target is Property ? ((Property)target).Entity : null);

            if (sourceProperty != null)
            {
                // Checked before the entity case, so a property dropped on an enumeration never
                // makes a relation.
                Enumeration enumeration = target as Enumeration;
                if (enumeration != null)
                {
                    EventHandler<EnumerationReferencedEventArgs> handler = EnumerationReferenced;
                    if (handler != null)
                    {
                        handler(this, new EnumerationReferencedEventArgs(sourceProperty, enumeration));
                    }
                    return;
                }

                // The relation starts from the dragged property's entity and names the target
                // property when the drop landed on one.
                if (targetEntity != null)
                {
                    OnRelationCreated(new RelationCreatedEventArgs(sourceProperty.Entity, sourceProperty, targetEntity, target as Property));
                }
                return;
            }

            BaseType sourceType = source as BaseType;
            if (sourceType == null)
                return;

            Property targetProperty = target as Property;
            // Retyping needs a drop on a property row; a type dropped on a whole shape falls
            // through to the relation case.
            if (targetProperty != null && targetNode != null)
            {
                EventHandler<TypeSetEventArgs> handler = TypeSet;
                if (handler != null)
                {
                    handler(this, new TypeSetEventArgs(targetProperty, sourceType.ClrFullTypeName));
                }
                return;
            }

            Entity sourceEntity = sourceType as Entity;
            // An entity dropped on an entity, or on a whole entity shape showing a property, asks
            // for a relation with no source property; other type pairs are ignored.
            if (sourceEntity != null && targetEntity != null)
            {
                OnRelationCreated(new RelationCreatedEventArgs(sourceEntity, null, targetEntity, targetProperty));
            }
        }

        private static object GetTreeNodeModelNode(SimpleTreeViewNode node)
        {
            ModelTreeViewNode modelNode = node as ModelTreeViewNode;
            return modelNode == null ? null : modelNode.ModelNode;
        }

        protected virtual void OnRelationCreated(RelationCreatedEventArgs e)
        {
            EventHandler<RelationCreatedEventArgs> handler = RelationCreated;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// A double click on a tree node or shape: the node is focused and its default editor
        /// opened (a method's body, a view, an instance...), through its component editor.
        /// </summary>
        public void HandleDoubleClick(object node)
        {
            // A tree node gives its model node and a shape gives the node it shows; anything else
            // is taken as the node itself.
            object modelNode = GetTreeNodeModelNode(node as SimpleTreeViewNode) ?? node;
            Shape shape = modelNode as Shape;
            if (shape != null)
            {
                modelNode = shape.ModelNode;
            }

            if (modelNode == null)
                return;

            // The component editor comes from the node's type descriptor; ModelNodeChanged is
            // raised only when the editor reports a change.
            if (System.ComponentModel.TypeDescriptor.GetEditor(modelNode, typeof(System.ComponentModel.ComponentEditor)) is System.ComponentModel.ComponentEditor editor)
            {
                if (editor.EditComponent(modelNode))
                {
                    OnModelNodeChanged(this, new ModelNodeEventArgs(modelNode));
                }
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Runs a WinForms dialog from the surface and disposes it.
        /// </summary>
        public System.Windows.Forms.DialogResult ShowDialog(System.Windows.Forms.Form form)
        {
            // The using block disposes the form whatever the result, even when ShowDialog throws,
            // so each form can be shown once only.
            using (form)
            {
                return form.ShowDialog();
            }
        }

        private bool ShowDialogOK(System.Windows.Forms.Form form)
        {
            return ShowDialog(form) == System.Windows.Forms.DialogResult.OK;
        }

        private string GetProposedNamespace()
        {
            // The proposed namespace for a new type comes from the selection: a selected
            // namespace, or the namespace of the type holding the selected node.
            Namespace ns = FocusUtilities.SelectedObject as Namespace;
            if (ns != null)
                return ns.FullName;

            Node node = FocusUtilities.SelectedObject as Node;
            // With no selection, or a selection outside any type, the project's default namespace
            // is proposed.
            BaseType type = node == null ? null : Node.GetParentNode<BaseType>(node);
            return type == null ? Project.DefaultNamespace : type.Namespace;
        }

        private void ShowNewShape(Node node)
        {
            // A new type only gets a shape when this surface's selectors include it; otherwise it
            // exists in the model but stays off this view.
            if (node == null || !Surface.IsSelectedNode(node))
                return;

            // An existing shape is reused so a type already shown is not added twice; either way
            // it is centred and focused.
            Shape shape = GetShape(node) ?? AddNode(node);
            if (shape != null)
            {
                PositionNewshape(shape);
                FocusUtilities.Focus(shape);
            }
        }

        public void AddNewEntity()
        {
            NewEntity form = new NewEntity(Project, GetProposedNamespace());
            if (ShowDialogOK(form))
            {
                ShowNewShape(form.Entity);
            }
        }

        public void AddNewEnumeration()
        {
            NewEnumeration form = new NewEnumeration(Project, GetProposedNamespace());
            if (ShowDialogOK(form))
            {
                ShowNewShape(form.Enumeration);
            }
        }

        public void AddNewEnumerationValue(Enumeration enumeration)
        {
            if (enumeration == null)
                return;

            ShowDialog(new NewEnumerationValue(enumeration));
        }

        public void AddNewProperty(Entity entity)
        {
            if (entity == null)
                return;

            if (ShowDialogOK(new NewProperty(entity)))
            {
                Shape shape = GetShape(entity);
                if (shape != null)
                {
                    RefreshLinks(shape);
                }
            }
        }

        public void AddNewMethod(Entity entity)
        {
            if (entity == null)
                return;

            ChooseMethodType choose = new ChooseMethodType();
            if (!ShowDialogOK(choose))
                return;

            // Both query kinds go to the query method form; every other method type goes to the
            // snippet form.
            if (choose.MethodType == MethodFormType.Cfql || choose.MethodType == MethodFormType.RawCfql)
            {
                ShowDialog(new CfqlMethodForm(entity, choose.MethodName));
            }
            else
            {
                ShowDialog(new SnippetMethodForm(entity, choose.MethodType, choose.MethodName));
            }
        }

        /// <summary>
        /// Opens the forms editor of the entity.
        /// </summary>
        public void AddNewForm(Entity entity)
        {
            if (entity == null)
                return;

            ShowDialog(new FormsEditor(entity));
        }

        public void AddNewView(Entity entity)
        {
            if (entity == null)
                return;

            ShowDialog(new NewView(entity, null));
        }

        public void AddNewInstance(Entity entity)
        {
            if (entity == null)
                return;

            ShowDialog(new NewInstance(entity, null));
        }

        public void AddNewRule(Node node)
        {
            // Without a node the rule is added to the project.
            if (node == null)
            {
                node = Project;
            }

            ShowDialog(new NewRule(node));
        }

        /// <summary>
        /// Opens the relation dialog for the selected entity (or the selected property's entity).
        /// </summary>
        public void AddNewRelation(Node node)
        {
            // The entity is found up the node's parent chain, so a selected property or method
            // gives its entity; the property is passed only when the node is one.
            Entity entity = node == null ? null : Node.GetParentNode<Entity>(node);
            Property property = node as Property;
            // Links are refreshed only after a confirmed dialog and when an entity is known, since
            // the new relation's shape is found through it.
            if (ShowDialogOK(new NewRelation(Project, entity, null, property, null, false)) && entity != null)
            {
                Shape shape = GetShape(entity);
                if (shape != null)
                {
                    RefreshLinks(shape);
                }
            }
        }

        /// <summary>
        /// Edits the attributes of the node (the project when none is given) in its attribute
        /// collection editor.
        /// </summary>
        public void AddNewAttribute(Node node)
        {
            if (node == null)
            {
                node = Project;
            }

            // Nodes without an Attributes property have nothing to edit, and the command returns.
            PropertyDescriptor descriptor = TypeDescriptor.GetProperties(node)["Attributes"];
            if (descriptor == null)
                return;

            System.Drawing.Design.UITypeEditor editor = descriptor.GetEditor(typeof(System.Drawing.Design.UITypeEditor)) as System.Drawing.Design.UITypeEditor;
            if (editor != null)
            {
                // The value is edited in place through the editor; ModelNodeChanged is raised once
                // the editor returns, whatever the user did in it.
                editor.EditValue(new TypeDescriptorContext(node, descriptor, _site), new ServiceProvider(_site), descriptor.GetValue(node));
                OnModelNodeChanged(this, new ModelNodeEventArgs(node));
            }
        }

        /// <summary>
        /// Takes the type (or namespace) off this surface: its selector excludes it from now on
        /// and its shape goes. The model is not changed.
        /// </summary>
        public void Remove(object node)
        {
            BaseType type = node as BaseType;
            if (type != null)
            {
                // Selectors naming the type are removed and the type is excluded, so a later
                // layout does not bring it back; the "Selectors" notification tells property views
                // the selectors changed.
                Surface.RemoveBaseTypeSelectors(type);
                Surface.ExcludeBaseType(type);
                RemoveAssociatedShape(type);
                ((Node)Surface).RaiseOnPropertyChanged("Selectors");
                return;
            }

            Namespace ns = node as Namespace;
            if (ns != null)
            {
                // Namespaces are handled by full name, which is how the surface's selectors and
                // exclusions refer to them.
                Surface.RemoveNamespaceSelectors(ns.FullName);
                Surface.ExcludeNamespace(ns.FullName);
                Shape shape = GetShape(ns);
                if (shape != null)
                {
                    RemoveShape(shape);
                }
                ((Node)Surface).RaiseOnPropertyChanged("Selectors");
            }
        }

        public void AddMembershipEntities()
        {
            ShowDialog(new MembershipEntities(Project));
        }

        public void CopyToClipboard()
        {
            Node.CopyToClipboard(FocusUtilities.SelectedObject);
        }

        public void CopyToClipboard(ClipboardOptions options, ProjectSaveOptions saveOptions)
        {
            Node.CopyToClipboard(FocusUtilities.SelectedObject, options, saveOptions);
        }

        public void PasteFromClipboard()
        {
            // With no node selected the paste goes to the project.
            Node node = FocusUtilities.SelectedObject as Node ?? Project;
            if (node.PasteFromClipboard())
            {
                // A successful paste re-runs the layout with no options, so current positions are
                // captured and restored around the new shapes.
                LayoutShapes(ModelerSurfaceLayoutOptions.None);
            }
        }

        /// <summary>
        /// Removes the selected node from the model after the user confirms.
        /// </summary>
        public void DeleteSelectedNode()
        {
            if (!CanDeleteSelectedNode)
                return;

            Node node = (Node)FocusUtilities.SelectedObject;
            if (System.Windows.Forms.MessageBox.Show("Are you sure you want to delete '" + node + "'?", "Delete", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) != System.Windows.Forms.DialogResult.Yes)
                return;

            // The shape is removed while the node is still in its parent, then the node leaves the
            // model.
            RemoveAssociatedShape(node);
            node.ModelParent.ChildNodes.Remove(node);
        }

        /// <summary>
        /// Asks for a shape of this surface by name; returns its node, or null.
        /// </summary>
        public object Search()
        {
            SearchShape form = new SearchShape(this);
            // Cancelling the dialog gives null.
            return ShowDialogOK(form) ? form.Node : null;
        }

        /// <summary>
        /// Searches the whole model; returns the chosen node, or null.
        /// </summary>
        public object ModelSearch()
        {
            GalreTo.Modeler.Design.ModelSearch form = new GalreTo.Modeler.Design.ModelSearch(Project);
            return ShowDialogOK(form) ? form.Node : null;
        }

        #endregion

        #region Images

        /// <summary>
        /// Renders the project's default surface (the first one when none is marked default) in
        /// the namespaces view, with its saved layout, to an image file. Needs no window.
        /// </summary>
        public static void SaveAsImage(Project project, string filePath)
        {
            if (project == null)
                throw new ArgumentNullException("project");

            if (filePath == null)
                throw new ArgumentNullException("filePath");

            GalreTo.Model.Design.Surface surface = null;
            // The first surface is taken and replaced by the first default one, which also ends
            // the loop; with A, B (default), C it picks B, with no default it picks A.
            foreach (GalreTo.Model.Design.Surface candidate in project.Surfaces)
            {
                if (surface == null || candidate.IsDefault)
                {
                    surface = candidate;
                }
                if (candidate.IsDefault)
                    break;
            }

            // A project without surfaces cannot be drawn, so this fails instead of writing an
            // empty image.
            if (surface == null)
                throw new GalreToModelerException("Project '" + project.DefaultNamespace + "' has no surface.");

            NamespacesSurface modelerSurface = new NamespacesSurface(surface);
            modelerSurface.LayoutShapes(ModelerSurfaceLayoutOptions.RestoreFromSurface);
            modelerSurface.SaveAsImage(filePath);
        }

        /// <summary>
        /// Renders each entity and enumeration of the types as its own shape to the image file
        /// string.Format(filePathFormat, type); other types get none. Needs no window (runs on an
        /// STA thread of its own when called from another one).
        /// </summary>
        public static void SaveAsImage(BaseTypeCollection types, string filePathFormat, SaveAsImageOptions options)
        {
            if (types == null)
                throw new ArgumentNullException("types");

            if (filePathFormat == null)
                throw new ArgumentNullException("filePathFormat");

            // WPF objects need an STA thread, so from any other apartment the same call is re-run
            // on a new STA thread and this thread waits for it.
            if (System.Threading.Thread.CurrentThread.GetApartmentState() != System.Threading.ApartmentState.STA)
            {
                Exception error = null;
                // An exception cannot cross threads by itself, so it is stored here and rethrown
                // on the caller's thread.
                System.Threading.Thread thread = new System.Threading.Thread(() =>
                {
                    try { SaveAsImage(types, filePathFormat, options); }
                    catch (Exception e) { error = e; }
                });
                thread.SetApartmentState(System.Threading.ApartmentState.STA);
                thread.Start();
                thread.Join();
                // ExceptionDispatchInfo rethrows the stored exception with its original stack
                // trace.
                if (error != null)
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();

                return;
            }

            options = options ?? new SaveAsImageOptions();
            Project project = types.Parent;
            // Shapes need a model surface; when the project has none, a temporary one is added and
            // removed again in the finally block.
            GalreTo.Model.Design.Surface surface = project.Surfaces.Count > 0 ? project.Surfaces[0] : null;
            bool temporarySurface = surface == null;
            if (temporarySurface)
            {
                surface = new GalreTo.Model.Design.Surface();
                project.Surfaces.Add(surface);
            }

            // The fonts and colors set is global; the current name is kept so the finally block
            // restores it even when rendering throws.
            FontsAndColorsOptions fontsAndColors = FontsAndColorsOptions.Current;
            string currentSetName = fontsAndColors.CurrentSetName;
            if (options.FontsAndColorsSetName != null)
            {
                fontsAndColors.CurrentSetName = options.FontsAndColorsSetName;
            }

            try
            {
                NamespacesSurface modelerSurface = new NamespacesSurface(surface);
                if (options.PropertyNameFormat != null)
                {
                    modelerSurface.PropertyNameFormat = options.PropertyNameFormat;
                }

                foreach (BaseType type in types)
                {
                    ContainerShape shape;
                    if (type is Entity)
                    {
                        shape = new EntityShape(modelerSurface, (Entity)type);
                    }
                    else if (type is Enumeration)
                    {
                        shape = new EnumerationShape(modelerSurface, (Enumeration)type);
                    }
                    else
                        continue;

                    shape.TreeViewRenderOptions = options.TreeViewRenderOptions;
                    // Measure with unbounded space gives the shape's natural size; arranging at
                    // that size lets it render without being placed in any window.
                    shape.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    shape.Arrange(new Rect(shape.DesiredSize));

                    // Sizes are rounded up and kept at least 1 by 1 pixel, at 96 dpi, so 180.4 by
                    // 95.2 becomes 181 by 96.
                    RenderTargetBitmap bitmap = new RenderTargetBitmap(Math.Max(1, (int)Math.Ceiling(shape.DesiredSize.Width)), Math.Max(1, (int)Math.Ceiling(shape.DesiredSize.Height)), 96, 96, PixelFormats.Pbgra32);
                    bitmap.Render(shape);
                    // The type fills the {0} of the format, so a format such as "Types\{0}.png"
                    // gives one file per type.
                    SaveBitmap(bitmap, string.Format(filePathFormat, type));
                }
            }
            finally
            {
                fontsAndColors.CurrentSetName = currentSetName;
                if (temporarySurface)
                {
                    project.Surfaces.Remove(surface);
                }
            }
        }

        /// <summary>
        /// Renders everything on the canvas to an image file; the extension chooses the format
        /// (png by default).
        /// </summary>
        public void SaveAsImage(string filePath)
        {
            if (filePath == null)
                throw new ArgumentNullException("filePath");

            Canvas canvas = ContentCanvas;
            Rect bounds = Rect.Empty;
            // The image covers the union of every visible child except the backdrop, so blank
            // scroll space around the diagram is cropped away.
            foreach (UIElement child in canvas.Children)
            {
                if (child == ScrollCanvas.Backdrop || child.Visibility != Visibility.Visible)
                    continue;

                child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                bounds.Union(new Rect(child.GetLeftTop(), child.DesiredSize));
            }

            // An empty or sub-pixel canvas still gives a 1 by 1 image rather than a zero-sized
            // bitmap.
            if (bounds.IsEmpty || bounds.Width < 1 || bounds.Height < 1)
            {
                bounds = new Rect(0, 0, 1, 1);
            }

            canvas.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            // Arranging up to the bounds' right and bottom edges lays out every child inside them,
            // so the brush below has something to draw even without a window.
            canvas.Arrange(new Rect(0, 0, bounds.Right, bounds.Bottom));
            canvas.UpdateLayout();

            int width = (int)Math.Ceiling(bounds.Width);
            int height = (int)Math.Ceiling(bounds.Height);
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext context = visual.RenderOpen())
            {
                // The white rectangle is drawn first so the picture has an opaque background
                // rather than transparency.
                context.DrawRectangle(Brushes.White, null, new Rect(0, 0, width, height));
                // The Viewbox in absolute units shows only the bounds, with no stretching: shapes
                // spanning (100, 50) to (500, 300) give a 400 by 250 image whose top-left is
                // canvas point (100, 50).
                VisualBrush brush = new VisualBrush(canvas);
                brush.Viewbox = bounds;
                brush.ViewboxUnits = BrushMappingMode.Absolute;
                brush.Stretch = Stretch.None;
                context.DrawRectangle(brush, null, new Rect(0, 0, width, height));
            }

            // Same 96 dpi and pixel format as the per-type images, sized to the rounded-up bounds.
            RenderTargetBitmap bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            SaveBitmap(bitmap, filePath);
        }

        private static void SaveBitmap(BitmapSource bitmap, string filePath)
        {
            BitmapEncoder encoder;
            // The lower-cased extension picks the encoder, so ".JPG" gives JPEG; an unknown or
            // missing extension falls back to PNG.
            switch ((Path.GetExtension(filePath) ?? string.Empty).ToLowerInvariant())
            {
                case ".jpg":
                case ".jpeg":
                    encoder = new JpegBitmapEncoder();
                    break;
                case ".bmp":
                    encoder = new BmpBitmapEncoder();
                    break;
                case ".gif":
                    encoder = new GifBitmapEncoder();
                    break;
                case ".tif":
                case ".tiff":
                    encoder = new TiffBitmapEncoder();
                    break;
                default:
                    encoder = new PngBitmapEncoder();
                    break;
            }

            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            IOUtilities.PathCreateDirectory(filePath);
            // File.Create overwrites a file already at the path.
            using (FileStream stream = File.Create(filePath))
            {
                encoder.Save(stream);
            }
        }

        #endregion

        #region Service helpers for the attribute editor

        private sealed class ServiceProvider : IServiceProvider
        {
            private readonly ISite _site;

            public ServiceProvider(ISite site)
            {
                _site = site;
            }

            public object GetService(Type serviceType)
            {
                // With no site, no service is found, and editors run without host services.
                return _site == null ? null : _site.GetService(serviceType);
            }
        }

        private sealed class TypeDescriptorContext : ITypeDescriptorContext
        {
            private readonly object _instance;
            private readonly PropertyDescriptor _descriptor;
            private readonly ISite _site;

            public TypeDescriptorContext(object instance, PropertyDescriptor descriptor, ISite site)
            {
                _instance = instance;
                _descriptor = descriptor;
                _site = site;
            }

            public IContainer Container
            {
                // No site means no container either.
                get { return _site == null ? null : _site.Container; }
            }

            public object Instance
            {
                get { return _instance; }
            }

            public PropertyDescriptor PropertyDescriptor
            {
                get { return _descriptor; }
            }

            public object GetService(Type serviceType)
            {
                return _site == null ? null : _site.GetService(serviceType);
            }

            public bool OnComponentChanging()
            {
                // Always allows the change; there is nothing here to veto an edit.
                return true;
            }

            /// <summary>
            /// Change notification is left to ModelNodeChanged, which AddNewAttribute raises after
            /// the editor returns.
            /// </summary>
            public void OnComponentChanged()
            {
            }
        }

        #endregion
    }
}
