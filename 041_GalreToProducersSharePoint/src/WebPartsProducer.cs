/*
 * Generates SharePoint web parts for a project model and deploys them to a SharePoint site.
 * Settings come from this producer's XML element, and deployment paths are derived from the target
 * web.config. Each kind of web part is built by a child producer that receives this instance.
 * Produce runs the pipeline: it publishes settings as production parameters, then generates and
 * compiles the web parts against the runtime, SharePoint and model assemblies. After that it
 * writes MSBuild site-creator files, copies binaries and edits the trust config and web.config on
 * the target. Derived paths, the output name, the connection string and the method option table
 * are cached in fields that Reconfigure clears. The GetOptions overloads turn model nodes into
 * flag values for the generated code.
 */
using System;
using System.IO;
using System.Xml;
using GalreTo.Model;
using GalreTo.Model.Code;
using GalreTo.Model.Design;
using GalreTo.Model.UI;
using GalreTo.Producers.CodeDom;
using GalreTo.Producers.SharePoint.Resources;
using GalreTo.Producers.Office;
using GalreTo.Producers.CodeDom.UI.Web;
using GalreTo.Runtime.SharePoint;
using GalreTo.Runtime.Office;
using GalreTo.Runtime.Utilities;
using System.Collections.Generic;
using GalreTo.Model.Rules;
using GalreTo.Runtime.Rules;
using GalreTo.Model.Common.Design;
using System.ComponentModel;
using System.Drawing.Design;
using GalreTo.Runtime;
using System.Globalization;
using System.Web;

namespace GalreTo.Producers.SharePoint
{
	/// <summary>
	/// The namespace URI and prefix here are the same values returned by NamespaceUri and
	/// PreferredPrefix. The per-node attributes read by the GetOptions, GetAttribute and EndUser
	/// members are looked up in that namespace, not in the model's own attributes.
	/// </summary>
	[Producer("http://www.sytara.com/codefluent/producers.webparts/2008/1", "cfwp")]
	[DisplayName("SharePoint WebParts")]
	[Category("Web Producers")]
	public class WebPartsProducer : CodeDomBaseProducer
	{
        /// <summary>
        /// File name of the built-in icon resource. It is part of the default TitleIconImageUrl
        /// expression, GetCustomResourcePath never returns a custom path for it, and
        /// SaveResourceFile never lets it be suppressed.
        /// </summary>
        private const string CodeFluentIcon = "cf.gif";
        /// <summary>
        /// HRESULT compared with the error code of a Win32Exception raised while
        /// WebPartsAssemblyName reads the full name of the built output file.
        /// </summary>
        private const int COR_E_NEWER_RUNTIME = unchecked((int)0x8013101D);

		/// <summary>
		/// Child producers, each built with a reference to this instance so that they read the
		/// settings below. ProduceWebParts runs them in a fixed order, and Reconfigure replaces
		/// them all.
		/// </summary>
		private Producers.SharePoint.WebParts.SiteCreatorProducer _siteCreatorProducer;
		private Producers.SharePoint.WebParts.ProjectControlsProducer _projectControlsProducer;
		private Producers.SharePoint.WebParts.EntityGridPartProducer _entityGridPartProducer;
		private Producers.SharePoint.WebParts.EntityFormPartProducer _entityFormPartProducer;
		private Producers.SharePoint.WebParts.EntityMethodPartProducer _entityMethodPartProducer;
		private Producers.SharePoint.WebParts.EntityDataSourcePartProducer _entityDataSourcePartProducer;
		private Producers.SharePoint.WebParts.ProjectDescriptorProducer _projectDescriptorProducer;
		private Producers.SharePoint.WebParts.VirtualControlProviderProducer _virtualControlProviderProducer;
		/// <summary>
		/// Lazily computed values, where null means "not computed yet". Reconfigure sets each of
		/// them back to null so the next read recomputes it from the current XML element.
		/// </summary>
		private string _outputName;
		private string _sharePointAssembliesReferencePath;
		private string _trustConfigFilePath;
		private string _connectionString;
		/// <summary>
		/// Looked up by OfficeListProducer from the configured producer name and kept after the
		/// first non-null result.
		/// </summary>
		private ListProducer _listProducer;
		/// <summary>
		/// Found by scanning the project's producers; it stays null, and is searched again on the
		/// next read, when no matching producer exists.
		/// </summary>
		private WebControlsProducer _webControlsProducer;
		/// <summary>
		/// Filled once by ResolveMethodOptions for every eligible method of every entity and read
		/// by GetOptions(Method).
		/// </summary>
		private Dictionary<Method, MethodOptions> _methodOptions;
        /// <summary>
        /// Set once the short resource key warning has been raised, so that CheckShortResourceKeys
        /// reports it at most once per instance.
        /// </summary>
        private bool _shortResourceKeysChecked;

		/// <summary>
		/// Creates the same child producers that Reconfigure recreates, each bound to this
		/// instance.
		/// </summary>
		public WebPartsProducer()
		{
			this._projectControlsProducer = new Producers.SharePoint.WebParts.ProjectControlsProducer(this);
			this._siteCreatorProducer = new Producers.SharePoint.WebParts.SiteCreatorProducer(this);
			this._entityGridPartProducer = new Producers.SharePoint.WebParts.EntityGridPartProducer(this);
			this._entityFormPartProducer = new Producers.SharePoint.WebParts.EntityFormPartProducer(this);
			this._entityMethodPartProducer = new Producers.SharePoint.WebParts.EntityMethodPartProducer(this);
			this._entityDataSourcePartProducer = new Producers.SharePoint.WebParts.EntityDataSourcePartProducer(this);
			this._projectDescriptorProducer = new Producers.SharePoint.WebParts.ProjectDescriptorProducer(this);
			this._virtualControlProviderProducer = new Producers.SharePoint.WebParts.VirtualControlProviderProducer(this);
		}

		/// <summary>
		/// Rebuilds the child producers so they start from fresh state, and drops every cached
		/// path, name, producer lookup and the method option table. Without this, values computed
		/// from the previous XML element would be served again.
		/// </summary>
		protected override void Reconfigure()
		{
			base.Reconfigure();

			this._projectControlsProducer = new Producers.SharePoint.WebParts.ProjectControlsProducer(this);
			this._siteCreatorProducer = new Producers.SharePoint.WebParts.SiteCreatorProducer(this);
            this._entityGridPartProducer = new Producers.SharePoint.WebParts.EntityGridPartProducer(this);
            this._entityFormPartProducer = new Producers.SharePoint.WebParts.EntityFormPartProducer(this);
            this._entityMethodPartProducer = new Producers.SharePoint.WebParts.EntityMethodPartProducer(this);
			this._entityDataSourcePartProducer = new Producers.SharePoint.WebParts.EntityDataSourcePartProducer(this);
			this._projectDescriptorProducer = new Producers.SharePoint.WebParts.ProjectDescriptorProducer(this);
			this._virtualControlProviderProducer = new Producers.SharePoint.WebParts.VirtualControlProviderProducer(this);

			this._outputName = null;
			this._sharePointAssembliesReferencePath = null;
			this._trustConfigFilePath = null;
			this._connectionString = null;
			this._listProducer = null;
			this._webControlsProducer = null;
			this._methodOptions = null;
		}

		[Browsable(false)]
		public Producers.SharePoint.WebParts.ProjectControlsProducer ProjectControlsProducer
		{
			get
			{
				return _projectControlsProducer;
			}
		}

		[Browsable(false)]
		public Producers.SharePoint.WebParts.ProjectDescriptorProducer ProjectDescriptorProducer
		{
			get
			{
				return _projectDescriptorProducer;
			}
		}

		[Browsable(false)]
		public Producers.SharePoint.WebParts.SiteCreatorProducer SiteCreatorProducer
		{
			get
			{
				return _siteCreatorProducer;
			}
		}

		[Browsable(false)]
		public Producers.SharePoint.WebParts.EntityGridPartProducer EntityGridPartProducer
		{
			get
			{
				return _entityGridPartProducer;
			}
		}

		[Browsable(false)]
		public Producers.SharePoint.WebParts.EntityFormPartProducer EntityFormPartProducer
		{
			get
			{
				return _entityFormPartProducer;
			}
		}

		[Browsable(false)]
		public Producers.SharePoint.WebParts.EntityMethodPartProducer EntityMethodPartProducer
		{
			get
			{
				return _entityMethodPartProducer;
			}
		}

		[Browsable(false)]
		public Producers.SharePoint.WebParts.EntityDataSourcePartProducer EntityDataSourcePartProducer
		{
			get
			{
				return _entityDataSourcePartProducer;
			}
		}

		[Browsable(false)]
		public Producers.SharePoint.WebParts.VirtualControlProviderProducer VirtualControlProviderProducer
		{
			get
			{
				return _virtualControlProviderProducer;
			}
		}

		protected override string PreferredPrefix
		{
			get
			{
				return "cfwp";
			}
		}

		protected override string NamespaceUri
		{
			get { return "http://www.sytara.com/codefluent/producers.webparts/2008/1"; }
		}

		/// <summary>
		/// Nodes whose UI is disabled are never produced by this producer, whatever the base rule
		/// would decide for them.
		/// </summary>
		public override bool IsEnabled(Node node, bool def)
		{
			if (!node.UIEnabled) return false;
			return base.IsEnabled(node, def);
		}

        /// <summary>
        /// Used as the default for a method's runWithElevatedPrivileges attribute when
        /// IsPersistenceMethod accepts the method type. The next property is the default for every
        /// other method type. Both values are also published as production parameters.
        /// </summary>
        [Category("Security")]
        [Description("Determines if, by default, persistence methods (Load, Search, Count, Delete, Raw) must be ran with elevated privileges.")]
        [ModelLevel(ModelLevel.Technical)]
        [DefaultValue(false)]
        [DisplayName("Default Persistence Methods Elevated")]
        public virtual bool DefaultPersistenceMethodsElevated
        {
            get { return XmlUtilities.GetAttribute(Element, "defaultPersistenceMethodsElevated", false); }
            set { XmlUtilities.SetAttribute(Element, "defaultPersistenceMethodsElevated", value.ToString().ToLowerInvariant()); }
        }

        [Category("Security")]
        [Description("Determines if, by default, non persistence methods (Snippets, Rule) must be ran with elevated privileges.")]
        [ModelLevel(ModelLevel.Technical)]
        [DefaultValue(false)]
        [DisplayName("Default Non Persistence Methods Elevated")]
        public virtual bool DefaultNonPersistenceMethodsElevated
        {
            get { return XmlUtilities.GetAttribute(Element, "defaultNonPersistenceMethodsElevated", false); }
            set { XmlUtilities.SetAttribute(Element, "defaultNonPersistenceMethodsElevated", value.ToString().ToLowerInvariant()); }
        }

