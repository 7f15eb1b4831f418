using System;

namespace ZENNEVEL.handler
{
    /// <summary>
    /// Holds the fields read from the gateway's reply to the login; every field starts as an empty
    /// string, so a field missing from the reply reads as "".
    /// </summary>
    class WISPrResponseHandler
    {
        private string responseCode = "";
        private string logoffURL = "";
        private string replyMessage = "";
        private string messageType = "";
        private string redirectionURL = "";

        /// <summary>
        /// Getters trim on read, as the gateway may wrap the element text in whitespace.
        /// </summary>
        public string getResponseCode()
        {
            return responseCode.Trim();
        }
        public string getLogoffURL()
        {
            return logoffURL.Trim();
        }

        public void setResponseCode(String p)
        {
            this.responseCode = p;
        }
        public void setLogoffURL(String p)
        {
            this.logoffURL = p;
        }
        public void setReplyMessage(String p)
        {
            this.replyMessage = p;
        }
        public void setMessageType(String p)
        {
            this.messageType = p;
        }
        public void setRedirectionURL(String p)
        {
            this.redirectionURL = p;
        }
    }
}
