/*
 * A Prism event type: publishers pass one bool and subscribers receive it.
 */
using Prism.Events;

namespace ELTATIX.Common.PrismEvents;

public class NeedsToBeMinimizedEvent : PubSubEvent<bool> { }
