using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Design;
using GalreTo.Importers.Database;
using System.Xml.Serialization;

namespace GalreTo.Modeler.Design.Importers
{
    /// <summary>
    /// Defines the designer object for a database importer.
    /// </summary>
    /// <remarks>
    /// Properties having ModelLevelAttribute set to ModelLevel.Project can be set at project level as extended properties.
    /// </remarks>
    [DefaultProperty("DefaultNamespace")]
    public class DatabaseImporterDescriptor : ImporterDescriptor
    {
        /// <summary>
        /// Initializes a new instance of <see cref="DatabaseImporterDescriptor"/> class.
        /// </summary>
        public DatabaseImporterDescriptor()
        {
            // These five assignments match each property's DefaultValue attribute, so the property
            // grid shows them as unchanged and serializers that honour DefaultValue can skip
            // writing them; change both places together.
            KeyFormat = "{0}Id";
            GeneratedKeyFormat = "{0}Id";
            CreatePrimaryKeyColumn = true;
            SchemaIsNamespace = true;
            EnablePrimaryKeyPromotion = true;

            // The list properties have private setters, so these instances are the only ones a
            // descriptor ever holds; callers and deserialization fill them in place, and they are
            // never null after construction.
            this.KeyChoosers = new List<KeyChooser>();
            this.ColumnTypeMappers = new List<ColumnTypeMapper>();
            this.TypeMappers = new List<TypeMapper>();
            this.TableFormatters = new List<NameFormatter>();
            this.ColumnFormatters = new List<NameFormatter>();
            this.CommonFormatters = new List<NameFormatter>();

            // Every imported entity starts with ConcurrencyMode and TrackingModes set to "None"
            // unless the user edits this concept.
            EntityConcept = new Entity();
            EntityConcept.AttributesList.Add(new GalreTo.Importers.Database.Attribute("ConcurrencyMode", "None"));
            EntityConcept.AttributesList.Add(new GalreTo.Importers.Database.Attribute("TrackingModes", "None"));

            PropertyConcept = new Property();
            ProjectConcept = new Project();
            // "MustCreateDefaultHints" is added twice with the same value, so the project concept
            // starts with seven entries, not six; anything reading this list sees both.
            ProjectConcept.AttributesList.Add(new GalreTo.Importers.Database.Attribute("MustCreateDefaultHints", "False"));
            ProjectConcept.AttributesList.Add(new GalreTo.Importers.Database.Attribute("DefaultKeyPersistenceIdentity", "False"));
            ProjectConcept.AttributesList.Add(new GalreTo.Importers.Database.Attribute("MustCreateDefaultHints", "False"));
            ProjectConcept.AttributesList.Add(new GalreTo.Importers.Database.Attribute("DefaultTrackingModes", "None"));
            ProjectConcept.AttributesList.Add(new GalreTo.Importers.Database.Attribute("DefaultConcurrencyMode", "None"));
            // The value is kept as the string "4", like every attribute value here, and is not
            // parsed at this point.
            ProjectConcept.AttributesList.Add(new GalreTo.Importers.Database.Attribute("PersistenceShortNameLength", "4"));
        }

        /// <summary>
        /// Gets or sets attributes which will be added to the project.
        /// </summary>
        [Category("Output Attributes"),
        Description("Defines attributes to add to the project."),
        DisplayName("Project Concept"),
        ModelLevel(ModelLevel.Design),
        DefaultValue(null), XmlElement("Project")]
        public virtual Project ProjectConcept { get; set; }

        /// <summary>
        /// Gets or sets attributes which will be added to all imported entities.
        /// </summary>
        [Category("Output Attributes"),
        Description("Defines attributes to add to imported entities."),
        DisplayName("Entity Concept"),
        ModelLevel(ModelLevel.Design),
        DefaultValue(null), XmlElement("Entity")]
        public virtual Entity EntityConcept { get; set; }

        /// <summary>
        /// Gets or sets attributes which will be added to all imported properties.
        /// </summary>
        [Category("Output Attributes"),
        Description("Defines attributes to add to imported properties."),
        DisplayName("Property Concept"),
        ModelLevel(ModelLevel.Design),
        DefaultValue(null), XmlElement("Property")]
        public virtual Property PropertyConcept { get; set; }

