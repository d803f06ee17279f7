using System.Linq;
using I3CHub.Communication;
using I3CHub.ModelView;

namespace I3CHub.Devices
{
    /// <summary>
    /// Represent a register of a sensor device: name, address, size and value
    /// </summary>
    class SensorRegister
    {
        /// <summary>
        /// Fields stay public and mutable; the register-map loader and the views fill them
        /// directly.
        /// </summary>
        public string name;
        public byte address;
        public int bytes_count;
        /// <summary>
        /// Null when built with the three-argument constructor; callers must not assume a buffer of
        /// bytes_count bytes exists.
        /// </summary>
        public byte[] value;

        /// <summary>
        /// Construstor from an empty value 
        /// </summary>
        /// <param name="_name">register name</param>
        /// <param name="_address">register address</param>
        /// <param name="_bytes_count">number of byte of the register</param>
        public SensorRegister(string _name, byte _address, int _bytes_count)
        {
            name = _name;
            address = _address;
            bytes_count = _bytes_count;
        }

        /// <summary>
        /// Construstor from an existing value 
        /// </summary>
        /// <param name="_name">register name</param>
        /// <param name="_address">register address</param>
        /// <param name="_bytes_count">number of byte of the register</param>
        /// <param name="_value">value</param>
        public SensorRegister(string _name, byte _address, int _bytes_count, byte[] _value)
        {
            name = _name;
            address = _address;
            bytes_count = _bytes_count;
            value = _value;
        }

    }
}
