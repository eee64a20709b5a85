using System;
using System.Collections;
using System.CodeDom;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web;
using System.Xml;
using System.Xml.Serialization;
using GalreTo.Model;
using GalreTo.Model.Code;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Design;
using GalreTo.Producers.CodeDom;
using GalreTo.Producers.CodeDom.UI.Web;
using GalreTo.Producers.Office.Resources;
using GalreTo.Runtime;
using GalreTo.Runtime.BinaryServices;
using GalreTo.Runtime.Office;
using GalreTo.Runtime.Office.SharePoint.Lists;
using GalreTo.Runtime.UI;
using GalreTo.Runtime.Utilities;
using View = GalreTo.Model.View;

namespace GalreTo.Producers.Office
{
    /// <summary>
    /// The Producer attribute binds this class to the XML namespace and prefix declared below;
    /// every producer-specific attribute read with ProducerNamespaceUri lives under that namespace.
    /// </summary>
    [Category("Application Producers")]
    [DisplayName("Microsoft Office Lists (Access & Excel)")]
    [Producer(ProducerNamespaceUri, ProducerPrefix)]
    public class ListProducer : CodeDomWebServiceBaseProducer
    {
        /// <summary>
        /// Namespace under which model nodes carry this producer's own attributes, such as
        /// readOnly, include, fieldName, showFieldPropertyName, evaluateExpression and
        /// binaryMaxLength.
        /// </summary>
        private const string ProducerNamespaceUri = "http://www.sytara.com/codefluent/producers.office/2005/1";
        private const string ProducerPrefix = "cfpo";

        /// <summary>
        /// Fallback byte count passed to EvaluateBinary; it is also used whenever the
        /// binaryMaxLength resolved for a binary view property comes out zero or negative.
        /// </summary>
        public const int DefaultBinaryMaxLength = 16;
        /// <summary>
        /// Default binaryFormat, passed unchanged to EvaluateBinary when no view, entity, project,
        /// property or view-property attribute overrides it.
        /// </summary>
        public const string DefaultBinaryFormat = "0x{0}";

        /// <summary>
        /// Names of List_ types already emitted in this run, compared case-insensitively with the
        /// current culture; only the keys matter. CreateListType appends a GUID to any name it
        /// finds here, so overloads sharing a name still get distinct types.
        /// </summary>
        private Hashtable _listTypeNames;
        /// <summary>
        /// Maps a culture name to the physical path of that culture's office list file.
        /// AddOfficeListPath fills it and GetOfficeListUrl reads it; a later path for the same
        /// culture replaces the earlier one.
        /// </summary>
        private Hashtable _officeListsUrls;
        /// <summary>
        /// Used as a set of model properties that some lookup field displays: the keys are
        /// properties and the values null. CreateShowFieldProperties fills it, and
        /// IsShowFieldProperty queries it while view rows are generated.
        /// </summary>
        private Hashtable _showFieldProperties;
        /// <summary>
        /// Lazily computed by OfficeRuntimeAssemblyFilePath and set back to null by Reconfigure.
        /// </summary>
        private string _officeRuntimeAssemblyPath;
        /// <summary>
        /// Lazily computed by OfficeServiceHostRuntimeAssemblyFilePath and set back to null by
        /// Reconfigure.
        /// </summary>
        private string _officeServiceHostRuntimeAssemblyPath;

        /// <summary>
        /// Static property references to ListService.Views, .Lists and .Mappings. CreateRuntimeInfo
        /// builds them once per run and every registration statement reuses them, so they stay null
        /// until Produce reaches that call.
        /// </summary>
        private CodePropertyReferenceExpression _viewsProperty;
        private CodePropertyReferenceExpression _listsProperty;
        private CodePropertyReferenceExpression _mappingsProperty;

        /// <summary>
        /// Shared generated base types. CreateBaseClasses creates them, and later CreateListType
        /// and CreateViewType attach XmlInclude attributes to them, so they must exist before any
        /// list or view type is emitted.
        /// </summary>
        private CodeTypeDeclaration _baseListAndView;
        private CodeTypeDeclaration _baseList;
        private CodeTypeDeclaration _baseView;
        /// <summary>
        /// Page type emitted last by CreateDataPageType.
        /// </summary>
        private CodeTypeDeclaration _dataPage;
        /// <summary>
        /// Partial service-host type. It stays null unless MustProduceServiceHost is true, and
        /// CreateTypeConstructor looks at whether it is null to decide if a second static
        /// constructor is needed.
        /// </summary>
        private CodeTypeDeclaration _serviceHost;
        private CodeTypeDeclaration _baseListCollection;
        private CodeTypeDeclaration _baseViewCollection;
        /// <summary>
        /// Static constructor of the main generated type; each list, view and mapping registration
        /// statement is appended here.
        /// </summary>
        private CodeTypeConstructor _typeConstructor;
        /// <summary>
        /// Static constructor of the service-host type, or null when no host is produced. Every
        /// registration added to _typeConstructor is duplicated here when this is not null, so both
        /// hosts see the same lists and views.
        /// </summary>
        private CodeTypeConstructor _serviceHostTypeConstructor;

        // on Bits Server.
        private Store _bitsServerStore;

        /// <summary>
        /// Creates the three tables with culture-aware case-insensitive comparers, so keys that
        /// differ only in letter case count as the same entry.
        /// </summary>
        public ListProducer()
        {
            _listTypeNames = new Hashtable(StringComparer.CurrentCultureIgnoreCase);
            _officeListsUrls = new Hashtable(StringComparer.CurrentCultureIgnoreCase);
            _showFieldProperties = new Hashtable(StringComparer.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Restores per-run state before a new configuration. The tables are replaced rather than
        /// cleared, and the cached assembly paths and store are nulled so their properties
        /// recompute from the current element.
        /// </summary>
        protected override void Reconfigure()
        {
            base.Reconfigure();
            _listTypeNames = new Hashtable(StringComparer.CurrentCultureIgnoreCase);
            _officeListsUrls = new Hashtable(StringComparer.CurrentCultureIgnoreCase);
            _showFieldProperties = new Hashtable(StringComparer.CurrentCultureIgnoreCase);
            _officeRuntimeAssemblyPath = null;
            _officeServiceHostRuntimeAssemblyPath = null;
            _bitsServerStore = null;
        }

        /// <summary>
        /// Prefix used for this producer's XML attributes, paired with NamespaceUri below.
        /// </summary>
        protected override string PreferredPrefix
        {
            get
            {
                return ProducerPrefix;
            }
        }

        protected override string NamespaceUri
        {
            get
            {
                return ProducerNamespaceUri;
            }
        }

        /// <summary>
        /// Records the office list file for a culture, keyed by culture name. A null argument
        /// throws, and an information event naming both values is raised before the path is stored.
        /// </summary>
        public void AddOfficeListPath(CultureInfo culture, string path)
        {
            if (culture == null) throw new ArgumentNullException("culture");
            if (path == null) throw new ArgumentNullException("path");

            this.Producer.OnInstanceProduction(this, ProductionEventArgs.CreateInformationEvent("AddOfficeListPath culture=" + culture.Name + ", path=" + path));

            _officeListsUrls[culture.Name] = path;
        }

        /// <summary>
        /// Convenience overload that always prefixes the web service virtual root.
        /// </summary>
        public string GetOfficeListUrl(CultureInfo culture)
        {
            return this.GetOfficeListUrl(culture, true);
        }

        /// <summary>
        /// Turns the stored physical path for the culture into a slash-separated URL path relative
        /// to the web service folder. It returns null when either the web service physical path or
        /// the culture's entry is unknown. Example: for a relative result lists\en.xml and virtual
        /// root Web, appendVirtualRoot gives /Web/lists/en.xml; otherwise the result is
        /// /lists/en.xml, because a leading slash is added only when it is missing.
        /// </summary>
        public virtual string GetOfficeListUrl(CultureInfo culture, bool appendVirtualRoot)
        {
            if (culture == null) throw new ArgumentNullException("culture");

            // can not determine...
            if (this.WebServicePhysicalPath == null)
                return null;

            string officeListPath = (string)_officeListsUrls[culture.Name];

            if (officeListPath == null)
                return null;

            string r = IOUtilities.PathMakeRelative(this.WebServicePhysicalPath, officeListPath);

            if (appendVirtualRoot)
                return "/" + this.WebServiceVirtualRootName + "/" + r.Replace('\\', '/');

            if (r.StartsWith("/"))
                return r.Replace('\\', '/');

            return "/" + r.Replace('\\', '/');
        }

        /// <summary>
        /// Name of the generated page file, taken from the aspxFile attribute, or lists.aspx when
        /// the attribute is absent.
        /// </summary>
        [Browsable(false)]
        public virtual string AspxFile
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "aspxFile", "lists.aspx");
            }
        }