		/// <summary>
		/// When true, and OfficeListBaseUrl yields a value, UpdateWebConfigFile writes the office
		/// list base url into the runtime configuration section.
		/// </summary>
		[Category("Office Lists")]
		[Description("Determines if Office Lists support code must be produced.")]
		[DisplayName("Integrated Office Lists")]
		[ModelLevel(ModelLevel.File)]
		[DefaultValue(true)]
		public virtual bool IntegrateOfficeLists
		{
			get { return XmlUtilities.GetAttribute(Element, "integrateOfficeLists", true); }
			set { XmlUtilities.SetAttribute(Element, "integrateOfficeLists", value.ToString().ToLowerInvariant()); }
		}

		/// <summary>
		/// Name given to OfficeListProducer's producer lookup. It has no default, so a missing
		/// attribute passes null to the lookup.
		/// </summary>
		[Browsable(false)]
		public virtual string OfficesListProducerName
		{
			get { return XmlUtilities.GetAttribute(Element, "officeListsProducerName", (string)null); }
		}

		/// <summary>
		/// Each Editor* property exposes the raw XML attribute to the designer. The matching
		/// Browsable(false) property computes the value actually used, applying defaults and format
		/// placeholders.
		/// </summary>
		[Category("Office Lists")]
		[Description("Defines the base url for Office Lists. If unspecified '{1}/OfficeLists' will be used, {1} being the value of the Site Url property.")]
		[ModelLevel(ModelLevel.File)]
		[DefaultValue(null)]
		[DisplayName("Base Url")]
		public virtual string EditorOfficeListBaseUrl
		{
			get { return XmlUtilities.GetAttribute(Element, "officeListBaseUrl", (string)null); }
			set { XmlUtilities.SetAttribute(Element, "officeListBaseUrl", value); }
		}

		[Browsable(false)]
		public virtual string OfficeListBaseUrl
		{
			get
			{
				string url = XmlUtilities.GetAttribute(Element, "officeListBaseUrl", "{1}/OfficeLists");
				if (url != null)
				{
					// SiteUrl may itself throw when no site url is configured and the SharePoint
					// directory setting is missing.
					string surl = this.SiteUrl;
					if (surl != null && surl.EndsWith("/"))
						surl = surl.Substring(0, surl.Length - 1);
					url = String.Format(CultureInfo.CurrentCulture, url, Project.DefaultNamespace, surl);
				}
				return url;
			}
		}

		public virtual ListProducer OfficeListProducer
		{
			get
			{
				// The cast result is cached only when the lookup returns a producer; a null result
				// leads to another lookup on the next read.
				if (this._listProducer == null)
					this._listProducer = (ListProducer)CodeDomBaseProducer.GetProducer(this.Project, this.OfficesListProducerName, typeof(ListProducer), false);
				return this._listProducer;
			}
		}

		public override string OutputName
		{
			get
			{
				// An explicit outputName attribute wins. Otherwise the model assembly name gets
				// the web parts suffix as its new extension, so 'Sample.dll' becomes
				// 'Sample.Web.UI.WebControls.WebParts.dll'. Either way the name is formatted with
				// {0} as the default namespace and then cached.
				if (this._outputName == null)
				{
					this._outputName = XmlUtilities.GetAttribute(Element, "outputName", (string)null);
					if (this._outputName == null)
						this._outputName = Path.ChangeExtension(ModelProducer.OutputName, WebPartsNamespaceSuffix + ".dll");
					_outputName = String.Format(CultureInfo.CurrentCulture, _outputName, Project.DefaultNamespace);
				}
				return this._outputName;
			}
			set
			{
				// Overrides the cached value directly. The getter goes back to the XML attribute
				// only while the stored value is null.
				this._outputName = ConvertUtilities.Nullify(value, true);
			}
		}

		[Category("Deployment")]
		[Description("Defines the web.config path for the blob handler. If not specified, 'blobhandler.ashx' will be used")]
		[ModelLevel(ModelLevel.File)]
		[DefaultValue(null)]
		[DisplayName("Blob Handler Path")]
		public virtual string EditorBlobHandlerPath
		{
			get { return XmlUtilities.GetAttribute(Element, "blobHandlerPath", (string)null); }
            set { XmlUtilities.SetAttribute(Element, "blobHandlerPath", value);}
        }

		[Browsable(false)]
		public virtual string BlobHandlerPath
		{
			get
			{
				// A missing attribute falls back to 'blobhandler.ashx'. {0} is replaced by the
				// default namespace, and the result is XML-escaped before it is handed to the
				// web.config helper.
				string path = XmlUtilities.GetAttribute<string>(Element, "blobHandlerPath", null);
                if (path == null)
                    path = "blobhandler.ashx";
				return ConvertUtilities.EscapeXml(String.Format(path, Project.DefaultNamespace));
			}
		}

		[Browsable(false)]
		public virtual string VirtualControlProviderName
		{
			get
			{
				// The default 'CF_VCP_{0}' becomes 'CF_VCP_Sample' for the namespace 'Sample'.
				// UpdateWebConfigFile registers the virtual control provider module under this
				// name.
				string name = XmlUtilities.GetAttribute(Element, "virtualControlProviderName", (string)null);
				if (name == null)
					name = "CF_VCP_{0}";
				return ConvertUtilities.EscapeXml(String.Format(name, Project.DefaultNamespace));
			}
		}

		[Browsable(false)]
		public virtual string PermissionSetName
		{
			get
			{
				// Permission set used in the trust config for the web parts, model and model web
				// assemblies. The default 'CF_{0}' gives 'CF_Sample' for the namespace 'Sample'.
				string name = XmlUtilities.GetAttribute(Element, "permissionSetName", (string)null);
				if (name == null)
					name = "CF_{0}";
				return String.Format(name, Project.DefaultNamespace);
			}
		}

		[Browsable(false)]
		public virtual string WebPartsNamespaceSuffix
		{
			get
			{
				// Appended to the default namespace by WebPartsNamespace, used as the new
				// extension in the default OutputName, and passed as {1} when an explicit assembly
				// name is formatted.
				return XmlUtilities.GetAttribute(Element, "webPartsNamespaceSuffix", ".Web.UI.WebControls.WebParts");
			}
		}
      
		[Category("Deployment")]
		[Description("Defines the directory where the target web.config is located. It is recommended to use an absolute share format (\\\\server\\c$\\path) path.")]
		[ModelLevel(ModelLevel.File)]
		[Editor(typeof(FolderNameEditor), typeof(UITypeEditor))]
		[DefaultValue(null)]
		[DisplayName("SharePoint Directory")]
		public virtual string EditorSharePointDirectory
		{
            get { return XmlUtilities.GetAttribute(Element, "sharePointDirectory", (string)null); }
            set { XmlUtilities.SetAttribute(Element, "sharePointDirectory", value); }
		}

		[Browsable(false)]
		public string SharePointDirectory
		{
			get
			{
                // This is a required setting. Web.config, trust config, local directory, site url
                // and SharePoint assembly paths all fall back to it, so each of them throws this
                // exception when it is missing and they have no value of their own.
                string path = XmlUtilities.GetAttribute<string>(Element, "sharePointDirectory", null);
                if (path == null)
                    throw new CodeFluentSharePointProducerException(SR.GetString("invalidSharePointDirectory"));

                return path;
			}
		}

		[Category("Site Creator")]
		[Description("Defines the directory where the target web.config is located. This directory will be used on the target SharePoint server for the Site Creator files. If unspecified, the SharePoint Directory will be converted to a local path, if possible.")]
		[ModelLevel(ModelLevel.File)]
		[Editor(typeof(FolderNameEditor), typeof(UITypeEditor))]
		[DefaultValue(null)]
		[DisplayName("SharePoint Local Directory")]
		public virtual string EditorSharePointLocalDirectory
		{
			get { return XmlUtilities.GetAttribute(Element, "sharePointLocalDirectory", (string)null); }
			set { XmlUtilities.SetAttribute(Element, "sharePointLocalDirectory", value); }
		}

		[Browsable(false)]
		public string SharePointLocalDirectory
		{
			get
			{
				// An explicit non-empty local directory wins. Otherwise the SharePoint directory
				// is used, and an administrative share path is mapped to the matching drive path
				// on the server.
				string path = XmlUtilities.GetAttribute<string>(Element, "sharePointLocalDirectory", null);
				if (!String.IsNullOrEmpty(path))
					return path;

				path = SharePointDirectory;
				if (path.StartsWith("\\\\"))
				{
					// convert path to a local path
					string[] ss = path.Split(new char[] { '\\' }, 3, StringSplitOptions.RemoveEmptyEntries);
					if (ss.Length > 1)
					{
						string v = ss[1];
						if (v.Length == 2 && v[1] == '$')
							path = String.Format("{0}:\\{1}", v[0], ss[2]);
					}
				}

				return path;
			}
		}

		[Browsable(false)]
		public string WebPartsNamespace
		{
			get
			{
				// Without an explicit value, the namespace is the default namespace followed by
				// the suffix; 'Sample' with the default suffix gives
				// 'Sample.Web.UI.WebControls.WebParts'.
				string ns = XmlUtilities.GetAttribute<string>(Element, "webPartsNamespace", null);
				if (ns == null)
					ns = String.Format("{0}{1}", Project.DefaultNamespace, WebPartsNamespaceSuffix);
				return ns;
			}
		}

		[Category("Deployment")]
		[Description("Defines the full name of the webparts assembly. May be necessary if the compiled assembly targets a newer CLR. If unspecified, CodeFluent Entities will try to determine it automatically.")]
		[ModelLevel(ModelLevel.Technical)]
		[DefaultValue(null)]
		[DisplayName("WebParts Assembly Name")]
		public virtual string EditorWebPartsAssemblyName
		{
			get { return XmlUtilities.GetAttribute(Element, "webPartsAssemblyName", (string)null); }
			set { XmlUtilities.SetAttribute(Element, "webPartsAssemblyName", value); }
		}

