/*
 * Displays a sensor's register list in up to three paged grids and moves its values between the
 * grids, the device and files. SetDevice stores the sensor, copies its addresses into the shared
 * I2C and I3C settings, and rebuilds the list from the set last given to SetRegisterSet. Each
 * entry carries a running index, and the three page filters use it to split the list. The read and
 * write buttons each start a thread that writes the page number to the device's page register and
 * then reads or writes every register over I2C or I3C, as the sensor's communication mode selects.
 * Save and load turn the list into one NAME|VALUE; line and back, matching entries by name, while
 * the config load rebuilds the list from a register file.
 */
namespace I3CHub.Controls
{
    using I3CHub.Communication;
    using I3CHub.Devices;
    using I3CHub.ModelView;
    using Microsoft.Win32;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Media.Animation;

    /// <summary>
    /// Interaction logic for RegisterTable.xaml
    /// </summary>
    public partial class RegisterTable : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// The protocol helper, serial link and bus settings come from App in the constructor;
        /// every device access passes SC together with either I2CStat or I3CStat.
        /// </summary>
        internal EVKProtocol EVK;
        public I2C I2CStat;
        public I3C I3CStat;
        public SerialCommunication SC;

        /// <summary>
        /// Page size used by the three filters and by adjustDisplay. The backing field starts at
        /// zero, and then page 0 accepts no entry, since no index is both at least 0 and below 0.
        /// </summary>
        public int RegisterPerPageDisplay
        {
            get { return reg_per_page_display; }
            set { reg_per_page_display = value; }
        }

        /// <summary>
        /// Both values live in the model view. SetPageRegister writes PageIndex to the device, and
        /// LoadRegisterSet hands PointerOffset to the config file reader.
        /// </summary>
        public byte PointerOffset
        {
            get { return DMV.PointerOffset; }
            set { DMV.PointerOffset = value; }
        }

        public int PageIndex
        {
            get { return DMV.PageIndex; }
            set { DMV.PageIndex = value; }
        }

        public void SetRegisterSet(RegisterSet _RegSet)
        {
            RegSet = _RegSet;
        }

