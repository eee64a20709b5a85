/*
 * Wraps one sub producer's XML configuration element and exposes its attributes (name, type name,
 * enabled flag, sort order) as properties, most of which raise PropertyChanged when they change.
 * Buubdi and Efubdi move the element between documents, and SubProducerCollection calls them on
 * insert, remove and clear. As a result, an attached sub producer's element sits under its parent
 * Producer's child configuration element, and a detached one sits in its own document. The type
 * name is resolved through AssemblyUtilities.GetType, with a template-type fallback, to create
 * instances; its cached full name feeds UispxMjdfodfOpGfbuvsf and the out-of-process report of
 * generated files. Node id, file path and line info are all borrowed from the parent producer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Common.Naming;
using GalreTo.Model.Common.Templating;
using GalreTo.Model.Design;
using GalreTo.Runtime;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Utilities;
using SytaRa.License;

namespace GalreTo.Model
{
    /// <summary>
    /// Represents a CodeFluent Entities sub producer element.
    /// </summary>
    [Category("Model")]
    [TypeConverter(typeof(Common.Design.ModelTypeConverter))]
    [ModelPropertyTab]
    [DebuggerDisplay("{TypeName}")]
    public sealed class SubProducer : INodeInfo, IDisplayNamedObject, IEditableNamedObject, INamedObject, IDisplayable, IConfigurable, IComparable<SubProducer>, IDataErrorInfo, INotifyPropertyChanged, IChildNode, IFileGenerator, IProjectNode, IXmlElementOwner, IComparable, IFormattable, IXmlLineInfo
    {
        /// <summary>
        /// Cache for TypeName, filled on the first read and replaced by the setter.
        /// </summary>
        private string m_typeName = null;
        /// <summary>
        /// The XML element behind every property. Buubdi and Efubdi swap it for a copy when the sub
        /// producer moves between documents.
        /// </summary>
        private XmlElement m_element = null;
        /// <summary>
        /// Built lazily by CreateElement. It stays null while the type cannot be resolved, so each
        /// Instance read retries.
        /// </summary>
        private object m_instance = null;
        /// <summary>
        /// Cache for TqObnf. The TypeName setter clears it so the next read recomputes the full
        /// name.
        /// </summary>
        private string m_fullTypeName = null;
        private Dictionary<string, object> m_data;
        /// <summary>
        /// Backing delegate for PropertyChanged. It is read once per raise by OnPropertyChanged.
        /// </summary>
        private PropertyChangedEventHandler m_propertyChanged;
        /// <summary>
        /// Rooted paths compared with StringComparer.CurrentCultureIgnoreCase, so paths that differ
        /// only in letter case match in IsGeneratedFile.
        /// </summary>
        private readonly DistinctDictionary<string> m_generatedFiles = new DistinctDictionary<string>(StringComparer.CurrentCultureIgnoreCase);
        /// <summary>
        /// Written only through the private Parent setter, which Buubdi and Efubdi call.
        /// </summary>
        private Producer m_parent;

        /// <summary>
        /// Initializes a new SubProducer instance.
        /// </summary>
        public SubProducer()
            : this(null)
        {
        }

        /// <summary>
        /// Initializes a new SubProducer instance.
        /// </summary>
        public SubProducer(XmlElement element)
        {
            m_element = element;
            // With no element supplied, a default one is parsed from a Handler string into a fresh
            // document, so a new sub producer starts detached from any producer.
            if (m_element == null)
            {
                XmlDocument doc = new XmlLineInfoDocument();
                doc.LoadXml(Handler.GetValue<string>(1609, Assembly.GetExecutingAssembly()));
                m_element = doc.DocumentElement;
            }
            // The name check covers both a passed-in and a default element, so the constructor
            // throws ArgumentException for any element whose name differs from the expected
            // Handler string.
            if (m_element.Name != Handler.GetValue<string>(2094, Assembly.GetExecutingAssembly()))
            {
                throw new ArgumentException(null, Handler.GetValue<string>(961, Assembly.GetExecutingAssembly()));
            }
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            // MethodImplOptions.Synchronized locks the instance during add and remove, so
            // concurrent subscribers cannot overwrite each other's delegate combination.
            [MethodImpl(MethodImplOptions.Synchronized)] add { this.m_propertyChanged += value; }
            [MethodImpl(MethodImplOptions.Synchronized)] remove { this.m_propertyChanged -= value; }
        }
    
        /// <summary>
        /// Resolves the element's type name to a full name. When that full name equals one of five
        /// Handler strings, calls Project.CheckFeature with the Handler values paired to that
        /// string. If the element, type name or full name is missing or empty, it returns without a
        /// call, and it also makes no call when no string matches.
        /// </summary>
        internal void UispxMjdfodfOpGfbuvsf()
        {
            if (Element == null)
                return;

            // Reads the attribute straight from the element instead of through TypeName, so a
            // missing type name returns here rather than reaching Project.Throw.
            var type = Producer.GetTypeName(Element);
            if (string.IsNullOrEmpty(type))
                return;

            var fullName = AssemblyUtilities.GetFullName(type);
            if (string.IsNullOrEmpty(fullName))
                return;

            // Only the first matching full name is acted on; each branch returns so at most one
            // Project.CheckFeature call happens per invocation.
            if (fullName == Handler.GetValue<string>(2282, Assembly.GetExecutingAssembly()))
            {
                Project.CheckFeature(1, (ulong)Handler.GetValue<int>(163, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(1898, Assembly.GetExecutingAssembly()));
                return;
            }

            if (fullName == Handler.GetValue<string>(1911, Assembly.GetExecutingAssembly()))
            {
                Project.CheckFeature(1, (ulong)Handler.GetValue<int>(923, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(73, Assembly.GetExecutingAssembly()));
                return;
            }

            if (fullName == Handler.GetValue<string>(867, Assembly.GetExecutingAssembly()))
            {
                Project.CheckFeature(1, (uint)Handler.GetValue<int>(2254, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(763, Assembly.GetExecutingAssembly()));
                return;
            }

            if (fullName == Handler.GetValue<string>(2875, Assembly.GetExecutingAssembly()))
            {
                Project.CheckFeature(1, (ulong)Handler.GetValue<int>(1861, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(3112, Assembly.GetExecutingAssembly()));
                return;
            }

            if (fullName == Handler.GetValue<string>(550, Assembly.GetExecutingAssembly()))
            {
                Project.CheckFeature(1, (ulong)Handler.GetValue<int>(981, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(1375, Assembly.GetExecutingAssembly()));
            }
        }

        #region CodeFluent
        /// <summary>
        /// Gets a string dictionary used by CodeFluent to compute information inside producers.<para/>
        /// This dictionary is NOT XML-serialized.
        /// </summary>
        [Browsable(false)]
        public IDictionary<string, object> Data
        {
            get
            {
                // Created on first read with a case-insensitive comparer, so keys such as "Key"
                // and "key" address the same entry. The contents live only in memory.
                if (m_data == null)
                {
                    m_data = new Dictionary<string, object>(StringComparer.CurrentCultureIgnoreCase);
                }
                return m_data;
            }
        }
    
        /// <summary>
        /// Attaches this sub producer to parent, and does nothing when parent is already the
        /// current Parent. An element from another document is deep-imported into the parent's
        /// document. When it is the same document, AppendChild moves the node out of any current
        /// parent, so no explicit detach is needed there. Either way, the parent then raises a
        /// property change.
        /// </summary>
        internal void Buubdi(Producer parent)
        {
            if (object.ReferenceEquals(parent, this.Parent))
            {
                return;
            }

            XmlElement e;
            if (!object.ReferenceEquals(m_element.OwnerDocument, parent.Element.OwnerDocument))
            {
                // import for copy/paste
                e = (XmlElement)parent.Element.OwnerDocument.ImportNode(m_element, true);
                // Efubdi runs after ImportNode has copied the element, so the copy is taken before
                // the old element is removed from its former producer.
                if (this.Parent != null)
                {
                    Efubdi();
                }
            }
            else
                e = m_element;

            // Parent is set before the append and the notification, so handlers of the parent's
            // change already see Project resolving through the new parent.
            m_element = e;
            this.Parent = parent;
            XmlElement ce = parent.GetChildConfigurationElement();
            ce.AppendChild(e);
            // Uses the same property-name key as Efubdi, so listeners on the producer see attach
            // and detach as the same kind of change.
            parent.OnPropertyChanged(Handler.GetValue<string>(3167, Assembly.GetExecutingAssembly()));
        }

        /// <summary>
        /// Detaches by copying the element's outer XML into a new standalone document, removing the
        /// live element from its parent node, and rebinding m_element to the copy. Later edits then
        /// no longer touch the producer's document. The element must currently have a parent node.
        /// </summary>
        internal void Efubdi()
        {
            XmlDocument doc = new XmlLineInfoDocument();
            doc.LoadXml(m_element.OuterXml);
            m_element.ParentNode.RemoveChild(m_element);
            m_element = doc.DocumentElement;
            // The old parent is notified while it is still reachable, then the reference is
            // cleared.
            if (this.Parent != null)
            {
                this.Parent.OnPropertyChanged(Handler.GetValue<string>(3167, Assembly.GetExecutingAssembly()));
            }
            this.Parent = null;
        }

        /// <summary>
        /// Gets a user-friendly name for this producer.
        /// </summary>
        [Browsable(false)]
        public string DisplayName
        {
            get
            {
                // Prefers Name, then the name AssemblyUtilities.GetName derives from the element's
                // type name. Returns null when there is no element or no type name.
                if (m_element == null)
                {
                    return null;
                }
                if (!string.IsNullOrEmpty(this.Name))
                {
                    return this.Name;
                }
                string typeName = GalreTo.Model.Producer.GetTypeName(m_element);
                if (string.IsNullOrEmpty(typeName))
                {
                    return null;
                }
                return AssemblyUtilities.GetName(typeName);
            }
        }
        #endregion

        #region Name
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        [Category("Production")]
        [ModelLevel(ModelLevel.Undefined)]
        [Description("Defines a name for this sub producer. The name is optional and used for tracing during build phase.")]
        [DisplayName("Name")]
        public string Name
        {
            get
            {
                // Reads the "name" attribute with null as the default when it is absent.
                return ConvertUtilities.Nullify(XmlUtilities.GetAttribute(m_element, "name", (string)null), true);
            }
            set
            {
                // Only a different value is written. Clearing an existing name to null or empty
                // throws ArgumentNullException, while setting null when Name is already null
                // returns silently because this comparison fails first.
                if (value != Name)
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        throw new ArgumentNullException(Handler.GetValue<string>(2802, Assembly.GetExecutingAssembly()), MessageFormatter.Format(Handler.GetValue<string>(1262, Assembly.GetExecutingAssembly())));
                    }
                    XmlUtilities.SetAttribute(m_element, Handler.GetValue<string>(2802, Assembly.GetExecutingAssembly()), value);
                    OnPropertyChanged(Handler.GetValue<string>(2255, Assembly.GetExecutingAssembly()));
                }
            }
        }

        #endregion

        #region TypeName
        /// <summary>
        /// Gets or sets the sub producer full type name.
        /// </summary>
        [Category("Production")]
        [ModelLevel(ModelLevel.Undefined)]
        [ModelValue(AlwaysWrite = true)]
        [Description("Defines the Clr full type name of the sub producer implementation. A producer must implement the ISubProducer interface.")]
        [DisplayName("Type Name")]
        [DefaultValue(null)]
        [ReadOnly(true)]
        public string TypeName
        {
            get
            {
                // The type name is read once and cached. When the element has none, an exception
                // carrying the element's outer XML goes to Project.Throw. If that returns, null is
                // returned and the cache stays empty, so the next read repeats the lookup.
                if (m_typeName == null)
                {
                    m_typeName = Producer.GetTypeName(m_element);
                    if (m_typeName == null)
                    {
                        Project.Throw(this.Project, new CodeFluentException(this, MessageFormatter.Format(Handler.GetValue<string>(2964, Assembly.GetExecutingAssembly()), this.Element.OuterXml)));
                    }
                }
                return m_typeName;
            }
            set
            {
                // Compares with the element's current attribute rather than the cache, then
                // updates the attribute and both caches before raising the change.
                if (value != Producer.GetTypeName(m_element))
                {
                    XmlUtilities.SetAttribute(m_element, Handler.GetValue<string>(870, Assembly.GetExecutingAssembly()), value);
                    m_typeName = value;
                    m_fullTypeName = null;
                    OnPropertyChanged(Handler.GetValue<string>(2715, Assembly.GetExecutingAssembly()));
                }
            }
        }

        #endregion

        #region GetNewInstance, Instance
        /// <summary>
        /// Creates a new instance of this sub producer.
        /// </summary>
        public object GetNewInstance()
        {
            // Builds a fresh object on every call, whereas Instance caches one. Resolution tries
            // the non-throwing AssemblyUtilities.GetType, then Template.GetTemplateType. An empty
            // TypeName goes to Project.Throw, and null is returned if that does not throw.
            if (m_element == null)
            {
                throw new InvalidOperationException();
            }
            if (string.IsNullOrEmpty(TypeName))
            {
                Project.Throw(this.Project, new CodeFluentException(MessageFormatter.Format(Handler.GetValue<string>(1412, Assembly.GetExecutingAssembly()), m_element.OuterXml)));
                return null;
            }
            Type type = AssemblyUtilities.GetType(TypeName, false);
            if (type == null)
            {
                type = GalreTo.Model.Common.Templating.Template.GetTemplateType(TypeName);
            }
            if (type == null)
            {
                // try to force error
                AssemblyUtilities.GetType(TypeName, true);
                return null;
            }
            // Activator.CreateInstance needs a public parameterless constructor on the resolved
            // type; otherwise it throws MissingMethodException.
            return Activator.CreateInstance(type);
        }

        /// <summary>
        /// Gets the sub producer instance created from the <see cref="TypeName"/> element.
        /// </summary>
        [Category("Production")]
        [ModelLevel(ModelLevel.Undefined)]
        [DefaultValue(null)]
        [DisplayName("Configuration")]
        [Editor(typeof(ProducerInstanceEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [TypeConverter(typeof(PropertiesTypeConverter))]
        [Description("Defines the sub producer specific configuration.")]
        public object Instance
        {
            get
            {
                // Every read goes through CreateElement, so the first successful resolution fixes
                // the returned object; reads before that return null.
                CreateElement();
                return m_instance;
            }
        }

        #endregion

        /// <summary>
        /// Gets or sets a value indicating whether to consider this producer. Default is true.
        /// </summary>
        [Category("Production")]
        [ModelLevel(ModelLevel.Required)]
        [ModelValue(true)]
        [Description("Determines if this sub producer will be used during production phases.")]
        [DisplayName("Is Enabled")]
        [DefaultValue(true)]
        public bool Enabled
        {
            get
            {
                // Node.IsEnabled interprets the element's enabled attribute.
                return Node.IsEnabled(m_element);
            }
            set
            {
                // bool.ToString gives "True" or "False", and lowering it stores "true" or "false".
                // The setter raises a change even when the value is unchanged.
                XmlUtilities.SetAttribute(m_element, Handler.GetValue<string>(189, Assembly.GetExecutingAssembly()), value.ToString().ToLowerInvariant());
                OnPropertyChanged(Handler.GetValue<string>(2714, Assembly.GetExecutingAssembly()));
            }
        }

        /// <summary>
        /// Gets or sets the sub producer sort order.
        /// </summary>
        /// <remarks>
        /// If the value is empty or -1 it means it will be ordered by CodeFluent.
        /// </remarks>
        [Category("Production")]
        [DefaultValue(-1)]
        [ModelLevel(ModelLevel.Undefined)]
        [Description("Determines this sub producer order in the collection of sub producers. An empty value or -1 means the sort order is determined automatically by CodeFluent Entities.")]
        [DisplayName("Production Order")]
        public int SortOrder
        {
            get
            {
                // A missing attribute reads as -1. The setter below writes the value's string form
                // and raises no PropertyChanged.
                return XmlUtilities.GetAttribute<int>(m_element, "sortOrder", -1);
            }
            set
            {
                XmlUtilities.SetAttribute(m_element, "sortOrder", value.ToString());
            }
        }

        #region UniqueId
        /// <summary>
        /// Gets an internal unique identifier that represents this instance.
        /// </summary>
        [Browsable(false)]
        public string UniqueId
        {
            get
            {
                if (this.Project == null)
                {
                    return null;
                }
                // The id hashes the default namespace and type name; when the project holds sub
                // producers of this type, the count of those up to and including this one is
                // appended so the hashed text changes with it.
                string str = this.Project.DefaultNamespace + Handler.GetValue<string>(638, Assembly.GetExecutingAssembly()) + this.TypeName;
                // For example, suppose three sub producers of this type exist and this one is
                // second in enumeration order. The first and this one increment count before found
                // turns true, and the third is skipped, so count ends at 2.
                int count = 0;
                bool found = false;
                foreach (Producer producer in this.Project.Producers)
                {
                    foreach (SubProducer subProducer in producer.SubProducers)
                    {
                        if (!found && subProducer.TypeName == this.TypeName)
                            ++count;
                        if (object.ReferenceEquals(subProducer, this))
                            found = true;
                    }
                }
                // Because this instance matches its own type name, count is zero only when no
                // same-typed sub producer is enumerated before or at it, for example when it is
                // missing from Project.Producers.
                if (count > 0)
                    str = str + Handler.GetValue<string>(638, Assembly.GetExecutingAssembly()) + count;
                // The id depends only on the namespace, the type name and the count, so reordering
                // same-typed sub producers changes it.
                return ConvertUtilities.ComputeGuidHash(str).ToString(Handler.GetValue<string>(2525, Assembly.GetExecutingAssembly()));
            }
        }
        #endregion

        /// <summary>
        /// Lazily caches AssemblyUtilities.GetFullName(TypeName) for the out-of-process message in
        /// AddToGeneratedFiles; a TypeName change resets it.
        /// </summary>
        internal string TqObnf
        {
            get
            {
                if (this.m_fullTypeName == null)
                    this.m_fullTypeName = AssemblyUtilities.GetFullName(this.TypeName);
                return this.m_fullTypeName;
            }
        }

        #region AddToGeneratedFiles, ClearGeneratedFiles, IsGeneratedFile, IntermediateFiles
        /// <summary>
        /// Adds a generated file to this producer generated files collection.
        /// </summary>
        /// <param name="filePath">The file path that was generated.</param>
        public void AddToGeneratedFiles(string filePath)
        {
            // Checks, in this order, that the path is non-null and rooted and that the sub
            // producer is attached to a project.
            if (filePath == null)
            {
                throw new ArgumentNullException(Handler.GetValue<string>(1552, Assembly.GetExecutingAssembly()));
            }
            if (!Path.IsPathRooted(filePath))
            {
                throw new ArgumentException(null, Handler.GetValue<string>(1552, Assembly.GetExecutingAssembly()));
            }
            if (this.Project == null)
            {
                throw new InvalidOperationException();
            }
            // The path is recorded before the out-of-process message is built.
            this.m_generatedFiles.Add(filePath);
            if (this.Project.IsOutOfProcessMode)
            {
                // Parent is non-null here because Project is non-null only through Parent. The
                // message joins the parent's PermanentModelId, the full type name and the path,
                // framed by Handler strings.
                string s = Handler.GetValue<string>(1281, Assembly.GetExecutingAssembly()) + this.Parent.PermanentModelId.ToString(Handler.GetValue<string>(2525, Assembly.GetExecutingAssembly())) +
                           Handler.GetValue<string>(1225, Assembly.GetExecutingAssembly()) + this.TqObnf +
                           Handler.GetValue<string>(1152, Assembly.GetExecutingAssembly()) + filePath +
                           Handler.GetValue<string>(1543, Assembly.GetExecutingAssembly());
                // The leading Environment.NewLine writes a line break before the prefixed message
                // on standard output.
                Console.WriteLine(Environment.NewLine + Handler.GetValue<string>(3401, Assembly.GetExecutingAssembly()) + s);
            }
        }

        /// <summary>
        /// Releases resources allocated for generated files.
        /// </summary>
        public void ClearGeneratedFiles()
        {
            // Empties the in-memory set only; files already written stay where they are.
            this.m_generatedFiles.Clear();
        }

        /// <summary>
        /// Determines whether the specified file was generated by this producer.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns>
        /// True if the file was generated by a producer; otherwise, false.
        /// </returns>
        public bool IsGeneratedFile(string filePath)
        {
            // Applies the same argument checks as AddToGeneratedFiles but does not require a
            // project, so it also works on a detached sub producer.
            if (filePath == null)
            {
                throw new ArgumentNullException(Handler.GetValue<string>(1552, Assembly.GetExecutingAssembly()));
            }
            if (!Path.IsPathRooted(filePath))
            {
                throw new ArgumentException(null, Handler.GetValue<string>(1552, Assembly.GetExecutingAssembly()));
            }
            return this.m_generatedFiles.Contains(filePath);
        }

        /// <summary>
        /// Gets the file paths generated by that producer.
        /// </summary>
        [Browsable(false)]
        public string[] GeneratedFileNames
        {
            get
            {
                return this.m_generatedFiles.ToArray();
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Builds the Instance object, not an XML element. It returns early once m_instance exists,
        /// resolves TypeName the same way GetNewInstance does but never forces the resolution
        /// error, and leaves m_instance null when nothing resolves.
        /// </summary>
        private void CreateElement()
        {
            if (m_instance != null)
            {
                return;
            }

            // Reading TypeName here can reach Project.Throw when the element has no type name.
            Type type = AssemblyUtilities.GetType(TypeName, false);
            if (type == null)
            {
                type = GalreTo.Model.Common.Templating.Template.GetTemplateType(TypeName);
            }

            if (type == null)
            {
                // impossible to create plus don't want to force to build the plugin. 
                return;
            }

            m_instance = Activator.CreateInstance(type);
        }
        #endregion

        private void OnPropertyChanged(string propertyName)
        {
            // The delegate is copied to a local before the null check, so a handler removed on
            // another thread between the check and the call cannot leave a null to invoke.
            PropertyChangedEventHandler changedEvent = this.m_propertyChanged;
            if (changedEvent != null)
            {
                changedEvent(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region IFormattable Members
        /// <summary>
        /// Returns a formatted string for the SubProducer.
        /// </summary>
        /// <param name="format">The format string.</param>
        /// <param name="formatProvider">The format provider.</param>
        /// <returns>A formatted string.</returns>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            // A null or empty format falls back to the parameterless ToString.
            if (string.IsNullOrEmpty(format))
            {
                return ToString();
            }

            // A format framed by these two Handler strings is treated as an XPath query against
            // the element. For example, a 20-character format yields Substring(8, 11), which drops
            // the first eight characters and the last one.
            if (format.StartsWith(Handler.GetValue<string>(352, Assembly.GetExecutingAssembly())) && format.EndsWith(Handler.GetValue<string>(626, Assembly.GetExecutingAssembly())) && m_element != null)
            {
                string xpath = format.Substring(8, format.Length - 8 - 1);
                try
                {
                    XmlNode node = m_element.SelectSingleNode(xpath);
                    if (node == null)
                    {
                        return string.Empty;
                    }
                    // XmlNode.Value is null for element nodes, so only attribute, text and similar
                    // nodes produce text; a query with no match returns an empty string.
                    return node.Value;
                }
                catch
                {
                    // An invalid expression returns the framed expression text instead of
                    // throwing.
                    return Handler.GetValue<string>(352, Assembly.GetExecutingAssembly()) + xpath + Handler.GetValue<string>(626, Assembly.GetExecutingAssembly());
                }
            }

            // Any other format goes to ConvertUtilities.Format with this object.
            return GalreTo.Runtime.Utilities.ConvertUtilities.Format(this, format, formatProvider);
        }
        #endregion

        /// <summary>
        /// Gets the xml element that represents this sub producer.
        /// </summary>
        public XmlElement Element
        {
            get
            {
                return m_element;
            }
            // The assigned value is ignored; the backing element changes only through the
            // constructor, Buubdi and Efubdi.
            set
            { 
            }
        }

        /// <summary>
        /// A new single-item array is built on every read.
        /// </summary>
        XmlElement[] IXmlElementOwner.Elements
        {
            get
            {
                return new XmlElement[] { Element };
            }
        }

        public Producer Parent
        {
            get
            {
                return m_parent;
            }
            // Only Buubdi and Efubdi change the parent.
            private set
            {
                m_parent = value;
            }
        }

        Node IChildNode.Parent
        {
            get
            {
                return Parent;
            }
        }

        /// <summary>
        /// Null whenever the sub producer is detached; AddToGeneratedFiles and UniqueId depend on
        /// this.
        /// </summary>
        public Project Project
        {
            get
            {
                if (this.Parent == null)
                {
                    return null;
                }
                return this.Parent.Project;
            }
        }

        #region Validation
        /// <summary>
        /// Error validates the whole object with a null culture, while the indexer validates a
        /// single member name.
        /// </summary>
        string IDataErrorInfo.Error
        {
            get { return this.Validate(null); }
        }

        string IDataErrorInfo.this[string columnName]
        {
            get { return this.Validate(null, columnName); }
        }

        /// <summary>Validates the object.</summary>
        /// <param name="culture">The culture to use for validation.</param>
        /// <returns>The validation error or null.</returns>
        public string Validate(CultureInfo culture)
        {
            return this.Validate(culture, null);
        }

        /// <summary>Validates the object.</summary>
        /// <param name="culture">The culture to use for validation.</param>
        /// <param name="memberName">The member name for validation or null.</param>
        /// <returns>The validation error or null.</returns>
        public string Validate(CultureInfo culture, string memberName)
        {
            // Joins the collected messages with line breaks; for example, messages "A" and "B"
            // give "A", a newline, then "B". Returns null when nothing is collected.
            List<GalreToValidationException> list = new List<GalreToValidationException>();
            this.Validate(culture, memberName, list);
            if (list.Count == 0)
                return null;
            StringBuilder message = new StringBuilder();
            foreach (GalreToValidationException validationException in list)
            {
                if (message.Length > 0)
                    message.AppendLine();
                message.Append(validationException.Message);
            }
            return message.ToString();
        }

        /// <summary>Validates the object.</summary>
        /// <param name="culture">The culture to use for validation.</param>
        /// <param name="memberName">The member name for validation or null.</param>
        /// <param name="results">The results.</param>
        public void Validate(CultureInfo culture, string memberName, IList<GalreToValidationException> results)
        {
            if (results == null)
                throw new ArgumentNullException("results");
        }
        #endregion

        #region IComparable Members

        int IComparable.CompareTo(object obj)
        {
            // A non-SubProducer argument becomes null through "as", so it also ends in
            // ArgumentNullException.
            return CompareTo(obj as SubProducer);
        }

        #endregion

        public int CompareTo(SubProducer other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(Handler.GetValue<string>(3014, Assembly.GetExecutingAssembly()));
            }
            // Orders by SortOrder alone, so an unset -1 sorts before an explicit 3, and equal
            // orders compare as 0.
            return this.SortOrder.CompareTo(other.SortOrder);
        }

        #region INodeInfo Members

        /// <summary>
        /// Borrows the parent producer's id, or Guid.Empty while detached.
        /// </summary>
        Guid INodeInfo.Id
        {
            get
            {
                if (this.Parent != null)
                {
                    return ((INodeInfo)this.Parent).Id;
                }
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Borrows the parent producer's file path, or null while detached.
        /// </summary>
        string INodeInfo.FilePath
        {
            get
            {
                if (this.Parent != null)
                {
                    return ((INodeInfo)this.Parent).FilePath;
                }
                return null;
            }
        }

        public bool HasLineInfo()
        {
            // Line info comes from whatever node info Node.GetNodeInfo finds for this sub
            // producer.
            INodeInfo info = Node.GetNodeInfo(this);
            return info != null && info.HasLineInfo();
        }

        public int LineNumber
        {
            get
            {
                // Returns 0 when no node info or no line info is available, which matches the
                // behaviour of LinePosition.
                INodeInfo info = Node.GetNodeInfo(this);
                if (info != null && info.HasLineInfo())
                {
                    return info.LineNumber;
                }
                return 0;
            }
        }

        public int LinePosition
        {
            get
            {
                INodeInfo info = Node.GetNodeInfo(this);
                if (info != null && info.HasLineInfo())
                {
                    return info.LinePosition;
                }
                return 0;
            }
        }
        #endregion
    }
}
