using I3CHub.Communication;
using Xunit;

namespace I3CHub.Tests
{
    public class ProtocolTests
    {
        [Fact]
        public void PackedCommandUnpacksToItsTypeAndPayload()
        {
            byte[] packed = new byte[10];
            int len = EVKProtocol.PackCommand(new byte[] { 1, 0x48, 0x00, 2 }, 4, ref packed);

            byte[] payload = new byte[10];
            byte type = 0;
            bool boardError = true;
            Assert.Equal(8, len);
            Assert.Equal(3, EVKProtocol.UnpackCommand(packed, len, ref payload, ref type, ref boardError));
            Assert.Equal(1, type);
            Assert.False(boardError);
            Assert.Equal(new byte[] { 0x48, 0x00, 2 }, payload[..3]);
        }
    }
}
