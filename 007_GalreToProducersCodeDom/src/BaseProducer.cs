using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Xml;
using System.Globalization;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Reflection;
using System.Resources;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.DirectoryServices;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;
using System.Data;
using System.Security.Principal;
using GalreTo.Model;
using GalreTo.Model.Code;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Common.Templating;
using GalreTo.Model.Design;
using GalreTo.Model.UI;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Design;
using GalreTo.Producers.CodeDom.Resources;

namespace GalreTo.Producers.CodeDom
{
    /// <summary>
    /// Provides members to create a producer.
    /// </summary>
    [TargetProperty("EditorTargetDirectory")]
    [DefaultProperty("EditorTargetDirectory")]
    public abstract class BaseProducer : IProducer, IDesignProducer, IHelpProvider, IDisplayable, IDataErrorInfo, IFormattable, IXmlElementOwner, INodeInfo, IXmlLineInfo, IProjectNode, INotifyPropertyChanged, IConfigurable, IDescribable, IFileGenerator
    {
        /// <summary>
        /// Gets the XML namespace URI.
        /// </summary>
        /// <value>The namespace URI.</value>
        protected abstract string NamespaceUri
        {
            get;
        }

        private readonly List<string> _designReferences = new List<string>();

        /// <summary>
        /// Occurs on each push a line that describes what is being produced.
        /// </summary>
        public event Producer.OnProductionEventHandler Production;

        /// <summary>
        /// Occurs on each push a line that describes what is being produced.
        /// </summary>
        public event CodeDomProductionEventHandler CodeDomProduction;

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the parent producer.
        /// </summary>
        /// <value>The parent producer.</value>
        protected BaseProducer ParentProducer
        {
            // When this is set, most configuration getters return the parent's value, so a sub
            // producer shares its parent's settings. The setters and the Editor* getters still use
            // this producer's own element.
            get;
            set;
        }

        /// <summary>
        /// Determines whether the specified node production is enabled.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>
        /// 	<c>true</c> if the specified node production is enabled; otherwise, <c>false</c>.
        /// </returns>
        public bool IsEnabled(Node node)
        {
            return IsEnabled(node, true);
        }

        /// <summary>
        /// Determines whether the specified node production is enabled.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="def">The def.</param>
        /// <returns>
        /// 	<c>true</c> if the specified node production is enabled; otherwise, <c>false</c>.
        /// </returns>
        public virtual bool IsEnabled(Node node, bool def)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            // A Set takes the setting of its item entity, always with the default true; def
            // applies only to other nodes.
            Set set = node as Set;
            if (set != null)
            {
                return IsEnabled(set.ItemEntity);
            }
            return IsEnabled(node.Element, def);
        }

        /// <summary>
        /// Determines whether the specified XML node is enabled.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>
        /// 	<c>true</c> if the specified node is enabled; otherwise, <c>false</c>.
        /// </returns>
        public bool IsEnabled(XmlNode node)
        {
            return IsEnabled(node, true);
        }

