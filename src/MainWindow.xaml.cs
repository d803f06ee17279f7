/*
 * Builds the main window around one sensor device and one set of serial, protocol and bus objects
 * taken from App, and acts as the sink that the serial layer reports back to. The constructor
 * registers a default device and hands the shared SerialCommunication, EVKProtocol, I2C and I3C
 * objects to each panel. It then fills the target-port tabs and ends with RefreshDevice, which
 * pushes the current device to the panels and shows only the panels for its type. Settings events
 * from the device and I3C panels change the device or rerun dynamic address discovery, then
 * refresh again. Serial callbacks log traffic, track the connection state and turn pushed alert
 * frames into AlertData, which is handled on the UI thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using I3CHub.Communication;
using I3CHub.Controls;
using I3CHub.Devices;
using I3CHub.ModelView;

namespace I3CHub
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, SerialCommunicationPostCalls
    {
        /// <summary>
        /// Field initializers run before the constructor body, so these four fields already hold
        /// the objects App hands out when the panels are wired below, and each panel there is given
        /// these same instances.
        /// </summary>
        DataModelView DMV = new DataModelView();
        SerialCommunication SC = App.getSerialCommunication();
        EVKProtocol EVK = App.getEVKProtocol();
        I2C I2CStat = App.getI2C();
        I3C I3CStat = App.getI3C();

        public MainWindow()
        {
            // The controls read the device from App in their constructors.
            SensorDevice sensor = new SensorDevice(0, GeneralConfigurations.DEF_STATIC_ADDR, GeneralConfigurations.DEF_DYNAMIC_ADDR);
            App.setDevice(sensor);
            // The list entry pairs the device id with its address as two uppercase hex digits; for
            // example, address 0x48 gives "48".
            DMV.SensorInstanceList.Add(new DataModelView.SensorInstanceEntry(sensor.id, sensor.DeviceAddress.ToString("X2")));
            // DataContext is set before InitializeComponent, so bindings declared in the XAML
            // resolve against DMV as the controls are built.
            DataContext = DMV;
            InitializeComponent();
            ConsoleLog.Init(this);
            // The serial layer reports log text, connection state and pushed frames through this
            // window's SerialCommunicationPostCalls methods, so the sink is set before ports are
            // scanned or opened.
            SC.SetPostCallInterface(this);
            SC.ScanPorts();
            comboPorts.ItemsSource = SC.comPortList;
            // The first scanned port is preselected; buttonConnect_Click reads the selection when
            // the user connects.
            comboPorts.SelectedIndex = 0;

            genericDeviceSettings.I2CStat = I2CStat;
            genericDeviceSettings.I3CStat = I3CStat;
            genericDeviceSettings.SC = SC;
            genericDeviceSettings.EVK = EVK;
            genericDeviceSettings.DMV = DMV;
            p3t1108ukDeviceSettings.I2CStat = I2CStat;
            p3t1108ukDeviceSettings.I3CStat = I3CStat;
            p3t1108ukDeviceSettings.DMV = DMV;
            p3t1175DeviceSettings.I2CStat = I2CStat;
            p3t1175DeviceSettings.I3CStat = I3CStat;
            p3t1175DeviceSettings.DMV = DMV;

            readTemperaturePanel.I2CStat = I2CStat;
            readTemperaturePanel.I3CStat = I3CStat;
            readTemperaturePanel.SC = SC;
            readTemperaturePanel.EVK = EVK;
            readTemperaturePanel.tempGraph = tempGraph;
            readTemperaturePanel.BindEvents();
            temperatureMonitor.I2CStat = I2CStat;
            temperatureMonitor.I3CStat = I3CStat;
            temperatureMonitor.EVK = EVK;
            temperatureMonitor.BindEvents();
            // T_HIGH and T_LOW use the same control type and the same shared objects; only their
            // titles and, in RefreshDevice, their registers differ.
            foreach (GenericTemperatureRegister r in new[] { tHighRegister, tLowRegister })
            {
                r.I2CStat = I2CStat;
                r.I3CStat = I3CStat;
                r.SC = SC;
                r.EVK = EVK;
            }
            tHighRegister.SetTitle("T_HIGH");
            tLowRegister.SetTitle("T_LOW");
            // The chained assignments give the three configuration panels the same bus, serial and
            // protocol objects.
            p3t1175Configuration.I2CStat = p3t1108ukConfiguration.I2CStat = p3t1035Configuration.I2CStat = I2CStat;
            p3t1175Configuration.I3CStat = p3t1108ukConfiguration.I3CStat = p3t1035Configuration.I3CStat = I3CStat;
            p3t1175Configuration.SC = p3t1108ukConfiguration.SC = p3t1035Configuration.SC = SC;
            p3t1175Configuration.EVK = p3t1108ukConfiguration.EVK = p3t1035Configuration.EVK = EVK;

            i3cUI.I3CStat = I3CStat;
            i3cUI.SC = SC;
            i3cUI.EVK = EVK;
            i3cUI.BindEvents();

            // Each register panel shows one register set; the paged panels also carry the page
            // number 0, 1 or 4 that matches their set, while regDirect has none.
            regDirect.SetRegisterSet(RegisterSet.DIRECT_REGISTERS);
            regPage0.SetRegisterSet(RegisterSet.PAGE0_REGISTERS);
            regPage1.SetRegisterSet(RegisterSet.PAGE1_REGISTERS);
            regPage4.SetRegisterSet(RegisterSet.PAGE4_REGISTERS);
            regPage0.PageIndex = 0;
            regPage1.PageIndex = 1;
            regPage4.PageIndex = 4;

            smbusBuffers.I2CStat = I2CStat;
            smbusBuffers.I3CStat = I3CStat;
            smbusBuffers.SC = SC;
            smbusBuffers.EVK = EVK;

            // One tab is made per target port, labelled TP0, TP1 and so on; the three
            // configurators in it learn their port number through TpId.
            for (int tp = 0; tp < SensorDevice.MAX_TARGET_PORT_COUNT; tp++)
            {
                StackPanel ports = new StackPanel() { Orientation = Orientation.Horizontal };
                ports.Children.Add(new P3H2840ModeConfigurator() { TpId = tp });
                ports.Children.Add(new P3H2840TPIOMode() { TpId = tp });
                ports.Children.Add(new P3H2840TPSMBusAgentMode() { TpId = tp });
                tabsTargetPorts.Items.Add(new TabItem() { Header = "TP" + tp, Content = ports });
            }

            // This is called last, after every panel has its shared objects, so the first device
            // hand-off and the panel visibility happen on a fully wired window.
            RefreshDevice();
        }

        /// <summary>
        /// Hands the device to every control that shows or uses it, and shows the panels of its type.
        /// </summary>
        void RefreshDevice()
        {
            // RefreshDevice reruns after each settings change, so each run rereads the device from
            // App rather than keeping a copy.
            SensorDevice sensor = App.getDevice();
            genericDeviceSettings.SetDevice(sensor);
            p3t1108ukDeviceSettings.SetDevice(sensor);
            p3t1175DeviceSettings.SetDevice(sensor);
            readTemperaturePanel.SetDevice(sensor);
            temperatureMonitor.SetDevice(sensor);
            tHighRegister.SetDevice(sensor);
            // The threshold panels receive both the device and that device's own T_HIGH or T_LOW
            // register object.
            tHighRegister.SetRegister(sensor.getTHIGHRegister());
            tLowRegister.SetDevice(sensor);
            tLowRegister.SetRegister(sensor.getTLOWRegister());
            p3t1175Configuration.SetDevice(sensor);
            p3t1108ukConfiguration.SetDevice(sensor);
            p3t1035Configuration.SetDevice(sensor);
            i3cUI.SetDevice(sensor);
            regDirect.SetDevice(sensor);
            regPage0.SetDevice(sensor);
            regPage1.SetDevice(sensor);
            regPage4.SetDevice(sensor);
            smbusBuffers.refreshDevice();
            // The model view and the App subscriptions are updated only after every panel has the
            // device, and panel visibility is decided last.
            DMV.updateDevices(sensor, sensor);
            App.UpdateSensorDeviceSubscriptions();

            // The hub check relies on the numeric order of the type codes: any type from
            // TYPE_P3H2840 up to TYPE_P3H2441 inclusive counts as a hub and shows the register,
            // target-port and SMBus buffer tabs.
            bool hub = sensor.Type >= SensorDevice.TYPE_P3H2840 && sensor.Type <= SensorDevice.TYPE_P3H2441;
            p3t1108ukDeviceSettings.Visibility = ShownIf(sensor.Type == SensorDevice.TYPE_P3T1108UK);
            p3t1175DeviceSettings.Visibility = ShownIf(sensor.Type == SensorDevice.TYPE_P3T1175);
            p3t1108ukConfiguration.Visibility = ShownIf(sensor.Type == SensorDevice.TYPE_P3T1108UK);
            p3t1175Configuration.Visibility = ShownIf(sensor.Type == SensorDevice.TYPE_P3T1175);
            // One configuration panel serves both the P3T1035UK and the P3T2030UK types.
            p3t1035Configuration.Visibility = ShownIf(sensor.Type == SensorDevice.TYPE_P3T1035UK || sensor.Type == SensorDevice.TYPE_P3T2030UK);
            // This is the same kind of range test as for hubs: the temperature tab shows for every
            // type code from TYPE_P3T1175 through TYPE_P3T2030UK.
            tabTemperature.Visibility = ShownIf(sensor.Type >= SensorDevice.TYPE_P3T1175 && sensor.Type <= SensorDevice.TYPE_P3T2030UK);
            tabRegisters.Visibility = tabTargetPorts.Visibility = tabSMBusBuffers.Visibility = ShownIf(hub);
        }

        static Visibility ShownIf(bool _shown)
        {
            // Collapsed rather than Hidden means a panel that is not shown takes no layout space.
            return _shown ? Visibility.Visible : Visibility.Collapsed;
        }

        private void genericDeviceSettings_SettingsUpdated(object sender, int e)
        {
            // Only a change of I3C settings reruns dynamic address discovery; every event ends in
            // a full refresh.
            if (e == DeviceEvents.EVT_SETTINGS_CHANGED_I3C)
            {
                App.DynamycAddrDiscovery();
            }
            RefreshDevice();
        }

        private void i3cUI_SettingsUpdated(object sender, AddrChange e)
        {
            SensorDevice sensor = App.getDevice();
            // After a broadcast reset the device is switched back to I2C mode; any other address
            // event stores the new dynamic address and reruns discovery.
            if (e.evt == AddrChange.Event.BROADCAST_ADDR_RESET)
            {
                sensor.communicationMode = SensorDevice.MODE_SELECT_I2C;
            }
            else
            {
                sensor.DynamicI3CAddress = e.addrDest;
                App.DynamycAddrDiscovery();
            }
            RefreshDevice();
        }

        private void buttonConnect_Click(object sender, RoutedEventArgs e)
        {
            // The port name goes into the static SerialConfiguration that InitPort reads.
            SerialCommunication.SerialConfiguration.PortName = comboPorts.SelectedItem as string;
            SC.InitPort();
        }

        private void buttonDisconnect_Click(object sender, RoutedEventArgs e)
        {
            SC.Disconnect();
        }

        /// <summary>
        /// Called from worker threads and timers as well, so the text is added on the UI thread.
        /// </summary>
        public void LogConsole(string s)
        {
            // BeginInvoke queues the append and returns at once, so a caller on another thread
            // does not wait for the UI; ScrollToEnd keeps the newest line visible.
            Dispatcher.BeginInvoke(() =>
            {
                tbLog.AppendText(s + Environment.NewLine);
                tbLog.ScrollToEnd();
            });
        }

        public void UpdateConnectState(bool connectState)
        {
            // The connection flag is kept in two places: the status text bound to the window and
            // App.getMB().isOpen.
            DMV.ConnStatus = connectState ? "Connected" : "Disconnected";
            App.getMB().isOpen = connectState;
        }

        /// <summary>
        /// A pushed frame: buffer[2] is its type, buffer[3] the LED state of an SMBus alert pin or
        /// the dynamic address that raised an IBI.
        /// </summary>
        public void UpdateAsyncCommand(byte[] buffer, int len)
        {
            AlertData alert;
            // Only the two SMBus pin frames and the IBI frame produce an alert; any other pushed
            // type returns here without effect.
            switch (buffer[2])
            {
                case EVKCommands.EVK_PUSH_SMBPIN13:
                case EVKCommands.EVK_PUSH_SMBPIN14:
                    // For a pin frame, the pin number 13 or 14 comes from the frame type and
                    // buffer[3] is passed as the LED state.
                    alert = new AlertData(buffer[2] == EVKCommands.EVK_PUSH_SMBPIN13 ? 13 : 14, AlertData.ALERT_TYPE_SMBUS, buffer[3]);
                    break;
                case EVKCommands.EVK_PUSH_SMBIBI:
                    // An IBI frame carries the dynamic address instead of an LED state, so the
                    // alert is created with LED_ON.
                    alert = new AlertData(buffer[3], AlertData.ALERT_TYPE_IBI, AlertData.LED_ON);
                    break;
                default:
                    return;
            }
            // Going through the dispatcher runs OnAsyncTempevent on the UI thread, whatever thread
            // delivered the frame.
            Dispatcher.BeginInvoke(() => EVK.OnAsyncTempevent(alert));
        }

        public void UpdateCommandAnswer(byte[] buffer, int len)
        {
            // This overload logs the frame as hex under TX, the string-and-length overload logs
            // under RX with the count, and the plain string overload logs the text unchanged.
            LogConsole("TX: " + GeneralConfigurations.ByteToHex(buffer, len));
        }

        public void UpdateCommandAnswer(string buffer)
        {
            LogConsole(buffer);
        }

        public void UpdateCommandAnswer(string buffer, int len)
        {
            LogConsole("RX (" + len + "): " + buffer);
        }
    }
}
