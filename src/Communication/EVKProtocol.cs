/*
 * Frames requests to an evaluation board over a serial link and turns its replies into return
 * values and events, for sensors reached over I2C or I3C. Every transfer goes through
 * SendReceiveDataSyncEx. It holds a lock shared by all instances, wraps the payload with
 * PackCommand and hands it to SC.SendReceiveDataEx. It then checks and strips the reply with
 * UnpackCommand, posts a status line to SC.SCUI and raises events by reply type. The register,
 * buffer and temperature helpers build each request through an I2C or I3C object, set that
 * object's state around the call, and judge success by the returned payload length. The bit,
 * bit-group and SRAM helpers choose the bus from the sensor's communicationMode and build on the
 * register and buffer helpers, so a bit write is a register read followed by a register write.
 */
using I3CHub.Devices;
using System;
using System.Linq;
using System.Text;
using System.Threading;
using static I3CHub.Communication.SerialCommunication;

namespace I3CHub.Communication
{
    /// <summary>
    /// Callers pass the SerialCommunication object and the bus state object on every call instead
    /// of storing them here. Besides the events, this object keeps only the lock, the error text
    /// and the two settings below. The lock and the error text are static, so transfers from every
    /// instance are serialized together.
    /// </summary>
    class EVKProtocol : SerialCommunicationPostCalls
    {
        #region Events

        /// <summary>
        /// Raised at the end of SendReceiveDataSyncEx, only for a reply that unpacked to a
        /// non-empty payload without the board-error bit.
        /// </summary>
        public event EventHandler<AnswData> CommandResponse;
        /// <summary>
        /// Raised from the type dispatch for 0x03 and for every type outside that switch's other
        /// cases, including types with the error bit set, before the payload length is checked.
        /// </summary>
        public event EventHandler<AnswData> I3CCommandResponse;
        /// <summary>
        /// Raised by the temperature helpers with the raw combined value and the bus object's
        /// Address, only after every read in the sequence succeeded.
        /// </summary>
        public event EventHandler<TemperatureData> ReadTemperatureResponse;
        /// <summary>
        /// Raised for reply types 0x01 and 0x03 when byte 2 of the request that was sent is 0x01.
        /// </summary>
        public event EventHandler<ConfigurationData> ReadConfigurationResponse;
        /// <summary>
        /// Raised only through OnAsyncTempevent.
        /// </summary>
        public event EventHandler<AlertData> ASYNCTempAlertEvent;
        #endregion

        #region LOCK_VARS

        /// <summary>
        /// Value that SendReceiveDataSyncEx returns for every unsuccessful outcome, not only for a
        /// lock timeout.
        /// </summary>
        private const int ERR_CODE_TIMEOUT = -1;

        /// <summary>
        /// These are static and shared across instances. ErrMsg is last-writer-wins, so a
        /// transaction copies it before it releases the lock.
        /// </summary>
        private static int ErrCode = 0;
        /// <summary>
        /// UnpackCommand writes it on every call, including "No Error" on success.
        /// SendReceiveDataSyncEx writes the serial layer's message or an exception's text into it.
        /// </summary>
        private static string ErrMsg = "No error";

        /// <summary>
        /// How long SendReceiveDataSyncEx waits for the shared lock before reporting the line as
        /// busy. It does not bound the serial exchange itself.
        /// </summary>
        private TimeSpan timeout = TimeSpan.FromMilliseconds(500);
        /// <summary>
        /// Gates only Log. The direct Console.WriteLine calls elsewhere in this class print
        /// regardless of it.
        /// </summary>
        private bool debug = false; // switch to true to enable debugging info.

        #endregion

        #region MutexQueue

        /// <summary>
        /// Logging function
        /// </summary>
        /// <param name="logmsg">Message to log</param>
        private void Log(string logmsg)
        {
            // Output goes to the console and only when debug is true.
            if (debug == true)
            {
                Console.WriteLine(logmsg);
            }
        }


        //sendReceiveDataSync
        public int SendReceiveDataSync(SerialCommunication SC, byte[] data, int bufLen, ref byte[] answer)
        {

            // Runs one transaction. Then, while the port still reports unread data, it feeds that
            // data to the serial layer's own receive handler, so those bytes are handled there
            // rather than left for the next call to read as its reply. The transaction's result is
            // returned unchanged.
            int retVal = SendReceiveDataSyncEx(SC, data, bufLen, ref answer);

            while (SC.hasData())
            {
                Console.WriteLine("Leftover_____________________________________________________________________");
                SC.sp_DataReceived(null, null);
            }
            return retVal;
        }

        /// <summary>
        /// Static, so the lock is shared across every EVKProtocol instance. SendReceiveDataSyncEx
        /// takes it with Monitor.TryEnter and waits at most timeout.
        /// </summary>
        private static readonly object isBusy = new object(); // one at a time

        /// <summary>
        /// SendReceiveDataSync - send to board + get response, unpack, write to listbox
        /// 
        /// </summary>
        /// <param name="data">Data to send to EVKBoard</param>
        /// <param name="bufLen">Length of data</param>
        /// <param name="answer">Answer received from EVKBoard</param>
        /// <returns>Answer length</returns>
        public int SendReceiveDataSyncEx(SerialCommunication SC, byte[] data, int bufLen, ref byte[] answer)
        {
            // Sized for exactly what PackCommand writes: two header bytes, bufLen payload bytes
            // and two CRC bytes. For example, bufLen 3 gives a 7-byte buffer holding a 7-byte
            // frame.
            byte[] buffer = new byte[(bufLen + 3 + 1)];
            // Holds the raw reply frame from the serial layer. It is logged as hex in every status
            // line below and forwarded whole for the asynchronous types.
            byte[] bufRTM = new byte[150];

            int bufferlenIn = 0;
            int bufRTMlenIn = 0;
            int buffersolvedlen = 0;


            bool bfError = false;
            // No reply sets 0xFF in the dispatch below. If the lock, the transfer or unpacking
            // fails before the type byte is read, commandtype stays 0xFF and the first switch
            // raises no event.
            byte commandtype = 0xFF;

            // Ends up false when the lock was not taken, when the serial layer returned nothing,
            // or when it threw. It selects the "Serial Error" branch below and says nothing about
            // whether unpacking succeeded.
            bool isMutex = true;
            bool lockTakenOurs = false;
            string errMsg = "";
            try
            {
                // lockTakenOurs becomes true only when the lock was acquired within timeout. The
                // finally block relies on it to decide whether to release.
                System.Threading.Monitor.TryEnter(isBusy, timeout, ref lockTakenOurs);
                if (lockTakenOurs)
                {
                    Log("<<<<==========ACQUIRED");
                    commandtype = 0xFF;

                    {
                        bufferlenIn = PackCommand(data, bufLen, ref buffer);
                    }
                    try
                    {
                        bufRTMlenIn = SC.SendReceiveDataEx(buffer, bufferlenIn, ref bufRTM);
                        // A non-positive count means no reply arrived. The serial layer's own
                        // message is then copied into the shared ErrMsg so the finally block can
                        // pick it up.
                        if (bufRTMlenIn > 0)
                        {
                            // Writes the payload into the caller's answer array and sets
                            // commandtype and bfError. On a length or CRC failure it returns -1
                            // before touching either flag.
                            buffersolvedlen = UnpackCommand(bufRTM, bufRTMlenIn, ref answer, ref commandtype, ref bfError);
                            isMutex = true;
                        }
                        else
                        {
                            ErrMsg = SC.ErrMsg;

                            isMutex = false;
                        }

                    }
                    catch (Exception ex)
                    {
                        ErrMsg = ex.Message;
                        isMutex = false;
                    }
                }
                else
                {
                    Log("!!!!!!!!!!!!!!!!!!!!Transmission Busy !!!!!!!!!!!!!!!!!!!!!!!!!!!!");
                    // Only the local message is set here, since the shared ErrMsg is left to
                    // whichever call holds the lock.
                    errMsg = "Transmision Busy";
                    isMutex = false;
                }
            }
            finally
            {
                // Only release the lock if we took it.
                if (lockTakenOurs)
                {
                    errMsg = ErrMsg;
                    System.Threading.Monitor.Exit(isBusy);
                    Log("==========>>>>FREED");
                }
            }

            // The dispatch on reply type runs before the status report below. Every type except
            // 0x00, 0x01, 0x02, 0x13 to 0x15 and 0xFF raises I3CCommandResponse here. A
            // successful, non-error reply of such a type therefore also raises CommandResponse
            // further down.
            switch (commandtype)
            {
                case 0x01:
                    // Type 0x01 posts the payload hex to the UI here, then still reaches the
                    // status line below as well.
                    SC.SCUI.UpdateCommandAnswer(GeneralConfigurations.ByteToHex(answer, buffersolvedlen), buffersolvedlen);
                    // data[2] and data[1] are bytes of the request that was sent, not of the
                    // reply. When request byte 2 is 0x01, the first reply byte is reported
                    // together with request byte 1.
                    if (data[2] == 0x01)
                    {
                        OnReadConfigurationResponse(new ConfigurationData(answer[0], data[1]));
                    }
                    break;
                case 0x13:
                case 0x14:
                case 0x15:
                    // Types 0x13 to 0x15 are treated as unsolicited frames. The raw frame goes to
                    // the serial layer's async handler, and the same request is issued again
                    // through SendReceiveDataSync. That call retakes the lock, which the finally
                    // block above has already released. Each further such frame adds another level
                    // of recursion.
                    SC.UpdateAsyncCommand(bufRTM, bufRTMlenIn, true);
                    return SendReceiveDataSync(SC, data, bufLen, ref answer);

                case 0x03:
                    if (data[2] == 0x01)
                    {
                        OnReadConfigurationResponse(new ConfigurationData(answer[0], data[1]));
                    }
                    OnCommandResponseI3C(new AnswData(answer, buffersolvedlen, commandtype));
                    break;

                // These types raise no event. 0xFF also covers every failure before the type byte
                // was read.
                case 0x00:
                case 0x02:
                case 0xFF:
                    break;

                case 0x04:
                case 0x05:
                case 0x06:
                case 0x07:
                case 0x08:
                default:
                    OnCommandResponseI3C(new AnswData(answer, buffersolvedlen, commandtype));
                    break;
            }

            // Status report: one UI line per transaction, prefixed by the raw reply in hex (empty
            // when nothing arrived).
            if (isMutex == false)
            {
                SC.SCUI.UpdateCommandAnswer(GeneralConfigurations.ByteToHex(bufRTM, bufRTMlenIn) + "Serial Error ! " + errMsg);

                // Only an error text containing this substring closes the port. Other serial
                // errors leave the connection open.
                if (errMsg.Contains("semaphore_disabled"))
                {
                    SC.Disconnect();

                    SC.SCUI.UpdateCommandAnswer(GeneralConfigurations.ByteToHex(bufRTM, bufRTMlenIn) + "Disconnected.");
                }


            }
            else
            {
                // A non-positive result means UnpackCommand failed, and errMsg holds its reason.
                // This path falls through to return -1.
                if (buffersolvedlen <= 0)
                {
                    SC.SCUI.UpdateCommandAnswer(GeneralConfigurations.ByteToHex(bufRTM, bufRTMlenIn) + "Syntax/CRC Error ! " + errMsg);
                }
                else
                {
                    string bfErrorstr = "OK";
                    // A reply with bit 0x80 of its type set is logged as BRDERR ERROR and raises
                    // no CommandResponse. It ends at the final return with -1, even though its
                    // payload was unpacked into answer.
                    if (bfError == true) bfErrorstr = "ERROR";

                    if (bfError == true)
                    {
                        SC.SCUI.UpdateCommandAnswer(GeneralConfigurations.ByteToHex(bufRTM, bufRTMlenIn) + "ANSW :" + GeneralConfigurations.ByteToHex(answer, buffersolvedlen) + " Type : " + commandtype.ToString("X2") + " BRDERR : " + bfErrorstr + " ASCII : " + Encoding.UTF8.GetString(answer, 0, buffersolvedlen));
                    }
                    else
                    {


                        // Types 0x02, 0x04 and 0x12 also get the payload decoded as UTF-8 in the
                        // log line. Other types show hex only.
                        switch (commandtype)
                        {
                            case 0x02:
                            case 0x04:
                            case 0x12:
                                SC.SCUI.UpdateCommandAnswer(GeneralConfigurations.ByteToHex(bufRTM, bufRTMlenIn) + " Msg: " + GeneralConfigurations.ByteToHex(answer, buffersolvedlen) + " Type : " + commandtype.ToString("X2") + " BRDERR : " + bfErrorstr + " ASCII : " + Encoding.UTF8.GetString(answer, 0, buffersolvedlen));

                                break;
                            default:
                                SC.SCUI.UpdateCommandAnswer(GeneralConfigurations.ByteToHex(bufRTM, bufRTMlenIn) + " Msg: " + GeneralConfigurations.ByteToHex(answer, buffersolvedlen) + " Type : " + commandtype.ToString("X2") + " BRDERR : " + bfErrorstr);
                                break;
                        }

                        // The positive payload length returned next is what every helper below
                        // treats as success.
                        OnCommandResponse(new AnswData(answer, buffersolvedlen, commandtype));

                        return buffersolvedlen;
                    }


                }
            }
            // Here -1 covers a busy lock, a serial failure, an unpack failure and a board-error
            // reply alike.
            return ERR_CODE_TIMEOUT;
        }

