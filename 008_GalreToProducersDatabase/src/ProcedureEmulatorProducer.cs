using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections;
using System.IO;
using System.Xml;
using GalreTo.Model;
using GalreTo.Model.Common.Templating;
using GalreTo.Runtime.Utilities;
using GalreTo.Producers.Database.Resources;
using GalreTo.Producers.CodeDom;
using GalreTo.Model.Common;
using GalreTo.Model.Design;
using System.Reflection;
using GalreTo.Runtime;

namespace GalreTo.Producers.Database
{
	/// <summary>
	/// Implements the ProcedureEmulator producer in CodeFluent Entities.
	/// </summary>
	[Producer("http://www.sytara.com/codefluent/producers.pep/2009/1", "cfpep")]
	public class ProcedureEmulatorProducer : CodeDomBaseProducer
	{
		/// <summary>
		/// Built lazily by the Template property; null until first read, then created and loaded
		/// once for the life of this instance.
		/// </summary>
		private Template _template;
		private DatabaseProducer _databaseProducer;
		private string _outputName;
		private string _fileExtension = ".cs";

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcedureEmulatorProducer"/> class.
		/// </summary>
		public ProcedureEmulatorProducer(DatabaseProducer databaseProducer)
		{
			if (databaseProducer == null)
				throw new ArgumentNullException("databaseProducer");
			_databaseProducer = databaseProducer;
		}

		/// <summary>
		/// Gets the version of the runtime environment, or an empty string when the environment version is disabled.
		/// </summary>
		public string EnvironmentVersion
		{
			get
			{
				// Both the flag test and its mask must match, so setting the disable flag makes
				// the template see an empty version string rather than the runtime one.
				if ((_databaseProducer.ProductionFlags & ProductionFlags.DisableProcedureEmilatorEnvironmentVersion) == ProductionFlags.DisableProcedureEmilatorEnvironmentVersion)
					return string.Empty;
				return System.Environment.Version.ToString();
			}
		}

		/// <summary>
		/// Raises a production event.
		/// </summary>
		/// <param name="sender">Element source.</param>
		/// <param name="e">Event arguments.</param>
		public override void RaiseProduction(object sender, ProductionEventArgs e)
		{
			OnProduction(sender, e);
		}

		/// <summary>
		/// Handles when a child object produce a production event.
		/// </summary>
		/// <param name="sender">The child object.</param>
		/// <param name="e">event argument</param>
		protected override void OnProduction(object sender, ProductionEventArgs e)
		{
			_databaseProducer.OnProduction(sender, e);
		}

		/// <summary>
		/// Gets the name that identifies the template stream.
		/// </summary>
		/// <returns>The template resource name.</returns>
		protected virtual string GetStreamName()
		{
			return SimpleTemplateProducer.GetStreamName(this.GetType(), _fileExtension);
		}

		/// <summary>
		/// Gets the default template stream.
		/// </summary>
		/// <returns>The embedded template resource stream.</returns>
		protected virtual Stream GetDefaultTemplate()
		{
			string resourceName = GetStreamName();
			Assembly assembly = this.GetType().Assembly;
			Stream stream = assembly.GetManifestResourceStream(resourceName);
			if (stream == null)
				throw new CodeFluentCodeDomProducerException(SR.GetString("cannotFindResource", resourceName, this.GetType().Assembly.FullName));
			return stream;
		}

		/// <summary>
		/// Loads the template.
		/// </summary>
		protected virtual void LoadTemplate()
		{
			// Reading Template here would recurse if the field were still null, but LoadTemplate
			// is only reached from the getter after _template is assigned, so this guard passes
			// there.
			if (Template == null)
				return;
			using (Stream stream = GetDefaultTemplate())
			{
				Template.Load(stream, TemplateOptions.Default | TemplateOptions.Silent);
				Template.FilePath = GetStreamName();
			}
		}

		/// <summary>
		/// Called when a type request is done before the code generation.
		/// </summary>
		/// <param name="sender">The template.</param>
		/// <param name="e">The event args.</param>
		protected virtual void OnTemplateTypeCreate(object sender, TypeCreateEventArgs e)
		{
			Template template = (Template)sender;
			e.Type.Comments.Add(new CodeCommentStatement("FilePath:" + template.FilePath));
		}

		/// <summary>
		/// Creates the template.
		/// </summary>
		protected virtual Template CreateTemplate()
		{
			Template template = SimpleTemplateProducer.CreateTemplate(this.GetType(), OnTemplateTypeCreate);
			template.AddReferenceDirective(typeof(BaseProducer));
			template.AddParameterDirective("DatabaseProducer", typeof(DatabaseProducer).AssemblyQualifiedName);
			template.AddParameterDirective("EmulatorProducer", this.GetType().FullName);
			return template;
		}

