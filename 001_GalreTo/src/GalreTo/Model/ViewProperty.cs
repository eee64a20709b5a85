/*
 * Represents one property of a View in an XML-backed project model, where almost every setting is
 * an attribute on the node's XmlElement. A read returns the attribute value, or a default taken
 * from the linked entity Property (ProjectProperty); that property is found by resolving the
 * Expression against the view's entity and its ascendants. Constructing from XML resolves the
 * expression, reads the DbType and creates the rule and renderer collections, then loads child
 * elements: rules and renderers go into those collections, and nested view-property elements go to
 * the entity. Several values are cached in fields on first read, and computing ClrFullTypeName
 * fills the DbType, UIType, user type and model-nullability caches at once, so reading it changes
 * what those members return. IDynamicDefaultValueProvider exposes the same defaults by property
 * name, and XML writing and cloning copy the element's attributes back out.
 */
namespace GalreTo.Model
{
	using System;
	using System.Collections.Generic;
	using System.Text;
	using System.Xml;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Design;
	using System.Data;
	using System.Globalization;

	using GalreTo.Runtime;
	using GalreTo.Runtime.Utilities;
	using GalreTo.Runtime.Design;
	using Forms = System.Windows.Forms;
	using GalreTo.Model;
	using Drawing = System.Drawing;
	using DrawingDesign = System.Drawing.Design;
	using GalreTo.Model.Resources;
	using GalreTo.Model.Code;
	using GalreTo.Model.UI;
	using GalreTo.Model.Common.Design;
	using GalreTo.Model.Common;
	using GalreTo.Model.Common.Naming;
	using License = SytaRa.License;
	using UIType = GalreTo.Runtime.UI.UIType;
	using RendererType = GalreTo.Runtime.UI.RendererType;

