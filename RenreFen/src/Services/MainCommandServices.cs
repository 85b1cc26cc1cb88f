/*
 * Keeps one shared set of services for the unit: a case service, a per-slot list of output 1
 * module services, a matching list for output 2 and the data-log sequence service. These are
 * static, so a new instance replaces the case service and both module lists for every other user.
 * The instance properties pass settings (polling delay, abort, address, polled state) on to each
 * service. Each Execute method hands work to the case service or to one slot's service, then
 * copies that service's result into IsError, IsConnected and ErrorMessage through SetStatus. The
 * Update methods decode command data from what an earlier block read stored, so a block read must
 * come first.
 */
using CytaLio;
using System.Collections.Generic;
using System.ComponentModel;

namespace RenreFen.Services
{
    /// <summary>
    /// The services the main loop works through: the case, every module output and the data-log
    /// sequence. The instance members hand each request on to the case service or to the slot's
    /// module service and keep the result (IsError, IsConnected, ErrorMessage) of the last one.
    /// </summary>
    public class MainCommandServices
    {
        /// <summary>
        /// Copied into each module service that CreateModuleServices builds; it stays 0 until
        /// PollingDelay is set, so the services made in the constructor start with no delay.
        /// </summary>
        private int pollingDelay;
        private bool isAbort;

        /// <summary>
        /// Must run after CommandGenerator.SetDevice, which the services take their commands from.
        /// </summary>
        public MainCommandServices(byte deviceAddress)
        {
            // Replaced on every construction, unlike the sequence service below.
            CaseCommandService = new CaseCommandService(deviceAddress);

            // The data logging page may have made the sequence service first; its list is kept.
            if (MainCommandSequenceService == null)
                MainCommandSequenceService = new SequenceCommandServices(deviceAddress) { CommandSequenceList = new List<CommandSequence>() };

            // All false, so every slot starts with IsPresent false until SetModuleServices or
            // SetModuleServicesForOutput2 is called with the real slot arrays. Building both lists
            // here also lets AllModuleServices, PollingDelay, IsAbort and SetAddress enumerate
            // them from the start.
            bool[] noModules = new bool[Device.MaxModule];
            SetModuleServices(deviceAddress, noModules);
            // With isDualOutputPresent false, every output 2 is absent whatever the arrays hold.
            SetModuleServicesForOutput2(deviceAddress, noModules, false, noModules);
        }

        #region Shared services

        /// <summary>
        /// Receives IsAbort and SetAddress, but not PollingDelay or SetPolled.
        /// </summary>
        public static SequenceCommandServices MainCommandSequenceService { get; set; }

        public static CaseCommandService CaseCommandService { get; set; }

        /// <summary>
        /// One service per slot (index 0 is slot 1); IsPresent marks the occupied slots
        /// </summary>
        public static List<ModuleCommandService> ModuleCommandService { get; set; }

        /// <summary>
        /// The second output of each slot; IsPresent marks the dual output modules
        /// </summary>
        public static List<ModuleCommandService> ModuleCommandServiceOutput2 { get; set; }

        /// <summary>
        /// True while the case service is polled, that is while a unit is online
        /// </summary>
        public static bool IsMainPolled
        {
            // The null check lets this be read before any instance has built the case service.
            get { return CaseCommandService != null && CaseCommandService.IsPolled; }
        }

        #endregion

        #region Object Properties

        public int PollingDelay
        {
            get { return pollingDelay; }
            set
            {
                pollingDelay = value;
                // The case service and both module lists get the delay; the sequence service does
                // not.
                CaseCommandService.PollingDelay = value;
                foreach (var service in AllModuleServices())
                    service.PollingDelay = value;
            }
        }

        /// <summary>
        /// Passed to every service, so a running loop stops early
        /// </summary>
        public bool IsAbort
        {
            get { return isAbort; }
            set
            {
                isAbort = value;
                CaseCommandService.IsAbort = value;
                // The sequence service takes the abort flag too, so a data-log run also stops.
                MainCommandSequenceService.IsAbort = value;
                foreach (var service in AllModuleServices())
                    service.IsAbort = value;
            }
        }

        /// <summary>
        /// Stops the all-slot module read, so the read of a newly chosen page comes sooner
        /// </summary>
        public bool IsSkip { get; set; }

        /// <summary>
        /// Holds only the result of the last Execute call; in the all-slot read this is the last
        /// module that was read.
        /// </summary>
        public bool IsError { get; set; }

        /// <summary>
        /// Read from DataCom when SetStatus runs, not from the service's own IsConnected.
        /// </summary>
        public bool IsConnected { get; set; }

        public string ErrorMessage { get; private set; }

        #endregion

        #region Service setup

