/*
 * Exercises hub register layouts and the I3C and hub operations of EVKProtocol against the board
 * rig. Each test seeds or inspects the board's target registers directly, then checks what the
 * protocol calls read or wrote.
 */
using System.IO;
using I3CHub.Communication;
using I3CHub.Devices;
using Xunit;

namespace I3CHub.Tests
{
    public class HubAndI3CTests
    {
        [Fact]
        public void HubTypeLoadsEveryRegisterSetFromTheShippedFiles()
        {
            SensorDevice hub = new SensorDevice(0, 0x70, 0x30);
            hub.initType(SensorDevice.TYPE_P3H2840);

            foreach (RegisterSet set in new[] { RegisterSet.GENRIC_REGISTERS, RegisterSet.DIRECT_REGISTERS, RegisterSet.PAGE0_REGISTERS,
                RegisterSet.PAGE1_REGISTERS, RegisterSet.PAGE4_REGISTERS, RegisterSet.SMBUF_TX, RegisterSet.SMBUF_DEVLIST,
                RegisterSet.SMBUF_RX0, RegisterSet.SMBUF_RX1 })
            {
                Assert.NotEmpty(hub.GetRegisterListSet(set));
            }
            Assert.Equal(RegisterDefs.P3H2840_PAGEREGISTERPOINTER, hub.getRegisterByName("PAGEREGISTERPOINTER", RegisterSet.DIRECT_REGISTERS).address);
            Assert.Equal(133, hub.getRegisterByName("DATA", RegisterSet.SMBUF_TX).address);
        }

        [Fact]
        public void GetPidAnswersSixBytesAndAScriptLineLeavesTheBusIdle()
        {
            using BoardRig rig = new BoardRig(0x48);
            AnswData answer = null;
            rig.EVK.I3CCommandResponse += (s, e) => answer = e;
            // Command 7 with [0x48, 0x30] gives the target at static address 0x48 the dynamic
            // address 0x30, which the later commands use.
            Assert.True(rig.EVK.WriteGenericBufferI3C(rig.SC, rig.I3CStat, 7, 2, new byte[] { 0x48, 0x30 }));

            // The board answers command 15 with six PID bytes whose last byte is the static
            // address, hence answer[5] is 0x48.
            Assert.True(rig.EVK.WriteGenericBufferI3C(rig.SC, rig.I3CStat, 15, 1, new byte[] { 0x30 }));
            Assert.Equal(15, answer.commandType);
            Assert.Equal(6, answer.len);
            Assert.Equal(0x48, answer.answer[5]);

            // A script line as the panel runs it, between its two states.
            byte[] line = new byte[150];
            byte[] output = new byte[150];
            rig.Board.Targets[0].Write(4, 0x5A);
            rig.I3CStat.SetState(I3C.State.DYN_ADDRESSING_DONE);
            // The line holds command 3, dynamic address 0x30, register 4 and count 1, which the
            // board serves as a one-byte read returning 0x5A.
            int len = GeneralConfigurations.HexStringtoByteArray("03 30 04 01", ref line);
            Assert.Equal(1, rig.EVK.SendReceiveDataSync(rig.SC, line, len, ref output));
            Assert.Equal(0x5A, output[0]);
            rig.I3CStat.SetState(I3C.State.I3C_TRANSFER_DONE);
            rig.I3CStat.Address = 0x30;
            uint value = 0;
            Assert.True(rig.EVK.ReadGenericRegisterI3C(rig.SC, rig.I3CStat, 4, 1, ref value));
        }

