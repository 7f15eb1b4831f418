/*
 * Checks that XMLUtils.parseResponseXML reads the response code and logoff URL out of gateway XML,
 * trimming surrounding whitespace and newlines.
 */
using Xunit;
using ZENNEVEL.handler;
using ZENNEVEL.util;

namespace ZENNEVEL.Tests
{
    public class ParseTests
    {
        [Fact]
        public void GatewayReplyGivesTrimmedCodeAndLogoffUrl()
        {
            WISPrResponseHandler reply = XMLUtils.parseResponseXML(
                "<WISPAccessGatewayParam><AuthenticationReply><MessageType>120</MessageType>" +
                "<ResponseCode> 50 </ResponseCode><LogoffURL>\n  http://gw.example/logout\n</LogoffURL></AuthenticationReply></WISPAccessGatewayParam>");
            // The code " 50 " comes back trimmed to "50".
            Assert.Equal("50", reply.getResponseCode());
            Assert.Equal("http://gw.example/logout", reply.getLogoffURL());

            // With no LogoffURL element the URL is an empty string, not null.
            reply = XMLUtils.parseResponseXML("<WISPAccessGatewayParam><ResponseCode>100</ResponseCode></WISPAccessGatewayParam>");
            Assert.Equal("", reply.getLogoffURL());
        }
    }
}
