/*
 * Drives a serial link to the board and reports each step through a SerialCommunicationPostCalls
 * instance. That instance must be set with SetPostCallInterface before InitPort, Disconnect or any
 * transfer, because they call it with no null check. InitPort builds a SerialPort from the static
 * SerialConfiguration values and opens it. SendData hands a command to SendReceiveData, which
 * packs it with EVKProtocol.PackCommand, writes it, polls for a reply and unpacks it with
 * EVKProtocol.UnpackCommand. SendReceiveDataEx instead writes the bytes as given and reads a
 * length-prefixed frame with ReadSync. Failures return -1 and leave a reason in ErrMsg.
 */
using I3CHub.Devices;
using I3CHub.ModelView;
using System;
using System.IO.Ports;
using System.Threading; // To sleep () on Serial function
using System.Windows;


namespace I3CHub.Communication
{
    public class SerialCommunication
    {

        /// <summary>
        /// These values are shared by all instances. InitPort copies them when it runs, so a change
        /// only applies at the next InitPort.
        /// </summary>
        public static class SerialConfiguration
        {
            public static string PortName = "COM1";
            /*
             * Possible Values are :
             * {"110", "300", "600", "1200", "2400", "4800", "9600", "14400", "19200",
            "38400", "56000", "57600", "115200", "128000", "256000" };
            */
            public static int BaudRate = 38400;
            /*
             * Possible Values are :
             *   "None", "Odd", "Even", "Mark", "Space"};
             */
            public static Parity Parity = Parity.None;
            /*
             * Possible Values are :
             * {"5", "6", "7", "8" }; */
            public static int DataBits = 8;
            /*
             * Possible Values are :
             *  "0", "1", "1.5", "2"} */
            public static StopBits StopBits = StopBits.One;

            /*
             * Possible Values are :
             * "None",  "XOnXOff", "RequestToSend", "RequestToSendXOnXOff" */
            public static Handshake Handshake = Handshake.None;

            public static bool RtsEnable = true;
            public static bool DtrEnable = true;
        }

        public int ErrCode = 0;
        /// <summary>
        /// Set on failure paths. SendReceiveData sets it to "No Error" when it finishes, whatever
        /// UnpackCommand returned.
        /// </summary>
        public string ErrMsg = "";

        private const string CFG_DEFAULT_SERIAL_PORT = "COM1";

        /// <summary>
        /// Caps the bytes SendReceiveData collects from one reply. It also sizes the buffers passed
        /// to UnpackCommand and to SCUI.UpdateAsyncCommand.
        /// </summary>
        private const int MAX_RECEIVE_STRING = 150;

        private byte[] recvData = new byte[MAX_RECEIVE_STRING];

        /// <summary>
        /// Cleared while a transfer runs and set again afterwards. sp_DataReceived reads it only to
        /// decide whether to log.
        /// </summary>
        public bool processReadAsync = false;

        public string[] comPortList = { "" };


        public SerialPort _serialPort = null;
        public SerialCommunicationPostCalls SCUI = null;
        private bool inRead = false;

        /// <summary>
        /// The return value of SendReceiveData is dropped, so the outcome shows only through SCUI
        /// messages and ErrMsg.
        /// </summary>
        public void SendData(byte[] data, int len)
        {
            processReadAsync = false;
            SendReceiveData(_serialPort, data, len);
            processReadAsync = true;
        }

        public void SetPostCallInterface(SerialCommunicationPostCalls _scui)
        {
            SCUI = _scui;
        }

        /// <summary>
        /// Stores the available port names in comPortList and prints them to the console.
        /// </summary>
        public void ScanPorts()
        {
            Console.WriteLine("Available Ports:");
            comPortList = SerialPort.GetPortNames();
            foreach (string s in SerialPort.GetPortNames())
            {
                Console.WriteLine("   {0}", s);
            }

            foreach (string s in SerialPort.GetPortNames())
            {
                Console.WriteLine("   {0}", s);
            }
        }

