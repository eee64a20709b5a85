/*
 * Produces the smart client's .csproj project file from a template, either a file given by
 * TemplatePath or a resource embedded next to this type. Callers fill FileList through AddFiles
 * with paths under the producer's target directory, and fill AssemblyReferences through
 * AddReferences with framework names plus either the service proxy or the model assembly. Both
 * lists are exposed for the template to read. The service producer is found lazily among the
 * CodeDomProducer's sub-producers and cached once found. Production is wrapped in cancellable
 * Producing and Produced events on the SmartClientProducer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using GalreTo.Model;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Templating;
using GalreTo.Producers;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using GalreTo.Producers.CodeDom;
using GalreTo.Producers.ServiceModel;
using GalreTo.Producers.SmartClient.Resources;
using SubProducer = GalreTo.Producers.CodeDom.SubProducer;

namespace GalreTo.Producers.SmartClient.WPF
{
    public class ProjectProducer : SimpleTemplateProducer
    {
        /// <summary>
        /// Project-relative file paths, filled by AddFiles and created empty in the constructor, so
        /// FileList is never null.
        /// </summary>
        private List<string> _fileList = null;
        /// <summary>
        /// Assembly names or full paths, filled by AddReferences. Each call appends again, so
        /// repeated calls leave duplicate entries.
        /// </summary>
        private List<string> _assemblyReference = null;
        /// <summary>
        /// Cached result of the ServiceProducer lookup. It stays null while no ServiceProducer
        /// sub-producer is found.
        /// </summary>
        private ServiceProducer _serviceProducer = null;

        public ProjectProducer(SmartClientProducer producer) : base(producer)
        {
            this._fileList = new List<string>();
            this._assemblyReference = new List<string>();
        }

        public bool PublishApplication => this.Producer.PublishApplication;

        public string ApplicationDefinitionFile { get; set; }

        public ServiceProducer ServiceProducer
        {
            get
            {
                // Only a found instance is cached, so when none exists every access repeats the
                // search and returns null. A missing CodeDomProducer throws instead.
                if (this._serviceProducer == null)
                {
                    CodeDomProducer producer = this.Producer.Project.Producers.GetProducerInstance<CodeDomProducer>();
                    if (producer == null)
                        throw new CodeFluentSmartClientProducerException(GalreTo.Producers.SmartClient.Resources.SR.GetString("producerNotFound"));

                    foreach (SubProducer subProducer in producer.SubProducers)
                    {
                        // The first sub-producer whose instance is a ServiceProducer wins, and
                        // later ones are ignored.
                        if (subProducer.Instance is ServiceProducer) 
                        {
                            this._serviceProducer = (ServiceProducer)subProducer.Instance;
                            break;
                        }
                    }
                }

                return this._serviceProducer;
            }
        }

        public IList<string> FileList => this._fileList;

        public IList<string> AssemblyReferences => this._assemblyReference;

        public string FileExtension => ".csproj";

        protected override string FinalizeTargetPath()
        {
            // Whatever extension TargetPath carries is replaced with .csproj, and one is added if
            // it has none.
            return Path.ChangeExtension(this.TargetPath, this.FileExtension);
        }

        public override bool IsWebType => false;

        protected override string DefaultTypeName => "SmartClient";

        public string GeneratedProjectFileName => "SmartClient.csproj";

        public string OutputName
        {
            get
            {
                string outputName = this.Producer.OutputName;

                // Only the extension is dropped, so an output name of App.exe becomes App.
                outputName = Path.GetFileNameWithoutExtension(outputName);

                return outputName;
            }
        }

        public new SmartClientProducer Producer => (SmartClientProducer)base.Producer;        

        protected override string DefaultNamespace => this.Producer.Project.DefaultNamespace + this.Producer.SmartClientNamespaceSuffix;

        public override string TargetPath
        {
            get
            {
                // The attribute name is the camel-cased target name followed by targetDirectory.
                // Without that attribute, the path is built under the producer's full target
                // directory.
                string targetDirectory = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(this.Producer.Element, ConvertUtilities.Camel(this.TargetName) + "targetDirectory", (string)null), true);
                if (targetDirectory == null)
                    return BaseType.GetFilePath(this.Producer.TargetBaseNamespace, this.TypeName, string.Empty, this.Producer.FullTargetDirectory, null);

                return this.Producer.GetFullRelativeDirectoryPath(targetDirectory);
            }
        }

        protected override Template CreateTemplate()
        {
            Template template = base.CreateTemplate();
            template.AddReferenceDirective(typeof(CodeDomBaseProducer));
            return template;
        }

        protected override void OnProducerCodeDomProduction(object sender, CodeDomProductionEventArgs e)
        {
            base.OnProducerCodeDomProduction(sender, e);
            if (e.EventType == CodeDomProductionEventType.AddCompilationReferences)
            {
                // Both MSBuild assemblies come from the running runtime's directory and are added
                // only when the AddCompilationReferences event arrives, after the base handler has
                // run.
                this.Producer.AddReferencedAssembly(Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "Microsoft.Build.Framework.dll"));
                this.Producer.AddReferencedAssembly(Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "Microsoft.Build.Utilities.dll"));
            }
        }

        private string GetStreamName()
        {
            // Worked example: GalreTo.Producers.SmartClient.WPF.ProjectProducer loses its Producer
            // suffix, and the extension .csproj loses its dot. That gives
            // GalreTo.Producers.SmartClient.WPF.Project.tplcsproj as the resource name.
            string name = GetType().FullName;
            // it will break renaming
            if (name.EndsWith("Producer"))
                name = name.Substring(0, name.Length - "Producer".Length);
            string ext = FileExtension;
            if (ext != null && ext.StartsWith("."))
                ext = ext.Substring(1);
            return name + ".tpl" + ext;
        }

        private Stream GetDefaultTemplate()
        {
            string name = GetStreamName();
            // The resource is looked up in the assembly of the runtime type, so a subclass in
            // another assembly needs its own resource with its own full name.
            Stream stream = this.GetType().Assembly.GetManifestResourceStream(name);
            if (stream == null)
                throw new CodeFluentCodeDomProducerException(GalreTo.Producers.SmartClient.Resources.SR.GetString("cannotFindResource", name, this.GetType().Assembly.FullName, this.Producer.LanguageCode, this.TargetName));

            return stream;
        }

        protected override void LoadTemplate()
        {
            // Without a template there is nothing to load, and the method returns quietly.
            if (this.Template == null)
                return;

            // template is loaded from file
            if (this.TemplatePath != null)
            {
                // A template file path takes precedence, and the embedded resource is then never
                // opened.
                this.Template.Load(this.TemplatePath, this.TemplateOptions);
                return;
            }

            // template is embedded         
            using (Stream stream = GetDefaultTemplate())
            {
                this.Template.Load(stream, this.TemplateOptions);
                // No file backs an embedded template, so the resource name is recorded as its
                // FilePath. The using block disposes the stream after loading.
                this.Template.FilePath = this.GetStreamName();
            }
        }

        protected override bool RaiseProducing(IDictionary dictionary)
        {
            SmartClientProducer producer = this.Producer;
            if (null == producer)
                return true;

            // Setting Cancel in any handler makes this return false, which skips producing the
            // project file.
            CodeDomProductionEventArgs e = new CodeDomProductionEventArgs(CodeDomProductionEventType.SmartClientProjectProducing, this, true);
            producer.RaiseCodeDomProduction(this, e);
            return !e.Cancel;
        }

        protected override void RaiseProduced()
        {
            SmartClientProducer producer = this.Producer;
            if (null == producer)
                return;

            // Fired after the project file is produced; its args are not read back.
            producer.RaiseCodeDomProduction(this, new CodeDomProductionEventArgs(CodeDomProductionEventType.SmartClientProjectProduced, this, false));
        }

        public void AddFiles(string[] files)
        {
            // GetDirectoryName on a path with a trailing backslash returns the directory itself.
            // For example, C:\out and C:\out\ both give C:\out.
            var path = System.IO.Path.GetDirectoryName(this.Producer.FullTargetDirectory);
            if (!this.Producer.FullTargetDirectory.EndsWith("\\"))
                path = System.IO.Path.GetDirectoryName(this.Producer.FullTargetDirectory + "\\");
            foreach (var file in files)
            {
                // Each file must lie under that directory. With C:\out as the root,
                // C:\out\Views\A.xaml is cut after the root and its separator to give
                // Views\A.xaml.
                var f = file.Substring(path.Length + 1);
                this.FileList.Add(f);
            }
        }

        /// <summary>
        /// Gets the Service Model Proxy dll path.
        /// </summary>
        private string GetServiceModelProxyDllPath()
        {
            if (this.ServiceProducer == null)
                throw new CodeFluentSmartClientProducerException(GalreTo.Producers.SmartClient.Resources.SR.GetString("serviceProducerNotFound"));

            // The proxy path joins the service producer's full target directory with its output
            // name. It throws when the lookup found no ServiceProducer, and also when no
            // CodeDomProducer exists.
            return Path.Combine(this.ServiceProducer.FullTargetDirectory, this.ServiceProducer.OutputName);
        }

        /// <summary>
        /// Gets the Model dll path.
        /// </summary>
        protected virtual string GetModelDllPath()
        {
            CodeDomProducer producer = this.Producer.Project.Producers.GetProducerInstance<CodeDomProducer>();
            if (producer == null)
                throw new CodeFluentSmartClientProducerException(GalreTo.Producers.SmartClient.Resources.SR.GetString("producerNotFound"));

            // Only the CodeDomProducer's output name is returned, not joined with a directory,
            // unlike the proxy path. Subclasses can override this method.
            string outputName = producer.OutputName;

            return outputName;
        }

        public bool AddReferences()
        {
            this.AssemblyReferences.Add("System");
            this.AssemblyReferences.Add("WindowsBase");
            this.AssemblyReferences.Add("System.ServiceModel");
            this.AssemblyReferences.Add("PresentationCore");
            this.AssemblyReferences.Add("PresentationFramework");
            // The runtime assembly is added as an absolute path, while the framework assemblies
            // above are added by name only.
            this.AssemblyReferences.Add(Path.GetFullPath(CodeDomBaseProducer.GetRuntimeDllPath()));

            // service model or not
            if (this.Producer.UseServiceModelProxy)
            {
                // UseServiceModelProxy decides which assembly goes in: the service proxy or the
                // model, never both.
                this.AssemblyReferences.Add(GetServiceModelProxyDllPath());
            }
            else
            {
                this.AssemblyReferences.Add(GetModelDllPath());
            }

            // The method always returns true; failures show up as exceptions from the path lookups
            // instead.
            return true;
        }
    }
}
