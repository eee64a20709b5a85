using System.ComponentModel;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Database.Management;
using System.Windows.Forms;
using System;

namespace GalreTo.Runtime.Database.Design
{
	/// <summary>
	/// MySQL version of <see cref="ConnectionStringObject"/>.
	/// </summary>
	[DefaultProperty("DatabaseName")]
	public class MySQLConnectionStringObject : ConnectionStringObject
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MySQLConnectionStringObject"/> class.
		/// </summary>
		/// <param name="connectionString">The connection string.</param>
		public MySQLConnectionStringObject(string connectionString)
			: base(connectionString)
		{
		}

		/// <summary>
		/// Sets the default namespace.
		/// </summary>
		/// <param name="defaultNamespace">The default namespace.</param>
		public override void SetDefaultNamespace(string defaultNamespace)
		{
			// The database name is filled in only when it is null or empty. A name the user
			// already entered, or one parsed from the connection string, is never overwritten, so
			// calling this repeatedly is harmless.
			if (string.IsNullOrEmpty(this.DatabaseName))
			{
				// The namespace is passed through the same escaping as in
				// GetDefaultConnectionString. This keeps the database name chosen here identical
				// to the one placed in a default connection string built from the same namespace.
				this.DatabaseName = GalreToConfiguration.EscapeDatabaseName(defaultNamespace);
			}
		}

