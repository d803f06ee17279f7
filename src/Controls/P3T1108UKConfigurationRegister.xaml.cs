/*
 * Lets the user read and write a sensor's 16-bit configuration register over I2C or I3C through
 * the EVK protocol calls. The value is held in a model view that is also the DataContext, so the
 * bit selectors bound in XAML and the buttons work on the same number. The owner must call
 * SetDevice and assign EVK, SC and the bus object for the sensor's mode before clicking. A read
 * stores the low 16 bits in the model, and a write sends the model's value high byte first.
 */
using System;
using I3CHub.Devices;
using I3CHub.ModelView;
using System.Windows;
using System.Windows.Controls;
using I3CHub.Communication;

namespace I3CHub.Controls
{
    public partial class P3T1108UKConfigurationRegister : UserControl
    {
        public I2C I2CStat = null;
        public I3C I3CStat = null;
        public SerialCommunication SC = null;
        internal EVKProtocol EVK;

        /// <summary>
        /// Items for the single-bit combo boxes, so index 0 selects value 0 and index 1 selects
        /// value 1.
        /// </summary>
        int[] bitValues = { 0, 1 };
        P3T1108UKConfigRegisterModelView DMV = new P3T1108UKConfigRegisterModelView();

        SensorDevice sensor;


        public P3T1108UKConfigurationRegister()
        {
            // The model is set as DataContext and initialised before InitializeComponent, so
            // bindings made during XAML loading find a ready model.
            DataContext = DMV;
            DMV.InitBitCollection();
            InitializeComponent();
            // Each of the three bit selectors starts at index 0, which is value 0.
            comboBoxID.ItemsSource = bitValues;
            comboBoxID.SelectedIndex = 0;
            comboBoxTM.ItemsSource = bitValues;
            comboBoxTM.SelectedIndex = 0;
            comboBoxPOL.ItemsSource = bitValues;
            comboBoxPOL.SelectedIndex = 0;

        }

        /// <summary>
        /// Both button handlers dereference sensor, so this must be called before either is
        /// clicked.
        /// </summary>
        internal void SetDevice(SensorDevice _sensor)
        {
            sensor = _sensor;
        }

        private void buttonRead_Click(object sender, RoutedEventArgs e)
        {

            // Filled by the read call through ref; it stays 0 when no mode case runs.
            uint CONF = 0;
            // A null register means the device defines none, so nothing is sent on the bus.
            SensorRegister CONFIG_reg = sensor.getConfigurationRegister();
            if (CONFIG_reg == null)
            {
                Console.WriteLine("Coonfiguration regiser not defined ! (CONF) ");
                return;
            }

            // 0 selects I2C and 1 selects I3C; any other mode, or a failed read, leaves the model
            // as it was.
            bool rv = false;
            switch (sensor.communicationMode)
            {
                case 0: // I2C
                    rv = EVK.ReadGenericRegister(SC, I2CStat, CONFIG_reg.address, CONFIG_reg.bytes_count, ref CONF);
                    break;
                case 1: // I3C
                    rv = EVK.ReadGenericRegisterI3C(SC, I3CStat, CONFIG_reg.address, CONFIG_reg.bytes_count, ref CONF);
                    break;
            }//switch

            if (rv)
            {
                Console.WriteLine("TEMP REGISTER : " + CONF);
                // Keeps the low 16 bits: a returned 0x12345 becomes 0x2345.
                DMV.ConfRegisterVal = (ushort)CONF;
            }
        }

        private void buttonWrite_Click(object sender, RoutedEventArgs e)
        {
            // Only the first two bytes carry the register value; the rest stay zero.
            byte[] data = new byte[10] ;
            SensorRegister CONFIG_reg = sensor.getConfigurationRegister();
            if(CONFIG_reg == null)
            {
                Console.WriteLine("Coonfiguration regiser not defined ! (CONF) ");
                return ;
            }
            // The value is split high byte first: 0xABCD gives data[0] = 0xAB and data[1] = 0xCD.
            data[0] = (byte)(DMV.ConfRegisterVal >> 8);
            data[1] = (byte)(DMV.ConfRegisterVal);
            // The write result is not checked, and a mode other than 0 or 1 sends nothing.
            switch (sensor.communicationMode)
            {
                case 0: // I2C
                    EVK.WriteGenericRegister(SC, I2CStat, CONFIG_reg.address, CONFIG_reg.bytes_count, data);
                    break;
                case 1: // I3C
                    EVK.WriteGenericRegisterI3C(SC, I3CStat, CONFIG_reg.address, CONFIG_reg.bytes_count, data);
                    break;
            }//switch
            
        }

    }//class
}// namespace
