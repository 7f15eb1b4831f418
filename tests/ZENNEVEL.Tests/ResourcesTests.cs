/*
 * Checks that every brand id yields a logo and an icon, and that the Beep sound resource plays.
 */
using System.Media;
using Xunit;
using ZENNEVEL.Properties;
using ZENNEVEL.util;

namespace ZENNEVEL.Tests
{
    public class ResourcesTests
    {
        [Fact]
        public void EveryBrandHasLogoAndIcon()
        {
            // Brand ids 0 through 3 are checked.
            for (int brand = 0; brand <= 3; brand++)
            {
                BrandUtil.brandId = brand;
                Assert.NotNull(BrandUtil.getLogo());
                Assert.NotNull(BrandUtil.getIcon());
            }
            // brandId is static, so it is reset to 0 for the other tests.
            BrandUtil.brandId = 0;
        }

        [Fact]
        public void BeepPlays()
        {
            new SoundPlayer(Resources.Beep).Play();
        }
    }
}
