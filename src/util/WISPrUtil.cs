/*
 * Supports the login and logoff flow. It cuts the WISPr XML block out of a portal page, reads and
 * clears the logoff URL and SSID kept in the application settings, and inspects WLAN interfaces to
 * find or drop the current connection. UI feedback goes through the open form named
 * "frmPreferences", found by name in Application.OpenForms. When that form is not open, status,
 * balloon and button updates do nothing, so the helpers can be called from background notification
 * code.
 */
using System;
using System.Windows.Forms;
using NativeWifi;
using System.ComponentModel;

namespace ZENNEVEL.util
{
    /*
     * Utility class for logOff and logIn functions
     */
    class WISPrUtil
    {
        public const string WISPR_TAG_NAME = "WISPAccessGatewayParam";


        /*
        * Parse only the <WISPAccessGatewayParam xmlns="http://www.wballiance.net/wispr_2_0/">..</WISPAccessGatewayParam> part of response
        * 
        * If the part contains no &amp;, every & character is escaped to &amp;
        */
        public static string getWISPrXML(string source)
        {
            string result = null;

            // Searches for the tag name without its closing bracket so that attributes such as
            // xmlns may follow it; the closing tag is searched only after the opening one.
            int firstIndex = source.IndexOf("<" + WISPR_TAG_NAME);
            int lastIndex = -1;
            if (firstIndex > -1)
            {
                int closeIndex = source.IndexOf("</" + WISPR_TAG_NAME + ">", firstIndex);
                if (closeIndex > -1)
                {
                    // Moves the end past the closing tag "</" + name + ">", which is the name
                    // length plus 3 characters: the 22-character name makes a 25-character tag, so
                    // a closing tag found at 100 ends at 125.
                    lastIndex = closeIndex + WISPR_TAG_NAME.Length + 3;
                }
            }

            if (firstIndex > -1 && lastIndex > -1 && lastIndex > firstIndex)
            {
                result = source.Substring(firstIndex, lastIndex - firstIndex);

                // Escaping is skipped once any "&amp;" is present, so an already escaped block is
                // not escaped twice; a null result means either tag was missing, and a null source
                // throws.
                if (!result.Contains("&amp;"))
                {
                    result = result.Replace("&", "&amp;");
                }

            }

            return result;
        }

        /*
         * Gets the LogOff url from Properties.Setting("logoffUrl")
         */
        public static string getLogOffUrl()
        {
            // Reads the setting through the indexer; blank or whitespace-only values are turned
            // into null so that callers test only for null.
            string res = Properties.Settings.Default["logOffUrl"].ToString();

            //trim if non-null
            if (res != null)
            {
                res = res.Trim();
                //if (res:empty) -> res:null
                if (res.Length == 0)
                {
                    res = null;
                }
            }
            return res;

        }

        /*
         * Gets name of the connected network or null if not connected
         */
        public static string getConnectedNetworkName()
        {
            string networkName = null;

            // Every interface is checked, so when several are connected, the profile name of the
            // last one wins; the profile name can differ from the broadcast SSID.
            WlanClient wlanClient = new WlanClient();
            foreach (WlanClient.WlanInterface wlanIface in wlanClient.Interfaces)
            {
                //find if connected
                if (wlanIface.InterfaceState.Equals(Wlan.WlanInterfaceState.Connected))
                {
                    networkName = wlanIface.CurrentConnection.profileName;
                }
            }//foreach

            return networkName;
        }

        /*
         * Clears logOffUrl and ssid in Properties.Settings
         */
        public static void logoffSettings()
        {
            // Clears both values in the in-memory settings and sets the status label to
            // "Disconnected"; nothing is saved here.
            Properties.Settings.Default["logOffUrl"] = "";
            Properties.Settings.Default["ssid"] = "";
            showStatusLabel("Disconnected");
        }

        public static void logoffSettings(string notification)
        {
            logoffSettings();
            showNotification(notification);
        }

