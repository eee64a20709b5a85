/*
 * Draws one model entity on the modeler surface as a container shape: a header label, plus a tree
 * view that lists the entity's properties, relations, attributes, forms, instances, messages,
 * methods, renderers, rules and views. The constructor subscribes to the entity's PropertyChanged
 * event and to the ListChanged events of its collections. Each subscription goes through a
 * Dispatcher wrapper that passes the call to WpfUtilities.BeginInvoke. The On handlers then
 * rebuild the tree, refresh links or move the shape between namespace shapes. The label and its
 * styles are cached and loaded lazily, and that cache is cleared when the entity is renamed.
 * Keyboard focus moves between sibling types of the same namespace in sorted order, and
 * RelationCreatedEventArgs carries the four parts of a new relation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using GalreTo.Model;
using GalreTo.Model.Code;
using GalreTo.Model.Design;
using GalreTo.Model.Packaging;
using GalreTo.Modeler.Controls;
using GalreTo.Modeler.Design;
using GalreTo.Modeler.Utilities;
using GalreTo.Runtime;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.UI;
using static GalreTo.Modeler.Utilities.FormatEvaluator;
using IEnumerable = System.Collections.IEnumerable;
using IList = System.Collections.IList;

namespace GalreTo.Modeler.Surface
{
    public class EntityShape : ContainerShape, IComparable<EntityShape>, IComparable
    {
        /// <summary>
        /// Public, static and writable, so every EntityShape shares it; the gradient runs from
        /// purple to white at angle 0. DerivedBackground returns it unless a subclass overrides
        /// that property.
        /// </summary>
        public static Brush DefaultDerivedBackground = new LinearGradientBrush(Colors.Purple, Colors.White, 0);

        /// <summary>
        /// Styles from the last format evaluation; null when the surface has no entity-name
        /// evaluator. It is rebuilt only together with _label, when _label is null.
        /// </summary>
        private List<WpfStyle> _formatStyles;
        /// <summary>
        /// Cached header text; null means LoadFormat must compute it again. OnEntityPropertyChanged
        /// clears it when the entity's Name changes.
        /// </summary>
        private string _label;
        private readonly Entity _entity;
        /// <summary>
        /// Namespace under which the shape was last placed. When the Namespace change event
        /// arrives, _entity already holds the new value, so this copy is the only way to find the
        /// old namespace shape to remove the shape from.
        /// </summary>
        private string _oldNamespace;

        /// <summary>
        /// Properties and Relations get their own handlers because, besides the tree, they can
        /// change links on the surface; the other collections only require the tree to be rebuilt.
        /// </summary>
        public EntityShape(ModelerSurface surface, Entity entity)
            : base(surface)
        {
            this._entity = entity;
            // Captured before any event can fire, so the first namespace move knows where the
            // shape started.
            this._oldNamespace = this._entity.Namespace;

            _entity.PropertyChanged += new PropertyChangedEventHandler(this.DispatcherOnEntityPropertyChanged);
            _entity.Attributes.ListChanged += new ListChangedEventHandler(this.DispatcherOnRefreshTreeView);
            _entity.Forms.ListChanged += new ListChangedEventHandler(this.DispatcherOnRefreshTreeView);
            _entity.Instances.ListChanged += new ListChangedEventHandler(this.DispatcherOnRefreshTreeView);
            _entity.Messages.ListChanged += new ListChangedEventHandler(this.DispatcherOnRefreshTreeView);
            _entity.Methods.ListChanged += new ListChangedEventHandler(this.DispatcherOnRefreshTreeView);
            _entity.Renderers.ListChanged += new ListChangedEventHandler(this.DispatcherOnRefreshTreeView);
            _entity.Rules.ListChanged += new ListChangedEventHandler(this.DispatcherOnRefreshTreeView);
            _entity.Views.ListChanged += new ListChangedEventHandler(this.DispatcherOnRefreshTreeView);
            _entity.Properties.ListChanged += new ListChangedEventHandler(this.DispatcherOnRefreshProperties);
            _entity.Relations.ListChanged += new ListChangedEventHandler(this.DispatcherOnRefreshRelations);
            // Associates this shape with its entity on the surface, so the entity can be looked up
            // from the shape.
            ModelerSurface.SetModelNode(this, _entity);
        }

        /// <summary>
        /// Like the three wrappers below, it does no work itself: it hands the real handler to
        /// WpfUtilities.BeginInvoke with this shape as the target and forwards the original sender
        /// and arguments unchanged.
        /// </summary>
        private void DispatcherOnEntityPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            WpfUtilities.BeginInvoke(this, () =>
            {
                OnEntityPropertyChanged(sender, e);
            });
        }
        private void DispatcherOnRefreshTreeView(object sender, ListChangedEventArgs e)
        {
            WpfUtilities.BeginInvoke(this, () =>
            {
                OnRefreshTreeView(sender, e);
            });

        }
        private void DispatcherOnRefreshRelations(object sender, ListChangedEventArgs e)
        {
            WpfUtilities.BeginInvoke(this, () =>
            {
                OnRefreshRelations(sender, e);
            });

        }
        private void DispatcherOnRefreshProperties(object sender, ListChangedEventArgs e)
        {
            WpfUtilities.BeginInvoke(this, () =>
            {
                OnRefreshProperties(sender, e);
            });

        }
        /// <summary>
        /// The full CLR type name of the entity identifies the shape; the result is null only when
        /// no entity is attached.
        /// </summary>
        public override string Key
        {
            get
            {
                if (_entity != null)
                {
                    return _entity.ClrFullTypeName;
                }
                return null;
            }
        }

        /// <summary>
        /// Decides whether a property is listed under the Relations header. Example: a property
        /// whose ProjectType is null returns false; one whose target entity is lightweight also
        /// returns false; any other property with a ProjectType returns true.
        /// </summary>
        private static bool ShowAsRelation(Property property)
        {
            if (property.ProjectType == null)
            {
                return false;
            }

            if (property.ProjectEntity != null && property.ProjectEntity.IsLightWeight)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds a complete detached ShadowTreeView and only at the end maps it onto the live
        /// TreeView, so the visible tree changes in one step. Each optional section is gated by a
        /// DontShow flag in TreeViewRenderOptions. Most sections follow one pattern: add the
        /// collection node, remove it again if it has no children, and otherwise set HeaderNodeType
        /// to None.
        /// </summary>
        protected override void BuildTreeView()
        {
            // The current setting is saved rather than assumed true, so a caller that had already
            // switched events off keeps them off after the finally block.
            bool raiseListChangedEvents = _entity.Properties.RaiseListChangedEvents;
            // Silences the Properties collection while the tree is built, so that no ListChanged
            // event from it reaches DispatcherOnRefreshProperties and queues another rebuild
            // during this one.
            _entity.Properties.RaiseListChangedEvents = false;
            try
            {
                ShadowTreeView newNode = new ShadowTreeView();
                // The root refers to itself as its tree, so that nodes created with newNode as
                // owner resolve to this detached tree.
                newNode.TreeView = newNode;
                newNode.Options = TreeViewRenderOptions;
                var propertiesNode = new ShadowTreeViewNode(newNode, "Properties");
                propertiesNode.IsHeader = true;
                propertiesNode.IsExpanded = true;
                newNode.ChildNodes.Add(propertiesNode);
                // Stays null for lightweight entities; in that case ShowAsRelation is never
                // consulted and every property is placed under Properties.
                ShadowTreeViewNode relationsNode = null;
                if (!_entity.IsLightWeight)
                {
                    relationsNode = new ShadowTreeViewNode(newNode, "Relations");
                    relationsNode.IsHeader = true;
                    relationsNode.IsExpanded = true;
                }
                // A copy is sorted so that the entity's own Properties order is left untouched.
                var proprietes = new List<Property>(_entity.Properties);
                proprietes.Sort(new VisualPropertyComparer());
                foreach (Property property in proprietes)
                {
                    if (relationsNode != null && ShowAsRelation(property))
                    {
                        ShadowTreeView.AddNode(relationsNode, property);
                    }
                    else
                    {
                        ShadowTreeView.AddNode(propertiesNode, property);
                    }
                }
                // Relations is attached only after the loop and only if it received at least one
                // property, whereas the Properties header is always present, even when empty.
                if (relationsNode != null && relationsNode.ChildNodes.Count > 0)
                {
                    newNode.ChildNodes.Add(relationsNode);
                }

                if ((TreeViewRenderOptions & ModelTreeViewRenderOptions.DontShowAttributes) != ModelTreeViewRenderOptions.DontShowAttributes)
                {
                    // Attributes are skipped entirely when the entity has none, and the node is
                    // also dropped if AddAttributesNodes returns one with no children.
                    if (_entity.Attributes.Count > 0)
                    {
                        var nodeAttributes = ShadowTreeView.AddAttributesNodes(newNode, _entity);
                        if (nodeAttributes != null)
                        {
                            if (nodeAttributes.ChildNodes.Count == 0)
                            {
                                newNode.ChildNodes.Remove(nodeAttributes);
                                nodeAttributes = null;
                            }
                            else
                            {
                                nodeAttributes.HeaderNodeType = NodeType.None;
                            }
                        }
                    }
                }

                if ((TreeViewRenderOptions & ModelTreeViewRenderOptions.DontShowForms) != ModelTreeViewRenderOptions.DontShowForms)
                {
                    var forms = ShadowTreeView.AddModelCollection(newNode, "Forms", _entity.Forms);
                    if (forms != null)
                    {
                        if (forms.ChildNodes.Count == 0)
                        {
                            newNode.ChildNodes.Remove(forms);
                            forms = null;
                        }
                        else
                        {
                            forms.HeaderNodeType = NodeType.None;
                        }
                    }
                }

                if ((TreeViewRenderOptions & ModelTreeViewRenderOptions.DontShowInstances) != ModelTreeViewRenderOptions.DontShowInstances)
                {
                    var instances = ShadowTreeView.AddModelCollection(newNode, "Instances", _entity.Instances);
                    if (instances != null)
                    {
                        if (instances.ChildNodes.Count == 0)
                        {
                            newNode.ChildNodes.Remove(instances);
                            instances = null;
                        }
                        else
                        {
                            instances.HeaderNodeType = NodeType.None;
                        }
                    }
                }

                if ((TreeViewRenderOptions & ModelTreeViewRenderOptions.DontShowMessages) != ModelTreeViewRenderOptions.DontShowMessages)
                {
                    // Unlike the other sections, the messages node is never removed for having no
                    // children; only its header type is changed.
                    var messages = ShadowTreeView.AddMessagesNodes(newNode, _entity);
                    if (messages != null)
                    {
                        messages.HeaderNodeType = NodeType.None;
                    }
                }

                if ((TreeViewRenderOptions & ModelTreeViewRenderOptions.DontShowMethods) != ModelTreeViewRenderOptions.DontShowMethods)
                {
                    // A sorted copy again, so the VisualMethodComparer order affects only the
                    // display.
                    var methods = new List<Method>(_entity.Methods);
                    methods.Sort(new VisualMethodComparer());
                    var nodeMethods = ShadowTreeView.AddModelCollection(newNode, "Methods", methods);
                    if (nodeMethods != null)
                    {
                        if (nodeMethods.ChildNodes.Count == 0)
                        {
                            newNode.ChildNodes.Remove(nodeMethods);
                            nodeMethods = null;
                        }
                        else
                        {
                            nodeMethods.HeaderNodeType = NodeType.None;

                            // Nested check: parameters are shown only when methods are shown and
                            // DontShowParameters is not set.
                            if ((TreeViewRenderOptions & ModelTreeViewRenderOptions.DontShowParameters) != ModelTreeViewRenderOptions.DontShowParameters)
                            {
                                foreach (ShadowTreeViewNode stvn in nodeMethods.ChildNodes)
                                {
                                    // Each child of the Methods node was created from a Method,
                                    // which makes this cast hold for nodes added by
                                    // AddModelCollection above.
                                    Method m = ((Method)stvn.Node);
                                    List<MethodParameter> parameters = new List<MethodParameter>();
                                    foreach (MethodParameter mp in m.Parameters)
                                    {
                                        if (!mp.IsAutoGenerated)
                                        {
                                            parameters.Add(mp);
                                        }
                                    }
                                    if (parameters.Count > 0)
                                    {
                                        ShadowTreeViewNode sNodeParameters = new ShadowTreeViewNode(newNode, "Parameters");
                                        sNodeParameters.IsHeader = true;
                                        // The Parameters header points back at its method, so
                                        // selecting the header relates to that method.
                                        sNodeParameters.Node = m;
                                        sNodeParameters.HeaderNodeType = NodeType.None;
                                        foreach (MethodParameter mp in parameters)
                                        {
                                            if (!mp.IsAutoGenerated || !newNode.DontShowAutoGenerated)
                                            {
                                                ShadowTreeViewNode sNodeParameter = new ShadowTreeViewNode(newNode, mp);
                                                sNodeParameters.ChildNodes.Add(sNodeParameter);
                                            }
                                        }
                                        // The header is attached to the method node only when it
                                        // holds at least one parameter node.
                                        if (sNodeParameters.ChildNodes.Count > 0)
                                        {
                                            stvn.ChildNodes.Add(sNodeParameters);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                if ((TreeViewRenderOptions & ModelTreeViewRenderOptions.DontShowRenderers) != ModelTreeViewRenderOptions.DontShowRenderers)
                {
                    var nodeRenderers = ShadowTreeView.AddModelCollection(newNode, "Renderers", _entity.Renderers);
                    if (nodeRenderers != null)
                    {
                        if (nodeRenderers.ChildNodes.Count == 0)
                        {
                            newNode.ChildNodes.Remove(nodeRenderers);
                            nodeRenderers = null;
                        }
                        else
                        {
                            nodeRenderers.HeaderNodeType = NodeType.None;
                        }
                    }
                }

                if ((TreeViewRenderOptions & ModelTreeViewRenderOptions.DontShowRules) != ModelTreeViewRenderOptions.DontShowRules)
                {
                    // Rules, like attributes, are skipped entirely when the collection is empty.
                    if (_entity.Rules.Count > 0)
                    {
                        var nodeRules = ShadowTreeView.AddModelCollection(newNode, "Rules", _entity.Rules);
                        if (nodeRules != null)
                        {
                            if (nodeRules.ChildNodes.Count == 0)
                            {
                                newNode.ChildNodes.Remove(nodeRules);
                                nodeRules = null;
                            }
                            else
                            {
                                nodeRules.HeaderNodeType = NodeType.None;
                            }
                        }
                    }
                }

                if ((TreeViewRenderOptions & ModelTreeViewRenderOptions.DontShowViews) != ModelTreeViewRenderOptions.DontShowViews)
                {
                    var nodeViews = ShadowTreeView.AddModelCollection(newNode, "Views", _entity.Views);
                    if (nodeViews != null)
                    {
                        if (nodeViews.ChildNodes.Count == 0)
                        {
                            newNode.ChildNodes.Remove(nodeViews);
                            nodeViews = null;
                        }
                        else
                        {
                            nodeViews.HeaderNodeType = NodeType.None;
                        }
                    }
                }
                // The fully built detached tree is copied onto the shape's visible TreeView, and
                // the scroll layout is then invalidated because the tree's size may have changed.
                newNode.Map(this.TreeView);
                this.DispatchInvalidateScroll();
            }
            finally
            {
                // Runs even if building throws, so the Properties collection never stays silenced.
                _entity.Properties.RaiseListChangedEvents = raiseListChangedEvents;
            }
        }

        /// <summary>
        /// Returns at once when a label is cached. With an evaluator, the label and its styles come
        /// from Evaluate, and each style is converted to a WpfStyle. Without one, the label is the
        /// entity's Name and the styles are null. If Evaluate returns a null label, the work is
        /// repeated on the next read.
        /// </summary>
        private void LoadFormat()
        {
            if (_label != null)
            {
                return;
            }

            if (this.Surface.EntityNameFormatEvaluator != null)
            {
                IEnumerable<GalreTo.Modeler.Utilities.FormatEvaluator.Style> styles;
                _label = this.Surface.EntityNameFormatEvaluator.Evaluate(_entity, false, out styles);
                _formatStyles = new List<WpfStyle>();
                foreach (var c in styles)
                {
                    _formatStyles.Add(WpfStyle.FromStyle(c));
                }
            }
            else
            {
                _label = _entity.Name;
                _formatStyles = null;
            }
        }

        public override ProjectPart Part
        {
            get
            {
                return _entity.Part;
            }
        }

        /// <summary>
        /// Calls LoadFormat first, so reading either FormatStyles or Label loads both values
        /// together.
        /// </summary>
        public override IEnumerable<WpfStyle> FormatStyles
        {
            get
            {
                LoadFormat();
                return _formatStyles;
            }
        }

        public override string Label
        {
            get
            {
                LoadFormat();
                return _label;
            }
        }




        #region CODE
        /// <summary>
        /// Collects every base type in the same namespace whose runtime type is assignable to T,
        /// sorts them, and steps from the given type. Next and Previous wrap around: with [A, B,
        /// C], Next from C gives A and Previous from A gives C. First and Last give the ends, and
        /// any other direction gives null.
        /// </summary>
        private static T GetSiblingType<T>(T type, System.Windows.Input.FocusNavigationDirection direction) where T : BaseType
        {
            var ns = type.GetNamespace();
            if (ns == null)
            {
                // A type outside any namespace has no siblings.
                return null;
            }
            // The namespace's BaseTypesCount is only a capacity hint; the filter may keep fewer.
            var list = new List<T>(ns.BaseTypesCount);
            foreach (BaseType bt in ns.BaseTypes)
            {
                if (typeof(T).IsAssignableFrom(bt.GetType()))
                {
                    list.Add((T)bt);
                }
            }

            // With zero or one candidate there is nowhere to move, so even First and Last return
            // null.
            if (list.Count <= 1)
            {
                return null;
            }

            // The default comparer of T fixes the order, so navigation follows the sort order and
            // not the namespace's storage order.
            list.Sort();
            var index = list.IndexOf(type);
            // Covers a type not found in the filtered list; the method then returns null rather
            // than guessing a position.
            if (index < 0)
            {
                return null;
            }

            switch (direction)
            {
                case System.Windows.Input.FocusNavigationDirection.Next:
                    if (index == list.Count - 1)
                    {
                        return list[0];
                    }
                    return list[index + 1];
                case System.Windows.Input.FocusNavigationDirection.Previous:
                    if (index == 0)
                    {
                        return list[list.Count - 1];
                    }
                    return list[index - 1];
                case System.Windows.Input.FocusNavigationDirection.First:
                    return list[0];
                case System.Windows.Input.FocusNavigationDirection.Last:
                    return list[list.Count - 1];
            }
            return null;
        }

        /// <summary>
        /// Maps a key to a focus target among types. Tab moves Next, or Previous with Shift held;
        /// Home and End move to First and Last. Shift+Up targets the namespace shape, while plain
        /// Up returns true with newFocus null. For a direction key, the method returns true even
        /// when no sibling exists, leaving newFocus null. Any other key returns false.
        /// </summary>
        internal static bool TryPredictFocus(Key key, ModelerSurface surface, BaseType bt, out UIElement newFocus)
        {
            newFocus = null;
            FocusNavigationDirection? direction = null;
            switch (key)
            {
                case System.Windows.Input.Key.Tab:
                    direction = WpfUtilities.IsShiftKeyDown ? FocusNavigationDirection.Previous : FocusNavigationDirection.Next;
                    break;
                case System.Windows.Input.Key.Home:
                    direction = FocusNavigationDirection.First;
                    break;
                case System.Windows.Input.Key.End:
                    direction = FocusNavigationDirection.Last;
                    break;
                case System.Windows.Input.Key.Up:
                    if (WpfUtilities.IsShiftKeyDown)
                    {
                        newFocus = surface.GetNamespaceShape(bt.Namespace);
                    }
                    return true;
            }
            if (direction.HasValue)
            {
                // GetSiblingType is called with T inferred as BaseType, so siblings include every
                // base type in the namespace, not only entities.
                var t = GetSiblingType(bt, direction.Value);
                if (t != null)
                {
                    newFocus = surface.GetShape(t);
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// The shared type navigation is tried first; only keys it does not handle fall through to
        /// the container's own navigation.
        /// </summary>
        internal override bool TryPredictFocus(Key key, out UIElement newFocus)
        {
            if (TryPredictFocus(key, Surface, Entity, out newFocus))
            {
                return true;
            }

            return base.TryPredictFocus(key, out newFocus);
        }

        /// <summary>
        /// Reacts to a subset of entity property names, each handled in its own branch followed by
        /// a return. Any exception goes to ExceptionHandler instead of escaping the queued call.
        /// </summary>
        private void OnEntityPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == "Namespace")
                {
                    var ns = Surface.GetNamespaceShape(_oldNamespace);
                    if (ns != null)
                    {
                        // The old qualified name is rebuilt from the saved namespace and the
                        // current name; for example, old namespace Sales and name Order give
                        // Sales.Order.
                        ns.RemoveAnyContainerShape(this, _oldNamespace + "." + _entity.Name);
                    }

                    ns = Surface.GetNamespaceShape(_entity.Namespace);
                    if (ns != null)
                    {
                        ns.AddShape(this);
                    }

                    // Updated only after both the removal and the addition, so a later move starts
                    // from where the shape actually sits.
                    _oldNamespace = _entity.Namespace;
                    return;
                }

                if (e.PropertyName == "Name")
                {
                    // Clearing the cache makes the next Label or FormatStyles read evaluate the
                    // format again against the new name.
                    _label = null;

                    // The label is pushed to the display only on the dispatcher's thread;
                    // otherwise it refreshes on the next read.
                    if (Dispatcher.CheckAccess())
                    {
                        UpdateLabel();
                    }

                    return;
                }

                // A change to the whole Instances property, not just a list change, also rebuilds
                // the tree.
                if (e.PropertyName == "DisplayProperty" || e.PropertyName == "Instances")
                {
                    RefreshTreeView();
                    return;
                }

                // Link and border refresh is skipped while the entity is detached or being
                // detached.
                if (!_entity.IsDetached && !_entity.IsDetaching)
                {
                    if (e.PropertyName == "BaseEntity" || e.PropertyName == "IsLightWeight" || e.PropertyName == "Enabled")
                    {
                        Surface.RefreshLinks(this);
                        // Enabled and IsLightWeight both decide the border's effect and brush, so
                        // the border is recomputed after these changes.
                        FinishBorder(this.Border);
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc);
            }
        }

        /// <summary>
        /// Every collection change is ignored while Surface.CanUpdate returns false.
        /// </summary>
        private void OnRefreshTreeView(object sender, ListChangedEventArgs e)
        {
            try
            {
                if (Surface.CanUpdate())
                {
                    RefreshTreeView();
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc);
            }
        }
        /// <summary>
        /// Property changes can add or remove relation-type properties, so links are refreshed in
        /// addition to the tree.
        /// </summary>
        private void OnRefreshProperties(object sender, ListChangedEventArgs e)
        {
            try
            {
                if (Surface.CanUpdate())
                {
                    RefreshTreeView();
                    Surface.RefreshLinks(this);
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc);
            }
        }

        private void OnRefreshRelations(object sender, ListChangedEventArgs e)
        {
            try
            {
                if (Surface.CanUpdate())
                {
                    RefreshRelations();
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc);
            }
        }

        /// <summary>
        /// Refreshes this shape's links, then rebuilds the tree of each related entity's shape,
        /// because those trees list relation properties that may have changed. DistinctDictionary
        /// collects the related entities, and this entity is removed so that self-relations do not
        /// rebuild this shape here. Related entities without an EntityShape on the surface are
        /// skipped.
        /// </summary>
        private void RefreshRelations()
        {
            Surface.RefreshLinks(this);

            var dic = new DistinctDictionary<Entity>();
            foreach (Relation r in Entity.Relations)
            {
                dic.Add(r.RelatedEntity);
            }
            dic.Remove(Entity);

            foreach (Entity e in dic)
            {
                var s = Surface.GetShape(e) as EntityShape;
                if (s != null)
                {
                    s.BuildTreeView();
                }
            }
        }

        /// <summary>
        /// Silently does nothing when called off the dispatcher's thread.
        /// </summary>
        private void RefreshTreeView()
        {
            if (!Dispatcher.CheckAccess())
            {
                return;
            }

            BuildTreeView();
        }



        /// <summary>
        /// Only property nodes are handled. The target shape is chosen in order: the property's
        /// enumeration, then its entity, then the item entity of its set. If a shape is found it is
        /// selected; otherwise the navigation is passed to the surface. Nodes of other kinds are
        /// ignored.
        /// </summary>
        protected override void OnModelNodeNavigate(ModelTreeViewNode node)
        {
            var prop = node.ModelNode as Property;
            if (prop != null)
            {
                Shape shape = null;
                if (prop.ProjectEnumeration != null)
                {
                    shape = Surface.GetShape(prop.ProjectEnumeration);
                }
                else if (prop.ProjectEntity != null)
                {
                    shape = Surface.GetShape(prop.ProjectEntity);
                }
                else if (prop.ProjectSet != null)
                {
                    shape = Surface.GetShape(prop.ProjectSet.ItemEntity);
                }

                if (shape != null)
                {
                    SelectedAdorner.Select(shape);
                }
                else
                {
                    Surface.OnModelNodeNavigate(this, new ModelNodeEventArgs(node));
                }
            }
        }

        /// <summary>
        /// First clears the adorner and highlighting on every link and on both ends of each link; a
        /// null node stops after this clearing. Then the first relation link whose relation's
        /// Property or RelatedProperty equals the node, or the first enumeration reference link
        /// whose Property equals it, is shown and highlighted.
        /// </summary>
        protected override void OnModelNodeHighlighted(ModelTreeViewNode node)
        {
            foreach (ILink link in Links)
            {
                Link l = link as Link;
                if (l == null)
                {
                    continue;
                }

                var le = link.LeftNode as Shape;
                var li = link.RightNode as Shape;
                l.HideLinkableAdorner();

                if (le != null)
                {
                    le.IsHightlighted = false;
                }

                if (li != null)
                {
                    li.IsHightlighted = false;
                }
            }

            if (node == null)
            {
                return;
            }

            foreach (ILink link in Links)
            {
                Link l = link as Link;
                if (l == null)
                {
                    continue;
                }
                var le = link.LeftNode as Shape;
                var li = link.RightNode as Shape;

                RelationLink rl = link as RelationLink;
                if (rl != null)
                {
                    // Equals is called on the relation's properties, so both Property and
                    // RelatedProperty must be non-null for this test.
                    if (rl.Relation.Property.Equals(node.ModelNode) ||
                        rl.Relation.RelatedProperty.Equals(node.ModelNode))
                    {
                        l.ShowLinkableAdorner();
                        if (le != null)
                        {
                            le.IsHightlighted = true;
                        }

                        if (li != null)
                        {
                            li.IsHightlighted = true;
                        }

                        // Returning after the first match means at most one link is highlighted
                        // per node.
                        return;
                    }
                }

                EnumerationRefLink er = link as EnumerationRefLink;
                if (er != null && er.Property.Equals(node.ModelNode))
                {
                    l.ShowLinkableAdorner();
                    if (le != null)
                    {
                        le.IsHightlighted = true;
                    }
                    if (li != null)
                    {
                        li.IsHightlighted = true;
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// A disabled entity is drawn in grayscale, and an enabled one has its effect removed. The
        /// brush is chosen with the lightweight brush first, then the derived-entity brush, then
        /// the shape's own BorderBrush; an entity that is both lightweight and derived gets the
        /// lightweight brush.
        /// </summary>
        protected override void FinishBorder(Border border)
        {
            if (_entity == null)
            {
                return;
            }

            if (!_entity.Enabled)
            {
                border.Effect = new GrayscaleEffect();
            }
            else
            {
                border.Effect = null;
            }

            if (_entity.IsLightWeight)
            {
                border.BorderBrush = FontsAndColorsOptions.Current.CurrentSet.LightWeightEntityBorderBrush;
                return;
            }

            if (_entity.IsProjectDerived)
            {
                border.BorderBrush = FontsAndColorsOptions.Current.CurrentSet.DerivedEntityBorderBrush;
                return;
            }

            border.BorderBrush = this.BorderBrush;
        }

        /// <summary>
        /// Returns null for every input.
        /// </summary>
        internal SimpleTreeViewNode GetTreeNode<T>(T node) where T : Node
        {
            return null;
        }
        #endregion

        #region PROP
        /// <summary>
        /// This and the following brush and font getters read FontsAndColorsOptions.Current on
        /// every call, so a change to the current set is picked up on the next read.
        /// </summary>
        public override double HeaderFontSize
        {
            get
            {
                return FontsAndColorsOptions.Current.CurrentSet.EntityHeaderFontOptions.Size;
            }
        }

        public override FontFamily HeaderFontFamily
        {
            get
            {
                return FontsAndColorsOptions.Current.CurrentSet.EntityHeaderFontOptions.Typeface.FontFamily;
            }
        }

        public override Brush DefaultHighlightedBackground
        {
            get
            {
                return FontsAndColorsOptions.Current.CurrentSet.EntityRelationBackgroundBrush;
            }
        }

        public override Brush DefaultBackground
        {
            get
            {
                return FontsAndColorsOptions.Current.CurrentSet.EntityBackgroundBrush;
            }
        }

        public override Brush DefaultHeaderForeground
        {
            get
            {
                return FontsAndColorsOptions.Current.CurrentSet.EntityHeaderForegroundBrush;
            }
        }

        /// <summary>
        /// Entity shapes always accept links and tree-node drags.
        /// </summary>
        public override bool CanLink
        {
            get
            {
                return true;
            }
        }

        public override bool CanDragTreeViewNode
        {
            get
            {
                return true;
            }
        }

        public override object ModelNode
        {
            get
            {
                return _entity;
            }
        }

        public Entity Entity
        {
            get
            {
                return _entity;
            }
        }

        /// <summary>
        /// Virtual so a subclass can supply its own brush instead of the shared static one.
        /// </summary>
        public virtual Brush DerivedBackground
        {
            get
            {
                return DefaultDerivedBackground;
            }
        }
        #endregion
        #region IComparable

        /// <summary>
        /// Gives a fixed placeholder text when no entity is attached.
        /// </summary>
        public override string ToString()
        {
            if (_entity == null)
            {
                return "EntityShape: ???";
            }
            return "EntityShape: " + _entity.ClrFullTypeName;
        }

        /// <summary>
        /// Orders shapes by entity Name using string.CompareTo, which is culture-sensitive. A null
        /// argument throws ArgumentNullException.
        /// </summary>
        public int CompareTo(EntityShape other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            return Entity.Name.CompareTo(other.Entity.Name);
        }

        /// <summary>
        /// The 'as' cast turns an object that is not an EntityShape into null, which then throws
        /// ArgumentNullException in CompareTo.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            return CompareTo(obj as EntityShape);
        }

        #endregion
    }


    /// <summary>
    /// Carries the two entities and two properties of a newly created relation. The private setters
    /// fix all four values at construction.
    /// </summary>
    public class RelationCreatedEventArgs : EventArgs
    {
        public RelationCreatedEventArgs(Entity entity, Property property, Entity relatedEntity, Property relatedProperty)
        {
            this.Entity = entity;
            this.RelatedEntity = relatedEntity;
            this.Property = property;
            this.RelatedProperty = relatedProperty;
        }

        public Entity Entity
        {
            get;
            private set;
        }
        public Entity RelatedEntity
        {
            get;
            private set;
        }

        public Property Property
        {
            get;
            private set;
        }
        public Property RelatedProperty
        {
            get;
            private set;
        }
    }
}
