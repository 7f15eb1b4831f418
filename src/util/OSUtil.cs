/*
 * Identifies the running Windows release from Environment.OSVersion and grades whether it is
 * supported, logging what it finds.
 */
using System;

namespace ZENNEVEL.util
{
    class OSUtil
    {
        /// <summary>
        /// Only versions 5.1, 6.0 and 6.1 get a short name; anything else, such as 6.2, stays
        /// "Windows". The three tests never overlap, so their order does not matter.
        /// </summary>
        public static string getWinOsName()
        {
            String ret = "Windows";
            if (Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor == 1)
            {
                ret = "WinXP";
            }
            if (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 0)
            {
                ret = "WinVista";
            }
            if (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 1)
            {
                ret = "Win7";
            }
            return ret;
        }

        /// <summary>
        /// Returns 0 for an unlisted version, 1 for XP whose service pack text lacks a 3, and 2 for
        /// XP SP3, Vista or 7; e.g. ServicePack "Service Pack 3" on 5.1 yields 2.
        /// </summary>
        public static int checkOsVersion()
        {
            int osOK = 0;
            if (Environment.OSVersion.Version.Major == 5 &&
                Environment.OSVersion.Version.Minor == 1)
            {
                osOK = 1;
                if (Environment.OSVersion.ServicePack != null && Environment.OSVersion.ServicePack.Contains("3"))
                {
                    osOK = 2;
                    SWUtil.logToFile("Detected OS is WinXP SP3");
                }
                else
                {
                    SWUtil.logToFile("Detected OS is WinXP");
                }
            }
            if (Environment.OSVersion.Version.Major == 6 &&
                Environment.OSVersion.Version.Minor == 0)
            {
                osOK = 2;
                SWUtil.logToFile("Detected OS is WinVista");
                
            }
            if (Environment.OSVersion.Version.Major ==6 &&
                Environment.OSVersion.Version.Minor == 1)
            {
                osOK = 2;
                SWUtil.logToFile("Detected OS is Win7");
                
            }
            return osOK;
        }

        /// <summary>
        /// Goes through getWinOsName and writes a log line on each call that detects XP.
        /// </summary>
        public static Boolean isWinXP()
        {
            String osName = getWinOsName();
            if(osName.Equals("WinXP"))
            {
                SWUtil.logToFile("Detected OS is WinXP");
                return true;
            }
            return false;
        }
    }
}
