/*
 * Generates a drop-down list control for an entity, deriving from whatever type the configuration
 * maps DropDownList to, and adds the entity value-control implementation ahead of the list
 * behaviour supplied by ListControlProducer.
 */
using GalreTo.Model;

namespace GalreTo.Producers.CodeDom.UI.Web
{
    public class DropDownListProducer : ListControlProducer
    {
        public DropDownListProducer(WebControlProducerConfiguration configuration) : 
            base(configuration)
        {
        }

        protected override string GetBaseTypeName()
        {
            return Configuration.GetMapping(typeof(System.Web.UI.WebControls.DropDownList).FullName);
        }

        protected override void ProduceForEntity()
        {
            ImplementEntityIValueControl();
            base.ProduceForEntity();
        }
    }
}
