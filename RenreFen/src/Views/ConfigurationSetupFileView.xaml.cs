/*
 * Drives saving and loading of a setup configuration file and pushing a loaded configuration to a
 * connected unit, forwarding its state to a ConfigurationSetupFileViewModel that it also sets as
 * its DataContext. The Save and Load buttons only raise events, while the dialogs and file work
 * sit in SaveSetupFileConfiguration and LoadSetupFileConfiguration. In online mode the Update
 * button prepares the command services, resets the output log, shows the progress bar and raises
 * IsUpdateConfigPolled. The public write, verification and report methods take a BackgroundWorker
 * for progress and are called from outside the control. The summary log is a plain List<string> on
 * the view model, shown in lsvConfigOutputLog only when UpdateConfigurationSummaryDetailDisplay
 * rebinds it. The abort flag is pushed into the static MainCommandServices case and module
 * services.
 */
using Microsoft.Win32;
using RenreFen.Services;
using static RenreFen.Services.AutoDetection;
using RenreFen.ViewModels;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace RenreFen.Views
{
    /// <summary>
    /// Interaction logic for ConfigurationSetupFileView.xaml
    /// </summary>
    public partial class ConfigurationSetupFileView : UserControl
    {
        /// <summary>
        /// Raised by the Save button handler through OnSaveSetupConfigurationFile; the handler
        /// itself opens no dialog and writes no file.
        /// </summary>
        public delegate void SaveSetupConfigurationFileEventHandler(object sender, EventArgs e);
        public event SaveSetupConfigurationFileEventHandler SaveSetupConfigurationFileClicked;
        /// <summary>
        /// The null-conditional invoke makes a click with no subscribers do nothing, and the
        /// original sender and arguments reach the subscribers unchanged.
        /// </summary>
        protected virtual void OnSaveSetupConfigurationFile (object sender, EventArgs e)
        {
            SaveSetupConfigurationFileClicked?.Invoke(sender, e);
        }

        /// <summary>
        /// Raised by the Load button handler through OnLoadSetupConfigurationFile; as with saving,
        /// the handler opens no dialog and reads no file.
        /// </summary>
        public delegate void LoadSetupConfigurationFileEventHandler(object sender, EventArgs e);
        public event LoadSetupConfigurationFileEventHandler LoadSetupConfigurationFileClicked;
        protected virtual void OnLoadSetupConfigurationFile(object sender, EventArgs e)
        {
            LoadSetupConfigurationFileClicked?.Invoke(sender, e);
        }
        /// <summary>
        /// Created with the field, so it is non-null from construction; the property setters below
        /// replace it with a fresh instance if it is ever null.
        /// </summary>
        private ConfigurationSetupFileViewModel ConfigSetupFileViewModel = new ConfigurationSetupFileViewModel();


        /// <summary>
        /// InitializeComponent must run before any named element such as progressBarBorder is
        /// touched. The progress bar stays hidden until ShowProgressBar is called at the start of
        /// an online update.
        /// </summary>
        public ConfigurationSetupFileView()
        {
            InitializeComponent();
            this.DataContext = ConfigSetupFileViewModel;
            progressBarBorder.Visibility = Visibility.Hidden;
        }

        #region Properties
        /// <summary>
        /// Forwards to the view model; the getter reports false when there is no view model rather
        /// than throwing.
        /// </summary>
        public bool IsSaveActivated 
        {
            get 
            {
                if (ConfigSetupFileViewModel != null)
                    return ConfigSetupFileViewModel.IsSaveActivated;
                else
                    return false;
            }
            set 
            {
                if (ConfigSetupFileViewModel != null)
                    ConfigSetupFileViewModel.IsSaveActivated = value;
                else
                {
                    ConfigSetupFileViewModel = new ConfigurationSetupFileViewModel();
                    ConfigSetupFileViewModel.IsSaveActivated = value;
                }
            }
        }
        /// <summary>
        /// Checked first by the Update button: when false, online mode only shows a warning and
        /// offline mode still builds the preview report.
        /// </summary>
        public bool IsLoadActivated
        { 
            get 
            {
                if (ConfigSetupFileViewModel != null)
                    return ConfigSetupFileViewModel.IsLoadActivated;
                else 
                    return false;
            }
            set 
            {
                if (ConfigSetupFileViewModel != null)
                    ConfigSetupFileViewModel.IsLoadActivated = value;
                else 
                {
                    ConfigSetupFileViewModel = new ConfigurationSetupFileViewModel();
                    ConfigSetupFileViewModel.IsLoadActivated = value;
                }
            }
        }

        /// <summary>
        /// Set to true by the Update button once an online run is prepared. SetAbortFlag reads it,
        /// so an abort request reaches the services only while this is true.
        /// </summary>
        public bool IsUpdateConfigPolled
        {
            get
            {
                if (ConfigSetupFileViewModel != null)
                    return ConfigSetupFileViewModel.IsUpdateConfigPolled;
                else
                    return false;
            }
            set
            {
                if (ConfigSetupFileViewModel != null)
                    ConfigSetupFileViewModel.IsUpdateConfigPolled = value;
                else
                {
                    ConfigSetupFileViewModel = new ConfigurationSetupFileViewModel();
                    ConfigSetupFileViewModel.IsUpdateConfigPolled = value;
                }
            }
        }

        /// <summary>
        /// Cleared at the start of each online update run, before polling is raised.
        /// </summary>
        public bool IsSaveReportActivated
        {
            get
            {
                if (ConfigSetupFileViewModel != null)
                    return ConfigSetupFileViewModel.IsSaveReportActivated;
                else
                    return false;
            }
            set
            {
                if (ConfigSetupFileViewModel != null)
                    ConfigSetupFileViewModel.IsSaveReportActivated = value;
                else
                {
                    ConfigSetupFileViewModel = new ConfigurationSetupFileViewModel();
                    ConfigSetupFileViewModel.IsSaveReportActivated = value;
                }
            }
        }
        /// <summary>
        /// Overwritten from the service's IsError after each case or module write call, so it holds
        /// only the outcome of the most recent call and is left unchanged when a call skips its
        /// work.
        /// </summary>
        public bool IsError { get; set; }
        public bool IsAbort { get; set; }
        /// <summary>
        /// Read by UpdateTimeAndFinalStatus to print SUCCESSFUL or FAILED in the closing summary
        /// block.
        /// </summary>
        public bool IsSuccessful { get; set; }
        public bool IsRefreshDisplayPolled { get; set; }
        public bool IsUpdateCompleted { get; set; }
        public bool IsConfigFileCompatible { get; set; }
        #endregion

        #region Properties ConfigurationSetupFileViewModel
        /// <summary>
        /// The getter falls back to OfflineMode when there is no view model. The setter also sets
        /// the update button caption: OnlineMode gives "UPDATE" and any other mode gives "PREVIEW",
        /// which matches the write-versus-preview split in the Update button handler.
        /// </summary>
        public UIMode UIMode
        {
            get
            {
                if (ConfigSetupFileViewModel != null)
                    return ConfigSetupFileViewModel.UIMode;
                else 
                    return UIMode.OfflineMode;
            }
            set
            {
                if (ConfigSetupFileViewModel != null)
                {
                    ConfigSetupFileViewModel.UIMode = value;
                    // The caption is set in both branches so that it always matches the mode just
                    // stored.
                    captionUpdateButton.Text = value == UIMode.OnlineMode ? "UPDATE" : "PREVIEW";
                }
                else
                {
                    ConfigSetupFileViewModel = new ConfigurationSetupFileViewModel();
                    ConfigSetupFileViewModel.UIMode = value;
                    captionUpdateButton.Text = value == UIMode.OnlineMode ? "UPDATE" : "PREVIEW";
                }
            }
        }
        /// <summary>
        /// Unlike the other forwarding properties, this one does not check the view model for null
        /// before using it.
        /// </summary>
        public Models.ConfigurationDataFile ConfigurationDataFile
        {
            get
            {
                return ConfigSetupFileViewModel.GeneratedConfigurationDataFile;
            }
            set
            {
                ConfigSetupFileViewModel.GeneratedConfigurationDataFile = value;
            }
        }
        #endregion

        #region Methods
        
        /// <summary>
        /// Refreshes the generated file's flag settings from the command service so that the saved
        /// profile holds current values. It does nothing when the view model or generated file is
        /// missing, and SaveSetupFileConfiguration calls it only in online mode.
        /// </summary>
        public void InitializedConfigForSaveToFile() 
        {
            try
            {
                if (ConfigSetupFileViewModel != null)
                {
                    if (ConfigSetupFileViewModel.GeneratedConfigurationDataFile != null)
                    {
                        ConfigSetupFileViewModel.GeneratedConfigurationDataFile.InitializedConfigFlagSettingsBaseFromCommandService();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Replaces the generated file's case data with the given object. A null argument, or a
        /// missing view model or file, leaves the existing case data as it was.
        /// </summary>
        public void InitializedSimulationCaseConfigFlags(Models.CaseConfigData simulationCaseConfigData)
        {
            try
            {
                if (ConfigSetupFileViewModel != null)
                {
                    if (ConfigSetupFileViewModel.GeneratedConfigurationDataFile != null)
                    {
                        if (simulationCaseConfigData != null)
                        {
                            ConfigSetupFileViewModel.GeneratedConfigurationDataFile.CaseConfigurationData = simulationCaseConfigData;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        
        /// <summary>
        /// Stores the cleaned case model only when case data exists, but updates the three module
        /// lists whenever the generated file exists. caseModel must be non-null in the first case,
        /// because Replace is called on it.
        /// </summary>
        public void SetCaseModelAndDetectedModule(string caseModel, List<bool> detectedModule, List<bool> dualOutputDetectedModule, List<string> moduleModels)
        {
            if (ConfigSetupFileViewModel != null)
            {
                if (ConfigSetupFileViewModel.GeneratedConfigurationDataFile != null)
                {
                    if (ConfigSetupFileViewModel.GeneratedConfigurationDataFile.CaseConfigurationData != null)
                    {
                        // NUL characters are removed explicitly because Trim strips only
                        // whitespace and '\0' is not whitespace; for example "AB\0\0 " becomes
                        // "AB".
                        string dispStr = caseModel.Replace("\0", string.Empty).Trim();
                        // The text is encoded to UTF-8 and converted to ASCII with an empty-string
                        // replacement fallback, so any character outside ASCII is dropped, not
                        // replaced; "Ä1" becomes "1".
                        byte[] asciiBytes = ASCIIEncoding.Convert(Encoding.UTF8, Encoding.GetEncoding(Encoding.ASCII.EncodingName, new EncoderReplacementFallback(string.Empty), new DecoderExceptionFallback()), Encoding.UTF8.GetBytes(dispStr));
                        dispStr = Encoding.ASCII.GetString(asciiBytes);
                        ConfigSetupFileViewModel.GeneratedConfigurationDataFile.CaseConfigurationData.CaseModel = dispStr;
                    }
                    // The three list updates run in this fixed order and are passed through as
                    // given, with no length check here.
                    ConfigSetupFileViewModel.GeneratedConfigurationDataFile.UpdateDetectedModules(detectedModule);
                    ConfigSetupFileViewModel.GeneratedConfigurationDataFile.UpdateDetectedDualOutputModules(dualOutputDetectedModule);
                    ConfigSetupFileViewModel.GeneratedConfigurationDataFile.UpdateModuleModels(moduleModels);  
                }
            }
        }
        
        /// <summary>
        /// percentReference is split in half with integer division: the basic write gets the first
        /// half at offset 0, and the advanced write, when enabled, gets the second half starting at
        /// that offset. For 50, each gets 25 and the advanced write starts at 25; for 51, each
        /// still gets 25. Nothing runs while the case service is not polled.
        /// </summary>
        public void ExecuteCaseWriteConfigurationWithActiveModuleGroup(System.ComponentModel.BackgroundWorker worker, int percentReference, int basePercentValue) 
        {
            try
            {
                int remainingPercentLimit = (percentReference / 2);
                if (MainCommandServices.CaseCommandService.IsPolled)
                {
                    MainCommandServices.CaseCommandService.ExecuteAutoCaseBasicConfigurableWriteCommand(worker, false, remainingPercentLimit, 0);
                    if (MainCommandServices.CaseCommandService.EnableAdvanceConfigurationUpdate)
                        MainCommandServices.CaseCommandService.ExecuteCaseAutoAdvanceConfigurableWriteCommand(worker, false, remainingPercentLimit, remainingPercentLimit);
                    // Read after both writes, so it reflects the service's error state after the
                    // last call that ran.
                    IsError = MainCommandServices.CaseCommandService.IsError;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Runs the same steps as ExecuteCaseWriteConfigurationWithActiveModuleGroup, with the same
        /// half split of percentReference and the same polled check on the case service.
        /// </summary>
        public void ExecuteCaseWriteWithoutActiveModuleGroupConfiguration(System.ComponentModel.BackgroundWorker worker, int percentReference, int basePercentValue)
        {
            try
            {
                int remainingPercentLimit = percentReference / 2;
                if (MainCommandServices.CaseCommandService.IsPolled)
                {
                    MainCommandServices.CaseCommandService.ExecuteAutoCaseBasicConfigurableWriteCommand(worker, false, remainingPercentLimit, 0);
                    if (MainCommandServices.CaseCommandService.EnableAdvanceConfigurationUpdate)
                        MainCommandServices.CaseCommandService.ExecuteCaseAutoAdvanceConfigurableWriteCommand(worker, false, remainingPercentLimit, remainingPercentLimit);
                    IsError = MainCommandServices.CaseCommandService.IsError;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns false when the view model, the generated file or the case data is missing.
        /// Otherwise it runs the case verification first and only then reads IsUpdateSuccessful, so
        /// the result comes from that verification.
        /// </summary>
        public bool ExecuteCaseVerification()
        {
            // The verification result is only returned: the IsSuccessful property used by the
            // summary report is not changed.
            bool isSuccessful = true;
            if (ConfigSetupFileViewModel != null)
            {
                if (ConfigSetupFileViewModel.GeneratedConfigurationDataFile != null)
                {
                    if (ConfigSetupFileViewModel.GeneratedConfigurationDataFile.CaseConfigurationData != null)
                    {
                        ConfigSetupFileViewModel.GeneratedConfigurationDataFile.CaseConfigurationData.ExecuteConfigVerification();
                        isSuccessful = ConfigSetupFileViewModel.GeneratedConfigurationDataFile.CaseConfigurationData.IsUpdateSuccessful;
                    }
                    else { isSuccessful = false; }
                }
                else { isSuccessful = false; }
            }
            else { isSuccessful = false; }
            return isSuccessful;
        }

        /// <summary>
        /// The advanced-update flag is stored on the service before the write, so the write and
        /// UpdateAdvanceConfiguration both see it. The steps then run in a fixed order: write,
        /// ExecuteStandardBlockData(300), UpdateConfigurationCommand, UpdateAdvanceConfiguration. A
        /// null service skips everything and leaves IsError as it was.
        /// </summary>
        public void ExecuteModuleUpdateConfigurationFile(
            System.ComponentModel.BackgroundWorker worker, ModuleCommandService moduleCommandService, int percentReference, int basePercentValue, bool enableAdvanceConfigurationUpdate = false) 
        {
            try
            {
                if (moduleCommandService != null)
                {
                    moduleCommandService.EnableAdvanceConfigurationUpdate = enableAdvanceConfigurationUpdate;
                    moduleCommandService.ExecuteAutoWriteModuleConfigurableCommand(worker, percentReference, basePercentValue);
                    moduleCommandService.ExecuteStandardBlockData(300);
                    moduleCommandService.UpdateConfigurationCommand();
                    moduleCommandService.UpdateAdvanceConfiguration();
                    IsError = moduleCommandService.IsError;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Same sequence as ExecuteModuleUpdateConfigurationFile, except that the write step is
        /// ExecuteAutoWriteModuleConfigBelongsToGroup.
        /// </summary>
        public void ExecuteModuleUpdateBelongsToGroupConfigurationFile(
            System.ComponentModel.BackgroundWorker worker, ModuleCommandService moduleCommandService, int percentReference, int basePercentValue, bool enableAdvanceConfigurationUpdate = false)
        {
            try
            {
                if (moduleCommandService != null)
                {
                    moduleCommandService.EnableAdvanceConfigurationUpdate = enableAdvanceConfigurationUpdate;
                    moduleCommandService.ExecuteAutoWriteModuleConfigBelongsToGroup(worker, percentReference, basePercentValue);
                    moduleCommandService.ExecuteStandardBlockData(300);
                    moduleCommandService.UpdateConfigurationCommand();
                    moduleCommandService.UpdateAdvanceConfiguration();
                    IsError = moduleCommandService.IsError;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// slotModuleLocation indexes the module data list, the dual-output list and, for dual
        /// outputs, the second-output list, so it must be in range for each of them. Case data is
        /// not null-checked here. A missing view model, file or module list gives false.
        /// </summary>
        public bool ExecuteModuleVerification(int  slotModuleLocation)
        {
            bool isSuccessful = true;
            if (ConfigSetupFileViewModel != null)
            {
                if (ConfigSetupFileViewModel.GeneratedConfigurationDataFile != null)
                {
                    if (ConfigSetupFileViewModel.GeneratedConfigurationDataFile.ModulesConfigurationData != null)
                    {
                        // The slot is stored on the module data before verification runs.
                        ConfigSetupFileViewModel.GeneratedConfigurationDataFile.ModulesConfigurationData[slotModuleLocation].AssignSlotLocation = slotModuleLocation;
                        // An empty dual-output list is filled with MaxModule false entries, so
                        // indexing works and the module is treated as single output. A non-empty
                        // list is used as it is and must already cover the slot.
                        if (!(ConfigSetupFileViewModel.GeneratedConfigurationDataFile.CaseConfigurationData.DualOutputModuleDetected.Count > 0))
                            ConfigSetupFileViewModel.GeneratedConfigurationDataFile.CaseConfigurationData.DualOutputModuleDetected.AddRange(new bool[CytaLio.Device.MaxModule]);

                        bool IsDualOutput = ConfigSetupFileViewModel.GeneratedConfigurationDataFile.CaseConfigurationData.DualOutputModuleDetected[slotModuleLocation];
                        // Dual-output modules verify output 1 and, when second-output data exists,
                        // output 2, then AND the two results: true and false give false. With no
                        // second-output data, only output 1 decides.
                        if (IsDualOutput)
                        {
                            //Output 1
                            ConfigSetupFileViewModel.GeneratedConfigurationDataFile.ModulesConfigurationData[slotModuleLocation].ExecuteConfigVerification(false, true, false);
                            isSuccessful = ConfigSetupFileViewModel.GeneratedConfigurationDataFile.ModulesConfigurationData[slotModuleLocation].IsUpdateSuccessful;
                            if (ConfigSetupFileViewModel.GeneratedConfigurationDataFile.ModulesConfigurationDataForSecondOutput != null)
                            {
                                //Output 2
                                ConfigSetupFileViewModel.GeneratedConfigurationDataFile.ModulesConfigurationDataForSecondOutput[slotModuleLocation].ExecuteConfigVerification(false, true, true);
                                isSuccessful &= ConfigSetupFileViewModel.GeneratedConfigurationDataFile.ModulesConfigurationDataForSecondOutput[slotModuleLocation].IsUpdateSuccessful;
                            }
                        }
                        else
                        {
                            // Single-output modules pass the file's IsModuleAdvanceConfigEnable as
                            // the first verification argument, whereas the dual-output path passes
                            // false there.
                            ConfigSetupFileViewModel.GeneratedConfigurationDataFile.ModulesConfigurationData[slotModuleLocation].ExecuteConfigVerification(ConfigSetupFileViewModel.GeneratedConfigurationDataFile.IsModuleAdvanceConfigEnable, false, false);
                            isSuccessful = ConfigSetupFileViewModel.GeneratedConfigurationDataFile.ModulesConfigurationData[slotModuleLocation].IsUpdateSuccessful;
                        }
                    }
                    else { isSuccessful = false; }
                }
                else { isSuccessful = false; }
            }
            else { isSuccessful = false; }
            return isSuccessful;
        }

        public void UpdateCaseAndModuleConfiguration() 
        {
            try
            { }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Appends a seven-line closing block to the current log, with the start and end times
        /// printed exactly as given. The list is not re-shown here, so
        /// UpdateConfigurationSummaryDetailDisplay must follow for the block to appear. The view
        /// model and its list are not null-checked.
        /// </summary>
        public void UpdateTimeAndFinalStatus(string startTime, string endTime) 
        {
            try
            {
                ConfigSetupFileViewModel.ConfigurationSummaryDetails.Add(" ");
                ConfigSetupFileViewModel.ConfigurationSummaryDetails.Add("****************************************************************************************");
                ConfigSetupFileViewModel.ConfigurationSummaryDetails.Add("CONFIGURATION UPDATE COMPLETED SUMMARY REPORT");
                ConfigSetupFileViewModel.ConfigurationSummaryDetails.Add(string.Format("START TIME: {0}", startTime));
                ConfigSetupFileViewModel.ConfigurationSummaryDetails.Add(string.Format("END TIME: {0}", endTime));
                ConfigSetupFileViewModel.ConfigurationSummaryDetails.Add(string.Format("STATUS UPDATE: {0}", (IsSuccessful? "SUCCESSFUL" : "FAILED")));
                ConfigSetupFileViewModel.ConfigurationSummaryDetails.Add("****************************************************************************************");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Adds one line to the log; like every list change, it is not visible until
        /// UpdateConfigurationSummaryDetailDisplay rebinds the list.
        /// </summary>
        public void AddDataStringToConfigurationSummaryDetails(string stringData)
        {
            try
            {
                ConfigSetupFileViewModel.ConfigurationSummaryDetails.Add(stringData);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Replaces the log with a new list holding a five-line banner, so the earlier entries are
        /// dropped. The Update button calls this and then refreshes the display.
        /// </summary>
        public void InitializedConfigDisplay() 
        {
            try
            {
                if (ConfigSetupFileViewModel != null) 
                {
                    ConfigSetupFileViewModel.ConfigurationSummaryDetails = new List<string>();
                    ConfigSetupFileViewModel.ConfigurationSummaryDetails.Add("****************************************************************************************");
                    ConfigSetupFileViewModel.ConfigurationSummaryDetails.Add("              WELCOME TO AUTO PSU LOAD CONFIGURATION UPDATE                             ");
                    ConfigSetupFileViewModel.ConfigurationSummaryDetails.Add("****************************************************************************************");
                    ConfigSetupFileViewModel.ConfigurationSummaryDetails.Add(" ");
                    ConfigSetupFileViewModel.ConfigurationSummaryDetails.Add(" UPDATE ON-GOING... PLEASE WAIT...");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Hands report building to the view model; it does nothing when there is no view model.
        /// </summary>
        public void GenerateCaseUpdateSummaryReport()
        {
            try
            {
                if (ConfigSetupFileViewModel != null)
                {
                    ConfigSetupFileViewModel.GenerateCaseConfigUpdateResultSummaryReport();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Passes activeModuleSlot through unchanged to the view model's module report.
        /// </summary>
        public void GenerateModuleUpdateSummaryReport(int activeModuleSlot) 
        {
            try
            {
                if (ConfigSetupFileViewModel != null)
                {
                    ConfigSetupFileViewModel.GenerateModuleConfigUpdateResultSummaryReport(activeModuleSlot);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// ItemsSource is reassigned because the log list can be replaced by a new instance, and
        /// Items.Refresh is needed because a List&lt;string&gt; raises no change notifications, so
        /// entries added in place would not otherwise appear.
        /// </summary>
        public void UpdateConfigurationSummaryDetailDisplay() 
        {
            try
            {
                if (ConfigSetupFileViewModel != null)
                {
                    lsvConfigOutputLog.ItemsSource = ConfigSetupFileViewModel.ConfigurationSummaryDetails;
                    lsvConfigOutputLog.Items.Refresh();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The abort button is enabled only while the progress bar is visible.
        /// </summary>
        public void ShowProgressBar() 
        {
            progressBarBorder.Visibility = Visibility.Visible;
            btnAbortConfigUpdate.IsEnabled = true;
        }

        /// <summary>
        /// Hiding the bar also disables the abort button, keeping the two in step.
        /// </summary>
        public void HideProgressBar() 
        {
            progressBarBorder.Visibility = Visibility.Hidden;
            btnAbortConfigUpdate.IsEnabled = false;
        }

        /// <summary>
        /// Formats the value with a percent sign, so 42 gives "42%". There is no clamping, and the
        /// text is also written to the console.
        /// </summary>
        public void UpdatePercentProgress(int percentUpdate) 
        {
            if (ConfigSetupFileViewModel != null) 
            {
                ConfigSetupFileViewModel.ProgressUpdateString = percentUpdate.ToString() + "%";
                Console.WriteLine("Auto Config Update: " + ConfigSetupFileViewModel.ProgressUpdateString);
            }
        }
        
        /// <summary>
        /// The file name is prefilled from ConfigFileName when it is non-empty. DefaultExt with
        /// AddExtension appends .NPConf when the typed name lacks it. ShowDialog returns a nullable
        /// bool, and only true continues, so a cancel writes nothing.
        /// </summary>
        public void SaveSetupFileConfiguration() 
        {
            try
            {
                SaveFileDialog savedFile = new SaveFileDialog();
                savedFile.Filter = "NP Config Files (*.NPConf) | *.NPConf";
                if (ConfigSetupFileViewModel.ConfigFileName != "")
                    savedFile.FileName = ConfigSetupFileViewModel.ConfigFileName;
                savedFile.DefaultExt = "NPConf";
                savedFile.AddExtension = true;
                savedFile.Title = "Save To File";
                bool? userClickedOK = savedFile.ShowDialog();
                if (userClickedOK == true)
                {
                    string fileToSave = savedFile.FileName;
                    // Online the profile takes the values the unit holds now; in simulation the
                    // flags already hold the simulated values.
                    if (UIMode == UIMode.OnlineMode)
                        InitializedConfigForSaveToFile();
                    ConfigSetupFileViewModel.SaveConfig(fileToSave);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The "*.NPConf" file name prefills the dialog's name box alongside the filter. On OK, the
        /// log is emptied before LoadConfig runs and is then displayed, so the view shows whatever
        /// LoadConfig leaves in the list.
        /// </summary>
        public void LoadSetupFileConfiguration() 
        {
            try
            {
                OpenFileDialog openFile = new OpenFileDialog();
                openFile.Filter = "NP Config Files (*.NPConf) | *.NPConf";
                openFile.FileName = "*.NPConf";

                bool? fileOpen = openFile.ShowDialog();
                if (fileOpen == true)
                {
                    string fileToOpen = openFile.FileName;
                    if (fileToOpen != "" || fileToOpen != string.Empty)
                    {
                        ConfigSetupFileViewModel.ConfigurationSummaryDetails = new List<string>();
                        ConfigSetupFileViewModel.LoadConfig(fileToOpen, "", null, null);
                        UpdateConfigurationSummaryDetailDisplay();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// An abort reaches the services only while an update is polled; clearing it always does.
        /// Only the case service, when polled, and modules that are both polled and present
        /// receive the flag.
        /// </summary>
        private void SetAbortFlag(bool enable) 
        {
            try
            {
                if (IsUpdateConfigPolled || !enable)
                {
                    if (MainCommandServices.CaseCommandService.IsPolled)
                        MainCommandServices.CaseCommandService.IsAbort = enable;
                    if (MainCommandServices.ModuleCommandService != null)
                    {
                        // Indexing walks every module service, but a service that is not both
                        // polled and present keeps whatever abort value it had before.
                        for (int i = 0; i < MainCommandServices.ModuleCommandService.Count; i++)
                        {
                            ModuleCommandService modCommandService = MainCommandServices.ModuleCommandService[i];
                            if (modCommandService.IsPolled && modCommandService.IsPresent)
                            {
                                modCommandService.IsAbort = enable;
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
        #endregion

        #region BUTTON EVENT-HANDLERS

        /// <summary>
        /// Only raises SaveSetupConfigurationFileClicked; the subscribers decide what to do.
        /// </summary>
        private void BtnSaveConfigFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OnSaveSetupConfigurationFile(sender, e);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Only raises LoadSetupConfigurationFileClicked; the subscribers decide what to do.
        /// </summary>
        private void BtnLoadConfigFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OnLoadSetupConfigurationFile(sender, e);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// There are four cases. With a file loaded in online mode, it prepares an update run. With
        /// a file loaded in offline mode, or with no file in offline mode, it builds a preview
        /// report. With no file in online mode, it shows a warning only. This handler does no
        /// writing; it only readies state for the code that polls IsUpdateConfigPolled.
        /// </summary>
        private void BtnUpdateConfigSetup_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (IsLoadActivated)
                {
                    if (ConfigSetupFileViewModel != null)
                    {
                        if(ConfigSetupFileViewModel.UIMode == UIMode.OnlineMode)
                        {
                            // Command service data for the unit is prepared first, before the log,
                            // progress display and polling flag are reset.
                            ConfigSetupFileViewModel.InitializedCommandServiceDataForWriteToActualUnit();

                            InitializedConfigDisplay();
                            UpdateConfigurationSummaryDetailDisplay();
                            ConfigSetupFileViewModel.ProgressUpdateString = "0%";
                            ShowProgressBar();

                            IsAbort = false;
                            // Clears an abort left in the services by a previous run.
                            SetAbortFlag(IsAbort);
                            IsSaveReportActivated = false;
                            IsUpdateCompleted = false;
                            // Raised last, after the abort is cleared and the report and
                            // completion flags are reset, so polling code starts from a clean
                            // state.
                            IsUpdateConfigPolled = true;
                        }
                        else
                        {
                            // The preview rebuilds the log from scratch with the setup file
                            // summary and rebinds it.
                            ConfigSetupFileViewModel.ConfigurationSummaryDetails = new List<string>();
                            ConfigSetupFileViewModel.GenerateConfigSetupFileSummaryReport();
                            UpdateConfigurationSummaryDetailDisplay();
                        }
                    }
                }
                else
                {
                    if (ConfigSetupFileViewModel != null)
                    {
                        if (ConfigSetupFileViewModel.UIMode == UIMode.OnlineMode)
                        {
                            MessageBox.Show("No Configuration File Loaded Yet. Please Load Correct Configuration File Before Updating BelvaRen Unit.",
                                            "Warning", 
                                            MessageBoxButton.OK,
                                            MessageBoxImage.Warning);
                        }
                        else
                        {
                            ConfigSetupFileViewModel.ConfigurationSummaryDetails = new List<string>();
                            ConfigSetupFileViewModel.GenerateConfigSetupFileSummaryReport();
                            UpdateConfigurationSummaryDetailDisplay();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        private void LsvConfigOutputLog_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
        }

        private void LsvConfigOutputLog_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Clears the log only after the user confirms with Yes. It swaps in a new empty list and
        /// then rebinds, because the old list object is no longer the one being shown.
        /// </summary>
        private void BtnClearOutputLog_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MessageBoxResult messageBoxResult = MessageBox.Show("Are you sure you want to clear Configuration Output Log", "Warning", MessageBoxButton.YesNo);
                if (messageBoxResult == MessageBoxResult.Yes)
                {
                    ConfigSetupFileViewModel.ConfigurationSummaryDetails = new List<string>();
                    UpdateConfigurationSummaryDetailDisplay();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// A missing view model or a null log does nothing silently, and an empty log shows an
        /// error box. Otherwise the dialog prefills the name from ConfigFileName and defaults to a
        /// .txt extension, and only an OK click writes the report.
        /// </summary>
        private void BtnSaveConfigOutputLog_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ConfigSetupFileViewModel != null)
                {
                    if (ConfigSetupFileViewModel.ConfigurationSummaryDetails != null)
                    {
                        if (ConfigSetupFileViewModel.ConfigurationSummaryDetails.Count > 0)
                        {
                            SaveFileDialog savedFile = new SaveFileDialog();
                            savedFile.Filter = " Text Files|*.txt";
                            if (ConfigSetupFileViewModel.ConfigFileName != "")
                                savedFile.FileName = ConfigSetupFileViewModel.ConfigFileName;
                            savedFile.DefaultExt = "txt";
                            savedFile.AddExtension = true;
                            savedFile.Title = "Save To File";
                            bool? userClickedOK = savedFile.ShowDialog();
                            if (userClickedOK == true)
                            {
                                string fileToSave = savedFile.FileName;
                                ConfigSetupFileViewModel.SaveReportToTextFile(fileToSave);
                            }
                        }
                        else
                        {
                            MessageBox.Show("No Summary Report To Save. Summary Log is Empty.",
                                            "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Requests an abort through SetAbortFlag(true); the request reaches the services only
        /// while IsUpdateConfigPolled is true.
        /// </summary>
        private void BtnAbortConfigUpdate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetAbortFlag(true);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
       
        /// <summary>
        /// Only writes a console line on each text change.
        /// </summary>
        private void TxtConfigPartnumber_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                Console.WriteLine("txtconfigpartnumber changed");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
    }
}
