using System.Collections.Specialized;
using System.Net;
using Xunit;
using ZENNEVEL.logger;
using ZENNEVEL.util;

namespace ZENNEVEL.Tests
{
    /// <summary>WISPrLogger against the hotspot stand-in.</summary>
    public class HotspotTests
    {
        const string LogoffUrl = "http://info.hotspot.example/logout";

        [Fact]
        public void LoginSavesLogoffUrlUntilLogoff()
        {
            Preferences.Set(Hotspot.Known);
            using (new Hotspot())
            {
                LoggerResult result = new WISPrLogger().login(Hotspot.Known, "", "HotspotTest");
                Assert.Equal(WISPrConstants.WISPR_RESPONSE_CODE_LOGIN_SUCCEEDED, result.getResult());
                Assert.Equal(LogoffUrl, result.getLogOffUrl());
                // The URL is also kept by WISPrUtil, so it can be read later without the login
                // result.
                Assert.Equal(LogoffUrl, WISPrUtil.getLogOffUrl());
                Assert.True(SWUtil.haveConnection());

                // A second login while the session is up reports ALREADY_CONNECTED instead of
                // logging in again.
                Assert.Equal(WISPrConstants.ALREADY_CONNECTED, new WISPrLogger().login(Hotspot.Known, "", "HotspotTest").getResult());

                // Fetching the logoff URL ends the session, so afterwards the blocked URL again
                // returns WISPr XML.
                HttpUtils.getUrl(LogoffUrl);
                Assert.False(SWUtil.haveConnection());
                Assert.NotNull(WISPrUtil.getWISPrXML(HttpUtils.getUrl(new WebLogger().BLOCKED_URL)));
            }
        }

        [Fact]
        public void RepliesWithoutLengthAndPostsWithHeadersAreRead()
        {
            Preferences.Set(Hotspot.Known);
            using (new Hotspot("--no-length"))
            {
                Assert.Equal(WISPrConstants.WISPR_RESPONSE_CODE_LOGIN_SUCCEEDED, new WISPrLogger().login(Hotspot.Known, "", "HotspotTest").getResult());
                var headers = new WebHeaderCollection { { "X-Client", "WISPr" } };
                Assert.StartsWith("Premium;", HttpUtils.getUrlByPost(HttpUtils.CARD_STATUS_URL, new NameValueCollection { { "username", Hotspot.Known } }, headers));
            }
        }

        [Fact]
        public void LoginFailsWithUnknownCardOrWithoutWispr()
        {
            Preferences.Set("");
            using (new Hotspot())
                Assert.Equal(WISPrConstants.WISPR_RESPONSE_CODE_LOGIN_FAILED, new WISPrLogger().login("1111222233334444", "", "HotspotTest").getResult());
            using (new Hotspot("--no-wispr"))
                Assert.Equal(WISPrConstants.WISPR_NOT_PRESENT, new WISPrLogger().login(Hotspot.Known, "", "HotspotTest").getResult());
            // Neither failed login may leave a logoff URL behind.
            Assert.Null(WISPrUtil.getLogOffUrl());
        }
    }
}
