/*
 * Produces ASP.NET web controls for a project's types and compiles them into an assembly. Produce
 * runs in a fixed order: the base web producer's output, then each control producer configuration
 * whose condition accepts an eligible type, then the optional HTTP handler, and finally references
 * and compilation. Namespaces, culture, handler names and the web runtime assembly path are read
 * from attributes of the producer's XML element with defaults; the culture and path are cached
 * until Reconfigure clears them. Many inherited settings are overridden only to change how they
 * are shown or at which model level they apply.
 */
#region using directives

using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections;
using System.Text;
using System.IO;
using System.Reflection;
using System.ComponentModel;
using System.Xml.XPath;
using System.Globalization;
using System.Windows.Forms;
using System.Web;

using GalreTo.Model;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Design;
using GalreTo.Model.UI;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Web.Utilities;

using GalreTo.Producers.CodeDom.Resources;

#endregion

namespace GalreTo.Producers.CodeDom.UI.Web
{
    [ProducerAttribute("http://www.sytara.com/codefluent/producers.webcontrols/2005/1", "cfwc")]
    [Category("Web Producers")]
    [DisplayName("ASP.NET Web Controls (Legacy)")]
    public class WebControlsProducer : CodeDomWebBaseProducer
    {
        #region Fields

        /// <summary>
        /// Exposed through WebControlProducers; Reconfigure replaces it with an empty collection.
        /// </summary>
        private WebControlProducerCollection _producers;
        private String _webRuntimeAssemblyPath;

        #region Internals

        private CultureInfo _controlsCulture;

        #endregion

        #endregion

        #region Constructors

        public WebControlsProducer()
        {
            this._producers = new WebControlProducerCollection();
        }

        #endregion

        #region Methods

        #region Public

        /// <summary>
        /// Drops the producer collection and the cached runtime assembly path and culture, so the
        /// next reads rebuild them from the new configuration.
        /// </summary>
        protected override void Reconfigure()
        {
            base.Reconfigure();

            this._producers = new WebControlProducerCollection();
            this._webRuntimeAssemblyPath = null;
            this._controlsCulture = null;
        }

        #endregion

        #endregion

        #region Properties

        #region Public

        /// <summary>
        /// This and the following overrides only change attributes; their getters and setters defer
        /// to the base class.
        /// </summary>
        [Category("Source Production")]
        [ModelLevel(ModelLevel.WebSite)]
        public override string EditorTargetDirectory
        {
            get { return base.EditorTargetDirectory; }
            set { base.EditorTargetDirectory = value; }
        }

        [Browsable(false)]
        public override WebSiteType TargetWebSiteType
        {
            get { return base.TargetWebSiteType; }
            set { base.TargetWebSiteType = value; }
        }

        [Browsable(false)]
        public override Boolean MustDeploy
        {
            get { return base.MustDeploy; }
            set { base.MustDeploy = value; }
        }

        [Browsable(false)]
        public override Boolean MustCreateVirtualRoot
        {
            get { return base.MustCreateVirtualRoot; }
            set { base.MustCreateVirtualRoot = value; }
        }

        [ModelLevel(ModelLevel.Copy)]
        public override String EditorSourceDirectories
        {
            get { return base.EditorSourceDirectories; }
            set { base.EditorSourceDirectories = value; }
        }

        [ModelLevel(ModelLevel.WebSite)]
        public override Boolean MustCompile
        {
            get { return base.MustCompile; }
            set { base.MustCompile = value; }
        }

        [ModelLevel(ModelLevel.WebSite)]
        public override Boolean MustCompileWithVisualStudio
        {
            get { return base.MustCompileWithVisualStudio; }
            set { base.MustCompileWithVisualStudio = value; }
        }

        [ModelLevel(ModelLevel.WebSite)]
        public override String EditorOutputName
        {
            get { return base.EditorOutputName; }
            set { base.EditorOutputName = value; }
        }

        [Browsable(false)]
        public virtual bool IsHandlerTypePartial
        {
            get { return XmlUtilities.GetAttribute(this.Element, "handlerTypePartial", true); }
        }

        [Browsable(false)]
        public virtual String WebRuntimeAssemblyFilePath
        {
            get
            {
                if (this._webRuntimeAssemblyPath == null)
                {
                    String currentWebRuntimeAssemblyPath = new System.Uri(typeof(UrlHelper).Assembly.CodeBase).LocalPath; // get : typeof(UrlHelper).Assembly.Location but handle shadowcopy permissions

                    // The webRuntimeAssemblyFilePath attribute, when present, replaces the path of
                    // the loaded runtime assembly.
                    this._webRuntimeAssemblyPath = XmlUtilities.GetAttribute(this.Element, "webRuntimeAssemblyFilePath", currentWebRuntimeAssemblyPath);

                    // Under ASP.NET, a path that does not name an existing file is resolved with
                    // Request.MapPath after a bin\ prefix is added.
                    if (!File.Exists(this._webRuntimeAssemblyPath) && HttpContext.Current != null)
                        this._webRuntimeAssemblyPath = HttpContext.Current.Request.MapPath(@"bin\" + this._webRuntimeAssemblyPath);
                }
                return this._webRuntimeAssemblyPath;
            }
        }

        [Browsable(false)]
        public CultureInfo ControlsCulture
        {
            get
            {
                if (this._controlsCulture == null)
                {
                    // Defaults to en-US when the attribute is absent; only an attribute value that
                    // Nullify turns into null falls back to the production culture.
                    String cultureName = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(this.Element, "controlsCultureName", new CultureInfo("en-US").Name), true);

                    if (cultureName == null)
                        this._controlsCulture = ProductionCulture.CultureInfo;
                    else
                        this._controlsCulture = new CultureInfo(cultureName);
                }
                return this._controlsCulture;
            }
        }

