/*
 * Holds a result string and a log-off URL that are set once by the constructor and read back
 * through the two getters.
 */
using System;

namespace ZENNEVEL.logger
{
    class LoggerResult
    {
        protected String result;
        protected String logOffUrl;

        public LoggerResult(String result, String logOffUrl)
        {
            this.result = result;
            this.logOffUrl = logOffUrl;
        }

        public String getResult()
        {
            return result;
        }

        public String getLogOffUrl()
        {
            return logOffUrl;
        }

        /// <summary>
        /// Being lower-case, this method does not override ToString, so string conversion will not
        /// use it and callers must call it by name.
        /// </summary>
        public String toString()
        {
            return base.ToString() + "{result: " + result + ", logOffUrl:" + logOffUrl + "}";
        }
    }
}
