/*
 * Event data for a step change; it carries the import step passed to the constructor.
 */
using System;

namespace GalreTo.Model
{
    public class StepChangeEventArgs : EventArgs
    {
        public StepChangeEventArgs(ImportStep step)
        {
            m_step = step;
        }

        public ImportStep Step
        {
            get { return m_step; }
        }

        private ImportStep m_step;
    }
}
