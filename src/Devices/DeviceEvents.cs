/*
 * Integer codes 0 to 4 that name kinds of settings change, held as constants in an internal class.
 */
using I3CHub.ModelView;

namespace I3CHub.Devices
{
    class DeviceEvents
    {
        public const int EVT_SETTINGS_CHANGED_ALL = 0;
        public const int EVT_SETTINGS_CHANGED_I2C = 1;
        public const int EVT_SETTINGS_SET_I3C_ADDR = 2;
        public const int EVT_SETTINGS_CHANGED_I3C_ADDR = 3;
        public const int EVT_SETTINGS_CHANGED_I3C = 4;
    }
}
