/*
 * Presents a SQL Server connection string as typed, attributed properties for a property grid,
 * each read and written through the base object's GetProperty and SetProperty store. Each
 * ConnectionStringValue attribute names a key and a comma-separated list of other key names for
 * its property; Category, DesignLevel and Editor shape how the grid shows it. Numeric setters
 * clamp out-of-range input before storing it. TestConnection tries the full string from
 * ToString(true) and, if that fails, can retry against the server's MASTER database after asking
 * the user. GetDefaultConnectionString and SetDefaultNamespace derive the database name from a
 * namespace.
 */
using System;
using GalreTo.Runtime.Database.Management;
using GalreTo.Runtime.Database.Management.SqlServer;
using System.ComponentModel;
using GalreTo.Runtime.Design;
using System.Windows.Forms;

namespace GalreTo.Runtime.Database.Design
{
    /// <summary>
    /// SqlAzureConnectionStringObject derives from this class and overrides TestConnection,
    /// AppendKey and GetDefaultConnectionString, along with the IntegratedSecurity, Encrypt and
    /// TrustServerCertificate properties; the virtual members below make those overrides possible.
    /// </summary>
    public class SqlServerConnectionStringObject : ConnectionStringObject
    {
        public SqlServerConnectionStringObject(string connectionString)
            : base(connectionString)
        {
            // The constructor turns integrated security on only when no connection string was
            // given, so a loaded string keeps whatever it said about it.
            if (String.IsNullOrEmpty(connectionString))
            {
                this.IntegratedSecurity = true;
            }
        }

        /// <summary>
        /// Fills DatabaseName only while it is null or empty, so a name already set by the user or
        /// read from the loaded string is kept over the one derived from the namespace.
        /// </summary>
        public override void SetDefaultNamespace(string defaultNamespace)
        {
            if (String.IsNullOrEmpty(DatabaseName))
            {
                DatabaseName = GalreToConfiguration.EscapeDatabaseName(defaultNamespace);
            }
        }

