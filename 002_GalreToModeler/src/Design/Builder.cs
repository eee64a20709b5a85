using System;
using GalreTo.Model;

namespace GalreTo.Modeler.Design
{
    /// <summary>
    /// Builds a project (runs its producers) and reports what happens through Output: one
    /// Information line at start and end, one Task line per production event the verbosity lets
    /// through. A failure is reported, then rethrown to the caller.
    /// </summary>
    public class Builder
    {
        public Builder()
        {
            Verbosity = BuilderVerbosity.Normal;
        }

        public BuilderVerbosity Verbosity { get; set; }

        public event BuilderOutputEventHandler Output;

        protected virtual void OnOutput(string text, BuilderOutputType type)
        {
            BuilderOutputEventHandler handler = Output;
            if (handler != null)
            {
                handler(this, new BuilderOutputEventArgs(text, type));
            }
        }

        public void Build(Project project)
        {
            if (project == null)
                throw new ArgumentNullException("project");

            Producer.OnProductionEventHandler handler = OnProduction;
            OnOutput("Build started: " + project.DefaultNamespace, BuilderOutputType.Information);
            project.Producing += handler;
            try
            {
                project.Produce();
                OnOutput("Build succeeded.", BuilderOutputType.Information);
            }
            catch (Exception e)
            {
                OnOutput("Build failed: " + e.Message, BuilderOutputType.Information);
                throw;
            }
            finally
            {
                project.Producing -= handler;
            }
        }

        private void OnProduction(object sender, ProductionEventArgs e)
        {
            if (Verbosity < BuilderVerbosity.Normal)
                return;

            OnOutput(e.GetDisplayName(sender, Verbosity >= BuilderVerbosity.Detailed), BuilderOutputType.Task);
        }
    }
}
