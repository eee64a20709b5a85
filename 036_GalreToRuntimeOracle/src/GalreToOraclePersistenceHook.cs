using GalreTo.Runtime;
using GalreTo.Runtime.BinaryServices;
using GalreTo.Runtime.Oracle.Resources;
using GalreTo.Runtime.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text;
using Oracle.DataAccess.Client;
using Oracle.DataAccess.Types;
using IDbDataParameter = System.Data.IDbDataParameter;
using IDataReader = System.Data.IDataReader;

namespace GalreTo.Runtime.Oracle
{
    /// <summary>
    /// Defines the Oracle database persistence hook.
    /// </summary>
    public class GalreToOraclePersistenceHook : BasePersistenceHook
    {
        /// <summary>
        /// Default REF_CURSOR name.
        /// </summary>
        public const string DefaultCursorName = "CF_CURSOR";
        /// <summary>
        /// Default package name.
        /// </summary>
        public const string DefaultPackageNameFormat = "CF_{0}";
        /// <summary>
        /// Default parameter name.
        /// </summary>
        public const string DefaultParameterNameFormat = "#{0}";
        /// <summary>
        /// Identifier maximum length.
        /// </summary>
        public const int MaxIdentifierLength = 30;
        /// <summary>
        /// Default blob size.
        /// </summary>
        public const int DefaultMaxNonBlobSize = 32 * 1024;
        /// <summary>
        /// Concurrency error number in the exception.
        /// </summary>
        public const int DefaultConcurrencyErrorNumber = -20001;

        /// <summary>
        /// Created lazily on first use; CompareExchange lets racing threads each build an object
        /// while only the first one is stored, so every caller locks the same instance.
        /// </summary>
        private static object _syncObject;
        private static object SyncObject
        {
            get
            {
                if (_syncObject == null)
                {
                    object o = new object();
                    System.Threading.Interlocked.CompareExchange(ref _syncObject, o, null);
                }
                return _syncObject;
            }
        }

        private string _defaultSchema;
        private string _connectionStringUser;
        private string _packageNameFormat;
        private string _parameterNameFormat;
        private string _cursorName;

        private int? _maxNonBlobSize;
        private EnlistMode? _enlistMode;

        /// <summary>
        /// Initializes a new instance of the <see cref="GalreToOraclePersistenceHook"/> class.
        /// </summary>
        public GalreToOraclePersistenceHook()
        {
            // Settings whose names start with this prefix feed GetAttribute, which supplies
            // maxNonBlobSize, cursorName, defaultSchema and the name formats.
            ConfigurationPrefix = "oracle-";
            BinaryLargeObjectTypeName = typeof(OracleBinaryLargeObject).AssemblyQualifiedName;
        }

        static GalreToOraclePersistenceHook()
        {
            // Static so that every hook instance shares one concurrency code; changing it affects
            // all instances in the process.
            ConcurrencyErrorNumber = DefaultConcurrencyErrorNumber;
        }

        /// <summary>
        /// Gets or sets a value in the exception for concurrency violation.
        /// </summary>
        /// <value>The concurrency error number.</value>
        public static int ConcurrencyErrorNumber { get; set; }

