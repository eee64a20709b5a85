using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Web;
using System.Xml;
using GalreTo.Model;
using GalreTo.Model.Common.Templating;
using GalreTo.Producers.CodeDom.Resources;
using GalreTo.Runtime;
using GalreTo.Runtime.BinaryServices;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Producers.CodeDom
{
    /// <summary>
    /// Represents a simple template producer.
    /// </summary>
    public abstract class SimpleTemplateProducer
    {
        #region Fields

        /// <summary>
        /// The file extension of the template files.
        /// </summary>
        public const string TemplateExtension = ".tpl";

        private Template _template;
        private string _ns;
        private string _targetName;
        private string _resourceManagerTypeName;
     
        #endregion

        /// <summary>
        /// Gets a value indicating whether the current instance is a web type.
        /// </summary>
        /// <value><c>true</c> if the current instance is a web type; otherwise, <c>false</c>.</value>
        public abstract bool IsWebType
        {
            get;
        }

        /// <summary>
        /// Gets the default namespace.
        /// </summary>
        /// <value>The default namespace.</value>
        protected abstract string DefaultNamespace { get; }

        /// <summary>
        /// Gets the default type name.
        /// </summary>
        /// <value>The default type name.</value>
        protected abstract string DefaultTypeName { get; }

        /// <summary>
        /// Gets the target path.
        /// </summary>
        /// <value>The target path.</value>
        public abstract string TargetPath { get; }
 
        /// <summary>
        /// Raises the producing event.
        /// </summary>
        /// <param name="dictionary">The dictionary.</param>
        /// <returns>A <see cref="Boolean"/> indicating if production can proceed.</returns>
        protected abstract bool RaiseProducing(IDictionary dictionary);
        /// <summary>
        /// Raises the produced event.
        /// </summary>
        protected abstract void RaiseProduced();

        /// <summary>
        /// Initializes a new instance of the <see cref="SimpleTemplateProducer"/> class.
        /// </summary>
        /// <param name="producer">The producer.</param>
        protected SimpleTemplateProducer(CodeDomBaseProducer producer)
        {
            if (producer == null)
                throw new ArgumentNullException("producer");
            this.Producer = producer;
            this.Producer.CodeDomProduction += this.OnProducerCodeDomProduction;
        }

        /// <summary>
        /// Gets the environment version. Returns an empty string when the producer's production flags ask to remove diffs (RemoveDiffs).
        /// </summary>
        /// <value>The environment version.</value>
        public string EnvironmentVersion
        {
            get
            {
                if ((this.Producer.ProductionFlags & ProductionFlags.RemoveDiffs) == ProductionFlags.RemoveDiffs) 
                    return string.Empty;
                
                return Environment.Version.ToString();
            }
        }

        /// <summary>
        /// Called when the producer production is run.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="CodeDomProductionEventArgs"/> instance containing the event data.</param>
        protected virtual void OnProducerCodeDomProduction(object sender, CodeDomProductionEventArgs e)
        { 
        }

        #region Properties

        /// <summary>
        /// Gets the parent producer.
        /// </summary>
        /// <value>The producer.</value>
        public CodeDomBaseProducer Producer
        {
            get;
            private set;
        }
        /// <summary>
        /// Gets the template options.
        /// </summary>
        /// <value>The template options.</value>
        public virtual TemplateOptions TemplateOptions
        {
            get
            {
                return XmlUtilities.GetAttribute<TemplateOptions>(this.Producer.Element, ConvertUtilities.Camel(this.TargetName) + "TemplateOptions", TemplateOptions.Default);
            }
        }

        /// <summary>
        /// Gets the template path.
        /// </summary>
        /// <value>The template path.</value>
        public virtual string TemplatePath
        {
            get
            {
                return ConvertUtilities.Nullify(XmlUtilities.GetAttribute(this.Producer.Element, ConvertUtilities.Camel(this.TargetName) + "TemplatePath", (string)null), true);
            }
        }

        public virtual string ResourceManagerTypeName
        {
            get
            {
                return _resourceManagerTypeName ?? CodeDomLocal.GetManagerTypeName(this.Producer);
            }
            set
            {
                _resourceManagerTypeName = value;
            }
        }

        /// <summary>
        /// Gets the namespace.
        /// </summary>
        /// <value>The namespace.</value>
        public virtual string Namespace
        {
            get
            {
                return _ns ?? ConvertUtilities.Nullify(XmlUtilities.GetAttribute(this.Producer.Element, ConvertUtilities.Camel(this.TargetName) + "Namespace", this.DefaultNamespace), true);
            }
            set
            {
                _ns = value;
            }
        }
        /// <summary>
        /// Gets the type name.
        /// </summary>
        /// <value>The type name.</value>
        public virtual string TypeName
        {
            get
            {
                return ConvertUtilities.Nullify(XmlUtilities.GetAttribute(this.Producer.Element, ConvertUtilities.Camel(this.TargetName) + "TypeName", this.DefaultTypeName), true);
            }
        }

        /// <summary>
        /// Gets the name of the template class to create.
        /// </summary>
        /// <value>The class name.</value>
        protected virtual string TargetName
        {
            get
            {
                if (_targetName == null)
                {
                    _targetName = GetType().Name;
                    if (_targetName.EndsWith("Producer"))
                        _targetName = _targetName.Substring(0, _targetName.Length - "Producer".Length);
                }

                return _targetName;
            }
        }

        #endregion

        #region ExtractDefaultTemplate

        /// <summary>
        /// Extracts the default template to a file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        public void ExtractDefaultTemplate(string filePath)
        {
            if (filePath == null)
                throw new ArgumentNullException("filePath");

            using (Stream stream = this.GetDefaultTemplate())
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    BinaryServicesConfiguration.Copy(stream, fs, 64 * 1024);
                }
            }
        }

        /// <summary>
        /// Gets the name of the stream.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="fileExtension">The file extension.</param>
        /// <returns>A <see cref="String"/> that represents a stream name.</returns>
        public static string GetStreamName(Type type, string fileExtension)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            string typeName = type.FullName;
            if (typeName != null && typeName.EndsWith("Producer"))
                typeName = typeName.Substring(0, typeName.Length - "Producer".Length);

            string fileExt = fileExtension;
            if (fileExt != null && fileExt.StartsWith("."))
                fileExt = fileExt.Substring(1);

            return typeName + TemplateExtension + fileExt;
        }

        private string GetStreamName()
        {
            return GetStreamName(this.GetType(), this.Producer.FileExtension);
        }

        /// <summary>
        /// Gets the default template.
        /// </summary>
        private Stream GetDefaultTemplate()
        {
            string resourceName = this.GetStreamName();
            Stream res = this.GetType().Assembly.GetManifestResourceStream(resourceName);
            if (res == null)
                throw new CodeFluentCodeDomProducerException(SR.GetString("cannotFindResource", resourceName, this.GetType().Assembly.FullName, this.Producer.LanguageCode, this.TargetName));
            return res;
        }

        #endregion

        #region Template

        /// <summary>
        /// Called when created a <see cref="Template"/> type to create.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="GalreTo.Model.Common.Templating.TypeCreateEventArgs"/> instance containing the event data.</param>
        protected virtual void OnTemplateTypeCreate(object sender, TypeCreateEventArgs e)
        {
            Template template = (Template)sender;
            e.Type.Comments.Add(new System.CodeDom.CodeCommentStatement("FilePath:" + template.FilePath));
        }

        /// <summary>
        /// Creates the template.
        /// </summary>
        /// <returns>A <see cref="Template"/>.</returns>
        protected virtual Template CreateTemplate()
        {
            Template template = CreateTemplate(this.GetType(), OnTemplateTypeCreate);
            template.AddParameterDirective("Producer", typeof(CodeDomBaseProducer).AssemblyQualifiedName);
            template.AddParameterDirective("TemplateProducer", this.GetType().FullName);

            return template;
        }

        /// <summary>
        /// Creates a template for the <paramref name="type"/> parameter.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="typeCreateHandler">The type create handler.</param>
        /// <returns>A <see cref="Template"/> for the <paramref name="type"/> parameter.</returns>
        public static Template CreateTemplate(Type type, TypeCreateHandler typeCreateHandler)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            Template template = new Template();
            if (typeCreateHandler != null) template.TypeCreate += typeCreateHandler;
            template.AddParameterDirective("Project", typeof(Project).FullName);
            template.AddNamespaceDirective(typeof(Entity).Namespace);
            template.AddNamespaceDirective(type.Namespace);
            template.AddNamespaceDirective(typeof(HttpContext).Namespace);
            template.AddNamespaceDirective(typeof(ConvertUtilities).Namespace);
            template.AddReferenceDirective(typeof(Entity));
            template.AddReferenceDirective(typeof(HttpContext));
            template.AddReferenceDirective(typeof(Trace));
            template.AddReferenceDirective(typeof(GalreToContext));
            template.AddReferenceDirective(typeof(XmlDocument));
            template.AddReferenceDirective(typeof(System.Configuration.Provider.ProviderBase));
            template.AddReferenceDirective(type);

            return template;
        }

        /// <summary>
        /// Loads the template.
        /// </summary>
        protected virtual void LoadTemplate()
        {
            if (this.Template == null)
                return;

            if (this.TemplatePath != null)
            {
                this.Template.Load(this.TemplatePath, this.TemplateOptions);
            }
            else
            {
                using (Stream stream = this.GetDefaultTemplate())
                {
                    this.Template.Load(stream, this.TemplateOptions); 
                    this.Template.FilePath = this.GetStreamName();
                }
            }
        }

        /// <summary>
        /// Finalizes the target path.
        /// </summary>
        /// <returns>A <see cref="String"/>.</returns>
        protected virtual string FinalizeTargetPath()
        {
            if (this.TargetPath == null)
                throw new CodeFluentCodeDomProducerException(SR.GetString("invalidProducerImplementation", this.GetType().FullName));

            string file;
            if (this.TargetPath.EndsWith(this.Producer.FileExtension))
            {
                file = this.TargetPath;
            }
            else
            {
                file = this.TargetPath + this.Producer.FileExtension;
                
            }
            return file;
        }

        /// <summary>
        /// Gets the production node.
        /// </summary>
        /// <value>The production node.</value>
        protected virtual Node ProductionNode
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Produces the file by calling the template engine.
        /// </summary>
        /// <param name="addFile">if set to <c>true</c> add the file to the producer file list.</param>
        /// <returns>A <see cref="String"/> with the generated file path.</returns>
        public virtual string Produce(bool addFile)
        {
            this.Template.Build();

            Hashtable dic = new Hashtable();
            dic.Add("Project", this.Producer.Project);
            dic.Add("Producer", this.Producer);
            dic.Add("TemplateProducer", this);

            string file = this.FinalizeTargetPath();

            file = this.Producer.GetProductionTargetPath(this.ProductionNode, file, this.IsWebType, false);

            string tempFile;

            if ((this.Producer.TargetProductionOptions & TargetProductionOptions.CreateTempFile) != 0)
                tempFile = file + ".tmp";
            else
                tempFile = null;

            dic.Add("TargetPath", file);
            dic.Add("TempTargetPath", tempFile);

            if (!this.RaiseProducing(dic)) 
                return null;

            try
            {
                if (tempFile == null)
                {
                    BaseProducer.CreateFileDirectory(file, this.Producer);
                    BaseProducer.PathUnprotect(file, this.Producer);
                }
                else
                {
                    BaseProducer.CreateFileDirectory(tempFile, this.Producer);
                }

                bool append = false;
                
                if (File.Exists(file) && this.Producer.IsGeneratedFile(file))
                {
                    if (tempFile != null)
                    {
                        IOUtilities.PathOverwrite(file, tempFile, true);
                    }

                    append = true;
                }

                string target = tempFile ?? file;

                try
                {
                    IOUtilities.WrapSharingViolations((() =>
                    {
                        using (StreamWriter sw = new StreamWriter(target, append, this.Producer.OutputEncoding))
                        {
                            this.Template.Run(sw, dic);
                        }
                    }));
                }
                catch (Exception ex)
                {
                    GalreToRuntimeException cfe = IOUtilities.GetSharingViolationException(target, ex);
                    if (cfe == null)
                        throw;
                    throw cfe;
                }

                if (File.Exists(tempFile ?? file))
                {
                    this.Producer.RaiseProduction(this, ProductionEventArgs.CreateFileWriteEvent(file, this.GetType().FullName));

                    if (tempFile != null)
                    {
                        BaseProducer.FileOverwrite(tempFile, file, this.Producer, false);
                    }

                    this.Producer.AddToGeneratedFiles(file);
                }
            }
            finally
            {
                if (tempFile != null && File.Exists(tempFile))
                    File.Delete(tempFile);
            }

            this.RaiseProduced();

            if (addFile)
                this.Producer.AddFileName(file);

            return file;
        }

        /// <summary>
        /// Gets the template.
        /// </summary>
        /// <value>The template.</value>
        public Template Template
        {
            get
            {
                if (_template == null)
                {
                    _template = this.CreateTemplate();
                    this.LoadTemplate();
                }

                return _template;
            }
        }

        #endregion
    }
}
