/*
 * Reads a sensor's temperature register through EVK over I2C or I3C, either once per button press
 * or repeatedly on a timer, and plots each polled reading on tempGraph. The host assigns I2CStat,
 * I3CStat, SC, EVK and tempGraph and calls SetDevice, and the Loaded handler creates the single
 * poll timer. Polling is a chain of single-shot ticks: each tick reads, redraws the graph on the
 * UI thread, and re-arms the timer only while stopTimer is false. StopTimer and that re-arm take
 * the same lock on the timer object.
 */
using I3CHub.Communication;
using I3CHub.Devices;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Timers;
using System.Threading;

namespace I3CHub.Controls
{
    /// <summary>
    /// Interaction logic for ReadTemperaturePanel.xaml
    /// </summary>
    public partial class ReadTemperaturePanel : UserControl
    {
        /// <summary>
        /// Created once by the Loaded handler and null before that, so StopTimer and the start
        /// paths need the panel to have loaded first.
        /// </summary>
        System.Timers.Timer poolReadTempTimer = null;
        /// <summary>
        /// True means idle. It is cleared just before the timer starts and set by StopTimer, and
        /// each tick reads it to decide whether to re-arm.
        /// </summary>
        private bool stopTimer = true;

        public I2C I2CStat;
        public I3C I3CStat;
        public SerialCommunication SC;
        internal EVKProtocol EVK;
        public TempGraph tempGraph;
        SensorDevice sensor = null;

        /// <summary>
        /// Bound as DataContext; its CTBits is used as the polling interval in milliseconds.
        /// </summary>
        private ModelView.ReadTemperatureModelView DMV = new ModelView.ReadTemperatureModelView();

        // Constructor
        public ReadTemperaturePanel()
        {
            DataContext = DMV;
            InitializeComponent();
        }
        
        /// <summary>
        /// Both read buttons return at once without a sensor, and each tick dereferences it, so
        /// this must run before polling starts.
        /// </summary>
        internal void SetDevice(SensorDevice _sensor)
        {
            sensor = _sensor;
        }

        private void SetTimer()
        {
            // Called from Loaded only after CTBits is set to 500, so the constructor always gets a
            // positive interval.
            poolReadTempTimer = new System.Timers.Timer(DMV.CTBits);
            poolReadTempTimer.Elapsed += OnTimedEvent;
            // Single-shot ticks never overlap, and OnTimedEvent restarts the timer itself. With
            // CTBits 500, the next read begins about 500 ms after the previous tick finished, so
            // reads are not spaced exactly 500 ms apart.
            poolReadTempTimer.AutoReset = false;
            poolReadTempTimer.Enabled = false;
        }

