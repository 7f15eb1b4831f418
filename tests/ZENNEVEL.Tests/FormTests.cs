using System.Linq;
using System.Windows.Forms;
using NativeWifi;
using Xunit;
using ZENNEVEL.Properties;
using ZENNEVEL.util;

namespace ZENNEVEL.Tests
{
    /// <summary>The jobs of the preferences window, each raised as a click raises it.</summary>
    public class FormTests
    {
        [Fact]
        public void StartShowsActive()
        {
            // An empty access code with the adapter on still gives the status Active; the OS
            // version text is expected among the boxes closed while the window opened.
            Preferences.Set("");
            Air.Write("network HotspotTest 90");
            using (frmPreferences form = Ui.Open())
            {
                Assert.Equal("Active", Ui.Status(form));
                Assert.Contains("Your OS version is not supported!", Ui.Messages);
            }
        }

        [Fact]
        public void StartWithoutUsableAdapter()
        {
            Preferences.Set("");
            // The radio word off makes the adapter's software radio read Off, so the window warns,
            // shows the enable hint and keeps Scan disabled.
            Air.Write("network HotspotTest 90", "off");
            using (frmPreferences form = Ui.Open())
            {
                Assert.Contains("Please enable your WiFi Adapter and restart the application!", Ui.Messages);
                Assert.Equal("Please enable WiFi!", Ui.Status(form));
                Assert.False(form.tsbScan.Enabled);
            }

            // WLAN_AIR now names a file that is never written, so the client finds no adapter and
            // the window disposes itself while it is built, which is why Ui.Open checks IsDisposed
            // before Show.
            Air.None();
            using (frmPreferences form = Ui.Open())
            {
                Assert.Contains("No WiFi Adapter detected. The application will close!", Ui.Messages);
                Assert.DoesNotContain("Your OS version is not supported!", Ui.Messages);
                Assert.True(form.IsDisposed);
            }
        }

        [Fact]
        public void StartWithBrand()
        {
            Preferences.Set("");
            Air.Write("network HotspotTest 90");
            using (frmPreferences form = Ui.Open(brand: 2))
                Assert.Equal("VIP Preferences", form.Text);
            BrandUtil.brandId = 0;
        }

        [Fact]
        public void FreeCardIsSavedUntilNoneIsLeft()
        {
            Air.Write("network HotspotTest 90");
            using (new Hotspot("--cards", Hotspot.Cards("4000100020003000")))
            {
                // Both rounds begin inactive with auto connect off, so reading both as true
                // afterwards shows that taking the free card switched them on.
                Preferences.Set("", active: false, autoConnect: false);
                Ui.Open(freeCard: true).Dispose();
                Assert.Equal("4000100020003000", Settings.Default["accesscode"]);
                Assert.True((bool)Settings.Default["active"] && (bool)Settings.Default["connectionAutoEnable"]);

                Preferences.Set("", active: false, autoConnect: false);
                Ui.Open(freeCard: true).Dispose();
                Assert.Contains("No more available free cards!", Ui.Messages);
                Assert.Equal("", Settings.Default["accesscode"]);
            }
            BrandUtil.freeCard = false;
        }

        [Fact]
        public void SavePersistsAndInactiveDisconnects()
        {
            Preferences.Set("");
            // Air.Write gives an interface of the adapter named in the file, the same adapter the
            // window's client finds, so its InterfaceState shows what the window did.
            WlanClient.WlanInterface adapter = Air.Write("network HotspotTest 90");
            using (frmPreferences form = Ui.Open())
            {
                Air.ScanAndWait(adapter);
                Assert.Equal(Wlan.WlanInterfaceState.Connected, adapter.InterfaceState);
                // A first save with nothing changed comes before the real change, so the removal
                // checked below must undo listeners added more than once.
                Ui.Raise(form, "btnSave_Click");

                Ui.Control<CheckBox>(form, "cbActive").Checked = false;
                Ui.Control<MaskedTextBox>(form, "mbAccessCode").Text = Hotspot.Known;
                Ui.Control<CheckBox>(form, "cbNotifications").Checked = false;
                Ui.Control<CheckBox>(form, "cbSound").Checked = true;
                Ui.Raise(form, "btnSave_Click");
                Assert.Equal(Wlan.WlanInterfaceState.Disconnected, adapter.InterfaceState);

                // With the listeners removed, however often they were added, a scan no longer
                // reaches ScanListener.
                var log = new SwLog();
                Air.ScanAndWait(adapter);
                Assert.False(log.Has("Scan Action Received"));
            }

            // Reload replaces the in-memory settings with the saved ones, so the reopened window
            // shows only what the second save persisted.
            Settings.Default.Reload();
            using (frmPreferences form = Ui.Open())
            {
                Assert.False(Ui.Control<CheckBox>(form, "cbActive").Checked);
                Assert.Equal(Hotspot.Known, Ui.Control<MaskedTextBox>(form, "mbAccessCode").Text);
                Assert.True(Ui.Control<CheckBox>(form, "cbAutoConnect").Checked);
                Assert.False(Ui.Control<CheckBox>(form, "cbNotifications").Checked);
                Assert.True(Ui.Control<CheckBox>(form, "cbSound").Checked);
            }
        }

