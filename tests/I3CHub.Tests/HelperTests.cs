/*
 * Checks the hex-text parsers and the two-way mapping between address pins and addresses in
 * DataModelView.
 */
using System.Linq;
using I3CHub.ModelView;
using Xunit;

namespace I3CHub.Tests
{
    public class HelperTests
    {
        [Fact]
        public void HexTextParsesAsTheFieldsExpect()
        {
            byte b = 0;
            // The leading space is skipped and only the first two hex digits are read; a 0x prefix
            // or empty text fails.
            Assert.True(GeneralConfigurations.HexToByte(" 1A3", ref b));
            Assert.Equal(0x1A, b);
            Assert.False(GeneralConfigurations.HexToByte("0x12", ref b));
            Assert.False(GeneralConfigurations.HexToByte("", ref b));

            byte[] bytes = new byte[4];
            // An odd digit count is padded on the left, so "0xABC" gives 0x0A, 0xBC; with the
            // token "zz" the result is 0 bytes.
            Assert.Equal(2, GeneralConfigurations.HexStringtoByteArray("0xABC", ref bytes));
            Assert.Equal(new byte[] { 0x0A, 0xBC }, bytes[..2]);
            Assert.Equal(3, GeneralConfigurations.HexStringtoByteArray("01 0x12 0x34", ref bytes));
            Assert.Equal(new byte[] { 0x01, 0x12, 0x34 }, bytes[..3]);
            Assert.Equal(0, GeneralConfigurations.HexStringtoByteArray("zz 30", ref bytes));
        }

        [Fact]
        public void PinsAndAddressesMapBothWays()
        {
            DataModelView dmv = new DataModelView();
            dmv.A2Pin = 1;
            dmv.A1Pin = 3;
            dmv.A0Pin = 3;
            Assert.Equal(0x57, dmv.SelectedAddressD2);

            dmv.SelectedAddressD2 = 0x5D;
            Assert.Equal(new[] { 1, 2, 1 }, new[] { dmv.A2Pin, dmv.A1Pin, dmv.A0Pin });

            // Each P3T1175 address entry is labelled with its own key in 0x-prefixed hex, and no
            // key appears twice.
            Assert.All(dmv.AddressListP3T1175, a => Assert.Equal("0x" + a.Key.ToString("X2"), a.Value));
            Assert.Equal(dmv.AddressListP3T1175.Length, dmv.AddressListP3T1175.Select(a => a.Key).Distinct().Count());
        }
    }
}