        /// <summary>
        /// Gets or sets the max non-BLOB size.
        /// </summary>
        /// <value>The max non-BLOB size.</value>
        public virtual int MaxNonBlobSize
        {
            get
            {
                if (_maxNonBlobSize == null)
                {
                    // Read once and then cached; the setter overrides the cached value until it is
                    // set again.
                    _maxNonBlobSize = GetAttribute("maxNonBlobSize", DefaultMaxNonBlobSize);
                }
                return _maxNonBlobSize.Value;
            }
            set
            {
                _maxNonBlobSize = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the cursor.
        /// </summary>
        /// <value>The name of the cursor.</value>
        public virtual string CursorName
        {
            get
            {
                if (_cursorName == null)
                {
                    _cursorName = GetAttribute<string>("cursorName", null);
                    if (string.IsNullOrEmpty(_cursorName))
                    {
                        _cursorName = DefaultCursorName;
                    }
                }
                return _cursorName;
            }
            set { _cursorName = value; }
        }

        /// <summary>
        /// Gets the Oracle enlist mode.
        /// </summary>
        /// <value>The Oracle enlist mode.</value>
        public EnlistMode EnlistMode
        {
            get
            {
                // When Persistence or its connection string is null, _enlistMode stays null and
                // .Value throws InvalidOperationException.
                if (_enlistMode == null && Persistence != null && Persistence.ConnectionString != null)
                {
                    NameValueCollectionCollection nameValues = new NameValueCollectionCollection(Persistence.ConnectionString);

                    // Without an "enlist" key in the connection string, the mode is True, so
                    // AutoEnlistTransaction is left alone.
                    _enlistMode = nameValues.GetValue<EnlistMode>("enlist", EnlistMode.True);
                }
                return _enlistMode.Value;
            }
        }

        /// <summary>
        /// Gets the connection string user id if present.
        /// </summary>
        /// <value>The Oracle user in the connection string.</value>
        public string ConnectionStringUser
        {
            get
            {
                if (_connectionStringUser == null && Persistence != null && Persistence.ConnectionString != null)
                {
                    NameValueCollectionCollection nameValues = new NameValueCollectionCollection(Persistence.ConnectionString);

                    _connectionStringUser = nameValues.GetValue<string>("user id", null);
                    // "user id" is checked before "uid"; the result may remain null when neither
                    // key is present.
                    if (_connectionStringUser == null)
                    {
                        _connectionStringUser = nameValues.GetValue<string>("uid", null);
                    }
                }
                return _connectionStringUser;
            }
        }

        /// <summary>
        /// Gets or sets the default schema.
        /// </summary>
        /// <value>The default schema.</value>
        public virtual string DefaultSchema
        {
            get
            {
                if (_defaultSchema == null)
                {
                    _defaultSchema = GetAttribute<string>("defaultSchema", null);
                    if (string.IsNullOrEmpty(_defaultSchema))
                    {
                        // The configured value is a format string whose {0} is the connection
                        // user, so the default resolves to the user's own schema, for example
                        // "{0}" with user SCOTT gives "SCOTT". When no user is found it becomes an
                        // empty string, which is cached.
                        _defaultSchema = "{0}";
                    }
                    string user = ConnectionStringUser;
                    if (user != null && !user.StartsWith("\"", StringComparison.Ordinal))
                    {
                        user = user.ToUpperInvariant();
                    }
                    _defaultSchema = string.Format(_defaultSchema, user);
                }
                return _defaultSchema;
            }
            set { _defaultSchema = value; }
        }

        /// <summary>
        /// Gets or sets the creation of new server-generated parameter names.
        /// </summary>
        /// <value>The parameter name format.</value>
        public virtual string ParameterNameFormat
        {
            get
            {
                if (_parameterNameFormat == null)
                {
                    _parameterNameFormat = GetAttribute<string>("parameterNameFormat", null);
                    if (string.IsNullOrEmpty(_parameterNameFormat))
                    {
                        _parameterNameFormat = DefaultParameterNameFormat;
                    }
                }
                return _parameterNameFormat;
            }
            set { _parameterNameFormat = value; }
        }

        /// <summary>
        /// Gets or sets creation of new server-generated package names.
        /// </summary>
        /// <value>The package name format.</value>
        public virtual string PackageNameFormat
        {
            get
            {
                if (_packageNameFormat == null)
                {
                    _packageNameFormat = GetAttribute<string>("packageNameFormat", null);
                    if (string.IsNullOrEmpty(_packageNameFormat))
                    {
                        _packageNameFormat = DefaultPackageNameFormat;
                    }
                }
                return _packageNameFormat;
            }
            set { _packageNameFormat = value; }
        }

        /// <summary>
        /// Handles the exception.
        /// </summary>
        /// <param name="exception">The exception to handle.</param>
        public override void HandleExecuteReaderException(Exception exception)
        {
            // GetCode returns the first ORA number as a negative value, so ORA-20001 compares
            // equal to -20001.
            int code = GalreToRuntimeOracleException.GetCode(exception);
            if (code == ConcurrencyErrorNumber)
            {
                // The command is completed before the typed exception is thrown, so the caller
                // does not receive an open command.
                if (Persistence != null)
                {
                    Persistence.CompleteCommand();
                }

                throw new GalreToConcurrencyException(exception);
            }

            // ORA-00001: unique constraint violated
            if (code == -1)
            {
                if (Persistence != null)
                {
                    Persistence.CompleteCommand();
                }

                throw new GalreToDuplicateException(exception);
            }
            // ORA-03114: not connected to ORACLE  
            if (code == -3114 // automaticaly dead
                || exception is InvalidOperationException // manually kill process
                )
            {
                // https://support.oracle.com/rs?type=doc&id=1470741.1
                if (Persistence.BaseCommand != null && Persistence.BaseCommand.Connection != null)
                {
                    OracleConnection oc = Persistence.BaseCommand.Connection as OracleConnection;
                    if (oc != null)
                    {
                        // will be ignored if connection is fine
                        try {
                            OracleConnection.ClearPool(oc);
                        }
                        catch { }
                        try
                        {
                            oc.Dispose();
                        }
                        catch { }
                    }
                }

                // Unlike the branches above, this one does not null-check Persistence before using
                // it.
                Persistence.ResetConnection();
            }

            // Only the concurrency and duplicate codes throw early; a reset connection still
            // reaches the base handler.
            base.HandleExecuteReaderException(exception);
        }

        /// <summary>
        /// Befores the open connection.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <returns>The return Boolean value.</returns>
        public override bool BeforeOpenConnection(IDbConnection connection)
        {
            // Dynamic counts as "not True" here, so it also turns off automatic enlistment.
            if (EnlistMode != EnlistMode.True)
            {
                // current oracle driver is not able to get distributed transaction cancelled when statement is executing
                Persistence.AutoEnlistTransaction = false;
            }

            // Returning false leaves the base code to open the connection as usual.
            return false;
        }

        /// <summary>
        /// Afters the create stored procedure command.
        /// </summary>
        /// <param name="schema">The schema.</param>
        /// <param name="package">The package.</param>
        /// <param name="intraPackageName">Name of the intra package.</param>
        /// <param name="name">The name.</param>
        public override void AfterCreateStoredProcedureCommand(string schema, string package, string intraPackageName, string name)
        {
            if (intraPackageName == null)
                throw new ArgumentNullException("intraPackageName", SR.GetString("inconsistentGeneratedCode"));

            if (Persistence == null || Persistence.BaseCommand == null)
            {
                throw new InvalidOperationException();
            }

            OracleCommand command = Persistence.BaseCommand as OracleCommand;
            if (command == null)
            {
                throw new GalreToRuntimeOracleException(SR.GetString("invalidOracleProvider", Configuration.PersistenceTypeName));
            }

            if (name != null)
            {
                // An explicit name takes precedence over intraPackageName, which is only checked
                // for null.
                intraPackageName = name;
            }

            // Brackets from generated code are removed after truncation; a name of 30 or more
            // characters shrinks to 30 before they are stripped.
            intraPackageName = NormalizeIdentifier(intraPackageName).Replace("[", string.Empty).Replace("]", string.Empty);

            if (package != null)
            {
                package = package.Replace("[", string.Empty).Replace("]", string.Empty);
            }

            if (schema != null)
            {
                schema = schema.Replace("[", string.Empty).Replace("]", string.Empty);
            }

            string intraSchemaPath = intraPackageName; // no need to normalize, package path do

            if (package != null)
            {
                package = NormalizeIdentifier(string.Format(CultureInfo.InvariantCulture, PackageNameFormat, package));

                // always quote identifier
                if (!package.EndsWith("\"", StringComparison.Ordinal) || !package.StartsWith("\"", StringComparison.Ordinal))
                {
                    package = "\"" + package + "\"";
                }

                // The procedure segment is not quoted, while the package and schema segments are.
                intraSchemaPath = package + "." + intraPackageName;
            }

            if (schema != null)
            {
                // always quote identifier
                if (!schema.EndsWith("\"", StringComparison.Ordinal) || !schema.StartsWith("\"", StringComparison.Ordinal))
                {
                    schema = "\"" + schema + "\"";
                }

                intraSchemaPath = schema + "." + intraSchemaPath;
            }
            else
            {
                // DefaultSchema is always wrapped in quotes, which makes it case-sensitive. Quotes
                // it already has are not checked.
                intraSchemaPath = "\"" + DefaultSchema + "\"." + intraSchemaPath; // default schema
            }

            // Parameters are bound by name, so the cursor parameter added after the input
            // parameters still lines up with the procedure.
            command.BindByName = true;
            Persistence.BaseCommand.CommandText = intraSchemaPath;

            // Every stored-procedure call gets an output REF CURSOR named CursorName, and the
            // package procedures must declare it.
            AddRefCursorParameter(Persistence.BaseCommand);
        }

        /// <summary>
        /// Adds the ref cursor parameter.
        /// </summary>
        /// <param name="command">The command.</param>
        public virtual void AddRefCursorParameter(IDbCommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            OracleParameter cursorParameter = command.CreateParameter() as OracleParameter;
            if (cursorParameter == null)
            {
                throw new GalreToRuntimeOracleException(SR.GetString("invalidOracleProvider", Configuration.PersistenceTypeName));
            }

            // This name is used exactly as given and does not pass through NormalizeParameterName.
            cursorParameter.ParameterName = CursorName;
            cursorParameter.Direction = ParameterDirection.Output;
            cursorParameter.OracleDbType = OracleDbType.RefCursor;
            command.Parameters.Add(cursorParameter);
        }

        /// <summary>
        /// Normalizes the name of command.
        /// </summary>
        /// <paramref name="name">The name.</paramref>
        public static string NormalizeIdentifier(string name)
        {
            if (name == null)
            {
                return name;
            }
            // Names under 30 characters are kept unchanged. Longer names become 26 characters
            // followed by four hex digits of a CRC16, 30 in total and repeatable for the same
            // input.
            if (name.Length < MaxIdentifierLength)
            {
                return name;
            }
            // you could boomerange indentifiers,
            // but it is not so reliable => not predictable, counters could not be efficients.
            return name.Substring(0, 26) + Crc16.Compute(name).ToString("X4");
        }

        /// <summary>
        /// Gets the database type of the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The return value instance.</returns>
        public virtual DbType GetDbType(object value)
        {
            // A "dbType" in context data takes priority over the runtime type of the value. Types
            // Oracle lacks are mapped to nearby ones.
            if (TryGetContextData<DbType>("dbType", out DbType dbType))
            {
                switch (dbType)
                {
                    case DbType.Boolean:
                        dbType = DbType.Int32; // TBC, is not supported by oracle.
                        break;
                    case DbType.Currency:
                        dbType = DbType.Decimal; // TBC, is not supported by oracle.
                        break;
                    case DbType.Guid:
                        dbType = DbType.Binary; // TBC, is not supported by oracle.
                        break;
                    case DbType.SByte:
                        dbType = DbType.Byte; // TBC, is not supported by oracle.
                        break;
                    case DbType.UInt16:
                        dbType = DbType.Int16; // TBC, is not supported by oracle.
                        break;
                    case DbType.UInt32:
                        dbType = DbType.Int32; // TBC, is not supported by oracle.
                        break;
                    case DbType.UInt64:
                        dbType = DbType.Int64; // TBC, is not supported by oracle.
                        break;
                    case DbType.VarNumeric:
                        dbType = DbType.Binary; // TBC, is not supported by oracle.
                        break;
                    case DbType.Time:
                        dbType = DbType.Int64; // TBC, is not supported by oracle.
                        break;
                }
                return dbType;
            }

            if (value == null)
            {
                // With no type hint, null is bound as String.
                return DbType.String;
            }
            return GetDbType(value.GetType());
        }

        /// <summary>
        /// Gets the database type of the specified type.
        /// </summary>
        /// <param name="type">The type.</param>
        public static DbType GetDbType(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            TypeCode typeCode = Type.GetTypeCode(type);
            switch (typeCode)
            {
                case TypeCode.Boolean:
                    return DbType.Int32; // TBC, is not supported by oracle.
                case TypeCode.Byte:
                    return DbType.Byte;
                case TypeCode.Char:
                    return DbType.StringFixedLength;
                case TypeCode.DateTime:
                    return DbType.DateTime;
                case TypeCode.DBNull:
                    return DbType.Object;
                case TypeCode.Decimal:
                    return DbType.Decimal;
                case TypeCode.Double:
                    return DbType.Double;
                case TypeCode.Empty:
                    return DbType.Object;
                case TypeCode.Int16:
                    return DbType.Int16;
                case TypeCode.Int32:
                    return DbType.Int32;
                case TypeCode.Int64:
                    return DbType.Int64;
                case TypeCode.SByte:
                    return DbType.Byte; // TBC, is not supported by oracle.
                case TypeCode.Single:
                    return DbType.Single;
                case TypeCode.String:
                    return DbType.String;
                case TypeCode.UInt16:
                    return DbType.Int16; // TBC, is not supported by oracle.
                case TypeCode.UInt32:
                    return DbType.Int32; // TBC, is not supported by oracle.
                case TypeCode.UInt64:
                    return DbType.Int64; // TBC, is not supported by oracle.
                default:
                    // Types with no TypeCode of their own, such as Guid, byte[], TimeSpan,
                    // DateTimeOffset and blobs, are handled here. Everything else falls back to
                    // Object, which is later serialized to bytes.
                    if (typeof(BaseBinaryLargeObject).IsAssignableFrom(type))
                    {
                        return DbType.Binary;
                    }
                    if (type == typeof(Guid))
                    {
                        return DbType.Binary; // TBC, is not supported by oracle.
                    }
                    if (type == typeof(byte[]))
                    {
                        return DbType.Binary;
                    }
                    if (type == typeof(TimeSpan))
                    {
                        return DbType.Int64; // TBC, is not supported by oracle.
                    }
                    if (type == typeof(DateTimeOffset))
                    {
                        return DbType.DateTimeOffset;
                    }
                    return DbType.Object;
            }
        }

        /// <summary>
        /// Befores the add parameter.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        public override IDbDataParameter BeforeAddParameter(string name, object value)
        {
            if (Persistence == null || Persistence.BaseCommand == null || Configuration == null)
            {
                throw new InvalidOperationException();
            }

            OracleParameter p = Persistence.BaseCommand.CreateParameter() as OracleParameter;
            if (p == null)
            {
                throw new GalreToRuntimeOracleException(SR.GetString("invalidOracleProvider", Configuration.PersistenceTypeName));
            }

            p.ParameterName = NormalizeParameterName(name);

            // Oracle does not support boolean parameter

            if (value is Guid)
            {
                p.DbType = DbType.Binary;

                Guid guid = (Guid)value;
                // A Guid equal to the context's "defaultValue" (Empty when none is set) is sent as
                // null, so the default value is stored as NULL.
                if (GetContextData<Guid>("defaultValue", Guid.Empty).Equals(value))
                {
                    p.Value = null;
                }
                else
                {
                    p.Value = CoerceValue(guid);
                }
            }
            else if (value is TimeSpan)
            {
                p.DbType = DbType.Int64; // TBC, is not supported by oracle.

                TimeSpan ts = (TimeSpan)value;
                // As with Guid, a TimeSpan equal to the default value is sent as NULL; any other
                // value is sent as its Tick count.
                if (GetContextData<TimeSpan>("defaultValue", GalreToPersistence.DefaultTimeSpanValue).Equals(value))
                {
                    p.Value = null;
                }
                else
                {
                    p.Value = CoerceValue(ts);
                }
            }
            else if (value is CultureInfo)
            {
                p.DbType = DbType.Int32;

                CultureInfo culture = (CultureInfo)value;
                // A culture is stored as its LCID number.
                p.Value = culture.LCID;
            }
            else
            {
                DbType dbType = GetDbType(value);
                // GetDbType as shown never returns Xml, so this branch is reached only through an
                // overriding GetDbType.
                if (dbType == DbType.Xml) // prefer using xml column
                {
                    p.OracleDbType = OracleDbType.XmlType;
                    p.Value = Persistence.SerializeParameterXml(value);
                }
                else 
                {
                    p.DbType = dbType;

                    PersistenceSerializationMode serializationMode = GetContextData("serializationMode", default(PersistenceSerializationMode));
                    // An explicit serialization mode takes precedence over the DbType-based
                    // conversion.
                    if (serializationMode != default(PersistenceSerializationMode))
                    {
                        Type valueType = GetContextData<Type>("type", null);
                        BeforeAddParameterObject(p, value, valueType, serializationMode);
                    }
                    else if (dbType == DbType.Object) // if it is not a registered type
                    {
                        // Unregistered types are serialized to a byte array using a fixed mode
                        // value.
                        Persistence.SerializeArrayOfBytesTypeParameterObject(p, value, null, PersistenceSerializationMode.Binary | PersistenceSerializationMode.StringType);
                    }
                    else if (value == null)
                    {
                        p.Value = null;
                    }
                    else
                    {
                        p.Value = CoerceValue(value);
                    }
                }
            }

            Persistence.BaseCommand.Parameters.Add(p);

            return p;
        }

        /// <summary>
        /// Coerces the value.
        /// </summary>
        /// <param name="value">the value.</param>
        /// <returns>The value coerced to a type Oracle supports.</returns>
        public virtual object CoerceValue(object value)
        {
            if (value is bool)
            {
                // NUMBER columns hold booleans as 1 or 0.
                return (((bool)value) ? 1 : 0);
            }
            if (value is Guid)
            {
                return ((Guid)value).ToByteArray();
            }
            if (value is TimeSpan)
            {
                // Ticks are 100-nanosecond units, so one second is sent as 10000000.
                return ((TimeSpan)value).Ticks; // not smallest value though
            }
            if (value is char) // char == System.Data.OracleClient.OracleType.NChar == DbType.StringFixedLength
            {
                return ((char)value).ToString();
            }
            // The unsigned-to-signed casts keep the bits, so large values wrap around: uint
            // 4294967295 becomes int -1, and reading back as signed gives the same bits.
            if (value is uint)
            {
                return (int)(uint)value;
            }
            if (value is ushort)
            {
                return (short)(ushort)value;
            }
            if (value is ulong)
            {
                return (long)(ulong)value;
            }
            if (value is sbyte)
            {
                return (byte)(sbyte)value;
            }

            // Other types
            return value;
        }

        /// <summary>
        /// Gets the Oracle connection.
        /// </summary>
        private OracleConnection Connection
        {
            get
            {
                if (Persistence == null || Persistence.BaseCommand == null)
                {
                    return null;
                }
                return Persistence.BaseCommand.Connection as OracleConnection;
            }
        }

        /// <summary>
        /// Called before the command is being executed.
        /// </summary>
        /// <param name="behavior">The command behavior.</param>
        /// <param name="firstTry">Indicates if it is the first try to open.</param>
        public override IDataReader BeforeExecuteReader(CommandBehavior behavior, bool firstTry)
        {
            if (Persistence != null && Persistence.BaseCommand != null)
            {
                // LOB conversion happens here, just before execution, because the connection is
                // only needed now and the size is measured on the final values.
                foreach (IDataParameter p in Persistence.BaseCommand.Parameters)
                {
                    OracleParameter op = p as OracleParameter;
                    if (op != null)
                    {
                        CoerceToBlobParameterIfNeeded(op);
                    }
                }
            }
            return base.BeforeExecuteReader(behavior, firstTry);
        }

        /// <summary>
        /// Coerces parameter to BLOB if needed.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        public virtual void CoerceToBlobParameterIfNeeded(OracleParameter parameter)
        {
            if (parameter == null)
            {
                return;
            }
            byte[] blob = parameter.Value as byte[];
            if (blob != null)
            {
                // Values up to MaxNonBlobSize (32768 by default) are bound inline. Larger ones are
                // first copied into a temporary LOB on the command's connection.
                if (blob.Length <= MaxNonBlobSize)
                {
                    return;
                }

                OracleBlob dtcBlob = new OracleBlob(Connection);
                dtcBlob.Append(blob, 0, blob.Length);
                parameter.OracleDbType = OracleDbType.Blob;
                parameter.Value = dtcBlob;
            }
            else
            {
                // String length is counted in chars, not bytes.
                string text = parameter.Value as string;
                if (text != null)
                {
                    if (text.Length <= MaxNonBlobSize)
                    {
                        return;
                    }

                    OracleClob dtcClob = new OracleClob(Connection);
                    char[] chars = text.ToCharArray();
                    dtcClob.Append(chars, 0, chars.Length);
                    if (dtcClob.IsNClob)
                    {
                        parameter.OracleDbType = OracleDbType.NClob;
                    }
                    else
                    {
                        parameter.OracleDbType = OracleDbType.Clob;
                    }
                    parameter.Value = dtcClob;
                }
            }
        }

        /// <summary>
        /// Befores the add parameter object.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <param name="value">The value.</param>
        /// <param name="type">The type or null.</param>
        /// <param name="serializationMode">The serialization mode.</param>
        public virtual void BeforeAddParameterObject(IDbDataParameter parameter, object value, Type type, PersistenceSerializationMode serializationMode)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException("parameter");
            }

            // SerializeCustom
            if ((serializationMode & PersistenceSerializationMode.ModeMask) == PersistenceSerializationMode.Custom)
            {
                Persistence.SerializeCustomParameterObject(parameter, value, type, serializationMode);
            }
            // SerializeStringType (XML/XmlBinary) <= may use string instead
            else if ((serializationMode & PersistenceSerializationMode.TypeMask) == PersistenceSerializationMode.ArrayOfBytesType)
            {
                Persistence.SerializeStringTypeParameterObject(parameter, value, type, serializationMode);
            }
            // SerializeArrayOfBytes (Binary, BinarySerialized)
            else
            {
                Persistence.SerializeArrayOfBytesTypeParameterObject(parameter, value, type, serializationMode);
            }
        }