        #endregion

        #region RW for Board Events Hooks

        /// <summary>
        /// Handle generic register secvential
        /// </summary>
        /// <param name="SC">Serial Comunication</param>
        /// <param name="I2CStat">I2C</param>
        /// <param name="reg_address">Register Address</param>
        /// <param name="reg_len">Register Length</param>
        /// <param name="val">Handler for result</param>
        /// <returns></returns>
        public bool ReadGenericRegisterSecvential(SerialCommunication SC, I2C I2CStat, byte reg_address, int reg_len, ref uint val)
        {
            // Reads reg_len consecutive registers, one transfer each, and packs them
            // little-endian: register reg_address + i lands in bits 8*i. For example, register
            // 0x28 returning 0x34 and 0x29 returning 0x12 give val 0x1234. The register address
            // wraps within a byte. C# reduces a uint shift count to five bits, so a fifth byte (i
            // = 4, shift 32) would be ORed into the low byte. reg_len above 4 therefore does not
            // fit val.
            byte[] outBuffer = new byte[150];
            byte[] htonsData = new byte[150];
            byte[] outBufferRegValues = new byte[reg_len];

            // On this early return val is left as passed in, because it is zeroed only after the
            // check.
            if (I2CStat.GetState() != I2C.ST_IDLE)
            {
                Log("Invalid I2C State");
                return false;
            }

            int buflength = 0;
            int answBufLen = 0;

            val = 0;
            uint _val = 0;

            for (byte i = 0; i < reg_len; i++)
            {
                buflength = I2CStat.BuildReadRegister((byte)(reg_address + i), 1, ref outBuffer);
                // ST_READ marks the channel busy for the duration of the transfer. Any helper
                // called meanwhile sees a state other than ST_IDLE and returns false, and it is
                // always reset to ST_IDLE afterward.
                I2CStat.SetState(I2C.ST_READ);
                answBufLen = SendReceiveDataSync(SC, outBuffer, buflength, ref htonsData);
                I2CStat.SetState(I2C.ST_IDLE);

                if (answBufLen > 0)
                {
                    // Only the first reply byte is used, even if the board returns more.
                    outBufferRegValues[i] = htonsData[0];
                    _val = htonsData[0];
                    _val = _val << (8 * i);
                    val = val | _val;
                }
                else
                {
                    // A failed transfer stops the loop. val then holds the bytes gathered before
                    // it.
                    return false;
                }
            }

            // With reg_len 0 the loop never runs, answBufLen stays 0, and the method returns false
            // with val 0.
            if (answBufLen > 0)
                return true;

            return false;
        }
        /// <summary>
        /// I3C twin of ReadGenericRegisterSecvential, with the same per-register loop, byte order
        /// and failure rules, using the I3C object to build requests and guard the bus.
        /// </summary>
        public bool ReadGenericRegisterSecventialI3C(SerialCommunication SC, I3C I3CStat, byte reg_address, int reg_len, ref uint val)
        {

            byte[] outBuffer = new byte[150];
            byte[] htonsData = new byte[150];
            byte[] outBufferRegValues = new byte[reg_len];

            if (I3CStat.GetState() != I3C.ST_IDLE)
            {
                Log("Invalid I3C State");
                return false;
            }

            int buflength = 0;
            int answBufLen = 0;

            val = 0;
            uint _val = 0;

            for (byte i = 0; i < reg_len; i++)
            {
                buflength = I3CStat.BuildReadRegister((byte)(reg_address + i), 1, ref outBuffer);
                I3CStat.SetState(I3C.ST_READ);
                answBufLen = SendReceiveDataSync(SC, outBuffer, buflength, ref htonsData);
                I3CStat.SetState(I3C.ST_IDLE);

                if (answBufLen > 0)
                {
                    outBufferRegValues[i] = htonsData[0];
                    _val = htonsData[0];
                    _val = _val << (8 * i);
                    val = val | _val;
                }
                else
                {
                    return false;
                }
            }

            if (answBufLen > 0)
                return true;

            return false;
        }
        /// <summary>
        /// Reads reg_len registers in one transfer straight into the caller's answContent.
        /// UnpackCommand requires that array to hold at least the reply frame length minus four.
        /// Success means a non-empty payload came back.
        /// </summary>
        public bool ReadGenericRegisters(SerialCommunication SC, I2C I2CStat, byte reg_address, int reg_len, ref byte[] answContent)
        {
            byte[] outBuffer = new byte[150];

            if (I2CStat.GetState() != I2C.ST_IDLE)
            {
                Console.WriteLine("Invalid I2C State");
                return false;
            }

            int buflength = 0;
            int answBufLen = 0;

            buflength = I2CStat.BuildReadRegister(reg_address, reg_len, ref outBuffer);
            I2CStat.SetState(I2C.ST_READ);
            answBufLen = SendReceiveDataSync(SC, outBuffer, buflength, ref answContent);
            I2CStat.SetState(I2C.ST_IDLE);

            if (answBufLen > 0)
                return true;

            return false;
        }
        /// <summary>
        /// Writes reg_value to reg_len registers from reg_address in one transfer. The reply
        /// payload goes to a scratch buffer, and the write counts as done only when that payload
        /// had at least one byte, the only case in which SendReceiveDataSync returns a positive
        /// value.
        /// </summary>
        public bool WriteGenericRegister(SerialCommunication SC, I2C I2CStat, byte reg_address, int reg_len, byte[] reg_value)
        {

            byte[] outBuffer = new byte[150];
            byte[] htonsData = new byte[150];

            if (I2CStat.GetState() != I2C.ST_IDLE)
            {
                Log("Invalid I2C State");
                return false;
            }

            int buflength = 0;
            int answBufLen = 0;


            //build and write val on register with ID written
            buflength = I2CStat.BuildWriteRegister(reg_address, reg_len, reg_value, ref outBuffer);
            I2CStat.SetState(I2C.ST_READ);
            answBufLen = SendReceiveDataSync(SC, outBuffer, buflength, ref htonsData);
            I2CStat.SetState(I2C.ST_IDLE);

            if (answBufLen > 0)
                return true;

            return false;

        }
        /// <summary>
        /// I3C twin of ReadGenericRegisters, with the same size rule for answContent.
        /// </summary>
        public bool ReadGenericRegistersI3C(SerialCommunication SC, I3C I3CStat, byte reg_address, int reg_len, ref byte[] answContent)
        {
            byte[] outBuffer = new byte[150];

            if (I3CStat.GetState() != I3C.ST_IDLE)
            {
                Console.WriteLine("Invalid I3C State");
                return false;
            }

            int buflength = 0;
            int answBufLen = 0;

            buflength = I3CStat.BuildReadRegister(reg_address, reg_len, ref outBuffer);
            I3CStat.SetState(I3C.ST_READ);
            answBufLen = SendReceiveDataSync(SC, outBuffer, buflength, ref answContent);
            I3CStat.SetState(I3C.ST_IDLE);

            if (answBufLen > 0)
                return true;

            return false;
        }
        /// <summary>
        /// I3C twin of WriteGenericRegister. The same non-empty-reply rule decides success.
        /// </summary>
        public bool WriteGenericRegisterI3C(SerialCommunication SC, I3C I3CStat, byte reg_address, int reg_len, byte[] reg_value)
        {

            byte[] outBuffer = new byte[150];
            byte[] htonsData = new byte[150];

            if (I3CStat.GetState() != I3C.ST_IDLE)
            {
                Log("Invalid I3C State");
                return false;
            }

            int buflength = 0;
            int answBufLen = 0;


            //build and write val on register with ID written
            buflength = I3CStat.BuildWriteRegister(reg_address, reg_len, reg_value, ref outBuffer);
            I3CStat.SetState(I3C.ST_READ);
            answBufLen = SendReceiveDataSync(SC, outBuffer, buflength, ref htonsData);
            I3CStat.SetState(I3C.ST_IDLE);

            if (answBufLen > 0)
                return true;

            return false;

        }
        /// <summary>
        /// Sends buffer_len bytes of buffer_value under the given command byte through the I3C
        /// request builder and ignores the reply content. SetDynamicAddressLowSpeed uses it for
        /// both of its setup steps.
        /// </summary>
        public bool WriteGenericBufferI3C(SerialCommunication SC, I3C I3CStat, byte ccc_command, int buffer_len, byte[] buffer_value)
        {
            byte[] outBuffer = new byte[150];
            byte[] htonsData = new byte[150];

            if (I3CStat.GetState() != I3C.ST_IDLE)
            {
                Log("Invalid I3C State");
                return false;
            }

            int buflength = 0;
            int answBufLen = 0;


            buflength = I3CStat.BuildWriteBuffer(ccc_command, buffer_len, buffer_value, ref outBuffer);
            I3CStat.SetState(I3C.ST_READ);
            answBufLen = SendReceiveDataSync(SC, outBuffer, buflength, ref htonsData);
            I3CStat.SetState(I3C.ST_IDLE);

            if (answBufLen > 0)
                return true;

            return false;
        }
        /// <summary>
        /// Works like WriteGenericBufferI3C, but the reply payload lands in answContent and its
        /// length in answContentLen. answContentLen is set to -1 on any failure after the state
        /// check and is left as passed in on the early return.
        /// </summary>
        public bool ReadGenericBufferI3C(SerialCommunication SC, I3C I3CStat, byte ccc_command, int buffer_len, byte[] buffer_value, ref byte[] answContent, ref int answContentLen)
        {
            byte[] outBuffer = new byte[150];

            if (I3CStat.GetState() != I3C.ST_IDLE)
            {
                Log("Invalid I3C State");
                return false;
            }

            int buflength = 0;
            int answBufLen = 0;

            buflength = I3CStat.BuildWriteBuffer(ccc_command, buffer_len, buffer_value, ref outBuffer);
            I3CStat.SetState(I3C.ST_READ);
            answBufLen = SendReceiveDataSync(SC, outBuffer, buflength, ref answContent);
            I3CStat.SetState(I3C.ST_IDLE);

            answContentLen = -1;
            if (answBufLen > 0)
            {
                answContentLen = answBufLen;
                return true;
            }

            return false;
        }
        /// <summary>
        /// I2C twin of WriteGenericBufferI3C.
        /// </summary>
        public bool WriteGenericBufferI2C(SerialCommunication SC, I2C I2CStat, byte ccc_command, int buffer_len, byte[] buffer_value)
        {
            byte[] outBuffer = new byte[150];
            byte[] htonsData = new byte[150];

            if (I2CStat.GetState() != I2C.ST_IDLE)
            {
                Log("Invalid I2C State");
                return false;
            }

            int buflength = 0;
            int answBufLen = 0;


            buflength = I2CStat.BuildWriteBuffer(ccc_command, buffer_len, buffer_value, ref outBuffer);
            I2CStat.SetState(I2C.ST_READ);
            answBufLen = SendReceiveDataSync(SC, outBuffer, buflength, ref htonsData);
            I2CStat.SetState(I2C.ST_IDLE);

            if (answBufLen > 0)
                return true;

            return false;
        }
        /// <summary>
        /// Variant that returns the reply. answContent is passed by value, yet the reply bytes
        /// reach the caller's array because UnpackCommand writes into its elements and nothing on
        /// this path rebinds the reference. recv_len gets the payload length, or -1 on any failure
        /// after the state check.
        /// </summary>
        public bool WriteGenericBufferI3CEx(SerialCommunication SC, I3C I3CStat, byte ccc_command, int buffer_len, byte[] buffer_value, byte[] answContent, ref int recv_len)
        {
            byte[] buffer = new byte[150];

            if (I3CStat.GetState() != I3C.ST_IDLE)
            {
                Console.WriteLine("Invalid I2C State");
                return false;
            }

            int buflength = 0;

            buflength = I3CStat.BuildWriteBuffer(ccc_command, buffer_len, buffer_value, ref buffer);
            I3CStat.SetState(I3C.ST_READ);
            recv_len = SendReceiveDataSync(SC, buffer, buflength, ref answContent);
            I3CStat.SetState(I3C.ST_IDLE);

            if (recv_len > 0)
                return true;

            return false;
        }
        /// <summary>
        /// I2C twin of WriteGenericBufferI3CEx. ReadSRAM and WriteSRAM use both, choosing the
        /// command byte by bus.
        /// </summary>
        public bool WriteGenericBufferI2CEx(SerialCommunication SC, I2C I2CStat, byte ccc_command, int buffer_len, byte[] buffer_value, byte[] answContent, ref int recv_len)
        {
            byte[] buffer = new byte[150];

            if (I2CStat.GetState() != I2C.ST_IDLE)
            {
                Console.WriteLine("Invalid I2C State");
                return false;
            }

            int buflength = 0;

            buflength = I2CStat.BuildWriteBuffer(ccc_command, buffer_len, buffer_value, ref buffer);
            I2CStat.SetState(I2C.ST_READ);
            recv_len = SendReceiveDataSync(SC, buffer, buflength, ref answContent);
            I2CStat.SetState(I2C.ST_IDLE);

            if (recv_len > 0)
                return true;

            return false;
        }

