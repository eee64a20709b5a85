/*
 * Represents a pattern element in the project tree, keyed by its namespace URI. Its name,
 * namespace URI, preferred prefix and step are read lazily from its own attributes, and when those
 * are missing they come from an implementation document. That document is built from a type
 * implementing IProjectTemplate, from a default template, from a shared part model or from a file
 * on disk. Loading from XML fills the Descriptor and RendererDescriptor collections, and an import
 * or compiled pattern also pulls messages and descriptors from its implementation element. Import
 * patterns act as links, so Write and WriteChildNodes emit nothing for them.
 */
namespace GalreTo.Model.Design
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Xml;
	using System.Xml.Schema;
	using System.Xml.Serialization;
	using GalreTo.Runtime.Utilities;
	using GalreTo.Model.Common;
	using GalreTo.Model.Common.Design;
	using GalreTo.Model.Common.Naming;
	using GalreTo.Model.Packaging;
	using GalreTo.Runtime.Design;
	using GalreTo.Runtime;

	/// <summary>
	/// Element that represent a pattern.
	/// </summary>
	[DebuggerDisplay("NamespaceUri={NamespaceUri} Name={Name}")]
	public sealed class Pattern : KeyNode<string>, IDisplayNamedObject, IEditableNamedObject, IDescribable
	{
		/// <summary>
		/// Returned by ElementName as the XML element name for every pattern.
		/// </summary>
		internal const string PatternElementName = "pattern";
		/// <summary>
		/// Set only by InternalLoadChildNodes from the implementation element; while it is null,
		/// Step falls back to attributes.
		/// </summary>
		private ImportStep? _step;
		/// <summary>
		/// Next index for any child that is neither a Descriptor nor a RendererDescriptor;
		/// GetNextIndex post-increments it.
		/// </summary>
		private int _messageCount;
		/// <summary>
		/// Descriptors and renderer descriptors keep separate index sequences; LoadDescriptor,
		/// LoadRendererDescriptor and GetNextIndex all post-increment these counters.
		/// </summary>
		private int _descriptorCount;
		private int _rendererDescriptorCount;

		/// <summary>
		/// Initializes a new instance of the <see cref="Pattern"/> class.
		/// </summary>
		/// <param name="parent">The parent node.</param>
		/// <param name="realIndex">The index of the node.</param>
		/// <param name="element">The bind element.</param>
		internal Pattern(Node parent, int realIndex, XmlElement element)
			: base(parent, realIndex, element)
		{
			// The counters are reset before loading because InternalLoadChildNodes assigns indexes
			// from them.
			_descriptorCount = 0;
			_rendererDescriptorCount = 0;
			
			// Both collections must exist before InternalLoadChildNodes runs, since loading adds
			// to them.
			Descriptors = new DescriptorCollection(this);
			RendererDescriptors = new RendererDescriptorCollection(this);

			// Besides the element's own children, this may read PartPath, TypeName and Name and
			// load the implementation document.
			InternalLoadChildNodes();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Pattern"/> class.
		/// </summary>
		public Pattern()
		{
			_descriptorCount = 0;
			_rendererDescriptorCount = 0;

			Descriptors = new DescriptorCollection(this);
			RendererDescriptors = new RendererDescriptorCollection(this);

			// A pattern built without XML gets UndefinedName, so the Name getter never tries to
			// resolve it, and WriteAttributes leaves that placeholder out.
			_name = UndefinedName;
		}

		/// <summary>
		/// Returns pattern namespace uri.
		/// </summary>
		public override string Key
		{
			get
			{
				// Reading the key can trigger the full NamespaceUri resolution, including loading
				// the implementation document.
				return NamespaceUri;
			}
		}

		#region Xml Management

		/// <summary>
		/// Occurs when a node is about to be added to child nodes of the parent.
		/// </summary>
		/// <param name="child">The node to be added.</param>
		/// <returns><c>True</c> if the node needs to be automatically saved.</returns>
		protected internal override bool AddingChildNode(Node child)
		{
			// Descriptor children go into the typed collection, and returning true asks for an
			// automatic save; every other kind is handled by the base class.
			Descriptor descriptor = child as Descriptor;

			if (descriptor != null)
			{
				Descriptors.Add(descriptor);
				return true;
			}

			RendererDescriptor rendererDescriptor = child as RendererDescriptor;

			if (rendererDescriptor != null)
			{
				RendererDescriptors.Add(rendererDescriptor);
				return true;
			}

			return base.AddingChildNode(child);
		}
		
		/// <summary>
		/// Occurs when a node is about to be removed from child nodes of the parent.
		/// </summary>
		/// <param name="child">The node to be removed.</param>
		/// <returns><c>True</c> if the node needs to be automatically saved.</returns>
		protected internal override bool RemovingChildNode(Node child)
		{
			// Mirrors AddingChildNode: descriptors and renderer descriptors leave their typed
			// collections, and the rest goes to the base class.
			Descriptor descriptor = child as Descriptor;

			if (descriptor != null)
			{
				Descriptors.Remove(descriptor);
				return true;
			}

			RendererDescriptor rendererDescriptor = child as RendererDescriptor;

			if (rendererDescriptor != null)
			{
				RendererDescriptors.Remove(rendererDescriptor);
				return true;
			}

			return base.RemovingChildNode(child);
		}

		internal override int GetNextIndex(Node child)
		{
			// Each kind counts on its own. For example, after two descriptors are loaded the next
			// descriptor gets 2, while the first renderer descriptor still gets 0.
			if (child is Descriptor)
			{
				return _descriptorCount++;
			}

			if (child is RendererDescriptor)
			{
				return _rendererDescriptorCount++;
			}

			return _messageCount++;
		}

		/// <summary>
		/// Ensures that all child elements are loaded.
		/// </summary>
		protected internal override void EnsureChildNodes()
		{
			// The base children come first, then the two typed collections are merged into
			// ChildNodes.
			base.EnsureChildNodes();

			ChildNodes.EnsureChildNodes(Descriptors);
			ChildNodes.EnsureChildNodes(RendererDescriptors);
		}

		/// <summary>
		/// Determines if the node can have messages.
		/// </summary>
		protected internal override bool CanHaveMessages
		{
			get
			{
				// Always true, so message children are accepted; Description reads its text from
				// them.
				return true;
			}
		}

		/// <summary>
		/// Returns the name of the xml element.
		/// </summary>
		/// <returns>Name of the xml element.</returns>
		public override string ElementName
		{
			get
			{
				return PatternElementName;
			}
		}

		#endregion

		#region Hide Elements

        /// <summary>
        /// Hide property.
        /// </summary>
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

        /// <summary>
        /// Hide property.
        /// </summary>
		[Browsable(false)]
        public override GalreTo.Model.AttributeCollection Attributes
        {
            get
            {
                return base.Attributes;
            }
        }

		#endregion

		#region Properties

		/// <summary>
		/// Returns the display name of the pattern.
		/// </summary>
		[Category("Document Object Model")]
		public string DisplayName
		{
			get
			{
				// Same as Name, so it goes through the same lazy resolution.
				return this.Name;
			}
		}

		/// <summary>
		/// Returns the id of the pattern.
		/// </summary>
		public override string ModelId
		{
			get
			{
				// Same value as Key, so the model id and the key stay identical.
				return NamespaceUri;
			}
		}

        /// <summary>
        /// Returns the pattern type.
        /// </summary>
        public override NodeType NodeType
        {
            get
            {
                return NodeType.Pattern;
            }
        }

		/// <summary>
		/// Description.
		/// </summary>
		[ModelLevel(ModelLevel.Default)]
		[Description("Describes the aspect.")]
		[Category("Model")]
		[DisplayName("Description")]
		public string Description
		{
			get
			{
				// Returns the value of the first message whose class is CodeDocClassName, or null
				// when there is none.
				foreach (Message message in Messages)
				{
					if (message.Class == Message.CodeDocClassName)
					{
						return message.Value;
					}
				}

				return null;
			}
		}

		/// <summary>
		/// Null means not resolved yet. The setter clears it so the next read picks up the
		/// attribute it wrote.
		/// </summary>
		private string _name;

		/// <summary>
		/// Name field
		/// </summary>
		[DisplayName("Name")]
		[Category("Model")]
		[ReadOnly(true)]
		[ModelLevel(ModelLevel.Default)]
		[Description("Defines the aspect name.")]
		public string Name
		{
			get
			{
				// Resolution order: the name attribute, then the part file name, then the
				// implementation element when there is no part path, then the type name.
				if (_name == null)
				{
					_name = XmlUtilities.GetAttribute<string>(Element, ProjectConstants.NameAttribute, null);

					// Name cannot be null but it may be lazy
					if (_name == null && !IsDetached && !string.IsNullOrEmpty(PartPath))
					{
						// For example, PartPath "C:\p\My.Patterns.Audit.xml" gives
						// "My.Patterns.Audit", and the text after the last dot, "Audit", is
						// returned. A name without a dot is returned whole, and neither result is
						// cached.
						string fileName = System.IO.Path.GetFileNameWithoutExtension(PartPath);
						const char Index = '.';

						int index = fileName.LastIndexOf(Index);

						if (index < 0)
						{
							return fileName;
						}

						return fileName.Substring(index + 1);
					}

					// get name from model if referenced
					if (_name == null && PartPath == null)
					{
						// A null path makes the implementation come from the TypeName type or from
						// the default template; errors are not raised here.
						XmlElement child = GetPatternImplementationElement(null, false);

						if (child != null)
						{
							_name = XmlUtilities.GetAttribute<string>(child, ProjectConstants.NameAttribute, null);
						}
					}

					// try getting from type name
					if (_name == null)
					{
						string typeName = XmlUtilities.GetAttribute<string>(Element, ProjectConstants.TypeNameAttribute, null);

						if (!string.IsNullOrEmpty(typeName))
						{
							// The name derived from the type name is returned without being stored
							// in _name.
							return AssemblyUtilities.GetName(typeName);
						}
					}
				}

				return _name;
			}
			set
			{
				// The comparison uses the resolved Name, so assigning the current value, even a
				// derived one, writes nothing.
				if (Name == value)
				{
					return;
				}

				// Null and empty names are both rejected with ArgumentNullException.
				if (string.IsNullOrEmpty(value))
				{
					throw new ArgumentNullException(ProjectConstants.NameAttribute, DesignResources.NameCannotBeNull);
				}

				XmlUtilities.SetAttribute(Element, ProjectConstants.NameAttribute, value);

				// The cache is cleared rather than set, so the next read re-resolves from the
				// attribute just written.
				_name = null;
			}
		}

		/// <summary>
		/// Null until resolved from the element's attribute or from the implementation element.
		/// </summary>
		private string _preferredPrefix;
		/// <summary>
		/// Set to true when exactly one pattern element matched in an implementation document;
		/// nothing here sets it back to false.
		/// </summary>
		private bool _isMatched;

		/// <summary>
		/// Gets a value indicating whether the pattern's implementation was found: exactly one pattern element matched
		/// in its implementation document.
		/// </summary>
		[Browsable(false)]
		internal bool IsMatched
		{
			get { return _isMatched; }
		}
		/// <summary>
		/// Preferred prefix.
		/// </summary>
		[DisplayName("Preferred Prefix")]
		[Category("Model")]
		[ReadOnly(true)]
		[ModelLevel(ModelLevel.Default)]
		[Description("Defines the aspect preferred Xml prefix.")]
		public string PreferredPrefix
		{
			get
			{
				if (_preferredPrefix == null)
				{
					// The element's own attribute wins; otherwise the prefix is taken from the
					// implementation element found with a null path.
					_preferredPrefix = XmlUtilities.GetAttribute<string>(Element, ProjectConstants.PreferredPrefixAttribute, null);

					if (_preferredPrefix == null)
					{
						XmlElement child = GetPatternImplementationElement(null, false);

						if (child != null)
						{
							_preferredPrefix = XmlUtilities.GetAttribute<string>(child, ProjectConstants.PreferredPrefixAttribute, null);
						}
					}
				}

				return _preferredPrefix;
			}
			set
			{
				if (value != _preferredPrefix)
				{
					// The cache and the attribute are updated together, and only when the value
					// differs from the cache.
					_preferredPrefix = value;
					XmlUtilities.SetAttribute(Element, ProjectConstants.PreferredPrefixAttribute, value);
				}
			}
		}

		private XmlElement GetPatternImplementationElement(string path, bool throwError)
		{
			// The document starts as a line-info document. It is replaced when a template produces
			// one or a shared part document exists.
			XmlDocument document = new GalreTo.Runtime.Utilities.XmlLineInfoDocument();

			try
			{
				// With a null path the document comes from TypeName's type, or from the default
				// template when there is no type. With a path, the package part's in-memory model
				// document is used first, and otherwise the file is loaded.
				if (path == null)
				{
					string typeName = XmlUtilities.GetAttribute<string>(Element, ProjectConstants.TypeNameAttribute, null);

					if (typeName != null)
					{
						Type type;

						// The second argument to AssemblyUtilities.GetType depends on whether the
						// project's load options include CreateInstances.
						if (this.Project != null && (this.Project.LoadOptions & ProjectLoadOptions.CreateInstances) == ProjectLoadOptions.CreateInstances)
						{
							type = AssemblyUtilities.GetType(typeName, false);
						}
						else
						{
							type = AssemblyUtilities.GetType(typeName, true);
						}

						if (type != null)
						{
							// The type must implement IProjectTemplate. Otherwise the cast throws,
							// and the catch below reports it as a load failure.
							IProjectTemplate template = (IProjectTemplate)Activator.CreateInstance(type);

							document = template.Run(null);
						}
						else
						{
							document.LoadXml(CodeFluentConstants.DefaultPatternTemplate);
						}
					}
					else
					{
						document.LoadXml(CodeFluentConstants.DefaultPatternTemplate);
					}
				}
				else
				{
					XmlDocument sharedDocument = null;

					if (this.Project != null && this.Project.Package != null)
					{
						ProjectPart part = this.Project.Package.Parts[path] as ProjectPart;

						if (part != null)
						{
							// When the path names a ProjectPart of the package, its ModelDocument
							// is used instead of reading the file again.
							sharedDocument = part.ModelDocument;
						}
					}

					if (sharedDocument != null)
					{
						document = sharedDocument;
					}
					else
					{
						if (this.Project != null && this.Project.Package != null && this.Project.Package.WrapSharingViolations)
						{
							// When the package asks for it, the file load runs inside
							// IOUtilities.WrapSharingViolations.
							IOUtilities.WrapSharingViolations(delegate()
							{
								document.Load(path);
							});
						}
						else
						{
							document.Load(path);
						}
					}
				}
			}
			catch (Exception e)
			{
				// Any failure while getting the document is handed to Project.Throw. The null
				// return covers the case where that call returns.
				Project.Throw(this.Project, new CodeFluentException(this, StringUtilities.Format(DesignResources.CouldNotLoadPattern, path), e));
				return null;
			}

			// throwError only affects how the pattern element is chosen, not how the document is
			// loaded.
			return GetPatternImplementationElementFromXmlDocument(document, path, throwError);
		}

		/// <summary>
		/// Determines if the pattern has import type.
		/// </summary>
		internal bool HasImportType
		{
			get
			{
				// True for system patterns, or when the name or namespace URI contains
				// ImportPatternName as a substring.
				if (IsSystem)
				{
					return true;
				}

				if (Name != null && Name.IndexOf(ProjectConstants.ImportPatternName) >= 0)
				{
					return true;
				}

				if (NamespaceUri != null && NamespaceUri.IndexOf(ProjectConstants.ImportPatternName) >= 0)
				{
					return true;
				}

				return false;
			}
		}

		private XmlElement GetPatternImplementationElementFromXmlDocument(XmlDocument document, string path, bool throwError)
		{
			// Exactly one match yields that element and sets _isMatched. Zero or several matches
			// return the document root when throwError is false, or report an error and return
			// null when it is true.
			XmlNodeList children = document.SelectNodes(ProjectConstants.PatternElementPath, Constants.CodeFluentNamespaceManager);

			if (children.Count == 1)
			{
				_isMatched = true;
				return children[0] as XmlElement;
			}
			else
			{
				if (!throwError)
				{
					return document.DocumentElement;
				}

				// The error message depends on whether the document came from a type or template
				// (null path) or from a file.
				if (path == null)
				{
					Project.Throw(this.Project, new CodeFluentException(this, DesignResources.NamespaceUriRequiredOnPatternDeclaration));
				}
				else
				{
					Project.Throw(this.Project, new CodeFluentException(this, StringUtilities.Format(DesignResources.XPathReturnedWrongResultOnPatternImplementationOf01, path)));
				}
			}

			return null;
		}

		private string GetNamespaceUri(string path, XmlElement element)
		{
			// A missing element gives null silently, while a present element with an empty
			// namespaceUri is reported.
			if (element == null)
			{
				return null;
			}

			string value = XmlUtilities.GetAttribute<string>(element, ProjectConstants.NamespaceUri, null);

			if (string.IsNullOrEmpty(value))
			{
				if (path == null)
				{
					// CloneNode(false) is shallow, so the message shows only the element's start
					// tag and attributes, not its subtree.
					Project.Throw(this.Project, new CodeFluentException(this, StringUtilities.Format(DesignResources.NamespaceUriCannotBeEmptyOn01, element.CloneNode(false).OuterXml)));
				}
				else
				{
					Project.Throw(this.Project, new CodeFluentException(this, StringUtilities.Format(DesignResources.NamespaceUriCannotBeEmptyOnPathAnd01, path, element.CloneNode(false).OuterXml)));
				}

				return null;
			}

			return value;
		}

		/// <summary>
		/// Null until resolved. The setter and InternalLoadChildNodes assign it directly.
		/// </summary>
		private string _namespaceUri;

		/// <summary>
		/// NamespaceUri property.
		/// </summary>
		[Category("Model")]
		[ModelLevel(ModelLevel.Default)]
		[Description("Defines the aspect Xml namespace. This must be globally unique. It must only be set when defining the pattern implementation.")]
		[DisplayName("Namespace Uri")]
		[ReadOnly(true)]
		public string NamespaceUri
		{
			get
			{
				if (_namespaceUri == null)
				{
					// Resolution order: the element's own attribute, then the implementation
					// element reached through PartPath. If both fail, an error is reported.
					_namespaceUri = XmlUtilities.GetAttribute<string>(Element, ProjectConstants.NamespaceUri, null);

					if (_namespaceUri == null)
					{
						_namespaceUri = GetNamespaceUri(PartPath, GetPatternImplementationElement(PartPath, false));

						if (_namespaceUri == null)
						{
							Project.Throw(this.Project, new CodeFluentException(this, StringUtilities.Format(DesignResources.CouldNotGetXmlNamespaceOnPatternElement01, Node.GetElementTrace(Element))));
						}
					}
				}

				return _namespaceUri;
			}
			set
			{
				if (value != _namespaceUri)
				{
					// The previous key is kept so OnKeyChanged receives both old and new values.
					string oldKey = _namespaceUri;

					XmlUtilities.SetAttribute(Element, ProjectConstants.NamespaceUri, value);

					// The cache is updated before the notifications below, so handlers that read
					// NamespaceUri or Key see the new value.
					_namespaceUri = value;

					RecomputeModelCheckSumInBackground();

					OnKeyChanged(oldKey);

					OnPropertyChanged("NamespaceUri");
				}
			}
		}

		/// <summary>
		/// Step property.
		/// </summary>
		[Category("Model")]
		[ModelLevel(ModelLevel.Default)]
		[DisplayName("Step")]
		[Description("Defines the inference step.")]
		[ReadOnly(true)]
		[ModelValue(ImportStep.Start)]
		public ImportStep Step
		{
			get
			{
				// Resolution order: the value captured during loading, the element's step
				// attribute, the implementation element, and finally ImportStep.Start.
				if (_step != null)
				{
					return _step.Value;
				}
				else if (Element != null && Element.HasAttribute(ProjectConstants.StepAttribute))
				{
					return XmlUtilities.GetAttribute<ImportStep>(Element, ProjectConstants.StepAttribute, ImportStep.Start);
				}
				else
				{
					XmlElement child = GetPatternImplementationElement(null, false);

					if (child == null)
					{
						return ImportStep.Start;
					}

					return XmlUtilities.GetAttribute<ImportStep>(child, ProjectConstants.StepAttribute, ImportStep.Start);
				}
			}
			set
			{
				// The value is compared with the resolved Step, and only the attribute is written,
				// as the enum's string form.
				if (Step != value)
				{
					XmlUtilities.SetAttribute(Element, ProjectConstants.StepAttribute, value.ToString());
				}
			}
		}

		/// <summary>
		/// TypeName property.
		/// </summary>
		[Category("Model")]
		[ModelLevel(ModelLevel.Default)]
		[ModelValue(null)]
		[Description("Defines a Clr full type name if the aspect is defined in an assembly instead of an Xml part file. The type must implement the IProjectTemplate interface.")]
		[DisplayName("Type Name")]
		[ReadOnly(true)]
		public string TypeName
		{
			get
			{
				// Read straight from the element each time, without caching.
				return XmlUtilities.GetAttribute<string>(Element, "typeName", null);
			}
			set
			{
				XmlUtilities.SetAttribute(Element, "typeName", value);
			}
		}

		/// <summary>
		/// OutputPath property.
		/// </summary>
		[Category("Model")]
		[ModelLevel(ModelLevel.Advanced)]
		[ModelValue(null)]
		[Description("Defines an Xml file path where the result of aspect fusion will be copied over. Used only for debugging purposes.")]
		[DisplayName("Output Path")]
		public string OutputPath
		{
			get
			{
				// Stored and read as a plain attribute, without path resolution.
				return XmlUtilities.GetAttribute<string>(Element, "outputPath", null);
			}
			set
			{
				XmlUtilities.SetAttribute(Element, "outputPath", value);
			}
		}

		/// <summary>
		/// UIEnabled property.
		/// </summary>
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

		/// <summary>
		/// IsCompiled property.
		/// </summary>
		[Description("Determines if the aspect is located in an assembly as a .NET type. Such a type must implement the IProjectTemplate interface.")]
		[Category("Model")]
		[ModelLevel(ModelLevel.Default)]
		[DisplayName("Is Compiled")]
		public bool IsCompiled
		{
			get
			{
				// True when a type name is set or the part path has a .dll extension, compared
				// case-insensitively; "Lib.DLL" counts.
				if (!string.IsNullOrEmpty(this.TypeName))
				{
					return true;
				}

				if (this.PartPath == null)
				{
					return false;
				}

				string extension = System.IO.Path.GetExtension(this.PartPath);

				return (extension != null) && (string.Compare(extension, ".dll", StringComparison.OrdinalIgnoreCase) == 0);
			}
		}

		/// <summary>
		/// IsSystem property.
		/// </summary>
		[Description("Determines if the aspect is provided with CodeFluent Entities.")]
		[Category("Model")]
		[DisplayName("Is System")]
		[ModelLevel(ModelLevel.Default)]
		public bool IsSystem
		{
			get
			{
				// Uses the resolved PartPath, or else the declaring part's absolute file path,
				// with environment variables expanded before comparing.
				string path = this.PartPath;

				if (this.PartPath == null)
				{
					if (this.Part == null)
					{
						return false;
					}

					path = this.Part.AbsoluteFilePath;
				}

				path = ConvertUtilities.ExpandEnvironmentVariables(path);

				if (path == null)
				{
					return false;
				}

				// The path counts as system when it lies under the project's patterns path or
				// under either environment variable's directory.
				if (!string.IsNullOrEmpty(Project.CodeFluentPatternsPath) && IOUtilities.PathIsChild(Project.CodeFluentPatternsPath, path))
				{
					return true;
				}

				string value = Environment.GetEnvironmentVariable(ProjectConstants.CodeFluentPatternsPathVariableName);

				if (!string.IsNullOrEmpty(value) && IOUtilities.PathIsChild(value, path))
				{
					return true;
				}

				value = Environment.GetEnvironmentVariable(ProjectConstants.CodeFluentVariableName);

				if (!string.IsNullOrEmpty(value) && IOUtilities.PathIsChild(value, path))
				{
					return true;
				}

				return false;
			}
		}

		/// <summary>
		/// IsImport property.
		/// </summary>
		[ModelLevel(ModelLevel.Default)]
		[Category("Model")]
		[Description("Determines if this element corresponds to a pattern reference or pattern implementation and the pattern is not compiled in an external assembly.")]
		[DisplayName("Is Import")]
		public bool IsImport
		{
			get
			{
				// True when the path attribute exists and ConvertUtilities.Nullify leaves it
				// non-null.
				return ConvertUtilities.Nullify(XmlUtilities.GetAttribute<string>(Element, "path", null), true) != null;
			}
		}

		/// <summary>
		/// The part of the pattern. The part may be in another CMP project/MSBUILD.
		/// </summary>
		[ModelLevel(ModelLevel.Default)]
		[ReadOnly(true)]
		[DisplayName("Project Path")]
		[Category("Model")]
		[Description("Defines the associated part. If empty, the associated part is the declaring part.")]
		[DefaultValue(null)]
		public ProjectPart ProjectPart
		{
			get
			{
				// Looks up the resolved PartPath in the package parts. It returns null when the
				// project, package or path is missing, or when the part is not a ProjectPart.
				if (this.Project == null || this.Project.Package == null || this.PartPath == null)
				{
					return null;
				}

				return this.Project.Package.Parts[this.PartPath] as ProjectPart;
			}
		}

		private string _partPath;

		/// <summary>
		/// The part path to the pattern. The part may be in another CMP project/MSBUILD.
		/// </summary>
		[ModelLevel(ModelLevel.Default)]
		[ReadOnly(true)]
		[Description("Defines the associated part path. If empty, the associated part is the declaring part.")]
		[DefaultValue(null)]
		[DisplayName("Part Path")]
		[Category("Model")]
		public string PartPath
		{
			get
			{
				if (_partPath == null)
				{
					// The raw path attribute can hold a {0} placeholder filled with the project's
					// default namespace: "{0}.Audit.xml" with namespace "Sample" becomes
					// "Sample.Audit.xml".
					_partPath = XmlUtilities.GetAttribute<string>(Element, ProjectConstants.PathAttribute, null);

					if (_partPath != null)
					{
						_partPath = string.Format(_partPath, this.Project != null ? this.Project.DefaultNamespace : null);
					}

					if (_partPath != null)
					{
						string path = _partPath;

						// Probing order: the path as given, then relative to the declaring part's
						// directory, then relative to the package directory. The last candidate is
						// kept even if no file exists there.
						if (!IOUtilities.FileExists(path) && this.Part != null)
						{
							path = System.IO.Path.Combine(this.Part.DirectoryPath, _partPath);

							if (!IOUtilities.FileExists(path) && this.Project != null && this.Project.Package != null)
							{
								path = System.IO.Path.Combine(this.Project.Package.DirectoryPath, _partPath);
							}
						}

						_partPath = path;
					}
				}

				return _partPath;
			}
			set
			{
				if (value != _partPath)
				{
					// The setter stores the value unformatted and unprobed, then resolves the
					// namespace from the new implementation. Assigning it through the NamespaceUri
					// setter triggers key and property notifications.
					XmlUtilities.SetAttribute(Element, ProjectConstants.PathAttribute, value);

					_partPath = value;

					NamespaceUri = GetNamespaceUri(_partPath, GetPatternImplementationElement(_partPath, false));
				}
			}
		}

		#endregion

		#region Children
		private DescriptorCollection _descriptors;

		/// <summary>
		/// Descriptors property.
		/// </summary>
		[DisplayName("Descriptors")]
		[ModelLevel(ModelLevel.Default)]
		[Category("Design")]
		[Description("Defines the collection of descriptors defined in the aspect.")]
		public DescriptorCollection Descriptors
		{
			get
			{
				// Created in the constructors; the setter is private, so the collection instance
				// never changes afterwards.
				return _descriptors;
			}
			private set
			{
				_descriptors = value;
			}
		}

		private RendererDescriptorCollection _rendererDescriptors;

		/// <summary>
		/// RendererDescriptors property.
		/// </summary>
		[DisplayName("Renderer Descriptors")]
		[ModelLevel(ModelLevel.Default)]
		[Category("Design")]
		[Description("Defines the collection of renderer descriptors defined in the aspect.")]
		public RendererDescriptorCollection RendererDescriptors
		{
			get
			{
				return _rendererDescriptors;
			}
			private set
			{
				_rendererDescriptors = value;
			}
		}
		#endregion

		#region Load
		/// <summary>
		/// Exposes the typed collections through IDescribable as plain enumerables.
		/// </summary>
		IEnumerable<Descriptor> IDescribable.Descriptors
		{
			get
			{
				return this.Descriptors;
			}
		}

		IEnumerable<RendererDescriptor> IDescribable.RendererDescriptors
		{
			get
			{
				return this.RendererDescriptors;
			}
		}

		private void InternalLoadChildNodes()
		{
			// In the first pass over the element's own children, only descriptors are loaded.
			// Documentation, message and import elements are skipped, and elements that are not
			// design-enabled are ignored.
			foreach (XmlNode child in this.Element.ChildNodes)
			{
				XmlElement element = child as XmlElement;

				if (element == null)
				{
					continue;
				}

				if (!Project.IsDesignEnabled(this.Project, element))
				{
					continue;
				}

				NodeType type = GetNodeType(element, NodeType.Undefined);

				switch (type)
				{
					case NodeType.Documentation:
					case NodeType.Message:
					case NodeType.Import:
						// do nothing
						break;

					case NodeType.Descriptor:
					{
						LoadDescriptor(element);
						break;
					}

					case NodeType.RendererDescriptor:
					{
						LoadRendererDescriptor(element);
						break;
					}

					default:
					{
						// Any other element type is reported, with line info when the document
						// supplies it.
						Project.Throw(this.Project, new CodeFluentException(Node.CreateNodeInfo(this, element as IXmlLineInfo), StringUtilities.Format(DesignResources.CouldNotCreateNodeOn01, element.Name, element.CloneNode(false).OuterXml)));
						break;
					}
				}
			}

			// pattern may be in another build
			if (IsImport || IsCompiled)
			{
				// In the second pass, an import or compiled pattern gets its messages,
				// descriptors, namespace, prefix and step from its implementation element.
				XmlElement element = null;

				if (PartPath == null)
				{
					string typeName = TypeName;

					if (typeName != null && Project != null)
					{
						XmlDocument document;

						try
						{
							// A failure here is reported, and the method returns without loading
							// anything further.
							document = Project.GetDocumentFromTypeName(typeName);
						}
						catch (Exception e)
						{
							Project.Throw(this.Project, new CodeFluentException(GetNodeInfo(this), StringUtilities.Format(DesignResources.CouldNotInstanciateTypeName, typeName), e));
							return;
						}

						if (document != null)
						{
							// throwError is false, so a non-unique match falls back to the
							// document root.
							element = GetPatternImplementationElementFromXmlDocument(document, null, false);
						}
					}
				}
				else
				{
					if (this.Project != null && this.Project.Package != null && this.Project.Package.IsCompiled)
					{
						// In a compiled package, TypeName is set to the name and part name joined
						// by Type.Delimiter: "Audit" and part "Patterns" give "Audit.Patterns".
						TypeName = Name + Type.Delimiter + Part.Name;
					}

					element = GetPatternImplementationElement(PartPath, false);
				}

				if (element != null)
				{
					// The fields are assigned directly, not through the setters, so no attributes
					// are written to this element and no key-change notifications fire.
					_namespaceUri = GetNamespaceUri(PartPath, element);

					_preferredPrefix = XmlUtilities.GetAttribute<string>(element, ProjectConstants.PreferredPrefixAttribute, null);

					// Once _step is set, Step returns the implementation's value before looking at
					// its own attribute.
					_step = XmlUtilities.GetAttribute<ImportStep>(element, ProjectConstants.StepAttribute, ImportStep.Start);

					foreach (XmlNode child in element.ChildNodes)
					{
						XmlElement childElement = child as XmlElement;

						if (childElement == null)
						{
							continue;
						}

						if (!Project.IsDesignEnabled(this.Project, childElement))
						{
							continue;
						}

						NodeType type = GetNodeType(childElement, NodeType.Undefined);

						switch (type)
						{
							// Unlike the first pass, messages are loaded here. Other element types
							// from the implementation are ignored without error.
							case NodeType.Message:
							{
								LoadMessage(childElement);
								break;
							}

							case NodeType.Descriptor:
							{
								LoadDescriptor(childElement);
								break;
							}

							case NodeType.RendererDescriptor:
							{
								LoadRendererDescriptor(childElement);
								break;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// WriteChildNodes method override
		/// </summary>
		/// <param name="writer"></param>
		/// <param name="options"></param>
		protected override void WriteChildNodes(XmlWriter writer, ProjectSaveOptions options)
		{
			// An import's children come from its implementation, so none are written back.
			if (IsImport)
			{
				return;
			}

			base.WriteChildNodes(writer, options);
		}

		private void LoadMessage(XmlElement element)
		{
			// The message index is the current count, so messages are numbered 0, 1, 2 in load
			// order.
			Message message = new Message(this, Messages.Count, element);
			Messages.Add(message);
		}

		private void LoadDescriptor(XmlElement element)
		{
			// Post-increment gives the first descriptor index 0 and advances the shared counter.
			Descriptor descriptor = new Descriptor(this, _descriptorCount++, element);
			Descriptors.Add(descriptor);
		}

		private void LoadRendererDescriptor(XmlElement element)
		{
			// Uses its own counter, independent of the descriptor sequence.
			RendererDescriptor descriptor = new RendererDescriptor(this, _rendererDescriptorCount++, element);
			RendererDescriptors.Add(descriptor);
		}

		#endregion

		#region Save
		/// <summary>
		/// Write method override
		/// </summary>
		/// <param name="writer"></param>
		/// <param name="options"></param>
		/// <returns></returns>
		protected override bool Write(XmlWriter writer, ProjectSaveOptions options)
		{
			// overridden cause xelement return element.getoutput
			if (IsImport)
			{
				// we don't write in this case: it's a link
				return false;
			}

			return base.Write(writer, options);
		}

        /// <summary>
        /// WriteAttributes method override
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="options"></param>
        protected override void WriteAttributes(XmlWriter writer, ProjectSaveOptions options)
        {
            base.WriteAttributes(writer, options);

            // The name is written only when it is meaningful; the UndefinedName placeholder is
            // left out.
            if (!string.IsNullOrEmpty(Name) && Name != UndefinedName)
            {
                WriteAttributeIfNotNull(writer, ProjectConstants.NameAttribute, Name);
            }

            // For an import, the namespace URI and prefix are not written; reading them resolves
            // them from the implementation.
            if (!IsImport)
            {
                WriteAttributeIfNotNull(writer, ProjectConstants.NamespaceUri, NamespaceUri);
                WriteAttributeIfNotNull(writer, ProjectConstants.PreferredPrefixAttribute, PreferredPrefix);
            }
        }

        #endregion Save

		/// <summary>
		/// A small snapshot of a pattern's step, name and checksum, built either from a loaded
		/// Pattern node or from raw XML.
		/// </summary>
		internal class PatternInfo
		{
			private const string CheckSumAttribute = "checkSum";

			public ImportStep Step;
			public string Name;
			public string CheckSum;

			/// <summary>
			/// Returns the first loaded pattern that is not an import. Failing that, it uses the
			/// first PatternXPath match in a model part's document, and otherwise null.
			/// </summary>
			internal static PatternInfo FromPart(ProjectPart part)
			{
				// first pattern of the part that is not an import
				Node[] nodes = part.Nodes;
				if (nodes != null)
				{
					foreach (Node node in nodes)
					{
						Pattern pattern = node as Pattern;
						if (pattern != null && !pattern.IsImport)
						{
							return FromPattern(pattern);
						}
					}
				}

				// get first pattern from file
				if (part.IsModel)
				{
					XmlElement element = part.ModelDocument.SelectSingleNode(ProjectConstants.PatternXPath, Constants.CodeFluentNamespaceManager) as XmlElement;

					if (element != null)
					{
						return FromElement(element);
					}
				}

				return null;
			}

			private static PatternInfo FromElement(XmlElement element)
			{
				PatternInfo info = new PatternInfo();

				info.Step = XmlUtilities.GetAttribute<ImportStep>(element, ProjectConstants.StepAttribute, ImportStep.Start);
				info.Name = XmlUtilities.GetAttribute<string>(element, ProjectConstants.NameAttribute, null);
				// The checksum is read raw from the checkSum attribute and is null when absent.
				info.CheckSum = XmlUtilities.GetAttribute<string>(element, CheckSumAttribute, null);

				return info;
			}

			private static PatternInfo FromPattern(Pattern pattern)
			{
				PatternInfo info = new PatternInfo();

				info.Step = pattern.Step;
				info.Name = pattern.Name;
				// A pattern without an element yields a null checksum, while Step and Name still
				// go through their resolving getters.
				info.CheckSum = pattern.Element != null ? XmlUtilities.GetAttribute<string>(pattern.Element, CheckSumAttribute, null) : null;

				return info;
			}
		}
    }
}
