using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using GalreTo.Model;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Common.Templating;
using GalreTo.Model.Design;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using GalreTo.Producers.CodeDom;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.CodeDom;
using GalreTo.Producers.MsBuild.Resources;
using Microsoft.Build.BuildEngine;
using MsProject = Microsoft.Build.BuildEngine.Project;
using Microsoft.Build.Framework;
using System.Drawing.Design;

namespace GalreTo.Producers.MsBuild
{
/// <summary>
/// Main class for MsBuild Producer.
/// </summary>
    [DisplayName("MsBuild")]
	[Category("Utility Producers")]
	[Producer(Constants.MsBuildProducerNamespaceUri, Constants.MsBuildProducerNamespacePrefix)]
    public class MsBuildProducer : BaseProducer
    {
        private ProducerLogger _logger;
        private Template _template;
        private Engine _msBuildEngine;
        private MsProject _msBuildProject;

        /// <summary>
		/// Initializes a new instance of the <see cref="MsBuildProducer"/> class.
		/// </summary>
        public MsBuildProducer()
        {
            // The logger exists from construction so the LoggerParameters and LoggerVerbosity
            // setters can push values into it before Initialize runs.
            _logger = new ProducerLogger(this);
        }

        /// <summary>
        /// Reconfigure producer.
        /// </summary>
        protected override void Reconfigure()
        {
            // Every cached object is dropped along with the logger. The engine registers the
            // logger only when it is first created, so keeping the old engine would leave the
            // replaced logger receiving events.
            base.Reconfigure();
            _logger = new ProducerLogger(this);
            _logger.Parameters = LoggerParameters;
            _logger.Verbosity = LoggerVerbosity;
            _template = null;
            _msBuildEngine = null;
            _msBuildProject = null;
        }

        /// <summary>
        /// Initializes this instance from an existing project and producer.
        /// </summary>
        /// <param name="project">Associated project.</param>
        /// <param name="producer">Associated producer.</param>
        public override void Initialize(GalreTo.Model.Project project, Producer producer)
        {
            base.Initialize(project, producer);
            // Element is only available after base.Initialize, so the persisted logger settings
            // are copied here and not in the constructor.
            _logger.Parameters = LoggerParameters;
            _logger.Verbosity = LoggerVerbosity;
        }

        /// <summary>
        /// Gets the normalized namespace prefix for the producer.
        /// </summary>
        /// <value></value>
        /// <returns>Prefix value.</returns>
        protected override string PreferredPrefix
        {
            get { return Constants.MsBuildProducerNamespacePrefix; }
        }

        /// <summary>
        /// Gets the namespace URI for the producer.
        /// </summary>
        /// <value></value>
        /// <returns>Namespace URI.</returns>
        protected override string NamespaceUri
        {
            get { return Constants.MsBuildProducerNamespaceUri; }
        }

		/// <summary>
		/// Gets configuration.
		/// </summary>
		/// <value>Configuration value.</value>
		[ModelLevel(ModelLevel.Complete)]
		[DisplayName("Configuration")]
		[Category("Compilation")]
		[Description("Defines the compilation configuration.")]
		[DefaultValue("Release")]
		public virtual string Configuration
		{
			get
			{
			    // An absent attribute yields "Release", which matches DefaultValue so the designer
			    // treats it as unchanged.
			    return XmlUtilities.GetAttribute(Element, "configuration", "Release");
			}
			set 
			{
			    XmlUtilities.SetAttribute(Element, "configuration", value);
			}
		}

		/// <summary>
		/// Gets target name.
		/// </summary>
		/// <value>Target value.</value>
		[ModelLevel(ModelLevel.Complete)]
		[DisplayName("Target Name")]
		[Category("Production")]
		[Description("Defines MsBuild target name.")]
		[DefaultValue("Build")]
		public virtual string Target
		{
			get
			{
			    // An absent attribute yields "Build". An empty value leaves Produce with no
			    // target, so MSBuild runs the project's default targets.
			    return XmlUtilities.GetAttribute(Element, "target", "Build");
			}
			set 
			{
			    XmlUtilities.SetAttribute(Element, "target", value);
			}
		}

