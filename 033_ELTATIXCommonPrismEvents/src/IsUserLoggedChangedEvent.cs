/*
 * A Prism event whose payload is a UserLoginStatusChange object carrying a user name.
 */
using Prism.Events;

namespace ELTATIX.Common.PrismEvents;

public class IsUserLoggedChangedEvent : PubSubEvent<UserLoginStatusChange> { }
