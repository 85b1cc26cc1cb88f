using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;
using CytaLio;
using RenreFen.Services;

namespace RenreFen.Models
{
    /// <summary>
    /// The case configuration screen: the values shown, the change flags that carry the edits to
    /// the device (and into the saved profile, which holds the same flag objects), the module
    /// groups and the state of the read, write and save requests.
    /// </summary>
    public class CaseConfigurableParameters : IConfigCaseParameters
    {
        #region Registers

        private const ushort FanSpeedOverrideRegister = 130;
        private const ushort IOPolarityRegister = 150;
        private const ushort DeviceAddressRegister = 170;
        private const ushort BaudRateRegister = 171;
        private const ushort HoldUpTimeRegister = 310;

        /// <summary>
        /// Group n (1 to 8) has its Vref trim at 0x2100 + 16 × (n − 1), its Iref trim at + 1 and
        /// its enable (bit 7 of the low byte) at + 2.
        /// </summary>
        private const ushort GroupCommandRegister = 0x2100;
        private const ushort GroupCommandLastRegister = 0x2172;

        /// <summary>
        /// Module bitmap of group n (1 to 8) at 0x4000 + n − 1, bit i = module i + 1.
        /// </summary>
        private const ushort ModuleGroupRegister = 0x4000;

        /// <summary>
        /// One-fault shutdown enable, bit n − 1 = group n.
        /// </summary>
        private const ushort OneFaultShutdownRegister = 0x4008;
        private const ushort ModuleConfigValidRegister = 0x400A;

        /// <summary>
        /// Bits of the IO polarity register; a set bit means active high (or enabled).
        /// </summary>
        private const int ACOKActiveHighBit = 0;
        private const int PGOODActiveHighBit = 1;
        private const int GlobalEnableBit = 2;

        private const int MaxModuleGroup = 8;

        #endregion

        public CaseConfigurableParameters()
        {
            ModuleGroups = new List<ModuleGroup>();
            OneFaultShutdownGroupEnable = new ObservableCollection<OneFaultShutDownBitmap>();
            for (int i = 0; i < MaxModuleGroup; i++)
            {
                ModuleGroups.Add(new ModuleGroup(Device.MaxModule, "Module") { Name = "Group " + (i + 1), Register = ModuleGroupRegister + i });
                OneFaultShutdownGroupEnable.Add(new OneFaultShutDownBitmap("Group " + (i + 1), false));
            }
            InitializedSelectedModuleFromGroup();
            InitializedActiveModuleGroup();
            InitializedModuleAssignedGroup();
        }

        #region State Properties

        public bool IsReadPolled { get; set; }
        public bool IsReadCompleted { get; set; }
        public bool IsWritePolled { get; set; }
        public bool IsSaveCommandPolled { get; set; }
        public bool IsSaveCompleted { get; set; }
        public bool IsAddressUpdateEnable { get; set; }
        public bool IsBaudRateUpdateEnable { get; set; }

        /// <summary>
        /// Raised by every edit of an advance (0x40xx) setting and cleared when the advance flags
        /// are reset; the case write sends the advance commands only while it is set.
        /// </summary>
        public bool IsAdvanceConfigUpdateEnable { get; set; }
        public bool IsUpdateSuccessful { get; set; }
        public bool DeviceAddressEventUpdateSuccessful { get; set; }
        public bool DeviceBaudRateEventUpdateSuccessful { get; set; }

        private int m_GlobalEnableSetToVisible = (int)Visibility.Hidden;
        private int m_GroupCommandVisible = (int)Visibility.Visible;
        private int m_OneFaultShutdownVisible = (int)Visibility.Hidden;

        public Visibility GlobalEnableSetToVisible
        {
            get => (Visibility)m_GlobalEnableSetToVisible;
            set
            {
                m_GlobalEnableSetToVisible = (int)value;
                OnPropertyChanged();
            }
        }

        public Visibility GroupCommandVisible
        {
            get => (Visibility)m_GroupCommandVisible;
            set
            {
                m_GroupCommandVisible = (int)value;
                OnPropertyChanged();
            }
        }

