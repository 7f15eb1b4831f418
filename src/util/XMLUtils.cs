using System.Text;
using System.Xml;
using NativeWifi;

namespace ZENNEVEL.util
{
    /// <summary>
    /// Reads the hotspot's login XML and builds the profile used to join an open hotspot.
    /// </summary>
    class XMLUtils
    {
        public static ZENNEVEL.handler.WISPrInfoHandler parseInfoXML(string inXML)
        {
            ZENNEVEL.handler.WISPrInfoHandler wisprInfo = new ZENNEVEL.handler.WISPrInfoHandler();

            //First Step Get the Information of the WISP
            //Create a XML op the second information step
            XmlDocument doc = new XmlDocument();
            // No resolver, so external entities and DTDs named in the hotspot's XML are not
            // fetched.
            doc.XmlResolver = null;
            // Throws XmlException on malformed input; nothing here catches it.
            doc.LoadXml(inXML);
            // Matching is by exact, case-sensitive tag name, taking only the first element; a
            // missing tag leaves the field empty.
            XmlNodeList elemList = doc.GetElementsByTagName("AccessProcedure");
            if (elemList != null && elemList.Count > 0) { wisprInfo.setAccessProcedure(elemList[0].InnerText); }
            elemList = doc.GetElementsByTagName("LoginURL");
            if (elemList != null && elemList.Count > 0) { wisprInfo.setLoginURL(elemList[0].InnerText); }
            elemList = doc.GetElementsByTagName("AbortLoginURL");
            if (elemList != null && elemList.Count > 0) { wisprInfo.setAbortLoginURL(elemList[0].InnerText); }
            elemList = doc.GetElementsByTagName("MessageType");
            if (elemList != null && elemList.Count > 0) { wisprInfo.setMessageType(elemList[0].InnerText); }
            elemList = doc.GetElementsByTagName("ResponseCode");
            if (elemList != null && elemList.Count > 0) { wisprInfo.setResponseCode(elemList[0].InnerText); }
            elemList = doc.GetElementsByTagName("AccessLocation");
            if (elemList != null && elemList.Count > 0) { wisprInfo.setAccessLocation(elemList[0].InnerText); }
            elemList = doc.GetElementsByTagName("LocationName");
            if (elemList != null && elemList.Count > 0) { wisprInfo.setLocationName(elemList[0].InnerText); }

            return wisprInfo;
        }
        /// <summary>
        /// Reads the final login reply; fields not found keep whatever WISPrResponseHandler starts
        /// with.
        /// </summary>
        public static ZENNEVEL.handler.WISPrResponseHandler parseResponseXML(string inXML)
        {
            ZENNEVEL.handler.WISPrResponseHandler wisprResponse = new ZENNEVEL.handler.WISPrResponseHandler();
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(inXML);

            //This is the final step. 
            //Get the response code.
            XmlNodeList elemList = doc.GetElementsByTagName("ResponseCode");
            if (elemList != null && elemList.Count > 0) { wisprResponse.setResponseCode(elemList[0].InnerText); }

            //The meaning of the various response codes are defined as :
            //0 – Successful Login/ Logoff WISPr Client only. Some providers use for custom error messages.
            //100 – WISPr login failure generic
            //102 – Login failure due to invalid Subscriber Name (username)
            //103 – Login failure due to invalid Subscriber Password
            //104 – Login failure due to invalid Location (operator) ID
            //105 – Login failure due to subscriber being already logged in
            //150 – Login failure due to generic authentication service error
            //151 – Login failure due to inability to contact authentication service
            //152 – Login failure due to inability to authentication service authenticate the subscriber
            //153 – Login failure due to subscriber account expired – needs subscriber account top up 
            //20 – (optional) WISPr client - login failure subscriber logged in - maintenance login failure 
            //200 – WISPr logoff failure generic
            //202 – Logoff failure due to invalid Subscriber Name (username)
            //203 – Logoff failure due to invalid subscriber password
            //204 – Logoff failure due to invalid locationID
            //21 – (optional) WISPr client - normal login to internet failed -user inputed credentials are not valid - redir error
            //254 – WISPr(HS_2) client disassociated with logon
            //301 – Authentication is pending due to more login information – a new Challenge/Response/Login sequence is expected potentially with a different subset of login parameters.
            //400 – Login failure due to unknown login parameter
            //410 – Login failure due to unknown login parameter value
            //411 – Login failure due to malformed authenticationMethod
            //414 – Login failure due to missing chap-challenge
            //415 – Login failure due to malformed chap-challenge
            //424 – Login failure due to malformed mac
            //425 – Login failure due to malformed locationInfo
            //431 – Login failure due to malformed userURL
            //439 – Login failure due to malformed terminationURL
            //440 – Login failure due to malformed client redirection status code
            //50 – successful WISPr(HS_2) client login(online), requires follow - on redirect to LoginResultsURL
            //501 – Unsupported authentication method
            //502 – Wrong status code in redirection received

            //Parse XML - Will look for information as it is in the Standard wispr.pdf
            //--------------------------------------------------------------------------
            //Example of 50 or 254
            //<?xml version="1.0" encoding="UTF-8" ?>
            //<WISPAccessGatewayParam xmlns:ns1="http://www.wballiance.net/wispr_2_0/">
            //    <ns1:LoginResultsURL>https://securelogin.arubanetworks.com/auth/index.html/u</ns1:LoginResultsURL>
            //</WISPAccessGatewayParam>
            // --or--
            // <LoginResultsURL>https://securelogin.arubanetworks.com/auth/index.html/u</LoginResultsURL>


            //There are two connection parameters that must be initialized by the device as part of its initial contact:
            //1) WISPAccessGatewayParam. This is a parameter block that is specific to WISPr. It contains the following containers:
            //2) RedirectionURL. This is the fully-qualified URL to the device’s redirection capability. The format is HTTP://host:port 
            //   e.g. ”HTTP://192.168.0.1:8080”
            //3) MessageType. The WISPr message type indicator. 150 indicates the message is an Access-Proxy message. The value must be 150.
            //4) LogoffURL. The DNS name or IP address (fully-qualified) that the credential servers will have to target in order to initiate 
            //   a user logoff operation.The PROXY must redirect to this address when rendering the logoff page. 
            //   The receiver of the logoff request will need to route the request internally

            elemList = doc.GetElementsByTagName("LogoffURL");
            if (elemList != null && elemList.Count > 0) { wisprResponse.setLogoffURL(elemList[0].InnerText); }
            elemList = doc.GetElementsByTagName("ReplyMessage");
            if (elemList != null && elemList.Count > 0) { wisprResponse.setReplyMessage(elemList[0].InnerText); }
            elemList = doc.GetElementsByTagName("MessageType");
            if (elemList != null && elemList.Count > 0) { wisprResponse.setMessageType(elemList[0].InnerText); }
            elemList = doc.GetElementsByTagName("RedirectionURL");
            if (elemList != null && elemList.Count > 0) { wisprResponse.setRedirectionURL(elemList[0].InnerText); }

            return wisprResponse;
        }

