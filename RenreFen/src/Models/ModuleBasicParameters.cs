/*
 * Holds one module slot's readings and display state for WPF binding: status words, the enable
 * flag, four temperatures, the model caption, colors and the border. RefreshModuleParameters
 * receives polled commands and normalizes each register with GetModuleLSBRegister. It then routes
 * the command to status decoding, numeric parsing, the enable flag or UpdateTempBuffer, which
 * writes a temperature plus its tempArray slot and recomputes MaxTemperature. SetModuleEnable goes
 * the other way, looking up this slot's command service in MainCommandServices and writing the
 * enable register. Group membership shows in the Model caption, in EnableModuleOperation and in
 * the border drawn by EnableModuleGroup.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using CytaLio;
using RenreFen.Services;
using static RenreFen.Services.AutoDetection;

namespace RenreFen.Models
{
    public class ModuleBasicParameters : IBasicParameters
    {
        #region Private Properties

        /// <summary>
        /// Default caption until Model is set. Only the setter adds the group prefix, so this
        /// initial value never carries one.
        /// </summary>
        private string m_Model = "5V/400W";
        private string m_OutputLabel = "";
        /// <summary>
        /// Backing fields for the four temperatures; Temp1Sync through Temp4Ambient fill tempArray
        /// slots 0 to 3 in that order.
        /// </summary>
        private double m_Temp1Sync = 0.0;
        private double m_Temp2Buck = 0.0;
        private double m_Temp3Fwl = 0.0;
        private double m_Temp4Ambient = 0.0;
        /// <summary>
        /// One-based slot; SetModuleEnable subtracts one to index the command service list.
        /// </summary>
        private int m_SlotNumber = 1;
        private bool m_IsEnable = false;
        private bool m_IsModulePresent = true;
        /// <summary>
        /// Starts true, matching group 0; the ModuleGroupNumber setter keeps it equal to group
        /// &lt;= 0.
        /// </summary>
        private bool m_EnableModuleOperation = true;
        private int m_ModuleGroupNumber = 0;
        /// <summary>
        /// No border until EnableModuleGroup(true) sets a thickness of 1 on each side.
        /// </summary>
        private Thickness m_BorderThickness = new Thickness(0);
        /// <summary>
        /// Both brushes start as separate instances of the same green (255, 88, 209, 52), so
        /// changing one's Color does not affect the other.
        /// </summary>
        private SolidColorBrush m_BackColor = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 88, 209, 52));
        private SolidColorBrush m_BorderBrushColor = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 88, 209, 52));
        private bool m_IsModuleDualOutput = false;
        private bool m_IsModuleSecondOutput = false;

        #endregion

        #region Public Properties

        public SolidColorBrush BackColor
        {
            get => m_BackColor;
            set
            {
                m_BackColor = value;
                OnPropertyChanged();
            }
        }

        public SolidColorBrush BorderBrushColor
        {
            get => m_BorderBrushColor;
            set
            {
                m_BorderBrushColor = value;
                OnPropertyChanged();
            }
        }

        public Thickness BorderThickness
        {
            get => m_BorderThickness;
            set
            {
                m_BorderThickness = value;
                OnPropertyChanged();
            }
        }

        public int SlotNumber
        {
            get => m_SlotNumber;
            set
            {
                m_SlotNumber = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// The group prefix is applied when the caption is written: with ModuleGroupNumber 2,
        /// setting "5V/400W" stores "G2 - 5V/400W". Changing the group later does not rewrite the
        /// stored caption, and writing Model's own value back stores "G2 - G2 - 5V/400W".
        /// </summary>
        public string Model
        {
            get => m_Model;
            set
            {
                if (m_ModuleGroupNumber > 0)
                    m_Model = $"G{m_ModuleGroupNumber} - {value}";
                else
                    m_Model = value;
                OnPropertyChanged();
            }
        }

        public string OutputLabel
        {
            get => m_OutputLabel;
            set
            {
                m_OutputLabel = value;
                OnPropertyChanged();
            }
        }
        public bool IsEnable
        {
            get => m_IsEnable;
            set
            {
                m_IsEnable = value;
                OnPropertyChanged();
            }
        }

        public bool IsModulePresent
        {
            get => m_IsModulePresent;
            set
            {
                m_IsModulePresent = value;
                OnPropertyChanged();
            }
        }

        public double Temp1Sync
        {
            get => m_Temp1Sync;
            set
            {
                m_Temp1Sync = value;
                OnPropertyChanged();
            }
        }
        public double Temp2Buck
        {
            get => m_Temp2Buck;
            set
            {
                m_Temp2Buck = value;
                OnPropertyChanged();
            }
        }
        public double Temp3Fwl
        {
            get => m_Temp3Fwl;
            set
            {
                m_Temp3Fwl = value;
                OnPropertyChanged();
            }
        }
        public double Temp4Ambient
        {
            get => m_Temp4Ambient;
            set
            {
                m_Temp4Ambient = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Example: group 0 or any negative number enables module operation; group 3 disables it.
        /// Both properties are notified by name because the setter changes two values.
        /// </summary>
        public int ModuleGroupNumber
        {
            get => m_ModuleGroupNumber;
            set
            {
                m_ModuleGroupNumber = value;
                m_EnableModuleOperation = (m_ModuleGroupNumber <= 0);
                OnPropertyChanged("ModuleGroupNumber");
                OnPropertyChanged("EnableModuleOperation");
            }
        }

        /// <summary>
        /// This setter and the two output-flag setters below store without notifying, so bindings
        /// see EnableModuleOperation change only when ModuleGroupNumber is set.
        /// </summary>
        public bool EnableModuleOperation
        {
            get => m_EnableModuleOperation;
            set => m_EnableModuleOperation = value;
        }

        public bool IsModuleDualOutput
        {
            get => m_IsModuleDualOutput;
            set => m_IsModuleDualOutput = value;
        }

        public bool IsModuleSecondOutput
        {
            get => m_IsModuleSecondOutput;
            set => m_IsModuleSecondOutput = value;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Finds this slot's command service (SlotNumber 3 uses index 2, and a slot of 0 or below
        /// falls back to index 0). It then writes the enable register 0x0084 from isEnable.
        /// </summary>
        public void SetModuleEnable(bool isEnable)
        {
            try
            {
                if (MainCommandServices.ModuleCommandService != null)
                {
                    if (MainCommandServices.ModuleCommandService.Count > 0)
                    {
                        // Slot 1 maps to index 0. The index is not compared with Count, so a
                        // SlotNumber beyond the list throws from the indexer, and the catch
                        // rethrows it.
                        var slotIndex = 0;
                        if (SlotNumber > 0)
                            slotIndex = SlotNumber - 1;
                        var moduleCommandService = MainCommandServices.ModuleCommandService[slotIndex];
                        // Matching uses the value GetModuleLSBRegister returns, so the full
                        // register in the list may differ from 0x0084. First throws
                        // InvalidOperationException when no command matches, and that exception
                        // leaves through the catch.
                        var enableCommands = moduleCommandService.MonitoringCommands.Cast<Command>()
                            .Where(cmd => GetModuleLSBRegister(cmd.Register) == 0x0084);
                        var enableCommand = enableCommands.First();
                        if (enableCommand != null)
                        {
                            // One of two fixed 16-character strings is stored in the command's
                            // ActualData and then sent with ExecuteWrite, so the command object
                            // keeps the last written value.
                            if (isEnable)
                                enableCommand.ActualData = "0000000010000000";
                            else
                                enableCommand.ActualData = "0000000000000000";
                            enableCommand.ExecuteWrite();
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
        /// A null command and unlisted registers are ignored; parse failures are rethrown to the
        /// caller.
        /// </summary>
        public void RefreshModuleParameters(Command command)
        {
            try
            {
                if (command != null)
                {
                    // Switches on the value GetModuleLSBRegister returns rather than on the raw
                    // register, unlike the handler in CaseBasicParameters.
                    switch (GetModuleLSBRegister(command.Register))
                    {
                        case 0x0070:
                            StatusWord = SetActiveStatusFault(m_StatusWord.Name, command);
                            SetButtonBackColor(StatusWord);
                            break;
                        case 0x0071:
                            StatusInput = SetActiveStatusFault(m_StatusInput.Name, command);
                            break;
                        case 0x0072:
                            StatusVout = SetActiveStatusFault(m_StatusVout.Name, command);
                            break;
                        case 0x0073:
                            StatusIout = SetActiveStatusFault(m_StatusIout.Name, command);
                            break;
                        case 0x0074:
                            StatusMfrSpecific = SetActiveStatusFault(m_StatusMfrSpecific.Name, command);
                            break;
                        case 0x0076:
                            StatusTemperature = SetActiveStatusFault(m_StatusTemperature.Name, command);
                            break;
                        case 0x0078:
                            StatusCML = SetActiveStatusFault(m_StatusCml.Name, command);
                            break;
                        // A value above zero means enabled and zero or below means disabled, e.g.
                        // "1" gives true and "0" gives false.
                        case 0x0084: //COMMAND ENABLE MODULE
                            var isActive = int.Parse(command.ActualData);
                            IsEnable = bool.Parse(isActive <= 0 ? "false" : "true");
                            break;
                        // Module readings take voltage, current and power from 0x00B0 to 0x00B2;
                        // 0x00B3 to 0x00B6 are listed below with no action.
                        case 0x00B0:
                            Voltage = double.Parse(command.ActualData);
                            break;
                        case 0x00B1:
                            Current = double.Parse(command.ActualData);
                            break;
                        case 0x00B2:    //Power
                            Power = double.Parse(command.ActualData);
                            break;
                        // UpdateTempBuffer fills tempArray slots 0 to 3 from these registers
                        // before MaxTemperature is set on the next line.
                        case 0x00B7:
                        case 0x00B8:
                        case 0x00B9:
                        case 0x00BA:
                            UpdateTempBuffer(command);
                            MaxTemperature = GetMaxTemperature();
                            break;
                        // These registers are recognized and ignored, with the same effect as an
                        // unlisted register.
                        case 0x0075:
                            break;
                        case 0x0077:
                            break;
                        case 0x00B3:
                            break;
                        case 0x00B4:
                            break;
                        case 0x00B5:
                            break;
                        case 0x00B6:
                            break;
                    };
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Writes the temperature property and copies the same value into its tempArray slot. It
        /// then recomputes MaxTemperature even when the register matched no case, leaving tempArray
        /// unchanged in that case.
        /// </summary>
        private void UpdateTempBuffer(Command command)
        {
            try
            {
                if (command != null)
                {
                    switch (GetModuleLSBRegister(command.Register))
                    {
                        case 0x00B7:
                            Temp1Sync = double.Parse(command.ActualData);
                            tempArray[0] = Temp1Sync;
                            break;
                        case 0x00B8:
                            Temp2Buck = double.Parse(command.ActualData);
                            tempArray[1] = Temp2Buck;
                            break;
                        case 0x00B9:
                            Temp3Fwl = double.Parse(command.ActualData);
                            tempArray[2] = Temp3Fwl;
                            break;
                        case 0x00BA:
                            Temp4Ambient = double.Parse(command.ActualData);
                            tempArray[3] = Temp4Ambient;
                            break;
                    }
                    MaxTemperature = GetMaxTemperature();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Unlike the version in CaseBasicParameters, a null fault leaves BackColor unchanged
        /// instead of turning it gray. Not connected, or connected with a DataCom error, gives
        /// DarkRed. Otherwise the result is green with no fault present and DarkRed with one.
        /// </summary>
        private void SetButtonBackColor(ActiveStatusFault activeFault)
        {
            if (activeFault != null)
            {
                if (DataCom.IsConnected)
                {
                    if (!DataCom.isError)
                    {
                        // The red paths change Color on the current brush rather than assigning a
                        // new one, so they rely on BackColor holding an unfrozen brush, such as
                        // the ones this class creates.
                        if (activeFault.IsFaultPresent)
                            BackColor.Color = Colors.DarkRed;
                        else
                            BackColor = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 88, 209, 52));
                    }
                    else
                    {
                        BackColor.Color = Colors.DarkRed;
                    }
                }
                else
                {
                    BackColor.Color = Colors.DarkRed;
                }
            }
        }

        /// <summary>
        /// Enabling draws a 1-unit DarkOrange border on all sides. Disabling only sets the
        /// thickness to zero and leaves BorderBrushColor as it was, so the orange returns on the
        /// next enable.
        /// </summary>
        public void EnableModuleGroup(bool enable)
        {
            try
            {
                if (enable)
                {
                    BorderThickness = new Thickness(1.0, 1.0, 1.0, 1.0);
                    var bc = new System.Windows.Media.BrushConverter();
                    // Brushes.DarkOrange is a shared frozen brush, so BorderBrushColor.Color must
                    // not be changed in place after this assignment.
                    BorderBrushColor = Brushes.DarkOrange;
                }
                else
                    BorderThickness = new Thickness(0, 0, 0, 0);

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Groups 1 to 8 get the named brushes shown; any other number, including 0 and negatives,
        /// gets the color (255, 44, 44, 58). The named ones are shared frozen brushes from Brushes,
        /// while the default is a new instance on each call.
        /// </summary>
        private SolidColorBrush GroupColorPalette(int groupNumber)
        {
            switch (groupNumber)
            {
                case (1):
                    return Brushes.DarkOrange;
                case (2):
                    return Brushes.White;
                case (3):
                    return Brushes.DarkBlue;
                case (4):
                    return Brushes.DarkGray;
                case (5):
                    return Brushes.DarkGreen;
                case (6):
                    return Brushes.DarkRed;
                case (7):
                    return Brushes.DarkViolet;
                case (8):
                    return Brushes.DarkGoldenrod;
                default:
                    return new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 44, 44, 58));
            }
        }

        #endregion
    }
}
