using System;
using System.ComponentModel;
using System.Globalization;
using GalreTo.Model.Packaging;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model
{
    /// <summary>
    /// The project-wide defaults the entities, properties and methods fall back on.
    /// </summary>
    public sealed partial class Project
    {
        /// <summary>
        /// Gets or sets the project-wide default of the matching entity, property or method
        /// setting (model attribute "defaultBaseConstraintEnforce").
        /// </summary>
        [Category("Defaults")]
        public bool DefaultBaseConstraintEnforce
        {
            get { return XmlUtilities.GetAttribute(Element, "defaultBaseConstraintEnforce", false); }
            set { XmlUtilities.SetAttribute(Element, "defaultBaseConstraintEnforce", value.ToString().ToLowerInvariant()); }
        }

        /// <summary>
        /// Gets or sets the project-wide default of the matching entity, property or method
        /// setting (model attribute "defaultBaseEqualsOverride").
        /// </summary>
        [Category("Defaults")]
        public bool DefaultBaseEqualsOverride
        {
            get { return XmlUtilities.GetAttribute(Element, "defaultBaseEqualsOverride", true); }
            set { XmlUtilities.SetAttribute(Element, "defaultBaseEqualsOverride", value.ToString().ToLowerInvariant()); }
        }

        /// <summary>
        /// Gets or sets the project-wide default of the matching entity, property or method
        /// setting (model attribute "defaultCascadeDelete").
        /// </summary>
        [Category("Defaults")]
        public CascadeType DefaultCascadeDelete
        {
            get { return XmlUtilities.GetAttribute(Element, "defaultCascadeDelete", CascadeType.None); }
            set { XmlUtilities.SetAttribute(Element, "defaultCascadeDelete", value.ToString()); }
        }

        /// <summary>
        /// Gets or sets the project-wide default of the matching entity, property or method
        /// setting (model attribute "defaultCascadeSave").
        /// </summary>
        [Category("Defaults")]
        public CascadeType DefaultCascadeSave
        {
            get { return XmlUtilities.GetAttribute(Element, "defaultCascadeSave", CascadeType.None); }
            set { XmlUtilities.SetAttribute(Element, "defaultCascadeSave", value.ToString()); }
        }

        /// <summary>
        /// Gets or sets the project-wide default of the matching entity, property or method
        /// setting (model attribute "defaultCheckLevel").
        /// </summary>
        [Category("Defaults")]
        public CheckLevel DefaultCheckLevel
        {
            get { return XmlUtilities.GetAttribute(Element, "defaultCheckLevel", CheckLevel.Default); }
            set { XmlUtilities.SetAttribute(Element, "defaultCheckLevel", value.ToString()); }
        }

        /// <summary>
        /// Gets or sets the project-wide default of the matching entity, property or method
        /// setting (model attribute "defaultIdentityModes").
        /// </summary>
        [Category("Defaults")]
        public IdentityModes DefaultIdentityModes
        {
            get { return XmlUtilities.GetAttribute(Element, "defaultIdentityModes", IdentityModes.Default); }
            set { XmlUtilities.SetAttribute(Element, "defaultIdentityModes", value.ToString()); }
        }

        /// <summary>
        /// Gets or sets the project-wide default of the matching entity, property or method
        /// setting (model attribute "defaultInheritsPropertyMessages").
        /// </summary>
        [Category("Defaults")]
        public bool DefaultInheritsPropertyMessages
        {
            get { return XmlUtilities.GetAttribute(Element, "defaultInheritsPropertyMessages", true); }
            set { XmlUtilities.SetAttribute(Element, "defaultInheritsPropertyMessages", value.ToString().ToLowerInvariant()); }
        }

        /// <summary>
        /// Gets or sets the project-wide default of the matching entity, property or method
        /// setting (model attribute "defaultIsPropertyVirtual").
        /// </summary>
        [Category("Defaults")]
        public bool DefaultIsPropertyVirtual
        {
            get { return XmlUtilities.GetAttribute(Element, "defaultIsPropertyVirtual", false); }
            set { XmlUtilities.SetAttribute(Element, "defaultIsPropertyVirtual", value.ToString().ToLowerInvariant()); }
        }

        /// <summary>
        /// Gets or sets the project-wide default of the matching entity, property or method
        /// setting (model attribute "defaultMaxCount").
        /// </summary>
        [Category("Defaults")]
        public int DefaultMaxCount
        {
            get { return XmlUtilities.GetAttribute(Element, "defaultMaxCount", -1, CultureInfo.InvariantCulture); }
            set { XmlUtilities.SetAttribute(Element, "defaultMaxCount", value.ToString(CultureInfo.InvariantCulture)); }
        }

        /// <summary>
        /// Gets or sets the project-wide default of the matching entity, property or method
        /// setting (model attribute "defaultMergeAppend").
        /// </summary>
        [Category("Defaults")]
        public bool DefaultMergeAppend
        {
            get { return XmlUtilities.GetAttribute(Element, "defaultMergeAppend", false); }
            set { XmlUtilities.SetAttribute(Element, "defaultMergeAppend", value.ToString().ToLowerInvariant()); }
        }

        /// <summary>
        /// Gets or sets the project-wide default of the matching entity, property or method
        /// setting (model attribute "defaultMethodAllowDynamicSort").
        /// </summary>
        [Category("Defaults")]
        public bool DefaultMethodAllowDynamicSort
        {
            get { return XmlUtilities.GetAttribute(Element, "defaultMethodAllowDynamicSort", false); }
            set { XmlUtilities.SetAttribute(Element, "defaultMethodAllowDynamicSort", value.ToString().ToLowerInvariant()); }
        }

        /// <summary>
        /// Gets or sets the project-wide default of the matching entity, property or method
        /// setting (model attribute "defaultMethodDistinct").
        /// </summary>
        [Category("Defaults")]
        public bool DefaultMethodDistinct
        {
            get { return XmlUtilities.GetAttribute(Element, "defaultMethodDistinct", false); }
            set { XmlUtilities.SetAttribute(Element, "defaultMethodDistinct", value.ToString().ToLowerInvariant()); }
        }

        /// <summary>
        /// Gets or sets the project-wide default of the matching entity, property or method
        /// setting (model attribute "defaultMustTrace").
        /// </summary>
        [Category("Defaults")]
        public bool DefaultMustTrace
        {
            get { return XmlUtilities.GetAttribute(Element, "defaultMustTrace", true); }
            set { XmlUtilities.SetAttribute(Element, "defaultMustTrace", value.ToString().ToLowerInvariant()); }
        }

        /// <summary>
        /// Gets or sets the project-wide default of the matching entity, property or method
        /// setting (model attribute "defaultMustTraceProperties").
        /// </summary>
        [Category("Defaults")]
        public bool DefaultMustTraceProperties
        {
            get { return XmlUtilities.GetAttribute(Element, "defaultMustTraceProperties", false); }
            set { XmlUtilities.SetAttribute(Element, "defaultMustTraceProperties", value.ToString().ToLowerInvariant()); }
        }

        /// <summary>
        /// Gets or sets the project-wide default of the matching entity, property or method
        /// setting (model attribute "defaultMustUsePersistenceDefaultValue").
        /// </summary>
        [Category("Defaults")]
        public bool DefaultMustUsePersistenceDefaultValue
        {
            get { return XmlUtilities.GetAttribute(Element, "defaultMustUsePersistenceDefaultValue", false); }
            set { XmlUtilities.SetAttribute(Element, "defaultMustUsePersistenceDefaultValue", value.ToString().ToLowerInvariant()); }
        }

        /// <summary>
        /// Gets or sets the project-wide default of the matching entity, property or method
        /// setting (model attribute "defaultPagingMode").
        /// </summary>
        [Category("Defaults")]
        public PagingMode DefaultPagingMode
        {
            get { return XmlUtilities.GetAttribute(Element, "defaultPagingMode", PagingMode.Default); }
            set { XmlUtilities.SetAttribute(Element, "defaultPagingMode", value.ToString()); }
        }

        /// <summary>
        /// Gets or sets the project-wide default of the matching entity, property or method
        /// setting (model attribute "defaultSortingMode").
        /// </summary>
        [Category("Defaults")]
        public SortingMode DefaultSortingMode
        {
            get { return XmlUtilities.GetAttribute(Element, "defaultSortingMode", SortingMode.Default); }
            set { XmlUtilities.SetAttribute(Element, "defaultSortingMode", value.ToString()); }
        }

        /// <summary>
        /// Gets or sets the project-wide default of the matching entity, property or method
        /// setting (model attribute "defaultSortable").
        /// </summary>
        [Category("Defaults")]
        public bool DefaultSortable
        {
            get { return XmlUtilities.GetAttribute(Element, "defaultSortable", true); }
            set { XmlUtilities.SetAttribute(Element, "defaultSortable", value.ToString().ToLowerInvariant()); }
        }

        /// <summary>
        /// Gets or sets the default clone order of key properties (model attribute "cloneOrderForKeyProperty").
        /// </summary>
        [Category("Defaults")]
        public int CloneOrderForKeyProperty
        {
            get { return XmlUtilities.GetAttribute(Element, "cloneOrderForKeyProperty", 1); }
            set { XmlUtilities.SetAttribute(Element, "cloneOrderForKeyProperty", value.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
        }

        /// <summary>
        /// Gets or sets the default clone order of collection key properties (model attribute "cloneOrderForCollectionKeyProperty").
        /// </summary>
        [Category("Defaults")]
        public int CloneOrderForCollectionKeyProperty
        {
            get { return XmlUtilities.GetAttribute(Element, "cloneOrderForCollectionKeyProperty", 2); }
            set { XmlUtilities.SetAttribute(Element, "cloneOrderForCollectionKeyProperty", value.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
        }

        /// <summary>
        /// Gets or sets the default clone order of binary large object properties (model attribute "cloneOrderForBlobProperty").
        /// </summary>
        [Category("Defaults")]
        public int CloneOrderForBlobProperty
        {
            get { return XmlUtilities.GetAttribute(Element, "cloneOrderForBlobProperty", 3); }
            set { XmlUtilities.SetAttribute(Element, "cloneOrderForBlobProperty", value.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
        }

        /// <summary>
        /// Gets or sets the default clone order of metadata properties (model attribute "cloneOrderForMetadataProperty").
        /// </summary>
        [Category("Defaults")]
        public int CloneOrderForMetadataProperty
        {
            get { return XmlUtilities.GetAttribute(Element, "cloneOrderForMetadataProperty", 4); }
            set { XmlUtilities.SetAttribute(Element, "cloneOrderForMetadataProperty", value.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
        }

        /// <summary>
        /// Gets or sets the default clone order of collection properties (model attribute "cloneOrderForSetProperty").
        /// </summary>
        [Category("Defaults")]
        public int CloneOrderForSetProperty
        {
            get { return XmlUtilities.GetAttribute(Element, "cloneOrderForSetProperty", 5); }
            set { XmlUtilities.SetAttribute(Element, "cloneOrderForSetProperty", value.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
        }

        /// <summary>
        /// Gets or sets the default clone order of entity reference properties (model attribute "cloneOrderForEntityProperty").
        /// </summary>
        [Category("Defaults")]
        public int CloneOrderForEntityProperty
        {
            get { return XmlUtilities.GetAttribute(Element, "cloneOrderForEntityProperty", 6); }
            set { XmlUtilities.SetAttribute(Element, "cloneOrderForEntityProperty", value.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
        }

        /// <summary>
        /// Gets or sets the project-wide default of the matching entity, property or method
        /// setting (model attribute "defaultProducerProductionFlags").
        /// </summary>
        [Category("Defaults")]
        public ProductionFlags DefaultProducerProductionFlags
        {
            get { return XmlUtilities.GetAttribute(Element, "defaultProducerProductionFlags", ProductionFlags.None); }
            set { XmlUtilities.SetAttribute(Element, "defaultProducerProductionFlags", value.ToString()); }
        }

        /// <summary>
        /// Gets or sets the project-wide default of the matching entity, property or method
        /// setting (model attribute "defaultSortOrderStep").
        /// </summary>
        [Category("Defaults")]
        public int DefaultSortOrderStep
        {
            get { return XmlUtilities.GetAttribute(Element, "defaultSortOrderStep", ModelConstants.DefaultSortOrderStep, CultureInfo.InvariantCulture); }
            set { XmlUtilities.SetAttribute(Element, "defaultSortOrderStep", value.ToString(CultureInfo.InvariantCulture)); }
        }

        /// <summary>
        /// Gets or sets the project-wide default of the matching entity, property or method
        /// setting (model attribute "defaultPersistenceOrderByParametersCount").
        /// </summary>
        [Category("Defaults")]
        public int DefaultPersistenceOrderByParametersCount
        {
            get { return XmlUtilities.GetAttribute(Element, "defaultPersistenceOrderByParametersCount", 1, CultureInfo.InvariantCulture); }
            set { XmlUtilities.SetAttribute(Element, "defaultPersistenceOrderByParametersCount", value.ToString(CultureInfo.InvariantCulture)); }
        }

        /// <summary>
        /// Gets or sets the project-wide default of the matching entity, property or method
        /// setting (model attribute "defaultPersistenceOrderByParameterLength").
        /// </summary>
        [Category("Defaults")]
        public int DefaultPersistenceOrderByParameterLength
        {
            get { return XmlUtilities.GetAttribute(Element, "defaultPersistenceOrderByParameterLength", ModelConstants.DefaultPersistenceOrderByParameterLength, CultureInfo.InvariantCulture); }
            set { XmlUtilities.SetAttribute(Element, "defaultPersistenceOrderByParameterLength", value.ToString(CultureInfo.InvariantCulture)); }
        }

        /// <summary>
        /// Gets or sets the project-wide default of the matching entity, property or method
        /// setting (model attribute "defaultPersistenceOrderByParameterNameFormat").
        /// </summary>
        [Category("Defaults")]
        public string DefaultPersistenceOrderByParameterNameFormat
        {
            get { return ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, "defaultPersistenceOrderByParameterNameFormat", (string)null), true) ?? ModelConstants.DefaultPersistenceOrderByParameterNameFormat; }
            set { XmlUtilities.SetAttribute(Element, "defaultPersistenceOrderByParameterNameFormat", value); }
        }

        /// <summary>
        /// Gets or sets the project-wide default of the matching entity, property or method
        /// setting (model attribute "defaultPersistenceOrderByDirectionParameterNameFormat").
        /// </summary>
        [Category("Defaults")]
        public string DefaultPersistenceOrderByDirectionParameterNameFormat
        {
            get { return ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, "defaultPersistenceOrderByDirectionParameterNameFormat", (string)null), true) ?? ModelConstants.DefaultPersistenceOrderByDirectionParameterNameFormat; }
            set { XmlUtilities.SetAttribute(Element, "defaultPersistenceOrderByDirectionParameterNameFormat", value); }
        }

        /// <summary>
        /// Gets or sets the project-wide default of the matching entity, property or method
        /// setting (model attribute "defaultPersistencePageIndexParameterName").
        /// </summary>
        [Category("Defaults")]
        public string DefaultPersistencePageIndexParameterName
        {
            get { return ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, "defaultPersistencePageIndexParameterName", (string)null), true) ?? ModelConstants.DefaultPersistencePageIndexParameterName; }
            set { XmlUtilities.SetAttribute(Element, "defaultPersistencePageIndexParameterName", value); }
        }

        /// <summary>
        /// Gets or sets the project-wide default of the matching entity, property or method
        /// setting (model attribute "defaultPersistencePageSizeParameterName").
        /// </summary>
        [Category("Defaults")]
        public string DefaultPersistencePageSizeParameterName
        {
            get { return ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, "defaultPersistencePageSizeParameterName", (string)null), true) ?? ModelConstants.DefaultPersistencePageSizeParameterName; }
            set { XmlUtilities.SetAttribute(Element, "defaultPersistencePageSizeParameterName", value); }
        }

        /// <summary>
        /// Gets or sets the project-wide default of the matching entity, property or method
        /// setting (model attribute "defaultProxyImplementationFormat").
        /// </summary>
        [Category("Defaults")]
        public string DefaultProxyImplementationFormat
        {
            get { return ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, "defaultProxyImplementationFormat", (string)null), true) ?? null; }
            set { XmlUtilities.SetAttribute(Element, "defaultProxyImplementationFormat", value); }
        }

        /// <summary>
        /// Gets or sets the project-wide default of the matching entity, property or method
        /// setting (model attribute "defaultValidationFailureHandlerTypeName").
        /// </summary>
        [Category("Defaults")]
        public string DefaultValidationFailureHandlerTypeName
        {
            get { return ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, "defaultValidationFailureHandlerTypeName", (string)null), true) ?? null; }
            set { XmlUtilities.SetAttribute(Element, "defaultValidationFailureHandlerTypeName", value); }
        }

        /// <summary>
        /// Gets or sets the part new instances go to (model attribute "defaultInstancesPart", the part's file path); null
        /// when they go to the part of their parent.
        /// </summary>
        [Browsable(false)]
        public ProjectPart DefaultInstancesPart
        {
            get { return GetDefaultPart("defaultInstancesPart"); }
            set { XmlUtilities.SetAttribute(Element, "defaultInstancesPart", value != null ? value.FilePath : null); }
        }
        /// <summary>
        /// Gets or sets the part new global messages go to (model attribute "defaultGlobalMessagesPart", the part's file path); null
        /// when they go to the part of their parent.
        /// </summary>
        [Browsable(false)]
        public ProjectPart DefaultGlobalMessagesPart
        {
            get { return GetDefaultPart("defaultGlobalMessagesPart"); }
            set { XmlUtilities.SetAttribute(Element, "defaultGlobalMessagesPart", value != null ? value.FilePath : null); }
        }
        /// <summary>
        /// Gets or sets the part new producers go to (model attribute "defaultProducersPart", the part's file path); null
        /// when they go to the part of their parent.
        /// </summary>
        [Browsable(false)]
        public ProjectPart DefaultProducersPart
        {
            get { return GetDefaultPart("defaultProducersPart"); }
            set { XmlUtilities.SetAttribute(Element, "defaultProducersPart", value != null ? value.FilePath : null); }
        }

        private ProjectPart GetDefaultPart(string attributeName)
        {
            string path = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, attributeName, (string)null), true);
            if (path == null || Package == null)
                return null;

            return Package.Parts[path] as ProjectPart;
        }
    }
}