        /// <summary>
        /// Determines whether the specified XML node is enabled.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="def">The default.</param>
        /// <returns>
        /// 	<c>true</c> if the specified node is enabled; otherwise, <c>false</c>.
        /// </returns>
        public virtual bool IsEnabled(XmlNode node, bool def)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            // The attribute is read in this producer's namespace, so each producer has its own
            // enabled switch on the same element. A missing attribute gives def.
            return XmlUtilities.GetAttribute(node, "enabled", NamespaceUri, def);
        }

        /// <summary>
        /// Determines whether the specified file path was generated by the producers process.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns>
        /// 	<c>true</c> if the specified file path is generated by the producers process; otherwise, <c>false</c>.
        /// </returns>
        public bool IsGeneratedFile(string filePath)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException("filePath");
            }
            // Only rooted paths are accepted, matching what AddToGeneratedFiles records.
            if (!Path.IsPathRooted(filePath))
            {
                throw new ArgumentException(null, "filePath");
            }
            return Producer.IsGeneratedFile(filePath);
        }

        /// <summary>
        /// Clears the generated files.
        /// </summary>
        public void ClearGeneratedFiles()
        {
            Producer.ClearGeneratedFiles();
        }

        /// <summary>
        /// Adds a file to the generated files list.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        public virtual void AddToGeneratedFiles(string filePath)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException("filePath");
            }
            if (!Path.IsPathRooted(filePath))
            {
                throw new ArgumentException(null, "filePath");
            }
            Producer.AddToGeneratedFiles(filePath);
        }

        /// <summary>
        /// Gets the file names generated by the producers process.
        /// </summary>
        [Browsable(false)]
        public string[] GeneratedFileNames
        {
            get
            {
                return Producer.GeneratedFileNames;
            }
        }

        /// <summary>
        /// Gets or sets the list of additional context objects.
        /// </summary>
        /// <value>The context.</value>
        [Browsable(false)]
        public virtual IDictionary Context
        {
            get;
            set;
        }

        /// <summary>
        /// Raises a CodeDom production event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        /// <returns>false if cancelled</returns>
        public virtual bool RaiseCodeDomProduction(object sender, CodeDomProductionEventArgs e)
        {
            if (sender == null)
            {
                throw new ArgumentNullException("sender");
            }
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }
            // All handlers run before Cancel is read. The result is false only when a handler set
            // Cancel, and true when there is no handler.
            if (CodeDomProduction != null)
            {
                CodeDomProduction(sender, e);
                if (e.Cancel)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Raises a production event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        public virtual void RaiseProduction(object sender, ProductionEventArgs e)
        {
            if (sender == null)
            {
                throw new ArgumentNullException("sender");
            }
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }
            if (Production != null)
            {
                Production(sender, e);
            }
        }

        /// <summary>
        /// Templates the load.
        /// </summary>
        /// <param name="template">The template.</param>
        protected virtual void TemplateLoad(Template template)
        {
            // do nothing. Inherited class can use this occasion to manage the template full loading 
        }

        /// <summary>
        /// Produces a value depending on a test. This helper facility can be used from template.
        /// </summary>
        /// <example>
        /// Sample template code:
        /// <code>
        /// void WriteMethodReturnType(System.IO.TextWriter writer, CodeMember member)
        /// {
        /// Producer.ProduceIf(writer, !(member is ICodeSpecIgnoreReturnValue), "return ");
        /// }
        /// </code>
        /// </example>
        /// <param name="writer">The writer.</param>
        /// <param name="test">if set to <c>true</c> [test].</param>
        /// <param name="valueIfTrue">The value if true.</param>
        public void ProduceIf(TextWriter writer, bool test, object valueIfTrue)
        {
            ProduceIf(writer, test, valueIfTrue, null);
        }

        /// <summary>
        /// Produces a value depending on a test. This helper facility can be used from template.
        /// </summary>
        /// <example>
        /// Sample template code:
        /// <code>
        /// void WriteMethodReturnType(System.IO.TextWriter writer, CodeMember member)
        /// {
        /// Producer.ProduceIf(writer, !(member is ICodeSpecIgnoreReturnValue), "System.Void", GetCompilableTypeName(writer, member.ReturnType));
        /// }
        /// </code>
        /// </example>
        /// <param name="writer">The writer.</param>
        /// <param name="test">if set to <c>true</c> [test].</param>
        /// <param name="valueIfTrue">The value if true.</param>
        /// <param name="valueIfFalse">The value if false.</param>
        public void ProduceIf(TextWriter writer, bool test, object valueIfTrue, object valueIfFalse)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            // A null value for the chosen branch writes nothing.
            if (test)
            {
                if (valueIfTrue != null)
                {
                    writer.Write(valueIfTrue);
                }
            }
            else
            {
                if (valueIfFalse != null)
                {
                    writer.Write(valueIfFalse);
                }
            }
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="subProducer">The sub producer.</param>
        /// <param name="element">The element.</param>
        protected virtual void Initialize(Project project, ICodeDomSubProducer subProducer, XmlElement element)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }
            if (subProducer == null)
            {
                throw new ArgumentNullException("subProducer");
            }
            // Each call creates its own Producer with a fresh name. The "N" format gives 32
            // hexadecimal digits with no hyphens, so separate calls never share a name.
            Producer producer = Producer.CreateProducer(project, Guid.NewGuid().ToString("N"), this);
            // _element is assigned before the other overload runs, so that overload keeps it
            // instead of reading the child configuration element. A null element still falls back
            // to that lookup.
            _element = element;
            Initialize(project, producer);
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="producer">The producer.</param>
        public virtual void Initialize(Project project, Producer producer)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }
            if (producer == null)
            {
                throw new ArgumentNullException("producer");
            }
            _project = project;
            _producer = producer;

            // An element supplied earlier, through the sub producer overload or
            // IConfigurable.Element, is kept.
            if (_element == null)
            {
                _element = producer.GetChildConfigurationElement();
            }
        }

        /// <summary>
        /// Terminates this instance.
        /// </summary>
        public virtual void Terminate()
        {
        }

        /// <summary>
        /// Gets the namespace URI associated to this producer.
        /// </summary>
        /// <param name="producer">The producer.</param>
        /// <returns></returns>
        public static string GetNamespaceUri(IProducer producer)
        {
            // Returns null for producers not derived from BaseProducer.
            BaseProducer baseProducer = producer as BaseProducer;
            if (baseProducer != null)
            {
                return baseProducer.NamespaceUri;
            }
            return null;
        }

        #region Override
        /// <summary>
        /// Gets the descriptors category.
        /// </summary>
        /// <value>The descriptors category.</value>
        protected virtual string DescriptorsCategory
        {
            get
            {
                // Before Initialize, this falls back to the type's display name.
                if (Producer != null)
                {
                    return Producer.DisplayName;
                }
                return AssemblyUtilities.GetDisplayName(GetType(), null);
            }
        }

        /// <summary>
        /// Gets the preferred prefix.
        /// </summary>
        /// <value>The preferred prefix.</value>
        protected virtual string PreferredPrefix
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the target directory.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        public virtual string GetTargetDirectory(Node node)
        {
            if (node == null)
            {
                return null;
            }
            // For a Set, its own targetDirectory wins. When it has none, the item entity's value
            // is returned, even if that is null too.
            Set set = node as Set;
            if (set != null)
            {
                string directory = GetTargetDirectory(set.Element);
                if (directory == null)
                {
                    return GetTargetDirectory(set.ItemEntity.Element);
                }
            }
            return GetTargetDirectory(node.Element);
        }

        /// <summary>
        /// Gets the target directory.
        /// </summary>
        /// <param name="language">The language.</param>
        /// <param name="element">The element.</param>
        /// <returns></returns>
        public string GetTargetDirectory(LanguageCode language, XmlElement element)
        {
            if (element == null)
            {
                return null;
            }
            // Reads the language-specific form of targetDirectory in this producer's namespace; a
            // null element gives null.
            return Helpers.GetLanguageAttribute<string>(element, language, "targetDirectory", NamespaceUri, null);
        }

        /// <summary>
        /// Gets the target directory.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns></returns>
        public string GetTargetDirectory(XmlElement element)
        {
            if (element == null)
            {
                return null;
            }
            // The attribute is read in this producer's namespace and converted with the project
            // culture.
            return XmlUtilities.GetAttribute<string>(element, "targetDirectory", NamespaceUri, null, Project.Culture);
        }
        #endregion

        #region Utilities
        /// <summary>
        /// Gets the signature.
        /// </summary>
        /// <returns></returns>
        public string GetSignature()
        {
            return GetSignature(ProductionFlags);
        }

        /// <summary>
        /// Gets the signature.
        /// </summary>
        /// <returns></returns>
        public static string GetSignature(ProductionFlags flags)
        {
            string c;
            // With RemoveDates set, neither the date nor the build number is included, so repeated
            // productions give identical text. Otherwise the date uses the invariant "f" pattern
            // (full date, short time), which does not depend on the user's culture.
            if ((flags & ProductionFlags.RemoveDates) != ProductionFlags.RemoveDates)
            {
                c = DateTime.Now.ToString("f", CultureInfo.InvariantCulture);
            }
            else
            {
                c = null;
            }
            string comment = SR.GetString("generated", c);

            if ((flags & ProductionFlags.RemoveDates) != ProductionFlags.RemoveDates)
            {
                comment += " Build: " + GalreToContext.GalreToVersion;
            }
            return comment;
        }

        /// <summary>
        /// Produces this instance.
        /// </summary>
        public virtual void Produce()
        {
            // Each effective setting is reported as a parameter-value Production event. These
            // reads go through Element, so the producer must be initialized. OutputEncoding is
            // reported by its WebName, and only when one resolves.
            RaiseParameterValue("AllowExternalCode", MustAllowExternalCode);
            RaiseParameterValue("AllowSnippets", MustAllowSnippets);
            RaiseParameterValue("ApplicationName", ApplicationName);
            RaiseParameterValue("DumpPath", DumpPath);
            RaiseParameterValue("FileCopyFilter", FileCopyFilter);
            RaiseParameterValue("FullTargetDirectory", FullTargetDirectory);
            RaiseParameterValue("IsTargetRelativeToModelDirectory", IsTargetRelativeToModelDirectory);
            RaiseParameterValue("ModelProducerName", ModelProducerName);
            RaiseParameterValue("MustCopyModelFiles", MustCopyModelFiles);
            RaiseParameterValue("MustSkipFileCopyOnError", MustSkipFileCopyOnError);
            if (OutputEncoding != null)
            {
                RaiseParameterValue("OutputEncoding", OutputEncoding.WebName);
            }
            RaiseParameterValue("OutputEncodingEmitIdentifier", OutputEncodingEmitIdentifier);
            RaiseParameterValue("ProductionFlags", ProductionFlags);
            RaiseParameterValue("ProductionVerbosity", ProductionVerbosity);
            RaiseParameterValue("SkipExtensions", SkipExtensions);
            RaiseParameterValue("SkipDirectoryExtensions", SkipDirectoryExtensions);
            RaiseParameterValue("TargetFramework", TargetFramework);
            RaiseParameterValue("TargetBaseNamespace", TargetBaseNamespace);
            RaiseParameterValue("TemplateOptions", TemplateOptions);
            RaiseParameterValue("UseEmptyApplication", UseEmptyApplication);
        }

        private void OnTemplateTypeCreate(object sender, TypeCreateEventArgs e)
        {
            // Each type the template creates is stamped with comments giving the template path,
            // the producer type and the producer name. The cast holds because LoadTemplate
            // subscribes this handler only on the templates it creates.
            Template template = (Template)sender;
            e.Type.Comments.Add(new CodeCommentStatement("FilePath:" + template.FilePath));
            e.Type.Comments.Add(new CodeCommentStatement("Producer:" + GetType().FullName));
            e.Type.Comments.Add(new CodeCommentStatement("ProducerName:" + Producer.Name));
        }

        /// <summary>
        /// Gets the culture from the context.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns>The current culture, null otherwise.</returns>
        public static Culture GetCultureFromContext(IDictionary context)
        {
            if (context == null)
            {
                return null;
            }
            // Reads the "Culture" entry that RunTemplate stores. A missing or non-Culture value
            // gives null.
            return context["Culture"] as Culture;
        }

        /// <summary>
        /// Called on template has been generated.
        /// </summary>
        /// <param name="template">The template.</param>
        /// <param name="file">The file.</param>
        /// <param name="culture">The culture.</param>
        /// <param name="productionFlags">The production flags.</param>
        /// <param name="customContext">The custom context.</param>
        protected virtual void OnTemplateGenerated(Template template, GeneratedFile file, Culture culture, ProductionFlags productionFlags, IDictionary customContext)
        {
        }

        private static void RunTemplate(BaseProducer producer, string filePath, GeneratedFile file, TextWriter writer, Culture culture, ProductionFlags productionFlags, IDictionary customContext)
        {
            Template template = LoadTemplate(producer, filePath, customContext);

            RunTemplate(producer, template, file, writer, culture, customContext);

            if (producer != null)
            {
                producer.OnTemplateGenerated(template, file, culture, productionFlags, customContext);
                if (file != null)
                {
                    producer.AddToGeneratedFiles(file.FullPath);
                }
            }
        }

        /// <summary>
        /// Loads the template.
        /// </summary>
        /// <param name="producer">The producer.</param>
        /// <param name="filePath">The file path.</param>
        /// <param name="customContextTypes">The custom context types.</param>
        /// <returns></returns>
        public static Template LoadTemplate(BaseProducer producer, string filePath, IDictionary customContextTypes)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException("filePath");
            }
            Template template = new Template();
            if (producer != null)
            {
                template.TypeCreate += producer.OnTemplateTypeCreate;
            }
            // TargetPath and Culture are always declared, matching the keys that RunTemplate puts
            // into the context.
            template.AddParameterDirective("TargetPath", typeof(string).FullName);
            template.AddParameterDirective("Culture", typeof(Culture).FullName, true);
            if (producer != null)
            {
                // Producer is typed as the concrete producer class, so template code can use
                // members of the derived type.
                template.AddParameterDirective("Producer", producer.GetType().FullName);
            }
            // Only entries with a string key and a Type value become parameters; all other entries
            // are ignored here.
            if (customContextTypes != null)
            {
                foreach (DictionaryEntry entry in customContextTypes)
                {
                    string name = entry.Key as string;
                    if (name != null)
                    {
                        Type type = entry.Value as Type;
                        if (type != null)
                        {
                            template.AddParameterDirective(name, type.FullName, true);
                        }
                    }
                }
            }
            template.AddReferenceDirective(typeof(Uri));
            template.AddNamespaceDirective(typeof(Culture).Namespace);
            template.AddNamespaceDirective(typeof(File).Namespace);
            template.AddNamespaceDirective(typeof(Entity).Namespace);
            template.AddNamespaceDirective(typeof(Application).Namespace);
            template.AddReferenceDirective(typeof(Entity));
            template.AddReferenceDirective(typeof(XmlDocument));

            if (producer != null)
            {
                template.AddNamespaceDirective(producer.GetType().Namespace);
                template.AddReferenceDirective(producer.GetType());
                // Every assembly referenced by the producer's assembly is loaded and referenced.
                // One that cannot be loaded makes Assembly.Load throw, and the template is not
                // loaded.
                foreach (AssemblyName name in producer.GetType().Assembly.GetReferencedAssemblies())
                {
                    template.AddReferenceDirective(Assembly.Load(name));
                }
                // TemplateLoad runs after the standard directives are added and before Load, so an
                // override can add its own directives.
                producer.TemplateLoad(template);
            }

            // The options come from the producer's configuration, or are TemplateOptions.Default when there is no
            // producer.
            TemplateOptions options = producer != null ? producer.TemplateOptions : TemplateOptions.Default;
            template.Load(filePath, options);
            return template;
        }

        /// <summary>
        /// Runs the template.
        /// </summary>
        /// <param name="producer">The producer.</param>
        /// <param name="template">The template.</param>
        /// <param name="file">The file.</param>
        /// <param name="culture">The culture.</param>
        /// <param name="productionFlags">The production flags.</param>
        /// <param name="customContext">The custom context.</param>
        public static void RunTemplate(BaseProducer producer, Template template, GeneratedFile file, Culture culture, ProductionFlags productionFlags, IDictionary customContext)
        {
            if (template == null)
            {
                throw new ArgumentNullException("template");
            }
            if (file == null)
            {
                throw new ArgumentNullException("file");
            }
            // The file overload passes no writer and the writer overload passes no file, so the
            // core always receives exactly one output target.
            RunTemplate(producer, template, file, null, culture, customContext);
        }

        /// <summary>
        /// Runs the template.
        /// </summary>
        /// <param name="producer">The producer.</param>
        /// <param name="template">The template.</param>
        /// <param name="writer">The writer.</param>
        /// <param name="culture">The culture.</param>
        /// <param name="productionFlags">The production flags.</param>
        /// <param name="customContext">The custom context.</param>
        public static void RunTemplate(BaseProducer producer, Template template, TextWriter writer, Culture culture, ProductionFlags productionFlags, IDictionary customContext)
        {
            if (template == null)
            {
                throw new ArgumentNullException("template");
            }
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            RunTemplate(producer, template, null, writer, culture, customContext);
        }

        /// <summary>
        /// Adds the context information.
        /// </summary>
        /// <param name="context">The context.</param>
        protected virtual void AddContextInformation(IDictionary context)
        {
            if (context == null)
            {
                return;
            }
            // Keys already in context are overwritten by the producer's Context entries.
            IDictionary parentContext = Context;
            if (parentContext != null)
            {
                foreach (DictionaryEntry entry in parentContext)
                {
                    context[entry.Key] = entry.Value;
                }
            }
        }

        private static void RunTemplate(BaseProducer producer, Template template, GeneratedFile file, TextWriter writer, Culture culture, IDictionary customContext)
        {
            // The runtime entity assembly is referenced here, before Build, so every template run
            // through this method gets it, including ones not loaded by LoadTemplate.
            template.AddReferenceDirective(typeof(IGalreToEntity));

            template.Build();

            // A Hashtable passed by the caller is used as is, so the keys set below are written
            // into the caller's own dictionary and stay there after the run. Any other IDictionary
            // is copied first and is left untouched.
            Hashtable context;
            if (customContext != null)
            {
                context = customContext as Hashtable ?? new Hashtable(customContext);
            }
            else
            {
                context = new Hashtable();
            }

            // The producer's Context entries are copied over the caller's entries, so when both
            // use the same key the producer's value wins.
            if (producer != null)
            {
                producer.AddContextInformation(context);
            }

            // TargetPath, Culture and Producer are set last, so they always overwrite any entry of
            // the same name. Culture is stored even when it is null. TargetPath is stored only
            // when the output goes to a GeneratedFile.
            if (file != null)
            {
                context["TargetPath"] = file.FullPath;
            }
            context["Culture"] = culture;
            context["Producer"] = producer;

            try
            {
                // A template with output writes to one of two places. With a GeneratedFile, the
                // file is opened with the template's own encoding, or else the producer's
                // OutputEncoding (Encoding.Default when there is no producer). Otherwise it writes
                // to the supplied writer. A template without output runs only for its side
                // effects.
                if (template.HasOutput)
                {
                    if (file != null)
                    {
                        if (producer != null)
                        {
                            producer.RaiseProduction(producer, ProductionEventArgs.CreateFileTemplateGenerateEvent(file.FullPath, template.FilePath));
                        }
                        file.Open(producer, template.GetTemplateEncoding(producer != null ? producer.OutputEncoding : Encoding.Default));
                        template.Run(file.Writer, context);
                    }
                    else
                    {
                        template.Run(writer, context);
                    }
                }
                else
                {
                    if (producer != null)
                    {
                        producer.RaiseProduction(producer, ProductionEventArgs.CreateFileTemplateRunEvent(template.FilePath));
                    }
                    template.Run(context);
                }
            }
            catch (TargetInvocationException e)
            {
                // A MissingMethodException is rethrown as a refreshTemplateCache error that
                // carries the template's temp directory and file paths. This holds whether it is
                // thrown directly or wrapped in a TargetInvocationException or a
                // CodeFluentTemplateException. Every other failure propagates unchanged.
                if (e.InnerException is MissingMethodException)
                {
                    throw new CodeFluentTemplateException(SR.GetString("refreshTemplateCache", template.TempDirectoryPath, template.TempFilePath), e);
                }
                throw;
            }
            catch (CodeFluentTemplateException e)
            {
                if (e.InnerException is MissingMethodException)
                {
                    throw new CodeFluentTemplateException(SR.GetString("refreshTemplateCache", template.TempDirectoryPath, template.TempFilePath), e);
                }
                throw;
            }
            catch (MissingMethodException e)
            {
                throw new CodeFluentTemplateException(SR.GetString("refreshTemplateCache", template.TempDirectoryPath, template.TempFilePath), e);
            }
        }

        /// <summary>
        /// Runs the template.
        /// </summary>
        /// <param name="producer">The producer.</param>
        /// <param name="filePath">The file path.</param>
        /// <param name="writer">The writer.</param>
        /// <param name="culture">The culture.</param>
        /// <param name="productionFlags">The production flags.</param>
        /// <param name="customContext">The custom context.</param>
        public static void RunTemplate(BaseProducer producer, string filePath, TextWriter writer, Culture culture, ProductionFlags productionFlags, IDictionary customContext)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException("filePath");
            }
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            RunTemplate(producer, filePath, null, writer, culture, productionFlags, customContext);
        }

        /// <summary>
        /// Runs the template.
        /// </summary>
        /// <param name="producer">The producer.</param>
        /// <param name="filePath">The file path.</param>
        /// <param name="targetPath">The target path.</param>
        /// <param name="culture">The culture.</param>
        /// <param name="productionFlags">The production flags.</param>
        /// <param name="customContext">The custom context.</param>
        public static void RunTemplate(BaseProducer producer, string filePath, string targetPath, Culture culture, ProductionFlags productionFlags, IDictionary customContext)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException("filePath");
            }
            if (targetPath == null)
            {
                throw new ArgumentNullException("targetPath");
            }

            Project project = producer != null ? producer.Project : null;
            using (GeneratedFile file = new GeneratedFile(project, targetPath))
            {
                // GeneratedFile may report the target as changed. Such a target is kept unless
                // ProductionFlags.Overwrite is set, and it is still recorded as generated.
                if (file.HasBeenChanged && (productionFlags & ProductionFlags.Overwrite) != ProductionFlags.Overwrite)
                {
                    if (producer != null)
                    {
                        producer.RaiseProduction(producer, file.CreateFileSkipEvent("File has been changed and ProductionFlags.Overwrite is not set."));
                        if (producer != null)
                        {
                            producer.AddToGeneratedFiles(targetPath); // Disable File Watcher
                        }
                    }
                }
                else
                {
                    RunTemplate(producer, filePath, file, null, culture, productionFlags, customContext);
                }
            }
        }

        #region Copy File Support
        /// <summary>
        /// Copies all files.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="target">The target.</param>
        /// <param name="skipFileCopyOnError">if set to <c>true</c> [skip file copy on error].</param>
        /// <param name="checkSource">If set to <c>true</c> [check source].</param>
        /// <param name="skipExtensions">The skip extensions.</param>
        /// <param name="handler">The handler.</param>
        public static void CopyAllFiles(string source, string target, bool skipFileCopyOnError, bool checkSource, IList skipExtensions, Producer.OnProductionEventHandler handler)
        {
            CopyAllFiles(source, target, skipFileCopyOnError, checkSource, skipExtensions, null, handler);
        }

        /// <summary>
        /// Copies all files.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="target">The target.</param>
        /// <param name="skipFileCopyOnError">if set to <c>true</c> [skip file copy on error].</param>
        /// <param name="checkSource">if set to <c>true</c> [check source].</param>
        /// <param name="skipExtensions">The skip extensions.</param>
        /// <param name="skipDirectoryExtensions">The skip directory extensions.</param>
        /// <param name="handler">The handler.</param>
        public static void CopyAllFiles(string source, string target, bool skipFileCopyOnError, bool checkSource, IList skipExtensions, IList skipDirectoryExtensions, Producer.OnProductionEventHandler handler)
        {
            CopyAllFiles(source, target, skipFileCopyOnError, checkSource, skipExtensions, skipDirectoryExtensions, handler, null);
        }

        /// <summary>
        /// Copies all files.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="target">The target.</param>
        /// <param name="skipFileCopyOnError">if set to <c>true</c> [skip file copy on error].</param>
        /// <param name="checkSource">if set to <c>true</c> [check source].</param>
        /// <param name="skipExtensions">The skip extensions.</param>
        /// <param name="skipDirectoryExtensions">The skip directory extensions.</param>
        /// <param name="handler">The handler.</param>
        /// <param name="customContext">The custom context.</param>
        public static void CopyAllFiles(string source, string target, bool skipFileCopyOnError, bool checkSource, IList skipExtensions, IList skipDirectoryExtensions, Producer.OnProductionEventHandler handler, IDictionary customContext)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }
            DirectoryInfo dir = new DirectoryInfo(source);
            // Without a producer, a missing source is only reported as a warning, and only when a
            // handler is given.
            if (!dir.Exists)
            {
                if (handler != null)
                {
                    handler(null, ProductionEventArgs.CreateWarningEvent("Source directory '" + source + "' does not exists", "CopyAllFiles"));
                }
                return;
            }
            if (FileAction.MustSkip(dir.Name, null, null, null, null, target, source, null))
            {
                if (handler != null)
                {
                    handler(null, ProductionEventArgs.CreateDirectorySkipEvent(dir.FullName, "Directory name filter '" + FileActionType.Skip + "'"));
                }
                return;
            }
            CreateDirectory(target, null);
            // The same per-file order applies as in the producer overload, minus the
            // HandleCopyFile hook. No file is recorded as generated, since there is no producer to
            // track files.
            foreach (FileInfo fi in FileAction.Sort(dir.GetFiles("*.*")))
            {
                string f = FilterFile(fi.Name, skipExtensions);
                if (f != null)
                {
                    if (handler != null)
                    {
                        handler(null, ProductionEventArgs.CreateFileSkipEvent(fi.FullName, "Filter '" + f + "'"));
                    }
                    continue;
                }

                if (FileAction.MustSkip(fi.Name, null, null, null, null, target, source, null))
                {
                    if (handler != null)
                    {
                        handler(null, ProductionEventArgs.CreateFileSkipEvent(fi.FullName, "File name filter '" + FileActionType.Skip + "'"));
                    }
                    continue;
                }

                if (fi.Extension != null && fi.Extension.ToLowerInvariant() == XmlTransformFileExtension)
                {
                    string s = Path.Combine(target, Path.GetFileNameWithoutExtension(fi.Name));
                    TransformXmlFile(null, fi.FullName, s, customContext);
                }
                else if (FileAction.IsTemplateRunFile(fi.FullName, null))
                {
                    string path = Path.Combine(target, fi.Name.Replace("[Template]", string.Empty));
                    if (handler != null)
                    {
                        handler(null, ProductionEventArgs.CreateFileTemplateGenerateEvent(path, fi.FullName));
                    }
                    // The template runs without a producer and with ProductionFlags.None. A target
                    // that GeneratedFile reports as changed is therefore left as is, without any
                    // event.
                    RunTemplate(null, fi.FullName, path, null, ProductionFlags.None, customContext);
                }
                else
                {
                    FileAction action = new FileAction(fi.Name, null);
                    string path = Path.Combine(target, action.FileName);
                    try
                    {
                        if (handler != null)
                        {
                            handler(null, ProductionEventArgs.CreateFileCopyEvent(fi.FullName, path));
                        }
                        FileOverwrite(fi, path, null);
                    }
                    catch (IOException)
                    {
                        // No producer instance anyway
                        if (!skipFileCopyOnError)
                        {
                            throw;
                        }
                    }
                }
            }

            foreach (DirectoryInfo di in FileAction.Sort(dir.GetDirectories("*.*")))
            {
                string f = FilterFile(di.Name, skipDirectoryExtensions);
                if (f != null)
                {
                    if (handler != null)
                    {
                        handler(null, ProductionEventArgs.CreateFileSkipEvent(di.FullName, "Filter '" + f + "'"));
                    }
                    continue;
                }

                CopyAllFiles(Path.Combine(source, di.Name), Path.Combine(target, di.Name), skipFileCopyOnError, checkSource, skipExtensions, skipDirectoryExtensions, handler, customContext);
            }
        }

        /// <summary>
        /// Handles the copy file.
        /// </summary>
        /// <param name="fi">The file information.</param>
        /// <param name="application">The application.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        protected virtual bool HandleCopyFile(FileInfo fi, Application application, Culture culture)
        {
            if (fi == null)
            {
                throw new ArgumentNullException("fi");
            }
            // The base returns false, so every file goes through the normal filters and copy.
            return false;
        }

        /// <summary>
        /// Copies a DLL and associated satellite assemblies like resx compiled files.
        /// </summary>
        /// <param name="assemblyPath">The assembly path.</param>
        /// <param name="path">The path.</param>
        /// <example>
        /// <para>A sample from the ASP.NET producer:</para>
        /// <code>
        /// CopyDll(assemblyPath, Path.Combine(FullTargetDirectory, "bin"));
        /// </code>
        /// </example>
        public void CopyDll(string assemblyPath, string path)
        {
            if (assemblyPath == null)
            {
                throw new ArgumentNullException("assemblyPath");
            }
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }
            string source = assemblyPath;
            string target = Path.Combine(path, Path.GetFileName(assemblyPath));
            // The DLL and its satellite assemblies are copied together. An IOException from either
            // is ignored when MustSkipFileCopyOnError is set.
            try
            {
                FileOverwrite(source, target, this);
                DeploySatelliteAssemblies(source, target, this);
            }
            catch (IOException)
            {
                if (!MustSkipFileCopyOnError)
                {
                    throw;
                }
            }
            // The matching .pdb, e.g. "Model.pdb" for "Model.dll", is copied only if it exists
            // next to the source. It is attempted even when the DLL copy failed and was skipped.
            target = Path.ChangeExtension(target, ".pdb");
            source = Path.ChangeExtension(source, ".pdb");
            if (File.Exists(source))
            {
                try
                {
                    FileOverwrite(source, target, this);
                }
                catch (IOException)
                {
                    if (!MustSkipFileCopyOnError)
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Copies all files.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="source">The source.</param>
        /// <param name="checkSource">if set to <c>true</c> [check source].</param>
        public virtual void CopyAllFiles(string target, string source, bool checkSource)
        {
            // Note the argument order: target comes before source here, the reverse of the static
            // overload without a producer.
            CopyAllFiles(this, target, source, MustSkipFileCopyOnError, checkSource, ProductionCulture, Application, SkipExtensions, SkipDirectoryExtensions);
        }

        /// <summary>
        /// Copies all files.
        /// </summary>
        /// <param name="producer">The producer.</param>
        /// <param name="target">The target.</param>
        /// <param name="source">The source.</param>
        /// <param name="skipFileCopyOnError">if set to <c>true</c> [skip file copy on error].</param>
        /// <param name="checkSource">if set to <c>true</c> [check source].</param>
        /// <param name="culture">The culture.</param>
        /// <param name="application">The application.</param>
        /// <param name="skipExtensions">The skip extensions.</param>
        [SuppressMessage("Microsoft.Usage", "CA2208:InstantiateArgumentExceptionsCorrectly"), SuppressMessage("Microsoft.Usage", "CA1806")]
        public static void CopyAllFiles(BaseProducer producer, string target, string source, bool skipFileCopyOnError, bool checkSource, Culture culture, Application application, IList skipExtensions)
        {
            CopyAllFiles(producer, target, source, skipFileCopyOnError, checkSource, culture, application, skipExtensions, null);
        }

        /// <summary>
        /// Copies all files.
        /// </summary>
        /// <param name="producer">The producer.</param>
        /// <param name="target">The target.</param>
        /// <param name="source">The source.</param>
        /// <param name="skipFileCopyOnError">if set to <c>true</c> [skip file copy on error].</param>
        /// <param name="checkSource">if set to <c>true</c> [check source].</param>
        /// <param name="culture">The culture.</param>
        /// <param name="application">The application.</param>
        /// <param name="skipExtensions">The skip extensions.</param>
        /// <param name="skipDirectoryExtensions">The skip directory extensions.</param>
        public static void CopyAllFiles(BaseProducer producer, string target, string source, bool skipFileCopyOnError, bool checkSource, Culture culture, Application application, IList skipExtensions, IList skipDirectoryExtensions)
        {
            CopyAllFiles(producer, target, source, skipFileCopyOnError, checkSource, culture, application, skipExtensions, skipDirectoryExtensions, null);
        }

        /// <summary>
        /// Copies all files.
        /// </summary>
        /// <param name="producer">The producer.</param>
        /// <param name="target">The target.</param>
        /// <param name="source">The source.</param>
        /// <param name="skipFileCopyOnError">if set to <c>true</c> [skip file copy on error].</param>
        /// <param name="checkSource">if set to <c>true</c> [check source].</param>
        /// <param name="culture">The culture.</param>
        /// <param name="application">The application.</param>
        /// <param name="skipExtensions">The skip extensions.</param>
        /// <param name="skipDirectoryExtensions">The skip directory extensions.</param>
        /// <param name="customContext">The custom context.</param>
        [SuppressMessage("Microsoft.Usage", "CA2208:InstantiateArgumentExceptionsCorrectly"), SuppressMessage("Microsoft.Usage", "CA1806")]
        public static void CopyAllFiles(BaseProducer producer, string target, string source, bool skipFileCopyOnError, bool checkSource, Culture culture, Application application, IList skipExtensions, IList skipDirectoryExtensions, IDictionary customContext)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            DirectoryInfo dir = new DirectoryInfo(source);
            // A missing source throws only when checkSource is set. Otherwise it is reported as a
            // warning and the method returns without creating the target directory.
            if (!dir.Exists)
            {
                if (checkSource)
                {
                    throw new CodeFluentCodeDomProducerException(SR.GetString("sourceDirectoryDoesNotExist", source));
                }
                if (producer != null)
                {
                    producer.Producer.OnInstanceProduction(producer, ProductionEventArgs.CreateWarningEvent("Source directory '" + source + "' does not exists", producer.DisplayName));
                }
                return;
            }
            // FileAction.MustSkip can exclude a whole directory by its name. That check happens
            // before the target directory is created.
            if (FileAction.MustSkip(dir.Name, producer != null ? producer.FileActionTokenPrefix : null, producer, application, culture, target, source, null))
            {
                if (producer != null)
                {
                    producer.Producer.OnInstanceProduction(producer, ProductionEventArgs.CreateDirectorySkipEvent(dir.FullName, "Directory name filter '" + FileActionType.Skip + "'"));
                }
                return;
            }
            CreateDirectory(target, producer);
            // Files are handled in FileAction.Sort order, and each passes four steps in turn: the
            // HandleCopyFile hook, the extension filter, the name filter, and then the XML
            // transform, template run or plain copy.
            foreach (FileInfo fi in FileAction.Sort(dir.GetFiles("*.*")))
            {
                // An override that returns true has fully handled the file, so no filter, event or
                // copy applies to it.
                if (producer != null && producer.HandleCopyFile(fi, application, culture))
                {
                    continue;
                }
                string f = FilterFile(fi.Name, skipExtensions);
                if (f != null)
                {
                    if (producer != null)
                    {
                        producer.Producer.OnInstanceProduction(producer, ProductionEventArgs.CreateFileSkipEvent(fi.FullName, "Filter '" + f + "'"));
                    }
                    continue;
                }

                if (FileAction.MustSkip(fi.Name, producer != null ? producer.FileActionTokenPrefix : null, producer, application, culture, target, source, null))
                {
                    if (producer != null)
                    {
                        producer.Producer.OnInstanceProduction(producer, ProductionEventArgs.CreateFileSkipEvent(fi.FullName, "File name filter '" + FileActionType.Skip + "'"));
                    }
                    continue;
                }

                // The extension check is case-insensitive. An .xtf file is merged into the target
                // named without that extension, e.g. "web.config.xtf" gives "web.config".
                if (fi.Extension != null && fi.Extension.ToLowerInvariant() == XmlTransformFileExtension)
                {
                    string s = Path.Combine(target, Path.GetFileNameWithoutExtension(fi.Name));
                    TransformXmlFile(producer, fi.FullName, s, customContext);
                }
                else if (FileAction.IsTemplateRunFile(fi.FullName, producer != null ? producer.FileActionTokenPrefix : null))
                {
                    // A template-run file drops the "[Template]" token from its name, e.g.
                    // "App[Template].config" gives "App.config". The producer's ProductionFlags
                    // decide whether a target that GeneratedFile reports as changed is
                    // overwritten.
                    string path = Path.Combine(target, fi.Name.Replace("[Template]", string.Empty));
                    RunTemplate(producer, fi.FullName, path, culture, producer != null ? producer.ProductionFlags : ProductionFlags.None, customContext);
                }
                else
                {
                    // A plain file takes the output name that FileAction computes using the
                    // producer's token prefix.
                    FileAction action = new FileAction(fi.Name, producer != null ? producer.FileActionTokenPrefix : null);
                    string path = Path.Combine(target, action.FileName);
                    try
                    {
                        // The target is recorded as generated even when FileOverwrite kept a
                        // changed target instead of copying over it.
                        FileOverwrite(fi, path, producer);
                        if (producer != null)
                        {
                            producer.AddToGeneratedFiles(path);
                        }
                    }
                    catch (IOException)
                    {
                        // With skipFileCopyOnError set, an IOException on one file is swallowed so
                        // the remaining files are still copied.
                        if (!skipFileCopyOnError)
                        {
                            throw;
                        }
                    }
                }
            }

            foreach (DirectoryInfo di in FileAction.Sort(dir.GetDirectories("*.*")))
            {
                // Subdirectories are filtered with the directory filter list, not the file filter
                // list.
                string f = FilterFile(di.Name, skipDirectoryExtensions);
                if (f != null)
                {
                    if (producer != null)
                    {
                        producer.RaiseProduction(producer, ProductionEventArgs.CreateFileSkipEvent(di.FullName, "Filter '" + f + "'"));
                    }
                    continue;
                }

                FileAction action = new FileAction(di.Name, producer != null ? producer.FileActionTokenPrefix : null);
                // A directory that FileAction marks as a cultures loop is copied once per
                // application culture. Each copy has "[Cultures]" replaced by the culture name and
                // receives that culture, e.g. "Res.[Cultures]" gives "Res.en-US" and "Res.fr-FR".
                // Without an application, the directory is copied under its literal name.
                if (application != null && action.IsCulturesLoop)
                {
                    Culture oldCulture = null;
                    foreach (Culture subCulture in application.Cultures)
                    {
                        if (producer != null)
                        {
                            // ChangeCulture runs before each culture's copy so that overrides can
                            // switch their state to that culture.
                            producer.ChangeCulture(oldCulture, subCulture);
                        }
                        string dn = di.Name.Replace("[Cultures]", subCulture.Name);
                        CopyAllFiles(producer, Path.Combine(target, dn), Path.Combine(source, di.Name), skipFileCopyOnError, checkSource, subCulture, application, skipExtensions, skipDirectoryExtensions, customContext);
                    }
                }
                else
                {
                    CopyAllFiles(producer, Path.Combine(target, di.Name), Path.Combine(source, di.Name), skipFileCopyOnError, checkSource, culture, application, skipExtensions, skipDirectoryExtensions, customContext);
                }
            }
        }

        /// <summary>
        /// Changes the culture.
        /// </summary>
        /// <param name="oldCulture">The old culture.</param>
        /// <param name="newCulture">The new culture.</param>
        protected virtual void ChangeCulture(Culture oldCulture, Culture newCulture)
        {
        }
        #endregion

        #region Producer Utils
        /// <summary>
        /// Gets the sub producer.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="project">The project.</param>
        /// <returns></returns>
        public static T GetSubProducer<T>(Project project) where T : class, ICodeDomSubProducer
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }
            // This lookup uses throwIfNotFound, so a project without a CodeDomProducer throws
            // here.
            CodeDomProducer modelProducer = GetProducer<CodeDomProducer>(project, null);
            if (modelProducer == null)
            {
                return null;
            }
            // The first sub producer whose instance is assignable to T wins. Entries with no
            // instance are skipped.
            foreach (SubProducer subProducer in modelProducer.SubProducers)
            {
                if (subProducer != null && subProducer.Instance != null && typeof(T).IsAssignableFrom(subProducer.Instance.GetType()))
                {
                    return (T)subProducer.Instance;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the producer.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="project">The project.</param>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public static T GetProducer<T>(Project project, string name) where T : IProducer
        {
            return GetProducer<T>(project, name, true);
        }

        /// <summary>
        /// Gets the producer.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="project">The project.</param>
        /// <param name="name">The name.</param>
        /// <param name="throwIfNotFound">if set to <c>true</c> [throw if not found].</param>
        /// <returns></returns>
        public static T GetProducer<T>(Project project, string name, bool throwIfNotFound) where T : IProducer
        {
            // The cast is unchecked by the lookup, so a named producer of another type throws
            // InvalidCastException here.
            return (T)GetProducer(project, name, typeof(T), throwIfNotFound);
        }

        /// <summary>
        /// Gets the producer.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="name">The name.</param>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public static IProducer GetProducer(Project project, string name, Type type)
        {
            return GetProducer(project, name, type, true);
        }

        /// <summary>
        /// Gets the producer.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="name">The name.</param>
        /// <param name="type">The type.</param>
        /// <param name="throwIfNotFound">If true, throws an exception if the specified producer cannot be found if specified, otherwise returns the first producer of the type. If false and the specified producer cannot be found, returns null.</param>
        /// <returns></returns>
        public static IProducer GetProducer(Project project, string name, Type type, bool throwIfNotFound)
        {
            // passing project through parameter is good as it is generally called in a Produce method and Project prop tries to call Compilation... 
            // so it could falls in a while(true) circular loop

            if (project == null)
            {
                throw new ArgumentNullException("project");
            }
            IProducer producer = null;
            // Without a name, the first declared producer whose type is assignable to type and
            // whose instance exists is chosen. Declaration order decides between several
            // candidates.
            if (name == null)
            {
                foreach (Producer p in project.Producers)
                {
                    if (type.IsAssignableFrom(p.Type))
                    {
                        producer = p.Instance;
                        if (producer != null)
                        {
                            break;
                        }
                    }
                }
                // When nothing is found, this throws if throwIfNotFound is set and returns null
                // otherwise.
                if (producer == null)
                {
                    if (throwIfNotFound)
                    {
                        throw new CodeFluentCodeDomProducerException(SR.GetString("cannotFindProducer", type.ToString()));
                    }
                }
                if (producer == null)
                {
                    // Production could not be done because inner producers is absent
                    return null;
                }
            }
            else
            {
                // With a name, the lookup goes by that name only and type is not compared.
                Producer producerObject = project.Producers[name];
                if (producerObject == null)
                {
                    if (throwIfNotFound)
                    {
                        throw new CodeFluentCodeDomProducerException(SR.GetString("undefinedProducer", name));
                    }
                    return null;
                }
                producer = producerObject.Instance;
                if (producer == null)
                {
                    if (throwIfNotFound)
                    {
                        throw new CodeFluentCodeDomProducerException(SR.GetString("undefinedProducer", name));
                    }
                    return null;
                }
            }

            // A BaseProducer is returned only once it has a configuration element; without one it
            // counts as uninitialized.
            BaseProducer baseProducer = producer as BaseProducer;
            if (baseProducer != null && baseProducer._element == null)
            {
                if (throwIfNotFound)
                {
                    throw new CodeFluentCodeDomProducerException(SR.GetString("uninitializedProducer", name, producer.GetType().FullName));
                }
                return null;
            }
            return producer;
        }

        /// <summary>
        /// Creates the directory if not exist.
        /// </summary>
        /// <param name="directoryPath">The directory path.</param>
        /// <param name="producer">The producer.</param>
        public static void CreateDirectory(string directoryPath, BaseProducer producer)
        {
            if (directoryPath == null)
            {
                throw new ArgumentNullException("directoryPath");
            }
            // The creation event is raised only when the directory is actually missing.
            if (!Directory.Exists(directoryPath))
            {
                if (producer != null)
                {
                    producer.Producer.OnInstanceProduction(producer.Producer, ProductionEventArgs.CreateDirectoryCreateEvent(directoryPath));
                }
                Directory.CreateDirectory(directoryPath);
            }
        }

        /// <summary>
        /// Creates the file directory if it does not exist.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="producer">The producer.</param>
        public static void CreateFileDirectory(string filePath, BaseProducer producer)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException("filePath");
            }
            if (Path.GetDirectoryName(filePath).Nullify(true) == null)
            {
                return;
            }
            // Only the parent folder is created; the file itself is not touched.
            CreateDirectory(Path.GetDirectoryName(filePath), producer);
        }

        /// <summary>
        /// Deploys the satellite assemblies.
        /// </summary>
        /// <param name="dllSourcePath">The dll source path.</param>
        /// <param name="dllTargetPath">The dll target path.</param>
        /// <param name="producer">The producer.</param>
        public static void DeploySatelliteAssemblies(string dllSourcePath, string dllTargetPath, BaseProducer producer)
        {
            if (dllSourcePath == null)
            {
                throw new ArgumentNullException("dllSourcePath");
            }
            if (dllTargetPath == null)
            {
                throw new ArgumentNullException("dllTargetPath");
            }

            dllSourcePath = Path.GetFullPath(dllSourcePath);
            dllTargetPath = Path.GetFullPath(dllTargetPath);
            // For "Model.dll" the satellite file name is "Model.resources.dll".
            string resxAssemblyFileName = Path.GetFileNameWithoutExtension(dllSourcePath) + ".resources.dll";
            if (!Directory.Exists(Path.GetDirectoryName(dllSourcePath)))
            {
                return;
            }
            // Every subdirectory of the source folder is probed, not only culture-named ones. A
            // hit in "fr" is copied into "fr" next to the target DLL, and that folder is created
            // when needed.
            foreach (string cultureDir in Directory.GetDirectories(Path.GetDirectoryName(dllSourcePath)))
            {
                string resxSourcePath = Path.Combine(cultureDir, resxAssemblyFileName);
                if (File.Exists(resxSourcePath))
                {
                    string cultureDirName = Path.GetFileName(cultureDir);
                    string resxTargetPath = Path.Combine(Path.Combine(Path.GetDirectoryName(dllTargetPath), cultureDirName), resxAssemblyFileName);
                    CreateFileDirectory(resxTargetPath, producer);
                    FileOverwrite(resxSourcePath, resxTargetPath, producer);
                }
            }
        }

        /// <summary>
        /// Overwrite attribute handling.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="producer">The producer.</param>
        public static void PathUnprotect(string target, BaseProducer producer)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }
            // Without a producer, the target is always unprotected. With one, it is unprotected
            // only while ProductionFlags.DontUnprotect is clear.
            if (producer == null || (producer.ProductionFlags & ProductionFlags.DontUnprotect) != ProductionFlags.DontUnprotect)
            {
                IOUtilities.PathUnprotect(target);
            }
        }

        /// <summary>
        /// Transforms all files.
        /// </summary>
        /// <param name="producer">The producer.</param>
        /// <param name="target">The target.</param>
        /// <param name="source">The source.</param>
        /// <param name="context">The context.</param>
        /// <param name="callback">The callback.</param>
        public static void TransformAllFiles(BaseProducer producer, string target, string source, IDictionary context, TransformCallback callback)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            // The target directory is created before the source is checked, so it exists even when
            // the source is missing. No directory event is raised, because no producer is passed.
            CreateDirectory(target, null);
            DirectoryInfo dir = new DirectoryInfo(source);
            if (!dir.Exists)
            {
                return;
            }

            // Files come first, then subdirectories, each in FileAction.Sort order. No skip
            // filters apply here, only the callback.
            foreach (FileInfo fi in FileAction.Sort(dir.GetFiles("*.*")))
            {
                FileTransform(producer, fi.FullName, Path.Combine(target, fi.Name), context, callback);
            }
            foreach (DirectoryInfo di in FileAction.Sort(dir.GetDirectories("*.*")))
            {
                TransformAllFiles(producer, Path.Combine(target, di.Name), Path.Combine(source, di.Name), context, callback);
            }
        }

        /// <summary>
        /// Transforms the XML file.
        /// </summary>
        /// <param name="producer">The producer.</param>
        /// <param name="source">The source.</param>
        /// <param name="target">The target.</param>
        /// <param name="context">The context.</param>
        public static bool TransformXmlFile(BaseProducer producer, string source, string target, IDictionary context)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }
            // A null context is replaced by a fresh Hashtable. A supplied context gets TargetPath
            // written into it, and the caller sees that entry afterwards.
            if (context == null)
            {
                context = new Hashtable();
            }
            context["TargetPath"] = target;

            // The context doubles as the parameter-type map. Only entries whose value is a Type
            // become template parameters; TargetPath is a string, so it is not one of them.
            Template template = LoadTemplate(producer, source, context);

            string xml;
            using (TextWriter textWriter = new StringWriter())
            {
                RunTemplate(producer, template, textWriter, null, ProductionFlags.None, context);
                xml = textWriter.ToString();
            }

            XmlXPathDocument document = new XmlXPathDocument();
            document.XmlResolver = null;
            try
            {
                document.LoadXml(xml);
            }
            catch (Exception ex)
            {
                throw new CodeFluentCodeDomProducerException(SR.GetString("xmlTransformSourceInvalid", source), ex);
            }

            XmlDocument output = new XmlDocument();
            // With no resolver, DTDs and other external resources referenced by the XML are not
            // fetched.
            output.XmlResolver = null;
            // If the target exists, it is loaded and the generated XML is merged into it;
            // otherwise the merge starts from an empty document. A target that exists but is not
            // valid XML stops the transformation with xmlTransformTargetInvalid.
            bool tFileExists = IOUtilities.FileExists(target);
            if (tFileExists)
            {
                try
                {
                    output.Load(target);
                }
                catch (Exception ex)
                {
                    throw new CodeFluentCodeDomProducerException(SR.GetString("xmlTransformTargetInvalid", target), ex);
                }
            }
            // When InjectXml reports that nothing was applied, the target is left untouched and
            // false is returned.
            if (!document.InjectXml(output))
            {
                return false;
            }
            if (!tFileExists)
            {
                CreateFileDirectory(target, producer);
            }
            output.Save(target);
            // Only a target created by this call is recorded as generated. Merging into an
            // existing file does not add that file.
            if (!tFileExists && producer != null)
            {
                producer.AddToGeneratedFiles(target);
            }
            return true;
        }

        /// <summary>
        /// Processes a file transformation.
        /// </summary>
        /// <param name="producer">The producer.</param>
        /// <param name="source">The source.</param>
        /// <param name="target">The target.</param>
        /// <param name="context">The context.</param>
        /// <param name="callback">The callback method.</param>
        public static void FileTransform(BaseProducer producer, string source, string target, IDictionary context, TransformCallback callback)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }
            // The callback can veto a file. Returning false skips it entirely: nothing is copied,
            // transformed or recorded.
            if (callback != null && !callback(producer, source, target, context))
            {
                return;
            }

            // A .tpl source is run as a template into the target name minus that extension, e.g.
            // "App.config.tpl" gives "App.config". No context is passed to the template, and no
            // HasBeenChanged check is made on this path.
            string ext = Path.GetExtension(target);
            if (ext != null && ext.ToLowerInvariant() == ".tpl")
            {
                string t = Path.Combine(Path.GetDirectoryName(target), Path.GetFileNameWithoutExtension(target));
                using (GeneratedFile file = new GeneratedFile(producer != null ? producer.Project : null, t, false))
                {
                    RunTemplate(producer, source, file, null, null, ProductionFlags.Overwrite, null);
                }
                return;
            }
            // An .xtf source is merged as XML into the target named without that extension.
            if (ext != null && ext.ToLowerInvariant() == XmlTransformFileExtension)
            {
                string t = Path.Combine(Path.GetDirectoryName(target), Path.GetFileNameWithoutExtension(target));
                TransformXmlFile(producer, source, t, context);
                return;
            }

            // With no context entries there is nothing to substitute, so the file is copied as is,
            // with metadata tracking off.
            bool injectContext = context != null && context.Count > 0;
            if (!injectContext)
            {
                FileOverwrite(source, target, producer, true, false);
                if (producer != null)
                {
                    producer.AddToGeneratedFiles(target);
                }
                return;
            }

            // Only files that Perceived classifies as text are rewritten. Every other file is
            // copied unchanged, so binary content is never read as text.
            Perceived p = Perceived.GetPerceivedType(source);
            if (p.PerceivedType != PerceivedType.Text)
            {
                FileOverwrite(source, target, producer, true, false);
                if (producer != null)
                {
                    producer.AddToGeneratedFiles(target);
                }
                return;
            }

            // Each string key is replaced literally wherever it appears. For example, a key
            // "$Namespace$" with value "Sample" turns every "$Namespace$" into "Sample". Hashtable
            // order is unspecified, so keys that overlap, or values that contain other keys, give
            // order-dependent text. Non-string keys are ignored, and string.Format turns a null
            // value into an empty string.
            StringBuilder contents = new StringBuilder(File.ReadAllText(source));
            foreach (DictionaryEntry entry in context)
            {
                string key = entry.Key as string;
                if (key != null)
                {
                    string value = string.Format("{0}", entry.Value);
                    contents.Replace(key, value);
                }
            }

            CreateFileDirectory(target, producer);
            PathUnprotect(target, producer);
            try
            {
                // File.WriteAllText writes UTF-8 without a byte order mark, so the rewritten file
                // can end up in a different encoding than its source.
                IOUtilities.WrapSharingViolations(() => File.WriteAllText(target, contents.ToString()));
            }
            catch (Exception ex)
            {
                GalreToRuntimeException sex = IOUtilities.GetSharingViolationException(target, ex);
                if (sex == null)
                {
                    throw;
                }
                throw sex;
            }

            if (producer != null)
            {
                producer.AddToGeneratedFiles(target);
                producer.Producer.OnInstanceProduction(producer.Producer, ProductionEventArgs.CreateFileTransformEvent(source, target));
            }
        }

        /// <summary>
        /// File overwrite.
        /// </summary>
        /// <param name="fileInfo">The file information.</param>
        /// <param name="target">The target.</param>
        /// <param name="producer">The producer.</param>
        public static void FileOverwrite(FileInfo fileInfo, string target, BaseProducer producer)
        {
            if (fileInfo == null)
            {
                throw new ArgumentNullException("fileInfo");
            }
            FileOverwrite(fileInfo, target, producer, true);
        }

        /// <summary>
        /// File overwrite.
        /// </summary>
        /// <param name="fileInfo">The file information.</param>
        /// <param name="target">The target.</param>
        /// <param name="producer">The producer.</param>
        /// <param name="raiseEvent">if set to <c>true</c> [raise event].</param>
        public static void FileOverwrite(FileInfo fileInfo, string target, BaseProducer producer, bool raiseEvent)
        {
            if (fileInfo == null)
            {
                throw new ArgumentNullException("fileInfo");
            }
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            // The target is made absolute, its folder created and its protection removed before
            // anything is copied. Unlike the string overload, this overload does not check first
            // that the source exists.
            target = Path.GetFullPath(target);
            CreateFileDirectory(target, producer);
            PathUnprotect(target, producer);

            // Without a producer, the copy always overwrites. With a producer, GeneratedFile
            // decides: a target it reports as changed is kept, with a skip event, unless
            // ProductionFlags.Overwrite is set.
            if (producer == null)
            {
                try
                {
                    // A failure is passed to GetSharingViolationException. If that returns an
                    // exception, it is thrown; otherwise the original is rethrown with its stack
                    // intact.
                    IOUtilities.WrapSharingViolations(() => fileInfo.CopyTo(target, true));
                }
                catch (Exception ex)
                {
                    GalreToRuntimeException sex = IOUtilities.GetSharingViolationException(target, ex);
                    if (sex == null)
                    {
                        throw;
                    }
                    throw sex;
                }
            }
            else
            {
                using (GeneratedFile file = new GeneratedFile(producer.Project, target))
                {
                    if (file.HasBeenChanged && (producer.ProductionFlags & ProductionFlags.Overwrite) != ProductionFlags.Overwrite)
                    {
                        producer.Producer.OnInstanceProduction(producer.Producer, file.CreateFileSkipEvent("File has been changed and ProductionFlags.Overwrite is not set."));
                    }
                    else
                    {
                        if (raiseEvent)
                        {
                            producer.Producer.OnInstanceProduction(producer.Producer, ProductionEventArgs.CreateFileCopyEvent(fileInfo.FullName, target));
                        }
                        file.OverwriteFrom(fileInfo.FullName);
                    }
                }
            }
        }

        /// <summary>
        /// File overwrite.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="target">The target.</param>
        /// <param name="producer">The producer.</param>
        public static void FileOverwrite(string source, string target, BaseProducer producer)
        {
            FileOverwrite(source, target, producer, true);
        }

        /// <summary>
        /// File overwrite.
        /// </summary>
        /// <param name="source">The source path.</param>
        /// <param name="target">The target file path.</param>
        /// <param name="producer">The producer.</param>
        /// <param name="raiseEvent">if set to <c>true</c> [raise event].</param>
        public static void FileOverwrite(string source, string target, BaseProducer producer, bool raiseEvent)
        {
            FileOverwrite(source, target, producer, raiseEvent, true);
        }

        /// <summary>
        /// File overwrite.
        /// </summary>
        /// <param name="source">The source path.</param>
        /// <param name="target">The target file path.</param>
        /// <param name="producer">The producer.</param>
        /// <param name="raiseEvent">if set to <c>true</c> [raise event].</param>
        /// <param name="trackMetaData">if set to <c>true</c> [track meta data].</param>
        public static void FileOverwrite(string source, string target, BaseProducer producer, bool raiseEvent, bool trackMetaData)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }
            source = Path.GetFullPath(source);
            target = Path.GetFullPath(target);
            // A missing source is not an error. It is reported as a warning, but only when
            // raiseEvent is set and a producer exists, and then the call returns.
            if (!File.Exists(source))
            {
                if (raiseEvent && producer != null)
                {
                    producer.Producer.OnInstanceProduction(producer.Producer, ProductionEventArgs.CreateWarningEvent("Source file '" + source + "' does not exists", producer.DisplayName));
                }
                return;
            }

            CreateFileDirectory(target, producer);
            PathUnprotect(target, producer);

            if (producer == null)
            {
                try
                {
                    IOUtilities.WrapSharingViolations(() => File.Copy(source, target, true));
                }
                catch (Exception ex)
                {
                    GalreToRuntimeException sex = IOUtilities.GetSharingViolationException(target, ex);
                    if (sex == null)
                    {
                        throw;
                    }
                    throw sex;
                }
            }
            else
            {
                // trackMetaData is handed to GeneratedFile. FileTransform passes false for plain
                // copies, while the other overloads pass true.
                using (GeneratedFile file = new GeneratedFile(producer.Project, target, trackMetaData))
                {
                    if (file.HasBeenChanged && (producer.ProductionFlags & ProductionFlags.Overwrite) != ProductionFlags.Overwrite)
                    {
                        producer.Producer.OnInstanceProduction(producer.Producer, file.CreateFileSkipEvent("File has been changed and ProductionFlags.Overwrite is not set."));
                    }
                    else
                    {
                        if (raiseEvent)
                        {
                            producer.Producer.OnInstanceProduction(producer.Producer, ProductionEventArgs.CreateFileCopyEvent(source, target));
                        }
                        file.OverwriteFrom(source);
                    }
                }
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Raises the <see cref="E:PropertyChanged"/> event.
        /// </summary>
        /// <param name="name">The name.</param>
        protected void OnPropertyChanged(string name)
        {
            OnPropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Raises the <see cref="E:PropertyChanged"/> event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(sender, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="E:Production"/> event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void OnProduction(object sender, ProductionEventArgs e)
        {
            if (Production != null)
            {
                Production(sender, e);
            }
        }

        /// <summary>
        /// Raises the parameter value event.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        protected void RaiseParameterValue(string name, object value)
        {
            OnProduction(this, ProductionEventArgs.CreateParameterValue(name, value));
        }
        #endregion

        #region Virtual Roots Utils
        /// <summary>
        /// Creates Virtual Root.
        /// </summary>
        /// <param name="producer">The producer.</param>
        /// <param name="sender">The sender.</param>
        /// <param name="senderName">Name of the sender.</param>
        /// <param name="path">The path.</param>
        /// <param name="webServiceInprocFlag">The web service inproc flag.</param>
        /// <param name="virtualRootPath">The virtual root path.</param>
        /// <param name="virtualRootName">Name of the virtual root.</param>
        public static void CreateVRoot(Producer producer, object sender, string senderName, string path, UI.Web.InprocFlag webServiceInprocFlag, string virtualRootPath, string virtualRootName)
        {
            if (producer == null)
            {
                throw new ArgumentNullException("producer");
            }
            if (sender == null)
            {
                throw new ArgumentNullException("sender");
            }
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }
            if (virtualRootName == null)
            {
                throw new ArgumentNullException("virtualRootName");
            }
            if (virtualRootPath == null)
            {
                throw new ArgumentNullException("virtualRootPath");
            }

            // The ASP.NET user is read only inside a web request. Both identities are reported as
            // parameter values before the metabase is touched.
            string aspNetUser = null;
            if (System.Web.HttpContext.Current != null)
            {
                aspNetUser = System.Web.HttpContext.Current.User.Identity.Name;
            }
            producer.OnInstanceProduction(sender, ProductionEventArgs.CreateParameterValue("VirtualRootPath", virtualRootPath));
            producer.OnInstanceProduction(sender, ProductionEventArgs.CreateParameterValue("VirtualRootName", virtualRootName));
            producer.OnInstanceProduction(sender, ProductionEventArgs.CreateParameterValue("AspNetUser", aspNetUser));
            if (WindowsIdentity.GetCurrent() != null)
            {
                producer.OnInstanceProduction(sender, ProductionEventArgs.CreateParameterValue("WindowsUser", WindowsIdentity.GetCurrent().Name));
            }

            DirectoryEntry entry = null;
            DirectoryEntry root = null;
            try
            {
                root = new DirectoryEntry(virtualRootPath);
                try
                {
                    // An existing virtual directory is found by a case-insensitive name match
                    // among the root's children. Enumeration failures become metabaseEnumError.
                    foreach (DirectoryEntry child in root.Children)
                    {
                        if (string.Compare(child.Name, virtualRootName, true, CultureInfo.CurrentCulture) == 0)
                        {
                            entry = child;
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new CodeFluentCodeDomProducerException(SR.GetString("metabaseEnumError", virtualRootPath), ex);
                }
                PropertyValueCollection scriptMaps = null;
                bool createE = entry == null;
                // An existing entry's ScriptMaps are kept aside and its tree is deleted so it can
                // be recreated. Access denied becomes metabaseAccessDenied. An
                // InvalidOperationException only raises a warning, and the existing entry is then
                // reused.
                if (entry != null)
                {
                    scriptMaps = entry.Properties["ScriptMaps"];
                    try
                    {
                        entry.DeleteTree();
                        createE = true;
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        throw new CodeFluentCodeDomProducerException(SR.GetString("metabaseAccessDenied", "Write", virtualRootPath), ex);
                    }
                    catch (InvalidOperationException)
                    {
                        // Proably because of file handles keep alived                        
                        producer.OnInstanceProduction(producer, ProductionEventArgs.CreateWarningEvent("Web virtual root '" + entry.Path + "' cannot be deleted.", producer.DisplayName));
                    }
                }
                try
                {
                    if (createE)
                    {
                        // The new IIsWebVirtualDir is committed right away, before its Path and
                        // application settings are written.
                        entry = root.Children.Add(virtualRootName, "IIsWebVirtualDir");
                        entry.CommitChanges();
                    }

                    entry.Properties["Path"].Value = path;

                    // See http://msdn.microsoft.com/library/default.asp?url=/library/en-us/iissdk/html/33b8a40d-d9fa-4a48-9ce9-19ef3b076edb.asp
                    entry.Invoke("AppCreate", new object[] { (int)webServiceInprocFlag });

                    // Saved script maps are written back only when an entry existed before.
                    if (scriptMaps != null)
                    {
                        entry.Properties["ScriptMaps"].Clear();
                        entry.Properties["ScriptMaps"].AddRange(scriptMaps);
                    }
                    producer.OnInstanceProduction(sender, ProductionEventArgs.CreateVirtualRootCreateEvent(virtualRootName, path));
                    entry.CommitChanges();
                }
                catch (Exception ex)
                {
                    // Any failure while creating or configuring the entry is reported as
                    // metabaseWriteError, with the original as the inner exception.
                    throw new CodeFluentCodeDomProducerException(SR.GetString("metabaseWriteError", virtualRootPath), ex);
                }
            }
            finally
            {
                // Both entries are closed and disposed even when an exception was thrown.
                if (entry != null)
                {
                    entry.Close();
                    entry.Dispose();
                }
                if (root != null)
                {
                    root.Close();
                    root.Dispose();
                }
            }
        }
        #endregion

        #region Applications & Cultures Utils
        /// <summary>
        /// Gets the available cultures list.
        /// </summary>
        /// <param name="defaultCulture">The default culture.</param>
        /// <returns></returns>
        public string GetAvailableCulturesList(Culture defaultCulture)
        {
            return GetAvailableCulturesList(defaultCulture, Application);
        }

        /// <summary>
        /// Gets the available cultures list.
        /// </summary>
        /// <param name="defaultCulture">The default culture.</param>
        /// <param name="application">The application.</param>
        /// <returns>A string representing the list of available cultures.</returns>
        public static string GetAvailableCulturesList(Culture defaultCulture, Application application)
        {
            if (defaultCulture == null)
            {
                throw new ArgumentNullException("defaultCulture");
            }
            if (application == null)
            {
                throw new ArgumentNullException("application");
            }

            // Each non-default culture is appended as , "name" so every entry, including the
            // first, starts with a comma and a space. For example, default "en-US" with cultures
            // en-US, fr-FR and de-DE gives , "fr-FR", "de-DE". Only the default culture gives an
            // empty string.
            StringBuilder list = new StringBuilder();
            foreach (Culture culture in application.Cultures)
            {
                // Do not include default culture
                if (string.Compare(defaultCulture.Name, culture.CultureInfo.Name, true, CultureInfo.CurrentCulture) != 0)
                {
                    list.Append(", \"");
                    list.Append(culture.CultureInfo.Name);
                    list.Append("\"");
                }
            }
            return list.ToString();
        }
        #endregion

        #region New Util methods
        /// <summary>
        /// Gets the name of the region.
        /// </summary>
        /// <param name="baseType">Type of the base.</param>
        /// <returns></returns>
        public static string GetRegionName(BaseType baseType)
        {
            if (baseType == null)
            {
                throw new ArgumentNullException("baseType");
            }
            // For example, a type whose ClrFullTypeName is "Sample.Customer" gives
            // "CodeFluent_Sample.Customer".
            return "CodeFluent_" + baseType.ClrFullTypeName;
        }
        #endregion
        #endregion

        #region Properties
        /// <summary>
        /// Gets the producer.
        /// </summary>
        /// <value>The producer.</value>
        [Browsable(false)]
        public Producer Producer
        {
            get
            {
                return _producer;
            }
        }

        private Producer _producer;

        /// <summary>
        /// Gets the project.
        /// </summary>
        /// <value>The project.</value>
        [Browsable(false)]
        public Project Project
        {
            get
            {
                return _project;
            }
        }

        private Project _project;

        /// <summary>
        /// Gets the XML configuration element.
        /// </summary>
        /// <value>The element.</value>
        [Browsable(false)]
        public virtual XmlElement Element
        {
            get
            {
                // Every configuration-backed property reads through here. They all throw until
                // Initialize or IConfigurable.Element has supplied an element.
                if (_element == null)
                {
                    throw new CodeFluentCodeDomProducerException(SR.GetString("uninitializedProducer2", GetType().FullName));
                }
                return _element;
            }
        }

        private XmlElement _element;

        /// <summary>
        /// Gets or sets the target base namespace.
        /// </summary>
        /// <value>The target base namespace.</value>
        /// <include file='CsCodeProducerDoc.xml' path='CodeFluentDoc/Property[@name="TargetBaseNamespace"]/*'/>
        [DefaultValue(null)]
        [Description("Defines the base namespace corresponding to the target directory. Source files and directories will be arranged in the target directory using .NET standard layout convention, starting from this namespace. If not specified, the project default namespace will be used.")]
        [Category("Source Production")]
        [DisplayName("Target Base Namespace")]
        [ModelLevel(ModelLevel.Design2)]
        public virtual string EditorTargetBaseNamespace
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "targetBaseNamespace", (string)null);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "targetBaseNamespace", value);
            }
        }

        /// <summary>
        /// Gets or sets the target base namespace.
        /// </summary>
        /// <value>The target base namespace.</value>
        /// <include file='CsCodeProducerDoc.xml' path='CodeFluentDoc/Property[@name="TargetBaseNamespace"]/*'/>
        [Browsable(false)]
        public virtual string TargetBaseNamespace
        {
            get
            {
                if (ParentProducer != null)
                {
                    return ParentProducer.TargetBaseNamespace;
                }

                // An empty attribute becomes "{0}", which yields the project default namespace
                // itself. Otherwise {0} is replaced, e.g. "{0}.Services" with "Sample" gives
                // "Sample.Services". Literal braces must be doubled, or string.Format throws.
                string format = XmlUtilities.GetAttribute(Element, "targetBaseNamespace", (string)null).Nullify(true);
                if (format == null)
                {
                    format = "{0}";
                }
                return string.Format(CultureInfo.CurrentCulture, format, Project.DefaultNamespace);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "targetBaseNamespace", value);
            }
        }

        /// <summary>
        /// Gets the target framework's major.
        /// </summary>
        /// <value>The target framework's major.</value>
        [Browsable(false)]
        public virtual int TargetFrameworkMajor
        {
            get
            {
                // TargetFramework is parsed as a Version, falling back to the project default,
                // e.g. "4.5" gives major 4 and minor 5.
                return ConvertUtilities.ChangeType(TargetFramework, new Version(Project.DefaultTargetFrameworkMajor, Project.DefaultTargetFrameworkMinor)).Major;
            }
        }

        /// <summary>
        /// Gets the target framework's minor.
        /// </summary>
        /// <value>The target framework's minor.</value>
        [Browsable(false)]
        public virtual int TargetFrameworkMinor
        {
            get
            {
                return ConvertUtilities.ChangeType(TargetFramework, new Version(Project.DefaultTargetFrameworkMajor, Project.DefaultTargetFrameworkMinor)).Minor;
            }
        }

        /// <summary>
        /// Gets or sets the target framework.
        /// </summary>
        /// <value>The target framework.</value>
        /// <include file='CsCodeProducerDoc.xml' path='CodeFluentDoc/Property[@name="TargetFramework"]/*'/>
        [DefaultValue(null)]
        [ModelLevel(ModelLevel.Design2)]
        [Description("Defines the target .NET framework version. If not specified, the latest installed framework on the calling machine will be used.")]
        [DisplayName("Target Framework")]
        [Category("Source Production")]
        public virtual string EditorTargetFramework
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "targetFramework", (string)null);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "targetFramework", value);
            }
        }

        /// <summary>
        /// Gets the target framework version from the context.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns></returns>
        protected Version GetTargetFrameworkVersion(IDictionary<string, object> context, Version defaultValue)
        {
            if (context == null)
            {
                return defaultValue;
            }
            object o;
            // A missing key and a value that cannot be converted to a Version both give
            // defaultValue.
            if (!context.TryGetValue("TargetFrameworkVersion", out o))
            {
                return defaultValue;
            }
            Version v;
            if (ConvertUtilities.TryChangeType(o, out v))
            {
                return v;
            }
            return defaultValue;
        }

        /// <summary>
        /// Gets or sets the target framework.
        /// </summary>
        /// <value>The target framework.</value>
        /// <include file='CsCodeProducerDoc.xml' path='CodeFluentDoc/Property[@name="TargetFramework"]/*'/>
        [Browsable(false)]
        public virtual string TargetFramework
        {
            get
            {
                if (ParentProducer != null)
                {
                    return ParentProducer.TargetFramework;
                }
                return XmlUtilities.GetAttribute(Element, "targetFramework", Project.DefaultTargetFramework);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "targetFramework", value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether target is relative to model directory.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if target is relative to model directory; otherwise, <c>false</c>.
        /// </value>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual bool IsTargetRelativeToModelDirectory
        {
            get
            {
                if (ParentProducer != null)
                {
                    return ParentProducer.IsTargetRelativeToModelDirectory;
                }
                return XmlUtilities.GetAttribute(Element, "targetRelativeToModelDirectory", true);
            }
        }

        /// <summary>
        /// Gets or sets the template options.
        /// </summary>
        /// <value>The template options.</value>
        [Browsable(false)]
        public TemplateOptions TemplateOptions
        {
            get
            {
                if (ParentProducer != null)
                {
                    return ParentProducer.TemplateOptions;
                }
                return XmlUtilities.GetAttribute(Element, "templateOptions", TemplateOptions.Default);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "templateOptions", value.ToString());
            }
        }

        /// <summary>
        /// Gets the production culture.
        /// </summary>
        /// <value>The production culture.</value>
        [Browsable(false)]
        public virtual Culture ProductionCulture
        {
            get
            {
                if (ParentProducer != null)
                {
                    return ParentProducer.ProductionCulture;
                }
                // The culture is cached on first read until Reconfigure. The attribute defaults to
                // the current culture's name, and an unknown name makes the CultureInfo
                // constructor throw.
                if (_productionCulture == null)
                {
                    CultureInfo culture = new CultureInfo(XmlUtilities.GetAttribute(Element, "productionCulture", CultureInfo.CurrentCulture.Name));
                    _productionCulture = Culture.Create(Application, culture);
                }
                return _productionCulture;
            }
        }

        private Culture _productionCulture;

        /// <summary>
        /// Gets the production verbosity.
        /// </summary>
        /// <value>The production verbosity.</value>
        [Browsable(false)]
        public int ProductionVerbosity
        {
            get
            {
                if (ParentProducer != null)
                {
                    return ParentProducer.ProductionVerbosity;
                }
                // Defaults to 0 and is parsed with the current culture.
                return XmlUtilities.GetAttribute(Element, "productionVerbosity", 0, CultureInfo.CurrentCulture);
            }
        }

        /// <summary>
        /// Gets the production flags.
        /// </summary>
        /// <value>The production flags.</value>
        [Browsable(false)]
        public virtual ProductionFlags ProductionFlags
        {
            get
            {
                if (ParentProducer != null)
                {
                    return ParentProducer.ProductionFlags;
                }
                // This reads the Producer assigned by Initialize, so it needs Initialize to have
                // run.
                return _producer.ProductionFlags;
            }
        }

        /// <summary>
        /// Gets the runtime assembly path.
        /// </summary>
        /// <value>The runtime assembly path.</value>
        [Browsable(false)]
        public virtual string RuntimeAssemblyPath
        {
            get
            {
                if (ParentProducer != null)
                {
                    return ParentProducer.RuntimeAssemblyPath;
                }
                if (_runtimeAssemblyPath == null)
                {
                    // CodeBase is a file URI. LocalPath turns it into a file path, and the
                    // extension is forced to .dll.
                    string value = new Uri(typeof(GalreToContext).Assembly.CodeBase).LocalPath;
                    value = Path.ChangeExtension(value, ".dll");
                    _runtimeAssemblyPath = XmlUtilities.GetAttribute(Element, "runtimeAssemblyPath", value);
                    // Inside ASP.NET, a configured file that does not exist is mapped under the
                    // application's bin folder. The result is cached until Reconfigure.
                    if (!File.Exists(_runtimeAssemblyPath) && System.Web.HttpContext.Current != null)
                    {
                        _runtimeAssemblyPath = System.Web.HttpContext.Current.Request.MapPath("bin\\" + _runtimeAssemblyPath);
                    }
                }
                return _runtimeAssemblyPath;
            }
        }

        private string _runtimeAssemblyPath;

        /// <summary>
        /// Gets the relative full directory path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        public string GetFullRelativeDirectoryPath(string path)
        {
            return GetFullRelativeDirectoryPath(path, IsTargetRelativeToModelDirectory);
        }

        /// <summary>
        /// Gets the relative full directory path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="relativeToModelDirectory">if set to <c>true</c> [relative to model directory].</param>
        /// <returns></returns>
        public string GetFullRelativeDirectoryPath(string path, bool relativeToModelDirectory)
        {
            return GetFullRelativeDirectoryPath(Project, path, relativeToModelDirectory);
        }

        /// <summary>
        /// Gets the full relative directory path.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="path">The path.</param>
        /// <param name="relativeToModelDirectory">if set to <c>true</c> [relative to model directory].</param>
        /// <returns></returns>
        public static string GetFullRelativeDirectoryPath(Project project, string path, bool relativeToModelDirectory)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }
            // Outside ASP.NET, rooted paths are kept. A relative path is based on the model
            // package's folder when requested and known, and on the current directory otherwise.
            // Under ASP.NET, every path is combined with the application's physical path, and a
            // rooted path replaces it, as Path.Combine does.
            if (System.Web.HttpContext.Current == null)
            {
                if (!Path.IsPathRooted(path))
                {
                    if (relativeToModelDirectory && project.Part.Package.FilePath != null)
                    {
                        path = Path.Combine(Path.GetDirectoryName(project.Part.Package.FilePath), path);
                    }
                }
                path = Path.GetFullPath(path);
            }
            else
            {
                path = Path.GetFullPath(Path.Combine(System.Web.HttpContext.Current.Request.PhysicalApplicationPath, path));
            }

            // Now we could have a '/' character but this one is not interpreted by GetFullPath
            return string.Format(CultureInfo.CurrentCulture, path, project.DefaultNamespace);
        }

        /// <summary>
        /// Gets the target solution namespace.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns></returns>
        public static string GetVisualStudioTargetProjectNamespace(string filePath)
        {
            return GetVisualStudioTargetProjectNamespace(filePath, null);
        }

        /// <summary>
        /// Gets the target solution namespace.
        /// </summary>
        /// <param name="filePath">The directory or file path</param>
        /// <param name="searchPatterns">The search pattern, supporting multiple entries separated by semi-colon</param>
        /// <returns></returns>
        public static string GetVisualStudioTargetProjectNamespace(string filePath, string searchPatterns)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException("path");
            }
            // The search starts at the directory part of filePath. For a directory path without a
            // trailing separator, it therefore starts at that directory's parent.
            DirectoryInfo di = new DirectoryInfo(Path.GetDirectoryName(filePath));
            if (!di.Exists)
            {
                return null;
            }
            if (searchPatterns == null)
            {
                searchPatterns = "*.vbproj;*.csproj";
            }
            // Patterns are split on ';' and empty entries are dropped. Within each folder they are
            // tried in order, so the default tries VB projects before C# ones.
            string[] patterns = searchPatterns.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            // Search for project file to use project namespace
            // The first project found, walking up the directories, gives the namespace value
            do
            {
                foreach (string pattern in patterns)
                {
                    foreach (FileInfo fi in di.GetFiles(pattern))
                    {
                        string ns = GetProjectNamespace(fi.FullName);
                        if (ns != null)
                        {
                            return ns;
                        }
                    }
                }
                // The walk goes up to the root and returns null when no project file in any
                // ancestor yields a namespace.
                di = di.Parent;
            }
            while (di != null);
            return null;
        }

        private static string GetProjectNamespace(string xmlFile)
        {
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            // A file that cannot be loaded as XML gives null, so the caller keeps searching.
            try
            {
                document.Load(xmlFile);
            }
            catch
            {
                return null;
            }
            // Only the first RootNamespace under a PropertyGroup is read. Its elements must be in
            // the namespace bound to the msb prefix.
            XmlNode node = document.SelectSingleNode("/msb:Project/msb:PropertyGroup/msb:RootNamespace", GalreTo.Model.Common.Constants.MsBuildNamespaceManager);
            if (node == null)
            {
                return null;
            }
            return node.InnerText;
        }

        /// <summary>
        /// Gets or sets whether to emit output encoding identifier.
        /// </summary>
        /// <value><c>true</c> to emit output encoding identifier; otherwise, <c>false</c>.</value>
        /// <include file='CsCodeProducerDoc.xml' path='CodeFluentDoc/Property[@name="OutputEncodingEmitIdentifier"]/*'/>
        [Description("Determines if the Byte Order Mark (BOM) will be emitted for encodings that support it.")]
        [DefaultValue(true)]
        [DisplayName("Output Encoding Emit Identifier")]
        [ModelLevel(ModelLevel.Design2)]
        [Category("Source Production")]
        public virtual bool OutputEncodingEmitIdentifier
        {
            get
            {
                if (ParentProducer != null)
                {
                    return ParentProducer.OutputEncodingEmitIdentifier;
                }
                return XmlUtilities.GetAttribute(Element, "outputEncodingEmitIdentifier", Project.OutputEncodingEmitIdentifier);
            }
            set
            {
                // Stored as "true" or "false".
                XmlUtilities.SetAttribute(Element, "outputEncodingEmitIdentifier", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets or sets the output encoding.
        /// </summary>
        /// <value>The output encoding.</value>
        /// <include file='CsCodeProducerDoc.xml' path='CodeFluentDoc/Property[@name="EditorOutputEncoding"]/*'/>
        [DefaultValue(null)]
        [Description("Defines the character encoding for scripts. If nothing is specified, the producer will use encoding defined at project level.")]
        [Category("Source Production")]
        [DisplayName("Output Encoding")]
        [Editor(typeof(EncodingEditor), typeof(UITypeEditor))]
        [TypeConverter(typeof(EncodingConverter))]
        [ModelLevel(ModelLevel.Design2)]
        public virtual Encoding EditorOutputEncoding
        {
            get
            {
                string name = XmlUtilities.GetAttribute(Element, "outputEncoding", (string)null);
                // An empty attribute means no producer-level encoding. The editor then shows null,
                // while OutputEncoding falls back to the project's encoding.
                if (string.IsNullOrEmpty(name))
                {
                    return null;
                }
                return Encoding.GetEncoding(name);
            }
            set
            {
                if (value != null)
                {
                    XmlUtilities.SetAttribute(Element, "outputEncoding", value.WebName);
                }
                else
                {
                    XmlUtilities.SetAttribute(Element, "outputEncoding", null);
                }
                // Clears the resolved encoding so that OutputEncoding rereads the attribute.
                _outputEncoding = null;
            }
        }

        /// <summary>
        /// Gets or sets the output encoding.
        /// </summary>
        /// <value>The output encoding.</value>
        /// <include file='CsCodeProducerDoc.xml' path='CodeFluentDoc/Property[@name="OutputEncoding"]/*'/>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual Encoding OutputEncoding
        {
            get
            {
                if (ParentProducer != null)
                {
                    return ParentProducer.OutputEncoding;
                }
                if (_outputEncoding == null)
                {
                    // The encoding is resolved once and cached. The EditorOutputEncoding setter
                    // and Reconfigure both clear the cache.
                    _outputEncoding = Encoding.GetEncoding(XmlUtilities.GetAttribute(Element, "outputEncoding", Project.OutputEncoding.WebName));
                    // Only UTF-8 is adjusted to match OutputEncodingEmitIdentifier: a preamble is
                    // added when the flag is true and removed when it is false. For example,
                    // Encoding.GetEncoding("utf-8") has a 3-byte preamble, so it becomes
                    // UTF8Encoding(false) when the flag is off. Other encodings keep their own
                    // preamble.
                    if (_outputEncoding.WebName == "utf-8")
                    {
                        if (OutputEncodingEmitIdentifier)
                        {
                            if (_outputEncoding.GetPreamble().Length == 0)
                            {
                                _outputEncoding = new UTF8Encoding(true);
                            }
                        }
                        else if (_outputEncoding.GetPreamble().Length > 0)
                        {
                            _outputEncoding = new UTF8Encoding(false);
                        }
                    }
                }
                return _outputEncoding;
            }
            set
            {
                // A value set here is returned as is, without the UTF-8 adjustment, until the
                // cache is cleared.
                _outputEncoding = value;
            }
        }

        private Encoding _outputEncoding;

        /// <summary>
        /// Gets or sets the target directory.
        /// </summary>
        /// <value>The target directory.</value>
        /// <include file='CsCodeProducerDoc.xml' path='CodeFluentDoc/Property[@name="EditorTargetDirectory"]/*'/>
        [Description("Defines the directory path where source files will be generated.")]
        [Category("Source Production")]
        [DisplayName("Target Directory")]
        [Editor(typeof(FolderNameEditor), typeof(UITypeEditor))]
        [ModelLevel(ModelLevel.Project)]
        [VisualStudioTargetProject("CSharp")]
        public virtual string EditorTargetDirectory
        {
            get
            {
                string _targetDirectory = XmlUtilities.GetAttribute(Element, "targetDirectory", (string)null).Nullify(true);
                if (_targetDirectory == null)
                {
                    return null;
                }
                // A rooted path, or any path when the target is not model-relative, is returned as
                // stored. A relative path is resolved against the package directory; if that
                // resolution throws, the stored text is returned instead.
                if (Path.IsPathRooted(_targetDirectory) || !IsTargetRelativeToModelDirectory)
                {
                    return _targetDirectory;
                }
                try
                {
                    return Path.GetFullPath(Path.Combine(Project.Package.DirectoryPath, _targetDirectory));
                }
                catch
                {
                    return _targetDirectory;
                }
            }
            set
            {
                // In model-relative mode, a rooted value is stored as a portable path relative to
                // the package.
                if (IsTargetRelativeToModelDirectory && value != null && Path.IsPathRooted(value))
                {
                    value = Project.Package.GetPortableRelativeDirectoryPath(value);
                }
                if (value == EditorTargetDirectory)
                {
                    return;
                }
                XmlUtilities.SetAttribute(Element, "targetDirectory", value);
                // Clearing the cache makes FullTargetDirectory resolve the new attribute on its
                // next read.
                _fullTargetDirectory = null;
                OnPropertyChanged("TargetDirectory");
            }
        }

        /// <summary>
        /// Gets or sets the target directory.
        /// </summary>
        /// <value>The target directory.</value>
        /// <include file='CsCodeProducerDoc.xml' path='CodeFluentDoc/Property[@name="TargetDirectory"]/*'/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public virtual string FullTargetDirectory
        {
            get
            {
                if (ParentProducer != null)
                {
                    return ParentProducer.FullTargetDirectory;
                }
                if (_fullTargetDirectory == null && Project != null)
                {
                    // A missing attribute means ".", which is the model directory when paths are
                    // model-relative. {0} is replaced by the project default namespace before the
                    // path is made absolute, e.g. "..\{0}.Web" with namespace "Sample" gives
                    // "..\Sample.Web". The result stays null while there is no Project.
                    string _targetDirectory = XmlUtilities.GetAttribute(Element, "targetDirectory", ".");
                    _targetDirectory = string.Format(CultureInfo.CurrentCulture, _targetDirectory, Project.DefaultNamespace);
                    _fullTargetDirectory = GetFullRelativeDirectoryPath(_targetDirectory, IsTargetRelativeToModelDirectory);
                }

                return _fullTargetDirectory;
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "targetDirectory", value);
                _fullTargetDirectory = null;
                OnPropertyChanged("TargetDirectory");
            }
        }

        private string _fullTargetDirectory;

        /// <summary>
        /// Gets a value indicating whether [skip file copy on error].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [skip file copy on error]; otherwise, <c>false</c>.
        /// </value>
        /// <include file='CsCodeProducerDoc.xml' path='CodeFluentDoc/Property[@name="MustSkipFileCopyOnError"]/*'/>
        [Browsable(false)]
        public virtual bool MustSkipFileCopyOnError
        {
            get
            {
                if (ParentProducer != null)
                {
                    return ParentProducer.MustSkipFileCopyOnError;
                }
                return XmlUtilities.GetAttribute(Element, "skipFileCopyOnError", false);
            }
        }

        /// <summary>
        /// Gets the file action token prefix.
        /// </summary>
        /// <value>
        /// The file action token prefix.
        /// </value>
        [Browsable(false)]
        public virtual string FileActionTokenPrefix
        {
            get
            {
                if (ParentProducer != null)
                {
                    return ParentProducer.FileActionTokenPrefix;
                }
                return XmlUtilities.GetAttribute(Element, "fileActionTokenPrefix", (string)null);
            }
        }

        /// <summary>
        /// Gets an application name from project definition. This is the application used for UI generation. This application can be changed with <see cref="Application"/> property.
        /// </summary>
        /// <value>The application name.</value>
        /// <include file='CsCodeProducerDoc.xml' path='CodeFluentDoc/Property[@name="ApplicationName"]/*'/>
        [DefaultValue("default")]
        [Description("Defines the application name for this producer.")]
        [ModelLevel(ModelLevel.Design2)]
        [DisplayName("Application Name")]
        [Category("UI Production")]
        public virtual string ApplicationName
        {
            get
            {
                if (ParentProducer != null)
                {
                    return ParentProducer.ApplicationName;
                }
                // Defaults to "default", a name that Application reports with its own message when
                // it is missing.
                return XmlUtilities.GetAttribute(Element, "applicationName", "default");
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "applicationName", value);
            }
        }

        /// <summary>
        /// Gets the templates directory path.
        /// </summary>
        /// <value>The templates directory path.</value>
        [Browsable(false)]
        public virtual string CodeFluentTemplatesPath
        {
            get
            {
                if (ParentProducer != null)
                {
                    return ParentProducer.CodeFluentTemplatesPath;
                }
                return XmlUtilities.GetAttribute(Element, "codeFluentTemplatesPath", global::GalreTo.Model.Project.CodeFluentTemplatesPath);
            }
        }

        /// <summary>
        /// Gets the file copy filter.
        /// </summary>
        /// <value>The file copy filter.</value>
        [Browsable(false)]
        public virtual string FileCopyFilter
        {
            get
            {
                if (ParentProducer != null)
                {
                    return ParentProducer.FileCopyFilter;
                }
                // By default, "*.scc" files and "_cf_md.config" are skipped.
                return XmlUtilities.GetAttribute(Element, "fileCopyFilter", "*.scc, _cf_md.config");
            }
        }

        /// <summary>
        /// Gets the directory copy filter.
        /// </summary>
        /// <value>The directory copy filter.</value>
        [Browsable(false)]
        public virtual string DirectoryCopyFilter
        {
            get
            {
                if (ParentProducer != null)
                {
                    return ParentProducer.DirectoryCopyFilter;
                }
                return XmlUtilities.GetAttribute(Element, "directoryCopyFilter", (string)null);
            }
        }

        /// <summary>
        /// Gets the dump path.
        /// </summary>
        /// <value>The dump path.</value>
        [Browsable(false)]
        public virtual string DumpPath
        {
            get
            {
                if (ParentProducer != null)
                {
                    return ParentProducer.DumpPath;
                }
                string value = XmlUtilities.GetAttribute(Element, "dumpPath", (string)null).Nullify(true);
                if (value == null)
                {
                    return null;
                }
                // The placeholders are {0} for the project default namespace, {1} for the producer
                // type name, {2} for the sort order and {3} for the producer name. For example,
                // "dump\{3}_{2}" for producer "Web" with sort order 2 gives "dump\Web_2".
                return string.Format(value, Project.DefaultNamespace, Producer.Type.Name, Producer.SortOrder, Producer.Name);
            }
        }

        /// <summary>
        /// Gets a value indicating whether [copy model files].
        /// </summary>
        /// <value><c>true</c> if [copy model files]; otherwise, <c>false</c>.</value>
        [Browsable(false)]
        public virtual bool MustCopyModelFiles
        {
            get
            {
                if (ParentProducer != null)
                {
                    return ParentProducer.MustCopyModelFiles;
                }
                return XmlUtilities.GetAttribute(Element, "copyModelFiles", true);
            }
        }

        private ArrayList _skipDirectoryExtensions;

        /// <summary>
        /// Gets the skip directory extensions.
        /// </summary>
        /// <value>The skip directory extensions.</value>
        [Browsable(false)]
        public IList SkipDirectoryExtensions
        {
            get
            {
                if (_skipDirectoryExtensions == null)
                {
                    // This is the same construction as SkipExtensions, but from
                    // DirectoryCopyFilter, which is empty by default.
                    _skipDirectoryExtensions = new ArrayList();
                    if (DirectoryCopyFilter != null)
                    {
                        foreach (string v in DirectoryCopyFilter.Split(new char[] { ',' }))
                        {
                            string skip = v.Trim();
                            if (skip.Length == 0)
                            {
                                continue;
                            }
                            skip = skip.Replace("*", "[^\\.]*");
                            _skipDirectoryExtensions.Add(skip);
                        }
                    }
                }
                return _skipDirectoryExtensions;
            }
        }

        private ArrayList _skipExtensions;

        /// <summary>
        /// Gets the skip extensions.
        /// </summary>
        /// <value>The skip extensions.</value>
        [Browsable(false)]
        public IList SkipExtensions
        {
            get
            {
                if (_skipExtensions == null)
                {
                    // The list is built once from FileCopyFilter and cached until Reconfigure.
                    // Entries are split on commas and trimmed, and empty ones are dropped. Each
                    // "*" becomes "[^\.]*", a run of characters without a dot. So "*.scc" turns
                    // into a regular expression, while "_cf_md.config" stays a plain name.
                    _skipExtensions = new ArrayList();
                    if (FileCopyFilter != null)
                    {
                        foreach (string v in FileCopyFilter.Split(new char[] { ',' }))
                        {
                            string skip = v.Trim();
                            if (skip.Length == 0)
                            {
                                continue;
                            }
                            skip = skip.Replace("*", "[^\\.]*");
                            _skipExtensions.Add(skip);
                        }
                    }
                }
                return _skipExtensions;
            }
        }

        /// <summary>
        /// Filters the file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="skipExtensions">The skip extensions.</param>
        /// <returns></returns>
        public static string FilterFile(string fileName, IList skipExtensions)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException("fileName");
            }
            // With no list, nothing is filtered.
            if (skipExtensions == null)
            {
                return null;
            }
            // An entry without "*" must equal the whole name, ignoring case. An entry with "*" is
            // used as a case-insensitive regular expression; it is not anchored, so it can match
            // any part of the name. The first matching entry is returned, or null when none
            // matches.
            foreach (string skip in skipExtensions)
            {
                if (skip.IndexOf('*') < 0)
                {
                    if (0 != string.Compare(skip, fileName, true, CultureInfo.CurrentCulture))
                    {
                        continue;
                    }
                }
                else if (!Regex.IsMatch(fileName, skip, RegexOptions.IgnoreCase))
                {
                    continue;
                }
                return skip;
            }
            return null;
        }

        /// <summary>
        /// Gets the first available application.
        /// </summary>
        /// <returns></returns>
        public Application GetFirstAvailableApplication()
        {
            // Unlike Application, this never throws for an unknown name. It falls back to the
            // first application, or to null when the project has none.
            Application application = Project.Applications[ApplicationName];
            if (application != null)
            {
                return application;
            }
            if (Project.Applications.Count > 0)
            {
                return Project.Applications[0];
            }
            return null;
        }

        /// <summary>
        /// Gets the application.
        /// </summary>
        /// <value>The application.</value>
        /// <include file='CsCodeProducerDoc.xml' path='CodeFluentDoc/Property[@name="Application"]/*'/>
        [Browsable(false)]
        public virtual Application Application
        {
            get
            {
                if (_application == null)
                {
                    // The application is resolved once by ApplicationName and cached until
                    // Reconfigure.
                    _application = Project.Applications[ApplicationName]; // Current application instance
                    if (_application == null)
                    {
                        // An unknown name throws unless UseEmptyApplication is set, which is the
                        // default. The "default" name, compared ignoring case, gets its own
                        // message.
                        if (!UseEmptyApplication)
                        {
                            if (string.Compare(ApplicationName, "default", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                throw new CodeFluentCodeDomProducerException(SR.GetString("cannotFindApplication2"));
                            }
                            throw new CodeFluentCodeDomProducerException(SR.GetString("cannotFindApplication", ApplicationName));
                        }
                        _application = Application.CreateApplication(Project, "_empty");
                        _application.IsAutoGenerated = true;

                        // There might be an internal reason why empty application is Dirty just after Create. Sample 1 table.codefluent
                        // This may cause the new bin directory path to be used instead of originnal bin directory path
                        _application.IsDirty = false;
                    }
                }
                return _application;
            }
        }

        private Application _application; // Current application instance

        /// <summary>
        /// Gets a value indicating whether [use empty application].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [use empty application]; otherwise, <c>false</c>.
        /// </value>
        /// <include file='CsCodeProducerDoc.xml' path='CodeFluentDoc/Property[@name="UseEmptyApplication"]/*'/>
        [Browsable(false)]
        public virtual bool UseEmptyApplication
        {
            get
            {
                if (ParentProducer != null)
                {
                    return ParentProducer.UseEmptyApplication;
                }
                // Defaults to true, so an unknown application name falls back to "_empty" instead
                // of throwing.
                return XmlUtilities.GetAttribute(Element, "useEmptyApplication", true);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has model producer.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance has model producer; otherwise, <c>false</c>.
        /// </value>
        /// <include file='CsCodeProducerDoc.xml' path='CodeFluentDoc/Property[@name="HasModelProducer"]/*'/>
        [Browsable(false)]
        public bool HasModelProducer
        {
            get
            {
                // The search does not throw, so a missing or uninitialized model producer gives
                // false instead of an exception.
                return GetProducer(Project, ModelProducerName, typeof(CodeDomProducer), false) != null;
            }
        }

        /// <summary>
        /// Gets the CodeDom model producer.
        /// </summary>
        /// <value>The model producer.</value>
        /// <include file='CsCodeProducerDoc.xml' path='CodeFluentDoc/Property[@name="ModelProducer"]/*'/>
        [Browsable(false)]
        public virtual CodeDomProducer ModelProducer
        {
            get
            {
                // A CodeDomProducer is its own model producer. Any other producer looks one up
                // without throwing; a null result is not cached, so the lookup repeats on the next
                // read.
                if (this is CodeDomProducer)
                {
                    return (CodeDomProducer)this;
                }
                if (_modelProducer == null)
                {
                    _modelProducer = (CodeDomProducer)GetProducer(Project, ModelProducerName, typeof(CodeDomProducer), false);
                }
                return _modelProducer;
            }
        }

        CodeDomProducer _modelProducer;

        /// <summary>
        /// Gets Model producer name.
        /// </summary>
        /// <value>The model producer name.</value>
        [Browsable(false)]
        public virtual string ModelProducerName
        {
            get
            {
                if (ParentProducer != null)
                {
                    return ParentProducer.ModelProducerName;
                }

                // A null name makes GetProducer pick the first CodeDomProducer of the project.
                return XmlUtilities.GetAttribute(Element, "modelProducerName", (string)null).Nullify(true);
            }
        }

        /// <summary>
        /// Gets Model assembly file path.
        /// </summary>
        /// <value>The model assembly file path.</value>
        [Browsable(false)]
        public virtual string ModelAssemblyFilePath
        {
            get
            {
                if (ParentProducer != null)
                {
                    return ParentProducer.ModelAssemblyFilePath;
                }
                // Defaults to the model producer's OutputName, or to null when there is no model
                // producer.
                return XmlUtilities.GetAttribute(Element, "modelAssemblyFilePath", ModelProducer != null ? ModelProducer.OutputName : null);
            }
        }

        /// <summary>
        /// Gets the serialize private member.
        /// </summary>
        /// <param name="property">The property.</param>
        /// <returns></returns>
        public static bool MustSerializeField(Property property)
        {
            if (property == null)
            {
                return false;
            }
            // The attribute is read in a fixed namespace rather than this producer's NamespaceUri,
            // and defaults to false. A null property gives false.
            return XmlUtilities.GetAttribute(property.Element, "serializePrivateMember", "http://www.sytara.com/codefluent/producers.model/2005/1", false);
        }

        /// <summary>
        /// Determines whether code production must occur for a node, in this producer's namespace.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>
        /// Returns true if code production must occur, false otherwise.
        /// </returns>
        public bool MustProduce(Node node)
        {
            return MustProduce(node, NamespaceUri);
        }

        /// <summary>
        /// Determines whether code production must occur according to <see cref="IProducer.ProductionFlags"/> settings.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="namespaceUri">The namespace URI.</param>
        /// <returns>
        /// Returns true if code production must occur, false otherwise.
        /// </returns>
        public virtual bool MustProduce(Node node, string namespaceUri)
        {
            if (ParentProducer != null)
            {
                return ParentProducer.MustProduce(node, namespaceUri);
            }
            // When external code is not allowed, everything is produced and node is not even
            // checked for null.
            if (!MustAllowExternalCode)
            {
                return true;
            }
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            // Otherwise both "produce" and "implemented" must be true, and each defaults to true.
            // An empty namespaceUri reads unqualified attributes; any other value reads them in
            // that namespace.
            if (string.IsNullOrEmpty(namespaceUri))
            {
                if (!XmlUtilities.GetAttribute(node.Element, "produce", true))
                {
                    return false;
                }
                return XmlUtilities.GetAttribute(node.Element, "implemented", true);
            }
            if (!XmlUtilities.GetAttribute(node.Element, "produce", namespaceUri, true))
            {
                return false;
            }
            return XmlUtilities.GetAttribute(node.Element, "implemented", namespaceUri, true);
        }

        /// <summary>
        /// Gets a value indicating whether allow external code.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if allow external code; otherwise, <c>false</c>.
        /// </value>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool MustAllowExternalCode
        {
            get
            {
                if (ParentProducer != null)
                {
                    return ParentProducer.MustAllowExternalCode;
                }
                // Defaults to true, in which case MustProduce consults the produce and implemented
                // attributes.
                return XmlUtilities.GetAttribute(Element, "allowExternalCode", true);
            }
        }

        /// <summary>
        /// Gets a value indicating whether allow snippets.
        /// </summary>
        /// <value><c>true</c> if allow snippets; otherwise, <c>false</c>.</value>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool MustAllowSnippets
        {
            get
            {
                if (ParentProducer != null)
                {
                    return ParentProducer.MustAllowSnippets;
                }
                // Defaults to the allowExternalCode setting.
                return XmlUtilities.GetAttribute(Element, "allowSnippets", MustAllowExternalCode);
            }
        }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        /// <value>The display name.</value>
        [Browsable(false)]
        public string DisplayName
        {
            get
            {
                if (Producer == null)
                {
                    return GetType().FullName;
                }
                return Producer.DisplayName;
            }
        }
        #endregion

        #region IDataErrorInfo
        /// <summary>
        /// Validates the current item.
        /// </summary>
        /// <param name="errors">The errors.</param>
        /// <param name="memberName">Name of the member.</param>
        public void DefaultValidate(IList<string> errors, string memberName)
        {
            // A null or empty memberName, which is what IDataErrorInfo.Error passes, validates the
            // whole object. Otherwise only the target directory properties are checked.
            if (string.IsNullOrEmpty(memberName) || memberName == "TargetDirectory" || memberName == "EditorTargetDirectory")
            {
                if (string.IsNullOrEmpty(EditorTargetDirectory))
                {
                    errors.Add(SR.GetString("validationMandatoryPropertyValue", "TargetDirectory"));
                }
            }
        }

        /// <summary>
        /// Validates the current item.
        /// </summary>
        /// <param name="errors">The errors.</param>
        /// <param name="memberName">Name of the member.</param>
        protected virtual void Validate(IList<string> errors, string memberName)
        {
            DefaultValidate(errors, memberName);
        }

        private string Validate(string memberName)
        {
            List<string> errors = new List<string>();
            Validate(errors, memberName);
            // Returning null means valid to IDataErrorInfo callers. Several errors are joined with
            // new lines.
            if (errors.Count == 0)
            {
                return null;
            }
            return errors.Concatenate(Environment.NewLine);
        }

        string IDataErrorInfo.Error
        {
            [DebuggerStepThrough]
            get
            {
                return Validate(null);
            }
        }

        string IDataErrorInfo.this[string columnName]
        {
            [DebuggerStepThrough]
            get
            {
                return Validate(columnName);
            }
        }
        #endregion

        #region IFormattable
        /// <summary>Formats the value of the current instance using the specified format.</summary>
        /// <returns>
        /// A <see cref="T:System.String"></see> containing the value of the current instance in the specified format.
        /// </returns>
        /// <param name="format">The <see cref="T:System.String"></see> specifying the format to use.
        /// -or-
        /// null to use the default format defined for the type of the <see cref="T:System.IFormattable"></see> implementation. </param>
        /// <param name="formatProvider">The <see cref="T:System.IFormatProvider"></see> to use to format the value.
        /// -or-
        /// null to obtain the format information from the current locale setting of the operating system. </param>
        public virtual string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format))
            {
                return base.ToString();
            }

            // A format "Element[xpath]" evaluates xpath from the configuration element, e.g.
            // "Element[@targetDirectory]" returns that attribute's value. A missing node gives an
            // empty string, an element node gives its Value, which is null, and an invalid
            // expression returns the format text.
            if (format.StartsWith("Element[") && format.EndsWith("]") && Element != null)
            {
                // 8 is the length of "Element[", and the extra 1 drops the closing bracket, so
                // "Element[@a]" gives "@a".
                string path = format.Substring(8, format.Length - 8 - 1);
                try
                {
                    XmlNode node = Element.SelectSingleNode(path);
                    if (node == null)
                    {
                        return string.Empty;
                    }
                    return node.Value;
                }
                catch
                {
                    return "Element[" + path + "]";
                }
            }
            // Any other format goes to ConvertUtilities.Format.
            return ConvertUtilities.Format(this, format, formatProvider);
        }
        #endregion

        #region IXmlElementOwner Members
        XmlElement[] IXmlElementOwner.Elements
        {
            [DebuggerStepThrough]
            get { return new XmlElement[] { Element }; }
        }
        #endregion

        #region IConfigurable Members
        XmlElement IConfigurable.Element
        {
            [DebuggerStepThrough]
            get { return _element; }

            set
            {
                // Assigning the same element does nothing. A new element clears every cached
                // setting so that each one is read again from it.
                if (_element == value)
                {
                    return;
                }
                _element = value;
                Reconfigure();
            }
        }

        /// <summary>
        /// Reconfigures the current instance.
        /// </summary>
        protected virtual void Reconfigure()
        {
            // Every lazily cached configuration value is reset here. A new cache added to this
            // class belongs in this list too.
            _productionCulture = null;
            _runtimeAssemblyPath = null;
            _application = null;
            _skipExtensions = null;
            _skipDirectoryExtensions = null;
            _modelProducer = null;
            _fullTargetDirectory = null;
            _outputEncoding = null;
        }
        #endregion

        #region IDescriptible Members

        /// <summary>
        /// Builds a descriptor.
        /// </summary>
        /// <param name="projectNode">The project node.</param>
        /// <param name="category">The category.</param>
        /// <param name="namespaceUri">The namespace URI.</param>
        /// <param name="preferredPrefix">The preferred prefix.</param>
        /// <param name="name">The name.</param>
        /// <param name="typeName">Name of the type.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <param name="displayName">The display name.</param>
        /// <param name="description">The description.</param>
        /// <param name="targets">The targets.</param>
        /// <returns></returns>
        public static Descriptor BuildDescriptor(IProjectNode projectNode, string category, string namespaceUri, string preferredPrefix, string name, string typeName, string defaultValue, string displayName, string description, params NodeType[] targets)
        {
            if (projectNode == null)
            {
                throw new ArgumentNullException("projectNode");
            }
            Descriptor property = new Descriptor(projectNode);
            property.Category = category;
            property.NamespaceUri = namespaceUri;
            property.PreferredPrefix = preferredPrefix;
            property.Name = name;
            property.DefaultValue = defaultValue;
            property.TypeName = typeName;
            StringBuilder targetsList = new StringBuilder();
            // Targets are joined with commas, e.g. Project and Type give "Project,Type". No
            // targets give an empty string.
            foreach (NodeType target in targets)
            {
                if (targetsList.Length > 0)
                {
                    targetsList.Append(',');
                }
                targetsList.Append(target.ToString());
            }
            property.Targets = targetsList.ToString();
            property.DisplayName = displayName;
            property.Description = description;
            return property;
        }

