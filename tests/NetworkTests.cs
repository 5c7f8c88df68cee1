using System.Net.NetworkInformation;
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

        [Fact]
        public void AddressesAndHostNamesAreCheckedAndConverted()
        {
            Assert.True(IpAddressUtils.IsLegalAdapterIpv4Address("192.168.0.10"));
            Assert.False(IpAddressUtils.IsLegalAdapterIpv4Address("10.1"));
            Assert.False(IpAddressUtils.IsLegalAdapterIpv4Address("0.0.0.0"));
            Assert.False(IpAddressUtils.IsLegalAdapterIpv4Address("255.255.255.255"));
            Assert.False(IpAddressUtils.IsLegalAdapterIpv4Address("1.2.3.x"));
            Assert.False(IpAddressUtils.IsLegalAdapterIpv4Address(" "));

            Assert.True(IpAddressUtils.ValidIpv4String("::1"));
            Assert.False(IpAddressUtils.ValidIpv4String("mixer"));
            Assert.True(IpAddressUtils.ValidHostName("mixer-01.local"));
            Assert.False(IpAddressUtils.ValidHostName("-mixer"));
            Assert.False(IpAddressUtils.ValidHostName("mixer..local"));
            Assert.True(IpAddressUtils.ValidIpv4OrHostNameString("mixer"));
            Assert.False(IpAddressUtils.ValidIpv4OrHostNameString(null));

            Assert.Equal(0xC0A80102u, IpAddressUtils.IpAddressStrToHexWord("192.168.1.2"));
            Assert.Equal(0u, IpAddressUtils.IpAddressStrToHexWord("not.an.ip.address"));
        }

        [Fact]
        public void LocalHostReportsAHardwareAddressOfThisMachine()
        {
            var mac = LocalHost.GetFirstHardwareMacAddress();

            Assert.Equal(12, mac.Length);
            Assert.True(mac == LocalHost.DefaultMacAddrString || LocalHost.MacAddressIsLocal(mac));
            Assert.False(LocalHost.MacAddressIsLocal("not a mac"));
            Assert.All(LocalHost.GetAllNonLoopbackInterfaces(), nic =>
            {
                Assert.Equal(OperationalStatus.Up, nic.OperationalStatus);
                Assert.NotEqual(NetworkInterfaceType.Loopback, nic.NetworkInterfaceType);
            });
        }
    }
}
