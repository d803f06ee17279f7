using System.Linq;

namespace I3CHub.Devices
{
    /// <summary>
    /// Plain holder of an address change: an event code plus the old and new address; nothing here
    /// checks or applies the values.
    /// </summary>
    public class AddrChange
    {
        /// <summary>
        /// Event codes carried in evt.
        /// </summary>
        public static class Event
        {
            public const byte BROADCAST_ADDR_RESET = 0;
            public const byte SET_REG_ADDR = 1;
            public const byte SET_REG_ADDR_NEW = 2;
        }

        // Events
        public byte evt { get; set; }

        // Old address
        public byte addrSrc { get; set; }

        // New address
        public byte addrDest { get; set; }

        /// <summary>
        /// Empty constructor
        /// </summary>
        /// 
        public AddrChange() 
        {

        }

        /// <summary>
        /// Constructor from an event only
        /// </summary>
        /// <param name="_evt">Event</param>
        /// 
        public AddrChange(byte _evt)
        {
            // Only the event is set; addrSrc and addrDest keep their default of 0.
            evt = _evt;
        }

        /// <summary>
        /// Constructor forom an existing event
        /// </summary>
        /// <param name="_evt">Event</param>
        /// <param name="_oaddr">old device address</param>
        /// <param name="_naddr">new device address</param>
        /// 
        public AddrChange(byte _evt, byte _oaddr, byte _naddr)
        {
            evt = _evt; 
            addrSrc = _oaddr;
            addrDest = _naddr;
        }
    }
}
