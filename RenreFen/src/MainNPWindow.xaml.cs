/*
 * Runs the main window of a tool that finds a case device and its module slots over an RS485 or
 * TCP/IP link, then keeps reading and writing it from a background loop. Loading the window
 * configures the link and starts the detection worker. When detection finishes online, the module
 * services are wired to the detected slots, a startup read fills the views and the main worker
 * starts its polling loop, which runs until isPolled is cleared or isAbort is set. Most device
 * requests from the views are not sent by the UI handlers: they raise flags on a view, on the view
 * model or on this window, the loop performs the exchange on its own thread, and its
 * ProgressChanged handler, which runs on the UI thread, refreshes the views and clears the flags.
 * Simulation and offline modes instead edit the shared ConfigurationDataFile with no device
 * attached.
 */
using RenreFen.Models;
using RenreFen.Services;
using RenreFen.ViewModels;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using CytaLio;
using System.Diagnostics;
using RenreFen.Views;
using static RenreFen.Services.AutoDetection;
using System.Windows.Media.Imaging;

namespace RenreFen
{
    /// <summary>
    /// Interaction logic for MainNPWindow.xaml
    /// </summary>
    public partial class MainNPWindow : Window
    {
        /// <summary>
        /// Detector shared by nearly every handler in this window. It is created in Window_Loaded
        /// only when the view model has a command list. It holds the detection result that the rest
        /// of the window reads: active mode, case model, detected and dual-output slots, the
        /// per-slot models and the device address. It is static, so it outlives this window
        /// instance.
        /// </summary>
        private static AutoDetection autodetect;
        /// <summary>
        /// Owner of the case and per-module command services, created in Window_Loaded with the
        /// configured address and polling delay and moved to another address only through
        /// SetAddress or ExecuteSetAddressToDevice. Several services are reached through static
        /// members of MainCommandServices rather than through this instance, so they are shared
        /// with the views that use them.
        /// </summary>
        private MainCommandServices mainCommandServices;
        /// <summary>
        /// Product model looked up from the detected model string in ExecuteCheckCaseModel. It is
        /// null when the reference table has no match, and then the detection progress handler
        /// takes its else branch instead of showing a product name.
        /// </summary>
        private NPModel caseModel;
        /// <summary>
        /// Data context of the window. It holds the application settings, the active device, the
        /// command list, the status line text, the page title and the write-request flags that the
        /// main loop polls on each pass.
        /// </summary>
        MainViewModel modelReference = new MainViewModel();
        string Version = "V00.12.18";
        private DashboardViewModel dashboardViewModel = new DashboardViewModel();
        /// <summary>
        /// Page the main loop serves on each pass. The navigation handlers set it together with the
        /// tab selection, and it decides which monitoring read the loop performs: case, module or
        /// dashboard, or a one-second pause for the other pages.
        /// </summary>
        private MainViewModel.Pages activePage = MainViewModel.Pages.Dashboard;
        /// <summary>
        /// Model names per slot, index 0 for slot 1. The whole array is replaced by the
        /// reference-table lookup after detection, after a profile load and after a simulated part
        /// number change, and it is indexed by the 0-based slot when a module detail page opens.
        /// </summary>
        private string[] moduleModels = new string[Device.MaxModule];
        /// <summary>
        /// Same role as moduleModels for the second output of dual-output modules. It is filled
        /// only when some detected module has a second output.
        /// </summary>
        private string[] moduleModelsOutput2 = new string[Device.MaxModule];
        /// <summary>
        /// 0-based slot of the last enable or disable click on the dashboard. The loop consumes it
        /// when IsWriteModuleOperationPolled is set, together with WriteModuleEnableState and
        /// isModuleSecondOutputClicked.
        /// </summary>
        private int ActiveSlotDashboardModuleEnable = 0;
        /// <summary>
        /// 0-based slot used by the last output trim write, taken from the module view when that
        /// write starts.
        /// </summary>
        private int ActiveModule = 0;
        /// <summary>
        /// Context menu entries for slots 1 to 16 in order, so entry i belongs to 0-based slot i.
        /// The constructor fills the array and SetContextMenuForDetectedModule shows or collapses
        /// each entry to match the detected modules.
        /// </summary>
        private MenuItem[] detailContextMenuItem = new MenuItem[Device.MaxModule];
        /// <summary>
        /// True from a successful online detection, set in ExecuteCheckCaseModel, until the main
        /// loop ends. It is the loop's run condition and also gates the main progress handler, so
        /// clearing it stops polling after the pass in progress.
        /// </summary>
        private bool isPolled = false;
        /// <summary>
        /// Set when the link is found down or when the user stops polling. The loop exits at the
        /// end of the pass in which it is seen, and RunWorkerCompleted clears it so the next loop
        /// run is not stopped after its first pass.
        /// </summary>
        private bool isAbort = false;
        /// <summary>
        /// Error state of the last exchange, taken from the reported command or from the command
        /// services. The progress handler uses it to choose between the error icon and the
        /// connected icon.
        /// </summary>
        private bool isError = false;
        /// <summary>
        /// Handshake flag between the detection worker and its progress handler. It is set before a
        /// progress report so that the UI thread writes the case model name once, and cleared there
        /// after use.
        /// </summary>
        private bool processUpdateCaseModel = false;
        /// <summary>
        /// Set by the case detail view's tab event and consumed once in the progress handler, which
        /// copies the view's active tab name into the page title.
        /// </summary>
        private bool isCaseDetailTabChange = false;
        /// <summary>
        /// Set only in online mode by the module detail view's tab event. It is consumed like
        /// isCaseDetailTabChange, and while it is set TabControl_SelectionChanged leaves the page
        /// title alone.
        /// </summary>
        private bool isModuleDetailTabChange = false;
        /// <summary>
        /// Decides on each pass whether the dashboard monitoring read runs; it is recomputed every
        /// pass from the active page, so it never carries over from the previous page.
        /// </summary>
        private bool isProceed = false;
        /// <summary>
        /// Whether the dashboard click that requested an enable write was on a module's second
        /// output. The loop uses it to choose the output-2 enable call over the output-1 call.
        /// </summary>
        private bool isModuleSecondOutputClicked = false;
        private bool isModuleSecondOutputActive = false;
        /// <summary>
        /// Power state captured when the power checkbox is clicked. The loop writes it through
        /// EnableMainOperation and then clears the write request.
        /// </summary>
        private bool isPowerButtonEnable = false;
        private bool isPowerButtonVisible = false;
        /// <summary>
        /// Requested enable state for the dashboard slot write, copied from the dashboard view
        /// together with the slot.
        /// </summary>
        private bool WriteModuleEnableState = false;
        /// <summary>
        /// Running AND of every module verification and of the case verification in one
        /// configuration-file update. It is set back to true at the start of each run, so one
        /// failed run does not mark the next one failed.
        /// </summary>
        private bool isConfigUpdateSuccessful = true;
        /// <summary>
        /// Request for the loop to read the configuration of every present module output before an
        /// online profile save. The save click sets it and the loop clears it after the read.
        /// </summary>
        private bool isConfigSaveReadPolled = false;
        /// <summary>
        /// Set by the loop once that read has finished. The progress handler then performs the save
        /// on the UI thread and clears it, which completes the two-step online save.
        /// </summary>
        private bool isConfigSaveReadCompleted = false;
        /// <summary>
        /// True while the firmware update runs on the worker thread inside a loop pass, and false
        /// again when that call returns.
        /// </summary>
        private bool cancellingTabSelectionChange = false;
        /// <summary>
        /// Configuration profile shared with the setup view. Its change flags are handed to the
        /// case and module views, and in simulation mode it is the only store of the edited
        /// settings. Loading a file in simulation mode replaces this instance with the one the
        /// setup view loaded.
        /// </summary>
        private ConfigurationDataFile ConfigurationDataFile = new ConfigurationDataFile();

        /// <summary>
        /// Static workers: the main loop runs on one and detection on the other. Every start is
        /// guarded by IsBusy, because starting a BackgroundWorker that is already running throws.
        /// </summary>
        private static BackgroundWorker mainBackgroundWorker = new BackgroundWorker();
        private static BackgroundWorker autoDetectBackgroundWorker = new BackgroundWorker();
        /// <summary>
        /// Tracks the maximise toggle of the window commands; being static, it is shared by every
        /// instance of this window.
        /// </summary>
        private static bool _maximized = false;

