/*
 * Fills caller-supplied byte arrays with I2C command frames for the board: byte 0 is an
 * EVKCommands code, byte 1 the device Address, byte 2 a register, byte 3 a byte count, then any
 * write data. Each builder returns the number of bytes it filled, which the caller uses as the
 * send length. The caller must set Address first and pass an array large enough for the frame. The
 * LPS22HH helpers are the same frames with fixed registers and values, and State is only stored
 * and returned.
 */
using System.Linq.Expressions;

namespace I3CHub.Communication
{
    public class I2C
    {
        public const int ST_IDLE = 0;
        public const int ST_READ = 1;
        public const int ST_WRITE = 2;

        private int State = ST_IDLE;
        /// <summary>
        /// Copied into byte 1 of every register frame; BuildWriteBuffer does not use it.
        /// </summary>
        public byte Address;
        private bool PoolReadTemp = false;
        public bool isSelected = true;

        public void SetState(int _state)
        {
            State = _state;
        }
        public int GetState()
        {
            return State;
        }

        /// <summary>
        /// Asks for reg_len bytes starting at reg_addr. The length is cast to byte, so 256 would be
        /// sent as 0.
        /// </summary>
        internal int BuildReadRegister(byte reg_addr, int reg_len, ref byte[] sendArray)
        {
            int len = 4;
            sendArray[0] = EVKCommands.EVK_READ_I2C;
            sendArray[1] = Address;
            sendArray[2] = reg_addr;
            sendArray[3] = (byte)reg_len;
            return len;
        }

        /// <summary>
        /// The data follows the 4-byte header, so writing {0xAA, 0xBB} fills indexes 4 and 5 and
        /// returns 6. reg_value must hold at least reg_len bytes.
        /// </summary>
        internal int BuildWriteRegister(byte reg_addr, int reg_len, byte[] reg_value, ref byte[] sendArray)
        {
            int len = 4 + reg_len;
            sendArray[0] = EVKCommands.EVK_WRITE_I2C;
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
        /// Differs from BuildReadTempLPS22HH_TMP_H only in the register, 0x2B against 0x2C. Each
        /// frame reads a single byte.
        /// </summary>
        internal int BuildReadTempLPS22HH_TMP_L(ref byte[] sendArray)
        {
            int len = 4;
            sendArray[0] = EVKCommands.EVK_READ_I2C;
            sendArray[1] = Address;
            sendArray[2] = 0x2B; // The register address for TMP_L
            sendArray[3] = 0x01; // read for 1 byte
            return len;
        }
        internal int BuildReadTempLPS22HH_TMP_H(ref byte[] sendArray)
        {
            int len = 4;
            sendArray[0] = EVKCommands.EVK_READ_I2C;
            sendArray[1] = Address;
            sendArray[2] = 0x2C; // The register address for TMP_H
            sendArray[3] = 0x01; // read for 1 byte
            return len;
        }

        internal int BuildConvertOneShotLPS22HH(ref byte[] sendArray)
        {
            int len = 5;
            sendArray[0] = EVKCommands.EVK_WRITE_I2C;
            sendArray[1] = Address;
            sendArray[2] = 0x11; // The register address for CTRL_REG2 config register
            sendArray[3] = 0x01; // write for 1 byte
            sendArray[4] = 0x01;
            return len;
        }

        internal int BuildSet0FREQUENCYLPS22HH(ref byte[] sendArray) // Set Frequency to One-shot
        {
            int len = 5;
            sendArray[0] = EVKCommands.EVK_WRITE_I2C;
            sendArray[1] = Address;
            sendArray[2] = 0x10; // The register address for CTRL_REG1 config register
            sendArray[3] = 0x01; // write for 1 byte
            sendArray[4] = 0x00;
            return len;
        }
        /// <summary>
        /// fq goes into register 0x10 unchanged, so the caller supplies the whole register value.
        /// BuildSet0FREQUENCYLPS22HH builds the same frame with fq = 0.
        /// </summary>
        internal int BuildSetFREQUENCYLPS22HH(ref byte[] sendArray, byte fq)
        {
            int len = 5;
            sendArray[0] = EVKCommands.EVK_WRITE_I2C;
            sendArray[1] = Address;
            sendArray[2] = 0x10; // The register address for CTRL_REG1 config register
            sendArray[3] = 0x01; // write for 1 byte
            sendArray[4] = fq; // Frequency | Averaging
            return len;
        }

        /// <summary>
        /// There is no address or register header here: byte 0 is the given command and the data
        /// follows, so 3 data bytes give a length of 4.
        /// </summary>
        internal int BuildWriteBuffer(byte i2c_command, int buffer_len, byte[] buffer_value, ref byte[] sendArray)
        {
            int len = 1 + buffer_len;

            sendArray[0] = i2c_command;
            for (int x = 0; x < buffer_len; x++)
            {
                sendArray[1 + x] = buffer_value[x];
            }

            return len;
        }
    }
}
