/*
 * These xUnit tests cover temperature sensor devices, their model views and the board's I2C and
 * I3C register access. A BoardRig with one target at 0x48 stands in for the hardware, and
 * Board.Targets[0].Write preloads its registers before reads. Each read or write goes through
 * rig.EVK with the rig's SC handle and an I2C or I3C status whose Address must first be set to the
 * target's address. The model-view tests check that a register value, its hex text and its slider
 * or bit fields stay in step whichever one is set.
 */
using EvkBoard;
using I3CHub.Communication;
using I3CHub.Devices;
using I3CHub.ModelView;
using Xunit;

namespace I3CHub.Tests
{
    public class SensorTests
    {
        [Fact]
        public void ChosenDeviceFillsItsRow()
        {
            SensorDevice sensor = new SensorDevice(0, 0x48, 0x30);
            sensor.initType(SensorDevice.TYPE_P3T1108UK);
            sensor.setDeviceName();
            DataModelView dmv = new DataModelView();
            // Row 0 uses instance 0, the same as the sensor's first constructor argument, so
            // updateDevices has this row to fill.
            dmv.SensorInstanceList.Add(new DataModelView.SensorInstanceEntry(0, ""));

            // The same sensor is passed as both arguments, and row 0 is then expected to show it
            // as selected.
            dmv.updateDevices(sensor, sensor);

            DataModelView.SensorInstanceEntry row = dmv.SensorInstanceList[0];
            Assert.Equal("P3T1085UK", sensor.sensorName);
            Assert.Equal("P3T1085UK", row.SensorTypeName);
            Assert.Equal("I2C", row.SensorModeName);
            // The static address 0x48 is shown as hex text without a prefix.
            Assert.Equal("48", row.StaticAddress);
            Assert.Equal("Selected", row.IsSelectedStr);
            Assert.Equal(2, sensor.getTHIGHRegister().bytes_count);

            SensorDevice first = new SensorDevice(1);
            first.initType(SensorDevice.TYPE_P3T1175);
            Assert.NotNull(first.getTemperatureRegister());
        }

        [Fact]
        public void SwitchesToI3CByDynamicAddressAndBackAfterReset()
        {
            using BoardRig rig = new BoardRig(0x48);
            rig.Board.Targets[0].Write(3, 0x1E);
            SensorDevice sensor = new SensorDevice(0, 0x48, 0x30);
            // The I3C status must target the sensor's dynamic address, because the reads below go
            // over I3C.
            rig.I3CStat.Address = sensor.DynamicI3CAddress;
            uint value = 0;

            // The target answers at the dynamic address only after this succeeds, and the read
            // then returns the 0x1E preloaded into register 3.
            Assert.True(rig.EVK.SetDynamicAddressLowSpeed(rig.SC, rig.I3CStat, sensor));
            Assert.True(rig.EVK.ReadGenericRegisterI3C(rig.SC, rig.I3CStat, 3, 1, ref value));
            Assert.Equal(0x1Eu, value);

            Assert.True(rig.EVK.WriteGenericBufferI3C(rig.SC, rig.I3CStat, 6, 0, new byte[150]));
            // After the 150-byte write to register 6, the target no longer answers the I3C read at
            // the dynamic address.
            Assert.False(rig.EVK.ReadGenericRegisterI3C(rig.SC, rig.I3CStat, 3, 1, ref value));
        }

        [Fact]
        public void TemperatureReadsInDegreesWithItsAddress()
        {
            using BoardRig rig = new BoardRig(0x48);
            SensorDevice sensor = new SensorDevice(0, 0x48, 0x30);
            sensor.initType(SensorDevice.TYPE_P3T1175);
            rig.I2CStat.Address = 0x48;
            TemperatureData reported = null;
            rig.EVK.ReadTemperatureResponse += (s, e) => reported = e;
            // Register 0 is preloaded high byte first, so the sensor reads 0x1900.
            rig.Board.Targets[0].Write(0, 0x19, 0x00);

            uint temp = 0;
            Assert.True(rig.EVK.ReadTemperatureRegister(rig.SC, rig.I2CStat, sensor, ref temp));
            // Both asserts fit a signed 16-bit value over 256: 0x1900 is 6400 / 256 = 25.0, and
            // 0xFF00 is -256 / 256 = -1.0.
            Assert.Equal(25.0f, sensor.TempregisterToTemperature(temp));
            // The read also raises ReadTemperatureResponse, carrying the target's address.
            Assert.Equal(0x48, reported.address);
            Assert.Equal(-1.0f, sensor.TempregisterToTemperature(0xFF00));
        }