		/// <summary>
		/// Tests the connection.
		/// </summary>
		/// <param name="owner">The owner.</param>
		public override void TestConnection(IWin32Window owner)
		{
			// The string is built with ToString(true) so the test connects with the full settings.
			// The flag's exact meaning is defined in the base class.
			string connectionString = this.ToString(true);

			try
			{
				// "mysql" selects the provider used for the lookup. The existence check reports
				// most failures through LastError, and the catch below handles anything thrown
				// while creating or querying the database object.
				Management.Database database = Management.Database.Get("mysql", connectionString);

				// A database that cannot be reached and one that does not exist both land here.
				// Both are shown as an error built from LastError rather than as an exception.
				if (!database.Exists)
				{
					MessageBox.Show(owner, GalreToRuntimeException.GetInterestingExceptionMessage(database.LastError), Caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				else
				{
					// Unlike the two error boxes, this call passes no owner window, so the success
					// message is not parented to the owner that was given.
					MessageBox.Show(ConnectionStringObject.Success, Caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
			}
			catch (Exception ex)
			{
				// Every exception is caught and shown, so a failed test never propagates to the
				// caller. The caller gets no return value either way; the message box is the only
				// result.
				MessageBox.Show(owner, GalreToRuntimeException.GetInterestingExceptionMessage(ex), Caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Gets the default connection string.
		/// </summary>
		/// <param name="defaultNamespace">The default namespace.</param>
		/// <returns></returns>
		public static string GetDefaultConnectionString(string defaultNamespace)
		{
			// The escaped namespace goes into the string as is. With no server configured, a
			// namespace such as "Acme" gives "Server=localhost;Database=" followed by its escaped
			// form.
			string databaseName = GalreToConfiguration.EscapeDatabaseName(defaultNamespace);

			string persistenceServer = GalreToConfiguration.DefaultPersistenceServer;

			// A null or empty configured server falls back to localhost. That fallback string has
			// no CharacterSet option and no trailing semicolon, so the two branches produce
			// differently shaped strings.
			if (string.IsNullOrEmpty(persistenceServer))
			{
				return "Server=localhost;Database=" + databaseName;
			}

			// When a server is configured, utf8 is added as the character set and the string ends
			// with ';'. For example, server "db1" and escaped name "Shop" give
			// "Server=db1;Database=Shop;CharacterSet=utf8;".
			return "Server=" + persistenceServer + ";Database=" + databaseName + ";CharacterSet=utf8;";
		}

		/// <summary>
		/// Each private key constant names the canonical connection-string keyword passed to
		/// ConnectionStringValue. The second attribute argument lists the comma-separated aliases
		/// that are also accepted for the same option.
		/// </summary>
		private const string ServerNameKey = "Server";
		/// <summary>
		/// Gets or sets the server name.
		/// </summary>
		/// <value>
		/// The server name.
		/// </value>
		[Category("Configuration")]
		[DisplayName("Server Name")]
		[Description("The name or network address of the instance of MySQL to which to connect.")]
		[DefaultValue(null)]
		[DesignLevel(DesignLevel.Sample)]
		[ConnectionStringValue(ServerNameKey, "Data Source, Addr, Address, Network Address, Host")]
		public virtual string ServerName
		{
			get
			{
				return this.GetProperty<string>();
			}
			set
			{
				this.SetProperty<string>(value);
			}
		}

		private const string DatabaseKey = "Database";
		/// <summary>
		/// Gets or sets the name of the database.
		/// </summary>
		/// <value>
		/// The name of the database.
		/// </value>
		[Category("Configuration")]
		[DisplayName("Database Name")]
		[Description("The name of the database to use initially.")]
		[DefaultValue(null)]
		[DesignLevel(DesignLevel.Sample)]
		[ConnectionStringValue(DatabaseKey, "Initial Catalog")]
		public virtual string DatabaseName
		{
			get
			{
				return this.GetProperty<string>();
			}
			set
			{
				this.SetProperty<string>(value);
			}
		}

		private const string ConnectionProtocolKey = "ConnectionProtocol";
		/// <summary>
		/// Gets or sets the connection protocol.
		/// </summary>
		/// <value>
		/// The connection protocol.
		/// </value>
		[Category("Connection")]
		[DisplayName("Connection Protocol")]
		[Description("Protocol to use for connection to MySQL (Socket, Sockets, Tcp, NamedPipe, Pipe, Unix, UnixSocket, Memory, SharedMemory)")]
		[DefaultValue("Sockets")]
		[RefreshProperties(RefreshProperties.All)]
		[DesignLevel(DesignLevel.Expert)]
		[ConnectionStringValue(ConnectionProtocolKey, "Connection Protocol, Protocol")]
		public virtual string ConnectionProtocol
		{
			get
			{
				return this.GetProperty<string>();
			}
			set
			{
				this.SetProperty<string>(value);
			}
		}

		private const string PipeNameKey = "PipeName";
		/// <summary>
		/// Gets or sets the name of the pipe.
		/// </summary>
		/// <value>
		/// The name of the pipe.
		/// </value>
		[Category("Connection")]
		[DisplayName("Pipe Name")]
		[Description("Name of pipe to use when connecting with named pipes (Win32 only)")]
		[DefaultValue("MYSQL")]
		[RefreshProperties(RefreshProperties.All)]
		[DesignLevel(DesignLevel.Expert)]
		[ConnectionStringValue(PipeNameKey, "Pipe Name, Pipe")]
		public virtual string PipeName
		{
			get
			{
				return this.GetProperty<string>();
			}
			set
			{
				this.SetProperty<string>(value);
			}
		}

		private const string UseCompressionKey = "UseCompression";
		/// <summary>
		/// Gets or sets a value indicating whether [use compression].
		/// </summary>
		/// <value>
		///   <c>true</c> if [use compression]; otherwise, <c>false</c>.
		/// </value>
		[Category("Connection")]
		[DisplayName("Use Compression")]
		[Description("Should the connection use compression")]
		[DefaultValue(false)]
		[RefreshProperties(RefreshProperties.All)]
		[DesignLevel(DesignLevel.Expert)]
		[ConnectionStringValue(UseCompressionKey, "Use Compression, Compress")]
		public virtual bool UseCompression
		{
			get
			{
				return this.GetProperty<bool>();
			}
			set
			{
				this.SetProperty<bool>(value);
			}
		}

		private const string AllowBatchKey = "AllowBatch";
		/// <summary>
		/// Gets or sets a value indicating whether [allow batch].
		/// </summary>
		/// <value>
		///   <c>true</c> if [allow batch]; otherwise, <c>false</c>.
		/// </value>
		[Category("Connection")]
		[DisplayName("Allow Batch")]
		[Description("Allows execution of multiple SQL commands in a single statement")]
		[DefaultValue(true)]
		[RefreshProperties(RefreshProperties.All)]
		[DesignLevel(DesignLevel.Expert)]
		[ConnectionStringValue(AllowBatchKey, "Allow Batch")]
		public virtual bool AllowBatch
		{
			get
			{
				return this.GetProperty<bool>();
			}
			set
			{
				this.SetProperty<bool>(value);
			}
		}

		private const string LoggingKey = "Logging";
		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="MySQLConnectionStringObject"/> is logging.
		/// </summary>
		/// <value>
		///   <c>true</c> if logging; otherwise, <c>false</c>.
		/// </value>
		[Category("Connection")]
		[Description("Enables output of diagnostic messages")]
		[DefaultValue(false)]
		[RefreshProperties(RefreshProperties.All)]
		[DesignLevel(DesignLevel.Expert)]
		[ConnectionStringValue(LoggingKey)]
		public virtual bool Logging
		{
			get
			{
				return this.GetProperty<bool>();
			}
			set
			{
				this.SetProperty<bool>(value);
			}
		}

		private const string SharedMemoryNameKey = "SharedMemoryName";
		/// <summary>
		/// Gets or sets the name of the shared memory.
		/// </summary>
		/// <value>
		/// The name of the shared memory.
		/// </value>
		[Category("Connection")]
		[DisplayName("Shared Memory Name")]
		[Description("Name of the shared memory object to use")]
		[DefaultValue("MYSQL")]
		[RefreshProperties(RefreshProperties.All)]
		[DesignLevel(DesignLevel.Expert)]
		[ConnectionStringValue(SharedMemoryNameKey, "Shared Memory Name")]
		public virtual string SharedMemoryName
		{
			get
			{
				return this.GetProperty<string>();
			}
			set
			{
				this.SetProperty<string>(value);
			}
		}

		/// <summary>
		/// The canonical key contains a space ("User ID"), while "UserID" is only an alias.
		/// Renaming this constant changes the keyword written out.
		/// </summary>
		private const string UserNameKey = "User ID";
		/// <summary>
		/// Gets or sets the name of the user.
		/// </summary>
		/// <value>
		/// The name of the user.
		/// </value>
		[Category("Security")]
		[DisplayName("User Name")]
		[Description("The MySQL login account being used.")]
		[DefaultValue(null)]
		[DesignLevel(DesignLevel.Sample)]
		[ConnectionStringValue(UserNameKey, "UserID, uid, username, user name")]
		public virtual string UserName
		{
			get
			{
				return this.GetProperty<string>();
			}
			set
			{
				this.SetProperty<string>(value);
			}
		}

		private const string PasswordKey = "Password";
		/// <summary>
		/// Gets or sets the password.
		/// </summary>
		/// <value>
		/// The password.
		/// </value>
		[Category("Security")]
		[DisplayName("Password")]
		[Description("The password for the MySQL account being used.")]
		[DefaultValue(null)]
		[PasswordPropertyText(true)]
		[DesignLevel(DesignLevel.Sample)]
		[ConnectionStringValue(null, "pwd")]
		public virtual string Password
		{
			get
			{
				return this.GetProperty<string>();
			}
			set
			{
				// Unlike every other setter, this one passes the key explicitly. The attribute
				// above gives null as the key and "pwd" only as an alias, so the stored name comes
				// from PasswordKey ("Password") rather than from the attribute.
				this.SetProperty(PasswordKey, (object)value);
			}
		}

		private const string PersistSecurityInfoKey = "PersistSecurityInfo";
		/// <summary>
		/// Gets or sets a value indicating whether [persist security info].
		/// </summary>
		/// <value>
		///   <c>true</c> if [persist security info]; otherwise, <c>false</c>.
		/// </value>
		[Category("Security")]
		[DisplayName("Persist Security Info")]
		[Description("When false, security-sensitive information, such as the password, is not returned as part of the connection if the connection is open or has ever been in an open state.")]
		[DefaultValue(false)]
		[RefreshProperties(RefreshProperties.All)]
		[DesignLevel(DesignLevel.Expert)]
		[ConnectionStringValue(PersistSecurityInfoKey, "Persist Security Info")]
		public virtual bool PersistSecurityInfo
		{
			get
			{
				return this.GetProperty<bool>();
			}
			set
			{
				this.SetProperty<bool>(value);
			}
		}

		private const string CertificateFileKey = "CertificateFile";
		/// <summary>
		/// Gets or sets the certificate file.
		/// </summary>
		/// <value>
		/// The certificate file.
		/// </value>
		[Category("Authentication")]
		[DisplayName("Certificate File")]
		[Description("Certificate file in PKCS#12 format (.pfx)")]
		[DefaultValue(null)]
		[DesignLevel(DesignLevel.Expert)]
		[ConnectionStringValue(CertificateFileKey, "Certificate File")]
		public virtual string CertificateFile
		{
			get
			{
				return this.GetProperty<string>();
			}
			set
			{
				this.SetProperty<string>(value);
			}
		}

		private const string CertificatePasswordKey = "CertificatePassword";
		/// <summary>
		/// Gets or sets the certificate password.
		/// </summary>
		/// <value>
		/// The certificate password.
		/// </value>
		[Category("Authentication")]
		[DisplayName("Certificate Password")]
		[Description("Password for certificate file")]
		[DefaultValue(null)]
		[DesignLevel(DesignLevel.Expert)]
		[ConnectionStringValue(CertificatePasswordKey, "Certificate Password")]
		public virtual string CertificatePassword
		{
			get
			{
				return this.GetProperty<string>();
			}
			set
			{
				this.SetProperty<string>(value);
			}
		}

		private const string CertificateStoreLocationKey = "CertificateStoreLocation";
		/// <summary>
		/// Gets or sets the certificate store location.
		/// </summary>
		/// <value>
		/// The certificate store location.
		/// </value>
		[Category("Authentication")]
		[DisplayName("Certificate Store Location")]
		[Description("Certificate Store Location for client certificates. (None, CurrentUser, LocalMachine)")]
		[DefaultValue("None")]
		[DesignLevel(DesignLevel.Expert)]
		[ConnectionStringValue(CertificateStoreLocationKey, "Certificate Store Location")]
		public virtual string CertificateStoreLocation
		{
			get
			{
				return this.GetProperty<string>();
			}
			set
			{
				this.SetProperty<string>(value);
			}
		}

		private const string CertificateThumbprintKey = "CertificateThumbprint";
		/// <summary>
		/// Gets or sets the certificate thumbprint.
		/// </summary>
		/// <value>
		/// The certificate thumbprint.
		/// </value>
		[Category("Authentication")]
		[DisplayName("Certificate Thumbprint")]
		[Description("Certificate thumbprint. Can be used together with Certificate Store Location parameter to uniquely identify certificate to be used for SSL authentication.")]
		[DefaultValue(null)]
		[DesignLevel(DesignLevel.Expert)]
		[ConnectionStringValue(CertificateThumbprintKey, "Certificate Thumbprint")]
		public virtual string CertificateThumbprint
		{
			get
			{
				return this.GetProperty<string>();
			}
			set
			{
				this.SetProperty<string>(value);
			}
		}

		private const string IntegratedSecurityKey = "IntegratedSecurity";
		/// <summary>
		/// Gets or sets a value indicating whether [integrated security].
		/// </summary>
		/// <value>
		///   <c>true</c> if [integrated security]; otherwise, <c>false</c>.
		/// </value>
		[Category("Authentication")]
		[DisplayName("Integrated Security")]
		[Description("Use windows authentication when connecting to server. (Windows only)")]
		[DefaultValue(false)]
		[DesignLevel(DesignLevel.Expert)]
		[ConnectionStringValue(IntegratedSecurityKey, "Integrated Security")]
		public virtual bool IntegratedSecurity
		{
			get
			{
				return this.GetProperty<bool>();
			}
			set
			{
				this.SetProperty<bool>(value);
			}
		}

		private const string AllowZeroDateTimeKey = "AllowZeroDateTime";
		/// <summary>
		/// Gets or sets a value indicating whether [allow zero date time].
		/// </summary>
		/// <value>
		///   <c>true</c> if [allow zero date time]; otherwise, <c>false</c>.
		/// </value>
		[Category("Advanced")]
		[DisplayName("Allow Zero Datetime")]
		[Description("Should zero datetimes be supported")]
		[DefaultValue(false)]
		[RefreshProperties(RefreshProperties.All)]
		[DesignLevel(DesignLevel.Expert)]
		[ConnectionStringValue(AllowZeroDateTimeKey, "Allow Zero Date Time")]
		public virtual bool AllowZeroDateTime
		{
			get
			{
				return this.GetProperty<bool>();
			}
			set
			{
				this.SetProperty<bool>(value);
			}
		}

		private const string ConvertZeroDateTimeKey = "ConvertZeroDateTime";
		/// <summary>
		/// Gets or sets a value indicating whether [convert zero date time].
		/// </summary>
		/// <value>
		///   <c>true</c> if [convert zero date time]; otherwise, <c>false</c>.
		/// </value>
		[Category("Advanced")]
		[DisplayName("Convert Zero Datetime")]
		[Description("Should illegal datetime values be converted to DateTime.MinValue")]
		[DefaultValue(false)]
		[RefreshProperties(RefreshProperties.All)]
		[DesignLevel(DesignLevel.Expert)]
		[ConnectionStringValue(ConvertZeroDateTimeKey, "Convert Zero Date Time")]
		public virtual bool ConvertZeroDateTime
		{
			get
			{
				return this.GetProperty<bool>();
			}
			set
			{
				this.SetProperty<bool>(value);
			}
		}

		private const string UseUsageAdvisorKey = "UseUsageAdvisor";
		/// <summary>
		/// Gets or sets a value indicating whether [use usage advisor].
		/// </summary>
		/// <value>
		///   <c>true</c> if [use usage advisor]; otherwise, <c>false</c>.
		/// </value>
		[Category("Advanced")]
		[DisplayName("Use Usage Advisor")]
		[Description("Logs inefficient database operations")]
		[DefaultValue(false)]
		[RefreshProperties(RefreshProperties.All)]
		[DesignLevel(DesignLevel.Expert)]
		[ConnectionStringValue(UseUsageAdvisorKey, "usage advisor")]
		public virtual bool UseUsageAdvisor
		{
			get
			{
				return this.GetProperty<bool>();
			}
			set
			{
				this.SetProperty<bool>(value);
			}
		}

		private const string ProcedureCacheSizeKey = "ProcedureCacheSize";
		/// <summary>
		/// Gets or sets the size of the procedure cache.
		/// </summary>
		/// <value>
		/// The size of the procedure cache.
		/// </value>
		[Category("Advanced")]
		[DisplayName("Procedure Cache Size")]
		[Description("Indicates how many stored procedures can be cached at one time. A value of 0 effectively disables the procedure cache.")]
		[DefaultValue(25)]
		[RefreshProperties(RefreshProperties.All)]
		[DesignLevel(DesignLevel.Expert)]
		[ConnectionStringValue(ProcedureCacheSizeKey, "Procedure Cache Size, procedure cache, procedurecache")]
		[CLSCompliant(false)]
		public virtual uint ProcedureCacheSize
		{
			get
			{
				return this.GetProperty<uint>();
			}
			set
			{
				this.SetProperty<uint>(value);
			}
		}

		private const string UsePerformanceMonitorKey = "UsePerformanceMonitor";
		/// <summary>
		/// Gets or sets a value indicating whether [use performance monitor].
		/// </summary>
		/// <value>
		///   <c>true</c> if [use performance monitor]; otherwise, <c>false</c>.
		/// </value>
		[Category("Advanced")]
		[DisplayName("Use Performance Monitor")]
		[Description("Indicates that performance counters should be updated during execution.")]
		[DefaultValue(false)]
		[RefreshProperties(RefreshProperties.All)]
		[DesignLevel(DesignLevel.Expert)]
		[ConnectionStringValue(UsePerformanceMonitorKey, "userperfmon, perfmon")]
		public virtual bool UsePerformanceMonitor
		{
			get
			{
				return this.GetProperty<bool>();
			}
			set
			{
				this.SetProperty<bool>(value);
			}
		}

		private const string IgnorePrepareKey = "IgnorePrepare";
		/// <summary>
		/// Gets or sets a value indicating whether [ignore prepare].
		/// </summary>
		/// <value>
		///   <c>true</c> if [ignore prepare]; otherwise, <c>false</c>.
		/// </value>
		[Category("Advanced")]
		[DisplayName("Ignore Prepare")]
		[Description("Instructs the provider to ignore any attempts to prepare a command.")]
		[DefaultValue(true)]
		[RefreshProperties(RefreshProperties.All)]
		[DesignLevel(DesignLevel.Expert)]
		[ConnectionStringValue(IgnorePrepareKey, "Ignore Prepare")]
		public virtual bool IgnorePrepare
		{
			get
			{
				return this.GetProperty<bool>();
			}
			set
			{
				this.SetProperty<bool>(value);
			}
		}

		private const string RespectBinaryFlagsKey = "RespectBinaryFlags";
		/// <summary>
		/// Gets or sets a value indicating whether [respect binary flags].
		/// </summary>
		/// <value>
		///   <c>true</c> if [respect binary flags]; otherwise, <c>false</c>.
		/// </value>
		[Category("Advanced")]
		[DisplayName("Respect Binary Flags")]
		[Description("Should binary flags on column metadata be respected.")]
		[DefaultValue(true)]
		[RefreshProperties(RefreshProperties.All)]
		[DesignLevel(DesignLevel.Expert)]
		[ConnectionStringValue(RespectBinaryFlagsKey, "Respect Binary Flags")]
		public virtual bool RespectBinaryFlags
		{
			get
			{
				return this.GetProperty<bool>();
			}
			set
			{
				this.SetProperty<bool>(value);
			}
		}

		private const string TreatTinyAsBooleanKey = "TreatTinyAsBoolean";
		/// <summary>
		/// Gets or sets a value indicating whether [treat tiny as boolean].
		/// </summary>
		/// <value>
		///   <c>true</c> if [treat tiny as boolean]; otherwise, <c>false</c>.
		/// </value>
		[Category("Advanced")]
		[DisplayName("Treat Tiny As Boolean")]
		[Description("Should the provider treat TINYINT(1) columns as boolean.")]
		[DefaultValue(true)]
		[RefreshProperties(RefreshProperties.All)]
		[DesignLevel(DesignLevel.Expert)]
		[ConnectionStringValue(TreatTinyAsBooleanKey, "Treat Tiny As Boolean")]
		public virtual bool TreatTinyAsBoolean
		{
			get
			{
				return this.GetProperty<bool>();
			}
			set
			{
				this.SetProperty<bool>(value);
			}
		}

		private const string AllowUserVariablesKey = "AllowUserVariables";
		/// <summary>
		/// Gets or sets a value indicating whether [allow user variables].
		/// </summary>
		/// <value>
		///   <c>true</c> if [allow user variables]; otherwise, <c>false</c>.
		/// </value>
		[Category("Advanced")]
		[DisplayName("Allow User Variables")]
		[Description("Should the provider expect user variables to appear in the SQL.")]
		[DefaultValue(false)]
		[RefreshProperties(RefreshProperties.All)]
		[DesignLevel(DesignLevel.Expert)]
		[ConnectionStringValue(AllowUserVariablesKey, "Allow User Variables")]
		public virtual bool AllowUserVariables
		{
			get
			{
				return this.GetProperty<bool>();
			}
			set
			{
				this.SetProperty<bool>(value);
			}
		}

		private const string InteractiveSessionKey = "InteractiveSession";
		/// <summary>
		/// Gets or sets a value indicating whether [interactive session].
		/// </summary>
		/// <value>
		///   <c>true</c> if [interactive session]; otherwise, <c>false</c>.
		/// </value>
		[Category("Advanced")]
		[DisplayName("Interactive Session")]
		[Description("Should this session be considered interactive?")]
		[DefaultValue(false)]
		[RefreshProperties(RefreshProperties.All)]
		[DesignLevel(DesignLevel.Expert)]
		[ConnectionStringValue(InteractiveSessionKey, "Interactive Session, interactive")]
		public virtual bool InteractiveSession
		{
			get
			{
				return this.GetProperty<bool>();
			}
			set
			{
				this.SetProperty<bool>(value);
			}
		}

		private const string FunctionsReturnStringKey = "FunctionsReturnString";
		/// <summary>
		/// Gets or sets a value indicating whether [functions return string].
		/// </summary>
		/// <value>
		///   <c>true</c> if [functions return string]; otherwise, <c>false</c>.
		/// </value>
		[Category("Advanced")]
		[DisplayName("Functions Return String")]
		[Description("Should all server functions be treated as returning string?")]
		[DefaultValue(false)]
		[DesignLevel(DesignLevel.Expert)]
		[ConnectionStringValue(FunctionsReturnStringKey, "Functions Return String")]
		public virtual bool FunctionsReturnString
		{
			get
			{
				return this.GetProperty<bool>();
			}
			set
			{
				this.SetProperty<bool>(value);
			}
		}

		private const string UseAffectedRowsKey = "UseAffectedRows";
		/// <summary>
		/// Gets or sets a value indicating whether [use affected rows].
		/// </summary>
		/// <value>
		///   <c>true</c> if [use affected rows]; otherwise, <c>false</c>.
		/// </value>
		[Category("Advanced")]
		[DisplayName("Use Affected Rows")]
		[Description("Should the returned affected row count reflect affected rows instead of found rows?")]
		[DefaultValue(false)]
		[DesignLevel(DesignLevel.Expert)]
		[ConnectionStringValue(UseAffectedRowsKey, "Use Affected Rows")]
		public virtual bool UseAffectedRows
		{
			get
			{
				return this.GetProperty<bool>();
			}
			set
			{
				this.SetProperty<bool>(value);
			}
		}

		private const string OldGuidsKey = "OldGuids";
		/// <summary>
		/// Gets or sets a value indicating whether [old guids].
		/// </summary>
		/// <value>
		///   <c>true</c> if [old guids]; otherwise, <c>false</c>.
		/// </value>
		[Category("Advanced")]
		[DisplayName("Old Guids")]
		[Description("Treat binary(16) columns as guids")]
		[DefaultValue(false)]
		[DesignLevel(DesignLevel.Expert)]
		[ConnectionStringValue(OldGuidsKey, "Old Guids")]
		public virtual bool OldGuids
		{
			get
			{
				return this.GetProperty<bool>();
			}
			set
			{
				this.SetProperty<bool>(value);
			}
		}

		private const string KeepAliveKey = "KeepAlive";
		/// <summary>
		/// Gets or sets the keep alive.
		/// </summary>
		/// <value>
		/// The keep alive.
		/// </value>
		[DisplayName("Keep Alive")]
		[Description("For TCP connections, idle connection time measured in seconds, before the first keepalive packet is sent.A value of 0 indicates that keepalive is not used.")]
		[DefaultValue(0)]
		[DesignLevel(DesignLevel.Expert)]
		[ConnectionStringValue(KeepAliveKey, "Keep Alive")]
		[CLSCompliant(false)]
		public virtual uint KeepAlive
		{
			get
			{
				return this.GetProperty<uint>();
			}
			set
			{
				this.SetProperty<uint>(value);
			}
		}

		/// <summary>
		/// The canonical key here is "CharSet". The "CharacterSet" that GetDefaultConnectionString
		/// writes is accepted only because it is listed as an alias.
		/// </summary>
		private const string CharacterSetKey = "CharSet";
		/// <summary>
		/// Gets or sets the character set.
		/// </summary>
		/// <value>
		/// The character set.
		/// </value>
		[Category("Security")]
		[DisplayName("Character Set")]
		[Description("Specifies the character set that should be used to encode all queries sent to the server.")]
		[DefaultValue(null)]
		[DesignLevel(DesignLevel.Sample)]
		[ConnectionStringValue(CharacterSetKey, "CharacterSet, character set")]
		public virtual string CharacterSet
		{
			get
			{
				return this.GetProperty<string>();
			}
			set
			{
				this.SetProperty<string>(value);
			}
		}

		private const string PortKey = "Port";
		/// <summary>
		/// Gets or sets the port.
		/// </summary>
		/// <value>
		/// The port.
		/// </value>
		[Category("Configuration")]
		[DisplayName("Port")]
		[Description("The port MySQL is using to listen for connections.")]
		[DefaultValue(3306)]
		[DesignLevel(DesignLevel.Sample)]
		[ConnectionStringValue(PortKey)]
		public virtual int Port
		{
			get
			{
				return this.GetProperty<int>();
			}
			set
			{
				this.SetProperty<int>(value);
			}
		}

		private const string ConnectionTimeoutKey = "ConnectionTimeout";
		/// <summary>
		/// Gets or sets the connection timeout.
		/// </summary>
		/// <value>
		/// The connection timeout.
		/// </value>
		[Category("Connection")]
		[DisplayName("Connect Timeout")]
		[Description("The length of time (in seconds) to wait for a connection to the server before terminating the attempt and generating an error.")]
		[DefaultValue(15)]
		[RefreshProperties(RefreshProperties.All)]
		[DesignLevel(DesignLevel.Expert)]
		[ConnectionStringValue(ConnectionTimeoutKey, "Connection Timeout")]
		[CLSCompliant(false)]
		public virtual uint ConnectionTimeout
		{
			get
			{
				return this.GetProperty<uint>();
			}
			set
			{
				// 2147483 is int.MaxValue milliseconds expressed in whole seconds (2147483647 /
				// 1000, truncated), so the clamped value times 1000 still fits in an int. Any
				// larger value is cut down to this maximum, and then the warning below is shown.
				uint nval = Math.Min(value, 2147483u);

				// The warning appears only when clamping actually changed the value. Values up to
				// 2147483 are stored silently and unchanged.
				if (nval != value)
				{
					// This setter is the only one that shows UI on assignment, and the box has no
					// owner window. Any code that sets the property, including a property grid or
					// a parser filling the object, can therefore pop up a modal dialog.
					MessageBox.Show("Connection timeout value too large (" + value + " seconds). Changed to max. possible value" + nval + " seconds)", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}

				// The clamped value is stored rather than the caller's value. Reading the property
				// after a too-large set returns 2147483, not what was assigned.
				this.SetProperty<uint>(nval);
			}
		}

		private const string DefaultCommandTimeoutKey = "DefaultCommandTimeout";
		/// <summary>
		/// Gets or sets the default command timeout.
		/// </summary>
		/// <value>
		/// The default command timeout.
		/// </value>
		[Category("Connection")]
		[DisplayName("Default Command Timeout")]
		[Description("The default timeout that MySqlCommand objects will use unless changed.")]
		[DefaultValue(30)]
		[RefreshProperties(RefreshProperties.All)]
		[DesignLevel(DesignLevel.Expert)]
		[ConnectionStringValue(DefaultCommandTimeoutKey, "Default Command Timeout, Command Timeout")]
		[CLSCompliant(false)]
		public virtual uint DefaultCommandTimeout
		{
			get
			{
				return this.GetProperty<uint>();
			}
			set
			{
				this.SetProperty<uint>(value);
			}
		}

		private const string AutoEnlistKey = "AutoEnlist";
		/// <summary>
		/// Gets or sets a value indicating whether [automatic enlist].
		/// </summary>
		/// <value>
		///   <c>true</c> if [automatic enlist]; otherwise, <c>false</c>.
		/// </value>
		[Category("Configuration")]
		[DisplayName("Auto Enlist")]
		[Description("If AutoEnlist is set to true, which is the default, a connection opened using TransactionScope participates in this scope, it commits when the scope commits and rolls back if TransactionScope does not commit.")]
		[DefaultValue(true)]
		[DesignLevel(DesignLevel.Expert)]
		[ConnectionStringValue(AutoEnlistKey, "Auto Enlist")]
		public virtual bool AutoEnlist
		{
			get
			{
				return this.GetProperty<bool>();
			}
			set
			{
				this.SetProperty<bool>(value);
			}
		}

		private const string SqlServerModeKey = "SqlServerMode";
		/// <summary>
		/// Gets or sets a value indicating whether [SQL server mode].
		/// </summary>
		/// <value>
		///   <c>true</c> if [SQL server mode]; otherwise, <c>false</c>.
		/// </value>
		[Category("Configuration")]
		[DisplayName("Sql Server Mode")]
		[Description("Allow SQL Server syntax.")]
		[DefaultValue(false)]
		[DesignLevel(DesignLevel.Expert)]
		[ConnectionStringValue(SqlServerModeKey, "Sql Server Mode")]
		public virtual bool SqlServerMode
		{
			get
			{
				return this.GetProperty<bool>();
			}
			set
			{
				this.SetProperty<bool>(value);
			}
		}

		private const string TableCachingKey = "TableCaching";
		/// <summary>
		/// Gets or sets a value indicating whether [table caching].
		/// </summary>
		/// <value>
		///   <c>true</c> if [table caching]; otherwise, <c>false</c>.
		/// </value>
		[Category("Advanced")]
		[DisplayName("Table Cache")]
		[Description("Enables or disables caching of TableDirect command. A value of yes enables the cache while no disables it.")]
		[DefaultValue(false)]
		[DesignLevel(DesignLevel.Expert)]
		[ConnectionStringValue(TableCachingKey, "Table Caching, tablecache, table cache")]
		public virtual bool TableCaching
		{
			get
			{
				return this.GetProperty<bool>();
			}
			set
			{
				this.SetProperty<bool>(value);
			}
		}

		private const string DefaultTableCacheAgeKey = "DefaultTableCacheAge";
		/// <summary>
		/// Gets or sets the default table cache age.
		/// </summary>
		/// <value>
		/// The default table cache age.
		/// </value>
		[Category("Advanced")]
		[DisplayName("Default Table Cache Age")]
		[Description("Specifies how long a TableDirect result should be cached in seconds.")]
		[DefaultValue(60)]
		[DesignLevel(DesignLevel.Expert)]
		[ConnectionStringValue(DefaultTableCacheAgeKey, "Default Table Cache Age")]
		public virtual int DefaultTableCacheAge
		{
			get
			{
				return this.GetProperty<int>();
			}
			set
			{
				this.SetProperty<int>(value);
			}
		}

		private const string CheckParametersKey = "CheckParameters";
		/// <summary>
		/// Gets or sets a value indicating whether [check parameters].
		/// </summary>
		/// <value>
		///   <c>true</c> if [check parameters]; otherwise, <c>false</c>.
		/// </value>
		[Category("Advanced")]
		[DisplayName("Check Parameters")]
		[Description("Indicates if stored routine parameters should be checked against the server.")]
		[DefaultValue(true)]
		[DesignLevel(DesignLevel.Expert)]
		[ConnectionStringValue(CheckParametersKey, "Check Parameters")]
		public virtual bool CheckParameters
		{
			get
			{
				return this.GetProperty<bool>();
			}
			set
			{
				this.SetProperty<bool>(value);
			}
		}

		private const string ReplicationKey = "Replication";
		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="MySQLConnectionStringObject"/> is replication.
		/// </summary>
		/// <value>
		///   <c>true</c> if replication; otherwise, <c>false</c>.
		/// </value>
		[Category("Advanced")]
		[DisplayName("Replication")]
		[Description("Indicates if this connection is to use replicated servers.")]
		[DefaultValue(false)]
		[DesignLevel(DesignLevel.Expert)]
		[ConnectionStringValue(ReplicationKey)]
		public virtual bool Replication
		{
			get
			{
				return this.GetProperty<bool>();
			}
			set
			{
				this.SetProperty<bool>(value);
			}
		}

		private const string ConnectionLifeTimeKey = "ConnectionLifeTime";
		/// <summary>
		/// Gets or sets the connection life time.
		/// </summary>
		/// <value>
		/// The connection life time.
		/// </value>
		[Category("Pooling")]
		[DisplayName("Connection Lifetime")]
		[Description("The minimum amount of time (in seconds) for this connection to live in the pool before being destroyed.")]
		[DefaultValue(0)]
		[RefreshProperties(RefreshProperties.All)]
		[DesignLevel(DesignLevel.Expert)]
		[ConnectionStringValue(ConnectionLifeTimeKey, "Connection Life Time")]
		[CLSCompliant(false)]
		public virtual uint ConnectionLifeTime
		{
			get
			{
				return this.GetProperty<uint>();
			}
			set
			{
				this.SetProperty<uint>(value);
			}
		}

		private const string PoolingKey = "Pooling";
		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="MySQLConnectionStringObject"/> is pooling.
		/// </summary>
		/// <value>
		///   <c>true</c> if pooling; otherwise, <c>false</c>.
		/// </value>
		[Category("Pooling")]
		[DisplayName("Pooling")]
		[Description("Enables or disables connection pooling.")]
		[DefaultValue(true)]
		[DesignLevel(DesignLevel.Expert)]
		[ConnectionStringValue(PoolingKey)]
		public virtual bool Pooling
		{
			get
			{
				return this.GetProperty<bool>();
			}
			set
			{
				this.SetProperty<bool>(value);
			}
		}

		private const string MaxPoolSizeKey = "MaxPoolSize";
		/// <summary>
		/// Gets or sets the size of the max pool.
		/// </summary>
		/// <value>
		/// The size of the max pool.
		/// </value>
		[Category("Pooling")]
		[DisplayName("Max Pool Size")]
		[Description("Maximum number of connections in a pool.")]
		[DefaultValue(100)]
		[DesignLevel(DesignLevel.Expert)]
		[ConnectionStringValue(MaxPoolSizeKey, "Max Pool Size")]
		public virtual int MaxPoolSize
		{
			get
			{
				return this.GetProperty<int>();
			}
			set
			{
				// Zero and negative sizes are raised to 1, so the stored maximum is never below 1.
				// For example, setting -5 or 0 stores 1.
				if (value < 1)
				{
					value = 1;
				}

				this.SetProperty<int>(value);
			}
		}

		private const string MinPoolSizeKey = "MinPoolSize";
		/// <summary>
		/// Gets or sets the size of the min pool.
		/// </summary>
		/// <value>
		/// The size of the min pool.
		/// </value>
		[Category("Pooling")]
		[DisplayName("Min Pool Size")]
		[Description("Minimum number of connections in a pool.")]
		[DefaultValue(0)]
		[DesignLevel(DesignLevel.Expert)]
		[ConnectionStringValue(MinPoolSizeKey, "Min Pool Size")]
		public virtual int MinPoolSize
		{
			get
			{
				return this.GetProperty<int>();
			}
			set
			{
				// Negative sizes are raised to 0. This setter does not compare against
				// MaxPoolSize, so a minimum larger than the maximum is still stored as given.
				if (value < 0)
				{
					value = 0;
				}

				this.SetProperty<int>(value);
			}
		}

		private const string ConnectionResetKey = "ConnectionReset";
		/// <summary>
		/// Gets or sets a value indicating whether [connection reset].
		/// </summary>
		/// <value>
		///   <c>true</c> if [connection reset]; otherwise, <c>false</c>.
		/// </value>
		[Category("Pooling")]
		[DisplayName("Connection Reset")]
		[Description("When true, indicates the connection state is reset when removed from the pool.")]
		[DefaultValue(false)]
		[RefreshProperties(RefreshProperties.All)]
		[DesignLevel(DesignLevel.Expert)]
		[ConnectionStringValue(ConnectionResetKey, "Connection Reset")]
		public virtual bool ConnectionReset
		{
			get
			{
				return this.GetProperty<bool>();
			}
			set
			{
				this.SetProperty<bool>(value);
			}
		}

		private const string CacheServerPropertiesKey = "CacheServerProperties";
		/// <summary>
		/// Gets or sets a value indicating whether [cache server properties].
		/// </summary>
		/// <value>
		///   <c>true</c> if [cache server properties]; otherwise, <c>false</c>.
		/// </value>
		[Category("Pooling")]
		[DisplayName("Cache Server Properties")]
		[Description("When true, server properties will be cached after the first server in the pool is created")]
		[DefaultValue(false)]
		[RefreshProperties(RefreshProperties.All)]
		[DesignLevel(DesignLevel.Expert)]
		[ConnectionStringValue(CacheServerPropertiesKey, "Cache Server Properties")]
		public virtual bool CacheServerProperties
		{
			get
			{
				return this.GetProperty<bool>();
			}
			set
			{
				this.SetProperty<bool>(value);
			}
		}

		private const string TreatBlobsAsUTF8Key = "TreatBlobsAsUTF8";
		/// <summary>
		/// Gets or sets a value indicating whether [treat blobs as UTF8].
		/// </summary>
		/// <value>
		///   <c>true</c> if [treat blobs as UTF8]; otherwise, <c>false</c>.
		/// </value>
		[Category("Advanced")]
		[DisplayName("Treat Blobs As UTF8")]
		[Description("Should binary blobs be treated as UTF8")]
		[DefaultValue(false)]
		[RefreshProperties(RefreshProperties.All)]
		[DesignLevel(DesignLevel.Expert)]
		[ConnectionStringValue(TreatBlobsAsUTF8Key, "Treat Blobs As UTF8")]
		public virtual bool TreatBlobsAsUTF8
		{
			get
			{
				return this.GetProperty<bool>();
			}
			set
			{
				this.SetProperty<bool>(value);
			}
		}

		private const string BlobAsUTF8IncludePatternKey = "BlobAsUTF8IncludePattern";
		/// <summary>
		/// Pattern that matches columns that should be treated as UTF8
		/// </summary>
		[Category("Advanced")]
		[Description("Pattern that matches columns that should be treated as UTF8")]
		[DefaultValue("")]
		[RefreshProperties(RefreshProperties.All)]
		[DesignLevel(DesignLevel.Expert)]
		[ConnectionStringValue(BlobAsUTF8IncludePatternKey, "Blob As UTF8 Include Pattern")]
		public virtual string BlobAsUTF8IncludePattern
		{
			get
			{
				return this.GetProperty<string>();
			}
			set
			{
				this.SetProperty<string>(value);
			}
		}

		private const string BlobAsUTF8ExcludePatternKey = "BlobAsUTF8ExcludePattern";
		/// <summary>
		/// Pattern that matches columns that should not be treated as UTF8
		/// </summary>
		[Category("Advanced")]
		[Description("Pattern that matches columns that should not be treated as UTF8")]
		[DefaultValue("")]
		[RefreshProperties(RefreshProperties.All)]
		[DesignLevel(DesignLevel.Expert)]
		[ConnectionStringValue(BlobAsUTF8ExcludePatternKey, "Blob As UTF8 Exclude Pattern")]
		public virtual string BlobAsUTF8ExcludePattern
		{
			get
			{
				return this.GetProperty<string>();
			}
			set
			{
				this.SetProperty<string>(value);
			}
		}

		private const string SslModeKey = "SslMode";
		/// <summary>
		/// Gets or sets the SSL mode.
		/// </summary>
		/// <value>
		/// The SSL mode.
		/// </value>
		[Category("Security")]
		[DisplayName("Ssl Mode")]
		[Description("SSL properties for connection. (None, Prefered, Preferred, Required, VerifyCA, VerifyFull)")]
		[DefaultValue("None")]
		[DesignLevel(DesignLevel.Expert)]
		[ConnectionStringValue(SslModeKey, "Ssl Mode")]
		public virtual string SslMode
		{
			get
			{
				return this.GetProperty<string>();
			}
			set
			{
				this.SetProperty<string>(value);
			}
		}
	}
}
