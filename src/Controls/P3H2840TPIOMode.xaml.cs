/*
 * Drives or samples the SCL and SDA pins of one target port by hand. Each button handler first
 * sets or clears that pin's output-enable bit from the IO selector. It then either reads the input
 * level into the view model or writes the chosen output level, and finally clears two further bits
 * for the port. Every device call goes through the EVK protocol object, together with the serial
 * link, I2C and I3C state and current device. These are fetched from App at construction and again
 * whenever a sensor-update notification arrives.
 */
using System.Windows;
using System.Windows.Controls;
using I3CHub.Communication;
using I3CHub.Controls;
using I3CHub.Devices;
using I3CHub.ModelView;

namespace I3CHub.Controls
{
    /// <summary>
    /// Interaction logic for P3H2840TPIOMode.xaml
    /// </summary>
    public partial class P3H2840TPIOMode : UserControl, GlobalControlsNotifiations
    {

        public I2C I2CStat;
        public I3C I3CStat;
        public SerialCommunication SC;
        internal EVKProtocol EVK;
        SensorDevice sensor;
        /// <summary>
        /// Port index passed as a byte to every bit operation; it is set through TpId before the
        /// control loads.
        /// </summary>
        int tpid;
        public int TpId { get { return tpid; } set { tpid = value; } }

        P3H2840TPIOModeModelView DMV = new P3H2840TPIOModeModelView();

        public P3H2840TPIOMode()
        {
            // Registering makes App call SensorUpdated on this control, which refreshes the cached
            // connection objects used by both handlers.
            App.SensorUpdateSubsribe(this);
            UpdateDevice();
            this.DataContext = this.DMV;
            InitializeComponent();
        }

        private void UpdateDevice()
        {
            SC = App.getSerialCommunication();
            EVK = App.getEVKProtocol();
            I2CStat = App.getI2C();
            I3CStat = App.getI3C();
            sensor = App.getDevice();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The view model is created with the field, before the host sets TpId, so the index is
            // copied across only once loading starts.
            DMV.TpId = TpId;
        }


        private void butSCL_Click(object sender, RoutedEventArgs e)
        {
            // Any nonzero IOSCL enables the output, so a value other than 0 or 1 sets the enable
            // while neither branch below reads or writes the level.
            bool ToWrite = (DMV.IOSCL == 0) ? false : true;
            EVK.SwitchBit(SC, sensor, I2CStat, I3CStat, RegisterDefs.P3H2840_TP_SCL_OUT_ENABLE, (byte)tpid, ToWrite); // DIR_OVR
            switch (DMV.IOSCL)
            {
                //Read
                case 0:
                    bool res = false;
                    EVK.ReadBit(SC, sensor, I2CStat, I3CStat, RegisterDefs.P3H2840_TP_SCL_IN_LEVEL, (byte)tpid, ref res);
                    DMV.SCLVal = res;
                    break;

                //Write
                case 1:
                    EVK.SwitchBit(SC, sensor, I2CStat, I3CStat, RegisterDefs.P3H2840_TP_SCL_OUT_LEVEL, (byte)tpid, DMV.SCLVal); // OUT_OVR
                    break;
            }
            // These two clears run after both the read and the write branch.
            EVK.SwitchBit(SC, sensor, I2CStat, I3CStat, 88, (byte)tpid, false); // AGENT
            EVK.SwitchBit(SC, sensor, I2CStat, I3CStat, 89, (byte)tpid, false); // ASYNC_I3C
        }

        private void butSDA_Click(object sender, RoutedEventArgs e)
        {
            // Same rule as the SCL handler: any nonzero IOSDA enables the output, and only 0 or 1
            // reaches a branch below.
            bool ToWrite = (DMV.IOSDA == 0) ? false : true;
            EVK.SwitchBit(SC, sensor, I2CStat, I3CStat, RegisterDefs.P3H2840_TP_SDA_OUT_ENABLE, (byte)tpid, ToWrite); // DIR_OVR
            switch (DMV.IOSDA)
            {
                //Read
                case 0:
                    bool res = false;
                    EVK.ReadBit(SC, sensor, I2CStat, I3CStat, RegisterDefs.P3H2840_TP_SDA_IN_LEVEL, (byte)tpid, ref res);
                    DMV.SDAVal = res;
                    break;

                //Write
                case 1:
                    EVK.SwitchBit(SC, sensor, I2CStat, I3CStat, RegisterDefs.P3H2840_TP_SDA_OUT_LEVEL, (byte)tpid, DMV.SDAVal); // OUT_OVR
                    break;
            }

            EVK.SwitchBit(SC, sensor, I2CStat, I3CStat, 88, (byte)tpid, false); // AGENT
            EVK.SwitchBit(SC, sensor, I2CStat, I3CStat, 90, (byte)tpid, false); // ASYNC_I3C
        }

        void GlobalControlsNotifiations.SensorUpdated()
        {
            UpdateDevice();
        }

        void GlobalControlsNotifiations.SetDynamicAddress()
        {
        }
    }
}
