namespace GalreTo.Runtime.SQLite.Management {
    using System;
    using System.Data;
    using System.Runtime;
    using GalreTo.Runtime.Database;
    using GalreTo.Runtime.Database.Management;
    using GalreTo.Runtime.Utilities;
    using GalreTo.Runtime.Database.Utilities;

    /// <summary>
    /// Represents a SQLite database.
    /// </summary>
    public class Database : GalreTo.Runtime.Database.Management.Database {
        private bool _informationRead;
        private DataTable _dataTypes;

        /// <summary>
        /// Initializes a new instance of the <see cref="Database"/> class.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        public Database(string connectionString)
            : base(connectionString) {
        }

        /// <summary>
        /// Gets the parent database.
        /// </summary>
        /// <value>The parent database.</value>
        public new Database Parent {
            get { return (Database)base.Parent; }
        }

        /// <summary>
        /// Gets the name of the database product.
        /// </summary>
        /// <value>The name of the database product.</value>
        public override string ProductName {
            get {
                this.ReadInformation();

                return base.ProductName;
            }
            protected set { base.ProductName = value; }
        }

        /// <summary>
        /// Gets the database product version.
        /// </summary>
        /// <value>The database product version.</value>
        public override string ProductVersion {
            get {
                this.ReadInformation();

                return base.ProductVersion;
            }
            protected set { base.ProductVersion = value; }
        }

        /// <summary>
        /// Loads product name and version once, on first access of either property.
        /// </summary>
        private void ReadInformation() {
            if (this._informationRead) {
                return;
            }

            DataTable dt = this.GetSchema("DATASOURCEINFORMATION");

            if (dt == null) {
                return;
            }

            this.ProductName = dt.GetCellValue<string>("DataSourceProductName", null);
            this.ProductVersion = dt.GetCellValue<string>("DataSourceProductVersion", null);

            // The flag is set only after a successful read, so a null schema result makes the next
            // property access try again.
            this._informationRead = true;
        }

        internal DataTable DataTypes {
            get
            {
                // The type table is read on first use and cached; a null result is not cached and
                // is fetched again next time.
                if (this._dataTypes == null) {
                    this._dataTypes = this.GetSchema("DATATYPES");
                }

                return this._dataTypes;
            }
        }

        /// <summary>
        /// Gets the GalreTo type that matches the specified database type.
        /// </summary>
        /// <param name="dataType">The database type.</param>
        /// <returns>The matching GalreTo type.</returns>
        public GalreTo.Runtime.Database.Management.GalreToMapType GetSQLiteGalreToType(object dataType) {
            string dt = dataType as string;

            if (dt == null) {
                return null;
            }

            DataTable dataTypes = this.DataTypes;

            GalreTo.Runtime.Database.Management.GalreToMapType type = Column.GetSQLiteGalreToType(dataType);

            // Without the provider type table, the keyword mapping is returned unchanged.
            if (dataTypes == null) {
                return type;
            }

            for (int i = 0; i < dataTypes.Rows.Count; i++) {
                string typeName = dataTypes.GetCellValue<string>("TypeName", i, null);

                // The declared name must equal the provider type name ignoring case; partial
                // matches are left to the keyword mapping.
                if (typeName != null && (string.Compare(dt, typeName, StringComparison.OrdinalIgnoreCase) == 0)) {
                    string clrType = dataTypes.GetCellValue<string>("DataType", i, null);

                    if (clrType != null) {
                        Type t = clrType.GetType(false);

                        if (t != null) {
                            type.ClrType = t;
                        }
                    }

                    // DateTime2 acts as a "not found" marker here, so a provider row that really
                    // reports DateTime2 leaves the keyword-based DbType in place.
                    DbType dbType = dataTypes.GetCellValue<DbType>("ProviderDbType", i, DbType.DateTime2);

                    if (dbType != DbType.DateTime2) {
                        type.DbType = dbType;
                    }

                    return type;
                }
            }

            // With no exact provider match, a fresh keyword mapping is returned.
            return Column.GetSQLiteGalreToType(dataType);
        }

        /// <summary>
        /// Creates a new connection with the current database.
        /// </summary>
        /// <returns>The new connection.</returns>
        public override IDbConnection NewConnection() {
            return new System.Data.SQLite.SQLiteConnection(this.ConnectionString);
        }

        /// <summary>
        /// Creates the database.
        /// </summary>
        public override void Create() {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Drops the database.
        /// </summary>
        public override void Remove() {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets a value indicating whether this instance exists.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance exists; otherwise, <c>false</c>.
        /// </value>
        public override bool Exists {
            get {
                string fileName = this.GetConnectionStringValue<string>("data source", null);

                // The "uri" key is used only when no "data source" is present.
                if (fileName == null) {
                    fileName = this.GetConnectionStringValue<string>("uri", null);
                }

                if (fileName == null) {
                    return false;
                }

                // Unless FailIfMissing is set, opening creates the file, so the database is
                // reported as existing without checking disk.
                if (!this.GetConnectionStringValue("failifmissing", false)) {
                    return true;
                }

                return (fileName.FileExists());
            }
        }

        protected override GalreTo.Runtime.Database.Management.Table NewTable(DataRow row) {
            return new Table(this, row);
        }
    }
}