        /// <summary>
        /// Yields the output 1 services, then the output 2 services. The lists are read when
        /// enumeration starts, so a list replaced by SetModuleServices is seen.
        /// </summary>
        private IEnumerable<ModuleCommandService> AllModuleServices()
        {
            foreach (var service in ModuleCommandService)
                yield return service;
            foreach (var service in ModuleCommandServiceOutput2)
                yield return service;
        }

        /// <summary>
        /// slot is the zero-based list index; a slot at or past the list's Count throws from the
        /// List indexer.
        /// </summary>
        internal static ModuleCommandService GetModuleService(int slot, bool isSecondOutput)
        {
            return isSecondOutput ? ModuleCommandServiceOutput2[slot] : ModuleCommandService[slot];
        }

        /// <summary>
        /// Builds Device.MaxModule services, so presentModules needs at least that many entries. A
        /// new service starts with IsPolled and IsAbort false, so after the lists are rebuilt the
        /// polled state must be set again.
        /// </summary>
        private List<ModuleCommandService> CreateModuleServices(byte deviceAddress, bool isSecondOutput, bool[] presentModules)
        {
            List<ModuleCommandService> services = new List<ModuleCommandService>();

            for (int slot = 0; slot < Device.MaxModule; slot++)
            {
                services.Add(new ModuleCommandService(deviceAddress, slot, isSecondOutput)
                {
                    IsPresent = presentModules[slot],
                    PollingDelay = pollingDelay,
                });
            }

            return services;
        }

        /// <summary>
        /// Lists built later take the address passed to SetModuleServices or
        /// SetModuleServicesForOutput2, not this one.
        /// </summary>
        public void SetAddress(byte deviceAddress)
        {
            CaseCommandService.DeviceAddress = deviceAddress;
            MainCommandSequenceService.DeviceAddress = deviceAddress;
            foreach (var service in AllModuleServices())
                service.DeviceAddress = deviceAddress;
        }

        /// <summary>
        /// Only the output 1 list is replaced; the output 2 present flags still come from the
        /// arrays given earlier until they are set again.
        /// </summary>
        public void SetModuleServices(byte deviceAddress, bool[] activeModules)
        {
            ModuleCommandService = CreateModuleServices(deviceAddress, false, activeModules);
        }

        public void SetModuleServicesForOutput2(byte deviceAddress, bool[] activeModules, bool isDualOutputPresent, bool[] activeDualOutputModule)
        {
            // A slot's output 2 is present only if all three hold. With isDualOutputPresent true:
            // an active slot whose dual flag is false is absent, and an active slot with dual true
            // is present.
            bool[] presentModules = new bool[Device.MaxModule];
            for (int i = 0; i < presentModules.Length; i++)
                presentModules[i] = isDualOutputPresent && activeModules[i] && activeDualOutputModule[i];

            ModuleCommandServiceOutput2 = CreateModuleServices(deviceAddress, true, presentModules);
        }

        /// <summary>
        /// Reads presence from the output 1 services instead of an array, so SetModuleServices must
        /// run first. It keeps the existing services and their polled state, and it does not look
        /// at any dual output present flag.
        /// </summary>
        public void SetModule2ndOutputIsPresent(bool[] activeDualOutputModule)
        {
            for (int i = 0; i < ModuleCommandServiceOutput2.Count; i++)
                ModuleCommandServiceOutput2[i].IsPresent = ModuleCommandService[i].IsPresent && activeDualOutputModule[i];
        }

        public void SetModuleBlackboxServices(bool[] activeModules, bool[] dualOutputModules)
        {
            CaseCommandService.ExtractBlackboxCommand(activeModules, dualOutputModules);
        }

        public void SetCaseIsPolled(bool isPolled)
        {
            CaseCommandService.IsPolled = isPolled;
        }

        /// <summary>
        /// Output 1 only. Empty slots are marked polled too, but the all-slot read still skips them
        /// because it also checks IsPresent.
        /// </summary>
        public void SetModuleIsPolled(bool isPolled)
        {
            foreach (var service in ModuleCommandService)
                service.IsPolled = isPolled;
        }

        public void SetModule2ndOutputIsPolled(bool isPolled, bool isDualOutputPresent, bool[] activeDualOutputModule)
        {
            for (int i = 0; i < ModuleCommandServiceOutput2.Count; i++)
            {
                // Slots without a dual output keep their current IsPolled; when
                // isDualOutputPresent is false, none changes.
                if (isDualOutputPresent && activeDualOutputModule[i])
                    ModuleCommandServiceOutput2[i].IsPolled = isPolled;
            }
        }

        /// <summary>
        /// Sets every service's polled state; false ends IsMainPolled
        /// </summary>
        public void SetPolled(bool isPolled)
        {
            // The sequence service's polling is not touched.
            CaseCommandService.IsPolled = isPolled;
            foreach (var service in AllModuleServices())
                service.IsPolled = isPolled;
        }

