using System;
using System.Text;

// Although the WISPr standard follows XML syntax, many WISP devices do not use standard case for
// the element names. The standard defines two categories of logins: controlled and clear. 
// A controlled login means the device logs in the user automatically after the login attempt, 
// while a non-controlled login does not. This software only handles non-controlled login.

// The AccessProcedure field is used to specify which version of the WISPr protocol 
// is being utilized. The version can change based on the format of the information 
// available in the profiles.

namespace ZENNEVEL.handler
{
    /// <summary>
    /// Holds the fields read from the hotspot's first login message; every field starts as an empty
    /// string, so a getter never returns null unless a setter was given null.
    /// </summary>
    class WISPrInfoHandler
    {
        private string accessProcedure = "";
        private string accessLocation = "";
        private string loginURL = "";
        private string abortLoginURL = "";
        private string messageType = "";
        private string responseCode = "";
        private string locationName = "";

        /// <summary>
        /// Getters trim on read, so stray whitespace or newlines in the XML element text never
        /// reach callers, while the stored value keeps them.
        /// </summary>
        public string getAccessProcedure()
        {
            return accessProcedure.Trim();
        }

        public string getLoginURL()
        {
            return loginURL.Trim();
        }
        public string getAbortLoginURL()
        {
            return abortLoginURL.Trim();
        }
        public string getMessageType()
        {
            return messageType.Trim();
        }
        public string getResponseCode()
        {
            return responseCode.Trim();
        }
        public string getAccessLocation()
        {
            return accessLocation.Trim();
        }
        public string getLocationName()
        {
            return locationName.Trim();
        }
        /// <summary>
        /// Setters store the value as given; a null passed here makes the matching getter throw on
        /// Trim.
        /// </summary>
        public void setAccessProcedure(String p)
        {
            this.accessProcedure = p;
        }

        public void setLoginURL(String p)
        {
            this.loginURL = p;
        }
        public void setAbortLoginURL(String p)
        {
            this.abortLoginURL = p;
        }
        public void setMessageType(String p)
        {
            this.messageType = p;
        }
        public void setResponseCode(String p)
        {
            this.responseCode = p;
        }
        public void setAccessLocation(String p)
        {
            this.accessLocation = p;
        }
        public void setLocationName(String p)
        {
            this.locationName = p;
        }

        /// <summary>
        /// Shows the untrimmed stored values, so whitespace from the XML stays visible in logs.
        /// </summary>
        public String toString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("WISPrInfoHandler{");
            sb.Append("accessProcedure: ").Append(accessProcedure).Append(", ");
            sb.Append("accessLocation: ").Append(accessLocation).Append(", ");
            sb.Append("locationName: ").Append(locationName).Append(", ");
            sb.Append("loginURL: ").Append(loginURL).Append(", ");
            sb.Append("abortLoginURL: ").Append(abortLoginURL).Append(", ");
            sb.Append("messageType: ").Append(messageType).Append(", ");
            sb.Append("responseCode: ").Append(responseCode);
            sb.Append("}");
            return sb.ToString();
        }
    }
}
