/*
 * Models a UI application as a project node backed by an XML element, holding three child
 * collections: cultures, stylesheets and control definitions. The loading constructor reads the
 * element's children into those collections and then picks a default culture and a default
 * stylesheet, creating and adding one when none exists. Child add and remove requests are routed
 * to the matching collection, and each child kind gets its own index counter. An instance is built
 * either from a bare name or by running the embedded default template against the project. Name
 * and screen size read and write attributes on the element.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Xml;
using System.CodeDom;
using System.Reflection;
using System.ComponentModel;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using System.IO;
using GalreTo.Model.Common.Templating;
using System.Collections;

using SR = GalreTo.Model.UI.UIResources; // Resources string
using GalreTo.Model.Common.Naming;
using System.Globalization;

namespace GalreTo.Model.UI
{
	[DebuggerDisplay("{DisplayName}")]
	[Category("UI")]
    public sealed class Application : KeyNode<string>, IDisplayNamedObject, IEditableNamedObject, INamedObject
    {
		private string m_name;
        public const string DefaultApplicationName = "default";
        public const int DefaultScreenWidth = 2048;
        public const int DefaultScreenHeight = 1536;
        internal const string XmlElementName = "application";

		/// <summary>
		/// Cultures are numbered by their own counter, separate from stylesheets, control
		/// definitions and other children, so each kind starts at zero independently.
		/// </summary>
		internal int m_indexCulture;
		private int m_indexControlDefinition;

		internal Application(Project project, int index, XmlElement element)
            : base(project, index, element)
        {
			
			// The collections must exist before LoadNodes, because LoadNodes adds into them.
			Cultures = new CultureCollection(this);
			Stylesheets = new StylesheetCollection(this);
			ControlDefinitions = new ControlDefinitionCollection(this);

            LoadNodes();

			// The default culture is the first one flagged IsDefault; failing that, the first
			// culture in the collection; failing that, a new culture that is created and added.
			foreach (Culture culture in Cultures)
			{
				if (culture.IsDefault)
				{
					this.defaultCulture = culture;
					break;
				}
			}
            if (this.defaultCulture == null)
            {
                if (Cultures.Count > 0)
                {
                    this.defaultCulture = Cultures[0];
                }
                else
                {
                    this.defaultCulture = Culture.Create(this);
                    Cultures.Add(this.defaultCulture);
                }
                // LCID is set only on this fallback path, so a culture already flagged as default
                // keeps its own LCID.
                this.defaultCulture.LCID = 1;
            }

			foreach (Stylesheet stylesheet in Stylesheets)
			{
				if (stylesheet.IsDefault)
				{
					this.defaultStylesheet = stylesheet;
					break;
				}
			}
			if (this.defaultStylesheet == null)
			{
				if (Stylesheets.Count > 0)
				{
					this.defaultStylesheet = Stylesheets[0];
				}
				else
				{
					this.defaultStylesheet = Stylesheet.CreateDefault(this);
					Stylesheets.Add(this.defaultStylesheet);
				}
			}

			// Cleared last so that adding a fallback culture or stylesheet during loading does not
			// leave the new node marked dirty.
			IsDirty = false;
        }

		/// <summary>
		/// Starts from UndefinedName rather than reading an element, then refreshes unique ids for
		/// that name.
		/// </summary>
		public Application()
		{
			this.m_name = UndefinedName;
            RecomputeUniqueIds();
		}

		/// <summary>
		/// The lookup key used by KeyNode is the application name.
		/// </summary>
		public override string Key
		{
			get
			{
				return this.Name;
			}
		}

        /// <summary>
        /// Dispatches on the child's runtime type; returning true tells the caller the child was
        /// stored in one of the three collections, otherwise the base class handles it.
        /// </summary>
        protected internal override bool AddingChildNode(Node child)
        {
			Stylesheet stylesheet = child as Stylesheet;
			if (stylesheet != null)
			{
				Stylesheets.Add(stylesheet);
				return true;
			}

			Culture culture = child as Culture;
			if (culture != null)
			{
				Cultures.Add(culture);
				return true;
			}

			ControlDefinition controlDefinition = child as ControlDefinition;
			if (controlDefinition != null)
			{
				ControlDefinitions.Add(controlDefinition);
				return true;
			}

			return base.AddingChildNode(child);
        }

		/// <summary>
		/// Mirrors AddingChildNode: the child is removed from the collection matching its type, or
		/// the base class handles it.
		/// </summary>
		protected internal override bool RemovingChildNode(Node child)
		{
			Stylesheet stylesheet = child as Stylesheet;
			if (stylesheet != null)
			{
				Stylesheets.Remove(stylesheet);
				return true;
			}

			Culture culture = child as Culture;
			if (culture != null)
			{
				Cultures.Remove(culture);
				return true;
			}

			ControlDefinition controlDefinition = child as ControlDefinition;
			if (controlDefinition != null)
			{
				ControlDefinitions.Remove(controlDefinition);
				return true;
			}

			return base.RemovingChildNode(child);
		}

		/// <summary>
		/// Post-increment hands out the current value and then advances it; if m_indexStylesheet is
		/// 2, a new stylesheet gets 2 and the counter becomes 3.
		/// </summary>
		internal override int GetNextIndex(Node child)
		{
			if (child is ControlDefinition)
				return this.m_indexControlDefinition++;

			if (child is Stylesheet)
				return this.m_indexStylesheet++;

			if (child is Culture)
				return this.m_indexCulture++;

			return this.m_index++;
		}

		/// <summary>
		/// The base children are ensured first, then stylesheets, control definitions and cultures
		/// in that order.
		/// </summary>
		protected internal override void EnsureChildNodes()
		{
			base.EnsureChildNodes();
			ChildNodes.EnsureChildNodes(Stylesheets);
			ChildNodes.EnsureChildNodes(ControlDefinitions);
			ChildNodes.EnsureChildNodes(Cultures);
		}

		public static Application CreateApplication(Project project, string name)
		{
            // The null checks run before project.Element is dereferenced.
            if (project== null)
            {
                throw new ArgumentNullException("project");
            }
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            // The element is created in the project's own document with the model namespace, so it
            // can sit in that document.
            XmlElement element = project.Element.OwnerDocument.CreateElement(GalreTo.Model.Common.Constants.CodeFluentNamespacePrefix, XmlElementName, GalreTo.Model.Common.Constants.CodeFluentNamespaceUri);
			XmlUtilities.SetAttribute(element, "name", name);
			// The project's application counter is consumed here, giving each created application
			// the next index.
			Application application = new Application(project, project.applicationIndex++, element);
		    application.IsDirty = false;
		    return application;
		}

        public override string ElementName
        {
			get
			{
				return XmlElementName;
			}
        }

        public override string ModelId
        {
            get
            {
                return this.Name;
            }
        }

		/// <summary>
		/// Non-element nodes and elements disabled for design or UI are skipped; comments and
		/// documentation are ignored, and both Control and ControlDefinition elements load as
		/// control definitions.
		/// </summary>
		private void LoadNodes()
		{
			foreach (XmlNode node in Element.ChildNodes)
			{
				XmlElement child = node as XmlElement;
                if (child == null || !Project.IsDesignEnabled(this.Project, child) || !Node.IsUIEnabled(child))
                    continue;
                NodeType nodeType = Node.GetNodeType(child, NodeType.UndefinedType);
				switch (nodeType)
				{
					case NodeType.Comment:
					case NodeType.Documentation:
						break;
					case NodeType.Culture:
                        LoadCulture(child, this.m_indexCulture);
						// The counter advances even when LoadCulture rejects a duplicate, so
						// culture indexes can skip numbers.
						this.m_indexCulture++;
						break;
					case NodeType.Stylesheet:
                        XmlElement xmlElement = child;
				        // Reads the current index and advances the counter before loading, the
				        // same effect as a post-increment.
				        int indexChild = m_indexStylesheet;
				        this.m_indexStylesheet = indexChild + 1;
                        LoadStylesheet(xmlElement, indexChild);
						break;
					case NodeType.ControlDefinition:
					case NodeType.Control:
                        LoadControlDefinition(child, m_indexControlDefinition++);
						break;
					default:
                        // Any other element kind is reported through Project.Throw, with the
                        // element's shallow outer XML in the message.
                        Project.Throw(this.Project, new CodeFluentException(Node.CreateNodeInfo(this, child as IXmlLineInfo), SR.GetString("UnknownElement", child.Name, child.CloneNode(false).OuterXml)));
			            break;
				}
			}
		}

		private void LoadCulture(XmlElement element, int index)
		{
            Culture culture = new Culture(this, index, element);
            
            // The name indexer returns null when no culture has that name; a duplicate is
            // reported, and the new culture is not added.
            if (this.Cultures[culture.Name]!=null)
            {
                Project.Throw(this.Project, new CodeFluentException(Node.CreateNodeInfo(this, element as IXmlLineInfo), SR.GetString("CultureAlreadyExistInApplication", culture.Name, this.Name)));
                return;
            }
            
            Cultures.Add(culture);
		}

		private void LoadStylesheet(XmlElement element, int index)
		{
            Stylesheet stylesheet = new Stylesheet(this, index, element);

            if (this.Stylesheets[stylesheet.Name] != null)
            {
                Project.Throw(this.Project, new CodeFluentException(Node.CreateNodeInfo(this, element as IXmlLineInfo), SR.GetString("StylesheetAlreadyExistInApplication", stylesheet.Name, this.Name)));
                return;
            }

            Stylesheets.Add(stylesheet);
		}

		private void LoadControlDefinition(XmlElement element, int index)
		{
            // Control definitions get no duplicate-name check; each is added to the collection
            // before its own children load.
            ControlDefinition controlDefinition = ControlDefinition.Create(this, index, element);
            ControlDefinitions.Add(controlDefinition);
            controlDefinition.LoadChildNodes();
		}

		/// <summary>
		/// Only cultures are merged: a culture whose name already exists is merged into the
		/// existing one, and any other culture is added as is.
		/// </summary>
		public void Merge(Application application)
		{
			if (application == null)
			{
				throw new ArgumentNullException("application");
			}

			foreach (Culture culture in application.Cultures)
			{
			    Culture current = Cultures[culture.Name];
				if (current != null)
				{
					current.Merge(culture);
				}
				else
				{
					Cultures.Add(culture);
				}
			}
		}

		/// <summary>
		/// Loads the default application definition from the assembly resources.
		/// </summary>
        public static XmlDocument GetDefaultApplication()
		{
		    XmlDocument xmlDocument = new XmlDocument();
			// The resource name is the executing assembly's simple name plus
			// ".UI.Default.Application"; a missing resource raises CodeFluentException.
			string resourceName = Assembly.GetExecutingAssembly().GetName().Name + ".UI.Default.Application";
			using (Stream manifestResourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
			{
				if (manifestResourceStream == null)
				{
					throw new CodeFluentException(SR.GetString("ManifestResourceStreamIsMissing", resourceName, Assembly.GetExecutingAssembly().FullName));
				}
				xmlDocument.Load(manifestResourceStream);
			}

		    return xmlDocument;
		}

		/// <summary>
		/// Reads the same embedded resource as GetDefaultApplication, but treats it as a template:
		/// it builds it with a project parameter and its directives, runs it with the given
		/// project, and parses the output as XML.
		/// </summary>
		internal static Application CreateAutoGeneratedCodeFluent(Project project, int index)
		{
		    if (project == null)
            {
                throw new ArgumentNullException("project");
            }

		    XmlElement element;
			string resourceName = Assembly.GetExecutingAssembly().GetName().Name + ".UI.Default.Application";
			using (Stream manifestResourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
			{
				if (manifestResourceStream == null)
				{
					throw new CodeFluentException(SR.GetString("ManifestResourceStreamIsMissing", resourceName, Assembly.GetExecutingAssembly().FullName));
				}

				Template template = new Template();
				// The handler adds a comment holding template.FilePath to each created type;
				// FilePath is assigned before Build.
				template.TypeCreate += new TypeCreateHandler(OnTypeCreateHandler);
				template.AddParameterDirective("project", typeof(Project).FullName);
				template.AddNamespaceDirective(typeof(Entity).Namespace);
				template.AddNamespaceDirective(typeof(GalreTo.Model.UI.Application).Namespace);
				template.AddReferenceDirective(typeof(Entity));
				template.AddReferenceDirective(typeof(System.Diagnostics.Trace));
                template.AddReferenceDirective(typeof(GalreTo.Runtime.GalreToContext));
				template.AddReferenceDirective(typeof(System.Xml.XmlDocument));
				template.Load(manifestResourceStream, TemplateOptions.Debug);
				template.FilePath = resourceName;
				template.Build();

				XmlDocument xmlDocument = new XmlDocument();
				IDictionary variables = new Hashtable();
				variables.Add("project", project);
				xmlDocument.LoadXml(template.Run(variables));
				// ImportNode with deep set to true copies the generated root and all its
				// descendants into the project's document, because a node from another XmlDocument
				// cannot be used there directly.
				element = project.Element.OwnerDocument.ImportNode(xmlDocument.DocumentElement, true) as XmlElement;
			}

			// The object initializer runs after the constructor, so IsAutoGenerated is set after
			// IsDirty was cleared.
			return new Application(project, index, element){IsAutoGenerated =  true};
		}

		private static void OnTypeCreateHandler(object sender, TypeCreateEventArgs e)
		{
			Template template = (Template)sender;
			e.Type.Comments.Add(new CodeCommentStatement("Template file path: " + template.FilePath));
		}

        public override NodeType NodeType
        {
			get
			{
				return NodeType.Application;
			}
        }

        [Category("Model")]
		[ModelValue(DefaultScreenWidth)]
		public int ScreenWidth
		{
			get
			{
				// A missing attribute gives DefaultScreenWidth (2048); the attribute is parsed
				// with the current culture.
				return XmlUtilities.GetAttribute(this.Element, "screenWidth", DefaultScreenWidth, CultureInfo.CurrentCulture);
			}
			set
			{
				XmlUtilities.SetAttribute(this.Element, "screenWidth", value.ToString());
			}
		}

		[Category("Model")]
		[ModelValue(DefaultScreenHeight)]
		public int ScreenHeight
		{
			get
			{
				// A missing attribute gives DefaultScreenHeight (1536).
				return XmlUtilities.GetAttribute(this.Element, "screenHeight", DefaultScreenHeight, CultureInfo.CurrentCulture);
			}
			set
			{
				XmlUtilities.SetAttribute(this.Element, "screenHeight", value.ToString());
			}
		}

		[Category("UI")]
		[ModelValue(DefaultValuePath="Element.LocalName")]
		public string Name
		{
			get
			{
				// The name is cached on first read: the name attribute, or the element's local
				// name when there is none, and the unique ids are recomputed then.
				if (this.m_name == null)
				{
					this.m_name = XmlUtilities.GetAttribute(this.Element, "name", this.Element.LocalName);
                    RecomputeUniqueIds();
                }
				return this.m_name;
			}
			set
			{
				// Comparing through the getter loads the cached name first; assigning the same
				// value is a no-op.
				if (this.Name == value)
				{
					return;
				}
                // Null or empty names throw ArgumentNullException; otherwise the cache and the
                // attribute are both updated before the ids are recomputed.
                if (String.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("value", SR.GetString("InvalidModelName"));
                }

				this.m_name = value;
				XmlUtilities.SetAttribute(this.Element, "name", value);
                RecomputeUniqueIds();
			}
		}

		[Category("UI")]
		public Stylesheet DefaultStylesheet
		{
			get
			{
				return this.defaultStylesheet;
			}
			set
			{
				// Clears IsDefault on every stylesheet in the collection and then stores the
				// reference as given.
				foreach (Stylesheet stylesheet in Stylesheets)
				{
				    stylesheet.IsDefault = false;
				}
				this.defaultStylesheet = value;
			}
		}

		[Category("UI")]
		public StylesheetCollection Stylesheets
		{
			get
			{
				return this.stylesheets;
			}
			private set
			{
				this.stylesheets = value;
			}
		}

		[Category("UI")]
		public ControlDefinitionCollection ControlDefinitions
		{
			get
			{
				return this.controlDefinitions;
			}
			private set
			{
				this.controlDefinitions = value;
			}
		}

		[Category("UI")]
		public Culture DefaultCulture
		{
			get
			{
				return this.defaultCulture;
			}
			set
			{
				// Clears IsDefault on every culture in the collection and then stores the
				// reference as given.
				foreach (Culture culture in Cultures)
				{
				    culture.IsDefault = false;
				}
				this.defaultCulture = value;
			}
		}

		[Category("UI")]
		public CultureCollection Cultures
		{
			get
			{
				return this.cultures;
			}
			private set
			{
				this.cultures = value;
			}
		}

        #region IDisplayNamedObject Members

        [Category("Document Object Model")]
        public string DisplayName
        {
            get
            {
                // Resolves through ModelId to Name.
                return this.ModelId;
            }
        }
        #endregion

        private Culture defaultCulture;
		private Stylesheet defaultStylesheet;
		private int m_indexStylesheet;
		private int m_index;
		private StylesheetCollection stylesheets;
		private ControlDefinitionCollection controlDefinitions;
		private CultureCollection cultures;
    }
}
