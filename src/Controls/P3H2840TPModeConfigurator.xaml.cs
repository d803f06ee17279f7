/*
 * Switches one target port of the hub between I3C, SMBus and GPIO operation. The mode button
 * dispatches on the view model's selected mode to one of three routines. Each routine returns at
 * once when no device is loaded and otherwise toggles port bits through the EVK protocol object in
 * a fixed order. SMBus and I3C setup also write hub registers directly, choosing the I2C or I3C
 * register call from the device's communication mode. The connection objects are refreshed from
 * App on each sensor-update notification.
 */
using I3CHub.Communication;
using I3CHub.Controls;
using System.Windows;
using System.Windows.Controls;
using I3CHub.Devices;
using I3CHub.ModelView;

namespace I3CHub.Controls
{
    /// <summary>
    /// Interaction logic for P3H2840TPModeConfigurator.xaml
    /// </summary>
    public partial class P3H2840ModeConfigurator : UserControl, GlobalControlsNotifiations
    {

        public I2C I2CStat;
        public I3C I3CStat;
        public SerialCommunication SC;
        internal EVKProtocol EVK;
        SensorDevice sensor;
        int tpid;
        public int TpId { get { return tpid; } set { tpid = value; } }

        P3H2840TPModelView DMV = new P3H2840TPModelView();

        public P3H2840ModeConfigurator()
        {
            App.SensorUpdateSubsribe(this);
            this.DataContext = this.DMV;
            InitializeComponent();
            // TpId is not yet set while the constructor runs, so tpid is 0 here and this gives
            // 0x10; the Loaded handler recomputes it.
            DMV.PagePointer = (byte)(0x10 + tpid * 0x4);
            UpdateDevice();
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
            DMV.TpId = TpId;
            // Each port gets a four-byte step from 0x10, e.g. tpid 2 gives 0x10 + 2 * 4 = 0x18.
            DMV.PagePointer = (byte)(0x10 + tpid * 0x4);
        }

        private void SwitchGPIOMode()
        {
            if (sensor == null) return;
            // GPIO setup clears both agent bits before setting GPIO_MODE, whereas SMBus and I3C
            // setup clear GPIO_MODE first.
            EVK.SwitchBit(SC, sensor, I2CStat, I3CStat, 18, (byte)tpid, true); //NACK
            EVK.SwitchBit(SC, sensor, I2CStat, I3CStat, 23, (byte)tpid, false); //SMB_AGENT
            EVK.SwitchBit(SC, sensor, I2CStat, I3CStat, 24, (byte)tpid, false); //I3C_AGENT
            EVK.SwitchBit(SC, sensor, I2CStat, I3CStat, RegisterDefs.P3H2840_GPIOMODE, (byte)tpid, true); //GPIO_MODE
            EVK.SwitchBit(SC, sensor, I2CStat, I3CStat, 81, (byte)tpid, false); //I3C_EN
        }

        private void SwitchSMBUSMode()
        {
            if (sensor == null) return;

            EVK.SwitchBit(SC, sensor, I2CStat, I3CStat, RegisterDefs.P3H2840_GPIOMODE, (byte)tpid, false); //GPIO_MODE            
            EVK.SwitchBit(SC, sensor, I2CStat, I3CStat, 18, (byte)tpid, true); //NACK
            EVK.SwitchBit(SC, sensor, I2CStat, I3CStat, 23, (byte)tpid, true); //SMB_AGENT
            EVK.SwitchBit(SC, sensor, I2CStat, I3CStat, 24, (byte)tpid, true); //I3C_AGENT
            // The page pointer is written only for the I2C or I3C communication mode; any other
            // mode skips it and goes on to the I3C_EN clear.
            switch (sensor.communicationMode)
            {
                case SensorDevice.MODE_SELECT_I2C:
                    EVK.WriteGenericRegister(SC, I2CStat, RegisterDefs.P3H2840_PAGEREGISTERPOINTER, 1, new byte[1] { DMV.PagePointer });
                    break;
                case SensorDevice.MODE_SELECT_I3C:
                    EVK.WriteGenericRegisterI3C(SC, I3CStat, RegisterDefs.P3H2840_PAGEREGISTERPOINTER, 1, new byte[1] { DMV.PagePointer });
                    break;
            }
            EVK.SwitchBit(SC, sensor, I2CStat, I3CStat, 81, (byte)tpid, false); // I3C_EN

        }

        private void SwitchI3CMode()
        {
            if (sensor == null) return;
            EVK.SwitchBit(SC, sensor, I2CStat, I3CStat, RegisterDefs.P3H2840_GPIOMODE, (byte)tpid, false); //GPIO_MODE
            EVK.SwitchBit(SC, sensor, I2CStat, I3CStat, 18, (byte)tpid, true); //NACK

            switch (sensor.communicationMode)
            {
                // Both branches make the same three register writes and differ only in the bus
                // call; the agent bits are cleared and I3C_EN is set only after them.
                case SensorDevice.MODE_SELECT_I2C:

                    //Disable IN31
                    EVK.WriteGenericRegister(SC, I2CStat, 0x14, 1, new byte[1] { 0x0 });

                    //Enable OUT[9:0]
                    EVK.WriteGenericRegister(SC, I2CStat, 0x16, 1, new byte[1] { 0xFF });

                    //Enable OUT[17:12]
                    EVK.WriteGenericRegister(SC, I2CStat, 0x19, 1, new byte[1] { 0xAA });

                    break;
                case SensorDevice.MODE_SELECT_I3C:
                    //Disable IN31
                    EVK.WriteGenericRegisterI3C(SC, I3CStat, 0x14, 1, new byte[1] { 0x0 });

                    //Enable OUT[9:0]
                    EVK.WriteGenericRegisterI3C(SC, I3CStat, 0x16, 1, new byte[1] { 0xFF });

                    //Enable OUT[17:12]
                    EVK.WriteGenericRegisterI3C(SC, I3CStat, 0x19, 1, new byte[1] { 0xAA });
                    break;
            }
            EVK.SwitchBit(SC, sensor, I2CStat, I3CStat, 23, (byte)tpid, false); //SMB_AGENT
            EVK.SwitchBit(SC, sensor, I2CStat, I3CStat, 24, (byte)tpid, false); //I3C_AGENT
            EVK.SwitchBit(SC, sensor, I2CStat, I3CStat, 81, (byte)tpid, true); // I3C_EN
        }

        void GlobalControlsNotifiations.SensorUpdated()
        {
            // Re-fetches the connection objects so later mode switches use the newly selected
            // device.
            UpdateDevice();
        }

        private void butSetMode_Click(object sender, RoutedEventArgs e)
        {
            // A mode outside these three cases leaves the port unchanged.
            switch (DMV.Tpmode)
            {
                case TPModeOptions.TP_MODE_I3C:                                   
                    SwitchI3CMode();
                    break;
                case TPModeOptions.TP_MODE_SMBUS:                    
                    SwitchSMBUSMode();
                    break;
                case TPModeOptions.TP_MODE_IOMODE:                    
                    SwitchGPIOMode();
                    break;
            }
        }

        void GlobalControlsNotifiations.SetDynamicAddress()
        {
        }
    }
}
