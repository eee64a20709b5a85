/*
 * A Prism event carrying a bool, obtained through the event aggregator's GetEvent.
 */
using Prism.Events;

namespace ELTATIX.Common.PrismEvents;

public class RequestChangeFolderForMonitoringEvent : PubSubEvent<bool> { }
