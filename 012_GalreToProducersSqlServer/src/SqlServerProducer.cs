/*
 * Turns a project's persistence model into T-SQL script files and can also run them against a SQL
 * Server database. Initialize stores the project, the host producer and the configuration element,
 * and must come before Produce. Produce writes the runtime, schemas, relation-drop, tables,
 * relation-add, views, procedures and instances scripts in a fixed order under
 * FullTargetDirectory, with some of them switched on or off by settings. Only when
 * MustUpdateDatabase is set does it run the written files, in the same order, through a Database
 * object that is opened on first use. Most settings are read from attributes of one configuration
 * XmlElement on every access, while the encoding, target directory, connection string and database
 * are cached in fields that the Element setter clears together. Sub-producers are created on first
 * use through overridable factory methods, and the static helpers work out the owners, data types,
 * sizes and literals that the generated statements share.
 */
namespace GalreTo.Producers.SqlServer
{
    using System;
using System.Linq;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing.Design;
    using System.Globalization;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Xml;
    using GalreTo.Model;
    using GalreTo.Model.Common;
    using GalreTo.Model.Common.Design;
    using GalreTo.Model.Design;
    using GalreTo.Model.Persistence;
    using GalreTo.Producers.SqlServer.Design;
    using GalreTo.Producers.SqlServer.Resources;
    using GalreTo.Runtime;
    using GalreTo.Runtime.Database.Design;
    using GalreTo.Runtime.Database.Management;
    using GalreTo.Runtime.Utilities;
    using Column = GalreTo.Model.Persistence.Column;
    using Constraint = GalreTo.Model.Persistence.Constraint;
    using Database = GalreTo.Runtime.Database.Management.SqlServer.Database;
    using Procedure = GalreTo.Model.Persistence.Procedure;
    using Table = GalreTo.Model.Persistence.Table;
    using View = GalreTo.Model.Persistence.View;

    /// <summary>
    /// Represents the SQL Server database producer: it writes the runtime, schemas, tables,
    /// relations, views, procedures and instances scripts of a project and, when configured, runs
    /// them against the database.
    /// </summary>
    [ProducerAttribute(Constants.SqlServerProducerNamespaceUri, Constants.SqlServerProducerNamespacePrefix)]
    [Category("Persistence Layer Producers")]
    [DefaultProperty("EditorTargetDirectory")]
    [TargetProperty("EditorTargetDirectory")]
    [DisplayName("SQL Server")]
    public class SqlServerProducer : IProducer, IDataErrorInfo, IXmlElementOwner, INodeInfo, IXmlLineInfo, IProjectNode, IConnectionStringsHolder, IConnectionStringContext, IConfigurableProducer
    {
        #region Constants

        /// <summary>
        /// The T-SQL body language name.
        /// </summary>
        public const string TSqlLanguage = "tsql";

        /// <summary>
        /// The default owner (schema) of objects that have none.
        /// </summary>
        public const string DefaultOwner = "dbo";

        /// <summary>
        /// The largest size of a non-max nvarchar column; varchar and varbinary go to 8000.
        /// </summary>
        public const int MaxUnicodeColumnSize = 4000;

        /// <summary>
        /// The largest size of a non-max varchar or varbinary column.
        /// </summary>
        public const int MaxColumnSize = 8000;

        #endregion

        #region Fields

        /// <summary>
        /// Host producer passed to Initialize; it is internal, so other code in this assembly can
        /// read it. It supplies the child configuration element, the default ProductionFlags, the
        /// generated-files list and the node identity reported through INodeInfo.
        /// </summary>
        internal Producer _producer;
        private Project _project;
        private XmlElement _element;
        /// <summary>
        /// _outputEncoding, _fullTargetDirectory, _connectionString and _database are caches filled
        /// on the first read of their properties. The Element setter resets all four so that a new
        /// configuration is read again, and EditorConnectionString resets the last two.
        /// </summary>
        private Encoding _outputEncoding;
        private string _fullTargetDirectory;
        private string _connectionString;
        /// <summary>
        /// DmoDisconnect also clears this field at the end of Produce and in Terminate, so a later
        /// run builds a new Database object from the current settings.
        /// </summary>
        private Database _database;
        /// <summary>
        /// Stays null until IConfigurableProducer.Configure runs; Produce then treats the per-run
        /// flags as None.
        /// </summary>
        private ProductionOptions _productionOptions;
        /// <summary>
        /// Backing delegate of the Production event. OnProduction copies it to a local before
        /// invoking it, so a remove made between the null check and the call can't turn the check
        /// stale.
        /// </summary>
        private Producer.OnProductionEventHandler _production;

        /// <summary>
        /// Sub-producer caches, each created on the first read of its property through the matching
        /// Create method. Only _procedureProducer is also filled eagerly by Initialize, and it is
        /// internal, so other code in the assembly can read the field without going through the
        /// property.
        /// </summary>
        private TableProducer _tableProducer;
        private RelationProducer _relationProducer;
        private RuntimeProducer _runtimeProducer;
        private ViewProducer _viewProducer;
        internal ProcedureProducer _procedureProducer;
        private InstanceProducer _instanceProducer;
        private RowProducer _rowProducer;
        private SchemaProducer _schemaProducer;

        #endregion

        /// <summary>
        /// Occurs when production raises an event.
        /// </summary>
        public event Producer.OnProductionEventHandler Production
        {
            // Synchronized locks on this instance, so adds and removes made from different threads
            // can't lose a handler while the delegates are combined.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { _production += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { _production -= value; }
        }

        #region Static helpers

        /// <summary>
        /// Gets the owner (schema) of a table: its schema, or "dbo".
        /// </summary>
        public static string GetOwner(Table table)
        {
            if (table == null)
                throw new ArgumentNullException("table");

            // An empty schema counts as no schema: a table whose Schema is "" is written under
            // "dbo", the same as one whose Schema is null.
            return string.IsNullOrEmpty(table.Schema) ? DefaultOwner : table.Schema;
        }

        /// <summary>
        /// Gets the owner of a procedure: its package's schema, else its table's owner, else "dbo".
        /// </summary>
        public static string GetOwner(Procedure procedure)
        {
            if (procedure == null)
                throw new ArgumentNullException("procedure");

            // Lookup order: a package with a non-empty schema wins, so a procedure in a package
            // with schema "sales" that works on a table in schema "hr" is written under "sales".
            // Without that, the procedure follows its table's owner, and with no table it falls
            // back to "dbo".
            if (procedure.Package != null && !string.IsNullOrEmpty(procedure.Package.Schema))
                return procedure.Package.Schema;
            if (procedure.Table != null)
                return GetOwner(procedure.Table);
            return DefaultOwner;
        }

        /// <summary>
        /// Gets the owner of a constraint: the owner of its table.
        /// </summary>
        public static string GetOwner(Constraint constraint)
        {
            if (constraint == null)
                throw new ArgumentNullException("constraint");

            // A constraint that has no table falls back to "dbo" rather than throwing through
            // GetOwner(Table).
            return constraint.Table != null ? GetOwner(constraint.Table) : DefaultOwner;
        }

        /// <summary>
        /// Gets the owner of a view: the owner of its entity's table.
        /// </summary>
        public static string GetOwner(View view)
        {
            if (view == null)
                throw new ArgumentNullException("view");

            // Both the entity and its table must exist; a view whose entity has no table is owned
            // by "dbo".
            if (view.Entity != null && view.Entity.Table != null)
                return GetOwner(view.Entity.Table);
            return DefaultOwner;
        }

        /// <summary>
        /// Gets the user that owns a schema: its "owner" attribute, or "dbo".
        /// </summary>
        public static string GetOwner(GalreTo.Model.Schema schema)
        {
            if (schema == null)
                throw new ArgumentNullException("schema");

            // The attribute goes through Nullify before the fallback, so a schema with no "owner"
            // attribute, or one that Nullify reduces to null, is owned by "dbo".
            return ConvertUtilities.Nullify(Utilities.GetXmlAttribute<string>(schema.Element, "owner", null), true) ?? DefaultOwner;
        }

        /// <summary>
        /// Gets "[owner]." for a table.
        /// </summary>
        public static string GetOwnerPrefix(Table table)
        {
            // The owner is wrapped in square brackets and followed by a dot: a table in schema
            // "sales" gives "[sales].", ready to stand before an object name.
            return "[" + GetOwner(table) + "].";
        }

        /// <summary>
        /// Writes "[owner]." for a table.
        /// </summary>
        public static void WriteOwnerPrefix(TextWriter writer, Table table)
        {
            // Only the writer is checked here; a null table throws from GetOwner(Table) instead.
            if (writer == null)
                throw new ArgumentNullException("writer");

            writer.Write(GetOwnerPrefix(table));
        }

        /// <summary>
        /// Returns the model name as it is, with no owner and no brackets added.
        /// </summary>
        public static string GetName(Procedure procedure)
        {
            if (procedure == null)
                throw new ArgumentNullException("procedure");

            return procedure.Name;
        }

        /// <summary>
        /// Same pass-through for schemas: the model name with nothing added.
        /// </summary>
        public static string GetSchemaName(GalreTo.Model.Schema schema)
        {
            if (schema == null)
                throw new ArgumentNullException("schema");

            return schema.Name;
        }

        /// <summary>
        /// Constraints are named by their FullName, not by Name.
        /// </summary>
        public static string GetConstraintName(Constraint constraint)
        {
            if (constraint == null)
                throw new ArgumentNullException("constraint");

            return constraint.FullName;
        }

