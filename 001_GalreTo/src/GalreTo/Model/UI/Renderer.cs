using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Collections.Generic;
using System.Drawing.Design;
using System.ComponentModel.Design;
using System.Text;
using System.Xml;
using System.Globalization;
using System.Xml.XPath;
using System.Xml.Xsl;

using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.UI;

using GalreTo.Model.Design;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Common.Naming;
using GalreTo.Model.Common.Evaluator;

namespace GalreTo.Model.UI
{
	/// <summary>
	/// Defines a renderer.
	/// </summary>
	[DebuggerDisplay("{DisplayName}")]
	[Category("UI")]
	public sealed class Renderer : Node, IDisplayNamedObject, IEditableNamedObject, INamedObject, IComparable<Renderer>, IMessageValue, ICloneable, IComparable
	{
		#region Consts

		internal const string ElementKey = "renderer";

		#endregion

		#region Fields

		internal ITypedObject _ownerTypedObject;
		private int indexer;

		/// <summary>
		/// Gets or sets the typed object a built-in renderer was cloned from (null for a renderer declared here).
		/// </summary>
		internal ITypedObject BuiltInParent { get; set; }

		#endregion

		#region Ctors

		/// <summary>
		/// Here the name is read before InitializeCache runs, and the typed object is assigned
		/// last. A missing name is reported through Project.Throw rather than thrown directly.
		/// </summary>
		internal Renderer(ITypedObject typedOject, int index, XmlElement element)
			: base((Node)typedOject, index, element)
		{
			this._name = ConvertUtilities.Nullify(XmlUtilities.GetAttribute<string>(Element, "name", null));

			this.RecomputeUniqueIds();

			if (this._name == null)
				this.Project.Throw(new CodeFluentException(this, UIResources.RendererMustHaveANameException));

			this.TypedObject = typedOject;
		}

