/*
 * A Prism event that broadcasts one bool value to its subscribers.
 */
using Prism.Events;

namespace ELTATIX.Common.PrismEvents;

public class IsSyncToServerChangedEvent : PubSubEvent<bool> { }
