using System.ComponentModel;
using System.Drawing.Design;

using System.Windows.Forms;
using GalreTo.Runtime.Database.Management;
using GalreTo.Runtime.Design;

namespace GalreTo.Runtime.Database.Design
{
    /// <summary>
    /// Represents a PostgreSQL connection string.
    /// </summary>
    /// <remarks>This class is typically used to edit a connection string using <see cref="PostgreSQLConnectionStringObjectEditor"/>.</remarks>
    [DefaultProperty("DatabaseName")]
    public class PostgreSQLConnectionStringObject : ConnectionStringObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PostgreSQLConnectionStringObject"/> class.
        /// </summary>
        /// <param name="connectionString">A connection string.</param>
        public PostgreSQLConnectionStringObject(string connectionString)
            : base(connectionString)
        { }

        /// <summary>
        /// Sets if necessary the default namespace for the connection string.
        /// </summary>
        /// <param name="defaultNamespace">The default namespace.</param>
        public override void SetDefaultNamespace(string defaultNamespace)
        {
            // Only an empty or null Database is filled in, so a name the user already typed is
            // kept, and repeated calls leave the first derived name in place.
            if (string.IsNullOrEmpty(Database))
                Database = GalreToConfiguration.EscapeDatabaseName(defaultNamespace);
        }

