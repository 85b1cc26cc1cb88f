using CytaLio;
using CytaLio.ModbusProtocol;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using static RenreFen.Models.DeviceConfiguration;

namespace RenreFen.Services
{
    /// <summary>
    /// The case service's pattern for one module output. The module answers at the case's unit
    /// address; only the register's high byte (ModuleAddress of the slot, 0x10 + slot for output 1,
    /// 0x60 + slot for output 2) carries the module.
    /// </summary>
    public class ModuleCommandService
    {
        private readonly byte moduleAddress;
        private readonly bool isSecondOutput;
        private readonly string groupCategory;
        private readonly CommandDataServer dataServer;
        private ModBusInterface modBus = new ModBusInterface();

        public ModuleCommandService(byte deviceAddress, int slot, bool isSecondOutput = false, int retryLimit = 10)
        {
            DeviceAddress = deviceAddress;
            this.isSecondOutput = isSecondOutput;
            ModuleAddress[] moduleAddresses = (ModuleAddress[])Enum.GetValues(typeof(ModuleAddress));
            moduleAddress = (byte)moduleAddresses[isSecondOutput ? slot + 16 : slot];
            groupCategory = "MODULE" + (slot + 1) + (isSecondOutput ? "_OUTPUT2" : "");
            dataServer = new CommandDataServer(moduleAddress, 256);

            MonitoringCommands = RelocateCommands(CommandGenerator.GetModuleCommandSequence(Command.CommandServicesCategory.monitoring));
            StaticCommands = RelocateCommands(CommandGenerator.GetModuleCommands(Command.CommandServicesCategory.staticinfo));
            ConfigurableCommands = RelocateCommands(CommandGenerator.GetModuleCommandSequence(Command.CommandServicesCategory.configurable));
            AdvanceConfigurableCommands = RelocateCommands(CommandGenerator.GetModuleCommandSequence(Command.CommandServicesCategory.advanceConfig));
            modBus.RetryLimit = retryLimit;
        }

        #region Object Properties

        public byte DeviceAddress { get; set; }
        public bool IsError { get; set; }
        public bool IsConnected { get; set; }
        public string ErrorMessage { get; set; }
        public bool IsAbort { get; set; }
        public bool IsPolled { get; set; }
        /// <summary>
        /// False for an empty slot (or an output 2 the module does not have)
        /// </summary>
        public bool IsPresent { get; set; }
        public int PollingDelay { get; set; }

        public List<CommandSequence> MonitoringCommands { get; set; }
        public List<Command> StaticCommands { get; set; }
        public List<CommandSequence> ConfigurableCommands { get; set; }
        public List<CommandSequence> AdvanceConfigurableCommands { get; set; }
        /// <summary>
        /// Advance commands of the loaded profile, written by the configuration file update
        /// </summary>
        public List<CommandSequence> AdvanceConfigCommandListBaseOnProfile { get; set; }
        public bool IsConfigurationExecutionComplete { get; set; }
        public bool EnableAdvanceConfigurationUpdate { get; set; }
        public bool IsStaticInfoUpdated { get; set; }
        public bool IsConfigDataUpdated { get; set; }
        public bool IsAutoUpdateRequired { get; set; }
        public bool IsModuleMemberOfGroup { get; set; }

        #endregion

        /// <summary>
        /// Moves the MODULE1 base commands to this module's registers and names them as
        /// CommandGenerator.GetAllCommandList does. Output 2 keeps only the registers from 0x70 up,
        /// without 0x8C to 0x92.
        /// </summary>
        private List<T> RelocateCommands<T>(List<T> commands) where T : Command
        {
            List<T> moduleCommands = new List<T>();

            foreach (T command in commands)
            {
                byte lowByte = (byte)(command.Register & 0xFF);

                if (isSecondOutput && (lowByte < 0x70 || (lowByte >= 0x8C && lowByte <= 0x92)))
                    continue;

                command.Register = (ushort)(moduleAddress << 8 | lowByte);
                command.GroupCategory = groupCategory;
                if (command.Name.StartsWith("MODULE"))
                    command.Name = command.Name.Replace("MODULE", groupCategory);
                else
                    command.Name = string.Format("{0}_{1}", groupCategory, command.Name);
                moduleCommands.Add(command);
            }

            return moduleCommands;
        }

        #region Single command execution

