/*
 * Decides from the SSID whether a network is one the client should log into, turns native WLAN
 * structures (SSID bytes, BSSID bytes, signal quality) into strings and numbers, probes Internet
 * access, and appends timestamped lines to sw.log. The three static flags are shared by every
 * caller: logSW gates debug console output, logSWL gates short status console output, and logFile
 * gates all writes to sw.log.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using ZENNEVEL.logger;
using NativeWifi;

namespace ZENNEVEL.util
{
    class SWUtil
    {
        //debug info
        public static bool logSW = false;
        //tipo info
        public static bool logSWL = true;
        //info to sw.log file
        public static bool logFile = true;

        /*
         * decides if the client will try to make open connection in a SW private network
         */
        public static bool isSupportedNetwork(string ssid, string bssid)
        {
            bool support = false;
            if (ssid!=null)
            {
                // Both checks strip quote characters first; a null SSID short-circuits to false
                // without calling either.
                support = isTest(ssid, bssid) || isElroFenPublic(ssid, bssid);

                if (logSW)
                {
                    Console.WriteLine("SWUtil.isSupportedNetwork: ssid=" + ssid + " res=" + support);
                }
            }

            return support;
        }

        private static bool isTest(string ssid, string bssid)
        {
            ssid = cleanSSID(ssid);
            // Exact, case-sensitive match, so "hotspottest" is not supported.
            return ssid!=null && ssid.Equals("HotspotTest");
        }


        private static bool isElroFenPublic(string ssid, string bssid)
        {
            ssid = cleanSSID(ssid);
            // Lower-casing makes the prefix test case-insensitive, so "ElroFen-Guest" and
            // "ELROFEN" both match.
            return ssid!=null && ssid.ToLower().StartsWith("elrofen");
        }

        /*
         * Checks if the client is connected to Internet and if the client has Open access
         */
        public static bool haveConnection()
        {
            WebLogger wl = new WebLogger();
            // Fetches BLOCKED_URL with the default retry count; true only when the body equals
            // CONNECTED exactly, and an exception from the last retry propagates to the caller.
            String result = HttpUtils.getUrl(wl.BLOCKED_URL);

            return result != null && result.Equals(wl.CONNECTED);
        }

        /*
        * remove " characters from SSID
        * first and last characters are " when connected  to access
        * 
        * returns null if ssid==null
        */
        public static string cleanSSID(String SSID)
        {
            String res = null;
            if (SSID != null)
            {
                // Removes every quote anywhere in the string, not just the first and last
                // characters, e.g. "\"Cafe\"" becomes Cafe.
                res = SSID.Replace("\"", "");
            }
            return res;
        }


        public static String GetStringForSSID(Wlan.Dot11Ssid ssid)
        {
            // Only the first SSIDLength bytes are decoded; ASCII decoding turns any byte above 127
            // into '?'.
            return Encoding.ASCII.GetString(ssid.SSID, 0, (int)ssid.SSIDLength);
        }

        public static double GetLevelForSignal(uint wlanSignalQuality)
        {
            // The division is on an unsigned integer, so it truncates before the subtraction:
            // quality 75 gives 37 - 100.0 = -63.0, 0 gives -100.0 and 100 gives -50.0.
            return (wlanSignalQuality / 2) - 100.0;
        }

        public static String GetMacByBssid(Wlan.WlanBssEntry wlanBssEntry)
        {
            byte[] macAddr = wlanBssEntry.dot11Bssid;
            var str = new string[macAddr.Length];
            for (int i = 0; i < macAddr.Length; i++)
            {
                // Each byte becomes two lowercase hex digits with no separator, so a 6-byte BSSID
                // yields a 12-character string.
                str[i] = macAddr[i].ToString("x2");

            }
            return string.Join("", str);

        }

        public static String GetHexForSSID(Wlan.Dot11Ssid wlanSsid)
        {
            byte[] ssidBytes = wlanSsid.SSID;
            // The array is sized by SSIDLength rather than by the buffer length, so unused
            // trailing buffer bytes are left out.
            var str = new string[wlanSsid.SSIDLength];
            for (int i = 0; i < wlanSsid.SSIDLength; i++)
            {
                str[i] = ssidBytes[i].ToString("x2");

            }
            return string.Join("", str);

        }

        public static string GetMacFromString(string macString)
        {
             //015b397c8b47
            //01:5b:39:7c:8b:47
            //12 symbols, ":" on index 2,5,8,11,14

            string res = macString;

             //check length
            if (macString != null && macString.Trim().Length==12)
            {
                //insert ":"
                res = res.Insert(2, ":");
                // Each position is counted in the already lengthened string, so each offset is 3
                // past the previous one; any other length, or null, is returned unchanged.
                res = res.Insert(5, ":");
                res = res.Insert(8, ":");
                res = res.Insert(11, ":");
                res = res.Insert(14, ":");
            }

            return res;
        }


        /*
         * Logs a message to file sw.log, if active
         */
        public static void logToFile(string message)
        {
            if (logFile)
            {
                try
                {

                    StreamWriter sw = null;

                    // Creates the file on first use and appends afterwards; the relative name
                    // resolves against the process working directory.
                    if (!File.Exists("sw.log"))
                    {
                        sw = new StreamWriter("sw.log");
                    }
                    else
                    {
                        sw = File.AppendText("sw.log");
                    }

                    // Uses the general date/time format followed by the message and a trailing
                    // period.
                    String line = String.Format("{0:G}: {1}.", DateTime.Now, message);
                    sw.WriteLine(line);
                    sw.Close();
                }
                catch (Exception e)
                {
                    // Write failures are only printed to the console and never reach the caller.
                    Console.WriteLine("Error: " + e.Message);
                }
            }
        }
    }//end of class
}