		/// <summary>
		/// Gets targets file path.
		/// </summary>
		/// <value>File path value.</value>
        [ModelLevel(ModelLevel.Complete)]
		[DisplayName("File Path")]
		[Category("Production")]
		[Description("Defines MsBuild targets file path.")]
		[DefaultValue(null)]
        [Editor(typeof(MsBuildFilePathEditor), typeof(UITypeEditor))]
		public virtual string FilePath
		{
			get
			{
			    // Null means no file was chosen. LoadTemplate then falls back to the embedded
			    // template named by StreamName.
			    return XmlUtilities.GetAttribute(Element, "filePath", (string)null);
			}
			set 
			{
			    XmlUtilities.SetAttribute(Element, "filePath", value);
			}
		}

		/// <summary>
		/// Gets the compile file paths.
		/// </summary>
		[Browsable(false)]
		public virtual string[] CompileFiles
		{
		    get 
            {
                return new string[0];
            }
		}

        /// <summary>
        /// Gets the MsBuild engine to use.
        /// </summary>
        protected Engine MsBuildEngine
        {
            get 
            {
                if (_msBuildEngine == null)
                {
                    _msBuildEngine = new Engine();
                    // Existing loggers are removed first so that build events reach only this
                    // producer's logger. Errors are collected only through that logger.
                    _msBuildEngine.UnregisterAllLoggers();
                    _msBuildEngine.RegisterLogger(_logger);
                }
                return _msBuildEngine;
            }
        }

        /// <summary>
        /// Gets the MsBuild project to use.
        /// </summary>
        protected MsProject MsBuildProject
        {
            get
            {
                if (_msBuildProject == null)
                {
                    // The project is created once and reused, so Produce loads the generated
                    // content into this same instance.
                    _msBuildProject = MsBuildEngine.CreateNewProject();
                }
                return _msBuildProject;
            }
        }

        /// <summary>
        /// Gets the MsBuild logger to use.
        /// </summary>
        protected Microsoft.Build.Utilities.Logger MsBuildLogger
        {
            get
            {
                return _logger;
            }
        }

        /// <summary>
        /// Gets the default template embedded stream name if supported.
        /// </summary>
        protected virtual string StreamName
        {
            // A null value means there is no embedded template. LoadTemplate then requires
            // FilePath to be set.
            get { return null;  }
        }

        /// <summary>
        /// Gets the default embedded template if any.
        /// </summary>
        /// <returns>Template stream if any.</returns>
        protected virtual Stream GetDefaultTemplate()
        {
            // Call this only when StreamName is not null. LoadTemplate checks that before calling.
            // A missing resource raises a producer exception that names the assembly.
            Stream s = GetType().Assembly.GetManifestResourceStream(StreamName);
            if (s == null)
            {
                throw new CodeFluentMsBuildProducerException(SR.GetString("cannotFindResource2", StreamName, GetType().Assembly.FullName));
            }
            return s;
        }

        /// <summary>
        /// Loads the producer template.
        /// </summary>
        protected virtual void LoadTemplate()
        {
            if (Template == null)
            {
                return;
            }

            // An explicit FilePath always takes precedence over the embedded template.
            if (this.FilePath != null)
            {
                Template.Load(this.FilePath, this.TemplateOptions);
            }
            else
            {
                if (StreamName == null)
                {
                    throw new CodeFluentMsBuildProducerException(SR.GetString("missingMsBuildFilePath"));
                }
                using (Stream templateStream = GetDefaultTemplate())
                {
                    Template.Load(templateStream, this.TemplateOptions);
                    // The template's FilePath is set to the resource name so the comment added in
                    // OnTemplateTypeCreate still shows where the template came from.
                    Template.FilePath = StreamName;
                }
            }
        }

        /// <summary>
        /// Gets the template context.
        /// </summary>
        /// <returns>Context dictionnary.</returns>
        private IDictionary GetContext()
        {
            Hashtable context = new Hashtable();
            context.Add("Project", this.Producer.Project);
            context.Add("Producer", this);
            return context;
        }

