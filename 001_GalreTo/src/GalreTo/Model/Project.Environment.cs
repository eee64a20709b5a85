/*
 * Sets up the project's environment: it links relations between entities, keeps project-wide
 * settings as attributes on the project's root XML element, and finds tool folders and the hosting
 * IDE. RelateEntities reports any property used as the Property or RelatedProperty of more than
 * one relation, then resolves each relation. PrepareEntities checks property names and adds an
 * implicit reverse relation for many-to-many and one-to-many relations that lack one. The setting
 * properties read and write attributes through Element, which binds itself to the loaded
 * document's root on first use, so a document must be loaded before any of them is touched. The
 * static path properties try environment variables, GetBuildPath results and the installation
 * folder in a fixed order, and return null when nothing exists.
 */
namespace GalreTo.Model
{
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using System.Diagnostics;
    using Common.Design;
    using System.IO;
    using GalreTo.Model.Common;
    using SytaRa.License;
    using System.Reflection;
    using System.ComponentModel;
    using Runtime.Utilities;
    using System.Collections;
    using GalreTo.Model.Common.Naming;
    using GalreTo.Model.Packaging;

    public sealed partial class Project : Node, IDynamicDefaultValueProvider, IDisplayNamedObject, System.ComponentModel.Design.IServiceContainer, IDescribable, IMultiNodeSelector, IRuleCollectionNode, IServiceProvider
    {
        /// <summary>
        /// Throws the specified exception to the project controller.
        /// </summary>
        /// <param name="exception">A <see cref="CodeFluentException"/> to throw.</param>
        /// <exception cref="ArgumentNullException"><paramref name="exception"/> is null (<b>C#</b>, <b>C++</b>), <b>Nothing</b> (<b>Visual Basic</b>).</exception>
        public void Throw(GalreTo.Model.Common.CodeFluentException exception)
        {
            // Forwards to the two-argument overload, with this project as the first argument.
            Throw(this, exception);
        }

        /// <summary>
        /// Walks every relation of every entity, reporting a property that is claimed twice on
        /// either side, then resolves the relation and moves the entity to the ProjectTypes
        /// inference step.
        /// </summary>
        void RelateEntities()
        {
            // Keyed by each relation's own Property. The value is the first relation seen with
            // that property, so a second relation with the same key can be named next to it in the
            // error.
            Hashtable rp = new Hashtable();
            // Same as rp, but keyed by the RelatedProperty side. A property may appear once on
            // each side, because the two maps are checked on their own.
            Hashtable rrp = new Hashtable();
            foreach (Entity entity in Entities)
            {
                foreach (Relation relation in entity.Relations)
                {
                    // A Hashtable returns null for a missing key, so a null here means this
                    // property has not yet been used as the source of any relation.
                    Relation e = (Relation) rp[relation.Property];
                    if (e != null)
                    {
                        Throw(new CodeFluentException(relation, MessageFormatter.Format(NodeMessages.RelationPropertyAlreadyUsed, relation.Property.Name, entity.ClrFullTypeName, relation.DisplayName, e.DisplayName)));
                    }
                    // The map is written even after a clash is reported, so if Throw returns
                    // control, later checks compare against the latest relation instead of the
                    // first.
                    rp[relation.Property] = relation;

                    e = (Relation) rrp[relation.RelatedProperty];
                    if (e != null)
                    {
                        Throw(new CodeFluentException(relation, MessageFormatter.Format(NodeMessages.RelationPropertyAlreadyUsed, relation.RelatedProperty.Name, relation.RelatedEntity.ClrFullTypeName, relation.DisplayName, e.DisplayName)));
                    }
                    rrp[relation.RelatedProperty] = relation;

                    // Resolution runs only after both uniqueness checks for this relation, so a
                    // relation is resolved after its clashes have been reported.
                    relation.ResolveRelation();
                }
                // Set only after every relation of the entity has been checked and resolved, so
                // the step marks that the whole entity was processed.
                entity.InferenceStep = ImportStep.ProjectTypes;
            }
        }

