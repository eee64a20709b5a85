using GalreTo.Producers.CodeDom;

namespace GalreTo.Producers.ServiceModel
{
    /// <summary>
    /// Event arguments for <see cref="ServiceModelCodeProducer" /> production events.
    /// </summary>
    /// <seealso cref="ServiceModelCodeProducer" />
    public class ServiceModelProductionEventArgs : CodeDomProductionEventArgs
    {
        /// <summary>
        /// Held separately because the base class only stores its own event type enumeration.
        /// </summary>
        private readonly ServiceModelProductionEventType _type;

        /// <summary>
        /// The base type is always raised as UserEvent, so handlers must read EventType to tell
        /// service-model events apart; the base event type alone never distinguishes them.
        /// </summary>
        public ServiceModelProductionEventArgs(ServiceModelProductionEventType type, object argument, bool cancelable)
            : base(CodeDomProductionEventType.UserEvent, argument, cancelable)
        {
            _type = type;
        }

        /// <summary>
        /// Gets the event type.
        /// </summary>
        /// <value>The event type.</value>
        /// <seealso cref="ServiceModelProductionEventType" />
        public ServiceModelProductionEventType EventType
        {
            get
            {
                return _type;
            }
        }
    }
}