        public Visibility OneFaultShutdownVisible
        {
            get => (Visibility)m_OneFaultShutdownVisible;
            set
            {
                m_OneFaultShutdownVisible = (int)value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Value Properties

        private byte m_DeviceAddress = 0;
        private int m_BaudRate = 3;
        private int m_FanSpeedOverride = 0;
        private int m_ProgrammableHoldUp = 0;
        private ActiveLevel m_ACOKActiveHigh = ActiveLevel.ActiveLow;
        private ActiveLevel m_PGOODActiveHigh = ActiveLevel.ActiveLow;
        private int m_GlobalEnable = 0;
        private int m_ModuleConfigValid = 0;
        private ModuleGroupCommandConfigParameters m_ModuleGroupCommand = new ModuleGroupCommandConfigParameters();

        /// <summary>
        /// Modbus address of the case (register 170).
        /// </summary>
        public byte DeviceAddress
        {
            get => m_DeviceAddress;
            set
            {
                m_DeviceAddress = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The port baud rate of each baud rate code.
        /// </summary>
        public static readonly int[] BaudRates = { 9600, 19200, 38400, 115200 };

        /// <summary>
        /// Baud rate code of register 171, an index of BaudRates.
        /// </summary>
        public int BaudRate
        {
            get => m_BaudRate;
            set
            {
                m_BaudRate = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Fan speed override (register 130).
        /// </summary>
        public int FanSpeedOverride
        {
            get => m_FanSpeedOverride;
            set
            {
                m_FanSpeedOverride = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Hold up time (register 310).
        /// </summary>
        public int ProgrammableHoldUp
        {
            get => m_ProgrammableHoldUp;
            set
            {
                m_ProgrammableHoldUp = value;
                OnPropertyChanged();
            }
        }

        public ActiveLevel ACOKActiveHigh
        {
            get => m_ACOKActiveHigh;
            set
            {
                m_ACOKActiveHigh = value;
                OnPropertyChanged();
            }
        }

        public ActiveLevel PGOODActiveHigh
        {
            get => m_PGOODActiveHigh;
            set
            {
                m_PGOODActiveHigh = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Global enable of the case, 0 or 1 (a bit of register 150; shown from firmware 6 on).
        /// </summary>
        public int GlobalEnable
        {
            get => m_GlobalEnable;
            set
            {
                m_GlobalEnable = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Module configuration valid, 0 or 1 (register 0x400A).
        /// </summary>
        public int ModuleConfigValid
        {
            get => m_ModuleConfigValid;
            set
            {
                m_ModuleConfigValid = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Trims and enable of the eight module groups (registers 0x2100 to 0x2172).
        /// </summary>
        public ModuleGroupCommandConfigParameters ModuleGroupCommand
        {
            get => m_ModuleGroupCommand;
            set
            {
                m_ModuleGroupCommand = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Collections

        public List<BasicConfigurationChangeFlag> BasicConfigurationChangeFlags { get; set; } = new List<BasicConfigurationChangeFlag>();
        public List<BasicConfigurationChangeFlag> AdvanceConfigurationChangeFlags { get; set; } = new List<BasicConfigurationChangeFlag>();
        public BasicConfigurationChangeFlag AddressConfigChangeFlags { get; set; }
        public BasicConfigurationChangeFlag BaudRateConfigChangeFlags { get; set; }

        /// <summary>
        /// The eight module groups, each with its 16-module bitmap and its bitmap register.
        /// </summary>
        public List<ModuleGroup> ModuleGroups { get; set; }

        /// <summary>
        /// One-fault shutdown per group, in group order.
        /// </summary>
        public ObservableCollection<OneFaultShutDownBitmap> OneFaultShutdownGroupEnable { get; set; }

        /// <summary>
        /// Per module: true when the module belongs to any group.
        /// </summary>
        public bool[] SelectedModuleFromGroup { get; set; }

        /// <summary>
        /// Per group: true when the group holds at least one module.
        /// </summary>
        public bool[] ActiveModuleGroup { get; set; }

        /// <summary>
        /// Per module: its group number 1 to 8, or 0 for none.
        /// </summary>
        public int[] ModuleAssignedGroup { get; set; }

        #endregion

        #region Initialized Methods

        public void InitializedSelectedModuleFromGroup()
        {
            SelectedModuleFromGroup = new bool[Device.MaxModule];
        }

        public void InitializedActiveModuleGroup()
        {
            ActiveModuleGroup = new bool[MaxModuleGroup];
        }

        public void InitializedModuleAssignedGroup()
        {
            ModuleAssignedGroup = new int[Device.MaxModule];
        }

        #endregion

        #region Refresh Methods

        /// <summary>
        /// Shows the values of the case's configurable commands.
        /// </summary>
        public void RefreshBasicConfigParameters(bool includeGroupCommand)
        {
            if (MainCommandServices.CaseCommandService.ConfigurableCommands != null)
            {
                foreach (CommandSequence command in MainCommandServices.CaseCommandService.ConfigurableCommands)
                {
                    RefreshConfigParameters(command, includeGroupCommand);
                }
                BasicConfigurationChangeFlag.UpdateFromCommands(BasicConfigurationChangeFlags, MainCommandServices.CaseCommandService.ConfigurableCommands);
            }
        }

        /// <summary>
        /// Shows the value of one configurable command. The group commands are taken only when
        /// includeGroupCommand is set; registers with no setting here are ignored.
        /// </summary>
        public void RefreshConfigParameters(Command command, bool includeGroupCommand)
        {
            if (command != null)
            {
                switch (command.Register)
                {
                    case DeviceAddressRegister:
                        DeviceAddress = byte.Parse(command.ActualData);
                        break;
                    case BaudRateRegister:
                        BaudRate = int.Parse(command.ActualData);
                        break;
                    case FanSpeedOverrideRegister:
                        FanSpeedOverride = int.Parse(command.ActualData);
                        break;
                    case HoldUpTimeRegister:
                        ProgrammableHoldUp = int.Parse(command.ActualData);
                        break;
                    case IOPolarityRegister:
                        int polarity = Command.ConvertDataByteToHex(command.Data);
                        ACOKActiveHigh = (ActiveLevel)((polarity >> ACOKActiveHighBit) & 1);
                        PGOODActiveHigh = (ActiveLevel)((polarity >> PGOODActiveHighBit) & 1);
                        GlobalEnable = (polarity >> GlobalEnableBit) & 1;
                        break;
                    default:
                        if (includeGroupCommand)
                            RefreshGroupCommandParameters(command);
                        break;
                }
            }
        }

        /// <summary>
        /// Shows the module groups, the one-fault shutdown and module-config-valid from the case's
        /// advance commands, then works out which module is in which group.
        /// </summary>
        public void RefreshAdvanceConfigParameters()
        {
            if (MainCommandServices.CaseCommandService.AdvanceConfigurableCommands != null)
            {
                foreach (CommandSequence command in MainCommandServices.CaseCommandService.AdvanceConfigurableCommands)
                {
                    RefreshAdvanceConfigParameters(command);
                }
                BasicConfigurationChangeFlag.UpdateFromCommands(AdvanceConfigurationChangeFlags, MainCommandServices.CaseCommandService.AdvanceConfigurableCommands);
            }
            UpdateModuleGroupAssignment();
        }

        /// <summary>
        /// Simulation has no device: the values come from the change flags of the loaded profile.
        /// </summary>
        public void RefreshSimulationBasicConfigParameters()
        {
            if (BasicConfigurationChangeFlags != null)
            {
                foreach (BasicConfigurationChangeFlag configFlag in BasicConfigurationChangeFlags)
                {
                    if (configFlag != null)
                        RefreshConfigParameters(configFlag.CommandReference, true);
                }
            }
            if (AddressConfigChangeFlags != null)
                RefreshConfigParameters(AddressConfigChangeFlags.CommandReference, true);
            if (BaudRateConfigChangeFlags != null)
                RefreshConfigParameters(BaudRateConfigChangeFlags.CommandReference, true);
        }

        /// <summary>
        /// Same as RefreshAdvanceConfigParameters with the advance change flags as the source. It
        /// also follows a module group edit, whose bitmap is already in its flag.
        /// </summary>
        public void RefreshSimulationAdvanceConfigParameters()
        {
            if (AdvanceConfigurationChangeFlags != null)
            {
                foreach (BasicConfigurationChangeFlag configFlag in AdvanceConfigurationChangeFlags)
                {
                    if (configFlag != null)
                        RefreshAdvanceConfigParameters(configFlag.CommandReference);
                }
            }
            UpdateModuleGroupAssignment();
        }

        #endregion

        #region Update Flag Methods

        /// <summary>
        /// Puts the shown value of a basic register (130 fan override, 310 hold up time, 0x2100 to
        /// 0x2172 group trims and enables) into its change flag and marks it for writing.
        /// </summary>
        public void UpdateConfigFlagNumericParameters(int register)
        {
            BasicConfigurationChangeFlag configFlag = BasicConfigurationChangeFlag.GetConfigFlag(BasicConfigurationChangeFlags, register);
            if (configFlag != null)
            {
                CommandSequence commandReference = configFlag.CommandReference;
                switch (register)
                {
                    case FanSpeedOverrideRegister:
                        commandReference.ActualData = FanSpeedOverride.ToString();
                        break;
                    case HoldUpTimeRegister:
                        commandReference.ActualData = ProgrammableHoldUp.ToString();
                        break;
                    default:
                        if (!SetGroupCommandData(commandReference))
                            return;
                        break;
                }
                configFlag.SelectForUpdate(MainCommandServices.CaseCommandService.ConfigurableCommands);
            }
        }

        /// <summary>
        /// Puts the shown value of an advance register (0x400A module config valid) into its
        /// change flag and marks it for writing.
        /// </summary>
        public void UpdateAdvanceConfigFlagNumericParameters(int register)
        {
            BasicConfigurationChangeFlag configFlag = BasicConfigurationChangeFlag.GetConfigFlag(AdvanceConfigurationChangeFlags, register);
            if (configFlag != null)
            {
                if (register == ModuleConfigValidRegister)
                {
                    configFlag.CommandReference.ActualData = ModuleConfigValid.ToString();
                    configFlag.SelectForUpdate(MainCommandServices.CaseCommandService.AdvanceConfigurableCommands);
                    IsAdvanceConfigUpdateEnable = true;
                }
            }
        }

        public void UpdateIOPolarityConfigFlagACOK()
        {
            UpdateIOPolarityConfigFlag(ACOKActiveHighBit, ACOKActiveHigh == ActiveLevel.ActiveHigh);
        }

        public void UpdateIOPolarityConfigFlagPGOOD()
        {
            UpdateIOPolarityConfigFlag(PGOODActiveHighBit, PGOODActiveHigh == ActiveLevel.ActiveHigh);
        }

        public void UpdateIOPolarityConfigFlagGlobalEnable()
        {
            UpdateIOPolarityConfigFlag(GlobalEnableBit, GlobalEnable > 0);
        }

        /// <summary>
        /// Puts the module bitmap of one group (0-based index) into that group's flag.
        /// </summary>
        public void UpdateModuleGroupConfigFlag(int groupIndex)
        {
            if (groupIndex >= 0 && groupIndex < ModuleGroups.Count)
            {
                ModuleGroup moduleGroup = ModuleGroups[groupIndex];
                BasicConfigurationChangeFlag configFlag = BasicConfigurationChangeFlag.GetConfigFlag(AdvanceConfigurationChangeFlags, moduleGroup.Register);
                if (configFlag != null)
                {
                    byte[] bitmapValue = ModuleGroup.ConvertHexValueToBitmap(configFlag.CommandReference.Data, moduleGroup.ModuleBitmap);
                    moduleGroup.HexValue = (ushort)Command.ConvertDataByteToHex(bitmapValue);
                    configFlag.CommandReference.Data = bitmapValue;
                    configFlag.SelectForUpdate(MainCommandServices.CaseCommandService.AdvanceConfigurableCommands);
                    IsAdvanceConfigUpdateEnable = true;
                }
            }
        }

        /// <summary>
        /// Puts the one-fault shutdown choice of every group into its flag.
        /// </summary>
        public void UpdateOneFaultShutdownConfigFlag()
        {
            BasicConfigurationChangeFlag configFlag = BasicConfigurationChangeFlag.GetConfigFlag(AdvanceConfigurationChangeFlags, OneFaultShutdownRegister);
            if (configFlag != null)
            {
                int bitmap = 0;
                for (int i = 0; i < OneFaultShutdownGroupEnable.Count; i++)
                {
                    if (OneFaultShutdownGroupEnable[i].Select)
                        bitmap |= 1 << i;
                }
                configFlag.CommandReference.Data = new byte[] { (byte)(bitmap >> 8), (byte)bitmap };
                configFlag.SelectForUpdate(MainCommandServices.CaseCommandService.AdvanceConfigurableCommands);
                IsAdvanceConfigUpdateEnable = true;
            }
        }

        public void UpdateAddressFlag()
        {
            if (AddressConfigChangeFlags != null && AddressConfigChangeFlags.CommandReference != null)
            {
                AddressConfigChangeFlags.CommandReference.ActualData = DeviceAddress.ToString();
                AddressConfigChangeFlags.SelectForUpdate(MainCommandServices.CaseCommandService.ConfigurableCommands);
            }
        }

        public void UpdateBaudRateFlag()
        {
            if (BaudRateConfigChangeFlags != null && BaudRateConfigChangeFlags.CommandReference != null)
            {
                BaudRateConfigChangeFlags.CommandReference.ActualData = BaudRate.ToString();
                BaudRateConfigChangeFlags.SelectForUpdate(MainCommandServices.CaseCommandService.ConfigurableCommands);
            }
        }

        #endregion

        #region Update Command Methods

        /// <summary>
        /// Makes the address the only configurable command that the next write sends.
        /// </summary>
        public void UpdateCaseAddressParameters()
        {
            UpdateCaseCommandFromSingleFlag(AddressConfigChangeFlags);
        }

        /// <summary>
        /// Makes the baud rate the only configurable command that the next write sends.
        /// </summary>
        public void UpdateCaseBaudRateParameters()
        {
            UpdateCaseCommandFromSingleFlag(BaudRateConfigChangeFlags);
        }

        /// <summary>
        /// Each configurable command is sent by the next write only when its flag is selected, and
        /// then with the flag's value.
        /// </summary>
        public void UpdateConfigFlagToConfigurableCommandParameters()
        {
            BasicConfigurationChangeFlag.UpdateCommands(BasicConfigurationChangeFlags, MainCommandServices.CaseCommandService.ConfigurableCommands);
        }

        public void UpdateAdvanceConfigFlagToAdvanceConfigurableCommandParameters()
        {
            BasicConfigurationChangeFlag.UpdateCommands(AdvanceConfigurationChangeFlags, MainCommandServices.CaseCommandService.AdvanceConfigurableCommands);
        }

        #endregion

        #region Verification and Summary Methods

        /// <summary>
        /// After the read back: compares every selected flag with the value the case now holds.
        /// The advance flags are compared only when they were sent.
        /// </summary>
        public void ExecuteConfigVerification()
        {
            bool isUpdateSuccessful = BasicConfigurationChangeFlag.ExecuteVerification(BasicConfigurationChangeFlags, MainCommandServices.CaseCommandService.ConfigurableCommands);
            if (IsAdvanceConfigUpdateEnable)
                isUpdateSuccessful &= BasicConfigurationChangeFlag.ExecuteVerification(AdvanceConfigurationChangeFlags, MainCommandServices.CaseCommandService.AdvanceConfigurableCommands);
            IsUpdateSuccessful &= isUpdateSuccessful;
        }

        public void ExecuteAddressUpdateVerification()
        {
            if (AddressConfigChangeFlags != null)
                IsUpdateSuccessful &= AddressConfigChangeFlags.ExecuteVerification(MainCommandServices.CaseCommandService.ConfigurableCommands);
        }

        public void ExecuteBaudRateUpdateVerification()
        {
            if (BaudRateConfigChangeFlags != null)
                IsUpdateSuccessful &= BaudRateConfigChangeFlags.ExecuteVerification(MainCommandServices.CaseCommandService.ConfigurableCommands);
        }

        /// <summary>
        /// One line per selected basic and advance flag.
        /// </summary>
        public string GetUpdateSummaryStatus()
        {
            List<string> summary = new List<string>();
            summary.AddRange(BasicConfigurationChangeFlag.GetSelectedEventLogDetails(BasicConfigurationChangeFlags));
            summary.AddRange(BasicConfigurationChangeFlag.GetSelectedEventLogDetails(AdvanceConfigurationChangeFlags));
            return string.Join(Environment.NewLine, summary);
        }

        public string GetUpdateAddressSummaryStatus()
        {
            return AddressConfigChangeFlags != null ? AddressConfigChangeFlags.EventLogDetail : "";
        }

        public string GetUpdateBaudRateSummaryStatus()
        {
            return BaudRateConfigChangeFlags != null ? BaudRateConfigChangeFlags.EventLogDetail : "";
        }

        #endregion

        #region Reset Methods

        public void ResetConfigurationUpdateFlags()
        {
            ResetBasicConfigurationFlags();
            ResetAdvanceConfigurationFlags();
        }

        public void ResetBasicConfigurationFlags()
        {
            BasicConfigurationChangeFlag.Reset(BasicConfigurationChangeFlags, MainCommandServices.CaseCommandService.ConfigurableCommands);
        }

        public void ResetAdvanceConfigurationFlags()
        {
            BasicConfigurationChangeFlag.Reset(AdvanceConfigurationChangeFlags, MainCommandServices.CaseCommandService.AdvanceConfigurableCommands);
            IsAdvanceConfigUpdateEnable = false;
        }

        public void ResetAddressChangeFlags()
        {
            AddressConfigChangeFlags?.Reset(MainCommandServices.CaseCommandService.ConfigurableCommands);
        }

        public void ResetBaudrateChangeFlags()
        {
            BaudRateConfigChangeFlags?.Reset(MainCommandServices.CaseCommandService.ConfigurableCommands);
        }

        #endregion

        #region Private Methods

        private void UpdateIOPolarityConfigFlag(int bit, bool isSet)
        {
            BasicConfigurationChangeFlag configFlag = BasicConfigurationChangeFlag.GetConfigFlag(BasicConfigurationChangeFlags, IOPolarityRegister);
            if (configFlag != null)
            {
                CommandSequence commandReference = configFlag.CommandReference;
                int polarity = Command.ConvertDataByteToHex(commandReference.Data);
                if (isSet)
                    polarity |= 1 << bit;
                else
                    polarity &= ~(1 << bit);
                commandReference.Data = new byte[] { (byte)(polarity >> 8), (byte)polarity };
                configFlag.SelectForUpdate(MainCommandServices.CaseCommandService.ConfigurableCommands);
            }
        }

        /// <summary>
        /// The ModuleGroupCommand property behind a group register: GroupnVRef_Trim, GroupnIRef_Trim
        /// or GroupnIsModuleEnable; null outside the group registers.
        /// </summary>
        private static PropertyInfo GetGroupCommandProperty(int register)
        {
            if (register < GroupCommandRegister || register > GroupCommandLastRegister)
                return null;
            int group = (register - GroupCommandRegister) / 16 + 1;
            switch ((register - GroupCommandRegister) % 16)
            {
                case 0:
                    return typeof(ModuleGroupCommandConfigParameters).GetProperty("Group" + group + "VRef_Trim");
                case 1:
                    return typeof(ModuleGroupCommandConfigParameters).GetProperty("Group" + group + "IRef_Trim");
                case 2:
                    return typeof(ModuleGroupCommandConfigParameters).GetProperty("Group" + group + "IsModuleEnable");
                default:
                    return null;
            }
        }

        /// <summary>
        /// The enable is bit 7 of the low byte; the trims are numbers.
        /// </summary>
        private void RefreshGroupCommandParameters(Command command)
        {
            PropertyInfo property = GetGroupCommandProperty(command.Register);
            if (property != null)
            {
                if (property.PropertyType == typeof(bool))
                    property.SetValue(ModuleGroupCommand, command.Data != null && command.Data.Length > 1 && (command.Data[1] & 0x80) != 0);
                else
                    property.SetValue(ModuleGroupCommand, double.Parse(command.ActualData));
            }
        }

        /// <summary>
        /// Puts a group setting into the command; false when the register is not a group setting.
        /// </summary>
        private bool SetGroupCommandData(CommandSequence command)
        {
            PropertyInfo property = GetGroupCommandProperty(command.Register);
            if (property == null)
                return false;
            if (property.PropertyType == typeof(bool))
            {
                byte[] data = new byte[Math.Max(command.DataSize * 2, 2)];
                if (command.Data != null)
                    Array.Copy(command.Data, data, Math.Min(command.Data.Length, data.Length));
                data[1] = (bool)property.GetValue(ModuleGroupCommand) ? (byte)0x80 : (byte)0x00;
                command.Data = data;
            }
            else
                command.ActualData = property.GetValue(ModuleGroupCommand).ToString();
            return true;
        }

        /// <summary>
        /// Group bitmaps (bit i = module i + 1), one-fault shutdown (bit n = group n + 1) and
        /// module-config-valid from one advance command.
        /// </summary>
        private void RefreshAdvanceConfigParameters(Command command)
        {
            if (command != null)
            {
                int value = Command.ConvertDataByteToHex(command.Data);
                if (command.Register == ModuleConfigValidRegister)
                {
                    ModuleConfigValid = int.Parse(command.ActualData);
                }
                else if (command.Register == OneFaultShutdownRegister)
                {
                    for (int i = 0; i < OneFaultShutdownGroupEnable.Count; i++)
                        OneFaultShutdownGroupEnable[i].Select = ((value >> i) & 1) == 1;
                }
                else
                {
                    foreach (ModuleGroup moduleGroup in ModuleGroups)
                    {
                        if (moduleGroup.Register == command.Register)
                        {
                            moduleGroup.HexValue = (ushort)value;
                            for (int i = 0; i < moduleGroup.ModuleBitmap.Count; i++)
                                moduleGroup.ModuleBitmap[i].State = ((value >> i) & 1) == 1;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds SelectedModuleFromGroup, ActiveModuleGroup and ModuleAssignedGroup from the
        /// group bitmaps. A module in two groups is assigned to the first.
        /// </summary>
        private void UpdateModuleGroupAssignment()
        {
            InitializedSelectedModuleFromGroup();
            InitializedActiveModuleGroup();
            InitializedModuleAssignedGroup();
            for (int group = 0; group < ModuleGroups.Count && group < MaxModuleGroup; group++)
            {
                var moduleBitmap = ModuleGroups[group].ModuleBitmap;
                for (int module = 0; module < moduleBitmap.Count && module < Device.MaxModule; module++)
                {
                    if (moduleBitmap[module].State)
                    {
                        SelectedModuleFromGroup[module] = true;
                        ActiveModuleGroup[group] = true;
                        if (ModuleAssignedGroup[module] == 0)
                            ModuleAssignedGroup[module] = group + 1;
                    }
                }
            }
        }

        private static void UpdateCaseCommandFromSingleFlag(BasicConfigurationChangeFlag configFlag)
        {
            List<CommandSequence> commands = MainCommandServices.CaseCommandService.ConfigurableCommands;
            if (configFlag != null && configFlag.CommandReference != null && commands != null)
            {
                foreach (CommandSequence command in commands)
                {
                    command.Select = command.Register == configFlag.CommandReference.Register;
                    if (command.Select)
                        command.Data = configFlag.CommandReference.Data;
                }
            }
        }

        #endregion
    }
}
