using CytaLio;
using RenreFen.Models;
using RenreFen.Services;
using System;
using System.Collections.Generic;
using static RenreFen.Services.AutoDetection;

namespace RenreFen.ViewModels
{
    /// <summary>
    /// View model for the dashboard: the case input meters and the 16 slot tiles, filled from the
    /// case and module command services. Tile i shows the module of slot i + 1. On the NP05 and
    /// NP08 cases (models 83-105 and 83-108) tiles 9 to 16 show output 2 of slots 1 to 8.
    /// </summary>
    public class DashboardViewModel : ViewModelBase, IPageViewModel
    {
        private bool m_IsAppOnline = false;
        private DeviceConfiguration.ModuleState[] m_ActiveModuleStates;
        private string m_CaseModel = "";
        private ModuleBasicParameters[] m_SlotParameters = new ModuleBasicParameters[Device.MaxSlot];

        public DashboardViewModel()
        {
            CaseBasicParameters = new CaseBasicParameters();
            // Each tile keeps its slot number, because the view hands these objects to the tiles
            // after it has numbered the tiles' own objects.
            for (int i = 0; i < m_SlotParameters.Length; i++)
            {
                m_SlotParameters[i] = new ModuleBasicParameters();
                m_SlotParameters[i].SlotNumber = i + 1;
            }
        }

        #region Properties
        public bool IsAppOnline
        {
            get
            {
                return m_IsAppOnline;
            }
            set
            {
                m_IsAppOnline = value;
                OnPropertyChanged("IsAppOnline");
            }
        }

        /// <summary>
        /// One state per tile. The view copies them to the tiles when PropertyChanged is raised.
        /// </summary>
        public DeviceConfiguration.ModuleState[] ActiveModuleStates
        {
            get
            {
                return m_ActiveModuleStates;
            }
            set
            {
                m_ActiveModuleStates = value;
                OnPropertyChanged("ActiveModuleStates");
            }
        }

        public CaseBasicParameters CaseBasicParameters { get; }
        public ModuleBasicParameters CaseSlot1BasicParameters => m_SlotParameters[0];
        public ModuleBasicParameters CaseSlot2BasicParameters => m_SlotParameters[1];
        public ModuleBasicParameters CaseSlot3BasicParameters => m_SlotParameters[2];
        public ModuleBasicParameters CaseSlot4BasicParameters => m_SlotParameters[3];
        public ModuleBasicParameters CaseSlot5BasicParameters => m_SlotParameters[4];
        public ModuleBasicParameters CaseSlot6BasicParameters => m_SlotParameters[5];
        public ModuleBasicParameters CaseSlot7BasicParameters => m_SlotParameters[6];
        public ModuleBasicParameters CaseSlot8BasicParameters => m_SlotParameters[7];
        public ModuleBasicParameters CaseSlot9BasicParameters => m_SlotParameters[8];
        public ModuleBasicParameters CaseSlot10BasicParameters => m_SlotParameters[9];
        public ModuleBasicParameters CaseSlot11BasicParameters => m_SlotParameters[10];
        public ModuleBasicParameters CaseSlot12BasicParameters => m_SlotParameters[11];
        public ModuleBasicParameters CaseSlot13BasicParameters => m_SlotParameters[12];
        public ModuleBasicParameters CaseSlot14BasicParameters => m_SlotParameters[13];
        public ModuleBasicParameters CaseSlot15BasicParameters => m_SlotParameters[14];
        public ModuleBasicParameters CaseSlot16BasicParameters => m_SlotParameters[15];
        #endregion

        #region Command selection
        /// <summary>
        /// Selects the monitoring commands the dashboard shows, so the refresh methods can skip
        /// the others: case status 0x70-0x78 and readings 0xB4-0xC1; module status 0x70-0x78,
        /// enable 0x84, readings 0xB0-0xB2 and temperatures 0xB7-0xBA.
        /// </summary>
        public void InitializedCommandForDashboardOnly()
        {
            if (MainCommandServices.CaseCommandService.MonitoringCommands != null)
            {
                foreach (CommandSequence command in MainCommandServices.CaseCommandService.MonitoringCommands)
                {
                    command.Select = (command.Register >= 0x70 && command.Register <= 0x78) ||
                                     (command.Register >= 0xB4 && command.Register <= 0xC1);
                }
            }

            SelectModuleDashboardCommands(MainCommandServices.ModuleCommandService);
            SelectModuleDashboardCommands(MainCommandServices.ModuleCommandServiceOutput2);
        }

