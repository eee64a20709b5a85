using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Text;
using System.IO;

using System.Xml.Serialization;
using System.Drawing.Design;

using GalreTo.Model.Common.Design;


using GalreTo.Model.Import;
using GalreTo.Model.Packaging;
using GalreTo.Model.Design;

using GalreTo.Modeler.Resources;
using GalreTo.Runtime.Utilities;
using GalreTo.Model;
using GalreTo.Model.Code;

namespace GalreTo.Modeler.Design.Importers
{
    /// <summary>
    /// Defines a descriptor for the Entity Framework importer.
    /// </summary>
    public class EntityFrameworkImporterDescriptor : ImporterDescriptor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EntityFrameworkImporterDescriptor"/> class.
        /// </summary>
        public EntityFrameworkImporterDescriptor()
        {
            // This is only set here, so the base descriptor has no such property.
            // DefaultValue(true) on SchemaIsNamespace must stay equal to this value for the
            // serialization reasons given in the base constructor.
            SchemaIsNamespace = true;
        }

        /// <summary>
        /// Gets or sets the default namespace.
        /// </summary>
        /// <value>The default namespace.</value>
        [Browsable(false)]
        public override string DefaultNamespace
        {
            // These overrides exist only to hide the option from the property grid with
            // Browsable(false). Values still pass through to the base, so base defaults and
            // serialization still apply.
            get { return base.DefaultNamespace; }
            set { base.DefaultNamespace = value; }
        }

        /// <summary>
        /// Gets or sets the target part for instances.
        /// </summary>
        /// <value>The target part for instances.</value>
        [Browsable(false)]
        public override ProjectPart InstancesTargetPart
        {
            // The instance options are hidden for this importer. The base defaults still hold: no
            // separate instances part, free format, and MaxInstances 0.
            get { return base.InstancesTargetPart; }
            set { base.InstancesTargetPart = value; }
        }

        /// <summary>
        /// Gets or sets a flag indicating if a separate part must be created for instances.
        /// </summary>
        /// <value>A flag indicating if a separate part must be created for instances.</value>
        [Browsable(false)]
        public override bool AutoCreateInstanceTargetPart
        {
            get { return base.AutoCreateInstanceTargetPart; }
            set { base.AutoCreateInstanceTargetPart = value; }
        }

        /// <summary>
        /// Gets or sets the culture name used in the source.
        /// </summary>
        /// <value>The culture name.</value>
        [Browsable(false)]
        public override string CultureName
        {
            get { return base.CultureName; }
            set { base.CultureName = value; }
        }

        /// <summary>
        /// Gets or sets a flag indicating if names must be camelized.
        /// </summary>
        /// <value>A flag indicating if names must be camelized.</value>
        [Browsable(false)]
        public override bool CamelizeNames
        {
            get { return base.CamelizeNames; }
            set { base.CamelizeNames = value; }
        }

        /// <summary>
        /// Gets or sets the project save options
        /// </summary>
        /// <value>The project save options.</value>
        [Browsable(false)]
        public override ProjectSaveOptions ProjectSaveOptions
        {
            get { return base.ProjectSaveOptions; }
            set { base.ProjectSaveOptions = value; }
        }

        /// <summary>
        /// Gets or sets the maximum number of entities that can be imported.
        /// </summary>
        /// <value>The maximum number of entities.</value>
        [Browsable(false)]
        public override int MaxEntities
        {
            get { return base.MaxEntities; }
            set { base.MaxEntities = value; }
        }

        /// <summary>
        /// Gets or sets a flag indicating if instances part must have the free format.
        /// </summary>
        /// <value>A flag indicating if instances part must have the free format.</value>
        [Browsable(false)]
        public override bool InstancesTargetPartSaveFree
        {
            get { return base.InstancesTargetPartSaveFree; }
            set { base.InstancesTargetPartSaveFree = value; }
        }

        /// <summary>
        /// Gets or sets a flag indicating if the plural must be removed.
        /// </summary>
        /// <value>A flag indicating if the plural must be removed.</value>
        [Browsable(false)]
        public override bool RemovePlural
        {
            get { return base.RemovePlural; }
            set { base.RemovePlural = value; }
        }

        /// <summary>
        /// Gets or sets a flag indicating if modified parts must be saved.
        /// </summary>
        /// <value>A flag indicating if modified parts must be saved.</value>
        [Browsable(false)]
        public override bool SaveParts
        {
            get { return base.SaveParts; }
            set { base.SaveParts = value; }
        }

        /// <summary>
        /// Gets or sets a flag indicating if undeclared relations must guessed (relations between entities without foreign keys).
        /// </summary>
        /// <value>A flag indicating if undeclared relations must guessed (relations between entities without foreign keys).</value>
        [Browsable(false)]
        public override bool GuessUndeclaredRelations
        {
            get { return base.GuessUndeclaredRelations; }
            set { base.GuessUndeclaredRelations = value; }
        }

        /// <summary>
        /// Gets or sets a flag indicating if related properties must be created.
        /// </summary>
        /// <value>A flag indicating if related properties must be created.</value>
        /// <remarks>If <c>true</c>, when creating a entity A that is linked to entity B, the importer creates both A.Bs and B.As.</remarks>
        [Browsable(false)]
        public override bool CreateRelatedProperties
        {
            get { return base.CreateRelatedProperties; }
            set { base.CreateRelatedProperties = value; }
        }

        /// <summary>
        /// Gets or sets the maximum number of entity instances that can be imported.
        /// </summary>
        /// <value>The maximum number of entity instances.</value>
        [Browsable(false)]
        public override int MaxInstances
        {
            get { return base.MaxInstances; }
            set { base.MaxInstances = value; }
        }

        /// <summary>
        /// Gets or sets the Entity Framework .edmx file path.
        /// </summary>
        /// <value>The .edmx file path.</value>
        [DefaultValue("")]
        [Description("Defines the Entity Framework .edmx file path.")]
        [Editor(typeof(EntityFrameworkFilePathEditor), typeof(UITypeEditor))]
        [ModelLevel(ModelLevel.Simple)]
        [Category("Input")]
        [DisplayName("Model Path")]
        public virtual string ModelPath
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a flag indicating if the table schema becomes the entity namespace.
        /// </summary>
        [Category("Input")]
        [DefaultValue(true)]
        [DisplayName("Schema Is Namespace")]
        [Description("Determines if the table schema will become the entity namespace.")]
        [ModelLevel(ModelLevel.Simple)]
        public virtual bool SchemaIsNamespace
        {
            get;
            set;
        }

        /// <summary>
        /// Validates the specified member.
        /// </summary>
        /// <param name="errors">The errors.</param>
        /// <param name="memberName">Name of the member.</param>
        protected override void Validate(IList<string> errors, string memberName)
        {
            // This override does not call the base, so DefaultNamespace and PartPerTypeFormat are
            // never reported here. The TargetPart rule is repeated to keep it.
            if (memberName == null || memberName == "TargetPart")
            {
                if (TargetPart == null && !TargetPartNotRequired)
                    errors.Add(SR.GetString("nullValue", "TargetPart"));
            }

            // An empty path counts as missing, the same as null. Whether the file exists is not
            // checked here.
            if (memberName == null || memberName == "ModelPath")
            {
                if (string.IsNullOrEmpty(ModelPath))
                    errors.Add(SR.GetString("nullValue", "ModelPath"));
            }
        }
    }
}