// Left out until 001's RendererDescriptor has a public constructor and settable Name/Category (nothing calls these builders).
#if RENDERER_DESCRIPTOR_BUILDER
        /// <summary>
        /// Builds a renderer descriptor.
        /// </summary>
        /// <param name="projectNode">The project node.</param>
        /// <param name="category">The category.</param>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public static RendererDescriptor BuildRendererDescriptor(IProjectNode projectNode, string category, string name)
        {
            if (projectNode == null)
            {
                throw new ArgumentNullException("projectNode");
            }
            RendererDescriptor property = new RendererDescriptor(projectNode);
            property.Category = category;
            property.Name = name;
            return property;
        }
#endif

        /// <summary>
        /// Builds the descriptor.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="typeName">Name of the type.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <param name="displayName">The display name.</param>
        /// <param name="description">The description.</param>
        /// <param name="targets">The targets.</param>
        /// <returns></returns>
        protected Descriptor BuildDescriptor(string name, string typeName, string defaultValue, string displayName, string description, params NodeType[] targets)
        {
            return BuildDescriptor(this, DescriptorsCategory, NamespaceUri, PreferredPrefix, name, typeName, defaultValue, displayName, description, targets);
        }

// Left out until 001's RendererDescriptor has a public constructor and settable Name/Category (nothing calls these builders).
#if RENDERER_DESCRIPTOR_BUILDER
        /// <summary>
        /// Builds the renderer descriptor.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="description">The description.</param>
        /// <returns></returns>
        protected RendererDescriptor BuildRendererDescriptor(string name, string description)
        {
            return BuildRendererDescriptor(this, DescriptorsCategory, name);
        }