        /// <summary>
        /// Selects the case control command 0x84 (power and enable bits).
        /// </summary>
        public void InitializedControlCommandForDashboardOnly()
        {
            if (MainCommandServices.CaseCommandService.ControlCommands != null)
            {
                foreach (CommandSequence command in MainCommandServices.CaseCommandService.ControlCommands)
                {
                    command.Select = command.Register == 0x84;
                }
            }
        }

        private void SelectModuleDashboardCommands(List<ModuleCommandService> moduleCommandServices)
        {
            if (moduleCommandServices != null)
            {
                foreach (ModuleCommandService moduleCommandService in moduleCommandServices)
                {
                    if (moduleCommandService?.MonitoringCommands != null)
                    {
                        foreach (CommandSequence command in moduleCommandService.MonitoringCommands)
                        {
                            byte register = GetModuleLSBRegister(command.Register);
                            command.Select = (register >= 0x70 && register <= 0x78) || register == 0x84 ||
                                             (register >= 0xB0 && register <= 0xB2) ||
                                             (register >= 0xB7 && register <= 0xBA);
                        }
                    }
                }
            }
        }
        #endregion

        #region Refresh
        /// <summary>
        /// Registers up to 0xFF belong to the case. Above that the high byte is the module
        /// address: Module1..Module16 go to tiles 1-16, Module1_V2..Module8_V2 (output 2) to the
        /// upper tiles of an NP05/NP08 case.
        /// </summary>
        public void RefreshBasicParameters(Command command)
        {
            if (command == null)
                return;

            if (command.Register <= 0xFF)
            {
                CaseBasicParameters.RefreshParameters(command);
            }
            else
            {
                var moduleAddresses = (DeviceConfiguration.ModuleAddress[])Enum.GetValues(typeof(DeviceConfiguration.ModuleAddress));
                int index = Array.IndexOf(moduleAddresses, (DeviceConfiguration.ModuleAddress)GetModuleMSBRegister(command.Register));
                if (index >= 0 && index < Device.MaxModule)
                {
                    m_SlotParameters[index].RefreshModuleParameters(command);
                }
                else if (index >= 16 && index < 24 && IsOutput2OnUpperTiles())
                {
                    m_SlotParameters[index - 8].RefreshModuleParameters(command);
                }
            }
        }

        public void RefreshCaseBasicParameters(bool isUpdateSelectedCommandOnly)
        {
            if (MainCommandServices.CaseCommandService.MonitoringCommands != null)
            {
                foreach (CommandSequence command in MainCommandServices.CaseCommandService.MonitoringCommands)
                {
                    if (!isUpdateSelectedCommandOnly || command.Select)
                        CaseBasicParameters.RefreshParameters(command);
                }
            }
        }

        public void RefreshModuleBasicParameters(bool isUpdateSelectedCommandOnly)
        {
            RefreshTiles(MainCommandServices.ModuleCommandService, 0, Device.MaxModule, isUpdateSelectedCommandOnly, false);
        }

        /// <summary>
        /// Output 2 of slots 1-8 into tiles 9-16, on the NP05 and NP08 cases only.
        /// </summary>
        public void RefreshModuleBasicParametersForNP05AndNP08(bool isUpdateSelectedCommandOnly)
        {
            if (IsOutput2OnUpperTiles())
                RefreshTiles(MainCommandServices.ModuleCommandServiceOutput2, 8, 8, isUpdateSelectedCommandOnly, false);
        }

        /// <summary>
        /// Refreshes each tile's enable state from its module's 0x84 command.
        /// </summary>
        public void RefreshModuleOperation(bool isDualOutputPresent)
        {
            RefreshTiles(MainCommandServices.ModuleCommandService, 0, Device.MaxModule, false, true);
            if (isDualOutputPresent && IsOutput2OnUpperTiles())
                RefreshTiles(MainCommandServices.ModuleCommandServiceOutput2, 8, 8, false, true);
        }

