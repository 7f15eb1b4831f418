/*
 * Tests write a description of the air with Air.Write, which returns the adapter it describes.
 * Each line of that text names a network with a signal value, a saved profile, or a further
 * adapter. ScanIn listens on the adapter and waits for one scan. Each test then checks whether the
 * adapter joined HotspotTest, or, for a second adapter, what was logged. The last test calls the
 * Windows XP timer callback directly instead of scanning.
 */
using NativeWifi;
using Xunit;
using ZENNEVEL.logger;
using ZENNEVEL.util;
using ZENNEVEL.wlan;

namespace ZENNEVEL.Tests
{
    /// <summary>
    /// ScanListener and ConnectionListener on the Wi-Fi stand-in, subscribed as addListeners does,
    /// with Active and Auto Connect on and no access code, so no login follows.
    /// </summary>
    public class WifiTests
    {
        /// <summary>
        /// Clears the preference, writes the air, subscribes the listeners and blocks until one
        /// scan completes.
        /// </summary>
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
            // With CafeNet at 70 and HotspotTest at 90, the adapter ends up connected to
            // HotspotTest.
            WlanClient.WlanInterface adapter = ScanIn("network CafeNet 70\nnetwork HotspotTest 90");
            Assert.Equal(Wlan.WlanInterfaceState.Connected, adapter.InterfaceState);
            Assert.Equal("HotspotTest", adapter.CurrentConnection.profileName);
        }

        [Fact]
        public void ScanLeavesHotspotWithWeakSignal()
        {
            // A signal of 40 is too weak, so the adapter stays disconnected.
            Assert.Equal(Wlan.WlanInterfaceState.Disconnected, ScanIn("network HotspotTest 40").InterfaceState);
        }

        [Fact]
        public void ScanPrefersSavedNetworkInRange()
        {
            // A saved CafeNet profile in range keeps the adapter off HotspotTest, even at a signal
            // of 90.
            Assert.Equal(Wlan.WlanInterfaceState.Disconnected, ScanIn("network HotspotTest 90\nnetwork CafeNet 70\nprofile CafeNet").InterfaceState);
        }

        [Fact]
        public void ScanConnectsNothingWhileFirstAdapterIsLoggedIn()
        {
            Preferences.Set("");
            // The second line adds another adapter, "second", which sees its own network at 90.
            WlanClient.WlanInterface first = Air.Write("network HotspotTest 90\nadapter second 00:1a:2b:3c:4d:5f on\nnetwork elrofenPlaza 90");
            // The profile is built from the first listed network, HotspotTest, so the first
            // adapter can connect by profile.
            first.SetProfile(Wlan.WlanProfileFlags.AllUser, XMLUtils.createProfileXML(first.GetAvailableNetworkList(0)[0], "HotspotTest"), true);
            first.Connect(Wlan.WlanConnectionMode.Profile, Wlan.Dot11BssType.Any, "HotspotTest");
            using (new Hotspot())
            {
                new WISPrLogger().login(Hotspot.Known, "", "HotspotTest");
                // The log is opened before the scan so that it captures the message the scan
                // writes.
                var log = new SwLog();
                Air.Listen(first);
                Air.ScanAndWait(first);
                Assert.True(log.Has("it's already connected"));
            }
        }

        [Fact]
        public void WindowsXpTimerJoinsHotspot()
        {
            Preferences.Set("");
            WlanClient.WlanInterface adapter = Air.Write("network HotspotTest 90");
            // Called as the timer would call it, with a null state, and with no listener or scan
            // set up.
            ScanListener.scanXP(null);
            Assert.Equal("HotspotTest", adapter.CurrentConnection.profileName);
        }
    }
}