        public static void showNotification(string notification)
        {
            // Uses a 1000 ms balloon timeout with an "Info" caption and icon.
            showNotification(1000, "Info", notification, System.Windows.Forms.ToolTipIcon.Info);
        }

        public static void showNotification(int timeout, string caption, String notification, System.Windows.Forms.ToolTipIcon icon)
        {
            //show balloon
            if ((bool)Properties.Settings.Default["notificationEnable"])
            {
                // A balloon is shown only when notifications are enabled and the preferences form
                // is open; otherwise the message is dropped.
                Form eForm = System.Windows.Forms.Application.OpenForms["frmPreferences"];
                if (eForm != null)
                {
                    frmPreferences form = (frmPreferences)eForm;
                    form.notifyIcon1.ShowBalloonTip(timeout, caption, notification, icon);
                }
            }
        }

        public static void showStatusLabel(string status)
        {
            // Does nothing when the preferences form is not open.
            Form eForm = System.Windows.Forms.Application.OpenForms["frmPreferences"];
            if (eForm != null)
            {
                frmPreferences form = (frmPreferences)eForm;
                form.toolStripStatusLabel1.Text = status;
            }
        }

        public static void changeLogoffButtons(bool enabled)
        {
            Form eForm = System.Windows.Forms.Application.OpenForms["frmPreferences"];
            if (eForm != null)
            {
                frmPreferences form = (frmPreferences)eForm;
                try
                {
                    // Swallowing InvalidOperationException lets a call that races with the form
                    // closing return quietly instead of failing the notification handler.
                    form.changeLogoffButtons(enabled);
                }
                catch (InvalidOperationException)
                {
                    // A notification thread got here while the window was closing.
                }
            }
        }


        /*
         * if connected to supported network - logs you out
         * Returns true if action was successful
         */
        public static bool disconnect()
        {
            // Returns true if at least one connected interface on a supported network was
            // disconnected; it stays false when no supported network is connected.
            bool logout = false;
            try
            {

                WlanClient wlanClient = new WlanClient();
                foreach (WlanClient.WlanInterface wlanIface in wlanClient.Interfaces)
                {
                    //find if connected
                    if (wlanIface.InterfaceState.Equals(Wlan.WlanInterfaceState.Connected))
                    {
                        // The profile name is passed as the SSID, and the BSSID is passed as an
                        // empty string.
                        String ssid = wlanIface.CurrentConnection.profileName;

                        //check if supported
                        if (SWUtil.isSupportedNetwork(ssid, ""))
                        {
                            try
                            {
                                // The loop goes on after a success, so every connected supported
                                // interface is disconnected.
                                wlanIface.Disconnect();
                                logout = true;
                            }
                            catch (Win32Exception e)
                            {
                                SWUtil.logToFile("Disconnect caught Win32Exception: " + e.Message);
                                if (SWUtil.logSW)
                                {
                                    Console.WriteLine("Disconnect caught : " + e.Message);
                                }
                                System.Windows.Forms.MessageBox.Show("Disconnect not supported!", "Error",
                                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                            catch (Exception e)
                            {
                                SWUtil.logToFile("Disconnect caught Exception: " + e.Message);
                                if (SWUtil.logSW)
                                {
                                    Console.WriteLine("Disconnect caught : " + e.Message);
                                }
                                System.Windows.Forms.MessageBox.Show("Disconnect not supported!", "Error",
                                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }
                       
                    }
                }//foreach
            }
            catch (Exception e)
            {
                // This outer catch covers failures while creating the WlanClient or listing its
                // interfaces; like the inner catches, it logs the error and shows the same message
                // box.
                SWUtil.logToFile("Disconnect caught Exception2: " + e.Message);
                if (SWUtil.logSW)
                {
                    Console.WriteLine("Disconnect caught : " + e.Message);
                }
                System.Windows.Forms.MessageBox.Show("Disconnect not supported!", "Error",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
            }


            return logout;
        }
    }
}