		[Browsable(false)]
		public string WebPartsAssemblyName
		{
			get
			{
				// Without an explicit name, the full name is read from the built output file, but
				// only if that file exists. An explicit name is formatted with {0} as the default
				// namespace and {1} as the suffix. When neither applies, the result is null.
				string name = XmlUtilities.GetAttribute<string>(Element, "webPartsAssemblyName", null);
				if (name == null && !String.IsNullOrEmpty(this.OutputName) && File.Exists(this.OutputName))
				{
					try
					{
						name = AssemblyUtilities.GetAssemblyFullName(this.OutputName);
					}
					catch (Win32Exception ex)
					{
						// A failure carrying the newer-runtime code is rethrown as a producer
						// error that asks for the name to be configured. Any other Win32Exception
						// propagates unchanged.
						if (ex.ErrorCode == COR_E_NEWER_RUNTIME)
							throw new CodeFluentSharePointProducerException(SR.GetString("needToSpecifyAssemblyName", this.OutputName), ex);
						throw;
					}
				}
				else if (name != null)
				{
					name = String.Format(name, Project.DefaultNamespace, WebPartsNamespaceSuffix);
				}

				return name;
			}
		}

		[Category("Deployment")]
		[Description("Defines the web.config file path. If unspecified, the SharePoint Directory will be used as a containing directory.")]
		[ModelLevel(ModelLevel.File)]
		[Editor(typeof(ConfigFilePathEditor), typeof(UITypeEditor))]
		[DefaultValue(null)]
		[DisplayName("web.config Path")]
		public virtual string EditorWebConfigFilePath
		{
			get { return XmlUtilities.GetAttribute(Element, "webConfigFilePath", (string)null); }
			set { XmlUtilities.SetAttribute(Element, "webConfigFilePath", value); }
		}

		[Browsable(false)]
		public string WebConfigFilePath
		{
			get
			{
                // A missing value gives SharePointDirectory\web.config. A relative value such as
                // 'sub\web.config' is combined with SharePointDirectory, and a rooted value is
                // used as it is.
                string path = XmlUtilities.GetAttribute<string>(Element, "webConfigFilePath", null);
                if (path == null)
                    path = Path.Combine(SharePointDirectory, "web.config");
                if (!Path.IsPathRooted(path))
                    path = Path.Combine(SharePointDirectory, path);
                return path;
			}
		}

		[Category("Site Creator")]
		[Description("Defines the web.config file path used by the Site Creator MsBuild Task. If unspecified, the SharePoint Local Directory will be used as a containing directory.")]
		[ModelLevel(ModelLevel.File)]
		[Editor(typeof(ConfigFilePathEditor), typeof(UITypeEditor))]
		[DefaultValue(null)]
		[DisplayName("web.config Local Path")]
		public virtual string EditorWebConfigLocalFilePath
		{
			get { return XmlUtilities.GetAttribute(Element, "webConfigLocalFilePath", (string)null); }
			set { XmlUtilities.SetAttribute(Element, "webConfigLocalFilePath", value); }
		}

		[Browsable(false)]
		public string WebConfigLocalFilePath
		{
			get
			{
				// Same rules as WebConfigFilePath, but based on SharePointLocalDirectory, so the
				// result names the file as seen on the server. The site creator task assembly is
				// located from it.
				string path = XmlUtilities.GetAttribute<string>(Element, "webConfigLocalFilePath", null);
				if (path == null)
					path = Path.Combine(SharePointLocalDirectory, "web.config");
				if (!Path.IsPathRooted(path))
					path = Path.Combine(SharePointLocalDirectory, path);
				return path;
			}
		}

		[Category("Deployment")]
		[Description("Defines the [trust].config file path. If unspecified, CodeFluent will try to locate it using the Web Config File Path.")]
		[ModelLevel(ModelLevel.File)]
		[Editor(typeof(ConfigFilePathEditor), typeof(UITypeEditor))]
		[DefaultValue(null)]
		[DisplayName("trust.config Path")]
		public virtual string EditorTrustConfigFilePath
		{
			get { return XmlUtilities.GetAttribute(Element, "trustConfigFilePath", (string)null); }
			set { XmlUtilities.SetAttribute(Element, "trustConfigFilePath", value); }
		}

		[Browsable(false)]
		public string TrustConfigFilePath
		{
			get
			{
				// Computed once and cached. Without an explicit value, the policyFile of the
				// WSS_Minimal trust level declared in web.config is used. A web.config that cannot
				// be loaded, or that lacks that trust level, raises a producer exception.
				if (this._trustConfigFilePath == null)
				{
					this._trustConfigFilePath = XmlUtilities.GetAttribute<string>(Element, "trustConfigFilePath", null);
					if (this._trustConfigFilePath == null)
					{
						XmlDocument xdoc = new XmlDocument();
						try
						{
							xdoc.Load(this.WebConfigFilePath);
						}
						catch (Exception ex)
						{
							throw new CodeFluentSharePointProducerException(SR.GetString("invalidWebConfigFilePath",this.WebConfigFilePath), ex);
						}

						XmlAttribute att = xdoc.SelectSingleNode("configuration/system.web/securityPolicy/trustLevel[@name='WSS_Minimal']/@policyFile") as XmlAttribute;
						if (att == null)
							throw new CodeFluentSharePointProducerException(SR.GetString("cannotFindWssMinimalTrustLevel",this.WebConfigFilePath));
						this._trustConfigFilePath = att.Value;
					}

					// A relative policy file name is taken as relative to the SharePoint
					// directory, not to the current directory.
					if (!Path.IsPathRooted(this._trustConfigFilePath))
						this._trustConfigFilePath = Path.Combine(this.SharePointDirectory, this._trustConfigFilePath);

					// When the resolved path is on a local drive but web.config is reached through
					// a UNC share, the drive root is replaced by the share root. For example,
					// 'C:\hive\config\t.config' with web.config at '\\srv\c$\site\web.config'
					// becomes '\\srv\c$\hive\config\t.config'.
					string rt = Path.GetPathRoot(this._trustConfigFilePath);
					if (rt != null)
					{
						if (!rt.StartsWith("\\"))
						{
							string rt2 = Path.GetPathRoot(this.WebConfigFilePath);
							if (rt2 != null && rt2.StartsWith("\\"))
							{
								this._trustConfigFilePath = Path.Combine(rt2, this._trustConfigFilePath.Substring(rt.Length));
							}
						}
					}
				}
				return this._trustConfigFilePath;
			}
		}

		[Category("Compilation")]
		[Description("Defines the directory that contains the Microsoft.SharePoint.dll. If unspecified, this will be determined using the Web Config File Path.")]
		[ModelLevel(ModelLevel.File)]
		[Editor(typeof(FolderNameEditor), typeof(UITypeEditor))]
		[DefaultValue(null)]
		[DisplayName("SharePoint Assemblies Directory")]
		public virtual string EditorSharePointAssembliesReferencePath
		{
			get { return XmlUtilities.GetAttribute(Element, "sharePointAssembliesReferencePath", (string)null); }
			set { XmlUtilities.SetAttribute(Element, "sharePointAssembliesReferencePath", value); }
		}