        /// <summary>
        /// Reads the monitoring commands one by one; only the selected ones unless isExecuteAll
        /// </summary>
        public void ExecuteCommand(BackgroundWorker worker, bool isExecuteAll = true)
        {
            ReadCommands(worker, MonitoringCommands.Where(cmd => isExecuteAll || cmd.Select));
        }

        public void ExecuteStaticCommand(BackgroundWorker worker)
        {
            ReadCommands(worker, StaticCommands);
        }

        public void ExecuteConfigurableCommand(BackgroundWorker worker)
        {
            ReadCommands(worker, ConfigurableCommands);
        }

        public void ExecuteAdvanceConfigurableCommand(BackgroundWorker worker)
        {
            ReadCommands(worker, AdvanceConfigurableCommands);
        }

        private void ReadCommands(BackgroundWorker worker, IEnumerable<Command> commands)
        {
            try
            {
                IsError = false;
                List<Command> commandList = commands.ToList();
                double basePercentValue = 100d / commandList.Count;

                for (int i = 0; i < commandList.Count; i++)
                {
                    if (IsAbort)
                    {
                        ErrorMessage = "Module Parameters Abort Detected";
                        break;
                    }

                    var item = commandList[i];
                    item.Address = DeviceAddress;
                    item.ExecuteRead();
                    IsError |= item.IsError;

                    CaseCommandService.SetPollingDelay(PollingDelay);

                    if (worker != null)
                        worker.ReportProgress((int)(basePercentValue * (i + 1)), item);
                }
            }
            catch (Exception ex)
            {
                IsError = true;
                ErrorMessage = ex.Message;
            }
        }

        /// <summary>
        /// Writes the basic configuration: every command when writeAll, otherwise the selected ones
        /// </summary>
        public void ExecuteModuleConfigurableWriteCommand(BackgroundWorker worker, bool writeAll,
            int percentReference = 100, int basePercentValue = 0)
        {
            IsError = false;
            WriteCommands(worker, ConfigurableCommands.Where(cmd => writeAll || cmd.Select), percentReference, basePercentValue);
        }

        /// <summary>
        /// Writes the selected basic commands and, when EnableAdvanceConfigurationUpdate, the
        /// selected advance commands
        /// </summary>
        public void ExecuteBasicAndAdvanceWriteModuleConfigurableCommand(BackgroundWorker worker,
            int percentReference = 100, int basePercentValue = 0)
        {
            IsError = false;
            WriteCommands(worker, ConfigurableCommands.Where(cmd => cmd.Select), percentReference, basePercentValue);
            if (EnableAdvanceConfigurationUpdate)
                WriteCommands(worker, AdvanceConfigurableCommands.Where(cmd => cmd.Select), percentReference, basePercentValue);
        }

        /// <summary>
        /// Configuration file update: the selected basic commands, then, when
        /// EnableAdvanceConfigurationUpdate, the profile's advance commands in the profile's order
        /// </summary>
        public void ExecuteAutoWriteModuleConfigurableCommand(BackgroundWorker worker,
            int percentReference = 100, int basePercentValue = 0)
        {
            IsError = false;
            WriteCommands(worker, ConfigurableCommands.Where(cmd => cmd.Select), percentReference, basePercentValue);
            if (EnableAdvanceConfigurationUpdate && AdvanceConfigCommandListBaseOnProfile != null)
                WriteCommands(worker, AdvanceConfigCommandListBaseOnProfile, percentReference, basePercentValue);
        }

        /// <summary>
        /// As ExecuteAutoWriteModuleConfigurableCommand for a module of a case group. The group's
        /// registers (VREF trim, IREF trim, enable) stand for the module's 0x85, 0x86 and 0x84,
        /// so those are left out.
        /// </summary>
        public void ExecuteAutoWriteModuleConfigBelongsToGroup(BackgroundWorker worker,
            int percentReference = 100, int basePercentValue = 0)
        {
            IsError = false;
            WriteCommands(worker, ConfigurableCommands.Where(cmd => cmd.Select
                && ((byte)cmd.Register < 0x84 || (byte)cmd.Register > 0x86)), percentReference, basePercentValue);
            if (EnableAdvanceConfigurationUpdate && AdvanceConfigCommandListBaseOnProfile != null)
                WriteCommands(worker, AdvanceConfigCommandListBaseOnProfile, percentReference, basePercentValue);
        }

