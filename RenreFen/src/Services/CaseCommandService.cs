using CytaLio;
using CytaLio.ModbusProtocol;
using CytaLio.XDb;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;

using static RenreFen.Models.DeviceConfiguration;

namespace RenreFen.Services
{
    public class CaseCommandService
    {
        public List<CommandDataServer> CommandDataServers { get; set; } = new List<CommandDataServer>
        {
            new CommandDataServer(0x00,256),
            new CommandDataServer(0x01,256),
            new CommandDataServer(0x40,256),
            new CommandDataServer(0x21,256),
            new CommandDataServer(0x50,512),
        };

        public CaseCommandService(byte deviceAddress = 0xE0, int retryLimit = 10)
        {
            DeviceAddress = deviceAddress;
            ExtractMonitoringCommand();
            ExtractStaticCommand();
            ExtractConfigurableCommand();
            ExtractAdvanceConfigCommand();
            ExtractControlCommand();
            modBus.RetryLimit = retryLimit;
        }

        #region Object Properties

        /// <summary>
        /// Select Slave Addresss
        /// </summary>
        public byte DeviceAddress { get; set; }
        private static int pollingDelayLoLimit = 10;
        /// <summary>
        /// Get/Set Error property
        /// </summary>
        public bool IsError { get; set; }
        /// <summary>
        /// Get/Set Connected  property
        /// </summary>
        public bool IsConnected { get; set; }
        /// <summary>
        /// Get/Set Error message
        /// </summary>
        public string ErrorMessage { get; set; }
        /// <summary>
        /// Get/Set Abort Execution
        /// </summary>
        public bool IsAbort { get; set; }
        /// <summary>
        /// Get set polled execution
        /// </summary>
        public bool IsPolled { get; set; }
        /// <summary>
        /// Polling delay in milliseconds after write and read command execution
        /// </summary>
        public int PollingDelay { get; set; }
        public static CaseStandardModel ActiveCaseModel { get; set; }
        public static ModuleState ActiveModuleState { get; set; }

        #endregion

        #region Available routines
        private ModBusInterface modBus = new ModBusInterface();

        public List<CommandSequence> MonitoringCommands { get; set; }
        public List<Command> StaticCommands { get; set; }
        public List<CommandSequence> ConfigurableCommands { get; set; }
        public List<CommandSequence> ControlCommands { get; set; }
        public List<CommandSequence> AdvanceConfigurableCommands { get; set; }
        public List<CommandSequence> BlackboxCommands { get; set; }
        public bool IsConfigurationExecutionComplete { get; set; }
        public bool EnableAdvanceConfigurationUpdate { get; set; }
        public bool IsStaticInfoUpdated { get; set; }
        public bool IsConfigDataUpdated { get; set; }

        public bool[] ActiveModuleGroup { get; set; }
        public bool[] SelectedModuleFromGroup { get; set; }
        public int[] ModuleAssignedGroup { get; set; }

        /// <summary>
        /// Set a delay beteen polled read and write routines
        /// </summary>
        /// <param name="pollingDelay"></param>
        internal static void SetPollingDelay(int pollingDelay)
        {
            if (!DataCom.isError)
            {
                if (pollingDelay < pollingDelayLoLimit)
                    Thread.Sleep(pollingDelayLoLimit);
                else
                    Thread.Sleep(pollingDelay);
            }
            else
            {
                Thread.Sleep(pollingDelayLoLimit);
            }
        }

