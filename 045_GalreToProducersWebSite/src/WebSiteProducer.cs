using System.CodeDom;
using System.CodeDom.Compiler;
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.IO;
using System.Web;
using System.Drawing.Design;
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using File = System.IO.File;
using Path = System.IO.Path;
using Directory = System.IO.Directory;
using GalreTo.Model;
using GalreTo.Runtime;
using GalreTo.Runtime.UI;
using GalreTo.Model.UI;
using GalreTo.Model.UI.ControlDefinitions;
using GalreTo.Model.Common.Design;
using GalreTo.Producers.CodeDom;
using GalreTo.Producers.CodeDom.UI;
using UIType = GalreTo.Runtime.UI.UIType;
using FormControl = GalreTo.Runtime.Web.UI.WebControls.FormControl;
using Environment = System.Environment;
using GalreTo.Model.Design;
using System.Text;
using GalreTo.Model.Common.Packaging;
using Culture = GalreTo.Model.UI.Culture;
using GalreTo.Producers.CodeDom.UI.Web;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Web.Utilities;
using GalreTo.Producers.Office;
using GalreTo.Producers.WebSite.Resources;

namespace GalreTo.Producers.WebSite
{
    /// <summary>
    /// Defines ASP.NET Web-based applications producer.
    /// </summary>
    [ProducerAttribute("http://www.sytara.com/codefluent/producers.website/2005/1", "cfweb")]
    [DisplayName("ASP.NET Web Site V1 (Legacy)")]
    [TargetPropertyAttribute("EditorWebSitePhysicalRootPath")]
    [Category("Web Producers")]
    public class WebSiteProducer : CodeDomWebBaseProducer
    {
        private int _counter;
        private string _directoryPath;
        private PrefixInformationCollection _prefixes = new PrefixInformationCollection();
        private ListProducer _listProducer;
        private WebControlsProducer _webControlsProducer;
        private Hashtable _rendererFileMappings;
        private Hashtable _rendererMappings;
        private Hashtable _controlFileMappings;
        private Hashtable _controlDefinitionMappings;
        private Hashtable _controlPropertyMappings;
        private XmlDocument _mappingsDump;
        private XmlElement _mappingsDumpTarget;

        /// <summary>
        /// Initializes a new instance of <see cref="WebSiteProducer"/>.
        /// </summary>
        public WebSiteProducer()
        {
        }

        /// <summary>
        /// Called when producer configuration has been loaded.
        /// </summary>
        protected override void Reconfigure()
        {
            base.Reconfigure();
            // The id counter and all lazily built caches are reset, so each configuration load
            // starts numbering at _cf0_ and rescans the mapping directories.
            this._counter = 0;
            this._listProducer = null;
            this._prefixes = new PrefixInformationCollection();
            this._webControlsProducer = null;
            this._rendererFileMappings = null;
            this._rendererMappings = null;
            this._controlFileMappings = null;
            this._controlDefinitionMappings = null;
            this._controlPropertyMappings = null;
        }

        /// <summary>
        /// Defines the prefix that will be used when generating elements using this producer. For instance "cf" for CodeFluent.
        /// </summary>
        protected override string PreferredPrefix
        {
            get { return "cfweb"; }
        }

        /// <summary>
        /// Gets the namespace URI associated with this producer. Can be useful when calling XML methods.
        /// </summary>
        protected override string NamespaceUri
        {
            get { return "http://www.sytara.com/codefluent/producers.website/2005/1"; }
        }

