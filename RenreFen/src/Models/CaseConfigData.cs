using System.Collections.Generic;
using System.Xml.Serialization;
using CytaLio;
using RenreFen.Services;

namespace RenreFen.Models
{
    /// <summary>
    /// The case part of a configuration profile, the case twin of ModuleConfigData. The address and
    /// baud rate have flags of their own, apart from the basic list, because they are changed by
    /// their own buttons and never by a profile update.
    /// </summary>
    public class CaseConfigData : IConfigDataFile
    {
        public CaseConfigData()
        {

        }

        public BasicConfigurationChangeFlag AddressConfigChangeFlags { get; set; }

        public BasicConfigurationChangeFlag BaudRateConfigChangeFlags { get; set; }

        /// <summary>
        /// Case part number, as read from the case.
        /// </summary>
        public string CaseModel { get; set; }

        /// <summary>
        /// One entry per slot: true when a module is present.
        /// </summary>
        public List<bool> ModuleDetected { get; set; } = new List<bool>();

        /// <summary>
        /// One entry per slot: true when the module has two outputs.
        /// </summary>
        public List<bool> DualOutputModuleDetected { get; set; } = new List<bool>();

        [XmlIgnore]
        public bool IsUpdateSuccessful { get; set; } = false;

        /// <summary>
        /// Builds the flags as copies of the case's configurable and advance commands; register
        /// 170 becomes the address flag and 171 the baud rate flag. The lists are replaced, so
        /// earlier selections are dropped.
        /// </summary>
        public void InitializedConfigFlags()
        {
            BasicConfigurationChangeFlags = new List<BasicConfigurationChangeFlag>();
            if (MainCommandServices.CaseCommandService.ConfigurableCommands != null)
            {
                foreach (CommandSequence command in MainCommandServices.CaseCommandService.ConfigurableCommands)
                {
                    // Each flag gets its own copy, so editing it never changes the live command.
                    CommandSequence copy = CytaLio.XDb.XMLSerializer.CreateObjectDeepCopy<CommandSequence>(command);
                    if (copy.Register == 170)
                        AddressConfigChangeFlags = new BasicConfigurationChangeFlag { CommandReference = copy };
                    else if (copy.Register == 171)
                        BaudRateConfigChangeFlags = new BasicConfigurationChangeFlag { CommandReference = copy };
                    else
                        BasicConfigurationChangeFlags.Add(new BasicConfigurationChangeFlag { CommandReference = copy });
                }
            }

            AdvanceConfigurationChangeFlags = new List<BasicConfigurationChangeFlag>();
            if (MainCommandServices.CaseCommandService.AdvanceConfigurableCommands != null)
            {
                foreach (CommandSequence command in MainCommandServices.CaseCommandService.AdvanceConfigurableCommands)
                {
                    CommandSequence copy = CytaLio.XDb.XMLSerializer.CreateObjectDeepCopy<CommandSequence>(command);
                    AdvanceConfigurationChangeFlags.Add(new BasicConfigurationChangeFlag { CommandReference = copy });
                }
            }
        }

        /// <summary>
        /// Takes the values the case holds into the basic, address and baud rate flags (before a
        /// profile is saved).
        /// </summary>
        public void ExtractBasicConfigFlagDataFromCommandServices()
        {
            List<CommandSequence> commands = MainCommandServices.CaseCommandService.ConfigurableCommands;
            ExtractConfigFlagDataFromCommands(BasicConfigurationChangeFlags, commands);
            ExtractConfigFlagDataFromCommands(new List<BasicConfigurationChangeFlag> { AddressConfigChangeFlags, BaudRateConfigChangeFlags }, commands);
        }

        /// <summary>
        /// Takes the values the case holds into the advance flags.
        /// </summary>
        public void ExtractAdvanceConfigFlagDataFromCommandServices()
        {
            ExtractConfigFlagDataFromCommands(AdvanceConfigurationChangeFlags, MainCommandServices.CaseCommandService.AdvanceConfigurableCommands);
        }

        /// <summary>
        /// Before a profile is written to the case: every basic flag whose value differs from the
        /// case is selected and its value put into the live command, which the auto write then
        /// sends; the others are unselected. Each flag's line records the change.
        /// </summary>
        public void InitializedSelectionBasicConfigFlagToActualConfigCommandParameters()
        {
            SelectConfigFlagsToCommands(BasicConfigurationChangeFlags, MainCommandServices.CaseCommandService.ConfigurableCommands);
        }

        /// <summary>
        /// Same as the basic version, for the advance flags and commands.
        /// </summary>
        public void InitializedSelectionAdvanceConfigFlagToActualConfigCommandParameters()
        {
            SelectConfigFlagsToCommands(AdvanceConfigurationChangeFlags, MainCommandServices.CaseCommandService.AdvanceConfigurableCommands);
        }

