/*
 * Configures and drives Oracle script generation. Settings are read from attributes on the
 * producer's XML element, with fallback defaults, and model types and sizes are mapped to Oracle
 * column types and sizes. The class writes PL/SQL fragments and creates the Oracle sub-producers,
 * which its typed properties cast back. Initialize sets the project's 30-character name limits
 * from the parameter and package name formats, and ParameterNameFormat and AllSchemas stay cached
 * until a setter or Reconfigure clears them. Produce requires a default schema, and script runs
 * wrap execute-statement failures in Oracle exceptions, ignoring an existing-user error in schema
 * scripts and validating procedures after procedure scripts.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Data;
using GalreTo.Model;
using GalreTo.Model.Design;
using GalreTo.Model.Persistence;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using GalreTo.Runtime.Oracle;
using GalreTo.Runtime.Utilities;
using GalreTo.Producers.Database.Resources;
using GalreTo.Runtime.Database.Management.Oracle;
using GalreTo.Producers.Database.Design.Oracle;
using GalreTo.Model.Code;
using GalreTo.Model.Common;
using GalreTo.Runtime;
using GalreTo.Runtime.Database;
using GalreTo.Runtime.Database.Design;
using GalreTo.Model.Common.Design;
using System.IO;
using Column = GalreTo.Model.Persistence.Column;
using Table = GalreTo.Model.Persistence.Table;

namespace GalreTo.Producers.Database.Oracle
{
    /// <summary>
    /// Represents an Oracle database producer.
    /// </summary>
    [ProducerAttribute("http://www.sytara.com/codefluent/producers.oracle/2009/1", "cfor")]
    [DisplayName("Oracle Database")]
    [DefaultProperty("EditorTargetDirectory")]
    [Category("Persistence Layer Producers")]
    public class OracleProducer : DatabaseProducer, IProjectInitializeNode
    {
        #region Fields
        /// <summary>
        /// Default sequence format when creating sequences (name and identity seed).
        /// </summary>
        public const string DefaultSequenceNameFormat = "CFS_{0}";

        /// <summary>
        /// Default name of the runtime package to setup.
        /// </summary>
        public const string DefaultRuntimePackageName = "#Runtime";

        /// <summary>
        /// Default text format to create sequences ({0} is schema, {1} is name).
        /// </summary>
        public const string DefaultSequenceTextFormat = @"CREATE SEQUENCE ""{0}"".""{1}""";

        /// <summary>
        /// The Oracle pl/sql procedure language name.
        /// </summary>
        public const string PsqlLanguage = "psql";

        /// <summary>
        /// Created on first read of NameTransformer and kept for the producer's lifetime.
        /// </summary>
        private OracleNameTransformer _nameTransformer;
        /// <summary>
        /// Cache for ParameterNameFormat; null means "read the attribute again", and both the
        /// setter and Reconfigure reset it so a changed attribute is picked up.
        /// </summary>
        private string _parameterNameFormat;
        /// <summary>
        /// Cache for AllSchemas, filled on first read from the default schema plus every store
        /// schema; Reconfigure clears it so a changed model or default schema is seen.
        /// </summary>
        private DistinctDictionary<string> _allSchemas;
        #endregion

        #region Constructors
        /// <summary>
        /// Derives the project's name limits from the 30-character identifier limit. Generated
        /// decorations around a name must fit inside that limit, so their fixed part is subtracted.
        /// </summary>
        void IProjectInitializeNode.Initialize(Project project)
        {
            if (project == null)
                throw new ArgumentNullException("project");

            // Column, constraint and table names get the full 30 characters because no prefix is
            // added to them here.
            project.MaxColumnNameLength = 30;

            // empty name to evaluate final format size
            var s = string.Format(ParameterNameFormat, string.Empty);
            // With the default format "#{0}", s is "#" (length 1), so parameter names may use 29
            // characters. Reading ParameterNameFormat here also fills its cache.
            project.MaxParameterNameLength = 30 - s.Length;

            project.MaxConstraintNameLength = 30;
            project.MaxTableNameLength = 30;
            // Only the "{0}" placeholder is removed to measure the fixed text; the default
            // "CF_{0}" leaves "CF_" (3 characters), giving 27 characters for the package name
            // part.
            project.MaxProcedurePackageNameLength = 30 - PackageNameFormat.Replace("{0}", "").Length;
        }

        /// <summary>
        /// Reconfigure the node.
        /// </summary>
        protected override void Reconfigure()
        {
            base.Reconfigure();
            // Clearing both caches forces ParameterNameFormat and AllSchemas to be rebuilt from
            // the reconfigured element on their next read.
            _parameterNameFormat = null;
            _allSchemas = null;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Matches the 30-character limit applied to every name kind in Initialize.
        /// </summary>
        public override int MaxIdentifierLength
        {
            get
            {
                return 30;
            }
        }

        /// <summary>
        /// Gets the views producer.
        /// </summary>
        /// <value>The views producer.</value>
        public new OracleViewsProducer ViewsProducer
        {
            get
            {
                // The cast relies on CreateProducerInstance returning an OracleViewsProducer for
                // ScriptType.Views; any other type would make this throw InvalidCastException. The
                // same holds for the other typed producer properties below.
                return (OracleViewsProducer)base.ViewsProducer;
            }
        }

        /// <summary>
        /// Gets the instances producer.
        /// </summary>
        /// <value>The instances producer.</value>
        public new OracleInstancesProducer InstancesProducer
        {
            get
            {
                return (OracleInstancesProducer)base.InstancesProducer;
            }
        }

        /// <summary>
        /// Gets the schemas producer.
        /// </summary>
        /// <value>The schemas producer.</value>
        public new OracleSchemasProducer SchemasProducer
        {
            get
            {
                return (OracleSchemasProducer)base.SchemasProducer;
            }
        }

        /// <summary>
        /// Gets the procedures producer.
        /// </summary>
        /// <value>The procedures producer.</value>
        public new OracleProceduresProducer ProceduresProducer
        {
            get
            {
                return (OracleProceduresProducer)base.ProceduresProducer;
            }
        }

        /// <summary>
        /// Gets the relations producer.
        /// </summary>
        /// <value>The relations producer.</value>
        public new OracleRelationsProducer RelationsProducer
        {
            get
            {
                return (OracleRelationsProducer)base.RelationsProducer;
            }
        }

        /// <summary>
        /// Casts the base runtime support producer, which CreateProducerInstance creates as
        /// OracleRuntimeSupportProducer for ScriptType.RuntimeSupport.
        /// </summary>
        public new OracleRuntimeSupportProducer RuntimeSupportProducer
        {
            get
            {
                return (OracleRuntimeSupportProducer)base.RuntimeSupportProducer;
            }
        }

        /// <summary>
        /// Gets the tables producer.
        /// </summary>
        /// <value>The tables producer.</value>
        public new OracleTablesProducer TablesProducer
        {
            get
            {
                return (OracleTablesProducer)base.TablesProducer;
            }
        }
        #endregion

        #region Overriden Public Properties
        /// <summary>
        /// Gets the default namespace of the extension elements.
        /// </summary>
        /// <value>The namespace of the extension.</value>
        public override string NamespaceUri
        {
            get
            {
                return "http://www.sytara.com/codefluent/producers.oracle/2009/1";
            }
        }

        /// <summary>
        /// Gets the default language name for CodeFluent entities.
        /// </summary>
        /// <value>A language name.</value>
        public override string LanguageName
        {
            get
            {
                return PsqlLanguage;
            }
        }

        /// <summary>
        /// Gets the default table reference seperator.
        /// </summary>
        protected override string DefaultTableRefSeparator
        {
            get
            {
                return "_";
            }
        }

        /// <summary>
        /// Gets the type of the database.
        /// </summary>
        /// <value>The type of the database.</value>
        public override string DatabaseTypeName
        {
            get
            {
                return typeof(Runtime.Database.Management.Oracle.Database).AssemblyQualifiedName;
            }
        }

        /// <summary>
        /// Row version columns are stored as RAW; GetSize pairs this with RowVersionSize, giving
        /// RAW(16).
        /// </summary>
        public override string RowVersionDataType
        {
            get
            {
                return "RAW";
            }
        }

        public override string RowVersionSize
        {
            get
            {
                return "16";
            }
        }
        #endregion

        #region Configuration properties
        /// <summary>
        /// Gets the database.
        /// </summary>
        /// <value>The database.</value>
        [Browsable(false)]
        public new Runtime.Database.Management.Oracle.Database Database
        {
            get
            {
                return (Runtime.Database.Management.Oracle.Database)base.Database;
            }
        }

        /// <summary>
        /// Gets the default size (as a string) for the specified db type.
        /// </summary>
        /// <param name="dbType">Type of the column.</param>
        public virtual string GetSpecifiedDefaultSize(DbType dbType)
        {
            // The attribute name embeds the DbType name, so DbType.String is looked up as
            // "defaultStringSize". Null is returned when the attribute is absent, which GetSize
            // treats as "no configured default".
            return XmlUtilities.GetAttribute(Element, "default" + dbType + "Size", (string)null);
        }
        
        /// <summary>
        /// The raw attribute holds only the inner name; the getter wraps it in PackageNameFormat.
        /// With the defaults, "_UNSPECIFIED" becomes "CF__UNSPECIFIED". The setter stores the value
        /// unwrapped.
        /// </summary>
        public virtual string UnspecifiedPackageName
        {
            get
            {
                var str = XmlUtilities.GetAttribute(Element, "unspecifiedPackageName", "_UNSPECIFIED");
                return string.Format(PackageNameFormat, str);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "unspecifiedPackageName", value);
            }
        }

        /// <summary>
        /// Gets or sets the size of the block of SQL statements to execute when inserting instances to the database.
        /// </summary>
        [DefaultValue(50)]
        public override int SaveInstancesBatchSize
        {
            get
            {
                // Falls back to 50 statements per block when the attribute is missing.
                return XmlUtilities.GetAttribute(Element, "saveInstancesBatchSize", 50);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "saveInstancesBatchSize", value.ToString());
            }
        }

        /// <summary>
        /// Gets a value indicating whether the selector must be generated in "double quotation mark".
        /// </summary>
        [Browsable(false)]
        public virtual bool MustEscapeSelectors
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "escapeSelectors", false);
            }
            set
            {
                // Stored lowercased ("true"/"false") so the attribute text is consistent with the
                // boolean the getter parses.
                XmlUtilities.SetAttribute(Element, "escapeSelectors", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the object must be validated after production.
        /// </summary>
        [DisplayName("Validate Procedures")]
        [DefaultValue(true)]
        [Category("Production")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Description("Determines if procedure body must be validated after production.")]
        [ModelLevel(ModelLevel.Importer)]
        public virtual bool MustValidateProcedures
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "validateProcedures", true);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "validateProcedures", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets or sets the connection string to use at design and production time.
        /// </summary>
        [Editor(typeof(OracleConnectionStringObjectEditor), typeof(UITypeEditor))]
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
        /// Gets or sets the error number for concurrency logic.
        /// </summary>
        public override int ConcurrencyErrorNumber
        {
            get
            {
                // The error number defaults to -20001 when the attribute is absent; the setter
                // stores it as text.
                return XmlUtilities.GetAttribute(Element, "concurrencyErrorNumber", -20001);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "concurrencyErrorNumber", value.ToString());
            }
        }

        /// <summary>
        /// Gets or sets the procedure package name format. "{0}" is the table name.
        /// </summary>
        public virtual string PackageNameFormat
        {
            get
            {
                // A missing or empty attribute both fall back to "CF_{0}"; Initialize measures
                // this same format to limit package name length.
                string packageName = XmlUtilities.GetAttribute(Element, "packageNameFormat", (string)null);
                if (string.IsNullOrEmpty(packageName))
                {
                    packageName = "CF_{0}";
                }
                return packageName;
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "packageNameFormat", value);
            }
        }

        /// <summary>
        /// Returns an unformatted CREATE SEQUENCE template. The lookup order is a table-specific
        /// attribute named "sequenceTextFormat-" plus the table name, then the project-wide
        /// "sequenceTextFormat", then DefaultSequenceTextFormat. Callers fill {0} with the schema
        /// and {1} with the sequence name.
        /// </summary>
        public virtual string GetCreateSequenceText(Table table)
        {
            if (table == null)
                throw new ArgumentNullException("table");

            string sequenceText = XmlUtilities.GetAttribute(Element, "sequenceTextFormat-" + table.Name, (string)null);
            if (string.IsNullOrEmpty(sequenceText))
            {
                sequenceText = XmlUtilities.GetAttribute(Element, "sequenceTextFormat", (string)null);
                if (string.IsNullOrEmpty(sequenceText))
                {
                    sequenceText = DefaultSequenceTextFormat;
                }
            }
            return sequenceText;
        }

        /// <summary>
        /// Missing or empty attribute yields DefaultSequenceNameFormat ("CFS_{0}").
        /// </summary>
        public virtual string SequenceNameFormat
        {
            get
            {
                string sequenceFormat = XmlUtilities.GetAttribute(Element, "sequenceNameFormat", (string)null);
                if (string.IsNullOrEmpty(sequenceFormat))
                    sequenceFormat = DefaultSequenceNameFormat;
                return sequenceFormat;
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "sequenceNameFormat", value);
            }
        }

        public virtual string ParameterNameFormat
        {
            get
            {
                if (_parameterNameFormat == null)
                {
                    // Empty attribute text is treated like a missing one and replaced by "#{0}",
                    // so the cache never holds an empty format.
                    _parameterNameFormat = XmlUtilities.GetAttribute(Element, "parameterNameFormat", (string)null);
                    if (string.IsNullOrEmpty(_parameterNameFormat))
                        _parameterNameFormat = "#{0}";
                }
                return _parameterNameFormat;
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "parameterNameFormat", value);
                // Resetting the cache makes the next read reparse the attribute instead of
                // returning the old value.
                _parameterNameFormat = null;
            }
        }

        public virtual string RuntimePackageName
        {
            get
            {
                // Falls back to DefaultRuntimePackageName ("#Runtime") when the attribute is
                // missing or empty.
                string runtimePackageName = XmlUtilities.GetAttribute(Element, "runtimePackageName", (string)null);
                if (string.IsNullOrEmpty(runtimePackageName))
                    runtimePackageName = DefaultRuntimePackageName;
                return runtimePackageName;
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "runtimePackageName", value);
            }
        }

        /// <summary>
        /// Gets the sql developer editor.
        /// </summary>
        [Editor(typeof(SqlDeveloperEditor), typeof(UITypeEditor))]
        [DisplayName("Sql Developer")]
        [Description("Launch Oracle Sql Developer")]
        [Category("Tools")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [ModelLevel(ModelLevel.Business)]
        public string SqlDev
        {
            // Only a fixed caption is returned; the Editor attribute on this property supplies the
            // launch behaviour.
            get
            {
                return "Click to launch";
            }
        }

        /// <summary>
        /// Schema names used across the project. The set starts with DefaultSchema and then adds
        /// each schema of each store in Project.Stores, and stays cached until Reconfigure.
        /// </summary>
        [Browsable(false)]
        public IEnumerable<string> AllSchemas
        {
            get
            {
                if (_allSchemas == null)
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

        /// <summary>
        /// Designer-facing view of the default schema. The getter returns the raw attribute without
        /// the namespace formatting or database fallback of DefaultSchema, and the setter writes
        /// through DefaultSchema.
        /// </summary>
        [DefaultValue(null)]
        [Category("Production")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [ModelLevel(ModelLevel.Business)]
        [DisplayName("Default Schema")]
        [Description("Defines the default schema to use if it is different than the user defined in the connection string.")]
        public virtual string EditorDefaultSchema
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "defaultSchema", (string)null);
            }
            set
            {
                DefaultSchema = value;
            }
        }

        /// <summary>
        /// Resolves the schema used for generated objects. A configured value is a format string
        /// whose {0} is the project's default namespace, so "{0}_DATA" with namespace "Shop" gives
        /// "Shop_DATA".
        /// </summary>
        [Browsable(false)]
        public virtual string DefaultSchema
        {
            get
            {
                string schema = XmlUtilities.GetAttribute(Element, "defaultSchema", (string)null);
                if (string.IsNullOrEmpty(schema))
                {
                    // Without a configured schema, Database.CurrentSchema is used only when the
                    // database is being updated; otherwise the result stays null or empty and
                    // Produce rejects it.
                    if (MustUpdateDatabase)
                        schema = Database.CurrentSchema;
                }
                else
                {
                    schema = string.Format(Project.Culture, schema, Project.DefaultNamespace);
                }
                return schema;
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "defaultSchema", value);
            }
        }

        /// <summary>
        /// Extra text appended after TIMESTAMP by GetDataType for DbType.Time columns; null or
        /// empty means a bare TIMESTAMP.
        /// </summary>
        public virtual string DefaultTimestampOptions
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "defaultTimestampOptions", (string)null);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "defaultTimestampOptions", value);
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Doubles single quotes so the text can sit inside a PL/SQL string literal: O'Brien
        /// becomes O''Brien. Null passes through unchanged.
        /// </summary>
        public static string EscapeSingleQuote(string text)
        {
            if (text == null)
                return text;
            return text.Replace("'", "''");
        }
        #endregion

        public override string GetDateFunction
        {
            get
            {
                // Replacement for getdate() defaults in GetDefaultValue; defaults to SYSDATE.
                return XmlUtilities.GetAttribute(Element, "getDateFunction", "SYSDATE");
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
                // Replacement for getutcdate() defaults in GetDefaultValue.
                return XmlUtilities.GetAttribute(Element, "getUtcDateFunction", "SYS_EXTRACT_UTC(SYSTIMESTAMP)");
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "getUtcDateFunction", value);
            }
        }

        /// <summary>
        /// Creates a script producer.
        /// </summary>
        /// <param name="scriptType">Type of the script to generate.</param>
        /// <returns>A producer.</returns>
        protected override SubDatabaseProducer CreateProducerInstance(ScriptType scriptType)
        {
            // Maps each script type to its Oracle sub-producer. The typed properties above cast to
            // these exact types, so a mapping change here must match them. Unlisted types go to
            // the base implementation.
            if (scriptType == ScriptType.Tables)
                return new OracleTablesProducer(this);
            if (scriptType == ScriptType.Procedures)
                return new OracleProceduresProducer(this);
            if (scriptType == ScriptType.Schemas)
                return new OracleSchemasProducer(this);
            if (scriptType == ScriptType.Views)
                return new OracleViewsProducer(this);
            if (scriptType == ScriptType.Instances)
                return new OracleInstancesProducer(this);
            if (scriptType == ScriptType.RuntimeSupport)
                return new OracleRuntimeSupportProducer(this);
            if (scriptType == ScriptType.Relations)
                return new OracleRelationsProducer(this);
            return base.CreateProducerInstance(scriptType);
        }

        #region Pl/Sql
        /// <summary>
        /// Emits one anonymous PL/SQL block that runs the statement dynamically. For "DROP SEQUENCE
        /// S" with eatExceptions true the output is: BEGIN EXECUTE IMMEDIATE 'DROP SEQUENCE S';
        /// EXCEPTION WHEN OTHERS THEN NULL; END; followed by a line break.
        /// </summary>
        public void WriteExecuteImmediate(IndentedTextWriter writer, bool eatExceptions, string statement)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            if (statement == null)
                throw new ArgumentNullException("statement");

            writer.Write("BEGIN ");
            WriteExecuteImmediate(writer);
            writer.Write("'");
            // The statement becomes a quoted literal, so embedded single quotes must be doubled or
            // the literal would end early.
            writer.Write(EscapeSingleQuote(statement));
            writer.Write("';");

            // The handler swallows every error raised by the statement, so the block succeeds even
            // when, for example, the object to drop does not exist.
            if (eatExceptions)
            {
                WriteExceptionWhenOthers(writer);
            }

            writer.WriteLine(" END;");
        }


        public void WriteExecuteImmediate(IndentedTextWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            writer.Write("EXECUTE IMMEDIATE ");
        }

        /// <summary>
        /// Writes the swallow-all handler and then the inherited WriteEnd terminator, closing a
        /// block the caller has already opened.
        /// </summary>
        public void WriteExceptionWhenOthersEnd(IndentedTextWriter writer)
        {
            WriteExceptionWhenOthers(writer);
            WriteEnd(writer);
        }

        public void WriteExceptionWhenOthers(IndentedTextWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            writer.Write(" EXCEPTION WHEN OTHERS THEN NULL;");
        }
        #endregion
        /// <summary>
        /// Gety column size as a string.
        /// </summary>
        /// <param name="column">Column instance.</param>
        /// <returns>A string representing size of the colum or null if there is not.</returns>
        public override string GetSize(Column column)
        {
            if (column == null)
                throw new ArgumentNullException("column");

            // Row version columns skip all other rules and take RowVersionSize ("16") whenever
            // that size is non-empty.
            if (column.IsRowVersion && !string.IsNullOrEmpty(RowVersionSize))
                return RowVersionSize;

            string size = base.GetSize(column);
            if (size != null) 
            {
                // A model size of "0" on a numeric type means "unspecified", so the type's fixed
                // precision is used instead; Int32 gives "10" and Decimal gives null, leaving
                // NUMBER without precision.
                if (IsNumber(column.DbType))
                {
                    if (size == "0")
                        return GetFixedSize(column.DbType);
                }
                
                // Computes the Oracle type again to find LOB types: CLOB, NCLOB and BLOB all
                // contain "lob" after the first character. Oracle LOB columns take no size, so
                // none is returned even when the model gives one.
                string dataType = GetDataType(column.Property, column.DbType, column.Size, false);
                // not handled by Oracle
                if ((dataType != null) && (dataType.IndexOf("lob", StringComparison.OrdinalIgnoreCase) > 0))
                    return null;

                return size;
            }

            // With no model size, a per-type default from the element (for example
            // "defaultStringSize") wins over the built-in fixed sizes.
            string defaultSize = GetSpecifiedDefaultSize(column.DbType);
            if (defaultSize != null)
                return defaultSize;

            // Guid maps to RAW and numbers map to NUMBER, both with built-in widths; any other
            // type without a size returns null.
            if (column.DbType == DbType.Guid || IsNumber(column.DbType))
                return GetFixedSize(column.DbType);

            return null;
        }

        #region Private Methods
        /// <summary>
        /// Decides which DbTypes are stored as NUMBER by GetDataType. Boolean is included, so it
        /// becomes NUMBER(1); Double and Single are not, and map to binary floating types.
        /// </summary>
        public virtual bool IsNumber(DbType dbType)
        {
            switch (dbType)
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

        /// <summary>
        /// Gets the fixed size of a data type.
        /// </summary>
        /// <param name="dbType">DataType.</param>
        /// <returns>Size.</returns>
        public virtual string GetFixedSize(DbType dbType)
        {
            // Sizes are decimal digit counts large enough for each type's range: 255 needs 3
            // digits, 2147483647 needs 10, and 18446744073709551615 needs 20. Currency uses
            // "19,4", meaning precision 19 and scale 4.
            switch (dbType)
            {
                case DbType.Boolean:
                    return "1";
                case DbType.Byte:
                case DbType.SByte:
                    return "3";
                case DbType.Currency:
                    // There is no SMALLMONEY data type for Oracle.
                    return "19,4";
                case DbType.Decimal:
                    return null;
                case DbType.Guid:
                    return "16";
                case DbType.Int16:
                case DbType.UInt16:
                    return "5";
                case DbType.Int32:
                case DbType.UInt32:
                    return "10";
                case DbType.Int64:
                case DbType.UInt64:
                    return "20";
            }
            return null;
        }

        /// <summary>
        /// Lists the Oracle types that take a length in parentheses; the comparison is
        /// case-insensitive through ToUpperInvariant.
        /// </summary>
        public override bool HasWidth(string dataType)
        {
            if (dataType == null)
                throw new ArgumentNullException("dataType");

            switch (dataType.ToUpperInvariant())
            {
                case "CHAR":
                case "NCHAR":
                case "VARCHAR2":
                case "NVARCHAR2":
                case "RAW":
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Every character except the double quote is accepted; the start and part rules are
        /// identical here.
        /// </summary>
        protected override bool IsValidIdentifierPart(char c)
        {
            return c != '"';
        }

        protected override bool IsValidIdentifierStart(char c)
        {
            return c != '"';
        }

        /// <summary>
        /// Wraps the name in double quotes after replacing any embedded double quote with an
        /// underscore, so a"b becomes "a_b" and cannot end the quoted identifier early.
        /// </summary>
        public override string EscapeIdentifier(string identifier)
        {
            if (identifier == null)
                return identifier;
            return "\"" + identifier.Replace("\"", "_") + "\"";
        }

        /// <summary>
        /// Names shorter than 30 characters are kept. Longer names, and names of exactly 30, become
        /// their first 26 characters plus a 4-digit uppercase hex CRC-16 of the full name, giving
        /// 30 characters. The hash keeps two long names with the same 26-character prefix distinct
        /// unless their CRCs also match.
        /// </summary>
        public static string NormalizeProcedureName(string name)
        {
            if (name == null)
                return name;
            if (name.Length < 30)
                return name;
            // 4 chars shorter + 4 chars CRC = 30
            return name.Substring(0, 26) + Crc16.Compute(name).ToString("X4");
        }

        #endregion

        public override string GetDefaultValue(Column column)
        {
            if (column == null)
                throw new ArgumentNullException("column");

            // Substring matching replaces the whole default with the configured date function
            // whenever getdate() or getutcdate() appears anywhere in it. The two checks cannot
            // overlap, because "getutcdate()" does not contain "getdate()".
            string value = base.GetDefaultValue(column);
            if (value.IndexOf("getdate()", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return GetDateFunction;
            }
            if (value.IndexOf("getutcdate()", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return GetUtcDateFunction;
            }
            return value;
        }

        public override string ChangeType(string dataType, string value)
        {
            // Only the exact, case-sensitive type name "NUMBER" gets boolean conversion. Because
            // the checks are prefix-based, "yes" or "Y" gives "1" and "no" or "nope" gives "0",
            // while "true" and "false" must match exactly apart from case.
            if ((value != null) && (dataType == "NUMBER"))
            {
                if (value.StartsWith("y", StringComparison.OrdinalIgnoreCase)) // yes
                    return "1";
                if (value.StartsWith("n", StringComparison.OrdinalIgnoreCase)) // no
                    return "0";
                if (String.Compare(value, "false", StringComparison.OrdinalIgnoreCase) == 0)
                    return "0";
                if (String.Compare(value, "true", StringComparison.OrdinalIgnoreCase) == 0)
                    return "1";
            }
            return base.ChangeType(dataType, value);
        }

        /// <summary>
        /// Gets the runtime context to use to query the database.
        /// </summary>
        /// <returns>A runtime context.</returns>
        public override GalreToContext GetInstancesContext()
        {
            // Uses the context of this producer's store, or the project's default store when none
            // is set.
            GalreToContext context = GalreToContext.Get(Store != null ? Store.Name : Project.DefaultStore.Name);

            context.Configuration.PersistenceTypeName = "oracle";
            // The connection string is normalized before being stored, and ResetConnection is
            // called after the new string is set.
            context.Persistence.ConnectionString = Runtime.Database.Management.Oracle.Database.NormalizeConnectionString(ConnectionString);
            context.Persistence.ResetConnection();

            return context;
        }

        /// <summary>
        /// Gets the database data type for the property.
        /// </summary>
        /// <param name="typedObject">Type from which base type (data type) inforamtion are extracted.</param>
        /// <param name="size">Size of the data type.</param>
        /// <param name="isArray">Indicates if the data type is an array.</param>
        /// <returns>A data type.</returns>
        public override string GetDataType(ITypedObject typedObject, DbType dbType, int size, bool isArray)
        {
            // Type resolution runs in this order: char and XML properties first, then the numeric
            // family, then DbType cases, then a binary fallback.
            if (typedObject != null)
            {
                Property property = GetPropertyFromTypedObject(typedObject);
                // A single char becomes CHAR, or NCHAR when the property is persisted as Unicode.
                if (typedObject.ClrFullTypeName == typeof(char).FullName)
                {
                    if ((property != null) && property.IsPersistenceUnicode)
                        return "NCHAR";
                    return "CHAR";
                }

                if (IsXmlType(typedObject))
                {
                    return "XMLType";
                }
            }

            if (IsNumber(dbType))
            {
                return "NUMBER";
            }

            switch (dbType)
            {
                case DbType.Date:
                    return "DATE";

                case DbType.DateTime:
                case DbType.DateTime2:
                case DbType.DateTimeOffset:
                    // All date-time variants map to DATE, so the time-zone offset of
                    // DateTimeOffset is not kept in the column type.
                    return "DATE";

                case DbType.Time:

                    if (string.IsNullOrEmpty(DefaultTimestampOptions))
                        return "TIMESTAMP";
                    return "TIMESTAMP " + DefaultTimestampOptions;

                case DbType.Double:
                    return "BINARY_DOUBLE";

                case DbType.Guid:
                    return "RAW";

                case DbType.Single:
                    return "BINARY_FLOAT";

                case DbType.AnsiString:
                case DbType.AnsiStringFixedLength:
                    if (isArray)
                        return "VARCHAR2";
                    // Arrays always stay VARCHAR2. Otherwise, a size over 4000 switches to CLOB,
                    // so 4001 gives CLOB and 4000 gives VARCHAR2.
                    if (size > 4000)
                        return "CLOB";
                    return "VARCHAR2";

                case DbType.String:
                case DbType.StringFixedLength:
                    if (isArray)
                        return "NVARCHAR2";
                    // The Unicode threshold is 2000, half the ANSI limit, so a size of 2001
                    // becomes NCLOB.
                    if (size > 2000)
                        return "NCLOB";
                    return "NVARCHAR2";

                case DbType.Object:
                    return "BLOB";
            }
            // Remaining types, such as binary data, become BLOB above 2000 bytes and RAW
            // otherwise.
            if (size > 2000)
                return "BLOB";
            return "RAW";
        }

        public override bool PreventsDistinct(Column column)
        {
            // Uses the same LOB detection as GetSize, so a CLOB, NCLOB or BLOB column prevents
            // DISTINCT before the base rules are consulted.
            string dataType = GetDataType(column.Property, column.DbType, column.Size, false);
            // not handled by Oracle
            if ((dataType != null) && (dataType.IndexOf("lob", StringComparison.OrdinalIgnoreCase) > 0))
                return true;
            return base.PreventsDistinct(column);
        }

        public override void RunScript(Stream stream)
        {
            try
            {
                base.RunScript(stream);
            }
            catch (GalreToRuntimeDatabaseException e)
            {
                // Only execute-statement errors are wrapped in the Oracle exception type; other
                // codes are rethrown unchanged with their original stack trace.
                if (!GalreToRuntimeDatabaseException.IsExecuteStatementErrorCode(e.Code))
                    throw;
                throw new GalreToOracleException(e);
            }
        }

        public override void RunScript(string filePath)
        {
            try
            {
                base.RunScript(filePath);
            }
            catch (GalreToRuntimeDatabaseException e)
            {
                if (!GalreToRuntimeDatabaseException.IsExecuteStatementErrorCode(e.Code))
                    throw;
                throw new GalreToOracleException(e);
            }
        }

        public override void Produce()
        {
            // Generated scripts need a schema, so production stops here when neither the attribute
            // nor the database fallback supplied one.
            if (string.IsNullOrEmpty(DefaultSchema))
                throw new GalreToOracleException(SR.GetString("defaultSchemaUnspecified"));

            // Publishes the resolved schema as the "DefaultSchema" parameter value before the base
            // production runs.
            RaiseParameterValue("DefaultSchema", DefaultSchema);

            base.Produce();
        }

        public override string WriterNewLine
        {
            get
            {
                // otherwise sql/plus does not work!
                return "\n";
            }
        }

        public override string GetHelpUrl(object node)
        {
            // The same help page is returned for every node.
            return "StandardProducers_OracleProducer.html";
        }

        public override INameTransformer NameTransformer
        {
            get
            {
                if (_nameTransformer == null)
                {
                    _nameTransformer = new OracleNameTransformer();
                }
                return _nameTransformer;
            }
        }

        protected override void RunScript(ScriptFile file, bool prefixed)
        {
            try
            {
                base.RunScript(file, prefixed);

                // Procedure validation runs inside the try, so a validation failure that is an
                // execute-statement error is wrapped with the script path like a script error.
                if (file.Descriptor.ScriptType == ScriptType.Procedures && MustValidateProcedures)
                    ProceduresProducer.ValidateProcedures();
            }
            catch (GalreToRuntimeDatabaseException e)
            {
                if (!GalreToRuntimeDatabaseException.IsExecuteStatementErrorCode(e.Code))
                    throw;

                // For schema scripts, the Oracle code is read from the inner exception; this one
                // code is ignored, and the rest of that script file is not run.
                if (file.Descriptor.ScriptType == ScriptType.Schemas)
                {
                    int n = GalreToRuntimeOracleException.GetCode(e.InnerException);    
                    if (n == -1920) // User already exists
                        return;
                }

                // The outer exception names the failing script file, and the inner one wraps the
                // original database error.
                throw new GalreToOracleException(SR.GetString("scriptError", file.FilePath), new GalreToOracleException(e));
            }
        }
    }
}