        /// <summary>
        /// Gets the index hint of a table (for example "CLUSTERED"), or null.
        /// </summary>
        public static string GetHint(Table table)
        {
            if (table == null)
                throw new ArgumentNullException("table");

            // Reads "hint" from the table's own XML through the Utilities overload that takes the
            // table, and passes it through Nullify, so callers need to test only for null.
            return ConvertUtilities.Nullify(Utilities.GetXmlAttribute<string>(table, "hint", null), true);
        }

        /// <summary>
        /// Gets the index hint of a constraint, or null.
        /// </summary>
        public static string GetHint(Constraint constraint)
        {
            if (constraint == null)
                throw new ArgumentNullException("constraint");

            // For constraints the attribute is looked up across constraint.Elements, the set of
            // XML elements the constraint owns, rather than on a single element.
            return ConvertUtilities.Nullify(Utilities.GetXmlAttribute<string>(constraint.Elements, "hint", null), true);
        }

        /// <summary>
        /// Gets the formula of a computed column (its property's "computedText"), or null.
        /// </summary>
        public static string GetComputedText(Column column)
        {
            if (column == null)
                throw new ArgumentNullException("column");

            // A column with no Property has no XML to read, so it is treated as not computed.
            if (column.Property == null)
                return null;
            return ConvertUtilities.Nullify(Utilities.GetXmlAttribute<string>(column.Property.Element, "computedText", null), true);
        }

        /// <summary>
        /// Gets the data type a property declares for SQL Server ("dataType"), or null.
        /// </summary>
        public static string GetSpecifiedSqlDataType(Property property)
        {
            // Unlike most helpers here, a null property is not an error: it means no declared
            // type, so GetSqlDataType(Column) can pass column.Property straight in and fall
            // through to the DbType mapping.
            if (property == null)
                return null;

            return ConvertUtilities.Nullify(Utilities.GetXmlAttribute<string>(property.Element, "dataType", null), true);
        }

        /// <summary>
        /// Tells if a type holds large objects: text, ntext, image, xml, or a (max) type.
        /// </summary>
        public static bool IsBlob(string dataType, string size)
        {
            // A null type is never a blob, and neither is an unknown one.
            if (dataType == null)
                return false;

            // The name is lowercased before matching, so "NText" counts. It must come without its
            // "(...)" part: "nvarchar(max)" matches no case and gives false.
            switch (dataType.ToLowerInvariant())
            {
                case "text":
                case "ntext":
                case "image":
                case "xml":
                    return true;
                case "varchar":
                case "nvarchar":
                case "varbinary":
                    // The variable types count only when the size is "max" in any case:
                    // ("nvarchar", "MAX") gives true, while ("nvarchar", "4000") and ("nvarchar",
                    // null) give false.
                    return string.Compare(size, "max", StringComparison.OrdinalIgnoreCase) == 0;
            }
            return false;
        }

