/*
 * Models one sensor target: its type, static and dynamic addresses, communication mode, and named
 * register collections. initType sets the type and calls setupRegisters. That fills RegisterList
 * with a built-in table for P3T types and for the default case. For P3H types it loads
 * RegisterList and eight page collections from text files. Lookups by name go through RegisterList
 * or through a collection chosen by GetRegisterListSet. setDeviceName derives a display name from
 * Type, and for two types also from the static address. TempregisterToTemperature turns a raw
 * temperature register into degrees using a fixed 0.0625 step.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using I3CHub.Communication;
using I3CHub.ModelView;

namespace I3CHub.Devices
{
    /// <summary>
    /// Generic Sensor Device
    /// </summary>
    public class SensorDevice
    {
        /// <summary>
        /// Set by every constructor; nothing else here reads it.
        /// </summary>
        public int id;

        /// <summary>
        /// Device Type
        /// </summary>
        public const int TYPE_P3T1175 = 0;
        public const int TYPE_P3T1108UK = 1;
        public const int TYPE_P3T1035UK = 2;
        public const int TYPE_P3T2030UK = 3;
        public const int TYPE_P3H2840 = 4;
        public const int TYPE_P3H2841 = 5;
        public const int TYPE_P3H2440 = 6;
        public const int TYPE_P3H2441 = 7;
        /// <summary>
        /// Every constructor starts a device with this type.
        /// </summary>
        public const int TYPE_NOTSELECTED = 10;

        /// <summary>
        /// communicationMode holds one of these two values; RefreshDevice ignores any other.
        /// </summary>
        public const int MODE_SELECT_I2C = 0;
        public const int MODE_SELECT_I3C = 1;

        public const int MAX_TARGET_PORT_COUNT = 8;

        #region I3C_Static_Dynamic


        // -- I3C and I2C static Addresss -- //
        internal int DeviceAddress; // static address in case of I2C
        internal byte DynamicI3CAddress { get; set; } // dynamic I3C address
        internal int communicationMode { get; set; } //communication mode 1 = I3C, // 0 = I2C

        /// <summary>
        /// SRAM address
        /// </summary>
        /// 
        internal byte SRAMAddress { get; set; }


        #endregion

        /// <summary>
        /// Sensor Device Type
        /// </summary>
        internal int Type { get; set; }

        /// <summary>
        /// Device Name
        /// </summary>
        internal string sensorName { get; set; }

        /// <summary>
        /// different register list
        /// </summary>
        internal Collection<SensorRegister> GetRegisterListSet(RegisterSet RegSet)
        {
            // Maps a register set to its collection. GENRIC_REGISTERS and any unlisted value both
            // return RegisterList.
            switch (RegSet)
            {
                case RegisterSet.DIRECT_REGISTERS: // And also P3H Generic
                    return RegisterList_Direct;
                case RegisterSet.PAGE0_REGISTERS:
                    return RegisterList_Page0;
                case RegisterSet.PAGE1_REGISTERS:
                    return RegisterList_Page1;
                case RegisterSet.PAGE4_REGISTERS:
                    return RegisterList_Page4;
                case RegisterSet.PAGE16_REGISTERS:
                    return RegisterList_Page16;
                case RegisterSet.SMBUF_TX:
                    return RegisterList_SMBusTransmitBuff;
                case RegisterSet.SMBUF_DEVLIST:
                    return RegisterList_SMBufDevAddrList;
                case RegisterSet.SMBUF_RX0:
                    return RegisterList_SMBusRecvBuffer0;
                case RegisterSet.SMBUF_RX1:
                    return RegisterList_SMBufRecvBuffer1;
                default:
                case RegisterSet.GENRIC_REGISTERS: // P3T !
                    return RegisterList;
            }

        }

        /// <summary>
        /// Register List
        /// </summary>
        internal Collection<SensorRegister> RegisterList = new Collection<SensorRegister>();

        //Different Registers collection
        internal Collection<SensorRegister> RegisterList_Direct = new Collection<SensorRegister>();
        /// <summary>
        /// The page and SMBus collections are filled only for P3H types. They keep their contents
        /// if the type later changes to a P3T type.
        /// </summary>
        internal Collection<SensorRegister> RegisterList_Page0 = new Collection<SensorRegister>();
        internal Collection<SensorRegister> RegisterList_Page1 = new Collection<SensorRegister>();
        internal Collection<SensorRegister> RegisterList_Page4 = new Collection<SensorRegister>();
        internal Collection<SensorRegister> RegisterList_Page16 = new Collection<SensorRegister>();

        internal Collection<SensorRegister> RegisterList_SMBusTransmitBuff = new Collection<SensorRegister>();
        internal Collection<SensorRegister> RegisterList_SMBufDevAddrList = new Collection<SensorRegister>();
        internal Collection<SensorRegister> RegisterList_SMBusRecvBuffer0 = new Collection<SensorRegister>();
        internal Collection<SensorRegister> RegisterList_SMBufRecvBuffer1 = new Collection<SensorRegister>();


        /// <summary>
        /// P3H2840 Device Target Port OBJECT
        /// </summary>
        internal Collection<KeyValuePair<int,TargetPort>> TP = new Collection<KeyValuePair<int, TargetPort>>();


        // -- Device Coeficients --//
        float _coeficient = 0.0625f; //P3T1175                                                


        /// <summary>
        /// Generic constructor
        /// </summary>
        /// <param name="_id">device ID</param>
        public SensorDevice(int _id)
        {
            // DeviceAddress and DynamicI3CAddress stay 0 with this constructor.
            id = _id;
            communicationMode = MODE_SELECT_I2C;
            Type = TYPE_NOTSELECTED;

        }

        /// <summary>
        /// I2C specific constructor
        /// </summary>
        /// <param name="_id">device ID</param>
        /// <param name="_address">I2C address</param>
        public SensorDevice(int _id, int _address)
        {
            id = _id;
            DeviceAddress = _address;
            communicationMode = MODE_SELECT_I2C;
            Type = TYPE_NOTSELECTED;

        }

        /// <summary>
        /// I2C - I3C overloaded constructor
        /// </summary>
        /// <param name="_id">device ID</param>
        /// <param name="_address">device address</param>
        /// <param name="_daddress">I3C Dynamic Address</param>
        public SensorDevice(int _id, int _address, byte _daddress)
        {
            id = _id;
            DeviceAddress = _address;
            DynamicI3CAddress = _daddress;

            communicationMode = MODE_SELECT_I2C;
            Type = TYPE_NOTSELECTED;

        }

        /// <summary>
        /// Overloaded constructor
        /// </summary>
        /// <param name="_id">device ID</param>
        /// <param name="_address">I2C Address</param>
        /// <param name="_daddress">I3C Dynamic Address</param>
        /// <param name="defaultmode">device mode</param>
        public SensorDevice(int _id, int _address, byte _daddress, int defaultmode)
        {
            id = _id;
            DeviceAddress = _address;
            DynamicI3CAddress = _daddress;

            // Only this constructor takes the mode from the caller, unchecked.
            communicationMode = defaultmode;
            Type = TYPE_NOTSELECTED;

        }


        /// <summary>
        /// Initialize the device type
        /// </summary>
        public void initType(uint type)
        {
            // Only a different type rebuilds the registers. Every constructor sets
            // TYPE_NOTSELECTED, so initType(10) on a new device leaves RegisterList empty.
            if (Type != type)
            {
                Type = (int)type;

                //refreh registry type for this device type
                setupRegisters();

            }
        }

        public void setDeviceName()
        {
            string dname = "";
            string uk = "";
            switch (Type)
            {
                case TYPE_P3H2840: dname = "P3H2840"; break;
                case TYPE_P3H2440: dname = "P3H2440"; break;
                case TYPE_P3H2841: dname = "P3H2841"; break;
                case TYPE_P3H2441: dname = "P3H2441"; break;

                case TYPE_P3T1108UK: dname = "P3T1085UK"; break;
                case TYPE_P3T1175: dname = "P3T1755DP"; break;
                case TYPE_P3T1035UK:
                    // Addresses 0x70 to 0x77 map to suffixes AUK to HUK, so 0x73 gives
                    // "P3T1035DUK". Any other address gives a bare "P3T1035".
                    switch (DeviceAddress)
                    {
                        case 0x70: uk = "AUK"; break;
                        case 0x71: uk = "BUK"; break;
                        case 0x72: uk = "CUK"; break;
                        case 0x73: uk = "DUK"; break;
                        case 0x74: uk = "EUK"; break;
                        case 0x75: uk = "FUK"; break;
                        case 0x76: uk = "GUK"; break;
                        case 0x77: uk = "HUK"; break;
                    }
                    dname = "P3T1035" + uk;
                    break;
                case TYPE_P3T2030UK:
                    switch (DeviceAddress)
                    {
                        case 0x70: uk = "AUK"; break;
                        case 0x71: uk = "BUK"; break;
                        case 0x72: uk = "CUK"; break;
                        case 0x73: uk = "DUK"; break;
                        case 0x74: uk = "EUK"; break;
                        case 0x75: uk = "FUK"; break;
                        case 0x76: uk = "GUK"; break;
                        case 0x77: uk = "HUK"; break;
                    }
                    dname = "P3T2030" + uk; break;
                // Not-selected and P3H-unlisted codes all name the device "unknown".
                default: dname = "unknown"; break;
            }

            sensorName = dname;
        }

        #region DeviceMethod

        /// <summary>
        /// return a register by name
        /// </summary>
        /// <param name="regName">register's name</param>
        /// <returns>Sensor Register Value</returns>
        internal SensorRegister getRegisterByName(string regName, RegisterSet RegSet)
        {
            // A linear search that returns the first register whose name matches exactly, or null
            // when none does. With duplicate names, later entries are never returned.
            foreach (SensorRegister item in GetRegisterListSet(RegSet))
            {
                if (item.name == regName)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Temperature register getter
        /// Differs from one device to another
        /// </summary>
        /// <returns>Temperature SensorRegister</returns>
        internal SensorRegister getTemperatureRegister()
        {
            // Searches RegisterList whatever the type. For P3H types that list comes from
            // regFile.txt, so the result depends on that file holding a "TEMP" entry.
            foreach (SensorRegister item in RegisterList)
            {
                if (item.name == "TEMP")
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Configuration register getter (device type P3T1755UK only)
        /// </summary>
        /// <returns>Configuraution Register</returns>
        internal SensorRegister getConfigurationRegister()
        {
            foreach (SensorRegister item in RegisterList)
            {
                if (item.name == "CONF")
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Temperature High Threshold getter (device type P3T1755UK only)
        /// </summary>
        /// <returns>temperature high</returns>
        internal SensorRegister getTHIGHRegister()
        {
            foreach (SensorRegister item in RegisterList)
            {
                if (item.name == "T_HIGH")
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Temperature Low Threshold getter(device type P3T1755UK only)
        /// </summary>
        /// <returns>temperature low</returns>
        internal SensorRegister getTLOWRegister()
        {
            foreach (SensorRegister item in RegisterList)
            {
                if (item.name == "T_LOW")
                {
                    return item;
                }
            }
            return null;
        }
        #endregion

        #region Register Methode

        /// <summary>
        /// Device type setup, eash device type has its own register
        /// </summary>
        private void setupRegisters()
        {
            // Only RegisterList is cleared here. ReadRegisterConfigurationFile clears each
            // collection it fills.
            RegisterList.Clear();
            switch (Type)
            {
                // Covers TYPE_NOTSELECTED and every code not listed below. Because CONF and
                // CTRL_REG1 share 0x10 and T_HIGH shares 0x2B with TEMP_OUT_L, a name lookup picks
                // the register but not a distinct address.
                default:
                    RegisterList.Add(new SensorRegister("INTERRUPT_CFG", 0x0B, 1));
                    RegisterList.Add(new SensorRegister("THS_P_L", 0x0C, 1));
                    RegisterList.Add(new SensorRegister("THS_P_H", 0x0D, 1));
                    RegisterList.Add(new SensorRegister("IF_CTRL", 0x0E, 1));
                    RegisterList.Add(new SensorRegister("WHO_AM_I", 0x0F, 1));
                    RegisterList.Add(new SensorRegister("CONF", 0x10, 1)); //0x10 and 0x11, data are coandéd by byte here !
                    RegisterList.Add(new SensorRegister("CTRL_REG1", 0x10, 1));
                    RegisterList.Add(new SensorRegister("CTRL_REG2", 0x11, 1));
                    RegisterList.Add(new SensorRegister("CTRL_REG3", 0x12, 1));
                    RegisterList.Add(new SensorRegister("TEMP_OUT_L", 0x2B, 1));
                    RegisterList.Add(new SensorRegister("TEMP_OUT_H", 0x2C, 1));
                    RegisterList.Add(new SensorRegister("T_HIGH", 0x2B, 1)); // same as Temperature register
                    RegisterList.Add(new SensorRegister("T_LOW", 0x2C, 1));// same as Temperature register
                    RegisterList.Add(new SensorRegister("TEMP_OUT", 0x2B, 2));//should be : 0x2B + 0x2C, but it's the same address so merged per 2 bytes register instead of 1 byte
                    RegisterList.Add(new SensorRegister("TEMP", 0x2B, 2));
                    break;
                case TYPE_P3T1108UK:
                    RegisterList.Add(new SensorRegister("CONF", 0x01, 2));
                    RegisterList.Add(new SensorRegister("TEMP", 0x00, 2));
                    RegisterList.Add(new SensorRegister("T_HIGH", 0x03, 2));
                    RegisterList.Add(new SensorRegister("T_LOW", 0x02, 2));
                    break;
                case TYPE_P3T1175:
                    RegisterList.Add(new SensorRegister("CONF", 0x01, 1)); //0x01, device type x1175 : data are coandéd by 3 !
                    RegisterList.Add(new SensorRegister("TEMP", 0x00, 2));
                    RegisterList.Add(new SensorRegister("T_HIGH", 0x03, 2));
                    RegisterList.Add(new SensorRegister("T_LOW", 0x02, 2));
                    break;
                case TYPE_P3T1035UK:
                case TYPE_P3T2030UK:
                    RegisterList.Add(new SensorRegister("CONF", 0x01, 1)); //0x01, device type x1035&x2030 : data are coandéd by 3 !
                    RegisterList.Add(new SensorRegister("TEMP", 0x00, 2));
                    RegisterList.Add(new SensorRegister("T_HIGH", 0x03, 2));
                    RegisterList.Add(new SensorRegister("T_LOW", 0x02, 2));
                    RegisterList.Add(new SensorRegister("MID", 0x04, 2));
                    break;

                case I3CHub.Devices.SensorDevice.TYPE_P3H2840:
                case I3CHub.Devices.SensorDevice.TYPE_P3H2841:
                case I3CHub.Devices.SensorDevice.TYPE_P3H2440:
                case I3CHub.Devices.SensorDevice.TYPE_P3H2441:

                    // The paths are relative to the process's working directory, and a missing
                    // file makes File.ReadLines throw. Direct registers keep their file addresses,
                    // while each page file has 0x80 added, so a page entry at 16 lands at 0x90.
                    ReadRegisterConfigurationFile("CCCCmdFiles//regFile.txt", false,
                        GetRegisterListSet(RegisterSet.GENRIC_REGISTERS),
                        0x0000);
                    ReadRegisterConfigurationFile("RegistryFiles//regFile - DirectRegisters.txt", false,
                        GetRegisterListSet(RegisterSet.DIRECT_REGISTERS),
                        0x0000);
                    ReadRegisterConfigurationFile("RegistryFiles//regFile - Page 0 Registers.txt", false,
                        GetRegisterListSet(RegisterSet.PAGE0_REGISTERS),
                        0x0080);
                    ReadRegisterConfigurationFile("RegistryFiles//regFile - Page 1 Registers.txt", false,
                        GetRegisterListSet(RegisterSet.PAGE1_REGISTERS),
                        0x0080);
                    ReadRegisterConfigurationFile("RegistryFiles//regFile - Page 4 Registers.txt", false,
                        GetRegisterListSet(RegisterSet.PAGE4_REGISTERS),
                        0x0080);
                    ReadRegisterConfigurationFile("RegistryFiles//regFile - PageTransmitBuffer.txt", false,
                        GetRegisterListSet(RegisterSet.SMBUF_TX),
                        0x0080);
                    ReadRegisterConfigurationFile("RegistryFiles//regFile - PageDeviceList.txt", false,
                        GetRegisterListSet(RegisterSet.SMBUF_DEVLIST),
                        0x0080);
                    ReadRegisterConfigurationFile("RegistryFiles//regFile - PageReceiveBuffer01.txt", false,
                        GetRegisterListSet(RegisterSet.SMBUF_RX0),
                        0x0080);
                    ReadRegisterConfigurationFile("RegistryFiles//regFile - PageReceiveBuffer02.txt", false,
                        GetRegisterListSet(RegisterSet.SMBUF_RX1),
                        0x0080);
                    break;
            }

        }

        /// <summary>
        /// Read registers' list from a *.txt file to initialize the register collection
        /// This considers only the hex value that are not preceeded by '#'
        /// </summary>
        /// <param name="Filename">text file that contains the hex register's values</param>
        internal bool ReadRegisterConfigurationFile(string Filename, bool hexaddr, Collection<SensorRegister> RegisterList, byte pointerOffset)
        {

            IEnumerable<String> ConfigFile = File.ReadLines(Filename);
            RegisterList.Clear();

            foreach (string line in ConfigFile)
            {

                // Kept lines are expected as name,address,byteCount,hexValue. Leading whitespace
                // before # still marks a comment.
                if (!line.TrimStart().StartsWith("#"))
                {

                    String[] RegData = line.Split(',');
                    // Lines with fewer than two comma fields, such as blank lines, are skipped. A
                    // kept line still needs a third field for the byte count.
                    if (RegData.Length > 1)
                    {
                        int address = -1;

                        // All shown callers pass false, so file addresses are read as decimal:
                        // "16" becomes 16.
                        if (hexaddr == true)
                            address = int.Parse(RegData[1], System.Globalization.NumberStyles.HexNumber);
                        else
                            address = int.Parse(RegData[1], System.Globalization.NumberStyles.Integer);

                        int byteCount = int.Parse(RegData[2]);
                        byte[] SensorRegisterValue = new byte[byteCount];

                        // A byte count outside 1 to 199 skips parsing the fourth field and keeps a
                        // zero-filled array of that length. A count of 0 gives an empty array, and
                        // a negative count throws when the array is created.
                        if (byteCount > 0 && byteCount < 200)
                        {
                            GeneralConfigurations.HexStringtoByteArray(RegData[3], ref SensorRegisterValue); // my hexstring straight to hex byte array.
                        }
                        // The sum is cast to byte, so it wraps: an address of 0x90 with offset
                        // 0x80 is stored as 0x10.
                        RegisterList.Add(new SensorRegister(RegData[0], (byte)(address + pointerOffset), byteCount, SensorRegisterValue));
                    }
                }

            }
            // Returns true whenever it completes; read and parse failures surface as exceptions
            // instead.
            return true;
        }


        /// <summary>
        /// Converts a raw temperature register value to a temperature
        /// using the device coeficient
        /// </summary>
        /// <param name="regValueBrout">raw temperature register value</param>
        /// <returns>temperature</returns>
        internal float TempregisterToTemperature(uint regValueBrout)
        {

            float regValue = 0f;
            // Expects a 16-bit raw value. Dropping the low 4 bits leaves a 12-bit two's-complement
            // reading, for example 0x1900 becomes 0x190, which is 400 × 0.0625 = 25.0.
            uint regValueShifted = regValueBrout >> 4;
            switch (Type)
            {
                case TYPE_P3T1175:
                case TYPE_P3T1108UK:
                case TYPE_P3T1035UK:
                case TYPE_P3T2030UK:
                    // Sign bit 0x800 set means negative. For raw 0xFF00 the value is 0xFF0, the
                    // inverted low 11 bits give 15, and (15 + 1) × −0.0625 = −1.0.
                    if ((regValueShifted & 0x0800) != 0x0800)//twelve bits conversion from complement 2 of 12 
                        regValue = regValueShifted * _coeficient;
                    else
                    {
                        int complement = ~(int)(regValueShifted & 0x07FF) & 0x07FF;
                        regValue = -1 * (complement + 1) * _coeficient;
                    }
                    break;
            }
            // P3H and not-selected types fall through the switch and return 0.
            return regValue;
        }
        #endregion
    }
}
