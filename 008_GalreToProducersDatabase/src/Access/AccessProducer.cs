/*
 * Adapts the generic database producer to the Jet dialect. It supplies the dialect's identity
 * strings, bracket quoting, type names and identifier limit, and swaps in its own sub-producer for
 * procedures while every other script type comes from the base factory. Shared script code calls
 * these overrides while it writes tables and queries, so the quoting from EscapeIdentifier and the
 * names from GetDataType appear throughout the produced scripts. WriteBegin and WriteEnd write
 * nothing, so procedure bodies are written with no surrounding block.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Data;
using GalreTo.Model;
using GalreTo.Model.Persistence;

namespace GalreTo.Producers.Database.Access
{
    /// <summary>
    /// Produces Microsoft Access (Jet) databases: tables, relations and saved queries.
    /// </summary>
    [Category("Persistence Layer Producers")]
    [DisplayName("Microsoft Access")]
    public class AccessProducer : DatabaseProducer
    {
        /// <summary>
        /// The namespace URI of the producer's configuration.
        /// </summary>
        public const string AccessProducerNamespaceUri = "http://www.sytara.com/codefluent/producers.access/2005/1";

        /// <summary>
        /// The largest text column; longer texts are memo columns.
        /// </summary>
        public const int MaxTextSize = 255;

        /// <summary>
        /// Reports the constant declared above as this producer's configuration namespace.
        /// </summary>
        public override string NamespaceUri
        {
            get { return AccessProducerNamespaceUri; }
        }

        public override string DatabaseTypeName
        {
            get { return "access"; }
        }

        public override string LanguageName
        {
            get { return "jet"; }
        }

        /// <summary>
        /// Identifiers for this dialect are capped at 64 characters.
        /// </summary>
        public override int MaxIdentifierLength
        {
            get { return 64; }
        }

        /// <summary>
        /// Only the Procedures script type gets a Jet-specific sub-producer; tables, relations and
        /// the other script types come from the base factory unchanged.
        /// </summary>
        protected override SubDatabaseProducer CreateProducerInstance(ScriptType scriptType)
        {
            if (scriptType == ScriptType.Procedures)
                return new AccessProceduresProducer(this);
            return base.CreateProducerInstance(scriptType);
        }

        /// <summary>
        /// Jet runs one statement per query: no BEGIN/END block is written.
        /// </summary>
        public override void WriteBegin(IndentedTextWriter writer)
        {
        }

        public override void WriteEnd(IndentedTextWriter writer)
        {
        }

        public override string EscapeIdentifier(string identifier)
        {
            // A null name stays null, so callers can pass optional names without checking them
            // first.
            if (identifier == null)
                return null;
            // Wraps the name in square brackets as it stands, e.g. Order becomes [Order].
            return "[" + identifier + "]";
        }

        public override bool HasWidth(string dataType)
        {
            if (dataType == null)
                throw new ArgumentNullException("dataType");

            // The match ignores case, so TEXT or Char also take a width; memo, longbinary and
            // every other type are written without one.
            switch (dataType.ToLowerInvariant())
            {
                case "text":
                case "char":
                case "binary":
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Maps a DbType to a Jet type name. Signed and unsigned integers of 16 bits map to short,
        /// and all 32- and 64-bit integers map to long. Every date and time flavour becomes
        /// datetime. The typedObject argument is not read.
        /// </summary>
        public override string GetDataType(ITypedObject typedObject, DbType dbType, int size, bool isArray)
        {
            switch (dbType)
            {
                case DbType.Boolean:
                    return "bit";
                case DbType.Byte:
                case DbType.SByte:
                    return "byte";
                case DbType.Currency:
                    return "currency";
                case DbType.Date:
                case DbType.DateTime:
                case DbType.Time:
                case DbType.DateTime2:
                case DbType.DateTimeOffset:
                    return "datetime";
                case DbType.Decimal:
                case DbType.VarNumeric:
                    return "decimal";
                case DbType.Double:
                    return "double";
                case DbType.Single:
                    return "single";
                case DbType.Guid:
                    return "guid";
                case DbType.Int16:
                case DbType.UInt16:
                    return "short";
                case DbType.Int32:
                case DbType.UInt32:
                case DbType.Int64:
                case DbType.UInt64:
                    return "long";
                case DbType.Object:
                case DbType.Binary:
                    // A binary larger than MaxTextSize becomes longbinary: size 100 gives binary,
                    // while 1000 or int.MaxValue gives longbinary.
                    return size > MaxTextSize || size == int.MaxValue ? "longbinary" : "binary";
                case DbType.AnsiString:
                case DbType.String:
                case DbType.AnsiStringFixedLength:
                case DbType.StringFixedLength:
                    // An array always becomes memo whatever its size; otherwise size 255 still
                    // fits in text and 256 becomes memo.
                    return isArray || size > MaxTextSize ? "memo" : "text";
            }
            // Any DbType not listed above, Xml for instance, has no mapping here and throws.
            throw new NotSupportedException();
        }
    }
}
