/*
 * Shows the latest temperature from a sensor and two alert icons, all driven by EVK events that
 * BindEvents subscribes to. Temperature and configuration responses are kept only when they come
 * from this sensor's I2C or I3C address. An IBI alert from the I3C address sets alertOn and shows
 * the offline image. A later matching temperature response (Type 0 sensors only) or configuration
 * response restores the online image and clears alertOn, while SMBus alerts set their own icon
 * from the LED state.
 */
using I3CHub.Communication;
using I3CHub.Devices;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace I3CHub.Controls
{
    /// <summary>
    /// Interaction logic for TemperatureMonitorControl.xaml
    /// </summary>
    public partial class TemperatureMonitorControl : UserControl
    {
        internal EVKProtocol EVK;
        public I2C I2CStat;
        public I3C I3CStat;

        SensorDevice sensor = null;

        /// <summary>
        /// Set by a matching IBI alert; cleared when a matching temperature or configuration
        /// response restores the IBI icon.
        /// </summary>
        bool alertOn = false;

        private ModelView.TemperatureMonitorModelView DMV = new ModelView.TemperatureMonitorModelView();

        /// <summary>
        /// DataContext is set before InitializeComponent so bindings resolve against DMV, and the
        /// text reads 0º C until the first reading.
        /// </summary>
        public TemperatureMonitorControl()
        {
            DataContext = DMV;
            DMV.Temperature = "0º C";
            InitializeComponent();
        }

        internal void SetDevice(SensorDevice _sensor)
        {
            sensor = _sensor;
        }

        internal void BindEvents()
        {
            // Each call adds all four handlers again, so this should run once per EVK.
            EVK.CommandResponse += new System.EventHandler<AnswData>(this.CommandResponseProc);
            EVK.ReadTemperatureResponse += new System.EventHandler<TemperatureData>(this.CommandTemperatureProc);
            EVK.ReadConfigurationResponse += new System.EventHandler<ConfigurationData>(this.CommandConfigurationProc);
            EVK.ASYNCTempAlertEvent += new System.EventHandler<AlertData>(this.AsyncTempAlertEvent);
        }

        private void AsyncTempAlertEvent(object sender, AlertData e)
        {

            switch (e.alertType)
            {
                case AlertData.ALERT_TYPE_SMBUS:
                    Console.WriteLine("ALERT T-MON type : " + e.alertType + " src: " + e.srcPin + "ledstat : " + e.ledStat);
                    // ledStat 0 shows online.png and 1 shows offline.png; any other value leaves
                    // the icon unchanged.
                    switch (e.ledStat)
                    {
                        case 0:
                            imageSMBUSStatus.Source = new BitmapImage(new Uri(@"/I3CHub;component/Images/online.png", UriKind.Relative));

                            break;
                        case 1:
                            imageSMBUSStatus.Source = new BitmapImage(new Uri(@"/I3CHub;component/Images/offline.png", UriKind.Relative));
                            break;
                        default:
                            break;
                    }
                    break;
                case AlertData.ALERT_TYPE_IBI:

                    // Only show IBI from our address
                        if (e.srcPin == I3CStat.Address)
                    {
                        // IBIs whose source differs from I3CStat.Address fall through and change
                        // nothing.
                        imageIBIStatus.Source = new BitmapImage(new Uri(@"/I3CHub;component/Images/offline.png", UriKind.Relative));
                        alertOn = true;
                    }
                    break;
                default:
                    break;
            }
        }

        private void CommandResponseProc(object sender, AnswData e)
        {
        }

        private void CommandTemperatureProc(object sender, TemperatureData e)
        {
            float t;

            // Process Asynchronous command response. 
            // Check if sender address is not us => not our packet? return.
            if((e.address != I2CStat.Address) && (e.address != I3CStat.Address))
            {
                Console.WriteLine("NOT Mine - Ignoring event");
                return;
            }

            // Events matching neither address returned above, so only this sensor's readings reach
            // the display.
            t = sensor.TempregisterToTemperature(e.temperature);

            // n2 gives two decimals with the current culture's separators, so 23.456 becomes
            // "23.46º C".
            DMV.Temperature = t.ToString("n2") + "º C";

            // Only Type 0 sensors clear the IBI alert on a reading. The image change goes through
            // the dispatcher, while DMV.Temperature was set on the raising thread.
            if ((sensor.Type == 0) && (alertOn))
            {
                this.Dispatcher.Invoke(() =>
                {
                    imageIBIStatus.Source = new BitmapImage(new Uri(@"/I3CHub;component/Images/online.png", UriKind.Relative));
                });
                alertOn = false;
            }

        }

        private void CommandConfigurationProc(object sender, ConfigurationData e)
        {
            float t;

            // Process Asynchronous command response. 
            // Check if sender address is not us => not our packet? return.
            if ((e.address != I2CStat.Address) && (e.address != I3CStat.Address))
            {
                Console.WriteLine("NOT Mine - Ignoring event");
                return;
            }

            t = sensor.TempregisterToTemperature(e.config);

            // Unlike the temperature path, any matching configuration response clears the alert,
            // whatever the sensor type.
            if (alertOn)
            {
                this.Dispatcher.Invoke(() =>
                {

                    imageIBIStatus.Source = new BitmapImage(new Uri(@"/I3CHub;component/Images/online.png", UriKind.Relative));
                });
                alertOn = false;
            }
        }
    }
}