        public MainNPWindow()
        {
           
            try
            {
                // The named controls must exist before the handlers below are attached to them, so
                // component initialisation comes first.
                InitializeComponent();
                // Both workers report progress and both can be cancelled from the error paths;
                // ReportProgress throws when progress reporting is off, so these switches are
                // needed before any run.
                autoDetectBackgroundWorker.WorkerSupportsCancellation = true;
                autoDetectBackgroundWorker.WorkerReportsProgress = true;
                autoDetectBackgroundWorker.DoWork += new DoWorkEventHandler(autoDetectBackgroundWorker_DoWork);
                autoDetectBackgroundWorker.ProgressChanged += new ProgressChangedEventHandler(autoDetectBackgroundWorker_ProgressChanged);
                autoDetectBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(autoDetectBackgroundWorker_RunWorkerCompleted);

                mainBackgroundWorker.WorkerReportsProgress = true;
                mainBackgroundWorker.WorkerSupportsCancellation = true;
                mainBackgroundWorker.DoWork += new DoWorkEventHandler(mainBackgroundWorker_DoWork);
                mainBackgroundWorker.ProgressChanged += new ProgressChangedEventHandler(mainBackgroundWorker_ProgressChanged);
                mainBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(mainBackgroundWorker_RunWorkerCompleted);

                // Hooked to the tab items' current-item change, which is raised before the
                // selection moves, so a switch can still be cancelled while data logging runs.
                mainTabControl.Items.CurrentChanging += new CurrentChangingEventHandler(mainTabControl_CurrentChanging);
                CaseDetailViewUserControl.TabSelectionChanged += new DetailsView.TabSelectionChangedHandler(CaseDetailViewUserControl_TabSelectionChanged); ;
                CaseDetailViewUserControl.ModuleSelectionChanged += new DetailsView.ActiveModuleSelectionChangeHandler(CaseDetailViewUserControl_ModuleSelectionChanged);
                CaseDetailViewUserControl.ModelIDSelectionChanged += new DetailsView.ModelIDSelectionChangeHandler(CaseDetailViewUserControl_ModelIDSelectionChanged);
                ConfigurationSetupFileUserControl.SaveSetupConfigurationFileClicked += new ConfigurationSetupFileView.SaveSetupConfigurationFileEventHandler(ConfigurationSetupFileUserControl_SaveSetupConfigurationFileClicked);
                ConfigurationSetupFileUserControl.LoadSetupConfigurationFileClicked += new ConfigurationSetupFileView.LoadSetupConfigurationFileEventHandler(ConfigurationSetupFileUserControl_LoadSetupConfigurationFileClicked);
                ModuleDetailViewUserControl.ModulePartNumberSelectionChanged += new ModuleDetailsView.ModulePartNumberSelectionChangeHandler(ModuleDetailViewUserControl_ModulePartNumberSelectionChanged);
                ModuleDetailViewUserControl.ModuleCodeTextChanged += new ModuleDetailsView.ModuleCodeTextChangeHandler(ModuleDetailViewUserControl_ModuleCodeTextChanged);
                ModuleDetailViewUserControl.DualOutputModuleSelectOutputChanged += new ModuleDetailsView.DualOutputModuleSelectOutputChangeHandler(ModuleDetailViewUserControl_DualOutputModuleSelectOutputChanged);
  
                DeviceSettingViewUserControl.DeviceSettingSaved += new DeviceSettingView.DeviceSettingSavedHandler(DeviceSettingViewUserControl_DeviceSettingSaved);
                DashboardViewUserControl.ModuleEnableClicked += new DashboardView.ModuleEnableClickHandler(DashboardViewUserControl_ModuleEnableClicked);
                ModuleDetailViewUserControl.TabSelectionChanged += new ModuleDetailsView.TabSelectionChangedHandler(ModuleDetailViewUserControl_TabSelectionChanged); ;
                // Module view events count as internal until the main loop starts;
                // RunWorkerCompleted clears this just before launching the loop, and a reconnect
                // from the refresh icon sets it again.
                ModuleDetailViewUserControl.IsEventInternal = true;
                this.MouseDown += new MouseButtonEventHandler(Window_MouseDown);

                // Replaces the placeholder array with the sixteen slot entries in slot order, so
                // SetContextMenuForDetectedModule can index them by 0-based slot.
                detailContextMenuItem = new MenuItem[] { Slot1_ModuleMenuItem, Slot2_ModuleMenuItem, Slot3_ModuleMenuItem, Slot4_ModuleMenuItem, Slot5_ModuleMenuItem, Slot6_ModuleMenuItem, Slot7_ModuleMenuItem, Slot8_ModuleMenuItem, Slot9_ModuleMenuItem, Slot10_ModuleMenuItem, Slot11_ModuleMenuItem, Slot12_ModuleMenuItem, Slot13_ModuleMenuItem, Slot14_ModuleMenuItem, Slot15_ModuleMenuItem, Slot16_ModuleMenuItem };
            }
            catch (Exception ex)
            {
                // A failure during initialisation is written to the debugger view instead of
                // stopping the window from opening.
                DebuggerViewUserControl.UpdateSerialOutput("Application Initialization Error: " + ex.Message);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                modelReference.ActionPageString = "Dashboard";
                modelReference.AppVersion = Version;

                // The command generator and the case view's temperature labels follow the active
                // device before any command is built or any value shown.
                CommandGenerator.SetDevice(modelReference.ActiveDevice);
                CaseDetailViewUserControl.UpdateTemperatureLabel(modelReference.ActiveDevice.TemperatureLabels);

                // Offers the serial ports present on this machine in the settings view.
                DeviceSettingViewUserControl.ComportList = CytaLio.ComInterface.DeviceRS485.GetPortNames().ToList();
                DeviceSettingViewUserControl.SetApplicationSettings(modelReference.MainAppSetting, modelReference.ActiveDevice);

                if (modelReference != null)
                {
                    // The link is configured with the settings that belong to the chosen
                    // interface: port settings for RS485, address settings for TCP/IP. Any other
                    // interface value leaves the link unconfigured.
                    if (modelReference.MainAppSetting.ComInterface == DataCom.ComType.RS485)
                    {
                        DataCom.SetDevice(modelReference.MainAppSetting.ComInterface, modelReference.MainAppSetting.PortSettings);
                    }
                    else if (modelReference.MainAppSetting.ComInterface == DataCom.ComType.TCPIP)
                    {
                        DataCom.SetDevice(modelReference.MainAppSetting.ComInterface, modelReference.MainAppSetting.TCPIPSettings);
                    }

                    // Without a command list neither the command services nor the detector are
                    // created, and detection does not start.
                    if (modelReference.CommandList != null)
                    {
                        DebuggerViewUserControl.DeviceAddress = modelReference.MainAppSetting.DeviceAddress;
                        DebuggerViewUserControl.UploadCommands(modelReference.CommandList);

                        mainCommandServices = new MainCommandServices(modelReference.MainAppSetting.DeviceAddress);
                        mainCommandServices.PollingDelay = modelReference.MainAppSetting.PollingDelay;

                        // The detector takes the same address and polling delay as the services.
                        // Its isPolled flag marks a detection run as pending until the completion
                        // handler processes it.
                        autodetect = new AutoDetection(modelReference.ActiveDevice, modelReference.MainAppSetting.DeviceAddress, modelReference.MainAppSetting.PollingDelay);
                        autodetect.isPolled = true;

                        // The skip button stays visible until detection completes, whichever way
                        // it ends.
                        btnSkipScan.Visibility = Visibility.Visible;

                        // The IsBusy check keeps the static worker from being started twice, which
                        // would throw.
                        if (!autoDetectBackgroundWorker.IsBusy)
                            autoDetectBackgroundWorker.RunWorkerAsync();
                    }
                }

                // Bindings see the view model only after the settings and services above are in
                // place.
                this.DataContext = modelReference;
            }
            catch (Exception ex)
            {
                DebuggerViewUserControl.UpdateSerialOutput("Application Loaded Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Records a module tab change only in online mode; the progress handler later copies the
        /// new tab name into the page title.
        /// </summary>
        private void ModuleDetailViewUserControl_TabSelectionChanged(object sender, EventArgs e)
        {
            if (autodetect.ActiveMode == AutoDetection.UIMode.OnlineMode)
            {
                Console.WriteLine("Module Selection Tab Changed");
                isModuleDetailTabChange = true;
            }
        }

        private void DashboardViewUserControl_ModuleEnableClicked(object sender, EventArgs e)
        {
            try
            {
                // The dashboard reports slots counted from 1; for example slot 3 becomes index 2,
                // while a value of 0 is kept as index 0.
                if (DashboardViewUserControl.ActiveModuleSlotParameterClicked > 0)
                    ActiveSlotDashboardModuleEnable = DashboardViewUserControl.ActiveModuleSlotParameterClicked - 1;
                else
                    ActiveSlotDashboardModuleEnable = DashboardViewUserControl.ActiveModuleSlotParameterClicked;
                isModuleSecondOutputClicked = DashboardViewUserControl.IsModuleSecondOutputClicked;
                WriteModuleEnableState = DashboardViewUserControl.WriteModuleEnableState;
                // In simulation mode the change is applied to the profile at once; online it is
                // queued, and the loop sends it on its next pass.
                if (autodetect.ActiveMode == AutoDetection.UIMode.SimulationMode)
                {
                    SetModuleEnableSimulationMode(ActiveSlotDashboardModuleEnable, WriteModuleEnableState);
                }
                else
                {
                    // Sets the services' skip flag before raising the write request that the loop
                    // picks up on its next pass.
                    SkipMainReadExecution(true);
                    modelReference.IsWriteModuleOperationPolled = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void mainTabControl_CurrentChanging(object sender, CurrentChangingEventArgs e)
        {
            if (e.IsCancelable)
            {
                // While a data-logging sequence is polled, leaving the Dashboard, Case Details or
                // Module Details tab is refused with a message; with no sequence, or from any
                // other tab, the change goes ahead.
                if (MainCommandServices.MainCommandSequenceService != null)
                {
                    if (MainCommandServices.MainCommandSequenceService.IsPolled)
                    {
                        if (mainTabControl.SelectedItem == tabDashboard)
                        {
                            MessageBox.Show("Data Logging is currently Active. Moving to Dashboard not allowed for the moment.");
                            e.Cancel = true;
                        }
                        else if (mainTabControl.SelectedItem == tabCaseDetails)
                        {
                            MessageBox.Show("Data Logging is currently Active. Moving to Case Details not allowed for the moment.");
                            e.Cancel = true;
                        }
                        else if (mainTabControl.SelectedItem == tabModuleDetails)
                        {
                            MessageBox.Show("Data Logging is currently Active. Moving to Module Details not allowed for the moment.");
                            e.Cancel = true;
                        }
                    }
                }
            }
        }

        private void CaseDetailViewUserControl_TabSelectionChanged(object sender, EventArgs e)
        {
            Console.WriteLine("Case Detail View Tabl Change to " + modelReference.ActionPageString);
            // Only raises the flag; the progress handler copies the new tab name to the title on
            // its next report.
            isCaseDetailTabChange = true;
        }
       
        private void autoDetectBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker bw = sender as BackgroundWorker;
            try
            {
                // Detection runs only if the detector has commands, in this order: address scan,
                // mode check, case model lookup, then the per-slot model reads.
                // ExecuteCheckCaseModel depends on the mode set by CheckActiveMode, and
                // ExecuteModuleModelCommand passes on the isPolled value that
                // ExecuteCheckCaseModel sets.
                if (autodetect.Commands != null)
                {
                    autodetect.ExecuteScannedDevice(bw);
                    autodetect.CheckActiveMode();
                    ExecuteCheckCaseModel();
                    ExecuteModuleModelCommand();
                    
                }
            }
            catch (Exception ex)
            {
                // An exception ends detection; the completion handler still runs afterwards and
                // decides the mode from whatever the detector holds.
                Console.WriteLine("Error: " + ex.Message);
                SetRefreshButtonImage(false, false);
                mainBackgroundWorker.CancelAsync();
                DebuggerViewUserControl.UpdateSerialOutput("Auto Detection Background Worker Error: " + ex.Message);
            }
        }

        private void autoDetectBackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Reports that arrive after the completion handler has cleared the detector's isPolled
            // flag are ignored.
            if (autodetect.isPolled)
            {
                string comPortAddressString = "";
                // The user state is the command just sent, or null for the plain status reports
                // sent from ExecuteCheckCaseModel and ExecuteModuleModelCommand.
                Command command = (Command)e.UserState;
                Console.WriteLine("Auto Detect Progress Event Activated");

                if (command != null)
                {
                    // During the address sweep the progress value is the address being tried,
                    // shown as two hex digits; for example 10 is shown as 0x0A and 255 as 0xFF.
                    if (autodetect.isScanAddressDevicePolled)
                    {
                        if (modelReference != null)
                            if (modelReference.MainAppSetting != null)
                                if (modelReference.MainAppSetting.PortSettings != null)
                                {
                                    comPortAddressString = "[" + modelReference.MainAppSetting.PortSettings.PortName + "]";
                                    if (modelReference.MainAppSetting.ComInterface == DataCom.ComType.RS485)
                                    {
                                        comPortAddressString = "[" + modelReference.MainAppSetting.PortSettings.PortName + "]";
                                    }
                                    else if (modelReference.MainAppSetting.ComInterface == DataCom.ComType.TCPIP)
                                    {
                                        comPortAddressString = "[" + modelReference.MainAppSetting.TCPIPSettings.IpAddress + "]";
                                    }
                                    modelReference.StatusString = string.Format("Auto Scan Detection on {0} Device Address: 0x{1} Ongoing...  Please Wait...", comPortAddressString, e.ProgressPercentage.ToString("X").PadLeft(2, '0'));
                                }
                    }
                    else
                    {
                        // After the sweep each detection command is echoed to the status line with
                        // its register and name, and to the debugger view.
                        modelReference.StatusString = string.Format("Device Auto Detection Ongoing [{0}] {1}... Please Wait... ", command.RegisterHex, command.Name);
                        DebuggerViewUserControl.UpdateSerialOutput(command);
                    }
                }
                else
                {
                    modelReference.StatusString = "Device Auto Detection Ongoing... Please Wait... ";
                }

                // UI half of the handshake started in ExecuteCheckCaseModel. It runs once, on the
                // UI thread, where the text box and the settings view can be changed.
                if (processUpdateCaseModel)
                {
                    if (caseModel != null)
                    {
                        txtCaseModel.Text = caseModel.ProductName;
                        DeviceSettingViewUserControl.ChangeDefaultAddress(autodetect.DeviceAddress);
                    }
                    else
                    {
                        // With no product model found, the data log view still gets a default
                        // command list.
                        DataLoggingViewUserControl.SetCommandList(8);
                    }
                    processUpdateCaseModel = false;
                }
            }
        }

        private void autoDetectBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // The firmware view receives the link parameters on every completion, before the
                // detected mode is examined.
                FirmwareUpdateViewUserControl.InitializedParameters(modelReference.ActiveDevice.FWConsoleFileName, modelReference.ActiveDevice.FWBinConsoleFileName, modelReference.MainAppSetting.DeviceAddress, modelReference.MainAppSetting.PortSettings.PortName, modelReference.MainAppSetting.PortSettings.Baudrate, modelReference.MainAppSetting.ComInterface, modelReference.MainAppSetting.TCPIPSettings.IpAddress);


                // Processes a detection only once: clearing the detector's isPolled flag here
                // makes any later completion do nothing.
                if (autodetect.isPolled)
                {
                    autodetect.isPolled = false; // auto detect in completed
                    ConfigurationSetupFileUserControl.UIMode = autodetect.ActiveMode;

                    CaseDetailViewUserControl.SetUIMode(autodetect.ActiveMode, modelReference.MainAppSetting.NPReferenceTables);
                    ModuleDetailViewUserControl.SetUIMode(autodetect.ActiveMode, modelReference.MainAppSetting.NPReferenceTables);

                    // Only the first bootloader option is taken as the default, and only when the
                    // device lists bootloader options.
                    FirmwareUpdateViewUserControl.FirmwareUpdateParameters.BootloadConfig = modelReference.ActiveDevice.BootloadConfig;
                    if(modelReference.ActiveDevice.BootloadConfig != null)
                    {
                        FirmwareUpdateViewUserControl.FirmwareUpdateParameters.ActiveBootloaderOptionName = modelReference.ActiveDevice.BootloadConfig[0].OptionName;
                    }

                    // Online: wire the services to the detected modules, perform a full startup
                    // read, fill the views and start the main loop. Any other mode leaves polling
                    // off and opens the device settings tab.
                    if (autodetect.ActiveMode == AutoDetection.UIMode.OnlineMode)
                    {
                        DashboardViewUserControl.SetActiveModulesState(autodetect.ActiveModuleStates);
                        if (autodetect.ModuleDetected > 0)
                        {
                            // Model names are looked up for each detected module; the
                            // second-output services and names are set up only when some module
                            // has two outputs.
                            SetContextMenuForDetectedModule();
                            moduleModels = modelReference.MainAppSetting.NPReferenceTables.GetDetectModuleModels(autodetect.DetectModelModules);
                            if (autodetect.IsDualOutputPresent)
                            {
                                moduleModelsOutput2 = modelReference.MainAppSetting.NPReferenceTables.GetDetectModuleModelsOutput2(autodetect.DetectModelModules);
                                mainCommandServices.SetModuleServicesForOutput2(modelReference.MainAppSetting.DeviceAddress, autodetect.ActiveModules, 
                                                                                autodetect.IsDualOutputPresent, autodetect.ActiveDualOutputModule);
                                // isPolled was set to true by ExecuteCheckCaseModel on the
                                // detection thread, so the output-2 services start polled.
                                mainCommandServices.SetModule2ndOutputIsPolled(isPolled, autodetect.IsDualOutputPresent, autodetect.ActiveDualOutputModule);
                            }
                            mainCommandServices.SetModuleBlackboxServices(autodetect.ActiveModules, autodetect.ActiveDualOutputModule);
                            BlackBoxViewUserControl.InitializedBlackBoxParameters();
                            DataLoggingViewUserControl.SetCommandList(autodetect.ActiveModules, autodetect.ActiveDualOutputModule);

                            CaseDetailViewUserControl.CaseConfigurationParameters.IsDualOutputPresent = autodetect.IsDualOutputPresent;
                            CaseDetailViewUserControl.CaseConfigurationParameters.ActiveDualOutputModule = autodetect.ActiveDualOutputModule;
                            FirmwareUpdateViewUserControl.FirmwareUpdateParameters.ModuleModels = moduleModels;
                            FirmwareUpdateViewUserControl.FirmwareUpdateParameters.CaseModel = autodetect.Model;
                            FirmwareUpdateViewUserControl.FirmwareUpdateParameters.ActiveModules = autodetect.ActiveModules;

                        }

                        DashboardViewUserControl.InitializedCommandServices();

                        // APPLICATION STARTUP READ
                        mainCommandServices.ExecuteCaseBlockCommand();
                        mainCommandServices.ExecuteAdditionalCaseBlockData();
                        mainCommandServices.ExecuteModuleGroupCommandBlockData();
                        mainCommandServices.ExecuteCaseModuleGroupBlockData();

                        // Static information and configuration are parsed only once per
                        // connection. The refresh icon resets both flags before a reconnect, so a
                        // new connection reads them again.
                        if (!MainCommandServices.CaseCommandService.IsStaticInfoUpdated)
                        {
                            mainCommandServices.UpdateCaseStaticCommand();
                            CaseDetailViewUserControl.RefreshStaticInformation();
                            MainCommandServices.CaseCommandService.IsStaticInfoUpdated = true;
                        }

                        if (!MainCommandServices.CaseCommandService.IsConfigDataUpdated)
                        {
                            mainCommandServices.UpdateAllCaseBasicConfigurationCommand();
                            mainCommandServices.UpdateCaseAdvanceConfigurationCommand();

                            CaseDetailViewUserControl.RefreshCaseConfigurableParameters(true);
                            MainCommandServices.CaseCommandService.IsConfigDataUpdated = true;
                        }

                        if (autodetect.ModuleDetected > 0)
                        {
                            DashboardViewUserControl.RefreshModuleModel(moduleModels, autodetect.Model, MainCommandServices.CaseCommandService.ModuleAssignedGroup);
                            if (autodetect.IsDualOutputPresent)
                            {
                                DashboardViewUserControl.RefreshModule2ndOutput(moduleModelsOutput2, autodetect.Model, MainCommandServices.CaseCommandService.ModuleAssignedGroup);
                            }

                            DashboardViewUserControl.IsDualOutputPresentInCase = autodetect.IsDualOutputPresent;

                            ConfigurationDataFile.IsDualOutputPresent = autodetect.IsDualOutputPresent;

                            // The setup view receives list copies of the detection arrays, not the
                            // arrays themselves.
                            ConfigurationSetupFileUserControl.SetCaseModelAndDetectedModule(autodetect.Model, autodetect.ActiveModules.ToList(),
                                                                                            autodetect.ActiveDualOutputModule.ToList(), autodetect.DetectModelModules.ToList());

                            DashboardViewUserControl.UpdateOutputModuleLabelModuleModelForNP08AndNP05(autodetect.ActiveDualOutputModule);
                        }

                        // The profile is rebuilt from the detection result, and the case view is
                        // pointed at the profile's own change flags, so edits there mark the same
                        // flags that the setup view reads.
                        LinkConfigurationDataFileToUserControlsConfigFlags();
                        CaseDetailViewUserControl.BasicConfigurationChangeFlags = ConfigurationDataFile.CaseConfigurationData.BasicConfigurationChangeFlags;
                        CaseDetailViewUserControl.AdvanceConfigurationChangeFlags = ConfigurationDataFile.CaseConfigurationData.AdvanceConfigurationChangeFlags;
                        CaseDetailViewUserControl.AddressConfigChangeFlags = ConfigurationDataFile.CaseConfigurationData.AddressConfigChangeFlags;
                        CaseDetailViewUserControl.BaudRateConfigChangeFlags = ConfigurationDataFile.CaseConfigurationData.BaudRateConfigChangeFlags;

                        // The scanned device list is reset to contain only the device found at the
                        // configured address.
                        ScanDeviceAttribute scannedData = DeviceSettingViewUserControl.GetActiveDeviceInformation(modelReference.MainAppSetting.DeviceAddress);
                        DeviceSettingViewUserControl.ClearDetectDeviceList();
                        DeviceSettingViewUserControl.AddDetectedDeviceToList(scannedData);

                        DeviceSettingViewUserControl.RefreshScanDeviceList();
                        // Resolves to the bool overload; isPolled is already true here, so the
                        // icon shows Connected.
                        SetRefreshButtonImage(isPolled);
                        SetOnlineMode(autodetect.ActiveMode);
                        SetPowerButtonVisibility(autodetect.FWRevision);

                        // The tab and activePage are set together so the visible page and the page
                        // the loop serves stay in step.
                        mainTabControl.SelectedItem = tabDashboard;
                        activePage = MainViewModel.Pages.Dashboard;

                        // Module view events stop being internal just before the loop starts, and
                        // the status line is cleared.
                        if (!mainBackgroundWorker.IsBusy)
                        {
                            modelReference.StatusString = "";
                            ModuleDetailViewUserControl.IsEventInternal = false;
                            mainBackgroundWorker.RunWorkerAsync();
                        }
                    }
                    else
                    {
                        // No online device: polling stays off, the views are switched offline, the
                        // power state is cleared and the data log view gets a command list for the
                        // full slot count.
                        isPolled = false;
                        SetRefreshButtonImage(false);
                        SetOnlineMode(autodetect.ActiveMode);
                        modelReference.IsPowerOn = false;

                        LinkConfigurationDataFileToUserControlsConfigFlags();
                        DataLoggingViewUserControl.SetCommandList(Device.MaxSlot);

                        if (modelReference.MainAppSetting.ComInterface == DataCom.ComType.RS485)
                        {
                            modelReference.StatusString = string.Format("No Device Detected at {0}. Make Sure to Set Correct Comport and Address", modelReference.MainAppSetting.PortSettings.PortName);
                        }
                        else if (modelReference.MainAppSetting.ComInterface == DataCom.ComType.TCPIP)
                        {
                            modelReference.StatusString = string.Format("No Device Detected {0}. Make sure your device is connected to Power Pro Dongle II.", modelReference.MainAppSetting.TCPIPSettings.IpAddress);
                        }

                        mainTabControl.SelectedItem = tabDeviceSettings;
                        activePage = MainViewModel.Pages.DeviceSettings;
                    }
                    // The skip button is hidden whichever way detection ended.
                    btnSkipScan.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                DebuggerViewUserControl.UpdateSerialOutput("Auto Detection Routine Completed Error: " + ex.Message);
            }
        }
        
       
        private void mainBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                BackgroundWorker bw = sender as BackgroundWorker;
                if (mainCommandServices != null)
                {
                    // Each pass checks the link, serves the active page's monitoring read, then
                    // handles every pending request in a fixed order. Scripting and
                    // configuration-file updates replace the normal pass while they are polled.
                    do
                    {
                        // With main polling off the pass does nothing, and the loop keeps turning
                        // as long as isPolled holds and isAbort is clear.
                        if (MainCommandServices.IsMainPolled)
                        {
                            if (!MainCommandServices.MainCommandSequenceService.IsPolled)
                            {
                                // A running configuration-file update replaces the normal pass
                                // until the progress handler clears IsUpdateConfigPolled.
                                if (!ConfigurationSetupFileUserControl.IsUpdateConfigPolled)
                                {
                                    // Simple Connection Checking
                                    if (!DataCom.IsConnected)
                                    {
                                        // A lost link sets isAbort so the loop ends after this
                                        // pass, marks the mode Offline, and reports so that the UI
                                        // thread shows the disconnect message.
                                        isAbort = true;
                                        autodetect.ActiveMode = AutoDetection.UIMode.OfflineMode;
                                        bw.ReportProgress(100);
                                    }

                                    // Normal Indeterminate Reading of Case and Module Basic
                                    if (mainCommandServices.IsSkip) mainCommandServices.IsSkip = false;

                                    // A module configuration read requested by the module view is
                                    // performed for the view's active slot and output before the
                                    // page reads.
                                    if (ModuleDetailViewUserControl.IsReadConfigPolled)
                                    {
                                        mainCommandServices.ExecuteActiveSlotModuleBlockCommand(ModuleDetailViewUserControl.ActiveModule, ModuleDetailViewUserControl.IsSecondOutputActive);
                                        mainCommandServices.UpdateModuleBasicConfiguration(ModuleDetailViewUserControl.ActiveModule, ModuleDetailViewUserControl.IsSecondOutputActive);
                                        mainCommandServices.UpdateModuleAdvanceConfiguration(ModuleDetailViewUserControl.ActiveModule, ModuleDetailViewUserControl.IsSecondOutputActive);
                                    }

                                    // Case detail page: read the case block, parse the monitoring
                                    // values, then report so that the UI thread refreshes the
                                    // view.
                                    if (activePage == MainViewModel.Pages.CaseDetails)
                                    {
                                        mainCommandServices.ExecuteCaseBlockCommand();
                                        mainCommandServices.UpdateCaseMonitoringCommand();
                                        bw.ReportProgress(100);
                                    }
                                    else if (activePage == MainViewModel.Pages.ModuleDetails)
                                    {
                                        ExecuteModuleMonitoring(bw);
                                    }
                                    else
                                    {
                                        // The dashboard always proceeds; the debug page proceeds
                                        // only while its serial log is on; every other page pauses
                                        // the pass for one second instead of reading.
                                        if ((activePage == MainViewModel.Pages.Dashboard) || (activePage == MainViewModel.Pages.DebugUtilities))
                                        {
                                            if (activePage == MainViewModel.Pages.DebugUtilities)
                                            {
                                                if (DebuggerViewUserControl.IsSerialOutputLogEnable)
                                                    isProceed = true;
                                                else
                                                    isProceed = false;
                                            }
                                            else
                                                isProceed = true;
                                        }
                                        else
                                        {
                                            isProceed = false;
                                        }

                                        if (isProceed)
                                        {
                                            ExecuteDashboardMonitoring(bw);
                                        }
                                        else
                                        {
                                            System.Threading.Thread.Sleep(1000);
                                        }
                                    }

                                    // A profile saved online holds every present module
                                    // output's configuration: it is read before the save.
                                    if (isConfigSaveReadPolled)
                                    {
                                        mainCommandServices.ExecuteReadConfigAllActiveModuleCommand();
                                        isConfigSaveReadPolled = false;
                                        isConfigSaveReadCompleted = true;
                                        bw.ReportProgress(100, null);
                                    }

                                    // One time read for every tab change;
                                    if (CaseDetailViewUserControl.IsReadConfigPolled)
                                    {
                                        // The read finishes before the completed flag and the
                                        // report, so the case view refreshes with the new values
                                        // when the report is handled.
                                        ExecuteCaseReadAllConfigurationData();
                                        CaseDetailViewUserControl.IsReadConfigCompleted = true;
                                        bw.ReportProgress(100, null);
                                     }

                                    // Write Operation on Main Control   
                                    if (modelReference.IsWriteMainOperationPolled)
                                    {
                                        mainCommandServices.EnableMainOperation(isPowerButtonEnable);
                                        modelReference.IsWriteMainOperationPolled = false;
                                    }

                                    // Write Operation for Configule
                                    if (CaseDetailViewUserControl.IsWriteConfigPolled)
                                    {
                                        ExecuteCaseWriteConfiguration(bw);
                                    }

                                    // Address and baud-rate changes each write and read back the
                                    // case in their own routine.
                                    if (CaseDetailViewUserControl.IsAddressUpdateEnable)
                                    {
                                        ExecuteSetAddressToDevice(bw);
                                    }

                                    // Settings X-Baud Rate from Page
                                    if (CaseDetailViewUserControl.IsBaudRateUpdateEnable)
                                    {
                                        ExecuteSetBaudRateToDevice(bw);
                                    }

                                    // Operation from Overview
                                    if (modelReference.IsWriteModuleOperationPolled)
                                    {
                                        if (!isModuleSecondOutputClicked)
                                            mainCommandServices.EnableModuleOperation(ActiveSlotDashboardModuleEnable, WriteModuleEnableState);
                                        else
                                            mainCommandServices.EnableModuleOperationOutput2(ActiveSlotDashboardModuleEnable, WriteModuleEnableState);

                                        modelReference.IsWriteModuleOperationPolled = false;
                                    }

                                    // Output Trim Update 
                                    if (ModuleDetailViewUserControl.IsWriteOutputTrimConfigPolled)
                                    {
                                        ExecuteWriteOutputTrimConfiguration(bw);
                                    }

                                    // Configurable Update 
                                    if (ModuleDetailViewUserControl.IsWriteConfigPolled)
                                    {
                                        ExecuteModuleWriteConfiguration(bw);
                                    }

                                    // Save Command Event
                                    if (CaseDetailViewUserControl.IsSaveCommandPolled)
                                    {
                                        // The completed flag is set before the report, so the case
                                        // view shows the save summary when that report is handled.
                                        MainCommandServices.CaseCommandService.ExecuteSaveCommand();
                                        CaseDetailViewUserControl.IsSaveCommandCompleted = true;
                                        bw.ReportProgress(100);
                                    }

                                    // FW Update routine
                                    if (FirmwareUpdateViewUserControl.FirmwareUpdateParameters.IsPolled)
                                    {
                                        // The firmware update runs to its end inside this pass and
                                        // reports its progress through this worker.
                                        if (!FirmwareUpdateViewUserControl.FirmwareUpdateParameters.IsUpdateCompleted)
                                        {
                                            cancellingTabSelectionChange = true;
                                            FirmwareUpdateViewUserControl.FirmwareUpdateParameters.StartFWUpdate(bw);
                                            cancellingTabSelectionChange = false;
                                        }
                                    }

                                    // The blackbox read repeats on each pass until the view marks
                                    // it complete.
                                    if (BlackBoxViewUserControl.IsPolled)
                                    {
                                        if (!BlackBoxViewUserControl.IsComplete)
                                        {
                                            BlackBoxViewUserControl.ExecuteReadBlackBox(bw);
                                        }
                                    }

                                    Console.WriteLine("Main Command Sequence Service Inactive");
                                }
                                else
                                {
                                    // Execution for the configuration file
                                    if (!ConfigurationSetupFileUserControl.IsUpdateCompleted)
                                    {
                                        ExecuteNPUpdateEnhanceConfiguration (bw);
                                    }
                                }
                            }
                            else
                            {
                                // Execute Command from the scripting mode.
                                mainCommandServices.ExecuteCommandSequenceService(bw);

                                Console.WriteLine("Main Command Sequence Service Active");
                            }
                            Console.WriteLine("Main Command Service Active");

                            // Copies the abort request into the command services before the loop
                            // condition is checked.
                            if (isAbort)
                                mainCommandServices.IsAbort = isAbort;
                        }
                       
                        // Loop condition: the loop stops after the pass in which isPolled is
                        // cleared or isAbort is set.
                        Console.WriteLine("Main Loop Active");
                    } while (isPolled && (!isAbort));
                }
            }
            catch (Exception ex)
            {
                // This runs on the worker thread: the window's controls are changed through its
                // dispatcher.
                Console.WriteLine("Error: " + ex.Message);
                Dispatcher.Invoke(() => SetRefreshButtonImage(false, false));
                // Cancellation only asks the worker to stop; the exception has already left the
                // loop, and RunWorkerCompleted follows.
                mainBackgroundWorker.CancelAsync();
                Dispatcher.Invoke(() => DebuggerViewUserControl.UpdateSerialOutput("Main Background Worker Error: " + ex.Message));
            }
        }

        private void mainBackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                // Reports that arrive after polling has ended are ignored except for the log line.
                if (isPolled)
                {
                    // A command user state carries one exchange; null means a plain refresh, whose
                    // error state comes from the services unless a scripting sequence is running.
                    Command command = (Command)e.UserState;
                    if (command != null)
                    {
                        // The exchange is shown as register, name and data; for example a command
                        // with RegisterHex 1A, Name N and ActualData 5 shows as [0x1A] N : 5.
                        string commandStatus = string.Format("[0x{0}] {1} : {2}", command.RegisterHex, command.Name, command.ActualData);
                        Console.WriteLine(commandStatus);
                        modelReference.StatusString = commandStatus;
                        DebuggerViewUserControl.UpdateSerialOutput(command);
                        isError = command.IsError;
                    }
                    else
                    {
                        if (!MainCommandServices.MainCommandSequenceService.IsPolled)
                        {
                            DebuggerViewUserControl.UpdateSerialOutput(mainCommandServices.ErrorMessage);
                            modelReference.StatusString = "";
                            isError = mainCommandServices.IsError;
                        }
                    }

                    // The per-tab refresh runs only while no configuration-file update and no
                    // scripting sequence are active.
                    if (!ConfigurationSetupFileUserControl.IsUpdateConfigPolled)
                    {
                        if (!MainCommandServices.MainCommandSequenceService.IsPolled)
                        {


                            Console.WriteLine("Background Worker Updated Pass Through");
                            // A link that is down is reported on the status line for its
                            // interface; the loop has already set isAbort.
                            if (!DataCom.IsConnected)
                            {
                                if (DataCom.DeviceComType == DataCom.ComType.RS485)
                                {
                                    if (modelReference != null)
                                        modelReference.StatusString = string.Format("Modbus Device at {0} Port Disconnected. GUI Automatically Aborted Serial Communication.", modelReference.MainAppSetting.PortSettings.PortName);
                                }
                                else if (DataCom.DeviceComType == DataCom.ComType.TCPIP)
                                {
                                    if (modelReference != null)
                                        modelReference.StatusString = string.Format("Modbus Device at IP Address {0} Disconnected. GUI Automatically Aborted Serial Communication.", modelReference.MainAppSetting.TCPIPSettings.IpAddress);
                                }
                            }
                            modelReference.RefreshMainOperationControlCommand();

                            // Dashboard Display
                            if (mainTabControl.SelectedItem == tabDashboard)
                            {
                                UpdateStatusCommunicationDisplay();
                                if (DashboardViewUserControl.IsCaseMonitoringUpdateEnabled)
                                {
                                    DashboardViewUserControl.RefreshCaseBasicParameters(true);
                                    DashboardViewUserControl.IsCaseMonitoringUpdateEnabled = false;
                                }
                                if (DashboardViewUserControl.IsModuleOperationUpdateEnabled)
                                {
                                    DashboardViewUserControl.RefreshModuleOperation(autodetect.IsDualOutputPresent);
                                    DashboardViewUserControl.IsModuleOperationUpdateEnabled = false;
                                }

                                if (DashboardViewUserControl.IsModuleMonitoringUpdateEnabled)
                                {
                                    DashboardViewUserControl.RefreshModuleBasicParameters(true, autodetect.IsDualOutputPresent);
                                    DashboardViewUserControl.IsModuleMonitoringUpdateEnabled = false;
                                }

                                // A click on a dashboard tile is served here on the UI thread: the
                                // services' read is skipped, the tab and activePage switch
                                // together, and the detail view opens on its Monitoring tab.
                                if (DashboardViewUserControl.IsCaseParameterClicked)
                                {
                                    SkipMainReadExecution(true);
                                    mainTabControl.SelectedItem = tabCaseDetails;
                                    activePage = MainViewModel.Pages.CaseDetails;
                                    CaseDetailViewUserControl.ChangeDetailTab(DetailsView.DetailTab.Monitoring);
                                    DashboardViewUserControl.IsCaseParameterClicked = false;
                                }
                                else if (DashboardViewUserControl.IsModuleParameterClicked)
                                {
                                    SkipMainReadExecution(true);
                                    mainTabControl.SelectedItem = tabModuleDetails;
                                    DashboardViewUserControl.IsModuleParameterClicked = false;
                                    // Slots come from the dashboard counted from 1; for example a
                                    // click on slot 5 opens index 4, and the title reads Module 5
                                    // Details.
                                    int moduleClicked = 0;
                                    if (DashboardViewUserControl.ActiveModuleSlotParameterClicked > 0)
                                        moduleClicked = DashboardViewUserControl.ActiveModuleSlotParameterClicked - 1;
                                    else
                                        moduleClicked = DashboardViewUserControl.ActiveModuleSlotParameterClicked;

                                    if (CaseDetailViewUserControl.SelectedModuleFromGroup != null)
                                    {
                                        // Group membership is copied only when the selection array
                                        // covers every slot, so moduleClicked stays within range.
                                        if (CaseDetailViewUserControl.SelectedModuleFromGroup.Length >= Device.MaxModule)
                                        { ModuleDetailViewUserControl.IsModuleMemberOfGroup = CaseDetailViewUserControl.SelectedModuleFromGroup[moduleClicked]; }
                                    }
                                    ModuleDetailViewUserControl.IsModuleDualOutput = DashboardViewUserControl.IsModuleClickedDualOutput;
                                    // A single-output tile opens output 1, whatever output-2 tile was clicked before.
                                    ModuleDetailViewUserControl.IsSecondOutputActive = DashboardViewUserControl.IsModuleClickedDualOutput && DashboardViewUserControl.IsModuleSecondOutputClicked;
                                    ModuleDetailViewUserControl.SetActiveModule(moduleClicked);
                                    ModuleDetailViewUserControl.RefreshModuleModel(moduleModels[moduleClicked]);
                                    ModuleDetailViewUserControl.ChangeDetailTab(ModuleDetailsView.DetailTab.Monitoring);
                                    activePage = MainViewModel.Pages.ModuleDetails;
                                    modelReference.ActionPageString = string.Format("Module {0} Details", moduleClicked + 1);
                                }
                            }
                            // Case Details Display
                            else if (mainTabControl.SelectedItem == tabCaseDetails)
                            {
                                // While a case write, address change or baud-rate change is
                                // pending, the view waits for the worker to mark the execution
                                // complete. All three flags are read because the | operator does
                                // not short-circuit.
                                if ((CaseDetailViewUserControl.IsWriteConfigPolled) | (CaseDetailViewUserControl.IsAddressUpdateEnable) | (CaseDetailViewUserControl.IsBaudRateUpdateEnable))
                                {
                                    // The worker sets IsReadConfigPolled after its verify read, so
                                    // the read-back values are shown before the request is
                                    // cleared.
                                    if (CaseDetailViewUserControl.IsReadConfigPolled)
                                    {
                                        CaseDetailViewUserControl.RefreshCaseConfigurableParameters(true);

                                        if (CaseDetailViewUserControl.IsAdvanceWriteConfigEnabled)
                                        {
                                            if (autodetect.ModuleDetected > 0)
                                            {
                                                DashboardViewUserControl.RefreshModuleModel(moduleModels, autodetect.Model, MainCommandServices.CaseCommandService.ModuleAssignedGroup);
                                                if (autodetect.IsDualOutputPresent)
                                                {
                                                    DashboardViewUserControl.RefreshModule2ndOutput(moduleModelsOutput2, autodetect.Model, MainCommandServices.CaseCommandService.ModuleAssignedGroup);
                                                }
                                            }
                                        }
                                        
                                    }


                                    // The new address reaches the settings and every view only
                                    // after the worker reported a successful write; the success
                                    // flag is then cleared so this is applied once.
                                    if (CaseDetailViewUserControl.IsAddressUpdateEnable)
                                    {
                                        if (CaseDetailViewUserControl.CaseConfigurationParameters.BasicParameters.DeviceAddressEventUpdateSuccessful)
                                        {
                                            UpdateUIDefaultDeviceAddress();
                                            CaseDetailViewUserControl.CaseConfigurationParameters.BasicParameters.DeviceAddressEventUpdateSuccessful = false;
                                        }
                                    }

                                    if (CaseDetailViewUserControl.IsBaudRateUpdateEnable)
                                    {
                                        if (CaseDetailViewUserControl.CaseConfigurationParameters.BasicParameters.DeviceBaudRateEventUpdateSuccessful)
                                        {
                                            // The new port baud rate is kept for the next start and the firmware loader.
                                            UpdateUIDefaultDeviceAddress();
                                            CaseDetailViewUserControl.CaseConfigurationParameters.BasicParameters.DeviceBaudRateEventUpdateSuccessful = false;
                                        }
                                    }

                                    // On completion each pending request is cleared along with its
                                    // status text; the write and address requests also clear
                                    // IsReadConfigPolled.
                                    if (MainCommandServices.CaseCommandService.IsConfigurationExecutionComplete)
                                    {
                                        if (CaseDetailViewUserControl.IsWriteConfigPolled)
                                        {
                                            CaseDetailViewUserControl.IsReadConfigPolled = CaseDetailViewUserControl.IsWriteConfigPolled = false;
                                            CaseDetailViewUserControl.UpdateConfigurationStatusString("");


                                            if (autodetect.ModuleDetected > 0)
                                            {
                                                DashboardViewUserControl.RefreshModuleModel(moduleModels, autodetect.Model, MainCommandServices.CaseCommandService.ModuleAssignedGroup);
                                                if (autodetect.IsDualOutputPresent)
                                                {
                                                    DashboardViewUserControl.RefreshModule2ndOutput(moduleModelsOutput2, autodetect.Model, MainCommandServices.CaseCommandService.ModuleAssignedGroup);
                                                }
                                            }
                                        }
                                        if (CaseDetailViewUserControl.IsAddressUpdateEnable)
                                        {
                                            CaseDetailViewUserControl.IsReadConfigPolled = CaseDetailViewUserControl.IsAddressUpdateEnable = false;
                                            CaseDetailViewUserControl.UpdateAddressStatusString("");
                                        }

                                        if (CaseDetailViewUserControl.IsBaudRateUpdateEnable)
                                        {
                                            CaseDetailViewUserControl.IsBaudRateUpdateEnable = false;
                                            CaseDetailViewUserControl.UpdateBaudRateStatusString("");
                                        }
                                    }
                                }
                                else
                                {
                                    // With no write pending: finish a requested read, or else
                                    // finish a save, or else show the live monitoring values and
                                    // the link status.
                                    if (CaseDetailViewUserControl.IsReadConfigPolled)
                                    {
                                        if (CaseDetailViewUserControl.IsReadConfigCompleted)
                                        {
                                            CaseDetailViewUserControl.RefreshCaseConfigurableParameters(true);
                                            CaseDetailViewUserControl.ReadConfigRefreshSummaryDisplay();
                                            CaseDetailViewUserControl.IsReadConfigPolled = false;
                                        }
                                    }
                                    else if (CaseDetailViewUserControl.IsSaveCommandPolled)
                                    {
                                        if (CaseDetailViewUserControl.IsSaveCommandCompleted)
                                        {
                                            CaseDetailViewUserControl.SaveConfigSummaryDisplay();
                                            CaseDetailViewUserControl.IsSaveCommandPolled = false;
                                        }
                                    }
                                    else
                                    {
                                        UpdateStatusCommunicationDisplay();
                                        CaseDetailViewUserControl.RefreshCaseDisplay();
                                    }
                                }
                                if (isCaseDetailTabChange)
                                {
                                    modelReference.ActionPageString = CaseDetailViewUserControl.ActiveCaseDetailTab;
                                    isCaseDetailTabChange = false;
                                }

                            }
                            // Module Details Display
                            else if (mainTabControl.SelectedItem == tabModuleDetails)
                            {
                                // A module write or trim write is pending: show the read-back
                                // values, then clear the request once the service for the shown
                                // output reports completion.
                                if ((ModuleDetailViewUserControl.IsWriteConfigPolled) | (ModuleDetailViewUserControl.IsWriteOutputTrimConfigPolled))
                                {
                                    // If there is global Read.
                                    if ((ModuleDetailViewUserControl.IsReadConfigPolled) | (ModuleDetailViewUserControl.IsReadOutputTrimConfigPolled))
                                    {
                                        ModuleDetailViewUserControl.RefreshConfigurableParameters();
                                        ModuleDetailViewUserControl.IsReadConfigPolled = false;
                                    }
                                    ModuleCommandService selectedService;
                                    // Output 2 uses its own service array, indexed by the same
                                    // 0-based slot.
                                    if (!ModuleDetailViewUserControl.IsSecondOutputActive)
                                        selectedService = MainCommandServices.ModuleCommandService[ModuleDetailViewUserControl.ActiveModule];
                                    else
                                        selectedService = MainCommandServices.ModuleCommandServiceOutput2[ModuleDetailViewUserControl.ActiveModule];

                                    if (selectedService.IsConfigurationExecutionComplete)
                                    {
                                        if (ModuleDetailViewUserControl.IsWriteConfigPolled)
                                        {
                                            ModuleDetailViewUserControl.IsWriteConfigPolled = false;
                                            ModuleDetailViewUserControl.UpdateConfigurationStatusString("");
                                        }
                                        if (ModuleDetailViewUserControl.IsWriteOutputTrimConfigPolled)
                                        {
                                            ModuleDetailViewUserControl.ResetOutputTrimChangesFlags();
                                            ModuleDetailViewUserControl.IsWriteOutputTrimConfigPolled = false;
                                        }
                                        // Reset so that the next write waits for its own
                                        // completion and not for this one.
                                        selectedService.IsConfigurationExecutionComplete = false;
                                    }
                                }
                                else
                                {
                                    if (ModuleDetailViewUserControl.IsReadConfigPolled)
                                    {
                                        ModuleDetailViewUserControl.RefreshConfigurableParameters();
                                        ModuleDetailViewUserControl.ReadConfigRefreshSummaryDisplay();
                                        ModuleDetailViewUserControl.IsReadConfigPolled = false;
                                    }
                                    else
                                    {
                                        UpdateStatusCommunicationDisplay();
                                        ModuleDetailViewUserControl.RefreshModuleDisplay();
                                        // Trim values are refreshed once after a read has
                                        // requested them.
                                        if (ModuleDetailViewUserControl.IsReadOutputTrimConfigPolled)
                                        {
                                            ModuleDetailViewUserControl.RefreshOutputTrimParameters();
                                            ModuleDetailViewUserControl.IsReadOutputTrimConfigPolled = false;
                                        }
                                    }
                                }
                                if (isModuleDetailTabChange)
                                {
                                    modelReference.ActionPageString = ModuleDetailViewUserControl.ActiveModuleDetailTab;
                                    isModuleDetailTabChange = false;
                                }
                            }
                            // FW Update Display
                            else if (mainTabControl.SelectedItem == tabFWUpdate)
                            {
                                // After a firmware update completes, the updated unit's static
                                // data is read and shown again once; the progress bar follows
                                // every report while the update is polled.
                                if (FirmwareUpdateViewUserControl.FirmwareUpdateParameters.IsPolled)
                                {
                                    if (FirmwareUpdateViewUserControl.FirmwareUpdateParameters.IsUpdateCompleted)
                                    {
                                        //// One time execution.
                                        if (FirmwareUpdateViewUserControl.FirmwareUpdateParameters.IsCaseFWUpdatePolled)
                                        {
                                            // Update Configuration for Case Static Parameters
                                            mainCommandServices.ExecuteCaseBlockCommand();
                                            mainCommandServices.UpdateCaseStaticCommand();
                                            CaseDetailViewUserControl.RefreshStaticInformation();

                                            FirmwareUpdateViewUserControl.FirmwareUpdateParameters.IsCaseFWUpdatePolled = false;
                                        }
                                        else if (FirmwareUpdateViewUserControl.FirmwareUpdateParameters.IsModuleFWUpdatePolled)
                                        {
                                            // Update Configuration for the Active Module (ModuleForUpdate is the slot, from 1)
                                            int moduleForUpdate = FirmwareUpdateViewUserControl.FirmwareUpdateParameters.ModuleForUpdate;
                                            // For example, a ModuleForUpdate of 3 selects service
                                            // index 2.
                                            ModuleCommandService moduleCommandService = MainCommandServices.ModuleCommandService[moduleForUpdate - 1];
                                            moduleCommandService.ExecuteStandardBlockData(300);
                                            moduleCommandService.UpdateStaticCommand();
                                            FirmwareUpdateViewUserControl.FirmwareUpdateParameters.IsModuleFWUpdatePolled = false;
                                        }
                                    }

                                    FirmwareUpdateViewUserControl.RefreshProgressBarDisplay(e.ProgressPercentage);
                                }
                            }
                            else if (mainTabControl.SelectedItem == tabBlackBox)
                            {
                                if (BlackBoxViewUserControl.IsPolled)
                                {
                                    if (BlackBoxViewUserControl.IsComplete)
                                        BlackBoxViewUserControl.RefreshBlackBoxDataGrid();
                                }
                            }

                        }
                        else
                        {
                            // Scripting is active: the data log grid is fed instead of the page
                            // views.
                            UpdateDataLogDisplay();
                            
                            Console.WriteLine("Updating data Log Display");
                        }

                        // Second half of the online save: the worker has read every module output,
                        // so the profile is saved here on the UI thread.
                        if (isConfigSaveReadCompleted)
                        {
                            isConfigSaveReadCompleted = false;
                            ConfigurationSetupFileUserControl.SaveSetupFileConfiguration();
                        }

                        SetRefreshButtonImage(isPolled, isError);
                    }
                    else
                    {
                        // NP Update Configuration
                        if (CaseDetailViewUserControl.IsReadConfigPolled)
                        {
                            // A configuration-file update is running: the case view and the
                            // dashboard model labels refresh when the worker requests it, the
                            // setup view's summary and progress bar follow the reports.
                            CaseDetailViewUserControl.RefreshCaseConfigurableParameters(true);
                            
                            if (autodetect.ModuleDetected > 0)
                            {
                                DashboardViewUserControl.RefreshModuleModel(moduleModels, autodetect.Model, MainCommandServices.CaseCommandService.ModuleAssignedGroup);
                                if (autodetect.IsDualOutputPresent)
                                {
                                    DashboardViewUserControl.RefreshModule2ndOutput(moduleModelsOutput2, autodetect.Model, MainCommandServices.CaseCommandService.ModuleAssignedGroup);
                                }
                            }
                            CaseDetailViewUserControl.IsReadConfigPolled = false;
                        }
                        // Clearing IsUpdateConfigPolled after completion hands the loop back to
                        // its normal pass.
                        if (ConfigurationSetupFileUserControl.IsUpdateCompleted)
                        {
                            ConfigurationSetupFileUserControl.HideProgressBar();
                            ConfigurationSetupFileUserControl.IsUpdateConfigPolled = false; //Will trigger Events for Data Log UserControls.  
                        }

                        if(ConfigurationSetupFileUserControl.IsRefreshDisplayPolled)
                        {
                            ConfigurationSetupFileUserControl.UpdateConfigurationSummaryDetailDisplay();
                            ConfigurationSetupFileUserControl.IsRefreshDisplayPolled = false;
                        }
                        ConfigurationSetupFileUserControl.UpdatePercentProgress(e.ProgressPercentage);
                    }

                }
                else
                {
                    Console.WriteLine("Error: IsPolled equal to False");
                }
            }
            catch (Exception ex)
            {
                DebuggerViewUserControl.UpdateSerialOutput("Main Background Worker Progress Error: " + ex.Message);
            }
        }

