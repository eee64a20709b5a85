using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text;
using GalreTo.Runtime.Database.Utilities;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.Database.Management.Oracle
{
	/// <summary>
	/// The database management API acts as a front-end management layer to all supported database engines. The management API hides the details for creating, altering, and dropping tables from the user. By using the management API, users are able to create, modify, and remove database objects without writing DBMS-specific SQL statements.
	/// </summary>
	public class Database : GalreTo.Runtime.Database.Management.Database
	{
		private static bool? _defaultTraceSession;
		private DataTable _dataTypes;
		private bool _isConnected;
		private bool _exists;
		private bool _informationRead;
		private DbProviderFactory _factory;
		private bool _factoryGet;
		private string _currentSchema;
		private string _userName;
		private bool _useOdpNet;

		/// <summary>
		/// Initializes a new <see cref="Database"/> instance.
		/// </summary>
		/// <param name="connectionString">The connection string to use.</param>
		public Database(string connectionString)
			: base(connectionString)
		{
			// Each instance starts from the process-wide default, so changing DefaultTraceSession
			// later affects only databases built after the change.
			TraceSession = DefaultTraceSession;

			// Oracle specific.
			this.Name = this.GetConnectionStringValue<string>("data source");
			// "data source" is preferred and "server" is only a fallback, matching the rename done
			// by NormalizeConnectionString.
			if (this.Name == null)
			{
				this.Name = this.GetConnectionStringValue<string>("server");
			}
			// The name is read before normalizing, because normalizing removes the "server" key
			// and would lose the fallback.
			this.ConnectionString = NormalizeConnectionString(this.ConnectionString);
			// The "DBA Privilege" key is checked on the parsed string; setting UseOdpNet loads the
			// ODP.NET factory, and that throws if Oracle.DataAccess cannot be loaded.
			if (this.ParsedConnectionString.ContainsKey("DBA Privilege"))
			{
				this.UseOdpNet = true;
			}
		}

		/// <summary>
		/// Normalizes a connection string.
		/// </summary>
		/// <param name="connectionString">The connection string to normalize.</param>
		/// <returns>The normalized <paramref name="connectionString"/>.</returns>
		public static string NormalizeConnectionString(string connectionString)
		{
			// A null string is returned unchanged rather than parsed.
			if (connectionString == null)
			{
				return connectionString;
			}

			// Short aliases are rewritten to the long key names, so "uid=a;pwd=b;server=c" becomes
			// "user id=a;password=b;data source=c".
			var cs = ParseConnectionString(connectionString);

			string v = GetConnectionStringValue<string>(cs, "uid");
			if (v != null)
			{
				cs.Remove("uid");
				cs["user id"] = v;
			}

			v = GetConnectionStringValue<string>(cs, "pwd");
			if (v != null)
			{
				cs.Remove("pwd");
				cs["password"] = v;
			}

			v = GetConnectionStringValue<string>(cs, "server");
			if (v != null)
			{
				cs.Remove("server");
				cs["data source"] = v;
			}

			// A "database" key is dropped, and so is any "application name" below.
			v = GetConnectionStringValue<string>(cs, "database");
			if (v != null)
			{
				cs.Remove("database");
			}

			cs.Remove("application name");

			return BuildConnectionString(cs);
		}

		/// <summary>
		/// Gets or sets the default setting used when connecting to the database.
		/// </summary>
		/// <remarks>
		/// Initially set to false. Or true if app.config contains TraceOracleSession option.
		/// </remarks>
		public static bool DefaultTraceSession
		{
			get
			{
				// The app setting is read once and cached; if it is missing or not convertible,
				// the value falls back to false.
				if (!_defaultTraceSession.HasValue)
				{
					bool defaultValue = false;
					_defaultTraceSession = ConvertUtilities.ChangeType<bool>(System.Configuration.ConfigurationManager.AppSettings["TraceOracleSession"], defaultValue);
				}
				return _defaultTraceSession.Value;
			}
			set
			{
				_defaultTraceSession = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether someone has to trace the session.
		/// </summary>
		/// <value><c>true</c> if someone has to trace the session; otherwise, <c>false</c>.</value>
		/// <remarks>
		/// Initially set to <see cref="DefaultTraceSession"/>.
		/// </remarks>
		public bool TraceSession { get; set; }

		/// <summary>
		/// Gets the name of the current schema.
		/// </summary>
		/// <value>The name of the current schema.</value>
		public virtual string CurrentSchema
		{
			get
			{
				// The schema is queried only once the connection has been proven; null or
				// non-existent databases leave it null.
				if (_currentSchema == null && Exists)
				{
					try
					{
						_currentSchema = ExecuteScalar<string>(CommandType.Text, "SELECT sys_context('USERENV', 'CURRENT_SCHEMA') FROM dual");
					}
					catch
					{
						// some users may have no rights, so ignore..
						return UserName;
					}
				}
				return _currentSchema;
			}
		}

		/// <summary>
		/// Gets the database user name.
		/// </summary>
		/// <value>The database user name.</value>
		public virtual string UserName
		{
			get
			{
				if (_userName == null)
				{
					// "uid" is checked first for strings that were not normalized; after
					// normalization only "user id" remains.
					_userName = this.GetConnectionStringValue<string>("uid");
					if (_userName == null)
					{
						_userName = this.GetConnectionStringValue<string>("user id");
					}
				}
				return _userName;
			}
		}

		/// <summary>
		/// Gets the token used to delimit statements.
		/// </summary>
		/// <value>The token used to delimit statements.</value>
		public override string EndOfStatementToken
		{
			get
			{
				// Scripts end each statement with "/" on its own line, which is why RunStatement
				// strips a trailing semicolon.
				return "/";
			}
		}

		/// <summary>
		/// Gets the token used to build new lines.
		/// </summary>
		/// <value>The token used to build new lines.</value>
		public override string NewLineToken
		{
			get
			{
				return "\n";
			}
		}

		/// <summary>
		/// Returns a new table instance initialized with a specified row.
		/// </summary>
		/// <param name="row">The row used to construct the table.</param>
		/// <returns>The result table.</returns>
		protected override GalreTo.Runtime.Database.Management.Table NewTable(DataRow row)
		{
			return new Table(this, row);
		}

		/// <summary>
		/// Creates the database.
		/// </summary>
		/// <exception cref="GalreToRuntimeDatabaseException">The database already exists.</exception>
		/// <exception cref="NotImplementedException">Not supported API.</exception>
		public override void Create()
		{
			// The check runs ReadInformation, which opens a session; creation itself is never
			// supported.
			if (this.Exists)
			{
				throw new GalreToRuntimeDatabaseException(Resources.SR.GetString("objectAlreadyExists1", "Database"));
			}
			throw new NotImplementedException();
		}

		/// <summary>
		/// Removes the database.
		/// </summary>
		/// <exception cref="NotImplementedException">Not supported API.</exception>
		public override void Remove()
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Gets a value indicating whether the database is connected.
		/// </summary>
		/// <value>A value indicating whether the database is connected.</value>
		public override bool IsConnected
		{
			get
			{
				// Being connected is inferred from a successful schema read; if the read throws,
				// the exception propagates and the flag stays false.
				this.ReadInformation(false);
				return _isConnected;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the database exists.
		/// </summary>
		/// <value>A value indicating whether the database exists.</value>
		public override bool Exists
		{
			get
			{
				this.ReadInformation(false);
				return _exists;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether ODP.Net should be used; otherwise, MicrosoftErver Client for Oracle is used.
		/// </summary>
		/// <value><c>true</c> if ODP.Net should be used; otherwise, Microsoft Server Client for Oracle is used.</value>
		public bool UseOdpNet
		{
			get
			{
				return _useOdpNet;
			}
			set
			{
				_useOdpNet = value;

				// Setting this property to false still loads the ODP.NET factory, so the stored
				// flag and the factory can disagree.
				var factoryType = AssemblyUtilities.GetType("Oracle.DataAccess.Client.OracleClientFactory , Oracle.DataAccess", true);

				this.Factory = (DbProviderFactory)Activator.CreateInstance(factoryType);
			}
		}

		/// <summary>
		/// Gets or sets a <see cref="DbProviderFactory"/>.
		/// </summary>
		public DbProviderFactory Factory
		{
			get
			{
				// The lookup runs only once; a missing registration is cached as null, and
				// NewConnection then falls back to System.Data.OracleClient.
				if (!_factoryGet)
				{
					var family = DbProviderFactories.GetFactoryClasses().Rows.Find("GalreToOracleClient");
					if (family != null)
					{
						try
						{
							_factory = DbProviderFactories.GetFactory(family);
						}
						catch (Exception error)
						{
							// The registration row is dumped column by column, and the type name
							// is test-loaded, so the exception shows why the provider failed to
							// load.
							var txt = new StringBuilder();

							foreach (DataColumn c in family.Table.Columns)
							{
								object o = family[c];
								if (txt.Length > 0)
								{
									txt.Append(", ");
								}
								txt.Append(c.ColumnName);
								txt.Append(": '");
								txt.Append(o);
								txt.Append("'");

								if (string.Compare(c.ColumnName, "AssemblyQualifiedName", StringComparison.OrdinalIgnoreCase) == 0)
								{
									string aqn = ConvertUtilities.ChangeType<string>(o);
									if (!string.IsNullOrEmpty(aqn))
									{
										try
										{
											Type.GetType(aqn, true);
										}
										catch (Exception e)
										{
											txt.Append(" Error: '");
											txt.Append(e);
											txt.Append("'");
										}
									}
								}
							}

							throw new GalreToRuntimeDatabaseException(Resources.SR.GetString("providerFactoryError", txt.ToString()), error);
						}
					}
					_factoryGet = true;
				}
				return _factory;
			}
			set
			{
				_factory = value;
				// An explicit set marks the factory as resolved, so the registry lookup is
				// skipped.
				_factoryGet = true;
			}
		}

		/// <summary>
		/// Creates a new connection.
		/// </summary>
		/// <returns>The created connection.</returns>
		public override IDbConnection NewConnection()
		{
			if (this.Factory == null)
			{
				return new System.Data.OracleClient.OracleConnection(this.ConnectionString);
			}
			var connection = this.Factory.CreateConnection();
			connection.ConnectionString = this.ConnectionString;
			return connection;
		}

		/// <summary>
		/// Gets a value indicating whether a <paramref name="table"/> has to be included within the <see cref="GalreTo.Runtime.Database.Management.Database"/>.
		/// </summary>
		/// <param name="table">The table whom considered.</param>
		/// <returns><c>true</c> if the <paramref name="table"/> has to be included; otherwise <c>false</c>.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="table"/> is null.</exception>
		protected override bool MustInclude(GalreTo.Runtime.Database.Management.Table table)
		{
			if (table == null)
			{
				throw new ArgumentNullException("table");
			}
			// Schemas starting with FLOWS_ are always excluded, whatever the base rules say.
			if (table.Schema != null && table.Schema.StartsWith("FLOWS_", StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}
			return base.MustInclude(table);
		}

		/// <summary>
		/// Formats a column data type.
		/// </summary>
		/// <param name="columnRow">The schema row for column to format.</param>
		/// <returns>The formatted data type.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="columnRow"/> is null.</exception>
		public string FormatDataType(DataRow columnRow)
		{
			if (columnRow == null)
			{
				throw new ArgumentNullException("columnRow");
			}

			string dataType = (string)columnRow["DATATYPE"];

			// Single quotes are doubled so the type name can be embedded in the DataTable filter
			// expression.
			var rows = _dataTypes.Select("TypeName = '" + (dataType != null ? dataType.Replace("'", "''") : null) + "'");

			if (rows.Length == 0)
			{
				return dataType;
			}
			string format = (string)rows[0]["CreateFormat"];

			if (string.IsNullOrEmpty(format))
			{
				return dataType;
			}

			// A value of -1 marks precision, scale or length as unknown; any placeholder that
			// needs an unknown value makes the bare type name be returned.
			decimal precision;
			if (Convert.IsDBNull(columnRow["PRECISION"]))
			{
				precision = -1;
			}
			else
			{
				precision = ConvertUtilities.ChangeType<decimal>(columnRow["PRECISION"], -1);
			}

			decimal scale;
			if (Convert.IsDBNull(columnRow["SCALE"]))
			{
				scale = -1;
			}
			else
			{
				scale = ConvertUtilities.ChangeType<decimal>(columnRow["SCALE"], -1);
			}

			decimal length;
			if (Convert.IsDBNull(columnRow["LENGTH"]))
			{
				length = -1;
			}
			else
			{
				length = ConvertUtilities.ChangeType<decimal>(columnRow["LENGTH"], -1);
			}

			if (Convert.IsDBNull(rows[0]["CreateParameters"]))
			{
				return dataType;
			}

			// Each parameter name fills the placeholder at its position; for example, a
			// CreateFormat of "NUMBER({0},{1})" with "precision,scale" and values 10 and 2 gives
			// "NUMBER(10,2)".
			List<string> parameters = ConvertUtilities.SplitToList<string>((string)rows[0]["CreateParameters"], new char[] { ',' });

			var args = new object[parameters.Count];
			for (int i = 0; i < parameters.Count; i++)
			{
				string parameter = parameters[i];
				if (parameter.StartsWith("precision", StringComparison.OrdinalIgnoreCase))
				{
					if (precision < 0)
					{
						return dataType;
					}
					args[i] = precision;
				}
				else if (parameter.StartsWith("scale", StringComparison.OrdinalIgnoreCase))
				{
					if (scale < 0)
					{
						return dataType;
					}
					args[i] = scale;
				}
				else
				{
					if (length < 0)
					{
						return dataType;
					}
					args[i] = length;
				}
			}
			return string.Format(CultureInfo.InvariantCulture, format, args);
		}

		/// <summary>
		/// Reads the informations.
		/// </summary>
		/// <param name="refresh">Value indicating a refresh.</param>
		private void ReadInformation(bool refresh)
		{
			if (_informationRead && !refresh)
			{
				return;
			}
			// Tracing is switched on before the first schema query, so that query is traced as
			// well.
			if (TraceSession)
			{
				ExecuteNonQuery("alter session set sql_trace = true");
			}

			var info = GetSchema("DataSourceInformation");

			// Missing cells fall back to "Oracle" and "Unknown" instead of failing.
			this.ProductName = DatabaseUtilities.GetCellValue<string>(info, "DataSourceProductName", "Oracle");
			this.ProductInformation = DatabaseUtilities.GetCellValue<string>(info, "DataSourceProductVersion", "Unknown");
			this.ProductVersion = DatabaseUtilities.GetCellValue<string>(info, "DataSourceProductVersionNormalized", "Unknown");

			_isConnected = true;
			_exists = true;
			_informationRead = true;
		}

		/// <summary>
		/// Returns all tables within the database.
		/// </summary>
		/// <returns>The tables collection.</returns>
		protected override NamedCollection<GalreTo.Runtime.Database.Management.Table> GetTables()
		{
			// force caching
			this.GetSchema();

			// The data type list is kept for FormatDataType, which relies on it being loaded here.
			_dataTypes = GetSchema("DataTypes");

			return base.GetTables();
		}

		/// <summary>
		/// Runs a <see cref="Statement"/>.
		/// </summary>
		/// <param name="statement">The statement to run.</param>
		protected override void RunStatement(Statement statement)
		{
			if (statement != null)
			{
				bool end = false;

				// The trailing semicolon is stripped only for CREATE TABLE and CREATE VIEW
				// statements; other statements keep it.
				if (statement.CommandStart != null && statement.Command.EndsWith(";"))
				{
					if (statement.CommandStart.StartsWith("CREATE TABLE ", StringComparison.OrdinalIgnoreCase) ||
						statement.CommandStart.StartsWith("CREATE VIEW ", StringComparison.OrdinalIgnoreCase) ||
						statement.CommandStart.StartsWith("CREATE OR REPLACE VIEW ", StringComparison.OrdinalIgnoreCase)
						)
					{
						end = true;
					}
				}

				if (end)
				{
					// remove ending ; (the script will use "/" to proceed the command)
					statement.Command = statement.Command.Substring(0, statement.Command.Length - 1);
				}
			}
			base.RunStatement(statement);
		}
	}
}