        /// <summary>
        /// Reads reg_len registers in one transfer and folds the whole payload big-endian into val,
        /// last byte lowest. This is the opposite order from ReadGenericRegisterSecvential: a reply
        /// of 0x12, 0x34 gives 0x1234. The payload length, not reg_len, decides how many bytes are
        /// folded. More than four bytes do not fit: the fifth from the end is shifted by 32, which
        /// C# reduces to 0.
        /// </summary>
        public bool ReadGenericRegister(SerialCommunication SC, I2C I2CStat, byte reg_address, int reg_len, ref uint val)
        {
            byte[] outBuffer = new byte[150];
            byte[] htonsData = new byte[150];

            if (I2CStat.GetState() != I2C.ST_IDLE)
            {
                Log("Invalid I2C State");
                return false;
            }

            int buflength = 0;
            int answBufLen = 0;

            uint _val = 0;
            val = 0;

            buflength = I2CStat.BuildReadRegister(reg_address, reg_len, ref outBuffer);
            I2CStat.SetState(I2C.ST_READ);
            answBufLen = SendReceiveDataSync(SC, outBuffer, buflength, ref htonsData);
            I2CStat.SetState(I2C.ST_IDLE);

            if (answBufLen > 0)
            {
                for (int i = 0; i < answBufLen; i++)
                {
                    _val = htonsData[answBufLen - i - 1];
                    _val = _val << (8 * i);
                    val = val | _val;
                }
            }
            else
            {
                return false;
            }

            if (answBufLen > 0)
                return true;

            return false;
        }
        /// <summary>
        /// I3C twin of ReadGenericRegister, with the same big-endian folding.
        /// ReadTemperatureRegisterI3C, WriteBit, ReadBit and the bit-group helpers use it for I3C
        /// sensors.
        /// </summary>
        public bool ReadGenericRegisterI3C(SerialCommunication SC, I3C I3CStat, byte reg_address, int reg_len, ref uint val)
        {

            byte[] outBuffer = new byte[150];
            byte[] htonsData = new byte[150];

            if (I3CStat.GetState() != I3C.ST_IDLE)
            {
                Log("Invalid I3C State");
                return false;
            }

            int buflength = 0;
            int answBufLen = 0;


            uint _val = 0;
            val = 0;

            buflength = I3CStat.BuildReadRegister(reg_address, reg_len, ref outBuffer);
            I3CStat.SetState(I3C.ST_READ);
            answBufLen = SendReceiveDataSync(SC, outBuffer, buflength, ref htonsData);
            I3CStat.SetState(I3C.ST_IDLE);

            if (answBufLen > 0)
            {
                for (int i = 0; i < answBufLen; i++)
                {
                    _val = htonsData[answBufLen - i - 1];
                    _val = _val << (8 * i);
                    val = val | _val;
                }
            }
            else
            {
                return false;
            }

            if (answBufLen > 0)
                return true;

            return false;
        }
        /// <summary>
        /// Reads reg_len registers and copies the whole payload into val, which must be at least as
        /// long as that payload. val_len is set only on success.
        /// </summary>
        public bool ReadGenericBuffer(SerialCommunication SC, I2C I2CStat, byte reg_address, int reg_len, ref byte[] val, ref int val_len)
        {
            byte[] outBuffer = new byte[150];
            byte[] htonsData = new byte[150];

            if (I2CStat.GetState() != I2C.ST_IDLE)
            {
                Log("Invalid I2C State");
                return false;
            }

            int buflength = 0;
            int answBufLen = 0;


            buflength = I2CStat.BuildReadRegister(reg_address, reg_len, ref outBuffer);
            I2CStat.SetState(I2C.ST_READ);
            answBufLen = SendReceiveDataSync(SC, outBuffer, buflength, ref htonsData);
            I2CStat.SetState(I2C.ST_IDLE);

            if (answBufLen > 0)
            {
                for (int i = 0; i < answBufLen; i++)
                {
                    val[i] = htonsData[i];
                }
                val_len = answBufLen;
            }
            else
            {
                return false;
            }

            if (answBufLen > 0)
                return true;

            return false;
        }
        /// <summary>
        /// I3C overload that shares its name with the command-based ReadGenericBufferI3C above, but
        /// builds a register read rather than a command buffer.
        /// </summary>
        public bool ReadGenericBufferI3C(SerialCommunication SC, I3C I3CStat, byte reg_address, int reg_len, ref byte[] val, ref int val_len)
        {

            byte[] outBuffer = new byte[150];
            byte[] htonsData = new byte[150];

            if (I3CStat.GetState() != I3C.ST_IDLE)
            {
                Log("Invalid I3C State");
                return false;
            }

            int buflength = 0;
            int answBufLen = 0;


            buflength = I3CStat.BuildReadRegister(reg_address, reg_len, ref outBuffer);
            I3CStat.SetState(I3C.ST_READ);
            answBufLen = SendReceiveDataSync(SC, outBuffer, buflength, ref htonsData);
            I3CStat.SetState(I3C.ST_IDLE);

            if (answBufLen > 0)
            {
                for (int i = 0; i < answBufLen; i++)
                {
                    val[i] = htonsData[i];
                }
                val_len = answBufLen;
            }
            else
            {
                return false;
            }

            if (answBufLen > 0)
                return true;

            return false;
        }
        /// <summary>
        /// Initializes the I3C bus through the board, then gives the sensor its dynamic address, in
        /// two WriteGenericBufferI3C calls. If the first call fails, the second is not made.
        /// </summary>
        public bool SetDynamicAddressLowSpeed(SerialCommunication SC, I3C I3CStat, SensorDevice sensor)
        {

            long SCLI3CFrequency = 400000;    /*!< Frequency of I3C SCL line in open-drain mode. */

            long SCLI3CFrequencyPP = 1000000;  /*!< Frequency of I3C SCL line in push-pull mode for Main Controller. */

            long UnknownConst2 = 4000000;

            byte[] outBuffer = new byte[150];
            byte[] htonsData = new byte[150];
            int offset = 0;

            // Each frequency is stored as a 32-bit big-endian value, most significant byte first.
            // For example, 400000 is 0x00061A80, so bytes 0 to 3 become 00 06 1A 80.
            outBuffer[(0 * 4) + 3] = (byte)((SCLI3CFrequency >> (8 * 0)) & 0xFF);
            outBuffer[(0 * 4) + 2] = (byte)((SCLI3CFrequency >> (8 * 1)) & 0xFF);
            outBuffer[(0 * 4) + 1] = (byte)((SCLI3CFrequency >> (8 * 2)) & 0xFF);
            outBuffer[(0 * 4) + 0] = (byte)((SCLI3CFrequency >> (8 * 3)) & 0xFF);
            offset += 4;

            // 1000000 is 0x000F4240 and goes into bytes 4 to 7 in the same order.
            outBuffer[(offset) + (0 * 4) + 3] = (byte)((SCLI3CFrequencyPP >> (8 * 0)) & 0xFF);
            outBuffer[(offset) + (0 * 4) + 2] = (byte)((SCLI3CFrequencyPP >> (8 * 1)) & 0xFF);
            outBuffer[(offset) + (0 * 4) + 1] = (byte)((SCLI3CFrequencyPP >> (8 * 2)) & 0xFF);
            outBuffer[(offset) + (0 * 4) + 0] = (byte)((SCLI3CFrequencyPP >> (8 * 3)) & 0xFF);
            offset += 4;

            // 4000000 is 0x003D0900 and goes into bytes 8 to 11.
            outBuffer[(offset) + (0 * 4) + 3] = (byte)((UnknownConst2 >> (8 * 0)) & 0xFF);
            outBuffer[(offset) + (0 * 4) + 2] = (byte)((UnknownConst2 >> (8 * 1)) & 0xFF);
            outBuffer[(offset) + (0 * 4) + 1] = (byte)((UnknownConst2 >> (8 * 2)) & 0xFF);
            outBuffer[(offset) + (0 * 4) + 0] = (byte)((UnknownConst2 >> (8 * 3)) & 0xFF);

            offset += 4;

            // A single byte follows the three values, so offset is 13 when the payload is sent.
            outBuffer[(offset) + (0) + 0] = 1; //I3C_BROADCAST_ADDR
            offset += 1;




            // Command byte 0 carries the 13-byte setup. The state guard in WriteGenericBufferI3C
            // makes this fail at once if the I3C object is not idle.
            if (!WriteGenericBufferI3C(SC, I3CStat, 0 /*CMD_INIT_I3C;*/, offset, outBuffer))
            {
                ConsoleLog.Log("Error IO I3c");
                return false;
            }

            // A fresh zeroed buffer, so none of the setup bytes trail the two-byte address
            // payload.
            outBuffer = new byte[150];
            // The payload is the sensor's DeviceAddress truncated to a byte, followed by
            // DynamicI3CAddress.
            outBuffer[0] = (byte)sensor.DeviceAddress;
            outBuffer[1] = sensor.DynamicI3CAddress;
            offset = 1 + 1;

            if (!WriteGenericBufferI3C(SC, I3CStat, 7, /*CCC_WRITE_ASSIGNADDR*/ offset, outBuffer))
            {
                ConsoleLog.Log("Failed to initialize I3C");
                return false;
            }

            return true;
        }

