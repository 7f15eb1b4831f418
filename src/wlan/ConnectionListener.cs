/*
 * Handles WLAN connection notifications. A "Disconnected" code clears the stored logoff state and
 * disables the logoff buttons. A connect code ("Connected", or "ConnectionComplete" on Windows XP)
 * resolves the SSID and finds the matching visible network to get the interface name, adapter MAC
 * and signal for the status label and notification. If the network is supported, the "active"
 * setting is true and an access code is stored, it posts client statistics and then logs in
 * through WISPrLogger; in every other case it clears the logoff state. Any other code falls
 * through to a check that clears the state when an interface is down.
 */
using System;
using NativeWifi;
using System.Collections.Specialized;
using ZENNEVEL.util;
using ZENNEVEL.logger;


namespace ZENNEVEL.wlan
{
    class ConnectionListener
    {

        /// <summary>
        /// Codes are compared as the text of the notification code's enum name, not as numbers.
        /// </summary>
        static String CONNECTED_CODE = "Connected";

        //Windows XP specific
        static String CONNECTED_CODE_XP = "ConnectionComplete";

        static String DISCONNECTED_CODE = "Disconnected";

        public static void wlanIface_WlanConnectionNotification(Wlan.WlanNotificationData notifyData, Wlan.WlanConnectionNotificationData connNotifyData)
        {

            if (SWUtil.logSW)
            {
                Console.WriteLine("ConnectionListener: Action Received: " + notifyData.NotificationCode);
            }

            SWUtil.logToFile("Connection Action Received: " + notifyData.NotificationCode);

             
            // This branch does not return, so the isDisconnected check at the end also runs for
            // the same notification.
            if (notifyData.NotificationCode.ToString().Equals(DISCONNECTED_CODE))
            {
                WISPrUtil.logoffSettings();
                WISPrUtil.changeLogoffButtons(false);  
            }
            if (notifyData.NotificationCode.ToString().Equals(CONNECTED_CODE) ||
                notifyData.NotificationCode.ToString().Equals(CONNECTED_CODE_XP))
            {
                if (SWUtil.logSWL)
                {
                    Console.WriteLine("Active WiFi Connection");
                }
                SWUtil.logToFile("Active WiFi Connection");

                // Uses the SSID bytes from the notification and falls back to the profile name
                // when they decode to an empty or blank string.
                string ssid = SWUtil.GetStringForSSID(connNotifyData.dot11Ssid);

                if (ssid == null || ssid.Trim().Length == 0)
                {
                    ssid = connNotifyData.profileName;
                }

                String interfaceName = ""; 
                String macAddress = "";

                //find the signal of connected network
                bool found = false;
                // Takes the first visible network whose decoded SSID equals the connected SSID
                // exactly; if none matches, the interface name and MAC stay empty and no status or
                // balloon is shown.
                WlanClient wlanClient = new WlanClient();
                foreach (WlanClient.WlanInterface wlanIface in wlanClient.Interfaces)
                {
                    //find signal for  for connected network
                    Wlan.WlanAvailableNetwork[] networks = wlanIface.GetAvailableNetworkList(0);
                    foreach (Wlan.WlanAvailableNetwork network in networks)
                    {
                        String ssidNet = SWUtil.GetStringForSSID(network.dot11Ssid);
                        if (ssid == ssidNet)
                        {
                            interfaceName = wlanIface.InterfaceName;
                            // The adapter's own address is formatted as 12 hex digits with no
                            // separators, which GetMacFromString turns into colon-separated pairs.
                            macAddress = SWUtil.GetMacFromString(wlanIface.NetworkInterface.GetPhysicalAddress().ToString());
                            if (SWUtil.logSW)
                            {
                                Console.WriteLine("ConnectionListener: Conected. SSID:" + ssid);
                            }

                            if (SWUtil.logSWL)
                            {
                                Console.WriteLine("Connected to: SSID:" + ssid);
                            }


                            // wlanSignalQuality is shown as a raw percentage, not converted to
                            // dBm.
                            SWUtil.logToFile("Limited connection to: " + ssid + ", signal: " + network.wlanSignalQuality + "%");
                            WISPrUtil.showStatusLabel("Connected to: " + ssid + ", signal: " + network.wlanSignalQuality + "%");
                            WISPrUtil.showNotification("Limited connection to: " + ssid + ", signal: " + network.wlanSignalQuality + "%");
                            found = true;
                            break;
                        }
                    }//foreach
                    if (found)
                    {
                        // Stops searching the remaining interfaces once a match has been found on
                        // this one.
                        break;
                    }
                }

                //is supported network
                if (SWUtil.isSupportedNetwork(ssid, ""))
                {
                    if (SWUtil.logSWL)
                    {
                        Console.WriteLine("Active SW Network");
                    }
                    SWUtil.logToFile("Active SW Network");

                    //check if app is active
                    bool active = (bool)Properties.Settings.Default["active"];
                    if (active)
                    {
                        string accesscode = Properties.Settings.Default["accesscode"].ToString();
                        // An empty access code leads to a logoff with a balloon telling the user,
                        // not to a login attempt.
                        if (accesscode.Length > 0)
                        {
                            if (SWUtil.logSW)
                            {
                                Console.WriteLine("ConnectionListener: Triing to login with Access code");
                            }
                            if (SWUtil.logSWL)
                            {
                                Console.WriteLine("Triing to login with Access code");
                            }
                            
                            // Statistics are sent before the login; since sendClientStats catches
                            // its own errors, a failed post does not stop the login.
                            sendClientStats(ssid, macAddress, interfaceName);
                            //login
                            WISPrLogger wisprLogger = new WISPrLogger();
                            // The access code is sent as the user name with an empty password, and
                            // the LoggerResult is not used.
                            wisprLogger.login(accesscode, "", ssid);
                        }
                        else
                        {
                            if (SWUtil.logSW)
                            {
                                Console.WriteLine("ConnectionListener: Accesscode not available");
                            }
                            if (SWUtil.logSWL)
                            {
                                Console.WriteLine("Accesscode not available");
                            }

                            SWUtil.logToFile("Accesscode not available!");
                            WISPrUtil.logoffSettings("Accesscode not available!");
                        }
                    }//if (active)
                    else
                    {
                        if (SWUtil.logSW)
                        {
                            Console.WriteLine("ConnectionListener: Application inactive");
                        }
                        SWUtil.logToFile("Application inactive");
                        WISPrUtil.logoffSettings();
                    }
                }//if (SWUtil.isSupportedNetwork(ssid))
                else
                {
                        if (SWUtil.logSW)
                        {
                            Console.WriteLine("ConnectionListener: Not a SW Access Point");
                        }
                        if (SWUtil.logSWL)
                        {
                            Console.WriteLine("Not a SW Access Point");
                        }

                        WISPrUtil.logoffSettings();
                }//if (SWUtil.isSupportedNetwork(ssid))
                             
                // Returning here skips the final isDisconnected check for connect codes.
                return;
            }//if (notifyData.NotificationCode.ToString().Equals(CONNECTED_CODE))
            
            

            // Runs for "Disconnected" and for every code other than the two connect codes.
            if (isDisconnected())
            {
                if (SWUtil.logSW)
                {
                    Console.WriteLine("ConnectionListener: Disconnected");
                }
                if (SWUtil.logSWL)
                {
                    Console.WriteLine("WiFi Dissabled or Disconnected");
                }
                WISPrUtil.logoffSettings();
            }
        } //wlanIface_WlanConnectionNotification