        /// <summary>
        /// Builds a Windows WLAN profile for an open network with no encryption and no 802.1X,
        /// named after the given network name.
        /// </summary>
        public static string createProfileXML(Wlan.WlanAvailableNetwork n,string networkName)
        {
            StringBuilder profileXml = new StringBuilder(100);
            XmlWriterSettings xws = new XmlWriterSettings();
            xws.Indent = true;
            xws.NewLineOnAttributes = true;
            XmlWriter xmlWriter = XmlWriter.Create(profileXml,xws);
            xmlWriter.WriteStartElement("WLANProfile",
              "http://www.microsoft.com/networking/WLAN/profile/v1");
            xmlWriter.WriteElementString("name", networkName);
            xmlWriter.WriteStartElement("SSIDConfig");
            xmlWriter.WriteStartElement("SSID");
            // The SSID goes in both hex and plain form inside one SSID element.
            xmlWriter.WriteElementString("hex",SWUtil.GetHexForSSID(n.dot11Ssid));
            xmlWriter.WriteElementString("name", SWUtil.GetStringForSSID(n.dot11Ssid));
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();

            xmlWriter.WriteElementString("connectionType", "ESS");
            xmlWriter.WriteStartElement("MSM");
            xmlWriter.WriteStartElement("security");
            xmlWriter.WriteStartElement("authEncryption");
            xmlWriter.WriteElementString("authentication", "open");
            xmlWriter.WriteElementString("encryption", "none");
            xmlWriter.WriteElementString("useOneX", "false");
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();

            // Closing flushes the writer; the builder is incomplete before this.
            xmlWriter.Close();
            return profileXml.ToString();
        }

        public XMLUtils()
        {
        }
    }
}
