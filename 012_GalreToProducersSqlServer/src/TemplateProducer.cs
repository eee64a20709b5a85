using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using GalreTo.Model;
using GalreTo.Model.Persistence;
using GalreTo.Producers.CodeDom;
using GalreTo.Runtime;
using GalreTo.Runtime.Database.Management.SqlServer;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Code;
using GalreTo.Model.UI;
using GalreTo.Runtime.Database.Management;
using GalreTo.Runtime.Database.Design;
using GalreTo.Model.Design;
using System.Drawing.Design;

namespace GalreTo.Producers.SqlServer
{
    /// <summary>
    /// SQL Server template producer.
    /// </summary>
    [Category("Persistence Layer Producers")]
    [DisplayName("SQL Server Templates")]
    public class TemplateProducer : GalreTo.Producers.CodeDom.TemplateProducer
    {
        /// <summary>
        /// Created lazily by Connect on first use of Database, so no connection is opened when
        /// scripts are not run.
        /// </summary>
        private GalreTo.Runtime.Database.Management.SqlServer.Database _database;

        /// <summary>Gets the prefixe to use in the xml elements.</summary>
        /// <value>The prefixe to use in the xml elements.</value>
        protected override string PreferredPrefix
        {
            get { return "cfst"; }
        }

        /// <summary>
        /// Gets the namespace uri used to identify <see cref="TemplateProducer" /> xml elements.
        /// </summary>
        /// <value>The namespace uri used to identify <see cref="TemplateProducer" /> xml elements.</value>
        protected override string NamespaceUri
        {
            get { return "http://www.sytara.com/codefluent/producers.sqlserver.template/2007/1"; }
        }

        /// <summary>
        /// Gets or sets the scope of productions for this instance.
        /// </summary>
        /// <value>The scope of productions for this instance.</value>
        [Browsable(false)]
        public override GalreTo.Producers.CodeDom.TargetProductionOptions TargetProductionOptions
        {
            get { return base.TargetProductionOptions; }
            set { base.TargetProductionOptions = value; }
        }

        /// <summary>
        /// Defines the target base namespace to be used when producing non-CodeDOM files stored in Objects.
        /// </summary>
        /// <value>The target base namespace used when producing non-CodeDOM files.</value>
        [Browsable(false)]
        public override string EditorTargetBaseNamespace
        {
            get { return base.EditorTargetBaseNamespace; }
            set { base.EditorTargetBaseNamespace = value; }
        }

        /// <summary>
        /// Gets or sets a boolean value indicating if production must be skipped.
        /// </summary>
        /// <value><b>true</b> to skip production; otherwise, <b>false</b>.</value>
        [Browsable(false)]
        public override bool MustSkipProduction
        {
            get { return base.MustSkipProduction; }
            set { base.MustSkipProduction = value; }
        }

        /// <summary>
        /// Defines the namespace imports to be used when producing non-CodeDOM files stored in Objects.
        /// </summary>
        /// <value>The namespace imports used when producing non-CodeDOM files.</value>
        [Browsable(false)]
        public override string EditorNamespaceImports
        {
            get { return base.EditorNamespaceImports; }
            set { base.EditorNamespaceImports = value; }
        }

        /// <summary>
        /// Gets or sets the application name defined in the <see cref="T:CodeFluent.Model.UI.Application" /> used by this instance.
        /// </summary>
        /// <value>The application name used by this instance.</value>
        [Browsable(false)]
        public override string ApplicationName
        {
            get { return base.ApplicationName; }
            set { base.ApplicationName = value; }
        }

        /// <summary>
        /// Defines the target framework to be used when producing non-CodeDOM files stored in Those files can be produced using the Visual Studio compilation.
        /// </summary>
        /// <value>The target framework used by this instance.</value>
        [Browsable(false)]
        public override string EditorTargetFramework
        {
            get { return base.EditorTargetFramework; }
            set { base.EditorTargetFramework = value; }
        }

        /// <summary>
        /// Defines options for non-CodeDOM productions using the Visual Studio framework. Those options can change depending on the framework. This information as defined under the Options tags in the &lt;ProviderOption&gt; tags of the .NET Framework Config file (machine.config). In addition, the context menu for a project in Visual Studio also includes the options supported for the current language. All possible elements for this property can be found in the .NET Framework documentation for the CompilerParameters.CompilerOptions property.
        /// </summary>
        /// <value>The option.</value>
        [Browsable(false)]
        public override string EditorCodeDomProviderOptions
        {
            get { return base.EditorCodeDomProviderOptions; }
            set { base.EditorCodeDomProviderOptions = value; }
        }

        /// <summary>
        /// Defines the output name to be used when producing non-CodeDOM files stored in Those files can be produced using the Visual Studio compilation.
        /// </summary>
        /// <value>The output name used by this instance.</value>
        [Browsable(false)]
        public override string EditorOutputName
        {
            get { return base.EditorOutputName; }
            set { base.EditorOutputName = value; }
        }

