using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CytaLio;
using RenreFen.Services;

namespace RenreFen.Models
{
    /// <summary>
    /// Output trim of one module slot (Vref trim, register low byte 133, and Iref trim, 134) and
    /// the change flags that carry its edits to the module. ModuleConfigurableParameters extends
    /// it with the rest of the module's configuration.
    /// </summary>
    public class ModuleBasicConfigParameters : INotifyPropertyChanged
    {
        /// <summary>
        /// How the output is set: by its own signal, by an external analog input or by
        /// communication (the digital mode).
        /// </summary>
        public enum ControlMode { Signal = 0, Analog = 1, Digital = 2 }

        protected const int VRefTrimRegister = 133;
        protected const int IRefTrimRegister = 134;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Properties

        private int m_SlotNumber = 1;
        private double m_VRefTrim = 0.0;
        private double m_IRefTrim = 0.0;

        /// <summary>
        /// Slot of the module, from 1.
        /// </summary>
        public int SlotNumber
        {
            get => m_SlotNumber;
            set
            {
                m_SlotNumber = value;
                OnPropertyChanged();
            }
        }

        private bool m_IsModuleMemberOfGroup = false;

        /// <summary>
        /// True when a case group holds the module; shown on the configuration screen.
        /// </summary>
        public bool IsModuleMemberOfGroup
        {
            get => m_IsModuleMemberOfGroup;
            set
            {
                m_IsModuleMemberOfGroup = value;
                OnPropertyChanged();
            }
        }

        public bool IsWritePolled { get; set; }
        public bool IsReadPolled { get; set; }

        public double VRefTrim
        {
            get => m_VRefTrim;
            set
            {
                m_VRefTrim = value;
                OnPropertyChanged();
            }
        }

        public double IRefTrim
        {
            get => m_IRefTrim;
            set
            {
                m_IRefTrim = value;
                OnPropertyChanged();
            }
        }

        public List<BasicConfigurationChangeFlag> BasicConfigurationChangeFlags { get; set; } = new List<BasicConfigurationChangeFlag>();

        #endregion

        #region Public Methods

        /// <summary>
        /// Shows the trim of the slot (0-based) from the configurable commands of its service, or
        /// of its second-output service.
        /// </summary>
        public void RefreshOutputTrimConfigParameters(int activeCaseSlot, bool isSecondOutputActive)
        {
            ModuleCommandService moduleCommandService = GetModuleCommandService(activeCaseSlot, isSecondOutputActive);
            if (moduleCommandService != null && moduleCommandService.ConfigurableCommands != null)
            {
                foreach (CommandSequence command in moduleCommandService.ConfigurableCommands)
                    RefreshBasicConfigParameters(command);
                BasicConfigurationChangeFlag.UpdateFromCommands(BasicConfigurationChangeFlags, moduleCommandService.ConfigurableCommands);
            }
        }

        /// <summary>
        /// Shows the value of one configurable command, matched on its register low byte; other
        /// registers are ignored.
        /// </summary>
        public virtual void RefreshBasicConfigParameters(CommandSequence command)
        {
            if (command != null)
            {
                switch (command.Register & 0xFF)
                {
                    case VRefTrimRegister:
                        VRefTrim = double.Parse(command.ActualData);
                        break;
                    case IRefTrimRegister:
                        IRefTrim = double.Parse(command.ActualData);
                        break;
                }
            }
        }

        /// <summary>
        /// Simulation: the trim comes from the simulated service of the slot (0-based).
        /// </summary>
        public void UpdateOutputTrimConfigParametersSimulation(int activeCaseSlot)
        {
            RefreshOutputTrimConfigParameters(activeCaseSlot, false);
        }

        /// <summary>
        /// Puts the shown value behind a register low byte into its change flag and marks it for
        /// writing. Registers with no value here are ignored.
        /// </summary>
        public void UpdateBasicConfigFlagNumericParameters(int baseRegister, bool isSecondOutputActive)
        {
            BasicConfigurationChangeFlag configFlag = BasicConfigurationChangeFlag.GetConfigFlag(BasicConfigurationChangeFlags, baseRegister, true);
            if (configFlag != null)
            {
                if (SetBasicConfigData(configFlag.CommandReference))
                    configFlag.SelectForUpdate(GetConfigurableCommands(isSecondOutputActive));
            }
        }

        /// <summary>
        /// Each configurable command of the slot's service is sent by the next write only when its
        /// flag is selected, and then with the flag's value.
        /// </summary>
        public void UpdateBasicConfigParameters(bool isSecondOutputActive)
        {
            BasicConfigurationChangeFlag.UpdateCommands(BasicConfigurationChangeFlags, GetConfigurableCommands(isSecondOutputActive));
        }

        public void ResetBasicConfigurationFlags(bool isSecondOutputActive)
        {
            BasicConfigurationChangeFlag.Reset(BasicConfigurationChangeFlags, GetConfigurableCommands(isSecondOutputActive));
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Puts the shown value behind the command's register low byte into the command; false
        /// when there is no value here for that register.
        /// </summary>
        protected virtual bool SetBasicConfigData(CommandSequence command)
        {
            switch (command.Register & 0xFF)
            {
                case VRefTrimRegister:
                    command.ActualData = VRefTrim.ToString();
                    return true;
                case IRefTrimRegister:
                    command.ActualData = IRefTrim.ToString();
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The service of a slot (0-based) for the first or second output; null when there is none.
        /// </summary>
        protected static ModuleCommandService GetModuleCommandService(int slot, bool isSecondOutputActive)
        {
            List<ModuleCommandService> moduleCommandServices = isSecondOutputActive ? MainCommandServices.ModuleCommandServiceOutput2 : MainCommandServices.ModuleCommandService;
            if (moduleCommandServices != null && slot >= 0 && slot < moduleCommandServices.Count)
                return moduleCommandServices[slot];
            return null;
        }

        /// <summary>
        /// The configurable commands of this slot's service.
        /// </summary>
        protected List<CommandSequence> GetConfigurableCommands(bool isSecondOutputActive)
        {
            ModuleCommandService moduleCommandService = GetModuleCommandService(SlotNumber - 1, isSecondOutputActive);
            return moduleCommandService != null ? moduleCommandService.ConfigurableCommands : null;
        }

        #endregion
    }
}
