/*
 * Binds a ModuleConfigurableParameters object to a WPF control, turns user edits into change-flag
 * updates on it, and then drives the write of those changes to a module. InitializedChangeFlag
 * fills the basic and advanced flag lists from the slot's ModuleCommandService. It uses the
 * second-output service when IsSecondOutputActive is set. Text, radio and combo handlers pass
 * fixed register numbers or the output selector to methods on BasicParameters, but only while
 * IsBackEndEventRunning is false, so values loaded by code are not recorded as user changes.
 * BtnUpdate_Click writes the basic part, and the advanced part for single-output modules;
 * UpdateStatusString reports the outcome and BtnRefresh_Click resets the flags for a new round.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Imaging;
using RenreFen.Services;
using System.Windows.Input;
using RenreFen.Models;
using static RenreFen.Services.AutoDetection;
using CytaLio;
using CytaLio.XDb;

namespace RenreFen.Components
{
    public partial class ModuleConfigurationUserControl : UserControl
    {
        /// <summary>
        /// Holds the mode passed to SetGUIMode; it starts in online mode.
        /// </summary>
        private UIMode m_ActiveMode = UIMode.OnlineMode;
        /// <summary>
        /// Created with the control, so the constructor's call to
        /// SetOutputFaultMultiplierVisibility has an object to write to. The initializer does not
        /// set DataContext; only the BasicParameters setter does.
        /// </summary>
        private ModuleConfigurableParameters m_BasicParameters = new ModuleConfigurableParameters();
        /// <summary>
        /// Gate for every edit handler: while true, text, radio and combo events are ignored, so
        /// values written by code do not set change flags. It starts true, so no user edit is
        /// recorded until other code sets it to false.
        /// </summary>
        public bool IsBackEndEventRunning { get;  set; } = true;

        #region public function
        /// <summary>
        /// InitializeComponent must run first because SetOutputFaultMultiplierVisibility assigns
        /// image sources to named XAML elements. The control then starts with the Vref/Iref panel
        /// shown and the fault multiplier panel hidden.
        /// </summary>
        public ModuleConfigurationUserControl()
        {
            this.InitializeComponent();
            SetOutputFaultMultiplierVisibility(false);
        }

        /// <summary>
        /// Replacing the parameters object also rebinds the whole control to it through
        /// DataContext. The setter does not run SetOutputFaultMultiplierVisibility again, so a new
        /// object keeps whatever panel visibility values it already holds.
        /// </summary>
        public ModuleConfigurableParameters BasicParameters
        {
            get { return m_BasicParameters; }
            set
            {
                m_BasicParameters = value;
                this.DataContext = m_BasicParameters;
            }
        }

        /// <summary>
        /// When true, BtnUpdate_Click writes only the basic configuration and skips the advanced
        /// steps entirely.
        /// </summary>
        public bool IsModuleDualOutput
        { get; set; } = false;

        /// <summary>
        /// Selects which output this control edits. False uses ModuleCommandService and true uses
        /// ModuleCommandServiceOutput2, and the same value is passed to each flag method that takes
        /// an output argument.
        /// </summary>
        public bool IsSecondOutputActive
        { get; set; } = false;

        /// <summary>
        /// Rebuilds both change-flag lists on the parameters object from the command service at
        /// slotLocation. The index is used as given; BtnUpdate_Click instead subtracts one from
        /// SlotNumber. Each call replaces the lists with new ones, so flags from an earlier call
        /// are discarded. If the service or the parameters object is null, nothing changes.
        /// </summary>
        public void InitializedChangeFlag(int slotLocation)
        {
            try
            {
                ModuleCommandService tempModuleCommandService;
                if (!IsSecondOutputActive)
                {
                    tempModuleCommandService = MainCommandServices.ModuleCommandService[slotLocation];
                }
                else
                {
                    tempModuleCommandService = MainCommandServices.ModuleCommandServiceOutput2[slotLocation];
                }

                if (tempModuleCommandService != null)
                {
                    if (m_BasicParameters != null)
                    {
                        // Basic list: one flag per configurable command, in the service's order.
                        // Each flag's CommandReference is the object CreateObjectDeepCopy returns
                        // for that command.
                        m_BasicParameters.BasicConfigurationChangeFlags = new List<BasicConfigurationChangeFlag>();
                        foreach (var commandSequence in tempModuleCommandService.ConfigurableCommands)
                        {
                            CommandSequence commandCopy = XMLSerializer.CreateObjectDeepCopy<CommandSequence>(commandSequence);
                            Console.WriteLine("Get Command from Module Command Service to Basic Config Flags: " + commandCopy.RegisterHex);
                            BasicConfigurationChangeFlag ChangeFlag = new BasicConfigurationChangeFlag()
                            {
                                CommandReference = commandCopy,
                            };
                            m_BasicParameters.BasicConfigurationChangeFlags.Add(ChangeFlag);
                        }

                        m_BasicParameters.AdvanceConfigurationChangeFlags = new List<BasicConfigurationChangeFlag>();
                        // Stands in for the command held back by the loop below. If no advanced
                        // command has low register byte 139, this flag, created without a
                        // CommandReference, is what gets appended.
                        BasicConfigurationChangeFlag ResetAdvCommandFlag = new BasicConfigurationChangeFlag();
                        foreach (var advanceCommandSequence in tempModuleCommandService.AdvanceConfigurableCommands)
                        {
                            CommandSequence commandCopy = XMLSerializer.CreateObjectDeepCopy<CommandSequence>(advanceCommandSequence);
                            Console.WriteLine("Get Command from Module Command Service to Advanced Config Flags: " + commandCopy.RegisterHex);
                            // Only the low 8 bits of the register are compared. For example, a
                            // register of 0x018B masks to 0x8B, which is 139, so that command is
                            // held back.
                            byte BaseADD = (byte)(commandCopy.Register & 0x00FF);
                            // A matching command is not added in its own position; if several
                            // commands match, the last one seen is the one kept.
                            if(BaseADD == 139)
                                ResetAdvCommandFlag = new BasicConfigurationChangeFlag() { CommandReference = commandCopy };
                            else
                            {
                                BasicConfigurationChangeFlag ChangeFlag = new BasicConfigurationChangeFlag()
                                {
                                    CommandReference = commandCopy,
                                };
                                m_BasicParameters.AdvanceConfigurationChangeFlags.Add(ChangeFlag);
                            }
                        }
                        // Appended after the loop, so the advanced list always ends with exactly
                        // one entry for register 139 (or the placeholder), after all the other
                        // advanced commands.
                        m_BasicParameters.AdvanceConfigurationChangeFlags.Add(ResetAdvCommandFlag);
                    }
                }

            }
            catch (Exception ex) { throw ex; }
        }
        #endregion

        /// <summary>
        /// The arrow follows the same rule as the caption: a down arrow while the panel is hidden
        /// and an up arrow while it is shown.
        /// </summary>
        private void ChangeShowAdvanceSettingIcon(bool IsAdvanceConfigVisible)
        {
            try
            {
                // The caption offers the action the click takes: "Show" while the panel is hidden,
                // "Hide" while it is shown.
                if (!IsAdvanceConfigVisible)
                {
                    imgShowAdvanceConfig.Source = new BitmapImage(new Uri("/ImageIcon/arrow-down-32x32.png", UriKind.Relative));
                    txtShowAdvanceConfiCaption.Text = "Show Advance Configuration Details";
                }
                else
                {
                    imgShowAdvanceConfig.Source = new BitmapImage(new Uri("/ImageIcon/arrow-up-32x32.png", UriKind.Relative));
                    txtShowAdvanceConfiCaption.Text = "Hide Advance Configuration Details";
                }
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Refreshes which Vprog or Iprog rescale boxes can be edited for the selected profile. It
        /// acts only for profile indexes 0 to 3, so with no selection (-1) nothing happens.
        /// Advanced flags are reset first, with false as the output argument whatever
        /// IsSecondOutputActive holds. Vprog takes precedence: when both IsVprogUpdateEnable and
        /// IsIprogUpdateEnable are true, only the Vprog boxes are updated.
        /// </summary>
        private void UpdateVprogAndIProgScaleEnableState()
        {
            try
            {
                if (cmbConfigProfile.SelectedIndex >= 0 && cmbConfigProfile.SelectedIndex <= 3)
                {
                    if (BasicParameters != null)
                    {
                        BasicParameters.ResetAdvanceConfigurationFlags(false);
                        if (BasicParameters.IsVprogUpdateEnable)
                        {
                            EnableVProgUserControl(cmbConfigProfile.SelectedIndex);
                        }
                        else if (BasicParameters.IsIprogUpdateEnable)
                        {
                            EnableIProgUserControl(cmbConfigProfile.SelectedIndex);
                        }
                    }
                }
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Maps a profile index to the Vprog boxes that can be edited. 0 enables Min and Max only,
        /// 1 adds PT1 and PT2, and 2 enables all five including TurnOnPoint. 3 disables all five.
        /// For example, profile 1 leaves only TurnOnPoint disabled.
        /// </summary>
        private void EnableVProgUserControl(int profile)
        {
            try
            {
                switch (profile)
                {
                    case 0:
                        txtVprogRescaleMin.IsEnabled = txtVprogRescaleMax.IsEnabled = true;
                        txtVprogRescalePT2.IsEnabled = txtVprogRescalePT1.IsEnabled = txtVprogTurnOnPoint.IsEnabled = false;
                        break;
                    case 1:
                        txtVprogRescaleMin.IsEnabled = txtVprogRescaleMax.IsEnabled = txtVprogRescalePT1.IsEnabled = txtVprogRescalePT2.IsEnabled = true;
                        txtVprogTurnOnPoint.IsEnabled = false;
                        break;
                    case 2:
                    // The default label shares case 2's body, so any index not listed enables
                    // every Vprog box.
                    default:
                        txtVprogRescaleMin.IsEnabled = txtVprogRescaleMax.IsEnabled = txtVprogRescalePT2.IsEnabled = txtVprogTurnOnPoint.IsEnabled = txtVprogRescalePT1.IsEnabled = true;
                        break;
                    case 3:
                        txtVprogRescaleMin.IsEnabled = txtVprogRescaleMax.IsEnabled = false;
                        txtVprogRescalePT2.IsEnabled = txtVprogTurnOnPoint.IsEnabled = txtVprogRescalePT1.IsEnabled = false;
                        break;
                }
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Same mapping as EnableVProgUserControl, applied to the Iprog boxes: 0 for Min/Max, 1
        /// adds PT1/PT2, 2 or any unlisted index adds TurnOnPoint, and 3 disables all.
        /// </summary>
        private void EnableIProgUserControl(int profile)
        {
            try
            {
                switch (profile)
                {
                    case 0:
                        txtIprogRescaleMin.IsEnabled = txtIprogRescaleMax.IsEnabled = true;
                        txtIprogRescalePT2.IsEnabled = txtIprogRescalePT1.IsEnabled = txtIprogTurnOnPoint.IsEnabled = false;
                        break;
                    case 1:
                        txtIprogRescaleMin.IsEnabled = txtIprogRescaleMax.IsEnabled = txtIprogRescalePT1.IsEnabled = txtIprogRescalePT2.IsEnabled = true;
                        txtIprogTurnOnPoint.IsEnabled = false;
                        break;
                    case 2:
                    default:
                        txtIprogRescaleMin.IsEnabled = txtIprogRescaleMax.IsEnabled = txtIprogRescalePT2.IsEnabled = txtIprogTurnOnPoint.IsEnabled = txtIprogRescalePT1.IsEnabled = true;
                        break;
                    case 3:
                        txtIprogRescaleMin.IsEnabled = txtIprogRescaleMax.IsEnabled = false;
                        txtIprogRescalePT2.IsEnabled = txtIprogTurnOnPoint.IsEnabled = txtIprogRescalePT1.IsEnabled = false;
                        break;
                }
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Shows one of two panels that occupy the same area. True shows the output fault
        /// multiplier panel and hides the Vref/Iref panel; false does the reverse. Hidden keeps
        /// each panel's layout space, so the area does not resize when switching. The arrow
        /// pointing toward the panel already shown gets its gray icon: with true, the right arrow
        /// is gray and the left arrow is active.
        /// </summary>
        private void SetOutputFaultMultiplierVisibility(bool enable)
        {
            try
            {
                BasicParameters.OutputFaultMultiplierPanelVisivility = enable ? Visibility.Visible : Visibility.Hidden;
                BasicParameters.VrefIrefPanelVisibility = enable ? Visibility.Hidden : Visibility.Visible;

                if (enable)
                {
                    imgMoveRightIcon.Source = new BitmapImage(new Uri("/ImageIcon/angle_right_gray_icon_48x48.png", UriKind.Relative));
                    imgMoveLeftIcon.Source = new BitmapImage(new Uri("/ImageIcon/angle_left_icon_48x48.png", UriKind.Relative));
                }
                else
                {
                    imgMoveRightIcon.Source = new BitmapImage(new Uri("/ImageIcon/angle_right_icon_48x48.png", UriKind.Relative));
                    imgMoveLeftIcon.Source = new BitmapImage(new Uri("/ImageIcon/angle_left_gray_icon_48x48.png", UriKind.Relative));
                }
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Reports the outcome of an update. When the case service is polled, the label and icon
        /// follow IsUpdateSuccessful and the summary box shows GetUpdateSummaryStatus. When it is
        /// not polled, the fail icon is set and the label shows failstring alone, which is empty if
        /// the default argument is used.
        /// </summary>
        public void UpdateStatusString(String failstring = "")
        {
            try
            {
                if (MainCommandServices.CaseCommandService.IsPolled)
                {
                    // Set together with the icon below, so the label text and the picture always
                    // agree on success or failure.
                    lblUpdateStatus.Content = BasicParameters.IsUpdateSuccessful ? "Configuration Completed" : "Configuration Update Failed";
                    picUpdateStatus.Visibility = borderSummaryUpdate.Visibility = Visibility.Visible;
                    txtSummaryStatusDisplay.Text = BasicParameters.GetUpdateSummaryStatus();

                    if (BasicParameters.IsUpdateSuccessful)
                    {
                        picUpdateStatus.Source = new BitmapImage(new Uri("/ImageIcon/CheckGreen_64x64.png", UriKind.Relative));
                        // Only the success path calls this reset; a failed update leaves the
                        // update flags as they were.
                        BasicParameters.ResetConfigurationUpdateFlags(IsSecondOutputActive);
                    }
                    else
                    {
                        picUpdateStatus.Source = new BitmapImage(new Uri("/ImageIcon/failIcon_64x64.png", UriKind.Relative));
                        // The extra text goes on its own line under the summary and is added only
                        // when the caller passed something.
                        if (failstring != "")
                            txtSummaryStatusDisplay.Text += Environment.NewLine + failstring;
                    }
                }
                else
                {
                    // This branch does not change picUpdateStatus visibility, so the icon appears
                    // only if an earlier call made it visible.
                    picUpdateStatus.Source = new BitmapImage(new Uri("/ImageIcon/failIcon_64x64.png", UriKind.Relative));
                    lblUpdateStatus.Content = failstring;
                }
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Appends a line instead of replacing the summary, so whatever UpdateStatusString or
        /// earlier calls wrote stays above it.
        /// </summary>
        public void UpdateStringAfterReadConfigurationCompleted()
        {
            try
            {
                txtSummaryStatusDisplay.Text += Environment.NewLine + "Read Configuration Completed.";
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Only stores the mode in m_ActiveMode; no visible control state changes here.
        /// </summary>
        public void SetGUIMode(UIMode newGUIMode)
        {
            try
            {
                m_ActiveMode = newGUIMode;
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Shows or hides the advanced configuration section and enables or disables the
        /// analog-mode radio button in the same call. Analog mode can therefore be chosen only
        /// after this was last called with true.
        /// </summary>
        public void SetAdvanceConfiguration(bool enable)
        {
            try
            {
                grdShowAdvanceConfiguration.Visibility = enable ? Visibility.Visible : Visibility.Hidden;
                rbtnAnalogMode.IsEnabled = enable;
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Every radio-button handler follows one pattern. It ignores the event while
        /// IsBackEndEventRunning is true; otherwise it passes the output selector to a flag method
        /// on BasicParameters, which is why Checked and Unchecked call the same method. If both
        /// buttons of a pair share a group, one click raises Unchecked on one button and Checked on
        /// the other, so the method runs twice for a single switch.
        /// </summary>
        private void RbtnCurrentSource_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                {
                    BasicParameters.UpdateModuleConfigFlag(IsSecondOutputActive);
                    Console.WriteLine("Radio button Check");
                }
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Same path as RbtnCurrentSource_Unchecked; the call does not depend on which button in
        /// the group changed.
        /// </summary>
        private void RbtnVoltageSource_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                {
                    BasicParameters.UpdateModuleConfigFlag(IsSecondOutputActive);
                    Console.WriteLine("Radio button Check");
                }
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Analog and digital mode buttons use the same module-config flag method as the source,
        /// latch and CC buttons, so all of these choices go through one call rather than separate
        /// flags per button.
        /// </summary>
        private void RbtnAnalogMode_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                {
                    BasicParameters.UpdateModuleConfigFlag(IsSecondOutputActive);
                    Console.WriteLine("Radio button Check");
                }
            }
            catch (Exception ex) { throw ex; }
        }

        private void RbtnDigitalMode_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                {
                    BasicParameters.UpdateModuleConfigFlag(IsSecondOutputActive);
                    Console.WriteLine("Radio button Check");
                }
            }
            catch (Exception ex) { throw ex; }
        }

        private void RbtnDigitalMode_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                {
                    BasicParameters.UpdateModuleConfigFlag(IsSecondOutputActive);
                    Console.WriteLine("Radio button Check");
                }
            }
            catch (Exception ex) { throw ex; }
        }

        private void RbtnAnalogMode_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                {
                    BasicParameters.UpdateModuleConfigFlag(IsSecondOutputActive);
                    Console.WriteLine("Radio button Check");
                }
            }
            catch (Exception ex) { throw ex; }
        }

        private void RbtnCurrentSource_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                {
                    BasicParameters.UpdateModuleConfigFlag(IsSecondOutputActive);
                    Console.WriteLine("Radio button Check");
                }
            }
            catch (Exception ex) { throw ex; }
        }

        private void RbtnVoltageSource_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                {
                    BasicParameters.UpdateModuleConfigFlag(IsSecondOutputActive);
                    Console.WriteLine("Radio button Check");
                }
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Each text box handler passes one fixed register number with the output selector, so each
        /// box maps to one basic-configuration entry; this one uses 151. TextChanged fires on every
        /// keystroke, so the flag is refreshed for each partial value typed.
        /// </summary>
        private void TxtVRefTrimMax_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                {
                    BasicParameters.UpdateBasicConfigFlagNumericParameters(151, IsSecondOutputActive);
                }
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Trim and trim-max use separate registers: 133 and 151 for Vref, 134 and 152 for Iref.
        /// </summary>
        private void TxtVRefTrim_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                {
                    BasicParameters.UpdateBasicConfigFlagNumericParameters(133, IsSecondOutputActive);
                }
            }
            catch (Exception ex) { throw ex; }
        }

        private void TxtIrefTrim_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                {
                    BasicParameters.UpdateBasicConfigFlagNumericParameters(134, IsSecondOutputActive);
                }
            }
            catch (Exception ex) { throw ex; }
        }

        private void TxtIRefTrimMax_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                {
                    BasicParameters.UpdateBasicConfigFlagNumericParameters(152, IsSecondOutputActive);
                }
            }
            catch (Exception ex) { throw ex; }
        }

        private void RbtnLatchMode_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Latch mode changes go through the same module-config flag method as the other mode
        /// buttons.
        /// </summary>
        private void RbtnLatchMode_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                {
                    BasicParameters.UpdateModuleConfigFlag(IsSecondOutputActive);
                    Console.WriteLine("Radio button Check");
                }
            }
            catch (Exception ex) { throw ex; }
        }

        private void RbtnLatchMode_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                {
                    BasicParameters.UpdateModuleConfigFlag(IsSecondOutputActive);
                    Console.WriteLine("Radio button Check");
                }
            }
            catch (Exception ex) { throw ex; }
        }

        private void RbtnCCMode_Click(object sender, RoutedEventArgs e)
        {
        }

        private void RbtnCCMode_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                {
                    BasicParameters.UpdateModuleConfigFlag(IsSecondOutputActive);
                    Console.WriteLine("Radio button Check");
                }
            }
            catch (Exception ex) { throw ex; }
        }

        private void RbtnCCMode_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                {
                    BasicParameters.UpdateModuleConfigFlag(IsSecondOutputActive);
                    Console.WriteLine("Radio button Check");
                }
            }
            catch (Exception ex) { throw ex; }
        }

        private void RbtnPSonHigh_Click(object sender, RoutedEventArgs e)
        {
        }

        private void RbtnPSonHigh_Checked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Power-good and inhibit polarity buttons call UpdateConfigFlagModule_IO_ACTIVE instead of
        /// UpdateModuleConfigFlag, so polarity changes are tracked through a different flag method
        /// from the mode buttons.
        /// </summary>
        private void RbtnPGoodHigh_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                {
                    BasicParameters.UpdateConfigFlagModule_IO_ACTIVE(IsSecondOutputActive);
                    Console.WriteLine("Radio button UnCheck");
                }
            }
            catch (Exception ex) { throw ex; }
        }

        private void RbtnPGoodHigh_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                {
                    BasicParameters.UpdateConfigFlagModule_IO_ACTIVE(IsSecondOutputActive);
                    Console.WriteLine("Radio button UnCheck");
                }
            }
            catch (Exception ex) { throw ex; }
        }

        private void RbtnPGoodActiveLow_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                {
                    BasicParameters.UpdateConfigFlagModule_IO_ACTIVE(IsSecondOutputActive);
                    Console.WriteLine("Radio button UnCheck");
                }
            }
            catch (Exception ex) { throw ex; }
        }

        private void RbtnPGoodActiveLow_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                {
                    BasicParameters.UpdateConfigFlagModule_IO_ACTIVE(IsSecondOutputActive);
                    Console.WriteLine("Radio button UnCheck");
                }
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Toggles the advanced panel only on a left click. Every mouse button still marks the
        /// event handled, so the press does not bubble up to parent elements.
        /// </summary>
        private void TxtShowAdvanceConfiCaption_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                BasicParameters.IsAdvanceConfigVisible = !BasicParameters.IsAdvanceConfigVisible;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Prepares a new update round without sending anything to the module. It sets
        /// IsReadPolled, resets the basic and advanced flags for the active output, and clears the
        /// status area. Without a polled connection it reports through UpdateStatusString instead,
        /// whose non-polled branch shows the fail icon and puts the message in the label.
        /// </summary>
        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MainCommandServices.CaseCommandService.IsPolled)
                {
                    //Refreshing should ready the list of configuration commands to be executed no matter what
                    if (BasicParameters != null)
                    {
                        BasicParameters.IsReadPolled = true;
                        BasicParameters.ResetBasicConfigurationFlags(IsSecondOutputActive);
                        BasicParameters.ResetAdvanceConfigurationFlags(IsSecondOutputActive);
                        lblUpdateStatus.Content = "Ready To Update";
                        txtSummaryStatusDisplay.Text = "";
                        // The green check here marks the ready state, not a completed write.
                        picUpdateStatus.Source = new BitmapImage(new Uri("/ImageIcon/CheckGreen_64x64.png", UriKind.Relative));
                    }
                }
                else
                {
                    UpdateStatusString("Module Read Configuration feature disable during Disconnected/Simulation mode.");
                }
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Writes pending changes for the active output when the case service is polled. The
        /// service index is SlotNumber minus one, with a floor of zero: SlotNumber 3 gives index 2,
        /// and 0 or a negative value gives 0. Nothing is written and no message is shown when the
        /// parameters object or the service is null.
        /// </summary>
        private void BtnUpdate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MainCommandServices.CaseCommandService.IsPolled)
                {
                    if (BasicParameters != null)
                    {
                        ModuleCommandService tempModuleCommandService;
                        int slotLocation=BasicParameters.SlotNumber > 0 ?  BasicParameters.SlotNumber-1 : 0;
                        if (!IsSecondOutputActive)
                        {
                            tempModuleCommandService = MainCommandServices.ModuleCommandService[slotLocation];
                        }
                        else
                        {
                            tempModuleCommandService = MainCommandServices.ModuleCommandServiceOutput2[slotLocation];
                        }

                        if (tempModuleCommandService != null)
                        {
                            // Cleared before the IsWritePolled check, so even a click that skips
                            // the write marks the service's configuration execution as incomplete.
                            tempModuleCommandService.IsConfigurationExecutionComplete = false;
                            // IsWritePolled is set true at the end of this block, and nothing in
                            // this control clears it. Repeated clicks therefore skip the write
                            // until other code resets it.
                            if (!BasicParameters.IsWritePolled)
                            {
                                //Write the Basic Config part to Module and prepare advance config part
                                borderSummaryUpdate.Visibility = Visibility.Hidden;
                                // Hiding the summary and the icon makes the earlier result
                                // disappear while the write runs; UpdateStatusString shows them
                                // again.
                                picUpdateStatus.Visibility = Visibility.Hidden;
                                lblUpdateStatus.Content = "Please wait.. Configuration Update Ongoing..";
                                // Basic parameters are written first; the advanced steps below run
                                // only for single-output modules that have
                                // IsAdvanceConfigUpdateEnable set.
                                BasicParameters.UpdateBasicConfigParameters(IsSecondOutputActive);
                                if(!IsModuleDualOutput)
                                {
                                    // Advance Config Part started here.
                                    if (BasicParameters.IsAdvanceConfigUpdateEnable)
                                    {
                                        // Updates the flags from the generated command list before
                                        // UpdateAdvanceConfigParameters is called.
                                        BasicParameters.UpdateAdvanceConfigFlagsBaseOnGeneratedCommandSequenceList();
                                        BasicParameters.UpdateAdvanceConfigParameters();
                                    }
                                }

                                // Reached only if the calls above return without an exception.
                                // UpdateStatusString later reads this value to pick its label and
                                // icon.
                                BasicParameters.IsUpdateSuccessful = true;
                                BasicParameters.IsWritePolled = true;
                            }
                        }
                    }
                }
                else
                {
                    // Goes to the non-polled branch of UpdateStatusString, which shows the fail
                    // icon and puts this text in the label.
                    UpdateStatusString("Configuration feature disable during Disconnected/Simulation mode.");
                }
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Power-good on and off thresholds use registers 164 and 166; the rise settings use 169
        /// for current and 168 for voltage.
        /// </summary>
        private void TxtPowerGoodOn_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                {
                    BasicParameters.UpdateBasicConfigFlagNumericParameters(164, IsSecondOutputActive);
                }
            }
            catch (Exception ex) { throw ex; }
        }

        private void TxtCurrentRisesetting_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                {
                    BasicParameters.UpdateBasicConfigFlagNumericParameters(169, IsSecondOutputActive);
                }
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Each Vprog rescale handler refreshes register 139 and the Vprog pair 140 and 141, then
        /// rebuilds the advanced command list for the active profile. Unlike the basic handlers,
        /// these pass no output selector.
        /// </summary>
        private void TxtVprogRescaleMin_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                {
                    BasicParameters.UpdateAdvanceConfigFlagNumericParameters(139);
                    BasicParameters.UpdateAdvanceConfigFlagNumericParameters(140);
                    BasicParameters.UpdateAdvanceConfigFlagNumericParameters(141);
                    BasicParameters.SetAdvanceCommandListBaseOnActiveProfile();
                }
            }
            catch (Exception ex) { throw ex; }
        }

        private void TxtVprogRescaleMin_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
        }

        /// <summary>
        /// Uses the same registers as the Min box; Min and Max are the only two boxes that profile
        /// 0 enables.
        /// </summary>
        private void TxtVprogRescaleMax_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                {
                    BasicParameters.UpdateAdvanceConfigFlagNumericParameters(139);
                    BasicParameters.UpdateAdvanceConfigFlagNumericParameters(140);
                    BasicParameters.UpdateAdvanceConfigFlagNumericParameters(141);
                    BasicParameters.SetAdvanceCommandListBaseOnActiveProfile();
                }
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// PT1 and PT2 also refresh 142 and 143, matching profile 1, which enables Min, Max, PT1
        /// and PT2.
        /// </summary>
        private void TxtVprogRescalePT1_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                {
                    BasicParameters.UpdateAdvanceConfigFlagNumericParameters(139);
                    BasicParameters.UpdateAdvanceConfigFlagNumericParameters(140);
                    BasicParameters.UpdateAdvanceConfigFlagNumericParameters(141);
                    BasicParameters.UpdateAdvanceConfigFlagNumericParameters(142);
                    BasicParameters.UpdateAdvanceConfigFlagNumericParameters(143);
                    BasicParameters.SetAdvanceCommandListBaseOnActiveProfile();
                }
            }
            catch (Exception ex) { throw ex; }
        }

        private void TxtVprogRescalePT2_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                {
                    BasicParameters.UpdateAdvanceConfigFlagNumericParameters(139);
                    BasicParameters.UpdateAdvanceConfigFlagNumericParameters(140);
                    BasicParameters.UpdateAdvanceConfigFlagNumericParameters(141);
                    BasicParameters.UpdateAdvanceConfigFlagNumericParameters(142);
                    BasicParameters.UpdateAdvanceConfigFlagNumericParameters(143);
                    BasicParameters.SetAdvanceCommandListBaseOnActiveProfile();
                }
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// TurnOnPoint refreshes the widest set, 139 through 144, matching profile 2, where all
        /// five Vprog boxes are enabled.
        /// </summary>
        private void TxtVprogTurnOnPoint_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                {
                    BasicParameters.UpdateAdvanceConfigFlagNumericParameters(139);
                    BasicParameters.UpdateAdvanceConfigFlagNumericParameters(140);
                    BasicParameters.UpdateAdvanceConfigFlagNumericParameters(141);
                    BasicParameters.UpdateAdvanceConfigFlagNumericParameters(142);
                    BasicParameters.UpdateAdvanceConfigFlagNumericParameters(143);
                    BasicParameters.UpdateAdvanceConfigFlagNumericParameters(144);
                    BasicParameters.SetAdvanceCommandListBaseOnActiveProfile();
                }
            }
            catch (Exception ex) { throw ex; }
        }

        private void TxtVprogTurnOnPoint_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
        }

        /// <summary>
        /// Applies the box enable states for the new profile. For an index below 3 in analog
        /// control mode, it then refreshes register 139 and rebuilds the advanced command list.
        /// Index 3 skips that step. An index of -1 passes the below-3 test, but
        /// UpdateVprogAndIProgScaleEnableState does nothing for it.
        /// </summary>
        private void CmbConfigProfile_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                {
                    UpdateVprogAndIProgScaleEnableState();
                    if (cmbConfigProfile.SelectedIndex < 3)
                    {
                        if (BasicParameters.OutputControlMode == ModuleBasicConfigParameters.ControlMode.Analog)
                        {
                            BasicParameters.UpdateAdvanceConfigFlagNumericParameters(139);
                            BasicParameters.SetAdvanceCommandListBaseOnActiveProfile();

                        }
                    }
                }
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Iprog handlers mirror the Vprog ones with the Iprog registers: 139 plus 145 and 146 for
        /// Min/Max, with 147 and 148 added for PT1/PT2.
        /// </summary>
        private void TxtIprogRescaleMin_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                {
                    BasicParameters.UpdateAdvanceConfigFlagNumericParameters(139);
                    BasicParameters.UpdateAdvanceConfigFlagNumericParameters(145);
                    BasicParameters.UpdateAdvanceConfigFlagNumericParameters(146);
                    BasicParameters.SetAdvanceCommandListBaseOnActiveProfile();
                }
            }
            catch (Exception ex) { throw ex; }
        }

        private void TxtIprogRescaleMax_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                {
                    BasicParameters.UpdateAdvanceConfigFlagNumericParameters(139);
                    BasicParameters.UpdateAdvanceConfigFlagNumericParameters(145);
                    BasicParameters.UpdateAdvanceConfigFlagNumericParameters(146);
                    BasicParameters.SetAdvanceCommandListBaseOnActiveProfile();
                }
            }
            catch (Exception ex) { throw ex; }
        }

        private void TxtIprogRescalePT1_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                {
                    BasicParameters.UpdateAdvanceConfigFlagNumericParameters(139);
                    BasicParameters.UpdateAdvanceConfigFlagNumericParameters(145);
                    BasicParameters.UpdateAdvanceConfigFlagNumericParameters(146);
                    BasicParameters.UpdateAdvanceConfigFlagNumericParameters(147);
                    BasicParameters.UpdateAdvanceConfigFlagNumericParameters(148);
                    BasicParameters.SetAdvanceCommandListBaseOnActiveProfile();
                }
            }
            catch (Exception ex) { throw ex; }
        }

        private void TxtIprogRescalePT2_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                {
                    BasicParameters.UpdateAdvanceConfigFlagNumericParameters(139);
                    BasicParameters.UpdateAdvanceConfigFlagNumericParameters(145);
                    BasicParameters.UpdateAdvanceConfigFlagNumericParameters(146);
                    BasicParameters.UpdateAdvanceConfigFlagNumericParameters(147);
                    BasicParameters.UpdateAdvanceConfigFlagNumericParameters(148);
                    BasicParameters.SetAdvanceCommandListBaseOnActiveProfile();
                }
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Refreshes 139 and 145 through 149, the full Iprog set, matching the profile where
        /// TurnOnPoint is enabled.
        /// </summary>
        private void TxtIprogTurnOnPoint_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                {
                    BasicParameters.UpdateAdvanceConfigFlagNumericParameters(139);
                    BasicParameters.UpdateAdvanceConfigFlagNumericParameters(145);
                    BasicParameters.UpdateAdvanceConfigFlagNumericParameters(146);
                    BasicParameters.UpdateAdvanceConfigFlagNumericParameters(147);
                    BasicParameters.UpdateAdvanceConfigFlagNumericParameters(148);
                    BasicParameters.UpdateAdvanceConfigFlagNumericParameters(149);
                    BasicParameters.SetAdvanceCommandListBaseOnActiveProfile();
                }
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Inhibit polarity, like power-good polarity, is recorded through
        /// UpdateConfigFlagModule_IO_ACTIVE.
        /// </summary>
        private void RbtnInhibitActiveHigh_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                {
                    BasicParameters.UpdateConfigFlagModule_IO_ACTIVE(IsSecondOutputActive);
                    Console.WriteLine("Radio button UnCheck");
                }
            }
            catch (Exception ex) { throw ex; }
        }

        private void RbtnInhibitActiveHigh_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                {
                    BasicParameters.UpdateConfigFlagModule_IO_ACTIVE(IsSecondOutputActive);
                    Console.WriteLine("Radio button UnCheck");
                }
            }
            catch (Exception ex) { throw ex; }
        }

        private void RbtnInhibitActiveLow_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                {
                    BasicParameters.UpdateConfigFlagModule_IO_ACTIVE(IsSecondOutputActive);
                    Console.WriteLine("Radio button UnCheck");
                }
            }
            catch (Exception ex) { throw ex; }
        }

        private void RbtnInhibitActiveLow_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                {
                    BasicParameters.UpdateConfigFlagModule_IO_ACTIVE(IsSecondOutputActive);
                    Console.WriteLine("Radio button UnCheck");
                }
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// This limit box maps to register 158 for the active output.
        /// </summary>
        private void TxtCVLimit_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                {
                    BasicParameters.UpdateBasicConfigFlagNumericParameters(158, IsSecondOutputActive);
                }
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Not gated by IsBackEndEventRunning. Whenever the grid's enabled state changes, even from
        /// code, the box states are recomputed and the advanced flags are reset through
        /// UpdateVprogAndIProgScaleEnableState.
        /// </summary>
        private void GridVprog_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateVprogAndIProgScaleEnableState();
        }

        /// <summary>
        /// Same recomputation for the Iprog grid; both grids call one method because that method
        /// chooses between Vprog and Iprog itself.
        /// </summary>
        private void GridIprog_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateVprogAndIProgScaleEnableState();
        }

        /// <summary>
        /// The off threshold uses 166, paired with 164 for the on threshold.
        /// </summary>
        private void TxtPowerGoodOff_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                {
                    BasicParameters.UpdateBasicConfigFlagNumericParameters(166, IsSecondOutputActive);
                }
            }
            catch (Exception ex) { throw ex; }
        }

        private void TxtVoltageRisesetting_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                {
                    BasicParameters.UpdateBasicConfigFlagNumericParameters(168, IsSecondOutputActive);
                }
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// The four limit multipliers use consecutive registers 153 to 156 (OV fault, OV warn, UV
        /// fault, UV warn), and the OC multiplier uses 157.
        /// </summary>
        private void TxtOVFaultLimitMultiplier_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                {
                    BasicParameters.UpdateBasicConfigFlagNumericParameters(153, IsSecondOutputActive);
                }
            }
            catch (Exception ex) { throw ex; }
        }

        private void TxtOVWarnLimitMultiplier_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                {
                    BasicParameters.UpdateBasicConfigFlagNumericParameters(154, IsSecondOutputActive);
                }
            }
            catch (Exception ex) { throw ex; }
        }

        private void TxtUVFaultLimitMultiplier_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                {
                    BasicParameters.UpdateBasicConfigFlagNumericParameters(155, IsSecondOutputActive);
                }
            }
            catch (Exception ex) { throw ex; }
        }

        private void TxtUVWarnLimitMultiplier_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                {
                    BasicParameters.UpdateBasicConfigFlagNumericParameters(156, IsSecondOutputActive);
                }
            }
            catch (Exception ex) { throw ex; }
        }

        private void TxtOCMultiplier_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!IsBackEndEventRunning)
                {
                    BasicParameters.UpdateBasicConfigFlagNumericParameters(157, IsSecondOutputActive);
                }
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// The two arrows switch the shared area: left shows the Vref/Iref panel and right shows
        /// the fault multipliers, with the matching arrow grayed.
        /// </summary>
        private void ImgMoveLeftIcon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                SetOutputFaultMultiplierVisibility(false);
            }
            catch (Exception ex) { throw ex; }
        }

        private void ImgMoveRightIcon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                SetOutputFaultMultiplierVisibility(true);
            }
            catch (Exception ex) { throw ex; }
        }
        /// <summary>
        /// Shared PreviewTextInput handler that delegates to
        /// baseControlFilter.AllowDecimalValueOnly. PreviewTextInput fires before the text box
        /// inserts the text, so a character the filter marks handled never reaches the box or its
        /// TextChanged handler.
        /// </summary>
        private void TxtFilterforDecimalValue_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                baseControlFilter.AllowDecimalValueOnly(sender, e);
            }
            catch (Exception ex) { throw ex; }
        }
        /// <summary>
        /// PreviewKeyDown fires before the text box processes the key, so the separator key is
        /// dealt with before any text is composed from it.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Handles the decimal-separator key before the text box receives it.
                baseControlFilter.HandleDecimalSeparator(sender, e);
            }
            catch (Exception ex) { throw ex; }
        }
    }
}
