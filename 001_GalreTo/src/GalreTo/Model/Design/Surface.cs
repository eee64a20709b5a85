/*
 * Models a named design surface that holds an ordered collection of selectors and a list of design
 * shapes, and works out which project nodes the selectors pick. The loading constructor reads
 * selector elements from the backing XML element, and the new-surface constructor starts empty
 * with an undefined name. Properties such as Name and Options are read from and written to
 * attributes of that element. The API methods add or remove include and exclude selectors, keyed
 * by their expression. GetSelectedNodes takes the nodes the include selectors pick and drops any
 * node an exclude selector picks. WriteChildNodes then writes the shapes after the base child
 * nodes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;
using System.Globalization;
using System.Xml;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Common.Naming;
using GalreTo.Model.Packaging;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime;
using GalreTo.Model.Design.Resources;

namespace GalreTo.Model.Design
{
    [Editor("GalreTo.Modeler.Design.SurfaceComponentEditor, GalreTo.Modeler", typeof(ComponentEditor))]
    public sealed class Surface : KeyNode<string>, IDisplayNamedObject, IEditableNamedObject, INamedObject
    {
        #region Fields

        internal const string SurfaceElementName = "surface";
        internal const string SurfacesElementName = "surfaces";
        /// <summary>
        /// Next index handed to a new selector; shapes count separately in _shapeCount, so the two
        /// index sequences are independent.
        /// </summary>
        int _selectorsCount;
        /// <summary>
        /// Cached name; null means it has not yet been read from the "name" attribute.
        /// </summary>
        string _name;
        int _shapeCount;
        SurfaceSelectorCollection _selectors;
        /// <summary>
        /// Design shapes shown on the surface; they are written out by WriteChildNodes rather than
        /// loaded with the selectors.
        /// </summary>
        readonly List<IDesignShape> _shapes = new List<IDesignShape>();

        #endregion

        #region Constructors

        // load
        internal Surface(Node parent, int index, XmlElement element) : base(parent, index, element)
        {
            // Reset before loading so selectors read from XML get indices starting at 0.
            _selectorsCount = 0;

            // The collection must exist before LoadSelectors runs, because LoadSelector looks up
            // and adds into it.
            Selectors = new SurfaceSelectorCollection(this);

            LoadSelectors();
        }

        // new
        public Surface()
        {
            _selectorsCount = 0;

            Selectors = new SurfaceSelectorCollection(this);

            // A new surface gets the undefined name, so the Name getter never tries to read a
            // missing attribute, and Validate reports it until a real name is set.
            _name = Node.UndefinedName;

            RecomputeUniqueIds();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Selectors and any other child draw from separate counters, so a surface with two
        /// selectors and one shape hands out selector indices 0 and 1 and shape index 0.
        /// </summary>
        internal override int GetNextIndex(Node child)
        {
            if (child is SurfaceSelector) return _selectorsCount++;

            return _shapeCount++;
        }

        /// <summary>
        /// Selector children go into Selectors and are reported as handled; any other child is left
        /// to the base class.
        /// </summary>
        protected internal override bool AddingChildNode(Node child)
        {
            SurfaceSelector selector = child as SurfaceSelector;
            if (selector != null)
            {
                Selectors.Add(selector);
                return true;
            }

            return base.AddingChildNode(child);
        }

        /// <summary>
        /// Mirrors AddingChildNode: selectors are taken out of Selectors, and other children go to
        /// the base class.
        /// </summary>
        protected internal override bool RemovingChildNode(Node child)
        {
            SurfaceSelector selector = child as SurfaceSelector;
            if (selector != null)
            {
                Selectors.Remove(selector);
                return true;
            }

            return base.RemovingChildNode(child);
        }

        protected internal override void EnsureChildNodes()
        {
            base.EnsureChildNodes();

            // Adds the selectors to ChildNodes after the base children have been ensured.
            ChildNodes.EnsureChildNodes(Selectors);
        }

        protected override bool MergeContent(Node destination)
        {
            Surface surface = destination as Surface;
            // For a surface destination, the result comes only from ShapeElement.InnerEquals and
            // the base merge is not called.
            if (surface != null)
                return ShapeElement.InnerEquals(this, surface);

            return base.MergeContent(destination);
        }

        void LoadSelectors()
        {
            foreach (XmlNode node in Element.ChildNodes)
            {
                XmlElement child = node as XmlElement;

                // Child elements that are not design-enabled for the project are skipped without
                // any check.
                if ((child != null) && Project.IsDesignEnabled(Project, child))
                {
                    NodeType type = GetNodeType(child, NodeType.Undefined);
                    switch(type)
                    {
                        // Unknown, imported and shape elements are passed over here; only surface
                        // selector elements are loaded into the collection.
                        case NodeType.Unknown:
                        case NodeType.Imported:
                        case NodeType.Shape:
                            continue;
                        case NodeType.SurfaceSelector:
                            LoadSelector(child);
                            continue;
                    }

                    // Any element left over raises an error, except an element named "selector"
                    // whose node type is undefined, which is skipped without error.
                    if (type != NodeType.Undefined || child.LocalName != "selector")
                    {
                        Project.Throw(Project, new CodeFluentException(Node.CreateNodeInfo(this, child as IXmlLineInfo), SR.GetString("selectorOrPlatformUndefinedDescription", child.Name, child.CloneNode(false).OuterXml)));
                        // Loading stops at the first bad element, so selectors after it are not
                        // read.
                        return;
                    }
                }
            }
        }

        void LoadSelector(XmlElement element)
        {
            // The index is taken before the duplicate check, so a skipped duplicate still uses up
            // one index.
            var item = new SurfaceSelector(this, _selectorsCount++, element);
            // The first selector with a given name wins; later elements with the same name are
            // dropped.
            if (this.Selectors[item.Name] != null) return;
            this.Selectors.Add(item);
        }

        #endregion

        #region Properties

        [ModelLevel(ModelLevel.Serialization)]
        [ReadOnly(true)]
        public override ProjectPart Part
        {
            get { return base.Part; }
            set { base.Part = value; }
        }

        [Browsable(false)]
        public override ProductionFlags ProductionFlags
        {
            get { return base.ProductionFlags; }
            set { base.ProductionFlags = value; }
        }

        [Browsable(false)]
        public override GalreTo.Model.AttributeCollection Attributes
        {
            get { return base.Attributes; }
        }

        [Category("Model")]
        [DisplayName("Options")]
        [Description("Defines options for this surface.")]
        [ModelValue(SurfaceOptions.None)]
        [ModelLevel(ModelLevel.Custom)]
        public SurfaceOptions Options
        {
            // A missing "options" attribute reads as SurfaceOptions.None; the setter stores the
            // enum's ToString form.
            get { return XmlUtilities.GetAttribute<SurfaceOptions>(Element, "options", SurfaceOptions.None); }
            set { XmlUtilities.SetAttribute(Element, "options", value.ToString()); }
        }

        [Editor(typeof(FormEditor), typeof(UITypeEditor))]
        [Category("Model")]
        [DisplayName("Selectors")]
        [Description("Defines the collection of selectors associated with this surface.")]
        [FormEditorAttribute("GalreTo.Modeler.Design.NewSurface, GalreTo.Modeler")]
        [ModelLevel(ModelLevel.Custom)]
        public SurfaceSelectorCollection Selectors
        {
            get { return _selectors; }
            private set { _selectors = value; }
        }

        public override string Key
        {
            // The key, ModelId and DisplayName all return Name, so renaming changes how the
            // surface is looked up.
            get { return Name; }
        }

        protected internal override bool CanHaveMessages
        {
            // Always false, so this surface does not carry messages of its own.
            get { return false; }
        }

        public override string ElementName
        {
            get { return Surface.SurfaceElementName; }
        }

        [Category("Document Object Model")]
        public string DisplayName
        {
            get { return this.Name; }
        }

        public override string ModelId
        {
            get
            {
                return this.Name;
            }
        }

        public override NodeType NodeType
        {
            get { return NodeType.Surface; }
        }

        /// <summary>
        /// Changes made through the Shapes list raise no notification on their own; callers call
        /// this to raise a change for "Shapes".
        /// </summary>
        public void ShapesChanged()
        {
            OnShapesChanged();
        }

        private void OnShapesChanged()
        {
            OnPropertyChanged("Shapes");
        }

        [Browsable(false)]
        public IList<IDesignShape> Shapes
        {
            get { return _shapes; }
        }

        [Browsable(false)]
        public bool HasEditableSelectors
        {
            get
            {
                // Editable unless the "editableSelectors" attribute says otherwise; the default
                // surface defaults to not editable.
                bool enabled = !this.IsDefault;
                return XmlUtilities.GetAttribute(this.Element, "editableSelectors", enabled);
            }
        }

        [Browsable(false)]
        public bool IsDefault
        {
            get
            {
                // A surface named exactly "Default" (case-sensitive) is the default surface
                // whatever its "default" attribute says.
                if (this.Name == "Default") return true;
                return XmlUtilities.GetAttribute(this.Element, "default", false);
            }
        }

        [Category("Model")]
        [DisplayName("Name")]
        [Description("Defines the surface name.")]
        [ModelValue(AlwaysWrite = true)]
        [ModelLevel(ModelLevel.Custom)]
        public string Name
        {
            get
            {
                if (_name == null)
                {
                    // Read lazily the first time; if the attribute is missing, an error is raised
                    // through Project.Throw.
                    _name = XmlUtilities.GetAttribute(Element, "name", (string)null);
                    if (_name == null) Project.Throw(this.Project, new CodeFluentException(this, SR.GetString("missingAttribute", Node.GetElementTrace(Element))));
                }

                return _name;
            }
            set
            {
                // The value is normalized with ConvertUtilities.Nullify before it is compared, so
                // a value equal to the current name returns early.
                value = ConvertUtilities.Nullify(value, true);

                if (this.Name == value) return;

                // In order: the default surface cannot be renamed, the name cannot be empty, and
                // it cannot match another surface in the project.
                if (this.IsDefault) throw new ArgumentNullException("name", SR.GetString("surfaceDefaultCannotBeRenamed"));
                if (String.IsNullOrEmpty(value)) throw new ArgumentNullException("name", SR.GetString("cannotBeEmpty"));
                if (Project != null && Project.Surfaces[value] != null) throw new ArgumentNullException("name", SR.GetString("nodeWithSameNameAlreadyExist", value, this.NodeType));

                _name = value;

                XmlUtilities.SetAttribute(Element, "name", value);

                // Field, attribute and unique ids are updated together so they stay consistent
                // with the new name.
                RecomputeUniqueIds();
            }
        }

        [Browsable(false)]
        public bool SelectsAll
        {
            get
            {
                // True if any selector, include or exclude, selects all.
                foreach (SurfaceSelector selector in Selectors)
                {
                    if (selector.SelectsAll) return true;
                }

                return false;
            }
        }

        [Browsable(false)]
        public bool OnlySelectsAll
        {
            // True only when there is exactly one selector and it selects all; IsSelectedNode uses
            // this to return true without running selection.
            get { return Selectors.Count == 1 && Selectors[0].SelectsAll; }
        }

        #endregion

        #region API

        public void EnsureNamespace(string ns)
        {
            if (ns == null) throw new ArgumentNullException("ns");

            // Both the include and the exclude selector for this namespace are removed first, so
            // the new include selector replaces either one.
            RemoveNamespaceSelectors(ns);

            EnsureSelector("Namespace " + ns, SurfaceSelector.GetNamespaceSelectorExpression(ns));
        }

        public void ExcludeNamespace(string ns)
        {
            if (ns == null) throw new ArgumentNullException("ns");

            RemoveNamespaceSelectors(ns);

            // EnsureSelector creates a fresh selector here, because the earlier removal cleared
            // any selector with the same expression; it is then turned into an exclusion.
            SurfaceSelector selector = EnsureSelector("Exclude namespace " + ns, SurfaceSelector.GetNamespaceSelectorExpression(ns));
            selector.Include = false;
        }

        public void EnsureBaseType(BaseType type)
        {
            if (type == null) throw new ArgumentNullException("type");
            // Returns early when the type is already picked, which can mean evaluating every
            // selector through GetSelectedNodes.
            if (IsSelectedNode(type)) return;

            RemoveBaseTypeSelectors(type);

            EnsureSelector("BaseType " + type.ClrFullTypeName, SurfaceSelector.GetBaseTypeSelectorExpression(type.ClrFullTypeName));
        }

        public void ExcludeBaseType(BaseType type)
        {
            if (type == null) throw new ArgumentNullException("type");

            RemoveBaseTypeSelectors(type);

            SurfaceSelector selector = EnsureSelector("Exclude BaseType " + type.ClrFullTypeName, SurfaceSelector.GetBaseTypeSelectorExpression(type.ClrFullTypeName));
            selector.Include = false;
        }

        public bool RemoveBaseTypeSelectors(BaseType type)
        {
            return RemoveBaseTypeSelectors(type, null);
        }

        /// <summary>
        /// A null includeOrExclude removes matching selectors of both kinds; true removes only
        /// include selectors and false only exclude selectors.
        /// </summary>
        public bool RemoveBaseTypeSelectors(BaseType type, bool? includeOrExclude)
        {
            if (type == null) throw new ArgumentNullException("type");

            return RemoveSelectors(SurfaceSelector.GetBaseTypeSelectorExpression(type.ClrFullTypeName), includeOrExclude);
        }

        public bool RemoveNamespaceSelectors(string ns)
        {
            return RemoveNamespaceSelectors(ns, null);
        }

        public bool RemoveNamespaceSelectors(string ns, bool? includeOrExclude)
        {
            if (ns == null) throw new ArgumentNullException("ns");

            return RemoveSelectors(SurfaceSelector.GetNamespaceSelectorExpression(ns), includeOrExclude);
        }

        public bool RemoveSelectors(string expression, bool? includeOrExclude)
        {
            if (expression == null) throw new ArgumentNullException("expression");

            // Matches are gathered first and removed in one call afterwards, so Selectors is not
            // changed while it is being enumerated.
            List<SurfaceSelector> remove = new List<SurfaceSelector>();
            foreach (SurfaceSelector selector in Selectors)
            {
                if (selector.Expression == expression)
                {
                    if (!includeOrExclude.HasValue || includeOrExclude.Value == selector.Include) remove.Add(selector);
                }
            }

            // Returns false when nothing matched, leaving Selectors unchanged.
            if (remove.Count == 0) return false;

            Selectors.RemoveRange(remove);
            return true;
        }

        /// <summary>
        /// Returns the first existing select-all selector, if there is one, rather than adding
        /// another.
        /// </summary>
        public SurfaceSelector EnsureSelectAllSelector()
        {
            foreach (SurfaceSelector selector in Selectors)
            {
                if (selector.SelectsAll) return selector;
            }

            SurfaceSelector selectAllSelector = new SurfaceSelector();
            selectAllSelector.Name = "SelectAll";
            selectAllSelector.Expression = "*";
            Selectors.Add(selectAllSelector);
            return selectAllSelector;

        }

        public SurfaceSelector EnsureSelector(string name, string expression)
        {
            if (name == null) throw new ArgumentNullException("name");
            if (expression == null) throw new ArgumentNullException("expression");

            // Select-all expressions always go through EnsureSelectAllSelector, so that selector
            // is named "SelectAll" whatever name is passed in.
            if (SurfaceSelector.IsSelectsAllExpression(expression))
            {
                return EnsureSelectAllSelector();
            }

            // A selector is matched by expression only; if one exists it is returned with its own
            // name and include flag, and the name argument is ignored.
            foreach (SurfaceSelector selector in Selectors)
            {
                if (selector.Expression == expression) return selector;
            }

            SurfaceSelector item = new SurfaceSelector();
            item.Name = name;
            item.Expression = expression;
            this.Selectors.Add(item);

            return item;
        }

        public bool IsSelectedNode(Node node)
        {
            if (node == null) throw new ArgumentNullException("node");

            if (OnlySelectsAll) return true;

            // The lazy selection is copied into a list before it is searched, so every selector
            // runs in full for each call.
            foreach (Node item in new List<Node>(GetSelectedNodes()))
            {
                if (node.Equals(item)) return true;
            }

            return false;
        }

        /// <summary>
        /// A lazy iterator: the exclusion set is built only when enumeration starts, and the
        /// included nodes are computed at that point.
        /// </summary>
        public IEnumerable<Node> GetSelectedNodes()
        {
            var included = GetIncludedNodes();

            // nodes excluded by selectors
            var excluded = new DistinctDictionary<Node>();
            foreach (SurfaceSelector selector in Selectors)
            {
                // Exclude selectors that select nothing add nothing to the exclusion set.
                if (!selector.Include && !selector.SelectsNothing)
                {
                    string expression = selector.Expression;
                    excluded.AddRange(selector.SelectNodes(expression, Constants.CodeFluentNamespaceManager));
                }
            }

            foreach (Node include in included)
            {
                // For example, if an include selector picks types A and B and an exclude selector
                // picks B, only A is yielded.
                if (excluded.Contains(include)) continue;
                yield return include;
            }
        }

        IEnumerable<Node> GetIncludedNodes()
        {
            DistinctDictionary<Node> nodes = new DistinctDictionary<Node>();

            // With no selectors or no project, the result is an empty set.
            if (Selectors == null || this.Project == null) return nodes;

            // These sets track whether every include selector targets a category path or a
            // namespace; each set is set to null as soon as one include selector does not.
            DistinctDictionary<string> namespaces = new DistinctDictionary<string>();
            DistinctDictionary<string> categoryPaths = new DistinctDictionary<string>();

            // fluid selectors
            foreach (SurfaceSelector selector in Selectors)
            {
                // excluded
                if (!selector.Include) continue;

                // nothing to select
                if (selector.SelectsNothing) continue;

                // select all
                if (selector.SelectsAll)
                {
                    // The first include selector that selects all ends the scan and returns a copy
                    // of all the project's child nodes.
                    return new List<Node>(Project.ChildNodes);
                }

                // select all base types
                if (selector.SelectsAllBaseTypes)
                {
                    nodes.Clear();
                    foreach (BaseType type in Project.Types)
                    {
                        // Set types are left out of the select-all-base-types result.
                        if (type.NodeType == NodeType.Set) continue;
                        nodes.Add(type);
                    }

                    return nodes;
                }

                if (categoryPaths != null)
                {
                    string path = selector.SelectsCategoryPath;
                    if (path != null)
                    {
                        categoryPaths.Add(path);
                    }
                    else
                    {
                        categoryPaths = null;
                    }
                }

                if (namespaces != null)
                {
                    string ns = selector.SelectsNamespace;
                    if (ns != null)
                    {
                        namespaces.Add(ns);
                    }
                    else
                    {
                        namespaces = null;
                    }
                }
            }

            // category
            if (categoryPaths != null && categoryPaths.Count == 1)
            {
                Category category = Project.Categories.FindByPath(categoryPaths[0]);
                if (category != null)
                {
                    return new List<Node>(EnumeratorConverter<BaseType, Node>.GetEnumerable(category.Types));
                }

                return nodes;
            }

            // namespace
            if (namespaces != null && namespaces.Count == 1)
            {
                string namespaceFullName = namespaces[0];

                foreach (Namespace n in Project.AllNamespaces)
                {
                    // Namespace names are compared case-insensitively against every namespace in
                    // the project.
                    if (String.Compare(n.FullName, namespaceFullName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return new List<Node>(EnumeratorConverter<BaseType, Node>.GetEnumerable(n.BaseTypes));
                    }
                }

                return nodes;
            }

            // collect slow
            bool getRelations = (Options & SurfaceOptions.IncludeRelatedEntities) == SurfaceOptions.IncludeRelatedEntities;
            foreach (SurfaceSelector selector in Selectors)
            {
                if (selector.SelectsNothing) continue;
                foreach (Node node in Project.SelectNodes(selector.Expression, Constants.CodeFluentNamespaceManager))
                {
                    nodes.Add(node);

                    if (getRelations)
                    {
                        var entity = node as Entity;
                        if (entity != null)
                        {
                            foreach (Relation relation in entity.Relations)
                            {
                                // With IncludeRelatedEntities set, each selected entity also
                                // brings in the entity at the other end of each of its relations,
                                // one level deep.
                                nodes.Add(relation.RelatedEntity);
                            }
                        }
                    }
                }
            }

            return nodes;
        }

        [Browsable(false)]
        public override MessageCollection Messages
        {
            get { return base.Messages; }
        }

        [Browsable(false)]
        public override bool UIEnabled
        {
            get { return base.UIEnabled; }
            set { base.UIEnabled = value; }
        }

        [Browsable(false)]
        public IEnumerable<ShapeElement> ShapeElements
        {
            // A fresh enumeration from ShapeElement.GetShapes each time it is read.
            get { return ShapeElement.GetShapes(this); }
        }

        public static Surface GetSurface(ProjectPart part)
        {
            if (part == null) throw new ArgumentNullException("part");
            return part.GetSurface();
        }

        #endregion

        public override void Validate(CultureInfo culture, string memberName, IList<GalreToValidationException> results)
        {
            base.Validate(culture, memberName, results);

            // Flags a surface still holding the undefined name given by the new-surface
            // constructor.
            if (Name == Node.UndefinedName)
            {
                results.Add(new GalreToValidationException(SR.GetString("nameHasToBeFilled", Name)));
            }
        }

        protected override void WriteChildNodes(XmlWriter writer, ProjectSaveOptions options)
        {
            base.WriteChildNodes(writer, options);
            // With NoDesigner set, only the base child nodes are written and the shapes are left
            // out.
            if ((options & ProjectSaveOptions.NoDesigner) == ProjectSaveOptions.NoDesigner) return;

            foreach (IDesignShape shape in _shapes)
            {
                // Shapes missing a key or a type are silently not written.
                if ((shape.Key != null) && (shape.Type != null))
                    ShapeElement.WriteShape(this, writer, options, shape);
            }
        }
    }
}