		[Browsable(false)]
		public string SharePointAssembliesReferencePath
		{
			get
			{
				// Cached after the first read. When no value is configured and web.config exists,
				// the folder is derived from the WSS_Minimal policy file by going up two
				// directories and into ISAPI, so 'X:\hive\config\t.config' gives 'X:\hive\ISAPI'.
				if (this._sharePointAssembliesReferencePath == null)
				{
					this._sharePointAssembliesReferencePath = XmlUtilities.GetAttribute<string>(Element, "sharePointAssembliesReferencePath", null);
					if (this._sharePointAssembliesReferencePath == null && File.Exists(WebConfigFilePath))
					{
						XmlDocument xdoc = new XmlDocument();
						try
						{
							xdoc.Load(this.WebConfigFilePath);
						}
						catch (Exception ex)
						{
							throw new CodeFluentSharePointProducerException(SR.GetString("invalidWebConfigFilePath",this.WebConfigFilePath), ex);
						}

						XmlAttribute att = xdoc.SelectSingleNode("configuration/system.web/securityPolicy/trustLevel[@name='WSS_Minimal']/@policyFile") as XmlAttribute;
						if (att == null)
							throw new CodeFluentSharePointProducerException(SR.GetString("cannotFindWssMinimalTrustLevel",this.WebConfigFilePath));

						this._sharePointAssembliesReferencePath = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(att.Value)), "ISAPI");
					}
					// With no setting and no web.config on disk there is nothing to derive from,
					// and the property throws.
					if (this._sharePointAssembliesReferencePath == null)
						throw new CodeFluentSharePointProducerException(SR.GetString("missingSharePointAssembliesReferencePath"));

					// Relative paths and local drive roots are then handled exactly as in
					// TrustConfigFilePath: the path is combined with the SharePoint directory and
					// re-rooted onto the web.config share.
					if (!Path.IsPathRooted(this._sharePointAssembliesReferencePath))
						this._sharePointAssembliesReferencePath = Path.Combine(this.SharePointDirectory, this._sharePointAssembliesReferencePath);

					string rt = Path.GetPathRoot(this._sharePointAssembliesReferencePath);
					if (rt != null)
					{
						if (!rt.StartsWith("\\"))
						{
							string rt2 = Path.GetPathRoot(this.WebConfigFilePath);
							if (rt2 != null && rt2.StartsWith("\\"))
							{
								this._sharePointAssembliesReferencePath = Path.Combine(rt2, this._sharePointAssembliesReferencePath.Substring(rt.Length));
							}
						}
					}

					// The folder is accepted only if it contains Microsoft.SharePoint.dll, because
					// AddCompilationReferences references that file from here.
					if (!File.Exists(Path.Combine(this._sharePointAssembliesReferencePath, "Microsoft.SharePoint.dll")))
						throw new CodeFluentSharePointProducerException(SR.GetString("invalidSharePointAssembliesReferencePath", this._sharePointAssembliesReferencePath));
				}
				return this._sharePointAssembliesReferencePath;
			}
		}

		[Category("Deployment")]
		[Description("Defines the connection string that will be specified in the target SharePoint web.config file. If unspecified, the project default connection string will be used.")]
		[ModelLevel(ModelLevel.File)]
		[DefaultValue(null)]
		[DisplayName("Remote Connection String")]
		public virtual string EditorConnectionString
		{
			get { return XmlUtilities.GetAttribute(Element, "connectionString", (string)null); }
			set { XmlUtilities.SetAttribute(Element, "connectionString", value); }
		}

		[Browsable(false)]
		public string ConnectionString
		{
			get
			{
				if (this._connectionString == null)
				{
					// The attribute is a format string where {0} is the default namespace escaped
					// as a database name and {1} the project default connection string. The
					// default '{1}' therefore copies the project's connection string unchanged.
					// The result is cached.
					this._connectionString = XmlUtilities.GetAttribute<string>(Element, "connectionString", null);
					if (this._connectionString == null)
						this._connectionString = "{1}";
					this._connectionString = String.Format(CultureInfo.CurrentCulture, this._connectionString, GalreToConfiguration.EscapeDatabaseName(Project.DefaultNamespace), Project.DefaultConnectionString);
				}
				return this._connectionString;
			}
		}

		[Category("Deployment")]
		[Description("Determines if produced files must be deployed to a target SharePoint server.")]
		[ModelLevel(ModelLevel.Technical)]
		[DefaultValue(true)]
		[DisplayName("Deploy")]
		public virtual bool MustDeploy
		{
			// This is the master switch. It is the default for MustCopyBinaries,
			// MustUpdateTrustConfigFile and MustUpdateWebConfigFile, and part of the
			// MustProduceSiteCreatorFiles default; each of these can still be set on its own.
			get { return XmlUtilities.GetAttribute(Element, "deploy", true); }
			set { XmlUtilities.SetAttribute(Element, "deploy", value.ToString().ToLowerInvariant()); }
		}

        /// <summary>
        /// Overridden only to attach designer attributes, with base behavior. When true, Produce
        /// skips generation and compilation, but the site creator and deployment steps still run.
        /// </summary>
        [Category("Deployment")]
        [ModelLevel(ModelLevel.Technical)]
		public override bool MustSkipProduction
		{
			get
			{
				return base.MustSkipProduction;
			}
			set
			{
				base.MustSkipProduction = value;
			}
		}

		[Category("Deployment")]
		[Description("Determines if binaries must be copied to a target SharePoint server.")]
		[ModelLevel(ModelLevel.File)]
		[DefaultValue(true)]
		[DisplayName("Copy Binaries")]
		public virtual bool MustCopyBinaries
		{
			// The default follows MustDeploy. This value is in turn the default for the
			// per-assembly copy flags below.
			get { return XmlUtilities.GetAttribute(Element, "copyBinaries", MustDeploy); }
			set { XmlUtilities.SetAttribute(Element, "copyBinaries", value.ToString().ToLowerInvariant()); }
		}

		[Browsable(false)]
		public virtual bool MustCopyModelWeb
		{
			get
			{
				// The model web assembly is copied only when the HTTP handler comes from the web
				// controls producer. In that case the copyModelWeb attribute decides, falling back
				// to MustCopyBinaries.
				if (!this.MustUseWebControlsProducerHttpHandler)
					return false;
				return XmlUtilities.GetAttribute(Element, "copyModelWeb", this.MustCopyBinaries);
			}
		}

		[Browsable(false)]
		public virtual bool MustCopyRuntimeWeb
		{
			get
			{
				return XmlUtilities.GetAttribute(Element, "copyRuntimeWeb", this.MustCopyBinaries);
			}
		}

		[Browsable(false)]
		public virtual bool MustCopyRuntimeOffice
		{
			get
			{
				return XmlUtilities.GetAttribute(Element, "copyRuntimeOffice", this.MustCopyBinaries);
			}
		}

		[Browsable(false)]
		public virtual bool MustCopyRuntimeSharePoint
		{
			get
			{
				return XmlUtilities.GetAttribute(Element, "copyRuntimeSharePoint", this.MustCopyBinaries);
			}
		}

		[Category("Deployment")]
		[Description("Determines if the target [trust].config file must be updated.")]
		[ModelLevel(ModelLevel.File)]
		[DefaultValue(true)]
		[DisplayName("Update [trust].config")]
		public bool MustUpdateTrustConfigFile
		{
			get { return XmlUtilities.GetAttribute(Element, "updateTrustConfigFile", MustDeploy); }
			set { XmlUtilities.SetAttribute(Element, "updateTrustConfigFile", value.ToString().ToLowerInvariant()); }
		}

		[Category("Deployment")]
		[Description("Determines if the target web.config file must be updated.")]
		[ModelLevel(ModelLevel.File)]
		[DefaultValue(true)]
		[DisplayName("Update web.config")]
		public bool MustUpdateWebConfigFile
		{
			get { return XmlUtilities.GetAttribute(Element, "updateWebConfigFile", MustDeploy); }
			set { XmlUtilities.SetAttribute(Element, "updateWebConfigFile", value.ToString().ToLowerInvariant()); }
		}

		[Browsable(false)]
		public bool MustProduceResources
		{
			get
			{
				return XmlUtilities.GetAttribute(Element, "produceResources", true);
			}
		}

		[Category("Site Creator")]
		[Description("Determines if Site Creator source files must be produced.")]
		[ModelLevel(ModelLevel.File)]
		[DefaultValue(true)]
		[DisplayName("Produce Source Files")]
		public bool MustProduceSiteCreator
		{
			get { return XmlUtilities.GetAttribute(Element, "produceSiteCreator", true); }
			set { XmlUtilities.SetAttribute(Element, "produceSiteCreator", value.ToString().ToLowerInvariant()); }
		}

		[Category("Site Creator")]
		[Description("Determines if MsBuild task file must be produced.")]
		[ModelLevel(ModelLevel.File)]
		[DefaultValue(true)]
		[DisplayName("Produce MsBuild Task Files")]
		public bool MustProduceSiteCreatorFiles
		{
			get
			{
				// The default is true only when MustDeploy and MustProduceSiteCreator are both
				// true. An explicit produceSiteCreatorFiles attribute overrides that default in
				// either direction.
				bool def = MustDeploy;
				if (def)
					def = MustProduceSiteCreator;
				return XmlUtilities.GetAttribute(Element, "produceSiteCreatorFiles", def);
			}
			set { XmlUtilities.SetAttribute(Element, "produceSiteCreatorFiles", value.ToString().ToLowerInvariant()); }
		}

		/// <summary>
		/// Written as a lowercase boolean onto the generated SiteCreatorTask element, and also
		/// published as a production parameter by Produce. The same applies to the next property.
		/// </summary>
		[Category("Deployment")]
		[Description("Determines if site creator uses entity category path instead of entity namespace when creating the document library folders.")]
		[ModelLevel(ModelLevel.File)]
		[DefaultValue(false)]
		[DisplayName("Site Creator Uses Category Path")]
		public virtual bool SiteCreatorUsesCategoryPath
		{
			get { return XmlUtilities.GetAttribute(Element, "siteCreatorUsesCategoryPath", false); }
			set { XmlUtilities.SetAttribute(Element, "siteCreatorUsesCategoryPath", value.ToString().ToLowerInvariant()); }
		}

		[Category("Deployment")]
		[Description("Determines if site creator uses the assembly full name when importing web parts. You probably need to set this if web parts are installed in the GAC.")]
		[ModelLevel(ModelLevel.Technical)]
		[DefaultValue(false)]
        [DisplayName("Site Creator Usess Assembly Qualified Type Name")]
		public virtual bool SiteCreatorUsesAssemblyQualifiedTypeName
		{
			get { return XmlUtilities.GetAttribute(Element, "siteCreatorUsesAssemblyQualifiedTypeName", false); }
			set { XmlUtilities.SetAttribute(Element, "siteCreatorUsesAssemblyQualifiedTypeName", value.ToString().ToLowerInvariant()); }
		}

		[Browsable(false)]
		public string TitleIconImageUrl
		{
			// The default is not a URL but the text of a call expression that names the built-in
			// icon; a custom value replaces that text.
			get { return XmlUtilities.GetAttribute(Element, "titleIconImageUrl", "GetWebResourceUrl(\"" + CodeFluentIcon + "\")"); }
			set { XmlUtilities.SetAttribute(Element, "titleIconImageUrl", value); }
		}

		[Category("Site Creator")]
		[Description("Defines the Site Creator target directory.")]
		[ModelLevel(ModelLevel.File)]
		[Editor(typeof(FolderNameEditor), typeof(UITypeEditor))]
		[DefaultValue("SiteCreatorFiles")]
		[DisplayName("Site Creator Target Directory")]
		public string SiteCreatorTargetDirectory
		{
            // Relative to the model producer's full target directory. ProduceSiteCreatorFiles
            // writes the MSBuild file, both batch files and the web part header files there.
            get { return XmlUtilities.GetAttribute(Element, "siteCreatorTargetDirectory", "SiteCreatorFiles"); }
            set { XmlUtilities.SetAttribute(Element, "siteCreatorTargetDirectory", value); }
		}

		[Category("Site Creator")]
		[Description("Defines the target SharePoint url. This url is used by the Site Creator MsBuild Task, and as a base url for Office Lists integration. If unspecified, it will be computed from SharePoint Directory.")]
		[ModelLevel(ModelLevel.File)]
		[DefaultValue(null)]
		[DisplayName("Site Url")]
		public virtual string EditorSiteUrl
		{
			get { return XmlUtilities.GetAttribute(Element, "siteUrl", (string)null); }
			set { XmlUtilities.SetAttribute(Element, "siteUrl", value); }
		}

		[Browsable(false)]
		public string SiteUrl
		{
			get
			{
				string url = XmlUtilities.GetAttribute<string>(Element, "siteUrl", null);
				if (!String.IsNullOrEmpty(url))
					return url;
				string dir = this.SharePointDirectory;
				if (dir.StartsWith("\\\\"))
				{
					int pos = dir.IndexOf('\\', 3);
					if (pos < 0)
						dir = dir.Substring(2);
					else
						dir = dir.Substring(2, pos - 2);
					return Uri.UriSchemeHttp + "://" + dir;
				}
                return null;
			}
		}

		[Browsable(false)]
		public WebControlsProducer WebControlsProducer
		{
			get
			{
				// The first project producer whose type name begins with the WebControlsProducer
				// full name is used, which also matches an assembly-qualified name. Its instance
				// is cast and cached.
				if (this._webControlsProducer == null)
				{
					foreach (Producer producer in this.Project.Producers)
					{
						if (producer.TypeName.StartsWith(typeof(WebControlsProducer).FullName))
						{
							this._webControlsProducer = (WebControlsProducer)producer.Instance;
							break;
						}
					}
				}
				return this._webControlsProducer;
			}
		}

		[Browsable(false)]
		public bool MustUseWebControlsProducerHttpHandler
		{
			get
			{
				// True when the model producer does not produce a web handler itself and a web
				// controls producer exists. This decides whose handler type is registered and
				// whether the model web assembly is copied.
				return !this.ModelProducer.MustProduceWebHandler && this.WebControlsProducer != null;
			}
		}

		[Browsable(false)]
		public string HttpHandlerTypeName
		{
			get
			{
				// Builds 'Namespace.Type, AssemblyFileName' from whichever producer supplies the
				// handler, using the file name of its output without extension. An
				// httpHandlerTypeName attribute replaces the computed value. UpdateWebConfigFile
				// catches a producer exception raised while evaluating it.
				string value;
				if (this.MustUseWebControlsProducerHttpHandler)
				{
					value = this.WebControlsProducer.HttpHandlerNamespace + "." + this.WebControlsProducer.HttpHandlerTypeName + ", " + Path.GetFileNameWithoutExtension(this.WebControlsProducer.OutputName);
				}
				else
				{
					value = this.ModelProducer.HttpHandlerProducer.HttpHandlerNamespace + "." + this.ModelProducer.HttpHandlerProducer.HttpHandlerTypeName + ", " + Path.GetFileNameWithoutExtension(this.ModelProducer.OutputName);
				}
				return XmlUtilities.GetAttribute<string>(Element, "httpHandlerTypeName", value);
			}
		}

		/// <summary>
		/// Probes for the web controls output in order. First it tries the name as given, relative
		/// to the current directory. Then, inside a web request, it tries the request's bin folder;
		/// outside one, it tries the current directory and finally the folder of the runtime office
		/// assembly. The last candidate is returned even when no file exists there. Null is
		/// returned when there is no web controls producer.
		/// </summary>
		public string GetModelWebDllPath()
		{
			if (this.WebControlsProducer == null)
				return null;
			string file = WebControlsProducer.OutputName;

			string dllPath = file;
			if (!File.Exists(dllPath))
			{
				if (HttpContext.Current != null)
				{
					dllPath = HttpContext.Current.Request.MapPath(@"bin\" + file);
				}
				else
				{
					dllPath = Path.Combine(Path.GetFullPath("."), file);
					if (!File.Exists(dllPath))
					{
						Uri uri = new Uri(typeof(GalreToRuntimeOfficeException).Assembly.CodeBase);
						string local = Path.GetDirectoryName(uri.LocalPath);
						if (local != null)
							dllPath = Path.Combine(local, file);
					}
				}
			}
			return dllPath;
		}

		/// <summary>
		/// Same probe order as GetModelWebDllPath, for the fixed runtime office list assembly name,
		/// falling back to the folder holding the runtime office assembly.
		/// </summary>
		public static string GetRuntimeOfficeDllPath()
		{
			string dllPath = @"GalreTo.Runtime.Office.SharePoint.Lists.dll";
			if (!File.Exists(dllPath))
			{
				if (HttpContext.Current != null)
				{
					dllPath = HttpContext.Current.Request.MapPath(@"bin\GalreTo.Runtime.Office.SharePoint.Lists.dll");
				}
				else
				{
					dllPath = Path.Combine(Path.GetFullPath("."), "GalreTo.Runtime.Office.SharePoint.Lists.dll");
					if (!File.Exists(dllPath))
					{
						Uri uri = new Uri(typeof(GalreToRuntimeOfficeException).Assembly.CodeBase);
						string local = Path.GetDirectoryName(uri.LocalPath);
						if (local != null)
						{
							dllPath = Path.Combine(local, "GalreTo.Runtime.Office.SharePoint.Lists.dll");
						}
					}
				}
			}
			return dllPath;
		}

		/// <summary>
		/// Same probe order again, for the SharePoint runtime assembly, anchored on the folder of
		/// the assembly that defines the SharePoint runtime exception.
		/// </summary>
		public static string GetRuntimeSharePointDllPath()
		{
			string dllPath = @"GalreTo.Runtime.SharePoint.dll";
			if (!File.Exists(dllPath))
			{
				if (HttpContext.Current != null)
				{
					dllPath = HttpContext.Current.Request.MapPath(@"bin\GalreTo.Runtime.SharePoint.dll");
				}
				else
				{
					dllPath = Path.Combine(Path.GetFullPath("."), "GalreTo.Runtime.SharePoint.dll");
					if (!File.Exists(dllPath))
					{
						Uri uri = new Uri(typeof(GalreToRuntimeSharePointException).Assembly.CodeBase);
						string local = Path.GetDirectoryName(uri.LocalPath);
						if (local != null)
						{
							dllPath = Path.Combine(local, "GalreTo.Runtime.SharePoint.dll");
						}
					}
				}
			}
			return dllPath;
		}
        
		/// <summary>
		/// Steps run in this order: publish settings, generate and compile, write site creator
		/// files, then deploy. Compilation must come before UpdateWebConfigFile, because that
		/// method skips the safe control, handler and module entries when the output assembly is
		/// missing.
		/// </summary>
		public override void Produce()
		{
			base.Produce();

			// Reading these paths here resolves them early; a missing SharePoint directory, or an
			// unreadable web.config for the trust path, fails before generation starts.
			if (this.MustUpdateWebConfigFile)
				RaiseProduction(this, ProductionEventArgs.CreateParameterValue("WebConfigFilePath", WebConfigFilePath));
			if (this.MustUpdateTrustConfigFile)
				RaiseProduction(this, ProductionEventArgs.CreateParameterValue("TrustConfigFilePath", TrustConfigFilePath));

			RaiseProduction(this, ProductionEventArgs.CreateParameterValue("MustUpdateWebConfigFile", MustUpdateWebConfigFile));
			RaiseProduction(this, ProductionEventArgs.CreateParameterValue("MustUpdateTrustConfigFile", MustUpdateTrustConfigFile));
			RaiseProduction(this, ProductionEventArgs.CreateParameterValue("MustCopyBinaries", MustCopyBinaries));
			RaiseProduction(this, ProductionEventArgs.CreateParameterValue("OutputName", OutputName));

            RaiseProduction(this, ProductionEventArgs.CreateParameterValue("DefaultPersistenceMethodsElevated", this.DefaultPersistenceMethodsElevated));
            RaiseProduction(this, ProductionEventArgs.CreateParameterValue("DefaultNonPersistenceMethodsElevated", this.DefaultNonPersistenceMethodsElevated));
            RaiseProduction(this, ProductionEventArgs.CreateParameterValue("SiteCreatorUsesCategoryPath", this.SiteCreatorUsesCategoryPath));
            RaiseProduction(this, ProductionEventArgs.CreateParameterValue("SiteCreatorUsesAssemblyQualifiedTypeName", this.SiteCreatorUsesAssemblyQualifiedTypeName));

            if (File.Exists(ModelProducer.OutputName))
            {
                string modelAssemblyName = AssemblyUtilities.GetAssemblyFullName(ModelProducer.OutputName);
                RaiseProduction(this, ProductionEventArgs.CreateParameterValue("ModelAssemblyName", modelAssemblyName));
            }
            // This name is read before CompileAssembly runs below, so it comes from whatever
            // output file is already on disk.
            if (File.Exists(this.OutputName))
            {
                string webPartsAssemblyName = AssemblyUtilities.GetAssemblyFullName(this.OutputName);
                RaiseProduction(this, ProductionEventArgs.CreateParameterValue("WebPartsAssemblyName", webPartsAssemblyName));
            }

			// When production is skipped, nothing is generated or compiled, but the site creator
			// files and all deployment steps below still run.
			if (!this.MustSkipProduction)
			{
				// References are added only when compiling, while ProduceWebParts and
				// CompileAssembly run whenever production is not skipped.
				if (this.MustCompile)
					this.AddCompilationReferences();
				this.ProduceWebParts();
                this.CompileAssembly();
			}
			if (this.MustProduceSiteCreatorFiles)
				this.ProduceSiteCreatorFiles();
 
			this.CopyBinaries();
			this.UpdateTrustConfigFile();
			this.UpdateWebConfigFile();
            this.UpdateVisualStudioProject();
		}

		/// <summary>
		/// Adds framework, runtime, SharePoint and model assemblies on top of the base references.
		/// If the base declines, nothing is added and false is passed on. Reading
		/// SharePointAssembliesReferencePath here throws when the SharePoint assemblies cannot be
		/// located.
		/// </summary>
		protected override bool AddCompilationReferences()
		{
			if (!base.AddCompilationReferences())
				return false;

			AddReferencedAssembly("System.Configuration.dll");
			AddReferencedAssembly("System.Drawing.dll");
			AddReferencedAssembly("System.Web.dll");
			AddReferencedAssembly(GetRuntimeWebDllPath());
			AddReferencedAssembly(GetRuntimeSharePointDllPath());
			AddReferencedAssembly(GetRuntimeOfficeDllPath());
			AddReferencedAssembly(Path.Combine(this.SharePointAssembliesReferencePath, "Microsoft.SharePoint.dll"));
            // The assembly that defines BaseProducer is referenced by the local file path
            // converted from its code base URI.
            AddReferencedAssembly(new Uri(typeof(BaseProducer).Assembly.CodeBase).LocalPath);
			AddReferencedAssembly(ModelProducer.OutputName);

			return true;
		}

        /// <summary>
        /// Called before generating web parts or site creator files. It warns when the model
        /// producer does not use short resource keys, and once the warning has been raised, later
        /// calls return at once.
        /// </summary>
        private void CheckShortResourceKeys()
        {
            if (this._shortResourceKeysChecked)
                return;

            if (!this.ModelProducer.MustUseShortResourceKey)
            {
                Producer.OnInstanceProduction(this, ProductionEventArgs.CreateWarningEvent("Model producer is not configured to use short resources keys (attribute 'useShortResourceKey' is not set or set to 'false'). Localization will probably not work in target web parts.", Producer.DisplayName));
                _shortResourceKeysChecked = true;
            }
        }

		protected virtual void ProduceSiteCreatorFiles()
		{
            CheckShortResourceKeys();

			// Named from the default namespace made safe for a file name, e.g.
			// 'mksite.Sample.msbuild'. The batch files below pass only this bare name to msbuild,
			// so they must sit in the same folder.
			string fn = "mksite." + IOUtilities.PathToValidFileName(Project.DefaultNamespace) + ".msbuild";

			XmlDocument xdoc = new XmlDocument();
			// Builds an MSBuild project in which UsingTask loads SiteCreatorTask from the web
			// parts assembly in the bin folder next to the server-side web.config. A CreateSite
			// target then runs that task.
			XmlElement proj = xdoc.CreateElement(null, "Project", "http://schemas.microsoft.com/developer/msbuild/2003");
			xdoc.AppendChild(proj);

			XmlElement task = xdoc.CreateElement(null, "UsingTask", "http://schemas.microsoft.com/developer/msbuild/2003");
			XmlUtilities.SetAttribute(task, "TaskName", "SiteCreatorTask");
			string dir = Path.Combine(Path.GetDirectoryName(this.WebConfigLocalFilePath), "bin");
			XmlUtilities.SetAttribute(task, "AssemblyFile", Path.Combine(dir, Path.GetFileName(this.OutputName)));
			proj.AppendChild(task);

			XmlElement target = xdoc.CreateElement(null, "Target", "http://schemas.microsoft.com/developer/msbuild/2003");
			XmlUtilities.SetAttribute(target, "Name", "CreateSite");
			proj.AppendChild(target);

			XmlElement sitecreator = xdoc.CreateElement(null, "SiteCreatorTask", "http://schemas.microsoft.com/developer/msbuild/2003");
			// A site url is required here. SiteUrl is null when it is not configured and the
			// SharePoint directory is not a UNC path.
			if (String.IsNullOrEmpty(this.SiteUrl))
				throw new CodeFluentSharePointProducerException(SR.GetString("siteUrlUnspecified"));
			XmlUtilities.SetAttribute(sitecreator, "SiteUrl", this.SiteUrl);
			XmlUtilities.SetAttribute(sitecreator, "UseCategoryPath", this.SiteCreatorUsesCategoryPath.ToString().ToLowerInvariant());
			XmlUtilities.SetAttribute(sitecreator, "UseAssemblyQualifiedTypeName", this.SiteCreatorUsesAssemblyQualifiedTypeName.ToString().ToLowerInvariant());
			target.AppendChild(sitecreator);

			string path = Path.Combine(ModelProducer.FullTargetDirectory, Path.Combine(this.SiteCreatorTargetDirectory, fn));
			CreateFileDirectory(path, this);
			xdoc.Save(path);

			Producer.OnInstanceProduction(this, ProductionEventArgs.CreateFileWriteEvent(path, "MsBuild file"));

			string batFn = "mksite." + IOUtilities.PathToValidFileName(Project.DefaultNamespace) + ".bat";
			// Two launchers are written, for the 32-bit and 64-bit framework folders. Each runs
			// the CreateSite target with diagnostic verbosity.
			string txt = @"%windir%\microsoft.net\framework\v2.0.50727\msbuild.exe /v:diag /target:CreateSite " + fn;
			path = Path.Combine(ModelProducer.FullTargetDirectory, Path.Combine(this.SiteCreatorTargetDirectory, batFn));
			CreateFileDirectory(path, this);
			File.WriteAllText(path, txt);
			Producer.OnInstanceProduction(this, ProductionEventArgs.CreateFileWriteEvent(path, "MsBuild .bat file"));

			// x64
			batFn = "mksite." + IOUtilities.PathToValidFileName(Project.DefaultNamespace) + ".x64.bat";
			txt = @"%windir%\microsoft.net\framework64\v2.0.50727\msbuild.exe /v:diag /target:CreateSite " + fn;
			path = Path.Combine(ModelProducer.FullTargetDirectory, Path.Combine(this.SiteCreatorTargetDirectory, batFn));
			CreateFileDirectory(path, this);
			File.WriteAllText(path, txt);
			Producer.OnInstanceProduction(this, ProductionEventArgs.CreateFileWriteEvent(path, "MsBuild (x64) .bat file"));

			// Both web part header files go through SaveResourceFile, so each can be replaced by a
			// custom file or suppressed by attribute.
			SaveResourceFile(Path.Combine(ModelProducer.FullTargetDirectory, this.SiteCreatorTargetDirectory), "List.Header.0.webpart");
			SaveResourceFile(Path.Combine(ModelProducer.FullTargetDirectory, this.SiteCreatorTargetDirectory), "List.Header.1.webpart");
		}

        /// <summary>
        /// The project must contain the pattern named in the check, otherwise nothing is generated.
        /// The child producers then run in this order, with the site creator last and only when
        /// MustProduceSiteCreator is set.
        /// </summary>
        protected virtual void ProduceWebParts()
		{
			if (!Project.HasPattern("SytaRa.AssociationManage"))
				throw new CodeFluentSharePointProducerException(SR.GetString("patternNotPresent", "SytaRa.AssociationManage"));

            CheckShortResourceKeys();

			this._projectDescriptorProducer.Produce(true);
			this._entityGridPartProducer.Produce(true);
            this._entityFormPartProducer.Produce(true);
            this._entityMethodPartProducer.Produce(true);
			this._entityDataSourcePartProducer.Produce(true);
			this._virtualControlProviderProducer.Produce(true);
			this._projectControlsProducer.Produce(true);
			if (this.MustProduceSiteCreator)
				this._siteCreatorProducer.Produce(true);
		}

		/// <summary>
		/// Looks up a 'resourcePath_' attribute keyed by the XML-escaped resource name. The
		/// built-in icon, and resources without the attribute, give null, which means the embedded
		/// resource is used. Rooted paths are returned as they are; relative ones are resolved by
		/// GetFullRelativeDirectoryPath.
		/// </summary>
		public string GetCustomResourcePath(string name)
		{
			if (name == null)
				throw new ArgumentNullException("name");

			if (name == CodeFluentIcon)
				return null;

			string path = XmlUtilities.GetAttribute<string>(Element, "resourcePath_" + ConvertUtilities.EscapeXml(name), null);
			if (path == null)
				return null;
			if (Path.IsPathRooted(path))
				return path;

			return GetFullRelativeDirectoryPath(path);
		}

		private void SaveResourceFile(string targetDir, string name)
		{
			// A 'produceResource_' attribute set to false suppresses a resource. The built-in icon
			// is the exception and is always saved.
			if (name != CodeFluentIcon && !XmlUtilities.GetAttribute(Element, "produceResource_" + ConvertUtilities.EscapeXml(name), true))
				return;

			string fullPath = Path.Combine(targetDir, name);

			// A custom path may be a file, copied as it is, or a folder holding a file of the same
			// name. A path that is neither an existing file nor an existing folder throws. Every
			// saved file is reported and added to the generated files.
			string path = GetCustomResourcePath(name);
			if (path == null)
			{
				SR.SaveObject(name, fullPath);
			}
			else if (File.Exists(path))
			{
				IOUtilities.PathOverwrite(path, fullPath);
			}
			else if (Directory.Exists(path))
			{
				IOUtilities.PathOverwrite(Path.Combine(path, name), fullPath);
			}
			else
			{
				throw new CodeFluentSharePointProducerException(SR.GetString("customResourceFileNotFound", path));
			}
			RaiseProduction(this, ProductionEventArgs.CreateFileWriteEvent(fullPath, "WebResource"));
			AddToGeneratedFiles(fullPath);
		}

		/// <summary>
		/// Copies into the bin folder next to the target web.config, which must already exist. Once
		/// MustCopyBinaries is true, the runtime assembly, model files and web parts output are
		/// always copied. The web, SharePoint and office runtimes and the model web assembly each
		/// have their own switch.
		/// </summary>
		public void CopyBinaries()
		{
			if (!this.MustCopyBinaries)
				return;

			string dir = Path.Combine(Path.GetDirectoryName(this.WebConfigFilePath), "bin");
			if (!Directory.Exists(dir))
				throw new CodeFluentSharePointProducerException(SR.GetString("binPathNotFound", dir));

			this.CopyDll(RuntimeAssemblyPath, dir);
			if (this.MustCopyRuntimeWeb)
				this.CopyDll(CodeDomBaseProducer.GetRuntimeWebDllPath(), dir);
			if (this.MustCopyRuntimeSharePoint)
				this.CopyDll(GetRuntimeSharePointDllPath(), dir);
			if (this.MustCopyRuntimeOffice)
				this.CopyDll(GetRuntimeOfficeDllPath(), dir);
			this.DoCopyModelFiles(dir);
			this.CopyDll(this.OutputName, dir);

			if (this.MustCopyModelWeb)
				this.CopyDll(this.GetModelWebDllPath(), dir);
		}

        /// <summary>
        /// Without the compiled output, only the runtime section is written, and a warning says the
        /// other entries were skipped. Each helper returns whether it changed the file; all of them
        /// run before the results are combined, so one change does not stop the others.
        /// </summary>
        protected virtual bool UpdateWebConfigFile()
        {
            if (!MustUpdateWebConfigFile)
                return false;

            bool changed1 = false;
            bool changed2 = false;
            bool changed3;
			bool changed4 = false;
            
			if (!File.Exists(this.OutputName))
			{
                Producer.OnInstanceProduction(this, ProductionEventArgs.CreateWarningEvent(@"OutputName '" + this.OutputName + @"' was not found. web.config file located at '" + Path.GetDirectoryName(this.WebConfigFilePath) + @"' will not be updated.", this.Producer.DisplayName));
			}
			else
			{
				changed1 = Utilities.AddSafeControl(this.WebConfigFilePath, OutputName, this.WebPartsNamespace);

				string handlerTypeName = null;
				try
				{
					// Evaluating the handler type may throw a producer exception with code 6013.
					// That case becomes a warning and leaves the blob handler entry unwritten; any
					// other code is rethrown.
					handlerTypeName = this.HttpHandlerTypeName;
				}
				catch (CodeFluentCodeDomProducerException ex)
				{
					if (ex.Code != 6013)
						throw;
					Producer.OnInstanceProduction(this, ProductionEventArgs.CreateWarningEvent("The blob handler is configured to be generated by the WebControls producer, but the WebControls producer is not yet initialized, so the blob handler path cannot be configured automatically. You need to change the WebControls producer build order to make sure it is configured to build before the WebParts producer.", "UpdateWebConfigFile"));
				}
				if (handlerTypeName != null)
					changed2 = Utilities.AddBlobHandler(this.WebConfigFilePath, handlerTypeName, this.BlobHandlerPath);
				// Registers the generated virtual control provider as a module named
				// VirtualControlProviderName. Its type is written as 'Namespace.TypeName,
				// OutputFileName'.
				changed4 = Utilities.AddModule(this.WebConfigFilePath, this._virtualControlProviderProducer.Namespace + "." + this._virtualControlProviderProducer.TypeName + ", " + Path.GetFileNameWithoutExtension(this.OutputName), this.VirtualControlProviderName);
			}

            // Key-value pairs for the runtime section named after the default namespace. The
            // office list base url is added only when office lists are integrated and a url was
            // computed; computing it can throw through SiteUrl.
            var d = new List<Pair<string, string>>();
            d.Add(new Pair<string, string>("connectionString", this.ConnectionString));
            if (IntegrateOfficeLists && OfficeListBaseUrl != null)
                d.Add(new Pair<string, string>("officeListBaseUrl", OfficeListBaseUrl));

			// This section is written even when the output assembly is missing, so the connection
			// string on the target stays current.
			changed3 = GalreToConfiguration.AddRuntimeSectionToFile(this.WebConfigFilePath, this.Project.DefaultNamespace, d.ToArray());

			RaiseProduction(this, ProductionEventArgs.CreateFileWriteEvent(this.WebConfigFilePath, "WebConfigFilePath"));
			bool changed = changed1 || changed2 || changed3 || changed4;
			RaiseProduction(this, ProductionEventArgs.CreateParameterValue("FileChanged", changed));

			return changed;
        }

		/// <summary>
		/// Adds a custom policy for each assembly that runs inside SharePoint. The web parts, model
		/// and model web assemblies use PermissionSetName, and the runtime assemblies share one
		/// fixed set name. The model web entry is added only when that file exists.
		/// </summary>
		protected virtual bool UpdateTrustConfigFile()
		{
			if (!MustUpdateTrustConfigFile)
				return false;

			string time = "";
			// With ClearTempFiles set, the note carries no time stamp, so repeated runs write the
			// same text; otherwise the current local time is appended.
			if ((ProductionFlags & ProductionFlags.ClearTempFiles) == ProductionFlags.ClearTempFiles)
				time = "Created by CodeFluent SharePoint webparts producer.";
			else
				time = "Created by CodeFluent SharePoint webparts producer. " + DateTime.Now + ".";

			bool changed1 = Utilities.AddCustomPolicy(this.TrustConfigFilePath, this.OutputName, this.PermissionSetName, time);
			bool changed2 = Utilities.AddCustomPolicy(this.TrustConfigFilePath, GetRuntimeWebDllPath(), "CodeFluent", time);
			bool changed3 = Utilities.AddCustomPolicy(this.TrustConfigFilePath, this.RuntimeAssemblyPath, "CodeFluent", time);
			bool changed4 = Utilities.AddCustomPolicy(this.TrustConfigFilePath, this.ModelAssemblyFilePath, this.PermissionSetName, time);
			bool changed5 = Utilities.AddCustomPolicy(this.TrustConfigFilePath, GetRuntimeSharePointDllPath(), "CodeFluent", time);
			bool changed6 = Utilities.AddCustomPolicy(this.TrustConfigFilePath, GetRuntimeOfficeDllPath(), "CodeFluent", time);
			bool changed7 = false;
			string modelWebDllPath = this.GetModelWebDllPath();
			if (modelWebDllPath != null && File.Exists(modelWebDllPath))
			{
				changed7 = Utilities.AddCustomPolicy(this.TrustConfigFilePath, modelWebDllPath, this.PermissionSetName, time);
			}

			RaiseProduction(this, ProductionEventArgs.CreateFileWriteEvent(TrustConfigFilePath, "TrustConfigFilePath"));
			// The file counts as changed if any single policy call reported a change.
			bool changed = changed1 || changed2 || changed3 || changed4 || changed5 || changed6 || changed7;
			RaiseProduction(this, ProductionEventArgs.CreateParameterValue("FileChanged", changed));

			return changed;
		}

		/// <summary>
		/// Derives entity flags from the model and passes them as the default when reading an
		/// 'options' attribute in this producer's namespace. Optimistic concurrency on either the
		/// entity or its root entity sets RowVersion.
		/// </summary>
		[CLSCompliant(false)]
		public EntityOptions GetOptions(Entity entity)
		{
			if (entity == null)
				throw new ArgumentNullException("entity");

			EntityOptions value = EntityOptions.None;

			if (entity.ConcurrencyMode == Model.ConcurrencyMode.Optimistic || (entity.RootEntity != null && entity.RootEntity.ConcurrencyMode == Model.ConcurrencyMode.Optimistic))
				value |= EntityOptions.RowVersion;
			if (entity.IsProjectDerived)
				value |= EntityOptions.ProjectDerived;
			if (entity.HasManyToManyRelations)
				value |= EntityOptions.HasManyToManyRelations;
			if (entity.IsLightWeight)
				value |= EntityOptions.LightWeight;

			value = XmlUtilities.GetAttribute(entity.Element, "options", NamespaceUri, value);
			return value;
		}

		/// <summary>
		/// ReadOnly comes from a 'readOnly' attribute in this namespace, parsed with the invariant
		/// culture. Default comes from the view itself, and EndUserEnabled from IsEndUserEnabled.
		/// </summary>
		[CLSCompliant(false)]
		public ViewOptions GetOptions(View view)
		{
			if (view == null)
				throw new ArgumentNullException("view");

			ViewOptions value = ViewOptions.None;
			if (XmlUtilities.GetAttribute(view.Element, "readOnly", NamespaceUri, false, CultureInfo.InvariantCulture))
				value |= ViewOptions.ReadOnly;
			if (view.IsDefault)
				value |= ViewOptions.Default;
			if (IsEndUserEnabled(view))
				value |= ViewOptions.EndUserEnabled;

			value = XmlUtilities.GetAttribute(view.Element, "options", NamespaceUri, value);
			return value;
		}

		/// <summary>
		/// Only the form's default status is derived; everything else must come from the 'options'
		/// attribute.
		/// </summary>
		[CLSCompliant(false)]
		public FormOptions GetOptions(Form form)
		{
			if (form == null)
				throw new ArgumentNullException("form");

			FormOptions value = FormOptions.None;
			if (form.IsDefault)
				value |= FormOptions.Default;

			value = XmlUtilities.GetAttribute(form.Element, "options", NamespaceUri, value);
			return value;
		}

		/// <summary>
		/// A value set on the field itself wins. Otherwise the element of the field's typed object
		/// is consulted, and the default is returned when the field has no typed object.
		/// </summary>
		public T GetAttribute<T>(Field field, string name, T defaultValue)
		{
			if (field == null)
				throw new ArgumentNullException("field");

			if (field.Element.HasAttribute(name, NamespaceUri))
				return XmlUtilities.GetAttribute(field.Element, name, NamespaceUri, defaultValue);
			if (field.TypedObject == null)
				return defaultValue;
			return XmlUtilities.GetAttribute(field.TypedObject.Element, name, NamespaceUri, defaultValue);
		}
        
		/// <summary>
		/// A field counts as Custom when its form's entity has no property of the same name. That
		/// test is made only when every link from column to tab, form and entity is present.
		/// </summary>
		[CLSCompliant(false)]
		public FieldOptions GetOptions(Field field)
		{
			if (field == null)
				throw new ArgumentNullException("field");

			FieldOptions value = FieldOptions.None;
			if (!field.MustShowLabel)
				value |= FieldOptions.DontShowLabel;
			if (field.Column != null && field.Column.Tab != null && field.Column.Tab.Form != null && field.Column.Tab.Form.Entity != null && field.Column.Tab.Form.Entity.AllProperties[field.Name] == null)
				value |= FieldOptions.Custom;
			if (field.IsRequired)
				value |= FieldOptions.Required;
			if (field.IsReadOnly)
				value |= FieldOptions.ReadOnly;
			// showModes defaults to All, and each mode left out adds the matching DontShowIn flag.
			// A value of Edit plus Insert therefore adds only DontShowInReadOnlyForm.
			ShowModes dmodes = XmlUtilities.GetAttribute<ShowModes>(field.Element, "showModes", NamespaceUri, ShowModes.All);
			if ((dmodes & ShowModes.Edit) != ShowModes.Edit)
				value |= FieldOptions.DontShowInEditForm;
			if ((dmodes & ShowModes.Insert) != ShowModes.Insert)
				value |= FieldOptions.DontShowInInsertForm;
			if ((dmodes & ShowModes.ReadOnly) != ShowModes.ReadOnly)
				value |= FieldOptions.DontShowInReadOnlyForm;
			value = XmlUtilities.GetAttribute(field.Element, "options", NamespaceUri, value);
			return value;
		}

		/// <summary>
		/// Scans a node's rules for typed object validators and ignores every other rule kind. A
		/// null node is not required. The first validator that demands a value makes the node
		/// required.
		/// </summary>
		public static bool IsRequired(IRuleCollectionNode ruleNode)
		{
			if (ruleNode == null)
				return false;
			foreach (Rule rule in ruleNode.Rules)
			{
				TypedObjectValidateRule vrule = rule.Instance as TypedObjectValidateRule;
				if (vrule != null)
				{
					switch (vrule.ValidationType)
					{
						// For string, date, timer and array validators, a value is required when
						// the rule's options include ExcludeLeading or ExcludeTrailing.
						case TypedObjectValidationType.String:
						case TypedObjectValidationType.DateTime:
						case TypedObjectValidationType.Timer:
						case TypedObjectValidationType.Array:
							{
								StringValidatorOptions options = XmlUtilities.GetAttribute(rule.Element, "options", StringValidatorOptions.None);
								if ((options & (StringValidatorOptions.ExcludeLeading | StringValidatorOptions.ExcludeTrailing)) != 0)
									return true;
							}
							break;
						// Every other validation type is required when allowNullOrEmpty is
						// explicitly false; the attribute defaults to true.
						case TypedObjectValidationType.TypedObject:
						case TypedObjectValidationType.None:
						default:
							{
								if (!XmlUtilities.GetAttribute(rule.Element, "allowNullOrEmpty", true))
									return true;
							}
							break;
					}
				}
			}
			return false;
		}

		[CLSCompliant(false)]
		public PropertyOptions GetOptions(ViewProperty property)
		{
			if (property == null)
				throw new ArgumentNullException("property");

			// View properties always start with ViewProperty. NoProperty marks a view property
			// that has no backing project property.
			PropertyOptions value = PropertyOptions.ViewProperty;
			if (property.IsKey)
				value |= PropertyOptions.Key;
			if (property.IsReadOnly)
				value |= PropertyOptions.ReadOnly;
			if (property.IsAutoGenerated)
				value |= PropertyOptions.AutoGenerated;
			if (!property.IsNullable)
				value |= PropertyOptions.Required;
			if (property.IsSortable)
				value |= PropertyOptions.Sortable;
			if (property.IsEntity)
				value |= PropertyOptions.IsEntity;
			if (property.IsSet)
				value |= PropertyOptions.IsCollection;
			if (property.IsNullable)
				value |= PropertyOptions.Nullable;
			if (property.IsModelNullable)
				value |= PropertyOptions.ModelNullable;
			if (property.ProjectProperty == null)
				value |= PropertyOptions.NoProperty;
			// Rules can make a nullable property required, so such a property may end with both
			// Nullable and Required set.
			if ((value & PropertyOptions.Required) != PropertyOptions.Required)
			{
				if (IsRequired(property))
					value |= PropertyOptions.Required;
			}
			value = XmlUtilities.GetAttribute(property.Element, "options", NamespaceUri, value);
			return value;
		}
        
		/// <summary>
		/// Returns C# source text rather than a value: the quoted short id of the node's '_plural'
		/// message for the current culture, or the literal text null when there is no such message.
		/// </summary>
		public string GetPluralKey(Node node)
		{
			if (node == null)
				throw new ArgumentNullException("node");

			Message plural = node.GetMessage("_plural", CultureInfo.CurrentCulture);
			if (plural == null)
				return "null";
			return "\"" + plural.ModelUniqueShortId + "\"";
		}

		[CLSCompliant(false)]
		public PropertyOptions GetOptions(Property property)
		{
			if (property == null)
				throw new ArgumentNullException("property");

			PropertyOptions value = PropertyOptions.None;
			if (property.IsKey)
				value |= PropertyOptions.Key;
			if (property.IsReadOnly)
				value |= PropertyOptions.ReadOnly;
			if (!property.IsNullable)
				value |= PropertyOptions.Required;
			if (property.IsSortable)
				value |= PropertyOptions.Sortable;
			if (property.IsEntity)
				value |= PropertyOptions.IsEntity;
			if (property.IsSet)
				value |= PropertyOptions.IsCollection;
			if (property.IsNullable)
				value |= PropertyOptions.Nullable;
			if (property.IsModelNullable)
				value |= PropertyOptions.ModelNullable;
			// Same rule-based check as for view properties; only properties not already marked
			// Required are scanned.
			if ((value & PropertyOptions.Required) != PropertyOptions.Required)
			{
				if (IsRequired(property))
					value |= PropertyOptions.Required;
			}
			value = XmlUtilities.GetAttribute(property.Element, "options", NamespaceUri, value);
			return value;
		}

		/// <summary>
		/// Builds the options for every method of every entity in one pass on first use. Attach and
		/// Detach methods are left out, as are Load, LoadAll and Search on non-persistent entities,
		/// so GetOptions(Method) returns None for all of them.
		/// </summary>
		private void ResolveMethodOptions()
		{
			if (this._methodOptions != null)
				return;

			this._methodOptions = new Dictionary<Method, MethodOptions>();

			foreach (Entity entity in this.Project.Entities)
			{
				foreach (Method method in entity.Methods)
				{
					if (method.MethodType == MethodType.Attach || method.MethodType == MethodType.Detach)
						continue;

					if (!entity.IsPersistent && (method.MethodType == MethodType.Load || method.MethodType == MethodType.LoadAll || method.MethodType == MethodType.Search))
						continue;

					MethodOptions moptions = MethodOptions.None;

					if (this.IsEndUserEnabled(method))
						moptions |= MethodOptions.EndUserEnabled;
					// LoadAll and LoadByKey are recognised by signature key, not by reference, so
					// any method with the same signature as the entity's load-all or load-by-key
					// method gets the flag.
					if (entity.LoadAllMethod != null && method.SignatureKey == entity.LoadAllMethod.SignatureKey)
						moptions |= MethodOptions.LoadAll;
					if (entity.LoadByKeyMethod != null && method.SignatureKey == entity.LoadByKeyMethod.SignatureKey)
						moptions |= MethodOptions.LoadByKey;
					if (method.Parameters.Count == 0)
						moptions |= MethodOptions.NoParameters;

					// Search and LoadAll methods, and any method with paging parameters, are paged.
					if (method.MethodType == MethodType.Search || method.MethodType == MethodType.LoadAll)
						moptions |= MethodOptions.Paged;
					else if (method.HasPagingParameters)
						moptions |= MethodOptions.Paged;

					// The elevation default depends on the method type. A Search method uses
					// DefaultPersistenceMethodsElevated, while any type IsPersistenceMethod
					// rejects uses the other default. A runWithElevatedPrivileges attribute on the
					// method overrides either.
					var def = IsPersistenceMethod(method.MethodType) ? DefaultPersistenceMethodsElevated : DefaultNonPersistenceMethodsElevated;
					if (XmlUtilities.GetAttribute(method.Element, "runWithElevatedPrivileges", NamespaceUri, def))
						moptions |= MethodOptions.RunWithElevatedPrivileges;

					// As elsewhere, the computed flags are the default for an 'options' attribute
					// on the method itself.
					moptions = XmlUtilities.GetAttribute(method.Element, "options", NamespaceUri, moptions);
					this._methodOptions.Add(method, moptions);
				}
			}
		}

		/// <summary>
		/// The EndUser members read per-node attributes in this producer's namespace. The resource
		/// key and icon url default to null, and the sort order defaults to 0.
		/// </summary>
		public virtual string EndUserResourceKey(Node node)
		{
			if (node == null)
				throw new ArgumentNullException("node");
			return XmlUtilities.GetAttribute<string>(node.Element, "endUserResourceKey", NamespaceUri, (string)null, CultureInfo.CurrentCulture);
		}

		public virtual string EndUserIconUrl(Node node)
		{
			if (node == null)
				throw new ArgumentNullException("node");
			return XmlUtilities.GetAttribute<string>(node.Element, "endUserIconUrl", NamespaceUri, (string)null, CultureInfo.CurrentCulture);
		}

		public virtual int EndUserSortOrder(Node node)
		{
			if (node == null)
				throw new ArgumentNullException("node");
			return XmlUtilities.GetAttribute<int>(node.Element, "endUserSortOrder", NamespaceUri, 0, CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// Non-method nodes default to enabled. A method defaults to enabled only when its return
		/// type name equals the full type name of its entity's set, and only if the entity has a
		/// set. An endUserEnabled attribute overrides either default.
		/// </summary>
		public virtual bool IsEndUserEnabled(Node node)
		{
			if (node == null)
				throw new ArgumentNullException("node");

			bool def = true;
			Method method = node as Method;
			if (method != null)
			{
				if (method.Entity.Set != null && method.ReturnTypeName == method.Entity.Set.ClrFullTypeName)
				{
					def = true;
				}
				else
				{
					def = false;
				}
			}
			
			return XmlUtilities.GetAttribute(node.Element, "endUserEnabled", NamespaceUri, def);
		}

        /// <summary>
        /// The six method types listed are persistence methods for the elevation default; any other
        /// type returns false.
        /// </summary>
        public static bool IsPersistenceMethod(MethodType methodType)
        {
            switch (methodType)
            {
                case MethodType.Delete:
                case MethodType.LoadAll:
                case MethodType.Load:
                case MethodType.Search:
                case MethodType.Count:
                case MethodType.Raw:
                    return true;
            }
            return false;
        }

		/// <summary>
		/// Maps a type name to a configured base class through a child 'baseClass' element. Its
		/// baseTypeName is a format string where {0} is the default namespace, {1} the web parts
		/// namespace and {2} the web parts assembly name. Without a matching element the name comes
		/// back unchanged, and null returns null.
		/// </summary>
		public string GetBaseClass(string typeName)
		{
			if (typeName == null)
				return typeName;

			XmlElement e = this.Element.SelectSingleNode("baseClass[@typeName='" + typeName + "']") as XmlElement;
			if (e == null)
				return typeName;
			string btn = XmlUtilities.GetAttribute(e, "baseTypeName", typeName);
			if (btn == null)
				return typeName;

			// All three format arguments are evaluated, so WebPartsAssemblyName may read the
			// output file even when the format does not use {2}.
			return String.Format(btn, this.Project.DefaultNamespace, this.WebPartsNamespace, this.WebPartsAssemblyName);
		}

		/// <summary>
		/// Only the Flags marker is derived from the model; the 'options' attribute can set
		/// anything else.
		/// </summary>
		[CLSCompliant(false)]
		public EnumerationOptions GetOptions(Enumeration enumeration)
		{
			if (enumeration == null)
				throw new ArgumentNullException("enumeration");

			EnumerationOptions value = EnumerationOptions.None;
			if (enumeration.IsFlags)
				value |= EnumerationOptions.Flags;

			value = XmlUtilities.GetAttribute(enumeration.Element, "options", NamespaceUri, value);
			return value;
		}

		/// <summary>
		/// Triggers the one-time build of the option table. Methods missing from it, such as Attach
		/// and Detach, get None.
		/// </summary>
		[CLSCompliant(false)]
		public MethodOptions GetOptions(Method method)
		{
			if (method == null)
				throw new ArgumentNullException("method");

			this.ResolveMethodOptions();

			MethodOptions value;
			if (this._methodOptions.TryGetValue(method, out value))
				return value;
			return MethodOptions.None;
		}

		/// <summary>
		/// A parameter is required when IsNullable(false) returns false, or when its rules demand a
		/// value as checked by IsRequired.
		/// </summary>
		[CLSCompliant(false)]
		public ParameterOptions GetOptions(MethodParameter parameter)
		{
			if (parameter == null)
				throw new ArgumentNullException("parameter");

			ParameterOptions value = ParameterOptions.None;

			if (!parameter.IsNullable(false))
				value |= ParameterOptions.Required;
			if ((value & ParameterOptions.Required) != ParameterOptions.Required)
			{
				if (IsRequired(parameter))
					value |= ParameterOptions.Required;
			}
			value = XmlUtilities.GetAttribute(parameter.Element, "options", NamespaceUri, value);
			return value;
		}

		public override string GetHelpUrl(object node)
		{
			return @"StandardProducers_SharePoint.html";
		}

		/// <summary>
		/// Adds the office and SharePoint runtime assemblies by location. The MSBuild framework and
		/// utilities assemblies are added by name only when site creator code is produced.
		/// </summary>
		protected override void AddReferences(IDictionary<string, object> context, IList<string> assemblies)
		{
			base.AddReferences(context, assemblies);
			assemblies.Add(typeof(GalreToRuntimeOfficeException).Assembly.Location);
			assemblies.Add(typeof(GalreToRuntimeSharePointException).Assembly.Location);
			if (this.MustProduceSiteCreator)
			{
				assemblies.Add("Microsoft.Build.Framework");
				assemblies.Add("Microsoft.Build.Utilities");
			}
		}
	}
}