        /// <summary>
        /// Overrides the base name of the service file with the asmxFile attribute, or lists.asmx
        /// when it is absent.
        /// </summary>
        [Browsable(false)]
        public override string AsmxFile
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "asmxFile", "lists.asmx");
            }
        }

        /// <summary>
        /// Output folder for the service host. Either the attribute or the default ServiceHost
        /// subfolder of the target directory is formatted with {0} set to the project default
        /// namespace, then resolved to a full path by GetFullRelativeDirectoryPath.
        /// </summary>
        [Browsable(false)]
        public virtual string ServiceHostTargetDirectory
        {
            get
            {
                string r = XmlUtilities.GetAttribute(this.Element, "serviceHostTargetDirectory", Path.Combine(this.FullTargetDirectory, "ServiceHost"));
                if (r!=null)
                    r = this.GetFullRelativeDirectoryPath(string.Format(Project.Culture, r, Project.DefaultNamespace));
                return r;
            }
        }

        /// <summary>
        /// Folder holding the host executable that DeployServiceHost copies. It defaults to the
        /// folder of the runtime assembly and is formatted and resolved the same way as
        /// ServiceHostTargetDirectory.
        /// </summary>
        [Browsable(false)]
        public virtual string ServiceHostExeSourceDirectory
        {
            get
            {
                string r = XmlUtilities.GetAttribute(this.Element, "serviceHostExeSourceDirectory", Path.GetDirectoryName(this.RuntimeAssemblyPath));
                if (r != null)
                    r = this.GetFullRelativeDirectoryPath(string.Format(Project.Culture, r, Project.DefaultNamespace));
                return r;
            }
        }

        /// <summary>
        /// Folder of host template files. It throws when the templates root cannot be determined,
        /// and that check runs before the attribute is read, so it throws even when the attribute
        /// is set. The default is the OfficeServiceHost subfolder of that root.
        /// </summary>
        [Browsable(false)]
        public virtual string ServiceHostTemplatesSourceDirectory
        {
            get
            {
                if (this.CodeFluentTemplatesPath == null)
                    throw new CodeFluentOfficeProducerException(SR.GetString(SR.cannotDetermineCodeFluentTemplatePath));

                string r = XmlUtilities.GetAttribute(this.Element, "serviceHostTemplatesSourceDirectory", Path.Combine(this.CodeFluentTemplatesPath, "OfficeServiceHost"));
                if (r != null)
                    r = this.GetFullRelativeDirectoryPath(string.Format(Project.Culture, r, Project.DefaultNamespace));
                return r;
            }
        }

        /// <summary>
        /// Without the attribute, the host is deployed only when it is both produced and the
        /// producer deploys at all.
        /// </summary>
        [Browsable(false)]
        public virtual bool MustDeployServiceHost
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "deployServiceHost", this.MustProduceServiceHost && this.MustDeploy);
            }
        }

        /// <summary>
        /// Off by default. It controls host code generation, the raised parameter values, the extra
        /// compile reference and the host deployment default.
        /// </summary>
        [Browsable(false)]
        public virtual bool MustProduceServiceHost
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "produceServiceHost", false);
            }
        }

        /// <summary>
        /// Upper bound on emitted view properties, parsed with the current culture and 255 when
        /// absent. CreateViewType raises a warning and stops adding properties once a view exceeds
        /// it.
        /// </summary>
        [Browsable(false)]
        public virtual int MaxViewProperties
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "maxViewProperties", 255, CultureInfo.CurrentCulture);
            }
        }

        /// <summary>
        /// Namespace of the generated code: the attribute, or {0}.Office.Web.Services when Nullify
        /// yields null. The format applies to a configured value too, so {0} there is also
        /// replaced; for example, project namespace Sample gives Sample.Office.Web.Services.
        /// </summary>
        [Browsable(false)]
        public override string DefaultNamespace
        {
            get
            {
                string ns = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(this.Element, "defaultNamespace", (string)null), true);
                if (ns == null)
                    ns = "{0}.Office.Web.Services";
                ns = string.Format(CultureInfo.CurrentCulture, ns, this.Project.DefaultNamespace);
                return ns;
            }
        }

        /// <summary>
        /// Raw store name. An empty or missing value makes BitsServerStore fall back to the project
        /// default store.
        /// </summary>
        [Browsable(false)]
        public virtual string BitsServerStoreName
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "bitsServerStoreName", (string)null);
            }
        }

        /// <summary>
        /// Resolves and caches the store: the project default store when no name is configured,
        /// otherwise the project store with that name. It throws when the result is null, so a
        /// wrong name fails on first access rather than later in generation.
        /// </summary>
        [Browsable(false)]
        public virtual Store BitsServerStore
        {
            get
            {
                if (_bitsServerStore == null)
                {
                    if (string.IsNullOrEmpty(this.BitsServerStoreName))
                        _bitsServerStore = this.Project.DefaultStore;
                    else
                        _bitsServerStore = this.Project.Stores[this.BitsServerStoreName];

                    if (_bitsServerStore == null)
						throw new CodeFluentOfficeProducerException(SR.GetString(SR.invalidBitsServerStoreName, this.BitsServerStoreName));
                }
                return _bitsServerStore;
            }
        }

        /// <summary>
        /// Full CLR name of the generated server type for the store, joined from the BitsServer
        /// producer's namespace and the type name that producer assigns to BitsServerStore. The
        /// cast requires that producer to be a SimpleTemplateProducer.
        /// </summary>
        [Browsable(false)]
        public virtual string BitsServerClrFullTypeName
        {
            get
            {
                return ((SimpleTemplateProducer)this.ModelProducer.BitsServerProducer).Namespace + "." + this.ModelProducer.BitsServerProducer.GetTypeName(this.BitsServerStore);
            }
        }

        /// <summary>
        /// DefaultNamespace joined with DefaultServiceHostTypeName; with the defaults and namespace
        /// Sample this is Sample.Office.Web.Services.OfficeService, the partial type that
        /// CreateServiceHost declares.
        /// </summary>
        [Browsable(false)]
        public virtual string ServiceHostClrFullTypeName
        {
            get
            {
                return this.DefaultNamespace + "." + this.DefaultServiceHostTypeName;
            }
        }

        /// <summary>
        /// Base URL the service host listens on, with a local default when the attribute is absent;
        /// ServiceHostPublicUrl derives from it.
        /// </summary>
        [Browsable(false)]
        public virtual string ServiceHostBaseUrl
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "serviceHostBaseUrl", "http://localhost:8001");
            }
        }

        /// <summary>
        /// URL advertised for the host. Without an explicit value it is derived from
        /// ServiceHostBaseUrl by replacing a localhost host or a + wildcard host with the current
        /// machine name, so the advertised address names this machine rather than a local or
        /// wildcard host.
        /// </summary>
        [Browsable(false)]
        public virtual string ServiceHostPublicUrl
        {
            get
            {
                string r = XmlUtilities.GetAttribute(this.Element, "serviceHostPublicUrl", (string)null);
                if (string.IsNullOrEmpty(r))
                {
                    r = this.ServiceHostBaseUrl;
                    if (!string.IsNullOrEmpty(r))
                    {
                        r = r.Replace("//localhost", "//" + Environment.MachineName);
                        r = r.Replace("//+", "//" + Environment.MachineName);
                    }
                }
                return r;
            }
        }

        [Browsable(false)]
        public virtual string BitsServerBaseUrl
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "bitsServerBaseUrl", "http://localhost:8002");
            }
        }

        /// <summary>
        /// Format for default list titles and view display names, where {0} is the entity name and
        /// {1} the method or view name; the default gives, for example, Customer - LoadAll.
        /// </summary>
        [Browsable(false)]
        public virtual string ServiceHostTableFormat
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "serviceHostTableFormat", "{0} - {1}");
            }
        }

        [Browsable(false)]
        public virtual string DefaultServiceHostTypeName
        {
            get
            {
                // Also used as the name of the partial host type that CreateServiceHost declares.
                return XmlUtilities.GetAttribute(this.Element, "defaultServiceHostTypeName", "OfficeService");
            }
        }

        [Browsable(false)]
        public override string DefaultTypeName
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "defaultTypeName", "Lists");
            }
        }

        [Browsable(false)]
        public override string WebServiceName
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "webServiceName", "{0}.Lists.Web.Service");
            }
        }

        /// <summary>
        /// Fixed rather than read from the element, unlike the other web service names.
        /// </summary>
        [Browsable(false)]
        public override string WebServiceNamespaceUri
        {
            get
            {
                return "http://schemas.microsoft.com/sharepoint/soap/";
            }
        }

        /// <summary>
        /// The description template receives the current time unless the RemoveDates flag is set;
        /// in that case it gets an empty string, so repeated runs produce identical text.
        /// </summary>
        [Browsable(false)]
        public override string WebServiceDescription
        {
            get
            {
                if ((this.ProductionFlags & ProductionFlags.RemoveDates) != ProductionFlags.RemoveDates)
                    return XmlUtilities.GetAttribute(this.Element, "webServiceDescription", SR.GetString(SR.webServiceDescription, DateTime.Now));
                else
                    return XmlUtilities.GetAttribute(this.Element, "webServiceDescription", SR.GetString(SR.webServiceDescription, string.Empty));
            }
        }

        /// <summary>
        /// Makes the main generated type derive from the runtime ListService, whose static Views,
        /// Lists and Mappings collections the static-constructor registrations fill.
        /// </summary>
        protected override string OneTypeBaseTypeName
        {
            get
            {
                return typeof(ListService).FullName;
            }
        }

        /// <summary>
        /// Whether web site source folders resolve against the model directory; it defaults to the
        /// general source-relative setting.
        /// </summary>
        [Browsable(false)]
        public virtual bool IsWebSiteSourceRelativeToModelDirectory
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "webSiteSourceRelativeToModelDirectory", this.IsSourceRelativeToModelDirectory);
            }
        }

        /// <summary>
        /// Raw attribute exposed to the designer, null when unset; WebSiteVirtualRootName applies
        /// the default and the formatting.
        /// </summary>
        [Category("IIS Deployment")]
        [ModelLevel(ModelLevel.SolutionOrProject)]
        [DisplayName("Web Site Virtual Root Name")]
        [DefaultValue(null)]
        [Description("Defines target web site virtual root name for Internet Information Services (IIS). If unspecified, '{0}Web' will be used, {0} being the project default namespace.")]
        public virtual string EditorWebSiteVirtualRootName
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "webSiteVirtualRootName", (string)null);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "webSiteVirtualRootName", value);
            }
        }

        /// <summary>
        /// Formats the attribute, or {0}Web when it is absent, with {0} set to the project default
        /// namespace and {1} to the web service virtual root name; for example, namespace Sample
        /// gives SampleWeb.
        /// </summary>
        [Browsable(false)]
        public virtual string WebSiteVirtualRootName
        {
            get
            {
                string r = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(this.Element, "webSiteVirtualRootName", (string)null), true);
                if (r == null)
                    r = "{0}Web";
                if (r != null)
                    r = string.Format(CultureInfo.CurrentCulture, r, this.Project.DefaultNamespace, this.WebServiceVirtualRootName);
                return r;
            }
        }

        /// <summary>
        /// Raw comma-separated folder list exposed to the designer; Validate reports an error when
        /// it is empty.
        /// </summary>
        [Description("Defines a comma separated list of web site source directories. A source directory must contain the Web Site templates.")]
		[DisplayName("Web Site Template Source directories")]
        [ModelLevel(ModelLevel.SolutionOrProject)]
        [Category("Deployment")]
        [Editor(typeof(FolderNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [DefaultValue(null)]
        public virtual string EditorWebSiteSourceDirectories
        {
            get
            {
                return XmlUtilities.GetAttribute(this.Element, "webSiteSourceDirectories", (string)null);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "webSiteSourceDirectories", value);
            }
        }

        /// <summary>
        /// Resolves the web site template folders: webSiteSourceDirectories first, then the
        /// singular webSiteSourceDirectory, then the base-class defaults. A configured value is
        /// split on commas and each entry resolved to a full path, so a,b yields two full paths.
        /// </summary>
        [Browsable(false)]
        public virtual string[] WebSiteFullSourceDirectories
        {
            get
            {
                string value = XmlUtilities.GetAttribute(this.Element, "webSiteSourceDirectories", (string)null);
                if (value == null)
                    value = XmlUtilities.GetAttribute(this.Element, "webSiteSourceDirectory", (string)null);

                if (value == null)
                    return GetFullSourceDirectories(this.Project, this.Element, this.IsSourceRelativeToModelDirectory);

                ArrayList l = ConvertUtilities.SplitToList(value, ',');
                string[] r = new string[l.Count];
                l.CopyTo(r);
                for (int i = 0; i < r.Length; i++)
                {
                    r[i] = GetFullRelativeDirectoryPath(this.Project, r[i], this.IsSourceRelativeToModelDirectory);
                }
                return r;
            }
        }

        /// <summary>
        /// Path of the office runtime assembly, cached until Reconfigure. The default is the local
        /// file path of the assembly that defines ListService, taken from its CodeBase URI. The
        /// attribute overrides it, and when that file does not exist inside a web request, the
        /// value is mapped under the application's bin folder.
        /// </summary>
        [Browsable(false)]
        public virtual string OfficeRuntimeAssemblyFilePath
        {
            get
            {
                if (_officeRuntimeAssemblyPath == null)
                {
                    string nugetPath = new Uri(typeof(GalreTo.Runtime.Office.SharePoint.Lists.ListService).Assembly.CodeBase).LocalPath;

                    _officeRuntimeAssemblyPath = XmlUtilities.GetAttribute(this.Element, "officeRuntimeAssemblyFilePath", nugetPath);
                    nugetPath = Path.ChangeExtension(nugetPath, ".dll");

                    if (!File.Exists(_officeRuntimeAssemblyPath) && HttpContext.Current != null)
                    {
                        _officeRuntimeAssemblyPath = HttpContext.Current.Request.MapPath("bin\\" + _officeRuntimeAssemblyPath);
                    }
                }
                return _officeRuntimeAssemblyPath;
            }
        }

        /// <summary>
        /// Path of the host runtime assembly, cached until Reconfigure. It defaults to
        /// GalreTo.Runtime.Office.ServiceHost.dll beside the office runtime assembly, and the
        /// attribute override and bin-folder mapping work as in OfficeRuntimeAssemblyFilePath.
        /// </summary>
        [Browsable(false)]
        public virtual string OfficeServiceHostRuntimeAssemblyFilePath
        {
            get
            {
                if (_officeServiceHostRuntimeAssemblyPath == null)
                {
                    string nugetPath = Path.Combine(Path.GetDirectoryName(new Uri(typeof(GalreTo.Runtime.Office.SharePoint.Lists.ListService).Assembly.CodeBase).LocalPath), "GalreTo.Runtime.Office.ServiceHost.dll");

                    _officeServiceHostRuntimeAssemblyPath = XmlUtilities.GetAttribute(this.Element, "officeServiceHostRuntimeAssemblyFilePath", nugetPath);

                    if (!File.Exists(_officeServiceHostRuntimeAssemblyPath) && HttpContext.Current != null)
                    {
                        _officeServiceHostRuntimeAssemblyPath = HttpContext.Current.Request.MapPath("bin\\" + _officeServiceHostRuntimeAssemblyPath);
                    }
                }
                return _officeServiceHostRuntimeAssemblyPath;
            }
        }

        /// <summary>
        /// Decides whether a node's generated field or list is read-only. A view property is
        /// read-only when marked so or when it wraps a binary large object. A model property is
        /// read-only when marked so, when it is a key or when it is a binary large object. Any
        /// other node, entities included, falls through to the producer readOnly attribute, which
        /// defaults to false.
        /// </summary>
        public virtual bool IsReadOnly(Node node)
        {
			if (node == null)
				throw new ArgumentNullException("node");

			ViewProperty vp = node as ViewProperty;
			if (vp != null)
			{
				if (vp.IsReadOnly)
					return true;
				if (vp.ProjectProperty != null && vp.ProjectProperty.IsBinaryLargeObject)
					return true;
			}

			GalreTo.Model.Property p = node as GalreTo.Model.Property;
			if (p != null)
			{
				if (p.IsReadOnly)
					return true;
				if (p.IsKey)
					return true;
				if (p.IsBinaryLargeObject)
				{
					return true;
				}
			}
			return XmlUtilities.GetAttribute(node.Element, "readOnly", ProducerNamespaceUri, false);
        }

        /// <summary>
        /// Returns the producer displayNameSnippet attribute formatted with the node as {0}, for
        /// emission as raw code. A view property without its own snippet falls back to its project
        /// property's snippet; any other node without one yields null, and so does a null node.
        /// </summary>
        public virtual string GetDisplayNameSnippet(Node node)
        {
            if (node == null)
                return null;

            string value = XmlUtilities.GetAttribute<string>(node.Element, "displayNameSnippet", ProducerNamespaceUri, null, null);
            if (string.IsNullOrEmpty(value))
            {
                ViewProperty vp = node as ViewProperty;
                if (vp != null)
                    return this.GetDisplayNameSnippet(vp.ProjectProperty);

                return null;
            }
            return string.Format(value, node);
        }
        
        /// <summary>
        /// Filters the entity's methods through IsAvailableMethod and keeps them in declaration
        /// order; the result can be empty but is never null.
        /// </summary>
        public virtual Method[] GetAvailableMethods(Entity entity)
        {
            if (entity == null) throw new ArgumentNullException("entity");

            ArrayList methodList = new ArrayList();
            foreach (Method m in entity.Methods)
            {
                if (this.IsAvailableMethod(m))
                    methodList.Add(m);
            }

            Method[] methods = new Method[methodList.Count];
            methodList.CopyTo(methods);
            return methods;
        }

        /// <summary>
        /// True only when the entity has exactly one key property and its CLR type is System.Int32.
        /// A composite key or a Guid key gives false, and then no ID column, Create, Load or
        /// SetPrimaryKey code is generated for it.
        /// </summary>
        public static bool HasCompatibleKeySet(Entity entity)
        {
            if (entity == null) throw new ArgumentNullException("entity");

            // An entity with no key properties, or with more than one, is not compatible.
            if (entity.KeyProperties.Count != 1)
                return false;

            if (entity.KeyProperties[0].ClrFullTypeName != typeof(int).FullName)
                return false;

            return true;
        }

        /// <summary>
        /// An entity is writable through the lists only when it has a single int key and is not
        /// marked read-only; otherwise its base list is generated with write blocked.
        /// </summary>
        public virtual bool CanBeUpdated(Entity entity)
        {
            if (entity == null) throw new ArgumentNullException("entity");

            if (!HasCompatibleKeySet(entity))
                return false;

            return !this.IsReadOnly(entity);
        }

        /// <summary>
        /// Computes a default and then lets the producer enabled attribute replace it entirely, so
        /// an attribute of true exposes even a method the rules reject.
        /// </summary>
        public virtual bool IsAvailableMethod(Method method)
        {
            if (method == null) throw new ArgumentNullException("method");

            bool isAvailableMethod = true;

            // By default only LoadAll, FindBy and FindByUid methods can become lists.
            if (method.MethodType != MethodType.LoadAll &&
                method.MethodType != MethodType.FindBy &&
                method.MethodType != MethodType.FindByUid)
                isAvailableMethod = false;

            // A FindByUid method qualifies only when it is static and returns the entity's set
            // type, because the generated GetData calls it statically and hands the result to
            // AddRows.
            if (method.MethodType == MethodType.FindByUid)
            {
                if ((method.MemberAttributes & MemberAttributes.Static) != MemberAttributes.Static)
                    isAvailableMethod = false;

                if (method.ReturnTypeName != method.Entity.Set.ClrFullTypeName)
                    isAvailableMethod = false;
            }

            // Methods hidden from the UI or disabled for this producer, snippet methods of
            // project-derived entities, and methods returning lightweight lists are all excluded.
            if (!method.UIEnabled || !this.IsEnabled(method) || 
                (method.IsSnippet && method.Entity.IsProjectDerived) ||
                method.ReturnsLightWeightList)
                isAvailableMethod = false;

            // When the set type was generated, the method must also have a generated CodeDOM
            // counterpart there; if no set type exists this check is skipped.
            CodeTypeDeclaration td = (CodeTypeDeclaration)this.ModelProducer.AllTypes[method.Entity.Set];
            if (td != null)
            {
                CodeMemberMethod fm = UserData.GetMethod(td, method);
                if (fm == null)
                    isAvailableMethod = false;
            }

            return XmlUtilities.GetAttribute(method.Element, "enabled", ProducerNamespaceUri, isAvailableMethod);
        }

        /// <summary>
        /// Declares the partial service-host type and gives it the same factory overrides as the
        /// main type. Produce calls this before CreateTypeConstructor, which relies on _serviceHost
        /// already being set.
        /// </summary>
        protected virtual void CreateServiceHost(CodeNamespace ns)
        {
            if (ns == null) throw new ArgumentNullException("ns");

            if (!this.MustProduceServiceHost)
                return;

            _serviceHost = new CodeTypeDeclaration(this.DefaultServiceHostTypeName);
            Helpers.AddGeneratedCodeAttribute(_serviceHost, this.ProductionFlags);
            _serviceHost.IsPartial = true;
            _serviceHost.BaseTypes.Add("GalreTo.Runtime.Office.ServiceHost.OfficeService");
            ns.Types.Add(_serviceHost);

            CreateOneTypeOverrides(_serviceHost);
        }

        /// <summary>
        /// Main generation pass; the order of the calls matters. The host must exist before the
        /// static constructors are created, the property references and base classes must exist
        /// before any registration or XmlInclude is added, and all entities are processed before
        /// DataPage is emitted.
        /// </summary>
        protected override void Produce(CodeCompileUnit unit, CodeNamespace ns)
        {
            // Raising each effective setting as a parameter value records what was actually used;
            // the host settings are raised only when a host is produced.
            this.RaiseParameterValue("MustProduceServiceHost", this.MustProduceServiceHost);
            if (this.MustProduceServiceHost)
            {
                this.RaiseParameterValue("MustDeployServiceHost", this.MustDeployServiceHost);
                this.RaiseParameterValue("ServiceHostTargetDirectory", this.ServiceHostTargetDirectory);
                this.RaiseParameterValue("ServiceHostExeSourceDirectory", this.ServiceHostExeSourceDirectory);
                this.RaiseParameterValue("ServiceHostTemplatesSourceDirectory", this.ServiceHostTemplatesSourceDirectory);

                this.RaiseParameterValue("OfficeServiceHostRuntimeAssemblyFilePath", this.OfficeServiceHostRuntimeAssemblyFilePath);
            }

            this.CreateServiceHost(ns);
            this.CreateTypeConstructor();
            this.CreateRuntimeInfo();

            this.CreateBaseClasses(unit, ns);

            // Adds the factory overrides to the main type, so the runtime creates the generated
            // BaseListAndView, BaseListCollection and BaseViewCollection types.
            CreateOneTypeOverrides(this.OneType);
			
            // Copying the types into a list and sorting it with CodeTypeDeclarationComparer fixes
            // the processing order instead of relying on the AllTypes enumeration order.
            List<CodeTypeDeclaration> types = new List<CodeTypeDeclaration>();

            foreach (CodeTypeDeclaration t in this.ModelProducer.AllTypes.Values)
            {
                types.Add(t);
            }
			
            types.Sort(new Helpers.CodeTypeDeclarationComparer());
			
            foreach (CodeTypeDeclaration type in types)
            {
                BaseType baseType = UserData.GetBaseType(type);

                if (!this.MustProduce(baseType))
                    continue;

                Enumeration enumeration = baseType as Enumeration;
                // Flag enumerations only need mapping tables; nothing else is generated for them.
                if (enumeration != null && enumeration.IsFlags)
                {
                    CreateEnumFlagMappings(unit, ns, enumeration);
                    continue;
                }

                Set set = baseType as Set;
                // Only sets whose item entity is persistent produce lists; other sets and types
                // are ignored.
                if (set != null && set.ItemEntity.IsPersistent)
                {
                    CodeTypeDeclaration baseList = this.CreateBaseListType(unit, ns, set.ItemEntity);

                    foreach (CodeTypeMember member in type.Members)
                    {
                        // Each public method of the generated set type that maps to a model
                        // method, and does not return a lightweight list, is a candidate for a
                        // List_ type.
                        CodeMemberMethod m = member as CodeMemberMethod;
                        if (m != null && CodeDomUtilities.IsPublic(m.Attributes))
                        {
                            Method modelMethod = UserData.GetMethod(m);
                            if (modelMethod != null && !modelMethod.ReturnsLightWeightList)
                            {
                                CodeMemberMethod page = UserData.GetPageMethod(type, modelMethod);
                                // The paged variant of a method is skipped, so each model method
                                // yields one list type from its non-paged form, and only when
                                // IsAvailableMethod accepts it.
                                if (!ReferenceEquals(page, m) && this.IsAvailableMethod(modelMethod))
                                {
                                    this.CreateListType(unit, ns, baseList, m, modelMethod);
                                }
                            }
                        }
                    }

                    // All enabled views of the entity are scanned for show-field properties before
                    // any of its view types is generated, so IsShowFieldProperty already knows the
                    // show-field targets recorded for this entity and for entities processed
                    // earlier.
                    foreach (View v in set.ItemEntity.Views)
                    {
                        if (v.UIEnabled && this.IsEnabled(v))
                        {
                            CreateShowFieldProperties(v);
                        }
                    }

                    foreach (View v in set.ItemEntity.Views)
                    {
                        if (v.UIEnabled && this.IsEnabled(v))
                        {
                            this.CreateViewType(unit, ns, v);
                        }
                    }
                }
            }

            // Emitted after all lists and views so its constructor's instantiation of the main
            // type comes after every registration has been added.
            this.CreateDataPageType(unit, ns);
        }

        /// <summary>
        /// Deploys the web service through the base class, then the optional host, which is skipped
        /// unless MustDeployServiceHost is true.
        /// </summary>
        protected override void DeployWebService()
        {
            base.DeployWebService();

            this.DeployServiceHost();
        }

        /// <summary>
        /// Creates the host folder and copies into it the host executable, the core, web and office
        /// host runtime assemblies, the model files, the generated assembly and finally the
        /// template files.
        /// </summary>
        protected virtual void DeployServiceHost()
        {
            if (!this.MustDeployServiceHost)
                return;

            CreateDirectory(this.ServiceHostTargetDirectory, this);
            this.CopyAssemblyFile(Path.Combine(this.ServiceHostExeSourceDirectory, "GalreTo.Runtime.ServiceHost.exe"), this.ServiceHostTargetDirectory);
            this.CopyAssemblyFile(this.RuntimeAssemblyPath, this.ServiceHostTargetDirectory);
            this.CopyAssemblyFile(this.WebRuntimeAssemblyFilePath, this.ServiceHostTargetDirectory);
            this.CopyAssemblyFile(this.OfficeServiceHostRuntimeAssemblyFilePath, this.ServiceHostTargetDirectory);

            this.DoCopyModelFiles(this.ServiceHostTargetDirectory);
            this.CopyDll(this.OutputName, this.ServiceHostTargetDirectory);

            CopyAllFiles(this, this.ServiceHostTargetDirectory, this.ServiceHostTemplatesSourceDirectory, false, true, this.ProductionCulture, null, null);
        }

        /// <summary>
        /// Generates two Hashtable subclasses for a flag enumeration: a forward table from value
        /// name to localized display text, and a reverse table from display text back to value
        /// name. Both are registered in ListService.Mappings from the static constructors.
        /// </summary>
        private void CreateEnumFlagMappings(CodeCompileUnit unit, CodeNamespace ns, Enumeration enumeration)
        {
            CodeTypeDeclaration type;
            CodeConstructor ctor;

            type = new CodeTypeDeclaration(ConvertUtilities.GetValidIdentifier(enumeration.Name + "_mappings"));
            Helpers.AddGeneratedCodeAttribute(type, this.ProductionFlags);
            type.IsPartial = true;
            type.BaseTypes.Add(typeof(Hashtable));
            ns.Types.Add(type);

            // The forward table is keyed by the enumeration's CLR full name, which is the key that
            // the generated GetFlagsMappings calls in row code pass.
            _typeConstructor.Statements.Add(new CodeMethodInvokeExpression(
                _mappingsProperty,
                "Add",
                CodeDomUtilities.CreateCodePrimitiveExpression(enumeration.ClrFullTypeName),
                new CodeObjectCreateExpression(type.Name)));

            if (_serviceHostTypeConstructor != null)
                _serviceHostTypeConstructor.Statements.Add(new CodeMethodInvokeExpression(
                    _mappingsProperty,
                    "Add",
                    CodeDomUtilities.CreateCodePrimitiveExpression(enumeration.ClrFullTypeName),
                    new CodeObjectCreateExpression(type.Name)));

            ctor = new CodeConstructor();
            ctor.Attributes = MemberAttributes.Public | MemberAttributes.Final;
            type.Members.Add(ctor);

            // Each value adds its name with a localized display string, falling back to the
            // decamelized value name when no localized text exists.
            foreach (EnumerationValue value in enumeration.Values)
            {
                ctor.Statements.Add(new CodeMethodInvokeExpression(
                    new CodeThisReferenceExpression(),
                    "Add",
                    CodeDomUtilities.CreateCodePrimitiveExpression(value.Name),
                    CodeDomLocal.CreateGetStringWithDefaultExpression(this.ModelProducer, value.ModelUniqueId, ConvertUtilities.Decamelize(value.Name))));
            }





            // Reverse table, filled with the same pairs swapped so the display text entered in a
            // list can be turned back into a value name.
            type = new CodeTypeDeclaration(ConvertUtilities.GetValidIdentifier(enumeration.Name + "_reverse_mappings"));
            Helpers.AddGeneratedCodeAttribute(type, this.ProductionFlags);
            type.IsPartial = true;
            type.BaseTypes.Add(typeof(Hashtable));
            ns.Types.Add(type);

            // Registered under the CLR full name prefixed with '!' so it does not collide with the
            // forward table; for example the keys are Sample.Colors and !Sample.Colors.
            _typeConstructor.Statements.Add(new CodeMethodInvokeExpression(
                _mappingsProperty,
                "Add",
                CodeDomUtilities.CreateCodePrimitiveExpression('!' + enumeration.ClrFullTypeName),
                new CodeObjectCreateExpression(type.Name)));

            if (_serviceHostTypeConstructor != null)
                _serviceHostTypeConstructor.Statements.Add(new CodeMethodInvokeExpression(
                    _mappingsProperty,
                    "Add",
                    CodeDomUtilities.CreateCodePrimitiveExpression('!' + enumeration.ClrFullTypeName),
                    new CodeObjectCreateExpression(type.Name)));

            ctor = new CodeConstructor();
            ctor.Attributes = MemberAttributes.Public | MemberAttributes.Final;
            type.Members.Add(ctor);

            // Entries are added with the localized text as key; two values sharing the same text
            // in a culture would collide here.
            foreach (EnumerationValue value in enumeration.Values)
            {
                ctor.Statements.Add(new CodeMethodInvokeExpression(
                    new CodeThisReferenceExpression(),
                    "Add",
                    CodeDomLocal.CreateGetStringWithDefaultExpression(this.ModelProducer, value.ModelUniqueId, ConvertUtilities.Decamelize(value.Name)),
                    CodeDomUtilities.CreateCodePrimitiveExpression(value.Name)));
            }
        }

        /// <summary>
        /// Adds a static constructor to the main type and, only when a host type exists, another
        /// one to it; every later registration is written to both.
        /// </summary>
        private void CreateTypeConstructor()
        {
            _typeConstructor = new CodeTypeConstructor();
            this.OneType.Members.Add(_typeConstructor);
            if (_serviceHost != null)
            {
                _serviceHostTypeConstructor = new CodeTypeConstructor();
                _serviceHost.Members.Add(_serviceHostTypeConstructor);
            }
        }

        /// <summary>
        /// Adds the office runtime assembly, and when a host is produced the host runtime assembly,
        /// so the generated code compiles against ListService and OfficeService. It returns false
        /// at once if the base references fail.
        /// </summary>
        protected override bool AddCompilationReferences()
        {
            if (!base.AddCompilationReferences())
                return false;

            this.AddReferencedAssembly(this.OfficeRuntimeAssemblyFilePath);
            if (this.MustProduceServiceHost)
                this.AddReferencedAssembly(this.OfficeServiceHostRuntimeAssemblyFilePath);

            return true;
        }

        /// <summary>
        /// Besides the base model files, each target folder receives the office runtime assembly
        /// the generated code depends on.
        /// </summary>
        protected override void DoCopyModelFiles(string targetDirectory)
        {
            base.DoCopyModelFiles(targetDirectory);
            CopyAssemblyFile(this.OfficeRuntimeAssemblyFilePath, targetDirectory);
        }

        /// <summary>
        /// After the base copy, every resolved web site template folder is copied into the target
        /// as well, using the producer's skip-on-error, source-check, culture and extension
        /// settings.
        /// </summary>
        public override void CopyAllFiles(string target, string source, bool checkSource)
        {
            base.CopyAllFiles(target, source, checkSource);
            foreach (string sd in this.WebSiteFullSourceDirectories)
            {
                CopyAllFiles(this, target, sd, this.MustSkipFileCopyOnError, this.MustCheckSourceDirectory, this.ProductionCulture, this.Application, this.SkipExtensions);
            }
        }

        /// <summary>
        /// Emits a DataPage type derived from the runtime DataPage class, with a public
        /// constructor.
        /// </summary>
        private void CreateDataPageType(CodeCompileUnit unit, CodeNamespace ns)
        {
            CodeConstructor ctor;

            _dataPage = CodeDomBaseProducer.CreatePageType(this.ModelProducer, typeof(DataPage), "DataPage");
            ns.Types.Add(_dataPage);

            ctor = new CodeConstructor();
            ctor.Attributes = MemberAttributes.Public;
            _dataPage.Members.Add(ctor);

            // Creating an instance of the main type inside the constructor forces its static
            // constructor to run, so every list, view and mapping registration is in place before
            // the page is used.
            ctor.Statements.Add(new CodeVariableDeclarationStatement(this.OneType.Name, "lists", new CodeObjectCreateExpression(this.OneType.Name)));
        }

        /// <summary>
        /// Adds the three factory overrides, each returning a new instance of the matching
        /// generated base type. It is static so the same members can go on both the main type and
        /// the host type.
        /// </summary>
        private static void CreateOneTypeOverrides(CodeTypeDeclaration type)
        {
            CodeMemberMethod createListAndView = new CodeMemberMethod();
            UserData.SetShouldTrace(createListAndView, false); // don't trace internal plumbing extensibility point
            createListAndView.Name = "CreateListAndView";
            createListAndView.Attributes = MemberAttributes.Family | MemberAttributes.Override | MemberAttributes.Overloaded;
            createListAndView.ReturnType = new CodeTypeReference(typeof(GalreTo.Runtime.Office.SharePoint.Lists.IListAndView));
            createListAndView.Statements.Add(new CodeMethodReturnStatement(new CodeObjectCreateExpression("BaseListAndView")));
            type.Members.Add(createListAndView);

            CodeMemberMethod createListCollection = new CodeMemberMethod();
            createListCollection.Name = "CreateListCollection";
            createListCollection.Attributes = MemberAttributes.Family | MemberAttributes.Override | MemberAttributes.Overloaded;
            createListCollection.ReturnType = new CodeTypeReference(typeof(GalreTo.Runtime.Office.SharePoint.Lists.IListCollection));
            createListCollection.Statements.Add(new CodeMethodReturnStatement(new CodeObjectCreateExpression("BaseListCollection")));
            type.Members.Add(createListCollection);

            CodeMemberMethod createViewCollection = new CodeMemberMethod();
            createViewCollection.Name = "CreateViewCollection";
            createViewCollection.Attributes = MemberAttributes.Family | MemberAttributes.Override | MemberAttributes.Overloaded;
            createViewCollection.ReturnType = new CodeTypeReference(typeof(GalreTo.Runtime.Office.SharePoint.Lists.IViewCollection));
            createViewCollection.Statements.Add(new CodeMethodReturnStatement(new CodeObjectCreateExpression("BaseViewCollection")));
            type.Members.Add(createViewCollection);
        }

        /// <summary>
        /// Builds View_ + entity CLR full name + _ + view name and passes it through
        /// GetValidIdentifier; CreateViewType and CreateListType both use it, so a default-view
        /// registration names the same type the view pass emits.
        /// </summary>
        public static string GetViewTypeName(View view)
        {
            if (view == null) throw new ArgumentNullException("view");

            return ConvertUtilities.GetValidIdentifier("View_" + view.Entity.ClrFullTypeName + "_" + view.Name);
        }

        /// <summary>
        /// True when the view property wraps a model property recorded by
        /// CreateShowFieldProperties; computed view properties without a model property are never
        /// show fields.
        /// </summary>
        public virtual bool IsShowFieldProperty(ViewProperty property)
        {
            if (property == null) throw new ArgumentNullException("property");

            if (property.ProjectProperty == null)
                return false;

            return _showFieldProperties.ContainsKey(property.ProjectProperty);
        }

        /// <summary>
        /// For each included entity-typed view property, records the property of the related entity
        /// that its lookup displays, so view rows for that related entity evaluate it through
        /// XmlNodeSerializer.
        /// </summary>
        private void CreateShowFieldProperties(View view)
        {
            foreach (ViewProperty viewProperty in view.Properties)
            {
                if (this.IncludeProperty(viewProperty.ProjectProperty) && viewProperty.ProjectProperty != null && viewProperty.ProjectProperty.IsEntity)
                {
                    GalreTo.Model.Property showFieldProperty = ListProducer.GetShowFieldProperty(viewProperty.ProjectProperty);
                    _showFieldProperties[showFieldProperty] = null;
                }
            }
        }

        private void ConstructViewType(View view, CodeTypeDeclaration type, CodeConstructor ctor)
        {
            // Default display name built from ServiceHostTableFormat, for example Customer -
            // Summary for view Summary of entity Customer.
            string defaultDisplayName = string.Format(this.ProductionCulture.CultureInfo, this.ServiceHostTableFormat, view.Entity.Name, view.Name);

            // PermanentModelId
            ctor.Statements.Add(new CodeAssignStatement(
                new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "Name"),
                CodeDomUtilities.CreateCodePrimitiveExpression(view.PermanentModelId.ToString("B"))));

            // A display-name snippet is emitted as raw code; otherwise the DisplayName attribute,
            // or the formatted default, is emitted as a literal.
            string displayNameSnippet = this.GetDisplayNameSnippet(view);

            if (displayNameSnippet == null)
                ctor.Statements.Add(new CodeAssignStatement(
                    new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "DisplayName"),
                    CodeDomUtilities.CreateCodePrimitiveExpression(this.GetAttributeValue<string>(view, "DisplayName", defaultDisplayName))));
            else
                ctor.Statements.Add(new CodeAssignStatement(
                    new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "DisplayName"),
                    new CodeSnippetExpression(displayNameSnippet)));
        }

        /// <summary>
        /// Emits a View_ type derived from BaseView, registers it and generates its constructor and
        /// its SetRowValues override, which copies one entity's values into a row keyed by field
        /// name.
        /// </summary>
        private void CreateViewType(CodeCompileUnit unit, CodeNamespace ns, View view)
        {
            CodeTypeDeclaration type;
            CodeConstructor ctor;

            type = new CodeTypeDeclaration(ListProducer.GetViewTypeName(view));
            Helpers.AddGeneratedCodeAttribute(type, this.ProductionFlags);
            type.IsPartial = true;
            type.BaseTypes.Add("BaseView");
            ns.Types.Add(type);

            // The XmlInclude attributes on BaseView and BaseViewCollection let XML serialization
            // handle instances of this derived view type.
            _baseView.CustomAttributes.Add(new CodeAttributeDeclaration(
                typeof(XmlIncludeAttribute).FullName,
                new CodeAttributeArgument(new CodeTypeOfExpression(type.Name))));

            _baseViewCollection.CustomAttributes.Add(new CodeAttributeDeclaration(
                typeof(XmlIncludeAttribute).FullName,
                new CodeAttributeArgument(new CodeTypeOfExpression(type.Name))));

            // Registered in ListService.Views under the view's braced permanent GUID, and mirrored
            // on the host when one exists.
            _typeConstructor.Statements.Add(new CodeMethodInvokeExpression(
                _viewsProperty,
                "Add",
                CodeDomUtilities.CreateCodePrimitiveExpression(view.PermanentModelId.ToString("B")),
                new CodeObjectCreateExpression(type.Name)));

            if (_serviceHostTypeConstructor != null)
                _serviceHostTypeConstructor.Statements.Add(new CodeMethodInvokeExpression(
                    _viewsProperty,
                    "Add",
                    CodeDomUtilities.CreateCodePrimitiveExpression(view.PermanentModelId.ToString("B")),
                    new CodeObjectCreateExpression(type.Name)));

            ctor = new CodeConstructor();
            ctor.Attributes = MemberAttributes.Public;
            type.Members.Add(ctor);
            this.ConstructViewType(view, type, ctor);

            CodeMemberMethod setRowValues;
            setRowValues = new CodeMemberMethod();
            setRowValues.Name = "SetRowValues";
            setRowValues.Attributes = MemberAttributes.Public | MemberAttributes.Override | MemberAttributes.Overloaded;
            setRowValues.Parameters.Add(new CodeParameterDeclarationExpression(typeof(IGalreToEntity), "entity"));
            setRowValues.Parameters.Add(new CodeParameterDeclarationExpression(typeof(Row), "row"));
            type.Members.Add(setRowValues);
            // The incoming entity is cast to the concrete entity type once, into a local named
            // after the entity parameter name that all later value expressions reference.
            setRowValues.Statements.Add(new CodeVariableDeclarationStatement(view.Entity.ClrFullTypeName, view.Entity.ParameterName, new CodeCastExpression(view.Entity.ClrFullTypeName, new CodeArgumentReferenceExpression("entity"))));

            // Each lookup takes the previous result as its default, so an attribute on the project
            // wins over one on the entity, which wins over one on the view. The per-property
            // lookups below then refine these values again.
            int binaryMaxLength = XmlUtilities.GetAttribute(view.Element, "binaryMaxLength", ProducerNamespaceUri, DefaultBinaryMaxLength, null);
            binaryMaxLength = XmlUtilities.GetAttribute(view.Entity.Element, "binaryMaxLength", ProducerNamespaceUri, binaryMaxLength, null);
            binaryMaxLength = XmlUtilities.GetAttribute(view.Project.Element, "binaryMaxLength", ProducerNamespaceUri, binaryMaxLength, null);
            string binaryFormat = XmlUtilities.GetAttribute<string>(view.Element, "binaryFormat", ProducerNamespaceUri, DefaultBinaryFormat, null);
            binaryFormat = XmlUtilities.GetAttribute<string>(view.Entity.Element, "binaryFormat", ProducerNamespaceUri, binaryFormat, null);
            binaryFormat = XmlUtilities.GetAttribute<string>(view.Project.Element, "binaryFormat", ProducerNamespaceUri, binaryFormat, null);

            int n = 0;
            // Excluded properties are skipped, and each remaining property gets a field reference
            // in the constructor plus one row assignment.
            foreach (ViewProperty vp in view.Properties)
            {
                if (IncludeProperty(vp.ProjectProperty))
                {
                    // Once the count of included properties passes MaxViewProperties, a warning is
                    // raised and the remaining properties are left out of the view.
                    if (n == this.MaxViewProperties + 1)
                    {
                        this.Producer.OnInstanceProduction(this, ProductionEventArgs.CreateWarningEvent("View '" + view.Name + "' of entity '" + view.Entity.ClrFullTypeName + "' has more than 255 properties.", this.DisplayName));
                        break;
                    }
                    n++;

                    // Default row key; the entity-typed branch replaces it with GetFieldName so
                    // the key matches the lookup field's name.
                    string field = "cf_" + vp.Name;
                    this.CreateFieldRefDefinition(ctor, ctor.Statements, vp);

                    CodeExpression r = null;
                    if (vp.ProjectProperty != null)
                    {
                        // A reference to another entity is written as that entity's display value,
                        // read through XmlNodeSerializer.Evaluate with the show-field property's
                        // name, type and default.
                        if (vp.ProjectProperty.IsEntity)
                        {
                            GalreTo.Model.Property displayProperty = ListProducer.GetShowFieldProperty(vp.ProjectProperty);
                            field = GetFieldName(vp);
                            r = new CodeMethodInvokeExpression(
                                new CodeTypeReferenceExpression(typeof(XmlNodeSerializer)),
                                "Evaluate",
                                new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(view.Entity.ParameterName), vp.ProjectProperty.Name),
                                new CodePrimitiveExpression("EntityKey"),
                                CodeDomUtilities.CreateCodePrimitiveExpression(displayProperty.Name),
                                new CodeTypeOfExpression(Helpers.NormalizeTypeName(this.LanguageCode, displayProperty.ClrFullTypeName)),
                                Helpers.GetDefaultValue(this.ModelProducer, displayProperty));
                        }
                        else
                        {
                            GalreTo.Model.Enumeration pe = vp.ProjectProperty.ProjectEnumeration;
                            // A flag enumeration is converted through View.GetFlags, using the
                            // forward mapping table registered for that enumeration.
                            if (pe != null && pe.IsFlags)
                            {
                                r = new CodeMethodInvokeExpression(
                                    new CodeTypeReferenceExpression(typeof(GalreTo.Runtime.Office.SharePoint.Lists.View)),
                                    "GetFlags",
                                    new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(view.Entity.ParameterName), vp.ProjectProperty.Name),
                                    new CodeMethodInvokeExpression(
                                        new CodeTypeReferenceExpression(this.OneType.Name),
                                        "GetFlagsMappings",
                                        CodeDomUtilities.CreateCodePrimitiveExpression(pe.ClrFullTypeName)));
                            }
                            else
                            {
                                // A string entity-display property, or a property some lookup
                                // shows, is read through XmlNodeSerializer.Evaluate on its view
                                // expression, which the comment below requires to be a string.
                                if (vp.IsEntityDisplay && (string.Compare(vp.ClrFullTypeName, typeof(string).FullName)==0) || IsShowFieldProperty(vp))
                                {
                                    // LookupField, has to be a string
                                    r = new CodeMethodInvokeExpression(
                                        new CodeTypeReferenceExpression(typeof(XmlNodeSerializer)),
                                        "Evaluate",
                                        new CodeVariableReferenceExpression(view.Entity.ParameterName),
                                        CodeDomUtilities.CreateCodePrimitiveExpression(vp.Expression),
                                        new CodeTypeOfExpression(Helpers.NormalizeTypeName(this.LanguageCode, vp.ClrFullTypeName)),
                                        Helpers.GetDefaultValue(this.ModelProducer, vp));
                                }
                                else
                                {
                                    // A custom evaluateExpression on the view property, or else on
                                    // its model property, replaces the generated read entirely.
                                    string expression = XmlUtilities.GetAttribute<string>(vp.Element, "evaluateExpression", ProducerNamespaceUri, null, null);
                                    if (expression == null)
                                        expression = XmlUtilities.GetAttribute<string>(vp.ProjectProperty.Element, "evaluateExpression", ProducerNamespaceUri, null, null);

                                    if (string.IsNullOrEmpty(expression))
                                    {
                                        // Binary values are rendered by EvaluateBinary with a
                                        // length and format refined per property: the model
                                        // property's attribute first, then the view property's
                                        // attribute, which wins.
                                        if (vp.UIType == UIType.Binary)
                                        {
                                            int binaryMaxLength2 = XmlUtilities.GetAttribute(vp.ProjectProperty.Element, "binaryMaxLength", ProducerNamespaceUri, binaryMaxLength, null);
                                            binaryMaxLength2 = XmlUtilities.GetAttribute(vp.Element, "binaryMaxLength", ProducerNamespaceUri, binaryMaxLength2, null);

                                            // A zero or negative length resolved from the
                                            // attributes falls back to 16.
                                            if (binaryMaxLength2<=0)
                                                binaryMaxLength2 = DefaultBinaryMaxLength;

                                            string binaryFormat2 = XmlUtilities.GetAttribute<string>(vp.ProjectProperty.Element, "binaryFormat", ProducerNamespaceUri, binaryFormat, null);
                                            binaryFormat2 = XmlUtilities.GetAttribute<string>(vp.Element, "binaryFormat", ProducerNamespaceUri, binaryFormat2, null);

                                            r = new CodeMethodInvokeExpression(
                                                new CodeTypeReferenceExpression(typeof(XmlNodeSerializer)),
                                                "EvaluateBinary",
                                                new CodeVariableReferenceExpression(view.Entity.ParameterName),
                                                CodeDomUtilities.CreateCodePrimitiveExpression(vp.Expression),
                                                new CodePrimitiveExpression(binaryMaxLength2),
                                                new CodePrimitiveExpression(binaryFormat2)
                                                );
                                        }
                                        else
                                        {
											// Plain properties are read directly from the typed
											// entity local.
											r = new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(view.Entity.ParameterName), vp.ProjectProperty.Name);
                                        }
                                    }
                                    else
                                    {
                                        // Placeholders: {0} entity parameter name, {1} property
                                        // name, {2} view property, {3} model property; for example
                                        // {0}.{1}.ToUpper() on entity parameter customer and
                                        // property Name becomes customer.Name.ToUpper().
                                        expression = string.Format(expression, view.Entity.ParameterName, vp.ProjectProperty.Name, vp, vp.ProjectProperty);
                                        r = new CodeSnippetExpression(expression);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Computed view properties, with no model property, are evaluated at run
                        // time from their expression with a typed default.
                        r = new CodeMethodInvokeExpression(
                            new CodeTypeReferenceExpression(typeof(ConvertUtilities)),
                            "Evaluate",
                            new CodeVariableReferenceExpression(view.Entity.ParameterName),
                            CodeDomUtilities.CreateCodePrimitiveExpression(vp.Expression),
                            new CodeTypeOfExpression(Helpers.NormalizeTypeName(this.LanguageCode, vp.ClrFullTypeName)),
                            Helpers.GetDefaultValue(this.ModelProducer, vp));
                    }

                    // Writes row.Values[field] = value, one assignment per included view property.
                    setRowValues.Statements.Add(new CodeAssignStatement(
                        new CodeIndexerExpression(
                        new CodePropertyReferenceExpression(
                        new CodeVariableReferenceExpression("row"),
                        "Values"),
                        CodeDomUtilities.CreateCodePrimitiveExpression(field)),
                        r));
                }
            }

            // When the entity has an attachments property, the row evaluates attachments from that
            // property by name.
            GalreTo.Model.Property attachmentsProperty = GetAttachmentsProperty(view.Entity);
            if (attachmentsProperty != null)
            {
                setRowValues.Statements.Add(new CodeMethodInvokeExpression(
                    new CodeVariableReferenceExpression("row"),
                    "EvaluateAttachments",
                    new CodeVariableReferenceExpression(view.Entity.ParameterName),
                    new CodePrimitiveExpression(attachmentsProperty.Name)));
            }

            CodeTypeDeclaration entityType = (CodeTypeDeclaration)this.ModelProducer.AllTypes[view.Entity];

            // Row version and entity state, when the generated entity type exposes them, go into
            // the fixed keys cf_RowVersion and cf_EntityState.
            PropertyDefinition rowVersionProperty = UserData.GetRowVersionProperty(entityType);
            if (rowVersionProperty != null)
            {
                setRowValues.Statements.Add(new CodeAssignStatement(
                    new CodeIndexerExpression(
                    new CodePropertyReferenceExpression(
                    new CodeVariableReferenceExpression("row"),
                    "Values"),
                    CodeDomUtilities.CreateCodePrimitiveExpression("cf_RowVersion")),
                    new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(view.Entity.ParameterName), rowVersionProperty.PropertyGet.Name)));
            }

            PropertyDefinition entityStateProperty = UserData.GetEntityStateProperty(entityType);
            if (entityStateProperty != null)
            {
                setRowValues.Statements.Add(new CodeAssignStatement(
                    new CodeIndexerExpression(
                    new CodePropertyReferenceExpression(
                    new CodeVariableReferenceExpression("row"),
                    "Values"),
                    CodeDomUtilities.CreateCodePrimitiveExpression("cf_EntityState")),
                    new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(view.Entity.ParameterName), entityStateProperty.PropertyGet.Name)));
            }

            // Only entities with a single int key get an ID column, filled from that key.
            if (ListProducer.HasCompatibleKeySet(view.Entity))
            {
                setRowValues.Statements.Add(new CodeAssignStatement(
                    new CodeIndexerExpression(
                    new CodePropertyReferenceExpression(
                    new CodeVariableReferenceExpression("row"),
                    "Values"),
                    CodeDomUtilities.CreateCodePrimitiveExpression("ID")),
                    new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(view.Entity.ParameterName), view.Entity.KeyProperties[0].Name)));
            }
        }

        /// <summary>
        /// Emits Create(fields), which builds a new entity with its default constructor, fills it
        /// through the runtime LoadFields from the field dictionary, and returns it.
        /// </summary>
        private CodeMemberMethod CreateCreateMethod(Entity entity)
        {
            CodeMemberMethod create;
            create = new CodeMemberMethod();
            create.Name = "Create";
            create.Attributes = MemberAttributes.Public | MemberAttributes.Override | MemberAttributes.Overloaded;
            create.Parameters.Add(new CodeParameterDeclarationExpression(typeof(IDictionary), "fields"));
            create.ReturnType = new CodeTypeReference(typeof(IGalreToEntity));

            CodeTypeDeclaration entityType = (CodeTypeDeclaration)this.ModelProducer.AllTypes[entity];
            CodeMemberMethod method = UserData.GetMethod(entityType, entity.LoadByKeyMethod);

            // GetUniqueVariable picks a local name that does not clash with anything else in the
            // method.
            CodeVariableDeclarationStatement e = CodeDomUtilities.GetUniqueVariable(create, entity.ClrFullTypeName, entity.ParameterName, new CodeObjectCreateExpression(new CodeTypeReference(entity.ClrFullTypeName)));
            create.Statements.Add(e);

            create.Statements.Add(new CodeMethodInvokeExpression(
                new CodeThisReferenceExpression(),
                "LoadFields",
                new CodeVariableReferenceExpression(e.Name),
                new CodeArgumentReferenceExpression("fields")));

            create.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(e.Name)));

            return create;
        }

        /// <summary>
        /// Emits Load(fields), which reads fields["ID"], converts it to the type of the first
        /// parameter of LoadByKey, loads the entity, returns null when it is not found, and
        /// otherwise applies the fields and returns it. It is only generated for entities that
        /// CanBeUpdated accepts, so the key is a single int.
        /// </summary>
        protected virtual CodeMemberMethod CreateLoadMethod(Entity entity)
        {
            CodeMemberMethod load;
            load = new CodeMemberMethod();
            load.Name = "Load";
            load.Attributes = MemberAttributes.Public | MemberAttributes.Override | MemberAttributes.Overloaded;
            load.Parameters.Add(new CodeParameterDeclarationExpression(typeof(IDictionary), "fields"));
            load.ReturnType = new CodeTypeReference(typeof(IGalreToEntity));

            CodeTypeDeclaration entityType = (CodeTypeDeclaration)this.ModelProducer.AllTypes[entity];
            CodeMemberMethod method = UserData.GetMethod(entityType, entity.LoadByKeyMethod);

            // The model parameter behind the generated LoadByKey parameter is needed for type
            // conversion; its absence is an internal error, reported with entity, method and
            // parameter names.
            CodeParameterDeclarationExpression parameter = method.Parameters[0];
            MethodParameter modelParameter = UserData.GetParameter(parameter);
            if (modelParameter == null)
                throw new GalreTo.Model.Common.CodeFluentInternalException("entity=" + entity.ClrFullTypeName + ", method=" + load.Name + ", parameter=" + parameter.Name);
            CodeExpression keyValue = Helpers.CreateChangeType(this.ModelProducer, modelParameter, new CodeIndexerExpression(new CodeArgumentReferenceExpression("fields"), CodeDomUtilities.CreateCodePrimitiveExpression("ID")), new CodeDomEntity.TranslateClrFullTypeNameCallback(CodeDomEntity.TranslateClrFullTypeName));

            CodeVariableDeclarationStatement e = CodeDomUtilities.GetUniqueVariable(load, entity.ClrFullTypeName, entity.ParameterName, new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(entity.ClrFullTypeName), entity.LoadByKeyMethod.Name, keyValue));
            load.Statements.Add(e);

            // A missing record yields null rather than a call to LoadFields on null.
            CodeConditionStatement cs = new CodeConditionStatement();
            cs.Condition = new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression(e.Name), CodeBinaryOperatorType.IdentityEquality, CodeDomUtilities.CreateCodePrimitiveExpression(null));
            cs.TrueStatements.Add(new CodeMethodReturnStatement(CodeDomUtilities.CreateCodePrimitiveExpression(null)));
            load.Statements.Add(cs);

            load.Statements.Add(new CodeMethodInvokeExpression(
                new CodeThisReferenceExpression(),
                "LoadFields",
                new CodeVariableReferenceExpression(e.Name),
                new CodeArgumentReferenceExpression("fields")));

            load.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(e.Name)));

            return load;
        }

        /// <summary>
        /// Emits SetPrimaryKey(entity, value), which converts value to the single key property's
        /// type and assigns it to the cast entity.
        /// </summary>
        private CodeMemberMethod CreateSetPrimaryKey(Entity entity)
        {
            CodeMemberMethod create;
            create = new CodeMemberMethod();
            create.Name = "SetPrimaryKey";
            create.Attributes = MemberAttributes.Public | MemberAttributes.Override | MemberAttributes.Overloaded;
            create.Parameters.Add(new CodeParameterDeclarationExpression(typeof(IGalreToEntity), "entity"));
            create.Parameters.Add(new CodeParameterDeclarationExpression(typeof(object), "value"));
            create.Statements.Add(new CodeAssignStatement(
                new CodePropertyReferenceExpression(new CodeCastExpression(entity.ClrFullTypeName, new CodeArgumentReferenceExpression("entity")), entity.KeyProperties[0].Name),
                Helpers.CreateChangeType(this.ModelProducer, entity.KeyProperties[0], new CodeArgumentReferenceExpression("value"), new CodeDomEntity.TranslateClrFullTypeNameCallback(CodeDomEntity.TranslateClrFullTypeName))));
            return create;
        }

        private void ConstructListType(Method method, CodeTypeDeclaration type, CodeConstructor ctor)
        {
            // Default title built from ServiceHostTableFormat with entity and method names, for
            // example Customer - LoadAll; a producer title attribute replaces it.
            string defaultTitle = string.Format(this.ProductionCulture.CultureInfo, this.ServiceHostTableFormat, method.Entity.Name, method.Name);

            ctor.Statements.Add(new CodeAssignStatement(
                new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "Title"),
                CodeDomUtilities.CreateCodePrimitiveExpression(this.GetAttributeValue<string>(method, "title", defaultTitle))));

            // PermanentModelId
            ctor.Statements.Add(new CodeAssignStatement(
                new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "Name"),
                CodeDomUtilities.CreateCodePrimitiveExpression(method.PermanentModelId.ToString("B"))));

            // Name and ID are both the method's braced permanent GUID, which is also the key used
            // to register the list and the value that lookup fields store in List.
            ctor.Statements.Add(new CodeAssignStatement(
                new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "ID"),
                CodeDomUtilities.CreateCodePrimitiveExpression(method.PermanentModelId.ToString("B"))));

            // Methods without parameters are flagged so the runtime knows no parameter values are
            // needed.
            if (method.Parameters.Count == 0)
            {
                ctor.Statements.Add(new CodeAssignStatement(
                    new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "NoParameters"),
                    CodeDomUtilities.CreateCodePrimitiveExpression(true)));
            }
        }

        /// <summary>
        /// Emits a List_ type for one set method, derived from the entity's BaseList_ type. It
        /// registers the list, and the entity's default view when it is UI-enabled, and generates
        /// GetFlagsReverseMappings and GetData overrides.
        /// </summary>
        private void CreateListType(CodeCompileUnit unit, CodeNamespace ns, CodeTypeDeclaration baseList, CodeMemberMethod method, Method modelMethod)
        {
            CodeTypeDeclaration listType;

            string typeName = "List_" + modelMethod.Entity.ClrFullTypeName + "_" + method.Name;
            // A second method with the same entity and name, such as an overload, gets its GUID in
            // N format (32 hex digits without hyphens) appended; the name is recorded either way.
            if (_listTypeNames.ContainsKey(typeName))
                typeName += modelMethod.PermanentModelId.ToString("N");
            _listTypeNames.Add(typeName, null);

            listType = new CodeTypeDeclaration(ConvertUtilities.GetValidIdentifier(typeName));
            Helpers.AddGeneratedCodeAttribute(listType, this.ProductionFlags);
            listType.IsPartial = true;
            listType.BaseTypes.Add(baseList.Name);
            ns.Types.Add(listType);

            CodeConstructor ctor;
            ctor = new CodeConstructor();
            ctor.Attributes = MemberAttributes.Public;
            listType.Members.Add(ctor);
            this.ConstructListType(modelMethod, listType, ctor);

            _baseList.CustomAttributes.Add(new CodeAttributeDeclaration(
                typeof(XmlIncludeAttribute).FullName,
                new CodeAttributeArgument(new CodeTypeOfExpression(listType.Name))));

            _baseListCollection.CustomAttributes.Add(new CodeAttributeDeclaration(
                typeof(XmlIncludeAttribute).FullName,
                new CodeAttributeArgument(new CodeTypeOfExpression(listType.Name))));

            // Registered in ListService.Lists under the method's braced GUID, mirrored on the
            // host.
            _typeConstructor.Statements.Add(new CodeMethodInvokeExpression(
                _listsProperty,
                "Add",
                CodeDomUtilities.CreateCodePrimitiveExpression(modelMethod.PermanentModelId.ToString("B")),
                new CodeObjectCreateExpression(listType.Name)));

            if (_serviceHostTypeConstructor != null)
                _serviceHostTypeConstructor.Statements.Add(new CodeMethodInvokeExpression(
                    _listsProperty,
                    "Add",
                    CodeDomUtilities.CreateCodePrimitiveExpression(modelMethod.PermanentModelId.ToString("B")),
                    new CodeObjectCreateExpression(listType.Name)));

            // The default view is registered under the method GUID followed by default, so each
            // list also finds its default view by key.
            if (modelMethod.Entity.DefaultView != null && modelMethod.Entity.DefaultView.UIEnabled)
            {
                _typeConstructor.Statements.Add(new CodeMethodInvokeExpression(
                    _viewsProperty,
                    "Add",
                    CodeDomUtilities.CreateCodePrimitiveExpression(modelMethod.PermanentModelId.ToString("B") + "default"),
                    new CodeObjectCreateExpression(ListProducer.GetViewTypeName(modelMethod.Entity.DefaultView))));

                if (_serviceHostTypeConstructor != null)
                    _serviceHostTypeConstructor.Statements.Add(new CodeMethodInvokeExpression(
                        _viewsProperty,
                        "Add",
                        CodeDomUtilities.CreateCodePrimitiveExpression(modelMethod.PermanentModelId.ToString("B") + "default"),
                        new CodeObjectCreateExpression(ListProducer.GetViewTypeName(modelMethod.Entity.DefaultView))));
            }

            // Forwards to the main type's static GetFlagsReverseMappings, which reads the reverse
            // tables registered with the ! prefix.
            CodeMemberMethod getFlagsReverseMappings = new CodeMemberMethod();
            getFlagsReverseMappings.Name = "GetFlagsReverseMappings";
            getFlagsReverseMappings.Attributes = MemberAttributes.Public | MemberAttributes.Override | MemberAttributes.Overloaded;
            getFlagsReverseMappings.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "clrFullTypeName"));
            getFlagsReverseMappings.ReturnType = new CodeTypeReference(typeof(IDictionary));
            getFlagsReverseMappings.Statements.Add(new CodeMethodReturnStatement(new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(this.OneType.Name), "GetFlagsReverseMappings", new CodeArgumentReferenceExpression("clrFullTypeName"))));
            listType.Members.Add(getFlagsReverseMappings);

            // GetData calls the base implementation, invokes the set's static method with
            // arguments read from request parameters, adds one row per returned entity through
            // view.AddRows, and returns the data.
            CodeMemberMethod getData = new CodeMemberMethod();
            getData.Name = "GetData";
            getData.Attributes = MemberAttributes.Public | MemberAttributes.Override | MemberAttributes.Overloaded;
            getData.ReturnType = new CodeTypeReference(typeof(Data));
            getData.Parameters.Add(new CodeParameterDeclarationExpression(typeof(GalreTo.Runtime.Office.SharePoint.Lists.View), "view"));

            // example: Data data = base.GetData(view);  
            CodeVariableDeclarationStatement data = new CodeVariableDeclarationStatement(typeof(Data), "data", new CodeMethodInvokeExpression(new CodeBaseReferenceExpression(), getData.Name, new CodeArgumentReferenceExpression("view")));
            getData.Statements.Add(data);

            // example: Status[] statuses = Status.LoadAll(); // LoadAll or other static SELECT methods
            CodeExpression[] arguments = this.CreateArguments(method, modelMethod);
            CodeVariableDeclarationStatement collection = CodeDomUtilities.GetUniqueVariable(getData, modelMethod.Entity.Set.ClrFullTypeName, "collection", new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(modelMethod.Entity.Set.ClrFullTypeName), method.Name, arguments));
            getData.Statements.Add(collection);

            // example: view.AddRows(data, statuses); 
            //          return data;
            getData.Statements.Add(new CodeMethodInvokeExpression(new CodeArgumentReferenceExpression("view"), "AddRows", new CodeVariableReferenceExpression(data.Name), new CodeVariableReferenceExpression(collection.Name)));
            getData.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(data.Name)));
            listType.Members.Add(getData);
        }

        /// <summary>
        /// Builds a string of parameter descriptors for the set method, one triple per scalar
        /// value, each written as ,"cfa-name","default text","message". The cfa- names match those
        /// read by GetParameterValueInvoke. It throws when the set type or the generated method
        /// cannot be found.
        /// </summary>
        public string BuildMethodParameters(CultureInfo culture, Method modelMethod)
        {
            if (modelMethod == null) throw new ArgumentNullException("modelMethod");

            CodeTypeDeclaration set = (CodeTypeDeclaration)this.ModelProducer.AllTypes[modelMethod.Entity.Set];
            if (set == null)
                throw new CodeFluentOfficeProducerException(SR.GetString(SR.setTypeNotFound, modelMethod.Entity.Set.ClrFullTypeName));

            CodeMemberMethod method = UserData.GetMethod(set, modelMethod);
            if (method == null)
                throw new CodeFluentOfficeProducerException(SR.GetString(SR.methodNotFound, modelMethod.Entity.Set.ClrFullTypeName, modelMethod.DisplayName));

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < method.Parameters.Count; i++)
            {
                CodeParameterDeclarationExpression parameter = method.Parameters[i];
                MethodParameter modelParameter = UserData.GetParameter(parameter);
                // Passes the parameter's entity, if any, so entity parameters expand into their
                // key values.
                this.BuildMethodParameters(sb, culture, modelParameter, modelParameter.ProjectEntity, parameter.Name);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Entity parameters recurse through key properties, joining names, so a customer parameter
        /// whose entity key is Id becomes cfa-customerId, the same name CreateKeyArguments reads.
        /// Scalar parameters produce a single descriptor.
        /// </summary>
        private void BuildMethodParameters(StringBuilder sb, CultureInfo culture, MethodParameter modelParameter, Entity entity, string parameterName)
        {
            if (entity != null)
            {
                foreach (GalreTo.Model.Property property in entity.KeyProperties)
                {
                    if (property.ProjectEntity != null)
                    {
                        this.BuildMethodParameters(sb, culture, modelParameter, property.ProjectEntity, parameterName + property.Name);
                    }
                    else
                    {
                        sb.Append(",\"");
                        sb.Append("cfa-");
                        sb.Append(parameterName + property.Name);
                        sb.Append("\",\"");
                        // The default text falls back to the decamelized name, and the message
                        // text falls back to that default text.
                        string value = modelParameter.GetMessageValue("_default", culture, ConvertUtilities.Decamelize(parameterName + property.Name));
                        sb.Append(value);
                        sb.Append("\",\"");
                        sb.Append(modelParameter.GetMessageValue("_message", culture, value));
                        sb.Append("\"");
                    }
                }
            }
            else
            {
                sb.Append(",\"");
                sb.Append("cfa-");
                sb.Append(parameterName);
                sb.Append("\",\"");
                string value = modelParameter.GetMessageValue("_default", culture, ConvertUtilities.Decamelize(parameterName));
                sb.Append(value);
                sb.Append("\",\"");
                sb.Append(modelParameter.GetMessageValue("_message", culture, value));
                sb.Append("\"");
            }
        }

        /// <summary>
        /// Builds the call arguments for the set method from request parameter values, one per
        /// parameter; a parameter without a model counterpart is an internal error.
        /// </summary>
        private CodeExpression[] CreateArguments(CodeMemberMethod method, Method modelMethod)
        {
            List<CodeExpression> arguments = new List<CodeExpression>();
            foreach (CodeParameterDeclarationExpression parameter in method.Parameters)
            {
                MethodParameter modelParameter = UserData.GetParameter(parameter);
                if (modelParameter == null)
                    throw new GalreTo.Model.Common.CodeFluentInternalException("method=" + CodeDomUtilities.GetDisplayName(method) + ", modelMethod=" + modelMethod.DisplayName + ", parameter=" + parameter.Name);

                if (modelParameter.ProjectEntity != null)
                {
                    // required because we may need to recursively access keys.
                    arguments.Add(new CodeMethodInvokeExpression(
                        new CodeTypeReferenceExpression(modelParameter.ProjectEntity.ClrFullTypeName),
                        modelParameter.ProjectEntity.LoadByKeyMethod.Name,
                        this.CreateKeyArguments(parameter, modelParameter, modelParameter.ProjectEntity)));
                }
                else
                {
                    // Scalar parameters are read directly under cfa- plus the parameter name, cast
                    // to the parameter type.
                    arguments.Add(this.GetParameterValueInvoke(parameter.Name, modelParameter.ClrFullTypeName));
                }
            }
            return arguments.ToArray();
        }

        /// <summary>
        /// Flattens an entity parameter's key into an argument list for that entity's LoadByKey
        /// call.
        /// </summary>
        private CodeExpression[] CreateKeyArguments(CodeParameterDeclarationExpression parameter, MethodParameter modelParameter, Entity entity)
        {
            ArrayList list = new ArrayList();
            this.CreateKeyArguments(list, parameter, modelParameter, entity, parameter.Name);
            CodeExpression[] r = new CodeExpression[list.Count];
            list.CopyTo(r);
            return r;
        }

        /// <summary>
        /// Keys that are themselves entities recurse, extending the name with each key property
        /// name, in the same order that BuildMethodParameters writes them.
        /// </summary>
        private void CreateKeyArguments(ArrayList arguments, CodeParameterDeclarationExpression parameter, MethodParameter modelParameter, Entity entity, string parameterName)
        {
            foreach (GalreTo.Model.Property property in entity.KeyProperties)
            {
                if (property.ProjectEntity != null)
                {
                    this.CreateKeyArguments(arguments, parameter, modelParameter, property.ProjectEntity, parameterName + property.Name);                    
                }
                else
                {
                    arguments.Add(this.GetParameterValueInvoke(parameterName + property.Name, property.ClrFullTypeName));
                }
            }
        }

        /// <summary>
        /// Emits (Type)this.GetParameterValue("cfa-" + name, typeof(Type), default), with the type
        /// name normalized for the target language.
        /// </summary>
        private CodeExpression GetParameterValueInvoke(string name, string fullTypeName)
        {
            return new CodeCastExpression(
                fullTypeName,
                new CodeMethodInvokeExpression(
                    new CodeThisReferenceExpression(),
                    "GetParameterValue",
                    CodeDomUtilities.CreateCodePrimitiveExpression("cfa-" + name),
                    new CodeTypeOfExpression(Helpers.NormalizeTypeName(this.LanguageCode, fullTypeName)),
                    Helpers.GetDefaultValue(this.ModelProducer, fullTypeName)));
        }

        /// <summary>
        /// Decides whether a property becomes a field, a view column or a show-field source.
        /// </summary>
        protected virtual bool IncludeProperty(GalreTo.Model.Property property)
        {
            // A null property, the case of computed view properties, is always included.
            if (property == null)
                return true;

            string includedProperty = XmlUtilities.GetAttribute(property.Element, "include", ProducerNamespaceUri, (string)null);
            if (includedProperty == null)
            {
                // enabled is deprecated but still supported.
                includedProperty = XmlUtilities.GetAttribute(property.Element, "enabled", ProducerNamespaceUri, (string)null);
            }

            // An include attribute, or the deprecated enabled attribute, decides alone; a value
            // ToBoolean cannot read counts as false.
            if (includedProperty != null)
                return ConvertUtilities.ToBoolean(includedProperty, false);

            // Non-model, protected and UI-disabled properties, and references to lightweight
            // entities, are excluded.
            if (!property.IsModel || property.IsProtected || !property.UIEnabled)
				return false;

            if (property.ProjectEntity != null && property.ProjectEntity.IsLightWeight)
                return false;

            // Only many-to-one and one-to-one relations qualify, and only to a persistent,
            // UI-enabled, producer-enabled entity with a single int key, since a lookup field
            // stores that key.
            if (property.ProjectRelation != null)
            {
                if (property.ProjectRelation.RelationType == RelationType.ManyToMany || property.ProjectRelation.RelationType == RelationType.OneToMany)
                    return false;

                if (!property.ProjectRelation.RelatedEntity.IsPersistent || !property.ProjectRelation.RelatedEntity.UIEnabled || !this.IsEnabled(property.ProjectRelation.RelatedEntity))
                    return false;

                if (!ListProducer.HasCompatibleKeySet(property.ProjectEntity))
                    return false;
            }

            // A set property without a relation is excluded.
            if (property.ProjectRelation == null && property.ProjectSet != null)
                return false;

            // The referenced set's item entity, or the referenced entity, must be persistent.
            if (property.ProjectSet != null)
            {
                if (!property.ProjectSet.ItemEntity.IsPersistent)
                    return false;
            }
            else if (property.ProjectEntity != null && !property.ProjectEntity.IsPersistent)
                return false;

            return true;
        }

        /// <summary>
        /// Reads a producer-namespace attribute from a model node's element, converted with the
        /// production culture; a null node throws.
        /// </summary>
        public T GetAttributeValue<T>(Node node, string name, T defaultValue)
        {
            if (node == null)
                throw new ArgumentNullException("node");

            return this.GetAttributeValue<T>(node.Element, name, defaultValue);
        }

        public T GetAttributeValue<T>(XmlNode node, string name, T defaultValue)
        {
            return XmlUtilities.GetAttribute<T>(node, name, ProducerNamespaceUri, defaultValue, this.ProductionCulture.CultureInfo);
        }

        /// <summary>
        /// Emits BaseList_ plus the entity CLR full name, derived from BaseList. Its constructor
        /// sets EntityType and adds one field per included property, own and inherited, plus
        /// computed view fields. Updatable entities also get Create, Load and SetPrimaryKey; other
        /// entities get write blocked.
        /// </summary>
        private CodeTypeDeclaration CreateBaseListType(CodeCompileUnit unit, CodeNamespace ns, Entity entity)
        {
            CodeTypeDeclaration type;
            CodeConstructor ctor;

            type = new CodeTypeDeclaration(ConvertUtilities.GetValidIdentifier("BaseList_" + entity.ClrFullTypeName));
            Helpers.AddGeneratedCodeAttribute(type, this.ProductionFlags);
            type.IsPartial = true;
            type.BaseTypes.Add("BaseList");
            ns.Types.Add(type);

            ctor = new CodeConstructor();
            ctor.Attributes = MemberAttributes.Public;
            type.Members.Add(ctor);

            ctor.Statements.Add(new CodeAssignStatement(
                new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "EntityType"),
                new CodeTypeOfExpression(entity.ClrFullTypeName)));

            // existingPropertyNames keeps an inherited property or a computed field from being
            // added twice under the same name, ignoring case; fieldNames enforces unique generated
            // field names, so a clash throws.
            Hashtable existingPropertyNames = new Hashtable(StringComparer.CurrentCultureIgnoreCase);
            DistinctDictionary<string> fieldNames = new DistinctDictionary<string>();
            foreach (GalreTo.Model.Property property in entity.Properties)
            {
                if (!IncludeProperty(property))
                    continue;

                this.CreateFieldDefinition(ctor, ctor.Statements, property, fieldNames);
                existingPropertyNames.Add(property.Name, null);
            }

            // Add Computed fields which don't exist in the entity
            this.AddComputedFields(ctor, existingPropertyNames, entity, fieldNames);

            // Inherited properties are added only when no property of that name exists yet, so the
            // entity's own definition wins over an ancestor's.
            foreach (Entity asc in entity.Ascendants)
            {
                foreach (GalreTo.Model.Property property in asc.Properties)
                {
                    if (!existingPropertyNames.ContainsKey(property.Name) && this.IncludeProperty(property))
                    {
                        this.CreateFieldDefinition(ctor, ctor.Statements, property, fieldNames);
                        existingPropertyNames.Add(property.Name, null);
                    }
                }

                // Add Computed fields which don't exist in the entity
                this.AddComputedFields(ctor, existingPropertyNames, asc, fieldNames);
            }

            // Attachments are enabled only for updatable entities that have an attachments
            // property.
            if (CanBeUpdated(entity))
            {
                type.Members.Add(CreateCreateMethod(entity));
                type.Members.Add(CreateLoadMethod(entity));
                type.Members.Add(CreateSetPrimaryKey(entity));

                if (GetAttachmentsProperty(entity) != null)
                {
                    ctor.Statements.Add(new CodeAssignStatement(
                       new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "EnableAttachments"),
                       new CodePrimitiveExpression(true)));
                }
            }
            else
            {
                // Entities that cannot be updated are emitted with write blocked at list level.
                ctor.Statements.Add(new CodeAssignStatement(
                      new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "WriteSecurity"),
                      new CodePrimitiveExpression((int)WriteSecurity.BlockWrite)));
            }

            return type;
        }

        /// <summary>
        /// Returns the first included binary large object property, own or inherited, whose
        /// metadata carries the Attachment flag, or null.
        /// </summary>
        protected virtual GalreTo.Model.Property GetAttachmentsProperty(Entity entity)
        {
            if (entity == null) throw new ArgumentNullException("entity");

            foreach (GalreTo.Model.Property property in entity.AllProperties)
            {
                if (property.IsBinaryLargeObject && ((property.BinaryLargeObjectMetaDatas & BinaryLargeObjectMetaDatas.Attachment) == BinaryLargeObjectMetaDatas.Attachment) && IncludeProperty(property))
                    return property;
            }
            return null;
        }

        /// <summary>
        /// Adds a read-only text field for each computed view property, one without a model
        /// property, across all the entity's views. A name already present is skipped, so the first
        /// view that declares a name wins and later duplicates are ignored.
        /// </summary>
        private void AddComputedFields(CodeConstructor ctor, Hashtable properties, Entity entity, DistinctDictionary<string> fieldNames)
        {
            foreach (View v in entity.Views)
            {
                foreach (ViewProperty vp in v.Properties)
                {
                    if (!properties.ContainsKey(vp.Name) && vp.UIEnabled && this.IsEnabled(vp) && vp.ProjectProperty == null)
                    {
                        this.CreateComputedFieldDefinition(ctor, ctor.Statements, vp, fieldNames);
                        properties.Add(vp.Name, null);
                    }
                }
            }
        }

        /// <summary>
        /// Maps a model UI type to a list field type; richText and format are set for the types
        /// that need them. An unlisted UI type throws an internal exception.
        /// </summary>
        protected virtual FieldType ConvertUIType(GalreTo.Model.Property property, out bool richText, out string format)
        {
            if (property == null) throw new ArgumentNullException("property");

            richText = false;
            format = null;

            switch (property.UIType)
            {
                // Binary, HTML, XML and source code are stored as rich-text notes.
                case UIType.Binary:
                case UIType.Html:
                case UIType.Xml:
                case UIType.SourceCode:
                    richText = true;
                    return FieldType.Note;
                case UIType.Boolean:
                    return FieldType.Boolean;
                case UIType.Password:
                    return FieldType.Text;
                case UIType.Enumeration:
                    return FieldType.Choice;
                case UIType.Currency:
                    return FieldType.Currency;
                case UIType.Date:
                case UIType.Time:
                case UIType.DateTime:
                case UIType.DateTimeOffset:
                    return FieldType.DateTime;
                // Images and photos become URL fields in picture format; URL, email and video
                // become hyperlinks.
                case UIType.Image:
                    format = "picture";
                    return FieldType.URL;
                case UIType.Url:
                case UIType.Email:
                case UIType.Video:
                    format = "hyperlink";
                    return FieldType.URL;
                case UIType.Photo:
                    format = "picture";
                    return FieldType.URL;
                case UIType.Integer:
                    return FieldType.Number;
                case UIType.EnumerationFlags:
                    return FieldType.MultiChoice;
                case UIType.Decimal:
                    return FieldType.Number;
                case UIType.Json:
                    return FieldType.Note;
                case UIType.Entity:
                case UIType.EntitySet:
                    return FieldType.Lookup;
                case UIType.RichText:
                    richText = true;
                    return FieldType.Note;
                case UIType.ShortText:
                case UIType.Text:
                    return FieldType.Note;
                case UIType.Guid:
                    return FieldType.Guid;
                case UIType.Color:
                    return FieldType.Note;
                default:
                    throw new GalreTo.Model.Common.CodeFluentInternalException();
            }
        }

        /// <summary>
        /// Emits a read-only text field for a computed view property, named by GetFieldName, and
        /// adds it through AddField. It throws when the name is already used on the list.
        /// </summary>
        private string CreateComputedFieldDefinition(CodeTypeMember member, CodeStatementCollection statements, ViewProperty property, DistinctDictionary<string> fieldNames)
        {
            // example: Field field = new Field();
            CodeVariableDeclarationStatement d = CodeDomUtilities.GetUniqueVariable(member, typeof(Field), property.Name, new CodeObjectCreateExpression(typeof(Field)));
            statements.Add(d);

            string name = GetFieldName(property);

            if (fieldNames.Contains(name))
                throw new CodeFluentOfficeProducerException(SR.GetString(SR.nonUniqueFieldName, name, property.Name, property.View.Name, property.View.Entity.ClrFullTypeName));
            fieldNames.Add(name);

            // example: field.Name = "code noda";
            statements.Add(new CodeAssignStatement(
                new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(d.Name), "Name"),
                CodeDomUtilities.CreateCodePrimitiveExpression(name)));

            // example: field.ColName = "code";
            statements.Add(new CodeAssignStatement(
                new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(d.Name), "ColName"),
                CodeDomUtilities.CreateCodePrimitiveExpression(property.Name)));

            string displayNameSnippet = this.GetDisplayNameSnippet(property);
            if (displayNameSnippet == null)
                statements.Add(new CodeAssignStatement(
                    new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(d.Name), "DisplayName"),
                    CodeDomLocal.CreateGetStringWithDefaultExpression(this.ModelProducer, property.ModelUniqueId, ConvertUtilities.Decamelize(property.Name))));
            else
                statements.Add(new CodeAssignStatement(
                    new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(d.Name), "DisplayName"),
                    new CodeSnippetExpression(displayNameSnippet)));

            statements.Add(new CodeAssignStatement(
                new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(d.Name), "Type"),
                CodeDomUtilities.CreateCodePrimitiveExpression(FieldType.Text.ToString())));

            statements.Add(new CodeAssignStatement(
                new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(d.Name), "ReadOnly"),
                CodeDomUtilities.CreateCodePrimitiveExpression("true")));

            // example: Method(Field field)
            statements.Add(new CodeMethodInvokeExpression(
                new CodeThisReferenceExpression(),
                "AddField",
                new CodeVariableReferenceExpression(d.Name)));

            return name;
        }

        /// <summary>
        /// Emits one field definition for a model property, then adds it through AddField. The
        /// field's name, column, display name, key, read-only, required, type, formatting,
        /// type-specific settings and default value are all set from the model, and the name is
        /// returned.
        /// </summary>
        private string CreateFieldDefinition(CodeTypeMember member, CodeStatementCollection statements, GalreTo.Model.Property property, DistinctDictionary<string> fieldNames)
        {
            // example: Field field = new Field();
            CodeVariableDeclarationStatement d = CodeDomUtilities.GetUniqueVariable(member, typeof(Field), property.Name, new CodeObjectCreateExpression(typeof(Field)));
            statements.Add(d);

            string name = GetFieldName(property);

            // Generated field names must be unique per list; two properties resolving to the same
            // name throw instead of producing a duplicate field.
            if (fieldNames.Contains(name))
                throw new CodeFluentOfficeProducerException(SR.GetString(SR.nonUniqueFieldName2, name, property.Name, property.Entity.ClrFullTypeName));
            fieldNames.Add(name);

            // example: field.Name = "code noda";
            statements.Add(new CodeAssignStatement(
                new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(d.Name), "Name"),
                CodeDomUtilities.CreateCodePrimitiveExpression(name)));

            // example: field.ColName = "code";
            statements.Add(new CodeAssignStatement(
                new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(d.Name), "ColName"),
                CodeDomUtilities.CreateCodePrimitiveExpression(property.Name)));

            string displayNameSnippet = this.GetDisplayNameSnippet(property);
            if (displayNameSnippet == null)
                statements.Add(new CodeAssignStatement(
                    new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(d.Name), "DisplayName"),
                    CodeDomLocal.CreateGetStringWithDefaultExpression(this.ModelProducer, property.ModelUniqueId, ConvertUtilities.Decamelize(property.Name))));
            else
                statements.Add(new CodeAssignStatement(
                    new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(d.Name), "DisplayName"),
                    new CodeSnippetExpression(displayNameSnippet)));

            // PrimaryKey is set only on keys of updatable entities, which have a single int key.
            if (property.IsKey && this.CanBeUpdated(property.Entity))
            {
                statements.Add(new CodeAssignStatement(
                    new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(d.Name), "PrimaryKey"),
                    CodeDomUtilities.CreateCodePrimitiveExpression("true")));
            }

            // All fields of an entity that cannot be updated are read-only, besides those
            // IsReadOnly marks individually.
            if (this.IsReadOnly(property) || !this.CanBeUpdated(property.Entity))
            {
                statements.Add(new CodeAssignStatement(
                    new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(d.Name), "ReadOnly"),
                    CodeDomUtilities.CreateCodePrimitiveExpression("true")));
            }

            string defaultValue = null;
            CodeExpression dv = null;
            bool needDefaultValue = false;

            // Non-nullable fields are required and also need a default value.
            if (!property.IsNullable)
            {
                statements.Add(new CodeAssignStatement(
                    new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(d.Name), "Required"),
                    CodeDomUtilities.CreateCodePrimitiveExpression("true")));
                needDefaultValue = true;
            }

            bool richText;
            string format;
            FieldType type = this.ConvertUIType(property, out richText, out format);

            statements.Add(new CodeAssignStatement(
                new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(d.Name), "Type"),
                CodeDomUtilities.CreateCodePrimitiveExpression(type.ToString())));

            if (richText)
            {
                statements.Add(new CodeAssignStatement(
                    new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(d.Name), "RichText"),
                    CodeDomUtilities.CreateCodePrimitiveExpression("true")));
            }
            if (format != null)
            {
                statements.Add(new CodeAssignStatement(
                    new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(d.Name), "Format"),
                    CodeDomUtilities.CreateCodePrimitiveExpression(format)));
            }
            if (property.IsPercentage)
            {
                statements.Add(new CodeAssignStatement(
                    new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(d.Name), "Percentage"),
                    CodeDomUtilities.CreateCodePrimitiveExpression("true")));
            }
            if (property.Decimals > 0)
            {
                statements.Add(new CodeAssignStatement(
                    new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(d.Name), "Decimals"),
                    CodeDomUtilities.CreateCodePrimitiveExpression(property.Decimals.ToString())));
            }

            // Date fields and enumeration choices always need a default, even when nullable.
            switch (type)
            {
                // Date fields get StorageTZ set to true.
                case FieldType.DateTime:
                    statements.Add(new CodeAssignStatement(
                        new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(d.Name), "StorageTZ"),
                        CodeDomUtilities.CreateCodePrimitiveExpression("true")));
                    needDefaultValue = true;
                    break;
                case FieldType.Choice:
                case FieldType.MultiChoice:
                    if (property.ProjectEnumeration != null)
                    {
                        // The enumeration is validated first, so two values with the same
                        // localized text in one culture throw before any choice is emitted.
                        this.ValidateEnumeration(property.ProjectEnumeration);

                        // Each value becomes a choice of name, value and localized text, and the
                        // enumeration's default value supplies the field default.
                        foreach (EnumerationValue value in property.ProjectEnumeration.Values)
                        {
                            statements.Add(new CodeMethodInvokeExpression(
                                new CodeVariableReferenceExpression(d.Name),
                                "AddChoice",
                                CodeDomUtilities.CreateCodePrimitiveExpression(value.Name),
                                CodeDomUtilities.CreateCodePrimitiveExpression(value.Value),
                                CodeDomLocal.CreateGetStringWithDefaultExpression(this.ModelProducer, value.ModelUniqueId, ConvertUtilities.Decamelize(value.Name))));
                        }

                        dv = CodeDomLocal.CreateGetStringWithDefaultExpression(this.ModelProducer, property.ProjectEnumeration.DefaultEnumerationValue.ModelUniqueId, ConvertUtilities.Decamelize(property.ProjectEnumeration.DefaultEnumerationValue.Name));
                        needDefaultValue = true;
                    }
                    else
                    {
                        // For a CLR enumeration outside the model, choices come from reflection:
                        // name, the value's string form and a localized text keyed by the property
                        // id plus /eev[name].
                        Type existingEnumerationType = property.ExistingEnumerationType;
                        if (existingEnumerationType != null)
                        {
                            string[] names = Enum.GetNames(existingEnumerationType);
                            Array values = Enum.GetValues(existingEnumerationType);
                            int i = 0;
                            string zeroValue = null;

                            foreach (string enumName in names)
                            {
                                if (zeroValue == null && 0.Equals(values.GetValue(i)))
                                    zeroValue = enumName;

                                statements.Add(new CodeMethodInvokeExpression(
                                    new CodeVariableReferenceExpression(d.Name),
                                    "AddChoice",
                                    CodeDomUtilities.CreateCodePrimitiveExpression(enumName),
                                    new CodeMethodInvokeExpression(CodeDomUtilities.CreateCodePrimitiveExpression(values.GetValue(i)), "ToString"),
                                    CodeDomLocal.CreateGetStringWithDefaultExpression(this.ModelProducer, property.ModelUniqueId + "/eev[" + enumName + "]", ConvertUtilities.Decamelize(enumName))));
                                i++;
                            }

                            // If no name was recorded during the loop, the first declared name
                            // becomes the default, so any non-empty enumeration yields one.
                            if (zeroValue == null && names != null && names.Length > 0)
                                zeroValue = names[0];

                            if (zeroValue != null)
                            {
                                dv = CodeDomLocal.CreateGetStringWithDefaultExpression(this.ModelProducer, property.ModelUniqueId + "/eev[" + zeroValue + "]", ConvertUtilities.Decamelize(zeroValue));
                                needDefaultValue = true;
                            }
                        }
                    }
                    break;
                // Min and Max are emitted only when the model sets them, as their string forms.
                case FieldType.Number:
                    if (property.Min != null)
                    {
                        statements.Add(new CodeAssignStatement(
                            new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(d.Name), "Min"),
                            CodeDomUtilities.CreateCodePrimitiveExpression(property.Min.ToString())));
                    }
                    if (property.Max != null)
                    {
                        statements.Add(new CodeAssignStatement(
                            new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(d.Name), "Max"),
                            CodeDomUtilities.CreateCodePrimitiveExpression(property.Max.ToString())));
                    }
                    break;
                // A lookup points at the list registered under its load method's braced GUID, and
                // ShowField is cf_ plus the show-field property name. With no configured load
                // method, LoadAll of the set's item entity or of the referenced entity is used.
                case FieldType.Lookup:
                    Method loadMethod = this.GetLoadMethod(property);
                    if (loadMethod == null)
                    {
                        if (property.ProjectSet != null)
                            loadMethod = property.ProjectSet.ItemEntity.LoadAllMethod;
                        else 
                            loadMethod = property.ProjectEntity.LoadAllMethod;                            
                    }

                    statements.Add(new CodeAssignStatement(
                        new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(d.Name), "List"),
                        CodeDomUtilities.CreateCodePrimitiveExpression(loadMethod.PermanentModelId.ToString("B"))));

                    statements.Add(new CodeAssignStatement(
                        new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(d.Name), "ShowField"),
                        CodeDomUtilities.CreateCodePrimitiveExpression("cf_" + GetShowFieldProperty(property).Name)));

                    break;
                case FieldType.Attachments:
                case FieldType.Boolean:
                    break;
            }

            // The default comes from the enumeration when available, otherwise from the model's
            // default value, otherwise from the CLR type's default.
            if (needDefaultValue)
            {
                if (dv != null)
                {
                    statements.Add(new CodeAssignStatement(
                        new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(d.Name), "Default"),
                        dv));
                }
                else
                {
                    if (defaultValue == null)
                    {
                        if (property.DefaultValue != null)
                        {
                            defaultValue = property.DefaultValue;
                        }
                        else
                        {
                            // ChangeType of null to the property's type yields that type's
                            // default; an ArgumentException for a type it cannot handle leaves
                            // null.
                            object defObj = null;
                            try { defObj = ConvertUtilities.ChangeType(null, property.ClrFullTypeName); }
                            catch (ArgumentException) { }
                            defObj = XmlNodeSerializer.GetDefaultValue(defObj);

                            // Time values are written through the TimeSpan string form.
                            if (property.UIType == UIType.Time)
                                defObj = XmlNodeSerializer.ToString(ConvertUtilities.ChangeType<TimeSpan>(defObj));

                            // When no default can be derived, an empty string is emitted.
                            if (defObj == null)
                                defaultValue = string.Empty;
                            else
                                defaultValue = defObj.ToString();
                        }
                    }

                    statements.Add(new CodeAssignStatement(
                        new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(d.Name), "Default"),
                        CodeDomUtilities.CreateCodePrimitiveExpression(defaultValue)));
                }
            }

            // example: Method(Field field)
            statements.Add(new CodeMethodInvokeExpression(
                new CodeThisReferenceExpression(),
                "AddField",
                new CodeVariableReferenceExpression(d.Name)));

            return name;
        }

        /// <summary>
        /// Chooses the method whose list backs a lookup: the model's load method when there is no
        /// loadMethodName attribute; LoadAll of the item or referenced entity when the attribute is
        /// LoadAll in any letter case; otherwise the named method from the property, which may be
        /// null.
        /// </summary>
        protected virtual Method GetLoadMethod(GalreTo.Model.Property property)
        {
            if (property == null) throw new ArgumentNullException("property");

            string loadMethodName = XmlUtilities.GetAttribute(property.Element, "loadMethodName", ProducerNamespaceUri, (string)null);
            if (loadMethodName == null)
                return property.LoadMethod;

            if (string.Compare(loadMethodName, "LoadAll", StringComparison.OrdinalIgnoreCase) == 0)
            {
                if (property.ProjectSet != null)
                    return property.ProjectSet.ItemEntity.LoadAllMethod;
                else 
                    return property.ProjectEntity.LoadAllMethod;
            }
            return property.GetLoadMethod(loadMethodName, false);
        }

        /// <summary>
        /// Rejects an enumeration in which two values share the same default text in one culture,
        /// since the reverse mapping and the choices tell values apart by that text.
        /// </summary>
        private void ValidateEnumeration( Enumeration enumeration )
        {
			Hashtable table = new Hashtable( StringComparer.CurrentCultureIgnoreCase );

            foreach( EnumerationValue ev in enumeration.Values )
			{
                foreach (CultureInfo ci in ev.Messages.Cultures)
                {
                    string defv = ev.GetMessageValue("_default", ci, ConvertUtilities.Decamelize(ev.Name));
                    // The key joins culture name and text with a NUL character, so identical text
                    // in different cultures does not collide.
                    string key = ci.Name + '\0' + defv;

                    if (table.ContainsKey(key))
                        throw new CodeFluentOfficeProducerException(SR.GetString(SR.duplicateLocalizedValue, enumeration.ClrFullTypeName, defv));
                    table.Add(key, null);
                }
			}
        }

        /// <summary>
        /// Returns the property of the related entity that a lookup displays: the entity property
        /// named by showFieldPropertyName, which must exist, or otherwise the display property of
        /// the set item or referenced entity. The result must have a UI type allowed for entity
        /// display, or it throws with the list of allowed types.
        /// </summary>
        public static GalreTo.Model.Property GetShowFieldProperty(GalreTo.Model.Property property)
        {
            if (property == null) throw new ArgumentNullException("property");

            GalreTo.Model.Property showFieldProperty;

            string showFieldPropertyName = XmlUtilities.GetAttribute(property.Element, "showFieldPropertyName", ProducerNamespaceUri, (string)null);
            if (showFieldPropertyName != null && property.ProjectEntity != null)
            {
                showFieldProperty = property.ProjectEntity.Properties[showFieldPropertyName];
                if (showFieldProperty == null)
                    throw new CodeFluentOfficeProducerException(SR.GetString(SR.invalidShowFieldPropertyName, property.DisplayName, showFieldPropertyName, property.ProjectEntity.DisplayName));
            }
            else if (property.ProjectSet != null)
            {
                showFieldProperty = property.ProjectSet.ItemEntity.DisplayProperty;
            }
            else
            {
                showFieldProperty = property.ProjectEntity.DisplayProperty;
            }
            if (showFieldProperty == null)
                return property.Entity.KeyProperties[0];

            if (!GalreTo.Model.Property.CanBeEntityDisplay(showFieldProperty.UIType))
            {
                string expectedUITypes = UIType.ShortText.ToString() + ", " + UIType.Text.ToString() + ", " + UIType.Url.ToString() + ", " + UIType.Integer.ToString() + ", " + UIType.Guid.ToString() + ", " + UIType.Date.ToString() + ", " + UIType.DateTime.ToString() + ", " + UIType.DateTimeOffset.ToString() + ", " + UIType.Time.ToString() + ", " + UIType.RichText.ToString() + ", " + UIType.Xml.ToString() + ", " + UIType.Currency.ToString() + ", " + UIType.Decimal.ToString();
                throw new CodeFluentOfficeProducerException(SR.GetString(SR.invalidShowFieldPropertyUIType, showFieldProperty.DisplayName, showFieldProperty.UIType.ToString(), expectedUITypes));
            }
            return showFieldProperty;
        }

        /// <summary>
        /// Default name is cf_ plus the property name, with the related entity's first key name
        /// appended for many-to-one and one-to-one relations, made a valid XML name; for example,
        /// property Customer referencing an entity keyed by Id gives cf_CustomerId. A fieldName
        /// attribute replaces it.
        /// </summary>
        public static string GetFieldName(GalreTo.Model.Property property)
        {
            if (property == null) throw new ArgumentNullException("property");

            string prefixed = "cf_" + property.Name;

            string defaultValue;
            if (property.ProjectRelation == null)
            {
                defaultValue = ConvertUtilities.GetValidXmlName(prefixed);
            }
            else if (property.ProjectRelation.RelationType == RelationType.ManyToOne || property.ProjectRelation.RelationType == RelationType.OneToOne)
            {
                defaultValue = ConvertUtilities.GetValidXmlName(prefixed + property.ProjectRelation.RelatedEntity.KeyProperties[0].Name);
            }
            else
            {
                defaultValue = ConvertUtilities.GetValidXmlName(prefixed);
            }

            return XmlUtilities.GetAttribute(property.Element, "fieldName", ProducerNamespaceUri, defaultValue);
        }

        /// <summary>
        /// View-property counterpart using the same rules through the wrapped model property, and
        /// cf_ plus the name for computed properties, so view field references match the base list
        /// field names.
        /// </summary>
        public static string GetFieldName(ViewProperty property)
        {
            if (property == null) throw new ArgumentNullException("property");

            string prefixed = "cf_" + property.Name;

            string defaultValue;
            if (property.ProjectProperty == null)
            {
                defaultValue = ConvertUtilities.GetValidXmlName(prefixed);
            }
            else if (property.ProjectProperty.ProjectRelation == null)
            {
                defaultValue = ConvertUtilities.GetValidXmlName(prefixed);
            }
            else if (property.ProjectProperty.ProjectRelation.RelationType == RelationType.ManyToOne || property.ProjectProperty.ProjectRelation.RelationType == RelationType.OneToOne)
            {
                defaultValue = ConvertUtilities.GetValidXmlName(prefixed + property.ProjectProperty.ProjectRelation.RelatedEntity.KeyProperties[0].Name);
            }
            else
            {
                defaultValue = ConvertUtilities.GetValidXmlName(prefixed);
            }

            return XmlUtilities.GetAttribute(property.Element, "fieldName", ProducerNamespaceUri, defaultValue);
        }

        /// <summary>
        /// Emits a field reference for a view property, named by GetFieldName, and adds it through
        /// AddFieldRef; the reference names no type or settings of its own.
        /// </summary>
        private string CreateFieldRefDefinition(CodeTypeMember member, CodeStatementCollection statements, ViewProperty property)
        {
            // example: FieldRef field = new FieldRef();
            CodeVariableDeclarationStatement d = CodeDomUtilities.GetUniqueVariable(member, typeof(FieldRef), property.Name, new CodeObjectCreateExpression(typeof(FieldRef)));
            statements.Add(d);

            string name = GetFieldName(property);

            // example: field.Name = "code noda";
            statements.Add(new CodeAssignStatement(
                new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(d.Name), "Name"),
                CodeDomUtilities.CreateCodePrimitiveExpression(name)));

            // example: Method(FieldRef field)
            statements.Add(new CodeMethodInvokeExpression(
                new CodeThisReferenceExpression(),
                "AddFieldRef",
                new CodeVariableReferenceExpression(d.Name)));

            return name;
        }

        /// <summary>
        /// Builds the static property references to ListService.Views, .Lists and .Mappings that
        /// all registration statements target.
        /// </summary>
        private void CreateRuntimeInfo()
        {
            _viewsProperty = new CodePropertyReferenceExpression(new CodeTypeReferenceExpression(typeof(ListService)), "Views");
            _listsProperty = new CodePropertyReferenceExpression(new CodeTypeReferenceExpression(typeof(ListService)), "Lists");
            _mappingsProperty = new CodePropertyReferenceExpression(new CodeTypeReferenceExpression(typeof(ListService)), "Mappings");
        }

        /// <summary>
        /// Emits the five shared base types: BaseListCollection and BaseViewCollection with array
        /// properties, BaseListAndView pairing a list and a view, and BaseList and BaseView derived
        /// from the runtime list and view types. All are partial and are added to the namespace.
        /// </summary>
        private void CreateBaseClasses(CodeCompileUnit unit, CodeNamespace ns)
        {
            _baseListCollection = new CodeTypeDeclaration();
            Helpers.AddGeneratedCodeAttribute(_baseListCollection, this.ProductionFlags);
            _baseListCollection.IsPartial = true;
            _baseListCollection.Name = "BaseListCollection";
            _baseListCollection.BaseTypes.Add(typeof(IListCollection));
            ns.Types.Add(_baseListCollection);

            // Backing array exposed by the public Lists property with a plain get and set.
            CodeMemberField lists = new CodeMemberField(typeof(GalreTo.Runtime.Office.SharePoint.Lists.List[]), "_lists");
            _baseListCollection.Members.Add(lists);

            CodeMemberProperty listsProperty = new CodeMemberProperty();
            listsProperty.Name = "Lists";
            listsProperty.Attributes = MemberAttributes.Public;
            listsProperty.Type = lists.Type;
            listsProperty.GetStatements.Add(new CodeMethodReturnStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), lists.Name)));
            listsProperty.SetStatements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), lists.Name), new CodePropertySetValueReferenceExpression()));
            _baseListCollection.Members.Add(listsProperty);

            _baseViewCollection = new CodeTypeDeclaration();
            Helpers.AddGeneratedCodeAttribute(_baseViewCollection, this.ProductionFlags);
            _baseViewCollection.IsPartial = true;
            _baseViewCollection.Name = "BaseViewCollection";
            _baseViewCollection.BaseTypes.Add(typeof(IViewCollection));
            ns.Types.Add(_baseViewCollection);

            CodeMemberField views = new CodeMemberField(typeof(GalreTo.Runtime.Office.SharePoint.Lists.View[]), "_views");
            _baseViewCollection.Members.Add(views);

            CodeMemberProperty viewsProperty = new CodeMemberProperty();
            viewsProperty.Name = "Views";
            viewsProperty.Attributes = MemberAttributes.Public;
            viewsProperty.Type = views.Type;
            viewsProperty.GetStatements.Add(new CodeMethodReturnStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), views.Name)));
            viewsProperty.SetStatements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), views.Name), new CodePropertySetValueReferenceExpression()));
            _baseViewCollection.Members.Add(viewsProperty);

            _baseListAndView = new CodeTypeDeclaration();
            Helpers.AddGeneratedCodeAttribute(_baseListAndView, this.ProductionFlags);
            _baseListAndView.IsPartial = true;
            _baseListAndView.Name = "BaseListAndView";
            _baseListAndView.BaseTypes.Add(typeof(IListAndView));

            // XmlType gives the pair the serialized name ListAndView.
            _baseListAndView.CustomAttributes.Add(new CodeAttributeDeclaration(
                typeof(XmlTypeAttribute).FullName,
                new CodeAttributeArgument(CodeDomUtilities.CreateCodePrimitiveExpression("ListAndView"))));

            CodeMemberField list = new CodeMemberField("BaseList", "_list");
            _baseListAndView.Members.Add(list);
            CodeMemberField view = new CodeMemberField("BaseView", "_view");
            _baseListAndView.Members.Add(view);

            // Explicit IListAndView properties take runtime List and View values and cast them to
            // BaseList and BaseView on set, so assigning any other List or View type fails at run
            // time.
            CodeMemberProperty listProperty = new CodeMemberProperty();
            listProperty.Name = "List";
            listProperty.PrivateImplementationType = new CodeTypeReference(typeof(IListAndView));
            listProperty.Type = new CodeTypeReference(typeof(GalreTo.Runtime.Office.SharePoint.Lists.List));
            listProperty.GetStatements.Add(new CodeMethodReturnStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), "_list")));
            listProperty.SetStatements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), "_list"), new CodeCastExpression("BaseList", new CodePropertySetValueReferenceExpression())));
            _baseListAndView.Members.Add(listProperty);

            CodeMemberProperty viewProperty = new CodeMemberProperty();
            viewProperty.Name = "View";
            viewProperty.PrivateImplementationType = new CodeTypeReference(typeof(IListAndView));
            viewProperty.Type = new CodeTypeReference(typeof(GalreTo.Runtime.Office.SharePoint.Lists.View));
            viewProperty.GetStatements.Add(new CodeMethodReturnStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), "_view")));
            viewProperty.SetStatements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), "_view"), new CodeCastExpression("BaseView", new CodePropertySetValueReferenceExpression())));
            _baseListAndView.Members.Add(viewProperty);

            // Public properties with the generated types share the same fields as the explicit
            // ones.
            CodeMemberProperty listProperty2 = new CodeMemberProperty();
            listProperty2.Name = "List";
            listProperty2.Attributes = MemberAttributes.Public;
            listProperty2.Type = new CodeTypeReference("BaseList");
            listProperty2.GetStatements.Add(new CodeMethodReturnStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), "_list")));
            listProperty2.SetStatements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), "_list"), new CodeCastExpression("BaseList", new CodePropertySetValueReferenceExpression())));
            _baseListAndView.Members.Add(listProperty2);

            CodeMemberProperty viewProperty2 = new CodeMemberProperty();
            viewProperty2.Name = "View";
            viewProperty2.Attributes = MemberAttributes.Public;
            viewProperty2.Type = new CodeTypeReference("BaseView");
            viewProperty2.GetStatements.Add(new CodeMethodReturnStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), "_view")));
            viewProperty2.SetStatements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), "_view"), new CodeCastExpression("BaseView", new CodePropertySetValueReferenceExpression())));
            _baseListAndView.Members.Add(viewProperty2);

            ns.Types.Add(_baseListAndView);

            _baseList = new CodeTypeDeclaration();
            Helpers.AddGeneratedCodeAttribute(_baseList, this.ProductionFlags);
            _baseList.IsPartial = true;
            _baseList.Name = "BaseList";
            _baseList.BaseTypes.Add(typeof(GalreTo.Runtime.Office.SharePoint.Lists.List));
            ns.Types.Add(_baseList);

            _baseView = new CodeTypeDeclaration();
            Helpers.AddGeneratedCodeAttribute(_baseView, this.ProductionFlags);
            _baseView.IsPartial = true;
            _baseView.Name = "BaseView";
            _baseView.BaseTypes.Add(typeof(GalreTo.Runtime.Office.SharePoint.Lists.View));
            ns.Types.Add(_baseView);
        }

        /// <summary>
        /// Adds errors when the web site template folders or the source folders are empty. Each
        /// check runs when validating everything or the member named, under either its plain or its
        /// Editor name.
        /// </summary>
        protected override void Validate(IList<string> errors, string memberName)
        {
            base.Validate(errors, memberName);

            if (string.IsNullOrEmpty(memberName) || memberName == "WebSiteSourceDirectories" || memberName == "EditorWebSiteSourceDirectories")
            {
                if (string.IsNullOrEmpty(this.EditorWebSiteSourceDirectories))
                {
                    errors.Add(SR.GetString(SR.validationMandatoryPropertyValue, "WebSiteSourceDirectories"));
                }
            }
            if (string.IsNullOrEmpty(memberName) || memberName == "SourceDirectories" || memberName == "EditorSourceDirectories")
            {
                if (string.IsNullOrEmpty(this.EditorSourceDirectories))
                {
                    errors.Add(SR.GetString(SR.validationMandatoryPropertyValue, "SourceDirectories"));
                }
            }
        }


		/// <summary>
		/// Help page name, the same for every node.
		/// </summary>
		public override string GetHelpUrl(object node)
		{
			return "StandardProducers_MicrosoftOfficeLists.html";
		}

        /// <summary>
        /// Adds the office runtime assembly, located through its exception type, to the base
        /// references.
        /// </summary>
        protected override void AddReferences(IDictionary<string, object> context, IList<string> assemblies)
        {
            base.AddReferences(context, assemblies);

            // CodeFluent.Runtime.Office.dll
            assemblies.Add(typeof(GalreToRuntimeOfficeException).Assembly.Location);
        }
    }
}