        /// <summary>
        /// Accepts an entry whose Index lies in the half-open range from vmin up to but not
        /// including vmax; with 10 per page, index 9 goes to page 0 and index 10 to page 1.
        /// </summary>
        private bool FilterPage(System.Windows.Data.FilterEventArgs e, int vmin, int vmax)
        {
            if (((RegisterTableModelView.RegisterEntry)e.Item).Index >= vmin && ((RegisterTableModelView.RegisterEntry)e.Item).Index < vmax)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Items that are not register entries keep their Accepted value unchanged.
        /// </summary>
        private void FilterPage0(object sender, FilterEventArgs e)
        {
            int vmin = 0;
            int vmax = RegisterPerPageDisplay;
            if (e.Item is RegisterTableModelView.RegisterEntry)
            {
                e.Accepted = FilterPage(e, vmin, vmax);
            }
        }

        private void FilterPage1(object sender, FilterEventArgs e)
        {
            int vmin = RegisterPerPageDisplay;
            int vmax = 2 * RegisterPerPageDisplay;
            if (e.Item is RegisterTableModelView.RegisterEntry)
            {
                e.Accepted = FilterPage(e, vmin, vmax);
            }
        }

        private void FilterPage2(object sender, FilterEventArgs e)
        {
            // Page 2 spans two pages' worth of indices: with 10 per page it accepts 20 to 39,
            // which matches the four-page limit in adjustDisplay.
            int vmin = 2 * RegisterPerPageDisplay;
            int vmax = 4 * RegisterPerPageDisplay;
            if (e.Item is RegisterTableModelView.RegisterEntry)
            {
                e.Accepted = FilterPage(e, vmin, vmax);
            }
        }

        /// <summary>
        /// Re-runs the three page filters, so that a change in the page size or in the entry
        /// indices shows up in the grids.
        /// </summary>
        private void RefreshFilter()
        {
            CollectionViewSource vl = (CollectionViewSource)FindResource("Page0RegisterList");

            if ((vl != null) && (vl.View != null))
            {
                vl.View.Refresh();
            }

            vl = (CollectionViewSource)FindResource("Page1RegisterList");

            if ((vl != null) && (vl.View != null))
            {
                vl.View.Refresh();
            }

            vl = (CollectionViewSource)FindResource("Page2RegisterList");

            if ((vl != null) && (vl.View != null))
            {
                vl.View.Refresh();
            }
        }

        /// <summary>
        /// A null sensor is ignored and the previous one stays. Otherwise the static and dynamic
        /// addresses are copied into the shared bus settings before the list is rebuilt and the
        /// grid visibility is set.
        /// </summary>
        internal void SetDevice(SensorDevice _sensor)
        {
            if (_sensor == null)
            {
                return;
            }
            sensor = _sensor;
            I2CStat.Address = (byte)sensor.DeviceAddress;
            I3CStat.Address = sensor.DynamicI3CAddress;
            QueryRegistersFromDevice(RegSet);
            adjustDisplay();
        }

        private RegisterTableModelView DMV = new RegisterTableModelView();

        public RegisterTable()
        {
            // The model view becomes the data context before InitializeComponent, so the XAML
            // bindings resolve against it when they load.
            this.DataContext = DMV;
            I3CStat = App.getI3C();
            I2CStat = App.getI2C();
            // Required to initialize variables
            InitializeComponent();
            SC = App.getSerialCommunication();
            EVK = App.getEVKProtocol();
            I2CStat = App.getI2C();
            I3CStat = App.getI3C();
        }

        public void SetPageRegister()
        {
            if (DMV.PageIndex < 0 || sensor == null)
            {
                return;
            }
            // Register 0x7F takes the page number in a single byte, so PageIndex above 255 is
            // truncated by the cast; a negative index or no device skips the page write.
            switch (sensor.communicationMode)
            {
                case SensorDevice.MODE_SELECT_I2C:
                    EVK.WriteGenericRegister(SC, I2CStat, RegisterDefs.P3H2840_PAGEREGISTERPOINTER, 1, new byte[] { (byte)DMV.PageIndex });
                    break;
                case SensorDevice.MODE_SELECT_I3C:
                    EVK.WriteGenericRegisterI3C(SC, I3CStat, RegisterDefs.P3H2840_PAGEREGISTERPOINTER, 1, new byte[] { (byte)DMV.PageIndex });
                    break;
            }
        }

        /// <summary>
        /// Thread entry for the read button, running off the UI thread. The page register is
        /// written first so that the reads that follow address the selected page.
        /// </summary>
        public void DoWork(object data)
        {
            System.Console.WriteLine("Static thread procedure. Data='{0}'", data);
            SetPageRegister();
            ReadAllRegisters();
            System.Console.WriteLine("Reading registers thread ended", data);
        }

        public void DoWorkWrite(object data)
        {
            System.Console.WriteLine("Static thread procedure. Data='{0}'", data);
            SetPageRegister();
            WriteAllRegisters();
            System.Console.WriteLine("Write registers thread ended", data);
        }

        private void buttonReadRegisters_Click(object sender, RoutedEventArgs e)
        {
            // Each click starts a separate thread and returns at once; nothing here waits for the
            // thread or keeps track of it.
            System.Threading.Thread t = new System.Threading.Thread(DoWork);
            t.Start();
        }

        /// <summary>
        /// Read one by one The Sensor Register Values
        /// </summary>
        private void ReadAllRegisters()
        {
            if (sensor == null)
            {
                return;
            }

            // Walks the sensor's register definitions for the current set, not the grid entries,
            // and stores each result by name.
            foreach (SensorRegister item in sensor.GetRegisterListSet(RegSet))
            {
                int nBytes = 0;
                // A new 150-byte buffer is made for each register, and the read call fills nBytes
                // to say how much of it holds data. If the mode matches neither case, nBytes stays
                // 0.
                byte[] outbuffer = new byte[150];

                switch (sensor.communicationMode)
                {
                    case SensorDevice.MODE_SELECT_I2C:
                        EVK.ReadGenericBuffer(SC, I2CStat, item.address, item.bytes_count, ref outbuffer, ref nBytes);
                        break;
                    case SensorDevice.MODE_SELECT_I3C:
                        EVK.ReadGenericBufferI3C(SC, I3CStat, item.address, item.bytes_count, ref outbuffer, ref nBytes);
                        break;
                }

                string hex = GeneralConfigurations.ByteToHex(outbuffer, nBytes);
                // Every grid entry with this name receives the value, and it is set from the
                // worker thread.
                UpdateRegisterValue(item.name, hex);
            }
        }

        private void WriteAllRegisters()
        {
            if (sensor == null)
            {
                return;
            }

            // Writes what the grid shows, not the sensor's stored values. Each entry's hex text is
            // parsed into a 100-byte buffer and sent with the byte count of the register found by
            // name; entries with no matching register are skipped.
            foreach (RegisterTableModelView.RegisterEntry item in DMV.RegisterList)
            {
                SensorRegister regFound = sensor.getRegisterByName(item.RegisterName, RegSet);
                byte[] bufferToWrite = new byte[100];
                GeneralConfigurations.HexStringtoByteArray(item.RegisterValue, ref bufferToWrite);
                if (regFound != null)
                {
                    switch (sensor.communicationMode)
                    {
                        case SensorDevice.MODE_SELECT_I2C:
                            EVK.WriteGenericRegister(SC, I2CStat, regFound.address, regFound.bytes_count, bufferToWrite);
                            break;

                        case SensorDevice.MODE_SELECT_I3C:
                            EVK.WriteGenericRegisterI3C(SC, I3CStat, regFound.address, regFound.bytes_count, bufferToWrite);
                            break;
                    }
                }
            }
        }

        private void UpdateRegisterValue(string name, string value)
        {
            foreach (RegisterTableModelView.RegisterEntry item in DMV.RegisterList.Where(entry => entry.RegisterName.Equals(name)))
            {
                item.RegisterValue = value;
            }
        }

        public string SerializeRegisters()
        {
            // Produces text such as REGISTERS=CTRL|01;STAT|0A 0B; with a semicolon after every
            // entry. Names and values are inserted as they are, without escaping.
            string result = PRM_REGISTERS + "=";
            foreach (RegisterTableModelView.RegisterEntry item in DMV.RegisterList)
            {
                result = result + item.RegisterName + "|" + item.RegisterValue + ";";
            }
            return result;
        }

        public void UnserializeRegisters(string serializedRegisters)
        {
            // Drops the "REGISTERS=" prefix by length only, without checking it; text shorter than
            // the prefix plus one changes nothing.
            if (serializedRegisters.Length <= PRM_REGISTERS.Length)
            {
                return;
            }
            serializedRegisters = serializedRegisters.Substring(PRM_REGISTERS.Length + 1);
            // The semicolon after the last entry leaves an empty final piece; Split('|') turns it
            // into a single element, so the length check skips it. Names not found in the list are
            // ignored by UpdateRegisterValue.
            string[] sRegsList = serializedRegisters.Split(';');
            foreach (string item in sRegsList)
            {
                string[] sRegs = item.Split('|');
                if (sRegs.Length == 2)
                {
                    UpdateRegisterValue(sRegs[0], sRegs[1]);
                }
            }
        }

        public void QueryRegistersFromDevice(RegisterSet regset)
        {
            // The collection is replaced before the checks, so a missing sensor or a null register
            // list leaves an empty table rather than the old one.
            DMV.RegisterList = new System.Collections.ObjectModel.ObservableCollection<RegisterTableModelView.RegisterEntry>();
            if (sensor == null)
            {
                return;
            }
            System.Collections.ObjectModel.Collection<SensorRegister> rlist = sensor.GetRegisterListSet(regset);
            if (rlist == null)
            {
                return;
            }
            int i = 0;
            foreach (SensorRegister item in rlist)
            {
                string value = "";
                if ((item.value != null) && (item.value.Length > 0))
                {
                    // For example, the bytes 0x12 0xAB give "12-AB" and then "12 AB"; a null or
                    // empty value is shown as an empty string.
                    value = BitConverter.ToString(item.value);
                    value = value.Replace('-', ' ');
                }
                // i is the zero-based position that the page filters test. The address is shown
                // with at least two hex digits, so 7 appears as 07.
                DMV.RegisterList.Add(new RegisterTableModelView.RegisterEntry(i, item.name, item.address.ToString("X2"), value, item.bytes_count));
                i++;
            }
        }

        private void buttonSaveRegisters_Click(object sender, RoutedEventArgs e)
        {
            // The file holds the serialized list as a single line, which WriteLine ends with a
            // newline.
            string RegistersToSave = SerializeRegisters();

            System.Collections.Generic.List<string> result = new System.Collections.Generic.List<string>();
            result.Add(RegistersToSave);

            SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            saveFileDialog.Title = "Save Register Set";
            saveFileDialog.CheckPathExists = true;
            saveFileDialog.DefaultExt = "reg";
            saveFileDialog.Filter = "Register files (*.rcfg)|*.rcfg|All files (*.*)|*.*";
            saveFileDialog.FilterIndex = 1;
            saveFileDialog.RestoreDirectory = true;

            if (true == saveFileDialog.ShowDialog())
            {
                using (System.IO.StreamWriter outputFile = new System.IO.StreamWriter(saveFileDialog.FileName))
                {
                    foreach (string item in result)
                    {
                        outputFile.WriteLine(item);
                    }
                }
            }
        }

        private void buttonLoadRegisters_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog theDialog = new Microsoft.Win32.OpenFileDialog();
            theDialog.Filter = "Register files (*.rcfg)|*.rcfg|All files (*.*)|*.*";
            theDialog.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            theDialog.FilterIndex = 1;
            string serializedRegisters = "";

            if (theDialog.ShowDialog() == true)
            {
                try
                {
                    // The whole file text goes to UnserializeRegisters; the newline after the last
                    // semicolon ends up in a piece that the '|' check drops. Only
                    // SecurityException is caught here.
                    serializedRegisters = System.IO.File.ReadAllText(theDialog.FileName);
                    UnserializeRegisters(serializedRegisters);
                }
                catch (System.Security.SecurityException ex)
                {
                    System.Windows.MessageBox.Show($"Security error.\n\nError message: {ex.Message}\n\n" +
                        $"Details:\n\n{ex.StackTrace}");
                }
            }
        }