        /// <summary>
        /// Runs two passes. The first checks property names and prepares special properties for
        /// each entity. The second pairs each many-to-many or one-to-many relation with its
        /// reverse, changing relation types so the pair agrees, or adding a missing reverse as an
        /// implicit relation.
        /// </summary>
        void PrepareEntities()
        {
            // The field is replaced with an empty collection. The second block reads this same
            // collection, so it sees only relations added to it after this point.
            relations = new RelationCollection();
            foreach (Entity entity in Entities)
            {
                // The numeric event code comes from Handler and is passed unchanged. The text
                // names the entity whose properties are about to be processed.
                OnLoadingEvent(Handler.GetValue<int>(2314, Assembly.GetExecutingAssembly()), "Entity: " + entity.Name + ".");
                // First, we prepare all properties.
                foreach (Property property in entity.Properties)
                {
                    property.GetDeclaredRelation(false, false);
                    // Looks the name up again within the entity. A non-null result is reported as
                    // a name clash, and the message names the entity that owns the other property.
                    Property err = Property.GetProperty(entity, property.Name);
                    if (err != null)
                        Throw(this, new CodeFluentException(property, MessageFormatter.Format(NodeMessages.PropertyNameAlreadyUsedInEntity, property.Name, entity.ClrFullTypeName, err.Entity.ClrFullTypeName)));
                }
                // Called once per entity, only after all of that entity's properties have been
                // processed in the loop above.
                entity.PartialInitializeSpecialProperties();
            }

            {
                // Keyed by persistence name with a case-insensitive current-culture comparer.
                // Hashtable.Add throws on a duplicate key, so two new implicit relations whose
                // persistence names differ only in case would fail here.
                Hashtable implicitRelations = new Hashtable(StringComparer.CurrentCultureIgnoreCase);
                // Then we add implicit relations.
                foreach (Relation relation in relations)
                {
                    OnLoadingEvent(Handler.GetValue<int>(791, Assembly.GetExecutingAssembly()), "Relation: " + relation.DisplayName + ".");
                    // Only many-to-many and one-to-many relations are handled. One-to-one and
                    // many-to-one relations get no reverse added.
                    if (relation.RelationType == RelationType.ManyToMany)
                    {
                        // M:N forward and reverse add reverse for missing.
                        bool done = false;
                        foreach (Relation rrelation in relations)
                        {
                            // A match is the mirror image of the current relation: same two
                            // properties and same two entities, with the sides swapped. For
                            // example, if A.Tags links to B.Items, the match is B.Items linking to
                            // A.Tags.
                            if (rrelation.Property.IsEquivalent(relation.RelatedProperty) && rrelation.RelatedProperty.IsEquivalent(relation.Property) && rrelation.Entity.IsEquivalent(relation.RelatedEntity) && rrelation.RelatedEntity.IsEquivalent(relation.Entity))
                            {
                                // `continue` inside this switch moves on to the next candidate in
                                // the foreach, so scanning goes on after a match.
                                switch (rrelation.RelationType)
                                {
                                    case RelationType.ManyToMany:
                                        done = true;
                                        continue; // OK
                                    // Whatever type the mirror relation had, it is turned into
                                    // many-to-many, so both directions agree.
                                    case RelationType.OneToOne:
                                    case RelationType.OneToMany:
                                    case RelationType.ManyToOne:
                                        done = true;
                                        rrelation.SetRelationType(RelationType.ManyToMany);
                                        continue; // OK
                                }
                            }
                        }
                        // No mirror relation was found, so a reverse is created with the two
                        // properties swapped, keeping the enforcement flag and the XML elements of
                        // the source relation.
                        if (!done)
                        {
                            Relation irelation = new Relation(relation.RelatedProperty, relation.Property, RelationType.ManyToMany, relation.MustPersistenceEnforce, relation.Elements);
                            // The new relation is added to the relation list of its Property and
                            // of the related entity, so it shows on both ends of the model.
                            irelation.SetOrigin(RelationOrigin.Implicit);
                            irelation.Property.Relations.Add(irelation);
                            relation.RelatedEntity.Relations.Add(irelation);

                            // Stored until the enumeration ends, keyed by persistence name.
                            implicitRelations.Add(irelation.PersistenceName, irelation);
                        }
                    }
                    else if (relation.RelationType == RelationType.OneToMany)
                    {
                        // 1:N forward add reverse for missing.
                        bool done = false;
                        foreach (Relation rrelation in relations)
                        {
                            if (rrelation.Property.IsEquivalent(relation.RelatedProperty) && rrelation.RelatedProperty.IsEquivalent(relation.Property) && rrelation.Entity.IsEquivalent(relation.RelatedEntity) && rrelation.RelatedEntity.IsEquivalent(relation.Entity))
                            {
                                // For a one-to-many relation, the only agreeing reverse is
                                // many-to-one. The cases below either accept that reverse, report
                                // it, or change one side to get there.
                                switch (rrelation.RelationType)
                                {
                                    case RelationType.ManyToMany:
                                        done = true;
                                        // With a many-to-many reverse, the current relation is
                                        // changed to many-to-one and the reverse is left as is.
                                        relation.SetRelationType(RelationType.ManyToOne);
                                        continue; // OK
                                    case RelationType.ManyToOne:
                                        done = true;
                                        continue; // OK
                                    case RelationType.OneToMany:
                                        // Two one-to-many relations facing each other cannot both
                                        // hold, so this pair is reported as an inference error.
                                        Throw(this, new CodeFluentException(rrelation, MessageFormatter.Format(NodeMessages.CantResolveRelationOneManyInferenceOrAlreadyExists, relation.DisplayName, rrelation.DisplayName))); // 1:N <-> 1:N BAD=ERROR
                                        continue; // error
                                    case RelationType.OneToOne:
                                        done = true;
                                        // A one-to-one reverse is changed to many-to-one, which
                                        // makes it the reverse of this one-to-many relation.
                                        rrelation.SetRelationType(RelationType.ManyToOne);
                                        continue; // OK
                                }
                            }
                        }
                        if (!done)
                        {
                            // The created reverse of a one-to-many relation is many-to-one, built
                            // the same way as the many-to-many case above.
                            Relation irelation = new Relation(relation.RelatedProperty, relation.Property, RelationType.ManyToOne, relation.MustPersistenceEnforce, relation.Elements);
                            irelation.SetOrigin(RelationOrigin.Implicit);
                            irelation.Property.Relations.Add(irelation);
                            relation.RelatedEntity.Relations.Add(irelation);

                            implicitRelations.Add(irelation.PersistenceName, irelation);
                        }
                    }
                }
                // Implicit relations are added only after the loop over relations ends, because
                // adding to a collection while enumerating it would break the enumeration. It also
                // keeps new relations from being matched again in this pass.
                foreach (Relation irelation in implicitRelations.Values)
                {
                    relations.Add(irelation);
                }
                // Called on the whole collection, which now includes the implicit relations just
                // added.
                Relation.SetType(relations, RelationOrigin.Implicit);
            }
        }

