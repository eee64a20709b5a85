/*
 * Keeps the producer and template directory that Initialize stores, and offers empty BeforeProduce
 * and AfterProduce hooks that subclasses may override; both properties stay null until Initialize
 * runs.
 */
using System;

namespace GalreTo.Producers.UI
{
    public abstract class BaseUIProducerTemplate : IUIProducerTemplate
    {
        public UIProducer Producer
        {
            get;
            private set;
        }

        public TemplateDirectory TemplateDirectory
        {
            get;
            private set;
        }

        #region Methods
        public virtual void Initialize(UIProducer producer, TemplateDirectory templateDirectory)
        {
            // Only the producer is checked; a null template directory is stored as given.
            if (producer == null)
            {
                throw new ArgumentNullException(nameof(producer));
            }

            this.Producer = producer;
            this.TemplateDirectory = templateDirectory;
        }

        public virtual void BeforeProduce()
        {
        }

        public virtual void AfterProduce()
        {
        }
        #endregion
    }
}