        [Browsable(false)]
        public string ControlsModelDirectory
        {
            get { return this.FullTargetDirectory; }
        }

        [Browsable(false)]
        public String HttpHandlerTypeName
        {
            get { return XmlUtilities.GetAttribute(this.Element, "httpHandlerTypeName", "HttpHandler"); }
        }

        [Browsable(false)]
        public String HttpHandlerNamespace
        {
            // For a project default namespace "Shop" and no attributes, this gives "Shop" plus
            // ".Web", that is "Shop.Web".
            get { return XmlUtilities.GetAttribute(this.Element, "httpHandlerNamespace", this.Project.DefaultNamespace + this.NamespaceSuffix); }
        }

        [Browsable(false)]
        public virtual String ControlsNamespaceSuffix
        {
            // With no attributes the suffix is ".Web.Controls", so ControlsDefaultNamespace below
            // becomes "Shop.Web.Controls" for a project namespace "Shop".
            get { return XmlUtilities.GetAttribute(this.Element, "controlsNamespaceSuffix", this.NamespaceSuffix + ".Controls"); }
        }

        [Browsable(false)]
        public virtual String ControlsDefaultNamespace
        {
            get { return this.Project.DefaultNamespace + this.ControlsNamespaceSuffix; }
        }

        [Browsable(false)]
        public virtual String ControlsAssemblyName
        {
            // For an output name "Shop.Web.dll" this gives "Shop.Web".
            get { return Path.GetFileNameWithoutExtension(this.OutputName); }
        }

        public override GalreTo.Model.UI.Application Application
        {
            get
            {
                // Resolution order is the application named by ApplicationName, then the first
                // available one; when neither exists, the error message differs if the requested
                // name is "default", compared ignoring case.
                GalreTo.Model.UI.Application application = this.Project.Applications[this.ApplicationName];

                if (application != null)
                    return application;

                application = this.GetFirstAvailableApplication();

                if (application == null)
                {
                    if (String.Compare(this.ApplicationName, "default", StringComparison.OrdinalIgnoreCase) == 0)
                        throw new CodeFluentCodeDomProducerException(SR.GetString("cannotFindApplication2"));

                    throw new CodeFluentCodeDomProducerException(SR.GetString("cannotFindApplication", this.ApplicationName));
                }
                return application;
            }
        }

        [Browsable(false)]
        public virtual String NamespaceSuffix
        {
            get { return XmlUtilities.GetAttribute(this.Element, "namespaceSuffix", ".Web"); }
        }

        #endregion

        #endregion

        #region Methods

        #region Public

        public override void Produce()
        {
            // A model producer is required before any step runs.
            if (this.ModelProducer == null)
                throw new CodeFluentCodeDomProducerException(SR.GetString("missingModelProducer"));

            // STEP 1 : produce the owned application data
            base.Produce();

            // STEP 2 : produce the controls
            ArrayList configurations = WebControlProducerConfiguration.GetProducersConfiguration(this);

            foreach (BaseType entity in this.Project.Types)
            {
                // Types not enabled for UI or rejected by MustProduce are skipped; an Entity is
                // kept only when IsModel is true and IsLightWeight is false, while types that are
                // not Entity objects go on.
                if (!entity.UIEnabled || !this.MustProduce(entity))
                    continue;

                Entity e = entity as Entity;

                if (e != null && (!e.IsModel || e.IsLightWeight))
                    continue;

                foreach (WebControlProducerConfiguration configuration in configurations)
                {
                    // A configuration whose condition rejects this type is skipped; each
                    // configuration keeps a single producer instance that is reused for all types.
                    if (!configuration.Evaluate(entity))
                        continue;

                    configuration.WebControlProducer.Produce(entity);
                }
            }

            // STEP 3 : produce the HTTP handler
            {
                HttpHandlerProducer httpHandlerProducer = new HttpHandlerProducer(this);

                // The handler is generated only when its producer reports that it is needed.
                if (httpHandlerProducer.MustProduceHttpHandler)
                    httpHandlerProducer.Produce(true);
            }

            // STEP 4 : compile - this method must be the last call
            this.AddCompilationReferences();
            this.CompileAssembly();
        }
        #endregion

        #endregion

        #region Properties

        #region Public

        [Browsable(false)]
        public WebControlProducerCollection WebControlProducers
        {
            get { return this._producers; }
        }

        #endregion

        #endregion

        #region Methods

        #region Protected

        #region AddCompilationReferences

        protected override bool AddCompilationReferences()
        {
            // A false result from the base returns at once, so none of the web references are
            // added.
            if (!base.AddCompilationReferences())
                return false;

            // Adds System.Web, then the runtime path resolved by WebRuntimeAssemblyFilePath, then
            // the controls model directory.
            this.AddReferencedAssembly("System.Web.dll");
            this.AddReferencedAssembly(this.WebRuntimeAssemblyFilePath);

            // add the controls model
            this.AddReferencedModelAssembly(this.ControlsModelDirectory);

            return true;
        }

        #endregion

        #endregion

        #endregion
    }
}
