/*
 * Command codes that the I2C and I3C frame builders write into byte 0 of each command buffer. They
 * cover board init, I2C and I3C register reads and writes, CCC broadcasts and direct requests,
 * address setup, speed selection and SMB pin pushes. 22 is not assigned.
 */
using I3CHub.Devices;
using I3CHub.ModelView;
using System.IO.Ports;
using System.Threading; // To sleep () on Serial function
using System.Windows;

namespace I3CHub.Communication
{
    internal static class EVKCommands
    {
        public const byte EVK_INIT_BOARD = 0;
        public const byte EVK_READ_I2C = 1;
        public const byte EVK_WRITE_I2C = 2;
        public const byte EVK_READ_I3C = 3;
        public const byte EVK_WRITE_I3C = 4;
        public const byte EVK_BROADCAST_DISEC_I3C = 5;
        public const byte EVK_RESET_ADDRESS_I3C = 6;
        public const byte EVK_SET_ADDRESS_I3C = 7;
        public const byte EVK_SET_ADDRESS_I_I3C = 8;
        public const byte EVK_BROADCAST_ENTAS0_I3C = 9;
        public const byte EVK_BROADCAST_ENEC_I3C = 10;
        public const byte EVK_DIRECT_ENEC_I3C = 11;
        public const byte EVK_DIRECT_DISEC_I3C = 12;
        public const byte EVK_DIRECT_ENTAS0_I3C = 13;
        public const byte EVK_DIRECT_GET_BCR_I3C = 14;
        public const byte EVK_DIRECT_GET_PID_I3C = 15;
        public const byte EVK_DIRECT_GET_STATUS_I3C = 16;
        public const byte EVK_DIRECT_GET_DCR_I3C = 17;
        public const byte EVK_DYNAMIC_ADDRESS_DISCOVERY = 18;
        /// <summary>
        /// Values 19 and 20 each have two names here, the speed codes and the SMB pin-push codes,
        /// so a byte of 19 or 20 does not by itself say which one was meant.
        /// </summary>
        public const byte EVK_SET_I3CSPEED_LOW = 19;
        public const byte EVK_SET_I3CSPEED_HIGH = 20;
        public const byte EVK_PUSH_SMBPIN13 = 19;
        public const byte EVK_PUSH_SMBPIN14 = 20;
        public const byte EVK_PUSH_SMBIBI = 21;
        public const byte EVK_DIFF_RESET = 23;
    }
}
