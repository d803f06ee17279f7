/*
 * Checks that the serial port opens and closes against the board rig, and that a missing port
 * stays closed with an error message.
 */
using I3CHub.Communication;
using Xunit;

namespace I3CHub.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void ConnectsAndDisconnects()
        {
            using BoardRig rig = new BoardRig(0x48);
            Assert.True(rig.SC.GetPortStatus());
            rig.SC.Disconnect();
            Assert.False(rig.SC.GetPortStatus());
        }

        [Fact]
        public void PortThatDoesNotExistStaysClosed()
        {
            SerialCommunication sc = new SerialCommunication();
            sc.SetPostCallInterface(new EVKProtocol());
            // PortName is static and shared with BoardRig, which is why test parallelization is
            // turned off.
            SerialCommunication.SerialConfiguration.PortName = "/dev/no-such-port";
            sc.InitPort();
            Assert.False(sc.GetPortStatus());
            Assert.StartsWith("Error opening COM port", sc.ErrMsg);
        }
    }
}
