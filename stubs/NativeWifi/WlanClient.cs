// Stand-in for the NativeWifi wrapper of Windows' native WLAN service, which does not exist here.
// The air is read from the text file named by the environment variable WLAN_AIR, with the lines
//   adapter NAME MAC on|off    the adapter (off: its software radio is off)
//   network SSID QUALITY       a network in range, signal quality 0-100
//   profile NAME               a profile Windows already holds
//   autoscan SECONDS           the adapter scans by itself while it is disconnected
// No file, or no adapter line: no adapter.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Xml;

namespace NativeWifi
{
    public class WlanClient
    {
        // One object per adapter, whichever client asks for it, as the WLAN service has one.
        private static readonly Dictionary<string, WlanInterface> adapters = new Dictionary<string, WlanInterface>();

        public WlanInterface[] Interfaces { get; private set; }

        public WlanClient()
        {
            WlanInterface adapter = ReadAir();
            Interfaces = adapter == null ? new WlanInterface[0] : new[] { adapter };
        }

        private static WlanInterface ReadAir()
        {
            string file = Environment.GetEnvironmentVariable("WLAN_AIR");
            if (file == null || !File.Exists(file))
                return null;
            WlanInterface adapter = null;
            var networks = new List<Wlan.WlanAvailableNetwork>();
            var profiles = new List<string>();
            int autoscan = 0;
            foreach (string line in File.ReadAllLines(file))
            {
                string[] f = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length == 4 && f[0] == "adapter")
                {
                    lock (adapters)
                    {
                        if (!adapters.TryGetValue(f[1], out adapter))
                            adapters[f[1]] = adapter = new WlanInterface(f[1]);
                    }
                    adapter.mac = PhysicalAddress.Parse(f[2].Replace(":", "").Replace("-", "").ToUpperInvariant());
                    adapter.radioOn = f[3] == "on";
                }
                else if (f.Length == 3 && f[0] == "network")
                    networks.Add(new Wlan.WlanAvailableNetwork { dot11Ssid = ToSsid(f[1]), wlanSignalQuality = uint.Parse(f[2]) });
                else if (f.Length == 2 && f[0] == "profile")
                    profiles.Add(f[1]);
                else if (f.Length == 2 && f[0] == "autoscan")
                    autoscan = int.Parse(f[1]);
            }
            if (adapter != null)
            {
                adapter.networks = networks.ToArray();
                adapter.airProfiles = profiles;
                adapter.SetAutoscan(autoscan);
            }
            return adapter;
        }