		/// <summary>
		/// Begins the production.
		/// </summary>
		public override void Produce()
		{
			// Reading Template forces creation and loading before Build, so the template file path
			// is reported even when this is the first access.
			RaiseParameterValue("Template", Template.FilePath);
			Template.Build();

			Hashtable dic = new Hashtable();
			dic.Add("Project", _databaseProducer.Project);
			dic.Add("DatabaseProducer", _databaseProducer);
			dic.Add("EmulatorProducer", this);

			// TargetPath is the generated .cs file, not the compiled assembly; OutputName gives
			// the assembly path.
			string path = TargetPath;
			CreateFileDirectory(path, this);
			// The directory must exist and the file be unprotected before the writer opens it, or
			// a read-only leftover from an earlier run makes the open fail.
			PathUnprotect(path, this);

			try
			{
				// Retries around sharing violations; the writer is opened inside the delegate so
				// each retry gets a fresh handle.
				IOUtilities.WrapSharingViolations(delegate()
				{
					using (StreamWriter stream = new StreamWriter(path))
					{
						Template.Run(stream, dic);
					}
				});
			}
			catch (Exception ex)
			{
				// A sharing violation that persists is replaced by a runtime exception naming the
				// path; anything else is rethrown with its original stack.
				GalreToRuntimeException cfex = IOUtilities.GetSharingViolationException(path, ex);
				if (cfex == null)
					throw;
				else
					throw cfex;
			}

			// The file is only reported and registered when it is really on disk, so a template
			// run that produced nothing leaves the generated file lists untouched.
			if (File.Exists(path))
			{
				OnProduction(this, ProductionEventArgs.CreateFileWriteEvent(path, this.GetType().FullName));
				AddToGeneratedFiles(path);
				AddFileName(path);
			}

			// References are added after the source is written and before compilation, because
			// CompileAssembly needs both the source file and the references.
			AddCompilationReferences();
			AddReferencedAssembly(GetRuntimeDatabaseDllPath());
			CompileAssembly();
		}

		/// <summary>
		/// Gets or sets the output assembly version.
		/// </summary>
		public virtual Version OutputAssemblyVersion
		{
			get
			{
				string strVersion = XmlUtilities.GetAttribute<string>(Element, "outputAssemblyVersion", "1.0.0.0");
				return new Version(strVersion);
			}
			set
			{
				if (value == null)
					XmlUtilities.SetAttribute(Element, "outputAssemblyVersion", null);
				else
					XmlUtilities.SetAttribute(Element, "outputAssemblyVersion", value.ToString());
			}
		}

		/// <summary>
		/// Gets or sets the output assembly file version.
		/// </summary>
		public virtual Version OutputAssemblyFileVersion
		{
			get
			{
				string strVersion = XmlUtilities.GetAttribute<string>(Element, "outputAssemblyFileVersion", OutputAssemblyVersion.ToString());
				return new Version(strVersion);
			}
			set
			{
				if (value == null)
					XmlUtilities.SetAttribute(Element, "outputAssemblyFileVersion", null);
				else
					XmlUtilities.SetAttribute(Element, "outputAssemblyFileVersion", value.ToString());
			}
		}

		/// <summary>
		/// Gets or sets the output assembly informational version.
		/// </summary>
		public virtual Version OutputAssemblyInformationalVersion
		{
			get
			{
				// Defaults to the model version; a value that Version cannot parse throws here.
				string strVersion = XmlUtilities.GetAttribute<string>(Element, "outputAssemblyInformationalVersion", Project.ModelVersion.ToString());
				return new Version(strVersion);
			}
			set
			{
				if (value == null)
					XmlUtilities.SetAttribute(Element, "outputAssemblyInformationalVersion", null);
				else
					XmlUtilities.SetAttribute(Element, "outputAssemblyInformationalVersion", value.ToString());
			}
		}

		/// <summary>
		/// Gets the target path for the procedure emulator.
		/// </summary>
		public virtual string TargetPath
		{
			get
			{
				return Path.Combine(_databaseProducer.FullTargetDirectory, "ProcedureEmulator" + _fileExtension);
			}
		}

		/// <summary>
		/// Gets whether the output file must be compiled or not.
		/// </summary>
		public override bool MustCompile
		{
			get
			{
				// Always true; the setter ignores assignments so the emulator assembly is always
				// compiled.
				return true;
			}
			set
			{
			}
		}

		/// <summary>
		/// Gets or sets the name of the output assembly.
		/// </summary>
		public virtual string OutputAssemblyName
		{
			get
			{
				string outputName = XmlUtilities.GetAttribute<string>(Element, "outputName", null);
				if (outputName == null)
					outputName = "{0}.Data.{1}Provider.dll";
				return string.Format(Project.Culture, outputName, Project.DefaultNamespace, _databaseProducer.EmulatorName);
			}
			set
			{
				XmlUtilities.SetAttribute(Element, "outputName", value);
			}
		}

		/// <summary>
		/// Gets or sets the name of the target output.
		/// </summary>
		public override string OutputName
		{
			get
			{
				// Without an explicit value the assembly sits beside the generated source in the
				// database producer's target directory.
				if (_outputName == null)
					return Path.Combine(_databaseProducer.FullTargetDirectory, OutputAssemblyName);
				else
					return _outputName;
			}
			set
			{
				_outputName = value;
			}
		}

		/// <summary>
		/// Gets the template.
		/// </summary>
		public Template Template
		{
			get
			{
				if (_template == null)
				{
					_template = CreateTemplate();
					LoadTemplate();
				}
				return _template;
			}
		}

		/// <summary>
		/// Gets the preferred prefix for the Xml namespace.
		/// </summary>
		protected override string PreferredPrefix
		{
			get
			{
				return "cfpep";
			}
		}

		/// <summary>
		/// Gets the Xml namespace Uri.
		/// </summary>
		protected override string NamespaceUri
		{
			get
			{
				return "http://www.sytara.com/codefluent/producers.pep/2009/1";
			}
		}
	}
}
