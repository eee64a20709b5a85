#region Using directives

using System;
using System.Linq;
using System.Xml;
using System.IO;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Drawing.Design;

using GalreTo.Model;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Design;
using GalreTo.Model.Persistence;
using GalreTo.Runtime.Compression;
using GalreTo.Runtime.Database.Design;
using GalreTo.Runtime.Database.Management;
using GalreTo.Runtime.Database.Management.SqlServer;
using GalreTo.Runtime.Utilities;
using GalreTo.Producers;
using GalreTo.Producers.CodeDom;
using GalreTo.Producers.SqlServer.Resources;

using GalreTo.Producers.SqlServer;
using ProcedureType = GalreTo.Runtime.Database.Management.ProcedureType;
using Persistence = GalreTo.Model.Persistence;

#endregion

namespace GalreTo.Producers.SqlServer
{
    /// <summary>
    /// Represents the SQL pivot script producer. 
    /// </summary>
    [Producer("http://www.sytara.com/codefluent/producers.sqlpivotscript/2013/1", "cfsps"), DefaultProperty("TargetDirectory"), Category("Persistence Layer Producers"), DisplayName("SQL Server Pivot Script"), TargetProperty("TargetDirectory")]
    public class SqlPivotScriptProducer : IProducer, IDataErrorInfo, IXmlElementOwner, INodeInfo, IXmlLineInfo, IProjectNode, IConnectionStringsHolder, IConnectionStringContext, GalreTo.Runtime.IConfigurable, IConfigurableProducer, IDescribable
    {
        #region Events

        /// <summary>
        /// Raised when an event occurs.
        /// </summary>
        public event Producer.OnProductionEventHandler Production;

