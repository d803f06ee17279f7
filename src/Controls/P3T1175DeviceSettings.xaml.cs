/*
 * Connects the addressing and bus-choice inputs to the shared bus state and the sensor. A
 * selection in the address list sets the I2C address and copies it into the sensor. The radio
 * buttons switch the sensor's communication mode, and the dynamic-address box sets the I3C
 * address. The owner assigns I2CStat, I3CStat and DMV and calls SetDevice before these inputs are
 * used.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using I3CHub.ModelView;
using I3CHub.Communication;
using I3CHub.Devices;

namespace I3CHub.Controls
{
    public partial class P3T1175DeviceSetings : UserControl
    {
        public I2C I2CStat = null;
        public I3C I3CStat = null;
        public DataModelView DMV = null;

        int[] bitValues = { 0, 1 };

        SensorDevice sensor = null;


        /// <summary>
        /// Backing field for StaticAddress, starting at 0.
        /// </summary>
        byte _address;

        public P3T1175DeviceSetings()
        {
            InitializeComponent();

            // The three address-bit selectors A0, A1 and A2 each start at their first item.
            comboBoxA0Bit.SelectedIndex = 0;
            comboBoxA1Bit.SelectedIndex = 0;
            comboBoxA2Bit.SelectedIndex = 0;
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
            // Reads SelectedAddressD2 from DMV, so DMV and I2CStat must be assigned before the
            // list raises a change; the cast keeps the low 8 bits.
            I2CStat.Address = (byte)DMV.SelectedAddressD2;
            if (sensor != null)
                sensor.DeviceAddress = I2CStat.Address;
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
