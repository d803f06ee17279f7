/*
 * Pairs a raw 32-bit temperature value with the one-byte address it is stored with.
 */
using System.Collections.Concurrent;
namespace I3CHub.Communication
{
    class TemperatureData
    {
        public uint temperature;
        public byte address;

        public TemperatureData(uint _temperature, byte _address)
        {
            temperature = _temperature;
            address = _address;
        }
    }
}
