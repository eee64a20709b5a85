using System.CodeDom;
using System.Collections;

namespace GalreTo.Producers.CodeDom
{
    /// <summary>
    /// Represent an interface for an implementation of a CodeDom sub-producer.
    /// </summary>
    public interface ICodeDomSubProducer
    {
        /// <summary>
        /// Initialize the sub-producer.
        /// </summary>
        /// <param name="baseProducer">Base producer.</param>
        /// <param name="subProducer">Sub-producer.</param>
        /// <param name="context">Context.</param>
        void Initialize(CodeDomBaseProducer baseProducer, SubProducer subProducer, IDictionary context);

        /// <summary>
        /// Perform production.
        /// </summary>
        /// <param name="context">Context.</param>
        /// <param name="unit">CodeDom unit.</param>
        void Produce(IDictionary context, CodeCompileUnit unit);
        
        /// <summary>
        /// Terminate the sub-producer.
        /// </summary>
        /// <param name="context">Context.</param>
        void Terminate(IDictionary context);
    }
}