        private static Wlan.Dot11Ssid ToSsid(string name)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(name);
            return new Wlan.Dot11Ssid { SSID = bytes, SSIDLength = (uint)bytes.Length };
        }

        public class WlanInterface
        {
            public delegate void WlanNotificationEventHandler(Wlan.WlanNotificationData notifyData);
            public delegate void WlanConnectionNotificationEventHandler(Wlan.WlanNotificationData notifyData, Wlan.WlanConnectionNotificationData connNotifyData);

            private readonly string name;
            internal PhysicalAddress mac;
            internal bool radioOn;
            internal Wlan.WlanAvailableNetwork[] networks;
            internal List<string> airProfiles;
            private readonly Dictionary<string, string> savedProfiles = new Dictionary<string, string>();
            private string connectedProfile;
            private int autoscanSeconds;
            private Timer autoscanTimer;
            private WlanNotificationEventHandler notificationHandlers;
            private WlanConnectionNotificationEventHandler connectionHandlers;

            internal WlanInterface(string name)
            {
                this.name = name;
                InterfaceState = Wlan.WlanInterfaceState.Disconnected;
            }

            // A handler already subscribed is not added a second time.
            public event WlanNotificationEventHandler WlanNotification
            {
                add { lock (this) if (notificationHandlers == null || Array.IndexOf(notificationHandlers.GetInvocationList(), value) < 0) notificationHandlers += value; }
                remove { lock (this) notificationHandlers -= value; }
            }

            public event WlanConnectionNotificationEventHandler WlanConnectionNotification
            {
                add { lock (this) if (connectionHandlers == null || Array.IndexOf(connectionHandlers.GetInvocationList(), value) < 0) connectionHandlers += value; }
                remove { lock (this) connectionHandlers -= value; }
            }

            public string InterfaceName { get { return name; } }

            public NetworkInterface NetworkInterface { get { return new AirNetworkInterface(mac); } }

            public Wlan.WlanInterfaceState InterfaceState { get; private set; }

            public Wlan.WlanConnectionAttributes CurrentConnection
            {
                get { return new Wlan.WlanConnectionAttributes { profileName = connectedProfile }; }
            }

            public Wlan.WlanRadioState RadioState
            {
                get
                {
                    var phy = new Wlan.WlanPhyRadioState
                    {
                        dot11HardwareRadioState = Wlan.Dot11RadioState.On,
                        dot11SoftwareRadioState = radioOn ? Wlan.Dot11RadioState.On : Wlan.Dot11RadioState.Off
                    };
                    return new Wlan.WlanRadioState { PhyRadioState = new[] { phy } };
                }
            }

            public void Scan()
            {
                ReadAir();
                if (!radioOn)
                    throw new Win32Exception("The radio of " + name + " is off.");
                Raise(Wlan.WlanNotificationCode.ScanComplete, null);
            }

            public Wlan.WlanAvailableNetwork[] GetAvailableNetworkList(int flags)
            {
                return networks;
            }

            public Wlan.WlanProfileInfo[] GetProfiles()
            {
                var names = new List<string>(airProfiles);
                lock (savedProfiles)
                    names.AddRange(savedProfiles.Keys);
                return names.ConvertAll(n => new Wlan.WlanProfileInfo { profileName = n }).ToArray();
            }

            public string GetProfileXml(string profileName)
            {
                lock (savedProfiles)
                {
                    string xml;
                    if (!savedProfiles.TryGetValue(profileName, out xml))
                        throw new Win32Exception("No profile " + profileName + ".");
                    return xml;
                }
            }

            public void SetProfile(Wlan.WlanProfileFlags flags, string profileXml, bool overwrite)
            {
                lock (savedProfiles)
                    savedProfiles[Load(profileXml).GetElementsByTagName("name")[0].InnerText] = profileXml;
            }

            // Joins the network in range whose SSID is the profile's.
            public void Connect(Wlan.WlanConnectionMode connectionMode, Wlan.Dot11BssType bssType, string profile)
            {
                string ssid = Load(GetProfileXml(profile)).GetElementsByTagName("SSID")[0]["name"].InnerText;
                foreach (Wlan.WlanAvailableNetwork network in networks)
                {
                    if (Encoding.ASCII.GetString(network.dot11Ssid.SSID) == ssid)
                    {
                        connectedProfile = profile;
                        InterfaceState = Wlan.WlanInterfaceState.Connected;
                        Raise(Wlan.WlanNotificationCode.Connected, new Wlan.WlanConnectionNotificationData { dot11Ssid = network.dot11Ssid, profileName = profile });
                        return;
                    }
                }
            }

            public void Disconnect()
            {
                connectedProfile = null;
                InterfaceState = Wlan.WlanInterfaceState.Disconnected;
                Raise(Wlan.WlanNotificationCode.Disconnected, new Wlan.WlanConnectionNotificationData());
            }

            // As the service does, notifications reach the handlers on another thread.
            private void Raise(Wlan.WlanNotificationCode code, Wlan.WlanConnectionNotificationData? connection)
            {
                var data = new Wlan.WlanNotificationData { NotificationCode = code };
                WlanNotificationEventHandler notification = notificationHandlers;
                WlanConnectionNotificationEventHandler connectionNotification = connectionHandlers;
                ThreadPool.QueueUserWorkItem(state =>
                {
                    if (connection == null && notification != null)
                        notification(data);
                    if (connection != null && connectionNotification != null)
                        connectionNotification(data, connection.Value);
                });
            }

            internal void SetAutoscan(int seconds)
            {
                if (seconds == autoscanSeconds)
                    return;
                autoscanSeconds = seconds;
                if (autoscanTimer != null)
                    autoscanTimer.Dispose();
                autoscanTimer = seconds <= 0 ? null : new Timer(state =>
                {
                    try
                    {
                        if (InterfaceState == Wlan.WlanInterfaceState.Disconnected && radioOn)
                            Scan();
                    }
                    catch (Win32Exception)
                    {
                        // The radio was switched off in the file meanwhile.
                    }
                }, null, seconds * 1000, seconds * 1000);
            }

            private static XmlDocument Load(string profileXml)
            {
                var doc = new XmlDocument();
                doc.LoadXml(profileXml);
                return doc;
            }
        }

        private class AirNetworkInterface : NetworkInterface
        {
            private readonly PhysicalAddress mac;

            public AirNetworkInterface(PhysicalAddress mac)
            {
                this.mac = mac;
            }

            public override PhysicalAddress GetPhysicalAddress()
            {
                return mac;
            }
        }
    }
}
