/*
 * A Prism pub-sub event whose subscribers receive a single bool payload.
 */
using Prism.Events;

namespace ELTATIX.Common.PrismEvents;

public class IsSyncFromServerChangedEvent : PubSubEvent<bool> { }
