/*
 * Lets the user set up one sensor target: its device type, its static address (picked from one of
 * four address lists), its I2C or I3C communication mode, and its dynamic I3C address. SetDevice
 * stores the sensor and calls RefreshDevice, which copies the sensor's state into DMV, the I2CStat
 * and I3CStat address holders, the address panels and the mode radio buttons. User edits go the
 * other way. Each edit writes the sensor, calls DMV.updateDevices and may talk to the hardware
 * through EVK and SC. It then raises SettingsUpdated with a code. The public collaborator fields
 * and SetDevice must be set before any handler runs, because several handlers dereference them
 * without a check.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using I3CHub.Communication;
using I3CHub.ModelView;

namespace I3CHub.Controls
{
    /// <summary>
    /// Interaction logic for GenericDeviceSettings.xaml
    /// </summary>
    public partial class GenericDeviceSettings : UserControl
    {
        /// <summary>
        /// The owner of the control assigns these collaborators; nothing here creates them. I2CStat
        /// and I3CStat carry the addresses that later bus transfers use.
        /// </summary>
        public I2C I2CStat;
        public I3C I3CStat;
        public SerialCommunication SC;
        internal EVKProtocol EVK;
        public DataModelView DMV;

        /// <summary>
        /// Listeners get an int code. Shown codes are 0 after a type change, 1 after switching to
        /// I2C, 4 after a successful I3C dynamic address assignment, and
        /// DeviceEvents.EVT_SETTINGS_SET_I3C_ADDR after the dynamic address is set.
        /// </summary>
        public event EventHandler<int> SettingsUpdated;

        /// <summary>
        /// Null until SetDevice; handlers that reach sensor without a check (the address lists)
        /// will throw before then.
        /// </summary>
        private Devices.SensorDevice sensor;
        private byte _address;


        int[] bitValues = { 0, 1 };


        public GenericDeviceSettings()
        {
            InitializeComponent();


            comboBoxA0Bit.SelectedIndex = 0;
            comboBoxA1Bit.SelectedIndex = 0;
            comboBoxA2Bit.SelectedIndex = 0;

        }

        protected virtual void OnSettingsUpdated(int code)
        {
            // With no subscribers the null-conditional call does nothing.
            this.SettingsUpdated?.Invoke(this, code);
        }



        /// <summary>
        /// Device Selection reseter
        /// </summary>
        internal void RefreshDevice()
        {
            // The cast keeps only the low 8 bits of the int address.
            this.StaticAddress = (byte)sensor.DeviceAddress;

            // All four lists get the same value, so whichever panel is visible shows the current
            // address. Any SelectionChanged these assignments trigger ends early in
            // SelectStaticAddress, because the address already matches the sensor.
            DMV.SelectedAddressD1 = this.StaticAddress;
            DMV.SelectedAddressD2 = this.StaticAddress;
            DMV.SelectedAddressD3 = this.StaticAddress;
            DMV.SelectedAddressD4 = this.StaticAddress;
            // X2 gives two uppercase hex digits, so 0x08 shows as "08".
            DMV.SelectedDynamicAddressD1 = sensor.DynamicI3CAddress.ToString("X2");

            I2CStat.Address = this.StaticAddress;
            I3CStat.Address = sensor.DynamicI3CAddress;

            DMV.SelectedDevice = sensor.Type;
            switchAddressSelectionMode(sensor.Type);//Retablish control convenience



            // Each handler is detached while IsChecked is set. Restoring the mode from the sensor
            // then neither resends the I2C buffer nor reruns dynamic address assignment. A
            // communicationMode other than the two constants leaves both radios as they were.
            switch (sensor.communicationMode)
            {
                case Devices.SensorDevice.MODE_SELECT_I2C:

                    // I2C Mode selection OK !
                    radioI2C.Checked -= this.radioI2C_Checked;
                    radioI2C.IsChecked = true;
                    radioI2C.Checked += this.radioI2C_Checked;

                    radioI3C.Checked -= radioI3C_Checked;
                    radioI3C.IsChecked = false;
                    radioI3C.Checked += radioI3C_Checked;
                    break;

                case Devices.SensorDevice.MODE_SELECT_I3C:
                    // I3C Mode selection OK !
                    radioI2C.Checked -= this.radioI2C_Checked;
                    radioI2C.IsChecked = false;
                    radioI2C.Checked += this.radioI2C_Checked;

                    radioI3C.Checked -= radioI3C_Checked;
                    radioI3C.IsChecked = true;
                    radioI3C.Checked += radioI3C_Checked;
                    break;
            }

        }
        /// <summary>
        /// Sensro Data to consider
        /// </summary>
        /// <param name="_sensor">device sensor</param>
        internal void SetDevice(Devices.SensorDevice _sensor)
        {
            //Save Selected Target device
            this.sensor = _sensor;
            // Passing null stores null but leaves the controls showing the previous device.
            if (sensor == null)
                return;
            //Refresh Device Setting and communication mode
            RefreshDevice();


        }




        /// <summary>
        /// Static Address Getter for I2C mode
        /// </summary>
        public byte StaticAddress { get => _address; set => _address = value; }

        #region ListChanged
        /// <summary>
        /// The four list handlers read the selection from DMV's bound property, not from the event
        /// args.
        /// </summary>
        private void comboBoxSlaveAddressListD1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectStaticAddress(DMV.SelectedAddressD1);
        }

        private void comboBoxSlaveAddressListD2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectStaticAddress(DMV.SelectedAddressD2);
        }

        private void comboBoxSlaveAddressListD3_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectStaticAddress(DMV.SelectedAddressD3);
        }

        private void comboBoxSlaveAddressListD4_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectStaticAddress(DMV.SelectedAddressD4);
        }

        /// <summary>
        /// I2CStat is retargeted before the equality check, so it follows the list even when the
        /// sensor already holds that address.
        /// </summary>
        private void SelectStaticAddress(int _address)
        {
            I2CStat.Address = (byte)_address;
            // RefreshDevice writes this address to every list, whose handlers then stop here.
            if (sensor.DeviceAddress == I2CStat.Address)
                return;
            this.StaticAddress = I2CStat.Address;            //shall refresh device
            sensor.DeviceAddress = this.StaticAddress;
            // sensor.DeviceAddress is written before this refresh. The list handlers it
            // re-triggers then stop at the equality check instead of recursing.
            this.RefreshDevice();
            DMV.updateDevices(sensor, sensor);
        }


        //Communication mode I2C
        private void radioI2C_Checked(object sender, RoutedEventArgs e)
        {
            SwitchI2C();
        }

        private void SwitchI2C()
        {
            if (sensor != null)
            {
                sensor.communicationMode = Devices.SensorDevice.MODE_SELECT_I2C;
                this.DMV.updateDevices(sensor, sensor); //shall refresh device                
                // A 150-byte zeroed buffer, whose first byte is mask 0, goes through
                // WriteGenericBufferI3C on the I3C target. If the write fails, the sensor's mode
                // and DMV already say I2C, but no SettingsUpdated is raised.
                byte[] buffer = new byte[150];
                byte mask = 0;

                buffer[0] = mask;

                int pointOffset = 0;// This is for all device type
                if (EVK.WriteGenericBufferI3C(SC, I3CStat, 6, pointOffset, buffer) == false)
                {
                    ConsoleLog.Log("Failed to initialize I2C");
                    return;
                }

                OnSettingsUpdated(1);
            }
        }

        //Communication mode I3C
        private void radioI3C_Checked(object sender, RoutedEventArgs e)
        {
            if (sensor != null)
            {
                sensor.communicationMode = Devices.SensorDevice.MODE_SELECT_I3C;
                // The mode is recorded before assignment is tried, so a failed
                // SetDynamicAddressLowSpeed leaves the sensor in I3C mode without raising code 4.
                this.DMV.updateDevices(sensor, sensor); //shall refresh device   

                //I3C dynamic address assignment
                if (EVK.SetDynamicAddressLowSpeed(SC, I3CStat, sensor))
                {
                    OnSettingsUpdated(4);
                }
            }


        }

        private void setDynamicAddr_Click(object sender, RoutedEventArgs e)
        {
            byte result = 0xFF;
            // Invalid text changes nothing, as in tbDynamicAddress_TextChanged.
            if (GeneralConfigurations.HexToByte(tbDynamicAddress.Text, ref result))
            {
                // Only the sensor changes here. I3CStat.Address was already updated while typing,
                // by tbDynamicAddress_TextChanged.
                sensor.DynamicI3CAddress = result;
                OnSettingsUpdated(Devices.DeviceEvents.EVT_SETTINGS_SET_I3C_ADDR);
            }
        }

        private void tbDynamicAddress_TextChanged(object sender, TextChangedEventArgs e)
        {
            byte result = 0xFF;
            if (!GeneralConfigurations.HexToByte(tbDynamicAddress.Text, ref result))
            {
                Console.WriteLine("Invalid Input"); //Convert test ok Text "20" -> address 32
                return;
            }
            // Every parsable edit retargets I3CStat at once, before the Set button is pressed.
            I3CStat.Address = result;

        }



        /// <summary>
        /// Called when the selected device type changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboBoxDeviceSelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sensor != null)
            {
                // initType rebuilds the register lists only when the type differs from the
                // sensor's current one.
                sensor.initType((uint)DMV.SelectedDevice);//checks if device has changed see Generic setting
                this.DMV.updateDevices(sensor, sensor); //shall refresh device OKAy                
                // The panel is switched here because RefreshDevice, which otherwise does it, is
                // not called on this path.
                switchAddressSelectionMode(DMV.SelectedDevice);

                OnSettingsUpdated(0);
            }

        }

        #endregion
        /// <summary>
        /// Sensor slave address list D2D1 D0 D4 
        /// </summary>
        private void switchAddressSelectionMode(int deviceType)
        {
            // These defaults apply to any type code the switch does not list: the P3T1108UK panel
            // is shown and the others are hidden.
            Visibility _visP3T1108UK_A1A2 = Visibility.Visible;
            Visibility _visP3T1175_A0 = Visibility.Hidden;
            Visibility _visP3T1035_P3T2030_A0A1A2 = Visibility.Hidden;

            Visibility _visibilityGenericRegisterP3H = Visibility.Hidden;

            switch (deviceType)
            {
                case Devices.SensorDevice.TYPE_P3T1108UK:
                    _visP3T1108UK_A1A2 = Visibility.Visible;

                    _visP3T1175_A0 = Visibility.Hidden;
                    _visP3T1035_P3T2030_A0A1A2 = Visibility.Hidden;
                    _visibilityGenericRegisterP3H = Visibility.Hidden;
                    break;

                case Devices.SensorDevice.TYPE_P3T1175:
                    _visP3T1175_A0 = Visibility.Visible;

                    _visP3T1108UK_A1A2 = Visibility.Hidden;
                    _visP3T1035_P3T2030_A0A1A2 = Visibility.Hidden;
                    _visibilityGenericRegisterP3H = Visibility.Hidden;

                    break;

                case Devices.SensorDevice.TYPE_P3T1035UK:
                case Devices.SensorDevice.TYPE_P3T2030UK:
                    _visP3T1035_P3T2030_A0A1A2 = Visibility.Visible;

                    _visP3T1108UK_A1A2 = Visibility.Hidden;
                    _visP3T1175_A0 = Visibility.Hidden;
                    _visibilityGenericRegisterP3H = Visibility.Hidden;
                    break;

                case Devices.SensorDevice.TYPE_P3H2840:
                case Devices.SensorDevice.TYPE_P3H2841:
                case Devices.SensorDevice.TYPE_P3H2440:
                case Devices.SensorDevice.TYPE_P3H2441:
                    _visibilityGenericRegisterP3H = Visibility.Visible;

                    _visP3T1108UK_A1A2 = Visibility.Hidden;
                    _visP3T1175_A0 = Visibility.Hidden;
                    _visP3T1035_P3T2030_A0A1A2 = Visibility.Hidden;
                    break;

                // Not-selected shows the same generic panel as the P3H types.
                case Devices.SensorDevice.TYPE_NOTSELECTED:
                    _visibilityGenericRegisterP3H = Visibility.Visible;

                    _visP3T1108UK_A1A2 = Visibility.Hidden;
                    _visP3T1175_A0 = Visibility.Hidden;
                    _visP3T1035_P3T2030_A0A1A2 = Visibility.Hidden;
                    break;
            }

            // For every listed type, exactly one of the four panels ends up visible.
            this.panelAddrP3T1108UK.Visibility = _visP3T1108UK_A1A2;
            this.panelAddrP3T1175.Visibility = _visP3T1175_A0;
            this.panelAddrGeneric.Visibility = _visibilityGenericRegisterP3H;
            this.panelAddrP3T1035_P3T2030.Visibility = _visP3T1035_P3T2030_A0A1A2;

        }
    }

}
