/*
 * Displays one Enumeration model object as a shape on the modeler surface. The header label
 * follows the enumeration's name, the body is a tree of its values, attributes, messages and
 * renderers, and the border turns grayscale while the enumeration is disabled. The constructor
 * subscribes to the enumeration's property changes and to list changes on its attributes, messages
 * and values. Each subscribed handler passes its work to WpfUtilities.BeginInvoke, so the real
 * work runs in OnEnumerationPropertyChanged or OnRefresh. A namespace change moves the shape
 * between namespace shapes, using _oldNamespace remembered from the previous change.
 */
namespace GalreTo.Modeler.Surface
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Effects;

    using GalreTo.Model;
    using GalreTo.Model.Packaging;

    using GalreTo.Runtime.Diagnostics;

    using GalreTo.Modeler.Controls;
    using GalreTo.Modeler.Utilities;
    using GalreTo.Modeler.Design;
    
    public class EnumerationShape : ContainerShape, IComparable<EnumerationShape>, IComparable
    {
        #region Ctor

        /// <summary>
        /// Set once in the constructor; every model-facing member reads from this field.
        /// </summary>
        private readonly Enumeration _enumeration;

        public EnumerationShape(ModelerSurface surface, Enumeration enumeration)
            : base(surface)
        {
            this._enumeration = enumeration;
            // Seeded here so the first Namespace change can still find the namespace shape that
            // currently holds this shape.
            this._oldNamespace = this._enumeration.Namespace;
            this._enumeration.PropertyChanged += this.DispatcherOnEnumerationPropertyChanged;

            this._enumeration.Attributes.ListChanged += this.DispatcherOnRefresh;
            this._enumeration.Messages.ListChanged += this.DispatcherOnRefresh;
            this._enumeration.Values.ListChanged += this.DispatcherOnRefresh;
            
            this.Label = this._enumeration.Name;

            // Registers the enumeration as the model node of this element on the surface.
            ModelerSurface.SetModelNode(this, this._enumeration);
        }

        private void DispatcherOnEnumerationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The lambda captures sender and e, so the deferred handler sees the original event
            // arguments.
            WpfUtilities.BeginInvoke(this, () => this.OnEnumerationPropertyChanged(sender, e));
        }

        private void DispatcherOnRefresh(object sender, ListChangedEventArgs e)
        {
            WpfUtilities.BeginInvoke(this, () => this.OnRefresh(sender, e));
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Predict the new item for the specified key.
        /// </summary>
        /// <param name="key">The key pressed by the user.</param>
        /// <param name="newFocus">The new item.</param>
        [SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", MessageId = "1#")]
        internal override bool TryPredictFocus(Key key, out UIElement newFocus)
        {
            // Entity-level navigation gets the first chance; the container's own prediction is
            // used only when it finds nothing.
            if (EntityShape.TryPredictFocus(key, this.Surface, this.Enumeration, out newFocus))
            {
                return true;
            }

            return base.TryPredictFocus(key, out newFocus);
        }

        protected override void FinishBorder(Border border)
        {
            // Without an enumeration the border is left as it is.
            if (this._enumeration == null)
            {
                return;
            }

            if (!this._enumeration.Enabled)
            {
                border.Effect = new GrayscaleEffect();
                return;
            }

            // Clearing the effect matters because the Enabled handler calls this method again on
            // the same border; without it, a grayscale effect would stay after re-enabling.
            border.Effect = null;
        }

        #endregion

        /// <summary>
        /// Gets the key.
        /// </summary>
        /// <value>The key.</value>
        public override string Key
        {
            get
            {
                if (this._enumeration != null)
                {
                    // The key is the enumeration's CLR full type name, or null when there is no
                    // enumeration.
                    return this._enumeration.ClrFullTypeName;
                }

                return null;
            }
        }

        #region BuildTreeView

        protected override void BuildTreeView()
        {
            // A fresh shadow tree is built on every call, then mapped onto the shape's real
            // TreeView at the end.
            ShadowTreeView treeView = new ShadowTreeView();
            treeView.TreeView = treeView;
            treeView.Options = this.TreeViewRenderOptions;

            // Values are always shown and expanded, whatever the render options say.
            var valuesNode = ShadowTreeView.AddModelCollection(treeView, "Values", this._enumeration.Values, true);
            valuesNode.IsExpanded = true;

            // Attributes need both the DontShowAttributes flag cleared and at least one attribute,
            // whereas messages below depend only on their flag.
            if ((this.TreeViewRenderOptions & ModelTreeViewRenderOptions.DontShowAttributes) != ModelTreeViewRenderOptions.DontShowAttributes && this._enumeration.Attributes.Count > 0)
            {
                var attributesNode = ShadowTreeView.AddAttributesNodes(treeView, this._enumeration);

                if (attributesNode != null)
                {
                    attributesNode.HeaderNodeType = NodeType.NamedMembersTreeNode;
                }
            }

            if ((this.TreeViewRenderOptions & ModelTreeViewRenderOptions.DontShowMessages) != ModelTreeViewRenderOptions.DontShowMessages)
            {
                var messagesNode = ShadowTreeView.AddMessagesNodes(treeView, this._enumeration);

                if (messagesNode != null)
                {
                    messagesNode.HeaderNodeType = NodeType.NamedMembersTreeNode;
                }
            }

            if ((this.TreeViewRenderOptions & ModelTreeViewRenderOptions.DontShowRenderers) != ModelTreeViewRenderOptions.DontShowRenderers)
            {
                var renderersNode = ShadowTreeView.AddModelCollection(treeView, "Renderers", this._enumeration.Renderers);

                if (renderersNode != null)
                {
                    // An empty Renderers node is taken back out of the tree, so no header appears
                    // without children.
                    if (renderersNode.ChildNodes.Count == 0)
                    {
                        treeView.ChildNodes.Remove(renderersNode);
                        renderersNode = null;
                    }
                    else
                    {
                        renderersNode.HeaderNodeType = NodeType.NamedMembersTreeNode;
                    }
                }
            }

            treeView.Map(this.TreeView);
            // Scrolling is invalidated after the mapping, once the tree's size may have changed.
            this.DispatchInvalidateScroll();
        }

        #endregion

        #region Event Callback

        private string _oldNamespace;

        private void OnEnumerationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == "Namespace")
                {
                    // For example, moving enumeration Color from A.B to C removes it from A.B's
                    // shape under the key "A.B.Color" and then adds it to C's shape.
                    var nsShape = this.Surface.GetNamespaceShape(this._oldNamespace);
                    if (nsShape != null)
                    {
                        nsShape.RemoveAnyContainerShape(this, this._oldNamespace + "." + this._enumeration.Name);
                    }

                    nsShape = this.Surface.GetNamespaceShape(this._enumeration.Namespace);
                    if (nsShape != null)
                    {
                        nsShape.AddShape(this);
                    }
                    // This is updated even when neither namespace shape exists, so the next change
                    // starts from the current namespace.
                    this._oldNamespace = this._enumeration.Namespace;
                    return;
                }

                if (e.PropertyName == "Name")
                {
                    this.Label = this._enumeration.Name;
                    // Label is always updated, but UpdateLabel runs only on the shape's dispatcher
                    // thread.
                    if (this.Dispatcher.CheckAccess())
                    {
                        this.UpdateLabel();
                    }
                    return;
                }

                if (e.PropertyName == "Enabled")
                {
                    // Reapplies or clears the grayscale effect to match the new Enabled value.
                    this.FinishBorder(this.Border);
                    return;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are handed to ExceptionHandler instead of escaping the deferred
                // callback.
                ExceptionHandler.HandleException(ex);
            }
        }

        private void Refresh()
        {
            // Off the dispatcher thread the rebuild is silently skipped rather than marshalled.
            if (!this.Dispatcher.CheckAccess())
            {
                return;
            }

            this.BuildTreeView();
        }

        private void OnRefresh(object sender, ListChangedEventArgs e)
        {
            try
            {
                // A list change rebuilds the tree only while the surface reports it can update.
                if (this.Surface.CanUpdate())
                {
                    this.Refresh();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        #endregion

        #region Properties

        public override ProjectPart Part
        {
            get
            {
                return this._enumeration.Part;
            }
        }

        public Enumeration Enumeration
        {
            get
            {
                return this._enumeration;
            }
        }

        public override FontFamily HeaderFontFamily
        {
            get
            {
                return FontsAndColorsOptions.Current.CurrentSet.EnumerationHeaderFontOptions.Typeface.FontFamily;
            }
        }

        public override double HeaderFontSize
        {
            get
            {
                return FontsAndColorsOptions.Current.CurrentSet.EnumerationHeaderFontOptions.Size;
            }
        }

        public override Brush DefaultHighlightedBackground
        {
            get
            {
                return FontsAndColorsOptions.Current.CurrentSet.EnumerationRelationBackgroundBrush;
            }
        }

        public override Brush DefaultBackground
        {
            get
            {
                return FontsAndColorsOptions.Current.CurrentSet.EnumerationBackgroundBrush;
            }
        }

        public override Brush DefaultHeaderForeground
        {
            get
            {
                return FontsAndColorsOptions.Current.CurrentSet.EnumerationHeaderForegroundBrush;
            }
        }

        public override bool CanLink
        {
            get
            {
                return true;
            }
        }

        #endregion

        public override object ModelNode
        {
            get
            {
                return this._enumeration;
            }
        }

        public override string ToString()
        {
            return "EnumerationShape: " + this._enumeration.ClrFullTypeName;
        }

        #region IComparable

        /// <summary>
        /// Orders shapes by enumeration name, using string.CompareTo on the names; a null argument
        /// throws.
        /// </summary>
        public int CompareTo(EnumerationShape other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            return this.Enumeration.Name.CompareTo(other.Enumeration.Name);
        }

        int IComparable.CompareTo(object obj)
        {
            // Any object that is not an EnumerationShape becomes null through the as cast, so it
            // also ends in ArgumentNullException.
            return this.CompareTo(obj as EnumerationShape);
        }

        #endregion
    }
}
