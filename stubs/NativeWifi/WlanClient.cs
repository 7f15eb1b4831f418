// Stand-in for the NativeWifi wrapper of Windows' native WLAN service, which does not exist here.
// The air is read from the text file named by the environment variable WLAN_AIR, with the lines
//   adapter NAME MAC on|off    an adapter (off: its software radio is off); the lines below it,
//                              up to the next adapter line, are its own
//   network SSID QUALITY       a network in range, signal quality 0-100
//   profile NAME               a profile Windows already holds
//   autoscan SECONDS           the adapter scans by itself while it is disconnected
// No file, or no adapter line: no adapter.
// As in the wrapper, each client has interface objects of its own, and so handlers of its own,
// over the adapters of the service; a notification reaches the handlers of every client.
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
        // One adapter per name, whichever client asks for it, as the WLAN service has one.
        private static readonly Dictionary<string, Adapter> adapters = new Dictionary<string, Adapter>();

        public WlanInterface[] Interfaces { get; private set; }

        public WlanClient()
        {
            Interfaces = ReadAir().ConvertAll(adapter => new WlanInterface(adapter)).ToArray();
        }

        private static List<Adapter> ReadAir()
        {
            var found = new List<Adapter>();
            var lines = new Dictionary<Adapter, List<string[]>>();
            string file = Environment.GetEnvironmentVariable("WLAN_AIR");
            if (file == null || !File.Exists(file))
                return found;
            string air;
            // Shared, so that the file can be written again while a client reads it.
            using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                air = reader.ReadToEnd();
            Adapter adapter = null;
            foreach (string line in air.Split('\n'))
            {
                string[] f = line.Split(new[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length == 4 && f[0] == "adapter")
                {
                    lock (adapters)
                    {
                        if (!adapters.TryGetValue(f[1], out adapter))
                            adapters[f[1]] = adapter = new Adapter(f[1]);
                    }
                    adapter.mac = PhysicalAddress.Parse(f[2].Replace(":", "").Replace("-", "").ToUpperInvariant());
                    adapter.radioOn = f[3] == "on";
                    found.Add(adapter);
                    lines[adapter] = new List<string[]>();
                }
                else if (adapter != null)
                    lines[adapter].Add(f);
            }
            foreach (Adapter each in found)
                each.Read(lines[each]);
            return found;
        }

        private static Wlan.Dot11Ssid ToSsid(string name)
        {
            // The array is exactly the name's ASCII bytes, whereas the native DOT11_SSID has a
            // fixed 32-byte array whose used part SSIDLength gives.
            byte[] bytes = Encoding.ASCII.GetBytes(name);
            return new Wlan.Dot11Ssid { SSID = bytes, SSIDLength = (uint)bytes.Length };
        }

        // An adapter of the service: its state, and the interface objects that have handlers on it.
        internal class Adapter
        {
            internal readonly string name;
            internal PhysicalAddress mac;
            internal bool radioOn;
            internal Wlan.WlanAvailableNetwork[] networks;
            internal List<string> airProfiles;
            internal readonly Dictionary<string, string> savedProfiles = new Dictionary<string, string>();
            internal string connectedProfile;
            internal Wlan.WlanInterfaceState state = Wlan.WlanInterfaceState.Disconnected;
            internal readonly List<WlanInterface> listeners = new List<WlanInterface>();
            private int autoscanSeconds;
            private Timer autoscanTimer;

            internal Adapter(string name)
            {
                this.name = name;
            }

            internal void Read(List<string[]> lines)
            {
                var found = new List<Wlan.WlanAvailableNetwork>();
                var profiles = new List<string>();
                int autoscan = 0;
                foreach (string[] f in lines)
                {
                    if (f.Length == 3 && f[0] == "network")
                        found.Add(new Wlan.WlanAvailableNetwork { dot11Ssid = ToSsid(f[1]), wlanSignalQuality = uint.Parse(f[2]) });
                    else if (f.Length == 2 && f[0] == "profile")
                        profiles.Add(f[1]);
                    else if (f.Length == 2 && f[0] == "autoscan")
                        autoscan = int.Parse(f[1]);
                }
                networks = found.ToArray();
                airProfiles = profiles;
                SetAutoscan(autoscan);
            }

            // As the service does, notifications reach the handlers on another thread.
            internal void Raise(Wlan.WlanNotificationCode code, Wlan.WlanConnectionNotificationData? connection)
            {
                var data = new Wlan.WlanNotificationData { NotificationCode = code };
                WlanInterface[] heard;
                lock (listeners)
                    heard = listeners.ToArray();
                ThreadPool.QueueUserWorkItem(state =>
                {
                    foreach (WlanInterface listener in heard)
                    {
                        WlanInterface.WlanNotificationEventHandler notification = listener.notificationHandlers;
                        WlanInterface.WlanConnectionNotificationEventHandler connectionNotification = listener.connectionHandlers;
                        if (connection == null && notification != null)
                            notification(data);
                        if (connection != null && connectionNotification != null)
                            connectionNotification(data, connection.Value);
                    }
                });
            }

            private void SetAutoscan(int seconds)
            {
                if (seconds == autoscanSeconds)
                    return;
                autoscanSeconds = seconds;
                if (autoscanTimer != null)
                    autoscanTimer.Dispose();
                autoscanTimer = seconds <= 0 ? null : new Timer(_ =>
                {
                    try
                    {
                        if (state == Wlan.WlanInterfaceState.Disconnected && radioOn)
                            new WlanInterface(this).Scan();
                    }
                    catch (Win32Exception)
                    {
                        // The radio was switched off in the file meanwhile.
                    }
                }, null, seconds * 1000, seconds * 1000);
            }
        }

        public class WlanInterface
        {
            public delegate void WlanNotificationEventHandler(Wlan.WlanNotificationData notifyData);
            public delegate void WlanConnectionNotificationEventHandler(Wlan.WlanNotificationData notifyData, Wlan.WlanConnectionNotificationData connNotifyData);

            private readonly Adapter adapter;
            internal WlanNotificationEventHandler notificationHandlers;
            internal WlanConnectionNotificationEventHandler connectionHandlers;

            internal WlanInterface(Adapter adapter)
            {
                this.adapter = adapter;
            }

            public event WlanNotificationEventHandler WlanNotification
            {
                add { lock (adapter.listeners) { notificationHandlers += value; Listen(); } }
                remove { lock (adapter.listeners) { notificationHandlers -= value; Listen(); } }
            }

            public event WlanConnectionNotificationEventHandler WlanConnectionNotification
            {
                add { lock (adapter.listeners) { connectionHandlers += value; Listen(); } }
                remove { lock (adapter.listeners) { connectionHandlers -= value; Listen(); } }
            }

            // The adapter notifies this object while it has a handler.
            private void Listen()
            {
                adapter.listeners.Remove(this);
                if (notificationHandlers != null || connectionHandlers != null)
                    adapter.listeners.Add(this);
            }

            public string InterfaceName { get { return adapter.name; } }

            /// <summary>
            /// Only the MAC is carried here, in a new object on each read; the wrapper instead
            /// returns the system's NetworkInterface whose Id matches the interface GUID.
            /// </summary>
            public NetworkInterface NetworkInterface { get { return new AirNetworkInterface(adapter.mac); } }

            public Wlan.WlanInterfaceState InterfaceState { get { return adapter.state; } }

            public Wlan.WlanConnectionAttributes CurrentConnection
            {
                get { return new Wlan.WlanConnectionAttributes { profileName = adapter.connectedProfile }; }
            }

            public Wlan.WlanRadioState RadioState
            {
                get
                {
                    // The hardware radio always reads On here, unlike the wrapper, which reports
                    // the driver's state; only the software state follows the file.
                    var phy = new Wlan.WlanPhyRadioState
                    {
                        dot11HardwareRadioState = Wlan.Dot11RadioState.On,
                        dot11SoftwareRadioState = adapter.radioOn ? Wlan.Dot11RadioState.On : Wlan.Dot11RadioState.Off
                    };
                    return new Wlan.WlanRadioState { PhyRadioState = new[] { phy } };
                }
            }

            public void Scan()
            {
                // Rereading the file lets a scan see edits to it, where the wrapper's scan asks
                // the driver to scan.
                ReadAir();
                if (!adapter.radioOn)
                    throw new Win32Exception("The radio of " + adapter.name + " is off.");
                adapter.Raise(Wlan.WlanNotificationCode.ScanComplete, null);
            }

            /// <summary>
            /// The flags are ignored, and the list is the one last read from the file, not a fresh
            /// query of the service.
            /// </summary>
            public Wlan.WlanAvailableNetwork[] GetAvailableNetworkList(int flags)
            {
                return adapter.networks;
            }

            public Wlan.WlanProfileInfo[] GetProfiles()
            {
                var names = new List<string>(adapter.airProfiles);
                lock (adapter.savedProfiles)
                    names.AddRange(adapter.savedProfiles.Keys);
                return names.ConvertAll(n => new Wlan.WlanProfileInfo { profileName = n }).ToArray();
            }

            /// <summary>
            /// Only profiles stored through SetProfile have XML here; a profile line of the file is
            /// listed by GetProfiles but throws here, while the service returns the XML of any
            /// profile it holds.
            /// </summary>
            public string GetProfileXml(string profileName)
            {
                lock (adapter.savedProfiles)
                {
                    string xml;
                    if (!adapter.savedProfiles.TryGetValue(profileName, out xml))
                        throw new Win32Exception("No profile " + profileName + ".");
                    return xml;
                }
            }

            /// <summary>
            /// The flags and overwrite are ignored and the XML is not validated, so a profile of
            /// the same name is always replaced, whereas the service refuses that when overwrite is
            /// false.
            /// </summary>
            public void SetProfile(Wlan.WlanProfileFlags flags, string profileXml, bool overwrite)
            {
                lock (adapter.savedProfiles)
                    adapter.savedProfiles[Load(profileXml).GetElementsByTagName("name")[0].InnerText] = profileXml;
            }

            // Joins the network in range whose SSID is the profile's.
            public void Connect(Wlan.WlanConnectionMode connectionMode, Wlan.Dot11BssType bssType, string profile)
            {
                // Mode and BSS type are ignored; the state turns Connected at once, and when no
                // network in range matches nothing happens, whereas the native connect is
                // asynchronous and reports a failure by notification.
                string ssid = Load(GetProfileXml(profile)).GetElementsByTagName("SSID")[0]["name"].InnerText;
                foreach (Wlan.WlanAvailableNetwork network in adapter.networks)
                {
                    if (Encoding.ASCII.GetString(network.dot11Ssid.SSID) == ssid)
                    {
                        adapter.connectedProfile = profile;
                        adapter.state = Wlan.WlanInterfaceState.Connected;
                        adapter.Raise(Wlan.WlanNotificationCode.Connected, new Wlan.WlanConnectionNotificationData { dot11Ssid = network.dot11Ssid, profileName = profile });
                        return;
                    }
                }
            }

            public void Disconnect()
            {
                adapter.connectedProfile = null;
                adapter.state = Wlan.WlanInterfaceState.Disconnected;
                adapter.Raise(Wlan.WlanNotificationCode.Disconnected, new Wlan.WlanConnectionNotificationData());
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