        private void WriteCommands(BackgroundWorker worker, IEnumerable<CommandSequence> commands,
            int percentReference, int basePercentValue)
        {
            try
            {
                List<CommandSequence> commandList = commands.ToList();
                double portionPercentValue = (double)percentReference / commandList.Count;

                for (int i = 0; i < commandList.Count; i++)
                {
                    if (IsAbort)
                    {
                        ErrorMessage = "Module Configurable Parameters Abort Detected";
                        break;
                    }

                    var item = commandList[i];
                    item.Address = DeviceAddress;
                    item.ExecuteWrite();
                    IsError |= item.IsError;

                    CaseCommandService.SetPollingDelay(PollingDelay);

                    if (worker != null)
                        worker.ReportProgress((int)(basePercentValue + (portionPercentValue * (i + 1))), item);

                    Console.WriteLine("Send Write Module Config Registers:" + item.RegisterHex
                        + "||" + item.Name + "||" + item.ActualData
                        + "||" + PollingDelay);
                }
            }
            catch (Exception ex)
            {
                IsError = true;
                ErrorMessage = ex.Message;
            }
        }

        /// <summary>
        /// Reads the module's firmware revision (low byte 38), as CaseCommandService.ReadFWVersionCommand
        /// does for the case
        /// </summary>
        public string ReadFWVersionCommand()
        {
            Command fwCommand = StaticCommands.First(cmd => (byte)cmd.Register == 38);
            ReadCommands(null, new[] { fwCommand });
            return IsError ? "00.00.00.00.00.00" : fwCommand.ActualData;
        }

        /// <summary>
        /// Module enable: bit 7 of the monitored register 0x84
        /// </summary>
        public void SetModuleEnable(bool enable)
        {
            CaseCommandService.SetPowerEnable(MonitoringCommands, (ushort)(moduleAddress << 8 | 0x84), DeviceAddress, enable);
        }

        #endregion

        #region Block read

        /// <summary>
        /// Reads the module's registers 0x00 to 0xF9, waiting delayMs after each block
        /// </summary>
        public void ExecuteStandardBlockData(int delayMs)
        {
            ReadBlockData(0x00, 2, delayMs);
        }

        /// <summary>
        /// Reads the module's monitoring and configuration registers 0x70 to 0xEC
        /// </summary>
        public void ExecuteMonitoringAndConfigBlockData()
        {
            ReadBlockData(0x70, 1, PollingDelay);
        }

        /// <summary>
        /// Reads blockCount blocks of 125 registers from the given low byte into the data server.
        /// A block that fails on the link is cleared in the store.
        /// </summary>
        private void ReadBlockData(byte startRegister, int blockCount, int delayMs)
        {
            const ushort baseRegisterCount = 125;

            DataCom.Initialized();
            IsConnected = DataCom.IsConnected;

            if (DataCom.IsConnected)
            {
                IsError = false;
                ErrorMessage = "";

                for (int i = 0; i < blockCount; i++)
                {
                    int offset = startRegister + (i * baseRegisterCount);

                    ushort[] blockData = modBus.ReadBlockRegisters(DeviceAddress,
                        (ushort)(moduleAddress << 8 | offset), baseRegisterCount);
                    CaseCommandService.SetPollingDelay(delayMs);

                    var dRead = modBus.SendMessagesString + " | " + modBus.ReadMessagesString;
                    ErrorMessage += (i > 0 ? Environment.NewLine : "") + dRead;
                    IsError |= DataCom.isError;
#if DEBUG
                    Console.WriteLine(dRead);
#endif

                    if (blockData.Length > 0)
                        Array.Copy(blockData, 0, dataServer.DataStorage, offset, blockData.Length);
                    else if (DataCom.isError)
                        Array.Clear(dataServer.DataStorage, offset, baseRegisterCount);
                }

                DataCom.Close();
            }
            else
            {
                IsError = true;
                ErrorMessage = DataCom.ErrorMsg;
                dataServer.DataStorage = new ushort[dataServer.DataStorage.Length];
            }
        }

        #endregion

        #region Update command data

        public void UpdateMonitoringCommand()
        {
            UpdateCommands(MonitoringCommands);
        }

        public void UpdateStaticCommand()
        {
            UpdateCommands(StaticCommands);
        }

        public void UpdateConfigurationCommand()
        {
            UpdateCommands(ConfigurableCommands);
        }

        public void UpdateAdvanceConfiguration()
        {
            UpdateCommands(AdvanceConfigurableCommands);
        }

        private void UpdateCommands(IEnumerable<Command> commands)
        {
            foreach (var item in commands)
            {
                item.Data = dataServer.GetDataBytes((byte)item.Register, item.DataSize);
            }
        }

        #endregion
    }
}