		internal Renderer(Node parent, int index, XmlElement element)
			: base(parent, index, element)
		{
			this._name = ConvertUtilities.Nullify(XmlUtilities.GetAttribute<string>(Element, "name", null));

			if (this._name == null)
				this.Project.Throw(new CodeFluentException(this, UIResources.RendererMustHaveANameException));

			this.RecomputeUniqueIds();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Renderer"/> class.
		/// </summary>
		public Renderer()
		{
			this._name = UndefinedName;

			this.RecomputeUniqueIds();
		}

		#endregion

		#region Methods

		internal override int GetNextIndex(Node child)
		{
			// Child indices are handed out sequentially per renderer, starting at 0.
			return this.indexer++;
		}

		public override bool IsEquivalent(Node node)
		{
			Renderer other = node as Renderer;
			if (other == null)
				return false;

			// Equivalence is decided only by the XML elements, not by the owner or the cached
			// state.
			return Node.AreElementsEquivalent(this.Element, other.Element);
		}

		#endregion

		#region Properties

		private ITypedObject _typedObject;
		[Browsable(false)]
		public ITypedObject TypedObject
		{
			get { return this._typedObject; }
			internal set { this._typedObject = value; }
		}

		public override string ElementName
		{
			get { return Renderer.ElementKey; }
		}

		public override string ModelId
		{
			get
			{
				// When no name is set, the model index is used instead, so the id is never null.
				if (this.Name == null)
					return this.ModelIndex.ToString();

				return this.Name;
			}
		}

		#region Factory

		/// <summary>
		/// Creates a new renderer.
		/// </summary>
		/// <param name="typedObject">The owner typed object.</param>
		/// <param name="name">The renderer name.</param>
		/// <param name="rendererType">Renderer type.</param>
		/// <returns>The newly created renderer.</returns>
		public static Renderer CreateRenderer(ITypedObject typedObject, string name, RendererType rendererType)
		{
			return Renderer.CreateRenderer(typedObject, name, rendererType, false);
		}

		/// <summary>
		/// Creates a new renderer.
		/// </summary>
		/// <param name="typedObject">The owner typed object.</param>
		/// <param name="name">The renderer name.</param>
		/// <param name="rendererType">Renderer type.</param>
		/// <param name="isDefault">A value specifying whether or not this should be a default, auto-generated, renderer.</param>
		/// <returns>The newly created renderer.</returns>
		public static Renderer CreateRenderer(ITypedObject typedObject, string name, RendererType rendererType, bool isDefault)
		{
			if (typedObject == null)
				throw new ArgumentNullException("typedObject");

			Node typedOjectNode = typedObject as Node;
			if (typedOjectNode == null)
				throw new ArgumentException(null, "typedObject");

			if (name == null)
				throw new ArgumentNullException("name");

			// The element is created in the project's document but is not inserted into it. The
			// constructor links the renderer to the typed object node.
			XmlElement element = typedObject.Project.Element.OwnerDocument.CreateElement(GalreTo.Model.Common.Constants.CodeFluentNamespacePrefix, "renderer", GalreTo.Model.Common.Constants.CodeFluentNamespaceUri);

			XmlUtilities.SetAttribute(element, "name", name);
			XmlUtilities.SetAttribute(element, "rendererType", rendererType.ToString());

			Renderer renderer = new Renderer(typedObject, 0, element);

			renderer._isDefault = isDefault;

			// Default renderers are removed again from the owner's child nodes right after
			// construction, so they exist only for the current lookup.
			if (isDefault)
			{
				typedOjectNode.ChildNodes.RecursiveRemoveNode(renderer);
			}

			return renderer;
		}

		/// <summary>
		/// Determines if an attribute name is a CodeFluent internal attribute.
		/// </summary>
		/// <param name="attributeName">The attribute name.</param>
		/// <returns>true if this is a CodeFluent internal attribute, false otherwise.</returns>
		private static bool IsInternalRendererAttribute(string attributeName)
		{
			return NodeAttributeNames.Obsolete == attributeName
				|| NodeAttributeNames.UIEnabled == attributeName
				|| NodeAttributeNames.Enabled == attributeName
				|| NodeAttributeNames.ProductionFlags == attributeName
				|| NodeAttributeNames.Part == attributeName
				|| "name" == attributeName
				|| "rendererType" == attributeName
				|| "productionCondition" == attributeName;
		}

		#endregion

		#region AttributeCollection

		/// <summary>
		/// Gets the underlying <see cref="AttributeCollection"/> of this <see cref="Renderer"/>.
		/// </summary>
		[Browsable(false)]
		public override AttributeCollection Attributes
		{
			get { return base.Attributes; }
		}

		[Browsable(false)]
		public override bool UIEnabled
		{
			get
			{
				return base.UIEnabled;
			}
			set
			{
				base.UIEnabled = value;
			}
		}

		[Browsable(false)]
		public override bool Enabled
		{
			get
			{
				return base.Enabled;
			}
			set
			{
				base.Enabled = value;
			}
		}

		[Browsable(false)]
		public override ProductionFlags ProductionFlags
		{
			get
			{
				return base.ProductionFlags;
			}
			set
			{
				base.ProductionFlags = value;
			}
		}

		[Browsable(false)]
		public override GalreTo.Model.Packaging.ProjectPart Part
		{
			get
			{
				return base.Part;
			}
			set
			{
				base.Part = value;
			}
		}

		#endregion

		#region GetRenderer

		private string Signature
		{
			get
			{
				StringBuilder signatureBuilder = new StringBuilder(this.Name);
				// The '\0' separators keep names and values from running together. Without them
				// "ab" + "c" and "a" + "bc" would give the same key, and two different renderers
				// would be merged.
				signatureBuilder.Append('\0'); // avoid merging "a/b", "c" and "a", "b/c"
				signatureBuilder.Append(this.RendererType);
				signatureBuilder.Append('\0');

				// Only custom attributes go into the signature. The internal ones (name,
				// rendererType, productionCondition, enabled flags, part) are left out, so two
				// renderers that differ only by condition or flags count as the same renderer
				// here.
				foreach (XmlAttribute attribute in this.Element.Attributes)
				{
					if (!Renderer.IsInternalRendererAttribute(attribute.Name))
					{
						signatureBuilder.Append(attribute.Name);
						signatureBuilder.Append('\0');
						signatureBuilder.Append(attribute.Value);
					}
				}

				return signatureBuilder.ToString();
			}
		}

		private static void AddUniqueRenderers(Dictionary<string, Renderer> results, IEnumerable<Renderer> renderers)
		{
			foreach (Renderer renderer in renderers)
			{
				// note: only add non auto generated renderers
				// note: only add first found signature to avoid duplications
				if (!renderer.IsAutoGenerated && !results.ContainsKey(renderer.Signature))
					results.Add(renderer.Signature, renderer);
			}
		}

		/// <summary>
		/// Gets unique <see cref="Renderer"/>s.
		/// </summary>
		/// <param name="project">The project.</param>
		/// <returns>The unique renderers.</returns>
		public static Renderer[] GetUniqueRenderers(Project project)
		{
			if (project == null)
				throw new ArgumentNullException("project");

			Dictionary<string, Renderer> results = new Dictionary<string, Renderer>();

			// The traversal order is user types, then per entity its own renderers, properties,
			// method parameters, view properties and form fields, then enumerations. Changing this
			// order changes which duplicate is kept.
			foreach (UserType userType in project.UserTypes)
				Renderer.AddUniqueRenderers(results, userType.Renderers);

			foreach (Entity entity in project.Entities)
			{
				Renderer.AddUniqueRenderers(results, entity.Renderers);

				foreach (Property property in entity.Properties)
					Renderer.AddUniqueRenderers(results, property.Renderers);

				foreach (Code.Method method in entity.Methods)
				{
					foreach (Code.MethodParameter parameter in method.Parameters)
						Renderer.AddUniqueRenderers(results, parameter.Renderers);
				}

				foreach (View view in entity.Views)
				{
					foreach (ViewProperty viewProperty in view.Properties)
						Renderer.AddUniqueRenderers(results, viewProperty.Renderers);
				}

				// Field renderers from every form, tab and column of the entity are gathered first
				// and then deduplicated in one pass.
				List<Renderer> fieldRenderers = new List<Renderer>();

				foreach (Form form in entity.Forms)
				{
					foreach (Tab tab in form.Tabs)
					{
						foreach (Column column in tab.Columns)
						{
							foreach (Field field in column.Fields)
								fieldRenderers.AddRange(field.Renderers);
						}
					}
				}

				Renderer.AddUniqueRenderers(results, fieldRenderers);
			}

			foreach (Enumeration enumeration in project.Enumerations)
				Renderer.AddUniqueRenderers(results, enumeration.Renderers);

			return ConvertUtilities.ToArray<Renderer>(results.Values);
		}

		/// <summary>
		/// The first match in collection order wins. A renderer whose type is Unspecified matches
		/// any requested type, so if it comes before a type-specific one it shadows it.
		/// </summary>
		private static Renderer FindRenderer(RendererType rendererType, IDictionary context, RendererCollection renderers)
		{
			foreach (Renderer renderer in renderers)
			{
				// process not specified
				if (renderer.RendererType == RendererType.Unspecified || renderer.RendererType == rendererType)
				{
					// A renderer without a production condition matches unconditionally. A
					// condition is evaluated against the context, and false is used when
					// evaluation yields no value.
					if (renderer.Expression == null)
						return renderer;

					if (renderer.Expression.Evaluate<bool>(context, false))
						return renderer;
				}
			}

			return null;
		}

		/// <summary>
		/// Gets a <see cref="Renderer"/> according to the type of renderer and a runtime context.
		/// </summary>
		/// <param name="typedObject">The typed object.</param>
		/// <param name="rendererType">The renderer type.</param>
		/// <param name="context">The runtime context.</param>
		/// <returns>The matching renderer.</returns>
		public static Renderer GetRenderer(ITypedObject typedObject, RendererType rendererType, IDictionary context)
		{
			if (typedObject == null)
				throw new ArgumentNullException("typedObject");

			Renderer renderer = FindRenderer(rendererType, context, typedObject.Renderers);
			if (renderer != null)
				return renderer;

			if (typedObject.UserType != null)
			{
				renderer = FindRenderer(rendererType, context, typedObject.UserType.Renderers);
				if (renderer != null)
				{
					// A renderer borrowed from the user type is retargeted to the requesting
					// object. The instance is shared, so a later lookup from another object
					// retargets it again.
					renderer.TypedObject = typedObject;
					return renderer;
				}
			}

			// The default renderer is named after the object's UIType. It is detached from the
			// owner's children, so it is never persisted in the model.
			return Renderer.CreateDefaultRenderer(typedObject, rendererType);
		}

		internal static Renderer CreateDefaultRenderer(ITypedObject typedObject, RendererType rendererType)
		{
			return Renderer.CreateRenderer(typedObject, typedObject.UIType.ToString(), rendererType, true);
		}

		public static bool IsSpecified(RendererType type)
		{
			return type != RendererType.None && type != RendererType.Unspecified;
		}

		/// <summary>
		/// Gets the compatible renderer types for a specific <see cref="RendererType"/>.
		/// </summary>
		/// <param name="type">The <see cref="RendererType"/>.</param>
		/// <param name="needMatch">Set to true to get only the type itself, without its fallbacks.</param>
		/// <returns>The compatible renderer types</returns>
		public static IEnumerable<RendererType> GetCompatibleRendererTypes(RendererType type, bool needMatch)
		{
			switch (type)
			{
				case RendererType.Write:
					yield return type;
					if (needMatch)
						yield break;

					yield return RendererType.Edit;
					yield return RendererType.Read;

					yield break;
				case RendererType.Create:
					yield return type;
					if (needMatch)
						yield break;

					yield return RendererType.Write;
					yield return RendererType.Edit;
					yield return RendererType.Read;

					yield break;
				case RendererType.ReadTable:
					yield return type;

					yield break;
				case RendererType.Edit:
					yield return type;
					if (needMatch)
						yield break;

					yield return RendererType.Write;
					yield return RendererType.Read;

					yield break;
				case RendererType.Read:
					yield return type;

					yield break;
				default:
					yield break;
			}
		}

		/// <summary>
		/// Gets the compatible UI types for a specific <see cref="UIType"/>.
		/// </summary>
		/// <param name="type">The <see cref="UIType"/>.</param>
		/// <returns>The compatible UI types</returns>
		public static IEnumerable<UIType> GetCompatibleUITypes(UIType type)
		{
			switch (type)
			{
				case UIType.Thumbnail:
					yield return type;
					yield return UIType.Image;
					yield break;
				case UIType.Binary:
				case UIType.Boolean:
				case UIType.Enumeration:
				case UIType.File:
				case UIType.DateTime:
				case UIType.Lookup:
				case UIType.Image:
					yield return type;
					yield break;
				case UIType.Timestamp:
				case UIType.Date:
				case UIType.Time:
					yield return type;
					yield return UIType.DateTime;
					yield break;
				case UIType.Toggle:
					yield return type;
					yield return UIType.Boolean;
					yield break;
				case UIType.MultilineText:
				case UIType.Password:
				case UIType.Number:
				case UIType.Email:
				case UIType.Url:
				case UIType.Phone:
				case UIType.Color:
				case UIType.Currency:
				case UIType.Percentage:
				case UIType.Html:
					yield return type;
					yield return UIType.Text;
					yield break;
				case UIType.MailTo:
					yield return type;
					yield return UIType.Email;
					yield return UIType.Text;
					yield break;
				case UIType.Integer:
				case UIType.Decimal:
					yield return type;
					yield return UIType.Number;
					yield return UIType.Text;
					yield break;
				case UIType.Fax:
					yield return type;
					yield return UIType.Phone;
					yield return UIType.Text;
					yield break;
				case UIType.NullableBoolean:
					yield return type;
					yield return UIType.Boolean;
					yield return UIType.Text;
					yield break;
				default:
					// Unlisted UI types, including Text itself, yield only Text.
					yield return UIType.Text;
					yield break;
			}
		}

		#endregion

		#region Type

		/// <summary>
		/// Gets the node type.
		/// </summary>
		/// <value>The node type.</value>
		public override NodeType NodeType
		{
			get { return NodeType.Renderer; }
		}

		#endregion

		#region General

		/// <summary>
		/// Gets or sets the presentation layer.
		/// </summary>
		[DisplayName("Presentation Layer"), Description("Defines the presentation layer.")]
		[Category("Model"), ModelValueAttribute(PresentationLayer.Unspecified), ModelLevelAttribute(ModelLevel.Repository)]
		public PresentationLayer PresentationLayer
		{
			get
			{
				return XmlUtilities.GetAttribute<PresentationLayer>(this.Element, "presentationLayer", PresentationLayer.Unspecified);
			}
			set
			{
				XmlUtilities.SetAttribute(this.Element, "presentationLayer", value.ToString());
			}
		}

		/// <summary>
		/// Gets or sets the renderer type.
		/// </summary>
		[DisplayName("Renderer Type"), Description("Defines the renderer type.")]
		[Category("Model"), ModelValueAttribute(RendererType.Unspecified), ModelLevelAttribute(ModelLevel.Repository)]
		public RendererType RendererType
		{
			get
			{
				return XmlUtilities.GetAttribute<RendererType>(this.Element, "rendererType", RendererType.Unspecified);
			}
			set
			{
				XmlUtilities.SetAttribute(this.Element, "rendererType", value.ToString());
			}
		}

		private bool _isDefault;
		/// <summary>
		/// Determines if this is a default renderer.
		/// </summary>
		[DisplayName("Default"), Description("Determines if this is a default renderer.")]
		[Category("Model"), ModelLevelAttribute(ModelLevel.Repository)]
		public bool IsDefault
		{
			get { return this._isDefault; }
			private set { this._isDefault = value; }
		}

		private string _name;
		/// <summary>
		/// Gets or sets the renderer name.
		/// </summary>
		[Category("Model"), Editor(typeof(RendererNameEditor), typeof(UITypeEditor)), Description("Defines the renderer name.")]
		[ModelLevelAttribute(ModelLevel.Repository), ModelValueAttribute(AlwaysWrite = true)]
		public string Name
		{
			get { return this._name; }
			set
			{
				// Setting the current name again is a no-op and skips the cache rebuild. A null or
				// empty name is rejected because every renderer must be named.
				if (this.Name == value)
					return;

				if (string.IsNullOrEmpty(value))
					throw new ArgumentNullException("name", UIResources.RendererMustHaveANameException);

				this._name = value;
				XmlUtilities.SetAttribute(this.Element, "name", value);
				// The cache is rebuilt after the element is updated, so that it sees the new name.
				this.RecomputeUniqueIds();
			}
		}

		#endregion

		#region Production

		/// <summary>
		/// Gets or sets the production condition.
		/// </summary>
		[Category("Production"), Description("Determines how this renderer will be used."), DisplayName("Production Condition")]
		[ModelLevelAttribute(ModelLevel.Production), ModelValue(null)]
		public string ProductionCondition
		{
			get
			{
				return ConvertUtilities.Nullify(XmlUtilities.GetAttribute<string>(this.Element, "productionCondition", null));
			}
			set
			{
				XmlUtilities.SetAttribute(this.Element, "productionCondition", value);
				this._expression = null;
			}
		}

		private ExpressionNode _expression;
		/// <summary>
		/// Gets the expression from the <see cref="ProductionCondition"/>.
		/// </summary>
		[Browsable(false)]
		public ExpressionNode Expression
		{
			get
			{
				// The parsed condition is cached on first access. Changing ProductionCondition
				// afterwards resets it, and an empty condition leaves Expression null.
				if (this._expression == null)
				{
					if (!string.IsNullOrEmpty(this.ProductionCondition))
						this._expression = Parser.Parse(this.ProductionCondition);
				}

				return this._expression;
			}
		}

		#endregion

		#region Descriptor

		/// <summary>
		/// Gets or sets the renderer descriptor.
		/// </summary>
		[DisplayName("Descriptor Xml"), Description("Defines the renderer descriptor as an Xml string.")]
		[Category("Model"), ModelLevelAttribute(ModelLevel.Production)]
		public string Descriptor
		{
			get
			{
				// A detached renderer, or one that has only internal attributes, yields an empty
				// string rather than an empty element.
				if (this.Element == null || this.Element.OwnerDocument == null)
					return string.Empty;

				// The temporary element is created in the same document but never attached to it.
				// It exists only so that its OuterXml can be produced.
				XmlElement tempElement = this.Element.OwnerDocument.CreateElement("temp");

				DistinctDictionary<string> prefixes = new DistinctDictionary<string>(StringComparer.OrdinalIgnoreCase);
				foreach (XmlAttribute attribute in Element.Attributes)
				{
					if (!Renderer.IsInternalRendererAttribute(attribute.Name))
					{
						// Each namespace prefix is declared once on the temporary element.
						// Prefixes are compared ignoring case.
						if (!string.IsNullOrEmpty(attribute.Prefix) && !prefixes.Contains(attribute.Prefix))
						{
							XmlUtilities.AddNamespaceAttribute(tempElement, attribute.Prefix, attribute.NamespaceURI);
							prefixes.Add(attribute.Prefix);
						}

						tempElement.SetAttribute(attribute.LocalName, attribute.NamespaceURI, attribute.Value);
					}
				}

				if (tempElement.Attributes.Count == 0)
					return string.Empty;

				return tempElement.OuterXml;
			}
		}

		#endregion

		#endregion

		#region IDisplayNamedObject Members

		[Browsable(false)]
		public string DisplayName
		{
			get
			{
				if (this.Expression != null)
					return this.Name + UIConstants.PropertySeparator + this.RendererType + UIConstants.RendererWhereExpression + this.Expression.DisplayName + UIConstants.RendererEndIf;

				return this.Name + UIConstants.PropertySeparator + this.RendererType;
			}
		}

		#endregion

		#region IMessageValue Members

		string IMessageValue.GetValue(string @class, CultureInfo culture)
		{
			return ConvertUtilities.Decamelize(this.Name);
		}

		#endregion

		#region ICloneable Members

		object ICloneable.Clone()
		{
			return this.Clone();
		}

		/// <summary>
		/// Clones this node without its parent node.
		/// </summary>
		/// <returns>The cloned node.</returns>
		public Renderer Clone()
		{
			// The clone has no parent and is given the undefined name first, then the copied name.
			// The copy is not attached to any owner.
			Renderer renderer = new Renderer();
			renderer.Name = this.Name;
			renderer.ProductionCondition = this.ProductionCondition;
			renderer.RendererType = this.RendererType;

			// The remaining custom attributes are copied over. The three attributes already set
			// through properties are excluded so they are not overwritten.
			XmlUtilities.MergeAttributes(this.Element, renderer.Element, "name", "productionCondition", "rendererType");

			return renderer;
		}

		#endregion

		#region IComparable Members

		int IComparable.CompareTo(object obj)
		{
			return this.CompareTo(obj as Renderer);
		}

		#endregion

		#region IComparable<Renderer> Members

		/// <summary>
		/// Compares the current object with another object of the same type.
		/// </summary>
		/// <param name="other">An object to compare with this instance.</param>
		/// <returns>A value that indicates the relative order of the objects being compared.</returns>
		public int CompareTo(Renderer other)
		{
			// Unnamed renderers sort after named ones. Names are compared with the
			// culture-sensitive string.CompareTo.
			if (other == null)
				throw new ArgumentNullException("other");

			if (this.Name == null)
			{
				if (other.Name == null)
					return 0;
				else
					return 1;
			}
			else
			{
				if (other.Name == null)
					return -1;
				else
					return this.Name.CompareTo(other.Name);
			}
		}

		#endregion
	}
}