        /// <summary>
        /// Raises the <see cref="SqlPivotScriptProducer.Production"/> event.
        /// </summary>
        /// <param name="sender">The producer raising the event.</param>
        /// <param name="e">The <see cref="ProductionEventArgs"/> value.</param>
        protected virtual void OnProduction(object sender, ProductionEventArgs e)
        {
            // The handler is copied first so that a subscriber removed between the null check and
            // the call cannot cause a null invocation.
            Producer.OnProductionEventHandler handler = this.Production;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        /// <summary>
        /// Raises a new warning event.
        /// </summary>
        /// <param name="warning">The warning text.</param>
        protected virtual void OnWarning(string warning)
        {
            if (warning == null)
                throw new ArgumentNullException("warning");
            this.Producer.OnInstanceProduction(this, ProductionEventArgs.CreateWarningEvent(warning, this.Producer.DisplayName));
        }

        /// <summary>
        /// Raises a new production parameter value event.
        /// </summary>
        /// <param name="name">The new parameter name.</param>
        /// <param name="value">The new parameter value.</param>
        protected void OnParameterValue(string name, object value)
        {
            if (name == null)
                throw new ArgumentNullException("name");
            this.OnProduction(this, ProductionEventArgs.CreateParameterValue(name, value));
        }

        #endregion

        #region IDataErrorInfo implementation

        /// <summary>
        /// A null member name validates every property.
        /// </summary>
        string IDataErrorInfo.Error { get { return this.Validate(null); } }
        string IDataErrorInfo.this[string columnName] { get { return Validate(columnName); } }

        #endregion

        #region IXmlElementOwner Members

        /// <summary>
        /// Returns an array of XML elements containing the XML configuration.
        /// </summary>
        XmlElement[] IXmlElementOwner.Elements
        {
            get
            {
                return new XmlElement[] { this.Element };
            }
        }

        #endregion

        #region INodeInfo implementation
        Guid INodeInfo.Id
        {
            get
            {
                // With no producer definition attached, an empty Guid is returned as the
                // identifier.
                if (this.Producer != null)
                    return ((INodeInfo)this.Producer).Id;
                return Guid.Empty;
            }
        }

        string INodeInfo.FilePath
        {
            get
            {
                if (this.Producer != null)
                    return ((INodeInfo)this.Producer).FilePath;
                return null;
            }
        }

        /// <summary>
        /// Determines if line numbers of the producer's documentation are accurate.
        /// </summary>
        /// <returns>A <see cref="Boolean"/> indicating if line numbers are accurate.</returns>
        public bool HasLineInfo()
        {
            INodeInfo info = Node.GetNodeInfo(this);
            return info != null && info.HasLineInfo();
        }

        /// <summary>
        /// Gets the line number of the producer's documentation.
        /// </summary>
        public int LineNumber
        {
            get
            {
                INodeInfo info = Node.GetNodeInfo(this);
                if (info == null || !info.HasLineInfo())
                    return 0;
                return info.LineNumber;
            }
        }

        /// <summary>
        /// Gets the line position of the producer's documentation.
        /// </summary>
        public int LinePosition
        {
            get
            {
                INodeInfo info = Node.GetNodeInfo(this);
                if (info == null || !info.HasLineInfo())
                    return 0;
                return info.LinePosition;
            }
        }

        #endregion

        #region Producer initialization

        void IConfigurableProducer.Configure(ProductionOptions options)
        {
            this.ProductionOptions = options;
        }

        /// <summary>
        /// Configures the producer based on an existing CodeFluent Entities project.
        /// </summary>
        /// <param name="project">The CodeFluent project.</param>
        /// <param name="producer">A XML element containing the producer's configuration.</param>
        public virtual void Initialize(Project project, Producer producer)
        {
            if (project == null)
                throw new ArgumentNullException("project");
            if (producer == null)
                throw new ArgumentNullException("producer");
            this.Project = project;
            this.Producer = producer;
            this.Element = producer.GetChildConfigurationElement();
        }

        /// <summary>
        /// Gets the producer definition.
        /// </summary>
        public Producer Producer
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the project to be used as the data source for the producer.
        /// </summary>
        public Project Project
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the production options for the producer.
        /// </summary>
        public ProductionOptions ProductionOptions
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the XML element containing the producer's configuration.
        /// </summary>
        public System.Xml.XmlElement Element
        {
            get;
            set;
        }

        #endregion

        #region Configuration

        /// <summary>
        /// Gets or sets the setting used to clean the target directory before production.
        /// </summary>
        [DefaultValue(false), Category("Production"), DisplayName("Clean Target Directory"), Description("Determines if the target directory is deleted before production begins."), ModelLevel(ModelLevel.Production)]
        public virtual bool CleanTargetDirectory
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "cleanTargetDirectory", false);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "cleanTargetDirectory", value.ToString());
            }
        }

        /// <summary>
        /// Gets or sets options for the production phase.
        /// </summary>
        [Description("Defines options for the production phase."), ModelValue(ProductionFlags.None), Category("Production"), ModelLevel(ModelLevel.Parameter), DisplayName("Production Flags")]
        public virtual ProductionFlags ProductionFlags
        {
            get
            {
                // When the attribute is absent, the flags set on the producer definition are used.
                // With no producer, the default is None.
                return XmlUtilities.GetAttribute(this.Element, "productionFlags", this.Producer != null ? this.Producer.ProductionFlags : ProductionFlags.None);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "productionFlags", value.ToString());
            }
        }

        /// <summary>
        /// Gets or sets the file format used for package building.
        /// </summary>
        [Description("Determines the format of the package file to build. Only used if BuildPackage is set to true."), DisplayName("Package File Format"), Category("Production"), DefaultValue(CompressionFileFormat.Zip), ModelLevel(ModelLevel.Production)]
        public virtual CompressionFileFormat PackageFileFormat
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "packageFileFormat", CompressionFileFormat.Zip);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "packageFileFormat", value.ToString());
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the instances must be produced.
        /// </summary>
        [Category("Production"), DisplayName("Produce Instances"), DefaultValue(true), Description("Determines if instances are added to the resulting files."), ModelLevel(ModelLevel.Production)]
        public virtual bool MustProduceInstances
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "produceInstances", true);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "produceInstances", value.ToString());
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the constraints must be produced.
        /// </summary>
        [Category("Production"), Description("Determines if constraints are added to the resulting files."), DefaultValue(true), DisplayName("Produce Constraints"), ModelLevel(ModelLevel.Production)]
        public virtual bool MustProduceConstraints
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "produceConstraints", true);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "produceConstraints", value.ToString());
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the functions must be produced.
        /// </summary>
        [DisplayName("Produce Functions"), ModelLevel(ModelLevel.Production), DefaultValue(true), Description("Determines if functions are added to the resulting files."), Category("Production")]
        public virtual bool MustProduceFunctions
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "produceFunctions", true);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "produceFunctions", value.ToString());
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the tables must be produced.
        /// </summary>
        [ModelLevel(ModelLevel.Production), DefaultValue(true), Category("Production"), DisplayName("Produce Tables"), Description("Determines if tables are added to the resulting files.")]
        public virtual bool MustProduceTables
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "produceTables", true);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "produceTables", value.ToString());
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the views must be produced.
        /// </summary>
        [Category("Production"), ModelLevel(ModelLevel.Production), DefaultValue(true), DisplayName("Produce Views"), Description("Determines if views are added to the resulting files.")]
        public virtual bool MustProduceViews
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "produceViews", true);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "produceViews", value.ToString());
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the procedures must be produced.
        /// </summary>
        [DefaultValue(true), Category("Production"), DisplayName("Produce Procedures"), Description("Determines if procedures are added to the resulting files."), ModelLevel(ModelLevel.Production)]
        public virtual bool MustProduceProcedures
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "produceProcedures", true);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "produceProcedures", value.ToString());
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the types must be produced.
        /// </summary>
        [Category("Production"), DefaultValue(true), DisplayName("Produce Types"), ModelLevel(ModelLevel.Production), Description("Determines if types are added to the resulting files.")]
        public virtual bool MustProduceTypes
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "produceTypes", true);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "produceTypes", value.ToString());
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the produced scripts must be packaged as a ZIP file.
        /// </summary>
        [Description("Determines if the result is a unique archive file (with a .parc extension) or a list of files."), DefaultValue(false), Category("Production"), DisplayName("Build Package"), ModelLevel(ModelLevel.Production)]
        public virtual bool BuildPackage
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "buildPackage", false);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "buildPackage", value.ToString());
            }
        }

        /// <summary>
        /// Gets or sets the SQL Server connection string to be used by the pivot producer (optional).
        /// </summary>
        [DisplayName("Connection String"), DefaultValue(null), ModelLevel(ModelLevel.Production), Description("Defines the connection string. If nothing is specified, the producer will use the input SQL Server producer."), Category("Production"), TypeConverter(typeof(ConnectionStringObjectTypeConverter)), Editor(typeof(SqlServerConnectionStringObjectEditor), typeof(UITypeEditor))]
        public virtual string ConnectionString
        {
            get
            {
                // Empty or whitespace-only text is stored and read back as null, so it counts as
                // not set and the fallbacks apply.
                return ConvertUtilities.Nullify(XmlUtilities.GetAttribute<string>(this.Element, "connectionString", null), true);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "connectionString", ConvertUtilities.Nullify(value, true));
            }
        }

        /// <summary>
        /// Gets or sets the SQL producer name to be used as an input producer (optional).
        /// </summary>
        [Description("Defines the SQL producer to use as the input. If null or empty, the first available producer will be used."), Category("Production"), DisplayName("Input Producer"), ModelLevel(ModelLevel.Production)]
        public virtual string InputProducerName
        {
            get
            {
                return ConvertUtilities.Nullify(XmlUtilities.GetAttribute<string>(this.Element, "inputProducerName", null), true);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "inputProducerName", ConvertUtilities.Nullify(value, true));
            }
        }

        /// <summary>
        /// Gets or sets the directory where files will be generated.
        /// </summary>
        [DisplayName("Target Directory"), Description("Defines the directory path where pivots scripts will be generated. Please prefer an empty directory."), VisualStudioTargetProject(null), Category("Production"), ModelLevel(ModelLevel.Production), Editor(typeof(FolderNameEditor), typeof(UITypeEditor))]
        public virtual string TargetDirectory
        {
            get
            {
                string targetDirectory = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(this.Element, "targetDirectory", (string)null), true);
                if (targetDirectory == null)
                    return null;
                if (Path.IsPathRooted(targetDirectory))
                    return targetDirectory;

                // A relative path is resolved against the project package directory.
                return Path.GetFullPath(Path.Combine(this.Project.Package.DirectoryPath, targetDirectory));
            }
            set
            {
                if (value != null)
                {
                    if (Path.IsPathRooted(value))
                    {
                        // Rooted paths are stored in portable relative form against the package.
                        value = this.Project.Package.GetPortableRelativeDirectoryPath(value);
                    }
                }
                if (value == this.TargetDirectory)
                    return;

                XmlUtilities.SetAttribute(this.Element, "targetDirectory", value);
                // This clears the cache so that FullTargetDirectory is rebuilt from the new
                // attribute.
                this._fullTargetDirectory = null;
            }
        }

        /// <summary>
        /// Gets the full (and corrected) target directory absolute path.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public virtual string FullTargetDirectory
        {
            get
            {
                // build the full target directory if not built yet
                if (this._fullTargetDirectory == null)
                {
                    // With no attribute, the project directory itself is the target.
                    string targetDirectory = XmlUtilities.GetAttribute(this.Element, "targetDirectory", ".");
                    // The configured text is used as a format string with the default namespace as
                    // {0}. For example, "{0}\Pivot" with namespace Sample gives Sample\Pivot.
                    targetDirectory = string.Format(CultureInfo.CurrentCulture, targetDirectory, this.Project != null ? this.Project.DefaultNamespace : null);
                    // A relative path is resolved against the directory of the part package file.
                    // This base differs from the one used by the TargetDirectory getter.
                    if (!Path.IsPathRooted(targetDirectory) && this.Project != null && this.Project.Part != null && this.Project.Part.Package != null && this.Project.Part.Package.FilePath != null)
                        targetDirectory = Path.Combine(Path.GetDirectoryName(this.Project.Part.Package.FilePath), targetDirectory);
                    this._fullTargetDirectory = Path.GetFullPath(targetDirectory);
                }
                return this._fullTargetDirectory;
            }
        }

        /// <summary>
        /// Gets or sets the list of additional functions names separated with a semi-colon.
        /// </summary>
        [ModelLevel(ModelLevel.Production), DisplayName("Additional function names"), Category("Production"), Description("Defines a comma separated list of additional function names to produce.")]
        public virtual string AdditionalFunctionNames
        {
            get
            {
                return ConvertUtilities.Nullify(XmlUtilities.GetAttribute<string>(this.Element, "additionalFunctionNames", null), true);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "additionalFunctionNames", ConvertUtilities.Nullify(value, true));
            }
        }

        #endregion

        #region Built-in magic code (DO NOT REMOVE OR MODIFY)

        /// <summary>
        /// Gets all <see cref="Descriptor"/> available the producer target.
        /// </summary>
        public IEnumerable<Descriptor> Descriptors
        {
            get
            {
                if (this._descriptors == null)
                {
                    this._descriptors = new List<Descriptor>();
                    this.BuildDescriptors(this._descriptors);
                }
                return this._descriptors;
            }
        }

        /// <summary>
        /// Gets all <see cref="RendererDescriptor"/> available for the producer target.
        /// </summary>
        public IEnumerable<RendererDescriptor> RendererDescriptors
        {
            get
            {
                if (this._rendererDescriptors == null)
                {
                    this._rendererDescriptors = new List<RendererDescriptor>();
                    this.BuildRendererDescriptors(this._rendererDescriptors);
                }
                return this._rendererDescriptors;
            }
        }

        /// <summary>
        /// Returns the description for the configuration category.
        /// </summary>
        protected virtual string DescriptorsCategory
        {
            get
            {
                if (this.Producer != null)
                    return this.Producer.DisplayName;
                return AssemblyUtilities.GetDisplayName(this.GetType(), null);
            }
        }

        /// <summary>
        /// Gets the name of the producer's XML namespace (to be placed under a model CodeFluent node).
        /// </summary>
        public string PreferredPrefix
        {
            get { return "cfsps"; }
        }

        /// <summary>
        /// Gets the URI of the producer's XML namespace (to be placed under a model CodeFluent node).
        /// </summary>
        public string NamespaceUri
        {
            get { return "http://www.sytara.com/codefluent/producers.sqlpivotscript/2013/1"; }
        }

        /// <summary>
        /// Builds a descriptor.
        /// </summary>
        /// <param name="name">The structure name.</param>
        /// <param name="typeName">The structure type name.</param>
        /// <param name="defaultValue">The structure default value.</param>
        /// <param name="displayName">The structure display name.</param>
        /// <param name="description">The structure description.</param>
        /// <param name="targets">A list of target entity structure.</param>
        /// <returns>Returns the built <see cref="Descriptor"/>.</returns>
        protected Descriptor BuildDescriptor(string name, string typeName, string defaultValue, string displayName, string description, params NodeType[] targets)
        {
            return BaseProducer.BuildDescriptor(this, this.DescriptorsCategory, this.NamespaceUri, this.PreferredPrefix, name, typeName, defaultValue, displayName, description, targets);
        }

        /// <summary>
        /// Builds this producer's descriptors.
        /// </summary>
        /// <param name="descriptors">The descriptor list.</param>
        protected virtual void BuildDescriptors(IList<Descriptor> descriptors)
        {
            descriptors.Add(this.BuildDescriptor("enabled", "boolean", "true", "Is Enabled", "Determines if the target is enabled for this producer.", NodeType.Entity, NodeType.View, NodeType.Action));
        }

        /// <summary>
        /// Builds this producer's renderer descriptors.
        /// </summary>
        /// <param name="descriptors">The descriptor list.</param>
        protected virtual void BuildRendererDescriptors(IList<RendererDescriptor> descriptors)
        {
        }

        /// <summary>
        /// Determines if a node is enabled with an XML descriptor of the producer's namespace. Returns true by default.
        /// </summary>
        /// <param name="node">The CodeFluent Entities node to test.</param>
        /// <returns>Returns <c>true</c> if the entity is enabled; otherwise <c>false</c>.</returns>
        public bool IsEnabled(Node node)
        {
            return IsEnabled(node, true);
        }

        /// <summary>
        /// Determines if a node is enabled with an XML descriptor of the producer's namespace.
        /// </summary>
        /// <param name="node">The CodeFluent Entities node to test.</param>
        /// <param name="def">The default value to apply.</param>
        /// <returns>Returns <c>true</c> if the entity is enabled; otherwise <c>false</c>.</returns>
        public virtual bool IsEnabled(Node node, bool def)
        {
            if (node == null)
                throw new ArgumentNullException("node");
            // A set takes its enabled state from its item entity. The def argument is not passed
            // on, so the default of true applies there.
            if (node is Set)
                return IsEnabled(((Set)node).ItemEntity);
            return IsEnabled((IXmlElementOwner)node, def);
        }

        /// <summary>
        /// Determines if an XML element owner is enabled with an XML descriptor of the producer's namespace. Returns true by default.
        /// </summary>
        /// <param name="node">The CodeFluent Entities node to test.</param>
        /// <returns>Returns <c>true</c> if the node is enabled; otherwise <c>false</c>.</returns>
        public bool IsEnabled(IXmlElementOwner node)
        {
            return IsEnabled(node, true);
        }

        /// <summary>
        /// Determines if an XML element owner is enabled with an XML descriptor of the producer's namespace.
        /// </summary>
        /// <param name="node">The CodeFluent Entities node to test.</param>
        /// <param name="def">The default value to apply.</param>
        /// <returns>Returns <c>true</c> if the node is enabled; otherwise <c>false</c>.</returns>
        public virtual bool IsEnabled(IXmlElementOwner node, bool def)
        {
            if (node == null)
                throw new ArgumentNullException("node");
            // The attribute is read in this producer's namespace. Attributes from other producers
            // do not affect it.
            return this.GetXmlAttribute(node.Elements, "enabled", def);
        }

        /// <summary>
        /// Gets the producer's XML attribute value from an XML element.
        /// </summary>
        /// <typeparam name="T">The value type.</typeparam>
        /// <param name="elements">An array of <see cref="XmlElement"/> containing the requested XML attribute value.</param>
        /// <param name="name">The XML attribute name.</param>
        /// <param name="defaultValue">The default value to apply if the result is null.</param>
        /// <returns>Returns the XML attribute value or the default value if the value could not be found.</returns>
        public T GetXmlAttribute<T>(XmlElement[] elements, string name, T defaultValue)
        {
            if (name == null)
                throw new ArgumentNullException("name");
            if (elements == null)
                return defaultValue;
            // Strings are compared with the current culture and without regard to case, so "True"
            // and "true" both count as the default true.
            IEqualityComparer comparer = ConvertUtilities.GetDefaultEqualityComparer(typeof(T), StringComparison.CurrentCultureIgnoreCase);
            foreach (XmlElement element in elements)
            {
                T value = XmlUtilities.GetAttribute<T>(element, name, this.NamespaceUri, defaultValue, null);
                // The first element whose value differs from the default wins. An element holding
                // the default value does not stop the search through later elements.
                if (!comparer.Equals(value, defaultValue))
                    return value;
            }
            return defaultValue;
        }
        #endregion

        #region Producer support

        /// <summary>
        /// Called after production is terminated.
        /// </summary>
        public virtual void Terminate()
        {
        }

        #endregion

        #region Validation

        /// <summary>
        /// Validates the producer's configuration.
        /// </summary>
        /// <param name="memberName">The name of the configuration property to validate (if something is specified).</param>
        /// <returns>Returns an error message if something does not validate; otherwise returns null or an empty <see cref="System.String"/>.</returns>
        protected virtual string Validate(string memberName)
        {
            List<string> errors = new List<string>();

            // An empty member name also means all members are validated.
            if (String.IsNullOrEmpty(memberName) || memberName == "TargetDirectory")
            {
                if (String.IsNullOrEmpty(this.TargetDirectory))
                    errors.Add(SR.GetString("validationMandatoryPropertyValue", "TargetDirectory"));
            }

            if (errors.Count == 0)
                return null;

            return ConvertUtilities.Concatenate(errors, Environment.NewLine);
        }

        #endregion

        #region Specific code

        /// <summary>
        /// Gets the XML pivot document produced.
        /// </summary>
        public XmlDocument PivotDocument
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the pivot constraints XML element.
        /// </summary>
        public XmlElement ConstraintsElement
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the pivot instances XML element.
        /// </summary>
        public XmlElement InstancesElement
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the pivot procedures XML element.
        /// </summary>
        public XmlElement ProceduresElement
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the pivot functions XML element.
        /// </summary>
        public XmlElement FunctionsElement
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the pivot tables XML element.
        /// </summary>
        public XmlElement TablesElement
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the pivot views XML element.
        /// </summary>
        public XmlElement ViewsElement
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the pivot types XML element.
        /// </summary>
        public XmlElement TypesElement
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the input SQL producer.
        /// </summary>
        public virtual SqlServerProducer InputProducer
        {
            get
            {
                // A found producer is cached. When no SQL Server producer exists, null is returned
                // without caching, so the search runs again on the next call.
                if (this._inputProducer == null)
                {
                    if (this.Project != null)
                    {
                        List<SqlServerProducer> sqlProducers = new List<SqlServerProducer>();
                        foreach (Producer p in this.Project.Producers)
                        {
                            SqlServerProducer instance = p.Instance as SqlServerProducer;
                            if (instance != null)
                                sqlProducers.Add(instance);
                        }

                        if (sqlProducers.Count == 0)
                            return null;

                        string name = this.InputProducerName;
                        // With no name set, the first SQL Server producer in project order is
                        // used.
                        if (name == null)
                            this._inputProducer = sqlProducers[0];
                        else
                        {
                            // Names are matched without regard to case. A configured name with no
                            // match throws instead of falling back to the first producer.
                            this._inputProducer = sqlProducers.Find(delegate (SqlServerProducer p) { return p.Producer.Name != null && String.Compare(p.Producer.Name, name, StringComparison.OrdinalIgnoreCase) == 0; });
                            if (this._inputProducer == null)
                                throw new GalreToSqlPivotScriptProducerException(SR.GetString("pivotProducerNotAvailable", name));
                        }
                    }
                }
                return this._inputProducer;
            }
        }

        private string FinalConnectionString
        {
            get
            {
                // The order of fallback is the configured string, then the input producer's
                // string, then the project default.
                string connectionString = this.ConnectionString;
                if (connectionString != null)
                    return connectionString;
                if (this.InputProducer != null)
                    return this.InputProducer.ConnectionString;
                return this.Project.DefaultConnectionString;
            }
        }

        /// <summary>
        /// Gets the source database from the input producer.
        /// </summary>
        public virtual Runtime.Database.Management.SqlServer.Database InputDatabase
        {
            get
            {
                // This is built once from the connection string resolved at first access. Later
                // configuration changes do not rebuild it.
                if (this._inputDatabase == null)
                {
                    string connectionString = this.FinalConnectionString;
                    if (connectionString != null)
                    {
                        this._inputDatabase = new Runtime.Database.Management.SqlServer.Database(connectionString);
                    }
                }
                return this._inputDatabase;
            }
        }

        #region ConnectionStringEditor support

        IEnumerable<string> IConnectionStringsHolder.ConnectionStrings
        {
            get
            {
                return new string[] { ConnectionString };
            }
        }

        #endregion

        #region IConnectionStringContext

        string IConnectionStringContext.DefaultNamespace
        {
            get
            {
                if (this.Project == null)
                    return null;

                return this.Project.DefaultNamespace;
            }
        }

        #endregion

        /// <summary>
        /// Produces the code.
        /// </summary>
        public virtual void Produce()
        {
            this.OnParameterValue("BuildPackage", this.BuildPackage);
            this.OnParameterValue("CleanTargetDirectory", this.CleanTargetDirectory);
            this.OnParameterValue("ConnectionString", this.ConnectionString);
            this.OnParameterValue("FullTargetDirectory", this.FullTargetDirectory);
            this.OnParameterValue("InputProducerName", this.InputProducerName);
            // This reports the connection string actually used after fallback. The value above is
            // only the configured one and may be null.
            this.OnParameterValue("UsedConnectionString", this.FinalConnectionString);

            // These checks run before anything is written or cleaned. Without a reachable,
            // existing database, the target directory is left untouched.
            if (this.InputDatabase == null)
            {
                this.Producer.OnInstanceProduction(this, ProductionEventArgs.CreateWarningEvent("Input database cannot be accessed. You need to specify a connection string or an input SQL producer.", this.Producer.DisplayName));
                return;
            }
            if (!this.InputDatabase.Exists)
            {
                this.Producer.OnInstanceProduction(this, ProductionEventArgs.CreateWarningEvent("Input database '" + this.InputDatabase.Name + "' does not exit.", this.Producer.DisplayName));
                return;
            }
            // A missing input producer does not stop production. Instances and types are skipped
            // and the other sections are still written.
            if (this.InputProducer == null)
            {
                this.Producer.OnInstanceProduction(this, ProductionEventArgs.CreateWarningEvent("Pivot producer has no associated input SQL Server producer. The resulting files may be incomplete.", this.Producer.DisplayName));
            }

            // The directory is cleaned only after the database checks pass. A bad connection
            // therefore never deletes earlier output.
            if (this.CleanTargetDirectory)
                IOUtilities.DirectoryDelete(this.FullTargetDirectory, true);

            this.OnParameterValue("InputDatabase.FullName", this.InputDatabase.FullName);
            this.OnParameterValue("InputDatabase.ProductVersion", this.InputDatabase.ProductVersion);

            // All container elements are created before any Produce step runs. Each Create method
            // throws when its container is null, and each Produce method skips when it is null, so
            // this order must stay as it is. The creation order here also sets the order of
            // children under the pivot root.
            this.PivotDocument = this.CreatePivotDocument();
            this.TablesElement = this.CreateTablesElement();
            this.ConstraintsElement = this.CreateConstraintsElement();
            this.ViewsElement = this.CreateViewsElement();
            this.InstancesElement = this.CreateInstancesElement();
            this.ProceduresElement = this.CreateProceduresElement();
            this.FunctionsElement = this.CreateFunctionsElement();
            this.TypesElement = this.CreateTypesElement();

            // Constraints are written while tables are produced, from inside CreateTableElement.
            // The constraints element therefore has to exist before this call.
            this.ProduceTables();
            // This call adds nothing itself, because the key elements are appended during
            // ProduceTables.
            this.ProduceConstraints();
            this.ProduceViews();
            this.ProduceInstances();
            this.ProduceProcedures();
            this.ProduceFunctions();
            this.ProduceTypes();

            this.SavePivotDocument();

            this.PackageFiles();
        }

        /// <summary>
        /// Packages the produced files if needed.
        /// </summary>
        protected virtual void PackageFiles()
        {
            if (!this.BuildPackage)
                return;

            DirectoryInfo directoryInfo = new DirectoryInfo(this.FullTargetDirectory);
            if (!directoryInfo.Exists)
                return;

            // This is the pivot document path with its extension changed. Because of that, the
            // package sits next to the pivot document inside the directory being compressed.
            string path = this.GetPackageFilePath();

            // build the container directory if needed
            BaseProducer.CreateFileDirectory(path, null);
            this.PathUnprotect(path);

            // build the actual package
            switch (this.PackageFileFormat)
            {
                case CompressionFileFormat.Cab:
                    {
                        using (CabFile target = new CabFile(path, CabFileMode.Create))
                        {
                            // skip the .parc script files
                            target.EntryAdding += delegate (object sender, CabEntryAddingEventArgs e) {
                                // The package path is inside FullTargetDirectory and ends in
                                // .parc. Skipping that extension keeps the archive from trying to
                                // add itself, and any older package too.
                                if (Path.GetExtension(e.FilePath) == ".parc")
                                    e.Cancel = true;
                            };

                            target.AddDirectory(this.FullTargetDirectory);
                        }
                    }
                    break;
                case CompressionFileFormat.None:
                case CompressionFileFormat.Zip:
                // None and any unknown format both fall back to Zip, so the package is still built
                // with a .parc extension.
                default:
                    {
                        using (ZipFile zip = new ZipFile(path, ZipFile.Mode.Overwrite))
                        {
                            // skip the .parc script files
                            zip.OnAddFile += delegate (object sender, ZipFile.ZipFileEventArgs e) {
                                // This is the same .parc rule as the Cab branch. Both branches
                                // must keep it, or the package ends up inside its own archive.
                                if (Path.GetExtension(e.FilePath) == ".parc")
                                    e.Skip = true;
                            };

                            zip.AddDirectory(this.FullTargetDirectory);
                        }
                    }
                    break;
            }

            // erase all produced files
            DeleteDirectory(directoryInfo.FullName, delegate (string s) { return s == path; });

            // The package is the only generated file registered when BuildPackage is on. The
            // individual files were deleted just above.
            this.OnProduction(this, ProductionEventArgs.CreateFileWriteEvent(path, "Package"));
            this.Producer.AddToGeneratedFiles(path);
        }

        /// <summary>
        /// Deletes every file under path except those matching exclude, recursing into
        /// subdirectories. Returns true only when none of the files directly in path was excluded,
        /// which tells the caller it may remove the whole directory. A subdirectory that holds an
        /// excluded file is kept, and so are the folders that lead down to it.
        /// </summary>
        private static bool DeleteDirectory(string path, Predicate<string> exclude)
        {
            bool result = false;
            string[] files = Directory.GetFiles(path);
            foreach (string filePath in files)
            {
                if (exclude(filePath))
                {
                    result = true;
                    continue;
                }

                // Excluded files are skipped before deletion, so the package written above
                // survives this sweep.
                IOUtilities.PathDelete(filePath);
            }

            string[] subDirectories = Directory.GetDirectories(path);
            foreach (string filePath in subDirectories)
            {
                // The subdirectory's files are already gone at this point. The recursive delete
                // then removes the subdirectories that were left empty.
                if (DeleteDirectory(filePath, exclude))
                    Directory.Delete(filePath, true);
            }

            // result only reflects the files at this level. A subdirectory that kept its excluded
            // file does not change the value returned here.
            return !result;
        }

        /// <summary>
        /// Gets the file path where the package is stored.
        /// </summary>
        /// <returns>Returns the file path where the package is stored.</returns>
        protected string GetPackageFilePath()
        {
            // Example: for the default namespace Sample, C:\out\Sample.pivot.xml becomes
            // C:\out\Sample.pivot.parc.
            return Path.ChangeExtension(this.GetPivotDocumentFilePath(), ".parc");
        }

        /// <summary>
        /// Gets the file path where the instances are stored.
        /// </summary>
        /// <returns>Returns the file path where the instances are stored.</returns>
        protected string GetInstancesFilePath()
        {
            return Path.Combine(Path.GetDirectoryName(this.GetPivotDocumentFilePath()), this.Project.DefaultNamespace + ".instances.sql");
        }

        /// <summary>
        /// Gets the file path where the blobs are stored.
        /// </summary>
        /// <returns>Returns the name of the directory storing blobs or null to prevent any blob outputting.</returns>
        protected string GetInstancesBlobsDirectoryName()
        {
            return "Blobs";
        }

        /// <summary>
        /// Gets the file path where the blobs are stored.
        /// </summary>
        /// <returns>Returns the file path where the blobs are stored.</returns>
        protected string GetInstancesBlobFilePath()
        {
            return Path.Combine(Path.GetDirectoryName(this.GetPivotDocumentFilePath()), this.Project.DefaultNamespace + ".blobs.xml");
        }

        /// <summary>
        /// Gets the file path where the XML document is stored.
        /// </summary>
        /// <returns>Returns the file path where the XML document is stored.</returns>
        protected string GetPivotDocumentFilePath()
        {
            return Path.Combine(this.FullTargetDirectory, this.Project.DefaultNamespace + ".pivot.xml");
        }

        /// <summary>
        /// Saves the XML produced.
        /// </summary>
        protected virtual void SavePivotDocument()
        {
            if (this.PivotDocument == null)
                return;
            string path = this.GetPivotDocumentFilePath();
            if (path == null)
                return;

            BaseProducer.CreateFileDirectory(path, null);
            this.PathUnprotect(path);
            this.PivotDocument.Save(path);
            this.OnProduction(this, ProductionEventArgs.CreateFileWriteEvent(path, "Pivot"));
            // With BuildPackage on, this file is compressed into the package and then deleted, so
            // it is not listed as a generated file.
            if (!this.BuildPackage)
                this.Producer.AddToGeneratedFiles(path);
        }
        #region Primary key
        /// <summary>
        /// Creates a new primary key element.
        /// </summary>
        /// <param name="table">The parent SQL Server table.</param>
        protected virtual XmlElement CreatePrimaryKey(Runtime.Database.Management.SqlServer.Table table)
        {
            if (table == null)
                throw new ArgumentNullException("table");
            if (this.ConstraintsElement == null)
                throw new InvalidOperationException();
            // When constraints are turned off, no key element is built, even though tables are
            // still written.
            if (!this.MustProduceConstraints)
                return null;

            XmlElement primaryKeyElement = null;
            Runtime.Database.Management.SqlServer.Key key = (Runtime.Database.Management.SqlServer.Key)table.PrimaryKey;
            // A primary key with no columns is treated as no primary key, and null is returned.
            if (key != null && key.Columns.Count > 0)
            {
                // The tables container is used for its owner document. It is the same pivot
                // document that holds the constraints element.
                primaryKeyElement = this.TablesElement.OwnerDocument.CreateElement("constraint");
                this.ConstraintsElement.AppendChild(primaryKeyElement);
                XmlUtilities.SetAttribute(primaryKeyElement, "name", key.Name);
                XmlUtilities.SetAttribute(primaryKeyElement, "parentName", table.Name);
                if (!String.IsNullOrEmpty(table.Schema))
                    XmlUtilities.SetAttribute(primaryKeyElement, "parentSchema", table.Schema);
                XmlUtilities.SetAttribute(primaryKeyElement, "type", PivotRunnerConstraintType.PrimaryKey.ToString());
                // clustered is written only when true. A missing attribute means not clustered.
                if (key.IsClustered)
                    XmlUtilities.SetAttribute(primaryKeyElement, "clustered", key.IsClustered.ToString().ToLowerInvariant());

                foreach (Runtime.Database.Management.SqlServer.Column column in key.Columns)
                {
                    XmlElement columnElement = this.TablesElement.OwnerDocument.CreateElement("column");
                    primaryKeyElement.AppendChild(columnElement);
                    XmlUtilities.SetAttribute(columnElement, "name", column.Name);
                }
            }

            return primaryKeyElement;
        }
        #endregion

        #region Foreign key
        private Persistence.Constraint GetConstraint(Runtime.Database.Management.SqlServer.Key key)
        {
            foreach (Persistence.Constraint constraint in this.Project.Database.Constraints)
            {
                // Keys are matched to model constraints by short name only. The first constraint
                // with that name is taken, whatever table it belongs to.
                if (constraint.ShortName == key.Name)
                    return constraint;
            }
            return null;
        }

        /// <summary>
        /// Creates a new foreign key element.
        /// </summary>
        /// <param name="key">The parent SQL Server key.</param>
        protected virtual XmlElement CreateForeignKey(Runtime.Database.Management.SqlServer.Key key)
        {
            if (key == null)
                throw new ArgumentNullException("fk");
            if (this.ConstraintsElement == null)
                throw new InvalidOperationException();
            if (!this.MustProduceConstraints)
                return null;

            XmlElement foreignKeyElement = this.TablesElement.OwnerDocument.CreateElement("constraint");
            this.ConstraintsElement.AppendChild(foreignKeyElement);
            XmlUtilities.SetAttribute(foreignKeyElement, "name", key.Name);
            XmlUtilities.SetAttribute(foreignKeyElement, "parentName", key.Parent.Name);
            if (!String.IsNullOrEmpty(key.Parent.Schema))
                XmlUtilities.SetAttribute(foreignKeyElement, "parentSchema", key.Parent.Schema);
            XmlUtilities.SetAttribute(foreignKeyElement, "type", PivotRunnerConstraintType.ForeignKey.ToString());
            // cascadeDelete is written only when true.
            if (key.CascadeDelete)
                XmlUtilities.SetAttribute(foreignKeyElement, "cascadeDelete", key.CascadeDelete.ToString().ToLowerInvariant());
            XmlUtilities.SetAttribute(foreignKeyElement, "refName", key.ReferencedTable.Name);
            if (!String.IsNullOrEmpty(key.ReferencedTable.Schema))
                XmlUtilities.SetAttribute(foreignKeyElement, "refSchema", key.ReferencedTable.Schema);

            Persistence.Constraint constraint = GetConstraint(key);
            // check is written only when a matching model constraint exists and is checked. A
            // missing attribute covers both an unmatched key and one the model marks as not to be
            // checked.
            if(constraint != null && !constraint.MustNotCheck)
            {
                XmlUtilities.SetAttribute(foreignKeyElement, "check", (!constraint.MustNotCheck).ToString().ToLowerInvariant());
            }

            foreach (Runtime.Database.Management.SqlServer.Column column in key.Columns)
            {
                XmlElement columnElement = this.TablesElement.OwnerDocument.CreateElement("column");
                foreignKeyElement.AppendChild(columnElement);
                XmlUtilities.SetAttribute(columnElement, "name", column.Name);
            }

            return foreignKeyElement;
        }
        #endregion

        #region Unique key
        /// <summary>
        /// Creates a new unique key element.
        /// </summary>
        /// <param name="key">The parent SQL Server key.</param>
        protected virtual XmlElement CreateUniqueKey(Runtime.Database.Management.SqlServer.Key key)
        {
            if (key == null)
                throw new ArgumentNullException("fk");
            if (this.ConstraintsElement == null)
                throw new InvalidOperationException();
            if (!this.MustProduceConstraints)
                return null;

            XmlElement uniqueKeyElement = this.TablesElement.OwnerDocument.CreateElement("constraint");
            this.ConstraintsElement.AppendChild(uniqueKeyElement);
            XmlUtilities.SetAttribute(uniqueKeyElement, "name", key.Name);
            XmlUtilities.SetAttribute(uniqueKeyElement, "parentName", key.Parent.Name);
            if (!String.IsNullOrEmpty(key.Parent.Schema))
                XmlUtilities.SetAttribute(uniqueKeyElement, "parentSchema", key.Parent.Schema);
            XmlUtilities.SetAttribute(uniqueKeyElement, "type", PivotRunnerConstraintType.UniqueKey.ToString());

            foreach (Runtime.Database.Management.SqlServer.Column column in key.Columns)
            {
                XmlElement columnElement = this.TablesElement.OwnerDocument.CreateElement("column");
                uniqueKeyElement.AppendChild(columnElement);
                XmlUtilities.SetAttribute(columnElement, "name", column.Name);
            }

            return uniqueKeyElement;
        }
        #endregion

        /// <summary>
        /// Creates the constraints informations.
        /// </summary>
        protected virtual void ProduceConstraints()
        {
            // Constraint elements are appended by the key methods called from CreateTableElement.
            // This method only repeats the guard checks.
            if (this.ConstraintsElement == null)
                return;
            if (!this.MustProduceConstraints)
                return;
        }

        /// <summary>
        /// Unprotects a target file for overwriting.
        /// </summary>
        /// <param name="target">The file to unprotect.</param>
        public void PathUnprotect(string target)
        {
            if (target == null)
                throw new ArgumentNullException("target");
            // When source control is on, files are not unprotected, which leaves checkout handling
            // to source control.
            if ((this.ProductionFlags & ProductionFlags.SourceControlEnabled) != ProductionFlags.SourceControlEnabled)
                IOUtilities.PathUnprotect(target);
        }
        #region Instances
        /// <summary>
        /// Creates the instance informations.
        /// </summary>
        protected virtual void ProduceInstances()
        {
            if (this.InstancesElement == null || this.InputProducer == null)
                return;
            if (!this.MustProduceInstances)
                return;
            // Example: with the default namespace Sample, this is Sample.instances.sql beside the
            // pivot document.
            string instancesFilePath = GetInstancesFilePath();
            if (instancesFilePath == null)
                return;

            // Both producers depend on the input producer, which is why this method returns early
            // when there is none.
            InstanceProducer producer = new InstanceProducer(this.InputProducer);
            RowProducer rowProducer = new RowProducer(this.InputProducer);
            XmlDocument blobs = new XmlDocument();

            // Instance values are written using the input producer's culture so that numbers and
            // dates match what that producer would emit. Both cultures are put back in the finally
            // block, even when writing fails.
            CultureInfo originalCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            CultureInfo originalUICulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.CurrentCulture = this.InputProducer.InstanceProductionCulture;
            Thread.CurrentThread.CurrentUICulture = this.InputProducer.InstanceProductionCulture;

            // Only instances are counted. Rows written by the row producer do not add to this
            // count.
            int instances = 0;
            try
            {
                // Allows directory creation:
                BaseProducer.CreateFileDirectory(instancesFilePath, null);
                this.PathUnprotect(instancesFilePath);

                using (StreamWriter writer = new StreamWriter(instancesFilePath, false, this.InputProducer.OutputEncoding))
                {
                    // quoted_identifier is set first so that the later batches in the script run
                    // under the input producer's setting. The GO below ends that batch.
                    if (!String.IsNullOrEmpty(this.InputProducer.QuotedIdentifier))
                        writer.Write("set quoted_identifier " + this.InputProducer.QuotedIdentifier + Environment.NewLine);
                    writer.Write("GO" + Environment.NewLine);

                    // init needed variables
                    producer.ProduceInit(writer, blobs);

                    foreach (Instance instance in this.Project.Entities.SelectMany(e => e.Instances))
                    {
                        // An instance must pass both the input producer's filter and this
                        // producer's own enabled flag.
                        if (this.InputProducer.MustProduce(instance) && this.IsEnabled(instance))
                        {
                            // A Create template, when one runs, takes the place of the default
                            // instance output. It still counts as a produced instance.
                            if(!this.InputProducer.RunTemplate(writer, instance, TemplateType.Create))
                            {
                                // The default output counts only when the instance producer
                                // reports that it wrote something.
                                if (producer.ProduceInstance(writer, blobs, instance))
                                    instances++;
                            }
                            else
                            {
                                instances++;
                            }
                        }
                    }

                    // grab all constants that were not grabbed as instances
                    foreach (Persistence.Table table in this.Project.Database.Tables)
                    {
                        if (this.IsEnabled((IXmlElementOwner)table))
                            rowProducer.ProduceRows(writer, table);
                    }
                }

                // if no instances, kill the file
                if (instances == 0)
                {
                    IOUtilities.PathDelete(instancesFilePath);
                }
                else
                {
                    XmlUtilities.SetAttribute(this.InstancesElement, "scriptName", Path.GetFileName(instancesFilePath));
                    this.OnProduction(this, ProductionEventArgs.CreateFileWriteEvent(instancesFilePath, "Instances"));
                    // This follows the same rule as the pivot document. Packaged files are removed
                    // after archiving and so are not registered.
                    if (!this.BuildPackage)
                        this.Producer.AddToGeneratedFiles(instancesFilePath);
                }

                // save blobs and update paths in XML
                if (blobs.DocumentElement != null && blobs.DocumentElement.HasChildNodes)
                {
                    this.UpdateBlobPaths(blobs);

                    // The blob file is saved even when no instance was counted and the instances
                    // script was deleted above.
                    string blobFile = this.GetInstancesBlobFilePath();
                    if (blobFile != null)
                    {
                        // This call does not go through PathUnprotect, so it unprotects the file
                        // even when source control is enabled.
                        IOUtilities.PathUnprotect(blobFile);
                        blobs.Save(blobFile);
                        XmlUtilities.SetAttribute(this.InstancesElement, "blobsName", Path.GetFileName(blobFile));
                        this.OnProduction(this, ProductionEventArgs.CreateFileWriteEvent(blobFile, "Blobs"));
                        // The blob index file is registered only when it stays on disk as a
                        // separate file.
                        if (!this.BuildPackage)
                            this.Producer.AddToGeneratedFiles(blobFile);
                    }
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = originalCulture;
                Thread.CurrentThread.CurrentUICulture = originalUICulture;
            }
        }

        /// <summary>
        /// Updates the blobs path to point onto a better location.
        /// </summary>
        /// <param name="blobs">An XML document containing the blobs.</param>
        protected virtual void UpdateBlobPaths(XmlDocument blobs)
        {
            string scriptDirectoryName = this.GetInstancesBlobsDirectoryName();
            if (scriptDirectoryName == null)
                return;

            string scriptDirectoryPath = Path.Combine(Path.GetDirectoryName(this.GetPivotDocumentFilePath()), scriptDirectoryName);
            // The Blobs directory is wiped first. The index search below would otherwise find
            // files left by an earlier run and give new blobs higher folder numbers.
            IOUtilities.DirectoryDelete(scriptDirectoryPath, true);

            // Only Blob elements that carry a Value attribute are rewritten. Others are left as
            // they are.
            foreach (XmlElement element in blobs.DocumentElement.SelectNodes("/Blobs/Blob[@Value]"))
            {
                string filePath = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(element, "Value", (string)null), true);
                if (filePath == null)
                    continue;
                // Relative blob paths are resolved against the project before the existence check.
                filePath = InstanceProducer.NormalizeBlobFilePath(this.Project, filePath);

                // When the source file is missing, its Value is removed rather than kept. A
                // missing file never gets a copy and never keeps a path that points nowhere.
                if (!IOUtilities.FileExists(filePath))
                {
                    element.RemoveAttribute("Value");
                    continue;
                }

                // create a valid file path
                int fileIndex = 0;
                string relativePath;
                string fullPath;
                while (true)
                {
                    // A backslash is used here rather than Path.Combine because the same relative
                    // text is written into the blob XML below.
                    relativePath = fileIndex + "\\" + Path.GetFileName(filePath);
                    fullPath = Path.Combine(scriptDirectoryPath, relativePath);
                    if (!IOUtilities.FileExists(fullPath))
                        break;
                    fileIndex++;
                }

                // copy the blob
                IOUtilities.PathCreateDirectory(fullPath);
                IOUtilities.PathOverwrite(filePath, fullPath, true);
                // The element keeps a path relative to the pivot document's directory, for example
                // Blobs\0\logo.png, so the output can be moved as a whole.
                element.SetAttribute("Value", scriptDirectoryName + "\\" + relativePath);
                this.OnProduction(this, ProductionEventArgs.CreateFileWriteEvent(fullPath, "BlobFile"));
                // Each copied blob is registered only when it is not going into the package.
                if (!this.BuildPackage)
                    this.Producer.AddToGeneratedFiles(fullPath);
            }
        }
        #endregion
        #region Tables
        /// <summary>
        /// Creates all table information.
        /// </summary>
        protected virtual void ProduceTables()
        {
            if (this.TablesElement == null)
                return;
            if (!this.MustProduceTables)
                return;

            // The model tables are copied and sorted so that the snapshot order is stable between
            // runs.
            List<Persistence.Table> tables = new List<Persistence.Table>(this.Project.Database.Tables);
            tables.Sort();

            foreach (Persistence.Table table in tables)
            {
                if (this.IsEnabled((IXmlElementOwner)table))
                    this.CreateTableElement(table);
            }
        }

        /// <summary>
        /// Creates a new SQL Server column element.
        /// </summary>
        /// <param name="tableElement">The parent table element.</param>
        /// <param name="column">The column.</param>
        /// <param name="existingColumn">The existing column in the SQL Server database.</param>
        protected virtual XmlElement CreateColumnElement(XmlElement tableElement, Persistence.Column column, Runtime.Database.Management.SqlServer.Column existingColumn)
        {
            if (existingColumn == null)
                throw new ArgumentNullException("existingColumn");
            if (tableElement == null)
                throw new ArgumentNullException("tableElement");

            XmlElement element = tableElement.OwnerDocument.CreateElement("column");
            tableElement.AppendChild(element);

            XmlUtilities.SetAttribute(element, "name", existingColumn.Name);
            XmlUtilities.SetAttribute(element, "type", existingColumn.GalreToType.DataType);

            if (column != null)
            {
                // sqlType is written only when the model property sets an explicit SQL type. type
                // always comes from the database column.
                string sqlType = SqlServerProducer.GetSpecifiedSqlDataType(column.Property);
                if (sqlType != null)
                    XmlUtilities.SetAttribute(element, "sqlType", sqlType);
            }

            if (existingColumn.IsComputed)
                XmlUtilities.SetAttribute(element, "computedText", existingColumn.ComputedText);
            if (existingColumn.DefaultName != null)
                XmlUtilities.SetAttribute(element, "defaultName", existingColumn.DefaultName);
            if (existingColumn.HasDefault)
            {
                // The type name is recorded only for non-string defaults, so that the value text
                // can be turned back into the same type. A string default has no defaultValueType.
                if (existingColumn.DefaultValue != null && existingColumn.DefaultValue.GetType() != typeof(String))
                    XmlUtilities.SetAttribute(element, "defaultValueType", existingColumn.DefaultValue.GetType().FullName);
                // This is formatted with the invariant culture, so the text does not depend on the
                // current thread culture. A null default gives an empty string.
                XmlUtilities.SetAttribute(element, "defaultValue", String.Format(CultureInfo.InvariantCulture, "{0}", existingColumn.DefaultValue));
                if (existingColumn.DefaultValueIsFormula)
                    XmlUtilities.SetAttribute(element, "defaultValueIsFormula", existingColumn.DefaultValueIsFormula.ToString().ToLowerInvariant());
            }
            if (existingColumn.Description != null)
                XmlUtilities.SetAttribute(element, "description", existingColumn.Description);
            // The flags below are written only when true. A missing attribute means false.
            if (existingColumn.IsIdentity)
                XmlUtilities.SetAttribute(element, "identity", existingColumn.IsIdentity.ToString().ToLowerInvariant());
            if (existingColumn.IsNullable)
                XmlUtilities.SetAttribute(element, "nullable", existingColumn.IsNullable.ToString().ToLowerInvariant());
            if (existingColumn.IsRowGuid)
                XmlUtilities.SetAttribute(element, "rowguid", existingColumn.IsRowGuid.ToString().ToLowerInvariant());
            // Int32.MaxValue is taken to mean no size limit, so size is omitted in that case.
            if (existingColumn.MaxLength != Int32.MaxValue)
                XmlUtilities.SetAttribute(element, "size", existingColumn.MaxLength.ToString());
            if (existingColumn.GalreToType.Precision != null)
                XmlUtilities.SetAttribute(element, "precision", existingColumn.GalreToType.Precision.Value.ToString());
            if (existingColumn.GalreToType.Scale != null)
                XmlUtilities.SetAttribute(element, "scale", existingColumn.GalreToType.Scale.Value.ToString());

            return element;
        }

        /// <summary>
        /// Creates a new SQL Server table element.
        /// </summary>
        /// <param name="table">The CodeFluent Entities table.</param>
        protected virtual XmlElement CreateTableElement(Persistence.Table table)
        {
            if (table == null)
                throw new ArgumentNullException("table");
            if (this.TablesElement == null)
                throw new InvalidOperationException();

            // The model gives the schema and name, but every written detail comes from the live
            // table. Tables missing from the database are skipped with a warning.
            Runtime.Database.Management.SqlServer.Table existingTable = (Runtime.Database.Management.SqlServer.Table)this.InputDatabase.GetTable(table.Schema, table.Name);
            if (existingTable == null)
            {
                this.OnWarning("Table '" + table.FullName + "' does not exist.");
                return null;
            }

            XmlElement tableElement = this.TablesElement.OwnerDocument.CreateElement("table");
            this.TablesElement.AppendChild(tableElement);

            // The table name comes from the model, while the schema comes from the database table.
            XmlUtilities.SetAttribute(tableElement, "name", table.Name);
            if (!String.IsNullOrEmpty(existingTable.Schema))
                XmlUtilities.SetAttribute(tableElement, "schema", existingTable.Schema);

            List<Runtime.Database.Management.SqlServer.Column> columns = new List<Runtime.Database.Management.SqlServer.Column>(existingTable.Columns.As<Runtime.Database.Management.SqlServer.Column>());
            // The columns are sorted by ordinal so that a table rebuilt from this snapshot keeps
            // its original column order.
            columns.Sort(); // sorted by ordinal - imporant for table recreation
            foreach (Runtime.Database.Management.SqlServer.Column existingColumn in columns)
            {
                // Gets the matching CodeFluent Entities column from the SQL Server column
                Persistence.Column column = table.Columns[existingColumn.Name];
                // Database columns with no model counterpart, or no property, are still written,
                // with a warning. Only columns whose property is turned off for this producer are
                // left out.
                if (column == null || column.Property == null || this.IsEnabled(column.Property))
                {
                    if (column == null)
                        this.OnWarning("Column '" + existingColumn.Name + "' of table '" + existingTable.FullName + "' does not exist in the model.");
                    this.CreateColumnElement(tableElement, column, existingColumn);
                }
            }

            this.CreatePrimaryKey(existingTable);

            // The primary key was already handled above, so unique keys that are also primary are
            // skipped. Keys that are neither foreign nor unique produce nothing.
            foreach (Runtime.Database.Management.SqlServer.Key key in existingTable.Keys)
            {
                if (key.IsForeign)
                    this.CreateForeignKey(key);
                else if (key.IsUnique && !key.IsPrimary)
                    this.CreateUniqueKey(key);
            }

            return tableElement;
        }
        #endregion
        #region Views

        /// <summary>
        /// Creates a new SQL Server view element.
        /// </summary>
        /// <param name="view">The CodeFluent Entities view.</param>
        protected virtual XmlElement CreateViewElement(Persistence.View view)
        {
            if (view == null)
                throw new ArgumentNullException("view");
            if (this.ViewsElement == null)
                throw new InvalidOperationException();

            Runtime.Database.Management.SqlServer.View existingView = (Runtime.Database.Management.SqlServer.View)this.InputDatabase.GetView(view.Schema, view.Name);
            if (existingView == null)
            {
                this.OnWarning("View '" + view.FullName + "' does not exist.");
                return null;
            }

            XmlElement viewElement = this.ViewsElement.OwnerDocument.CreateElement("view");
            this.ViewsElement.AppendChild(viewElement);

            XmlUtilities.SetAttribute(viewElement, "name", view.Name);
            if (!String.IsNullOrEmpty(existingView.Schema))
                XmlUtilities.SetAttribute(viewElement, "schema", existingView.Schema);

            // The text stored is the live definition from the database, not the model's.
            viewElement.InnerText = existingView.Definition; 

            return viewElement;
        }

        /// <summary>
        /// Creates all views informations.
        /// </summary>
        protected virtual void ProduceViews()
        {
            if (this.ViewsElement == null)
                return;
            if (!this.MustProduceViews)
                return;

            List<Persistence.View> views = new List<Persistence.View>(this.Project.Database.Views);
            views.Sort();

            foreach (Persistence.View view in views)
            {
                if (this.IsEnabled((IXmlElementOwner)view))
                    this.CreateViewElement(view);
            }
        }
        #endregion
        #region Procedures
        /// <summary>
        /// Creates a new SQL Server procedure element.
        /// </summary>
        /// <param name="procedure">The CodeFluent Entities procedure.</param>
        protected virtual XmlElement CreateProcedureElement(Persistence.Procedure procedure)
        {
            if (procedure == null)
                throw new ArgumentNullException("procedure");
            if (this.ProceduresElement == null)
                throw new InvalidOperationException();

            // Procedures are looked up in the schema of their model package.
            Runtime.Database.Management.SqlServer.Procedure existingProcedure = (Runtime.Database.Management.SqlServer.Procedure)this.InputDatabase.GetProcedure(procedure.Package.Schema, procedure.Name, ProcedureType.Procedure);
            if (existingProcedure == null)
            {
                this.OnWarning("Procedure '" + procedure.FullName + "' does not exist.");
                return null;
            }

            XmlElement procedureElement = this.ProceduresElement.OwnerDocument.CreateElement("procedure");
            this.ProceduresElement.AppendChild(procedureElement);

            XmlUtilities.SetAttribute(procedureElement, "name", procedure.Name);
            if (!String.IsNullOrEmpty(existingProcedure.Schema))
                XmlUtilities.SetAttribute(procedureElement, "schema", existingProcedure.Schema);

            procedureElement.InnerText = existingProcedure.Definition;

            return procedureElement;
        }

        /// <summary>
        /// Creates a new SQL Server function element.
        /// </summary>
        protected virtual XmlElement CreateFunctionElement(string name)
        {
            if (name == null)
                throw new ArgumentNullException("name");
            if (this.FunctionsElement == null)
                throw new InvalidOperationException();

            // Functions are always looked up in the dbo schema, including the additional names
            // from configuration.
            Runtime.Database.Management.SqlServer.Procedure existingFunction = (Runtime.Database.Management.SqlServer.Procedure)this.InputDatabase.GetProcedure("dbo", name, ProcedureType.Function);
            if (existingFunction == null)
            {
                this.OnWarning("Function '" + name + "' does not exist.");
                return null;
            }

            XmlElement functionElement = this.FunctionsElement.OwnerDocument.CreateElement("function");
            this.FunctionsElement.AppendChild(functionElement);

            XmlUtilities.SetAttribute(functionElement, "name", name);
            if (!String.IsNullOrEmpty(existingFunction.Schema))
                XmlUtilities.SetAttribute(functionElement, "schema", existingFunction.Schema);

            functionElement.InnerText = existingFunction.Definition;

            return functionElement;
        }

        /// <summary>
        /// Creates all functions informations.
        /// </summary>
        protected virtual void ProduceFunctions()
        {
            if (this.FunctionsElement == null)
                return;
            if (!this.MustProduceFunctions)
                return;

            // These three functions are always requested. Any of them missing from the database
            // only raises a warning.
            this.CreateFunctionElement("cf_modelVersion");
            this.CreateFunctionElement("cf_SplitString");
            this.CreateFunctionElement("cf_quotename");
            if(!String.IsNullOrEmpty(this.AdditionalFunctionNames))
            {
                // The list accepts pipe, semicolon or comma separators. For example, "fnA;fnB,fnC"
                // gives three lookups.
                List<string> functionNames = ConvertUtilities.SplitToList<string>(this.AdditionalFunctionNames, new char[] { '|', ';', ',' });
                foreach (string name in functionNames)
                {
                    this.CreateFunctionElement(name);
                }
            }
        }

        /// <summary>
        /// Creates all procedures informations.
        /// </summary>
        protected virtual void ProduceProcedures()
        {
            if (this.ProceduresElement == null)
                return;
            if (!this.MustProduceProcedures)
                return;

            // Only tsql procedures are taken. Sorting keeps the output order stable.
            List<Persistence.Procedure> procedures = new List<Persistence.Procedure>(this.Project.Database.GetProcedures("tsql"));
            procedures.Sort();

            foreach (Persistence.Procedure procedure in procedures)
            {
                if (this.IsEnabled((IXmlElementOwner)procedure))
                    this.CreateProcedureElement(procedure);
            }
        }
        #endregion
        #region Types
        /// <summary>
        /// Creates a new SQL Server  type element.
        /// </summary>
        /// <param name="type">The CodeFluent Entities type.</param>
        protected virtual XmlElement CreateTypeElement(TableType type)
        {
            if (type == null)
                throw new ArgumentNullException("type");
            if (this.TypesElement == null)
                throw new InvalidOperationException();

            string fullName = this.InputDatabase.GetTableFullName(type.Owner, type.Name);
            // The lookup goes by the database's full name built from owner and name. A miss raises
            // a warning and returns null.
            SqlTableType existingType = this.InputDatabase.TableTypes[fullName];
            if (existingType == null)
            {
                this.OnWarning("Type '" + fullName + "' does not exist.");
                return null;
            }

            // The element is built detached here and appended only once it is known to have
            // columns.
            XmlElement typeElement = this.TypesElement.OwnerDocument.CreateElement("type");

            XmlUtilities.SetAttribute(typeElement, "name", existingType.Name);
            // schema and fullName are written together, and only when a schema is present.
            if (!String.IsNullOrEmpty(existingType.Schema))
            {
                XmlUtilities.SetAttribute(typeElement, "schema", existingType.Schema);
                XmlUtilities.SetAttribute(typeElement, "fullName", existingType.FullName);
            }

            // The type element is attached only after at least one column was written. A table
            // type with no columns is left out and null is returned.
            bool addElement = false;
            foreach (SqlTableTypeColumn existingColumn in existingType.Columns)
            {
                // Gets the matching CodeFluent Entities column from the SQL Server column
                Persistence.Column column = type.GetColumn(existingColumn.Name);
                if (column == null)
                {
                    this.OnWarning("Column '" + existingColumn.Name + "' of type '" + existingType.FullName + "' does not exist in the model.");
                }
                this.CreateTypeColumnElement(typeElement, column, existingColumn);
                addElement = true;
            }

            if (addElement)
            {
                this.TypesElement.AppendChild(typeElement);
                return typeElement;
            }

            return null;
        }

        /// <summary>
        /// Creates a new SQL Server type column element.
        /// </summary>
        /// <param name="typeElement">The parent type element.</param>
        /// <param name="column">The column.</param>
        /// <param name="existingColumn">The existing column in the SQL Server database.</param>
        protected virtual XmlElement CreateTypeColumnElement(XmlElement typeElement, Persistence.Column column, SqlTableTypeColumn existingColumn)
        {
            if (existingColumn == null)
                throw new ArgumentNullException("existingColumn");
            if (typeElement == null)
                throw new ArgumentNullException("tableElement");

            XmlElement element = typeElement.OwnerDocument.CreateElement("column");
            typeElement.AppendChild(element);

            XmlUtilities.SetAttribute(element, "name", existingColumn.Name);
            XmlUtilities.SetAttribute(element, "type", existingColumn.GalreToType.DataType);

            if (column != null)
            {
                string sqlType = SqlServerProducer.GetSpecifiedSqlDataType(column.Property);
                if (sqlType != null)
                    XmlUtilities.SetAttribute(element, "sqlType", sqlType);
            }

            if (existingColumn.IsNullable)
                XmlUtilities.SetAttribute(element, "nullable", existingColumn.IsNullable.ToString().ToLowerInvariant());
            if (existingColumn.MaxLength != Int32.MaxValue)
                XmlUtilities.SetAttribute(element, "size", existingColumn.MaxLength.ToString());
            if (existingColumn.GalreToType.Precision != null)
                XmlUtilities.SetAttribute(element, "precision", existingColumn.GalreToType.Precision.Value.ToString());
            if (existingColumn.GalreToType.Scale != null)
                XmlUtilities.SetAttribute(element, "scale", existingColumn.GalreToType.Scale.Value.ToString());

            return element;
        }

        /// <summary>
        /// Creates all procedures that produces table types.
        /// </summary>
        protected virtual void ProduceTypes()
        {
            if (this.TypesElement == null)
                return;
            // Types need the input producer for both implicit and explicit discovery. Without it,
            // nothing is written.
            if (this.InputProducer == null)
                return;
            if (this.InputDatabase == null)
                return;
            if (!this.MustProduceTypes)
                return;

            // implicit types are defined for procedures having no type definition in CodeFluent Entities.
            List<Persistence.Procedure> procedures = new List<Persistence.Procedure>(this.Project.Database.GetProcedures("tsql"));
            procedures.Sort();
            foreach (Persistence.Procedure procedure in procedures)
            {
                // Implicit table types come from procedures that have no type definition in the
                // model. The same type could be reached from several procedures.
                foreach (TableType type in this.InputProducer._procedureProducer.GetImplicitTableValuedTypes(procedure))
                {
                    // produce implicit type only when enabled
                    if (this.IsEnabled((IXmlElementOwner)type))
                        this.CreateTypeElement(type);
                }
            }

            // explicit types are defined for entities having the proper renderer descriptors
            foreach (Entity entity in this.Project.Entities)
            {
                // A null name means the entity declares no table type, so no element is written
                // for it.
                string tableTypeName = this.InputProducer.GetTableTypeName(entity);
                if (tableTypeName != null)
                {
                    TableType type = new TableType();
                    type.Name = tableTypeName;
                    type.Owner = this.InputProducer.GetTableTypeOwner(entity);
                    // This type is built on the spot from the entity's columns and is not taken
                    // from the model's type list.
                    type.Columns = Helpers.EnumerateTableTypeColumns(entity);

                    if (this.IsEnabled((IXmlElementOwner)type))
                        this.CreateTypeElement(type);
                }
            }
        }
        #endregion
        #region Common
        /// <summary>
        /// Creates the pivot document and sends it the producer for futher changes.
        /// </summary>
        /// <returns>Returns a new <see cref="XmlDocument"/>.</returns>
        protected virtual XmlDocument CreatePivotDocument()
        {
            XmlDocument document = new XmlDocument();
            // The root must exist before the container elements are appended to DocumentElement.
            document.LoadXml("<pivot />");

            // information necessary to identify the non-imported database
            // required for backward compatibility
            XmlUtilities.SetAttribute(document.DocumentElement, "defaultNamespace", this.Project.DefaultNamespace);
            // InputDatabase is used without a null check. Produce has already returned when it is
            // null or does not exist.
            XmlUtilities.SetAttribute(document.DocumentElement, "name", this.InputDatabase.Name);
            XmlUtilities.SetAttribute(document.DocumentElement, "productVersion", this.InputDatabase.ProductVersion);
            XmlUtilities.SetAttribute(document.DocumentElement, "productName", this.InputDatabase.ProductName);
            XmlUtilities.SetAttribute(document.DocumentElement, "productInformation", this.InputDatabase.ProductInformation);
            // This records the pivot format version, which is separate from modelVersion written
            // below.
            XmlUtilities.SetAttribute(document.DocumentElement, "version", PivotRunner.Version.ToString());

            // Adds a version number and a timestamp to make identification easier
            if (((this.ProductionFlags & ProductionFlags.SourceControlEnabled) != ProductionFlags.SourceControlEnabled) && ((this.ProductionFlags & ProductionFlags.RemoveDates) != ProductionFlags.RemoveDates))
            {
                XmlUtilities.SetAttribute(document.DocumentElement, "modelVersion", this.Project.ModelVersion.ToString());
                // The time is written at sub-second precision together with a UTC offset.
                XmlUtilities.SetAttribute(document.DocumentElement, "utcDate", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.ffffzzzzzz"));
            }

            // special identity settings for instances
            if (this.InputProducer != null && this.InputProducer.IdentityIncrement != 1)
                XmlUtilities.SetAttribute(document.DocumentElement, "identityIncrement", this.InputProducer.IdentityIncrement.ToString());
            if (this.InputProducer != null && this.InputProducer.IdentitySeed != 1)
                XmlUtilities.SetAttribute(document.DocumentElement, "identitySeed", this.InputProducer.IdentitySeed.ToString());

            return document;
        }

        /// <summary>
        /// Builds "tables" element.
        /// </summary>
        /// <returns>Returns a new <see cref="XmlElement"/>.</returns>
        protected virtual XmlElement CreateTablesElement()
        {
            XmlElement tablesElement = this.PivotDocument.CreateElement("tables");
            this.PivotDocument.DocumentElement.AppendChild(tablesElement);
            return tablesElement;
        }

        /// <summary>
        /// Builds "procedures" element.
        /// </summary>
        /// <returns>Returns a new <see cref="XmlElement"/>.</returns>
        protected virtual XmlElement CreateProceduresElement()
        {
            XmlElement proceduresElement = this.PivotDocument.CreateElement("procedures");
            this.PivotDocument.DocumentElement.AppendChild(proceduresElement);
            return proceduresElement;
        }

        /// <summary>
        /// Builds "functions" element.
        /// </summary>
        /// <returns>Returns a new <see cref="XmlElement"/>.</returns>
        protected virtual XmlElement CreateFunctionsElement()
        {
            XmlElement functionsElement = this.PivotDocument.CreateElement("functions");
            this.PivotDocument.DocumentElement.AppendChild(functionsElement);
            return functionsElement;
        }

        /// <summary>
        /// Builds "types" element.
        /// </summary>
        /// <returns>Returns a new <see cref="XmlElement"/>.</returns>
        protected virtual XmlElement CreateTypesElement()
        {
            XmlElement typesElement = this.PivotDocument.CreateElement("types");
            this.PivotDocument.DocumentElement.AppendChild(typesElement);
            return typesElement;
        }

        /// <summary>
        /// Builds "views" element.
        /// </summary>
        /// <returns>Returns a new <see cref="XmlElement"/>.</returns>
        protected virtual XmlElement CreateViewsElement()
        {
            XmlElement viewsElement = this.PivotDocument.CreateElement("views");
            this.PivotDocument.DocumentElement.AppendChild(viewsElement);
            return viewsElement;
        }

        /// <summary>
        /// Builds "constraints" element.
        /// </summary>
        /// <returns>Returns a new <see cref="XmlElement"/>.</returns>
        protected virtual XmlElement CreateConstraintsElement()
        {
            XmlElement constraintsElement = this.PivotDocument.CreateElement("constraints");
            this.PivotDocument.DocumentElement.AppendChild(constraintsElement);
            return constraintsElement;
        }

        /// <summary>
        /// Builds "instances" element.
        /// </summary>
        /// <returns>Returns a new <see cref="XmlElement"/>.</returns>
        protected virtual XmlElement CreateInstancesElement()
        {
            XmlElement instancesElement = this.PivotDocument.CreateElement("instances");
            this.PivotDocument.DocumentElement.AppendChild(instancesElement);
            return instancesElement;
        }
        #endregion
        #region Members
        string _fullTargetDirectory;

        SqlServerProducer _inputProducer;
        Runtime.Database.Management.SqlServer.Database _inputDatabase;
        private List<Descriptor> _descriptors;
        private List<RendererDescriptor> _rendererDescriptors;
        #endregion
        #endregion
    }
}
