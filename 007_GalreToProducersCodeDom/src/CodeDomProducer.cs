using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Text;
using GalreTo.Model;
using GalreTo.Model.Code;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Common.Packaging;
using GalreTo.Model.Common.Templating;
using GalreTo.Model.Design;
using GalreTo.Model.Packaging;
using GalreTo.Producers.CodeDom.UI.Web;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using GalreTo.Producers.CodeDom.Resources;
using System.Xml.Serialization;

namespace GalreTo.Producers.CodeDom
{
    /// <summary>
    /// Business Object Model (BOM) C# code producer.
    /// </summary>
    [DisplayName("Business Object Model (BOM)")]
    [Producer("http://www.sytara.com/codefluent/producers.model/2005/1", "cfom")]
    [Category("Business Layer Producers")]
    public class CodeDomProducer : CodeDomBaseProducer, IProducer
    {
        #region SafeRegion

        /// <summary>
        /// Defines a snippet about Visual Studio Designer safe region keyword.
        /// </summary>
        public const string SafeRegionStartToken = "#region generator safe";

        /// <summary>
        /// Defines a snippet about Visual Studio Designer safe region keyword.
        /// </summary>
        public const string SafeRegionEndToken = "#endregion generator safe";

        #endregion

        /// <summary>
        /// Resource generator for the current run, created anew by each Produce call and null until
        /// then. GetDefaultCompilerOptions checks it for null before use. ProduceResources and the
        /// CodeDomLocal property rely on Produce having set it first.
        /// </summary>
        internal CodeDomLocal _local;
        /// <summary>
        /// One compile unit per generated type, filled by CreateType and written by ProduceUnits in
        /// insertion order. Reconfigure swaps in an empty list so units from a previous run are not
        /// written again.
        /// </summary>
        private List<CodeCompileUnit> _units = new List<CodeCompileUnit>();
        /// <summary>
        /// Lazily built set of names parsed from RuntimeResourceMessageClassList; null means not
        /// yet built. Reconfigure nulls it so a changed attribute is parsed again on the next
        /// access.
        /// </summary>
        private Hashtable _runtimeResourceMessageClasses;

        /// <summary>
        /// Sub-producers for the web types, each given this producer as its owner. They are created
        /// in the constructor and replaced in Reconfigure, and ProduceWebTypes runs each one only
        /// when its matching MustProduce... flag is true.
        /// </summary>
        private HttpHandlerProducer _httpHandlerProducer;
        private MembershipProviderProducer _membershipProviderProducer;
        private MembershipUserProducer _membershipUserProducer;
        private RoleProviderProducer _roleProviderProducer;
        private ProfileProviderProducer _profileProviderProducer;
        private BasicAuthenticationModuleProducer _basicAuthenticationModuleProducer;
        private BitsServerProducer _bitsServerProducer;

        /// <summary>
        /// Initializes a new <see cref="T:CodeDomProducer"/>.
        /// </summary>
        public CodeDomProducer()
            : base()
        {
            // Creating the sub-producers here means the public accessor properties never return
            // null, even before Reconfigure or Produce has run.
            this._httpHandlerProducer = new HttpHandlerProducer(this);
            this._membershipProviderProducer = new MembershipProviderProducer(this);
            this._membershipUserProducer = new MembershipUserProducer(this);
            this._roleProviderProducer = new RoleProviderProducer(this);
            this._profileProviderProducer = new ProfileProviderProducer(this);
            this._basicAuthenticationModuleProducer = new BasicAuthenticationModuleProducer(this);
            this._bitsServerProducer = new BitsServerProducer(this);
        }

        /// <summary>
        /// Calls the base first, then discards everything built for an earlier run: the parsed
        /// message-class table, all seven sub-producers and the list of compile units. Without the
        /// reset a second Produce would write the old units as well as the new ones.
        /// </summary>
        protected override void Reconfigure()
        {
            base.Reconfigure();
            // Forces RuntimeResourceMessageClasses to parse the attribute again on its next
            // access.
            this._runtimeResourceMessageClasses = null;

            this._httpHandlerProducer = new HttpHandlerProducer(this);
            this._membershipProviderProducer = new MembershipProviderProducer(this);
            this._membershipUserProducer = new MembershipUserProducer(this);
            this._roleProviderProducer = new RoleProviderProducer(this);
            this._profileProviderProducer = new ProfileProviderProducer(this);
            this._basicAuthenticationModuleProducer = new BasicAuthenticationModuleProducer(this);
            this._bitsServerProducer = new BitsServerProducer(this);

            _units = new List<CodeCompileUnit>();
        }

        /// <summary>
        /// The prefix returned here is the same one given in the Producer attribute on the class.
        /// </summary>
        protected override string PreferredPrefix
        {
            get
            {
                return "cfom";
            }
        }

        /// <summary>
        /// The URI returned here also appears in the Producer attribute, in IsOptionExplicit, in
        /// IsOptionStrict and in the MustProduce calls of ProduceUnit. All of these must stay
        /// identical, or the per-type attributes would no longer be found.
        /// </summary>
        protected override string NamespaceUri
        {
            get
            {
                return "http://www.sytara.com/codefluent/producers.model/2005/1";
            }
        }

        /// <summary>
        /// Overridden with an empty body, so this producer adds no model assembly reference to the
        /// target directory.
        /// </summary>
        protected override void AddReferencedModelAssembly(string targetDirectory)
        {
        }

        /// <summary>
        /// Exposes the live list, not a copy. Units that a subclass adds here before ProduceUnits
        /// runs are written like the ones from CreateType.
        /// </summary>
        protected List<CodeCompileUnit> Units
        {
            get
            {
                return _units;
            }
        }

