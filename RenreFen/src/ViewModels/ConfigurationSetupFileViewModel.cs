using CytaLio.XDb;
using RenreFen.Models;
using RenreFen.Services;
using System.Collections.Generic;
using System.IO;
using static RenreFen.Services.AutoDetection;

namespace RenreFen.ViewModels
{
    /// <summary>
    /// View model for the configuration setup file page. The profile is a ConfigurationDataFile
    /// kept in an .NPConf file as XML. A loaded profile can be previewed, or pushed into the
    /// command services so the main loop writes it to the unit; the page keeps a text report of
    /// both.
    /// </summary>
    public class ConfigurationSetupFileViewModel : ViewModelBase, IPageViewModel
    {
        private string m_ConfigFileName = "";
        private string m_ProgressUpdateString = "";

        #region Properties
        public bool IsSaveActivated { get; set; }
        /// <summary>
        /// A profile has been loaded from a file, so it can be written to the unit.
        /// </summary>
        public bool IsLoadActivated { get; set; }
        /// <summary>
        /// Set when the loaded profile is to be written; the main loop then runs the update.
        /// </summary>
        public bool IsUpdateConfigPolled { get; set; }
        public bool IsSaveReportActivated { get; set; }
        public UIMode UIMode { get; set; } = UIMode.OfflineMode;

        public ConfigurationDataFile GeneratedConfigurationDataFile { get; set; }

        /// <summary>
        /// The report lines shown on the page. Callers replace the list to clear it.
        /// </summary>
        public List<string> ConfigurationSummaryDetails { get; set; } = new List<string>();

        public string ProgressUpdateString
        {
            get
            {
                return m_ProgressUpdateString;
            }
            set
            {
                m_ProgressUpdateString = value;
                OnPropertyChanged("ProgressUpdateString");
            }
        }

        /// <summary>
        /// The name, without folder and extension, of the profile file last saved or loaded.
        /// </summary>
        public string ConfigFileName
        {
            get
            {
                return m_ConfigFileName;
            }
            set
            {
                m_ConfigFileName = value;
                OnPropertyChanged("ConfigFileName");
            }
        }
        #endregion

        #region File
        public void SaveConfig(string fileName)
        {
            XMLSerializer.SaveXMLDocumentToFile(XMLSerializer.SerializeObject(GeneratedConfigurationDataFile), fileName);
            ConfigFileName = Path.GetFileNameWithoutExtension(fileName);
            IsSaveActivated = true;
        }

        /// <summary>
        /// Loads a profile and adds its summary to the report.
        /// </summary>
        public void LoadConfig(string fileName, string caseModel, List<bool> moduleDetected, List<string> moduleModels)
        {
            ConfigurationDataFile loadedFile = (ConfigurationDataFile)XMLSerializer.LoadXMLDocumentfromFile(typeof(ConfigurationDataFile), fileName);
            if (loadedFile == null || loadedFile.CaseConfigurationData == null)
            {
                ConfigurationSummaryDetails.Add("Error: " + fileName + " is not an NP configuration file.");
                return;
            }

            GeneratedConfigurationDataFile = loadedFile;
            ConfigFileName = Path.GetFileNameWithoutExtension(fileName);
            IsLoadActivated = true;
            ConfigurationSummaryDetails.Add("Configuration File Loaded: " + fileName);
            GenerateConfigSetupFileSummaryReport();
        }

        public void SaveReportToTextFile(string fileName)
        {
            File.WriteAllLines(fileName, ConfigurationSummaryDetails);
            IsSaveReportActivated = true;
        }
        #endregion