        public void adjustDisplay()
        {
            // Shows as many grids as the list needs: with 10 per page, 10 entries show page 0
            // only, 15 show pages 0 and 1, and 11 to 40 show all three. Above 40 entries,
            // visibility is left as it was.
            if (DMV.RegisterList.Count <= RegisterPerPageDisplay)
            {
                page0.Visibility = Visibility.Visible;
                page1.Visibility = Visibility.Hidden;
                page2.Visibility = Visibility.Hidden;
                return;
            }

            if (DMV.RegisterList.Count <= (2 * RegisterPerPageDisplay))
            {
                page0.Visibility = Visibility.Visible;
                page1.Visibility = Visibility.Visible;
                page2.Visibility = Visibility.Hidden;
                return;
            }

            if (DMV.RegisterList.Count <= (4 * RegisterPerPageDisplay))
            {
                page0.Visibility = Visibility.Visible;
                page1.Visibility = Visibility.Visible;
                page2.Visibility = Visibility.Visible;
                return;
            }
        }

        /// <summary>
        /// The parameter RegSet hides the field, so the file is read into the set passed in and the
        /// table is rebuilt from that set. Returns false when there is no sensor or a
        /// SecurityException occurs.
        /// </summary>
        public bool LoadRegisterSet(string FileName, RegisterSet RegSet)
        {
            if (sensor == null)
            {
                return false;
            }
            try
            {
                sensor.ReadRegisterConfigurationFile(FileName, true, sensor.GetRegisterListSet(RegSet), PointerOffset);
                QueryRegistersFromDevice(RegSet);
                adjustDisplay();
                return true;
            }
            catch (System.Security.SecurityException ex)
            {
                System.Windows.MessageBox.Show($"Security error.\n\nError message: {ex.Message}\n\n" +
                    $"Details:\n\n{ex.StackTrace}");
                return false;
            }
        }

        private void buttonLoadRegistersConfig_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog theDialog = new Microsoft.Win32.OpenFileDialog();
            // Config files are offered as .txt, unlike the .rcfg files used by save and load, and
            // are loaded into the set held in the field RegSet.
            theDialog.Filter = "Register files (*.txt)|*.txt|All files (*.*)|*.*";
            theDialog.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            theDialog.FilterIndex = 1;

            if (theDialog.ShowDialog() == true)
            {
                LoadRegisterSet(theDialog.FileName, RegSet);
            }
        }

        private void buttonWriteRegisters_Click(object sender, RoutedEventArgs e)
        {
            // Runs DoWorkWrite on its own thread, so the page register is set before every grid
            // value is written.
            System.Threading.Thread t = new System.Threading.Thread(DoWorkWrite);
            t.Start();
        }

        /// <summary>
        /// SerializeRegisters writes this key before the '=' sign, and UnserializeRegisters skips
        /// its length plus one character.
        /// </summary>
        private const string PRM_REGISTERS = "REGISTERS";
        private int reg_per_page_display;

        private SensorDevice sensor;
        private RegisterSet RegSet;
    }
}
