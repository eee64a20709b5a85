// Stand-in for Oracle.DataAccess.Client (ODP.NET): factory, connection, command, parameter,
// exception and OracleDbType. No Oracle client or server exists here, so opening a connection fails with the
// provider's error; commands and parameters are plain holders of what the caller sets.
using System;
using System.Data;
using System.Data.Common;

namespace Oracle.DataAccess.Client
{
    public enum OracleDbType
    {
        BFile = 101, Blob = 102, Byte = 103, Char = 104, Clob = 105, Date = 106, Decimal = 107, Double = 108,
        Long = 109, LongRaw = 110, Int16 = 111, Int32 = 112, Int64 = 113, IntervalDS = 114, IntervalYM = 115,
        NClob = 116, NChar = 117, NVarchar2 = 119, Raw = 120, RefCursor = 121, Single = 122, TimeStamp = 123,
        TimeStampLTZ = 124, TimeStampTZ = 125, Varchar2 = 126, XmlType = 127, Boolean = 134,
    }

    public sealed class OracleClientFactory : DbProviderFactory
    {
        public static readonly OracleClientFactory Instance = new OracleClientFactory();

        public override DbConnection CreateConnection()
        {
            return new OracleConnection();
        }

        public override DbCommand CreateCommand()
        {
            return new OracleCommand();
        }

        public override DbParameter CreateParameter()
        {
            return new OracleParameter();
        }
    }

    public sealed class OracleException : DbException
    {
        public OracleException(int number, string message)
            : base(message)
        {
            Number = number;
        }

        public int Number { get; private set; }
    }

    public sealed class OracleConnection : DbConnection
    {
        private string _connectionString;

        public OracleConnection()
        {
        }

        public OracleConnection(string connectionString)
        {
            _connectionString = connectionString;
        }

        public override string ConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value; }
        }

        public override string Database
        {
            get { return string.Empty; }
        }

        public override string DataSource
        {
            get { return string.Empty; }
        }

        public override string ServerVersion
        {
            get { return null; }
        }

        /// <summary>
        /// Always Closed in this stub, since Open can never succeed here, unlike ODP.NET, which
        /// reports Open after a successful Open.
        /// </summary>
        public override ConnectionState State
        {
            get { return ConnectionState.Closed; }
        }

        /// <summary>
        /// Every call fails here with this OracleException, whatever the connection string holds;
        /// ODP.NET instead opens a session with the database the string names.
        /// </summary>
        public override void Open()
        {
            throw new OracleException(-1000, "The provider is not compatible with the version of Oracle client");
        }

        public override void Close()
        {
        }

        public override void ChangeDatabase(string databaseName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Both pool calls do nothing in this stub, as no pooled connection is ever made; ODP.NET
        /// empties the connection pools.
        /// </summary>
        public static void ClearPool(OracleConnection connection)
        {
        }

        public static void ClearAllPools()
        {
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            throw new InvalidOperationException("Connection must be open for this operation");
        }

        protected override DbCommand CreateDbCommand()
        {
            return new OracleCommand(null, this);
        }
    }

    public sealed class OracleCommand : DbCommand
    {
        private readonly OracleParameterCollection _parameters = new OracleParameterCollection();

        public OracleCommand()
        {
        }

        public OracleCommand(string commandText, OracleConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public bool BindByName { get; set; }

        public override string CommandText { get; set; }

        public override int CommandTimeout { get; set; }

        public override CommandType CommandType { get; set; }

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource { get; set; }

        public new OracleConnection Connection
        {
            get { return (OracleConnection)DbConnection; }
            set { DbConnection = value; }
        }

        protected override DbConnection DbConnection { get; set; }

        protected override DbParameterCollection DbParameterCollection
        {
            get { return _parameters; }
        }

        protected override DbTransaction DbTransaction { get; set; }

        public new OracleParameter CreateParameter()
        {
            return new OracleParameter();
        }

        protected override DbParameter CreateDbParameter()
        {
            return CreateParameter();
        }

        private InvalidOperationException NotOpen()
        {
            return new InvalidOperationException("Connection must be open for this operation");
        }

        public override void Cancel()
        {
        }

        public override int ExecuteNonQuery()
        {
            throw NotOpen();
        }

        public override object ExecuteScalar()
        {
            throw NotOpen();
        }

        public override void Prepare()
        {
            throw NotOpen();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            throw NotOpen();
        }
    }

    public sealed class OracleParameter : DbParameter
    {
        private OracleDbType _oracleDbType = OracleDbType.Varchar2;
        private DbType _dbType = DbType.String;

        /// <summary>
        /// The two type properties are kept apart in this stub: setting OracleDbType leaves DbType
        /// as it was, and the reverse, whereas ODP.NET derives each from the other.
        /// </summary>
        public OracleDbType OracleDbType
        {
            get { return _oracleDbType; }
            set { _oracleDbType = value; }
        }

        public override DbType DbType
        {
            get { return _dbType; }
            set { _dbType = value; }
        }

        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;

        public override bool IsNullable { get; set; }

        public override string ParameterName { get; set; }

        public override int Size { get; set; }

        public override string SourceColumn { get; set; }

        public override bool SourceColumnNullMapping { get; set; }

        public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;

        public override object Value { get; set; }

        public override void ResetDbType()
        {
            _dbType = DbType.String;
            _oracleDbType = OracleDbType.Varchar2;
        }
    }

    public sealed class OracleParameterCollection : DbParameterCollection
    {
        private readonly System.Collections.Generic.List<OracleParameter> _items = new System.Collections.Generic.List<OracleParameter>();

        public override int Count { get { return _items.Count; } }

        public override object SyncRoot { get { return _items; } }

        public override int Add(object value)
        {
            _items.Add((OracleParameter)value);
            return _items.Count - 1;
        }

        public override void AddRange(Array values)
        {
            foreach (object value in values)
                Add(value);
        }

        public override void Clear() { _items.Clear(); }

        public override bool Contains(object value) { return _items.Contains(value as OracleParameter); }

        public override bool Contains(string value) { return IndexOf(value) >= 0; }

        public override void CopyTo(Array array, int index) { ((System.Collections.ICollection)_items).CopyTo(array, index); }

        public override System.Collections.IEnumerator GetEnumerator() { return _items.GetEnumerator(); }

        public override int IndexOf(object value) { return _items.IndexOf(value as OracleParameter); }

        public override int IndexOf(string parameterName) { return _items.FindIndex(p => string.Equals(p.ParameterName, parameterName, StringComparison.OrdinalIgnoreCase)); }

        public override void Insert(int index, object value) { _items.Insert(index, (OracleParameter)value); }

        public override void Remove(object value) { _items.Remove(value as OracleParameter); }

        public override void RemoveAt(int index) { _items.RemoveAt(index); }

        public override void RemoveAt(string parameterName) { _items.RemoveAt(IndexOf(parameterName)); }

        protected override DbParameter GetParameter(int index) { return _items[index]; }

        protected override DbParameter GetParameter(string parameterName) { return _items[IndexOf(parameterName)]; }

        protected override void SetParameter(int index, DbParameter value) { _items[index] = (OracleParameter)value; }

        protected override void SetParameter(string parameterName, DbParameter value) { _items[IndexOf(parameterName)] = (OracleParameter)value; }
    }
}