        /// <summary>
        /// Tells if a type takes a "(size)".
        /// </summary>
        public static bool HasWidth(string dataType)
        {
            // Unlike IsBlob, a null type throws here. The input must be a bare name: "varchar(50)"
            // matches no case and returns false.
            if (dataType == null)
                throw new ArgumentNullException("dataType");

            switch (dataType.ToLowerInvariant())
            {
                case "binary":
                case "char":
                case "nchar":
                case "varchar":
                case "nvarchar":
                case "varbinary":
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Tells if a type takes a "(precision,scale)": decimal and numeric.
        /// </summary>
        public static bool HasNumericPrecisionAndScale(string dataType)
        {
            if (dataType == null)
                return false;

            // The "(p,s)" part is stripped first, so "Decimal(18, 2)" becomes "decimal" and
            // returns true; a null type gives false before this point.
            string type = GetDataTypeWithoutPrecisionAndScale(dataType).ToLowerInvariant();
            return type == "decimal" || type == "numeric";
        }

        /// <summary>
        /// Gets a type declaration without its "(...)" part, for example "decimal(18,2)" gives "decimal".
        /// </summary>
        public static string GetDataTypeWithoutPrecisionAndScale(string dataType)
        {
            if (dataType == null)
                return null;

            // Only the first '(' matters: "varchar(max)" gives "varchar", and a name with no
            // parenthesis is only trimmed, so " int " gives "int".
            int pos = dataType.IndexOf('(');
            return (pos < 0 ? dataType : dataType.Substring(0, pos)).Trim();
        }

        /// <summary>
        /// Tells if two type declarations are the same type (case and blanks ignored).
        /// </summary>
        public static bool IsSameType(string dataType1, string dataType2)
        {
            // Two nulls count as the same type; a null and a non-null never do.
            if (dataType1 == null || dataType2 == null)
                return dataType1 == dataType2;

            // Only spaces are removed before an ordinal, case-insensitive compare: "decimal(18,
            // 2)" equals "DECIMAL(18,2)", but "decimal(18,2)" and "decimal(18,3)" differ, and tabs
            // are not removed.
            return string.Compare(dataType1.Replace(" ", string.Empty), dataType2.Replace(" ", string.Empty), StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Gets the default literal used to fill a new non-null column of the given type.
        /// </summary>
        public static string GetSqlDefaultValue(string dataType)
        {
            if (dataType == null)
                throw new ArgumentNullException("dataType");

            string type = dataType;
            // The size part is dropped before matching, so "nvarchar(50)" is handled as "nvarchar"
            // and yields N''.
            int paren = type.IndexOf('(');
            if (paren >= 0)
                type = type.Substring(0, paren);

            switch (type.Trim().ToLowerInvariant())
            {
                case "char":
                case "varchar":
                case "text":
                    // Non-Unicode text types get a plain empty literal, Unicode types and xml get
                    // N'', and binary types get the empty binary literal 0x.
                    return "''";
                case "nchar":
                case "nvarchar":
                case "ntext":
                case "xml":
                    return "N''";
                case "binary":
                case "varbinary":
                case "image":
                    return "0x";
                case "uniqueidentifier":
                    return "'00000000-0000-0000-0000-000000000000'";
                case "date":
                case "datetime":
                case "datetime2":
                case "smalldatetime":
                case "datetimeoffset":
                    // Date and time types are filled with getdate(), the time the statement runs,
                    // rather than a fixed date; time alone gets midnight.
                    return "getdate()";
                case "time":
                    return "'00:00:00'";
                default:
                    // Every other name, including bit, int, decimal, money and float, gets 0.
                    return "0";
            }
        }

        /// <summary>
        /// Doubles single quotes so the text can stand in a T-SQL string literal.
        /// </summary>
        public static string Escape(string text)
        {
            if (text == null)
                return null;
            // Null passes through as null. Only single quotes are doubled, so "O'Neil" becomes
            // "O''Neil"; the surrounding quotes are added by the caller.
            return text.Replace("'", "''");
        }

        /// <summary>
        /// The same rule for one character: a single quote gives the two-character string "''", and
        /// any other character gives itself.
        /// </summary>
        public static string Escape(char c)
        {
            return c == '\'' ? "''" : c.ToString();
        }

        /// <summary>
        /// Tells why an existing column can't be altered from one type to another, or null when it
        /// can. Text and image columns can't be altered to other types unless forced.
        /// </summary>
        public static string CanBeAltered(TargetVersion targetVersion, string existingDataType, string newDataType, bool forceColumnAlter)
        {
            // Forcing the change, or not knowing either type, means there is no objection.
            if (forceColumnAlter || existingDataType == null || newDataType == null)
                return null;

            string existing = existingDataType.ToLowerInvariant();
            string target = newDataType.ToLowerInvariant();
            // Only the new type loses its "(...)" part; the existing type is compared whole, so it
            // is expected as a bare name such as "ntext".
            int paren = target.IndexOf('(');
            if (paren >= 0)
                target = target.Substring(0, paren);

            // timestamp and rowversion columns are refused whatever the new type is, even the same
            // one, unless forceColumnAlter is set.
            if (existing == "timestamp" || existing == "rowversion")
                return "Cannot alter existing column of type '" + existingDataType + "' (the attribute 'forceColumnAlter' is set to false).";

            // text, ntext and image may keep their own type but are refused any other one, except
            // a varchar, nvarchar or varbinary target. Example: existing "ntext" and new
            // "nvarchar(max)" gives null on a target without the Sql2000 flag, but gives the error
            // message when that flag is set.
            if ((existing == "text" || existing == "ntext" || existing == "image") && existing != target)
            {
                // SQL Server 2005 and later convert text/ntext/image to the (max) types.
                bool toMax = (target == "varchar" || target == "nvarchar" || target == "varbinary") && (targetVersion & TargetVersion.Sql2000) != TargetVersion.Sql2000;
                if (!toMax)
                    return "Cannot alter existing column of type '" + existingDataType + "' to '" + newDataType + "' (the attribute 'forceColumnAlter' is set to false).";
            }
            return null;
        }

        /// <summary>
        /// Gets the connection string of a producer element: its "connectionString" attribute
        /// (default "{2}") formatted with {0} the escaped project namespace, {1} the store name,
        /// {2} the store's (or project's) default connection string, {3} the project's.
        /// </summary>
        public static string GetConnectionString(Project project, Store store, string storeName, XmlElement element)
        {
            // A missing attribute defaults to "{2}", the store or project default. An attribute
            // that Nullify reduces to null makes the method return null without formatting
            // anything.
            string connectionString = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(element, "connectionString", "{2}"), true);
            if (connectionString == null)
                return null;

            // The store's own default wins over the project's only when it is non-empty; with no
            // store, {2} and {3} are the same string.
            string projectDefault = project != null ? project.DefaultConnectionString : null;
            string storeDefault = projectDefault;
            if (store != null && !string.IsNullOrEmpty(store.DefaultConnectionString))
                storeDefault = store.DefaultConnectionString;

            // Example: "Server=.;Database={0}_{1}" with store "Main" puts the escaped default
            // namespace before "_Main". This is a composite format string formatted with the
            // current culture, so braces meant literally must be doubled or string.Format throws.
            return string.Format(CultureInfo.CurrentCulture, connectionString, project != null ? GalreToConfiguration.EscapeDatabaseName(project.DefaultNamespace) : null, storeName, storeDefault, projectDefault);
        }

        #endregion

        #region IProducer

        /// <summary>
        /// Must run before Produce: Project, Producer and the configuration element all come from
        /// here, and Produce, the path helpers and the filters read them.
        /// </summary>
        public virtual void Initialize(Project project, Producer producer)
        {
            if (project == null)
                throw new ArgumentNullException("project");
            if (producer == null)
                throw new ArgumentNullException("producer");

            _project = project;
            _producer = producer;
            // The field is assigned directly, not through the Element setter, so the caches are
            // not cleared here. If the host returns no child element, Element builds an empty
            // <configuration /> on its first read.
            _element = producer.GetChildConfigurationElement();
            // created now: the pivot script producer reads _procedureProducer directly
            _procedureProducer = CreateProcedureProducer();
        }

        /// <summary>
        /// Writes the scripts and, when <see cref="MustUpdateDatabase"/> is set, runs them.
        /// </summary>
        public virtual void Produce()
        {
            // The settings this run uses are reported as parameter events before any work starts.
            // Reading OutputEncoding here also fills its cache.
            RaiseParameterValue("TargetVersion", TargetVersion);
            RaiseParameterValue("FullTargetDirectory", FullTargetDirectory);
            RaiseParameterValue("MustUpdateDatabase", MustUpdateDatabase);
            RaiseParameterValue("MustCreateDatabase", MustCreateDatabase);
            RaiseParameterValue("MustCreateDiffs", MustCreateDiffs);
            RaiseParameterValue("MustProduceSchemas", MustProduceSchemas);
            RaiseParameterValue("MustProduceViews", MustProduceViews);
            RaiseParameterValue("MustProduceInstances", MustProduceInstances);
            RaiseParameterValue("OutputEncoding", OutputEncoding.HeaderName);

            // Database is non-null only with updateDatabase on and a resolvable connection string,
            // so a database is created only by producers that will also run scripts; an existing
            // database is left as it is.
            if (MustCreateDatabase && Database != null && !Database.Exists)
                Database.Create();

            // One blobs document is shared: ProduceInstances fills it while writing the instances
            // script, and RunInstancesScript later reads it to save large values, so both must get
            // this same instance.
            XmlDocument blobs = new XmlDocument();
            // The order of the files matters: schemas come before tables, old relations are
            // dropped before tables change, relations are added after the tables exist, and views
            // and procedures follow the tables they read. Each call writes and closes its file
            // before the next one starts.
            WriteScript("_runtime.sql", delegate(IndentedTextWriter writer) { RuntimeProducer.ProduceSupport(writer); });
            if (MustProduceSchemas)
                WriteScript("_schemas.sql", ProduceSchemas);
            // With createRelationsDrop set to false, no _relations_drop.sql is written, and the
            // update phase does not run one either.
            if (MustCreateRelationsDrop)
                WriteScript("_relations_drop.sql", delegate(IndentedTextWriter writer) { ProduceRelations(writer, false); });
            WriteScript("_tables.sql", ProduceTables);
            WriteScript("_relations_add.sql", delegate(IndentedTextWriter writer) { ProduceRelations(writer, true); });
            if (MustProduceViews)
                WriteScript("_views.sql", ProduceViews);
            WriteScript("_procedures.sql", ProduceProcedures);
            // Per-run production options can veto the instances on top of the configuration.
            ProductionOptionsFlags options = _productionOptions != null ? _productionOptions.Flags : ProductionOptionsFlags.None;
            // Example: produceInstances true, but options carrying DontProduceInstances, gives
            // false; the instances script is then neither written nor run.
            bool produceInstances = MustProduceInstances && (options & ProductionOptionsFlags.DontProduceInstances) != ProductionOptionsFlags.DontProduceInstances;
            if (produceInstances)
                WriteScript("_instances.sql", delegate(IndentedTextWriter writer) { ProduceInstances(writer, blobs); });

            // The update phase runs the written files in the same order, under the same
            // conditions, and each Run method skips a file that is not on disk.
            if (MustUpdateDatabase)
            {
                RunRuntimeScript();
                if (MustProduceSchemas)
                    RunSchemasScript();
                if (MustCreateRelationsDrop)
                    RunDropRelationsScript();
                RunTablesScript();
                RunAddRelationsScript();
                if (MustProduceViews)
                    RunViewsScript();
                RunProceduresScript();
                // Saving instances needs the instances script, the saveInstances setting and no
                // DontSaveInstances flag. DontSaveBlobInstances passes null, which lets
                // RunInstancesScript run the script but skip the blob step.
                if (produceInstances && MustSaveInstances && (options & ProductionOptionsFlags.DontSaveInstances) != ProductionOptionsFlags.DontSaveInstances)
                    RunInstancesScript((options & ProductionOptionsFlags.DontSaveBlobInstances) == ProductionOptionsFlags.DontSaveBlobInstances ? null : blobs);
            }
            // Drops the cached Database when a run finishes, whether or not scripts were run, so a
            // later Produce connects again with the current settings.
            DmoDisconnect();
        }

        public virtual void Terminate()
        {
            // Only the cached database object is dropped; the sub-producers and the configuration
            // stay in place.
            DmoDisconnect();
        }

        #endregion

        #region Scripts

        /// <summary>
        /// Callback that writes the content of one script into a writer that is already open;
        /// WriteScript opens and closes the file.
        /// </summary>
        private delegate void ScriptWriter(IndentedTextWriter writer);

        private void WriteScript(string suffix, ScriptWriter write)
        {
            // Each script is named by the project's default namespace plus the suffix, so
            // namespace "Acme" gives "Acme_tables.sql" in FullTargetDirectory; RunScriptFile
            // builds the same name to find it.
            string path = GetPath(Project.DefaultNamespace + suffix);
            string directory = Path.GetDirectoryName(path);
            // The directory is created when missing, with a directory-create event raised before
            // it is created.
            if (!Directory.Exists(directory))
            {
                OnProduction(this, ProductionEventArgs.CreateDirectoryCreateEvent(directory));
                Directory.CreateDirectory(directory);
            }

            // The file is overwritten (append is false) in OutputEncoding, and both writers are
            // disposed before the file-write event, so the event reports a complete, closed file.
            using (StreamWriter sw = new StreamWriter(path, false, OutputEncoding))
            using (IndentedTextWriter writer = new IndentedTextWriter(sw))
            {
                write(writer);
            }
            OnProduction(this, ProductionEventArgs.CreateFileWriteEvent(path, suffix));
            // The path is added to the host's generated-files list only after a successful write,
            // since an exception from the callback skips both of these lines.
            Producer.AddToGeneratedFiles(path);
        }

        protected virtual void ProduceSchemas(IndentedTextWriter writer)
        {
            foreach (Store store in Project.Stores)
            {
                // With StoreName set, schemas of other stores are skipped through an ordinal,
                // case-insensitive name compare; with no StoreName, every store's schemas are
                // written.
                if (StoreName != null && string.Compare(store.Name, StoreName, StringComparison.OrdinalIgnoreCase) != 0)
                    continue;

                foreach (GalreTo.Model.Schema schema in store.Schemas)
                {
                    // A schema is written unless its "produce" attribute is false; a missing
                    // attribute counts as true.
                    if (Utilities.GetXmlAttribute(schema.Element, "produce", true))
                        SchemaProducer.ProduceCreate(writer, schema);
                }
            }
        }

        protected virtual void ProduceTables(IndentedTextWriter writer)
        {
            // Diff mode needs createDiffs and an existing database to compare against. A producer
            // with no Database writes full create scripts instead. When Produce has just created
            // the database it exists at this point, so the diffs are made against an empty
            // database.
            bool diffs = MustCreateDiffs && Database != null && Database.Exists;
            foreach (Table table in Project.Database.Tables)
            {
                if (!MustProduce(table))
                    continue;

                if (diffs)
                    TableProducer.ProduceDiffs(writer, table);
                else
                    TableProducer.ProduceCreate(writer, table);
                // Seed rows are written right after each table's own create or diff statements,
                // within the same file.
                RowProducer.ProduceRows(writer, table);
            }
        }

        /// <summary>
        /// One method serves both relation files: add picks between the add and the drop script for
        /// each table that is produced.
        /// </summary>
        protected virtual void ProduceRelations(IndentedTextWriter writer, bool add)
        {
            foreach (Table table in Project.Database.Tables)
            {
                if (!MustProduce(table))
                    continue;

                if (add)
                    RelationProducer.ProduceRelationsAdd(writer, table);
                else
                    RelationProducer.ProduceRelationsDrop(writer, table);
            }
        }

        protected virtual void ProduceViews(IndentedTextWriter writer)
        {
            foreach (View view in Project.Database.Views)
            {
                if (!MustProduce(view))
                    continue;

                // A view without a T-SQL body is skipped entirely, so not even a drop is written
                // for it.
                ProcedureStatement body = view.GetBodyStatement(TSqlLanguage);
                if (body == null)
                    continue;

                // The drop comes before the create, so running the script again replaces an
                // existing view.
                ViewProducer.ProduceDrop(writer, view);
                ViewProducer.ProduceCreate(writer, view, body);
            }
        }

        protected virtual void ProduceProcedures(IndentedTextWriter writer)
        {
            foreach (Procedure procedure in Project.Database.Procedures)
            {
                if (!MustProduce(procedure))
                    continue;

                // Each procedure is dropped and then created, so running the script again replaces
                // it.
                ProcedureProducer.ProduceDrop(writer, procedure, true);
                ProcedureProducer.ProduceCreate(writer, procedure, true);
            }
        }

        protected virtual void ProduceInstances(IndentedTextWriter writer, XmlDocument blobs)
        {
            // ProduceInit runs once, before any instance, and gets the same blobs document the
            // instances will fill.
            InstanceProducer.ProduceInit(writer, blobs);
            // Instances are gathered from every entity of the project and filtered by their
            // entity, so the entity's produce attribute and the target store decide which
            // instances are written.
            foreach (Instance instance in Project.Entities.SelectMany(e => e.Instances))
            {
                if (instance.Entity != null && MustProduce(instance.Entity))
                    InstanceProducer.ProduceInstance(writer, blobs, instance);
            }
            // The blobs file is saved whenever saveBlobInstances is on, even if the database is
            // not updated. Its default follows saveInstances, which in turn follows
            // updateDatabase.
            if (MustSaveBlobInstances)
                blobs.Save(GetBlobsPath());
        }

        private void RunScriptFile(string suffix, string type)
        {
            // Builds the same path WriteScript used. A missing file, such as one whose step was
            // turned off, is skipped without an event.
            string path = GetPath(Project.DefaultNamespace + suffix);
            if (!File.Exists(path))
                return;

            OnProduction(this, ProductionEventArgs.CreateFileExecuteEvent(path, type));
            // Statements are run through Database.RunScript with ExcludeTransactions and with
            // OutputEncoding, the encoding the file was written in.
            Database.RunScript(path, StatementReaderOptions.ExcludeTransactions, OutputEncoding);
        }

        protected virtual void RunRuntimeScript()
        {
            // Each Run method maps one file suffix to the event type name reported when it runs;
            // overriding one changes how that step is carried out.
            RunScriptFile("_runtime.sql", "RuntimeScript");
        }

        protected virtual void RunSchemasScript()
        {
            RunScriptFile("_schemas.sql", "SchemasScript");
        }

        protected virtual void RunDropRelationsScript()
        {
            RunScriptFile("_relations_drop.sql", "RelationsDropScript");
        }

        protected virtual void RunTablesScript()
        {
            RunScriptFile("_tables.sql", "TablesScript");
        }

        protected virtual void RunAddRelationsScript()
        {
            RunScriptFile("_relations_add.sql", "RelationsAddScript");
        }

        protected virtual void RunViewsScript()
        {
            RunScriptFile("_views.sql", "ViewsScript");
        }

        protected virtual void RunProceduresScript()
        {
            RunScriptFile("_procedures.sql", "ProceduresScript");
        }

        /// <summary>
        /// Runs the instances script, then saves the blob instances it listed.
        /// </summary>
        protected virtual void RunInstancesScript(XmlDocument blobs)
        {
            RunScriptFile("_instances.sql", "InstancesScript");
            // The blob step runs after the instances script, and only with saveBlobInstances on
            // and a non-null document that has a root element.
            if (MustSaveBlobInstances && blobs != null && blobs.DocumentElement != null)
            {
                // A runtime context is taken for the configured store, or for the project's
                // default store when Store is null, and its persistence connection string is set
                // to this producer's before the blobs are written through it.
                GalreToContext context = GalreToContext.Get(Store != null ? Store.Name : Project.DefaultStore.Name);
                context.Persistence.ConnectionString = ConnectionString;
                InstanceProducer.RunBinaryLargeObjectScript(Project, blobs, context);
            }
        }

        /// <summary>
        /// Drops the database connection object; the next use reconnects.
        /// </summary>
        protected void DmoDisconnect()
        {
            // Nothing is closed here; the field is cleared, and the Database getter builds a new
            // object on its next read.
            _database = null;
        }

        public string GetPath(string fileName)
        {
            if (fileName == null)
                throw new ArgumentNullException("fileName");
            // Combines with FullTargetDirectory by Path.Combine's rules, so a rooted fileName
            // replaces the directory entirely.
            return Path.Combine(FullTargetDirectory, fileName);
        }

        /// <summary>
        /// Gets the path of the blobs document of the instances script.
        /// </summary>
        public virtual string GetBlobsPath()
        {
            // The blobs document sits next to the scripts: namespace "Acme" gives
            // "Acme_blobs.xml".
            return GetPath(Project.DefaultNamespace + "_blobs.xml");
        }

        #endregion

        #region Sub producers

        /// <summary>
        /// Factory methods a subclass can override to supply its own sub-producer; each one is
        /// handed this producer.
        /// </summary>
        protected virtual TableProducer CreateTableProducer() { return new TableProducer(this); }
        protected virtual RelationProducer CreateRelationProducer() { return new RelationProducer(this); }
        protected virtual RuntimeProducer CreateRuntimeProducer() { return new RuntimeProducer(this); }
        protected virtual ViewProducer CreateViewProducer() { return new ViewProducer(this); }
        protected virtual ProcedureProducer CreateProcedureProducer() { return new ProcedureProducer(this); }
        protected virtual InstanceProducer CreateInstanceProducer() { return new InstanceProducer(this); }
        protected virtual RowProducer CreateRowProducer() { return new RowProducer(this); }
        protected virtual SchemaProducer CreateSchemaProducer() { return new SchemaProducer(this); }

        /// <summary>
        /// Each property creates its sub-producer on the first read and returns that same instance
        /// afterwards.
        /// </summary>
        public TableProducer TableProducer { get { return _tableProducer ?? (_tableProducer = CreateTableProducer()); } }
        public RelationProducer RelationProducer { get { return _relationProducer ?? (_relationProducer = CreateRelationProducer()); } }
        public RuntimeProducer RuntimeProducer { get { return _runtimeProducer ?? (_runtimeProducer = CreateRuntimeProducer()); } }
        public ViewProducer ViewProducer { get { return _viewProducer ?? (_viewProducer = CreateViewProducer()); } }
        /// <summary>
        /// Initialize already fills _procedureProducer, so this lazy path runs only when the
        /// property is read before Initialize.
        /// </summary>
        public ProcedureProducer ProcedureProducer { get { return _procedureProducer ?? (_procedureProducer = CreateProcedureProducer()); } }
        public InstanceProducer InstanceProducer { get { return _instanceProducer ?? (_instanceProducer = CreateInstanceProducer()); } }
        public RowProducer RowProducer { get { return _rowProducer ?? (_rowProducer = CreateRowProducer()); } }
        public SchemaProducer SchemaProducer { get { return _schemaProducer ?? (_schemaProducer = CreateSchemaProducer()); } }

        #endregion

        #region Events

        /// <summary>
        /// Every event raised in this class goes through this overridable hook, including parameter
        /// values, so a subclass can filter or log all of them in one place.
        /// </summary>
        protected internal virtual void OnProduction(object sender, ProductionEventArgs e)
        {
            var handler = _production;
            if (handler != null)
                handler(sender, e);
        }

        /// <summary>
        /// Wraps a name and a value as a parameter-value event; the value may be null, only the
        /// name is required.
        /// </summary>
        protected internal void RaiseParameterValue(string name, object value)
        {
            if (name == null)
                throw new ArgumentNullException("name");
            OnProduction(this, ProductionEventArgs.CreateParameterValue(name, value));
        }

        /// <summary>
        /// Runs the template an element declares (its "templatePath" attribute, the template type
        /// inserted before the extension: "Order.Create.sql") in place of the generated script,
        /// and tells if one ran.
        /// </summary>
        public virtual bool RunTemplate(TextWriter writer, IXmlElementOwner owner, TemplateType type)
        {
            // The writer is checked even when templates are turned off, so a null writer always
            // throws.
            if (writer == null)
                throw new ArgumentNullException("writer");

            // Returning false tells the caller to write its generated script; this happens when
            // useCustomTemplates is false or there is no owner.
            if (!UseCustomTemplates || owner == null)
                return false;

            string templatePath = null;
            // Takes the first of the owner's elements that carries a templatePath Nullify keeps;
            // later elements are not looked at.
            foreach (XmlElement element in owner.Elements)
            {
                templatePath = ConvertUtilities.Nullify(Utilities.GetXmlAttribute<string>(element, "templatePath", null), true);
                if (templatePath != null)
                    break;
            }
            if (templatePath == null)
                return false;

            // The path is a format string: {0} is the default namespace and {1} is "_" plus the
            // owner's runtime type name. Example: "{0}{1}" with namespace "Acme" and a Table owner
            // gives "Acme_Table".
            templatePath = string.Format(CultureInfo.CurrentCulture, templatePath, Project.DefaultNamespace, "_" + owner.GetType().Name);
            // A relative path is taken from TemplatesDirectory, or from FullTargetDirectory when
            // none is set; a path without an extension gets ".sql".
            if (!Path.IsPathRooted(templatePath))
                templatePath = Path.Combine(TemplatesDirectory ?? FullTargetDirectory, templatePath);
            if (string.IsNullOrEmpty(Path.GetExtension(templatePath)))
                templatePath += ".sql";
            // The template type goes between the name and the extension: "C:\t\Order.sql" with
            // type Create becomes "C:\t\Order.Create.sql". A missing file means there is no
            // template, not an error.
            templatePath = Path.Combine(Path.GetDirectoryName(templatePath), Path.GetFileNameWithoutExtension(templatePath) + "." + type + Path.GetExtension(templatePath));
            if (!File.Exists(templatePath))
                return false;

            // The parameter names declared here match the variable keys passed to Run below
            // (Project, Producer and the owner's type name); references are added for Entity and
            // for this producer's runtime type.
            GalreTo.Model.Common.Templating.Template template = new GalreTo.Model.Common.Templating.Template();
            template.AddParameterDirective("Project", typeof(Project).FullName);
            template.AddParameterDirective("Producer", GetType().FullName);
            template.AddParameterDirective(owner.GetType().Name, owner.GetType().FullName);
            template.AddReferenceDirective(typeof(Entity));
            template.AddReferenceDirective(GetType());
            // The template is loaded in OutputEncoding, the same encoding the scripts are written
            // in, and built before it runs.
            template.Load(templatePath, GalreTo.Model.Common.Templating.TemplateOptions.None, OutputEncoding);
            template.Build();

            Dictionary<string, object> variables = new Dictionary<string, object>();
            variables.Add("Project", Project);
            variables.Add("Producer", this);
            variables.Add(owner.GetType().Name, owner);
            template.Run(writer, variables);
            // A line break follows the template output so the next statement starts on a new line;
            // returning true tells the caller the template took the place of its script.
            writer.WriteLine();
            return true;
        }

        #endregion

        #region Filters

        public virtual bool MustProduce(Instance instance)
        {
            // An instance without an entity is never produced; otherwise its entity decides.
            if (instance == null || instance.Entity == null)
                return false;
            return MustProduce(instance.Entity);
        }

        /// <summary>
        /// The table, view and instance checks defer to this one whenever they reach an entity, so
        /// an entity's produce attribute and store decide for everything built on it.
        /// </summary>
        public virtual bool MustProduce(Entity entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            // The "produce" attribute defaults to true, so only an explicit false excludes the
            // entity.
            if (!Utilities.GetXmlAttribute(entity.Element, "produce", true))
                return false;

            if (string.IsNullOrEmpty(StoreName))
                return true;
            // With StoreName set, only entities of that store pass, through an ordinal,
            // case-insensitive compare; entity.Store must then be non-null.
            return string.Compare(StoreName, entity.Store.Name, StringComparison.OrdinalIgnoreCase) == 0;
        }

        public virtual bool MustProduce(Table table)
        {
            if (table == null)
                return false;
            // A table without an entity skips the entity check and depends only on its own produce
            // attribute.
            if (table.Entity != null && !MustProduce(table.Entity))
                return false;
            return Utilities.GetXmlAttribute(table, "produce", true);
        }

        public virtual bool MustProduce(Constraint constraint)
        {
            if (constraint == null)
                return false;
            // A constraint needs its own table, and the table it references if any, to be
            // produced, so no relation points at a table the scripts leave out. A constraint with
            // no table returns false through the null case of MustProduce(Table).
            if (!MustProduce(constraint.Table))
                return false;
            if (constraint.ReferencedTable != null && !MustProduce(constraint.ReferencedTable))
                return false;
            return Utilities.GetXmlAttribute(constraint, "produce", true);
        }

        public virtual bool MustProduce(View view)
        {
            if (view == null || view.Entity == null)
                return false;
            // A view with no entity is never produced. Its produce attribute is read from the
            // ModelView element rather than from the view itself.
            return MustProduce(view.Entity) && Utilities.GetXmlAttribute(view.ModelView.Element, "produce", true);
        }

        public virtual bool MustProduce(Procedure procedure)
        {
            if (procedure == null)
                return false;
            // A procedure bound to a table is dropped along with that table; one with no table is
            // judged only by its own attribute.
            if (procedure.Table != null && !MustProduce(procedure.Table))
                return false;
            return Utilities.GetXmlAttribute(procedure, "produce", true);
        }

        #endregion

        #region Types

        /// <summary>
        /// Gets the SQL Server type of a typed object.
        /// </summary>
        public virtual string GetSqlDataType(ITypedObject typedObject, DbType dbType, int size, bool isArray)
        {
            // sql2008 is true when any 2008-or-later flag is set; it enables date, time, datetime2
            // and datetimeoffset, which otherwise fall back to datetime.
            bool sql2008 = (TargetVersion & (TargetVersion.Sql2008 | TargetVersion.Sql2012 | TargetVersion.Sql2014 | TargetVersion.SqlAzure)) != 0;
            // A char CLR type maps to nchar whatever its DbType is.
            if (typedObject != null && typedObject.ClrFullTypeName == typeof(char).FullName)
                return "nchar";

            switch (dbType)
            {
                case DbType.AnsiString:
                    // Oversized values become text, ntext or image only with the Sql2000 flag; on
                    // later targets they stay varchar, nvarchar or varbinary, and GetSqlSize
                    // writes the max size. Example: AnsiString of size 10000 gives "text" with the
                    // Sql2000 flag and "varchar" without it.
                    return size > MaxColumnSize && (TargetVersion & TargetVersion.Sql2000) == TargetVersion.Sql2000 ? "text" : "varchar";
                case DbType.AnsiStringFixedLength:
                    return "char";
                case DbType.String:
                    return size > MaxUnicodeColumnSize && (TargetVersion & TargetVersion.Sql2000) == TargetVersion.Sql2000 ? "ntext" : "nvarchar";
                case DbType.StringFixedLength:
                    return "nchar";
                case DbType.Binary:
                    return size > MaxColumnSize && (TargetVersion & TargetVersion.Sql2000) == TargetVersion.Sql2000 ? "image" : "varbinary";
                case DbType.Boolean:
                    return "bit";
                case DbType.Byte:
                    return "tinyint";
                // Types whose range the same-size SQL type can't hold move up one step: SByte to
                // smallint, UInt16 to int, UInt32 to bigint and UInt64 to decimal.
                case DbType.SByte:
                case DbType.Int16:
                    return "smallint";
                case DbType.UInt16:
                case DbType.Int32:
                    return "int";
                case DbType.UInt32:
                case DbType.Int64:
                    return "bigint";
                case DbType.UInt64:
                case DbType.Decimal:
                case DbType.VarNumeric:
                    return "decimal";
                case DbType.Currency:
                    return "money";
                case DbType.Double:
                    return "float";
                case DbType.Single:
                    return "real";
                case DbType.Guid:
                    return "uniqueidentifier";
                case DbType.Date:
                    return sql2008 ? "date" : "datetime";
                case DbType.Time:
                    return sql2008 ? "time" : "datetime";
                case DbType.DateTime:
                    return "datetime";
                case DbType.DateTime2:
                    return sql2008 ? "datetime2" : "datetime";
                case DbType.DateTimeOffset:
                    return sql2008 ? "datetimeoffset" : "datetime";
                case DbType.Xml:
                    // With the Sql2000 flag, xml content is declared as ntext.
                    return (TargetVersion & TargetVersion.Sql2000) == TargetVersion.Sql2000 ? "ntext" : "xml";
                case DbType.Object:
                    return "sql_variant";
            }
            // Every member of System.Data.DbType has a case above, so this throw is reached only
            // for a value outside the enum.
            throw new GalreToSqlServerProducerException(SR.GetString("unsupportedDbType", dbType));
        }

        public virtual string GetSqlDataType(Column column)
        {
            if (column == null)
                throw new ArgumentNullException("column");

            ViewColumn viewColumn = column as ViewColumn;
            // A view column takes the type of the entity column it projects, so both are declared
            // alike.
            if (viewColumn != null && viewColumn.EntityColumn != null)
                return GetSqlDataType(viewColumn.EntityColumn);

            // Order of precedence: an explicit "dataType" on the property, then rowversion for
            // row-version columns, then the DbType mapping. Example: a property with
            // dataType="money" keeps "money" even if its DbType is Decimal.
            string dataType = GetSpecifiedSqlDataType(column.Property);
            if (dataType != null)
                return dataType;

            if (column.IsRowVersion)
                return "rowversion";

            return GetSqlDataType(column.Property, column.DbType, column.Size, false);
        }

        public virtual string GetSqlDataType(Parameter parameter)
        {
            if (parameter == null)
                throw new ArgumentNullException("parameter");

            // Only parameters bound to a column can inherit an explicit dataType, from that
            // column's property.
            string dataType = parameter.Column != null ? GetSpecifiedSqlDataType(parameter.Column.Property) : null;
            if (dataType != null)
                return dataType;

            if (parameter.IsRowVersion)
                return "rowversion";

            // The method parameter types the mapping, or the column's property when there is none;
            // the typed object matters only for the char-to-nchar rule.
            ITypedObject typedObject = parameter.MethodParameter;
            if (typedObject == null && parameter.Column != null)
                typedObject = parameter.Column.Property;
            return GetSqlDataType(typedObject, parameter.DbType, parameter.Size, parameter.IsArray);
        }

        /// <summary>
        /// Gets the size clause of a type: a number, "max", "precision, scale", or null.
        /// </summary>
        protected virtual string GetSqlSize(string dataType, int size, Property property)
        {
            // Order of precedence: the property's "size" attribute as written, then precision and
            // scale for decimal, then the width rules. The compare with "decimal" is exact and
            // case-sensitive.
            string specified = property != null ? ConvertUtilities.Nullify(Utilities.GetXmlAttribute<string>(property.Element, "size", null), true) : null;
            if (specified != null)
                return specified;

            if (dataType == "decimal")
                return DecimalPrecision.ToString(CultureInfo.InvariantCulture) + ", " + DecimalScale.ToString(CultureInfo.InvariantCulture);

            // Types without a width, such as int or datetime, get no size clause.
            if (!HasWidth(dataType))
                return null;

            // The limit is 4000 for nvarchar and nchar and 8000 for the other width types.
            int max = dataType == "nvarchar" || dataType == "nchar" ? MaxUnicodeColumnSize : MaxColumnSize;
            // For unspecified, non-positive or oversized sizes, the fixed-length types char, nchar
            // and binary get their limit as a number, and the variable ones get
            // EditorMaxColumnSize ("max" by default). Example: nvarchar of size 5000 gives "max",
            // nchar of size 5000 gives "4000", and varchar of size 50 gives "50".
            if (size <= 0 || size == Column.UnspecifiedSize || size > max)
                return dataType == "char" || dataType == "nchar" || dataType == "binary" ? max.ToString(CultureInfo.InvariantCulture) : EditorMaxColumnSize;

            return size.ToString(CultureInfo.InvariantCulture);
        }

        public virtual string GetSqlSize(Column column)
        {
            if (column == null)
                throw new ArgumentNullException("column");

            // The type is worked out first, so the size rules see the same type the declaration
            // writes.
            return GetSqlSize(GetSqlDataType(column), column.Size, column.Property);
        }

        public virtual string GetSqlSize(Parameter parameter)
        {
            if (parameter == null)
                throw new ArgumentNullException("parameter");

            return GetSqlSize(GetSqlDataType(parameter), parameter.Size, parameter.Column != null ? parameter.Column.Property : null);
        }

        /// <summary>
        /// Gets the default value of a column as a T-SQL expression, or null.
        /// </summary>
        public virtual string GetSqlDefaultValue(Column column)
        {
            if (column == null)
                throw new ArgumentNullException("column");

            // Column defaults are quoted by the column's resolved type; a null DefaultValue gives
            // null through ToSqlLiteral.
            return ToSqlLiteral(GetSqlDataType(column), column.DefaultValue);
        }

        public virtual string GetSqlDefaultValue(Parameter parameter)
        {
            if (parameter == null)
                throw new ArgumentNullException("parameter");

            // Unlike the column overload, the default is checked before the type is worked out, so
            // a parameter with no default never has its type computed here.
            if (parameter.DefaultValue == null)
                return null;
            return ToSqlLiteral(GetSqlDataType(parameter), parameter.DefaultValue);
        }

        private string ToSqlLiteral(string dataType, string value)
        {
            if (value == null)
                return null;

            // Both callers pass a type from GetSqlDataType, which returns a string or throws, so
            // dataType is set here. An explicit dataType with a size, such as "varchar(50)",
            // matches no case, and the value is then written raw.
            switch (dataType.ToLowerInvariant())
            {
                case "char":
                case "varchar":
                case "text":
                case "uniqueidentifier":
                case "date":
                case "time":
                case "datetime":
                case "datetime2":
                case "datetimeoffset":
                    // A value that is already quoted, or that ends in ")" as a call like getdate()
                    // does, is kept as it is; anything else is escaped and quoted. Example: the
                    // default O'Neil on a varchar becomes 'O''Neil'.
                    if (value.StartsWith("'") || value.EndsWith(")"))
                        return value;
                    return "'" + Escape(value) + "'";
                case "nchar":
                case "nvarchar":
                case "ntext":
                case "xml":
                    // Unicode types take the N prefix: Paris becomes N'Paris', while N'Paris' or a
                    // value ending in ")" passes through unchanged.
                    if (value.StartsWith("N'") || value.EndsWith(")"))
                        return value;
                    return "N'" + Escape(value) + "'";
            }
            // Numbers, bits and other types are written as given, so their default must already be
            // a valid T-SQL expression.
            return value;
        }

        public virtual bool IsIdentity(Column column)
        {
            return column != null && column.IsIdentity;
        }

        public virtual bool IsReadOnly(Parameter parameter)
        {
            if (parameter == null)
                throw new ArgumentNullException("parameter");

            // A parameter is read-only only when it comes from a method parameter whose XML sets
            // readOnly to true; the default is false.
            return parameter.MethodParameter != null && Utilities.GetXmlAttribute(parameter.MethodParameter.Element, "readOnly", false);
        }

        public virtual bool IsDistinct(ProcedureSelectStatement select)
        {
            return select != null && select.IsDistinct;
        }

        /// <summary>
        /// Tells if a procedure's selects are always distinct (its "forceDistinct" attribute).
        /// </summary>
        public virtual bool ForceDistinct(Procedure procedure)
        {
            return procedure != null && Utilities.GetXmlAttribute(procedure, "forceDistinct", false);
        }

        public virtual string GetCollationName(Column column, string sqlDataType)
        {
            if (column == null || column.Property == null)
                return null;

            // Collation applies to character types only, so a "collation" attribute on a numeric
            // column's property is ignored. A type with a size, such as "varchar(50)", matches no
            // case and gets no collation.
            switch (sqlDataType == null ? null : sqlDataType.ToLowerInvariant())
            {
                case "char":
                case "varchar":
                case "text":
                case "nchar":
                case "nvarchar":
                case "ntext":
                    return ConvertUtilities.Nullify(Utilities.GetXmlAttribute<string>(column.Property.Element, "collation", null), true);
            }
            return null;
        }

        public virtual string GetTableTypeName(Entity entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            // The default table type name is the entity name plus "TableType": entity "Order"
            // gives "OrderTableType" unless tableTypeName is set.
            return Utilities.GetXmlAttribute(entity.Element, "tableTypeName", entity.Name + "TableType");
        }

        public virtual string GetTableTypeOwner(Entity entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            // The table type goes in the schema of the entity's table, or in "dbo" when the entity
            // has no table.
            if (entity.Table != null)
                return GetOwner(entity.Table);
            return DefaultOwner;
        }

        /// <summary>
        /// Writes a T-SQL function.
        /// </summary>
        public virtual void ProduceFunction(TextWriter writer, ProcedureFunctionType function)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            // Identity maps to SCOPE_IDENTITY(), the last identity value made in the current
            // scope, and User maps to SYSTEM_USER, the current login name.
            switch (function)
            {
                case ProcedureFunctionType.Null:
                    writer.Write("NULL");
                    break;
                case ProcedureFunctionType.RowCount:
                    writer.Write("@@ROWCOUNT");
                    break;
                case ProcedureFunctionType.Error:
                    writer.Write("@@ERROR");
                    break;
                case ProcedureFunctionType.Identity:
                    writer.Write("SCOPE_IDENTITY()");
                    break;
                case ProcedureFunctionType.User:
                    writer.Write("SYSTEM_USER");
                    break;
                case ProcedureFunctionType.GetDate:
                    writer.Write("GETDATE()");
                    break;
                case ProcedureFunctionType.GetUtcDate:
                    writer.Write("GETUTCDATE()");
                    break;
                case ProcedureFunctionType.Default:
                    writer.Write("DEFAULT");
                    break;
                default:
                    // Any function type not listed above throws rather than writing nothing.
                    throw new GalreToSqlServerProducerException(SR.GetString("unhandledProcedureFunction", function));
            }
        }

        /// <summary>
        /// Converts an expression to a type: "CONVERT(type, expression)".
        /// </summary>
        public virtual string ChangeType(string dataType, string expression)
        {
            // With no target type the expression comes back unchanged; otherwise it is inserted as
            // given into the CONVERT call, without quoting.
            if (dataType == null)
                return expression;
            return "CONVERT(" + dataType + ", " + expression + ")";
        }

        #endregion

        #region Configuration

        public Project Project
        {
            get { return _project; }
        }

        public Producer Producer
        {
            get { return _producer; }
        }

        public virtual XmlElement Element
        {
            get
            {
                // Falls back to a detached, empty <configuration /> element when none was given,
                // so every setting reads its default and setters still have somewhere to write;
                // the element is kept, so values written to it stay.
                if (_element == null)
                {
                    XmlDocument document = new XmlDocument();
                    document.LoadXml("<configuration />");
                    _element = (XmlElement)document.FirstChild;
                }
                return _element;
            }
            set
            {
                // Assigning the same element keeps the caches; a different element clears all four
                // caches so they are rebuilt from its attributes.
                if (_element == value)
                    return;
                _element = value;
                _outputEncoding = null;
                _fullTargetDirectory = null;
                _connectionString = null;
                _database = null;
            }
        }

        /// <summary>
        /// Gets the target database, or null when the producer only writes scripts: the
        /// sub-producers then write scripts without looking at existing objects.
        /// </summary>
        [Browsable(false)]
        public Database Database
        {
            get
            {
                // Built only when updateDatabase is on and a connection string resolves; otherwise
                // it stays null, which also turns off diffs and database creation in Produce. A
                // commandTimeout of 0 or less keeps the Database object's own timeout.
                if (_database == null && MustUpdateDatabase && ConnectionString != null)
                {
                    _database = new Database(ConnectionString);
                    if (CommandTimeout > 0)
                        _database.CommandTimeout = CommandTimeout;
                }
                return _database;
            }
        }

        [Description("Determines the target SQL Server version.")]
        [Category("Production")]
        [DisplayName("Target Version")]
        [DefaultValue(TargetVersion.Default)]
        public virtual TargetVersion TargetVersion
        {
            // Each configuration property reads its XML attribute on every access, falling back to
            // the default shown, and its setter writes the attribute back; only ConnectionString,
            // FullTargetDirectory and OutputEncoding keep a cached value.
            get { return XmlUtilities.GetAttribute(Element, "targetVersion", TargetVersion.Default); }
            set { XmlUtilities.SetAttribute(Element, "targetVersion", value.ToString()); }
        }

        [Category("Production")]
        [DisplayName("Store")]
        [DefaultValue(null)]
        [Description("Defines the target store. If nothing is specified, the producer will generate for all stores.")]
        public virtual string StoreName
        {
            get { return XmlUtilities.GetAttribute(Element, "storeName", (string)null); }
            set { XmlUtilities.SetAttribute(Element, "storeName", value); }
        }

        [Browsable(false)]
        public virtual Store Store
        {
            get
            {
                // An empty StoreName or no project gives null, which GetConnectionString and
                // RunInstancesScript treat as having no store.
                if (string.IsNullOrEmpty(StoreName) || Project == null)
                    return null;
                return Project.Stores[StoreName];
            }
        }

        [Description("Defines the connection string. If nothing is specified, the producer will use the connection string defined at project or store level.")]
        [Category("Production")]
        [DisplayName("Connection String")]
        [DefaultValue(null)]
        public virtual string EditorConnectionString
        {
            // This is the raw attribute, which may be a format string using {0} to {3};
            // ConnectionString returns the formatted value.
            get { return ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, "connectionString", (string)null), true); }
            set
            {
                XmlUtilities.SetAttribute(Element, "connectionString", ConvertUtilities.Nullify(value, true));
                // Clearing both caches makes the next reads of ConnectionString and Database use
                // the new value.
                _connectionString = null;
                _database = null;
            }
        }

