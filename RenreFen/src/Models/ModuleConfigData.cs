/*
 * Holds one module's saved configuration for a slot and moves setting values between it and the
 * live command services in the static MainCommandServices arrays, which are indexed by the
 * zero-based AssignSlotLocation. InitializedConfigFlags builds a basic and an advance flag list,
 * each flag wrapping a deep copy of a live command, and every later step finds the matching live
 * command by Register. The selection step compares values and sets Select and
 * IsAutoUpdateRequired, the write-back step copies flag data into live commands, and verification
 * appends SUCCESSFUL or FAILED to each checked flag's log text and sets IsUpdateSuccessful. The
 * report methods turn the flags into text lines.
 */
using CytaLio;
using RenreFen.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Xml.Serialization;

namespace RenreFen.Models
{
    /// <summary>
    /// Represent class of module configuration data. This data is used in the configuration profiles that are stored. 
    /// </summary>
    public partial class ModuleConfigData : IConfigDataFile
    {

        #region PrivateAttributes
        /// <summary>
        /// Created with the object. It keeps the one-based SlotNumber and runs the simulation
        /// update and the parameter refreshes. XmlSerializer writes only public members, so this
        /// private field is not stored with the object, and its SlotNumber has to be set again from
        /// AssignSlotLocation after loading.
        /// </summary>
        ModuleConfigurableParameters _ModuleConfigurableParameters = new ModuleConfigurableParameters();
        #endregion

        /// <summary>
        /// Build default constructor with associated private attributes
        /// </summary>
        public ModuleConfigData()
        {

        }

        /// <summary>
        /// Assign position or slot location 
        /// </summary>
        public int AssignSlotLocation { get; set; }

        /// <summary>
        /// Assign module model
        /// </summary>
        public string Model { get; set; }

        /// <summary>
        /// ModelCode is printed only by GetSummaryConfiguration. The default-settings lookup and
        /// the other reports use Model.
        /// </summary>
        public string ModelCode { get; set; }
        /// <summary>
        /// Get and set update status
        /// </summary>
        [XmlIgnore]
        public bool IsUpdateSuccessful { get; set; } = false;