        /// <summary>
        /// Entry point of a production run. The base runs first, then the settings are checked and
        /// logged. Unless MustSkipProduction is set, the run goes on through type creation,
        /// resources, units, web types, parts, references, patches and compilation.
        /// UpdateVisualStudioProject runs at the end in both branches.
        /// </summary>
        public override void Produce()
        {
            base.Produce();

            // verify
            if (this.LanguageCode == LanguageCode.VisualBasic)
            {
                // Only for Visual Basic output: the listed pattern names are passed to
                // CheckUnsupportedPatterns before anything is generated.
                CheckUnsupportedPatterns(this.LanguageCode, new string[] { "SytaRa.Localization" });
            }

            // Each setting is reported with its effective value, so derived defaults (for example
            // the web flags that follow MustProduceWebTypes, or RuntimeResourceBaseName formatted
            // with the default namespace) are logged as resolved.
            RaiseParameterValue("IsAssemblyClsCompliant", this.IsAssemblyClsCompliant);
            RaiseParameterValue("MustAddDebuggerDisplayAttribute", this.MustAddDebuggerDisplayAttribute);
            RaiseParameterValue("MustAddDictionaryMethods", this.MustAddDictionaryMethods);
            RaiseParameterValue("MustAddRuntimeDesignAttributes", this.MustAddRuntimeDesignAttributes);
            RaiseParameterValue("MustAddRuntimeResourceCheck", this.MustAddRuntimeResourceCheck);
            RaiseParameterValue("MustAppendSchema", this.MustAppendSchema);
            RaiseParameterValue("MustEmbedModelInRuntimeResource", this.MustEmbedModelInRuntimeResource);
            RaiseParameterValue("MustProduceResourcesFiles", this.MustProduceResourcesFiles);
            RaiseParameterValue("MustProduceWebBasicAuthenticationModule", this.MustProduceWebBasicAuthenticationModule);
            RaiseParameterValue("MustProduceWebHandler", this.MustProduceWebHandler);
            RaiseParameterValue("MustProduceWebMembershipProvider", this.MustProduceWebMembershipProvider);
            RaiseParameterValue("MustProduceWebMembershipUser", this.MustProduceWebMembershipUser);
            RaiseParameterValue("MustProduceWebProfileProvider", this.MustProduceWebProfileProvider);
            RaiseParameterValue("MustProduceWebRoleProvider", this.MustProduceWebRoleProvider);
            RaiseParameterValue("MustProduceBitsServer", this.MustProduceBitsServer);
            RaiseParameterValue("MustProduceWebTypes", this.MustProduceWebTypes);
            RaiseParameterValue("MustUseLegacyStringArrayMode", this.MustUseLegacyStringArrayMode);
            RaiseParameterValue("ResourceFileFormat", this.ResourceFileFormat);
            RaiseParameterValue("RuntimePrefix", this.RuntimePrefix);
            RaiseParameterValue("RuntimeResourceBaseName", this.RuntimeResourceBaseName);

            // A new CodeDomLocal is created on every run, before any type is created.
            // ProduceResources dereferences it later, and GetDefaultCompilerOptions reads its
            // EmbeddedResourceFilePath.
            _local = new CodeDomLocal(this, false);

            RaiseProduction(this, ProductionEventArgs.CreateParameterValue("FullTargetDirectory", this.FullTargetDirectory));

            // When production is skipped, nothing is generated or compiled. Only OutputName is
            // made absolute, and the project update below still runs.
            if (!MustSkipProduction)
            {
                // produce CodeDom
                foreach (BaseType baseType in this.Project.Types)
                {
                    // Disabled types are skipped, and so are entities whose IsModel is false.
                    // Enumerations and sets do not go through the IsModel test.
                    if (!this.IsEnabled(baseType))
                        continue;

                    Entity entity = baseType as Entity;
                    if (entity != null && !entity.IsModel)
                        continue;

                    if (entity != null)
                    {
                        // A handler that cancels EntityCreating, EnumerationCreating or
                        // SetCreating removes just that type from this run. A type of any other
                        // kind raises no event and goes straight to CreateType, where
                        // CreateTypeDeclaration throws an internal exception.
                        if (!RaiseCodeDomProduction(this, new CodeDomProductionEventArgs(CodeDomProductionEventType.EntityCreating, entity, true)))
                            continue;
                    }
                    else
                    {
                        Enumeration enumeration = baseType as Enumeration;
                        if (enumeration != null)
                        {
                            if (!RaiseCodeDomProduction(this, new CodeDomProductionEventArgs(CodeDomProductionEventType.EnumerationCreating, enumeration, true)))
                                continue;
                        }
                        else
                        {
                            Set set = baseType as Set;
                            if (set != null)
                            {
                                if (!RaiseCodeDomProduction(this, new CodeDomProductionEventArgs(CodeDomProductionEventType.SetCreating, set, true)))
                                    continue;
                            }
                        }
                    }

                    CreateType(baseType);
                }

                // Resources are produced before the units, and the units before the web types.
                // Patches run only after every file has been written and the references have been
                // added, and CompileAssembly comes last, after the patches.
                this.ProduceResources();
                this.ProduceUnits();
                this.ProduceWebTypes();
                this.ProduceImportedParts();

                this.AddCompilationReferences();

                // Warns only when this producer does not compile, the format is the binary
                // Resources one and no runtimeResourceBaseName attribute is set. In that case
                // RuntimeResourceBaseName falls back to a name built from the project default
                // namespace.
                if (!MustCompile && this.ResourceFileFormat == ResourceFileFormat.Resources && !RuntimeResourceBaseNameSpecified)
                {
                    RaiseProduction(this, ProductionEventArgs.CreateWarningEvent(SR.GetString("warningRuntimeResource"), DisplayName));
                }

                // The flags start empty. ContinueOnError is added only when
                // MustContinuePatchOnError is true, which is its default.
                ProductionFlags flags = 0;
                if (this.MustContinuePatchOnError)
                {
                    flags |= ProductionFlags.ContinueOnError;
                }
                SearchAndReplaceProducer.ProducePatches(this.Project, this.ModelProducer, this, this.OnPatchProduction, flags, this.Element);

                this.CompileAssembly();
            }
            else
            {
                // A relative OutputName is resolved against FullTargetDirectory. For example,
                // "Sales.dll" with target directory C:\out\bin becomes C:\out\bin\Sales.dll.
                // GetFullPath also collapses segments such as "..".
                if (!Path.IsPathRooted(OutputName))
                {
                    OutputName = Path.Combine(FullTargetDirectory, OutputName);
                    OutputName = Path.GetFullPath(OutputName);
                }
            }

            // Runs whether or not production was skipped, so the project file is updated in both
            // cases.
            UpdateVisualStudioProject();
        }

        /// <summary>
        /// Routes the patch events raised by SearchAndReplaceProducer through this producer's
        /// OnProduction, so they reach the same listeners as the other events. Subclasses may
        /// override it to filter them.
        /// </summary>
        protected virtual void OnPatchProduction(object sender, ProductionEventArgs e)
        {
            OnProduction(sender, e);
        }

        /// <summary>
        /// Copy parts with non default producer into target directory.
        /// </summary>
        protected virtual void ProduceImportedParts()
        {
            // Cancelling PartsProducing skips the whole copy, and then PartsProduced is not
            // raised.
            if (!RaiseCodeDomProduction(this, new CodeDomProductionEventArgs(CodeDomProductionEventType.PartsProducing, null, true)))
                return;

            // Collects only the parts that were really copied. This array is what PartsProduced
            // handlers receive.
            List<Part> parts = new List<Part>();
            foreach (Part part in this.Project.Package.Parts)
            {
                ProjectPart projectPart = part as ProjectPart;
                // A part is copied only when it is a ProjectPart with an Element and its file
                // exists on disk. If GetTargetDirectory returns null for this language, the part
                // is left out.
                if (projectPart != null && projectPart.Element != null && IOUtilities.FileExists(projectPart.AbsoluteFilePath))
                {
                    string targetDirectory = GetTargetDirectory(this.LanguageCode, projectPart.Element);
                    if (targetDirectory != null)
                    {
                        // The file keeps its own name and lands under FullTargetDirectory plus the
                        // part's target directory. For example, C:\out plus "Parts" and a source
                        // file a.cs gives C:\out\Parts\a.cs.
                        string targetPath = Path.Combine(Path.Combine(this.FullTargetDirectory, targetDirectory), Path.GetFileName(part.AbsoluteFilePath));
                        FileOverwrite(projectPart.AbsoluteFilePath, targetPath, this, true, false);
                        AddToGeneratedFiles(targetPath);
                        parts.Add(part);
                    }
                }
            }
            RaiseCodeDomProduction(this, new CodeDomProductionEventArgs(CodeDomProductionEventType.PartsProduced, parts.ToArray(), true));
        }