        [Browsable(false)]
        public virtual string ConnectionString
        {
            get
            {
                // A resolved value is cached, but a null result is not, so it is resolved again on
                // every read until it comes back non-null.
                if (_connectionString == null)
                    _connectionString = GetConnectionString(Project, Store, StoreName, Element);
                return _connectionString;
            }
            // Setting this writes the raw attribute, and the getter then formats that value, so
            // braces in it act as placeholders.
            set { EditorConnectionString = value; }
        }

        [Description("Defines the timeout for production operations. Leave 0 to use the default command timeout.")]
        [Category("Production")]
        [DefaultValue(0)]
        public virtual int CommandTimeout
        {
            get { return XmlUtilities.GetAttribute(Element, "commandTimeout", 0); }
            set { XmlUtilities.SetAttribute(Element, "commandTimeout", value.ToString(CultureInfo.InvariantCulture)); }
        }

        [Description("Defines the directory path where scripts will be generated.")]
        [Category("Production")]
        [DisplayName("Target Directory")]
        [Editor(typeof(FolderNameEditor), typeof(UITypeEditor))]
        public virtual string EditorTargetDirectory
        {
            get
            {
                string value = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, "targetDirectory", (string)null), true);
                if (value == null)
                    return null;
                // A relative path is resolved against the model package's directory, unless
                // targetRelativeToModelDirectory is false, in which case the stored text is
                // returned as it is.
                if (Path.IsPathRooted(value) || !IsTargetRelativeToModelDirectory)
                    return value;
                return Path.GetFullPath(Path.Combine(Project.Package.DirectoryPath, value));
            }
            set
            {
                // When paths are stored relative to the model, a rooted path is turned into a
                // portable relative one before it is saved; a value equal to the current one
                // writes nothing and keeps the cache.
                if (IsTargetRelativeToModelDirectory && value != null && Path.IsPathRooted(value))
                    value = Project.Package.GetPortableRelativeDirectoryPath(value);
                if (value == EditorTargetDirectory)
                    return;
                XmlUtilities.SetAttribute(Element, "targetDirectory", value);
                _fullTargetDirectory = null;
            }
        }

        [Browsable(false)]
        public virtual string FullTargetDirectory
        {
            get
            {
                if (_fullTargetDirectory == null)
                {
                    // Unlike EditorTargetDirectory, a missing attribute means ".", and the value
                    // is formatted with {0} as the default namespace and {1} as the store name.
                    // Example: "..\Scripts\{1}" with store "Main" becomes "..\Scripts\Main", which
                    // is then joined to the package file's directory.
                    string value = XmlUtilities.GetAttribute(Element, "targetDirectory", ".");
                    value = string.Format(CultureInfo.CurrentCulture, value, Project != null ? Project.DefaultNamespace : null, StoreName);
                    if (!Path.IsPathRooted(value) && IsTargetRelativeToModelDirectory && Project != null && Project.Part != null && Project.Part.Package != null && Project.Part.Package.FilePath != null)
                        value = Path.Combine(Path.GetDirectoryName(Project.Part.Package.FilePath), value);
                    // GetFullPath makes a path that is still relative absolute against the
                    // process's current directory, for example when there is no package file path.
                    _fullTargetDirectory = Path.GetFullPath(value);
                }
                return _fullTargetDirectory;
            }
        }

        public virtual bool IsTargetRelativeToModelDirectory
        {
            get { return XmlUtilities.GetAttribute(Element, "targetRelativeToModelDirectory", true); }
        }

        [Description("Defines the character encoding for scripts.")]
        [Category("Production")]
        [DisplayName("Output Encoding")]
        [DefaultValue(null)]
        public virtual Encoding EditorOutputEncoding
        {
            get
            {
                string value = XmlUtilities.GetAttribute(Element, "outputEncoding", (string)null);
                if (string.IsNullOrEmpty(value))
                    return null;
                // The attribute holds an encoding name; an unknown name makes Encoding.GetEncoding
                // throw.
                return Encoding.GetEncoding(value);
            }
            set
            {
                // HeaderName is stored so the getter can rebuild the encoding by name, and the
                // cached OutputEncoding is cleared.
                XmlUtilities.SetAttribute(Element, "outputEncoding", value != null ? value.HeaderName : null);
                _outputEncoding = null;
            }
        }

        [Browsable(false)]
        public virtual Encoding OutputEncoding
        {
            get
            {
                if (_outputEncoding == null)
                {
                    Encoding encoding = EditorOutputEncoding;
                    // With no explicit encoding, UTF-8 is used, with a byte order mark unless
                    // outputEncodingEmitIdentifier is false. An explicit encoding is used as it
                    // is, so the BOM setting does not affect it.
                    if (encoding == null)
                        encoding = OutputEncodingEmitIdentifier ? new UTF8Encoding(true) : new UTF8Encoding(false);
                    _outputEncoding = encoding;
                }
                return _outputEncoding;
            }
        }

        [Description("Determines if the Byte Order Mark (BOM) will be emitted for encodings that support it.")]
        [Category("Production")]
        [DefaultValue(true)]
        public virtual bool OutputEncodingEmitIdentifier
        {
            get { return XmlUtilities.GetAttribute(Element, "outputEncodingEmitIdentifier", true); }
            set { XmlUtilities.SetAttribute(Element, "outputEncodingEmitIdentifier", value.ToString().ToLowerInvariant()); }
        }

        [Description("Defines options for the production phase.")]
        [Category("Production")]
        public virtual ProductionFlags ProductionFlags
        {
            // Falls back to the host producer's flags, or to the empty value before Initialize.
            get { return XmlUtilities.GetAttribute(Element, "productionFlags", Producer != null ? Producer.ProductionFlags : default(ProductionFlags)); }
            set { XmlUtilities.SetAttribute(Element, "productionFlags", value.ToString()); }
        }

        [Category("Production")]
        [Description("Defines the default directory path for template scripts.")]
        public virtual string TemplatesDirectory
        {
            get { return XmlUtilities.GetAttribute(Element, "templatesDirectory", (string)null); }
            set { XmlUtilities.SetAttribute(Element, "templatesDirectory", value); }
        }

        [Category("Script Generation")]
        [Description("Defines the size written for unbounded strings and binaries ('max').")]
        [DefaultValue("max")]
        [TypeConverter(typeof(MaxColumnSizeConverter))]
        public virtual string EditorMaxColumnSize
        {
            get { return XmlUtilities.GetAttribute(Element, "maxColumnSize", "max"); }
            set { XmlUtilities.SetAttribute(Element, "maxColumnSize", value); }
        }

        [Browsable(false)]
        public virtual string MaxSize
        {
            // The same value as EditorMaxColumnSize, under another name.
            get { return EditorMaxColumnSize; }
        }

        [Category("Tools")]
        [Editor(typeof(SmssEditor), typeof(UITypeEditor))]
        [DisplayName("SQL Server Management Studio")]
        [Description("Launch SQL Server Management Studio")]
        public virtual string Smss
        {
            // Returns null; what the property grid shows comes from the Editor attribute.
            get { return null; }
        }

        public virtual bool MustUpdateDatabase
        {
            // Off by default: without updateDatabase set to true, the producer only writes files
            // and Database stays null.
            get { return XmlUtilities.GetAttribute(Element, "updateDatabase", false); }
            set { XmlUtilities.SetAttribute(Element, "updateDatabase", value.ToString().ToLowerInvariant()); }
        }

        public virtual bool MustCreateDatabase
        {
            // On by default, but it takes effect only when Database is non-null, that is, when
            // updateDatabase is on.
            get { return XmlUtilities.GetAttribute(Element, "createDatabase", true); }
            set { XmlUtilities.SetAttribute(Element, "createDatabase", value.ToString().ToLowerInvariant()); }
        }

        public virtual bool MustCreateDiffs
        {
            get { return XmlUtilities.GetAttribute(Element, "createDiffs", true); }
            set { XmlUtilities.SetAttribute(Element, "createDiffs", value.ToString().ToLowerInvariant()); }
        }

        public virtual bool MustCreateRelationsDrop
        {
            get { return XmlUtilities.GetAttribute(Element, "createRelationsDrop", true); }
        }

        public virtual bool MustProduceInstances
        {
            get { return XmlUtilities.GetAttribute(Element, "produceInstances", true); }
            set { XmlUtilities.SetAttribute(Element, "produceInstances", value.ToString().ToLowerInvariant()); }
        }

        public virtual bool MustProduceViews
        {
            get { return XmlUtilities.GetAttribute(Element, "produceViews", true); }
            set { XmlUtilities.SetAttribute(Element, "produceViews", value.ToString().ToLowerInvariant()); }
        }

        public virtual bool MustProduceSchemas
        {
            get { return XmlUtilities.GetAttribute(Element, "produceSchemas", true); }
            set { XmlUtilities.SetAttribute(Element, "produceSchemas", value.ToString().ToLowerInvariant()); }
        }

        public virtual bool MustForceUpdateViews
        {
            get { return XmlUtilities.GetAttribute(Element, "forceUpdateViews", false); }
            set { XmlUtilities.SetAttribute(Element, "forceUpdateViews", value.ToString().ToLowerInvariant()); }
        }

        public virtual bool MustSaveInstances
        {
            // Defaults form a chain: saveInstances defaults to updateDatabase, and
            // saveBlobInstances defaults to saveInstances, so an explicit saveInstances also
            // becomes the default of saveBlobInstances.
            get { return XmlUtilities.GetAttribute(Element, "saveInstances", MustUpdateDatabase); }
            set { XmlUtilities.SetAttribute(Element, "saveInstances", value.ToString().ToLowerInvariant()); }
        }

        public virtual bool MustSaveBlobInstances
        {
            get { return XmlUtilities.GetAttribute(Element, "saveBlobInstances", MustSaveInstances); }
            set { XmlUtilities.SetAttribute(Element, "saveBlobInstances", value.ToString().ToLowerInvariant()); }
        }

        public virtual bool MustDropUnusedColumns
        {
            get { return XmlUtilities.GetAttribute(Element, "dropUnusedColumns", false); }
            set { XmlUtilities.SetAttribute(Element, "dropUnusedColumns", value.ToString().ToLowerInvariant()); }
        }

        /// <summary>
        /// Gets the "set quoted_identifier" value written at the top of scripts ("ON", "OFF"), or
        /// null to write none.
        /// </summary>
        public virtual string QuotedIdentifier
        {
            get { return ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, "quotedIdentifier", "ON"), true); }
        }

        /// <summary>
        /// Gets the culture instance values are written with.
        /// </summary>
        public virtual CultureInfo InstanceProductionCulture
        {
            get
            {
                string name = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, "instanceProductionCulture", (string)null), true);
                // An unknown culture name makes CultureInfo.GetCultureInfo throw; without the
                // attribute, instances use the invariant culture.
                return name == null ? CultureInfo.InvariantCulture : CultureInfo.GetCultureInfo(name);
            }
        }

        [Category("Production")]
        [Description("Determines whether template files declared by model elements (templatePath) replace the generated script.")]
        [DefaultValue(true)]
        public virtual bool UseCustomTemplates
        {
            get { return XmlUtilities.GetAttribute(Element, "useCustomTemplates", true); }
            set { XmlUtilities.SetAttribute(Element, "useCustomTemplates", value.ToString().ToLowerInvariant()); }
        }

        public virtual bool MustForceColumnAlter
        {
            get { return XmlUtilities.GetAttribute(Element, "forceColumnAlter", false); }
        }

        public virtual bool MustUseLegacyStringArrayMode
        {
            get { return XmlUtilities.GetAttribute(Element, "legacyStringArrayMode", false); }
        }

        public virtual bool MustUseLegacyBlobChunkMode
        {
            // The default follows the target: on with the Sql2000 flag and off otherwise, unless
            // legacyBlobChunkMode is set.
            get { return XmlUtilities.GetAttribute(Element, "legacyBlobChunkMode", (TargetVersion & TargetVersion.Sql2000) == TargetVersion.Sql2000); }
        }

        public virtual bool MustUseLocalTransactions
        {
            get { return XmlUtilities.GetAttribute(Element, "useLocalTransactions", false); }
        }

        /// <summary>
        /// Table-valued parameters need SQL Server 2008 or later.
        /// </summary>
        public virtual bool SupportsTableTypes
        {
            // Both conditions must hold: a 2008-or-later flag, and supportsTableTypes not set to
            // false. Without such a flag the attribute can't turn table types on.
            get { return (TargetVersion & (TargetVersion.Sql2008 | TargetVersion.Sql2012 | TargetVersion.Sql2014 | TargetVersion.SqlAzure)) != 0 && XmlUtilities.GetAttribute(Element, "supportsTableTypes", true); }
        }

        public virtual bool AllowSelectDistinct
        {
            get { return XmlUtilities.GetAttribute(Element, "allowSelectDistinct", true); }
        }

        public virtual bool AddRuntimeMessages
        {
            get { return XmlUtilities.GetAttribute(Element, "addRuntimeMessages", true); }
        }

        public virtual int DecimalPrecision
        {
            // Together with DecimalScale this feeds GetSqlSize for decimal, which writes
            // "precision, scale".
            get { return XmlUtilities.GetAttribute(Element, "decimalPrecision", 28); }
        }

        public virtual int DecimalScale
        {
            get { return XmlUtilities.GetAttribute(Element, "decimalScale", 13); }
        }

        public virtual int IdentitySeed
        {
            get { return XmlUtilities.GetAttribute(Element, "identitySeed", 1); }
        }

        public virtual int IdentityIncrement
        {
            get { return XmlUtilities.GetAttribute(Element, "identityIncrement", 1); }
        }

        public virtual string IdentityTempColumnName
        {
            get { return XmlUtilities.GetAttribute(Element, "identityTempColumnName", "_cf_identity_temp"); }
        }

        public virtual int MaximumColumnsPerConstraint
        {
            get { return XmlUtilities.GetAttribute(Element, "maximumColumnsPerConstraint", 16); }
        }

        public virtual int DefaultViewMaxCount
        {
            get { return XmlUtilities.GetAttribute(Element, "defaultViewMaxCount", -1); }
        }

        /// <summary>
        /// Gets the separator literal the split-string runtime function uses.
        /// </summary>
        public virtual string SplitStringSeparator
        {
            // Stored as a T-SQL literal with its quotes included; the default is a quoted comma.
            get { return XmlUtilities.GetAttribute(Element, "splitStringSeparator", "','"); }
        }

        /// <summary>
        /// Gets the T-SQL expression of the user name saved by instances scripts.
        /// </summary>
        public virtual string SaveUserName
        {
            get { return XmlUtilities.GetAttribute(Element, "saveUserName", "SYSTEM_USER"); }
        }

        public virtual string DefaultUnicodeInstancePrefix
        {
            get { return ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, "defaultUnicodeInstancePrefix", "N"), true); }
        }

        public virtual SnippetConversionMode SnippetConversionMode
        {
            get { return XmlUtilities.GetAttribute(Element, "snippetConversionMode", SnippetConversionMode.None); }
        }

        public virtual CultureInfo ProcedureProductionCulture
        {
            // Not configurable: procedures always use the invariant culture, unlike instances,
            // whose culture is a setting.
            get { return CultureInfo.InvariantCulture; }
        }

        /// <summary>
        /// Gets how names of existing objects are compared with the model's.
        /// </summary>
        public virtual StringComparison StringComparison
        {
            // Read as the name of a StringComparison value; the default is ordinal and ignores
            // case.
            get { return XmlUtilities.GetAttribute(Element, "stringComparison", StringComparison.OrdinalIgnoreCase); }
        }

        #endregion

        #region Interfaces

        string Validate(string memberName)
        {
            // Only the target directory is checked: Error (a null member) and queries for
            // TargetDirectory or EditorTargetDirectory report a missing value, and every other
            // member is valid.
            if (string.IsNullOrEmpty(memberName) || memberName == "TargetDirectory" || memberName == "EditorTargetDirectory")
            {
                if (string.IsNullOrEmpty(EditorTargetDirectory))
                    return SR.GetString("validationMandatoryPropertyValue", "TargetDirectory");
            }
            return null;
        }

        string IDataErrorInfo.Error
        {
            get { return Validate(null); }
        }

        string IDataErrorInfo.this[string columnName]
        {
            get { return Validate(columnName); }
        }

        XmlElement[] IXmlElementOwner.Elements
        {
            // The configuration element is the producer's single owned element, so code taking an
            // IXmlElementOwner, such as RunTemplate, reads its attributes from it.
            get { return new XmlElement[] { Element }; }
        }

        protected virtual IEnumerable<string> ConnectionStrings
        {
            // A single entry, the resolved connection string, which is null when none resolves.
            get { return new string[] { ConnectionString }; }
        }

        IEnumerable<string> IConnectionStringsHolder.ConnectionStrings
        {
            get { return ConnectionStrings; }
        }

        string IConnectionStringContext.DefaultNamespace
        {
            get { return Project != null ? Project.DefaultNamespace : null; }
        }

        Guid INodeInfo.Id
        {
            // Identity and file path come from the host producer; before Initialize, the id is
            // Guid.Empty and the path is null.
            get { return Producer != null ? ((INodeInfo)Producer).Id : Guid.Empty; }
        }

        string INodeInfo.FilePath
        {
            get { return Producer != null ? ((INodeInfo)Producer).FilePath : null; }
        }

        public bool HasLineInfo()
        {
            // Line information is looked up through Node.GetNodeInfo for this producer; when there
            // is none, LineNumber and LinePosition report 0.
            INodeInfo nodeInfo = Node.GetNodeInfo(this);
            return nodeInfo != null && nodeInfo.HasLineInfo();
        }

        public int LineNumber
        {
            get
            {
                INodeInfo nodeInfo = Node.GetNodeInfo(this);
                return nodeInfo == null || !nodeInfo.HasLineInfo() ? 0 : nodeInfo.LineNumber;
            }
        }

        public int LinePosition
        {
            get
            {
                INodeInfo nodeInfo = Node.GetNodeInfo(this);
                return nodeInfo == null || !nodeInfo.HasLineInfo() ? 0 : nodeInfo.LinePosition;
            }
        }

        void IConfigurableProducer.Configure(ProductionOptions options)
        {
            // Stores the per-run options that Produce reads; passing null restores the no-flags
            // behavior.
            _productionOptions = options;
        }

        #endregion
    }
}
