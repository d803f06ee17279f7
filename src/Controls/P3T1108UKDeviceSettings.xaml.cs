/*
 * Connects the addressing and bus-choice inputs to the shared bus state and the sensor. Picking
 * from the address list sets the I2C address and copies it into the sensor. The radio buttons
 * switch the sensor's communication mode, and the dynamic-address box sets the I3C address. The
 * owner assigns I2CStat, I3CStat and DMV and calls SetDevice; until then, sensor updates are
 * skipped.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using I3CHub.Communication;
using I3CHub.Devices;
using I3CHub.ModelView;

namespace I3CHub.Controls
{
    public partial class P3T1108UKDeviceSettings : UserControl
    {
        public I2C I2CStat = null;
        public I3C I3CStat = null;
        /// <summary>
        /// Source of the selected address; selection changes are ignored while this is null.
        /// </summary>
        public DataModelView DMV = null;

        int[] bitValues = { 0, 1 };

        SensorDevice sensor = null;


        /// <summary>
        /// Backing field for StaticAddress, starting at 0.
        /// </summary>
        byte _address;

        public P3T1108UKDeviceSettings()
        {
            InitializeComponent();

            // Only the A0 bit selector is preset, to its first item.
            comboBoxA0Bit.SelectedIndex = 0;
        }

        internal void SetDevice(SensorDevice _sensor)
        {
            sensor = _sensor;
        }


        public byte StaticAddress
        {
            get { return _address; }
            set { _address = value; }
        }


        private void comboBoxSlaveAddressListD1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DMV != null)
            {
                // The cast keeps the low 8 bits of the selected address.
                I2CStat.Address = (byte)DMV.SelectedAddressD1;
                if (sensor != null)
                    sensor.DeviceAddress = I2CStat.Address;
            }
        }

        private void radioI2C_Checked(object sender, RoutedEventArgs e)
        {
            // Mode changes are dropped while no sensor is set.
            if (sensor != null)
                sensor.communicationMode = SensorDevice.MODE_SELECT_I2C;
        }

        private void radioI3C_Checked(object sender, RoutedEventArgs e)
        {
            if (sensor != null)
                sensor.communicationMode = SensorDevice.MODE_SELECT_I3C;
        }

        private void tbDynamicAddress_TextChanged(object sender, TextChangedEventArgs e)
        {
            // On a failed parse the handler returns early, so I3CStat keeps its previous address.
            byte da = 0xFF;

            if (!GeneralConfigurations.HexToByte(tbDynamicAddress.Text, ref da))
            {
                Console.WriteLine("Invalid Input");
                return;
            }
            // Unlike the I2C address, the dynamic address is not copied into the sensor.
            I3CStat.Address = da;
            

        }
    }
}
