/*
 * Builds a multi-project solution from a starter-wizard configuration and adds code-generation
 * producers to a new model project. Initialize reads the wizard context parameters, takes the
 * default namespace from the solution name, and resolves the solution and project directories.
 * Create throws until Initialize succeeds. It then adds the Visual Studio projects, the model
 * project from a template, and the persistence, model and UI producers, saves the package and adds
 * references to the client project. Names and directories come from DefaultNamespace plus fixed
 * suffixes, and most are cached on first read. Progress and skipped steps go through the Creating
 * event, and most other failures through message boxes.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;

using EnvDTE;
using EnvDTE80;

using Microsoft.Win32;
using VSLangProj;

using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Database.Management.SqlServer;
using GalreTo.Model;
using GalreTo.Model.Packaging;
using GalreTo.Model.Common.Packaging;
using GalreTo.Model.Code;
using GalreTo.Model.Design;
using GalreTo.Modeler.Package;
using GalreTo.Producers.CodeDom;
using GalreTo.Producers.ServiceModel;
using GalreTo.Modeler;
using GalreTo.Modeler.Utilities;

using GalreTo.Modeler.Diagnostics;
using GalreTo.Runtime;

using Project = EnvDTE.Project;
using Property = EnvDTE.Property;
using SubProducer = GalreTo.Model.SubProducer;

namespace GalreTo.Modeler.Package.Design
{
    /// <summary>
    /// Holds the context captured by Initialize and lazily computed paths; the cached directory
    /// fields are only ever filled, never cleared, so one instance serves one Initialize and Create
    /// sequence.
    /// </summary>
    public class StarterWizardSolutionCreator
    {
        /// <summary>
        /// Template archive names are looked up through Solution2.GetProjectTemplate together with
        /// the language name taken from config.LanguageType; the class library archive serves both
        /// the business model project and the smart-client proxy project.
        /// </summary>
        private const string ClassLibraryTemplateName = "ClassLibrary.zip";
        private const string WpfTemplateName = "WPFApplication.zip";
        private const string WinFormsTemplateName = "WindowsApplication.zip";
        private const string WebFormsTemplateName = "WebApplicationProject.zip";
        private const string SilverlightTemplateName = "SilverlightProject.zip";
        /// <summary>
        /// Used for the proxy project of the Ria architecture group in place of the plain class
        /// library archive.
        /// </summary>
        private const string SilverlighClassLibraryTemplateName = "SilverlightClassLibrary.zip";
        /// <summary>
        /// Chosen by GetWebFormsTemplatePath when the DTE major version is not 9: the 40 archive
        /// for a target framework of major 4 or more, this one otherwise, including when no
        /// framework version was passed.
        /// </summary>
        private const string WebForms20TemplateName = "WebApplicationProject20.zip";
        private const string WebForms40TemplateName = "WebApplicationProject40.zip";
        /// <summary>
        /// The MVC archives are looked up directly inside try blocks in CreateVisualStudioProjects
        /// rather than through GetProjectTemplatePath, so a failure becomes a "[SKIP]" progress
        /// message instead of an error box.
        /// </summary>
        private const string Mvc2TemplateName = "MvcWebApplicationProjectTemplatev2.0.cs.zip";
        private const string Mvc3TemplateName = "MvcWebApplicationProjectTemplatev3.01.cs.zip";
        /// <summary>
        /// MVC 4 tries the 4.1 archive first and falls back to this 4.0 archive only when the first
        /// attempt throws.
        /// </summary>
        private const string Mvc40TemplateName = "MvcWebApplicationProjectTemplatev4.0.cshtml.zip";
        private const string Mvc41TemplateName = "MvcWebApplicationProjectTemplatev4.1.cshtml.zip";
        /// <summary>
        /// Database template archive, looked up by name and language only when the DTE major
        /// version is 9.
        /// </summary>
        private const string DatabaseTemplateName = "SqlServerLib.zip";

        /// <summary>
        /// Paths relative to the Visual Studio root found by walking up from the devenv directory;
        /// GetPersistenceTemplatePath uses the SSDT path for major versions 11 and above and the
        /// 2008 path for the remaining non-9 versions.
        /// </summary>
        private const string SqlServer2005ProjectTemplatePath = @"VSTSDB\ProjectItems\SQL Server 2005\SQL Server 2005.vstemplate";
        private const string SqlServer2008ProjectTemplatePath = @"VSTSDB\ProjectItems\SQL Server 2008\SQL Server 2008.vstemplate";
        private const string Vs2012SqlServerProjectTemplatePath = @"Common7\IDE\Extensions\Microsoft\SQLDB\ProjectItems\SSDT.vstemplate";

        /// <summary>
        /// Appended to DefaultNamespace to name satellite projects and their folders under the
        /// solution directory; with namespace Acme they give Acme.Persistence, Acme.Model,
        /// Acme.Proxy and Acme.Client.
        /// </summary>
        private const string PersistenceSuffix = ".Persistence";
        private const string ModelSuffix = ".Model";
        private const string ScomSuffix = ".Proxy";
        private const string ClientSuffix = ".Client";

        /// <summary>
        /// Filled by Initialize from the context parameters; _targetProjectName and
        /// _targetProjectDirectory are rewritten there so the business class library lands at
        /// &lt;solution directory&gt;\&lt;DefaultNamespace&gt;.
        /// </summary>
        private DTE _dte;
        private string _wizardTypeString;
        private string _targetProjectName;
        private string _targetProjectDirectory;
        private string _devenvDirectory;
        private bool _isExclusive;
        private string _targetSolutionName;
        private bool _isSilent;
        /// <summary>
        /// Both stay null unless an eighth context parameter is present; the Version is set only
        /// when that string parses, and AddSatelliteProjects may raise both to 4.0 for MVC 3 and 4.
        /// </summary>
        private string _frameworkVersionString;
        private Version _frameworkVersion;

        /// <summary>
        /// Shortcut for an error box without exception detail.
        /// </summary>
        protected void ShowMessage(string text)
        {
            ShowMessage(text, null);
        }

        /// <summary>
        /// Appends every message in the exception chain, as returned by GetAllMessages, after a
        /// space, then shows a modal error box owned by Owner with ErrorBoxTitle as caption; being
        /// virtual, a subclass can replace the box.
        /// </summary>
        protected virtual void ShowMessage(string text, Exception e)
        {
            if (e != null)
            {
                text += " " + GalreToRuntimeException.GetAllMessages(e);
            }

            MessageBox.Show(Owner, text, ErrorBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Caption used by ShowMessage; Owner, below, is set by Initialize from its window
        /// argument.
        /// </summary>
        public string ErrorBoxTitle { get; set; }

        public IWin32Window Owner { get; set; }

        /// <summary>
        /// Set only at the end of a successful Initialize; Create throws InvalidOperationException
        /// while it is false.
        /// </summary>
        public bool IsInitialized { get; set; }

        /// <summary>
        /// Root of every generated name: Initialize copies the solution name here and into the
        /// business project name, so that project, its folder and every suffixed satellite share
        /// it.
        /// </summary>
        public string DefaultNamespace { get; set; }

        /// <summary>
        /// Initializes the solution creator instance with given parameters.
        /// </summary>
        /// <param name="contextParams">Solution creation parameters</param>
        public virtual DialogResult Initialize(object application, IWin32Window hwndOwner, object[] contextParams, object[] customParams)
        {
            // application must be a DTE automation object; a null argument throws
            // ArgumentNullException and any other object type throws InvalidOperationException.
            if (application == null)
            {
                throw new ArgumentNullException("application");
            }

            _dte = application as DTE;
            if (_dte == null)
            {
                throw new InvalidOperationException();
            }

            Owner = hwndOwner;

            // Solution's parameters
            _wizardTypeString = (string)contextParams[0];
            // Slots 0 to 6 of contextParams are cast without length or type checks, so the array
            // must hold at least seven entries of the types cast here; a slot of another type
            // throws InvalidCastException.
            _targetProjectName = (string)contextParams[1];
            _targetProjectDirectory = (string)contextParams[2];
            _devenvDirectory = (string)contextParams[3];
            _isExclusive = (bool)contextParams[4];
            _targetSolutionName = (string)contextParams[5];
            _isSilent = (bool)contextParams[6];

            // Optional additional item
            if (contextParams.Length >= 8)
            {
                // The eighth slot is optional and may be null or a non-string; "4.5" parses to
                // major 4, while a string such as "4.x" throws FormatException, which is swallowed
                // so _frameworkVersion stays null and the raw string is kept for tracing.
                _frameworkVersionString = contextParams[7] as string;
                if (_frameworkVersionString != null)
                {
                    try
                    {
                        _frameworkVersion = new Version(_frameworkVersionString);
                    }
                    catch (FormatException)
                    {
                        // ignore
                    }
                }
            }

            // The solution name becomes the default namespace; an empty one means the item was
            // used to add a project rather than create a solution, and the wizard answers Cancel.
            DefaultNamespace = _targetSolutionName;

            if (string.IsNullOrEmpty(DefaultNamespace))
            {
                FormUtilities.ShowMessage(hwndOwner,
                 "The selected item can only be used to create a new solution, not a new project.");
                return DialogResult.Cancel;
            }
            else if (!ConvertUtilities.IsValidNamespaceIdentifier(DefaultNamespace))
            {
                // The name must be a valid namespace identifier because it prefixes every
                // generated namespace and project name.
                FormUtilities.ShowMessage(hwndOwner,
                 "The solution name created by this wizard will be used as the CodeFluent Entities project default namespace. Please specify a valid .NET namespace identifier.");
                return DialogResult.Cancel;
            }
            // The business class library takes the namespace as its name, replacing the project
            // name passed in slot 1.
            _targetProjectName = DefaultNamespace;
            

            // When the DTE major version is not 9, the directory from slot 2 is itself the
            // solution directory; for version 9, TargetSolutionDirectory instead derives it by
            // dropping the last segment of that path.
            if (!IsVs2008)
            {
                _targetSolutionDirectory = _targetProjectDirectory;
            }

            // Reading TargetSolutionDirectory also caches it; an empty result aborts with an
            // exception rather than a Cancel result.
            if (string.IsNullOrEmpty(TargetSolutionDirectory))
            {
                throw new GalreToModelerException("Target solution directory could not be determined.");
            }

            // The project directory is rebuilt beneath the solution directory: with slot 2
            // "C:\Src\Acme", solution "Acme" and major version 10, the solution directory stays
            // "C:\Src\Acme" and the business library goes to "C:\Src\Acme\Acme".
            try
            {
                _targetProjectDirectory = Path.Combine(TargetSolutionDirectory, _targetProjectName);
            }
            catch // Path.Combine may fail
            {
                FormUtilities.ShowMessage(hwndOwner,
 "The selected item can only be used to create a new solution, not a new project.");
                return DialogResult.Cancel;
            }

            // Marks the instance ready for Create; the trace lines that follow only log the
            // resolved context.
            IsInitialized = true;

            Tracer.TraceRanges.Trace(TraceLevel.Management, "Clear tasks");
            Tracer.TraceRanges.Trace(TraceLevel.Management, "StarterWizardSolutionCreator.Initialize: ContextParams");
            Tracer.TraceRanges.Trace(TraceLevel.Management, " WizardType=" + _wizardTypeString);
            Tracer.TraceRanges.Trace(TraceLevel.Management, " TargetProjectName=" + _targetProjectName);
            Tracer.TraceRanges.Trace(TraceLevel.Management, " TargetProjectDirectory=" + _targetProjectDirectory);
            Tracer.TraceRanges.Trace(TraceLevel.Management, " DevenvDirectory=" + _devenvDirectory);
            Tracer.TraceRanges.Trace(TraceLevel.Management, " IsExlusive=" + _isExclusive);
            Tracer.TraceRanges.Trace(TraceLevel.Management, " TargetSolutionName=" + _targetSolutionName);
            Tracer.TraceRanges.Trace(TraceLevel.Management, " IsSilent=" + _isSilent);
            Tracer.TraceRanges.Trace(TraceLevel.Management, " FrameworkVersion=" + _frameworkVersionString);
            return DialogResult.OK;
        }

        /// <summary>
        /// Node of the model project, set by Create after the model template is added; it stays
        /// null before that, or when the added project's Object is not of this type.
        /// </summary>
        public CfxProjectNode ProjectNode { get; private set; }

        /// <summary>
        /// Wraps the text in DoWorkEventArgs as its Argument, so subscribers read the message from
        /// e.Argument.
        /// </summary>
        protected void OnCreating(string message)
        {
            OnCreating(this, new DoWorkEventArgs(message));
        }

        /// <summary>
        /// Traces each message, then raises Creating; the handler is copied to a local first so an
        /// unsubscribe between the null check and the call cannot lead to a null invocation.
        /// </summary>
        protected virtual void OnCreating(object sender, DoWorkEventArgs e)
        {
            Tracer.TraceRanges.Trace(TraceLevel.Management, "OnCreating:" + e.Argument);
            EventHandler<DoWorkEventArgs> handler = Creating;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        /// <summary>
        /// Raised for every creation step; messages beginning with "[SKIP]" mark MVC templates that
        /// failed and unknown persistence types whose producer was not added.
        /// </summary>
        public event EventHandler<DoWorkEventArgs> Creating;

        public StarterWizard Wizard { get; private set; }

        /// <summary>
        /// A wizard is required; null throws before any state is set.
        /// </summary>
        public StarterWizardSolutionCreator(StarterWizard wizard)
        {
            if (wizard == null)
            {
                throw new ArgumentNullException("wizard");
            }
            Wizard = wizard;
        }

        /// <summary>
        /// Runs the steps in a fixed order. Visual Studio projects come first, so their folders and
        /// project files already exist when producers locate them through GetTargetProjectFilePath.
        /// The model project follows, then the producers, the package save and the client
        /// references.
        /// </summary>
        public virtual bool Create(StarterWizardConfiguration config)
        {
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }

            if (!IsInitialized)
            {
                throw new InvalidOperationException();
            }

            // The DTE solution is cast to Solution2, which provides GetProjectTemplate and
            // AddFromTemplate with the signatures used throughout.
            Solution2 solution = (Solution2)_dte.Solution;

            // False here only means the business class library template lookup failed; other
            // missing templates show a message and creation continues.
            if (!CreateVisualStudioProjects(solution, config))
            {
                return false;
            }

            string targetModelProjectName = ModelProjectName;

            OnCreating("Creating a CodeFluent Entities project '" + targetModelProjectName + "'.");

            // The model template file name comes from the configuration and is joined to the
            // registry-based template directory, whose first read throws when the registry entry
            // is missing.
            string templatePath = Path.Combine(CodeFluentTemplateDirectory, config.Model.FileName);
            if (!IOUtilities.FileExists(templatePath))
            {
                // Returning false here leaves the Visual Studio projects already added in the
                // solution.
                ShowMessage("Could not find '" + templatePath + "' template. Wizard cannot complete.");
                return false;
            }

            // Added into TargetModelDirectory under ModelProjectName, with the exclusive flag
            // false; with namespace Acme this is folder <solution>\Acme.Model and project
            // Acme.Model.
            Project modelProject = solution.AddFromTemplate(templatePath, TargetModelDirectory, targetModelProjectName, false);
            if (modelProject == null) return false;

            // Producers are attached to the package project reached through this node, so a
            // missing node, package or project stops creation with false.
            ProjectNode = modelProject.Object as CfxProjectNode;
            if (ProjectNode == null || ProjectNode.Package == null || ProjectNode.Package.Project == null)
            {
                return false;
            }

            // The delegates passed here carry the producer setup, the package save and the client
            // reference setup; Save comes after AddSatelliteProjects so the saved package includes
            // every producer just added.
            ProjectNode.NoSyncDirtySurfaces(delegate()
            {
                ProjectNode.RunWithoutModelPartChanges(delegate()
                {
                    AddSatelliteProjects(solution, config, ProjectNode.Package.Project);

                    Save(ProjectNode.Package.Project);

                    // Client references come last and touch only Visual Studio projects, not the
                    // model package.
                    ConfigureClientProject(solution, config);
                });
            });

            return true;
        }

        /// <summary>
        /// Empty virtual hook; a subclass can override it to run extra steps.
        /// </summary>
        public virtual void OnCompleted()
        {
        }

        /// <summary>
        /// Applies project-wide defaults first (target framework, default connection string), then
        /// adds producers in persistence, model, UI order.
        /// </summary>
        protected virtual void AddSatelliteProjects(Solution2 solution, StarterWizardConfiguration config, GalreTo.Model.Project project)
        {
            if (solution == null)
            {
                throw new ArgumentNullException("solution");
            }

            if (config == null)
            {
                throw new ArgumentNullException("config");
            }

            if (project == null)
            {
                throw new ArgumentNullException("project");
            }

            // For MVC 3 and 4, a passed framework below major 4, such as 3.5, is replaced by 4.0
            // together with its string, while a missing version stays null.
            if (config.Architecture == StarterWizardArchitectureType.WebAspNetMvc3 || config.Architecture == StarterWizardArchitectureType.WebAspNetMvc4)
            {
                if (_frameworkVersion != null && _frameworkVersion.Major < 4)
                {
                    _frameworkVersion = new Version(4, 0);
                    _frameworkVersionString = "4.0";
                }
            }
            // DefaultTargetFramework is written only when the eighth context parameter was present
            // and parsed; otherwise it is not touched.
            if (!string.IsNullOrEmpty(_frameworkVersionString) && _frameworkVersion != null)
            {
                project.DefaultTargetFramework = _frameworkVersionString;
                OnCreating("Setting project target framework: " + project.DefaultTargetFramework);
            }

            // Only the four server databases get a project default connection string; SQL Azure
            // instead receives its connection string on the producer element as
            // onlineConnectionString.
            if (config.PersistenceType == StarterWizardPersistenceType.SqlServer ||
                config.PersistenceType == StarterWizardPersistenceType.Oracle ||
                config.PersistenceType == StarterWizardPersistenceType.MySQL ||
                config.PersistenceType == StarterWizardPersistenceType.PostgreSQL
            )
            {
                project.DefaultConnectionString = config.GetCurrentConnectionString(config.PersistenceType);
            }

            // Build model

            AddPersistenceProducer(project, config);

            AddModelProducers(project, config);

            AddUiProducer(project, config);
        }

        /// <summary>
        /// Writes the whole package of the given model project; Create calls it once, after all
        /// producers are attached.
        /// </summary>
        protected virtual void Save(GalreTo.Model.Project project)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }

            project.Package.Save();
        }

        /// <summary>
        /// Adds the Visual Studio projects the chosen architecture needs; it returns false only
        /// when the business class library template lookup fails, and true otherwise, even if later
        /// projects were skipped.
        /// </summary>
        protected virtual bool CreateVisualStudioProjects(Solution2 solution, StarterWizardConfiguration config)
        {
            if (solution == null)
            {
                throw new ArgumentNullException("solution");
            }

            if (config == null)
            {
                throw new ArgumentNullException("config");
            }

            OnCreating("Creating a Class Library project '" + _targetProjectName + "' for the Business Object Model (BOM).");

            // GetProjectTemplatePath has already shown an error box when this is null, so the
            // method returns without another message.
            string templatePath = GetProjectTemplatePath(solution, ClassLibraryTemplateName, config.LanguageType.ToString());

            if (templatePath == null)
            {
                return false;
            }

            // The business library is the only project added with the exclusive flag set; every
            // later AddFromTemplate call passes false.
            AddTemplateToSolution(solution, templatePath, _targetProjectDirectory, _targetProjectName, true);

            // projectName holds the persistence name here and is overwritten with the proxy name
            // further down.
            string projectName = DefaultNamespace + PersistenceSuffix;

            // Every persistence type other than None gets a database project, including Oracle,
            // MySQL and PostgreSQL, all from the same template chosen by Visual Studio version;
            // GetPersistenceTemplatePath ignores the persistence type.
            if (config.PersistenceType != StarterWizardPersistenceType.None)
            {
                OnCreating("Creating a Database project '" + projectName + "' for the persistence scripts.");

                templatePath = GetPersistenceTemplatePath(solution, config.LanguageType.ToString());

                // The file is checked as well as the path because the non-9 branches build the
                // path from the Visual Studio root without confirming that the template exists.
                if (templatePath == null || !IOUtilities.FileExists(templatePath))
                {
                    ShowMessage("Could not find persistence template for '" + config.LanguageType + "'. Wizard cannot add the persistence project.");
                }
                else
                {
                    AddTemplateToSolution(solution, templatePath, TargetPersistenceDirectory, projectName, false);
                }
            }

            // A separate proxy library is created only when its code is not embedded in the
            // client; the smart-client and Ria branches both use the ".Proxy" name and
            // TargetScomDirectory, and since ArchitectureGroup holds one value at most one of them
            // runs.
            if (config.ArchitectureGroup == StarterWizardArchitectureGroup.SmartClient && !config.MustEmbedScomInClient)
            {
                projectName = DefaultNamespace + ScomSuffix;

                OnCreating("Creating a Class Library project '" + projectName + "' for the Smart-Client Object Model (SCOM).");

                templatePath = GetProjectTemplatePath(solution, ClassLibraryTemplateName, config.LanguageType.ToString());

                if (templatePath == null || !IOUtilities.FileExists(templatePath))
                {
                    ShowMessage("Could not find SCOM template for '" + config.LanguageType + "'. Wizard cannot add the SCOM project.");
                }
                else
                {
                    AddTemplateToSolution(solution, templatePath, TargetScomDirectory, projectName, false);
                }
            }

            if (config.ArchitectureGroup == StarterWizardArchitectureGroup.Ria && !config.MustEmbedScomInClient)
            {
                projectName = DefaultNamespace + ScomSuffix;

                OnCreating("Creating a Silverlight Class Library project '" + projectName + "' for the Silverlight Object Model (SLOM).");

                templatePath = GetProjectTemplatePath(solution, SilverlighClassLibraryTemplateName, config.LanguageType.ToString());

                if (templatePath == null || !IOUtilities.FileExists(templatePath))
                {
                    ShowMessage("Could not find Silverlight template for '" + config.LanguageType + "'. Wizard cannot add the Silverlight project.");
                }
                else
                {
                    AddTemplateToSolution(solution, templatePath, TargetScomDirectory, projectName, false);
                }
            }

            // The configured client name may be empty; on the first call GetClientTargetDirectory
            // defaults it to <namespace>.Client through the ref parameter and caches the directory
            // for every later client lookup.
            string targetClientProjectName = config.ClientProjectName;
            string targetClientProjectDirectory = GetClientTargetDirectory(ref targetClientProjectName);

            if (config.Architecture == StarterWizardArchitectureType.WebAspNetForms)
            {
                OnCreating("Creating an ASP.NET Web Forms project '" + targetClientProjectName + "' for the user interface.");

                // Web Forms and Ajax share the Web Forms template; only the progress text and,
                // later, the UI producer's categoryPath differ.
                templatePath = GetWebFormsTemplatePath(solution, config.LanguageType.ToString());

                if (templatePath == null || !IOUtilities.FileExists(templatePath))
                {
                    ShowMessage("Could not find WebForms template for '" + config.LanguageType + "'. Wizard cannot add the WebForms project.");
                }
                else
                {
                    AddTemplateToSolution(solution, templatePath, targetClientProjectDirectory, targetClientProjectName, false);
                }
            }

            if (config.Architecture == StarterWizardArchitectureType.WebAspNetAjax)
            {
                OnCreating("Creating an ASP.NET Ajax jQuery/jqGrid project '" + targetClientProjectName + "' for the user interface.");

                // Same as WebForms
                templatePath = GetWebFormsTemplatePath(solution, config.LanguageType.ToString());

                if (templatePath == null || !IOUtilities.FileExists(templatePath))
                {
                    ShowMessage("Could not find WebForms template for '" + config.LanguageType + "'. Wizard cannot add the WebForms Ajax project.");
                }
                else
                {
                    AddTemplateToSolution(solution, templatePath, targetClientProjectDirectory, targetClientProjectName, false);
                }
            }

            // A null template path adds nothing and reports nothing; any exception is traced and
            // reported through Creating as a skipped step.
            if (config.Architecture == StarterWizardArchitectureType.WebAspNetMvc2)
            {
                OnCreating("Creating an ASP.NET MVC 2 project '" + targetClientProjectName + "' for the user interface.");

                try
                {
                    templatePath = solution.GetProjectTemplate(Mvc2TemplateName, config.LanguageType.ToString());
                    if (templatePath != null)
                    {
                        solution.AddFromTemplate(templatePath, targetClientProjectDirectory, targetClientProjectName, false);
                    }
                }
                catch (Exception ex)
                {
                    Tracer.TraceRanges.Trace(TraceLevel.Management, "Wizard AddFromTemplate Exception:" + ex);
                    OnCreating("[SKIP] ASP.NET MVC 2 project template was not found or could not be added to solution, project creation was skipped. Error: " + GalreToRuntimeException.GetInterestingExceptionMessage(ex));
                }
            }

            if (config.Architecture == StarterWizardArchitectureType.WebAspNetMvc3)
            {
                OnCreating("Creating an ASP.NET MVC 3 project '" + targetClientProjectName + "' for the user interface.");

                try
                {
                    // The solution node is selected in the solution explorer before each MVC 3 and
                    // MVC 4 template lookup.
                    SelectSolution();
                    templatePath = solution.GetProjectTemplate(Mvc3TemplateName, config.LanguageType.ToString());
                    if (templatePath != null)
                    {
                        solution.AddFromTemplate(templatePath, targetClientProjectDirectory, targetClientProjectName, false);
                    }
                }
                catch (Exception ex)
                {
                    Tracer.TraceRanges.Trace(TraceLevel.Management, "Wizard AddFromTemplate Exception:" + ex);
                    OnCreating("[SKIP] ASP.NET MVC 3 project template was not found or could not be added to solution, project creation was skipped. Error: " + GalreToRuntimeException.GetInterestingExceptionMessage(ex));
                }
            }

            if (config.Architecture == StarterWizardArchitectureType.WebAspNetMvc4)
            {
                OnCreating("Creating an ASP.NET MVC 4 project '" + targetClientProjectName + "' for the user interface.");

                try
                {
                    SelectSolution();
                    templatePath = solution.GetProjectTemplate(Mvc41TemplateName, config.LanguageType.ToString());
                    if (templatePath != null)
                    {
                        solution.AddFromTemplate(templatePath, targetClientProjectDirectory, targetClientProjectName, false);
                    }
                }
                catch (Exception ex)
                {
                    // try v4.0
                    try
                    {
                        // Reached only when the 4.1 attempt threw; the 4.0 archive is tried with
                        // the same directory and name, and a second failure is reported as
                        // skipped.
                        SelectSolution();
                        templatePath = solution.GetProjectTemplate(Mvc40TemplateName, config.LanguageType.ToString());
                        if (templatePath != null)
                        {
                            solution.AddFromTemplate(templatePath, targetClientProjectDirectory, targetClientProjectName, false);
                        }
                    }
                    catch (Exception ex1)
                    {
                        Tracer.TraceRanges.Trace(TraceLevel.Management, "Wizard AddFromTemplate Exception:" + ex);
                        OnCreating("[SKIP] ASP.NET MVC 4 project template was not found or could not be added to solution, project creation was skipped. Error: " + GalreToRuntimeException.GetInterestingExceptionMessage(ex1));
                    }
                }
            }

            // Smart-client and client-server Windows Forms share one template; WPF below does the
            // same for its two variants.
            if (config.Architecture == StarterWizardArchitectureType.SmartClientWinForms ||
                config.Architecture == StarterWizardArchitectureType.ClientServerWinForms)
            {
                OnCreating("Creating a Windows Forms project '" + targetClientProjectName + "' for the user interface.");

                templatePath = GetProjectTemplatePath(solution, WinFormsTemplateName, config.LanguageType.ToString());

                if (templatePath == null || !IOUtilities.FileExists(templatePath))
                {
                    ShowMessage("Could not find WinForms template for '" + config.LanguageType + "'. Wizard cannot add the WinForms project.");
                }
                else
                {
                    AddTemplateToSolution(solution, templatePath, targetClientProjectDirectory, targetClientProjectName, false);
                }
            }

            if (config.Architecture == StarterWizardArchitectureType.SmartClientWpf ||
                config.Architecture == StarterWizardArchitectureType.ClientServerWpf)
            {
                OnCreating("Creating a WPF project '" + targetClientProjectName + "' for the user interface.");

                templatePath = GetProjectTemplatePath(solution, WpfTemplateName, config.LanguageType.ToString());

                if (templatePath == null || !IOUtilities.FileExists(templatePath))
                {
                    ShowMessage("Could not find WPF template for '" + config.LanguageType + "'. Wizard cannot add the WPF project.");
                }
                else
                {
                    AddTemplateToSolution(solution, templatePath, targetClientProjectDirectory, targetClientProjectName, false);
                }
            }

            // Silverlight and both phone architectures get a Silverlight application project; the
            // phone target is applied later through the service sub-producer's
            // silverlightTargetVersion attribute.
            if (config.Architecture == StarterWizardArchitectureType.RiaSilverlight
                || config.Architecture == StarterWizardArchitectureType.RiaWindowsPhone70
                || config.Architecture == StarterWizardArchitectureType.RiaWindowsPhone71
                )
            {
                OnCreating("Creating a Silverlight project '" + targetClientProjectName + "' for the user interface.");

                templatePath = GetProjectTemplatePath(solution, SilverlightTemplateName, config.LanguageType.ToString());

                if (templatePath == null || !IOUtilities.FileExists(templatePath))
                {
                    ShowMessage("Could not find Silverlight template for '" + config.LanguageType + "'. Wizard cannot add the Ria Silverlight project.");
                }
                else
                {
                    AddTemplateToSolution(solution, templatePath, targetClientProjectDirectory, targetClientProjectName, false);
                }
            }


            // No branch above produces a false result, so reaching this point always yields true.
            return true;
        }

        /// <summary>
        /// Walks the top-level nodes of the window whose kind is the constant below and selects
        /// each node whose Object is a Solution; any exception from the window lookup or cast
        /// surfaces inside the MVC try blocks that call it.
        /// </summary>
        private void SelectSolution()
        {
            const string solutionExplorerKind = "{3AE79031-E1BC-11D0-8F78-00A0C9110057}";
            UIHierarchy uiItems = (UIHierarchy)_dte.Windows.Item(solutionExplorerKind).Object;
            foreach (UIHierarchyItem uiItem in uiItems.UIHierarchyItems)
            {
                if (uiItem.Object is EnvDTE.Solution)
                {
                    uiItem.Select(EnvDTE.vsUISelectionType.vsUISelectionTypeSelect);
                }
            }
        }

        /// <summary>
        /// Maps the persistence type to a producer type name and display name, fills a
        /// configuration element, then registers the producer and points it at the persistence
        /// Visual Studio project.
        /// </summary>
        protected virtual void AddPersistenceProducer(GalreTo.Model.Project project, StarterWizardConfiguration config)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }

            if (config == null)
            {
                throw new ArgumentNullException("config");
            }

            // Persistence

            GalreTo.Model.Producer persistenceProducer = new GalreTo.Model.Producer();

            if (config.PersistenceType == StarterWizardPersistenceType.SqlServer)
            {
                OnCreating("Adding SQL Server Producer instance to the CodeFluent Entities project.");

                persistenceProducer.TypeName       = "GalreTo.Producers.SqlServer.SqlServerProducer, GalreTo.Producers.SqlServer";
                persistenceProducer.Name           = "SQL Server Producer";
            }
            else if (config.PersistenceType == StarterWizardPersistenceType.SqlAzure)
            {
                OnCreating("Adding a SQL Azure Producer instance to the CodeFluent Entities project.");

                persistenceProducer.TypeName = "GalreTo.Producers.SqlServer.SqlAzureProducer, GalreTo.Producers.SqlServer";
                persistenceProducer.Name = "SQL Azure Producer";
            }
            else if (config.PersistenceType == StarterWizardPersistenceType.Oracle)
            {
                OnCreating("Adding an Oracle Database Producer instance to the CodeFluent Entities project.");

                persistenceProducer.TypeName = "GalreTo.Producers.Database.Oracle.OracleProducer, GalreTo.Producers.Database";
                persistenceProducer.Name = "Oracle Database Producer";
            }
            else if (config.PersistenceType == StarterWizardPersistenceType.MySQL)
            {
                OnCreating("Adding a MySQL Server Producer instance to the CodeFluent Entities project.");

                persistenceProducer.TypeName = "GalreTo.Producers.MySQL.MySQLProducer, GalreTo.Producers.MySQL";
                persistenceProducer.Name = "MySQL Server Producer";
            }
            else if (config.PersistenceType == StarterWizardPersistenceType.PostgreSQL)
            {
                OnCreating("Adding a PostgreSQL Server Producer instance to the CodeFluent Entities project.");

                persistenceProducer.TypeName = "GalreTo.Producers.PostgreSQL.PostgreSQLProducer, GalreTo.Producers.PostgreSQL";
                persistenceProducer.Name = "PostgreSQL Server Producer";
            }
            else
            {
                // None means no database and returns silently; any other unmatched type is
                // reported as skipped, and in neither case is a producer added.
                if (config.PersistenceType == StarterWizardPersistenceType.None)
                {
                    return;
                }
                OnCreating("[SKIP] Unknown Producer type '" + config.PersistenceType + "', skipping producer creation.");
                return;
            }

            // The configuration element is appended to the producer's own element only after all
            // of its attributes are set.
            XmlElement persistenceProducerElement = persistenceProducer.GetConfigurationElement();

            // SQL Azure writes scripts to the "Local Scripts" and "Online Scripts" subfolders of
            // the persistence directory, producing and running only the online ones against the
            // current connection string; the other types get a plain connectionString.
            if (config.PersistenceType == StarterWizardPersistenceType.SqlAzure)
            {
                // Boolean attributes are written as lowercase "true" and "false" because
                // bool.TrueString and bool.FalseString are capitalised.
                XmlUtilities.SetAttribute(persistenceProducerElement, "produceLocal", bool.FalseString.ToLowerInvariant());
                XmlUtilities.SetAttribute(persistenceProducerElement, "localTargetDirectory", Path.Combine(TargetPersistenceDirectory, "Local Scripts"));
                XmlUtilities.SetAttribute(persistenceProducerElement, "produceOnline", bool.TrueString.ToLowerInvariant());
                XmlUtilities.SetAttribute(persistenceProducerElement, "onlineTargetDirectory", Path.Combine(TargetPersistenceDirectory, "Online Scripts"));
                XmlUtilities.SetAttribute(persistenceProducerElement, "onlineConnectionString", config.GetCurrentConnectionString(config.PersistenceType));
                XmlUtilities.SetAttribute(persistenceProducerElement, "runOnlineScripts", bool.TrueString.ToLowerInvariant());
            }
            else
            {
                XmlUtilities.SetAttribute(persistenceProducerElement, "connectionString", config.GetCurrentConnectionString(config.PersistenceType));
            }

            // For SQL Server and SQL Azure the target version is probed from the live server; when
            // the probe yields null, targetVersion is left unset.
            if (config.PersistenceType == StarterWizardPersistenceType.SqlAzure || config.PersistenceType == StarterWizardPersistenceType.SqlServer)
            {
                // views, functions, stored procedures
                XmlUtilities.SetAttribute(persistenceProducerElement, "produceViews", bool.TrueString.ToLowerInvariant());

                string target = GetSqlServerTargetVersion(config.GetCurrentConnectionString(config.PersistenceType));
                if (target != null)
                {
                    XmlUtilities.SetAttribute(persistenceProducerElement, "targetVersion", target);
                }
            }

            // targetDirectory is stored relative to the model package rather than as the absolute
            // persistence path.
            SetTargetDirectory(project, persistenceProducerElement, TargetPersistenceDirectory);

            NewProducer.SetTargetProjectLayout(persistenceProducer, TargetProjectLayoutOptions.Partial | TargetProjectLayoutOptions.NoStaticFiles);

            persistenceProducer.Element.AppendChild(persistenceProducerElement);

            // SetTargetProject reads producer.Project.Package, so it runs only after the producer
            // has joined project.Producers.
            project.Producers.Add(persistenceProducer);

            // With namespace Acme this matches Acme.Persistence*proj in the persistence folder, or
            // falls back to Acme.Persistence.csproj when the folder is missing or has no match.
            SetTargetProject(persistenceProducer, GetTargetProjectFilePath(TargetPersistenceDirectory, DefaultNamespace + PersistenceSuffix));
        }

        /// <summary>
        /// Builds a Database from the connection string and maps its version flags to a name,
        /// testing the newest first so the highest set flag wins: flags holding Sql2012 and Sql2008
        /// give "Sql2012". None of the five flags gives "Sql2008"; an empty string or any
        /// exception, such as an unreachable server, gives null.
        /// </summary>
        private static string GetSqlServerTargetVersion(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                return null;
            }

            try
            {
                GalreTo.Runtime.Database.Management.SqlServer.Database database = new GalreTo.Runtime.Database.Management.SqlServer.Database(connectionString);

                SqlServerVersion version = database.Version;

                if ((version & SqlServerVersion.Sql2014) == SqlServerVersion.Sql2014)
                {
                    return "Sql2014";
                }

                if ((version & SqlServerVersion.Sql2012) == SqlServerVersion.Sql2012)
                {
                    return "Sql2012";
                }

                if ((version & SqlServerVersion.Sql2008) == SqlServerVersion.Sql2008)
                {
                    return "Sql2008";
                }

                if ((version & SqlServerVersion.Sql2005) == SqlServerVersion.Sql2005)
                {
                    return "Sql2005";
                }

                if ((version & SqlServerVersion.Sql2000) == SqlServerVersion.Sql2000)
                {
                    return "Sql2000";
                }

                return "Sql2008";
            }
            catch
            {
                // no-op
            }

            return null;
        }

        /// <summary>
        /// Converts an absolute project file path into the package's portable relative form before
        /// storing it as the target project; the sub-producer overload below does the same.
        /// </summary>
        private static void SetTargetProject(GalreTo.Model.Producer producer, string path)
        {
            NewProducer.SetTargetProject(producer, producer.Project.Package.GetPortableRelativeDirectoryPath(path));
        }

        private static void SetTargetProject(GalreTo.Model.SubProducer producer, string path)
        {
            NewProducer.SetTargetProject(producer, producer.Project.Package.GetPortableRelativeDirectoryPath(path));
        }

        /// <summary>
        /// Stores path as the element's targetDirectory attribute, relative to the model package.
        /// </summary>
        private static void SetTargetDirectory(GalreTo.Model.Project project, XmlElement element, string path)
        {
            XmlUtilities.SetAttribute(element, "targetDirectory", project.Package.GetPortableRelativeDirectoryPath(path));
        }

        /// <summary>
        /// Adds the business object model producer aimed at the class library, and for Ria,
        /// smart-client and Ajax architectures a service sub-producer beneath it.
        /// </summary>
        protected virtual void AddModelProducers(GalreTo.Model.Project project, StarterWizardConfiguration config)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }

            if (config == null)
            {
                throw new ArgumentNullException("config");
            }

            // Model

            OnCreating("Adding a Business Object Model Producer instance to the CodeFluent Entities project.");

            GalreTo.Model.Producer modelProducer = new GalreTo.Model.Producer();

            // The code generator type is named by the assembly-qualified name of the referenced
            // type, while the other producers here use fixed type strings.
            modelProducer.TypeName = typeof(CodeDomProducer).AssemblyQualifiedName;
            modelProducer.Name     = "BOM Producer";
            XmlElement modelProducerElement = modelProducer.GetConfigurationElement();
            XmlUtilities.SetAttribute(modelProducerElement, "compileWithVisualStudio", bool.TrueString.ToLowerInvariant());

            SetTargetDirectory(project, modelProducerElement, _targetProjectDirectory);

            // Only Visual Basic overrides the code provider; for other languages the attribute
            // stays unset.
            if (config.LanguageType == StarterWizardLanguageType.VisualBasic)
            {
                XmlUtilities.SetAttribute(modelProducerElement, "codeDomProviderTypeName", LanguageCode.VisualBasic.ToString());
            }

            // MVC 3 and 4 get data annotations in every production mode.
            if (config.Architecture == StarterWizardArchitectureType.WebAspNetMvc3 || config.Architecture == StarterWizardArchitectureType.WebAspNetMvc4)
            {
                XmlUtilities.SetAttribute(modelProducerElement, "dataAnnotationsProductionModes", "All");
            }

            modelProducer.Element.AppendChild(modelProducerElement);

            project.Producers.Add(modelProducer);

            // Targets the business class library project, preferring the real file in its folder,
            // such as Acme.vbproj for Visual Basic, over the default Acme.csproj.
            SetTargetProject(modelProducer, GetTargetProjectFilePath(_targetProjectDirectory, _targetProjectName));

            // Model sub-producers
            if (config.ArchitectureGroup == StarterWizardArchitectureGroup.Ria ||
                config.ArchitectureGroup == StarterWizardArchitectureGroup.SmartClient ||
                config.Architecture == StarterWizardArchitectureType.WebAspNetAjax)
            {
                // The sub-producer is added to the model producer, not to project.Producers, and
                // its attributes go straight onto its element rather than onto a separate
                // configuration element.
                OnCreating("Adding a Service Object Model Sub-Producer instance to the CodeFluent Entities project.");

                SubProducer serviceProducer = new SubProducer();

                serviceProducer.TypeName       = "GalreTo.Producers.ServiceModel.ServiceProducer, GalreTo.Producers.ServiceModel";
                serviceProducer.Name           = "Service Producer";
                XmlUtilities.SetAttribute(serviceProducer.Element, "compileWithVisualStudio", bool.TrueString.ToLowerInvariant());

                modelProducer.SubProducers.Add(serviceProducer);

                // Ajax builds no proxy: services expose JSON, default method forms are turned on
                // for the whole model project, and no target directory is set for the
                // sub-producer.
                if (config.Architecture == StarterWizardArchitectureType.WebAspNetAjax)
                {
                    XmlUtilities.SetAttribute(serviceProducer.Element, "produceProxy", bool.FalseString.ToLowerInvariant());

                    project.MustCreateDefaultMethodForms = true;
                    XmlUtilities.SetAttribute(serviceProducer.Element, "jsonOptions", "EnableJson");
                }
                else if (config.MustEmbedScomInClient)
                {
                    // Embedded proxy code targets the client project's folder and project file
                    // instead of a separate library.
                    string targetClientProjectName = config.ClientProjectName;
                    string targetClientProjectDirectory = GetClientTargetDirectory(ref targetClientProjectName);

                    SetTargetDirectory(project, serviceProducer.Element, targetClientProjectDirectory);

                    SetTargetProject(serviceProducer, GetTargetProjectFilePath(targetClientProjectDirectory, targetClientProjectName));
                }
                else
                {
                    // Otherwise it targets the ".Proxy" library created in
                    // CreateVisualStudioProjects, and the base namespace takes the same name, for
                    // example Acme.Proxy.
                    SetTargetDirectory(project, serviceProducer.Element, TargetScomDirectory);

                    SetTargetProject(serviceProducer, GetTargetProjectFilePath(TargetScomDirectory, DefaultNamespace + ScomSuffix));
                    XmlUtilities.SetAttribute(serviceProducer.Element, "targetBaseNamespace", DefaultNamespace + ScomSuffix);
                }

                // Each Ria architecture sets exactly one Silverlight target version; smart-client
                // architectures and Ajax set none.
                if (config.Architecture == StarterWizardArchitectureType.RiaSilverlight)
                {
                    XmlUtilities.SetAttribute(serviceProducer.Element, "silverlightTargetVersion", "Silverlight3");
                }
                if (config.Architecture == StarterWizardArchitectureType.RiaWindowsPhone70)
                {
                    XmlUtilities.SetAttribute(serviceProducer.Element, "silverlightTargetVersion", "WindowsPhone70");
                }
                if (config.Architecture == StarterWizardArchitectureType.RiaWindowsPhone71)
                {
                    XmlUtilities.SetAttribute(serviceProducer.Element, "silverlightTargetVersion", "WindowsPhone71");
                }
            }
        }

        /// <summary>
        /// Adds a UI producer only for SharePoint and the four ASP.NET architectures; for Windows
        /// Forms, WPF, Ria and MVC 2 the Producer object created below is never added.
        /// </summary>
        protected virtual void AddUiProducer(GalreTo.Model.Project project, StarterWizardConfiguration config)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }

            if (config == null)
            {
                throw new ArgumentNullException("config");
            }

            // UI Producer

            GalreTo.Model.Producer uiProducer = new GalreTo.Model.Producer();

            // SharePoint output targets the business class library rather than a client project,
            // and every deployment-related switch is off except produceSiteCreator.
            if (config.Architecture == StarterWizardArchitectureType.WebSharePoint)
            {
                OnCreating("Adding a Microsoft SharePoint Producer instance to the CodeFluent Entities project.");

                uiProducer.TypeName = "GalreTo.Producers.SharePoint.WebPartsProducer, GalreTo.Producers.SharePoint";
                uiProducer.Name = "SharePoint WebParts Producer";

                XmlElement uiProducerElement = uiProducer.GetConfigurationElement();
                XmlUtilities.SetAttribute(uiProducerElement, "compileWithVisualStudio", bool.TrueString.ToLowerInvariant());
                XmlUtilities.SetAttribute(uiProducerElement, "copyBinaries", bool.FalseString.ToLowerInvariant());
                XmlUtilities.SetAttribute(uiProducerElement, "updateTrustConfigFile", bool.FalseString.ToLowerInvariant());
                XmlUtilities.SetAttribute(uiProducerElement, "updateWebConfigFile", bool.FalseString.ToLowerInvariant());
                XmlUtilities.SetAttribute(uiProducerElement, "integrateOfficeLists", bool.FalseString.ToLowerInvariant());

                XmlUtilities.SetAttribute(uiProducerElement, "produceSiteCreatorFiles", bool.FalseString.ToLowerInvariant());
                XmlUtilities.SetAttribute(uiProducerElement, "produceSiteCreator", bool.TrueString.ToLowerInvariant());

                SetTargetDirectory(project, uiProducerElement, _targetProjectDirectory);

                uiProducer.Element.AppendChild(uiProducerElement);

                project.Producers.Add(uiProducer);

                SetTargetProject(uiProducer, GetTargetProjectFilePath(_targetProjectDirectory, _targetProjectName));

                // The pattern file is loaded without merging into a separate Project from the
                // patterns directory; when the file is missing the method returns with only the
                // producer added.
                GalreTo.Model.Project pm = new GalreTo.Model.Project();

                string patternPath = Path.Combine(CodeFluentPatternsDirectory, "SytaRa.AssociationManage.xml");

                if (!IOUtilities.FileExists(patternPath))
                {
                    return;
                }

                pm.Load(patternPath, ProjectLoadOptions.NoMerge);

                // Only the first pattern in the file is used, and its PartPath is set to the file
                // path.
                Pattern pattern = null;

                foreach (GalreTo.Model.Design.Pattern current in pm.Patterns)
                {
                    pattern = current;
                    pattern.PartPath = patternPath;
                    break;
                }

                if (pattern != null)
                {
                    // The file becomes a package part, imported visibly by the root model part and
                    // written to its reference list, and the pattern joins the project's patterns.
                    GalreTo.Model.Packaging.ProjectPart patternPart = project.Package.CreatePart(patternPath);
                    project.Package.RootModelPart.AddImport(patternPart, AddImportOptions.Visible | AddImportOptions.WriteToReferenceList);
                    project.Package.Parts.Add(patternPart);

                    project.Patterns.Add(pattern);
                }

                return;
            }
            else if (config.Architecture == StarterWizardArchitectureType.WebAspNetAjax)
            {
                // The four ASP.NET branches differ only in display name and categoryPath; each
                // targets the client folder and project file resolved by GetClientTargetDirectory.
                OnCreating("Adding an ASP.NET Ajax Producer instance to the CodeFluent Entities project.");

                uiProducer.TypeName = "GalreTo.Producers.UI.AspNetProducer, GalreTo.Producers.UI";
                uiProducer.Name = "ASP.NET Ajax Producer";

                XmlElement uiProducerElement = uiProducer.GetConfigurationElement();
                // categoryPath is a relative path, UI\AspNetAjax here; Web Forms, MVC 3 and MVC 4
                // use their own leaf folder names.
                XmlUtilities.SetAttribute(uiProducerElement, "categoryPath", "UI\\AspNetAjax");

                string targetClientProjectName = config.ClientProjectName;
                string targetClientProjectDirectory = GetClientTargetDirectory(ref targetClientProjectName);

                SetTargetDirectory(project, uiProducerElement, targetClientProjectDirectory);

                uiProducer.Element.AppendChild(uiProducerElement);

                project.Producers.Add(uiProducer);

                SetTargetProject(uiProducer, GetTargetProjectFilePath(targetClientProjectDirectory, targetClientProjectName));
            }
            else if (config.Architecture == StarterWizardArchitectureType.WebAspNetForms)
            {
                OnCreating("Adding an ASP.NET WebForms Producer instance to the CodeFluent Entities project.");

                uiProducer.TypeName = "GalreTo.Producers.UI.AspNetProducer, GalreTo.Producers.UI";
                uiProducer.Name = "ASP.NET WebForms Producer";

                XmlElement uiProducerElement = uiProducer.GetConfigurationElement();
                XmlUtilities.SetAttribute(uiProducerElement, "categoryPath", "UI\\AspNetWebForms");

                string targetClientProjectName = config.ClientProjectName;
                string targetClientProjectDirectory = GetClientTargetDirectory(ref targetClientProjectName);

                SetTargetDirectory(project, uiProducerElement, targetClientProjectDirectory);

                uiProducer.Element.AppendChild(uiProducerElement);

                project.Producers.Add(uiProducer);

                SetTargetProject(uiProducer, GetTargetProjectFilePath(targetClientProjectDirectory, targetClientProjectName));
            }
            else if (config.Architecture == StarterWizardArchitectureType.WebAspNetMvc3)
            {
                OnCreating("Adding an ASP.NET MVC 3 Producer instance to the CodeFluent Entities project.");

                uiProducer.TypeName = "GalreTo.Producers.UI.AspNetProducer, GalreTo.Producers.UI";
                uiProducer.Name = "ASP.NET MVC 3 Producer";

                XmlElement uiProducerElement = uiProducer.GetConfigurationElement();
                XmlUtilities.SetAttribute(uiProducerElement, "categoryPath", "UI\\AspNetMvc");

                string targetClientProjectName = config.ClientProjectName;
                string targetClientProjectDirectory = GetClientTargetDirectory(ref targetClientProjectName);

                SetTargetDirectory(project, uiProducerElement, targetClientProjectDirectory);

                uiProducer.Element.AppendChild(uiProducerElement);

                project.Producers.Add(uiProducer);

                SetTargetProject(uiProducer, GetTargetProjectFilePath(targetClientProjectDirectory, targetClientProjectName));
            }
            else if (config.Architecture == StarterWizardArchitectureType.WebAspNetMvc4)
            {
                OnCreating("Adding an ASP.NET MVC 4 Producer instance to the CodeFluent Entities project.");

                uiProducer.TypeName = "GalreTo.Producers.UI.AspNetProducer, GalreTo.Producers.UI";
                uiProducer.Name = "ASP.NET MVC 4 Producer";

                XmlElement uiProducerElement = uiProducer.GetConfigurationElement();
                XmlUtilities.SetAttribute(uiProducerElement, "categoryPath", "UI\\AspNetMvc4");

                string targetClientProjectName = config.ClientProjectName;
                string targetClientProjectDirectory = GetClientTargetDirectory(ref targetClientProjectName);

                SetTargetDirectory(project, uiProducerElement, targetClientProjectDirectory);

                uiProducer.Element.AppendChild(uiProducerElement);

                project.Producers.Add(uiProducer);

                SetTargetProject(uiProducer, GetTargetProjectFilePath(targetClientProjectDirectory, targetClientProjectName));
            }
        }

        // Hack to avoid error while building project ("Property value not set on selected configuration x86\Debug: TargetFrameworkMoniker")
        private static void RemoveTargetFrameworkClientProfile(Project project, string itemName)
        {
            // A failure while reading the property, a missing property or a non-string value
            // leaves the project unchanged.
            string moniker = null;
            try
            {
                Property targetFrameworkMonikerProperty = project.Properties.Item(itemName);
                if (targetFrameworkMonikerProperty != null)
                {
                    moniker = targetFrameworkMonikerProperty.Value as string;
                }
            }
            catch
            {
                return;
            }

            if (moniker == null)
            {
                return;
            }

            // Strips the client profile suffix: ".NETFramework,Version=v4.0,Profile=Client"
            // becomes ".NETFramework,Version=v4.0"; a suffix at index 0 or not found changes
            // nothing.
            int index = moniker.IndexOf(",Profile=Client");
            if (index > 0)
            {
                project.Properties.Item(itemName).Value = moniker.Substring(0, index);
            }
        }

        /// <summary>
        /// Applies the profile removal to the TargetFrameworkMoniker project property.
        /// </summary>
        private static void RemoveTargetFrameworkClientProfile(Project project)
        {
            RemoveTargetFrameworkClientProfile(project, "TargetFrameworkMoniker");
        }

        /// <summary>
        /// Adds the persistence runtime reference to the business class library, then gives each
        /// matching client project the references its architecture group needs, and finally strips
        /// the client profile from that project.
        /// </summary>
        protected virtual void ConfigureClientProject(Solution2 solution, StarterWizardConfiguration config)
        {
            if (solution == null)
            {
                throw new ArgumentNullException("solution");
            }

            if (config == null)
            {
                throw new ArgumentNullException("config");
            }

            string targetClientProjectName = config.ClientProjectName;
            VSProject target = null;

            // The business class library is found case-insensitively by DefaultNamespace; if it is
            // missing or not a VSProject, target stays null and AddPersistenceRuntimeReference
            // does nothing.
            Project targetProject = FindProjectInSolution(solution, DefaultNamespace);
            if (targetProject != null)
            {
                target = targetProject.Object as VSProject;
            }
            AddPersistenceRuntimeReference(target, config);

            foreach (Project project in solution.Projects)
            {
                // Matching here is ordinal and case-sensitive, unlike FindProjectInSolution, so
                // the client project must carry the exact configured name.
                if (string.Compare(project.Name, targetClientProjectName, StringComparison.Ordinal) == 0)
                {
                    VSProject vsProject = project.Object as VSProject;

                    if (vsProject != null)
                    {
                        OnCreating("Adding references to user interface project '" + targetClientProjectName + "'.");

                        // Outside the smart-client and Ria groups, the client references the
                        // business class library project itself, runtime assemblies, the Web
                        // runtime for the Web group, and the persistence runtime.
                        if (config.ArchitectureGroup != StarterWizardArchitectureGroup.SmartClient && config.ArchitectureGroup != StarterWizardArchitectureGroup.Ria)
                        {
                            if (targetProject != null)
                            {
                                TryAddReferenceToProject(vsProject, targetProject);
                            }
                            // Runtime assemblies come from the folder this assembly was loaded
                            // from; WindowsBase is passed by file name only.
                            TryAddReferenceToProject(vsProject, Path.Combine(CodeFluentCurrentDirectory, "GalreTo.Runtime.dll"));
                            TryAddReferenceToProject(vsProject, "WindowsBase.dll");
                            if (config.ArchitectureGroup == StarterWizardArchitectureGroup.Web)
                            {
                                TryAddReferenceToProject(vsProject, Path.Combine(CodeFluentCurrentDirectory, "GalreTo.Runtime.Web.dll"));
                            }

                            AddPersistenceRuntimeReference(vsProject, config); 
                        }
                        else if (!config.MustEmbedScomInClient)
                        {
                            // Smart-client and Ria clients reference the separate ".Proxy" project
                            // and the System.ServiceModel and System.Runtime.Serialization
                            // assemblies instead; when the proxy is embedded, none of these
                            // references are added.
                            Project scomProject = FindProjectInSolution(solution, DefaultNamespace + ScomSuffix);
                            TryAddReferenceToProject(vsProject, scomProject);

                            TryAddReferenceToProject(vsProject, "System.ServiceModel.dll");
                            TryAddReferenceToProject(vsProject, "System.Runtime.Serialization.dll");

                            // Silverlight uses the Silverlight3 runtime when the DTE major version
                            // is 9 and the Silverlight4 one otherwise; phone 7.0 uses 3, phone 7.1
                            // uses 4, and smart-client architectures use the full runtime.
                            if (config.Architecture == StarterWizardArchitectureType.RiaSilverlight)
                            {
                                if (IsVs2008)
                                {
                                    TryAddReferenceToProject(vsProject, Path.Combine(CodeFluentCurrentDirectory, "CodeFluent.Runtime.Silverlight3.dll"));
                                }
                                else
                                {
                                    TryAddReferenceToProject(vsProject, Path.Combine(CodeFluentCurrentDirectory, "CodeFluent.Runtime.Silverlight4.dll"));
                                }
                            }
                            else if (config.Architecture == StarterWizardArchitectureType.RiaWindowsPhone70)
                            {
                                TryAddReferenceToProject(vsProject, Path.Combine(CodeFluentCurrentDirectory, "CodeFluent.Runtime.Silverlight3.dll"));
                            }
                            else if (config.Architecture == StarterWizardArchitectureType.RiaWindowsPhone71)
                            {
                                TryAddReferenceToProject(vsProject, Path.Combine(CodeFluentCurrentDirectory, "CodeFluent.Runtime.Silverlight4.dll"));
                            }
                            else
                            {
                                TryAddReferenceToProject(vsProject, Path.Combine(CodeFluentCurrentDirectory, "GalreTo.Runtime.dll"));
                            }
                        }

                        // Runs for every matching client project that is a VSProject, whichever
                        // branch above was taken.
                        RemoveTargetFrameworkClientProfile(project);
                    }
                }
            }
        }

        /// <summary>
        /// Only MySQL, Oracle and PostgreSQL add a runtime assembly; SQL Server, SQL Azure and None
        /// add nothing, and a null project is ignored.
        /// </summary>
        protected virtual void AddPersistenceRuntimeReference(VSProject project, StarterWizardConfiguration config)
        {
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }

            if (project == null)
            {
                return;
            }

            switch (config.PersistenceType)
            {
                case StarterWizardPersistenceType.MySQL:
                    TryAddReferenceToProject(project, Path.Combine(CodeFluentCurrentDirectory, "GalreTo.Runtime.MySQL.dll"));
                    break;
                case StarterWizardPersistenceType.Oracle:
                    TryAddReferenceToProject(project, Path.Combine(CodeFluentCurrentDirectory, "GalreTo.Runtime.Oracle.dll"));
                    break;
                case StarterWizardPersistenceType.PostgreSQL:
                    TryAddReferenceToProject(project, Path.Combine(CodeFluentCurrentDirectory, "GalreTo.Runtime.PostgreSQL.dll"));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns the first entry in solution.Projects whose name matches case-insensitively, or
        /// null; only that collection is scanned, with no walk into nested items.
        /// </summary>
        private static Project FindProjectInSolution(Solution2 solution, string projectName)
        {
            foreach (Project project in solution.Projects)
            {
                if (string.Compare(project.Name, projectName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return project;
                }
            }

            return null;
        }

        /// <summary>
        /// Any exception from the lookup is shown in an error box and turned into null, which
        /// callers treat as a missing template.
        /// </summary>
        private string GetProjectTemplatePath(Solution2 solution, string templateName, string languageName)
        {
            try
            {
                return solution.GetProjectTemplate(templateName, languageName);
            }
            catch (Exception ex)
            {
                ShowMessage("Could not find '" + templateName + "' template for language '" + languageName + "'. Wizard cannot complete.", ex);
                return null;
            }
        }

        /// <summary>
        /// Swallows any failure after showing it, so callers cannot tell whether the project was
        /// added and go on to the next step.
        /// </summary>
        private void AddTemplateToSolution(Solution2 solution, string templatePath, string targetDirectory, string projectName, bool isExclusive)
        {
            try
            {
                solution.AddFromTemplate(templatePath, targetDirectory, projectName, isExclusive);
            }
            catch (Exception ex)
            {
                ShowMessage("Template '" + templatePath + "' could not be added to solution. Wizard cannot complete.", ex);
            }
        }

        /// <summary>
        /// Selects the database template by DTE major version. Version 9 looks up the archive by
        /// name and language. Version 11 or above, and every other version, join a fixed relative
        /// path to the Visual Studio root, ignore the language, and return null when the root
        /// cannot be found.
        /// </summary>
        private string GetPersistenceTemplatePath(Solution2 solution, string languageName)
        {
            if (IsVs2008)
            {
                return GetProjectTemplatePath(solution, DatabaseTemplateName, languageName);
            }

            if (IsVs2012OrHigher)
            {
                if (string.IsNullOrEmpty(VisualStudioRootDirectory))
                {
                    return null;
                }

                return Path.Combine(VisualStudioRootDirectory, Vs2012SqlServerProjectTemplatePath);
            }

            if (string.IsNullOrEmpty(VisualStudioRootDirectory))
            {
                return null;
            }

            return Path.Combine(VisualStudioRootDirectory, SqlServer2008ProjectTemplatePath);
        }

        /// <summary>
        /// Version 9 uses the generic web application archive; otherwise a target framework of
        /// major 4 or more picks the 4.0 archive, and anything else, including no framework, picks
        /// the 2.0 one.
        /// </summary>
        private string GetWebFormsTemplatePath(Solution2 solution, string languageName)
        {
            if (IsVs2008)
            {
                return GetProjectTemplatePath(solution, WebFormsTemplateName, languageName);
            }

            if (_frameworkVersion != null && _frameworkVersion.Major >= 4)
            {
                return GetProjectTemplatePath(solution, WebForms40TemplateName, languageName);
            }

            return GetProjectTemplatePath(solution, WebForms20TemplateName, languageName);
        }

        /// <summary>
        /// Any failure, including a null string, yields 0.0, so every major-version check below is
        /// simply false.
        /// </summary>
        private static Version GetVersion(string version)
        {
            try
            {
                return new Version(version);
            }
            catch
            {
                return new Version(0, 0);
            }
        }

        /// <summary>
        /// Each version property reparses _dte.Version on every read and compares its major number;
        /// for "12.0" only IsVs2013 and IsVs2012OrHigher are true.
        /// </summary>
        protected bool IsVs2008
        {
            get
            {
                return GetVersion(_dte.Version).Major == 9;
            }
        }

        protected bool IsVs2010
        {
            get
            {
                return GetVersion(_dte.Version).Major == 10;
            }
        }

        /// <summary>
        /// The only open-ended check: any major version of 11 or more, used to pick the SSDT
        /// persistence template.
        /// </summary>
        protected bool IsVs2012OrHigher
        {
            get
            {
                return (GetVersion(_dte.Version).Major >= 11);
            }
        }

        protected bool IsVs2012
        {
            get
            {
                return GetVersion(_dte.Version).Major == 11;
            }
        }

        protected bool IsVs2013
        {
            get
            {
                return GetVersion(_dte.Version).Major == 12;
            }
        }

		protected bool IsVs2015
        {
            get
            {
                return GetVersion(_dte.Version).Major == 14;
            }
        }
        /// <summary>
        /// Lazy caches for the path properties below, where null means not yet computed; Initialize
        /// may set _targetSolutionDirectory directly instead.
        /// </summary>
        private string _targetSolutionDirectory;
        private string _targetPersistenceDirectory;
        private string _targetModelDirectory;
        private string _targetScomDirectory;
        private string _targetClientDirectory;
        private string _codefluentTemplateDirectory;
        private string _codefluentCurrentDirectory;
        private string _codefluentPatternsDirectory;
        private string _visualStudioRootDirectory;

        /// <summary>
        /// Computed once as &lt;solution directory&gt;\&lt;namespace&gt;.Persistence and cached, so
        /// it must not be read before Initialize has set DefaultNamespace and the solution
        /// directory.
        /// </summary>
        public virtual string TargetPersistenceDirectory
        {
            get
            {
                if (_targetPersistenceDirectory != null)
                {
                    return _targetPersistenceDirectory;
                }

                _targetPersistenceDirectory = Path.Combine(TargetSolutionDirectory, DefaultNamespace + PersistenceSuffix);

                Tracer.TraceRanges.Trace(TraceLevel.Management, "TargetPersistenceDirectory=" + _targetPersistenceDirectory);
                return _targetPersistenceDirectory;
            }
        }

        /// <summary>
        /// Computed once as &lt;solution directory&gt;\&lt;namespace&gt;.Model; the folder name
        /// equals ModelProjectName.
        /// </summary>
        public virtual string TargetModelDirectory
        {
            get
            {
                if (_targetModelDirectory != null)
                {
                    return _targetModelDirectory;
                }

                _targetModelDirectory = Path.Combine(TargetSolutionDirectory, DefaultNamespace + ModelSuffix);

                Tracer.TraceRanges.Trace(TraceLevel.Management, "TargetModelDirectory=" + _targetModelDirectory);
                return _targetModelDirectory;
            }
        }

        /// <summary>
        /// Not cached, so it follows DefaultNamespace if that property changes after Initialize,
        /// unlike the cached directories.
        /// </summary>
        public virtual string ModelProjectName
        {
            get
            {
                return DefaultNamespace + ModelSuffix;
            }
        }

        /// <summary>
        /// Shared by the smart-client proxy library, the Silverlight proxy library and the service
        /// sub-producer, so all of them resolve to the same folder.
        /// </summary>
        public virtual string TargetScomDirectory
        {
            get
            {
                if (_targetScomDirectory != null)
                {
                    return _targetScomDirectory;
                }

                _targetScomDirectory = Path.Combine(TargetSolutionDirectory, DefaultNamespace + ScomSuffix);

                Tracer.TraceRanges.Trace(TraceLevel.Management, "TargetScomDirectory=" + _targetScomDirectory);
                return _targetScomDirectory;
            }
        }

        /// <summary>
        /// Returns the cached client directory once one exists. On the first call, an empty client
        /// name is replaced by &lt;namespace&gt;.Client through the ref parameter, and the
        /// directory becomes &lt;solution directory&gt;\&lt;name&gt;.
        /// </summary>
        private string GetClientTargetDirectory(ref string clientProjectName)
        {
            if (!string.IsNullOrEmpty(_targetClientDirectory))
            {
                return _targetClientDirectory;
            }

            if (string.IsNullOrEmpty(clientProjectName))
            {
                clientProjectName = DefaultNamespace + ClientSuffix;
            }

            _targetClientDirectory = Path.Combine(TargetSolutionDirectory, clientProjectName);

            Tracer.TraceRanges.Trace(TraceLevel.Management, "TargetClientDirectory=" + _targetClientDirectory);
            return _targetClientDirectory;
        }

        /// <summary>
        /// Derives the solution directory from the project directory: separators are trimmed from
        /// both ends and the last segment dropped, so "C:\Src\Acme\" gives "C:\Src"; a path with no
        /// separator is used unchanged.
        /// </summary>
        public virtual string TargetSolutionDirectory
        {
            get
            {
                if (_targetSolutionDirectory != null)
                {
                    return _targetSolutionDirectory;
                }

                string targetProjectDirectory = _targetProjectDirectory.Trim(Path.DirectorySeparatorChar);
                int lastSep = targetProjectDirectory.LastIndexOf(Path.DirectorySeparatorChar);

                if (lastSep == -1)
                {
                    _targetSolutionDirectory = _targetProjectDirectory;
                }
                else
                {
                    _targetSolutionDirectory = targetProjectDirectory.Remove(lastSep);
                }

                Tracer.TraceRanges.Trace(TraceLevel.Management, "TargetSolutionDirectory=" + _targetSolutionDirectory);
                return _targetSolutionDirectory;
            }
        }

        /// <summary>
        /// Resolved once from the registry and cached; a missing registry entry throws, so the
        /// first read can abort Create.
        /// </summary>
        public virtual string CodeFluentTemplateDirectory
        {
            get
            {
                if (_codefluentTemplateDirectory != null)
                {
                    return _codefluentTemplateDirectory;
                }

                _codefluentTemplateDirectory = GetCodeFluentTemplateDirectory(_dte);
                Tracer.TraceRanges.Trace(TraceLevel.Management, "CodeFluentTemplateDirectory=" + _codefluentTemplateDirectory);
                return _codefluentTemplateDirectory;
            }
        }

        /// <summary>
        /// Opens the DTE registry root under the local machine hive, then a fixed subkey beneath
        /// it, and reads its TemplatesDir value; a missing key, a missing value or a non-string
        /// value all end in the exception below.
        /// </summary>
        private static string GetCodeFluentTemplateDirectory(DTE dte)
        {
            string dir = null;

            using (RegistryKey vsRegistryKey = Registry.LocalMachine.OpenSubKey(dte.RegistryRoot))
            {
                if (vsRegistryKey != null)
                {
                    RegistryKey codefluentTemplatesKey = vsRegistryKey.OpenSubKey(@"NewProjectTemplates\TemplateDirs\{00000005-0001-0000-0000-000000c0def1}\/1");
                    if (codefluentTemplatesKey != null)
                    {
                        dir = codefluentTemplatesKey.GetValue("TemplatesDir", null) as string;
                    }
                }
            }

            if (dir == null)
            {
                throw new GalreToModelerException("Could not find CodeFluent Entities templates on your system. Try repairing your install.");
            }

            return dir;
        }

        /// <summary>
        /// Directory of the assembly holding this class; ConfigureClientProject takes runtime
        /// assembly references from there.
        /// </summary>
        private string CodeFluentCurrentDirectory
        {
            get
            {
                if (_codefluentCurrentDirectory != null)
                {
                    return _codefluentCurrentDirectory;
                }

                _codefluentCurrentDirectory = GetCodeFluentCurrentDirectory();
                Tracer.TraceRanges.Trace(TraceLevel.Management, "CodeFluentCurrentDirectory=" + _codefluentCurrentDirectory);
                return _codefluentCurrentDirectory;
            }
        }

        private static string GetCodeFluentCurrentDirectory()
        {
            Assembly current = Assembly.GetExecutingAssembly();
            string dir = Path.GetDirectoryName(current.Location);
            return dir;
        }

        private string CodeFluentPatternsDirectory
        {
            get
            {
                if (_codefluentPatternsDirectory != null)
                {
                    return _codefluentPatternsDirectory;
                }

                _codefluentPatternsDirectory = GetCodeFluentPatternsDirectory();
                Tracer.TraceRanges.Trace(TraceLevel.Management, "CodeFluentPatternsDirectory=" + _codefluentPatternsDirectory);
                return _codefluentPatternsDirectory;
            }
        }

        /// <summary>
        /// A non-empty environment variable overrides the patterns folder; otherwise it is the
        /// Patterns subfolder beside this assembly.
        /// </summary>
        private static string GetCodeFluentPatternsDirectory()
        {
            string dir = Environment.GetEnvironmentVariable("CF_PATTERNS_PATH");

            if (!string.IsNullOrEmpty(dir))
            {
                return dir;
            }

            string codefluentDir = GetCodeFluentCurrentDirectory();

            return Path.Combine(codefluentDir, "Patterns");
        }

        /// <summary>
        /// A null result is stored but does not count as cached, so a failed lookup is retried on
        /// every read.
        /// </summary>
        private string VisualStudioRootDirectory
        {
            get
            {
                if (_visualStudioRootDirectory != null)
                {
                    return _visualStudioRootDirectory;
                }

                _visualStudioRootDirectory = GetVisualStudioRootDirectory(_devenvDirectory);
                Tracer.TraceRanges.Trace(TraceLevel.Management, "VisualStudioRootDirectory=" + _visualStudioRootDirectory);
                return _visualStudioRootDirectory;
            }
        }

        /// <summary>
        /// Walks up from the devenv directory until a folder name starts with "Microsoft Visual
        /// Studio", ignoring case: from "D:\Tools\Microsoft Visual Studio\Common7\IDE" it climbs
        /// two levels and returns "D:\Tools\Microsoft Visual Studio". A missing start directory or
        /// reaching the root returns null.
        /// </summary>
        private static string GetVisualStudioRootDirectory(string subdir)
        {
            if (!Directory.Exists(subdir))
            {
                return null;
            }

            DirectoryInfo directoryInfo = new DirectoryInfo(subdir);

            if (!directoryInfo.Name.StartsWith("Microsoft Visual Studio", StringComparison.OrdinalIgnoreCase))
            {
                if (directoryInfo.Parent == null)
                {
                    return null;
                }

                return GetVisualStudioRootDirectory(directoryInfo.Parent.FullName);
            }

            return directoryInfo.FullName;
        }

        /// <summary>
        /// Builds the fallback &lt;name&gt;.csproj path, then prefers a real project file found in
        /// the folder.
        /// </summary>
        private static string GetTargetProjectFilePath(string directory, string targetProjectName)
        {
            string defaultPath = Path.Combine(directory, targetProjectName + ".csproj");
            return GetTargetProjectFilePath(directory, targetProjectName, defaultPath);
        }

        /// <summary>
        /// Searches only the top level of the folder for files matching &lt;name&gt;*proj and
        /// returns the first one GetFiles yields; a missing folder or no match returns defaultPath,
        /// which may name a file that does not exist yet.
        /// </summary>
        private static string GetTargetProjectFilePath(string directory, string targetProjectName, string defaultPath)
        {
            if (!Directory.Exists(directory))
            {
                return defaultPath;
            }

            DirectoryInfo di = new DirectoryInfo(directory);
            FileInfo[] files = di.GetFiles(targetProjectName + "*proj", SearchOption.TopDirectoryOnly);

            if (files != null && files.Length > 0)
            {
                return files[0].FullName;
            }

            return defaultPath;
        }

        /// <summary>
        /// Adds a project-to-project reference; null arguments or a null References collection are
        /// ignored, and only COMException is swallowed, so other exception types reach the caller.
        /// </summary>
        private static void TryAddReferenceToProject(VSProject vsProject, Project reference)
        {
            if (vsProject == null || reference == null)
            {
                return;
            }

            if (vsProject.References == null)
            {
                return;
            }

            try
            {
                vsProject.References.AddProject(reference);
            }
            catch (COMException)
            {
                // no-op. if already added - ignore. if cannot be added - ignore
            }
        }

        /// <summary>
        /// Adds a file or assembly-name reference with the same null checks; only COMException is
        /// swallowed, and other exceptions reach the caller.
        /// </summary>
        private static void TryAddReferenceToProject(VSProject vsProject, string referencePath)
        {
            if (vsProject == null || string.IsNullOrEmpty(referencePath))
            {
                return;
            }

            if (vsProject.References == null)
            {
                return;
            }

            try
            {
                vsProject.References.Add(referencePath);
            }
            catch (COMException)
            {
                // no-op. if already exists - ignore. if cannot be added - ignore
            }
        }
    }
}