        /// <summary>
        /// Gets the package for the project.
        /// </summary>
        /// <value>A <see cref="ProjectPackage"/> instance or null.</value>
        [Description("The project package. The package is the project physical container. A package is composed of one or more parts.")]
        [Category("Model Storage")]
        [ModelLevel(ModelLevel.Solution)]
        public ProjectPackage Package
        {
            [DebuggerStepThrough]
            get
            {
                // The package is reached through the part that holds the project, so a project
                // with no part has no package.
                if (Part == null)
                    return null;
                return Part.Package;
            }
        }

        /// <summary>
        /// Gets or sets the current date and time on the server side.
        /// </summary>
        /// <value>A <see cref="DateTime"/> instance corresponding to the current date and time on the server side.</value>
        [Category("Production")]
        public DateTime Now
        {
            // Backed by the timestamp field. The setter is private, so only this class sets the
            // value.
            get { return timestamp; }
            private set { timestamp = value; }
        }

        /// <summary>
        /// Gets or sets the XML element linked to the node.
        /// </summary>
        /// <value>A <see cref="XmlElement"/> instance or null.</value>
        [Browsable(false)]
        [Category("Document Object Model")]
        public override XmlElement Element
        {
            get
            {
                // Bound on first read. Once base.Element is set, later reads return it without
                // querying the document again.
                if (base.Element == null)
                {
                    if (document == null)
                    {
                        // A missing document is an error here, so every attribute-backed setting
                        // below fails until a document is loaded.
                        throw new CodeFluentException(NodeMessages.XmlMergeableDocumentNotLoaded);
                    }
                    // Uses the shared namespace manager, so the prefix "p" must be registered
                    // there for the query to find the root element.
                    XmlElement element = document.SelectSingleNode("/p:project", Constants.CodeFluentNamespaceManager) as XmlElement;
                    if (element == null)
                    {
                        throw new CodeFluentException(MessageFormatter.Format(NodeMessages.NodeExpectedForXmlElement, "/" + Constants.CodeFluentNamespacePrefix + ":" + ModelConstants.ProjectElementName));
                    }
                    // Events are turned off only around attaching the element, so this lazy
                    // binding raises nothing through the events controller.
                    EventsController.Disable();
                    base.Element = element;
                    EventsController.Enable();
                }
                return base.Element;
            }
        }