        /// <summary>
        /// Service i feeds tile firstTile + i, for count services that are present.
        /// </summary>
        private void RefreshTiles(List<ModuleCommandService> moduleCommandServices, int firstTile, int count,
                                  bool isUpdateSelectedCommandOnly, bool isEnableCommandOnly)
        {
            if (moduleCommandServices != null)
            {
                for (int i = 0; i < count && i < moduleCommandServices.Count; i++)
                {
                    ModuleCommandService moduleCommandService = moduleCommandServices[i];
                    if (moduleCommandService != null && moduleCommandService.IsPresent && moduleCommandService.MonitoringCommands != null)
                    {
                        foreach (CommandSequence command in moduleCommandService.MonitoringCommands)
                        {
                            if (isEnableCommandOnly)
                            {
                                if (GetModuleLSBRegister(command.Register) == 0x84)
                                    m_SlotParameters[firstTile + i].RefreshModuleParameters(command);
                            }
                            else if (!isUpdateSelectedCommandOnly || command.Select)
                            {
                                m_SlotParameters[firstTile + i].RefreshModuleParameters(command);
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Models and labels
        /// <summary>
        /// Sets each tile's group before its model, because the Model setter adds the "Gn - "
        /// prefix of the group it holds at that moment.
        /// </summary>
        public void RefreshModuleModel(string[] model, string caseModel, int[] moduleGroup)
        {
            m_CaseModel = caseModel;
            if (model == null)
                return;

            for (int i = 0; i < model.Length && i < m_SlotParameters.Length; i++)
            {
                SetTileModel(m_SlotParameters[i], model[i], GetModuleGroup(moduleGroup, i));
            }
        }

        /// <summary>
        /// On the NP05 and NP08 cases puts the output 2 model of slot i + 1 on tile i + 9, with
        /// the group of that slot. "EMPTY" marks a single-output module.
        /// </summary>
        public void RefreshModuleWithDualOutput(string[] model, string caseModel, int[] moduleGroup)
        {
            m_CaseModel = caseModel;
            if (model == null || !IsOutput2OnUpperTiles())
                return;

            for (int i = 0; i < model.Length && i < 8; i++)
            {
                if (model[i] != null && model[i] != "EMPTY")
                    SetTileModel(m_SlotParameters[i + 8], model[i], GetModuleGroup(moduleGroup, i));
            }
        }

        /// <summary>
        /// On the NP05 and NP08 cases a dual-output module in slot i + 1 shows output 1 on tile
        /// i + 1 and output 2 on tile i + 9. Tile i + 9 takes slot number i + 1 and the second
        /// output flag, so its clicks reach output 2 of that slot.
        /// </summary>
        public void UpdateOutputModuleLabelModuleModelForNP08AndNP05(bool[] dualOutputModuleDetection)
        {
            if (dualOutputModuleDetection == null || !IsOutput2OnUpperTiles())
                return;

            for (int i = 0; i < dualOutputModuleDetection.Length && i < 8; i++)
            {
                if (dualOutputModuleDetection[i])
                {
                    m_SlotParameters[i].IsModuleDualOutput = true;
                    m_SlotParameters[i].OutputLabel = "Output 1";

                    ModuleBasicParameters output2Tile = m_SlotParameters[i + 8];
                    output2Tile.IsModuleDualOutput = true;
                    output2Tile.IsModuleSecondOutput = true;
                    output2Tile.SlotNumber = i + 1;
                    output2Tile.OutputLabel = "Output 2";
                }
            }
        }

        private void SetTileModel(ModuleBasicParameters tile, string model, int group)
        {
            tile.ModuleGroupNumber = group;
            tile.Model = model;
            tile.EnableModuleGroup(group > 0);
        }

        private static int GetModuleGroup(int[] moduleGroup, int slot)
        {
            if (moduleGroup != null && slot < moduleGroup.Length)
                return moduleGroup[slot];
            return 0;
        }

        private bool IsOutput2OnUpperTiles()
        {
            return m_CaseModel != null && (m_CaseModel.StartsWith("83-105") || m_CaseModel.StartsWith("83-108"));
        }
        #endregion
    }
}
