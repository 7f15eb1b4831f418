using NativeWifi;
using Xunit;
using ZENNEVEL.wlan;

namespace ZENNEVEL.Tests
{
    /// <summary>
    /// ScanListener and ConnectionListener on the Wi-Fi stand-in, subscribed as addListeners does,
    /// with Active and Auto Connect on and no access code, so no login follows.
    /// </summary>
    public class WifiTests
    {
        static WlanClient.WlanInterface ScanIn(string air)
        {
            Preferences.Set("");
            WlanClient.WlanInterface adapter = Air.Write(air);
            Air.Listen(adapter);
            Air.ScanAndWait(adapter);
            return adapter;
        }

        [Fact]
        public void ScanJoinsHotspotInRange()
        {
            WlanClient.WlanInterface adapter = ScanIn("network CafeNet 70\nnetwork HotspotTest 90");
            Assert.Equal(Wlan.WlanInterfaceState.Connected, adapter.InterfaceState);
            Assert.Equal("HotspotTest", adapter.CurrentConnection.profileName);
        }

        [Fact]
        public void ScanLeavesHotspotWithWeakSignal()
        {
            Assert.Equal(Wlan.WlanInterfaceState.Disconnected, ScanIn("network HotspotTest 40").InterfaceState);
        }

        [Fact]
        public void ScanPrefersSavedNetworkInRange()
        {
            Assert.Equal(Wlan.WlanInterfaceState.Disconnected, ScanIn("network HotspotTest 90\nnetwork CafeNet 70\nprofile CafeNet").InterfaceState);
        }

        [Fact]
        public void WindowsXpTimerJoinsHotspot()
        {
            Preferences.Set("");
            WlanClient.WlanInterface adapter = Air.Write("network HotspotTest 90");
            ScanListener.scanXP(null);
            Assert.Equal("HotspotTest", adapter.CurrentConnection.profileName);
        }
    }
}