        /// <summary>
        /// Gets the msbuild content.
        /// </summary>
        /// <value>Content  value.</value>
        [Browsable(false)]
        public string ProjectContent
        {
            get
            {
                // Each read rebuilds and reruns the template, so this costs a full generation.
                // Produce uses it only to show the generated text when loading fails.
                Template.Build();
                using (StringWriter writer = new StringWriter())
                {
                    Template.Run(writer, GetContext());
                    return writer.ToString();
                }
            }
        }

		/// <summary>
		/// Performs the producer operations.
		/// </summary>
		public override void Produce()
		{
			base.Produce();

            RaiseParameterValue("Target", Target);
            RaiseParameterValue("FilePath", FilePath);
            RaiseParameterValue("LoggerParameters", LoggerParameters);
            RaiseParameterValue("LoggerVerbosity", LoggerVerbosity);

            List<string> targets = new List<string>();
            // A null or empty Target produces an empty array, and MSBuild then builds the
            // project's default targets.
            if (!string.IsNullOrEmpty(Target))
            {
                targets.Add(Target);
            }

            // The template is built outside the try block, so template compilation errors pass
            // through unchanged and are not reported as an invalid project.
            this.Template.Build();

            try
            {
                if (ProjectPath != null)
                {
                    // The directory and write access are set up before the file is opened for
                    // writing, so the writer can create or overwrite the file.
                    CreateFileDirectory(ProjectPath, this);
                    // Project file may be protected
                    PathUnprotect(ProjectPath, this);

                    // The writer is disposed before Load so that the full content is flushed to
                    // disk before MSBuild reads it.
                    using (StreamWriter writer = new StreamWriter(ProjectPath))
                    {
                        Template.Run(writer, GetContext());
                    }
                    MsBuildProject.Load(ProjectPath);
                }
                else
                {
                    // Without a ProjectPath, the project text is kept in memory and never written
                    // to disk.
                    using (StringWriter writer = new StringWriter())
                    {
                        Template.Run(writer, GetContext());

                        using (StringReader reader = new StringReader(writer.ToString()))
                        {
                            MsBuildProject.Load(reader);
                        }
                    }
                }
            } 
            catch (InvalidProjectFileException e)
            {
                if (ProjectPath != null)
                {
                    throw new CodeFluentMsBuildProducerException(SR.GetString("msBuildInvalid2", ProjectPath), e);
                }
                else
                {
                    // The message includes the generated text, which ProjectContent produces by
                    // running the template again.
                    throw new CodeFluentMsBuildProducerException(SR.GetString("msBuildInvalid", ProjectContent), e);
                }
            }

            // A false result means a build error was logged. The first captured error is thrown;
            // if none was captured, a generic failure is reported.
            if (!MsBuildEngine.BuildProject(MsBuildProject, targets.ToArray()))
            {
                if (_logger.Exception != null)
                {
                    throw _logger.Exception;
                }
                else
                {
                    throw new CodeFluentMsBuildProducerException(SR.GetString("msBuildFailed"));
                }
            }
		}

        /// <summary>
        /// Create a template producing included CodeModel.
        /// </summary>
        /// <returns>Template instance.</returns>
        protected virtual Template CreateTemplate()
        {
            // The producer's own type is passed as the template parameter, so template code can
            // reach its properties through "Producer".
            Template template = SimpleTemplateProducer.CreateTemplate(this.GetType(), new TypeCreateHandler(OnTemplateTypeCreate));
            template.AddParameterDirective("Producer", GetType());
            template.AddReferenceDirective(typeof(CodeDomBaseProducer));
            return template;
        }

        /// <summary>
        /// Handles the CreateType event of the template control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="CodeFluent.Model.Common.Templating.TypeCreateEventArgs"/> instance containing the event data.</param>
        protected virtual void OnTemplateTypeCreate(Object sender, TypeCreateEventArgs e)
        {
            Template t = (Template)sender;
            // Each generated type records its template source as a code comment. For the embedded
            // template this is the resource name.
            e.Type.Comments.Add(new CodeCommentStatement("FilePath:" + t.FilePath));
        }

        /// <summary>
        /// Gets template.
        /// </summary>
        /// <value>Template value.</value>
        [Browsable(false)]
        public Template Template
        {
            get
            {
                if (_template == null)
                {
                    // _template is assigned before LoadTemplate runs. LoadTemplate reads the
                    // Template property, so reversing this order would create a new template on
                    // every access.
                    _template = CreateTemplate();
                    LoadTemplate();
                }
                return _template;
            }
        }

