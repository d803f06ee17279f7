using System.Linq.Expressions;

namespace I3CHub.Communication
{
    public class I3C
    {
        public const int ST_IDLE = 0;
        public const int ST_READ = 1;
        public const int ST_WRITE = 2;

        /// <summary>
        /// States a command script sets around its run: the EVKProtocol helpers refuse to start
        /// while the bus is busy, so a finished transfer leaves it idle.
        /// </summary>
        public static class State
        {
            public const int DYN_ADDRESSING_DONE = ST_READ;
            public const int I3C_TRANSFER_DONE = ST_IDLE;
        }

        private int state = ST_IDLE;
        internal static readonly byte READ_COMMAND = 1;
        internal static readonly byte WRITE_COMMAND = 2;
        public byte Address { get; set; }
        private bool PoolReadTemp = false;

        public void SetState(int _state)
        {
            state = _state;
        }
        public int GetState()
        {
            return state;
        }

        /// <summary>
        /// Builds a 4-byte read request: command, target address, register, byte count. The
        /// caller's array must hold at least 4 bytes; reg_len is cut to its low byte, so 256 is
        /// sent as 0.
        /// </summary>
        internal int BuildReadRegister(byte reg_addr, int reg_len, ref byte[] sendArray)
        {
            int len = 4;
            sendArray[0] = EVKCommands.EVK_READ_I3C;
            sendArray[1] = Address;
            sendArray[2] = reg_addr;
            sendArray[3] = (byte)reg_len;
            return len;
        }
        /// <summary>
        /// Request is 4 header bytes followed by reg_len data bytes, so sendArray needs 4 + reg_len
        /// slots and reg_value at least reg_len. Example: reg_len 3 returns 7.
        /// </summary>
        internal int BuildWriteRegister(byte reg_addr, int reg_len, byte[] reg_value, ref byte[] sendArray)
        {
            int len = 4 + reg_len;
            sendArray[0] = EVKCommands.EVK_WRITE_I3C;
            sendArray[1] = Address;
            sendArray[2] = reg_addr;
            sendArray[3] = (byte)reg_len;
            for (int x = 0; x < reg_len; x++)
            {
                sendArray[3 + x + 1] = reg_value[x];
            }
            return len;
        }

        /// <summary>
        /// Frame is the command byte and then the raw buffer, with no address or register, so the
        /// length is 1 + buffer_len.
        /// </summary>
        internal int BuildWriteBuffer(byte ccc_command, int buffer_len, byte[] buffer_value, ref byte[] sendArray)
        {
            int len = 1 + buffer_len;

            sendArray[0] = ccc_command;
            for (int x = 0; x < buffer_len; x++)
            {
                sendArray[1 + x] = buffer_value[x];
            }

            return len;
        }

        /// <summary>
        /// TMP_L and TMP_H are read as two separate one-byte requests; the caller joins the two
        /// bytes into one temperature value.
        /// </summary>
        internal int BuildReadTempLPS22HH_TMP_L(ref byte[] sendArray)
        {
            int len = 4;
            sendArray[0] = EVKCommands.EVK_READ_I3C;
            sendArray[1] = Address;
            sendArray[2] = 0x2B; // The register address for TMP_L
            sendArray[3] = 0x01; // read for 1 byte
            return len;
        }
        internal int BuildReadTempLPS22HH_TMP_H(ref byte[] sendArray)
        {
            int len = 4;
            sendArray[0] = EVKCommands.EVK_READ_I3C;
            sendArray[1] = Address;
            sendArray[2] = 0x2C; // The register address for TMP_H
            sendArray[3] = 0x01; // read for 1 byte
            return len;
        }

        /// <summary>
        /// Writes 0x01 to CTRL_REG2 to start a single one-shot conversion; the temperature
        /// registers should be read only after this request.
        /// </summary>
        internal int BuildConvertOneShotLPS22HH(ref byte[] sendArray)
        {
            int len = 5;
            sendArray[0] = EVKCommands.EVK_WRITE_I3C;
            sendArray[1] = Address;
            sendArray[2] = 0x11; // The register address for CTRL_REG2 config register
            sendArray[3] = 0x01; // write for 1 byte
            sendArray[4] = 0x01;
            return len;
        }

        /// <summary>
        /// Writing 0 to CTRL_REG1 puts the sensor in one-shot mode, which
        /// BuildConvertOneShotLPS22HH depends on.
        /// </summary>
        internal int BuildSet0FREQUENCYLPS22HH(ref byte[] sendArray) // Set Frequency to One-shot
        {
            int len = 5;
            sendArray[0] = EVKCommands.EVK_WRITE_I3C;
            sendArray[1] = Address;
            sendArray[2] = 0x10; // The register address for CTRL_REG1 config register
            sendArray[3] = 0x01; // write for 1 byte
            sendArray[4] = 0x00;
            return len;
        }
        /// <summary>
        /// The fq byte goes into CTRL_REG1 unchanged, so the caller has to pack the frequency and
        /// averaging bits itself.
        /// </summary>
        internal int BuildSetFREQUENCYLPS22HH(ref byte[] sendArray, byte fq)
        {
            int len = 5;
            sendArray[0] = EVKCommands.EVK_WRITE_I3C;
            sendArray[1] = Address;
            sendArray[2] = 0x10; // The register address for CTRL_REG1 config register
            sendArray[3] = 0x01; // write for 1 byte
            sendArray[4] = fq; // Frequency | Averaging
            return len;
        }
    }
}