        [Fact]
        public void ThresholdIsWrittenAndReadBack()
        {
            using BoardRig rig = new BoardRig(0x48);
            SensorDevice sensor = new SensorDevice(0, 0x48, 0x30);
            sensor.initType(SensorDevice.TYPE_P3T1175);
            SensorRegister tHigh = sensor.getTHIGHRegister();
            rig.I2CStat.Address = 0x48;
            GenericTemperatureModelView dmv = new GenericTemperatureModelView();
            // A slider value of -1 sets RegisterValue to 0xFFE0, as the last test checks.
            dmv.SliderValue = -1;

            // As the register control writes it: high byte first.
            byte[] data = { (byte)(dmv.RegisterValue >> 8), (byte)dmv.RegisterValue };
            Assert.True(rig.EVK.WriteGenericRegister(rig.SC, rig.I2CStat, tHigh.address, tHigh.bytes_count, data));
            // T_LOW, the register below, written next leaves T_HIGH as it was.
            SensorRegister tLow = sensor.getTLOWRegister();
            Assert.True(rig.EVK.WriteGenericRegister(rig.SC, rig.I2CStat, tLow.address, tLow.bytes_count, new byte[] { 0x19, 0x00 }));
            uint value = 0;
            Assert.True(rig.EVK.ReadGenericRegister(rig.SC, rig.I2CStat, tHigh.address, tHigh.bytes_count, ref value));
            // T_HIGH still holds 0xFFE0, so the T_LOW write did not reach it. As signed 16 bits
            // this is -32, and -32 / 256 = -0.125.
            Assert.Equal(0xFFE0u, value);
            Assert.Equal(-0.125f, sensor.TempregisterToTemperature(value));
        }

        [Fact]
        public void ThresholdValueHexAndSliderAgree()
        {
            GenericTemperatureModelView dmv = new GenericTemperatureModelView();
            // 0x1900 and slider 400 map to each other. Hex text is parsed with or without the 0x
            // prefix.
            dmv.RegisterValue = 0x1900;
            Assert.Equal(400, dmv.SliderValue);
            Assert.Equal("0x1900", dmv.RegisterValueHex);

            dmv.SliderValue = -1;
            Assert.Equal(0xFFE0, dmv.RegisterValue);
            Assert.Equal("0xFFE0", dmv.RegisterValueHex);

            dmv.RegisterValueHex = "0x1900";
            Assert.Equal(400, dmv.SliderValue);
            Assert.Equal(0x1900, dmv.RegisterValue);
            dmv.RegisterValueHex = "FFE0";
            Assert.Equal(-1, dmv.SliderValue);
            Assert.Equal(0xFFE0, dmv.RegisterValue);
        }

        [Fact]
        public void ConfigurationRegisterFieldsAndValueAgreeAndReadRaisesItsEvent()
        {
            P3T1175ConfigRegisterModelView dmv = new P3T1175ConfigRegisterModelView();
            dmv.InitBitCollection();
            // 0x75 is 0111 0101: SD is bit 0 = 1, TM is bit 1 = 0, POL is bit 2 = 1, FQ is bits
            // 3–4 = 2, CT is bits 5–6 = 3 and OS is bit 7 = 0.
            dmv.ConfRegisterVal = 0x75;
            Assert.Equal(new[] { 1, 0, 1, 2, 3, 0 }, new[] { dmv.SDBit, dmv.TMBit, dmv.POLBit, dmv.FQBits, dmv.CTBits, dmv.OSBit });
            dmv.OSBit = 1;
            dmv.FQBits = 0;
            // Setting OS and clearing FQ gives 1110 0101, which is 0xE5. Entry 7 of the bit
            // collection then shows the OS bit.
            Assert.Equal(0xE5, dmv.ConfRegisterVal);
            Assert.Equal("0xE5", dmv.ConfRegisterHex);
            Assert.Equal(1, dmv.RegisterBitsCollection[7].bit);
            P3T1108UKConfigRegisterModelView uk = new P3T1108UKConfigRegisterModelView();
            uk.InitBitCollection();
            uk.FHBit = 1;
            // On this model, FH is bit 12 of a 16-bit register.
            Assert.Equal(0x1000, uk.ConfRegisterVal);
            Assert.Equal("0x1000", uk.ConfRegisterHex);

            using BoardRig rig = new BoardRig(0x48);
            SensorDevice sensor = new SensorDevice(0, 0x48, 0x30);
            sensor.initType(SensorDevice.TYPE_P3T1175);
            SensorRegister conf = sensor.getConfigurationRegister();
            rig.I2CStat.Address = 0x48;
            ConfigurationData reported = null;
            rig.EVK.ReadConfigurationResponse += (s, e) => reported = e;

            Assert.True(rig.EVK.WriteGenericRegister(rig.SC, rig.I2CStat, conf.address, conf.bytes_count, new[] { dmv.ConfRegisterVal }));
            uint value = 0;
            Assert.True(rig.EVK.ReadGenericRegister(rig.SC, rig.I2CStat, conf.address, conf.bytes_count, ref value));
            Assert.Equal(0xE5u, value);
            // The read raises ReadConfigurationResponse with the value and the address.
            Assert.Equal(0xE5u, reported.config);
            Assert.Equal(0x48, reported.address);

            rig.I2CStat.Address = 0x49;
            // No target answers at 0x49, so the read fails.
            Assert.False(rig.EVK.ReadConfigurationRegister(rig.SC, rig.I2CStat, sensor, ref value));
        }
    }
}