        /// <summary>
        /// Tests the connection.
        /// </summary>
        /// <param name="owner">An <see cref="IWin32Window"/> that will own the connection test.</param>
        public override void TestConnection(IWin32Window owner)
        {
            // The test uses the string produced by the boolean overload of ToString rather than
            // the parameterless one.
            string connectionString = ToString(true);

            // The fully qualified name is needed because the Database property of this class would
            // otherwise hide the Management Database type.
            GalreTo.Runtime.Database.Management.Database database = GalreTo.Runtime.Database.Management.Database.Get("postgresql", connectionString);

            // Success or failure is decided only by Exists on the database found for the
            // "postgresql" key. Both outcomes show a modal box owned by the given window.
            if (database.Exists)
                MessageBox.Show(owner, Success, Caption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            else
                MessageBox.Show(owner, Failure, Caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Gets the connection string with default host.
        /// </summary>
        /// <param name="defaultNamespace">The default namespace.</param>
        /// <returns>The connection string.</returns>
        public static string GetDefaultConnectionString(string defaultNamespace)
        {
            string databaseName = GalreToConfiguration.EscapeDatabaseName(defaultNamespace);

            string server = GalreToConfiguration.DefaultPersistenceServer;

            // A null or empty configured server falls back to the loopback address, so the default
            // string always names some host.
            if (string.IsNullOrEmpty(server))
                return "Server=127.0.0.1;Database=" + databaseName + ";Integrated Security=true";
            // The configured server is inserted as it stands, with no escaping, so any separators
            // it contains become part of the string.
            return "Server=" + server + ";Database=" + databaseName + ";Integrated Security=true";
        }

        // Basic

        /// <summary>
        /// Gets or sets the IP address or hostname of the machine on which PostgreSQL is running or the Unix-domain socket file to connect to.
        /// </summary>
        /// <value>The server.</value>
        [DisplayName("Server")]
        [DesignLevel(DesignLevel.Basic)]
        [ConnectionStringValue("Server", "Host")]
        [Category("Configuration")]
        [DefaultValue(null)]
        [Description("The name or network address of the instance of PostgreSQL to which to connect.")]
        public virtual string Server
        {
            // "Host" is also listed as a key for this property, alongside "Server".
            get { return GetProperty<string>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Gets or sets the database name.
        /// </summary>
        /// <value>The database.</value>
        [Category("Configuration")]
        [DesignLevel(DesignLevel.Basic)]
        [DisplayName("Database")]
        [Description("The name of the database to use initially.")]
        [DefaultValue(null)]
        [ConnectionStringValue("Database", "db")]
        public virtual string Database
        {
            // "db" is also listed as a key for this property, alongside "Database".
            get { return GetProperty<string>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Gets or sets the PostgreSQL user.
        /// </summary>
        /// <value>The user name.</value>        
        [ConnectionStringValue("User ID", "uid, username, user name, user, userid")]
        [DisplayName("User Name")]
        [Description("The PostgreSQL login account being used.")]
        [DefaultValue(null)]
        [Category("Security")]
        [DesignLevel(DesignLevel.Basic)]
        public virtual string UserName
        {
            // The attribute lists several aliases for the user name: uid, username, user name,
            // user and userid.
            get { return GetProperty<string>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Gets or sets the password to use when authenticating the user indicated by the UID connection option. 
        /// </summary>
        /// <value>The password.</value>
        [ConnectionStringValue(null, "pwd, psw")]
        [Description("The password for the PostgreSQL account being used.")]
        [PasswordPropertyText(true)]
        [DesignLevel(DesignLevel.Basic)]
        [Category("Security")]
        [DefaultValue(null)]
        [DisplayName("Password")]
        public virtual string Password
        {
            // "pwd" and "psw" are listed as aliases. The grid masks the value because of
            // PasswordPropertyText.
            get { return GetProperty<string>(); }
            set { SetProperty(value); }
        }


        // Advanced

        /// <summary>
        /// Gets or sets the schema search path.
        /// </summary>
        /// <value>The search path.</value>
        /// <remarks>Changes $user to my_user and public schemas.</remarks>
        [ConnectionStringValue("SearchPath")]
        [DesignLevel(DesignLevel.Advanced)]
        [DefaultValue(null)]
        [DisplayName("Search Path")]
        [Category("Configuration")]
        [Description("Changes search path to specified and public schemas.")]
        public virtual string SearchPath
        {
            get { return GetProperty<string>(); }
            // The value is stored as entered. Its format is not checked here.
            set { SetProperty(value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to enlist.
        /// </summary>
        /// <value><c>true</c> if enlist; otherwise, <c>false</c>.</value>
        /// <remarks>If Enlist is set to true, a connection opened using TransactionScope participates in this scope, it commits when the scope commits and rolls back if TransactionScope does not commit.</remarks>
        [Category("Configuration")]
        [DisplayName("Enlist")]
        [Description("If Enlist is set to true, a connection opened using TransactionScope participates in this scope, it commits when the scope commits and rolls back if TransactionScope does not commit.")]
        [ConnectionStringValue("Enlist")]
        [DefaultValue(false)]
        [DesignLevel(DesignLevel.Advanced)]
        public virtual bool Enlist
        {
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Gets or sets the compatible application name.
        /// </summary>
        /// <value>The compatible application name.</value>
        [DisplayName("Compatible")]
        [ConnectionStringValue("Compatible")]
        [Description("If set to true, a connection opened using TransactionScope participates in this scope, it commits when the scope commits and rolls back if TransactionScope does not commit.")]
        [DesignLevel(DesignLevel.Advanced)]
        [DefaultValue(null)]
        [Category("Configuration")]
        public virtual string Compatible
        {
            get { return GetProperty<string>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to preload reader.
        /// </summary>
        /// <value><c>true</c> if loads data reader in its entirety when <code>ExecuteReader</code> is called; otherwise, <c>false</c>.</value>
        [Description("If set to true, causes datareaders to be loaded in their entirety before ExecuteReader returns.")]
        [Category("Configuration")]
        [DisplayName("Preload Reader")]
        [ConnectionStringValue("PreloadReader", "Preload Reader")]
        [DefaultValue(false)]
        [DesignLevel(DesignLevel.Advanced)]
        public virtual bool PreloadReader
        {
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to use integrated security for authenitcation.
        /// </summary>
        /// <value><c>true</c> if using integrated security; otherwise, <c>false</c>.</value>
        [Category("Security")]
        [ConnectionStringValue("Integrated Security")]
        [Description("When false, User ID and Password are specified in the connection. When true, the current Windows account credentials are used for authentication.")]
        [DefaultValue(false)]
        [DesignLevel(DesignLevel.Advanced)]
        [DisplayName("Integrated Security")]
        public virtual bool IntegratedSecurity
        {
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Gets or sets the protocol.
        /// </summary>
        /// <value>The protocol.</value>
        [Category("Configuration")]
        [Description("The protocol version to use")]
        [ConnectionStringValue("Protocol")]
        [DesignLevel(DesignLevel.Advanced)]
        [DisplayName("Protocol")]
        [DefaultValue(PostgreSQLProtocolVersion.Unknown)]
        public virtual PostgreSQLProtocolVersion Protocol
        {
            get { return GetProperty<PostgreSQLProtocolVersion>(); }
            // The default enumeration member is Unknown, and this is the value the grid treats as
            // unchanged.
            set { SetProperty(value); }
        }

        /// <summary>
        /// Gets or sets the PostgreSQL port.
        /// </summary>
        /// <value>The port.</value>
        /// <remarks>Default is 5432.</remarks>
        [Description("The port PostgreSQL is using to listen for connections.")]
        [DesignLevel(DesignLevel.Basic)]
        [DisplayName("Port")]
        [DefaultValue(5432)]
        [ConnectionStringValue("Port")]
        [Category("Configuration")]
        public virtual int Port
        {
            get { return GetProperty<int>(); }
            // Any int is accepted here. Only the pool sizes are clamped in this class.
            set { SetProperty(value); }
        }

        /// <summary>
        /// Gets or sets the timeout.
        /// </summary>
        /// <value>The timeout.</value>
        /// <remarks>Default is 15.</remarks>
        [Category("Configuration")]
        [ConnectionStringValue("Timeout")]
        [Description("Time to wait for connection open in seconds.")]
        [DisplayName("Timeout")]
        [DefaultValue(15)]
        [DesignLevel(DesignLevel.Advanced)]
        public virtual int Timeout
        {
            get { return GetProperty<int>(); }
            // The value is in seconds, and the grid treats 15 as the default.
            set { SetProperty(value); }
        }

        /// <summary>
        /// Gets or sets the command timeout.
        /// </summary>
        /// <value>The command timeout.</value>
        /// <remarks>Default is 20.</remarks>
        [ConnectionStringValue("CommandTimeout")]
        [DefaultValue(20)]
        [DesignLevel(DesignLevel.Advanced)]
        [DisplayName("Command Timeout")]
        [Category("Configuration")]
        [Description("Time to wait for command to finish execution before throw an exception in seconds.")]
        public virtual int CommandTimeout
        {
            get { return GetProperty<int>(); }
            // The value is in seconds, and the grid treats 20 as the default.
            set { SetProperty(value); }
        }

        /// <summary>
        /// Gets or sets the life time of a connection.
        /// </summary>
        /// <value>The life time of a connection.</value>
        /// <remarks>Default is 15.</remarks>
        [Description("Time to wait before closing unused connections in the pool in seconds.")]
        [ConnectionStringValue("ConnectionLifeTime")]
        [DefaultValue(15)]
        [DesignLevel(DesignLevel.Advanced)]
        [DisplayName("Connection Life Time")]
        [Category("Configuration")]
        public virtual int ConnectionLifeTime
        {
            get { return GetProperty<int>(); }
            // The value is in seconds, and the grid treats 15 as the default.
            set { SetProperty(value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to use synchronous notification.
        /// </summary>
        /// <value><c>true</c> if using synchronous notification; otherwise, <c>false</c>.</value>
        [ConnectionStringValue("SyncNotification")]
        [DefaultValue(false)]
        [DesignLevel(DesignLevel.Advanced)]
        [DisplayName("Sync Notification")]
        [Category("Configuration")]
        [Description("Specifies if Npgsql should use synchronous notifications.")]
        public virtual bool SyncNotification
        {
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Gets or sets a boolean value that indicates whether the connection will be secure or not.
        /// </summary>
        [ConnectionStringValue("Ssl")]
        [Category("Security")]
        [DisplayName("Ssl")]
        [Description("Controls whether to attempt a secure connection.")]
        [DefaultValue(false)]
        [DesignLevel(DesignLevel.Advanced)]
        public virtual bool Ssl
        {
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Gets or sets a value indicating the ssl mode.
        /// </summary>
        /// <value>The ssl mode.</value>
        [Description("Mode for ssl connection control.")]
        [Category("Security")]
        [ConnectionStringValue("Ssl Mode")]
        [DisplayName("Ssl Mode")]
        [DesignLevel(DesignLevel.Advanced)]
        [DefaultValue(PostgreSQLSslMode.Disable)]
        public virtual PostgreSQLSslMode SslMode
        {
            get { return GetProperty<PostgreSQLSslMode>(); }
            // Ssl and SslMode are stored as separate values, and neither setter changes the other.
            set { SetProperty(value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to pool.
        /// </summary>
        /// <value><c>true</c> if pooling; otherwise, <c>false</c>.</value>
        [DefaultValue(true)]
        [DesignLevel(DesignLevel.Advanced)]
        [DisplayName("Pooling")]
        [Description("Enables or disables connection pooling.")]
        [Category("Configuration")]
        public virtual bool Pooling
        {
            // Unlike the other settings, this property carries no ConnectionStringValue attribute.
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Gets or sets the maximum pool size.
        /// </summary>
        /// <value>The maximum pool size.</value>
        /// <remarks>Default is 20.</remarks>
        [DefaultValue(20)]
        [ConnectionStringValue("MaxPoolSize")]
        [DisplayName("Max Pool Size")]
        [Description("Maximum number of connections in a pool.")]
        [DesignLevel(DesignLevel.Advanced)]
        [Category("Configuration")]
        public virtual int MaxPoolSize
        {
            get { return GetProperty<int>(); }
            set
            {
                // Values below 1 are raised to 1 before storing, so 0 and -5 are both saved as 1.
                // Any value of 1 or more is stored unchanged.
                if (value < 1)
                    value = 1;

                SetProperty(value);
            }
        }

        /// <summary>
        /// Gets or sets the minimum pool size.
        /// </summary>
        /// <value>The minimum pool size.</value>
        [ConnectionStringValue("MinPoolSize")]
        [Category("Configuration")]
        [Description("Minimum number of connections in a pool.")]
        [DefaultValue(1)]
        [DesignLevel(DesignLevel.Advanced)]
        [DisplayName("Min Pool Size")]
        public virtual int MinPoolSize
        {
            get { return GetProperty<int>(); }
            set
            {
                // This uses the same clamp as MaxPoolSize, so the stored minimum is never below 1.
                // It is not compared with MaxPoolSize here.
                if (value < 1)
                    value = 1;

                SetProperty(value);
            }
        }
    }
}
