/*
 * Generates MySQL scripts from the model. Settings come from attributes of the producer's XML
 * element. Model types, sizes and default values are mapped to MySQL column definitions,
 * identifiers are quoted with backticks, and one sub-producer is built for each script type.
 * Several settings are read lazily and cached in fields, and Reconfigure drops the
 * parameter-format and schema caches so they are rebuilt. Produce requires a default schema,
 * checks the server version when the database is to be created or updated, publishes DefaultSchema
 * as a parameter and then hands over to the base producer. Failed script statements are rethrown
 * as the MySQL exception type.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

using GalreTo.Model;
using GalreTo.Model.Code;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Common.Naming;
using GalreTo.Model.Design;
using GalreTo.Model.Persistence;
using GalreTo.Producers.Database;
using GalreTo.Runtime;
using GalreTo.Runtime.Database;
using GalreTo.Runtime.Database.Design;
using GalreTo.Runtime.Database.Management;
using GalreTo.Runtime.MySQL;
using GalreTo.Runtime.Utilities;
using Column = GalreTo.Model.Persistence.Column;

using SR=GalreTo.Producers.MySQL.Resources.SR;

namespace GalreTo.Producers.MySQL
{
	/// <summary>
	/// Provides a producer for MySQL databases.
	/// </summary>
	[DefaultProperty("EditorTargetDirectory"), Category("Persistence Layer Producers")]
    [Producer("http://www.sytara.com/codefluent/producers.mysql/2012/1", "cfmy"), DisplayName("MySQL")]
    public class MySQLProducer : DatabaseProducer, IProjectInitializeNode
    {
        public const string MysqlLanguage = "mysql";

        /// <summary>
        /// Used as MaxIdentifierLength, and through Initialize it also bounds the length of
        /// parameter names.
        /// </summary>
        public const int MaxObjectLength= 64;

        /// <summary>
        /// Cached result of ParameterNameFormat; null means the attribute has not been read yet.
        /// </summary>
        private string _parameterNameFormat;
        /// <summary>
        /// Null until ConcurrencyErrorNumber is first read; after that it holds the attribute
        /// value, or 1000 when the attribute is absent.
        /// </summary>
        private int? _concurrencyErrorNumber;
        /// <summary>
        /// Cached label; an empty value makes the getter read the attribute again.
        /// </summary>
        private string _procedureBodyLabel;

        /// <summary>
        /// Built on first use of AllSchemas and reset to null by Reconfigure.
        /// </summary>
        private DistinctDictionary<string> _allSchemas;

        private INameTransformer _nameTransformer;

        /// <summary>
        /// Label of the bodies of the stored procedures.
        /// </summary>
        [Description("Label of the bodies of the stored procedures"), DisplayName("Procedure Body Label"), DefaultValue("ProcedureBody"), Category("Script Generation"), ModelLevel(ModelLevel.Expert)]
        public string ProcedureBodyLabel
        {
            get
            {
                // Only a null or empty cache triggers a read, so once a label is set it stays
                // cached until the setter replaces it.
                if (string.IsNullOrEmpty(_procedureBodyLabel))
                {
                    _procedureBodyLabel = XmlUtilities.GetAttribute(Element, "procedureBodyLabel", "ProcedureBody");
                }

                return _procedureBodyLabel;
            }
            set
            {
                _procedureBodyLabel = value;
                // The setter caches the value and also writes it back to the element.
                XmlUtilities.SetAttribute(Element, "procedureBodyLabel", value);
            }
        }

        [Browsable(false)]
        public IEnumerable<string> AllSchemas
        {
            get
            {
                // Built once: the current DefaultSchema comes first, followed by every schema name
                // of every store in the project.
                if(_allSchemas==null)
                {
                    _allSchemas = new DistinctDictionary<string>();
                    _allSchemas.Add(DefaultSchema);
                    foreach (Store store in Project.Stores)
                    {
                        foreach (Schema schema in store.Schemas)
                        {
                            _allSchemas.Add(schema.Name);
                        }
                    }
                }

                return _allSchemas;
            }
        }

        [ModelLevel(ModelLevel.Developer), Category("Script Generation"), Description("Must be specified if it is not specified in the connection string."), DisplayName("Default Schema")]
        public virtual string DefaultSchema
        {
            get
            {
                // Not cached: each read reads the attribute again and may query Database, so the
                // result follows later changes.
                string defaultSchema=XmlUtilities.GetAttribute(Element, "defaultSchema", (string)null);

                try
                {
                    if (string.IsNullOrEmpty(defaultSchema))
                    {
                        // With no attribute, the schema falls back to the name reported by
                        // Database.
                        defaultSchema = Database.Name;
                    }
                }
                catch (FileNotFoundException ex)
                {
                    // A missing MySql.Data assembly is rethrown. Any other failure, including
                    // other missing files, is swallowed and leaves the schema empty.
                    if (ex.FileName != null && ex.FileName.StartsWith("MySql.Data,"))
                        throw;
                }
                catch
                {
                }

                if (!string.IsNullOrEmpty(defaultSchema))
                {
                    // The value is a composite format string whose {0} is the default namespace
                    // with dots turned into underscores. For example, "{0}_db" with namespace
                    // My.App gives "My_App_db"; a stray brace makes string.Format throw.
                    defaultSchema=string.Format(Project.Culture, defaultSchema, Project.DefaultNamespace.Replace(".","_"));
                }

                return defaultSchema;
            }
            set { XmlUtilities.SetAttribute(Element, "defaultSchema", value); }
        }

        [DisplayName("Target Version"), Description("Determines the target MySQL Server version. This may affect scripts creation, and may be necessary to avoid some CodeFluent warnings."), ModelLevel(ModelLevel.Developer), Category("Script Generation"), DefaultValue(TargetVersion.MySQL55)]
        public virtual TargetVersion TargetVersion
        {
            // Stored as the enum name; with no attribute it is MySQL55, the value
            // CheckMySQLServerAndTargetVersion compares with the server.
            get { return XmlUtilities.GetAttribute(Element, "targetVersion", TargetVersion.MySQL55); }
            set { XmlUtilities.SetAttribute(Element, "targetVersion", value.ToString()); }
        }

        /// <summary>
        /// Gets or sets the connection string from the visual studio editor.
        /// </summary>
        /// <value>The editor connection string.</value>
        [Editor(typeof(MySQLConnectionStringObjectEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public override string EditorConnectionString
        {
            get { return base.EditorConnectionString; }
            set { base.EditorConnectionString = value; }
        }

        [DefaultValue(1000), ModelLevel(ModelLevel.Expert), Description("SQLSTATE of the concurrency error"), Category("Script Generation"), DisplayName("Concurrency Error Number")]
        public override int ConcurrencyErrorNumber
        {
            get
            {
                if(!_concurrencyErrorNumber.HasValue)
                {
                    // Read only once; the default of 1000 applies when the attribute is absent.
                    _concurrencyErrorNumber = XmlUtilities.GetAttribute(Element, "concurrencyErrorNumber", 1000);
                }

                return _concurrencyErrorNumber.Value;
            }
            set
            {
                _concurrencyErrorNumber = value;
                XmlUtilities.SetAttribute(Element, "concurrencyErrorNumber", value.ToString());
            }
        }

        /// <summary>
        /// Defines the default storage engine. 
        /// </summary>
        [DefaultValue("InnoDB"), Category("Script Generation"),Description("Defines the default storage engine"), DisplayName("Default Storage Engine"), ModelLevel(ModelLevel.Expert)]
        public virtual string DefaultStorageEngine
        {
            // Read from the element on every access, with InnoDB as the fallback.
            get { return XmlUtilities.GetAttribute(Element, "defaultStorageEngine", "InnoDB"); }
            set { XmlUtilities.SetAttribute(Element, "defaultStorageEngine", value); }
        }

        public override string LanguageName
        {
            get { return MysqlLanguage; }
        }

        public override string DatabaseTypeName
        {
            get { return typeof(GalreTo.Runtime.MySQL.Management.Database).AssemblyQualifiedName; }
        }

        public override INameTransformer NameTransformer
        {
            get
            {
                if(_nameTransformer==null)
                {
                    _nameTransformer = new MySQLNameTransformer();
                }

                return _nameTransformer;
            }
        }

        /// <summary>
        /// Together with RowVersionSize, this is what GetSize uses: row-version columns get size
        /// "16" before any other sizing rule.
        /// </summary>
        public override string RowVersionDataType
        {
            get
            {
                return "BINARY";
            }
        }

        public override string RowVersionSize
        {
            get
            {
                return "16";
            }
        }

        [DefaultValue(50)]
        public override int SaveInstancesBatchSize
        {
            // Read on every access; 50 when the attribute is absent.
            get { return XmlUtilities.GetAttribute(Element, "saveInstancesBatchSize", 50); }
            set { XmlUtilities.SetAttribute(Element, "saveInstancesBatchSize", value.ToString()); }
        }

        public override int MaxIdentifierLength
        {
            get { return MaxObjectLength; }
        }

		public override string NamespaceUri
		{
			get { return "http://www.sytara.com/codefluent/producers.mysql/2012/1"; }
		}

		/// <summary>
		/// Gets the instances producer.
		/// </summary>
		/// <value>The instances producer.</value>
		public MySQLInstancesProducer InstancesProducer
		{
			// Each typed accessor casts the sub-producer held by the base. CreateProducerInstance
			// builds MySQL types for these script types, and a cast throws InvalidCastException if
			// the base holds another type.
			get { return (MySQLInstancesProducer)base.InstancesProducer; }
		}

        /// <summary>
        /// Gets the views producer.
        /// </summary>
        /// <value>The views producer.</value>
        public MySQLViewsProducer ViewsProducer
        {
            get { return (MySQLViewsProducer) base.ViewsProducer; }
        }

        /// <summary>
        /// Gets the stored procedures producer.
        /// </summary>
        /// <value>The stored procedures producer.</value>
        public MySQLProceduresProducer ProceduresProducer
        {
            get { return (MySQLProceduresProducer)base.ProceduresProducer; }
        }

        /// <summary>
        /// Gets the schemas producer.
        /// </summary>
        /// <value>The schemas producer.</value>
        public MySQLSchemasProducer SchemasProducer
        {
            get { return (MySQLSchemasProducer) base.SchemasProducer; }
        }

        /// <summary>
        /// Gets the tables producer.
        /// </summary>
        /// <value>The tables producer.</value>
        public MySQLTablesProducer TablesProducer
        {
            get { return (MySQLTablesProducer)base.TablesProducer; }
        }

        /// <summary>
        /// Gets the relations producer.
        /// </summary>
        /// <value>The relations producer.</value>
        public MySQLRelationsProducer RelationsProducer
        {
            get { return (MySQLRelationsProducer)base.RelationsProducer; }
        }

        /// <summary>
        /// Gets the runtime support producer.
        /// </summary>
        /// <value>The runtime support producer.</value>
        public MySQLRuntimeSupportProducer RuntimeSupportProducer
        {
            get { return (MySQLRuntimeSupportProducer)base.RuntimeSupportProducer; }
        }

        /// <summary>
        /// Gets the database associated to this producer.
        /// </summary>
        /// <returns>An object that inherits from the <see cref="T:CodeFluent.Runtime.Database.Management.Database"></see> class.</returns>
        [Browsable(false)]
        public GalreTo.Runtime.MySQL.Management.Database Database
        {
            // Cast of the base database; DefaultSchema and the version check read it.
            get { return (GalreTo.Runtime.MySQL.Management.Database) base.Database; }
        }

		public override string GetDateFunction
		{
			get
			{
				// NOW() unless overridden; GetDefaultValue returns this in place of any default
				// that contains getdate().
				return XmlUtilities.GetAttribute(Element, "getDateFunction", "NOW()");
			}
			set
			{
				XmlUtilities.SetAttribute(Element, "getDateFunction", value);
			}
		}

		public override string GetUtcDateFunction
		{
			get
			{
                // GetDefaultValue returns this in place of any default that contains getutcdate().
                return XmlUtilities.GetAttribute(Element, "getUtcDateFunction", "UTC_TIMESTAMP()");
			}
			set
			{
				XmlUtilities.SetAttribute(Element, "getUtcDateFunction", value);
			}
		}

        public virtual string GetGuidFunction
        {
            get
            {
                // The default calls CF_BINARY_UUID, the function that MySQLRuntimeSupportProducer
                // writes into the Create script.
                return XmlUtilities.GetAttribute(Element, "getGuidFunction", "`CF_BINARY_UUID`()");
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "getGuidFunction", value);
            }
        }

        public virtual string ParameterNameFormat
        {
            get
            {
                // Null means unread; the setter resets the cache to null so that the next get
                // reads the attribute again.
                if (_parameterNameFormat == null)
                {
                    _parameterNameFormat = XmlUtilities.GetAttribute(Element, "parameterNameFormat", (string)null);

                    if (string.IsNullOrEmpty(_parameterNameFormat))
                    {
                        // An empty or missing attribute gives "p_{0}"; formatting Id with it
                        // yields p_Id.
                        _parameterNameFormat = "p_{0}";
                    }
                }

                return _parameterNameFormat;
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "parameterNameFormat", value);
                // Clearing the cache instead of storing the value lets the getter apply the
                // "p_{0}" default again when the value is empty.
                _parameterNameFormat = null;
            }
        }

        protected override void Reconfigure()
        {
            base.Reconfigure();

            // Both caches are derived from the element or the project, so they are dropped here
            // and rebuilt on their next access.
            _parameterNameFormat = null;
            _allSchemas=null;
        }

        void IProjectInitializeNode.Initialize(Project project)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }

            // Formatting with an empty name leaves only the fixed part: "p_{0}" gives "p_", so
            // with 64 characters per identifier, parameter names are limited to 62.
            string fakeParameterName = string.Format(ParameterNameFormat, "");
            project.MaxParameterNameLength = MaxIdentifierLength - fakeParameterName.Length;
        }

		public override bool HasWidth(string dataType)
		{
			if (dataType == null)
			{
				throw new ArgumentNullException("dataType");
			}

			// The comparison is case-insensitive; only the four character and binary types report
			// a width.
			switch(dataType.ToUpperInvariant())
			{
                case "CHAR":
				case "VARCHAR":
                case "BINARY":
                case "VARBINARY":
					return true;

				default:
					return false;
			}
		}

		public override string GetDataType(ITypedObject typedObject, DbType dbType, int size, bool isArray)
		{
			// The CLR type takes precedence over dbType for char, TimeSpan and XML values.
			if (typedObject != null)
			{
				if (typedObject.ClrFullTypeName == typeof(char).FullName)
				{
					return "CHAR";
				}

				if (typedObject.ClrFullTypeName == typeof(TimeSpan).FullName)
				{
					// MySQL can't store any amount of time beyond hours, we must store this value as an bigint.
					return "BIGINT";
				}

				// XML values are stored as TEXT whatever their size.
				if (IsXmlType(typedObject))
				{
					return "TEXT";
				}
			}

			// http://dev.mysql.com/doc/refman/5.0/en/data-type-overview.html

			switch(dbType)
			{
                case DbType.Boolean:
                case DbType.SByte:
                    return "TINYINT";

                // Unsigned types keep a {0} placeholder that GetSizedDataType fills with the size:
                // "INT({0}) UNSIGNED" with "10" becomes "INT(10) UNSIGNED".
                case DbType.Byte:
                    return "TINYINT({0}) UNSIGNED";

                case DbType.Int16:
                    return "SMALLINT";

                case DbType.UInt16:
                    return "SMALLINT({0}) UNSIGNED";

                case DbType.Int32:
                    return "INT";

                case DbType.UInt32:
                    return "INT({0}) UNSIGNED";

                case DbType.Int64:
                    return "BIGINT";

                case DbType.UInt64:
                    return "BIGINT({0}) UNSIGNED";

                case DbType.Date:
                    return "DATE";

                case DbType.DateTime:
                    return "DATETIME";

                case DbType.Time:
                    return "TIMESTAMP";

                case DbType.Double:
                    return "DOUBLE";

                case DbType.Single:
                    return "FLOAT";

				case DbType.AnsiString:
				case DbType.String:
				case DbType.AnsiStringFixedLength:
				case DbType.StringFixedLength:
                {
                    // Arrays always map to VARCHAR, whatever their size.
                    if(isArray)
                    {
                        return "VARCHAR";
                    }

                    // Above 65532 the type switches to TEXT: a size of 65532 stays VARCHAR, while
                    // 65533 becomes TEXT.
                    if(size>65532)
                    {
                        return "TEXT";
                    }
                    else
                    {
                        return "VARCHAR";
                    }
                }

				case DbType.Currency:
                case DbType.Decimal:
                case DbType.VarNumeric:
					return "NUMERIC";

                case DbType.Guid:
                    // Guids are stored as binary, and GetFixedSize gives them "16", the same width
                    // that CF_BINARY_UUID returns.
                    return "BINARY";

				default:
					// Any other type, such as DbType.Binary, becomes BLOB, which GetSize then
					// leaves unsized.
					return "BLOB";
			}
		}
		
		/// <summary>
		/// Creates an instance of a producer for the specified sub type.
		/// </summary>
		/// <param name="scriptType">The type of the script.</param>
		/// <returns></returns>
		protected override SubDatabaseProducer CreateProducerInstance(ScriptType scriptType)
		{
            // Each known script type gets its MySQL sub-producer, built with this producer so it
            // can reach the shared settings; any other type falls back to the base.
            switch (scriptType)
			{
				case ScriptType.Tables:
                    return new MySQLTablesProducer(this);

                case ScriptType.Procedures:
                    return new MySQLProceduresProducer(this);

                case ScriptType.Relations:
                    return new MySQLRelationsProducer(this);

                case ScriptType.Views:
                    return new MySQLViewsProducer(this);

                case ScriptType.RuntimeSupport:
                    return new MySQLRuntimeSupportProducer(this);

                case ScriptType.Instances:
                    return new MySQLInstancesProducer(this);

                case ScriptType.Schemas:
                    return new MySQLSchemasProducer(this);
			}

			return base.CreateProducerInstance(scriptType);
        }

		public override string GetDefaultValue(Column column)
		{
			if (column == null)
			{
				throw new ArgumentNullException("column");
            }

            string defaultValue = base.GetDefaultValue(column);

            // This is a case-insensitive substring match, and the whole default is replaced:
            // "(GETDATE())" becomes the GetDateFunction value, NOW() by default.
            if (defaultValue != null && defaultValue.IndexOf("getdate()", StringComparison.OrdinalIgnoreCase)>=0)
            {
                return GetDateFunction;
            }

            // "getutcdate()" does not contain "getdate()", so the first check never catches it.
            if (defaultValue != null && defaultValue.IndexOf("getutcdate()", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return GetUtcDateFunction;
            }

            return defaultValue;
        }

		public override string GetSize(Column column)
		{
			if (column == null)
			{
				throw new ArgumentNullException("column");
			}

            // Row-version columns take RowVersionSize, "16", before any other rule applies.
            if (column.IsRowVersion && !string.IsNullOrEmpty(RowVersionSize))
            {
                return RowVersionSize;
			}

			string size = base.GetSize(column);

			if (size != null)
			{
                // For numeric types, a size of "0" is replaced by the fixed display size; for
                // example, an Int32 column gets "11".
                if (IsNumber(column.DbType) && size == "0")
                {
                    return GetFixedSize(column.DbType);
                }

                // The data type is computed here only to detect blob types.
                string dataType = GetDataType(column.Property, column.DbType, column.Size, false);

                // An index above 0 catches "BLOB" (the match is at index 1), and its size is
                // dropped. TEXT does not match and keeps its size.
                if (dataType != null && dataType.IndexOf("lob", StringComparison.OrdinalIgnoreCase) > 0)
                {
                    return null;
                }

                return size;
			}

			// Without a base size, an element attribute named "default" + the DbType name +
			// "Size", such as defaultInt32Size, may supply one.
			string specifiedDefaultSize = GetSpecifiedDefaultSize(column.DbType);

			if (specifiedDefaultSize != null)
			{
				return specifiedDefaultSize;
			}

            // Guid and numeric columns fall back to fixed sizes; all other types stay unsized.
            if (column.DbType == DbType.Guid || IsNumber(column.DbType))
            {
                return GetFixedSize(column.DbType);
            }

			return null;
		}

        /// <summary>
        /// Selects the types that get a fixed size when no size is given or the size is "0"; Double
        /// and Single are not among them.
        /// </summary>
        protected virtual bool IsNumber(DbType dbType)
		{
			switch(dbType)
			{
				case DbType.Byte:
				case DbType.Boolean:
				case DbType.Currency:
				case DbType.Decimal:
				case DbType.Int16:
				case DbType.Int32:
				case DbType.Int64:
                case DbType.SByte:
                case DbType.UInt16:
                case DbType.UInt32:
                case DbType.UInt64:
				case DbType.VarNumeric:
					return true;

				default:
					return false;
			}
		}

        protected virtual string GetSpecifiedDefaultSize(DbType dbType)
		{
			// The attribute name is built from the enum name; for example, DbType.String reads
			// defaultStringSize.
			return XmlUtilities.GetAttribute(Element, "default" + dbType + "Size", (string)null);
		}

        /// <summary>
        /// Returns the display width or the precision and scale of a type, for example "19,4" for
        /// Currency; types without an entry return null.
        /// </summary>
        protected virtual string GetFixedSize(DbType dbType)
        {
            switch (dbType)
            {
                case DbType.Boolean:
                    return "1";

                case DbType.Byte:
                case DbType.SByte:
                    return "3";

                case DbType.Currency:
                    return "19,4";

                case DbType.Decimal:
                    return null; // specify the size in the XML file

                case DbType.Guid:
                    return "16";

                // http://www.mysqltutorial.org/mysql-int/

                case DbType.Int16:     
                    return "6";

                case DbType.UInt16:
                    return "5";
                
                case DbType.Int32:          
                    return "11";
                
                case DbType.UInt32:        
                    return "10";

                case DbType.Int64:       // signed        
                    return "21";

                case DbType.UInt64:      // unsigned           
                    return "20";

                case DbType.String:
                    return "255";

                default:
                    return null;
            }
        }

        protected override bool IsValidIdentifierPart(char c)
        {
            // Together, the two ranges admit every character except U+0000.
            return c >= '\x0001' && c <= '\x007F' || c >= '\x0080' && c <= '\xFFFF';
        }

        public override string EscapeIdentifier(string identifier)
        {
            if(identifier==null)
            {
                return null;
            }

            // One surrounding pair of backticks or brackets is removed first, so an already quoted
            // name is not quoted twice; "[Order]" and "`Order`" both become Order.
            if((identifier.StartsWith("`") && identifier.EndsWith("`")) || (identifier.StartsWith("[") && identifier.EndsWith("]")))
            {
                identifier = identifier.Substring(1, identifier.Length - 2);
            }

            identifier = CodeFluentMySQLPersistenceHook.NormalizeIdentifier(identifier);

            // Any backtick left after normalization becomes an underscore, so the name cannot end
            // the backtick quoting early.
            return "`" + identifier.Replace("`", "_") + "`";
        }

        public override void RunScript(Stream stream)
        {
            try
            {
                base.RunScript(stream);
            }
            catch(GalreToRuntimeDatabaseException ex)
            {
                // Only execute-statement failures are wrapped in the MySQL exception; any other
                // code is rethrown with its original stack.
                if (!GalreToRuntimeDatabaseException.IsExecuteStatementErrorCode(ex.Code))
                {
                    throw;
                }

                throw new CodeFluentRuntimeMySQLException(ex);
            }
        }

        public override GalreToContext GetInstancesContext()
        {
			// The context is chosen by name: this producer's store if one is set, otherwise the
			// project's default store.
			GalreToContext context = GalreToContext.Get(Store!=null?Store.Name:Project.DefaultStore.Name);

			context.Configuration.ConnectionString = ConnectionString;
            // The connection type is given as an assembly-qualified name string, so MySql.Data is
            // referenced here only by name.
            context.Configuration.PersistenceTypeName = "MySql.Data.MySqlClient.MySqlConnection, MySql.Data";
            context.Configuration.PersistenceHook=new CodeFluentMySQLPersistenceHook();

            return context;
        }

		public override void RunScript(string filePath)
		{
			try
			{
				base.RunScript(filePath);
			}
            catch(GalreToRuntimeDatabaseException ex)
            {
                // Same wrapping as the stream overload: only execute-statement errors become MySQL
                // exceptions.
                if (!GalreToRuntimeDatabaseException.IsExecuteStatementErrorCode(ex.Code))
                {
                    throw;
                }

                throw new CodeFluentRuntimeMySQLException(ex);
            }
		}

        public override string GetSize(Parameter parameter)
        {
            // A size from the base wins; otherwise the bound column's size is used, and a
            // parameter without a column gets none.
            string size = base.GetSize(parameter);

            if (!string.IsNullOrEmpty(size))
            {
                return size;
            }

            if (parameter.Column == null)
            {
                return null;
            }

            return GetSize(parameter.Column);
        }

        public virtual void WriteDisableForeignKeyChecks(IndentedTextWriter writer)
        {
            if(writer==null)
            {
                throw new ArgumentNullException("writer");
            }

            // Turns off foreign key checking for the rest of the session that runs the script.
            writer.WriteLine("SET foreign_key_checks = 0;");
        }

        public override void WriteOperation(IndentedTextWriter writer, ProcedureOperationType operation)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            switch(operation)
            {
                // Assignment is written as :=, MySQL's assignment operator; every other operation
                // uses the base syntax.
                case ProcedureOperationType.Set:
                    writer.Write(":=");
                    break;

                default:
                    base.WriteOperation(writer, operation);
                    break;

            }
        }

        internal virtual string GetSizedDataType(string dataType, string size)
        {
            if (dataType == null)
            {
                throw new ArgumentNullException("dataType");
            }

            if (!string.IsNullOrEmpty(size))
            {
                // A type with a {0} placeholder takes the size inside it. A type without one is
                // unchanged by Format and gets " (size)" appended, so "VARCHAR" with "255" gives
                // "VARCHAR (255)".
                string sizedDataType = string.Format(dataType, size);

                if (sizedDataType.Equals(dataType))
                {
                    sizedDataType = sizedDataType + " (" + size + ")";
                }

                return sizedDataType;
            }
            else
            {
                // A null or empty size leaves the type bare, as happens for BLOB.
                return dataType;
            }
        }

        public virtual void CheckMySQLServerAndTargetVersion()
        {
            // Only a leading single digit, a dot and a single digit are read. "5.7.30" gives 5.7,
            // while "10.4.1" does not match and skips the comparison.
            Regex pattern = new Regex("^(\\d\\.\\d)");
            string version = Database.ProductVersion;

            Match match=pattern.Match(version);

            if(match.Success)
            {
                try
                {
                    double serverVersion = Convert.ToDouble(match.Value, CultureInfo.InvariantCulture);

                    // A server older than the target version only raises a warning, and production
                    // continues.
                    if (serverVersion < TargetVersionConverter.ToDoubleValue(TargetVersion))
                    {
                        // The targetted version of MySQL producer can't be above the server version

                        Producer.OnInstanceProduction(this, ProductionEventArgs.CreateWarningEvent(string.Format(SR.GetString("warningTargetVersionAboveServerVersion"), TargetVersion, Database.ProductVersion), Producer.DisplayName));
                    }
                }
                catch (FormatException)
                {
                    // A match that cannot be parsed as a number also produces a warning rather
                    // than an error.
                    Producer.OnInstanceProduction(this, ProductionEventArgs.CreateWarningEvent(SR.GetString("warningCouldntCheckVersion"), Producer.DisplayName));
                }
            }

            // This warning depends only on the enum value of the configured target, not on the
            // server.
            if ((int)TargetVersion < 52)
            {
                Producer.OnInstanceProduction(this, ProductionEventArgs.CreateWarningEvent(string.Format(SR.GetString("warningMySQLPriorTo55"), Database.ProductVersion), Producer.DisplayName));
            }
        }

		public override void Produce()
		{
			// A default schema is required, either from the attribute or from Database.
			if (string.IsNullOrEmpty(DefaultSchema))
			{
				throw new CodeFluentRuntimeMySQLException(SR.GetString("defaultSchemaUnspecified"));
            }

            // The server version is queried only when the database itself is to be created or
            // updated.
            if(MustCreateDatabase || MustUpdateDatabase)
            {
                CheckMySQLServerAndTargetVersion();
            }

            if (!MustProduceSchemas)
			{
				// we warn the user in case he wants production of the schema with other artifacts (e.g. table).
				Producer.OnInstanceProduction(this, ProductionEventArgs.CreateWarningEvent(SR.GetString("warningMustNotProduceSchemas"), Producer.DisplayName));
			}

			// Publishes the resolved schema name as the DefaultSchema parameter before base
			// production runs.
			RaiseParameterValue("DefaultSchema", DefaultSchema);

			base.Produce();
		}
    }
}
