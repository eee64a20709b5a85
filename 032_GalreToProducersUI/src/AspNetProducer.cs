/*
 * Configures and runs an ASP.NET web-site producer whose settings live as attributes on the
 * producer's XML `Element`, so each getter returns its default when the attribute is absent.
 * `Produce` calls the base producer first and reports the effective settings. Then, one flag of
 * `Actions` at a time, it updates web.config, copies template files with `$token$` substitution
 * and generates type images, in that fixed order. The resolution log is closed even when a step
 * throws. Helper methods work out web namespaces from the model tree and find the highest
 * versioned script of a named component in a scripts folder by parsing file names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using GalreTo.Runtime.Utilities;
using GalreTo.Producers.UI.Utilities;
using GalreTo.Model;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Design;
using GalreTo.Producers.CodeDom;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Templating;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace GalreTo.Producers.UI
{
    [DisplayName("ASP.NET Web Site V2")]
    [Category("Web Producers")]
    [Producer("http://www.sytara.com/codefluent/producers.aspnet/2011/1", "cfasp")]
    public class AspNetProducer : UIProducer
    {
        protected override string DefaultCategoryPath
        {
            // Templates for this producer come from an `AspNetAjax` sub-folder of the root
            // category path.
            get { return RootCategoryPath + @"\AspNetAjax"; }
        }

        protected override string NamespaceUri
        {
            get { return "http://www.sytara.com/codefluent/producers.aspnet/2011/1"; }
        }

        [DefaultValue(ContentDisposition.Inline)]
        [Description("Defines the blobs content-disposition header.")]
        [ModelLevel(ModelLevel.Project)]
        [Category("Runtime Blob Handling")]
        [DisplayName("Content Disposition")]
        public virtual ContentDisposition BinaryLargeObjectContentDisposition
        {
            // The value is stored as the enum's name text and read back with `Inline` as the
            // default.
            get { return XmlUtilities.GetAttribute(Element, "binaryLargeObjectContentDisposition", ContentDisposition.Inline); }
            set { XmlUtilities.SetAttribute(Element, "binaryLargeObjectContentDisposition", value.ToString()); }
        }

        [DisplayName("Production Actions")]
        [Description("Determines actions which must be performed by the producer.")]
        [ModelLevel(ModelLevel.Project)]
        [Category("Configuration")]
        [DefaultValue(AspNetProducerActions.Default)]
        public virtual AspNetProducerActions Actions
        {
            // `Produce` tests this value bit by bit, so several actions can be enabled together.
            get { return XmlUtilities.GetAttribute(Element, "actions", AspNetProducerActions.Default); }
            set { XmlUtilities.SetAttribute(Element, "actions", value.ToString()); }
        }

        [Category("Configuration")]
        [DisplayName("Web Assembly Namespace")]
        [Description("Defines the web assembly namespace.")]
        [DefaultValue(null)]
        [ModelLevel(ModelLevel.Project)]
        public virtual string WebAssemblyNamespace
        {
            get
            {
                // The stored value is a format pattern: when the attribute is missing, `{0}.Web`
                // is used, and `{0}` becomes the project's default namespace, so `Sample` gives
                // `Sample.Web`.
                string value = XmlUtilities.GetAttribute(Element, "webAssemblyNamespace", (string)null);
                if (value == null)
                {
                    value = "{0}.Web";
                }

                // With no project the pattern comes back unformatted, e.g. the literal `{0}.Web`.
                if (this.Project == null)
                {
                    return value;
                }
                // Because any stored value goes through `string.Format`, literal braces in it must
                // be doubled.
                return string.Format(value, this.Project.DefaultNamespace);
            }
            // The raw pattern is stored and formatting happens only on read, so a `{0}`
            // placeholder survives round trips.
            set { XmlUtilities.SetAttribute(Element, "webAssemblyNamespace", value); }
        }

        /// <summary>
        /// Parsed pieces of a script file name: the component name and up to three version numbers,
        /// where -1 means the part was absent.
        /// </summary>
        private class JqueryComponent : IComparable<JqueryComponent>
        {
            public string Name = null;
            public int Major = -1;
            public int Minor = -1;
            public int Build = -1;

            /// <summary>
            /// Comparison is reversed (`other` against `this`), so sorting puts the highest version
            /// first. A missing part (-1) ranks below any present one, so 1.8.3 sorts before 1.8.
            /// </summary>
            int IComparable<JqueryComponent>.CompareTo(JqueryComponent other)
            {
                if (other.Major != this.Major)
                {
                    return other.Major.CompareTo(Major);
                }
                if (other.Minor != this.Minor)
                {
                    return other.Minor.CompareTo(Minor);
                }
                return other.Build.CompareTo(Build);
            }
        }

        public static string GetJqueryComponentVersion(string name, string scriptsDirectory)
        {
            return GetJqueryComponentVersion(name, scriptsDirectory, true);
        }

        /// <summary>
        /// Returns the highest version of `name-&lt;version&gt;.js` in the folder, suffixed with
        /// `.min` when minified files were used. For example, `jquery-1.8.3.min.js` and
        /// `jquery-1.10.2.min.js` give `1.10.2.min`. Null arguments raise `ArgumentException`
        /// rather than `ArgumentNullException`.
        /// </summary>
        public static string GetJqueryComponentVersion(string name, string scriptsDirectory, bool favorMin)
        {
            if (name == null)
            {
                throw new ArgumentException("name");
            }
            if (scriptsDirectory == null)
            {
                throw new ArgumentException("scriptsDirectory");
            }

            string end = ".min";
            string pattern = name + "-*" + end + ".js";

            List<JqueryComponent> components = new List<JqueryComponent>();
            JqueryComponent component;

            if (favorMin)
            {
                foreach (string file in Directory.GetFiles(scriptsDirectory, pattern))
                {
                    component = GetJqueryComponent(Path.GetFileName(file), end);
                    if (component != null)
                    {
                        // The wildcard can match other components, e.g. pattern `jquery-*` also
                        // catches `jquery-ui-1.8.min.js`. Its parsed name `jquery-ui` differs
                        // (ordinal, case-sensitive) and is skipped.
                        if (component.Name != name)
                        {
                            continue;
                        }
                        components.Add(component);
                    }
                }
            }

            // Runs when no minified file qualified or `favorMin` is false. `end` is cleared so the
            // result has no suffix. In this pass minified files parse to null, because their last
            // segment `min` is not a number.
            if (components.Count == 0)
            {
                end = string.Empty;
                pattern = name + "-*.js";
                foreach (string file in Directory.GetFiles(scriptsDirectory, pattern))
                {
                    component = GetJqueryComponent(Path.GetFileName(file), end);
                    if (component != null)
                    {
                        if (component.Name != name)
                        {
                            continue;
                        }
                        components.Add(component);
                    }
                }
            }

            if (components.Count == 0)
            {
                return null;
            }

            // After the reversed sort, element 0 is the newest version.
            components.Sort();

            // Only parsed parts are output: a file named `x-2.js` yields `2`.
            if (components[0].Minor >= 0)
            {
                if (components[0].Build >= 0)
                {
                    return components[0].Major + "." + components[0].Minor + "." + components[0].Build + end;
                }
                return components[0].Major + "." + components[0].Minor + end;
            }
            return components[0].Major + end;
        }

        /// <summary>
        /// Strips the suffix and `.js`, then peels up to three numeric segments from the right,
        /// splitting at the last `.` or `-`. `jquery-1.8.3` gives 3, then 8, then 1, with name
        /// `jquery`. `jquery-ui-1.8` stops at the non-numeric `ui` and gives name `jquery-ui`,
        /// Major 1, Minor 8.
        /// </summary>
        private static JqueryComponent GetJqueryComponent(string file, string end)
        {
            file = file.Substring(0, file.Length - end.Length - ".js".Length);

            int posHyphen = file.LastIndexOfAny(new char[] { '.', '-' });
            if (posHyphen < 0)
            {
                return null;
            }

            int buildInt;
            // A file whose last segment is not an integer is not a versioned component and is
            // ignored.
            if (!int.TryParse(file.Substring(posHyphen + 1), out buildInt))
            {
                return null;
            }

            JqueryComponent component = new JqueryComponent();

            file = file.Substring(0, posHyphen);

            posHyphen = file.LastIndexOfAny(new char[] { '.', '-' });
            if (posHyphen < 0)
            {
                component.Name = file;
                // The first number parsed is stored in `buildInt`, but it shifts to Major or Minor
                // when fewer segments exist. `jquery-2` gives Major 2.
                component.Major = buildInt;
                return component;
            }

            int minorInt;
            if (!int.TryParse(file.Substring(posHyphen + 1), out minorInt))
            {
                component.Name = file;
                component.Major = buildInt;
                return component;
            }

            file = file.Substring(0, posHyphen);

            posHyphen = file.LastIndexOfAny(new char[] { '.', '-' });
            if (posHyphen < 0)
            {
                component.Name = file;
                component.Major = minorInt;
                component.Minor = buildInt;
                return component;
            }

            int majorInt;
            if (!int.TryParse(file.Substring(posHyphen + 1), out majorInt))
            {
                component.Name = file;
                component.Major = minorInt;
                component.Minor = buildInt;
                return component;
            }
            
            component.Name = file.Substring(0, posHyphen);
            component.Major = majorInt;
            component.Minor = minorInt;
            component.Build = buildInt;
            return component;
        }

        public virtual JqGridColumn NewJqGridColumn(AspNetTemplate template, ViewProperty property)
        {
            return new JqGridColumn(template, property);
        }

        /// <summary>
        /// Climbs `ModelParent` until a `BaseType` is found, then appends its relative namespace.
        /// `Sample.Web` plus `Orders` gives `Sample.Web.Orders`, and an empty relative namespace
        /// gives `Sample.Web`. Reaching a null parent throws `ArgumentNullException`.
        /// </summary>
        public virtual string WebNamespace(Node node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            BaseType z = node as BaseType;
            if (z == null)
            {
                return this.WebNamespace(node.ModelParent);
            }

            string ns = z.RelativeNamespace;
            if (string.IsNullOrEmpty(ns))
            {
                return WebAssemblyNamespace;
            }
            return WebAssemblyNamespace + "." + ns;
        }

        public override void Produce()
        {
            try
            {
                base.Produce();

                // The effective values are reported, including defaults and the formatted
                // namespace.
                this.RaiseParameterValue("Actions", this.Actions);
                this.RaiseParameterValue("BinaryLargeObjectContentDisposition", this.BinaryLargeObjectContentDisposition);
                this.RaiseParameterValue("WebAssemblyNamespace", this.WebAssemblyNamespace);

                // Each step runs only when its flag bit is set in `Actions`.
                if ((this.Actions & AspNetProducerActions.UpdateWebConfig) == AspNetProducerActions.UpdateWebConfig)
                {
                    ProjectFilesUtilities.UpdateWebConfig(
                        this, 
                        this.FullTargetDirectory, 
                        delegate(System.Configuration.Configuration config)
                        {
                            ProjectFilesUtilities.AddModelSection(config, this.Project.DefaultNamespace, new Pair<string, string>("connectionString", this.Project.DefaultConnectionString));
                            // The blob handler is registered only when the model producer has an
                            // HTTP handler producer, because its type name comes from there.
                            if (this.ModelProducer != null && this.ModelProducer.HttpHandlerProducer != null)
                            {
                                ProjectFilesUtilities.AddBlobHandler(config, this.ModelProducer.HttpHandlerProducer.HttpHandlerFullTypeName, "blobhandler.ashx");
                            }
                            ProjectFilesUtilities.AddControlsPrefix(config, "cfe", "GalreTo.Runtime.Web.UI.WebControls", "GalreTo.Runtime.Web");
                        });
                }

                if ((this.Actions & AspNetProducerActions.CopyTemplatesFiles) == AspNetProducerActions.CopyTemplatesFiles)
                {
                    // Case-insensitive table of `$token$` replacements used when copying template
                    // files. Several tokens receive the same web namespace.
                    IDictionary context = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    context["$clrversion$"] = Environment.Version.ToString();
                    // Ten fresh GUIDs, `$guid1$` through `$guid10$`, are made on every `Produce`
                    // call, so they differ between runs.
                    for (int n = 1; n <= 10; n++)
                    {
                        context["$guid" + n + "$"] = Guid.NewGuid().ToString();
                    }
                    context["$itemname$"] = this.Project.DefaultNamespace;
                    context["$machinename$"] = Environment.MachineName;
                    context["$projectname$"] = this.WebAssemblyNamespace;
                    context["$registeredorganization$"] = ConvertUtilities.RegisteredOrganization;
                    context["$processorarchitecture$"] = SystemUtilities.ProcessorArchitecture.ToString();
                    context["$rootnamespace$"] = this.WebAssemblyNamespace;
                    context["$safeitemname$"] = this.Project.DefaultNamespace;
                    context["$safeprojectname$"] = this.WebAssemblyNamespace;
                    // In a custom format `/` is the culture's date separator, so the output text
                    // depends on the current culture.
                    context["$time$"] = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
                    context["$userdomain$"] = Environment.UserDomainName;
                    context["$username$"] = Environment.UserName;
                    context["$webnamespace$"] = this.WebAssemblyNamespace;
                    context["$year$"] = DateTime.Now.Year.ToString("0000");

                    // Each source directory of the category is transformed into the target, with
                    // `TransformFile` deciding per file.
                    foreach (string fullSourceDirectory in this.GetFullSourceDirectories(this.CategoryPath, false))
                    {
                        BaseProducer.TransformAllFiles(this, FullTargetDirectory, fullSourceDirectory, context, TransformFile);
                    }
                }

                if ((this.Actions & AspNetProducerActions.GenerateTypeImages) == AspNetProducerActions.GenerateTypeImages)
                {
                    GenerateTypeImages();
                }

                // `AfterProduce` runs only when every earlier step succeeded. The `finally` block
                // still closes the log on failure.
                this.AfterProduce();
            }
            finally
            {
                base.CloseResolutionLog();
            }
        }

        protected virtual bool TransformFile(BaseProducer producer, string source, string target, IDictionary context)
        {
            // Any source path containing `cf_template.xml` (ordinal, case-sensitive) returns
            // false. Every other file returns true.
            if (source != null && source.Contains("cf_template.xml"))
            {
                return false;
            }
            return true;
        }

        protected override RendererTemplateRunner NewRendererTemplateRunner(object source, string category, GalreTo.Runtime.UI.RendererType type, RendererTemplateSearchModes searchModes)
        {
            // Gives templates a runner whose `Producer` property is typed as `AspNetProducer`.
            return new AspNetRendererTemplateRunner(this, source, category, type, searchModes);
        }

        protected override void TemplateLoad(Template template)
        {
            // The base setup runs first, then the assembly and namespace of `FormViewMode` are
            // made available to every template.
            base.TemplateLoad(template);
            template.AddReferenceDirective(typeof(System.Web.UI.WebControls.FormViewMode));
            template.AddNamespaceDirective(typeof(System.Web.UI.WebControls.FormViewMode));
        }
    }
}
