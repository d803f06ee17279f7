/*
 * Runs one SMBus read or write through a target port acting as SMBus agent. Each handler turns the
 * text boxes into a shifted target address, an offset and a byte count. It writes the page pointer
 * and the transaction registers 128 to 132 with calls matching the device's I2C or I3C mode, then
 * sets the port's SMB_EN bit. A write sends its payload to register 133 before SMB_EN, and a read
 * fetches the result bytes from register 133 afterwards into the data box. The connection objects
 * are fetched when the control loads and after each sensor-update notification.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using I3CHub.Communication;
using I3CHub.Devices;
using I3CHub.ModelView;

namespace I3CHub.Controls
{
    /// <summary>
    /// Interaction logic for P3H2840TPSMBusAgentMode.xaml
    /// </summary>
    public partial class P3H2840TPSMBusAgentMode : UserControl, GlobalControlsNotifiations
    {

        public I2C I2CStat;
        public I3C I3CStat;
        public SerialCommunication SC;
        internal EVKProtocol EVK;
        SensorDevice sensor;
        int tpid;
        /// <summary>
        /// Size of the local data buffer in both handlers; a write also caps its byte count against
        /// it.
        /// </summary>
        const int MAX_DATA = 150;

        public int TpId { get { return tpid; } set { tpid = value; } }

        P3H2840TPModelView DMV = new P3H2840TPModelView();

        public P3H2840TPSMBusAgentMode()
        {
            App.SensorUpdateSubsribe(this);
            this.DataContext = this.DMV;
            InitializeComponent();
            // Selecting the first speed up front gives the read handler an index into
            // SpeedFrequencies.
            cmbSpeed.SelectedIndex = 0;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            DMV.TpId = TpId;
            // Same page pointer formula as the mode configurator, 0x10 plus four per port, e.g.
            // tpid 1 gives 0x14.
            DMV.PagePointer = (byte)(0x10 + tpid * 0x4);
            // Connection objects are first fetched here rather than in the constructor, so the
            // click handlers expect the control to have loaded.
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

        private void butRead_Click(object sender, RoutedEventArgs e)
        {
            byte hByte = 0;
            // An address that fails to parse ends the read silently, with no bus traffic.
            if(!GeneralConfigurations.HexToByte(this.txtSlaveAddr.Text,ref hByte))
            {
                return;
            }
            byte ReadBit = 1;
            // The 7-bit address moves into bits 7..1 and bit 0 is cleared, e.g. 0x50 becomes 0xA0;
            // a set bit 7 in the input is shifted out.
            hByte = (byte)(hByte << 1);
            hByte = (byte) (hByte & ~(ReadBit));

            byte[] SlaveAddr = new byte[1] {hByte};
            byte[] Page = new byte[1] { DMV.PagePointer };

            byte[] Speed = new byte[1] { 0x01 };           
            // Bit 0 is always set on reads and the speed key sits from bit 1 up, e.g. key 2 gives
            // 0x01 + 0x04 = 0x05.
            Speed[0] += (byte)(((byte)DMV.SpeedFrequencies[this.cmbSpeed.SelectedIndex].Key) << 1);
            byte offsetValue = 0;
            byte numberOfBytes = 0;
            byte[] Data = new byte[MAX_DATA];
            // The parse results for offset and count are not checked, so a box that fails to parse
            // leaves whatever HexToByte puts there, from an initial 0.
            GeneralConfigurations.HexToByte(this.txtOffset.Text, ref offsetValue);
            GeneralConfigurations.HexToByte(this.txtNumberOfBytes.Text, ref numberOfBytes);

            //read data length from register 133
            int num_of_byte = 0;
            byte[] Offset = new byte[1] { offsetValue };  

            // Only the I2C and I3C modes program the registers. For any other mode nothing is
            // written, SMB_EN below is still set, and num_of_byte stays 0 for the display.
            switch (sensor.communicationMode)
            {
                case SensorDevice.MODE_SELECT_I2C:
                    //Write page
                    EVK.WriteGenericRegister(SC, I2CStat, RegisterDefs.P3H2840_PAGEREGISTERPOINTER, 1, Page);
                    //Write Slave Address
                    EVK.WriteGenericRegister(SC, I2CStat, 128, 1, SlaveAddr);
                    //Speed
                    EVK.WriteGenericRegister(SC, I2CStat, 129, 1, Speed);
                    //Run Read
                    EVK.WriteGenericRegister(SC, I2CStat, 130, 1, new byte[1] { 0x01 });
                    //NumOfBytes
                    EVK.WriteGenericRegister(SC, I2CStat, 131, 1, new byte[] { numberOfBytes });
                    //Offset
                    EVK.WriteGenericRegister(SC, I2CStat, 132, 1, Offset);
                    break;
                case SensorDevice.MODE_SELECT_I3C:
                    //Write page
                    EVK.WriteGenericRegisterI3C(SC, I3CStat, RegisterDefs.P3H2840_PAGEREGISTERPOINTER, 1, Page);
                    //Write Slave Address
                    EVK.WriteGenericRegisterI3C(SC, I3CStat, 128, 1, SlaveAddr);
                    //Speed
                    EVK.WriteGenericRegisterI3C(SC, I3CStat, 129, 1, Speed);
                    //Run Read
                    EVK.WriteGenericRegisterI3C(SC, I3CStat, 130, 1, new byte[1] { 0x01 });
                    //NumOfBytes
                    EVK.WriteGenericRegisterI3C(SC, I3CStat, 131, 1, new byte[] { numberOfBytes });
                    //Offset
                    EVK.WriteGenericRegisterI3C(SC, I3CStat, 132, 1, Offset);
                    break;

            }            
            // SMB_EN is set only after the whole register setup, so the address, speed, count and
            // offset are in place before the transaction bit.
            EVK.SwitchBit(SC, sensor, I2CStat, I3CStat, RegisterDefs.P3H2840_TPSMBUS_TANSACTION, (byte)tpid, true); //SMB_EN

            //Read the data from 133
            switch (sensor.communicationMode)
            {
                case SensorDevice.MODE_SELECT_I2C:
                    // numberOfBytes is requested, and num_of_byte receives the count the call
                    // reports, which alone decides how much of Data is shown.
                    EVK.ReadGenericBuffer(SC, I2CStat, 133, numberOfBytes, ref Data, ref num_of_byte);
                    break;
                case SensorDevice.MODE_SELECT_I3C:
                    EVK.ReadGenericBufferI3C(SC, I3CStat, 133, numberOfBytes, ref Data, ref num_of_byte);
                    break;

            }            
            this.txtData.Text = GeneralConfigurations.ByteToHex(Data, num_of_byte);

        }

        private void butWrite_Click(object sender, RoutedEventArgs e)
        {
            byte hByte = 0;
            if (!GeneralConfigurations.HexToByte(this.txtSlaveAddr.Text, ref hByte))
            {
                return;
            }
            byte ReadBit = 1;
            // Address handling matches the read, so register 128 receives the shifted address with
            // bit 0 clear.
            hByte = (byte)(hByte << 1);
            hByte = (byte)(hByte & ~(ReadBit));

            byte[] SlaveAddr = new byte[1] { hByte };
            byte[] Page = new byte[1] { DMV.PagePointer };
            
            // Unlike the read, speed stays 0x00 and the combo box selection is not used.
            byte[] Speed = new byte[1] { 0x00 };
            byte offsetValue = 0;
            byte numberOfBytes = 0;
            byte[] Data = new byte[MAX_DATA];
            GeneralConfigurations.HexToByte(this.txtOffset.Text, ref offsetValue);
            GeneralConfigurations.HexToByte(this.txtNumberOfBytes.Text, ref numberOfBytes);
            // The register write frame holds four header bytes and the data in 150 bytes.
            if (numberOfBytes > MAX_DATA - 4)
            {
                return;
            }
            // Parsed hex bytes fill Data from index 0, and only the first numberOfBytes are sent
            // to register 133.
            GeneralConfigurations.HexStringtoByteArray(this.txtData.Text, ref Data);
            byte[] Offset = new byte[1] { offsetValue };


            switch (sensor.communicationMode)
            {
                // The write layout differs from the read: register 130 gets the count plus one,
                // e.g. 4 bytes give 5, and register 131 gets a zero byte. The size check above
                // keeps the count at 146 or less, so the sum fits in a byte.
                case SensorDevice.MODE_SELECT_I2C:
                    //Write page
                    EVK.WriteGenericRegister(SC, I2CStat, RegisterDefs.P3H2840_PAGEREGISTERPOINTER, 1, Page);
                    //Write Slave Address
                    EVK.WriteGenericRegister(SC, I2CStat, 128, 1, SlaveAddr);
                    //Speed                    
                    EVK.WriteGenericRegister(SC, I2CStat, 129, 1, Speed);
                    //Run Write
                    EVK.WriteGenericRegister(SC, I2CStat, 130, 1, new byte[1] { (byte)(numberOfBytes + 1) });
                    //Offset
                    EVK.WriteGenericRegister(SC, I2CStat, 131, 1, new byte[1]);
                    //Offset
                    EVK.WriteGenericRegister(SC, I2CStat, 132, 1, Offset);
                    //Data
                    EVK.WriteGenericRegister(SC, I2CStat, 133, numberOfBytes, Data);
                    break;

                case SensorDevice.MODE_SELECT_I3C:
                    //Write page
                    EVK.WriteGenericRegisterI3C(SC, I3CStat, RegisterDefs.P3H2840_PAGEREGISTERPOINTER, 1, Page);
                    //Write Slave Address
                    EVK.WriteGenericRegisterI3C(SC, I3CStat, 128, 1, SlaveAddr);
                    //Speed                    
                    EVK.WriteGenericRegisterI3C(SC, I3CStat, 129, 1, Speed);
                    //Run Write
                    EVK.WriteGenericRegisterI3C(SC, I3CStat, 130, 1, new byte[1] { (byte)(numberOfBytes + 1) });
                    //Offset
                    EVK.WriteGenericRegisterI3C(SC, I3CStat, 131, 1, new byte[1]);
                    //Offset
                    EVK.WriteGenericRegisterI3C(SC, I3CStat, 132, 1, Offset);
                    //Data
                    EVK.WriteGenericRegisterI3C(SC, I3CStat, 133, numberOfBytes, Data);

                    break;

            }
            // SMB_EN is set after the data is written, with the same mode rules as the read, and
            // no reply is read back.
            EVK.SwitchBit(SC, sensor, I2CStat, I3CStat, RegisterDefs.P3H2840_TPSMBUS_TANSACTION, (byte)tpid, true); //SMB_EN
         
        }
       void GlobalControlsNotifiations.SensorUpdated()
        {
            // Refreshes the cached connection objects after the app changes device.
            UpdateDevice();
        }

        void GlobalControlsNotifiations.SetDynamicAddress()
        {
        }
    }
}