	/// <summary>
	/// The debugger shows DisplayName, which changes with the project load options and reads
	/// ClrFullTypeName, so inspecting an instance can fill the type caches.
	/// </summary>
	[DebuggerDisplay("{DisplayName}")]
    public sealed class ViewProperty : 
		KeyNode<string>, 
		IComparable<ViewProperty>, 
		IComparable,
		INamedObject, 
		IEditableNamedObject, 
		IUniqueNamedObject, 
        IDynamicDefaultValueProvider,
		IRuleCollectionNode,
		IPartTypedObject,
		ITypedObject,
		IMessageValue,
		IClrFullTypeNamedObject,
		IClrAssemblyName,
		IRendererCollectionNode,
		ICloneable,
		IDisplayNamedObject,
		IProjectNode
    {
		
		#region Consts
        
        /// <summary>
        /// Returned by ElementName as the XML element name for this node type.
        /// </summary>
        internal const string ViewPropertyElementName = "viewProperty";
		
		#endregion

        #region Ctor
        
        /// <summary>
        /// The order of steps matters. _view must be set before AttachedProperty, because
        /// GetProperty reaches the entity through _view. The rule and renderer collections must
        /// exist before LoadChildNodes, because LoadRule and LoadRenderer add into them.
        /// </summary>
        internal ViewProperty(View view, int index, XmlElement element) 
			: base(view, index, element)
        {
			_view = view;
			_innerIndex = index;
			// Resolves _expression and, for entity-typed properties, _entityProperty, before
			// ProjectProperty is read for the DbType fallback.
			AttachedProperty();

			// DbType is resolved in three layers: a value from License.Handler, then the linked
			// property's DbType, then the element's own attribute, which wins when present.
			DbType defaultDbType = (DbType)License.Handler.GetValue<Int32>(1557, System.Reflection.Assembly.GetExecutingAssembly());
			if (ProjectProperty != null)
			{
				defaultDbType = ProjectProperty.DbType;
			}
			_dbType = XmlUtilities.GetAttribute<System.Data.DbType>(this.Element, License.Handler.GetValue<String>(2477, System.Reflection.Assembly.GetExecutingAssembly()), defaultDbType);

			// Both collections are owned by this node and are created before any child element is
			// loaded into them.
			this.Rules = new RuleCollection(this);
			this.Renderers = new RendererCollection(this);

            LoadChildNodes();
        }

		/// <summary>
		/// Used by Clone. The name comes from License.Handler and is set before RecomputeUniqueIds,
		/// so the Name getter never falls back to reading the element for this instance.
		/// </summary>
		public ViewProperty()
		{
			_name = License.Handler.GetValue<String>(123, System.Reflection.Assembly.GetExecutingAssembly());
			RecomputeUniqueIds();

			this.Rules = new RuleCollection(this);
			this.Renderers = new RendererCollection(this);
		}

        /// <summary>
        /// Runs the expression resolution again when the node is attached. AttachedProperty returns
        /// at once if _expression is already set, so an expression resolved earlier is kept.
        /// </summary>
        protected override void AttachedToDom()
        {
            base.AttachedToDom();
			AttachedProperty();
        }

        /// <summary>
        /// Reads the expression attribute, defaulting to Name, and looks it up as a property of the
        /// entity or its ascendants. When that property is entity-typed and the element has no
        /// explicit expression attribute, the expression is extended with the target entity's
        /// display property expression. For example, a view property named Customer whose entity
        /// property points to an entity with DisplayPropertyExpression "Name" ends up with
        /// Customer, then the License.Handler string, then Name.
        /// </summary>
        private void AttachedProperty()
        {
			// Once _expression is non-null this method does nothing, so each instance resolves its
			// expression once.
			if (_expression != null)
				return;

            _expression = XmlUtilities.GetAttribute(this.Element, License.Handler.GetValue<String>(3411, System.Reflection.Assembly.GetExecutingAssembly()), this.Name);
			Property property = GetProperty(_expression);
			if (property != null)
			{
				if (property.IsEntity)
				{
					// Caching the property here means ProjectProperty will not try to resolve the
					// extended expression later. For non-entity properties _entityProperty stays
					// null and ProjectProperty resolves it lazily.
					_entityProperty = property;
					// An explicit expression attribute is left exactly as written; only the
					// implicit name-based expression gets the display suffix.
					if (!this.Element.HasAttribute(License.Handler.GetValue<String>(3411, System.Reflection.Assembly.GetExecutingAssembly())))
					{
						if (property.ProjectEntity.DisplayPropertyExpression == null)
                            _expression = property.Name;
                        else
                            _expression = property.Name + License.Handler.GetValue<String>(635, System.Reflection.Assembly.GetExecutingAssembly()) + property.ProjectEntity.DisplayPropertyExpression;
					}
				}
			}
        }
		
		#endregion

        #region Managing ChildNodes

        /// <summary>
        /// The node is keyed by Name, so a rename goes through the Name setter, which raises
        /// OnKeyChanged with the old key.
        /// </summary>
        public override string Key
        {
            get { return this.Name; }
        }

        /// <summary>
        /// Routes a new child into the matching owned collection by its runtime type and returns
        /// true to mark it handled. Unknown kinds fall through to the base node.
        /// </summary>
        protected internal override bool AddingChildNode(Node child)
        {
            if (child is Renderer)
            {
                this.Renderers.Add((Renderer)child);
                return true;
            }

            if (child is Rule)
            {
                this.Rules.Add((Rule)child);
                return true;
            }

            // Fields is assigned only by LoadFields, so field children are routed into whatever
            // collection that call produced.
            if (child is GalreTo.Model.UI.Field)
            {
                this.Fields.Add((GalreTo.Model.UI.Field)child);
                return true;
            }

            return base.AddingChildNode(child);
        }

        /// <summary>
        /// For renderers and rules the collection's Remove result is returned; for fields true is
        /// returned whatever the collection did.
        /// </summary>
        protected internal override bool RemovingChildNode(Node child)
        {
            if (child is Renderer)
            {
                return this.Renderers.Remove((Renderer)child);
            }

            if (child is Rule)
            {
                return this.Rules.Remove((Rule)child);
            }

            if (child is GalreTo.Model.UI.Field)
            {
                this.Fields.Remove((GalreTo.Model.UI.Field)child);
                return true;
            }

            return base.RemovingChildNode(child);
        }

        /// <summary>
        /// Keeps separate index sequences for renderers, rules and other children. For example,
        /// after loading two rules and one renderer, the next rule gets 2 and the next renderer
        /// gets 1. LoadChildNodes advances the same counters, so added children continue the loaded
        /// numbering.
        /// </summary>
        internal override Int32 GetNextIndex(Node child)
        {
            if (child is Renderer)
                return _rendererNodeCount++;

            if (child is Rule)
                return _ruleNodeCount++;

            return _childNodeCount++;
        }

        /// <summary>
        /// After the base populates ChildNodes, the rule and renderer collections are merged in so
        /// tree views see them as children.
        /// </summary>
        protected internal override void EnsureChildNodes()
        {
            base.EnsureChildNodes();
            this.ChildNodes.EnsureChildNodes(this.Rules);
            this.ChildNodes.EnsureChildNodes(this.Renderers);
        }

        public override string ElementName
        {
            get
            {
                return ViewProperty.ViewPropertyElementName;
            }
        }

        /// <summary>
        /// Walks the direct child elements and dispatches each one on its declared node type.
        /// Non-element nodes and elements not enabled for design in this project are skipped.
        /// </summary>
        protected internal override void LoadChildNodes()
        {
            foreach (XmlNode node in this.Element.ChildNodes)
            {
                XmlElement childElement = node as XmlElement;
                if (childElement != null)
                {
					if (!Project.IsDesignEnabled(this.Project, childElement))
						continue;

					// Elements without a recognizable node type come back as Undefined and are
					// ignored below, rather than reported.
					NodeType nodeType = Node.GetNodeType(childElement, NodeType.Undefined);

					switch (nodeType)
					{
						case NodeType.Rule:
							LoadRule(childElement, _ruleNodeCount++);
							break;

						case NodeType.Renderer:
							LoadRenderer(childElement, _rendererNodeCount++);
							break;

						// Message-type children are skipped here; the messages machinery handles
						// them through MessagesLoaded.
						case NodeType.Undefined:
						case NodeType.Message:
						case NodeType.EnumerationMessage:
							break;
							
						// Possible nested or complex sub Properties
						case NodeType.ViewProperty:
						case NodeType.PersistentViewProperty:
                            if (_view != null && _view.Entity != null)
                            {
                                _view.Entity.AddProperty(childElement);
                            }
							break;
							
						// Any other node type is reported through Project.Throw, with the node's
						// line information and the element's shallow outer XML, and loading
						// continues with the next child.
						default:
                            Project.Throw(this.Project, new CodeFluentException(Node.CreateNodeInfo(this, childElement as IXmlLineInfo), MessageFormatter.Format(License.Handler.GetValue<String>(1968, System.Reflection.Assembly.GetExecutingAssembly()), childElement.Name, childElement.CloneNode(false).OuterXml)));
							break;
                    }
                }
            }
			// Rules are sorted only after all of them are loaded, so their order in the file does
			// not decide their final order.
			this.Rules.Sort();

			// Built-in renderers are taken from the linked entity property; an unlinked view
			// property keeps only what was declared in XML.
			if (this.ProjectProperty != null)
				Renderers.SetBuiltIn(this.ProjectProperty);
        }

        private void LoadRule(XmlElement element, int index)
        {
			Rule rule = new Rule(this, index, element);
			this.Rules.Add(rule);
        }

        /// <summary>
        /// The renderer is added to the collection before it loads its own child nodes, so it is
        /// already owned when its children resolve.
        /// </summary>
        private void LoadRenderer(XmlElement element, int index)
        {
			Renderer renderer = new Renderer((ITypedObject)this, index, element);
			this.Renderers.Add(renderer);
			renderer.LoadChildNodes();
        }

        /// <summary>
        /// Builds a new element in the view's own XmlDocument with only the name attribute set. The
        /// index is the current number of view properties, so a view with three properties gives
        /// index 3, which also becomes the default SortOrder.
        /// </summary>
        internal static ViewProperty Create(View view, String name)
        {
			// The argument check comes before the view's element is dereferenced.
			if (view == null)
				throw new ArgumentNullException(License.Handler.GetValue<String>(1202, System.Reflection.Assembly.GetExecutingAssembly()));

			XmlElement element = view.Element.OwnerDocument.CreateElement(License.Handler.GetValue<String>(1439, System.Reflection.Assembly.GetExecutingAssembly()), License.Handler.GetValue<String>(1381, System.Reflection.Assembly.GetExecutingAssembly()), License.Handler.GetValue<String>(3245, System.Reflection.Assembly.GetExecutingAssembly()));
			XmlUtilities.SetAttribute(element, License.Handler.GetValue<String>(2802, System.Reflection.Assembly.GetExecutingAssembly()), name);
			ViewProperty viewProperty = new ViewProperty(view, view.Properties.Count, element);
			return viewProperty;
        }
        
		#endregion

        #region Dynamic defaults

        /// <summary>
        /// Maps a model property name to the same default logic the property getters use, so
        /// designers can show what an unset attribute would give. Every branch that does not throw
        /// assigns value and reaches return true.
        /// </summary>
        bool IDynamicDefaultValueProvider.TryGetDefaultValue(string propertyName, out Object value)
        {
            if (propertyName == License.Handler.GetValue<String>(2020, System.Reflection.Assembly.GetExecutingAssembly()))
            {
                value = GetDefaultContentType();
            }
            else if (propertyName == License.Handler.GetValue<String>(2202, System.Reflection.Assembly.GetExecutingAssembly()))
            {
                // inherits persistent
                value = true;
                if (_view != null && !_view.IsPersistent)
                    value = false;

                if (this.ProjectEntity != null && !this.ProjectEntity.IsPersistent)
                    value = false;

                if (this.ProjectProperty != null && !this.ProjectProperty.IsPersistent)
                    value = false;
            }
            else if (propertyName == License.Handler.GetValue<String>(2165, System.Reflection.Assembly.GetExecutingAssembly()))
            {
                value = GetDefaultIsModelNullable();
            }
            else if (propertyName == License.Handler.GetValue<String>(281, System.Reflection.Assembly.GetExecutingAssembly()))
            {
                value = GetIsReadOnlyDefaultValue();
            }
            else if (propertyName == License.Handler.GetValue<String>(781, System.Reflection.Assembly.GetExecutingAssembly()))
            {
                // Only the linked property's default is used here; the enumeration fallback in the
                // DefaultValue getter is not applied.
                if (this.ProjectProperty != null)
                    value = this.ProjectProperty.DefaultValue;
                else
                    value = null;
            }
            else if (propertyName == License.Handler.GetValue<String>(343, System.Reflection.Assembly.GetExecutingAssembly()))
            {
                if (this.ProjectProperty != null)
                    value = this.ProjectProperty.IsValueType;
                else
                    value = default(UnknownBoolean);
            }
            else if (propertyName == License.Handler.GetValue<String>(1176, System.Reflection.Assembly.GetExecutingAssembly()))
            {
                // The fallback chain is the linked property, then the project setting, then true
                // when there is neither.
                value = true;

                if (this.ProjectProperty != null)
                    value = this.ProjectProperty.MustAutoGenerateField;
                else if (this.Project != null)
                    value = this.Project.MustAutoGenerateFields;
            }
            else if (propertyName == License.Handler.GetValue<String>(162, System.Reflection.Assembly.GetExecutingAssembly()))
            {
                value = GetDefaultMaxLength();
            }
            else if (propertyName == License.Handler.GetValue<String>(999, System.Reflection.Assembly.GetExecutingAssembly()))
            {
                value = GetDefaultFormat();
            }
            else if (propertyName == License.Handler.GetValue<String>(2293, System.Reflection.Assembly.GetExecutingAssembly()))
            {
                // The default sort order is the construction index, which matches the SortOrder
                // getter.
                value = _innerIndex;
            }
            else if (propertyName == License.Handler.GetValue<String>(1574, System.Reflection.Assembly.GetExecutingAssembly()))
            {
                value = HasDefaultNullable();
            }
            else if (propertyName == License.Handler.GetValue<String>(1050, System.Reflection.Assembly.GetExecutingAssembly()))
            {
				// Mirrors the default computed in the IsSearchable getter.
				value = this.IsPersistent;
				if (this.ProjectProperty != null)
				{
					value = this.ProjectProperty.IsSearchable;
				}
				else
				{
					if (this.DbType == DbType.Byte || this.DbType == (DbType)License.Handler.GetValue<Int32>(475, System.Reflection.Assembly.GetExecutingAssembly()) || this.DbType == (DbType)License.Handler.GetValue<Int32>(2314, System.Reflection.Assembly.GetExecutingAssembly()))
						value = false;
					if (this.IsSet)
						value = false;
					else if (this.IsEntity)
						value = false;
				}
			}
            else if (propertyName == License.Handler.GetValue<String>(358, System.Reflection.Assembly.GetExecutingAssembly()))
            {
				// Unlinked properties ask Property for a default based on the UI type, entity and
				// set, which can trigger the type computation.
				if (this.ProjectProperty != null)
					value = this.ProjectProperty.IsSortable;
				else
					value = Property.GetDefaultIsSortable(this.UIType, this.Entity, this.ProjectSet);
            }
			else if (propertyName == License.Handler.GetValue<String>(1057, System.Reflection.Assembly.GetExecutingAssembly()))
			{
				if (this.ProjectProperty != null)
					value = this.ProjectProperty.IsGenerated;
				else
					value = false;
			}
			else
			{
				// property not overrideable
				throw new CodeFluentInternalException(License.Handler.GetValue<String>(1916, System.Reflection.Assembly.GetExecutingAssembly()) + propertyName + License.Handler.GetValue<String>(1594, System.Reflection.Assembly.GetExecutingAssembly()));
			}

			return true;
        }
        
		#endregion

		#region Type

        /// <summary>
        /// Returns the bare Name until a project and an entity are both available. After that,
        /// ShowFullNamesWithTypes takes precedence over ShowFullNames, and the full form reads
        /// ClrFullTypeName, DbType and UIType, joined by License.Handler strings.
        /// </summary>
        [Category("Document Object Model")]
        public String DisplayName
        {
            get
            {
				if (this.Project == null)
					return this.Name;

				if (this.Entity == null)
					return this.Name;

				// show property type details when requested by load options
				if ((this.Project.LoadOptions & ProjectLoadOptions.ShowFullNamesWithTypes) != 0)
				{
					return this.Entity.Name + License.Handler.GetValue<String>(635, System.Reflection.Assembly.GetExecutingAssembly()) + this.Name +
						License.Handler.GetValue<String>(2896, System.Reflection.Assembly.GetExecutingAssembly()) + this.ClrFullTypeName +
						License.Handler.GetValue<String>(2482, System.Reflection.Assembly.GetExecutingAssembly()) + this.DbType +
						License.Handler.GetValue<String>(863, System.Reflection.Assembly.GetExecutingAssembly()) + this.UIType + License.Handler.GetValue<String>(3114, System.Reflection.Assembly.GetExecutingAssembly());
				}
				else if ((this.Project.LoadOptions & ProjectLoadOptions.ShowFullNames) != 0)
				{
					return this.Entity.Name + License.Handler.GetValue<String>(635, System.Reflection.Assembly.GetExecutingAssembly()) + this.Name;
				}

				return this.Name;
            }
        }

        /// <summary>
        /// ModelId is the same as Name and Key, so renaming changes all three.
        /// </summary>
        public override string ModelId
        {
            get { return this.Name; }
        }

        public override NodeType NodeType
        {
            get { return NodeType.ViewProperty; }
        }

		/// <summary>
		/// There is no entity of its own; it is the entity of the owning view, or null when
		/// detached from a view.
		/// </summary>
		[Category("Model")]
		public Entity Entity
		{
			get
			{
				if (_view != null)
					return _view.Entity;

				return null;
			}
		}

		[Category("Model")]
		public View View
		{
			get
			{
				return _view;
			}
			// Only the owning model changes the view; nothing is recomputed, so values already
			// cached for the old view stay.
			internal set
			{
				_view = value;
			}
		}

		[DefaultValue(null)]
		[Description("Defines the property name.")]
		[DisplayName("Name")]
		[Category("Model")]
        [ModelLevel(ModelLevel.Basic)]
		public String Name
		{
			// Read lazily from the name attribute. When that yields no value, the element's local
			// name becomes the name and SyntaxType is set to Free; this is how free-syntax
			// elements, whose element name is the property name, are named. WriteStartElement
			// writes such elements back the same way.
			get
			{
				if (_name == null)
				{
					_name = XmlUtilities.GetAttribute(this.Element, License.Handler.GetValue<String>(2802, System.Reflection.Assembly.GetExecutingAssembly()), (String)null).Nullify(true);
                    if (_name == null)
                    {
                        _name = this.Element.LocalName;
						this.SyntaxType = Packaging.PackageSaveOption.Free;
                    }
					RecomputeUniqueIds();
				}
				return _name;
			}
			// Rejects empty names, invalid identifiers and a name already used by another property
			// of the same view. It then writes the attribute, recomputes unique ids and raises key
			// and property change notifications. Setting the current name returns early without
			// notifications.
			set
			{
				if (this.Name == value)
					return;

				if (String.IsNullOrEmpty(value))
					throw new ArgumentNullException(License.Handler.GetValue<String>(2802, System.Reflection.Assembly.GetExecutingAssembly()), Strings.GetString(License.Handler.GetValue<String>(1262, System.Reflection.Assembly.GetExecutingAssembly())));

				if (!ConvertUtilities.IsValidIdentifier(value))
					throw new ArgumentNullException(License.Handler.GetValue<String>(2802, System.Reflection.Assembly.GetExecutingAssembly()), MessageFormatter.Format(License.Handler.GetValue<String>(1918, System.Reflection.Assembly.GetExecutingAssembly()), value, this.NodeType));

				if (this.View != null)
				{
					ViewProperty prop = this.View.Properties[value];
					if (prop != null && prop != this)
						throw new ArgumentException(License.Handler.GetValue<String>(2802, System.Reflection.Assembly.GetExecutingAssembly()), MessageFormatter.Format(License.Handler.GetValue<String>(1105, System.Reflection.Assembly.GetExecutingAssembly()), value, this.NodeType));
				}

				// The old key is captured before overwriting _name, because OnKeyChanged needs it.
				String oldKey = _name;

				_name = value;
				XmlUtilities.SetAttribute(this.Element, License.Handler.GetValue<String>(2802, System.Reflection.Assembly.GetExecutingAssembly()), value);

				RecomputeUniqueIds();

				if (oldKey != value)
				{
					OnKeyChanged(oldKey);
					OnPropertyChanged(License.Handler.GetValue<String>(2255, System.Reflection.Assembly.GetExecutingAssembly()));
				}
			}
		}

        /// <summary>
        /// Falls back to the linked property's content type, or null when unlinked.
        /// </summary>
        private String GetDefaultContentType()
        {
			String defaultValue;
            if (this.ProjectProperty != null)
				defaultValue = this.ProjectProperty.ContentType;
			else
				defaultValue = null;
			return defaultValue;
        }
        
        [Category("UI")]
		[ModelValue(DynamicDefaultValue = true)]
        public String ContentType
        {
            get { return XmlUtilities.GetAttribute(this.Element, "contentType", GetDefaultContentType()); }
            set { XmlUtilities.SetAttribute(this.Element, "contentType", value); }
        }

        /// <summary>
        /// Unlinked view properties, such as those from computed expressions, default to read-only;
        /// linked ones follow the entity property.
        /// </summary>
        private Boolean GetIsReadOnlyDefaultValue()
        {
			Boolean defaultValue;
            if (this.ProjectProperty == null)
                defaultValue = true;
            else
            {
                if (this.ProjectProperty.IsReadOnly)
                    defaultValue = true;
                else
                    defaultValue = false;
            }
			return defaultValue;
        }

        [Category("UI")]
		[ModelValue(DynamicDefaultValue = true, NodeName = "generated")]
        public Boolean IsGenerated
        {
            // The attribute overrides the linked property's value; unlinked properties default to
            // false.
            get
            {
				Boolean defaultValue = false;
				if (this.ProjectProperty != null)
					defaultValue = this.ProjectProperty.IsGenerated;
				return XmlUtilities.GetAttribute<Boolean>(this.Element, License.Handler.GetValue<String>(3202, System.Reflection.Assembly.GetExecutingAssembly()), defaultValue);
            }
            set { XmlUtilities.SetAttribute(this.Element, "generated", value.ToString().ToLowerInvariant()); }
        }

		/// <summary>
		/// Unlinked properties default to default(UnknownBoolean), which TryGetDefaultValue returns
		/// as well.
		/// </summary>
		[ModelValue(DynamicDefaultValue = true, NodeName = "valueType")]
        [Category("Model")]
        public UnknownBoolean IsValueType
        {
            get
            {
				UnknownBoolean defaultValue = default(UnknownBoolean);
				if (this.ProjectProperty != null)
					defaultValue = this.ProjectProperty.IsValueType;
				return XmlUtilities.GetAttribute<UnknownBoolean>(this.Element, License.Handler.GetValue<String>(246, System.Reflection.Assembly.GetExecutingAssembly()), defaultValue);
            }
            set { XmlUtilities.SetAttribute(this.Element, License.Handler.GetValue<String>(246, System.Reflection.Assembly.GetExecutingAssembly()), value.ToString().ToLowerInvariant()); }
        }
        
		[DisplayName("Is Read Only")]
		[ModelValue(DynamicDefaultValue = true, NodeName = "readOnly")]
        [ModelLevel(ModelLevel.Basic)]
		[Description("Determines if this property is visually read only.")]
        [Category("Model")]
        public Boolean IsReadOnly
        {
            // The attribute is parsed with the current culture and falls back to
            // GetIsReadOnlyDefaultValue.
            get { return XmlUtilities.GetAttribute<Boolean>(this.Element, "readOnly", GetIsReadOnlyDefaultValue(), CultureInfo.CurrentCulture); }
            set { XmlUtilities.SetAttribute(this.Element, "readOnly", value.ToString().ToLowerInvariant()); }
        }

        [ModelLevel(ModelLevel.Extended)]
		[ModelValue(true, NodeName = "inheritable")]
		[DisplayName("Is Inheritable")]
		[Description("Determines if this property can be used in derived views.")]
        [Category("Model")]
		public Boolean IsInheritable
		{
			// Checked by Inherit on the source property; false stops another view property from
			// copying this one.
			get { return XmlUtilities.GetAttribute<Boolean>(this.Element, "inheritable", true); }
			set { XmlUtilities.SetAttribute(this.Element, "inheritable", value.ToString().ToLowerInvariant()); }
		}

        [ModelLevel(ModelLevel.Extended)]
        [Category("Model")]
		[DisplayName("Inherits")]
		[ModelValue(true)]
		[Description("Determines if this property inherits from base views.")]
		public Boolean Inherits
		{
			// Checked by Inherit on the receiving property; false makes it ignore its source.
			get { return XmlUtilities.GetAttribute(this.Element, "inherits", true); }
			set { XmlUtilities.SetAttribute(this.Element, "inherits", value.ToString().ToLowerInvariant()); }
		}

		/// <summary>
		/// Merges the source element's attributes into this element, with none excluded, and copies
		/// the source's messages into this node. It does nothing when the source is this node, when
		/// the source is not inheritable, or when this node does not inherit.
		/// </summary>
		internal void Inherit(ViewProperty viewProperty)
		{
			if (viewProperty == null)
				throw new ArgumentNullException(License.Handler.GetValue<String>(236, System.Reflection.Assembly.GetExecutingAssembly()));

			if (viewProperty == this)
				return;

			if (!viewProperty.IsInheritable)
				return;

			if (this.Inherits)
			{
				XmlUtilities.MergeAttributes(viewProperty.Element, this.Element, new String[0]);
				viewProperty.Messages.Copy(this, this.Messages, true);
			}
		}

		/// <summary>
		/// Produces a copy in another view. CloneNode(false) copies the attributes but no child
		/// elements, so rules and renderers are not duplicated; the clone is appended to the target
		/// view's element and then inherits attributes and messages from this property.
		/// </summary>
		public ViewProperty CopyTo(View view, int index)
		{
			if (view == null)
				throw new ArgumentNullException(License.Handler.GetValue<String>(1202, System.Reflection.Assembly.GetExecutingAssembly()));

			XmlElement newElement = (XmlElement)this.Element.CloneNode(false);
			view.Element.AppendChild(newElement);

			ViewProperty viewCopy = new ViewProperty(view, index, newElement);
			viewCopy.Inherit(this);
			return viewCopy;
		}

		[ModelLevel(ModelLevel.Basic)]
		[DisplayName("Is Sortable")]
		[Description("Determines if this property is sortable.")]
		[ModelValue(DynamicDefaultValue = true, NodeName = "sortable")]
		[Category("Model")]
		public Boolean IsSortable
		{
			// The attribute overrides a default from the linked property or, for unlinked
			// properties, from Property.GetDefaultIsSortable.
			get
			{
				Boolean defaultValue;
				if (this.ProjectProperty != null)
					defaultValue = this.ProjectProperty.IsSortable;
				else
					defaultValue = Property.GetDefaultIsSortable(this.UIType, this.Entity, this.ProjectSet);
				return XmlUtilities.GetAttribute(this.Element, License.Handler.GetValue<String>(1830, System.Reflection.Assembly.GetExecutingAssembly()), defaultValue);
			}
			set { XmlUtilities.SetAttribute(this.Element, "sortable", value.ToString().ToLowerInvariant()); }
		}

		/// <summary>
		/// The linked property's IsNullable, or false when unlinked.
		/// </summary>
		private Boolean HasDefaultNullable()
		{
			Boolean defaultValue;
			if (this.ProjectProperty != null)
            {
                if (this.ProjectProperty.IsNullable)
                    defaultValue = true;
                else
                    defaultValue = false;
            }
			else
				defaultValue = false;
			return defaultValue;
		}
		
		[ModelLevel(ModelLevel.Basic)]
		[Category("Model")]
		[ModelValue(DynamicDefaultValue = true, NodeName = "nullable")]
        [Description("Determines if this property data can be null in general (model layer, persistence layer).")]
		[DisplayName("Is Nullable")]
		public Boolean IsNullable
		{
			// Parsed with the current culture and falls back to HasDefaultNullable.
			get { return XmlUtilities.GetAttribute<Boolean>(this.Element, "nullable", HasDefaultNullable(), CultureInfo.CurrentCulture); }
			set { XmlUtilities.SetAttribute(this.Element, "nullable", value.ToString().ToLowerInvariant()); }
		}

		/// <summary>
		/// The linked property's IsModelNullable, or false when unlinked.
		/// </summary>
		private Boolean GetDefaultIsModelNullable()
        {
			Boolean defaultValue;
            if (this.ProjectProperty != null)
            {
                if (this.ProjectProperty.IsModelNullable)
                    defaultValue = true;
                else
                    defaultValue = false;
            }
			else
				defaultValue = false;
			return defaultValue;
        }
        
        [Description("Determines if this property data can be null in the model layer.")]
        [ModelLevel(ModelLevel.Basic)]
		[Category("Model")]
		[DisplayName("Is Model Nullable")]
		public Boolean IsModelNullable
		{
			// _isModelNullable is a tri-state cache: -1 means not read yet, 0 false, 1 true.
			// ClrFullTypeName also fills it, using the nullability reported by the type
			// computation, so the first value seen can depend on which member was read first.
			get
			{
				if (_isModelNullable < 0)
					_isModelNullable = XmlUtilities.GetAttribute<Boolean>(this.Element, License.Handler.GetValue<String>(2656, System.Reflection.Assembly.GetExecutingAssembly()), GetDefaultIsModelNullable(), CultureInfo.CurrentCulture) ? 1 : 0;
				return _isModelNullable == 1;
			}
			// The setter writes the attribute and the cache together so they cannot disagree.
			set
			{
				XmlUtilities.SetAttribute(this.Element, License.Handler.GetValue<String>(2656, System.Reflection.Assembly.GetExecutingAssembly()), value.ToString().ToLowerInvariant());
				_isModelNullable = value ? 1 : 0;
			}
		}

		[Description("Defines this property sort order in the declaring collection.")]
		[ModelValue(DynamicDefaultValue = true)]
		[Category("Model")]
		public Int32 SortOrder
		{
			// Defaults to the construction index, so unordered properties keep file order when
			// compared with CompareTo.
			get { return XmlUtilities.GetAttribute(this.Element, "sortOrder", _innerIndex, CultureInfo.CurrentCulture); }
			set { XmlUtilities.SetAttribute(this.Element, "sortOrder", value.ToString()); }
		}

		[DefaultValue(null)]
		[ModelLevel(ModelLevel.Basic)]
		[Category("Model")]
		[Description("This expression will define this view property from the related entity properties.")]
		[DisplayName("Expression")]
		public String Expression
        {
            // Returns the expression cached by AttachedProperty, which can carry the display
            // suffix, not the raw attribute. The setter writes both.
            get { return _expression; }
            set 
			{ 
				XmlUtilities.SetAttribute(this.Element, "expression", value);
				_expression = value;
			}
        }

		[DisplayName("Persistence Expression")]
		[Category("Persistence")]
		[ModelLevel(ModelLevel.Extended)]
		[ModelValue(null)]
		[Description("This expression will define this persistent view property (view columns) from the related entity properties (table columns).")]
		public String PersistenceExpression
		{
			// Stored and returned as-is; no default is derived.
			get { return XmlUtilities.GetAttribute<String>(this.Element, "persistenceExpression", (String)null); }
			set { XmlUtilities.SetAttribute(this.Element, "persistenceExpression", value); }
		}

		/// <summary>
		/// The linked property's format, or null when unlinked.
		/// </summary>
		private String GetDefaultFormat()
        {
			String defaultValue = null;
            if (this.ProjectProperty != null)
                defaultValue = this.ProjectProperty.Format;
			return defaultValue;
        }
        
        [Category("UI")]
		[ModelValue(DynamicDefaultValue = true)]
        public String Format
        {
            get { return XmlUtilities.GetAttribute(this.Element, "format", GetDefaultFormat()); }
            set { XmlUtilities.SetAttribute(this.Element, "format", value); }
        }

		[Category("UI")]
		[Description("Defines the view that will be used to display this property.")]
		[ModelLevel(ModelLevel.Extended)]
		[DisplayName("Type View")]
		[DefaultValue(null)]
        public View TypeView
		{
			// Looks for a view name in two attributes, in order. With no name, it returns the
			// linked property's TypeView or null. With a name, it searches the views of the entity
			// or set item entity matched by ClrFullTypeName, and falls back to that entity's
			// DefaultView when the name is not found there.
			get
			{
				String viewName = XmlUtilities.GetAttribute(this.Element, License.Handler.GetValue<String>(3089, System.Reflection.Assembly.GetExecutingAssembly()), (String)null).Nullify(true);
                if (viewName == null)
                    viewName = XmlUtilities.GetAttribute(this.Element, License.Handler.GetValue<String>(3200, System.Reflection.Assembly.GetExecutingAssembly()), (String)null).Nullify(true);

                if (viewName == null)
                {
					if (this.ProjectProperty != null && this.ProjectProperty.TypeView != null)
					{
						return this.ProjectProperty.TypeView;
					}
					else
					{
						return null;
					}
                }
				else
				{
					if (this.ProjectEntity != null)
					{
						View typeView = this.ProjectEntity.Views[viewName];
						if (typeView == null)
							return this.ProjectEntity.DefaultView;

						return typeView;
					}
					else
					{
						// Reached only when the type is not an entity; a set type resolves the
						// view on its item entity instead.
						if (this.ProjectSet != null)
						{
							View typeView = this.ProjectSet.ItemEntity.Views[viewName];
							if (typeView == null)
								return this.ProjectSet.ItemEntity.DefaultView;

							return typeView;
						}
					}
				}

				return null;
			}
			// The setter writes only the first of the two attributes the getter reads, storing the
			// view's name.
			set 
			{
				if (value == null)
                    XmlUtilities.SetAttribute(this.Element, License.Handler.GetValue<String>(3089, System.Reflection.Assembly.GetExecutingAssembly()), (String)null);
				else
                    XmlUtilities.SetAttribute(this.Element, License.Handler.GetValue<String>(3089, System.Reflection.Assembly.GetExecutingAssembly()), value.Name);
		    }
        }

        [Category("Model")]
        public DbType DbType
        {
            // Set in the constructor and overwritten by ComputeTypeCache when ClrFullTypeName is
            // first computed, so its value can change after that read.
            get { return this._dbType; }
        }

        [Category("UI")]
        public Boolean IsEntityDisplay
        {
            get
            {
                if (this.ProjectProperty == null)
                    return false;

                return this.ProjectProperty.IsEntityDisplay;
            }
        }


		/// <summary>
		/// A linked property gives a one-element path. Otherwise the expression is parsed against
		/// the view's entity, and null is returned when parsing fails.
		/// </summary>
		[Category("Model")]
		public Property[] BindingPath
		{
			get
			{
                if (this.ProjectProperty != null)
                {
                    return new Property[] { this.ProjectProperty };
                }
                else
                {
                    Property[] bindingPath;
                    if (View.Entity.ParseBindingPath(this.Expression, BindingPathOptions.None, out bindingPath))
                        return bindingPath;
                    else
                        return null;
                }
			}
		}
		
		#endregion

		#region ProjectProperty

        /// <summary>
        /// Returns null for a null name or a missing entity. Otherwise it searches the entity and
        /// then each ascendant in the order Ascendants yields them, and the first match wins. For
        /// example, a name missing on a derived entity but present on its base resolves to the
        /// base's property.
        /// </summary>
        private Property GetProperty(String name)
        {
            if (name == null)
                return null;

			Entity entity = this.Entity;
			if (entity == null)
				return null;

            Property property = entity.Properties[name];
            // property found
            if (property != null)
                return property;
			
            // otherwise, search in ascendant entities
            foreach (Entity item in entity.Ascendants)
            {
                property = item.Properties[name];
                // property found
                if (property != null)
                    return property;
            }
            // no Property found
            return null;
        }

		/// <summary>
		/// Resolved lazily from the current expression; a null result is not cached, so the lookup
		/// repeats on each read while the property stays unresolved.
		/// </summary>
		[Category("Model")]
		public Property ProjectProperty
		{
			get
			{
				if (this._entityProperty == null)
					this._entityProperty = GetProperty(this._expression);
				return this._entityProperty;
			}
		}

		/// <summary>
		/// _projectUserType is filled only by the type computation, so this returns the linked
		/// property's user type until ClrFullTypeName has been read.
		/// </summary>
		[Category("Model")]
		public UserType UserType
		{
			get
			{
                if (this._projectUserType != null)
                    return this._projectUserType;

				if (this.ProjectProperty != null)
					return this.ProjectProperty.UserType;

				return null;
			}
        }
		
		#endregion

		#region IComparable Members

		/// <summary>
		/// The untyped comparison rejects null with ArgumentNullException and any other type with
		/// ArgumentException before delegating to the typed one.
		/// </summary>
		Int32 IComparable.CompareTo(Object obj)
		{
			if (Object.ReferenceEquals(obj, null))
				throw new ArgumentNullException(License.Handler.GetValue<String>(439, System.Reflection.Assembly.GetExecutingAssembly()));

			ViewProperty sourceItem = obj as ViewProperty;
			if (Object.ReferenceEquals(sourceItem, null))
				throw new ArgumentException(null, License.Handler.GetValue<String>(439, System.Reflection.Assembly.GetExecutingAssembly()));

			return this.CompareTo(sourceItem);
		}

		/// <summary>
		/// Orders by SortOrder only; two properties with equal sort orders compare as 0 whatever
		/// their names.
		/// </summary>
		public Int32 CompareTo(ViewProperty p)
		{
			if (p == null)
				throw new ArgumentNullException(License.Handler.GetValue<String>(2140, System.Reflection.Assembly.GetExecutingAssembly()));

			return this.SortOrder.CompareTo(p.SortOrder);
		}
		
		#endregion

		#region IUniqueNamedObject Members

		/// <summary>
		/// Joins the entity's type name, the view name and this name with a License.Handler string.
		/// It needs both Entity and View.
		/// </summary>
		[Category("Model")]
		public String UniqueName
		{
			get { return Entity.ClrFullTypeName + License.Handler.GetValue<String>(638, System.Reflection.Assembly.GetExecutingAssembly()) + View.Name + License.Handler.GetValue<String>(638, System.Reflection.Assembly.GetExecutingAssembly()) + this.Name; }
		}

		#endregion

		#region IClrAssemblyName Members

        [Category("Model")]
		public String ClrAssemblyName
		{
			// The linked property's assembly name takes precedence; otherwise Property resolves
			// one from the type name and the element's assembly attribute.
			get
			{
                if (this.ProjectProperty != null)
                    return this.ProjectProperty.ClrAssemblyName;

                return Property.ResolveAssemblyName(this.ClrFullTypeName, XmlUtilities.GetAttribute(this.Element, License.Handler.GetValue<String>(3110, System.Reflection.Assembly.GetExecutingAssembly()), (String)null));
			}
			set 
			{
				XmlUtilities.SetAttribute(this.Element, "assemblyName", value);
			}
		}
		
		#endregion

		#region IClrFullTypeNamedObject Members

		[Category("Model")]
		[DisplayName("Type Name")]
        [ModelLevel(ModelLevel.Extended)]
		[DefaultValue(null)]
		[Description("Defines this property Clr full type name.")]
        public String ClrFullTypeName
		{
			// Computed once and cached in _fullTypeName. Each step that calls ComputeTypeCache
			// also overwrites _dbType, _uiType, _projectUserType and the nullability result, and
			// step 5 then fills the model-nullability cache.
			get
			{
				// 1. Retrieve from explicit attribute
				if (_fullTypeName == null)
				{
                    // Starts with a value of false. If no ComputeTypeCache call replaces it, as in
                    // steps 2 and 3 without an entity or with no project, step 5 uses false rather
                    // than GetDefaultIsModelNullable.
                    Boolean? isNullable = false;

                    _fullTypeName = XmlUtilities.GetAttribute(this.Element, License.Handler.GetValue<String>(870, System.Reflection.Assembly.GetExecutingAssembly()), (String)null);
                    // The explicit attribute is resolved only when a view is attached;
                    // ComputeTypeCache can rewrite the name through the ref parameter.
                    if (_fullTypeName != null && _view != null)
                    {
                        Property.ComputeTypeCache(this.Project, _view.Entity, false, ref _fullTypeName, out _dbType, out _uiType, out _projectUserType, out isNullable);

						// notify possible project UserType of its use (for future Modelling validation)
						if (_projectUserType != null)
							_projectUserType.TypedObjects.Add(this);
                    }
					
					// 2. Retrieve from linked project property
					if (_fullTypeName == null)
					{
                        Property[] bindingPath;
                        if (this.ProjectProperty != null)
                        {
                            _fullTypeName = this.ProjectProperty.ClrFullTypeName;

                            // compute from entity instead of mapping
                            if (_view != null && _view.Entity != null)
                            {
                                Property.ComputeTypeCache(this.Project, _view.Entity, false, ref _fullTypeName, out _dbType, out _uiType, out _projectUserType, out isNullable);
                            }
                            else if (this.ProjectProperty.Entity != null)
                            {
                                Property.ComputeTypeCache(this.Project, this.ProjectProperty.Entity, false, ref _fullTypeName, out _dbType, out _uiType, out _projectUserType, out isNullable);
                            }

                            // The linked property's UI type replaces the one ComputeTypeCache
                            // produced from the type name.
                            _uiType = this.ProjectProperty.UIType;

							// notify possible project UserType of its use (for future Modelling validation)
							if (_projectUserType != null)
								_projectUserType.TypedObjects.Add(this);
                        }
						// 3. Retrieve from last path relative to entity
                        else if (this.Entity != null && this.Entity.ParseBindingPath(this.Expression, BindingPathOptions.None, out bindingPath) && bindingPath.Length > 0)
						{
							// Uses the type of the final property in the path; for a path of three
							// properties, the third property's type.
							_fullTypeName = bindingPath[bindingPath.Length - 1].ClrFullTypeName;
						}
                    }

					// 4. Use project default
					if (_fullTypeName == null && this.Project != null)
                    {
                        // The project's default type name is the last resort and is passed through
                        // ComputeTypeCache like the other steps.
                        _fullTypeName = this.Project.DefaultPropertyTypeName;
                        if (_view != null && _view.Entity != null)
                        {
                            Property.ComputeTypeCache(this.Project, _view.Entity, false, ref _fullTypeName, out _dbType, out _uiType, out _projectUserType, out isNullable);
                        }
	                    if (_projectUserType != null)
		                    _projectUserType.TypedObjects.Add(this);
					}
					
                    // 5. compute model nullability
                    _isModelNullable = XmlUtilities.GetAttribute<Boolean>(this.Element, License.Handler.GetValue<String>(2656, System.Reflection.Assembly.GetExecutingAssembly()), isNullable.HasValue ? isNullable.Value : this.GetDefaultIsModelNullable()) ? 1 : 0;
				}

				return _fullTypeName;
			}
			// Clearing _fullTypeName makes the next read run the whole computation again,
			// including the DbType, UIType and nullability side effects.
			set 
			{
				XmlUtilities.SetAttribute(this.Element, "typeName", value);
                _fullTypeName = null;
			}
		}

		[Editor(typeof(GalreTo.Model.Design.TypeNameEditor), typeof(DrawingDesign.UITypeEditor))]
		[Category("Model")]
		public String TypeName
		{
			get { return this.ClrFullTypeName; }
			// Compares against the computed type name, so writing the value already in effect
			// leaves the element and cache untouched.
			set
			{
				if (this.ClrFullTypeName != value)
				{
					XmlUtilities.SetAttribute(this.Element, License.Handler.GetValue<String>(870, System.Reflection.Assembly.GetExecutingAssembly()), value);
					_fullTypeName = null;
				}
			}
		}
		
		#endregion

		#region Length

		/// <summary>
		/// Unlinked properties default to Int32.MaxValue, meaning no limit is taken from a linked
		/// property.
		/// </summary>
		private Int32 GetDefaultMaxLength()
		{
			Int32 defaultValue = Int32.MaxValue;
			if (this.ProjectProperty != null)
				defaultValue = this.ProjectProperty.MaxLength;
			return defaultValue;
		}
        
		[Description("Defines this property maximum length. Mostly used for storage or persistence operations.")]
        [ModelLevel(ModelLevel.Extended)]
		[DisplayName("Maximum Length")]
        [Category("Model")]
		[ModelValue(DynamicDefaultValue = true)]
		public Int32 MaxLength
        {
            get { return XmlUtilities.GetAttribute(this.Element, "maxLength", GetDefaultMaxLength(), CultureInfo.CurrentCulture); }
			set { XmlUtilities.SetAttribute(this.Element, "maxLength", value.ToString()); }
		}
		
		#endregion

		#region Auto generate field

        [ModelLevel(ModelLevel.Extended)]
		[Category("UI")]
        [Description("Determines if this property generates UI fields automatically.")]
		[DisplayName("Auto Generate Field")]
		[ModelValue(DynamicDefaultValue = true, NodeName = "autoGenerateField")]
		[DefaultValue(true)]
		public Boolean MustAutoGenerateField
		{
            // The attribute overrides a chain of linked property, then project setting, then true.
            get 
			{
				Boolean defaultValue;
				if (this.ProjectProperty != null)
					defaultValue = this.ProjectProperty.MustAutoGenerateField;
				else if (this.Project != null)
					defaultValue = this.Project.MustAutoGenerateFields;
				else
					defaultValue = true;
				return XmlUtilities.GetAttribute<Boolean>(this.Element, License.Handler.GetValue<String>(1510, System.Reflection.Assembly.GetExecutingAssembly()), defaultValue);
			}
            set { XmlUtilities.SetAttribute(this.Element, "autoGenerateField", value.ToString().ToLowerInvariant()); }
        }

		#endregion

		#region Bind options

		[DisplayName("Bind Options")]
		[ModelValue(ViewPropertyBindOptions.AutoJoins)]
        [Category("Model")]
        [Description("Defines this property bind options.")]
        [ModelLevel(ModelLevel.Extended)]
		public ViewPropertyBindOptions BindOptions
        {
            // Defaults to AutoJoins when the attribute is absent; the setter stores the enum name
            // text.
            get { return XmlUtilities.GetAttribute<ViewPropertyBindOptions>(this.Element, "bindOptions", ViewPropertyBindOptions.AutoJoins); }
	        set { XmlUtilities.SetAttribute(this.Element, "bindOptions", ((Enum)value).ToString()); }
        }

		#endregion

		#region Default value

		[DisplayName("Default Value")]
		[ModelValue(DynamicDefaultValue = true)]
        [ModelLevel(ModelLevel.Extended)]
        [Description("Defines the default value.")]
        [Category("Model")]
		public String DefaultValue
        {
            // The attribute overrides the linked property's default, and the result is cached. If
            // the value is still null for a non-nullable enumeration, the enumeration's default
            // value name is used; a null cache means the lookup repeats on each read.
            get
            {
				if (this._defaultValue == null)
				{
					String defaultValue;
					if (this.ProjectProperty != null)
						defaultValue = this.ProjectProperty.DefaultValue;
					else
						defaultValue = null;
					this._defaultValue = XmlUtilities.GetAttribute(this.Element, License.Handler.GetValue<String>(2408, System.Reflection.Assembly.GetExecutingAssembly()), defaultValue);
				}

				if (this._defaultValue == null && !this.IsModelNullable && this.IsEnumeration)
				{
					this._defaultValue = this.ProjectEnumeration.DefaultEnumerationValue?.Name;
				}

                return _defaultValue;
            }
            // Clearing _typedDefaultValue makes TypedDefaultValue convert the new text on its next
            // read.
            set
            {
				XmlUtilities.SetAttribute(this.Element, "defaultValue", value);
				_defaultValue = value;
				_typedDefaultValue = null;
            }
        }

		[Description("Defines the default value, possibly transformed to the target type.")]
		[DisplayName("Typed Default Value")]
		[Category("Model")]
		[ModelLevel(ModelLevel.Extended)]
		public Object TypedDefaultValue
		{
			// Returns null for a nullable property without a default and for entity or set
			// properties. Enumerations are converted on every read and not cached. For other
			// types, the CLR type is resolved from ClrFullTypeName, retried with the assembly name
			// appended, and the text is converted with the project culture. The result is cached
			// only when a type was found.
			get
			{
				if (this._typedDefaultValue == null)
				{
					if (this.DefaultValue == null && this.IsModelNullable)
						return null;

					if (this.IsEntity || this.IsSet)
						return null;
                    
					if (this.IsEnumeration)
					{
						return ProjectEnumeration.GetTypedValue(this.DefaultValue);
					}

					Type type = ConvertUtilities.GetType(ClrFullTypeName);

					if (type == null)
					{
						if (!String.IsNullOrEmpty(ClrAssemblyName))
							type = ConvertUtilities.GetType(ClrFullTypeName + License.Handler.GetValue<String>(1048, System.Reflection.Assembly.GetExecutingAssembly()) + ClrAssemblyName);
					}

					if (type != null)
						this._typedDefaultValue = ConvertUtilities.ChangeType(this.DefaultValue, type, this.Project != null ? this.Project.Culture : null);
				}
				return this._typedDefaultValue;
			}
		}

		#endregion

		#region IsAutoLightWeight

		[DisplayName("Is Auto Lightweight")]
		[Category("Model")]
		[Description("Determines if this property will be used in an inferred automatic lightweight entity.")]
        [ModelLevel(ModelLevel.Extended)]
		[ModelValue(true, NodeName = "autoLightweight")]
		public Boolean IsAutoLightWeight
		{
			// Reads one attribute and, when it is absent, a second one; each defaults to true. The
			// setter writes the autoLightweight attribute.
			get 
			{
				if (this.Element.Attributes[License.Handler.GetValue<String>(184, System.Reflection.Assembly.GetExecutingAssembly())] == null)
					return XmlUtilities.GetAttribute<Boolean>(this.Element, License.Handler.GetValue<String>(2410, System.Reflection.Assembly.GetExecutingAssembly()), true);

				return XmlUtilities.GetAttribute<Boolean>(this.Element, License.Handler.GetValue<String>(184, System.Reflection.Assembly.GetExecutingAssembly()), true);
			}
			set 
			{ 
				XmlUtilities.SetAttribute(this.Element, "autoLightweight", value.ToString().ToLowerInvariant()); 
			}
		}

		#endregion

		#region IsEntity & IsEnumeration & IsSet

		/// <summary>
		/// IsEntity, IsSet and IsKey are all false for unlinked view properties.
		/// </summary>
		[Category("Model")]
		public Boolean IsEntity
        {
            get { return this.ProjectProperty != null && this.ProjectProperty.IsEntity; }
        }
        
		[Category("Model")]
		public Boolean IsSet
        {
            get { return this.ProjectProperty != null && this.ProjectProperty.IsSet; }
        }

		[Category("Model")]
		public Boolean IsKey
        {
            get { return this.ProjectProperty != null && this.ProjectProperty.IsKey; }
        }

		/// <summary>
		/// True when ClrFullTypeName matches a project enumeration.
		/// </summary>
		[Category("Model")]
		public Boolean IsEnumeration
		{
			get { return this.ProjectEnumeration != null; }
		}

		#endregion

		#region ProjectEnumeration & ProjectEntity & ProjectSet

		/// <summary>
		/// These three lookups use ClrFullTypeName as the key. A null result is retried on each
		/// read, while a found object stays cached even if the type name is changed later.
		/// </summary>
		[Category("Model")]
		public Enumeration ProjectEnumeration
		{
			get
			{
				if (this._projectEnumeration == null && this.Project != null)
					this._projectEnumeration = this.Project.Enumerations[this.ClrFullTypeName];
				return this._projectEnumeration;
			}
		}

		[Category("Model")]
		public Entity ProjectEntity
		{
			get
			{
				if (this._projectEntity == null && this.Project != null)
					this._projectEntity = this.Project.Entities[this.ClrFullTypeName];
				return this._projectEntity;
			}
		}

		[Category("Model")]
		public Set ProjectSet
		{
			get
			{
				if (this._projectSet == null && this.Project != null)
					this._projectSet = this.Project.Sets[this.ClrFullTypeName];
				return this._projectSet;
			}
		}
		
		#endregion
        
		#region IsChoice

		[Category("Model")]
		public Code.Method ChoiceMethod
        {
            get
            {
                if (this.ProjectProperty != null)
                    return this.ProjectProperty.ChoiceMethod;
                return null;
            }
        }

		#endregion

		#region UIEnabled

		[Category("UI")]
		public override Boolean UIEnabled
		{
			// An explicit UI-enabled attribute wins; otherwise the linked property decides, and
			// unlinked properties fall back to the element-based check.
			get
			{
				if (Node.HasUIEnabledAttribute(this.Element))
					return IsUIEnabled(this.Element);

				if (this.ProjectProperty != null)
					return this.ProjectProperty.UIEnabled;

				return IsUIEnabled(this.Element);
			}
		}

		#endregion

		#region UIType

		[Category("UI")]
		public UIType UIType
		{
			get
			{
				// default(UIType) means not computed, so an explicitly assigned default value is
				// recomputed on the next read.
				if (this._uiType == default(UIType))
				{
					if (this.ProjectProperty != null)
						this._uiType = this.ProjectProperty.UIType;
					else if (_view != null)
					{
						// compute from typename
						if (this._view.Entity != null)
						{
							// Reading ClrFullTypeName can itself set _uiType; ComputeTypeCache
							// below then overwrites it, and its other outputs are discarded.
							String fullTypeName = ClrFullTypeName;
							DbType tempDbType;
							UserType tempUserType;
							Boolean? tempIsNullable;
							Property.ComputeTypeCache(this.Project, _view.Entity, false, ref fullTypeName, out tempDbType, out _uiType, out tempUserType, out tempIsNullable);
						}
					}
				}
				return this._uiType;
			}
			set
			{
				this._uiType = value;
			}
		}
		
		#endregion

		#region Fields

        /// <summary>
        /// Fields stays null until this runs. The field attribute text is used as a composite
        /// format with {0} as Name, {1} as the construction index and {2} as SortOrder; for example
        /// "{0}_{1}" on property City at index 2 gives "City_2". When the attribute is absent, null
        /// is passed to the field loader.
        /// </summary>
        internal void LoadFields()
        {
			String fieldText = XmlUtilities.GetAttribute(this.Element, License.Handler.GetValue<String>(912, System.Reflection.Assembly.GetExecutingAssembly()), (String)null).Nullify(true);

			if (fieldText != null)
				fieldText = String.Format(CultureInfo.CurrentCulture, fieldText, this.Name, _innerIndex, this.SortOrder);

			this.Fields = GalreTo.Model.UI.Field.LoadFieldsFromUIOrderPaths(this, fieldText);
		}

		[Category("Model")]
		public GalreTo.Model.UI.FieldCollection Fields
		{
			get { return _fields; }
			private set { _fields = value; }
		}
		
		#endregion
        
		#region Rules
		
		[Category("Model")]
        public RuleCollection Rules
        {
          get { return _rules; }
          private set { _rules = value; }
        }

		#endregion

		#region Renderers
		
		[Category("UI")]
		public RendererCollection Renderers
		{
			get { return _renderers; }
			private set { _renderers = value; }
		}

		#endregion

		#region IsSearchable

		[Description("Determines if this property is used for dynamic search operations.")]
		[DisplayName("Is Searchable")]
		[ModelValue(DynamicDefaultValue = true, NodeName = "searchable")]
		[ModelLevel(ModelLevel.Basic)]
        [Category("Model")]
		public Boolean IsSearchable
		{
			// The default starts from IsPersistent; a linked property replaces it with its own
			// IsSearchable. Unlinked properties are not searchable when their DbType is Byte or
			// one of two License.Handler values, or when they are set or entity typed. The
			// attribute overrides all of this.
			get
			{
				Boolean defaultValue = this.IsPersistent;
				if (this.ProjectProperty != null)
				{
					defaultValue = this.ProjectProperty.IsSearchable;
				}
				else
				{
					if (this.DbType == DbType.Byte || this.DbType == (DbType)License.Handler.GetValue<Int32>(475, System.Reflection.Assembly.GetExecutingAssembly()) || this.DbType == (DbType)License.Handler.GetValue<Int32>(2314, System.Reflection.Assembly.GetExecutingAssembly()))
						defaultValue = false;
					if (this.IsSet)
						defaultValue = false;
					else if (this.IsEntity)
						defaultValue = false;
				}
				return XmlUtilities.GetAttribute<Boolean>(this.Element, License.Handler.GetValue<String>(455, System.Reflection.Assembly.GetExecutingAssembly()), defaultValue);
			}
			set { XmlUtilities.SetAttribute(this.Element, "searchable", value.ToString().ToLowerInvariant()); }
		}
		
		#endregion

		#region IsPersistent

		[Description("Determines if this property will be used in an inferred persistent view.")]
		[ModelValue(DynamicDefaultValue = true, NodeName = "persistent")]
        [ModelLevel(ModelLevel.Extended)]
		[Category("Persistence")]
		[DisplayName("Is Persistent")]
		public Boolean IsPersistent
        {
            // A detached node reports false regardless of the attribute. Otherwise the default
            // comes from the view and is cleared by a non-persistent entity type or linked
            // property, and the attribute overrides it. For example, a persistent view whose type
            // entity is not persistent defaults to false, but persistent="true" still returns
            // true.
            get 
			{
				if (IsDetached)
					return false;
				Boolean isPersistent = _view != null ? _view.IsPersistent : false;
				if (this.ProjectEntity != null && !this.ProjectEntity.IsPersistent)
					isPersistent = false;
				if (this.ProjectProperty != null && !this.ProjectProperty.IsPersistent)
					isPersistent = false;
				return XmlUtilities.GetAttribute<Boolean>(this.Element, License.Handler.GetValue<String>(752, System.Reflection.Assembly.GetExecutingAssembly()), isPersistent);
			}
            set { XmlUtilities.SetAttribute(this.Element, "persistent", value.ToString().ToLowerInvariant()); }
        }

		/// <summary>
		/// Created lazily with no owner; nothing in this class adds columns to it.
		/// </summary>
		[Category("Persistence")]
		public Persistence.ColumnCollection Columns
		{
			get
			{
				if (_columns == null)
				{
					_columns = new Persistence.ColumnCollection(null);
				}

				return _columns;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the view property names its persistence explicitly.
		/// </summary>
		internal bool HasPersistenceName
		{
			get { return XmlUtilities.GetAttribute(this.Element, ModelAttributeNames.PersistenceName, (string)null) != null; }
		}

		/// <summary>
		/// Builds the name by passing Columns to Property.GetPersistenceColumnsName.
		/// </summary>
		internal String GetFullPersistenceName(Boolean throwOnError)
		{
			return Property.GetPersistenceColumnsName(Columns, true);
		}

		[Category("Persistence")]
		public String FullPersistenceName
		{
			get { return GetFullPersistenceName(true); }
		}

		/// <summary>
		/// True when the attribute exists, even if its value is empty, unlike
		/// EditorPersistenceName, which nullifies it.
		/// </summary>
		internal Boolean IsPersistenceName
		{
			get { return Element.Attributes["persistenceName"] != null; }
		}

		[DefaultValue(null)]
		[DisplayName("Persistence Name")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Description("Defines an ad-hoc persistent name for this property.")]
		[Category("Persistence")]
		[ModelLevel(ModelLevel.Extended)]
		public String EditorPersistenceName
		{
			// The setter goes through PersistenceName, so the attribute and the cached name are
			// updated together.
			get { return XmlUtilities.GetAttribute(this.Element, "persistenceName", (String)null).Nullify(true); }
			set { this.PersistenceName = value; }
		}

		[ModelValue(DefaultValuePath = "Name")]
		[Browsable(false)]
		public String PersistenceName
		{
			// Computed once when a project is attached and the node is not detached; otherwise
			// null is returned. The attribute, or a License.Handler template, is formatted with
			// {0} as Name, {1} as the linked property's PersistenceName or Name, and {2} as the
			// linked property's Name or Name. For example, "vw_{0}" on property Total gives
			// "vw_Total".
			get
			{ 
				if (_persistenceName == null && !IsDetached && this.Project != null)
				{
					_persistenceName = XmlUtilities.GetAttribute(this.Element, License.Handler.GetValue<String>(3235, System.Reflection.Assembly.GetExecutingAssembly()), (String)null).Nullify(true);
					if (_persistenceName == null)
						_persistenceName = License.Handler.GetValue<String>(227, System.Reflection.Assembly.GetExecutingAssembly());
					_persistenceName = String.Format(this.Project.Culture, _persistenceName, this.Name, this.ProjectProperty != null ? this.ProjectProperty.PersistenceName : this.Name, this.ProjectProperty != null ? this.ProjectProperty.Name : this.Name);
				}
				return _persistenceName; 
			}
			// The assigned value is cached as-is, so the getter returns it without applying the
			// format placeholders.
			set
			{
				XmlUtilities.SetAttribute(this.Element, "persistenceName", value);
				_persistenceName = value; 
			}
		}

		#endregion

		#region RendererCollection

		[Category("UI")]
		public RendererCollection DefaultRenderers
		{
			get
			{
                // Without at least one application there is no culture to build renderers with, so
                // null is returned.
                if (this.Project == null || this.Project.Applications == null || this.Project.Applications.Count == 0)
                    return null;
					
                // Built once with the first application's default culture and six renderer types.
                // Later project changes do not rebuild it.
                if (_defaultRenderers == null)
                {
                    _defaultRenderers = new RendererCollection(null);

                    TypedObject typedObject = new TypedObject(this.Project.Applications[0].DefaultCulture, this);
                    _defaultRenderers.Add(typedObject.GetRenderer(RendererType.Control, null));
                    _defaultRenderers.Add(typedObject.GetRenderer(RendererType.ControlHost, null));
                    _defaultRenderers.Add(typedObject.GetRenderer(RendererType.ControlWeb, null));

                    _defaultRenderers.Add(typedObject.GetRenderer(RendererType.ConstraintHost, null));
                    _defaultRenderers.Add(typedObject.GetRenderer(RendererType.Constraint, null));
                    _defaultRenderers.Add(typedObject.GetRenderer(RendererType.ConstraintWeb, null));
                }
				return _defaultRenderers;
			}
		}
		
		#endregion

		#region Messages

        /// <summary>
        /// Gets and sets the value indicating if this instance is inheriting its property messages from the related ProjectProperty.
        /// </summary>
        [Category("UI")]
        public Boolean InheritsPropertyMessages
        {
            // The project setting is the default, or true when there is no project.
            get
            {
                return XmlUtilities.GetAttribute<Boolean>(this.Element, License.Handler.GetValue<String>(451, System.Reflection.Assembly.GetExecutingAssembly()), this.Project != null ? this.Project.DefaultInheritsPropertyMessages : true);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "inheritsPropertyMessages", value.ToString().ToLowerInvariant());
            }
        }

	    /// <summary>
	    /// When no messages were declared locally and inheritance is on, the linked property's
	    /// messages are copied into this node after loading.
	    /// </summary>
	    protected internal override void MessagesLoaded()
	    {
            base.MessagesLoaded();

            if (Messages.Count == 0 && this.InheritsPropertyMessages)
            {
                if (this.ProjectProperty != null)
                {
                    if (this.ProjectProperty.Messages.Count > 0)
                    {
                        this.ProjectProperty.Messages.Copy(this, this.Messages, true);
                    }
                }
            }
	    }

	    /// <summary>
	    /// Delegates to the linked property whenever this node has no messages, whatever
	    /// InheritsPropertyMessages says.
	    /// </summary>
	    public override String GetMessageValue(String @class, CultureInfo culture, String defaultValue)
	    {
            if (Messages.Count == 0 && this.ProjectProperty != null)
            {
                return this.ProjectProperty.GetMessageValue(@class, culture, defaultValue);
            }

	        return base.GetMessageValue(@class, culture, defaultValue);
	    }
	    
		#endregion

		#region IMessageValue

        /// <summary>
        /// Returns the decamelized Name; the class and culture arguments are not used.
        /// </summary>
        String IMessageValue.GetValue(String @class, CultureInfo culture)
		{
			return ConvertUtilities.Decamelize(this.Name);
		}
		
		#endregion

		#region XML Serialization

        /// <summary>
        /// Writes the start XML element.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="options">The project designer options.</param>
        protected override void WriteStartElement(XmlWriter writer, ProjectSaveOptions options)
        {
            // Free syntax writes an element named after the property, which the Name getter reads
            // back through LocalName.
            if (this.IsFreeSyntax(options))
            {
                writer.WriteStartElement(ConvertUtilities.GetValidXmlName(this.Name));
                return;
            }

            base.WriteStartElement(writer, options);
        }

        /// <summary>
        /// Writes the attributes.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="options">The project designer options.</param>
        protected override void WriteAttributes(XmlWriter writer, ProjectSaveOptions options)
        {
            // The name attribute is written only in the normal syntax, because free syntax already
            // carries the name in the element name.
            if (!this.IsFreeSyntax(options))
                writer.WriteAttributeString(License.Handler.GetValue<String>(2802, System.Reflection.Assembly.GetExecutingAssembly()), this.Name);

			// The type name is written only when the element has it explicitly, so computed types
			// are not saved.
			if (XmlUtilities.GetAttribute<String>(this.Element, License.Handler.GetValue<String>(870, System.Reflection.Assembly.GetExecutingAssembly()), (String)null) != null)
				WriteAttributeIfNotNull(writer, License.Handler.GetValue<String>(870, System.Reflection.Assembly.GetExecutingAssembly()), XmlUtilities.GetAttribute<String>(this.Element, License.Handler.GetValue<String>(870, System.Reflection.Assembly.GetExecutingAssembly()), (String)null));

			// When the attribute exists, the current IsModelNullable value is written, which may
			// be the cached one rather than the raw attribute.
			if (XmlUtilities.GetAttribute<Boolean?>(this.Element, License.Handler.GetValue<String>(2656, System.Reflection.Assembly.GetExecutingAssembly()), null) != null)
				writer.WriteAttributeString(License.Handler.GetValue<String>(2656, System.Reflection.Assembly.GetExecutingAssembly()), this.IsModelNullable.ToString().ToLowerInvariant());

			// The raw expression attribute is written, not _expression, so the display suffix
			// added by AttachedProperty is never saved.
			WriteAttributeIfNotNull(writer, License.Handler.GetValue<String>(3411, System.Reflection.Assembly.GetExecutingAssembly()), XmlUtilities.GetAttribute(this.Element, License.Handler.GetValue<String>(3411, System.Reflection.Assembly.GetExecutingAssembly()), (String)null));
            
            base.WriteAttributes(writer, options);
        }
		
		#endregion

		#region Item cloning

		Object ICloneable.Clone()
		{
			return Clone();
		}

		/// <summary>
		/// Builds a detached copy with the parameterless constructor. It copies the name, cached
		/// DbType, linked entity property, the element's attributes except the name, and the
		/// expression. Rules, renderers, fields and messages are not copied.
		/// </summary>
		public ViewProperty Clone()
		{
			ViewProperty viewProperty = new ViewProperty();
			viewProperty.Name = Name;
			viewProperty._dbType = _dbType;
			viewProperty._entityProperty = _entityProperty;
			XmlUtilities.MergeAttributes(this.Element, viewProperty.Element, License.Handler.GetValue<String>(2802, System.Reflection.Assembly.GetExecutingAssembly()));
			viewProperty.Expression = Expression;
			return viewProperty;
		}

		#endregion

        #region Fields

        /// <summary>
        /// Cached type name; null means ClrFullTypeName must recompute it.
        /// </summary>
        private String _fullTypeName;
		private View _view;
		private String _name;
        private String _expression;
        /// <summary>
        /// Construction index, used as the default SortOrder and as format argument {1} in
        /// LoadFields; it stays 0 for instances from the parameterless constructor.
        /// </summary>
        private readonly Int32 _innerIndex;
        /// <summary>
        /// Separate index counters shared by LoadChildNodes and GetNextIndex.
        /// </summary>
        private Int32 _rendererNodeCount;
        private Int32 _ruleNodeCount;
        private Int32 _childNodeCount;
        /// <summary>
        /// Linked entity property, set directly by AttachedProperty for entity-typed properties or
        /// lazily by ProjectProperty.
        /// </summary>
        private Property _entityProperty;
		private String _persistenceName;

        #region ProjectProperty View Fields

        private Set _projectSet;
        private Entity _projectEntity;
        private Enumeration _projectEnumeration;

        #endregion

        #region ViewProperty Fields

		private RendererCollection _defaultRenderers;
        private Persistence.ColumnCollection _columns;
        /// <summary>
        /// _dbType, _uiType and _projectUserType are filled together by ComputeTypeCache calls.
        /// </summary>
        private DbType _dbType;
        private UIType _uiType;
		private String _defaultValue;
		private Object _typedDefaultValue;
		private UserType _projectUserType;
        private GalreTo.Model.UI.FieldCollection _fields;
        private RuleCollection _rules;
        private RendererCollection _renderers;

        #endregion

		#region Model Fields

		/// <summary>
		/// -1 means model nullability has not been read or computed yet.
		/// </summary>
		private Int32 _isModelNullable = -1;

		#endregion

		#endregion
    }
}