        /// <summary>
        /// The flag is set under the same lock as the tick's re-arm, so a tick already running
        /// sees it and does not restart the timer.
        /// </summary>
        private void StopTimer()
        {
            lock (poolReadTempTimer)
            {
                stopTimer = true;
                poolReadTempTimer.Stop();
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, not the UI thread.
        /// </summary>
        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            uint temp = 0;
            bool res = false;
            // A mode matching neither case leaves res false, so nothing is plotted, but the timer
            // is still re-armed below.
            switch (sensor.communicationMode)
            {
                case SensorDevice.MODE_SELECT_I2C:
                    res = EVK.ReadTemperatureRegister(SC, I2CStat, sensor, ref temp);
                    break;
                case SensorDevice.MODE_SELECT_I3C:
                    res = EVK.ReadTemperatureRegisterI3C(SC, I3CStat, sensor, ref temp);
                    break;
            }
            if (res)
            {
                    // The graph belongs to the UI, so conversion and redraw go through the
                    // dispatcher, and Invoke waits for the redraw to finish before the re-arm
                    // below.
                    this.Dispatcher.Invoke(() =>
                    {

                        float t = sensor.TempregisterToTemperature(temp);
                        tempGraph.PushValue(t);
                        tempGraph.adjustMinMax();
                        tempGraph.ClearCanvas();
                        tempGraph.DrawAxes();
                        tempGraph.PlotArray(null);
                    });
            }

            // Re-arming under the same lock as StopTimer means a stop that lands during the read
            // above wins: the flag is seen here and the chain ends.
            lock (poolReadTempTimer)
            {
                if(!stopTimer)
                    poolReadTempTimer.Start();
            }
        }

        private void buttonStartReadTemp_Click(object sender, RoutedEventArgs e)
        {
            uint temp = 0;

            if (sensor == null)
                return;

            // Both bus states get the sensor's addresses before any read, whichever mode is then
            // used.
            I2CStat.Address =(byte) sensor.DeviceAddress;
            I3CStat.Address = sensor.DynamicI3CAddress;

            switch (sensor.communicationMode)
            {
                case SensorDevice.MODE_SELECT_I2C:
                    // One-shot halts any running poll first; the value read here is not plotted.
                    if (radioOneShot.IsChecked == true)
                    {
                        StopTimer();
                        EVK.ReadTemperatureRegister(SC, I2CStat, sensor, ref temp);
                    }
                    if (radioContinousPull.IsChecked == true)
                    {
                        byte[] dataBuffer = new byte[10];

                        dataBuffer[0] = (byte)DMV.CTBits;

                        // Set Polling interval in miliseconds.
                        poolReadTempTimer.Interval = DMV.CTBits;
                        // The flag must be cleared before Start so the first tick re-arms;
                        // otherwise polling would end after one read.
                        stopTimer = false;
                        // Start reading
                        poolReadTempTimer.Start();
                    }
                    break;
                case SensorDevice.MODE_SELECT_I3C:
                    if (radioOneShot.IsChecked == true)
                    {
                        StopTimer();
                        EVK.ReadTemperatureRegisterI3C(SC, I3CStat, sensor, ref temp);
                    }
                    if (radioContinousPull.IsChecked == true)
                    {
                        byte[] dataBuffer = new byte[10];

                        dataBuffer[0] = (byte)DMV.CTBits;
                        poolReadTempTimer.Interval = DMV.CTBits;
                        stopTimer = false;
                        // Start reading
                        poolReadTempTimer.Start();
                    }
                    break;
            }
        }

        internal void BindEvents()
        {
            // Each call adds another subscription, so calling it twice runs the handler twice per
            // response.
            EVK.CommandResponse += new System.EventHandler<AnswData>(this.CommandResponseProc);
        }


        private void CommandResponseProc(object sender, AnswData e)
        {
        }


        private void buttonStopReadTemp_Click(object sender, RoutedEventArgs e)
        {
            StopTimer();
        }

        /// <summary>
        /// One button serves both modes. In one-shot it reads once, and in continuous it toggles
        /// polling and swaps its label between Start and Stop.
        /// </summary>
        private void buttonReadOneShot_Click(object sender, RoutedEventArgs e)
        {
            bool b = true;
            uint temp = 0;

            if (sensor == null)
                return;

            I2CStat.Address = (byte) sensor.DeviceAddress;
            I3CStat.Address = sensor.DynamicI3CAddress;

            switch (sensor.communicationMode)
            {
                case SensorDevice.MODE_SELECT_I2C:
                    // If the radio's state is null, neither branch runs and the press does
                    // nothing.
                    if (radioOneShot.IsChecked == true && radioOneShot.IsChecked == b)
                    {
                        StopTimer();
                        EVK.ReadTemperatureRegister(SC, I2CStat, sensor, ref temp);
                    }
                    else if (radioOneShot.IsChecked == false)
                    {
                        // A false flag means a poll chain is running, so this press stops it;
                        // otherwise the press starts one at the current CTBits interval.
                        if (stopTimer == false)
                        {
                            StopTimer();
                            buttonReadOneShot.Content = "Start";
                        }
                        else
                        {
                            poolReadTempTimer.Interval = DMV.CTBits;
                            stopTimer = false;
                            // Start reading
                            poolReadTempTimer.Start();
                            buttonReadOneShot.Content = "Stop";
                        }
                    }
                    break;
                case SensorDevice.MODE_SELECT_I3C:
                    if (radioOneShot.IsChecked == true && radioOneShot.IsChecked == b)
                    {
                        StopTimer();
                        EVK.ReadTemperatureRegisterI3C(SC, I3CStat, sensor, ref temp);
                    }
                    else if (radioOneShot.IsChecked == false)
                    {
                        if (stopTimer == false)
                        {
                            StopTimer();
                            buttonReadOneShot.Content = "Start";
                        }
                        else
                        {
                            buttonReadOneShot.Content = "Stop";
                            poolReadTempTimer.Interval = DMV.CTBits;
                            stopTimer = false;
                            // Start reading
                            poolReadTempTimer.Start();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Entering one-shot mode stops any running poll and disables the interval combo.
        /// </summary>
        private void radioOneShot_Checked(object sender, RoutedEventArgs e)
        {
            buttonReadOneShot.Content = "Read";

            comboCTFreq.IsEnabled = false;
            StopTimer();

        }

        /// <summary>
        /// Switching to continuous only prepares the button and combo; polling starts on the next
        /// press.
        /// </summary>
        private void radioContinousPull_Checked(object sender, RoutedEventArgs e)
        {
            comboCTFreq.IsEnabled = true;
            buttonReadOneShot.Content = "Start";
        }

        private void ReadTempPanel_Loaded(object sender, RoutedEventArgs e)
        {
            buttonReadOneShot.Content = "Read";

            comboCTFreq.IsEnabled = false;

            // Defaults on every load: a 500 ms interval, one-shot mode and an idle poll.
            DMV.CTBits = 500;
            comboCTFreq.SelectedIndex = 2;

            stopTimer = true;
            // A reload keeps the one timer, so a poll started before it can still be stopped.
            if (poolReadTempTimer == null)
                SetTimer();

            // Checking one-shot raises radioOneShot_Checked, which calls StopTimer and locks on
            // the timer, so the timer must already exist by this point.
            radioOneShot.IsChecked = true;
            radioContinousPull.IsChecked = false;
        }

        private void ReadTempPanel_Unloaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