        /// <summary>
        /// Gets the project path.
        /// </summary>
        [Browsable(false)]
        public virtual string ProjectPath
        {
            get { return null; }
        }

        /// <summary>
        /// Gets logger parameters.
        /// </summary>
        /// <value>Logger parameters value.</value>
        [ModelLevel(ModelLevel.Complete)]
        [DisplayName("Logger Parameters")]
        [Category("Production")]
        [Description("Defines MsBuild logger parameters.")]
        [DefaultValue(null)]
        public virtual string LoggerParameters
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "loggerParameters", (string)null);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "loggerParameters", value);
                // The running logger is updated along with the stored attribute so that a change
                // applies without reconfiguration.
                _logger.Parameters = value;
            }
        }

        /// <summary>
        /// Gets logger verbosity.
        /// </summary>
        /// <value>Logger verbosity value.</value>
        [ModelLevel(ModelLevel.Complete)]
        [DisplayName("Logger Verbosity")]
        [Category("Production")]
        [Description("Defines MsBuild logger verbosity.")]
        [DefaultValue(LoggerVerbosity.Normal)]
        public virtual LoggerVerbosity LoggerVerbosity
        {
            get
            {
                // An absent attribute yields Normal.
                return XmlUtilities.GetAttribute(Element, "loggerVerbosity", LoggerVerbosity.Normal);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "loggerVerbosity", value.ToString());
                _logger.Verbosity = value;
            }
        }

        /// <summary>
        /// This class implements a logger that receives events from the project loading and building.
        /// </summary>
        private class ProducerLogger : Microsoft.Build.Utilities.Logger
        {
            private MsBuildProducer _producer;
            private Exception _exception;

            /// <summary>
            /// Initializes a new instance of the producer logger.
            /// </summary>
            /// <param name="producer">Associated producer instance.</param>
            public ProducerLogger(MsBuildProducer producer)
            {
                _producer = producer;
            }

            /// <summary>
            /// Gets the associated exception if any.
            /// </summary>
            public Exception Exception
            {
                get
                {
                    return _exception;
                }
            }

            /// <summary>
            /// Initializing the logger with the event sources.
            /// </summary>
            /// <param name="eventSource">Event source.</param>
            public override void Initialize(IEventSource eventSource)
            {
                eventSource.AnyEventRaised += new AnyEventHandler(OnAnyEventRaised);
            }

            /// <summary>
            /// Associates any event handler.
            /// </summary>
            /// <param name="sender">Source sender.</param>
            /// <param name="e">Build event.</param>
            private void OnAnyEventRaised(object sender, BuildEventArgs e)
            {
                if (e is BuildErrorEventArgs)
                {
                    BuildErrorEventArgs be = (BuildErrorEventArgs)e;
                    // Only the first error is kept. Later errors in the same build are not
                    // reported.
                    if (_exception == null)
                    {
                        // Check for missing config file for the correct MsBuild 2.0 provider
                        if (be.Code == "MSB4127")
                        {
                            // Error code MSB4127 gets an extra hint about redirecting the MSBuild
                            // assembly version in the host configuration.
                            _exception = new CodeFluentMsBuildProducerException(FormatErrorEvent(be) + " The [host].exe.config file needs to declare an assembly redirect from MsBuild 2.0 to MsBuild 3.5.");
                        }
                        else
                        {
                            _exception = new CodeFluentMsBuildProducerException(FormatErrorEvent(be));
                        }
                    }
                }
                else if (e is BuildWarningEventArgs)
                {
                    // Warnings do not fail production. They are forwarded as warning events tagged
                    // with the producer's type name.
                    _producer.RaiseProduction(_producer, ProductionEventArgs.CreateWarningEvent(FormatWarningEvent((BuildWarningEventArgs)e), _producer.GetType().Name));
                }
                else
                {
                    // All other events, including build start and finish, are forwarded as MsBuild
                    // messages.
                    _producer.RaiseProduction(_producer, new ProductionEventArgs(ProductionEventType.MsBuild, "message", e.Message));
                }
            }
        }
    }
}
