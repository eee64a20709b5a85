/*
 * Imports a SQL Server database schema into a model project by specializing DatabaseImporter. The
 * constructor registers the standard mappings from SQL Server data types to model type names, and
 * the overridden hooks adjust what the base importer produces. On connect the server version is
 * logged, and an added producer gets a unique name and a configuration element. While the project
 * is written, the producer and importer XML namespaces are declared, and while columns are mapped,
 * computed, row-guid, timestamp and unmapped columns get extra attributes or save flags.
 * TypeMapper is the data-type/type-name pair the mappings are built from.
 */
using System;
using System.Collections.Generic;
using GalreTo.Runtime.Database;
using GalreTo.Runtime.Database.Management;
using GalreTo.Runtime.Utilities;
using GalreTo.Model;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Import;
using GalreTo.Runtime;
using System.Xml;
using System.ComponentModel;

namespace GalreTo.Importers.Database
{
    [DisplayName("Microsoft SQL Server 2000 or higher database")]
    public class SqlServerImporter : DatabaseImporter
    {
        public const string SqlServerProducerNamespaceUri = "http://www.sytara.com/codefluent/producers.sqlserver/2005/1";
        public const string SqlServerProducerNamespacePrefix = "cfps";

        public SqlServerImporter()
        {
            // Each call to GetStandardTypeMappers builds new TypeMapper objects, so every importer
            // instance starts from its own copy of the defaults.
            foreach (var typeMapper in GetStandardTypeMappers())
            {
                AddTypeMapper(typeMapper);
            }
        }

        protected override void AddProducer()
        {
            // An existing producer with this name stops the method, so importing again into the
            // same project does not add a second SQL Server producer.
            if (ProducerExists("SQL Server"))
                return;
            string uniqueName = GetUniqueProducerName("SQL Server");
            // A null name means no usable name was found, and no producer is created.
            if (uniqueName == null)
                return;

            Producer = new Producer();
            Producer.Name = uniqueName;
            Producer.TypeName = "GalreTo.Producers.SqlServer.SqlServerProducer, GalreTo.Producers.SqlServer";
            ModelProject.Producers.Add(Producer);
            XmlElement confElement = Producer.GetChildConfigurationElement();
            // The connection string is stored on the producer only when it differs, ignoring case,
            // from the project default, so matching strings are not written twice.
            if (string.Compare(ConnectionString, ModelProject.DefaultConnectionString, StringComparison.OrdinalIgnoreCase) != 0)
                XmlUtilities.SetAttribute(confElement, "connectionString", ConnectionString);
            // Writes the lowercase string "true", so the producer also generates views.
            XmlUtilities.SetAttribute(confElement, "produceViews", true.ToString().ToLowerInvariant());
        }

        protected override void OnDatabaseConnect(GalreTo.Runtime.Database.Management.Database database)
        {
            // The direct cast assumes the connected database is the SQL Server management type
            // that DatabaseTypeName names; any other type throws InvalidCastException.
            GalreTo.Runtime.Database.Management.SqlServer.Database sqlServerDatabase = (GalreTo.Runtime.Database.Management.SqlServer.Database)database;
            base.OnImporting(VerbosityLevel.DetailedSchemaDescription, "Sql Server Version: '" + sqlServerDatabase.Version + "'");
        }

        #region modelProject

        protected override void OnModelProjectWritingAttributes(object sender, XmlWriteEventArgs e)
        {
            base.OnModelProjectWritingAttributes(sender, e);
            // Each namespace is declared only when the writer has no prefix for it yet, which
            // avoids a duplicate xmlns attribute on the root element.
            if (string.IsNullOrEmpty(e.Writer.LookupPrefix(SqlServerProducerNamespaceUri)))
                e.Writer.WriteAttributeString("xmlns", SqlServerProducerNamespacePrefix, null, SqlServerProducerNamespaceUri);
            if (string.IsNullOrEmpty(e.Writer.LookupPrefix(Constants.SqlServerImporterNamespaceUri)))
                e.Writer.WriteAttributeString("xmlns", Constants.SqlServerImporterNamespacePrefix, null, Constants.SqlServerImporterNamespaceUri);
        }