        /// <summary>
        /// Gets or sets the main class name to be used when producing non-CodeDOM files stored in Those files can be produced using the Visual Studio compilation.
        /// </summary>
        /// <value>The type name of the main class used by this instance.</value>
        [Browsable(false)]
        public override string EditorCompileMainClassName
        {
            get { return base.EditorCompileMainClassName; }
            set { base.EditorCompileMainClassName = value; }
        }

        /// <summary>
        /// Determines if produced objects must use visual studio compiler
        /// </summary>
        /// <value>
        /// 	<b>true</b> to use visual studio compiler; otherwise, <b>false</b>.
        /// </value>
        [Browsable(false)]
        public override bool MustCompileWithVisualStudio
        {
            get { return base.MustCompileWithVisualStudio; }
            set { base.MustCompileWithVisualStudio = value; }
        }

        /// <summary>
        /// Determines if produced objects must be compiled
        /// </summary>
        /// <value>
        /// 	<b>true</b> to compile; otherwise, <b>false</b>.
        /// </value>
        [Browsable(false)]
        public override bool MustCompile
        {
            get { return base.MustCompile; }
            set { base.MustCompile = value; }
        }

        /// <summary>
        /// Gets or sets the language code.
        /// </summary>
        /// <value>The language code.</value>
        [Browsable(false)]
        public override LanguageCode EditorLanguageCode
        {
            get { return base.EditorLanguageCode; }
            set { base.EditorLanguageCode = value; }
        }

        /// <summary>
        /// Gets or sets all files extentions manager automatically.
        /// </summary>
        /// <value>All files extensions managed automatically.</value>
        [Category("Production")]
        [ModelLevel(ModelLevel.Full)]
        [DisplayName("Execute File Extension")]
        [DefaultValue(".sql")]
        [Description("Defines the type of scripts that will be executed against the target SQL Server.")]
        public override string FileExtension
        {
            // Compared with file extensions including the leading dot, so a value such as "sql"
            // without the dot would match no file.
            get { return XmlUtilities.GetAttribute(this.Element, "fileExtension", ".sql"); }
            set { XmlUtilities.SetAttribute(this.Element, "fileExtension", value); }
        }

        /// <summary>
        /// Gets the SQL Server store to target.
        /// </summary>
        /// <value>The store to target.</value>
        public virtual Store Store
        {
            get
            {
                // A null or empty store name means no explicit store, and null is returned. A name
                // that is set but unknown to the project throws instead of falling back.
                if (string.IsNullOrEmpty(this.StoreName))
                {
                    return null;
                }
                Store store = this.Project.Stores[this.StoreName];
                if (store == null)
                {
                    throw new GalreToSqlServerProducerException(Resources.SR.GetString("storeNotFound", this.StoreName));
                }
                return store;
            }
        }

        /// <summary>
        /// Gets or sets the timeout for commands or 0 to use the default one.
        /// </summary>
        /// <value>
        /// The timeout for commands or 0 to use the default one.
        /// </value>
        [ModelLevel(ModelLevel.Full)]
        [DefaultValue(0)]
        [Category("Production")]
        [DisplayName("Command Timeout")]
        [Description("Defines the timeout for production operations. Only strictly positive numbers are used. Leave 0 to use the default command timeout.")]
        public virtual int CommandTimeout
        {
            // Zero or negative values leave the database's own default timeout in place, because
            // Connect only applies values above zero.
            get { return XmlUtilities.GetAttribute(this.Element, "commandTimeout", 0); }
            set { XmlUtilities.SetAttribute(this.Element, "commandTimeout", value.ToString()); }
        }

        /// <summary>
        /// Gets or sets the connection string used to access database.
        /// </summary>
        /// <value>The connection string used to access database.</value>
        [Category("Production")]
        [ModelLevel(ModelLevel.Code)]
        [Editor(typeof(SqlServerConnectionStringObjectEditor), typeof(UITypeEditor))]
        [DefaultValue(null)]
        [DisplayName("Connection String")]
        [Description("Defines the connection string. If nothing is specified, the producer will use the connection string defined at project level or store level.")]
        public string EditorConnectionString
        {
            // Blank strings are stored and read as null, so an empty attribute counts as
            // unspecified and the project or store connection string is used.
            get { return ConvertUtilities.Nullify(XmlUtilities.GetAttribute(this.Element, "connectionString", (string)null), true); }
            set { XmlUtilities.SetAttribute(this.Element, "connectionString", ConvertUtilities.Nullify(value, true)); }
        }

        /// <summary>
        /// Gets or sets the store to target.
        /// </summary>
        /// <value>The store to target or null to use the default project store.</value>
        [DefaultValue(null)]
        [Description("Defines the target store. If not specified, the default project store will be the target.")]
        [ModelLevel(ModelLevel.Full)]
        [DisplayName("Store Name")]
        [Editor(typeof(StoreEditor), typeof(UITypeEditor))]
        [Category("Production")]
        public virtual string StoreName
        {
            // Blank values collapse to null, which makes Store return null and the default project
            // store apply.
            get { return ConvertUtilities.Nullify(XmlUtilities.GetAttribute(this.Element, "storeName", (string)null), true); }
            set { XmlUtilities.SetAttribute(this.Element, "storeName", ConvertUtilities.Nullify(value, true)); }
        }