        /// <summary>
        /// Runs the sub-producers in a fixed order, each only when its flag is true. Most flags
        /// default to MustProduceWebTypes. MustProduceWebMembershipUser defaults to false, and
        /// MustProduceWebHandler also defaults to false when the project has a WebControlsProducer.
        /// </summary>
        protected virtual void ProduceWebTypes()
        {
            if (this.MustProduceWebHandler)
            {
                this.HttpHandlerProducer.Produce(true);
            }
            if (this.MustProduceWebMembershipProvider)
            {
                this.MembershipProviderProducer.Produce(true);
            }
            if (this.MustProduceWebMembershipUser)
            {
                this.MembershipUserProducer.Produce(true);
            }
            if (this.MustProduceWebRoleProvider)
            {
                this.RoleProviderProducer.Produce(true);
            }
            if (this.MustProduceWebProfileProvider)
            {
                this.ProfileProviderProducer.Produce(true);
            }
            if (this.MustProduceWebBasicAuthenticationModule)
            {
                this.BasicAuthenticationModuleProducer.Produce(true);
            }
            if (this.MustProduceBitsServer)
            {
                this.BitsServerProducer.Produce(true);
            }
        }

        /// <summary>
        /// Splits a full type name at its last dot and returns true when the namespace equals
        /// baseNamespace or lies below it. subNamespace then holds the rest after the base and its
        /// dot, or null when the namespace equals the base. Examples: ("A.B.C.T", "A.B") gives
        /// true, "C", "T"; ("A.B.T", "A.B") gives true, null, "T"; ("A.BX.T", "A.B") gives false.
        /// </summary>
        public static bool ParseNamespace(string fullTypeName, string baseNamespace, out string subNamespace, out string className)
        {
            if (fullTypeName == null)
                throw new ArgumentNullException(nameof(fullTypeName));
            if (baseNamespace == null)
                throw new ArgumentNullException(nameof(baseNamespace));

            int index = fullTypeName.LastIndexOf('.');
            // With no dot, or only a leading dot as in ".T", the whole input is taken as the class
            // name and there is no namespace. For example, "T" gives false with subNamespace null
            // and className "T".
            if (index < 0 || index == 0)
            {
                subNamespace = null;
                className = fullTypeName;
                return false;
            }

            // From here on, a false result leaves subNamespace holding the full namespace rather
            // than null; only the success path trims it.
            subNamespace = fullTypeName.Substring(0, index);
            className = fullTypeName.Substring(index + 1);

            // A namespace shorter than the base cannot lie under it. For example, "A" against base
            // "A.B" returns false.
            if (subNamespace.Length < baseNamespace.Length)
                return false;

            string sub;
            if (subNamespace.Length > baseNamespace.Length)
            {
                sub = subNamespace.Substring(0, baseNamespace.Length);
                // The character right after the base must be a dot, so "A.BX" is not taken as
                // lying under "A.B". With an empty baseNamespace this tests the first character,
                // so a namespace such as "A" gives false.
                if (subNamespace[baseNamespace.Length] != '.')
                    return false;
            }
            else
            {
                sub = subNamespace;
            }

            // String inequality is an ordinal, case-sensitive comparison, so "a.b" does not match
            // base "A.B".
            if (sub != baseNamespace)
                return false;

            if (subNamespace.Length > baseNamespace.Length)
            {
                // The base and its dot are removed. For example, "A.B.C.D" with base "A.B" leaves
                // "C.D".
                subNamespace = subNamespace.Substring(baseNamespace.Length + 1);
            }
            else
            {
                subNamespace = null;
            }

            return true;
        }

        #region Parameters

        /// <summary>
        /// Builds a new CultureInfo on every access from EmbeddedCultureName. A name that the
        /// runtime does not recognise makes the CultureInfo constructor throw.
        /// </summary>
        [Browsable(false)]
        public CultureInfo EmbeddedCulture
        {
            get
            {
                return new CultureInfo(this.EmbeddedCultureName);
            }
        }

        /// <summary>
        /// A Hashtable used as a set: only the keys matter and every value is null. Keys are
        /// compared with current-culture case-insensitive rules, so a lookup for "Foo" also finds
        /// "FOO". The table is built once, from the comma-separated
        /// RuntimeResourceMessageClassList.
        /// </summary>
        internal Hashtable RuntimeResourceMessageClasses
        {
            get
            {
                if (this._runtimeResourceMessageClasses == null)
                {
                    this._runtimeResourceMessageClasses = new Hashtable(StringComparer.CurrentCultureIgnoreCase);

                    // When the list resolves to null, the table stays empty. By default the list
                    // holds the single name "_default".
                    if (this.RuntimeResourceMessageClassList != null)
                    {
                        string[] strs = this.RuntimeResourceMessageClassList.Split(',');
                        foreach (string item in strs)
                        {
                            // Entries are trimmed and empty ones dropped. For example, " Errors ,
                            // ,ERRORS,Info" yields two entries, because "ERRORS" lands on the same
                            // key as "Errors".
                            string trimNamespace = item.Trim();
                            if (trimNamespace.Length != 0)
                            {
                                this._runtimeResourceMessageClasses[trimNamespace] = null;
                            }
                        }
                    }
                }
                return this._runtimeResourceMessageClasses;
            }
        }


        [Category("Source Production")]
        [Description("Determines if resources files must be produced.")]
        [ModelLevel(GalreTo.Model.Common.Design.ModelLevel.CodeProducer)]
        [DisplayName("Produce Resources Files")]
        [DefaultValue(true)]
        public bool MustProduceResourcesFiles
        {
            get
            {
                // Like the other settable flags here, the value is read from an attribute of the
                // producer Element, and the default applies when the attribute is absent.
                return XmlUtilities.GetAttribute(this.Element, "produceResourcesFiles", true);
            }
            set
            {
                // The setters write booleans as lowercase "true" or "false" through
                // ToLowerInvariant, which keeps the stored XML the same under any culture.
                XmlUtilities.SetAttribute(this.Element, "produceResourcesFiles", value.ToString().ToLowerInvariant());
            }
        }

        [Browsable(false)]
        public string ShadowPropertyFormat
        {
            get
            {
                // A composite format string; the default "{0}Shadow" formatted with "Price" gives
                // "PriceShadow". It is not settable, so it can be changed only by editing the
                // attribute.
                return XmlUtilities.GetAttribute(this.Element, "shadowPropertyFormat", "{0}Shadow");
            }
        }

