using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Common.Naming;
using GalreTo.Model.Common.Templating;
using GalreTo.Model.Design;
using GalreTo.Model.Packaging;
using GalreTo.Model.UI;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model
{
	/// <summary>
	/// Base class of all CodeFluent Runtime types.
	/// </summary>
	[DebuggerDisplay("{NodeType}, ClrFullTypeName={ClrFullTypeName}")]
	public abstract class BaseType : KeyNode<string>, IClrFullTypeNamedObject, IDisplayNamedObject, IEditableNamedObject, IFullNamedObject, INamedObject, IComparable<BaseType>, IEquivalent<BaseType>, IMessageValue, IProjectNode, IComparable, GalreTo.Model.UI.IRendererCollectionNode
	{
		#region Fields

		private string _namespace;
		internal string oldNamespace;
		private string _name;
		private string _existingTypeAssembly;
		private string _relativeNamespace;
		private string _namespaceUrl;
		private Category _category;
		private string _categoryPath;
		private Type _existingType;
		private bool _existingTypeDefined;
		private static readonly Hashtable oldNames = new Hashtable((IEqualityComparer)StringComparer.CurrentCultureIgnoreCase);

		#endregion

		static BaseType()
		{
			oldNames.Add("SolutionWizard", null);
			oldNames.Add("ProjectWizard", null);
			oldNames.Add("ItemWizard", null);
			oldNames.Add("DocumentOutlineView", null);
			oldNames.Add("Help", null);
			oldNames.Add("Resources", null);
			oldNames.Add("Source", null);
			oldNames.Add("Assembly", null);
			oldNames.Add("Embedded", null);
			oldNames.Add("Resource", null);
			oldNames.Add("File", null);
			oldNames.Add("Document", null);
			oldNames.Add("EngineTask", null);
			oldNames.Add("Model", null);
		}

		internal BaseType(Node parent, int index, XmlElement element) : base(parent, index, element)
		{
		}

		/// <summary>
		/// Access only for serialization purpose!
		/// </summary>
		protected BaseType()
		{
			// Nodes built this way are detached and have no element, so a placeholder name is set;
			// Set gets a plural placeholder.
			if (GetType() == typeof(Set))
				_name = Node.UndefinedName + "s";
			else
				_name = UndefinedName;
			RecomputeUniqueIds();
		}

		/// <summary>
		/// Occurs when this node is attached to an XML node tree.
		/// </summary>
		protected override void AttachedToDom()
		{
			this.Initialize();
		}

		/// <summary>
		/// Resets the existing type and forces its re-evaluation when accessed next time.
		/// </summary>
		protected virtual void ResetExistingType()
		{
			_existingType = null;
			_existingTypeDefined = false;
		}

		/// <summary>
		/// Resolves the existing type.
		/// </summary>
		/// <param name="asmHint">The assembly name that will be added when looking for the existing type.</param>
		public virtual void ResolveExistingType(string asmHint)
		{
			// reset
			ResetExistingType();
			// set
			_existingTypeAssembly = asmHint;
			// The hint must be cleared even if the lookup throws, otherwise it would leak into
			// later lookups made through ExistingType.
			try
			{
				// force
				object existingType = ExistingType;
			}
			finally
			{
				_existingTypeAssembly = null;
			}
		}

		/// <summary>
		/// Gets a value indicating the existing <see cref="Type"/>, already defined and compiled;
		/// or <see langword="null"/> otherwise.
		/// </summary>
		[Category("Model")]
		public Type ExistingType
		{
			get
			{
				// The lookup runs once per reset: _existingTypeDefined stays true even when
				// nothing was found, so a null result is cached until ResetExistingType is called.
				if (_existingType == null && !_existingTypeDefined && Name != null && Namespace != null)
				{
					// try with the full name as defined
					_existingType = AssemblyUtilities.GetType(this.ClrFullTypeName, false);
					// try with the type from an external assembly using the signature
					if (_existingType == null)
					{
						// The namespace attribute may be assembly-qualified; the text after the
						// first comma is used as the assembly part of the type lookup.
						string existingTypeAssembly = XmlUtilities.GetAttribute<string>(Element, "namespace", null);
						if (!String.IsNullOrEmpty(existingTypeAssembly))
						{
							int comma = existingTypeAssembly.IndexOf(',');
							if (comma >= 0)
							{
								// append signature of existing type, if any
								string signature = existingTypeAssembly.Substring(comma + 1).Trim();
								if (!String.IsNullOrEmpty(signature))
									_existingType = AssemblyUtilities.GetType(this.ClrFullTypeName + "," + signature, false);
							}
						}
						// try with an assembly hint
						if (_existingType == null && !String.IsNullOrEmpty(_existingTypeAssembly))
							_existingType = AssemblyUtilities.GetType(this.ClrFullTypeName + "," + _existingTypeAssembly, false);
					}
					// try in templates
					if (_existingType == null)
						_existingType = Template.GetTemplateType(this.ClrFullTypeName);
					// error if wrong type (== Enumeration && !IsEnum)
					if (_existingType != null && this is Enumeration && !_existingType.IsEnum)
					{
						Project.Throw(this.Project, new CodeFluentException(this, MessageFormatter.Format(Strings.GetString("BaseType.Error.ExternalReferenceMustBeAnEnum"), _existingType.AssemblyQualifiedName)));
						return null;
					}
					// is Generated by CodeFluent!?
					if (_existingType != null && _existingType.Assembly.IsDefined(typeof(GalreTo.Runtime.GalreToGeneratedAttribute), false))
						_existingType = null;
					// mark as definitively defined
					_existingTypeDefined = true;
				}
				return _existingType;
			}
		}

		[
		DisplayName("Is Existing"),
		Description("Determines if this type is an existing type, already defined and compiled outside of this model."),
		Category("Model"),
		ModelLevel(ModelLevel.Advanced)
		]
		public bool IsExisting
		{
			get
			{
				return (ExistingType != null);
			}
		}

		private void Initialize()
		{
			// name
			PackageSaveOption saveOption;
			_name = GetName(this.Project, Element, out saveOption);
			this.SyntaxType = saveOption;

			// namespace (read from dom)
			this.oldNamespace = _namespace;
			if (Project != null)
			{
				_namespace = GetNamespace(Project, this.OriginName, this.RelativeOriginName, Element);
			}
			else
			{
				_namespace = XmlUtilities.GetAttribute<string>(Element, "namespace", null);
			}

			RecomputeUniqueIds();
			if (!String.IsNullOrEmpty(_namespace))
			{
				// Events are switched off so that rewriting the resolved namespace into the
				// element does not raise change notifications for a value that has not really
				// changed.
				if (Project != null)
					Project.EventsController.Disable();
				// An attribute holding a comma carries an assembly signature that ExistingType
				// reads later, so it is kept as written rather than overwritten with the resolved
				// namespace.
				string currentNamespace = XmlUtilities.GetAttribute<string>(Element, "namespace", null);
				if (currentNamespace == null || currentNamespace.IndexOf(',') < 0)
					XmlUtilities.SetAttribute(Element, "namespace", _namespace);
				if (Project != null)
					Project.EventsController.Enable();
			}
		}

		/// <summary>
		/// Gets the <see cref="BaseType"/> key.
		/// </summary>
		public override string Key
		{
			get
			{
				return ClrFullTypeName;
			}
		}

		/// <summary>
		/// Writes all attributes supported by this DOM node.
		/// </summary>
		/// <param name="writer">The <see cref="System.Xml.XmlWriter"/> to which to write the object's attributes.</param>
		/// <param name="options">Save options.</param>
		protected override void WriteAttributes(XmlWriter writer, ProjectSaveOptions options)
		{
			base.WriteAttributes(writer, options);

			// namespace
			string ns;
			// Namespaces under the project default namespace are saved relative to the package
			// origin name so the file stays valid if the default namespace changes. With default
			// "Acme", origin "Pkg" and namespace "Acme.Sales", this writes "Pkg.Sales".
			if (this.Project != null && this.Project.Package != null && this.Project.Package.SavingDefaultNamespace != null && this.Namespace != null &&
				((this.Namespace == this.Project.DefaultNamespace) || (this.Namespace.StartsWith(this.Project.DefaultNamespace + "."))))
			{
				if (this.Namespace == this.Project.DefaultNamespace)
					ns = this.Project.Package.SavingDefaultNamespace;
				else
					ns = this.Project.Package.SavingDefaultNamespace + this.Namespace.Substring(this.Project.DefaultNamespace.Length);

				writer.WriteAttributeString("namespace", ns);
			}
			else if (ExistingType != null && this.Namespace.IndexOf(',') < 0) // external type
			{
				ns = ExistingType.AssemblyQualifiedName;
				ns = AssemblyUtilities.GetAssemblyName(ns);
				writer.WriteAttributeString("namespace", ExistingType.Namespace + "," + ns);
			}
			else
			{
				writer.WriteAttributeString("namespace", this.Namespace);
			}

			// namespace url
			if (HasHtmlNamespaceUrl)
				writer.WriteAttributeString("namespaceUrl", NamespaceUrl);

			// category
			string category = XmlUtilities.GetAttribute<string>(Element, "category", null);
			if (this.Project != null && this.Project.Package != null && this.Project.Package.SavingDefaultNamespace != null && category != null)
			{
				// The category path is rebased the same way as the namespace. With default "Acme",
				// origin "Pkg" and category "/Acme/Sub", this writes "/Pkg/Sub".
				if (category == "/" + this.Project.DefaultNamespace || category.StartsWith("/" + this.Project.DefaultNamespace + "/"))
				{
					if (category == ("/" + this.Project.DefaultNamespace))
						category = "/" + this.Project.Package.SavingDefaultNamespace;
					else
						category = "/" + this.Project.Package.SavingDefaultNamespace + category.Substring((this.Project.DefaultNamespace.Length + 1));
				}
			}
			WriteAttributeIfNotNull(writer, "category", category);
		}

		#region Renaming

		protected abstract void ChangeName(string oldName, string newName);

		protected abstract void ChangeNamespace(string oldNamespace, string newNamespace);
		#endregion

		/// <summary>
		/// Gets an <see cref="CodeFluent.Model.UI.RendererCollection"/> or <see langword="null"/>.
		/// </summary>
		public abstract RendererCollection Renderers
		{
			get;
		}

		#region Static members

		/// <summary>
		/// Determines if the <paramref name="name"/> is a reserved word.
		/// </summary>
		/// <param name="name">The name to evaluate.</param>
		/// <returns><see langword="true"/> if it is a reserved word; <see langword="false"/> otherwise.</returns>
		public static bool IsReservedName(string name)
		{
			if (name == null)
				throw new ArgumentNullException("name");
			return oldNames.ContainsKey(name);
		}

		internal static XmlElement FindElement(Project project, ProjectPart origin, NodeType nodeType, NodeType defaultNodeType, XmlElement element1, XmlElement element2)
		{
			string clrTypeName = GetClrTypeName(project, origin, nodeType, defaultNodeType, element2);

			if (clrTypeName == null)
				return null;
			return FindElement(project, origin, nodeType, defaultNodeType, element1, element2, clrTypeName);
		}

		internal static XmlElement FindElement(Project project, ProjectPart origin, NodeType nodeType, NodeType defaultNodeType, XmlElement elements, XmlElement targetElement, string clrTypeName)
		{
			if (clrTypeName == null)
				return null;
			foreach (XmlNode node in elements.ChildNodes)
			{
				XmlElement childNode = node as XmlElement;

				if (childNode != null)
				{
					{
						if (clrTypeName == GetClrTypeName(project, origin, nodeType, defaultNodeType, childNode))
						{
							return childNode;
						}
					}

					{
						ProjectPart childNodeOrigin = Node.FindPart(project, childNode);

						if (clrTypeName == GetClrTypeName(project, childNodeOrigin, nodeType, defaultNodeType, childNode))
						{
							return childNode;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Gets the full type (type + namespace) name of a <see cref="BaseType"/> element of a CodeFluent Entities compliant XML document.
		/// </summary>
		/// <param name="projectDefaultNamespace">The default/root namespace of the generated assemblies.</param>
		/// <param name="projectTypeDefaultNamespace">The default namespace of the generated assemblies.</param>
		/// <param name="originFilePath">The full path of the file containing the node <paramref name="element"/>.</param>
		/// <param name="element">A <see cref="BaseType"/> node.</param>
		/// <returns>The node full type (type + namespace) name.</returns>
		public static string GetClrTypeName(string projectDefaultNamespace, string projectTypeDefaultNamespace, string originFilePath, XmlElement element)
		{
			if (projectDefaultNamespace == null)
				throw new ArgumentNullException("projectDefaultNamespace");
			if (projectTypeDefaultNamespace == null)
				throw new ArgumentNullException("projectTypeDefaultNamespace");
			if (originFilePath == null)
				throw new ArgumentNullException("originFilePath");
			if (element == null)
				throw new ArgumentNullException("element");

			// Name
			PackageSaveOption saveOption;
			string name = GetName(null, element, out saveOption);

			// Namespace
			string oName = GetOriginName(originFilePath);
			string oRelativeName = GetRelativeOriginName(projectDefaultNamespace, oName);
			string ns = ResolveNamespace(projectDefaultNamespace, projectTypeDefaultNamespace, oName, oRelativeName, element);

			// Full Type Name
			return ns + "." + name;
		}

		/// <summary>
		/// Gets the full type (type + namespace) name of a <see cref="BaseType"/> element of a CodeFluent Entities compliant XML document.
		/// </summary>
		/// <param name="project">The owner project.</param>
		/// <param name="origin">The origin.</param>
		/// <param name="nodeType">The node type to look for.</param>
		/// <param name="defaultNodeType">The default node type.</param>
		/// <param name="element">A <see cref="BaseType"/> node.</param>
		/// <returns>The node full type (type + namespace) name.</returns>
		public static string GetClrTypeName(Project project, ProjectPart origin, NodeType nodeType, NodeType defaultNodeType, XmlElement element)
		{
			return GetClrTypeName(project, origin, nodeType, defaultNodeType, element, NodeType.Undefined);
		}

		/// <summary>
		/// Gets the full type (type + namespace) name of a <see cref="BaseType"/> element of a CodeFluent Entities compliant XML document.
		/// </summary>
		/// <param name="project">The owner project.</param>
		/// <param name="origin">The origin.</param>
		/// <param name="nodeType">The node type to look for.</param>
		/// <param name="defaultNodeType">The default node type.</param>
		/// <param name="element">A <see cref="BaseType"/> node.</param>
		/// <param name="expectedParentNodeType">The expected parent node type or <see cref="CodeFluent.Model.NodeType.Undefined"/> is ingored.</param>
		/// <returns>The node full type (type + namespace) name.</returns>
		public static string GetClrTypeName(Project project, ProjectPart origin, NodeType nodeType, NodeType defaultNodeType, XmlElement element, NodeType expectedParentNodeType)
		{
			if (project == null)
				throw new ArgumentNullException("project");
			if (origin == null)
				throw new ArgumentNullException("origin");
			if (element == null)
				throw new ArgumentNullException("element");

			// Type
			NodeType currentNodeType = GetNodeType(element, defaultNodeType);
			if (currentNodeType != nodeType)
				return null;

			// Parent
			if (expectedParentNodeType != NodeType.Undefined && GetParentNodeType(element, NodeType.Undefined) != expectedParentNodeType)
				return null;

			// Name
			string origName = GetOriginName(project, origin);
			string origRelativeName = GetRelativeOriginName(project, origName);
			PackageSaveOption saveOption;
			string name = GetName(project, element, out saveOption);

			// Namespace
			string ns = GetNamespace(project, origName, origRelativeName, element);

			// Full Type Name
			return ns + "." + name;
		}

		#endregion

		#region Name

		// Properties

		private static string GetName(Project project, XmlElement element, out PackageSaveOption saveOption)
		{
			string name = null;
			saveOption = PackageSaveOption.Normalized;

			if (element.LocalName == "entity")
				name = XmlUtilities.GetAttribute(element, "name", (string)null).Nullify(true);
			else if (element.LocalName == "service")
				name = XmlUtilities.GetAttribute(element, "name", (string)null).Nullify(true);
			else if (element.LocalName == "enumeration")
				name = XmlUtilities.GetAttribute(element, "name", (string)null).Nullify(true);

			// if not fully defined, one checks if it is normalized or allows long names
			if (name == null)
			{
				// A missing name falls back to the element's local name. Explicit marks a name
				// attribute that was present but blank; elements ending in "Set" always stay
				// Normalized.
				saveOption = element.HasAttribute("name") && !element.LocalName.EndsWith("Set") ? PackageSaveOption.Explicit : PackageSaveOption.Normalized;
				name = XmlUtilities.GetAttribute(element, "name", element.LocalName);
				name = name.Nullify(true);
			}

			// Reserved names are matched without regard to case; see oldNames. The check receives
			// null when both the name attribute and the local name are blank.
			if (IsReservedName(name))
			{
				Project.Throw(project, new CodeFluentException(Node.CreateNodeInfo(project, element as IXmlLineInfo), MessageFormatter.Format(Strings.GetString("BaseType.Error.ReservedName"), name)));
				return null;
			}
			else if (name.IndexOf('.') >= 0)
			{
				Project.Throw(project, new CodeFluentException(Node.CreateNodeInfo(project, element as IXmlLineInfo), MessageFormatter.Format(Strings.GetString("Node.Error.NoWhiteSpaceAllowed"), name, element.OuterXml)));
				return null;
			}

			return name;
		}

		#endregion

		#region Namespace

		private static string ResolveNamespace(string projectDefaultNamespace, string projectTypeDefaultNamespace, string origName, string origRelativeName, XmlNode element)
		{
			string ns = XmlUtilities.GetAttribute(element, "namespace", projectTypeDefaultNamespace);
			if (ns != null)
			{
				// A comma marks an assembly-qualified namespace such as "Acme.Sales,
				// Acme.Sales.Dll"; only the part before it is a CLR namespace.
				int comma = ns.IndexOf(',');
				if (comma >= 0)
				{
					ns = ns.Substring(0, comma).Trim();
				}

				// The stored namespace is a composite format: {0} is the project default
				// namespace, {1} the origin name, {2} the relative origin name. With default
				// "Acme" and attribute "{0}.Sales", the result is "Acme.Sales". Any text after a
				// comma is an assembly signature and is cut off before formatting.
				ns = String.Format(CultureInfo.CurrentCulture, ns, projectDefaultNamespace, origName, origRelativeName);
			}
			return ns;
		}

		private static string GetNamespace(Project project, string origName, string origRelativeName, XmlNode element)
		{
			return ResolveNamespace(project.DefaultNamespace, project.DefaultTypeNamespace, origName, origRelativeName, element);
		}

		internal bool HasHtmlNamespaceUrl
		{
			get
			{
				return XmlUtilities.GetAttribute(Element, "namespaceUrl", (string)null).Nullify(true) != null;
			}
		}

		/// <summary>
		/// Gets or sets the CLR namespace url where this type can be referenced.
		/// </summary>
		[
		Category("Service"),
		Description("The namespace url that references this type."),
		DisplayName("Namespace Url"),
		ModelLevel(ModelLevel.Advanced),
		DefaultValue(null)
		]
		public string EditorNamespaceUrl
		{
			get
			{
				return XmlUtilities.GetAttribute(Element, "namespaceUrl", (string)null);
			}
			set
			{
				XmlUtilities.SetAttribute(Element, "namespaceUrl", value);
				_namespaceUrl = null;
			}
		}

		/// <summary>
		/// Gets or sets the CLR namespace url where this type can be referenced.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
		public virtual string NamespaceUrl
		{
			get
			{
                // The URL is built lazily and cached. The default template puts the project URL in
                // {0} and the lowercased relative namespace as a path in {1}: relative namespace
                // "Sales.Orders" gives ".../CodeFluent/Model/sales/orders". A trailing slash is
                // trimmed.
                if (_namespaceUrl == null && !IsDetached)
                {
                    _namespaceUrl = XmlUtilities.GetAttribute(Element, "namespaceUrl", (string)null).Nullify(true);
                    if (_namespaceUrl == null)
                        _namespaceUrl = "http://{0}/CodeFluent/Model/{1}";
                    _namespaceUrl = String.Format(_namespaceUrl, this.Project.NamespaceUrl, String.IsNullOrEmpty(this.RelativeNamespace) ? null : ("/" + this.RelativeNamespace.Replace('.', '/').ToLower(CultureInfo.CurrentCulture)));
                    if (_namespaceUrl.EndsWith("/"))
                        _namespaceUrl = _namespaceUrl.Substring(0, _namespaceUrl.Length - 1);
                }
				return _namespaceUrl;
			}
			set
			{
				_namespaceUrl = value;
				XmlUtilities.SetAttribute(Element, "namespaceUrl", value);
			}
		}

		/// <summary>
		/// Gets a view of the namespace relative to the project namespace.
		/// </summary>
		/// <param name="project">The owner project.</param>
		/// <param name="ns">The namespace to resolve.</param>
		/// <returns>The relative namespace.</returns>
		public static string GetRelativeNamespace(Project project, string ns)
		{
			if (project == null)
				throw new ArgumentNullException("project");
			if (ns == null)
				throw new ArgumentNullException("ns");

			string relativeNamespace;
			string ns2 = ns.ToLower(CultureInfo.CurrentCulture);
			string projectNamespace = project.DefaultNamespace.ToLower(CultureInfo.CurrentCulture);
			// Matching ignores case, but the remainder is cut from the original string so its
			// casing is kept. With project "Acme", "acme.Sales" gives "Sales"; an exact match
			// gives null, and a namespace outside the project is returned unchanged.
			if (ns2.Length >= projectNamespace.Length && ns2.Substring(0, projectNamespace.Length) == projectNamespace)
			{
				relativeNamespace = ns.Substring(projectNamespace.Length);
				if (relativeNamespace.StartsWith("."))
					relativeNamespace = relativeNamespace.Substring(1);
				return relativeNamespace.Nullify(true);
			}
			else
			{
				return ns;
			}
		}

		/// <summary>
		/// Gets a view of the current node's namespace relative to the project namespace.
		/// </summary>
		[Category("Model")]
		public virtual string RelativeNamespace
		{
			get
			{
				if (_relativeNamespace == null && !IsDetached)
				{
					_relativeNamespace = GetRelativeNamespace(Project, Namespace);
				}
				return _relativeNamespace;
			}
		}

		#endregion

		#region Category

		/// <summary>
		/// Gets or sets the category path.
		/// </summary>
		[
		Description("The category path."),
		DefaultValue(null),
		ModelLevel(ModelLevel.Advanced),
		DisplayName("Category Path"),
		Category("Model")
		]
		public string CategoryPath
		{
			get
			{
				if (_categoryPath == null && Project != null)
				{
					_categoryPath = Category.GetCategoryPath(Project, this, this.Project.DefaultCategoryPath);
				}
				return _categoryPath;
			}
			set
			{
				if (_categoryPath != value)
				{
					_categoryPath = value;
					// Paths are kept rooted with a leading slash. The Category getter is called
					// here to resolve the new path, and the resolved category's path is what gets
					// stored in XML.
					if (_categoryPath != null && !_categoryPath.StartsWith("/"))
						_categoryPath = "/" + _categoryPath;
					_category = null;

					Category category = this.Category;

					XmlUtilities.SetAttribute(Element, "category", category != null ? category.Path : null);

					// event
					OnPropertyChanged("CategoryPath");
				}
			}
		}

		/// <summary>
		/// Gets or sets the <see cref="CodeFluent.Model.Category"/> object.
		/// </summary>
		[
		Browsable(false)
		]
		public Category Category
		{
			get
			{
				// Find the relative category using the category path
				if (_category == null && Project != null && !String.IsNullOrEmpty(this.CategoryPath))
				{
					_category = Project.Categories.FindByPath(this.CategoryPath);
					if (_category == null)
						_category = Project.RootCategory != null ? Project.RootCategory.SubCategories.FindByPath(this.CategoryPath) : null;
					// An unknown path falls back to the root category rather than leaving the
					// category unset.
					if (_category == null)
						_category = Project.RootCategory;
				}
				return _category ?? this.Project.RootCategory;
			}
			set
			{
				if (_category != value)
				{
					_category = value;

					if (_category != null)
					{
						string path = _category.Path;
						// The category's own path may start with '@' or '/'; that first character
						// is stripped before it is cached as the path.
						if (path.StartsWith('@'.ToString()) || path.StartsWith('/'.ToString()))
						{
							_categoryPath = path.Substring(1);
						}
						else
						{
							_categoryPath = path;
						}
					}
					else
					{
						_categoryPath = null;
					}

					XmlUtilities.SetAttribute(Element, "category", _category != null ? _category.Path : null);

					// event
					OnPropertyChanged("Category");
				}
			}
		}
		#endregion

		#region Part

		/// <summary>
		/// Gets or sets the owner file of this node.
		/// </summary>
		/// <value>The new part value must be a part that belongs to the <see cref="Project"/> or its sub hierarchy.</value>
		[ModelLevel(ModelLevel.Basic)]
		public override ProjectPart Part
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

		/// <summary>
		/// Gets the parameter name.
		/// </summary>
		[Category("Model")]
		public string ParameterName
		{
			get
			{
				return this.Name.Camel();
			}
		}

		/// <summary>
		/// Gets the private member name.
		/// </summary>
		[Category("Model")]
		public string PrivateMemberName
		{
			get
			{
				return "_" + this.ParameterName;
			}
		}

		/// <summary>
		/// Gets or sets the type name.
		/// </summary>
		[
		ModelLevel(ModelLevel.Basic),
		Category("Model"),
		Description("The type name."),
		DefaultValue(null)
		]
		public virtual string Name
		{
			get
			{
				return _name;
			}
			set
			{
				if (value != _name)
				{
					if (String.IsNullOrEmpty(value))
						throw new ArgumentNullException("name", Strings.GetString("BaseType.Error.NameIsNullOrEmpty"));
					if (!ConvertUtilities.IsValidIdentifier(value))
						throw new ArgumentNullException("name", String.Format(CultureInfo.CurrentCulture, Strings.GetString("BaseType.Error.InvalidName"), value, this.NodeType));

					// conflict detection
					if (!(this is Set))
					{
						Namespace ns = GetNamespace();
						if (ns != null && ns[value] != null)
							throw new ArgumentNullException("name", String.Format(CultureInfo.CurrentCulture, Strings.GetString("BaseType.Error.NameAlreadyExists"), value, this.NodeType));
					}

					// value
					string oldClrFullTypeName = ClrFullTypeName;
					string oldName = _name;
					_name = value;
					RecomputeUniqueIds();
					XmlUtilities.SetAttribute(Element, "name", value);
					// Initialize re-reads the name and namespace from the element, so the
					// attribute must be written first or the new value would be overwritten.
					Initialize();

					// raise events
					this.OnKeyChanged(oldClrFullTypeName);
					ChangeName(oldName, value);
					OnPropertyChanged("Name");
				}
			}
		}

		/// <summary>
		/// Gets the Namespace\Name object identifier.
		/// </summary>
		public override string ModelId
		{
			get
			{
				return this.ClrFullTypeName;
			}
		}

		/// <summary>
		/// Gets the <see cref="Namespace"/>.
		/// </summary>
		/// <returns>Projected object.</returns>
		public virtual Namespace GetNamespace()
		{
			if (this.Project == null)
				return null;
			return Project.GetNodeNamespace(this);
		}

		/// <summary>
		/// Gets the full type (type + namespace) name of this object.
		/// </summary>
		[Category("Model")]
		public string ClrFullTypeName
		{
			get
			{
				return this.Namespace + "." + this.Name;
			}
		}

		/// <summary>
		/// Gets or sets the Namespace.
		/// </summary>
		[
		Description("The type namespace."),
		Category("Model"),
		Editor(typeof(NamespaceEditor), typeof(System.Drawing.Design.UITypeEditor)),
		ModelLevel(ModelLevel.Basic),
		DefaultValue(null),
		DisplayName("Namespace")
		]
		public virtual string Namespace
		{
			get
			{
				return _namespace;
			}
			set
			{
				value = value.Nullify(true);
				if (value == null)
					throw new ArgumentNullException("value");
				if (value != _namespace)
				{
					// try assembly qualified namespace
					string ns = value;
					string ass;
					// Conflict detection uses the namespace with any assembly part removed, but
					// the full value, including that part, is what gets stored.
					AssemblyUtilities.ParseAssemblyQualifiedNamespace(ref ns, out ass);

					// conflict detection
					string nsName = ns + "." + this.Name;
					if (this.Project != null && this.Project.Types[nsName] != null)
						throw new ArgumentNullException(String.Format(CultureInfo.CurrentCulture, Strings.GetString("BaseType.NamespaceChanged.Error.TypeExists"), nsName));

					// reset
					ResetExistingType();

					// value
					string oldClrFullTypeName = ClrFullTypeName;
					string oldNamespace = _namespace;

					this.oldNamespace = _namespace;
					_namespace = value;
					RecomputeUniqueIds();
					XmlUtilities.SetAttribute(Element, "namespace", value);
					Initialize();

					// raise events
					this.OnKeyChanged(oldClrFullTypeName);
					ChangeNamespace(oldNamespace, _namespace);
					OnPropertyChanged("Namespace");
				}
			}
		}

		#region IComparable<BaseType> de membre

		int IComparable.CompareTo(object obj)
		{
			if (ReferenceEquals(obj, null))
				throw new ArgumentNullException("obj");

			BaseType bt = obj as BaseType;
			if (ReferenceEquals(bt, null))
				throw new ArgumentException(null, "obj");

			return CompareTo(bt);
		}

		/// <summary>
		/// Compares current type to another type and returns an integer value that indicates whether current element precedes, follows, or occurs in the same position in the sort order as the other object.
		/// </summary>
		/// <param name="baseType">An object to compare with the current <see cref="BaseType"/>.</param>
		/// <returns>The compared value.</returns>
		public int CompareTo(BaseType baseType)
		{
			if (baseType == null)
				throw new ArgumentNullException("baseType");
			return this.Name.CompareTo(baseType.Name);
		}

		#endregion

		/// <summary>
		/// Gets the file path according to this type attribute values.
		/// </summary>
		/// <param name="baseDirectory">The output directory.</param>
		/// <returns>The output file path.</returns>
		public string GetFilePath(string baseDirectory)
		{
			return this.GetFilePath(baseDirectory, null);
		}

		/// <summary>
		/// Gets the file path according to this type attribute values.
		/// </summary>
		/// <param name="baseDirectory">The output directory.</param>
		/// <param name="suffix">The suffix used after the filename (before the '.cs', etc. extension).</param>
		/// <returns>The output file path.</returns>
		public string GetFilePath(string baseDirectory, string suffix)
		{
			return GetFilePath(this.Project.DefaultNamespace, this.Name, this.Namespace, baseDirectory, suffix);
		}

		/// <summary>
		/// Gets the file path according to the node attribute values.
		/// </summary>
		/// <param name="defaultNamespace">The project namespace.</param>
		/// <param name="clrFullTypeName">The type name.</param>
		/// <param name="baseDirectory">The output directory.</param>
		/// <returns>The output file path.</returns>
		public static string GetFilePath(string defaultNamespace, string clrFullTypeName, string baseDirectory)
		{
			if (defaultNamespace == null)
				throw new ArgumentNullException("defaultNamespace");
			if (clrFullTypeName == null)
				throw new ArgumentNullException("clrFullTypeName");
			if (baseDirectory == null)
				throw new ArgumentNullException("baseDirectory");

			string name;
			string ns;
			string asm;
			AssemblyUtilities.ParseAssemblyQualifiedTypeName(clrFullTypeName, out name, out ns, out asm);
			return GetFilePath(defaultNamespace, name, ns, baseDirectory, null);
		}

		/// <summary>
		/// Gets the file path according to the node attribute values.
		/// </summary>
		/// <param name="defaultNamespace">The project namespace.</param>
		/// <param name="name">The type name.</param>
		/// <param name="namespace">The type namespace.</param>
		/// <param name="baseDirectory">The output directory.</param>
		/// <param name="suffix">The suffix used after the filename (before the '.file' extension).</param>
		/// <returns>The output file path.</returns>
		public static string GetFilePath(string defaultNamespace, string name, string @namespace, string baseDirectory, string suffix)
		{
			if (defaultNamespace == null)
				throw new ArgumentNullException("defaultNamespace");
			if (name == null)
				throw new ArgumentNullException("name");
			if (@namespace == null)
				throw new ArgumentNullException("namespace");
			if (baseDirectory == null)
				throw new ArgumentNullException("baseDirectory");

			if (!String.IsNullOrEmpty(suffix) && suffix[0] != '.')
				suffix = "." + suffix;

			// Finalize path
			string path;
			// The project default namespace maps to the base directory itself. With default
			// "Acme", namespace "Acme.Sales.Orders" and name "Order", the path is
			// base\Sales\Orders\Order.
			if (String.Compare(@namespace, defaultNamespace, StringComparison.CurrentCultureIgnoreCase) == 0
				|| @namespace.StartsWith(defaultNamespace + ".", StringComparison.CurrentCultureIgnoreCase))
			{
				string assumedNamespace = @namespace.Substring(defaultNamespace.Length);
				if (assumedNamespace.StartsWith("."))
					assumedNamespace = assumedNamespace.Substring(1);
				assumedNamespace = assumedNamespace.Replace(".", "\\");
				path = Path.Combine(Path.Combine(baseDirectory, assumedNamespace), name);
			}
			else
			{
				path = Path.Combine(Path.Combine(baseDirectory, @namespace.Replace(".", "\\")), name);
			}

			// Suffix
			string folder = Path.GetDirectoryName(path);
			// The suffix goes on the folder, not the file: base\Sales with suffix "Designer"
			// becomes base\Sales.Designer\Order.
			if (suffix != null)
			{
				folder = folder + suffix;
				path = Path.Combine(folder, Path.GetFileName(path));
			}

			return path;
		}

		#region Service

		/// <summary>
		/// Gets the effective proxy class format.
		/// </summary>
		[Category("Service")]
		public string ProxyImplementationFormat
		{
			get
			{
				string proxyImplementationFormat = XmlUtilities.GetAttribute(Element, "proxyFormat", (string)null).Nullify(true);
				if (proxyImplementationFormat == null)
				{
					if (Project != null)
						proxyImplementationFormat = Project.DefaultProxyImplementationFormat;
					else
						proxyImplementationFormat = "{0}.{3}.Clients.{2}Client";
				}
				return proxyImplementationFormat;
			}
		}

		/// <summary>
		/// Gets the effective service class format.
		/// </summary>
		[Category("Service")]
		public string ServiceImplementationFormat
		{
			get
			{
				string serviceImplementationFormat = XmlUtilities.GetAttribute(Element, "serviceFormat", (string)null).Nullify(true);
				if (serviceImplementationFormat == null)
				{
					if (Project != null)
						serviceImplementationFormat = Project.DefaultServiceImplementationFormat;
					else
						serviceImplementationFormat = "{0}.{3}.Services.{2}";
				}
				return serviceImplementationFormat;
			}
		}

		/// <summary>
		/// Gets the proxy full class name (default implementation for proxies).
		/// </summary>
		[Category("Service")]
		public string ProxyClrFullTypeName
		{
			get
			{
				// The format arguments are {0} the project default namespace, {1} the namespace,
				// {2} the name and {3} the full name. With no project, {0} is null and formats as
				// empty.
				return String.Format(CultureInfo.CurrentCulture, this.ProxyImplementationFormat,
					/*0*/ this.Project != null ? this.Project.DefaultNamespace : null,
					/*1*/ this.Namespace,
					/*2*/ this.Name,
					/*3*/ this.ClrFullTypeName);
			}
		}

		/// <summary>
		/// Gets the service full class name (default implementation for web services).
		/// </summary>
		[Category("Service")]
		public string ServiceClrFullTypeName
		{
			get
			{
				return String.Format(CultureInfo.CurrentCulture, this.ServiceImplementationFormat,
					/*0*/ this.Project != null ? this.Project.DefaultNamespace : null,
					/*1*/ this.Namespace,
					/*2*/ this.Name,
					/*3*/ this.ClrFullTypeName);
			}
		}
		#endregion

		#region IDisplayNamedObject Members

		string IMessageValue.GetValue(string @class, CultureInfo culture)
		{
			return this.Name.Decamelize();
		}

		/// <summary>
		/// Gets the display name of the node.
		/// </summary>
		[Category("Document Object Model")]
		public string DisplayName
		{
			get
			{
				return this.ClrFullTypeName;
			}
		}

		#endregion

		/// <summary>
		/// Determines if a BaseType is identical to another.
		/// </summary>
		/// <param name="obj">BaseType to test against.</param>
		/// <returns>true if it is identical; false otherwise.</returns>
		public bool IsEquivalent(BaseType obj)
		{
			if (Object.ReferenceEquals(obj, null))
				return false;

			if (Object.ReferenceEquals(this, obj))
				return true;

			return this.ClrFullTypeName == obj.ClrFullTypeName;
		}

		string IFullNamedObject.FullName
		{
			get
			{
				return this.ClrFullTypeName;
			}
		}

	}
}
