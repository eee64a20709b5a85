/*
 * Casts the stored UIProducer to AspNetProducer on each read, so any other producer type throws
 * InvalidCastException.
 */
using GalreTo.Model;
using GalreTo.Producers.CodeDom;

namespace GalreTo.Producers.UI
{
    public class AspNetMvcProducerTemplate : BaseUIProducerTemplate
    {
        public new AspNetProducer Producer
        {
            get
            {
                return (AspNetProducer)base.Producer;
            }
        }
    }
}
