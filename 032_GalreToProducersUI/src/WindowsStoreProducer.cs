namespace GalreTo.Producers.UI
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using GalreTo.Model;
    using GalreTo.Model.Code;
    using GalreTo.Model.Common.Design;
    using GalreTo.Producers.CodeDom;
    using GalreTo.Runtime;
    using GalreTo.Runtime.Utilities;
    using GalreTo.Model.Design;
    using GalreTo.Producers.UI.Resources;

    /// <summary>
    /// Generates a WindowsStore application from a model.
    /// </summary>
    [Category("Application Producers")]
    [DisplayName("Windows 8 Store")]
    [TargetProperty("EditorTargetDirectory", TargetProjectLayoutOptions.WinStore)]
    [Producer("http://www.sytara.com/codefluent/producers.metro/2012/1", "cfwm")]
    public class WindowsStoreProducer : UIProducer
    {
        /// <summary>
        /// Gets the default fonts and colors set name.
        /// </summary>
        /// <value>A string.</value>
        protected override string DefaultFontsAndColorsSetName {
            get {
                return "Modern Style";
            }
        }

        /// <summary>
        /// Gets or sets the FontsAndColors Set Name.
        /// </summary>
        /// <value>The name of the set in FontsAndColors file.</value>
        [DefaultValue("Modern Style")]
        public override string FontsAndColorsSetName {
            get {
                return base.FontsAndColorsSetName;
            }
            set {
                base.FontsAndColorsSetName = value;
            }
        }

        /// <summary>
        /// Gets the default category path used for the root.
        /// </summary>
        /// <value>A string.</value>
        protected override string DefaultCategoryPath {
            get {
                return UIProducer.RootCategoryPath + @"\WinStoreGridAppJS";
            }
        }

        /// <summary>
        /// Gets the 'fix xml' xslt namespace uri.
        /// </summary>
        /// <value>A string.</value>
        protected override string NamespaceUri {
            get {
                return "http://www.sytara.com/codefluent/producers.metro/2012/1";
            }
        }

        /// <summary>
        /// Gets or sets the namespace of the Windows Store application.
        /// </summary>
        [Category("Configuration")]
        [DisplayName("Windows Store App Namespace")]
        [Description("Defines the app namespace.")]
        [DefaultValue(null)]
#pragma warning disable 612,618
        [ModelLevel(ModelLevel.Module)]
#pragma warning restore 612,618
        public virtual string WindowsStoreAppNamespace {
            get {
                // The stored value is a format pattern, and {0} is replaced by the project's
                // default namespace.
                string s = XmlUtilities.GetAttribute<string>(this.Element, "windowsStoreAppNamespace", null);
                if (s == null) {
                    // With no attribute set, the pattern "{0}.App" yields the default namespace
                    // followed by ".App".
                    s = "{0}.App";
                }
                // Without a project nothing can be substituted, so the raw pattern, still holding
                // its {0}, is returned.
                if (this.Project == null) {
                    return s;
                }
                return string.Format(s, Project.DefaultNamespace);
            }
            set {
                XmlUtilities.SetAttribute(this.Element, "windowsStoreAppNamespace", value);
            }
        }

        /// <summary>
        /// Gets or sets the server URL of the Web application.
        /// </summary>
        /// <value>A URI.</value>
        [Category("Configuration")]
        [DisplayName("Server Url")]
        [Description("Defines the root url of the server providing the data. This information is used to compute to the service and blob urls.")]
        [DefaultValue("http://localhost:8080/")]
#pragma warning disable 612,618
        [ModelLevel(ModelLevel.Module)]
#pragma warning restore 612,618
        public virtual string ServerUrl {
            get {
                return XmlUtilities.GetAttribute<string>(this.Element, "serverUrl", "http://localhost:8080/");
            }
            set {
                XmlUtilities.SetAttribute(this.Element, "serverUrl", value);
            }
        }

        /// <summary>
        /// Gets or sets the base services url path part of URL.
        /// </summary>
        /// <value>A URI.</value>
        [Category("Configuration")]
        [DisplayName("Base Services Url")]
        [Description("Defines the base url used by the Windws Store App to retrieve data (a url pointing to where '.svc' files are).")]
        [DefaultValue("http://localhost:8080/Services")]
#pragma warning disable 612,618
        [ModelLevel(ModelLevel.Module)]
#pragma warning restore 612,618
        public virtual string BaseServicesUrl {
            get {
                return XmlUtilities.GetAttribute<string>(this.Element, "baseServicesUrl", this.ServerUrl.TrimEnd('/') + "/Services");
            }
            set {
                XmlUtilities.SetAttribute(this.Element, "baseServicesUrl", value);
            }
        }

        /// <summary>
        /// Gets or sets the base app background color.
        /// </summary>
        /// <value>A color.</value>
        [Category("Configuration")]
        [DisplayName("App Background Color")]
        [Description("Sets the default background of the Windows Store app.")]
        [DefaultValue("#202859")]
#pragma warning disable 612,618
        [ModelLevel(ModelLevel.Project)]
#pragma warning restore 612,618
        public string AppBackgroundColor {
            get {
                return (string)XmlUtilities.GetAttribute(this.Element, "appBackgroundColor", "#202859");
            }
            set {
                // Setting the current value, including the default, writes no attribute, so an
                // unchanged color is not stored in the model.
                if (value == this.AppBackgroundColor) {
                    return;
                }
                XmlUtilities.SetAttribute(this.Element, "appBackgroundColor", value);
            }
        }

        /// <summary>
        /// Gets or sets the base AppBar background color.
        /// </summary>
        /// <value>A color.</value>
        [Category("Configuration")]
        [DisplayName("AppBar Background Color")]
        [Description("Defines the app bar background.")]
        [DefaultValue("#637796")]
#pragma warning disable 612,618
        [ModelLevel(ModelLevel.Project)]
#pragma warning restore 612,618
        public string AppBarBackgroundColor {
            get {
                return (string)XmlUtilities.GetAttribute(this.Element, "appBarBackgroundColor", "#637796");
            }
            set {
                // Setting the current value, including the default, writes no attribute, so an
                // unchanged color is not stored in the model.
                if (value == this.AppBarBackgroundColor) {
                    return;
                }
                XmlUtilities.SetAttribute(this.Element, "appBarBackgroundColor", value);
            }
        }

        /// <summary>
        /// Gets the list of customizable <see cref="Method"/> objects.
        /// </summary>
        /// <value>
        /// A list of <see cref="Method"/>.
        /// </value>
        public virtual System.Collections.Generic.IEnumerable<Method> VisibleEntityMethods {
            get {
                foreach (VisibleNamespace ns in this.VisibleNamespaces) {
                    foreach (Entity e in ns.Entities) {
                        foreach (Method m in e.Methods) {
                            // These method types are skipped: paging, create, update, delete, save
                            // and constructor methods are left out of the customizable list.
                            if (m.MethodType == MethodType.Page
                                || m.MethodType == MethodType.Add2
                                || m.MethodType == MethodType.Update
                                || m.MethodType == MethodType.Delete
                                || m.MethodType == MethodType.Constructor
                                || m.MethodType == MethodType.Launch2
                                || m.MethodType == MethodType.Save) {
                                continue;
                            }

                            // remove it from the view if not user interface visible
                            if (!m.UIEnabled) {
                                continue;
                            }
                            // The list is built lazily, so each enumeration walks the visible
                            // namespaces again and reflects the model as it is at that moment.
                            yield return m;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Produces the outputs.
        /// </summary>
        /// <exception cref="CodeFluentUIProducerException">Thrown when the CodeFluent model is invalid.</exception>
        public override void Produce() {
            // This producer depends on the default method forms that the project creates, so it
            // stops before producing anything if they are turned off.
            if (!this.Project.MustCreateDefaultMethodForms) {
                throw new CodeFluentUIProducerException(SR.GetString("createDefaultMethodFormsRequired"));
            }

            // The base producer runs before the parameter values are raised and before the URLs
            // are checked.
            base.Produce();

            RaiseParameterValue("WindowsStoreAppNamespace", WindowsStoreAppNamespace);
            RaiseParameterValue("ServerUrl", this.ServerUrl);
            RaiseParameterValue("BaseServicesUrl", this.BaseServicesUrl);
            RaiseParameterValue("AppBackgroundColor", this.AppBackgroundColor);
            RaiseParameterValue("AppBarBackgroundColor", this.AppBarBackgroundColor);

            // An empty ServerUrl is only rejected here, after the base producer has already run.
            if (string.IsNullOrEmpty(this.ServerUrl)) {
                throw new CodeFluentUIProducerException(SR.GetString("serverUrlRequired"));
            }

            // An empty BaseServicesUrl is only rejected here, after the base producer has already
            // run.
            if (string.IsNullOrEmpty(this.BaseServicesUrl)) {
                throw new CodeFluentUIProducerException(SR.GetString("baseServicesUrlRequired"));
            }

            // produce the Windows Store App
            this.ProduceWindowsStoreApp();

            // copy type images
            this.GenerateTypeImages();
        }

        /// <summary>
        /// Produces the Windows Store application layout.
        /// </summary>
        protected virtual void ProduceWindowsStoreApp() {
            // Token lookup ignores case, so "$ProjectName$" and "$projectname$" refer to the same
            // entry.
            Dictionary<string, string> context = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            // predefined global variables
            context["$clrversion$"] = Environment.Version.ToString();
            // Ten fresh GUID tokens, $guid1$ to $guid10$, are made on every run, so generated
            // GUIDs change each time the producer runs.
            for (int i = 1; i <= 10; i++) {
                context[string.Concat("$guid", i, "$")] = Guid.NewGuid().ToString();
            }
            context["$itemname$"] = this.Project.DefaultNamespace;
            context["$machinename$"] = Environment.MachineName;
            context["$projectname$"] = this.WindowsStoreAppNamespace;
            context["$registeredorganization$"] = ConvertUtilities.RegisteredOrganization;
            context["$processorarchitecture$"] = SystemUtilities.ProcessorArchitecture.ToString();
            context["$rootnamespace$"] = this.WindowsStoreAppNamespace;
            context["$safeitemname$"] = this.Project.DefaultNamespace;
            context["$safeprojectname$"] = this.WindowsStoreAppNamespace;
            // The time uses a fixed day/month/year format, whatever the machine's culture.
            context["$time$"] = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
            context["$userdomain$"] = Environment.UserDomainName;
            context["$username$"] = Environment.UserName;
            context["$year$"] = DateTime.Now.Year.ToString("0000");
            context["$baseservicesurl$"] = this.BaseServicesUrl;

            // our specials
            context["$projectguid$"] = this.Project.PermanentModelId.ToString();

            // copy and transform all files from all layers into target directory
            foreach (string sourceDirectory in this.GetFullSourceDirectories(this.CategoryPath, false)) {
                // Every source layer is transformed into the same target directory in turn, so a
                // file from a later layer overwrites one with the same name from an earlier layer.
                BaseProducer.TransformAllFiles(this, this.FullTargetDirectory, sourceDirectory, context, TransformFileFilter);
            }
        }

        /// <summary>
        /// When overridden by an inheritor, gets if a file must be transform while producing.
        /// </summary>
        /// <param name="producer">The current producer.</param>
        /// <param name="source">The source file.</param>
        /// <param name="target">The target file.</param>
        /// <param name="context">The expansion context.</param>
        /// <returns>
        /// <b>True</b> if the file must be transformed, <b>false</b> otherwise.
        /// </returns>
        protected virtual bool TransformFileFilter(BaseProducer producer, string source, string target, System.Collections.IDictionary context) {
            // Any file whose path contains "cf_template.xml" is left out of the transform, and the
            // match is case-sensitive.
            if (source != null && source.Contains("cf_template.xml")) {
                return false;
            }

            return true;
        }
    }
}
