/*
 * Holds one alert event as plain public fields: the source pin, whether it is an SMBus or an IBI
 * alert, and an LED on or off state.
 */
using System.Collections.Concurrent;
namespace I3CHub.Communication
{
    class AlertData
    {
        public const int ALERT_TYPE_SMBUS = 0;
        public const int ALERT_TYPE_IBI = 1;

        public const byte LED_ON = 0x01;
        public const byte LED_OFF = 0x00;

        public int srcPin;
        public byte alertType;
        public byte ledStat;

        public AlertData(int _srcPin, byte _alertType, byte _ledStat)
        {
            alertType = _alertType;
            srcPin = _srcPin;
            ledStat = _ledStat;
        }
    }
}
