using I3CHub.Devices;
using Xunit;

namespace I3CHub.Tests
{
    public class DeviceTests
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
    }
}