        /// <summary>
        /// Execute commands with background worker parameters
        /// </summary>
        /// <param name="worker">Background worker</param>
        public void ExecuteCommand(BackgroundWorker worker, bool isExecuteAll = true)
        {
            try
            {
                IsError = false;
                if (MonitoringCommands != null)
                {
                    int cmdLength = MonitoringCommands.Count(); //calculate base on 100
                    int rItems = 0;
                    int percentComplete = 0;
                    double basePercentValue = 100d / cmdLength;
                    foreach (var item in MonitoringCommands)
                    {
                        bool proceed = true;
                        var cmd = item;
                        cmd.Address = DeviceAddress;

                        if (IsAbort)
                        {
                            ErrorMessage = "Case Input Parameters Abort Detected";
                            break;
                        }

                        rItems++;

                        if (!isExecuteAll)
                        {
                            if (!item.Select)
                            {
                                proceed = false;
                            }
                        }

                        if (proceed)
                        {
                            item.ExecuteRead();
                            IsError = item.IsError;

                            SetPollingDelay(PollingDelay);

                            percentComplete = (int)(basePercentValue * rItems);
                            if (worker != null)
                                worker.ReportProgress(percentComplete, item);
#if DEBUG
                            Console.WriteLine("Executing:" + cmd.RegisterHex + "||" + cmd.Name);
#endif
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                IsError = true;
                ErrorMessage = ex.Message;
            }
        }

        public void ExecuteStaticCommand(BackgroundWorker worker)
        {
            try
            {
                IsError = false;
                if (StaticCommands != null)
                {
                    int cmdLength = StaticCommands.Count(); //calculate base on 100
                    int rItems = 0;
                    int percentComplete = 0;
                    double basePercentValue = 100d / cmdLength;
                    foreach (var item in StaticCommands)
                    {
                        var cmd = item;
                        cmd.Address = DeviceAddress;

                        if (IsAbort)
                        {
                            ErrorMessage = "Case Input Parameters Abort Detected";
                            break;
                        }

                        rItems++;

                        item.ExecuteRead();
                        IsError = item.IsError;

                        SetPollingDelay(PollingDelay);

                        percentComplete = (int)(basePercentValue * rItems);
                        if (worker != null)
                            worker.ReportProgress(percentComplete, item);
                    }
                }
            }
            catch (Exception ex)
            {
                IsError = true;
                ErrorMessage = ex.Message;
            }
        }

        #region Advance Configuration Execute Methods
        /// <summary>
        /// Execute a write advance configuration type command routine with a background worker
        /// </summary>
        /// <param name="worker">Background worker</param>
        public void ExecuteCaseAdvanceConfigurableWriteCommand(BackgroundWorker worker,
            bool writeAll = true, int percentReference = 100, int basePercentValue = 0)
        {
            try
            {
                IsError = false;
                if (AdvanceConfigurableCommands != null)
                {
                    int cmdLength = AdvanceConfigurableCommands.Count(); //calculate base on 100
                    int rItems = 0;
                    int percentComplete = 0;
                    double portionPercentValue = (double)percentReference / cmdLength;

                    foreach (var item in AdvanceConfigurableCommands)
                    {
                        bool proceed = false;
                        var cmd = item;

                        if (IsAbort)
                        {
                            ErrorMessage = "Case Configurable Parameters Abort Detected";
                            break;
                        }

                        rItems++;

                        if (writeAll)
                        {
                            proceed = true;
                        }
                        else
                        {
                            if (item.Select)
                                proceed = true;
                        }

                        percentComplete = (int)(basePercentValue + (portionPercentValue * rItems));

                        if (proceed)
                        {
                            cmd.Address = DeviceAddress;
                            cmd.ExecuteWrite();
                            IsError = cmd.IsError;

                            SetPollingDelay(PollingDelay);

                            if (worker != null)
                                worker.ReportProgress(percentComplete, item);

                            Console.WriteLine("Send Write Advance Config Registers:" + item.RegisterHex
                                + "||" + item.Name + "||" + item.ActualData
                                + "||" + PollingDelay);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                IsError = true;
                ErrorMessage = ex.Message;
            }

        }


        /// <summary>
        /// Execute a write advance configuration type command routine with a background worker
        /// </summary>
        /// <param name="worker">Background worker</param>
        public void ExecuteCaseAutoAdvanceConfigurableWriteCommand(BackgroundWorker worker,
            bool writeAll = true, int percentReference = 100, int basePercentValue = 0)
        {
            try
            {
                IsError = false;
                if (AdvanceConfigurableCommands != null)
                {
                    int cmdLength = AdvanceConfigurableCommands.Count(); //calculate base on 100
                    int rItems = 0;
                    int percentComplete = 0;
                    double portionPercentValue = (double)percentReference / cmdLength;

                    foreach (var item in AdvanceConfigurableCommands)
                    {
                        bool proceed = false;
                        var cmd = item;

                        if (IsAbort)
                        {
                            ErrorMessage = "Case Configurable Parameters Abort Detected";
                            break;
                        }

                        rItems++;

                        if (writeAll)
                        {
                            proceed = true;
                        }
                        else
                        {
                            if (item.Select)
                                proceed = true;
                        }

                        percentComplete = (int)(basePercentValue + (portionPercentValue * rItems));

                        if (proceed)
                        {
                            cmd.Address = DeviceAddress;
                            cmd.ExecuteWrite();
                            IsError = cmd.IsError;

                            SetPollingDelay(PollingDelay);

                            if (worker != null)
                                worker.ReportProgress(percentComplete, item);

#if DEBUG
                            Console.WriteLine("Send Write Advance Config Registers:" + item.RegisterHex
                                + "||" + item.Name + "||" + item.ActualData
                                + "||" + PollingDelay);
#endif
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                IsError = true;
                ErrorMessage = ex.Message;
            }

        }
        #endregion

        #region Basic Configuration Execute Methods
        /// <summary>
        /// Execute a write configuration type command routine with a background worker
        /// </summary>
        /// <param name="worker">Background worker</param>
        public void ExecuteCaseConfigurableWriteCommand(BackgroundWorker worker,
            bool writeAll = true, int percentReference = 100, int basePercentValue = 0)
        {
            try
            {
                IsError = false;
                if (ConfigurableCommands != null)
                {
                    int cmdLength = ConfigurableCommands.Count(); //calculate base on 100
                    int rItems = 0;
                    int percentComplete = 0;
                    double basePercentCountValue = (double)percentReference / cmdLength;

                    foreach (var item in ConfigurableCommands)
                    {
                        bool proceed = false;
                        var cmd = item;

                        if (IsAbort)
                        {
                            ErrorMessage = "Case Configurable Parameters Abort Detected";
                            break;
                        }

                        rItems++;

                        if (writeAll)
                        {
                            proceed = true;
                        }
                        else
                        {
                            if (item.Select)
                                proceed = true;
                        }

                        percentComplete = (int)(basePercentValue + (basePercentCountValue * rItems));

                        if (proceed)
                        {
                            cmd.Address = DeviceAddress;
                            cmd.ExecuteWrite();
                            IsError = cmd.IsError;

                            SetPollingDelay(PollingDelay);

                            if (worker != null)
                                worker.ReportProgress(percentComplete, item);

                            Console.WriteLine("Send Write Basic Config Registers:" + item.RegisterHex
                                + "||" + item.Name + "||" + item.ActualData
                                + "||" + PollingDelay);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                IsError = true;
                ErrorMessage = ex.Message;
            }

        }

        /// <summary>
        /// Auto write configuration
        /// </summary>
        /// <param name="worker"></param>
        /// <param name="writeAll"></param>
        /// <param name="percentReference"></param>
        /// <param name="basePercentValue"></param>
        public void ExecuteAutoCaseBasicConfigurableWriteCommand(BackgroundWorker worker,
            bool writeAll = true, int percentReference = 100, int basePercentValue = 0)
        {
            try
            {
                IsError = false;
                if (ConfigurableCommands != null)
                {
                    int cmdLength = ConfigurableCommands.Count(); //calculate base on 100
                    int rItems = 0;
                    int percentComplete = 0;
                    double basePercentCountValue = (double)percentReference / cmdLength;
                    //optimized the list base on the command
                    foreach (var item in ConfigurableCommands)
                    {
                        if (item.Register != 0xAA && item.Register != 0xAB && item.Register < 0x2000)
                        {
                            bool proceed = false;
                            var cmd = item;

                            if (IsAbort)
                            {
                                ErrorMessage = "Case Configurable Parameters Abort Detected";
                                break;
                            }

                            rItems++;

                            if (writeAll)
                            {
                                proceed = true;
                            }
                            else
                            {
                                if (item.Select)
                                    proceed = true;
                            }

                            percentComplete = (int)(basePercentValue + (basePercentCountValue * rItems));

                            if (proceed)
                            {
                                cmd.Address = DeviceAddress;
                                cmd.ExecuteWrite();
                                IsError = cmd.IsError;

                                SetPollingDelay(PollingDelay);

                                if (worker != null)
                                    worker.ReportProgress(percentComplete, item);

                                Console.WriteLine("Send Write Basic Config Registers:" + item.RegisterHex
                                    + "||" + item.Name + "||" + item.ActualData
                                    + "||" + PollingDelay);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                IsError = true;
                ErrorMessage = ex.Message;
            }

        }

        public string ReadFWVersionCommand()
        {
            string result = "00.00.00.00.00.00";

            try
            {
                IsError = false;
                if (StaticCommands != null)
                {
                    var fwCommand = StaticCommands.Where(cmd => cmd.Register == 38); //generate case register query
                    if (fwCommand != null)
                    {
                        Command item = fwCommand.First();
                        if (item != null)
                        {
                            item.Address = DeviceAddress;
                            item.ExecuteRead();
                            IsError = item.IsError;

                            if (!IsError)
                                result = item.ActualData;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                IsError = true;
                ErrorMessage = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Should be executed before writting any configuration to case register group
        /// </summary>
        /// <param name="enable"></param>
        public void SetModuleGroupEnable(bool enable)
        {
            try
            {
                IsError = false;
                if (ConfigurableCommands != null)
                {

                    ushort[] moduleGroupList = { 0x2102, 0x2112, 0x2122, 0x2132, 0x2142, 0x2152, 0x2162, 0x2172 };

                    if (ActiveModuleGroup != null)
                    {
                        if (ActiveModuleGroup.Length >= 8)
                        {
                            for (int i = 0; i < ActiveModuleGroup.Length; i++)
                            {
                                var isGroupActive = ActiveModuleGroup[i];

                                if (isGroupActive)
                                {
                                    ushort moduleGroupRegister = moduleGroupList[i];
                                    var moduleCommand = ConfigurableCommands.Where(grpCmd => grpCmd.Register == moduleGroupRegister);
                                    if (moduleCommand != null)
                                    {
                                        CommandSequence moduleCommandItem = moduleCommand.First();
                                        CommandSequence item = XMLSerializer.CreateObjectDeepCopy(moduleCommandItem);
                                        if (item != null)
                                        {
                                            item.Address = DeviceAddress;
                                            if (enable)
                                                item.Data[1] = 0x80;
                                            else
                                                item.Data[1] = 0x00;

                                            item.ExecuteWrite();
                                            IsError = item.IsError;

                                            SetPollingDelay(PollingDelay);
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
                IsError = true;
                ErrorMessage = ex.Message;
            }
        }
        public void ExecuteAutoGroupConfigurableWriteCommand(BackgroundWorker worker,
    bool writeAll = true, int percentReference = 100, int basePercentValue = 0)
        {
            try
            {
                IsError = false;
                if (ConfigurableCommands != null)
                {
                    int cmdLength = ConfigurableCommands.Count(); //calculate base on 100
                    int rItems = 0;
                    int percentComplete = 0;
                    double basePercentCountValue = (double)percentReference / cmdLength;
                    //optimized the list base on the command
                    foreach (var item in ConfigurableCommands)
                    {
                        if (item.Register != 0xAA && item.Register != 0xAB)
                        {
                            if (item.Register >= 0x2100 && item.Register <= 0x2172)
                            {
                                bool writeCommand = false;
                                var cmd = item;

                                if (IsAbort)
                                {
                                    ErrorMessage = "Case Configurable Parameters Abort Detected";
                                    break;
                                }

                                rItems++;

                                if (writeAll)
                                {
                                    if (ActiveModuleGroup != null)
                                    {
                                        if (item.Register >= 0x2100 && item.Register <= 0x2102 && ActiveModuleGroup[0])
                                            writeCommand = true;
                                        else if (item.Register >= 0x2110 && item.Register <= 0x2112 && ActiveModuleGroup[1])
                                            writeCommand = true;
                                        else if (item.Register >= 0x2120 && item.Register <= 0x2122 && ActiveModuleGroup[2])
                                            writeCommand = true;
                                        else if (item.Register >= 0x2130 && item.Register <= 0x2132 && ActiveModuleGroup[3])
                                            writeCommand = true;
                                        else if (item.Register >= 0x2140 && item.Register <= 0x2142 && ActiveModuleGroup[4])
                                            writeCommand = true;
                                        else if (item.Register >= 0x2150 && item.Register <= 0x2152 && ActiveModuleGroup[5])
                                            writeCommand = true;
                                        else if (item.Register >= 0x2160 && item.Register <= 0x2162 && ActiveModuleGroup[6])
                                            writeCommand = true;
                                        else if (item.Register >= 0x2170 && item.Register <= 0x2172 && ActiveModuleGroup[7])
                                            writeCommand = true;
                                        else
                                            writeCommand = false;
                                    }
                                }
                                else
                                {
                                    if (item.Select)
                                        writeCommand = true;
                                }

                                percentComplete = (int)(basePercentValue + (basePercentCountValue * rItems));

                                if (writeCommand)
                                {
                                    cmd.Address = DeviceAddress;
                                    cmd.ExecuteWrite();
                                    IsError = cmd.IsError;

                                    SetPollingDelay(PollingDelay);

                                    if (worker != null)
                                        worker.ReportProgress(percentComplete, item);

                                    Console.WriteLine("Send Write Basic Config Registers:" + item.RegisterHex
                                        + "||" + item.Name + "||" + item.ActualData
                                        + "||" + PollingDelay);
                                }

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                IsError = true;
                ErrorMessage = ex.Message;
            }

        }
        /// <summary>
        /// Execute a configuration type command routine with a background worker
        /// </summary>
        /// <param name="worker">Background worker</param>
        public void ExecuteConfigurableCommand(BackgroundWorker worker, int percentReference = 100, int basePercentValue = 0)
        {
            try
            {
                IsError = false;
                if (ConfigurableCommands != null)
                {
                    int cmdLength = ConfigurableCommands.Count(); //calculate base on 100
                    int rItems = 0;
                    int percentComplete = 0;
                    double changePercentValue = (double)percentReference / cmdLength;

                    foreach (var item in ConfigurableCommands)
                    {
                        var cmd = item;
                        cmd.Address = DeviceAddress;

                        if (IsAbort)
                        {
                            ErrorMessage = "Case Input Parameters Abort Detected";
                            break;
                        }

                        rItems++;

                        item.ExecuteRead();
                        IsError = cmd.IsError;

                        SetPollingDelay(PollingDelay);

                        percentComplete = (int)(basePercentValue + (changePercentValue * rItems));
                        if (worker != null)
                            worker.ReportProgress(percentComplete, item);
                    }
                }
            }
            catch (Exception ex)
            {
                IsError = true;
                ErrorMessage = ex.Message;
            }
        }
        #endregion

        /// <summary>
        /// Execute the save commandd and set the status output notification
        /// </summary>
        /// <returns></returns>
        public string ExecuteSaveCommand()
        {
            string output = "";
            try
            {
                IsError = false;
                if (ControlCommands != null)
                {
                    foreach (var item in ControlCommands)
                    {
                        var cmd = item;

                        if (item.Register == 0x8A)
                        {
                            cmd.Address = DeviceAddress;

                            if (IsAbort)
                            {
                                ErrorMessage = "Case Input Parameters Abort Detected";
                                break;
                            }

                            if (item.Data.Length >= 2)
                            {
                                item.Data[1] = 0x01;
                            }

                            item.ExecuteWrite();
                            IsError = item.IsError;
                            IsConnected = DataCom.IsConnected;

                            if (!IsError)
                                output = string.Format("[{0}] EXECUTE {1} {2}", item.RegisterHex, item.Name, "SUCCESSFUL");
                            else
                                output = string.Format("[{0}] EXECUTE {1} {2}", item.RegisterHex, item.Name, "FAILED");

                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                IsError = true;
                ErrorMessage = ex.Message;
                output = "ERROR: EXECUTE SAVE COMMAND FAILED. " + ErrorMessage;
            }
            finally
            {
            }

            return output;
        }
        /// <summary>
        /// Execute a advance configuration type command routine with a background worker
        /// </summary>
        /// <param name="worker">Background worker</param>
        public void ExecuteAdvanceConfigurableCommand(BackgroundWorker worker, int percentReference = 100, int basePercentValue = 0)
        {
            try
            {
                IsError = false;
                if (AdvanceConfigurableCommands != null)
                {
                    int cmdLength = AdvanceConfigurableCommands.Count(); //calculate base on 100
                    int rItems = 0;
                    int percentComplete = 0;
                    double changePercentValue = (double)percentReference / cmdLength;

                    foreach (var item in AdvanceConfigurableCommands)
                    {
                        var cmd = item;
                        cmd.Address = DeviceAddress;

                        if (IsAbort)
                        {
                            ErrorMessage = "Case Input Parameters Abort Detected";
                            break;
                        }

                        rItems++;

                        item.ExecuteRead();
                        IsError = cmd.IsError;

                        SetPollingDelay(PollingDelay);

                        percentComplete = (int)(basePercentValue + (changePercentValue * rItems));
                        if (worker != null)
                            worker.ReportProgress(percentComplete, item);
                    }
                }
            }
            catch (Exception ex)
            {
                IsError = true;
                ErrorMessage = ex.Message;
            }
        }

        #region Extraction methods
        /// <summary>
        /// Extract the data monitoring command sequence
        /// </summary>
        public void ExtractMonitoringCommand()
        {
            MonitoringCommands = CommandGenerator.GetCaseCommandSequence(Command.CommandServicesCategory.monitoring);
        }
        /// <summary>
        /// Extract the static command sequence
        /// </summary>
        public void ExtractStaticCommand()
        {
            StaticCommands = CommandGenerator.GetCaseCommands(Command.CommandServicesCategory.staticinfo);
        }
        /// <summary>
        /// Extract the configurable command sequence
        /// </summary>
        public void ExtractConfigurableCommand()
        {
            try
            {
                ConfigurableCommands = CommandGenerator.GetCaseCommandSequence(Command.CommandServicesCategory.configurable);
            }
            catch (Exception ex)
            {
                throw (ex);
            }

        }
        /// <summary>
        /// Extract the control command sequence
        /// </summary>
        public void ExtractControlCommand()
        {
            try
            {
                ControlCommands = CommandGenerator.GetCaseCommandSequence(Command.CommandServicesCategory.controls);
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }
        /// <summary>
        /// Extract the advance configuration command sequence
        /// </summary>
        public void ExtractAdvanceConfigCommand()
        {
            try
            {
                AdvanceConfigurableCommands = CommandGenerator.GetCaseCommandSequence(Command.CommandServicesCategory.advanceConfig);
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }
        /// <summary>
        /// Extract the blackbox command sequence
        /// </summary>
        public void ExtractBlackboxCommand(bool[] moduleDetected, bool[] dualOutputModuleDetected = null)
        {
            try
            {
                BlackboxCommands = new List<CommandSequence>();

                var baseBlackboxCommand = CommandGenerator.GetBlackboxCommandSequence();
                
                //Add blackbox case command
                var blackboxCaseCommand = baseBlackboxCommand.Where(baseCommand
                    => baseCommand.GroupCategory.ToUpper() == "CASE");
                BlackboxCommands.AddRange(blackboxCaseCommand);

                //Add blackbox module command
                var blackboxModuleCommand = baseBlackboxCommand.Where(baseCommand
                    => baseCommand.GroupCategory.ToUpper() == "MODULE");

                if (blackboxModuleCommand != null)
                {
                    BlackboxCommands.AddRange(GenerateBlackboxDualOutputModuleCommands(
                        moduleDetected, dualOutputModuleDetected,
                        blackboxModuleCommand.ToList(), blackboxModuleCommand.ToList()[0].Register));
                }
                
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        
        private List<CommandSequence> GenerateBlackboxModuleCommands(bool[] activeModules, List<CommandSequence> baseModuleBlackBoxCommands, ushort startRegister = 0x502A)
        {
            List<CommandSequence> genModuleBbCmds = new List<CommandSequence>();

            try
            {
                if (baseModuleBlackBoxCommands != null)
                {
                    if (baseModuleBlackBoxCommands.Count > 0)
                    {
                        if (activeModules != null)
                        {
                            if (activeModules.Length >= Device.MaxModule)
                            {
                                ushort moduleStartAddress = startRegister;
                                for (int i = 0; i < activeModules.Length; i++)
                                {
                                    if (activeModules[i])
                                    {
                                        foreach (var baseCommand in baseModuleBlackBoxCommands)
                                        {
                                            if (baseCommand != null)
                                            {
                                                //Generate new command based on base command
                                                var newCmd = XMLSerializer.CreateObjectDeepCopy(baseCommand);

                                                newCmd.Register = moduleStartAddress;
                                                newCmd.GroupCategory = "MODULE" + (i + 1);
                                                newCmd.Name = newCmd.Name.Replace("MODULE", newCmd.GroupCategory);

                                                genModuleBbCmds.Add(newCmd);

                                                Console.WriteLine(string.Format(
                                                    "Old Command {0}:{1} to {2}:{3}", 
                                                    baseCommand.RegisterHex, baseCommand.Name,
                                                    newCmd.RegisterHex, newCmd.Name));
                                                moduleStartAddress++;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        moduleStartAddress = (ushort)(moduleStartAddress + baseModuleBlackBoxCommands.Count);
                                    }
                                }
                            }
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                throw (ex);
            }

            return genModuleBbCmds;
        }

        private List<CommandSequence> GenerateBlackboxDualOutputModuleCommands(bool[] activeModules, bool[] dualOutputActiveModules, 
            List<CommandSequence> baseModuleBlackBoxCommands, ushort startRegister = 0x502A)
        {
            List<CommandSequence> genModuleBbCmds = new List<CommandSequence>();

            try
            {
                if (baseModuleBlackBoxCommands != null)
                {
                    if (baseModuleBlackBoxCommands.Count > 0)
                    {
                        if (activeModules != null)
                        {
                            if (activeModules.Length >= Device.MaxModule)
                            {
                                ushort moduleStartAddress = startRegister;
                                for (int i = 0; i < activeModules.Length; i++)
                                {
                                    if (activeModules[i])
                                    {
                                        foreach (var baseCommand in baseModuleBlackBoxCommands)
                                        {
                                            if (baseCommand != null)
                                            {
                                                //Generate new command based on base command
                                                var newCmd = XMLSerializer.CreateObjectDeepCopy(baseCommand);

                                                newCmd.Register = moduleStartAddress;
                                                newCmd.GroupCategory = "MODULE" + (i + 1);
                                                newCmd.Name = newCmd.Name.Replace("MODULE", newCmd.GroupCategory);

                                                genModuleBbCmds.Add(newCmd);

                                                Console.WriteLine(string.Format(
                                                    "Old Command {0}:{1} to {2}:{3}",
                                                    baseCommand.RegisterHex, baseCommand.Name,
                                                    newCmd.RegisterHex, newCmd.Name));
                                                moduleStartAddress++;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        moduleStartAddress = (ushort)(moduleStartAddress + baseModuleBlackBoxCommands.Count);
                                    }
                                }
                            }
                        }

                        if (dualOutputActiveModules != null)
                        {
                            if (dualOutputActiveModules.Length >= Device.MaxModule)
                            {
                                ushort moduleStartAddress = startRegister;
                                for (int i = 0; i < dualOutputActiveModules.Length; i++)
                                {
                                    if (dualOutputActiveModules[i])
                                    {
                                        foreach (var baseCommand in baseModuleBlackBoxCommands)
                                        {
                                            if (baseCommand != null)
                                            {
                                                //Generate new command based on base command
                                                var newCmd = XMLSerializer.CreateObjectDeepCopy(baseCommand);

                                                newCmd.Register = moduleStartAddress;
                                                newCmd.GroupCategory = "MODULE" + (i + 1) + "_SLAVE";
                                                newCmd.Name = newCmd.Name.Replace("MODULE", newCmd.GroupCategory);

                                                genModuleBbCmds.Add(newCmd);

                                                Console.WriteLine(string.Format(
                                                    "Old Command {0}:{1} to {2}:{3}",
                                                    baseCommand.RegisterHex, baseCommand.Name,
                                                    newCmd.RegisterHex, newCmd.Name));
                                                moduleStartAddress++;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        moduleStartAddress = (ushort)(moduleStartAddress + baseModuleBlackBoxCommands.Count);
                                    }
                                }
                            }
                        }


                    }
                }

            }
            catch (Exception ex)
            {
                throw (ex);
            }

            return genModuleBbCmds;
        }
        #endregion

        /// <summary>
        /// main powwer
        /// </summary>
        public void SetMainPowerEnable(bool enable)
        {
            SetPowerEnable(ControlCommands, 0x84, DeviceAddress, enable);
        }

        /// <summary>
        /// Sets bit 7 of the bitmapped command at the given register and writes it when the bit
        /// changes; a module's enable register uses it too.
        /// </summary>
        internal static void SetPowerEnable(List<CommandSequence> commands, ushort register, byte address, bool enable)
        {
            try
            {
                for (int i = 0; i < commands.Count; i++)
                {
                    var tempItem = commands[i];

                    tempItem.Address = address;
                    
                    if (tempItem != null)
                    {
                        if (tempItem.Register == register)
                        {
                            StatusRegister bitmapRegister
                                = (StatusRegister)tempItem.DataFormat;

                            bitmapRegister.UpdateCommandRegister(tempItem.Data);

                            Bitmapped enableBit = bitmapRegister.BitmapRegisters[7]; //MSB Bit

                            if (enableBit != null)
                            {
                                if (enableBit.State != enable)
                                {
                                    enableBit.State = enable;

                                    tempItem.Data = bitmapRegister.GetBitmapValue();

                                    tempItem.ExecuteWrite();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        /// <summary>
        /// Set the initial black box page
        /// </summary>
        /// <param name="page"></param>
        public void SetBlackboxPage(int page)
        {
            try
            {
                ushort register = 0x01EF;

                var matchItem = ControlCommands.Where(cmd => cmd.Register == register);

                if (matchItem != null)
                {
                    var mItem = matchItem.First();
                    mItem.Address = DeviceAddress;

                    if (mItem != null)
                    {
                        mItem.ActualData = page.ToString();
                        mItem.ExecuteWrite();
                    }
                }
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        public void SetBlackboxPageReset()
        {
            try
            {
                ushort register = 0x01EE;

                var matchItem = ControlCommands.Where(cmd => cmd.Register == register);

                if (matchItem != null)
                {
                    var mItem = matchItem.First();
                    mItem.Address = DeviceAddress;

                    if (mItem != null)
                    {
                        if (mItem.Data != null)
                        {
                            if (mItem.Data.Length >= 2)
                            {
                                mItem.Data[1] = 0x01;
                            }
                        }

                        mItem.ExecuteWrite();
                    }
                }
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }
        #endregion

        #region Command Collection Operation
        /// <summary>
        /// Execute the configuration read data block
        /// </summary>
        public void ExecuteStandardBlockData()
        {
            try
            {
                List<ushort> tempStorage = new List<ushort>();
                string errorReadMsg = "";

                if (modBus != null)
                {
                    DataCom.Initialized();
                    IsConnected = DataCom.IsConnected;

                    if (DataCom.IsConnected)
                    {
                        try
                        {
                            ushort baseRegisterCount = 125;
                            ushort startRegister = 0x0000;
                            var readData = "";

                            for (int i = 0, j = 2; j > 0; j--, i++)
                            {
                                //test start address
                                ushort testAddress = (ushort)(i * baseRegisterCount);
                                if (testAddress + baseRegisterCount < 255)
                                {
                                    startRegister = testAddress;
                                }
                                else
                                {
                                    startRegister = (ushort)(startRegister + baseRegisterCount);
                                    baseRegisterCount = (ushort)(256 - startRegister);
                                }

                                ushort[] blockData = modBus.ReadBlockRegisters(
                                    DeviceAddress,
                                    startRegister, baseRegisterCount);

                                if (!DataCom.isError)
                                    SetPollingDelay(500);
                                else
                                    SetPollingDelay(50);


                                var dRead = modBus.SendMessagesString + " | " + modBus.ReadMessagesString;

                                if (i < (j - 1))
                                    readData += dRead + Environment.NewLine;
                                else
                                    readData += dRead;

                                tempStorage.AddRange(blockData);

                                IsError = DataCom.isError;

#if DEBUG
                                Console.WriteLine(dRead);
#endif
                            }

                            ErrorMessage = readData;

                            if (tempStorage.Count <= 0)
                            {
                                if (DataCom.isError)
                                {
                                    errorReadMsg = DataCom.ErrorMsg;

                                    if (CommandDataServers != null)
                                    {
                                        if (CommandDataServers.Count >= 1)
                                        {
                                            var dataServer = CommandDataServers[0];

                                            if (dataServer.DataStorage.Length >= 0xFF)
                                            {
                                                //reset all data on this channel
                                                dataServer.DataStorage = new ushort[dataServer.DataStorage.Length];
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    errorReadMsg = modBus.modbusStatus;
                                }
                                // The caller gets the reason the read failed.
                                ErrorMessage = errorReadMsg;
                            }
                            else
                            {
                                if (CommandDataServers != null)
                                {
                                    if (CommandDataServers.Count >= 1)
                                    {
                                        var dataServer = CommandDataServers[0];

                                        if (dataServer.DataStorage.Length >= 0xFF)
                                        {
                                            //transfer to the new storage
                                            for (int i = 0; i < tempStorage.Count; i++)
                                            {
                                                dataServer.DataStorage[i] = tempStorage[i];
                                            }
                                        }
                                    }
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            DataCom.Close();
                            throw (ex);
                        }

                        DataCom.Close();
                    }
                    else
                    {
                        IsError = true;
                        ErrorMessage = DataCom.ErrorMsg;

                        if (CommandDataServers != null)
                        {
                            if (CommandDataServers.Count >= 1)
                            {
                                CommandDataServers[0].DataStorage = new ushort[0xFF];
                            }
                        }
                    }
                }
                else
                {
                    IsError = true;
                    errorReadMsg = "Modbus Class Interface is null";
                }
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }


        /// <summary>
        /// Execute the configuration read data block
        /// </summary>
        public void ExecuteMonitoringAndConfigBlockData()
        {
            try
            {
                List<ushort> tempStorage = new List<ushort>();
                string errorReadMsg = "";

                if (modBus != null)
                {
                    DataCom.Initialized();
                    IsConnected = DataCom.IsConnected;

                    if (DataCom.IsConnected)
                    {
                        try
                        {
                            ushort baseRegisterCount = 125;
                            ushort startRegister = 0x0070;

                            ushort[] blockData = modBus.ReadBlockRegisters(
                            DeviceAddress, startRegister, baseRegisterCount);
                            SetPollingDelay(PollingDelay);
                            var dRead = modBus.SendMessagesString + " | " + modBus.ReadMessagesString;
                            tempStorage.AddRange(blockData);

                            IsError = DataCom.isError;
#if DEBUG
                            Console.WriteLine(dRead);
#endif

                            ErrorMessage = dRead;
                            if (tempStorage.Count <= 0)
                            {
                                if (DataCom.isError)
                                {
                                    errorReadMsg = DataCom.ErrorMsg;
                                    if (CommandDataServers != null)
                                    {
                                        if (CommandDataServers.Count >= 1)
                                        {
                                            var dataServer = CommandDataServers[0];

                                            if (dataServer.DataStorage.Length >= 0xFF)
                                            {
                                                //reset all data on this channel
                                                dataServer.DataStorage = new ushort[dataServer.DataStorage.Length];
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    errorReadMsg = modBus.modbusStatus;
                                }
                                // The caller gets the reason the read failed.
                                ErrorMessage = errorReadMsg;
                            }
                            else
                            {
                                if (CommandDataServers != null)
                                {
                                    if (CommandDataServers.Count >= 1)
                                    {
                                        var dataServer = CommandDataServers[0];

                                        if (dataServer.DataStorage.Length >= 0xFF)
                                        {
                                            //transfer to the new storage
                                            for (int i = 0; i < tempStorage.Count; i++)
                                            {
                                                dataServer.DataStorage[i + startRegister] = tempStorage[i];
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            DataCom.Close();
                            throw (ex);
                        }

                        DataCom.Close();
                    }
                    else
                    {
                        IsError = true;
                        ErrorMessage = DataCom.ErrorMsg;

                        if (CommandDataServers != null)
                        {
                            if (CommandDataServers.Count >= 1)
                            {
                                CommandDataServers[0].DataStorage = new ushort[0xFF];
                            }
                        }
                    }
                }
                else
                {
                    IsError = true;
                    errorReadMsg = "Modbus Class Interface is null";
                }

            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        /// <summary>
        /// Execute the configuration read data block
        /// </summary>
        public void ExecuteAdditionalCaseBlockData()
        {
            try
            {
                List<ushort> tempStorage = new List<ushort>();
                string errorReadMsg = "";

                if (modBus != null)
                {
                    DataCom.Initialized();
                    IsConnected = DataCom.IsConnected;

                    if (IsConnected)
                    {
                        try
                        {
                            ushort baseRegisterCount = 125;
                            ushort startRegister = 0x0100;
                            var readData = "";

                            for (int i = 0, j = 2; j > 0; j--, i++)
                            {
                                //test start address
                                ushort testAddress = (ushort)(0x0100 + ((ushort)(i * baseRegisterCount)));
                                if (testAddress + baseRegisterCount < 511)
                                {
                                    startRegister = testAddress;
                                }
                                else
                                {
                                    startRegister = (ushort)(startRegister + baseRegisterCount);
                                    baseRegisterCount = (ushort)(512 - startRegister);
                                }

                                ushort[] blockData = modBus.ReadBlockRegisters(
                                    DeviceAddress,
                                    startRegister, baseRegisterCount);

                                var dRead = modBus.SendMessagesString + " | " + modBus.ReadMessagesString;

                                if (i < (j - 1))
                                    readData += dRead + Environment.NewLine;
                                else
                                    readData += dRead;

                                SetPollingDelay(PollingDelay);

                                tempStorage.AddRange(blockData);
                                IsError = DataCom.isError;
#if DEBUG
                                Console.WriteLine(dRead);
#endif
                            }

                            ErrorMessage = readData;

                            if (tempStorage.Count <= 0)
                            {
                                if (DataCom.isError)
                                {
                                    errorReadMsg = DataCom.ErrorMsg;

                                    if (CommandDataServers != null)
                                    {
                                        if (CommandDataServers.Count >= 1)
                                        {
                                            var dataServer = CommandDataServers[1];

                                            if (dataServer.DataStorage.Length >= 0xFF)
                                            {
                                                //reset all data on this channel
                                                dataServer.DataStorage = new ushort[dataServer.DataStorage.Length];
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    errorReadMsg = modBus.modbusStatus;
                                }
                                // The caller gets the reason the read failed.
                                ErrorMessage = errorReadMsg;
                            }
                            else
                            {
                                if (CommandDataServers != null)
                                {
                                    if (CommandDataServers.Count >= 1)
                                    {
                                        var dataServer = CommandDataServers[1];

                                        if (dataServer.DataStorage.Length >= 0xFF)
                                        {
                                            //transfer to the new storage
                                            for (int i = 0; i < tempStorage.Count; i++)
                                            {
                                                dataServer.DataStorage[i] = tempStorage[i];
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            DataCom.Close();
                            throw (ex);
                        }

                        DataCom.Close();
                    }
                    else
                    {
                        IsError = true;
                        ErrorMessage = DataCom.ErrorMsg;
                    }

                }
                else
                {
                    IsError = true;
                    errorReadMsg = "Modbus Class Interface is null";
                }
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        /// <summary>
        /// Execute the configuration read data block
        /// </summary>
        public void ExecuteModuleGroupCommandBlockData()
        {
            try
            {
                List<ushort> tempStorage = new List<ushort>();
                string errorReadMsg = "";

                if (modBus != null)
                {
                    DataCom.Initialized();
                    IsConnected = DataCom.IsConnected;

                    if (DataCom.IsConnected)
                    {
                        try
                        {
                            ushort baseRegisterCount = 125;
                            ushort startRegister = 0x2100;
                            var readData = "";

                            for (int i = 0, j = 2; j > 0; j--, i++)
                            {
                                //test start address
                                ushort testAddress = (ushort)(0x2100 + ((ushort)(i * baseRegisterCount)));
                                if (testAddress + baseRegisterCount < 8703)
                                {
                                    startRegister = testAddress;
                                }
                                else
                                {
                                    startRegister = (ushort)(startRegister + baseRegisterCount);
                                    baseRegisterCount = (ushort)(0x2100 - startRegister);
                                }

                                ushort[] blockData = modBus.ReadBlockRegisters(
                                    DeviceAddress,
                                    startRegister, baseRegisterCount);

                                SetPollingDelay(PollingDelay);
                                var dRead = modBus.SendMessagesString + " | " + modBus.ReadMessagesString;
                                if (i < (j - 1))
                                    readData += dRead + Environment.NewLine;
                                else
                                    readData += dRead;
#if DEBUG
                                Console.WriteLine(modBus.SendMessagesString + " | " + modBus.ReadMessagesString);
#endif
                                tempStorage.AddRange(blockData);

                                IsError = DataCom.isError;
#if DEBUG
                                Console.WriteLine(dRead);
#endif
                            }

                            ErrorMessage = readData;

                            if (tempStorage.Count <= 0)
                            {
                                if (DataCom.isError)
                                {
                                    errorReadMsg = DataCom.ErrorMsg;

                                    if (CommandDataServers != null)
                                    {
                                        if (CommandDataServers.Count >= 1)
                                        {
                                            var dataServer = CommandDataServers[3];

                                            if (dataServer.DataStorage.Length >= 0xFF)
                                            {
                                                //reset all data on this channel
                                                dataServer.DataStorage = new ushort[dataServer.DataStorage.Length];
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    errorReadMsg = modBus.modbusStatus;
                                }
                                // The caller gets the reason the read failed.
                                ErrorMessage = errorReadMsg;
                            }
                            else
                            {
                                if (CommandDataServers != null)
                                {
                                    if (CommandDataServers.Count >= 1)
                                    {
                                        var dataServer = CommandDataServers[3];

                                        if (dataServer.DataStorage.Length >= 0xFF)
                                        {
                                            //transfer to the new storage
                                            for (int i = 0; i < tempStorage.Count; i++)
                                            {
                                                dataServer.DataStorage[i] = tempStorage[i];
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            DataCom.Close();
                            throw (ex);
                        }

                        DataCom.Close();
                    }
                    else
                    {
                        IsError = true;
                        ErrorMessage = DataCom.ErrorMsg;
                    }

                }
                else
                {
                    IsError = true;
                    errorReadMsg = "Modbus Class Interface is null";
                }
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }


        /// <summary>
        /// Execute the configuration read data block
        /// </summary>
        public void ExecuteCaseModuleGroupBlockData()
        {
            try
            {
                List<ushort> tempStorage = new List<ushort>();
                string errorReadMsg = "";

                if (modBus != null)
                {
                    DataCom.Initialized();
                    IsConnected = DataCom.IsConnected;

                    if (DataCom.IsConnected)
                    {
                        try
                        {
                            ushort baseRegisterCount = 125;
                            ushort startRegister = 0x4000;
                            var readData = "";

                            for (int i = 0, j = 2; j > 0; j--, i++)
                            {
                                //test start addresss
                                ushort testAddress = (ushort)(0x4000 + ((ushort)(i * baseRegisterCount)));
                                if (testAddress + baseRegisterCount < 16639)
                                {
                                    startRegister = testAddress;
                                }
                                else
                                {
                                    startRegister = (ushort)(startRegister + baseRegisterCount);
                                    baseRegisterCount = (ushort)(0x4100 - startRegister);
                                }

                                ushort[] blockData = modBus.ReadBlockRegisters(
                                    DeviceAddress,
                                    startRegister, baseRegisterCount);
                                SetPollingDelay(PollingDelay);
                                var dRead = modBus.SendMessagesString + " | " + modBus.ReadMessagesString;
                                if (i < (j - 1))
                                    readData += dRead + Environment.NewLine;
                                else
                                    readData += dRead;
#if DEBUG
                                Console.WriteLine(modBus.SendMessagesString + " | " + modBus.ReadMessagesString);
#endif
                                tempStorage.AddRange(blockData);

                                IsError = DataCom.isError;
#if DEBUG
                                Console.WriteLine(dRead);
#endif
                            }

                            ErrorMessage = readData;

                            if (tempStorage.Count <= 0)
                            {
                                if (DataCom.isError)
                                {
                                    errorReadMsg = DataCom.ErrorMsg;

                                    if (CommandDataServers != null)
                                    {
                                        if (CommandDataServers.Count >= 1)
                                        {
                                            var dataServer = CommandDataServers[2];

                                            if (dataServer.DataStorage.Length >= 0xFF)
                                            {
                                                //reset all data on this channel
                                                dataServer.DataStorage = new ushort[dataServer.DataStorage.Length];
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    errorReadMsg = modBus.modbusStatus;
                                }
                                // The caller gets the reason the read failed.
                                ErrorMessage = errorReadMsg;
                            }
                            else
                            {
                                if (CommandDataServers != null)
                                {
                                    if (CommandDataServers.Count >= 1)
                                    {
                                        var dataServer = CommandDataServers[2];

                                        if (dataServer.DataStorage.Length >= 0xFF)
                                        {
                                            //transfer to the new storage
                                            for (int i = 0; i < tempStorage.Count; i++)
                                            {
                                                dataServer.DataStorage[i] = tempStorage[i];
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            DataCom.Close();
                            throw (ex);
                        }

                        DataCom.Close();
                    }
                    else
                    {
                        IsError = true;
                        ErrorMessage = DataCom.ErrorMsg;
                    }

                }
                else
                {
                    IsError = true;
                    errorReadMsg = "Modbus Class Interface is null";
                }
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        /// <summary>
        /// Execute the configuration read data block
        /// </summary>
        public void ExecuteBlackboxBlockData(bool isDualOutputActive = false)
        {
            try
            {
                List<ushort> tempStorage = new List<ushort>();
                string errorReadMsg = "";

                if (modBus != null)
                {
                    DataCom.Initialized();
                    IsConnected = DataCom.IsConnected;

                    if (DataCom.IsConnected)
                    {
                        try
                        {
                            ushort baseRegisterCount = 125;
                            ushort startRegister = 0x5000;
                            var readData = "";

                            for (int i = 0, j = 3; i < j; i++)
                            {
                                //test start addresss
                                ushort testAddress = (ushort)(0x5000 + ((ushort)(i * baseRegisterCount)));
                                if (testAddress + baseRegisterCount < 20991)
                                {
                                    startRegister = testAddress;
                                }
                                else
                                {
                                    startRegister = (ushort)(startRegister + baseRegisterCount);
                                    baseRegisterCount = (ushort)(0x2100 - startRegister);
                                }

                                ushort[] blockData = modBus.ReadBlockRegisters(
                                    DeviceAddress,
                                    startRegister, baseRegisterCount);
                                SetPollingDelay(PollingDelay);
                                var dRead = modBus.SendMessagesString + " | " + modBus.ReadMessagesString;
                                if (i < (j - 1))
                                    readData += dRead + Environment.NewLine;
                                else
                                    readData += dRead;
#if DEBUG
                                Console.WriteLine(modBus.SendMessagesString + " | " + modBus.ReadMessagesString);
#endif
                                tempStorage.AddRange(blockData);

                                IsError = DataCom.isError;
#if DEBUG
                                Console.WriteLine(dRead);
#endif
                            }

                            ErrorMessage = readData;

                            if (tempStorage.Count <= 0)
                            {
                                if (DataCom.isError)
                                {
                                    errorReadMsg = DataCom.ErrorMsg;

                                    if (CommandDataServers != null)
                                    {
                                        if (CommandDataServers.Count >= 1)
                                        {
                                            var dataServer = CommandDataServers[4];

                                            if (dataServer.DataStorage.Length >= 0xFF)
                                            {
                                                //reset all data on this channel
                                                dataServer.DataStorage = new ushort[dataServer.DataStorage.Length];
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    errorReadMsg = modBus.modbusStatus;
                                }
                                // The caller gets the reason the read failed.
                                ErrorMessage = errorReadMsg;
                            }
                            else
                            {
                                if (CommandDataServers != null)
                                {
                                    if (CommandDataServers.Count >= 1)
                                    {
                                        var dataServer = CommandDataServers[4];

                                        if (dataServer.DataStorage.Length >= 0xFF)
                                        {
                                            //transfer to the new storage
                                            for (int i = 0; i < tempStorage.Count; i++)
                                            {
                                                dataServer.DataStorage[i] = tempStorage[i];
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            DataCom.Close();
                            throw (ex);
                        }

                        DataCom.Close();
                    }
                    else
                    {
                        IsError = true;
                        ErrorMessage = DataCom.ErrorMsg;
                    }

                }
                else
                {
                    IsError = true;
                    errorReadMsg = "Modbus Class Interface is null";
                }
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        #endregion

        #region Update command data

        public void UpdateMonitoringCommand()
        {
            try
            {
                if (MonitoringCommands != null)
                {
                    int cmdCount = MonitoringCommands.Count();

                    if (cmdCount > 0)
                    {
                        foreach (var item in MonitoringCommands)
                        {
                            var cmd = item;

                            ushort register = item.Register;
                            byte low = (byte)(register & 0xff);
                            byte high = (byte)(register >> 8 & 0xff);

                            if (high == 0x00)
                            {
                                cmd.Data = CommandDataServers[0].GetDataBytes(low, item.DataSize);
                            }
                            else if (high == 0x01)
                            {
                                cmd.Data = CommandDataServers[1].GetDataBytes(low, item.DataSize);
                            }
                            else if (high == 0x40)
                            {
                                cmd.Data = CommandDataServers[2].GetDataBytes(low, item.DataSize);
                            }
                            else if (high == 0x21)
                            {
                                cmd.Data = CommandDataServers[3].GetDataBytes(low, item.DataSize);
                            }

#if DEBUG
                            Console.WriteLine(cmd.Name + "|" + cmd.ActualData);
#endif
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                IsError = true;
                ErrorMessage = ex.Message;
            }
        }

        public void UpdateControlCommand()
        {
            try
            {
                if (ControlCommands != null)
                {
                    int cmdCount = ControlCommands.Count();

                    if (cmdCount > 0)
                    {
                        foreach (var item in ControlCommands)
                        {
                            var cmd = item;

                            ushort register = item.Register;
                            byte low = (byte)(register & 0xff);
                            byte high = (byte)(register >> 8 & 0xff);

                            if (high == 0x00)
                            {
                                cmd.Data = CommandDataServers[0].GetDataBytes(low, item.DataSize);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                IsError = true;
                ErrorMessage = ex.Message;
            }
        }

        public void UpdateStaticCommand()
        {
            try
            {
                if (StaticCommands != null)
                {
                    int cmdCount = StaticCommands.Count();

                    if (cmdCount > 0)
                    {
                        foreach (var item in StaticCommands)
                        {
                            var cmd = item;

                            ushort register = item.Register;
                            byte low = (byte)(register & 0xff);
                            byte high = (byte)(register >> 8 & 0xff);

                            if (high == 0x00)
                            {
                                cmd.Data = CommandDataServers[0].GetDataBytes(low, item.DataSize);
                            }
                            else if (high == 0x01)
                            {
                                cmd.Data = CommandDataServers[1].GetDataBytes(low, item.DataSize);
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        public void UpdateBlackBoxCommand()
        {
            try
            {
                if (BlackboxCommands != null)
                {
                    int cmdCount = BlackboxCommands.Count();

                    if (cmdCount > 0)
                    {
                        foreach (var item in BlackboxCommands)
                        {
                            var cmd = item;

                            ushort register = item.Register;

                            if (register >= 0x5000 && register <= 0x5200)
                            {
                                ushort referenceAddress = (ushort)(register - 0x5000);
                                cmd.Data = CommandDataServers[4].GetDataBytes(referenceAddress, item.DataSize);

#if DEBUG
                                Console.WriteLine(string.Format("[{0}] - {1} = {2}", cmd.RegisterHex, cmd.Name, cmd.RawData));
#endif
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        public void UpdateConfigurationCommand()
        {
            try
            {
                if (ConfigurableCommands != null)
                {
                    int cmdCount = ConfigurableCommands.Count();

                    if (cmdCount > 0)
                    {
                        foreach (var item in ConfigurableCommands)
                        {
                            var cmd = item;

                            ushort register = item.Register;
                            byte low = (byte)(register & 0xff);
                            byte high = (byte)(register >> 8 & 0xff);

                            if (high == 0x00)
                            {
                                cmd.Data = CommandDataServers[0].GetDataBytes(low, item.DataSize);
                            }
                            else if (high == 0x01)
                            {
                                cmd.Data = CommandDataServers[1].GetDataBytes(low, item.DataSize);
                            }
                            else if (high == 0x21)
                            {
                                cmd.Data = CommandDataServers[3].GetDataBytes(low, item.DataSize);
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        public void UpdateBasicConfigurationCommandOnly()
        {
            try
            {
                if (ConfigurableCommands != null)
                {
                    int cmdCount = ConfigurableCommands.Count();

                    if (cmdCount > 0)
                    {
                        foreach (var item in ConfigurableCommands)
                        {
                            var cmd = item;

                            ushort register = item.Register;
                            byte low = (byte)(register & 0xff);
                            byte high = (byte)(register >> 8 & 0xff);

                            if (high == 0x00)
                            {
                                cmd.Data = CommandDataServers[0].GetDataBytes(low, item.DataSize);
                            }
                            else if (high == 0x01)
                            {
                                cmd.Data = CommandDataServers[1].GetDataBytes(low, item.DataSize);
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        public void UpdateGroupCommandConfiguration()
        {
            try
            {
                if (ConfigurableCommands != null)
                {
                    int cmdCount = ConfigurableCommands.Count();

                    if (cmdCount > 0)
                    {
                        foreach (var item in ConfigurableCommands)
                        {
                            var cmd = item;

                            ushort register = item.Register;
                            byte low = (byte)(register & 0xff);
                            byte high = (byte)(register >> 8 & 0xff);

                            if (high == 0x21)
                            {
                                cmd.Data = CommandDataServers[3].GetDataBytes(low, item.DataSize);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        public void UpdateAdvanceConfiguration()
        {
            try
            {
                if (AdvanceConfigurableCommands != null)
                {
                    int cmdCount = AdvanceConfigurableCommands.Count();
                    if (cmdCount > 0)
                    {
                        foreach (var item in AdvanceConfigurableCommands)
                        {
                            var cmd = item;

                            ushort register = item.Register;
                            byte low = (byte)(register & 0xff);
                            byte high = (byte)(register >> 8 & 0xff);

                            if (high == 0x00)
                            {
                                cmd.Data = CommandDataServers[0].GetDataBytes(low, item.DataSize);
                            }
                            else if (high == 0x01)
                            {
                                cmd.Data = CommandDataServers[1].GetDataBytes(low, item.DataSize);
                            }
                            else if (high == 0x40)
                            {
                                cmd.Data = CommandDataServers[2].GetDataBytes(low, item.DataSize);
                            }
                            else if (high == 0x21)
                            {
                                cmd.Data = CommandDataServers[3].GetDataBytes(low, item.DataSize);
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }
        #endregion
    }
}
