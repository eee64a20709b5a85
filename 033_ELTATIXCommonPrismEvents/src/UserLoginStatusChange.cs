/*
 * The payload class for IsUserLoggedChangedEvent, holding only a settable user name.
 */
using Prism.Events;

namespace ELTATIX.Common.PrismEvents;

public class UserLoginStatusChange : EventBase
{
    public string UserName { get; set; }
}
