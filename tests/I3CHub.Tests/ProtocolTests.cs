/*
 * Checks EVKProtocol framing on its own and then against the board rig: a pack and unpack round
 * trip, rejection of corrupt or short frames and of board errors, and delivery of pushed alert
 * frames.
 */
using EvkBoard;
using I3CHub.Communication;
using I3CHub.Devices;
using Xunit;

namespace I3CHub.Tests
{
    public class ProtocolTests
    {
        [Fact]
        public void PackedCommandUnpacksToItsTypeAndPayload()
        {
            byte[] packed = new byte[10];
            // Four data bytes become eight on the wire: start byte, length, the data, then two CRC
            // bytes; unpacking yields the type byte and the three bytes after it.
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

        [Fact]
        public void BadCrcShortFrameAndBoardErrorAreFailures()
        {
            byte[] packed = new byte[10];
            int len = EVKProtocol.PackCommand(new byte[] { 1, 0x48, 0x00, 2 }, 4, ref packed);
            // Flipping one data bit breaks the CRC, and a length of 4 is too short for a frame;
            // both give -1.
            packed[3] ^= 0x01;
            byte[] payload = new byte[10];
            byte type = 0;
            bool boardError = false;
            Assert.Equal(-1, EVKProtocol.UnpackCommand(packed, len, ref payload, ref type, ref boardError));
            Assert.Equal(-1, EVKProtocol.UnpackCommand(packed, 4, ref payload, ref type, ref boardError));

            using BoardRig rig = new BoardRig(0x48);
            // No target sits at 0x49, so the board replies with its error flag and the read
            // reports false.
            rig.I2CStat.Address = 0x49;
            uint value = 0;
            Assert.False(rig.EVK.ReadGenericRegister(rig.SC, rig.I2CStat, 0, 2, ref value));
            rig.I2CStat.Address = 0x48;
            Assert.True(rig.EVK.ReadGenericRegister(rig.SC, rig.I2CStat, 0, 2, ref value));
        }

        [Fact]
        public void PushedAlertReachesTheSinkAndTheRequestStillAnswers()
        {
            using BoardRig rig = new BoardRig(0x48);
            Target target = rig.Board.Targets[0];
            target.Write(0, 0x1F, 0x00); // TEMP 31 °C above T_HIGH 30 °C
            target.Write(3, 0x1E, 0x00);
            SensorDevice sensor = new SensorDevice(0, 0x48, 0x30);
            sensor.initType(SensorDevice.TYPE_P3T1175);
            rig.I2CStat.Address = 0x48;

            uint temp = 0;
            // The read still returns TEMP 0x1F00 while exactly one pushed frame is recorded; bytes
            // 2 and 3 of that frame are its type and LED state.
            Assert.True(rig.EVK.ReadTemperatureRegister(rig.SC, rig.I2CStat, sensor, ref temp));
            Assert.Equal(0x1F00u, temp);
            byte[] pushed = Assert.Single(rig.Pushed);
            Assert.Equal(new byte[] { EVKCommands.EVK_PUSH_SMBPIN13, AlertData.LED_ON }, pushed[2..4]);

            // Below the threshold and above again, now with a dynamic address: an IBI from it.
            target.Write(0, 0x10, 0x00);
            // Reading once below the threshold clears the board's alert flag, so the next rise
            // above T_HIGH alerts again.
            Assert.True(rig.EVK.ReadTemperatureRegister(rig.SC, rig.I2CStat, sensor, ref temp));
            target.Write(0, 0x1F, 0x00);
            target.DynamicAddress = 0x30;
            Assert.True(rig.EVK.ReadTemperatureRegister(rig.SC, rig.I2CStat, sensor, ref temp));
            Assert.Equal(new byte[] { EVKCommands.EVK_PUSH_SMBIBI, 0x30 }, rig.Pushed[1][2..4]);
        }
    }
}
