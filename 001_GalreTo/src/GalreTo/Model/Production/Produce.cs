namespace GalreTo.Model.Production
{
    using System;
    using System.Reflection;
    using GalreTo.Runtime.Utilities;
    using Microsoft.Build.Framework;
    using Microsoft.Build.Utilities;

    /// <summary>
    /// Provides a task for running CodeFluent Produce.
    /// </summary>
    public class Produce : Task
    {
        private string _source;
        private ProjectLoadOptions _loadOptions;
        private bool _loadOnly;

        /// <summary>
        /// Initializes a new instance of the <see cref="Produce"/> class.
        /// </summary>
        public Produce()
        {
            // Default values.
            this.LoadOnly = false;
            this.LoadOptions = ProjectLoadOptions.ShowFullNamesWithTypes;
        }

        /// <summary>
        /// Gets or sets the source of the element or project to load.
        /// </summary>
        /// <value>The source.</value>
        [Required]
        public string Source
        {
            get
            {
                return _source;
            }
            set
            {
                _source = value;
            }
        }

        /// <summary>
        /// Gets or sets the values of projects properties loading.
        /// </summary>
        /// <value>The values of projects properties loading.</value>
        public ProjectLoadOptions LoadOptions
        {
            get
            {
                return _loadOptions;
            }
            set
            {
                _loadOptions = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to load the project without producing it.
        /// </summary>
        /// <value>true if the project is only loaded; else false.</value>
        public bool LoadOnly
        {
            get
            {
                return _loadOnly;
            }
            set
            {
                _loadOnly = value;
            }
        }

        /// <summary>
        /// When overridden in a derived class, executes the task.
        /// </summary>
        /// <returns>
        /// true if the task successfully executed; otherwise, false.
        /// </returns>
        public override bool Execute()
        {
            // An empty Source makes the task a no-op that reports success, so builds without a
            // model do not fail.
            if (string.IsNullOrEmpty(this.Source))
            {
                return true;
            }

            try
            {
                this.Log.LogMessage(Assembly.GetExecutingAssembly().GetName().Name + " " + AssemblyUtilities.GetInformationalVersion(Assembly.GetExecutingAssembly()));
                this.Log.LogMessage("CodeFluent is a registered trademark of SytaRa SAS. Copyright " + DateTime.Now.Year + " SytaRa SAS. All rights reserved.");
                this.Log.LogMessage("This build needs a CodeFluent license of type " + Project.LicenseUsage);

                Project project = new Project();
                // The handler is attached before Load so that events raised during loading and
                // production are both logged.
                project.Producing += new Producer.OnProductionEventHandler(this.OnProjectProducing);
                project.Load(this.Source, this.LoadOptions);

                this.Log.LogMessage(MessageImportance.High, "Loaded CodeFluent project.");

                if (!this.LoadOnly)
                {
                    project.Produce();
                    this.Log.LogMessage(MessageImportance.High, "Produced CodeFluent project.");
                }

                return true;
            }
            catch (Exception e)
            {
                // Any exception, from loading or producing, is logged as a build error and turns
                // into a false result instead of escaping to MSBuild.
                this.Log.LogErrorFromException(e);
                return false;
            }
        }

        private void OnProjectProducing(object sender, ProductionEventArgs e)
        {
            // Sort, run boundaries and project completion are logged at high importance; project
            // completion is logged as a warning so it stands out, and all other events are
            // low-importance messages.
            if (e.EventType == ProductionEventType.OnBeforeSort || 
                e.EventType == ProductionEventType.OnBeforeRun || 
                e.EventType == ProductionEventType.OnAfterRun ||
                e.EventType == ProductionEventType.OnProjectCompleteExecution)
            {
                if (e.EventType == ProductionEventType.OnProjectCompleteExecution)
                {
                    this.Log.LogWarning(e.GetDisplayName(sender, false));
                }
                else
                {
                    this.Log.LogMessage(MessageImportance.High, e.GetDisplayName(sender, false));
                }
            }
            else
            {
                this.Log.LogMessage(MessageImportance.Low, e.GetDisplayName(sender, false));
            }
        }
    }
}