        /// <summary>
        /// Gets or sets the database connection string.
        /// </summary>
        [ModelLevel(ModelLevel.Project),
        Category("Input"),
        Description("Defines the connection string for the database to be imported."),
        DisplayName("Connection String"),
        DefaultValue(""),
        Editor(typeof(ConnectionStringEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public virtual string ConnectionString { get; set; }

        /// <summary>
        /// Gets or sets the format for generated keys.
        /// {0} represents the column name.  
        /// </summary>
        [Category("Output"),
        Description("Defines the generated key format. {0} represents the column name."),
        DisplayName("Generated Key Format"),
        DefaultValue("{0}Id"),
        ModelLevel(ModelLevel.Design)]
        public virtual string GeneratedKeyFormat { get; set; }

        /// <summary>
        /// Determines if the importer must create primary keys for entities corresponding to tables without primary key.
        /// </summary>
        [Category("Output"),
        Description("Determines if the importer must create keys for entities corresponding to tables without primary key."),
        DisplayName("Create Primary Key Column"),
        DefaultValue(true),
        ModelLevel(ModelLevel.Design)]
        public virtual bool CreatePrimaryKeyColumn { get; set; }

        /// <summary>
        /// Determines if the importer must automatically promote a property as primary key, if none is found and a suitable one is found.
        /// </summary>
        [Category("Output"),
        Description("Determines if the importer will automatically promote a property as primary key, if node is defined and a suitable one is found."),
        DisplayName("Enable Primary Key Promotion"),
        DefaultValue(true), ModelLevel(ModelLevel.Design)]
        public virtual bool EnablePrimaryKeyPromotion { get; set; }

        /// <summary>
        /// Determines if the table schema (or owner for Oracle) will become the entity namespace. 
        /// </summary>
        [ModelLevel(ModelLevel.Design),
        Category("Input"),
        Description("Determines if the table schema (or 'owner' depending on database vendor terminology) will become the entity namespace."),
        DisplayName("Schema Is Namespace"),
        DefaultValue(true)]
        public virtual bool SchemaIsNamespace { get; set; }

        /// <summary>
        /// Defines a comma separated list of regular expression. If a schema matches one of this expression, it will not be imported.
        /// </summary>
        [ModelLevel(ModelLevel.Design),
        Category("Input Filtering"),
        Description("Defines a comma separated list of regular expression. If a schema matches one of this expression, it will not be imported."),
        DisplayName("Schema Filters"),
        DefaultValue(null)]
        public virtual string SchemaFilters { get; set; }

        /// <summary>
        /// Defines a comma separated list of regular expression. If a table full name (including schema) matches one of this expression, it will not be imported. 
        /// </summary>        
        [ModelLevel(ModelLevel.Design),
        Category("Input Filtering"),
        Description("Defines a comma separated list of regular expression. If a table full name (including schema) matches one of this expression, it will not be imported."),
        DisplayName("Table Full Name Filters"),
        DefaultValue(null)]
        public virtual string TableFullNameFilters { get; set; }

        /// <summary>
        /// Defines a comma separated list of regular expression. If a table name matches one of this expression, it will not be imported. 
        /// </summary>
        [ModelLevel(ModelLevel.Design),
        Category("Input Filtering"),
        Description("Defines a comma separated list of regular expression. If a table name matches one of this expression, it will not be imported."),
        DisplayName("Table Filters"),
        DefaultValue(null)]
        public virtual string TableFilters { get; set; }

        /// <summary>
        /// Defines a comma separated list of regular expression. If a column name matches one of this expression, it will not be imported. 
        /// </summary>
        [ModelLevel(ModelLevel.Design),
        Category("Input Filtering"),
        Description("Defines a comma separated list of regular expression. If a column name matches one of this expression, it will not be imported."),
        DisplayName("Column Filters"),
        DefaultValue(null)]
        public virtual string ColumnFilters { get; set; }

        /// <summary>
        /// Defines a list of key choosers. Each key chooser defines a key property for a given entity. 
        /// </summary>        
        [ModelLevel(ModelLevel.Design),
        Category("Input"),
        DefaultValue(null),
        Description("Defines a list of key choosers. Each key chooser defines a key property for a given entity."),
        DisplayName("Key Choosers")]
        public virtual List<KeyChooser> KeyChoosers { get; private set; }

        /// <summary>
        /// Defines a list of type mappers for columns. 
        /// If a column name matches one of these mappers, its type will be mapped accordingly. 
        /// </summary>
        [ModelLevel(ModelLevel.Design),
        Description("Defines a list of type mappers for columns. If a column name matches one of these mappers, its type will be mapped accordingly."), 
        DefaultValue(null),
        Category("Input Mapping"),
        DisplayName("Column Type Mappers")]
        public virtual List<ColumnTypeMapper> ColumnTypeMappers { get; private set; }

        /// <summary>
        /// Defines a list of common type mappers. 
        /// If a type name matches one of these mappers, its type will be mapped accordingly. 
        /// </summary>        
        [ModelLevel(ModelLevel.Design),
        Category("Input Mapping"),
        DefaultValue(null),
        Description("Defines a list of common type mappers. If a type name matches one of these mappers, its type will be mapped accordingly."),
        DisplayName("Type Mappers")]
        public virtual List<TypeMapper> TypeMappers { get; private set; }

        /// <summary>
        /// Defines a list of table formatters. 
        /// If a table name matches one of these formatters, the output entity name will be formatted accordingly. 
        /// </summary>         
        [Description("Defines a list of table formatters. If a table name matches one of these formatters, the output entity name will be formatted accordingly."),
        Category("Output Formatting"),
        DefaultValue(null),
        DisplayName("Table Formatters"),
        ModelLevel(ModelLevel.Design)]
        public virtual List<NameFormatter> TableFormatters { get; private set; }

        /// <summary>
        /// Defines a list of column formatters. 
        /// If a column name matches one of these formatters, the output property name will be formatted accordingly. 
        /// </summary>         
        [Description("Defines a list of column formatters. If a column name matches one of these formatters, the output property name will be formatted accordingly."),
        Category("Output Formatting"),
        DefaultValue(null),
        DisplayName("Column Formatters"),
        ModelLevel(ModelLevel.Design)]
        public virtual List<NameFormatter> ColumnFormatters { get; private set; }

        /// <summary>
        /// Defines a list of common name formatters. 
        /// If a name matches one of these formatters, the output will be formatted accordingly. 
        /// </summary>
        [Description("Defines a list of common name formatters. If a name matches one of these formatters, the output will be formatted accordingly."),
        DisplayName("Common Formatters"),
        Category("Output Formatting"),
        DefaultValue(null),
        ModelLevel(ModelLevel.Design)]
        public virtual List<NameFormatter> CommonFormatters { get; private set; }

        /// <summary>
        /// Defines a comma separated list of schemas names. Only tables in these schemas will be imported.
        /// If this value is undefined, all tables will be imported, regardless of their schema.
        /// </summary>
        [ModelLevel(ModelLevel.Design),
        Category("Input"),
        DefaultValue(null),
        Description("Defines a comma separated list of schemas names. Only tables in these schemas will be imported. If this value is undefined, all tables will be imported, regardless of their schema."),
        DisplayName("Restrict To Schemas")]
        public virtual string RestrictToSchemas { get; set; }

        /// <summary>
        /// Defines the general key format for primary keys. {0} represents the column name.
        /// </summary>
        [ModelLevel(ModelLevel.Design),
        Category("Input"),
        Description("Defines the general key format for primary keys. {0} represents the column name."),
        DisplayName("Key Format"),
        DefaultValue("{0}Id")]
        public virtual string KeyFormat { get; set; }

        /// <summary>
        /// Determine if the corresponding producer should added to the project, if it exists.
        /// </summary>
        [ModelLevel(ModelLevel.Project),
        Category("Output"),
        Description("Determine if the corresponding producer should added to the project, if it exists."),
        DisplayName("Add Corresponding Producer To Project"), DefaultValue(false)]
        public virtual bool AddProducerToProject { get; set; }

        /// <summary>
        /// Defines a comma separated list of table names to import.
        /// If this value is undefined, all tables will be imported.     
        /// </summary>
        [ModelLevel(ModelLevel.Project),
        Category("Input"),
        Description("Defines a comma separated list of table names to import. If this value is undefined, all tables will be imported."),
        DisplayName("Table Names"),
        DefaultValue(null),
        Editor(typeof(TableNamesEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public virtual string TableNames { get; set; }

        /// <summary>
        /// Launch GalreTo Entities Database Explorer.
        /// </summary>
        [Category("Tools"),
        DisplayName("Database Explorer"),
        DbExplorerEditor(ConnectionStringPropertyName = "ConnectionString"),
        Description("Launch GalreTo Entities Database Explorer. Its interface will be filtered by the connection string, if specified."),
        ModelLevel(ModelLevel.Project),
        Editor(typeof(DbExplorerEditor), typeof(System.Drawing.Design.UITypeEditor)),
        XmlIgnore]
        public virtual string DbExplorer
        {
            // Read-only and XmlIgnore, so it is never saved; the text exists only so the property
            // grid has a row from which DbExplorerEditor can be opened.
            get
            {
                return "Click to browse existing tables and data";
            }
        }

        /// <summary>
        /// Validates the descriptor.
        /// </summary>
        /// <param name="errors">List of errors to update, if any.</param>
        /// <param name="memberName">An optional member name to validate.</param>
        protected override void Validate(IList<string> errors, string memberName)
        {
            // Base errors are added first, so they appear ahead of the connection string error in
            // the list.
            base.Validate(errors, memberName);

            // A null memberName means the whole descriptor is being validated; otherwise only the
            // named member is checked.
            if ((memberName == null || memberName == "ConnectionString"))
            {
                // Empty and null are both reported; a string of spaces passes.
                if (string.IsNullOrEmpty(ConnectionString))
                {
                    // The error is appended rather than thrown, so validation keeps collecting
                    // every problem.
                    errors.Add(Resources.SR.GetString("nullValue", "ConnectionString"));
                }
            }
        }
    }
}
