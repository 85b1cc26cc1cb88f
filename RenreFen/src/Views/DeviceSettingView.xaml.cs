/*
 * A WPF user control that edits how the program talks to a device: serial (RS485) or TCP/IP
 * settings, a hex device address and a polling delay. It can also list devices found by an address
 * scan. SetApplicationSettings loads one AppSettings object into the view model and the child
 * controls. The text and combo handlers then write edits back into that same object, and
 * GetUpdatedApplicationSettings returns it. The Save button raises DeviceSettingSaved. A
 * BackgroundWorker runs ScanConnectedDevices off the UI thread while the app is offline, and its
 * progress reports refresh the grid and label using the IsScan* flags.
 */
using CytaLio;
using RenreFen.Models;
using static RenreFen.Services.MainCommandServices;
using RenreFen.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace RenreFen.Views {
    /// <summary>
    /// Interaction logic for DeviceSettingView.xaml
    /// </summary>
    public partial class DeviceSettingView : UserControl {
        public delegate void DeviceSettingSavedHandler(object sender, EventArgs e);
        /// <summary>
        /// Raised by the Save button with that button's sender and event args.
        /// </summary>
        public event DeviceSettingSavedHandler DeviceSettingSaved;
        /// <summary>
        /// Each view has its own worker; Dispose unhooks this view's handlers from it.
        /// </summary>
        private BackgroundWorker deviceBackgroundWorker;
        /// <summary>
        /// The null-conditional call means saving with no subscribers does nothing rather than
        /// throwing.
        /// </summary>
        protected virtual void OnDeviceSettingSaved(object sender, EventArgs e) {
            DeviceSettingSaved?.Invoke(sender, e);
        }
        /// <summary>
        /// Backing field for ComportList; the setter also hands the list to the serial settings
        /// control.
        /// </summary>
        private List<string> _ComportList;
          
        /// <summary>
        /// Created at field initialisation so the constructor can assign ScannedDevices;
        /// SetApplicationSettings may later replace ScannedDevices.
        /// </summary>
        private ViewModels.DeviceSettingViewModel deviceSettingViewModel = new ViewModels.DeviceSettingViewModel();
        /// <summary>
        /// Cache behind ActiveScanDevice, filled lazily from the detected list.
        /// </summary>
        private ScanDeviceAttribute m_ActiveScanDevice = null;

        #region Constructor
        /// <summary>
        /// Progress reporting is enabled so the scan code, given this worker, can raise
        /// ProgressChanged on the UI thread.
        /// </summary>
        public DeviceSettingView() {
            InitializeComponent();
            // Starts with an empty ScanDevices; SetApplicationSettings with an activeDevice
            // replaces it with one built from that device.
            deviceSettingViewModel.ScannedDevices = new CytaLio.ScanDevices();
            deviceBackgroundWorker = new BackgroundWorker();
            deviceBackgroundWorker.WorkerReportsProgress = true;
            deviceBackgroundWorker.WorkerSupportsCancellation = true;
            deviceBackgroundWorker.DoWork += new DoWorkEventHandler(deviceBackgroundWorker_DoWork);
            deviceBackgroundWorker.ProgressChanged += new ProgressChangedEventHandler(deviceBackgroundWorker_ProgressChanged);
            deviceBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(deviceBackgroundWorker_RunWorkerCompleted);
        }
        #endregion

        #region Properties
        public List<string> ComportList {
            get { return _ComportList; }
            set {
                _ComportList = value;
                serialSettingControl.ComPortList = _ComportList;
            }
        }
        /// <summary>
        /// Scan flags: ScanConnectedDevices sets IsScanStart and IsScanComplete.
        /// RefreshScanDeviceList(int) clears IsScanStart and IsScanPolled once the scan is
        /// complete, and it only updates the label while IsScanPolled is true.
        /// </summary>
        public bool IsScanDeviceSet { get; set; }
        public bool IsScanDeviceSetCompleted { get; set; }
        public bool IsScanPolled { get; set; }
        public bool IsScanStart { get; set; }
        public bool IsScanComplete { get; set; }
        /// <summary>
        /// Proxies the view model flag; each worker handler does nothing while it is true.
        /// </summary>
        public bool IsAppOnline {
            get { return deviceSettingViewModel.IsAppOnline; }
            set { deviceSettingViewModel.IsAppOnline = value; }
        }
        /// <summary>
        /// The setter creates a missing view model or ScannedDevices first, so the abort flag
        /// always lands on a live object.
        /// </summary>
        public bool IsAbortScan {
            get { return deviceSettingViewModel.ScannedDevices.IsAbortScan; }
            set {
                if (deviceSettingViewModel == null)
                    deviceSettingViewModel = new ViewModels.DeviceSettingViewModel();
                if (deviceSettingViewModel.ScannedDevices != null)
                    deviceSettingViewModel.ScannedDevices.IsAbortScan = value;
                else {
                    deviceSettingViewModel.ScannedDevices = new ScanDevices();
                    deviceSettingViewModel.ScannedDevices.IsAbortScan = value;
                }
            }
        }
        /// <summary>
        /// Picks the first detected device only when nothing is cached. Once set, it stays until
        /// the internal setter changes it, even if the detected list is later cleared. It returns
        /// null when nothing has been detected.
        /// </summary>
        public ScanDeviceAttribute ActiveScanDevice {
            get {
                if (m_ActiveScanDevice == null)
                    if (deviceSettingViewModel != null)
                        if (deviceSettingViewModel.ScannedDevices != null)
                            if (deviceSettingViewModel.ScannedDevices.DetectedDevices.Count > 0)
                                m_ActiveScanDevice = deviceSettingViewModel.ScannedDevices.DetectedDevices[0];
                return m_ActiveScanDevice;
            }
            internal set {
                m_ActiveScanDevice = value;
            }
        }
        #endregion

        #region Class Functions
        
        /// <summary>
        /// Returns the same AppSettings instance given to SetApplicationSettings, including edits
        /// made through the text and combo handlers, or null when none was set.
        /// </summary>
        public AppSettings GetUpdatedApplicationSettings() {
            if (deviceSettingViewModel != null)
                if (deviceSettingViewModel.ApplicationSettings != null)
                    return deviceSettingViewModel.ApplicationSettings;
                else
                    return null;
            else
                return null;
        }
        /// <summary>
        /// Clears earlier results, then scans each assigned address range with the settings object
        /// for the selected interface. If DeviceReference or its range list is null, nothing is
        /// scanned and IsScanComplete stays unchanged.
        /// </summary>
        public void ScanConnectedDevices(BackgroundWorker worker) {

            try {
                if (deviceSettingViewModel != null) {
                    deviceSettingViewModel.ScannedDevices.ClearDetectedDeviceList();
                    IsScanStart = true;
                    if (deviceSettingViewModel.ScannedDevices.DeviceReference != null) {
                        List<AddressRange> AssignedAddressList = deviceSettingViewModel.ScannedDevices.DeviceReference.AssignAddressRange;
                        object CommSettings;
                        // Any value other than RS485 selects the TCP/IP settings object.
                        if (deviceSettingViewModel.ApplicationSettings.ComInterface == DataCom.ComType.RS485)
                            CommSettings = deviceSettingViewModel.ApplicationSettings.PortSettings;
                        else
                            CommSettings = deviceSettingViewModel.ApplicationSettings.TCPIPSettings;
                        if (AssignedAddressList != null) {
                            if (AssignedAddressList.Count > 0) {
                                foreach (AddressRange Address in AssignedAddressList) {
                                    if (Address != null) {
                                        // The worker is passed along so the scan can report
                                        // progress; the ProgressChanged handler treats the
                                        // reported percentage as the address being scanned.
                                        deviceSettingViewModel.ScannedDevices.ExecuteScanDevicesFromSerialDevice(Address, worker, deviceSettingViewModel.ApplicationSettings.ComInterface, CommSettings, 50);
                                    }
                                }
                            }
                            else {
                                // An empty range list falls back to scanning 0xE0 through 0xFF, 32
                                // addresses.
                                deviceSettingViewModel.ScannedDevices.ExecuteScanDevicesFromSerialDevice(new AddressRange { StartAddress = 0xE0, EndAddress = 0xFF }, worker, deviceSettingViewModel.ApplicationSettings.ComInterface, CommSettings, 50);
                            }
                            // Set only after every range has returned, so RefreshScanDeviceList
                            // can hide the progress bar on its next call.
                            IsScanComplete = true;
                        }
                    }
                }
            }
            catch (Exception err) {
                // Rethrown to the caller; when called from DoWork, that handler's catch shows the
                // message.
                throw err;
            }
        }
        /// <summary>
        /// Returns a new empty ScanDeviceAttribute when no ScannedDevices exists, otherwise the
        /// result of querying that address with the static command set.
        /// </summary>
        public ScanDeviceAttribute GetActiveDeviceInformation(byte address) {

            ScanDeviceAttribute scanDevice = new ScanDeviceAttribute();
            try {
                if (deviceSettingViewModel.ScannedDevices != null) {
                    scanDevice = deviceSettingViewModel.ScannedDevices.GetActiveDeviceInformation(address, CaseCommandService.StaticCommands);
                }
            }
            catch (Exception ex) {
                throw ex;
            }
            return scanDevice;
        }
        public void AddDetectedDeviceToList(ScanDeviceAttribute deviceDetected) {
            try {
                if (deviceSettingViewModel != null) {
                    if (deviceSettingViewModel.ScannedDevices != null)
                        deviceSettingViewModel.ScannedDevices.AddDetectedDeviceToList(deviceDetected);
                }
            }
            catch (Exception ex) {
                throw ex;
            }
        }
        public void ClearDetectDeviceList() {
            try {
                if (deviceSettingViewModel != null) {
                    if (deviceSettingViewModel.ScannedDevices != null)
                        deviceSettingViewModel.ScannedDevices.ClearDetectedDeviceList();
                }
            }
            catch (Exception ex) {
                throw ex;
            }
        }
        /// <summary>
        /// Keeps a reference to AppSettings rather than a copy, so later edits in this view change
        /// the caller's object.
        /// </summary>
        public void SetApplicationSettings(AppSettings AppSettings, Device activeDevice = null) {
            try {
                if (deviceSettingViewModel == null)
                    deviceSettingViewModel = new DeviceSettingViewModel();
                deviceSettingViewModel.ApplicationSettings = AppSettings;
                // Always true here because of the check above.
                if (deviceSettingViewModel != null) {
                    serialSettingControl.PortSettings = deviceSettingViewModel.ApplicationSettings.PortSettings;
                    // A missing TCPIPSettings is created so the TCP control always has an object
                    // to bind and edit.
                    if (deviceSettingViewModel.ApplicationSettings.TCPIPSettings == null)
                        deviceSettingViewModel.ApplicationSettings.TCPIPSettings = new TCPIPSettings();
                    tcpSettingControl.TCPIPSettings = deviceSettingViewModel.ApplicationSettings.TCPIPSettings;
                    // The combo index is the ComType value (RS485 = 0, TCPIP = 1).
                    cmbComInterface.SelectedIndex = (int)deviceSettingViewModel.ApplicationSettings.ComInterface;
                    // Setting SelectedIndex above raises ComboBox_SelectionChanged only if the
                    // index changes, so the panels are set explicitly here as well.
                    ShowSettingDisplay(deviceSettingViewModel.ApplicationSettings.ComInterface);
                    appSettingGrid.DataContext = deviceSettingViewModel.ApplicationSettings;
                    // Address 10 becomes "A" and then "0A". Setting Text raises
                    // TxtHexAddress_TextChanged, which parses it back into DeviceAddress and into
                    // any ActiveDevice already set.
                    txtHexAddress.Text = deviceSettingViewModel.ApplicationSettings.DeviceAddress.ToString("X").PadLeft(2, '0');
                    // The "0" format rounds to a whole number, so a delay of 250 shows as "250".
                    txtPollingDelay.Text = String.Format("{0:0}", deviceSettingViewModel.ApplicationSettings.PollingDelay);
                    txtActiveConfig.Text = AppSettings.SelectedConfigurationFile;
                    if (activeDevice != null) {
                        deviceSettingViewModel.ActiveDevice = activeDevice;
                        // Replacing ScannedDevices drops any earlier detected list and abort flag.
                        deviceSettingViewModel.ScannedDevices = new CytaLio.ScanDevices(deviceSettingViewModel.ActiveDevice);
                    }
                    // DataContext is assigned last so bindings see the fully loaded view model.
                    this.DataContext = deviceSettingViewModel;
                }
            }
            catch (Exception ex) {
                throw ex;
            }
        }
        /// <summary>
        /// Writing the hex text re-enters TxtHexAddress_TextChanged, which parses the same value
        /// again and also updates ActiveDevice.Address if one is set.
        /// </summary>
        public void ChangeDefaultAddress(byte Address) {
            try {
                if (deviceSettingViewModel.ApplicationSettings != null) {
                    deviceSettingViewModel.ApplicationSettings.DeviceAddress = Address;
                    txtHexAddress.Text = deviceSettingViewModel.ApplicationSettings.DeviceAddress.ToString("X").PadLeft(2, '0');
                }
            }
            catch (Exception er) {
                throw er;
            }
        }
        /// <summary>
        /// Called from ProgressChanged on the UI thread. Address 0xE5 shows "0xE5", and 7 shows
        /// "0x07" after padding. Completion hides the progress border and resets the start and poll
        /// flags, but not IsScanComplete.
        /// </summary>
        public void RefreshScanDeviceList(int scanDeviceAddress) {
            try {
                if (IsScanStart) {
                    if (deviceSettingViewModel != null) {
                        RefreshScanDeviceList();
                        if (IsScanPolled) {
                            progressLabel.Content = "SCANNING DEVICE ADDRESS 0x" + scanDeviceAddress.ToString("X").PadLeft(2, '0');
                            if (IsScanComplete) {
                                borderProgressBar.Visibility = Visibility.Hidden;
                                IsScanPolled = false;
                                IsScanStart = false;
                            }
                        }
                    }
                }
            }
            catch (Exception er) {
                throw er;
            }
        }
        /// <summary>
        /// Returns display names in list order, or an empty list for null or empty input.
        /// </summary>
        private List<string> GetConfigList(List<Device> list) {
            List<string> configList = new List<string>();
            if (list != null) {
                if (list.Count > 0) {
                    foreach (Device device in list)
                        configList.Add(device.ConfigDisplayName);
                }
            }
            return configList;
        }
        /// <summary>
        /// Same as the Device overload but takes each configuration's Name.
        /// </summary>
        private List<string> GetConfigList(List<DeviceConfiguration> list) {
            List<string> configList = new List<string>();
            if (list != null) {
                if (list.Count > 0) {
                    foreach (DeviceConfiguration device in list)
                        configList.Add(device.Name);
                }
            }
            return configList;
        }
        /// <summary>
        /// Pushes a nested dispatcher frame on the calling thread's dispatcher. A
        /// Background-priority callback then ends that frame, so queued work of higher priority,
        /// such as rendering and input, runs before this returns.
        /// </summary>
        public void DoEvents() {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
                new DispatcherOperationCallback(delegate (object f) {
                    ((DispatcherFrame)f).Continue = false;

                    return null;
                }), frame);
            Dispatcher.PushFrame(frame);
        }
        /// <summary>
        /// Items.Refresh re-reads the collection, so devices added to an already bound list still
        /// appear in the grid.
        /// </summary>
        public void RefreshScanDeviceList() {
            try {
                if (deviceSettingViewModel != null) {
                    if (deviceSettingViewModel.ScannedDevices != null) {
                        deviceListDataGrid.ItemsSource = deviceSettingViewModel.ScannedDevices.DetectedDevices;
                        deviceListDataGrid.Items.Refresh();
                    }
                }
            }
            catch (Exception ex) {
                throw ex;
            }
        }
        /// <summary>
        /// A ComType other than RS485 or TCPIP leaves both panels as they were.
        /// </summary>
        private void ShowSettingDisplay(CytaLio.DataCom.ComType comInterface) {
            try {
                if (comInterface == DataCom.ComType.RS485) {
                    serialSettingControlBorder.Visibility = Visibility.Visible;
                    tcpSettingControlBorder.Visibility = Visibility.Hidden;
                }
                else if (comInterface == DataCom.ComType.TCPIP) {
                    serialSettingControlBorder.Visibility = Visibility.Hidden;
                    tcpSettingControlBorder.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Runs on a worker thread: its catch shows the error through the UI thread that created
        /// the TextBlock.
        /// </summary>
        void deviceBackgroundWorker_DoWork(object sender, DoWorkEventArgs e) {
            try {
                // Uses the view's worker field rather than sender, so progress reports go through
                // this view's handlers.
                if (!IsAppOnline) {
                    ScanConnectedDevices(deviceBackgroundWorker);
                }
            }
            catch (Exception ex) {
                Dispatcher.Invoke(() => txtstatusDisplay.Text = "Error -> " + ex.Message);
            }
        }
        /// <summary>
        /// BackgroundWorker raises this on the UI thread, so controls are touched directly without
        /// Dispatcher.Invoke.
        /// </summary>
        void deviceBackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e) {
            try {
                if (!IsAppOnline) {
                    RefreshScanDeviceList(e.ProgressPercentage);
                }
            }
            catch (Exception ex) {
                txtstatusDisplay.Text = "Error -> " + ex.Message;
            }
        }
        /// <summary>
        /// Hides the progress border even if the scan never set IsScanComplete; DoWork already
        /// caught its own errors, so e.Error is not read.
        /// </summary>
        void deviceBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            try {
                if (!IsAppOnline) {
                    borderProgressBar.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex) {
                txtstatusDisplay.Text = "Error -> " + ex.Message;
            }
        }

        /// <summary>
        /// Removing a newly created delegate works because delegates to the same method on the same
        /// instance compare equal. Only the handlers are detached.
        /// </summary>
        public void Dispose() {
            deviceBackgroundWorker.DoWork -= new DoWorkEventHandler(deviceBackgroundWorker_DoWork);
            deviceBackgroundWorker.ProgressChanged -= new ProgressChangedEventHandler(deviceBackgroundWorker_ProgressChanged);
            deviceBackgroundWorker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(deviceBackgroundWorker_RunWorkerCompleted);
        }



        #region Control Click or Event Render
        /// <summary>
        /// Any change reported by the serial settings control enables Save.
        /// </summary>
        private void SerialSettingsUserControl_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            btnSaveAppSettings.IsEnabled = true;
            Console.WriteLine("Device Setting Changed Detected");
        }

        /// <summary>
        /// The status text is set before subscribers run, and an exception thrown by a subscriber
        /// replaces it with the error.
        /// </summary>
        private void BtnSaveAppSettings_Click(object sender, RoutedEventArgs e) {
            try {
                txtstatusDisplay.Text = "Device Settings Save";
                OnDeviceSettingSaved(sender, e);
            }
            catch(Exception err) {
                txtstatusDisplay.Text = "Error -> " + err.Message;
            }
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e) {

        }

        /// <summary>
        /// "1A" parses to 26. Empty, non-hex or too-large text such as "100" throws, so the catch
        /// writes 0 and "00". That write re-enters this handler and parses 0 cleanly before the
        /// catch sets the error status, so the error stays visible.
        /// </summary>
        private void TxtHexAddress_TextChanged(object sender, TextChangedEventArgs e) {
            try {
                if (deviceSettingViewModel.ApplicationSettings != null) {
                    byte addr = Byte.Parse(txtHexAddress.Text, NumberStyles.HexNumber);
                    deviceSettingViewModel.ApplicationSettings.DeviceAddress = addr;
                    if (deviceSettingViewModel.ActiveDevice != null)
                        deviceSettingViewModel.ActiveDevice.Address = addr;
                }
            }
            catch (Exception err) {
                deviceSettingViewModel.ApplicationSettings.DeviceAddress = 0;
                txtHexAddress.Text = "00";
                txtstatusDisplay.Text = "Error -> " + err.Message;
            }
        }

        /// <summary>
        /// Empty text or a single space means a delay of 0. Text that cannot parse, including a
        /// non-zero fractional part such as "1.5", resets to "0". That reset re-enters this handler
        /// and clears the status before the catch writes the error.
        /// </summary>
        private void TxtPollingDelay_TextChanged(object sender, TextChangedEventArgs e) {
            try {
                if (deviceSettingViewModel.ApplicationSettings != null) {
                    if (txtPollingDelay.Text != "" && txtPollingDelay.Text != " ") {
                        deviceSettingViewModel.ApplicationSettings.PollingDelay = Int32.Parse(txtPollingDelay.Text, NumberStyles.Number);
                    }
                    else
                        deviceSettingViewModel.ApplicationSettings.PollingDelay = 0;
                    // Clears an earlier parse error once a value is accepted.
                    txtstatusDisplay.Text = "";
                }
            }
            catch (Exception err) {
                txtPollingDelay.Text = "0";
                txtstatusDisplay.Text = "Error -> " + err.Message;
            }
        }

        private void SerialSettingControl_Loaded(object sender, RoutedEventArgs e) {

        }

        /// <summary>
        /// Scanning from this view is not available; the button only shows an information box.
        /// </summary>
        private void BtnScanDevice_Click(object sender, RoutedEventArgs e) {
            MessageBox.Show("Not Supported as of the moment.", "Detail", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Like the scan button, this only shows an information box.
        /// </summary>
        private void BtnStopScanDevice_Click(object sender, RoutedEventArgs e) {
            MessageBox.Show("Not Supported as of the moment.", "Detail", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Like the scan button, this only shows an information box.
        /// </summary>
        private void BtnSetDevice_Click(object sender, RoutedEventArgs e) {
            MessageBox.Show("Not Supported as of the moment.", "Detail", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void DeviceListDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e) {

        }

        /// <summary>
        /// Keystrokes are filtered by the shared control filter before they reach the text, so the
        /// TextChanged parse mostly sees numeric input.
        /// </summary>
        private void TxtPollingDelay_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            try {
                RenreFen.Components.baseControlFilter.AllowDecimalValueOnly(sender, e);
            }
            catch (Exception ex) {
                throw ex;
            }
        }

        private void TcpSettingControl_PropertyChanged(object sender, PropertyChangedEventArgs e) {

        }

        private void TcpSettingControl_Loaded(object sender, RoutedEventArgs e) {

        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            try {
                // The combo index is cast directly to ComType, so item order (Serial, then TCP/IP)
                // must match the enum values. The choice is stored in the settings that Save
                // writes and hands to DataCom. An index of -1 matches neither branch and leaves the
                // panels unchanged.
                if (deviceSettingViewModel.ApplicationSettings != null)
                    deviceSettingViewModel.ApplicationSettings.ComInterface = (DataCom.ComType)cmbComInterface.SelectedIndex;
                // Runs even when no settings are loaded, so the visible panel always follows the
                // combo.
                ShowSettingDisplay((DataCom.ComType)cmbComInterface.SelectedIndex);
            }
            catch (Exception ex) {
                throw ex;
            }
        }
        #endregion


        #endregion
    }
}
