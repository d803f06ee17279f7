/*
 * Byte-valued register addresses for the P3H2840, each a public constant, so its value is compiled
 * into any code that uses it. The names are used as they stand, and nothing here reads or writes a
 * device.
 */
namespace I3CHub.Devices
{
    public class RegisterDefs
    {

        /// <summary>
        /// This is the highest address below 0x80, where the PAGE0 block begins.
        /// </summary>
        public const byte P3H2840_PAGEREGISTERPOINTER = 0x7F;


        public const byte P3H2840_TPSMBUS_TANSACTION = 0x50;

        public const byte P3H2840_TPENABLE = 0x12;


        public const byte P3H2840_IO_DRIVE_STENGTH = 0x14;


        public const byte P3H2840_VCCIO_VOLTAGE = 0x16;

        public const byte P3H2840_TP_IO = 0x17;

        public const byte P3H2840_SMBUS_AGENT = 0x18;

        public const byte P3H2840_LDO_PULLUP_REZISTOR = 0x19;

        public const byte P3H2840_GPIOMODE = 0x1E;

        public const byte P3H2840_TP_HUB_NETWORK_CONNECTION = 0x51;

        /// <summary>
        /// These are four consecutive addresses, 0x54 to 0x57, covering SCL and SDA output enable
        /// and level.
        /// </summary>
        public const byte P3H2840_TP_SCL_OUT_ENABLE = 0x54;
        public const byte P3H2840_TP_SDA_OUT_ENABLE = 0x55;
        public const byte P3H2840_TP_SCL_OUT_LEVEL = 0x56;
        public const byte P3H2840_TP_SDA_OUT_LEVEL = 0x57;


        public const byte P3H2840_TP_IN_DETECTION_CFG = 0x58;

        public const byte P3H2840_TP_SCL_IN_DETECTION_IBI = 0x59;

        public const byte P3H2840_TP_SDA_IN_DETECTION_IBI = 0x5A;

        public const byte P3H2840_TP_SCL_IN_LEVEL = 0x60;

        public const byte P3H2840_TP_SDA_IN_LEVEL = 0x61;

        public const byte P3H2840_HUB_DEVICE_COMMAND = 0x7C;

        /// <summary>
        /// These are six consecutive addresses, 0x80 to 0x85, all under the PAGE0 name prefix.
        /// </summary>
        public const byte P3H2840_PAGE0_RECVBUF_CTRL1 = 0x80;
        public const byte P3H2840_PAGE0_RECVBUF_CTRL2 = 0x81;
        public const byte P3H2840_PAGE0_RECVBUF_NUMB_WRITE = 0x82;
        public const byte P3H2840_PAGE0_RECVBUF_NUMB_READ = 0x83;
        public const byte P3H2840_PAGE0_RECVBUF_DATA1 = 0x84;
        public const byte P3H2840_PAGE0_RECVBUF_DATA2 = 0x85;

    }
}