        /// <summary>
        /// Gets a boolean value indicating whether the rowVersion property must be shown.
        /// </summary>
        /// <value><c>true</c> if must be shown; otherwise, <c>false</c>.</value>
        [Browsable(false)]
        public virtual bool MustShowRowVersion
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "showRowVersion", false);
            }
        }

        /// <summary>
        /// Gets the target path directory of the common section.
        /// </summary>
        /// <value>The common directory.</value>
        [Browsable(false)]
        public virtual string CommonDirectory
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "commonDirectory", Path.Combine("[Cultures]", "common"));
            }
        }

        /// <summary>
        /// Retrieves assets (image) URL for "Not Found" image.
        /// </summary>
        /// <param name="culture">Not found image returned into acceptable type by the specified culture.</param>
        public virtual string GetNotFoundImageUrl(Culture culture)
        {
            if (culture == null)
                throw new ArgumentNullException("culture");

            // In the URL pattern, {0} is the default namespace, {1} the culture name, {2} the root
            // name and {3} the virtual root name. The default points to notfound.jpg under the
            // assets path.
            string result = XmlUtilities.GetAttribute(Element, "notFoundImageUrl", GetAssetsVirtualPath(culture) + "/notfound.jpg");
            if (result != null)
                result = string.Format(CultureInfo.CurrentCulture, result, Project.DefaultNamespace, culture.CultureInfo.Name, GetRootName(), WebSiteVirtualRootName);

            return result;
        }

        private string GetRootName()
        {
            // With a virtual root the IIS name is used; otherwise the last folder of the physical
            // path is used, for example "Site" for C:\web\Site.
            if (this.MustCreateVirtualRoot)
                return this.WebSiteVirtualRootName;

            return Path.GetFileName(this.WebSitePhysicalRootPath);
        }

        /// <summary>
        /// Retrieves web path to the specified culture.
        /// </summary>
        /// <param name="culture">Path returned should point on this culture.</param>
        public virtual string GetCulturePath(Culture culture)
        {
            return "<%=" + GetCulturePathExpr(culture) + "%>";
        }

        public virtual string GetCulturePathExpr(Culture culture)
        {
            // This emits a server-side expression that is evaluated at page run time, so the
            // culture folder resolves relative to the page. A null culture produces "~/" followed
            // by "/".
            return @"System.Web.VirtualPathUtility.MakeRelative(Page.AppRelativeVirtualPath, ""~/" + culture?.Name + @""") + ""/""";
        }

        /// <summary>
        /// Retrieves the assets virtual path for the specified culture.
        /// </summary>
        /// <param name="culture">Culture the assets path points on.</param>
        public virtual string GetAssetsVirtualPath(Culture culture)
        {
            if (culture == null)
                throw new ArgumentNullException("culture");

            // This uses the same placeholders as the not-found URL. With no configured physical
            // path and namespace Sample, the en-US result is "/SampleWeb/en-US/assets".
            string result = XmlUtilities.GetAttribute(Element, "assetsVirtualPath", "/" + GetRootName() + "/" + culture.CultureInfo.Name + "/" + "assets");
            if (result != null)
                result = string.Format(CultureInfo.CurrentCulture, result, Project.DefaultNamespace, culture.CultureInfo.Name, GetRootName(), WebSiteVirtualRootName);

            return result;
        }

        /// <summary>
        /// Gets the common directory path.
        /// </summary>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public string GetCommonDirectoryPath(Culture culture)
        {
            if (culture == null)
                throw new ArgumentNullException("culture");

            // The "[Cultures]" token in CommonDirectory is replaced by the culture name. For
            // example, the default "[Cultures]\common" with fr-FR becomes "fr-FR\common" under the
            // site root.
            return Path.Combine(WebSiteFullTargetDirectory, CommonDirectory.Replace("[Cultures]", culture.CultureInfo.Name));
        }

        /// <summary>
        /// Gets the control file mapping directory in source directories.
        /// </summary>
        /// <value>The mapping directory.</value>
        [Browsable(false)]
        public virtual string ControlMappingDirectory
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "controlMappingDirectory", "[Skip]ControlMapping");
            }
        }

        /// <summary>
        /// Gets the renderer file mapping directory in source directories.
        /// </summary>
        /// <value>The mapping directory.</value>
        [Browsable(false)]
        public virtual string RendererMappingDirectory
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "rendererMappingDirectory", "[Skip]RendererMapping");
            }
        }

        /// <summary>
        /// Gets the web site full target path.
        /// </summary>
        /// <value>The web site full target path.</value>
        [Browsable(false)]
        public virtual string WebSiteFullTargetDirectory
        {
            get
            {
                return this._directoryPath;
            }
        }

        /// <summary>
        /// Gets or sets target web physical root path (used for codebehind file placement).
        /// </summary>
        /// <value>The web site physical root path.</value>
        [Description("Defines target web physical root path. If not specified, the project default namespace will be used.")]
        [Editor(typeof(FolderNameEditor), typeof(UITypeEditor))]
        [DisplayName("Physical Root Path")]
        [DefaultValue(null)]
        [Category("Deployment")]
        [ModelLevelAttribute(ModelLevel.Application)]
        public virtual string EditorWebSitePhysicalRootPath
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "webSitePhysicalRootPath", (string)null);
            }
            set
            {
                if (value == this.EditorWebSitePhysicalRootPath)
                    return;

                // The path is converted to its portable relative form and then compared again, so
                // a value equal to the stored one after conversion does not rewrite the attribute.
                value = ((Package)Project.Package).GetPortableRelativeDirectoryPath(value);

                if (value == this.EditorWebSitePhysicalRootPath)
                    return;

                XmlUtilities.SetAttribute(Element, "webSitePhysicalRootPath", value);
            }
        }

        [Browsable(false)]
        public virtual string WebSitePhysicalRootPath
        {
            get
            {
                string value = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, "webSitePhysicalRootPath", (string)null), true);
                // {0} in the configured path is replaced with the project default namespace.
                if (value != null)
                    value = string.Format(CultureInfo.CurrentCulture, value, Project.DefaultNamespace);

                return value;
            }
        }

        /// <summary>
        /// Gets or sets target web virtual root path, using Internet Information Services (IIS) moniker syntax.
        /// </summary>
        /// <value>The web site virtual root path.</value>
        [Description("Defines target web virtual root path, using Internet Information Services (IIS) moniker syntax.")]
        [DefaultValue("IIS://localhost/W3SVC/1/ROOT")]
        [DisplayName("Virtual Root Path")]
        [ModelLevelAttribute(ModelLevel.Application)]
        [Category("IIS Deployment")]
        public virtual string EditorWebVirtualRootPath
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "webVirtualRootPath", "IIS://localhost/W3SVC/1/ROOT");
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "webVirtualRootPath", value);
            }
        }

        [Browsable(false)]
        public virtual string WebVirtualRootPath
        {
            get
            {
                string value = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, "webVirtualRootPath", (string)null), true);
                // An unset path falls back to the first site's root in IIS moniker syntax.
                if (value == null)
                    value = "IIS://localhost/W3SVC/1/ROOT";

                return value;
            }
        }

        /// <summary>
        /// Gets or sets target web virtual root name for Internet Information Services (IIS). If unspecified, '{0}Web' will be used, {0} being the project default namespace.
        /// </summary>
        /// <value>The web site virtual root name.</value>
        [Description("Defines target web virtual root name for Internet Information Services (IIS). If unspecified, '{0}Web' will be used, {0} being the project default namespace.")]
        [DisplayName("Virtual Root Name")]
        [ModelLevelAttribute(ModelLevel.Application)]
        [Category("IIS Deployment")]
        [DefaultValue(null)]
        public virtual string EditorWebSiteVirtualRootName
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "webSiteVirtualRootName", (string)null);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "webSiteVirtualRootName", value);
            }
        }

        [Browsable(false)]
        public virtual string WebSiteVirtualRootName
        {
            get
            {
                string value = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, "webSiteVirtualRootName", (string)null), true);
                // An unset name falls back to "{0}Web", so namespace Sample yields "SampleWeb".
                if (value == null)
                    value = "{0}Web";

                if (value != null)
                    value = string.Format(CultureInfo.CurrentCulture, value, Project.DefaultNamespace);

                return value;
            }
        }

        /// <summary>
        /// Gets a value indicating how binary content must be disposed by the HttpResponse ("attachment" or "inline").
        /// </summary>
        [Browsable(false)]
        public virtual string BinaryLargeObjectContentDisposition
        {
            get
            {
                return GalreTo.Runtime.BinaryServices.BinaryServicesConfiguration.NormalizeContentDisposition(XmlUtilities.GetAttribute(this.Element, "binaryLargeObjectContentDisposition", (string)null));
            }
        }

        /// <summary>
        /// Gets a boolean value indicating whether the default view should be used if the requested view is not found.
        /// </summary>
        /// <value><c>true</c> if using the default view if not found; otherwise, <c>false</c>.</value>
        [Browsable(false)]
        public virtual bool MustUseDefaultView
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "useDefaultView", true);
            }
        }

        /// <summary>
        /// Gets a boolean value indicating whether the pages should be traced.
        /// </summary>
        /// <value><c>true</c> if tracing the pages; otherwise, <c>false</c>.</value>
        [Browsable(false)]
        public virtual bool MustTracePages
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "tracePages", false);
            }
        }

        /// <summary>
        /// Gets or sets the process mode of the target web site in Internet Information Services (IIS).
        /// </summary>
        [ModelLevelAttribute(ModelLevel.Application)]
        [DisplayName("Process Mode")]
        [DefaultValue(InprocFlag.Pooled)]
        [Description("Defines target web process mode for Internet Information Services (IIS).")]
        [Category("IIS Deployment")]
        public virtual InprocFlag WebSiteInprocFlag
        {
            get
            {
                return XmlUtilities.GetAttribute<InprocFlag>(Element, "webSiteInprocFlag", InprocFlag.Pooled, CultureInfo.CurrentCulture);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "webSiteInprocFlag", value.ToString());
            }
        }

        /// <summary>
        /// Gets a boolean value indicating whether web controls should incorporate Office integration.
        /// </summary>
        /// <value><c>true</c> if integrating the Offices lists; otherwise, <c>false</c>.</value>
        [Browsable(false)]
        public virtual bool IntegrateOfficeLists
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "integrateOfficeLists", true);
            }
        }

        /// <summary>
        /// Gets the name of the producer that must produce Office Lists.
        /// </summary>
        /// <value>The name of the offices list producer.</value>
        [Browsable(false)]
        public virtual string OfficesListProducerName
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "officeListsProducerName", (string)null);
            }
        }

        /// <summary>
        /// Gets the office list producer specified.
        /// </summary>
        /// <value>The office list producer.</value>
        [Browsable(false)]
        public virtual ListProducer OfficeListProducer
        {
            get
            {
                // A null result is not cached, so the lookup runs again on each access while no
                // office producer is found.
                if (this._listProducer == null)
                    this._listProducer = (ListProducer)GetProducer(Project, OfficesListProducerName, typeof(ListProducer), false);

                return this._listProducer;
            }
        }

        [Browsable(false)]
        public string MappingsDumpFilePath
        {
            get
            {
                if (this.DumpPath == null)
                    return null;

                return Path.GetFullPath(Path.Combine(this.DumpPath, "mappings.xml"));
            }
        }

        /// <summary>
        /// Gets the web controls producer name associated with this web producer.
        /// </summary>
        /// <value>The name of the web controls producer.</value>
        [Browsable(false)]
        public virtual string WebControlsProducerName
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "webControlsProducerName", (string)null);
            }
        }

        /// <summary>
        /// Gets a boolean value indicating whether documentation should be generated.
        /// </summary>
        /// <value><c>true</c> if documentation has to be generated; otherwise, <c>false</c>.</value>
        [ModelLevel(ModelLevel.Project)]
        public override bool MustGenerateDocumentation
        {
            get
            {
                return base.MustGenerateDocumentation;
            }
            set
            {
                base.MustGenerateDocumentation = value;
            }
        }

        /// <summary>
        /// Gets the web controls producer specified.
        /// </summary>
        /// <value>The web controls producer.</value>
        [Browsable(false)]
        public virtual WebControlsProducer WebControlsProducer
        {
            get
            {
                if (this._webControlsProducer == null)
                {
                    this._webControlsProducer = (WebControlsProducer)GetProducer(Project, WebControlsProducerName, typeof(WebControlsProducer));
                    // An empty output name is rejected when the producer is first fetched, because
                    // CopyBinFiles copies that output into bin.
                    if (this._webControlsProducer.OutputName == null || this._webControlsProducer.OutputName.Length == 0)
                        throw new CodeFluentWebSiteProducerException(SR.GetString("webControlsOutputNameMissing"));
                }
                return this._webControlsProducer;
            }
        }

        /// <summary>
        /// Produce all required artifacts for the specified project.
        /// </summary>
        public override void Produce()
        {
            // Any stale dump is deleted first, so a run that fails before the save below leaves no
            // old mappings.xml behind. The document is created before base.Produce so that
            // rendering calls made during production can log into it.
            if (MappingsDumpFilePath != null)
            {
                if (File.Exists(MappingsDumpFilePath))
                    File.Delete(MappingsDumpFilePath);

                this._mappingsDump = new XmlDocument();
                this._mappingsDump.LoadXml("<mappings/>");
                XmlUtilities.SetAttribute(this._mappingsDump.FirstChild, "user", Environment.UserDomainName + "\\" + Environment.UserName);
                XmlUtilities.SetAttribute(this._mappingsDump.FirstChild, "clrVersion", Environment.Version.ToString());
                XmlUtilities.SetAttribute(this._mappingsDump.FirstChild, "startDate", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.ffffzzzzzz"));
            }

            base.Produce();

            RaiseProduction(this, ProductionEventArgs.CreateParameterValue("WebVirtualRootPath", this.WebVirtualRootPath));
            RaiseProduction(this, ProductionEventArgs.CreateParameterValue("WebSitePhysicalRootPath", this.WebSitePhysicalRootPath));
            RaiseProduction(this, ProductionEventArgs.CreateParameterValue("WebSiteFullTargetDirectory", this.WebSiteFullTargetDirectory));
            RaiseProduction(this, ProductionEventArgs.CreateParameterValue("WebSiteVirtualRootName", this.WebSiteVirtualRootName));

            DeployWebSite();

            // The dump is saved only after deployment succeeds. An exception earlier in Produce
            // means no file is written.
            if (MappingsDumpFilePath != null)
            {
                CreateFileDirectory(MappingsDumpFilePath, this);
                RaiseProduction(this, ProductionEventArgs.CreateFileWriteEvent(MappingsDumpFilePath, "DumpPath"));
                this._mappingsDump.Save(MappingsDumpFilePath);
            }
        }

        /// <summary>
        /// Called when culture must change.
        /// </summary>
        /// <param name="oldCulture">Old culture (can be null).</param>
        /// <param name="newCulture">New culture.</param>
        protected override void ChangeCulture(Culture oldCulture, Culture newCulture)
        {
            // Control mappings are cached per culture and are rebuilt after a culture change. The
            // renderer caches are kept across cultures.
            this._controlDefinitionMappings = null;
            this._controlFileMappings = null;
            this._controlPropertyMappings = null;

            base.ChangeCulture(oldCulture, newCulture);
        }
        #region Produce

        /// <summary>
        /// Deploys the current web site.
        /// </summary>
        protected virtual void DeployWebSite()
        {
            if (!MustDeploy)
                return;

            this.RaiseProduction(this, ProductionEventArgs.CreateInformationEvent("Starting deployment"));

            string physicalRootPath = WebSitePhysicalRootPath;
            bool hadPath = physicalRootPath != null;

            if (physicalRootPath == null)
            {
                // Only IIS site types may omit the physical path, since it is then read from the
                // "Path" property of the metabase entry.
                if (!IsIISWebSiteType(TargetWebSiteType))
                    throw new CodeFluentCodeDomProducerException(SR.GetString("validationMandatoryPropertyValue", "WebSitePhysicalRootPath"));

                DirectoryEntry entry = new DirectoryEntry(WebVirtualRootPath);
                try
                {
                    physicalRootPath = (string)entry.Properties["Path"][0];
                }
                catch (System.Runtime.InteropServices.COMException ce)
                {
                    // 0x80070005 is the Win32 access-denied HRESULT. It gets its own message
                    // naming the read operation and the metabase path; every other COM failure
                    // gets the generic metabase error. Both keep the original exception as the
                    // inner one.
                    if (ce.ErrorCode == unchecked((int)0x80070005))
                        throw new CodeFluentWebSiteProducerException(SR.GetString("metabaseAccessDenied", "Read", WebVirtualRootPath), ce);

                    throw new CodeFluentWebSiteProducerException(SR.GetString("genericMetabaseError"), ce);
                }

                if (!Path.IsPathRooted(physicalRootPath))
                {
                    // A relative metabase path is resolved against the model file's folder, then
                    // against the hosting web application, and otherwise against the process
                    // working directory.
                    if (this.IsTargetRelativeToModelDirectory && Project.Part.Package.FilePath != null)
                        physicalRootPath = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Project.Part.Package.FilePath), physicalRootPath));
                    else if (System.Web.HttpContext.Current != null)
                        physicalRootPath = Path.GetFullPath(Path.Combine(System.Web.HttpContext.Current.Request.PhysicalApplicationPath, physicalRootPath));
                    else
                        physicalRootPath = Path.GetFullPath(physicalRootPath);
                }

                // This branch runs only when no physical path was configured, so the IIS root
                // folder gets a subfolder named after the virtual root. For example, an IIS path
                // of C:\inetpub\wwwroot and a default namespace of Sample give
                // C:\inetpub\wwwroot\SampleWeb.
                if (!hadPath)
                    physicalRootPath = Path.Combine(physicalRootPath, WebSiteVirtualRootName);
            }
            else if (!Path.IsPathRooted(physicalRootPath))
            {
                // A configured relative path is resolved the same way, except there is no
                // web-application fallback.
                if (this.IsTargetRelativeToModelDirectory && Project.Part.Package.FilePath != null)
                    physicalRootPath = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Project.Part.Package.FilePath), physicalRootPath));
                else
                    physicalRootPath = Path.GetFullPath(physicalRootPath);
            }

            CreateDirectory(physicalRootPath, this);

            RaiseProduction(this, ProductionEventArgs.CreateParameterValue("CreateVirtualRoot", this.MustCreateVirtualRoot));

            if (this.MustCreateVirtualRoot)
                CreateVRoot(Producer, this, Producer.Name, physicalRootPath, WebSiteInprocFlag, WebVirtualRootPath, WebSiteVirtualRootName);

            // This is set only after the root folder exists and before "bin" is appended below, so
            // WebSiteFullTargetDirectory always names the site root, never its bin folder. It
            // stays null when MustDeploy is false.
            this._directoryPath = physicalRootPath;

            // Every source directory is copied over the same root, so a file in a later directory
            // can overwrite one from an earlier directory.
            foreach (string sourceDirectory in FullSourceDirectories)
                CopyAllFiles(this, physicalRootPath, sourceDirectory, this.MustSkipFileCopyOnError, MustCheckSourceDirectory, ProductionCulture, Application, SkipExtensions);

            // bin directory
            if (MustCopyBinaries)
            {
                // The local variable is reused for the bin folder. Anything added after this point
                // that needs the site root must use _directoryPath.
                physicalRootPath = Path.Combine(physicalRootPath, "bin");
                CreateDirectory(physicalRootPath, this);
                CopyBinFiles(physicalRootPath);
            }
        }

        private void CopyBinFiles(string path)
        {
            // bin
            CopyDll(RuntimeAssemblyPath, path);
            CopyDll(WebControlsProducer.WebRuntimeAssemblyFilePath, path);
            // Model files are copied only when a model assembly path is set. The office runtime is
            // copied only when an office list producer was found.
            if (ModelAssemblyFilePath != null)
                DoCopyModelFiles(path);
            if (WebControlsProducer.OutputName != null)
                CopyDll(WebControlsProducer.OutputName, path);
            if (OfficeListProducer != null)
                CopyDll(OfficeListProducer.OfficeRuntimeAssemblyFilePath, path);
        }

        internal PrefixInformation GetPrefixInformation(string targetPath)
        {
            // This creates one PrefixInformation per target path on demand and reuses it
            // afterwards.
            PrefixInformation prefixInformation = this._prefixes[targetPath];
            if (prefixInformation == null)
            {
                prefixInformation = new PrefixInformation(targetPath);
                this._prefixes.Add(prefixInformation);
            }
            return prefixInformation;
        }

        /// <summary>
        /// Gets the window control definition mapped to the specified entity attribute.
        /// </summary>
        /// <param name="entity">Entity to evaluate.</param>
        /// <param name="attribute">Entity attribute looked up.</param>
        /// <param name="value">Value expected for the entity attribute looked up.</param>
        /// <returns>The window control definition or nothing if not window.</returns>
        public Window GetWindow(Entity entity, string attribute, string value)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            if (attribute == null)
                throw new ArgumentNullException("attribute");

            if (value == null)
                throw new ArgumentNullException("value");

            foreach (ControlDefinition controlDefinition in this.Application.ControlDefinitions)
            {
                Window window = controlDefinition as Window;
                if (window == null)
                    continue;

                Entity ceBaseType = window.Node as Entity;
                if (ceBaseType == null || ceBaseType.ClrFullTypeName != entity.ClrFullTypeName)
                    continue;

                // The attribute is looked up in the CodeFluent namespace first and then without a
                // namespace. The comparison is case-insensitive, so "Edit" matches "edit". The
                // first matching window wins.
                string value1 = XmlUtilities.GetAttribute(window.Element, attribute, "http://www.sytara.com/codefluent/2005/1", (string)null);
                if (value1 == null)
                    value1 = XmlUtilities.GetAttribute(window.Element, attribute, (string)null);

                if (value1 != null && string.Compare(value1, value, true, CultureInfo.CurrentCulture) == 0)
                    return window;
            }

            return null;
        }

        /// <summary>
        /// Writes the references defined in the web.config as a prefix value.
        /// </summary>
        public void WriteReferences(TextWriter writer, Culture culture, string targetPath, ControlDefinition controlDefinition)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            if (culture == null)
                throw new ArgumentNullException("culture");

            if (targetPath == null)
                throw new ArgumentNullException("targetPath");

            // The prefix information for this target is dropped so that the registrations written
            // below start fresh for each file. A later GetPrefixInformation call then creates a
            // new entry.
            this._prefixes.Remove(targetPath);

            if (controlDefinition != null)
            {
                foreach (ControlDefinition definition in controlDefinition.AllDefinitions)
                {
                    ControlDefinitionMapping controlDefinitionMapping = ControlDefinitionMapping.Get(this, definition);
                    controlDefinitionMapping.Register(writer, culture, targetPath);
                }
            }

            foreach (ControlDefinition definition in this.WebControlsProducer.WebControlProducers.ControlDefinitions)
            {
                ControlDefinitionMapping controlDefinitionMapping = ControlDefinitionMapping.Get(this, definition);
                controlDefinitionMapping.Register(writer, culture, targetPath);
            }
        }

        internal Hashtable ControlPropertyMappings
        {
            get
            {
                if (this._controlPropertyMappings == null)
                {
                    // Keys are case-insensitive, so "StyleClass" in markup still uses the
                    // styleClass mapping. The first mapping renames styleClass to class on output.
                    this._controlPropertyMappings = new Hashtable(StringComparer.CurrentCultureIgnoreCase);
                    ControlPropertyMapping controlPropertyMapping = new ControlPropertyMapping("styleClass", "class");
                    this._controlPropertyMappings.Add(controlPropertyMapping.Key, controlPropertyMapping);
                    controlPropertyMapping = new ControlPropertyMapping("runat");
                    this._controlPropertyMappings.Add(controlPropertyMapping.Key, controlPropertyMapping);
                    controlPropertyMapping = new ControlPropertyMapping("targetWindowName");
                    this._controlPropertyMappings.Add(controlPropertyMapping.Key, controlPropertyMapping);
                    controlPropertyMapping = new ControlPropertyMapping("projectTypeName");
                    this._controlPropertyMappings.Add(controlPropertyMapping.Key, controlPropertyMapping);
                    controlPropertyMapping = new ControlPropertyMapping("modelId");
                    this._controlPropertyMappings.Add(controlPropertyMapping.Key, controlPropertyMapping);
                }

                return this._controlPropertyMappings;
            }
        }

        internal Hashtable ControlDefinitionMappings
        {
            get
            {
                if (this._controlDefinitionMappings == null)
                {
                    this._controlDefinitionMappings = new Hashtable(StringComparer.CurrentCultureIgnoreCase);
                }

                return this._controlDefinitionMappings;
            }
        }

        internal Hashtable RendererMappings
        {
            get
            {
                if (this._rendererMappings == null)
                    this._rendererMappings = new Hashtable(StringComparer.CurrentCultureIgnoreCase);

                return this._rendererMappings;
            }
        }

        internal Hashtable RendererFileMappings
        {
            get
            {
                if (this._rendererFileMappings == null)
                {
                    this._rendererFileMappings = new Hashtable(StringComparer.CurrentCultureIgnoreCase);

                    foreach (string directory in this.FullSourceDirectories)
                    {
                        DirectoryInfo rti = new DirectoryInfo(Path.Combine(directory, this.RendererMappingDirectory));
                        if (rti.Exists)
                        {
                            foreach (FileInfo fileMapping in rti.GetFiles())
                            {
                                RendererFileMapping rendererFileMapping = new RendererFileMapping(this, fileMapping.FullName);
                                if (FileAction.IsTemplateRunFile(fileMapping.Name, this.FileActionTokenPrefix))
                                {
                                    // A template-run file replaces any earlier entry with the same
                                    // key. Every other file keeps the first entry found, so among
                                    // plain files the earlier source directory wins.
                                    this._rendererFileMappings[rendererFileMapping.Key] = rendererFileMapping; // override (for instance, several types in the same file)
                                }
                                else if (!this._rendererFileMappings.ContainsKey(rendererFileMapping.Key))
                                {
                                    this._rendererFileMappings.Add(rendererFileMapping.Key, rendererFileMapping);
                                }
                            }
                        }
                    }
                }

                return this._rendererFileMappings;
            }
        }

        internal Hashtable ControlFileMappings
        {
            get
            {
                if (this._controlFileMappings == null)
                {
                    this._controlFileMappings = new Hashtable(StringComparer.CurrentCultureIgnoreCase);

                    foreach (string directory in this.FullSourceDirectories)
                    {
                        DirectoryInfo cti = new DirectoryInfo(Path.Combine(directory, this.ControlMappingDirectory));
                        if (cti.Exists)
                        {
                            foreach (FileInfo fileMapping in cti.GetFiles())
                            {
                                ControlFileMapping controlFileMapping = new ControlFileMapping(this, fileMapping.FullName);

                                if (FileAction.IsTemplateRunFile(fileMapping.Name, this.FileActionTokenPrefix))
                                {
                                    // This follows the same precedence as the renderer mappings:
                                    // template-run files override, and plain files are first-wins
                                    // across the source directories in order.
                                    this._controlFileMappings[controlFileMapping.Key] = controlFileMapping; // override (for instance, several types in the same file)
                                }
                                else if (!this._controlFileMappings.ContainsKey(controlFileMapping.Key))
                                {
                                    this._controlFileMappings.Add(controlFileMapping.Key, controlFileMapping);
                                }
                            }
                        }
                    }
                }

                return this._controlFileMappings;
            }
        }

        /// <summary>
        /// Gets a URL to a window control definition.
        /// </summary>
        /// <param name="window">Web control definition to get URL from.</param>
        /// <returns>URL to a window control definition.</returns>
        public string GetHRef(Window window)
        {
            if (window == null)
                throw new ArgumentNullException("window");

            UrlHelper helper = new UrlHelper(window.Title + ".aspx");
            return helper.ToString();
        }

        /// <summary>
        /// Gets a URL to a control.
        /// </summary>
        /// <param name="control">Control to get URL from.</param>
        /// <returns>URL to a control.</returns>
        public string GetHRef(GalreTo.Model.UI.Control control)
        {
            if (control == null)
                throw new ArgumentNullException("control");

            // A control without targetWindowName links to "#". Every other attribute becomes a
            // query value on the URL, for example Detail.aspx plus its other attributes.
            string targetWindowName = control.ControlAttributes["targetWindowName"];
            if (targetWindowName == null)
                return "#";

            targetWindowName += ".aspx";
            UrlHelper helper = new UrlHelper(targetWindowName);

            foreach (string s in control.ControlAttributes)
            {
                if (s == "targetWindowName")
                    continue;

                helper.Datas.Add(s, control.ControlAttributes[s]);
            }

            return helper.ToString();
        }

        /// <summary>
        /// Gets a row version property name to an entity using inheritance if necessary.
        /// </summary>
        /// <param name="entity">Entity to retrieve. For instance a view entity (SELECT-based entity).</param>
        /// <returns>A row version property name if found; otherwise <c>null</c>.</returns>
        public string GetRowVersionPropertyName(Entity entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            // If the entity's own type has no row version property, the root entity's type is
            // searched. If neither has one, the result is null.
            CodeTypeDeclaration type = (CodeTypeDeclaration)ModelProducer.AllTypes[entity];
            PropertyDefinition property = UserData.GetRowVersionProperty(type);
            if (property == null)
            {
                type = (CodeTypeDeclaration)ModelProducer.AllTypes[entity.RootEntity];
                property = UserData.GetRowVersionProperty(type);
                if (property == null)
                    return null;
            }

            return property.PropertyGet.Name;
        }

        /// <summary>
        /// Writes a child control.
        /// </summary>
        /// <param name="writer">Writer to use when writing.</param>
        /// <param name="context">Processing context, used to get the current Culture.</param>
        /// <param name="control">Control to write.</param>
        /// <param name="targetPath">Target directory for which we are in the process of writing an artifact. Example: web page in a directory.</param>
        public void WriteChildControls(TextWriter writer, IDictionary context, GalreTo.Model.UI.Control control, string targetPath)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            if (control == null)
                throw new ArgumentNullException("control");

            if (targetPath == null)
                throw new ArgumentNullException("targetPath");

            IndentedTextWriter indentedTextWriter = writer as IndentedTextWriter;

            foreach (GalreTo.Model.UI.Control childControl in control.Controls)
            {
                // When the writer supports indentation, each child is written one level deeper and
                // the indent is restored after it.
                if (indentedTextWriter != null)
                    indentedTextWriter.Indent++;

                WriteControl(writer, context, childControl, targetPath);

                if (indentedTextWriter != null)
                    indentedTextWriter.Indent--;
            }

            foreach (Message message in control.Messages)
            {
                // Only non-global messages in the context's culture are written, after all child
                // controls.
                if (message.IsGlobal || message.Culture.Name != GetCultureFromContext(context).Name)
                    continue;

                writer.Write(message.Value);
            }
        }

        /// <summary>
        /// Writes the specified field (to its control definition type).
        /// </summary>
        /// <param name="writer">Writer to use when writing.</param>
        /// <param name="context">Processing context, used to get the current Culture.</param>
        /// <param name="controlDefinition">Parent control definition using this field as property.</param>
        /// <param name="field">Field to write.</param>
        /// <param name="targetPath">Target directory for which we are in the process of writing an artifact. Example: web page in a directory.</param>
        /// <param name="rendererType">Defines the type of renderer</param>
        public void WriteField(TextWriter writer, IDictionary context, ControlDefinition controlDefinition, GalreTo.Model.UI.Field field, string targetPath, RendererType rendererType)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            if (field == null)
                throw new ArgumentNullException("field");

            if (targetPath == null)
                throw new ArgumentNullException("targetPath");

            XmlElement resolveStack = null;
            if (this._mappingsDump != null)
                resolveStack = this._mappingsDump.CreateElement("resolveStack");

            RendererMapping mapping = RendererMapping.Get(this, field, rendererType, resolveStack);
            // A template runs only when the file mapping has one; otherwise the default renderer
            // is written. The mapping is logged in either case.
            if (mapping.RendererFileMapping != null && mapping.RendererFileMapping.Template != null)
                mapping.RunRendererTemplate(writer, field, context, targetPath);
            else
                mapping.WriteDefaultRenderer(writer, field, context, controlDefinition, targetPath, rendererType, resolveStack);

            AppendMapping(mapping, targetPath, field, rendererType, resolveStack);
        }

        /// <summary>
        /// Writes the specified object renderer.
        /// </summary>
        /// <param name="writer">Writer to use when writing.</param>
        /// <param name="context">Processing context, used to get the current Culture.</param>
        /// <param name="controlDefinition">The control definition.</param>
        /// <param name="obj">Typed object to write renderer for. For instance a control property.</param>
        /// <param name="targetPath">Target directory for which we are in the process of writing an artifact. Example: web page in a directory.</param>
        /// <param name="rendererType">Renderer type to write the type for.</param>
        public void WriteControlRenderer(TextWriter writer, IDictionary context, ControlDefinition controlDefinition, TypedObject obj, string targetPath, RendererType rendererType)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            if (obj == null)
                throw new ArgumentNullException("obj");

            if (targetPath == null)
                throw new ArgumentNullException("targetPath");

            // The context is copied so the renderer lookup sees the extra keys without changing
            // the caller's dictionary. Templates below still receive the original context.
            Hashtable newContext = new Hashtable(context);
            newContext["TypedObject"] = obj;
            newContext["TargetPath"] = targetPath;
            newContext["RendererType"] = rendererType;
            newContext["Producer"] = this;
            newContext["ControlDefinition"] = controlDefinition;

            Renderer renderer = obj.GetRenderer(rendererType, newContext);

            XmlElement resolveStack = null;
            if (this._mappingsDump != null)
                resolveStack = this._mappingsDump.CreateElement("resolveStack");

            RendererMapping mapping = RendererMapping.Get(this, renderer, obj, rendererType, resolveStack);
            if (mapping.RendererFileMapping != null && mapping.RendererFileMapping.Template != null)
                mapping.RunRendererTemplate(writer, renderer, obj, context, targetPath);
            else
                mapping.WriteDefaultRenderer(writer, renderer, obj, context, targetPath, rendererType, resolveStack);

            AppendMapping(mapping, targetPath, obj, renderer, rendererType, resolveStack);
        }

        /// <summary>
        /// Writes the specified object renderer.
        /// </summary>
        /// <param name="writer">Writer to use when writing.</param>
        /// <param name="context">Processing context, used to get the current Culture.</param>
        /// <param name="controlDefinition">The control definition.</param>
        /// <param name="obj">Typed object to write renderer for. For instance a control property.</param>
        /// <param name="targetPath">Target directory for which we are in the process of writing an artifact. Example: web page in a directory.</param>
        /// <param name="rendererName">Renderer name to write the type for.</param>
        /// <param name="rendererType">Renderer type to write the type for.</param>
        public void WriteControlRenderer(TextWriter writer, IDictionary context, ControlDefinition controlDefinition, TypedObject obj, string targetPath, string rendererName, RendererType rendererType)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            if (obj == null)
                throw new ArgumentNullException("obj");

            if (targetPath == null)
                throw new ArgumentNullException("targetPath");

            if (rendererName == null)
                throw new ArgumentNullException("rendererName");

            Hashtable newContext = new Hashtable(context);
            newContext["TypedObject"] = obj;
            newContext["TargetPath"] = targetPath;
            newContext["RendererType"] = rendererType;
            newContext["RendererName"] = rendererName;
            newContext["Producer"] = this;
            newContext["ControlDefinition"] = controlDefinition;

            Renderer renderer = obj.GetRenderer(rendererType, newContext);

            XmlElement resolveStack = null;
            if (this._mappingsDump != null)
                resolveStack = this._mappingsDump.CreateElement("resolveStack");

            // Unlike the other overload, the mapping here is resolved by renderer name and type
            // rather than from the resolved renderer.
            RendererMapping mapping = RendererMapping.Get(this, rendererType, rendererName, resolveStack);
            if (mapping.RendererFileMapping != null && mapping.RendererFileMapping.Template != null)
                mapping.RunRendererTemplate(writer, renderer, obj, context, targetPath);
            else
                mapping.WriteDefaultRenderer(writer, renderer, obj, context, targetPath, rendererType, resolveStack);

            AppendMapping(mapping, targetPath, obj, renderer, rendererType, resolveStack);
        }

        private void AppendRendererFileMapping(RendererFileMapping rendererFileMapping, XmlElement parent, string name)
        {
            XmlElement dump1 = this._mappingsDump.CreateElement(name);
            parent.AppendChild(dump1);
            XmlUtilities.SetAttribute(dump1, "filePath", rendererFileMapping.FilePath);
            XmlUtilities.SetAttribute(dump1, "Name", rendererFileMapping.Name);
            XmlUtilities.SetAttribute(dump1, "rendererType", rendererFileMapping.RendererType.ToString());
            XmlUtilities.SetAttribute(dump1, "redirect", rendererFileMapping.Redirect);
            XmlUtilities.SetAttribute(dump1, "key", rendererFileMapping.Key);
            if (rendererFileMapping.Template == null)
                return;

            XmlElement template = this._mappingsDump.CreateElement("template");
            dump1.AppendChild(template);
            XmlUtilities.SetAttribute(template, "tempFilePath", rendererFileMapping.Template.TempFilePath);
            XmlUtilities.SetAttribute(template, "options", rendererFileMapping.Template.Options.ToString());
            XmlUtilities.SetAttribute(template, "language", rendererFileMapping.Template.Language.ToString());
            XmlUtilities.SetAttribute(template, "hasOutput", rendererFileMapping.Template.HasOutput.ToString());
            XmlUtilities.SetAttribute(template, "filePath", rendererFileMapping.Template.FilePath);
            XmlUtilities.SetAttribute(template, "currentEncoding", rendererFileMapping.Template.CurrentEncoding.EncodingName);
        }

        private void AppendMapping(RendererMapping mapping, string targetPath, TypedObject obj, Renderer renderer, RendererType rendererType, XmlElement resolveStack)
        {
            if (this._mappingsDump == null)
                return;

            // A "target" element is reused only while consecutive calls share the same targetPath.
            // If calls alternate between paths, a new "target" element is created each time, so
            // one path can show up several times in the dump.
            if (this._mappingsDumpTarget == null || XmlUtilities.GetAttribute(this._mappingsDumpTarget, "path", (string)null) != targetPath)
            {
                this._mappingsDumpTarget = this._mappingsDump.CreateElement("target");
                this._mappingsDump.FirstChild.AppendChild(this._mappingsDumpTarget);
                XmlUtilities.SetAttribute(this._mappingsDumpTarget, "path", targetPath);
            }

            XmlElement resolve = this._mappingsDump.CreateElement("resolve");
            this._mappingsDumpTarget.AppendChild(resolve);
            XmlUtilities.SetAttribute(resolve, "typedObject", obj.DisplayName);
            XmlUtilities.SetAttribute(resolve, "rendererType", rendererType.ToString());
            XmlUtilities.SetAttribute(resolve, "getExpression", GetExpression(obj, renderer));
            XmlUtilities.SetAttribute(resolve, "getFormat", GetFormat(obj, renderer));

            XmlElement typedObject = this._mappingsDump.CreateElement("typedObject");
            resolve.AppendChild(typedObject);
            XmlUtilities.SetAttribute(typedObject, "uiType", obj.UIType.ToString());
            XmlUtilities.SetAttribute(typedObject, "isReadOnly", obj.IsReadOnly.ToString());
            XmlUtilities.SetAttribute(typedObject, "isKey", obj.IsKey.ToString());
            XmlUtilities.SetAttribute(typedObject, "isNullable", obj.IsNullable.ToString());
            XmlUtilities.SetAttribute(typedObject, "isSortable", obj.IsSortable.ToString());
            XmlUtilities.SetAttribute(typedObject, "nameDescription", obj.NameDescription);
            XmlUtilities.SetAttribute(typedObject, "typeDescription", obj.TypeDescription);
            XmlUtilities.SetAttribute(typedObject, "clrFullTypeName", obj.ClrFullTypeName);
            XmlUtilities.SetAttribute(typedObject, "format", obj.Format);
            XmlUtilities.SetAttribute(typedObject, "defaultValue", obj.DefaultValue);
            if (obj.BaseObject != null)
                XmlUtilities.SetAttribute(typedObject, "baseObject", obj.BaseObject.ToString());

            XmlElement foundMapping = this._mappingsDump.CreateElement("foundMapping");
            resolve.AppendChild(foundMapping);
            XmlUtilities.SetAttribute(foundMapping, "name", mapping.Name);

            if (mapping.RendererFileMapping != null)
                AppendRendererFileMapping(mapping.RendererFileMapping, resolve, "rendererFileMapping");

            if (mapping.Redirect != null)
                AppendRendererFileMapping(mapping.Redirect, resolve, "redirect");

            XmlElement foundRenderer = this._mappingsDump.CreateElement("foundRenderer");
            resolve.AppendChild(foundRenderer);
            XmlUtilities.SetAttribute(foundRenderer, "productionCondition", renderer.ProductionCondition);
            XmlUtilities.SetAttribute(foundRenderer, "name", renderer.Name);
            XmlUtilities.SetAttribute(foundRenderer, "originalRendererType", renderer.RendererType.ToString());

            if (resolveStack != null)
                resolve.AppendChild(resolveStack);
        }

        private void AppendMapping(RendererMapping mapping, string targetPath, GalreTo.Model.UI.Field field, RendererType rendererType, XmlElement resolveStack)
        {
            if (this._mappingsDump == null)
                return;

            // This uses the same grouping rule as the other AppendMapping: a new "target" element
            // is created whenever targetPath differs from the previous call.
            if (this._mappingsDumpTarget == null || XmlUtilities.GetAttribute(this._mappingsDumpTarget, "path", (string)null) != targetPath)
            {
                this._mappingsDumpTarget = this._mappingsDump.CreateElement("target");
                this._mappingsDump.FirstChild.AppendChild(this._mappingsDumpTarget);
                XmlUtilities.SetAttribute(this._mappingsDumpTarget, "path", targetPath);
            }

            XmlElement resolve = this._mappingsDump.CreateElement("resolve");
            this._mappingsDumpTarget.AppendChild(resolve);
            XmlUtilities.SetAttribute(resolve, "fieldModelUniqueId", field.ModelUniqueId);
            XmlUtilities.SetAttribute(resolve, "fieldRendererName", field.RendererName);
            XmlUtilities.SetAttribute(resolve, "fieldIsAutoGenerated", field.IsAutoGenerated.ToString());
            XmlUtilities.SetAttribute(resolve, "rendererType", rendererType.ToString());

            XmlElement foundMapping = this._mappingsDump.CreateElement("foundMapping");
            resolve.AppendChild(foundMapping);
            XmlUtilities.SetAttribute(foundMapping, "name", mapping.Name);

            if (mapping.RendererFileMapping != null)
                AppendRendererFileMapping(mapping.RendererFileMapping, resolve, "rendererFileMapping");

            if (mapping.Redirect != null)
                AppendRendererFileMapping(mapping.Redirect, resolve, "redirect");

            if (resolveStack != null)
                resolve.AppendChild(resolveStack);
        }

        /// <summary>
        /// Writes the control attributes.
        /// </summary>
        /// <param name="writer">Writer to use when writing.</param>
        /// <param name="context">Processing context, used to get the current Culture.</param>
        /// <param name="control">Control referencing the attributes.</param>
        /// <param name="targetPath">Target directory for which we are in the process of writing an artifact. Example: web page in a directory.</param>
        public void WriteControlAttributes(TextWriter writer, IDictionary context, GalreTo.Model.UI.Control control, string targetPath)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            if (control == null)
                throw new ArgumentNullException("control");

            if (targetPath == null)
                throw new ArgumentNullException("targetPath");

            ControlDefinitionMapping mapping = ControlDefinitionMapping.Get(this, control.Definition);

            // runat="server" is written only when the mapping asks for it; attributes follow in
            // key order.
            if (mapping.IsRunAtServer(context, targetPath))
                writer.Write(" runat=\"server\"");

            foreach (string name in control.ControlAttributes.AllKeys)
            {
                // Attributes with a registered mapping are written by that mapping; all others are
                // copied as name="value".
                ControlPropertyMapping controlPropertyMapping = (ControlPropertyMapping)ControlPropertyMappings[name];
                if (controlPropertyMapping != null)
                {
                    controlPropertyMapping.Write(writer, control);
                }
                else
                {
                    writer.Write(" ");
                    writer.Write(name);
                    writer.Write("=\"");
                    writer.Write(control.ControlAttributes[name]);
                    writer.Write("\"");
                }
            }
        }

        /// <summary>
        /// Writes the control definition, using the custom rendering if available.
        /// </summary>
        /// <returns><c>true</c> if must skip the default rendering</returns>
        public bool WriteControlDefinition(ControlDefinition controlDefinition, IDictionary context, string targetPath)
        {
            ControlDefinitionMapping controlDefinitionMapping = ControlDefinitionMapping.Get(this, controlDefinition);
            // A control file template replaces default rendering here only when it is marked as a
            // definition. Non-definition templates are handled in WriteControl instead.
            if (controlDefinitionMapping.ControlFileMapping != null && controlDefinitionMapping.ControlFileMapping.Template != null && controlDefinitionMapping.ControlFileMapping.IsDefinition)
            {
                controlDefinitionMapping.RunControlDefinitionTemplate(controlDefinition, context, targetPath);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether a definition mapping is available for the specified control definition.
        /// </summary>
        /// <returns></returns>
        public bool HasDefinitionMapping(ControlDefinition controlDefinition)
        {
            ControlDefinitionMapping controlDefinitionMapping = ControlDefinitionMapping.Get(this, controlDefinition);
            // A definition with no control file mapping counts as having a definition mapping.
            if (controlDefinitionMapping.ControlFileMapping == null)
                return true;

            return controlDefinitionMapping.ControlFileMapping.IsDefinition;
        }

        /// <summary>
        /// Writes the no selection item (if nullable).
        /// </summary>
        /// <param name="writer">Writer to use when writing.</param>
        /// <param name="culture">Culture to use when writing.</param>
        /// <param name="obj">Typed object.</param>
        public void WriteNoSelection(TextWriter writer, Culture culture, TypedObject obj)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            if (culture == null)
                throw new ArgumentNullException("culture");

            if (obj == null)
                throw new ArgumentNullException("obj");

            // Non-nullable objects get no empty choice.
            if (!obj.IsNullable)
                return;

            string selText = Project.AllMessages.GetMessageValue("NoSelectionText", "_default", culture.CultureInfo, "--");
            writer.Write(" NoSelectionText=\"");
            writer.Write(selText);
            writer.Write("\"");

            // The value falls back to the text, so with no messages both attributes are "--".
            string selValue = Project.AllMessages.GetMessageValue("NoSelectionValue", "_default", culture.CultureInfo, selText);
            writer.Write(" NoSelectionValue=\"");
            writer.Write(selValue);
            writer.Write("\"");
        }

        /// <summary>
        /// Writes value mappings for a known collection of localizable values.
        /// </summary>
        /// <param name="writer">Writer to use when writing.</param>
        /// <param name="culture">Culture to use when writing.</param>
        /// <param name="values">Known values to map.</param>
        public void WriteMappings(TextWriter writer, Culture culture, params string[] values)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            if (culture == null)
                throw new ArgumentNullException("culture");

            StringBuilder sb = new StringBuilder();
            foreach (string value in values)
            {
                Message msg = Project.AllMessages.GetMessage(value, "_default", culture.CultureInfo);
                if (msg != null)
                {
                    // Entries are joined with ';', for example "Yes='Oui';No='Non'". Values
                    // without a message are skipped.
                    if (sb.Length > 0)
                        sb.Append(';');

                    sb.Append(value);
                    sb.Append("='");
                    sb.Append(msg.Value);
                    sb.Append("'");
                }
            }

            // The attribute is written only when at least one message was found.
            if (sb.ToString().Length > 0)
            {
                writer.Write(" ValueMappings=\"");
                writer.Write(sb.ToString());
                writer.Write("\"");
            }
        }

        /// <summary>
        /// Writes the enumeration attributes in the current directory.
        /// </summary>
        /// <param name="writer">Writer to use when writing.</param>
        /// <param name="culture">Culture to use when writing.</param>
        /// <param name="enumeration">Enumeration object.</param>
        public void WriteEnumerationAttributes(TextWriter writer, Culture culture, Enumeration enumeration)
        {
            WriteEnumerationAttributes(writer, culture, enumeration, true);
        }

        /// <summary>
        /// Writes the enumeration attributes in the current directory.
        /// </summary>
        /// <param name="writer">Writer to use when writing.</param>
        /// <param name="culture">Culture to use when writing.</param>
        /// <param name="enumeration">Enumeration object.</param>
        /// <param name="addTypeName">Indicates whether overriden enumeration text should be the type name, in qualified form.</param>
        public void WriteEnumerationAttributes(TextWriter writer, Culture culture, Enumeration enumeration, bool addTypeName)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            if (enumeration == null)
                throw new ArgumentNullException("enumeration");

            if (culture == null)
                throw new ArgumentNullException("culture");

            StringBuilder sb = new StringBuilder();
            foreach (EnumerationValue value in enumeration.Values)
            {
                Message msg = value.GetMessage("_default", culture.CultureInfo);
                if (msg != null)
                {
                    if (sb.Length > 0)
                        sb.Append(';');

                    sb.Append(value.Name);
                    sb.Append("='");
                    sb.Append(msg.Value);
                    sb.Append("'");
                }
            }

            if (sb.ToString().Length > 0)
            {
                writer.Write(" ValueMappings=\"");
                writer.Write(sb.ToString());
                writer.Write("\"");

                // The type name is written assembly-qualified, for example "Sample.Status,
                // Sample". It is emitted only together with ValueMappings.
                if (addTypeName)
                {
                    writer.Write(" EnumTypeName=\"");
                    writer.Write(enumeration.ClrFullTypeName);
                    writer.Write(", ");
                    writer.Write(GetModelAssemblyName());
                    writer.Write("\"");
                }
            }
        }

        /// <summary>
        /// Determines whether the specified control is available.
        /// </summary>
        /// <param name="controlBaseType">Base type for this control.</param>
        /// <param name="controlPostFix">Control "post fix" (type of the control in the web.config, for instance 'EntityEditor' in <code>http://www.sytara.com/codefluent/producers.webcontrols/2005/1#EntityEditor</code>.</param>
        /// <returns><c>true</c> if the control is available; otherwise, <c>false</c>.</returns>
        public bool IsControlAvailable(BaseType controlBaseType, string controlPostFix)
        {
            if (controlBaseType == null)
                throw new ArgumentNullException("controlBaseType");

            if (controlPostFix == null)
                throw new ArgumentNullException("controlPostFix");

            return this.WebControlsProducer.WebControlProducers[controlPostFix, controlBaseType] != null;
        }

        /// <summary>
        /// Gets reference prefix (with trailing ":"), from the target path.
        /// </summary>
        /// <param name="context">Current processing context.</param>
        /// <param name="targetPath">Output file path to use to get corresponding prefix.</param>
        /// <param name="controlBaseType">Base type for this control.</param>
        /// <param name="controlPostFix">Control "post fix" (type of the control in the web.config, for instance 'EntityEditor' in <code>http://www.sytara.com/codefluent/producers.webcontrols/2005/1#EntityEditor</code>.</param>
        /// <returns>Prefix if found, otherwise <c>null</c>.</returns>
        public string GetPrefix(IDictionary context, string targetPath, BaseType controlBaseType, string controlPostFix)
        {
            if (targetPath == null)
                throw new ArgumentNullException("targetPath");

            if (controlBaseType == null)
                throw new ArgumentNullException("controlBaseType");

            if (controlPostFix == null)
                throw new ArgumentNullException("controlPostFix");

            WebControlProducer webControlProducer = this.WebControlsProducer.WebControlProducers[controlPostFix, controlBaseType];
            // An unknown postfix and base type pair throws here, while IsControlAvailable returns
            // false for the same pair.
            if (webControlProducer == null)
                throw new CodeFluentWebSiteProducerException(SR.GetString("invalidReference", controlBaseType.ClrFullTypeName, controlPostFix));

            return this.GetPrefix(context, targetPath, webControlProducer.ControlDefinition);
        }

        /// <summary>
        /// Gets reference prefix (with trailing ":"), from the target path.
        /// </summary>
        /// <param name="context">Current processing context.</param>
        /// <param name="targetPath">Output file path to use to get corresponding prefix.</param>
        /// <param name="controlDefinition">Control definition.</param>
        /// <returns>Prefix if found, otherwise <c>null</c>.</returns>
        public string GetPrefix(IDictionary context, string targetPath, ControlDefinition controlDefinition)
        {
            if (targetPath == null)
                throw new ArgumentNullException("targetPath");

            if (controlDefinition == null)
                throw new ArgumentNullException("controlDefinition");

            ControlDefinitionMapping controlMapping = ControlDefinitionMapping.Get(this, controlDefinition);
            string prefix = controlMapping.GetPrefix(context, targetPath);

            // A non-empty prefix gets a trailing colon; a null or empty prefix gives null.
            if (prefix != null && prefix.Length > 0)
                return prefix + ":";

            return null;
        }

        /// <summary>
        /// Writes a child control.
        /// </summary>
        /// <param name="writer">Writer to use when writing.</param>
        /// <param name="context">Processing context, used to get the current Culture.</param>
        /// <param name="parentDefinition">Parent control definition.</param>
        /// <param name="targetPath">Target directory for which we are in the process of writing an artifact. Example: web page in a directory.</param>
        /// <param name="controlHtml">Control to write.</param>
        public void WriteControl(TextWriter writer, IDictionary context, ControlDefinition parentDefinition, string targetPath, string controlHtml)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            if (parentDefinition == null)
                throw new ArgumentNullException("parentDefinition");

            if (controlHtml == null)
                throw new ArgumentNullException("controlHtml");

            if (targetPath == null)
                throw new ArgumentNullException("targetPath");

            WriteControl(writer, context, GalreTo.Model.UI.Control.CreateControl(parentDefinition, CreateControlElement(controlHtml)), targetPath);
        }

        private static XmlElement CreateControlElement(string html)
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                // The fragment is wrapped in a root element that declares the "asp" prefix, so
                // markup such as <asp:Label/> parses as XML. Only the first child node is
                // returned. If the fragment starts with text or whitespace, the cast fails and is
                // reported as an invalid control definition.
                doc.LoadXml("<_root xmlns:asp='asp'>" + html + "</_root>");
                return (XmlElement)doc.FirstChild.FirstChild;
            }
            catch (Exception ex)
            {
                throw new CodeFluentWebSiteProducerException(SR.GetString("invalidControlDefinition", html), ex);
            }
        }

        /// <summary>
        /// Writes a child control.
        /// </summary>
        /// <param name="writer">Writer to use when writing.</param>
        /// <param name="context">Processing context, used to get the current Culture.</param>
        /// <param name="parent">Parent control.</param>
        /// <param name="targetPath">Target directory for which we are in the process of writing an artifact. Example: web page in a directory.</param>
        /// <param name="controlHtml">Control to write.</param>
        public void WriteControl(TextWriter writer, IDictionary context, GalreTo.Model.UI.Control parent, string targetPath, string controlHtml)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            if (parent == null)
                throw new ArgumentNullException("parent");

            if (controlHtml == null)
                throw new ArgumentNullException("controlHtml");

            if (targetPath == null)
                throw new ArgumentNullException("targetPath");

            WriteControl(writer, context, GalreTo.Model.UI.Control.CreateControl(parent, CreateControlElement(controlHtml)), targetPath);
        }

        /// <summary>
        /// Writes a control in the specified directory.
        /// </summary>
        /// <param name="writer">Writer to use when writing.</param>
        /// <param name="context">Processing context, used to get the current Culture.</param>
        /// <param name="controlDefinitionClrFullTypeName">Control definition type to write.</param>
        /// <param name="targetPath">Target directory for which we are in the process of writing an artifact. Example: web page in a directory.</param>
        public void WriteControl(TextWriter writer, IDictionary context, string controlDefinitionClrFullTypeName, string targetPath)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            if (controlDefinitionClrFullTypeName == null)
                throw new ArgumentNullException("controlDefinitionClrFullTypeName");

            if (targetPath == null)
                throw new ArgumentNullException("targetPath");

            ControlDefinition controlDefinition = this.Application.ControlDefinitions.GetByClrFullTypeName(controlDefinitionClrFullTypeName);
            if (controlDefinition == null)
                throw new CodeFluentWebSiteProducerException(SR.GetString("invalidControlDefinition", controlDefinitionClrFullTypeName));

            WriteControl(writer, context, controlDefinition.CreateControl(), targetPath);
        }

        /// <summary>
        /// Writes a child control.
        /// </summary>
        /// <param name="writer">Writer to use when writing.</param>
        /// <param name="context">Processing context, used to get the current Culture.</param>
        /// <param name="control">Control to write.</param>
        /// <param name="targetPath">Target directory for which we are in the process of writing an artifact. Example: web page in a directory.</param>
        public void WriteControl(TextWriter writer, IDictionary context, GalreTo.Model.UI.Control control, string targetPath)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            if (control == null)
                throw new ArgumentNullException("control");

            if (targetPath == null)
                throw new ArgumentNullException("targetPath");

            ControlDefinitionMapping controlDefinitionMapping = ControlDefinitionMapping.Get(this, control.Definition);
            // Non-definition templates take over the whole control, including its children.
            if (controlDefinitionMapping.ControlFileMapping != null && controlDefinitionMapping.ControlFileMapping.Template != null && !controlDefinitionMapping.ControlFileMapping.IsDefinition)
            {
                controlDefinitionMapping.RunControlTemplate(writer, control, context, targetPath);
                return;
            }

            string prefix = controlDefinitionMapping.GetPrefix(context, targetPath);
            // Only the last path segment of the control name becomes the tag name, written as
            // prefix:name.
            writer.Write("<" + prefix + ":" + Path.GetFileName(control.Name));
            WriteControlAttributes(writer, context, control, targetPath);
            writer.Write(">");
            WriteChildControls(writer, context, control, targetPath);
            writer.WriteLine("</" + prefix + ":" + Path.GetFileName(control.Name) + ">");
        }

        /// <summary>
        /// Gets the method used to define a control using a procedural approach, from the specified control definition.
        /// </summary>
        /// <param name="controlDefinition">Control definition object used to retrieved the method.</param>
        /// <returns>The method if any; otherwise <c>null</c>.</returns>
        public GalreTo.Model.Code.Method GetMethod(ControlDefinition controlDefinition)
        {
            if (controlDefinition == null)
                throw new ArgumentNullException("controlDefinition");

            GalreTo.Model.Code.Method method = controlDefinition.Node as GalreTo.Model.Code.Method;
            if (method == null)
                throw new CodeFluentWebSiteProducerException(SR.GetString("invalidControlDefinitionBaseType", controlDefinition.Element.CloneNode(false).OuterXml));

            return method;
        }

        /// <summary>
        /// Gets the entity defining a view of a set of data.
        /// </summary>
        /// <param name="control">Control object using the entity to retrieve.</param>
        /// <returns>The entity if any; otherwise <c>null</c>.</returns>
        public Entity GetEntity(GalreTo.Model.UI.Control control)
        {
            if (control == null)
                throw new ArgumentNullException("control");

            Entity entity = control.Node as Entity;
            if (entity == null)
                throw new CodeFluentWebSiteProducerException(SR.GetString("invalidControlBaseType", control.Element.CloneNode(false).OuterXml));

            return entity;
        }

        /// <summary>
        /// Gets the entity defining a view of a set of data.
        /// </summary>
        /// <param name="controlDefinition">Control definition object used to retrieved the entity.</param>
        /// <returns>The entity if any; otherwise <c>null</c>.</returns>
        public Entity GetEntity(ControlDefinition controlDefinition)
        {
            if (controlDefinition == null)
                throw new ArgumentNullException("controlDefinition");

            Entity entity = controlDefinition.Node as Entity;
            if (entity == null)
                throw new CodeFluentWebSiteProducerException(SR.GetString("invalidControlDefinitionBaseType", controlDefinition.Element.CloneNode(false).OuterXml));

            return entity;
        }

        /// <summary>
        /// Gets the view of a set of data for the specified control definition.
        /// </summary>
        /// <param name="controlDefinition">Control definition used to retrieve the view.</param>
        /// <returns>The view.</returns>
        public View GetView(ControlDefinition controlDefinition)
        {
            if (controlDefinition == null)
                throw new ArgumentNullException("controlDefinition");

            Entity entity = this.GetEntity(controlDefinition);

            string viewName = controlDefinition.ControlDefinitionAttributes["viewName"];
            if (viewName == null)
                viewName = "default";

            View view = entity.Views[viewName];
            if (view == null)
            {
                // A missing named view falls back to the entity's default view only when
                // useDefaultView is enabled; otherwise it throws.
                if (this.MustUseDefaultView)
                    view = entity.DefaultView;

                if (view == null)
                    throw new CodeFluentWebSiteProducerException(SR.GetString("viewNotFound", viewName, entity.ClrFullTypeName));
            }

            return view;
        }

        /// <summary>
        /// Gets the view of a set of data for the specified control.
        /// </summary>
        /// <param name="control">Control used to retrieve the view.</param>
        /// <returns>The view.</returns>
        public View GetView(GalreTo.Model.UI.Control control)
        {
            if (control == null)
                throw new ArgumentNullException("control");

            // The control's viewName overrides the definition's, and "default" is used when
            // neither sets one.
            string viewName = control.ControlAttributes["viewName"];
            if (viewName == null)
            {
                viewName = control.Definition.ControlDefinitionAttributes["viewName"];
                if (viewName == null)
                    viewName = "default";
            }

            Entity entity = control.Node as Entity;
            // The control's own entity wins; otherwise the definition must be based on an entity
            // or this throws.
            if (entity == null)
                entity = GetEntity(control.Definition);

            View view = entity.Views[viewName];
            if (view == null)
            {
                if (this.MustUseDefaultView)
                    view = entity.DefaultView;

                if (view == null)
                    throw new CodeFluentWebSiteProducerException(SR.GetString("viewNotFound", viewName, entity.ClrFullTypeName));
            }

            return view;
        }


        /// <summary>
        /// Writes the sort expression.
        /// </summary>
        /// <param name="writer">Writer to use when writing.</param>
        /// <param name="obj">Typed object.</param>
        /// <param name="renderer">Renderer object.</param>
        public void WriteSortExpression(TextWriter writer, TypedObject obj, Renderer renderer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            if (obj == null)
                throw new ArgumentNullException("obj");

            if (renderer == null)
                throw new ArgumentNullException("renderer");

            string s = GetSortExpression(obj, renderer);
            if (s != null && s.Length > 0)
            {
                writer.Write("sortExpression=\"");
                writer.Write(s);
                writer.Write("\"");
            }
        }

        /// <summary>
        /// Gets the string used as sort expression.
        /// </summary>
        /// <param name="obj">Typed object.</param>
        /// <param name="renderer">Renderer object.</param>
        /// <returns></returns>
        public string GetSortExpression(TypedObject obj, Renderer renderer)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            if (renderer == null)
                throw new ArgumentNullException("renderer");

            // Unsortable objects give null, so no sortExpression attribute is written.
            if (!obj.IsSortable)
                return null;

            string selector = GalreTo.Model.Persistence.OrderByColumn.GetSelector(obj);
            // Precedence is the renderer's attribute, then the object's attribute, then the
            // persistence selector.
            string sortExpression = XmlUtilities.GetAttribute(obj.Element, "sortExpression", selector);

            return XmlUtilities.GetAttribute(renderer.Element, "sortExpression", sortExpression);
        }

        /// <summary>
        /// Writes the select expression.
        /// </summary>
        /// <param name="writer">Writer to use when writing.</param>
        /// <param name="obj">Typed object.</param>
        /// <param name="renderer">Renderer object.</param>
        /// <param name="propertyName">Property name to write expression into.</param>
        public void WriteBindExpression(TextWriter writer, TypedObject obj, Renderer renderer, string propertyName)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            if (obj == null)
                throw new ArgumentNullException("obj");

            if (renderer == null)
                throw new ArgumentNullException("renderer");

            if (propertyName == null)
                throw new ArgumentNullException("propertyName");

            // Read-only objects get no two-way binding.
            if (obj.IsReadOnly)
                return;

            string name = obj.Name;
            string selectExpression = XmlUtilities.GetAttribute(renderer.Element, "expression", name);
            writer.Write(propertyName);
            writer.Write("='<%#Bind(\"");
            writer.Write(selectExpression);
            writer.Write("\")%>'");
        }

        /// <summary>
        /// Gets the string used as select expression.
        /// </summary>
        /// <param name="obj">Typed object.</param>
        /// <param name="renderer">Renderer object.</param>
        /// <returns></returns>
        public string GetExpression(TypedObject obj, Renderer renderer)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            if (renderer == null)
                throw new ArgumentNullException("renderer");

            string name = obj.Name;

            // A view property uses its expression. An entity-typed object binds through its
            // display property, for example "Customer.Name". The renderer's "expression" attribute
            // overrides both.
            ViewProperty baseViewProperty = obj.BaseObject as ViewProperty;
            if (baseViewProperty != null)
                name = baseViewProperty.Expression;
            else if (obj.ProjectEntity != null && obj.ProjectEntity.DisplayProperty != null)
                name = obj.Name + "." + obj.ProjectEntity.DisplayPropertyExpression;

            return XmlUtilities.GetAttribute(renderer.Element, "expression", name);
        }

        /// <summary>
        /// Gets the string used as format expression.
        /// </summary>
        /// <param name="obj">Typed object.</param>
        /// <param name="renderer">Renderer object.</param>
        /// <returns></returns>
        public string GetFormat(TypedObject obj, Renderer renderer)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            if (renderer == null)
                throw new ArgumentNullException("renderer");

            return XmlUtilities.GetAttribute(renderer.Element, "format", obj.Format);
        }

        /// <summary>
        /// Gets an identifier from the specified typed object. For instance a by reference control's identifier.
        /// </summary>
        public string GetIdByReference(TypedObject obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            string name = obj.Name;

            // Entity references bind to the key, so a property named Customer becomes
            // "Customer.EntityKey" before escaping.
            if (obj.ProjectEntity != null)
                name = obj.Name + ".EntityKey";

            name = FormControl.EscapeId(name);
            // _counter goes up on every call, so ids stay unique across all pages of one
            // production run, even for the same object. For example, the fourth id for Name is
            // "_cf3_Name". The counter is reset only in Reconfigure.
            return string.Format("_cf{0}_{1}", _counter++, name);
        }

        /// <summary>
        /// Gets an identifier from the specified typed object.
        /// </summary>
        public string GetId(TypedObject obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            string name = obj.Name;

            ViewProperty baseViewProperty = obj.BaseObject as ViewProperty;
            if (baseViewProperty != null)
                name = baseViewProperty.Expression;
            else if (obj.ProjectEntity != null && obj.ProjectEntity.DisplayProperty != null)
                name = obj.Name + "." + obj.ProjectEntity.DisplayPropertyExpression;

            name = FormControl.EscapeId(name);
            // This shares _counter with GetIdByReference, so ids from both methods never collide
            // within a run.
            return string.Format("_cf{0}_{1}", _counter++, name);
        }

        public bool MustValidateRequest(Window window)
        {
            if (window == null)
                throw new ArgumentNullException("window");

            string validateInput = window.ControlDefinitionAttributes["validateInput"];

            // An explicit validateInput on the window wins; otherwise the window's entity decides.
            if (validateInput != null)
                return ConvertUtilities.ToBoolean(validateInput, false);

            return MustValidateRequest(window.Node as Entity);
        }

        public bool MustValidateRequest(Entity entity)
        {
            // No entity means request validation stays on. An entity with any binary large object
            // property turns it off.
            if (entity == null)
                return true;

            foreach (Property property in entity.Properties)
            {
                if (property.UIType == UIType.BinaryLargeObject)
                    return false;
            }

            return true;
        }
        #endregion

        /// <summary>
        /// Gets the name of the model assembly.
        /// </summary>
        /// <returns>Assembly name.</returns>
        public string GetModelAssemblyName()
        {
            // The model output name without its extension is the assembly name. A missing name
            // throws.
            string modelAssemblyName = ConvertUtilities.Nullify(Path.GetFileNameWithoutExtension(this.ModelProducer.OutputName), true);

            if (modelAssemblyName == null)
                throw new CodeFluentWebSiteProducerException(SR.GetString("noModelProducerOutputName"));

            return modelAssemblyName;
        }

        /// <summary>
        /// Performs model validation.
        /// </summary>
        /// <param name="errors">Error collection where validation errors are stored.</param>
        /// <param name="memberName">Member name to focus validation on (otherwise <c>null</c> or <see cref="String.Empty"/>).</param>
        protected override void Validate(IList<string> errors, string memberName)
        {
            // A null or empty member name validates everything; otherwise only the named member
            // and its editor counterpart are checked.
            if (string.IsNullOrEmpty(memberName) || memberName == "SourceDirectories" || memberName == "EditorSourceDirectories")
            {
                if (string.IsNullOrEmpty(this.EditorSourceDirectories))
                    errors.Add(SR.GetString("validationMandatoryPropertyValue", "SourceDirectories"));
            }

            if (string.IsNullOrEmpty(memberName) || memberName == "WebSitePhysicalRootPath" || memberName == "EditorWebSitePhysicalRootPath")
            {
                // PhysicalRootPath can be null with this target type
                if (!IsIISWebSiteType(this.TargetWebSiteType) && string.IsNullOrEmpty(this.EditorWebSitePhysicalRootPath))
                    errors.Add(SR.GetString("validationMandatoryPropertyValue", "WebSitePhysicalRootPath"));
            }
        }

        /// <summary>
        /// Gets the help URL for this producer.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>The help URL.</returns>
        public override string GetHelpUrl(object node)
        {
            return "StandardProducers_WebSite.html";
        }
    }
}
