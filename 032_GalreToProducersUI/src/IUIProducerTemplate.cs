namespace GalreTo.Producers.UI
{
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Interface for UIProducer template.
    /// </summary>
    public interface IUIProducerTemplate
    {
        /// <summary>
        /// Initializes the template.
        /// </summary>
        /// <param name="producer">The current producer.</param>
        /// <param name="templateDirectory">The template directory.</param>
        void Initialize(UIProducer producer, TemplateDirectory templateDirectory);

        /// <summary>
        /// Does things before producing.
        /// </summary>
        void BeforeProduce();

        /// <summary>
        /// Does things after producing.
        /// </summary>
        void AfterProduce();
    }
}
