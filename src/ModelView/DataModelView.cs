/*
 * Holds bindable state for choosing a device and its addresses: fixed value-and-label tables, the
 * chosen device and addresses, a connection status and a list of sensor rows. The D2 static
 * address and the A0, A1 and A2 pin codes are two views of one value. Setting SelectedAddressD2
 * derives the pins through UpdateAPins, and setting any pin rebuilds the address through
 * UpdateStaticAddress. Each side writes the other's backing fields directly and raises the notices
 * itself, so the two setters never call each other. updateDevices copies one sensor's type, mode
 * and addresses into its row and moves the Selected mark.
 */
using I3CHub.Devices;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace I3CHub.ModelView
{
    /// <summary>
    /// Derives from ViewModelBase, so its properties notify through SetProperty, which fires only
    /// on a real change, or through UpdateProperty, which fires every time.
    /// </summary>
    public class DataModelView : ViewModelBase
    {
        /// <summary>
        /// These backing fields are public, so code that writes them directly skips the change
        /// notices the matching properties would raise.
        /// </summary>
        public int _selectedDevice;
        public int _selectedAddress;
        public int _selectedAddressD3;
        public int _selectedAddressD1;
        public int _selectedAddressD4;
        public int _selectedAddressD2;
        public string _selectedDynamicAddressD1;
        public string _selectedDynamicAddressD2;
        private string _connStatus;
        /// <summary>
        /// Pin codes: A0 and A1 take 0 to 3 and A2 takes 0 or 1. These are the same ranges the pin
        /// value lists offer and the two switch methods handle.
        /// </summary>
        private int _A0Pin;
        private int _A1Pin;
        private int _A2Pin;
        /// <summary>
        /// These equal the pin codes labelled SDA and SCL in the A0 and A1 pin value lists.
        /// </summary>
        private const int SDA = 2;
        private const int SCL = 3;

        public KeyValuePair<int, string>[] SpeedFrequencies
        {
            get { return _speedFrequencies; }
        }

        public KeyValuePair<int, string>[] SpeedFrequenciesPushPullSpeed
        {
            get { return _speedFrequenciesPushPullSpeed; }
        }

        public KeyValuePair<int, string>[] SpeedFrequenciesOpenDrainSpeed
        {
            get { return _speedFrequenciesOpenDrainSpeed; }
        }

        /// <summary>
        /// Each table below pairs a value with the text shown for it. In the speed tables the key
        /// is the frequency in hertz, for example 400000 with the label "400 KHz".
        /// </summary>
        private readonly KeyValuePair<int, string>[] _speedFrequencies = {
            new KeyValuePair<int, string>(400000, "400 KHz"),
            new KeyValuePair<int, string>(1000000, "1 MHz"),
            new KeyValuePair<int, string>(2000000, "2 MHz"),
        };

        /// <summary>
        /// Keys run from 4000000 to 12500000 hertz.
        /// </summary>
        private readonly KeyValuePair<int, string>[] _speedFrequenciesPushPullSpeed = {
            new KeyValuePair<int, string>(4000000, "4 MHz"),
            new KeyValuePair<int, string>(8000000, "8 MHz"),
            new KeyValuePair<int, string>(12500000, "12.5 MHz"),
        };

        private readonly KeyValuePair<int, string>[] _speedFrequenciesOpenDrainSpeed = {
            new KeyValuePair<int, string>(1000000, "1 MHz"),
            new KeyValuePair<int, string>(4000000, "4 MHz"),
            new KeyValuePair<int, string>(6250000, "6.25 MHz"),
        };
        /// <summary>
        /// Keys are device type codes, not positions. updateDevices matches a sensor's Type against
        /// them, so Type 4 gives "P3H2840" even though it is listed seventh, and the order here has
        /// no effect on that lookup.
        /// </summary>
        public readonly KeyValuePair<int, string>[] _devicesList = {
            new KeyValuePair<int, string>(1, "P3T1085UK"),
            new KeyValuePair<int, string>(0, "P3T1755DP"),
            new KeyValuePair<int, string>(2, "P3T1035UK"),
            new KeyValuePair<int, string>(3, "P3T2030UK"),
            new KeyValuePair<int, string>(6, "P3H2440"),
            new KeyValuePair<int, string>(7, "P3H2441"),
            new KeyValuePair<int, string>(4, "P3H2840"),
            new KeyValuePair<int, string>(5, "P3H2841"),
          };

        /// <summary>
        /// Seven addresses, each key paired with its own hex text.
        /// </summary>
        private readonly KeyValuePair<int, string>[] _addressList = {
            new KeyValuePair<int, string>(0x5c, "0x5c"),
            new KeyValuePair<int, string>(0x5d, "0x5d"),
            new KeyValuePair<int, string>(0x5e, "0x5e"),
            new KeyValuePair<int, string>(0x48, "0x48"),
            new KeyValuePair<int, string>(0x49, "0x49"),
            new KeyValuePair<int, string>(0x4A, "0x4A"),
            new KeyValuePair<int, string>(0x4B, "0x4B"),
            };

        /// <summary>
        /// These are the eight addresses 0x70 to 0x77. None of them is a case in UpdateAPins, so
        /// choosing one as the D2 address leaves the pin codes as they were.
        /// </summary>
        private readonly KeyValuePair<int, string>[] _addressListP3T1035_2030 = {
            new KeyValuePair<int, string>(0x70, "0x70"),
            new KeyValuePair<int, string>(0x71, "0x71"),
            new KeyValuePair<int, string>(0x72, "0x72"),
            new KeyValuePair<int, string>(0x73, "0x73"),
            new KeyValuePair<int, string>(0x74, "0x74"),
            new KeyValuePair<int, string>(0x75, "0x75"),
            new KeyValuePair<int, string>(0x76, "0x76"),
            new KeyValuePair<int, string>(0x77, "0x77"),
        };

        /// <summary>
        /// Every address from 0x40 to 0x77, 56 in all. UpdateAPins handles only 0x40 to 0x5F, so
        /// from 0x60 upward the pins stay unchanged.
        /// </summary>
        private readonly KeyValuePair<int, string>[] _addressListP3T1175 = {
            new KeyValuePair<int, string>(0x40, "0x40"),
            new KeyValuePair<int, string>(0x41, "0x41"),
            new KeyValuePair<int, string>(0x42, "0x42"),
            new KeyValuePair<int, string>(0x43, "0x43"),

            new KeyValuePair<int, string>(0x44, "0x44"),
            new KeyValuePair<int, string>(0x45, "0x45"),
            new KeyValuePair<int, string>(0x46, "0x46"),
            new KeyValuePair<int, string>(0x47, "0x47"),

            new KeyValuePair<int, string>(0x48, "0x48"),
            new KeyValuePair<int, string>(0x49, "0x49"),
            new KeyValuePair<int, string>(0x4A, "0x4A"),
            new KeyValuePair<int, string>(0x4B, "0x4B"),

            new KeyValuePair<int, string>(0x4C, "0x4C"),
            new KeyValuePair<int, string>(0x4D, "0x4D"),
            new KeyValuePair<int, string>(0x4E, "0x4E"),
            new KeyValuePair<int, string>(0x4F, "0x4F"),

            new KeyValuePair<int, string>(0x50, "0x50"),
            new KeyValuePair<int, string>(0x51, "0x51"),
            new KeyValuePair<int, string>(0x52, "0x52"),
            new KeyValuePair<int, string>(0x53, "0x53"),

            new KeyValuePair<int, string>(0x54, "0x54"),
            new KeyValuePair<int, string>(0x55, "0x55"),
            new KeyValuePair<int, string>(0x56, "0x56"),
            new KeyValuePair<int, string>(0x57, "0x57"),

            new KeyValuePair<int, string>(0x58, "0x58"),
            new KeyValuePair<int, string>(0x59, "0x59"),
            new KeyValuePair<int, string>(0x5A, "0x5A"),
            new KeyValuePair<int, string>(0x5B, "0x5B"),

            new KeyValuePair<int, string>(0x5C, "0x5C"),
            new KeyValuePair<int, string>(0x5D, "0x5D"),
            new KeyValuePair<int, string>(0x5E, "0x5E"),
            new KeyValuePair<int, string>(0x5F, "0x5F"),

            new KeyValuePair<int, string>(0x60, "0x60"),
            new KeyValuePair<int, string>(0x61, "0x61"),
            new KeyValuePair<int, string>(0x62, "0x62"),
            new KeyValuePair<int, string>(0x63, "0x63"),

            new KeyValuePair<int, string>(0x64, "0x64"),
            new KeyValuePair<int, string>(0x65, "0x65"),
            new KeyValuePair<int, string>(0x66, "0x66"),
            new KeyValuePair<int, string>(0x67, "0x67"),

            new KeyValuePair<int, string>(0x68, "0x68"),
            new KeyValuePair<int, string>(0x69, "0x69"),
            new KeyValuePair<int, string>(0x6A, "0x6A"),
            new KeyValuePair<int, string>(0x6B, "0x6B"),

            new KeyValuePair<int, string>(0x6C, "0x6C"),
            new KeyValuePair<int, string>(0x6D, "0x6D"),
            new KeyValuePair<int, string>(0x6E, "0x6E"),
            new KeyValuePair<int, string>(0x6F, "0x6F"),

            new KeyValuePair<int, string>(0x70, "0x70"),
            new KeyValuePair<int, string>(0x71, "0x71"),
            new KeyValuePair<int, string>(0x72, "0x72"),
            new KeyValuePair<int, string>(0x73, "0x73"),

            new KeyValuePair<int, string>(0x74, "0x74"),
            new KeyValuePair<int, string>(0x75, "0x75"),
            new KeyValuePair<int, string>(0x76, "0x76"),
            new KeyValuePair<int, string>(0x77, "0x77"),
        };

        /// <summary>
        /// Keys are addresses and values are the labels shown for them.
        /// </summary>
        private readonly KeyValuePair<int, string>[] _a0ValuesList = {
            new KeyValuePair<int, string>(0x48, "GND"),
            new KeyValuePair<int, string>(0x49, "VCC"),
            new KeyValuePair<int, string>(0x4A, "SDA"),
            new KeyValuePair<int, string>(0x4B, "SCL"),
            new KeyValuePair<int, string>(0x5E, "Test"),
        };

        /// <summary>
        /// Pin codes 0 to 3 with their labels; codes 2 and 3 carry the SDA and SCL labels.
        /// </summary>
        private readonly KeyValuePair<int, string>[] _A0PinValuesList = {
            new KeyValuePair<int, string>(0, "0x00"),
            new KeyValuePair<int, string>(1, "0x01"),
            new KeyValuePair<int, string>(2, "SDA"),
            new KeyValuePair<int, string>(3, "SCL"),
        };
        private readonly KeyValuePair<int, string>[] _A1PinValuesList = {
            new KeyValuePair<int, string>(0, "0x00"),
            new KeyValuePair<int, string>(1, "0x01"),
            new KeyValuePair<int, string>(2, "SDA"),
            new KeyValuePair<int, string>(3, "SCL"),
        };

        /// <summary>
        /// A2 offers only codes 0 and 1, matching the two cases UpdateStaticAddress handles for it.
        /// </summary>
        private readonly KeyValuePair<int, string>[] _A2PinValuesList = {
            new KeyValuePair<int, string>(0, "0x00"),
            new KeyValuePair<int, string>(1, "0x01"),
        };

        /// <summary>
        /// Rows shown for the known sensors. updateDevices edits rows in place and never adds or
        /// removes any.
        /// </summary>
        public ObservableCollection<SensorInstanceEntry> _SensorInstanceList = new ObservableCollection<SensorInstanceEntry>();

        /// <summary>
        /// Nothing is set up here. The tables are ready from their initializers, the int selection
        /// fields start at 0 and the string fields start at null.
        /// </summary>
        public DataModelView()
        {

        }
        public int SelectedDevice
        {
            get { return _selectedDevice; }
            set
            {
                SetProperty(ref _selectedDevice, value);
            }
        }
        /// <summary>
        /// Unlike the D2 setter, the D1, D3 and D4 setters do not touch the pin codes.
        /// </summary>
        public int SelectedAddressD3
        {
            get { return _selectedAddressD3; }
            set
            {
                _selectedAddress = _selectedAddressD3;
                SetProperty(ref _selectedAddressD3, value);

            }
        }
        public int SelectedAddressD1
        {
            get { return _selectedAddressD1; }
            set
            {
                _selectedAddress = _selectedAddressD1;
                SetProperty(ref _selectedAddressD1, value);

            }
        }
        public int SelectedAddressD4
        {
            get { return _selectedAddressD4; }
            set
            {
                _selectedAddress = _selectedAddressD4;
                SetProperty(ref _selectedAddressD4, value);

            }
        }
        /// <summary>
        /// Setting the D2 address also moves the A0, A1 and A2 pin codes to match it.
        /// </summary>
        public int SelectedAddressD2
        {
            get { return _selectedAddressD2; }
            set
            {
                _selectedAddress = _selectedAddressD2;
                SetProperty(ref _selectedAddressD2, value);
                // UpdateAPins writes the pin fields, not the pin properties, so the pin setters
                // and their UpdateStaticAddress call don't run. The three UpdateProperty calls
                // below then tell bindings about the new pins. For 0x5C the pins become A2 1, A1
                // 2, A0 0.
                UpdateAPins();
                // UpdateProperty raises the notice whether or not the pin changed, for example
                // when the address had no case in UpdateAPins and the pins kept their old values.
                UpdateProperty(ref _A0Pin, _A0Pin, "A0Pin");
                UpdateProperty(ref _A1Pin, _A1Pin, "A1Pin");
                UpdateProperty(ref _A2Pin, _A2Pin, "A2Pin");

            }
        }

        /// <summary>
        /// Dynamic addresses are held as text, unlike the int static addresses above.
        /// </summary>
        public string SelectedDynamicAddressD1
        {
            get { return _selectedDynamicAddressD1; }
            set
            {
                SetProperty(ref _selectedDynamicAddressD1, value);
            }
        }
        public string SelectedDynamicAddressD2
        { 
            get { return _selectedDynamicAddressD2; }
            set
            {
                SetProperty(ref _selectedDynamicAddressD2, value);
            }
        }

        /// <summary>
        /// These are read-only views of the tables; each getter returns the same array instance
        /// every time.
        /// </summary>
        public KeyValuePair<int, string>[] DevicesList
        {
            get { return _devicesList; }
        }
        public KeyValuePair<int, string>[] AddressList
        {
            get { return _addressList; }
        }

        public KeyValuePair<int, string>[] AddressListP3T1175
        {
            get { return _addressListP3T1175; }
        }

        public KeyValuePair<int, string>[] AddressListP3T1035_2030
        {
            get { return _addressListP3T1035_2030; }
        }

        public KeyValuePair<int, string>[] A0ValuesList
        {
            get { return _a0ValuesList; }
        }

        public KeyValuePair<int, string>[] A0PinValuesList
        {
            get { return _A0PinValuesList; }
        }

        public KeyValuePair<int, string>[] A1PinValuesList
        {
            get { return _A1PinValuesList; }
        }

        public KeyValuePair<int, string>[] A2PinValuesList
        {
            get { return _A2PinValuesList; }
        }

        public string ConnStatus
        {
            get { return _connStatus; }
            set { SetProperty(ref _connStatus, value); }
        }

        public int A0Pin
        {
            get { return _A0Pin; }
            // Setting any pin rebuilds the D2 address even when the value is unchanged, because
            // UpdateStaticAddress runs after SetProperty whatever SetProperty returned.
            set { SetProperty(ref _A0Pin, value);   
                UpdateStaticAddress(); }
        }

        public int A1Pin 
        { get { return _A1Pin; }
            set { SetProperty(ref _A1Pin, value); UpdateStaticAddress(); }
        }
        public int A2Pin
        {
            get { return _A2Pin; }
            set { SetProperty(ref _A2Pin, value); UpdateStaticAddress(); }
        }

        /// <summary>
        /// The inverse of UpdateStaticAddress: it splits a D2 address into pin codes. Within each
        /// A2 and A1 pair, A0 codes 0 and 1 give the two higher addresses, and codes 2 and 3 give
        /// the same two minus 8, for example 0x48 and 0x49 against 0x40 and 0x41.
        /// </summary>
        void UpdateAPins()
        {
            // Each case writes all three pins and returns at once. The cases cover exactly the 32
            // addresses 0x40 to 0x5F.
            switch (_selectedAddressD2)
            {
                // With A2 at 0, A1 codes 0 to 3 start from 0x48, 0x4A, 0x58 and 0x5A.
                case 0x48:
                    _A2Pin = 0;
                    _A1Pin = 0;
                    _A0Pin = 0;
                    return;
                case 0x49:
                    _A2Pin = 0;
                    _A1Pin = 0;
                    _A0Pin = 1;
                    return;
                case 0x40:
                    _A2Pin = 0;
                    _A1Pin = 0;
                    _A0Pin = 2;
                    return;
                case 0x41:
                    _A2Pin = 0;
                    _A1Pin = 0;
                    _A0Pin = 3;
                    return;

                case 0x4A:
                    _A2Pin = 0;
                    _A1Pin = 1;
                    _A0Pin = 0;
                    return;
                case 0x4B:
                    _A2Pin = 0;
                    _A1Pin = 1;
                    _A0Pin = 1;
                    return;
                case 0x42:
                    _A2Pin = 0;
                    _A1Pin = 1;
                    _A0Pin = 2;
                    return;
                case 0x43:
                    _A2Pin = 0;
                    _A1Pin = 1;
                    _A0Pin = 3;
                    return;

                case 0x58:
                    _A2Pin = 0;
                    _A1Pin = 2;
                    _A0Pin = 0;
                    return;
                case 0x59:
                    _A2Pin = 0;
                    _A1Pin = 2;
                    _A0Pin = 1;
                    return;
                case 0x50:
                    _A2Pin = 0;
                    _A1Pin = 2;
                    _A0Pin = 2;
                    return;
                case 0x51:
                    _A2Pin = 0;
                    _A1Pin = 2;
                    _A0Pin = 3;
                    return;

                case 0x5A:
                    _A2Pin = 0;
                    _A1Pin = 3;
                    _A0Pin = 0;
                    return;
                case 0x5B:
                    _A2Pin = 0;
                    _A1Pin = 3;
                    _A0Pin = 1;
                    return;
                case 0x52:
                    _A2Pin = 0;
                    _A1Pin = 3;
                    _A0Pin = 2;
                    return;
                case 0x53:
                    _A2Pin = 0;
                    _A1Pin = 3;
                    _A0Pin = 3;
                    return;

                // From here A2 is 1. Each address is 4 above the A2 0 address with the same A1 and
                // A0, for example 0x4C against 0x48 and 0x5E against 0x5A.
                case 0x4C:
                    _A2Pin = 1;
                    _A1Pin = 0;
                    _A0Pin = 0;
                    return;
                case 0x4D:
                    _A2Pin = 1;
                    _A1Pin = 0;
                    _A0Pin = 1;
                    return;
                case 0x44:
                    _A2Pin = 1;
                    _A1Pin = 0;
                    _A0Pin = 2;
                    return;
                case 0x45:
                    _A2Pin = 1;
                    _A1Pin = 0;
                    _A0Pin = 3;
                    return;

                case 0x4E:
                    _A2Pin = 1;
                    _A1Pin = 1;
                    _A0Pin = 0;
                    return;
                case 0x4F:
                    _A2Pin = 1;
                    _A1Pin = 1;
                    _A0Pin = 1;
                    return;
                case 0x46:
                    _A2Pin = 1;
                    _A1Pin = 1;
                    _A0Pin = 2;
                    return;
                case 0x47:
                    _A2Pin = 1;
                    _A1Pin = 1;
                    _A0Pin = 3;
                    return;

                case 0x5C:
                    _A2Pin = 1;
                    _A1Pin = 2;
                    _A0Pin = 0;
                    return;
                case 0x5D:
                    _A2Pin = 1;
                    _A1Pin = 2;
                    _A0Pin = 1;
                    return;
                case 0x54:
                    _A2Pin = 1;
                    _A1Pin = 2;
                    _A0Pin = 2;
                    return;
                case 0x55:
                    _A2Pin = 1;
                    _A1Pin = 2;
                    _A0Pin = 3;
                    return;

                case 0x5E:
                    _A2Pin = 1;
                    _A1Pin = 3;
                    _A0Pin = 0;
                    return;
                case 0x5F:
                    _A2Pin = 1;
                    _A1Pin = 3;
                    _A0Pin = 1;
                    return;
                case 0x56:
                    _A2Pin = 1;
                    _A1Pin = 3;
                    _A0Pin = 2;
                    return;
                case 0x57:
                    _A2Pin = 1;
                    _A1Pin = 3;
                    _A0Pin = 3;
                    return;

                // Any other address, including 0 and 0x60 to 0x77, leaves all three pins
                // unchanged, so they still describe the earlier address.
                default:
                    return;
            }
        }

        /// <summary>
        /// Refreshes the row whose id matches sensor. When sensor is also selSensor, it clears the
        /// mark on every row and marks the matching row Selected. It returns true in every case.
        /// </summary>
        public bool updateDevices(SensorDevice sensor, SensorDevice selSensor)
        {
            foreach (SensorInstanceEntry s in SensorInstanceList)
            {
                // This test does not depend on s, so when sensor is the selected sensor every row
                // loses its mark. The matching row is cleared before it is marked in the same
                // pass, so its new mark survives.
                if (sensor.id == selSensor.id)
                    s.IsSelectedStr = "";
                if (s.SensorId == sensor.id)
                {
                    // A linear search over the type table; when no key matches, the row keeps its
                    // old type name.
                    foreach (KeyValuePair<int, string> t in _devicesList)
                    {
                        if (t.Key == sensor.Type)
                            s.SensorTypeName = t.Value;
                    }
                    // Mode 0 is shown as I2C with no dynamic address, and mode 1 as I3C with its
                    // dynamic address. Any other value leaves both fields as they were.
                    switch (sensor.communicationMode)
                    {
                        case 0:
                            s.SensorModeName = "I2C";
                            s.DynamicAddress = "N/A";
                            break;
                        case 1:
                            s.SensorModeName = "I3C";
                            // Formatted as at least two uppercase hex digits with no prefix, so 10
                            // gives "0A".
                            s.DynamicAddress = sensor.DynamicI3CAddress.ToString("X2");
                            break;
                    }
                    // The static address text is refreshed only for the selected sensor's row.
                    // Other rows keep the text given to their constructor or set earlier.
                    if (s.SensorId == selSensor.id)
                    {
                        // Uses the same hex format, so 0x48 gives "48", without the 0x prefix the
                        // address lists carry.
                        s.StaticAddress = sensor.DeviceAddress.ToString("X2");
                        s.IsSelectedStr = "Selected";
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Assigning a new collection raises one notice here. Changes inside the collection are
        /// reported by ObservableCollection itself.
        /// </summary>
        public ObservableCollection<SensorInstanceEntry> SensorInstanceList
        {
            get { return _SensorInstanceList; }
            set
            {
                SetProperty(ref _SensorInstanceList, value);
            }
        }

        /// <summary>
        /// Rebuilds the D2 address from the three pin codes, the reverse of UpdateAPins. For
        /// example, A2 0, A1 2, A0 3 gives 0x51, and A2 1, A1 3, A0 2 gives 0x56.
        /// </summary>
        void UpdateStaticAddress()
        {
            // This stays 0 when any code is out of range (A2 other than 0 or 1, or A1 or A0 other
            // than 0 to 3), and that 0 is then stored as the D2 address.
            int address = 0;
            switch (_A2Pin)
            {
                case 0:
                    switch (_A1Pin)
                    {
                        case 0:
                            switch (_A0Pin)
                            {
                                case 0:
                                    address = 0x48;
                                    break;
                                case 1:
                                    address = 0x49;
                                    break;
                                case 2:
                                    address = 0x40;
                                    break;
                                case 3:
                                    address = 0x41;
                                    break;
                            }
                            break;
                        case 1:
                            switch (_A0Pin)
                            {
                                case 0:
                                    address = 0x4A;
                                    break;
                                case 1:
                                    address = 0x4B;
                                    break;
                                case 2:
                                    address = 0x42;
                                    break;
                                case 3:
                                    address = 0x43;
                                    break;
                            }
                            break;
                        case 2:
                            switch (_A0Pin)
                            {
                                case 0:
                                    address = 0x58;
                                    break;
                                case 1:
                                    address = 0x59;
                                    break;
                                case 2:
                                    address = 0x50;
                                    break;
                                case 3:
                                    address = 0x51;
                                    break;
                            }
                            break;
                        case 3:
                            switch (_A0Pin)
                            {
                                case 0:
                                    address = 0x5A;
                                    break;
                                case 1:
                                    address = 0x5B;
                                    break;
                                case 2:
                                    address = 0x52;
                                    break;
                                case 3:
                                    address = 0x53;
                                    break;
                            }
                            break;
                    }
                    break;
                case 1:
                    switch (_A1Pin)
                    {
                        case 0:
                            switch (_A0Pin)
                            {
                                case 0:
                                    address = 0x4C;
                                    break;
                                case 1:
                                    address = 0x4D;
                                    break;
                                case 2:
                                    address = 0x44;
                                    break;
                                case 3:
                                    address = 0x45;
                                    break;
                            }
                            break;
                        case 1:
                            switch (_A0Pin)
                            {
                                case 0:
                                    address = 0x4E;
                                    break;
                                case 1:
                                    address = 0x4F;
                                    break;
                                case 2:
                                    address = 0x46;
                                    break;
                                case 3:
                                    address = 0x47;
                                    break;
                            }
                            break;
                        case 2:
                            switch (_A0Pin)
                            {
                                case 0:
                                    address = 0x5C;
                                    break;
                                case 1:
                                    address = 0x5D;
                                    break;
                                case 2:
                                    address = 0x54;
                                    break;
                                case 3:
                                    address = 0x55;
                                    break;
                            }
                            break;
                        case 3:
                            switch (_A0Pin)
                            {
                                case 0:
                                    address = 0x5E;
                                    break;
                                case 1:
                                    address = 0x5F;
                                    break;
                                case 2:
                                    address = 0x56;
                                    break;
                                case 3:
                                    address = 0x57;
                                    break;
                            }
                            break;
                    }
                    break;
            }
            // The field is written directly, not through SelectedAddressD2, so UpdateAPins does
            // not run again and the pins are not rewritten from this result.
            _selectedAddressD2= address;
            // Bindings learn of the address through this notice, which fires even when the address
            // is unchanged.
            UpdateProperty(ref _selectedAddressD2, _selectedAddressD2, "SelectedAddressD2");
        }

        /// <summary>
        /// One bindable row of the sensor list. Each setter stores the value and raises
        /// PropertyChanged every time, with no equality check. The constructor sets the id and
        /// static address without any notice, and the other text fields stay null until set.
        /// </summary>
        public class SensorInstanceEntry : INotifyPropertyChanged
        {
            int sensor_id;
            string sensor_type_name;
            string sensor_mode_name;
            string static_address;
            string dynamic_address;
            uint mode_name;
            string isselectedstr;

            public event PropertyChangedEventHandler PropertyChanged;

            public SensorInstanceEntry(int _sensor_id, string _static_address)
            {
                sensor_id = _sensor_id;
                static_address = _static_address;
            }

            public int SensorId
            {
                get { return sensor_id; }
                set { sensor_id = value; OnPropertyChanged("SensorId"); }
            }
            public string SensorTypeName
            {
                get { return sensor_type_name; }
                set { sensor_type_name = value; OnPropertyChanged("SensorTypeName"); }
            }
            public string IsSelectedStr
            {
                get { return isselectedstr; }
                set { isselectedstr = value; OnPropertyChanged("IsSelectedStr"); }
            }
            public string SensorModeName
            {
                get { return sensor_mode_name; }
                set { sensor_mode_name = value; OnPropertyChanged("SensorModeName"); }
            }
            public string StaticAddress
            {
                get { return static_address; }
                set { static_address = value; OnPropertyChanged("StaticAddress"); }
            }
            public string DynamicAddress
            {
                get { return dynamic_address; }
                set { dynamic_address = value; OnPropertyChanged("DynamicAddress"); }
            }

            /// <summary>
            /// This is public, so other code can raise a notice for any name without changing a
            /// value. With no subscribers, nothing happens.
            /// </summary>
            public void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

        }

    }




}
