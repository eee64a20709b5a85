/*
 * Holds the model project's license checks, its load and design entry points, its XML save
 * overrides, its embedded grammar and schema resources, its load and import event raisers, and its
 * short-identifier generation. Loading resolves the package's root part and merges load options
 * with those stored in the document. An optional template pass can replace the document's XML,
 * then change tracking is switched off while options and nodes are parsed. Saving writes only some
 * children and attributes, and the entity-count limit is checked before the base writer runs.
 * License checks run when a project is initialized, on every CheckFeature call and on each Write.
 */
namespace GalreTo.Model
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Text;
    using System.Xml;
    using System.Xml.Schema;
    using GalreTo.Model.Common;
    using GalreTo.Model.Common.Design;
    using GalreTo.Model.Common.Naming;
    using GalreTo.Model.Common.Templating;
    using GalreTo.Model.Design;
    using GalreTo.Model.Naming;
    using GalreTo.Model.Packaging;
    using GalreTo.Model.Persistence;
    using GalreTo.Model.Production;
    using GalreTo.Model.UI;
    using GalreTo.Runtime;
    using GalreTo.Runtime.Utilities;
    using SytaRa.License;

    /// <summary>
    /// The model project.
    /// </summary>
    public sealed partial class Project : Node, IDynamicDefaultValueProvider, IDisplayNamedObject, IServiceContainer, IDescribable, IMultiNodeSelector, IRuleCollectionNode
    {
        #region CheckLicense

        /// <summary>
        /// Checks the assembly that defines Handler before any licensed feature is used. It throws
        /// a GalreToLicenseException at the first failed step: two Handler lookups, the strong-name
        /// signature of the assembly file, then its public key token.
        /// </summary>
        private static void VerifyLicenseAssembly()
        {
            Assembly licenseAssembly = typeof(Handler).Assembly;
            // The string value that Handler returns for a key read through Handler must be
            // present. A null or empty result stops the check here.
            if (String.IsNullOrEmpty(Handler.GetValue<string>(Handler.GetValue<int>(1693, Assembly.GetExecutingAssembly()))))
            {
                throw new GalreToLicenseException(Handler.GetValue<string>(2290, Assembly.GetExecutingAssembly()));
            }
            if (Handler.GetValue<Guid>(Handler.GetValue<int>(193, Assembly.GetExecutingAssembly())) == Guid.Empty)
            {
                throw new GalreToLicenseException(Handler.GetValue<string>(711, Assembly.GetExecutingAssembly()));
            }
            bool wasVerified;
            // Verifies the strong-name signature of the file at licenseAssembly.Location. Passing
            // false means verification is not forced.
            if (!StrongNameSignatureVerificationEx(licenseAssembly.Location, false, out wasVerified))
            {
                throw new GalreToLicenseException(Handler.GetValue<string>(747, Assembly.GetExecutingAssembly()));
            }
            byte[] token = licenseAssembly.GetName().GetPublicKeyToken();
            // The token must be exactly 8 bytes and match byte by byte. Byte 6 must be zero and
            // every other byte must equal an integer looked up through Handler. A null token or
            // one of another length is rejected before any byte is read.
            if (token == null
                || token.Length != 8
                || token[7] != Handler.GetValue<int>(2056, Assembly.GetExecutingAssembly())
                || token[6] != 0
                || token[5] != Handler.GetValue<int>(2922, Assembly.GetExecutingAssembly())
                || token[4] != Handler.GetValue<int>(65, Assembly.GetExecutingAssembly())
                || token[3] != Handler.GetValue<int>(3335, Assembly.GetExecutingAssembly())
                || token[2] != Handler.GetValue<int>(3267, Assembly.GetExecutingAssembly())
                || token[1] != Handler.GetValue<int>(2314, Assembly.GetExecutingAssembly())
                || token[0] != Handler.GetValue<int>(2120, Assembly.GetExecutingAssembly()))
            {
                throw new GalreToLicenseException(Handler.GetValue<string>(3436, Assembly.GetExecutingAssembly()));
            }
        }

        /// <summary>
        /// Convenience overload with no process restriction, so the feature is checked in whatever
        /// process calls it.
        /// </summary>
        internal static void CheckFeature(int feature, ulong flags, string featureName)
        {
            CheckFeature(feature, flags, featureName, null);
        }

        internal static void CheckFeature(int feature, ulong flags, string featureName, string processName)
        {
            // The license assembly is re-verified on every call, before the process filter, so
            // even calls that skip the feature check can throw here.
            Project.VerifyLicenseAssembly();
            // With a processName, the feature is enforced only inside that executable. In any
            // other process the method returns quietly without checking the feature.
            if (processName != null && !Project.IsCurrentProcess(processName))
            {
                return;
            }
            if (!IsFeatureLicensed(feature, flags))
            {
                // The message places featureName between two strings looked up through Handler.
                throw new GalreToLicenseException(Handler.GetValue<string>(1117, Assembly.GetExecutingAssembly()) + featureName + Handler.GetValue<string>(1587, Assembly.GetExecutingAssembly()));
            }
        }

        /// <summary>
        /// Case-insensitive suffix match on the main module's file path. For example, a path ending
        /// in "\Tool.exe" matches "tool.exe", and so would a path ending in "MyTool.exe".
        /// </summary>
        internal static bool IsCurrentProcess(string fileName)
        {
            Process process = System.Diagnostics.Process.GetCurrentProcess();
            return process.MainModule.FileVersionInfo.FileName.EndsWith(fileName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gets the first activation date of the license.
        /// </summary>
        public static DateTime FirstActivationDate
        {
            get
            {
                // The stored value is converted to local time, so MaximumDays and UsedDays are
                // computed in local time.
                return Handler.GetValue<DateTime>(FirstActivationDateKey).ToLocalTime();
            }
        }

        /// <summary>
        /// Gets the expiration date of the license.
        /// </summary>
        public static DateTime ExpirationDate
        {
            get
            {
                return Handler.GetValue<DateTime>(ExpirationDateKey).ToLocalTime();
            }
        }

        /// <summary>
        /// Gets the total number of days the license is valid for.
        /// </summary>
        public static int MaximumDays
        {
            get
            {
                // TimeSpan.Days truncates toward zero. An expiry 30.5 days after activation gives
                // 30.
                int days = ExpirationDate.Subtract(FirstActivationDate).Days;
                // A negative span means expiry comes before activation. A fallback day count from
                // Handler is returned in that case.
                if (days < 0)
                {
                    return Handler.GetValue<int>(1756, Assembly.GetExecutingAssembly());
                }
                return days;
            }
        }

        /// <summary>
        /// Gets the total number of used days given the license.
        /// </summary>
        public static int UsedDays
        {
            get
            {
                // Counts whole days from first activation to now. It is negative if the clock
                // reads earlier than the activation date.
                return DateTime.Now.Subtract(FirstActivationDate).Days;
            }
        }

        #endregion

        #region Internal

        /// <summary>
        /// Sets search and save defaults, builds every model collection, then enforces the license
        /// period. Each collection is given this project as owner, except Interfaces, which gets
        /// null, and MetaDataFiles, which gets no owner.
        /// </summary>
        private void Initialize()
        {
            this.SearchEngineMaxTokenSize = ModelSearchIndex.DefaultMaxTokenSize;
            this.SearchEngineMinTokenSize = ModelSearchIndex.DefaultMinTokenSize;
            this.SearchEngineFullWords = ModelSearchIndex.DefaultFullWords;
            this.SyntaxType = PackageSaveOption.Normalized;
            this.EventsController = new NotifyXmlPropertyDescriptorCollection();
            // Forwards dirty notifications from the tracked XML document to the project's
            // NodeChanged event through OnNodeDirty.
            this.EventsController.NodeDirty += new EventHandler<NodeChangedEventArgs>(this.OnNodeDirty);
            // The project is its own project and its own node parent, which makes it the root of
            // the node tree.
            this._project = this;
            this._project._nodeParent = this;
            this.UserTypes = new UserTypeCollection(this);
            this.stores = new StoreCollection(this);
            this.Producers = new ProducerCollection(this);
            this.Types = new BaseTypeCollection(this);
            this.Interfaces = new InterfaceCollection(null);
            this.Sets = new SetCollection(this);
            this.Entities = new EntityCollection(this);
            this.Enumerations = new EnumerationCollection(this);
            this.Applications = new ApplicationCollection(this);
            this.Database = new Database(this);
            this.Rules = new RuleCollection(this);
            this.surfaces = new SurfaceCollection(this);
            this.References = new ReferenceCollection(this);
            this.Patterns = new PatternCollection(this);
            this.Descriptors = new DescriptorCollection(this);
            this.RendererDescriptors = new RendererDescriptorCollection(this);
            this.MetaDataFiles = new MetaDataFileCollection();
            // Runs after all collections exist. It throws when MaximumDays is negative or when the
            // used days have reached it. For example, with 30 maximum days, 29 used days passes
            // and 30 used days throws.
            this.lookupTable = new Hashtable();
            if (MaximumDays < 0 || UsedDays >= MaximumDays)
            {
                throw new GalreToLicenseException(Handler.GetValue<string>(3206, Assembly.GetExecutingAssembly()));
            }
        }

        #endregion

        #region OnNamespaceChanged

        internal void OnNamespaceChange(Namespace changedNamespace)
        {
            // Copies the delegate to a local so a subscriber removed between the null check and
            // the call cannot cause a null invocation.
            EventHandler<NamespaceChangedEventArgs> handler = this.NamespaceChanged;
            if (handler != null)
            {
                handler(this, new NamespaceChangedEventArgs(changedNamespace));
            }
        }

        #endregion

        #region OnNodeDirty

        /// <summary>
        /// Re-raises the event with the project as sender and passes the original event arguments
        /// through unchanged.
        /// </summary>
        internal void OnNodeDirty(object sender, NodeChangedEventArgs e)
        {
            EventHandler<NodeChangedEventArgs> handler = this.NodeChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion

        #region Load

        /// <summary>
        /// Loads the project from the file name.
        /// </summary>
        /// <param name="fileName">The project file name.</param>
        public void Load(string fileName)
        {
            // ShowFullNamesWithTypes is the default load option when none is given.
            this.Load(fileName, ProjectLoadOptions.ShowFullNamesWithTypes);
        }

        /// <summary>
        /// Loads the project from the file name.
        /// </summary>
        /// <param name="fileName">The project file name.</param>
        /// <param name="options">The project load options.</param>
        public void Load(string fileName, ProjectLoadOptions options)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException("fileName");
            }
            // A new package is created for every load, and this project is handed to it to open.
            ProjectPackage package = new ProjectPackage();
            package.OpenProject(this, fileName, options);
        }

        /// <summary>
        /// Loads from an opened package. It requires a root model part with a model document,
        /// merges the caller's options with those stored on the root element, and parses the
        /// document as a root load with no template and no import.
        /// </summary>
        internal void Load(ProjectPackage package, ProjectLoadOptions options)
        {
            if (package == null)
            {
                throw new ArgumentNullException(Handler.GetValue<string>(533, Assembly.GetExecutingAssembly()));
            }
            this.Part = package.RootModelPart;
            if (this.Part == null)
            {
                // When no root part exists, the document error recorded on the first part is
                // rethrown if there is one, so the real parse failure is reported instead of the
                // generic message.
                if (package.Parts.Count > 0 && package.Parts[0].ModelDocumentError != null)
                {
                    throw package.Parts[0].ModelDocumentError;
                }
                throw new CodeFluentException(MessageFormatter.Format(Handler.GetValue<string>(1317, Assembly.GetExecutingAssembly()), package.FilePath));
            }
            this.document = this.Part.ModelDocument;
            if (this.document == null)
            {
                throw new CodeFluentException(MessageFormatter.Format(Handler.GetValue<string>(1317, Assembly.GetExecutingAssembly()), package.FilePath));
            }
            // The document is registered for change tracking before any parsing.
            this.EventsController.Register(this.document);
            // Stores the caller's options first. LoadDocument later overwrites LoadOptions with
            // the merged value.
            this.LoadOptions = options;
            ProjectLoadOptions documentOptions = XmlUtilities.GetAttribute<ProjectLoadOptions>((XmlNode)this.Element, Handler.GetValue<string>(2222, Assembly.GetExecutingAssembly()), ProjectLoadOptions.None);
            if (documentOptions != ProjectLoadOptions.None)
            {
                // If the document's options contain every bit of a mask looked up through Handler,
                // they replace the caller's options. Otherwise both sets are OR-ed, so the
                // document can add flags but never remove them.
                if (((int)documentOptions & Handler.GetValue<int>(163, Assembly.GetExecutingAssembly())) == Handler.GetValue<int>(163, Assembly.GetExecutingAssembly()))
                {
                    options = documentOptions;
                }
                else
                {
                    options |= documentOptions;
                }
            }
            this.LoadDocument(null, package.RootModelPart.FilePath, options, false, false, null);
        }

        /// <summary>
        /// Gets the import path from an import element of the document.
        /// </summary>
        /// <param name="import">The import element.</param>
        /// <returns>A string representing the import path.</returns>
        public string GetImportPath(XmlElement import)
        {
            if (import == null)
            {
                throw new ArgumentNullException(Handler.GetValue<string>(2400, Assembly.GetExecutingAssembly()));
            }
            // A missing path attribute is reported through Throw, and null is returned if Throw
            // returns.
            string path = XmlUtilities.GetAttribute<string>((XmlNode)import, Handler.GetValue<string>(1842, Assembly.GetExecutingAssembly()), (string)null);
            if (path == null)
            {
                Throw(this, new CodeFluentException(Node.CreateNodeInfo((Node)this, import as IXmlLineInfo), MessageFormatter.Format(Handler.GetValue<string>(3020, Assembly.GetExecutingAssembly()))));
                return null;
            }
            CultureInfo culture = CultureInfo.CurrentCulture;
            // The path is a composite format string in which {0} becomes DefaultNamespace. For
            // example, "{0}.Parts.xml" with namespace "Sample" yields "Sample.Parts.xml". Literal
            // braces in a path would have to be doubled.
            path = string.Format(culture, path, DefaultNamespace);
            if (!Path.IsPathRooted(path))
            {
                // Relative paths are resolved against the directory of the current part's file.
                path = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(this.Part.FilePath), path));
                // An import that resolves to the current part's own file is rejected, using a
                // case-insensitive comparison, so a part cannot import itself. Rooted paths skip
                // this check.
                if (String.Compare(path, this.Part.FilePath, true, CultureInfo.CurrentCulture) == 0)
                {
                    Throw(this, new CodeFluentException(Node.CreateNodeInfo((Node)this, import as IXmlLineInfo), MessageFormatter.Format(Handler.GetValue<string>(436, Assembly.GetExecutingAssembly()), this.Part.FilePath)));
                    return null;
                }
            }
            return path;
        }

        /// <summary>
        /// Returns true if the specified import is to be runned as a template.
        /// </summary>
        /// <param name="import">The import element.</param>
        /// <returns></returns>
        public static bool IsTemplateImport(XmlElement import)
        {
            if (import == null)
            {
                throw new ArgumentNullException("import");
            }
            // Reads the runTemplate boolean attribute of the import element.
            return XmlUtilities.GetAttribute<bool>(import, "runTemplate");
        }

        /// <summary>
        /// Parses the project document. The parent is null for the root load. When runTemplate is
        /// set, filePath is run as a template and its output replaces the document's XML before
        /// parsing.
        /// </summary>
        private void LoadDocument(Project parent, string filePath, ProjectLoadOptions options, bool runTemplate, bool imported, XmlElement importElement)
        {
            // The model-load producer event is raised before anything else, even when the document
            // check below then throws.
            this.OnProducerEvent(this, ProductionEventArgs.CreateModelLoadEvent(filePath, options, runTemplate, imported));
            this.LoadOptions = options;
            if (this.document == null)
            {
                throw new CodeFluentInternalException();
            }
            // A fresh search index is built only for the root load, and only when the options
            // contain every bit of a mask looked up through Handler. Imports reuse the existing
            // index.
            if (parent == null && ((int)options & Handler.GetValue<int>(2950, Assembly.GetExecutingAssembly())) == Handler.GetValue<int>(2950, Assembly.GetExecutingAssembly()))
            {
                this.modelState = new ModelSearchIndex();
                this.modelState.FullWords = this.SearchEngineFullWords;
                this.modelState.MaxTokenSize = this.SearchEngineMaxTokenSize;
                this.modelState.MinTokenSize = this.SearchEngineMinTokenSize;
                SearchEngineOptions searchOptions = this.SearchEngineOptions;
                // The FullWords flag in SearchEngineOptions forces full-word indexing even when
                // SearchEngineFullWords is false.
                if ((searchOptions & SearchEngineOptions.FullWords) == SearchEngineOptions.FullWords)
                {
                    this.modelState.FullWords = true;
                }
            }
            this.rootCategory = Category.Create(this, this.document);
            if (runTemplate)
            {
                Template template = new Template();
                template.AddParameterDirective(Handler.GetValue<string>(409, Assembly.GetExecutingAssembly()), typeof(Project).FullName);
                // The extra true argument distinguishes this element parameter's directive from
                // the project parameter's directive above.
                template.AddParameterDirective(Handler.GetValue<string>(3041, Assembly.GetExecutingAssembly()), typeof(System.Xml.XmlElement).FullName, true);
                template.AddNamespaceDirective(typeof(Entity).Namespace);
                template.AddNamespaceDirective(typeof(Application).Namespace);
                template.AddReferenceDirective(typeof(Entity));
                template.AddReferenceDirective(typeof(GalreToContext));
                template.AddReferenceDirective(typeof(System.Diagnostics.Trace));
                template.AddReferenceDirective(typeof(System.Xml.XmlDocument));
                template.Load(filePath, (TemplateOptions)Handler.GetValue<int>(604, Assembly.GetExecutingAssembly()));
                template.Build();
                // Parameter names match the two parameter directives declared on the template, so
                // the template receives the parent project and the import element.
                Hashtable parameters = new Hashtable();
                parameters.Add(Handler.GetValue<string>(409, Assembly.GetExecutingAssembly()), parent);
                parameters.Add(Handler.GetValue<string>(3041, Assembly.GetExecutingAssembly()), importElement);
                this.OnLoadingEvent(1, Handler.GetValue<string>(2777, Assembly.GetExecutingAssembly()));
                string xml = null;
                try
                {
                    // A successful run overwrites the whole document with the generated XML.
                    xml = template.Run(parameters);
                    this.document.LoadXml(xml);
                }
                catch (XmlException ex)
                {
                    // When Run itself failed, there is no output to save, so only the error and
                    // the part's path are reported.
                    if (string.IsNullOrEmpty(xml))
                    {
                        Throw(this, new CodeFluentException(MessageFormatter.Format(Handler.GetValue<string>(218, Assembly.GetExecutingAssembly()), ex.Message, this.Part.FilePath), ex));
                        return;
                    }
                    // When the generated XML fails to parse, it is written beside the template
                    // file under a changed extension, and that path is included in the report so
                    // the output can be inspected.
                    string outputPath = Path.ChangeExtension(filePath, Handler.GetValue<string>(2476, Assembly.GetExecutingAssembly()));
                    File.WriteAllText(outputPath, xml);
                    Throw(this, new CodeFluentException(MessageFormatter.Format(Handler.GetValue<string>(416, Assembly.GetExecutingAssembly()), ex.Message, this.Part.FilePath, outputPath), ex));
                    return;
                }
            }
            // Events are disabled while options are loaded and nodes are parsed, so building the
            // model raises no dirty notifications.
            this.EventsController.Disable();
            this.LoadProjectOptions(options);
            this.Parse(options, imported);
            this.EventsController.Enable();
        }

        /// <summary>
        /// Sets up an empty project for design mode. It creates a new document whose root element
        /// carries the given XML namespace as an attribute, then binds the package's root part and
        /// registers the document for change tracking. No parsing happens here.
        /// </summary>
        internal void Design(ProjectPackage package, string xmlNamespace, ProjectDesignOptions designOptions)
        {
            this.document = new XmlLineInfoDocument();
            this.DesignMode = true;
            this.DesignOptions = designOptions;
            XmlElement root = this.document.CreateElement(Handler.GetValue<string>(1439, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(1414, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(3245, Assembly.GetExecutingAssembly()));
            XmlUtilities.SetAttribute(root, Handler.GetValue<string>(1997, Assembly.GetExecutingAssembly()), xmlNamespace);
            this.document.AppendChild(root);
            this.Part = package.RootModelPart;
            this.EventsController.Register(this.document);
        }

        #endregion

        #region Producers

        /// <summary>
        /// Creates a producer using the specified type name and name and adds it to the producer collection.
        /// </summary>
        /// <param name="typeName">The full name of the producer type that implements CodeFluent.Runtime.Producers.IProducer.</param>
        /// <param name="name">The name of the producer.</param>
        /// <returns>A producer.</returns>
        public Producer CreateProducer(string typeName, string name)
        {
            if (typeName == null)
            {
                throw new ArgumentNullException(Handler.GetValue<string>(870, Assembly.GetExecutingAssembly()));
            }
            // The final false is passed through to Producer.CreateXmlElement.
            XmlElement element = Producer.CreateXmlElement(this, typeName, name, false);
            // The post-increment gives each producer created here the next index value, starting
            // from the current producerIndex.
            Producer producer = new Producer(this, this.producerIndex++, element);
            this.Producers.Add(producer);
            return producer;
        }

        #endregion

        #region Overridable

        /// <exclude/>
        protected override void WriteChildNodes(XmlWriter writer, ProjectSaveOptions options)
        {
            // After the base children, raw child elements of Element that match a namespace and a
            // local name are copied verbatim. The namespace is the same one used for the root
            // element in Design.
            base.WriteChildNodes(writer, options);
            foreach (XmlNode childNode in this.Element.ChildNodes)
            {
                if (childNode.NamespaceURI == Handler.GetValue<string>(3245, Assembly.GetExecutingAssembly()) && childNode.LocalName == Handler.GetValue<string>(2400, Assembly.GetExecutingAssembly()))
                {
                    childNode.WriteTo(writer);
                }
            }
        }

        /// <exclude/>
        protected override void WriteChildNode(XmlWriter writer, Node node, ProjectSaveOptions options)
        {
            // Sets, hints, applications and the default store are never written as child nodes.
            // Every other node goes to the base writer.
            if (node as Set != null)
            {
                return;
            }
            if (node as Hint != null)
            {
                return;
            }
            if (node as Application != null)
            {
                return;
            }
            Store store = node as Store;
            if (store != null && store == this.DefaultStore)
            {
                return;
            }
            base.WriteChildNode(writer, node, options);
        }

        /// <exclude/>
        protected override void WriteAttributes(XmlWriter writer, ProjectSaveOptions options)
        {
            this.InternalWriteAttributes(writer, options, null);
        }

        /// <summary>
        /// Writes the project's root attributes. An explicit defaultNamespace overrides
        /// DefaultNamespace. Some attributes are recomputed from properties, while others are
        /// copied from the loaded element so their values survive a save.
        /// </summary>
        internal void InternalWriteAttributes(XmlWriter writer, ProjectSaveOptions options, string defaultNamespace)
        {
            if (defaultNamespace != null)
            {
                writer.WriteAttributeString(Handler.GetValue<string>(1997, Assembly.GetExecutingAssembly()), defaultNamespace);
            }
            else
            {
                writer.WriteAttributeString(Handler.GetValue<string>(1997, Assembly.GetExecutingAssembly()), this.DefaultNamespace);
            }
            base.WriteAttributes(writer, options);
            // A custom naming convention is saved by its assembly-qualified type name. Otherwise
            // any value already present on the element is kept as it is.
            if (this.NamingConvention != null && this.NamingConvention.GetType() != typeof(BaseNamingConvention))
            {
                writer.WriteAttributeString(Handler.GetValue<string>(99, Assembly.GetExecutingAssembly()), this.NamingConvention.GetType().AssemblyQualifiedName);
            }
            else
            {
                WriteAttributeIfNotNull(writer, Handler.GetValue<string>(99, Assembly.GetExecutingAssembly()), XmlUtilities.GetAttribute((XmlNode)this.Element, Handler.GetValue<string>(99, Assembly.GetExecutingAssembly()), (string)null));
            }
            if (this.OutputEncodingEmitIdentifier)
            {
                // Encoding has no == overload, so this compares references. Only the shared
                // Encoding.UTF8 instance is omitted; every other encoding is written.
                if (this.OutputEncoding != Encoding.UTF8)
                {
                    writer.WriteAttributeString(Handler.GetValue<string>(639, Assembly.GetExecutingAssembly()), this.OutputEncoding.HeaderName);
                }
            }
            else
            {
                // Without the emit-identifier flag, the encoding header name is always written,
                // even for UTF-8.
                writer.WriteAttributeString(Handler.GetValue<string>(639, Assembly.GetExecutingAssembly()), this.OutputEncoding.HeaderName);
            }
            string attributeValue = XmlUtilities.GetAttribute((XmlNode)this.Element, Handler.GetValue<string>(1613, Assembly.GetExecutingAssembly()), (string)null);
            if (!string.IsNullOrEmpty(attributeValue))
            {
                writer.WriteAttributeString(Handler.GetValue<string>(1613, Assembly.GetExecutingAssembly()), attributeValue);
            }
            string signature = ConvertUtilities.Nullify(this.EditorSignature, true);
            if (signature != null)
            {
                writer.WriteAttributeString(Handler.GetValue<string>(2385, Assembly.GetExecutingAssembly()), signature);
            }
            if (this.DefaultGlobalMessagesPart != null)
            {
                writer.WriteAttributeString(Handler.GetValue<string>(220, Assembly.GetExecutingAssembly()), this.DefaultGlobalMessagesPart.RelativePath);
            }
            if (this.DefaultInstancesPart != null)
            {
                writer.WriteAttributeString(Handler.GetValue<string>(1509, Assembly.GetExecutingAssembly()), this.DefaultInstancesPart.RelativePath);
            }
        }

        /// <exclude/>
        protected override bool Write(XmlWriter writer, ProjectSaveOptions options)
        {
            // Saving is refused when the entity count exceeds MaximumEntities. A count equal to
            // the limit is still written.
            if (this.Entities.Count > Project.MaximumEntities)
            {
                throw new GalreToLicenseException(Handler.GetValue<string>(1421, Assembly.GetExecutingAssembly()) + MaximumEntities + Handler.GetValue<string>(700, Assembly.GetExecutingAssembly()));
            }
            return base.Write(writer, options);
        }

        #endregion

        #region GetCfqlGrammar

        /// <summary>
        /// Returns the CFQL grammar.
        /// </summary>
        /// <returns></returns>
        public static string GetCfqlGrammar()
        {
            // The resource name is the assembly's simple name followed by a suffix looked up
            // through Handler. A missing resource throws an internal exception naming the resource
            // and the assembly.
            string resourceName = Assembly.GetExecutingAssembly().GetName().Name + Handler.GetValue<string>(367, Assembly.GetExecutingAssembly());
            System.IO.Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
            if (stream == null)
            {
                throw new CodeFluentInternalException(MessageFormatter.Format(Handler.GetValue<string>(3015, Assembly.GetExecutingAssembly()), resourceName, Assembly.GetExecutingAssembly().FullName));
            }
            // Disposing the reader also closes the resource stream.
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        #endregion

        #region GetSchema

        /// <summary>
        /// Get the Xsd Schema of this project.
        /// </summary>
        /// <returns>An XmlSchema instance.</returns>
        public static XmlSchema GetSchema()
        {
            string resourceName = Assembly.GetExecutingAssembly().GetName().Name + Handler.GetValue<string>(1269, Assembly.GetExecutingAssembly());
            System.IO.Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
            if (stream == null)
            {
                throw new CodeFluentInternalException(MessageFormatter.Format(Handler.GetValue<string>(3015, Assembly.GetExecutingAssembly()), resourceName, Assembly.GetExecutingAssembly().FullName));
            }
            // The handler throws on every validation event raised while reading, so any reported
            // schema problem aborts GetSchema.
            XmlSchema schema = XmlSchema.Read(stream, new ValidationEventHandler(OnSchemaValidation));
            stream.Close();
            return schema;
        }

        private static void OnSchemaValidation(object sender, ValidationEventArgs e)
        {
            throw new CodeFluentException(MessageFormatter.Format("schemaValidationFailed", e.Message));
        }

        #endregion

        #region OnLoad

        internal void OnLoadingEvent(int step, string message)
        {
            this.OnLoadEvent(new LoadEventArgs(step, message));
        }

        /// <summary>
        /// Returns whether loading should continue. The answer is true when nobody is subscribed.
        /// All handlers share one args instance, so the last handler to set Cancel decides.
        /// </summary>
        internal bool OnLoadingNodeEvent(XmlElement element, Node node, NodeType nodeType)
        {
            OnLoadNodeEventHandler handler = this.LoadingNode;
            if (handler == null)
            {
                return true;
            }
            LoadNodeEventArgs args = new LoadNodeEventArgs(element, node, nodeType);
            handler(this, args);
            return !args.Cancel;
        }

        /// <summary>
        /// Raises StepChanging for an import step. Handlers cannot cancel it.
        /// </summary>
        private void OnStepChangeEvent(ImportStep step)
        {
            OnStepChangeEventHandler handler = this.StepChanging;
            if (handler == null)
            {
                return;
            }
            StepChangeEventArgs args = new StepChangeEventArgs(step);
            handler(this, args);
        }

        /// <summary>
        /// Returns false when a handler cancels the import of the given element, and true when
        /// there are no subscribers.
        /// </summary>
        internal bool OnImportingEvent(XmlElement element)
        {
            OnImportEventHandler handler = this.Importing;
            if (handler == null)
            {
                return true;
            }
            ImportEventArgs args = new ImportEventArgs(element);
            handler(this, args);
            return !args.Cancel;
        }

        internal void OnImportedEvent(XmlElement element)
        {
            OnImportEventHandler handler = this.Imported;
            if (handler == null)
            {
                return;
            }
            ImportEventArgs args = new ImportEventArgs(element);
            handler(this, args);
        }

        private void OnLoadEvent(LoadEventArgs e)
        {
            OnLoadEventHandler handler = this.Loading;
            if (handler == null)
            {
                return;
            }
            handler(this, e);
        }

        /// <summary>
        /// Passes the caller's sender through instead of the project, so producers can appear as
        /// the source of the event.
        /// </summary>
        internal void OnProducerEvent(object sender, ProductionEventArgs e)
        {
            Producer.OnProductionEventHandler handler = this.Producing;
            if (handler == null)
            {
                return;
            }
            handler(sender, e);
        }

        #endregion

        #region ModelUniqueShortIdentifiersLength

        /// <summary>
        /// Gets or sets the length of short identifiers.
        /// </summary>
        /// <remarks>
        /// Use this method to generate smaller identifiers but take care about uniqueness.
        /// Smaller identifiers can mean conficts with already used identifiers.
        /// Value is 6 by default and can not go under 3.
        /// </remarks>
        [Category("Production")]
        [DisplayName("Model Unique Short Identifiers Length")]
        [ModelValue(6)]
        [Description("Defines the length of short identifiers.")]
        [ModelLevel(ModelLevel.Sophisticated)]
        public int ModelUniqueShortIdentifiersLength
        {
            get
            {
                // The getter defaults to 6 and clamps to at least 3. A stored value of 2 is
                // reported as 3.
                int length = XmlUtilities.GetAttribute((XmlNode)this.Element, "modelUniqueShortIdentifiersLength", 6, (IFormatProvider)CultureInfo.CurrentCulture);
                if (length < 3)
                {
                    length = 3;
                }
                return length;
            }
            set
            {
                // Compares against the clamped value, so setting 3 over a stored 2 writes nothing
                // and the stored 2 remains. The number is written with the current culture.
                if (value != this.ModelUniqueShortIdentifiersLength)
                {
                    XmlUtilities.SetAttribute((XmlNode)this.Element, Handler.GetValue<string>(2291, Assembly.GetExecutingAssembly()), value.ToString());
                }
            }
        }

        #endregion

        #region CreateNodesShortIds

        /// <summary>
        /// Builds the unique short identifiers of the project nodes.
        /// </summary>
        /// <param name="refresh">Forces the identifiers build.</param>
        public void CreateNodesShortIds(bool refresh)
        {
            // The ids are computed once and cached. Only refresh forces a rebuild.
            if (this._nodesShortIdsCreated && !refresh)
            {
                return;
            }
            int length = this.ModelUniqueShortIdentifiersLength;
            Dictionary<string, Node> nodes = new Dictionary<string, Node>();
            CollectNodes(nodes, this);
            // The length is raised to 2 plus the truncated logarithm of the node count, in a base
            // looked up through Handler, whenever that exceeds the configured length. The count is
            // at least 1 because the project itself is collected.
            if (2 + (int)Math.Log(nodes.Count, Handler.GetValue<double>(2487, Assembly.GetExecutingAssembly())) > length)
            {
                length = 2 + (int)Math.Log(nodes.Count, Handler.GetValue<double>(2487, Assembly.GetExecutingAssembly()));
            }
            // BuildShortNames yields pairs of short name and node key. Each pair's value finds its
            // node, which then receives the short name.
            foreach (KeyValuePair<string, string> pair in ShortNameUtilities.BuildShortNames(nodes.Keys, length))
            {
                nodes[pair.Value].ModelUniqueShortId = pair.Key;
            }
            this._nodesShortIdsCreated = true;
        }

        /// <summary>
        /// Depth-first walk keyed by the formatted PermanentModelId. A node already seen is not
        /// descended into again, so shared children and cycles are visited once, and the first node
        /// found for an id is kept.
        /// </summary>
        private static void CollectNodes(Dictionary<string, Node> nodes, Node node)
        {
            if (nodes.ContainsKey(node.PermanentModelId.ToString(Handler.GetValue<string>(2525, Assembly.GetExecutingAssembly()))))
            {
                return;
            }
            nodes.Add(node.PermanentModelId.ToString(Handler.GetValue<string>(2525, Assembly.GetExecutingAssembly())), node);
            foreach (Node childNode in node.ChildNodes)
            {
                CollectNodes(nodes, childNode);
            }
        }

        #endregion
    }
}
