/*
 * Implements the producer contract without producing anything: Initialize just stores the project
 * and producer, Project returns the stored project, and Produce and Terminate both throw
 * NotSupportedException.
 */
using System;
using GalreTo.Model;

namespace GalreTo.Modeler.Design.Producers
{
    public class UnsupportedProducer : IProducer, IProjectNode
    {
        private Project _project;
        private Producer _producer;

        public UnsupportedProducer()
        {

        }

        public event Producer.OnProductionEventHandler Production;

        public Project Project
        {
            get
            {
                return _project;
            }
        }

        /// <summary>
        /// Raises Production with this instance as sender rather than the passed sender; nothing
        /// happens when no handler is attached.
        /// </summary>
        protected virtual void OnProduction(object sender, ProductionEventArgs e)
        {
            if (Production != null)
            {
                Production(this, e);
            }
        }

        /// <summary>
        /// Project returns null until this has been called.
        /// </summary>
        public void Initialize(Project project, Producer producer)
        {
            _project = project;
            _producer = producer;
        }

        public void Produce()
        {
            throw new NotSupportedException();
        }

        public void Terminate()
        {
            throw new NotSupportedException();
        }
    }
}
