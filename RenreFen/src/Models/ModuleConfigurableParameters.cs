/*
 * Keeps the configuration settings of one module slot as bindable properties and moves them to and
 * from the slot's command sequences. On a read, the refresh methods decode each command by the low
 * byte of its register: bit fields come from the data bytes and numeric settings from the
 * ActualData text. On an edit, the update-flag methods write the shown value back into a command
 * and select its change flag. SetAdvanceCommandListBaseOnActiveProfile then stores the profile's
 * advance command list on the service, and
 * UpdateAdvanceConfigFlagsBaseOnGeneratedCommandSequenceList reads that list, so it must run
 * afterwards. After the read back, verification accumulates into IsUpdateSuccessful and the reset
 * methods clear the flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CytaLio;
using RenreFen.Services;

namespace RenreFen.Models
{
    /// <summary>
    /// The module configuration screen of one slot: the basic settings (register low bytes 133 to
    /// 169), the Vprog/Iprog rescale settings (advance, 139 to 149, single-output modules only),
    /// their change flags and the state of the read and write requests. The setting names are the
    /// ModuleNPModel names, whose values are the simulation defaults.
    /// </summary>
    public class ModuleConfigurableParameters : ModuleBasicConfigParameters
    {
        #region Registers

        /// <summary>
        /// Every register constant here is compared with command.Register &amp; 0xFF, so only the
        /// low byte of a command's register decides which setting it carries. This register packs
        /// three 4-bit mode fields that are decoded in the refresh override and re-packed in
        /// SetBasicConfigData.
        /// </summary>
        private const int ModuleConfigRegister = 135;
        /// <summary>
        /// Only bits 0 and 1 of this register are read or written; SetBasicConfigData keeps every
        /// other bit as it was read.
        /// </summary>
        private const int IOActiveRegister = 150;
        /// <summary>
        /// From here to IriseSettingRegister each register carries one numeric setting as text in
        /// ActualData. It is parsed with double.Parse on refresh and written back with ToString, so
        /// both directions use the current culture.
        /// </summary>
        private const int VRefMaxLimitRegister = 151;
        private const int IRefMaxLimitRegister = 152;
        private const int VoutOVFaultLimitMultiplierRegister = 153;
        private const int VoutOVWarnLimitMultiplierRegister = 154;
        private const int VoutUVFaultLimitMultiplierRegister = 155;
        private const int VoutUVWarnLimitMultiplierRegister = 156;
        private const int OCFaultLimitMultiplierRegister = 157;
        private const int CVLimitRegister = 158;
        private const int PGOODOnRegister = 164;
        private const int PGOODOffRegister = 166;
        private const int VriseSettingRegister = 168;
        private const int IriseSettingRegister = 169;

        /// <summary>
        /// The profile register; the module applies the rescale settings when it is written, so it
        /// is written last.
        /// </summary>
        private const int VProgIProgProfileRegister = 139;

        /// <summary>
        /// First of the five Vprog registers (min, max, pt1, pt2, turn on point) and of the five
        /// Iprog registers.
        /// </summary>
        private const int VprogRescaleRegister = 140;
        /// <summary>
        /// This is VprogRescaleRegister + 5, so the Vprog block (140 to 144) and the Iprog block
        /// (145 to 149) sit side by side without overlap. The switch statements use offsets from
        /// both bases as case labels, and an overlap would make two labels equal, which does not
        /// compile.
        /// </summary>
        private const int IprogRescaleRegister = 145;

        #endregion

        #region State Properties

        /// <summary>
        /// ExecuteConfigVerification combines results into this with &amp;=, so there it can only
        /// go from true to false. A caller has to set it to true before a round of verifications,
        /// or every later result is lost. Its setter raises no change notice.
        /// </summary>
        public bool IsUpdateSuccessful { get; set; }

        /// <summary>
        /// Raised by every edit of an advance setting and cleared when the advance flags are
        /// reset; the module write sends the advance commands only while it is set.
        /// </summary>
        public bool IsAdvanceConfigUpdateEnable { get; set; }

        /// <summary>
        /// Starts hidden and raises a change notice on every set, even when the value is unchanged.
        /// </summary>
        private bool m_IsAdvanceConfigVisible = false;
        public bool IsAdvanceConfigVisible
        {
            get => m_IsAdvanceConfigVisible;
            set
            {
                m_IsAdvanceConfigVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Vprog rescaling applies to a voltage source under analog control.
        /// </summary>
        public bool IsVprogUpdateEnable
        {
            // Recomputed on each read from OutputControlMode and OutputOperationMode, and it
            // raises no change notice of its own. Example: Analog control with operation mode 0
            // gives true here and false for Iprog; mode 2 under Analog gives the reverse; any
            // other control mode makes both false.
            get => OutputControlMode == ControlMode.Analog && IsVoltageSourceMode();
        }

        /// <summary>
        /// Iprog rescaling applies to a current source under analog control.
        /// </summary>
        public bool IsIprogUpdateEnable
        {
            get => OutputControlMode == ControlMode.Analog && !IsVoltageSourceMode();
        }

        /// <summary>
        /// Both panel visibilities are stored as the int value of the WPF Visibility enum and cast
        /// back in the getters. The Vref/Iref panel starts visible and the fault multiplier panel
        /// starts hidden.
        /// </summary>
        private int m_VrefIrefPanelVisibility = (int)Visibility.Visible;
        private int m_OutputFaultMultiplierPanelVisibility = (int)Visibility.Hidden;

        public Visibility VrefIrefPanelVisibility
        {
            get => (Visibility)m_VrefIrefPanelVisibility;
            set
            {
                m_VrefIrefPanelVisibility = (int)value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The setter stores the value as an int and notifies under this property's name as it is
        /// spelled.
        /// </summary>
        public Visibility OutputFaultMultiplierPanelVisivility
        {
            get => (Visibility)m_OutputFaultMultiplierPanelVisibility;
            set
            {
                m_OutputFaultMultiplierPanelVisibility = (int)value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Holds one flag per advance register of the first output. It is filled by
        /// BasicConfigurationChangeFlag.UpdateFromCommands during an advance refresh. Because the
        /// setter can replace it with null, every loop over it checks for null first.
        /// </summary>
        public List<BasicConfigurationChangeFlag> AdvanceConfigurationChangeFlags { get; set; } = new List<BasicConfigurationChangeFlag>();

        #endregion

        #region Basic Properties

        /// <summary>
        /// All numeric settings start at zero until a refresh or the simulation defaults fill them.
        /// </summary>
        private double m_VRefMaxLimit = 0.0;
        private double m_IRefMaxLimit = 0.0;
        private double m_VoutOVFaultLimitMultiplier = 0.0;
        private double m_VoutOVWarnLimitMultiplier = 0.0;
        private double m_VoutUVFaultLimitMultiplier = 0.0;
        private double m_VoutUVWarnLimitMultiplier = 0.0;
        private double m_OCFaultLimitMultiplier = 0.0;
        private double m_CVLimit = 0.0;
        private double m_PGOOD_ON = 0.0;
        private double m_PGOOD_OFF = 0.0;
        private double m_VriseSetting = 0.0;
        private double m_IriseSetting = 0.0;
        /// <summary>
        /// Packed into bits 0-3 of register 135, so only values 0 to 15 survive a write.
        /// </summary>
        private int m_OutputOperationMode = 0;
        /// <summary>
        /// Starts at Signal, which makes both IsVprogUpdateEnable and IsIprogUpdateEnable false
        /// until a refresh sets Analog.
        /// </summary>
        private ControlMode m_OutputControlMode = ControlMode.Signal;
        private int m_OverCurrentProtectionMode = 0;
        private int m_INHIBITActiveHigh = 0;
        private int m_PGOODActiveHigh = 0;

        /// <summary>
        /// Each setter in this region stores the value and raises a change notice, even when the
        /// value is unchanged. None of them touches a change flag; that happens only in the
        /// update-flag methods.
        /// </summary>
        public double VRefMaxLimit
        {
            get => m_VRefMaxLimit;
            set
            {
                m_VRefMaxLimit = value;
                OnPropertyChanged();
            }
        }

        public double IRefMaxLimit
        {
            get => m_IRefMaxLimit;
            set
            {
                m_IRefMaxLimit = value;
                OnPropertyChanged();
            }
        }

        public double VoutOVFaultLimitMultiplier
        {
            get => m_VoutOVFaultLimitMultiplier;
            set
            {
                m_VoutOVFaultLimitMultiplier = value;
                OnPropertyChanged();
            }
        }

        public double VoutOVWarnLimitMultiplier
        {
            get => m_VoutOVWarnLimitMultiplier;
            set
            {
                m_VoutOVWarnLimitMultiplier = value;
                OnPropertyChanged();
            }
        }

        public double VoutUVFaultLimitMultiplier
        {
            get => m_VoutUVFaultLimitMultiplier;
            set
            {
                m_VoutUVFaultLimitMultiplier = value;
                OnPropertyChanged();
            }
        }

        public double VoutUVWarnLimitMultiplier
        {
            get => m_VoutUVWarnLimitMultiplier;
            set
            {
                m_VoutUVWarnLimitMultiplier = value;
                OnPropertyChanged();
            }
        }

        public double OCFaultLimitMultiplier
        {
            get => m_OCFaultLimitMultiplier;
            set
            {
                m_OCFaultLimitMultiplier = value;
                OnPropertyChanged();
            }
        }

        public double CVLimit
        {
            get => m_CVLimit;
            set
            {
                m_CVLimit = value;
                OnPropertyChanged();
            }
        }

        public double PGOOD_ON
        {
            get => m_PGOOD_ON;
            set
            {
                m_PGOOD_ON = value;
                OnPropertyChanged();
            }
        }

        public double PGOOD_OFF
        {
            get => m_PGOOD_OFF;
            set
            {
                m_PGOOD_OFF = value;
                OnPropertyChanged();
            }
        }

        public double VriseSetting
        {
            get => m_VriseSetting;
            set
            {
                m_VriseSetting = value;
                OnPropertyChanged();
            }
        }

        public double IriseSetting
        {
            get => m_IriseSetting;
            set
            {
                m_IriseSetting = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 0 VCCI, 1 VCCP, 2 CCCV, 3 CVCC, 4 CCPP, 5 load impedance; CCCV and CCPP make a current
        /// source, the others a voltage source.
        /// </summary>
        public int OutputOperationMode
        {
            get => m_OutputOperationMode;
            set
            {
                m_OutputOperationMode = value;
                OnPropertyChanged();
            }
        }

        public ControlMode OutputControlMode
        {
            get => m_OutputControlMode;
            set
            {
                m_OutputControlMode = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 0 constant current hiccup, 1 over current protection (latch), 2 constant power over
        /// current protection, 3 constant power.
        /// </summary>
        public int OverCurrentProtectionMode
        {
            get => m_OverCurrentProtectionMode;
            set
            {
                m_OverCurrentProtectionMode = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 1 when START/INHIBIT is active high.
        /// </summary>
        public int INHIBITActiveHigh
        {
            get => m_INHIBITActiveHigh;
            set
            {
                m_INHIBITActiveHigh = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 1 when PGOOD is active high.
        /// </summary>
        public int PGOODActiveHigh
        {
            get => m_PGOODActiveHigh;
            set
            {
                m_PGOODActiveHigh = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Advance Properties

        /// <summary>
        /// The advance settings start at zero, and profile 0 selects only min and max when the
        /// command list is built.
        /// </summary>
        private int m_VProgIProgProfile = 0;
        private double m_VprogRescaleMin = 0.0;
        private double m_VprogRescaleMax = 0.0;
        private double m_VprogRescalePt1 = 0.0;
        private double m_VprogRescalePt2 = 0.0;
        private double m_VProgTurnOnPoint = 0.0;
        private double m_IprogRescaleMin = 0.0;
        private double m_IprogRescaleMax = 0.0;
        private double m_IprogRescalePt1 = 0.0;
        private double m_IprogRescalePt2 = 0.0;
        private double m_IProgTurnOnPoint = 0.0;

        /// <summary>
        /// 0 linear (min and max), 1 linear with turn points (adds pt1 and pt2), 2 nonlinear (adds
        /// the turn on point), 3 nonlinear with floor (no rescale setting).
        /// </summary>
        public int VProgIProgProfile
        {
            get => m_VProgIProgProfile;
            set
            {
                m_VProgIProgProfile = value;
                OnPropertyChanged();
            }
        }

        public double VprogRescaleMin
        {
            get => m_VprogRescaleMin;
            set
            {
                m_VprogRescaleMin = value;
                OnPropertyChanged();
            }
        }

        public double VprogRescaleMax
        {
            get => m_VprogRescaleMax;
            set
            {
                m_VprogRescaleMax = value;
                OnPropertyChanged();
            }
        }

        public double VprogRescalePt1
        {
            get => m_VprogRescalePt1;
            set
            {
                m_VprogRescalePt1 = value;
                OnPropertyChanged();
            }
        }

        public double VprogRescalePt2
        {
            get => m_VprogRescalePt2;
            set
            {
                m_VprogRescalePt2 = value;
                OnPropertyChanged();
            }
        }

        public double VProgTurnOnPoint
        {
            get => m_VProgTurnOnPoint;
            set
            {
                m_VProgTurnOnPoint = value;
                OnPropertyChanged();
            }
        }

        public double IprogRescaleMin
        {
            get => m_IprogRescaleMin;
            set
            {
                m_IprogRescaleMin = value;
                OnPropertyChanged();
            }
        }

        public double IprogRescaleMax
        {
            get => m_IprogRescaleMax;
            set
            {
                m_IprogRescaleMax = value;
                OnPropertyChanged();
            }
        }

        public double IprogRescalePt1
        {
            get => m_IprogRescalePt1;
            set
            {
                m_IprogRescalePt1 = value;
                OnPropertyChanged();
            }
        }

        public double IprogRescalePt2
        {
            get => m_IprogRescalePt2;
            set
            {
                m_IprogRescalePt2 = value;
                OnPropertyChanged();
            }
        }

        public double IProgTurnOnPoint
        {
            get => m_IProgTurnOnPoint;
            set
            {
                m_IProgTurnOnPoint = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Refresh Methods

        /// <summary>
        /// Shows the basic settings of the slot (0-based) from its service, or its second-output
        /// service.
        /// </summary>
        public void RefreshBasicConfigParameters(int activeCaseSlot, bool isSecondOutputActive)
        {
            // Passes the slot and output selection unchanged to the base-class method.
            RefreshOutputTrimConfigParameters(activeCaseSlot, isSecondOutputActive);
        }

        /// <summary>
        /// Shows the advance settings of the slot (0-based) from its service, or its second-output
        /// service.
        /// </summary>
        public void RefreshAdvanceConfigParameters(int activeCaseSlot, bool isSecondOutputActive)
        {
            // The service can be null, and so can its advance list; in either case nothing is
            // refreshed and the flags are left as they were.
            ModuleCommandService moduleCommandService = GetModuleCommandService(activeCaseSlot, isSecondOutputActive);
            if (moduleCommandService != null && moduleCommandService.AdvanceConfigurableCommands != null)
            {
                // Commands whose register low byte is not 139 to 149 fall through the switch and
                // change nothing.
                foreach (CommandSequence command in moduleCommandService.AdvanceConfigurableCommands)
                    RefreshAdvanceConfigParameters(command);
                // The flags are rebuilt from the same command list only after every property has
                // been refreshed from it.
                BasicConfigurationChangeFlag.UpdateFromCommands(AdvanceConfigurationChangeFlags, moduleCommandService.AdvanceConfigurableCommands);
            }
        }

        public override void RefreshBasicConfigParameters(CommandSequence command)
        {
            if (command != null)
            {
                // The base override runs first for every command, and this switch then runs as
                // well, so a register handled by the base class is not stopped here.
                base.RefreshBasicConfigParameters(command);
                // Example: for data bytes that convert to 0x0213, the operation mode is 0x3, the
                // control mode is (0x21 & 0x0F) = 1, and the over current protection mode is 0x2.
                int value = Command.ConvertDataByteToHex(command.Data);
                switch (command.Register & 0xFF)
                {
                    case ModuleConfigRegister:
                        OutputOperationMode = value & 0x0F;
                        // The 4-bit field is cast directly to ControlMode, so a value with no
                        // named enum member still passes through as a number.
                        OutputControlMode = (ControlMode)((value >> 4) & 0x0F);
                        OverCurrentProtectionMode = (value >> 8) & 0x0F;
                        break;
                    case IOActiveRegister:
                        // Example: a value of 0b10 gives PGOOD active low (0) and INHIBIT active
                        // high (1).
                        PGOODActiveHigh = value & 1;
                        INHIBITActiveHigh = (value >> 1) & 1;
                        break;
                    case VRefMaxLimitRegister:
                        // double.Parse throws FormatException on text that is not a number and
                        // ArgumentNullException on null ActualData. Such an exception leaves the
                        // remaining commands of the caller's loop unrefreshed.
                        VRefMaxLimit = double.Parse(command.ActualData);
                        break;
                    case IRefMaxLimitRegister:
                        IRefMaxLimit = double.Parse(command.ActualData);
                        break;
                    case VoutOVFaultLimitMultiplierRegister:
                        VoutOVFaultLimitMultiplier = double.Parse(command.ActualData);
                        break;
                    case VoutOVWarnLimitMultiplierRegister:
                        VoutOVWarnLimitMultiplier = double.Parse(command.ActualData);
                        break;
                    case VoutUVFaultLimitMultiplierRegister:
                        VoutUVFaultLimitMultiplier = double.Parse(command.ActualData);
                        break;
                    case VoutUVWarnLimitMultiplierRegister:
                        VoutUVWarnLimitMultiplier = double.Parse(command.ActualData);
                        break;
                    case OCFaultLimitMultiplierRegister:
                        OCFaultLimitMultiplier = double.Parse(command.ActualData);
                        break;
                    case CVLimitRegister:
                        CVLimit = double.Parse(command.ActualData);
                        break;
                    case PGOODOnRegister:
                        PGOOD_ON = double.Parse(command.ActualData);
                        break;
                    case PGOODOffRegister:
                        PGOOD_OFF = double.Parse(command.ActualData);
                        break;
                    case VriseSettingRegister:
                        VriseSetting = double.Parse(command.ActualData);
                        break;
                    case IriseSettingRegister:
                        IriseSetting = double.Parse(command.ActualData);
                        break;
                }
            }
        }

        /// <summary>
        /// Shows the value of one advance command, matched on its register low byte.
        /// </summary>
        public void RefreshAdvanceConfigParameters(CommandSequence command)
        {
            if (command != null)
            {
                switch (command.Register & 0xFF)
                {
                    case VProgIProgProfileRegister:
                        // The profile is parsed as an integer, so text such as "1.0" throws here,
                        // while every other advance value is read as a double.
                        VProgIProgProfile = int.Parse(command.ActualData);
                        break;
                    case VprogRescaleRegister:
                        VprogRescaleMin = double.Parse(command.ActualData);
                        break;
                    case VprogRescaleRegister + 1:
                        VprogRescaleMax = double.Parse(command.ActualData);
                        break;
                    case VprogRescaleRegister + 2:
                        VprogRescalePt1 = double.Parse(command.ActualData);
                        break;
                    case VprogRescaleRegister + 3:
                        VprogRescalePt2 = double.Parse(command.ActualData);
                        break;
                    case VprogRescaleRegister + 4:
                        VProgTurnOnPoint = double.Parse(command.ActualData);
                        break;
                    case IprogRescaleRegister:
                        IprogRescaleMin = double.Parse(command.ActualData);
                        break;
                    case IprogRescaleRegister + 1:
                        IprogRescaleMax = double.Parse(command.ActualData);
                        break;
                    case IprogRescaleRegister + 2:
                        IprogRescalePt1 = double.Parse(command.ActualData);
                        break;
                    case IprogRescaleRegister + 3:
                        IprogRescalePt2 = double.Parse(command.ActualData);
                        break;
                    case IprogRescaleRegister + 4:
                        IProgTurnOnPoint = double.Parse(command.ActualData);
                        break;
                }
            }
        }

        /// <summary>
        /// Simulation: the values come from the change flags of the loaded profile.
        /// </summary>
        public void UpdateOutputConfigParametersAtSimulationMode(int activeCaseSlot)
        {
            // The shown values are rebuilt by replaying each flag's CommandReference through the
            // refresh methods. Null flags are skipped, and a null CommandReference does nothing
            // because both refresh methods ignore a null command. The slot argument is not used in
            // this path.
            if (BasicConfigurationChangeFlags != null)
            {
                foreach (BasicConfigurationChangeFlag configFlag in BasicConfigurationChangeFlags)
                {
                    if (configFlag != null)
                        RefreshBasicConfigParameters(configFlag.CommandReference);
                }
            }
            // Advance flags are replayed after the basic ones, using the advance switch, which
            // only reacts to registers 139 to 149.
            if (AdvanceConfigurationChangeFlags != null)
            {
                foreach (BasicConfigurationChangeFlag configFlag in AdvanceConfigurationChangeFlags)
                {
                    if (configFlag != null)
                        RefreshAdvanceConfigParameters(configFlag.CommandReference);
                }
            }
        }

        #endregion

        #region Update Flag Methods

        /// <summary>
        /// Puts the shown advance setting behind a register low byte (139 to 149) into its flag and
        /// marks it for writing.
        /// </summary>
        public void UpdateAdvanceConfigFlagNumericParameters(int baseRegister)
        {
            // Looks up the advance flag for the register; when none is found, nothing is selected
            // and IsAdvanceConfigUpdateEnable is left unchanged.
            BasicConfigurationChangeFlag configFlag = BasicConfigurationChangeFlag.GetConfigFlag(AdvanceConfigurationChangeFlags, baseRegister, true);
            if (configFlag != null)
            {
                // SetAdvanceConfigData returns false for any register outside 139 to 149. Example:
                // a flag found for 150 is neither filled nor selected.
                if (SetAdvanceConfigData(configFlag.CommandReference))
                {
                    // Selection uses the first output's advance commands, whichever output is
                    // active.
                    configFlag.SelectForUpdate(GetAdvanceConfigurableCommands());
                    // Once set, this stays true until ResetAdvanceConfigurationFlags clears it,
                    // even if later edits fail to match.
                    IsAdvanceConfigUpdateEnable = true;
                }
            }
        }

        /// <summary>
        /// Puts the operation mode, control mode and over current protection mode into the module
        /// configuration flag.
        /// </summary>
        public void UpdateModuleConfigFlag(bool isSecondOutputActive)
        {
            // The base method receives register 135; the bit packing of the three modes for that
            // register happens in SetBasicConfigData below.
            UpdateBasicConfigFlagNumericParameters(ModuleConfigRegister, isSecondOutputActive);
        }

        /// <summary>
        /// Puts the PGOOD and INHIBIT active levels into the IO active flag.
        /// </summary>
        public void UpdateConfigFlagModule_IO_ACTIVE(bool isSecondOutputActive)
        {
            // Register 150 is packed in SetBasicConfigData, where only bits 0 and 1 are replaced.
            UpdateBasicConfigFlagNumericParameters(IOActiveRegister, isSecondOutputActive);
        }

        /// <summary>
        /// Builds the list of advance commands the profile needs, from the service of this slot:
        /// the Vprog (voltage source) or Iprog (current source) rescale settings of the profile,
        /// then the profile register last.
        /// </summary>
        public void SetAdvanceCommandListBaseOnActiveProfile()
        {
            // SlotNumber counts from 1 while service lookups are 0-based, so slot 1 uses index 0.
            // The advance list is always built for the first output.
            ModuleCommandService moduleCommandService = GetModuleCommandService(SlotNumber - 1, false);
            if (moduleCommandService != null && moduleCommandService.AdvanceConfigurableCommands != null)
            {
                List<int> baseRegisters = new List<int>();
                // Analog control picks the Vprog block for a voltage source or the Iprog block for
                // a current source. Under any other control mode the value is 0, and only the
                // profile register is added.
                int rescaleRegister = IsVprogUpdateEnable ? VprogRescaleRegister : IsIprogUpdateEnable ? IprogRescaleRegister : 0;
                if (rescaleRegister > 0)
                {
                    int rescaleCount;
                    // Profile 0 adds min and max, profile 1 adds pt1 and pt2 as well, and profile
                    // 3 adds nothing. Any other value, including 2 and out-of-range numbers such
                    // as 7, takes the default and adds all five. Example: a current source under
                    // Analog with profile 1 gives 145, 146, 147, 148 and then 139.
                    switch (VProgIProgProfile)
                    {
                        case 0:
                            rescaleCount = 2;
                            break;
                        case 1:
                            rescaleCount = 4;
                            break;
                        case 3:
                            rescaleCount = 0;
                            break;
                        default:
                            rescaleCount = 5;
                            break;
                    }
                    for (int i = 0; i < rescaleCount; i++)
                        baseRegisters.Add(rescaleRegister + i);
                }
                // Added after the loop so that it is the last entry and is therefore sent after
                // the rescale values.
                baseRegisters.Add(VProgIProgProfileRegister);

                List<CommandSequence> commandList = new List<CommandSequence>();
                foreach (int baseRegister in baseRegisters)
                {
                    // Matches on the low byte and takes the first hit. A register with no command
                    // in the service is skipped, so the list can be shorter than baseRegisters,
                    // but it keeps the order of baseRegisters and not the order of the service.
                    CommandSequence command = moduleCommandService.AdvanceConfigurableCommands.FirstOrDefault(cmd => (cmd.Register & 0xFF) == baseRegister);
                    if (command != null)
                        commandList.Add(command);
                }
                // Replaces any earlier list;
                // UpdateAdvanceConfigFlagsBaseOnGeneratedCommandSequenceList reads it from here.
                moduleCommandService.AdvanceConfigCommandListBaseOnProfile = commandList;
            }
        }

        /// <summary>
        /// Selects exactly the advance flags whose register is in the profile's command list.
        /// </summary>
        public void UpdateAdvanceConfigFlagsBaseOnGeneratedCommandSequenceList()
        {
            ModuleCommandService moduleCommandService = GetModuleCommandService(SlotNumber - 1, false);
            // When there is no service or no stored list, commandList is null and every advance
            // flag below ends up deselected.
            List<CommandSequence> commandList = moduleCommandService != null ? moduleCommandService.AdvanceConfigCommandListBaseOnProfile : null;
            if (AdvanceConfigurationChangeFlags != null)
            {
                foreach (BasicConfigurationChangeFlag configFlag in AdvanceConfigurationChangeFlags)
                {
                    if (configFlag != null && configFlag.CommandReference != null)
                    {
                        // Compares the full Register values, not only the low byte as elsewhere in
                        // this class. moduleCommandService is non-null whenever isInList is true,
                        // because a non-null list only comes from a service.
                        bool isInList = commandList != null && commandList.Any(cmd => cmd.Register == configFlag.CommandReference.Register);
                        // A flag outside the list is deselected, and a listed flag that is not yet
                        // selected is selected; one already selected is left alone, so its
                        // selection is not done again.
                        if (!isInList)
                            configFlag.CommandReference.Select = false;
                        else if (!configFlag.CommandReference.Select)
                            configFlag.SelectForUpdate(moduleCommandService.AdvanceConfigurableCommands);
                    }
                }
            }
        }

        #endregion

        #region Update Command Methods

        /// <summary>
        /// Each advance command of the slot's service is sent by the next write only when its flag
        /// is selected, and then with the flag's value.
        /// </summary>
        public void UpdateAdvanceConfigParameters()
        {
            // The first output's advance commands are passed, or null when the slot has no
            // service.
            BasicConfigurationChangeFlag.UpdateCommands(AdvanceConfigurationChangeFlags, GetAdvanceConfigurableCommands());
        }

        /// <summary>
        /// Simulation: takes the defaults of the module model and puts them into the commands of
        /// this slot's service (or second-output service).
        /// </summary>
        public void UpdateCommandServicesSimulationMode(bool isSecondOutActive, ModuleNPModel moduleDefaultSettings)
        {
            if (moduleDefaultSettings != null)
            {
                // The trims are reset to zero and not taken from the model; they are base-class
                // properties.
                VRefTrim = 0.0;
                IRefTrim = 0.0;
                VRefMaxLimit = moduleDefaultSettings.VRefMaxLimit;
                IRefMaxLimit = moduleDefaultSettings.IRefMaxLimit;
                VoutOVFaultLimitMultiplier = moduleDefaultSettings.VoutOVFaultLimitMultiplier;
                VoutOVWarnLimitMultiplier = moduleDefaultSettings.VoutOVWarnLimitMultiplier;
                VoutUVFaultLimitMultiplier = moduleDefaultSettings.VoutUVFaultLimitMultiplier;
                VoutUVWarnLimitMultiplier = moduleDefaultSettings.VoutUVWarnLimitMultiplier;
                OCFaultLimitMultiplier = moduleDefaultSettings.OCFaultLimitMultiplier;
                CVLimit = moduleDefaultSettings.CVLimit;
                PGOOD_ON = moduleDefaultSettings.PGOOD_ON;
                PGOOD_OFF = moduleDefaultSettings.PGOOD_OFF;
                VriseSetting = moduleDefaultSettings.VriseSetting;
                IriseSetting = moduleDefaultSettings.IriseSetting;
                OutputOperationMode = moduleDefaultSettings.OutputOperationMode;
                // The model holds the control mode as a number, which is cast to the enum.
                OutputControlMode = (ControlMode)moduleDefaultSettings.OutputControlMode;
                OverCurrentProtectionMode = moduleDefaultSettings.OverCurrentProtectionMode;
                INHIBITActiveHigh = moduleDefaultSettings.INHIBITActiveHigh;
                PGOODActiveHigh = moduleDefaultSettings.PGOODActiveHigh;
                VProgIProgProfile = moduleDefaultSettings.VProgIProgProfile;
                VprogRescaleMin = moduleDefaultSettings.VprogRescaleMin;
                VprogRescaleMax = moduleDefaultSettings.VprogRescaleMax;
                VprogRescalePt1 = moduleDefaultSettings.VprogRescalePt1;
                VprogRescalePt2 = moduleDefaultSettings.VprogRescalePt2;
                VProgTurnOnPoint = moduleDefaultSettings.VProgTurnOnPoint;
                IprogRescaleMin = moduleDefaultSettings.IprogRescaleMin;
                IprogRescaleMax = moduleDefaultSettings.IprogRescaleMax;
                IprogRescalePt1 = moduleDefaultSettings.IprogRescalePt1;
                IprogRescalePt2 = moduleDefaultSettings.IprogRescalePt2;
                IProgTurnOnPoint = moduleDefaultSettings.IProgTurnOnPoint;

                // The properties are all set before this point, because SetBasicConfigData and
                // SetAdvanceConfigData copy the current property values into the commands.
                ModuleCommandService moduleCommandService = GetModuleCommandService(SlotNumber - 1, isSecondOutActive);
                if (moduleCommandService != null)
                {
                    if (moduleCommandService.ConfigurableCommands != null)
                    {
                        // The return value is ignored, so commands whose register neither the base
                        // nor this override handles keep their existing data.
                        foreach (CommandSequence command in moduleCommandService.ConfigurableCommands)
                            SetBasicConfigData(command);
                    }
                    if (moduleCommandService.AdvanceConfigurableCommands != null)
                    {
                        // Advance commands are filled for whichever service was chosen, including
                        // a second-output service.
                        foreach (CommandSequence command in moduleCommandService.AdvanceConfigurableCommands)
                            SetAdvanceConfigData(command);
                    }
                }
            }
        }

        #endregion

        #region Verification, Summary and Reset Methods

        /// <summary>
        /// After the read back: compares the selected basic flags with the output's service, and
        /// for a single-output module the sent advance flags, and records each result.
        /// </summary>
        public void ExecuteConfigVerification(bool isModuleDualOutput, bool isSecondOutputActive)
        {
            // The basic flags are checked against the active output's commands.
            bool isUpdateSuccessful = BasicConfigurationChangeFlag.ExecuteVerification(BasicConfigurationChangeFlags, GetConfigurableCommands(isSecondOutputActive));
            // A dual-output module and a write without advance edits skip advance verification, so
            // those flags add nothing to the result.
            if (!isModuleDualOutput && IsAdvanceConfigUpdateEnable)
                isUpdateSuccessful &= BasicConfigurationChangeFlag.ExecuteVerification(AdvanceConfigurationChangeFlags, GetAdvanceConfigurableCommands());
            // Example: an earlier true with a failure now gives false, and that false remains even
            // if a later call succeeds.
            IsUpdateSuccessful &= isUpdateSuccessful;
        }

        /// <summary>
        /// One line per selected basic and advance flag.
        /// </summary>
        public string GetUpdateSummaryStatus()
        {
            List<string> summary = new List<string>();
            summary.AddRange(BasicConfigurationChangeFlag.GetSelectedEventLogDetails(BasicConfigurationChangeFlags));
            summary.AddRange(BasicConfigurationChangeFlag.GetSelectedEventLogDetails(AdvanceConfigurationChangeFlags));
            // With no selected flags this returns an empty string.
            return string.Join(Environment.NewLine, summary);
        }

        public void ResetConfigurationUpdateFlags(bool isSecondOutputActive)
        {
            // Basic flags are reset first, then advance flags; the second step also clears
            // IsAdvanceConfigUpdateEnable.
            ResetBasicConfigurationFlags(isSecondOutputActive);
            ResetAdvanceConfigurationFlags(isSecondOutputActive);
        }

        /// <summary>
        /// The advance settings belong to the first output only.
        /// </summary>
        public void ResetAdvanceConfigurationFlags(bool isSecondOutputActive)
        {
            // Always resets against the first output's advance commands, whatever output argument
            // is passed.
            BasicConfigurationChangeFlag.Reset(AdvanceConfigurationChangeFlags, GetAdvanceConfigurableCommands());
            // From now on the next write skips advance commands until another advance edit sets
            // this again.
            IsAdvanceConfigUpdateEnable = false;
        }

        #endregion

        #region Protected and Private Methods

        /// <summary>
        /// The module configuration register holds the operation mode (bits 0-3), the control mode
        /// (bits 4-7) and the over current protection mode (bits 8-11); the IO active register
        /// holds PGOOD (bit 0) and INHIBIT (bit 1) active high.
        /// </summary>
        protected override bool SetBasicConfigData(CommandSequence command)
        {
            // The base class handles its own registers first; when it does, its result stands and
            // nothing here runs.
            if (base.SetBasicConfigData(command))
                return true;
            // The current value is read first so that bits outside the fields replaced below are
            // kept.
            int value = Command.ConvertDataByteToHex(command.Data);
            switch (command.Register & 0xFF)
            {
                case ModuleConfigRegister:
                    // Each field is masked to 4 bits so an out-of-range mode cannot spill into its
                    // neighbour. Example: a current value of 0xA123 with modes 2, 1 and 3 gives
                    // 0xA000 | 0x2 | 0x10 | 0x300 = 0xA312.
                    value = (value & ~0x0FFF) | (OutputOperationMode & 0x0F) | (((int)OutputControlMode & 0x0F) << 4) | ((OverCurrentProtectionMode & 0x0F) << 8);
                    // Only the low 16 bits are written back, high byte first. Example: 0xA312
                    // becomes bytes 0xA3 then 0x12.
                    command.Data = new byte[] { (byte)(value >> 8), (byte)value };
                    return true;
                case IOActiveRegister:
                    // Example: a current value of 0x0005 with PGOOD 0 and INHIBIT 1 gives 0x0004 |
                    // 0 | 0x2 = 0x0006.
                    value = (value & ~0x03) | (PGOODActiveHigh & 1) | ((INHIBITActiveHigh & 1) << 1);
                    command.Data = new byte[] { (byte)(value >> 8), (byte)value };
                    return true;
                case VRefMaxLimitRegister:
                    // ToString uses the current culture, like the double.Parse on the refresh
                    // side, so a read-back compares in the same format.
                    command.ActualData = VRefMaxLimit.ToString();
                    return true;
                case IRefMaxLimitRegister:
                    command.ActualData = IRefMaxLimit.ToString();
                    return true;
                case VoutOVFaultLimitMultiplierRegister:
                    command.ActualData = VoutOVFaultLimitMultiplier.ToString();
                    return true;
                case VoutOVWarnLimitMultiplierRegister:
                    command.ActualData = VoutOVWarnLimitMultiplier.ToString();
                    return true;
                case VoutUVFaultLimitMultiplierRegister:
                    command.ActualData = VoutUVFaultLimitMultiplier.ToString();
                    return true;
                case VoutUVWarnLimitMultiplierRegister:
                    command.ActualData = VoutUVWarnLimitMultiplier.ToString();
                    return true;
                case OCFaultLimitMultiplierRegister:
                    command.ActualData = OCFaultLimitMultiplier.ToString();
                    return true;
                case CVLimitRegister:
                    command.ActualData = CVLimit.ToString();
                    return true;
                case PGOODOnRegister:
                    command.ActualData = PGOOD_ON.ToString();
                    return true;
                case PGOODOffRegister:
                    command.ActualData = PGOOD_OFF.ToString();
                    return true;
                case VriseSettingRegister:
                    command.ActualData = VriseSetting.ToString();
                    return true;
                case IriseSettingRegister:
                    command.ActualData = IriseSetting.ToString();
                    return true;
                default:
                    // Returning false tells the caller that the register is not a basic setting of
                    // this class.
                    return false;
            }
        }

        /// <summary>
        /// Puts the shown advance setting behind the command's register low byte into the command;
        /// false when there is none.
        /// </summary>
        private bool SetAdvanceConfigData(CommandSequence command)
        {
            // Mirrors the advance refresh switch: each register written here is parsed back by the
            // same case there.
            switch (command.Register & 0xFF)
            {
                case VProgIProgProfileRegister:
                    // Written as integer text, which matches the int.Parse used on refresh.
                    command.ActualData = VProgIProgProfile.ToString();
                    return true;
                case VprogRescaleRegister:
                    command.ActualData = VprogRescaleMin.ToString();
                    return true;
                case VprogRescaleRegister + 1:
                    command.ActualData = VprogRescaleMax.ToString();
                    return true;
                case VprogRescaleRegister + 2:
                    command.ActualData = VprogRescalePt1.ToString();
                    return true;
                case VprogRescaleRegister + 3:
                    command.ActualData = VprogRescalePt2.ToString();
                    return true;
                case VprogRescaleRegister + 4:
                    command.ActualData = VProgTurnOnPoint.ToString();
                    return true;
                case IprogRescaleRegister:
                    command.ActualData = IprogRescaleMin.ToString();
                    return true;
                case IprogRescaleRegister + 1:
                    command.ActualData = IprogRescaleMax.ToString();
                    return true;
                case IprogRescaleRegister + 2:
                    command.ActualData = IprogRescalePt1.ToString();
                    return true;
                case IprogRescaleRegister + 3:
                    command.ActualData = IprogRescalePt2.ToString();
                    return true;
                case IprogRescaleRegister + 4:
                    command.ActualData = IProgTurnOnPoint.ToString();
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// CCCV (2) and CCPP (4) make a current source; every other operation mode a voltage source.
        /// </summary>
        private bool IsVoltageSourceMode()
        {
            // Example: operation mode 5 (load impedance) counts as a voltage source, and so does
            // any value outside 0 to 5.
            return OutputOperationMode != 2 && OutputOperationMode != 4;
        }

        /// <summary>
        /// The advance commands of this slot's first-output service.
        /// </summary>
        private List<CommandSequence> GetAdvanceConfigurableCommands()
        {
            // Always the first-output service, so every advance lookup in this class ignores the
            // second output.
            ModuleCommandService moduleCommandService = GetModuleCommandService(SlotNumber - 1, false);
            return moduleCommandService != null ? moduleCommandService.AdvanceConfigurableCommands : null;
        }

        #endregion
    }
}