        /// <summary>
        /// After the profile was written and read back: compares the selected basic and advance
        /// flags with the case and sets IsUpdateSuccessful.
        /// </summary>
        public void ExecuteConfigVerification()
        {
            bool isBasicUpdateSuccessful = BasicConfigurationChangeFlag.ExecuteVerification(BasicConfigurationChangeFlags, MainCommandServices.CaseCommandService.ConfigurableCommands);
            bool isAdvanceUpdateSuccessful = BasicConfigurationChangeFlag.ExecuteVerification(AdvanceConfigurationChangeFlags, MainCommandServices.CaseCommandService.AdvanceConfigurableCommands);
            IsUpdateSuccessful = isBasicUpdateSuccessful && isAdvanceUpdateSuccessful;
        }

        /// <summary>
        /// The lines of the selected flags, under a case header.
        /// </summary>
        public List<string> GetUpdateSummaryReport(bool isAdvanceConfigEnable = false)
        {
            List<string> reportString = GetReportHeader();
            List<string> basicReport = BasicConfigurationChangeFlag.GetSelectedEventLogDetails(BasicConfigurationChangeFlags);
            List<string> advanceReport = isAdvanceConfigEnable ? BasicConfigurationChangeFlag.GetSelectedEventLogDetails(AdvanceConfigurationChangeFlags) : new List<string>();
            reportString.Add(" ");
            reportString.Add("CASE BASIC CONFIGURATION");
            reportString.AddRange(basicReport);
            if (isAdvanceConfigEnable)
            {
                reportString.Add(" ");
                reportString.Add("CASE ADVANCE CONFIGURATION");
                reportString.AddRange(advanceReport);
            }
            if (basicReport.Count == 0 && advanceReport.Count == 0)
            {
                reportString.Add(" ");
                reportString.Add("UPDATE NOT REQUIRED ON THIS CASE");
            }
            return reportString;
        }

        /// <summary>
        /// Every flag as "RegisterHex | Name | ActualData", selected or not.
        /// </summary>
        public List<string> GetSummaryConfiguration()
        {
            List<string> reportString = GetReportHeader();
            reportString.Add(" ");
            reportString.Add("CASE BASIC CONFIGURATION");
            AddSummaryConfiguration(reportString, BasicConfigurationChangeFlags);
            reportString.Add(" ");
            reportString.Add("CASE ADVANCE CONFIGURATION");
            AddSummaryConfiguration(reportString, AdvanceConfigurationChangeFlags);
            return reportString;
        }

        /// <summary>
        /// The case header that both reports start with.
        /// </summary>
        private List<string> GetReportHeader()
        {
            List<string> reportString = new List<string>();
            reportString.Add(" ");
            reportString.Add("****************************************************************************************");
            reportString.Add("CASE CONFIGURATION SETTINGS");
            reportString.Add($"CASE MODEL: {this.CaseModel}");
            reportString.Add("****************************************************************************************");
            return reportString;
        }

        private static void ExtractConfigFlagDataFromCommands(List<BasicConfigurationChangeFlag> configFlags, List<CommandSequence> commands)
        {
            if (configFlags != null && commands != null)
            {
                foreach (CommandSequence command in commands)
                {
                    BasicConfigurationChangeFlag configFlag = BasicConfigurationChangeFlag.GetConfigFlag(configFlags, command.Register);
                    if (configFlag != null)
                        configFlag.CommandReference.Data = command.Data;
                }
            }
        }

        private static void SelectConfigFlagsToCommands(List<BasicConfigurationChangeFlag> configFlags, List<CommandSequence> commands)
        {
            if (configFlags != null && commands != null)
            {
                foreach (CommandSequence command in commands)
                {
                    BasicConfigurationChangeFlag configFlag = BasicConfigurationChangeFlag.GetConfigFlag(configFlags, command.Register);
                    if (configFlag != null)
                    {
                        CommandSequence commandReference = configFlag.CommandReference;
                        configFlag.EventLogDetail = string.Format("[{0}] {1} | Update from {2} to {3} ",
                                                                  command.RegisterHex,
                                                                  command.Name,
                                                                  command.ActualData,
                                                                  commandReference.ActualData);
                        commandReference.Select = command.Select = commandReference.ActualData != command.ActualData;
                        if (command.Select)
                            command.Data = commandReference.Data;
                    }
                }
            }
        }

        private static void AddSummaryConfiguration(List<string> reportString, List<BasicConfigurationChangeFlag> configFlags)
        {
            if (configFlags != null)
            {
                foreach (BasicConfigurationChangeFlag configFlag in configFlags)
                {
                    if (configFlag != null && configFlag.CommandReference != null)
                    {
                        CommandSequence commandReference = configFlag.CommandReference;
                        reportString.Add(string.Format("{0} | {1} | {2}", commandReference.RegisterHex, commandReference.Name, commandReference.ActualData));
                    }
                }
            }
        }
    }
}
