namespace GalreTo.Model
{
    using System;
    using System.Configuration;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Resources;
    using System.Xml;
    using System.CodeDom;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Windows.Forms;
    using System.Reflection;
    using System.Design;
    using GalreTo.Model.Common.Naming;
    using GalreTo.Runtime;
    using GalreTo.Runtime.Utilities;
    using GalreTo.Model.Common;
    using GalreTo.Model.Design;
    using GalreTo.Model.Common.Design;
    using GalreTo.Model.Common.Templating;
    using GalreTo.Model.Naming;
    using GalreTo.Model.Packaging;
    using GalreTo.Model.Common.Packaging;
    using GalreTo.Runtime.Design;
    using System.Drawing.Design;
    #region Project

    /// <summary>
    /// Represents a project containing entities, modules, packages and templates.
    /// </summary>
    public sealed partial class Project : Node, IDynamicDefaultValueProvider, IDisplayNamedObject, IServiceContainer, IDescribable, IMultiNodeSelector, IRuleCollectionNode
    {
        #region Properties

        /// <summary>
        /// Gets the default proxy service interface format.
        /// </summary>
        /// <value>The default proxy service interface format.</value>
        [ModelValue("{1}.Proxy.I{2}Service")]
        [Category("Service")]
        public string DefaultProxyServiceInterfaceFormat
        {
            get
            {
                // An empty attribute counts as unset. In the format, {1} and {0} are positional
                // arguments that the caller supplies.
                string s = ConvertUtilities.Nullify(XmlUtilities.GetAttribute<string>(Element, "defaultProxyServiceInterfaceFormat"), true);
                if (s == null)
                {
                    s = "{1}.Proxy.I{0}Service";
                }
                return s;
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "defaultProxyServiceInterfaceFormat", value);
            }
        }

