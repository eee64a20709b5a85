/*
 * Groups this producer under the Unresolved Producers category and carries a configuration
 * descriptor element beside the inherited unsupported behavior.
 */
using System.ComponentModel;
using GalreTo.Modeler.Configuration;

namespace GalreTo.Modeler.Design.Producers
{
    [Category("Unresolved Producers")]
    public class UnresolvedProducer : UnsupportedProducer
    {
        internal ProducerDescriptorElement Element
        {
            get;
            set;
        }
    }
}
