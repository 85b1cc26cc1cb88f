using System.Collections.Generic;
using System.Xml.Serialization;
using CytaLio;
using RenreFen.Services;

namespace RenreFen.Models
{
    /// <summary>
    /// A whole configuration profile (.NPConf): the case entry and one module entry per slot for
    /// each output. The module lists are indexed by slot (0 to 15).
    /// </summary>
    public class ConfigurationDataFile
    {
        public ConfigurationDataFile()
        {
            CaseConfigurationData = new CaseConfigData();
            ModulesConfigurationData = new List<ModuleConfigData>();
            ModulesConfigurationDataForSecondOutput = new List<ModuleConfigData>();
            for (int i = 0; i < Device.MaxSlot; i++)
            {
                ModulesConfigurationData.Add(new ModuleConfigData() { AssignSlotLocation = i });
                ModulesConfigurationDataForSecondOutput.Add(new ModuleConfigData() { AssignSlotLocation = i });
            }
        }

        public CaseConfigData CaseConfigurationData { get; set; }

        /// <summary>
        /// Not written as such: XmlSerializer would add the loaded entries after the 16 the
        /// constructor made. The file holds ModulesConfigurationDataItems instead.
        /// </summary>
        [XmlIgnore]
        public List<ModuleConfigData> ModulesConfigurationData { get; set; }

        [XmlIgnore]
        public List<ModuleConfigData> ModulesConfigurationDataForSecondOutput { get; set; }

        /// <summary>
        /// ModulesConfigurationData as the file holds it; loading replaces the whole list.
        /// </summary>
        [XmlArray("ModulesConfigurationData")]
        public ModuleConfigData[] ModulesConfigurationDataItems
        {
            get => ModulesConfigurationData?.ToArray();
            set => ModulesConfigurationData = value != null ? new List<ModuleConfigData>(value) : null;
        }

        [XmlArray("ModulesConfigurationDataForSecondOutput")]
        public ModuleConfigData[] ModulesConfigurationDataForSecondOutputItems
        {
            get => ModulesConfigurationDataForSecondOutput?.ToArray();
            set => ModulesConfigurationDataForSecondOutput = value != null ? new List<ModuleConfigData>(value) : null;
        }

        /// <summary>
        /// True when a dual-output module was detected, so the second-output flags are built.
        /// </summary>
        public bool IsDualOutputPresent { get; set; }

        public bool IsModuleAdvanceConfigEnable { get; set; }

        /// <summary>
        /// Builds the change flags from the command services: the case, every slot that has a
        /// module and, with a dual-output module present, the second outputs. In simulation every
        /// slot has a service, so every slot and both outputs get flags.
        /// </summary>
        public void InitializedConfigFlags(bool isSimulationMode)
        {
            if (CaseConfigurationData != null)
                CaseConfigurationData.InitializedConfigFlags();

            for (int i = 0; i < Device.MaxSlot; i++)
            {
                if (ModulesConfigurationData != null && i < ModulesConfigurationData.Count)
                {
                    ModulesConfigurationData[i].AssignSlotLocation = i;
                    if (IsModuleServicePresent(MainCommandServices.ModuleCommandService, i, isSimulationMode))
                        ModulesConfigurationData[i].InitializedConfigFlags(false);
                }

                if (ModulesConfigurationDataForSecondOutput != null && i < ModulesConfigurationDataForSecondOutput.Count)
                {
                    ModulesConfigurationDataForSecondOutput[i].AssignSlotLocation = i;
                    if ((isSimulationMode || IsDualOutputPresent) && IsModuleServicePresent(MainCommandServices.ModuleCommandServiceOutput2, i, isSimulationMode))
                        ModulesConfigurationDataForSecondOutput[i].InitializedConfigFlags(true);
                }
            }
        }

        /// <summary>
        /// Before a profile is saved: takes the values the case and the modules hold into the
        /// flags that exist.
        /// </summary>
        public void InitializedConfigFlagSettingsBaseFromCommandService()
        {
            if (CaseConfigurationData != null)
            {
                CaseConfigurationData.ExtractBasicConfigFlagDataFromCommandServices();
                CaseConfigurationData.ExtractAdvanceConfigFlagDataFromCommandServices();
            }

            for (int i = 0; i < Device.MaxSlot; i++)
            {
                if (ModulesConfigurationData != null && i < ModulesConfigurationData.Count)
                {
                    if (IsModuleServicePresent(MainCommandServices.ModuleCommandService, i, false))
                    {
                        ModulesConfigurationData[i].AssignSlotLocation = i;
                        ModulesConfigurationData[i].ExtractBasicConfigFlagDataFromCommandServices(false);
                        ModulesConfigurationData[i].ExtractAdvanceConfigFlagDataFromCommandServices();
                    }
                }

                if (ModulesConfigurationDataForSecondOutput != null && i < ModulesConfigurationDataForSecondOutput.Count)
                {
                    if (IsModuleServicePresent(MainCommandServices.ModuleCommandServiceOutput2, i, false))
                    {
                        ModulesConfigurationDataForSecondOutput[i].AssignSlotLocation = i;
                        ModulesConfigurationDataForSecondOutput[i].ExtractBasicConfigFlagDataFromCommandServices(true);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the case's list of detected modules.
        /// </summary>
        public void UpdateDetectedModules(List<bool> detectedModules)
        {
            if (CaseConfigurationData != null && detectedModules != null)
                CaseConfigurationData.ModuleDetected = new List<bool>(detectedModules);
        }

        /// <summary>
        /// Replaces the case's list of dual-output modules.
        /// </summary>
        public void UpdateDetectedDualOutputModules(List<bool> detectedDualOutputModules)
        {
            if (CaseConfigurationData != null && detectedDualOutputModules != null)
                CaseConfigurationData.DualOutputModuleDetected = new List<bool>(detectedDualOutputModules);
        }

        /// <summary>
        /// Gives each slot's entry its module model; a dual-output slot's second-output entry gets
        /// it too.
        /// </summary>
        public void UpdateModuleModels(List<string> moduleModels)
        {
            if (moduleModels != null)
            {
                for (int i = 0; i < moduleModels.Count; i++)
                {
                    string model = moduleModels[i];
                    if (ModulesConfigurationData != null && i < ModulesConfigurationData.Count)
                        ModulesConfigurationData[i].Model = model;

                    if (ModulesConfigurationDataForSecondOutput != null && i < ModulesConfigurationDataForSecondOutput.Count)
                    {
                        if (CaseConfigurationData != null && i < CaseConfigurationData.DualOutputModuleDetected.Count && CaseConfigurationData.DualOutputModuleDetected[i])
                            ModulesConfigurationDataForSecondOutput[i].Model = model;
                    }
                }
            }
        }

        /// <summary>
        /// True when the list has a service for the slot and, outside simulation, that service's
        /// module is present.
        /// </summary>
        private static bool IsModuleServicePresent(List<ModuleCommandService> moduleCommandServices, int slot, bool isSimulationMode)
        {
            return moduleCommandServices != null && slot < moduleCommandServices.Count && moduleCommandServices[slot] != null &&
                   (isSimulationMode || moduleCommandServices[slot].IsPresent);
        }
    }
}
