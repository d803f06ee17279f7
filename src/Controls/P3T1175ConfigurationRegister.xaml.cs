/*
 * Reads and writes a sensor's configuration register through EVK and shows its value through a
 * bound view model. The caller fills SC, I2CStat, I3CStat and EVK and calls SetDevice before
 * either button is used, because none of them is set here. Each click looks up the register on the
 * device, picks the I2C or I3C call from the device's communication mode, and moves the value
 * between the bus and ConfRegisterVal.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using I3CHub.ModelView;
using I3CHub.Communication;
using I3CHub.Devices;

namespace I3CHub.Controls
{
    /// <summary>
    /// Interaction logic for P3T1175ConfigurationRegister.xaml
    /// </summary>
    public partial class P3T1175ConfigurationRegister : UserControl
    {
        public I2C I2CStat;  // I2C Status 
        public I3C I3CStat;  // I3C Status 
        public SerialCommunication SC;
        internal EVKProtocol EVK;
        private SensorDevice sensor;

        int[] bitValues = new int[2] { 0,1};
        int[] faultQueueValues = new int[4] { 1, 2, 4, 6 };
        P3T1175ConfigRegisterModelView DMV = new P3T1175ConfigRegisterModelView();

        public P3T1175ConfigurationRegister()
        {
            // The view model is assigned and its bit collection is built before
            // InitializeComponent creates the bound controls.
            this.DataContext = DMV;
            DMV.InitBitCollection();
            InitializeComponent();
            // The combo boxes exist only after InitializeComponent. All four share the 0/1 list
            // and start at index 0, which is the value 0.
            comboBoxSD.ItemsSource = bitValues;
            comboBoxSD.SelectedIndex = 0;
            comboBoxTM.ItemsSource = bitValues;
            comboBoxTM.SelectedIndex = 0;
            comboBoxPOL.ItemsSource = bitValues;
            comboBoxPOL.SelectedIndex = 0;
            comboBoxOS.ItemsSource = bitValues;
            comboBoxOS.SelectedIndex = 0;
        }

        internal void SetDevice(SensorDevice _sensor)
        {
            sensor = _sensor;
        }

        private void buttonRead_Click(object sender, RoutedEventArgs e)
        {
            uint value = 0;
            SensorRegister conf = sensor.getConfigurationRegister();
            // A device without a configuration register makes both buttons log and return with no
            // bus traffic.
            if (conf == null)
            {
                Console.WriteLine("Coonfiguration regiser not defined ! (CONF) ");
                return;
            }
            bool ack = false;
            // Mode 0 reads over I2C and mode 1 reads over I3C. Any other mode leaves ack false, so
            // the view model is not changed.
            switch (sensor.communicationMode)
            {
                case 0:
                    ack = EVK.ReadGenericRegister(SC, I2CStat, conf.address, conf.bytes_count, ref value);
                    break;
                case 1:
                    ack = EVK.ReadGenericRegisterI3C(SC, I3CStat, conf.address, conf.bytes_count, ref value);
                    break;
            }
            if (ack)
            {
                Console.WriteLine("REGISTER : " + value);
                // Only the low byte is kept: a read of 0x1A3 shows as 0xA3.
                DMV.ConfRegisterVal = (byte)value;
            }

        }      

 

        private void buttonWrite_Click(object sender, RoutedEventArgs e)
        {
            // Only values[0] is set from the view model, and the other nine bytes stay zero.
            byte[] values = new byte[10];
            SensorRegister conf = sensor.getConfigurationRegister();
            if (conf == null)
            {
                Console.WriteLine("Coonfiguration regiser not defined ! (CONF) ");
                return;
            }
            values[0] = DMV.ConfRegisterVal;
            // This uses the same mode dispatch as the read, so any mode other than 0 or 1 sends
            // nothing.
            switch (sensor.communicationMode)
            {
                case 0:
                    EVK.WriteGenericRegister(SC, I2CStat, conf.address, conf.bytes_count, values);
                    break;
                case 1:
                    EVK.WriteGenericRegisterI3C(SC, I3CStat, conf.address, conf.bytes_count, values);
                    break;
            }
        }
    }
}
