/*
 * Drives an I3C bus from a panel of hex text boxes: each button parses its boxes into a byte
 * buffer and hands it to EVK.WriteGenericBufferI3C with a numeric command code. Replies arrive
 * later through EVK's I3CCommandResponse event, which BindEvents routes to CommandResponseProc;
 * that handler picks the label to fill by the code the sending button used. Address-changing
 * commands raise SettingsUpdated with an AddrChange. A second path runs a whole script of hex
 * lines synchronously and lists each reply. I3CStat, SC and EVK must be assigned before SetDevice
 * or BindEvents is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using I3CHub.ModelView;
using I3CHub.Communication;
using I3CHub.Devices;

namespace I3CHub.Controls
{
    public partial class I3CUI : UserControl
    {

        I3CModelView DMV = new I3CModelView();
        public I3C I3CStat;
        public SerialCommunication SC;
        internal EVKProtocol EVK;
        SensorDevice sensor;

        /// <summary>
        /// Stores the sensor, copies its dynamic address into I3CStat so later transfers target it,
        /// and fills every address box from it; I3CStat must already be assigned.
        /// </summary>
        internal void SetDevice(SensorDevice _sensor)
        {
            this.sensor = _sensor;
            this.I3CStat.Address = this.sensor.DynamicI3CAddress;
            setDynamicAddressfieldsfromSensor();
        }




        /// <summary>
        /// Raised only after an address command's write returns true; the payload names the kind of
        /// change and, for SET_REG_ADDR and SET_REG_ADDR_NEW, the source and destination addresses.
        /// </summary>
        public event EventHandler<AddrChange> SettingsUpdated;
        protected virtual void OnSettingsUpdated(AddrChange code)
        {
                            // With no subscribers the null-conditional makes this a no-op.
                            SettingsUpdated?.Invoke(this, code);
        }

        internal void BindEvents()
        {

            // Each call adds another subscription, so calling this twice makes every response
            // handled twice.
            EVK.I3CCommandResponse += CommandResponseProc;
        }



        public I3CUI()
        {
            this.InitializeComponent();
        }

        private void CommandResponseProc(object sender, AnswData e)
        {
            Console.WriteLine("Answ event received - monitor : " +
                                                                         GeneralConfigurations.ByteToHex(e.answer, e.len) +
                                                                         " len :" + e.len);

            // The codes match those the buttons pass to WriteGenericBufferI3C: 3 from the read
            // button, 14 BCR, 15 PID, 16 STATUS and 17 DCR; any other code is only logged above.
            switch (e.commandType)
            {
                case 3:
                    {
                        try
                        {
                            // Marshals the label update onto the UI thread; an exception thrown
                            // there is logged and dropped instead of reaching the event source.
                            Dispatcher.Invoke(() =>
                            {
                                tbDataRead.Content = GeneralConfigurations.ByteToHex(e.answer, e.len);
                            });
                        }
                        catch (Exception)
                        {
                            Console.WriteLine("Ignore exception. Should not be captured on the I3C interface");
                        }

                        break;
                    }
                case 14:
                    {
                        tbDataRead_BCR.Content = GeneralConfigurations.ByteToHex(e.answer, e.len);
                        break;
                    }

                case 17:
                    {
                        tbDataRead_DCR.Content = GeneralConfigurations.ByteToHex(e.answer, e.len);
                        break;
                    }

                case 15:
                    {
                        tbDataRead_PID.Content = GeneralConfigurations.ByteToHex(e.answer, e.len);
                        break;
                    }

                case 16:
                    {
                        tbDataRead_STATUS.Content = GeneralConfigurations.ByteToHex(e.answer, e.len);
                        break;
                    }

            }



        }

        private void buttonRead_Click(object sender, RoutedEventArgs e)
        {
            byte[] input = new byte[150];


            tbDataRead.Content = "";


            // The single & evaluates all three parses even when an earlier one fails, and any
            // failure aborts the send; the bytes go to positions 0, 1 and 2 from the device
            // address, pointer and count boxes.
            if (GeneralConfigurations.HexToByte(i3cDEVICEADDR_R.Text, ref input[0]) &
                GeneralConfigurations.HexToByte(i3cPOINTERADDR_R.Text, ref input[1]) &
                GeneralConfigurations.HexToByte(i3cCOUNT_R.Text, ref input[2]))
            {

            }
            else
            {

                ConsoleLog.Log("Invalid Input");
                return;
            }


            int total_size = 3;

            // Command 3 only starts the read; the data shows up in tbDataRead when
            // CommandResponseProc receives code 3, which is why the label is cleared first.
            if (EVK.WriteGenericBufferI3C(SC, I3CStat, 3, total_size, input) == false)
            {

                ConsoleLog.Log("Error IO I3c");
            }


            return;



        }

        private void buttonWrite_Click(object sender, RoutedEventArgs e)
        {

            byte[] input = new byte[150];
            byte[] output = new byte[150];


            if (GeneralConfigurations.HexToByte(i3cDEVICEADDR_W.Text, ref input[0]) &
              GeneralConfigurations.HexToByte(i3cPOINTERADDR_W.Text, ref input[1]) &
              GeneralConfigurations.HexToByte(i3cCOUNT_W.Text, ref input[2]))
            {

            }
            else
            {
                Console.WriteLine("Invalid Input");
                return;
            }


            // The data bytes are parsed into a separate buffer and then copied behind the three
            // header bytes; input holds 150 bytes, so header plus data must stay within that.
            int count_data = GeneralConfigurations.HexStringtoByteArray(tbDataWrite.Text, ref output);

            if (count_data <= 0)
            {
                Console.WriteLine("Invalid Write Data Input");
                return;
            }

            for (int i = 0; i < count_data; i++)
            {
                input[3 + i] = output[i];
            }


            // For example, 2 data bytes give a 5-byte frame of address, pointer, count, data0 and
            // data1, sent as command 4.
            int total_size = 3 + count_data;
            EVK.WriteGenericBufferI3C(SC, I3CStat, 4, total_size, input);



        }

        private void buttonBroadcastDisec_Click(object sender, RoutedEventArgs e)
        {
            byte[] input = new byte[150];
            int count_param = GeneralConfigurations.HexStringtoByteArray(tbBDisecParam.Text, ref input);

            // Broadcast commands pass the parsed parameter bytes unchanged; codes 5 and 10 carry
            // parameters, while 6 and 9 send none.
            EVK.WriteGenericBufferI3C(SC, I3CStat, 5, count_param, input);
        }

        private void buttonResetAddress_Click(object sender, RoutedEventArgs e)
        {
            byte[] input = new byte[150];

            input[0] = 0;
            int count_param = 0;

            // The reset is reported through SettingsUpdated only when the write returns true.
            if (EVK.WriteGenericBufferI3C(SC, I3CStat, 6, count_param, input) == true)
            {
                AddrChange ac = new AddrChange() { evt = AddrChange.Event.BROADCAST_ADDR_RESET };
                OnSettingsUpdated(ac);
            }
            else
            {
                ConsoleLog.Log("Error resetting address !");
            }
        }

        private void buttonSetI3CAddress_Click(object sender, RoutedEventArgs e)
        {

            // The two boxes are joined before parsing, so the static address ends up in input[0]
            // and the dynamic one in input[1], which the event then reports as source and
            // destination.
            string str_cmd = tbSA.Text + tbDA_SETDASA.Text;

            byte[] input = new byte[150];
            int count_param = GeneralConfigurations.HexStringtoByteArray(str_cmd, ref input);

            if (EVK.WriteGenericBufferI3C(SC, I3CStat, 7, count_param, input) == true)
            {

                AddrChange ac = new AddrChange() {
                    evt = AddrChange.Event.SET_REG_ADDR,
                    addrSrc = input[0],
                    addrDest = input[1]
                };
                OnSettingsUpdated(ac);
            }
            else
            {
                ConsoleLog.Log("Error setting dynamic address !");
            }


        }


        private void buttonSetNewI3CAddress_Click(object sender, RoutedEventArgs e)
        {

            // Same layout as the static-to-dynamic command: current dynamic address first, new one
            // second, sent as command 8.
            string str_cmd = tbDA_SETNEWDA.Text + tbNDA.Text;

            byte[] input = new byte[150];
            int count_param = GeneralConfigurations.HexStringtoByteArray(str_cmd, ref input);

            if (EVK.WriteGenericBufferI3C(SC, I3CStat, 8, count_param, input) == true)
            {

                AddrChange ac = new AddrChange()
                {
                    evt = AddrChange.Event.SET_REG_ADDR_NEW,
                    addrSrc = input[0],
                    addrDest = input[1]

                };
                OnSettingsUpdated(ac);
            }
            else
            {
                ConsoleLog.Log("Error setting dynamic address !");
            }


        }


        private void buttonBroadcastENEC_Click(object sender, RoutedEventArgs e)
        {
            byte[] input = new byte[150];
            int count_param = GeneralConfigurations.HexStringtoByteArray(tbBENECParam.Text, ref input);

            EVK.WriteGenericBufferI3C(SC, I3CStat, 10, count_param, input);
        }

        private void buttonB_ENTAS0_Click(object sender, RoutedEventArgs e)
        {
            byte[] input = new byte[150];

            input[0] = 0;
            int count_param = 0;
            EVK.WriteGenericBufferI3C(SC, I3CStat, 9, count_param, input);
        }

        private void buttonCCCDirectEnecCommand_Click(object sender, RoutedEventArgs e)
        {
            // Direct commands put the target dynamic address before any parameters; the GET
            // commands 14 to 17 send only the address, and their replies are shown by
            // CommandResponseProc.
            string str_cmd = tbDA_DENEC.Text + tbDENECParam.Text;

            byte[] input = new byte[150];

            int count_param = GeneralConfigurations.HexStringtoByteArray(str_cmd, ref input);

            EVK.WriteGenericBufferI3C(SC, I3CStat, 11, count_param, input);
        }

        private void buttonCCCDirectDisecCommand_Click(object sender, RoutedEventArgs e)
        {

            string str_cmd = tbDA_DDISEC.Text + tbDDisecPram.Text;

            byte[] input = new byte[150];

            int count_param = GeneralConfigurations.HexStringtoByteArray(str_cmd, ref input);

            EVK.WriteGenericBufferI3C(SC, I3CStat, 12, count_param, input);

        }

        private void buttonCCCDirectEntas0Command_Click(object sender, RoutedEventArgs e)
        {

            string str_cmd = tbDA_DENTAS0.Text;

            byte[] input = new byte[150];

            int count_param = GeneralConfigurations.HexStringtoByteArray(str_cmd, ref input);

            EVK.WriteGenericBufferI3C(SC, I3CStat, 13, count_param, input);
        }

        private void buttonCCCDirectGetBCR_Click(object sender, RoutedEventArgs e)
        {

            string str_cmd = tbDA_DGETBCR.Text;

            byte[] input = new byte[150];

            int count_param = GeneralConfigurations.HexStringtoByteArray(str_cmd, ref input);

            EVK.WriteGenericBufferI3C(SC, I3CStat, 14, count_param, input);
        }

        private void buttonCCCDirectGetPID_Click(object sender, RoutedEventArgs e)
        {


            string str_cmd = tbDA_DGETPID.Text;

            byte[] input = new byte[150];

            int count_param = GeneralConfigurations.HexStringtoByteArray(str_cmd, ref input);

            EVK.WriteGenericBufferI3C(SC, I3CStat, 15, count_param, input);
        }
        private void buttonCCCDirectGetStatus_Click(object sender, RoutedEventArgs e)
        {


            string str_cmd = tbDA_DGETSTATUS.Text;

            byte[] input = new byte[150];

            int count_param = GeneralConfigurations.HexStringtoByteArray(str_cmd, ref input);

            EVK.WriteGenericBufferI3C(SC, I3CStat, 16, count_param, input);

        }

        private void buttonCCCDirectGetDCR_Click(object sender, RoutedEventArgs e)
        {
            string str_cmd = tbDA_DGETDCR.Text;


            byte[] input = new byte[150];

            int count_param = GeneralConfigurations.HexStringtoByteArray(str_cmd, ref input);

            EVK.WriteGenericBufferI3C(SC, I3CStat, 17, count_param, input);
        }


        public void setDynamicAddressfieldsfromSensor()
        {

            // Two uppercase hex digits, so a dynamic address of 0x08 becomes "08".
            string str_cmd = sensor.DynamicI3CAddress.ToString("X2");

            tbDA_DDISEC.Text = str_cmd;
            tbDA_DENEC.Text = str_cmd;
            tbDA_DENTAS0.Text = str_cmd;
            tbDA_DGETBCR.Text= str_cmd;
            tbDA_DGETDCR.Text = str_cmd;
            tbDA_DGETPID.Text = str_cmd;
            tbDA_DGETSTATUS.Text = str_cmd;
            tbDA_SETDASA.Text = str_cmd;
            tbDA_SETNEWDA.Text = str_cmd;
            // Only this box uses DeviceAddress; every other address box gets the dynamic address.
            tbSA.Text = sensor.DeviceAddress.ToString("X2");

        }



        private void buttonReadFile_Click(object sender, RoutedEventArgs e)
        {

            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            // Set filter for file extension and default file extension 
            dlg.Filter = "ccc cmd files (*.ccc)|*.ccc|All files (*.*)|*.*";


            // Display OpenFileDialog by calling ShowDialog method 
            Nullable<bool> result = dlg.ShowDialog();


            // Get the selected file name and display in a TextBox 
            if (result == true)
            {
                // Open document 
                tbCCCCommands.Clear();

                // Each file line is appended with a newline, so the split on '\n' in
                // buttonExecute_Click gets the lines back plus one empty trailing entry, which its
                // length check skips.
                foreach (string lines in File.ReadLines(dlg.FileName))
                {
                    tbCCCCommands.AppendText(lines + "\n");
                }



            }
        }

        /// <summary>
        /// Pairs one executed script line with its formatted reply for the result listing.
        /// </summary>
        internal class ExecLine
        {
            public string cmd;
            public string answ;

            public ExecLine(string cmd, string answ)
            {
                this.cmd = cmd;
                this.answ = answ;
            }
        }



        private void buttonExecute_Click(object sender, RoutedEventArgs e)
        {


            // The state is set before any line is sent and moved to I3C_TRANSFER_DONE after the
            // last one.
            this.I3CStat.SetState(I3C.State.DYN_ADDRESSING_DONE);


            byte[] input = new byte[150];
            byte[] output = new byte[150];
            int rx_cnt = 0;
            int len_answ = 0;

            var commands = tbCCCCommands.Text.Split('\n').ToList();

            var answerList = new List<ExecLine>();

            this.I3CStat.SetState(I3C.State.DYN_ADDRESSING_DONE);

            // After trimming, lines starting with # and lines shorter than two characters are not
            // sent.
            foreach (var item in commands)
            {

                //strip of  comments
                if (!item.Trim().StartsWith("#") && item.Trim().Length >= 2)
                {
                    //prepare for transmission over wire
                    len_answ = GeneralConfigurations.HexStringtoByteArray(item, ref input);

                    // Blocking send-and-receive; rx_cnt is the reply length used to format output.
                    // input is reused across lines without clearing, but only len_answ bytes are
                    // passed.
                    rx_cnt = EVK.SendReceiveDataSync(SC, input, len_answ, ref output);

                    //signifies a text string 
                    if (input[0] == 0x08)
                    {
                        // Math.Max keeps a negative rx_cnt from reaching GetString as a length.
                        answerList.Add(new ExecLine(item, GeneralConfigurations.ByteToHex(output, rx_cnt) + " " + Encoding.UTF8.GetString(output, 0, Math.Max(rx_cnt, 0))));
                    }
                    else
                    {
                        answerList.Add(new ExecLine(item, GeneralConfigurations.ByteToHex(output, rx_cnt)));
                    }

                }
            }

            this.I3CStat.SetState(I3C.State.I3C_TRANSFER_DONE);

            // Results are written only after every line has run, one "command ->> reply" per line.
            tbCCCCommandsExec.Clear();
            foreach (var item in answerList)
            {

                tbCCCCommandsExec.AppendText(item.cmd + " ->> " + item.answ + "\n");



            }



        }








        /// <summary>
        /// Gives the embedded register list the generic register set and the application's current
        /// device once it has loaded.
        /// </summary>
        private void regListPageI3C_Loaded(object sender, RoutedEventArgs e)
        {
            regListPageI3C.SetRegisterSet(RegisterSet.GENRIC_REGISTERS);
            regListPageI3C.SetDevice(App.getDevice());

        }


    }

}