        #region Write to unit
        /// <summary>
        /// Compares the loaded profile with the values last read from the unit. Every setting that
        /// differs is selected and takes the profile's value in the live command, so the writes of
        /// the update send only those. Modules that need a write get IsAutoUpdateRequired. The
        /// second output of a dual-output module is handled the same way; advance settings only
        /// for single-output modules.
        /// </summary>
        public void InitializedCommandServiceDataForWriteToActualUnit()
        {
            ConfigurationDataFile file = GeneratedConfigurationDataFile;

            file.CaseConfigurationData.InitializedSelectionBasicConfigFlagToActualConfigCommandParameters();
            file.CaseConfigurationData.InitializedSelectionAdvanceConfigFlagToActualConfigCommandParameters();

            for (int i = 0; i < MainCommandServices.ModuleCommandService.Count; i++)
            {
                if (!MainCommandServices.ModuleCommandService[i].IsPresent)
                    continue;

                ModuleConfigData moduleData = file.ModulesConfigurationData[i];
                moduleData.InitializedSlotLocation();
                moduleData.InitializedSelectionBasicConfigFlagToActualConfigCommandParameters(false);
                moduleData.InitializedModuleBasicCommandServiceValueFromConfigFlag(false);

                if (IsSecondOutputPresent(i))
                {
                    ModuleConfigData secondOutputData = file.ModulesConfigurationDataForSecondOutput[i];
                    secondOutputData.InitializedSlotLocation();
                    secondOutputData.InitializedSelectionBasicConfigFlagToActualConfigCommandParameters(true);
                    secondOutputData.InitializedModuleBasicCommandServiceValueFromConfigFlag(true);
                }
                else
                {
                    moduleData.InitializedSelectionAdvanceConfigFlagToActualConfigCommandParameters();
                    moduleData.InitializedModuleAdvanceCommandServiceValueFromConfigFlag_Rev2();
                }
            }
        }

        private static bool IsSecondOutputPresent(int slot)
        {
            return MainCommandServices.ModuleCommandServiceOutput2 != null &&
                   MainCommandServices.ModuleCommandServiceOutput2[slot] != null &&
                   MainCommandServices.ModuleCommandServiceOutput2[slot].IsPresent;
        }
        #endregion

        #region Reports
        /// <summary>
        /// The case settings the update changed.
        /// </summary>
        public void GenerateCaseConfigUpdateResultSummaryReport()
        {
            ConfigurationSummaryDetails.AddRange(GeneratedConfigurationDataFile.CaseConfigurationData
                .GetUpdateSummaryReport(MainCommandServices.CaseCommandService.EnableAdvanceConfigurationUpdate));
        }

        /// <summary>
        /// The settings the update changed on the module in the zero-based slot, both outputs for
        /// a dual-output module.
        /// </summary>
        public void GenerateModuleConfigUpdateResultSummaryReport(int activeModuleSlot)
        {
            ConfigurationDataFile file = GeneratedConfigurationDataFile;
            bool isDualOutput = IsDualOutputInFile(file, activeModuleSlot);

            ConfigurationSummaryDetails.AddRange(file.ModulesConfigurationData[activeModuleSlot]
                .GetUpdateSummaryReport(file.IsModuleAdvanceConfigEnable && !isDualOutput, isDualOutput, false));
            if (isDualOutput)
                ConfigurationSummaryDetails.AddRange(file.ModulesConfigurationDataForSecondOutput[activeModuleSlot]
                    .GetUpdateSummaryReport(false, true, true));
        }

        /// <summary>
        /// Every setting of the profile: the case, then each module it holds.
        /// </summary>
        public void GenerateConfigSetupFileSummaryReport()
        {
            ConfigurationDataFile file = GeneratedConfigurationDataFile;
            if (file == null || file.CaseConfigurationData == null)
            {
                ConfigurationSummaryDetails.Add("No Configuration Data To Preview.");
                return;
            }

            CaseConfigData caseData = file.CaseConfigurationData;
            ConfigurationSummaryDetails.AddRange(caseData.GetSummaryConfiguration());

            for (int i = 0; caseData.ModuleDetected != null && i < caseData.ModuleDetected.Count && i < file.ModulesConfigurationData.Count; i++)
            {
                if (!caseData.ModuleDetected[i])
                    continue;

                bool isDualOutput = IsDualOutputInFile(file, i);
                ConfigurationSummaryDetails.AddRange(file.ModulesConfigurationData[i].GetSummaryConfiguration(isDualOutput, false));
                if (isDualOutput)
                    ConfigurationSummaryDetails.AddRange(file.ModulesConfigurationDataForSecondOutput[i].GetSummaryConfiguration(true, true));
            }
        }

        private static bool IsDualOutputInFile(ConfigurationDataFile file, int slot)
        {
            List<bool> dualOutputModules = file.CaseConfigurationData.DualOutputModuleDetected;
            return dualOutputModules != null && slot < dualOutputModules.Count && dualOutputModules[slot] &&
                   file.ModulesConfigurationDataForSecondOutput != null && slot < file.ModulesConfigurationDataForSecondOutput.Count;
        }
        #endregion
    }
}
