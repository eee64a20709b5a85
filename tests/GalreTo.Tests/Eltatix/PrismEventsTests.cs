using ELTATIX.Common.PrismEvents;
using Xunit;

namespace GalreTo.Tests.Eltatix
{
    public class PrismEventsTests
    {
        [Fact]
        public void PublishedUserNameReachesSubscriber()
        {
            var loggedChanged = new IsUserLoggedChangedEvent();
            string received = null;
            loggedChanged.Subscribe(change => received = change.UserName);

            loggedChanged.Publish(new UserLoginStatusChange { UserName = "anna" });

            Assert.Equal("anna", received);
        }
    }
}
