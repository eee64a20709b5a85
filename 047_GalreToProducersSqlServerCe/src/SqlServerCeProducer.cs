using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Data;

using GalreTo.Model;
using GalreTo.Model.Common.Naming;
using GalreTo.Model.Design;
using GalreTo.Model.Persistence;
using GalreTo.Producers.Database;
using GalreTo.Runtime.SqlServerCe.Management;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Producers.SqlServerCe
{
    /// <summary>
    /// Represents a database producer that generates SQL code for SqlServerCe.
    /// </summary>
    [Producer(Constants.SqlServerCeProducerNamespaceUri, Constants.SqlServerCeProducerNamespacePrefix)]
    [Category("Persistence Layer Producers")]
    [DisplayName("SQL Server CE")]
    public class SqlServerCeProducer : DatabaseProducer
    {
        /// <summary>
        /// The maximum size of a column.
        /// </summary>
        public const int MaxColumnSize = 4000;

        /// <summary>
        /// The SQL language name.
        /// </summary>
        public const string CeSqlLanguage = "cesql";

        /// <summary>
        /// Produces the script for a given type, or nothing if the type is not supported.
        /// </summary>
        /// <param name="scriptType">The script type to produce.</param>
        /// <param name="subType">Provides info about the requested script type.</param>
        /// <returns>The produced script, or null if no script should be generated.</returns>
        protected override string ProduceScript(ScriptType scriptType, ScriptSubType subType)
        {
            // Returning null for these script types means no script is generated, since the engine
            // has no schemas, views, functions or stored procedures.
            switch (scriptType)
            {
                case ScriptType.Schemas:
                case ScriptType.Views:
                case ScriptType.Procedures:
                    return null;
            }
            // Every other script type falls through to the base producer's default generation.
            return base.ProduceScript(scriptType, subType);
        }

        /// <summary>
        /// the namespace URI for this slot.
        /// </summary>
        public override string NamespaceUri => Constants.SqlServerCeProducerNamespaceUri;

        /// <summary>
        /// Returns the maximum length of an identifier.
        /// </summary>
        public override int MaxIdentifierLength => 128;

        /// <summary>
        /// Returns the emulator name (qualifier string).
        /// </summary>
        public override string EmulatorName => nameof(SqlServerCe);

        /// <summary>
        /// Returns the name of the language.
        /// </summary>
        public override string LanguageName => CeSqlLanguage;

        /// <summary>
        /// Returns the name of the database.
        /// </summary>
        public override string DatabaseTypeName => typeof(GalreTo.Runtime.SqlServerCe.Management.Database).AssemblyQualifiedName;

        /// <summary>
        /// Gets or sets the target SQL Server CE version.
        /// </summary>
        public virtual TargetVersion TargetVersion
        {
            // When the attribute is absent the getter yields TargetVersion.Default, which is Ce35,
            // so row-version columns are emitted unless another version is set.
            get { return XmlUtilities.GetAttribute(Element, "targetVersion", TargetVersion.Default); }
            set { XmlUtilities.SetAttribute(Element, "targetVersion", value.ToString()); }
        }

        /// <summary>
        /// Creates an instance of a producer for a given script type.
        /// </summary>
        /// <param name="scriptType">The script type.</param>
        /// <returns>An instance of a producer for a given script type.</returns>
        protected override SubDatabaseProducer CreateProducerInstance(ScriptType scriptType)
        {
            // Only tables and relations get engine-specific sub-producers; every other script type
            // uses the base implementation.
            switch (scriptType)
            {
                case ScriptType.Tables:
                    return new SqlServerCeTablesProducer(this);
                case ScriptType.Relations:
                    return new SqlServerCeRelationsProducer(this);
            }
            return base.CreateProducerInstance(scriptType);
        }

        /// <summary>
        /// Writes the beginning of the generated script.
        /// </summary>
        /// <param name="writer">The text writer to write.</param>
        public override void WriteBegin(IndentedTextWriter writer)
        {
        }

        /// <summary>
        /// Writes the end of the generated script.
        /// </summary>
        /// <param name="writer">The text writer to write.</param>
        public override void WriteEnd(IndentedTextWriter writer)
        {
        }

        /// <summary>
        /// Gets the data type for RowVersion.
        /// </summary>
        public override string RowVersionDataType
        {
            get
            {
                // Each flag test is a bitwise check, so a combined value such as Ce35SP1 (12)
                // still matches. Ce30 and Ce31 alone yield null, meaning there is no row-version
                // type for them.
                if ((TargetVersion & TargetVersion.Ce35) == TargetVersion.Ce35 || (TargetVersion & TargetVersion.Ce40) == TargetVersion.Ce40)
                    return "rowversion";
                return null;
            }
        }

        /// <summary>
        /// Produces the script.
        /// </summary>
        public override void Produce()
        {
            // The base production runs first, then the target version is raised as a parameter so
            // the chosen engine version can be told apart.
            base.Produce();
            // to get distinguished Ce type in Project
            RaiseParameterValue("TargetVersion", TargetVersion);
        }

        /// <summary>
        /// Indicates whether this type has a width.
        /// </summary>
        /// <param name="dataType">The data type to test.</param>
        /// <returns>true if this type has a width.</returns>
        public override bool HasWidth(string dataType)
        {
            // The type name is lowered with the invariant culture before matching, so "NVarChar"
            // and "nvarchar" are treated alike.
            if (dataType == null)
                throw new ArgumentNullException(nameof(dataType));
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
        /// Gets the data type of a given db type.
        /// </summary>
        /// <param name="typedObject">Represents a typed object whose data type is analyzed.</param>
        /// <param name="dbType">The database type.</param>
        /// <param name="size">The size.</param>
        /// <param name="isArray">Indicates whether the object is an array.</param>
        /// <returns>The data type name associated with the given db type.</returns>
        public override string GetDataType(ITypedObject typedObject, DbType dbType, int size, bool isArray)
        {
            // A CLR char property always maps to nchar, whatever its db type, so this check must
            // come before the switch.
            if (typedObject != null && typedObject.ClrFullTypeName == typeof(char).FullName)
                return "nchar";
            switch (dbType)
            {
                case System.Data.DbType.Boolean:
                    return "bit";
                case System.Data.DbType.Byte:
                case System.Data.DbType.SByte:
                    return "tinyint";
                case System.Data.DbType.Currency:
                    return "money";
                case System.Data.DbType.Date:
                case System.Data.DbType.DateTime:
                case System.Data.DbType.Time:
                case System.Data.DbType.DateTime2:
                case System.Data.DbType.DateTimeOffset:
                    // All date and time kinds share datetime, so Time, DateTimeOffset and
                    // DateTime2 lose their distinct precision or offset.
                    return "datetime";
                case System.Data.DbType.Decimal:
                case System.Data.DbType.VarNumeric:
                    return "numeric";
                case System.Data.DbType.Double:
                    return "float";
                case System.Data.DbType.Guid:
                    return "uniqueidentifier";
                case System.Data.DbType.Int16:
                // Unsigned types map to the signed type of the same width, so values above the
                // signed maximum do not fit; for example a UInt16 of 40000 exceeds smallint's
                // 32767.
                case System.Data.DbType.UInt16:
                    return "smallint";
                case System.Data.DbType.Int32:
                case System.Data.DbType.UInt32:
                    return "int";
                case System.Data.DbType.Int64:
                case System.Data.DbType.UInt64:
                    return "bigint";
                case System.Data.DbType.Object:
                    return "image";
                case System.Data.DbType.Single:
                    return "real";
                case System.Data.DbType.AnsiString:
                case System.Data.DbType.String:
                case System.Data.DbType.AnsiStringFixedLength:
                case System.Data.DbType.StringFixedLength:
                    // Array strings always use nvarchar, whatever the size.
                    if (isArray)
                        return "nvarchar";
                    // Every string kind, ANSI and fixed-length included, becomes Unicode. Sizes
                    // above 4000 switch to ntext, so 4000 gives nvarchar and 4001 gives ntext.
                    return size > MaxColumnSize ? "ntext" : "nvarchar";
                case System.Data.DbType.Binary:
                    // Sizes above 4000 become image, as does int.MaxValue, which is used for an
                    // unbounded size.
                    return size > MaxColumnSize || size == int.MaxValue ? "image" : "varbinary";
            }
            // A db type not listed above throws instead of producing a guessed column type.
            throw new NotSupportedException();
        }
    }
}
