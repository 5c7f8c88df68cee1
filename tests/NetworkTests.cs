using Xunit;

namespace PRIRORA.UtilsLib.Tests
{
    public class NetworkTests
    {
        [Fact]
        public void GetValidatedIpStringReportsBadInputAndReturnsTheNoneAddress()
        {
            Assert.Equal("255.255.255.255", IpAddressUtils.GetValidatedIpString("not an ip", out var parsed));
            Assert.False(parsed);
            Assert.Equal("10.0.0.1", IpAddressUtils.GetValidatedIpString("10.0.0.1", out parsed));
            Assert.True(parsed);
        }
    }
}