        #endregion

        #region db -> codeFluentModel mapping


        protected override bool IsNullSchema(string schema)
        {
            // The "dbo" schema, in any casing, counts as no schema, so its tables are not
            // qualified by schema in the model; other names go to the base rule.
            if (string.Compare(schema, "dbo", StringComparison.OrdinalIgnoreCase) == 0)
                return true;
            return base.IsNullSchema(schema);
        }

        protected override void FinishProperty(Column column, GalreTo.Model.Property property)
        {
            // A computed column is not saved and is read back after each save. Its expression is
            // kept in the producer namespace so the producer can emit the column again.
            if (column != null && !string.IsNullOrEmpty(column.ComputedText))
            {
                property.MustSave = false;
                property.MustReadOnSave = true;
                property.IsReadOnly = true;
                XmlUtilities.SetAttribute(property.Element, "compute", SqlServerProducerNamespaceUri, column.ComputedText);
            }

            // Casting a null column gives null, so the row-guid step is skipped without a column.
            GalreTo.Runtime.Database.Management.SqlServer.Column sqlColumn = (GalreTo.Runtime.Database.Management.SqlServer.Column)column;
            if (sqlColumn != null && sqlColumn.IsRowGuid)
            {
                XmlUtilities.SetAttribute(property.Element, "rowguidcol", SqlServerProducerNamespaceUri, "true");
                // A row-guid column is hidden from editing UI, since the database supplies its
                // value.
                property.UIEnabled = false;
            }

            base.FinishProperty(column, property);
        }

        protected override void AddProperty(Column column, GalreTo.Model.Property newProperty, GalreToMapType type)
        {
            // An unmapped type keeps its raw SQL Server data type as an attribute in the producer
            // namespace, so the original column type is not lost.
            if (type != null && type.IsUnmapped)
                XmlUtilities.SetAttribute(newProperty.Element, "dataType", SqlServerProducerNamespaceUri, type.DataType);

            // A column whose mapped DataType is "timestamp" in any casing, such as "Timestamp",
            // gets MustSave false, because the server sets that value itself.
            if (column != null && column.GalreToType != null && string.Compare(column.GalreToType.DataType, "timestamp", StringComparison.OrdinalIgnoreCase) == 0)
                newProperty.MustSave = false;
        }

        #endregion

        #region default mapping of Sql Server type to codeFluent type