#endif

        /// <summary>
        /// Occurs on descriptors build.
        /// </summary>
        /// <param name="descriptors">The descriptors.</param>
        protected virtual void BuildDescriptors(IList<Descriptor> descriptors)
        {
            // Describes the "enabled" attribute that IsEnabled reads, with the same default of
            // true.
            descriptors.Add(BuildDescriptor("enabled", "boolean", "true", "Is Enabled", "Determines if the target is enabled for this producer.", NodeType.Project, NodeType.Type, NodeType.TypeCreate));
        }

        /// <summary>
        /// Occurs on descriptors build.
        /// </summary>
        /// <param name="descriptors">The descriptors.</param>
        protected virtual void BuildRendererDescriptors(IList<RendererDescriptor> descriptors)
        {
        }

        private List<Descriptor> _descriptors;

        /// <summary>
        /// Gets the descriptors list.
        /// </summary>
        /// <value>The descriptors.</value>
        public IEnumerable<Descriptor> Descriptors
        {
            get
            {
                // Built on first read and kept for the instance's lifetime; Reconfigure does not
                // reset it.
                if (_descriptors == null)
                {
                    _descriptors = new List<Descriptor>();
                    BuildDescriptors(_descriptors);
                }
                return _descriptors;
            }
        }

        private List<RendererDescriptor> _rendererDescriptors;

        /// <summary>
        /// Gets the renderer descriptors.
        /// </summary>
        /// <value>The renderer descriptors.</value>
        public IEnumerable<RendererDescriptor> RendererDescriptors
        {
            get
            {
                if (_rendererDescriptors == null)
                {
                    _rendererDescriptors = new List<RendererDescriptor>();
                    BuildRendererDescriptors(_rendererDescriptors);
                }
                return _rendererDescriptors;
            }
        }

        /// <summary>
        /// Gets the target framework version.
        /// </summary>
        /// <value>The target framework version.</value>
        Version IDesignProducer.TargetFrameworkVersion
        {
            get
            {
                // Without a project, the fallback is ConvertUtilities.LatestFrameworkVersion. An
                // empty TargetFramework returns the fallback directly.
                Version latestFrameworkVersion = Project != null ? new Version(Project.DefaultTargetFrameworkMajor, Project.DefaultTargetFrameworkMinor) : ConvertUtilities.LatestFrameworkVersion;
                if (string.IsNullOrEmpty(TargetFramework))
                {
                    return latestFrameworkVersion;
                }
                return ConvertUtilities.ChangeType(TargetFramework, latestFrameworkVersion);
            }
        }
        #endregion

        #region IDesignProducer Members

        /// <summary>
        /// Builds the menus.
        /// </summary>
        /// <param name="menus">The menus.</param>
        protected virtual void BuildMenus(IList<IDesignProducerMenu> menus)
        {
        }

        /// <summary>
        /// Executes the menu.
        /// </summary>
        /// <param name="serviceProvider">The service provider.</param>
        /// <param name="context">The context.</param>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        protected virtual bool ExecuteMenu(IServiceProvider serviceProvider, IDictionary<string, object> context, int index)
        {
            return false;
        }

        /// <summary>
        /// Enumerates the menus.
        /// </summary>
        /// <param name="serviceProvider">The service provider.</param>
        /// <param name="context">The context.</param>
        /// <returns></returns>
        protected IEnumerable<IDesignProducerMenu> EnumerateMenus(IServiceProvider serviceProvider, IDictionary<string, object> context)
        {
            List<IDesignProducerMenu> menus = new List<IDesignProducerMenu>();
            BuildMenus(menus);
            return menus;
        }

        IEnumerable<IDesignProducerMenu> IDesignProducer.EnumerateMenus(IServiceProvider serviceProvider, IDictionary<string, object> context)
        {
            return EnumerateMenus(serviceProvider, context);
        }

        bool IDesignProducer.ExecuteMenu(IServiceProvider serviceProvider, IDictionary<string, object> context, int index)
        {
            return ExecuteMenu(serviceProvider, context, index);
        }
        #endregion

        #region IHelpProvider Members
        /// <summary>
        /// Gets the help URL.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        public virtual string GetHelpUrl(object node)
        {
            return "StandardProducers_Section.html";
        }

        string IHelpProvider.GetHelpUrl(object node)
        {
            return GetHelpUrl(node);
        }
        #endregion

        #region IDesignProducer Members

        /// <summary>
        /// Gets the references.
        /// </summary>
        /// <returns></returns>
        IEnumerable<string> IDesignProducer.GetReferences(IDictionary<string, object> context)
        {
            List<string> assemblies = new List<string>();
            AddReferences(context, assemblies);
            return assemblies;
        }

        /// <summary>
        /// Gets the design references.
        /// </summary>
        /// <value>The design references.</value>
        public virtual IEnumerable<string> DesignReferences
        {
            get
            {
                return _designReferences;
            }
        }

        /// <summary>
        /// Adds the design reference.
        /// </summary>
        /// <param name="assemblyLocation">The assembly location.</param>
        public virtual void AddDesignReference(string assemblyLocation)
        {
            if (assemblyLocation == null)
            {
                throw new ArgumentNullException("assemblyLocation");
            }
            _designReferences.Add(assemblyLocation);
        }

        /// <summary>
        /// Adds the references.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="assemblies">The assemblies.</param>
        protected virtual void AddReferences(IDictionary<string, object> context, IList<string> assemblies)
        {
            // The assemblies that hold Uri, DbType and XmlDocument are always listed first, then
            // every design reference in the order added. Duplicates are kept.
            assemblies.Add(typeof(Uri).Assembly.Location);
            assemblies.Add(typeof(DbType).Assembly.Location);
            assemblies.Add(typeof(XmlDocument).Assembly.Location);
            foreach (string designAssembly in _designReferences)
            {
                assemblies.Add(designAssembly);
            }
        }
        #endregion

        #region INodeInfo Members
        Guid INodeInfo.Id
        {
            get
            {
                // Without a Producer there is no node identity, so Guid.Empty is returned.
                if (Producer != null)
                {
                    return ((INodeInfo)Producer).Id;
                }
                return Guid.Empty;
            }
        }

        string INodeInfo.FilePath
        {
            get
            {
                if (Producer != null)
                {
                    return ((INodeInfo)Producer).FilePath;
                }
                return null;
            }
        }
        #endregion

        #region IXmlLineInfo Members
        /// <summary>
        /// Determines whether this instance has line info.
        /// </summary>
        /// <returns>
        /// <c>true</c> if this instance has line info; otherwise, <c>false</c>.
        /// </returns>
        public bool HasLineInfo()
        {
            INodeInfo ni = Node.GetNodeInfo(this);
            return ni != null && ni.HasLineInfo();
        }

        /// <summary>
        /// Gets the line number.
        /// </summary>
        /// <value>The line number.</value>
        public int LineNumber
        {
            get
            {
                INodeInfo ni = Node.GetNodeInfo(this);
                // Returns 0 when no line information is available.
                if (ni == null || !ni.HasLineInfo())
                {
                    return 0;
                }
                return ni.LineNumber;
            }
        }

        /// <summary>
        /// Gets the line position.
        /// </summary>
        /// <value>The line position.</value>
        public int LinePosition
        {
            get
            {
                INodeInfo ni = Node.GetNodeInfo(this);
                if (ni == null || !ni.HasLineInfo())
                {
                    return 0;
                }
                return ni.LinePosition;
            }
        }
        #endregion

        #region ZDelegates
        /// <summary>
        /// Processes a transformation callback.
        /// </summary>
        /// <param name="producer">The producer.</param>
        /// <param name="source">The source.</param>
        /// <param name="target">The target.</param>
        /// <param name="context">The context.</param>
        /// <returns>
        /// Returns true if processing must continue, false otherwise.
        /// </returns>
        /// <include file='CsCodeProducerDoc.xml' path='CodeFluentDoc/Delegate[@name="TransformCallback"]/*'/>
        public delegate bool TransformCallback(BaseProducer producer, string source, string target, IDictionary context);
        #endregion
        #region Declarations
        /// <summary>
        /// Xml transformation file extension with leading point.
        /// </summary>
        public const string XmlTransformFileExtension = ".xtf";
        #endregion
    }
}