        /// <summary>
        /// Normalize the parameter name.
        /// </summary>
        /// <param name="name">the parameter name</param>
        public virtual string NormalizeParameterName(string name)
        {
            // take MaxIdentifierLength - 1  ('#' at the begining) if not server side generated name
            if (name == null)
            {
                return name;
            }
            // A name starting with "@" loses the marker and is limited to 29 characters, leaving
            // room for the "#" prefix within 30.
            if (name.StartsWith("@", StringComparison.Ordinal))
            {
                if (name.Length > MaxIdentifierLength)
                {
                    name = name.Substring(1, MaxIdentifierLength - 1);
                }
                else
                {
                    name = name.Substring(1);
                }
            }
            else if (name.Length >= (MaxIdentifierLength - 1))
            {
                name = name.Substring(0, MaxIdentifierLength - 1);
            }

            name = "#" + name;

            IList<string> usedNames = new List<string>(); // remove double quotes in list
            if (Persistence != null && Persistence.BaseCommand != null)
            {
                // Names already on the command are compared without their quotes, so TruncateName
                // can avoid clashing with them.
                foreach (IDbDataParameter parameter in Persistence.BaseCommand.Parameters)
                {
                    string parameterName = parameter.ParameterName;
                    if (parameterName.StartsWith("\"", StringComparison.Ordinal) && parameterName.EndsWith("\"", StringComparison.Ordinal))
                    {
                        parameterName = parameterName.Substring(1, parameterName.Length - 2);
                    }
                    usedNames.Add(parameterName);
                }
            }
            name = ConvertUtilities.TruncateName(name, MaxIdentifierLength, usedNames);

            // The quotes keep the "#" prefix and the case of the name as written in Oracle.
            return "\"" + name + "\"";
        }

        /// <summary>
        /// Called after a parameter is added.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <param name="parameter">The parameter.</param>
        public override void AfterAddParameter(string name, object value, IDbDataParameter parameter)
        {
            if (parameter == null)
            {
                return;
            }

            // Names are normalized again after adding, because the base code may have replaced the
            // name set in BeforeAddParameter.
            parameter.ParameterName = NormalizeParameterName(parameter.ParameterName);
        }

        /// <summary>
        /// Called before the connection pools are being cleared.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <returns>The return Boolean value.</returns>
        public override bool BeforeClearPools(IDbConnection connection)
        {
            if (connection == null)
            {
                // With nothing to clear, true is returned. For non-Oracle connections, false
                // leaves the clearing to the base code.
                return true;
            }
            OracleConnection oc = connection as OracleConnection;
            if (oc != null)
            {
                OracleConnection.ClearPool(oc);
                return true;
            }
            return false;
        }
    }
}