        /// <summary>
        /// Gets or sets the default clone mode of entities.
        /// </summary>
        /// <value>An <see cref="EntityCloneMode"/> instance.</value>
        [DisplayName("Default Entity Clone Mode")]
        [Description("Defines how entities are copied or cloned by default.")]
        [Category("Model")]
        [ModelLevel(ModelLevel.Node)]
        [ModelValue(EntityCloneMode.Public)]
        public EntityCloneMode DefaultEntityCloneMode
        {
            get
            {
                // An attribute that is absent falls back to Public, which matches the ModelValue
                // declared above.
                return XmlUtilities.GetAttribute(Element, "defaultEntityCloneMode", EntityCloneMode.Public);
            }
            set
            {
                // Stored as the enum's ToString text, so the attribute holds the value's name
                // rather than its number.
                XmlUtilities.SetAttribute(Element, "defaultEntityCloneMode", value.ToString());
            }
        }

        /// <summary>
        /// Gets or sets the default validation modes of entities.
        /// </summary>
        /// <value>An <see cref="EntityValidationModes"/> instance.</value>
        [DisplayName("Default Entity Validation Modes")]
        [Description("Defines how entities are validated by default.")]
        [Category("Model")]
        [ModelLevel(ModelLevel.Node)]
        [ModelValue(EntityValidationModes.AllMessages)]
        public EntityValidationModes DefaultEntityValidationModes
        {
            get
            {
                // The fallback AllMessages matches the declared ModelValue. Both must change
                // together to keep the declared default true.
                return XmlUtilities.GetAttribute(Element, "defaultEntityValidationModes", EntityValidationModes.AllMessages);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "defaultEntityValidationModes", value.ToString());
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether internal trace is enabled.
        /// </summary>
        /// <value>True or false.</value>
        /// <remarks>The default value is <b>false</b>.</remarks>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Category("Production")]
        [ModelValue(false)]
        public bool IsInternalTraceEnabled
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "internalTraceEnabled", false);
            }
            set
            {
                // bool.ToString gives "True" or "False", and this is lowercased to "true" or
                // "false" before it is written to XML.
                XmlUtilities.SetAttribute(Element, "internalTraceEnabled", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the project runs in service mode.
        /// </summary>
        /// <value>True or false.</value>
        [Category("Production")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public bool IsServiceMode
        {
            // Kept in a field only, not in the XML, so this flag is not saved with the project.
            get { return _isServiceMode; }
            set { _isServiceMode = value; }
        }

        /// <summary>
        /// Gets or sets a <see cref="Boolean"/> value indicating whether production must stop on the first exception.
        /// </summary>
        /// <remarks>Default value is true..</remarks>
        [DisplayName("Stop Production On Exception")]
        [Description("Determines if production must stop on the first exception.")]
        [Category("Production")]
        [ModelLevel(ModelLevel.Node)]
        [ModelValue(true, NodeName = "stopProductionOnException")]
        public bool MustStopProductionOnException
        {
            get
            {
                // Absent means true, so production stops on the first exception unless the
                // attribute says otherwise.
                return XmlUtilities.GetAttribute(Element, "stopProductionOnException", true);
            }

            set
            {
                XmlUtilities.SetAttribute(Element, "stopProductionOnException", value.ToString().ToLowerInvariant());
            }
        }

        [DisplayName("Validate Rule Message Name Format")]
        [Description("Defines the validation rule message name format.")]
        [Category("Model")]
        [ModelLevel(ModelLevel.Node)]
        [ModelValue("{0}.{1}Validator.{2}.{3}")]
        public string ValidateRuleMessageNameFormat
        {
            get
            {
                // A composite format with four placeholders, {0} to {3}. The literal here and in
                // ModelValue must stay the same, or the declared default and the real one will
                // differ.
                return XmlUtilities.GetAttribute(Element, "validateRuleMessageNameFormat", "{0}.{1}Validator.{2}.{3}");
            }

            set
            {
                XmlUtilities.SetAttribute(Element, "validateRuleMessageNameFormat", value);
            }
        }

        [ModelValueAttribute("{0}_{1}")]
        [Category("Model")]
        public string MetaDataPropertyNameFormat
        {
            get
            {
                // A two-placeholder composite format. For example, arguments "Order" and "Id" give
                // "Order_Id".
                return XmlUtilities.GetAttribute(Element, "metaDataPropertyNameFormat", "{0}_{1}");
            }

            set
            {
                XmlUtilities.SetAttribute(Element, "metaDataPropertyNameFormat", value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the default namespace is loaded.
        /// </summary>
        /// <value>True or false.</value>
        internal bool IsDefaultNamespaceLoaded
        {
            get
            {
                // True once the DefaultNamespace getter has cached a non-null name.
                return (_defaultNamespaceName != null);
            }
        }

        /// <summary>
        /// Returns the file version of a process only when its main module is DevEnv.exe (any
        /// case), and null otherwise. The IsRunning methods compare its Major value against a
        /// number.
        /// </summary>
        private static Version CheckVisualStudio(Process process)
        {
            if (process == null)
            {
                return null;
            }

            // Reading MainModule can throw for a process this code may not inspect. Only
            // IsRunningFromVisualStudio and IsRunningInVisualStudio catch that. The
            // version-specific checks let it reach the caller.
            if (!process.MainModule.FileVersionInfo.FileName.EndsWith("DevEnv.exe", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            FileVersionInfo vi = process.MainModule.FileVersionInfo;
            // Built from the four file-version parts, so a file version of 14.0.x.y gives Major
            // 14, which IsRunningInVisualStudio2015 accepts.
            return new Version(vi.FileMajorPart, vi.FileMinorPart, vi.FileBuildPart, vi.FilePrivatePart);
        }

        /// <summary>
        /// Gets or sets the <see cref="String"/> name of the default namespace for the node.
        /// </summary>
        /// <value>A <see cref="String"/> representing the full name of namespace.</value>
        [Category("Model")]
        [Description("Defines the project default namespace. The default namespace is like the project name.")]
        [DefaultValue((string)null)]
        [DisplayName("Default Namespace")]
        [ModelLevel(ModelLevel.Solution)]
        public string DefaultNamespace
        {
            get
            {
                // The name is cached in _defaultNamespaceName, and all of the work below runs only
                // while that cache is null.
                if (_defaultNamespaceName == null)
                {
                    _defaultNamespaceName = XmlUtilities.GetAttribute<string>(Element, "defaultNamespace", null).Nullify(true);

                    if (_defaultNamespaceName == null)
                    {
                        // When the attribute resolves to null, nothing is cached, so each later
                        // read fails again in the same way. The message includes the part's file
                        // path and the element's XPath.
                        throw new CodeFluentException(this, MessageFormatter.Format(NodeMessages.ProjectDefaultNamespaceAttributeMissingInProject, Part.FilePath, Node.GetXPath(Element)));
                    }

                    // A single "." is accepted even though it is not a valid namespace identifier.
                    if (!_defaultNamespaceName.IsValidNamespaceIdentifier() && _defaultNamespaceName != ".")
                    {
                        Throw(this.Project, new CodeFluentException(this, MessageFormatter.Format(NodeMessages.InvalidDefaultNamespace, _defaultNamespaceName)));
                    }

                    // The namespace object is created or fetched by name, and it is stored
                    // separately from the cached string.
                    defaultNamespace = GetOrCreateNamespace(_defaultNamespaceName);

                    // load assemblies that must be referenced in order to build.
                    IEnumerable<string> assemblies = GetDefaultAssemblies();
                    // For each name from the defaultAssemblies attribute, a reference is added to
                    // the project. These references are added only on the first successful load of
                    // the namespace.
                    foreach (string itemName in assemblies)
                    {
                        Reference asm = new Reference();
                        asm.ReferencedPath = itemName;
                        References.Add(asm);
                        // The getter is read and its result discarded, so any work the
                        // ReferencedAssembly getter does happens now, during namespace loading.
                        object referencedAssembly = asm.ReferencedAssembly;
                    }
                }
                return _defaultNamespaceName;
            }
        }

        internal IEnumerable<string> GetDefaultAssemblies()
        {
            // Splits the raw attribute value on the comma character from ModelConstants.
            return (XmlUtilities.GetAttribute<string>(Element, "defaultAssemblies", null)).SplitToList<string>(new[] { ModelConstants.CommaChar });
        }

        /// <summary>
        /// Gets the CodeFluent build number of this assembly.
        /// </summary>
        /// <value>The build number.</value>
        [Category("Production"), ModelLevel(ModelLevel.Node)]
        [DisplayName("CodeFluent Entities Build Number")]
        [Description("Defines the product build number.")]
        public string BuildNumber
        {
            get
            {
                // Comes from the informational version of the assembly that holds this code, not
                // from the project file.
                return AssemblyUtilities.GetInformationalVersion(Assembly.GetExecutingAssembly());
            }
        }

        /// <summary>
        /// Gets the CodeFluent patterns path.
        /// </summary>
        /// <value>The CodeFluent patterns path.</value>
        [Category("Production")]
        public static string CodeFluentPatternsPath
        {
            get
            {
                // The first variable, when set, turns on an override mode: a second variable wins
                // outright, or else a subfolder of the first is used.
                string dev = Environment.GetEnvironmentVariable(Handler.GetValue<string>(1370, Assembly.GetExecutingAssembly()));
                if (!String.IsNullOrEmpty(dev))
                {
                    string env = Environment.GetEnvironmentVariable(Handler.GetValue<string>(1393, Assembly.GetExecutingAssembly()));
                    if (!String.IsNullOrEmpty(env))
                    {
                        return env;
                    }

                    // Reached when the first variable is set but the second is empty, so the
                    // subfolder is joined under the first variable's path.
                    return Path.Combine(dev, Handler.GetValue<string>(2991, Assembly.GetExecutingAssembly()));
                }

                // A second, independent variable is used as the full path, as is.
                dev = Environment.GetEnvironmentVariable(Handler.GetValue<string>(2378, Assembly.GetExecutingAssembly()));
                if (!String.IsNullOrEmpty(dev))
                {
                    return dev;
                }

                // The installation folder is the last source, and it is joined with a fixed
                // subfolder name.
                string path = CodeFluentInstallationPath;
                if (!String.IsNullOrEmpty(path))
                {
                    return Path.Combine(path, Handler.GetValue<string>(3431, Assembly.GetExecutingAssembly()));
                }

                // Null means no source gave a path. Callers must handle it, and the folder's
                // existence is never checked here.
                return null;
            }
        }

        /// <summary>
        /// Gets the CodeFluent templates path.
        /// </summary>
        /// <value>The CodeFluent templates path.</value>
        [Category("Production")]
        public static string CodeFluentTemplatesPath
        {
            get
            {
                // Same lookup order as CodeFluentPatternsPath, with other Handler keys and other
                // subfolder names.
                string dev = Environment.GetEnvironmentVariable(Handler.GetValue<string>(1092, Assembly.GetExecutingAssembly()));
                if (!String.IsNullOrEmpty(dev))
                {
                    string env = Environment.GetEnvironmentVariable(Handler.GetValue<string>(1851, Assembly.GetExecutingAssembly()));
                    if (!String.IsNullOrEmpty(env))
                    {
                        return env;
                    }

                    return Path.Combine(dev, Handler.GetValue<string>(106, Assembly.GetExecutingAssembly()));
                }

                // The same Handler key is used in the third step of CodeFluentBuild32BitsPath, so
                // both read one environment variable.
                dev = Environment.GetEnvironmentVariable(Handler.GetValue<string>(18, Assembly.GetExecutingAssembly()));
                if (!String.IsNullOrEmpty(dev))
                {
                    return dev;
                }

                string path = CodeFluentInstallationPath;
                if (!String.IsNullOrEmpty(path))
                {
                    return Path.Combine(path, Handler.GetValue<string>(2800, Assembly.GetExecutingAssembly()));
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the full path of CodeFluent Build 64 bits.
        /// </summary>
        [Category("Production")]
        public static string CodeFluentBuild64BitsPath
        {
            get
            {
                // Any exception during probing, such as bad path characters or a denied
                // file-system access, is caught below and turned into null.
                try
                {
                    string path;
                    // A 64-bit process looks first for the file beside this assembly. A hit
                    // returns that path unchanged, not made absolute.
                    if (GalreTo.Runtime.GalreToContext.Is64BitsProcess)
                    {
                        path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), Handler.GetValue<string>(2304, Assembly.GetExecutingAssembly()));
                        if (File.Exists(path))
                            return path;
                    }

                    // When this variable is set, its path is rearranged below and not checked for
                    // existence. Otherwise two GetBuildPath lookups are tried, and each is dropped
                    // if its folder does not exist.
                    path = Environment.GetEnvironmentVariable(Handler.GetValue<string>(1720, Assembly.GetExecutingAssembly()));
                    if (String.IsNullOrEmpty(path))
                    {
                        path = GetBuildPath(false, Handler.GetValue<string>(2515, Assembly.GetExecutingAssembly()));
                        if (path != null)
                        {
                            if (!Directory.Exists(path))
                            {
                                path = null;
                            }
                        }

                        if (path == null)
                        {
                            // The second lookup passes true as its first argument, where the first
                            // lookup passed false.
                            path = GetBuildPath(true, Handler.GetValue<string>(1116, Assembly.GetExecutingAssembly()));
                            if (path != null)
                            {
                                if (!Directory.Exists(path))
                                {
                                    path = null;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Moves the variable's last folder below a new subtree. For a value X\P\Q,
                        // lastFolderName is Q and dirName is P, giving X\P\Q\<prefix>P\<sub>\Q.
                        string lastFolderName = Path.GetFileName(path);
                        if (lastFolderName != null)
                        {
                            string dirName = Path.GetFileName(Path.GetDirectoryName(path));
                            if (dirName != null)
                            {
                                path = Path.Combine(Path.Combine(Path.Combine(path, Handler.GetValue<string>(1358, Assembly.GetExecutingAssembly()) + dirName), Handler.GetValue<string>(2515, Assembly.GetExecutingAssembly())), lastFolderName);
                            }
                        }
                    }

                    // When nothing was found yet, the search falls back to the 32-bit result and
                    // tries two sibling folders next to that file. This makes this property depend
                    // on CodeFluentBuild32BitsPath.
                    if (path == null)
                    {
                        string filePath = CodeFluentBuild32BitsPath;
                        if (filePath != null)
                        {
                            string path2 = Path.Combine(Path.GetDirectoryName(filePath), Handler.GetValue<string>(2515, Assembly.GetExecutingAssembly()));
                            if (!Directory.Exists(path2))
                            {
                                path2 = Path.Combine(Path.GetDirectoryName(filePath), Handler.GetValue<string>(851, Assembly.GetExecutingAssembly()));
                            }
                            if (Directory.Exists(path2))
                            {
                                path = path2;
                            }
                        }
                    }

                    // Every branch ends with the same file name joined to the folder. The path is
                    // returned in full form only if that file exists.
                    if (path != null)
                    {
                        path = Path.Combine(path, Handler.GetValue<string>(2304, Assembly.GetExecutingAssembly()));
                        if (File.Exists(path))
                            return Path.GetFullPath(path);
                    }
                }
                catch
                {
                    // do not thrown an exception here
                    return null;
                }

                return null;
            }
        }

        /// <summary>
        /// Determines whether we are running from Visual Studio or we are running from ourselves.
        /// </summary>
        /// <returns>True or false.</returns>
        public static bool IsRunningFromVisualStudio()
        {
            // Checks the parent process rather than the current one, so it is true when this
            // process was started by Visual Studio.
            try
            {
                return CheckVisualStudio(ParentProcessUtilities.GetParentProcess()) != null;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Determines whether we are running from Visual Studio 2008.
        /// </summary>
        /// <returns>True or false.</returns>
        public static bool IsRunningInVisualStudio2008()
        {
            // Inspects the current process, so it is true only when this code runs inside Visual
            // Studio itself.
            Version version = CheckVisualStudio(Process.GetCurrentProcess());
            if (version == null)
            {
                return false;
            }
            // Tests the major version exactly. Later versions count only in the methods that test
            // for "or higher" with >=.
            return (version.Major == 9);
        }

        /// <summary>
        /// Determines whether we are running from Visual Studio 2010.
        /// </summary>
        /// <returns>True or false.</returns>
        public static bool IsRunningInVisualStudio2010()
        {
            Version version = CheckVisualStudio(Process.GetCurrentProcess());
            if (version == null)
            {
                return false;
            }
            return (version.Major == 10);
        }

        /// <summary>
        /// Determines whether we are running from Visual Studio 2012 or higher.
        /// </summary>
        /// <returns>True or false.</returns>
        public static bool IsRunningInVisualStudio2012OrHigher()
        {
            Version version = CheckVisualStudio(Process.GetCurrentProcess());
            if (version == null)
            {
                return false;
            }
            return (version.Major >= 11);
        }

        /// <summary>
        /// Determines whether we are running from Visual Studio 2012.
        /// </summary>
        /// <returns>True or false.</returns>
        public static bool IsRunningInVisualStudio2012()
        {
            Version version = CheckVisualStudio(Process.GetCurrentProcess());
            if (version == null)
            {
                return false;
            }
            return (version.Major == 11);
        }

        /// <summary>
        /// Determines whether we are running from Visual Studio 2013.
        /// </summary>
        /// <returns>True or false.</returns>
        public static bool IsRunningInVisualStudio2013()
        {
            Version version = CheckVisualStudio(Process.GetCurrentProcess());
            if (version == null)
            {
                return false;
            }
            return (version.Major == 12);
        }

        /// <summary>
        /// Determines whether we are running from Visual Studio 2015 or higher.
        /// </summary>
        /// <returns>True or false.</returns>
        public static bool IsRunningInVisualStudio2015OrHigher()
        {
            Version version = CheckVisualStudio(Process.GetCurrentProcess());
            if (version == null)
            {
                return false;
            }
            // Major 14 and above count, so no version number between 12 and 14 is tested by any of
            // these methods.
            return (version.Major >= 14);
        }

        /// <summary>
        /// Determines whether we are running from Visual Studio 2015.
        /// </summary>
        /// <returns>True or false.</returns>
        public static bool IsRunningInVisualStudio2015()
        {
            Version version = CheckVisualStudio(Process.GetCurrentProcess());
            if (version == null)
            {
                return false;
            }
            return (version.Major == 14);
        }

        /// <summary>
        /// Determines whether we are running from Visual Studio.
        /// </summary>
        /// <returns>True or false.</returns>
        public static bool IsRunningInVisualStudio()
        {
            try
            {
                // Any failure while inspecting the current process gives false instead of an
                // exception.
                return CheckVisualStudio(Process.GetCurrentProcess()) != null;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the full path of CodeFluent Build 32 bits.
        /// </summary>
        [Category("Production")]
        public static string CodeFluentBuild32BitsPath
        {
            get
            {
                try
                {
                    string path;
                    // Under WOW64 or on an x86 system, the file beside this assembly is tried
                    // first.
                    if (GalreTo.Runtime.GalreToContext.IsWow64 || GalreTo.Runtime.GalreToContext.SystemProcessorArchitecture == ProcessorArchitecture.X86)
                    {
                        path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), Handler.GetValue<string>(2304, Assembly.GetExecutingAssembly()));
                        if (File.Exists(path))
                            return path;
                    }

                    // When this variable is set, its value is used as the folder with no existence
                    // check. The final File.Exists test is the only check for this branch.
                    path = Environment.GetEnvironmentVariable(Handler.GetValue<string>(2886, Assembly.GetExecutingAssembly()));
                    if (String.IsNullOrEmpty(path))
                    {
                        // Both GetBuildPath lookups here pass false, unlike the 64-bit search,
                        // which passes true for its second lookup.
                        path = GetBuildPath(false, Handler.GetValue<string>(2044, Assembly.GetExecutingAssembly()));
                        if (path != null)
                        {
                            if (!Directory.Exists(path))
                            {
                                path = null;
                            }
                        }

                        if (String.IsNullOrEmpty(path))
                        {
                            path = GetBuildPath(false, Handler.GetValue<string>(1116, Assembly.GetExecutingAssembly()));
                            if (path != null)
                            {
                                if (!Directory.Exists(path))
                                {
                                    path = null;
                                }
                            }
                        }

                        if (String.IsNullOrEmpty(path))
                        {
                            // The last source is the variable also used by
                            // CodeFluentTemplatesPath, joined with a subfolder and kept only if
                            // that folder exists.
                            path = Environment.GetEnvironmentVariable(Handler.GetValue<string>(18, Assembly.GetExecutingAssembly())).Nullify(true);
                            if (path != null)
                            {
                                path = Path.Combine(path, Handler.GetValue<string>(884, Assembly.GetExecutingAssembly()));
                            }

                            if (path != null)
                            {
                                if (!Directory.Exists(path))
                                {
                                    path = null;
                                }
                            }
                        }
                    }

                    // Same final step as the 64-bit search: join the file name and return the full
                    // path only if the file exists.
                    if (path != null)
                    {
                        path = Path.Combine(path, Handler.GetValue<string>(2304, Assembly.GetExecutingAssembly()));
                        if (File.Exists(path))
                            return Path.GetFullPath(path);
                    }
                }
                catch
                {
                    // do not thrown an exception here
                    return null;
                }

                return null;
            }
        }
    }
}
