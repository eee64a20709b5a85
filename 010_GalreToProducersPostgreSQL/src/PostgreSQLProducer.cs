/*
 * Configures PostgreSQL script generation for the database producer. Each setting is an attribute
 * on the producer's XML element, with a fallback default when the attribute is absent. Script work
 * is handed to a PostgreSQL sub-producer picked per script type. Identifiers are quoted and
 * shortened, and DbType values are mapped to PostgreSQL column types. The parameter name format is
 * the only cached setting: Reconfigure and its setter clear the cache, and Initialize reads it to
 * fill the cache.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;

using GalreTo.Model;
using GalreTo.Model.Code;
using GalreTo.Model.Common;
using GalreTo.Model.Design;
using GalreTo.Model.Persistence;
using GalreTo.Producers.Database;
using GalreTo.Runtime.PostgreSQL;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Producers.PostgreSQL
{
    /// <summary>
    /// Produces PostgreSQL databases: schemas, tables, relations, views, PL/pgSQL procedures and
    /// instances.
    /// </summary>
    [DefaultProperty("EditorTargetDirectory"), Category("Persistence Layer Producers")]
    [Producer(Constants.PostgreSQLProducerNamespaceUri, Constants.PostgreSQLProducerNamespacePrefix), DisplayName("PostgreSQL")]
    public class PostgreSQLProducer : DatabaseProducer, IProjectInitializeNode
    {
        /// <summary>
        /// The PostgreSQL body language name.
        /// </summary>
        public const string PostgreSQLLanguage = "postgresql";

        /// <summary>
        /// PostgreSQL truncates identifiers longer than 63 bytes.
        /// </summary>
        public const int MaxObjectLength = 63;

        /// <summary>
        /// Created on the first read of NameTransformer and then reused. Reconfigure does not clear
        /// it, so one transformer serves the producer's whole life.
        /// </summary>
        private INameTransformer _nameTransformer;
        /// <summary>
        /// Cached value of ParameterNameFormat. Null means the next read takes it from the element
        /// again, so Reconfigure and the setter reset it to null.
        /// </summary>
        private string _parameterNameFormat;

        /// <summary>
        /// Reading ParameterNameFormat here also fills its cache. With the default "p_{0}",
        /// formatting an empty name gives "p_", which is 2 characters long, so the project's limit
        /// is 63 - 2 = 61.
        /// </summary>
        void IProjectInitializeNode.Initialize(Project project)
        {
            if (project == null)
                throw new ArgumentNullException("project");

            // Generated parameter names must still fit the identifier limit once the format's
            // prefix and suffix are added.
            project.MaxParameterNameLength = MaxIdentifierLength - string.Format(ParameterNameFormat, string.Empty).Length;
        }

        /// <summary>
        /// The base reconfiguration runs first. Then the cached format is dropped, so the next read
        /// sees the element's current attribute.
        /// </summary>
        protected override void Reconfigure()
        {
            base.Reconfigure();
            _parameterNameFormat = null;
        }

        public override string NamespaceUri
        {
            get { return Constants.PostgreSQLProducerNamespaceUri; }
        }

        public override string LanguageName
        {
            get { return PostgreSQLLanguage; }
        }

        public override string DatabaseTypeName
        {
            get { return typeof(GalreTo.Runtime.PostgreSQL.Management.Database).AssemblyQualifiedName; }
        }

        public override int MaxIdentifierLength
        {
            get { return MaxObjectLength; }
        }

        public override INameTransformer NameTransformer
        {
            get
            {
                if (_nameTransformer == null)
                    _nameTransformer = new PostgreSQLNameTransformer();
                return _nameTransformer;
            }
        }

        /// <summary>
        /// A row version is stored as raw bytes. BYTEA takes no length, so RowVersionSize is null.
        /// </summary>
        public override string RowVersionDataType
        {
            get { return "BYTEA"; }
        }

        public override string RowVersionSize
        {
            get { return null; }
        }

        /// <summary>
        /// Hides the base property with the PostgreSQL management type. The cast throws
        /// InvalidCastException if the base database is of another type.
        /// </summary>
        [Browsable(false)]
        public new GalreTo.Runtime.PostgreSQL.Management.Database Database
        {
            get { return (GalreTo.Runtime.PostgreSQL.Management.Database)base.Database; }
        }

        /// <summary>
        /// The cast holds because CreateProducerInstance returns a PostgreSQLTablesProducer for
        /// ScriptType.Tables. Changing that factory breaks this property, and the same applies to
        /// ProceduresProducer.
        /// </summary>
        public new PostgreSQLTablesProducer TablesProducer
        {
            get { return (PostgreSQLTablesProducer)base.TablesProducer; }
        }

        public new PostgreSQLProceduresProducer ProceduresProducer
        {
            get { return (PostgreSQLProceduresProducer)base.ProceduresProducer; }
        }

        /// <summary>
        /// Each handled script type gets a PostgreSQL sub-producer built around this producer. Any
        /// other script type falls through to the base factory.
        /// </summary>
        protected override SubDatabaseProducer CreateProducerInstance(ScriptType scriptType)
        {
            switch (scriptType)
            {
                case ScriptType.Tables:
                    return new PostgreSQLTablesProducer(this);
                case ScriptType.Procedures:
                    return new PostgreSQLProceduresProducer(this);
                case ScriptType.Views:
                    return new PostgreSQLViewsProducer(this);
                case ScriptType.Instances:
                    return new PostgreSQLInstancesProducer(this);
                case ScriptType.Schemas:
                    return new PostgreSQLSchemasProducer(this);
                case ScriptType.RuntimeSupport:
                    return new PostgreSQLRuntimeSupportProducer(this);
            }
            return base.CreateProducerInstance(scriptType);
        }

        /// <summary>
        /// The difference scripts compare the model with the live database: they are written
        /// only when the producer updates the database.
        /// </summary>
        protected override string ProduceScript(ScriptType scriptType, ScriptSubType subType)
        {
            // A difference script compares against the live database, so it is skipped (null)
            // unless MustUpdateDatabase is set. All other subtypes go to the base.
            if (subType == ScriptSubType.Difference && !MustUpdateDatabase)
                return null;

            return base.ProduceScript(scriptType, subType);
        }

        #region Configuration

        [DisplayName("Target Version"), Description("Determines the target PostgreSQL server version (for example 9.0)."), Category("Script Generation"), DefaultValue("9.0")]
        public virtual Version TargetVersion
        {
            get
            {
                // A missing, empty or unparsable attribute gives 9.0. For example, "9.6" parses to
                // version 9.6, while "nine" falls back to 9.0.
                string text = XmlUtilities.GetAttribute(Element, "targetVersion", (string)null);
                Version version;
                if (string.IsNullOrEmpty(text) || !Version.TryParse(text, out version))
                    return new Version(9, 0);
                return version;
            }
            // A null value is passed on as null attribute text. Any other value is stored through
            // Version.ToString, for example "9.6".
            set { XmlUtilities.SetAttribute(Element, "targetVersion", value == null ? null : value.ToString()); }
        }

        [DisplayName("Default Schema"), Description("The schema of objects that have none."), Category("Script Generation"), DefaultValue("public")]
        public virtual string DefaultSchema
        {
            // Objects with no schema of their own are placed in "public" unless the attribute
            // names another schema.
            get { return XmlUtilities.GetAttribute(Element, "defaultSchema", "public"); }
            set { XmlUtilities.SetAttribute(Element, "defaultSchema", value); }
        }

        [DisplayName("Parameter Name Format"), Description("Format of procedure parameter names ({0} is the name)."), Category("Script Generation"), DefaultValue("p_{0}")]
        public virtual string ParameterNameFormat
        {
            get
            {
                if (_parameterNameFormat == null)
                {
                    _parameterNameFormat = XmlUtilities.GetAttribute(Element, "parameterNameFormat", (string)null);
                    // An empty attribute counts as unset here and also gets "p_{0}". With that
                    // default, a parameter named id becomes "p_id".
                    if (string.IsNullOrEmpty(_parameterNameFormat))
                        _parameterNameFormat = "p_{0}";
                }
                return _parameterNameFormat;
            }
            set
            {
                // Clearing the cache makes the next get read the attribute that was just written.
                XmlUtilities.SetAttribute(Element, "parameterNameFormat", value);
                _parameterNameFormat = null;
            }
        }

        [DisplayName("Sequence Name Format"), Description("Format of sequence names ({0} is the table name, {1} the column name)."), Category("Script Generation"), DefaultValue("{0}_{1}_seq")]
        public virtual string SequenceNameFormat
        {
            // {0} is the table name and {1} the column name. For example, table "orders" and
            // column "id" give "orders_id_seq".
            get { return XmlUtilities.GetAttribute(Element, "sequenceNameFormat", "{0}_{1}_seq"); }
            set { XmlUtilities.SetAttribute(Element, "sequenceNameFormat", value); }
        }

        [DisplayName("Explicit Casts"), Description("Determines whether column type changes are written with an explicit USING cast."), Category("Script Generation"), DefaultValue(true)]
        public virtual bool ExplicitCasts
        {
            get { return XmlUtilities.GetAttribute(Element, "explicitCasts", true); }
            // Booleans are stored through bool.ToString, as "True" or "False".
            set { XmlUtilities.SetAttribute(Element, "explicitCasts", value.ToString()); }
        }

        [DisplayName("Drop Unknown Tables"), Description("Determines whether tables of the database that the model doesn't know are dropped."), Category("Script Generation"), DefaultValue(false)]
        public virtual bool DropUnknownTables
        {
            get { return XmlUtilities.GetAttribute(Element, "dropUnknownTables", false); }
            set { XmlUtilities.SetAttribute(Element, "dropUnknownTables", value.ToString()); }
        }

        [DisplayName("Drop Deleted Properties"), Description("Determines whether columns of properties removed from the model are dropped."), Category("Script Generation"), DefaultValue(false)]
        public virtual bool DropDeletedProperties
        {
            get { return XmlUtilities.GetAttribute(Element, "dropDeletedProperties", false); }
            set { XmlUtilities.SetAttribute(Element, "dropDeletedProperties", value.ToString()); }
        }

        [DisplayName("Create Get Guid Function"), Description("Determines whether the uuid generator function is created."), Category("Script Generation"), DefaultValue(true)]
        public virtual bool CreateGetGuidFunction
        {
            get { return XmlUtilities.GetAttribute(Element, "createGetGuidFunction", true); }
            set { XmlUtilities.SetAttribute(Element, "createGetGuidFunction", value.ToString()); }
        }

        [DisplayName("Create Get Binary Guid Function"), Description("Determines whether the binary uuid function is created."), Category("Script Generation"), DefaultValue(true)]
        public virtual bool CreateGetBinaryGuidFunction
        {
            get { return XmlUtilities.GetAttribute(Element, "createGetBinaryGuidFunction", true); }
            set { XmlUtilities.SetAttribute(Element, "createGetBinaryGuidFunction", value.ToString()); }
        }

        public virtual string GetGuidFunction
        {
            get { return XmlUtilities.GetAttribute(Element, "getGuidFunction", "public.uuid_generate_v4()"); }
            set { XmlUtilities.SetAttribute(Element, "getGuidFunction", value); }
        }

        public virtual string GetBinaryGuidFunction
        {
            get { return XmlUtilities.GetAttribute(Element, "getBinaryGuidFunction", "public.cf_binary_uuid()"); }
            set { XmlUtilities.SetAttribute(Element, "getBinaryGuidFunction", value); }
        }

        public override string GetDateFunction
        {
            get { return XmlUtilities.GetAttribute(Element, "getDateFunction", "LOCALTIMESTAMP"); }
            set { XmlUtilities.SetAttribute(Element, "getDateFunction", value); }
        }

        public override string GetUtcDateFunction
        {
            get { return XmlUtilities.GetAttribute(Element, "getUtcDateFunction", "(CURRENT_TIMESTAMP AT TIME ZONE 'UTC')"); }
            set { XmlUtilities.SetAttribute(Element, "getUtcDateFunction", value); }
        }

        #endregion

        #region Names and types

        /// <summary>
        /// Quotes an identifier, shortened to the identifier limit the way the runtime does.
        /// </summary>
        public override string EscapeIdentifier(string identifier)
        {
            // Always quotes; for example, name becomes "name" wrapped in double quotes after
            // shortening.
            return EscapeIdentifier(identifier, true);
        }

        /// <summary>
        /// Shortens an identifier the way the runtime does; quoted when <paramref name="quote"/>
        /// is true (false gives the name as the catalog stores it).
        /// </summary>
        public virtual string EscapeIdentifier(string identifier, bool quote)
        {
            // A null identifier passes through as null, quoted or not.
            if (identifier == null)
                return null;

            // Strips one pair of surrounding double quotes, so an identifier that is already
            // quoted is not quoted twice. A single double-quote character has length 1 and is kept
            // as it is.
            if (identifier.Length > 1 && identifier.StartsWith("\"") && identifier.EndsWith("\""))
                identifier = identifier.Substring(1, identifier.Length - 2);

            // The name is shortened first. Any double quote still inside is then turned into an
            // underscore, so the added quotes stay balanced. For example, a"b becomes a_b, and
            // then "a_b" when quoted.
            identifier = CodeFluentPostgreSQLPersistenceHook.NormalizeIdentifier(identifier).Replace("\"", "_");
            return quote ? "\"" + identifier + "\"" : identifier;
        }

        public override bool HasWidth(string dataType)
        {
            if (dataType == null)
                throw new ArgumentNullException("dataType");

            // The comparison is in upper case, so "varchar" matches too. Only character types take
            // a width. A null type throws instead of returning false.
            switch (dataType.ToUpperInvariant())
            {
                case "CHAR":
                case "VARCHAR":
                case "CHARACTER":
                case "CHARACTER VARYING":
                    return true;
                default:
                    return false;
            }
        }

        public override string GetDataType(ITypedObject typedObject, DbType dbType, int size, bool isArray)
        {
            // These CLR type checks win over dbType. For example, a char property gives CHAR even
            // when its DbType is String, and a TimeSpan gives INTERVAL.
            if (typedObject != null)
            {
                if (typedObject.ClrFullTypeName == typeof(char).FullName)
                    return "CHAR";
                if (typedObject.ClrFullTypeName == typeof(TimeSpan).FullName)
                    return "INTERVAL";
                if (IsXmlType(typedObject))
                    return "XML";
            }

            switch (dbType)
            {
                case DbType.Boolean:
                    return "BOOLEAN";
                // A signed or unsigned byte widens to the smallest available integer type,
                // SMALLINT.
                case DbType.Byte:
                case DbType.SByte:
                case DbType.Int16:
                    return "SMALLINT";
                // Each unsigned type moves up one size so its full range fits. UInt16 can reach
                // 65535, which exceeds SMALLINT's 32767, so it becomes INTEGER. UInt64 exceeds
                // BIGINT, so it becomes NUMERIC.
                case DbType.UInt16:
                case DbType.Int32:
                    return "INTEGER";
                case DbType.UInt32:
                case DbType.Int64:
                    return "BIGINT";
                case DbType.UInt64:
                case DbType.Decimal:
                case DbType.VarNumeric:
                case DbType.Currency:
                    return "NUMERIC";
                case DbType.Single:
                    return "REAL";
                case DbType.Double:
                    return "DOUBLE PRECISION";
                case DbType.Date:
                    return "DATE";
                case DbType.Time:
                    return "TIME";
                case DbType.DateTime:
                case DbType.DateTime2:
                    return "TIMESTAMP";
                case DbType.DateTimeOffset:
                    return "TIMESTAMP WITH TIME ZONE";
                case DbType.Guid:
                    return "UUID";
                case DbType.Binary:
                case DbType.Object:
                    return "BYTEA";
                case DbType.Xml:
                    return "XML";
                case DbType.AnsiStringFixedLength:
                case DbType.StringFixedLength:
                    return "CHAR";
                case DbType.AnsiString:
                case DbType.String:
                    // unbounded strings are TEXT
                    if (isArray || size <= 0 || size == int.MaxValue)
                        return "TEXT";
                    // A bounded string gives plain VARCHAR with no length here. For example, size
                    // 50 gives VARCHAR, while size 0, -1, int.MaxValue or an array gives TEXT.
                    return "VARCHAR";
            }
            // Every named DbType member is handled above, so this is reached only for a numeric
            // value outside the enumeration.
            throw new NotSupportedException();
        }

        #endregion
    }
}