        /// <summary>
        /// Does nothing when PortName is null. Any earlier port is closed and replaced by a new
        /// SerialPort object with 500 ms read and write timeouts. An open failure is caught and
        /// reported as text. The finally block reports IsOpen in both cases, so the UI receives
        /// false after a failed open.
        /// </summary>
        public void InitPort()
        {
            if (SerialConfiguration.PortName == null) return;
            if (_serialPort != null) _serialPort.Close();
            _serialPort = new SerialPort();

            _serialPort.PortName = SerialConfiguration.PortName;
            _serialPort.BaudRate = SerialConfiguration.BaudRate;
            _serialPort.Parity = SerialConfiguration.Parity;
            _serialPort.DataBits = SerialConfiguration.DataBits;
            _serialPort.StopBits = SerialConfiguration.StopBits;
            _serialPort.Handshake = SerialConfiguration.Handshake;
            _serialPort.RtsEnable = SerialConfiguration.RtsEnable;
            _serialPort.DtrEnable = SerialConfiguration.DtrEnable;

            _serialPort.ReadTimeout = 500;
            _serialPort.WriteTimeout = 500;

            try
            {
                _serialPort.Open();
                Console.WriteLine("Port opened OK");
                Thread.Sleep(200);

            }
            catch (Exception e)
            {
                Console.WriteLine("Error opening COM port");
                ErrMsg = "Error opening COM port" + e.Message;
                SCUI.UpdateCommandAnswer(ErrMsg);
            }
            finally
            {
                SCUI.UpdateConnectState(_serialPort.IsOpen);
            }
            // The handler is attached after the open attempt whether or not it succeeded.
            // EnableAsyncRead attaches the same handler a second time to this port object.
            _serialPort.DataReceived += new SerialDataReceivedEventHandler(sp_DataReceived);


        }
        private void sp_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            Console.WriteLine("Error received GEN (" + e.EventType + ")");
        }

        internal void EnableAsyncRead()
        {
            _serialPort.DataReceived += new SerialDataReceivedEventHandler(sp_DataReceived);
        }
        internal void DisableAsyncRead()
        {
        }


        internal string GetPortName()
        {
            if (_serialPort == null) return "";
            return _serialPort.PortName;
        }

        public bool GetPortStatus()
        {
            if (_serialPort == null) return false;
            return _serialPort.IsOpen;
        }
        /// <summary>
        /// Keeps the SerialPort object after closing it, so GetPortName still returns its name and
        /// the next InitPort closes it again before replacing it.
        /// </summary>
        public void Disconnect()
        {
            if (_serialPort != null)
            {
                _serialPort.Close();
                SCUI.UpdateConnectState(_serialPort.IsOpen);
            }
            else
            {
                SCUI.UpdateConnectState(false);
            }

        }

        /// <summary>
        /// Copies the first retlen bytes into a fresh MAX_RECEIVE_STRING buffer and formats them as
        /// hex with a trailing space, so {0x0A, 0xFF} gives "0A FF ". mode picks the "(F)" or "(S)"
        /// tag of the log line. A retlen above 150 throws during the copy.
        /// </summary>
        public void UpdateAsyncCommand(byte[] recvData, int retlen, bool mode)
        {

            string t = "";
            byte[] inbyteString = new byte[MAX_RECEIVE_STRING];

            for (int x = 0; x < retlen; x++)
            {
                t += (recvData[x]).ToString("X2") + " ";
                inbyteString[x] = recvData[x];
            }
            if (mode)
            {
                SCUI.UpdateCommandAnswer("PUSHEVT (F) " + retlen + " - Msg HEX: " + t);
            }
            else
            {
                SCUI.UpdateCommandAnswer("PUSHEVT (S)" + retlen + " - Msg HEX: " + t);
            }

            SCUI.UpdateAsyncCommand(inbyteString, retlen);
        }


        /// <summary>
        /// Any exception from BytesToRead, such as on a closed port, gives false and leaves the
        /// message in ErrMsg.
        /// </summary>
        public bool hasData()
        {
            if (_serialPort == null) return false;
            try
            {
                if (_serialPort.BytesToRead > 0)
                    return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("ERROR (read buffer size)" + e.Message);
                ErrMsg = "ERROR (read buffer size)" + e.Message;
                return false;
            }
            return false;
        }