        /// <summary>Opens the window and logs in to HotspotTest by a click on Scan.</summary>
        static frmPreferences LogIn(out WlanClient.WlanInterface adapter)
        {
            Preferences.Set(Hotspot.Known);
            adapter = Air.Write("network HotspotTest 90");
            frmPreferences form = Ui.Open();
            // The login ends after the click returns, so Wait.Until pumps messages until Log off
            // is enabled, the sign that it succeeded.
            Ui.Raise(form, "tsbScan_Click");
            Assert.True(Wait.Until(() => form.tsbLogoff.Enabled));
            return form;
        }

        [Fact]
        public void ScanLogsIn()
        {
            using (var hotspot = new Hotspot())
            using (frmPreferences form = LogIn(out WlanClient.WlanInterface adapter))
            {
                Assert.Equal("Connected to: HotspotTest", Ui.Status(form));
                Assert.True(form.tsbDisconnect.Enabled && form.tsmiLogOff.Enabled);
                Assert.False(form.tsbScan.Enabled || form.tsmiScan.Enabled);
                Assert.True(hotspot.Printed("stat bazna=HotspotTest"));
                Assert.True(SWUtil.haveConnection());
            }
        }

        [Fact]
        public void TrayScanWithUnknownCodeFailsLogin()
        {
            Preferences.Set("1111222233334444");
            Air.Write("network HotspotTest 90");
            var log = new SwLog();
            using (new Hotspot())
            using (frmPreferences form = Ui.Open())
            {
                Ui.Raise(form, "contextMenuStrip1_ItemClicked", new ToolStripItemClickedEventArgs(form.tsmiScan));
                Assert.True(Wait.Until(() => log.Has("Error connecting to HotspotTest. Login Failed")));
                Assert.True(form.tsbScan.Enabled);
                Assert.False(form.tsbLogoff.Enabled);
            }
        }

        [Fact]
        public void StatusShowsNetworkAndCard()
        {
            using (new Hotspot())
            using (frmPreferences form = LogIn(out WlanClient.WlanInterface adapter))
            {
                Ui.Raise(form, "tsbStatus_Click");
                string status = Ui.Messages.Last();
                Assert.Contains("Connected to: HotspotTest", status);
                Assert.Contains("Service:    Premium\nActivated:  2026-01-01\nExpiration: 2027-01-01\nLimit:      10 GB\nTraffic:    2.4 GB\nUsed:       24%", status);

                Settings.Default["accesscode"] = "1111222233334444";
                Ui.Raise(form, "contextMenuStrip1_ItemClicked", new ToolStripItemClickedEventArgs(Ui.Control<ToolStripItem>(form, "tsmiInfo")));
                Assert.Contains("Service:    N/A", Ui.Messages.Last());
            }
        }

        [Fact]
        public void LogOffCallsGateway()
        {
            using (new Hotspot())
            using (frmPreferences form = LogIn(out WlanClient.WlanInterface adapter))
            {
                Ui.Raise(form, "tsbLogoff_Click");
                Assert.False(SWUtil.haveConnection());
                Assert.Null(WISPrUtil.getLogOffUrl());
                Assert.True(form.tsbScan.Enabled);
                Assert.False(form.tsbLogoff.Enabled || form.tsbDisconnect.Enabled);
            }
        }

        [Fact]
        public void DisconnectLeavesHotspot()
        {
            using (new Hotspot())
            using (frmPreferences form = LogIn(out WlanClient.WlanInterface adapter))
            {
                Ui.Raise(form, "tsbDisconnect_Click");
                Assert.False(SWUtil.haveConnection());
                Assert.Equal(Wlan.WlanInterfaceState.Disconnected, adapter.InterfaceState);
                // tsmiScan comes back later than the click returns, hence the wait.
                Assert.True(Wait.Until(() => form.tsmiScan.Enabled));
                Assert.Equal("Disconnected", Ui.Status(form));
            }
        }

        [Fact]
        public void CloseLogsOffAndEnds()
        {
            using (new Hotspot())
            using (frmPreferences form = LogIn(out WlanClient.WlanInterface adapter))
            {
                Ui.Raise(form, "tsbClose_Click");
                Assert.True(form.IsDisposed);
                Assert.False(SWUtil.haveConnection());
                Assert.Equal(Wlan.WlanInterfaceState.Disconnected, adapter.InterfaceState);
            }

            Air.Write("network HotspotTest 90");
            using (frmPreferences form = Ui.Open())
            {
                Ui.Raise(form, "contextMenuStrip1_ItemClicked", new ToolStripItemClickedEventArgs(Ui.Control<ToolStripItem>(form, "tsmiClose")));
                Assert.True(form.IsDisposed);
            }
        }

        [Fact]
        public void WindowCloseKeepsItInTray()
        {
            Preferences.Set("");
            Air.Write("network HotspotTest 90");
            using (frmPreferences form = Ui.Open())
            {
                // Close must only hide the window, so it stays undisposed and can come back from
                // the tray icon or the Restore item.
                form.Close();
                Assert.False(form.IsDisposed);

                form.Hide();
                Ui.Raise(form, "notifyIcon1_MouseClick", new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
                Assert.True(form.Visible);
                Assert.Equal(FormWindowState.Normal, form.WindowState);

                form.Hide();
                Ui.Raise(form, "contextMenuStrip1_ItemClicked", new ToolStripItemClickedEventArgs(Ui.Control<ToolStripItem>(form, "tsmiRestore")));
                Assert.True(form.Visible);
            }
        }
    }
}