        [Fact]
        public void TargetPortBitsChangeAloneAndTheAgentBufferReads()
        {
            using BoardRig rig = new BoardRig(0x70);
            EvkBoard.Target target = rig.Board.Targets[0];
            SensorDevice hub = new SensorDevice(0, 0x70, 0x30);
            rig.I2CStat.Address = 0x70;
            target.Write(18, 0x81);

            // Register 18 starts at 0x81; setting bit 2 alone gives 0x85.
            rig.EVK.SwitchBit(rig.SC, hub, rig.I2CStat, rig.I3CStat, 18, 2, true);
            Assert.Equal(0x85, target.Read(18, 1)[0]);
            bool bit = false;
            rig.EVK.ReadBit(rig.SC, hub, rig.I2CStat, rig.I3CStat, 18, 2, ref bit);
            Assert.True(bit);

            // Bits 4 through 6 take the value 5 (binary 101), adding 0x50, so 0x85 becomes 0xD5
            // while bits 0 to 3 and 7 keep their values.
            Assert.True(rig.EVK.SetBitGroup(rig.SC, hub, rig.I2CStat, rig.I3CStat, 18, 4, 6, 0x5));
            Assert.Equal(0xD5, target.Read(18, 1)[0]);
            byte group = 0;
            Assert.True(rig.EVK.ReadBitGroup(rig.SC, hub, rig.I2CStat, rig.I3CStat, 18, 4, 6, ref group));
            Assert.Equal(0x5, group);

            // Register 133 is above 0x7F, so the board files it under the bank held in register
            // 0x7F, which is unwritten and read as 0; the write and the read therefore meet.
            target.Write(133, 0x11, 0x22);
            byte[] data = new byte[150];
            int count = 0;
            Assert.True(rig.EVK.ReadGenericBuffer(rig.SC, rig.I2CStat, 133, 2, ref data, ref count));
            Assert.Equal(new byte[] { 0x11, 0x22 }, data[..count]);
        }

        [Fact]
        public void SramTransfersReportAFailedBus()
        {
            using BoardRig rig = new BoardRig(0x50);
            SensorDevice hub = new SensorDevice(0, 0x70, 0x30);
            hub.SRAMAddress = 0x50;
            byte[] data = { 1, 2, 3, 4 };
            byte[] read = new byte[128];

            Assert.True(rig.EVK.WriteSRAM(rig.SC, hub, rig.I2CStat, rig.I3CStat, 8, 4, data));
            Assert.Equal(4, rig.EVK.ReadSRAM(rig.SC, hub, rig.I2CStat, rig.I3CStat, 8, 4, read));
            Assert.Equal(data, read[..4]);

            hub.SRAMAddress = 0x51;
            // At 0x51 no target answers, and the board's error reply becomes false and -1.
            Assert.False(rig.EVK.WriteSRAM(rig.SC, hub, rig.I2CStat, rig.I3CStat, 8, 4, data));
            Assert.Equal(-1, rig.EVK.ReadSRAM(rig.SC, hub, rig.I2CStat, rig.I3CStat, 8, 4, read));
        }

        [Fact]
        public void LayoutFileSkipsCommentsAndOffsetsPagedAddresses()
        {
            string file = Path.GetTempFileName();
            File.WriteAllLines(file, new[] { "# name,address,bytes,value", "  # indented comment", "CTRL,16,2,0A1B", "DATA,5,1,FF" });
            SensorDevice hub = new SensorDevice(0, 0x70, 0x30);

            // Lines whose first non-blank character is # are skipped; decimal addresses get the
            // 0x80 offset, so 16 gives 0x90 and 5 gives 0x85, and 0A1B becomes bytes 0x0A, 0x1B.
            Assert.True(hub.ReadRegisterConfigurationFile(file, false, hub.RegisterList_Page1, 0x80));
            Assert.Equal(2, hub.RegisterList_Page1.Count);
            Assert.Equal(0x90, hub.RegisterList_Page1[0].address);
            Assert.Equal(new byte[] { 0x0A, 0x1B }, hub.RegisterList_Page1[0].value);
            Assert.Equal(0x85, hub.RegisterList_Page1[1].address);

            // "Load Config" reads the address column as hex.
            hub.ReadRegisterConfigurationFile(file, true, hub.RegisterList_Page1, 0);
            // Read as hex with no offset, the same 16 gives 0x16.
            Assert.Equal(0x16, hub.RegisterList_Page1[0].address);
            File.Delete(file);
        }
    }
}