        /*
         * return true if at least one interface is disconnected, disconnecting or not ready
         */
        private static bool isDisconnected()
        {
            // True if any single interface is down, even while another is connected; with no
            // interfaces, it returns false.
            bool disconnected = false;

            WlanClient wlanClient = new WlanClient();
            foreach (WlanClient.WlanInterface wlanIface in wlanClient.Interfaces)
            {

                if (wlanIface.InterfaceState == Wlan.WlanInterfaceState.Disconnected ||
                    wlanIface.InterfaceState == Wlan.WlanInterfaceState.Disconnecting ||
                    wlanIface.InterfaceState == Wlan.WlanInterfaceState.NotReady)
                {
                    disconnected = true;
                }//if (wlanIface.InterfaceState)
            }//foreach (WlanClient.WlanInterface wlanIface in wlanClient.Interfaces)


            return disconnected;
        }

        /*
         * Send statistics for the connection to the server
         * Statistics contains: ssid, mac, platform, browser, interface name, page, is mobile
         */
        private static void sendClientStats(String ssid, String mac, String interfaceName)
        {
            // The keys are the field names posted to the statistics URL; HttpUtils URL-escapes
            // each value before sending.
            NameValueCollection parameters = new NameValueCollection();

            parameters.Add("bazna", ssid);
            parameters.Add("mac", mac);
            parameters.Add("platform", OSUtil.getWinOsName());
            parameters.Add("browser", "WISPr");
            parameters.Add("interface-name", interfaceName);
            parameters.Add("page", "WinWISPr");
            parameters.Add("mobile", "N");

            try
            {
                // The response body is ignored, and errors are printed only when logSW is on.
                HttpUtils.getUrlByPost(HttpUtils.SAVE_STATS_URL, parameters, null);
            }
            catch (Exception e)
            {
                if (SWUtil.logSW)
                {
                    Console.WriteLine("ConnectionListener.sendClientStats: error:" + e.Message);
                }
            }
        }

    }//end of class

}