        /// <summary>
        /// Determines if scripts must be executed by the producer.
        /// </summary>
        /// <value>
        /// 	<b>true</b> to run scripts; otherwise, <b>false</b>.
        /// </value>
        [DisplayName("Run Scripts")]
        [DefaultValue(true)]
        [Category("Production")]
        [ModelLevel(ModelLevel.Full)]
        [Description("Determines if scripts must be ran after the have been produced.")]
        public virtual bool MustRunScripts
        {
            get { return XmlUtilities.GetAttribute(this.Element, "runScripts", true); }
            // Written in lower case ("true"/"false") so the attribute text stays in lower case.
            set { XmlUtilities.SetAttribute(this.Element, "runScripts", value.ToString().ToLowerInvariant()); }
        }

        /// <summary>
        /// Defines a method to be overloaded to manage each file copy.
        /// </summary>
        /// <param name="fi">File information on file to copy.</param>
        /// <param name="application">Target application definition or null if culture is not defined.</param>
        /// <param name="culture">Target culture or null if culture is not defined.</param>
        /// <returns>
        /// <b>true</b> to copy the file; otherwise, <b>false</b>.
        /// </returns>
        protected override bool HandleCopyFile(FileInfo fi, Application application, Culture culture)
        {
            // Matching files are only recorded here for later execution. Returning false for every
            // file leaves the actual copying to the base class, and non-matching files are not
            // recorded at all.
            if (string.Compare(fi.Extension, this.FileExtension, true, CultureInfo.CurrentCulture) == 0)
            {
                this.AddFileName(fi.FullName);
            }
            return false;
        }

        /// <summary>
        /// Produces all code content.
        /// </summary>
        public override void Produce()
        {
            // Files must be copied first, because GeneratedFileNames is filled during this call
            // through HandleCopyFile and drives the script loop below.
            this.CopyAllFiles(this.FullTargetDirectory, this.FullSourceDirectory, this.CheckSourceDirectory);
            if (this.MustRunScripts == true)
            {
                foreach (string fileName in this.GeneratedFileNames)
                {
                    // The extension is checked again because GeneratedFileNames may also hold
                    // names added by the base class that are not scripts.
                    if (!string.IsNullOrEmpty(fileName))
                    {
                        string ext = Path.GetExtension(fileName);
                        if (string.Compare(ext, this.FileExtension, true, CultureInfo.CurrentCulture) == 0)
                        {
                            // Scripts run one at a time in the order they were collected. An
                            // exception from one script stops the loop, and Disconnect is then
                            // skipped.
                            this.RunScriptFile(fileName);
                        }
                    }
                }
            }
            // Runs even when scripts are disabled, so overrides must cope with a database that was
            // never connected.
            this.Disconnect();
        }

        /// <summary>
        /// This method is called after all scripts have been ran.
        /// Default implementation does nothing.
        /// </summary>
        protected virtual void Disconnect()
        {
        }

        /// <summary>
        /// This method is called before any script is ran.
        /// </summary>
        protected virtual void Connect()
        {
            // Connects only once per producer instance. Later calls reuse the same database object
            // and its timeout.
            if (this._database == null)
            {
                string connectionString = SqlServerProducer.GetConnectionString(this.Project, this.Store, this.StoreName, this.Element);
                // The production event is raised before the database object is built, so listeners
                // see the connection attempt even if construction fails.
                this.RaiseProduction(this, ProductionEventArgs.CreateDatabaseOperationEvent(this.Producer.Name, connectionString, "Connection"));
                this._database = new GalreTo.Runtime.Database.Management.SqlServer.Database(connectionString);
                if (this.CommandTimeout > 0)
                {
                    this._database.CommandTimeout = this.CommandTimeout;
                }
            }
        }

        /// <summary>
        /// Gets the database currently in use.
        /// </summary>
        /// <value>
        /// The database currently in use.
        /// </value>
        protected GalreTo.Runtime.Database.Management.SqlServer.Database Database
        {
            get
            {
                // Every access goes through Connect, so the first script run triggers the
                // connection.
                this.Connect();
                return this._database;
            }
        }

        /// <summary>
        /// Run the script contained in a specific file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        protected virtual void RunScriptFile(string fileName)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException("fileName");
            }
            this.RaiseProduction(this, ProductionEventArgs.CreateFileExecuteEvent(fileName, "TemplateScript"));
            // Statements are trimmed and empty ones skipped, and the file is read with the
            // producer's output encoding so it matches how the files were written.
            this.Database.RunScript(fileName, StatementReaderOptions.TrimStatementsAndIgnoreEmpty, this.OutputEncoding);
        }

        public override string GetHelpUrl(object node)
        {
            return "TemplateProducers_SQLServerTemplateProducer.html";
        }
    }
}
