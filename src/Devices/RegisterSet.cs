using System;

namespace I3CHub.Devices
{
    /// <summary>
    /// Groups the device registers by page or function so that each set can be shown and read on
    /// its own.
    /// </summary>
    public enum RegisterSet
    {
        /* Contains all ID registers, Bus Characteristics Address, Exception, Status */
        GENRIC_REGISTERS,

        /* Contains all CCR direct commands */
        DIRECT_REGISTERS,

        /* CCI Registers for HW EC */
        PAGE0_REGISTERS,

        /* GPIO Registers */
        PAGE1_REGISTERS,

        /* IBI Register */
        PAGE4_REGISTERS,

        /* All not implemented registers related only to UID */
        PAGE16_REGISTERS,

        /* SMBUF Regs */
        SMBUF_TX,
        SMBUF_DEVLIST,
        SMBUF_RX0,
        SMBUF_RX1,
    }
}
