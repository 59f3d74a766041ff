/*
 * Checks that starting offline shows a network error, OK dismisses it, and back then closes the
 * app.
 */
using Xunit;

namespace Ghost.Tests
{
    public class StartTests
    {
        [Fact]
        public void OfflineStartSaysNetworkIsNotAvailable()
        {
            using var device = new Device(Device.NewStore());
            Assert.Contains("InitialActivity", device.Last);
            // The network is cut before start is tapped.
            device.Do("offline");
            device.Tap("start_button");
            Assert.Contains("Network is not available", device.Last);
            device.Tap("Button \"OK\"");
            Assert.DoesNotContain("Network is not available", device.Last);
            device.Do("back");
            Assert.Contains("== app closed", device.Last);
        }
    }
}