        [Browsable(false)]
        public string ShadowMethodFormat
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "shadowMethodFormat", "{0}Shadow");
            }
        }

        /// <summary>
        /// When the resource generator has an embedded resource file, a quoted /res: switch is
        /// appended to the base options. For example, base "/debug" and C:\out\Sales.resources give
        /// /debug /res:"C:\out\Sales.resources". The quotes keep paths with spaces intact. Before
        /// Produce, _local is null and the base options are returned unchanged.
        /// </summary>
        protected override string GetDefaultCompilerOptions(string preparedDefault)
        {
            if (this._local != null && !string.IsNullOrEmpty(this._local.EmbeddedResourceFilePath))
                return base.GetDefaultCompilerOptions(preparedDefault) + " /res:\"" + this._local.EmbeddedResourceFilePath + "\"";
            return base.GetDefaultCompilerOptions(preparedDefault);
        }

        [Category("Source Production")]
        [Description("Defines the produced .NET resources file format. If you compile with Microsoft Visual Studio, you should set this to 'ResX'.")]
        [ModelLevel(GalreTo.Model.Common.Design.ModelLevel.CodeProducer)]
        [DisplayName("Resources File Format")]
        [DefaultValue(ResourceFileFormat.Resources)]
        public ResourceFileFormat ResourceFileFormat
        {
            get
            {
                // The default depends on MustCompileWithVisualStudio: ResX when it is true,
                // Resources otherwise. An explicit resourceFileFormat attribute overrides either
                // default.
                ResourceFileFormat preparedDefault;
                if (this.MustCompileWithVisualStudio)
                    preparedDefault = ResourceFileFormat.ResX;
                else
                    preparedDefault = ResourceFileFormat.Resources;

                return XmlUtilities.GetAttribute<ResourceFileFormat>(this.Element, "resourceFileFormat", preparedDefault);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "resourceFileFormat", ((ResourceFileFormat)value).ToString());
            }
        }

        [Browsable(false)]
        public bool IsResourceManagerPartial
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "resourceManagerPartial", true);
            }
        }

        [Browsable(false)]
        public bool IsRuntimePartial
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "runtimePartial", true);
            }
        }

        /// <summary>
        /// True only when the runtimeResourceBaseName attribute is present and
        /// ConvertUtilities.Nullify does not reduce it to null. Produce uses it to decide whether
        /// to warn about the default base name.
        /// </summary>
        private bool RuntimeResourceBaseNameSpecified
        {
            get
            {
                return ConvertUtilities.Nullify(XmlUtilities.GetAttribute(this.Element, "runtimeResourceBaseName", (string)null), true) != null;
            }
        }

        [Browsable(false)]
        public string PagePrefix
        {
            get
            {
                return "Page";
            }
        }

        /// <summary>
        /// Gives the raw, unformatted attribute for editing. RuntimeResourceBaseName reads the same
        /// attribute and returns the resolved name.
        /// </summary>
        [DefaultValue(null)]
        [Description("Defines base name for produced .NET resources files.")]
        [ModelLevel(GalreTo.Model.Common.Design.ModelLevel.CodeProducer)]
        [Category("Source Production")]
        [DisplayName("Resources Base Name")]
        public string EditorRuntimeResourceBaseName
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "runtimeResourceBaseName", (string)null);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "runtimeResourceBaseName", value);
            }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string RuntimeResourceBaseName
        {
            get
            {
                // The attribute is treated as a composite format whose {0} is the project default
                // namespace. Without the attribute the default is "{0}.{0}" when
                // MustCompileWithVisualStudio is true and "{0}" otherwise. For namespace "Sales"
                // that gives "Sales.Sales" or "Sales", and an attribute "{0}.Res" gives
                // "Sales.Res". Any other brace placeholder in the attribute makes string.Format
                // throw.
                string resourceBaseName = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(this.Element, "runtimeResourceBaseName", (string)null), true);

                if (resourceBaseName == null)
                {
                    if (MustCompileWithVisualStudio)
                    {
                        resourceBaseName = "{0}.{0}";
                    }
                    else
                    {
                        resourceBaseName = "{0}";
                    }
                }
                resourceBaseName = string.Format(CultureInfo.CurrentCulture, resourceBaseName, this.Project.DefaultNamespace);
                return resourceBaseName;
            }
        }

        [ModelLevel(GalreTo.Model.Common.Design.ModelLevel.CodeProducer)]
        [Description("Determines if this assembly will be CLS compliant.")]
        [Category("Source Production")]
        [DisplayName("Assembly is CLS compliant")]
        [DefaultValue(false)]
        public bool IsAssemblyClsCompliant
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "assemblyClsCompliant", false);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "assemblyClsCompliant", value.ToString().ToLowerInvariant());
            }
        }

        [Browsable(false)]
        public bool PrivateEntityStateSerialization
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "privateEntityStateSerialization", true);
            }
        }

        [DefaultValue(false)]
        [Description("Determine if short keys must be used for resources. Some producers (such as the SharePoint WebParts producer) must require this to be set to 'true'.")]
        [Category("Source Production")]
        [ModelLevel(GalreTo.Model.Common.Design.ModelLevel.CodeProducer)]
        [DisplayName("Use Short Resource Key")]
        public bool MustUseShortResourceKey
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "useShortResourceKey", false);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "useShortResourceKey", value.ToString().ToLowerInvariant());
            }
        }

        [Description("Determines if the legacy string array mode is used.")]
        [Category("Source Production")]
        [ModelLevel(GalreTo.Model.Common.Design.ModelLevel.CodeProducer)]
        [DisplayName("Legacy String Array Mode")]
        [DefaultValue(true)]
        public virtual bool MustUseLegacyStringArrayMode
        {
            get
            {
                // The attribute is stored inverted: disableLegacyStringArrayMode. Legacy mode is
                // on unless that attribute is "true".
                return !XmlUtilities.GetAttribute(this.Element, "disableLegacyStringArrayMode", false);
            }
            set
            {
                // Setting the property to true writes "false" to the disable attribute, and the
                // reverse.
                XmlUtilities.SetAttribute(this.Element, "disableLegacyStringArrayMode", (!value).ToString().ToLowerInvariant());
            }
        }

        [Description("Determines if User Defined Type information is added to .NET classes.")]
        [Category("Source Production")]
        [ModelLevel(GalreTo.Model.Common.Design.ModelLevel.CodeProducer)]
        [DisplayName("Produce Udt")]
        [DefaultValue(false)]
        public virtual bool MustProduceUdt
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "produceUdt", false);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "produceUdt", value.ToString().ToLowerInvariant());
            }
        }

        [Category("VB.NET Production")]
        [Description("Restricts implicit data type conversions to only widening conversions. Only used with VB.NET code production.")]
        [ModelLevel(GalreTo.Model.Common.Design.ModelLevel.CodeProducer)]
        [DisplayName("Default Option Strict")]
        [DefaultValue(false)]
        public virtual bool DefaultOptionStrict
        {
            // The project-wide fallback used by IsOptionStrict when a type has no optionStrict
            // attribute of its own.
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "optionStrict", false);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "optionStrict", value.ToString().ToLowerInvariant());
            }
        }

        [Description("Forces explicit declaration of all variables in a file.. Only used with VB.NET code production.")]
        [Category("VB.NET Production")]
        [ModelLevel(GalreTo.Model.Common.Design.ModelLevel.CodeProducer)]
        [DisplayName("Default Option Explicit")]
        [DefaultValue(false)]
        public virtual bool DefaultOptionExplicit
        {
            get
            {
                // The project-wide fallback used by IsOptionExplicit when a type has no
                // optionExplicit attribute of its own.
                return XmlUtilities.GetAttribute(this.Element, "optionExplicit", false);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "optionExplicit", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Reads optionExplicit from the type's own Element under this producer's namespace URI,
        /// and falls back to DefaultOptionExplicit. CreateType turns a true result into the unit's
        /// RequireVariableDeclaration user data.
        /// </summary>
        public virtual bool IsOptionExplicit(BaseType baseType)
        {
            if (baseType == null)
                throw new ArgumentNullException(nameof(baseType));

            return XmlUtilities.GetAttribute(baseType.Element, "optionExplicit",
                "http://www.sytara.com/codefluent/producers.model/2005/1", this.DefaultOptionExplicit);
        }

        /// <summary>
        /// Reads optionStrict from the type's own Element under this producer's namespace URI, and
        /// falls back to DefaultOptionStrict. CreateType turns a true result into AllowLateBound
        /// set to false on the unit.
        /// </summary>
        public virtual bool IsOptionStrict(BaseType baseType)
        {
            if (baseType == null)
                throw new ArgumentNullException(nameof(baseType));

            return XmlUtilities.GetAttribute(baseType.Element, "optionStrict",
                "http://www.sytara.com/codefluent/producers.model/2005/1", this.DefaultOptionStrict);
        }

        [Browsable(false)]
        public bool MustAddRuntimeResourceCheck
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "addRuntimeResourceCheck", true);
            }
        }

        [Browsable(false)]
        public bool MustEmbedModelInRuntimeResource
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "embedModelInRuntimeResource", false);
            }
        }

        [Browsable(false)]
        public string RuntimeResourceMessageClassList
        {
            get
            {
                // The default "_default" gives the message-class table one entry. An attribute
                // that Nullify reduces to null makes the table empty.
                return ConvertUtilities.Nullify(XmlUtilities.GetAttribute(this.Element, "runtimeResourceMessageClassList", "_default"), true);
            }
        }

        [Category("Compilation")]
        [Description("Defines .NET tool AL.EXE path. This is used only when compiling with CodeFluent, if it cannot be determined automatically.")]
        [ModelLevel(GalreTo.Model.Common.Design.ModelLevel.CodeProducer)]
        [DisplayName("AL.EXE path")]
        [DefaultValue(null)]
        public string AlPath
        {
            get
            {
                return XmlUtilities.GetAttribute<string>(this.Element, "alPath", null);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "alPath", value);
            }
        }

        [Browsable(false)]
        public string EmbeddedCultureName
        {
            get
            {
                // By default this is the invariant culture's name, which EmbeddedCulture turns
                // into a CultureInfo.
                return XmlUtilities.GetAttribute(this.Element, "embeddedCultureName", CultureInfo.InvariantCulture.Name);
            }
        }

        [Browsable(false)]
        public string RuntimeResourceLoaderTypeName
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "runtimeResourceLoaderTypeName", "Manager");
            }
        }

        [Category("Web Production")]
        [Description("Determines if the Profile Provider must be produced.")]
        [ModelLevel(GalreTo.Model.Common.Design.ModelLevel.CodeProducer)]
        [DisplayName("Produce Profile Provider")]
        [DefaultValue(true)]
        public bool MustProduceWebProfileProvider
        {
            get
            {
                // When the attribute is absent, this flag follows MustProduceWebTypes. The role,
                // BITS server, membership provider and basic authentication flags below follow the
                // same rule.
                return XmlUtilities.GetAttribute(this.Element, "produceWebProfileProvider", this.MustProduceWebTypes);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "produceWebProfileProvider", value.ToString().ToLowerInvariant());
            }
        }

        [Category("Web Production")]
        [Description("Determines if the ASP.NET compatible profile provider must be produced.")]
        [ModelLevel(GalreTo.Model.Common.Design.ModelLevel.CodeProducer)]
        [DisplayName("Produce Role Provider")]
        [DefaultValue(true)]
        public bool MustProduceWebRoleProvider
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "produceWebRoleProvider", this.MustProduceWebTypes);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "produceWebRoleProvider", value.ToString().ToLowerInvariant());
            }
        }

        [Category("Web Production")]
        [Description("Determines if the CodeFluent BITS Server must be produced.")]
        [ModelLevel(GalreTo.Model.Common.Design.ModelLevel.CodeProducer)]
        [DisplayName("Produce BITS Server")]
        [DefaultValue(true)]
        public bool MustProduceBitsServer
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "produceWebBitsServer", this.MustProduceWebTypes);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "produceWebBitsServer", value.ToString().ToLowerInvariant());
            }
        }

        [Browsable(false)]
        public string BitsServerUrl
        {
            get
            {
                // The attribute value goes through ConvertUtilities.Nullify, and a built-in local
                // default applies when the attribute is absent.
                return ConvertUtilities.Nullify(XmlUtilities.GetAttribute(this.Element, "bitsServerUrl", "http://localhost:49406/{0}/"), true);
            }
        }
        [Category("Web Production")]
        [Description("Determines if the ASP.NET compatible membership provider must be produced.")]
        [ModelLevel(GalreTo.Model.Common.Design.ModelLevel.CodeProducer)]
        [DisplayName("Produce Membership Provider")]
        [DefaultValue(true)]
        public bool MustProduceWebMembershipProvider
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "produceWebMembershipProvider", this.MustProduceWebTypes);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "produceWebMembershipProvider", value.ToString().ToLowerInvariant());
            }
        }

        [Category("Web Production")]
        [Description("Determines if the ASP.NET compatible membership user must be produced.")]
        [ModelLevel(GalreTo.Model.Common.Design.ModelLevel.CodeProducer)]
        [DisplayName("Produce Membership User")]
        [DefaultValue(false)]
        public bool MustProduceWebMembershipUser
        {
            get
            {
                // Unlike the other web flags, this one defaults to false and does not follow
                // MustProduceWebTypes.
                return XmlUtilities.GetAttribute(this.Element, "produceWebMembershipUser", false);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "produceWebMembershipUser", value.ToString().ToLowerInvariant());
            }
        }

        [Category("Web Production")]
        [Description("Determines if the CodeFluent Basic Authentication Module must be produced.")]
        [ModelLevel(GalreTo.Model.Common.Design.ModelLevel.CodeProducer)]
        [DisplayName("Produce Basic Authentication Module")]
        [DefaultValue(true)]
        public bool MustProduceWebBasicAuthenticationModule
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "produceWebBasicAuthenticationModule", this.MustProduceWebTypes);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "produceWebBasicAuthenticationModule", value.ToString().ToLowerInvariant());
            }
        }

        [Browsable(false)]
        public string HttpHandlerAssemblyName
        {
            get
            {
                // When this producer emits the web handler, the name comes from its own output.
                // Otherwise it comes from a WebControlsProducer's output if the project has one,
                // and from this producer's own output as a last resort. For example, output
                // bin\Sales.dll gives "Sales".
                if (this.MustProduceWebHandler)
                    return Path.GetFileNameWithoutExtension(this.OutputName);

                WebControlsProducer webControlsProducer = (WebControlsProducer)GetProducer(this.Project, null, typeof(WebControlsProducer), false);
                if (webControlsProducer != null)
                {
                    return Path.GetFileNameWithoutExtension(webControlsProducer.OutputName);
                }

                return Path.GetFileNameWithoutExtension(this.OutputName);
            }
        }

        [Browsable(false)]
        public bool MustProduceWebHandler
        {
            get
            {
                // The default follows MustProduceWebTypes but turns false when any project
                // producer's TypeName starts with WebControlsProducer's full name. The prefix
                // match also accepts an assembly-qualified name. An explicit produceWebHandler
                // attribute overrides both cases.
                bool defaultValue = this.MustProduceWebTypes;
                if (defaultValue)
                {
                    // avoid multiple web handlers if the project already uses the web controls producer
                    foreach (Producer producer in this.Project.Producers)
                    {
                        if (producer.TypeName.StartsWith(typeof(WebControlsProducer).FullName))
                        {
                            defaultValue = false;
                            break;
                        }
                    }
                }
                return XmlUtilities.GetAttribute(this.Element, "produceWebHandler", defaultValue);
            }
        }

        [DefaultValue(true)]
        [Category("Web Production")]
        [Description("Determines if web types must be produced by default.")]
        [ModelLevel(GalreTo.Model.Common.Design.ModelLevel.CodeProducer)]
        [DisplayName("Produce Web Types")]
        public bool MustProduceWebTypes
        {
            get
            {
                // Defaults to true. Besides the web-flag defaults, it decides in AddReferences
                // whether configuration and web assemblies are referenced.
                return XmlUtilities.GetAttribute(this.Element, "produceWebTypes", true);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "produceWebTypes", value.ToString().ToLowerInvariant());
            }
        }

        [Browsable(false)]
        public bool MustDebugCodeDom
        {
            get
            {
                // When true, ProduceUnit writes a dump of any unit whose generation throws
                // ArgumentException before it rethrows.
                return XmlUtilities.GetAttribute(this.Element, "debugCodeDom", false);
            }
        }

        [Browsable(false)]
        public bool MustAppendSchema
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "appendSchema", true);
            }
        }

        [Browsable(false)]
        public virtual bool MustContinuePatchOnError
        {
            get
            {
                // Defaults to true, which puts ContinueOnError into the flags passed to the patch
                // step in Produce.
                return XmlUtilities.GetAttribute(this.Element, "continuePatchOnError", true);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "continuePatchOnError", value.ToString().ToLowerInvariant());
            }
        }

        [Browsable(false)]
        public bool MustAddDictionaryMethods
        {
            get
            {
                // A read-only flag whose value Produce reports with the other settings.
                return XmlUtilities.GetAttribute(this.Element, "addDictionaryMethods", true);
            }
        }

        [Browsable(false)]
        public string SizeParameterName
        {
            get
            {
                // This getter and the next two return parameter names used in generated paging
                // code, and can be changed only through the attribute.
                return XmlUtilities.GetAttribute(this.Element, "sizeParameterName", "pageSize");
            }
        }

        [Browsable(false)]
        public string IndexParameterName
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "indexParameterName", "pageIndex");
            }
        }

        [Browsable(false)]
        public string PageOptionsParameterName
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "pageOptionsParameterName", "pageOptions");
            }
        }

        [Browsable(false)]
        public HttpHandlerProducer HttpHandlerProducer
        {
            get
            {
                // These accessors return the current instances. Reconfigure replaces all seven, so
                // a reference kept across a Reconfigure points at the old object.
                return _httpHandlerProducer;
            }
        }

        [Browsable(false)]
        public MembershipProviderProducer MembershipProviderProducer
        {
            get
            {
                return _membershipProviderProducer;
            }
        }

        [Browsable(false)]
        public MembershipUserProducer MembershipUserProducer
        {
            get
            {
                return _membershipUserProducer;
            }
        }

        [Browsable(false)]
        public RoleProviderProducer RoleProviderProducer
        {
            get
            {
                return _roleProviderProducer;
            }
        }

        [Browsable(false)]
        public ProfileProviderProducer ProfileProviderProducer
        {
            get
            {
                return _profileProviderProducer;
            }
        }

        [Browsable(false)]
        public BitsServerProducer BitsServerProducer
        {
            get
            {
                return _bitsServerProducer;
            }
        }

        [Browsable(false)]
        public BasicAuthenticationModuleProducer BasicAuthenticationModuleProducer
        {
            get
            {
                return _basicAuthenticationModuleProducer;
            }
        }

        #endregion

        #region Create

        /// <summary>
        /// Builds one compile unit for a type. Its namespace holds the declaration from
        /// CreateTypeDeclaration, then the sub-producers and the data-source methods add their
        /// parts. The unit is tagged with its type and queued in Units for ProduceUnits.
        /// </summary>
        private void CreateType(BaseType baseType)
        {
            CodeCompileUnit unit = new CodeCompileUnit();
            // These UserData keys are the ones the Visual Basic CodeDom generator reads for Option
            // Strict and Option Explicit, so a C# provider produces the same output either way.
            if (this.IsOptionStrict(baseType))
                unit.UserData["AllowLateBound"] = false;
            if (this.IsOptionExplicit(baseType))
                unit.UserData["RequireVariableDeclaration"] = true;

            CodeNamespace descriptorNamespace = AddNamespace(baseType.Namespace);

            // add imports
            if (baseType is Enumeration)
            {
                // Only enumerations get the System.Xml.Serialization import in their namespace.
                descriptorNamespace.Imports.Add(new CodeNamespaceImport("System.Xml.Serialization"));
            }
            // A null declaration means an existing entity or enumeration, or a set whose item
            // entity is lightweight. The method then returns before the unit is queued, so no file
            // is written for that type.
            CodeTypeDeclaration codeType = CreateTypeDeclaration(baseType, null);
            if (codeType == null)
                return;
            descriptorNamespace.Types.Add(codeType);
            UserData.SetNamespace(codeType, descriptorNamespace);
            AddType(baseType, codeType);

            unit.Namespaces.Add(descriptorNamespace);
            // The sub-producers run only after the namespace has been added to the unit, and the
            // data-source methods are added after them.
            ProduceSubProducers(unit);
            
            CodeDomSet.AddDatasourcesMethods(this, unit);
            
            // Links the unit back to its model type. ProduceUnit reads this link and skips units
            // that have none.
            UserData.SetBaseType(unit, baseType);

            // Units stay in creation order, which follows Project.Types. ProduceUnits writes them
            // in that order.
            this.Units.Add(unit);
        }
        #endregion

        #region Produce

        /// <summary>
        /// Without a configured target directory, the path is the type's file path under
        /// FullTargetDirectory plus FileExtension. Otherwise the directory setting is a composite
        /// format: {0} default namespace, {1} FullTargetDirectory, {2} directory of the default
        /// path, {3} always empty, {4} type name, {5} "Collection" for sets, {6} extension, {7} the
        /// type itself. For example, "{4}{5}{6}" for set Order with ".cs" gives OrderCollection.cs,
        /// which is then rooted under FullTargetDirectory.
        /// </summary>
        public virtual string GetTargetPath(BaseType baseType)
        {
            if (baseType == null)
                throw new ArgumentNullException(nameof(baseType));

            string targetDirectory = this.GetTargetDirectory(baseType);

            string path;
            if (targetDirectory == null)
            {
                path = baseType.GetFilePath(this.FullTargetDirectory) + FileExtension;
            }
            else
            {
                string collectionSuffix = ((baseType is Set) ? "Collection" : null);
                string directory = Path.GetDirectoryName(baseType.GetFilePath(this.FullTargetDirectory) + FileExtension);

                // Null arguments format as empty text, so {3}, and {5} for a non-set type, add
                // nothing. Formatting uses Project.Culture.
                path = string.Format(Project.Culture, targetDirectory,
                    Project.DefaultNamespace,
                    FullTargetDirectory,
                    directory,
                    null,
                    baseType.Name,
                    collectionSuffix,
                    FileExtension,
                    baseType
                );

                if (!Path.IsPathRooted(path))
                {
                    path = Path.Combine(FullTargetDirectory, path);
                }
            }
            return path;
        }

        /// <summary>
        /// Writes one unit to its file. Units with no linked type, or whose type MustProduce
        /// rejects, are skipped; for a set the item entity must pass as well. A cancelled
        /// Committing event stops the write. After generation the target is recorded, and the
        /// Committed events fire only if nothing threw.
        /// </summary>
        protected virtual void ProduceUnit(CodeCompileUnit unit)
        {
            if (unit == null)
                throw new ArgumentNullException(nameof(unit));

            BaseType baseType = UserData.GetBaseType(unit);
            if (baseType == null)
                return;

            if (!MustProduce(baseType, "http://www.sytara.com/codefluent/producers.model/2005/1"))
                return;

            Entity entity = baseType as Entity;

            // Each Committing event is cancelable, and cancelling it skips both the file and the
            // matching Committed event.
            if (entity != null && !RaiseCodeDomProduction(this, new CodeDomProductionEventArgs(CodeDomProductionEventType.EntityCommitting, unit, true)))
                return;

            Set set = baseType as Set;
            if (set != null)
            {
                // A set is written only when its item entity is also accepted for this producer.
                if (!MustProduce(set.ItemEntity, "http://www.sytara.com/codefluent/producers.model/2005/1"))
                    return;
                if (!RaiseCodeDomProduction(this, new CodeDomProductionEventArgs(CodeDomProductionEventType.SetCommitting, unit, true)))
                    return;
            }
            Enumeration enumeration = baseType as Enumeration;
            if (enumeration != null && !RaiseCodeDomProduction(this, new CodeDomProductionEventArgs(CodeDomProductionEventType.EnumerationCommitting, unit, true)))
                return;

            string targetPath = this.GetTargetPath(baseType);
            targetPath = this.GetProductionTargetPath(baseType, targetPath, false, false);

            string tempPath;
            // With CreateTempFile, generation goes to targetPath plus ".tmp" and is copied over
            // the target only after it succeeds. A failure while generating therefore leaves the
            // target as it was. The finally block removes the temp file in every case.
            if ((this.TargetProductionOptions & GalreTo.Producers.CodeDom.TargetProductionOptions.CreateTempFile) != 0)
            {
                tempPath = targetPath + ".tmp";
            }
            else
            {
                tempPath = null;
            }

            try
            {
                if (tempPath == null)
                {
                    // Without a temp file, the target's directory is created and PathUnprotect is
                    // run on the target path before it is opened for writing. In temp mode only
                    // the temp file's directory is created here.
                    CreateFileDirectory(targetPath, this);
                    PathUnprotect(targetPath, this);
                }
                else
                {
                    CreateFileDirectory(tempPath, this);
                }

                bool append = false;
                // If the target exists and IsGeneratedFile returns true, the writer opens in
                // append mode. In temp mode, PathOverwrite first runs from target to temp, the
                // same argument order as the later FileOverwrite from temp to target.
                if (File.Exists(targetPath) && IsGeneratedFile(targetPath))
                {
                    if (tempPath != null)
                    {
                        IOUtilities.PathOverwrite(targetPath, tempPath, true);
                    }
                    append = true;
                }

                string target = (tempPath != null) ? tempPath : targetPath;
                try
                {
                    // The whole write runs inside WrapSharingViolations. If it still fails,
                    // GetSharingViolationException may map the error to a runtime exception for
                    // the target path; any other error is rethrown with its original stack.
                    IOUtilities.WrapSharingViolations(delegate
                    {
                        using (StreamWriter streamWriter = new StreamWriter(target, append, OutputEncoding))
                        {
                            IndentedTextWriter textWriter;
                            // With RemoveDiffs set, the writer that leaves out what changes from one
                            // production to the next is used in place of the plain IndentedTextWriter.
                            if ((this.ProductionFlags & ProductionFlags.RemoveDiffs) == ProductionFlags.RemoveDiffs)
                            {
                                textWriter = new NoDiffIndentedTextWriter(streamWriter);
                            }
                            else
                            {
                                textWriter = new IndentedTextWriter(streamWriter);
                            }
                            if (this.MustDebugCodeDom)
                            {
                                try
                                {
                                    this.CodeDomProvider.GenerateCodeFromCompileUnit(unit, textWriter, this.CodeGeneratorOptions);
                                }
                                catch (ArgumentException)
                                {

                                    string fullPath = System.IO.Path.GetFullPath("CodeCompileUnit.log");
                                    RaiseProduction(this, ProductionEventArgs.CreateFileWriteEvent(fullPath, "CodeCompileUnit.log"));
                                    CodeDomUtilities.Write(fullPath, unit, this.LanguageCode);
                                    throw;
                                }
                            }
                            else
                            {
                                this.CodeDomProvider.GenerateCodeFromCompileUnit(unit, textWriter, this.CodeGeneratorOptions);
                            }
                        }
                    });
                }
                catch (Exception ex)
                {
                    GalreToRuntimeException exf = IOUtilities.GetSharingViolationException(target, ex);
                    if (exf != null)
                    {
                        throw exf;
                    }
                    throw;
                }

                // The file is reported and recorded only if generation produced it. The event and
                // the recorded names always use the final target path, even in temp mode.
                if (File.Exists(tempPath != null ? tempPath : targetPath))
                {
                    RaiseProduction(this, ProductionEventArgs.CreateFileWriteEvent(targetPath, "BaseTypeFile for '" + baseType.ClrFullTypeName + "'"));

                    if (tempPath != null)
                    {
                        FileOverwrite(tempPath, targetPath, this, false);
                    }

                    AddFileName(targetPath);
                    AddToGeneratedFiles(targetPath);
                }

            }
            finally
            {
                // Runs on success and failure alike, so no ".tmp" file is left behind, whether it
                // was already copied to the target or generation failed.
                if (tempPath != null && File.Exists(tempPath))
                {
                    File.Delete(tempPath);
                }
            }

            // The Committed events are not cancelable and are raised only after a write that did
            // not throw.
            if (entity != null)
                RaiseCodeDomProduction(this, new CodeDomProductionEventArgs(CodeDomProductionEventType.EntityCommitted, unit, false));
            if (set != null)
                RaiseCodeDomProduction(this, new CodeDomProductionEventArgs(CodeDomProductionEventType.SetCommitted, unit, false));
            if (enumeration != null)
                RaiseCodeDomProduction(this, new CodeDomProductionEventArgs(CodeDomProductionEventType.EnumerationCommitted, unit, false));

        }

        [Browsable(false)]
        public CodeDomLocal CodeDomLocal
        {
            get
            {
                // Null until Produce has run at least once.
                return this._local;
            }
        }

        /// <summary>
        /// Needs the CodeDomLocal that Produce creates, so it must be called only after Produce has
        /// set _local. Cancelling ResourcesProducing skips both the resources and the
        /// ResourcesProduced event.
        /// </summary>
        protected virtual void ProduceResources()
        {
            if (!RaiseCodeDomProduction(this, new CodeDomProductionEventArgs(CodeDomProductionEventType.ResourcesProducing, _local, true)))
                return;

            this._local.Produce();
            AddFileName(this._local.FilePath);

            RaiseCodeDomProduction(this, new CodeDomProductionEventArgs(CodeDomProductionEventType.ResourcesProduced, _local, true));
        }

        protected virtual void ProduceUnits()
        {
            // Both events receive a snapshot array of the units, not the list itself. Cancelling
            // UnitsProducing skips every unit and the UnitsProduced event, and so also the
            // embedded template files that react to UnitsProduced.
            if (!RaiseCodeDomProduction(this, new CodeDomProductionEventArgs(CodeDomProductionEventType.UnitsProducing, Units.ToArray(), true)))
                return;

            foreach (CodeCompileUnit unit in this.Units)
            {
                ProduceUnit(unit);
            }
            RaiseCodeDomProduction(this, new CodeDomProductionEventArgs(CodeDomProductionEventType.UnitsProduced, Units.ToArray(), true));
        }
        #endregion

        #region Create/Produce helpers

        /// <summary>
        /// Dispatches on the kind of model type to the matching generator and takes its CodeType.
        /// Any kind other than entity, enumeration or set throws. Every declaration gets
        /// AddSignature. A non-null safeRegionText is appended as a raw snippet member with a
        /// trailing newline; CreateType passes null, so its declarations never get that snippet.
        /// </summary>
        private CodeTypeDeclaration CreateTypeDeclaration(BaseType baseType, string safeRegionText)
        {
            CodeTypeDeclaration codeType;
            Entity entity = baseType as Entity;
            if (entity != null)
            {
                if (entity.IsExisting)
                    return null;

                CodeDomEntity generator = new CodeDomEntity(this, entity);
                codeType = generator.CodeType;
            }
            else
            {
                Enumeration enumeration = baseType as Enumeration;
                if (enumeration != null)
                {
                    if (enumeration.IsExisting)
                        return null;

                    CodeDomEnumeration generator = new CodeDomEnumeration(this, enumeration);
                    codeType = generator.CodeType;
                }
                else
                {
                    Set set = baseType as Set;
                    // A set whose item entity is lightweight gets no declaration of its own.
                    if (set != null && set.ItemEntity.IsLightWeight)
                        return null;

                    if (set != null)
                    {
                        CodeDomSet generator = new CodeDomSet(this, set);
                        codeType = generator.CodeType;
                    }
                    else
                    {
                        throw new CodeFluentInternalException();
                    }
                }
            }
            AddSignature(codeType);

            if (safeRegionText != null)
            {
                codeType.Members.Add(new CodeSnippetTypeMember(safeRegionText + Environment.NewLine));
            }
            return codeType;
        }

        #endregion

        public static void AddTemplateEmbeddedFileToProduction(Project project, Template template, IDictionary context, string filePath)
        {
            // Convenience overload that passes a null target directory.
            AddTemplateEmbeddedFileToProduction(project, template, context, filePath, null);
        }

        /// <summary>
        /// Nothing is added right away. Each time a producer has been initialized (the project's
        /// ProducerInitialized event, whose "producer" entry is the model producer), a handler is
        /// attached to it if it is a CodeDomProducer, and that handler adds the file when its units
        /// are produced.
        /// </summary>
        public static void AddTemplateEmbeddedFileToProduction(Project project, Template template, IDictionary context, string filePath, string targetDirectory)
        {
            if (project == null)
                throw new ArgumentNullException("project");
            if (template == null)
                throw new ArgumentNullException("template");
            if (filePath == null)
                throw new ArgumentNullException("filePath");

            // Every call subscribes one more handler to project.Producing, so calling it twice for
            // the same file asks for the file twice. template, filePath and project must not be
            // null, while context and targetDirectory are passed through unchecked.
            project.Producing += delegate (object sender, ProductionEventArgs e)
            {
                if (e.EventType != ProductionEventType.ProducerInitialized)
                    return;

                // The dictionary entry is read with "as", so an event without a Producer there is
                // ignored rather than failing.
                Producer producer = e.Dictionary["producer"] as Producer;
                if (producer == null)
                    return;

                CodeDomProducer cSharpProducer = producer.Instance as CodeDomProducer;
                if (cSharpProducer == null)
                    return;

                // The file is added after all units of that producer have been written, and before
                // ProduceWebTypes runs. If UnitsProducing is cancelled, UnitsProduced never fires
                // and the file is not added.
                cSharpProducer.CodeDomProduction += delegate (object sender2, CodeDomProductionEventArgs e2)
                {
                    if (e2.EventType != CodeDomProductionEventType.UnitsProduced)
                        return;

                    cSharpProducer.AddTemplateEmbeddedFile(template, context, filePath, targetDirectory);
                };
            };
        }

        /// <summary>
        /// Keeps the base descriptors and adds six attributes that this producer understands. Each
        /// descriptor gives a name, a value type, a default, a display name, a description and the
        /// model node kinds it applies to. checkDefaultValue is the only one that applies to three
        /// node kinds: parameters, attributes and properties.
        /// </summary>
        protected override void BuildDescriptors(IList<Descriptor> descriptors)
        {
            base.BuildDescriptors(descriptors);
            descriptors.Add(base.BuildDescriptor("struct", "bool", "false", "Value Type", "Determines if this entity will be generated as a ValueType (structure). Only valid for lightweight entities.",
                GalreTo.Model.NodeType.Entity));
            descriptors.Add(base.BuildDescriptor("computedFormat", "string", null, "Computed Format", "Defines a format string to quickly generate computed properties code.",
                GalreTo.Model.NodeType.Property));
            descriptors.Add(base.BuildDescriptor("returnOrdinal", "int", "-1", "Return Ordinal", "Defines the ordinal of the returned value column.",
                GalreTo.Model.NodeType.Method));
            descriptors.Add(base.BuildDescriptor("methodName", "string", null, "Method Name", "Defines the method name that will be called to handle the passed data reader.",
                GalreTo.Model.NodeType.Method));
            descriptors.Add(base.BuildDescriptor("checkDefaultValue", "bool", "true", "Check Default Value", "Determines if the associated parameter will be check for a default value.",
                GalreTo.Model.NodeType.Parameter, GalreTo.Model.NodeType.Attribute, GalreTo.Model.NodeType.Property));
            descriptors.Add(base.BuildDescriptor("typeName", "string", null, "Type Name", "Defines the Business Object Model specific type name.", GalreTo.Model.NodeType.Parameter));
        }

        /// <summary>
        /// Adds the assemblies the generated code needs. Web types bring in the
        /// System.Configuration assembly and one System.Web-related assembly. Framework 4 or later
        /// adds DataAnnotations when its path can be found.
        /// </summary>
        protected override void AddReferences(IDictionary<string, object> context, IList<string> assemblies)
        {
            base.AddReferences(context, assemblies);
            // A null version, when the target framework cannot be found, takes the same branches
            // as a version below 4.
            Version frameworkVersion = GetTargetFrameworkVersion(context, null);
            if (MustProduceWebTypes)
            {
                // Assembly paths come from the types loaded in the producer's own process, not
                // from the target framework's reference assemblies.
                assemblies.Add(typeof(System.Configuration.Configuration).Assembly.Location);

                if (frameworkVersion != null && frameworkVersion.Major >= 4)
                {
                    // For framework 4 or later, the assembly that holds MembershipUser is
                    // referenced; for earlier versions, the assembly that holds HttpContext.
                    assemblies.Add(typeof(System.Web.Security.MembershipUser).Assembly.Location);
                }
                else
                {
                    assemblies.Add(typeof(System.Web.HttpContext).Assembly.Location);
                }
            }

            if (frameworkVersion != null && frameworkVersion.Major >= 4)
            {
                string assemblyPath = AssemblyUtilities.GetAssemblyPath("System.ComponentModel.DataAnnotations");
                // The DataAnnotations reference is silently left out when AssemblyUtilities cannot
                // find the assembly.
                if (assemblyPath != null)
                    assemblies.Add(assemblyPath);
            }

        }

        public override string GetHelpUrl(object node)
        {
            // Returns the same help page for every node, whatever is passed in.
            return "StandardProducers_BOM.html";
        }
    }
}
