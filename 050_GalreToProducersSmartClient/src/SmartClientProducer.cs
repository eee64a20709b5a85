/*
 * Generates a WPF smart client from the project model, builds it with MSBuild and, if asked,
 * publishes and deploys it as a ClickOnce application to a web site. Almost every setting is an
 * attribute on the producer's XML Element with a default used when the attribute is absent, and
 * Reconfigure clears the cached output name and version. Produce checks settings and adds
 * references, then ProduceSmartClient runs the main window, main view and project sub-producers
 * and copies the source directory. CompileAssembly then builds the generated project file, and
 * DeployClickOnce copies the publish folder into the resolved web root. The deployment version
 * comes from an attribute or from a version file that is incremented and rewritten on each
 * computation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using GalreTo.Producers.CodeDom;
using System.IO;
using System.Collections;
using GalreTo.Producers.SmartClient.WPF;
using System.Globalization;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime;
using System.DirectoryServices;
using System.Web;
using System.Runtime.InteropServices;
using Microsoft.Build.BuildEngine;
using Microsoft.Build.Framework;
using GalreTo.Runtime.Design;
using GalreTo.Model.Common.Design;
using System.Drawing.Design;
using GalreTo.Model.Design;
using GalreTo.Model;
using GalreTo.Model.Code;
using GalreTo.Model.UI;
using GalreTo.Runtime.UI;
using GalreTo.Producers.SmartClient.Resources;
using GalreTo.Model.Common.Templating;
using GalreTo.Producers.CodeDom.UI.Web;
using System.ServiceModel;
using System.CodeDom;

namespace GalreTo.Producers.SmartClient
{
	/// <summary>
	/// The namespace URI and prefix given here are the same values returned by NamespaceUri and
	/// PreferredPrefix below, so configuration attributes read through Element resolve in this
	/// producer's namespace.
	/// </summary>
	[Producer("http://www.sytara.com/codefluent/producers.smartclient/2008/1", "cfsc")]
	[DisplayName("WPF ClickOnce Smart Client (Beta)")]
	[Category("Application Producers")]
    public class SmartClientProducer : CodeDomBaseProducer
	{
        /// <summary>
        /// Cache for OutputName; it stays null until a caller CodeDom producer is found, and
        /// Reconfigure clears it.
        /// </summary>
        private string _outputName;

        private MainWindowProducer _mainWindowProducer;
        private MainViewProducer _mainViewProducer;
        private ProjectProducer _projectProducer;
        /// <summary>
        /// Cache for SmartClientVersion, so the version file is read and rewritten at most once
        /// until Reconfigure clears it.
        /// </summary>
        private string _smartClientVersion;

        /// <summary>
        /// Each sub-producer gets this instance as its owner; DefaultApplicationDefinition is
        /// virtual, so a subclass override is used even here in the constructor.
        /// </summary>
        public SmartClientProducer()
		{
			_mainWindowProducer = new MainWindowProducer(this);
			_mainViewProducer = new MainViewProducer(this);
			_projectProducer = new ProjectProducer(this);
			_projectProducer.ApplicationDefinitionFile = DefaultApplicationDefinition;
		}

		#region Browsable(false)

        /// <summary>
        /// Hidden from the property grid; the value still passes straight through to the base
        /// producer.
        /// </summary>
        [Browsable(false)]
        public override LanguageCode EditorLanguageCode
        {
            get { return base.EditorLanguageCode; }
            set { base.EditorLanguageCode = value; }
        }

        [Browsable(false)]
        public override DataAnnotationsProductionModes DataAnnotationsProductionModes
        {
            get { return base.DataAnnotationsProductionModes; }
            set { base.DataAnnotationsProductionModes = value; }
        }

		#endregion

        /// <summary>
        /// Base reconfiguration runs first, then the sub-producers are rebuilt and both caches are
        /// dropped, so the next OutputName or SmartClientVersion access reads the current Element
        /// again.
        /// </summary>
        protected override void Reconfigure()
        {
            base.Reconfigure();
            
            _mainWindowProducer = new MainWindowProducer(this);
            _mainViewProducer = new MainViewProducer(this);
			_projectProducer = new ProjectProducer(this);
            _projectProducer.ApplicationDefinitionFile = DefaultApplicationDefinition;

            _outputName = null;
			_smartClientVersion = null;            
        }

        public virtual string DefaultApplicationDefinition
		{
			get { return "App.xaml"; }
		}

		#region ClickOnce Deployment
        
		[Category("ClickOnce Deployment")]
        [DisplayName("Publish Application")]
        [DefaultValue(false)]
        [Description("Determines if application must be published using ClickOnce.")]
        [ModelLevel(ModelLevel.Solution)]
        public virtual bool PublishApplication
        {
            // Boolean attributes are written as lowercase "true"/"false" and read back with false
            // when the attribute is missing.
            get { return Element.GetAttribute("publishApplication", false); }
            set { Element.SetAttribute("publishApplication", value.ToString().ToLowerInvariant()); }
        }

        [Browsable(false)]
        public virtual string PublishUrl
        {
            get 
            {
                string url = Element.GetAttribute("publishUrl", "http://localhost/" + WebSiteVirtualRootName);
                // A trailing slash is added only to well-formed absolute URLs, so Produce can
                // append the ".application" file name directly; relative or malformed values are
                // returned unchanged.
                if (Uri.IsWellFormedUriString(url, UriKind.Absolute))
                {
                    if (!url.EndsWith("/"))
                    {
                        url = url + "/";
                    }
                }
                return url;                
            }
            set { Element.SetAttribute("publishUrl", value); }
        }
        
        [Category("ClickOnce Deployment")]
        [DisplayName("Publish Url")]
        [DefaultValue(null)]
        [Description("Defines the ClickOnce publication url. If empty, 'http://localhost' concatenated with the web site virtual root name will be used.")]
        [ModelLevel(ModelLevel.Solution)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual string EditorPublishUrl
        {
            // Unlike PublishUrl, the editor view returns null when the attribute is unset, so the
            // property grid shows an empty value rather than the computed default.
            get { return Element.GetAttribute<string>("publishUrl", null); }
            set 
            { 
                // Writes only when the value differs from what is stored, so re-assigning the same
                // value leaves the Element untouched.
                if (EditorPublishUrl != value)
                {
                    PublishUrl = value; 
                }
            }
        }
        
        public virtual bool OverwriteBuildProjectFile
        {
            get { return Element.GetAttribute("overwriteBuildProjectFile", false); }
            set { Element.SetAttribute("overwriteBuildProjectFile", value.ToString().ToLowerInvariant()); }
        }

        public virtual string BuildSubDirectory
		{
			// The default ends with a separator because PublishSubDirectory joins it to the output
			// name by plain string concatenation.
			get { return Element.GetAttribute("buildSubDirectory", @"Bin\"); }
			set { Element.SetAttribute("buildSubDirectory", value); }
		}

		public virtual string PublishSubDirectory
		{
			// E.g. BuildSubDirectory "Bin\" and OutputName "Acme.SmartClient.exe" give
			// FullTargetDirectory\Bin\Acme.SmartClient.publish, the folder DeployClickOnce copies
			// from.
			get { return Path.Combine(FullTargetDirectory, BuildSubDirectory + Path.GetFileNameWithoutExtension(OutputName) + ".publish"); }
		}

        [Category("ClickOnce Deployment")]
        [DisplayName("Temporary Version File")]
        [DefaultValue("SmartClientVersionFile.txt")]
        [Description("Defines the file that stores the click-once version and is autoincremented by successive generations.")]
        [ModelLevel(ModelLevel.Project)]
        public virtual string EditorTemporaryVersionFile
        {
            get { return Element.GetAttribute("temporaryVersionFile", "SmartClientVersionFile.txt"); }
            set { Element.SetAttribute("temporaryVersionFile", value); }
        }

        public virtual string TemporaryVersionFile
        {
            get
            {
                // When Nullify yields null for the stored attribute, the default file name is
                // used; the result is resolved with GetFullRelativeDirectoryPath.
                string temporaryVersionFile = ConvertUtilities.Nullify(Element.GetAttribute<string>("temporaryVersionFile", null), true) ?? "SmartClientVersionFile.txt";
                return GetFullRelativeDirectoryPath(temporaryVersionFile);
            }
        }

		public virtual string SmartClientVersion
		{
			// Lazy and cached: GetSmartClientVersion rewrites the version file, so caching keeps
			// one production run from incrementing the version more than once.
			get { return _smartClientVersion ?? (_smartClientVersion = GetSmartClientVersion()); }            
		}

        public virtual string DefaultDeployedVersion
        {
            get { return Element.GetAttribute("defaultDeployedVersion", "1.0.0.0"); }
            set { Element.SetAttribute("defaultDeployedVersion", value); }
        }

        [Category("ClickOnce Deployment")]
        [DisplayName("Manifest Key File")]
        [DefaultValue(null)]
        [Description("Defines the ClickOnce manifest key file. Mandatory if the application must be published.")]
        [ModelLevel(ModelLevel.Solution)]
        public virtual string ManifestKeyFile
        {
            get { return Element.GetAttribute<string>("manifestKeyFile", null); }
            set { Element.SetAttribute("manifestKeyFile", value); }
        }

        [Browsable(false)]
        public virtual string ServiceModelAssembly
        {
            get 
            {
                if (_projectProducer.ServiceProducer == null)
                {
                    throw new CodeFluentSmartClientProducerException(Resources.SR.GetString(Resources.SR.serviceProducerNotFound));
                }
                return Path.GetFileNameWithoutExtension(_projectProducer.ServiceProducer.OutputName); 
            }
        }

		protected override string PreferredPrefix
		{
			get { return "cfsc"; }
		}

		protected override string NamespaceUri
		{
			get { return "http://www.sytara.com/codefluent/producers.smartclient/2008/1"; }
		}

        [Category("ClickOnce Deployment")]
		[DisplayName("Deploy")]
        [DefaultValue(false)]
        [Description("Determines if a target ClickOnce application must be deployed to the web site.")]
        [ModelLevel(ModelLevel.Solution)]
        public virtual bool MustDeploy
		{
            get { return Element.GetAttribute("deploy", false); }
            set { Element.SetAttribute("deploy", value.ToString().ToLowerInvariant()); }
		}

        [Category("ClickOnce Deployment")]
        [DisplayName("Physical Root Path")]
		[DefaultValue(null)]
		[Description("Defines the target web site physical root path. If not specified, the project default namespace will be used.")]
        [ModelLevel(ModelLevel.Solution)]
        public virtual string EditorWebSitePhysicalRootPath
		{
			// The raw attribute is shown in the editor, including any "{0}" placeholder that
			// WebSitePhysicalRootPath fills in.
			get { return Element.GetAttribute<string>("webSitePhysicalRootPath", null); }
            set { Element.SetAttribute("webSitePhysicalRootPath", value); }
        }

		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		public virtual string WebSitePhysicalRootPath
		{
			get
			{
                string value = ConvertUtilities.Nullify(Element.GetAttribute<string>("webSitePhysicalRootPath", null), true);
                if (value != null)
                {
                    // The stored value may contain "{0}", replaced by the project default
                    // namespace, e.g. "C:\Sites\{0}" with namespace "Acme" gives "C:\Sites\Acme".
                    value = string.Format(CultureInfo.CurrentCulture, value, Project.DefaultNamespace);
                }
				return value;
			}
		}

        [Category("ClickOnce Deployment")]
        [DisplayName("Virtual Root Path")]
        [DefaultValue("IIS://localhost/W3SVC/1/ROOT")]
        [Description("Defines the target web site virtual root path, using Internet Information Services (IIS) moniker syntax.")]
        [ModelLevel(ModelLevel.Solution)]
        public virtual string EditorWebVirtualRootPath
		{
            get { return Element.GetAttribute("webVirtualRootPath", "IIS://localhost/W3SVC/1/ROOT"); }
            set { Element.SetAttribute("webVirtualRootPath", value); }
        }

		[EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public virtual string WebVirtualRootPath
		{
			// Falls back to the IIS moniker of the default site root when Nullify yields null for
			// the attribute.
			get { return ConvertUtilities.Nullify(Element.GetAttribute<string>("webVirtualRootPath", null), true) ?? "IIS://localhost/W3SVC/1/ROOT"; }
		}

        [Category("ClickOnce Deployment")]
        [DisplayName("Virtual Root Name")]
        [DefaultValue(null)]
        [Description("Defines target web virtual root name. If unspecified, '{0}Web' will be used, {0} being the project default namespace.")]
        [ModelLevel(ModelLevel.Solution)]
        public virtual string EditorWebSiteVirtualRootName
		{
            get { return Element.GetAttribute<string>("webSiteVirtualRootName", null); }
            set 
            { 
                Element.SetAttribute("webSiteVirtualRootName", value);
            }
        }

		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		public virtual string WebSiteVirtualRootName
		{
			get
			{
                // When Nullify yields null the pattern "{0}{1}" is used, so namespace "Acme" and
                // suffix ".SmartClient" give "Acme.SmartClient"; a custom name may also use both
                // placeholders.
                string virtualRootName = ConvertUtilities.Nullify(Element.GetAttribute<string>("webSiteVirtualRootName", null), true) ?? "{0}{1}";
                return string.Format(CultureInfo.CurrentCulture, virtualRootName, Project.DefaultNamespace, SmartClientNamespaceSuffix);
			}
		}

        [Category("ClickOnce Deployment")]
        [DisplayName("Process Mode")]
        [DefaultValue(InprocFlag.InProcess)]
        [Description("Defines target web process mode.")]
        [ModelLevel(ModelLevel.Solution)]
        public virtual InprocFlag WebSiteInprocFlag
        {
            // Parsed with the current culture and stored as the enum member name.
            get { return Element.GetAttribute<InprocFlag>("webSiteInprocFlag", InprocFlag.InProcess, CultureInfo.CurrentCulture); }
            set { Element.SetAttribute("webSiteInprocFlag", value.ToString()); }
        }

		public virtual bool UseServiceModelProxy
		{
			get { return Element.GetAttribute("useServiceModelProxy", true); }
			set { Element.SetAttribute("useServiceModelProxy", value.ToString().ToLowerInvariant()); }
		}

		public virtual string SmartClientNamespaceSuffix
        {
			get { return Element.GetAttribute("smartClientNamespaceSuffix", ".SmartClient"); }
			set { Element.SetAttribute("smartClientNamespaceSuffix", value); }
		}

        [Category("ClickOnce Deployment")]
        [DisplayName("Templates Source Directory")]
        [DefaultValue(null)]
        [Description("Defines the application source directory.")]
        [Editor(typeof(FolderNameEditor), typeof(UITypeEditor))]
        [FolderNameEditor(Options = FolderNameEditorOptions.NewFolderButton | FolderNameEditorOptions.ShowProjectPath | FolderNameEditorOptions.ShowProductPath)]
        [ModelLevel(ModelLevel.Solution)]
        public virtual string SourceDirectory
        {
            get { return Element.GetAttribute<string>("sourceDirectory", null); }
            set { Element.SetAttribute("sourceDirectory", value); }
        }

		[Browsable(false)]
		public virtual string StyleSheet
        {
			get { return Element.GetAttribute("styleSheet", @"Ressources/Style.xaml"); }
			set { Element.SetAttribute("styleSheet", value); }
		}

        [Category("ClickOnce Deployment")]
        [DisplayName("Target Web Site Type")]
        [DefaultValue(WebSiteType.IIS6)]
        [Description("Determines the type of target web site.")]
        [ModelLevel(ModelLevel.Solution)]
        public virtual WebSiteType TargetWebSiteType
		{
            get { return Element.GetAttribute<WebSiteType>("targetWebSiteType", WebSiteType.IIS6); }
            set { Element.SetAttribute("targetWebSiteType", value.ToString()); }
		}
        
        [Category("ClickOnce Deployment")]
        [DisplayName("Create Virtual Root")]
        [DefaultValue(false)]
        [Description("Defines if an IIS virtual root must be created.")]
        [ModelLevel(ModelLevel.Solution)]
        public virtual bool MustCreateVirtualRoot
        {
            get
            {                
                // The default is true only for IIS web site types; an explicit attribute still
                // overrides it either way.
                bool defaultValue = true;
                if (!CodeDomWebBaseProducer.IsIISWebSiteType(TargetWebSiteType))
                {
                    defaultValue = false;
                }
                return Element.GetAttribute("createVirtualRoot", defaultValue);
            }
            set { Element.SetAttribute("createVirtualRoot", value.ToString().ToLowerInvariant()); }
        }
        
        [Category("ClickOnce Deployment")]
        [DisplayName("Output Name")]
        [DefaultValue(null)]
        [Description("Defines the generated application name.")]
        [ModelLevel(ModelLevel.Solution)]
        public override string OutputName
        {
            get
            {
                // The name is computed only once a CodeDom producer named by ModelProducerName is
                // found; until then null is returned and the lookup is repeated on the next
                // access.
                if (_outputName == null)
                {
                    CodeDomProducer callerProducer = GetProducer(Project, ModelProducerName, typeof(CodeDomProducer), false) as CodeDomProducer;
                    if (callerProducer != null)
                    {
                        _outputName = Element.GetAttribute<string>("outputName", null);
                        if (_outputName == null)
                        {
                            // E.g. a caller output "Acme.dll" becomes "Acme.SmartClient.exe" with
                            // the default suffix, since ChangeExtension replaces only the last
                            // extension.
                            _outputName = Path.ChangeExtension(callerProducer.OutputName, SmartClientNamespaceSuffix + ".exe");
                        }

                        // The name may contain "{0}", which is replaced by the project default
                        // namespace before caching.
                        _outputName = string.Format(CultureInfo.CurrentCulture, _outputName, Project.DefaultNamespace);
                    }
                }
                return _outputName;
            }
            set 
            { 
                Element.SetAttribute("outputName", value);
                _outputName = ConvertUtilities.Nullify(value, true);
            }
		}

		protected override void TemplateLoad(Template template)
		{
			base.TemplateLoad(template);

			// Adds a reference to the assembly that defines Uri, so templates loaded by this
			// producer can use that type.
			template.AddReferenceDirective(typeof(Uri));
		}

        public virtual string GetSmartClientVersion()
        {
            // An explicit deploymentVersion attribute wins, and in that case the version file is
            // neither read nor written.
            string version = Element.GetAttribute<string>("deploymentVersion", null);
            if (version == null)
            {
                if (IOUtilities.FileExists(TemporaryVersionFile))
                {
                    version = File.ReadAllText(TemporaryVersionFile);
                    version = IncrementVersion(version, DefaultDeployedVersion);
                }
                else
                {
                    version = DefaultDeployedVersion;
                }                

                WriteLastVersionToFile(version);                
            }

            return version;
        }

        private void WriteLastVersionToFile(string version)
        {
            // The file is unprotected and deleted before writing, and the write is retried through
            // WrapSharingViolations if another process holds the file.
            PathUnprotect(TemporaryVersionFile, this);
            IOUtilities.PathDelete(TemporaryVersionFile, false);
            IOUtilities.WrapSharingViolations(delegate()
            {
                File.WriteAllText(TemporaryVersionFile, version);
            });
        }

        public static string IncrementVersion(string version, string defaultVersion)
        {
            if (version == null)
            {
                return defaultVersion;
            }

            // Fewer than four dot-separated parts (or null) return the default version; any part
            // that does not parse as an integer counts as 0.
            string[] versions = version.Split('.');
            if (versions.Length < 4)
            {
                return defaultVersion;
            }

            int major;
            int.TryParse(versions[0], out major);

            int minor;
            int.TryParse(versions[1], out minor);

            int build;
            int.TryParse(versions[2], out build);

            int revision;
            int.TryParse(versions[3], out revision);

            if (revision + 1 < short.MaxValue)
            {
                revision = revision + 1;
            }
            else if (build + 1 < short.MaxValue)
            {
                build = build + 1;
                revision = 0;
            }
            else if (minor + 1 < short.MaxValue)
            {
                minor = minor + 1;
                build = 0;
                revision = 0;
            }
            else
            {
                major = major + 1;
                minor = 0;
                build = 0;
                revision = 0;
            }
            return string.Format("{0}.{1}.{2}.{3}", major, minor, build, revision);
        }

        public override void Produce()
        {
            // Base production runs first, and MustSkipProduction is checked after it so the base
            // producer can decide to skip this run.
            base.Produce();
            if (MustSkipProduction)
            {
                return;
            }

            // The source directory is required because ProduceSmartClient copies its content into
            // the target directory.
            if (string.IsNullOrEmpty(SourceDirectory))
            {                
                throw new CodeFluentSmartClientProducerException(Resources.SR.GetString(Resources.SR.sourceDirectoryMissing));
            }

            AddCompilationReferences();

            ProduceSmartClient();

            // The manifest key check comes after the sources are produced, so the files are
            // already written when this exception is raised.
            if (PublishApplication && ManifestKeyFile == null)
            {
                throw new CodeFluentSmartClientProducerException(Resources.SR.GetString(Resources.SR.manifestFileMissing));
            }

            if (MustCompile)
            {
                CompileAssembly();
            }

            if (MustDeploy)
            {
                DeployClickOnce();

                RaiseProduction(this, ProductionEventArgs.CreateInformationEvent("The target ClickOnce application has been deployed here: " + PublishUrl + Path.GetFileNameWithoutExtension(OutputName) + ".application", true));
            }
        }

		protected virtual void DeployClickOnce()
		{
            // Records whether the physical root was configured; only a root that was not
            // configured gets the virtual root name appended below.
            bool isRootPathSpecified = false;
			string physicalRootPath = WebSitePhysicalRootPath;
            if (physicalRootPath != null)
            {
                isRootPathSpecified = true;
            }

            if (physicalRootPath == null && CodeDomWebBaseProducer.IsIISWebSiteType(TargetWebSiteType))
			{
				// Without a configured path on an IIS site type, the physical path is read from
				// the "Path" property of the virtual root at WebVirtualRootPath.
				DirectoryEntry directoryEntry = new DirectoryEntry(WebVirtualRootPath);
				try
				{
					physicalRootPath = (string)directoryEntry.Properties["Path"][0];
				}
				catch (COMException comEx)
				{
					// This error code is reported with the metabase access-denied message for a
					// read of WebVirtualRootPath; every other COM error becomes a generic metabase
					// error, keeping the original as inner exception.
					if (comEx.ErrorCode == -2147024891)
					{
						throw new CodeFluentSmartClientProducerException(Resources.SR.GetString(Resources.SR.metabaseAccessDenied, "Read", WebVirtualRootPath), comEx);
					}
					throw new CodeFluentSmartClientProducerException(Resources.SR.GetString(Resources.SR.genericMetabaseError), comEx);
				}
			}

			if (!Path.IsPathRooted(physicalRootPath))
			{
				// Relative paths resolve against the web application's physical path when running
				// inside an HTTP request, otherwise against the process current directory.
				if (HttpContext.Current != null)
				{
					physicalRootPath = Path.GetFullPath(Path.Combine(HttpContext.Current.Request.PhysicalApplicationPath, physicalRootPath));
				}
				else
				{
					physicalRootPath = Path.GetFullPath(physicalRootPath);
				}
			}

            if (!isRootPathSpecified)
            {
                // E.g. an IIS root "C:\inetpub\wwwroot" and virtual root name "Acme.SmartClient"
                // give "C:\inetpub\wwwroot\Acme.SmartClient".
                physicalRootPath = Path.Combine(physicalRootPath, WebSiteVirtualRootName);
            }

			if (MustCreateVirtualRoot)
			{
				// The virtual root is created over the final physical path before files are copied
				// there.
				CreateVRoot(Producer, this, Producer.Name, physicalRootPath, WebSiteInprocFlag, WebVirtualRootPath, WebSiteVirtualRootName);
			}

            // Copies the publish output produced by the "publish" target of CompileAssembly into
            // the web root.
            CopyAllFiles(this, physicalRootPath, Path.GetFullPath(PublishSubDirectory), MustSkipFileCopyOnError, false, ProductionCulture, Application, SkipExtensions);
		}

        public void WriteControlRenderer(TextWriter writer, IDictionary context, TypedObject obj, RendererType rendererType)
        {
            if (writer == null) { throw new ArgumentNullException("writer"); }
            if (obj == null) { throw new ArgumentNullException("obj"); }

            // The mapping selects the renderer template for the typed object and renderer type and
            // supplies the context passed to the template.
            RendererMapping mapping = new RendererMapping(this, context, obj, rendererType);
            Template template = mapping.GetRendererTemplate();

            RunTemplate(this, template, writer, ProductionCulture, ProductionFlags, mapping.Context);
        }

        public string CreateRendererUserControl(IDictionary context, TypedObject obj, RendererType rendererType, string objectName)        
        {
            if (obj == null) { throw new ArgumentNullException("obj"); }

            RendererUserControlMapping mapping = new RendererUserControlMapping(this, context, obj, rendererType, objectName);
            Template template = mapping.GetRendererTemplate();

            // The control name is the template file name without extension, with the mapping's
            // renderer name replaced by objectName; e.g. a template "EntityRenderer.xaml",
            // renderer name "Entity" and objectName "Customer" give "CustomerRenderer".
            string controlName = Path.GetFileNameWithoutExtension(template.FilePath).Replace(mapping.RendererName, objectName);
            // Each generated control is written to a "Controls" folder under the target directory
            // as "<controlName>.xaml", and its name is returned so the caller can reference it.
            string path = Path.Combine(Path.Combine(FullTargetDirectory, "Controls"), controlName + ".xaml");

            RunTemplate(this, template.FilePath, path, ProductionCulture, ProductionFlags, mapping.Context);

            return controlName;
        }

        public Relation GetTypedObjectRelation(TypedObject obj)
        {
            // Resolves a relation from a model Property directly, or from a ViewProperty through
            // its project property; null for any other base object or a view property without one.
            if (obj == null) { return null; }

            Property p = obj.BaseObject as Property;
            if (p == null)
            {
                ViewProperty vp = obj.BaseObject as ViewProperty;
                if (vp == null)
                {
                    return null;
                }
                p = vp.ProjectProperty;
                if (p == null)
                {
                    return null;
                }
            }
            return p.ProjectRelation;
        }
        
        private void ProduceSmartClient()
        {
            // The main window and main view are produced before the source directory copy, so
            // those copied files are added on top of the generated output.
            _mainWindowProducer.Produce(true);
			_mainViewProducer.Produce(true);

			// copy others files
			CopyAllFiles(FullTargetDirectory, SourceDirectory, false);

			// The project file is regenerated when overwriting is requested, when it does not
			// exist yet, or when either compilation or deployment is off.
			if (OverwriteBuildProjectFile || !File.Exists(Path.Combine(FullTargetDirectory, _projectProducer.GeneratedProjectFileName))
                || !MustCompile || !MustDeploy)
			{
				// Generated file names and references are added to the project producer before it
				// writes the project file.
				_projectProducer.AddFiles(GeneratedFileNames);
				_projectProducer.AddReferences();
				_projectProducer.Produce(true);
			}
        }

		protected override void CompileAssembly()
		{
			// do not use CodeDom compiler provider because using Forms or Web references (addWebReference / addForm attribute) requires msbuild complexe compilation with resources
			string projectFilePath = Path.Combine(FullTargetDirectory, _projectProducer.GeneratedProjectFileName);
			// Without a generated project file there is nothing to build, and the method returns
			// without error.
			if (!File.Exists(projectFilePath))
			{
				return;
			}

			BuildLogger buildLogger = new BuildLogger();
			List<string> targets = new List<string>();
			// "rebuild" always runs; "publish" is appended only when ClickOnce publishing is
			// requested, so it runs after the rebuild.
			targets.Add("rebuild");

			if (PublishApplication)
			{
				targets.Add("publish");
			}

			// The MSBuild engine is rooted at the current runtime directory, and its loggers are
			// replaced so only BuildLogger observes the build.
			Engine projectEngine = new Engine(RuntimeEnvironment.GetRuntimeDirectory());
			projectEngine.UnregisterAllLoggers();
			projectEngine.RegisterLogger(buildLogger);

			Microsoft.Build.BuildEngine.Project project = projectEngine.CreateNewProject();
            project.Load(projectFilePath);

			// A failed build raises an exception only when the logger captured an error, giving
			// its file, line, column and message; a failure without a captured error returns
			// without an exception.
			if (!projectEngine.BuildProject(project, targets.ToArray()))
			{
                BuildErrorEventArgs errorRaised = buildLogger.ErrorRaised;
                if (errorRaised != null)
                {
                    throw new CodeFluentSmartClientProducerException(string.Format(Resources.SR.GetString(Resources.SR.compilationException), errorRaised.File, errorRaised.LineNumber, errorRaised.ColumnNumber, errorRaised.Message));
                }
			}
		}

        protected override void Validate(IList<string> errors, string memberName)
        {
            base.Validate(errors, memberName);

            if (PublishApplication)
            {
                // An empty memberName means the whole producer is validated; otherwise only the
                // named property is checked, and the key file only when publishing is requested.
                if (string.IsNullOrEmpty(memberName) || memberName == "ManifestKeyFile")
                {
                    if (string.IsNullOrEmpty(ManifestKeyFile))
                    {
                        errors.Add(GalreTo.Producers.SmartClient.Resources.SR.GetString(GalreTo.Producers.SmartClient.Resources.SR.validationMandatoryPropertyValue, "Manifest Key File"));
                    }
                }
            }

            // Mirrors the check in Produce so a missing source directory is reported at validation
            // time, before production throws.
            if (string.IsNullOrEmpty(memberName) || memberName == "SourceDirectory")
            {
                if (string.IsNullOrEmpty(SourceDirectory))
                {
                    errors.Add(GalreTo.Producers.SmartClient.Resources.SR.GetString(GalreTo.Producers.SmartClient.Resources.SR.validationMandatoryPropertyValue, "Source Directory"));
                }
            }
        }

        #endregion
	}
}
