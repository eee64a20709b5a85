using System;
using GalreTo.Runtime.Database.Management.Oracle;
using System.Windows.Forms;

namespace GalreTo.Runtime.Database.Design
{
    /// <summary>
    /// Provide strongly typed access for OracleConnection.
    /// </summary>
    /// <remarks>
    /// Provide strongly typed access for OracleConnection.
    /// </remarks>
    public class OracleConnectionStringObject : ConnectionStringObject
    {
        /// <summary>
        /// Create a new instance of OracleConnectionStringObject.
        /// </summary>
        /// <param name="connectionString">A connection string appropriate for the target database.</param>
        public OracleConnectionStringObject(string connectionString)
            : base(connectionString)
        {
        }

        /// <summary>
        /// Set the database name from the default namespace if the database is not already set.
        /// </summary>
        /// <param name="defaultNamespace">The default namespace to use to set the database name.</param>
        public override void SetDefaultNamespace(string defaultNamespace)
        {
            // An existing database name, even one the user typed, is never overwritten; only a
            // null or empty name takes the escaped namespace.
            if (String.IsNullOrEmpty(this.DatabaseName))
                this.DatabaseName = GalreToConfiguration.EscapeDatabaseName(defaultNamespace);
        }

        /// <summary>
        /// Test the connection of the ConnectionStringObject.
        /// </summary>
        /// <param name="owner">The owner window.</param>
        public override void TestConnection(IWin32Window owner)
        {
            // The string is built with the true flag; Password carries no ConnectionStringValue
            // attribute, and this call may be what brings such values into the test string.
            string lConnectionString = this.ToString(true);

            try
            {
                // Constructing the database object can itself throw, for example on a malformed
                // string; the catch below reports that the same way as a failed existence check.
                GalreTo.Runtime.Database.Management.Oracle.Database lDatabase = new GalreTo.Runtime.Database.Management.Oracle.Database(lConnectionString);

                // A failed connection may surface as Exists being false with the cause kept in
                // LastError rather than thrown, so both paths must be reported.
                if (!lDatabase.Exists)
                {
                    // Return here so the success message is not shown after the error.
                    MessageBox.Show(owner, GalreToRuntimeException.GetInterestingExceptionMessage(lDatabase.LastError), Caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // Unlike the error boxes, this call passes no owner, so the box is not parented to
                // the owner window.
                MessageBox.Show("Connected to server successfully.", Caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception e)
            {
                // Every exception is caught and shown as a message, so a test failure never
                // propagates to the designer.
                MessageBox.Show(owner, GalreToRuntimeException.GetInterestingExceptionMessage(e), Caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Get the default connection string from a default namespace.
        /// </summary>
        /// <param name="defaultNamespace">The default namespace used to get the default connection string.</param>
        /// <returns>The default connection string.</returns>
        public static string GetDefaultConnectionString(string defaultNamespace)
        {
            // A configured default server replaces LOCALHOST in the host part; port 1521, service
            // XE, the placeholders and SYSDBA stay fixed in both branches.
            string lServer = GalreToConfiguration.DefaultPersistenceServer;

            // Null and empty both fall back to LOCALHOST, so an empty configuration setting never
            // produces "HOST=)".
            if (string.IsNullOrEmpty(lServer))
                return "SERVER=(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST=LOCALHOST)(PORT=1521))(CONNECT_DATA=(SERVICE_NAME=XE)));uid=<UserName>;pwd=<Password>;DBA Privilege=SYSDBA;";

            // The server is inserted without escaping, so a value containing parentheses or
            // semicolons changes the structure of the descriptor.
            return "SERVER=(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST=" + lServer + ")(PORT=1521))(CONNECT_DATA=(SERVICE_NAME=XE)));uid=<UserName>;pwd=<Password>;DBA Privilege=SYSDBA;";
        }

        /// <summary>
        /// Get or set the server name to connect to.
        /// </summary>
        /// <remarks>
        /// Get or set the server name to connect to.
        /// </remarks>
        [ConnectionStringValue("Server")]
        [System.ComponentModel.DefaultValue(null)]
        [System.ComponentModel.DisplayName("Server Name")]
        [System.ComponentModel.Category("Configuration")]
        [GalreTo.Runtime.Design.DesignLevel(GalreTo.Runtime.Design.DesignLevel.Advanced)]
        public string ServerName
        {
            get
            {
                // The property name is presumably supplied implicitly to GetProperty, so renaming
                // the property can change which stored value it reads.
                return this.GetProperty<string>();
            }
            set
            {
                this.SetProperty<string>(value);
            }
        }

        /// <summary>
        /// Gets or sets the name of the database.
        /// </summary>
        /// <value>The name of the database.</value>
        [ConnectionStringValue("Database")]
        [System.ComponentModel.DefaultValue(null)]
        [System.ComponentModel.DisplayName("Database Name")]
        [System.ComponentModel.Category("Configuration")]
        [System.ComponentModel.Description("The database name to connect to.")]
        [GalreTo.Runtime.Design.DesignLevel(GalreTo.Runtime.Design.DesignLevel.Advanced)]
        public string DatabaseName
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
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>The name of the user.</value>
        [ConnectionStringValue("User ID")]
        [System.ComponentModel.DefaultValue(null)]
        [System.ComponentModel.DisplayName("User Name")]
        [System.ComponentModel.Category("Security")]
        [System.ComponentModel.Description("The user name to use if not in integrated security.")]
        [GalreTo.Runtime.Design.DesignLevel(GalreTo.Runtime.Design.DesignLevel.Advanced)]
        public string UserName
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
        /// Gets or sets the password.
        /// </summary>
        /// <value>The password.</value>
        [System.ComponentModel.DefaultValue(null)]
        [System.ComponentModel.DisplayName("Password")]
        [System.ComponentModel.Category("Security")]
        [System.ComponentModel.Description("The password to use if not in integrated security.")]
        [System.ComponentModel.PasswordPropertyText(true)]
        [GalreTo.Runtime.Design.DesignLevel(GalreTo.Runtime.Design.DesignLevel.Advanced)]
        public string Password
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
        /// Get or sets the privilege used to connect.
        /// </summary>
        [ConnectionStringValue("DBA Privilege")]
        [System.ComponentModel.DefaultValue(null)]
        [System.ComponentModel.DisplayName("Privileges")]
        [System.ComponentModel.Category("Security")]
        [System.ComponentModel.Description("Oracle allows database administrators to connect to Oracle Database with either SYSDBA or SYSOPER privileges.")]
        [GalreTo.Runtime.Design.DesignLevel(GalreTo.Runtime.Design.DesignLevel.Advanced)]
        public string Privileges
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
        /// Optimizes connection pooling for RAC database by balancing work requests across RAC instances.
        /// </summary>
        [ConnectionStringValue("Load Balancing")]
        [System.ComponentModel.DefaultValue(false)]
        [System.ComponentModel.DisplayName("Load Balancing")]
        [System.ComponentModel.Category("Configuration")]
        [System.ComponentModel.Description("Optimizes connection pooling for RAC database by balancing work requests across RAC instances.")]
        [GalreTo.Runtime.Design.DesignLevel(GalreTo.Runtime.Design.DesignLevel.Expert)]
        public bool LoadBalancing
        {
            get
            {
                return this.GetProperty<bool>();
            }
            set
            {
                // LoadBalancing defaults to false and maps to "Load Balancing"; Enlist and Pooling
                // below have no ConnectionStringValue attribute.
                this.SetProperty<bool>(value);
            }
        }

        /// <summary>
        /// Enables or disables serviced components to automatically enlist in distributed transactions.
        /// </summary>
        [System.ComponentModel.DefaultValue(false)]
        [System.ComponentModel.DisplayName("Enlist")]
        [System.ComponentModel.Category("Configuration")]
        [System.ComponentModel.Description("Enables or disables serviced components to automatically enlist in distributed transactions.")]
        [GalreTo.Runtime.Design.DesignLevel(GalreTo.Runtime.Design.DesignLevel.Expert)]
        public bool Enlist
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

        /// <summary>
        /// Maximum time (in seconds) to wait for a free connection from the pool.
        /// </summary>
        [ConnectionStringValue("Connection Timeout")]
        [System.ComponentModel.DefaultValue(15)]
        [System.ComponentModel.DisplayName("Connection Timeout")]
        [System.ComponentModel.Category("Configuration")]
        [System.ComponentModel.Description("Maximum time (in seconds) to wait for a free connection from the pool")]
        [GalreTo.Runtime.Design.DesignLevel(GalreTo.Runtime.Design.DesignLevel.Expert)]
        public int ConnectionTimeout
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

        /// <summary>
        /// Maximum life time (in seconds) of the connection.
        /// </summary>
        [ConnectionStringValue("Connection Lifetime")]
        [System.ComponentModel.DefaultValue(0)]
        [System.ComponentModel.DisplayName("Connection Lifetime")]
        [System.ComponentModel.Category("Configuration")]
        [System.ComponentModel.Description("Maximum life time (in seconds) of the connection")]
        [GalreTo.Runtime.Design.DesignLevel(GalreTo.Runtime.Design.DesignLevel.Expert)]
        public int ConnectionLifetime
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

        /// <summary>
        /// Enables or disables connection pooling.
        /// </summary>
        [System.ComponentModel.DefaultValue(true)]
        [System.ComponentModel.DisplayName("Pooling")]
        [System.ComponentModel.Category("Configuration")]
        [System.ComponentModel.Description("Enables or disables connection pooling.")]
        [GalreTo.Runtime.Design.DesignLevel(GalreTo.Runtime.Design.DesignLevel.Expert)]
        public bool Pooling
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

        /// <summary>
        /// Controls the number of connections that are closed when an excessive amount of established connections are unused.
        /// </summary>
        [ConnectionStringValue("Decr Pool Size")]
        [System.ComponentModel.DefaultValue(1)]
        [System.ComponentModel.DisplayName("Decr Pool Size")]
        [System.ComponentModel.Category("Configuration")]
        [System.ComponentModel.Description("Controls the number of connections that are closed when an excessive amount of established connections are unused.")]
        [GalreTo.Runtime.Design.DesignLevel(GalreTo.Runtime.Design.DesignLevel.Expert)]
        public int DecrPoolSize
        {
            get
            {
                return this.GetProperty<int>();
            }
            set
            {
                // Negative sizes are clamped to zero rather than rejected, so the grid accepts -3
                // and stores 0.
                if (value < 0)
                    value = 0;

                this.SetProperty<int>(value);
            }
        }

        /// <summary>
        /// Controls the number of connections that are established when all the connections in the pool are used.
        /// </summary>
        [ConnectionStringValue("Incr Pool Size")]
        [System.ComponentModel.DefaultValue(5)]
        [System.ComponentModel.DisplayName("Incr Pool Size")]
        [System.ComponentModel.Category("Configuration")]
        [System.ComponentModel.Description("Controls the number of connections that are established when all the connections in the pool are used.")]
        [GalreTo.Runtime.Design.DesignLevel(GalreTo.Runtime.Design.DesignLevel.Expert)]
        public int IncrPoolSize
        {
            get
            {
                return this.GetProperty<int>();
            }
            set
            {
                // Negative sizes are clamped to zero rather than rejected.
                if (value < 0)
                    value = 0;

                this.SetProperty<int>(value);
            }
        }

        /// <summary>
        /// Maximum number of connections in a pool.
        /// </summary>
        [ConnectionStringValue("Max Pool Size")]
        [System.ComponentModel.DefaultValue(100)]
        [System.ComponentModel.DisplayName("Max Pool Size")]
        [System.ComponentModel.Category("Configuration")]
        [System.ComponentModel.Description("Maximum number of connections in a pool.")]
        [GalreTo.Runtime.Design.DesignLevel(GalreTo.Runtime.Design.DesignLevel.Expert)]
        public int MaxPoolSize
        {
            get
            {
                return this.GetProperty<int>();
            }
            set
            {
                // Negative values are clamped to zero; nothing here keeps MaxPoolSize at or above
                // MinPoolSize, so Min 10 with Max 5 is accepted.
                if (value < 0)
                    value = 0;

                this.SetProperty<int>(value);
            }
        }

        /// <summary>
        /// Minimum number of connections in a pool.
        /// </summary>
        [ConnectionStringValue("Min Pool Size")]
        [System.ComponentModel.DefaultValue(1)]
        [System.ComponentModel.DisplayName("Min Pool Size")]
        [System.ComponentModel.Category("Configuration")]
        [System.ComponentModel.Description("Minimum number of connections in a pool.")]
        [GalreTo.Runtime.Design.DesignLevel(GalreTo.Runtime.Design.DesignLevel.Expert)]
        public int MinPoolSize
        {
            get
            {
                return this.GetProperty<int>();
            }
            set
            {
                // Negative values are clamped to zero; nothing here compares the value with
                // MaxPoolSize.
                if (value < 0)
                    value = 0;

                this.SetProperty<int>(value);
            }
        }
    }
}
