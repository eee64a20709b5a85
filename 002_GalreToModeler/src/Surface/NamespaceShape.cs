/*
 * Represents one model Namespace as a group that holds entity shapes and enumeration shapes in two
 * dictionaries keyed by ClrFullTypeName. Membership follows the model. OnTypesChanged reacts to
 * added and removed child nodes, and KeyChanged handlers, subscribed in AddShape and released on
 * removal, move an entry to its new key when a type's name changes. Background, header foreground,
 * border brush, border thickness and drop shadow come from custom property values and fall back to
 * the current FontsAndColorsOptions set. SetCustomPropertyValue clears the cached brush or flag
 * and pushes the new value to the panel. The shape also steers keyboard focus among namespaces,
 * sorted through IComparable, and down into its own first child.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using GalreTo.Model;
using GalreTo.Modeler.Controls; 
using GalreTo.Modeler.Design;
using GalreTo.Modeler.Utilities;
using System.Windows.Controls;
using GalreTo.Runtime.Utilities;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Collections;
using System.Windows;
using GalreTo.Model.Common.Design;
using GalreTo.Runtime.Design;
using GalreTo.Runtime;
using de = GalreTo.Modeler.Design;

namespace GalreTo.Modeler.Surface
{
    public class NamespaceShape : GroupShape, IComparable<NamespaceShape>, IComparable
    {
        /// <summary>
        /// Still null while the base constructor calls the CreatePanel override, since it is
        /// assigned later in this constructor.
        /// </summary>
        private readonly Namespace _ns;
        /// <summary>
        /// Each key must equal the entity's current ClrFullTypeName. OnBaseTypeKeyChanged re-keys
        /// an entry after a rename, and lookups in GetShape rely on that.
        /// </summary>
        private Dictionary<string, EntityShape> _entityShapes;
        private Dictionary<string, EnumerationShape> _enumerationShapes;

        /// <summary>
        /// Brush caches. Null means not yet read or cleared by SetCustomPropertyValue. Values taken
        /// from the option set are never cached, so changes to the options still show through.
        /// </summary>
        private Brush _borderBrush;
        private Brush _backgroundBrush;
        /// <summary>
        /// Null means unresolved. Only an explicit true or false custom value is cached.
        /// </summary>
        private bool? _showDropShadow;
        private Brush _headerForegroundBrush;

        public NamespaceShape(ModelerSurface surface, Namespace ns)
            : base(surface)
        {
            if (ns == null)
                throw new ArgumentNullException("ns");

            // Tags both the shape and its panel with the namespace as their model node.
            ModelerSurface.SetModelNode(this, ns);

            ModelerSurface.SetModelNode(this.Panel, ns);

            this._entityShapes = new Dictionary<string, EntityShape>();
            this._enumerationShapes = new Dictionary<string, EnumerationShape>();
            this._ns = ns;

            this.FocusVisualStyle = DefaultFocusVisualStyle;
        }

        public override string Key
        {
            get
            {
                if (this._ns != null)
                    return this._ns.FullName;

                return null;
            }
        }

        internal void OnTypesChanged(object sender, NodeChangedEventArgs e)
        {
            // If an event carries both a removed and an added node, only the removal is processed.
            if (e.RemovedChildNode != null)
            {
                this.Surface.RemoveAssociatedShape(e.RemovedChildNode);

                Entity entity = e.RemovedChildNode as Entity;

                if (entity != null)
                {
                    // The KeyChanged handler is also unsubscribed, balancing the subscription made
                    // in AddShape.
                    _entityShapes.Remove(entity.ClrFullTypeName);
                    entity.KeyChanged -= OnBaseTypeKeyChanged;
                }
                else
                {
                    Enumeration enumeration = e.RemovedChildNode as Enumeration;

                    if (enumeration != null)
                    {
                        _enumerationShapes.Remove(enumeration.ClrFullTypeName);
                        enumeration.KeyChanged -= OnBaseTypeKeyChanged;
                    }
                }
            }
            else if (e.AddedChildNode != null)
            {
                Node childNode = e.AddedChildNode;

                if (childNode != null)
                {
                    Shape shape = this.Surface.GetShape(e.AddedChildNode);
                    // A shape is created only when the surface has none for the node yet, so a
                    // node that already has a shape is not duplicated. A new shape is positioned,
                    // focused and brought to the front.
                    if (shape == null)
                    {
                        shape = this.Surface.AddNode(childNode);
                        this.Surface.PositionNewshape(shape);
                        FocusUtilities.Focus(shape);
                        WpfUtilities.BringToFront(shape);
                    }
                }

                // Runs for every added node, existing shape or not, so a selected new type ends up
                // with focus.
                if (this.Surface.Surface.IsSelectedNode(e.AddedChildNode))
                    FocusUtilities.EnsureFocus();
            }
        }

        /// <summary>
        /// One handler serves both dictionaries. Example: an entity renamed from A.Customer to
        /// A.Client loses its entry under e.OldKey A.Customer and is stored under the
        /// ClrFullTypeName its entity now reports, A.Client.
        /// </summary>
        private void OnBaseTypeKeyChanged(object sender, KeyChangedEventArgs<string> e)
        {
            EntityShape entityShape;
            if (_entityShapes.TryGetValue(e.OldKey, out entityShape))
            {
                _entityShapes.Remove(e.OldKey);
                _entityShapes[entityShape.Entity.ClrFullTypeName] = entityShape;
            }

            EnumerationShape enumerationShape;
            if (_enumerationShapes.TryGetValue(e.OldKey, out enumerationShape))
            {
                _enumerationShapes.Remove(e.OldKey);
                _enumerationShapes[enumerationShape.Enumeration.ClrFullTypeName] = enumerationShape;
            }
        }

        protected override GroupPanel CreatePanel()
        {
            // Runs during the base constructor. The getters used here therefore resolve from this
            // shape's custom values or from the option-set defaults.
            GroupPanel panel = base.CreatePanel();
            panel.Background = this.Background;
            panel.HeaderForeground = this.HeaderForeground;
            panel.Spacing = new Size(100, 100);
            // The header pen combines the border brush and thickness. SetCustomPropertyValue later
            // replaces it or changes its thickness.
            panel.HeaderTextPen = new Pen(this.BorderBrush, this.BorderThickness);

            if (this.ShowDropShadow)
                panel.Effect = new DropShadowEffect();

            return panel;
        }

        public EnumerationShape GetShape(Enumeration enumeration)
        {
            if (enumeration == null)
                throw new ArgumentNullException("enumeration");

            EnumerationShape shape;
            // Returns null when no shape is stored under the enumeration's current full type name.
            if (_enumerationShapes.TryGetValue(enumeration.ClrFullTypeName, out shape))
                return shape;

            return null;
        }

        public EntityShape GetShape(Entity entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            EntityShape shape;
            if (_entityShapes.TryGetValue(entity.ClrFullTypeName, out shape))
                return shape;

            return null;
        }

        internal Shape AddBaseTypeShape(BaseType bt)
        {
            // Only Entity and Enumeration are handled. Any other BaseType raises
            // NotSupportedException.
            Entity e = bt as Entity;

            if (e != null)
            {
                EntityShape entityShape = new EntityShape(this.Surface, e);
                this.AddShape(entityShape);
                return entityShape;
            }

            Enumeration enumeration = bt as Enumeration;

            if (enumeration != null)
            {
                EnumerationShape enumerationShape = new EnumerationShape(this.Surface, enumeration);
                this.AddShape(enumerationShape);
                return enumerationShape;
            }

            throw new NotSupportedException();
        }

        public void AddShape(EnumerationShape enumerationShape)
        {
            if (enumerationShape == null)
                throw new ArgumentNullException("enumerationShape");

            // A second shape for a name already present is ignored without error, and no handler
            // is attached for it.
            if (this._enumerationShapes.ContainsKey(enumerationShape.Enumeration.ClrFullTypeName))
                return;

            // The subscription keeps the dictionary key in step with renames. It is paired with an
            // unsubscription in OnTypesChanged and in RemoveAnyContainerShape.
            enumerationShape.Enumeration.KeyChanged += OnBaseTypeKeyChanged;

            this._enumerationShapes.Add(enumerationShape.Enumeration.ClrFullTypeName, enumerationShape);

            this.AddShapeToGroup(enumerationShape);
        }

        public void AddShape(EntityShape entityShape)
        {
            if (entityShape == null)
                throw new ArgumentNullException("entityShape");

            if (this._entityShapes.ContainsKey(entityShape.Entity.ClrFullTypeName))
                return;

            entityShape.Entity.KeyChanged += OnBaseTypeKeyChanged;

            this._entityShapes.Add(entityShape.Entity.ClrFullTypeName, entityShape);

            this.AddShapeToGroup(entityShape);
        }

        internal void RemoveAnyContainerShape(ContainerShape shape, string clrFullTypeName)
        {
            // Only the dictionary that holds the name has its handler released. Removing a missing
            // key from the other dictionary does nothing.
            EntityShape es;
            if (this._entityShapes.TryGetValue(clrFullTypeName, out es))
            {
                es.Entity.KeyChanged -= OnBaseTypeKeyChanged;
            }

            EnumerationShape ens;
            if (this._enumerationShapes.TryGetValue(clrFullTypeName, out ens))
            {
                ens.Enumeration.KeyChanged -= OnBaseTypeKeyChanged;
            }

            this._entityShapes.Remove(clrFullTypeName);
            this._enumerationShapes.Remove(clrFullTypeName);
            // The given shape is removed from the panel even when neither dictionary held the
            // name.
            this.RemoveShapeFromGroup(shape);
        }

        private NamespaceShape GetSiblingNamespaceShape(FocusNavigationDirection direction)
        {
            // Namespaces are ordered by CompareTo, so navigation follows namespace order and not
            // screen position.
            List<NamespaceShape> list = new List<NamespaceShape>(this.Surface.NamespaceShapes);

            // Returns null when there is no other namespace to move to, or when this shape is not
            // among the surface's namespace shapes.
            if (list.Count <= 1)
                return null;

            list.Sort();

            int index = list.IndexOf(this);

            if (index < 0)
                return null;

            // Next and Previous wrap around. With sorted [A, B, C], Next from C gives A and
            // Previous from A gives C.
            switch (direction)
            {
                case FocusNavigationDirection.Next:
                    if (index == list.Count - 1)
                        return list[0];
                    return list[index + 1];

                case FocusNavigationDirection.Previous:
                    if (index == 0)
                        return list[list.Count - 1];
                    return list[index - 1];

                case FocusNavigationDirection.First:
                    return list[0];

                case FocusNavigationDirection.Last:
                    return list[list.Count - 1];

                default:
                    return null;
            }
        }

        internal override bool TryPredictFocus(Key key, out UIElement newFocus)
        {
            FocusNavigationDirection? direction = null;
            newFocus = null;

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
                case System.Windows.Input.Key.Down:
                    // Shift+Down moves focus into this group: to the first entity shape in sort
                    // order, or if there are no entities, to the first enumeration shape.
                    if (WpfUtilities.IsShiftKeyDown)
                    {
                        if (this._entityShapes.Count > 0)
                        {
                            List<EntityShape> es = new List<EntityShape>(this._entityShapes.Values);
                            es.Sort();
                            newFocus = es[0];
                            return true;
                        }

                        if (this._enumerationShapes.Count > 0)
                        {
                            List<EnumerationShape> es = new List<EnumerationShape>(this._enumerationShapes.Values);
                            es.Sort();
                            newFocus = es[0];
                            return true;
                        }

                        // Returns true with newFocus null when the namespace is empty, so the key
                        // is still treated as handled here.
                        return true;
                    }
                    break;
            }

            // Tab, Home and End always report success, even when GetSiblingNamespaceShape returns
            // null.
            if (direction != null)
            {
                newFocus = GetSiblingNamespaceShape(direction.Value);
                return true;
            }

            return base.TryPredictFocus(key, out newFocus);
        }

        public override object ModelNode
        {
            get
            {
                return this._ns;
            }
        }

        public override int ShapeCount
        {
            get
            {
                return this._entityShapes.Count + this._enumerationShapes.Count;
            }
        }

        public override IEnumerable<Shape> Shapes
        {
            get
            {
                // Entities are yielded before enumerations. The values are read lazily, so
                // changing either dictionary while a caller is still enumerating raises
                // InvalidOperationException.
                foreach (ContainerShape shape in this._entityShapes.Values)
                {
                    yield return shape;
                }
                foreach (ContainerShape shape in this._enumerationShapes.Values)
                {
                    yield return shape;
                }
            }
        }

        public override string HeaderText
        {
            get
            {
                if (this._ns == null)
                    return null;

                // The namespace's full name becomes the panel header through the sync in
                // GroupShape.GetVisualChild.
                return this._ns.FullName;
            }
        }

        public Namespace Namespace
        {
            get { return this._ns; }
        }

        public override string ToString()
        {
            return string.Format("NamespaceShape: {0}", this._ns.FullName);
        }

        public override object PropertyGridObject
        {
            get
            {
                object component = base.PropertyGridObject;

                if (component == null)
                    return null;

                // A new descriptor is built on every read. It adds the five shape-backed styling
                // properties in the Surface Rendering category to the base component's properties.
                ModelFilteredTypeDescriptor typeDescriptor = new ModelFilteredTypeDescriptor(component.GetType());

                ShapePropertyDescriptor<string> propertyDescriptor = new ShapePropertyDescriptor<string>(this, "Background", component.GetType(), null, null, "Defines the shape background brush.", "Surface Rendering", typeof(BrushEditor));
                typeDescriptor.Properties.Add(propertyDescriptor);

                propertyDescriptor = new ShapePropertyDescriptor<string>(this, "HeaderForeground", component.GetType(), null, "Header Foreground", "Defines the shape header foreground brush.", "Surface Rendering", typeof(BrushEditor));
                typeDescriptor.Properties.Add(propertyDescriptor);

                propertyDescriptor = new ShapePropertyDescriptor<string>(this, "ShowDropShadow", component.GetType(), null, "Show Drop Shadow", "Determines if the namespace is rendered with a drop shadow", "Surface Rendering", typeof(EnumEditor<ShowDropShadowEnum>));
                typeDescriptor.Properties.Add(propertyDescriptor);

                propertyDescriptor = new ShapePropertyDescriptor<string>(this, "Border", component.GetType(), null, "Border", "Defines the shape border brush.", "Surface Rendering", typeof(BrushEditor));
                typeDescriptor.Properties.Add(propertyDescriptor);

                ShapePropertyDescriptor<double> thicknessPropertyDescriptor = new ShapePropertyDescriptor<double>(this, "BorderThickness", component.GetType(), FontsAndColorsOptions.Current.CurrentSet.NamespaceBorderThickness, "Border Thickness", "Defines the namespace borders thickness.", "Surface Rendering");
                typeDescriptor.Properties.Add(thicknessPropertyDescriptor);

                return typeDescriptor.FromComponent(component);
            }
        }

        public override void SetCustomPropertyValue(string name, object value)
        {
            // The base call stores the value first, so each getter that runs after its cache is
            // cleared reads the new value.
            base.SetCustomPropertyValue(name, value);

            if (name == "Background")
            {
                _backgroundBrush = null;
                Panel.Background = this.Background;
                return;
            }

            if (name == "HeaderForeground")
            {
                _headerForegroundBrush = null;
                Panel.HeaderForeground = this.HeaderForeground;
                return;
            }

            if (name == "Border")
            {
                _borderBrush = null;
                Panel.HeaderTextPen = new Pen(this.BorderBrush, this.BorderThickness);
                return;
            }

            if (name == "BorderThickness")
            {
                // Changes the thickness on the existing header pen. A Border change instead builds
                // a new pen.
                Panel.HeaderTextPen.Thickness = this.BorderThickness;
                return;
            }

            if (name == "ShowDropShadow")
            {
                _showDropShadow = null;
                // The effect is replaced or removed to match the newly resolved flag.
                if (this.ShowDropShadow)
                    Panel.Effect = new DropShadowEffect();
                else
                {
                    Panel.Effect = null;
                }
            }
        }

        public bool ShowDropShadow
        {
            get
            {
                if (_showDropShadow == null)
                {
                    string text = GetCustomPropertyValue<string>("ShowDropShadow");

                    // An empty value or Default, in any letter case, follows the option set and is
                    // not cached. Any other text is converted to bool and cached.
                    if (string.IsNullOrEmpty(text) || string.Compare(text, ShowDropShadowEnum.Default.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                        return FontsAndColorsOptions.Current.CurrentSet.ShowNamespaceDropShadows;

                    _showDropShadow = ConvertUtilities.ChangeType<bool>(text);
                }
                return _showDropShadow.Value;
            }
        }

        public virtual Brush BorderBrush
        {
            get
            {
                if (this._borderBrush == null)
                {
                    string contents = GetCustomPropertyValue<string>("Border");

                    // An empty value returns the option-set brush. A non-empty value is
                    // deserialized once and cached until SetCustomPropertyValue clears it.
                    if (string.IsNullOrEmpty(contents))
                        return FontsAndColorsOptions.Current.CurrentSet.NamespaceBorderBrush;

                    this._borderBrush = de.BrushEditorForm.Deserialize(contents);
                }
                return this._borderBrush;
            }
        }

        public virtual double BorderThickness
        {
            get
            {
                // Not cached. Each read goes to the custom property, with the option set's
                // namespace border thickness as the default.
                return GetCustomPropertyValue<double>("BorderThickness", FontsAndColorsOptions.Current.CurrentSet.NamespaceBorderThickness);
            }
        }

        public Brush HeaderForeground
        {
            get
            {
                if (this._headerForegroundBrush == null)
                {
                    string contents = GetCustomPropertyValue<string>("HeaderForeground");

                    if (string.IsNullOrEmpty(contents))
                        return FontsAndColorsOptions.Current.CurrentSet.NamespaceHeaderForegroundBrush;

                    this._headerForegroundBrush = de.BrushEditorForm.Deserialize(contents);
                }
                return this._headerForegroundBrush;
            }
        }

        public Brush Background
        {
            get
            {
                if (this._backgroundBrush == null)
                {
                    string contents = GetCustomPropertyValue<string>("Background");

                    if (string.IsNullOrEmpty(contents))
                        return FontsAndColorsOptions.Current.CurrentSet.NamespaceBackgroundBrush;

                    this._backgroundBrush = de.BrushEditorForm.Deserialize(contents);
                }
                return this._backgroundBrush;
            }
        }

        int IComparable.CompareTo(object obj)
        {
            // Anything that is not a NamespaceShape becomes null here and makes CompareTo throw
            // ArgumentNullException.
            return this.CompareTo(obj as NamespaceShape);
        }

        public int CompareTo(NamespaceShape other)
        {
            if (other == null)
                throw new ArgumentNullException("other");

            // Ordering comes entirely from the model namespaces, which is the order used for Tab,
            // Home and End navigation.
            return Namespace.CompareTo(other.Namespace);
        }
    }
}
