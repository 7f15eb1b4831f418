using System;
using System.Text;
using System.Net;
using System.Collections.Specialized;
using System.IO;

namespace ZENNEVEL.util
{
    class HttpUtils
    {
        //urls
        public static string SAVE_STATS_URL = "http://hotspot.example/mobile/stat.php";
        public static string CARD_STATUS_URL = "http://hotspot.example/mobile/card_status.php";
        public static string FREE_CARD_URL = "http://hotspot.example/w/cardw.php";


        /// <summary>
        /// getUrl makes up to maxRetries + 1 attempts (4 by default), but getUrlByPost makes only
        /// maxRetries (3).
        /// </summary>
        public static int DEFAULT_MAX_RETRIES = 3;

        //Unicode Transformation Format, 8-bit.
        private static string UTF8 = "UTF-8";


        /*
        * Loads content from the specified URL.
        */
        public static string getUrl(String url)
        {
            return getUrl(url, DEFAULT_MAX_RETRIES);
        }

        /*
         * Loads content from the specified URL.
         */
        public static string getUrl(String url, int maxRetries)
        {
            /*
             * Represents HTTP compliant call to 
             * Internet resources, based on HTTP protocol.
             */
            String result = null;
            int retryCount = 0;

            // An invalid URL throws UriFormatException here, outside the retry loop, so it is
            // never retried.
            System.Uri uri = new System.Uri(url);

            System.Net.HttpWebRequest req = (System.Net.HttpWebRequest)WebRequest.CreateDefault(uri);

            // Format: the brand name, then "; wispr; (", the OS version string from
            // Environment.OSVersion, then "; U;)".
            req.UserAgent = BrandUtil.getUserAgentName() + "; wispr; (" + Environment.OSVersion.VersionString + "; U;)";

            // A reply with Content-Length 0 leaves result null, so it is requested again. If every
            // attempt is empty, null is returned without an exception.
            while (retryCount <= maxRetries && result == null)
            {
                try
                {
                    retryCount++;
                    System.Net.HttpWebResponse res = (System.Net.HttpWebResponse)req.GetResponse();
            
                    /*
                     * If the length of the returned content has zero length,
                     * there is no need to create reader. Reading from the reader
                     * is required in order to determine, whether the returned page
                     * contains text. A reply of unknown length (-1), e.g. a chunked one,
                     * is read too.
                     */
                    if (res != null && res.ContentLength != 0)
                    {

                        // Any charset the response declares is ignored, and the body is always
                        // decoded as UTF-8.
                        Encoding encoding = Encoding.GetEncoding(UTF8);

                        // Pipes the stream to a higher level stream reader with the required encoding format. 
                        System.IO.StreamReader sr = new System.IO.StreamReader(res.GetResponseStream(), encoding);

                        result = sr.ReadToEnd();
                        sr.Close();
                     }
                    res.Close();

                }
                catch (Exception e)
                {
                    // Exceptions are swallowed until the last attempt. Only that attempt's
                    // exception is rethrown to the caller.
                    if (retryCount > maxRetries)
                    {
                        throw e;
                    }
                    else
                    {
                        Console.WriteLine("HttpUtils.getUrl: SocketException, retrying " + retryCount);
                    }
                }
            }//while

            return result;
        }

        /*
         * Posts parameters to url
         */
        public static string getUrlByPost(String url, NameValueCollection parameters)
        {
            return getUrlByPost(url, parameters, null, DEFAULT_MAX_RETRIES);
        }

        public static string getUrlByPost(String url, NameValueCollection parameters, WebHeaderCollection headers)
        {
            return getUrlByPost(url, parameters, headers, DEFAULT_MAX_RETRIES);
        }

        /*
         * Posts parameters to url
         */
        public static string getUrlByPost(String url, NameValueCollection parameters, WebHeaderCollection headers, int maxRetries)
        {
            /*
             * Represents HTTP compliant call to 
             * Internet resources, based on HTTP protocol.
             */
            String result = null;
            int retryCount = 0;

            System.Uri uri = new System.Uri(url);


            HttpWebRequest req = (HttpWebRequest)WebRequest.CreateDefault(uri);

            //add new headers, before the ones set below and before the request is written
            if (headers != null)
            {
                // Assigning Headers replaces the whole collection. It must come before UserAgent,
                // ContentType and ContentLength are set, or those values would be lost.
                req.Headers = headers;
            }

            req.UserAgent = BrandUtil.getUserAgentName() + "; wispr; (" + Environment.OSVersion.VersionString + "; U;)";

            req.Method = "POST";
            // Without a cookie container, cookies are neither sent nor kept from the reply.
            req.CookieContainer = null;
            StringBuilder postData = new StringBuilder();

            // A null parameters collection throws here. A key with several values is sent as one
            // comma-joined value, and a null value makes Uri.EscapeDataString throw.
            for (int i = 0; i < parameters.Count; i++)
            {
                EncodeAndAddItem(ref postData, parameters.GetKey(i), parameters[i]);
            }

            req.ContentType = "application/x-www-form-urlencoded";
            // ContentLength counts characters, while the body is sent as UTF-8 bytes. They match
            // only while all keys are ASCII, as escaped values always are.
            req.ContentLength = postData.Length;

            // The body is written once, before the loop, and each retry only calls GetResponse
            // again on the same request.
            System.IO.Stream OutputStream = req.GetRequestStream();
            byte[] postBytes = System.Text.Encoding.UTF8.GetBytes(postData.ToString());

            OutputStream.Write(postBytes, 0, postBytes.Length);
            OutputStream.Close();

            // With maxRetries 3 there are at most 3 attempts. With 0 or less, no response is read
            // and null is returned.
            while (retryCount < maxRetries && result == null)
            {
                try
                {
                    retryCount++;
                    System.Net.HttpWebResponse res = (System.Net.HttpWebResponse)req.GetResponse();

                    /*
                     * If the length of the returned content has zero length,
                     * there is no need to create reader. Reading from the reader
                     * is required in order to determine, whether the returned page
                     * contains text. A reply of unknown length (-1), e.g. a chunked one,
                     * is read too.
                     */
                    if (res != null && res.ContentLength != 0)
                    {

                        Encoding encoding = Encoding.GetEncoding(UTF8);

                        // Pipes the stream to a higher level stream reader with the required encoding format. 
                        System.IO.StreamReader sr = new System.IO.StreamReader(res.GetResponseStream(), encoding);

                        result = sr.ReadToEnd();
                        sr.Close();


                    }
                    res.Close();

                }
                catch (Exception e)
                {
                    if (retryCount >= maxRetries)
                    {
                        throw e;
                    }
                    else
                    {
                        Console.WriteLine("HttpUtils.getUrlByPost: SocketException, retrying " + retryCount + " " + e.Message);
                    }
                }
            }//while

            return result;
        }

        /// <summary>
        /// Builds "key=value" pairs joined by "&amp;", and only the value is escaped. For example,
        /// a=1 and b="x y" give "a=1&amp;b=x%20y".
        /// </summary>
        private static void EncodeAndAddItem(ref StringBuilder baseRequest, String key, String dataItem)
        {
            if (baseRequest == null)
            {
                baseRequest = new StringBuilder();
            }
            if (baseRequest.Length != 0)
            {
                baseRequest.Append("&");
            }
            baseRequest.Append(key);
            baseRequest.Append("=");
            baseRequest.Append(Uri.EscapeDataString(dataItem));
        }


    }//end of class
}