        private void SetStatus(bool isError, string errorMessage)
        {
            IsError = isError;
            IsConnected = DataCom.IsConnected;
            ErrorMessage = errorMessage;
        }

        #endregion

        #region Case

        /// <summary>
        /// Each case Execute method follows one pattern: run the case service, then copy its
        /// IsError and ErrorMessage into this object's status.
        /// </summary>
        public void ExecuteCaseBlockCommand()
        {
            CaseCommandService.ExecuteStandardBlockData();
            SetStatus(CaseCommandService.IsError, CaseCommandService.ErrorMessage);
        }

        public void ExecuteAdditionalCaseBlockData()
        {
            CaseCommandService.ExecuteAdditionalCaseBlockData();
            SetStatus(CaseCommandService.IsError, CaseCommandService.ErrorMessage);
        }

        public void ExecuteModuleGroupCommandBlockData()
        {
            CaseCommandService.ExecuteModuleGroupCommandBlockData();
            SetStatus(CaseCommandService.IsError, CaseCommandService.ErrorMessage);
        }

        public void ExecuteCaseModuleGroupBlockData()
        {
            CaseCommandService.ExecuteCaseModuleGroupBlockData();
            SetStatus(CaseCommandService.IsError, CaseCommandService.ErrorMessage);
        }

        public void ExecuteMonitoringAndConfigBlockData()
        {
            CaseCommandService.ExecuteMonitoringAndConfigBlockData();
            SetStatus(CaseCommandService.IsError, CaseCommandService.ErrorMessage);
        }

        /// <summary>
        /// The case Update methods do not call SetStatus, so the status keeps what the last Execute
        /// call set.
        /// </summary>
        public void UpdateCaseStaticCommand()
        {
            CaseCommandService.UpdateStaticCommand();
        }

        public void UpdateAllCaseBasicConfigurationCommand()
        {
            CaseCommandService.UpdateConfigurationCommand();
        }

        public void UpdateBasicConfigurationCommandOnly()
        {
            CaseCommandService.UpdateBasicConfigurationCommandOnly();
        }

        public void UpdateCaseAdvanceConfigurationCommand()
        {
            CaseCommandService.UpdateAdvanceConfiguration();
        }

        public void UpdateCaseMonitoringCommand()
        {
            CaseCommandService.UpdateMonitoringCommand();
        }

        public void UpdateControlCommand()
        {
            CaseCommandService.UpdateControlCommand();
        }

        public void UpdateGroupCommandConfiguration()
        {
            CaseCommandService.UpdateGroupCommandConfiguration();
        }

        /// <summary>
        /// Writes the basic configuration and, when the case service's
        /// EnableAdvanceConfigurationUpdate is set, the advance configuration
        /// </summary>
        public void ExecuteCaseConfigurableWriteCommand(BackgroundWorker worker, bool writeAll)
        {
            CaseCommandService.ExecuteCaseConfigurableWriteCommand(worker, writeAll);
            // Captured before the advance write, so an error in the basic write still shows even
            // if the advance write leaves IsError false. The message is whatever the case service
            // holds after the last write.
            bool isError = CaseCommandService.IsError;

            if (CaseCommandService.EnableAdvanceConfigurationUpdate)
            {
                CaseCommandService.ExecuteCaseAdvanceConfigurableWriteCommand(worker, writeAll);
                isError |= CaseCommandService.IsError;
            }

            SetStatus(isError, CaseCommandService.ErrorMessage);
        }

        /// <summary>
        /// PSU power: bit 7 of the case register 0x84
        /// </summary>
        public void EnableMainOperation(bool enable)
        {
            // No SetStatus, so the status is unchanged by this call.
            CaseCommandService.SetMainPowerEnable(enable);
        }

        #endregion

        #region Modules

        public void EnableModuleOperation(int slot, bool enable)
        {
            // No SetStatus. The module service sets bit 7 of its register 0x84 through
            // CaseCommandService.SetPowerEnable.
            ModuleCommandService[slot].SetModuleEnable(enable);
        }

        public void EnableModuleOperationOutput2(int slot, bool enable)
        {
            ModuleCommandServiceOutput2[slot].SetModuleEnable(enable);
        }

