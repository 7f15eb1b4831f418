// Stand-in for the NativeWifi wrapper of Windows' native WLAN service, which does not exist here:
// only the types and members that ZENNEVEL uses, over the simulated adapter of WlanClient.cs.
namespace NativeWifi
{
    public static class Wlan
    {
        public enum Dot11RadioState : uint
        {
            Unknown = 0,
            On = 1,
            Off = 2
        }

        /// <summary>
        /// The service's own states put an ad hoc state at 2, so Disconnecting through
        /// Authenticating carry numbers one lower here than there.
        /// </summary>
        public enum WlanInterfaceState
        {
            NotReady,
            Connected,
            Disconnecting,
            Disconnected,
            Associating,
            Discovering,
            Authenticating
        }

        public enum WlanNotificationCode
        {
            ScanComplete,
            Connected,
            Disconnected
        }

        public enum WlanProfileFlags
        {
            AllUser = 0
        }

        public enum WlanConnectionMode
        {
            Profile = 0
        }

        public enum Dot11BssType
        {
            Any = 3
        }

        public struct Dot11Ssid
        {
            public uint SSIDLength;
            public byte[] SSID;
        }

        public struct WlanAvailableNetwork
        {
            public Dot11Ssid dot11Ssid;
            public uint wlanSignalQuality;
        }

        public struct WlanBssEntry
        {
            public byte[] dot11Bssid;
        }

        public struct WlanProfileInfo
        {
            public string profileName;
        }

        public struct WlanNotificationData
        {
            public WlanNotificationCode NotificationCode;
        }

        public struct WlanConnectionNotificationData
        {
            public Dot11Ssid dot11Ssid;
            public string profileName;
        }

        public struct WlanConnectionAttributes
        {
            public string profileName;
        }

        public struct WlanPhyRadioState
        {
            public Dot11RadioState dot11SoftwareRadioState;
            public Dot11RadioState dot11HardwareRadioState;
        }

        public struct WlanRadioState
        {
            public WlanPhyRadioState[] PhyRadioState;
        }
    }
}
