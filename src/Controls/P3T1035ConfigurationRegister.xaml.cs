/*
 * Lets the user read and write a sensor's configuration register over I2C or I3C through the EVK
 * protocol calls. The register value lives in a model view that is also the DataContext, so the
 * XAML bindings and the two buttons share it. The owner must call SetDevice and assign EVK, SC and
 * the bus object that matches the sensor's communicationMode before either button is used. A read
 * keeps only the low byte of the result in the model, and a write sends that byte as the first
 * data byte.
 */
using System;
using I3CHub.Devices;
using I3CHub.ModelView;
using System.Windows;
using System.Windows.Controls;
using I3CHub.Communication;

namespace I3CHub.Controls
{
   
    public partial class P3T1035ConfigurationRegister : UserControl
    {
        /// <summary>
        /// Bus state objects handed to the I2C or I3C calls; the owner sets them, and they stay
        /// null until then.
        /// </summary>
        public I2C I2CStat = null;
        public I3C I3CStat = null;
        public SerialCommunication SC = null;
        internal EVKProtocol EVK;

        /// <summary>
        /// Items for the single-bit combo boxes, so index 0 selects value 0 and index 1 selects
        /// value 1.
        /// </summary>
        int[] bitValues         = { 0, 1 };
        int[] faultQueueValues  = { 1, 2, 4, 6 };
        P3T1035ConfigRegisterModelView DMV  = new P3T1035ConfigRegisterModelView();

        SensorDevice sensor;


        public P3T1035ConfigurationRegister()
        {
            // The model is made the DataContext and its bit collection is built before
            // InitializeComponent, so bindings created while the XAML loads see an initialised
            // model.
            DataContext = DMV;
            DMV.InitBitCollection();
            InitializeComponent();
            // Each of the four bit selectors starts at index 0, which is value 0.
            comboBoxSD.ItemsSource = bitValues;
            comboBoxSD.SelectedIndex = 0;
            comboBoxTM.ItemsSource = bitValues;
            comboBoxTM.SelectedIndex = 0;
            comboBoxPOL.ItemsSource = bitValues;
            comboBoxPOL.SelectedIndex= 0;
            comboBoxOS.ItemsSource = bitValues;
            comboBoxOS.SelectedIndex = 0;
            
        }

        /// <summary>
        /// Both button handlers dereference sensor, so this must run before either is clicked.
        /// </summary>
        internal void SetDevice(SensorDevice _sensor)
        {
            sensor = _sensor;
        }

        private void buttonRead_Click(object sender, RoutedEventArgs e)
        {

            // Filled by the read call through ref; it stays 0 when the mode matches neither case.
            uint CONF = 0;
            // A null register means the device defines none, so the handler logs and stops without
            // touching the bus.
            SensorRegister CONFIG_reg = sensor.getConfigurationRegister();
            if (CONFIG_reg == null)
            {
                Console.WriteLine("Coonfiguration regiser not defined ! (CONF) ");
                return;
            }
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
            // rv stays false for a failed read and for any mode other than 0 or 1, so the model
            // changes only after a successful read.
            if (rv)
            {
                Console.WriteLine("REGISTER : " + CONF);
                // Only the low 8 bits are kept: a returned 0x1A3 is stored as 0xA3.
                DMV.ConfRegisterVal = (byte)CONF;
            }
        }

        private void buttonWrite_Click(object sender, RoutedEventArgs e)
        {
            // Only data[0] is filled with the register value; the other bytes stay zero.
            byte[] data = new byte[10] ;
            SensorRegister CONFIG_reg = sensor.getConfigurationRegister();
            if(CONFIG_reg == null)
            {
                Console.WriteLine("Coonfiguration regiser not defined ! (CONF) ");
                return ;
            }
            data[0] = DMV.ConfRegisterVal;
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

        private void comboBoxFQ_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
    }
}
