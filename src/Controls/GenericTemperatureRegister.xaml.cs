/*
 * Lets a user read and write one sensor register as a single integer through a slider bound to a
 * GenericTemperatureModelView. The owner must assign SC, I2CStat, I3CStat and EVK, and call
 * SetDevice and SetRegister, before the buttons are used. Each button then picks the I2C or I3C
 * call of EVK from the sensor's communicationMode and passes the register's address and byte
 * count. Reads land in the view model's RegisterValue, and writes take their value from there.
 */
using I3CHub.Communication;
using I3CHub.Devices;
using I3CHub.ModelView;
using System;
using System.Windows;
using System.Windows.Controls;

namespace I3CHub.Controls
{
    /// <summary>
    /// Interaction logic for GenericTemperatureRegister.xaml
    /// </summary>
    public partial class GenericTemperatureRegister : UserControl
    {
        public I2C I2CStat;
        public I3C I3CStat;
        public SerialCommunication SC;
        internal EVKProtocol EVK;

        SensorDevice sensor;
        SensorRegister sr;

        private int _maxSliderVal;
        private int _minSliderVal;

        private bool _prop1;


        //  ================== 
        //  Register Configuration
        internal void SetRegister( SensorRegister _sr)
        {
            sr = _sr;
        }

        /// <summary>
        /// Created at field initialisation, so it already exists when the constructor makes it the
        /// DataContext.
        /// </summary>
        GenericTemperatureModelView DMV = new GenericTemperatureModelView();
        public GenericTemperatureRegister()
        {
            // Set before InitializeComponent so the XAML bindings find the view model as they are
            // created.
            DataContext = DMV;
            InitializeComponent();

            // Default range of plus or minus 2047; MaximumSliderValue and MinimumSliderValue
            // replace it when set later.
            sliderTemperature.Maximum = +2047;
            sliderTemperature.Minimum = -2047;

        }


        internal void SetDevice(SensorDevice _sensor)
        {
             sensor = _sensor;
        }

        public void SetTitle(string _title )
        {
            DMV.Title = _title;
        }


        // Maximum Slider Value Property
        public int MaximumSliderValue
        {
            // The getter returns only the stored field, which stays 0 until this setter runs even
            // though the constructor already put 2047 on the slider.
            set { _maxSliderVal = value; this.sliderTemperature.Maximum = value; }
            get { return _maxSliderVal; }
        }
        // Minimum Slider Value Property
        public int MinimumSliderValue
        {
            set { _minSliderVal = value; this.sliderTemperature.Minimum = value; }
            get { return _minSliderVal; }
        }

        // Property1
        public bool Property1
        {
            set { _prop1 = value; }
            get { return _prop1; }
        }


        // ==========================================
        // Buttons


        private void buttonRead_Click(object sender, RoutedEventArgs e)
        {

            UInt32 value = 0;
            bool res = false;

            // A mode that is neither I2C nor I3C leaves res false, so the view model is not
            // touched.
            switch (sensor.communicationMode)
            {
                case  SensorDevice.MODE_SELECT_I2C :
                    {
                        res = EVK.ReadGenericRegister(SC, I2CStat, sr.address, sr.bytes_count, ref value);
                    break;
                }

                case SensorDevice.MODE_SELECT_I3C:
                    {
                        res = EVK.ReadGenericRegisterI3C(SC, I3CStat, sr.address, sr.bytes_count, ref value);
                        break;
                    }


            }

           
            if (res)
            {
                Console.WriteLine("TEMP REGISTER : " + value);
                // Narrowing cast: a 32-bit reading above int.MaxValue comes out negative here.
                DMV.RegisterValue = (int)value;
            }
        }

        private void buttonWrite_Click(object sender, RoutedEventArgs e)
        {

            byte[] data_to_arr = new byte[10];

            // Big-endian split of the low 16 bits: 0x1234 gives 0x12 then 0x34, and -1 gives 0xFF,
            // 0xFF because the shift keeps the sign and the mask drops it. Only these two bytes
            // are filled; the rest of the 10-byte buffer stays zero and sr.bytes_count is passed
            // alongside it.
            data_to_arr[0] = (byte)((DMV.RegisterValue >> 8) & 0xff);
            data_to_arr[1] = (byte)((DMV.RegisterValue) & 0xff);




            switch (sensor.communicationMode)
            {
                case SensorDevice.MODE_SELECT_I2C:
                    {
                        EVK.WriteGenericRegister(SC, I2CStat, sr.address, sr.bytes_count, data_to_arr);
                        break;
                    }

                case SensorDevice.MODE_SELECT_I3C:
                    {
                        EVK.WriteGenericRegisterI3C(SC, I3CStat, sr.address, sr.bytes_count, data_to_arr);
                        break;
                    }


            }
        }

    }
}
