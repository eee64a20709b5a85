using System.Xml.Serialization;
using System;
using System.ComponentModel;
using GalreTo.Runtime;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Xml.Schema;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Database;
using GalreTo.Runtime.Database.Management;

namespace GalreTo.Modeler.Design
{
    /// <summary>
    /// Represents a database connection information; it help defining the <see cref="GalreTo.Runtime.Database.Management.Database"/> properties and methods in the property grid.
    /// </summary>
    public class DbConnection
    {
        /// <summary>
        /// Cached instance, built on first access to Database and dropped by Reset.
        /// </summary>
        private Database _database;

        /// <summary>
        /// Gets or sets the database connection type name.
        /// </summary>
        /// <value>The database connection type name.</value>
        [Description("Defines the database or model source type name. Represents the type of underlying system to connect to.")]
        [ReadOnly(true)]
        [DisplayName("Database Type Name")]
        [Category("Configuration")]
        public string DatabaseTypeName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the database connection string.
        /// </summary>
        /// <value>The database connection string.</value>
        [Description("Specifies information about the database or model source and the means of connecting to it.")]
        [Editor(typeof(MultilineStringEditor), typeof(UITypeEditor))]
        [DisplayName("Connection String")]
        [Category("Configuration")]
        public string ConnectionString
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the properties tags description.
        /// </summary>
        /// <value>The properties tags description.</value>
        [Description("Describes the database or model source.")]
        [Category("Configuration")]
        [ReadOnly(true)]
        public string Description
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the item image index.
        /// </summary>
        /// <value>The item image index.</value>
        [Category("Configuration")]
        [Browsable(false)]
        public int ImageIndex
        {
            get;
            set;
        }

        /// <summary>
        /// Called by the designer when the connection string is changed.
        /// </summary>
        internal void Reset()
        {
            // The next read of Database builds a new instance from the current type name and
            // connection string.
            _database = null;
        }

        /// <summary>
        /// Gets the <see cref="GalreTo.Runtime.Database.Management.Database"/> instance referenced by this connection.
        /// </summary>
        /// <value>The <see cref="GalreTo.Runtime.Database.Management.Database"/> instance.</value>
        [Category("Description")]
        [XmlIgnore]
        [ReadOnly(true)]
        public Database Database
        {
            get
            {
                if (_database == null)
                {
                    try
                    {
                        // The type must have a constructor taking the connection string as its
                        // only argument.
                        Type t = AssemblyUtilities.GetType(this.DatabaseTypeName, true);
                        _database = (Database)Activator.CreateInstance(t, new object[] { this.ConnectionString });
                    }
                    catch (Exception e)
                    {
                        // Leaves the cache empty so a later read retries instead of keeping a
                        // failed instance; the error includes the type and connection string.
                        _database = null;
                        throw new GalreToRuntimeException("Cannot create database of type '" + this.DatabaseTypeName + "' with connection string '" + this.ConnectionString + "'.", e);
                    }
                }
                return _database;
            }
        }

        /// <summary>
        /// Gets the properties from the database.
        /// </summary>
        /// <value>The properties.</value>
        [Category("Description")]
        [XmlIgnore]
        public NamedCollection<DataProperty> Properties
        {
            get
            {
                // Database throws rather than returning null when creation fails, so this read
                // raises the same exception.
                return Database == null ? null : Database.Properties;
            }
        }
    }
}