        /// <summary>
        /// Never reads from the port, so bytes that arrive stay in the input buffer until ReadSync
        /// or SendReceiveData collects them.
        /// </summary>
        public void sp_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (processReadAsync == true)
            {
                /* Being Handled by Pooling or Blocking. The Default Action
                        must Stop.
                     */
            }
            else
            {
                Console.WriteLine("Ignoring mesage");
            }

        }

        /// <summary>
        /// Reads _serialPort.IsOpen, so a port object must already exist.
        /// </summary>
        public void DisconectSemaphore()
        {
            Console.WriteLine("Port not opened");
            ErrMsg = "Port not Opened";
            SCUI.UpdateConnectState(_serialPort.IsOpen);
            return;
        }

        /// <summary>
        /// Unlike SendReceiveData, this writes data as given, with no PackCommand framing, and
        /// echoes it to SCUI first. A missing or closed port returns -1 before anything is sent.
        /// The write has no try block, so a write timeout reaches the caller. The result is what
        /// ReadSync returns: header plus payload length, or -1.
        /// </summary>
        public int SendReceiveDataEx(byte[] data, int len, ref byte[] dataout)
        {
            if (_serialPort == null)
            {
                Console.WriteLine("Port not initialized. Please connect.");
                ErrMsg = "Port not initialized";
                SCUI.UpdateConnectState(false);
                return -1;
            }
            if (_serialPort == null || !_serialPort.IsOpen)
            {
                Console.WriteLine("Port not opened");
                ErrMsg = "Port not Opened";
                SCUI.UpdateConnectState(_serialPort.IsOpen);
                return -1;
            }

            if (inRead)
            {
                ErrMsg = "Concurent call";
                Console.WriteLine(ErrMsg);
                return -1;
            }

            if (len > 0)
            {
                processReadAsync = false;
                SCUI.UpdateCommandAnswer(data, len);
                _serialPort.Write(data, 0, len);
            }
            else
            {
                Console.WriteLine("Nothing to send !");
                ErrMsg = "Nothing to send !";
                return -1;
            }
            int ret_val = ReadSync(ref dataout);
            processReadAsync = true;
            return ret_val;
        }

        public int ReadSync(ref byte[] inbyte)
        {
            return ReadSync(ref inbyte, true);
        }

        /// <summary>
        /// Reads a reply made of two header bytes, the second being the payload length, followed by
        /// that many payload bytes, and returns 2 + length. With wait false and an empty buffer it
        /// returns 0. Otherwise it polls every 10 ms and gives -1 after 31 empty polls, about 310
        /// ms. inbyte must hold length + 2 bytes, which can be up to 257.
        /// </summary>
        public int ReadSync(ref byte[] inbyte, bool wait)
        {
            int counter = 0;

            if (_serialPort == null)
            {
                /*error*/
                return -1;
            }

            if (!wait && (_serialPort.BytesToRead == 0))
            {
                ErrMsg = "Empty buffer!";
                return 0;
            }

            while (_serialPort.BytesToRead == 0)
            {
                counter++;
                Thread.Sleep(10);
                if (counter > 30)
                {
                    Console.WriteLine("RX: Timeout");
                    ErrMsg = "Read Timeout!";
                    return -1;
                }
            }

            try {
                // Both header bytes must already be buffered when data is first seen. A single
                // byte gives -1 instead of a further wait.
                if (_serialPort.BytesToRead < 2)
                {
                    ErrMsg = "Invalid cmd len";
                    return -1;
                }
                _serialPort.Read(inbyte, 0, 2);
            }
            catch (TimeoutException e)
            {
                ErrMsg = "Read Timeout (Ex cmd)!";
                return -1;
            }

            string c = "";
            string c1 = "";
            int length = inbyte[1];
            int cumulative = 2; // total read
            int read = 0;

            for(int i=0; i < cumulative; i++)
                c = c + inbyte[i].ToString("X2") + " ";

            // A Read may return fewer bytes than asked for, so each request shrinks by what has
            // already arrived. With a payload length of 3 and a first read of 1 byte, the next
            // call asks for 2 bytes at offset 3. Each Read can wait up to the 500 ms ReadTimeout.
            while (cumulative < (length + 2))
            {
                try
                {                   
                    read = _serialPort.Read(inbyte, cumulative, (length - (cumulative - 2)));
                }
                catch (TimeoutException e)
                {
                    ErrMsg = "Read Timeout (Ex)!";
                    return -1;
                }
                if (inbyte.Length != 0)
                {
                    cumulative += read;
                    {
                        for (int i = 0; i < length; i++)
                        {
                            c = c + inbyte[2 + i].ToString("X2") + " ";
                            c1 = c1 + inbyte[2 + i] + " ";
                        }
                    }
                }
            }
            return cumulative;
        }


        /// <summary>
        /// Packs data with EVKProtocol.PackCommand into a buffer of bufLen + 4 bytes and sends the
        /// result. It then polls every 100 ms and gives up after 31 empty polls, about 3.1 s. Once
        /// bytes appear it waits another 200 ms, drains up to MAX_RECEIVE_STRING bytes and passes
        /// them to EVKProtocol.UnpackCommand. That call's result is both logged and returned, and
        /// only a value above 0 is logged as a valid answer.
        /// </summary>
        public int SendReceiveData(SerialPort SerialObj, byte[] data, int bufLen)
        {
            int counter = 0;
            byte CType;
            bool swap = false;
            int retLen = 0;

            if ((SerialObj == null) || !SerialObj.IsOpen)
            {
                Console.WriteLine("Port not opened");
                ErrMsg = "Port not opened";
                // Reports the state of _serialPort, which can differ from SerialObj when another
                // port object is passed in.
                SCUI.UpdateConnectState(_serialPort != null && _serialPort.IsOpen);
                return -1;
            }

            Byte[] buffer = new byte[bufLen + 3 + 1];
            int len = EVKProtocol.PackCommand(data, bufLen, ref buffer);

            /* Send command to Device */
            if (len > 0)
            {
                SCUI.UpdateCommandAnswer(buffer, len);
                try
                {
                    SerialObj.Write(buffer, 0, len);
                }
                catch (Exception e)
                {
                    Console.WriteLine("TX: Error " + e.Message);
                    ErrMsg = "TX: Error " + e.Message;
                    SCUI.UpdateCommandAnswer(ErrMsg);
                    return -1;
                }
            }
            else
            {
                Console.WriteLine("Nothing to send !");
                ErrMsg = "Nothing to Send";
                SCUI.UpdateCommandAnswer(ErrMsg);
                return -1;
            }

            /* Wait for Responde */
            counter = 0;
            byte[] inbyteString = new byte[MAX_RECEIVE_STRING];

            while (SerialObj.BytesToRead == 0)
            {
                counter++;
                Thread.Sleep(100);
                if (counter > 30)
                {
                    Console.WriteLine("RX: Timeout");
                    ErrMsg = "RX: Timeout";
                    SCUI.UpdateCommandAnswer(ErrMsg);
                    return -1;
                }
            }

            string t = "";
            string t1 = "";
            int cnt = 0;

            Thread.Sleep(200);

            int received = 0;
            // Stops when the port is drained or 150 bytes are held. Anything beyond stays in the
            // port's input buffer for the next read.
            while (SerialObj.BytesToRead > 0 && received < MAX_RECEIVE_STRING)
            {
                cnt = Math.Min(SerialObj.BytesToRead, MAX_RECEIVE_STRING - received);
                // Each pass appends after the bytes already read, so a reply that comes in over
                // several passes is kept whole, up to MAX_RECEIVE_STRING bytes.
                SerialObj.Read(inbyteString, received, cnt);
                if (inbyteString.Length != 0)
                {
                    for (int i = received; i < received + cnt; i++)
                    {
                        t = t + inbyteString[i].ToString("X2") + " ";
                        t1 = t1 + inbyteString[i] + " ";
                    }
                    received += cnt;
                }
            }

            byte[] recvData = new byte[MAX_RECEIVE_STRING];
            /* UnPack and CRC check */
            swap = false;
            // CType starts at 0xFF and is shown in the log. swap is filled by UnpackCommand but
            // not used afterwards.
            CType = 0xFF;
            retLen = EVKProtocol.UnpackCommand(inbyteString, received, ref recvData, ref CType, ref swap);

            SCUI.UpdateCommandAnswer(GeneralConfigurations.ByteToHex(recvData, retLen), retLen);
            
            if (retLen > 0)
            {
                SCUI.UpdateCommandAnswer(GeneralConfigurations.ByteToHex(inbyteString, received) + " Msg: " +
                    GeneralConfigurations.ByteToHex(recvData, retLen) + " CType: " + CType.ToString("X2")
                    + " CRC OK ASCII : " + System.Text.Encoding.UTF8.GetString(recvData, 0, retLen));
                
            }
            else
            {
                SCUI.UpdateCommandAnswer(GeneralConfigurations.ByteToHex(inbyteString, received) + "Invalid answer !");
                
            }
            ErrMsg = "No Error";
            return retLen;
        }
    }
}
