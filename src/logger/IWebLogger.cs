/*
 * Declares a login operation returning a LoggerResult, plus two string properties, CONNECTED and
 * BLOCKED_URL, that implementers supply.
 */
using ZENNEVEL.util;
using System.Windows.Forms;
using ZENNEVEL.logger;
using NativeWifi;

namespace ZENNEVEL.logger
{
    /*
     * Represents the implementation of WebLogger.
     */
    interface IWebLogger
    {
        string CONNECTED { get; }
        string BLOCKED_URL { get; }
        LoggerResult login(string user, string password, string ssid);
    }
}