        /// <summary>
        /// Gets the default service interface format.
        /// </summary>
        /// <value>The default service interface format.</value>
        [ModelValue("{1}.Services.I{2}Service")]
        [Category("Service")]
        public string DefaultServiceInterfaceFormat
        {
            get
            {
                // An empty attribute counts as unset and the built-in services interface format is
                // returned.
                string s = ConvertUtilities.Nullify(XmlUtilities.GetAttribute<string>(Element, "defaultServiceInterfaceFormat"), true);
                if (s == null)
                {
                    s = "{1}.Services.I{0}Service";
                }
                return s;
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "defaultServiceInterfaceFormat", value);
            }
        }

        /// <summary>
        /// Gets the default service implementation format.
        /// </summary>
        /// <value>The default service implementation format.</value>
        [ModelValue("{1}.Services.{2}Service")]
        [Category("Service")]
        public string DefaultServiceImplementationFormat
        {
            get
            {
                // An empty attribute counts as unset and the built-in services implementation
                // format is returned.
                string s = ConvertUtilities.Nullify(XmlUtilities.GetAttribute<string>(Element, "defaultServiceImplementationFormat"), true);
                if (s == null)
                {
                    s = "{1}.Services.{0}Service";
                }
                return s;
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "defaultServiceImplementationFormat", value);
            }
        }

        /// <summary>
        /// Determines if database constraint names must be used to infer relations. Could also be called "rename completely the inferred relations to have the same name than reversed constraints from database if any".
        /// </summary>
        /// <value>
        /// <c>true</c> if the database constraint names must be used to infer relations; otherwise, <c>false</c>.
        /// </value>
        [Category("Persistence")]
        [ModelValue(false, NodeName="useConstraintNames")]
        public bool MustUseConstraintNames
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "useConstraintNames", false);
            }
            set
            {
                // Booleans are stored as lowercase "true" or "false" in the model XML.
                XmlUtilities.SetAttribute(Element, "useConstraintNames", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets the project's "expandObjectPropertiesForSerialization" setting (default false).
        /// </summary>
        [Browsable(false)]
        public bool MustExpandObjectPropertiesForSerialization
        {
            get { return XmlUtilities.GetAttribute(Element, "expandObjectPropertiesForSerialization", false); }
        }

        /// <summary>
        /// Gets or sets a value that determines if default forms must be inferred.
        /// </summary>
        [Category("UI"), DisplayName("Create Default Forms"), ModelValue(true, NodeName = "createDefaultForms"), ModelLevel(ModelLevel.Advanced)]
        [Description("Determines if default forms must be inferred.")]
        public bool MustCreateDefaultForms
        {
            get
            {
                // When the attribute is missing, the default is true.
                return XmlUtilities.GetAttribute(Element, "createDefaultForms", true);
            }
            set
            {
                // The attribute is written only when the value changes, so setting the default on
                // a model without the attribute leaves the XML untouched.
                if (MustCreateDefaultForms != value)
                {
                    XmlUtilities.SetAttribute(Element, "createDefaultForms", value.ToString().ToLowerInvariant());
                }
            }
        }

        /// <summary>
        /// Gets or sets a value that determines if default method forms must be inferred.
        /// </summary>
        [Category("UI"), DisplayName("Create Default Method Forms"), ModelValue(false, NodeName = "createDefaultMethodForms"), ModelLevel(ModelLevel.Advanced)]
        [Description("Determines if default method forms must be inferred.")]
        public bool MustCreateDefaultMethodForms
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "createDefaultMethodForms", false);
            }
            set
            {
                // The attribute is written only when the value changes, so assigning the current
                // value adds nothing to the XML.
                if (MustCreateDefaultMethodForms != value)
                {
                    XmlUtilities.SetAttribute(Element, "createDefaultMethodForms", value.ToString().ToLowerInvariant());
                }
            }
        }

        /// <summary>
        /// Gets or sets a value that determines if default view forms must be inferred. 
        /// </summary>
        [Category("UI"), DisplayName("Create Default View Forms"), ModelValue(false, NodeName = "createDefaultViewForms"), ModelLevel(ModelLevel.Advanced)]
        [Description("Determines if default view forms must be inferred.")]
        public bool MustCreateDefaultViewForms
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "createDefaultViewForms", false);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "createDefaultViewForms", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets or sets a value that determines if default views must be inferred.
        /// </summary>
        /// <remarks>
        /// If this property is <c>False</c>, no default views will be inferred from entities.
        /// </remarks>
        [Category("UI"), DisplayName("Create Default Views"), ModelValue(true, NodeName = "createDefaultViews"), ModelLevel(ModelLevel.Advanced)]
        [Description("Determines if default views must be inferred.")]
        public bool MustCreateDefaultViews
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "createDefaultViews", true);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "createDefaultViews", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets or sets a value that determines if UI fields must be automatically generated from properties.
        /// </summary>
        [Category("UI"), DisplayName("Auto Generate Fields"), ModelValue(true, NodeName = "autoGenerateFields"), ModelLevel(ModelLevel.Expert)]
        [Description("Determines if UI fields must be automatically generated from properties.")]
        public bool MustAutoGenerateFields
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "autoGenerateFields", true);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "autoGenerateFields", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Determines if UI fields must be automatically generated from collection properties.
        /// </summary>
        [Category("UI"), DisplayName("Auto Generate Collection Fields"), ModelValue(false, NodeName = "autoGenerateSetFields"), ModelLevel(ModelLevel.Expert)]
        [Description("Determines if UI fields must be automatically generated from collection properties.")]
        public bool MustAutoGenerateSetFields
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "autoGenerateSetFields", false);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "autoGenerateSetFields", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets or sets a value that determines if the 'default' UI application must be inferred.
        /// </summary>
        [Category("UI"), EditorBrowsable(EditorBrowsableState.Never), DisplayName("Create Default Application"), ModelValue(true, NodeName = "createDefaultApplication"), ModelLevel(ModelLevel.Advanced)]
        [Description("Determines if the 'default' UI application must be inferred.")]
        public bool EditorMustCreateDefaultApplication
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "createDefaultApplication", true);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "createDefaultApplication", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets or sets a value that determines if the 'default' UI application must be inferred.
        /// </summary>
        /// <remarks>
        /// Always <c>False</c> when inference is disabled.
        /// </remarks>
        [Browsable(false)]
        public bool MustCreateDefaultApplication
        {
            get
            {
                // When inference is disabled this always reports false, whatever is stored.
                // EditorMustCreateDefaultApplication reads the same attribute without this check,
                // so the designer still shows the stored value.
                if (DisableInference)
                {
                    return false;
                }
                return XmlUtilities.GetAttribute(Element, "createDefaultApplication", true);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "createDefaultApplication", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether CFQL allows non-Latin characters.
        /// </summary>
        [Browsable(false)]
        public static bool CfqlAllowsNonLatinCharacters
        {
            get
            {
                // The application setting is read once per process and cached in a static
                // nullable. A missing or unconvertible value becomes false, and assigning through
                // the setter overrides the configuration for every project.
                if (_cfqlAllowsNonLatinCharacters == null)
                {
                    _cfqlAllowsNonLatinCharacters = ConvertUtilities.ChangeType<bool>(ConfigurationManager.AppSettings["cfqlAllowsNonLatinCharacters"], false);
                }
                return (bool)_cfqlAllowsNonLatinCharacters;
            }
            set
            {
                _cfqlAllowsNonLatinCharacters = value;
            }
        }

        /// <summary>
        /// Gets or sets a value that determines if cross-store relations are allowed.
        /// </summary>
        /// <remarks>
        /// A relation between two entities of different stores is <c>Cross-Store</c>.
        /// </remarks>
        [Category("Persistence"), DisplayName("Allow Cross Store Relations"), ModelValue(false), ModelLevel(ModelLevel.Expert), Description("Determines if cross-store relations are allowed.")]
        public bool AllowCrossStoreRelations
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "allowCrossStoreRelations", false);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "allowCrossStoreRelations", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets or sets a value that determines if SearchAll methods must be created by default on entities.
        /// </summary>
        [Category("Persistence"), DisplayName("Create SearchAll Methods"), ModelValue(false, NodeName = "defaultCreateSearchAllMethod"), ModelLevel(ModelLevel.Advanced)]
        [Description("Determines if SearchAll methods must be created by default on entities.")]
        public bool DefaultMustCreateSearchAllMethod
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "defaultCreateSearchAllMethod", false);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "defaultCreateSearchAllMethod", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets or sets a value that determines if default methods (LOAD, LOADALL, ...) override is allowed.
        /// </summary>
        [Category("Production"), DisplayName("Allow Default Methods Override"), ModelValue(true), ModelLevel(ModelLevel.Expert)]
        [Description("Determines if default methods (LOAD, LOADALL, etc.) override is allowed.")]
        public bool AllowDefaultMethodsOverride
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "allowDefaultMethodsOverride", true);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "allowDefaultMethodsOverride", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets or sets a value that determines if properties can be derived.
        /// </summary>
        [Category("Production"), DisplayName("Allow Derived Properties"), ModelValue(true), ModelLevel(ModelLevel.Expert)]
        [Description("Determines if properties can be derived.")]
        public bool AllowDerivedProperties
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "allowDerivedProperties", true);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "allowDerivedProperties", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets or sets a value that determines if default hints must be used in the project.
        /// </summary>
        /// <value>
        /// <c>true</c> if default hints must be used; otherwise, <c>false</c>.
        /// </value>
        [Category("Model"), DisplayName("Create Default Hints"), ModelLevel(ModelLevel.Expert), ModelValue(true, NodeName = "createDefaultHints")]
        [Description("Determines if default hints must be used in the projects. Hints are used to set property type automatically from the name, for example.")]
        public bool MustCreateDefaultHints
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "createDefaultHints", true);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "createDefaultHints", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets the token "BY" for Custom CFQL Finders.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never), ModelValue("By")]
        public string ByToken
        {
            get
            {
                // When the attribute is missing, "By" is used as the token.
                return XmlUtilities.GetAttribute(Element, "byToken", "By");
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "byToken", value);
            }
        }

        /// <summary>
        /// Gets the project relations.
        /// </summary>
        [Category("Model"), DisplayName("Relations"), ModelLevel(ModelLevel.Advanced)]
        [Description("Defines all relations defined in the project.")]
        public RelationCollection Relations
        {
            get
            {
                // The relation collection is created lazily on first access, so this never returns
                // null.
                if (relations == null)
                {
                    relations = new RelationCollection();
                }
                return relations;
            }
        }

        /// <summary>
        /// Gets or sets a value that determines the <see cref="CodeFluent.Model.Common.Naming.INamingConvention"/> type name of the collection.
        /// </summary>
        /// <remarks>The setter should not be used from user code. Use the <see cref="NamingConvention"/> property instead. This property is used to serialize value to the model.</remarks>
        [Category("Persistence")]
        [Description("Defines the naming convention used by the inference engine.")]
        [Editor(typeof(NamingConventionEditor), typeof(UITypeEditor)), ModelLevel(ModelLevel.Advanced)]
        [DefaultValue(null), DisplayName("Naming Convention"), EditorBrowsable(EditorBrowsableState.Never)]
        public string EditorNamingConvention
        {
            get
            {
                return XmlUtilities.GetAttribute<string>(Element, "namingConventionTypeName");
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "namingConventionTypeName", value);
                // Dropping the cached instance makes the next NamingConvention read rebuild it
                // from the new type name.
                namingConvention = null;
            }
        }

        /// <summary>
        /// Gets or sets naming convention.
        /// </summary>
        /// <value>The naming convention.</value>
        [Browsable(false)]
        public INamingConvention NamingConvention
        {
            get
            {
                if (namingConvention == null)
                {
                    // An empty attribute counts as unset and falls back to BaseNamingConvention.
                    string @namingConventionTypeName = ConvertUtilities.Nullify(XmlUtilities.GetAttribute<string>(Element, "namingConventionTypeName"), true);
                    if (namingConventionTypeName == null)
                    {
                        namingConventionTypeName = typeof(BaseNamingConvention).Name;
                    }
                    if (namingConventionTypeName.IndexOf('.') < 0)
                    {
                        // A bare name with no dot is taken as a type in the namespace and assembly
                        // of BaseNamingConvention. For example, "Foo" becomes that namespace plus
                        // ".Foo, " plus that assembly's simple name. A name containing any dot is
                        // used exactly as written.
                        namingConventionTypeName = typeof(BaseNamingConvention).Namespace + "." + namingConventionTypeName + ", " + typeof(BaseNamingConvention).Assembly.GetName().Name;
                    }
                    Type namingConventionType = AssemblyUtilities.GetType(namingConventionTypeName, false);
                    if (namingConventionType == null)
                    {
                        // When the type cannot be resolved from loaded assemblies, the template
                        // system gets a chance to supply it, so naming conventions can also come
                        // from templates.
                        namingConventionType = Template.GetTemplateType(namingConventionTypeName);
                        if (namingConventionType == null)
                        {
                            // The error goes through the project's Throw path, and the null return
                            // covers the case where Throw does not raise. The cache stays null, so
                            // the next read tries the whole lookup again.
                            Throw(Project, new CodeFluentException(this, GalreTo.Model.ErrorResources.NamingConventionTypeIsNotFound(
                                "namingConventionTypeName", namingConventionTypeName)));
                            return null;
                        }
                    }
                    // The instance is created by full name from the type's own assembly, so the
                    // type needs a public parameterless constructor; a type that does not
                    // implement INamingConvention yields null here and is reported as not
                    // creatable.
                    namingConvention = namingConventionType.Assembly.CreateInstance(namingConventionType.FullName) as INamingConvention;
                    if (namingConvention == null)
                    {
                        Throw(Project, new CodeFluentException(this, GalreTo.Model.ErrorResources.NamingConventionTypeCouldNotBeCreated(
                                "namingConventionTypeName", namingConventionType.FullName)));
                        return null;
                    }

                    // Conventions that need the project get it injected once, at creation. A
                    // convention assigned through the setter is not given the project here.
                    IProjectNamingConvention pnc = namingConvention as IProjectNamingConvention;
                    if (pnc != null)
                    {
                        pnc.Project = this;
                    }
                }
                return namingConvention;
            }
            set
            {
                if (value == null)
                {
                    XmlUtilities.SetAttribute(Element, "namingConventionTypeName", null);
                }
                else
                {
                    // The assembly-qualified name is stored so the getter can resolve the type as
                    // is: it contains dots and skips the default-namespace expansion.
                    XmlUtilities.SetAttribute(Element, "namingConventionTypeName", value.GetType().AssemblyQualifiedName);
                }
                // The cache is set directly, so the getter returns this exact instance and does
                // not build a new one from the stored name.
                namingConvention = value;
            }
        }

        /// <summary>
        /// Gets or sets a value that determines the culture used in Designer Generator properties (for constraints errors for example).
        /// </summary>
        /// <remarks>The setter should not be used from user code. Use the <see cref="Culture"/> property instead. This property is used to serialize value to the model.</remarks>
        [Category("Production"), DisplayName("Culture"), Editor(typeof(CultureEditor), typeof(UITypeEditor)), ModelLevel(ModelLevel.Advanced)]
        [Description("Defines the produced .NET resources file format. If unspecified, CodeFluent will use the Current Culture.")]
        [DefaultValue(null), EditorBrowsable(EditorBrowsableState.Never)]
        public string EditorCulture
        {
            get
            {
                // Same precedence as the Culture getter, but the raw string is returned, which may
                // be null when neither attribute is set.
                string c = XmlUtilities.GetAttribute<string>(Element, "editor:cultureName");
                if (c == null)
                {
                    c = XmlUtilities.GetAttribute<string>(Element, "cultureName");
                }
                return c;
            }
            set
            {
                // The cached CultureInfo is cleared, not updated, so the next Culture read parses
                // the new name.
                culture = null;
                XmlUtilities.SetAttribute(Element, "cultureName", value);
                XmlUtilities.SetAttribute(Element, "editor:cultureName", null);
            }
        }

        /// <summary>
        /// Gets or sets a value that determines the culture used in Designer Generator properties (for constraints errors for example).
        /// </summary>
        [Category("Production"), ModelValue(DynamicDefaultValue = true, NodeName = "cultureName")]
        public CultureInfo Culture
        {
            get
            {
                if (culture == null)
                {
                    // "editor:cultureName" takes precedence over "cultureName" when both are
                    // present, matching EditorCulture. The result is cached until a setter clears
                    // or replaces it.
                    string c = XmlUtilities.GetAttribute<string>(Element, "editor:cultureName");
                    if (c == null)
                    {
                        c = XmlUtilities.GetAttribute<string>(Element, "cultureName");
                    }
                    // A missing culture name, or one that cannot be converted, falls back to the
                    // thread's current culture at the time of the first read. Later changes to the
                    // current culture are not seen because of the cache.
                    culture = ConvertUtilities.ToCultureInfo(c, CultureInfo.CurrentCulture);
                }
                return culture;
            }
            set
            {
                // The comparison reads Culture first, which may fill the cache from the
                // attributes. Assigning a culture equal to the current one then writes nothing.
                if (value != Culture)
                {
                    culture = value;
                    if (value == null)
                    {
                        XmlUtilities.SetAttribute(Element, "cultureName", null);
                    }
                    else
                    {
                        XmlUtilities.SetAttribute(Element, "cultureName", value.Name);
                    }
                    // Both setters clear the editor attribute so the value just written to
                    // "cultureName" is the one read back; otherwise a leftover editor value would
                    // hide it.
                    XmlUtilities.SetAttribute(Element, "editor:cultureName", null);
                }
            }
        }

        /// <summary>
        /// Gets the collection of all <see cref="ISurfaceProvider"/> declared as service.
        /// </summary>
        [Category("Design")]
        public SurfaceCollection Surfaces
        {
            get
            {
                return surfaces;
            }
        }

        /// <summary>
        /// Gets all aspects defined in the project.
        /// </summary>
        [Category("Design"), DisplayName("Aspects"), ModelLevel(ModelLevel.Advanced)]
        [Description("Defines the collection of aspects defined in the project.")]
        public PatternCollection Patterns
        {
            get
            {
                return patterns;
            }
            private set
            {
                patterns = value;
            }
        }

        /// <summary>
        /// Gets all modules references in the project.
        /// </summary>
        [Category("Production"), DisplayName("References"), ModelLevel(ModelLevel.Advanced)]
        [Description("Defines the collection of modules refererences defined in the project.")]
        public ReferenceCollection References
        {
            get
            {
                return references;
            }
            private set
            {
                references = value;
            }
        }

        /// <summary>
        /// Gets all rules defined in the project.
        /// </summary>
        [Category("Model"), DisplayName("Rules"), ModelLevel(ModelLevel.Advanced), Description("Defines the collection of rules defined at the project level.")]
        public RuleCollection Rules
        {
            get
            {
                return rules;
            }
            private set
            {
                rules = value;
            }
        }

        /// <summary>
        /// Gets a value that determines if events must be propagated to the parent.
        /// </summary>
        internal bool BubbleEvent
        {
            get
            {
                // In design mode the flag comes from DesignOptions; otherwise it comes from the
                // BubbleEvents bit of LoadOptions.
                if (DesignMode)
                {
                    return (DesignOptions & ProjectDesignOptions.BubbleEvents) == ProjectDesignOptions.BubbleEvents;
                }
                else
                {
                    return ((int)LoadOptions & (int) ProjectLoadOptions.BubbleEvents) == (int) ProjectLoadOptions.BubbleEvents;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether inference is disabled.
        /// </summary>
        /// <value><c>true</c> if inference is disabled; otherwise, <c>false</c>.</value>
        [Category("Production")]
        public bool DisableInference
        {
            get
            {
                // This is true only when the DisableInference bit is set in LoadOptions; other
                // bits are ignored.
                return (LoadOptions & ProjectLoadOptions.DisableInference) == ProjectLoadOptions.DisableInference;
            }
        }

        /// <summary>
        /// Gets or sets the load options.
        /// </summary>
        /// <value>The load options.</value>
        [Category("Production")]
        public ProjectLoadOptions LoadOptions
        {
            get
            {
                return loadOptions;
            }
            private set
            {
                loadOptions = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether it is in design mode.
        /// </summary>
        [Category("Design")]
        public bool DesignMode
        {
            get
            {
                return _designMode;
            }
            private set
            {
                _designMode = value;
            }
        }

        /// <summary>
        /// Gets all descriptors defined in the project.
        /// </summary>
        [Category("Design"), DisplayName("Descriptors"), ModelLevel(ModelLevel.Advanced)]
        [Description("Defines the collection of descriptors defined in the project.")]
        public DescriptorCollection Descriptors
        {
            get
            {
                return descriptors;
            }
            private set
            {
                descriptors = value;
            }
        }


        /// <summary>
        /// Gets all renderer descriptors defined in the project.
        /// </summary>
        [Category("Design"), DisplayName("Renderer Descriptors"), ModelLevel(ModelLevel.Advanced)]
        [Description("Defines the collection of renderer descriptors defined in the project.")]
        public RendererDescriptorCollection RendererDescriptors
        {
            get
            {
                return rendererDescriptors;
            }
            private set
            {
                rendererDescriptors = value;
            }
        }


        /// <summary>
        /// Specified design behaviors for the <see cref="Project"/> class.
        /// </summary>
        [Category("Design")]
        public ProjectDesignOptions DesignOptions
        {
            get
            {
                return designOptions;
            }
            private set
            {
                designOptions = value;
            }
        }


        #endregion

        #region Methods

        #region Patterns

        /// <summary>
        /// Determines if an enabled pattern with the specified name is used in the project.
        /// </summary>
        /// <param name="name">The name of the pattern.</param>
        public bool HasPattern(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            // A name given with a ".dll" or ".cfm" extension is trimmed by four characters so it
            // matches the extension-free comparisons below. For example, "Foo.cfm" becomes "Foo".
            // Other extensions are kept as part of the name.
            if (name.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) || name.EndsWith(".cfm", StringComparison.OrdinalIgnoreCase))
            {
                name = name.Substring(0, name.Length - 4);
            }

            // Enabled template parts of the package are checked first, matched by file name
            // without extension and ignoring case.
            foreach (Part part in Package.Parts)
            {
                ProjectPart pp = part as ProjectPart;
                if (pp != null && pp.IsTemplate && pp.IsEnabled && string.Compare(name, Path.GetFileNameWithoutExtension(pp.FilePath), StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return true;
                }
            }

            // LEGACY
            foreach (Pattern pattern in Patterns)
            {
                // Patterns declared in the model are checked only when no package part matched.
                // Patterns without a part path can never match.
                if (pattern.Enabled && pattern.PartPath != null && string.Compare(name, Path.GetFileNameWithoutExtension(pattern.PartPath), StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return true;
                }
            }

            // No enabled match in either source means the pattern is treated as absent, even if a
            // disabled one has the same name.
            return false;
        }

        /// <summary>
        /// Gets the producer with the specified id.
        /// </summary>
        /// <param name="producerUniqueId">The producer id.</param>
        /// <returns><see cref="Producer"/> instance or null if producer was not found.</returns>
        public Producer GetProducer(string producerUniqueId)
        {
            if (producerUniqueId == null)
            {
                throw new ArgumentNullException("producerId");
            }
            foreach (Producer producer in Producers)
            {
                // The id comparison is ordinal and case-sensitive, and the first producer with
                // that id wins when ids repeat.
                if (producer.UniqueId == producerUniqueId)
                {
                    return producer;
                }
            }
            return null;
        }

        #endregion



        #endregion

    }

    #endregion

}
