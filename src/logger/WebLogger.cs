/*
 * Implements IWebLogger with a fixed connected marker and a fixed status URL, while login does no
 * work and returns null.
 */
using System;

namespace ZENNEVEL.logger
{
    class WebLogger : IWebLogger
    {
        #region IWebLogger Members

        public String CONNECTED { get { return "CONNECTED"; } }
        public String BLOCKED_URL{ get { return "http://connectivity-check.example/p/status/"; } }

        public LoggerResult login(string user, string password, string ssid)
        {
            return null;
        }

        #endregion
    }
}
