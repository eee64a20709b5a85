namespace GalreTo.Producers.SqlServer
{
    using System;
    using System.ComponentModel;
    using System.Drawing.Design;
    using System.IO;
    using System.Text;
    using System.Xml;
    using System.Collections.Generic;
    using GalreTo.Model;
    using GalreTo.Model.Common;
    using GalreTo.Model.Common.Design;
    using GalreTo.Model.Design;
    using GalreTo.Model.Persistence;
    using GalreTo.Producers.CodeDom;
    using GalreTo.Producers.SqlServer.Design;
    using GalreTo.Runtime;
    using GalreTo.Runtime.Database.Design;
    using GalreTo.Runtime.Database.Management;
    using GalreTo.Runtime.Database.Management.SqlServer;
    using GalreTo.Runtime.Design;
    using GalreTo.Runtime.Resources;
    using GalreTo.Runtime.Utilities;
    using Database = GalreTo.Runtime.Database.Management.SqlServer.Database;

    /// <summary>
    /// Represents a CodeFluent SQL Azure database producer.
    /// </summary>
    [ProducerAttribute("http://www.sytara.com/codefluent/producers.sqlazure/2011/1", "cfaz")]
    [System.ComponentModel.Category("Persistence Layer Producers")]
    [System.ComponentModel.DefaultProperty("EditorTargetDirectory")]
    [TargetProperty("EditorTargetDirectory", TargetProjectLayoutOptions.SchemaOptions | TargetProjectLayoutOptions.OutputFileName)]
    [System.ComponentModel.DisplayName("SQL Azure")]
    public class SqlAzureProducer : SqlServerProducer
    {
        #region Private fields

        private Database _database;
        private bool _mustCreateDatabase;

        #endregion

        /// <summary>
        /// Occurs during a code production.
        /// </summary>
        public new event Producer.OnProductionEventHandler Production;

        #region CreateXyzProducer

        /// <summary>
        /// Creates an instance of <see cref="RelationProducer" />.
        /// </summary>
        /// <returns>An instance of <see cref="RelationProducer" />.</returns>
        protected override Producers.SqlServer.RelationProducer CreateRelationProducer()
        {
            return new Producers.SqlServer.RelationProducer(this);
        }

        /// <summary>
        /// Creates an instance of <see cref="RuntimeProducer" />.
        /// </summary>
        /// <returns>An instance of <see cref="RuntimeProducer" />.</returns>
        protected override RuntimeProducer CreateRuntimeProducer()
        {
            return new Producers.SqlServer.RuntimeProducer(this);
        }

        /// <summary>
        /// Creates an instance of <see cref="TableProducer" />.
        /// </summary>
        /// <returns>An instance of <see cref="TableProducer" />.</returns>
        protected override Producers.SqlServer.TableProducer CreateTableProducer()
        {
            return new Producers.SqlServer.TableProducer(this);
        }

        /// <summary>
        /// Creates an instance of <see cref="ViewProducer" />.
        /// </summary>
        /// <returns>An instance of <see cref="ViewProducer" />.</returns>
        protected override Producers.SqlServer.ViewProducer CreateViewProducer()
        {
            return new Producers.SqlServer.ViewProducer(this);
        }

        /// <summary>
        /// Creates an instance of <see cref="ProcedureProducer" />.
        /// </summary>
        /// <returns>An instance of <see cref="ProcedureProducer" />.</returns>
        protected override Producers.SqlServer.ProcedureProducer CreateProcedureProducer()
        {
            return new Producers.SqlServer.ProcedureProducer(this);
        }

        /// <summary>
        /// Creates an instance of <see cref="InstanceProducer" />.
        /// </summary>
        /// <returns>An instance of <see cref="InstanceProducer" />.</returns>
        protected override Producers.SqlServer.InstanceProducer CreateInstanceProducer()
        {
            return new Producers.SqlServer.InstanceProducer(this);
        }

        /// <summary>
        /// Creates an instance of <see cref="RowProducer" />.
        /// </summary>
        /// <returns>An instance of <see cref="RowProducer" />.</returns>
        protected override Producers.SqlServer.RowProducer CreateRowProducer()
        {
            return new Producers.SqlServer.RowProducer(this);
        }

        /// <summary>
        /// Creates an instance of <see cref="SchemaProducer" />.
        /// </summary>
        /// <returns>An instance of <see cref="SchemaProducer" />.</returns>
        protected override Producers.SqlServer.SchemaProducer CreateSchemaProducer()
        {
            return new Producers.SqlServer.SchemaProducer(this);
        }

        #endregion

        #region Producer Methods

        /// <summary>
        /// Builds the Database used by the Run*Script overrides and picks per-target creation and
        /// diff settings from the detected server version. It must run before base.Produce, because
        /// the overrides dereference Database without a null check.
        /// </summary>
        private void InitializeDatabase(string connectionString)
        {
            _database = new Database(connectionString);

            // Zero or negative keeps the Database default timeout; only a positive value overrides
            // it.
            if (CommandTimeout > 0)
            {
                _database.CommandTimeout = CommandTimeout;
            }

            // AzureDatabase is a flag inside Version, so the whole mask is compared rather than
            // using equality on Version.
            if ((_database.Version & SqlServerVersion.AzureDatabase) == SqlServerVersion.AzureDatabase)
            {
                // An Azure target never gets database creation, whatever the user set, and uses
                // the online diff option.
                MustCreateDatabase = false; // unsupported
                MustCreateDiffs = MustCreateOnlineDiffs;
            }
            else
            {
                // A non-Azure target uses the creation value configured by the user before
                // production, and uses the local diff option.
                MustCreateDatabase = _mustCreateDatabase; // user value
                MustCreateDiffs = MustCreateLocalDiffs;
            }

            // The connection is dropped after version detection so the production pass reopens it
            // with the settings chosen above.
            DmoDisconnect();
        }

        /// <summary>
        /// Processes this instance.
        /// </summary>
        public override void Produce()
        {
            // Parameter values are raised before any setting is changed below, so listeners see
            // the values as configured, not as rewritten for each target.
            RaiseParameterValue("ProduceLocal", ProduceLocal);
            RaiseParameterValue("ProduceOnline", ProduceOnline);

            RaiseParameterValue("RunLocalScripts", RunLocalScripts);
            RaiseParameterValue("RunOnlineScripts", RunOnlineScripts);

            RaiseParameterValue("LocalTargetDirectory", LocalTargetDirectory);
            RaiseParameterValue("LocalConnectionString", LocalConnectionString);
            RaiseParameterValue("LocalMustSaveInstances", MustSaveInstances);
            RaiseParameterValue("LocalMustSaveBlobInstances", MustSaveBlobInstances);

            RaiseParameterValue("OnlineTargetDirectory", OnlineTargetDirectory);
            RaiseParameterValue("OnlineConnectionString", OnlineConnectionString);
            RaiseParameterValue("OnlineMustSaveInstances", OnlineMustSaveInstances);
            RaiseParameterValue("OnlineMustSaveBlobInstances", OnlineMustSaveBlobInstances);

            _mustCreateDatabase = MustCreateDatabase;

            // Local runs before online. The online block overwrites shared settings (target
            // directory, connection, MustUpdateDatabase, MustSaveInstances,
            // MustSaveBlobInstances), and the MustSaveInstances and MustSaveBlobInstances setters
            // write the same "localUpdateDatabase" and "localSaveBlobInstances" attributes that
            // the local options read. Swapping the order would let online values leak into the
            // local run.
            if (ProduceLocal)
            {
                EditorTargetDirectory = LocalTargetDirectory;

                // This is set before the online block reads RunOnlineScripts, MustCreateLocalDiffs
                // and MustCreateOnlineDiffs, which fall back to MustUpdateDatabase. If an online
                // attribute is absent, it therefore follows RunLocalScripts whenever local
                // production ran.
                MustUpdateDatabase = RunLocalScripts;

                // The connection must be assigned before InitializeDatabase. That method reads the
                // resolved ConnectionString to detect whether the server is SQL Azure.
                EditorConnectionString = LocalConnectionString;
                InitializeDatabase(ConnectionString);
                base.Produce();
            }

            if (ProduceOnline)
            {
                // The online block reuses base.Produce with swapped settings. Every shared setting
                // that differs per target must be reassigned here, or the local value carries
                // over.
                EditorConnectionString = OnlineConnectionString;
                EditorTargetDirectory = OnlineTargetDirectory;

                MustUpdateDatabase = RunOnlineScripts;
                // These two are read from the online attributes before assignment. Because the
                // setters store into the local attributes, OnlineMustSaveInstances and
                // OnlineMustSaveBlobInstances fall back to the just-written values when their own
                // attributes are absent.
                MustSaveInstances = OnlineMustSaveInstances;
                MustSaveBlobInstances = OnlineMustSaveBlobInstances;

                // This is re-run per target, so _database, MustCreateDatabase and MustCreateDiffs
                // always reflect the server of the current pass.
                InitializeDatabase(ConnectionString);
                base.Produce();
            }
        }

        // prefix must be "before" or "after"

        private void RunFrom(string path, string prefix)
        {
            string file = Path.Combine(Path.GetDirectoryName(path), prefix + "_" + Path.GetFileName(path));
            if (!File.Exists(file))
                return;

            // The event is raised before execution, so listeners learn which file was running if
            // RunScript throws.
            if (Production != null)
                Production(this, ProductionEventArgs.CreateFileExecuteEvent(file, "PrefixScript(" + prefix + ")"));

            // Hook scripts use the same options and encoding as the main scripts. Transactions are
            // excluded on this path.
            Database.RunScript(file, StatementReaderOptions.ExcludeTransactions, OutputEncoding);
        }

        /// <summary>
        /// Runs the runtime script.
        /// </summary>
        protected override void RunRuntimeScript()
        {
            // Only SQL Azure takes this path. Any other server version delegates entirely to the
            // base implementation, hooks included or not as the base decides.
            if ((Database.Version & SqlServerVersion.AzureDatabase) != SqlServerVersion.AzureDatabase)
            {
                base.RunRuntimeScript();
                return;
            }

            // The file name is the project default namespace plus a fixed suffix. The hooks and
            // the main script must share this folder, because RunFrom derives the hook path from
            // it.
            string path = GetPath(Project.DefaultNamespace + "_runtime.sql");

            // The order before, main, after is kept in every Run*Script override. An exception in
            // one step stops the following ones.
            RunFrom(path, "before");

            if (Production != null)
                Production(this, ProductionEventArgs.CreateFileExecuteEvent(path, "RuntimeScript"));

            // Unlike RunInstancesScript, this does not check whether the file exists first.
            Database.RunScript(path, StatementReaderOptions.ExcludeTransactions, OutputEncoding);

            RunFrom(path, "after");
        }

        /// <summary>
        /// Runs the drop relations script.
        /// </summary>
        protected override void RunDropRelationsScript()
        {
            if ((Database.Version & SqlServerVersion.AzureDatabase) != SqlServerVersion.AzureDatabase)
            {
                base.RunDropRelationsScript();
                return;
            }

            // The drop-relations script is always expected on Azure, since MustCreateRelationsDrop
            // is fixed to true for this producer.
            string path = GetPath(Project.DefaultNamespace + "_relations_drop.sql");

            RunFrom(path, "before");

            if (Production != null)
                Production(this, ProductionEventArgs.CreateFileExecuteEvent(path, "RelationsDropScript"));

            Database.RunScript(path, StatementReaderOptions.ExcludeTransactions, OutputEncoding);

            RunFrom(path, "after");
        }

        /// <summary>
        /// Runs the security schemas script.
        /// </summary>
        protected override void RunSchemasScript()
        {
            if ((Database.Version & SqlServerVersion.AzureDatabase) != SqlServerVersion.AzureDatabase)
            {
                base.RunSchemasScript();
                return;
            }

            string path = GetPath(Project.DefaultNamespace + "_schemas.sql");

            RunFrom(path, "before");

            if (Production != null)
                Production(this, ProductionEventArgs.CreateFileExecuteEvent(path, "SchemasScript"));

            Database.RunScript(path, StatementReaderOptions.ExcludeTransactions, OutputEncoding);

            RunFrom(path, "after");
        }

        /// <summary>
        /// Runs the views produciton script.
        /// </summary>
        protected override void RunViewsScript()
        {
            if ((Database.Version & SqlServerVersion.AzureDatabase) != SqlServerVersion.AzureDatabase)
            {
                base.RunViewsScript();
                return;
            }

            string path = GetPath(Project.DefaultNamespace + "_views.sql");

            RunFrom(path, "before");

            if (Production != null)
                Production(this, ProductionEventArgs.CreateFileExecuteEvent(path, "ViewsScript"));

            Database.RunScript(path, StatementReaderOptions.ExcludeTransactions, OutputEncoding);

            RunFrom(path, "after");
        }

        /// <summary>
        /// Runs the relations add script.
        /// </summary>
        protected override void RunAddRelationsScript()
        {
            if ((Database.Version & SqlServerVersion.AzureDatabase) != SqlServerVersion.AzureDatabase)
            {
                base.RunAddRelationsScript();
                return;
            }

            string path = GetPath(Project.DefaultNamespace + "_relations_add.sql");

            RunFrom(path, "before");

            if (Production != null)
                Production(this, ProductionEventArgs.CreateFileExecuteEvent(path, "RelationsAddScript"));

            Database.RunScript(path, StatementReaderOptions.ExcludeTransactions, OutputEncoding);

            RunFrom(path, "after");
        }

        /// <summary>
        /// Runs the procedures script.
        /// </summary>
        protected override void RunProceduresScript()
        {
            if ((Database.Version & SqlServerVersion.AzureDatabase) != SqlServerVersion.AzureDatabase)
            {
                base.RunProceduresScript();
                return;
            }

            string path = GetPath(Project.DefaultNamespace + "_procedures.sql");

            RunFrom(path, "before");

            if (Production != null)
                Production(this, ProductionEventArgs.CreateFileExecuteEvent(path, "ProceduresScript"));

            Database.RunScript(path, StatementReaderOptions.ExcludeTransactions, OutputEncoding);

            RunFrom(path, "after");
        }

        /// <summary>
        /// Runs the instances script.
        /// </summary>
        /// <param name="blobs">The blobs.</param>
        protected override void RunInstancesScript(XmlDocument blobs)
        {
            if ((Database.Version & SqlServerVersion.AzureDatabase) != SqlServerVersion.AzureDatabase)
            {
                base.RunInstancesScript(blobs);
                return;
            }

            string path = GetPath(Project.DefaultNamespace + "_instances.sql");

            // The instances script is optional. Its hooks run only when the main file exists, so a
            // lone before_ or after_ file here is never executed.
            if (File.Exists(path))
            {
                RunFrom(path, "before");

                if (Production != null)
                    Production(this, ProductionEventArgs.CreateFileExecuteEvent(path, "InstancesScript"));

                Database.RunScript(path, StatementReaderOptions.ExcludeTransactions, OutputEncoding);

                RunFrom(path, "after");
            }

            // Blob data is loaded after the instances script, so rows created by that script exist
            // first. A null blobs document or MustSaveBlobInstances false skips it.
            if (MustSaveBlobInstances && blobs != null)
            {
                // The context is keyed by the producer store name, or by the project default store
                // name when no store is set.
                GalreToContext codeFluent = GalreToContext.Get(Store != null ? Store.Name : Project.DefaultStore.Name);
                // The context is pointed at the connection of the current pass, so blobs go to the
                // local or online database being produced.
                codeFluent.Persistence.ConnectionString = ConnectionString;
                // Blobs are sent in chunks of 1,000,000 bytes. For example, a 2,500,000 byte value
                // goes as three chunks: 1,000,000, 1,000,000 and 500,000.
                codeFluent.Configuration.BinaryServices.ChunkSize = 1000000;
                InstanceProducer.RunBinaryLargeObjectScript(Project, blobs, codeFluent);
            }
        }

        #endregion
               
        #region Model properties

        #region Target

        /// <summary>
        /// Gets or sets the default directory path where scripts will be generated. Local and online target directories overwrite this property.
        /// </summary>
        /// <value>The directory path where scripts will be generated.</value>
        [ModelLevel(ModelLevel.ProjectModel)]
        [Category("Targets")]
        [Editor(typeof(FolderNameEditor), typeof(UITypeEditor))]
        [DisplayName("Default Target Directory")]
        [Description("Defines the default directory path where scripts will be generated. Local and online target directories overwrite this property.")]
        [VisualStudioTargetProject(null)]
        public override string EditorTargetDirectory
        {
            get { return base.EditorTargetDirectory; }
            set { base.EditorTargetDirectory = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating if production using local settings is enabled.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if the producer will produce database scripts and database for the local settings; otherwise, <c>false</c>.
        /// </value>
        [ModelLevel(ModelLevel.ProjectModel)]
        [Category("Local SQL Server")]
        [DefaultValue(true)]
        [DisplayName("Produce Scripts")]
        [Description("Defines if production using local settings is enabled.")]
        public virtual bool ProduceLocal
        {
            get
            {
                // This is stored as a lowercase "true" or "false" attribute. When the attribute is
                // absent, local production is on.
                return XmlUtilities.GetAttribute(Element, "produceLocal", true);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "produceLocal", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if production using online settings is enabled.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if the producer will produce database scripts and database for the online settings; otherwise, <c>false</c>.
        /// </value>
        [ModelLevel(ModelLevel.ProjectModel)]
        [Category("Online SQL Azure")]
        [DefaultValue(false)]
        [DisplayName("Produce Scripts")]
        [Description("Defines if production using online settings is enabled.")]
        public virtual bool ProduceOnline
        {
            get
            {
                // When the attribute is absent, online production is off, so a fresh model
                // produces only the local target.
                return XmlUtilities.GetAttribute(Element, "produceOnline", false);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "produceOnline", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the local scripts, once generated, should be ran on the database pointed by the local connection string.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if the local scripts are ran; otherwise, <c>false</c>.
        /// </value>
        [ModelLevel(ModelLevel.ProjectModel)]
        [Category("Local SQL Server")]
        [DefaultValue(true)]
        [DisplayName("Run Scripts")]
        [Description("Determines if the local scripts, once generated, should be ran on the database pointed by the local connection string.")]
        public virtual bool RunLocalScripts
        {
            get
            {
                // The default tracks MustUpdateDatabase at read time rather than a fixed value, so
                // it changes when Produce reassigns MustUpdateDatabase.
                return XmlUtilities.GetAttribute(Element, "runLocalScripts", MustUpdateDatabase);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "runLocalScripts", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the online scripts, once generated, should be ran on the database pointed by the online connection string.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if the online scripts are ran; otherwise, <c>false</c>.
        /// </value>
        [ModelLevel(ModelLevel.ProjectModel)]
        [Category("Online SQL Azure")]
        [DefaultValue(true)]
        [DisplayName("Run Scripts")]
        [Description("Determines if the online scripts, once generated, should be ran on the database pointed by the online connection string.")]
        public virtual bool RunOnlineScripts
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "runOnlineScripts", MustUpdateDatabase);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "runOnlineScripts", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets or sets the directory path where local SQL Server (Azure compliant) scripts will be generated.
        /// </summary>
        /// <value>The directory path.</value>
        [ModelLevel(ModelLevel.ProjectModel)]
        [Category("Local SQL Server")]
        [Editor(typeof(FolderNameEditor), typeof(UITypeEditor))]
        [DisplayName("Target Directory")]
        [Description("Defines the directory path where local SQL Server (Azure compliant) scripts will be generated.")]
        public string LocalTargetDirectory
        {
            get
            {
                // When the attribute is absent, this falls back to EditorTargetDirectory. A
                // whitespace or empty value becomes null, and null is returned as is.
                string v = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, "localTargetDirectory", EditorTargetDirectory), true);
                if (v == null) { return null; }
                else if (Path.IsPathRooted(v) || !IsTargetRelativeToModelDirectory) { return v; }
                return Path.GetFullPath(Path.Combine(Project.Package.DirectoryPath, v));
            }
            set
            {
                // A rooted path is stored in portable relative form so the model stays valid when
                // moved. The getter turns it back into a full path.
                if (IsTargetRelativeToModelDirectory && value != null && Path.IsPathRooted(value))
                    value = Project.Package.GetPortableRelativeDirectoryPath(value);

                // Comparing with the resolved getter value avoids writing an attribute that would
                // change nothing, including when the value only equals the fallback.
                if (value == LocalTargetDirectory) { return; }
                XmlUtilities.SetAttribute(Element, "localTargetDirectory", value);
            }
        }

        /// <summary>
        /// Gets or sets the directory path where SQL Azure scripts will be generated.
        /// </summary>
        /// <value>The directory path.</value>
        [ModelLevel(ModelLevel.ProjectModel)]
        [Category("Online SQL Azure")]
        [Editor(typeof(FolderNameEditor), typeof(UITypeEditor))]
        [DisplayName("Target Directory")]
        [Description("Defines the directory path where SQL Azure scripts will be generated.")]
        public string OnlineTargetDirectory
        {
            get
            {
                // This follows the same fallback and resolution rules as LocalTargetDirectory,
                // independently, so both targets may resolve to the same folder.
                string v = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, "onlineTargetDirectory", EditorTargetDirectory), true);
                if (v == null) { return null; }
                else if (Path.IsPathRooted(v) || !IsTargetRelativeToModelDirectory) { return v; }
                return Path.GetFullPath(Path.Combine(Project.Package.DirectoryPath, v));
            }
            set
            {
                if (IsTargetRelativeToModelDirectory && value != null && Path.IsPathRooted(value))
                    value = Project.Package.GetPortableRelativeDirectoryPath(value);

                if (value == OnlineTargetDirectory) { return; }
                XmlUtilities.SetAttribute(Element, "onlineTargetDirectory", value);
            }
        }

        #endregion

        #region Database

        /// <summary>
        /// Gets or sets the local connection string. If nothing is specified, the producer will use the connection string defined at project or store level.
        /// </summary>
        /// <value>The connection string.</value>
        [ModelLevel(ModelLevel.ProjectModel)]
        [Category("Local SQL Server")]
        [Editor(typeof(SqlServerConnectionStringObjectEditor), typeof(UITypeEditor))]
        [DefaultValue(null)]
        [DisplayName("Connection String")]
        [Description("Defines the local connection string. If nothing is specified, the producer will use the connection string defined at project or store level.")]
        public virtual string LocalConnectionString
        {
            get
            {
                // When the attribute is absent, this uses the base connection string taken from
                // project or store level.
                return XmlUtilities.GetAttribute<string>(Element, "localConnectionString", base.ConnectionString);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "localConnectionString", value);
            }
        }

        /// <summary>
        /// Gets or sets the online connection string to the SQL Azure database.
        /// </summary>
        /// <value>The connection string.</value>
        [ModelLevel(ModelLevel.ProjectModel)]
        [Category("Online SQL Azure")]
        [Editor(typeof(SqlAzureConnectionStringObjectEditor), typeof(UITypeEditor))]
        [DefaultValue(null)]
        [DisplayName("Connection String")]
        [Description("Defines the online connection string to the SQL Azure database.")]
        public virtual string OnlineConnectionString
        {
            get
            {
                // There is no fallback. A null online connection string is passed unchanged to
                // InitializeDatabase when online production is on.
                return XmlUtilities.GetAttribute<string>(Element, "onlineConnectionString", null);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "onlineConnectionString", value);
            }
        }

        /// <summary>
        /// Returns an enumerator to scan connection string for the project
        /// </summary>
        protected override IEnumerable<string> ConnectionStrings
        {
            get
            {
                // The local string is always listed, even if null. The online string is added only
                // when non-empty, so the list holds one or two entries.
                List<string> list = new List<string>();
                list.Add(LocalConnectionString);
                if (!string.IsNullOrEmpty(OnlineConnectionString))
                {
                    list.Add(OnlineConnectionString);
                }
                return list;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if instances will be saved.
        /// </summary>
        [ModelLevel(ModelLevel.ProjectModel)]
        [Category("Local SQL Server")]
        [DefaultValue(true)]
        [DisplayName("Save Instances")]
        [Description("Determines if instances will be saved.")]
        public override bool MustSaveInstances
        {
            get
            {
                // This is stored under "localUpdateDatabase", so it serves as the local Save
                // Instances option while Produce also assigns it the online value.
                return XmlUtilities.GetAttribute(Element, "localUpdateDatabase", base.MustSaveInstances);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "localUpdateDatabase", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if blob instances will be saved.
        /// </summary>
        [ModelLevel(ModelLevel.ProjectModel)]
        [Category("Local SQL Server")]
        [DefaultValue(true)]
        [DisplayName("Save Blob Instances")]
        [Description("Determines if blob instances will be saved.")]
        public override bool MustSaveBlobInstances
        {
            get
            {
                // This is stored under "localSaveBlobInstances", so it serves as the local blob
                // option. The online pass overwrites it in Produce.
                return XmlUtilities.GetAttribute(Element, "localSaveBlobInstances", base.MustSaveBlobInstances);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "localSaveBlobInstances", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if instances will be saved.
        /// </summary>
        [ModelLevel(ModelLevel.ProjectModel)]
        [Category("Online SQL Azure")]
        [DefaultValue(true)]
        [DisplayName("Save Instances")]
        [Description("Determines if instances will be saved.")]
        public virtual bool OnlineMustSaveInstances
        {
            get
            {
                // When this attribute is absent, it follows MustSaveInstances, that is, the local
                // setting.
                return XmlUtilities.GetAttribute(Element, "onlineSaveInstances", MustSaveInstances);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "onlineSaveInstances", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if blob instances will be saved.
        /// </summary>
        [ModelLevel(ModelLevel.ProjectModel)]
        [Category("Online SQL Azure")]
        [DefaultValue(true)]
        [DisplayName("Save Blob Instances")]
        [Description("Determines if blob instances will be saved.")]
        public virtual bool OnlineMustSaveBlobInstances
        {
            get
            {
                // When this attribute is absent, it follows MustSaveBlobInstances, that is, the
                // local setting.
                return XmlUtilities.GetAttribute(Element, "onlineSaveBlobInstances", MustSaveBlobInstances);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "onlineSaveBlobInstances", value.ToString().ToLowerInvariant());
            }
        }
        #endregion

        #region Diffs

        /// <summary>
        /// Gets or sets a value indicating if diffs scripts must be created.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if diffs scripts are created; otherwise, <c>false</c>.
        /// </value>
        [ModelLevel(ModelLevel.ProjectModel)]
        [Category("Local SQL Server")]
        [DefaultValue(true)]
        [DisplayName("Create Diffs")]
        [Description("Determines if diffs scripts must be created.")]
        public virtual bool MustCreateLocalDiffs
        {
            get
            {
                // The default comes from MustUpdateDatabase. InitializeDatabase copies this into
                // MustCreateDiffs only for non-Azure servers.
                return XmlUtilities.GetAttribute(Element, "createLocalDiffs", MustUpdateDatabase);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "createLocalDiffs", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if diffs scripts must be created.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if diffs scripts are created; otherwise, <c>false</c>.
        /// </value>
        [ModelLevel(ModelLevel.ProjectModel)]
        [Category("Online SQL Azure")]
        [DefaultValue(true)]
        [DisplayName("Create Diffs")]
        [Description("Determines if diffs scripts must be created.")]
        public virtual bool MustCreateOnlineDiffs
        {
            get
            {
                // InitializeDatabase copies this into MustCreateDiffs only when the connected
                // server reports AzureDatabase.
                return XmlUtilities.GetAttribute(Element, "createOnlineDiffs", MustUpdateDatabase);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "createOnlineDiffs", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if diffs scripts must be created for the current production.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if diffs scripts are created; otherwise, <c>false</c>.
        /// </value>
        [Browsable(false)]
        public override bool MustCreateDiffs
        {
            get
            {
                // This is set per pass by InitializeDatabase, so any value assigned before Produce
                // is overwritten.
                return base.MustCreateDiffs;
            }
            set
            {
                base.MustCreateDiffs = value;
            }
        }

        #endregion

        #region Behaviors

        /// <summary>
        /// Gets or sets a value indicating if database should be updated.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if the database should be updated; otherwise, <c>false</c>.
        /// </value>
        [Category("Script Generation")]
        [DefaultValue(false)]
        [ModelLevel(ModelLevel.UserModel)]
        [DisplayName("Must Update Database")]
        [Description("Determines if database should be updated.")]
        public override bool MustUpdateDatabase
        {
            get
            {
                return base.MustUpdateDatabase;
            }
            set
            {
                base.MustUpdateDatabase = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if instances will be produced.
        /// </summary>
        [Category("Script Generation")]
        [DefaultValue(true)]
        [ModelLevel(ModelLevel.UserModel)]
        [DisplayName("Produce Instances")]
        [Description("Determines if instances will be produced.")]
        public override bool MustProduceInstances
        {
            get { return base.MustProduceInstances; }
            set { base.MustProduceInstances = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating if persistent views will be produced.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if persistent views will be produced; otherwise, <c>false</c>.
        /// </value>
        [Category("Script Generation")]
        [DefaultValue(false)]
        [ModelLevel(ModelLevel.UserModel)]
        [DisplayName("Produce Views")]
        [Description("Determines if persistent views will be produced.")]
        public override bool MustProduceViews
        {
            get { return base.MustProduceViews; }
            set { base.MustProduceViews = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating if security schemas will be produced.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if security schemas will be produced; otherwise, <c>false</c>.
        /// </value>
        [Category("Script Generation")]
        [DefaultValue(false)]
        [ModelLevel(ModelLevel.UserModel)]
        [DisplayName("Produce Schemas")]
        [Description("Determines if security schemas will be produced.")]
        public override bool MustProduceSchemas
        {
            get { return base.MustProduceSchemas; }
            set { base.MustProduceSchemas = value; }
        }

        /// <summary>
        /// Gets or sets the character encoding for scripts. If nothing is specified, the producer will use encoding defined at project level.
        /// </summary>
        /// <value>The encoding.</value>
        [ModelLevel(ModelLevel.UserModel)]
        [Category("Script Generation")]
        [DefaultValue(null)]
        [Editor(typeof(EncodingEditor), typeof(UITypeEditor))]
        [DisplayName("Output Encoding")]
        [Description("Defines the character encoding for scripts. If nothing is specified, the producer will use encoding defined at project level.")]
        [TypeConverter(typeof(EncodingConverter))]
        public override Encoding EditorOutputEncoding
        {
            get
            {
                return base.EditorOutputEncoding;
            }
            set
            {
                base.EditorOutputEncoding = value;
            }
        }

        /// <summary>
        /// Gets or sets the default directory path for template scripts.
        /// </summary>
        /// <value>The directory path.</value>
        [ModelLevel(ModelLevel.UserModel)]
        [Category("Script Generation")]
        [DisplayName("Templates Directory")]
        [Description("Defines the default directory path for template scripts.")]
        public override string TemplatesDirectory
        {
            get
            {
                return base.TemplatesDirectory;
            }
            set
            {
                base.TemplatesDirectory = value;
            }
        }

        /// <summary>
        /// Gets or sets the maximum column size. if defined the actual generated type cannot be bigger.
        /// </summary>
        /// <value>The maximum column size in bytes.</value>
        /// <remarks>
        /// <note type="caution">
        /// If the underlying database engine does not support the defined
        /// maximum column size it will be automatically reset to match
        /// a compatible value (<code lang="cs">500</code> for 
        /// previous versions of SQL Server, e.g. before 2005).
        /// </note>
        /// </remarks>
        [ModelLevel(ModelLevel.UserModel)]
        [Category("Script Generation")]
        [TypeConverter(typeof(MaxColumnSizeConverter))]
        [DefaultValue(null)]
        [DisplayName("Maximum Column Size")]
        [Description("Defines the maximum size in bytes for database columns. If nothing is specified, the value is automatically set. The minimum value is 8000 (corresponding to SQL Server 2000). The special value 'max' can also be used for SQL Server 2005 and higher.")]
        public override string EditorMaxColumnSize
        {
            get { return base.EditorMaxColumnSize; }
            set { base.EditorMaxColumnSize = value; }
        }

        /// <summary>
        /// Gets or sets the producer production options.
        /// </summary>
        [ModelLevel(ModelLevel.UserModel)]
        [Category("Script Generation")]
        [ModelValue(ProductionFlags.None)]
        [Description("Defines options for the production phase.")]
        public override ProductionFlags ProductionFlags
        {
            get { return base.ProductionFlags; }
            set { base.ProductionFlags = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Byte Order Mark (BOM) will be emitted for some character encoding.
        /// </summary>
        [ModelLevel(ModelLevel.UserModel)]
        [Category("Script Generation")]
        [DefaultValue(true)]
        [DisplayName("Output Encoding Emit Identifier")]
        [Description("Determines if the Byte Order Mark (BOM) will be emitted for encodings that support it.")]
        public override bool OutputEncodingEmitIdentifier
        {
            get { return base.OutputEncodingEmitIdentifier; }
            set { base.OutputEncodingEmitIdentifier = value; }
        }

        #region Hidden

        /// <summary>
        /// Gets or sets the connection string defined at the producer level.
        /// </summary>
        /// <value>The connection string.</value>
        [Browsable(false)]
        public override string EditorConnectionString
        {
            get
            {
                return base.EditorConnectionString;
            }
            set
            {
                base.EditorConnectionString = value;
            }
        }

        /// <summary>
        /// The target versions of SQL Server and SQL Azure for which to generate scripts.
        /// </summary>
        /// <value>The target versions.</value>
        [Browsable(false)]
        public override TargetVersion TargetVersion
        {
            get
            {
                // The target set is fixed and has no setter, so scripts are generated for these
                // SQL Server versions and SQL Azure regardless of model settings.
                return TargetVersion.Sql2008 | TargetVersion.Sql2012 | TargetVersion.Sql2014 | TargetVersion.SqlAzure;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if persistent views should be systematically updated.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if persistent views are systematically updated; otherwise, <c>false</c>.
        /// </value>
        [Browsable(false)]
        public override bool MustForceUpdateViews
        {
            get
            {
                return base.MustForceUpdateViews;
            }
            set
            {
                base.MustForceUpdateViews = value;
            }
        }

        /// <summary>
        /// Gets the path to the Sql Server Management Studio executable program.
        /// </summary>
        /// <value>The file path of the IDE.</value>
        [Browsable(false)]
        public override string Smss
        {
            get { return base.Smss; }
        }

        /// <summary>
        /// Gets a value indicating whether a SQL Azure DROP RELATIONS script must be created. For this producer this value is always true.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if the SQL Azure DROP RELATIONS script is created; otherwise, <c>false</c>.
        /// </value>
        [Browsable(false)]
        public override bool MustCreateRelationsDrop
        {
            get
            {
                // Fixed to true, because RunDropRelationsScript on Azure always expects the
                // drop-relations script to exist.
                return true;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if database must be created. Sql Azure does not support database creation.
        /// Otherwise the value is for the user to be respected during production.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if you want to create the database; otherwise, <c>false</c>.
        /// </value>
        [Browsable(false)]
        public override bool MustCreateDatabase
        {
            get
            {
                // InitializeDatabase sets this on every pass: false for Azure, the value configured
                // before Produce otherwise.
                return base.MustCreateDatabase;
            }
            set
            {
                base.MustCreateDatabase = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [must drop unused columns].
        /// </summary>
        /// <value>
        /// <c>true</c> if [must drop unused columns]; otherwise, <c>false</c>.
        /// </value>
        [Browsable(false)]
        public override bool MustDropUnusedColumns
        {
            get { return base.MustDropUnusedColumns; }
            set { base.MustDropUnusedColumns = value; }
        }

        /// <summary>
        /// Gets the database.
        /// </summary>
        /// <value>The database.</value>
        [Browsable(false)]
        private Database Database
        {
            // This is null until InitializeDatabase runs, and it holds the connection of the most
            // recent pass.
            get { return _database; }
        }

        #endregion

        #endregion

        #endregion
    }
}
