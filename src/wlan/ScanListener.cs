/*
 * Joins a supported network after a WLAN scan when the machine is neither connected nor busy and
 * no other saved network is in range. wlanIface_WlanNotification reacts to driver notifications
 * and scanXP to periodic calls. Both share the static lastCalled throttle and run the same chain:
 * user settings, isAlreadyConnected, isAnyPreferedNetworkAvailable, getSWNetwork, then load or
 * build a profile, store it for all users and connect by it. Status text and notifications go
 * through WISPrUtil, and progress is logged to the console and to SWUtil.logToFile.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using NativeWifi;
using ZENNEVEL.logger;
using ZENNEVEL.util;

namespace ZENNEVEL.wlan
{
    class ScanListener
    {
        //Garanti that does not cum more than one call in X miliseconds
        private static long lastCalled = -1;
        //Garanti that does not cum more than one notification for available network
        private static string notifiedSsid = null;
        /// <summary>
        /// Throttle window in milliseconds (10 s), shared with scanXP through lastCalled, so a
        /// driver notification that arrives within 10 s of a timer run, or the reverse, is ignored.
        /// </summary>
        private static int MIN_PERIOD_BTW_CALLS = 10000;
        /// <summary>
        /// Compared against NotificationCode.ToString(), so it must equal the enum member's name
        /// exactly.
        /// </summary>
        private static string SCAN_RESULTS_AVAILABLE = "ScanComplete";

        /// <summary>
        /// Handles a WLAN notification; after the throttle and settings checks, only a
        /// scan-complete code can start a connection attempt.
        /// </summary>
        public static void wlanIface_WlanNotification(Wlan.WlanNotificationData notifyData)
        {
            //throttle incoming messages
            DateTime now = DateTime.Now;
            // DateTime ticks are 100 ns, so dividing by TicksPerMillisecond (10000) gives
            // milliseconds, e.g. 10,000,000 ticks = 1000 ms.
            long millis = now.Ticks / TimeSpan.TicksPerMillisecond;
            if (SWUtil.logSW)
            {
                Console.WriteLine("wlanIface_WlanNotification: Action Received: " + notifyData.NotificationCode);
            }
            SWUtil.logToFile("Scan Action Received: "+notifyData.NotificationCode);

            // The comparison is strict: with lastCalled at 1,000,000, a call at 1,010,000 ms is
            // ignored and one at 1,010,001 proceeds. A value of -1 marks that no call has passed
            // yet.
            if (lastCalled == -1 || (millis-lastCalled) > MIN_PERIOD_BTW_CALLS)
            {
                // Stamped before any work, so even a call that then stops on the settings check or
                // on a non-scan code uses up the window.
                lastCalled = millis;
                //Load user preferences
                Boolean active = (Boolean)Properties.Settings.Default["active"];
                Boolean connectionAuto = (Boolean)Properties.Settings.Default["connectionAutoEnable"];
                
                // Settings are checked before the notification code, so while either setting is
                // off, every unthrottled notification of any kind shows the status hint in the
                // else branch.
                if (connectionAuto && (active != false))
                {
                    // Other notification codes do nothing here but have already reset the
                    // throttle.
                    if (notifyData.NotificationCode.ToString() == SCAN_RESULTS_AVAILABLE)
                    {
                        // Short-circuit: the saved-network scan and its notification run only when
                        // no interface is busy or connected.
                        if (!isAlreadyConnected() && !isAnyPreferedNetworkAvailable())
                        {
                            // Element 0 is the interface and element 1 the network, matching the
                            // casts below; null means no strong supported network was seen.
                            Object[] swNetwork = getSWNetwork();

                            if (swNetwork != null)
                            {
                                WlanClient.WlanInterface sc_wlanIface = (WlanClient.WlanInterface)swNetwork[0];
                                Wlan.WlanAvailableNetwork network = (Wlan.WlanAvailableNetwork)swNetwork[1];
                                // The SSID doubles as the profile name used for the lookup, for
                                // SetProfile and for Connect.
                                string ssid = SWUtil.GetStringForSSID(network.dot11Ssid);
                                double level = SWUtil.GetLevelForSignal(network.wlanSignalQuality);

                                if (SWUtil.logSW) { System.Console.WriteLine("ScanListener: Scan result found:" + network); }
                                if (SWUtil.logSWL) { System.Console.WriteLine("MITEVEX Network found. SSID:" + ssid + " Signal:" + level); }
                                SWUtil.logToFile("MITEVEX Network found. SSID:" + ssid + " Signal:" + level);

                                String profileXML = "";
                                try
                                {
                                    // Reads the saved profile named after the SSID; if that
                                    // throws, a minimal open, unencrypted ESS profile is built
                                    // from the scanned network instead.
                                    profileXML = sc_wlanIface.GetProfileXml(ssid);
                                }
                                catch (Exception e)
                                {
                                    //Probably this is voodoo because windows knows this wifi network (it saw it - is taking too fast the verification)
                                    profileXML = XMLUtils.createProfileXML(network, ssid);
                                    if (SWUtil.logSW) { System.Console.WriteLine("ScanListener: Profile error:" + e.Message); }
                                }

                                //Windows might see this access point as a new network because the signal level keep changing
                                //Lets create the profile anyway and connect
                                sc_wlanIface.SetProfile(Wlan.WlanProfileFlags.AllUser, profileXML, true);
                                // Connects in profile mode by the SSID name, relying on the
                                // profile just stored with overwrite set, so the XML from above is
                                // what gets used.
                                sc_wlanIface.Connect(Wlan.WlanConnectionMode.Profile, Wlan.Dot11BssType.Any, ssid);
                                if (SWUtil.logSW) { System.Console.WriteLine("ScanListener: Trying to connect"); }
                                SWUtil.logToFile("ScanListener: Trying to connect");
                            }
                        }
                        else
                        {
                            if (SWUtil.logSW) { System.Console.WriteLine("ScanListener: Not connecting because a prefered network is available OR it's already connected"); }
                            if (SWUtil.logSWL) { System.Console.WriteLine("Not connecting because a prefered network is available or it's already connected"); }
                            SWUtil.logToFile("Not connecting because a prefered network is available or it's already connected");
                        }
                        // Restamped after the work, so the next 10 s window starts once this
                        // attempt has been issued, not when it began.
                        lastCalled = System.DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                    }
                }
                else
                {
                    // Only the status label is updated; no log line is written on this path,
                    // unlike scanXP.
                    WISPrUtil.showStatusLabel("Please check 'Active' and 'Auto Connect'");
                }
            }
            else
            {
                if (SWUtil.logSW) { System.Console.WriteLine("ScanListener: Events to close, ignoring."); }
                // Elapsed time is integer-divided into whole seconds, e.g. 4,500 ms prints as 4s.
                if (SWUtil.logSWL) { System.Console.WriteLine("Another scan called in " + (((now.Ticks / TimeSpan.TicksPerMillisecond) - lastCalled) / 1000) + "s"); }
            }
        }

        //For Windows XP, the list of networks is published but the OSD does not generate a new event
        //Therefore a timer (WlanUtil.timerAllowedConnection) must call this method
        public static void scanXP(Object stateInfo)
        {
            //throttle incoming messages
            DateTime now = DateTime.Now;
            // Same throttle arithmetic as the notification handler, reading and writing the same
            // lastCalled, so the two paths throttle each other.
            long millis = now.Ticks / TimeSpan.TicksPerMillisecond;
            if (SWUtil.logSW) { System.Console.WriteLine("scanXP: Action Received."); }
            SWUtil.logToFile("WinXP Scan Complete Received");

            // Unlike the notification handler, no notification code is checked: each unthrottled
            // call with both settings on scans and may connect.
            if (lastCalled == -1 || (millis - lastCalled) > MIN_PERIOD_BTW_CALLS)
            {
                lastCalled = millis;
                //Load user preferences
                Boolean active = (Boolean)Properties.Settings.Default["active"];
                Boolean connectionAuto = (Boolean)Properties.Settings.Default["connectionAutoEnable"];

                // The nested checks match the combined test in wlanIface_WlanNotification; failing
                // either one falls through to the hint at the end.
                if (connectionAuto)
                {
                    if (active)
                    {
                        // Same gate order: connection state first, then saved networks, then the
                        // supported network search.
                        if (!isAlreadyConnected() && !isAnyPreferedNetworkAvailable())
                        {
                            Object[] swNetwork = getSWNetwork();

                            if (swNetwork != null)
                            {
                                WlanClient.WlanInterface sc_wlanIface = (WlanClient.WlanInterface)swNetwork[0];
                                Wlan.WlanAvailableNetwork network = (Wlan.WlanAvailableNetwork)swNetwork[1];
                                string ssid = SWUtil.GetStringForSSID(network.dot11Ssid);
                                double level = SWUtil.GetLevelForSignal(network.wlanSignalQuality);

                                if (SWUtil.logSW) { System.Console.WriteLine("ScanListener: Scan result found:" + network); }
                                if (SWUtil.logSWL) { System.Console.WriteLine("MITEVEX Network found. SSID:" + ssid + " Signal:" + level); }
                                SWUtil.logToFile("scanXP:MITEVEX Network found. SSID:" + ssid + " Signal:" + level);
                                String profileXML = "";
                                try
                                {
                                    profileXML = sc_wlanIface.GetProfileXml(ssid);
                                }
                                catch (Exception e)
                                {
                                    //Probably this is voodoo because windows knows this wifi network (it saw it - is taking too fast the verification)
                                    profileXML = XMLUtils.createProfileXML(network, ssid);
                                    if (SWUtil.logSW) { System.Console.WriteLine("ScanListener: Profile error:" + e.Message); }
                                }

                                //Windows might see this access point as a new network because the signal level keep changing
                                //Lets create the profile anyway and connect
                                sc_wlanIface.SetProfile(Wlan.WlanProfileFlags.AllUser, profileXML, true);
                                sc_wlanIface.Connect(Wlan.WlanConnectionMode.Profile, Wlan.Dot11BssType.Any, ssid);
                                if (SWUtil.logSW) { System.Console.WriteLine("ScanListener: Trying to connect"); }
                                SWUtil.logToFile("scanXP:ScanListener: Trying to connect");

                            } else
                            {
                                // Logged only here; the notification path stays silent when no
                                // supported network is found.
                                SWUtil.logToFile("scanXP:No MITEVEX Signal Available");
                            }
                        }
                        else
                        {
                            if (SWUtil.logSW) { System.Console.WriteLine("ScanListener: Not connecting because a prefered network is available OR it's already connected"); }
                            if (SWUtil.logSWL) { System.Console.WriteLine("Not connecting because a prefered network is available or it's already connected"); }
                            SWUtil.logToFile("scanXP:Not connecting because a prefered network is available or it's already connected");
                        }
                        // Restamped after the attempt, as in the notification path.
                        lastCalled = System.DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                        // Returning here keeps the settings hint below from showing after a normal
                        // scan.
                        return;
                    }
                }
                // Reached only when auto-connect or active is off, and the hint is logged to file
                // as well.
                WISPrUtil.showStatusLabel("Please check 'Active' and 'Auto Connect'");
                SWUtil.logToFile("scanXP:Please check 'Active' and 'Auto Connect'");
            }
            else
            {
                if (SWUtil.logSW) { System.Console.WriteLine("ScanListener: Events to close, ignoring."); }
                if (SWUtil.logSWL) { System.Console.WriteLine("Another scan called in " + (((now.Ticks / TimeSpan.TicksPerMillisecond) - lastCalled) / 1000) + "s"); }
                // The throttled call is also logged to file here, with the same whole-second
                // rounding.
                SWUtil.logToFile("scanXP:Another scan called in " + (((now.Ticks / TimeSpan.TicksPerMillisecond) - lastCalled) / 1000) + "s");
            }
        }

        /// <summary>
        /// Returns true as soon as one interface is connected or busy; the interfaces after it are
        /// not checked.
        /// </summary>
        private static Boolean isAlreadyConnected()
        {
            // Holds the verdict for the current interface only and is overwritten on each pass, so
            // false after the loop means no interface ended up busy or connected.
            Boolean status = false;
            //Discover the MITEVEX Network
            WlanClient client = new WlanClient();
            foreach (WlanClient.WlanInterface wlanIface in client.Interfaces)
            {
                System.Console.WriteLine("WlanInterfaceState: " + wlanIface.InterfaceState.ToString());
                SWUtil.logToFile("WlanInterfaceState: "+wlanIface.InterfaceState.ToString());
                
                // Associating, authenticating, discovering and connected all count as busy, so a
                // connection in progress also blocks a new attempt.
                status = wlanIface.InterfaceState.Equals(Wlan.WlanInterfaceState.Associating) ||
                           wlanIface.InterfaceState.Equals(Wlan.WlanInterfaceState.Authenticating) ||
                           wlanIface.InterfaceState.Equals(Wlan.WlanInterfaceState.Connected)||
                           wlanIface.InterfaceState.Equals(Wlan.WlanInterfaceState.Discovering);

                // A connected supported profile is probed while WISPrUtil.getLogOffUrl() returns
                // null: the status URL is fetched, and unless the result equals the CONNECTED
                // string, the interface is treated as not connected so a login can still happen.
                if(status && wlanIface.InterfaceState.Equals(Wlan.WlanInterfaceState.Connected)
                    && SWUtil.isSupportedNetwork(wlanIface.CurrentConnection.profileName,"") && WISPrUtil.getLogOffUrl()==null)
                {
                    //Windows connected to the network but user did not pass thought Internet Agreement
                    //Force to disconnect
                    WebLogger wl = new WebLogger();
                    string ret = HttpUtils.getUrl(wl.BLOCKED_URL);
                    if (!ret.Equals(wl.CONNECTED))
                    {
                        // Clearing status also skips the label and the break below, so the loop
                        // moves on to the next interface.
                        status = false;
                        SWUtil.logToFile("Connected to MITEVEX Network: " + wlanIface.CurrentConnection.profileName + " with no LogOff URL");
                    }
                }

                if (status && SWUtil.logSWL)
                {
                    Console.WriteLine("Already connected to: " + wlanIface.CurrentConnection.profileName);
                    SWUtil.logToFile("Already connected to: " + wlanIface.CurrentConnection.profileName);
                }
                
                // On a busy or connected interface, the label shows the profile name, worded by
                // whether it is a supported network, and the search stops.
                if (status)
                {
                    //Show MITEVEX Connection in the applet
                    if (SWUtil.isSupportedNetwork(wlanIface.CurrentConnection.profileName, ""))
                    {
                        WISPrUtil.showStatusLabel("Connected to: " + wlanIface.CurrentConnection.profileName);
                    } else
                    {
                        WISPrUtil.showStatusLabel("Already connected to: " + wlanIface.CurrentConnection.profileName);
                    }
                    break;
                }
            }
            // With no interfaces, this returns false.
            return status;
        }

        /// <summary>
        /// Searches each interface's available networks in order and returns the first one that is
        /// strong enough and passes SWUtil.isSupportedNetwork, as {interface, network}.
        /// </summary>
        private static Object[] getSWNetwork()
        {
            Boolean found = false;
            //Discover the MITEVEX Network
            WlanClient client = new WlanClient();
            foreach (WlanClient.WlanInterface wlanIface in client.Interfaces)
            {
                try
                {
                    Wlan.WlanAvailableNetwork[] networks = wlanIface.GetAvailableNetworkList(0);
                    foreach (Wlan.WlanAvailableNetwork network in networks)
                    {
                        string ssid = SWUtil.GetStringForSSID(network.dot11Ssid);
                        double level = SWUtil.GetLevelForSignal(network.wlanSignalQuality);
                        
                        //Do not consider weak signals.
                        if (level >= -75)
                        {
                            // Weak networks leave found untouched; since a match returns at once,
                            // found is false whenever the loop continues.
                            found = SWUtil.isSupportedNetwork(ssid, "");
                        } else
                        {
                            if (SWUtil.logSW) { System.Console.WriteLine("ScanListener.getSWNetwork: Weak Signal. SSID:" + ssid + " level:" + level); }
                            if (SWUtil.logSWL) { System.Console.WriteLine("Weak Signal. SSID:" + ssid + " level:" + level); }
                            SWUtil.logToFile("Weak Signal. SSID:" + ssid + " level:" + level);
                        }
                        
                        
                        if (found)
                        {
                            return new Object[] { wlanIface, network };
                        }
                    }
                }
                catch (Win32Exception e)
                {
                    SWUtil.logToFile("ScanNetworks caught Win32Exception: " + e.Message);
                    if (SWUtil.logSW) { System.Console.WriteLine("ScanNetworks caught : " + e.Message); }
                    MessageBox.Show("ScanNetworks not supported!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                catch (Exception e)
                {
                    SWUtil.logToFile("ScanNetworks caught Exception: " + e.Message);
                    if (SWUtil.logSW) { System.Console.WriteLine("ScanNetworks caught : " + e.Message); }
                    MessageBox.Show("ScanNetworks not supported!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            // Null when nothing matched on any interface or every interface failed.
            return null;
        }

        /// <summary>
        /// Answers whether a saved profile other than a supported network is in range. It first
        /// gathers all profile names from every interface, then all visible SSIDs, and then looks
        /// up each non-supported profile name, cleaned with SWUtil.cleanSSID, among the SSIDs.
        /// </summary>
        private static Boolean isAnyPreferedNetworkAvailable()
        {
            //Get the list of already profiled wifi networks
            List<string> listProfiles = new List<string>();
            //Get the list of networks near
            List<string> scanResult = new List<string>();
            Boolean found = false;

            WlanClient client = new WlanClient();
            foreach (WlanClient.WlanInterface wlanIface in client.Interfaces)
            {
                try
                {
                    // Null profile names are skipped; the same name on two interfaces is added
                    // twice, which does not change the result.
                    foreach (Wlan.WlanProfileInfo profileInfo in wlanIface.GetProfiles())
                    {
                        if (profileInfo.profileName != null)
                        {
                            listProfiles.Add(profileInfo.profileName);
                        }
                    }
                }
                catch (Win32Exception e)
                {
                    SWUtil.logToFile("GetProfiles caught Win32Exception: " + e.Message);
                    if (SWUtil.logSW) { System.Console.WriteLine("GetProfiles caught : " + e.Message); }
                    MessageBox.Show("GetProfiles not supported!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                catch (Exception e)
                {
                    SWUtil.logToFile("GetProfiles caught Exception: " + e.Message);
                    if (SWUtil.logSW) { System.Console.WriteLine("GetProfiles caught : " + e.Message); }
                    MessageBox.Show("GetProfiles not supported!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

            }
            
            // The list is never null here; with no saved profiles, the scan is skipped and false
            // is returned.
            if (listProfiles != null && listProfiles.Count!=0)
            {
                //Discover the available Wireless Networks
                foreach (WlanClient.WlanInterface wlanIface in client.Interfaces)
                {
                    try
                    {
                        Wlan.WlanAvailableNetwork[] networks = wlanIface.GetAvailableNetworkList(0);
                        foreach (Wlan.WlanAvailableNetwork network in networks)
                        {
                            // SSIDs are stored raw while profile names are cleaned before lookup,
                            // so a match needs the cleaned profile name to equal the raw SSID.
                            scanResult.Add(SWUtil.GetStringForSSID(network.dot11Ssid));
                            if (SWUtil.logSW) { System.Console.WriteLine("ScanListener.isAnyPreferedNetworkAvailable: Adding scanResultKey:" + SWUtil.GetStringForSSID(network.dot11Ssid)); }
                        }
                    }
                    catch (Win32Exception e)
                    {
                        SWUtil.logToFile("ScanNetworks caught Win32Exception: " + e.Message);
                        if (SWUtil.logSW) { System.Console.WriteLine("ScanNetworks caught : " + e.Message); }
                        MessageBox.Show("ScanNetworks not supported!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    catch (Exception e)
                    {
                        SWUtil.logToFile("ScanNetworks caught Exception: " + e.Message);
                        if (SWUtil.logSW) { System.Console.WriteLine("ScanNetworks caught : " + e.Message); }
                        MessageBox.Show("ScanNetworks not supported!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }

                foreach (string ssid in listProfiles)
                {
                    // Supported networks are left out, so their own saved profiles never count as
                    // preferred.
                    if (!SWUtil.isSupportedNetwork(ssid,""))
                    {
                        // Overwritten per profile, but the loop breaks at the first match, so the
                        // returned value is true only if some non-supported profile was found.
                        found = scanResult.Contains(SWUtil.cleanSSID(ssid));
                        if (SWUtil.logSW) { System.Console.WriteLine("ScanListener.isAnyPreferedNetworkAvailable: looking for: " + SWUtil.cleanSSID(ssid) + (found ? " match" : " NO match")); }
                        if (SWUtil.logSWL) { System.Console.WriteLine("Found prefered network: " + SWUtil.cleanSSID(ssid)); }
                        if (found)
                        {
                            // The label updates on every match, while the notification below is
                            // shown only once per SSID in a row.
                            WISPrUtil.showStatusLabel("Use available network: " + SWUtil.cleanSSID(ssid));
                            //Just notify once
                            if (notifiedSsid!=null && notifiedSsid == SWUtil.cleanSSID(ssid))
                            {
                                break;
                            }
                            WISPrUtil.showNotification(1000, "Info", "Saved network available: " + SWUtil.cleanSSID(ssid), ToolTipIcon.Info);
                            notifiedSsid = SWUtil.cleanSSID(ssid);
                            break;
                        }
                    }
                }
            }
            // True tells both callers to skip connecting.
            return found;
        }
    }
}