        /// <summary>
        /// Several SQL types share a target: "datetime", "smalldatetime", "datetime2" and
        /// "datetimeoffset" all become "datetime", and "timestamp" and "rowversion" both become
        /// "byte[]". The list is rebuilt and returned as a new array on each call.
        /// </summary>
        public static TypeMapper[] GetStandardTypeMappers()
        {
            var standardMappers = new List<TypeMapper>();
            standardMappers.Add(new TypeMapper("int", "int"));
            standardMappers.Add(new TypeMapper("nvarchar", "string"));
            standardMappers.Add(new TypeMapper("nchar", "string"));
            standardMappers.Add(new TypeMapper("varchar", "string"));
            standardMappers.Add(new TypeMapper("char", "string"));
            standardMappers.Add(new TypeMapper("text", "string"));
            standardMappers.Add(new TypeMapper("ntext", "string"));
            standardMappers.Add(new TypeMapper("bit", "bool"));
            standardMappers.Add(new TypeMapper("smallint", "short"));
            standardMappers.Add(new TypeMapper("bigint", "long"));
            standardMappers.Add(new TypeMapper("tinyint", "byte"));
            standardMappers.Add(new TypeMapper("money", "currency"));
            standardMappers.Add(new TypeMapper("smallmoney", "currency"));
            standardMappers.Add(new TypeMapper("datetime", "datetime"));
            standardMappers.Add(new TypeMapper("smalldatetime", "datetime"));
            standardMappers.Add(new TypeMapper("date", "date"));
            standardMappers.Add(new TypeMapper("time", "time"));
            standardMappers.Add(new TypeMapper("datetime2", "datetime"));
            standardMappers.Add(new TypeMapper("datetimeoffset", "datetime"));

            standardMappers.Add(new TypeMapper("float", "double"));
            standardMappers.Add(new TypeMapper("real", "float"));
            standardMappers.Add(new TypeMapper("image", "blob"));
            standardMappers.Add(new TypeMapper("binary", "byte[]"));
            standardMappers.Add(new TypeMapper("varbinary", "byte[]"));
            standardMappers.Add(new TypeMapper("xml", "xml"));
            standardMappers.Add(new TypeMapper("timestamp", "byte[]"));
            standardMappers.Add(new TypeMapper("rowversion", "byte[]"));
            standardMappers.Add(new TypeMapper("sql_variant", "object"));
            standardMappers.Add(new TypeMapper("uniqueidentifier", "guid"));

            standardMappers.Add(new TypeMapper("numeric", "decimal"));
            standardMappers.Add(new TypeMapper("decimal", "decimal"));

            return standardMappers.ToArray();
        }

        /// <summary>
        /// The setter ignores its value, so the importer always reports the SQL Server database
        /// management type.
        /// </summary>
        public override string DatabaseTypeName { get { return typeof(GalreTo.Runtime.Database.Management.SqlServer.Database).AssemblyQualifiedName; } set { } }
        #endregion
    }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class TypeMapper
    {
        /// <summary>
        /// Both shorter constructors chain to the three-argument one, so AttributesList is never
        /// null after construction.
        /// </summary>
        public TypeMapper()
            : this(null)
        {
        }

        public TypeMapper(string dataType)
            : this(dataType, null)
        {
        }

        public TypeMapper(string dataType, string typeName)
        {
            AttributesList = new List<Attribute>();
            DataType = dataType;
            TypeName = typeName;
        }

        /// <summary>
        /// Joins the attributes with commas through ConvertUtilities.Concatenate, for display in
        /// designers and diagnostics.
        /// </summary>
        public override string ToString()
        {
            return "[TypeName: " + TypeName + ";DataType: " + DataType + ";Attributes: " + ConvertUtilities.Concatenate(Attributes, ",") + "]";
        }


        [Description("Defines the type name.")]
        [Category("Input")]
        [ModelLevel(ModelLevel.T4)]
        [DisplayName("Type Name")]
        [DefaultValue(null)]
        public string TypeName { get; set; }


        [Description("Defines the data type.")]
        [ModelLevel(ModelLevel.T4)]
        [DisplayName("Data Type")]
        [Category("Input")]
        [DefaultValue(null)]
        public string DataType { get; set; }

        /// <summary>
        /// Defines the attributes.
        /// </summary>
        [DefaultValue(null)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlIgnore]
        [ModelLevel(ModelLevel.T4)]
        [Category("Input")]
        [DisplayName("Attributes")]
        [Description("Defines attributes.")]
        public List<Attribute> AttributesList { get; private set; }

        /// <summary>
        /// AttributesList is excluded from XML serialization, so this array property carries the
        /// attributes instead.
        /// </summary>
        [Browsable(false)]
        public Attribute[] Attributes
        {
            get
            {
                // The getter returns a new array each time, so changes to it do not reach
                // AttributesList.
                if (AttributesList != null)
                    return AttributesList.ToArray();
                return null;
            }
            set
            {
                // Assigning null resets to an empty list, so AttributesList stays non-null, and a
                // given array is copied into a new list.
                if (value == null)
                    AttributesList = new List<Attribute>();
                else
                    AttributesList = new List<Attribute>(value);
            }
        }
    }
}