        /// <summary>
        /// Reads the monitoring block of every present, polled module (and of every present output
        /// 2 when isDualOutputPresent) until IsSkip or IsAbort is raised
        /// </summary>
        public void ExecuteAllActiveSlotModuleMonitoringAndConfigBlockCommand(BackgroundWorker worker, bool isDualOutputPresent)
        {
            // A copy holding output 1 services, then output 2 services; it is fixed when the loop
            // starts.
            List<ModuleCommandService> services = new List<ModuleCommandService>(ModuleCommandService);
            if (isDualOutputPresent)
                services.AddRange(ModuleCommandServiceOutput2);

            foreach (var service in services)
            {
                // Checked before each service, so a flag raised during a read stops the loop
                // before the next module. This method never clears IsSkip, so while it stays
                // raised the loop reads nothing.
                if (IsSkip || IsAbort)
                    break;

                if (service.IsPresent && service.IsPolled)
                {
                    service.ExecuteMonitoringAndConfigBlockData();
                    // Decodes the monitoring commands from the data the line above just stored;
                    // the reverse order would decode old data.
                    service.UpdateMonitoringCommand();
                    // Set after each module read; if no module is both present and polled, the
                    // status keeps its earlier value.
                    SetStatus(service.IsError, service.ErrorMessage);
                }
            }
        }

        public void ExecuteActiveSlotModuleBlockCommand(int slot, bool isSecondOutput)
        {
            ModuleCommandService service = GetModuleService(slot, isSecondOutput);
            // Reads registers 0x00 to 0xF9 in two blocks, waiting PollingDelay after each. It does
            // not decode any commands; the Update methods do that afterwards.
            service.ExecuteStandardBlockData(PollingDelay);
            SetStatus(service.IsError, service.ErrorMessage);
        }

        public void UpdateModuleMonitoring(int slot, bool isSecondOutput)
        {
            GetModuleService(slot, isSecondOutput).UpdateMonitoringCommand();
        }

        public void UpdateModuleStaticInformation(int slot)
        {
            // Output 1 only; there is no output 2 variant for static information.
            ModuleCommandService[slot].UpdateStaticCommand();
        }

        public void UpdateModuleBasicConfiguration(int slot, bool isSecondOutput)
        {
            GetModuleService(slot, isSecondOutput).UpdateConfigurationCommand();
        }

        public void UpdateModuleAdvanceConfiguration(int slot, bool isSecondOutput)
        {
            GetModuleService(slot, isSecondOutput).UpdateAdvanceConfiguration();
        }

        /// <summary>
        /// Writes the slot's basic configuration: only the selected commands when selectedOnly, as
        /// the output trim write asks, otherwise every command
        /// </summary>
        public void ExecuteModuleConfigurableWriteCommand(BackgroundWorker worker, int slot, bool selectedOnly)
        {
            ModuleCommandService service = ModuleCommandService[slot];
            // writeAll is !selectedOnly: false writes every configurable command, and true writes
            // only those with Select set.
            service.ExecuteModuleConfigurableWriteCommand(worker, !selectedOnly);
            SetStatus(service.IsError, service.ErrorMessage);
        }

        /// <summary>
        /// The output trim write of the slot's output 2: its selected commands only
        /// </summary>
        public void ExecuteModuleConfigurableWriteCommandOutput2(BackgroundWorker worker, int slot)
        {
            ModuleCommandService service = ModuleCommandServiceOutput2[slot];
            // false makes the service write only the commands with Select set.
            service.ExecuteModuleConfigurableWriteCommand(worker, false);
            SetStatus(service.IsError, service.ErrorMessage);
        }

        public void ExecuteReadConfigActiveModuleCommand(BackgroundWorker worker, int slot)
        {
            ReadConfiguration(ModuleCommandService[slot]);
        }

        public void ExecuteReadConfigActiveModuleCommandOutput2(BackgroundWorker worker, int slot)
        {
            ReadConfiguration(ModuleCommandServiceOutput2[slot]);
        }

        /// <summary>
        /// Reads the configuration of every present module output, both outputs of a dual output
        /// module
        /// </summary>
        public void ExecuteReadConfigAllActiveModuleCommand()
        {
            // Output 1 services come before output 2 services. The status after the loop is that
            // of the last service read.
            foreach (var service in AllModuleServices())
            {
                if (service.IsPresent)
                    ReadConfiguration(service);
            }
        }

        private void ReadConfiguration(ModuleCommandService service)
        {
            // Block read first, then both configuration lists are decoded from the stored
            // registers.
            service.ExecuteStandardBlockData(PollingDelay);
            service.UpdateConfigurationCommand();
            service.UpdateAdvanceConfiguration();
            SetStatus(service.IsError, service.ErrorMessage);
        }

        /// <summary>
        /// Reads the slot's monitoring commands one by one
        /// </summary>
        public void ExecuteModuleCommand(BackgroundWorker worker, int slot, bool isExecuteAll)
        {
            ModuleCommandService service = ModuleCommandService[slot];
            // With isExecuteAll false, only the monitoring commands with Select set are read.
            service.ExecuteCommand(worker, isExecuteAll);
            SetStatus(service.IsError, service.ErrorMessage);
        }

        #endregion

        public void ExecuteCommandSequenceService(BackgroundWorker worker)
        {
            // The sequence service's error is not copied into this object's status.
            MainCommandSequenceService.ExecuteCommand(worker);
        }
    }
}