        /// <summary>
        /// Initialized module configuration flags
        /// </summary>
        public void InitializedConfigFlags(bool isSecondOutActive)
        {
            // The catch below rethrows, so a failure reaches the caller, such as an
            // AssignSlotLocation outside either service array. If it fails in the advance loop,
            // the basic list has already been replaced.
            try
            {
                // When no command service list exists the flags stay as they were, which may be
                // null; every other method checks for null before walking them.
                if (MainCommandServices.ModuleCommandService != null)
                {
                    ModuleCommandService tempModuleCommandService;
                    // The dual-output flag picks which service array to read. Both arrays are
                    // indexed by the zero-based AssignSlotLocation.
                    if (!isSecondOutActive)
                        tempModuleCommandService = MainCommandServices.ModuleCommandService[this.AssignSlotLocation];
                    else
                        tempModuleCommandService = MainCommandServices.ModuleCommandServiceOutput2[this.AssignSlotLocation];

                    // SlotNumber is one-based, so slot location 0 is stored as 1.
                    if (this._ModuleConfigurableParameters != null)
                        this._ModuleConfigurableParameters.SlotNumber = this.AssignSlotLocation + 1;

                    // A null service leaves both flag lists untouched, even though SlotNumber has
                    // already been updated above.
                    if (tempModuleCommandService != null)
                    {
                        // Both flag lists are replaced, not merged, so any selection or event log
                        // detail from an earlier call is discarded.
                        BasicConfigurationChangeFlags = new List<BasicConfigurationChangeFlag>();
                        // One flag is made per live command, in the live list's order. Every later
                        // step finds the live command again by Register, so this order only sets
                        // the order of report lines.
                        foreach (var command in tempModuleCommandService.ConfigurableCommands)
                        {
                            // Each flag gets its own deep copy, so editing a flag's Data or Select
                            // later never changes the live command held by the command service.
                            // The compare and apply methods depend on the two staying separate.
                            var deepCopyCommand = CytaLio.XDb.XMLSerializer.CreateObjectDeepCopy(command);
                            // The flag keeps only the copy. Nothing here keeps a link back to the
                            // live command it came from.
                            var configFlag = new BasicConfigurationChangeFlag() { CommandReference = deepCopyCommand };
                            BasicConfigurationChangeFlags.Add(configFlag);
                        }

                        // This list is copied from whichever service isSecondOutActive chose, so
                        // on output 2 the advance flags come from ModuleCommandServiceOutput2.
                        // Every other advance method in this class reads the first-output service.
                        AdvanceConfigurationChangeFlags = new List<BasicConfigurationChangeFlag>();
                        foreach (var command in tempModuleCommandService.AdvanceConfigurableCommands)
                        {
                            var deepCopyCommand = CytaLio.XDb.XMLSerializer.CreateObjectDeepCopy(command);
                            var configFlag = new BasicConfigurationChangeFlag() { CommandReference = deepCopyCommand };
                            AdvanceConfigurationChangeFlags.Add(configFlag);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception goes back to the caller, and no flag state is restored.
                throw ex;
            }
        }

        /// <summary>
        /// Get update progress report
        /// </summary>
        /// <returns> List of update progress report string</returns>
        public List<string> GetUpdateSummaryReport(bool isAdvanceConfigEnable = false, bool isModuleDualOutput = false, bool isSecondOutputActive = false)
        {
            // A fresh list is built on each call. The caller gets an empty list when the slot
            // location is negative, and at least the header block otherwise.
            List<string> reportString = new List<string>();
            try
            {
                // A negative slot location gives an empty list with no header.
                if (this.AssignSlotLocation >= 0)
                {
                    // Shown slot numbers are one-based. For example, AssignSlotLocation 2 prints
                    // as MODULE 3.
                    string moduleSlot = (this.AssignSlotLocation + 1).ToString();
                    bool isUpdatePerformed = false;
                    // The header block is a blank line, a star rule, the slot line and the model
                    // line, then an optional output line and a closing rule.
                    reportString.Add(" ");
                    reportString.Add("****************************************************************************************");
                    reportString.Add($"MODULE {moduleSlot} CONFIGURATION SETTINGS");
                    reportString.Add($"MODULE {moduleSlot} MODEL: {this.Model}");
                    // The output line appears only for dual-output modules, and
                    // isSecondOutputActive decides whether it names output 1 or output 2.
                    if (isModuleDualOutput)
                    {
                        if (isSecondOutputActive)
                        {
                            reportString.Add($"MODULE{moduleSlot} DUAL OUTPUT: OUTPUT 2");
                        }
                        else
                            reportString.Add($"MODULE{moduleSlot} DUAL OUTPUT: OUTPUT 1");
                    }

                    reportString.Add("****************************************************************************************");
                    // The basic heading is printed whenever the list exists, even if it is empty
                    // or no flag in it is selected.
                    if (this.BasicConfigurationChangeFlags != null)
                    {
                        reportString.Add(" ");
                        reportString.Add($"MODULE BASIC CONFIGURATION");
                        foreach (var commandFlag in this.BasicConfigurationChangeFlags)
                        {
                            if (commandFlag != null)
                            {
                                if (commandFlag.CommandReference != null)
                                {
                                    var commandReference = commandFlag.CommandReference;
                                    // EventLogDetail holds whatever the selection step wrote,
                                    // "[reg] name | Update from old to new", plus any SUCCESSFUL
                                    // or FAILED suffix that verification appended after it.
                                    if (commandReference.Select)
                                    {
                                        reportString.Add(commandFlag.EventLogDetail);
                                        // This always sets the value to true. Any selected basic
                                        // flag marks the module as updated.
                                        isUpdatePerformed = isUpdatePerformed ? true : true;
                                    }
                                }
                            }
                        }
                    }

                    // Advance lines need both isAdvanceConfigEnable and a non-null advance list.
                    // The dual-output arguments play no part in this choice.
                    if (isAdvanceConfigEnable)
                    {
                        if (this.AdvanceConfigurationChangeFlags != null)
                        {
                            reportString.Add(" ");
                            reportString.Add($"MODULE ADVANCE CONFIGURATION");
                            // Advance flags always come from the first-output service, even when
                            // isSecondOutputActive is set.
                            var moduleCommandService = MainCommandServices.ModuleCommandService[AssignSlotLocation];
                            // A null or empty profile list still leaves the advance heading in
                            // place but prints no advance lines. In that case only basic flags can
                            // mark the module as updated.
                            if (moduleCommandService.AdvanceConfigCommandListBaseOnProfile != null)
                            {
                                if (moduleCommandService.AdvanceConfigCommandListBaseOnProfile.Count > 0)
                                {
                                    // The outer loop runs over the profile command list and the
                                    // inner loop over the flags. A flag is printed once for each
                                    // profile entry that has its register, so duplicate registers
                                    // in the profile print the same line more than once.
                                    foreach (CommandSequence advModuleCommand in moduleCommandService.AdvanceConfigCommandListBaseOnProfile)
                                    {
                                        foreach (var commandFlag in this.AdvanceConfigurationChangeFlags)
                                        {
                                            if (commandFlag != null)
                                            {
                                                if (commandFlag.CommandReference != null)
                                                {
                                                    var commandReference = commandFlag.CommandReference;
                                                    // Select is not consulted here. Any advance flag
                                                    // whose Register appears in the profile list is
                                                    // printed and counts as an update, whether selected
                                                    // or not.
                                                    if (advModuleCommand.Register == commandReference.Register)
                                                    {
                                                        // This text comes from the advance selection step,
                                                        // so it has the same shape as the basic lines.
                                                        reportString.Add(commandFlag.EventLogDetail);
                                                        isUpdatePerformed = isUpdatePerformed ? true : true;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Only shown when no basic flag was selected and no advance flag matched a
                    // profile register.
                    if (!isUpdatePerformed)
                    {
                        // For example, two basic flags with Select false and advance reporting off
                        // give only the header block, the basic heading, and then this line.
                        reportString.Add(" ");
                        reportString.Add("UPDATE NOT REQUIRED ON THIS MODULE");
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // Returns the lines built so far. An exception above leaves through the catch instead.
            return reportString;
        }

        /// <summary>
        /// Lists every basic flag, and for single-output modules every advance flag, as
        /// "RegisterHex | Name | ActualData" whether or not it is selected. A negative slot
        /// location gives an empty list.
        /// </summary>
        public List<string> GetSummaryConfiguration(bool isModuleDualOutput = false, bool isSecondOutputActive = false)
        {
            // Nothing here depends on Select or on the command services, so this report can run
            // before any selection step.
            List<string> reportString = new List<string>();
            try
            {
                if (this.AssignSlotLocation >= 0)
                {
                    string moduleSlot = (this.AssignSlotLocation + 1).ToString();
                    reportString.Add(" ");
                    reportString.Add("****************************************************************************************");
                    reportString.Add($"MODULE {moduleSlot} CONFIGURATION SETTINGS");
                    reportString.Add($"MODULE {moduleSlot} MODEL: {this.Model}");
                    // ModelCode appears in no other report.
                    reportString.Add($"MODULE {moduleSlot} MODEL CODE: {this.ModelCode}");
                    // Without braces the else binds to the inner if. A single-output module
                    // therefore gets no output line, and a dual-output module gets exactly one.
                    if (isModuleDualOutput)
                        if (isSecondOutputActive)
                            reportString.Add($"MODULE{moduleSlot} DUAL OUTPUT: OUTPUT 2");
                        else
                            reportString.Add($"MODULE{moduleSlot} DUAL OUTPUT: OUTPUT 1");

                    reportString.Add("****************************************************************************************");
                    // The basic heading prints whenever the list exists. Each non-null flag with a
                    // non-null copy gives one line.
                    if (this.BasicConfigurationChangeFlags != null)
                    {
                        reportString.Add(" ");
                        reportString.Add($"MODULE {moduleSlot} BASIC CONFIGURATION");
                        foreach (var commandFlag in this.BasicConfigurationChangeFlags)
                        {
                            if (commandFlag != null)
                            {
                                if (commandFlag.CommandReference != null)
                                {
                                    var commandReference = commandFlag.CommandReference;
                                    // The values come from the flag's copy, not the live command,
                                    // so they show whatever was last written into the flags.
                                    reportString.Add(string.Format("{0} | {1} | {2}",commandReference.RegisterHex,
                                                                                     commandReference.Name, 
                                                                                     commandReference.ActualData));
                                }
                            }
                        }
                    }

                    // Dual-output modules never list advance settings here, whatever the flag list
                    // holds.
                    if (!isModuleDualOutput)
                    {
                        // Every non-null advance flag is listed here, with no profile-list filter
                        // like the one in GetUpdateSummaryReport.
                        if (this.AdvanceConfigurationChangeFlags != null)
                        {
                            reportString.Add(" ");
                            reportString.Add($"MODULE {moduleSlot} ADVANCE CONFIGURATION");
                            foreach (var commandFlag in this.AdvanceConfigurationChangeFlags)
                            {
                                if (commandFlag != null)
                                {
                                    if (commandFlag.CommandReference != null)
                                    {
                                        var commandReference = commandFlag.CommandReference;
                                        reportString.Add(string.Format("{0} | {1} | {2}",
                                                                        commandReference.RegisterHex,
                                                                        commandReference.Name,
                                                                        commandReference.ActualData));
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
            return reportString;
        }

        /// <summary>
        /// Get update comparison progress report
        /// </summary>
        /// <returns> List of update progress report string</returns>
        public List<string> GetComparisonUpdateSummaryReport(bool isAdvanceConfigEnable = false,bool isModuleDualOutput = false, bool isSecondOutputActive =false)
        {
            // Every basic flag and every advance flag with a copy produces one line, ending in
            // REQUIRED or NOT REQUIRED. The report therefore shows what would change beside what
            // would not.
            List<string> reportString = new List<string>();
            try
            {
                if (this.AssignSlotLocation >= 0)
                {
                    string moduleSlot = (this.AssignSlotLocation + 1).ToString();
                    // label is computed but never added to the report.
                    string label = isModuleDualOutput ? isSecondOutputActive ? "[OUTPUT 2]" : "[OUTPUT 1]" : "";
                    // The header lines match those of GetUpdateSummaryReport, except that the slot
                    // and model lines have no space after MODULE.
                    reportString.Add(" ");
                    reportString.Add("****************************************************************************************");
                    reportString.Add($"MODULE{moduleSlot} CONFIGURATION SETTINGS");
                    reportString.Add($"MODULE{moduleSlot} MODEL: {this.Model}");
                    if (isModuleDualOutput)
                    {
                        if (isSecondOutputActive)
                        {
                            reportString.Add($"MODULE{moduleSlot} DUAL OUTPUT: OUTPUT 2");
                        }
                        else
                            reportString.Add($"MODULE{moduleSlot} DUAL OUTPUT: OUTPUT 1");
                    }

                    reportString.Add("****************************************************************************************");
                    if (this.BasicConfigurationChangeFlags != null)
                    {
                        reportString.Add(" ");                       
                        reportString.Add($"MODULE{moduleSlot} BASIC CONFIGURATION");
                        foreach (var commandFlag in this.BasicConfigurationChangeFlags)
                        {
                            if (commandFlag != null)
                            {
                                if (commandFlag.CommandReference != null)
                                {
                                    var commandReference = commandFlag.CommandReference;
                                    // Selected flags are marked REQUIRED and all others NOT
                                    // REQUIRED, so every non-null basic flag gives exactly one
                                    // line.
                                    if (commandReference.Select)
                                        reportString.Add(commandFlag.EventLogDetail+" REQUIRED.");
                                    else
                                        reportString.Add(commandFlag.EventLogDetail + " NOT REQUIRED.");
                                }
                            }
                        }
                    }

                    // Advance lines need isAdvanceConfigEnable and a non-null list. The
                    // profile-based list is not used in this report.
                    if (isAdvanceConfigEnable)
                    {
                        if (this.AdvanceConfigurationChangeFlags != null)
                        {
                            reportString.Add(" ");
                            reportString.Add($"MODULE {moduleSlot} ADVANCE CONFIGURATION");
                            // The service is fetched once and used only for its
                            // IsAutoUpdateRequired flag. A null entry at this slot throws only
                            // when the unselected low-byte branch below reads it.
                            var moduleCommandService = MainCommandServices.ModuleCommandService[AssignSlotLocation];
                            foreach (var commandFlag in this.AdvanceConfigurationChangeFlags)
                            {
                                if (commandFlag != null)
                                {
                                    if (commandFlag.CommandReference != null)
                                    {                                     
                                        var commandReference = commandFlag.CommandReference;
                                            // Register low byte that is reported as required
                                            // whenever an auto update is pending on the slot, even
                                            // when its own flag is not selected.
                                            int profileRegister = 139;
                                        // Only the low byte of the register is compared, so any
                                        // register whose low byte equals 139 takes this path
                                        // whatever its high byte.
                                        int registerLowByte = (byte)(commandReference.Register & 0xFF);
                                        // Selected advance flags are REQUIRED, whatever their
                                        // register.
                                        if (commandReference.Select)
                                        {
                                            reportString.Add(commandFlag.EventLogDetail + " REQUIRED.");
                                        }
                                        else
                                        {
                                            // For that one register an unselected flag still reads
                                            // REQUIRED when the slot's command service has
                                            // IsAutoUpdateRequired set, because the auto update
                                            // rewrites it even though the profile value did not
                                            // change.
                                            if (profileRegister == registerLowByte)
                                            {
                                                    // For example, register 0x018B masks to 0x8B, which
                                                    // is 139. An unselected flag for it reads REQUIRED
                                                    // when the slot's service has IsAutoUpdateRequired
                                                    // set, and NOT REQUIRED otherwise.
                                                    if (moduleCommandService.IsAutoUpdateRequired)
                                                    {
                                                        reportString.Add(commandFlag.EventLogDetail + " REQUIRED.");
                                                    }
                                                    else
                                                    {
                                                        reportString.Add(commandFlag.EventLogDetail + " NOT REQUIRED.");
                                                    }
                                            }
                                            else
                                            {
                                                    // Every other unselected advance flag is NOT
                                                    // REQUIRED.
                                                    reportString.Add(commandFlag.EventLogDetail + " NOT REQUIRED.");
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
            return reportString;
        }

        /// <summary>
        /// Used to verify that configuration parameters changes done.
        /// </summary>
        public void ExecuteConfigVerification(bool isAdvanceConfigEnable = false, bool isDualOutputPresent = false, bool isSecondOutputActive = false)
        {
            // Results go into IsUpdateSuccessful, which is not serialized, and into the
            // EventLogDetail of each flag that is checked.
            try
            {
                // Dual-output modules verify only the basic settings for the chosen output.
                // Advance verification runs only for single-output modules with
                // isAdvanceConfigEnable set.
                if (isDualOutputPresent)
                {
                    // isAdvanceConfigEnable is ignored on this path.
                    IsUpdateSuccessful = ExecuteBasicConfigVerification(isSecondOutputActive);                  
                }
                else
                {
                    // Single-output modules are always checked against the first-output service.
                    IsUpdateSuccessful = ExecuteBasicConfigVerification(false);
                    // The && short-circuits. If the basic check fails, advance verification does
                    // not run and the advance flags get no SUCCESSFUL or FAILED suffix.
                    if (isAdvanceConfigEnable)
                        IsUpdateSuccessful = IsUpdateSuccessful && ExecuteAdvanceConfigVerification_Rev2();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// basic config comparing config flags command values with actual and compare the value
        /// </summary>
        /// <returns>true for current smart switches config verification successful</returns>
        private bool ExecuteBasicConfigVerification(bool isSecondOutputActive)
        {
            // The result starts true and is only ANDed with each comparison. An empty list, no
            // selected flags, or no live command with a matching register all give true. Two
            // selected flags, one matching and one not, give false.
            bool configStatus = true;
            try
            {
                if (this.BasicConfigurationChangeFlags != null)
                {
                    foreach (var configFlag in this.BasicConfigurationChangeFlags)
                    {
                        var item = configFlag; 
                        if (configFlag != null)
                        {
                            var commandReference = item.CommandReference;
                            CommandSequence actualCommand = null;
                            if (commandReference != null)
                            {
                                // Unselected flags are skipped entirely. They neither change the
                                // result nor get a suffix.
                                if (commandReference.Select)
                                {
                                    // The service is looked up again for each selected flag.
                                    ModuleCommandService tempModuleCommandService;
                                    if (!isSecondOutputActive)
                                        tempModuleCommandService = MainCommandServices.ModuleCommandService[this.AssignSlotLocation];
                                    else
                                        tempModuleCommandService = MainCommandServices.ModuleCommandServiceOutput2[this.AssignSlotLocation];

                                    // A null service leaves the flag unchecked, which counts as
                                    // success.
                                    if (tempModuleCommandService != null)
                                    {
                                        bool isUpdateSuccessful = true;
                                        foreach (var command in tempModuleCommandService.ConfigurableCommands)
                                        {
                                            if (command.Register == commandReference.Register)
                                            {
                                                actualCommand = command;
                                                // Values are compared as converted numbers rather
                                                // than as raw data, so two encodings of the same
                                                // value match.
                                                uint expectedValue = Command.ConvertDataByteHexValue(commandReference.Data);
                                                uint actualValue = Command.ConvertDataByteHexValue(actualCommand.Data);
                                                isUpdateSuccessful = expectedValue == actualValue ? true : false;
                                                string updateStatus = isUpdateSuccessful ? "SUCCESSFUL" : "FAILED";
                                                // The loop keeps going after a failure, so every
                                                // selected flag with a live match gets its own
                                                // suffix.
                                                configStatus &= isUpdateSuccessful;
                                                string eventLog = $" {updateStatus}.";
                                                // The suffix is appended, not replaced. Running
                                                // verification twice without a new selection step
                                                // gives text ending " SUCCESSFUL. SUCCESSFUL.", and
                                                // only the selection step replaces the text.
                                                item.EventLogDetail += eventLog;
                                                // Only the suffix goes to the console, without the
                                                // register or name.
                                                Console.WriteLine($"{eventLog}");
                                                // Only the first live command with the register is
                                                // compared.
                                                break;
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
            return configStatus;
        }

        /// <summary>
        /// advance config comparing config flags command values with actual and compare the value
        /// </summary>
        /// <returns>true for current smart switches config verification successful</returns>
        private bool ExecuteAdvanceConfigVerification()
        {
            // Checks selected advance flags against the first-output service's
            // AdvanceConfigurableCommands, by the same rules as the basic check.
            // ExecuteConfigVerification calls ExecuteAdvanceConfigVerification_Rev2 instead.
            bool configStatus = true;
            try
            {
                if (AdvanceConfigurationChangeFlags != null)
                {
                    foreach (var configFlag in AdvanceConfigurationChangeFlags)
                    {
                        var item = configFlag;
                        if (configFlag != null)
                        {
                            var commandReference = item.CommandReference;
                            CommandSequence actualCommand = null;
                            if (commandReference != null)
                            {
                                if (commandReference.Select)
                                {
                                    // A null service at this slot throws here, and the exception
                                    // is rethrown to the caller.
                                    var tempModuleCommandService = MainCommandServices.ModuleCommandService[this.AssignSlotLocation];                                  
                                    // A null advance command list skips the flag, which counts as
                                    // success.
                                    if(tempModuleCommandService.AdvanceConfigurableCommands != null)
                                    {
                                        bool isUpdateSuccessful = true;
                                        foreach (var command in tempModuleCommandService.AdvanceConfigurableCommands)
                                        {
                                            if (command.Register == commandReference.Register)
                                            {
                                                actualCommand = command;
                                                uint expectedValue = Command.ConvertDataByteHexValue(commandReference.Data);
                                                uint actualValue = Command.ConvertDataByteHexValue(actualCommand.Data);
                                                isUpdateSuccessful = expectedValue == actualValue ? true : false;
                                                string updateStatus = isUpdateSuccessful ? "SUCCESSFUL" : "FAILED";
                                                configStatus &= isUpdateSuccessful;
                                                string eventLog = $" {updateStatus}.";
                                                item.EventLogDetail += eventLog;
                                                Console.WriteLine($"{eventLog}");
                                                break;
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
            return configStatus;
        }

        /// <summary>
        /// advance config comparing config flags command values with actual and compare the value
        /// </summary>
        /// <returns>true for current smart switches config verification successful</returns>
        private bool ExecuteAdvanceConfigVerification_Rev2()
        {
            // Checks advance flags against the first-output service's profile-based list instead
            // of its configurable list, and does not look at Select. Every flag whose Register
            // appears in the profile list is compared. Flags with no profile entry are skipped and
            // count as success.
            bool configStatus = true;
            try
            {
                if (AdvanceConfigurationChangeFlags != null)
                {
                    // Always uses the first-output service for the slot.
                    var currentModuleCommandService = MainCommandServices.ModuleCommandService[this.AssignSlotLocation];
                    // With no profile list nothing is compared, and the result stays true.
                    if(currentModuleCommandService.AdvanceConfigCommandListBaseOnProfile != null)
                    {
                        bool isUpdateSuccessful = true;
                        foreach (var configFlag in AdvanceConfigurationChangeFlags)
                        {
                            var item = configFlag;
                            if (item != null)
                            {
                                var commandReference = item.CommandReference;
                                CommandSequence actualCommand = null;
                                if (commandReference != null)
                                {
                                    foreach (var command in currentModuleCommandService.AdvanceConfigCommandListBaseOnProfile)
                                    {
                                        // Only the first profile entry with this register is
                                        // compared.
                                        if (command.Register == commandReference.Register)
                                        {
                                            actualCommand = command;
                                            uint expectedValue = Command.ConvertDataByteHexValue(commandReference.Data);
                                            uint actualValue = Command.ConvertDataByteHexValue(actualCommand.Data);
                                            isUpdateSuccessful = expectedValue == actualValue ? true : false;
                                            string updateStatus = isUpdateSuccessful ? "SUCCESSFUL" : "FAILED";
                                            configStatus &= isUpdateSuccessful;
                                            string eventLog = $" {updateStatus}.";
                                            // The suffix is appended to the same EventLogDetail
                                            // that the reports print.
                                            item.EventLogDetail += eventLog;
                                            Console.WriteLine($"{eventLog}");
                                            break;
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
            return configStatus;
        }

        /// <summary>
        /// Used to update module configuration parameters flags from command services at given assigned module position or slot location
        /// </summary>
        public void ExtractBasicConfigFlagDataFromCommandServices(bool isSecondOutputActive)
        {
            // Copies the live Data of the chosen output's service into every flag's copy, selected
            // or not, so the flags mirror the module's current values. There is no break, so when
            // two live commands share a register, the later one's Data is the one kept.
            try
            {
                if (BasicConfigurationChangeFlags != null)
                {
                    for (int i = 0; i < this.BasicConfigurationChangeFlags.Count; i++)
                    {
                        // A null entry in the list throws here, whereas the report methods skip
                        // null flags.
                        var configFlag = this.BasicConfigurationChangeFlags[i];
                        CommandSequence commandReference = configFlag.CommandReference;
                        if (commandReference != null)
                        {
                            ModuleCommandService tempModuleCommandService;
                            if (!isSecondOutputActive)
                                tempModuleCommandService = MainCommandServices.ModuleCommandService[this.AssignSlotLocation];
                            else
                                tempModuleCommandService = MainCommandServices.ModuleCommandServiceOutput2[this.AssignSlotLocation];

                            // Throws if the service at this slot is null, because it is not
                            // checked here.
                            for (int j = 0; j < tempModuleCommandService.ConfigurableCommands.Count; j++)
                            {
                                CommandSequence command = tempModuleCommandService.ConfigurableCommands[j];                              
                                if (command != null)
                                {                                  
                                    if (commandReference.Register == command.Register)
                                    {
                                        // Only Data is copied. Select and the other members of the
                                        // copy stay as they were.
                                        commandReference.Data = command.Data;                                       
                                        // The log shows the one-based slot and the live command's
                                        // ActualData.
                                        Console.WriteLine($"Basic Module {this.AssignSlotLocation + 1} Configuration Flags: {commandReference.Name} | {command.ActualData}");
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
        /// <summary>
        /// Used to update module configuration parameters flags from command services at given assigned module position or slot location
        /// </summary>
        public void ExtractAdvanceConfigFlagDataFromCommandServices()
        {
            // Does the same copy as the basic extract, but for advance flags, and has no output
            // parameter.
            try
            {
                if (AdvanceConfigurationChangeFlags != null)
                {
                    for (int i = 0; i < this.AdvanceConfigurationChangeFlags.Count; i++)
                    {
                        var configFlag = this.AdvanceConfigurationChangeFlags[i];
                        CommandSequence commandReference = configFlag.CommandReference;
                        if (commandReference != null)
                        {                           
                            // Always reads the first-output service. Advance settings are never
                            // taken from output 2.
                            var tempModuleCommandService = MainCommandServices.ModuleCommandService[this.AssignSlotLocation];
                            // A null service or advance command list at this slot throws, and the
                            // exception reaches the caller.
                            for (int j = 0; j < tempModuleCommandService.AdvanceConfigurableCommands.Count; j++)
                            {
                                CommandSequence command = tempModuleCommandService.AdvanceConfigurableCommands[j];
                                if (command != null)
                                {
                                    if (commandReference.Register == command.Register)
                                    {
                                        commandReference.Data = command.Data;
                                        Console.WriteLine($"Advance Module {this.AssignSlotLocation + 1} Configuration Flags: {commandReference.Name} | {command.ActualData}");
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

        /// <summary>
        /// Initialized slot location base on the configuration data information.  Based in AssignSlotLocation value
        /// </summary>
        public void InitializedSlotLocation()
        {
            // Sets only SlotNumber, the same step InitializedConfigFlags takes, for cases where
            // the flags are not rebuilt. UpdateConfigFlagsSimulationMode reads this value to pick
            // its slot.
            try
            {
                if (this._ModuleConfigurableParameters != null)
                    this._ModuleConfigurableParameters.SlotNumber = this.AssignSlotLocation + 1;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Used to update simulated status based on the loaded config profile or fixture configuration profile file.
        /// </summary>
        public void UpdateSimulatedConfigFromDefaultSettings(bool isSecondOutActive,List<ModuleNPModel> moduleDefaultSettingsList)
        {
            // Nothing happens when the list or the parameters object is null, or when no entry's
            // PartNumber equals the search model.
            try
            {
                if (moduleDefaultSettingsList != null)
                {                   
                    if (this._ModuleConfigurableParameters != null)
                    {
                        // The module's own model is the search key, unless the second-output
                        // mapping below replaces it.
                        string searchModel = this.Model;
                        if (isSecondOutActive)
                        {
                            // On the second output, these dual-output models are looked up under
                            // another part number. The match is by case-insensitive prefix, while
                            // the list lookup below needs an exact match.
                            if(this.Model.ToUpper().StartsWith("83-021-1205M") || this.Model.ToUpper().StartsWith("83-021-2405M"))
                                searchModel = "83-021-0505M";
                            else if (this.Model.ToUpper().StartsWith("83-021-2412M"))
                                searchModel = "83-021-1212M";
                        }

                            // Where is lazy, and Any and First below each enumerate it, so the
                            // list is scanned up to twice.
                            var defaultSettings = moduleDefaultSettingsList.
                                                Where(defaultSetting => defaultSetting.PartNumber == searchModel);

                        // Only the first matching default entry is used.
                        if (defaultSettings != null && defaultSettings.Any())
                        {
                            // The order matters. The parameters object first writes the default
                            // entry's values into the command services, and only then are the
                            // flags refreshed from those services, so the flags see the simulated
                            // values.
                            this._ModuleConfigurableParameters.UpdateCommandServicesSimulationMode(isSecondOutActive,defaultSettings.First());
                            this.UpdateConfigFlagsSimulationMode(isSecondOutActive);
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
        /// Update configuration flags with simulated command services data
        /// </summary>
        public void UpdateConfigFlagsSimulationMode(bool isSecondOutputActive)
        {
            // Does the same copy as ExtractBasicConfigFlagDataFromCommandServices, but without
            // console output, with a null check on the service, and with the slot taken from
            // SlotNumber.
            try
            {               
                if (BasicConfigurationChangeFlags != null)
                {
                    // The slot comes from SlotNumber rather than AssignSlotLocation, so
                    // InitializedSlotLocation or InitializedConfigFlags must run first. A
                    // SlotNumber of 0 or less falls back to slot index 0.
                    int moduleSlotPosition = this._ModuleConfigurableParameters.SlotNumber > 0 ?
                                             this._ModuleConfigurableParameters.SlotNumber - 1 : 0;
                    // For example, SlotNumber 3 reads index 2, and SlotNumber 0 reads index 0.
                    for (int i = 0; i < this.BasicConfigurationChangeFlags.Count; i++)
                    {
                        var configFlag = this.BasicConfigurationChangeFlags[i];
                        CommandSequence commandReference = configFlag.CommandReference;
                        if (commandReference != null)
                        {
                            ModuleCommandService tempModuleCommandService;
                            if (isSecondOutputActive)
                                tempModuleCommandService = MainCommandServices.ModuleCommandServiceOutput2[moduleSlotPosition];
                            else
                                tempModuleCommandService = MainCommandServices.ModuleCommandService[moduleSlotPosition];

                            // A null service skips the flag and leaves its Data as before.
                            if (tempModuleCommandService != null)
                            {
                                for (int j = 0; j < tempModuleCommandService.ConfigurableCommands.Count; j++)
                                {
                                    CommandSequence command = tempModuleCommandService.ConfigurableCommands[j];
                                    if (command != null)
                                    {
                                        if (commandReference.Register == command.Register)
                                        {
                                            // All matching live commands are copied in order, so
                                            // the last one with this register wins.
                                            commandReference.Data = command.Data;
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

        /// <summary>
        /// This operation will update basic module command service configuration command data base from the configuration current active config flag data.
        /// </summary>
        public void InitializedSelectionBasicConfigFlagToActualConfigCommandParameters(bool isSecondOutputActive =false)
        {
            // Decides, flag by flag, whether the flag's value differs from the module's live
            // value, and records the result on both sides. For example, live ActualData 12 against
            // flag ActualData 24 gives the message "... Update from 12 to 24", sets Select true on
            // the flag copy and the live command, and sets IsAutoUpdateRequired on the service.
            try
            {
                if (BasicConfigurationChangeFlags != null)
                {
                    for (int i = 0; i < this.BasicConfigurationChangeFlags.Count; i++)
                    {
                        var configFlag = this.BasicConfigurationChangeFlags[i];
                        CommandSequence commandReference = configFlag.CommandReference;
                        if (commandReference != null)
                        {
                            ModuleCommandService tempModuleCommandService;
                            if (isSecondOutputActive)
                                tempModuleCommandService = MainCommandServices.ModuleCommandServiceOutput2[this.AssignSlotLocation];
                            else
                                tempModuleCommandService = MainCommandServices.ModuleCommandService[this.AssignSlotLocation];

                            // This log prints the zero-based slot location, while the extract logs
                            // print it plus one.
                            Console.WriteLine("Initialized Module: " + this.AssignSlotLocation);
                            for (int j = 0; j < tempModuleCommandService.ConfigurableCommands.Count; j++)
                            {
                                CommandSequence command = tempModuleCommandService.ConfigurableCommands[j];
                                if (command != null)
                                {
                                    if (commandReference.Register == command.Register)
                                    {
                                        string msg = string.Format("[{0}] {1} | Update from {2} to {3} ",
                                                                  command.RegisterHex,
                                                                  command.Name,
                                                                  command.ActualData,
                                                                  commandReference.ActualData);
                                        Console.WriteLine(msg);
                                        // EventLogDetail is replaced here, which drops any status
                                        // text added by an earlier verification.
                                        configFlag.EventLogDetail = msg;
                                        // Select on both objects is decided only by comparing
                                        // ActualData. GetUpdateSummaryReport, the basic write-back
                                        // and basic verification then act only on flags selected
                                        // here.
                                        if (commandReference.ActualData != command.ActualData)
                                        {
                                            commandReference.Select = command.Select = true;
                                            // This always sets the flag to true. It is a sticky
                                            // flag that nothing here clears.
                                            tempModuleCommandService.IsAutoUpdateRequired = tempModuleCommandService.IsAutoUpdateRequired ? true : true;
                                        }
                                        else
                                        {
                                            // Because a match clears Select, a flag selected by an
                                            // earlier run becomes unselected once the values
                                            // agree.
                                            commandReference.Select = command.Select = false;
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
        /// <summary>
        /// Update Module Basic Configuration Flag to Actual Module Command Service
        /// </summary>
        public void InitializedModuleBasicCommandServiceValueFromConfigFlag(bool isSecondOutputActive)
        {
            // Call this after the selection step, since only the flags it selected are written.
            // Matching is by Register across the chosen output's live list, and every match is
            // overwritten.
            try
            {
                if (BasicConfigurationChangeFlags != null)
                {
                    for (int i = 0; i < this.BasicConfigurationChangeFlags.Count; i++)
                    {
                        var configFlag = this.BasicConfigurationChangeFlags[i];
                        CommandSequence commandReference = configFlag.CommandReference;
                        if (commandReference != null)
                        {
                            ModuleCommandService tempModuleCommandService;
                            if (!isSecondOutputActive)
                                tempModuleCommandService = MainCommandServices.ModuleCommandService[this.AssignSlotLocation];
                            else
                                tempModuleCommandService = MainCommandServices.ModuleCommandServiceOutput2[this.AssignSlotLocation];

                            // A null service at this slot throws when its list is read.
                            for (int j = 0; j < tempModuleCommandService.ConfigurableCommands.Count; j++)
                            {
                                CommandSequence command = tempModuleCommandService.ConfigurableCommands[j];
                                if (command != null)
                                {                                   
                                    if (commandReference.Register == command.Register)
                                    {                                     
                                        if (commandReference.Select)
                                        {                                           
                                            // Only Data moves into the live command. Its Select is
                                            // left as it is.
                                            command.Data = commandReference.Data;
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

        /// <summary>
        /// Same as the method above, but every matching flag first refreshes the module's basic
        /// parameters, selected or not.
        /// </summary>
        public void InitializedModuleBasicCommandServiceValueFromConfigFlag_Rev2(bool isSecondOutputActive)
        {
            try
            {
                if (BasicConfigurationChangeFlags != null)
                {
                    for (int i = 0; i < this.BasicConfigurationChangeFlags.Count; i++)
                    {
                        var configFlag = this.BasicConfigurationChangeFlags[i];
                        CommandSequence commandReference = configFlag.CommandReference;
                        if (commandReference != null)
                        {
                            ModuleCommandService tempModuleCommandService;
                            if (!isSecondOutputActive)
                                tempModuleCommandService = MainCommandServices.ModuleCommandService[this.AssignSlotLocation];
                            else
                                tempModuleCommandService = MainCommandServices.ModuleCommandServiceOutput2[this.AssignSlotLocation];

                            for (int j = 0; j < tempModuleCommandService.ConfigurableCommands.Count; j++)
                            {
                                CommandSequence command = tempModuleCommandService.ConfigurableCommands[j];
                                if (command != null)
                                {
                                    if (commandReference.Register == command.Register)
                                    {
                                        // Called for every flag with a matching register, before
                                        // the Select test, and once for each matching live
                                        // command.
                                        this._ModuleConfigurableParameters.RefreshBasicConfigParameters(commandReference);                                      
                                        if (commandReference.Select)
                                        {
                                            command.Data = commandReference.Data;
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



        /// <summary>
        /// This operation will update advance module command service configuration command data base from the configuration current active config flag data.
        /// </summary>
        public void InitializedSelectionAdvanceConfigFlagToActualConfigCommandParameters()
        {
            // Works like the basic selection step, but always against the first-output service. It
            // sets the same IsAutoUpdateRequired flag that the comparison report and
            // InitializedModuleAdvanceCommandServiceValueFromConfigFlag_Rev2 read.
            try
            {
                if (AdvanceConfigurationChangeFlags != null)
                {
                    for (int i = 0; i < this.AdvanceConfigurationChangeFlags.Count; i++)
                    {
                        var configFlag = this.AdvanceConfigurationChangeFlags[i];
                        CommandSequence commandReference = configFlag.CommandReference;
                        if (commandReference != null)
                        {
                            var tempModuleCommandService = MainCommandServices.ModuleCommandService[this.AssignSlotLocation];
                            for (int j = 0; j < tempModuleCommandService.AdvanceConfigurableCommands.Count; j++)
                            {
                                CommandSequence command = tempModuleCommandService.AdvanceConfigurableCommands[j];
                                if (command != null)
                                {                                 
                                    if (commandReference.Register == command.Register)
                                    {
                                        string msg = string.Format("[{0}] {1} | Update from {2} to {3} ",
                                                                  command.RegisterHex,
                                                                  command.Name,
                                                                  command.ActualData,
                                                                  commandReference.ActualData);
                                        Console.WriteLine(msg);
                                        configFlag.EventLogDetail = msg;
                                        // For example, equal ActualData on both sides clears
                                        // Select on the flag copy and the live command, and leaves
                                        // IsAutoUpdateRequired unchanged.
                                        if (commandReference.ActualData != command.ActualData)
                                        {
                                            commandReference.Select = command.Select = true;
                                            tempModuleCommandService.IsAutoUpdateRequired = tempModuleCommandService.IsAutoUpdateRequired ? true : true;
                                        }
                                        else
                                        {
                                            commandReference.Select = command.Select = false;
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

        /// <summary>
        /// Update Module Advace Configuration Flag to Actual Module Command Service
        /// </summary>
        public void InitializedModuleAdvanceCommandServiceValueFromConfigFlag()
        {
            // Writes the Data of selected advance flags into every first-output live command with
            // the same register. Unselected flags leave the live commands untouched.
            try
            {
                if (AdvanceConfigurationChangeFlags != null)
                {
                    for (int i = 0; i < this.AdvanceConfigurationChangeFlags.Count; i++)
                    {
                        var configFlag = this.AdvanceConfigurationChangeFlags[i];
                        CommandSequence commandReference = configFlag.CommandReference;
                        if (commandReference != null)
                        {
                            var tempModuleCommandService = MainCommandServices.ModuleCommandService[this.AssignSlotLocation];
                            for (int j = 0; j < tempModuleCommandService.AdvanceConfigurableCommands.Count; j++)
                            {
                                CommandSequence command = tempModuleCommandService.AdvanceConfigurableCommands[j];
                                if (command != null)
                                {
                                    if (commandReference.Register == command.Register)
                                    {
                                        if (commandReference.Select)
                                        {
                                            command.Data = commandReference.Data;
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

        /// <summary>
        /// Unlike the first version, this copies every matching flag's Data into the live command,
        /// selected or not. It then refreshes that command's parameters.
        /// </summary>
        public void InitializedModuleAdvanceCommandServiceValueFromConfigFlag_Rev2()
        {
            try
            {
                if (AdvanceConfigurationChangeFlags != null)
                {
                    // The service is fetched once for all flags, whereas
                    // InitializedModuleAdvanceCommandServiceValueFromConfigFlag looks it up for
                    // each flag.
                    var moduleCommandService = MainCommandServices.ModuleCommandService[this.AssignSlotLocation];
                    for (int i = 0; i < this.AdvanceConfigurationChangeFlags.Count; i++)
                    {
                        var configFlag = this.AdvanceConfigurationChangeFlags[i];
                        CommandSequence commandReference = configFlag.CommandReference;
                        if (commandReference != null)
                        {                       
                            for (int j = 0; j < moduleCommandService.AdvanceConfigurableCommands.Count; j++)
                            {
                                CommandSequence command = moduleCommandService.AdvanceConfigurableCommands[j];
                                if (command != null)
                                {
                                    if (commandReference.Register == command.Register)
                                    {
                                        // Every matching live command takes the flag's Data, so
                                        // the live list ends up holding the flag values.
                                        command.Data = commandReference.Data;
                                        // The parameters object is refreshed from the live command
                                        // right after its Data changes, once per match.
                                        this._ModuleConfigurableParameters.RefreshAdvanceConfigParameters(command);
                                    }
                                }
                            }
                        }
                    }

                    // The profile-based advance list is rebuilt only when a selection step has
                    // flagged an auto update. It runs after all data has been copied, so the list
                    // sees the new values.
                    if(moduleCommandService.IsAutoUpdateRequired)
                    {
                        this._ModuleConfigurableParameters.SetAdvanceCommandListBaseOnActiveProfile();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
