/*
 * Adapts the SQL Server connection string object for SQL Azure, keeping all of its storage and
 * changing only what differs. It tests the connection once, with no fallback. Its default string
 * targets TCP port 1433 with encryption on and trusted connection off. It keeps every
 * integrated-security key spelling out of the built string and hides IntegratedSecurity from the
 * grid. It also raises TrustServerCertificate and Encrypt to the basic design level.
 */
using System.Windows.Forms;
using System.ComponentModel;
using GalreTo.Runtime.Design;

namespace GalreTo.Runtime.Database.Design
{
    public class SqlAzureConnectionStringObject : SqlServerConnectionStringObject
    {
        public SqlAzureConnectionStringObject(string connectionString)
            : base(connectionString)
        {
        }
		
        /// <summary>
        /// Unlike the SQL Server version, a failure only shows the error recorded for the full
        /// string; it offers no retry against MASTER.
        /// </summary>
        public override void TestConnection(IWin32Window owner)
        {
            string connectionString = ToString(true);
            var db = new Management.SqlServer.Database(connectionString);
            if (!db.Exists)
            {
                MessageBox.Show(owner, db.LastError.Message, ConnectionStringObject.Caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            MessageBox.Show(owner, ConnectionStringObject.Success, ConnectionStringObject.Caption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        /// <summary>
        /// Being static new, this version runs only when called through this class name; the
        /// escaped namespace becomes the Database value.
        /// </summary>
        public static new string GetDefaultConnectionString(string defaultNamespace)
        {
            string database = GalreToConfiguration.EscapeDatabaseName(defaultNamespace);
            string defaultCodeFluentConfigurationServer = GalreToConfiguration.DefaultPersistenceServer;

            return "Server=tcp:<Server>.database.windows.net,1433;Database=" + database + ";User ID=<UserName>;Password=<Password>;Trusted_Connection=False;Encrypt=True;";
        }

        /// <summary>
        /// Each spelling is compared with ==, which is ordinal and case-sensitive; every other key
        /// falls through to the base rule.
        /// </summary>
        protected override bool AppendKey(string keyName)
        {
            if (keyName == "Integrated Security")
            {
                return false;
            }
            if (keyName == "IntegratedSecurity")
            {
                return false;
            }
            if (keyName == "Trusted_Connection")
            {
                return false;
            }
            if (keyName == "Trusted Connection")
            {
                return false;
            }
            return base.AppendKey(keyName);
        }

        /// <summary>
        /// Overridden only to hide the property from the grid; the value is still stored by the
        /// base object.
        /// </summary>
        [Browsable(false)]
        public override bool IntegratedSecurity
        {
            get
            {
                return base.IntegratedSecurity;
            }
            set
            {
                base.IntegratedSecurity = value;
            }
        }

        [DesignLevel(DesignLevel.Basic)]
        public override bool TrustServerCertificate
        {
            get
            {
                return base.TrustServerCertificate;
            }
            set
            {
                base.TrustServerCertificate = value;
            }
        }

        /// <summary>
        /// Defaults to true here, where the base class defaults to false.
        /// </summary>
        [DesignLevel(DesignLevel.Basic)]
        [DefaultValue(true)]
        public override bool Encrypt
        {
            get
            {
                return base.Encrypt;
            }
            set
            {
                base.Encrypt = value;
            }
        }
    }
}