        private void mainBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // The loop has ended, whatever the cause: polling is marked off in the window and
                // in the services, and the icon shows the disconnected state.
                isPolled = false;
                mainCommandServices.SetPolled(false);
                SetRefreshButtonImage(isPolled, false);
                // The link check ends the loop Offline.
                SetOnlineMode(autodetect.ActiveMode);
                // Cleared so that the next loop run is not stopped after its first pass.
                if (isAbort)
                {
                    isAbort = false;
                }
            }
            catch (Exception ex)
            {
                DebuggerViewUserControl.UpdateSerialOutput("Main Background Worker Run Completed Error: " + ex.Message);
            }
        }

        private void CommandBinding_CanExecute_1(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void CommandBinding_Executed_1(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }

        private void CommandBinding_Executed_2(object sender, ExecutedRoutedEventArgs e)
        {
            // Toggles between maximised and restored, keeping _maximized in step with the last
            // command.
            if (_maximized)
            {
                SystemCommands.RestoreWindow(this);
                _maximized = false;
            }
            else
            {
                SystemCommands.MaximizeWindow(this);
                _maximized = true;
            }
        }

        private void CommandBinding_Executed_3(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow(this);
        }

        private void UpdateUIDefaultDeviceAddress()
        {
            try
            {
                // The address comes from the case view's basic parameters, which the worker has
                // just written to the device.
                byte defaultAddress = CaseDetailViewUserControl.CaseConfigurationParameters.BasicParameters.DeviceAddress;
                // The settings and the active device get the same address, SetAddress moves the
                // detector, debugger, services and data log, and the firmware view is set up again
                // with it.
                modelReference.MainAppSetting.DeviceAddress = modelReference.ActiveDevice.Address = defaultAddress;
                SetAddress(defaultAddress);
                DeviceSettingViewUserControl.ChangeDefaultAddress(defaultAddress);
                FirmwareUpdateViewUserControl.InitializedParameters(modelReference.ActiveDevice.FWConsoleFileName, modelReference.ActiveDevice.FWBinConsoleFileName, modelReference.MainAppSetting.DeviceAddress, modelReference.MainAppSetting.PortSettings.PortName, modelReference.MainAppSetting.PortSettings.Baudrate, modelReference.MainAppSetting.ComInterface, modelReference.MainAppSetting.TCPIPSettings.IpAddress);

                // Persists the settings once every view has the new values.
                modelReference.ApplicationSettingSave();
            }
            catch (Exception ex)
            {
                DebuggerViewUserControl.UpdateSerialOutput("Main Background Routine Completed Error: " + ex.Message);
            }
        }

        public void ExecuteCaseReadAllConfigurationData()
        {
            try
            {
                // Block reads come before the Update calls that parse configuration, the same
                // order used at startup and after writes.
                mainCommandServices.ExecuteCaseBlockCommand();
                mainCommandServices.ExecuteAdditionalCaseBlockData();
                mainCommandServices.ExecuteModuleGroupCommandBlockData();
                mainCommandServices.ExecuteCaseModuleGroupBlockData();
                mainCommandServices.UpdateAllCaseBasicConfigurationCommand();
                mainCommandServices.UpdateCaseAdvanceConfigurationCommand();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void ExecuteWriteOutputTrimConfiguration(BackgroundWorker worker)
        {
            try
            {
                // Trim writes run with advanced module configuration switched off in the profile.
                ConfigurationDataFile.IsModuleAdvanceConfigEnable = false;

                ActiveModule = ModuleDetailViewUserControl.ActiveModule;
                // Output 2 is written only for a dual-output module whose second output is shown;
                // otherwise output 1 is written.
                if (ModuleDetailViewUserControl.IsModuleDualOutput && ModuleDetailViewUserControl.IsSecondOutputActive)
                {
                    mainCommandServices.ExecuteModuleConfigurableWriteCommandOutput2(null, ActiveModule);
                }
                else
                {
                    mainCommandServices.ExecuteModuleConfigurableWriteCommand(null, ActiveModule, true);
                }
                mainBackgroundWorker.ReportProgress(100, null);

                // The trim read flag is raised around the read-back and cleared after it; the
                // service's completion flag then lets the progress handler clear the write
                // request.
                ModuleDetailViewUserControl.IsReadOutputTrimConfigPolled = true;
                if(ModuleDetailViewUserControl.IsModuleDualOutput && ModuleDetailViewUserControl.IsSecondOutputActive)
                {
                    mainCommandServices.ExecuteReadConfigActiveModuleCommandOutput2(null, ActiveModule);
                    mainBackgroundWorker.ReportProgress(100, null);

                    ModuleDetailViewUserControl.IsReadOutputTrimConfigPolled = false;
                    MainCommandServices.ModuleCommandServiceOutput2[ActiveModule].IsConfigurationExecutionComplete = true;
                }
                else
                {
                    mainCommandServices.ExecuteReadConfigActiveModuleCommand(null, ActiveModule);
                    mainBackgroundWorker.ReportProgress(100, null);

                    ModuleDetailViewUserControl.IsReadOutputTrimConfigPolled = false;
                    MainCommandServices.ModuleCommandService[ActiveModule].IsConfigurationExecutionComplete = true;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                DebuggerViewUserControl.UpdateSerialOutput("Device Setting Save Events Error: " + ex.Message);
            }
        }

        private void ExecuteCheckCaseModel()
        {
            try
            {
                // Runs on the detection thread. Online, it resolves the case product and switches
                // polling on; in any other mode it sets up services for every slot so the views
                // have services with no device attached.
                if (autodetect.ActiveMode == AutoDetection.UIMode.OnlineMode)
                {
                    if (modelReference.MainAppSetting.NPReferenceTables != null)
                    {
                        if (autodetect.Model != null)
                        {
                            // NUL padding and surrounding spaces are removed before the lookup;
                            // for example "ABC\0\0 " becomes "ABC".
                            string trimmedText = autodetect.Model.Replace("\0", string.Empty).Trim();
                            caseModel = modelReference.MainAppSetting.NPReferenceTables.GetCaseProductModel(trimmedText);
                        }
                        else
                        {
                            // With no model reported, a fixed default model string is used for the
                            // lookup and stored on the detector.
                            caseModel = modelReference.MainAppSetting.NPReferenceTables.GetCaseProductModel("83-108-0001W");
                            autodetect.Model = "83-108-0001W";
                        }

                        // String concatenation turns a null product into an empty name, so this
                        // line does not throw when the lookup fails.
                        modelReference.StatusString = "Please Wait... Case Model: " + caseModel + " detected.";
                        // Reports so that the UI thread shows the new status text.
                        autoDetectBackgroundWorker.ReportProgress(1);
                        modelReference.MainAppSetting.DeviceAddress = autodetect.DeviceAddress;
                        // The detected address also goes to the debugger and the data-log entries.
                        SetAddress(autodetect.DeviceAddress);
                        mainCommandServices.SetModuleServices(modelReference.MainAppSetting.DeviceAddress, autodetect.ActiveModules);
                        // Polling is switched on here, on the detection thread, before the main
                        // loop is started in RunWorkerCompleted.
                        isPolled = true;
                        mainCommandServices.SetCaseIsPolled(isPolled);

                        // The second report carries the processUpdateCaseModel request to the UI
                        // thread.
                        if (caseModel != null)
                        {
                            processUpdateCaseModel = true;
                            autoDetectBackgroundWorker.ReportProgress(1);
                        }
                    }
                }
                else
                {
                    // Outside online mode the first Device.MaxSlot entries are marked present, and
                    // services for those slots, their second outputs and the blackbox are created
                    // at a fixed address.
                    bool[] dummyArray = new bool[Device.MaxModule];
                    for (int i = 0; i < Device.MaxSlot; i++)
                    {
                        dummyArray[i] = true;
                    }

                    mainCommandServices.SetModuleServices(192, dummyArray);
                    mainCommandServices.SetModuleServicesForOutput2(192, dummyArray, true, autodetect.ActiveDualOutputModule);
                    mainCommandServices.SetModuleBlackboxServices(dummyArray, null);
                    BlackBoxViewUserControl.InitializedBlackBoxParameters();
                }
            }
            catch (Exception ex)
            {
                DebuggerViewUserControl.UpdateSerialOutput("Application Loaded Error: " + ex.Message);
            }
        }


        private void ExecuteDashboardMonitoring(BackgroundWorker activeWorker)
        {
            try
            {
                // EXECUTION FOR DASHBOARD
                DashboardViewUserControl.IsUpdateSelectedCommandOnly = true;

                // The case block and control values are read and reported first, then every active
                // slot's block; each flag is set before its report so the progress handler
                // refreshes exactly the parts just read.
                mainCommandServices.ExecuteMonitoringAndConfigBlockData();
                mainCommandServices.UpdateCaseMonitoringCommand();
                mainCommandServices.UpdateControlCommand();
                DashboardViewUserControl.IsCaseMonitoringUpdateEnabled = true;
                activeWorker.ReportProgress(100);
                mainCommandServices.ExecuteAllActiveSlotModuleMonitoringAndConfigBlockCommand(activeWorker, autodetect.IsDualOutputPresent);
                DashboardViewUserControl.IsModuleMonitoringUpdateEnabled = true;
                DashboardViewUserControl.IsModuleOperationUpdateEnabled = true;
                activeWorker.ReportProgress(100); //for module parameters
                activeWorker.ReportProgress(100); // for module operations
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void ExecuteModuleMonitoring(BackgroundWorker activeWorker)
        {
            try
            {
                // Reads the shown slot and output on each pass; static information is parsed for
                // the slot only.
                mainCommandServices.ExecuteActiveSlotModuleBlockCommand(ModuleDetailViewUserControl.ActiveModule, ModuleDetailViewUserControl.IsSecondOutputActive);
                mainCommandServices.UpdateModuleMonitoring(ModuleDetailViewUserControl.ActiveModule, ModuleDetailViewUserControl.IsSecondOutputActive);
                mainCommandServices.UpdateModuleStaticInformation(ModuleDetailViewUserControl.ActiveModule);

                // The first-read check uses the service of the output shown, so output 2's
                // configuration is parsed on its own first visit too.
                ModuleCommandService selectedCommandService = MainCommandServices.GetModuleService(ModuleDetailViewUserControl.ActiveModule, ModuleDetailViewUserControl.IsSecondOutputActive);
                // On the first visit the configuration is parsed, and the view is asked to show it
                // and the trim values once.
                if (!selectedCommandService.IsConfigDataUpdated)
                {
                    mainCommandServices.UpdateModuleBasicConfiguration(ModuleDetailViewUserControl.ActiveModule, ModuleDetailViewUserControl.IsSecondOutputActive);
                    mainCommandServices.UpdateModuleAdvanceConfiguration(ModuleDetailViewUserControl.ActiveModule, ModuleDetailViewUserControl.IsSecondOutputActive);
                    ModuleDetailViewUserControl.IsReadOutputTrimConfigPolled = true;
                    ModuleDetailViewUserControl.IsReadConfigPolled = true;
                    selectedCommandService.IsConfigDataUpdated = true;
                }

                activeWorker.ReportProgress(100);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void ExecuteModuleStaticAndConfigurableCommand(BackgroundWorker worker)
        {
            try
            {
                if (mainCommandServices != null)
                {
                    // Runs the static, configurable and advanced reads on each module service that
                    // exists, is present and is polled, reporting through the worker it is given.
                    foreach (ModuleCommandService moduleCommand in MainCommandServices.ModuleCommandService)
                    {
                        if (moduleCommand != null)
                        {
                            if (moduleCommand.IsPresent)
                            {
                                if (moduleCommand.IsPolled)
                                {
                                    moduleCommand.ExecuteStaticCommand(worker);
                                    moduleCommand.ExecuteConfigurableCommand(worker);

                                    moduleCommand.ExecuteAdvanceConfigurableCommand(worker);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void ExecuteCaseWriteConfiguration(BackgroundWorker worker)
        {
            try
            {
                // Write Configurable Parameters
                MainCommandServices.CaseCommandService.EnableAdvanceConfigurationUpdate = CaseDetailViewUserControl.IsAdvanceWriteConfigEnabled;
                // The advanced part is written only when the case view enables it; the switch is
                // set on the service just before the write.
                mainCommandServices.ExecuteCaseConfigurableWriteCommand(null, false);
                mainBackgroundWorker.ReportProgress(100, null);

                // After the write every case block is read back and parsed, so the verification
                // compares against the device's values.
                mainCommandServices.ExecuteCaseBlockCommand();
                mainCommandServices.ExecuteAdditionalCaseBlockData();
                mainCommandServices.ExecuteCaseModuleGroupBlockData();
                mainCommandServices.ExecuteModuleGroupCommandBlockData();
                mainCommandServices.UpdateCaseStaticCommand();
                mainCommandServices.UpdateAllCaseBasicConfigurationCommand();
                mainCommandServices.UpdateCaseAdvanceConfigurationCommand();

                // These flags tell the progress handler to show the read-back values and then
                // clear the write request.
                CaseDetailViewUserControl.IsReadConfigPolled = true;
                CaseDetailViewUserControl.ExecuteConfigVerification();
                MainCommandServices.CaseCommandService.IsConfigurationExecutionComplete = true;

            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                throw ex;
            }
        }

        private void ExecuteModuleWriteConfiguration(BackgroundWorker worker)
        {
            try
            {
                // Write Configurable Parameters
                int activeModuleForConfigurableUpdate = ModuleDetailViewUserControl.ActiveModule;

                // Output 2 of a dual-output module uses the output-2 service; its advanced-write
                // switch is not changed here.
                if (ModuleDetailViewUserControl.IsModuleDualOutput && ModuleDetailViewUserControl.IsSecondOutputActive)
                {
                    ModuleCommandService selectedModuleCommandService = MainCommandServices.ModuleCommandServiceOutput2[activeModuleForConfigurableUpdate];
                    // Write, then read the standard block and parse basic and advanced
                    // configuration, so the verification sees the device's values.
                    selectedModuleCommandService.ExecuteBasicAndAdvanceWriteModuleConfigurableCommand(worker, 100, 0);
                    selectedModuleCommandService.ExecuteStandardBlockData(300);
                    selectedModuleCommandService.UpdateConfigurationCommand();
                    selectedModuleCommandService.UpdateAdvanceConfiguration();
                    ModuleDetailViewUserControl.IsReadConfigPolled = true;
                    ModuleDetailViewUserControl.ExecuteConfigVerification();
                    selectedModuleCommandService.IsConfigurationExecutionComplete = true;
                }
                else
                {
                    ModuleCommandService selectedModuleCommandService = MainCommandServices.ModuleCommandService[activeModuleForConfigurableUpdate];
                    // Only a single-output module takes the view's advanced-write switch; a
                    // dual-output module's output 1 keeps the service's current setting.
                    if (!ModuleDetailViewUserControl.IsModuleDualOutput)
                        selectedModuleCommandService.EnableAdvanceConfigurationUpdate = ModuleDetailViewUserControl.IsAdvanceWriteConfigEnabled;
                    selectedModuleCommandService.ExecuteBasicAndAdvanceWriteModuleConfigurableCommand(worker, 100, 0);
                    selectedModuleCommandService.ExecuteStandardBlockData(300);
                    selectedModuleCommandService.UpdateConfigurationCommand();
                    selectedModuleCommandService.UpdateAdvanceConfiguration();
                    ModuleDetailViewUserControl.IsReadConfigPolled = true;
                    ModuleDetailViewUserControl.ExecuteConfigVerification();
                    selectedModuleCommandService.IsConfigurationExecutionComplete = true;
                }
                mainBackgroundWorker.ReportProgress(100, null);

            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Address change writes the basic case config with advanced writes forced off. After a
        /// successful write the services move to the new address here, so the verify read goes to
        /// it, and ProgressChanged then passes the new address to the settings and every view.
        /// </summary>
        private void ExecuteSetAddressToDevice(BackgroundWorker worker)
        {
            try
            {
                // Write Configurable Parameters
                MainCommandServices.CaseCommandService.EnableAdvanceConfigurationUpdate = CaseDetailViewUserControl.IsAdvanceWriteConfigEnabled = false;
                mainCommandServices.ExecuteCaseConfigurableWriteCommand(worker, false);
                // After a failed write the services keep the old address, so the verify read below
                // still goes to the device where it was.
                if (!mainCommandServices.IsError)
                {
                    mainCommandServices.SetAddress(CaseDetailViewUserControl.CaseConfigurationParameters.BasicParameters.DeviceAddress);
                    CaseDetailViewUserControl.CaseConfigurationParameters.BasicParameters.DeviceAddressEventUpdateSuccessful = true;
                    mainBackgroundWorker.ReportProgress(100, null);
                }
               
                // Single case read command only to verify write
                mainCommandServices.ExecuteCaseBlockCommand();
                mainCommandServices.UpdateAllCaseBasicConfigurationCommand();
                // The view verifies the address against the basic configuration just parsed.
                CaseDetailViewUserControl.ExecuteAddressUpdateVerification();
                CaseDetailViewUserControl.IsReadConfigPolled = true;
                // Marks completion so the progress handler clears the address request.
                MainCommandServices.CaseCommandService.IsConfigurationExecutionComplete = true;

                mainBackgroundWorker.ReportProgress(100, null);

            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                DebuggerViewUserControl.UpdateSerialOutput("Device Setting Save Events Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Baud rate change follows the same pattern as the address change: on a serial link the
        /// port moves to the new baud rate before the verify read.
        /// </summary>
        private void ExecuteSetBaudRateToDevice(BackgroundWorker worker)
        {
            try
            {
                // Write Configurable Parameters
                MainCommandServices.CaseCommandService.EnableAdvanceConfigurationUpdate = CaseDetailViewUserControl.IsAdvanceWriteConfigEnabled = false;
                mainCommandServices.ExecuteCaseConfigurableWriteCommand(worker, false);
                if (!mainCommandServices.IsError)
                {
                    // Only a serial link has a port baud rate; over TCP/IP only the device setting
                    // is written.
                    if (modelReference.MainAppSetting.ComInterface == DataCom.ComType.RS485)
                    {
                        // BasicParameters.BaudRate is used as an index into
                        // CaseConfigurableParameters.BaudRates, not as a rate itself.
                        modelReference.MainAppSetting.PortSettings.Baudrate = CaseConfigurableParameters.BaudRates[CaseDetailViewUserControl.CaseConfigurationParameters.BasicParameters.BaudRate];
                        // The link is set up again at the new rate before the verify read, so that
                        // read uses the rate the device now expects.
                        DataCom.SetDevice(DataCom.ComType.RS485, modelReference.MainAppSetting.PortSettings);
                    }
                    CaseDetailViewUserControl.CaseConfigurationParameters.BasicParameters.DeviceBaudRateEventUpdateSuccessful = true;
                    mainBackgroundWorker.ReportProgress(100, null);
                }

                // Single read command only to verify write
                mainCommandServices.ExecuteCaseBlockCommand();
                mainCommandServices.UpdateAllCaseBasicConfigurationCommand();
                CaseDetailViewUserControl.ExecuteBaudRateUpdateVerification();
                CaseDetailViewUserControl.IsReadConfigPolled = true;
                MainCommandServices.CaseCommandService.IsConfigurationExecutionComplete = true;

                mainBackgroundWorker.ReportProgress(100, null);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                DebuggerViewUserControl.UpdateSerialOutput("Device Setting Save Events Error: " + ex.Message);
            }
        }

        private void ExecuteModuleModelCommand()
        {
            try
            {
                // Module models are read only when detection found at least one module; the
                // services then take the polled state that ExecuteCheckCaseModel set.
                if (autodetect.ModuleDetected > 0)
                {
                    modelReference.StatusString = "Please Wait... Module Detection Ongoing...";
                    autoDetectBackgroundWorker.ReportProgress(1);
                    autodetect.ExecuteModuleModelCommand(autoDetectBackgroundWorker);

                    // Set Module Services ActiveField
                    mainCommandServices.SetModuleIsPolled(isPolled);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void ExecuteSpecificModuleReadCommand(BackgroundWorker worker)
        {
            try
            {
                // Reads the module view's active slot through output 1's service, then its
                // configuration and its static data only if each has not been read yet, marking
                // each as done.
                int selectedModuleForReadCommand = ModuleDetailViewUserControl.ActiveModule;
                ModuleCommandService selectedCommandService = MainCommandServices.ModuleCommandService[selectedModuleForReadCommand];
                mainCommandServices.ExecuteModuleCommand(null, selectedModuleForReadCommand, true);
                worker.ReportProgress(100);

                if (selectedCommandService != null)
                {
                    // Execute Configuration Read Command
                    if (!selectedCommandService.IsConfigDataUpdated)
                    {
                        selectedCommandService.ExecuteConfigurableCommand(null);
                        ModuleDetailViewUserControl.IsReadOutputTrimConfigPolled = true;
                        ModuleDetailViewUserControl.IsReadConfigPolled = true;
                        worker.ReportProgress(100);
                        selectedCommandService.IsConfigDataUpdated = true;

                        ModuleDetailViewUserControl.IsReadConfigPolled = false;
                    }
                    if (!selectedCommandService.IsStaticInfoUpdated)
                    {
                        selectedCommandService.ExecuteStaticCommand(null);
                        selectedCommandService.IsStaticInfoUpdated = true;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void SkipMainReadExecution(bool skipReadEnable)
        {
            try
            {
                // The skip flag is set only while main polling runs without scripting; the loop
                // clears it at the start of each normal pass.
                if (MainCommandServices.IsMainPolled)
                {
                    if (!MainCommandServices.MainCommandSequenceService.IsPolled)
                    {
                        mainCommandServices.IsSkip = skipReadEnable;
                    }
                }
            }
            catch (Exception ex)
            {
                DebuggerViewUserControl.UpdateSerialOutput("Application Loaded Error: " + ex.Message);
            }
        }

        private void UpdateStatusCommunicationDisplay()
        {
            // Not connected with an error: show the disconnect, set isAbort and mark the mode
            // Offline so the loop ends. Connected with an error: show the link error message.
            // Otherwise the status line is cleared.
            if (!mainCommandServices.IsConnected)
            {
                if (mainCommandServices.IsError)
                {
                    if (DataCom.DeviceComType == DataCom.ComType.RS485)
                        modelReference.StatusString = string.Format("Modbus Device at {0} Port Disconnected. GUI Automatically Aborted Serial Communication.", modelReference.MainAppSetting.PortSettings.PortName);
                    else if (DataCom.DeviceComType == DataCom.ComType.TCPIP)
                        modelReference.StatusString = string.Format("Modbus Device at IP address {0} Disconnected. GUI Automatically Aborted Serial Communication.", modelReference.MainAppSetting.TCPIPSettings.IpAddress);

                    isAbort = true;
                    autodetect.ActiveMode = AutoDetection.UIMode.OfflineMode;
                }
            }
            else
            {
                if (mainCommandServices.IsError)
                {
                    modelReference.StatusString = string.Format("{0} Please Check if PSU Device is OFF or Disconnected.", DataCom.ErrorMsg);
                }
                else
                {
                    modelReference.StatusString = "";
                }
            }
        }

        private void UpdateDataLogDisplay()
        {
            // Appends the sequence's output once per completed execution; a single-execution
            // command or an abort from the data log view then ends the sequence and clears any
            // pending abort in the services.
            if (MainCommandServices.MainCommandSequenceService.IsSingleExecutionComplete)
            {
                DataLoggingViewUserControl.AppendDataLogStringToGrid(MainCommandServices.MainCommandSequenceService.DataLogString);

                if (MainCommandServices.MainCommandSequenceService.IsSingleExecutionCommand)
                {
                    MainCommandServices.MainCommandSequenceService.IsPolled = false;
                    DataLoggingViewUserControl.IsPolled = false;
                    if (mainCommandServices.IsAbort)
                        mainCommandServices.IsAbort = false;

                }
                else
                {
                    if (DataLoggingViewUserControl.IsAbort)
                    {
                        if (mainCommandServices.IsAbort)
                            mainCommandServices.IsAbort = false;
                        MainCommandServices.MainCommandSequenceService.IsPolled = false;
                        DataLoggingViewUserControl.IsPolled = false;
                    }
                }
                // Cleared so that the same log output is not appended again.
                MainCommandServices.MainCommandSequenceService.IsSingleExecutionComplete = false;
            }
            else
            {
                // With nothing new, the UI thread pauses 10 ms before returning.
                System.Threading.Thread.Sleep(10);
            }
        }

        private void SetContextMenuForDetectedModule()
        {
            if (autodetect != null)
            {
                if (autodetect.ActiveModules != null)
                {
                    if (autodetect.ActiveModules.Length != 0)
                    {
                        // Needs one entry per slot: entry i is shown for a detected 0-based slot i
                        // and collapsed otherwise.
                        if (detailContextMenuItem.Length >= Device.MaxModule)
                        {
                            for (int i = 0; i < autodetect.ActiveModules.Length; i++)
                            {
                                if (autodetect.ActiveModules[i])
                                    detailContextMenuItem[i].Visibility = Visibility.Visible;
                                else
                                    detailContextMenuItem[i].Visibility = Visibility.Collapsed;
                            }
                            if (autodetect.IsDualOutputPresent)
                            {
                                for (int i = 0; i < autodetect.ActiveDualOutputModule.Length; i++)
                                {
                                    if (autodetect.ActiveModules[i])
                                        detailContextMenuItem[i].Visibility = Visibility.Visible;
                                    else
                                        detailContextMenuItem[i].Visibility = Visibility.Collapsed;
                                }
                            }
                        }
                    }
                }
            }
        }

        private void SetContextMenuForDualOutput(string model, bool[] activeDualOutputModule )
        {
            try
            {
                // Applies the slot visibility only for models that start with one of the two
                // prefixes; any other model leaves the menu unchanged.
                if (model.StartsWith("83-105") || model.StartsWith("83-108"))
                {
                    for (int i = 0; i < autodetect.ActiveDualOutputModule.Length; i++)
                    {
                        if (autodetect.ActiveModules[i])
                            detailContextMenuItem[i].Visibility = Visibility.Visible;
                        else
                            detailContextMenuItem[i].Visibility = Visibility.Collapsed;
                    }
                }
                else
                {

                }
            }
            catch (Exception ex)
            {
                DebuggerViewUserControl.UpdateSerialOutput("Context Menu Initialization Error: " + ex.Message);
            }
        }
        private void InitializedActiveModule(int activeSlot)
        {
            try
            {
                // While polling, a module page opens only if neither scripting nor a
                // configuration-file update is running; otherwise a warning is shown and nothing
                // changes.
                if (MainCommandServices.IsMainPolled)
                {
                    if (!MainCommandServices.MainCommandSequenceService.IsPolled)
                    {
                        if (!ConfigurationSetupFileUserControl.IsUpdateConfigPolled)
                        {
                            SetModuleModelOnActiveSlot(activeSlot);
                        }
                        else
                        {
                            MessageBox.Show("Module Detail Monitoring not Available for the moment. NP Configuration Update currently Ongoing. Please wait until update completed", "Warning");
                        }
                    }
                    else
                    {
                        MessageBox.Show("Data Logging Still Active. Module Detail Monitoring not available when Scripting and Data Logging still ongoing. ", "Warning");
                    }
                }
                else
                {
                    // for offline mode
                   
                    SetModuleModelOnActiveSlot(activeSlot);
                    // In simulation mode the page is filled from the profile: model, code,
                    // dual-output state and the slot's change flags.
                    if (autodetect.ActiveMode == AutoDetection.UIMode.SimulationMode)
                    {
                        ModuleDetailViewUserControl.SetSimulationModeModel(autodetect.DetectModelModules[activeSlot]);
                        ModuleDetailViewUserControl.SetModuleCodeSimulationMode(ConfigurationDataFile.ModulesConfigurationData[activeSlot].ModelCode);
                        ModuleDetailViewUserControl.IsModuleDualOutput = autodetect.ActiveDualOutputModule[activeSlot];
                        ModuleDetailViewUserControl.UpdateSimulationModeConfigurationData(true);
                        if (ConfigurationDataFile != null)
                        {
                            if (ConfigurationDataFile.ModulesConfigurationData != null)
                            {
                                ModuleDetailViewUserControl.BasicConfigurationChangeFlags = ConfigurationDataFile.ModulesConfigurationData[activeSlot].BasicConfigurationChangeFlags;
                                ModuleDetailViewUserControl.AdvanceConfigurationChangeFlags = ConfigurationDataFile.ModulesConfigurationData[activeSlot].AdvanceConfigurationChangeFlags;
                            ModuleDetailViewUserControl.UpdateModuleConfigDisplaySimulationMode();
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                DebuggerViewUserControl.UpdateSerialOutput("Initialization Active Module Error: " + ex.Message);
            }
        }

        private void SetModuleModelOnActiveSlot(int slotModule)
        {
            try
            {
                // Online, the read is skipped and the view gets the slot's group membership,
                // dual-output state and model. Both branches open the page on output 1.
                if (autodetect.ActiveMode == AutoDetection.UIMode.OnlineMode)
                {
                    SkipMainReadExecution(true);
                    mainTabControl.SelectedItem = tabModuleDetails;
                    if (CaseDetailViewUserControl.SelectedModuleFromGroup != null)
                    { if (CaseDetailViewUserControl.SelectedModuleFromGroup.Length >= Device.MaxModule) { ModuleDetailViewUserControl.IsModuleMemberOfGroup = CaseDetailViewUserControl.SelectedModuleFromGroup[slotModule]; } }

                    // Dual-output state is copied only when the array covers every slot.
                    if (autodetect.ActiveDualOutputModule != null)
                        if (autodetect.ActiveDualOutputModule.Count() >= Device.MaxModule)
                            ModuleDetailViewUserControl.IsModuleDualOutput = autodetect.ActiveDualOutputModule[slotModule];

                    ModuleDetailViewUserControl.IsSecondOutputActive = false;
                    ModuleDetailViewUserControl.SetActiveModule(slotModule);
                    ModuleDetailViewUserControl.RefreshModuleModel(moduleModels[slotModule]);
                }
                else
                {
                    mainTabControl.SelectedItem = tabModuleDetails;
                    ModuleDetailViewUserControl.SetActiveModuleOffline(slotModule);
                    ModuleDetailViewUserControl.IsSecondOutputActive = false;
                }
                // activePage is set with the tab so the loop serves the module page; the title
                // counts slots from 1, so index 0 gives Module 1 Details.
                activePage = MainViewModel.Pages.ModuleDetails;
                modelReference.ActionPageString = string.Format("Module {0} Details", slotModule+1);
                ModuleDetailViewUserControl.InitializedBasicConfigurationChangeFlags();
            }
            catch (Exception ex)
            {
                DebuggerViewUserControl.UpdateSerialOutput("Application Loaded Error: " + ex.Message);
            }
        }

        private void SetAddress(byte address)
        {
            // Keeps the detector, the debugger, the command services and the data log on one
            // address; the services and the data log take it from the detector.
            autodetect.DeviceAddress = address;
            DebuggerViewUserControl.DeviceAddress = address;
            mainCommandServices.SetAddress(autodetect.DeviceAddress);
            DataLoggingViewUserControl.SetDeviceAddress(autodetect.DeviceAddress);
        }

        private void SetPollingDelay(int pollingDelay)
        {
            // The detector and the services share one polling delay.
            autodetect.PollingInterval = pollingDelay;
            mainCommandServices.PollingDelay = pollingDelay;
        }


        public void SetModuleEnableSimulationMode(int activeModule, bool enable)
        {
            try
            {
                // Finds the slot's basic change flag whose register low byte is 132 and sets bit
                // entry 7 of its status register to the requested state; for example register 388
                // gives 388 & 255 = 132 and matches.
                byte controlRegister = 132;
                if (ConfigurationDataFile != null)
                {
                    if (ConfigurationDataFile.ModulesConfigurationData != null)
                    {
                        ModuleConfigData activeModuleConfigurationData = ConfigurationDataFile.ModulesConfigurationData[activeModule];
                        for (int i = 0; i < activeModuleConfigurationData.BasicConfigurationChangeFlags.Count; i++)
                        {
                            BasicConfigurationChangeFlag groupData = activeModuleConfigurationData.BasicConfigurationChangeFlags[i];
                            if (groupData != null)
                            {
                                CommandSequence commandReferenceSequence = groupData.CommandReference;

                                if (commandReferenceSequence != null)
                                {
                                    long address = commandReferenceSequence.Register;
                                    byte registerLowByte = (byte)(address & 255L);
                                    if (registerLowByte == controlRegister)
                                    {
                                        // The stored data is loaded into the register's bit map
                                        // first, so only entry 7 differs when the value is
                                        // rebuilt.
                                        StatusRegister statusRegister = (StatusRegister)commandReferenceSequence.DataFormat;
                                        statusRegister.UpdateCommandRegister(commandReferenceSequence.Data);
                                        Bitmapped state = statusRegister.BitmapRegisters[7];

                                        if (state != null)
                                        {
                                            // Data is rewritten only when the state actually
                                            // changes.
                                            if (state.State != enable)
                                            {
                                                state.State = enable;
                                                commandReferenceSequence.Data = statusRegister.GetBitmapValue();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void SetPowerButtonVisibility(string FWRevision)
        {
            try
            {
                // The major part before the first dot decides: 6 or above shows the power checkbox
                // in place of the app icon; for example "6.01" shows it and "5.30" hides it. An
                // empty revision leaves both as they are, and a non-numeric major part throws from
                // int.Parse.
                if (FWRevision != string.Empty)
                {
                    string[] revisionParts = FWRevision.ToUpper().Split('.');
                    if (revisionParts != null)
                    {
                        if (revisionParts.Length >= 1)
                        {
                            int major = int.Parse(revisionParts[0]);
                            if (major >= 6)
                            {
                                imgAppIcon.Visibility = Visibility.Hidden;
                                chkPsuPowerEnable.Visibility = Visibility.Visible;
                                isPowerButtonVisible = true;
                            }
                            else
                            {
                                imgAppIcon.Visibility = Visibility.Visible;
                                chkPsuPowerEnable.Visibility = Visibility.Hidden;
                                isPowerButtonVisible = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void SetRefreshButtonImage(bool isPolled, bool isError = false)
        {
            // Polling: error or connected icon with the mode menu hidden. Not polling: refresh
            // icon, Disconnected label and the mode menu shown.
            if (isPolled)
            {
                if (isError)
                {
                    // An error while polling is labelled Disconnected and shown with the error
                    // icon.
                    txtRefreshLabel.Text = "Disconnected";
                    imgRefreshButton.Source = new BitmapImage(new Uri("/ImageIcon/error_circle_32x32.png", UriKind.Relative));
                }
                else
                {
                    txtRefreshLabel.Text = "Connected";
                    imgRefreshButton.Source = new BitmapImage(new Uri("/ImageIcon/greenCircle32x32.png", UriKind.Relative));
                }
                uiModeContextMenu.Visibility = Visibility.Hidden;
            }
            else
            {
                imgRefreshButton.Source = new BitmapImage(new Uri("/ImageIcon/refresh.png", UriKind.Relative));
                txtRefreshLabel.Text = "Disconnected";
                uiModeContextMenu.Visibility = Visibility.Visible;
            }

        }

        private void SetRefreshButtonImage(AutoDetection.UIMode uiMode, bool isError = false)
        {
            // Follows the isPolled field rather than an argument, keeps the Connected label even
            // on error, and leaves the mode menu as it is.
            if (isPolled)
            {
                if (isError)
                    imgRefreshButton.Source = new BitmapImage(new Uri("/ImageIcon/error_circle_32x32.png", UriKind.Relative));
                else
                    imgRefreshButton.Source = new BitmapImage(new Uri("/ImageIcon/greenCircle32x32.png", UriKind.Relative));

                txtRefreshLabel.Text = "Connected";
            }
            else
            {
                imgRefreshButton.Source = new BitmapImage(new Uri("/ImageIcon/refresh.png", UriKind.Relative));
                txtRefreshLabel.Text = "Disconnected";
            }
        }

        private void ExecuteNPUpdateEnhanceConfiguration(BackgroundWorker worker)
        {
            try
            {
                // Writes a whole profile: case first, then every polled and present module, then
                // the group settings, verifying each, saving, and finally recording the result and
                // the start and end times.
                string startConfigTime = DateTime.Now.TimeOfDay.ToString();
                // Each run reports its own result, not that of the runs before it.
                isConfigUpdateSuccessful = true;
                int numOfModuleDetected = autodetect.DetectedModuleCount; //Must indepent of simulation
                // Progress is split into one step for the case, one per module and one for the
                // group write. For example 3 modules give 100 / 5 = 20: the case reports 20, the
                // modules 40, 60 and 80, and the group write starts at 80. Integer division leaves
                // a gap; 7 modules give 11 per step.
                int progressStepper = 100 / (numOfModuleDetected + 2 );

                // Advanced case settings are always written in a profile update.
                MainCommandServices.CaseCommandService.EnableAdvanceConfigurationUpdate = true;

                // Case Configuration
                ConfigurationSetupFileUserControl.ExecuteCaseWriteConfigurationWithActiveModuleGroup( worker, progressStepper, 0);
                // The case is read back and parsed so that the case verification compares against
                // the device's values.
                mainCommandServices.ExecuteCaseBlockCommand();
                mainCommandServices.ExecuteAdditionalCaseBlockData();
                mainCommandServices.ExecuteCaseModuleGroupBlockData();
                mainCommandServices.UpdateCaseStaticCommand();
                mainCommandServices.UpdateCaseAdvanceConfigurationCommand();
                mainCommandServices.UpdateBasicConfigurationCommandOnly();
                CaseDetailViewUserControl.IsReadConfigPolled = true; //Optional
                worker.ReportProgress(progressStepper);
                System.Threading.Thread.Sleep(100);

                // Group enabling is turned off before the modules are written; the group settings
                // are written only after the last module.
                MainCommandServices.CaseCommandService.SetModuleGroupEnable(false);

                // Module Configuration
                if (MainCommandServices.ModuleCommandService != null)
                {
                    // stepper starts at 1 because step 0 belonged to the case.
                    int stepper = 1;
                    for (int i = 0; i < MainCommandServices.ModuleCommandService.Count; i++)
                    {
                        ModuleCommandService selectedModule = MainCommandServices.ModuleCommandService[i];
                        if (selectedModule != null)
                        {
                            if (selectedModule.IsPolled)
                            {
                                if (selectedModule.IsPresent)
                                {
                                    // Start value of this module's share of the bar; for example
                                    // 20 for the first of 3 modules.
                                    int progressValue = progressStepper * stepper;
                                    bool cmdSuccessful = true;
                                    // Only a module flagged for update is written, and only when
                                    // the group selection covers every slot; the verification
                                    // below runs either way.
                                    if (selectedModule.IsAutoUpdateRequired)
                                    {
                                        if (MainCommandServices.CaseCommandService.SelectedModuleFromGroup != null)
                                        {
                                            if (MainCommandServices.CaseCommandService.SelectedModuleFromGroup.Length >= Device.MaxModule)
                                            {
                                                selectedModule.IsModuleMemberOfGroup = MainCommandServices.CaseCommandService.SelectedModuleFromGroup[i];
                                                //// NOTES: because b5 is a dual output module, we must execute the command before any group enable
                                                //// Before any module enabling
                                                bool isDualOutput = autodetect.ActiveDualOutputModule[i];
                                                // Both outputs of a dual-output module are written
                                                // with advanced settings off, through the group or
                                                // plain routine according to membership; after each
                                                // output the services take that output's link and
                                                // error state.
                                                if (isDualOutput)
                                                {
                                                    if (selectedModule.IsModuleMemberOfGroup)
                                                        ConfigurationSetupFileUserControl.ExecuteModuleUpdateBelongsToGroupConfigurationFile(worker,selectedModule, progressStepper, progressValue, false);
                                                    else
                                                        ConfigurationSetupFileUserControl.ExecuteModuleUpdateConfigurationFile(worker, selectedModule, progressStepper, progressValue, false);
                                                    mainCommandServices.IsConnected = selectedModule.IsConnected;
                                                    mainCommandServices.IsError = selectedModule.IsError;
                                                    ModuleCommandService output2ModuleCommandService = MainCommandServices.ModuleCommandServiceOutput2[i];
                                                    if (selectedModule.IsModuleMemberOfGroup)
                                                        ConfigurationSetupFileUserControl.ExecuteModuleUpdateBelongsToGroupConfigurationFile(worker, output2ModuleCommandService, progressStepper, progressValue, false);
                                                    else
                                                        ConfigurationSetupFileUserControl.ExecuteModuleUpdateConfigurationFile(worker, output2ModuleCommandService, progressStepper, progressValue, false);
                                                    mainCommandServices.IsConnected = output2ModuleCommandService.IsConnected;
                                                    mainCommandServices.IsError = output2ModuleCommandService.IsError;
                                                }
                                                else
                                                {
                                                    // A single-output module is written with advanced
                                                    // settings on.
                                                    ConfigurationDataFile.IsModuleAdvanceConfigEnable = true;
                                                    if (selectedModule.IsModuleMemberOfGroup)
                                                        ConfigurationSetupFileUserControl.ExecuteModuleUpdateBelongsToGroupConfigurationFile(worker, selectedModule, progressStepper, progressValue, ConfigurationDataFile.IsModuleAdvanceConfigEnable);
                                                    else
                                                        ConfigurationSetupFileUserControl.ExecuteModuleUpdateConfigurationFile(worker, selectedModule, progressStepper, progressValue, ConfigurationDataFile.IsModuleAdvanceConfigEnable);
                                                    mainCommandServices.IsConnected = selectedModule.IsConnected;
                                                    mainCommandServices.IsError = selectedModule.IsError;
                                                }
                                            }
                                        }
                                    }

                                    // A verified module drops its update flag, so it is not
                                    // written again unless the flag is raised again.
                                    cmdSuccessful = ConfigurationSetupFileUserControl.ExecuteModuleVerification(i);
                                    if (cmdSuccessful)
                                        if (selectedModule.IsAutoUpdateRequired)
                                            selectedModule.IsAutoUpdateRequired = false;

                                    // Check Flags
                                    isConfigUpdateSuccessful &= cmdSuccessful;

                                    // Update summary Log
                                   
                                    ConfigurationSetupFileUserControl.GenerateModuleUpdateSummaryReport(i);
                                    // The summary display is refreshed and the bar moves to the
                                    // end of this module's step; for example 40 for the first of 3
                                    // modules.
                                    ConfigurationSetupFileUserControl.IsRefreshDisplayPolled = true;
                                    stepper++;
                                    worker.ReportProgress(progressStepper * stepper);
                                }
                            }
                        }
                    }
                }

                // Group settings are written last, starting the bar at the group step.
                MainCommandServices.CaseCommandService.ExecuteAutoGroupConfigurableWriteCommand(worker, false, progressStepper, progressStepper * (numOfModuleDetected + 1 ) );
                mainCommandServices.ExecuteModuleGroupCommandBlockData();
                mainCommandServices.UpdateGroupCommandConfiguration();
                CaseDetailViewUserControl.IsReadConfigPolled = true; //Seems Optional
                ConfigurationSetupFileUserControl.IsRefreshDisplayPolled = true;
                // The case verification is combined with the module results.
                isConfigUpdateSuccessful &= ConfigurationSetupFileUserControl.ExecuteCaseVerification();
                ConfigurationSetupFileUserControl.GenerateCaseUpdateSummaryReport();
                worker.ReportProgress(100);
                System.Threading.Thread.Sleep(100);
                // Save Command
                ConfigurationSetupFileUserControl.AddDataStringToConfigurationSummaryDetails(MainCommandServices.CaseCommandService.ExecuteSaveCommand());

                // Update final Status.
                string endConfigTime = DateTime.Now.TimeOfDay.ToString();
                ConfigurationSetupFileUserControl.IsSuccessful = isConfigUpdateSuccessful;
                ConfigurationSetupFileUserControl.UpdateTimeAndFinalStatus(startConfigTime, endConfigTime);
                ConfigurationSetupFileUserControl.IsRefreshDisplayPolled = true;

                worker.ReportProgress(100);
                System.Threading.Thread.Sleep(100);
                // Completion is signalled last; the progress handler then hides the bar and hands
                // the loop back to its normal pass.
                ConfigurationSetupFileUserControl.IsUpdateCompleted = true; ;
                worker.ReportProgress(100);
                System.Threading.Thread.Sleep(100);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        private void ReadCaseConfiguration(BackgroundWorker worker)
        {
            try
            {
                // Reads and parses the case, then for each slot marked active by the detector runs
                // the module's basic-and-advanced write command with the module view's advanced
                // switch. ActiveModules is indexed for each service, so it must be at least as
                // long as the service list.
                if (mainCommandServices != null)
                {
                    // From NP Configuration
                    mainCommandServices.ExecuteCaseBlockCommand();
                    mainCommandServices.ExecuteAdditionalCaseBlockData();
                    mainCommandServices.ExecuteCaseModuleGroupBlockData();
                    mainCommandServices.UpdateCaseAdvanceConfigurationCommand();

                    mainCommandServices.UpdateCaseStaticCommand();
                    mainCommandServices.UpdateAllCaseBasicConfigurationCommand();
                    mainCommandServices.UpdateCaseAdvanceConfigurationCommand();

                    if (MainCommandServices.ModuleCommandService != null)
                    {
                        int moduleMaxItem = MainCommandServices.ModuleCommandService.Count;
                        for (int i = 0; i < moduleMaxItem; i++)
                        {
                            bool isEnableFlags = autodetect.ActiveModules[i];
                            if (isEnableFlags)
                            {
                                ModuleCommandService selectedModule = MainCommandServices.ModuleCommandService[i];
                                selectedModule.EnableAdvanceConfigurationUpdate = ModuleDetailViewUserControl.IsAdvanceWriteConfigEnabled;
                                selectedModule.ExecuteBasicAndAdvanceWriteModuleConfigurableCommand(worker, 100, 0); 

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void SetOnlineMode(AutoDetection.UIMode uiMode)
        {
            try
            {
                bool isEnable = true; // default
                // Bootload and offline disable the device views; any other mode, simulation
                // included, enables them.
                if ((uiMode == AutoDetection.UIMode.BootloadMode) || (uiMode == AutoDetection.UIMode.OfflineMode))
                {
                    isEnable = false;
                }

                if (FirmwareUpdateViewUserControl.FirmwareUpdateParameters != null)
                {
                    FirmwareUpdateViewUserControl.FirmwareUpdateParameters.IsAppOnline = isEnable;
                }

              

                DeviceSettingViewUserControl.IsAppOnline = isEnable;
                BlackBoxViewUserControl.IsAppOnline = isEnable;
                DataLoggingViewUserControl.IsAppOnline = isEnable;
                DashboardViewUserControl.IsAppOnline = isEnable;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                DebuggerViewUserControl.UpdateSerialOutput("Device Setting Save Events Error: " + ex.Message);
            }
        }
        #region UI EVENTS HANDLER

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A left-button press starts DragMove, so the window can be dragged from any area
                // that does not handle the press itself.
                if (e.ChangedButton == MouseButton.Left)
                    DragMove();
            }
            catch (Exception ex)
            {
                DebuggerViewUserControl.UpdateSerialOutput("Application Loaded Error: " + ex.Message);
            }
        }

        private void BtnUserLogin_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("This will log User on specific access.");
        }

        private void Grid_Click(object sender, RoutedEventArgs e)
        {
        }

        private void BtnDashboard_Click(object sender, RoutedEventArgs e)
        {
            // The dashboard opens only when no configuration-file update and no scripting sequence
            // are running.
            if (!ConfigurationSetupFileUserControl.IsUpdateConfigPolled)
            {
                if (!MainCommandServices.MainCommandSequenceService.IsPolled)
                {
                    mainTabControl.SelectedItem = tabDashboard;
                    activePage = MainViewModel.Pages.Dashboard;
                }
                else
                {
                    MessageBox.Show("Data Logging Still Active. Dashboard not available when Scripting and Data Logging still ongoing. ", "Warning");
                }
            }
            else
            {
                MessageBox.Show("Dashboard not Available for the moment. NP Configuration Update currently Ongoing. Please wait until update completed", "Warning");
            }
        }

        private void BtnDashboard_Click(object sender, MouseButtonEventArgs e)
        {
            // Mouse version of the dashboard button, with the same checks.
            if (!ConfigurationSetupFileUserControl.IsUpdateConfigPolled)
            {
                if (!MainCommandServices.MainCommandSequenceService.IsPolled)
                {
                    mainTabControl.SelectedItem = tabDashboard;
                    activePage = MainViewModel.Pages.Dashboard;
                }
                else
                {
                    MessageBox.Show("Data Logging Still Active. Dashboard not available when Scripting and Data Logging still ongoing. ", "Warning");
                }
            }
            else
            {
                MessageBox.Show("Dashboard not Available for the moment. NP Configuration Update currently Ongoing. Please wait until update completed", "Warning");
            }
        }

        private void BtnBasicConfig_Click(object sender, RoutedEventArgs e)
        {
        }

        private void BtnTableReference_Click(object sender, RoutedEventArgs e)
        {
            // Navigation buttons skip the read in progress, then set the tab and activePage
            // together so the loop serves the new page.
            SkipMainReadExecution(true);
            mainTabControl.SelectedItem = tabTableReference;
            activePage = MainViewModel.Pages.TableReference;
        }

        private void BtnDatalogging_Click(object sender, RoutedEventArgs e)
        {
            SkipMainReadExecution(true);
            mainTabControl.SelectedItem = tabDataLogging;
            activePage = MainViewModel.Pages.Datalogging;
        }

        private void BtnStatusRegister_Click(object sender, RoutedEventArgs e)
        {
        }

        private void BtnFirmwareUpdate_Click(object sender, RoutedEventArgs e)
        {
            SkipMainReadExecution(true);
            mainTabControl.SelectedItem = tabFWUpdate;
            activePage = MainViewModel.Pages.FWDUpdate;
        }

        private void BtnDeviceSettings_Click(object sender, RoutedEventArgs e)
        {
            SkipMainReadExecution(true);
            mainTabControl.SelectedItem = tabDeviceSettings;
            activePage = MainViewModel.Pages.DeviceSettings;
        }

        private void BtnDEbugger_Click(object sender, RoutedEventArgs e)
        {
            SkipMainReadExecution(true);
            mainTabControl.SelectedItem = tabDebugUtilities;
            activePage = MainViewModel.Pages.DebugUtilities;
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TabItem tabCtrl = mainTabControl.SelectedItem as TabItem;
            // The tab header becomes the page title unless a module tab change is pending, in
            // which case the progress handler sets the title.
            if (!isModuleDetailTabChange)
            {
               
                modelReference.ActionPageString = tabCtrl.Header.ToString();
            }
            Console.WriteLine("Main Tab Selection Change to : " + modelReference.ActionPageString);
        }

        private void DeviceSettingViewUserControl_DeviceSettingSaved(object sender, EventArgs e)
        {
            try
            {
                if (modelReference != null)
                {
                    // Saves the settings, sets up the link for the chosen interface, and moves the
                    // command generator, the address and the polling delay to the saved values.
                    modelReference.ApplicationSettingSave();
                    Console.WriteLine("Device Setting Save Button Activated");

                    if (modelReference.MainAppSetting.ComInterface == DataCom.ComType.RS485)
                    {
                        DataCom.SetDevice(modelReference.MainAppSetting.ComInterface, modelReference.MainAppSetting.PortSettings);
                        MessageBox.Show("RS485 Device Settings Saved.", "Detail", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else if (modelReference.MainAppSetting.ComInterface == DataCom.ComType.TCPIP)
                    {
                        DataCom.SetDevice(modelReference.MainAppSetting.ComInterface, modelReference.MainAppSetting.TCPIPSettings);
                        MessageBox.Show("TCPIP Device Settings Saved.", "Detail", MessageBoxButton.OK, MessageBoxImage.Information);
                    }

                    DebuggerViewUserControl.DeviceAddress = modelReference.MainAppSetting.DeviceAddress;
                    CommandGenerator.SetDevice(modelReference.ActiveDevice);
                    SetAddress(modelReference.MainAppSetting.DeviceAddress);
                    SetPollingDelay(modelReference.MainAppSetting.PollingDelay);
                }
                else Console.WriteLine("Error: Application Setting Object Null");

            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                DebuggerViewUserControl.UpdateSerialOutput("Device Setting Save Events Error: " + ex.Message);
            }
        }

        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Starts a new detection only while not polling and when the detection worker is idle.
            if (!isPolled)
            {
                if (!autoDetectBackgroundWorker.IsBusy)
                {
                    if (!autodetect.isPolled)
                        autodetect.isPolled = true;
                    autoDetectBackgroundWorker.RunWorkerAsync();
                }
            }
        }

        private void ImgRefreshButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ChangedButton == MouseButton.Left)
                {
                    // The icon toggles: when not polling, an offline window starts a new detection
                    // and a simulation window refuses; when polling, the click asks the loop to
                    // stop.
                    if (!isPolled)
                    {
                        if (autodetect.ActiveMode == AutoDetection.UIMode.OfflineMode)
                        {
                            // Clears any earlier abort in both the window and the services so the
                            // next loop can run.
                            mainCommandServices.IsAbort = isAbort = false;
                            if (!autoDetectBackgroundWorker.IsBusy)
                            {
                                // Static info and configuration are reset so a reconnect rereads
                                // them, in case a different unit is now attached.
                                if (MainCommandServices.CaseCommandService != null)
                                {
                                    MainCommandServices.CaseCommandService.IsStaticInfoUpdated = false;
                                    MainCommandServices.CaseCommandService.IsConfigDataUpdated = false;
                                }

                                // Module view events count as internal again until the loop
                                // restarts.
                                ModuleDetailViewUserControl.IsEventInternal = true;

                                autodetect.isPolled = true;
                                // Withdraws any earlier skip request before the new sweep starts.
                                autodetect.AbortDeviceScanning(false);
                                btnSkipScan.Visibility = Visibility.Visible;
                                modelReference.StatusString = "Please Wait... Auto Detection Still Ongoing...";
                                autoDetectBackgroundWorker.RunWorkerAsync();
                            }
                            else
                            {
                                MessageBox.Show("Please Wait... Auto Detect Still Running.");
                            }
                        }
                        else if (autodetect.ActiveMode == AutoDetection.UIMode.SimulationMode)
                        {
                            MessageBox.Show("Refresh Auto Detection not allowed in Simulation mode.\nMake sure to save configuration you made.\n Then change UI mode to Offline Mode before start Refreshing the UI");
                        }
                    }
                    else
                    {
                        // Stopping: isAbort ends the loop after its current pass and
                        // RunWorkerCompleted then clears isPolled; the views are switched offline
                        // at once.
                        isAbort = true;
                        autodetect.ActiveMode = AutoDetection.UIMode.OfflineMode;
                        ConfigurationSetupFileUserControl.UIMode = autodetect.ActiveMode;
                        SetOnlineMode(autodetect.ActiveMode);
                    }
                }
                // Marked handled so the press does not also start the window drag in
                // Window_MouseDown.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                DebuggerViewUserControl.UpdateSerialOutput("Auto Detection Routine Completed Error: " + ex.Message);
            }
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
        }

        private void ContextMenu_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var selectedItem = sender as MenuItem;
            Console.WriteLine(selectedItem.Header + " Menu button click");
        }

        private void BtnDetails_Click(object sender, RoutedEventArgs e)
        {
        }

        private void CaseMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Case details open unless a scripting sequence runs; in simulation mode the case view
            // is bound to the profile's change flags and refreshed from the profile.
            if (!MainCommandServices.MainCommandSequenceService.IsPolled)
            {
                SkipMainReadExecution(true);
                mainTabControl.SelectedItem = tabCaseDetails;
                activePage = MainViewModel.Pages.CaseDetails;

                if (autodetect.ActiveMode == AutoDetection.UIMode.SimulationMode)
                {
                    if(ConfigurationDataFile != null)
                    {
                        if (ConfigurationDataFile.CaseConfigurationData != null)
                        {
                            CaseDetailViewUserControl.BasicConfigurationChangeFlags = ConfigurationDataFile.CaseConfigurationData.BasicConfigurationChangeFlags;
                            CaseDetailViewUserControl.AdvanceConfigurationChangeFlags = ConfigurationDataFile.CaseConfigurationData.AdvanceConfigurationChangeFlags;
                            CaseDetailViewUserControl.AddressConfigChangeFlags = ConfigurationDataFile.CaseConfigurationData.AddressConfigChangeFlags;
                            CaseDetailViewUserControl.BaudRateConfigChangeFlags = ConfigurationDataFile.CaseConfigurationData.BaudRateConfigChangeFlags;
                            CaseDetailViewUserControl.RefreshCaseConfigurableParametersSimulationMode();
                        }
                    }
                }

            }
            else
            {
                MessageBox.Show("Data Logging Still Active. Case Detail Monitoring not available when Scripting and Data Logging still ongoing. ", "Warning");
            }
        }

        /// <summary>
        /// Each slot entry passes its 0-based index to InitializedActiveModule: slot 1 passes 0 and
        /// slot 16 passes 15.
        /// </summary>
        private void Slot1_ModuleMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                InitializedActiveModule(0);
            }
            catch(Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                DebuggerViewUserControl.UpdateSerialOutput("Device Setting Save Events Error: " + ex.Message);
            }
        }

        private void Slot2_ModuleMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                InitializedActiveModule(1);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                DebuggerViewUserControl.UpdateSerialOutput("Device Setting Save Events Error: " + ex.Message);
            }
        }

        private void Slot3_ModuleMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                InitializedActiveModule(2);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                DebuggerViewUserControl.UpdateSerialOutput("Device Setting Save Events Error: " + ex.Message);
            }
        }

        private void Slot4_ModuleMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                InitializedActiveModule(3);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                DebuggerViewUserControl.UpdateSerialOutput("Device Setting Save Events Error: " + ex.Message);
            }
        }

        private void Slot5_ModuleMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                InitializedActiveModule(4);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                DebuggerViewUserControl.UpdateSerialOutput("Device Setting Save Events Error: " + ex.Message);
            }
        }

        private void Slot6_ModuleMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                InitializedActiveModule(5);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                DebuggerViewUserControl.UpdateSerialOutput("Device Setting Save Events Error: " + ex.Message);
            }
        }

        private void Slot7_ModuleMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                InitializedActiveModule(6);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                DebuggerViewUserControl.UpdateSerialOutput("Device Setting Save Events Error: " + ex.Message);
            }
        }

        private void Slot8_ModuleMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                InitializedActiveModule(7);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                DebuggerViewUserControl.UpdateSerialOutput("Device Setting Save Events Error: " + ex.Message);
            }
        }

        private void Slot9_ModuleMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                InitializedActiveModule(8);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                DebuggerViewUserControl.UpdateSerialOutput("Device Setting Save Events Error: " + ex.Message);
            }
        }

        private void Slot10_ModuleMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                InitializedActiveModule(9);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                DebuggerViewUserControl.UpdateSerialOutput("Device Setting Save Events Error: " + ex.Message);
            }
        }

        private void Slot11_ModuleMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                InitializedActiveModule(10);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                DebuggerViewUserControl.UpdateSerialOutput("Device Setting Save Events Error: " + ex.Message);
            }
        }

        private void Slot12_ModuleMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                InitializedActiveModule(11);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                DebuggerViewUserControl.UpdateSerialOutput("Device Setting Save Events Error: " + ex.Message);
            }
        }

        private void Slot13_ModuleMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                InitializedActiveModule(12);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                DebuggerViewUserControl.UpdateSerialOutput("Device Setting Save Events Error: " + ex.Message);
            }
        }

        private void Slot14_ModuleMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                InitializedActiveModule(13);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                DebuggerViewUserControl.UpdateSerialOutput("Device Setting Save Events Error: " + ex.Message);
            }
        }

        private void Slot15_ModuleMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                InitializedActiveModule(14);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                DebuggerViewUserControl.UpdateSerialOutput("Device Setting Save Events Error: " + ex.Message);
            }
        }

        private void Slot16_ModuleMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                InitializedActiveModule(15);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                DebuggerViewUserControl.UpdateSerialOutput("Device Setting Save Events Error: " + ex.Message);
            }
        }

        private void BtnConfigSetup_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same navigation pattern as the other buttons: skip the read, then set the tab
                // and activePage together.
                SkipMainReadExecution(true);
                mainTabControl.SelectedItem = tabConfigFileSetup;
                activePage = MainViewModel.Pages.ConfigFileSetup;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                DebuggerViewUserControl.UpdateSerialOutput("Device Setting Save Events Error: " + ex.Message);
            }
        }

        private void ChkPsuPowerEnable_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A power write is queued only while main polling runs and no firmware update is
                // in progress; the loop sends the captured state on its next pass.
                if (MainCommandServices.IsMainPolled)
                {
                    if (!FirmwareUpdateViewUserControl.FirmwareUpdateParameters.IsPolled)
                    {
                        isPowerButtonEnable = modelReference.IsPowerOn;                       
                        modelReference.IsWriteMainOperationPolled = true;
                    }
                    else
                    {
                        MessageBox.Show("Firmware Update is currently ongoing. This feature is disabled for the moment. Please wait until FW Update Completed.");
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                DebuggerViewUserControl.UpdateSerialOutput("Device Setting Save Events Error: " + ex.Message);
            }
        }

        private void ChkPsuPowerEnable_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void ChkPsuPowerEnable_Unchecked(object sender, RoutedEventArgs e)
        {

        }

        private void DisposeMainBackgroundWorkerEvent()
        {
            try
            {
                // Removing with new delegates works because delegate equality compares target and
                // method, so the handlers attached in the constructor are detached.
                mainBackgroundWorker.DoWork -= new DoWorkEventHandler(mainBackgroundWorker_DoWork);
                mainBackgroundWorker.ProgressChanged -= new ProgressChangedEventHandler(mainBackgroundWorker_ProgressChanged);
                mainBackgroundWorker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(mainBackgroundWorker_RunWorkerCompleted);
            }
            catch (Exception ex)
            {
                DebuggerViewUserControl.UpdateSerialOutput("Main Background Routine Completed Error: " + ex.Message);
            }
        }

        /// <summary>
        /// While polling, exit asks for confirmation according to what is running, stops scripting
        /// if needed, cancels the loop and detaches its handlers before closing. Either way the
        /// address sweep of a running detection is stopped and the link closed.
        /// </summary>
        private void BtnExitWindow_Click(object sender, RoutedEventArgs e)
        {
            if (isPolled)
            {
                bool isOkToCloseApplication = true;
                // Each running job has its own prompt; only a Yes answer lets the window close.
                if (MainCommandServices.MainCommandSequenceService.IsPolled)
                {
                    if (MessageBox.Show("Datalogging Script Still Running. Are you sure you want to exit and automatically end datalogging sequence?", "Warning", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    {
                        // Ends the data-logging sequence before closing.
                        MainCommandServices.MainCommandSequenceService.IsPolled = false;
                        isOkToCloseApplication = true;
                    }
                    else
                        isOkToCloseApplication = false;
                }
                else
                {
                    if (FirmwareUpdateViewUserControl.FirmwareUpdateParameters.IsPolled)
                    {
                        if (MessageBox.Show("Firmware Update is still ongoing.\n\r Closing application not recommended. \n\r Are you sure you want to close this application?", "Warning", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                        {
                            MessageBox.Show("A Message Prompt for Unhandled Exception in Script will appear after closing this application.\r\nMake sure to close this prompt to enable this application connect again to BelvaRen unit.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                            isOkToCloseApplication = true;
                        }
                        else
                            isOkToCloseApplication = false;
                    }
                    else
                    {
                        if (MessageBox.Show("Are you sure you want to close this application", "Warning", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                        {
                            isOkToCloseApplication = true;
                        }
                        else
                            isOkToCloseApplication = false;
                    }
                }
                

                if (isOkToCloseApplication)
                {
                    // Stops the loop condition, asks the worker to cancel and detaches its
                    // handlers before Close, so a report queued after this point finds no handler.
                    isPolled = false;
                   
                    if (mainBackgroundWorker.IsBusy)
                        mainBackgroundWorker.CancelAsync();

                    DisposeMainBackgroundWorkerEvent();
                    Close();
                }
            }
            else
            {
                if (MessageBox.Show("Are you sure you want to close this application", "Warning", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    Close();
                }
            }
        }

        private void BtnSkipScan_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only a detection in progress can be told to stop its address sweep.
                if (autodetect.isPolled)
                {
                    if (autoDetectBackgroundWorker.IsBusy)
                    {
                        autodetect.AbortDeviceScanning(true);
                    }
                }
            }
            catch (Exception ex)
            {
                DebuggerViewUserControl.UpdateSerialOutput("Main Background Routine Completed Error: " + ex.Message);
            }
        }

        private void LinkConfigurationDataFileToUserControlsConfigFlags(bool isSimulationMode = false)
        {
            try
            {
                if(ConfigurationDataFile != null)
                {
                    // Prepares the flags for the given mode and hands this same profile to the
                    // setup view, then copies the NUL-trimmed model and the detected modules, dual
                    // outputs and models into it.
                    ConfigurationDataFile.InitializedConfigFlags(isSimulationMode);
                    ConfigurationSetupFileUserControl.ConfigurationDataFile = ConfigurationDataFile;
                    if (ConfigurationDataFile.CaseConfigurationData != null )
                    {
                        string trimmedText = autodetect.Model.Replace("\0", string.Empty).Trim();
                        ConfigurationDataFile.CaseConfigurationData.CaseModel = trimmedText;
                        // The old detected list is cleared before the new one is added.
                        if(ConfigurationDataFile.CaseConfigurationData.ModuleDetected != null )
                        ConfigurationDataFile.CaseConfigurationData.ModuleDetected.Clear();
                        ConfigurationDataFile.UpdateDetectedModules(autodetect.ActiveModules.ToList());
                        ConfigurationDataFile.UpdateDetectedDualOutputModules(autodetect.ActiveDualOutputModule.ToList());
                        ConfigurationDataFile.UpdateModuleModels(autodetect.DetectModelModules.ToList());
                    }

                   
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void LinkConfigSetupFileFlagstoUIConfigurationFlags()
        {
            try
            {
                // Points the case view at the basic and advanced flags of the setup view's
                // profile, when that profile has case data.
                if(ConfigurationSetupFileUserControl.ConfigurationDataFile != null )
                {
                    if (ConfigurationSetupFileUserControl.ConfigurationDataFile.CaseConfigurationData != null)
                    {
                        CaseDetailViewUserControl.BasicConfigurationChangeFlags = ConfigurationSetupFileUserControl.ConfigurationDataFile.CaseConfigurationData.BasicConfigurationChangeFlags;
                        CaseDetailViewUserControl.AdvanceConfigurationChangeFlags = ConfigurationSetupFileUserControl.ConfigurationDataFile.CaseConfigurationData.AdvanceConfigurationChangeFlags;
                       
                    }

                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void UiModeOnline_Click(object sender, RoutedEventArgs e)
        {
            try
            {
              
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                DebuggerViewUserControl.UpdateSerialOutput("Device Setting Save Events Error: " + ex.Message);
            }
        }

        #endregion

        private void BtnDetails_Click(object sender, MouseButtonEventArgs e)
        {

        }

        private void ImgDetailMenu_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Opens the image's context menu, anchored to the image, on any mouse button.
                Image image = sender as Image;
                ContextMenu contextMenu = image.ContextMenu;
                contextMenu.PlacementTarget = image;
                contextMenu.IsOpen = true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                DebuggerViewUserControl.UpdateSerialOutput("Device Setting Save Events Error: " + ex.Message);
            }
        }

        private void BtnDashboard_MouseEnter(object sender, MouseEventArgs e)
        {
            Console.WriteLine("Mouse Enter");
        }

        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            Console.WriteLine("Mouse Enter");
        }

        private void BtnHelpCenter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the help page through the shell; any failure is logged to the debugger
                // view.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://help-center.example/review/content/onboarding/review") { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                DebuggerViewUserControl.UpdateSerialOutput("GUI Help Center Events Error: " + ex.Message);
            }
        }

        private void BtnBlackbox_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                // Same navigation pattern as the other buttons: skip the read, then set the tab
                // and activePage together.
                SkipMainReadExecution(true);
                mainTabControl.SelectedItem = tabBlackBox;
                activePage = MainViewModel.Pages.Blacbox;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                DebuggerViewUserControl.UpdateSerialOutput("Blackbox Events Error: " + ex.Message);
            }
        }

        private void UiModeBootload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (autodetect.ActiveMode != AutoDetection.UIMode.OnlineMode)
                {
                    if (autodetect.ActiveMode != AutoDetection.UIMode.BootloadMode)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                DebuggerViewUserControl.UpdateSerialOutput("Device Setting Save Events Error: " + ex.Message);
            }
        }

        private void UiModeOffline_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Mode changes are accepted only from simulation or offline; online and bootload
                // keep their mode.
                if (autodetect.ActiveMode != AutoDetection.UIMode.OnlineMode)
                {
                    if (autodetect.ActiveMode != AutoDetection.UIMode.BootloadMode)
                    {
                        autodetect.ActiveMode = AutoDetection.UIMode.OfflineMode;
                        UIMode uiMode = autodetect.ActiveMode;
                        ConfigurationSetupFileUserControl.UIMode = uiMode;
                        // The icon and label are set directly here instead of through
                        // SetRefreshButtonImage.
                        imgRefreshButton.Source = new BitmapImage(new Uri("/ImageIcon/refresh.png", UriKind.Relative));
                        txtRefreshLabel.Text = "Disconnected";

                        CaseDetailViewUserControl.SetUIMode(uiMode, modelReference.MainAppSetting.NPReferenceTables);
                        ModuleDetailViewUserControl.SetUIMode(uiMode, modelReference.MainAppSetting.NPReferenceTables);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                DebuggerViewUserControl.UpdateSerialOutput("Device Setting Save Events Error: " + ex.Message);
            }
        }

        private void UiModeSimulation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (autodetect.ActiveMode != AutoDetection.UIMode.OnlineMode)
                {
                    if (autodetect.ActiveMode != AutoDetection.UIMode.BootloadMode)
                    {
                        // Switching to simulation rebuilds the profile in simulation form, points
                        // the case and module views at it, and shows the simulated case and slot
                        // states on the dashboard.
                        autodetect.ActiveMode = AutoDetection.UIMode.SimulationMode;
                        UIMode uiMode = autodetect.ActiveMode;
                        ConfigurationSetupFileUserControl.UIMode = uiMode;

                        imgRefreshButton.Source = new BitmapImage(new Uri("ImageIcon/folder-arrow-up-down-outline_32x32.png", UriKind.Relative));
                        txtRefreshLabel.Text = "Simulation";

                        LinkConfigurationDataFileToUserControlsConfigFlags(true);
                        CaseDetailViewUserControl.SetUIMode(uiMode, modelReference.MainAppSetting.NPReferenceTables);
                        ModuleDetailViewUserControl.SetUIMode(uiMode, modelReference.MainAppSetting.NPReferenceTables);
                        CaseDetailViewUserControl.SetSimulationModeModel(autodetect.Model);
                        DashboardViewUserControl.SetActiveModulesState(autodetect.ActiveModuleStates);
                        if (CaseDetailViewUserControl.SimulationSelectedModule != null)
                        {
                            if (CaseDetailViewUserControl.SimulationSelectedModule.ModuleBitmap != null)
                            {
                                int count = CaseDetailViewUserControl.SimulationSelectedModule.ModuleBitmap.Count;
                                // The simulated slot bitmap takes the detector's slot states only
                                // when it has at least Device.MaxSlot entries.
                                if (count >= Device.MaxSlot)
                                {
                                    bool[] activeArray = autodetect.ActiveModules;
                                    for (int i = 0; i < count; i++)
                                    {
                                        // set default state only
                                        CaseDetailViewUserControl.SimulationSelectedModule.ModuleBitmap[i].State = activeArray[i];
                                    }
                                }
                            }
                            // The case view then marks its simulated detection and the slot menu
                            // follows it.
                            CaseDetailViewUserControl.InitializedSimulationModuleDetect();
                            SetContextMenuForDetectedModule();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                DebuggerViewUserControl.UpdateSerialOutput("Device Setting Save Events Error: " + ex.Message);
            }
        }

        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ChangedButton == MouseButton.Left)
                {
                    Image image = sender as Image;
                    ContextMenu contextMenu = image.ContextMenu;
                    contextMenu.PlacementTarget = image;
                    contextMenu.IsOpen = true;
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                DebuggerViewUserControl.UpdateSerialOutput("Device Setting Save Events Error: " + ex.Message);
            }
        }

        private void CaseDetailViewUserControl_ModelIDSelectionChanged(object sender, EventArgs e)
        {
            try
            {
                // Only in simulation mode: the chosen model becomes the detector's model and the
                // profile's NUL-trimmed case model, and the case view and dashboard are set up for
                // it.
                if (autodetect.ActiveMode == AutoDetection.UIMode.SimulationMode)
                {
                    autodetect.Model = CaseDetailViewUserControl.SimulationModel;
                    autodetect.ModelID = CaseDetailViewUserControl.SimulationModelID;
                    if (ConfigurationDataFile != null)
                    {
                        if (ConfigurationDataFile.CaseConfigurationData != null)
                        {
                            string trimmedText = autodetect.Model.Replace("\0", string.Empty).Trim();
                            ConfigurationDataFile.CaseConfigurationData.CaseModel = trimmedText;
                            CaseDetailViewUserControl.SetSimulationCaseConfiguration(autodetect.Model, modelReference.MainAppSetting.NPReferenceTables);
                            DashboardViewUserControl.SetActiveModulesState(autodetect.ActiveModuleStates);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                DebuggerViewUserControl.UpdateSerialOutput("Appalication Initialization Error: " + ex.Message);
            }
        }

        private void ConfigurationSetupFileUserControl_SaveSetupConfigurationFileClicked(object sender, EventArgs e)
        {
            try
            {
                // Online the main loop reads the modules' configuration first; its progress
                // report then saves.
                if (isPolled && autodetect.ActiveMode == AutoDetection.UIMode.OnlineMode)
                    isConfigSaveReadPolled = true;
                else
                    ConfigurationSetupFileUserControl.SaveSetupFileConfiguration();
            }
            catch (Exception ex)
            {
               DebuggerViewUserControl.UpdateSerialOutput("Application Initialization Error: " + ex.Message);
            }
        }
        private void ConfigurationSetupFileUserControl_LoadSetupConfigurationFileClicked(object sender, EventArgs e)
        {
            try
            {
                // The setup view loads the file; in simulation mode this window then adopts its
                // profile instance and rebuilds the detection state from it.
                ConfigurationSetupFileUserControl.LoadSetupFileConfiguration();
                if (autodetect.ActiveMode == AutoDetection.UIMode.SimulationMode)
                {
                    if (ConfigurationSetupFileUserControl.ConfigurationDataFile != null)
                    {
                        // From here both this window and the setup view hold the loaded profile.
                        ConfigurationDataFile = ConfigurationSetupFileUserControl.ConfigurationDataFile;
                        CaseDetailViewUserControl.BasicConfigurationChangeFlags = ConfigurationDataFile.CaseConfigurationData.BasicConfigurationChangeFlags;
                        CaseDetailViewUserControl.AdvanceConfigurationChangeFlags = ConfigurationDataFile.CaseConfigurationData.AdvanceConfigurationChangeFlags;
                        CaseDetailViewUserControl.AddressConfigChangeFlags = ConfigurationDataFile.CaseConfigurationData.AddressConfigChangeFlags;
                        CaseDetailViewUserControl.BaudRateConfigChangeFlags = ConfigurationDataFile.CaseConfigurationData.BaudRateConfigChangeFlags;

                        // The detected-module bit pattern is rebuilt from the profile's per-slot
                        // list.
                        autodetect.ModuleDetected =(int) AutoDetection.ConvertBoolArrayToInt(ConfigurationDataFile.CaseConfigurationData.ModuleDetected);
                        autodetect.Model = ConfigurationDataFile.CaseConfigurationData.CaseModel;
                        DashboardViewUserControl.SetActiveModulesState(autodetect.ActiveModuleStates);

                        if (autodetect.ModuleDetected > 0)
                        {
                            SetContextMenuForDetectedModule();
                            if(ConfigurationDataFile.ModulesConfigurationData !=null)
                            {
                                // Each module entry sets its model at its own slot location.
                                for (int i = 0; i < ConfigurationDataFile.ModulesConfigurationData.Count; i++)
                                {
                                    autodetect.UpdateModelListPropertiesSimulationMode(ConfigurationDataFile.ModulesConfigurationData[i].AssignSlotLocation, ConfigurationDataFile.ModulesConfigurationData[i].Model);
                                }
                            }
                            moduleModels = modelReference.MainAppSetting.NPReferenceTables.GetDetectModuleModels(autodetect.DetectModelModules);
                            CaseDetailViewUserControl.RefreshCaseConfigurableParametersSimulationMode();
                            DashboardViewUserControl.RefreshModuleModel(moduleModels, autodetect.Model, MainCommandServices.CaseCommandService.ModuleAssignedGroup);
                            ConfigurationSetupFileUserControl.SetCaseModelAndDetectedModule(autodetect.Model, autodetect.ActiveModules.ToList(), 
                                                                                            autodetect.ActiveDualOutputModule.ToList(), autodetect.DetectModelModules.ToList());

                            CaseDetailViewUserControl.SetSimulationModeModel(autodetect.Model);
                            DashboardViewUserControl.SetActiveModulesState(autodetect.ActiveModuleStates);
                            if (CaseDetailViewUserControl.SimulationSelectedModule != null)
                            {
                                if (CaseDetailViewUserControl.SimulationSelectedModule.ModuleBitmap != null)
                                {
                                    int count = CaseDetailViewUserControl.SimulationSelectedModule.ModuleBitmap.Count;
                                    if (count >= Device.MaxSlot)
                                    {
                                        bool[] activeArray = autodetect.ActiveModules;
                                        for (int i = 0; i < count; i++)
                                        {
                                            // set default state only
                                            CaseDetailViewUserControl.SimulationSelectedModule.ModuleBitmap[i].State = activeArray[i];
                                        }
                                    }
                                }
                                CaseDetailViewUserControl.InitializedSimulationModuleDetect();
                            }
                            // The slot menu is set again once the simulated detection has been
                            // marked.
                            SetContextMenuForDetectedModule();
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                DebuggerViewUserControl.UpdateSerialOutput("Application Initialization Error: " + ex.Message);
            }
        }
        private void ModuleDetailViewUserControl_ModulePartNumberSelectionChanged(object sender, EventArgs e)
        {
            try
            {
                // In simulation mode a new part number updates the detector's model list, the
                // slot's dual-output state, the profile and the dashboard.
                if(autodetect.ActiveMode == AutoDetection.UIMode.SimulationMode)
                {
                    int activeModule = ModuleDetailViewUserControl.ActiveModule;
                    // set Model ID of Output1
                    autodetect.UpdateModelListPropertiesSimulationMode(activeModule, ModuleDetailViewUserControl.ActiveModuleModel);
                    if (autodetect.ActiveDualOutputModule != null)
                    {
                        autodetect.ActiveDualOutputModule[activeModule] = ModuleDetailViewUserControl.IsModuleDualOutput;

                        ConfigurationDataFile.IsDualOutputPresent = autodetect.IsDualOutputPresent;
                        ConfigurationDataFile.UpdateModuleModels(autodetect.DetectModelModules.ToList());
                        ConfigurationDataFile.UpdateDetectedDualOutputModules(autodetect.ActiveDualOutputModule.ToList());
                        // The second-output services follow the new dual-output map.
                        mainCommandServices.SetModule2ndOutputIsPresent(autodetect.ActiveDualOutputModule);
                    }
                    moduleModels = modelReference.MainAppSetting.NPReferenceTables.GetDetectModuleModels(autodetect.DetectModelModules);
                    DashboardViewUserControl.SetActiveModulesState(autodetect.ActiveModuleStates);
                    DashboardViewUserControl.RefreshModuleModel(moduleModels, autodetect.Model, MainCommandServices.CaseCommandService.ModuleAssignedGroup);
                    if (ConfigurationDataFile.ModulesConfigurationData != null)
                    {
                        ConfigurationDataFile.ModulesConfigurationData[activeModule].Model = ModuleDetailViewUserControl.ActiveModuleModel;
                    }

                    // Set Model ID of Output2
                    if (autodetect.IsDualOutputPresent)
                    {
                        moduleModelsOutput2 = modelReference.MainAppSetting.NPReferenceTables.GetDetectModuleModelsOutput2(autodetect.DetectModelModules);
                        DashboardViewUserControl.RefreshModule2ndOutput(moduleModelsOutput2, autodetect.Model, MainCommandServices.CaseCommandService.ModuleAssignedGroup);

                        // A dual-output slot's output 2 takes the same model, and its simulated
                        // configuration is set from the module reference table.
                        if (ModuleDetailViewUserControl.IsModuleDualOutput)
                        {
                            int moduleFlagIndex = ModuleDetailViewUserControl.SimulationSelectedModuleModelIndex;
                            if (ConfigurationDataFile.ModulesConfigurationDataForSecondOutput != null)
                            {
                               
                                ConfigurationDataFile.ModulesConfigurationDataForSecondOutput[activeModule].Model = ModuleDetailViewUserControl.ActiveModuleModel;
                                ConfigurationDataFile.ModulesConfigurationDataForSecondOutput[activeModule].UpdateSimulatedConfigFromDefaultSettings(true, 
                                                                                                                              modelReference.MainAppSetting.NPReferenceTables.ModuleReferenceTable);
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                DebuggerViewUserControl.UpdateSerialOutput("Application Initialization Error: " + ex.Message);
            }
        }

        private void ModuleDetailViewUserControl_ModuleCodeTextChanged(object sender, EventArgs e)
        {
            try
            {
                // Simulation mode only: the edited code is stored for the active slot's output 1
                // in the profile.
                if (autodetect.ActiveMode == AutoDetection.UIMode.SimulationMode)
                {
                    int activeModule = ModuleDetailViewUserControl.ActiveModule;
                    ConfigurationDataFile.ModulesConfigurationData[activeModule].ModelCode = ModuleDetailViewUserControl.ActiveModuleModelCode;
                }
            }
            catch (Exception ex)
            {
                DebuggerViewUserControl.UpdateSerialOutput("Application Initialization Error: " + ex.Message);
            }
        }

        private void ModuleDetailViewUserControl_DualOutputModuleSelectOutputChanged(object sender, EventArgs e)
        {
            // Refreshing the needed data for simulation mode
            try
            {
                // Simulation: reload the slot's model, code and dual-output state, and bind the
                // view to the output-1 or output-2 flags as shown. Online: select the slot again
                // and refresh its model.
                if (autodetect.ActiveMode == AutoDetection.UIMode.SimulationMode)
                {
                    ModuleDetailViewUserControl.SetSimulationModeModel(autodetect.DetectModelModules[ModuleDetailViewUserControl.ActiveModule]);
                    ModuleDetailViewUserControl.SetModuleCodeSimulationMode(ConfigurationDataFile.ModulesConfigurationData[ModuleDetailViewUserControl.ActiveModule].ModelCode);
                    ModuleDetailViewUserControl.IsModuleDualOutput = autodetect.ActiveDualOutputModule[ModuleDetailViewUserControl.ActiveModule];
                    ModuleDetailViewUserControl.UpdateSimulationModeConfigurationData(true);
                    if (ConfigurationDataFile != null)
                    {
                        if (!ModuleDetailViewUserControl.IsSecondOutputActive)
                        {
                            if (ConfigurationDataFile.ModulesConfigurationData != null)
                            {
                                ModuleDetailViewUserControl.BasicConfigurationChangeFlags = ConfigurationDataFile.ModulesConfigurationData[ModuleDetailViewUserControl.ActiveModule].BasicConfigurationChangeFlags;
                                ModuleDetailViewUserControl.AdvanceConfigurationChangeFlags = ConfigurationDataFile.ModulesConfigurationData[ModuleDetailViewUserControl.ActiveModule].AdvanceConfigurationChangeFlags;
                                ModuleDetailViewUserControl.UpdateModuleConfigDisplaySimulationMode();
                            }
                        }
                        else
                        {
                            if (ConfigurationDataFile.ModulesConfigurationDataForSecondOutput != null)
                            {
                                ModuleDetailViewUserControl.BasicConfigurationChangeFlags = ConfigurationDataFile.ModulesConfigurationDataForSecondOutput[ModuleDetailViewUserControl.ActiveModule].BasicConfigurationChangeFlags;
                                ModuleDetailViewUserControl.AdvanceConfigurationChangeFlags = ConfigurationDataFile.ModulesConfigurationDataForSecondOutput[ModuleDetailViewUserControl.ActiveModule].AdvanceConfigurationChangeFlags;
                                ModuleDetailViewUserControl.UpdateModuleConfigDisplaySimulationMode();
                            }
                        }
                    }

                }
                else if (autodetect.ActiveMode == AutoDetection.UIMode.OnlineMode)
                {
                    ModuleDetailViewUserControl.SetActiveModule(ModuleDetailViewUserControl.ActiveModule);
                    ModuleDetailViewUserControl.RefreshModuleModel(moduleModels[ModuleDetailViewUserControl.ActiveModule]);

                }
            }
            catch (Exception ex)
            {
                DebuggerViewUserControl.UpdateSerialOutput("Application Initialization Error: " + ex.Message);
            }
        }

        private void CaseDetailViewUserControl_ModuleSelectionChanged(object sender, EventArgs e)
        {
            try
            {
                // Simulation only: the case view's slot bitmap is packed into a status register
                // with one named bit per slot, and its value becomes the detector's
                // detected-module pattern.
                if (autodetect.ActiveMode == AutoDetection.UIMode.SimulationMode)
                {
                    ModuleGroup selectedModuleGroup = CaseDetailViewUserControl.SimulationSelectedModule;
                    if (selectedModuleGroup != null)
                    {
                        StatusRegister statusRegister = new StatusRegister();

                        for (int i = 0; i < selectedModuleGroup.ModuleBitmap.Count; i++)
                        {
                            statusRegister.BitmapRegisters.Add(new Bitmapped()
                            {
                                BitName = i.ToString(),
                                Index = i
                            });
                        }

                        for (int i = 0; i < selectedModuleGroup.ModuleBitmap.Count; i++)
                        {
                            statusRegister.BitmapRegisters[i].State = selectedModuleGroup.ModuleBitmap[i].State;
                        }

                        // The detected modules then flow to the dashboard, the profile and the
                        // slot menu.
                        autodetect.ModuleDetected = Command.ConvertDataByteToHex(statusRegister.GetBitmapValue());
                        DashboardViewUserControl.SetActiveModulesState(autodetect.ActiveModuleStates);
                        ConfigurationDataFile.CaseConfigurationData.ModuleDetected = autodetect.ActiveModules.ToList();
                        SetContextMenuForDetectedModule();
                    }
                }
            }
            catch (Exception ex)
            {
                DebuggerViewUserControl.UpdateSerialOutput("Simulation Select Module Error: " + ex.Message);
            }
        }

    }
}