        /// <summary>
        /// Works in two stages: first the full string, then, only if that database cannot be
        /// reached and the user agrees, MASTER on the same server. If the parsed string has no
        /// server or no database value, the test stops with a plain message instead of retrying.
        /// </summary>
        public override void TestConnection(IWin32Window owner)
        {
            string connectionString = this.ToString(true);
            Management.SqlServer.Database db = new Management.SqlServer.Database(connectionString);
            if (db.Exists)
            {
                MessageBox.Show(owner, ConnectionStringObject.Success, ConnectionStringObject.Caption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            // could not connect try with Master database

            System.Collections.Generic.IDictionary<string, string> dictionary = Management.Database.ParseConnectionString(connectionString);
            string serverName;
            // TryGetValue leaves serverName null when the key "server" is absent, and the next
            // check treats that the same as an empty value.
            dictionary.TryGetValue("server", out serverName);

            if (String.IsNullOrEmpty(serverName))
            {
                MessageBox.Show(owner, "Server must be specified.");
                return;
            }

            string databaseName;
            // Same lookup for "database"; without it there is nothing to report to the user and no
            // reason to retry.
            dictionary.TryGetValue("database", out databaseName);

            if (String.IsNullOrEmpty(databaseName))
            {
                MessageBox.Show(owner, "Database must be specified.");
                return;
            }

            // The first failure may only mean the database does not exist yet, so the user decides
            // whether a MASTER check is worth running; any answer but Yes ends the test silently.
            DialogResult res = MessageBox.Show("The '" + databaseName + "' database on server '" + serverName + "' could not be contacted. It may be normal if it does not exist yet. Do you want to try to test Master instead?", Caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (res != DialogResult.Yes)
            {
                return;
            }

            // Both catalog spellings are removed first so that the rebuilt string names exactly
            // one database; for example, server=(local);database=Shop becomes a string that
            // targets MASTER on (local).
            dictionary.Remove("database");
            dictionary.Remove("initial catalog");

            dictionary["database"] = "MASTER";

            // Every other parsed key, credentials included, carries over unchanged into the MASTER
            // string.
            connectionString = Management.Database.BuildConnectionString(dictionary);

            db = new Management.SqlServer.Database(connectionString);

            // If MASTER fails too, the only detail shown is the message in db.LastError.
            if (!db.Exists)
            {
                MessageBox.Show(owner, db.LastError.Message, Caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            MessageBox.Show(owner, "Connected to Master database successfully.", Caption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        /// <summary>
        /// Being static new, this hides the base method only for callers that name this class. With
        /// no configured default server it uses (local). Either way it sets a trusted connection,
        /// puts the escaped namespace in Database and puts the unescaped namespace in App.
        /// </summary>
        public static new string GetDefaultConnectionString(string defaultNamespace)
        {
            string database = GalreToConfiguration.EscapeDatabaseName(defaultNamespace);
            string defaultCodeFluentConfigurationServer = GalreToConfiguration.DefaultPersistenceServer;

            if (String.IsNullOrEmpty(defaultCodeFluentConfigurationServer))
            {
                return "Server=(local);Database=" + database + ";Trusted_Connection=true;App=" + defaultNamespace;
            }

            return "Server=" + defaultCodeFluentConfigurationServer + ";Database=" + database + ";Trusted_Connection=true;App=" + defaultNamespace;

        }

        /// <summary>
        /// SqlServerNameEditor supplies the grid's drop-down of discovered servers; the attribute
        /// pairs the key "Server" with the other names it lists.
        /// </summary>
        [Description("The name or network address of the instance of SQL Server to which to connect. The port number can be specified after the server name: server=tcp:servername, portnumber")]
        [ConnectionStringValue("Server", "Data Source, Addr, Address, Network Address")]
        [DisplayName("Server Name")]
        [Category("Configuration")]
        [DefaultValue(null)]
        [DesignLevel(DesignLevel.Basic)]
        [Editor(typeof(SqlServerNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public virtual string ServerName
        {
            get
            {
                return GetProperty<string>();
            }
            set
            {
                base.SetProperty(value);
            }
        }

        /// <summary>
        /// SqlServerDatabaseNameEditor fills the drop-down for this property. That editor and
        /// TestConnection both remove the "Initial Catalog" spelling along with "Database".
        /// </summary>
        [ConnectionStringValue("Database", "Initial Catalog")]
        [DefaultValue(null)]
        [Category("Configuration")]
        [Description("The database name to connect to.")]
        [DisplayName("Database Name")]
        [DesignLevel(DesignLevel.Basic)]
        [Editor(typeof(SqlServerDatabaseNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public virtual string DatabaseName
        {
            get
            {
                return GetProperty<string>();
            }
            set
            {
                base.SetProperty(value);
            }
        }

		/// <summary>
		/// Sits in the Security category with Password and IntegratedSecurity, and its attribute
		/// lists "uid" and "user" beside "User ID".
		/// </summary>
		[ConnectionStringValue("User ID", "uid, user")]
        [DesignLevel(DesignLevel.Basic)]
        [DisplayName("User Name")]
        [Category("Security")]
        [Description("The user name to use if not in integrated security.")]
        [DefaultValue(null)]
        public virtual string UserName
        {
            get
            {
                return GetProperty<string>();
            }
            set
            {
                base.SetProperty(value);
            }
        }

        /// <summary>
        /// Unlike the other setters, this one passes the name "Password" to SetProperty explicitly.
        /// Its attribute has a null first name with "pwd" as the only other name, and
        /// PasswordPropertyText masks the value in the grid.
        /// </summary>
        [ConnectionStringValueAttribute(null, "pwd")]
        [DesignLevel(DesignLevel.Basic)]
        [DisplayName("Password")]
        [Category("Security")]
        [DefaultValue(null)]
        [Description("The password to use if not in integrated security.")]
        [PasswordPropertyText(true)]
        public virtual string Password
        {
            get
            {
                return GetProperty<string>();
            }
            set
            {
                base.SetProperty("Password", value);
            }
        }

        /// <summary>
        /// GetDefaultConnectionString writes the namespace under "App", one of the names this
        /// attribute lists.
        /// </summary>
        [DesignLevel(DesignLevel.Advanced)]
        [DisplayName("Application Name")]
        [DefaultValue(null)]
        [ConnectionStringValue("Application Name", "App")]
        [Category("Configuration")]
        [Description("The name of the application, or '.NET SQLClient Data Provider' if no application name is provided. An application name can be 128 characters or less.")]
        public virtual string ApplicationName
        {
            get
            {
                return GetProperty<string>();
            }
            set
            {
                base.SetProperty(value);
            }
        }

        /// <summary>
        /// The attribute has a null first name and lists only "Current Language".
        /// </summary>
        [DesignLevel(DesignLevel.Advanced)]
        [DisplayName("Language")]
        [DefaultValue(null)]
        [ConnectionStringValue(null, "Current Language")]
        [Category("Configuration")]
        [Description("Sets the language used for database server warning or error messages. The language name can be 128 characters or less.")]
        public virtual string Language
        {
            get
            {
                return GetProperty<string>();
            }
            set { SetProperty(value); }
        }

        /// <summary>
        /// The constructor sets this to true for an empty string, matching DefaultValue(true). The
        /// Azure subclass hides the property and keeps every spelling listed here out of its built
        /// string.
        /// </summary>
        [ConnectionStringValue("Integrated Security", "Trusted_Connection, Trusted Connection")]
        [DesignLevel(DesignLevel.Basic)]
        [Category("Security")]
        [DisplayName("Integrated Security")]
        [Description("When false, User ID and Password are specified in the connection. When true, the current Windows account credentials are used for authentication.")]
        [DefaultValue(true)]
        public virtual bool IntegratedSecurity
        {
            get
            {
                return GetProperty<bool>();
            }
            set
            {
                base.SetProperty(value);
            }
        }

        /// <summary>
        /// The setter stores any text; the library names in the description are not checked.
        /// </summary>
        [ConnectionStringValue("Network Library", "Network, Net")]
        [Description("The network library used to establish a connection to an instance of SQL Server. Supported values are: dbnmpntw (Named Pipes), dbmsrpcn (Multiprotocol, Windows RPC), dbmsadsn (Apple Talk), dbmsgnet (VIA), dbmslpcn (Shared Memory), dbmsspxn (IPX/SPX), dbmssocn (TCP/IP), dbmsvinn (Banyan Vines).")]
        [DesignLevel(DesignLevel.Advanced)]
        [DisplayName("Network Library")]
        [Category("Configuration")]
        [DefaultValue(null)]
        public virtual string NetworkLibrary
        {
            get
            {
                return GetProperty<string>();
            }
            set
            {
                base.SetProperty(value);
            }
        }

        /// <summary>
        /// The default is the text "Implicit Unbind", and the setter accepts any string.
        /// </summary>
        [ConnectionStringValue("Transaction Binding")]
        [DesignLevel(DesignLevel.Advanced)]
        [DisplayName("Transaction Binding")]
        [Category("Configuration")]
        [Description("Controls connection association with an enlisted System.Transactions transaction.")]
        [DefaultValue("Implicit Unbind")]
        public virtual string TransactionBinding
        {
            get
            {
                return GetProperty<string>();
            }
            set
            {
                base.SetProperty(value);
            }
        }

        /// <summary>
        /// Like Encrypt, TrustServerCertificate, Replication, Enlist and Pooling, this property
        /// carries no ConnectionStringValue attribute.
        /// </summary>
        [DisplayName("Multiple Active Result Sets")]
        [DesignLevel(DesignLevel.Advanced)]
        [Category("Configuration")]
        [Description("Enable MARS support.")]
        [DefaultValue(false)]
        public virtual bool MultipleActiveResultSets
        {
            get
            {
                return GetProperty<bool>();
            }
            set
            {
                base.SetProperty(value);
            }
        }

        [ConnectionStringValue("User Instance")]
        [DesignLevel(DesignLevel.Advanced)]
        [DisplayName("User Instance")]
        [Category("Configuration")]
        [Description("To use the User Instance functionality you need to enable it on the SQL Server.")]
        [DefaultValue(false)]
        public virtual bool UserInstance
        {
            get
            {
                return GetProperty<bool>();
            }
            set
            {
                base.SetProperty(value);
            }
        }

        /// <summary>
        /// The attribute has a null first name and lists "Extended Properties" and "Initial File
        /// Name".
        /// </summary>
        [DisplayName("Attach Database File")]
        [DesignLevel(DesignLevel.Advanced)]
        [ConnectionStringValue(null, "Extended Properties, Initial File Name")]
        [Description("Attach a database file on connect.")]
        [Category("Configuration")]
        [DefaultValue(null)]
        public virtual string AttachDbFilename
        {
            get
            {
                return GetProperty<string>();
            }
            set
            {
                base.SetProperty(value);
            }
        }

        [DesignLevel(DesignLevel.Advanced)]
        [DisplayName("Failover Partner")]
        [ConnectionStringValue("Failover Partner")]
        [Description("If you connect with ADO.NET or the SQL Native Client to a database that is being mirrored, your application can take advantage of the drivers ability to automatically redirect connections when a database mirroring failover occurs. You must specify the initial principal server and database in the connection string and the failover partner server.")]
        [Category("Configuration")]
        [DefaultValue(null)]
        public virtual string FailoverPartner
        {
            get
            {
                return GetProperty<string>();
            }
            set
            {
                base.SetProperty(value);
            }
        }

        [ConnectionStringValue("Type System Version")]
        [DesignLevel(DesignLevel.Advanced)]
        [DisplayName("Type System Version")]
        [Category("Configuration")]
        [Description("A string value that indicates the type system the application expects.")]
        [DefaultValue(null)]
        public virtual string TypeSystemVersion
        {
            get
            {
                return GetProperty<string>();
            }
            set
            {
                base.SetProperty(value);
            }
        }

        [DesignLevel(DesignLevel.Advanced)]
        [DisplayName("Workstation ID")]
        [DefaultValue(null)]
        [ConnectionStringValue("Workstation ID", "wsid")]
        [Description("The name of the workstation connecting to SQL Server. The ID must be 128 characters or less.")]
        [Category("Configuration")]
        public virtual string WorkstationId
        {
            get
            {
                return GetProperty<string>();
            }
            set
            {
                base.SetProperty(value);
            }
        }

        [ConnectionStringValue("Asynchronous Processing", "Async")]
        [DesignLevel(DesignLevel.Advanced)]
        [DisplayName("Asynchronous Processing")]
        [Category("Configuration")]
        [Description("To use the User Instance functionality you need to enable it on the SQL Server.")]
        [DefaultValue(false)]
        public virtual bool AsynchronousProcessing
        {
            get
            {
                return GetProperty<bool>();
            }
            set
            {
                base.SetProperty(value);
            }
        }

        /// <summary>
        /// Defaults to false at the advanced level; SqlAzureConnectionStringObject overrides it to
        /// default to true at the basic level.
        /// </summary>
        [DisplayName("Encrypt")]
        [DesignLevel(DesignLevel.Advanced)]
        [Category("Configuration")]
        [Description("When true, SQL Server uses SSL encryption for all data sent between the client and server if the server has a certificate installed.")]
        [DefaultValue(false)]
        public virtual bool Encrypt
        {
            get
            {
                return GetProperty<bool>();
            }
            set
            {
                base.SetProperty(value);
            }
        }

        [ConnectionStringValue("Context Connection")]
        [DesignLevel(DesignLevel.Advanced)]
        [DisplayName("Context Connection")]
        [Category("Configuration")]
        [Description("true if an in-process connection to SQL Server should be made.")]
        [DefaultValue(false)]
        public virtual bool ContextConnection
        {
            get
            {
                return GetProperty<bool>();
            }
            set
            {
                base.SetProperty(value);
            }
        }

        /// <summary>
        /// SqlAzureConnectionStringObject overrides this to show it at the basic design level.
        /// </summary>
        [DisplayName("Trust Server Certificate")]
        [DesignLevel(DesignLevel.Advanced)]
        [Category("Configuration")]
        [Description("When set to true, SSL is used to encrypt the channel when bypassing walking the certificate chain to validate trust. If TrustServerCertificate is set to true and Encrypt is set to false, the channel is not encrypted.")]
        [DefaultValue(false)]
        public virtual bool TrustServerCertificate
        {
            get
            {
                return GetProperty<bool>();
            }
            set
            {
                base.SetProperty(value);
            }
        }

        [ConnectionStringValue("Connection Timeout", "Connect Timeout, Timeout")]
        [DisplayName("Connection Timeout")]
        [DesignLevel(DesignLevel.Advanced)]
        [Category("Configuration")]
        [Description("Maximum time (in seconds) to wait for a free connection from the pool.")]
        [DefaultValue(15)]
        public virtual int ConnectionTimeout
        {
            get
            {
                return GetProperty<int>();
            }
            set
            {
                // A negative timeout is stored as 0, so -5 becomes 0; zero and above are kept as
                // given.
                if (value < 0)
                    value = 0;
                base.SetProperty(value);
            }
        }

        [DisplayName("Connection Lifetime")]
        [ConnectionStringValue("Connection Lifetime", "Load Balance Timeout")]
        [DesignLevel(DesignLevel.Advanced)]
        [Category("Configuration")]
        [Description("Maximum life time (in seconds) of the connection")]
        [DefaultValue(0)]
        public virtual int ConnectionLifetime
        {
            get
            {
                return GetProperty<int>();
            }
            set
            {
                // Same clamp as ConnectionTimeout: -10 is stored as 0.
                if (value < 0)
                    value = 0;
                base.SetProperty(value);
            }
        }

        [ConnectionStringValue("Packet Size")]
        [DesignLevel(DesignLevel.Advanced)]
        [DisplayName("Packet Size")]
        [Category("Configuration")]
        [Description("Size in bytes of the network packets used to communicate with an instance of SQL Server. The packet size can be greater than or equal to 512 and less than or equal to 32767.")]
        [DefaultValue(8192)]
        public virtual int PacketSize
        {
            get
            {
                return GetProperty<int>();
            }
            set
            {
                // Clamps into 512 through 32768: 100 is stored as 512, 40000 as 32768, and 8192 is
                // kept.
                if (value < 512)
                    value = 512;
                else if (value > 32768)
                    value = 32768;
                base.SetProperty(value);
            }
        }

        [DisplayName("Replication")]
        [DesignLevel(DesignLevel.Advanced)]
        [Category("Configuration")]
        [Description("Enables or disables replication.")]
        [DefaultValue(false)]
        public virtual bool Replication
        {
            get
            {
                return GetProperty<bool>();
            }
            set
            {
                base.SetProperty(value);
            }
        }

        [DisplayName("Enlist")]
        [DesignLevel(DesignLevel.Advanced)]
        [Category("Configuration")]
        [Description("Enables or disables serviced components to automatically enlist in distributed transactions.")]
        [DefaultValue(true)]
        public virtual bool Enlist
        {
            get
            {
                return GetProperty<bool>();
            }
            set
            {
                base.SetProperty(value);
            }
        }

        [DisplayName("Pooling")]
        [DesignLevel(DesignLevel.Advanced)]
        [Category("Configuration")]
        [Description("Enables or disables connection pooling.")]
        [DefaultValue(true)]
        public virtual bool Pooling
        {
            get
            {
                return GetProperty<bool>();
            }
            set
            {
                base.SetProperty(value);
            }
        }

        [DisplayName("Max Pool Size")]
        [DesignLevel(DesignLevel.Advanced)]
        [Category("Configuration")]
        [Description("Maximum number of connections in a pool.")]
        [ConnectionStringValue("Max Pool Size")]
        [DefaultValue(100)]
        public virtual int MaxPoolSize
        {
            get
            {
                return GetProperty<int>();
            }
            set
            {
                // Zero or a negative value becomes 1, so at least one pooled connection is
                // allowed.
                if (value < 1)
                    value = 1;
                base.SetProperty(value);
            }
        }

        [DisplayName("Min Pool Size")]
        [DesignLevel(DesignLevel.Advanced)]
        [Category("Configuration")]
        [ConnectionStringValue("Min Pool Size")]
        [Description("Minimum number of connections in a pool.")]
        [DefaultValue(0)]
        public virtual int MinPoolSize
        {
            get
            {
                return GetProperty<int>();
            }
            set
            {
                // A negative value becomes 0, the same as the default.
                if (value < 0)
                    value = 0;
                base.SetProperty(value);
            }
        }
    }
}
