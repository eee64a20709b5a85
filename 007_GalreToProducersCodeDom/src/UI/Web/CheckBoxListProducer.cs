using System.Web.UI.WebControls;

namespace GalreTo.Producers.CodeDom.UI.Web {
    /// <summary>
    /// Represents a CheckBoxList producer.
    /// </summary>
    public class CheckBoxListProducer : ListControlProducer {
        /// <summary>
        /// Initializes a new instance of the <see cref="CheckBoxListProducer"/> class.
        /// </summary>
        /// <param name="configuration">The <see cref="WebControlProducerConfiguration"/> that contains producer's configuration.</param>
        public CheckBoxListProducer(WebControlProducerConfiguration configuration)
            : base(configuration) { }

        /// <summary>
        /// Gets the name of the base type.
        /// </summary>
        /// <returns>The name of the base type.</returns>
        protected override string GetBaseTypeName() {
            // The base type name goes through the configuration's mapping rather than being fixed
            // to the CheckBoxList type, so the configuration decides which base type is emitted.
            return Configuration.GetMapping(typeof(CheckBoxList).FullName);
        }

        /// <summary>
        /// Gets or sets a value indicating whether to add handling to use "No selection" element.
        /// </summary>
        /// <value><c>true</c> if handling must be added to use "No selection" element; otherwise, <c>false</c>.</value>
        protected override bool MustAddNoSelectionHandling {
            // Always false: the generated checkbox list gets no "No selection" handling.
            get { return false; }
        }

        /// <summary>
        /// Produces code for this producer for an entity.
        /// </summary>
        protected override void ProduceForEntity() {
            // The override only delegates, so entity output is whatever the list control base
            // produces.
            base.ProduceForEntity();
        }
    }
}
