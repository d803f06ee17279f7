/*
 * Holds one shared set of board, I2C, I3C, serial, protocol and sensor objects and hands them out
 * through static getters that read the single stored App instance. The fields are built when App
 * is constructed, and the constructor then stores itself in the static field; before that every
 * getter returns null. A list of GlobalControlsNotifiations subscribers lets any code broadcast a
 * sensor update or a dynamic address request to all registered listeners, in the order they
 * subscribed.
 */
using I3CHub.Communication;
using I3CHub.Devices;
using System.Windows;
using System.Collections.Generic;

namespace I3CHub
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private MainBoard MB = new MainBoard("EVK");
        private I2C       I2CStat = new I2C();
        private I3C       I3CStat = new I3C();
        private SerialCommunication SC = new SerialCommunication();
        private EVKProtocol EVK = new EVKProtocol(); 
        private SensorDevice sensor;

        internal List<GlobalControlsNotifiations> sensorUpdSubscriptions = new List<GlobalControlsNotifiations>();
        /// <summary>
        /// Set only by the private constructor, so it refers to the most recently constructed App.
        /// </summary>
        private static App instance; // Many areas within the application need access to methods exposed by app
                                        // One example is for the MainBoard Register Refresh
        internal static void UpdateSensorDeviceSubscriptions() 
        {
            // Unlike the getters, this reads instance without a null check.
            foreach (GlobalControlsNotifiations s in instance.sensorUpdSubscriptions)
            {
                s.SensorUpdated();
            }
        }

        internal static void DynamycAddrDiscovery()
        {
            foreach (GlobalControlsNotifiations s in instance.sensorUpdSubscriptions)
            {
                s.SetDynamicAddress();
            }
        }

        /// <summary>
        /// A subscription made before the constructor has run is dropped without notice, and
        /// duplicates are not filtered, so a listener added twice is notified twice.
        /// </summary>
        internal static void SensorUpdateSubsribe(GlobalControlsNotifiations gcn)
        {
            if (instance != null)
                instance.sensorUpdSubscriptions.Add(gcn);
        }
        private App()
        {
            // Field initializers have already run here, so MB, I2CStat and the others exist once
            // this assignment makes them reachable.
            instance = this;
        }
        public static MainBoard getMB()
        {
            if (instance != null)
                return instance.MB;
            return null;
        }
        public static I2C getI2C()
        {
            if (instance != null)
                return instance.I2CStat;
            return null;
        }
        internal static EVKProtocol getEVKProtocol()
        {
            if (instance != null)
                return instance.EVK;
            return null;
        }
        internal static void setDevice(SensorDevice _sensor)
        {
            // The sensor stays null until this is called, so getDevice can return null even after
            // App exists.
            if (instance != null)
                instance.sensor = _sensor;
        }
        internal static SensorDevice getDevice()
        {
            if (instance != null)
                return instance.sensor;
            return null;
        }
        internal static SerialCommunication getSerialCommunication()
        {
            if (instance != null)
                return instance.SC;
            return null;
        }
        public static I3C getI3C()
        {
            if (instance != null)
                return instance.I3CStat;
            return null;
        }
    }
}