        #endregion

        #region RW Sensor Events Hooks

        /// <summary>
        /// Reads two temperature bytes in two separate reads, low first, and combines them as low +
        /// high * 256 with no unit conversion. For example, low 0x34 and high 0x12 give 4660.
        /// ReadTemperatureResponse is raised with that raw value and the I2C object's Address only
        /// after both reads succeed.
        /// </summary>
        public bool ReadTemperatureSimple(SerialCommunication SC, I2C I2CStat, ref uint temp)
        {

            byte[] outBuffer = new byte[150];
            byte[] htonsData = new byte[150];


            if (I2CStat.GetState() != I2C.ST_IDLE)
            {
                Log("Invalid I2C State");
                return false;
            }

            // The initial 4 is replaced by the builder's length before it is first used.
            int buflength = 4;
            uint _temp = 0;

            buflength = I2CStat.BuildReadTempLPS22HH_TMP_L(ref outBuffer);
            I2CStat.SetState(I2C.ST_READ);
            int answBufLen_0 = SendReceiveDataSync(SC, outBuffer, buflength, ref htonsData);
            I2CStat.SetState(I2C.ST_IDLE);

            if (answBufLen_0 > 0)
            {
                _temp = htonsData[0];
            }
            else
            {
                return false;
            }

            buflength = I2CStat.BuildReadTempLPS22HH_TMP_H(ref outBuffer);
            I2CStat.SetState(I2C.ST_READ);
            int answBufLen = SendReceiveDataSync(SC, outBuffer, buflength, ref htonsData);
            I2CStat.SetState(I2C.ST_IDLE);


            if (answBufLen > 0)
            {
                _temp += (uint)htonsData[0] * (256);
            }
            else
            {
                return false;
            }

            temp = _temp;

            OnReadTemperatureResponse(new TemperatureData(_temp, I2CStat.Address));
            return true;
        }
        /// <summary>
        /// I3C twin of ReadTemperatureSimple, with the same order, combination and event.
        /// </summary>
        public bool ReadTemperatureSimpleI3C(SerialCommunication SC, I3C I3CStat, ref uint temp)
        {

            byte[] outBuffer = new byte[150];
            byte[] htonsData = new byte[150];


            if (I3CStat.GetState() != I3C.ST_IDLE)
            {
                Log("Invalid I3C State");
                return false;
            }

            int buflength = 4;
            uint _temp = 0;

            buflength = I3CStat.BuildReadTempLPS22HH_TMP_L(ref outBuffer);
            I3CStat.SetState(I3C.ST_READ);
            int answBufLen_0 = SendReceiveDataSync(SC, outBuffer, buflength, ref htonsData);
            I3CStat.SetState(I3C.ST_IDLE);


            if (answBufLen_0 > 0)
            {
                _temp = htonsData[0];
            }
            else
            {
                return false;
            }

            buflength = I3CStat.BuildReadTempLPS22HH_TMP_H(ref outBuffer);
            I3CStat.SetState(I3C.ST_READ);
            int answBufLen = SendReceiveDataSync(SC, outBuffer, buflength, ref htonsData);
            I3CStat.SetState(I3C.ST_IDLE);


            if (answBufLen > 0)
            {
                _temp += (uint)htonsData[0] * (256);
            }
            else
            {
                return false;
            }
            temp = _temp;
            OnReadTemperatureResponse(new TemperatureData(_temp, I3CStat.Address));
            return true;

        }
        /// <summary>
        /// Reads the register that getTemperatureRegister describes, using its address and
        /// bytes_count, through ReadGenericRegister, so a multi-byte value is assembled big-endian.
        /// Without such a register it returns false and sends nothing. The event is raised and temp
        /// is set only on success.
        /// </summary>
        public bool ReadTemperatureRegister(SerialCommunication SC, I2C I2CStat, SensorDevice sensor, ref uint temp)
        {
            uint _temp = 0;

            if (sensor.getTemperatureRegister() != null)
            {
                if (!ReadGenericRegister(SC, I2CStat, sensor.getTemperatureRegister().address, sensor.getTemperatureRegister().bytes_count, ref _temp))
                {
                    return false;
                }

                Log("TEMP REGISTER : " + _temp);

                OnReadTemperatureResponse(new TemperatureData(_temp, I2CStat.Address));
                temp = _temp;
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// I3C twin of ReadTemperatureRegister. Here the value is logged even when the read failed,
        /// while the event and temp still require success.
        /// </summary>
        public bool ReadTemperatureRegisterI3C(SerialCommunication SC, I3C I3CStat, SensorDevice sensor, ref uint temp)
        {
            uint _temp = 0;
            if (sensor.getTemperatureRegister() != null)
            {
                bool retVal = ReadGenericRegisterI3C(SC, I3CStat, sensor.getTemperatureRegister().address, sensor.getTemperatureRegister().bytes_count, ref _temp);
                Log("TEMP REGISTER : " + _temp);
                if(retVal == true)
                {
                    OnReadTemperatureResponse(new TemperatureData(_temp, I3CStat.Address));
                    temp = _temp;
                }
                else
                {
                    return false;
                }
                
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Follows the same pattern for getConfigurationRegister but raises no event. The value
        /// goes only to conf.
        /// </summary>
        public bool ReadConfigurationRegister(SerialCommunication SC, I2C I2CStat, SensorDevice sensor, ref uint conf)
        {
            uint _conf = 0;

            if (sensor.getConfigurationRegister() != null)
            {
                if (!ReadGenericRegister(SC, I2CStat, sensor.getConfigurationRegister().address, sensor.getConfigurationRegister().bytes_count, ref _conf))
                {
                    return false;
                }
                Log("TEMP REGISTER : " + _conf);
                conf = _conf;
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Full measurement sequence: two configuration writes built by the I2C object, then the
        /// low and high reads as in ReadTemperatureSimple. The idle check runs only once, at the
        /// top. Each step puts the state back to ST_IDLE before the next request is built.
        /// </summary>
        public bool ReadTemperature(SerialCommunication SC, I2C I2CStat, ref uint temp)
        {

            byte[] outBuffer = new byte[150];
            byte[] htonsData = new byte[150];


            if (I2CStat.GetState() != I2C.ST_IDLE)
            {
                Log("Invalid I2C State");
                return false;
            }

            int buflength = 4;
            uint _temp = 0;

            // ST_WRITE is set only around these configuration writes. Only a negative result counts
            // as failure, so a zero-length reply still continues to the reads.
            buflength = I2CStat.BuildSet0FREQUENCYLPS22HH(ref outBuffer);
            I2CStat.SetState(I2C.ST_WRITE);
            int answBufLen_0 = SendReceiveDataSync(SC, outBuffer, buflength, ref htonsData);
            I2CStat.SetState(I2C.ST_IDLE);


            if (answBufLen_0 < 0)
            {
                return false;
            }
            buflength = I2CStat.BuildConvertOneShotLPS22HH(ref outBuffer);
            I2CStat.SetState(I2C.ST_WRITE);
            int answBufLen_1 = SendReceiveDataSync(SC, outBuffer, buflength, ref htonsData);
            I2CStat.SetState(I2C.ST_IDLE);

            if (answBufLen_1 < 0)
            {
                return false;
            }

            buflength = I2CStat.BuildReadTempLPS22HH_TMP_L(ref outBuffer);
            I2CStat.SetState(I2C.ST_READ);
            int answBufLen = SendReceiveDataSync(SC, outBuffer, buflength, ref htonsData);
            I2CStat.SetState(I2C.ST_IDLE);

            if (answBufLen > 0)
            {
                _temp = htonsData[0];
            }
            else
            {
                return false;
            }

            buflength = I2CStat.BuildReadTempLPS22HH_TMP_H(ref outBuffer);
            I2CStat.SetState(I2C.ST_READ);
            int answBufLen2 = SendReceiveDataSync(SC, outBuffer, buflength, ref htonsData);
            I2CStat.SetState(I2C.ST_IDLE);

            if (answBufLen2 > 0)
            {
                _temp += (uint)htonsData[0] * (256);
            }
            else
            {
                return false;
            }

            temp = _temp;

            OnReadTemperatureResponse(new TemperatureData(_temp, I2CStat.Address));
            return true;
        }
        /// <summary>
        /// I3C twin of ReadTemperature, with the same write, read and acceptance rules.
        /// </summary>
        public bool ReadTemperatureI3C(SerialCommunication SC, I3C I3CStat, ref uint temp)
        {

            byte[] outBuffer = new byte[150];
            byte[] htonsData = new byte[150];


            if (I3CStat.GetState() != I3C.ST_IDLE)
            {
                Log("Invalid I3C State");
                return false;
            }

            int buflength = 4;
            uint _temp = 0;

            buflength = I3CStat.BuildSet0FREQUENCYLPS22HH(ref outBuffer);
            I3CStat.SetState(I3C.ST_WRITE);
            int answBufLen_0 = SendReceiveDataSync(SC, outBuffer, buflength, ref htonsData);
            I3CStat.SetState(I3C.ST_IDLE);


            if (answBufLen_0 < 0)
            {
                return false;
            }

            buflength = I3CStat.BuildConvertOneShotLPS22HH(ref outBuffer);
            I3CStat.SetState(I3C.ST_WRITE);
            int answBufLen_1 = SendReceiveDataSync(SC, outBuffer, buflength, ref htonsData);
            I3CStat.SetState(I3C.ST_IDLE);

            if (answBufLen_1 < 0)
            {
                return false;
            }

            buflength = I3CStat.BuildReadTempLPS22HH_TMP_L(ref outBuffer);
            I3CStat.SetState(I3C.ST_READ);
            int answBufLen = SendReceiveDataSync(SC, outBuffer, buflength, ref htonsData);
            I3CStat.SetState(I3C.ST_IDLE);


            if (answBufLen > 0)
            {
                _temp = htonsData[0];
            }
            else
            {
                return false;
            }

            buflength = I3CStat.BuildReadTempLPS22HH_TMP_H(ref outBuffer);
            I3CStat.SetState(I3C.ST_READ);
            int answBufLen2 = SendReceiveDataSync(SC, outBuffer, buflength, ref htonsData);
            I3CStat.SetState(I3C.ST_IDLE);


            if (answBufLen2 > 0)
            {
                _temp += (uint)htonsData[0] * (256);
            }
            else
            {
                return false;
            }
            temp = _temp;
            OnReadTemperatureResponse(new TemperatureData(_temp, I3CStat.Address));
            return true;

        }

        #endregion

        #region Invoke Events
        /// <summary>
        /// Events are raised synchronously on the thread that ran the transfer. With no
        /// subscribers, the null-conditional call does nothing.
        /// </summary>
        protected virtual void OnCommandResponse(AnswData data)
        {
            CommandResponse?.Invoke(this, data);
        }
        protected virtual void OnCommandResponseI3C(AnswData data)
        {
            I3CCommandResponse?.Invoke(this, data);
        }
        protected virtual void OnReadTemperatureResponse(TemperatureData data)
        {
            ReadTemperatureResponse?.Invoke(this, data);
        }
        protected virtual void OnReadConfigurationResponse(ConfigurationData data)
        {
            ReadConfigurationResponse?.Invoke(this, data);
        }
        /// <summary>
        /// Internal rather than protected, so other classes in the assembly can raise
        /// ASYNCTempAlertEvent through this object.
        /// </summary>
        virtual internal void OnAsyncTempevent(AlertData data)
        {
            ASYNCTempAlertEvent?.Invoke(this, data);
        }
        #endregion

        #region Pack/Unpack

        /// <summary>
        /// Pack commands in Custom command packet
        /// </summary>
        /// <param name="data">Data to transmit in packet</param>
        /// <param name="datalength">Data length</param>
        /// <param name="packedMessage">Result</param>
        /// <returns>ErrorStatus if returned value is negative</returns>
        public static int PackCommand(byte[] data, int datalength, ref byte[] packedMessage)
        {
            // Frame layout: 0x61, a length byte equal to datalength + 2, the payload, then the CRC
            // low byte and high byte. The CRC covers the header and payload only. For example,
            // datalength 3 gives length byte 5, a CRC over bytes 0 to 4 stored in bytes 5 and 6,
            // and a return of 7. The length byte keeps only the low eight bits, so a datalength
            // above 253 wraps it.
            int packetLength = 0;
            packetLength = datalength + 2;

            // Zero length is rejected with -1 before anything is written to packedMessage.
            if (datalength == 0)
            {
                //Error in parameters
                return -1;
            }
            if (data.Length < datalength)
            {
                Console.WriteLine("(ERROR) Wrong packet array length");
            }
            packedMessage[0] = 0x61;
            packedMessage[1] = (byte)packetLength;

            for (int i = 0; i < (datalength); i++)
            {
                packedMessage[2 + i] = data[i];
            }

            ushort crc = 0xFFFF;
            for (int i = 0; i < packetLength; i++)
                AddMCRC(packedMessage[i], ref crc);

            // The low byte goes first, at packetLength, which is the order UnpackCommand's
            // zero-remainder check expects.
            packedMessage[packetLength + 1] = (byte)(crc >> 8);
            packedMessage[packetLength + 0] = (byte)(crc & 0xff);


            return (packetLength + 2);
        }

        /// <summary>
        /// Unpack   command, verify CRC16 and remove protocol components
        /// </summary>
        /// <param name="packedMessage">Packet</param>
        /// <param name="len">Packet Length</param>
        /// <param name="command">Unpacked data</param>
        /// <param name="commandType">Command type of the packet</param>
        /// <param name="boardError">Set when the board reports an error</param>
        /// <returns>Unpacked data length, or -1 on error</returns>
        public static int UnpackCommand(byte[] packedMessage, int len, ref byte[] command, ref byte commandType, ref bool boardError)
        {

            // Expected frame: header byte, length byte, type byte, payload, then two CRC bytes.
            // Five bytes is therefore the smallest frame, and its payload is empty.
            if (len < 5)
            {
                ErrMsg = "Invalid Packet len. Cannot unpack.";
                return -1;
            }


            // The caller's buffer must hold len - 4 bytes, one more than the len - 5 payload bytes
            // actually copied.
            if (command.Length < len - 4)
            {
                Console.WriteLine("Invalid answer buffer length!");
                ErrMsg = "Invalid answer buffer length!";
                return -1;
            }

            // Running CRC-16/MODBUS over the whole frame, including its stored CRC sent low byte
            // first, leaves 0 for an intact frame, so no separate comparison is needed.
            ushort crc = 0xFFFF;
            for (int i = 0; i < len; i++)
            {
                AddMCRC(packedMessage[i], ref crc);
            }

            if (crc != 0x0)
            {
                Console.WriteLine("Invalid CRC message received !");//message lost in transmission ?
                ErrMsg = "Invalid CRC message received !";
                return -1;
            }

            // The type byte sits at index 2. Bit 0x80 flags a board-side error, and the full byte,
            // flag included, is returned to the caller.
            commandType = packedMessage[2];
            boardError = false;
            if ((commandType & 0x80) == 0x80) boardError = true;

            // Copies len - 5 bytes starting at index 3. For example, len 8 copies bytes 3, 4 and 5
            // and skips the CRC at 6 and 7.
            for (int i = 0; i < (len - 4) - 1; i++)
            {
                command[i] = packedMessage[i + 1 + 1 + 1];
            }


            // Success also overwrites the shared ErrMsg, so any earlier text is gone after a good
            // reply.
            ErrMsg = "No Error";
            return (len - 4 - 1);
        }

        /// <summary>
        /// Calculates MODBUS CRC16 from input byte & mcrc
        /// </summary>
        /// <param name="CB">New byte of paket</param>
        /// <param name="MCRC">Calculated CRC for last few packets</param>
        private static void AddMCRC(byte CB, ref ushort MCRC)
        {
            // One byte step of CRC-16/MODBUS: XOR the byte into the low end, then eight times
            // shift right and XOR with the reflected polynomial 0xA001 when the bit shifted out
            // was 1. Callers start from 0xFFFF and call it once per byte, in order.
            byte shiftcounter;
            ushort _crc16 = 0xA001;
            ushort _addvar;

            _addvar = CB;

            MCRC ^= _addvar;
            for (shiftcounter = 0; shiftcounter < 8; shiftcounter++)
            {
                byte LSB = (byte)(MCRC % 2);
                MCRC >>= 1;
                if (LSB > 0)
                    MCRC ^= _crc16;

            }

        }

        /// <summary>
        /// The SerialCommunicationPostCalls members are explicit no-ops, so callbacks made on this
        /// object through the interface have no effect. UI output here goes through SC.SCUI
        /// instead.
        /// </summary>
        void SerialCommunicationPostCalls.UpdateConnectState(bool connectState)
        {
        }

        void SerialCommunicationPostCalls.UpdateAsyncCommand(byte[] buffer, int len)
        {
        }

        void SerialCommunicationPostCalls.UpdateCommandAnswer(byte[] buffer, int len)
        {
        }

        void SerialCommunicationPostCalls.UpdateCommandAnswer(string buffer)
        {
        }

        void SerialCommunicationPostCalls.UpdateCommandAnswer(string buffer, int len)
        {
        }
        #endregion

        #region Bit manipulation

        /// <summary>
        /// Writes one bit with WriteBit, reads it back with ReadBit and prints both values to the
        /// console. Neither step's outcome is returned.
        /// </summary>
        public void SwitchBit(SerialCommunication SC, SensorDevice sensor, I2C I2CStat, I3C I3CStat, byte reg_addr, byte bitpos, bool bitvalbool)
        {
            WriteBit(SC, sensor, I2CStat, I3CStat, reg_addr, bitpos, bitvalbool);

            bool retval = false;
            ReadBit(SC, sensor, I2CStat, I3CStat, reg_addr, bitpos, ref retval);

            Console.WriteLine("WR : {0}:{1}", bitvalbool, retval);
        }
        /// <summary>
        /// Same as SwitchBit, but the read-back value also comes back through retval. retval stays
        /// unchanged when the sensor is null or its mode matches neither bus.
        /// </summary>
        public void SwitchBitEx(SerialCommunication SC, SensorDevice sensor, I2C I2CStat, I3C I3CStat, byte reg_addr, byte bitpos, bool bitvalbool, ref bool retval)
        {
            WriteBit(SC, sensor, I2CStat, I3CStat, reg_addr, bitpos, bitvalbool);
            ReadBit(SC, sensor, I2CStat, I3CStat, reg_addr, bitpos, ref retval);

            Console.WriteLine("WR : {0}:{1}", bitvalbool, retval);
        }
        /// <summary>
        /// Only a bitval of 1 sets the bit. Any other value clears it.
        /// </summary>
        public void SwitchBitEx(SerialCommunication SC, SensorDevice sensor, I2C I2CStat, I3C I3CStat, byte reg_addr, byte bitpos, int bitval)
        {
            bool boolval = bitval == 1;
            WriteBit(SC, sensor, I2CStat, I3CStat, reg_addr, bitpos, boolval);


            bool retbool = false;
            ReadBit(SC, sensor, I2CStat, I3CStat, reg_addr, bitpos, ref retbool);
            bitval = retbool == true ? 1 : 0;

        }
        /// <summary>
        /// Sets or clears bit bitpos of a one-byte register and reports no outcome. It does nothing
        /// when sensor is null or when its communicationMode is neither I2C nor I3C.
        /// </summary>
        public void WriteBit(SerialCommunication SC, SensorDevice sensor, I2C I2CStat, I3C I3CStat, byte reg_addr, byte bitpos, bool bitvalbool)
        {
            uint val = 0;
            byte[] reg_val = new byte[150];
            byte bitval = 0;
            if (bitvalbool)
            {
                bitval = 1;
            }

            // Mask for the bit, so bitpos 3 gives 0x08. For bitpos 8 through 31 the byte cast
            // yields 0, so the register is written back unchanged.
            byte bit_val = (byte)(1 << bitpos);
            byte temp_val = 0;

            if (sensor != null)
            {
                switch (sensor.communicationMode)
                {
                    case SensorDevice.MODE_SELECT_I2C:
                        // This is a read-modify-write, so other bits in the register are kept. If
                        // the read fails, nothing is written.
                        if (!ReadGenericRegister(SC, I2CStat, reg_addr, 1, ref val))
                        {
                            return;
                        }
                        temp_val = (byte)val;
                        // For example, register 0xF0 with bitpos 3 becomes 0xF8 when setting and
                        // stays 0xF0 when clearing.
                        if (bitval == 1)
                        {
                            reg_val[0] = (byte)(temp_val | bit_val); //set bit
                        }
                        if (bitval == 0)
                        {
                            reg_val[0] = (byte)(temp_val & ~bit_val); //clear bit
                        }

                        WriteGenericRegister(SC, I2CStat, reg_addr, 1, reg_val);

                        return;
                    case SensorDevice.MODE_SELECT_I3C:
                        // The I3C path repeats the same read-modify-write through the I3C helpers,
                        // again writing nothing if the read fails.
                        if (!ReadGenericRegisterI3C(SC, I3CStat, reg_addr, 1, ref val))
                        {
                            return;
                        }
                        temp_val = (byte)val;
                        if (bitval == 1)
                        {
                            reg_val[0] = (byte)(temp_val | bit_val); //set bit
                        }
                        if (bitval == 0)
                        {
                            reg_val[0] = (byte)(temp_val & ~bit_val); //clear bit
                        }

                        WriteGenericRegisterI3C(SC, I3CStat, reg_addr, 1, reg_val);
                        break;
                }

            }
        }
        /// <summary>
        /// Extracts one bit of a one-byte register into bitvalbool as ((value &amp; mask) &gt;&gt;
        /// bitpos) == 1. If the register read fails, val stays 0 and false is reported. A null
        /// sensor or an unmatched mode leaves bitvalbool untouched.
        /// </summary>
        public void ReadBit(SerialCommunication SC, SensorDevice sensor, I2C I2CStat, I3C I3CStat, byte reg_addr, byte bitpos, ref bool bitvalbool)
        {
            uint val = 0;
            byte[] reg_val = new byte[150];
            byte bit_val = (byte)(1 << bitpos);
            byte bitval = 0;

            if (sensor != null)
            {
                switch (sensor.communicationMode)
                {
                    case SensorDevice.MODE_SELECT_I2C:
                        ReadGenericRegister(SC, I2CStat, reg_addr, 1, ref val);
                        bitval = (byte)val;
                        bitval = (byte)(bitval & bit_val);
                        bitval = (byte)(bitval >> bitpos);
                        bitvalbool = bitval == 1;

                        return;
                    case SensorDevice.MODE_SELECT_I3C:
                        ReadGenericRegisterI3C(SC, I3CStat, reg_addr, 1, ref val);
                        bitval = (byte)val;
                        bitval = (byte)(bitval & bit_val);
                        bitval = (byte)(bitval >> bitpos);
                        bitvalbool = bitval == 1;
                        break;
                }
            }
        }
        /// <summary>
        /// Writes a bit group with SetBitGroup, reads the group back and returns the read-back
        /// status. The write's own result is not returned.
        /// </summary>
        public bool SetBitGroupEx(SerialCommunication SC, SensorDevice sensor, I2C I2CStat, I3C I3CStat, byte reg_addr, byte bitpos_s, byte bitpos_e, byte outval, ref byte retval)
        {
            SetBitGroup(SC,sensor,I2CStat,I3CStat,reg_addr,bitpos_s,bitpos_e,outval);

            var res = ReadBitGroup(SC, sensor, I2CStat, I3CStat, reg_addr, bitpos_s, bitpos_e, ref retval);

            Console.WriteLine("WR Group: {0}:{1}", outval, retval);

            return res;
        }
        /// <summary>
        /// Replaces bits bitpos_s through bitpos_e of a one-byte register with outval by
        /// read-modify-write, keeping the other bits. Nothing is written if the read fails.
        /// </summary>
        public bool SetBitGroup(SerialCommunication SC, SensorDevice sensor, I2C I2CStat, I3C I3CStat, byte reg_addr, byte bitpos_s, byte bitpos_e, byte outval)
        {

            uint val = 0;
            if (sensor == null) return false;

            byte[] reg_val = new byte[150];
            // Builds bitpos_e - bitpos_s + 1 ones, then shifts them up to bitpos_s. For example, s
            // 2 and e 4 give 0x07, shifted to 0x1C. When bitpos_e is below bitpos_s the loop does
            // not run, and the mask is the single bit at bitpos_s.
            byte mask_val = 0x01;
            for (int i = bitpos_s; i < bitpos_e; i++)
            {
                mask_val <<= 1;
                mask_val |= 0x01;
            }
            mask_val <<= bitpos_s;
            // outval is aligned to bitpos_s and cut to the mask, so bits of outval that do not fit
            // are dropped. With mask 0x1C, outval 5 becomes 0x14, and a register value of 0xFF
            // then becomes 0xE3 | 0x14 = 0xF7.
            byte setval = (byte)((outval << bitpos_s) & 0xFF);

            //protect only the masked bits
            setval &= mask_val;

            byte temp_val = 0;

            if (sensor != null)
            {
                switch (sensor.communicationMode)
                {
                    case SensorDevice.MODE_SELECT_I2C:
                        if (!ReadGenericRegister(SC, I2CStat, reg_addr, 1, ref val))
                        {
                            return false;
                        }
                        temp_val = (byte)val;
                        // This clears the group's bits in the current value and keeps the rest
                        // before merging.
                        temp_val &= (byte)(~mask_val);
                        reg_val[0] = (byte)(setval | temp_val);

                        // Returns the write's success, which requires a non-empty reply payload
                        // like every helper here.
                        return WriteGenericRegister(SC, I2CStat, reg_addr, 1, reg_val);

                    case SensorDevice.MODE_SELECT_I3C:
                        if (!ReadGenericRegisterI3C(SC, I3CStat, reg_addr, 1, ref val))
                        {
                            return false;
                        }
                        temp_val = (byte)val;
                        temp_val &= (byte)(~mask_val);
                        reg_val[0] = (byte)(setval | temp_val);

                        return WriteGenericRegisterI3C(SC, I3CStat, reg_addr, 1, reg_val);
                }
            }
            // Reached when communicationMode matches neither case.
            return false;
        }
        /// <summary>
        /// Reads bits bitpos_s through bitpos_e using the same mask as SetBitGroup and returns them
        /// right-aligned in retval. For example, register 0xF7 with s 2 and e 4 gives (0xF7 &amp;
        /// 0x1C) &gt;&gt; 2 = 5. retval changes only on a successful read.
        /// </summary>
        public bool ReadBitGroup(SerialCommunication SC, SensorDevice sensor, I2C I2CStat, I3C I3CStat, byte reg_addr, byte bitpos_s, byte bitpos_e, ref byte retval)
        {
            uint val = 0;
            if (sensor == null) return false;

            byte[] reg_val = new byte[150];
            byte mask_val = 0x01;
            for (int i = bitpos_s; i < bitpos_e; i++)
            {
                mask_val <<= 1;
                mask_val |= 0x01;
            }
            mask_val <<= bitpos_s;
            byte bitval = 0;
            bool bStatus = false;
            if (sensor != null)
            {
                switch (sensor.communicationMode)
                {
                    case SensorDevice.MODE_SELECT_I2C:
                        bStatus = ReadGenericRegister(SC, I2CStat, reg_addr, 1, ref val);
                        if (!bStatus)
                        {
                            return false;
                        }
                        bitval = (byte)val;
                        bitval = (byte)(bitval & mask_val);
                        bitval = (byte)(bitval >> bitpos_s);
                        retval = bitval;

                        break;
                    case SensorDevice.MODE_SELECT_I3C:
                        bStatus = ReadGenericRegisterI3C(SC, I3CStat, reg_addr, 1, ref val);
                        if (!bStatus)
                        {
                            return false;
                        }
                        bitval = (byte)val;
                        bitval = (byte)(bitval & mask_val);
                        bitval = (byte)(bitval >> bitpos_s);
                        retval = bitval;

                        break;
                }
            }
            // bStatus is still false here when communicationMode matches neither case.
            return bStatus;
        }


        public bool ReadRTC(SerialCommunication SC, I3C I3CStat)
        {
            int answBufLen = 0;
            int bufferlen1 = 0;
            byte[] outBuffer = new byte[150];
            byte[] htonsData = new byte[150];


            outBuffer[0] = 0x00;

            if (answBufLen == 0)
            {
                ConsoleLog.Log("Error IO Read RTC_CLR");
                return false;
            }

            ConsoleLog.Log(Encoding.UTF8.GetString(htonsData));
            if (bufferlen1 <= 0)
            {
                ConsoleLog.Log("Error IO Read RTC_CLR (len 0 )");
                return false;
            }

            if (htonsData[bufferlen1 - 3 + 0] == 0x30)
            {//RTC_CLR = 0 inactive
                return false;
            }
            if (htonsData[bufferlen1 - 3 + 0] == 0x31)
            {//RTC_CLR = 1 active
                return true;
            }
            return false;

        }

        public bool WriteRTC(SerialCommunication SC, I3C I3CStat, bool val)
        {
            bool bStatus = false;
            byte[] outBuffer = new byte[150];


            outBuffer[0] = (byte)((val == true) ? 1 : 0);

            if (bStatus == false)
            {
                ConsoleLog.Log("Error IO Read RTC_CLR");
                return false;
            }

            return bStatus;
        }

        #endregion


        /// <summary>
        /// Reads up to 128 bytes of the sensor's SRAM, starting at _addr, into _recvArray, which
        /// must hold the capped length. Requests go out in at most two chunks of at most 64 bytes.
        /// Each request is a 3-byte payload: SRAMAddress, start address and count. Returns the
        /// number of bytes placed, or -1.
        /// </summary>
        internal int ReadSRAM(SerialCommunication SC, SensorDevice sensor, I2C I2CStat, I3C I3CStat, byte _addr, byte _readlen, byte[] _recvArray)
        {
            byte[] outBuffer = new byte[150];
            byte[] htonsData = new byte[150];
            byte[] htonsData2 = new byte[150];

            byte readlen = _readlen;
            byte addr = _addr;
            int buflenghtbytes_count = 3;
            int bufferlenIn = 0;
            bool bStatus = false;

            if (readlen > 128)
            {
                readlen = 128;
            }
            byte chunk1len;
            byte chunk2len;

            // For example, readlen 100 splits into 64 bytes from addr and 36 from addr + 64, while
            // readlen 40 gives a single chunk.
            if (readlen > 64)
            {
                chunk1len = 64;
                chunk2len = (byte)(readlen - 64);
            }
            else
            {
                chunk1len = readlen;
                chunk2len = 0;
            }


            outBuffer[0] = sensor.SRAMAddress;
            outBuffer[1] = addr; // SRAM Address
            outBuffer[2] = chunk1len; // How many Bytess



            switch (sensor.communicationMode)
            {
                case SensorDevice.MODE_SELECT_I2C:
                    // Commands 1 (I2C) and 3 (I3C) request an SRAM read. A failed transfer or a
                    // reply shorter than the count requested returns -1.
                    bStatus = WriteGenericBufferI2CEx(SC, I2CStat, 1, buflenghtbytes_count, outBuffer, htonsData, ref bufferlenIn);
                    break;
                case SensorDevice.MODE_SELECT_I3C:
                    bStatus = WriteGenericBufferI3CEx(SC, I3CStat, 3, buflenghtbytes_count, outBuffer, htonsData, ref bufferlenIn);
                    break;
            }
            if (!bStatus || bufferlenIn < chunk1len)
            {
                return -1;
            }
            // Only the requested count is copied. Any extra reply bytes are ignored.
            Array.Copy(htonsData, _recvArray, chunk1len);

            if (chunk2len > 0)
            {
                outBuffer[2] = chunk2len; // How many Bytess
                // The second request starts where the first ended. Its start address keeps only
                // the low eight bits.
                outBuffer[1] = (byte)(addr + chunk1len); // SRAM Address

                switch (sensor.communicationMode)
                {
                    case SensorDevice.MODE_SELECT_I2C:
                        bStatus = WriteGenericBufferI2CEx(SC, I2CStat, 1, buflenghtbytes_count, outBuffer, htonsData2, ref bufferlenIn);
                        break;
                    case SensorDevice.MODE_SELECT_I3C:
                        bStatus = WriteGenericBufferI3CEx(SC, I3CStat, 3, buflenghtbytes_count, outBuffer, htonsData2, ref bufferlenIn);
                        break;
                }
                if (!bStatus || bufferlenIn < chunk2len)
                {
                    return -1;
                }

                // The second chunk goes right after the first in _recvArray, at index chunk1len.
                Array.Copy(htonsData2, 0, _recvArray, chunk1len, chunk2len);

            }

            // Past the checks above, every byte requested after the cap has been received.
            return chunk1len + chunk2len;
        }

        /// <summary>
        /// Writes _dataArray to the sensor's SRAM at _addr in up to three requests of at most 50
        /// data bytes. Each request carries SRAMAddress, start address, count and the data. Every
        /// chunk is sent even if an earlier one fails, and the result is true only when every
        /// request that went out succeeded.
        /// </summary>
        internal bool WriteSRAM(SerialCommunication SC, SensorDevice sensor, I2C I2CStat, I3C I3CStat, byte _addr, byte _datalen, byte[] _dataArray)
        {
            bool bStatus = true;

            byte[] outBuffer = new byte[150];
            byte[] htonsData = new byte[150];

            int bufferlen1 = 0;

            int length = _datalen;
            byte chunk1len;
            byte chunk2len;
            byte chunk3len;
            int buflenghtbytes_count;

            // The length is cut so the write ends at SRAM offset 128. For example, _addr 100 with
            // _datalen 50 writes 28 bytes.
            if (_datalen > 128 - _addr)
                length = 128 - _addr;


            // For example, 120 bytes split into 50, 50 and 20, and the 128-byte maximum from
            // offset 0 splits into 50, 50 and 28.
            if (length > 50)
            {
                chunk1len = 50;
                chunk2len = (byte)(length - 50);
                if (chunk2len > 50)
                {
                    chunk3len = (byte)(chunk2len - 50);
                    chunk2len = 50;
                }
                else
                {
                    chunk3len = 0;
                }
            }
            else
            {
                chunk1len = (byte)(length);
                chunk2len = 0;
                chunk3len = 0;
            }



            // The payload length is the 3-byte header plus this chunk's data.
            buflenghtbytes_count = 3 + (chunk1len);
            outBuffer[0] = sensor.SRAMAddress;
            outBuffer[1] = _addr;
            outBuffer[2] = chunk1len;

            Array.Copy(_dataArray, 0, outBuffer, 3, chunk1len);

            switch (sensor.communicationMode)
            {
                case SensorDevice.MODE_SELECT_I2C:
                    // Command 2 on I2C and command 4 on I3C carry an SRAM write. The reply is read
                    // into htonsData and not used.
                    bStatus &= WriteGenericBufferI2CEx(SC, I2CStat, 2, buflenghtbytes_count, outBuffer, htonsData, ref bufferlen1);
                    break;
                case SensorDevice.MODE_SELECT_I3C:
                    bStatus &= WriteGenericBufferI3CEx(SC, I3CStat, 4, buflenghtbytes_count, outBuffer, htonsData, ref bufferlen1);
                    break;
            }

            if (chunk2len > 0)
            {
                buflenghtbytes_count = 3 + (chunk2len);
                outBuffer[0] = sensor.SRAMAddress;
                // Each later chunk starts at _addr plus the bytes already sent, and its data comes
                // from the same offset in _dataArray.
                outBuffer[1] = (byte)(_addr + chunk1len);
                outBuffer[2] = chunk2len;

                Array.Copy(_dataArray, chunk1len, outBuffer, 3, chunk2len);
                switch (sensor.communicationMode)
                {
                    case SensorDevice.MODE_SELECT_I2C:
                        bStatus &= WriteGenericBufferI2CEx(SC, I2CStat, 2, buflenghtbytes_count, outBuffer, htonsData, ref bufferlen1);
                        break;
                    case SensorDevice.MODE_SELECT_I3C:
                        bStatus &= WriteGenericBufferI3CEx(SC, I3CStat, 4, buflenghtbytes_count, outBuffer, htonsData, ref bufferlen1);
                        break;
                }
            }
            if (chunk3len > 0)
            {
                buflenghtbytes_count = 3 + (chunk3len);
                outBuffer[0] = sensor.SRAMAddress;
                outBuffer[1] = (byte)(_addr + chunk1len + chunk2len);
                outBuffer[2] = chunk3len;

                Array.Copy(_dataArray, chunk1len + chunk2len, outBuffer, 3, chunk3len);
                switch (sensor.communicationMode)
                {
                    case SensorDevice.MODE_SELECT_I2C:
                        bStatus &= WriteGenericBufferI2CEx(SC, I2CStat, 2, buflenghtbytes_count, outBuffer, htonsData, ref bufferlen1);
                        break;
                    case SensorDevice.MODE_SELECT_I3C:
                        bStatus &= WriteGenericBufferI3CEx(SC, I3CStat, 4, buflenghtbytes_count, outBuffer, htonsData, ref bufferlen1);
                        break;
                }
            }
            return bStatus;
        }
    }
}
