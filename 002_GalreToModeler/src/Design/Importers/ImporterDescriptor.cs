using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Text;

using System.Xml.Serialization;
using System.Drawing.Design;

using GalreTo.Model.Common.Design;
using GalreTo.Model;
using GalreTo.Model.Import;
using GalreTo.Model.Packaging;
using GalreTo.Model.Code;
using GalreTo.Model.Design;
using GalreTo.Runtime.Design;

using GalreTo.Modeler.Resources;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Modeler.Design.Importers
{
    /// <summary>
    /// Defines a descriptor for importers.
    /// </summary>
    [DefaultProperty("DefaultNamespace")]
    public class ImporterDescriptor : IDataErrorInfo, IProjectNode
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ImporterDescriptor"/> class.
        /// </summary>
        public ImporterDescriptor()
        {
            // Each default set here must equal the matching DefaultValue attribute. XmlSerializer
            // leaves out a member whose value equals its DefaultValue and does not set it on
            // reading, so a mismatch would bring back the constructor value after a save and
            // reload. The property grid also uses DefaultValue for Reset and to decide which
            // values it shows as changed.
            MaxEntities = 4000;
            CultureName = "en-US";
            RemovePlural = true;
            CamelizeNames = true;
            GuessUndeclaredRelations = true;
            CreateRelatedProperties = true;
            ProjectSaveOptions = ProjectSaveOptions.PrettyPrint;
            AutoCreateInstanceTargetPart = false;
            InstancesTargetPartSaveFree = true;
            PartsExtension = ".cfp";
            KeepDeclaredRelations = true;
            KeepDeclaredKeyRelations = true;

            SaveParts = false;
            // Created here although the attribute says DefaultValue(null), so a fresh descriptor
            // never hands a null options object to the importer.
            InstanceImportOptions = new InstanceImportOptions();

            // "{0}" makes each per-type part file carry the entity full type name. For example, an
            // entity Sales.Customer gives the part name "Sales.Customer", to which PartsExtension
            // is added.
            PartPerTypeFormat = "{0}";
        }

        /// <summary>
        /// Gets or sets a <see cref="Project"/>.
        /// </summary>
        /// <value>A <see cref="Project"/>.</value>
        [Browsable(false)]
        [XmlIgnore]
        public Project Project { get; set; }

        /// <summary>
        /// Gets or sets a flag to determine if a part is required.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public bool TargetPartNotRequired { get; set; }

        /// <summary>
        /// Gets or sets the file extension of project parts.
        /// </summary>
        /// <value>The file extension of project parts.</value>
        [Browsable(false)]
        public string PartsExtension { get; set; }

        /// <summary>
        /// Gets or sets the default namespace.
        /// </summary>
        /// <value>The default namespace.</value>
        [Category("Output")]
        [DisplayName("Default Namespace")]
        [Description("Defines the default namespace of the target model file.")]
        [DefaultValue("")]
        [ModelLevel(ModelLevel.Simple)]
        public virtual string DefaultNamespace { get; set; }

        /// <summary>
        /// Gets or sets the target part.
        /// </summary>
        /// <value>The target part.</value>
        [Category("Output")]
        [DefaultValue(null)]
        [XmlAttribute]
        [DisplayName("Target Part")]
        [Description("Defines the target part for the imported entities. When importing creating a new project, this defines the root model file that will contain the project.")]
        [Editor(typeof(PartEditor), typeof(UITypeEditor))]
        [ModelLevel(ModelLevel.Simple)]
        public virtual ProjectPart TargetPart { get; set; }

        /// <summary>
        /// Gets or sets the target part for instances.
        /// </summary>
        /// <value>The target part for instances.</value>
        [Category("Output")]
        [DefaultValue(null)]
        [XmlAttribute]
        [DisplayName("Instances Target Part")]
        [Description("Defines the target part for the imported instances.")]
        [Editor(typeof(NullablePartEditor), typeof(UITypeEditor))]
        [ModelLevel(ModelLevel.Advanced)]
        public virtual ProjectPart InstancesTargetPart { get; set; }

        /// <summary>
        /// The backing field name differs from the property name. Only OnePartPerType goes through
        /// the property grid and serialization.
        /// </summary>
        private bool _oneFilePerEntity = false;

        /// <summary>
        /// Gets or sets a flag indicating if one part per type must be created.
        /// </summary>
        /// <value>A flag indicating if one part per type must be created.</value>
        [Category("Output")]
        [DefaultValue(false)]
        [DisplayName("One Part Per Type")]
        [Description("Determines if one part per type must be created. In this case, the TargetPart will only be used for storing project information.")]
        [ModelLevel(ModelLevel.Simple)]
        public virtual bool OnePartPerType
        {
            get { return _oneFilePerEntity; }
            set { _oneFilePerEntity = value; }
        }

        /// <summary>
        /// Gets or sets the part-per-type file name format.
        /// </summary>
        /// <value>The part-per-type file name format.</value>
        [Category("Output")]
        [DefaultValue("{0}")]
        [DisplayName("Part Per Type Format")]
        [Description("Defines the part-per-type file name format. Used only if One Part Per Type is set to true. Index 0 is the entity full type name, 1 is the entity name, 2 is the entity namespace.")]
        [ModelLevel(ModelLevel.Simple)]
        public virtual string PartPerTypeFormat
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the instance import options.
        /// </summary>
        /// <value>The instance import options.</value>
        [Category("Input")]
        [DefaultValue(null)]
        [DisplayName("Instance Import Options")]
        [Description("Defines options when importing instances.")]
        [ModelLevel(ModelLevel.Advanced)]
        public virtual InstanceImportOptions InstanceImportOptions
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a flag indicating if declared relation must be used.
        /// </summary>
        /// <value>A flag indicating if declared relation must be used.</value>
        [Category("Input")]
        [DefaultValue(true)]
        [DisplayName("Keep Declared Relations")]
        [Description("Determines if declared relations are used.")]
        [ModelLevel(ModelLevel.Advanced)]
        public virtual bool KeepDeclaredRelations
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a flag indicating if declared relation on keys must be used.
        /// </summary>
        /// <value>A flag indicating if declared relation on keys must be used.</value>
        [Category("Input")]
        [DefaultValue(true)]
        [DisplayName("Keep Declared Key Relations")]
        [Description("Determines if declared relations on keys are used.")]
        [ModelLevel(ModelLevel.Advanced)]
        public virtual bool KeepDeclaredKeyRelations
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a flag indicating if instances part must have the free format.
        /// </summary>
        /// <value>A flag indicating if instances part must have the free format.</value>
        [Category("Output")]
        [DefaultValue(true)]
        [DisplayName("Instances Free Format")]
        [Description("Determines if instances part will have the free format. The free format is recommended if the number of instances is important.")]
        [ModelLevel(ModelLevel.Advanced)]
        public virtual bool InstancesTargetPartSaveFree
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the project save options
        /// </summary>
        /// <value>The project save options.</value>
        [Category("Output")]
        [DefaultValue(ProjectSaveOptions.PrettyPrint)]
        [DisplayName("Project Save Options")]
        [Description("Defines options for the target model file.")]
        [XmlIgnore]
        [ModelLevel(ModelLevel.Advanced)]
        public virtual ProjectSaveOptions ProjectSaveOptions { get; set; }

        /// <summary>
        /// Gets or sets a flag indicating if the plural must be removed.
        /// </summary>
        /// <value>A flag indicating if the plural must be removed.</value>
        [Category("Output")]
        [DefaultValue(true)]
        [DisplayName("Remove Plural")]
        [Description("Determines if plural must be removed. This is related to the culture model.")]
        [ModelLevel(ModelLevel.Advanced)]
        public virtual bool RemovePlural { get; set; }

        /// <summary>
        /// Gets or sets a flag indicating if modified parts must be saved.
        /// </summary>
        /// <value>A flag indicating if modified parts must be saved.</value>
        [Category("Output")]
        [DefaultValue(false)]
        [DisplayName("Save Parts")]
        [Description("Determines if modified parts must be saved or not.")]
        [ModelLevel(ModelLevel.Advanced)]
        public virtual bool SaveParts { get; set; }

        /// <summary>
        /// Gets or sets a flag indicating if names must be camelized.
        /// </summary>
        /// <value>A flag indicating if names must be camelized.</value>
        [Category("Output")]
        [DefaultValue(true)]
        [DisplayName("Camelize Names")]
        [Description("Determines if names must be camelized.")]
        [ModelLevel(ModelLevel.Advanced)]
        public virtual bool CamelizeNames { get; set; }

        /// <summary>
        /// Gets or sets a flag indicating if a separate part must be created for instances.
        /// </summary>
        /// <value>A flag indicating if a separate part must be created for instances.</value>
        [Category("Output")]
        [DefaultValue(false)]
        [DisplayName("Create Instances Target Part")]
        [Description("Determines if a separate part must be created for instances.")]
        [ModelLevel(ModelLevel.Advanced)]
        public virtual bool AutoCreateInstanceTargetPart { get; set; }

        /// <summary>
        /// Gets or sets a flag indicating if related properties must be created.
        /// </summary>
        /// <value>A flag indicating if related properties must be created.</value>
        /// <remarks>If <c>true</c>, when creating a entity A that is linked to entity B, the importer creates both A.Bs and B.As.</remarks>
        [Category("Output")]
        [DefaultValue(true)]
        [DisplayName("Create Related Properties")]
        [Description("Determines if the importer must create both ways entity relations.")]
        [ModelLevel(ModelLevel.Advanced)]
        public virtual bool CreateRelatedProperties { get; set; }
 
        /// <summary>
        /// Gets or sets a flag indicating if undeclared relations must guessed (relations between entities without foreign keys).
        /// </summary>
        /// <value>A flag indicating if undeclared relations must guessed (relations between entities without foreign keys).</value>
        [Category("Input")]
        [DefaultValue(true)]
        [DisplayName("Guess Undeclared Relations")]
        [Description("Determines if the importer must guess undeclared relations (relations between tables without explicit foreign keys).")]
        [ModelLevel(ModelLevel.Advanced)]
        public virtual bool GuessUndeclaredRelations { get; set; }

        /// <summary>
        /// Gets or sets a flag indicating if a messages must be added for properties.
        /// </summary>
        /// <value>Gets or sets a flag indicating if a messages must be added for properties.</value>
        [Category("Input")]
        [DefaultValue(false)]
        [DisplayName("Import Properties as Messages")]
        [Description("Determines if the importer must use extended properties and import them as messages.")]
        [ModelLevel(ModelLevel.Advanced)]
        public virtual bool ImportPropertiesAsMessages { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of entities that can be imported.
        /// </summary>
        /// <value>The maximum number of entities.</value>
        [Category("Input")]
        [DefaultValue(4000)]
        [DisplayName("Maximum Entities")]
        [Description("Defines the maximum number of entities to import.")]
        [ModelLevel(ModelLevel.Advanced)]
        public virtual int MaxEntities { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of instances entities that can be imported.
        /// </summary>
        /// <value>The maximum number of instances.</value>
        [Category("Input")]
        [DefaultValue(0)]
        [DisplayName("Maximum Instances")]
        [Description("Defines the maximum number of instances to import per entity. 0 means no instances will be imported. Importing a lot of instances can have a serious impact on model loading and processing performance.")]
        [ModelLevel(ModelLevel.Advanced)]
        public virtual int MaxInstances { get; set; }

        /// <summary>
        /// Gets or sets the culture name used in the source.
        /// </summary>
        /// <value>The culture name.</value>
        [Category("Input")]
        [DefaultValue("en-US")]
        [DisplayName("Model Culture")]
        [Description("Defines the culture used to define the model. This is mostly used for plural determination.")]
        [ModelLevel(ModelLevel.Advanced)]
        [Editor(typeof(CultureEditor), typeof(UITypeEditor))]
        public virtual string CultureName { get; set; }

        /// <summary>
        /// Validates the specified member.
        /// </summary>
        /// <param name="errors">The errors.</param>
        /// <param name="memberName">Name of the member.</param>
        protected virtual void Validate(IList<string> errors, string memberName)
        {
            // A null memberName means the whole object is being checked (IDataErrorInfo.Error), so
            // every block runs. A property name runs only its own block. A name that matches no
            // block adds nothing and leads to a null result.
            if (memberName == null || memberName == "DefaultNamespace")
            {
                if (string.IsNullOrEmpty(DefaultNamespace))
                    errors.Add(SR.GetString("nullValue", "DefaultNamespace"));
            }

            if (memberName == null || memberName == "TargetPart")
            {
                // TargetPartNotRequired lets a caller that supplies the target part some other way
                // skip this rule. It is XmlIgnore, so it is never restored from a saved
                // descriptor.
                if (TargetPart == null && !TargetPartNotRequired)
                    errors.Add(SR.GetString("nullValue", "TargetPart"));
            }

            if (memberName == null || memberName == "PartPerTypeFormat")
            {
                // The format only matters when one part per type is written. An empty format is
                // accepted while OnePartPerType is false.
                if (OnePartPerType && string.IsNullOrEmpty(PartPerTypeFormat))
                    errors.Add(SR.GetString("nullValue", "PartPerTypeFormat"));
            }
        }

        /// <summary>
        /// Validates the specified member.
        /// </summary>
        /// <param name="memberName">Name of the member.</param>
        /// <returns>An error, or null if there is none.</returns>
        protected virtual string Validate(string memberName)
        {
            // Errors are gathered into a list so that an override can add its own errors next to,
            // or in place of, the base rules.
            List<string> errors = new List<string>();
            Validate(errors, memberName);
            // IDataErrorInfo expects null, not an empty string, when there is no error. Callers
            // such as the property grid read null as valid.
            if (errors.Count == 0)
                return null;

            // Several errors come back as one message with one error per line, for example two
            // missing values give two lines.
            return ConvertUtilities.Concatenate(errors, Environment.NewLine);
        }

        /// <summary>
        /// Gets an error message indicating what is wrong with this object.
        /// </summary>
        /// <returns>An error message indicating what is wrong with this object, or null if there is none.</returns>
        string IDataErrorInfo.Error
        {
            get
            {
                // The cast picks the string overload. A bare null would be ambiguous with the list
                // overload.
                return Validate((string)null);
            }
        }

        /// <summary>
        /// Gets the error message for the property with the given name.
        /// </summary>
        /// <returns>The error message for the property, or null if there is none.</returns>
        string IDataErrorInfo.this[string columnName]
        {
            get
            {
                // The grid passes the property name, not its DisplayName, so the names tested in
                // Validate must be the C# property names.
                return Validate(columnName);
            }
        }
    }
}
