/*
 * Pairs a 32-bit configuration value with the one-byte address it is stored with.
 */
using System.Collections.Concurrent;
namespace I3CHub.Communication
{
    class ConfigurationData
    {
        public uint config;
        public byte address;

        public ConfigurationData(uint _config, byte _address)
        {
            config = _config;
            address = _address;
        }
    }
}
